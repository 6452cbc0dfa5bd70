/*
 * Carries a request to set a device's IP address as a sequential Unicode record for marshalling to
 * unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Communication
{
    /// <summary>
    /// Set IP address request.
    /// </summary>
    [CLSCompliant(false), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SetIPAddressType
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint version;
        /// <summary>
        /// The 32-character inline buffer keeps at most 31 characters after marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string text;
        /// <summary>
        /// Six bytes, one per octet of the address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] etaddr;
        [MarshalAs(UnmanagedType.U4)]
        public uint ipaddr;
    }
}
