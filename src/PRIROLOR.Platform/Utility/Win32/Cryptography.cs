using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Summary description for Cryptography.
	/// </summary>
	public class Cryptography
	{
		/// <summary>
		/// Holds only static members; the private constructor stops instances being made.
		/// </summary>
		private Cryptography()
		{
		}

		/// <summary>
		/// Provider types are plain values for dwProvType of CryptAcquireContext, not bit flags, so
		/// exactly one is passed.
		/// </summary>
		public const int PROV_RSA_FULL					= 1;
		public const int PROV_RSA_SIG					= 2;
		public const int PROV_DSS						= 3;
		public const int PROV_FORTEZZA					= 4;
		public const int PROV_MS_EXCHANGE				= 5;
		public const int PROV_SSL						= 6;
		public const int PROV_RSA_SCHANNEL				= 12;
		public const int PROV_DSS_DH					= 13;
		public const int PROV_EC_ECDSA_SIG				= 14;
		public const int PROV_EC_ECNRA_SIG				= 15;
		public const int PROV_EC_ECDSA_FULL				= 16;
		public const int PROV_EC_ECNRA_FULL				= 17;
		public const int PROV_DH_SCHANNEL				= 18;
		public const int PROV_SPYRUS_LYNKS				= 20;
		public const int PROV_RNG						= 21;
		public const int PROV_INTEL_SEC					= 22;
		public const int PROV_REPLACE_OWF				= 23;
		public const int PROV_RSA_AES					= 24;

		/// <summary>
		/// 0xF0000000 is above int.MaxValue, so unchecked keeps the bit pattern as a negative int.
		/// This flag asks for a context with no key container, and pszContainer is then passed as
		/// null.
		/// </summary>
		public const int CRYPT_VERIFYCONTEXT			= unchecked((int)0xF0000000);
		/// <summary>
		/// These flags are ORed together into dwFlags of CryptAcquireContext.
		/// </summary>
		public const int CRYPT_NEWKEYSET				= 0x00000008;
		public const int CRYPT_DELETEKEYSET				= 0x00000010;
		public const int CRYPT_MACHINE_KEYSET			= 0x00000020;
		public const int CRYPT_SILENT					= 0x00000040;

		/// <summary>
		/// Acquire a cryptographic context for a specified provider
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="phProv">Pointer to a variable that will receive the CSP handle for the new context</param>
		/// <param name="pszContainer">Pointer to a string that identifies the key container</param>
		/// <param name="pszProvider">Pointer to a null-terminated string that contains the name of the CSP</param>
		/// <param name="dwProvType">Specifies the provider type</param>
		/// <param name="dwFlags">Defines creation options and can be zero or more of the following values</param>
		/// <returns>TRUE on success, FALSE on failure (use GetLastError)</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool CryptAcquireContext(ref IntPtr phProv,
			[MarshalAs(UnmanagedType.LPTStr)] string pszContainer,
			[MarshalAs(UnmanagedType.LPTStr)] string pszProvider,
			int dwProvType, int dwFlags);

		/// <summary>
		/// Generate random bytes using the cryptographic service provider
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hProv">Handle of the CSP context returned by CryptAcquireContext</param>
		/// <param name="dwLen">Count of bytes to be generated</param>
		/// <param name="pbBuffer">Pointer to a buffer where the CryptGenRandom function copies the random bytes</param>
		/// <returns>TRUE on success, FALSE on failure (use GetLastError)</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool CryptGenRandom(IntPtr hProv, int dwLen, byte[] pbBuffer);

		/// <summary>
		/// Release the handle of a cryptographic service provider
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hProv">Handle of a cryptographic service provider</param>
		/// <param name="dwFlags">Reserved for future use</param>
		/// <returns>TRUE on success, FALSE on failure (use GetLastError)</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);
	}
}
