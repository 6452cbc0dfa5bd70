using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// An interface for a storage time axis.
  /// </summary>
  public interface IStorageTimeAxis : ITimeAxis
  {
    #region Properties

    /// <summary>
    /// Gets the PeriodTime property.
    /// </summary>
    long PeriodTime
    {
      // DiskTimeAxis uses -1 for an unset period and needs a value of 0 or more to be configured.
      get;
      set;
    }

    /// <summary>
    /// Gets the StartTime property.
    /// </summary>
    new DateTime StartTime
    {
      // The new modifier adds a setter. DiskTimeAxis treats DateTime.MinValue as unset.
      get;
      set;
    }
    #endregion
  }
}
