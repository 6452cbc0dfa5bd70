namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Attached Change events - valid in AttachParameterBeforeEvent, 
	/// DetachParameterBeforeEvent
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("28A6CDFE-0EDC-4b1e-9F64-4F244A47E86B")]
	public class ParameterAttachedBeforeChangeEventArgs : PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs, COM.IParameterAttachedBeforeChangeEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterBeforeChangeEventArgsCOM
	{
		#region State

		/// <summary>
		/// There is no separate parameter field; the child parameter is stored as the base
		/// NewValue.
		/// </summary>
		private ParameterAttachedChange attached;		// The part of the IParameterAttached which has been changed

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterAttachedBeforeChangeEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which is changing </param>
		/// <param name="attached"> The part of the IParameterAttached which has been changed </param>
		/// <param name="parameter"> The child IParameter being attached or detached </param>
		/// <param name="fail"> Whether to fail the change </param>
		public ParameterAttachedBeforeChangeEventArgs(ParameterChange part, ParameterAttachedChange attached, IParameter parameter, bool fail) : base(part, parameter, fail)
		{
			// The parameter was handed to the base as newValue, so the inherited NewValue and
			// Parameter return the same object.
			this.attached = attached;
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
			// This casts the inherited NewValue back to IParameter. A null parameter gives null,
			// because the constructor is the only place NewValue is set.
			get { return (IParameter)this.NewValue; }
		}
		#endregion
	}
}
