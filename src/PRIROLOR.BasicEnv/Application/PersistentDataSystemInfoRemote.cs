using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    public partial class PersistentDataSystemInfoRemote : ISystemInfo, IDisposable
    {
        /// <summary>
        /// The persistent data facade instance, which is connected to this object.
        /// </summary>
        PersistentDataFacade persistentDataFacade;

        bool disposed;

        /// <summary>
        /// Initializes a new instance of the PersistentDataSystemInfoRemote class.
        /// </summary>
        /// <param name="persistentDataFacade">
        /// The persistent data facade.
        /// </param>
        public PersistentDataSystemInfoRemote(PersistentDataFacade persistentDataFacade)
        {
            this.persistentDataFacade = persistentDataFacade;
        }

        /// <summary>
        /// Gets the Windows CE Version the instrument is running.
        /// </summary>
        public BuildVersion WindowsBuildVersion
        {
            get
            {
                // Every path overwrites this value, so (-1,-1,-1) is never returned. A successful
                // call gives the reported numbers, and any failure gives 1.0.0.
                BuildVersion version = new BuildVersion(-1, -1, -1);
                try
                {
                    int major, minor, build;
                    // The out parameters must be assigned by the callee, so the three variables
                    // need no initial values.
                    persistentDataFacade.WindowsBuildVersion(out major, out minor, out build);
                    version = new BuildVersion(major, minor, build);
                }
                catch 
                {
                    version = new BuildVersion(1, 0, 0);            // Major, Minor, Subminor must be 0 and higher. Version must not be 0.
                }
                return version;
            }
        }

        /// <summary>
        /// Gets the hardware version of the instrument.
        /// </summary>
        public HardwareVersion HardwareVersion
        {
            get
            {
                int major = 0;
                int minor = 0;
                // Unlike WindowsBuildVersion there is no try here, so a failure in the facade
                // reaches the caller. The initial zeros are always replaced, because out arguments
                // must be assigned.
                persistentDataFacade.HardwareVersion(out major, out minor);
                HardwareVersion hardwareVersion = new HardwareVersion(major, minor);
                return hardwareVersion;
            }
        }

        /// <summary>
        /// Gets the service code of the instrument.
        /// </summary>
        public string ServiceCode
        {
            get
            {
                string serviceCode = "";
                // The empty-string initial value is always replaced by the facade result.
                serviceCode = persistentDataFacade.ServiceCode();
                return serviceCode;
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) only sets the flag. This class has no finalizer and holds no event
            // subscription, so a second call does nothing more.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose() calls Dispose(true).
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly or indirectly by a user's
        /// code. Managed and unmanaged resources can be disposed. If disposing equals false, the
        /// method has been called by the runtime from inside the finalizer and you should not
        /// reference other objects.
        /// </param>
        protected internal virtual void Dispose(bool disposing)
        {
            // The flag is tested and set under one lock, so concurrent Dispose calls set it only
            // once.
            lock (this)
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                }
            }
        }
    }
}
