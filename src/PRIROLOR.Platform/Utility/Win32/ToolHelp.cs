/*
 * Declares the ToolHelp snapshot interop. A snapshot of heaps, processes, threads or modules is
 * taken with CreateToolhelp32Snapshot, walked by calling each First function and then its Next
 * function with the matching entry struct, and released with CloseToolhelp32Snapshot. The entry
 * structs mirror native layouts, with inline name buffers built from padding fields and read back
 * through unsafe properties.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class ToolHelp
	{
		public const int TH32CS_SNAPHEAPLIST = 0x00000001;
		public const int TH32CS_SNAPPROCESS = 0x00000002;
		public const int TH32CS_SNAPTHREAD = 0x00000004;
		public const int TH32CS_SNAPMODULE = 0x00000008;
		public const int TH32CS_SNAPMODULE32 = 0x00000010;
		/// <summary>
		/// Combines bits 1, 2, 4 and 8 into 0x0F, so MODULE32 and INHERIT are not included.
		/// </summary>
		public const int TH32CS_SNAPALL = (TH32CS_SNAPHEAPLIST | TH32CS_SNAPPROCESS | TH32CS_SNAPTHREAD | TH32CS_SNAPMODULE);
		public const int TH32CS_INHERIT = unchecked((int)0x80000000);

		public const int HF32_DEFAULT = 1;
		public const int LF32_FIXED = 1;
		public const int LF32_FREE = 2;
		public const int LF32_MOVEABLE = 4;
		public const int LF32_DECOMMIT = 8;
		public const int LF32_BIGBLOCK = 16;

		private ToolHelp()
		{
		}

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct MODULEENTRY32
		{
			/// <summary>
			/// dwSize is the struct size the caller sets before Module32First, as with every entry
			/// struct here.
			/// </summary>
			public int dwSize;
			public int th32ModuleID;
			public int th32ProcessID;
			public int GlblcntUsage;
			public int ProccntUsage;
			public IntPtr modBaseAddr;
			public int modBaseSize;
			public IntPtr hModule;

			/// <summary>
			/// First character of the inline module-name buffer; the fill fields after it reserve
			/// the rest of the buffer space.
			/// </summary>
			internal char chModule;
			internal byte fillByte1;
			internal byte fillByte2;

			internal General.Fill4Bytes fillStruct1;

			internal General.Fill256Bytes fillStruct2;
			internal unsafe fixed byte fillStruct3[248];

			public unsafe string szModule
			{
				get
				{
					// Pins the struct so the address of chModule stays valid; new string(char*)
					// then reads up to the first null char, so an empty name yields an empty
					// string.
					fixed(char* p = &chModule)
					{
						return new string(p);
					}
				}
			}

			/// <summary>
			/// Second inline buffer with its own padding fields; it begins right after
			/// the module name's fill fields.
			/// </summary>
			internal char chExePath;
			internal byte fillByte3;
			internal byte fillByte4;

			internal General.Fill4Bytes fillStruct4;

			internal General.Fill256Bytes fillStruct5;
			internal General.Fill256Bytes fillStruct6;

			public unsafe string szExePath
			{
				get
				{
					fixed(char* p = &chExePath)
					{
						return new string(p);
					}
				}
			}

			/// <summary>
			/// Its offset follows both inline buffers, so resizing any fill field shifts dwFlags
			/// and the native data it reads.
			/// </summary>
			public int dwFlags;
		}

		/// <summary>
		/// th32ProcessID names the process whose modules or heaps are captured, while process and
		/// thread snapshots cover the whole system.
		/// </summary>
		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern IntPtr CreateToolhelp32Snapshot(int dwFlags, int th32ProcessID);

		[DllImport("ToolHelp.dll")] public static extern int CloseToolhelp32Snapshot(IntPtr hSnapshot);

		/// <summary>
		/// CharSet.Unicode makes chExeFile marshal as a two-byte UTF-16 char, matching the
		/// wide-character name the native call writes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
		public struct PROCESSENTRY32
		{
			public int dwSize;
			public int cntUsage;
			public int th32ProcessID;
			public int th32DefaultHeapID;
			public int th32ModuleID;
			public int cntThreads;
			public int th32ParentProcessID;
			public int pcPriClassBase;

			public int dwFlags;

			/// <summary>
			/// Inline executable name buffer laid out like the module exe path; the fields after it
			/// depend on this padding being exact.
			/// </summary>
			internal char chExeFile;
			internal byte fillByte1;
			internal byte fillByte2;

			internal General.Fill4Bytes fillStruct1;

			internal General.Fill256Bytes fillStruct2;
			internal General.Fill256Bytes fillStruct3;

			public unsafe string szExeFile
			{
				get
				{
					fixed(char* p = &chExeFile)
					{
						return new string(p);
					}
				}
			}

			public int th32MemoryBase;
			public int th32AccessKey;
		}

		/// <summary>
		/// Returns nonzero when lppe was filled; a zero return ends the walk, and SetLastError lets
		/// Marshal.GetLastWin32Error report why.
		/// </summary>
		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Module32First(IntPtr hSnapshot, ref MODULEENTRY32 lpme);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Module32Next(IntPtr hSnapshot, ref MODULEENTRY32 lpme);

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct HEAPENTRY32
		{
			public int dwSize;
			public IntPtr hHandle;
			public int dwAddress;
			public int dwBlockSize;
			public int dwFlags;
			public int dwLockCount;
			public int dwResvd;
			public int th32ProcessID;
			public int th32HeapID;
		}

		/// <summary>
		/// th32ProcessID and th32HeapID come from a HEAPLIST32 entry produced by Heap32ListFirst or
		/// Heap32ListNext.
		/// </summary>
		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Heap32First(IntPtr hSnapshot, ref HEAPENTRY32 lphe, int th32ProcessID, int th32HeapID);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Heap32Next(IntPtr hSnapshot, ref HEAPENTRY32 lphe);

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct HEAPLIST32
		{
			public int dwSize;
			public int th32ProcessID;
			public int th32HeapID;
			public int dwFlags;
		}

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Heap32ListFirst(IntPtr hSnapshot, ref HEAPLIST32 lphl);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Heap32ListNext(IntPtr hSnapshot, ref HEAPLIST32 lphl);

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct THREADENTRY32
		{
			public int dwSize;
			public int cntUsage;
			public int th32ThreadID;
			public int th32OwnerProcessID;
			public int tpBasePri;
			public int tpDeltaPri;
			public int dwFlags;
			public int th32AccessKey;
			public int th32CurrentProcessID;
		}

		/// <summary>
		/// The th32OwnerProcessID of each filled entry names its owning process, which callers can
		/// compare to pick out one process's threads.
		/// </summary>
		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Thread32First(IntPtr hSnapshot, ref THREADENTRY32 lpte);

		[DllImport("ToolHelp.dll", SetLastError = true)] public static extern int Thread32Next(IntPtr hSnapshot, ref THREADENTRY32 lpte);
	}
}
