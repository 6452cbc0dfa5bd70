namespace PRIROLOR.Platform.Utility
{
	#region Using Directives

	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	
	#endregion


	/// <summary>
	/// An attribute that defines the prototype from which a parameter prototype is derived
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	[ComVisible(false)]
	public class ParameterPrototypeDerivedAttribute : Attribute
	{
		#region State

		/// <summary>
		/// Inherited = false on the attribute means a subclass does not pick up its base class's
		/// derivation; each prototype class must declare its own.
		/// </summary>
		private Type	typeDerivedFrom;	// The type of the Framework Object from which this prototype is derived

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterPrototypeDerivedAttribute
		/// </summary>
		/// <param name="typeDerivedFrom"> The Type of the Framework Object from which this prototype is derived </param>
		public ParameterPrototypeDerivedAttribute(Type typeDerivedFrom)
		{
			// A null type is rejected here, so DerivedFrom is never null and callers can follow it
			// without a check.
			if (typeDerivedFrom == null)
			{
				throw new ArgumentNullException("typeDerivedFrom", string.Format(CultureInfo.InvariantCulture, "{0} - the 'typeDerivedFrom' argument must not be 'null'", "ParameterPrototypeDerivedAttribute constructor"));
			}

			this.typeDerivedFrom = typeDerivedFrom;
		}

		#endregion
		

		#region Public Properties

		/// <summary>
		/// The type of the Framework Object from which this prototype is derived
		/// </summary>
		public Type DerivedFrom
		{
			// The prototype helpers follow this link to find inherited Name and ParameterNames
			// fields.
			get { return this.typeDerivedFrom; }
		}

		#endregion
	}
}
