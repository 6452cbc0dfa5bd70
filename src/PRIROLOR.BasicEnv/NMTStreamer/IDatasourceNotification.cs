using System;

namespace NMTStreamer
{
	public interface IDatasourceNotification 
	{
		void Setup(Guid SetupId, Int64 TimeBegin, Int64 TimeEnd, byte[] Document,bool ForceResourceInfoReport);
		/// <summary>
		/// TimeBegin is the new clock in ticks, Deviation the correction in 100 ns ticks, Latency
		/// the one-way latency in ms.
		/// </summary>
		void TimeSync(Int64 TimeBegin, Int64 Deviation, UInt32 Latency);
		void ResendStatus(ResendStatus_type status);
		void LastCommit();
		void NextSetup(Int64 timeBegin);
		void DatastoreActivity(DatastoreActivity_type state, int count, int max);
		void EnableSoundRecording(bool bEnable);

		///<summary>This notification is only posted when an actual new value is added to the
		///table. it is posted when the noise measurement commits and after it saves
		///the value to the data store.
		///</summary>
		void DataStatus(EnmNoiseTypes type, int committed, int saved, bool send);
	}
}
