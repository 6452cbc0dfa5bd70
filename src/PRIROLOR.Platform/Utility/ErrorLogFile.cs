using System;
using System.IO;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Represents a single file as part of an overall log.
	/// </summary>
	/// <remarks>
	/// This class cannot be inherited by third parties.
	/// </remarks>
	/// <exclude/>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	internal class ErrorLogFile : IErrorLogFile
	{
		private bool m_exists;
		private IErrorLog m_log;
		private bool m_isPrimary;
		private bool m_isTextual;
		private byte[] m_bytes;
		private string m_name;
		private string m_extension;
		private string m_fullName;
		private string m_text;
		private ErrorLogFileType m_type;

		#region Public
		#region Interface
		#region IErrorLogFile
		/// <summary>
		/// Gets or sets the content that represents the data backing up the the <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>A binary content as an array of <see cref="byte"/> values.</value>
		/// <exception cref="InvalidOperationException">The <see cref="IErrorLogFile"/>'s content is textual - call <see cref="Text"/> instead.</exception>
		public virtual byte[] Binary
		{
			get
			{
				// Cached like Text. Unlike the setter, the getter does not check IsTextual;
				// whether binary content is available is left to the log.
				if (m_bytes == null)
					m_bytes = this.Log.ReadFileContentBinary(this);

				return m_bytes;
			}
			set
			{
				if (this.IsTextual)
					throw ErrorUtility.InvalidOperation("{0} - Cannot set the binary content - the error log file is textual",
						"ErrorLogFile.Binary (set)");

				// Byte arrays compare by reference, so assigning a different array with the same
				// bytes still writes and raises the event.
				if (m_bytes == value)
					return;

				m_bytes = value;

				this.Log.WriteFileContentBinary(this, m_bytes);
				this.OnPropertyChanged("Binary");
			}
		}

		/// <summary>
		/// Gets the file extension of the error log file name.
		/// </summary>
		/// <value>A <see cref="String"/> value, never a null reference but possibly an
		/// empty <see cref="String"/> value.</value>
		public virtual string Extension
		{
			get { return m_extension; }
		}

		/// <summary>
		/// Gets the file name of the error log file.
		/// </summary>
		/// <value>A <see cref="String"/> value, never a null reference.</value>
		public virtual string FullName
		{
			get { return m_fullName; }
		}

		/// <summary>
		/// Gets or sets whether the error log file is the primary file for the
		/// hosting <see cref="IErrorLog"/>.
		/// </summary>
		/// <value>
		/// True if the error log file is the primary file for the <see cref="IErrorLog"/>; otherwise,
		/// false, to indicate that the error log file is providing additional context data
		/// for a primary error log file in the same <see cref="IErrorLog"/>).
		/// </value>
		public virtual bool IsPrimary
		{
			get { return m_isPrimary; }

			internal set
			{
				// The event is raised only on an actual change.
				if (m_isPrimary == value)
					return;

				m_isPrimary = value;
				OnPropertyChanged("IsPrimary");
			}
		}

		/// <summary>
		/// Gets whether the content of the <see cref="IErrorLogFile"/> is textual or binary - see
		/// also: <seealso cref="Binary"/>, <seealso cref="Text"/>.
		/// </summary>
		/// <value>
		/// True if the content is textual - see also <seealso cref="ErrorLogFileType.Text"/>;
		/// otherwise, false, to indicate that the content is binary - see also: <seealso cref="ErrorLogFileType.Binary"/>.
		/// </value>
		public virtual bool IsTextual
		{
			get { return m_isTextual; }
		}

		/// <summary>
		/// Gets the hosting <see cref="IErrorLog"/> for the <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>The <see cref="IErrorLog"/> that the <see cref="IErrorLogFile"/> belongs to, never null.</value>
		public virtual IErrorLog Log
		{
			get { return m_log; }
		}

		/// <summary>
		/// Gets the <see cref="IErrorLogFile"/>'s logical name.
		/// </summary>
		/// <value>A <see cref="String"/> value, never a null reference but possibly an
		/// empty <see cref="String"/> value.</value>
		/// <remarks>
		/// <para>
		/// The error log name is the logical name of the error log file - the name
		/// following the first name separator, but before the file extension if applicable.
		/// </para>
		/// <para>
		/// For example, if the <see cref="FullName">full name</see> is "test 1.log", then:<br/>
		/// &nbsp;&nbsp;&nbsp;&nbsp;The name is "1"<br/>
		/// &nbsp;&nbsp;&nbsp;&nbsp;The extension is "log"
		/// </para>
		/// </remarks>
		public virtual string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Gets or sets the content that represents the data backing up the the <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>Textual content.</value>
		/// <exception cref="InvalidOperationException">The <see cref="IErrorLogFile"/>'s content is binary - call <see cref="Binary"/> instead.</exception>
		public virtual string Text
		{
			get
			{
				// Loaded from the log on first read and cached, so later changes to the file on
				// disk are not seen. A null result from the log leads to another read on the next
				// get.
				if (m_text == null)
					m_text = this.Log.ReadFileContentText(this);

				return m_text;
			}
			set
			{
				if (!this.IsTextual)
					throw ErrorUtility.InvalidOperation("{0} - Cannot set the textual content - the error log file is binary",
						"ErrorLogFile.Text (set)");

				// Strings compare by value, so assigning identical text skips both the write and
				// the event.
				if (m_text == value)
					return;

				// The cache is updated before the write. If the write throws, the cached text
				// already holds the new value while the file on disk does not.
				m_text = value;

				this.Log.WriteFileContentText(this, m_text);
				this.OnPropertyChanged("Text");
			}
		}

		/// <summary>
		/// Gets the type of the <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>An <see cref="ErrorLogFileType"/> enumeration value representing
		/// the content type of the <see cref="IErrorLogFile"/>.</value>
		public virtual ErrorLogFileType Type
		{
			get { return m_type; }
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
		#region ErrorLogFile(IErrorLog,string,string,ErrorLogFileType,bool)
		/// <summary>
		/// Initializes a physical error log file instance.
		/// </summary>
		/// <param name="log">The parent <see cref="IErrorLog"/> that the <see cref="ErrorLogFile"/> belongs to.</param>
		/// <param name="name">The <see cref="IErrorLogFile"/> name.</param>
		/// <param name="extension">The <see cref="IErrorLogFile"/> extension.</param>
		/// <param name="type">The <see cref="IErrorLogFile"/> <see cref="ErrorLogFileType"/>.</param>
		/// <param name="exists">Whether the <see cref="IErrorLogFile"/> exists.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="log"/> is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> is not one of the value <see cref="ErrorLogFileType"/> enumeration values.</exception>
		public ErrorLogFile(IErrorLog log, string name, string extension,
			ErrorLogFileType type, bool exists)
		{
			if (null == log)
				throw ErrorUtility.NullArgument("log",
					"ErrorLogFile(IErrorLog, string, string, bool) constructor");

			if (null == name)
				throw ErrorUtility.NullArgument("path",
					"ErrorLogFile(IErrorLog, string, string, bool) constructor");

			// Only these four values are accepted; any other, including integers cast to the enum,
			// is rejected.
			if (type != ErrorLogFileType.Text && type != ErrorLogFileType.Trace
				&& type != ErrorLogFileType.Content && type != ErrorLogFileType.Binary)
				throw ErrorUtility.ArgumentRange("type",
					"{0} - the 'type' is not a known ErrorLogFileType enumeration value (specified value is: '{1}')",
					"ErrorLogFile(IErrorLog, string, string, bool) constructor", type);

			if (null == extension)
				extension = String.Empty;

			m_log = log;
			m_exists = exists;

			// Name and extension are trimmed, so surrounding spaces never reach the full name.
			m_name = name.Trim();
			m_extension = extension.Trim();
			m_type = type;


			ConstructFullName();
			// Binary is the only accepted type with non-textual content; Text, Trace and Content
			// are textual.
			DetermineTextual();
		}

		/// <summary>
		/// Initializes a physical error log file instance.
		/// </summary>
		/// <param name="log">The parent <see cref="IErrorLog"/> that the <see cref="ErrorLogFile"/> belongs to.</param>
		/// <param name="fullName">The <see cref="IErrorLogFile"/> full name -- this is the entire name of the file,
		/// starting with the error log's <see cref="IErrorLog.BaseName">base name</see>.</param>
		/// <param name="type">The <see cref="IErrorLogFile"/> <see cref="ErrorLogFileType"/>.</param>
		/// <param name="exists">Whether the <see cref="IErrorLogFile"/> exists.</param>
		/// <exception cref="ArgumentNullException"><paramref name="fullName"/> -or- <paramref name="log"/> is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException">The error log's base name is not a prefix of <paramref name="fullName"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> is not one of the value <see cref="ErrorLogFileType"/> enumeration values.</exception>
		public ErrorLogFile(IErrorLog log, string fullName,
			ErrorLogFileType type, bool exists)
		{
			if (null == log)
				throw ErrorUtility.NullArgument("log",
					"ErrorLogFile(IErrorLog, string, bool) constructor");

			if (null == fullName || fullName.Length == 0)
				throw ErrorUtility.NullArgument("fullName",
					"ErrorLogFile(IErrorLog, string, bool) constructor");

			// The base name must start the full name; the remainder is split into name and
			// extension below.
			if (fullName.IndexOf(log.BaseName) != 0)
				throw ErrorUtility.Argument("fullName",
					"{0} - the log BaseName='{1}' is not a prefix of the fullName='{2}' argument",
					"ErrorLogFile(IErrorLog, string, bool) constructor",
					log.BaseName, fullName);

			if (type != ErrorLogFileType.Text && type != ErrorLogFileType.Trace
				&& type != ErrorLogFileType.Content && type != ErrorLogFileType.Binary)
				throw ErrorUtility.ArgumentRange("type",
					"{0} - the 'type' is not a known ErrorLogFileType enumeration value (specified value is: '{1}')",
					"ErrorLogFile(IErrorLog, string, bool) constructor", type);

			m_log = log;
			m_exists = exists;

			//extract just the file name
			m_name = fullName.Substring(log.BaseName.Length).Trim();
			// With BaseName "app", fullName "app 1.log" leaves "1.log" once the prefix is cut and
			// trimmed, giving extension "log" and name "1". "app.log" gives extension "log" and an
			// empty name, and "app 1.tar.gz" gives extension "gz" and name "1.tar".
			m_extension = Path.GetExtension(m_name).TrimStart('.');
			m_name = Path.GetFileNameWithoutExtension(m_name);
			m_type = type;


			// The full name is rebuilt rather than kept, so it can differ from the argument: "app
			// 1.log" becomes "app 1.log".
			ConstructFullName();
			DetermineTextual();
		}
		#endregion
		#endregion
		#endregion

		#region Private
		/// <summary>
		/// Constructs the full name of the error log file.
		/// </summary>
		private void ConstructFullName()
		{
			//calculate the full name
			m_fullName = m_log.BaseName;

			// A single space separates base name and name, and a dot precedes the extension; each
			// part is left out when empty. With BaseName "app", name "1" and extension "log" give
			// "app 1.log", and an empty name with "txt" gives "app.txt". This reads
			// m_log.BaseName, so the log must already have its base name when a file is
			// constructed.
			if (m_name.Length > 0)
				m_fullName += " " + m_name;

			if (m_extension.Length > 0)
				m_fullName += '.' + m_extension;
		}

		/// <summary>
		/// Determines whether the <see cref="IErrorLogFile"/> is textual.
		/// </summary>
		private void DetermineTextual()
		{
			//determine whether this is a textual or binary error log file using the
			//file type
			m_isTextual = m_type == ErrorLogFileType.Text
				|| m_type == ErrorLogFileType.Trace
				|| m_type == ErrorLogFileType.Content;
		}
		#endregion
	}
}
