/*
 * Builds binary payloads for several report kinds: a merged set of already-collected payloads, a
 * noise event with spectra, an hourly health record and an actuator record. Each constructor
 * checks its inputs and keeps the values, and each ToByteArray writes fields in a fixed order
 * through a BinaryWriter over a MemoryStream. The file also holds a static logger that writes one
 * file per UTC day, a timer-driven cleanup that deletes those files by age and total size, job
 * base classes that carry a completion callback, and a small INI reader. FileLog.LogFilePath is
 * shared by the logger, the startup log and the cleanup, and all of them skip their work while it
 * is null or names a missing directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections;
using MelroRen;

namespace NMTStreamer
{
    /// <summary>
    /// Merges the CollectedPayload values of a SortedList into one payload; the list is kept by
    /// reference and must not be empty, and every entry must carry the same Committed flag as this
    /// report or ToByteArray throws.
    /// </summary>
    class EnmReportCollection : EnmReportBase
    {
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected SortedList m_ReportCollection;
        protected bool m_Committed;
        public EnmReportCollection(
        EnmNoiseTypes ent,
        SortedList ReportCollection,
        bool Committed,
        int slmGeneration
        )
            :
            base(ent)
        {
            // Only report types for which CollectMinutes returns more than 1 for the given
            // generation are accepted; a value of 0 or 1 throws ArgumentException.
            if (CollectMinutes(ent,slmGeneration) <= 1)
            {
                throw new ArgumentException(ToString() + " " + ent.ToString());
            }
            if (ReportCollection.Count == 0)
            {
                throw new ArgumentException("ReportCollection.Count==0");
            }

            m_ReportCollection = ReportCollection;
            m_Committed = Committed;
            CollectedPayload cp = null;
            // The time range comes from the first entry whose Committed flag matches; if none
            // matches, the loop runs out and cp holds the last entry's value, so that entry's
            // times are used. The report's range is therefore that of one entry, not the span of
            // all entries.
            foreach (DictionaryEntry de in m_ReportCollection)
            {
                cp = (CollectedPayload)de.Value;
                if (cp.Committed == m_Committed)
                    break;
            }
            if(cp!=null)
            {
                m_TimeBegin = cp.TimeBegin;
                m_TimeEnd = cp.TimeEnd;
            }
            else
            {
                m_TimeBegin = 0;
                m_TimeEnd = 0;
            }
        }

    
        /// <summary>
        /// Writes the entries in SortedList key order. The first entry contributes only its
        /// Payload; each later entry is preceded by its TimeBegin and, when IncludeTimeEnd is true
        /// for this type, its TimeEnd. For entries A, B, C this gives A.Payload, B.TimeBegin,
        /// [B.TimeEnd], B.Payload, C.TimeBegin, [C.TimeEnd], C.Payload.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    bool first = true;
                    foreach (DictionaryEntry de in m_ReportCollection)
                    {
                        CollectedPayload cp = (CollectedPayload)de.Value;
                        // A mismatched Committed flag aborts the whole serialisation with
                        // ArgumentException rather than skipping the entry.
                        if (cp.Committed != m_Committed)
                        {
                            throw new ArgumentException("Unexpected collection entry");
                        }

                        if (first)
                        {
                            writer.Write(cp.Payload);
                            first = false;
                        }
                        else
                        {
                            writer.Write(cp.TimeBegin);

                            if (IncludeTimeEnd(this.GetEnmNoiseType))
                            {
                                writer.Write(cp.TimeEnd);
                            }
                            writer.Write(cp.Payload);
                        }
                    }

                    return ms.ToArray();
                }
            }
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

    /// <summary>
    /// Holds one noise event with its levels, durations, trigger, spectra and weather readings. It
    /// accepts only EVENT_SPECTRA_REPORT_TYPE and EVENT_SPECTRA_REPORT_SWP27_TYPE, and the SWP27
    /// type writes extra fields.
    /// </summary>
    public class EnmNoiseEventSpectraReport : EnmReportBase
    {

        /// <summary>
        /// Expected band count for spectra arrays; the SWP27 type also accepts a third of it, 33 /
        /// 3 = 11.
        /// </summary>
        public static readonly int LeqEventSpectraDimension0 = 33;
        protected long m_TimeBegin;
        protected long m_TimeEnd;
        protected long m_MaxTimeSPL;
        protected float m_MaxSPL;
        protected long m_MaxTimeLeq;
        protected float m_MaxLeq;
        protected bool m_HalfSecond;
        protected short m_MinDuration;
        protected short m_EndDuration;
        protected short m_MaxDuration;
        /// <summary>
        /// The numeric values (LEQ 0, SPL 1, LEQ2 2, SPL2 3) matter because the SWP27 serialisation
        /// writes the trigger as a byte. The other type can store only whether the trigger is SPL,
        /// which is why it rejects LEQ2 and SPL2.
        /// </summary>
        public enum TriggerType : int
        {
            LEQ,
            SPL, 
            LEQ2,   //added for swp21
            SPL2    //added for swp21
        }
        protected TriggerType m_Trigger;
        protected float m_SETL;
        protected short[] m_LeqEventSpectra;
        protected float m_EPNL;
        protected short m_T10;
        protected float m_SelTG;
        protected float m_SelT10;
        protected float m_Leq1Tg;
        protected float m_Leq2Tg;
        protected float m_Leq2Leq1Tg;
        protected short m_NoiseLevelsLength;
        protected short[] m_NoiseLevels;
        protected int m_WindSpeed;
        protected int m_Humidity;
        protected int m_WindDirection;
        protected int m_Temperature;
        protected bool m_IsCompleteSpectra;

        /// <summary>
        /// Set only for the SWP27 type: true when SpectraValues has 33 columns, false when it has
        /// 11. For the other type it stays false and is never written.
        /// </summary>
        protected bool m_IsOneThirdOctave;

        
        protected short m_SpectraValueCount;
        /// <summary>
        /// Rows are sample slots over the same range as NoiseLevels; columns are bands, 33 or 11.
        /// </summary>
        protected short[,] m_SpectraValues;
        protected string m_SoundFilePath;
        protected long m_SoundFileTimeEnd;

        public EnmNoiseEventSpectraReport(
        EnmNoiseTypes ent,
        long TimeBegin,
        long TimeEnd,
        long MaxTimeSPL,
        float MaxSPL,
        long MaxTimeLeq,
        float MaxLeq,
        bool HalfSecond,
        short MinDuration,
        short EndDuration,
        short MaxDuration,
        TriggerType Trigger,
        float SETL,
        short[] LeqEventSpectra,
      float EPNL,
        short T10,
        float SelTG,
        float SelT10,
        float Leq1Tg,
      float Leq2Tg,
      float Leq2Leq1Tg,
        short NoiseLevelsLength,
        short[] NoiseLevels,
        int WindSpeed,
        int Humidity,
        int WindDirection,
        int Temperature,
        bool IsCompleteSpectra,
        short SpectraValueCount,
        short[,] SpectraValues,
        string SoundFilePath,
        long SoundFileTimeEnd
    )
            :
            base(ent)
        {
            // TimeBegin must be strictly earlier than TimeEnd; equal values throw.
            if (TimeBegin >= TimeEnd)
            {
                throw new ArgumentException(ToString() + " TimeBegin >= TimeEnd");
            }
            // numSecs is samples per second. The arrays must hold three minutes of samples plus
            // one slot: 1 * 60 * 3 + 1 = 181 normally, 2 * 60 * 3 + 1 = 361 when HalfSecond is
            // set.
            int numSecs = HalfSecond ? 2 : 1;
            if (NoiseLevels.Length != numSecs * 60 * 3 + 1)
            {
                throw new RankException(ToString() + " NoiseLevels");
            }
            if (SpectraValues.GetLength(0) != numSecs * 60 * 3 + 1)
            {
                throw new RankException(ToString() + " SpectraValues");
            }
            // The band checks depend on the report type; any type other than the two handled here
            // throws at the final else.
            if (this.GetEnmNoiseType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE)
            {
                if (SpectraValues.GetLength(1) != LeqEventSpectraDimension0)
                {
                    throw new RankException(ToString() + " SpectraValues");
                }
                if (LeqEventSpectra.Length != LeqEventSpectraDimension0)
                {
                    throw new RankException(ToString() + " LeqEventSpectra");
                }
                if (Trigger == TriggerType.LEQ2 || Trigger == TriggerType.SPL2)
                {
                    throw new ArgumentException(String.Format("Unsupported trigger for {0}", ent));
                }
                
            }
            //swp27
            else if (this.GetEnmNoiseType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE)
            {
                // The SpectraValues width alone decides m_IsOneThirdOctave. The LeqEventSpectra
                // length is checked on its own below, so either array may be 33 or 11 long
                // independently.
                if (SpectraValues.GetLength(1) == LeqEventSpectraDimension0)
                {
                    m_IsOneThirdOctave = true; 
                }
                else
                {
                    if (SpectraValues.GetLength(1) == LeqEventSpectraDimension0 / 3)
                    {
                        m_IsOneThirdOctave = false; 
                    }
                    else
                    {
                        throw new RankException(ToString() + " SpectraValues");
                    }
                }
                if (LeqEventSpectra.Length != LeqEventSpectraDimension0 && LeqEventSpectra.Length != LeqEventSpectraDimension0 / 3)
                {
                    throw new RankException(ToString() + " LeqEventSpectra");
                }
            }
            else
            {
                throw new ArgumentException(ToString() + " " + ent.ToString());
            }

            // A complete report carries one spectra row per noise level (SpectraValueCount equals
            // NoiseLevelsLength); an incomplete one must declare exactly one row.
            if (IsCompleteSpectra)
            {
                if(SpectraValueCount != NoiseLevelsLength)
                {
                    throw new ArgumentException(ToString() + " SpectraValueCount!=NoiseLevelsLength");
                }
            }
            else
            {
                if (SpectraValueCount != 1)
                {
                    throw new ArgumentException(ToString() + " SpectraValueCount != 1");
                }
            }
            // NoiseLevelsLength may not exceed the fixed array size of 181 or 361.
            if (NoiseLevelsLength > NoiseLevels.Length)
            {
                throw new ArgumentException(ToString() + " NoiseLevelsLength");
            }

            // Arrays are stored by reference, so changes the caller makes to them later show up in
            // ToByteArray.
            m_TimeBegin = TimeBegin;
            m_TimeEnd = TimeEnd;
            m_MaxTimeSPL = MaxTimeSPL;
            m_MaxSPL = MaxSPL;
            m_MaxTimeLeq = MaxTimeLeq;
            m_MaxLeq = MaxLeq;
            m_HalfSecond = HalfSecond;
            m_MinDuration = MinDuration;
            m_EndDuration = EndDuration;
            m_MaxDuration = MaxDuration;
            m_Trigger = Trigger;
            m_SETL = SETL;
            m_LeqEventSpectra = LeqEventSpectra;
            m_EPNL = EPNL;
            m_T10 = T10;
            m_SelTG = SelTG;
            m_SelT10 = SelT10;
            m_Leq1Tg = Leq1Tg;
            m_Leq2Tg = Leq2Tg;
            m_Leq2Leq1Tg = Leq2Leq1Tg;
            m_NoiseLevelsLength = NoiseLevelsLength;
            m_NoiseLevels = NoiseLevels;
            m_WindSpeed = WindSpeed;
            m_Humidity = Humidity;
            m_WindDirection = WindDirection;
            m_Temperature = Temperature;
            m_IsCompleteSpectra = IsCompleteSpectra;
            m_SpectraValueCount = SpectraValueCount;
            m_SpectraValues = SpectraValues;
            m_SoundFilePath = SoundFilePath;
            m_SoundFileTimeEnd = SoundFileTimeEnd;
        }
        /// <summary>
        /// TimeBegin, TimeEnd and the sound file fields are not written. For SWP27 the layout
        /// differs in three places: the trigger is a byte instead of a bool, an IsOneThirdOctave
        /// bool follows SETL, and Leq2Tg and Leq2Leq1Tg follow Leq1Tg. A reader must branch on the
        /// type in the same places.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(m_MaxTimeSPL);
                    writer.Write(m_MaxSPL);
                    writer.Write(m_MaxTimeLeq);
                    writer.Write(m_MaxLeq);
                    writer.Write(m_HalfSecond);
                    writer.Write(m_MinDuration);
                    writer.Write(m_EndDuration);
                    writer.Write(m_MaxDuration);
                    if (GetEnmNoiseType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE)
                    {
                        writer.Write((byte)m_Trigger);
                    }
                    else
                    {
                        // The non-SWP27 layout keeps only whether the trigger is SPL; LEQ is
                        // written as false.
                        writer.Write(m_Trigger == TriggerType.SPL ? true : false);
                    }
                    writer.Write(m_SETL);
                    if (GetEnmNoiseType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE)
                    {
                        writer.Write(m_IsOneThirdOctave);
                    }
                    // The spectrum is written without a count, so a reader must know its length
                    // from the report type and flags.
                    foreach (short s in m_LeqEventSpectra)
                    {
                        writer.Write(s);
                    }
                    writer.Write(m_EPNL);
                    writer.Write(m_T10);
                    writer.Write(m_SelTG);
                    writer.Write(m_SelT10);
                    writer.Write(m_Leq1Tg);
                    if (GetEnmNoiseType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE)
                    {
                        writer.Write(m_Leq2Tg);
                        writer.Write(m_Leq2Leq1Tg);
                    }
                    // The count is followed by NoiseLevelsLength + 1 values: a count of 120 writes
                    // 121 shorts, taken from indices 0 to 120.
                    writer.Write(m_NoiseLevelsLength);
                    for (int k = 0; k < m_NoiseLevelsLength + 1; k++)
                    {
                        writer.Write(m_NoiseLevels[k]);
                    }
                    writer.Write(m_WindSpeed);
                    writer.Write(m_Humidity);
                    writer.Write(m_WindDirection);
                    writer.Write(m_Temperature);
                    writer.Write(m_IsCompleteSpectra);

                    writer.Write(m_SpectraValueCount);
                    // A complete report writes SpectraValueCount + 1 rows, and an incomplete one
                    // writes only row 0. Each row writes every column: a complete report with
                    // count 120 and 33 bands writes 121 * 33 = 3993 shorts.
                    int iEnd = (m_IsCompleteSpectra) ? m_SpectraValueCount + 1 : 1;
                    for (int j = 0; j < iEnd; j++)
                    {
                        for (int k = 0; k < m_SpectraValues.GetLength(1); k++)
                        {
                            writer.Write(m_SpectraValues[j, k]);
                        }
                    }
                    return ms.ToArray();
                }
            }
        }
        public override long TimeBegin()
        {
            return m_TimeBegin;
        }
        public override long TimeEnd()
        {
            return m_TimeEnd;
        }

        /// <summary>
        /// The sound file path and its end time are exposed only through these properties and are
        /// not part of the serialised payload.
        /// </summary>
        public string SoundFilePath
        {
            get { return m_SoundFilePath; }
        }

        public long SoundFileTimeEnd
        {
            get { return m_SoundFileTimeEnd; }
        }
    }
    /// <summary>
    /// Hourly health snapshot. The four sensor arrays must each hold exactly 60 samples; disk
    /// space, free memory and idle percentage are measured at construction time, not at
    /// serialisation.
    /// </summary>
    public class EnmOneHourHealthReport : EnmReportBase
    {
        public static readonly int SamplesPerHour = 60;
        protected long m_TimeBegin;
        protected short[] m_InternalTemperature;
        protected short[] m_BatteryVoltage;
        protected short[] m_MainsVoltage;
        protected short[] m_ExternalVoltage;
        protected int m_CapacityInternalDiskKB;
        protected int m_FreeSpaceInternalDiskKB;
        protected int m_CapacityStoageDiskKB;
        protected int m_FreeSpaceStorageDiskKB;
        protected int m_AvailablePhysicalMemoryKB;
        protected byte m_IdlePercent;
        /// <summary>
        /// Static idle baseline, set when the type is first used and shared by all instances. Each
        /// constructor call measures idle time since the previous construction and then moves the
        /// baseline forward.
        /// </summary>
        protected static uint m_previousIdleTime = SystemIdle.GetIdleTime();
        protected static uint m_previousIdleTickCount = (uint)Environment.TickCount;
       
        public EnmOneHourHealthReport(
        EnmNoiseTypes ent,
        long TimeBegin,
        short[] InternalTemperature,
        short[] BatteryVoltage,
        short[] MainsVoltage,
        short[] ExternalVoltage
        )
            :
            base(ent)
        {
            if (ent != EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE)
            {
                throw new ArgumentException(ToString() + " " + ent.ToString());
            }
            if (
                (InternalTemperature.Length != SamplesPerHour) ||
                (BatteryVoltage.Length != SamplesPerHour) ||
                (MainsVoltage.Length != SamplesPerHour) ||
                (ExternalVoltage.Length != SamplesPerHour)
                )
            {
                throw new ArgumentException(ToString() + "Unexpected array dimension");
            }
            m_TimeBegin = TimeBegin;
            m_InternalTemperature = InternalTemperature;
            m_BatteryVoltage = BatteryVoltage;
            m_MainsVoltage = MainsVoltage;
            m_ExternalVoltage = ExternalVoltage;
            string sdPath = "\\Flash Disk";
            Int64 bytesLeft = 0;
            Int64 bytesTotal = 0;
            // bytesLeft and bytesTotal are divided by 1024 with truncation, so 1,500 bytes becomes
            // 1 KB. On failure only the free-space field is reset; the capacity keeps its default
            // of 0.
            if (Diskspace.FreeBytesAvailable(sdPath, ref bytesLeft, ref bytesTotal))
            {
                m_FreeSpaceInternalDiskKB = (int)(bytesLeft / 1024);
                m_CapacityInternalDiskKB = (int)(bytesTotal / 1024);
            }
            else
            {
                m_FreeSpaceInternalDiskKB = 0;
            }
            // The same ref variables are reused for the storage disk, which is located through
            // DatastoreCreator.DatabasePath.
            if (Diskspace.FreeBytesAvailable(DatastoreCreator.DatabasePath, ref bytesLeft, ref bytesTotal))
            {
                m_FreeSpaceStorageDiskKB = (int)(bytesLeft / 1024);
                m_CapacityStoageDiskKB = (int)(bytesTotal / 1024);
            }
            else
            {
                m_FreeSpaceStorageDiskKB = 0;
            }
            
            m_AvailablePhysicalMemoryKB = (int)Memory.AvailablePhysicalKB; // kilobytes;

            // Defaults to 100 when no ticks have passed since the last measurement. Otherwise the
            // idle-time increase is divided by the tick increase and scaled to a percentage: a
            // 2,700,000 idle increase over 3,600,000 ticks gives 75. Unsigned subtraction keeps
            // both differences correct across a single wrap of the counters.
            m_IdlePercent = 100;
            uint idleNow = SystemIdle.GetIdleTime();
            uint tickCountNow = (uint)Environment.TickCount;
            if (tickCountNow - m_previousIdleTickCount > 0)
            {
                uint tickDiff = tickCountNow - m_previousIdleTickCount;
                if (tickDiff != 0)
                {
                    m_IdlePercent = (byte)(100.0 * (idleNow - m_previousIdleTime) / (tickDiff));
                }
            }
            // save values for next call to this function
            m_previousIdleTickCount = tickCountNow;
            // Updating the static baseline makes the next report cover only the interval since
            // this one.
            m_previousIdleTime = idleNow;
        }
        public override long TimeBegin()
        {
            return m_TimeBegin;
        }
        /// <summary>
        /// A point-in-time report, so TimeEnd equals TimeBegin.
        /// </summary>
        public override long TimeEnd()
        {
            return m_TimeBegin;
        }
        /// <summary>
        /// Writes the four arrays of 60 shorts in order (temperature, battery, mains, external),
        /// then the four disk fields, free memory and the idle byte. TimeBegin is not written.
        /// </summary>
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    for (int i = 0; i < SamplesPerHour; i++)
                    {
                        writer.Write(m_InternalTemperature[i]);
                    }
                    for (int i = 0; i < SamplesPerHour; i++)
                    {
                        writer.Write(m_BatteryVoltage[i]);
                    }
                    for (int i = 0; i < SamplesPerHour; i++)
                    {
                        writer.Write(m_MainsVoltage[i]);
                    }
                    for (int i = 0; i < SamplesPerHour; i++)
                    {
                        writer.Write(m_ExternalVoltage[i]);
                    }
                    writer.Write(m_CapacityInternalDiskKB);
                    writer.Write(m_FreeSpaceInternalDiskKB);
                    writer.Write(m_CapacityStoageDiskKB);
                    writer.Write(m_FreeSpaceStorageDiskKB);
                    writer.Write(m_AvailablePhysicalMemoryKB);
                    writer.Write(m_IdlePercent);
                    return ms.ToArray();
                }
            }
        }
    }
    /// <summary>
    /// Point-in-time actuator record: TimeEnd equals TimeBegin, and only the three levels are
    /// serialised.
    /// </summary>
    public class EnmActuatorReport : EnmReportBase
    {
        protected long m_TimeBegin;
        protected float m_InsertLevel;
        protected float m_LevelBefore;
        protected float m_LevelAfter;
        public EnmActuatorReport(EnmNoiseTypes ent,
        long timeBegin,
        float insertLevel,
        float levelBefore,
        float levelAfter)
            :
            base(ent)
        {
            if (ent != EnmNoiseTypes.ACTUATOR_REPORT_TYPE)
            {
                throw new ArgumentException(ToString() + " " + ent.ToString());
            }
            m_TimeBegin = timeBegin;
            m_InsertLevel = insertLevel;
            m_LevelBefore = levelBefore;
            m_LevelAfter = levelAfter;
        }
        public override long TimeBegin()
        {
            return m_TimeBegin;
        }
        public override long TimeEnd()
        {
            return m_TimeBegin;
        }
        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(m_InsertLevel);
                    writer.Write(m_LevelBefore);
                    writer.Write(m_LevelAfter);
                    return ms.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Static logger. Nothing is written until LogFilePath is set to an existing directory, and
    /// calls from any thread are serialised by fileLock within this process.
    /// </summary>
    public class FileLog
    {
        private static Object fileLock = new Object();

        public static string LogFilePath = null;
        public static readonly string LogFolderName = "NMTStreamer.log";

        public enum Category
        {
            V,//verbose
            I,//informational
            W,//warning
            E
        }
        public static Category CurrentCategory = Category.I;

        /// <summary>
        /// Zero-padded year/month/day hour:minute:second.millisecond, used for startup log lines.
        /// </summary>
        public static string DateTimeToString(System.DateTime dt)
        {
            return string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}",
                                dt.Year, dt.Month, dt.Day,
                                dt.Hour, dt.Minute, dt.Second,
                                dt.Millisecond);
        }

        /// <summary>
        /// The long is read as DateTime ticks in UTC.
        /// </summary>
        public static string DateTimeToString(long dt)
        {
            return DateTimeToString(new DateTime(dt, DateTimeKind.Utc));
        }

        /// <summary>
        /// Returns silently when _this is null, LogFilePath is null, the category is below the
        /// threshold or the directory is missing. Lines go to a per-UTC-day file named log plus
        /// yyyyMMdd plus .txt, the pattern FileLogCleanup searches for. Fields are separated by
        /// semicolons: date, time, managed thread id in hex, the caller's ToString without
        /// "NMTStreamer.", category letter, then the message.
        /// </summary>
        public static void WriteLine(object _this, Category cat, string s)
        {
            if (_this == null)
                return;

            if (LogFilePath == null)
                return;

            if (cat < CurrentCategory)
                return;

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(LogFilePath);
            if (!di.Exists)
            {
                return;
            }

            DateTime dt = DateTime.UtcNow;

            string filename = LogFilePath + "\\" + string.Format("log{0:D4}{1:D2}{2:D2}.txt", dt.Year, dt.Month, dt.Day);
            string line = string.Format("{0:D4}/{1:D2}/{2:D2};{3:D2}:{4:D2}:{5:D2};{6:X};{7};{8}: {9}",
				dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second,
				System.Threading.Thread.CurrentThread.ManagedThreadId, _this.ToString().Replace("NMTStreamer.",""), cat.ToString(), s);

            if (cat < CurrentCategory)
            {
                return;
            }
            // Any IO failure is swallowed, so logging never throws to the caller.
            try
            {
                lock (fileLock)
                {
                    using (StreamWriter writer = File.AppendText(filename))
                    {
                        writer.WriteLine(line);
                    }
                }
            }
            catch
            {
            }
        }

        public static void WriteLine(object _this, string s)
        {
            FileLog.WriteLine(_this, Category.I, s);
        }

        /// <summary>
        /// Appends to startup.txt, which is separate from the daily files. Once it grows past 20000
        /// bytes it is renamed to oldstartup.txt, replacing any earlier one, so at most two startup
        /// files exist. The directory check and rename run inside the lock.
        /// </summary>
        public static void LogStartup(string message)
        {
			if (LogFilePath == null)
				return;
            try
            {
                lock (fileLock)
                {
                    DirectoryInfo di = new DirectoryInfo(LogFilePath);
                    if (!di.Exists)
                    {
                        return;
                    }

                    string fileName = Path.Combine(LogFilePath, "startup.txt");

                    string outMessage = DateTimeToString(System.DateTime.UtcNow) + ";" + message;
                    using (StreamWriter writer = File.AppendText(fileName))
                    {
                        writer.WriteLine(outMessage);
                    }

                    FileInfo file = new FileInfo(fileName);
                    if (file.Length > 20000)
                    {
                        // the file is too big, we always have to keep a small file for the diagnostics tool to be able to load it
                        // rename first
                        string fileNameOld = Path.Combine(LogFilePath, "oldstartup.txt");
                        if (File.Exists(fileNameOld))
                        {
                            File.Delete(fileNameOld);
                        }
                        file.MoveTo(fileNameOld);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Deletes daily log files by age and total size. A thread-pool Timer runs the first pass after
    /// the configured delay and then every 24 hours.
    /// </summary>
    class FileLogCleanup
    {
        private bool m_disposed = false;
        private UInt32 m_logFileAgeDays;
        private UInt32 m_firstCleanupTimeMin;
        private Timer m_Timer;
        private Int64 m_MaxFileSizeKB;
        /// <summary>
        /// Set while a pass runs: it makes an overlapping timer callback return early and lets
        /// Close wait for a pass in progress.
        /// </summary>
        private volatile bool m_working;

        public UInt32 FileAgeDays
        {
            get { return m_logFileAgeDays; }
        }

        public FileLogCleanup(
            UInt32 logFileAgeDays,
            UInt32 firstCleanupTimeMin,
            Int64 maxFileSizeKB)
        {
            // check ranges
            if ((logFileAgeDays < 3) || (logFileAgeDays > 30))
            {
                throw new ArgumentException("logFileAgeDays");
            }
            if ((firstCleanupTimeMin < 1) || (firstCleanupTimeMin > 60))
            {
                throw new ArgumentException("firstCleanupTimeMin");
            }
            // Age must be 3 to 30 days and the first delay 1 to 60 minutes, otherwise the
            // constructor throws. maxFileSizeKB is not range-checked.
            m_logFileAgeDays = logFileAgeDays;
            m_firstCleanupTimeMin = firstCleanupTimeMin;
            m_MaxFileSizeKB = maxFileSizeKB;

            m_working = false;
            // Due time is minutes times 60,000 ms (1 minute gives 60,000 ms); the period is
            // 86,400,000 ms, one day.
            m_Timer = new Timer(
                _OnTimer,
                null,
                m_firstCleanupTimeMin * 60 * 1000,
                1000 * 60 * 60 * 24);
        }



        /// <summary>
        /// Stops the timer, then polls once a second until a running pass clears m_working. Dispose
        /// stops the timer without this wait.
        /// </summary>
        public void Close()
        {
            m_Timer.Dispose();
            while (m_working)
            {
                Thread.Sleep(1000);
            }
        }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_Timer.Dispose();
                }
                m_disposed = true;
            }
        }
        #endregion IDisposable


        /// <summary>
        /// Sums the sizes of the files FindFiles returns and truncates to KB, so 1,500 bytes
        /// reports 1. FindFiles searches FileLog.LogFilePath, so the path built from StoragePath
        /// does not change the result. Returns 0 when the log directory is unset or missing.
        /// </summary>
        public static long TotalDiskUsageKB(string StoragePath)
        {
            string logFilePath = Path.Combine(
                StoragePath, FileLog.LogFolderName);
            FileInfo[] logFiles;
            if (!FindFiles(out logFiles, logFilePath))
            {
                return 0;
            }
            Int64 lengthSum = 0;
            foreach (FileInfo file in logFiles)
            {
                lengthSum += file.Length;
            }
            return lengthSum / 1024;
        }

        private static bool FindFiles(out FileInfo[] logFiles, string logFilePath)
        {

            // we use a static variable as the the log path depends upon options which change for time to time
            if (FileLog.LogFilePath == null)
            {
                logFiles = new FileInfo[0];
                return false;
            }

            DirectoryInfo di = new DirectoryInfo(FileLog.LogFilePath);
            if (!di.Exists)
            {
                logFiles = new FileInfo[0];
                return false;
            }

            // Eight ? characters match the yyyyMMdd part of the daily file names; startup.txt and
            // oldstartup.txt do not match.
            logFiles = di.GetFiles("log????????.txt");
            return true;
        }

        /// <summary>
        /// Pass one deletes files whose UTC last-write time is more than m_logFileAgeDays in the
        /// past or the future. Pass two deletes the oldest remaining files while the total is above
        /// the size limit. For example, max 1024 KB and 7 days give a limit of 1024 * 7 - 1 = 7167
        /// KB, so a total of 8000 KB triggers deletions.
        /// </summary>
        void _OnTimer(object state)
        {
            try
            {
                if (m_working)
                {
                    return;
                }
                m_working = true;

                // This message and the deletion messages are written into the same daily files
                // being cleaned.
                FileLog.WriteLine(this, "Starting");

                FileInfo[] logFiles;
                if (!FindFiles(out logFiles, FileLog.LogFilePath))
                {
                    m_working = false;
                    return;
                }
                DateTime today = DateTime.UtcNow;
                Int64 totalLength = 0;

                List<FileInfo> recentLogFiles = new List<FileInfo>();                

                foreach (FileInfo file in logFiles)
                {
                    // is it within the allowed age?
                    DateTime fileTime = file.LastWriteTime.ToUniversalTime();
                    // Future-dated files count as out of range too, so a clock that jumped
                    // backwards does not keep them forever.
                    bool tooOld = fileTime < today.AddDays(-m_logFileAgeDays) || fileTime > today.AddDays(m_logFileAgeDays);
                    if (tooOld)
                    {
                        FileLog.WriteLine(this, "Deleting old log file " + file.Name);
                        file.Delete();
                    }
                    else
                    {
                        totalLength += file.Length;
                        recentLogFiles.Add(file);
                    }
                }

                // At least one file is always kept, even if it alone exceeds the limit.
                while (recentLogFiles.Count > 1 &&
                    totalLength / 1024 > (m_MaxFileSizeKB * m_logFileAgeDays - 1))
                {
                    DateTime minLastWriteTime = DateTime.UtcNow;
                    int indexMinLastWriteTime = -1;
                    // A linear scan finds the oldest file; the index check makes the first file
                    // the starting candidate whatever its time.
                    for (int index = 0; index < recentLogFiles.Count; index++)
                    {
                        DateTime lastWriteTime = recentLogFiles[index].LastWriteTime.ToUniversalTime();
                        if (indexMinLastWriteTime == -1 || lastWriteTime < minLastWriteTime)
                        {
                            minLastWriteTime = lastWriteTime;
                            indexMinLastWriteTime = index;
                        }
                    }

                    // don't delete todays log file
                    if (today.Day != minLastWriteTime.Day)
                    {
                        // delete the oldest one
                        FileInfo file = recentLogFiles[indexMinLastWriteTime];
                        // The total is reduced before logging, so the message reports usage after
                        // this deletion.
                        totalLength -= file.Length;

                        FileLog.WriteLine(this, string.Format(
                            "Disk usage {0}KB. Deleting log file {1}",
                            totalLength / 1024,
                            file.Name));

                        file.Delete();
                        recentLogFiles.RemoveAt(indexMinLastWriteTime);
                    }
                    else
                    {
                        // When the oldest file has today's day-of-month, the pass stops even if
                        // the total is still over the limit.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }
            // The flag is cleared even after an exception; the early return when no files are
            // found clears it before returning.
            m_working = false;
        }
    }

    /// <summary>
    /// Carries the JobCompleted callback given at construction. TemporalDataJob and SettingsJob add
    /// nothing else and only separate jobs into two kinds.
    /// </summary>
    public abstract class DatastoreJob
    {
        private JobCompleted m_completed;

        public DatastoreJob(JobCompleted jc)
        {
            m_completed = jc;
        }

        public JobCompleted Completed
        {
            get { return m_completed; }
        }
    }

    public abstract class TemporalDataJob : DatastoreJob
    {
        public TemporalDataJob(JobCompleted jc)
            : base(jc)
        {
        }
    }

    public abstract class SettingsJob : DatastoreJob
    {
        public SettingsJob(JobCompleted jc)
            : base(jc)
        {
        }
    }

    public class IniFileReader
    {
        /// <summary>
        /// Opens the file as ASCII and finds the first line equal to [Section], ignoring case, then
        /// the first later line starting with Key=, ignoring case. The key search runs to the end
        /// of the file, past later section headers. It returns the value's length and sets Value. A
        /// null or empty section or key, a missing file, section or key, an overlong value or any
        /// exception all return 0 with Value empty. An empty value (Key=) also returns 0.
        /// </summary>
        public static int GetString(out string Value, string Section, string Key, string FileName)
        {
            Value = "";
            try
            {
                if (Section == null || Key == null)
                    return 0;
                if (Section == "" || Key == "")
                    return 0;

                string sectionStart = "[" + Section + "]";
                string keyStart = Key + "=";

                if (!System.IO.File.Exists(FileName))
                    return 0;

                using (System.IO.StreamReader sr = new System.IO.StreamReader(FileName, Encoding.ASCII))
                {
                    string line;

                    // find section
                    bool sectionFound = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only trailing spaces, CR and LF are removed, so a header with leading
                        // spaces does not match.
                        line = line.TrimEnd(new char[] { (char)0x20, (char)0x0D, (char)0x0A });
                        if (line.Equals(sectionStart, StringComparison.OrdinalIgnoreCase))
                        {
                            sectionFound = true;
                            break;
                        }
                    }
                    if (!sectionFound)
                    {
                        // not found
                        return 0;
                    }

                    // find key
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Key lines are not trimmed: text after = is returned as is, including any
                        // trailing spaces.
                        if (line.StartsWith(keyStart, StringComparison.OrdinalIgnoreCase))
                        {
                            string val = line.Substring(keyStart.Length);
                            // Values of up to 254 characters are returned; one of 255 or more
                            // returns 0 and leaves Value empty.
                            if (val.Length < 255)
                            {
                                Value = val;
                                return val.Length;
                            }
                            else
                            {
                                return 0;
                            }

                        }
                    }
                    //not found
                    return 0;

                }
            }
            catch (Exception)
            {
                // couldn't open file
            }
            return 0;
        }
    }

}
