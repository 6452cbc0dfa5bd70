using System;
using System.IO;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage node.
  /// </summary>
  [Capability("Delete", false)]
  [Capability("Rename", false)]
  [Capability("Copy", false)]
  [Capability("Move", false)]
  [Capability("Modify", false)]
  public interface IStorageNode : ICapability, System.IDisposable
  {
    #region Public Methods 

    /// <summary>
    /// Opens a IStorageNode.
    /// </summary>
    /// <param name="access"> Disk access.</param>
    IStorageOpenNode Open(FileAccess access);
    
    /// <summary>
    /// Deletes the IStorageNode.
    /// </summary>
    void Delete(bool recursive);
    
    /// <summary>
    /// Moves to another folder and renames it. 
    /// </summary>
    /// <param name="destFolder"> Destination folder. </param>
    /// <param name="newName"> New name. </param>
    void MoveTo( IStorageFolder destFolder, string newName);

    /// <summary>
    /// Moves to another folder and keep its name.
    /// </summary>
    /// <param name="destFolder"> Destination folder. </param>
    void MoveTo( IStorageFolder destFolder);
    
    /// <summary>
    /// Copies to another folder and renames it.
    /// </summary>
    /// <param name="destFolder"> Destination folder. </param>
    /// <param name="newName"> New name. </param>
    void CopyTo( IStorageFolder destFolder, string newName);

    /// <summary>
    /// Copies to another folder and keeps its name.
    /// </summary>
    /// <param name="destFolder"> Destination folder. </param>
    void CopyTo( IStorageFolder destFolder);

    /// <summary>
    /// Renames.
    /// </summary>
    /// <param name="newName"> New name. </param>
    void Rename( string newName);
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets the parent folder. 
    /// </summary>
    IStorageFolder ParentFolder { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// get/sets the Parent Node Collection.
    /// </summary>
    IStorageNodeCollection ParentNodeCollection { get; set; }
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the device.
    /// </summary>
    IStorageDevice Device { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the node type.
    /// </summary>
    StorageNodeType Type { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the name.
    /// </summary>
    string Name { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the full name.
    /// </summary>
    string FullPath { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the CreationTimeUtc property.
    /// </summary>
    DateTime CreationTimeUtc
    {
      // Creation time is settable as well as readable.
      get;
      set;
    }
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets the LastWriteTimeUtc property.
    /// </summary>
    DateTime LastWriteTimeUtc
    {
      // EndDiskAccess(true) is documented to update the last write time, so a value set here can
      // be overwritten by a later modified access.
      get;
      set;
    }
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets the CreationTime property.
    /// </summary>
    DateTime CreationTime
    {
      // The local and UTC forms are separate members of the interface.
      get;
      set;
    }
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the LastWriteTime property.
    /// </summary>
    DateTime LastWriteTime
    {
      get;
      set;
    }
    #endregion
    #region Public Methods 

    /// <summary>
    /// Touches the node.
    /// </summary>
    void Touch();
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the size.
    /// </summary>
    long Size { get;}
    #endregion

    #region Public Methods 

    /// <summary>
    /// Opens the medium for disk access.
    /// </summary>
    /// <param name="access"> Disk access.</param>
    string BeginDiskAccess( FileAccess access);

    /// <summary>
    /// Closes the medium for disk access.
    /// </summary>
    /// <param name="wasModified"> True = Update the last time written. </param>
    void EndDiskAccess( bool wasModified);

    /// <summary>
    /// Refreshes the node.
    /// </summary>
    void Refresh();
    #endregion
  }
  #region IStorageNodeCollection
  /// <summary>
  /// Representing a StorageNode Array.
  /// </summary>
  public interface IStorageNodeCollection : System.Collections.ICollection
  {
    /// <summary>
    /// Add a new IStorageNode to the container.
    /// </summary>
    /// <param name="Input"> The IStorageNode to add. </param>
    int Add(IStorageNode Input);
    
    /// <summary>
    /// Remove a IStorageNode from the container.
    /// </summary>
    /// <param name="Input"> The IStorageNode to remove. </param>
    void Remove(IStorageNode Input);

    /// <summary>
    /// Get a IStorageNodeEnumerator for this object.
    /// </summary>
    IStorageNodeEnumerator GetEnumerator();
    
    /// <summary>
    /// Get or set a IStorageNode specifying an index.
    /// </summary>
    IStorageNode this[int index] { get; set; }

    /// <summary>
    /// Gets a node specifying the name of it. 
    /// </summary>
    /// <param name="name"> The name of the node. </param>
    IStorageNode this[string name] { get;}

    /// <summary>
    /// Gets a node specifying the node type and the name of it.
    /// </summary>
    /// <param name="nodeType"> The type of the node. </param>
    /// <param name="name"> The name of the node. </param>
    IStorageNode this[StorageNodeType nodeType, string name] { get;}
  }
  #endregion

  #region IStorageNodeEnumerator
  /// <summary>
  /// Storage Node Enumerator.
  /// </summary>
  public interface IStorageNodeEnumerator : System.Collections.IEnumerator
  {
    /// <summary>
    /// Gets the current IStorageNode of the enumerator.
    /// </summary>
    IStorageNode Current { get; }
  }
  #endregion
}
