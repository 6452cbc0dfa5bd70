using System;

namespace NMTStreamer
{
	internal class DeleteTemporalDataJob : TemporalDataJob
	{
		DateTime m_deleteTimeBegin;

		///<summary>
		///The instrument will launch this job when the data needs to be deleted of
		/// <c>deleteTimeBegin</c>
		///
		///</summary>
		public DeleteTemporalDataJob(JobCompleted jc, DateTime deleteTimeBegin)
			: base(jc)
		{
			m_deleteTimeBegin = deleteTimeBegin;
		}

		///<summary>
		///The data that will be deleted, this might be a little confusing, given
		///the term "DeleteTimeBegin" but what it really means is "The record that
		///begans just after the instant <c>m_deleteTimeBegin</c> is deleted.
		///</summary>
		public DateTime DeleteTimeBegin { get { return m_deleteTimeBegin; } }

		public override string ToString()
		{
			return "Delete Temporal Data";
		}
	}
}
