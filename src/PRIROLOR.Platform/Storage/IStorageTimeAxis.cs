using System;

using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Describes a certain time axis propery for a signal or a signal segment.
	/// That is, input, output or constant property. Dimension(vector length)
	/// describes the size of each element along the time axis. Sampling
	/// frequency describes the sample frequency along the time axis. That is,
	/// samples or swaps pr. second.
	/// </summary>
	public interface IStorageTimeAxis : ITimeAxis
	{
		/// <summary>
		/// Mirrors the PeriodTime and StartTime of IStorageOpenRecording, here held per time axis.
		/// </summary>
		long PeriodTime {get;set;}
		DateTime StartTime {get;set;}
	}
}
