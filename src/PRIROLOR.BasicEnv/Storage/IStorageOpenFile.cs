using System.IO;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage open file.
  /// </summary>
  public interface IStorageOpenFile : IStorageOpenNode
  {
    #region Public properties 

    /// <summary>
    /// Gets the stream.
    /// </summary>
    Stream Stream { get;}
    #endregion

  }
}
