namespace PRIROLOR.Platform.Utility
{
	#region Using directives

	using System;
	using System.Runtime.InteropServices;

	#endregion


	/// <summary>
	/// Event arguments for Value Domain Element Collection method
	/// Event arguments for the AddValueDomainElementAfterEvent and RemoveValueDomainElementAfterEvent events
	/// </summary>
	[Serializable]
	[Guid("7EC17003-D7FA-4e3b-BA23-0FD3C839D244")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ValueDomainElementCollectionEventArgs : System.EventArgs, COM.IValueDomainElementCollectionEventArgsCOM
	{
		#region State

		/// <summary>
		/// The constructor rejects null, so ValueDomainElement is never null on these args.
		/// </summary>
		private IValueDomainElement valueDomainElement;		// The IValueDomainElement being added to - or removed from, the valueDomainElement collection

		#endregion


		#region Public Properties

		/// <summary>
		/// The IValueDomainElement being added to - or removed from, the valueDomainElement collection
		/// </summary>
		/// <value>The IValueDomainElement being added to - or removed from, the valueDomainElement collection</value>
		public IValueDomainElement ValueDomainElement
		{
			// Get-only; a handler cannot replace the element being added or removed.
			get { return this.valueDomainElement; }
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ValueDomainElementCollectionEventArgs object
		/// </summary>
		/// <param name="valueDomainElement"> The descriptor being added to - or removed from, the valueDomainElement collection </param>
		public ValueDomainElementCollectionEventArgs(IValueDomainElement valueDomainElement)
		{
			// A null element is rejected at construction, so handlers need not check
			// ValueDomainElement for null.
			if (valueDomainElement == null)
			{
				throw new ArgumentNullException("valueDomainElement", "ValueDomainElementCollectionEventArgs constructor - A non-null value domain element must be supplied");
			}

			this.valueDomainElement = valueDomainElement;
		}

		#endregion
	}
}
