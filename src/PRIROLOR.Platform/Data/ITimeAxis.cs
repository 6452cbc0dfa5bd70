/*
 * Gives the timing of a signal group as a start time and a period stored as a long, together with
 * a link back to the group it describes.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Describes TimeAxis for a group of signals
    /// </summary>
    [Guid("E09250A8-C1C6-4777-B609-6C8317636DF3")]
    [Description("TimeAxis definition")]
    public interface ITimeAxis
    {
        #region Properties
        long       PeriodTime {get;}
        DateTime StartTime {get;}
        ISignalGroup SignalGroup {get;}
        #endregion
    }
}
