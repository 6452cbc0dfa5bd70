using System;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represent the binary container format for the instrument.
	/// </summary>
	public class EnmPnlPnltReport : EnmReportBase
	{

		/// <summary>
		/// TimeBegin is in standard .NET format
		/// </summary>
		protected long m_TimeBegin;

		/// <summary>
		/// Calculated time end (depending on report type)
		/// </summary>
		protected long m_TimeEnd;

		protected float[] m_Values;

		public static readonly int ValuesPerMinute = 60;

		/// <summary>
		/// TimeEnd is derived from TimeBegin and the sample rate. For example, one-second data
		/// gives TimeBegin + 60 s - 1 s, so the end is the start of the last sample. The array
		/// length must match the rate.
		/// </summary>
		public EnmPnlPnltReport(EnmNoiseTypes ent,
								long TimeBegin,
								float[] Values) : base(ent)
		{
			if (Values == null)
				throw (new ArgumentNullException(ToString() + " Values"));

			if ((ent == EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE) ||
				(ent == EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE))
			{
				// Half-second data needs 120 values and gets TimeEnd = TimeBegin + 59.5 s, that is
				// 600,000,000 - 5,000,000 ticks.
				if ((ValuesPerMinute * 2) != (Values.Length))
					throw (new RankException(ToString() + " Values"));
				m_TimeEnd = TimeBegin + (60 * 10000000) - 500 * 10000;
			}
			else if ((ent == EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE) ||
				     (ent == EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE))
			{
				if (ValuesPerMinute != (Values.Length))
					throw (new RankException(ToString() + " Values"));
				// One-second data needs 60 values and gets TimeEnd = TimeBegin + 59 s.
				m_TimeEnd = TimeBegin + (60 * 10000000) - 1000 * 10000;
			}
			else
				throw (new ArgumentException(ToString() + " illegal noise type"));
			m_TimeBegin = TimeBegin;
			m_Values = Values;
		}

		/// <summary>
		/// Stream the object into an array.
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[] ToByteArray()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			// The payload is the values in order, 4 bytes each, so 240 or 480 bytes in total.
			for (int i = 0; i < m_Values.Length; i++)
			{
				bw.Write(m_Values[i]);
			}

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
