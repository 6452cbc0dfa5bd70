using System;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage file: a plain file node of a folder (see IStorageFolder.CreateFile/GetFile).
  /// </summary>
  public interface IStorageFile : 
    IStorageNode,
    ICapability,
    IDisposable
  {
  }
}
