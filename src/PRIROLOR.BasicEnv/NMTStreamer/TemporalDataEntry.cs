/*
 * Holds one stored payload with its channel, time range and payload count. The constructor logs
 * bad input but keeps it, so an entry can exist with zero times or an empty payload.
 */
namespace NMTStreamer
{
	internal class TemporalDataEntry
	{
		private byte[] m_payload;
		private EnmNoiseTypes m_idChannel;
		private long m_timeBegin;
		private long m_timeEnd;
		private int m_payloadCount;

		public TemporalDataEntry(byte[] payload, EnmNoiseTypes idChannel, long timeBegin, long timeEnd, int payloadCount)
		{
			m_payload		= payload;
			m_idChannel		= idChannel;
			m_timeBegin		= timeBegin;
			m_timeEnd		= timeEnd;
			m_payloadCount  = payloadCount;

			// Fields are already assigned, so each early return only skips the later checks. At
			// most one error is logged; e.g. timeBegin 0 with a null payload logs only the
			// time-begin error.
			if (timeBegin == 0) {FileLog.WriteLine(this,FileLog.Category.E,"Invalid time begin = 0"); return;}
			if (timeEnd   == 0) {FileLog.WriteLine(this,FileLog.Category.E,"Invalid time end = 0"); return;}
			// The null check comes first so that Length is never read on a null payload.
			if (payload   == null) {FileLog.WriteLine(this,FileLog.Category.E,"Invalid payload = null"); return;}
			if (payload.Length == 0) {FileLog.WriteLine(this,FileLog.Category.E,"Invalid payload length = 0"); return;}
		}
		
		public EnmNoiseTypes IdChannel
		{
			get {return m_idChannel;}
		}

		public long TimeBegin
		{
			get {return m_timeBegin;}
		}

		public long TimeEnd
		{
			get {return m_timeEnd;}
		}

		public byte[] Payload
		{
			get {return m_payload;}
		}

		public int PayloadCount
		{
			get {return m_payloadCount;}
		}
	}
}
