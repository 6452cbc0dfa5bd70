using System;
using System.Collections;	// ArrayList
using System.Diagnostics;	// FileVersionInfo
using System.IO;
using System.Runtime.InteropServices;	// DllImport
using System.Text;	// Encoding
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// BISTtool Tools provides a set of common BIST functions.
	/// </summary>
	internal sealed class Tools
	{
		/// <summary>
		/// Constructor is private to prevent creating instances of this class.
		/// </summary>
		private Tools()
		{
		}

		/// <summary>
		/// Performs touchscreen calibration, (please do not give it this name)
		/// </summary>
		[DllImport("coredll.dll")]
		extern private static bool TouchCalibrate();

		[DllImport("coredll.dll")]
		extern private static int GetLastError();

		public static void TouchCalibrate(ITestReport testReport)
		{
			// GetLastError is read right after the call, before any other native call can
			// overwrite it.
			bool TCresult = TouchCalibrate();
			string message = "Touchscreen calibration " + (TCresult ? "succeeded" : "failed")
				+ "\r\n" +
				(TCresult ? ""
				: "GetLastError() = 0x" + GetLastError().ToString("x8"));
			// The result is logged as WARNING, so it is hidden unless verbose logging is on.
			testReport.Log(TestResult.Warning, message);
		}

		// Root directory of Compact Flash card
		public static readonly string CfRoot = "\\Storage Card";
		// Root directory of SD card
		public static readonly string SdRoot = "\\SD Card";
		// Directories to be backed up/restored
		static string[] SourceDirs = new string[] { "2250Data", "License" };
		// Prefix of backup directory
		const string BackupPrefix = "Type2250-Backup";

		/// <summary>
		/// Gets system information
		/// </summary>
		/// <param name="testReport">reference to the current test report</param>
		public static void SysInfo(ITestReport testReport)
		{
			ReadFile(testReport, "\\Proc\\About.txt");
			testReport.Log(TestResult.Always, "\r\nPcb information:");
			// This notice is logged before the Pcb file is read, so the wait message appears
			// first.
			testReport.Log(TestResult.Always, "(please wait a few seconds)");
			ReadFile(testReport, "\\Proc\\Pcb.txt");
		}

		/// <summary>
		/// Gets system log
		/// </summary>
		/// <param name="testReport">reference to the current test report</param>
		public static void SysLog(ITestReport testReport)
		{
			ReadFile(testReport, "\\Proc\\Debugmessages.txt");
		}

		/// <summary>
		/// Backup of user data
		/// </summary>
		/// <param name="testReport">reference to the current test report</param>
		public static void BackUp(ITestReport testReport)
		{
			testReport.Log(TestResult.Started, "Backup of user data started");

			// The loop repeats until a card is present or the user cancels; a cancel still logs
			// END, so every START has a matching END.
			while (!Directory.Exists(CfRoot))
			{
				System.Windows.Forms.DialogResult response = MessageBox.Show("Please insert a Compact Flash memory card to continue",
					"CF card not found", MessageBoxButtons.OKCancel);
				if (response == System.Windows.Forms.DialogResult.Cancel)
				{
					testReport.Log(TestResult.Warning, "Backup of user data cancelled by user");
					testReport.Log(TestResult.Finished, "Backup of user data finished");
					return;
				}
			}

			string sourceRoot = "\\Flash Disk";
			// The serial number and timestamp in the folder name keep each backup separate;
			// Restore later finds these folders by their prefix.
			string destRoot = CfRoot + "\\" + BackupPrefix + "-SN" + Tools.GetSerialNumber() + "-" + Tools.GetDateTime();

			FileCopyProgressForm progressForm = new FileCopyProgressForm(testReport, sourceRoot, destRoot, SourceDirs, "Backing up user data");
			progressForm.ShowDialog();
			testReport.Log(TestResult.Finished, "Backup of user data finished");
		}

		/// <summary>
		/// Restoration of user data from backup
		/// </summary>
		/// <param name="testReport">reference to the current test report</param>
		public static void Restore(ITestReport testReport)
		{
			testReport.Log(TestResult.Started, "Restoration of user data started");

			while (!Directory.Exists(CfRoot))
			{
				System.Windows.Forms.DialogResult response = MessageBox.Show("Please insert a Compact Flash memory card to continue",
					"CF card not found", MessageBoxButtons.OKCancel);
				if (response == System.Windows.Forms.DialogResult.Cancel)
				{
					testReport.Log(TestResult.Warning, "Restoration of user data cancelled by user");
					testReport.Log(TestResult.Finished, "Restoration of user data finished");
					return;
				}
			}

			string[] dirList = Directory.GetDirectories(CfRoot);
			int length = dirList.GetLength(0);
			bool found = false;
			for (int i = 0; i < length; i++)
			{
				// This skips the card root and the following backslash, leaving only the folder
				// name for the prefix test.
				int rootLength = 1 + CfRoot.Length;
				string filename = dirList[i].Substring(rootLength);
				if (filename.StartsWith(BackupPrefix))
				{
					// Each matching backup is offered in the order the directory listing returns
					// it, and the first one accepted is restored, which ends the search.
					System.Windows.Forms.DialogResult result = MessageBox.Show("Restore backup\r\n" + filename, "Are you sure?",
						MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if (result == System.Windows.Forms.DialogResult.Yes)
					{
						string sourceRoot = dirList[i];
						string destRoot = "\\Flash Disk";

						FileCopyProgressForm progressForm = new FileCopyProgressForm(testReport, sourceRoot, destRoot, SourceDirs, "Restoring user data");
						progressForm.ShowDialog();
						found = true;
						break;
					}
				}
			}
			if (found)
				testReport.Log(TestResult.Finished, "Restoration of user data finished");
			else
				testReport.Log(TestResult.Finished, "No user data restored");
		}

		/// <summary>
		/// Suspends CE9300
		/// </summary>
		public static void Suspend()
		{
			// With the flag cleared, the forced OFF state suspends the device; PowerOff sets the
			// flag so the same call switches it off instead.
			SetKernelPowerOffFlag(false);
			SetSystemPowerState(null, POWER_STATE_OFF, POWER_FORCE);
		}

		/// <summary>
		/// Powers off CE9300
		/// </summary>
		public static void PowerOff()
		{
			SetKernelPowerOffFlag(true);
			SetSystemPowerState(null, POWER_STATE_OFF, POWER_FORCE);
		}

		/// <summary>
		/// Reboots CE9300
		/// </summary>
		public static void Reboot()
		{
			KernelIoControl(IOCTL_HAL_REBOOT, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0, System.IntPtr.Zero);
		}

		/// <summary>
		/// Gets current date and time
		/// </summary>
		/// <returns>date and time</returns>
		public static string GetDateTime()
		{
			DateTime now = System.DateTime.Now;
			// Each field below 10 gets a leading zero, so the result has the form yyyyMMdd-HHmmss,
			// for example 20240305-090704.
			return now.Year + ((now.Month < 10) ? "0" : "") + now.Month + ((now.Day < 10) ? "0" : "") + now.Day + "-"
				+ ((now.Hour < 10) ? "0" : "") + now.Hour + ((now.Minute < 10) ? "0" : "") + now.Minute + ((now.Second < 10) ? "0" : "") + now.Second;
		}

		/// <summary>
		/// Gets serial number from \proc\About.txt
		/// </summary>
		/// <returns>serial number</returns>
		public static string GetSerialNumber()
		{
			// This stays empty if the file is missing, cannot be read or has no serial line, and
			// callers then build names with an empty serial.
			string serialNumber = "";
			try
			{
				using (StreamReader reader = new StreamReader("\\Proc\\About.txt", Encoding.ASCII, false))
				{
					for (; ; )
					{
						string s = reader.ReadLine();
						if (s == null)
							break;
						if (s.IndexOf("Serial number:") == -1)
							continue;
						// The serial number is taken as the text after the last tab on the first
						// line containing "Serial number:".
						serialNumber = s.Substring(s.LastIndexOf('\t') + 1);
						break;
					}
				}
			}
			catch (Exception)
			{
			}

			return serialNumber;
		}

		/// <summary>
		/// Reads and displays file.
		/// </summary>
		/// <param name="testReport">reference to the current test report</param>
		/// <param name="filename">file to be read</param>
		private static void ReadFile(ITestReport testReport, string filename)
		{
			try
			{
				long bufferSize = 0x00010000;	// 64 kByte
				string s;
				using (StreamReader reader = new StreamReader(filename, Encoding.ASCII, false, (int)bufferSize))
				{
					s = reader.ReadToEnd();
				}
				// The whole file is logged as one TEXT entry.
				testReport.Log(TestResult.Always, s);
			}
			catch (Exception e)
			{
				// A read failure is logged as FAILED, so it also raises the failure event.
				testReport.Log(TestResult.Failed, "Could not read file \"" + filename + "\".\r\n" + e.Message);
			}
		}

		/// <summary>
		/// Sets CE9300 to power off or suspend on suspend.
		/// </summary>
		/// <param name="powerOffOnSuspend">on suspend action</param>
		private static unsafe void SetKernelPowerOffFlag(bool powerOffOnSuspend)
		{
			// change to power off on suspend
			int powerOffFlag = powerOffOnSuspend ? 1 : 0;
			System.Type IntType = powerOffFlag.GetType();
			System.Int32 Int32Size = Marshal.SizeOf(IntType);
			// The pointer addresses a local variable, which is only valid during this call;
			// KernelIoControl runs synchronously within it.
			System.IntPtr pFlag = new System.IntPtr(&powerOffFlag);
			KernelIoControl(IOCTL_OEM_SET_POWEROFFFLAG, pFlag, Int32Size, System.IntPtr.Zero, 0, System.IntPtr.Zero);
		}

		// Constants from pkfuncs.h:
		const int IOCTL_HAL_REBOOT = 0x101003C;
		const int IOCTL_OEM_SET_POWEROFFFLAG = 0x1011FA4;
		const int POWER_STATE_OFF = 0x20000;
		const int POWER_FORCE = 0x1000;

		// Low-level Windows CE functions:
		[DllImport("CoreDll.dll", SetLastError = true)]
		private static extern int
			KernelIoControl(int dwIoControlCode, System.IntPtr lpInBuffer, int nInBufferSize, System.IntPtr lpOutBuffer, int nOutBufferSize, System.IntPtr lpBytesReturned);
		[DllImport("CoreDll.dll", SetLastError = true)]
		private static extern int
			SetSystemPowerState(string psState, int StateFlags, int Options);
	}
}
