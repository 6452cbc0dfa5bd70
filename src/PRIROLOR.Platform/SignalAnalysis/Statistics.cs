using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for Statistics.
	/// </summary>
	public class Statistics
	{
		private static FunctionsBaseImpl functionsImpl;
		static Statistics()
		{
			functionsImpl = Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Create lookup tables here, if you need any
		/// </summary>
		private static void CreateTables()
		{

		}

		/// <summary>
		/// This is a static class. Lets prevent instantiation of new objects!
		/// </summary>
		private Statistics()
		{
		}
	}
}
