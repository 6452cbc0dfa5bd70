using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Storage
{
	public class StorageProducerCondition : ICondition {
		private IStorageOpenRecording openRecording = null;

		private IDataControl[] mOutputControls = null;

		public StorageProducerCondition(IBasicFunctionBlock functionBlock) {
			int numberOfSignals = ((IFunctionBlockConfigure)functionBlock).OutputCount;
			mOutputControls = new IDataControl[numberOfSignals];
			for (int i = 0; i < numberOfSignals; ++i)
				mOutputControls[i] = ((IBasicFunctionBlockConfigure)functionBlock).GetOutput(i).DataControl;
		}

		public IStorageOpenRecording OpenRecording {
			get {
				return openRecording;
			}
			set {
				openRecording = value;
				if (openRecording != null) {
					// Output count must match the recording's group count, because outputs are
					// indexed by group.
					Debug.Assert(mOutputControls.Length == openRecording.SignalGroups.Count);
				}

			}
		}

		#region ICondition Members

		///<remarks>
		/// Will also return false if the file end has been reached and transfer of the recording is thereby completed.
		///</remarks>
		public virtual bool TestCondition () {

			if (openRecording == null)
				return false;

			// Check each output to see if it is ready to accept a new block of datacells.
			int numberOfSignals = mOutputControls.Length;
			for (int i = 0; i < numberOfSignals; ++i) {
				// Outputs whose group has reached end of file are skipped, so the block stops
				// being scheduled once all groups are done.
				if (!openRecording.SignalGroups[i].Eof && mOutputControls[i].WindowLength >= openRecording.BlockSize) {
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
