using System.Collections;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Result of one tone assessment: the tones found (<see cref="FFTToneData"/>), their count and
    /// the adjustment (penalty) of the most prominent tone.
    /// </summary>
    public class ToneObject
    {
        private ArrayList toneResultData = new ArrayList();
        private short toneCount;
        private float toneAdjustment;

        public ArrayList ToneResultData
        {
            get { return toneResultData; }
        }

        public short ToneCount
        {
            get { return toneCount; }
            set { toneCount = value; }
        }

        public float ToneAdjustment
        {
            get { return toneAdjustment; }
            set { toneAdjustment = value; }
        }
    }
}
