/*
 * Presents a license API whose only state is a disposed flag. The constructors ignore their
 * arguments, Count reports zero, and Valid, InstallLicense and RemoveLicense each return false
 * whatever they are given, so callers see no licenses and no success.
 */
using System;

namespace PRIROLOR.BasicEnv.Utility
{
    /// <summary>
    /// Summary description for LicenseManagementClass.
    /// </summary>
    public class LicenseManagementClass : IDisposable
    {
        private bool disposed = false;

		/// <summary>
		/// Passed to the four-argument constructor; the three-argument overload supplies
		/// ValidationAndRemoteControlClient.
		/// </summary>
		public enum StartupState
		{
			OnlyValidation, 
			ValidationAndRemoteControlClient,
			ValidationAndRemoteControlServer
		}

        /// <summary>
        /// Sets the flag only when called with true and only once; later calls find disposed
        /// already set and do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!this.disposed)
            {
                if(disposing)
                {
                    this.disposed = true;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        #endregion

        public LicenseManagementClass(string licenseFile, string serialNo, System.Net.IPAddress ipAdr) : this(licenseFile, serialNo, ipAdr, StartupState.ValidationAndRemoteControlClient)
        {
        }
        
        public LicenseManagementClass(string licenseFile, string serialNo, System.Net.IPAddress ipAdr, StartupState startUpState)
        {
        }

       /// <summary>
       /// Holds public fields with no validation; nothing in this class creates instances.
       /// </summary>
       public class LICENSE_INFO
		{
            public string Feature;
			public int	Version;
			public string Host;
			public DateTime ExpireDate;
			public bool	Permanent;
		}

#region Properties
		public int Count
		{
			get{
                    return 0;
            }
		}

		#region Indexer
		public LICENSE_INFO this[int index]
		{
			get { 
                    throw new System.ArgumentNullException();
              }
		}
		#endregion
#endregion

#region PUBLIC METHODS

		public bool Valid(string application, int version)
		{
            return false;

        }

		public void Refresh()
		{
		}

		public bool InstallLicense(string licenseString)
		{
            return false;
         }

		public bool RemoveLicense(string app, int version)
		{
             return false;
    	}
#endregion
	}
}
