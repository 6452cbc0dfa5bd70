/*
 * Converts a double into engineering notation. CalculateExponent finds the power of ten, which is
 * split into a multiple of three plus a remainder of 0, 1 or 2; Normalize rounds the mantissa to
 * the requested significant digits, and the mantissa is then scaled by 10 raised to the remainder.
 * ValueToPrefixUnitsValue returns the scaled number, AppendUnit the unit text alone, and
 * ValueToPrefixUnitsCursorValue the formatted number with its prefix. Calls overwrite the public
 * exponent and remainder fields, and quotient when a prefix is picked.
 */
using System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary description for UnitsPrefix.
	/// </summary>
	
		public class UnitsPrefix
		{
			/// <summary>
			/// Written by the conversion methods as results of the last call; none of them reads
			/// these as input.
			/// </summary>
			public int exponent;
			public int quotient;
			public int remainder;
			/// <summary>
			/// Default only; each method that uses a precision takes its own argument, which hides
			/// this field.
			/// </summary>
			public short precision = 4;
			
		  
			private const string yocto = "y";
			private const string zepto = "z";
			private const string atto  = "a";
			private const string femto = "f";
			private const string pico  = "p";
			private const string nano  = "n";
			private const string micro = "µ";
			private const string milli = "m";
			private const string unity = " ";
			private const string kilo  = "k";
			private const string mega  = "M";
			private const string giga  = "G";
			private const string tera  = "T";
			private const string peta  = "P";
			private const string exa   = "E";
			private const string zetta = "Z";
			private const string yotta = "Y";
			public UnitsPrefix()
			{

			}
			/// <summary>
			/// Here we are normalizing the input value with respect to exponent.
			/// </summary>
		public double Normalize(double actualVal,short precision,int exponent)
		{
			// Divides by 10^exponent to get a mantissa from 1 up to below 10 for the exponent
			// CalculateExponent gives, then rounds half up to precision - 1 decimals. For 1234.5
			// with precision 4 and exponent 3: 1.2345, then floor(1234.5 + 0.5) / 1000 = 1.235.
			actualVal = actualVal * System.Math.Pow(10,-exponent);
			double val = System.Math.Pow(10,(precision - 1));

			actualVal = System.Math.Floor((actualVal * val) + 0.5000) / val;

			return actualVal;
		}

		/// <summary>
		/// Here we are calculating the exponent for the input value.
		/// </summary>
		public int CalculateExponent(double actualVal)
		{

			// Floor of the base-10 logarithm, so 0.5 gives -1 and 1234.5 gives 3; a logarithm
			// within 1e-10 of zero is snapped to 0 so a value a hair below 1 is not classed as
			// exponent -1.
			double _log = System.Math.Log10(actualVal);
			if (System.Math.Abs(_log) < 1e-10)
			{
				exponent = 0;
			}
			else
			{
				exponent = (int) Math.Floor(_log);
			}
			return exponent;
		}

		/// <summary>
		/// Here we are converting the input value into prefix value.
		/// </summary>
		public double ValueToPrefixUnitsValue(double actualValue,short precision,FormatType format)
		{
			
			// The sign is removed before the logarithm, which is undefined for negatives, and put
			// back on the result.
			bool flag = false;
			if (actualValue < 0.0)
			{
				actualValue = -actualValue;
				flag = true;
			}

			exponent = this.CalculateExponent(actualValue);
			// Adding 24 keeps the left operand non-negative for exponents down to -24, so C#'s
			// sign-keeping % yields 0, 1 or 2. Example: 45678 has exponent 4 and remainder 1,
			// normalises to 4.568 and is scaled by 10 to 45.68.
			remainder = (exponent + 24) % 3;
			actualValue = this.Normalize(actualValue, precision, exponent);
			switch (this.remainder)
			{
				case 0:
					precision = (short) (precision - 1);
					break;

				case 1:
					precision = (short) (precision - 2);
					actualValue = actualValue * 10.0;
					break;

				case 2:
					precision = (short) (precision - 3);
					actualValue = actualValue * 100.0;
					break;
			}
			if (flag)
			{
				actualValue = -actualValue;
			}
			return actualValue;

		}
		/// <summary>
		/// Here we are converting the input value into prefix value.
		/// </summary>
		public  string ValueToPrefixUnitsCursorValue(double actualValue,short precision, FormatType format, int noOfDecimals)
		{
			string sign;
			if (actualValue < 0.0)
			{
				sign = "-";
				actualValue = -actualValue;
			}
			else
			{
				sign = "";
			}

			// Zero skips the logarithm and is treated as exponent 0.
			exponent = (actualValue == 0.0) ? 0 : this.CalculateExponent(actualValue);
			remainder = (exponent + 24) % 3;
			actualValue = this.Normalize(actualValue, precision, exponent);
			switch (this.remainder)
			{
				case 0:
					precision = (short) (precision - 1);
					break;

				case 1:
					precision = (short) (precision - 2);
					actualValue = actualValue * 10.0;
					break;

				case 2:
					precision = (short) (precision - 3);
					actualValue = actualValue * 100.0;
					break;
			}
			string str;
			string overflowChars = sign;
			switch (format)
			{
				// Within exponents -24..24 the prefix is chosen by (exponent + 24) / 3, counting
				// steps from yocto, with a space for exponents 0..2; outside that range the E form
				// is used. Example: 0.5 has exponent -1 and remainder 2, its mantissa 5 becomes
				// 500, quotient is 7, and with noOfDecimals 2 the result is "500.00m" with the
				// culture's separator.
				case FormatType.Eng:
					if ((exponent < -24) || (exponent > 24))
					{
						// The "f" format with noOfDecimals fixes the number of decimal places; the
						// value is cast to float before formatting.
						str = "f" + noOfDecimals.ToString();
						overflowChars = (sign + ((float) actualValue).ToString(str, Thread.CurrentThread.CurrentCulture)) + "E" + exponent.ToString();
					}
					else
					{
						quotient = (exponent + 24) / 3;
						string suffix = "";
						switch (quotient)
						{
							case 0:
								suffix = "y";
								break;

							case 1:
								suffix = "z";
								break;

							case 2:
								suffix = "a";
								break;

							case 3:
								suffix = "f";
								break;

							case 4:
								suffix = "p";
								break;

							case 5:
								suffix = "n";
								break;

							case 6:
								suffix = "µ";
								break;

							case 7:
								suffix = "m";
								break;

							case 8:
								suffix = " ";
								break;

							case 9:
								suffix = "k";
								break;

							case 10:
								suffix = "M";
								break;

							case 11:
								suffix = "G";
								break;

							case 12:
								suffix = "T";
								break;

							case 13:
								suffix = "P";
								break;

							case 14:
								suffix = "E";
								break;

							case 15:
								suffix = "Z";
								break;

							case 16:
								suffix = "Y";
								break;

							default:
								suffix = " ";
								break;
						}

						str = "f" + noOfDecimals.ToString();
						string overflowChars1 = ((float) actualValue).ToString(str, Thread.CurrentThread.CurrentCulture);
						overflowChars = (sign + overflowChars1) + suffix;
					}
					break;

				case FormatType.Sci:
					break;

				case FormatType.Fix:
					break;
			}
			return overflowChars;
		}
		/// <summary>
		/// Appending prefix units with respect to input value.
		/// </summary>
		public string AppendUnit(double actualValue, short precision, FormatType format)
		{
			string overflowChars = "";

			// Zero has no prefix and yields an empty string.
			if (actualValue == 0)
			{
				return overflowChars;
			}

			if (actualValue < 0.0)
			{
				overflowChars = "-";
				actualValue = -actualValue;
			}
			else
			{
				overflowChars = "";
			}
			
			// Only the exponent decides the returned text.
			exponent = this.CalculateExponent(actualValue);
			remainder = (exponent + 24) % 3;
			switch (this.remainder)
			{
				case 0:
					precision = (short) (precision - 1);
					break;

				case 1:
					precision = (short) (precision - 2);
					actualValue = actualValue * 10.0;
					break;

				case 2:
					precision = (short) (precision - 3);
					actualValue = actualValue * 100.0;
					break;
			}
			switch (format)
			{
				case FormatType.Eng:
					// For Eng the result is the prefix letter from (exponent + 24) / 3, such as
					// "m" for 0.5 or "k" for 4500, or "E" plus the exponent outside -24..24.
					if ((exponent >= -24) && (exponent <= 24))
					{
						quotient = (exponent + 24) / 3;
						string suffix = "";
						switch (quotient)
						{
							case 0:
								suffix = "y";
								break;

							case 1:
								suffix = "z";
								break;

							case 2:
								suffix = "a";
								break;

							case 3:
								suffix = "f";
								break;

							case 4:
								suffix = "p";
								break;

							case 5:
								suffix = "n";
								break;

							case 6:
								suffix = "µ";
								break;

							case 7:
								suffix = "m";
								break;

							case 8:
								suffix = " ";
								break;

							case 9:
								suffix = "k";
								break;

							case 10:
								suffix = "M";
								break;

							case 11:
								suffix = "G";
								break;

							case 12:
								suffix = "T";
								break;

							case 13:
								suffix = "P";
								break;

							case 14:
								suffix = "E";
								break;

							case 15:
								suffix = "Z";
								break;

							case 16:
								suffix = "Y";
								break;

							default:
								suffix = " ";
								break;
						}
						overflowChars = (suffix);
					}
					else
					{
						overflowChars = ("E" + exponent.ToString());
					}
					break;

				case FormatType.Sci:
					break;

				case FormatType.Fix:
					break;
			}
			return overflowChars;
		}
	}
}
