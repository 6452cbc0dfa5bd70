using System;
using MelroRen;
namespace NMTStreamer
{
	// The public interface for the streamer. All the public methods 
	// are listed below, and exposed to other managed and unmanaged code.

	/// <summary>
	/// Every mutation of system state that Streamer performs, except time
	/// sync, is driven by notification from Instrument. All status of progress
	/// and completion is reported by notifications to a class that implements IDatasourceNotification.
	/// 
	///	BeginPauseDiskUsage, returns asynchronously
	/// BeginResumeDiskOperations, returns asychronously
	/// </summary>
	public interface IStreamerManager : IDisposable 
	{
		INoiseAcquisition NoiseAcquisition { get ; }
		IDatastore Datastore { get ;}

		void BeginPauseDiskUsage(OnPauseResumeDiskCompleteDelegate onComplete);
		void BeginResumeDiskOperations(OnPauseResumeDiskCompleteDelegate onComplete);
		//<devnote>The caller/datasource/parent may register to the streamer to get callbacks</devnote>
		void RegisterDatasource(IDatasourceNotification ds);
		void UnregisterDatasource();
		void ReadyForMeasurementSetup();
		uint BKType { get; set; }
		char BKSubType { get; set; }
		ulong BKSerialNumber { get; set; }
		string ServerName { get; set; }
		string InstanceName { get; set; }
		int Port { get; set; }
		bool AutoConnect { get; set; }
		void StartStreamer();
		void StopStreamer();
		void RestartStreamer();
		bool StreamerIsRunning { get; }
		bool DatastoreWorking();
		void AddSetup(byte[] setupXml);
		uint SoundFileRetention { get; set; }
		uint DatastoreRetention { get; set; }
		void ContinuousRecordingMode(bool enabled);
		IMeasurementUploadStatus MeasurementUploadStatus { get; }
	}
}
