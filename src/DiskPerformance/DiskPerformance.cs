/*
 * Runs configurable disk write benchmarks against up to five storage locations and reports through
 * the native logging library. Main collects device details, lets app settings override the default
 * roots, volume names and log parameters, and reads up to 100 "TestN" descriptions. It then calls
 * ExecuteTests for each location in a fixed order. ExecuteTests skips a location that has no root
 * or whose volume information cannot be read, logs a header, and sends each test to
 * WriteUntillDiskFull, LogAndRecord or Format by the first comma-separated token. A static flag
 * latches a user stop so that every later test and location is skipped.
 */
using System;
using System.Configuration;
using System.Threading;
using System.IO;


using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;

using PRIROLOR.Platform.Utility.Win32;

using PRIROLOR.BasicEnv.Hardware;

using PRIROLOR.BasicEnv.Application;

namespace DiskPerformance
{
	/// <summary>
	/// Holds process-wide state in static fields, so only one run at a time uses these values.
	/// </summary>
	internal class DiskPerformance
	{
        #region  members

        /// <summary>
        /// Once set, TerminatedByUser returns true without asking the native library again, and the
        /// stop is logged only once.
        /// </summary>
        private static bool terminatedByUser = false;
        /// <summary>
        /// The "LogFile" setting replaces this default.
        /// </summary>
        private static string globalLogFileName = "";
        /// <summary>
        /// Raw "LogMask" text, kept so an unparsable value can be quoted in the log.
        /// </summary>
        private static string globalLogMaskString = "";

        /// <summary>
        /// The device identity fields are filled once in Main and repeated in the header that
        /// ExecuteTests writes for each location.
        /// </summary>
        private static string platform = "";
        private static string osVersion = "";
        private static string serialNo = "";
        private static string clrVersion = "";

        /// <summary>
        /// The path fields are written by LogAndRecord before the threads start, because the
        /// parameterless thread methods can only read the path from a static field.
        /// </summary>
        private static string recordThreadPath = "";
        private static string logThreadPath = "";

        /// <summary>
        /// Parsed as hex, so "1F" gives 31; it stays 0 when the setting is missing or invalid.
        /// </summary>
        private static int globalLogMask = 0;
        /// <summary>
        /// Held until ChangeLogParameters has set up logging; null means no LogMask setting was
        /// given.
        /// </summary>
        private static string logMaskMessage = null;

        /// <summary>
        /// Number of test slots, so the keys run from "Test0" to "Test99".
        /// </summary>
        private const int maxTests= 100;
        /// <summary>
        /// Also passed as the log interval count by LogThread and RecordThread.
        /// </summary>
        private const int maxTokens = 10;

