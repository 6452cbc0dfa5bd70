/*
 * Builds short unit and reference labels from format codes, and converts between dB100 values and
 * linear values. Both label builders run the same scan: '0', '1' and '2' are codes and every other
 * character is copied into a fixed 25-character buffer, which is then trimmed to what was written.
 * The conversions treat dB100 as 1000·log10 of a power ratio, or 2000·log10 for amplitude, scaled
 * by dBToAbs. The GetAbsValueFromdB overloads go through LookupTable, while GetAbsValue and
 * GetdBValue use Math.Pow and Math.Log10.
 */
using System;
using System.Collections.Generic;


namespace PRIROLOR.BasicEnv.Application
{
    public class FormattingStrategy
    {
        /// <summary>
        /// Output buffer length; a label longer than 25 characters, including the 're ' prefix,
        /// throws IndexOutOfRangeException.
        /// </summary>
        const int ARRAY_SIZE = 25;

        public FormattingStrategy() { }


        /// <summary>
        /// Unit text is empty here, so a '1' code adds nothing.
        /// </summary>
        public string GetdBReference(string format, string refText)
        {
            return BuilddBReference(format, refText, "");
        }


        /// <summary>
        /// Writes 're ', then for each format character: '0' inserts refText, '1' inserts unitText,
        /// '2' inserts a superscript two, and anything else is copied. pin advances with every
        /// character, so it tracks i. E.g. format "02" with refText "x" gives "re x²".
        /// </summary>
        string BuilddBReference(string format, string refText, string unitText)
        {
            char[] outArray;
            // An empty format makes this length -1 and throws OverflowException before ToCharArray
            // can replace the array.
            char[] inArray = new char[(format.Length - 1)];
            inArray = format.ToCharArray();

            outArray = new char[ARRAY_SIZE];
            int i = 0, j = 0, pout = 0, pin = 0;
            string dBRefText = "re ";

            for (j = 0; j < dBRefText.Length; j++)
            {
                outArray[pout++] = dBRefText[j];
            }

            for (i = 0; i < format.Length; i++)
            {
                switch (format[i])
                {
                    case '0': // Insert ref text
                        for (j = 0; j < refText.Length; j++)
                        {
                            outArray[pout++] = refText[j];
                        }
                        pin++;
                        continue;
                    case '1':
                        // Insert unit text
                        for (j = 0; j < unitText.Length; j++)
                        {
                            outArray[pout++] = unitText[j];
                        }
                        pin++;
                        continue;
                    case '2':
                        outArray[pout++] = '²';
                        pin++;
                        continue;
                    default:
                        outArray[pout++] = inArray[pin++];
                        break;
                }
            }

            // The 25-character string still carries unused '\0' slots, which Remove cuts off at
            // pout.
            format = new string(outArray);
            format = format.Remove(pout, format.Length - pout);

            return format;
        }

        public string GetAbsUnit(string format)
        {
            return BuildAbsUnit(format, "");
        }

        /// <summary>
        /// Same scan as BuilddBReference without the prefix, and '0' is dropped instead of
        /// replaced, e.g. "02" gives "²".
        /// </summary>
        string BuildAbsUnit(string format, string unitText)
        {
            char[] outArray = new char[ARRAY_SIZE];
            char[] inArray = new char[(format.Length - 1)];
            inArray = format.ToCharArray();

            int i = 0, j = 0, pout = 0, pin = 0;

            for (i = 0; i < format.Length; i++)
            {
                switch (format[i])
                {
                    case '0':
                        pin++;
                        continue;
                    case '1':
                        // Insert unit text
                        for (j = 0; j < unitText.Length; j++)
                        {
                            outArray[pout++] = unitText[j];
                        }
                        pin++;
                        continue;
                    case '2':
                        outArray[pout++] = '²';
                        pin++;
                        continue;

                    default:
                        outArray[pout++] = inArray[pin++];
                        break;
                }
            }
            format = new string(outArray);
            format = format.Remove(pout, format.Length - pout);

            return format; ;
        }

        public double GetAbsValueFromdB(double dB100Value, TAmpOrPower amplitudeOrPower, double dBToAbs)
        {
            // Amplitude values are divided by 2000 and power values by 1000, giving a base-10 log;
            // e.g. 3000 as amplitude gives 1.5.
            dB100Value = (TAmpOrPower.AmplitudeUnit == amplitudeOrPower) ? (dB100Value / (2.0 * 1000.0)) : (dB100Value / (1.0 * 1000.0));
            double paramValue;

            // The integer part (1 in that example) indexes AntiLogRealValues. The fraction is
            // truncated to thousandths (500) and split into row 50, column 0 of AntiLogValues,
            // with the reciprocal taken when the fraction is not positive.
            int index = (int)dB100Value;
            dB100Value -= index;
            paramValue = (dB100Value > 0) ? (double)(dB100Value * 1e3) : (double)(-dB100Value * 1e3);
            paramValue = (dB100Value > 0) ? LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10] : 1.0 / LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10];
            // A positive integer part divides by AntiLogRealValues[index], a zero or negative one
            // multiplies by AntiLogRealValues[-index]; the result is then multiplied by dBToAbs.
            paramValue *= (index > 0) ? (1.0 / LookupTable.AntiLogRealValues[index]) : LookupTable.AntiLogRealValues[-index];

