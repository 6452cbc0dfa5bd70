using System;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage setup.
  /// </summary>
  public interface IStorageSetup : 
    IStorageFile,
    ICapability,
    IDisposable
  {
    #region Public Methods 

    /// <summary>
    /// Creates the setup.
    /// </summary>
    IStorageOpenSetup CreateBegin();
    #endregion

  }
}
