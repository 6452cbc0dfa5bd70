/*
 * Implements the license-management interface so that nothing is ever licensed: the list is empty,
 * any index yields the same fixed "Invalid" entry, and install, remove and validate always report
 * failure.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Klasse für die Remote-Variante von PersistentDataLicenseManagement
    /// </summary>
	public class PersistentDataLicenseManagementRemote : IPersistentDataLicenseManagement, IDisposable
	{
        private bool disposed;
		/// <summary>
		/// The facade argument is neither stored nor used.
		/// </summary>
		public PersistentDataLicenseManagementRemote(PersistentDataFacade persistentDataFacade)
		{
		}
		
        /// <summary>
        /// liefert immer eine ungültige Lizenz ("Invalid") zurück
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>eine ungültige Lizenz</returns>
        public PRIROLOR.BasicEnv.Utility.LicenseManagementClass.LICENSE_INFO this[int index]
        {
            // There is no bounds check: any index, even negative or past Count, returns a newly
            // built entry with identical values.
            get
            {
                PRIROLOR.BasicEnv.Utility.LicenseManagementClass.LICENSE_INFO licenseInfo = new PRIROLOR.BasicEnv.Utility.LicenseManagementClass.LICENSE_INFO();
                licenseInfo.Feature = "Invalid";
                licenseInfo.Version = 0;
                licenseInfo.Host = "00000000";
                licenseInfo.ExpireDate = DateTime.Now;
                licenseInfo.Permanent = true;
                return licenseInfo;
            }
        }

        public int Count
        {
            get
            {
                // Because Count is 0, loops bounded by Count never reach the indexer.
                return 0;
            }
        }

        public bool InstallLicense(string licenseString)
        {
            return false;
        }

        public bool RemoveLicense(string app, int version)
        {
            return false;
        }

        /// <summary>
        /// Returns false for every application and version.
        /// </summary>
        public bool Valid(string application, int version)
        {
            return false;
        }

        public void Refresh()
        {
        }


        ~PersistentDataLicenseManagementRemote()
        {
            Dispose( false );
        }

        /// <summary>
        /// Finalization is suppressed first, and Dispose(true) only sets the flag, so repeated
        /// calls are harmless.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize( this );
            Dispose( true );
        }

        protected internal virtual void	Dispose(bool disposing)
        {
            lock( this )
            {
                // Under the lock, the first call sets the flag and later calls do nothing.
                if ( ! disposed )
                {
                    disposed = true;
                }
            }
        }
	}
}
