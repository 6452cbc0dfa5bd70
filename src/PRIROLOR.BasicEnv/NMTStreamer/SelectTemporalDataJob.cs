/*
 * Describes a read over one channel's time range, limited by maxRows. It gives the base job a null
 * callback and keeps its own typed callback, exposed as SelectCompleted.
 */
namespace NMTStreamer
{
	internal class SelectTemporalDataJob : TemporalDataJob
	{
		private SelectTemporalDataJobCompleted m_selectJobCompleted;
		private EnmNoiseTypes m_idChannel;
		private long m_timeBegin;
		private long m_timeEnd;
		private bool m_force;
		private uint m_maxRows;

		public SelectTemporalDataJob(SelectTemporalDataJobCompleted sjc, EnmNoiseTypes idChannel, long timeBegin, long timeEnd, bool force, uint maxRows)
			: base(null)
		{
			m_selectJobCompleted = sjc;
			m_idChannel = idChannel;
			m_timeBegin = timeBegin;
			m_timeEnd = timeEnd;
			m_force = force;
			m_maxRows = maxRows;
		}

		public SelectTemporalDataJobCompleted SelectCompleted
		{
			get
			{
				return m_selectJobCompleted;
			}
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

		public long TimeEnd
		{
			get
			{
				return m_timeEnd;
			}
		}

		public bool Force
		{
			get
			{
				return m_force;
			}
		}

		public uint MaxRows
		{
			get
			{
				return m_maxRows;
			}
		}

		public override string ToString()
		{
			// Shows the channel as its numeric enum value, in the same form as the other jobs.
			return "Select Temporal Data (" + ((int)IdChannel).ToString() + ")";
		}
	}
}
