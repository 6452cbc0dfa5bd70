using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the enhanced-logging front end.
	/// </summary>
	public class SettingsEnhancedLogging : SettingsLogging
	{
	}
}
