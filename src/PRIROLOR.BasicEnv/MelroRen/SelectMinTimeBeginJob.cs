/*
 * A temporal-data job whose only content is a SelectMinTimeBeginJobCompleted callback, and which
 * passes null to the TemporalDataJob base constructor.
 */
using NMTStreamer;
namespace MelroRen
{
	class SelectMinTimeBeginJob : TemporalDataJob
	{
		private SelectMinTimeBeginJobCompleted m_selectJobCompleted;
		public SelectMinTimeBeginJobCompleted SelectCompleted { get { return m_selectJobCompleted; } }

		public SelectMinTimeBeginJob (SelectMinTimeBeginJobCompleted jobCompleted)
			: base(null)
		{
			m_selectJobCompleted = jobCompleted;
		}
	}
}
