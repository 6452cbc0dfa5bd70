namespace PRIROLOR.Platform.Utility
{
	#region Using directives

	using System;
	using System.Runtime.InteropServices;

	#endregion


	/// <summary>
	/// Event arguments for Parameter Collection method
	/// Event arguments for the AddParameterAfterEvent and RemoveParameterAfterEvent events
	/// </summary>
	[Serializable]
	[Guid("DDE12081-FFED-4e8d-B092-67B148525C84")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ParameterCollectionEventArgs : System.EventArgs, COM.IParameterCollectionEventArgsCOM
	{
		#region State

		/// <summary>
		/// The constructor rejects null, so Parameter is never null on these args.
		/// </summary>
		private IParameter    parameter;		// The IParameter being added to - or removed from, the parameter collection

		#endregion


		#region Public Properties

		/// <summary>
		/// The IParameter being added to - or removed from, the parameter collection
		/// </summary>
		/// <value>The IParameter being added to - or removed from, the parameter collection</value>
		public IParameter Parameter
		{
			// Get-only; a handler cannot swap the parameter being added or removed.
			get { return this.parameter; }
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ParameterCollectionEventArgs object
		/// </summary>
		/// <param name="parameter"> The descriptor being added to - or removed from, the parameter collection </param>
		public ParameterCollectionEventArgs(IParameter parameter)
		{
			// A null parameter is rejected at construction, so handlers need not check Parameter
			// for null.
			if (parameter == null)
			{
				throw new ArgumentNullException("parameter", "ParameterCollectionEventArgs constructor - A non-null parameter must be supplied");
			}

			this.parameter = parameter;
		}

		#endregion
	}
}
