using System;
using System.Globalization;
using System.Xml;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// One microphone of a phase-matched sound intensity pair. The file of each part names the
    /// other part by its Id.
    /// </summary>
    public class PersistentDataMicrophonePartTransducer : PersistentDataMicrophoneTransducer, IPersistentDataMicrophonePartTransducer
    {
        /// <summary>Spacer length, in metres, that the stored intensity indices refer to.</summary>
        private const double referenceSpacer = 0.006;

        /// <summary>Marks a band without a value, as the intensity calculations do.</summary>
        private const short noValue = short.MinValue;

        /// <summary>
        /// Pressure-residual intensity indices that a part has before it is calibrated, for a
        /// 6 mm spacer: 18 octave and 54 third-octave entries (two per band, as the calibration
        /// writes them), all without a value, since no default spectrum is known.
        /// </summary>
        public static readonly short[] PressureResidualIntensityIndexOctaves6mm = NoValues(18);
        public static readonly short[] PressureResidualIntensityIndexThirdOctave6mm = NoValues(54);

        private static short[] NoValues(int count)
        {
            short[] values = new short[count];
            for (int i = 0; i < count; i++)
                values[i] = noValue;
            return values;
        }

        private MicrophonePartType part = MicrophonePartType.NonePart;
        private string otherPartId = "";
        private double acousticPhaseCorrection;

        /// <summary>
        /// Pressure-residual intensity indices (in 0.01 dB) measured with the spacer length given,
        /// from the values that refer to a 6 mm spacer: the index rises by 10 lg(d / 6 mm).
        /// </summary>
        public static short[] CorrectionFrom6mm(short[] values6mm, double spacer)
        {
            return Correct(values6mm, 1000.0 * Math.Log10(spacer / referenceSpacer));
        }

        /// <summary>
        /// The inverse of CorrectionFrom6mm: indices measured with the spacer given, referred to
        /// a 6 mm spacer.
        /// </summary>
        public static short[] CorrectionTo6mm(short[] values, double spacer)
        {
            return Correct(values, -1000.0 * Math.Log10(spacer / referenceSpacer));
        }

        private static short[] Correct(short[] values, double offset)
        {
            if (values == null)
                return null;
            short[] result = new short[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = values[i] == noValue ? noValue : (short)Math.Max(short.MinValue + 1, Math.Min(short.MaxValue, Math.Round(values[i] + offset)));
            return result;
        }

        internal PersistentDataMicrophonePartTransducer(PersistentDataTransducerDatabase transducerDatabase, string fileName)
            : base(transducerDatabase, fileName)
        {
        }

        internal PersistentDataMicrophonePartTransducer(PersistentDataTransducerDatabase transducerDatabase, IStorageFile file)
            : base(transducerDatabase, file)
        {
        }

        public PersistentDataMicrophonePartTransducer OtherPart
        {
            get { return otherPartId == "" ? null : TransducerDatabase.GetTransducerById(otherPartId) as PersistentDataMicrophonePartTransducer; }
            set
            {
                string id = value == null ? "" : value.Id;
                if (otherPartId != id)
                    Change(delegate { otherPartId = id; });
            }
        }

        public MicrophonePartType Part
        {
            get { return part; }
            set { if (part != value) Change(delegate { part = value; }); }
        }

        public MicrophonePairType MicrophonePair
        {
            get
            {
                switch (MicrophoneType)
                {
                    case MicrophoneType.M4197: return MicrophonePairType.Type4197;
                    case MicrophoneType.M4181: return MicrophonePairType.Type4181;
                    case MicrophoneType.M4939: return MicrophonePairType.Type4178;
                    default: return MicrophonePairType.NoOfMicrophonePairs;
                }
            }
        }

        public double AcousticPhaseCorrection
        {
            get { return acousticPhaseCorrection; }
            set { if (acousticPhaseCorrection != value) Change(delegate { acousticPhaseCorrection = value; }); }
        }

        internal override void ExtraSaveTransducerData(XmlTextWriter writer, bool instrumentIsFull)
        {
            base.ExtraSaveTransducerData(writer, instrumentIsFull);
            writer.WriteElementString("Part", part.ToString());
            writer.WriteElementString("OtherPartId", otherPartId);
            writer.WriteElementString("AcousticPhaseCorrection", acousticPhaseCorrection.ToString("R", CultureInfo.InvariantCulture));
        }

        internal override bool ExtraReadTransducerData(BKXmlTextReader reader, string nodeName)
        {
            switch (nodeName)
            {
                case "Part":
                    part = (MicrophonePartType)Enum.Parse(typeof(MicrophonePartType), ReadText(reader));
                    return true;
                case "OtherPartId":
                    otherPartId = ReadText(reader);
                    return true;
                case "AcousticPhaseCorrection":
                    acousticPhaseCorrection = double.Parse(ReadText(reader), CultureInfo.InvariantCulture);
                    return true;
            }
            return base.ExtraReadTransducerData(reader, nodeName);
        }
    }
}
