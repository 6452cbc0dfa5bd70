namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Change events - whose valid Parts include PartsChangeFlags.Current, and 
	/// PartsChangeFlags.Value
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("DCFF702B-A7D9-4aa1-BB48-8EC77BFF4BB0")]
	public class ParameterBeforeChangeEventArgs : System.EventArgs, PRIROLOR.Platform.Utility.COM.IParameterBeforeChangeEventArgsCOM
	{
		#region State
		
		// The part of the IParameter which is being changed
		private ParameterChange			part;		

		// For part == PartsChangeFlags.Value, the new value
		private object					newValue;

		// Whether to veto the change
		private bool					fail;
		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterBeforeChangeEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which is changing </param>
		/// <param name="newValue"> For part == PartsChangeFlags.Value, the new value </param>
		/// <param name="fail"> Whether to veto the change </param>
		public ParameterBeforeChangeEventArgs(ParameterChange part, object newValue, bool fail)
		{
			this.part	 = part;
			this.newValue = newValue;
            // The initial veto state comes from the raiser, so a handler may see Fail already true
            // before it sets anything.
            this.fail	 = fail;		
		}
		
		#endregion


		#region Properties

		/// <summary>
		/// The part of an Parameter which is being changed
		/// </summary>
		/// <value>The part of the Parameter being changed</value>
		public virtual ParameterChange Part
		{
			// Part and NewValue are fixed at construction; only Fail can be changed by handlers.
			get { return this.part; }
		}        

		/// <summary>
		/// Value of the Parameter after a change has taken place
		/// </summary>
		public virtual object NewValue
		{
			get { return this.newValue; }
		}

		/// <summary>
		/// Whether the BeforeChange event handler wishes to fail the request to alter
		/// this property of the parameter
		/// </summary>
		public virtual bool Fail
		{
			// This is the only mutable member, and it is how a handler vetoes the change. Any
			// handler can set it back to false, so with several subscribers the last write is the
			// one that stands.
			get { return this.fail; }
			set { fail = value; }
		}
		#endregion
	}
}
