/*
 * Configures a logging measurement engine fixed to third-octave CPB analysis on channel 1 of the
 * frontend. During setup it forces and locks the bandwidth parameter, vetoes changes to it and to
 * the extended low frequency flag, and trims the trigger and sound-recording choices. The engine
 * is built in stages: display buffers and function blocks are created, then wired to frontend
 * outputs, and finally the display buffers are wired to the function-block outputs. Each stage
 * reads fields that an earlier stage filled. Recordings are created for a temporary project,
 * opened from the current project, or loaded from a given project, always into the same recording
 * slots. Frontend commands go to calibration, the logging blocks and the display blocks, and then
 * to every display buffer.
 */
#define _ALLOW_PARALLELLOGGING
using System;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Third-octave logging engine locked to the light third-octave bandwidth. It reuses the CPB logging
    /// base and swaps in the light display buffers and light CPB function blocks.
    /// </summary>
    class MeasurementMachineLoggingCPBLight1_3 : MeasurementMachineLoggingCPB
    {
        public MeasurementMachineLoggingCPBLight1_3( ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported) : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }

        public override void DisconnectSetupParameterEventHandlers()
        {
            InternalDisconnectSetupParameterEventHandlers();
        }

        /// <summary>
        /// Before-change veto for the CPB bandwidth. Any value other than ThirdOctaves is
        /// rejected, so the parameter can only hold the value that InitializeExtraSetupParameters
        /// forces. Senders that are not parameters, and changes to other parts, pass through
        /// untouched.
        /// </summary>
        protected override void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // A sender that is not an IParameter casts to null, and the handler then returns
            // without setting Fail, so the change goes ahead.
            IParameter param = sender as IParameter;

            if (param == null)
                return;

            ParameterChange change = eventArgs.Part;

            switch (change)
            {
                case ParameterChange.Value: /* Value changed */
                    // Only the Value part is checked. The new value is unboxed, so a boxed value
                    // of any type other than DSPCpbBandwidth throws instead of being vetoed.
                    DSPCpbBandwidth newvalue = (DSPCpbBandwidth)eventArgs.NewValue;
                    if (newvalue != DSPCpbBandwidth.ThirdOctaves)
                        eventArgs.Fail = true;
                    break;
            }
        }

        /// <summary>
        /// Before-change veto for the extended low frequency flag, which works like the bandwidth
        /// veto: non-parameter senders and parts other than Value pass through.
        /// </summary>
        protected override void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
                return;

            ParameterChange change = eventArgs.Part;

            switch (change)
            {
                case ParameterChange.Value: /* Value changed */
                    // Switching the flag on is always vetoed. Switching it off needs ConfirmChange
                    // to approve a setup change; when it does, ActionsBeforeChange runs before the
                    // change is applied, and otherwise the change is vetoed.
                    if ((bool)eventArgs.NewValue)
                    {
                        eventArgs.Fail = true;
                    }
                    else
                    {
                        if (ConfirmChange(ConfirmedChange.Setup)) 
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                    }

                    break;
            }
        }

        protected override void InitializeTriggerInputSetupParameters()
        {
            // Below G4 this method leaves the trigger input parameter untouched.
            if (model.SlmGeneration >= PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4)
            {
                // Both internal and external trigger are enabled on generation 4, 
                // HWIVB Analog input, Trigger output, modem, CALLB and REMOTE disabled
                setupParameters["TriggerInputType"].Enabled = true;
                setupParameters["TriggerInputType"].Value = TriggerInputType.VoltageAt; //workaround for missing dB GUI references
                if (measurementsSupported)
                {
                    // No internal trigger if measurements are supported
                    IParameter p = setupParameters["TriggerInputType"];
                    // Enum values serve as positions in the value list. Each Remove shortens the
                    // list, so every later lookup indexes the list as it stands after the earlier
                    // removals.
                    ValueDomainListRecord v = p.List[(int)TriggerInputType.VoltageLevel];
                    p.List.Remove(v);
                    v = p.List[(int)TriggerInputType.VoltageAt];
                    p.List.Remove(v);
                    // No external trigger if Matron is not supported
                    if (!frontend.Settings.MatronSupported)
                    {
                        // A further entry is removed, again by its position in the shortened list,
                        // only when the frontend settings report no Matron support.
                        p = setupParameters["TriggerInputType"];
                        v = p.List[(int)TriggerInputType.VoltageLevel];
                        p.List.Remove(v);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the current project's fast-logging and logging recordings into the slots chosen by
        /// currentFastLoggingRecording and currentLoggingRecording. It then opens the project's
        /// marker file and binds a new profile-annotation container to the same project. The flag
        /// OpenTheLoggingRecording returns is ignored here, unlike in LoadRecordings.
        /// </summary>
        public override void OpenRecordings()
        {
            /////////////////////////////////////////////
            // Read annotation container from the project
            /////////////////////////////////////////////

            // Open the storage folder of the current project 
            IStorageFolder storageFolder = model.CurrentProject.StorageFolder;

            // Open the recording from the storage folder
            OpenTheFastLoggingRecording(storageFolder, out openFastLoggingRecording[currentFastLoggingRecording]);

            OpenTheLoggingRecording(storageFolder, out openLoggingRecording[currentLoggingRecording]);

            OpenMarkerFile(model.CurrentProject, "MarkerFile.dat");
            // Open the ProfileAnnotation file
            templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
                    new PersistentDataProfileAnnotationContainer(model.CurrentProject, "ProfileAnnotations", 0);
        }

        /// <summary>
        /// Mirrors OpenRecordings for the temporary project. The project is first marked unsaved
        /// and the setup and UI template are saved into it. New recordings, a marker file and an
        /// annotation container then replace whatever the current slots held.
        /// </summary>
        protected override void CreateTemporaryProjectAndRecordings()
        {
            /////////////////////////////////////////////
            // Create an annotation container
            /////////////////////////////////////////////

            // Save the current template to the temporary project
            templateModel.CurrentProjectIsSaved = false;

            templateModel.SaveSetup(model.TemporaryProject.StorageFolder, false);
            templateModel.AddUITemplateToTemporaryProject();

            CreateFastLoggingRecording(out openFastLoggingRecording[currentFastLoggingRecording]);

            CreateLoggingRecording(out openLoggingRecording[currentLoggingRecording]);

            CreateMarkerFile(model.TemporaryProject, "MarkerFile.dat");
            // Create the ProfileAnnotation file
            templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
                    new PersistentDataProfileAnnotationContainer(model.TemporaryProject, "ProfileAnnotations", 0);
        }

        /// <summary>
        /// Opens a stored project in freeze mode and sets the current logging time to the logging
        /// recording's first data. It returns whatever OpenTheLoggingRecording reported.
        /// </summary>
        public override bool LoadRecordings(IPersistentDataProject project)
        {
            bool unableToCreatePersistentFileLoggingData=false;

            setupParameters["FreezeMode"].ValueBoolean = true;

            if (MeasurementMachineBase.traceParameterUsage.TraceInfo)
                TraceOutputParameterUsage("LoadRecordings Start");

            // Load recording and annotations
            IStorageFolder storageFolder = project.StorageFolder;

            // Load measurement outputs
            for (int i=0; i<outputParameters.Count; i++)
            {
                // Each output whose UserObject is a UserObject carrying a MeasurementOutput has
                // its SaveSignal set to null. Outputs lacking either are skipped.
                UserObject myUserObject=outputParameters[i].UserObject as UserObject;
                if(myUserObject!=null)
                {
                    MeasurementOutput myMeasurementOutput = myUserObject.MeasurementOutput as MeasurementOutput;
                    if(myMeasurementOutput!=null)
                    {
                        myMeasurementOutput.SaveSignal=null;
                    }
                }
            }

            OpenTheFastLoggingRecording(storageFolder, out openFastLoggingRecording[currentFastLoggingRecording]);

            unableToCreatePersistentFileLoggingData=OpenTheLoggingRecording(storageFolder, out openLoggingRecording[currentLoggingRecording]);

            OpenMarkerFile(project, "MarkerFile.dat");
            // Open the ProfileAnnotation file
            templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
                    new PersistentDataProfileAnnotationContainer(project, "ProfileAnnotations", 0);

            long startTimeOffset;
            long stopTimeOffset;
            // GetTimes yields offsets relative to the recording's StartTime, and only the start
            // offset is used. For example, a StartTime of 10:00:00 plus a start offset that
            // converts to 2 s gives 10:00:02.
            openLoggingRecording[currentLoggingRecording].GetTimes(out startTimeOffset, out stopTimeOffset);
            DateTime start = openLoggingRecording[currentLoggingRecording].StartTime + new BKTimeSpan(startTimeOffset).TimeSpan;

            // Both load windows are widened to the whole DateTime range, MinValue to MaxValue, and
            // both current times are set to the computed start.
            loadLoggingTimeBegin = DateTime.MinValue;
            loadLoggingTimeEnd = DateTime.MaxValue;

            loadFastLoggingTimeBegin = DateTime.MinValue;
            loadFastLoggingTimeEnd = DateTime.MaxValue;

            loadCurrentLoggingTime = start;
            loadCurrentFastLoggingTime = start;
            freezeTime = DateTime.MinValue;

            // Since the frontend is started ie gives times in the computers timezone TemporyProject time we need to translate this to the project time.

            IParameter startDateTimeOutputParameter;

            startDateTimeOutputParameter = outputParameters["StartDateTime"];

            // The time zone comes from the StartDateTime output's value cast to DateTimeZone. The
            // internal-clock flag comes from the same parameter's ValueBoolean reading.
            BKTimeZone timeZone = ((DateTimeZone)startDateTimeOutputParameter.Value).TimeZone;
            bool internalClock = startDateTimeOutputParameter.ValueBoolean;

            // Stamps the current logging time with the computed start, expressed in that zone.
            setupParameters["CurrentLoggingTime-Set"].Value = new DateTimeZone( start, timeZone, internalClock);

            // Keep the result time update on project open, when recording initial feedback from UI template parameter group change
            if (resultSelector==OutputParameterGroupIndex.Total)
            {
                // With the Total result group selected, the StartDateTime output value overwrites
                // the start that was just computed.
                setupParameters["CurrentLoggingTime-Set"].Value = outputParameters["StartDateTime"].Value;
            }

            if (MeasurementMachineBase.traceParameterUsage.TraceInfo)
                TraceOutputParameterUsage("LoadRecordings End");
            
            return unableToCreatePersistentFileLoggingData;
        }

        /// <summary>
        /// Sets the post-recording offset to 1. It then trims the sound recording modes: AllEvents is
        /// kept only on Gen4 and later, and RepPost becomes the default. Finally it removes the CPB
        /// choice from the recording frequency weighting.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter soundRecordingSetupParameter;
            ValueDomainListRecord item=null;

            // The post-recording offset is fixed at 1 before the list edits.
            soundRecordingBlock.PostRecordingOffset = 1;

            soundRecordingSetupParameter = setupParameters["SoundRecordingMode"];
            // Below G4, the entry at the AllEvents position of the mode list is removed.
            if (model.SlmGeneration < PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4)
            {
                item = soundRecordingSetupParameter.List[(int)SoundRecordingMode.AllEvents];
                soundRecordingSetupParameter.List.Remove(item);
            }
            // Off is assigned after any trimming, so the value is set against the final list.
            soundRecordingSetupParameter.Value = SoundRecordingMode.Off; //workaround for missing dB GUI references

            soundRecordingSetupParameter = setupParameters["SoundRecordingFrequencyWeighting"];
            // Scans the weighting list for the first entry whose value is FreqWeight.Input,
            // removes only that entry and stops. A list without such an entry is left unchanged.
            for (int i = 0; i < soundRecordingSetupParameter.List.Count; i++)
            {
                if ((FreqWeight)soundRecordingSetupParameter.List[i].Value == FreqWeight.Input)
                {
                    item = soundRecordingSetupParameter.List[i];
                    soundRecordingSetupParameter.List.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Supplies the light third-octave list as the TaiSIL frequency choices.
        /// </summary>
        protected override String[] TaiSILSetFrequencyList()
        {
            return CPBParameterGroup.LightThirdFrequencyList;
        }

        public override void InitializeExtraSetupParameters()
        {
            // Forces ThirdOctaves, the only value CpbBandwidthBeforeChangeHandler accepts, then
            // disables and deactivates the parameter before the shared extra-parameter setup runs.
            setupParameters["CPBBandwidth"].Value = DSPCpbBandwidth.ThirdOctaves;
            setupParameters["CPBBandwidth"].Enabled = false;
            setupParameters["CPBBandwidth"].Active = false;
            InternalInitializeExtraSetupParameters();
        }

        public override void InitializeExtraSetupParameterEvents()
        {
            InternalInitializeExtraSetupParameterEvents();
        }

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Builds the output arrays for the four display buffers from the light CPB slow, CPB
            // fast, light CPB logging and fast-logging buffer types. Each array is kept in its
            // field and handed to its buffer only if that buffer already exists, so this works
            // before or after CreateDisplayBuffers.
            slowMeasurementOutputs = (MeasurementOutput[])LoggingCPBLightSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (slowDisplayBuffer != null)
                slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;

            fastMeasurementOutputs = (MeasurementOutput[])CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastDisplayBuffer != null)
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;

            loggingMeasurementOutputs = (MeasurementOutput[])LoggingCPBLightDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;

            fastLoggingMeasurementOutputs = (MeasurementOutput[])FastLoggingDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastLoggingDisplayBuffer != null)
                fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;

            FreqWeight cpbFreqWeight;
            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;
            // Without measurement support, every weighting becomes the enum's zero member instead
            // of the frontend setting.
            if (measurementsSupported)
            {
                broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = frontend.Settings.PeakFreqWeight;
                cpbFreqWeight = frontend.Settings.CpbFreqWeight;
            }
            else
            {
                broadBandFreqWeight = (BroadBandFreqWeight)0;
                peakFreqWeight = (FreqWeight)0;
                cpbFreqWeight = (FreqWeight)0;
            }

            // Slow, fast and logging outputs get the broadband, peak and CPB weightings.
            // Fast-logging outputs get only the broadband weighting.
            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, loggingMeasurementOutputs, cpbFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
        }

        protected override void CreateDisplayBuffers()
        {
            CreateCPBLoggingLightDisplayBuffers();
        }

        /// <summary>
        /// Creates the four display buffers. The slow and logging buffers must be the light CPB
        /// types, because the connect methods cast them to those types.
        /// </summary>
        protected void CreateCPBLoggingLightDisplayBuffers()
        {
            slowDisplayBuffer = new LoggingCPBLightSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
            fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
            loggingDisplayBuffer = new LoggingCPBLightDisplayBuffer ( this, model, frontend, outputParameters);
            fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer (this, model, frontend, outputParameters);
        }

        /// <summary>
        /// Order matters: CreateLoggingCPBLightFunctionBlocks also writes to leqAveragerCpb, so
        /// CreateCPBLightFunctionBlocks must run before it.
        /// </summary>
        protected override void CreateFunctionBlocks()
        {
            CreateSLMFunctionBlocks();
            SetupSLMFunctionBlocks();
            CreateCPBLightFunctionBlocks();

            CreateLoggingSLMFunctionBlocks();
            CreateLoggingInternalTriggerLevel();
            CreateLoggingCPBLightFunctionBlocks();
        }

        protected void CreateCPBLightFunctionBlocks()
        {
            // Both display blocks ignore back-erase, and only this averager is marked Total; the
            // logging averager is not.
            maxMinCpb = new MaxMinCpb();
            leqAveragerCpb = new LeqAveragerCpb();
            maxMinCpb.IgnoreBackErase = true;
            leqAveragerCpb.IgnoreBackErase = true;
            leqAveragerCpb.Total = true;
        }

        protected void CreateLoggingCPBLightFunctionBlocks()
        {
            maxMinCpbLogging = new MaxMinCpb();
            leqAveragerCpbLogging = new LeqAveragerCpb();
            maxMinCpbLogging.IgnoreBackErase = true;
            leqAveragerCpbLogging.IgnoreBackErase = true;

            // Frequency weighting is not part of the display update functionality.
            leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
            // Both averagers start with the frontend's CPB weighting. The connect methods assign
            // it again when wiring to the frontend.
            leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
        }

        protected override void ConnectDisplayBuffersToFrontend()
        {
            ConnectCPBLoggingLightDisplayBuffersToFrontend();
        }

        protected void ConnectCPBLoggingLightDisplayBuffersToFrontend()
        {
            // The cast requires the frontend outputs to be OutputsCPB. Every input here takes the
            // first (channel 1) slot of the frontend outputs.
            OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

            // The fast and slow buffers are cast to their concrete types to reach their CPB
            // inputs. The logging and fast-logging buffers are set through their field types.
            CPBFastDisplayBuffer cpbFastDisplayBuffer = (CPBFastDisplayBuffer)fastDisplayBuffer;
            cpbFastDisplayBuffer.LinstInput = outputs.LInstOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            cpbFastDisplayBuffer.LCPBinstInput = outputs.CpbLInstOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];

            fastLoggingDisplayBuffer.Linst100msInput = outputs.LInstOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            fastLoggingDisplayBuffer.Leq100msInput = outputs.Leq100msOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            fastLoggingDisplayBuffer.OverloadInput = outputs.Overload100msOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];

            LoggingCPBLightSlowDisplayBuffer loggingCPBSlowDisplayBuffer = (LoggingCPBLightSlowDisplayBuffer)slowDisplayBuffer;
            // The slow buffer's peak input reads the peak output, and its Lspl input reads the
            // Lmax output. The logging buffer below is wired the same way for Linst and Lspl.
            loggingCPBSlowDisplayBuffer.Lpeak1sInput = outputs.LpkOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            loggingCPBSlowDisplayBuffer.LinstInput = outputs.LInstOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            loggingCPBSlowDisplayBuffer.LsplInput = outputs.LMaxOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];

            loggingDisplayBuffer.LinstInput = outputs.LInstOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            loggingDisplayBuffer.LsplInput = outputs.LMaxOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
        }

        /// <summary>
        /// The SLM blocks are connected and prepared for CIC and the internal trigger before the
        /// CPB blocks. The logging chain then repeats the same order.
        /// </summary>
        protected override void ConnectFunctionBlocksToFrontend()
        {
            ConnectSLMFunctionBlocksToFrontend();
            SetupCICSLMFunctionBlocks();
            SetupCICInternalTriggerLevel();
            ConnectCPBLightFunctionBlocksToFrontend();

            ConnectSLMLoggingFunctionBlocksToFrontend();
            ConnectLoggingInternalTriggerLevelToFrontend();
            ConnectCPBLoggingLightFunctionBlocksToFrontend();

        }

        protected void ConnectCPBLightFunctionBlocksToFrontend()
        {
            // The display CPB blocks read max, min and Leq from channel 1 and take calibration's
            // automatic CIC flag.
            OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

            maxMinCpb.CpbMaxInput = outputs.CpbMaxOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            maxMinCpb.CpbMinInput = outputs.CpbMinOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            leqAveragerCpb.LeqCpbInput = outputs.CpbLeqOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;

            maxMinCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
            leqAveragerCpb.AutomaticCicRunning = calibration.AutomaticCICRunning;
        }

        protected void ConnectCPBLoggingLightFunctionBlocksToFrontend()
        {
            // The logging CPB blocks read the same channel 1 outputs, but no automatic CIC flag is
            // set on them here.
            OutputsCPB outputs = (OutputsCPB)frontend.Outputs;

            maxMinCpbLogging.CpbMaxInput = outputs.CpbMaxOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            maxMinCpbLogging.CpbMinInput = outputs.CpbMinOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            leqAveragerCpbLogging.LeqCpbInput = outputs.CpbLeqOutput[(int)PRIROLOR.BasicEnv.Hardware.TChannels.Ch1];
            leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
        }

        /// <summary>
        /// Must run after the function blocks exist, because each buffer input is read from a block
        /// output property at the time of this call.
        /// </summary>
        protected override void ConnectDisplayBuffersToFunctionBlocks()
        {
            ConnectSLMDisplayBuffersToFunctionBlocks();
            ConnectCPBLightDisplayBuffersToFunctionBlocks();
            ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
            ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks();
        }

        protected void ConnectCPBLightDisplayBuffersToFunctionBlocks()
        {
            // The slow buffer takes the display blocks' outputs: max, min, Leq and the SIL, PSIL,
            // SIL3 and TaiSIL Leq outputs.
            LoggingCPBLightSlowDisplayBuffer cpbLoggingSlowBuffer = (LoggingCPBLightSlowDisplayBuffer)slowDisplayBuffer;
            cpbLoggingSlowBuffer.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
            cpbLoggingSlowBuffer.LminCpbInput = maxMinCpb.CpbMinOutput;
            
            cpbLoggingSlowBuffer.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
            cpbLoggingSlowBuffer.LeqSILInput = leqAveragerCpb.LeqSILOutput;
            cpbLoggingSlowBuffer.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
            cpbLoggingSlowBuffer.LeqSIL3Input = leqAveragerCpb.LeqSIL3Output;
            cpbLoggingSlowBuffer.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;

        }

        protected void ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks()
        {
            // The logging buffer takes the same set of inputs from the logging block pair, so the
            // display and logging chains never share a block.
            LoggingCPBLightDisplayBuffer cpbLoggingBuffer = (LoggingCPBLightDisplayBuffer)loggingDisplayBuffer;
            cpbLoggingBuffer.LmaxCpbInput = maxMinCpbLogging.CpbMaxOutput;
            cpbLoggingBuffer.LminCpbInput = maxMinCpbLogging.CpbMinOutput;
            cpbLoggingBuffer.LeqCpbInput = leqAveragerCpbLogging.LeqCpbOutput;

            cpbLoggingBuffer.LeqSILInput = leqAveragerCpbLogging.LeqSILOutput;
            cpbLoggingBuffer.LeqPSILInput = leqAveragerCpbLogging.LeqPSILOutput;
            cpbLoggingBuffer.LeqSIL3Input = leqAveragerCpbLogging.LeqSIL3Output;
            cpbLoggingBuffer.LeqTaiSILInput = leqAveragerCpbLogging.LeqTaiSILOutput;
        }

        public override bool ToneLicense
        {
            get
            {
                // True only when measurements are supported and IsToneAssessmentLicenseAvailable
                // returns true. The && operator skips the license call when measurements are
                // unsupported.
                return measurementsSupported && lC.IsToneAssessmentLicenseAvailable(); 
            }
        }

        /// <summary>
        /// Passes each command on in a fixed order: calibration and the logging blocks, then the
        /// watchdog, the display blocks and the display buffers, and finally local state updates
        /// for Reset and Start.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // None reaches no block here. Every other command, ResetTotalPeriodEarlyWarning
            // included, goes to calibration and all the logging blocks.
            switch (commandType)
            {
                case CommandType.None:
                    break;
                default:
                    calibration.CommandHandler(commandType, data);
                    taktMaxLogging.CommandHandler(commandType, data);
                    maxMinPeakLogging.CommandHandler(commandType, data);
                    leqAveragerLogging.CommandHandler(commandType, data);
                    weatherAveragerLogging.CommandHandler(commandType, data);
                    statisticsLogging.CommandHandler(commandType, data);
                    maxMinCpbLogging.CommandHandler(commandType, data);
                    leqAveragerCpbLogging.CommandHandler(commandType, data);
                    leqDifferencesLogging.CommandHandler(commandType, data);
                    break;

            }

            // The watchdog is optional. When present, it sees every command, None included.
            if (watchdog != null)
                watchdog.CommandHandler(commandType, data);

            // The display blocks, trigger, sound recording and logging overview skip both None and
            // ResetTotalPeriodEarlyWarning.
            switch (commandType)
            {
                case CommandType.None:
                    break;
                case CommandType.ResetTotalPeriodEarlyWarning:
                    break;
                default:
                    taktMax.CommandHandler(commandType, data);
                    maxMinPeak.CommandHandler(commandType, data);
                    leqAverager.CommandHandler(commandType, data);
                    movingLAeq.CommandHandler(commandType, data);
                    weatherAverager.CommandHandler(commandType, data);
                    gpsData.CommandHandler(commandType, data);
                    statistics.CommandHandler(commandType, data);
                    maxMinCpb.CommandHandler(commandType, data);
                    leqAveragerCpb.CommandHandler(commandType, data);
                    leqDifferences.CommandHandler(commandType, data);
                    internalLevelTrigger.CommandHandler(commandType, data);
                    soundRecordingBlock.CommandHandler(commandType, data);
                    loggingOverview.CommandHandler(commandType, data);
                    break; 
            }

            // All four display buffers receive every command, None included, after the blocks have
            // handled it.
            loggingDisplayBuffer.CommandHandler(commandType, data);
            fastLoggingDisplayBuffer.CommandHandler(commandType, data);
            fastDisplayBuffer.CommandHandler(commandType, data);
            slowDisplayBuffer.CommandHandler(commandType, data);

            switch (commandType)
            {
                case CommandType.Reset:
                {
                    // Reset restores the same MinValue to MaxValue load windows that
                    // LoadRecordings sets, clears freezeTime and marks the fast-logging time
                    // dirty.
                    loadLoggingTimeBegin = DateTime.MinValue;
                    loadLoggingTimeEnd = DateTime.MaxValue;
                    loadFastLoggingTimeBegin = DateTime.MinValue;
                    loadFastLoggingTimeEnd = DateTime.MaxValue;
                    currentFastLoggingTimeDirty = true;
                    freezeTime = DateTime.MinValue;
                    break;
                }
                case CommandType.Start:
                    // The First and Second CIC parameters are reset on Start only while the slow
                    // buffer is not suspending updates. The LAeq dT result is reset on every
                    // Start.
                    if (!slowDisplayBuffer.SuspendUpdate)
                    {
                        ResetCICParameters("First");
                        ResetCICParameters("Second");
                    }
                    ResetLAeqdTResult();
                    break;
            }
        }
    }
}
