/*
 * An IBootKeys in which every property always returns false. Callers get an implementation that
 * reports no key pressed, without calling any native code.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
    public class NoBootKeys : IBootKeys
    {
        public bool ImageDownloadPressed { get { return false; } }
        public bool TouchCalibrationPressed { get { return false; } }
        public bool CleanBootPressed { get { return false; } }
        public bool RestoreFactorySettingsPressed { get { return false; } }
        public bool AppDefinedPressed { get { return false; } }
        public bool ActiveSyncPressed { get { return false; } }
        public bool RndisPressed { get { return false; } }
        public bool UpdateApplicationPressed { get { return false; } }
    }
}
