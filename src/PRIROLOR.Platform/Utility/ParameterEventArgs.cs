namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Change event
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("05967ECC-B004-4ae4-A3A8-0C24DBE4687F")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterEventArgs : System.EventArgs, COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// The part is fixed at construction; this args object exposes no setter for it.
		/// </summary>
		private ParameterChange m_part;		// The part of an IParameter that has been changed
		/// <summary>
		/// Stays null when the single-argument constructor is used, so NewValue is only meaningful
		/// for changes raised with a value.
		/// </summary>
		private object m_newValue;		

		// Value returned by the Value parameter when the PartsChanged flags include PartsChangeFlags.Value
		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterEventArgs object
		/// </summary>
		/// <param name="part"> The part of an IParameter that has been changed </param>
		public ParameterEventArgs(ParameterChange part)
		{
			// NewValue is left null here; handlers should not read it for parts raised through
			// this constructor.
			this.m_part = part;
		}

		/// <summary>
		/// Constructs a new ParameterEventArgs object
		/// </summary>
		/// <param name="part"> The part of an IParameter that has been changed </param>
		/// <param name="newValue"> Value returned by the Value parameter when the PartsChanged flags include PartsChangeFlags.Value </param>
		public ParameterEventArgs(ParameterChange part, object newValue)
		{
			this.m_part = part;
			// The value is held by reference, so a mutable object can still change after the event
			// is raised.
			this.m_newValue = newValue;
		}

		#endregion


		#region Properties

		/// <summary>
		/// The part of a Parameter that allows a change
		/// </summary>
		/// <value>The part of the Parameter being changed</value>
		public virtual ParameterChange Part
		{
			// Virtual so derived args classes can override it; the COM interface is served through
			// this class because it uses ClassInterfaceType.None.
			get { return this.m_part; }
		}

		/// <summary>
		/// Value of the Parameter after a change has taken place
		/// </summary>
		public virtual object NewValue
		{
			get { return this.m_newValue; }
		}

		#endregion
	}
}
