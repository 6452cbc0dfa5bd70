/*
 * Builds trace lines from optional time, thread, context, appdomain and machine fields, the
 * message and the caller's location, and sends each line to every registered trace listener. The
 * static constructor works out the traces file from app settings, deletes any old traces file and
 * registers a file listener whose first lines are any setup errors. When the DebugConfigFile app
 * setting is "1", a trace configuration file is created next to the log location. A one-shot timer
 * that re-arms itself then polls that file, so field flags and logger switch levels can change at
 * run time. Non-empty Debug Show app settings are applied after the file's values and override
 * them.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Configuration;
using System.Threading;
using System.Text;

using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.Win32;
using File = System.IO.File;

namespace PRIROLOR.Platform.Tools
{
    /// <summary>
    /// All state is static, and the static constructor runs before the first call to any method or
    /// property, so that first call does the file setup.
    /// </summary>
    public static class LogWriter
    {
        public const String TraceConfigFileName = "trace.cfg";
        public const String TracesFileName = "traces.txt";
        /// <summary>
        /// These are keys in the application's appSettings; the Show keys treat "1" as on and any
        /// other non-empty value as off.
        /// </summary>
        public const String DebugConfigurationFileEnabled = "DebugConfigFile";
        public const String DebugTracesPath = "DebugTracesPath";
        public const String DebugShowAppDomain = "DebugShowAppDomain";
        public const String DebugShowContext = "DebugShowContext";
        public const String DebugShowMachine = "DebugShowMachine";
        public const String DebugShowOrigin = "DebugShowOrigin";
		public const String DebugShowThread = "DebugShowThread";
        public const String DebugShowTime = "DebugShowTime";

        /// <summary>
        /// The timer is created only when config-file polling is enabled; setting it to null stops
        /// further polling.
        /// </summary>
        private static Timer configurationUpdateTimer;

        /// <summary>
        /// Each flag adds one field to every line built by Write; all start off.
        /// </summary>
        private static bool showOrigin = false;
        private static bool showTime = false;
        private static bool showThread = false;
        private static bool showContext = false;
        private static bool showAppdomain = false;
        private static bool showMachine = false;

        private static bool useConfigFile = false;
        private static String configFilePath;

        /// <summary>
        /// Full path that the file listener writes to, fixed once the static constructor has run.
        /// </summary>
        private static String tracesFilePath;

		/// <summary>
		/// Fields are appended in a fixed order: time, thread, context, appdomain, machine, then
		/// the message and the origin. With time and thread on, a line reads like "Time: '...'
		/// Thread: 'Worker'(0x1a4) message". Each flag is read separately and without locking.
		/// </summary>
		public static void Write(String traceOutput)
		{
			System.Text.StringBuilder fullTraceOutput = new System.Text.StringBuilder();

			if (showTime)
			{
				fullTraceOutput.Append("Time: '");
				fullTraceOutput.Append(System.DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
				fullTraceOutput.Append("' ");
			}

			if (showThread)
			{
				fullTraceOutput.Append("Thread: ");
				// A null or empty thread name becomes <Unknown>; the native thread id follows in
				// lower-case hex.
				string threadName = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.Name;
				if (threadName == null || threadName.Length == 0)
				{
					threadName = "<Unknown>";
				}
				fullTraceOutput.Append("'" + threadName + "'");
				fullTraceOutput.Append("(0x" + PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId().ToString("x", System.Globalization.CultureInfo.InvariantCulture) + ") ");
			}

			if (showContext)
			{
				fullTraceOutput.Append("ContextID: '");
				fullTraceOutput.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentContext.ContextID.ToString());
				fullTraceOutput.Append("' ");
			}

			if (showAppdomain)
			{
				fullTraceOutput.Append("Appdomain: '");
				fullTraceOutput.Append(PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.FriendlyName);
				fullTraceOutput.Append("' ");
			}

			if (showMachine)
			{
				fullTraceOutput.Append("Machine: ");
				// If looking up the machine name throws InvalidOperationException, the field still
				// appears, as '<Unknown>'.
				try
				{
					fullTraceOutput.Append("'" + PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.MachineName + "' ");
				}
				catch (InvalidOperationException)
				{
					fullTraceOutput.Append("'<Unknown>' ");
				}
			}

			fullTraceOutput.Append(traceOutput);

			if (showOrigin)
			{
				// Get stack trace for the origin of the trace
				System.Diagnostics.StackFrame location = new System.Diagnostics.StackFrame(2, true);
				String methodName = location.GetMethod().ToString();
				String fileName = location.GetFileName();
				Int32 fileLineNumber = location.GetFileLineNumber();

				fullTraceOutput.Append("; Origin: '");
				fullTraceOutput.Append(methodName);
				fullTraceOutput.Append("', ");
				fullTraceOutput.Append(fileName);
				fullTraceOutput.Append("(");
				fullTraceOutput.Append(fileLineNumber);
				fullTraceOutput.Append(")");
			}

			// The same string goes to each listener in collection order; an
			// InvalidOperationException ends the loop, so listeners after the failing one miss
			// that line.
			try
			{
				String traceString = fullTraceOutput.ToString();
                foreach (TraceListener listener in PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Listeners)
				{
					listener.WriteLine(traceString);
				}
			}
			catch (System.InvalidOperationException)
			{
				// Ignore error
			}
		}

		/// <summary>
		/// A setter takes effect on the next Write; while the config file is enabled, each poll
		/// overwrites these flags.
		/// </summary>
		public static bool ShowOrigin
		{
			get
			{
				return showOrigin;
			}
			set
			{
				showOrigin = value;
			}
		}

		public static bool ShowTime
		{
			get
			{
				return showTime;
			}
			set
			{
				showTime = value;
			}
		}

		public static bool ShowThread
		{
			get
			{
				return showThread;
			}
			set
			{
				showThread = value;
			}
		}

		public static bool ShowContext
		{
			get
			{
				return showContext;
			}
			set
			{
				showContext = value;
			}
		}

		public static bool ShowAppdomain
		{
			get
			{
				return showAppdomain;
			}
			set
			{
				showAppdomain = value;
			}
		}

		public static bool ShowMachine
		{
			get
			{
				return showMachine;
			}
			set
			{
				showMachine = value;
			}
		}

		/// <summary>
		/// Set once by the static constructor; there is no setter.
		/// </summary>
		public static String TracesPath
		{
			get
			{
                return tracesFilePath;
			}
		}
			
		
		/// <summary>
		/// The order matters: the path is resolved, then the config file is created and read, then
		/// old traces are deleted, and only then is the listener opened. Failures in creating the
		/// config file, deleting traces and opening the listener are caught as messages, and those
		/// messages are written only if the listener exists.
		/// </summary>
		static LogWriter()
		{
			String configurationFileEnabled = ConfigurationManager.AppSettings[DebugConfigurationFileEnabled];
			// Only the exact string "1" enables the run-time config file.
			useConfigFile = (configurationFileEnabled == "1");

            String logDirectory = ConfigurationManager.AppSettings[DebugTracesPath];
			String appDirectory = PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			if (logDirectory == null || logDirectory.Length == 0)
			{
                logDirectory = appDirectory;
			}
            if (!Path.IsPathRooted(logDirectory))
			{
                // Is relative path. Concat application
				// path with the trace files path
                logDirectory = Path.Combine(appDirectory, logDirectory);
			}
            // Only the parent of the resolved path is checked, so a missing last folder passes
            // here; a missing parent makes everything fall back to the application base.
            if (!Directory.Exists(Path.GetDirectoryName(logDirectory)))
			{
				// Something was wrong, using the current
				// AppDirectory instead.
                logDirectory = appDirectory;
			}

            // For C:\app\logs\ the parent is the logs folder itself; for C:\app\logs with no
            // trailing separator it is C:\app, so trace.cfg lands in C:\app.
            configFilePath = Path.Combine(Path.GetDirectoryName(logDirectory), TraceConfigFileName);

            // The path counts as a folder when it ends in a separator or names an existing
            // directory; for example, C:\app\logs\ gives C:\app\logs\traces.txt. Otherwise the
            // setting is taken as the traces file itself, so C:\app\run.log is used as it stands.
            bool isDirectory = (Path.GetFileName(logDirectory).Length == 0) ||
								(logDirectory.LastIndexOfAny(new char[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) == (logDirectory.Length - 1));
			if (!isDirectory)
			{
				isDirectory = Directory.Exists(logDirectory);
			}
			
			if (isDirectory)
			{
                tracesFilePath = Path.Combine(logDirectory, TracesFileName);
			}
			else
			{
                tracesFilePath = logDirectory;
			}

			String configFileMessage = null;
			if (useConfigFile)
			{
				// Create the file that we will enable
				// for run-time debug configuration
				try
				{
                    // The config file is created before GetSettingsFromConfigFile reads the same
                    // path; a failure here is recorded and the read still goes ahead.
                    DebugConfigFile.Write(configFilePath, "NewSession", true);
				}
                catch (IOException ioEx)
				{
					configFileMessage = 
						String.Format(CultureInfo.InvariantCulture, "Could not open {0} for writing\r\nError: {1}\r\n", 
                                      configFilePath, ioEx.Message);
				}
				catch (Exception ex)
				{
					configFileMessage = 
						String.Format(CultureInfo.InvariantCulture, "Could not access {0} for writing\r\n:Error: {1}\r\n", 
                                      configFilePath, ex.Message);
				}

				// When the config file is disabled this call is skipped, so the Debug Show app
				// settings take effect only after Initialize runs.
				GetSettingsFromConfigFile();
			}

            String cleanTraceAccessMessage = null;	// Errors while clearing the trace (usually from another process 
                                                    // having access to the log file)
            try
            {
				// Cleanup old traces
                if (File.Exists(tracesFilePath))
				{
                    File.Delete(tracesFilePath);
				}
            }
            catch (IOException ioEx)
            {
                cleanTraceAccessMessage = 
                    String.Format(CultureInfo.InvariantCulture, "Other processes are accessing: '{0}'\r\nTraces from different applications may be interleaved.\r\nError: {1}\r\n", tracesFilePath, ioEx.Message);
            }
            catch (Exception ex)
            {
                cleanTraceAccessMessage = 
                    String.Format(CultureInfo.InvariantCulture, "Could not delete: '{0}'\r\nError: {1}\r\n", 
                                  tracesFilePath, ex.Message);
            }

            AppTraceListener appTraceListener = null;
            String appTraceListenerMessage = null;
            try
            {
                // If this throws, no file listener is registered, and Write output reaches only
                // listeners added elsewhere.
                appTraceListener = new AppTraceListener(tracesFilePath);
            }
            catch (Exception ex)
            {
                appTraceListenerMessage = 
                    String.Format(CultureInfo.InvariantCulture, "Could not trace to file: '{0}'\r\nError: {1}\r\n", 
                                  tracesFilePath, ex.Message);
            }
			
            if (appTraceListener != null)
			{
				// Write the configuration messages to the trace
				
				if (configFileMessage != null)
				{
                    appTraceListener.Write("Debug LogWriter static constructor: " + configFileMessage);
				}
				if (cleanTraceAccessMessage != null)
				{
					appTraceListener.Write("Debug LogWriter static constructor: " + cleanTraceAccessMessage);
				}
				if (appTraceListenerMessage != null)
				{
					appTraceListener.Write("Debug LogWriter static constructor: " + appTraceListenerMessage);
				}

				// The setup messages go straight to this listener before it joins the collection,
				// so they are the first lines in the file.
				PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Listeners.Add(appTraceListener);
			}

			if (useConfigFile)
			{
				// Start to look for changes in the debug configuration file
				configurationUpdateTimer = new Timer(new TimerCallback(OnConfigurationUpdate), null, 0, Timeout.Infinite);
			}
        }

        /// <summary>
        /// Re-applies the config file and app settings on demand; when the config file is disabled,
        /// this is the only path that applies the Debug Show app settings.
        /// </summary>
        internal static void Initialize()
        {
            GetSettingsFromConfigFile();
        }

		/// <summary>
		/// The file's values are assigned unconditionally, with false as the default. Each
		/// non-empty app setting then overrides its flag, so ShowTime=1 in the file with
		/// DebugShowTime=0 in app settings leaves time off.
		/// </summary>
		private static void GetSettingsFromConfigFile()
		{
			if (useConfigFile)
			{
				DebugConfigFile.ReadKeys(configFilePath);
                ShowOrigin = DebugConfigFile.ReadBool("ShowOrigin", false);
				ShowThread = DebugConfigFile.ReadBool("ShowThread", false);
				ShowTime = DebugConfigFile.ReadBool("ShowTime", false);
				ShowAppdomain = DebugConfigFile.ReadBool("ShowAppDomain", false);
				ShowMachine = DebugConfigFile.ReadBool("ShowMachine", false);
				ShowContext = DebugConfigFile.ReadBool("ShowContext", false);
                // The global logger's current level is passed as the default for TraceLevel.
                Logger.GlobalLogger.SwitchSetting = DebugConfigFile.ReadInt("TraceLevel", Logger.GlobalLogger.SwitchSetting);
				
				// The integer entries are matched by name against Logger.Loggers; names with no
				// registered logger are skipped.
				System.Collections.Hashtable switchSettings = DebugConfigFile.ReadInt();
				foreach (String switchName in switchSettings.Keys)
				{
					Logger logger = (Logger)Logger.Loggers[switchName];
					if (logger != null)
					{
						logger.SwitchSetting = (Int32)switchSettings[switchName];
					}
				}
			}

			String showOriginValue = ConfigurationManager.AppSettings[DebugShowOrigin];
			String showThreadValue = ConfigurationManager.AppSettings[DebugShowThread];
            String showTimeValue = ConfigurationManager.AppSettings[DebugShowTime];
			String showAppDomainValue = ConfigurationManager.AppSettings[DebugShowAppDomain];
			String showMachineValue = ConfigurationManager.AppSettings[DebugShowMachine];
			String showContextValue = ConfigurationManager.AppSettings[DebugShowContext];

			if (showOriginValue != null && showOriginValue.Length > 0)
			{
                ShowOrigin = (showOriginValue == "1");
			}

			if (showThreadValue != null && showThreadValue.Length > 0)
			{
				ShowThread = (showThreadValue == "1");
			}

			if (showTimeValue != null && showTimeValue.Length > 0)
			{
                ShowTime = (showTimeValue == "1");
			}

			if (showAppDomainValue != null && showAppDomainValue.Length > 0)
			{
				ShowAppdomain = (showAppDomainValue == "1");
			}
			
			if (showMachineValue != null && showMachineValue.Length > 0)
			{
				ShowMachine = (showMachineValue == "1");
			}

			if (showContextValue != null && showContextValue.Length > 0)
			{
				ShowContext = (showContextValue == "1");
			}

		}

		/// <summary>
		/// Runs on a thread-pool thread. After each successful read the timer is re-armed for one
		/// more shot 1000 ms later, so polls are about one second plus the read time apart. A
		/// disposed timer or a cleared field ends polling.
		/// </summary>
		private static void OnConfigurationUpdate(object o)
		{
            if (configurationUpdateTimer == null)
                {
			    return;
                }

			try
			{	
				GetSettingsFromConfigFile();
                configurationUpdateTimer.Change(1000, Timeout.Infinite);
			}
            catch (ObjectDisposedException)
			{
				configurationUpdateTimer = null;
			}
            catch (NullReferenceException)
            {
                configurationUpdateTimer = null;
            }
        }
	}
}
