using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Event class to enter Setup page.
	/// Add as argument to ApplicationController.EnterSetupPage()
	/// to make it return to the correct parameter (set ActiveParameter).
	/// </summary>
	public class SetupPageEnterArgs : PageEnterArgs
	{
		/// <summary>
		/// Null means no parameter is chosen on the setup page.
		/// </summary>
		public IParameter ActiveParameter = null;

		public SetupPageEnterArgs(IParameter parameter)
		{
			ActiveParameter = parameter;
		}

		/// <summary>
		/// Each call returns a new object, so callers may change it freely.
		/// </summary>
		public static SetupPageEnterArgs Empty
		{
			get
			{
				return new SetupPageEnterArgs(null);
			}
		}
	}
}
