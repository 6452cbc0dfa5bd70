namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Descriptor Change events
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("9FF6EFCC-5ED5-4a9f-A40B-507E2FD01662")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterDescriptorEventArgs : ParameterEventArgs, COM.IParameterDescriptorEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// Both fields are added to the base part; the base NewValue stays null because only
		/// base(part) is called.
		/// </summary>
		private ParameterDescriptorChange		    partDescriptor;		// The part of the IParameterDescriptor which has been changed
		private PRIROLOR.Platform.Data.IDescriptor        descriptor;				// The IDescriptor to be added to - or removed from, the IParameter

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterDescriptorEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partDescriptor"> The part of the IParameterDescriptor which has been changed </param>
		/// <param name="descriptor"> The IDescriptor to be added to - or removed from, the IParameter </param>
		public ParameterDescriptorEventArgs(ParameterChange part, ParameterDescriptorChange partDescriptor, PRIROLOR.Platform.Data.IDescriptor descriptor) : base(part)
		{
			// The descriptor is stored without a null check, so Descriptor may be null if the
			// raiser passes null.
			this.partDescriptor = partDescriptor;
			this.descriptor		= descriptor;
		}
		
		#endregion
		

		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value> The PartDescriptorsChange value of the Parameter being changed </value>
		public virtual ParameterDescriptorChange PartDescriptor
		{
			// Read-only after construction; none of these args can be vetoed.
			get { return this.partDescriptor; }
		}

		/// <summary>
		/// The IDescriptor to be added to - or removed from, the IParameter
		/// </summary>
		public virtual PRIROLOR.Platform.Data.IDescriptor Descriptor
		{
			get { return this.descriptor; }
		}

		#endregion
	}
}
