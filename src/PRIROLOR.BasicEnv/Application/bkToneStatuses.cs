using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Bits of the output value ToneStatusIndicator as the viewer reads them. The bits the
	/// post-processing sets are those of StatusCodeIndicators; the viewer's own states use bits
	/// that StatusCodeIndicators leaves free, so both fit in the one short value.
	/// </summary>
	[System.Flags]
	internal enum bkToneStatuses
	{
		OutsideTease = StatusCodeIndicators.ToneTooCloseToBorder,
		ToneRedetectionNeeded = StatusCodeIndicators.ZoomInNeeded,
		PointPickRejected = StatusCodeIndicators.TwinPeaks,
		ToneClaculationRunning = 0x0080,
		RestartCalClicked = 0x2000,
		UnableToAssectYet = 0x4000,
	}
}
