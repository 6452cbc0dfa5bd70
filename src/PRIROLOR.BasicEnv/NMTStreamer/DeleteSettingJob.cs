/*
 * Holds the id, type and equality flag of a settings delete request. The values are fixed at
 * construction and passed along with the JobCompleted callback, which goes to the SettingsJob
 * base.
 */
using System;

namespace NMTStreamer
{
	internal class DeleteSettingJob : SettingsJob
	{
		Guid m_id;
		Guid m_type;
		bool m_equal;

		public DeleteSettingJob(JobCompleted jc, Guid id, Guid type, bool equal)
			: base(jc)
		{
			m_id = id;
			m_type = type;
			m_equal = equal;
		}

		public Guid Id
		{
			get { return m_id; }
		}

		public Guid Type
		{
			get { return m_type; }
		}

		public bool Equal
		{
			get { return m_equal; }
		}

		public override string ToString()
		{
			return "Delete Setting";
		}
	}	//  End class DeleteSettingJob
}	//  End namespace NMTStreamer
