/*
 * Describes one equipment entry used in ARP requests as a sequential record with Unicode strings,
 * for copying to and from unmanaged memory. The field order and the fixed sizes in the attributes
 * set the byte layout, so reordering or resizing a field changes what the unmanaged side reads.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Communication
{
    /// <summary>
    /// Equipment database for ARP (Address Resolution Protocol) requests.
    /// </summary>
    [CLSCompliant(false), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct IdaArpType
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint version;
        /// <summary>
        /// Each 64-character ByValTStr field is an inline buffer of 128 bytes, and longer strings
        /// are cut to 63 characters plus a terminating null when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string text;
        /// <summary>
        /// Three ushorts make a fixed 6-byte inline array, the size of a MAC address, and an array
        /// of any other length cannot be marshalled here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] macaddr;
        [MarshalAs(UnmanagedType.U4)]
        public uint ipaddr;
        [MarshalAs(UnmanagedType.U4)]
        public uint frametype;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string framename;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string framelocation;
        [MarshalAs(UnmanagedType.U4)]
        public uint frameconnected;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string lasthost;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string lastuser;
        [MarshalAs(UnmanagedType.U4)]
        public uint boot;
        [MarshalAs(UnmanagedType.U4)]
        public uint moduleserialno;
        [MarshalAs(UnmanagedType.U4)]
        public uint frameserialno;
        [MarshalAs(UnmanagedType.U4)]
        public uint noofslots;
        [MarshalAs(UnmanagedType.U4)]
        public uint slotno;
        [MarshalAs (UnmanagedType.ByValArray, SizeConst = 3)]
        public ushort[] pcetaddr;
    }
}
