/*
 * Supplies unit conversions for a measurement application and a launcher that hands a software
 * update to a separate program. UnitWithCustomConversion looks up a per-target conversion object
 * before falling back to its base unit. The vibration-based conversions all feed one static
 * VibrationUnitConversionScaled, so every call reconfigures it from the instance's display state
 * and the target unit's UnitUserObjectForUnitConversion before converting. The Kelvin and
 * percentage conversions do their own arithmetic, and the percentage one also uses the shared
 * converter to rescale its maximum. UpdateSoftware writes settings and copies the updater into a
 * work folder, starts it, and after restart reads its result file, archives its logs and deletes
 * the folder.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Application;


namespace PRIROLOR.BasicEnv.Application
{
    public class UnitWithCustomConversion : PRIROLOR.Platform.Utility.Unit
    {
        /// <summary>
        /// Maps a target IUnit to the IUnitConversion to use for it; keys match through the unit's
        /// own Equals and GetHashCode.
        /// </summary>
        Hashtable customConversions = new Hashtable();

        public UnitWithCustomConversion(BKXmlTextReader xmlReader) : base(xmlReader)
        {
        }

        public UnitWithCustomConversion(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public UnitWithCustomConversion(PRIROLOR.Platform.Utility.Unit unit) : base(unit)
        {
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if a conversion for this target is already
        /// registered, and ArgumentNullException for a null target, so each target can be
        /// registered only once.
        /// </summary>
        public void AddCustomCoversion(IUnit unitTo, IUnitConversion customConversion)
        {
            customConversions.Add(unitTo, customConversion);
        }

        /// <summary>
        /// A registered custom conversion takes precedence; any other target gets the base unit's
        /// conversion.
        /// </summary>
        public override IUnitConversion Conversion(IUnit unitTo)
        {
            if (customConversions.Contains(unitTo) == false)
            {
                return base.Conversion(unitTo);
            }
            else
            {
                return (IUnitConversion)customConversions[unitTo];
            }
        }
    }


	/// <summary>
	/// Base for the custom conversions below; subclasses replace both conversion directions and,
	/// where needed, the unit properties.
	/// </summary>
	public abstract class CustomUnitConversion : UnitConversionScaled
	{
        public override IUnit UnitTo
        {
            get
            {
                return base.UnitTo;
            }
            set
            {
                base.UnitTo = value;
            }
        }

		public CustomUnitConversion(IUnit unitFrom, IUnit unitTo) : base(unitFrom, unitTo)
		{
		}

		public override double ConvertFrom(double numberTo)
		{
			return 0;
		}

		public override double ConvertTo(double numberFrom)
		{
			return 0;
		}
    }

	/// <summary>
	/// Converts vibration and sound values between engineering and dB units through the shared
	/// static converter, choosing spectrum and axis modes from the text of the units set on it.
	/// </summary>
	public class VibrationUnitCustomConversion : CustomUnitConversion
	{
		IUnit unitTo;
		IUnit unitFrom;
		/// <summary>
		/// Display mode derived from the unit texts by the UnitTo and UnitFrom setters and copied
		/// into the shared converter by InitializeUnitConversion.
		/// </summary>
		protected SpectrumDisplay spectrumDisplayType;
		/// <summary>
		/// Engineering unless a dB unit text is set; ConvertTo chooses its path on this value.
		/// </summary>
		protected YaxisDisplay yAxisDisplay = YaxisDisplay.Engineering;
		protected Scaling scalingType = Scaling.RMS;
		/// <summary>
		/// One converter instance shared by every object of this class and its subclasses, so each
		/// conversion must set its modes again before use.
		/// </summary>
		public static VibrationUnitConversionScaled vucs;

        /// <summary>
        /// The shared converter exists before any instance is made, so the unit setters can write
        /// to it.
        /// </summary>
        static VibrationUnitCustomConversion()
        {
            vucs = new VibrationUnitConversionScaled();
        }

        public override IUnit UnitTo
        {
            get
            {
                return unitTo;
            }

            set
            {
                unitTo = value;

                // The last unit set on either setter decides the modes; for example, setting
                // "(in/s)²" gives Velocity with the Engineering axis, and "dB100" gives the dB
                // axis while leaving the spectrum type as it was.
                switch (unitTo.UnitText)
                {
                    case "dB":
                    case "dB100":
                        yAxisDisplay = YaxisDisplay.dB;
                        break;
                    case "Pa":
                    case "m/s²":
                    case "(m/s²)²":                
                    case "(m/s²)²/Hz":
                    case "(m/s²)² s/Hz":
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;
                    case "m/s":
                    case "(m/s)²":
                    case "(m/s)² s/Hz":
                    case "(m/s)²/Hz":
                    case "in/s":
                    case "(in/s)²":
                    case "(in/s)²/Hz":
                    case "(in/s)² s/Hz":
                        spectrumDisplayType = SpectrumDisplay.Velocity;
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;
                    case "m":
                    case "m²":
                    case "m² s/Hz":
                    case "m²/Hz":
                    case "Mil":
                    case "Mil²":
                    case "Mil² s/Hz":
                    case "Mil²/Hz":
                        spectrumDisplayType = SpectrumDisplay.Displacement;
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;
                    case "V/g":
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;                   
                    case "V":
                    case "V²":                
                    case "V²/Hz":
                    case "V² s/Hz":
                        // Voltage units write their spectrum type straight to the shared
                        // converter, not to the instance field that InitializeUnitConversion
                        // copies from.
                        vucs.SpectrumDisplayType = SpectrumDisplay.Voltage;
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;                    
                    case "g":
                    case "g²":
                    case "g²/Hz":
                    case "g² s/Hz":
                        yAxisDisplay = YaxisDisplay.Engineering;
                        break;
                    // Percent leaves both the spectrum type and the axis mode as they were.
                    case "%":                       
                        break;
                    // Any unit text not listed selects Acceleration but leaves the axis mode
                    // unchanged.
                    default:
                        spectrumDisplayType = SpectrumDisplay.Acceleration;                       
                        break;
                }
            }
        }

        public override IUnit UnitFrom
        {
            get
            {
                return unitFrom;
            }

            set
            {
                unitFrom = value;

                // Unlike the UnitTo setter, this switch changes the axis mode only for dB units,
                // so a source unit otherwise affects only the spectrum type.
                switch (unitFrom.UnitText)
                {
                    case "dB":
                    case "dB100":
                        yAxisDisplay = YaxisDisplay.dB;
                        break;
                    case "m/s²":
                    case "(m/s²)²":
                    case "(m/s²)²/Hz":
                    case "(m/s²)² s/Hz":
                        spectrumDisplayType = SpectrumDisplay.Acceleration;
                        break;
                    case "m/s":
                    case "(m/s)²":
                    case "(m/s)² s/Hz":
                    case "(m/s)²/Hz":
                    case "in/s":
                    case "(in/s)²":
                    case "(in/s)²/Hz":
                    case "(in/s)² s/Hz":
                        spectrumDisplayType = SpectrumDisplay.Velocity;
                        break;
                    case "m":
                    case "m²":
                    case "m² s/Hz":
                    case "m²/Hz":
                    case "Mil":
                    case "Mil²":
                    case "Mil² s/Hz":
                    case "Mil²/Hz":
                        spectrumDisplayType = SpectrumDisplay.Displacement;
                        break;
                    case "V":
                    case "V²":
                    case "V²/Hz":
                    case "V² s/Hz":
                        vucs.SpectrumDisplayType = SpectrumDisplay.Voltage;
                        break;
                    // The percent, V/g and g-based unit texts leave every mode unchanged.
                    case "%":
                        break;
                    case "V/g":
                        break;
                    case "g":
                        break;
                    case "g²":
                        break;
                    case "g²/Hz":
                        break;
                    case "g² s/Hz":
                        break;
                    // An unlisted source unit writes Acceleration to the shared converter rather
                    // than to the instance field.
                    default:
                        vucs.SpectrumDisplayType = SpectrumDisplay.Acceleration;  
                        break;
                }
                
            }
        }

		public VibrationUnitCustomConversion(IUnit unitFrom, IUnit unitTo) : base(unitFrom, unitTo)
		{
		}
        /// <summary>
        /// Copies this instance's axis and spectrum modes into the shared converter, then applies
        /// settings from the target unit's user object; a user object of any other type causes an
        /// InvalidCastException on the cast.
        /// </summary>
        protected void InitializeUnitConversion()
        {
            vucs.YAxisDisplay = yAxisDisplay;
            vucs.SpectrumDisplayType = spectrumDisplayType;
            vucs.PostWeightingType = PostWeighting.Z;
            vucs.ScalingType = Scaling.RMS;
            // Without a user object the converter keeps its previous input type, physical unit and
            // post weighting; only span and line count are reset to the defaults below.
            if (unitTo.UserObject != null)
            {
                UnitUserObjectForUnitConversion unitUserObject = (UnitUserObjectForUnitConversion)unitTo.UserObject;
                // GetHashCode on these enum values yields their integer value, which is what the
                // converter's numeric span and line count take.
                vucs.NumberOfLines = unitUserObject.LinesFactor.GetHashCode();
                vucs.ZoomFactor = unitUserObject.SpanFactor.GetHashCode();
                vucs.InputType = unitUserObject.TInput;
                vucs.PhysicalUnitType = unitUserObject.PhysicalUnitType;
                vucs.ScalingType = unitUserObject.ScalingFactor ;
                // The input type overrides the spectrum type copied above: Direct input is shown
                // as Voltage and Microphone input as Sound; other input types keep the copied
                // value.
                if ((unitUserObject.TInput == TInput.Direct) )
                {
                    vucs.SpectrumDisplayType = SpectrumDisplay.Voltage;
                }
                else if((unitUserObject.TInput == TInput.Microphone))
                {
                    vucs.SpectrumDisplayType = SpectrumDisplay.Sound;
                }
            }
            else
            {
                // Same span and line defaults that UnitUserObjectForUnitConversion's constructor
                // uses.
                vucs.ZoomFactor = FFTSpan.KHz20.GetHashCode();
                vucs.NumberOfLines = FFTLines.Lines400.GetHashCode();
            }
        }

		/// <summary>
		/// Always produces a dB value from the given number, whatever the axis mode.
		/// </summary>
		public override double ConvertFrom(double numberTo)
		{            
            vucs.SpectrumDisplayType = SpectrumDisplay.Acceleration;
            vucs.PhysicalUnitType = PhysicalUnit.SI;
            vucs.YAxisDisplay = YaxisDisplay.Engineering;
            // Overwrites the spectrum type and axis mode set just above with this instance's
            // values; the SI physical unit stays only when no user object supplies one.
            InitializeUnitConversion();
            return vucs.GetdBValue(numberTo, 0.0f);
        }

		/// <summary>
		/// Engineering targets go through the converter's single-value update and then its
		/// absolute-value conversion; dB targets either rescale in place or convert to dB.
		/// </summary>
		public override double ConvertTo(double numberFrom)
		{
            vucs.SpectrumDisplayType = SpectrumDisplay.Acceleration;
            vucs.PhysicalUnitType = PhysicalUnit.SI;
            vucs.YAxisDisplay = YaxisDisplay.Engineering;
            InitializeUnitConversion();
            if (this.yAxisDisplay == YaxisDisplay.Engineering)
            {
                numberFrom = vucs.UpdateSingleValue(numberFrom, 0.0f, false);
                numberFrom = vucs.GetAbsValue(numberFrom);
            }
            else
            {
                // Same text on both sides means a dB-to-dB rescale; this path needs
                // UnitTo.UserObject to be a UnitUserObjectForUnitConversion, because its flag is
                // read without a null check.
                if (UnitTo.Text == UnitFrom.Text)
                {
                    // The RMS unit-system flag is set only for this one call on the shared
                    // converter.
                    vucs.isRMS_USUKtoRMS_SIConversion = ((UnitUserObjectForUnitConversion)unitTo.UserObject).is_RMS_USUK_to_RMS_SI_Conversion;
                    numberFrom = vucs.UpdateSingleValue(numberFrom, 0.0f, false);
                    // Cleared again so later conversions by any instance do not pick up this
                    // unit's flag.
                    vucs.isRMS_USUKtoRMS_SIConversion = false;
                }
                else
                {
                    // Different unit texts on a dB axis mean the value is converted to dB.
                    numberFrom = vucs.GetdBValue(numberFrom, 0.0f);
                }
            }
			return numberFrom;
		}
    }
    
    /// <summary>
    /// Handles dB values stored in hundredths, scaling them down before the vibration conversion.
    /// </summary>
    public class dB100UnitCustomConversion : VibrationUnitCustomConversion
	{
		public dB100UnitCustomConversion(IUnit unitFrom, IUnit unitTo) : base(unitFrom, unitTo)
		{
		}

		public override double ConvertFrom(double numberTo)
		{
			return 0;
		}

		public override double ConvertTo(double numberFrom)
		{
			// For example, a stored 6500 becomes 65.0 dB before base.ConvertTo runs.
			numberFrom = (double)(numberFrom/100.0);
            return base.ConvertTo(numberFrom);
		}
	}    

	/// <summary>
	/// Converts temperatures among °C, K and °F by fixed offsets and the 9/5 ratio, rounding every
	/// result to two decimals.
	/// </summary>
	public class KelvinUnitCustomConversion : CustomUnitConversion
	{
		/// <summary>
		/// Offset between Celsius and Kelvin; 459.67 below is the Fahrenheit offset to the Rankine
		/// scale, used with the 9/5 ratio.
		/// </summary>
		public const double Kelvin = 273.15;
		const double Fahrenheit = 459.67;

		public KelvinUnitCustomConversion(IUnit unitFrom, IUnit unitTo) : base(unitFrom, unitTo)
		{
		}

		/// <summary>
		/// Chooses the formula from UnitFrom and then UnitTo; pairs not handled here, such as °C to
		/// °F or equal units, return the input only rounded.
		/// </summary>
		public override double ConvertFrom(double numberTo)
		{
			switch (UnitFrom.UnitText)
			{
				case "°C":
					if (UnitTo.UnitText == "K")
					{
						numberTo = numberTo + Kelvin;
					}
					break;

				case "K":
					if (UnitTo.UnitText == "°C")
					{
						numberTo = numberTo - Kelvin;
					}
					else if (UnitTo.UnitText == "°F")
					{
						// For example, 300 K gives 300 × 9 / 5 − 459.67 = 80.33 °F.
						numberTo = numberTo * 9.0 / 5.0 - Fahrenheit;
					}
					break;

				case "°F":
					if (UnitTo.UnitText == "K")
					{
						// For example, 80.33 °F gives (80.33 + 459.67) × 5 / 9 = 300 K.
						numberTo = (numberTo + Fahrenheit) * 5.0 / 9.0;
					}
					break;

				default:
					break;
			}
			
			// Two decimals match the precision shown for temperatures; 298.154999 becomes 298.15.
			numberTo = Math.Round(numberTo, 2);
			return numberTo;
		}

		/// <summary>
		/// Selects the case by UnitTo first and then checks UnitFrom; the pairs covered match those
		/// in ConvertFrom, and others return the input only rounded.
		/// </summary>
		public override double ConvertTo(double numberFrom)
		{
			switch (UnitTo.UnitText)
			{
				case "°C":					
					if (UnitFrom.UnitText == "K")
					{
						numberFrom = numberFrom - Kelvin;
					}
					break;

				case "K":
					if (UnitFrom.UnitText == "°C")
					{
						numberFrom = numberFrom + Kelvin;
					}
					else if (UnitFrom.UnitText == "°F")
					{
						// For example, 32 °F gives (32 + 459.67) × 5 / 9 = 273.15 K.
						numberFrom = (numberFrom + Fahrenheit) * 5.0 / 9.0;
					}
					break;


				case "°F":				
					if (UnitFrom.UnitText == "K")
					{
						// For example, 273.15 K gives 273.15 × 9 / 5 − 459.67 = 32.00 °F.
						numberFrom = numberFrom * 9.0 / 5.0 - Fahrenheit;
					}					
					break;

				default:
					break;
			}

			numberFrom = Math.Round(numberFrom, 2);
			return numberFrom;
		}
	}

    /// <summary>
    /// Converts between a measured value and a percentage of the display's full scale, taking the
    /// maximum and full scale from the target unit's user object; without a user object both
    /// directions return the input unchanged.
    /// </summary>
    public class PercentageUnitCustomConversion : VibrationUnitCustomConversion
    {
        /// <summary>
        /// Engineering ranges in steps of 1000 from 1E24 down to 1E-24; the search below picks the
        /// first one not above the maximum.
        /// </summary>
        double[] yEnggRanges = { 1E24, 1E21, 1E18, 1E15, 1E12, 1E09, 1E06, 1E03, 1E00, 1E-03, 1E-06, 1E-09, 1E-12, 1E-15, 1E-18, 1E-21, 1E-24 };
        /// <summary>
        /// Mantissas in 1-2-5 steps within one range of 1000; the search picks the first one not
        /// below the maximum's mantissa.
        /// </summary>
        double[] yEnggValues = { 1.0, 2.0, 5.0, 10.0, 20.0, 50.0, 100.0, 200.0, 500.0 };

        public PercentageUnitCustomConversion(IUnit unitFrom, IUnit unitTo)
            : base(unitFrom, unitTo)
        {
        }

        /// <summary>
        /// Takes a value and returns it as a percentage of the full scale, offset by diff when the
        /// maximum and the full scale differ.
        /// </summary>
        public override double ConvertFrom(double numberTo)
        {
            double diff = 0.0;
            UnitUserObjectForUnitConversion userObject = (UnitUserObjectForUnitConversion)UnitTo.UserObject;
            
            if(userObject!=null )
            {
                // YMax is multiplied by 100 first; on the dB path it is divided back, and on the
                // Engineering path the product is handed to the converter's dB-to-absolute
                // conversion.
                double currentMaxValue = ((UnitUserObjectForUnitConversion)UnitTo.UserObject).YMax * 100;
                double currentMaxFullScale = ((UnitUserObjectForUnitConversion)UnitTo.UserObject).MaxFullScale;
                
                vucs.SpectrumDisplayType = SpectrumDisplay.Acceleration;
                vucs.PhysicalUnitType = PhysicalUnit.SI;
                vucs.YAxisDisplay = YaxisDisplay.Engineering;
                InitializeUnitConversion();
                vucs.ScalingType = userObject.ScalingFactor;
                if (yAxisDisplay == YaxisDisplay.Engineering)
                {
                    int k = 0, j=0;
                    double[] values = new double[] { currentMaxValue };
                    // The converter changes the array in place, so the absolute maximum is read
                    // back from values[0].
                    vucs.ConvertdBToAbsValues(values);
                    currentMaxValue =values[0] ;
                    // Mantissa of the maximum in the range 1 up to 1000, matching the steps in
                    // yEnggValues.
                    double temp = ValueToPrefixUnitsValue(currentMaxValue, 4);
                    
                    // If no range fits, k stops at the last index, so values below 1E-24 use
                    // 1E-24.
                    for (; k < (yEnggRanges.Length - 1); k++)
                    {
                        if (currentMaxValue >= yEnggRanges[k])
                        {
                            break;
                        }
                    }                    
                    // If the mantissa exceeds every step, j stops at the last index and 500 is
                    // used.
                    for (; j < (yEnggValues.Length - 1); j++)
                    {
                        if (temp <= yEnggValues[j])
                        {
                            break;
                        }
                    }

                    // Rounds the maximum up to the next 1-2-5 step; for example, 3500 gives
                    // mantissa 3.5, range 1E3 at k = 7 and step 5 at j = 2, so the maximum becomes
                    // 5000.
                    currentMaxValue = yEnggValues[j] * yEnggRanges[k];
                    currentMaxFullScale = currentMaxValue;                    
                }
                else
                {
                    // On the dB axis the maximum is YMax itself.
                    currentMaxValue = currentMaxValue / 100.0;
                }
                // diff is the absolute gap between maximum and full scale; on the Engineering path
                // the full scale was set equal to the maximum just above, so diff is zero there.
                if ((currentMaxValue - currentMaxFullScale) < 0)
                {
                    diff = currentMaxFullScale - currentMaxValue;
                }
                else
                {
                    diff = currentMaxValue - currentMaxFullScale;
                }
                // For example, on the dB axis with YMax 120 and full scale 140, diff is 20 and a
                // value of 100 gives (100 + 20) / 140 × 100 ≈ 85.71 %; with equal limits the
                // result is the value divided by the maximum, times 100.
                numberTo = (numberTo + diff) / (currentMaxValue + diff) * 100.0;
            }
            return numberTo;
        }
        /// <summary>
        /// Works in both directions: to a percentage when UnitTo is ModelUnits.UnitPercent,
        /// otherwise from a percentage back to a value, with the denominator equal to the full
        /// scale in either branch.
        /// </summary>
        public override double ConvertTo(double numberFrom)
        {
            double diff = 0.0;
            UnitUserObjectForUnitConversion userObject = (UnitUserObjectForUnitConversion)UnitTo.UserObject;
           
            if(userObject!=null )
            {

                double currentMaxValue = ((UnitUserObjectForUnitConversion)UnitTo.UserObject).YMax * 100;
                double currentMaxFullScale = ((UnitUserObjectForUnitConversion)UnitTo.UserObject).MaxFullScale;
                
                vucs.SpectrumDisplayType = SpectrumDisplay.Acceleration;
                vucs.PhysicalUnitType = PhysicalUnit.SI;
                vucs.YAxisDisplay = YaxisDisplay.Engineering;               
                InitializeUnitConversion();
                if (yAxisDisplay == YaxisDisplay.Engineering)
                {
                    int j = 0,k=0;
                    double[] values = new double[] { currentMaxValue };
                    vucs.ConvertdBToAbsValues(values);
                    currentMaxValue = values[0];
                    double prefixUnitsValue = ValueToPrefixUnitsValue(currentMaxValue, 4);
                    
                    for (; k < (yEnggRanges.Length - 1); k++)
                    {
                        if (currentMaxValue >= yEnggRanges[k])
                        {
                            break;
                        }
                    }
                    
                    for (; j < (yEnggValues.Length - 1); j++)
                    {
                        if (prefixUnitsValue <= yEnggValues[j])
                        {
                            break;
                        }
                    }

                    currentMaxValue = yEnggValues[j] * yEnggRanges[k];
                    currentMaxFullScale = currentMaxValue;                    
                }
                else
                {
                    currentMaxValue = currentMaxValue / 100.0;
                }
                // Here the maximum is below the full scale, so maximum + diff equals the full
                // scale; with maximum 120 and full scale 140, 85.71 % maps back to 140 × 0.8571 −
                // 20 ≈ 100.
                if ((currentMaxValue - currentMaxFullScale) < 0)
                {
                    diff = currentMaxFullScale - currentMaxValue;
                    // Reference comparison with the shared percent unit decides the direction.
                    if (this.UnitTo == ModelUnits.UnitPercent)
                        numberFrom = (numberFrom + diff) / (currentMaxValue + diff) * 100.0;
                    else
                        numberFrom = (currentMaxValue + diff) * numberFrom / 100.0 - diff;
                }
                else
                {
                    diff = currentMaxValue - currentMaxFullScale;
                    // Here the maximum is at or above the full scale, so maximum − diff equals the
                    // full scale; with maximum 140 and full scale 120, a value of 80 gives (80 −
                    // 20) / 120 × 100 = 50 %, and 50 % maps back to 120 × 0.5 + 20 = 80.
                    if (this.UnitTo == ModelUnits.UnitPercent)
                        numberFrom = (numberFrom - diff) / (currentMaxValue - diff) * 100.0;
                    else
                        numberFrom = (currentMaxValue - diff) * numberFrom / 100.0 + diff;
                }
            }
            return numberFrom;
        }

        /// <summary>
        /// Returns the value as a mantissa scaled by 1, 10 or 100 so that it lies in the
        /// engineering range of 1 to under 1000, keeping the sign; for example, 0.045 has exponent
        /// −2, normalizes to 4.5 and becomes 45.
        /// </summary>
        public double ValueToPrefixUnitsValue(double actualValue, short precision)
        {
            bool negative = false;
            int rem = 0;
            if (actualValue < 0)
            {
                actualValue = -actualValue;
                negative = true;
            }
            int exponent = CalculateExponent(actualValue);
            // Adding 24 keeps the left operand non-negative for exponents down to −24, so the
            // remainder is 0, 1 or 2; for an exponent below −24 the remainder is negative, no case
            // matches and the mantissa stays unscaled.
            rem = (exponent + 24) % 3;
            actualValue = Normalize(actualValue, precision, exponent);

            // Only the scaling of the returned value matters here; precision is a local copy and
            // is not used after this switch.
            switch (rem)
            {
                case 0:
                    precision--;
                    break;
                case 1:
                    precision -= 2;
                    actualValue *= 10;
                    break;
                case 2:
                    precision -= 3;
                    actualValue *= 100;
                    break;
            }
            if (negative)
            {
                actualValue = -actualValue;
            }
            return actualValue;
        }

        /// <summary>
        /// Returns the decimal exponent as floor(log10); a logarithm within 1E-10 of zero is
        /// treated as exponent 0, so a value just below 1, such as 0.9999999999999, is not given
        /// exponent −1.
        /// </summary>
        public int CalculateExponent(double actualVal)
        {
            double temp = System.Math.Log10(actualVal);
            int exponent;
            if (System.Math.Abs(temp) < 1E-10)
            {
                exponent = 0;
            }
            else
            {
                exponent = (int)System.Math.Floor(temp);
            }
            return exponent;
        }

        /// <summary>
        /// Moves the value to a mantissa near 1 to 10 and rounds it to precision − 1 decimal places
        /// by adding 0.5 and taking the floor.
        /// </summary>
        public double Normalize(double actualVal, short precision, int exponent)
        {
            actualVal = actualVal * System.Math.Pow(10.0, -exponent);
            double RoundingOffVal = System.Math.Pow(10.0, precision - 1);
            // For example, with precision 4, 3.14159 becomes floor(3141.59 + 0.5) / 1000 = 3.142;
            // a mantissa such as 9.9996 rounds up to 10.0.
            actualVal = (System.Math.Floor((actualVal * RoundingOffVal) + 0.5)) / RoundingOffVal;
            return actualVal;
        }
    }
    
	/// <summary>
	/// Settings carried in a unit's UserObject that the conversions above read; yMax and
	/// maxFullScale start at zero until set.
	/// </summary>
	public class UnitUserObjectForUnitConversion
	{
        double yMax;
        double maxFullScale;

        PostWeighting postWeighting;
        Scaling scaling;
        FFTSpan span;
        FFTLines lines;
        /// <summary>
        /// Read by VibrationUnitCustomConversion.ConvertTo for same-unit dB rescaling and passed to
        /// the converter only for that one call.
        /// </summary>
        public bool is_RMS_USUK_to_RMS_SI_Conversion = false;
        TInput tInput ;
        PhysicalUnit physicalUnitType;

        /// <summary>
        /// Defaults match those InitializeUnitConversion uses when a unit has no user object: 20
        /// kHz span and 400 lines, plus Z weighting, RMS scaling, microphone input and SI units.
        /// </summary>
        public UnitUserObjectForUnitConversion()
        {
            postWeighting = PostWeighting.Z;
            scaling = Scaling.RMS;
            span = FFTSpan.KHz20;
            lines = FFTLines.Lines400;
            tInput =TInput.Microphone;
            physicalUnitType = PhysicalUnit.SI;
        }

        public PhysicalUnit PhysicalUnitType
        {
            get { return physicalUnitType; }
            set { physicalUnitType = value; }
        }

        public TInput TInput
        {
            get { return tInput; }
            set { tInput = value; }
        }        

        public double YMax
        {
            get { return yMax; }
            set { yMax = value; }
        }

        public double MaxFullScale
        {
            get { return maxFullScale; }
            set { maxFullScale = value; }
        }

        public PostWeighting PostWeightingFactor
        {
            get { return postWeighting; }
            set { postWeighting = value; }
        }

        public FFTSpan SpanFactor
        {
            get { return span; }
            set { span = value; }
        }

        public FFTLines LinesFactor
        {
            get { return lines; }
            set { lines = value; }
        }

        public Scaling ScalingFactor
        {
            get { return scaling; }
            set { scaling = value; }
        }

	}
    #region
    /// <summary>
    /// Starts the external updater and handles its result and working folder when the instrument
    /// comes back up; StartUpdate runs first, and GetResultText and Cleanup after the restart, all
    /// keyed by the same storage root.
    /// </summary>
    public class UpdateSoftware
    {

        private static readonly string UpdateSoftwareDirectoryName = "UpdateSoftware";

        private static readonly string ResultTextFileName = "UpdateSoftwareResult.txt";

        private static readonly string Update2250SoftwareServerLog = "Update2250SoftwareServer.log";

        private static readonly string Succeeded = "Succeeded";

        /// <summary>
        /// Fixed archive folder for the updater's logs, used whatever storage root or hardware
        /// generation is in use.
        /// </summary>
        private static readonly string ErrorLogsPath = "\\Flash Disk\\ErrorLogs";
        
        private static readonly string AppSettingsFileName = "AppSettings.xml";

        /// <summary>
        /// Archive-only attribute value; writing it replaces the read-only, hidden and system flags
        /// so that deletion is not blocked.
        /// </summary>
        private const uint FileAttributeArchive = 0x20;

        /// <summary>
        /// Win32 SetFileAttributes from coredll.dll; its return value is not checked by the
        /// callers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetFileAttributes", SetLastError = true)]
        private static extern bool SetAttributes(string lpFileName, uint dwFileAttributes);

        /// <summary>
        /// To start running the updation process when Type-2250/2250-Light/2250-Matron-Light instrument invokes
        /// </summary>
        /// <param name="StorageRootFolder">This is the variable to decide where the updation should happen -\\Flash Disk/ \\CF.</param> 
        /// <param name="SWPFolderName">This is the model folder path iem-\\My Documents\\My Data\\Data .</param>
        /// <param name="InstrumentType">Enumeration Type variable to decide which Instrument invokes UpdateSoftware.</param>
        /// <param name="ClearAllUserTemplates">Boolean variable to decide whether user templates to be deleted or not.</param>
        public static bool StartUpdate(string StorageRootFolder, string SWPFolderName, InstrumentTypes InstrumentType, bool ClearAllUserTemplates, bool CleanBoot,string hwGeneration)
        {
            string sysRootFolder;
            string storageRootFolder;

            // The hardware generation sets the system and data roots; "G4" splits them into
            // separate folders, and every other value puts both on the flash disk. The
            // StorageRootFolder parameter, which differs from the local storageRootFolder only in
            // case, decides where the work folder goes.
            if (hwGeneration == "G4")
            {
                sysRootFolder = @"\Apps";
                storageRootFolder = @"\Data";
            }
            else
            {
                sysRootFolder = "\\Flash Disk";
                storageRootFolder = sysRootFolder;
            }

            string defaultTemplatePath;
            string templatePath;
            string defaultDataPath;
            string dataPath;
            
            try
            {
                // Each supported instrument type gets its own default and live template and data
                // folders; any other type throws, which the catch below turns into a false return.
                switch (InstrumentType)
                {
                    case InstrumentTypes.Type2250:
                        defaultTemplatePath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250Data\Users\2250\Top.TemplateFolder";
                        templatePath = storageRootFolder + @"\2250Data\Users\2250\Top.TemplateFolder";
                        defaultDataPath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250Data";
                        dataPath = storageRootFolder + @"\2250Data";
                        break;
                    case InstrumentTypes.Type2250Light:
                        defaultTemplatePath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250DataLight\Users\2250Light\Top.TemplateFolder";
                        templatePath = storageRootFolder + @"\2250DataLight\Users\2250Light\Top.TemplateFolder";
                        defaultDataPath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250DataLight";
                        dataPath = storageRootFolder + @"\2250DataLight";
                        break;
                    case InstrumentTypes.Type2250MatronLight:
                        defaultTemplatePath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250Data-M\Users\2250-M\Top.TemplateFolder";
                        templatePath = storageRootFolder + @"\2250Data-M\Users\2250-M\Top.TemplateFolder";
                        defaultDataPath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2250Data-M";
                        dataPath = storageRootFolder + @"\2250Data-M";
                        break;
                    case InstrumentTypes.Type2270:
                        defaultTemplatePath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2270Data\Users\2270\Top.TemplateFolder";
                        templatePath = storageRootFolder + @"\2270Data\Users\2270\Top.TemplateFolder";
                        defaultDataPath = sysRootFolder + @"\BKAPPS\BasicEnv\DefaultData\Flash Disk\2270Data";
                        dataPath = storageRootFolder + @"\2270Data";
                        break;
                    default:
                        throw new ArgumentException("InstrumentType invalid");
                }

                // Work folder for the updater under the caller's storage root; GetResultText and
                // Cleanup build the same path.
                string updateSoftwareFolder = Path.Combine(StorageRootFolder, UpdateSoftwareDirectoryName);

                // Create the destination folder
                DebugPrint.Trace("UpdateSoftware: Creating destination folder");
                Directory.CreateDirectory(updateSoftwareFolder);

                // Save parameters to AppSettings.xml file in destination folder
                // This is to avoid having to pass parameters to constructor since
                // it was noticed that they could get lost (possibly due to memory sharing with the new process).
                DebugPrint.Trace("UpdateSoftware: Saving appSettings.xml");
                // Builds a configuration/appSettings document of add elements with key and value
                // attributes.
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                System.Xml.XmlNode configuration = xmlDoc.CreateElement("configuration");
                xmlDoc.AppendChild(configuration);
                System.Xml.XmlNode appSettings = xmlDoc.CreateElement("appSettings");
                configuration.AppendChild(appSettings);

                // CreateAddNode already appends the node, and appending it again moves it to the
                // end, so each key appears once and in this order.
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "StorageRootFolder", StorageRootFolder));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "SWPFolderName", SWPFolderName));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "ProgramDirectoryName", UpdateSoftwareDirectoryName));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "FlashDiskPath", sysRootFolder));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "DefaultTemplatePath", defaultTemplatePath));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "TemplatePath", templatePath));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "DefaultDataPath", defaultDataPath));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "DataPath", dataPath));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "CleanAllUserTemplates", ClearAllUserTemplates ? "true" : "false"));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "CleanBoot", CleanBoot ? "true" : "false"));
                appSettings.AppendChild(CreateAddNode(appSettings, xmlDoc, "HwGeneration", hwGeneration));
                
                // Written before the updater is copied and started, so the settings are in place
                // when it runs.
                xmlDoc.Save(Path.Combine(updateSoftwareFolder, AppSettingsFileName));

                // Software to invoke UpdateSoftware
                DebugPrint.Trace("UpdateSoftware: Copying assemblies");
                string sourceFolder = sysRootFolder + @"\BKAPPS\UpdateSoftware";
                // Each copy overwrites an existing file and only logs its own failure, so a
                // missing file does not stop the update from starting.
                Copy(sourceFolder, updateSoftwareFolder, "UpdateSoftware.exe");
                Copy(sourceFolder, updateSoftwareFolder, "Update2250SoftwareServer.dll");
                Copy(sourceFolder, updateSoftwareFolder, "UpdateSoftware.bmp");
                Copy(sourceFolder, updateSoftwareFolder, "ICSharpCode.SharpZipLib.dll");
                Copy(sourceFolder, updateSoftwareFolder, "BKCorLib.dll");
                Copy(sourceFolder, updateSoftwareFolder, "Win32Wrap.dll");
                Copy(sourceFolder, updateSoftwareFolder, "Win32-Declarations.dll");

                //start the updation process
                PRIROLOR.Platform.Utility.Win32.Memory.MEMORYSTATUS status = new PRIROLOR.Platform.Utility.Win32.Memory.MEMORYSTATUS();
                // Free physical memory is read only for the trace message, in KB.
                PRIROLOR.Platform.Utility.Win32.Memory.GlobalMemoryStatus(ref status);
                DebugPrint.Trace(string.Format("UpdateSoftware: Starting process (Available unmanaged {0} KB)", status.dwAvailPhys / 1024));
                System.Diagnostics.Process UpdateSoftwarePrc = new System.Diagnostics.Process();
                UpdateSoftwarePrc.StartInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(updateSoftwareFolder, "UpdateSoftware.exe"), "");
                // The process is started without waiting; true means only that the updater was
                // launched.
                UpdateSoftwarePrc.Start();
                return true;
            }
            catch
            {
                // Any failure, including an unsupported instrument type, is reported only as
                // false.
                return false;
            }
        }

        /// <summary>
        /// This method is to check the result when the instrument restarts.
        /// </summary>
        /// <param name="StorageRootFolder">Folder to decide whether to look for updation result in \\Flash Disk /\\CF</param>
        /// <param name="ErrorMessage">Contents to be displayed in BKStateMachinePlatform shutdownwindow.Probable action to handle error.</param>
        public static bool GetResultText(string StorageRootFolder, out string ErrorMessage)
        {
            // Stays empty when no result file exists, so the method then returns false without
            // tracing.
            ErrorMessage = "";
            bool statusBool = false;
            try 
            {
                string filename = Path.Combine(Path.Combine(StorageRootFolder, UpdateSoftwareDirectoryName), ResultTextFileName);
                // The result file is written by the updater; if it is absent the update is not
                // treated as successful.
                if (System.IO.File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        ErrorMessage = sr.ReadToEnd();
                    }
                    // Success only when the file's text begins with "Succeeded"; any other text is
                    // kept as the error message for display.
                    statusBool = ErrorMessage.StartsWith(Succeeded);
                }
            }
            catch (Exception e)
            {
                // A read failure replaces the message with the exception text, and the result
                // stays false.
                ErrorMessage = e.ToString();
            }
            if (ErrorMessage != "")
            {
                DebugPrint.Trace("UpdateSoftware: " + ErrorMessage);
            }
            return statusBool;
        }

        /// <summary>
        /// This method is to clean up the temporary folders when the instrument restarts
        /// </summary>
        /// <param name="StorageRootFolder">Folder to clean up the temporary folders /\\Flash Disk/\\CF</param>
        public static void Cleanup(string StorageRootFolder)
        {
            try
            {
                // cleanup UpdateSoftware folder
                // archive log files
                string updateSoftwareFolder = Path.Combine(StorageRootFolder, UpdateSoftwareDirectoryName);
                // Nothing is done when no update work folder exists.
                if (Directory.Exists(updateSoftwareFolder))
                {
                    // The updater's log, result and settings files are copied to the error log
                    // folder before deletion; a failed copy is only traced, so deletion still
                    // happens.
                    Copy(updateSoftwareFolder, ErrorLogsPath, Update2250SoftwareServerLog);
                    Copy(updateSoftwareFolder, ErrorLogsPath, ResultTextFileName);
                    Copy(updateSoftwareFolder, ErrorLogsPath, AppSettingsFileName);
                    DebugPrint.Trace("UpdateSoftware: Deleting directory " + updateSoftwareFolder);
                    // An exception from deleting is caught below and traced, so Cleanup never
                    // throws.
                    DeletePath(updateSoftwareFolder);
                }
            }
            catch (Exception e)
            {
                DebugPrint.Trace("UpdateSoftware: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates an add element with key and value attributes and appends it to target; the
        /// returned node is already in place.
        /// </summary>
        private static System.Xml.XmlNode CreateAddNode(System.Xml.XmlNode target, System.Xml.XmlDocument doc, string Key, string Value)
        {
            System.Xml.XmlNode add = doc.CreateElement("add");
            System.Xml.XmlAttribute keyattribute = doc.CreateAttribute("key");
            keyattribute.InnerText = Key;
            add.Attributes.Append(keyattribute);
            System.Xml.XmlAttribute valueattribute = doc.CreateAttribute("value");
            valueattribute.InnerText = Value;
            add.Attributes.Append(valueattribute);
            target.AppendChild(add);
            return add;
        }

        /// <summary>
        /// This Copies the exe, dll to a temporary UpdateSoftware folder
        /// </summary>
        private static void Copy(string SourceFolder, string DestinationFolder, string fileName)
        {
            try
            {
                // The last argument allows an existing destination file to be overwritten.
                System.IO.File.Copy(Path.Combine(SourceFolder, fileName), Path.Combine(DestinationFolder, fileName), true);
            }
            catch (Exception e)
            {
                DebugPrint.Trace("UpdateSoftware: " + e.ToString());
            }
        }

        /// <summary>
        /// This Deletes sub folders and files in the folder which is not required when Type-2250/2250-Light/2250-Matron-Light boots
        /// </summary>
        private static void DeletePath(string path)
        {
            // Deletes files first, then subfolders recursively, then the folder itself, because
            // Directory.Delete without a recursive flag needs an empty folder.
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path);
                foreach (string filename in files)
                {
                    // Resetting the attributes first keeps a read-only file from blocking
                    // File.Delete.
                    SetAttributes(filename, FileAttributeArchive);
                    System.IO.File.Delete(filename);
                }
                string[] subdirectories = Directory.GetDirectories(path);
                foreach (string subdirectory in subdirectories)
                {
                    DeletePath(subdirectory);
                }
                SetAttributes(path, FileAttributeArchive);
                // The folder's own attributes are reset as well before it is removed.
                Directory.Delete(path);
            }
        }
    }
    #endregion
}