        #endregion
        static void Main(string[] args)
		{	
            string	sdRoot="";
            string	sdVolume="";
            string	cfRoot="";
            string	cfVolume="";
            string	usbRoot="";
            string	usbVolume="";
            // Internal flash and RAM have no default root, so they are tested only when
            // configured, because ExecuteTests returns on an empty root.
            string	internalFlashRoot="";
            string	internalFlashVolume="";
            string	internalRAMRoot="";
            string	internalRAMVolume="";

            // default location of SD memory
            sdRoot=@"\SD Card\";
            sdVolume="SD Card";

            // default location of CF card memory
			cfRoot=@"\Storage Card\";
			cfVolume="Storage Card";

            // default location of the removable memory
			usbRoot=@"\Hard Disk\";
			usbVolume="Hard Disk";

            // default global log file
			globalLogFileName = @"\Flash Disk\DiskPerfGlobal.log";

            // Fixed text, not read from the device.
            platform = "Type2270 CE 5.0";
			ISystemInfo sysInfo = SystemInfoFactory.CreateSystemInfo();
			// Formatted as major.minor.build, for example "5.0.1400".
			osVersion = sysInfo.WindowsBuildVersion.MajorVersion.ToString()+"."+
                sysInfo.WindowsBuildVersion.MinorVersion.ToString()+"."+
                sysInfo.WindowsBuildVersion.BuildNumber.ToString();
			serialNo = sysInfo.InstrumentSerialNumber.ToString();
			clrVersion = System.Environment.Version.ToString();

			#region get configured settings

			//--------------------------------------- KEY1 -------------------------
			string KEY1 = "LogFile";

			// A setting overrides its default only when present; a present but empty root disables
			// that location.
			if (ConfigurationManager.AppSettings[KEY1] != null)
			{
			   globalLogFileName = ConfigurationManager.AppSettings[KEY1];
			}

			//--------------------------------------- KEY2 -------------------------
			string KEY2 = "LogMask";

			if (ConfigurationManager.AppSettings[KEY2] != null)
			{
				globalLogMaskString = ConfigurationManager.AppSettings[KEY2];
				try
				{
                    // HexNumber permits leading and trailing white space but no "0x" prefix, so
                    // "0x1F" throws and goes to the catch.
                    globalLogMask = Int32.Parse(globalLogMaskString,System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.HexNumber | System.Globalization.NumberStyles.AllowLeadingWhite);
                    logMaskMessage = string.Format("LogMask set to {0:X} (hex)",globalLogMask);
				}
				catch(System.Exception)
				{
                    // Any parse failure disables the mask and records the bad text for the log.
                    globalLogMask = 0;
                    logMaskMessage = "Illegal LogMask "+globalLogMaskString;
				}
			}

			//--------------------------------------- other parameters -------------

			//--------------------------------------- KEYTAG1 -------------------------
			string KEYTAG1 = "SDRoot";

			if (ConfigurationManager.AppSettings[KEYTAG1] != null)
			{
			   sdRoot = ConfigurationManager.AppSettings[KEYTAG1];
			}

			//--------------------------------------- KEYTAG2 -------------------------
			string KEYTAG2 = "SDVolume";

			if (ConfigurationManager.AppSettings[KEYTAG2] != null)
			{
			   sdVolume = ConfigurationManager.AppSettings[KEYTAG2];
			}

			//--------------------------------------- KEYTAG3 -------------------------
			string KEYTAG3 = "CFRoot";

			if (ConfigurationManager.AppSettings[KEYTAG3] != null)
			{
				cfRoot = ConfigurationManager.AppSettings[KEYTAG3];
			}

			//--------------------------------------- KEYTAG4 -------------------------
			string KEYTAG4 = "CFVolume";

			if (ConfigurationManager.AppSettings[KEYTAG4] != null)
			{
				cfVolume = ConfigurationManager.AppSettings[KEYTAG4];
			}

			//--------------------------------------- KEYTAG5 -------------------------
			string KEYTAG5 = "USBRoot";

			if (ConfigurationManager.AppSettings[KEYTAG5] != null)
			{
               usbRoot = ConfigurationManager.AppSettings[KEYTAG5];
			}

			//--------------------------------------- KEYTAG6 -------------------------
			string KEYTAG6 = "USBVolume";

			if (ConfigurationManager.AppSettings[KEYTAG6] != null)
			{
               usbVolume = ConfigurationManager.AppSettings[KEYTAG6];
			}

			//--------------------------------------- KEYTAG7 -------------------------
			string KEYTAG7 = "InternalFlashRoot";

			if (ConfigurationManager.AppSettings[KEYTAG7] != null)
			{
				internalFlashRoot = ConfigurationManager.AppSettings[KEYTAG7];
			}

			//--------------------------------------- KEYTAG8 -------------------------
			string KEYTAG8 = "InternalFlashVolume";

			if (ConfigurationManager.AppSettings[KEYTAG8] != null)
			{
				internalFlashVolume = ConfigurationManager.AppSettings[KEYTAG8];
			}

			//--------------------------------------- KEYTAG9 -------------------------
			string KEYTAG9 = "InternalRAMRoot";

			if (ConfigurationManager.AppSettings[KEYTAG9] != null)
			{
				internalRAMRoot = ConfigurationManager.AppSettings[KEYTAG9];
			}

			//--------------------------------------- KEYTAG10 -------------------------
			string KEYTAG10 = "InternalRAMVolume";

			if (ConfigurationManager.AppSettings[KEYTAG10] != null)
			{
				internalRAMVolume = ConfigurationManager.AppSettings[KEYTAG10];
			}
			#endregion

			// Called before the first native log or test call.
			DiskPerformanceToolsCppWrapper.InitConsole();

            string[]  testDescriptions = new string[maxTests];
			string KEYTAG11 = "Test";

            // Slots may have gaps; a missing key leaves its entry null, and ExecuteTests skips it.
            for (int i=0;i<maxTests;i++)
            {
                string key = KEYTAG11 + (i).ToString();
                if (ConfigurationManager.AppSettings[key] != null)
                {
                    testDescriptions[i] = ConfigurationManager.AppSettings[key];
                }
            }
            // Logging must be configured before the first Log call, which is why the mask message
            // was held until now.
            DiskPerformanceToolsCppWrapper.ChangeLogParameters(globalLogFileName,globalLogMask);
            if(logMaskMessage != null)
            {
                DiskPerformanceToolsCppWrapper.Log(logMaskMessage+"\r\n");
            }

            // Each location runs every configured test in slot order before the next location
            // starts.
            ExecuteTests(sdRoot,sdVolume,testDescriptions);
            ExecuteTests(cfRoot,cfVolume,testDescriptions);
            ExecuteTests(usbRoot,usbVolume,testDescriptions);
            ExecuteTests(internalFlashRoot,internalFlashVolume,testDescriptions);
            ExecuteTests(internalRAMRoot,internalRAMVolume,testDescriptions);


		}

