namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Tone assessment of a third-octave spectrum after the simplified method of ISO 1996-2:
    /// a band is tonal when its level exceeds the levels of both adjacent bands by more than the
    /// criterion of its frequency range. The low range runs up to LowMidFrequency, the mid range
    /// up to MidHighFrequency and the high range above it (defaults 125 Hz and 400 Hz with the
    /// criteria 15, 8 and 5 dB). Levels are in hundredths of a dB.
    /// </summary>
    public class CPBToneISO
    {
        /// <summary>
        /// Frequency index of the first band: 6.3 Hz with extended low frequency, 12.5 Hz otherwise.
        /// </summary>
        private const int EXTENDED_LOW_FIRST_BAND = 8;
        private const int NORMAL_FIRST_BAND = 11;

        private static CPBToneISO instance;
        private static CPBToneISO viewerInstance;

        private bool isExtendedLowFrequencyOn;
        private double lowMidFrequency = 125.0;
        private double midHighFrequency = 400.0;
        private double lowBandCriterion = 15.0;
        private double midBandCriterion = 8.0;
        private double highBandCriterion = 5.0;

        private CPBToneISO()
        {
        }

        /// <summary>
        /// The calculator of the measurement.
        /// </summary>
        public static CPBToneISO Instance()
        {
            if (instance == null)
            {
                instance = new CPBToneISO();
            }
            return instance;
        }

        /// <summary>
        /// The calculator of the viewer, set up apart from the measurement's.
        /// </summary>
        public static CPBToneISO ViewerInstance()
        {
            if (viewerInstance == null)
            {
                viewerInstance = new CPBToneISO();
            }
            return viewerInstance;
        }

        public bool IsExtendedLowFrequencyOn
        {
            get { return isExtendedLowFrequencyOn; }
            set { isExtendedLowFrequencyOn = value; }
        }

        /// <summary>
        /// Frequency index of the first band of the assessed spectrum.
        /// </summary>
        public int BandValue
        {
            get { return isExtendedLowFrequencyOn ? EXTENDED_LOW_FIRST_BAND : NORMAL_FIRST_BAND; }
        }

        /// <summary>
        /// Highest band (Hz) of the low range.
        /// </summary>
        public double LowMidFrequency
        {
            get { return lowMidFrequency; }
            set { lowMidFrequency = value; }
        }

        /// <summary>
        /// Highest band (Hz) of the mid range.
        /// </summary>
        public double MidHighFrequency
        {
            get { return midHighFrequency; }
            set { midHighFrequency = value; }
        }

        /// <summary>
        /// Level difference (dB) a band of the low range must exceed.
        /// </summary>
        public double LowBandCriterion
        {
            get { return lowBandCriterion; }
            set { lowBandCriterion = value; }
        }

        public double MidBandCriterion
        {
            get { return midBandCriterion; }
            set { midBandCriterion = value; }
        }

        public double HighBandCriterion
        {
            get { return highBandCriterion; }
            set { highBandCriterion = value; }
        }

        /// <summary>
        /// Sets toneResult[i] to 1 for each tonal band of spectrum and to 0 for the others, and
        /// returns the number of tonal bands. The first and last bands, and bands next to an
        /// undefined value, have no two neighbours and are never tonal.
        /// </summary>
        public int DoToneAssessment(ref short[] toneResult, short[] spectrum)
        {
            if (toneResult == null || toneResult.Length != spectrum.Length)
            {
                toneResult = new short[spectrum.Length];
            }
            short firstBand = (short)BandValue;
            short lastLowBand = LookUpTable.FrequencyToId(lowMidFrequency, ref firstBand);
            short lastMidBand = LookUpTable.FrequencyToId(midHighFrequency, ref firstBand);
            int toneCount = 0;

            for (int i = 0; i < spectrum.Length; i++)
            {
                toneResult[i] = 0;
                if (i == 0 || i == spectrum.Length - 1 || spectrum[i] == CalculationSupport.No_Data
                    || spectrum[i - 1] == CalculationSupport.No_Data || spectrum[i + 1] == CalculationSupport.No_Data)
                {
                    continue;
                }
                double criterion = (i <= lastLowBand) ? lowBandCriterion : (i <= lastMidBand) ? midBandCriterion : highBandCriterion;
                if (spectrum[i] - spectrum[i - 1] > criterion * 100 && spectrum[i] - spectrum[i + 1] > criterion * 100)
                {
                    toneResult[i] = 1;
                    toneCount++;
                }
            }
            return toneCount;
        }
    }
}
