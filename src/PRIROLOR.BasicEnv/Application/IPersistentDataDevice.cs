using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The IPersistentDataDevice interface defines the interface for a PersistenData Device
	/// The device is the top most element in the persistent data objects and its the object that represents a storage unit (disk etc.)
	/// All objects bellow this one are supposed to be only instantiated through the methods in the Device object.
	/// </summary>
    public interface IPersistentDataDevice : IPersistentDataLockableObject
    {
        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        string Name
	    {
		    // The device name can be changed, while the Guid stays fixed and is the stable key for
		    // the device.
		    get; set;
	    }
	    
        /// <summary>
        /// Gets the Guid of the object
        /// </summary>
	    Guid Guid
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets the full path of the object.
        /// This path can be used to get any object from a IPersistentData object.
        /// </summary>
	    string FullPath
	    {
		    // Strings from this property can be handed back to GetNodeFromPath, GetJobFromPath or
		    // GetProjectFromPath to reach the same object again.
		    get;
	    }

	    /// <summary>
	    /// Gets a object based on the fullPath.
	    /// </summary>
	    /// <param name="nodePath">The path of the object in question.</param>
	    /// <returns>The object or null if not found.</returns>
	    IPersistentDataNode GetNodeFromPath(string nodePath);

	    /// <summary>
	    /// Gets a job based on the fullPath.
	    /// </summary>
	    /// <param name="jobPath">The path of the job in question.</param>
	    /// <returns>The job or null if not found.</returns>
	    IPersistentDataJob GetJobFromPath(string jobPath);

	    /// <summary>
	    /// Gets a project based on the fullPath.
	    /// </summary>
	    /// <param name="projectPath">The path of the project in question.</param>
	    /// <returns>The project or null if not found.</returns>
	    IPersistentDataProject GetProjectFromPath(string projectPath);

	    /// <summary>
        /// Gets the top job of the object.
        /// </summary>
	    IPersistentDataJob TopJob
	    {
		    // Root job of the device; every other job and project is reached from it.
		    get;
	    }
	    
        /// <summary>
        /// Gets the AnnotationJob.
        /// </summary>
	    IPersistentDataJob AnnotationJob
	    {
		    // Separate job that holds annotations rather than measurement projects.
		    get;
	    }
	    
        /// <summary>
        /// Gets the user of the object.
        /// </summary>
	    IPersistentDataUser User
	    {
		    get;
	    }
	    
        /// <summary>
        /// Get flag determening if this is the main device.
        /// </summary>
	    bool IsMainDevice
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets flag determening if this is read only.
        /// </summary>
	    bool IsReadOnly
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets flag determening if this is valid.
        /// </summary>
	    bool IsValid
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets AvailableSpace on the device.
        /// </summary>
	    long AvailableSpace
	    {
		    // Both space figures are byte counts held in a long, so cards larger than 2 GB do not
		    // overflow.
		    get;
	    }
	    
        /// <summary>
        /// Gets TotalSpace on the device.
        /// </summary>
	    long TotalSpace
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets the PersistentData object.
        /// </summary>
	    IPersistentData PersistentData
	    {
		    get;
	    }
	    
        /// <summary>
        /// Gets or sets the UserObject.
        /// </summary>
	    object UserObject
	    {
		    get; set;
	    }

        /// <summary>
        /// Underlying storage device that this persistent-data view wraps.
        /// </summary>
        PRIROLOR.BasicEnv.Storage.IStorageDevice StorageDevice { get;}
        /// <summary>
        /// Holds the last classification made from the speed test, together with DiskSpeedResult
        /// below.
        /// </summary>
        DiskSpeedStatus DiskSpeed {get;}
        /// <summary>
        /// Gives the measured value from a speed test to the device, which records the outcome in
        /// DiskSpeed.
        /// </summary>
        void DiskSpeedResult(int measuredValue);
        /// <summary>
        /// The device being used now is passed in, so the test can take it into account.
        /// </summary>
        void MakeSpeedTest(IPersistentDataDevice currentDevice);
        /// <summary>
        /// Free-space figure that goes with the speed test, kept apart from AvailableSpace.
        /// </summary>
        long DiskSpeedFreeSpace {get;}
    }
} // PRIROLOR.BasicEnv.Application
