using System.Collections;
using PRIROLOR.Platform.Utility;

/// <summary>
/// Generic class to do different Enable/Disable condition with delta parameter.
/// </summary>
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Base for the setup rules. Derived classes list the parameters they manage in
	/// enableDisableParameters; on each Update, every listed parameter not named in
	/// disableParameters is enabled again.
	/// </summary>
	public abstract class ParamEnableDisable
	{

		#region Member variables

		//Parameter collections variable dealing with Enable/Disable condition
		protected IParameterCollection setupParameters;
		protected ArrayList enableDisableParameters;
		protected ArrayList disableParameters;

		#endregion Member variables

		/// <summary>
		/// Initialize necessary Parameters This API must -
		/// be implemented in derived class
		/// </summary>
		protected abstract void Initialize();

		/// <summary>
		/// Enable/Disable Parameter
		/// </summary>
		protected abstract void Conditions();


		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="setupParameters">Parameterobjects to be Enabled/Disabled</param>
		public ParamEnableDisable(IParameterCollection setupParameters)
		{
			this.setupParameters = setupParameters;
			this.enableDisableParameters = new ArrayList();
			this.disableParameters = new ArrayList();
			// Initialize runs from the base constructor, before the derived constructor body, so
			// derived fields set there must not depend on anything the derived constructor
			// assigns.
			this.Initialize();
		}

		#endregion Construction


		/// <summary>
		/// Update for activating condition for Enable/Disable Parameters
		/// </summary>
		public void Update()
		{
			// Clearing first makes each Update start from the current setup values; without it,
			// disables from earlier calls would stay in force.
			this.disableParameters.Clear();

			this.Conditions();

			// Only parameters listed in enableDisableParameters are touched. A parameter that is
			// only added to disableParameters keeps its Enabled state. The same parameter may be
			// added to disableParameters several times without harm.
			foreach (IParameter parameter in this.enableDisableParameters)
			{
				bool enable = true;
				foreach (IParameter disParameter in this.disableParameters)
				{
					// Comparison is by reference, so disableParameters must hold the same objects
					// fetched in Initialize.
					if (parameter == disParameter)
					{
						enable = false;
						break;
					}
				}
				parameter.Enabled = enable;
			}
		}
	}
}
