/*
 * Lists, checks for and ends running processes through a Toolhelp process snapshot on Windows CE.
 * GetProcesses and KillProcess both take a snapshot and walk it with Process32First and
 * Process32Next. Each call fills one reused 564-byte buffer, which the nested PROCESSENTRY32 class
 * parses by fixed byte offsets. The buffer's first four bytes must hold its own size before the
 * first call, which ToByteArray sets up. Each entry becomes a Process whose Handle holds the
 * process ID. ProcessRunning reuses GetProcesses, and KillProcess calls Kill for each entry whose
 * name matches.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PDA_Test
{
	public class Process
	{
		[DllImport("toolhelp.dll", EntryPoint="CreateToolhelp32Snapshot")]
		public static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processid);
		[DllImport("toolhelp.dll", EntryPoint="CloseToolhelp32Snapshot")]
		public static extern int CloseToolhelp32Snapshot(IntPtr handle);
		[DllImport("toolhelp.dll", EntryPoint="Process32First")]
		public static extern int Process32First(IntPtr handle, byte[] pe);
		[DllImport("toolhelp.dll", EntryPoint="Process32Next")]
		public static extern int Process32Next(IntPtr handle, byte[] pe);
		[DllImport("coredll.dll", EntryPoint="OpenProcess")]
		private static extern IntPtr OpenProcess(int flags, bool fInherit, int PID);
		[DllImport("coredll.dll", EntryPoint="TerminateProcess")]
		private static extern bool TerminateProcess(IntPtr hProcess, uint ExitCode);
		[DllImport("coredll.dll", EntryPoint="CloseHandle")]
		private static extern bool CloseHandle(IntPtr handle);
		/// <summary>
		/// Toolhelp flag that asks the snapshot to include the process list.
		/// </summary>
		private const int TH32CS_SNAPPROCESS = 2;
		/// <summary>
		/// Access right that OpenProcess must grant before TerminateProcess can be called on the
		/// result.
		/// </summary>
		private const int PROCESS_TERMINATE = 1;
		private const int INVALID_HANDLE_VALUE = -1;
		private string processName;
		/// <summary>
		/// Holds the process ID taken from the snapshot, not an OS handle; Kill casts it back to
		/// int to open the process.
		/// </summary>
		private IntPtr handle;
		private int threadCount;
		private int baseAddress;

		public Process()
		{
		}

		private Process(IntPtr id, string procname, int threadcount, int baseaddress)
		{
			handle = id;
			processName = procname;
			threadCount = threadcount;
			baseAddress = baseaddress;
		}

		public override string ToString()
		{
			return(processName);
		}
		public int BaseAddress
		{
			get
			{
				return(baseAddress);
			}
		}
		public int ThreadCount
		{
			get
			{
				return(threadCount);
			}
		}
		public IntPtr Handle
		{
			get
			{
				return(handle);
			}
		}
		public string ProcessName
		{
			get
			{
				return(processName);
			}
		}
		public int BaseAddess
		{
			get
			{
				return(baseAddress);
			}
		}
		/// <summary>
		/// Opens the process by the ID stored in handle with terminate access, ends it with exit
		/// code 0 and closes the opened handle; it goes ahead unless OpenProcess returned -1, and
		/// reports nothing back.
		/// </summary>
		public void Kill()
		{
			IntPtr pHandle = OpenProcess(PROCESS_TERMINATE,false,(int)handle);
			if (pHandle != (IntPtr)(-1))
			{
				TerminateProcess(pHandle, 0);
				CloseHandle(pHandle);
			}
		}

		/// <summary>
		/// An empty ProcessName returns every process; otherwise the match is a case-insensitive
		/// substring test on the exe name, so "abc" matches "xABCy.exe". A null name makes ToUpper
		/// throw, and the catch below rewraps that.
		/// </summary>
		public static Process[] GetProcesses(string ProcessName)
		{
			ArrayList procs = new ArrayList();

			//upon success, the function will return an IntPtr handle
			//and the values of all running processes will be in 
			//a PROCESSENTRY32 struct
			IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
			// The handle is tested as an int, so both 0 and -1 fall to the else branch and throw
			// "Unable to create snapshot".
			if((int)handle > 0)
			{
				try
				{
					//now get the processes
					PROCESSENTRY32 pe, pe2;
					pe2 = new PROCESSENTRY32();
					// A zeroed 564-byte buffer with dwSize written at offset 0; the same array is
					// refilled for every entry.
					byte[] data = pe2.ToByteArray();
					int ret = Process32First(handle, data);
					// Both walk calls return 1 while they wrote an entry; any other value ends the
					// loop.
					while(ret == 1)
					{
						// The entry is parsed into fields right away because the next
						// Process32Next call overwrites the buffer.
						pe = new PROCESSENTRY32(data);
						Process proc = new Process(new IntPtr((int)pe.PID), pe.Name, (int)pe.ThreadCount, (int)pe.BaseAddress);
						if (((ProcessName == "")) || (pe.Name.ToUpper().IndexOf(ProcessName.ToUpper()) >= 0))
						{
							procs.Add(proc);
						}
						ret = Process32Next(handle, data);
					}
				}
				catch(Exception ex)
				{
					// Any exception during the walk is replaced by a plain Exception whose message
					// gets the prefix "Exception: ".
					throw(new Exception("Exception: " + ex.Message));
				}
				
				CloseToolhelp32Snapshot(handle);

				return((Process[])procs.ToArray(typeof(Process)));
			}
			else
			{
				throw(new Exception("Unable to create snapshot"));
			}
		}

		public static bool ProcessRunning(string ProcessName)
		{
			Process[] ps = GetProcesses(ProcessName);
			
			// GetUpperBound(0) is -1 for an empty array, so the result is false only when nothing
			// matched; an empty name yields true whenever the snapshot lists any process.
			if (ps.GetUpperBound(0) < 0)
			{
				return(false);
			}
			else
			{
				return(true);
			}
		}

		/// <summary>
		/// Unlike GetProcesses there is no empty-string branch, but IndexOf("") returns 0 for any
		/// name, so an empty ProcessName matches and kills every listed process.
		/// </summary>
		public static void KillProcess(string ProcessName)
		{

			//upon success, the function will return an IntPtr handle
			//and the values of all running processes will be in 
			//a PROCESSENTRY32 struct
			IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
			if((int)handle > 0)
			{
				try
				{
					//now get the processes
					PROCESSENTRY32 pe, pe2;
					pe2 = new PROCESSENTRY32();
					byte[] data = pe2.ToByteArray();
					int ret = Process32First(handle, data);
					while(ret == 1)
					{
						pe = new PROCESSENTRY32(data);
						Process proc = new Process(new IntPtr((int)pe.PID), pe.Name, (int)pe.ThreadCount, (int)pe.BaseAddress);
						if (pe.Name.ToUpper().IndexOf(ProcessName.ToUpper()) >= 0)
						{
							proc.Kill();						}
						ret = Process32Next(handle, data);
					}
				}
				catch(Exception ex)
				{
					throw(new Exception("Exception: " + ex.Message));
				}
				
				CloseToolhelp32Snapshot(handle);
			}
			else
			{
				throw(new Exception("Unable to create snapshot"));
			}
		}

		/// <summary>
		/// Mirrors the native process entry as byte offsets into a flat buffer: nine 4-byte fields
		/// take offsets 0 to 35, the name takes 260 UTF-16 chars (520 bytes) from 36 to 555, then
		/// two more 4-byte fields give a total of 36 + 520 + 4 + 4 = 564.
		/// </summary>
		class PROCESSENTRY32
		{
			public uint dwSize;
			private const int SizeOffset = 0;
			public uint cntUsage;
			private const int UsageOffset = 4;						
			public uint th32ProcessID;
			private const int ProcessIDOffset = 8;						
			public uint th32DefaultHeapID;
			private const int DefaultHeapIDOffset = 12;						
			public uint th32ModuleID;
			private const int ModuleIDOffset = 16;						
			public uint cntThreads;
			private const int ThreadsOffset = 20;						
			public uint th32ParentProcessID;
			private const int ParentProcessIDOffset = 24;						
			public long pcPriClassBase;
			private const int PriClassBaseOffset = 28;						
			public uint dwFlags;
			private const int dwFlagsOffset = 32;						
			public string szExeFile;
			private const int ExeFileOffset = 36;						
			public uint th32MemoryBase;
			private const int MemoryBaseOffset = 556;						
			public uint th32AccessKey;
			private const int AccessKeyOffset = 560;						
			private const int Size = 564;						
			private const int MAX_PATH = 260;
			public PROCESSENTRY32()
			{
			}

			public PROCESSENTRY32(byte[] aData)
			{
				dwSize = GetUInt(aData, SizeOffset);
				cntUsage = GetUInt(aData, UsageOffset);
				th32ProcessID = GetUInt(aData, ProcessIDOffset);
				th32DefaultHeapID = GetUInt(aData, DefaultHeapIDOffset);
				th32ModuleID = GetUInt(aData, ModuleIDOffset);
				cntThreads = GetUInt(aData, ThreadsOffset);
				th32ParentProcessID = GetUInt(aData, ParentProcessIDOffset);
				pcPriClassBase = GetUInt(aData, PriClassBaseOffset);
				dwFlags = GetUInt(aData, dwFlagsOffset);
				// GetString treats its length as a byte count, so 260 bytes decode to 130 UTF-16
				// characters; Name then cuts the text at the first NUL.
				szExeFile = GetString(aData, ExeFileOffset, MAX_PATH);
				th32MemoryBase = GetUInt(aData, MemoryBaseOffset);
				th32AccessKey = GetUInt(aData, AccessKeyOffset);
			}

			private static uint GetUInt(byte[] aData, int Offset)
			{
				return (System.BitConverter.ToUInt32(aData, Offset));
			}

			/// <summary>
			/// Writes the four bytes of Value in the machine's byte order at Offset; ToByteArray
			/// uses it to store the struct size.
			/// </summary>
			private static void SetUInt(byte[] aData, int Offset, int Value)
			{
				byte[] aValue = BitConverter.GetBytes(Value);
				System.Buffer.BlockCopy(aValue, 0, aData, Offset, aValue.Length);
			}

			private static ushort GetUShort(byte[] aData, int Offset)
			{
				return (System.BitConverter.ToUInt16(aData, Offset));
			}

			private static void SetUShort(byte[] aData, int Offset, int Value)
			{
				byte[] aValue = BitConverter.GetBytes((short)Value);
				System.Buffer.BlockCopy(aValue, 0, aData, Offset, aValue.Length);
			}

			private static string GetString(byte[] aData, int Offset, int Length)
			{
				string aString;
                aString = System.Text.Encoding.Unicode.GetString(aData, Offset, Length);
				return(aString);
			}

			private static void SetString(byte[] aData, int Offset, string Value)
			{
				byte[] aValue = new System.Text.ASCIIEncoding().GetBytes(Value);
				System.Buffer.BlockCopy(aValue, 0, aData, Offset, aValue.Length);
			}

			public byte[] ToByteArray()
			{
				byte[] aData = new byte[Size];
				SetUInt(aData, SizeOffset, Size);
				return(aData);
			}

			public string Name
			{
				get
				{
					// Returns the text before the first '\0'; if no NUL is among the decoded
					// characters, IndexOf gives -1 and Substring throws
					// ArgumentOutOfRangeException.
					return(szExeFile.Substring(0, szExeFile.IndexOf('\0')));
				}
			}
			/// <summary>
			/// Widens the 32-bit field to ulong; the Process constructor call narrows it back to
			/// int.
			/// </summary>
			public ulong PID
			{
				get 
				{
					return(th32ProcessID);
				}
			}
			public ulong BaseAddress
			{
				get
				{
					return(th32MemoryBase);
				}
			}
			public ulong ThreadCount
			{
				get
				{
					return(cntThreads);
				}
			}
		}
	}
}
