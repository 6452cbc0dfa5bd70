namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to IParameterContext ParameterChange events
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("5D53D72B-1A1E-46df-98E0-948BE2C3230D")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterEventChangeArgs : System.EventArgs, COM.IParameterEventChangeArgsCOM
	{
		#region State

		/// <summary>
		/// Both fields are set once in the constructor and never changed, so these args are
		/// read-only to handlers.
		/// </summary>
		private ParameterEvent				    parameterEvent;
		private ParameterEventChange		    eventChange;

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ParameterEventArgs object
		/// </summary>
		/// <param name="parameterEvent"> The event being changed </param>
		/// <param name="eventChange"> The event change type </param>
		public ParameterEventChangeArgs(ParameterEvent parameterEvent, ParameterEventChange eventChange)
		{
			// No null or range checks are made; whatever the raiser passes is exposed as given.
			this.parameterEvent = parameterEvent;
			this.eventChange    = eventChange;
		}

		#endregion
		

		#region Pulic Properties

		/// <summary>
		/// The event being changed
		/// </summary>
		/// <value>The event on a parameter being changed</value>
		public virtual ParameterEvent Event
		{
			// Exposed through IParameterEventChangeArgsCOM, because ClassInterfaceType.None
			// generates no class interface.
			get { return this.parameterEvent; }
		}

		/// <summary>
		/// The event change type
		/// </summary>
		/// <value>The event change type</value>
		public virtual ParameterEventChange EventChange
		{
			get { return this.eventChange; }
		}

		#endregion
	}
}
