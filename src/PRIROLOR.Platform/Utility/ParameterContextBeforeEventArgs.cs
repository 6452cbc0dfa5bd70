namespace PRIROLOR.Platform.Utility
{
	#region Using directives

	using System;
	using System.Runtime.InteropServices;

	#endregion


	/// <summary>
	/// Event argument for Parameter Context before-prefixed methods - supports 'Fail' property
	/// </summary>
	[Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("20F6E0C4-6891-4275-9F3A-802F2A023173")]
    public class ParameterContextBeforeEventArgs : System.EventArgs, COM.IParameterContextBeforeEventArgsCOM
	{
		#region State

		/// <summary>
		/// This type carries no other data; the veto flag is its whole contract.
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
			// Handlers set this to true to veto the context operation; any later handler can reset
			// it.
			get { return this.fail; }
			set { fail = value; }
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Constructs a new ParameterContextBeforeEventArgs object
		/// </summary>
		/// <param name="fail"> Whether the BeforeChange event handler wishes to fail the request </param>
		public ParameterContextBeforeEventArgs(bool fail)
		{
			// The raiser may pass true, in which case the operation starts out vetoed unless a
			// handler clears it.
			this.fail = fail;
		}

		#endregion
	}
}
