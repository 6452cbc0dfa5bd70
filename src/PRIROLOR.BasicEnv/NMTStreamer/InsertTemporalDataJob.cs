/*
 * Carries one insert request for a channel and a time range to the base job, which takes the
 * completion callback; every value is set at construction and exposed read-only.
 */
namespace NMTStreamer
{
	public class InsertTemporalDataJob : TemporalDataJob
	{
		private EnmNoiseTypes m_idChannel;
		private long m_timeBegin;
		private long m_timeEnd;
		private byte[] m_payload;
		private bool m_committed;
		private int m_payloadCount;

		/// <summary>
		/// Builds a single-payload job that is not yet committed, so PayloadCount is 1 and
		/// Committed is false.
		/// </summary>
		public InsertTemporalDataJob(JobCompleted jc, EnmNoiseTypes idChannel, long timeBegin, long timeEnd, byte[] payload)
			: base(jc)
		{
			m_idChannel = idChannel;
			m_timeBegin = timeBegin;
			m_timeEnd = timeEnd;
			m_payload = payload;
			m_committed = false;

			m_payloadCount = 1;
		}

		/// <summary>
		/// Takes the committed flag and payloadCount exactly as given, with no check on the count.
		/// </summary>
		public InsertTemporalDataJob(JobCompleted jc, EnmNoiseTypes idChannel, long timeBegin, long timeEnd, byte[] payload, bool committed, int payloadCount)
			: base(jc)
		{
			m_idChannel = idChannel;
			m_timeBegin = timeBegin;
			m_timeEnd = timeEnd;
			m_payload = payload;
			m_committed = committed;
			m_payloadCount = payloadCount;
		}

		public virtual EnmNoiseTypes IdChannel
		{
			get
			{
				return m_idChannel;
			}
		}

		public virtual long TimeBegin
		{
			get
			{
				return m_timeBegin;
			}
		}

		public virtual long TimeEnd
		{
			get
			{
				return m_timeEnd;
			}
		}

		public virtual byte[] Payload
		{
			get
			{
				return m_payload;
			}
		}

		public bool Committed
		{
			get
			{
				return m_committed;
			}
		}

		public int PayloadCount
		{
			get
			{
				return m_payloadCount;
			}
		}

		public override string ToString()
		{
			// Shows the channel as its numeric enum value, e.g. a channel whose value is 3 gives
			// "Insert Temporal Data (3)".
			return "Insert Temporal Data (" + ((int)IdChannel).ToString() + ")";
		}
	}
}
