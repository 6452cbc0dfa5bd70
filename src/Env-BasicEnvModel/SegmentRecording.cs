using System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class to handle segment data during recordings
    /// </summary>
    public class SegmentRecording
    {
        /** Version of the data structure SegmentResult */
        private Int32 version;
        /** Measurement result. Combination of SIStatusCodes, StatusCodes (see SICalculation.cs) */
        private Int16 status;
        /** Overload percentage */
        private Int16 overloadPercent;
        /** Presists overload */
        private bool persistentOverload;

        /** Bandwith (0 = fullscale ) */
        private Int32 bandWidth;
        /** Number of bands.  SISettingDefinition.MaxNoSpectralLines */
        private Int32 numberOfBands;
        /** First band (Typically one if bandpass filter else 0) */
        private Int32 firstBand;
        // Axis type
        private AxisType axisType = AxisType.Unknown;
        /** Sound pressure array of spectral lines with reference to PersistentData.SPLReference */
        private Int16[] pressureSpectrum;
        /** Acoustic inteneisty array of spectral lines with reference to PersistentData.AcousticIntensitySPLReference */
        private Int16[] intensitySpectrum;
        /** Residual pressure - Itensity index array of spectral lines */
        private Int16[] residualPiIndex;

        /** Ambient temperature - measured and set  R type variable at recording start */
        private double ambientTemperature;
        /** Ambient pressure  R type variable at recording start */
        private Int32 ambientPressure;

        /** Transducer pressure calibration time */
        private DateTimeZone transducer1PressureCalibrationTime;
        /** Transducer phase calibration time */
        private DateTimeZone transducer1PhaseCalibrationTime;
        /** Calibration transducer serial ID */
        private string transducer1Used = "";
        /// <summary>
        /// Sensitivity from calibrating the first transducer; 0 until set.
        /// </summary>
        private double transducer1CalibrationSensitivity;

        /** Second transducer pressure calibration time */
        private DateTimeZone transducer2PressureCalibrationTime;
        /** Second transducer phase calibration time */
        private DateTimeZone transducer2PhaseCalibrationTime;
        /** Second transducer serial ID */
        private string transducer2Used = "";
        /// <summary>
        /// Sensitivity from calibrating the second transducer; 0 until set.
        /// </summary>
        private double transducer2CalibrationSensitivity;

        // Probe transducer serial number (read from device at first use or not yet used = empty) <- R-type variable
        /** Transducer pre amplifier serial number */
        private string transducerPreAmpSerialNo="";
        /** Transducer sensitivity unit (none - not possible to calculate) <- R-type variable */
        private SensitivityUnitEnum transducerSensitivityUnit = SensitivityUnitEnum.Unknown;

        /** Calculated difference in spectrum between scan 1 and 2 */
        private Int16[] differenceSpectrum;
        /// <summary>
        /// -32768 is the value SIScanAveragerInOut.Reset writes into its difference outputs, so a
        /// new segment holds that value until a real difference is copied in.
        /// </summary>
        private Int16 differenceZ = -32768;
        /// <summary>
        /// Same starting value for the A-weighted broadband difference.
        /// </summary>
        private Int16 differenceA = -32768;
        // Elapsed time in scan 1 <- R-type variable
        private TimeSpan elapsedTimeScan1 = new TimeSpan(0);

        /** Windscreen correction */
        private WindScreenCorrection windscreenCorrectionCh1;
        /// <summary>
        /// Channel 2 counterpart of windscreenCorrectionCh1.
        /// </summary>
        private WindScreenCorrection windscreenCorrectionCh2;

        /** Range setting */
        private RangeSetting rangeSettingCh1;
        /// <summary>
        /// Channel 2 counterpart of rangeSettingCh1.
        /// </summary>
        private RangeSetting rangeSettingCh2;

        /** Full scale level */
        private double fullScaleLevel = 125;
        /** Max input level - Specifies the maximum overload level*/
        private double maxInputLevel = 123.8;

        // Range/FSL information, channel 2
        private double fullScaleLevelCh2 = 125;
        /// <summary>
        /// Channel 2 starts with the same defaults as channel 1 (125 and 123.8), so both channels
        /// read alike until set separately.
        /// </summary>
        private double maxInputLevelCh2 = 123.8;

        /** Calibration type */
        private PersistentDataCalibrationType calibrationTypeCh1 = PersistentDataCalibrationType.Internal;

        // Calibration type channel 2
        private PersistentDataCalibrationType calibrationTypeCh2 = PersistentDataCalibrationType.Internal;

        /// <summary>
        /// Exposed as Spacer; 0 until set.
        /// </summary>
        private double spacer;
        /// <summary>
        /// -1 until the coordinate constructor or the Coordinate setter replaces it; the
        /// parameterless constructor keeps -1.
        /// </summary>
        private Int32 coordinate=-1;

        // Measurment start time <- R-type variable
        private DateTime startTime=new DateTime(0);
        // Measurment stop time <- R-type variable
        private DateTime stopTime=new DateTime(0);
        // Elapsed time <- R-type variable
        private TimeSpan elapsedTime=new TimeSpan(0);

		/** Constructor*/
        public SegmentRecording()
        {
            // Each calibration time gets its own DateTimeZone built from
            // SIRecording.dummyDateTimeZone, so these four properties are non-null on a new
            // segment. Keep both constructors in step.
            transducer1PressureCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer1PhaseCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer2PressureCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer2PhaseCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
        }
        /// <summary>
        /// Same setup as the parameterless constructor, plus the coordinate.
        /// </summary>
        public SegmentRecording(Int32 coordinate)
        {
            this.coordinate = coordinate;
            transducer1PressureCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer1PhaseCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer2PressureCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
            transducer2PhaseCalibrationTime = new DateTimeZone(SIRecording.dummyDateTimeZone);
        }

        /** Version */
        public Int32 Version
        {
            get { return version; }
            set { version = value; }
        }
        /** Coordinate */
        public Int32 Coordinate
        {
            get { return coordinate; }
            set { coordinate = value; }
        }
        /** Result Status bit coded (Values: SIStatusCodes, StatusCodes) */
        public Int16 Status
        {
            get { return status; }
            // Assigning replaces every bit at once, including the Exluded bit.
            set { status = value; }
        }
        /** Measurement starttime */
        public DateTime StartTime
        {
            // Zero ticks until set; StartTime, StopTime and ElapsedTime are independent fields.
            get { return startTime; }
            set { startTime = value; }
        }
        /** Measurement endtime */
        public DateTime StopTime
        {
            get { return stopTime; }
            set { stopTime = value; }
        }
        /** Elapsed time */
        public TimeSpan ElapsedTime
        {
            // Not derived from StartTime and StopTime; setting those leaves this unchanged.
            get { return elapsedTime; }
            set { elapsedTime = value; }
        }
        /** Overload in percent. 0 equal no overload.*/
        public Int16 OverloadPercent
        {
            // Independent of PersistentOverload; neither property updates the other.
            get { return overloadPercent; }
            set { overloadPercent = value; }
        }
        /** Persistent overload (even after warnings cleared)*/
        public bool PersistentOverload
        {
            get { return persistentOverload; }
            set { persistentOverload = value; }
        }
        /** Bandwith measured in Hz. 0 = Fullscale*/
        public Int32 BandWidth
        {
            get { return bandWidth; }
            set { bandWidth = value; }
        }
        /** Number of spectral bands */
        public Int32 NumberOfBands
        {
            get { return numberOfBands; }
            set { numberOfBands = value; }
        }
        /** First band */
        public Int32 FirstBand
        {
            get { return firstBand; }
            set { firstBand = value; }
        }
        ///
        /// Axis type of the measurement data
        ///
        public AxisType AxisType
        {
            get { return axisType; }
            set { axisType = value; }
        }
        /** Sound pressure level array. Unit: dB with ref ... see PersistanData.SourceData.SPLReference */
        public Int16[] PressureSpectrum
        {
            // The array is stored by reference: the setter keeps the caller's array and the getter
            // hands out the same one, so later writes on either side show up here. The other
            // spectrum arrays behave the same.
            get { return pressureSpectrum; }
            set { pressureSpectrum = value; }
        }
        /** Intensity level array. Unit: dB with ref ... see PersistanData.SourceData.SPLReference */
        public Int16[] IntensitySpectrum
        {
            get { return intensitySpectrum; }
            set { intensitySpectrum = value; }
        }
        /** Residual pressure intensity index array. Unit: dB */
        public Int16[] ResidualPiIndex
        {
            get { return residualPiIndex; }
            set { residualPiIndex = value; }
        }


        /** Exluded flag. If segment is executed in excluded state it wont contribute to a future averaging */
        public bool Exluded
        {
            get
            {
                // Reads only the Exluded bit of status; the other status bits do not affect it.
                return ((status & System.Convert.ToInt16(SIStatusCodes.SegmentExcluded)) > 0);
            }
            set
            {
                // OR sets just this bit and AND with the complement clears just this bit, so the
                // other status bits are kept.
                if (value)
                    status |= System.Convert.ToInt16(SIStatusCodes.SegmentExcluded);
                else
                    status &= System.Convert.ToInt16(~SIStatusCodes.SegmentExcluded);
            }
        }

        /** Ambient temperature. Unit deg C */
        public double AmbientTemperature
        {
            get { return ambientTemperature; }
            set { ambientTemperature = value; }
        }
        /** Ambient pressure. Unit kPa, Ref: 1kPa, Resolution 1kPa */
        public Int32 AmbientPressure
        {
            get { return ambientPressure; }
            set { ambientPressure = value; }
        }
        /** Transducer pre amplifier serial number. Unique ASCII code to identify transducer */
        public string TransducerPreAmpSerialNo
        {
            // Starts as an empty string, as do Transducer1Used and Transducer2Used.
            get { return transducerPreAmpSerialNo; }
            set { transducerPreAmpSerialNo = value; }
        }
        /** Transducer sensitivity Unit(electrical or acoustical)*/
        public SensitivityUnitEnum TransducerSensitivityUnit
        {
            get { return transducerSensitivityUnit; }
            set { transducerSensitivityUnit = value; }
        }
        /** Calibration Transducer serial number or identity number */
        public string Transducer1Used
        {
            get { return transducer1Used; }
            set { transducer1Used = value; }
        }
        /** Pressure calibration time for the calibration transducer */
        public DateTimeZone Transducer1PressureCalibrationTime
        {
            get { return transducer1PressureCalibrationTime; }
            set { transducer1PressureCalibrationTime = value; }
        }
        /** Phase calibration time for the calibration transducer */
        public DateTimeZone Transducer1PhaseCalibrationTime
        {
            get { return transducer1PhaseCalibrationTime; }
            set { transducer1PhaseCalibrationTime = value; }
        }
        /** Calibration sensitivity for the calibration transducer */
        public double Transducer1CalibrationSensitivity
        {
            get { return transducer1CalibrationSensitivity; }
            set { transducer1CalibrationSensitivity = value; }
        }
        /** Calibration Transducer serial number or identity number */
        public string Transducer2Used
        {
            get { return transducer2Used; }
            set { transducer2Used = value; }
        }
        /** Pressure calibration time for the calibration transducer */
        public DateTimeZone Transducer2PressureCalibrationTime
        {
            get { return transducer2PressureCalibrationTime; }
            set { transducer2PressureCalibrationTime = value; }
        }
        /** Phase calibration time for the calibration transducer */
        public DateTimeZone Transducer2PhaseCalibrationTime
        {
            get { return transducer2PhaseCalibrationTime; }
            set { transducer2PhaseCalibrationTime = value; }
        }
        /** Calibration sensitivity for the second transducer */
        public double Transducer2CalibrationSensitivity
        {
            get { return transducer2CalibrationSensitivity; }
            set { transducer2CalibrationSensitivity = value; }
        }


        /** Difference between spectral lines in scan 1 and 2*/
        public Int16[] DifferenceSpectrum
        {
            // Stored by reference like the other spectra and null until set, while DifferenceZ and
            // DifferenceA start at -32768.
            get { return differenceSpectrum; }
            set { differenceSpectrum = value; }
        }
        /** Broadband difference (Z) between scan 1 and 2*/
        public Int16 DifferenceZ
        {
            get { return differenceZ; }
            set { differenceZ = value; }
        }
        /** Broadband difference (A) between scan 1 and 2*/
        public Int16 DifferenceA
        {
            get { return differenceA; }
            set { differenceA = value; }
        }
        /** Elapsed time in scan 1*/
        public TimeSpan ElapsedTimeScan1
        {
            get { return elapsedTimeScan1; }
            set { elapsedTimeScan1 = value; }
        }
        /** Full scale level. Unit: dB SPL, Ref 20uPa, Resolution 0.1dB */
        public double FullScaleLevel
        {
            // Starts at 125; channel 2 keeps its own value in FullScaleLevelCh2.
            get { return fullScaleLevel; }
            set { fullScaleLevel = value; }
        }
        /** Max input level. Unit: dB, Ref Full scale level, Resolution 0.1 dB */
        public double MaxInputLevel
        {
            // Starts at 123.8; channel 2 keeps its own value in MaxInputLevelCh2.
            get { return maxInputLevel; }
            set { maxInputLevel = value; }
        }
        /** Range setting channel 1*/
        public RangeSetting RangeSettingCh1
        {
            get { return rangeSettingCh1; }
            set {rangeSettingCh1 = value;}
        }
        /** Full scale level channel 2. Unit: dB SPL, Ref 20uPa, Resolution 0.1dB */
        public double FullScaleLevelCh2
        {
            get { return fullScaleLevelCh2; }
            set { fullScaleLevelCh2 = value; }
        }
        /** Max input level. Unit: dB, Ref Full scale level, Resolution 0.1 dB */
        public double MaxInputLevelCh2
        {
            get { return maxInputLevelCh2; }
            set { maxInputLevelCh2 = value; }
        }
        /** Range setting channel 2*/
        public RangeSetting RangeSettingCh2
        {
            get { return rangeSettingCh2; }
            set { rangeSettingCh2 = value; }
        }

        /** Calibration type ch 1 */
        public PersistentDataCalibrationType CalibrationTypeCh1
        {
            // Both channels default to PressureFreeField.
            get { return calibrationTypeCh1; }
            set { calibrationTypeCh1 = value; }
        }

        /** Calibration type ch 2 */
        public PersistentDataCalibrationType CalibrationTypeCh2
        {
            get { return calibrationTypeCh2; }
            set { calibrationTypeCh2 = value; }
        }
        /** Windscreen correction for microphone  ch 1 */
        public WindScreenCorrection WindscreenCorrectionCh1
        {
            get { return windscreenCorrectionCh1; }
            set { windscreenCorrectionCh1 = value; }
        }
        /** Windscreen correction for microphone  ch 2 */
        public WindScreenCorrection WindscreenCorrectionCh2
        {
            get { return windscreenCorrectionCh2; }
            set { windscreenCorrectionCh2 = value; }
        }
        /** Spacer*/
        public double Spacer
        {
            get { return spacer; }
            set { spacer = value; }
        }
     }
}
