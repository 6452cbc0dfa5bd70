namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// The keys held down while the instrument booted.
	/// </summary>
	public interface IBootKeys
	{
		bool ImageDownloadPressed { get; }
		bool TouchCalibrationPressed { get; }
		bool CleanBootPressed { get; }
		bool RestoreFactorySettingsPressed { get; }
		bool AppDefinedPressed { get; }
		bool ActiveSyncPressed { get; }
		bool RndisPressed { get; }
		bool UpdateApplicationPressed { get; }
	}
}
