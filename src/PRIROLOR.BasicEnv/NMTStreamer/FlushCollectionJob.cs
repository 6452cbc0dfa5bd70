namespace NMTStreamer
{
	///<summary>
	///For testing, need a system to flush all collections and shut down controller, instead of pulling power.
	///</summary>
	public class FlushCollectionJob : TemporalDataJob
	{
		bool m_flushAll;

		/// <summary>
		/// With flushAll the job carries a request to flush every collection rather than pulling
		/// power.
		/// </summary>
		public FlushCollectionJob(JobCompleted jc, bool flushAll)
			: base(jc)
		{
			m_flushAll = flushAll;
		}

		public bool FlushAll { get { return m_flushAll; } }

		public override string ToString()
		{
			return "Flush collection";
		}
	}
}
