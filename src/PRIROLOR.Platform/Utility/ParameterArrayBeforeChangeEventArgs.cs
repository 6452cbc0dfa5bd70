namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Array Change events - valid in ArrayInsertBeforeEvent, ArrayReorderBeforeEvent, 
	/// ArrayRemoveBeforeEvent, PartRequestedBeforeEvent
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("128858CA-0044-4dab-9BCE-272BCC8AC392")]
	public class ParameterArrayBeforeChangeEventArgs : PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs, COM.IParameterArrayBeforeChangeEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterBeforeChangeEventArgsCOM
	{
		#region State
		
		/// <summary>
		/// These are added to the base veto args, so a handler can inspect the array operation and
		/// set Fail before it happens.
		/// </summary>
		private ParameterArrayChange	partArray;			// The IParameterArray being acted on
		private ParameterChange			partElement;		// The IParameter to be added to - or removed from, the IParameterArray
		/// <summary>
		/// For a reorder this holds the target position rather than the current one, so its meaning
		/// depends on PartArray.
		/// </summary>
		private int						index;				// The index of the IParameter in the array - or the target to which a reorder is to be made

		#endregion


		#region Constructor

		/// <summary>
		/// Constructs a new ParameterArrayBeforeChangeEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameterArray which is changing </param>
		/// <param name="newValue"> For part == PartsChangeFlags.Value, the new value </param>
		/// <param name="fail"> Whether to fail the change </param>
		/// <param name="partArray"> The IParameterArray being acted on </param>
		/// <param name="partElement"> The IParameter to be added to - or removed from, the IParameterArray </param>
		/// <param name="index">The index of the IParameter in the array 0 or the target to which a reorder is to be made </param>
		public ParameterArrayBeforeChangeEventArgs(ParameterChange part, object newValue, bool fail, ParameterArrayChange partArray, int index, ParameterChange partElement) : base(part, newValue, fail)
		{
			this.partArray	  = partArray;
			this.partElement  = partElement;
			// No validation is done; index may lie outside the array if the raiser passes such a
			// value.
			this.index        = index;
		}

		#endregion
		

		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value>The PartDescriptorsChange PartsChange which is about to change to Parameter</value>
		public virtual ParameterArrayChange PartArray
		{
			get { return this.partArray; }
		}

		/// <summary>
		/// The part of a child Parameter which allows a change
		/// </summary>
		public virtual ParameterChange PartElement
		{
			get { return this.partElement; }
		}

		/// <summary>
		/// The index of the element strucutre within the Array
		/// </summary>
		public virtual int Index
		{
			// This is the value given at construction; for a reorder it is the target position.
			get { return this.index; }
		}
		#endregion
	}
}
