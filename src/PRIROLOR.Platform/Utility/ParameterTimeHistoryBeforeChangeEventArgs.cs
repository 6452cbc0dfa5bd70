namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter History Change events - valid in AddPartTimeHistoryBeforeEvent, 
	/// ClearPartTimeHistoryBeforeEvent, DetachParameterBeforeEvent
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("C832CD0F-6742-4507-928F-CE55DCAB1F7C")]
	public class ParameterTimeHistoryBeforeChangeEventArgs : PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs, COM.IParameterTimeHistoryBeforeChangeEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterBeforeChangeEventArgsCOM
	{
		#region State
		
		/// <summary>
		/// Unlike the after-change args, this type carries no record arrays; a handler sees only
		/// the position and count before deciding on Fail.
		/// </summary>
		private ParameterTimeHistoryChange		partTimeHistory;		// The part of the IParameterHistory which has been changed
		private int								index;					// The index of the record within the IParameter
		private int								count;					// The number of records relevant to the operation

		#endregion
		

		#region Constructor


		/// <summary>
		/// Constructs a new ParameterTimeHistoryBeforeChangeEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="newValue"> For part == PartsChangeFlags.Value, the new value </param>
		/// <param name="fail"> Whether to fail the change </param>
		/// <param name="partTimeHistory"> The part of the IParameterHistory which has been changed </param>
		/// <param name="index">The index of the PartTimeHistory within the IParameter </param>
		/// <param name="count"> The number of records relevant to the operation </param>
		public ParameterTimeHistoryBeforeChangeEventArgs(ParameterChange part, object newValue, bool fail, ParameterTimeHistoryChange partTimeHistory, int index, int count) : base(part, newValue, fail)
		{
			this.partTimeHistory = partTimeHistory;
			this.index           = index;
			// No range check is made; index and count are passed on exactly as the raiser supplied
			// them.
			this.count		     = count;
		}

		#endregion
		

		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value>The PartDescriptorsChange value IParameter about to change</value>
		public virtual ParameterTimeHistoryChange PartTimeHistory
		{
			get { return this.partTimeHistory; }
		}

		/// <summary>
		/// The index of the records at which the operation is to be performed
		/// </summary>
		public virtual int Index
		{
			get { return this.index; }
		}

		/// <summary>
		/// The number of records relevant to the operation 
		/// </summary>
		public virtual int Count
		{
			// As in the after-change args, a handler should interpret this according to
			// PartTimeHistory.
			get { return this.count; }
		}
		#endregion
	}
}
