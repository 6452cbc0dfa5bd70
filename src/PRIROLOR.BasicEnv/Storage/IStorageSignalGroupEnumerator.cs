using System.Collections;


namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// An interface for a storage signal group enumerator.
  /// </summary>
  public interface IStorageSignalGroupEnumerator : IEnumerator
  {
    #region Properties

    /// <summary>
    /// Gets the current element in the collection.
    /// </summary>
    IStorageSignalGroup Current { get; }
    #endregion
  }
}
