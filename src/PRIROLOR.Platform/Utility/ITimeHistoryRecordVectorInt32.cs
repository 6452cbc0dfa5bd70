/*
 * Vector time-history record whose Value property is typed as an int array, exposed to COM under
 * its own GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("708B4B97-18C8-4126-A359-9C6B1846375C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordVectorInt32 : ITimeHistoryRecord
    {
        int[] Value
        {
            get;
            set;
        }
    }
}
