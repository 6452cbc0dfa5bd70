/*
 * Holds a request for the current setting of a type as of a begin time. Its result callback is a
 * SelectSettingJobCompleted kept here, not the base JobCompleted.
 */
using System;

namespace NMTStreamer
{
	internal class SelectCurrentSettingJob : SettingsJob
	{
		SelectSettingJobCompleted m_selectJobCompleted;
		Guid m_type;
		long m_timeBegin;

		public SelectCurrentSettingJob(SelectSettingJobCompleted ssjc, Guid type, long timeBegin)
			: base(null)
		{
			m_selectJobCompleted = ssjc;
			m_type = type;
			m_timeBegin = timeBegin;
		}

		public SelectSettingJobCompleted SelectCompleted
		{
			get { return m_selectJobCompleted; }
		}

		public Guid Type
		{
			get { return m_type; }
		}

		public long TimeBegin
		{
			get { return m_timeBegin; }
		}

		public override string ToString()
		{
			return "Select Setting (current)";
		}
	}	//  End class SelectCurrentSettingJob
}	//  End namespace NMTStreamer
