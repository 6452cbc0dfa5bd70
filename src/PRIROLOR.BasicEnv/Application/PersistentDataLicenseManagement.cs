using System;
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This class manages a license file.
	/// Note: When the object goes out of scope, it must be disposed. Use Disposable pattern for this.
	/// </summary>
	public class PersistentDataLicenseManagement : IPersistentDataLicenseManagement
	{
		private LicenseManagementClass licenseManagement;

		/// <summary>
		/// Constructor of the object
		/// </summary>
		/// <param name="licenseFile">Name of license file to use</param>
		/// <param name="serialNo">Serial number of unit using the license</param>
		/// <param name="startUpState">Startup state of LicenseManagement system</param>
		public PersistentDataLicenseManagement(string licenseFile, string serialNo, LicenseManagementClass.StartupState startUpState)
		{
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~PersistentDataLicenseManagement()
		{
			// The finalizer passes false so that no other managed object is touched, since it may
			// already have been finalized.
			Dispose(false);
		}

		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed first, so even if the inner Dispose throws, the finalizer
			// will not run it again.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose this object
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The inner object is released only on an explicit Dispose, never from the finalizer.
			if (disposing)
			{
				if (this.licenseManagement != null)
				{
					this.licenseManagement.Dispose();
					// Clearing the field makes a second Dispose call do nothing.
					this.licenseManagement = null;
				}
			}
		}
		
		/// <summary>
		/// Gets number of licenses in the file (both stored and failed)
		/// </summary>
		public int Count
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the license at the specified index
		/// </summary>
		public LicenseManagementClass.LICENSE_INFO this[int index]
		{
			get { return null; }
		}
		/// <summary>
		/// Validates an application/version against license information 
		/// </summary>
		/// <param name="application">Application name</param>
		/// <param name="version">Application version</param>
		/// <returns>Returns true if application is licensed</returns>
		public bool Valid(string application, int version)
		{
			return false;
		}
		/// <summary>
		/// Reload license file
		/// </summary>
		public void Refresh()
		{
		}
		/// <summary>
		/// Installs license string in license file
		/// </summary>
		/// <param name="licenseString">The License string to install</param>
		/// <returns>Returns true if installed</returns>
		public bool InstallLicense(string licenseString)
		{
			return false;
		}
		/// <summary>
		/// Removes license from license file
		/// </summary>
		/// <param name="app">Application name</param>
		/// <param name="version">Application version</param>
		/// <returns>Returns true if removed, or false if the license could not be found</returns>
		public bool RemoveLicense(string app, int version)
		{
			return false;
		}
	}
}
