namespace PRIROLOR.Platform.Utility
{
	#region Using directives

	using System;
	using System.Runtime.InteropServices;
	using PRIROLOR.Platform.Data;

	#endregion


	/// <summary>
	/// Event argument for Value Domain Element Collection methods - supports 'Fail' property
	/// </summary>
	[Serializable]
	[Guid("D3DEC45D-4341-4e9d-9CCF-875BB3419761")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ValueDomainElementCollectionBeforeEventArgs : ValueDomainElementCollectionEventArgs, COM.IValueDomainElementCollectionBeforeEventArgsCOM
	{
		#region State

		/// <summary>
		/// The non-null element rule comes from the base constructor; only the veto flag is added
		/// here.
		/// </summary>
		private bool fail;

		#endregion


		#region Public Properties

		/// <summary>
		/// Whether the BeforeChange event handler wishes to fail the request
		/// </summary>
		/// <value>Whether the BeforeChange event handler wishes to fail the request</value>
		public bool Fail
		{
			// Setting this to true asks to refuse the change; the last handler to write it
			// decides.
			get { return this.fail; }
			set { fail = value; }
		}
		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ValueDomainElementCollectionBeforeEventArgs object
		/// </summary>
		/// <param name="valueDomainElement"> The descriptor being added to - or removed from, the valueDomainElement collection </param>
		/// <param name="fail"> Whether the BeforeChange event handler wishes to fail the request </param>
		public ValueDomainElementCollectionBeforeEventArgs(IValueDomainElement valueDomainElement, bool fail) : base(valueDomainElement)
		{
			// The base constructor runs first, so a null element throws before fail is assigned.
			this.fail = fail;
		}
		#endregion
	}
}
