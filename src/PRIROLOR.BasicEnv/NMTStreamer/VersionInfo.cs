/*
 * Reads the file version of the assembly's first module from its Win32 version resource and can
 * serialize it to bytes. The constructor picks the module path by platform and asks for the
 * resource size. It then copies the resource into unmanaged memory, queries its root block for the
 * fixed file info and builds a System.Version from it. Each native call goes through a wrapper
 * that uses the coredll.dll import on CE or Unix and the version.dll import on NT, and throws on
 * any other platform.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace NMTStreamer
{
	// The implementation reports the version of the winStreamer, and the CEStreamer on platform below.
	public class VersionInfo
	{
		/// <summary>
		/// Stays null when the module has no version resource or a native call fails. GetVersion
		/// returns this same field.
		/// </summary>
		public System.Version m_version = null;

		public System.Version GetVersion {
			get { return this.m_version; }
		}

		public VersionInfo()
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Module[] modules = myAssembly.GetModules();
			if (modules.Length == 0)
			{
				throw new ArgumentException("GetModules length unexpected");
			}

			string fileName;
			// CE and Unix get the module's full path, while NT gets only its file name without a
			// directory. Any other platform makes the constructor throw.
			if (PlatformID.WinCE == Environment.OSVersion.Platform || PlatformID.Unix == Environment.OSVersion.Platform)
			{
				fileName = modules[0].FullyQualifiedName;
			}
			else if (PlatformID.Win32NT == Environment.OSVersion.Platform)
			{
				fileName = System.IO.Path.GetFileName(modules[0].FullyQualifiedName);
			}
			else
			{
				throw new NotImplementedException("Platform unknown");
			}
			int handle = 0;
			// A size of zero or less skips the read entirely, so the constructor finishes with
			// m_version still null.
			int verSize = GetFileVersionInfoSize(fileName, ref handle);
			if (0 < verSize)
			{
				// The unmanaged buffer is sized exactly to the resource. It is freed after the
				// query whether or not the read succeeded.
				IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(verSize);
				if (GetFileVersionInfo(fileName, handle, verSize, buffer))
				{
					// The members for the fixed file info
					// Always apear in all the same order
					// 0         DWORD   dwSignature;
					// 4         DWORD   dwStrucVersion;     /* e.g. 0x00000042 = "0.42" */
					// 8         DWORD   dwFileVersionMS;    /* e.g. 0x00030075 = "3.75" */
					// 12        DWORD   dwFileVersionLS;    /* e.g. 0x00000031 = "0.31" */
					// 16        DWORD   dwProductVersionMS; /* e.g. 0x00030010 = "3.10" */
					// 20        DWORD   dwProductVersionLS; /* e.g. 0x00000031 = "0.31" */
					// 24        DWORD   dwFileFlagsMask;    /* = 0x3F for version "0.42" */
					// 28        DWORD   dwFileFlags;        /* e.g. VFF_DEBUG | VFF_PRERELEASE */
					// 32        DWORD   dwFileOS;           /* e.g. VOS_DOS_WINDOWS16 */
					// 36        DWORD   dwFileType;         /* e.g. VFT_DRIVER */
					// 40        DWORD   dwFileSubtype;      /* e.g. VFT2_DRV_KEYBOARD */
					// 44        DWORD   dwFileDateMS;       /* e.g. 0 */
					// 48        DWORD   dwFileDateLS;       /* e.g. 0 */
					IntPtr blockbuffer = IntPtr.Zero;
					int len = 0;	// blockbuffer size not available on CE
					// The root subblock yields a pointer to the fixed file info laid out as listed
					// above. Because blockbuffer points into buffer, the bytes are copied out
					// before buffer is freed.
					if (VerQueryValue(buffer, (string)"\\", ref blockbuffer, ref len))
					{
						// The reads below reach byte 15, so len must be at least 16 for them to
						// succeed.
						Byte[] blockbytes = new Byte[len];
						System.Runtime.InteropServices.Marshal.Copy(blockbuffer, blockbytes, 0, len);
						// Each version DWORD is little-endian, with its high word second. For
						// example, dwFileVersionMS 0x00030075 is stored as 75 00 03 00, so offset
						// 10 gives Major 3 and offset 8 gives Minor 0x75 (117). Offsets 14 and 12
						// likewise give Build and Revision from dwFileVersionLS.
						m_version = new System.Version(
							BitConverter.ToUInt16(blockbytes, 8 + 2),
							BitConverter.ToUInt16(blockbytes, 8),
							BitConverter.ToUInt16(blockbytes, 8 + 6),
							BitConverter.ToUInt16(blockbytes, 8 + 4)
							);
					}
				}
				System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Writes Major, Minor, Build and Revision as four little-endian UInt16 values, eight bytes
		/// in all. It requires m_version to have been set by the constructor.
		/// </summary>
		public Byte[] ToByteArray()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write((UInt16)m_version.Major);
					bw.Write((UInt16)m_version.Minor);
					bw.Write((UInt16)m_version.Build);
					bw.Write((UInt16)m_version.Revision);

					return ms.ToArray();
				}
			}
		}

		/// <summary>
		/// Each API is imported twice from different native libraries. The private wrappers below
		/// choose between them with the same platform test the constructor uses.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "GetFileVersionInfoSize", SetLastError = true)]
		static extern int GetFileVersionInfoSizeCE(string filename, ref int handle);
		[DllImport("coredll.dll", EntryPoint = "GetFileVersionInfo", SetLastError = true)]
		static extern bool GetFileVersionInfoCE(string filename, int handle, int len, IntPtr buffer);
		[DllImport("coredll.dll", EntryPoint = "VerQueryValue", SetLastError = true)]
		static extern bool VerQueryValueCE(IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref int len);

		[DllImport("version.dll", EntryPoint = "GetFileVersionInfoSize", SetLastError = true)]
		static extern int GetFileVersionInfoSizeNT(string filename, ref int handle);
		[DllImport("version.dll", EntryPoint = "GetFileVersionInfo", SetLastError = true)]
		static extern bool GetFileVersionInfoNT(string filename, int handle, int len, IntPtr buffer);
		[DllImport("version.dll", EntryPoint = "VerQueryValue", SetLastError = true)]
		static extern bool VerQueryValueNT(IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref int len);

		bool GetFileVersionInfo(string filename, int handle, int len, IntPtr buffer)
		{
			if (PlatformID.WinCE == Environment.OSVersion.Platform || PlatformID.Unix == Environment.OSVersion.Platform)
			{
				return GetFileVersionInfoCE(filename, handle, len, buffer);
			}
			else if (PlatformID.Win32NT == Environment.OSVersion.Platform)
			{
				return GetFileVersionInfoNT(filename, handle, len, buffer);
			}
			else
			{
				throw new NotImplementedException("Platform unknown");
			}
		}

		int GetFileVersionInfoSize(string fileName, ref int handle)
		{
			if (PlatformID.WinCE == Environment.OSVersion.Platform || PlatformID.Unix == Environment.OSVersion.Platform)
			{
				return GetFileVersionInfoSizeCE(fileName, ref handle);
			}
			else if (PlatformID.Win32NT == Environment.OSVersion.Platform)
			{
				return GetFileVersionInfoSizeNT(fileName, ref handle);
			}
			else
			{
				throw new NotImplementedException("Platform unknown");
			}
		}

		bool VerQueryValue(IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref int len)
		{
			if (PlatformID.WinCE == Environment.OSVersion.Platform || PlatformID.Unix == Environment.OSVersion.Platform)
			{
				return VerQueryValueCE(buffer, subblock, ref blockbuffer, ref len);
			}
			else if (PlatformID.Win32NT == Environment.OSVersion.Platform)
			{
				return VerQueryValueNT(buffer, subblock, ref blockbuffer, ref len);
			}
			else
			{
				throw new NotImplementedException("Platform unknown");
			}
		}
	}
}
