using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the enhanced-logging front end.
	/// </summary>
	public class SettingsEnhancedLogging : SettingsLogging
	{
		/// <summary>
		/// The report period in seconds, kept by the enhanced-logging front end like the rest.
		/// </summary>
		public long EnhancedLogRate
		{
			get { return ((FrontendEnhancedLogging)Frontend).EnhancedLogRate; }
			set { ((FrontendEnhancedLogging)Frontend).EnhancedLogRate = value; }
		}

		public bool TotalPeriodLogging
		{
			get { return ((FrontendEnhancedLogging)Frontend).TotalPeriodLogging; }
			set { ((FrontendEnhancedLogging)Frontend).TotalPeriodLogging = value; }
		}

		public long TotalPeriodLogRate
		{
			get { return ((FrontendEnhancedLogging)Frontend).TotalPeriodLogRate; }
			set { ((FrontendEnhancedLogging)Frontend).TotalPeriodLogRate = value; }
		}

		public DateTime SaveLoggedDataAt
		{
			get { return ((FrontendEnhancedLogging)Frontend).SaveLoggedDataAt; }
			set { ((FrontendEnhancedLogging)Frontend).SaveLoggedDataAt = value; }
		}
	}
}
