/*
 * Static wrapper that sends status, identity and REST-request calls to native libraries. The
 * static constructor picks the route once, based on whether the system hardware reports generation
 * G4 or later. On older hardware, the PNG, HTTP-extension, serial, location, instrument-type and
 * busy calls go to one native library, and REST calls go to another loaded by relative path. On G4
 * hardware several of those calls do nothing, the location goes to a system call, busy state
 * becomes a named event, and REST calls use a library given by bare name.
 */
namespace HomepageWrapper
{
	using System;
	using System.Runtime.InteropServices;

	public static class Homepage
	{
		private const string DllName = @"..\Homepage\IsapiDisplay.dll";
		private const string DllNameREST = @"..\Homepage\RemoteAPI.dll";
		/// <summary>
		/// Unlike the two paths above, this name has no directory part.
		/// </summary>
		private const string DllNameRESTG4 = @"RemoteAPI.dll";
		
		/// <summary>
		/// Set only in the static constructor, so every member sees the same value for the life of
		/// the process.
		/// </summary>
		private static bool isG4 = false;

		/// <summary>
		/// Stays IntPtr.Zero on pre-G4 hardware, where only the Busy setter's non-G4 branch runs
		/// and this handle is never touched.
		/// </summary>
		private static IntPtr hEventApplicationNotBusy = IntPtr.Zero;

		[DllImport(DllName, EntryPoint = "WaitForGeneratePNG", CharSet = CharSet.Unicode)]
		private static extern int DLLWaitForGeneratePNG();

		[DllImport(DllName, EntryPoint = "PNGGenerated", CharSet = CharSet.Unicode)]
		private static extern int DLLPNGGenerated();

		[DllImport(DllName, EntryPoint = "InitializeHTTPExtension", CharSet = CharSet.Unicode)]
		private static extern int DLLInitializeHTTPExtension();

		[DllImport(DllName, EntryPoint = "DeInitializeHTTPExtension", CharSet = CharSet.Unicode)]
		private static extern int DLLDeInitializeHTTPExtension();

		[DllImport(DllName, EntryPoint = "SetSerialNumber", CharSet = CharSet.Unicode)]
		private static extern int DLLSerialNumber(string value);

		[DllImport(DllName, EntryPoint = "SetLocationID", CharSet = CharSet.Unicode)]
		private static extern int DLLLocationID(string value);

		[DllImport(DllName, EntryPoint = "SetInstrumentType", CharSet = CharSet.Unicode)]
		private static extern int DLLInstrumentType(string value);

		[DllImport(DllName, EntryPoint = "SetBusy", CharSet = CharSet.Unicode)]
		private static extern int DLLBusy(int value);

		[DllImport(DllNameREST, EntryPoint = "TerminateREST", CharSet = CharSet.Unicode)]
		private static extern int DLLTerminateREST();

		/// <summary>
		/// Each REST entry point is declared twice, once per library, and each public REST method
		/// calls exactly one of the pair depending on isG4.
		/// </summary>
		[DllImport(DllNameRESTG4, EntryPoint = "TerminateREST", CharSet = CharSet.Unicode)]
		private static extern int DLLTerminateRESTG4();

		[DllImport(DllNameREST, EntryPoint = "WaitForREST", CharSet = CharSet.Unicode)]
		private static extern int DLLWaitForREST(out int PathInfoIndex, out int DataIndex, out int TotalBytes);

		[DllImport(DllNameRESTG4, EntryPoint = "WaitForREST", CharSet = CharSet.Unicode)]
		private static extern int DLLWaitForRESTG4(out int PathInfoIndex, out int DataIndex, out int TotalBytes);

		[DllImport(DllNameREST, EntryPoint = "RESTResponse", CharSet = CharSet.Unicode)]
		private static extern int DLLRESTResponse(int status);

		[DllImport(DllNameRESTG4, EntryPoint = "RESTResponse", CharSet = CharSet.Unicode)]
		private static extern int DLLRESTResponseG4(int status);

		[DllImport(DllNameREST, EntryPoint = "InitializeREST", CharSet = CharSet.Unicode)]
		private static extern int DLLInitializeREST();

		[DllImport(DllNameRESTG4, EntryPoint = "InitializeREST", CharSet = CharSet.Unicode)]
		private static extern int DLLInitializeRESTG4();

		[DllImport(DllNameREST, EntryPoint = "DeInitializeREST", CharSet = CharSet.Unicode)]
		private static extern int DLLDeInitializeREST();

