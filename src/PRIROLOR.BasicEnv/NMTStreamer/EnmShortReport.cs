/*
 * Validates a level summary and writes it to a binary payload: five LN values with their levels,
 * Leq, the minimum and the maximum, plus LIeq and Leq2 in the SWP27 variant. The constructor
 * accepts only the two short report types. It needs a span that is neither empty nor reversed,
 * five-entry arrays, and an end time on second 59 at millisecond 500 or 0 according to HalfSecond.
 * The times, the sound file path and its end time are not written to the payload and are exposed
 * separately.
 */
using System;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represent the binary container format for the instrument.
	/// </summary>
	public class EnmShortReport : EnmReportBase
	{
		protected long m_TimeBegin;
		protected long m_TimeEnd;	
		protected float[] m_LNValues;
		protected short[] m_LN;
		protected short m_Leq;
		protected short m_MinLevel;
		protected short m_MaxLevel;
		protected short m_LIeq;
		protected short m_Leq2;
		protected string m_SoundFilePath;
		protected long m_SoundFileTimeEnd;
		/// <summary>
		/// Both LNValues and LN must hold exactly this many entries, and ToByteArray loops to this
		/// count.
		/// </summary>
		public static readonly int ArrayDimension0 = 5;

		public EnmShortReport(
			EnmNoiseTypes ent,
			bool HalfSecond,
			long TimeBegin,
			long TimeEnd,
			float[] LNValues,
			short[] LN,
			short Leq,
			short MinLevel,
			short MaxLevel,	
			short LIeq,
			short Leq2,
			string SoundFilePath,
			long SoundFileTimeEnd			
			) : base(ent)
		{
			switch (ent)
			{
			case EnmNoiseTypes.SHORT_REPORT_TYPE:
			case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
				{
					if (TimeBegin >= TimeEnd)
						throw (new ArgumentException(ToString() + " TimeBegin >= TimeEnd"));
					if (ArrayDimension0 != LNValues.Length)
						throw (new RankException(ToString() + " LNValues"));
					if (ArrayDimension0 != LN.Length)
						throw (new RankException(ToString() + " LN"));
					// TimeEnd is taken as DateTime ticks. For example, 08:00:59.000 passes with
					// HalfSecond false, 08:00:59.500 needs HalfSecond true, and 08:01:00.000 fails
					// the seconds test.
					DateTime dt = new DateTime(TimeEnd, DateTimeKind.Utc);
					if (dt.Second != (60 - 1)) 
						throw (new ArgumentException(ToString() + "Time End Seconds"));
					if ((HalfSecond && (dt.Millisecond != (1000 / 2))) ||
						((!HalfSecond) && (dt.Millisecond != 0)))
						throw (new ArgumentException(ToString() + "Time End Milliseconds"));

					m_TimeBegin = TimeBegin;
					m_TimeEnd = TimeEnd;
					m_LNValues = LNValues;
					m_LN = LN;
					m_Leq = Leq;
					m_MinLevel = MinLevel;
					m_MaxLevel = MaxLevel;
					m_LIeq = LIeq;
					m_Leq2 = Leq2;
					m_SoundFilePath = SoundFilePath;
					m_SoundFileTimeEnd = SoundFileTimeEnd;
					break;
				}			
			default: 
				throw (new ArgumentException(ToString() + " " + ent));
			}
		}		

		/// <summary>
		/// Stream the object into an array.
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[] ToByteArray()
		{
			// The payload is 5 floats (20 bytes), 5 shorts (10) and three shorts (6), 36 bytes in
			// all. The SWP27 type appends LIeq and Leq2, giving 40 bytes.
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			for (int i = 0; i < ArrayDimension0; i++)
			{
				bw.Write(m_LNValues[i]);
			}
			for (int i = 0; i < ArrayDimension0; i++)
			{
				bw.Write(m_LN[i]);
			}

			bw.Write(m_Leq);
			bw.Write(m_MinLevel);
			bw.Write(m_MaxLevel);

			if (GetEnmNoiseType == EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE)
			{
				bw.Write(m_LIeq);
				bw.Write(m_Leq2);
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

		public string SoundFilePath
		{
			get { return m_SoundFilePath; }
		}

		public long SoundFileTimeEnd
		{
			get { return m_SoundFileTimeEnd; }
		}
	}
}
