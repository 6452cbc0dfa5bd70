using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.IO;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides a collection of <see cref="IErrorLog"/> references.
	/// </summary>
	[ComVisible(false)]
	class ErrorLogCollection : CollectionEvents<IErrorLog>, IErrorLogCollection
	{
		/// <summary>
		/// Gets the directory holding the error logs.
		/// </summary>
		/// <value>The <see cref="IErrorLogDirectory"/> reference holding the error
		/// logs.</value>
		public virtual IErrorLogDirectory Directory
		{
			get
			{
				return m_directory;
			} // end of get
		} // end of Directory

		/// <summary>
		/// Gets the error log given its base name.
		/// </summary>
		/// <param name="baseName">The name of the requested error log, without the
		/// extension (the <see cref="IErrorLog.BaseName"/> property is compared).</param>
		/// <returns>An <see cref="IErrorLog"/> reference, or <c>null</c>, if it is not contained
		/// in the collection.</returns>
		public virtual IErrorLog this[string baseName]
		{
			get
			{
				// An empty base name throws here rather than returning null.
				if ((baseName == null) || (baseName.Length == 0))
				{
					throw ErrorUtility.NullBlankString("baseName", "ErrorLogCollection.this[string]");
				} // end if((baseName == null) || (baseName.Length == 0))

				foreach (IErrorLog errorLog in this)
				{
					if (string.Compare(errorLog.BaseName, baseName, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return errorLog;
					} // end if(first...)
				} // end foreach(IErrorLog errorLog...)

				return null;
			} // end of get
		} // end of this[string]

		/// <summary>
		/// Creates a new error log with a given file name.
		/// </summary>
		/// <param name="name">The name of the new error log, which should have a text FileErrorLogTextExtension
		/// extension.</param>
		/// <returns>An initialised <see cref="IErrorLog"/> reference, or <c>null</c>, if the
		/// name does not have a valid extension (see the value of the <see cref="ErrorLogType"/>
		/// parameter).</returns>
		/// <exception cref="ArgumentNullException">If the <paramref name="name"/> is missing.</exception>
		/// <exception cref="ArgumentException">If the <paramref name="name"/> is invalid in terms
		/// of the collection, for example, it already exists, or is a zip error log name.</exception>
		public virtual IErrorLog Create(string name)
		{
			if ((name == null) || (name.Length == 0))
			{
				throw ErrorUtility.NullBlankString("name", "ErrorLogCollection.Create(string)");
			} // end if

			// GetBaseName returns empty for a name without a log extension. Such names are
			// answered with a null return before the indexer is consulted.
			string baseName = ErrorHandlingManager.GetBaseName(name);
			if (string.IsNullOrEmpty(baseName))
			{
				return null;
			} // end if(string.IsNullOrEmpty(baseName))

			// Base names are compared ignoring case, so a text log and a zip log with the same
			// base name cannot both be held.
			if (this[baseName] != null)
			{
				throw ErrorUtility.Argument("name", "{0} - The specified name='{1}' has already been used", "ErrorLogCollection.Create(string)", name);
			} // end if(this[baseName] != null)

			string fileName;
			// Relative names resolve against the directory. A rooted name, such as the full paths
			// passed by GetLogs, is kept as it is, because Path.Combine returns a rooted second
			// argument unchanged.
			fileName = Path.GetFullPath(Path.Combine(Directory.Path, name));

			ErrorLogType errorLogType = ErrorHandlingManager.GetErrorLogType(name);
			IErrorLog errorLog = null;

			switch (errorLogType)
			{
				case ErrorLogType.Text:
					// The third argument records whether the file already exists on disk.
					errorLog = new ErrorLogText(Directory, name, File.Exists(fileName));
					break;
				case ErrorLogType.Zip:
					// Zip names always throw here and are never added.
					throw ErrorUtility.Argument("name", "{0} - Cannot only create a zip error log on Windows NT, 2000, XP, Vista", "ErrorLogCollection.Create(string)");
				default:
					// do nothing ...
					break;
			} // end switch

			if (errorLog != null)
			{
				Add(errorLog);
			} // end if(errorLog != null)

			return errorLog;
		} // end of Create(string)

		public virtual void Save()
		{
			// do nothing ...
		} // end of Save()

		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="directory">The <see cref="IErrorLogDirectory"/> holding the <see cref="IErrorLog"/>s.</param>
		/// <exception cref="ArgumentNullException">If the <paramref name="directory"/> is
		/// <c>null</c>.</exception>
		public ErrorLogCollection(IErrorLogDirectory directory)
			: base()
		{
			if (directory == null)
			{
				throw ErrorUtility.NullArgument("directory", "ErrorLogCollection(IErrorLogDirectory) constructor");
			} // end if(directory == null)

			// The directory is fixed for the life of the collection.
			m_directory = directory;
		} // end of constructor

		/// <summary>
		/// Stores a reference to the <see cref="Directory"/>.
		/// </summary>
		private IErrorLogDirectory m_directory;
	} // end of class ErrorLogCollection
} // end of namespace PRIROLOR.Platform.Utility
