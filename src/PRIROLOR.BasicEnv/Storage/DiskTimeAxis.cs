using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Disk time axis.
  /// </summary>
  public class DiskTimeAxis : IStorageTimeAxis
  {
    #region Public Methods 

    /// ********************************************************************************
    /// <summary>
    /// Constructor DiskTimeAxis.
    /// </summary>
    /// <param name="signalGroup"> The signal group. </param>
    /// ********************************************************************************
    public DiskTimeAxis(DiskSignalGroup signalGroup)
    {
      // -1 marks the period as unset. IsConfigured needs a value of 0 or more, so 0 counts as set.
      periodTime = -1; // Identifies as not set
      // DateTime.MinValue marks the start time as unset.
      startTime = DateTime.MinValue;
      this.signalGroup = signalGroup;
    }

    /// ********************************************************************************
    /// <summary>
    /// Constructor DiskTimeAxis.
    /// </summary>
    /// <param name="signalGroup"> The signal group. </param>
    /// <param name="timeAxis"> The time axis. </param>
    /// ********************************************************************************
    public DiskTimeAxis(DiskSignalGroup signalGroup, ITimeAxis timeAxis)
    {
      // Values are copied once. Later changes to the source axis are not reflected.
      periodTime = timeAxis.PeriodTime;
      startTime = timeAxis.StartTime;
      this.signalGroup = signalGroup;
    }

    /// ********************************************************************************
    /// <summary>
    /// Constructor DiskTimeAxis.
    /// </summary>
    /// <param name="signalGroup"> The signal group. </param>
    /// <param name="periodTime"> The period time. </param>
    /// <param name="startTime"> The start time. </param>
    /// ********************************************************************************
    public DiskTimeAxis( DiskSignalGroup signalGroup, long periodTime, DateTime startTime)
    {
      this.periodTime = periodTime;
      this.startTime = startTime;
      this.signalGroup = signalGroup;
    }
    #endregion 

    #region ITimeAxis Members

    private DiskSignalGroup signalGroup;
    private DateTime startTime;
    private long periodTime;

    /// ********************************************************************************
    /// <summary>
    /// Sets the StartTime property.
    /// </summary>
    /// ********************************************************************************
    public DateTime StartTime
    {
      get
      {
        return startTime;
      }
      set
      {
        startTime = value;
      }
    }

    public long PeriodTime
    {
      get
      {
        return periodTime;
      }
      set
      {
        periodTime = value;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the SignalGroup property.
    /// </summary>
    /// ********************************************************************************
    public ISignalGroup SignalGroup
    {
      get
      {
        return signalGroup;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the IsConfigured property.
    /// </summary>
    /// ********************************************************************************
    public bool IsConfigured
    {
      get
      {
        // Both values must be set. Assigning either sentinel back makes the axis unconfigured
        // again.
        return startTime != DateTime.MinValue && periodTime >= 0;
      }
    }
    #endregion
  }
}
