using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Registry = Microsoft.Win32.Registry;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.Win32;
using System.Globalization;
using System.Configuration;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides logging methods for unhandled exceptions.
	/// </summary>
	/// <threadsafety static="true" instance="true" />
	[ComVisible(false)]
	public class ErrorHandlingManager : IErrorHandlingManager, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets a reference to the global (static) error handling manager.
		/// </summary>
		/// <value>An <see cref="IErrorHandlingManager"/>
		/// reference (<c>null</c> if one has not yet been initialised).</value>
		public static IErrorHandlingManager Manager
		{
			get
			{
				// The field is assigned by a static initializer, so once the type is initialised
				// this returns a non-null instance.
				return m_manager;
			} // end of get
		} // end of Manager

		/// <summary>
		/// Converts a 64-bit integer byte count into a
		/// string text with kB, MB, GB, TB appended, depending upon
		/// the byte count.
		/// </summary>
		/// <param name="bytes">The number of 8-bit bytes to represent
		/// in a text string.</param>
		/// <returns>The text representation of the number of bytes with
		/// kB, MB, GB or TB, once the count reaches twice that unit.</returns>
		public static string BytesToText(Int64 bytes)
		{
			// Binary units: 1 kB is 1024 bytes, 1 MB is 1,048,576 bytes, and so on.
			const double kB = (double)1024;
			const double mB = kB * 1024;
			const double gB = mB * 1024;
			const double tB = gB * 1024;

			string format;
			double value;

			// A unit is used only from twice its size upward. For example, 1,536,000 bytes is
			// below 2 MB (2,097,152), so it gives "1500.00 kB" rather than "1.46 MB", while
			// 3,145,728 bytes gives "3.00 MB".
			if (bytes >= (Int64)(2 * tB))
			{
				format = "{0:F2} TB";
				value = bytes / tB;
			}
			else if (bytes >= (Int64)(2 * gB))
			{
				format = "{0:F2} GB";
				value = bytes / gB;
			}
			else if (bytes >= (Int64)(2 * mB))
			{
				format = "{0:F2} MB";
				value = bytes / mB;
			}
			else if (bytes > (Int64)(2 * kB))
			{
				format = "{0:F2} kB";
				value = bytes / kB;	
			}
			else 
			{
				// Small counts are also given two decimals, e.g. 100 gives "100.00 bytes". Zero
				// and negative counts always land here.
				format = "{0:F2} bytes";
				value = bytes;
			}

			// The invariant culture keeps the decimal separator a dot whatever the user's locale.
			return string.Format(CultureInfo.InvariantCulture, format, value);
		} // end of BytesToText(Int64)

		/// <summary>
		/// Converts the date and time value to a text representation that
		/// can be used for writing.
		/// </summary>
		/// <param name="dateTime">The time, in local time, to be written.</param>
		/// <returns>A text representation of the time, using an invariant culture.</returns>
		public static string FormatDateTime(DateTime dateTime)
		{
			// Example: 26 September 2006 09:21:55.123 gives "26-09-2006 09:21:55.123". The Kind is
			// not converted, so a UTC value is written as it stands.
			return dateTime.ToString(DateTimeFormatString, CultureInfo.InvariantCulture);
		} // end of FormatDateTime(DateTime)

		/// <summary>
		/// Inserts spaces at the start of each line of a text string,
		/// thereby indenting the text for backup/hardcopy purposes.
		/// </summary>
		/// <param name="text">The text to be indented, which may be <c>null</c>
		/// or empty.</param>
		/// <param name="indent">The number of spaces to indent; if zero or
		/// a negative number is specified, the text is returned unchanged.</param>
		/// <returns>The indentend form of the text string.</returns>
		public static string IndentTexts(string text, Int32 indent)
		{
			// This is tested before the null check, so a null text with an indent of zero or less
			// comes back as null, not empty.
			if (indent <= 0)
			{
				return text;
			} // end if(0 >= indent)

			if (text == null)
			{
				text = string.Empty;
			} // end if(null == text)

			string indent4 = new string(' ', indent);
			// Only '\n' splits lines, and the pieces are rejoined with Environment.NewLine. Input
			// with "\r\n" therefore keeps each '\r' at the end of its line, ahead of the new
			// separator.
			string[] lines = text.Split('\n');
			Int32 N = lines.Length;
			StringBuilder result = new StringBuilder();

			for (int i = 0; i < N; i++)
			{
				// indent all non-empty lines ...
				if (lines[i].Length != 0)
				{
					// Empty lines get no spaces, so blank lines carry no trailing whitespace. A
					// line holding only '\r' is not empty and is indented.
					result.Append(indent4 + lines[i]);
				} // end if

				// No separator is added after the last piece. For example, "a\n" with indent 2
				// gives "  a" followed by one newline and nothing more.
				if (i < (N - 1))
				{
					result.Append(DotNETExtensions.System.Environment.NewLine);
				} // end if
			} // end for (i...)

			return result.ToString();
		} // end of IndentTexts(string, Int32)
	
		/// <summary>
		/// Gets the most recently registred unhandled exception model, which
		/// may be a module or control, such as a Windows Form.
		/// </summary>
		/// <value>An <see cref="IUnhandledExceptionModel"/>
		/// reference or <c>null</c> if one has not been registered (or is no longer
		/// registered) yet.</value>
		public virtual IUnhandledExceptionModel ActiveUnhandledExceptionModel
		{
			get
			{
				// This is recomputed on every read from the static model list, which all instances
				// share.
				return GetActiveUnhandledExceptionModel();
			} // end of get
		} // end of ActiveUnhandledExceptionModel

		/// <summary>
		/// Gets or sets the application name, which is used for filtering what error logs
		/// are listed for an unhandled exceptions.
		/// </summary>
		/// <value>The application name filter, which by default is the executable
		/// name without the path or extension.</value>
		/// <exception cref="ArgumentNullException">If the  <paramref name="value"/> is
		/// <c>null</c>.</exception>
		public virtual string ApplicationName
		{
			get
			{
				return m_applicationName;
			} // end of get
			set
			{
				if (value == null)
				{
					throw ErrorUtility.NullArgument("ApplicationName", "ErrorHandlingManager.ApplicationName (set)");
				} // end if(null == value)

				// Path-invalid characters plus ':', '*', '?', '\' and '/' become '_', e.g.
				// "My:App" becomes "My_App". The cleaned name is what gets compared, stored and
				// used in registry key paths.
				string newName = RemoveInvalidFileCharacters(value);

				// A value that cleans to the current name raises no PropertyChanged.
				if (m_applicationName == newName)
				{
					// value is unchanged ...
					return;
				} // end if(this.m_applicationName == name)

				m_applicationName = newName;

				OnPropertyChanged("ApplicationName");
			} // end of set
		} // end of ApplicationName

		/// <summary>
		/// Gets or sets the current error log directory, where a new error log
		/// files are written (if new error logging is enabled, see <see cref="FileExtensions"/>).
		/// </summary>
		/// <value>An <see cref="IErrorLogDirectory"/> reference, which may be a value of
		/// <c>null</c>, if new error logging is disabled.</value>
		/// <exception cref="ArgumentNullException">If the <paramref name="value"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">If the referenced directory is not writable
		/// (<see cref="IErrorLogDirectory.IsWritable"/> is <c>false</c>.</exception>
		public virtual IErrorLogDirectory CurrentDirectory
		{
			get
			{
				if (!m_isLoaded)
				{
					// Any read forces the registry load first, so callers always see the stored or
					// fallback choice.
					Load();
				} // end if (!this.m_isLoaded)

				return m_currentDirectory;
			} // end of get
			set
			{
				if (!m_isLoaded)
				{
					// Loading before assigning ensures that a value set by a caller is not later
					// replaced by the registry's stored current directory.
					Load();
				} // end if (!this.m_isLoaded)

				// This is a reference comparison made before the null check. Setting null while
				// the field is already null returns quietly, without an exception or a
				// notification.
				if (m_currentDirectory == value)
				{
					return;
				} // end if(this.m_currentDirectory == value)

				if (value == null)
				{
					throw ErrorUtility.NullArgument("CurrentDirectory", "ErrorHandlingManager.CurrentDirectory (set)");
				} // end if(null == value)

				// IsWritable is fixed when the directory object is constructed. It is not
				// rechecked here.
				if (!value.IsWritable)
				{
					throw ErrorUtility.Argument("CurrentDirectory", "{0} - cannot set the 'CurrentDirectory' to a non-writable directory (specified directory is: '{1}')", "ErrorHandlingManager.CurrentDirectory (set)", value.Path);
				} // end if(!value.IsWritable)

				m_currentDirectory = value;
				OnPropertyChanged("CurrentDirectory");
			} // end of set
		} // end of CurrentDirectory

		/// <summary>
		/// Gets the collection of error log directories (containing possible error logs to be listed).
		/// </summary>
		/// <value>An <see cref="IErrorLogDirectoryCollection"/>, which may contain
		/// no directories.</value>
		public virtual IErrorLogDirectoryCollection Directories
		{
			get
			{
				if (!m_isLoaded)
				{
					Load();
				} // end if (!this.m_isLoaded)

				return m_directories;
			} // end of get
		} // end of Directories

		/// <summary>
		/// Gets the collection of error log file extensions.
		/// </summary>
		/// <value>An <see cref="IErrorLogExtensionCollection"/> reference.</value>
		public virtual IErrorLogExtensionCollection FileExtensions
		{
			get
			{
				return m_fileExtensions;
			} // end of get
		} // end of FileExtensions

		/// <summary>
		/// Loads the <see cref="CurrentDirectory"/> and <see cref="Directories"/>
		/// from stable storage (such as the system registry).
		/// </summary>
		public virtual void Load()
		{
			// Unlocked fast path; the flag is tested again under the lock.
			if (m_isLoaded)
			{
				return;
			} // end if(this.m_isLoaded)

			lock (this)
			{
				if (m_isLoaded)
				{
					return;
				} // end if(m_isLoaded)

				string keyNameBase;
				// The flag is set before loading, not after. The CurrentDirectory setter and the
				// Directories getter used during loading call Load again, and the flag makes those
				// calls return at once instead of recursing. A failure partway through still
				// leaves the manager marked as loaded.
				m_isLoaded = true;

				keyNameBase = RegistryKeyUserBaseName + ApplicationName + @"\" + RegistrySubKeyErrorLogDirectoriesName;
				// The machine hive is read first and the user hive second, so a writable current
				// directory stored for the user replaces one taken from the machine.
				LoadDirectories(Registry.LocalMachine, keyNameBase);

				keyNameBase = RegistryKeyUserBaseName + ApplicationName + @"\" + RegistrySubKeyErrorLogDirectoriesName;
				LoadDirectories(Registry.CurrentUser, keyNameBase);

				// Runs after both hives. The app-settings directory is added to the list whenever
				// it is usable, but it becomes current only if the registry supplied none. The
				// documents folder is tried only if there is still no current directory.
				LoadDefaultDirectories();

				// Last resort: the first writable directory in list order.
				if (m_currentDirectory == null)
				{
					foreach (IErrorLogDirectory directory in m_directories)
					{
						if (directory.IsWritable)
						{
							CurrentDirectory = directory;
							break;
						} // end if(directory.IsWritable)
					} // end foreach(directory, ...)
				} // end if(null == m_currentDirectory)
			} // end of lock
		} // end of Load()

		/// <summary>
		/// Saves the configurtion, including the <see cref="CurrentDirectory"/> and 
		/// <see cref="Directories"/> to sable storage, such as the system registry.
		/// </summary>
		public virtual void Save()
		{
			// no need to save if we never loaded ...
			if (!m_isLoaded)
			{
				// Before Load nothing can have changed the directories, so returning here avoids
				// reading the registry only to write the same values back.
				return;
			} // end if(!this.m_isLoaded)

			lock (this)
			{
				string keyNameBase;
				
				keyNameBase = RegistryKeyUserBaseName + ApplicationName + @"\" + RegistrySubKeyErrorLogDirectoriesName;
				// Only the current-user hive is written. Machine-wide entries are read by Load but
				// never written here.
				SaveDirectories(Registry.CurrentUser, keyNameBase);
			} // end of lock
		} // end of save()

		/// <summary>
		/// Raises when a client has changed a property, such as <see cref="CurrentDirectory"/>.
		/// </summary>
		public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Defines the application settings key holding the error log directory.
		/// </summary>
		public const string AppSettingsErrorLogDirectory = "ErrorLogDirectory";

		/// <summary>
		/// Defined the default name mask for later to test whether or not a file
		/// name is an error log file name.
		/// </summary>
		public const string FileErrorLogNameMask = @"{0} - {1:yyyy}-{1:MM}-{1:dd} {1:HH}-{1:mm}-{1:ss} {1:zzzz}{4}.{3}";

		/// <summary>
		/// Defined the default search pattern to be used for locating error logs.
		/// </summary>
		public const string FileErrorLogSearchPattern = "*.BKErrorLog*";

		/// <summary>
		/// Defines the default extension used for generating text error log files.
		/// </summary>
		public const string FileErrorLogTextExtension = "BKErrorLog.txt";

		/// <summary>
		/// Defines the default extension/search used for generating zip error log files.
		/// </summary>
		public const string FileErrorLogZipExtension = "BKErrorLog.zip";

		/// <summary>
		/// Defined the process failure exit code, which is the exit code returned
		/// to the operating system whenever a process fails, such as in the
		/// unhandled exception handler (<c>1067</c>).
		/// </summary>
		public const int ProcessFailureExitCode = 1067;

		/// <summary>
		/// Defines the content of the application-level registry key holding the
		/// settings for the error handling.
		/// </summary>
		public const string RegistryKeyApplicationBaseName = @"SOFTWARE\Lorvinia and Drabera\Platform\ErrorHandling\";

		/// <summary>
		/// Defines the content of the user-specifc registry key holding the
		/// settings for the error handling.
		/// </summary>
		public const string RegistryKeyUserBaseName = @"SOFTWARE\Lorvinia and Drabera\Platform\ErrorHandling\";

		/// <summary>
		/// Defines the name of the registry sub key holding multiple
		/// <see cref="ErrorLogDirectory"/> values.
		/// </summary>
		public const string RegistrySubKeyErrorLogDirectoriesName = "Directories";

		/// <summary>
		/// Defines the prefix of the sub directory holding an
		/// <see cref="ErrorLogDirectory"/> value.
		/// </summary>
		public const string RegistrySubKeyErrorLogDirectoryPrefix = "Directory";

		/// <summary>
		/// Defines the name of the <see cref="ErrorLogDirectory"/> registry value.
		/// </summary>
		public const string RegistryKeyCurrentDirectoryValueName = "CurrentDirectory";

		/// <summary>
		/// Defines the sub directory of the default directory where error logs are written to
		/// if no other directory is available.
		/// </summary>
		public const string SubDirectoryDefaultErrorLogDirectory = @"Lorvinia and Drabera\ErrorHandling";

		/// <summary>
		/// Defines the maximum length of the current trace output file in bytes.
		/// </summary>
		public const Int64 TraceFileMaxLength = 1000000L;

		/// <summary>
		/// Defines the name of the application to be used when no name can be found.
		/// </summary>
		public const string UnknownApplicationName = "Unknown";

		/// <summary>
		/// Initialise a new instance of this class.
		/// </summary>
		internal ErrorHandlingManager()
		{
			m_directories = new ErrorLogDirectoryCollection();
			m_fileExtensions = new ErrorLogExtensionCollection();

			m_fileExtensions.Create(ErrorLogType.Text, FileErrorLogTextExtension);
			m_fileExtensions.Create(ErrorLogType.Zip, FileErrorLogZipExtension);

			GetDefaultApplicationName();
		} // end of constructor()

		/// <summary>
		/// Notifies a client that a property has changed.
		/// </summary>
		/// <param name="name">The name of the property that has changed.</param>
		protected internal virtual void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local keeps a handler that is removed between the test and
			// the call from causing a null invocation.
			PropertyChangedEventHandler handler = this.PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			} // end if(null != handler)
		} // end of OnPropertyChanged(string)

		internal static void AddUnhandledExceptionModel(IUnhandledExceptionModel unhandledExceptionModel)
		{
			// validate
			if (unhandledExceptionModel == null)
			{
				// Models are kept in a static list shared by every manager instance.
				throw ErrorUtility.NullArgument("unhandledExceptionModel", "ErrorHandlingManager.AddUnhandledExceptionModel(IUnhandledExceptionModel)");
			} // end if(null == unhandledExceptionModel)

			// already included?
			if (m_unhandledExceptionModels.Contains(unhandledExceptionModel))
			{
				return;
			} // end if(m_m_unhandledExceptionModels.Contains(unhandledExceptionModel))

			m_unhandledExceptionModels.Add(unhandledExceptionModel);

			// The model is appended at the end, so it becomes active only if no earlier model in
			// the list reports IsRegistered. Only in that case is a change announced.
			if (GetActiveUnhandledExceptionModel() == unhandledExceptionModel)
			{
				m_manager.OnPropertyChanged("ActiveUnhandledExceptionModel");
			} // end if(GetActiveUnhandledExceptionModel() == unhandledExceptionModel)
		} // end of AddUnhandledExceptionModel(IUnhandledExceptionModel)

		/// <summary>
		/// Example: "C:\Logs\App - 2006-09-26 09-21-55 +02_00.BKErrorLog.txt" gives "App -
		/// 2006-09-26 09-21-55 +02_00". A name with neither log extension gives an empty string,
		/// never null.
		/// </summary>
		internal static string GetBaseName(string path)
		{
			string result;

			result = Path.GetFileName(path);

			int index;
			// The leading dot makes the match fall on the extension part. Case is ignored.
			index = result.LastIndexOf("." + FileErrorLogTextExtension, StringComparison.InvariantCultureIgnoreCase);

			if (index < 0)
			{
				// try zip ...
				index = result.LastIndexOf("." + FileErrorLogZipExtension, StringComparison.InvariantCultureIgnoreCase);
			} // end if(index < 0)

			if (index >= 0)
			{
				result = result.Substring(0, index).Trim();
			} // end if(index >= 0)
			else
			{
				result = string.Empty;
			} // end else

			return result;
		} // end of GetBaseName(string)

		internal static ErrorLogType GetErrorLogType(string path)
		{
			ErrorLogType result = ErrorLogType.None;

			// The whole path is searched, not just its end, and text is tested before zip. A path
			// with neither extension gives None. A null path is not accepted.
			if (path.LastIndexOf(FileErrorLogTextExtension, StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				result = ErrorLogType.Text;
			} // end if(...LastIndexOf(FileErrorLogTextExtension, ...) >= 0)
			else if (path.LastIndexOf(FileErrorLogZipExtension, StringComparison.InvariantCultureIgnoreCase) >= 0)
			{
				result = ErrorLogType.Zip;
			} // end if(...LastIndexOf(FileErrorLogZipExtension, ...) >= 0)

			return result;
		} // end of GetErrorLogType(string)

			internal static string RemoveInvalidFileCharacters(string name)
			{
				// GetInvalidPathChars does not cover ':', '*', '?' or the separators, so they are
				// added to make the result usable as a single file name. For example, "My:App?"
				// becomes "My_App_". A null name is not accepted.
				List<char> chars = new List<char>(Path.GetInvalidPathChars());
				chars.Add(':');
				chars.Add('*');
				chars.Add('?');
				chars.Add('\\');
				chars.Add('/');

				foreach (char c in chars)
				{
					name = name.Replace(c, '_');
				} // end foreach(c, ...)


				return name;
			} // end of RemoveInvalidFileCharacters(string)


			internal static void RemoveUnhandledExceptionModel(IUnhandledExceptionModel unhandledExceptionModel)
			{
				// validate
				if (unhandledExceptionModel == null)
				{
					throw ErrorUtility.NullArgument("unhandledExceptionModel", "ErrorHandlingManager.RemoveUnhandledExceptionModel(IUnhandledExceptionModel)");
				} // end if(null == unhandledExceptionModel)

				// already included?
				if (!m_unhandledExceptionModels.Contains(unhandledExceptionModel))
				{
					return;
				} // end if(!m_unhandledExceptionModels.Contains(unhandledExceptionModel))

				bool changed = (GetActiveUnhandledExceptionModel() == unhandledExceptionModel);

				m_unhandledExceptionModels.Remove(unhandledExceptionModel);

				if (changed)
				{
					m_manager.OnPropertyChanged("ActiveUnhandledExceptionModel");
				} // end if(changed)
			} // end of RemoveUnhandledExceptionModel

		/// <summary>
		/// Gets the registered unhandled exception model.
		/// </summary>
		/// <returns>The first registered IUnhandledExceptionModel, if one is registered, or <c>null</c>.</returns>
		private static IUnhandledExceptionModel GetActiveUnhandledExceptionModel()
		{
			foreach (IUnhandledExceptionModel ueModel in m_unhandledExceptionModels)
			{
				if (ueModel.IsRegistered)
				{
					return ueModel;
				} // end if(ueModel.IsRegistered)
			} // end foreach(ueModel, ...)

			return null;
		} // end of GetActiveUnhandledExceptionModel()

		/// <summary>
		/// Attempt to get the most appropriate application name, which is
		/// the entry assembly name, if found, without any path.
		/// </summary>
		private void GetDefaultApplicationName()
		{
			// attempt get application name from the app domain application name ...
			string name = null;

			// Sources are tried in this order: the setup application name, the process module file
			// name, the domain friendly name, then "Unknown". Every lookup swallows its
			// exceptions, so this part of the constructor does not throw.
			if (name == null || name.Length == 0)
			{
				try
				{
					name = DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationName;
				} // end try
				catch (Exception)
				{
				} // end catch
			} // end if(name == null || name.Length == 0)

			int length;

			if (name == null || name.Length == 0)
			{
				try
				{
					// attempt to get via Kernel32 ...
					StringBuilder filePath = new StringBuilder(General.MAX_PATH);

					// 260 is the buffer size in characters. The result is a full path, which is
					// reduced to the bare name below when it ends in .exe.
					length = DLL.GetModuleFileName(
						IntPtr.Zero,
						filePath,
						General.MAX_PATH);

					if (length > 0)
					{
						// Cuts the builder to the returned length.
						filePath.Length = length;
						name = filePath.ToString();
					} // end if(length > 0)
				} // end try
				catch (Exception)
				{
				} // end catch
			} // end if(name == null || name.Length == 0)

			if (name == null || name.Length == 0)
			{
				try
				{
					name = DotNETExtensions.System.AppDomain.CurrentDomain.FriendlyName;
				} // end try
				catch (Exception)
				{
				} // end catch
			} // end if(name == null || name.Length == 0)

			if (name == null || name.Length == 0)
			{
				name = UnknownApplicationName;
			} // end if(name == null || name.Length == 0)

			// clean up the name for writing into files ...
			string extension;
			extension = Path.GetExtension(name);

			// Only .exe and .dll names lose their directory and extension, e.g. "C:\Apps\Tool.exe"
			// becomes "Tool". Other names are passed through whole, and the setter turns
			// separators and ':' into '_'.
			if ((string.Compare(extension, ".EXE", StringComparison.InvariantCultureIgnoreCase) == 0) ||
				(string.Compare(extension, ".DLL", StringComparison.InvariantCultureIgnoreCase) == 0))
			{
				ApplicationName = Path.GetFileNameWithoutExtension(name);
			} // end if(name ends with .EXE or .DLL
			else
			{
				ApplicationName = name;
			} // end else
		} // end of GetDefaultApplicationName()

		private string GetDefaultDirectory(string baseDirectory)
		{
			string path;

			// The result is the base folder, then SubDirectoryDefaultErrorLogDirectory, then the
			// cleaned application name.
			path = Path.Combine(baseDirectory, SubDirectoryDefaultErrorLogDirectory);
			path = Path.Combine(path, RemoveInvalidFileCharacters(ApplicationName));

			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				} // end try
				catch (Exception)
				{
					// Returns null instead of throwing when the folder cannot be created.
					return null;
				} // end catch
			} // end if(Directory.Exists(dir))

			// must not be a read-only directory ...
			DirectoryInfo directoryInfo;

			directoryInfo = new DirectoryInfo(path);
			
			// Only the read-only attribute is tested, not access rights, which matches how
			// ErrorLogDirectory.IsWritable is decided.
			if ((directoryInfo.Attributes & FileAttributes.ReadOnly) != 0)
			{
				return null;
			} // end if(!directory.IsWritable)

			// found one ...
			return path;
		} // end of GetDefaultDirectory(string)

		/// <summary>
		/// Loads the default (backup) directories, where error logs are written to
		/// if no other directory is available.
		/// </summary>
		private void LoadDefaultDirectories()
		{
			try
			{
				// can we find a default value from app.config ...
				string errorLogDirectory = ConfigurationManager.AppSettings[AppSettingsErrorLogDirectory];

				if (!string.IsNullOrEmpty(errorLogDirectory))
				{
					// attempt to select this as the current directory, provided it exists ...
					if (!Directory.Exists(errorLogDirectory))
					{
						try
						{
							Directory.CreateDirectory(errorLogDirectory);
						} // end try
						catch (Exception)
						{
						} // end catch()
					} // end if(!Directory.Exists)

					// Checked again because the creation attempt above may have failed silently.
					if (Directory.Exists(errorLogDirectory))
					{
						// exists, test whether we can write to it ...
						DirectoryInfo directoryInfo;

						directoryInfo = new DirectoryInfo(errorLogDirectory);

						if ((directoryInfo.Attributes & FileAttributes.ReadOnly) == 0)
						{
							// select it ...
							IErrorLogDirectory backupELD;

							backupELD = m_directories.Create(errorLogDirectory);

							if (m_currentDirectory == null)
							{
								CurrentDirectory = backupELD;
							} // end if(null == m_currentDirectory)
						} // end if(it is writable)
					} // end if(Directory exists) - new, or already existing
				} // end if(!string.IsNullOrEmpty(errorLogDirectory))
			} // end try
			catch (Exception)
			{
			} // end catch()

			// The documents folder is used only while no current directory has been found.
			if (m_currentDirectory != null)
			{
				return;
			} // end if(m_currentDirectory != null)

			try
			{
				// try the user's documents directory and our sub directory ...
				string baseDirectory;

				baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

				if (!Directory.Exists(baseDirectory))
				{
					Directory.CreateDirectory(baseDirectory);
				} // end if(!Directory.Exists(baseDirectory))

				string directoryPath;
				directoryPath = GetDefaultDirectory(baseDirectory);

				// create the error log directory ...
				IErrorLogDirectory backupELD;
				// A null path from GetDefaultDirectory makes Create throw, which lands in the
				// catch below.
				backupELD = m_directories.Create(directoryPath);

				if (m_currentDirectory == null)
				{
					CurrentDirectory = backupELD;
				} // end if(null == m_currentDirectory)
			} // end try
			catch (Exception)
			{
				// try once more ...
				try
				{
					string baseDirectory;

					baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					baseDirectory = GetDefaultDirectory(baseDirectory);

					// create the error log directory ...
					IErrorLogDirectory backupELD;
					// The properties do not reload here, because the loaded flag is already set.
					backupELD = Directories.Create(baseDirectory);

					if (CurrentDirectory == null)
					{
						CurrentDirectory = backupELD;
					} // end if(null == CurrentDirectory)
				} // end try
				catch (Exception)
				{
					// ignore silently ...
				} // end catch
			} // end catch
		} // end of LoadDefaultDirectories()

		/// <summary>
		/// Loads the error log directory information from a registry directory.
		/// </summary>
		private void LoadDirectories(RegistryKey topKey, string keyName)
		{
			try
			{
				// The key is opened read-only. A missing key means nothing is stored.
				using (RegistryKey key = topKey.OpenSubKey(keyName, false))
				{
					if (key == null)
					{
						return;
					} // end if(key == null)

					string directoryPath;
					RegistryKey subKey;

					foreach (string subKeyName in key.GetSubKeyNames())
					{
						directoryPath = null;

						try
						{
							subKey = key.OpenSubKey(subKeyName);

							try
							{
								// The unnamed default value of each subkey holds one path. A value
								// that is not a string fails the cast, and that subkey is skipped.
								directoryPath = (string) subKey.GetValue(null);
							} // end try
							finally
							{
								if (subKey != null)
								{
									subKey.Dispose();
								} // end if(subKey != null)
							} // end finally
						} // end try
						catch (Exception)
						{
							// suppress and continue ...
						} // end catch

						if (directoryPath != null)
						{
							// Stored directories that no longer exist are dropped without notice,
							// so the next Save also removes them from the registry.
							if (!Directory.Exists(directoryPath))
							{
								continue;
							} // end if(!Directory.Exists(directoryPath))

							// Create returns the existing entry for a path already listed, so the
							// same path from both hives yields one entry.
							Directories.Create(directoryPath);
						} // end if(directoryPath != null)
					} // end foreach(subkey...)


					string errorLogDirectory = null;

					try
					{
						errorLogDirectory = (string) key.GetValue(RegistryKeyCurrentDirectoryValueName);
					} // end try
					catch (Exception)
					{
						// suppress and continue ...
					} // end catch(Exception)

					if (errorLogDirectory != null)
					{
						IErrorLogDirectory eld;

						// The stored current directory is looked up in the list rather than
						// constructed. It is honoured only if it was also listed and still exists.
						eld = Directories[errorLogDirectory];

						if (eld != null)
						{
							// A non-writable stored choice is ignored, leaving any earlier choice
							// in place.
							if (eld.IsWritable)
							{
								CurrentDirectory = eld;
							} // end if(eld.IsWritable)
						} // end if(eld != null)
					} // end if(errorLogDirectory != null)

				} // end using (RegistryKey key...)
			} // end try
			catch (Exception)
			{
				// suppress and continue ...
			} // end catch
		} // end of LoadDirectories()

		/// <summary>
		/// Saves the error log directory information to a registry directory.
		/// </summary>
		private void SaveDirectories(RegistryKey topKey, string keyName)
		{
			try
			{
				bool different = false;
				using (RegistryKey key = topKey.OpenSubKey(keyName))
				{
					// Only records whether the key exists. The key is disposed before the tree is
					// deleted.
					different = (key != null);
				} // end if

				// delete previous viersion if exists ...
				if (different)
				{
					// The whole tree is removed and rewritten, so dropped directories disappear
					// and numbering starts again.
					topKey.DeleteSubKeyTree(keyName);
				} // end if(different)

				using (RegistryKey key = topKey.CreateSubKey(keyName))
				{
					string subKeyName;

					int count = 1;
					foreach (IErrorLogDirectory directory in Directories)
					{
						// Subkeys are written as "Directory1", "Directory2", and so on in list
						// order. Loading enumerates all subkeys and does not depend on these
						// names.
						subKeyName = RegistrySubKeyErrorLogDirectoryPrefix + (count++).ToString();

						try
						{
							using (RegistryKey subKey = key.CreateSubKey(subKeyName))
							{
								subKey.SetValue(null, directory.Path);
							} // end using
						} // end try
						catch (Exception)
						{
							// suppress and continue ...
						} // end catch
					} // end foreach

					if (CurrentDirectory != null)
					{
						key.SetValue(RegistryKeyCurrentDirectoryValueName, CurrentDirectory.Path);
					} // end if
					else
					{
						// Passing false means a missing value does not raise an error.
						key.DeleteValue(RegistryKeyCurrentDirectoryValueName, false);
					} // end else
				} // end using (RegistryKey key...)
			} // end try
			catch (Exception)
			{
				// suppress and continue ...
			} // end catch
		} // end of SaveDirectories()

		/// <summary>
		/// Defines the format used by <see cref="FormatDateTime"/>.
		/// </summary>
		private const string DateTimeFormatString = "dd-MM-yyyy HH:mm:ss.fff";

		/// <summary>
		/// Stores whether or not the directories have been loaded.
		/// </summary>
		private bool m_isLoaded;

		/// <summary>
		/// Stores the <see cref="ApplicationName"/>.
		/// </summary>
		private string m_applicationName;

		/// <summary>
		/// Stores the <see cref="CurrentDirectory"/>.
		/// </summary>
		private IErrorLogDirectory m_currentDirectory;

		/// <summary>
		/// Stores the <see cref="Directories"/>.
		/// </summary>
		private IErrorLogDirectoryCollection m_directories;

		/// <summary>
		/// Stores the <see cref="FileExtensions"/>.
		/// </summary>
		private IErrorLogExtensionCollection m_fileExtensions;

		/// <summary>
		/// Static fields are initialised in text order, so this runs before the model list exists.
		/// The constructor does not touch that list.
		/// </summary>
		private static ErrorHandlingManager m_manager = new ErrorHandlingManager();
		private static IList<IUnhandledExceptionModel> m_unhandledExceptionModels = new List<IUnhandledExceptionModel>();
	} // end of class ErrorHandlingManager
} // end of namespace PRIROLOR.Platform.Utility
