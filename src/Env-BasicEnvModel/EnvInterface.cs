using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Contract for one measurement surface: a grid of Rows by Columns segments, a current-segment
    /// cursor that moves along the track set by StepPattern, and per-segment data stored under
    /// RecordingPath and SegmentInfoPath.
    /// </summary>
    public interface ISurfaceManager
    {

        //
        // ID is used to identify a surface manager. IDs are stored in the surface info files.
        // value: an integer between range 0 and [num of surface managers in the envinroment - 1]
        //
        short ID { get; set; }

        //
        //The number of rows and columns in the measurement surface.
        //
        int Rows { get; set; }
        int Columns { get; set; }

        //
        //The total number of segments and segment recordings in the measurement surface.
        //
        int Segments { get; }
        int SegmentRecordings { get; }

        //
        //The surface number
        //
        int SurfaceNumber { get; set; }

        //
        // Measurment Parameters: StepPattern
        //
        SegmentOrder StepPattern { get; set; }

        /// <summary>
        /// CurrentSegment is the segment that are selected for recording.
        /// </summary>
        IGridCoordinates CurrentSegment { get; set; }

        /// <summary>
        /// FirstSegment is the a grid coordinate corresponding to the first position in the current measurement grid
        /// track.
        /// </summary>
        IGridCoordinates FirstSegment { get; }

        /// <summary>
        /// returns the last segment on the measurement grid
        /// </summary>
        IGridCoordinates LastSegment { get; }

        /// <summary>
        /// NextSegment() and PreviousSegment(); moves on to the next segment on the track and returns the current segment
        /// </summary>
        /// <returns></returns>
        IGridCoordinates NextSegment();
        /// <summary>
        /// The overloads with cursorUpdate let a caller choose whether moving along the track also
        /// updates the cursor. The parameterless forms leave that choice to the implementation.
        /// </summary>
        IGridCoordinates NextSegment(bool cursorUpdate);
        IGridCoordinates PreviousSegment();
        IGridCoordinates PreviousSegment(bool cursorUpdate);

        ///<summary>
        /// The following methods returns the grid coordinate for a segement relativ
        /// to the current segement given by the property CurrentSegment. The methods
        /// doesn't change the current segment. The given segment position could be outside
        /// the measurment grid
        ///</summary>
        IGridCoordinates AboveSegment();
        /// <summary>
        /// Callers must bounds-check these results against Rows and Columns before using them to
        /// index segment data, because they can fall outside the grid.
        /// </summary>
        IGridCoordinates BelowSegment();
        IGridCoordinates RightSegment();
        IGridCoordinates LeftSegment();

        /// <summary>
        /// This method can be used by user interface to snapshot a gridcoordinate given the
        /// cursor value returned by an event from the user interface. The method will set the
        /// current segment based on the given value, which should in the range of 0 and noOfSegmentRecordings
        /// – 1.
        /// </summary>
        /// <param name="cursorValue"></param>
        void Cursor2Index(int cursorValue);


        //
        // Misc properties and methods
        //
        SegmentState State { get; set; }
        /// <summary>
        /// The cursorValue overloads below address a segment by its track index, from 0 to
        /// SegmentRecordings - 1, the same range Cursor2Index accepts. The row and column overload
        /// addresses it by grid position instead.
        /// </summary>
        void SetSegmentInfo(SegmentRecording segmentRecording, bool update);
        ISegmentInfo SegmentInfo(int cursorValue);
        ISegmentInfo SegmentInfo(int row, int columns);
        /// <summary>
        /// The bool results report success per call, so a false return on one segment does not stop
        /// a caller from processing the rest.
        /// </summary>
        bool DeleteData(int cursorValue, bool update);
        bool ModifyData(int cursorValue, IParameterCollection parameters);
        bool ModifyStatus(int cursorValue, short status);
        bool WriteData(int cursorValue, IParameterCollection parameters);
        bool ReadData(int cursorValue, IParameterCollection parameters);
        string RecordingPath { get; set; }
        string SegmentInfoPath { get; set; }
        bool Exclude(int cursorPosition, bool exclude, bool isCurrent);
        void ResetData(bool signal);
        void LoadData(bool update);
        void ReloadData();
        void SaveSurfaceInfo();

        /// <summary>
        /// sets the the cursorParameter its held by the current grid coordinates
        /// </summary>
        void SetCursorParameter(int row, int column);


        /// <summary>
        /// Call RecalculateSegmentValues after changing segment data, so that the surface results
        /// computed from it stay current.
        /// </summary>
        void RecalculateSegmentValues();
        
        // Every time a parameter is changed inside a segmentInfo, and the segment information is sttored inside a surface manager.
        // The [surface manager] and [real time measurment] has to be recalculated to make sure the results are up 2 date.
        // This method is called every time a parameter is changed. Instead inside [surface manager]  or [real time measurment]
        void RecalculateSurfaceValues();

        //
        // Measurement grid parameters
        //
        float SurfaceHeight { get; set; }
        float SurfaceWidth { get; set; }
        float SegmentHeight { get; set; }
        float SegmentWidth { get; set; }
        string Name { get; set; }
        bool Excluded { get; }
        //
        // View parameters
        //
        string ImageName { get; set; }
        int[] ImageSelection { get; set; }
        int ImageMeasurementBlendMode { get; set; }
        bool ImageMeasurementVisible { get; set; }
        int ImageResultBlendMode { get; set; }
        bool ImageResultVisible { get; set; }

        SurfaceInfo GetSurfaceInfo();

        //
        // Surface operations
        //

        void SetFullPath(string path);
        /// <summary>
        /// Check RowsHasData and ColumnsHasData before calling NewRowsAndColumns with smaller
        /// values. Shrinking the grid can drop rows or columns that still hold recorded data.
        /// </summary>
        bool RowsHasData(int newNoOfRows);
        bool ColumnsHasData(int newNoOfColumns);
        void NewRowsAndColumns(int rows, int columns);
    }


    /// <summary>
    /// These are the outputs produced by a logging display transition; they name the action to
    /// take, such as a pause followed by a save.
    /// </summary>
    public enum LoggingDisplayStateOutputs
    {
        /// <summary>
        /// Pause outputs come in pairs with and without data, matching the Paused and
        /// PausedWhitoutData states.
        /// </summary>
        Nothing, Start, RunningResetLogging, PauseResetLogging, PauseWithoutDataContinue, PauseSave, PauseWithoutDataSave, Reset,
        RunningResetTotalPeriod, PauseResetTotalPeriod
    };

    /// <summary>
    /// Count is not a real transition. It equals the number of transitions (7) and can size
    /// transition tables, so add new members before it.
    /// </summary>
    public enum LoggingDisplayStateTransitions
    {
        Start, Reset, ResetLogging, Pause, Continue, Save, ResetTotalPeriod, Count
    };

    
    /* 
     * The events from the interface should be in the form:
     * 
     * From GUI:  --->  [EVENT]
     * From Engine --> {EVENT}
     * 
     * Check out Logging_SetState_Requirement_List.rtf for futher informatoin
     */

    public enum LoggingDisplayStates 
    { 
        Error,                          //?? - all
        Stopped,                        //btnUICtrlSegmentDataStart -> btnUICtrlSegmentDataReset -> Menu Start/stop Logging -> END/CLOSE -> Enter/Escape -> OK/Cancel
        Running,                        //almost all states and End led sequence -> btnUICtrlSegmentDataStart
        Paused,                         // ... -> btnUICtrlSegmentDataPause -> {LS_CLIPPING}
        PausedWhitoutData,              // ... -> btnUICtrlSegmentDataPause
        /// <summary>
        /// Count equals the number of states (5) and is not a real state. Add new states above it
        /// so table sizes stay correct.
        /// </summary>
        Count
    };

    /// <summary>
    /// Raised for a logging display transition. The args carry the transition details.
    /// </summary>
    public delegate void LoggingDisplayTransitionEventHandler(object source, LoggingDisplayTransitionArgs args);

    public enum NMTDataStatusType
    {
        SetupResult,
        ResourceInformation,
        OneHourReport,
        HealthReport,
        ShortReport,
        NoiseEventReport,
        CICReport,
        ActuatorReport,
        StartAlarmReport,
        RouterpowerAlarmReport,
        TemperatureAlarmReport,
        BatteryAlarmReport,
        PowerAlarmReport,
        DoorAlarmReport,
        TimesyncReport,
        NoiseEventFileReport,
        ShortFileReport,
        WeatherWindSpeedReport,
        WeatherWindDirectionReport,
        WeatherTemperatureReport,
        WeatherHumidityReport,
        WeatherPressureReport,
        WeatherRainGaugeReport,
        WeatherInternalTemperatureReport,
        WeatherExternalPowerReport,
        GpsReport,
        OneMinuteSpectraReport,
        OneMinuteLeqReport,
        OneMinuteLeq2Report,
        OneMinuteSplReport,
        OneMinuteSpl2Report,
        OneMinutePnlReport,
        OneMinutePnltReport,
        OneMinuteLpeakReport,
        OneMinuteWindReport,
        OneMinuteLIeqReport,

        /// <summary>
        /// Unknown is the fallback for reports that match no known type. If numeric values are
        /// stored or exchanged, add new types just above it so existing numbers do not shift.
        /// </summary>
        Unknown
    };

    public enum NMTSoundRecordingJobType
    {
        OpenFile,
        WriteFile,
        StopFile,
        FlushFile,
        DeleteFile
    };

    public enum ToneAssessmentPerformedOnGraph
    {
        /// <summary>
        /// Explicit numbers leave 3 and 4 unused. Code that compares or stores these values must
        /// use the assigned numbers, not positions in the list.
        /// </summary>
        None, FFT, MAX, MASK_MAX = 5, MASK_FFT = 6, TW = 7
    };

    
    public enum RecordingStates 
    { 
        Error,                  //?? - all
        NotRecording,           //btnUICtrlSegmentDataStart -> btn.../segreset -> Menu Start/stop Logging -> END/CLOSE -> Enter/Escape -> OK/Cancel 
        Recording,              //almost all states and End led sequence -> btnUICtrlSegmentDataStart 
        PostRecording,           // ... -> btnUICtrlSegmentDataPause or Stop or StopFast
        WaitForRecordingDone,   // All -> Menu Start/stop Logging
        /// <summary>
        /// Count equals the number of recording states (5) and is not itself a state.
        /// </summary>
        Count
    };

    public enum RecordingTransitions 
    { 
        startRecording,     //btnSoundRecord
        stopRecording,      //btnSoundRecord
        writeRecording,     //{EVENT_CEI_SEGMENT_DATA_READY}
        postRecording,      //various
        postExhausted,      //{elapsed post recording}    
        continueRecording,  //LS_PAUSE_START
        closeDone,          //T_CLOSE_WAIT
        resetTotalPeriod,   //menu -> Reset total Period
        /// <summary>
        /// count equals the number of recording transitions (8). Keep new members above it.
        /// </summary>
        count
    };

    public enum RecordingOutputs 
    { 
        DoNothing,
        DoStart,                            //EVENT_FILE_OPEN, {EVENT_PRE_INIT}
        DoStop,                             //EVENT_FILE_STOP
        DoWrite,                            //{EVENT_FILE_WRITE_xx}
        DoStartPost,                        //EVENT_FILE_WRITE_xx && close
        DoWritePost,                        //EVENT_FILE_WRITE_xx && !close
        DoContinue,                         //{EVENT_PAUSE_START}
        DoCloseDone,                        //{EVENT_CLOSE_DONE}
        DoCloseOpen,                        //EVENT_FILE_OPEN_WAIT only
        DoSwapTemporaryProject              //memory overload in log display or slow display.
    };

    public enum TemporaryProjectSource
    {
        /// <summary>
        /// The values are distinct powers of two, so several sources can be combined with bitwise
        /// OR and tested with AND.
        /// </summary>
        None = 0,
        LoggingDisplayBuffer = 1,
        FastLoggingDisplayBuffer = 2,
        PeriodLoggingDisplayBuffer = 4,
        SlowDisplayBuffer = 8,
        SoundFunctionBlock = 16,
        /// <summary>
        /// AllSources is 1 | 2 | 4 | 8 | 16 = 31, every buffer source together.
        /// </summary>
        AllSources = 31,
        /// <summary>
        /// SaveNow is bit 32, outside AllSources, so it can be combined with any set of sources
        /// without being mistaken for one of them.
        /// </summary>
        SaveNow = 32,
    };
   
    public enum TriggerState { None, Halted, TriggerWait, TriggerReceived, Stop, Count };
    public enum SoundRecordingCommands { noRecording, openRecording, writeRecording, closeRecording, closeOpenRecording, dragSelectRecording, switchRecording };    
}