		/// <summary>
		/// On the first stop reported by the native library, logs it and calls SaveResults(null),
		/// then latches the flag.
		/// </summary>
		static private bool TerminatedByUser()
		{
            if (terminatedByUser)
            {
                return true;
            }
			if (DiskPerformanceToolsCppWrapper.TerminatedByUser() != 0)
			{
				terminatedByUser = true;
				DiskPerformanceToolsCppWrapper.Log("Program terminated by user.\r\n");	
				DiskPerformanceToolsCppWrapper.SaveResults(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The same description list is run once per location; path is the root used for test files
		/// and volume is the name used for partition queries and formatting.
		/// </summary>
		static private void ExecuteTests(string path, string volume, string [] testDescriptions)
		{
			if (TerminatedByUser())
			{
				return;
			}

			// An empty root means the location is not configured.
			if (path == "")	return;

			DiskPerformanceToolsCppWrapper.Log("******************************\r\n");

			// check if the volume is present/accessible
			// if not, we abort
			int volumeInformationRtn = DiskPerformanceToolsCppWrapper.LogVolumeInformation(path);
			// Zero means the volume could not be queried, so no header is written and no tests run
			// here.
			if (volumeInformationRtn == 0)
			{
				return;
			}

			DiskPerformanceToolsCppWrapper.Log("Start Time=" + System.DateTime.Now+ "\r\n");
			DiskPerformanceToolsCppWrapper.Log("OS Version=" + osVersion + "\r\n");
			DiskPerformanceToolsCppWrapper.Log("Serial#=   " + serialNo + "\r\n");
			DiskPerformanceToolsCppWrapper.Log("Platform=  " + platform + "\r\n");
            DiskPerformanceToolsCppWrapper.Log("CLRversion=" + clrVersion+ "\r\n");
			// Takes the volume name, not the root path.
			DiskPerformanceToolsCs.LogPartitionParameters(volume);
			// Saves the header before any test starts.
			DiskPerformanceToolsCppWrapper.SaveResults(path);

			for (int i=0; i<maxTests; i++)
			{	
				// check if we are to quit
				if (TerminatedByUser())
				{
					return;
				}

				//if the test description is empty this slot is skipped
				if (testDescriptions[i] == null)
				{
					// An absent slot is skipped silently.
					continue;
				}

				DiskPerformanceToolsCppWrapper.Log("------------------------------\r\n");
				string[] tokens = new string[maxTokens];

				//parse the test description
				tokens = testDescriptions[i].Split(new char[] {','});
				// Tokens are not trimmed, so "Format" matches but " Format" falls to the default
				// branch.
				switch(tokens[0])
				{
					case "WriteUntillDiskFull":
						// execute a test that writes 'till the volume is full'
						WriteUntillDiskFull(path,volume,tokens);
						break;
					case "LogAndRecord":
						LogAndRecord(path,volume,tokens);
						break;
					case "Format":
						// format the volume
						Format(volume);
						break;
					default:
						// write unknown parameter
						DiskPerformanceToolsCppWrapper.Log("Unknown test: "+tokens[0].ToString());
						DiskPerformanceToolsCppWrapper.SaveResults(path);
						break;
				}
			}
		}

		/// <summary>
		/// Only the two removable volume names are accepted; a changed SDVolume or CFVolume setting
		/// disables formatting for that card.
		/// </summary>
		static private void Format(string volumeName)
		{
			//execute a format command on the supplied volume and
			//after a succesfull format command remount the volume
			if(volumeName == "SD Card" || volumeName == "Storage Card")
			{
				DiskPerformanceToolsCppWrapper.Log("Format("+volumeName+") started.\r\n");
                // Because of the short-circuit, Mount is attempted only after Format returns
                // nonzero, and both must return nonzero for success.
                if (DiskToolsWrapper.Format(volumeName) != 0 && DiskToolsWrapper.Mount(volumeName) != 0)
                {
					DiskPerformanceToolsCppWrapper.Log("Format("+volumeName+") succeded!\r\n");
					DiskPerformanceToolsCs.LogPartitionParameters(volumeName);
				}
				else
				{
					// format and/or mount was unsuccesfull
					DiskPerformanceToolsCppWrapper.Log("Format("+volumeName+") failed!\r\n");
				}

			}
			else
			{
				// format on any other partition than SD and CF is not supported since
				// it is uncertain HOW remounting such a partition should be executed
				DiskPerformanceToolsCppWrapper.Log("Format("+volumeName+") is disabled.\r\n");
			}
		}

		//the list of parameters for WriteUntillDiskFull is:
		// 0 = test type
		// 1 = resources: {Win32,FileStreamWin32,FileStream}
		// 2 = buffersize: e.g. 512 
		// 3 = logintervals: e.g. 32768000/26846720 bytes
		// 4 = repeatitions: 1
		// 5 = flush after write: {0,1}
		// 6 = split files: {0,1}
		// 7 = Diskusage: {0..99}%
		static private void WriteUntillDiskFull(string path, string volume, string[] tokens)
		{
			// With fewer than eight tokens or a non-numeric field, the exception propagates out
			// through ExecuteTests and Main.
			int bufferSize = Int32.Parse(tokens[2]);
			int logIntervals = Int32.Parse(tokens[3]);
			int repeats = Int32.Parse(tokens[4]);
			int flushAfterWrite = Int32.Parse(tokens[5]);
			int split = Int32.Parse(tokens[6]);
            // Configured tests never wait; only RecordThread passes 1.
            int waitForNextSecond = 0;
      
			// percentage of the free disk space to be written
			int diskUsagePercentage = Int32.Parse(tokens[7]);
			// Only the upper bound is checked.
			if(diskUsagePercentage > 99)
			{
				throw new ArgumentException("Disk Usage percentage argument > 99");
			}

			// Configured tests log with an empty signature, unlike "#" and "+" in the threaded
			// test.
			string tempString = "";
			switch(tokens[1])
			{
				case "Win32":
                    // The root path is given both as the kind-of-test text and as the target path.
                    DiskPerformanceToolsCppWrapper.WriteUntillDiskFull(tempString,path,path,bufferSize,logIntervals,repeats,flushAfterWrite,split,waitForNextSecond,diskUsagePercentage);
					break;
                case "FileStreamWin32":
                        DiskPerformanceToolsCs.WriteUntillDiskFull(tempString,path,path,bufferSize,logIntervals,repeats,flushAfterWrite,split,waitForNextSecond,diskUsagePercentage,FileStreamSelector.FileStreamWin32);
                    break;
                case "FileStream":
                        DiskPerformanceToolsCs.WriteUntillDiskFull(tempString,path,path,bufferSize,logIntervals,repeats,flushAfterWrite,split,waitForNextSecond,diskUsagePercentage,FileStreamSelector.SystemIOFileStream);
                    break;
				default:
					DiskPerformanceToolsCppWrapper.Log("Unknown File API: "+tokens[1].ToString());
					break;
			}
		}

		/// <summary>
		/// Managed writer: 4096-byte buffers with flush and split, filling 89% of the free space,
		/// tagged "#".
		/// </summary>
		static private void LogThread()
		{
            DiskPerformanceToolsCs.WriteUntillDiskFull("#","LogAndRecord",logThreadPath,4096,maxTokens,1,1,1,0,89,FileStreamSelector.FileStreamWin32);
		}

		/// <summary>
		/// Native writer: 96000-byte buffers, each written at the start of a new second, filling 9%
		/// of the free space, tagged "+".
		/// </summary>
		static private void RecordThread()
		{
            DiskPerformanceToolsCppWrapper.WriteUntillDiskFull("+","LogAndRecord",recordThreadPath,96000,maxTokens,1,1,1,1,9);
		}

		/// <summary>
		/// Runs both writers on the same root at the same time; volume and tokens do not change
		/// them.
		/// </summary>
		static private void LogAndRecord(string path, string volume, string[] tokens)
		{
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread LogThread_t = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(LogThread));
			LogThread_t.Name = "LogThread";
			LogThread_t.Priority = ThreadPriority.Normal;
			// Assigned before Start, so the thread reads the current path.
			logThreadPath = path;

			PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread RecordThread_t = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(RecordThread));
			RecordThread_t.Name = "RecordThread";
			RecordThread_t.Priority = ThreadPriority.AboveNormal;
			recordThreadPath = path;

			// Both threads start before either is joined, so their writes overlap.
			LogThread_t.Start();
			RecordThread_t.Start();
			// Waiting for both threads keeps the next test from starting while either writer is
			// still running.
			LogThread_t.Join();
			RecordThread_t.Join();

		}
	
	}
}
