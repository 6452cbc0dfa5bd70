/*
 * Groups channel numbers by timeBegin and writes one log line per group when a different timeBegin
 * arrives; the newest group stays buffered until then.
 */
using System;
using System.Text;
using System.Collections;
using NMTStreamer;

namespace MelroRen
{
	class DatastoreLogRecord
	{
		private long m_TimeBegin ;
		private ArrayList m_Channels ;

		public DatastoreLogRecord()
		{
			m_TimeBegin = 0 ;
			m_Channels = new ArrayList(128) ;
		}

		public void Log(string message, long timeBegin, uint channel)
		{
			// First one
			if (0 == m_TimeBegin)
			{
				m_TimeBegin = timeBegin ;
				m_Channels.Add(channel) ;
				return ;
			}

			// The message given now labels the previous group, which is sorted and logged before
			// this channel starts a new group; a stored timeBegin of 0 counts as no group yet.
			if (timeBegin != m_TimeBegin)
			{
				m_Channels.Sort() ;
				
				StringBuilder str = new StringBuilder(message) ;
				str.Append(" TimeBegin ") ;
				str.Append(FileLog.DateTimeToString(m_TimeBegin)) ;
				str.Append(" Channels { ") ;
				foreach ( object c in m_Channels )
				{
					str.Append(c.ToString()) ;
					str.Append(" ") ;
				}
				str.Append("}") ;
				FileLog.WriteLine(this, str.ToString()) ;

				m_Channels.Clear() ;
				m_Channels.Add(channel) ;
				m_TimeBegin = timeBegin ;
			}
			else if (timeBegin == m_TimeBegin)
				m_Channels.Add(channel) ;
		}

	}
}
