namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// One tone of a tone assessment. Lines are spectrum line indices, frequencies are in Hz and
    /// levels are in hundredths of a dB.
    /// </summary>
    public class FFTToneData
    {
        public short ToneLineIndex;
        public float ToneFrequency;
        public bool IsMostProminentTone;

        public float CriticalBandCentreFrequency;
        public float CriticalBandWidth;
        public short CriticalBandStartIndex;
        public short CriticalBandEndIndex;
        public float CriticalBandStartFrequency;
        public float CriticalBandEndFrequency;

        public float PureToneLevel;
        public float TotalToneLevel;
        public float MaskingNoiseLevel;
        public float Audibility;
    }
}
