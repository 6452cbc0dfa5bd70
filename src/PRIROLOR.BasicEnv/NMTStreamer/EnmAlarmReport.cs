using System;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represent the binary container format for the instrument.
	/// </summary>
	public class EnmAlarmReport : EnmReportBase
	{
		protected long m_TimeBegin;
		protected bool m_Alarm;

		/// <summary>
		/// An alarm is a single instant. TimeEnd returns TimeBegin, and the payload is one byte, 1
		/// for the alarm state and 0 otherwise.
		/// </summary>
		public EnmAlarmReport(EnmNoiseTypes ent,
								long TimeBegin,
								bool Alarm) : base(ent)
		{
			switch (ent)
			{
				case EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE:
				case EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE:
				case EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE:
				case EnmNoiseTypes.POWER_ALARM_REPORT_TYPE:
				case EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE:
				case EnmNoiseTypes.START_ALARM_REPORT_TYPE:
					break;
				default:
					throw (new ArgumentException(ToString() + " " + ent));
			}
			m_TimeBegin = TimeBegin;
			m_Alarm = Alarm;
		}

		/// <summary>
		/// Stream the object into an array.
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[] ToByteArray()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(m_Alarm);

			return ms.ToArray();
		}


		public override long TimeBegin()
		{
			return m_TimeBegin;
		}
		public override long TimeEnd()
		{
			return m_TimeBegin;
		}
	}
}
