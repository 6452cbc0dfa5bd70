using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Represents the measurement machine in case the application is running in
	/// logging single-level measurement mode.
	/// </summary>
	internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
	{
		/// <summary>
		/// Array of open recordings holding the fast logged data.
		/// </summary>
		protected IStorageOpenRecording[] openFastLoggingRecording;

		/// <summary>
		/// Array of open recordings holding the logged data.
		/// </summary>
		protected IStorageOpenRecording[] openLoggingRecording;

		/// <summary>
		/// Index of the currently active logged recording.
		/// </summary>
		protected int currentLoggingRecording;

		/// <summary>
		/// Index of the currently active fast logged recording.
		/// </summary>
		protected int currentFastLoggingRecording;

		/// <summary>
		/// Reference to the display buffer used for logged data,
		/// containing all display parameters that are used in output parameter group 1.
		/// </summary>
		protected LoggingSLMDisplayBuffer loggingDisplayBuffer;

		/// <summary>
		/// Reference to the display buffer used for fast logged data,
		/// containing all display parameters that are used in output parameter group 2.
		/// </summary>
		protected FastLoggingDisplayBuffer fastLoggingDisplayBuffer;

		/// <summary>
		/// Array containing all measurement outputs associated with the display buffer 
		/// in output parameter group 1.
		/// </summary>
		protected MeasurementOutput[] loggingMeasurementOutputs;

		/// <summary>
		/// Array containing all measurement outputs associated with the display buffer 
		/// in output parameter group 2.
		/// </summary>
		protected MeasurementOutput[] fastLoggingMeasurementOutputs;

		/// <summary>
		/// Buffer for the logged data.
		/// </summary>
		protected LoggedDataBuffer loggedDataBuffer;

		/// <summary>
		/// Buffer for the fast logged data.
		/// </summary>
		protected LoggedDataBuffer fastLoggedDataBuffer;

		/// <summary>
		/// Instance loading logged data from the recordings.
		/// </summary>
		protected LoggedDataAdmin loggedDataAdmin;

		/// <summary>
		/// Start date time profile of the logged data.
		/// </summary>
		protected IParameterTimeHistory paramStartDateTimeProfile;

		/// <summary>
		/// Stop date time profile of the logged data.
		/// </summary>
		protected IParameterTimeHistory paramStopDateTimeProfile;

		/// <summary>
		/// Elapsed time profile of the logged data.
		/// </summary>
		protected IParameterTimeHistory paramElapsedTimeProfile;

		/// <summary>
		/// Persistent overload profile of the logged data.
		/// </summary>
		protected IParameterTimeHistory paramPersistentOverloadProfile;

		/// <summary>
		/// Start date time profile of the fast logged data.
		/// </summary>
		protected IParameterTimeHistory paramStartDateTimeProfileFast;

		/// <summary>
		/// Stop date time profile of the fast logged data.
		/// </summary>
		protected IParameterTimeHistory paramStopDateTimeProfileFast;

		/// <summary>
		/// Elapsed time profile of the fast logged data.
		/// </summary>
		protected IParameterTimeHistory paramElapsedTimeProfileFast;

		/// <summary>
		/// Persistent overload profile of the fast logged data.
		/// </summary>
		protected IParameterTimeHistory paramPersistentOverloadProfileFast;

		/// <summary>
		/// Command-codes to control the current behaviour of the display buffer loading processes.
		/// It is also used to hold the current display buffer loading state.
		/// </summary>
		protected enum DisplayBufferCommands
		{
			/// <summary>
			/// Number of supported display-buffers, that is: OPG1, OPG2 and OPG3.
			/// </summary>
			NoOfDisplayBuffers = 3,
			/// <summary>
			/// Change well-defined display buffer to starting mode.
			/// In this mode the loading process of the calculated time data starts filling the
			/// display buffer from the beginning.
			/// </summary>
			CommandStart = 0,
			/// <summary>
			/// Change well-defined display buffer to continue mode.
			/// </summary>
			CommandContinue = CommandStart + 1,
			/// <summary>
			/// Change well-defined display buffer to stopping mode.
			/// In this mode the calculation loop is allowed to end.
			/// </summary>
			CommandStop = CommandContinue + 1,
			/// <summary>
			/// Change well-defined display buffer to back-erase mode.
			/// In this mode the loading process of the calculated time data is backstepping
			/// filling the display buffer from the ending backwards.
			/// </summary>
			CommandBackErase = CommandStop + 1,
			/// <summary>
			/// Stop and reset the loading process of the calculated time data.
			/// </summary>
			CommandReset = CommandBackErase + 1,
			/// <summary>
			/// Resetting source and/or destination for the logging
			/// </summary>
			CommandResetLogging = CommandReset + 1,
			/// <summary>
			/// Number of supported commands.
			/// </summary>
			NoOfDisplayBufferCommands = CommandResetLogging + 1
		};

		/// <summary>
		/// Loads the fast logged data into the fast display buffer.
		/// </summary>
		/// <param name="utcLoadTimeBegin">
		/// Start of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeEnd">
		/// End of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeCurrent">
		/// Current loading time.
		/// </param>
		/// <returns> True if data was loaded, otherwise false. </returns> 
		public bool LoadFastData(DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd, DateTime utcLoadTimeCurrent)
		{
			ArrayList loadsArrayList = new ArrayList();
			ArrayList markersArrayList = new ArrayList();
			MeasurementOutput[] loads;
			bool converged = false;
			bool markersLoaded = true;

			// Returning before the critical section is entered means no lock is taken or released
			// and "UpdateFinished-Fast" stays unchanged; an index outside the array throws here
			// instead.
			if (openFastLoggingRecording[this.currentFastLoggingRecording] == null)
			{
				return false;
			}
			if (fastLoggingDisplayBuffer != null)
			{
				fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				for (int i = 0; i < fastLoggingMeasurementOutputs.Length; i++)
				{
					IParameterTimeHistory dpty = fastLoggingMeasurementOutputs[i].ParameterTimeHistory;
					if (dpty != null)
					{
						// Outputs whose time history holds 100 entries are treated as time-marker
						// series and are reloaded over the begin..end range; all other outputs in
						// use get a single value at the current time.
						if (dpty.Capacity == 100 && 
							fastLoggingMeasurementOutputs[i].ParameterInUse)
						{
							// A marker series is reloaded only when its window has no start or end
							// yet, does not cover the requested range, or no longer contains the
							// current time. Example: with a stored window of 10:00 to 10:05 and a
							// request for 10:00 to 10:05 at 10:03, nothing is reloaded; at 10:06
							// it is.
							if (dpty.StartTime == null || dpty.EndTime == null ||
								utcLoadTimeBegin > (DateTime)dpty.StartTime || 
								utcLoadTimeEnd < (DateTime)dpty.EndTime || 
								utcLoadTimeCurrent < (DateTime)dpty.StartTime ||
								utcLoadTimeCurrent > (DateTime)dpty.EndTime)
							{
								// A marker output that fails this test lands in neither list, so
								// it is skipped entirely rather than loaded as a single value.
								markersArrayList.Add(fastLoggingMeasurementOutputs[i]);
							}
						}
						else if (dpty.Capacity == 1 || fastLoggingMeasurementOutputs[i].ResultParameterInUse)
						{
							loadsArrayList.Add(fastLoggingMeasurementOutputs[i]);
						}
					}
				}
				// Values are loaded before markers. When both lists are non-empty, the marker load
				// overwrites converged, so only the marker result decides the return value and the
				// "UpdateFinished-Fast" flag.
				if (loadsArrayList.Count > 0)
				{
					// Begin and end are both the current time with capacity 1, so this fetches
					// exactly one sample per output.
					loads = (MeasurementOutput[])
						loadsArrayList.ToArray(typeof(MeasurementOutput));
					// Load measurement values
					converged = this.loggedDataAdmin.Load
						(
							this.openFastLoggingRecording[this.currentFastLoggingRecording], 
							loads,
							this.fastLoggedDataBuffer,
							1, 
							OutputParameterGroupIndex.Fast,
							utcLoadTimeCurrent, 
							utcLoadTimeCurrent,
							paramStartDateTimeProfileFast, 
							paramStopDateTimeProfileFast, 
							paramElapsedTimeProfileFast, 
							paramPersistentOverloadProfileFast, out markersLoaded
						);
				}
				if (markersArrayList.Count > 0)
				{
					loads = (MeasurementOutput[])
						markersArrayList.ToArray(typeof(MeasurementOutput));
					// Load time-markers
					converged = this.loggedDataAdmin.Load
						(
							this.openFastLoggingRecording[this.currentFastLoggingRecording], 
							loads,
							this.fastLoggedDataBuffer,
							100, 
							OutputParameterGroupIndex.Fast,
							utcLoadTimeBegin, 
							utcLoadTimeEnd,
							paramStartDateTimeProfileFast, 
							paramStopDateTimeProfileFast, 
							paramElapsedTimeProfileFast, 
							paramPersistentOverloadProfileFast, 
							out markersLoaded
						);
					// "MarkersLoaded" is written only after a marker load. The markersLoaded value
					// returned by the value load above is discarded.
					this.model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;
				}
				// With both lists empty, converged stays false, so nothing is reported as
				// finished.
				return converged;
			}
			finally
			{
				// The lock is released before the finished flag is raised, so a reader woken by
				// the flag can take the critical section right away. The null test must match the
				// one before Enter so that Enter and Leave stay paired.
				if (fastLoggingDisplayBuffer != null)
				{
					fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
				// The flag is only ever set to true here, never cleared; on an exception converged
				// is still false and the flag is left as it was.
				if (converged)
				{
					this.model.OutputParameters["UpdateFinished-Fast"].ValueBoolean = true;
				}
			}
		}

		/// <summary>
		/// Loads the fast logged data into the fast display buffer.
		/// </summary>
		/// <param name="paramTimeHistory">
		/// Time profile defining the locus of the elapsed-time, absolute-time or interval-periodtime.
		/// </param>
		/// <param name="utcLoadTimeBegin">
		/// Start of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeEnd">
		/// End of the time period to load.
		/// </param>
		/// <returns> True if data was loaded, otherwise false. </returns> 
		public bool LoadFastData(IParameterTimeHistory paramTimeHistory, DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd)
		{
			bool converged = false;
			bool markersLoaded = true;

			if (openFastLoggingRecording[this.currentFastLoggingRecording] == null)
			{
				return false;
			}
			if (fastLoggingDisplayBuffer != null)
			{
				fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				int markersCapacity;
				// A zero-length range asks for one sample. Any other range uses the 100-entry
				// marker capacity, matching the capacity test in the other overload.
				if (utcLoadTimeBegin != utcLoadTimeEnd)
				{
					markersCapacity = 100;
				}
				else
				{
					markersCapacity = 1;
				}
				// Append recent data
				converged = this.loggedDataAdmin.Load
					(
						this.openFastLoggingRecording[this.currentFastLoggingRecording], 
						paramTimeHistory,
						this.fastLoggingMeasurementOutputs, 
						this.fastLoggedDataBuffer,
						markersCapacity, OutputParameterGroupIndex.Fast, 
						utcLoadTimeBegin, utcLoadTimeEnd, false,
						this.paramStartDateTimeProfileFast, 
						this.paramStopDateTimeProfileFast, 
						this.paramElapsedTimeProfileFast, 
						this.paramPersistentOverloadProfileFast,
						out markersLoaded
					);
				// "MarkersLoaded" is updated only for a real range, so a single-sample load does
				// not change the marker state.
				if (utcLoadTimeBegin != utcLoadTimeEnd)
				{
					this.model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;
				}
				return converged;
			}
			finally
			{
				if (fastLoggingDisplayBuffer != null)
				{
					fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
				if (converged)
				{
					this.model.OutputParameters["UpdateFinished-Fast"].ValueBoolean = true;
				}
			}
		}

		/// <summary>
		/// Loads the logged data into the display buffer.
		/// </summary>
		/// <param name="utcLoadTimeBegin">
		/// Start of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeEnd">
		/// End of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeCurrent">
		/// Current loading time.
		/// </param>
		/// <returns> True if data was loaded, otherwise false. </returns> 
		public virtual bool LoadLoggedData(DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd, DateTime utcLoadTimeCurrent)
		{
			ArrayList loadsArrayList = new ArrayList();
			ArrayList markersArrayList = new ArrayList();
			MeasurementOutput[] loads;
			bool converged = false;
			bool markersLoaded = true;

			// Same early exit as the fast variant: no lock, no "UpdateFinished-Logged" change.
			if (openLoggingRecording[this.currentLoggingRecording] == null)
			{
				return false;
			}
			if (loggingDisplayBuffer != null)
			{
				loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				for (int i = 0; i < loggingMeasurementOutputs.Length; i++)
				{
					IParameterTimeHistory dpty = loggingMeasurementOutputs[i].ParameterTimeHistory;
					if (dpty != null)
					{
						// Same split as the fast variant: 100-entry histories in use are marker
						// series, and other outputs with capacity 1 or a result parameter in use
						// get a single value at the current time.
						if (dpty.Capacity == 100 &&
							loggingMeasurementOutputs[i].ParameterInUse)
						{
							// Reload only when the stored marker window is unset, smaller than the
							// requested range, or no longer contains the current time.
							if (dpty.StartTime == null || dpty.EndTime == null ||
								utcLoadTimeBegin > (DateTime)dpty.StartTime || 
								utcLoadTimeEnd < (DateTime)dpty.EndTime || 
								utcLoadTimeCurrent < (DateTime)dpty.StartTime ||
								utcLoadTimeCurrent > (DateTime)dpty.EndTime)
							{
								markersArrayList.Add(loggingMeasurementOutputs[i]);
							}
						}
						else if (dpty.Capacity == 1 || loggingMeasurementOutputs[i].ResultParameterInUse)
						{
							loadsArrayList.Add(loggingMeasurementOutputs[i]);
						}
					}
				}
				// Values first, then markers. A marker load replaces converged, so it alone
				// decides the return value and the finished flag when both run.
				if (loadsArrayList.Count > 0)
				{
					loads = (MeasurementOutput[])
						loadsArrayList.ToArray(typeof(MeasurementOutput));
					// Load measurement values
					converged = this.loggedDataAdmin.Load
						(
							this.openLoggingRecording[this.currentLoggingRecording], 
							loads,
							this.loggedDataBuffer,
							1, 
							OutputParameterGroupIndex.Logged,
							utcLoadTimeCurrent, 
							utcLoadTimeCurrent,
							paramStartDateTimeProfile, 
							paramStopDateTimeProfile, 
							paramElapsedTimeProfile, 
							paramPersistentOverloadProfile, out markersLoaded
						);
				}
				if (markersArrayList.Count > 0)
				{
					loads = (MeasurementOutput[])
						markersArrayList.ToArray(typeof(MeasurementOutput));
					// Load time-markers
					converged = this.loggedDataAdmin.Load
						(
							this.openLoggingRecording[this.currentLoggingRecording], 
							loads,
							this.loggedDataBuffer,
							100, 
							OutputParameterGroupIndex.Logged,
							utcLoadTimeBegin, 
							utcLoadTimeEnd,
							paramStartDateTimeProfile, 
							paramStopDateTimeProfile, 
							paramElapsedTimeProfile, 
							paramPersistentOverloadProfile, 
							out markersLoaded
						);
					// Only the marker load's markersLoaded reaches "MarkersLoaded".
					this.model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;
				}
				return converged;
			}
			finally
			{
				// Release before raising "UpdateFinished-Logged". The null test must match the one
				// guarding Enter.
				if (loggingDisplayBuffer != null)
				{
					loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
				if (converged)
				{
					this.model.OutputParameters["UpdateFinished-Logged"].ValueBoolean = true;
				}
			}
		}

		/// <summary>
		/// Loads the logged data into the display buffer.
		/// </summary>
		/// <param name="paramTimeHistory">
		/// Time profile defining the locus of the elapsed-time, absolute-time or interval-periodtime.
		/// </param>
		/// <param name="utcLoadTimeBegin">
		/// Start of the time period to load.
		/// </param>
		/// <param name="utcLoadTimeEnd">
		/// End of the time period to load.
		/// </param>
		/// <returns> True if data was loaded, otherwise false. </returns> 
		public virtual bool LoadLoggedData(IParameterTimeHistory paramTimeHistory, DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd)
		{
			bool converged = false;
			bool markersLoaded = true;

			if (openLoggingRecording[this.currentLoggingRecording] == null)
			{
				return false;
			}
			if (loggingDisplayBuffer != null)
			{
				loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				int markersCapacity;
				// Equal begin and end load one sample, and any other range loads up to 100 marker
				// entries.
				if (utcLoadTimeBegin != utcLoadTimeEnd)
				{
					markersCapacity = 100;
				}
				else
				{
					markersCapacity = 1;
				}
				// Append recent data
				converged = this.loggedDataAdmin.Load
					(
						this.openLoggingRecording[this.currentLoggingRecording], paramTimeHistory,
						this.loggingMeasurementOutputs, this.loggedDataBuffer,
						markersCapacity, OutputParameterGroupIndex.Logged, 
						utcLoadTimeBegin, utcLoadTimeEnd, true,
						this.paramStartDateTimeProfile, this.paramStopDateTimeProfile, 
						this.paramElapsedTimeProfile, this.paramPersistentOverloadProfile,
						out markersLoaded
					);
				// A single-sample load leaves "MarkersLoaded" untouched.
				if (utcLoadTimeBegin != utcLoadTimeEnd)
				{
					this.model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;
				}
				return converged;
			}
			finally
			{
				if (loggingDisplayBuffer != null)
				{
					loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
				if (converged)
				{
					this.model.OutputParameters["UpdateFinished-Logged"].ValueBoolean = true;
				}
			}
		}
	};
}
