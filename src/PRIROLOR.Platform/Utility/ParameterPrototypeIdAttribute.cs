namespace PRIROLOR.Platform.Utility
{
	#region Using Directives

	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	
	#endregion


	/// <summary>
	/// An attribute that defines the identifying Guid for a parameter prototype
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	[ComVisible(false)]
	public class ParameterPrototypeIdAttribute : Attribute
	{
		#region State

		/// <summary>
		/// Both constructors always set this; the string constructor rejects null and blank input
		/// first.
		/// </summary>
		private Guid m_id;		// The unique identifying Guid for the prototype

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ParameterPrototypeIdAttribute
		/// </summary>
		/// <param name="id"> A String containing an ASCII representation of the unique identifying Guid for the prototype </param>
		public ParameterPrototypeIdAttribute(string id)
		{
			// Whitespace-only text counts as blank, so "   " is rejected here with
			// ArgumentException rather than failing later.
			if (id == null || (id.Trim().Length == 0))
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - the 'id' argument must not be 'null' or blank", "ParameterPrototypeIdAttribute constructor"), "id");
			}
			// new Guid(string) throws FormatException for text that is not in a recognised Guid
			// format.
			this.m_id = new Guid(id);
		}

		/// <summary>
		/// Constructs a new ParameterPrototypeIdAttribute
		/// </summary>
		/// <param name="id"> A Guid containing the unique identifying Guid for the prototype </param>
		public ParameterPrototypeIdAttribute(System.Guid id)
		{
			// Any Guid is accepted as given, including Guid.Empty.
			this.m_id = id;
		}

		#endregion
		

		#region Public Properties

		/// <summary>
		/// The unique identifying Guid for the prototype
		/// </summary>
		public Guid Id
		{
			get { return this.m_id; }
		}

		#endregion
	}
}
