using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Represents the operating system <see cref="ErrorLogType.Text"/> error log.
	/// </summary>
	/// <remarks>
	/// This class cannot be inherited by third parties.
	/// </remarks>
	/// <exclude/>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	internal class ErrorLogText : IErrorLog
	{
		private bool m_exists;
		private IErrorLogDirectory m_directory;
		private IErrorLogFileCollection m_files;
		private string m_baseName;
		private ErrorLogType m_type;
		private DateTime m_created = DateTime.MinValue;

		#region Public
		#region Interface
		#region IErrorLog
		/// <summary>
		/// Gets the log's base name - the base name of the error log is everything up until but
		/// not including the first file name separator.
		/// </summary>
		/// <value>A <see cref="String"/> value, never null.</value>
		public virtual string BaseName
		{
			get { return m_baseName; }
		}

		/// <summary>
		/// Gets the log's creation time - the creation time of the primary file of the log.
		/// </summary>
		/// <value>
		/// A <see cref="DateTime"/> value that specifies when the primary file of the log was created -- if
		/// that cannot be determined, then the returned value is <see cref="DateTime.MinValue"/>.
		/// </value>
		public virtual DateTime Created
		{
			get
			{
				// MinValue stands for "not yet known". The lookup repeats on each get until the
				// primary file exists on disk. After that, the first creation time found is kept,
				// even if the file is later replaced.
				if (m_created == DateTime.MinValue)
				{
					IErrorLogFile primary = this.Files.Primary;

					if (null != primary)
					{
						string localPath = Path.Combine(this.Directory.Path, primary.FullName);

						if (File.Exists(localPath))
							m_created = new FileInfo(localPath).CreationTime;
					}
				}

				return m_created;
			}
		}

		/// <summary>
		/// Gets the log's <see cref="IErrorLogDirectory"/> - the directory that the <see cref="IErrorLog"/>
		/// is in.
		/// </summary>
		/// <value>The <see cref="IErrorLogDirectory"/> that this <see cref="IErrorLog"/> belongs to.</value>
		public virtual IErrorLogDirectory Directory
		{
			get { return m_directory; }
		}

		/// <summary>
		/// Gets the log's <see cref="IErrorLogFileCollection"/> - the files that are part of the <see cref="IErrorLog"/>
		/// </summary>
		/// <value>
		/// The log's <see cref="IErrorLogFileCollection"/>, never null.
		/// </value>
		public virtual IErrorLogFileCollection Files
		{
			get { return m_files; }
		}

		/// <summary>
		/// Gets the <see cref="ErrorLogType"/> of the <see cref="IErrorLog"/>.
		/// </summary>
		/// <value>The <see cref="ErrorLogType.Text"/> enumeration value.</value>
		public virtual ErrorLogType Type
		{
			get { return m_type; }
		}

		///<summary>Deletes the error log - deletes the primary file of the error log, if it exists,
		/// and removes the error log from the <see cref="IErrorLogDirectory"/> that contains it.</summary>
		public virtual void Delete()
		{
			try
			{
				IErrorLogFile primary = this.Files.Primary;
				if (null == primary)
					return;

				string localPath = Path.Combine(this.Directory.Path, primary.FullName);

				if (!File.Exists(localPath))
					return;

				// Only the primary file is removed from disk; any other files in Files are left in
				// place.
				File.Delete(localPath);
			}
			finally
			{
				// Runs even when there is no primary file, when the file is already gone, or when
				// File.Delete throws. The log therefore always leaves its directory's Logs, and an
				// exception from the delete still propagates after the removal.
				this.Directory.Logs.Remove(this);
			}
		}

		/// <summary>
		/// Reads the content of an <see cref="IErrorLogFile"/> as an array of bytes.
		/// </summary>
		/// <param name="file">The <see cref="IErrorLogFile"/> of which binary content
		/// will be retrieved.</param>
		/// <returns>Never returns.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is a null 
		/// reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException"><paramref name="file"/> does not belong to this
		/// error log.</exception>
		/// <exception cref="NotSupportedException">The error log only has a textual content.</exception>
		public virtual byte[] ReadFileContentBinary(IErrorLogFile file)
		{
			if (null == file)
				throw ErrorUtility.NullArgument("file",
					"ErrorLog.ReadFileContentBinary(IErrorLogFile)");

			// Ownership is by reference: a file belonging to another log instance is rejected even
			// if that log has the same base name.
			if (!Object.ReferenceEquals(file.Log, this))
				throw ErrorUtility.Argument("file",
					"{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'",
					"ErrorLog.ReadFileContentBinary(IErrorLogFile)",
					file.FullName, this.BaseName);

			// Every argument check runs first, so callers see null or ownership errors before the
			// unconditional NotSupportedException. A text log never yields binary content.
			throw new NotSupportedException(String.Format(
				System.Globalization.CultureInfo.InvariantCulture,
				"{0} - cannot read binary content", "ErrorLog.ReadFileContentBinary(IErrorLogFile)"));
		}

		/// <summary>
		/// Reads all text from the specified file.
		/// </summary>
		/// <param name="file">The <see cref="IErrorLogFile"/> of which textual content
		/// will be retrieved.</param>
		/// <returns>All text from the specified file, or an empty <see cref="String"/> if the file does not exist.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is a null 
		/// reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException"><paramref name="file"/> does not belong to this
		/// error log.</exception>
		public virtual string ReadFileContentText(IErrorLogFile file)
		{
			if (null == file)
				throw ErrorUtility.NullArgument("file",
					"ErrorLog.ReadFileContentText(IErrorLogFile)");

			if (!Object.ReferenceEquals(file.Log, this))
				throw ErrorUtility.Argument("file",
					"{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'",
					"ErrorLog.ReadFileContentText(IErrorLogFile)",
					file.FullName, this.BaseName);

			string localPath = Path.Combine(this.Directory.Path, file.FullName);

			// A missing file reads as an empty string rather than throwing, so a file that has
			// never been written still has readable Text.
			if (File.Exists(localPath))
			{
				// StreamReader detects a byte order mark, so the UTF-8 preamble written by
				// WriteFileContentText is not returned as part of the text.
				using (StreamReader reader = new StreamReader(localPath))
				{
					return reader.ReadToEnd();
				}
			}
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Writes binary content to an <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <param name="file">The <see cref="IErrorLogFile"/> that will have its content overwritten by
		/// with the specified content.</param>
		/// <param name="content">The binary content to write to the specified <see cref="IErrorLogFile"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is a null reference (Nothing in Visual Basic)
		/// -or- <paramref name="content"/> is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException"><paramref name="file"/> does not belong to this
		/// error log.</exception>
		/// <exception cref="NotSupportedException">The error log only has a textual content.</exception>
		public virtual void WriteFileContentBinary(IErrorLogFile file, byte[] content)
		{
			if (null == file)
				throw ErrorUtility.NullArgument("file",
					"ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])");

			if (!Object.ReferenceEquals(file.Log, this))
				throw ErrorUtility.Argument("file",
					"{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'",
					"ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])",
					file.FullName, this.BaseName);

			if (null == content)
				throw ErrorUtility.NullArgument("content",
					"ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])");

			// Checks run in the same order as in the other content methods, so a null content
			// argument is reported before the unsupported operation.
			throw new NotSupportedException(String.Format(
				System.Globalization.CultureInfo.InvariantCulture,
				"{0} - cannot write binary content", "ErrorLog.WriteFileContentBinary(IErrorLogFile, byte[])"));
		}

		/// <summary>
		/// Writes a textual content to an <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <param name="file">The <see cref="IErrorLogFile"/> that will have its content overwritten by
		/// with the specified content.</param>
		/// <param name="content">The string content to write to the specified <see cref="IErrorLogFile"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="file"/> is a null reference (Nothing in Visual Basic).
		/// -or- <paramref name="content"/> is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException"><paramref name="file"/> does not belong to this
		/// error log.</exception>
		public virtual void WriteFileContentText(IErrorLogFile file, string content)
		{
			if (null == file)
				throw ErrorUtility.NullArgument("file",
					"ErrorLog.WriteFileContentText(IErrorLogFile, string)");

			if (!Object.ReferenceEquals(file.Log, this))
				throw ErrorUtility.Argument("file",
					"{0} - the specified 'file':'{1}' does not belong to the current error log: '{2}'",
					"ErrorLog.WriteFileContentText(IErrorLogFile, string)",
					file.FullName, this.BaseName);

			if (null == content)
				throw ErrorUtility.NullArgument("content",
					"ErrorLog.WriteFileContentText(IErrorLogFile, string)");

			string localPath = Path.Combine(this.Directory.Path, file.FullName);

			// append is false, so the file is created or fully overwritten, and UTF8Encoding.UTF8
			// writes a byte order mark at the start. The directory must already exist, or the
			// constructor throws DirectoryNotFoundException.
			using (StreamWriter writer = new StreamWriter(localPath, false, UTF8Encoding.UTF8))
			{
				writer.Write(content);
			}
		}
		#endregion
		#region INotifyPropertyChanged
		/// <summary>
		/// Indicates when a property of the object has changed its value.
		/// </summary>
		/// <remarks>
		/// This event is raised whenever any of the properties of this instance are modified.
		/// </remarks>
		public virtual event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="PropertyChanged">PropertyChanged event</see> with the specified property name.
		/// </summary>
		/// <param name="name">The property name.</param>
		/// <remarks>
		/// <para>
		/// This method implements the code required to invoke the 
		/// <see cref="PropertyChanged">PropertyChanged event</see>.
		/// </para>
		/// <para>
		/// The derived classes should call this method in order to implement the necessary property 
		/// notification mechanism.
		/// </para>
		/// </remarks>
		protected virtual void OnPropertyChanged(string name)
		{
			if (null != this.PropertyChanged)
				this.PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(name));
		}
		#endregion
		#region Constructor(IErrorLogDirectory,String,bool)
		/// <summary>
		/// Initializes an <see cref="ErrorLogText"/> instance.
		/// </summary>
		/// <param name="directory">The <see cref="IErrorLogDirectory"/> the <see cref="ErrorLogText"/> is in.</param>
		/// <param name="baseName">The <see cref="ErrorLogText"/>'s BaseName.</param>
		/// <param name="exists">Whether the hosted error log record exists.</param>
		/// <exception cref="ArgumentNullException"><paramref name="directory"/> is a null 
		/// reference (Nothing in Visual Basic) -or- <paramref name="baseName"/> is a null
		/// reference (Nothing in Visual Basic)</exception>
		/// <exception cref="ArgumentException"><paramref name="baseName"/>
		/// is an empty <see cref="String"/>.</exception>
		public ErrorLogText(IErrorLogDirectory directory, string baseName, bool exists)
		{
			if (null == directory)
				throw ErrorUtility.NullArgument("directory",
					"ErrorLog(IErrorLogDirectory, string, bool) constructor");


			if (null == baseName || baseName.Length == 0)
				throw ErrorUtility.NullBlankString("baseName",
					"ErrorLog(IErrorLogDirectory, string, bool) constructor");

			// A name that ErrorHandlingManager classifies as any log type other than None is
			// reduced to what GetBaseName returns. BaseName, and every file full name built from
			// it, then holds the reduced form.
			if (ErrorHandlingManager.GetErrorLogType(baseName) != ErrorLogType.None)
				baseName = ErrorHandlingManager.GetBaseName(baseName);

			m_directory = directory;
			m_files = new ErrorLogFileCollection(this);
			m_exists = exists;

			// BaseName must be set before the primary file is created below, because the file
			// builds its full name from the log's BaseName when it is constructed. With an empty
			// name and the extension "BKErrorLog.txt", a base name of "app" gives the primary file
			// the full name "app.BKErrorLog.txt".
			m_baseName = baseName;
			m_type = global::PRIROLOR.Platform.Utility.ErrorLogType.Text;

			//create the primary text log
			m_files.Create(String.Empty, "BKErrorLog.txt", ErrorLogFileType.Text, true);
		}
		#endregion
		#endregion
		#endregion
	}
}
