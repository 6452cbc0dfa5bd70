using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for Convolution.
	/// </summary>
	public class Convolution
	{
		/// <summary>
		/// The native engine is taken from Factory once, when the type is first touched, and is
		/// shared by every call afterwards.
		/// </summary>
		private static FunctionsBaseImpl functionsImpl;
		
		static Convolution()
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
		private Convolution()
		{
		}
	}
	
}
