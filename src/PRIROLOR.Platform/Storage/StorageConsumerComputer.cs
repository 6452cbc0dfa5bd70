/*
 * Writes the function block's input data into an open recording, one block per input at a time,
 * under a lock on the function block. While recording is on, Compute first merges the changed data
 * descriptors of all inputs in ascending index order and writes each one with its time and an
 * absolute entry number. It then writes one block of sample pointers for each input holding at
 * least BlockSize samples, and consumes that block. A block counter ties the entry numbers to
 * whole blocks. Once every signal group reports Eof, the function block's Recording is cleared.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;
namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// Class that handles all computations for the storage consumer.
	///</summary>

	public class StorageConsumerComputer : Computer
	{
		private IStorageOpenRecording openRecording = null;

		private bool isRecording = false;

		/// <summary>
		/// Number of Compute passes made while recording since the recording was set; multiplied by
		/// BlockSize to turn a descriptor index within a block into an absolute entry number.
		/// </summary>
		private int blockCounter = 0;

		/// <summary>Closes the current OpenRecording.</summary>
		public void Close() {
			OpenRecording = null;
		}

		/// <summary>
		///  Stops the recording.
		///</summary>
		public void Stop() {
			isRecording = false;
		}

		/// <summary>
		///  Starts the recording.
		///</summary>
		public void Start() {
			isRecording = true;
		}

		/// <summary>
		///  Gets or sets the current recording.
		///</summary>
		public IStorageOpenRecording OpenRecording {
			get {
				return openRecording;
			}
			set {
				lock (basicFunctionBlock) {
					// Resets only on a real change, so assigning the same recording again keeps
					// its entry numbering continuous.
					if (value != openRecording)
						blockCounter = 0;
					openRecording = value;
				}
			}
		}

		/// <summary>
		/// Negative entries mark exhausted inputs, so this is true only when all inputs are done;
		/// an empty array also counts as empty.
		/// </summary>
		private bool IndexArrayEmpty (int[] indexArray) {
			bool isEmpty = true;
			for (int i = 0; i < indexArray.Length; i++) {
				if (indexArray[i] >= 0) {
					isEmpty = false;
					break;
				}
			}
			return isEmpty;
		}

		public override void Compute () {
			lock (basicFunctionBlock) {
				int numberOfSignals = ((IFunctionBlockConfigure)basicFunctionBlock).InputCount;

				if (openRecording == null)
					return;
				Debug.Assert(numberOfSignals == openRecording.SignalGroups.Count);


				if (isRecording) {
					int[] descriptorIndex = new int[numberOfSignals];
					for (int i = 0; i < numberOfSignals; i++) {
						if (Inputs[i].AnyDataDescriptors)
							descriptorIndex[i] = Inputs[i].GetNextDataDescriptorIndex(0);
						else
							descriptorIndex[i] = -1;
					}

					// Indices {2, -1, 2} give leastIndex 2, so inputs 0 and 2 are written and
					// advanced while input 1 is skipped; the loop ends only when every index is
					// negative.
					while (!IndexArrayEmpty(descriptorIndex)) {
						int leastIndex = Int32.MaxValue;
						for (int j = 0; j < descriptorIndex.Length; j++) {
							if ( (descriptorIndex[j] != -1) && (descriptorIndex[j] < leastIndex) )
								leastIndex = descriptorIndex[j];
						}
						for (int k = 0; k < descriptorIndex.Length; k++) {
							if (descriptorIndex[k]==leastIndex) {
								IDataDescriptor[] descriptors = Inputs[k].GetChangedDataDescriptors(descriptorIndex[k]);
								for (int l = 0; l < descriptors.Length; l++) {
									// With BlockSize 100, blockCounter 3 and index 7, the entry
									// number is 307.
									openRecording.WriteDescriptor(descriptors[l], Inputs[k].GetTime(descriptorIndex[k]), (long)openRecording.BlockSize * (long)blockCounter + (long)descriptorIndex[k]);
								}
								// Searching from index+1 keeps the same descriptor from being
								// written again.
								descriptorIndex[k] = Inputs[k].GetNextDataDescriptorIndex(descriptorIndex[k]+1);
							}
						}
					}				
				}

				bool allEof = true;

				for (int i = 0; i < numberOfSignals; i++) {
					IDataAccess input = ((IBasicFunctionBlockConfigure)basicFunctionBlock).GetInput(i).DataAccess;
					IStorageSignalGroup sg = openRecording.SignalGroups[i];
					// Inputs with less than a full block are left for a later call.
					if (input.WindowLength >= openRecording.BlockSize) {
						if (isRecording) {
							IntPtr[] values = new IntPtr[sg.Signals.Count];
							for (int j = sg.Signals.Count, k = 0; k < j; ++k)
								values[k] = input.GetValuePointer(k, openRecording.BlockSize, 0);
							sg.Write(values, openRecording.BlockSize);
						}
						// Runs even when stopped, so incoming data is dropped instead of piling up
						// in the input buffer.
						ConsumedData(input, openRecording.BlockSize);
					}
					// Eof is checked for every group, whether or not a block was written this
					// pass.
					allEof &= sg.Eof;
				}

				if (isRecording) {
					blockCounter++;
				}

				// Clearing Recording on the function block also closes the open recording and
				// hands null to this computer and to the condition.
				if (allEof) {
					((StorageConsumerFunctionBlock)basicFunctionBlock).Recording = null;
					blockCounter = 0;
				}
			}
		}
	}
}
