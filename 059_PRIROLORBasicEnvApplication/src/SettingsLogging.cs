using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the logging front ends.
	/// </summary>
	public class SettingsLogging : SettingsCPB
	{
	}
}