		[DllImport(DllNameRESTG4, EntryPoint = "DeInitializeREST", CharSet = CharSet.Unicode)]
		private static extern int DLLDeInitializeRESTG4();

		/// <summary>
		/// Reached only from the G4 branch of the LocationID setter.
		/// </summary>
		[DllImport(@"slmapi.dll", EntryPoint = "SystemSetLocation")]
		private static extern int SystemSetLocation(string pLocation);

		static Homepage()
		{
			PRIROLOR.BasicEnv.Hardware.ISystemInfo systemInfo = PRIROLOR.BasicEnv.Hardware.SystemInfoFactory.CreateSystemInfo();
			// If no system info object is returned, the system is treated as pre-G4 and all calls
			// go to the older libraries.
			isG4 = !(systemInfo == null) && systemInfo.SlmGeneration >= PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4;
			
			if(isG4)
			{
				// A named event, so other code opening the same name can wait on it; the Busy
				// setter toggles it.
				hEventApplicationNotBusy = PRIROLOR.Platform.Utility.Win32.Synchronisation.CreateEvent(true, true, "BKApplicationNotBusy");
			}
		}

		public static void WaitForGeneratePNG()
		{
			// On G4 this call and the similar ones below return without doing anything.
			if(isG4) {return;}
			DLLWaitForGeneratePNG();
		}

		public static void PNGGenerated()
		{
			if(isG4) {return;}
			DLLPNGGenerated();
		}

		public static void InitializeHTTPExtension()
		{
			if(isG4) {return;}
			DLLInitializeHTTPExtension();
		}

		public static void DeInitializeHTTPExtension()
		{
			if(isG4) {return;}
			DLLDeInitializeHTTPExtension();
		}

		public static string SerialNumber { set {if(isG4) {return;} 
												DLLSerialNumber(value);}}


		public static string LocationID 
		{ 
			set 
			{
				// On G4 the value is capped at 64 characters before the system call; a
				// 70-character value sends only its first 64.
				if(isG4)
				{
					string locationID = value;
					if (locationID.Length > 64)
					{
						locationID = locationID.Substring(0, 64);
					}
					SystemSetLocation(locationID);
				}
				else
				{
					DLLLocationID(value);
				}
			}
		}

		public static string InstrumentType { set {if(isG4) {return;} 
												DLLInstrumentType(value);}}


		public static bool Busy 
		{ 
			set 
			{
				bool busy = value;
				// On G4, busy resets the event and not-busy sets it, so waiters on the event
				// proceed only while the application is not busy.
				if(isG4)
				{
					if(busy)
					{
						PRIROLOR.Platform.Utility.Win32.Synchronisation.ResetEvent(hEventApplicationNotBusy);
					}
					else
					{
						PRIROLOR.Platform.Utility.Win32.Synchronisation.SetEvent(hEventApplicationNotBusy);
					}
				}
				else
				{
					// The older library takes the flag as an integer, 1 for busy and 0 for not
					// busy.
					DLLBusy(busy ? 1 : 0);
				}
			}
		}

		
		/// <summary>
		/// The native return codes of this method and the other void REST methods are discarded.
		/// </summary>
		public static void TerminateREST()
		{
			if(isG4)
			{
				DLLTerminateRESTG4();
			}
			else
			{
				DLLTerminateREST();
			}
		}

		/// <summary>
		/// The return value and all three out values come straight from the chosen native call;
		/// this wrapper does not check or change them.
		/// </summary>
		public static int WaitForREST(out int PathInfoIndex, out int DataIndex, out int TotalBytes)
		{
			if(isG4)
			{
				return DLLWaitForRESTG4(out PathInfoIndex, out DataIndex, out TotalBytes);
			}
			else
			{
				return DLLWaitForREST(out PathInfoIndex, out DataIndex, out TotalBytes);
			}
		}

		public static void RESTResponse(int status)
		{
			if(isG4)
			{
				DLLRESTResponseG4(status);
			}
			else
			{
				DLLRESTResponse(status);
			}
		}

		public static void InitializeREST()
		{
			if(isG4)
			{
				DLLInitializeRESTG4();
			}
			else
			{
				DLLInitializeREST();
			}
		}

		public static void DeInitializeREST()
		{
			if(isG4)
			{
				DLLDeInitializeRESTG4();
			}
			else
			{
				DLLDeInitializeREST();
			}
		}
	}
}
