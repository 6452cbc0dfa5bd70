/*
 * Holds a settings insert request: an id and type, a begin/end time pair and the document bytes.
 * The values are fixed at construction, and the JobCompleted callback goes to the base class.
 */
using System;

namespace NMTStreamer
{
	internal class InsertSettingJob : SettingsJob
	{
		Guid m_id;
		Guid m_type;
		long m_timeBegin;
		long m_timeEnd;
		/// <summary>
		/// The caller's array reference is stored as is, so later changes the caller makes to that
		/// array show through Document.
		/// </summary>
		byte[] m_doc;

		public InsertSettingJob(JobCompleted jc, Guid id, Guid type, long timeBegin, long timeEnd, byte[] doc)
			: base(jc)
		{
			m_id = id;
			m_type = type;
			m_timeBegin = timeBegin;
			m_timeEnd = timeEnd;
			m_doc = doc;
		}

		public Guid Id
		{
			get { return m_id; }
		}

		public Guid Type
		{
			get { return m_type; }
		}

		public long TimeBegin
		{
			get { return m_timeBegin; }
		}

		public long TimeEnd
		{
			get { return m_timeEnd; }
		}

		public byte[] Document
		{
			get { return m_doc; }
		}

		public override string ToString()
		{
			return "Insert Setting";
		}
	}	//  End class InsertSettingJob
}	//  End namespace NMTStreamer
