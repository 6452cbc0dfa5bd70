using System;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// An <see cref="IErrorLog"/> extension implementation.
	/// </summary>
	/// <remarks>
	/// This class cannot be inherited by third parties.
	/// </remarks>
	/// <exclude/>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	internal class ErrorLogExtensionCollection : global::System.Collections.ObjectModel.CollectionEvents<string>, IErrorLogExtensionCollection
	{
		private Dictionary<ErrorLogType, string> m_extensions;

		#region Public
		#region Interface
		#region IErrorLogExtensionCollcetion
		/// <summary>
		/// Gets the file extension for the specified <see cref="ErrorLogType"/> value.
		/// </summary>
		/// <value>The file extension for the specified <paramref name="type"/> value, or, <b>null</b>
		/// if no extension has been registered for the specified <paramref name="type"/> value.</value>
		public virtual string this[ErrorLogType type]
		{
			get
			{
				string @extension;
				if (m_extensions.TryGetValue(type, out @extension))
					return @extension;

				//otherwise, there is no file extension registered for the specified type
				return null;
			}
		}

		/// <summary>
		/// Registers a new file extension for the specific <see cref="ErrorLogType"/>.
		/// </summary>
		/// <param name="type">The <see cref="ErrorLogType"/> value to register.</param>
		/// <param name="extension">The file extension to register for the <paramref name="type"/> value.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> is neither <see cref="ErrorLogType.Text"/> nor <see cref="ErrorLogType.Zip"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="extension"/> is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentException"><paramref name="extension"/> is an empty <see cref="String"/> -or- 
		/// there is an extension already registered for the specified <paramref name="type"/> value.</exception>
		/// <remarks>File extensions can only be registered once per <see cref="ErrorLogType"/> 
		/// and cannot be changed afterwards.</remarks>
		public virtual void Create(ErrorLogType type, string @extension)
		{
			// Only Text and Zip can have an extension, so GetErrorLogType never returns any type
			// other than these two or None.
			if (ErrorLogType.Text != type && ErrorLogType.Zip != type)
				throw ErrorUtility.ArgumentRange("type",
					"{0} - The 'type' must be 'Text' or 'Zip' (specified value is: '{1}')",
					"ErrorLogExtensionCollection.Create(ErrorLogType, string)",
					type);

			if (null == @extension || @extension.Length == 0)
				throw ErrorUtility.NullBlankString("extension ",
					"ErrorLogExtensionCollection.Create(ErrorLogType, string)");

			// The indexer returns null for an unregistered type, which is how a second
			// registration for the same type is detected. An extension cannot be replaced once
			// set.
			if (null != this[type])
				throw ErrorUtility.Argument("type",
					"{0} - The file extension for type: '{1}' has already been registered",
					"ErrorLogExtensionCollection.Create(ErrorLogType, string)",
					type);

			// The dictionary answers lookups, and base.Add also lists the extension in the
			// collection itself. Both happen only after every check has passed.
			m_extensions.Add(type, @extension);
			base.Add(@extension);
		}

		/// <summary>
		/// Gets an <see cref="ErrorLogType"/> for the specified file extension.
		/// </summary>
		/// <param name="extension">The file extension.</param>
		/// <returns>If the specified extension has been registered with <see cref="Create"/>,
		/// then the <see cref="ErrorLogType"/> that the <paramref name="extension"/> was associated with at creation; 
		/// otherwise, <see cref="ErrorLogType.None"/></returns>
		public virtual ErrorLogType GetErrorLogType(string @extension)
		{
			if (null == @extension || @extension.Length == 0)
				return ErrorLogType.None;

			//find the first matching extension and return its key
			foreach (KeyValuePair<ErrorLogType, string> extensionKeypair in m_extensions)
			{
				// Matching is case-insensitive and literal, dot included: a registered "log"
				// matches "LOG" but not ".log". Create does not stop one extension from being
				// registered for both Text and Xml. In that case the result is whichever entry the
				// dictionary enumerates first.
				if (String.Compare(extensionKeypair.Value, @extension, StringComparison.InvariantCultureIgnoreCase) == 0)
					return extensionKeypair.Key;
			}

			//if we haven't found a match, return None
			return ErrorLogType.None;
		}
		#endregion
		#endregion
		#endregion

		#region Constructor()
		/// <summary>
		/// Initializes an instance.
		/// </summary>
		public ErrorLogExtensionCollection()
		{
			//create our native collection
			m_extensions = new Dictionary<ErrorLogType, string>();
		}
		#endregion
	}
}
