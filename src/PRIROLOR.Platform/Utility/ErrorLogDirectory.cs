using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides access to a directory on the local machine, where error logs
	/// are to be found.
	/// </summary>
	[ComVisible(false)]
	class ErrorLogDirectory : IErrorLogDirectory, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets an indication of whether or not new error logs can be written to the <see cref="Path"/>
		/// directory.
		/// </summary>
		/// <value><c>true</c> if new error logs may be written; otherwise, <c>false</c>.</value>
		public virtual bool IsWritable
		{
			get
			{
				// Fixed at construction from the read-only attribute. It is not refreshed
				// afterwards.
				return m_isWritable;
			} // end of get
		} // end of IsWritable

		/// <summary>
		/// Gets the collection of error logs from this directory.
		/// </summary>
		/// <value>An <see cref="IErrorLogCollection"/> reference.</value>
		public virtual IErrorLogCollection Logs
		{
			get
			{
				if (m_logs == null)
				{
					// The folder is scanned once, on first access. Files that appear on disk later
					// are not added to this collection.
					GetLogs();
				} // end if(m_logs == null)

				return m_logs;
			} // end of get
		} // end of Logs

		/// <summary>
		/// Gets the path name of the directory.
		/// </summary>
		/// <value>The path name to the directory, where the
		/// error logs are to be written to.</value>
		public virtual string Path
		{
			get
			{
				return m_path;
			} // end of get
		} // end of Path

		/// <summary>
		/// Construct a new, unique error log name, to which new errors
		/// can be written.
		/// </summary>
		/// <param name="type">An <see cref="ErrorLogType"/>, which must not be
		/// <see cref="ErrorLogType.None"/>, specifying the error log
		/// type.</param>
		/// <param name="suffix">Optional text to be added to the standard file name.</param>
		/// <returns>A text representation of an error log file name, which 
		/// currently does not exist, or <c>null</c>, if new error logging is
		/// disabled.</returns>
		/// <example>The generated error log file name can look like, for example
		/// "Application - 2006-09-26 09-21-55 +02_00.BKErrorLog.txt".</example>
		public virtual string ConstructNewErrorLogName (ErrorLogType type, string suffix)
		{
			// Out-of-range values become None before the extension lookup.
			if (type < ErrorLogType.None || type > ErrorLogType.Zip)
			{
				type = ErrorLogType.None;
			} // end if (type < ...

			if (suffix == null)
			{
				suffix = string.Empty;
			} // end if(suffix == null)

			// Makes sure one space separates the time-zone part from the suffix, e.g. "crash"
			// becomes " crash".
			if (suffix.Length > 0 && suffix[0] != ' ')
			{
				suffix = ' ' + suffix;
			} // end if(suffix...[0] != ...)

			string extension;

			extension = ErrorHandlingManager.Manager.FileExtensions[type];

			if (extension == null)
			{
				return null;
			} // end if(extension == null)

			DateTime now;
			string name;

			now = DateTime.Now;
			// The mask uses argument 0 (application name), 1 (time), 3 (extension) and 4 (suffix).
			// The type passed as argument 2 does not appear in it. "zzzz" yields an offset such as
			// "+02:00".
			name = string.Format(ErrorHandlingManager.FileErrorLogNameMask, ErrorHandlingManager.Manager.ApplicationName, now, type, extension, suffix);
			// Turns ':' into '_', giving "+02_00" as in the example, along with any separators in
			// the application name.
			name = ErrorHandlingManager.RemoveInvalidFileCharacters(name);

			string fullPath;
			fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Path, name));


			string baseName;
			baseName = ErrorHandlingManager.GetBaseName(fullPath);

			int count = 1;

			// A candidate is rejected if its base name is already in Logs or its file already
			// exists. Retries keep the same timestamp and append " (1)", " (2)" and so on after
			// the suffix.
			while ((Logs[baseName] != null) || (File.Exists(fullPath)))
			{
				string numberedSuffix = suffix + " (" + (count++).ToString() + ")";

				name = string.Format(ErrorHandlingManager.FileErrorLogNameMask, ErrorHandlingManager.Manager.ApplicationName, now, type, extension, numberedSuffix);
				name = ErrorHandlingManager.RemoveInvalidFileCharacters(name);

				fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Path, name));
				baseName = ErrorHandlingManager.GetBaseName(fullPath);
			} // end while(...)

			// use original name, without the full path ...

			return name;
		} // end of ConstructNewErrorLogName()

		/// <summary>
		/// Deletes the error logs of this <see cref="IErrorLogDirectory"/> and removes it
		/// from the manager's directories.
		/// </summary>
		public virtual void Delete()
		{
			try
			{
				// Logs is copied to an array so the loop does not enumerate the collection while
				// logs are being deleted.
				IErrorLog[] errorLogs = new IErrorLog[Logs.Count];
				Logs.CopyTo(errorLogs, 0);

				for (int i = 0; i < errorLogs.Length; i++)
				{
					errorLogs[i].Delete();
				} // end for(i...)
			} // end try
			finally
			{
				// Because this is in finally, the directory leaves the manager's list even if
				// deleting a log throws. That exception still propagates to the caller.
				ErrorHandlingManager.Manager.Directories.Remove(this);
			} // end finally
		} // end of Delete()

		/// <summary>
		/// Raised when a public property has changed value.
		/// </summary>
		public virtual event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="path">
		/// The path to the error log <see cref="Path"/>.</param>
		/// <exception cref="ArgumentNullException">If the <paramref name="path"/> has a value of <c>null</c> or
		/// is empty.</exception>
		/// <exception cref="ArgumentException">If the <paramref name="path"/> must be a fully qualified
		/// path and fail the test <c>Path.<see cref="System.IO.Path.IsPathRooted"/></c>.</exception>
		/// <exception cref="ArgumentException">The path must be to an existing directory; if not the
		/// appropriate exception is generated.</exception>
		public ErrorLogDirectory(string path)
			: base()
		{
			if (path == null || string.Empty == path)
			{
				throw ErrorUtility.NullBlankString("path", "ErrorLogDirectory(string) constructor");
			} // end if (null == path || string.Empty == path)

			if (!System.IO.Path.IsPathRooted(path))
			{
				throw ErrorUtility.Argument("path", "{0} - The 'path' must be a full path specification (specified path is: '{1}')", "ErrorLogDirectory(string) constructor", path);
			} // end if (!Path.IsPathRooted(path))

			if (!Directory.Exists(path))
			{
				throw ErrorUtility.Argument("path", "{0} - The 'path' must specify an existing directory (specified path is: '{1}')", "ErrorLogDirectory(string) constructor", path);
			} // end if (!Directory.Exists(path))

			// Stored as a full path so that the case-insensitive path comparisons in
			// ErrorLogDirectoryCollection match.
			m_path = System.IO.Path.GetFullPath(path);

			DirectoryInfo info;

			info = new DirectoryInfo(path);

			// Only the read-only attribute decides writability.
			m_isWritable = (info.Attributes & FileAttributes.ReadOnly) == 0;
		} // end of ErrorLogDirectory(string)

		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			} // end if(null != handler)
		} // end of OnPropertyChanged(string)

		private void GetLogs()
		{
			// Unlocked fast path; the field is tested again under the lock.
			if (m_logs != null)
			{
				return;
			} // end if(m_logs != null)

			lock (this)
			{
				if (m_logs != null)
				{
					return;
				} // end if(m_logs != null)

				// find them ...
				m_logs = new ErrorLogCollection(this);

				// The pattern is wider than the two log extensions, so each hit is type-checked
				// before Create, which receives the full path.
				foreach (string path in Directory.GetFiles(m_path, ErrorHandlingManager.FileErrorLogSearchPattern))
				{
					if (ErrorLogType.None != ErrorHandlingManager.GetErrorLogType(path))
					{
						m_logs.Create(path);
					} // end if
				} // end foreach(path, ...)
			} // end of lock
		} // end of GetLogs()

		/// <summary>
		/// Stores a reference to the full path name of this <see cref="IErrorLogDirectory"/>.
		/// </summary>
		private string m_path;

		/// <summary>
		/// Stores a reference to the collection of error logs from the directory.
		/// </summary>
		private IErrorLogCollection m_logs;

		/// <summary>
		/// Stores a reference to the indication of whether or not new error logs
		/// can be written to the <see cref="Path"/> directory.
		/// </summary>
		private bool m_isWritable;
	} // end of class ErrorLogDirectory
} // end of namespace PRIROLOR.Platform.Utility
