/*
 * A temporal-data job that carries a channel id, a begin time, an end time and an
 * inventory-completion delegate, and exposes each of them through a read-only property.
 */
using NMTStreamer;
namespace MelroRen
{
	class TemporalDataInventoryJob : TemporalDataJob
	{
		private delegateChannelInventoryComplete m_channelInventoryComplete;
		private uint m_idChannel;
		private long m_timeBegin;
		private long m_timeEnd;

		/// <summary>
		/// All four arguments are stored unchanged and only read back afterwards. As in
		/// SelectMinTimeBeginJob, the base constructor receives null.
		/// </summary>
		public TemporalDataInventoryJob(delegateChannelInventoryComplete cic, uint idChannel, long timeBegin, long timeEnd) : base(null)
		{
			m_channelInventoryComplete = cic;
			m_idChannel = idChannel;
			m_timeBegin = timeBegin;
			m_timeEnd = timeEnd;
		}
		public delegateChannelInventoryComplete ChannelInventoryComplete { get { return m_channelInventoryComplete; } }
		public uint IdChannel { get { return m_idChannel; } }
		public long TimeBegin { get { return m_timeBegin; } }
		public long TimeEnd { get { return m_timeEnd; } }
	}
}
