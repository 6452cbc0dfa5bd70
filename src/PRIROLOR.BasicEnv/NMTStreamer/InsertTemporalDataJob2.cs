/*
 * Feeds an EnmReportCollection into the temporal-data insert job, taking the job's time range and
 * payload from the collection on each read rather than from stored values.
 */
using System.Data.SQLite;


namespace NMTStreamer
{
	public class InsertTemporalDataJob2 : InsertTemporalDataJob
	{
		uint m_idChannel;
		EnmReportCollection m_EnmReportCollection;

        /// <summary>
        /// The channel id goes to the base job and is also kept in a local field.
        /// </summary>
        public InsertTemporalDataJob2(JobCompleted jc, uint idChannel, EnmReportCollection erc) : base(jc, idChannel)
		{
			m_idChannel=idChannel;
			m_EnmReportCollection=erc;
		}

		public override long TimeBegin
		{
			get
			{
				return m_EnmReportCollection.TimeBegin();
			}
		}

		public override long TimeEnd
		{
			get
			{
				return m_EnmReportCollection.TimeEnd();
			}
		}

		public override byte[] Payload
		{
			get
			{
				return m_EnmReportCollection.ToByteArray(true);
			}
		}
	}

}
