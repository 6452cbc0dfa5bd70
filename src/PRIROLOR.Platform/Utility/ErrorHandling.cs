using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility.DotNETExtensions;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides utility (static) methods and properties for error handling.
	/// </summary>
	/// <remarks><para>See the
	/// <see cref="ErrorUtility">ErrorUtility</see>
	/// and
	/// <see cref="ApplicationUtility">ApplicationUtility</see>
	/// classes for general error handling utility methods.</para></remarks>
	[ComVisible(false)]
	[Obsolete("The ErrorHandling class is now obsolete - use the ErrorHandlingManager")]
	public static class ErrorHandling
	{
		/// <summary>
		/// Closes the current error log, thereby closing and disposing of the log file for further writes.
		/// </summary>
		/// <seealso cref="ErrorLogDirectory"/>
		/// <seealso cref="ErrorLogFileExtension"/>
		/// <seealso cref="CurrentErrorLogFileName"/>
		/// <seealso cref="CreateErrorLogFile()"/>
		public static void CloseErrorLogFile()
		{
			// is the current error log valid?
			if (m_currentErrorLog == null)
			{
				// no, return...
				return;
			} // end if(...)

			// release, close, etc
			m_currentErrorLog.Close();
			// Clearing the reference is what lets the next CreateErrorLogFile call go ahead, since
			// it throws while this field is non-null.
			m_currentErrorLog = null;
			// Reset to empty rather than null, so after a close the property reads empty, while
			// before any log was created it reads null.
			m_currentErrorLogFileName = string.Empty;
		} // end of CloseErrorLogFile()

		/// <summary>
		/// Gets the path to the current error log file, where exceptions are recorded.
		/// </summary>
		/// <value>The fully specified directory and path name to the
		/// current error log file. This may be <c>null</c>.</value>
		/// <seealso cref="ErrorLogDirectory"/>
		/// <seealso cref="ErrorLogFileExtension"/>
		/// <seealso cref="CreateErrorLogFile()"/>
		public static string CurrentErrorLogFileName
		{
			get
			{
				// Null until the first log is created, and empty after CloseErrorLogFile.
				return m_currentErrorLogFileName;
			} // end of get
		} // end of CurrentErrorLogFileName

		/// <summary>
		/// Creates a new error log file, which will be used for logging errors,
		/// provided that error logging is enabled.
		/// </summary>
		/// <returns>An initialised <see cref="TextWriter" /> that must be
		/// disposed of by the caller. This value may be <c>null</c>, if error log
		/// file creation has been disabled via
		/// <see cref="EnableErrorLogFiles"/>.</returns>
		/// <exception cref="InvalidOperationException">If the current error log has not yet
		/// been closed with a call to <see cref="CloseErrorLogFile" />.</exception>
		/// <remarks><para>Any existing error log file must first be closed with
		/// a call to <see cref="CloseErrorLogFile"/>.</para>
		/// <para>Before calling this method, the <see cref="ErrorLogDirectory"/>
		/// property should be set to the directory where the error log file is to be
		/// written. If this directory is not set, the application base directory is used for
		/// error logs.</para>
		/// <para>Similarly, the <see cref="ErrorLogFileExtension"/>
		/// may be set to value other than the default, <c>ErrorLog</c>.</para>
		/// <para>To disable error log files directory, for example to prevent
		/// error logs being written in an excluive mode, set the
		/// <see cref="EnableErrorLogFiles"/> property to <c>false</c>.</para></remarks>
		/// <seealso cref="ErrorLogDirectory"/>
		/// <seealso cref="ErrorLogFileExtension"/>
		/// <seealso cref="CurrentErrorLogFileName"/>
		/// <seealso cref="CloseErrorLogFile()"/>
		/// <seealso cref="EnableErrorLogFiles"/>
		public static TextWriter CreateErrorLogFile()
		{
			// is there already a current error log?
			if (m_currentErrorLog != null)
			{
				// yes, throw ...
				throw ErrorUtility.InvalidOperation("{0} - cannot create a new error log, as a current error log file: '{1}' is already being used", "ErrorHandling.CreateErrorLogFile", m_currentErrorLogFileName);
			} // end if(...)

			// are enabled the creation of error log files?
			if (m_enableErrorLogFiles)
			{
				// yes, construct a unique error log file name ...
				string fileName = string.Format(CultureInfo.InvariantCulture, "{0} {1}.{2}", m_appDomainSetup.ApplicationName, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture), m_errorLogFileExtension);
				// Example: application "App", extension "ErrorLog" and local time 2006-09-26
				// 09:21:55 give "App 2006-09-26 09-21-55.ErrorLog". The timestamp has one-second
				// resolution, and because append is false the writer below replaces any file of
				// the same name.
				m_currentErrorLogFileName = Path.Combine(m_errorLogDirectory, fileName);

				// create the ne error log file with TextWriter ...
				m_currentErrorLog = new StreamWriter(m_currentErrorLogFileName, false);
			} // end if(...)

			// When logging is disabled this returns null and leaves the current log unset, so a
			// later call does not throw. The writer returned is the instance held in the field.
			// Disposing it does not clear the field, so CloseErrorLogFile is still needed before
			// another log can be created.
			return m_currentErrorLog;
		} // end of CreateErrorLogFile()

		/// <summary>
		/// Gets or sets whether or not error log files will be maintained
		/// for logging exceptions.
		/// </summary>
		/// <value><c>true</c> to enable logging error logs - this is the default value;
		/// otherwise, <c>false</c> to disable.</value>
		public static bool EnableErrorLogFiles
		{
			get
			{
				return m_enableErrorLogFiles;
			} // end of get
			set
			{
				m_enableErrorLogFiles = value;
			} // end of set
		} // end of EnableErrorLogFiles

		/// <summary>
		/// Gets or sets the directory that is used to create the
		/// error log file, where exceptions are written (if enabled).
		/// </summary>
		/// <value>The fully specified directory where the error
		/// log file has been written. By default, the application base
		/// directory is used.</value>
		/// <exception cref="ArgumentNullException">If the value set is <c>null</c> or blank.</exception>
		/// <exception cref="ArgumentException">If the specified directory does not already exist.</exception>
		/// <seealso cref="ErrorLogFileExtension"/>
		/// <seealso cref="CurrentErrorLogFileName"/>
		/// <seealso cref="CreateErrorLogFile()"/>
		public static string ErrorLogDirectory
		{
			get
			{
				return m_errorLogDirectory;
			} // end of get
			set
			{
				// Null and empty are both rejected with ArgumentNullException.
				if (value == null || value.Length == 0)
				{
					throw new ArgumentNullException("ErrorHandling.ErrorLogDirectory.set", "The directory specifying the location for writing error log files must not be 'null' or blank");
				} // end if

				// Existence is checked only at the time of setting. The directory is not checked
				// again when the log file is created.
				if (!Directory.Exists(value))
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "ErrorHandling.ErrorLogDirectory.set - The directory specified: '{0}' does not exist", value));
				} // end if

				m_errorLogDirectory = value;
			} // end of set
		} // end of ErrorLogDirectory

		/// <summary>
		/// Gets or sets the file extension that is used for creating exception
		/// error logs. If no extension is used, use an empty string value.
		/// </summary>
		/// <value>The extension that is to be used when creating files
		/// for logging exceptions. The default value is <c>ErrorLog</c>. If the
		/// value is set to null, an empty extension is used.</value>
		/// <seealso cref="ErrorLogDirectory"/>
		/// <seealso cref="CurrentErrorLogFileName"/>
		/// <seealso cref="CreateErrorLogFile()"/>
		public static string ErrorLogFileExtension
		{
			get
			{
				return m_errorLogFileExtension;
			} // end of get
			set
			{
				// Null is stored as empty, so the getter never returns null. With an empty
				// extension the search pattern in ErrorLogFiles becomes just the application name
				// followed by "*".
				m_errorLogFileExtension = (value == null) ? string.Empty : value;
			} // end of set
		} // end of ErrorLogFileExtension

		/// <summary>
		/// Gets the error logs stored in the
		/// directory referenced be the <see cref="ErrorLogDirectory" /> property.
		/// </summary>
		/// <value>An <see cref="IList{T}" /> of <see cref="String"/> objects, each
		/// being the path to an error log file, or an empty list if there are no
		/// logs found in the error log directory. This value is never <c>null</c>.</value>
		/// <seealso cref="ErrorLogDirectory" />
		/// <seealso cref="ErrorLogFileExtension" />
		public static IList<string> ErrorLogFiles
		{
			get
			{
				// get all the error logs in the error log directory marked with the
				// error log file extension ...
				string searchPath = m_appDomainSetup.ApplicationName + "*" + m_errorLogFileExtension;

				// return values
				IList<string> errorLogs = new List<string>();

				// Directory.GetFiles throws if the directory no longer exists. The returned list
				// is empty only when nothing matches.
				foreach (string logFilePath in Directory.GetFiles(m_errorLogDirectory, searchPath))
				{
					errorLogs.Add(logFilePath);
				} // end foreach(...)

				return errorLogs;
			} // end of get
		} // end of ErrorLogFiles

		/// <summary>
		/// Holds a reference to the current error log, provided that
		/// error log file creation has been enabled.
		/// </summary>
		private static System.IO.TextWriter m_currentErrorLog;

		/// <summary>
		/// The path and file name to the error log file ...
		/// </summary>
		private static string m_currentErrorLogFileName;

		/// <summary>
		/// The application domain setup reference.
		/// </summary>
		private static readonly AppDomainSetup m_appDomainSetup = DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation;

		/// <summary>
		/// Storage for whether or not error log files will be maintained
		/// for logging exceptions.
		/// </summary>
		private static bool m_enableErrorLogFiles = true;

		/// <summary>
		/// Storage for the error log directory ...
		/// </summary>
		private static string m_errorLogDirectory = m_appDomainSetup.ApplicationBase;

		/// <summary>
		/// Storage for the error log file extension ...
		/// </summary>
		private static string m_errorLogFileExtension = "ErrorLog";
	} // end of class ErrorHandling
} // end of namespace
