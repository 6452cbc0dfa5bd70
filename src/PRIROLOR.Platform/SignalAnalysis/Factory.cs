/*
 * Lazily builds one shared FunctionsBaseImpl when FunctionsImpl is first read, and returns that
 * cached instance on every later read. The instance comes from
 * FactoryConfigurationFile.CreateInstance, which is given a lookup name and a default type name.
 */
using static PRIROLOR.Platform.Utility.FactoryPlatform;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// The Factory class in namespace PRIROLOR.Platform.SignalAnalysis.
	/// </summary>
	internal class Factory
	{

		#region Members
		private const string SignalAnalysisClassName = "SignalAnalysisFunctionsImpl";

		/// <summary>
		/// Assembly-qualified type name in "type, assembly" form, passed as the fallback
		/// implementation.
		/// </summary>
		private const string DefaultSignalAnalysisFunctionsImplementation =
			"PRIROLOR.Platform.SignalAnalysis.FunctionsImpl, PRIROLOR.Platform";

		#endregion

		#region Property
		private static FunctionsBaseImpl functionsImpl;

		public static FunctionsBaseImpl FunctionsImpl
		{
			get
			{
				// Only the first read, while the field is still null, creates the instance.
				if (functionsImpl == null) 
				{
					functionsImpl = 
						(FunctionsBaseImpl)FactoryConfigurationFile.CreateInstance (
						SignalAnalysisClassName, DefaultSignalAnalysisFunctionsImplementation);
				}
				return functionsImpl;
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Factory constructor
		/// </summary>
		private Factory()
		{
		}

		/// <summary>
		/// Static constructor
		/// </summary>
		static Factory()
		{
		}

		#endregion
	}
}
