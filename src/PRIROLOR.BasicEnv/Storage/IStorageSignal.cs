using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage signal.
  /// </summary>
  public interface IStorageSignal : ISignal, System.IDisposable
  {
    #region Public properties

    /// <summary>
    /// Sets the name of the signal.
    /// </summary>
    /// <remarks> Name cannot be changed when signal is opened. </remarks>
    string Name
    {
      // DiskSignalGroup.GetSignal finds signals by this name, so renaming changes which lookups
      // succeed.
      get;
      set;
    }
    #endregion
    
  }
}
