/*
 * Plays a recording back into the outputs, one block per Compute. It replays the stored
 * descriptors whose entry numbers fall inside the current block and places each at offset
 * entryNumber mod BlockSize on its output. Fixed-time descriptors set the output's time at that
 * offset instead. The first descriptor belonging to a later block is pushed back for the next
 * call. Each output with room for a full block is then filled from its signal group and reported
 * as produced, and the block counter advances or returns to zero.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Storage {
	public class StorageProducerComputer : Computer {
		private IStorageOpenRecording openRecording = null;

		private int blockCounter = 0;

		/// <summary>
		/// One-slot pushback buffer, together with oldTime and oldEntryNumber, holding a descriptor
		/// read ahead of its block.
		/// </summary>
		private IDataDescriptor oldDescriptor = null;

		private long oldTime;
		private long oldEntryNumber;

		public IStorageOpenRecording OpenRecording {
			get {
				return openRecording;
			}
			set {
				openRecording = value;
			}
		}

		/// <summary>
		/// A true result means no descriptor could be read. A pushed-back descriptor is returned
		/// first and always reported as read (false).
		/// </summary>
		private bool GetDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber) {
			if (oldDescriptor == null) {
				return openRecording.ReadDescriptor(out descriptor, out time, out entryNumber);
			} else {
				descriptor = oldDescriptor;
				time = oldTime;
				entryNumber = oldEntryNumber;
				oldDescriptor = null;
				return false;
			}
		}

		private void UnGetDescriptor(IDataDescriptor descriptor, long time, long entryNumber) {
			oldDescriptor = descriptor;
			oldTime = time;
			oldEntryNumber = entryNumber;
		}

		public override void Compute () {
			if (openRecording == null)
				return;

			int numberOfSignals = ((IFunctionBlockConfigure)FunctionBlock).OutputCount;
			Debug.Assert(numberOfSignals == openRecording.SignalGroups.Count);

			bool noMoreSamples = false;
			bool noMoreDescriptors = false;
			long time;
			long entryNumber; 
			IDataDescriptor descriptor;

			while(true) {
				if (GetDescriptor(out descriptor, out time, out entryNumber)) { //Not OK
					noMoreDescriptors = true;
					break;
				} else { //status OK
					// With BlockSize 100 and blockCounter 2, entries below 300 are accepted, and
					// entry 250 lands at offset 50.
					if (entryNumber < (long)openRecording.BlockSize * ((long)blockCounter + 1)) {
						if (descriptor.Type != FixedTimeDescriptor.DescriptorType) {
							Outputs[descriptor.GroupIndex].SetDataDescriptor((int)(entryNumber% (long)openRecording.BlockSize), descriptor);
						} else {
							IDataAccess output = ((IBasicFunctionBlockConfigure)FunctionBlock).GetOutput(descriptor.GroupIndex).DataAccess;
							output.SetTime((int)(entryNumber% (long)openRecording.BlockSize), time);
						}
					} else {
						// The first descriptor beyond the block ends the loop; it is not lost but
						// pushed back below.
						break;
					}
				}
			}
			// Pushback happens only when the loop stopped on a real descriptor, not when reading
			// ran out.
			if (!noMoreDescriptors)
				UnGetDescriptor(descriptor, time, entryNumber);

			for (int i = 0; i < numberOfSignals; ++i) {
				IDataAccess output = ((IBasicFunctionBlockConfigure)FunctionBlock).GetOutput(i).DataAccess;
				IStorageSignalGroup ssg = openRecording.SignalGroups[i];
				if (output.WindowLength >= openRecording.BlockSize) {
					IntPtr[] values = new IntPtr[ssg.Signals.Count];
					for (int j = ssg.Signals.Count, k = 0; k < j; ++k)
						values[k] = output.GetValuePointer(k, openRecording.BlockSize, 0);
					int result = ssg.Read(values, openRecording.BlockSize);
					// A zero-sample read from any group flags the end and resets the counter, so
					// descriptor matching starts again at block 0.
					if (result == 0) {
						noMoreSamples = true;
					} else {
						ProducedData(output, result);
					}
				}
			}

			if (noMoreSamples) {
				blockCounter = 0;
			} else {
				blockCounter++;
			}
		}
	}
}
