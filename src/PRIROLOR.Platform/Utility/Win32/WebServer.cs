/*
 * Declares P/Invoke bindings to two functions exported by the native ntlmssp library, with no
 * managed logic in between.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
    public static class WebServer
    {
        /// <summary>
        /// SetLastError lets callers read Marshal.GetLastWin32Error after a call, and CharSet.Auto
        /// picks the string marshaling for the platform.
        /// </summary>
        [DllImport("ntlmssp", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int NTLMSetUserInfo(String pszUser, String pszPassword);

        [DllImport("ntlmssp", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int NTLMDeleteUser(String pszUser);
    }
}
