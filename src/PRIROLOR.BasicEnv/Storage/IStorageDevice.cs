using System;
using System.Collections;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary> 
  /// Storage Device.
  /// </summary>
  [Capability("Removable", false)] // Implemented No-imp
  [Capability("AuthString", false)]
  public interface IStorageDevice : ICapability
  {

    /// <summary>
    /// Opens a IStorageDevice.
    /// </summary>
    /// <param name="doPrompt"> If true, prompt if device is not found.</param>
    /// <param name="authString"> Authentication need to access device. </param>
    void Open( bool doPrompt, string authString);

    /// <summary>
    /// Closes the device. 
    /// </summary>
    void Close();

    /// <summary>
    /// Gets an IStorageNode corresponding to a node path.
    /// </summary>
    /// <param name="nodePath">
    /// Path to the IStorageNode. 
    /// </param> 
    IStorageNode GetNodeFromPath(string nodePath);

    /// <summary>
    /// Gets the top folder of the hierarchy.
    /// </summary>
    /// Gets this value. ¶
    /// <value>An IStorageFolder.</value>
    IStorageFolder TopFolder { get;}
    
    /// <summary>
    /// Gets the media of the device.
    /// </summary>
    /// <value>The media.</value>
    IStorageMedia Media { get;}

    
    /// <summary>
    /// Name of the IStorageDevice.
    /// </summary>
    /// Gets this value. ¶
    /// <value>Device name.</value>
    string Name { get;}

    
    /// <summary>
    /// Device path.
    /// </summary>
    string DevicePath { get;}

    
    /// <summary>
    /// Available space in the device.
    /// </summary>
    /// <value>Space in bytes.</value>
    long AvailableSpace { get;}

    
    /// <summary>
    /// Total space in the device.
    /// </summary>
    /// <value>Space in bytes.</value>
    long TotalSpace { get;}
    
    
    /// <summary>
    /// Gets whether the device is read-only or not.
    /// </summary>
    bool IsReadOnly { get;}

    
    /// <summary>
    /// Gets whether the device is open or not.
    /// </summary>
    bool IsReady { get;}

    
    /// <summary>
    /// Gets whether the device is available or not. 
    /// </summary>
    bool IsAvailable { get;}

  }

  #region IStorageDeviceCollection
  /// <summary>
  /// Representing a StorageDevice Array.
  /// Type/shadow of StorageDevice.Collection.
  /// </summary>
  public interface IStorageDeviceCollection : System.Collections.ICollection
  {
    /// <summary>
    /// Add a new IStorageDevice to Collection.
    /// </summary>
    /// <param name="Input"> The IStorageDevice to add. </param>
    int Add(IStorageDevice Input);
    
    /// <summary>
    /// Remove a IStorageDevice from Collection.
    /// </summary>
    /// <param name="Input"> The IStorageDevice to remove. </param>
    void Remove(IStorageDevice Input);

    /// <summary>
    /// Get a IStorageDeviceEnumerator for this object.
    /// </summary>
    IStorageDeviceEnumerator GetEnumerator();
    
    /// <summary>
    /// Get or set a IStorageDevice specifying an index.
    /// </summary>
    IStorageDevice this[int index] { get; set; }

    /// <summary>
    /// Returns the device with the specified name.
    /// </summary>
    IStorageDevice this[string name] { get; }
  }
  #endregion

  #region IStorageDeviceEnumerator
  /// <summary>
  /// Storage device enumerator.
  /// </summary>
  public interface IStorageDeviceEnumerator : System.Collections.IEnumerator
  {
    /// <summary>
    /// Gets the current IStorageDevice of the enumerator.
    /// </summary>
    IStorageDevice Current { get; }
  }
  #endregion
}
