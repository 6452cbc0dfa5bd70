using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Turns FFT spectra and single values between the analyser's levels and the units shown to
    /// the user. Levels are dB re the reference of the quantity (acceleration 1 µm/s², velocity
    /// 1 nm/s, displacement 1 pm, sound pressure 20 µPa, voltage 1 µV); spectrum buffers hold them
    /// in hundredths of a dB, with -32768 marking a line without data. Engineering values are in
    /// the quantity's unit for the chosen scaling and unit system (squared for power, power density
    /// and energy density scalings).
    /// One instance holds the settings of one spectrum; the model keeps the measurement's under
    /// "VUCS_PRIMARY_KEY" and the viewed project's under "VUCS_VIEW_KEY".
    /// </summary>
    public class VibrationUnitConversionScaled
    {
        private const short noData = -32768;
        // Lines whose compensation cannot be expressed (A-weighting at 0 Hz, integration at DC)
        // get the under-range level, as in CompensationSpectrum.
        private const short underRange = -32700;

        private const double referenceAcceleration = 1e-6;   // m/s²
        private const double referenceVelocity = 1e-9;       // m/s
        private const double referenceDisplacement = 1e-12;  // m
        private const double referenceSoundPressure = 20e-6; // Pa
        private const double referenceVoltage = 1e-6;        // V

        private const double gravity = 9.80665;   // m/s² per g
        private const double inch = 0.0254;       // m per inch
        private const double mil = 0.0254e-3;     // m per mil

        private SpectrumDisplay spectrumDisplayType;
        private YaxisDisplay yAxisDisplay;
        private Scaling scalingType;
        private PostWeighting postWeightingType;
        private PhysicalUnit physicalUnitType;
        private TInput inputType;
        private int numberOfLines;
        private int zoomFactor;
        private float lowFrequency;
        private WindowType timeWindow;
        private double avgTime;
        private double recordLength;
        private MeasMode measurementMode;
        private short spectrasPerTrigger = 1;

        /// <summary>
        /// Set while a value entered in the displayed scaling is turned back into the stored RMS
        /// level; UpdateSingleValue then removes the compensation instead of adding it.
        /// </summary>
        public bool isRMS_USUKtoRMS_SIConversion;

        public VibrationUnitConversionScaled()
        {
            Initialize();
        }

        /// <summary>
        /// Puts the display settings back to their defaults: acceleration in SI units from an
        /// accelerometer, RMS scaling, no post-weighting, dB axis, 400 lines over 20 kHz. The
        /// acquisition settings (window, low frequency, times, trigger mode) are kept.
        /// </summary>
        public void Initialize()
        {
            spectrumDisplayType = SpectrumDisplay.Acceleration;
            yAxisDisplay = YaxisDisplay.dB;
            scalingType = Scaling.RMS;
            postWeightingType = PostWeighting.Z;
            physicalUnitType = PhysicalUnit.SI;
            inputType = TInput.Accelerometer;
            numberOfLines = (int)FFTLines.Lines400;
            zoomFactor = (int)FFTSpan.KHz20;
            isRMS_USUKtoRMS_SIConversion = false;
        }

        #region Settings

        public SpectrumDisplay SpectrumDisplayType
        {
            get { return spectrumDisplayType; }
            set { spectrumDisplayType = value; }
        }

        public YaxisDisplay YAxisDisplay
        {
            get { return yAxisDisplay; }
            set { yAxisDisplay = value; }
        }

        public Scaling ScalingType
        {
            get { return scalingType; }
            set { scalingType = value; }
        }

        public PostWeighting PostWeightingType
        {
            get { return postWeightingType; }
            set { postWeightingType = value; }
        }

        public PhysicalUnit PhysicalUnitType
        {
            get { return physicalUnitType; }
            set { physicalUnitType = value; }
        }

        public TInput InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        /// <summary>Number of FFT lines; the buffers hold lines 0 to NumberOfLines.</summary>
        public int NumberOfLines
        {
            get { return numberOfLines; }
            set { numberOfLines = value; }
        }

        /// <summary>Frequency span in Hz.</summary>
        public int ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }

        /// <summary>Frequency of line 0 in Hz.</summary>
        public float LowFrequency
        {
            get { return lowFrequency; }
            set { lowFrequency = value; }
        }

        public WindowType TimeWindow
        {
            get { return timeWindow; }
            set { timeWindow = value; }
        }

        /// <summary>Averaging time of one level update in ms.</summary>
        public double AvgTime
        {
            get { return avgTime; }
            set { avgTime = value; }
        }

        /// <summary>Record length of one spectrum in s.</summary>
        public double RecordLength
        {
            get { return recordLength; }
            set { recordLength = value; }
        }

        public MeasMode MeasurementMode
        {
            get { return measurementMode; }
            set { measurementMode = value; }
        }

        public short SpectrasPerTrigger
        {
            get { return spectrasPerTrigger; }
            set { spectrasPerTrigger = value; }
        }

        #endregion

        #region Derived values

        /// <summary>Noise bandwidth of one line in Hz: the resolution times the window's factor.</summary>
        public double NoiseBandwidth
        {
            get { return CalculateCompensation.NoiseBandwidth(timeWindow, (double)zoomFactor / numberOfLines); }
        }

        /// <summary>Time in s that an energy spectral density refers to: the averaging time.</summary>
        public double EffectiveTime
        {
            get { return avgTime / 1000.0; }
        }

        /// <summary>
        /// Level added by the scaling, in hundredths of a dB (Peak +301, Peak-Peak +903, PSD minus
        /// the noise bandwidth in dB ...).
        /// </summary>
        public int ScalingCompensationFactor
        {
            get
            {
                CompensationValue compensation = new CompensationValue();
                compensation.Compute(1.0, scalingType, TLeakageCompensation.Off,
                    (double)zoomFactor / numberOfLines, timeWindow, EffectiveTime);
                return compensation.dB100Value;
            }
        }

        /// <summary>Unit of the engineering values, e.g. "m/s²", "(in/s)²/Hz", "Mil² s/Hz".</summary>
        public string UnitString
        {
            get
            {
                string unit;
                switch (Quantity)
                {
                    case SpectrumDisplay.Velocity:
                        unit = physicalUnitType == PhysicalUnit.SI ? "m/s" : "in/s";
                        break;
                    case SpectrumDisplay.Displacement:
                        unit = physicalUnitType == PhysicalUnit.SI ? "m" : "Mil";
                        break;
                    case SpectrumDisplay.Sound:
                        unit = "Pa";
                        break;
                    case SpectrumDisplay.Voltage:
                        unit = "V";
                        break;
                    default:
                        unit = physicalUnitType == PhysicalUnit.SI ? "m/s²" : "g";
                        break;
                }
                if (!IsPower)
                {
                    return unit;
                }
                string squared = (unit.IndexOf('/') >= 0 ? "(" + unit + ")" : unit) + "²";
                switch (scalingType)
                {
                    case Scaling.PSD:
                        return squared + "/Hz";
                    case Scaling.ESD:
                        return squared + " s/Hz";
                    default:
                        return squared;
                }
            }
        }

        #endregion

        #region Spectra

        /// <summary>
        /// Turns a measured spectrum (RMS acceleration, sound or voltage levels in dB100) into
        /// levels of the displayed quantity and scaling, post-weighting included.
        /// </summary>
        public void CalculateSpectrum(double[] dataBuffer)
        {
            CalculateSpectrum(dataBuffer, 0, numberOfLines);
        }

        /// <summary>CalculateSpectrum for the lines lowerLimit to upperLimit only.</summary>
        public void CalculateSpectrum(double[] dataBuffer, int lowerLimit, int upperLimit)
        {
            int scaling = ScalingCompensationFactor;
            TIntOrDifOption integration = Integration;
            upperLimit = Math.Min(upperLimit, dataBuffer.Length - 1);
            for (int i = Math.Max(lowerLimit, 0); i <= upperLimit; i++)
            {
                if (dataBuffer[i] == noData)
                    continue;
                double factor = LineFactor(i, postWeightingType, integration);
                if (factor == 0 || factor == double.MaxValue)
                    dataBuffer[i] = underRange;
                else
                    dataBuffer[i] += scaling + 1000.0 * Math.Log10(factor);
            }
        }

        /// <summary>Adds the A-weighting of each line to a spectrum of levels in dB100.</summary>
        public void ApplyPostWeighting(double[] dataBuffer)
        {
            int upperLimit = Math.Min(numberOfLines, dataBuffer.Length - 1);
            for (int i = 0; i <= upperLimit; i++)
            {
                if (dataBuffer[i] == noData)
                    continue;
                double factor = LineFactor(i, PostWeighting.A, TIntOrDifOption.NoIntOrDif);
                if (factor == 0)
                    dataBuffer[i] = underRange;
                else
                    dataBuffer[i] += 1000.0 * Math.Log10(factor);
            }
        }

        /// <summary>
        /// Brings a calculated spectrum into the form of the Y axis: engineering values on an
        /// engineering axis, dB100 levels on a dB axis.
        /// </summary>
        public void UpdateSpectrum(double[] dataBuffer)
        {
            if (yAxisDisplay == YaxisDisplay.Engineering)
            {
                CovertToAbsValues(dataBuffer);
            }
        }

        /// <summary>Turns the dB100 levels of a spectrum into engineering values.</summary>
        public void CovertToAbsValues(double[] dataBuffer)
        {
            CovertToAbsValues(dataBuffer, 0, numberOfLines);
        }

        /// <summary>CovertToAbsValues for the lines lowerLimit to upperLimit only.</summary>
        public void CovertToAbsValues(double[] dataBuffer, int lowerLimit, int upperLimit)
        {
            upperLimit = Math.Min(upperLimit, dataBuffer.Length - 1);
            for (int i = Math.Max(lowerLimit, 0); i <= upperLimit; i++)
            {
                if (dataBuffer[i] != noData)
                    dataBuffer[i] = GetAbsValue(dataBuffer[i] / 100.0);
            }
        }

        /// <summary>Turns every dB100 level of the array (e.g. axis ticks) into an engineering value.</summary>
        public void ConvertdBToAbsValues(double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != noData)
                    values[i] = GetAbsValue(values[i] / 100.0);
            }
        }

        #endregion

        #region Single values

        /// <summary>Engineering value of a level in dB.</summary>
        public double GetAbsValue(double dBValue)
        {
            double unit = Reference / UnitFactor;
            if (IsPower)
                return unit * unit * Math.Pow(10.0, dBValue / 10.0);
            return unit * Math.Pow(10.0, dBValue / 20.0);
        }

        /// <summary>
        /// Level in dB of an engineering value; double.MinValue for a value of 0 or less. The
        /// value is taken as it stands, so the frequency does not enter.
        /// </summary>
        public double GetdBValue(double absValue, float frequency)
        {
            if (absValue <= 0)
                return double.MinValue;
            double unit = Reference / UnitFactor;
            if (IsPower)
                return 10.0 * Math.Log10(absValue / (unit * unit));
            return 20.0 * Math.Log10(absValue / unit);
        }

        /// <summary>Level in dB100 of an engineering value; double.MinValue for a value of 0 or less.</summary>
        public double ConvertAbsTodBValue(double absValue)
        {
            double dB = GetdBValue(absValue, 0f);
            return dB == double.MinValue ? dB : dB * 100.0;
        }

        /// <summary>Level in dB at which an engineering value is drawn on a logarithmic axis.</summary>
        public double GetdBSpecDisplayValue(double absValue)
        {
            return GetdBValue(absValue, 0f);
        }

        /// <summary>RMS acceleration in m/s² of an acceleration level in dB re 1 µm/s².</summary>
        public double GetAbsValueInAcc(double dBValue)
        {
            return referenceAcceleration * Math.Pow(10.0, dBValue / 20.0);
        }

        /// <summary>Level in dB re 1 µm/s² of an RMS acceleration in m/s² (e.g. 10 m/s² is 140 dB).</summary>
        public double GetdBValueFromAcc(double acceleration)
        {
            return 20.0 * Math.Log10(acceleration / referenceAcceleration);
        }

        /// <summary>
        /// Turns one measured level in dB into the displayed scaling; with useFrequency also the
        /// post-weighting and the integration at that frequency are applied. While
        /// isRMS_USUKtoRMS_SIConversion is set the conversion runs the other way.
        /// </summary>
        public double UpdateSingleValue(double dBValue, float frequency, bool useFrequency)
        {
            double compensation = ScalingCompensationFactor;
            if (useFrequency)
            {
                double factor = 1;
                CalculateCompensation.PostWeightingFactor(ref factor, frequency, postWeightingType, true);
                CalculateCompensation.IntegrationOrDifferentiation(ref factor, 2 * Math.PI * frequency, Integration, true);
                if (factor == 0 || factor == double.MaxValue)
                    return underRange / 100.0;
                compensation += 1000.0 * Math.Log10(factor);
            }
            if (isRMS_USUKtoRMS_SIConversion)
                return dBValue - compensation / 100.0;
            return dBValue + compensation / 100.0;
        }

        #endregion

        #region Helpers

        /// <summary>The quantity shown: the input decides for microphones and direct input.</summary>
        private SpectrumDisplay Quantity
        {
            get
            {
                switch (inputType)
                {
                    case TInput.Microphone:
                        return SpectrumDisplay.Sound;
                    case TInput.Direct:
                        return SpectrumDisplay.Voltage;
                    default:
                        return spectrumDisplayType;
                }
            }
        }

        /// <summary>Power, power density and energy density scalings give squared units.</summary>
        private bool IsPower
        {
            get { return scalingType == Scaling.Pwr || scalingType == Scaling.PSD || scalingType == Scaling.ESD; }
        }

        private TIntOrDifOption Integration
        {
            get
            {
                switch (Quantity)
                {
                    case SpectrumDisplay.Velocity:
                        return TIntOrDifOption.AccToVel;
                    case SpectrumDisplay.Displacement:
                        return TIntOrDifOption.AccToDisp;
                    default:
                        return TIntOrDifOption.NoIntOrDif;
                }
            }
        }

        /// <summary>Reference of 0 dB in SI units.</summary>
        private double Reference
        {
            get
            {
                switch (Quantity)
                {
                    case SpectrumDisplay.Velocity:
                        return referenceVelocity;
                    case SpectrumDisplay.Displacement:
                        return referenceDisplacement;
                    case SpectrumDisplay.Sound:
                        return referenceSoundPressure;
                    case SpectrumDisplay.Voltage:
                        return referenceVoltage;
                    default:
                        return referenceAcceleration;
                }
            }
        }

        /// <summary>SI amount of one display unit (g, in/s, mil in the US/UK system; 1 otherwise).</summary>
        private double UnitFactor
        {
            get
            {
                if (physicalUnitType == PhysicalUnit.SI)
                    return 1;
                switch (Quantity)
                {
                    case SpectrumDisplay.Acceleration:
                        return gravity;
                    case SpectrumDisplay.Velocity:
                        return inch;
                    case SpectrumDisplay.Displacement:
                        return mil;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>Power factor of weighting and integration at the frequency of a line.</summary>
        private double LineFactor(int line, PostWeighting weighting, TIntOrDifOption integration)
        {
            double frequency = lowFrequency + line * (double)zoomFactor / numberOfLines;
            double factor = 1;
            CalculateCompensation.PostWeightingFactor(ref factor, frequency, weighting, true);
            CalculateCompensation.IntegrationOrDifferentiation(ref factor, 2 * Math.PI * frequency, integration, true);
            return factor;
        }

        #endregion
    }
}
