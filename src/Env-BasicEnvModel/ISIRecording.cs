/*
 * Declares read access to a recording split into per-segment records. ISIRecording reports how
 * many segments it holds and their coordinates, and hands out one ISegmentRecording per
 * coordinate. ISegmentRecording carries one segment's timing, overload and underrange status,
 * spectra, and ambient and transducer calibration data.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public interface ISIRecording
    {
        int    NumberOfSegments { get; }
        /// <summary>
        /// Segments holds int values of the same type that GetRecording takes as its coordinate
        /// argument.
        /// </summary>
        int[]  Segments { get; }
        ISegmentRecording GetRecording(int coordinate);
        void Close();
    }

    public interface ISegmentRecording
    {
        int             Version {get; set;}
        int             Coordinate{get; set;}
        short           Status {get; set;}
        System.DateTime StartTime {get; set;}
        System.DateTime StopTime {get; set;}
        System.TimeSpan ElapsedTime {get; set;}
        short           OverloadPercent {get; set;}
        bool            PersistentOverload {get; set;}
        bool            PersistentUnderrange {get; set;}
        int             BandWidth {get; set;}
        int             NumberOfBands {get; set;}
        int             FirstBand {get; set;}
        AxisType        AxisType {get; set;}
        /// <summary>
        /// The three spectra are short arrays, and BandWidth, NumberOfBands and FirstBand sit
        /// beside them as plain ints that the interface does not tie to the arrays' lengths.
        /// </summary>
        short[]         PressureSpectrum {get; set;}
        short[]         IntensitySpectrum {get; set;}
        short[]         ResidualPiIndex {get; set;}
        bool            Exluded {get; set;}

        double          AmbientTemperature{ get; set; }
        int             AmbientPressure {get; set;}

        string          TransducerPreAmpSerialNo {get; set;}
        SensitivityUnitEnum TransducerSensitivityUnit {get; set;}

        /// <summary>
        /// Transducer 1 and 2 each carry the same four fields: a string, two DateTimeZone
        /// calibration times and a double sensitivity.
        /// </summary>
        string          Transducer1Used {get; set;}
        DateTimeZone    Transducer1PressureCalibrationTime {get; set;}
        DateTimeZone    Transducer1PhaseCalibrationTime {get; set;}
        double          Transducer1CalibrationSensitivity {get; set;}

        string          Transducer2Used {get; set;}
        DateTimeZone    Transducer2PressureCalibrationTime {get; set;}
        DateTimeZone    Transducer2PhaseCalibrationTime {get; set;}
        double          Transducer2CalibrationSensitivity {get; set;}
    }
}
