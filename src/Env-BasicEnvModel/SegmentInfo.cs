/*
 * Holds one segment of a sound intensity surface: its grid position, the data taken from a segment
 * recording and the values derived from them. Three constructors cover an empty grid cell, a
 * recording known only by position and status (possibly deleted), and a fully measured recording.
 * The last one fills every recorded field and the band axis, then calls CalculateValues, which
 * hands the object to SIPostProcessing.UpdateParameters. Dispose drops the arrays, while the
 * position, status and transducer data stay readable.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// One segment of a sound intensity surface: its grid position, the data read from its
    /// segment recording and the values SIPostProcessing calculates from them.
    /// </summary>
    public class SegmentInfo : ISegmentInfo, IDisposable
    {
        /// <summary>
        /// An empty segment at the given grid position.
        /// </summary>
        public SegmentInfo(short row, short column)
        {
            // Row and Column pack into Coordinate with the row in the upper 16 bits. For example,
            // row 2 and column 5 give 2 * 65536 + 5 = 131077.
            Row = row;
            Column = column;
            Coordinate = (row << 16) + column;
            // The string fields start empty rather than null for every constructor, since all of
            // them chain here.
            TransducerNameCh1 = "";
            TransducerNameCh2 = "";
            PreampSerialNo = "";
        }

        /// <summary>
        /// The position and status of a recording; a deleted recording leaves a segment without data.
        /// </summary>
        public SegmentInfo(SegmentRecording recording, bool deleted)
            : this((short)(recording.Coordinate >> 16), (short)((recording.Coordinate << 16) >> 16))
        {
            // The chained call has already unpacked recording.Coordinate. Shifting right by 16
            // yields the row, and shifting left by 16 then right by 16 keeps only the
            // sign-extended low half. So 131077 gives row 2, column 5.
            Status = recording.Status;
            // A deleted recording keeps its position and status. HasData is false, and every data
            // field stays at its default.
            HasData = !deleted;
        }

        /// <summary>
        /// A measured segment: the recorded data, with the derived values calculated for the model.
        /// </summary>
        public SegmentInfo(SegmentRecording recording, IModel model)
            : this((short)(recording.Coordinate >> 16), (short)((recording.Coordinate << 16) >> 16))
        {
            Status = recording.Status;
            PersistentOverload = recording.PersistentOverload;
            ElapsedTime = recording.ElapsedTime;
            ElapsedTimeScan1 = recording.ElapsedTimeScan1;
            // Excluded comes from the recording's Exluded property. It has a public setter, so a
            // segment can be included or excluded later.
            Excluded = recording.Exluded;
            HasData = true;
            // Every segment built from measured data starts in the Paused state.
            State = SegmentState.Paused;

            // The band axis is rebuilt from the recording's axis type, bandwidth, band count and
            // first band. The cast sets Category through the base descriptor type.
            AxisDescriptor axis = new AxisDescriptor();
            ((DataDescriptorBase)axis).Category = DataDescriptorCategory.Axis;
            axis.AxisType = recording.AxisType;
            axis.Delta = recording.BandWidth;
            axis.Count = recording.NumberOfBands;
            axis.FirstValue = recording.FirstBand;
            Axis = axis;

            // Only the recorded spectra and differences are assigned here. The A-weighted, power,
            // PI index, dynamic capability and status arrays are not set in this constructor;
            // CalculateValues is the step in this class that can fill them.
            PressureCPBZ = recording.PressureSpectrum;
            IntensityCPBZ = recording.IntensitySpectrum;
            ResidualPiIndexCPB = recording.ResidualPiIndex;
            DifferenceCPB = recording.DifferenceSpectrum;
            DifferenceZ = recording.DifferenceZ;
            DifferenceA = recording.DifferenceA;

            PreampSerialNo = recording.TransducerPreAmpSerialNo;
            TransducerSensitivityUnit = recording.TransducerSensitivityUnit;
            TransducerNameCh1 = recording.Transducer1Used;
            TransducerPressureCalibrationTimeCh1 = recording.Transducer1PressureCalibrationTime;
            TransducerPhaseCalibrationTimeCh1 = recording.Transducer1PhaseCalibrationTime;
            TransducerCalibrationSensitivityCh1 = recording.Transducer1CalibrationSensitivity;
            TransducerNameCh2 = recording.Transducer2Used;
            TransducerPressureCalibrationTimeCh2 = recording.Transducer2PressureCalibrationTime;
            TransducerPhaseCalibrationTimeCh2 = recording.Transducer2PhaseCalibrationTime;
            TransducerCalibrationSensitivityCh2 = recording.Transducer2CalibrationSensitivity;
            FullScaleLevelCh1 = recording.FullScaleLevel;
            MaxInputLevelCh1 = recording.MaxInputLevel;
            FullScaleLevelCh2 = recording.FullScaleLevelCh2;
            MaxInputLevelCh2 = recording.MaxInputLevelCh2;
            RangeSettingCh1 = recording.RangeSettingCh1;
            RangeSettingCh2 = recording.RangeSettingCh2;
            WindscreenCorrectionCh1 = recording.WindscreenCorrectionCh1;
            WindscreenCorrectionCh2 = recording.WindscreenCorrectionCh2;
            Spacer = recording.Spacer;
            AmbientTemperature = recording.AmbientTemperature;
            AmbientPressure = recording.AmbientPressure;

            // Called last, once every recorded field and the axis are in place.
            CalculateValues(model);
        }

        /// <summary>
        /// Position, status, overload and elapsed times have private setters, so only the
        /// constructors set them.
        /// </summary>
        public int Coordinate { get; private set; }
        public short Row { get; private set; }
        public short Column { get; private set; }
        public short Status { get; private set; }
        public bool PersistentOverload { get; private set; }
        public TimeSpan ElapsedTime { get; private set; }
        public TimeSpan ElapsedTimeScan1 { get; private set; }

        public bool Excluded { get; set; }
        public bool HasData { get; set; }
        public SegmentState State { get; set; }

        /// <summary>
        /// PressureZ and PressureA are single levels, while the other broadband values are arrays.
        /// </summary>
        public short PressureZ { get; set; }
        public short PressureA { get; set; }
        public short[] IntensityZ { get; set; }
        public short[] IntensityA { get; set; }
        public short[] PIA_Index { get; set; }
        public short[] PIZ_Index { get; set; }
        public short[] PowerZ { get; set; }
        public short[] PowerA { get; set; }
        public short DifferenceA { get; set; }
        public short DifferenceZ { get; set; }

        public short[] PressureCPBZ { get; set; }
        public short[] PressureCPBA { get; set; }
        public short[] IntensityCPBZ { get; set; }
        public short[] IntensityCPBA { get; set; }
        public short[] ResidualPiIndexCPB { get; set; }
        public short[] DynamicCapabilityCPB { get; set; }
        public short[] PICPB_Index { get; set; }
        public short[] PowerCPBZ { get; set; }
        public short[] PowerCPBA { get; set; }
        public short[] DifferenceCPB { get; set; }
        public short[] StatusCPB { get; set; }
        public short StatusBroadbandZ { get; set; }
        public short StatusBroadbandA { get; set; }

        public AxisDescriptor Axis { get; set; }

        /// <summary>
        /// Derives the weighted, broadband, PI index and sound power values from the recorded spectra.
        /// </summary>
        public void CalculateValues(IModel model)
        {
            SIPostProcessing.UpdateParameters(this, model);
        }

        /// <summary>
        /// Releases the spectra, so a surface that is cleared does not keep them alive.
        /// </summary>
        public void Dispose()
        {
            // Only the array properties are cleared; the scalar values, Axis and transducer data
            // stay. Calling Dispose twice is harmless, since it only assigns null.
            IntensityZ = IntensityA = PIA_Index = PIZ_Index = PowerZ = PowerA = null;
            PressureCPBZ = PressureCPBA = IntensityCPBZ = IntensityCPBA = null;
            ResidualPiIndexCPB = DynamicCapabilityCPB = PICPB_Index = null;
            PowerCPBZ = PowerCPBA = DifferenceCPB = StatusCPB = null;
        }

        /// <summary>
        /// The transducer and calibration details are set only by the measured-recording
        /// constructor. The other two constructors leave the names empty and everything else at its
        /// default.
        /// </summary>
        public string PreampSerialNo { get; set; }
        public SensitivityUnitEnum TransducerSensitivityUnit { get; set; }
        public DateTimeZone TransducerPressureCalibrationTimeCh1 { get; set; }
        public DateTimeZone TransducerPhaseCalibrationTimeCh1 { get; set; }
        public double TransducerCalibrationSensitivityCh1 { get; set; }
        public DateTimeZone TransducerPressureCalibrationTimeCh2 { get; set; }
        public DateTimeZone TransducerPhaseCalibrationTimeCh2 { get; set; }
        public double TransducerCalibrationSensitivityCh2 { get; set; }
        public double FullScaleLevelCh1 { get; set; }
        public double MaxInputLevelCh1 { get; set; }
        public double FullScaleLevelCh2 { get; set; }
        public double MaxInputLevelCh2 { get; set; }
        public string TransducerNameCh1 { get; set; }
        public string TransducerNameCh2 { get; set; }
        public WindScreenCorrection WindscreenCorrectionCh1 { get; set; }
        public WindScreenCorrection WindscreenCorrectionCh2 { get; set; }
        public RangeSetting RangeSettingCh1 { get; set; }
        public RangeSetting RangeSettingCh2 { get; set; }
        public double Spacer { get; set; }
        public double AmbientTemperature { get; set; }
        public int AmbientPressure { get; set; }
    }
}
