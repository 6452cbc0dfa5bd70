/*
 * Describes a named group of signals that share one time axis, data type and dimensions array; its
 * signals and its time axis each refer back to the group.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    [Guid("6D43F533-0E8D-43f4-8EEA-CEDA03E40726")]
    [Description("SignalGroup definition")]
    public interface ISignalGroup
    {
        #region Properties
        ITimeAxis        TimeAxis {get;}
        ISignalCollection Signals {get;}
        DataType          DataType {get;}
        int[]       Dimensions {get;}
        string            Name {get;}
        #endregion
    }
}
