using System;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage folder.
  /// </summary>
  public interface IStorageFolder : 
    IStorageNode, 
    PRIROLOR.Platform.Utility.ICapability,
    System.IDisposable
  {
    #region Public Methods 

    /// <summary>
    /// Creates a folder.
    /// </summary>
    /// <param name="name"> Name. </param>
    IStorageFolder CreateFolder( string name);

    /// <summary>
    /// Creates a recording.
    /// </summary>
    /// <param name="name"> Name. </param>
    IStorageRecording CreateRecording( string name);

    /// <summary>
    /// Creates a file.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageFile CreateFile( string name);

    /// <summary>
    /// Creates a setup.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageSetup CreateSetup( string name);

    /// <summary>
    /// Gets a folder.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageFolder GetFolder( string name);

    /// <summary>
    /// Gets a recording.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageRecording GetRecording( string name);

    /// <summary>
    /// Gets a file.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageFile GetFile( string name);

    /// <summary>
    /// Gets a file, omitting the file extension (*.BFS files too).
    /// </summary>
    /// <param name="name">Name without extension.</param>
    /// <returns></returns>
    IStorageFile GetFileIgnoreExtension(string name);

    /// <summary>
    /// Gets a setup.
    /// </summary>
    /// <param name="name"> Name.</param>
    IStorageSetup GetSetup( string name);

    #endregion 

    #region Public properties

    /// <summary>
    /// Gets whether the folder contains anything.
    /// </summary>
    bool HasChildren { get;}

    
    /// <summary>
    /// The folder's nodes.
    /// </summary>
    IStorageNodeCollection Nodes { get;}

    #endregion

    /// <summary>
    /// Gets a particular IStorageAnnotationGroup.  
    /// Please dispose when done (if opened)
    /// </summary>
    /// <param name="groupName"> Name of the group. </param>
    IStorageAnnotationGroup GetAnnotationGroup(String groupName);
  }
}
