using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region LoggedDataBuffer
	/// <summary>
	/// class that contains buffer data that has been in produced by the last logging measurement, rendered by array of TimeHistoryRecordXxx.
	/// </summary>
	public class LoggedDataBuffer
	{
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordBooleanUser"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordBooleanUser[][] RecordsBoolean;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordInt16User"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordInt16User[][] RecordsInt16;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordInt32User"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordInt32User[][] RecordsInt32;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordDoubleUser"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordDoubleUser[][] RecordsDouble;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordDateTimeZoneUser"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordDateTimeZoneUser[][] RecordsDateTimeZone;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordTimeSpanUser"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordTimeSpanUser[][] RecordsTimeSpan;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordVectorInt16User"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordVectorInt16User[][] RecordsVectorInt16;
		/// <summary>
		/// buffer containing data for parameters through <see cref="TimeHistoryRecordVectorInt32User"/> records, by index of parameter in measurement result
		/// </summary>
		public TimeHistoryRecordVectorInt32User[][] RecordsVectorInt32;
		/// <summary>
		/// buffer containing data for parameters' records <see cref="TimeHistoryRecordVectorInt16User"/>, by index of parameter in measurement result
		/// in embedded array of each vector parameter
		/// </summary>
		public short[][] DataVectorInt16;
		/// <summary>
		/// buffer containing data for parameters' records <see cref="TimeHistoryRecordVectorInt32User"/>, by index of parameter in measurement result
		/// in embedded array of each vector parameter
		/// </summary>
		public int[][] DataVectorInt32;

		/// <summary>
		/// creates a new instance
		/// </summary>
		public LoggedDataBuffer()
		{
		}

		/// <summary>
		/// Allocates memory for logging records' containers
		/// </summary>
		/// <param name="nbr">the number of records identical to the number of parameters in measurement result</param>
		public void Allocate(int nbr)
		{
			// Each outer array is replaced only when its length differs from nbr. Replacing it
			// drops every per-parameter inner buffer, which AllocateData must then recreate.
			if (RecordsBoolean == null || RecordsBoolean.Length != nbr)
			{
				RecordsBoolean = new TimeHistoryRecordBooleanUser[nbr][];
			}
			if (RecordsInt16 == null || RecordsInt16.Length != nbr)
			{
				RecordsInt16 = new TimeHistoryRecordInt16User[nbr][];
			}
			if (RecordsDateTimeZone == null || RecordsDateTimeZone.Length != nbr)
			{
				RecordsDateTimeZone = new TimeHistoryRecordDateTimeZoneUser[nbr][];
			}
			if (RecordsTimeSpan == null || RecordsTimeSpan.Length != nbr)
			{
				RecordsTimeSpan = new TimeHistoryRecordTimeSpanUser[nbr][];
			}
			if (RecordsVectorInt16 == null || RecordsVectorInt16.Length != nbr)
			{
				RecordsVectorInt16 = new TimeHistoryRecordVectorInt16User[nbr][];
			}
			if (RecordsInt32 == null || RecordsInt32.Length != nbr)
			{
				RecordsInt32 = new TimeHistoryRecordInt32User[nbr][];
			}
			if (RecordsVectorInt32 == null || RecordsVectorInt32.Length != nbr)
			{
				RecordsVectorInt32 = new TimeHistoryRecordVectorInt32User[nbr][];
			}
			if (RecordsDouble == null || RecordsDouble.Length != nbr)
			{
				RecordsDouble = new TimeHistoryRecordDoubleUser[nbr][];
			}

			// The vector data arrays are indexed by the same parameter index as the record arrays,
			// so they are sized to nbr as well.
			if (DataVectorInt16 == null || DataVectorInt16.Length != nbr)
			{
				DataVectorInt16 = new short[nbr][];
			}

			if (DataVectorInt32 == null || DataVectorInt32.Length != nbr)
			{
				DataVectorInt32 = new int[nbr][];
			}
		}

		/// <summary>
		/// Allocates memory for logging the records' of a measured parameter
		/// </summary>
		/// <param name="i">index of parameter in measurement result.</param>
		/// <param name="dataType">data type of record</param>
		/// <param name="rank">rank of parameter</param>
		/// <param name="length">
		/// length of buffer to contain all records' for the parameter.
		/// (for array data type parameter it is the same for each vector index)
		/// </param>
		/// <param name="lengthDataVector">
		/// length of buffer to contain the array specified by rank 1 for set parameters of
		/// dataType <see cref="ParameterDataType.Int16"/> or <see cref="ParameterDataType.Int32"/>
		/// </param>
		public void AllocateData(int i, ParameterDataType dataType, int rank, int length, int lengthDataVector)
		{
			// Allocate must have been called with a count greater than i first; otherwise the
			// outer arrays are null or too short.
			switch (dataType)
			{
				case ParameterDataType.Boolean: // Event Counter
					// Only rank-0 booleans are buffered. Any other rank allocates nothing.
					if (rank == 0 && (RecordsBoolean[i] == null || RecordsBoolean[i].Length != length))
						RecordsBoolean[i] = new TimeHistoryRecordBooleanUser[length];
					break;
				case ParameterDataType.Int16:
					// Int16 and Int32 support rank 0 as scalar records and rank 1 as vector
					// records plus a flat data array. Any other rank allocates nothing.
					if (rank == 0)
					{
						if (RecordsInt16[i] == null || RecordsInt16[i].Length != length)
							RecordsInt16[i] = new TimeHistoryRecordInt16User[length];
					}
					else if (rank == 1)
					{
						// The data array is sized by lengthDataVector, independently of the record
						// count length.
						if (DataVectorInt16[i] == null || DataVectorInt16[i].Length != lengthDataVector)
							DataVectorInt16[i] = new short[lengthDataVector];

						if (RecordsVectorInt16[i] == null || RecordsVectorInt16[i].Length != length)
							RecordsVectorInt16[i] = new TimeHistoryRecordVectorInt16User[length];
					}
					break;
				case ParameterDataType.Int32:
					if (rank == 0)
					{
						if (RecordsInt32[i] == null || RecordsInt32[i].Length != length)
							RecordsInt32[i] = new TimeHistoryRecordInt32User[length];
					}
					else if (rank == 1)
					{
						if (DataVectorInt32[i] == null || DataVectorInt32[i].Length != lengthDataVector)
							DataVectorInt32[i] = new int[lengthDataVector];

						if (RecordsVectorInt32[i] == null || RecordsVectorInt32[i].Length != length)
							RecordsVectorInt32[i] = new TimeHistoryRecordVectorInt32User[length];
					}
					break;
				case ParameterDataType.Double:
					if (rank == 0 && (RecordsDouble[i] == null || RecordsDouble[i].Length != length))
						RecordsDouble[i] = new TimeHistoryRecordDoubleUser[length];
					break;
				case ParameterDataType.DateTimeZone:
					if (rank == 0 && (RecordsDateTimeZone[i] == null || RecordsDateTimeZone[i].Length != length))
						RecordsDateTimeZone[i] = new TimeHistoryRecordDateTimeZoneUser[length];
					break;
				case ParameterDataType.TimeSpan:
					if (rank == 0 && (RecordsTimeSpan[i] == null || RecordsTimeSpan[i].Length != length))
						RecordsTimeSpan[i] = new TimeHistoryRecordTimeSpanUser[length];
					break;
			}
		}
	}
	#endregion

	#region LoggingOverview
	/// <summary>
	/// Class managing the broad band measurement results furnished as LAeq, Lmax, Lmin (combined for all frequency weighting)
	/// during shorter intervals within a logging run. Also by ensemble of overviews it maintains a minimum of four latest overview records with the purpose to
	/// furnish useful information at logging pause.
	/// 
	/// If required by definition of shorter intervals, those overviews will not be complete because not all Leq data yielded during an entire logging run
	/// have been used for computation of LAeq, Lmax, Lmin belonging to these overviews.
	/// </summary>
	public class LoggingOverview : IDisposable
	{
		// size per of logging overview maintained for each frequency weighting type (current, archived)
		// (5 = Versionsnummer:word + Record_Id:word + Platz für Maximal 240 Leq-Max/Mix Paare (4byte) + Intervallzähler:byte)
		private const int headerLength = 5;
		/// <summary>
		/// The overview holds a 5-short header followed by 240 max/min pairs, 2 shorts each, so 5 +
		/// 480 = 485 shorts in all.
		/// </summary>
		public static readonly int dataLength = headerLength + 480;
		/// <summary>
		/// The number of pairs must stay even, because the compaction in Compute merges pairs two
		/// at a time into the first half.
		/// </summary>
		private const int noMaxMinPairs = 240;

		protected bool disposed;
		private bool started;
		private bool running;
		/// <summary>
		/// baseInterval is the number of TLOGPERIOD ticks that go into one pair, and baseCount
		/// counts the ticks already spent in the current pair.
		/// </summary>
		private short baseInterval = 1, baseCount;
		private short[] leqInput;
		/// <summary>
		/// overview points at whichever buffer Compute is currently writing: overviewOutput while
		/// running, overviewPause while paused.
		/// </summary>
		private short[] overview;
		private short[] overviewOutput;
		/// <summary>
		/// overviewPause is a snapshot taken at pause. Compute keeps advancing it during the pause,
		/// and CONTINUE copies it back into the output.
		/// </summary>
		private short[] overviewPause;
		private BroadBandFreqWeight freqWeight;

		public short[] LeqInput
		{
			set { leqInput = value; }
		}

		public short[] OverviewOutput
		{
			get { return overviewOutput; }
		}

		/// <summary>
		/// Set the frequency weight property for the logging overview CalculationComponents
		/// </summary>
		public BroadBandFreqWeight FreqWeight
		{
			set { freqWeight = value; }
		}

		/// <summary>
		/// Class constructor
		/// </summary>
		public LoggingOverview()
		{
			// Both buffers have the same length so that CopyTo between them in CommandHandler
			// always copies the full layout.
			overviewPause = new short[dataLength];
			overviewOutput = new short[dataLength];

			// Header slots: [0] is the header length, [1] is the index of the current pair, [2] is
			// the pair capacity and [3] is baseInterval. Slot [4] is never written here.
			overviewOutput[0] = headerLength;				// versionnummer 
			overviewOutput[2] = (short)noMaxMinPairs;		// max. Anzahl von Max/Min-Paaren

			// ResetOverview writes through overview, so overview has to be assigned before the
			// call.
			overview = overviewOutput;

			ResetOverview();
		}

		/// <summary>
		/// Defines behavior of the control (as per command) and maintenance of the outputs (overview) 
		/// </summary>
		/// <param name="command">the command issued</param>
		/// <param name="data">the measurement task id</param>
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.Start:
					// Start always resets the live output buffer, even if the previous run ended
					// while paused.
					overview = overviewOutput;
					ResetOverview();
					started = running = true;
					break;
				case CommandType.ResetTotalPeriod:
					// When no run is in progress, startup is handled like PROCESSDATA, which does
					// nothing. During a run it restarts the overview without changing the started
					// or running flags.
					if (!running) goto case CommandType.BackErase;
					ResetOverview();
					break;
				case CommandType.Continue:
					// The pause copy, including the pause markers written during the pause,
					// becomes the live output again.
					overviewPause.CopyTo(overviewOutput, 0);
					overview = overviewOutput;
					running = true;
					break;
				case CommandType.Stop:
					// The output stops changing here. Readers of OverviewOutput see the values
					// from the moment of the pause until the run continues.
					overviewOutput.CopyTo(overviewPause, 0);
					overview = overviewPause;
					running = false;
					break;
				case CommandType.Reset:
					overview = overviewOutput;
					ResetOverview();
					started = running = false;
					break;
				case CommandType.Compute:
					// Only the logging-period timer advances the overview. Any other timer value
					// is ignored.
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
						Compute();
					break;
				case CommandType.None:
				case CommandType.BackErase:
				case CommandType.ResetLogging: case CommandType.ResetPeriodReport:
				case CommandType.AxisDescriptor:
				case CommandType.BufferOverrun:
					break;
				default:
					// Any command not listed above is rejected, so a new CommandType member must
					// be added to this switch.
					throw new ArgumentOutOfRangeException("LeqAverager: Unknown command:" + command);
			}
		}

		/// <summary>
		/// Reset for new measurement run or if none has started yet
		/// </summary>
		private void ResetOverview()
		{
			baseInterval = 1;
			baseCount = 0;

			// The index starts at -1 so that the first Compute call, where baseCount 0 equals
			// baseInterval - 1 = 0, moves it to pair 0.
			overview[1] = -1;
			overview[3] = baseInterval;

			for (int i = 0; i < noMaxMinPairs; i++)
			{
				int idx = headerLength + 2 * i;
				// short.MinValue as max and short.MaxValue as min make the first real level win
				// both Math.Max and Math.Min.
				overview[idx] = short.MinValue;		// init or pause state for LAmax computation
				overview[idx + 1] = short.MaxValue;	// init or pause state for LAmin computation
			}
		}

		/// <summary>
		/// Update of logging overview data
		/// </summary>
		private void Compute()
		{
			if (started)
			{
				// A new pair is started every baseInterval ticks. For example, with baseInterval 2
				// the index advances on every second tick.
				if (baseCount == baseInterval - 1)
				{
					baseCount = 0;
					overview[1]++;
				}
				else
					baseCount++;

				// When the index runs past the last pair (239), the resolution is halved instead
				// of the data being dropped.
				if (overview[1] == noMaxMinPairs)
				{
					// Pairs 2i and 2i+1 are merged into pair i. This is done in ascending order,
					// so the write at index i never overwrites a source pair (2i or above) that is
					// still needed.
					for (int i = 0; i < noMaxMinPairs / 2; i++)
					{
						int idx = headerLength + 2 * i;
						// Source pairs are 4 shorts apart. For example, for i = 3 the target
						// starts at 5 + 6 = 11 and the sources start at 5 + 12 = 17 and 19.
						int idx_alt = headerLength + 4 * i;
						overview[idx] = Math.Max(overview[idx_alt], overview[idx_alt + 2]);
						overview[idx + 1] = Math.Min(overview[idx_alt + 1], overview[idx_alt + 3]);
					}

					// The upper 120 pairs are cleared to the reset state so that they can be
					// filled again at the doubled interval.
					for (int i = noMaxMinPairs / 2; i < noMaxMinPairs; i++)
					{
						int idx = headerLength + 2 * i;
						overview[idx] = short.MinValue;		// init or pause state for LAmax computation
						overview[idx + 1] = short.MaxValue;	// init or pause state for LAmin computation
					}

					// For example, after 240 ticks at interval 1 the first 120 pairs each cover 2
					// ticks, and the index becomes 120, which is the first cleared pair.
					baseInterval *= 2;
					baseCount = 0;
					// Halving 240 gives 120, which points at the first cleared pair.
					overview[1] /= 2;
					overview[3] = baseInterval;
				}

				// Index is in the range 0 to 239 here, so index + 1 stays within dataLength.
				int index = headerLength + 2 * overview[1];
				if (running)
				{
					// A and C weighting read element 0 of the Leq input, and the Acu and Ccu
					// weightings read element 3. For any other weighting the pair is left
					// unchanged.
					if (freqWeight == BroadBandFreqWeight.AC || freqWeight == BroadBandFreqWeight.CZ)
					{
						overview[index] = Math.Max(leqInput[0], overview[index]);
						overview[index + 1] = Math.Min(leqInput[0], overview[index + 1]);
					}
					else if (freqWeight == BroadBandFreqWeight.AZ || freqWeight == BroadBandFreqWeight.BZ)
					{
						overview[index] = Math.Max(leqInput[3], overview[index]);
						overview[index + 1] = Math.Min(leqInput[3], overview[index + 1]);
					}
				}
				else
				{
					// While paused, the pair gets the reverse of the reset values (max =
					// short.MaxValue, min = short.MinValue). This marks the interval as paused, as
					// opposed to an interval with no data.
					overview[index] = short.MaxValue;
					overview[index + 1] = short.MinValue;
				}
			}
		}

		~LoggingOverview()
		{
			Dispose(false);
		}

		/// <summary>
		/// IDisposable interface
		/// </summary>
		public void Dispose()
		{
			// The finalizer is suppressed before disposing, so Dispose(false) does not run again
			// afterwards.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose managed resources
		/// </summary>
		/// <param name="disposing">true when explicitly disposed, false when implicitly disposed</param>
		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				// The flag makes repeated Dispose calls, or a Dispose followed by the finalizer,
				// do nothing after the first.
				if (!disposed)
				{                                                  // do this only once
					disposed = true;
				}
			};
		}
	}
	#endregion

	#region LoggingDisplayStateMachine
	/// <summary>
	/// Possible actions to be performed as a result of a state machine transition
	/// </summary>
	public class LoggingDisplayTransitionArgs : EventArgs
	{
		/// <summary>
		/// the action to perform
		/// </summary>
		public LoggingDisplayStateOutputs stateOutputs;

		/// <summary>
		/// create a new instance
		/// </summary>
		/// <param name="stateOutputs">the action to perform</param>
		public LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs stateOutputs)
		{
			this.stateOutputs = stateOutputs;
		}
	}

	/// <summary>
	/// State machine managing the display behavior of logging
	/// </summary>
	public class LoggingDisplayStateMachine : StateMachine
	{
		/// <summary>
		/// loggingDisplayControl is invoked directly by every transition action, so at least one
		/// LoggingDisplayControl handler must be attached before any transition runs.
		/// </summary>
		private LoggingDisplayTransitionEventHandler loggingDisplayControl;

		/// <summary>
		/// create a new instance
		/// </summary>
		public LoggingDisplayStateMachine()
			: base(5)
		{
			// The base is constructed for five states, matching the five states registered here.
			RegisterState((int)LoggingDisplayStates.Error, 0);
			RegisterState((int)LoggingDisplayStates.Stopped, 6);
			RegisterState((int)LoggingDisplayStates.Running, 4);
			RegisterState((int)LoggingDisplayStates.Paused, 6);
			RegisterState((int)LoggingDisplayStates.PausedWhitoutData, 6);
			// transitions
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.Start, (int)LoggingDisplayStates.Running, DoStart);
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.Reset, (int)LoggingDisplayStates.Stopped, DoReset);
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.Pause, (int)LoggingDisplayStates.Stopped, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.Save, (int)LoggingDisplayStates.Stopped, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.ResetLogging, (int)LoggingDisplayStates.Stopped, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Stopped, (int)LoggingDisplayStateTransitions.ResetTotalPeriod, (int)LoggingDisplayStates.Stopped, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Running, (int)LoggingDisplayStateTransitions.ResetLogging, (int)LoggingDisplayStates.Running, DoRunningResetLogging);
			RegisterTransition((int)LoggingDisplayStates.Running, (int)LoggingDisplayStateTransitions.Pause, (int)LoggingDisplayStates.Paused, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Running, (int)LoggingDisplayStateTransitions.Reset, (int)LoggingDisplayStates.Running, DoReset);
			RegisterTransition((int)LoggingDisplayStates.Running, (int)LoggingDisplayStateTransitions.ResetTotalPeriod, (int)LoggingDisplayStates.Running, DoRunningResetTotalPeriod);
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.ResetLogging, (int)LoggingDisplayStates.PausedWhitoutData, DoPauseResetLogging);
			// Both continue transitions lead back to Running, but only the one from
			// PauseWithoutData signals an action. This one signals Nothing.
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.Continue, (int)LoggingDisplayStates.Running, DoNothing);
			// Reset from either pause state returns to Setup, while Reset in Setup or Running
			// keeps the current state.
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.Reset, (int)LoggingDisplayStates.Stopped, DoReset);
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.Save, (int)LoggingDisplayStates.Stopped, DoPauseSave);
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.Pause, (int)LoggingDisplayStates.Paused, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.Paused, (int)LoggingDisplayStateTransitions.ResetTotalPeriod, (int)LoggingDisplayStates.Paused, DoPauseResetTotalPeriod);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.ResetLogging, (int)LoggingDisplayStates.PausedWhitoutData, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.Continue, (int)LoggingDisplayStates.Running, DoPauseWithoutDataContinue);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.Reset, (int)LoggingDisplayStates.Stopped, DoReset);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.Save, (int)LoggingDisplayStates.Stopped, DoPauseWithoutDataSave);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.Pause, (int)LoggingDisplayStates.PausedWhitoutData, DoNothing);
			RegisterTransition((int)LoggingDisplayStates.PausedWhitoutData, (int)LoggingDisplayStateTransitions.ResetTotalPeriod, (int)LoggingDisplayStates.PausedWhitoutData, DoPauseResetTotalPeriod);
			// Start the state machine
			Start((int)LoggingDisplayStates.Stopped);
		}

		/// <summary>
		/// perform a state trace transition of the state machine. 
		/// 
		/// An exception is thrown if an error state is reached.
		/// </summary>
		/// <param name="transition">the state trace transition to perform</param>
		public void DoTransitionTrace(LoggingDisplayStateTransitions transition)
		{
			// The lock matches the Synchronized event accessors, which lock on this instance, so
			// handlers cannot be added or removed while a transition is running.
			lock (this)
			{
				// The previous state is captured so the exception message can name the state the
				// failed transition started from.
				LoggingDisplayStates prevstate = CurrentState;
				DoTransition((int)transition);
				if (CurrentState == LoggingDisplayStates.Error)
				{
					// The machine stays in the Error state after this throw. No transition out of
					// Error is registered.
					throw new InvalidOperationException(@"Error State reached, transition " +
						transition + @" was executed in state " + prevstate);
				}
			}
		}

		/// <summary>
		/// perform a state transition of the state machine. 
		/// 
		/// An exception is thrown if an error state is reached.
		/// </summary>
		/// <param name="transition">the state transition to perform</param>
		public void DoTransition(LoggingDisplayStateTransitions transition)
		{
			lock (this)
			{
				LoggingDisplayStates prevstate = CurrentState;
				DoTransition((int)transition);
				if (CurrentState == LoggingDisplayStates.Error)
				{
					throw new InvalidOperationException(@"Error State reached, transition " +
						transition + @" was executed in state " + prevstate);
				}
			}
		}

		/// <summary>
		/// called when the display should be started
		/// </summary>
		private void DoStart()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.Start);
			// The output is delivered synchronously on the caller's thread while the lock is still
			// held.
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the display should be reset
		/// </summary>
		private void DoReset()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.Reset);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be reset
		/// </summary>
		private void DoRunningResetLogging()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.RunningResetLogging);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be reset
		/// </summary>
		private void DoRunningResetTotalPeriod()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.RunningResetTotalPeriod);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be reset
		/// </summary>
		private void DoPauseResetLogging()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.PauseResetLogging);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the total period should be reset
		/// </summary>
		private void DoPauseResetTotalPeriod()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.PauseResetTotalPeriod);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be paused where no data was produced
		/// </summary>
		private void DoPauseWithoutDataContinue()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.PauseWithoutDataContinue);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be saved
		/// </summary>
		private void DoPauseSave()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.PauseSave);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when the logging should be saved where no data was produced
		/// </summary>
		private void DoPauseWithoutDataSave()
		{
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.PauseWithoutDataSave);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// called when nothing should be done
		/// </summary>
		private void DoNothing()
		{
			// Handlers are notified even for no-op transitions, with the Nothing output.
			LoggingDisplayTransitionArgs args = new LoggingDisplayTransitionArgs(LoggingDisplayStateOutputs.Nothing);
			loggingDisplayControl(this, args);
		}

		/// <summary>
		/// event fired when a transition occurs
		/// </summary>
		public event LoggingDisplayTransitionEventHandler LoggingDisplayControl
		{
			// Synchronized accessors lock on this, the same object used by DoTransition.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { loggingDisplayControl += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { loggingDisplayControl -= value; }
		}

		/// <summary>
		/// the current state
		/// </summary>
		public LoggingDisplayStates CurrentState
		{
			get
			{
				return (LoggingDisplayStates)base.CurrentState;
			}
		}
	}
	#endregion

	#region NoMeasurementMachineLoggingSLM
	/// <summary>
	/// class for a NULL measurement machine for the sound level meter
	/// implementing <see cref="IMeasurementMachine"/> interface
	/// </summary>
	class NoMeasurementMachineLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		/// <summary>
		/// create a new instance
		/// </summary>
		/// <param name="model">model of the sound level meter</param>
		/// <param name="templateModel">model of the sound level meter template</param>
		/// <param name="outputParameters">measurement result instance</param>
		public NoMeasurementMachineLoggingSLM(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
			: base(model, templateModel, outputParameters, false)
		{
		}

		/// <summary>
		/// dispose resources
		/// </summary>
		/// <param name="disposing">true if explicit dispose</param>
		protected override void Dispose(bool disposing)
		{
			// The guard relies on the base class setting disposed, so base disposal runs only
			// once.
			if (!disposed)
			{
				base.Dispose(disposing);
			}
		}

		#region Properties

		/// <summary>
		/// False always
		/// </summary>
		public override bool CantStore
		{
			get { return false; }
		}

		/// <summary>
		/// Zero always
		/// </summary>
		public override float SoundCpuInstantaneousLoad
		{
			get { return 0; }
		}

		/// <summary>
		/// Zero always
		/// </summary>
		public override float DisplayBufferCpuInstantaneousLoad
		{
			get { return 0; }
		}

		/// <summary>
		/// Zero always
		/// </summary>
		public override float FrontendCpuInstantaneousLoad
		{
			get { return 0; }
		}

		/// <summary>
		/// Returns "No frontend" always
		/// </summary>
		public override string FrontendName
		{
			get { return "No frontend"; }
		}

		/// <summary>
		/// False always
		/// </summary>
		public override bool HasStored
		{
			get { return false; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Initialize
		/// </summary>
		public override void Initialize()
		{
			// Outputs are created with measurements marked unsupported before the base
			// initialization runs.
			CreateSetMeasurementOutputs(false);
			base.Initialize();
		}

		/// <summary>
		/// Create measurement outputs
		/// </summary>
		/// <param name="measurementsSupported">True if measurement?</param>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			base.CreateSetMeasurementOutputs(measurementsSupported);
		}

		/// <summary>
		/// Backerase
		/// </summary>
		public override void BackErase()
		{
			// Leave blank
		}

		/// <summary>
		/// Data stored
		/// </summary>
		public override void DataStored()
		{
			// Leave blank
		}

		/// <summary>
		/// Data not stored
		/// </summary>
		public override void DataNotStored()
		{
			// Leave blank
		}

		/// <summary>
		/// Pause continue
		/// </summary>
		public override void PauseContinue()
		{
			// Leave blank
		}

		/// <summary>
		/// Reinitialize
		/// </summary>
		/// <param name="suspend">post/done state for calling UI</param>
		public override void ReInitialize(bool suspend)
		{
			// Leave blank
		}

		/// <summary>
		/// Reset
		/// </summary>
		public override void Reset()
		{
			// Leave blank
		}

		/// <summary>
		/// Start
		/// </summary>
		public override void Start()
		{
			// Leave blank
		}

		/// <summary>
		/// Startup
		/// </summary>
		public override void StartUp()
		{
			// Leave blank
		}

		/// <summary>
		/// Stop
		/// </summary>
		public override void Stop()
		{
			// Leave blank
		}

		/// <summary>
		/// Store
		/// </summary>
		public override void Store()
		{
			// Leave blank
		}

		/// <summary>
		/// Start calibrartion
		/// </summary>
		public override void StartCalibration()
		{
			// Leave blank
		}

		/// <summary>
		/// Continue calibration
		/// </summary>
		public override void ContinueCalibration()
		{
			// Leave blank
		}

		/// <summary>
		/// Stop calibration
		/// </summary>
		public override void StopCalibration()
		{
			// Leave blank
		}

		/// <summary>
		/// Suspend update?
		/// </summary>
		/// <param name="suspend">True if suspended</param>
		public override void SuspendUpdate(bool suspend)
		{
			// Leave blank
		}

		/// <summary>
		/// Testsignal
		/// </summary>
		public override bool TestSignal
		{
			// Leave blank
			get { return false; }
			set { }
		}

		/// <summary>
		/// Confirm chnage
		/// </summary>
		/// <param name="change">Type of change</param>
		/// <returns>Always true</returns>
		public override bool ConfirmChange(ConfirmedChange change)
		{
			// Every change is accepted without confirmation because there is no frontend to check
			// against.
			return true;
		}

		/// <summary>
		/// Suspend
		/// </summary>
		public override void Suspend()
		{
			// Leave blank
		}

		/// <summary>
		/// Unsuspend
		/// </summary>
		public override void UnSuspend()
		{
			// Leave blank
		}

		/// <summary>
		/// Create annotation
		/// </summary>
		/// <param name="container">Container handler</param>
		/// <param name="type">Annotation type</param>
		/// <param name="profileContainerAnnotations">container handler of profile annotation</param>
		/// <param name="dateTimeZone">date and time of creating annotation</param>
		/// <returns>Always null</returns>
		public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			return null;
		}

		/// <summary>
		/// Create sound annotation
		/// </summary>
		/// <param name="dateTimeZone">date and time of creating annotation</param>
		/// <param name="profileContainerAnnotations">container handler of profile annotation</param>
		/// <returns>Always null</returns>
		public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			return null;
		}

		/// <summary>
		/// Actions before change
		/// </summary>
		protected override void ActionsBeforeChange()
		{
			// No measurement frontend. Leave blank.
		}

		/// <summary>
		/// Actions after change
		/// </summary>
		protected override void ActionsAfterChange()
		{
			// No measurement frontend. Leave blank.
		}

		/// <summary>
		/// No measurement frontend. Return false always.
		/// </summary>
		/// <returns>No measurement frontend. Return false always.</returns>
		protected override bool HasBeenMeasuringForLongPeriod()
		{
			return false;
		}

		/// <summary>
		/// No measurement frontend. Set false always.
		/// </summary>
		/// <param name="allow">No measurement frontend. Set false always.</param>
		protected override void PresetTimeAllowed(out bool allow)
		{
			// Preset time is never allowed for this machine.
			allow = false;
		}

		/// <summary>
		/// No measurement frontend. Return false always.
		/// </summary>
		/// <returns>No measurement frontend. Return false always.</returns>
		protected override bool SetupChangeWarningNeeded()
		{
			return false;
		}

		/// <summary>
		/// No measurement frontend. Leave blank.
		/// </summary>
		/// <param name="templateParameter">No measurement frontend. Leave blank.</param>
		protected override void SetupParameterChanged(bool templateParameter)
		{
			// No measurement frontend. Leave blank.
		}
		#endregion
	}
	#endregion
}
