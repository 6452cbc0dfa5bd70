/*
 * Runs the SI measurement machine's live duties apart from file IO. A background thread checks
 * both channels for a windscreen at intervals and, once the correction is confirmed, writes it to
 * the setup. The CPU-load and state queries read the state machine and display buffers, mostly
 * under the Enter/Leave lock. Surface handling finds or creates the project's "Surfaces" folder
 * and builds an ANSI or SI total surface from the Standard setup parameter. It also selects,
 * loads, names and saves surfaces, holding calculation off until loading ends. Frontend commands
 * are passed to every measurement component under a monitor, and Dispose stops the thread before
 * it releases those components and unhooks event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using System.Runtime.Serialization.Formatters.Binary;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Instrument
    /// handles everything not related to file IO.
    /// </summary>
    internal partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region Methods

        /// <summary>
        /// WindScreenAutoDetectThread
        /// </summary>
        protected override void WindScreenAutoDetectThread()
        {
            // The wait between checks is time warning periods of WarningPeriodMs each, and
            // suspendTime periods after a suspended or refused correction; with a WarningPeriodMs
            // of 1000 that is 3 s between checks and 30 s of back-off.
            const int time = 3;
            const int suspendTime = 30;

            int windScreenTime = time; // initial number of warning periods
            // Despite its name, arraySize holds the length of one sleep in milliseconds, and
            // windScreenPeriodMs counts periods, not milliseconds.
            int arraySize = WarningPeriodMs;
            int windScreenPeriodMs = windScreenTime;

            int k;
            // Declared outside the loop, the corrections keep the last values CheckWindScreen
            // produced; they are written to the setup only when a fresh check in the same cycle
            // reports a windscreen.
            WindScreenCorrection windScreenCorrection = WindScreenCorrection.NoCorrection;  // min value on enum
            WindScreenCorrection windScreenCorrection1 = WindScreenCorrection.NoCorrection;  // min value on enum
            bool active = true;

            // The three 2250 variants and any enum value not listed keep active true; 2270 and
            // TypeUnknown switch detection off.
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2250:
                case InstrumentTypes.Type2250Light:
                case InstrumentTypes.Type2250MatronLight:
                    active = true;
                    break;
                case InstrumentTypes.Type2270:
                case InstrumentTypes.TypeUnknown:
                    active = false;
                    break;
            }

            if (!active)
            {
                // With detection inactive, the auto-detect setting is forced Off for both
                // channels, yet the loop below still runs, only taking and releasing the lock each
                // cycle.
                setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.Off;
                setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = WindScreenAutoDetect.Off;
            }

            // The thread ends only when windScreenAutoDetectRunning is cleared, which Dispose does
            // before joining it.
            while (windScreenAutoDetectRunning)
            {
                // Sleeping one period at a time and testing the flag after each sleep means a stop
                // request waits at most one WarningPeriodMs instead of the whole interval.
                for (k = 0; k < windScreenPeriodMs; k++)
                {
                    Thread.Sleep(arraySize);
                    if (!this.windScreenAutoDetectRunning)
                    {
                        return;
                    }
                }

                // The interval is reset to the normal length here, so a back-off to suspendTime
                // lasts for one wait only.
                windScreenPeriodMs = windScreenTime;
                this.Enter();
                // The calibration state is sampled once under the lock and used for the whole
                // cycle.
                bool calibrationActive = siCalibration.CalibrationActive;
                bool windscreen = false;
                bool windscreen1 = false;
                try
                {
                    // 2270 / type2250 windscreen testing

                    if (active)
                    {
                        // This second Enter nests inside the one taken above; on each path every
                        // Enter is matched by a Leave, the outer one in the finally block.
                        this.Enter();
                        // No check runs while the state machine is running, so both windscreen
                        // flags stay false and nothing is applied during a measurement.
                        if (!this.stateMachine.Running)
                        {
                            this.CheckWindScreen(out windScreenCorrection, out windscreen, out windScreenCorrection1, out windscreen1);
                        }
                        this.Leave();

                        // A detected windscreen is ignored while calibration is active.
                        if (!calibrationActive)
                        {
                            if (windscreen || windscreen1)
                            {
                                // When updates are suspended, the correction is neither applied
                                // nor offered; the next check is only delayed by suspendTime
                                // periods.
                                if (WindscreenSuspendUpdate)
                                {
                                    windScreenPeriodMs = suspendTime;
                                }
                                else
                                {
                                    // The lock is released while ConfirmWindScreenCorrection runs
                                    // and taken again afterwards, so the count stays balanced for
                                    // the finally block and other lock users are not held off
                                    // meanwhile.
                                    this.Leave();
                                    if (ConfirmWindScreenCorrection())
                                    {
                                        // Both channels get their correction together, the second
                                        // through its channel-suffixed parameter, even if only one
                                        // channel reported a windscreen.
                                        this.model.SetupParameters["WindScreenCorrection"].Value = windScreenCorrection;
                                        this.model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value = windScreenCorrection1;
                                    }
                                    else
                                    {
                                        // A refused correction backs off for suspendTime periods
                                        // before asking again.
                                        windScreenPeriodMs = suspendTime;
                                    }
                                    this.Enter();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// CantStore
        /// </summary>
        public override bool CantStore
        {
            get
            {
                // Negates the state machine's CanStore while holding the lock.
                this.Enter();
                try
                {
                    return !stateMachine.CanStore;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// DisplayBufferCpuInstantaneousLoad
        /// </summary>
        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                // Sums the loads of the three display buffers; if any buffer is null, as after
                // Dispose, 0 is reported instead of a partial sum.
                if (slowDisplayBuffer != null && instDisplayBuffer != null && fastDisplayBuffer != null)
                {
                    return slowDisplayBuffer.CpuInstantaneousLoad + instDisplayBuffer.CpuInstantaneousLoad + fastDisplayBuffer.CpuInstantaneousLoad;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// SoundCpuInstantaneousLoad
        /// </summary>
        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// FrontendCpuInstantaneousLoad
        /// </summary>
        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                return this.frontend.CpuInstantaneousLoad;
            }
        }

        /// <summary>
        /// FrontendName
        /// </summary>
        public override string FrontendName
        {
            get
            {
                return this.frontend.Name;
            }
        }

        /// <summary>
        /// HasStored
        /// </summary>
        public override bool HasStored
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// TestSignal
        /// </summary>
        public override bool TestSignal
        {
            get
            {
                // A test signal is not supported here: the getter always returns false and the
                // setter ignores its value.
                return false;
            }

            set
            {
            }
        }
        #endregion

        #region SI Measurement Methods

        /// <summary>
        /// HasBeenMeasuringForLongPeriod
        /// </summary>
        protected virtual bool HasBeenMeasuringForLongPeriod()
        {
            this.Enter();
            try
            {
                // True only while running and once the slow display buffer's elapsed time reaches
                // 1000 in that buffer's own units; the check is made under the lock.
                return (this.stateMachine.Running && this.slowDisplayBuffer.ElapsedTime >= 1000);
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// HasMeasured
        /// </summary>
        public bool HasMeasured
        {
            get
            {
                // Reads the slow display buffer without taking the lock, and any elapsed time
                // above zero counts as having measured; the buffer must still exist, so this
                // cannot be read after Dispose.
                return (this.slowDisplayBuffer.ElapsedTime > 0);
            }
        }

        /// <summary>
        /// IsMeasuring
        /// </summary>
        protected virtual bool IsMeasuring()
        {
            this.Enter();

            try
            {
                // Reports the state machine's Measuring flag, which is separate from the Running
                // flag used by the other checks.
                return this.stateMachine.Measuring;
            }
            finally 
            { 
                this.Leave(); 
            }
        }
        #endregion

        #region Private SI Measurement Methods

        /// <summary>
        /// Surface subfolder name
        /// </summary>
        public string GetPath( IPersistentDataProject project, bool create, bool deleteSGMFiles )
        {
            // Looks up the project's "Surfaces" subfolder; when it is missing, the folder is
            // created only if create is true, and otherwise the method returns null.
            IStorageFolder storageFolder = project.StorageFolder.GetFolder("Surfaces");

            if (storageFolder == null)
            {
                if (create)
                {
                    storageFolder = project.StorageFolder.CreateFolder("Surfaces");
                }
                else
                {
                    return null;
                }
            }

            if (deleteSGMFiles)
            {
                // SGM files are deleted from the folder, new or existing, only when deleteSGMFiles
                // is set.
                SurfaceManager.DeleteSGMFiles(storageFolder);
            }

            // Device path and folder path are joined and end with a backslash, so callers can
            // append a file name directly; a DevicePath of X: and a FullPath of \P\Surfaces give
            // X:\P\Surfaces\.
            return storageFolder.Device.DevicePath + storageFolder.FullPath + @"\";
        }

        /// <summary>
        /// SurfacePath
        /// </summary>
        private string SurfacePath
        {
            get
            {
                string surfacePath = null;
                IPersistentDataProject project = null;

                // The current project comes first, and the temporary project is the fallback.
                if (model.CurrentProject != null)
                {
                    project = model.CurrentProject;
                }
                else
                {
                    project = model.TemporaryProject;
                }

                // project can be null when App is started and no projects available in the folder
                if (project != null)
                {
                    // Because the folder is created on demand, reading SurfacePath can add a
                    // Surfaces folder to the project; SGM files are left in place.
                    surfacePath = GetPath(project, true, false);
                }

                // Null when neither a current nor a temporary project exists.
                return surfacePath;
            }
        }

        /// <summary>
        /// Selects the current surface and loads its data
        /// </summary>
        public void SetCurrentSurface(int surfaceNumber)
        {
            // An unknown surface number gives null here and leaves the selection, data and names
            // unchanged.
            ISurfaceManager surface = TotalSurface.Surface(surfaceNumber);

            if (surface != null)
            {
                // The selection is set before CurrentSurface is read for loading, and calculation
                // stays delayed until loading and naming are both done.
                TotalSurface.SelectedSurface = surfaceNumber;

                // No calculations till the end when all has been loaded
                TotalSurface.DelayCalculation = true;

                // Load 
                TotalSurface.CurrentSurface.LoadData(true);

                // Update 
                this.SetCurrentSurfaceName( surfaceNumber );

                // Clearing the delay lets calculation run on the fully loaded and named surface.
                TotalSurface.DelayCalculation = false;
            }
        }

        /// <summary>
        /// Sets surface name
        /// </summary>
        private void SetCurrentSurfaceName( int surfaceNumber )
        {
            IParameter surfaceNames = this.model.SetupParameters["SurfaceNames"];
            // surfaceNumber is 1-based: surface 3 reads ListValues[2] of the explicit list held in
            // the first value-domain element.
            string currentName = (string)(surfaceNames.ValueDomain.Elements[0] as IValueDomainExplicitList).ListValues[surfaceNumber - 1];
            // SurfaceNames takes the full list entry, while SurfaceName takes only the base name
            // that ANSISurfaceManager.GetBaseName derives from it.
            surfaceNames.ValueString = currentName;
            this.model.SetupParameters["SurfaceName"].ValueString = ANSISurfaceManager.GetBaseName(currentName);
        }

        /// <summary>
        /// Loads the surface data found in the given path
        /// </summary>
        public void LoadSurfaceData(string path)
        {
            // Does nothing until CreateTotalSurface has built a total surface.
            if (TotalSurface != null)
            {
                // The path is set before reselecting, so SetCurrentSurface loads the surface
                // stored in SurfaceNumber from the new location.
                TotalSurface.CurrentPath = path;
                int surfaceNumber = this.model.SetupParameters["SurfaceNumber"].ValueInt32;
                this.SetCurrentSurface(surfaceNumber);
            }
        }

        /// <summary>
        /// Save current surface
        /// </summary>
        public void SaveCurrentSurface()
        {
            // The total surface is saved first, then the current surface's info if a surface is
            // selected, and only then is everything reset, so nothing is cleared before it is
            // written.
            TotalSurface.Save();

            if ( TotalSurface.CurrentSurface != null )
                TotalSurface.CurrentSurface.SaveSurfaceInfo();

            TotalSurface.Reset();
        }

        /// <summary>
        /// Initialize a new surface
        /// </summary>
        public void CreateTotalSurface(string path)
        {
            // Any previous total surface is disposed and dropped before a new one replaces it.
            if (TotalSurface != null)
            {
                TotalSurface.Dispose();
                TotalSurface = null;
            }

            // The Standard setup parameter picks the type: ANSIs12_2 builds an ANSITotalSurface,
            // and any other standard builds an SITotalSurface.
            if ( SIStandard.ANSIs12_2 == (SIStandard)model.SetupParameters["Standard"].Value )
                TotalSurface = new ANSITotalSurface(model);
            else
                TotalSurface = new SITotalSurface( model );

            // Path, delayed calculation and loading come first; SegmentOrder is then copied from
            // the setup and the stored selection is reselected, so calculation waits until the
            // delay is cleared at the end.
            TotalSurface.CurrentPath = path;
            TotalSurface.DelayCalculation = true; // Do not calculate anything until loading is complete
            TotalSurface.LoadData();
            TotalSurface.SegmentOrder = (SegmentOrder)this.setupParameters["SegmentOrder"].Value;

            // SetCurrentSurface clears the delay itself when the surface exists; the assignment
            // below leaves calculation enabled in either case.
            this.SetCurrentSurface(TotalSurface.SelectedSurface);
            TotalSurface.DelayCalculation = false; // Restore state and Invoke calculation
        }

        /// <summary>
        /// Local name handler for Rows and Columns parameters
        /// </summary>
        private void RowsColsLocalName(int surfaceNumber)
        {
            // Initializes the name back to normal
            string localName = this.setupParameters["Rows"].LocalName;

            // Any earlier suffix is stripped first so suffixes never stack, and Columns is
            // stripped only when Rows carried the same suffix; the 4 and 2 characters removed must
            // match the lengths of halfN and fullN.
            if (localName.EndsWith(halfN))
            {
                this.setupParameters["Rows"].LocalName = localName.Remove(localName.Length - 4, 4);
                localName = this.setupParameters["Columns"].LocalName;

                if (localName.EndsWith(halfN))
                {
                    this.setupParameters["Columns"].LocalName = localName.Remove(localName.Length - 4, 4);
                }
            }
            else if (localName.EndsWith(fullN))
            {
                this.setupParameters["Rows"].LocalName = localName.Remove(localName.Length - 2, 2);
                localName = this.setupParameters["Columns"].LocalName;

                if (localName.EndsWith(fullN))
                {
                    this.setupParameters["Columns"].LocalName = localName.Remove(localName.Length - 2, 2);
                }
            }

            // For ANSI we have even surfaces adopting N and odd adopting N/2
            if (surfaceNumber > 0 && SIStandard.ANSIs12_2 == (SIStandard)this.setupParameters["Standard"].Value)
            {
                // ANSI even surfaces, such as 2 or 4, get fullN and have Rows, Columns and the
                // four size parameters locked; the early return skips the re-enabling below.
                if (surfaceNumber % 2 == 0)
                {
                    this.setupParameters["Rows"].LocalName += fullN;
                    this.setupParameters["Columns"].LocalName += fullN;
                    this.setupParameters["Rows"].Enabled = false;
                    this.setupParameters["Columns"].Enabled = false;

                    this.setupParameters["SurfaceHeight"].Enabled = false;
                    this.setupParameters["SurfaceWidth"].Enabled = false;
                    this.setupParameters["SegmentHeight"].Enabled = false;
                    this.setupParameters["SegmentWidth"].Enabled = false;
                    return;
                }
                else
                {
                    // ANSI odd surfaces, such as 1 or 3, get halfN and stay editable.
                    this.setupParameters["Rows"].LocalName += halfN;
                    this.setupParameters["Columns"].LocalName += halfN;
                }
            }

            // Reached for odd ANSI surfaces, for surface numbers of 0 or less and for every
            // non-ANSI standard, all of which leave the six parameters enabled.
            this.setupParameters["Rows"].Enabled = true;
            this.setupParameters["Columns"].Enabled = true;
            this.setupParameters["SurfaceHeight"].Enabled = true;
            this.setupParameters["SurfaceWidth"].Enabled = true;
            this.setupParameters["SegmentHeight"].Enabled = true;
            this.setupParameters["SegmentWidth"].Enabled = true;
        }

        /// <summary>
        /// When moving to verification mode, this property is set
        /// in order to select the type of noise to be output
        /// from the embedded unit according to the noise type
        /// selected in the GUI
        /// </summary>
        private bool NoiseGenerator
        {
            set
            {
                // Does nothing unless measurements are supported and the AuxOutput parameter
                // exists and is set to Generator.
                if (measurementsSupported)
                {
                    if ((this.setupParameters["AuxOutput"] != null) &&
                        ((AUXOutputType)this.setupParameters["AuxOutput"].Value == AUXOutputType.Generator))
                    {
                        if (value == true)
                        {
                            // Analog output is switched on before the noise generator starts and
                            // off only after it stops, so within this setter the generator never
                            // runs with the output off.
                            this.frontend.Settings.AnalogOutputOn = true;
                            SetNoiseGenerator(true);
                        }
                        else
                        {
                            SetNoiseGenerator(false);
                            this.frontend.Settings.AnalogOutputOn = false;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Frontend
        /// </summary>
        public override FrontendBase Frontend
        {
            get
            {
                return frontend;
            }
        }

        /// <summary>
        /// TotalSurface
        /// </summary>
        public SITotalSurface TotalSurface
        {
            get
            {
                // The total surface is kept on the template model, cast to SIModel, not in this
                // machine.
                return (this.templateModel as SIModel).TotalSurface;
            }

            set
            {
                (this.templateModel as SIModel).TotalSurface = value;
            }
        }

        /// <summary>
        /// SetFrontendInputGain
        /// </summary>
        public void SetFrontendInputGain(TChannels channel, int gain)
        {
            // Ignored when measurements are not supported; otherwise full scale for the channel is
            // recomputed right after its gain changes.
            if (this.measurementsSupported)
            {
                this.frontend.Settings.SetInputgain(channel, gain);
                this.UpdateFullScale(channel);
            }
        }

        /// <summary>
        /// frontend_ExecuteCommand
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // Holding the monitor on this instance, each command reaches every measurement
            // component and then the three display buffers in a fixed order before another command
            // can enter.
            lock (this)
            {
                this.siInstantaneous.CommandHandler(commandType, data);
                this.siLeqAverager.CommandHandler(commandType, data);
                this.gpsData.CommandHandler(commandType, data);
                this.siTemporalVariability.CommandHandler(commandType, data);
                this.siScanAverager.CommandHandler(commandType, data);
                this.siAutoranger.CommandHandler(commandType, data);
                this.siAuralFeedbackMeasurement.CommandHandler(commandType, data);
                this.siAuralFeedbackCompass.CommandHandler(commandType, data);
                this.siCalibration.CommandHandler(commandType, data);

                this.fastDisplayBuffer.CommandHandler(commandType, data);
                this.slowDisplayBuffer.CommandHandler(commandType, data);
                this.instDisplayBuffer.CommandHandler(commandType, data);
            }
        }
        
        /// <summary>
        /// bufferOverrunInFrontend
        /// </summary>
        protected override void bufferOverrunInFrontend()
        {
            // The state machine transitions first, then the project is saved, and only then is the
            // localized error shown.
            stateMachine.DoTransition(SIStateMachine.StateTransitions.BufferOverrunInFrontend);
            model.SaveProject(false);
            model.QueryUser(this.model.Localization.GetString("GUI.BufferOverrun"), PopUpButtons.Ok, PopUpSeverity.Error);
        }

        #region IDISPOSABLE

        /// <summary>
        /// Dispose method for the class
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The work runs only while disposed is still false.
            if (!disposed)
            {
                if (disposing)
                {
                    // signal the thread to stop
                    windScreenAutoDetectRunning = false;

                    // wait for thread to complete
                    if (this.windScreenAutoDetectThread != null)
                    {
                        // The flag is cleared before Join, so the thread leaves at its next flag
                        // check; Join may still wait through one sleep period or a check in
                        // progress.
                        this.windScreenAutoDetectThread.Join();
                        this.windScreenAutoDetectThread = null;
                    }

                    //SI VERSION: Specific classes need disposing.
                    if (this.slowDisplayBuffer != null)
                    {
                        // Each component is disposed and nulled only if present; after this,
                        // DisplayBufferCpuInstantaneousLoad reports 0.
                        this.slowDisplayBuffer.Dispose();
                        this.slowDisplayBuffer = null;
                    }
                    if (this.instDisplayBuffer != null)
                    {
                        this.instDisplayBuffer.Dispose();
                        this.instDisplayBuffer = null;
                    }
                    if (this.fastDisplayBuffer != null)
                    {
                        this.fastDisplayBuffer.Dispose();
                        this.fastDisplayBuffer = null;
                    }
                    if (this.siLeqAverager != null)
                    {
                        this.siLeqAverager.Dispose();
                        this.siLeqAverager = null;
                    }
                    if (this.siInstantaneous != null)
                    {
                        this.siInstantaneous.Dispose();
                        this.siInstantaneous = null;
                    }
                    if (this.siAutoranger != null)
                    {
                        this.siAutoranger.Dispose();
                        this.siAutoranger = null;
                    }
                    if (this.siAuralFeedbackMeasurement != null)
                    {
                        this.siAuralFeedbackMeasurement.Dispose();
                        this.siAuralFeedbackMeasurement = null;
                    }
                    if (this.siAuralFeedbackCompass != null)
                    {
                        this.siAuralFeedbackCompass.Dispose();
                        this.siAuralFeedbackCompass = null;
                    }
                    if( this.siCalibration != null )
                    {
                        this.siCalibration.Dispose();
                        this.siCalibration = null;
                    }

                    if (this.stateMachine != null)
                    {
                        // The handlers are unhooked from the container's three state machines,
                        // with stateMachine being set as the guard.
                        stateMachineContainer.SIScanStateMachine.MeasurementControl -= this.UpdateStateScan;
                        stateMachineContainer.SITempVarStateMachine.MeasurementControl -= this.UpdateStateTempVar;
                        stateMachineContainer.SISimpleStateMachine.MeasurementControl -= UpdateStateSimple;
                    }

                    // Setup and output parameter handlers are detached so that the parameter
                    // collections stop calling into this machine.
                    this.DisconnectSetupParameterEventHandlers();

                    this.outputParameters["ResidualPIIndexCPB"].AfterChange -= this.ResidualPIIndexCPBAfterChangeHandler;
                    this.outputParameters["GainPanelClick"].AfterChange -= this.GainPanelClickAfterChangeHandler;

                    this.setupParameters["ZeroVoltagedBValue"].AfterChange -= this.ZeroVoltagedBValueAfterChangeHandler;

                    this.setupParameters["NoiseType"].BeforeChange -= this.NoiseTypeBeforeChangeHandler;
                    this.setupParameters["NoiseType"].AfterChange -= this.NoiseTypeAfterChangeHandler;

                    this.setupParameters["NoiseLevel"].BeforeChange -= this.NoiseLevelBeforeChangeHandler;
                    this.setupParameters["NoiseLevel"].AfterChange -= this.NoiseLevelAfterChangeHandler;

                    this.setupParameters["GeneratorLowerFrequency"].BeforeChange -= this.GeneratorLowerFrequencyBeforeChangeHandler;
                    this.setupParameters["GeneratorLowerFrequency"].AfterChange -= this.GeneratorLowerFrequencyAfterChangeHandler;

                    this.setupParameters["GeneratorHigherFrequency"].BeforeChange -= this.GeneratorHigherFrequencyBeforeChangeHandler;
                    this.setupParameters["GeneratorHigherFrequency"].AfterChange -= this.GeneratorHigherFrequencyAfterChangeHandler;
                    
                }

                // call the base class
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// Kind of generator frequency adjustment
        /// </summary>
        private enum AdjustFreqType
        {
            SetLower = 0,
            SetHigher = 1,
            SetBandwidth = 2,
        }
    }
}
