/*
 * Single entry point through which report data is pushed into noise acquisition.
 */
namespace NMTStreamer
{
	public interface INoiseAcquisition
	{
		void PushData(EnmReportBase Data);
	}
}
