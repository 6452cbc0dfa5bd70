/*
 * Decides when the storage consumer should compute. It returns true as soon as any input holds at
 * least one full block of BlockSize samples. The input controls are captured once in the
 * constructor. With no open recording, all input buffers must be empty; any buffered data raises
 * an exception.
 */
using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// Class that schedules the storage consumer.
	///</summary>
	public class StorageConsumerCondition : ICondition {
		public StorageConsumerCondition(StorageConsumerFunctionBlock functionBlock) {
			this.functionBlock = functionBlock;
			int numberOfSignals = functionBlock.InputCount;
			// Captured once, so the input count is fixed from construction on.
			inputControls = new IDataControl[numberOfSignals];
			for (int i = 0; i < numberOfSignals; ++i)
				inputControls[i] = functionBlock.GetInput(i).DataControl;
		}

		#region ICondition Members

		public virtual bool TestCondition() {
			lock (functionBlock) {
				int numberOfSignals = inputControls.Length;

				if (openRecording == null) {
					long sum = 0;
					for (int i = 0; i < numberOfSignals; ++i)
						sum += inputControls[i].WindowLength;
					// Any buffered sample with no recording to write it to is treated as an error
					// rather than left waiting.
					if (sum != 0)
						throw new InvalidOperationException("buffers not empty with recording null in condition");
					return false;
				}

				// One input is enough: with BlockSize 100 and windows {40, 120}, this returns
				// true.
				for (int i = 0; i < numberOfSignals; ++i)
					if (inputControls[i].WindowLength >= openRecording.BlockSize)
						return true;
				return false;
			}

		}

		#endregion

		///<summary>
		///Sets or gets the current recording.
		///</summary>
		public IStorageOpenRecording OpenRecording {
			get {
				return openRecording;
			}
			set {
				lock (functionBlock) {
					openRecording = value;
				}
			}
		}

		private IStorageOpenRecording openRecording = null;

		private IDataControl[] inputControls = null;

		private StorageConsumerFunctionBlock functionBlock = null;
	}
}
