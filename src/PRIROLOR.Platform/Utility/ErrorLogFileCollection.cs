using System;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A collection of <see cref="IErrorLog"/>'s <see cref="IErrorLogFile"/> instances.
	/// </summary>
	/// <remarks>
	/// This class cannot be inherited by third parties.
	/// </remarks>
	/// <exclude/>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	internal class ErrorLogFileCollection : global::System.Collections.ObjectModel.CollectionEvents<IErrorLogFile>, IErrorLogFileCollection
	{
		private IErrorLog m_log;

		#region Public
		#region Interface
		#region IErrorLogFileCollcetion
		/// <summary>
		/// Gets the <see cref="IErrorLogFileCollection"/>'s <see cref="ErrorLogFileType.Content"/> <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>
		/// The first <see cref="ErrorLogFileType.Content"/> <see cref="IErrorLogFile"/> belonging to the collection, or, <b>null</b>
		/// if no such file exists for the <see cref="IErrorLog"/>.
		/// </value>
		public virtual IErrorLogFile Content
		{
			get
			{
				foreach (IErrorLogFile file in this)
				{
					// Returns the first Content file in collection order; later ones are reachable
					// only by enumeration or by name.
					if (file.Type == ErrorLogFileType.Content)
						return file;
				}

				//no match found
				return null;
			}
		}

		/// <summary>
		/// Gets the <see cref="IErrorLog"/>.
		/// </summary>
		/// <value>The <see cref="IErrorLog"/> that the current <see cref="IErrorLogFileCollection"/> belongs to.</value>
		public virtual IErrorLog Log
		{
			get { return m_log; }
		}

		/// <summary>
		/// Gets the <see cref="IErrorLogFileCollection"/>'s primary <see cref="IErrorLogFile"/>.
		/// </summary>
		/// <value>The <see cref="IErrorLogFile"/> that is the primary error log file,
		/// or, null if no primary file has been registered.</value>
		/// <remarks>
		/// An <see cref="IErrorLog"/> can only have one primary <see cref="IErrorLogFile"/>;
		/// any other files provide additional context data for the primary file.
		/// </remarks>
		public virtual IErrorLogFile Primary
		{
			get
			{
				foreach (IErrorLogFile file in this)
				{
					// Create allows at most one primary file, so the first match is the only one.
					// A null result means none was registered.
					if (file.IsPrimary)
						return file;
				}

				//no match found
				return null;
			}
		}

		/// <summary>
		/// Gets the <see cref="IErrorLogFile"/> that was registered with the specified name.
		/// </summary>
		/// <param name="name">The name of the file to return.</param>
		/// <returns>An <see cref="IErrorLogFile"/> that has the specified <paramref name="name"/>,
		/// or <b>null</b> if no such <see cref="IErrorLogFile"/> has been found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference
		/// (Nothing in Visual Basic).</exception>
		/// <seealso cref="Create(string, string, ErrorLogFileType, bool)"/>
		public virtual IErrorLogFile this[string name]
		{
			get
			{
				if (name == null)
					throw ErrorUtility.NullArgument("name",
						"ErrorLogFileCollection.this[string]");

				foreach (IErrorLogFile file in this)
				{
					// Lookup is by logical Name, not FullName, and ignores case. Files that differ
					// only in extension or in the case of their name therefore cannot coexist. The
					// primary file of ErrorLogText has an empty name, so Create with an empty name
					// on that log is rejected.
					if (String.Compare(file.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
						return file;
				}

				//no match
				return null;
			}
		}

		/// <summary>
		/// Creates and registers an <see cref="IErrorLogFile"/> with the specified arguments.
		/// </summary>
		/// <param name="name">The name of the <see cref="ErrorLogFile"/>: the logical name
		/// of the file.</param>
		/// <param name="extension">The extension of the <see cref="ErrorLogFile"/>.</param>
		/// <param name="type">The <see cref="ErrorLogFileType"/> of the <see cref="ErrorLogFile"/>.</param>
		/// <param name="isPrimary">If true, the newly created <see cref="ErrorLogFile"/> is the primary file
		/// of the current <see cref="IErrorLog"/>.</param>
		/// <returns>A newly created <see cref="IErrorLogFile"/> with the specified arguments.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference
		/// (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException">a file with the specified <paramref name="name"/> has already been registered -or-
		/// <paramref name="isPrimary"/> is true and a primary <see cref="ErrorLogFile"/> has already been registered.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> is not one of the known <see cref="ErrorLogFileType"/> values.</exception>
		public virtual IErrorLogFile Create(string name, string extension,
			ErrorLogFileType type, bool isPrimary)
		{
			if (null == name)
				throw ErrorUtility.NullArgument("name",
					"ErrorLogFileCollection.Create(string, string, ErrorLogFileType, bool)");

			// All checks run before construction, so a rejected call leaves the collection
			// unchanged.
			if (null != this[name])
				throw ErrorUtility.Argument("name",
					"{0} - The specified name='{1}' has already been used",
					"ErrorLogFileCollection.Create(string, string, ErrorLogFileType, bool)",
					name);

			if (null == extension)
				extension = String.Empty;

			if (isPrimary)
			{
				foreach (IErrorLogFile file in this)
				{
					if (file.IsPrimary)
						throw ErrorUtility.Argument("isPrimary",
							"{0} - another error log file: '{1}' has already been registered as the 'primary' error log file",
							"ErrorLogFileCollection.Create(string, string, ErrorLogFileType, bool)",
							file.Name);
				}
			}

			// The file is tied to this collection's log, so the ownership checks in that log's
			// content methods accept it.
			ErrorLogFile instance = new ErrorLogFile(this.Log, name, extension, type, true);
			// IsPrimary is set before the file is added, so any enumeration of the collection,
			// such as Primary, sees it already marked. No handler can be attached to the new
			// instance yet, so this change event reaches no one.
			instance.IsPrimary = isPrimary;
			base.Add(instance);
			return instance;
		}
		#endregion
		#endregion
		#endregion

		#region Constructor(IErrorLog)
		/// <summary>
		/// Initializes an error log collection.
		/// </summary>
		/// <param name="log">The <see cref="IErrorLog"/> that this collection belongs to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="log"/> is a null reference (Nothing in Visual Basic).</exception>
		public ErrorLogFileCollection(IErrorLog log)
		{
			if (null == log)
				throw ErrorUtility.NullArgument("log",
					"ErrorLogFileCollection(IErrorLog) constructor");

			m_log = log;
		}
		#endregion
	}
}
