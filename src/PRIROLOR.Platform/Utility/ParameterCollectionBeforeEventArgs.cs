namespace PRIROLOR.Platform.Utility
{
	#region Using directives

	using System;
	using System.Runtime.InteropServices;
	using PRIROLOR.Platform.Data;

	#endregion


	/// <summary>
	/// Event argument for Parameter Collection methods - supports 'Fail' property
	/// </summary>
	[Serializable]
	[Guid("30307BB8-8B0B-4148-8D53-26D6B6429A4E")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ParameterCollectionBeforeEventArgs : ParameterCollectionEventArgs, COM.IParameterCollectionBeforeEventArgsCOM
	{
		#region State

		/// <summary>
		/// The parameter's non-null rule is inherited from the base constructor; this adds only the
		/// veto flag.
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
			// Handlers set this to true to refuse the add or remove; later handlers can overwrite
			// it.
			get { return this.fail; }
			set { fail = value; }
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ParameterCollectionBeforeEventArgs object
		/// </summary>
		/// <param name="parameter"> The descriptor being added to - or removed from, the parameter collection </param>
		/// <param name="fail"> Whether the BeforeChange event handler wishes to fail the request </param>
		public ParameterCollectionBeforeEventArgs(IParameter parameter, bool fail) : base(parameter)
		{
			// The base constructor runs first, so a null parameter throws before fail is stored.
			this.fail = fail;
		}

		#endregion
	}
}
