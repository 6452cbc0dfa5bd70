/*
 * Each value is a separate bit from 0x0001 to 0x0200. Statuses can therefore be combined with
 * bitwise OR and tested with AND, for example OnlyNoiseSelected | LoudnessSelected gives 0x0042.
 */
namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Noise Status
	/// </summary>
	public enum NoiseSelectionStatus
	{
		NoNoiseParameterSelected = 0x0001,
		OnlyNoiseSelected = 0x0002,
		LZeqAndNCSelected = 0x0004,
		LZeqAndNRSelected = 0x0008,
		LZeqAndNCBSelected = 0x0010,
		LZeqAndRCSelected = 0x0020,
		LoudnessSelected = 0x0040,
		SpectrumDataNotInLUT = 0x0080,
		LZeqNotLogged =  0x0100,
		NoiseParamonValuePanel = 0x0200
	}
}
