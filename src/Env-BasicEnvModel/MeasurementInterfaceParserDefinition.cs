using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This enum describes the type of the ANSI surface manager.
    /// </summary>
    public enum ANSIType
    {
        /// <summary>
        /// Names of the ANSI surface manager types; stored via the ANSIType property of
        /// IANSISurfaceManager.
        /// </summary>
        halfN,
        fullN
    }

    /// <summary>
    /// The currently selected template in the Basic Level Meter application
    /// </summary>
    public enum BasicEnvTemplateModel
    {
        /// <summary>
        /// Template kinds the Basic Level Meter application can select; None means no template is
        /// chosen.
        /// </summary>
        None,
        SLM,
        CPB,
        LoggingSLM,
        LoggingCPB,
        EnhancedLoggingCPB,
        ReverberationTime,
        SLMLight,
        CPBLight1_1,
        CPBLight1_3,
        LoggingSLMLight,
        FFT,
        LoggingCPBLight1_1,
        LoggingCPBLight1_3,
        LoggingCPBMatronLight1_3,
        LoggingSLMMatronLight,
        BuildingAcoustics,
        DualChannelBuildingAcoustics,
        NMT,
        EnhancedLoggingSLM,
		/// <summary>
		/// Appended after EnhancedLoggingSLM so the implicit values of earlier members stay
		/// unchanged.
		/// </summary>
		SI
    }

    /// <summary>
    /// The type of surface (box) the <code>ISoundOutputMapping</code> belongs to.
    /// </summary>
    public enum BoxSurfaceType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Front of a box
        /// </summary>
        Front,
        /// <summary>
        /// Back of a box
        /// </summary>
        Back,
        /// <summary>
        /// Left of a box
        /// </summary>
        Left,
        /// <summary>
        /// Right of a box
        /// </summary>
        Right,
        /// <summary>
        /// Top of a box
        /// </summary>
        Top
    }

    /// <summary>
    /// Drag select status.
    /// </summary>
    public enum DragSelectStatus
    {
        /// <summary>
        /// Result of a drag select request; the Denied values give the reason it was refused.
        /// </summary>
        OK,
        Denied_RecordingIsActive,
        Denied_NoRelevantDataInBuffer
    }

    /// <summary>
    /// Explicit values keep the numeric meaning stable if members are reordered.
    /// </summary>
    public enum EBandWidth { Broadband = 0, Spectrum = 1, NotAppliccable = 2 };

    /// <summary>
    /// The type of parameter.
    /// </summary>
    public enum EParameterType
    {
        /// <summary>
        /// No specific type. Helpful if derivates need their own type and need to build there own result folder
        /// </summary>
        None = -1,
        /// <summary>
        /// Instantaneous value
        /// </summary>
        Inst = 0,
        /// <summary>
        /// Equivalent value
        /// </summary>
        eq = 1,
        /// <summary>
        /// Minimum value
        /// </summary>
        min = 2,
        /// <summary>
        /// Maximum value
        /// </summary>
        max = 3,
        /// <summary>
        /// Minimum value of the minimum values
        /// </summary>
        minmin = 4,
        /// <summary>
        /// Maximum value of the maximum values
        /// </summary>
        maxmax = 5,
        /// <summary>
        /// Peak value (in the buildup of a rolling buffer)
        /// </summary>
        pk = 6,
        /// <summary>
        /// Maximum of the peaks (in the buildup of a rolling buffer)
        /// </summary>
        pkmax = 7,
        /// <summary>
        /// 5% value
        /// </summary>
        T5 = 8,
        /// <summary>
        /// 95% value
        /// </summary>
        Tm5 = 9,
        /// <summary>
        /// Current sample (for rolling buffer)
        /// </summary>
        Im = 10,
        /// <summary>
        /// Total amount of samples
        /// </summary>
        N = 11,
        /// <summary>
        /// Level exceedance in %
        /// </summary>
        OLPct = 12,
        /// <summary>
        /// Calculated average value
        /// </summary>
        lav = 13,
        /// <summary>
        /// For the moment just like lav, but needed to be able to discern a total average from a step average
        /// </summary>
        lepd = 14,
        /// <summary>
        /// Level Weighted average value
        /// </summary>
        lepv = 15,
        /// <summary>
        /// Time weighted average value
        /// </summary>
        twa = 16,
        /// <summary>
        /// Other values here carry no description; their meaning comes from the parameter names
        /// they produce.
        /// </summary>
        twav = 17,
        se = 18,
        /// <summary>
        /// Dose 
        /// </summary>
        dose = 19,
        /// <summary>
        /// Kept next to dose so the two dose results stay adjacent in numbering.
        /// </summary>
        doseq = 20,
        /// <summary>
        /// Projected dose
        /// </summary>
        proj = 21,
        /// <summary>
        /// Follows proj in the same way doseq follows dose.
        /// </summary>
        projq = 22,
        /// <summary>
        /// Single event ex->above. Used for example for the number of peak absolute value events.
        /// </summary>
        pksover = 23,
        /// <summary>
        /// Peak single event low->under exceedance levle.
        /// </summary>
        pklowlim = 24,
        /// <summary>
        /// Peak single event under-> above exceedance level.
        /// </summary>
        pkupplim = 25,
        /// <summary>
        /// Other type for jobs.
        /// </summary>
        Other,
    };

    /// <summary>
    /// Trigger settings for event detection starting at hourFrom; durations are 16-bit, so values
    /// above 32767 do not fit.
    /// </summary>
    public struct EventLevels
    {
        public TimeSpan hourFrom;
        public Int16 setl;
        public Int16 minDuration;
        public Int16 maxDuration;
        public Int16 endDuration;
        public EventTriggerType triggerType;
    }

    /// <summary>
    /// Definition of a ANSI GridSurfaceManager
    /// </summary>
    public interface IANSISurfaceManager : ISurfaceManager
    {
        /// <summary>
        /// The type of the ANSI Surface  manager
        /// </summary>
        ANSIType Type { get; set; }

        /// <summary>
        /// Selects whether rows or columns are doubled on an ANSI surface.
        /// </summary>
        DoubleWhat DoubleRowsOrCols { get; set; }

        /// <summary>
        /// The base name of a ANSI Surface Manager
        /// </summary>
        string BaseName { get; }
    }

    /// <summary>
    /// Definition of a base-item like a surface or segment.
    /// </summary>
    public interface IBaseItem
    {
        /// <summary>
        /// Any additonal text you like to provide (empty by default)
        /// </summary>
        string Tag { get; set;}

        /// <summary>
        /// The (unique) name of the base item.
        /// </summary>
        string Name { get; set;}

        /// <summary>
        /// Type of the item
        /// </summary>
        string Type { get; set;}

        /// <summary>
        /// The area of the base item.
        /// </summary>
        double Area { get; set;}
        
        /// <summary>
        /// The XML that represent the current state of the item.
        /// </summary>
        string Xml { get; set;}
    }

    /// <summary>
    /// Template model members specific to the Basic Level Meter application, on top of
    /// ITemplateModel.
    /// </summary>
    public interface IBasicEnvTemplateModel : ITemplateModel
    {
        string UsingFrontend { get;}
        bool CurrentProjectIsSaved { get; set;}
        bool LoadingSetup { get; set;}
        BasicEnvTemplateModel TemplateModelType { get; }
        bool AddUITemplateToTemporaryProject();
        void SaveSetup(PRIROLOR.BasicEnv.Storage.IStorageFolder storageFolder, bool saveTemplate);
        void SaveTotalParameterRecording();
        void PostProcessingResumeUpdate(bool save);
        void PostProcessingSuspendUpdate();
        PostProcessing LoggingPostProcessing { get;}
        PostProcessing PostProcessing { get;}
        PostProcessingNoise PostProcessingNoise { get; }
        PostProcessing EnhancedLoggingPostProcessing { get; }
        PostProcessingOccHealth EnhancedLoggingPostProcessingOccHealth { get; }
        bool TestSignal { get; set; }
        Int32 CurrentProfileAnnotationContainer { get; set; }
        void ReplaceTemporaryTransducers();
    }

    /// <summary>
    /// Definition of a parallelepiped, wich is a solid composed of six plane faces, each of wich is a parallelogram, 
    /// and opposite faces of which are parallel.
    /// </summary>
    public interface IBox : ISolid, IBaseItem
    {
        /// <summary>
        /// The width of the parallelepiped box. 
        /// </summary>
        double Width { get; set;}
        /// <summary>
        /// The height of the parallelepiped box.
        /// </summary>
        double Height { get; set;}
        /// <summary>
        /// The depth (length) of the parallelepiped. 
        /// </summary>
        double Depth { get; set;}

        /// <summary>
        /// Reference to the <code>BoxSurface</code> of the fron item.
        /// </summary>
        IBoxSurface Front { get; }
        /// <summary>
        /// Reference to the <code>BoxSurface</code> of the back item.
        /// </summary>
        IBoxSurface Back { get; }
        /// <summary>
        /// Reference to the <code>BoxSurface</code> of the left item.
        /// </summary>
        IBoxSurface Left { get; }
        /// <summary>
        /// Reference to the <code>BoxSurface</code> of the right item.
        /// </summary>
        IBoxSurface Right { get; }
        /// <summary>
        /// Reference to the <code>BoxSurface</code> of the top item.
        /// </summary>
        IBoxSurface Top { get; }
    }

    /// <summary>
    /// Definition of a circular cylinder (solid).
    /// </summary>
    public interface ICylinder : ISolid, IBaseItem
    {
        /// <summary>
        /// Radius of the surface of the cylinder.
        /// </summary>
        double Radius { get; set;}
        /// <summary>
        /// Height of the cylinder.
        /// </summary>
        double Height { get; set;}

        /// <summary>
        /// Reference to the cylinder surface.
        /// </summary>
        ICylinderSurface Surface { get; }
    }

    /// <summary>
    /// Definition of a cylinder segment which is a rectangular piece of the total surface of the cylinder.
    /// </summary>
    public interface ICylinderSegment : ISegment, ISegmentBaseItem, IBaseItem
    {
        /// <summary>
        /// Radius of the cylinder surface.
        /// </summary>
        double Radius { get; set;}
        /// <summary>
        /// The height of the cylinder.
        /// </summary>
        double Height { get; set;}
        /// <summary>
        /// Angle of the segment.
        /// </summary>
        double Angle { get; set;}
    }

    /// <summary>
    /// The surface of a cylinder.
    /// </summary>
    public interface ICylinderSurface : ISurface, ISurfaceGrid, IBaseItem
    {
        /// <summary>
        /// The radius of the surface.
        /// </summary>
        double Radius { get; set;}
        /// <summary>
        /// The height of the surface.
        /// </summary>
        double Height { get; set;}

        /// <summary>
        /// The height of the segment(s) per surface row (independent of row).
        /// </summary>
        double SegmentHeight { get; set;}
        /// <summary>
        /// The hight of the last segment per surface row.
        /// </summary>
        double LastSegmentHeight { get; set;}

        /// <summary>
        /// Angle of a segment (in degrees).
        /// </summary>
        double DeltaAngle { get; set;}
        /// <summary>
        /// Area of a segment.
        /// </summary>
        double SegmentArea { get; set;}
        /// <summary>
        /// Last segment area.
        /// </summary>
        double LastSegmentArea { get; set;}
    }

    /// <summary>
    /// Definition of a grid coordinate
    /// </summary>
    public interface IGridCoordinates
    {
        /// <summary>
        /// The specific row of the coordinate
        /// </summary>
        int Row { get; set; }

        /// <summary>
        /// The specific column of the coordinate
        /// </summary>
        int Column { get; set; }

        /// <summary>
        /// The actual coordinate(Icon)
        /// </summary>
        int Coordinate { get; }
    }

    /// <summary>
    /// This interface defines the measurement machine within a Basic Level Meter measurement (project).
    /// </summary>
    public interface IMeasurementMachine
    {
        /// <summary>Backerase</summary>
        void BackErase();

        /// <summary>
        /// Measurement machine can store.
        /// </summary>
        bool CantStore { get;}

        /// <summary>
        /// Instantaneous load of the sound CPU.
        /// </summary>
        float SoundCpuInstantaneousLoad { get; }

        /// <summary>
        /// Instantaneous load of the display buffer CPU.
        /// </summary>
        float DisplayBufferCpuInstantaneousLoad { get; }

        /// <summary>
        /// Instantaneous load of the frontend CPU.
        /// </summary>
        float FrontendCpuInstantaneousLoad { get; }

        /// <summary>
        /// Name of the frontend.
        /// </summary>
        string FrontendName { get; }

        /// <summary>
        /// Data has been stored.
        /// </summary>
        bool HasStored { get; }

        /// <summary>
        /// Switches the test signal on or off for the measurement.
        /// </summary>
        bool TestSignal { get; set; }

        /// <summary>
        /// Test Function
        /// </summary>
        void Event();

        /// <summary>
        /// Lighter variant of Event.
        /// </summary>
        void LightEvent();

        /// <summary>
        /// Test Function
        /// </summary>
        void EventVoltageLevel(bool level);

        /// <summary>
        /// Clears the state set by EventVoltageLevel.
        /// </summary>
        void ResetVoltageLevelEvent();

        /// <summary>
        /// Raises the ZH0666 event; ResetZH0666Event clears it.
        /// </summary>
        void EventZH0666();

        void ResetZH0666Event();

        /// <summary>
        /// Creates the measurement output parameters; false builds them without measurement
        /// support.
        /// </summary>
        void CreateSetMeasurementOutputs(bool measurementsSupported);

        /// <summary>
        /// Asks the machine to accept a confirmed change; returns whether the change is allowed.
        /// </summary>
        bool ConfirmChange(ConfirmedChange change);

        /// <summary>
        /// Detaches handlers attached to setup parameter changes.
        /// </summary>
        void DisconnectSetupParameterEventHandlers();

        /// <summary>
        /// Passes user interface feedback to the measurement machine.
        /// </summary>
        void GUIFeedBack(FeedBack feedBack);

        /// <summary>
        /// Initializes the mesaurement machine.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Initialize the measurement machine including post processing etc.
        /// </summary>
        /// <param name="createFuntionBlocks"></param>
        void Initialize(bool createFuntionBlocks);

        /// <summary>
        /// Intialize extra setup parameters of the measurement machine.
        /// No matter if a template wants output parameters of not, once a measurement machine is instantiated it tries to create
        /// these output parameters. Since this method is abstract the measurement machine creates a NoMeasurementMachine that only
        /// provides these output parameters without any further functionality.
        /// </summary>
        void InitializeExtraSetupParameters();

        /// <summary>
        /// Initialize events for changes of extra setup parameters.
        /// No matter if a template wants output parameters of not, once a measurement machine is instantiated it tries to create
        /// these output parameters. Since this method is abstract the measurement machine creates a NoMeasurementMachine that only
        /// provides these output parameters without any further functionality.
        /// </summary>
        void InitializeExtraSetupParameterEvents();

        /// <summary>
        /// Pause or continue the measurement.
        /// </summary>
        void PauseContinue();

        /// <summary>
        /// Reinitializes the measurement machine and all associated complex data.
        /// </summary>
        void ReInitialize(bool suspend);

        /// <summary>
        /// Resets the measurement machine an all its components.
        /// </summary>
        void Reset();

        /// <summary>
        /// Resets the <code>RT measurement machine</code>.
        /// </summary>
        void ResetRT();

        /// <summary>
        /// Reset the broad analysis.
        /// </summary>
        void ResetBA();
        
        /// <summary>
        /// Starts the measurement machine.
        /// </summary>
        void Start();

        /// <summary>
        /// Starts a calibration.
        /// NOTE: Currently only supported by the CPB templates.
        /// </summary>
        void StartCalibration();

        ///<summary>
        ///Continue a calibration.
        ///NOTE: Currently only supported by the CPB templates.
        ///</summary>
        void ContinueCalibration();

        /// <summary>
        /// Starts a CIC calibration of the given type.
        /// </summary>
        void StartCICCalibration(CICType typeOfCIC);

        /// <summary>
        /// Start up, between pause and continue. Applicable to all templates
        /// </summary>
        void StartUp();

        /// <summary>
        /// Stops the measurement machine.
        /// </summary>
        void Stop();

        /// <summary>
        /// Stops a calibration.
        /// NOTE: Currently only supported by the CPB templates.
        /// </summary>
        void StopCalibration();

        /// <summary>
        /// Stops a CIC calibration.
        /// </summary>
        void StopCICCalibration();

        /// <summary>
        /// Store data of the measurement.
        /// </summary>
        void Store();

        /// <summary>
        /// Suspend (stop) the update of the measurement machine.
        /// </summary>
        /// <param name="suspend"><code>true</code> suspend update, <code>false</code> continue update.</param>
        void SuspendUpdate(Boolean suspend);

        /// <summary>
        /// Suspends updates while windscreen parameters change.
        /// </summary>
        bool WindscreenSuspendUpdate { get; set; }

        /// <summary>
        /// Save the Output Parameter recording time to the storage
        /// </summary>
        /// <param name="save"><code>true</code> save, <code>false</code> restore previous setting.</param>
        void SaveOrRestoreSetup(Boolean save);

        /// <summary>
        /// Suspends the property to maintain the pause state when a new channel is attached
        /// </summary>
        void Suspend();

        /// <summary>
        /// Acts according to the state of the measurement
        /// </summary>
        void UnSuspend();

        /// <summary>
        /// Create an Annotation for the SoundRecorder
        /// </summary>
        /// <param name="type">Annotation Type</param>
        /// <returns></returns>
        IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone);

        /// <summary>
        /// Create an Annotation for the SoundRecorder
        /// </summary>
        /// <returns></returns>    
        IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone);


        /// <summary> Communicates the final result of the data store attempt. </summary>
        void DataStored();

        /// <summary> Communicates that data has NOT been stored (for some reason). </summary>
        void DataNotStored();

        /// <summary> Returns TRUE when measurement is busy </summary>
        Boolean MeasurementBusy { get;}
        /// <summary>
        /// Sound markers and recording control for the sound recorder, all using DateTimeZone
        /// timestamps.
        /// </summary>
        void SoundMarker(IPersistentDataAnnotation annotation, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone);
        void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, PRIROLOR.Platform.Utility.DateTimeZone startTime, PRIROLOR.Platform.Utility.DateTimeZone stopTime);
        void ExecuteTriggerInput();
        PRIROLOR.Platform.Utility.DateTimeZone SoundRecording(SoundRecordingMode callersMode, Boolean setSoundRecordingOn);
        bool MuteDirectInputToHeadphones { set;}
        void LevelMarker(PRIROLOR.Platform.Utility.DateTimeZone currentTime);
        bool LevelTrigger { set;}
        /// <summary> Will take care of most details when switching temporary projects (in normal BLM/OHM); </summary>
        void SwapTemporaryProject(TemporaryProjectSource source, PRIROLOR.Platform.Utility.DateTimeZone NewStartTime, PRIROLOR.Platform.Utility.DateTimeZone CurrentEndTime);
        /// <summary> Delated unattended. Must be called on the project thread. </summary>
        IPersistentDataAnnotation SwapSound(PRIROLOR.Platform.Utility.DateTimeZone currentTime);
        /// <summary> Used by LogCalc Matron to start a parallell save when splitting becomes active </summary>
        void SetProjectPrefixFromDate(PRIROLOR.Platform.Utility.DateTimeZone startDateTimeZone);
        /// <summary>
        /// Selects which output parameter group the results come from.
        /// </summary>
        OutputParameterGroupIndex ResultSelector { get; }
        /// <summary>
        /// Perform a zoom out in two steps:<br></br>
        /// 1. Reduce the recording time periode time by a factor of 10.<br></br>
        /// 2. Extend the period back to normal if possible.
        /// </summary>
        void  ZoomOut();
        /// <summary>
        /// Perform a zoom out to no zoom:<br></br>
        /// Extend the period back to normal if possible.
        /// </summary>
        void NoZoom();

        /// <summary>
        /// Callback when a Int32 parameter has changed.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        void OnIntParameterChange(String parameterName, Int32 parameterValue);
        /// <summary>
        /// Callback when a Boolean parameter has changed.
        /// </summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="parameterValue">The new value</param>
        void OnBoolParameterChange(String parameterName, Boolean parameterValue);
        /// <summary>
        /// Callback when a Double parameter has changed.
        /// </summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="parameterValue">The new value</param>
        void OnDoubleParameterChange(String parameterName, Double parameterValue);

        /// <summary>
        /// Aligns the measurement with the reference.
        /// </summary>
        void AlignWithReference();

        /// <summary>
        /// Selects the spectrum type by its name.
        /// </summary>
        void SelectedSpectrumType(string spectrumType);

        /// <summary>
        /// Switches the Matron mode.
        /// </summary>
        void MatronSwitch();

        /// <summary>
        /// Removes the transducer that has the given id.
        /// </summary>
        void DeleteTransducer(string transducerId);

        /// <summary>
        /// Disconnect and Connect below should be called in pairs around windscreen changes.
        /// </summary>
        void DisconnectWindScreenParameters();

        void ConnectWindScreenParameters();

        /// <summary>
        /// Recomputes the full scale of the given channel.
        /// </summary>
        void UpdateFullScale(PRIROLOR.BasicEnv.Hardware.TChannels channel);
        /// <summary>
        /// Gets the gps data function block that is currently in use.
        /// </summary>
        GpsData GpsDataFunctionBlock { get;}
    }

    /// <summary>
    /// Definition of a plane which is flat, two dimensional surface.
    /// </summary>
    public interface IPlane : ISurface, ISurfaceGrid, IBaseItem
    {
        /// <summary>
        /// Width of the plane.
        /// </summary>
        double Width { get; set;}
        /// <summary>
        /// Height of the plane.
        /// </summary>
        double Height { get; set;}

		/// <summary>
		/// Width of a segment/tile
		/// </summary>
		double SegmentWidth { get;}
		/// <summary>
		/// Height of a segment/tile.
		/// </summary>
		double SegmentHeight { get;}

		/// <summary>
		/// Width of the last segment/tile (if exist, empty otherwise).
		/// </summary>
		double LastSegmentWidth { get;}
		/// <summary>
		/// Height of the last segment/tile (if exist, empty otherwise).
		/// </summary>
		double LastSegmentHeight { get;}

		/// <summary>
		/// Full path to the directory containing the measurement data and template file (for loading).
		/// </summary>
		String MeasurementDataPath { get; set;}
    }

    /// <summary>
    /// Definition of a rectangular segment of a plane surface.
    /// </summary>
    public interface IRectangleSegment : ISegment, ISegmentBaseItem, IBaseItem
    {
        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        double Width { get; set;}
        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        double Height { get; set;}
    }


    /// <summary>
    /// Definition to be used for any segment item for example segments from spheres or cylinders.
    /// </summary>
    public interface ISegmentBaseItem : IBaseItem
    {
        /// <summary>
        /// The current surface row.
        /// </summary>
        int Row { get; set;}

        /// <summary>
        /// The current surface column.
        /// </summary>
        int Column { get; set;}
    }


    /// <summary>
    /// This is the base interface for all solid shapes.
    /// </summary>
    public interface ISolid : IBaseItem
    {
        /// <summary>
        /// The calculated surface area of the solid.
        /// </summary>
        double SurfaceArea { get;}
    }

    /// <summary>
    /// Definition of a sphere which is a solid circular figure with all points of the surface
    /// the same distance from the centre.
    /// </summary>
    public interface ISphere : ISolid, IBaseItem
    {
        /// <summary>
        /// Radius of the sphere surface.
        /// </summary>
        double Radius { get; set;}

        /// <summary>
        /// Reference to the sphere surface.
        /// </summary>
        ISphereSurface Surface { get;}
    }

    /// <summary>
    /// Definition of a sphere segment which is a rectangular piece of the total surface of the sphere.
    /// </summary>
    public interface ISphereSegment : ISegment, ISegmentBaseItem, IBaseItem
    {
        /// <summary>
        /// Radius of the sphere.
        /// </summary>
        double Radius { get; set;}
        /// <summary>
        /// Height of the segment (just above the centre of the sphere).
        /// </summary>
        double Height { get; set;}
        /// <summary>
        /// The angle of the sphere segment.
        /// </summary>
        double Angle { get; set;}
    }

    /// <summary>
    /// The sphere surface.
    /// </summary>
    public interface ISphereSurface : ISurface, ISurfaceGrid, IBaseItem
    {
        /// <summary>
        /// The radius of the surface.
        /// </summary>
        double Radius { get; set;}

        /// <summary>
        /// The height of each segment (independent of row).
        /// </summary>
        double SegmentHeight { get; set;}
        /// <summary>
        /// The hight of the last segment per surface row.
        /// </summary>
        double LastSegmentHeight { get; set;}

        /// <summary>
        /// Angle of a segment per surface row (in degrees).
        /// </summary>
        double DeltaAngle { get; set;}
        /// <summary>
        /// Area of a segment.
        /// </summary>
        double SegmentArea { get; set;}

        /// <summary>
        /// Area of a cap.
        /// </summary>
        double CapArea { get; set;}
    }

    /// <summary>
    /// Definition of a measurement surface wich can exist of a number of segments.
    /// </summary>
    public interface ISurface : ISurfaceGrid, IBaseItem
    {
        /// <summary>
        /// Array containing the segment items.
        /// </summary>
        ISegment[] Segments { get;}
    }

    /// <summary>
    /// Definition of a surface with grid neigenbouring capabilities.
    /// </summary>
    public interface ISurfaceGrid : IBaseItem
    {
        /// <summary>
        /// The current surface row.
        /// </summary>
        int Row { get; set;}
        /// <summary>
        /// The current surface collumn.
        /// </summary>
        int Column { get; set;}

        /// <summary>
        /// The total number of planes (i.e. rows).
        /// </summary>
        int Rows { get; set;}

        /// <summary>
        /// The total number of segments in one plane (one dimension).
        /// </summary>
        int Columns { get; set;}

        /// <summary>
        /// The size of the surface, i.e. Rows * Collumns.
        /// </summary>
        int Size { get;}
    }
}
