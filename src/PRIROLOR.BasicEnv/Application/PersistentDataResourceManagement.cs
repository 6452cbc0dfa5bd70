using System;
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This class manages a resource file.
	/// </summary>
	public class PersistentDataResourceManagement : IPersistentDataResourceManagement
	{
		private ResourceManagementClass resourceManagement;

		/// <summary>
		/// Constructor of the object
		/// </summary>
		/// <param name="resourceFile">Name of resource file to use</param>
		/// <param name="serialNo">Serial number of unit using the resource</param>
		/// <param name="startUpState">Startup state of ResourceManagement system</param>
		public PersistentDataResourceManagement(string resourceFile, string serialNo, ResourceManagementClass.StartupState startUpState)
		{
			// The cast gives the null argument a type, so the call binds to the constructor
			// overload that takes an IPAddress.
			this.resourceManagement = new ResourceManagementClass(resourceFile, serialNo, (System.Net.IPAddress)null, startUpState);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~PersistentDataResourceManagement()
		{
			// The finalizer passes false, so the inner object, which may already be finalized, is
			// not touched.
			Dispose(false);
		}

		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed before the inner Dispose runs, so a throw there does not
			// lead to a second attempt from the finalizer.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose this object
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The inner object is disposed only on an explicit call, never from the finalizer
			// thread.
			if (disposing)
			{
				if (this.resourceManagement != null)
				{
					this.resourceManagement.Dispose();
					// Clearing the field makes repeated Dispose calls harmless.
					this.resourceManagement = null;
				}
			}
		}
		
		/// <summary>
		/// Gets number of resources in the file (both stored and failed)
		/// </summary>
		public int Count
		{
			// Every member below forwards to the inner object. After Dispose that field is null,
			// so these calls throw NullReferenceException.
			get { return resourceManagement.Count; }
		}

		/// <summary>
		/// Gets the resource at the specified index
		/// </summary>
		public ResourceManagementClass.RESOURCE_INFO this[int index]
		{
			get { return resourceManagement[index]; }
		}
		/// <summary>
		/// Validates an application/version against resource information 
		/// </summary>
		/// <param name="application">Application name</param>
		/// <param name="version">Application version</param>
		/// <returns>Returns true if application is resource</returns>
		public bool Valid(string application, int version)
		{
			return resourceManagement.Valid(application, version);
		}
		/// <summary>
		/// Reload resource file
		/// </summary>
		public void Refresh()
		{
			resourceManagement.Refresh();
		}

		/// <summary>
		/// Adds a resource to the management system
		/// </summary>
		public bool AddResource(string resourceString)
		{
			return resourceManagement.AddResource(resourceString);
		}
		/// <summary>
		/// Removes resource from resource file
		/// </summary>
		/// <param name="app">Application name</param>
		/// <param name="version">Application version</param>
		/// <returns>Returns true if removed, or false if the resource could not be found</returns>
		public bool RemoveResource(string app, int version)
		{
			return resourceManagement.RemoveResource(app, version);
		}
        /// <summary>
        /// Move a resource from the main file to a moving file
        /// </summary>
        /// <param name="resourceString">Resource to move to saved resource string in moving file</param>
        /// <param name="app">Application name</param>
        /// <param name="version">Application version</param>
        /// <returns>True if successful, else false</returns>
        public bool MoveResourceIn(string resourceString, string app, int version)
        {
            // MoveResourceIn and MoveResourceOut form a pair. Their success is reported only
            // through the inner object's return value and ErrorCode.
            return resourceManagement.MoveResourceIn(resourceString, app, version);
        }
        /// <summary>
        /// Moves a resource from a moving file to the main file
        /// </summary>
        /// <param name="app">Application name</param>
        /// <param name="version">Application version</param>
        /// <returns>True if successful, else false</returns>
        public bool MoveResourceOut(string app, int version)
        {
            return resourceManagement.MoveResourceOut(app, version);
        }

        /// <summary>
        /// Get the error code of the resource management system
        /// </summary>
        public PRIROLOR.BasicEnv.Utility.ResourceManagementClass.ErrorCodes ErrorCode
        {
            get { return resourceManagement.ErrorCode; }
        }

        /// <summary>
        /// Cleanup any resources that may have timestamps in the future
        /// </summary>
        public void CleanUp()
        {
            resourceManagement.CleanUp();
        }

        /// <summary>
        /// Get the moving state of a resource
        /// </summary>
        /// <param name="application">Name of application</param>
        /// <param name="version">Version of application</param>
        /// <returns>Moving state of resource</returns>
        public PRIROLOR.BasicEnv.Utility.ResourceManagementClass.MovingLicenseStates ResourceState(string application, int version)
        {
            return resourceManagement.ResourceState(application, version);
        }
    }
}
