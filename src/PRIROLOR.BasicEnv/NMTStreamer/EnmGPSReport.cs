/*
 * Validates one GPS summary and packs it into a fixed binary payload: position, precision, sample
 * counts and coordinate bounds. The constructor rejects any other report type, a span that is
 * empty or reversed, and an end time that is not on the last second of a minute. TimeBegin and
 * TimeEnd are not written to the payload; they are read only through the overrides.
 */
using System;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represent the binary container format for the instrument.
	/// </summary>
	public class EnmGPSReport : EnmReportBase
	{
		protected Int64 m_TimeBegin;
		protected Int64 m_TimeEnd;
		protected Double m_Longitude;
		protected Double m_Latitude;
		protected Double m_Altitude;
		protected Double m_Precision;
		protected Int64 m_TimeStamp;

		protected Int32 m_DataCount;
		protected Int32 m_DataValidCount;
		protected Double m_LongitudeMin;
		protected Double m_LongitudeMax;
		protected Double m_LatitudeMin;
		protected Double m_LatitudeMax;

		public EnmGPSReport(EnmNoiseTypes Ent,
								bool HalfSecond,
								long TimeBegin,
								long TimeEnd,
								double Longitude,
								double Latitude,
								double Altitude,
								double Precision,
								Int64 TimeStamp,

								Int32 DataCount,
								Int32 DataValidCount,
								Double LongitudeMin,
								Double LongitudeMax,
								Double LatitudeMin,
								Double LatitudeMax) : base(Ent)
		{

			if (Ent != EnmNoiseTypes.GPS_REPORT_TYPE)
				throw (new ArgumentException(ToString() + " " + Ent));
			if (TimeBegin >= TimeEnd)
				throw (new ArgumentException(ToString() + " TimeBegin >= TimeEnd"));

			// TimeEnd is read as DateTime ticks and must fall on second 59, at millisecond 500 for
			// half-second data or 0 otherwise. For example, 10:15:59.500 passes only with
			// HalfSecond true, and 10:15:58.500 always fails.
			DateTime dt = new DateTime(TimeEnd, DateTimeKind.Utc);
			if (dt.Second != (60 - 1))
				throw (new ArgumentException(ToString() + "Time End Seconds"));
			if ((HalfSecond && (dt.Millisecond != (1000 / 2))) ||
				((!HalfSecond) && (dt.Millisecond != 0)))
				throw (new ArgumentException(ToString() + "Time End Milliseconds"));

			m_TimeBegin = TimeBegin;
			m_TimeEnd = TimeEnd;
			m_Longitude = Longitude;
			m_Latitude = Latitude;
			m_Altitude = Altitude;
			m_Precision = Precision;
			m_TimeStamp = TimeStamp;

			m_DataCount = DataCount;
			m_DataValidCount = DataValidCount;
			m_LongitudeMin = LongitudeMin;
			m_LongitudeMax = LongitudeMax;
			m_LatitudeMin = LatitudeMin;
			m_LatitudeMax = LatitudeMax;
		}

		// Stream the object into an array.
		public override byte[] ToByteArray()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			// The payload is 80 bytes, written in this order: four doubles (32), the Int64
			// timestamp (8), two Int32 counts (8) and four doubles of bounds (32). A reader must
			// use the same order.
			bw.Write(m_Longitude);
			bw.Write(m_Latitude);
			bw.Write(m_Altitude);
			bw.Write(m_Precision);
			bw.Write(m_TimeStamp);

			bw.Write(m_DataCount);
			bw.Write(m_DataValidCount);
			bw.Write(m_LongitudeMin);
			bw.Write(m_LongitudeMax);
			bw.Write(m_LatitudeMin);
			bw.Write(m_LatitudeMax);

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
