namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The EventsArgs-derived class passed as parameters to an IParameter History Change events
	/// </summary>
	[System.Serializable]
	[System.Runtime.InteropServices.Guid("FE6C0FB1-8676-43fd-9F2F-286C56890386")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ParameterTimeHistoryEventArgs : ParameterEventArgs, COM.IParameterTimeHistoryEventArgsCOM, PRIROLOR.Platform.Utility.COM.IParameterEventArgsCOM
	{
		#region State

		/// <summary>
		/// Which other fields are set depends on the constructor used. DeletedRecords is set only
		/// for removals and MovedRecord only for reorders; the other stays null.
		/// </summary>
		private ParameterTimeHistoryChange		partTimeHistory;			// The part of the IParameterHistory which has been changed
		private int								index;						// The index of the record within the IParameter
		/// <summary>
		/// For a reorder this holds the destination index rather than a record count (see the third
		/// constructor).
		/// </summary>
		private int								count;						// The number of records relevant to the operation    
		private ITimeHistoryRecord[]			deletedRecords = null;		// The ITimeHistoryRecords deleted
		private ITimeHistoryRecord				movedRecord = null;			// The ITimeHistoryRecord to be re-ordered in the IParameter

		#endregion


		#region Constructors
		
		/// <summary>
		/// Constructs a new ParameterTimeHistoryEventArgs object
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partTimeHistory"> The part of the IParameterHistory which has been changed </param>
		/// <param name="index"> The location within the IParameter to add the records </param>
		/// <param name="count"> The number of records relevant to the operation </param>
		public ParameterTimeHistoryEventArgs(ParameterChange part, ParameterTimeHistoryChange partTimeHistory, int index, int count) : base(part)
		{
			this.partTimeHistory = partTimeHistory;
			this.index           = index;
			this.count		     = count;
			
			// The initializers already null these fields; this explicit reset makes clear that
			// neither applies to plain add or clear changes.
			this.deletedRecords  = null;
			this.movedRecord	 = null;
		}


		/// <summary>
		/// Constructs a new ParameterTimeHistoryEventArgs object - for ParameterTimeHistoryChange.PartTimeHistoryRemoveAfterEvent
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partTimeHistory"> The part of the IParameterHistory which has been changed </param>
		/// <param name="index"> The location within the IParameter of the records deleted </param>
		/// <param name="count"> The number of records relevant to the operation </param>
		/// <param name="deletedRecords"> The ITimeHistoryRecords deleted </param>
		public ParameterTimeHistoryEventArgs(ParameterChange part, ParameterTimeHistoryChange partTimeHistory, int index, int count, ITimeHistoryRecord[] deletedRecords) : base(part)
		{
			this.partTimeHistory = partTimeHistory;
			this.index			 = index;
			// movedRecord is not assigned here and keeps its null initializer, so removal args
			// never carry a moved record.
			this.count			 = count;
			
			// The array reference is kept as given; the records stay reachable through the args
			// after the removal.
			this.deletedRecords  = deletedRecords;
		}


		/// <summary>
		/// Constructs a new ParameterTimeHistoryEventArgs object - for ParameterTimeHistoryChange.PartTimeHistoryReorderAfterEvent
		/// </summary>
		/// <param name="part"> The part of the IParameter which has been changed </param>
		/// <param name="partTimeHistory"> The part of the IParameterHistory which has been changed </param>
		/// <param name="index">The current index of the record to move within the IParameter </param>
		/// <param name="count"> The destination index to move the record to within the IParameter </param>
		/// <param name="movedRecord"> The ITimeHistoryRecord that was re-ordered: provides index and timestamp </param>
		public ParameterTimeHistoryEventArgs(ParameterChange part, ParameterTimeHistoryChange partTimeHistory, int index, int count, ITimeHistoryRecord movedRecord) : base(part)
		{
			this.partTimeHistory = partTimeHistory;
			this.index			 = index;
			// Here count means the destination index. For example, moving the record at 2 to 5
			// gives Index 2 and Count 5.
			this.count			 = count;
			
			this.deletedRecords  = null;
			// deletedRecords is reset to null, so reorder args never carry deleted records.
			this.movedRecord	 = movedRecord;
		}


		#endregion
		

		#region Properties

		/// <summary>
		/// The part of an IParameter descriptor which allows a change
		/// </summary>
		/// <value>The PartDescriptorsChange value of the Parameter being changed</value>
		public virtual ParameterTimeHistoryChange PartTimeHistory
		{
			get { return this.partTimeHistory; }
		}

		/// <summary>
		/// The index of the records at which the operation was performed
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
			// This is a record count for add and remove, but the destination index for a reorder;
			// read it together with PartTimeHistory.
			get { return this.count; }
		}

		/// <summary>
		/// The ITimeHistoryRecords deleted
		/// </summary>
		public virtual ITimeHistoryRecord[] DeletedRecords
		{
			// This is null unless the removal constructor was used.
			get { return this.deletedRecords; }
		}


		/// <summary>
		/// The ITimeHistoryRecord to be re-ordered in the IParameter
		/// </summary>
		public virtual ITimeHistoryRecord MovedRecord
		{
			// This is null unless the reorder constructor was used.
			get { return this.movedRecord; }
		}
		#endregion
	}
}
