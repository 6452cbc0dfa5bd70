using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary> 
  /// A Storage Media.
  /// MediaDevice.Collection
  /// </summary>
  /// <remarks>
  /// FileSystem format Size fetch FileSystem Name Get Time Set 
  /// Medias are registrated by cdb files (csv in QNX) by name and type 
  /// For WINDOWS registration - DataTransfer\Libs\CFG_MEDIA.CSV 
  /// The MediaDevice file is XML Format, and its path is retrieved by the registry. 
  /// Example: StorageDisk : IStorageMedia 
  /// StorageDisk : IStorageManager. 
  /// Example: StorageMLun : IStorageMedia 
  /// StorageMLun : IStorageManager 
  /// </remarks>
  [Capability("CreateDevice", false)]
  [Capability("RemoveDevice", false)]
  [Capability("LocateDevices", false)] 
  public interface IStorageMedia : ICapability
  {
    /// <summary>
    /// Gets the device.
    /// Returns null if not found.
    /// </summary>
    /// <param name="name"> Name of the device. </param>
    IStorageDevice GetDevice(string name);

    /// <summary>
    /// Creates a device.
    /// Name is the name of the folder holding the recordings, e.g. local (relative to C:/DataTransferRoot is local/)). 
    /// </summary>
    /// <param name="name"> Name of the device. </param>
    /// <param name="devicePath"> Path of the device. </param>
    IStorageDevice CreateDevice(string name, string devicePath);

    /// <summary>
    /// Removes the device, NOT deleting the IStorageDevice content.
    /// </summary>
    /// <param name="name">Name of the device, NOT deleted.</param>
    void RemoveDevice(string name);

    /// <summary>
    /// Gets a device collection.
    /// </summary>
    IStorageDeviceCollection Devices { get; }


    /// <summary> 
    /// Get/set a media name.
    /// </summary>
    /// <remarks>
    /// The media name is the name of the partition, e.g. harddisk. 
    /// Media name is used when registrate a IStorageMedia with IStorageManager.registerMedia.
    /// </remarks>
    string Name { get; set; }
    
    /// <summary>
    /// Gets the top folder for temporary use.
    /// </summary>
    IStorageFolder TempTopFolder { get; }
  }

  #region IStorageMediaCollection
  /// <summary>
  /// Representing a StorageMedia Array.
  /// Type/shadow of StorageMedia.Collection.
  /// </summary>
  public interface IStorageMediaCollection : System.Collections.ICollection
  {
    /// <summary>
    /// Add a new IStorageMedia to the Collection.
    /// </summary>
    /// <param name="Input"> The IStorageMedia to add. </param>
    int Add(IStorageMedia Input);
    
    /// <summary>
    /// Remove a IStorageMedia from the Collection.
    /// </summary>
    /// <param name="Input"> The IStorageMedia to remove. </param>
    void Remove(IStorageMedia Input);

    /// <summary>
    /// Get a IStorageMediaEnumerator for this object.
    /// </summary>
    IStorageMediaEnumerator GetEnumerator();
    
    /// <summary>
    /// Get or set a IStorageMedia specifying an index.
    /// </summary>
    IStorageMedia this[int index] { get; set; }
  }
  #endregion

  #region IStorageMediaEnumerator
  /// <summary>
  /// Storage media enumerator.
  /// </summary>
  public interface IStorageMediaEnumerator : System.Collections.IEnumerator
  {
    /// <summary>
    /// Gets the current IStorageMedia of the enumerator.
    /// </summary>
    IStorageMedia Current { get; }
  }
  #endregion
}
