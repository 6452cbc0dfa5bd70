/*
 * Validates one weather measurement summary and writes it to a binary payload. The report type
 * selects a transducer id from 0 to 7, and the payload carries that id with the minimum, average
 * and maximum values. The constructor rejects other report types, and end times not on second 59
 * at millisecond 500 or 0 according to HalfSecond. The times are not written to the payload.
 */
using System;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represent the binary container format for the instrument.
	/// </summary>
	public class EnmWeatherReport : EnmReportBase
	{
		protected long m_TimeBegin;
		protected long m_TimeEnd;
		protected Int16 m_TransducerId;
		protected int m_minValue;
		protected int m_averageValue;
		protected int m_maxValue;

		public EnmWeatherReport(EnmNoiseTypes Ent,
								bool HalfSecond,
								long TimeBegin,
								long TimeEnd,
								int MinValue,
								int AverageValue,
								int MaxValue) : base(Ent)
		{
			// The id comes from the report type and is not passed in, so the payload names the
			// quantity only by this number. For example, WEATHER_HUMIDITY_REPORT_TYPE gives 3.
			Int16 vTransducerId = 0;
			switch (Ent)
			{
				case EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE:
					vTransducerId = 0; break;
				case EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE:
					vTransducerId = 1; break;
				case EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE:
					vTransducerId = 2; break;
				case EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE:
					vTransducerId = 3; break;
				case EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE:
					vTransducerId = 4; break;
				case EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE:
					vTransducerId = 5; break;
				case EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE:
					vTransducerId = 6; break;
				case EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE:
					vTransducerId = 7; break;
				default:
					throw (new ArgumentException(ToString() + " " + Ent));
			}

			// TimeEnd is read as DateTime ticks; for example, 23:30:59.500 passes only when
			// HalfSecond is true.
			DateTime dt = new DateTime(TimeEnd, DateTimeKind.Utc);
			if (dt.Second != (60 - 1))
				throw (new ArgumentException(ToString() + "Time End Seconds"));
			if ((HalfSecond && (dt.Millisecond != (1000 / 2))) ||
				((!HalfSecond) && (dt.Millisecond != 0)))
				throw (new ArgumentException(ToString() + "Time End Milliseconds"));

			m_TimeBegin = TimeBegin;
			m_TimeEnd = TimeEnd;
			m_TransducerId = vTransducerId;
			m_minValue = MinValue;
			m_averageValue = AverageValue;
			m_maxValue = MaxValue;	
		}


		/// <summary>
		/// Stream the object into an array.
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[] ToByteArray()
		{
			// The payload is the Int16 id (2 bytes) followed by three Int32 values (12 bytes), 14
			// bytes in this order.
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write(m_TransducerId);
			bw.Write(m_minValue);
			bw.Write(m_averageValue);
			bw.Write(m_maxValue);

			return ms.ToArray();
		}

		public override long TimeBegin()
		{
			return m_TimeBegin;
		}

		public override long TimeEnd()
		{
			return m_TimeEnd;
		}
	}
}
