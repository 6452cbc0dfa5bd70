/*
 * Carries an update for a channel and begin time with a service point value, and passes the
 * completion callback to the base job.
 */
namespace NMTStreamer
{
	internal class UpdateTemporalDataJob : TemporalDataJob
	{
		private EnmNoiseTypes m_idChannel;
		private long m_timeBegin;
		private uint m_servicePoint;

		public UpdateTemporalDataJob(JobCompleted jc, EnmNoiseTypes idChannel, long timeBegin, uint servicePoint)
			: base(jc)
		{
			m_idChannel = idChannel;
			m_timeBegin = timeBegin;
			m_servicePoint = servicePoint;
		}

		public EnmNoiseTypes IdChannel
		{
			get
			{
				return m_idChannel;
			}
		}

		public long TimeBegin
		{
			get
			{
				return m_timeBegin;
			}
		}

		public uint ServicePoint
		{
			get
			{
				return m_servicePoint;
			}
		}

		public override string ToString()
		{
			// Shows the channel as its numeric enum value.
			return "Update Temporal Data (" + ((int)IdChannel).ToString() + ")";
		}
	}
}
