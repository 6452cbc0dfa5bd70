namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter Array Change events
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("0951EAD8-876A-4472-9F53-FB70B1A944C9")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterArrayEventArgs : ParameterEventArgs, COM.IParameterArrayEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// The part passed to the base describes the array parameter itself, while partElement
		/// describes the element at index.
		/// </summary>
		private ParameterArrayChange    partArray;			// The part of the IParameterDescriptor which has been changed
		private ParameterChange	        partElement;			// The part of the IParameter which has been changed
		private int						index;					// The index of the Parameter within the array
		/// <summary>
		/// This is null when the four-argument constructor is used, so only changes raised with
		/// extension args carry a value.
		/// </summary>
		private ParameterEventArgs      extensionEventArgs;		// The extension event args - where the part is ParameterArrayChange.Extension

		#endregion


		#region Constructors
		
		/// <summary>
		/// Constructs a new ParameterArrayEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partArray"> The part of the IParameterArray which has been changed </param>
		/// <param name="index"> The index of the IParameter within the array </param>
		/// <param name="partElement"> The part of the IParameter which has been changed </param>
		public ParameterArrayEventArgs(ParameterChange part, ParameterArrayChange partArray, int index, ParameterChange partElement) : this(part, partArray, index, partElement, null)
		{
		}


		/// <summary>
		/// Constructs a new ParameterArrayEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partArray"> The part of the IParameterArray which has been changed </param>
		/// <param name="index"> The index of the IParameter within the array </param>
		/// <param name="partElement"> The part of the IParameter which has been changed </param>
		/// <param name="extensionEventArgs"> The extension's own event args </param>
		public ParameterArrayEventArgs(ParameterChange part, ParameterArrayChange partArray, int index, ParameterChange partElement, ParameterEventArgs extensionEventArgs) : base(part)
		{
			// No bounds check is made on index; it is exposed exactly as the raiser supplied it.
			this.partArray		     = partArray;
			this.index		         = index;
			this.partElement		 = partElement;
			this.extensionEventArgs  = extensionEventArgs;
		}

		#endregion


		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value>The PartsChange value of the Parameter being changed</value>
		public virtual ParameterArrayChange PartArray
		{
			get { return this.partArray; }
		}

		/// <summary>
		/// The part of a child Parameter which allows a change
		/// </summary>
		/// <value>The PartsChange value of the element Parameter being changed</value>
		public virtual ParameterChange PartElement
		{
			// Say the array raises Insert at 3: PartArray carries the array-level change, Index is
			// 3, and PartElement carries the element's own change kind.
			get { return this.partElement; }
		}

		/// <summary>
		/// The index within the Array of the element being changed
		/// </summary>
		/// <value>The Index of the Parameter within the Array </value>
		public virtual int Index
		{
			get { return this.index; }
		}

		/// <summary>
		/// The Extension Parameter's own event args
		/// </summary>
		/// <value>The extension's own event args</value>
		public virtual ParameterEventArgs ExtensionEventArgs
		{
			// This is the strongly typed view for .NET callers; the COM view below returns the
			// same object.
			get { return this.extensionEventArgs; }
		}

		/// <summary>
		/// This explicit implementation satisfies the COM interface's differently typed
		/// ExtensionEventArgs. It works because ParameterEventArgs implements
		/// IParameterEventArgsCOM, and it returns null when no extension args were given.
		/// </summary>
		PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM PRIROLOR.Platform.Utility.COM.IParameterArrayEventArgsCOM.ExtensionEventArgs
		{
			get { return this.extensionEventArgs; }
		}
		#endregion
	}
}
