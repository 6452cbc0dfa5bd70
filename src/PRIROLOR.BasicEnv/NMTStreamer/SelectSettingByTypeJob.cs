/*
 * Holds a request for settings of one type. Like the current-setting select, it keeps its own
 * SelectSettingJobCompleted callback and gives the base null.
 */
using System;

namespace NMTStreamer
{
	internal class SelectSettingByTypeJob : SettingsJob
	{
		SelectSettingJobCompleted m_selectJobCompleted;
		Guid m_type;

		public SelectSettingByTypeJob(SelectSettingJobCompleted ssjc, Guid type)
			: base(null)
		{
			m_selectJobCompleted = ssjc;
			m_type = type;
		}

		public SelectSettingJobCompleted SelectCompleted
		{
			get { return m_selectJobCompleted; }
		}

		public Guid Type
		{
			get { return m_type; }
		}

		public override string ToString()
		{
			return "Select Setting";
		}
	}	//  End class SelectSettingByTypeJob
}	//  End namespace NMTStreamer