            return paramValue / (1.0 / dBToAbs);
        }

        /// <summary>
        /// Converts the first noOfLines entries in place, adding RoundingErrorFactor to each before
        /// the divide; dBToAbs is inverted once here, so the loop's final division multiplies by
        /// the original.
        /// </summary>
        public void GetAbsValueFromdB(double[] dB100Values, int noOfLines, double RoundingErrorFactor, TAmpOrPower amplitudeOrPower, double dBToAbs)
        {
            dBToAbs = 1.0 / dBToAbs;

            int divideFactor = (TAmpOrPower.AmplitudeUnit == amplitudeOrPower) ? (2 * 1000) : (1 * 1000);
            for (int i = 0; i < noOfLines; i++)
            {
                double dB100Value = dB100Values[i] + RoundingErrorFactor;
                dB100Value /= divideFactor;
                int index = (int)dB100Value;
                dB100Value -= index;
                double paramValue;
                if (dB100Value > 0)
                {
                    paramValue = (dB100Value * 1e3);
                    paramValue = LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10];
                }
                else
                {
                    paramValue = (-dB100Value * 1e3);
                    paramValue = 1.0 / LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10];
                }

                paramValue *= (index > 0) ? (1.0 / LookupTable.AntiLogRealValues[index]) : LookupTable.AntiLogRealValues[-index];

                dB100Values[i] = paramValue / dBToAbs;
            }
        }

        /// <summary>
        /// Same conversion over the inclusive index range lowerLimit..upperLimit; both limits must
        /// be valid indices.
        /// </summary>
        public void GetAbsValueFromdB(double[] dB100Values, int lowerLimit, int upperLimit, double RoundingErrorFactor, TAmpOrPower amplitudeOrPower, double dBToAbs)
        {
            dBToAbs = 1.0 / dBToAbs;

            int divideFactor = (TAmpOrPower.AmplitudeUnit == amplitudeOrPower) ? (2 * 1000) : (1 * 1000);
            for (int i = lowerLimit; i <= upperLimit; i++)
            {
                double dB100Value = dB100Values[i] + RoundingErrorFactor;
                dB100Value /= divideFactor;
                int index = (int)dB100Value;
                dB100Value -= index;
                double paramValue;
                if (dB100Value > 0)
                {
                    paramValue = (dB100Value * 1e3);
                    paramValue = LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10];
                }
                else
                {
                    paramValue = (-dB100Value * 1e3);
                    paramValue = 1.0 / LookupTable.AntiLogValues[(int)paramValue / 10, (int)paramValue % 10];
                }

                paramValue *= (index > 0) ? (1.0 / LookupTable.AntiLogRealValues[index]) : LookupTable.AntiLogRealValues[-index];

                dB100Values[i] = paramValue / dBToAbs;
            }
        }

        /// <summary>
        /// Exact form: 10^(value/1000), square-rooted for amplitude, times dBToAbs; e.g. 2000 as
        /// amplitude gives 10.
        /// </summary>
        public double GetAbsValue(double dB100Value, TAmpOrPower amplitudeOrPower, double dBToAbs)
        {
            double linValue;
            double tempVal =(double) dB100Value;
            linValue = Math.Pow(10.0,tempVal / 1e3);
            if (TAmpOrPower.AmplitudeUnit == amplitudeOrPower) linValue = Math.Sqrt(linValue);
            return linValue / (1.0 / dBToAbs);
        }
        /// <summary>
        /// Inverse of GetAbsValue: divide by dBToAbs, square for amplitude, then take 1000·log10.
        /// E.g. 10 as amplitude with dBToAbs 1 gives 2000, and an absValue of 0 gives negative
        /// infinity.
        /// </summary>
        public double GetdBValue(double absValue, TAmpOrPower amplitudeOrPower, double dBToAbs)
        {
            double dB100Value;
            double linValue = absValue / dBToAbs;
            if (TAmpOrPower.AmplitudeUnit == amplitudeOrPower)
                linValue *= linValue;
            dB100Value = (double)(1e3 * Math.Log10(linValue));
            return dB100Value;

        }
    }
}
