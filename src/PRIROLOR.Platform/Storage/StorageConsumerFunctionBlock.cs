using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// FunctionBlock for storing blocks of signals to a recording object.
	///</summary>
	public class StorageConsumerFunctionBlock : BasicFunctionBlock {

		///<summary>
		/// Creates a StorageConsumerFB. 
		///</summary>
		/// <param name="name">
		/// Name of the function block. Used for identification in scheduling, debugging etc.
		///</param>
		/// <param name="scheduler">
		/// Scheduler for the FB. Typically set to the scheduler for the scheduling domain in which the FB is to execute.
		///</param>
		/// <param name="inputs">
		/// Number of inputs to the FB.
		///</param>
		/// <param name="blockSize">
		/// The number of samples to be written in a block.
		///</param>
		public StorageConsumerFunctionBlock(
			string name,
			IScheduler scheduler,
			int inputs,
			int blockSize) :
			base(name, scheduler, inputs, 0) {
			recording = null;
			openRecording = null;		
			this.blockSize = blockSize;	
			Computer = new StorageConsumerComputer();
		}

		public override void Initialize() {
			base.Initialize();
			EventHandler.Conditions = new ICondition[] { new StorageConsumerCondition(this) };
			if (pendingRecording != null) {
				Recording = pendingRecording;
				pendingRecording = null;
			}
		}

		///<summary>
		/// Sets the recording to write data into.
		///</summary>
		/// <remarks>
		///	The recording is changed even if the FB has been started. To change the recording it has
		/// first to end the current recording with the property <see cref="PRIROLOR.Platform.Storage.StorageConsumerFunctionBlock.Recording"/> to null.
		/// Thereafter the recording can be changed.
		///</remarks>
		/// <example> Changing the recording:
		/// <code>
		/// // Call the storage-fb.
		/// StorageConsumerFunctionBlock storageFB = system.StorageConsumer;
		/// // End old recording
		/// storageFB.Recording = null;
		/// // Start new recording
		/// storageFB.Recording = recording;
		/// storageFB.Start();
		///</code>
		///</example>
		public IStorageRecording Recording {
			get {
				lock(this) {
					return recording;
				}
			}
			set {
				// Before Initialize there is no condition to update, so the recording is kept and
				// applied later from Initialize.
				if (EventHandler.Conditions.Length == 0) {
					pendingRecording = value; 
					return;	
				}

				lock (this) {
					// The previous open recording is always closed first, so assigning null ends
					// the current recording.
					if (openRecording != null)
						openRecording.Close();
					openRecording = null;
					recording = value;
					if (recording != null) {
						// Signal groups are created between CreateBegin and CreateEnd, one per
						// input, mirroring the input's name, type, dimensions and signal count.
						openRecording = recording.CreateBegin();
						for (int i = 0; i < InputCount; ++i) {
							IDataAccess dataAccess = GetInput(i).DataAccess;
							IStorageSignalGroup ssg = openRecording.CreateSignalGroup(dataAccess.Name);
							openRecording.BlockSize = blockSize;
							ssg.DataType = dataAccess.DataType;
							// The dimensions array is cloned so the recording does not share the
							// input's array.
							ssg.Dimensions = (int[])dataAccess.Dimensions.Clone();
							for (int j = 0; j < dataAccess.NumberOfSignals; ++j)
								ssg.CreateSignal("Signal " + j);
							openRecording.PeriodTime = dataAccess.PeriodTime;
						}
						openRecording.CreateEnd();
					}
					((StorageConsumerComputer)Computer).OpenRecording = openRecording;
					((StorageConsumerCondition)EventHandler.Conditions[0]).OpenRecording = openRecording;


				}
			}
		}

		///<summary>
		/// Stops the recording.
		///</summary>
		public void Stop() {
			// Stop and Start only toggle writing; the recording stays open and inputs keep being
			// drained.
			if (Computer != null)
				((StorageConsumerComputer)Computer).Stop();
		}

		///<summary>
		/// Starts or resumes the recording.
		///</summary>
		public void Start() {
			if (Computer != null)
				((StorageConsumerComputer)Computer).Start();
		}

		///<summary>
		/// Closes the recording and frees the associated resources.
		///</summary>
		public void Close() {
			Recording = null;
		}

		protected override void Dispose(bool disposing) {
			if (!this.disposed) {
				try {
					if (disposing) {
						// Closing only on explicit dispose; the base dispose still runs if closing
						// throws.
						Close();
					}
				}
				finally {
					base.Dispose(disposing);
				}
			}
		}



		private IStorageOpenRecording openRecording = null;

		private IStorageRecording recording = null;

		private IStorageRecording pendingRecording = null;

		private int blockSize = 0;


  }
}
