/*
 * Adds a switch for continuous recording mode to the streamer connection callbacks and disposal.
 */
using System;

namespace NMTStreamer
{
	internal interface IAudioOnDemand : IStreamerNotification, IDisposable
	{
		void ContinuousRecordingMode(bool enabled);
	}
}
