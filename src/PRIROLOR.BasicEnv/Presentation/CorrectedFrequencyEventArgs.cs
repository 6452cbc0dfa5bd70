/*
 * Event data carrying a corrected amplitude (double), a graph number and a corrected frequency
 * (float), which the constructor copies into public fields without any checks.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CorrectedFrequencyEventArgs : EventArgs
    {
        public double correctedAmplitude;
        public int GraphNumber;
        public float correctedFrequencyValue;

        public CorrectedFrequencyEventArgs(double corrected_Amplitude, int graphNumber, float corrected_Frequency)
        {
            correctedAmplitude = corrected_Amplitude;
            this.GraphNumber = graphNumber;
            correctedFrequencyValue = corrected_Frequency;
        }
    }
}
