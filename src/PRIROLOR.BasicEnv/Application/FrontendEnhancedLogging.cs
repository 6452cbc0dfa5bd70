/*
 * Extends the logging frontend with a second, shorter periodic report and an optional total-period
 * report, driven by repeated calls to ResetLoggingCheck with the current DSP state. Each call
 * advances three counters: the inherited logTime, enhancedLogTime and totalPeriodLogTime. When a
 * counter reaches its rate, or, with syncWithClock, when the absolute second is a multiple of the
 * rate, the matching command is raised through OnExecuteCommand. Start, Reset, later Initialize
 * calls and the start descriptor all zero the counters, and totalLogTime = -1 means not started.
 * The counters count seconds, as the one-day default of 86400 and the time-of-day checks show.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class FrontendEnhancedLogging : FrontendLogging
	{
		private bool disposed;

		/// <summary>
		/// Ticks since the last period report; cleared on each ResetPeriodReport and on each
		/// total-period reset.
		/// </summary>
		private long enhancedLogTime;

		/// <summary>
		/// Ticks since the last total-period reset; advanced only while totalPeriodLogging is true.
		/// </summary>
		private long totalPeriodLogTime;

		private bool totalPeriodLogging;

		/// <summary>
		/// A period report comes every 10 ticks, or with syncWithClock at each clock second
		/// divisible by 10. Must not be 0, because ResetLoggingCheck takes the tick count modulo
		/// this value.
		/// </summary>
		private long enhancedLogRate = 10L;

		/// <summary>
		/// One day in seconds.
		/// </summary>
		private long totalPeriodLogRate = 86400L;

		private DateTime saveLoggedDataAt = DateTime.MinValue;

		/// <summary>
		/// Second of the day derived from saveLoggedDataAt. It stays 0 until the setter runs, and 0
		/// matches midnight, so a total-period reset also fires at midnight.
		/// </summary>
		private long saveLoggedDataAtInSec;

		/// <summary>
		/// The first Initialize call keeps the constructor's counter values; only later calls clear
		/// them again.
		/// </summary>
		private bool initialize = true;

		public FrontendEnhancedLogging(string name, bool Instrument2270)
			: base(name, Instrument2270)
		{
			logTime = 0L;
			enhancedLogTime = 0L;
			// -1 marks "not started": the pause branch of ResetLoggingCheck ignores ticks until a
			// running tick or the start descriptor moves this off -1.
			totalLogTime = -1L;
			totalPeriodLogTime = 0L;
		}

		/// <summary>
		/// The counters are cleared only when an earlier Initialize already ran; the first call
		/// just drops the flag.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			if (!initialize)
			{
				logTime = 0L;
				enhancedLogTime = 0L;
				totalLogTime = -1L;
				totalPeriodLogTime = 0L;
			}
			else
			{
				initialize = false;
			}
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsEnhancedLogging();
		}

		internal override void InitializeOutputs()
		{
			Outputs = new OutputsEnhancedLogging();
		}

		/// <summary>
		/// Counters are cleared under the lock before the start input is queued, so the first tick
		/// after start counts from zero. WaitDone runs outside the lock, so other calls that lock
		/// this instance are not blocked while waiting.
		/// </summary>
		public override void Start()
		{
			bool mustWait = false;
			lock (this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				enhancedLogTime = 0L;
				logTime = 0L;
				totalLogTime = -1L;
				totalPeriodLogTime = 0L;
				mustWait = NewMeasurementInput(msI.start);
			}
			if (mustWait)
			{
				WaitDone();
			}
		}

		public override void Reset()
		{
			lock (this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				logTime = 0L;
				totalLogTime = -1L;
				enhancedLogTime = 0L;
				totalPeriodLogTime = 0L;
				ResetMeasurement();
				OnMeasurementChanged(measurementDescState.resetDesc);
			}
		}

		/// <summary>
		/// Running ticks always advance the counters; pause ticks advance them only after a start.
		/// Example with syncWithClock and startDateTimeInSec 1003: after Start sets totalLogTime to
		/// -1, the first running tick makes it 0, and the period report fires at totalLogTime 7
		/// (second 1010), then every 10 ticks.
		/// </summary>
		protected override void ResetLoggingCheck(short DspState)
		{
			bool resetLogging = false;
			bool resetPeriodReport = false;
			switch ((FrontendBase.DspState)DspState)
			{
			case FrontendBase.DspState.Running:
				totalLogTime++;
				logTime++;
				resetLogging = false;
				if (syncWithClock)
				{
					// Absolute second since the epoch used by startDateTimeInSec, so reports line
					// up with wall-clock multiples of logRate and not with the start time.
					long clockSecond = startDateTimeInSec + totalLogTime;
					if (clockSecond % logRate == 0)
					{
						resetLogging = true;
					}
				}
				else if (logTime % logRate == 0)
				{
					resetLogging = true;
				}
				if (resetLogging)
				{
					logTime = 0L;
					OnExecuteCommand(CommandType.ResetLogging, null);
				}
				enhancedLogTime++;
				resetPeriodReport = false;
				if (syncWithClock)
				{
					long clockSecond = startDateTimeInSec + totalLogTime;
					if (clockSecond % enhancedLogRate == 0)
					{
						resetPeriodReport = true;
					}
				}
				else if (enhancedLogTime % enhancedLogRate == 0)
				{
					resetPeriodReport = true;
				}
				if (resetPeriodReport)
				{
					enhancedLogTime = 0L;
					OnExecuteCommand(CommandType.ResetPeriodReport, null);
				}
				if (totalPeriodLogging)
				{
					totalPeriodLogTime++;
					// The early warning comes 10 ticks before a total-period reset.
					long earlyWarningTicks = 10L;
					long secondOfDay = (startDateTimeInSec + totalLogTime) % 86400;
					bool resetTotalPeriod = false;
					// The third term covers a save time just past midnight while the current
					// second is still before it: save at 00:00:05 (5) and secondOfDay 86395 give
					// 86400 + 5 - 86395 = 10, so the warning fires.
					if (totalPeriodLogTime == totalPeriodLogRate - earlyWarningTicks || saveLoggedDataAtInSec - secondOfDay == earlyWarningTicks || 86400 + saveLoggedDataAtInSec - secondOfDay == earlyWarningTicks)
					{
						OnExecuteCommand(CommandType.ResetTotalPeriodEarlyWarning, null);
					}
					// The reset fires when the period count reaches the rate or when the clock
					// reaches the save time of day, whichever comes first.
					if (totalPeriodLogTime == totalPeriodLogRate || saveLoggedDataAtInSec - secondOfDay == 0 || 86400 + saveLoggedDataAtInSec - secondOfDay == 0)
					{
						resetTotalPeriod = true;
					}
					if (resetTotalPeriod)
					{
						// Clearing the log and period counters too restarts both intervals from
						// the new total period.
						totalPeriodLogTime = 0L;
						enhancedLogTime = 0L;
						logTime = 0L;
						busy = true;
						OnExecuteCommand(CommandType.ResetTotalPeriod, null);
					}
				}
				break;
			case FrontendBase.DspState.InPause:
				// No counter advances during a pause that comes before any start, because
				// totalLogTime is still -1.
				if (totalLogTime != -1)
				{
					totalLogTime++;
				}
				if (totalLogTime != -1 && logTime >= 0)
				{
					logTime++;
					resetLogging = false;
					if (syncWithClock)
					{
						long clockSecond = startDateTimeInSec + totalLogTime;
						if (clockSecond % logRate == 0)
						{
							resetLogging = true;
						}
					}
					else if (logTime % logRate == 0)
					{
						resetLogging = true;
					}
					if (resetLogging)
					{
						logTime = 0L;
						OnExecuteCommand(CommandType.ResetLogging, null);
					}
				}
				if (totalLogTime != -1 && enhancedLogTime >= 0)
				{
					enhancedLogTime++;
					resetPeriodReport = false;
					if (syncWithClock)
					{
						long clockSecond = startDateTimeInSec + totalLogTime;
						if (clockSecond % enhancedLogRate == 0)
						{
							resetPeriodReport = true;
						}
					}
					else if (enhancedLogTime % enhancedLogRate == 0)
					{
						resetPeriodReport = true;
					}
					if (resetPeriodReport)
					{
						enhancedLogTime = 0L;
						OnExecuteCommand(CommandType.ResetPeriodReport, null);
					}
				}
				// A totalPeriodLogRate of -1 stops total-period counting during a pause, but not
				// during running ticks.
				if (totalPeriodLogging && totalPeriodLogRate != -1 && totalPeriodLogTime >= 0)
				{
					totalPeriodLogTime++;
					long earlyWarningTicks = 10L;
					long secondOfDay = (startDateTimeInSec + totalLogTime) % 86400;
					bool resetTotalPeriod = false;
					if (totalPeriodLogTime == totalPeriodLogRate - earlyWarningTicks || saveLoggedDataAtInSec - secondOfDay == earlyWarningTicks || 86400 + saveLoggedDataAtInSec - secondOfDay == earlyWarningTicks)
					{
						OnExecuteCommand(CommandType.ResetTotalPeriodEarlyWarning, null);
					}
					if (totalPeriodLogTime == totalPeriodLogRate || saveLoggedDataAtInSec - secondOfDay == 0 || 86400 + saveLoggedDataAtInSec - secondOfDay == 0)
					{
						resetTotalPeriod = true;
					}
					if (resetTotalPeriod)
					{
						totalPeriodLogTime = 0L;
						enhancedLogTime = 0L;
						logTime = 0L;
						busy = true;
						OnExecuteCommand(CommandType.ResetTotalPeriod, null);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Turns measurement descriptor changes into frontend commands; other states are ignored.
		/// </summary>
		internal override void executeCommand(measurementDescState newState)
		{
			switch (newState)
			{
			case measurementDescState.continueDesc:
				OnExecuteCommand(CommandType.Continue, null);
				break;
			case measurementDescState.startDesc:
				{
					var dTZone = DateTime.UtcNow;
					// 10,000,000 ticks make one second. The start time is rounded to the nearest
					// whole second: 0.4 s past is cut off, 0.7 s past moves up by 0.3 s.
					long ticksPastSecond = dTZone.Ticks % 10000000;
					if (ticksPastSecond < 5000000)
					{
						dTZone = dTZone.AddTicks(-ticksPastSecond);
					}
					else
					{
						dTZone = dTZone.AddTicks(10000000 - ticksPastSecond);
					}
					startDateTime = new PRIROLOR.Platform.Utility.DateTimeZone(dTZone, PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.CurrentTimeZone,
						PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.DaylightSavingsActive);
					// Here totalLogTime starts at 0, not -1, so the first running tick makes it 1
					// and pause ticks are counted at once.
					totalLogTime = 0L;
					logTime = 0L;
					enhancedLogTime = 0L;
					totalPeriodLogTime = 0L;
					OnExecuteCommand(CommandType.Start, Splitter.DSPTime);
				}
				break;
			case measurementDescState.stopDesc:
				OnExecuteCommand(CommandType.Stop, null);
				break;
			case measurementDescState.backEraseDesc:
				OnExecuteCommand(CommandType.BackErase, null);
				break;
			case measurementDescState.resetDesc:
				OnExecuteCommand(CommandType.Reset, null);
				break;
			}
		}

		/// <summary>
		/// Read and written under a lock on this instance, the same lock Start and Reset take. Must
		/// be positive (see the field).
		/// </summary>
		internal virtual long EnhancedLogRate
		{
			get
			{
				lock (this)
				{
					return enhancedLogRate;
				}
			}
			set
			{
				lock (this)
				{
					enhancedLogRate = value;
				}
			}
		}

		public virtual bool TotalPeriodLogging
		{
			get
			{
				lock (this)
				{
					return totalPeriodLogging;
				}
			}
			set
			{
				lock (this)
				{
					totalPeriodLogging = value;
				}
			}
		}

		public virtual long TotalPeriodLogRate
		{
			get
			{
				lock (this)
				{
					return totalPeriodLogRate;
				}
			}
			set
			{
				lock (this)
				{
					totalPeriodLogRate = value;
				}
			}
		}

		/// <summary>
		/// Only the time of day is kept for the comparison: 01:02:03 gives 3723 seconds, and the
		/// date part is ignored. Unlike the other properties, this one takes no lock.
		/// </summary>
		internal DateTime SaveLoggedDataAt
		{
			get
			{
				return saveLoggedDataAt;
			}
			set
			{
				saveLoggedDataAt = value;
				saveLoggedDataAtInSec = saveLoggedDataAt.Hour * 3600 + saveLoggedDataAt.Minute * 60 + saveLoggedDataAt.Second;
			}
		}

		~FrontendEnhancedLogging()
		{
			Dispose(disposing: false);
		}

		/// <summary>
		/// Finalization is suppressed before the managed dispose runs, so the finalizer's
		/// unmanaged-only path cannot follow.
		/// </summary>
		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(disposing: true);
		}

		/// <summary>
		/// The base class disposes first, then this instance marks itself disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}
}
