using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Recording.
  /// </summary>
  public interface IStorageRecording : 
    IStorageNode, 
    ICapability,
    IDisposable
  {
    #region Public Methods 

    /// <summary>
    /// Creates an IStorageRecording.
    /// </summary>
    IStorageOpenRecording CreateBegin();
    #endregion
  }
}
