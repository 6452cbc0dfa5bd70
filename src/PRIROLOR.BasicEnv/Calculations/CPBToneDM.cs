namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// DM tone assessment of an unweighted (Z) third-octave spectrum: a band is tonal when its
    /// level exceeds the levels of both adjacent bands by more than the criterion of its range
    /// (15 dB up to 125 Hz, 8 dB up to 400 Hz, 5 dB above) and, where the reference gives a
    /// hearing threshold (20 Hz to 12.5 kHz), lies above the hearing threshold of the selected
    /// reference, so an inaudible band is no tone. Levels are in hundredths of a dB.
    /// </summary>
    public class CPBToneDM
    {
        /// <summary>
        /// Reference of the hearing threshold: ISO 226 of 1987 (free field), of 2003 (free field),
        /// or the diffuse-field threshold used with ECMA-418.
        /// </summary>
        public enum ToneISO226RefVersion
        {
            ISO226_1987,
            ISO226_2003,
            ISO226_ECMA418
        }

        /// <summary>
        /// Frequency index of the first band: 6.3 Hz with extended low frequency, 12.5 Hz otherwise.
        /// </summary>
        private const int EXTENDED_LOW_FIRST_BAND = 8;
        private const int NORMAL_FIRST_BAND = 11;

        private const double LOW_MID_FREQUENCY = 125.0;
        private const double MID_HIGH_FREQUENCY = 400.0;
        private const double LOW_BAND_CRITERION = 1500;
        private const double MID_BAND_CRITERION = 800;
        private const double HIGH_BAND_CRITERION = 500;

        /// <summary>
        /// Frequency index of the first entry of the threshold tables (20 Hz); the last entry is
        /// 12.5 kHz.
        /// </summary>
        private const int THRESHOLD_FIRST_BAND = 13;

        /// <summary>
        /// Hearing thresholds in dB at the third-octave centres 20 Hz to 12.5 kHz.
        /// </summary>
        private static readonly double[] thresholdISO226_1987 = {
            74.3, 65.0, 56.3, 48.4, 41.7, 35.5, 29.8, 25.1, 20.7, 16.8, 13.8, 11.2, 8.9, 7.2, 6.0,
            5.0, 4.4, 4.2, 3.7, 2.6, 1.0, -1.2, -3.6, -3.9, -1.1, 6.6, 15.3, 16.4, 11.6 };
        private static readonly double[] thresholdISO226_2003 = {
            78.5, 68.7, 59.5, 51.1, 44.0, 37.5, 31.5, 26.5, 22.1, 17.9, 14.4, 11.4, 8.6, 6.2, 4.4,
            3.0, 2.2, 2.4, 3.5, 1.7, -1.3, -4.2, -6.0, -5.4, -1.5, 6.0, 12.6, 13.9, 12.3 };
        private static readonly double[] thresholdDiffuseField = {
            78.5, 68.7, 59.5, 51.1, 44.0, 37.5, 31.5, 26.5, 22.0, 17.9, 14.4, 11.3, 8.4, 5.8, 3.8,
            2.1, 1.0, 0.8, 1.9, 0.5, -1.5, -3.1, -4.0, -3.8, -1.8, 2.5, 6.8, 8.4, 14.4 };

        private static CPBToneDM instance;
        private static CPBToneDM viewerInstance;

        private bool isExtendedLowFrequencyOn;
        private ToneISO226RefVersion toneISO226Version = ToneISO226RefVersion.ISO226_2003;

        private CPBToneDM()
        {
        }

        /// <summary>
        /// The calculator of the measurement.
        /// </summary>
        public static CPBToneDM Instance()
        {
            if (instance == null)
            {
                instance = new CPBToneDM();
            }
            return instance;
        }

        /// <summary>
        /// The calculator of the viewer, set up apart from the measurement's.
        /// </summary>
        public static CPBToneDM ViewerInstance()
        {
            if (viewerInstance == null)
            {
                viewerInstance = new CPBToneDM();
            }
            return viewerInstance;
        }

        public bool IsExtendedLowFrequencyOn
        {
            get { return isExtendedLowFrequencyOn; }
            set { isExtendedLowFrequencyOn = value; }
        }

        public ToneISO226RefVersion ToneISO226Version
        {
            get { return toneISO226Version; }
            set { toneISO226Version = value; }
        }

        /// <summary>
        /// Frequency index of the first band of the assessed spectrum.
        /// </summary>
        public int BandValue
        {
            get { return isExtendedLowFrequencyOn ? EXTENDED_LOW_FIRST_BAND : NORMAL_FIRST_BAND; }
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
            short lastLowBand = LookUpTable.FrequencyToId(LOW_MID_FREQUENCY, ref firstBand);
            short lastMidBand = LookUpTable.FrequencyToId(MID_HIGH_FREQUENCY, ref firstBand);
            double[] threshold = (toneISO226Version == ToneISO226RefVersion.ISO226_1987) ? thresholdISO226_1987
                : (toneISO226Version == ToneISO226RefVersion.ISO226_2003) ? thresholdISO226_2003 : thresholdDiffuseField;
            int toneCount = 0;

            for (int i = 0; i < spectrum.Length; i++)
            {
                toneResult[i] = 0;
                if (i == 0 || i == spectrum.Length - 1 || spectrum[i] == CalculationSupport.No_Data
                    || spectrum[i - 1] == CalculationSupport.No_Data || spectrum[i + 1] == CalculationSupport.No_Data)
                {
                    continue;
                }
                double criterion = (i <= lastLowBand) ? LOW_BAND_CRITERION : (i <= lastMidBand) ? MID_BAND_CRITERION : HIGH_BAND_CRITERION;
                if (spectrum[i] - spectrum[i - 1] <= criterion || spectrum[i] - spectrum[i + 1] <= criterion)
                {
                    continue;
                }
                int thresholdIndex = firstBand + i - THRESHOLD_FIRST_BAND;
                if (thresholdIndex >= 0 && thresholdIndex < threshold.Length && spectrum[i] <= threshold[thresholdIndex] * 100)
                {
                    continue;
                }
                toneResult[i] = 1;
                toneCount++;
            }
            return toneCount;
        }
    }
}
