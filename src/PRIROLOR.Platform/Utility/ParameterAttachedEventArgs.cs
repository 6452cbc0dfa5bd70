namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Child Change events
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("682095AE-91C9-4b03-90EE-152C91AF2484")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterAttachedEventArgs : ParameterEventArgs, COM.IParameterAttachedEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// The parameter being attached or detached is held separately from the base NewValue,
		/// which stays null here.
		/// </summary>
		private ParameterAttachedChange     attached;		// The part of the IParameterAttached which has been changed
		private IParameter					parameter;      // The child IParameter being attached or detached

		#endregion
		

		#region Constructor

		/// <summary>
		/// Constructs a new ParameterAttachedEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="attached"> The part of the IParameterAttached which has been changed </param>
		/// <param name="parameter"> The child IParameter being attached or detached </param>
		public ParameterAttachedEventArgs(ParameterChange part, ParameterAttachedChange attached, IParameter parameter) : base(part)
		{
			this.attached = attached;
			// Stored without a null check, so Parameter may be null.
			this.parameter = parameter;
		}
		#endregion


		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value>The PartsChange value of the Parameter being changed</value>
		public virtual ParameterAttachedChange Attached
		{
			get { return this.attached; }
		}

		/// <summary>
		/// The child IParameter being attached or detached
		/// </summary>
		public virtual IParameter Parameter
		{
			// Read-only after construction; veto support is in
			// ParameterAttachedBeforeChangeEventArgs.
			get { return this.parameter; }
		}
		#endregion
	}
}
