/*
 * Marker time-history record whose Value property is typed as IParameterMarkerData, exposed to COM
 * under its own GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("8D904383-E0E9-4a34-8436-BC27DE205A19")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordMarker : ITimeHistoryRecord
    {
        IParameterMarkerData Value
        {
            get;
            set;
        }
    }
}
