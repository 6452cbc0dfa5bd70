using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the logging front ends.
	/// </summary>
	public class SettingsLogging : SettingsCPB
	{
		/// <summary>
		/// The logging period in seconds, kept by the logging front end.
		/// </summary>
		public long LogRate
		{
			get { return ((FrontendLogging)Frontend).LogRate; }
			set { ((FrontendLogging)Frontend).LogRate = value; }
		}

		public bool SyncLoggingPeriodsWithClock
		{
			get { return ((FrontendLogging)Frontend).SyncLoggingPeriodsWithClock; }
			set { ((FrontendLogging)Frontend).SyncLoggingPeriodsWithClock = value; }
		}
	}
}
