/*
 * Adapts a factory-created ISystemInfo for use with a data file, forwarding WindowsBuildVersion,
 * HardwareVersion and ServiceCode to it. When the factory returned null, these properties give
 * fixed defaults: version -1.-1.-1, hardware 0.0 and an empty string.
 */
using PRIROLOR.BasicEnv.Hardware;
using System;



namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// System info object when connected to data file
    /// </summary>
    public class PersistentDataSystemInfo : ISystemInfo, IDisposable
    {
        #region Construction/Destruction
        public PersistentDataSystemInfo()
        {
            // Created once here; the null checks below cover a factory that returns null.
            systemInfo = SystemInfoFactory.CreateSystemInfo();
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Finalization is suppressed before the call; Dispose(bool) holds no cleanup, so both
            // paths do nothing further.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        
        ~PersistentDataSystemInfo()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #region Fields
        /// <summary>
        /// Null when the factory produced nothing; each forwarding property checks it.
        /// </summary>
        private ISystemInfo systemInfo;
        #endregion


        #region ISystemInfo Members

        public string InstrumentType
        {
            get { throw new NotImplementedException(); }
        }

        public SlmGeneration SlmGeneration
        {
            get { throw new NotImplementedException(); }
        }

        public ResetReason ResetReason
        {
            get { throw new NotImplementedException(); }
        }

        public DisplayType DisplayType
        {
            get { throw new NotImplementedException(); }
        }

        public int InstrumentSerialNumber
        {
            get { throw new NotImplementedException(); }
        }

        public BuildVersion WindowsBuildVersion
        {
            get
            {
                // -1 in every part stands for an unknown build when no wrapped object exists.
                if (systemInfo == null)
                    return new BuildVersion(-1, -1, -1);
                return systemInfo.WindowsBuildVersion;
            }
        }

        public BuildVersion BootloaderBuildVersion
        {
            get { throw new NotImplementedException(); }
        }

        public string CpldVersion
        {
            get { throw new NotImplementedException(); }
        }

        public string RtcVersion
        {
            get { throw new NotImplementedException(); }
        }

        public HardwareVersion HardwareVersion
        {
            get
            {
                // Copies the major and minor numbers into a new HardwareVersion instead of
                // returning the wrapped value; without a wrapped object, 0.0 is returned.
                HardwareVersion hw = new HardwareVersion(0, 0);
                if (systemInfo != null)
                    hw = new HardwareVersion(systemInfo.HardwareVersion.MajorVersion,
                        systemInfo.HardwareVersion.MinorVersion);
                return hw;
            }
        }

        public int CpuClockFrequencyMhz
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public IBootKeys BootKeys
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool IsProductionMode
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public IPcbInfoCollection PcbInfos
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string ServiceCode
        {
            get
            {
                // Returns an empty string, not null, when no wrapped object exists.
                if (systemInfo == null)
                    return "";
                return systemInfo.ServiceCode;
            }
        }

        public string ImageName
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion
    }
}
