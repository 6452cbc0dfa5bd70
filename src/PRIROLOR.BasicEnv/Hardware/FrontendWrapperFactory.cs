namespace PRIROLOR.BasicEnv.Hardware
{
	using System.Configuration;

	/// <summary>
	/// Creates FE2270 wrapper objects
	/// </summary>
	public class FrontendWrapperFactory
	{
		/// <summary>
		/// Creates a wrapper, or a simulator if configured
		/// </summary>
		public static IFrontendWrapper CreateWrapper()
		{
			string simulator = ConfigurationManager.AppSettings["FrontendSimulator"];
			string option = ConfigurationManager.AppSettings["FrontendSimulatorOption"];

			// Any value other than exactly "on", including a missing key, selects the real front
			// end.
			if(simulator == null || simulator != "on")
			{
				// Normal object
				return new FrontendWrapper();
			}
			else 
			{
				// Simulator
				return new FrontendSimulator(option);
			}
		}

		/// <summary>
		/// Creates an FFT wrapper object, or the FFT simulator if configured
		/// </summary>
		public static IFrontendWrapper CreateFFTWrapper()
		{
			string simulator = ConfigurationManager.AppSettings["FrontendSimulator"];

			if(simulator == null || simulator != "on")
			{
				// Normal object
				return new FrontendWrapper();
			}
			else 
			{
				// Simulator
				return new FrontendFFTSimulator();
			}
		}

		/// <summary>
		/// True if the simulator is configured
		/// </summary>
		public static bool RunningSimulator
		{
			get
			{
				string simulator = ConfigurationManager.AppSettings["FrontendSimulator"];

				if(simulator == null || simulator != "on")
				{
					// Normal object
					return false;
				}

				// Simulator
				return true;
			}
		}

		/// <summary>
		/// Hide constructor
		/// </summary>
		private FrontendWrapperFactory()
		{
		}
	}
}
