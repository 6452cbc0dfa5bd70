#region Using

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using System;
using PRIROLOR.BasicEnv.Application;
#endregion


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Application interface for the current measurement template model.
    /// </summary>
    public interface ITemplateModel
    {
        /// <summary>
        /// Used by BuildingAcousticsModel/OccupationalHealthModel to Load and Save 
        /// K Factor in OutputSetup. Do not change this value for other Templates.
        /// By default IgnoreSetupLocked is False.
        /// </summary>
        bool IgnoreSetupLocked { get; set; }
        /// <summary>
        /// Separs one project for earch project concernning this task.
        /// </summary>
        IProjectData[] ProjectData { get; }

        /// <summary>
        /// The name of the template, independent of the UI text and localization
        /// </summary>
        string TemplateType { get; }

        /// <summary>
        /// Name of the template e.g. Building Acoustics, MemTest etc.
        /// </summary>
        /// <remarks>Deprecated – Platform 5150</remarks>
        string TemplateTypeName { get; }

        /// <summary>
        /// Version of TemplateType.
        /// </summary>
        /// <remarks>Deprecated – Platform 5150</remarks>
        string TemplateTypeVersion { get; }

        /// <summary>
        /// TemplateTypeName and TemplateTypeVersion
        /// </summary>
        /// <remarks>Deprecated – Platform 5150</remarks>
        string ApplicationDescription { get; }

        /// <summary>
        /// Closes the project that is open in this template.
        /// </summary>
        void CloseProject();

        /// <summary>
        /// Is this change actually confirmed?
        /// This method will only consider changes that IS limiting the current measurement
        /// </summary>
        /// <returns>True if the change is accepted</returns>
        bool ConfirmChange(ConfirmedChange change, ref bool needsRestart);


        /// <summary>
        /// Asks whether switching from currentDevice to newDevice can be accepted while measuring.
        /// </summary>
        bool ConfirmChange2(IPersistentDataDevice currentDevice, IPersistentDataDevice newDevice);

        /// <summary>
        /// The model expors its parameterinterfaces so that a measurment can be reloaded
        /// on another instrument type.
        /// </summary>
        void Export(IProjectData projectData, out IParameterCollection systemParameters, out IParameterCollection setupParameters, out IParameterCollection outputParameters, out IDataDescriptorCollection recordingDescriptors);

        /// <summary>
        /// Load Template info from Project at Startup. Note that Transducer info is not loaded at this time.
        /// </summary>
        bool LoadFromProject(IPersistentDataProject project, bool loadTransducer);

        /// <summary>
        /// Load Template info from PersistentDataTemplate
        /// </summary>
        bool LoadFromTemplate(IPersistentDataTemplate template);


        /// <summary>
        /// Pause the measurement, or Idle the instrument. 
        /// </summary>
        void Pause();

        /// <summary>
        /// Save Template info to the current project.
        /// </summary>
        bool SaveToProject(bool shutdown, out bool moveAnnotations);

        /// <summary>
        /// Repairs the markers of the current project.
        /// </summary>
        void RepairMarkers();

        /// <summary>
        /// Save Template info to the current PersistentDataTemplate
        /// </summary>
        bool SaveToTemplate(IPersistentDataTemplate template);

        /// <summary>
        /// returns false if the template type is invalid.
        /// </summary>
        bool ShouldLoadLastProject(IPersistentDataProject lastProject);


        /// <summary>
        /// Setup the instrument and startup the measurement
        /// </summary>
        void Start();

        /// <summary>
        /// Shutdown the measurment and put the instrument in idle.
        /// WARNING: not the same as in SLM were it is hardware.
        /// </summary>
        void Stop();

        /// <summary>
        /// Initialize the model to calibration mode
        /// </summary>
        void StartCalibration();


        /// <summary>
        /// Continue measuring in calibration mode
        /// </summary>
        void ContinueCalibration();

        /// <summary>
        /// Starts a CIC calibration; typeOfCIC is passed untyped, so callers and the model must
        /// agree on its type.
        /// </summary>
        void StartCICCalibration(object typeOfCIC);

        /// <summary>
        /// Stop the CIC measurement
        /// </summary>
        void StopCICCalibration();

        /// <summary>
        /// Stop the measurement in the current calibration mode
        /// </summary>
        void StopCalibration();

        /// <summary>
        /// Put the model in idle mode.
        /// </summary>
        void Suspend();

        /// <summary>
        /// Enter the current calibration mode if still active from the idle mode
        /// </summary>
        void UnSuspend();

        /// <summary>
        /// Retur an array of floats containing the instantaneous cpu load for this model.
        /// Can return null (or an empty array) for models not present on the Platform side.
        /// However, when supported this array typically contains one element for each cpu 
        /// in the machine (e.g. 2 elements for BZ7230, or 1 element for BZ7131) 
        /// whereas each element contains the instantaneous load in percent for each cpu.
        /// </summary>
        float[] CpuInstantaneousLoad();

        /// <summary>
        /// Create an annotation for the current measurement.
        /// This includes pressing the Mark key.
        /// </summary>
        IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, DateTimeZone dateTimeZone);

        /// <summary>
        /// Create an empty sound annotation with the matching soundrecording, to save space.
        /// See also SoundAnnotation().
        /// </summary>
        IPersistentDataAnnotation CreateSoundAnnotation(DateTimeZone dateTimeZone);

        /// <summary>
        /// Inserts a sound annotation at the corresponding place of this annotation in the soundrecording.
        /// Normaly not done in realtime.
        /// See also CreateSoundAnnotation().
        /// </summary>
        void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone);

        /// <summary>
        /// Inserts a sound annotation at the corresponding place of this annotation in the soundrecording.
        /// Normaly not done in realtime.
        /// See also CreateSoundAnnotation().
        /// </summary>
        void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, DateTimeZone startTime, DateTimeZone stopTime);

        /// <summary>
        /// Must be called after the given project has been reloaded
        /// </summary>
        /// <param name="project">The project that has been reloaded</param>
        void CompletedLoadFromProject(IPersistentDataProject project);
        /// <summary>
        /// Containers for profile annotations of this template.
        /// </summary>
        PersistentDataProfileAnnotationContainer[] ProfileAnnotationContainers { get; }

        /// <summary>
        /// Returns the required licenses for this template type.
        /// Returns an array of license names.
        /// Must always return an array even if templates does not have any requirements.
        /// </summary>
        string[] RequiredLicense { get; }

        /// <summary>
        /// Returns true if any measurement activities are busy.
        /// 
        /// Helper function necessary for SwitchingTaskHandlers to ensure that we DO NOT switch tasks
        /// during an ongoing measurement, basically the ViewModePresenter should handle any circumstance
        /// where we can somehow switch tasks while running/logging/calibrating.
        /// </summary>
        bool MeasurementBusy { get; }
        /// <summary>
        /// Calculate the N-values from Processing FFT
        /// In order to work innumerically the parameters are in int,
        /// and converted to double before used.
        /// </summary>
        /// <remarks>This function will only work properly up and until 3 decimals exactly rounded since all values are on 2 decimal format.</remarks>
        short[] CalculateLNValuesFullScaleLevel(int[] levelCounters, int nbrLevelCounters, int totalCounter, int underRangeCounter, int overRangeCounter, short fullScaleLevel, out short stdDev);
        /// <summary>
        /// Same calculation as CalculateLNValuesFullScaleLevel but without a full scale level.
        /// </summary>
        short[] CalculateLNValues(int[] levelCounters, int nbrLevelCounters, int totalCounter, int underRangeCounter, int overRangeCounter, out short stdDev);

        /// <summary>
        /// Calculate the N-values from Processing CPB
        /// </summary>
        /// <param name="levelCounters">Matrix containing the statistical levels values in Hi-Res level counter format for each projected band below and including the logging cpb.</param>
        /// <param name="nbrLevelCounters">Number of statistical levels (normally 201) values representing the DynamicCapability in steps of 0.1dB. This is the size of each element of the Matrix above.</param>
        /// <param name="noOfSpectralLines">the number of projected bands to return the LN value for, also the x-value for the first dimension of the Matrix to return</param>
        /// <param name="totalCounter">Array of RMS values for each projected band below and including the logging cpb.</param>
        /// <param name="underRangeCounter">Array of RMS values for each projected band below and including the logging cpb.</param>
        /// <param name="overRangeCounter">Array of RMS values for each projected band below and including the logging cpb.</param>
        /// <returns>CalculateLNValuesCpb returns a Matrix of LN and DfundamentalTons values for all CPBs above and including the Logging band.</returns>
        /// <remarks>This function will only work properly up and until 3 decimals exactly rounded since all values are on 2 decimal format.</remarks>
        short[][] CalculateLNValuesCpb(int[] levelCounters, int nbrLevelCounters, int noOfSpectralLines,  int[] totalCounter, int[] underRangeCounter, int[] overRangeCounter); 


        /// <summary>
        /// Returns all IDs of CPB modules this model has and can log.
        /// This method returns an empty string if nothing should be logged by the logging module from this model.
        /// By default this method returns "TriggerInputSetupParamterGroupId" By different inheritance,
        /// e.g. "TriggerInputSetupParamterGroupId3" or "TriggerInputSetupParamterGroupId" together with 
        /// "TriggerInputSetupParamterGroupId1", "TriggerInputSetupParamterGroupId2" and/or "TriggerInputSetupParamterGroupId3"
        /// </summary>
        string SetupParameterGroups();

        /// <summary>
        /// Gets a string with the all nodes not within the subscribed parametergroups that will be
        /// should be logged. Empty string gets you nothing.
        /// The string shall contain the nodes in *dotted, i.e. all* annotation and end with a blank char.
        /// </summary>
        string SetupParameterNodes();


        /// <summary>
        /// Check if watchdog is used
        /// </summary>
        bool UseWatchDog
        {
            // Read-only; each model decides this.
            get;
        }

        /// <summary>
        /// Check if we're on that stage where we should suspend the repeat update loop
        /// </summary>
        bool SuspendUpdate { get; }

        /// <summary>
        /// Returns if the current device has been changed which affects the measurement
        /// or not.
        /// </summary>
        /// <param name="device">The current device</param>
        /// <param name="newDevice">THe new device</param>
        /// <returns>True if current device has been changed and is used by the measurement task</returns>
        bool CurrentDeviceChanged(IPersistentDataDevice device, IPersistentDataDevice newDevice);

        /// <summary>
        /// Determines if the current job has been changed which affects the measurement
        /// or not.
        /// </summary>
        /// <param name="job">The current job</param>
        /// <param name="newJob">The new job</param>
        /// <returns>True if the current job has been changed and is used by the measurement task</returns>
        bool CurrentJobChanged(IPersistentDataJob job, IPersistentDataJob newJob);

        /// <summary>
        /// Delete a transducer from SETH and parameter manager
        /// </summary>
        void DeleteTransducer(string transducerId);

        /// <summary>
        /// Should the current template model muase its measurement
        /// </summary>
        bool Active { get; set; }

        /// <summary>
        /// Determines if it is possible to reuse the given project
        /// </summary>
        /// <param name="project">The project</param>
        /// <param name="functions">A list of functions have been used by this project. Each
        /// item in the list must a unique object, g.e. generic type.</param>
        /// <returns>True if it is possible to reuse the project, otherwise false.</returns>
        bool ReusePossible(IPersistentDataProject project, out object[] functions, out string[] names);
        /// <summary>
        /// Short form that only asks whether reuse is possible, without listing functions or names.
        /// </summary>
        bool ReusePossible(IPersistentDataProject project);


        /// <summary>
        /// Reuse project data from the persistent data
        /// </summary>
        /// <param name="sourceProject">The project to reuse from</param>
        /// <param name="function">The function, which is to reused</param>
        /// <returns>True if the project was successfully reused</returns>
        bool Reuse(IPersistentDataProject sourceProject, object function);

        /// <summary>Processing on templatemodel alarm.</summary>
        /// <param name="messageTag">The module message tag.</param>
        /// <param name="alarm">Language neutral alarm identity.</param>
        /// <returns>Status information including measurement units.</returns>
        string AlarmInformation(string messageTag, Alarm alarm);

        /// <summary>
        /// Clipboard state for segment actions such as Copy, Cut and Paste.
        /// </summary>
        ClipBoardState ClipboardState { get; }

        /// <summary>
        /// Save metadata to project
        /// </summary>
        bool SaveMetadata();

        /// <summary>
        /// Restart the system if not confirmed by the user
        /// </summary>
        /// <param name="message">The message</param>
        void SystemRestart(string message);

        /// <summary>
        /// A helper to confirm a restart of the system
        /// </summary>
        bool ConfirmSystemRestart();

        /// <summary>
        /// Saves a GPS annotation into the given container.
        /// </summary>
        void SaveGpsAnnotation(IPersistentDataAnnotationContainer container);

        /// <summary>
        /// Determines if command cmdName is enabled in the current PopulatedView
        /// </summary>
        /// <param name="cmdName">The fully-qualified name of the command</param>
        /// <returns>True of command is enabled. False if command is not enabled or cmdName is unknown in this PopulatedView</returns>
        bool CommandAllowed(string cmdName);


    };
}
