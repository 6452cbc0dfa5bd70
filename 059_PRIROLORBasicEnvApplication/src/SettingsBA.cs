using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the building-acoustics front end, which measures as the reverberation-time one.
	/// </summary>
	public class SettingsBA : SettingsRT
	{
	}
}
