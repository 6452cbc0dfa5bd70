/*
 * Declares entry points in the native DiskPerformanceTools.dll for logging, saving results,
 * querying volumes, polling for a user stop and running the native write test. Strings are
 * marshalled as UTF-16, and SetLastError keeps the native error code for
 * Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace DiskPerformance
{
    /// <summary>
    /// Wrapper for the native disk performance tools.
    /// </summary>
    public static class DiskPerformanceToolsCppWrapper
    {
        /// <summary>
        /// Called once by Main with the log file name and the parsed mask before the first Log
        /// call.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "ChangeLogParameters", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int ChangeLogParameters(string logName, int logMask);

        /// <summary>
        /// Native counterpart of the managed writer, without the stream selector; ExecuteTests
        /// passes an empty signature and RecordThread passes "+".
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "WriteUntillDiskFull", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WriteUntillDiskFull(
            string signature, 
            string kindOfTest, 
            string path,
            int    buffersize,
            int    logIntervals,
            int    repeats,
            int    flushAfterWrite,
            int    split,
            int    waitForNextSecond,
            int    diskUsagePercentage);

        /// <summary>
        /// A return of 0 makes the managed writer stop before it allocates its buffer.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogTestEntryInfo", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LogTestEntryInfo(string signature,string kindOfTest,string path,string functionName, string environment);
        /// <summary>
        /// Text is passed as is; callers add their own "\r\n".
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "Log", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void Log(string temp);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogTestParameters", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void LogTestParameters(string signature, int bufferSize, int logIntervals, int repeats, int flushAfterWrite, int split);
        /// <summary>
        /// Callers pass 0 as the result to report a failed call by name.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "WarnOn0Returned", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int  WarnOn0Returned(string text, int result);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogKBytesAvailable", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void LogKBytesAvailable(string signature,int KBytes);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "logSizeTimeSpeedMBLeftHeader", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void logSizeTimeSpeedMBLeftHeader(string signature);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "logSizeTimeSpeedLeft", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void logSizeTimeSpeedLeft(string signature, int bufferSize, int buffers, float totalTime, int leftInKB);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogWriteSpeed", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void LogWriteSpeed(float time, int bufferSize);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "logTotals", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void logTotals(string signature, long totalSize, float totalTime);
        /// <summary>
        /// Callers pass a path after headers and completed runs, and null after a stop or an abort.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "SaveResults", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void SaveResults(string path);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogBufferContents", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void LogBufferContents(string signature, byte [] buffer, int bufferSize);
        /// <summary>
        /// A return of 0 makes ExecuteTests skip the whole location.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogVolumeInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LogVolumeInformation(string path);
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "LogGetDiskFreeSpaceEx", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void LogGetDiskFreeSpaceEx(string path);
        /// <summary>
        /// Nonzero means stop; it is polled before each test and after each buffer write.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "TerminatedByUser", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int TerminatedByUser();
        /// <summary>
        /// Main calls this once, before any test.
        /// </summary>
        [DllImport("DiskPerformanceTools.dll", EntryPoint = "InitConsole", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void InitConsole();
    }
}
