/*
 * Validates one noise event and writes it to a binary payload: maximum SPL and Leq with their
 * times, durations, an event spectrum, a 101-entry noise-level array, event metrics, wind speed
 * and the trigger. The report type picks the layout. The half-second type needs a 33-band spectrum
 * and only the LEQ or SPL trigger. The SWP27 type accepts 33 or 11 bands and records which in
 * m_IsOneThirdOctave; its payload adds that flag, Leq2, Leq2Leq1 and a byte trigger. The times,
 * the sound file path and its end time are not written to the payload.
 */
using System;
using System.IO;

namespace NMTStreamer
{
	public class EnmNoiseEventReport : EnmReportBase
	{
		/// <summary>
		/// Member order fixes the values: the SWP27 layout writes the trigger as its enum value
		/// cast to a byte, so LEQ=0, SPL=1, LEQ2=2 and SPL2=3.
		/// </summary>
		public enum TriggerType
		{
			LEQ,
			SPL,
			LEQ2,
			SPL2
		}

		
		protected long m_TimeBegin;
		protected long m_TimeEnd;
        protected long m_MaxTimeSPL;
        protected float m_MaxSPL;
        protected long m_MaxTimeLeq;
        protected float m_MaxLeq;
		protected short m_TimeExceedingSENL;
		protected short m_NumberOfNoiseLevels;
		protected short m_NoiseLevelLength;
		protected short m_MinDuration;
		protected short m_EndDuration;
		protected short m_MaxDuration;
		protected short m_T10;
		/// <summary>
		/// True when the spectrum has 33 bands and false when it has 11. It is written only in the
		/// SWP27 layout.
		/// </summary>
		protected bool m_IsOneThirdOctave;
        protected short[] m_EventSpectra;
		protected short[] m_NoiseLevels;
		protected float m_SENL;
		protected float m_SETL;
		protected float m_EPNL;
		protected float m_SelT10;
		protected float m_SelTG;
		protected float m_Leq1;
		protected float m_Leq2;
		protected float m_Leq2Leq1;
		protected float m_WindSpeed;	// SWP27.5.1 new.
		protected TriggerType m_Trigger; // SWP27.6.1 new.
		protected string m_SoundFilePath;
		protected long m_SoundFileTimeEnd;
		
		public static readonly int EventSpectraDimension0 = 33;
		public static readonly int NoiseLevelsDimension0 = 101;

