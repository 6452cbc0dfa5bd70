using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Handles conversion from goal settings to coefficients to be used in the Frontend digital filters and other convertions
    /// as to transform voltage to dB etc.
    /// </summary>
    internal class Conversions
    {
        ///<summary>
        /// Converts from hundredths of a dB to a value
        /// </summary>
        static public float Db100ToFloat(short valueshort, float sensitivity)
        {
            // Adds 134.19 and the sensitivity in dB relative to 1e-12, then converts back to
            // linear with a 1e-12 reference. Example: 0 with sensitivity 1e-12 gives 134.19 dB,
            // about 26.2.
            float Value = (float)valueshort / 100;
            Value += 134.19f + (float)(10 * Math.Log10(sensitivity / 1e-12));
            Value = (float)(1e-12 * Math.Pow(10, Value / 10));
            return Value;
        }

        static public int FrequencyToFraction(float frequency)
        {
            // Limits the frequency to 0.01 to 24000 Hz, then scales it as a fraction of 48 kHz
            // over 2^24. Example: 1000 Hz gives 349525, and 24000 Hz gives 8388608.
            frequency = Math.Max(frequency, 0.01f);
            frequency = Math.Min(frequency, 24000);
            frequency /= 48000;
            frequency *= 0x1000000;
            frequency = (float)Math.Round(frequency);
            return (int)frequency;
        }

        static public int GainDbToFraction(float gain)
        {
            gain = (float)Math.Pow(10, gain / 20);
            return GainVoltsToFraction(gain);
        }

        static public int GainVoltsToFraction(float gain)
        {
            // Full scale is reached at sqrt(10), so 10 dB gives 8388607. Negative values and
            // values below 1e-5 after scaling give 0.
            gain /= (float)Math.Sqrt(10);

            gain = Math.Min(gain, 1);
            if (gain < 0.00001f) gain = 0;
            gain *= 0x800000 - 1;
            return (int)gain;
        }

        //**********
        //because for very low spl, Overload Leq is reported as 0 from Blueface
        static public float OverloadDbToFloat(Byte H, Byte M)
        {
            // H is the high byte and M the low byte of a signed value in thousandths, so the
            // result is 10^(value/1000). Example: 0,0 gives 1.0. Results below 2e-5 become 0.
            UInt16 valueuint = (UInt16)(H * 256);
            valueuint += M;
            short valueshort = (short)valueuint;
            float Value = (float)Math.Pow(10, (double)valueshort / 1000);
            Value = Value < 0.00002f ? 0.0f : Value;
            return Value;
        }
        //**********
    }

    internal abstract class FilterCoefficientsBase
    {
        protected UInt32[] coefficients;
        protected int noCoefficients;

        /// <summary>
        /// Returns a copy of block index, where each block is noCoefficients consecutive entries.
        /// The block must lie inside coefficients.
        /// </summary>
        public UInt32[] FilterCoefficients(int index)
        {
            UInt32[] indexCoefficients = new UInt32[this.noCoefficients];

            for (int i = 0; i < this.noCoefficients; i++)
            {
                indexCoefficients[i] = this.coefficients[i + this.noCoefficients * index];
            }

            return indexCoefficients;
        }
    }
}
