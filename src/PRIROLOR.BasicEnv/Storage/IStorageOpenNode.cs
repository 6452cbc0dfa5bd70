using System.IO;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage open node.
  /// </summary>
  public interface IStorageOpenNode
  {
    #region Public Methods 

    /// <summary>
    /// Close the node.
    /// </summary>
    void Close();
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets the access.
    /// </summary>
    FileAccess Access { get;}
    #endregion
    #region Public properties 

    /// <summary>
    /// Gets the node.
    /// </summary>
    IStorageNode Node { get;}
    #endregion

  }
}