		public EnmNoiseEventReport(EnmNoiseTypes ent,
									long TimeBegin,
									long TimeEnd,
									long MaxTimeSPL,
									float MaxSPL,
									long MaxTimeLeq,
									float MaxLeq,
									short TimeExceedingSENL,
									short NumberOfNoiseLevels,
									short NoiseLevelLength,

									short MinDuration,
									short EndDuration,
									short MaxDuration,
									short T10,
									short[] EventSpectra,
									short[] NoiseLevels,
									float SENL,
									float SETL,
									float EPNL,
									float SelT10,
									float SelTG,
									float Leq1,
									float Leq2,
                                    float Leg2Leq1,
									float WindSpeed, // SWP27.5.1 new.
									TriggerType Trigger, // SWP27.6.1 new.
									string SoundFilePath,
									long SoundFileTimeEnd			
									) : base(ent)
		{
			// This span check runs before the type check, so a reversed span is reported even when
			// the type is unsupported.
			if (TimeBegin >= TimeEnd)
				throw (new ArgumentException(ToString() + " TimeBegin >= TimeEnd"));

			if (ent == EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE)
			{
				if (EventSpectra.Length != EventSpectraDimension0)
					throw (new RankException(ToString() + " EventSpectra"));

				if ((Trigger == TriggerType.LEQ2) || (Trigger == TriggerType.SPL2))
					throw (new ArgumentException(string.Format("Unsupported trigger for {0}", ent)));

				m_IsOneThirdOctave = true; // only one type exists
			}
			else if (ent == EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE)
			{
				// Allow EventSpectra length to be either full octave or one thirds
				if (EventSpectra.Length == EventSpectraDimension0)
				{
					m_IsOneThirdOctave = true;
				}
				else if (EventSpectra.Length == (EventSpectraDimension0 / 3))
				{
					m_IsOneThirdOctave = false;
				}
				else
				{
					throw (new RankException(ToString() + " EventSpectra"));
				}
			}
			else
			{
				throw (new ArgumentException(ToString() + " " + ent));
			}


			// Checked for both accepted types, after the type-specific checks have passed.
			if (NoiseLevels.Length != NoiseLevelsDimension0)
				throw (new RankException(ToString() + " NoiseLevels"));

			m_TimeBegin = TimeBegin;
			m_TimeEnd = TimeEnd;
            m_MaxTimeSPL = MaxTimeSPL;
            m_MaxSPL = MaxSPL;
            m_MaxTimeLeq = MaxTimeLeq;
            m_MaxLeq = MaxLeq;
			m_TimeExceedingSENL = TimeExceedingSENL;
			m_NumberOfNoiseLevels = NumberOfNoiseLevels;
			m_NoiseLevelLength = NoiseLevelLength;
			m_MinDuration = MinDuration;
			m_EndDuration = EndDuration;
			m_MaxDuration = MaxDuration;
			m_T10 = T10;
			m_EventSpectra = EventSpectra;
			m_NoiseLevels = NoiseLevels;
			m_SENL = SENL;
			m_SETL = SETL;
			m_EPNL = EPNL;
			m_SelT10 = SelT10;
			m_SelTG = SelTG;
			m_Leq1 = Leq1;
			m_Leq2 = Leq2;
			m_Leq2Leq1 = Leg2Leq1;
			m_WindSpeed = WindSpeed;
			m_Trigger = Trigger;
			m_SoundFilePath = SoundFilePath;
			m_SoundFileTimeEnd = SoundFileTimeEnd;
			
		}

		/// <summary>
		/// Stream the object into a byte array
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[]   ToByteArray()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

            // The layout starts with MaxTimeSPL, not with the times. With BinaryWriter sizes, a
            // half-second event is 8 + 14 + 66 + 202 + 24 + 20 + 1 = 335 bytes. An SWP27 event
            // with 11 bands is 8 + 14 + 1 + 22 + 202 + 24 + 8 + 20 + 1 = 300 bytes.
            bw.Write(m_MaxTimeSPL);			
			bw.Write(m_TimeExceedingSENL);
			bw.Write(m_NumberOfNoiseLevels);
			bw.Write(m_NoiseLevelLength);
			bw.Write(m_MinDuration);
			bw.Write(m_EndDuration);
			bw.Write(m_MaxDuration);
			bw.Write(m_T10);

			if (GetEnmNoiseType == EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE)
			{
				bw.Write(m_IsOneThirdOctave);
			}

			// Writes every element the array holds, 33 or 11. In the SWP27 layout the flag written
			// just before tells a reader which count follows.
			for (int i = 0; i < m_EventSpectra.Length; i++)
				bw.Write(m_EventSpectra[i]);

			// Loops to the fixed 101 rather than to the array length; the constructor guarantees
			// that the two match.
			for (int i = 0; i < NoiseLevelsDimension0; i++)
				bw.Write(m_NoiseLevels[i]);

			bw.Write(m_SENL);
			bw.Write(m_SETL);
			bw.Write(m_EPNL);
			bw.Write(m_SelT10);
			bw.Write(m_SelTG);
			bw.Write(m_Leq1);

			if (GetEnmNoiseType == EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE)
			{
				bw.Write(m_Leq2);
                bw.Write(m_Leq2Leq1);
			}

			bw.Write(m_MaxSPL);
            bw.Write(m_MaxLeq);
            bw.Write(m_MaxTimeLeq);			
			bw.Write(m_WindSpeed);

			if (GetEnmNoiseType == EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE)
			{
				bw.Write((byte)m_Trigger);
			}
			else
			{
				// The half-second layout writes the trigger as a single bool: true for SPL and
				// false for LEQ. The constructor already rejects LEQ2 and SPL2 for this type.
				bw.Write(m_Trigger == TriggerType.SPL);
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
