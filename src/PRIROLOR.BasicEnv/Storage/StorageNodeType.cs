namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Type of a storage node.
  /// </summary>
  public enum StorageNodeType
  {
    /// <summary>
    /// Zero is Unknown, so a default-initialised value reads as Unknown.
    /// </summary>
    Unknown = 0,
    Folder = 1,
    Recording = 2,
    File = 3,
    Setup = 4,
  }
}
