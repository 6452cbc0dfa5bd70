using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
#region using

#endregion


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Measurement segment - usually on a microphone point in a vario scan.
    /// </summary>
    public interface ISegmentInfo
    {
        /// <summary>
        /// Position of this segment in the grid; Row and Column give the same position split into
        /// two parts.
        /// </summary>
        int Coordinate { get; }

        short Row { get; }

        short Column { get; }

        /// <summary>
        /// Status of the segment as a raw short code.
        /// </summary>
        short Status { get; }

        /// <summary>
        /// Returns true if an overload has occured during the whole measurement.
        /// </summary>
        bool PersistentOverload { get; }

        /// <summary>
        /// Time measured on this segment; ElapsedTimeScan1 holds the time of the first scan.
        /// </summary>
        System.TimeSpan ElapsedTime { get; }
        System.TimeSpan ElapsedTimeScan1 { get; }

        /// <summary>
        /// Low level workaround for not logging When all positions have finished.
        /// The Lmax must also be reset in this case. 
        /// This enables us to use multiple repeats on each position.
        /// </summary>
        bool Excluded { get; set; }

        /// <summary>
        /// True once the segment holds measured data.
        /// </summary>
        bool HasData { get; set; }

        /// <summary>
        /// Measurement state of this segment.
        /// </summary>
        SegmentState State { get; set; }

        /// <summary>
        /// Z and A suffixes mark the frequency weighting; broadband values are single shorts.
        /// </summary>
        short PressureZ { get; set; }
        short PressureA { get; set; }

        /// <summary>
        /// Per-band intensity, pressure-intensity index and power values, each in Z and A
        /// weighting.
        /// </summary>
        short[] IntensityZ { get; set; }
        short[] IntensityA { get; set; }
        short[] PIA_Index { get; set; }
        short[] PIZ_Index { get; set; }
        short[] PowerZ { get; set; }
        short[] PowerA { get; set; }
        /// <summary>
        /// Broadband difference values in A and Z weighting.
        /// </summary>
        short DifferenceA { get; set; }
        short DifferenceZ { get; set; }

        /// <summary>
        /// CPB spectra stored as one short per band; all arrays of a segment should cover the same
        /// bands.
        /// </summary>
        short[] PressureCPBZ { get; set; }
        short[] PressureCPBA { get; set; }
        short[] IntensityCPBZ { get; set; }
        short[] IntensityCPBA { get; set; }
        short[] ResidualPiIndexCPB { get; set; }
        short[] DynamicCapabilityCPB { get; set; }
        short[] PICPB_Index { get; set; }
        short[] PowerCPBZ { get; set; }
        short[] PowerCPBA { get; set; }
        short[] DifferenceCPB { get; set; }
        /// <summary>
        /// Status for each CPB band, while StatusBroadbandZ and StatusBroadbandA hold the broadband
        /// status.
        /// </summary>
        short[] StatusCPB { get; set; }
        short StatusBroadbandZ { get; set; }
        short StatusBroadbandA { get; set; }

        /// <summary>
        /// Get the outputdescriptor, if the segment has one.
        /// Set the outputdescriptor, if the outputdescriptor already present, it is 
        /// overwritten otherwise it is added to the segment.
        /// </summary>
        AxisDescriptor Axis { get; set; }

        /// <summary>
        /// Calculates Derived results from the raw data in the segment.
        /// The derived values are saved in the segment. 
        /// Values are those present in the outputsetup.
        /// </summary>
        /// <param name="model">model reference needed to know which measurment unit is used.</param>
        void CalculateValues(IModel model);

        /// <summary>
        /// Get or set the serialnumber on the preamp used in the measurement of this segment.
        /// </summary>
        string PreampSerialNo { get; set; }

        /// <summary>
        /// Get or set the transducer sensitivity unit used in the measurement of this segment.
        /// </summary>
        SensitivityUnitEnum TransducerSensitivityUnit { get; set; }

        /// <summary>
        /// Get or set the time and date of most recent calibration of the transducer used 
        /// in Ch1 in the measurement of this segment.
        /// </summary>
        DateTimeZone TransducerPressureCalibrationTimeCh1 { get; set; }

        /// <summary>
        /// Get or set the time and date of the latest updated calibration (i.e. verification) of the transducer 
        /// used in Ch1 in the measurement.
        /// The value 'DBNull' ('not applicable') is applied to 'uncalibrated transducers'.
        /// </summary>
        DateTimeZone TransducerPhaseCalibrationTimeCh1 { get; set; }

        /// <summary>
        /// Get or set the sensitivity of the transducer used 
        /// in Ch1 in the measurement.
        /// </summary>
        double TransducerCalibrationSensitivityCh1 { get; set; }

        /// <summary>
        /// Get or set the time and date of most recent calibration of the transducer used 
        /// in Ch2 in the measurement of this segment.
        /// </summary>
        DateTimeZone TransducerPressureCalibrationTimeCh2 { get; set; }

        /// <summary>
        /// Get or set the time and date of the latest updated calibration (i.e. verification) of the transducer 
        /// used in Ch2 in the measurement.
        /// The value 'DBNull' ('not applicable') is applied to 'uncalibrated transducers'.
        /// </summary>
        DateTimeZone TransducerPhaseCalibrationTimeCh2 { get; set; }


        /// <summary>
        /// Get or set the sensitivity of the transducer used 
        /// in Ch2 in the measurement.
        /// </summary>
        double TransducerCalibrationSensitivityCh2 { get; set; }

        /// <summary>
        /// Get or set the full scale level in the measurement of this segment in ch1.
        /// </summary>
        double FullScaleLevelCh1 { get; set; }

        /// <summary>
        /// Maximum input level for current Transducer segment Ch1
        /// </summary>
        double MaxInputLevelCh1 { get; set; }

        /// <summary>
        /// Get or set the full scale level in the measurement of this segment in ch2.
        /// </summary>
        double FullScaleLevelCh2 { get; set; }

        /// <summary>
        /// Maximum input level for current Transducer segment Ch2
        /// </summary>
        double MaxInputLevelCh2 { get; set; }

        /// <summary>
        /// Get or set the serial number of the transducer used in Ch1 in the measurement of this segment.
        /// DB null means Transducer not present
        /// </summary>
        string TransducerNameCh1 { get; set; }

        /// <summary>
        /// Get or set the serial number of the transducer used in Ch2 in the measurement of this segment.
        /// DB null means Transducer not present
        /// </summary>
        string TransducerNameCh2 { get; set; }

        /// <summary>
        /// Get or set whether wind-screen corrections were activated for Ch1 in the measurement of this segment.
        /// </summary>
        WindScreenCorrection WindscreenCorrectionCh1 { get; set; }

        /// <summary>
        /// Get or set whether wind-screen corrections were activated for Ch2 in the measurement of this segment.
        /// The value 'DBNull' ('not applicable') is applied to 'uncalibrated transducers'.
        /// </summary>
        WindScreenCorrection WindscreenCorrectionCh2 { get; set; }

        /// <summary>
        /// Get or set the manual range setting, Ch1 
        /// </summary>
        RangeSetting RangeSettingCh1 { get; set; }

        /// <summary>
        /// Get or set the manual range setting, Ch2
        /// </summary>
        RangeSetting RangeSettingCh2 { get; set; }

        /// <summary>
        /// The thickness of the air layer between the microphone cap and the test object
        /// </summary>
        double Spacer { get; set; }

        /// <summary>
        /// Ambient temperature at time of scan or measurement
        /// </summary>
        double AmbientTemperature { get; set; }

        /// <summary>
        /// Ambient pressure at time of scan
        /// </summary>
        int AmbientPressure { get; set; }
    }
}
