/*
 * Disposable holder of a retention period, settable and readable in days.
 */
using System;

namespace NMTStreamer
{
	public interface IRecurringSoundFileRetention : IDisposable
	{
		uint RetentionDays { get; set; }
	}
}
