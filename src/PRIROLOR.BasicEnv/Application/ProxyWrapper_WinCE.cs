/*
 * Wraps a native watchdog controller library. The static P/Invoke entry points are exposed
 * directly, while the instance methods call them inside try/catch so that failures come back as
 * WDError, false or -1 instead of exceptions. The constructor initializes the native controller,
 * reads the Watchdog and ThreadToBlock application settings, and prunes old thread log files.
 * Signal is the per-thread heartbeat and can be configured to stall one named thread on purpose.
 * Dispose closes the native controller once.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using PRIROLOR.Platform.Utility.Win32;
using Thread = System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application
{
    public class WatchdogWrapper : IDisposable
{
	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerSignal", CharSet=CharSet.Unicode)]
	public static extern int WatchDogControllerSignal(int iID, string strThreadName);

	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerRemove")]
	public static extern int WatchDogControllerRemove(int iID);

	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerGetVersion")]
	public static extern int WatchDogControllerGetVersion();

	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerEnableWatchDog")]
	public static extern int WatchDogControllerEnableWatchDog();

	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerDisableWatchDog")]
	public static extern int WatchDogControllerDisableWatchDog();

	[DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerCleanUp")]
	public static extern int WatchDogControllerCleanUp();
    
    [DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerDisableWithNoReturn")]
    public static extern int WatchDogControllerDisableWithNoReturn();
    
    [DllImport("WatchdogController.dll", EntryPoint="WatchdogInit")]
    public static extern int WatchdogInit();
    
    [DllImport("WatchdogController.dll", EntryPoint = "WatchdogClose")]
    public static extern int WatchdogClose();

#region dispose

    /// <summary>
    /// Backs the WatchDogEnabled property, which turns an exception from this call into false.
    /// </summary>
    [DllImport("WatchdogController.dll", EntryPoint="WatchDogControllerEnabled")]
    public static extern bool WatchDogControllerEnabled();

    /// <summary>
    /// Guards Dispose so that WatchdogClose reaches the native library at most once per instance.
    /// </summary>
    private bool disposed = false;

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(true);
    }

    /// <summary>
    /// Does work only when called with disposing true, which is how Dispose calls it; any exception
    /// from WatchdogClose is swallowed.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if(disposing && !disposed)
        {
            disposed = true;
            
			try
            {
				WatchdogClose();
            }
            catch{}
        }
    }
#endregion

    /// <summary>
    /// Passing an empty folder makes the main constructor fall back to ceDefaultPath for log
    /// pruning.
    /// </summary>
    public WatchdogWrapper():this("")
    {
    }
    /// <summary>
    /// Holds the thread name from the ThreadToBlock setting; when it is null or empty, Signal never
    /// stalls any thread.
    /// </summary>
    string threadToBlock = "";
    /// <summary>
    /// Counts down the Signal calls still allowed for the blocked thread; the constructor replaces
    /// this default with a random value.
    /// </summary>
    int threadAllowedCount = 1000;
    private const string ntDefaultPath = @"";
    private const string ceDefaultPath = "\\Flash Disk\\Log";

    public WatchdogWrapper(string folder)
    {
		// Starts at nonzero so that the constructor logs "NOT initialized" when WatchdogInit
		// throws; only a return of 0 counts as initialized.
		int initRet = 1;
		try
		{
			initRet = WatchdogInit();
            threadToBlock = "";
            string configWatchdog = "yes";
            try
            {
                // The AppSettings indexer returns null for a missing key, so an absent Watchdog
                // entry replaces the "yes" default with null and leads to the permanent disable
                // below.
                configWatchdog = System.Configuration.ConfigurationManager.AppSettings["Watchdog"];
                threadToBlock = System.Configuration.ConfigurationManager.AppSettings["ThreadToBlock"];
            }
            catch {}

            Random r = new Random();
            // Random.Next excludes its upper bound, so the count falls between 50 and 249.
            threadAllowedCount = r.Next(50, 250);
            
            // The comparison ignores case, so "No" or "NO" also disable the watchdog, and so does
            // a missing key.
            if (configWatchdog == null || configWatchdog.ToLower().CompareTo("no") == 0)
            {
                WatchDogControllerDisableWithNoReturn();
                try
                {
                    Kernel.NKDbgPrintfW("WD wrapper -> Permanently disabled\r\n");
                }
                catch
                {
                }
            }
            
            
		}
		catch{}
        DateTime boottime = DateTime.Now;
        try
        {
            string folderToUse = folder;
            // A null or empty folder uses the fixed CE log path.
            if ( folderToUse == null || folderToUse == "")
            {
                folderToUse = ceDefaultPath;
            }
            if ( System.IO.Directory.Exists(folderToUse))
            {
                string[] files = System.IO.Directory.GetFiles(folderToUse, "*thread*.txt");
                // Pruning starts only above five matches. For example, eight "*thread*.txt" files
                // give numberToDelete 3, and the three oldest are removed.
                if ( files != null && files.Length > MaxNumberOfFilesToKeep)
                {
                    int totalNumber = files.Length;
                    int numberToDelete = totalNumber - MaxNumberOfFilesToKeep;
                    if ( numberToDelete > 0)
                    {
                        System.Collections.ArrayList filesList = new System.Collections.ArrayList( totalNumber);
                        LogFileInfo  fileInfo;
                        for ( int i = 0; i < totalNumber; i++)
                        {
                            fileInfo.filename = System.IO.Path.Combine( folderToUse, files[i]);
                            fileInfo.creationDate = System.IO.File.GetCreationTime( fileInfo.filename);
                            filesList.Add( fileInfo);
                        }
                        // do sort
                        int stop = totalNumber-1;
                        LogFileInfo fi, fi1;
                        // Bubble-sorts ascending by creation time so that the oldest files end up
                        // at the lowest indexes. The ArrayList holds boxed structs, so each swap
                        // writes the unboxed copies back.
                        for ( int i = stop; i > 0; i--)
                        {
                            for ( int j = 0; j < stop; j++)
                            {
                                fi = (LogFileInfo)filesList[j];
                                fi1 = (LogFileInfo)filesList[j + 1];
                                if ( fi.creationDate > fi1.creationDate)    
                                {
                                    filesList[j] = fi1;
                                    filesList[j+1] = fi;
                                }
                            }
                        }
                        // delete the oldest
                        for ( int i = 0; i < numberToDelete; i++)
                        {
                            // A file that fails to delete is skipped, so more than five files can
                            // remain.
                            try
                            {
                                System.IO.File.Delete( ((LogFileInfo)filesList[i]).filename);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }
        catch
        {
        }
		
		if (initRet == 0)
			Kernel.NKDbgPrintfW("WD wrapper -> initialized \r\n");
		else
			Kernel.NKDbgPrintfW("WD wrapper -> NOT initialized \r\n");

    }

    /// <summary>
    /// Forwards a thread's heartbeat to the native controller. When threadName equals the
    /// configured ThreadToBlock, each call decrements the shared counter. When it reaches zero, the
    /// call sleeps forever and never returns, so that thread stops signaling. For example, with a
    /// count of 120, the 120th matching call hangs.
    /// </summary>
    public int Signal( int threadID, string threadName)
    {
		int retValue = WDError;
        try
        {
            if ( threadToBlock != null && threadToBlock != "" && threadToBlock == threadName)
            {
                threadAllowedCount--;
                Kernel.NKDbgPrintfW("WD wrapper -> Signal ThreadToBLock " + threadName + " ThreadAllowedCount " + threadAllowedCount.ToString() + "\r\n");
                if ( threadAllowedCount == 0)
                {
                    while ( true)
                        Thread.Sleep(100);
                }
            }
            
            
            // The native return code passes through unchanged, and WDError replaces it only when
            // something throws.
            retValue = WatchDogControllerSignal (threadID, threadName);
        }
        catch
        {
            retValue = WDError;
        }
        
        return retValue;
    }

    /// <summary>
    /// Returns the native result for removing threadID, or WDError if the call throws.
    /// </summary>
    public int Remove( int threadID)
    {
        try
        {
            return WatchDogControllerRemove( threadID);
        }
        catch
        {
            return WDError;
        }
    }

	/// <summary>
	/// Logs before the native call, so the message appears even if enabling fails.
	/// </summary>
	public int GlobalEnableWatchdog()
	{
		try
		{
			Kernel.NKDbgPrintfW("WD wrapper -> GlobalEnableWatchdog() \r\n");
			return WatchDogControllerEnableWatchDog();
		}
		catch
		{
			return WDError;
		}
	}

	/// <summary>
	/// Logs the native return code on success and the exception message on failure, and returns
	/// WDError in that case.
	/// </summary>
	public int GlobalDisableWatchdog()
	{
        try
        {
            int ret = WatchDogControllerDisableWatchDog();
            Kernel.NKDbgPrintfW("WD wrapper -> GlobalDisableWatchdog()"  + "return: " + ret.ToString() + "\r\n");
            return ret;
        }
        catch ( Exception ex)
        {
            string exceptionMsg = ex.Message;
            Kernel.NKDbgPrintfW("\r\n\r\nWD wrapper -> GlobalDisableWatchdog()" + "EXCEPTION \r\n" + exceptionMsg + "\r\n");
            return WDError;
        }
	}

	public int CleanUp()
	{
		try
		{
			return WatchDogControllerCleanUp();
		}
		catch
		{
			return WDError;
		}
	}

	/// <summary>
	/// False covers both a disabled watchdog and a failed native call.
	/// </summary>
	public bool WatchDogEnabled
	{
		get
		{
			try
			{
				return WatchDogControllerEnabled();
			}
			catch
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Returns -1 on failure rather than WDError, which keeps it apart from any version value the
	/// controller reports.
	/// </summary>
	public int HardwareVersion
	{
        get
	    {
            try
            {
                return WatchDogControllerGetVersion();
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Status code values; WDError is the one the wrapper methods return when a native call throws.
    /// </summary>
    private const int WDEnabled      = 0;
    private const int WDDisabled     = 1;
    private const int WDPresent      = 2;
    private const int WDMissing      = 3;
    private const int WDNotPresent   = 4;
    private const int WDSyncError    = 5;
    private const int WDError        = 6;

    const int MaxNumberOfFilesToKeep = 5;
    /// <summary>
    /// Pairs a log file path with its creation time so the constructor can sort files by age.
    /// </summary>
    struct LogFileInfo
    {
        public string filename;
        public DateTime creationDate;
    }
}
}
