using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the CPB front end of the light instruments.
	/// </summary>
	public class SettingsLight : SettingsCPB
	{
	}
}
