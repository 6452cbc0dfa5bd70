using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// This class contains a number of functions performing signal
	/// processing windowing functions.
	/// </summary>
	public class Window
	{

		#region Fields

		static private FunctionsBaseImpl functionsImpl;
		
		#endregion

		#region Constructor

		/// <summary>
		/// Resolves the platform implementation on first use of Window, so a configuration failure
		/// surfaces here as TypeInitializationException.
		/// </summary>
		static Window()
		{
			functionsImpl = PRIROLOR.Platform.SignalAnalysis.Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Only static functions
		/// </summary>
		private Window()
		{
			
		}

		#endregion

		#region Private Methods

		static void CreateTables()
		{

		}

		#endregion
	}
}
