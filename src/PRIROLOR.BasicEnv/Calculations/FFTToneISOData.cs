/*
 * Holds the per-tone results of a tonality evaluation as a plain mutable record. It stores the
 * frequency and levels of one tone, the bounds of the critical band around it, its masking noise
 * level and audibility, and a flag for the most prominent tone. Nothing is computed or checked
 * here: each property only reads or writes its backing field. Whatever code fills an instance must
 * keep related values consistent. The spectral line indexes are internal, so only code in the same
 * assembly can read or set them.
 */
namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// This is the ISO DEFINITION of a tone
    /// </summary>
    public class FFTToneISOData
    {
        #region Private Instance Fields

        /// <summary>
        /// These values are set only through the public properties below, and none is derived from
        /// another. Changing the band start or end frequency, for example, leaves the band width
        /// and centre frequency as they were.
        /// </summary>
        private float toneFrequency;
        private float totaltoneLevel;
        private float puretoneLevel;
        private float criticalBandEndFrequency;
        private float criticalBandStartFrequency;
        private float maskingNoiseLevel;
        private float audibility;
        private float criticalBandWidth;

        /// <summary>
        /// As a short, this index holds values only up to 32767.
        /// </summary>
        private short toneLineIndex;    // Tone line index
        /// <summary>
        /// Setting this flag on one instance does not clear it on any other instance, so code that
        /// fills a set of tones must make sure only one is marked.
        /// </summary>
        private bool isMostProminentTone;
        private float criticalBandCentreFrequency;
        /// <summary>
        /// The start and end line indexes are kept apart from the start and end frequencies, and
        /// the class does not tie the two pairs together.
        /// </summary>
        private short criticalBandStartIndex;
        private short criticalBandEndIndex;

        #endregion

        #region Public Instance Constructors

        /// <summary>
        /// Constructor to init all fields to zero
        /// </summary>
        public FFTToneISOData ()
        {
            // Each assignment here repeats the value C# already gives an unset field. The
            // criticalBandWidth and criticalBandCentreFrequency fields are not listed but still
            // start at zero for the same reason.
            this.toneFrequency = 0;
            this.totaltoneLevel = 0;
            this.puretoneLevel = 0;
            this.criticalBandEndFrequency = 0;
            this.criticalBandStartFrequency = 0;
            this.maskingNoiseLevel = 0;
            this.audibility = 0;
            this.isMostProminentTone = false;
            this.toneLineIndex = 0;
            this.criticalBandStartIndex = 0;
            this.criticalBandEndIndex = 0;
        }

        #endregion

        #region Public Properties Methods


        /// <summary>
        /// Returns the Tone frequency.
        /// </summary>
        public float ToneFrequency
        {
            get
            {
                return this.toneFrequency;
            }

            set
            {
                this.toneFrequency = value;
            }
        }

        /// <summary>
        /// Returns the Totaltone level.
        /// </summary>
        public float TotalToneLevel
        {
            get
            {
                return this.totaltoneLevel;
            }

            set
            {
                this.totaltoneLevel = value;
            }
        }

        /// <summary>
        /// Returns the Puretone level.
        /// </summary>
        public float PureToneLevel
        {
            get
            {
                return this.puretoneLevel;
            }

            set
            {
                this.puretoneLevel = value;
            }
        }

        /// <summary>
        /// Returns the Audibility.
        /// </summary>
        public float Audibility
        {
            get
            {
                return this.audibility;
            }

            set
            {
                this.audibility = value;
            }
        }

        /// <summary>
        /// Returns the MaskingNoiseLevel.
        /// </summary>
        public float MaskingNoiseLevel
        {
            get
            {
                return this.maskingNoiseLevel;
            }

            set
            {
                this.maskingNoiseLevel = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandStartFrequency.
        /// </summary>
        public float CriticalBandStartFrequency
        {
            get
            {
                return this.criticalBandStartFrequency;
            }

            set
            {
                this.criticalBandStartFrequency = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandEndFrequency.
        /// </summary>
        public float CriticalBandEndFrequency
        {
            get
            {
                return this.criticalBandEndFrequency;
            }

            set
            {
                this.criticalBandEndFrequency = value;
            }
        }

        /// <summary>
        /// Returns the IsMostProminentTone.
        /// </summary>
        public bool IsMostProminentTone
        {
            get
            {
                return this.isMostProminentTone;
            }

            set
            {
                this.isMostProminentTone = value;
            }
        }

        /// <summary>
        /// Returns the ToneLineIndex.
        /// </summary>
        internal short ToneLineIndex
        {
            // Internal, so this line index is visible only inside the assembly and stays out of
            // the public surface that exposes the frequencies.
            get
            {
                return this.toneLineIndex;
            }

            set
            {
                this.toneLineIndex = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandWidth.
        /// </summary>
        public float CriticalBandWidth
        {
            get
            {
                return this.criticalBandWidth;
            }

            // The value is stored as given. A caller that sets the start frequency to 900 and the
            // end to 1100 still reads a width of 0 here until it sets 200 itself.
            set
            {
                this.criticalBandWidth = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandCentreFrequency.
        /// </summary>
        public float CriticalBandCentreFrequency
        {
            get
            {
                return this.criticalBandCentreFrequency;
            }

            // Not computed from the band bounds either, so it stays 0 after construction until
            // something assigns it.
            set
            {
                this.criticalBandCentreFrequency = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandStartIndex.
        /// </summary>
        internal short CriticalBandStartIndex
        {
            get
            {
                return this.criticalBandStartIndex;
            }

            // No check keeps the start index at or below the end index, or inside the spectrum
            // that the index refers to.
            set
            {
                this.criticalBandStartIndex = value;
            }
        }

        /// <summary>
        /// Returns the CriticalBandEndIndex.
        /// </summary>
        internal short CriticalBandEndIndex
        {
            get
            {
                return this.criticalBandEndIndex;
            }

            set
            {
                this.criticalBandEndIndex = value;
            }
        }

        #endregion
    }
}
