using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides a collection of <see cref="IErrorLogDirectory"/> references.
	/// </summary>
	[ComVisible(false)]
	class ErrorLogDirectoryCollection : CollectionEvents<IErrorLogDirectory>, IErrorLogDirectoryCollection
	{
		/// <summary>
		/// Gets the directory with the specified path.
		/// </summary>
		/// <param name="path">The full path of error log directory entry, which is compared with the
		/// <see cref="IErrorLogDirectory.Path"/> property value.</param>
		/// <returns>An <see cref="IErrorLogDirectory"/> reference or <c>null</c>, if
		/// it is not contained in the collection.</returns>
		public virtual IErrorLogDirectory this[string path]
		{
			get
			{
				if ((path == null) || (path.Length == 0))
				{
					throw ErrorUtility.NullBlankString("path", "ErrorLogDirectoryCollection.this[string]");
				} // end if((path == null) || (path.Length == 0))

				// Normalised to a full path so relative or differently written forms match the
				// stored path. Case is ignored.
				path = Path.GetFullPath(path);

				foreach (IErrorLogDirectory directory in this)
				{
					if (string.Compare(directory.Path, path, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						return directory;
					} // end if(first...)
				} // end foreach(IErrorLogDirectory directory...)

				return null;
			} // end of get
		} // end of this[string]

		/// <summary>
		/// Create an <see cref="IErrorLogDirectory"/> with a specified directory and
		/// add it to the collection, unless it is already contained.
		/// </summary>
		/// <param name="path"> with the specified path to the directory.</param>
		/// <exception cref="ArgumentNullException">If the <paramref name="path"/> is <c>null</c> or
		/// empty.</exception>
		public virtual IErrorLogDirectory Create(string path)
		{
			if (path == null || string.Empty == path)
			{
				throw ErrorUtility.NullBlankString("path", "ErrorLogDirectoryCollection.Create(string)");
			} // end if

			// An existing entry is returned instead of adding a duplicate.
			IErrorLogDirectory result = this[path];

			if (result == null)
			{
				// The constructor throws for a relative path or a missing directory. That
				// exception reaches the caller, and nothing is added.
				result = new ErrorLogDirectory(path);
				Add(result);
			} // end if

			return result;
		} // end of Create(string)
	} // end of ErrorLogDirectoryCollection
} // end of namespace PRIROLOR.Platform.Utility
