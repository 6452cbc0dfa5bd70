/*
 * Configures a logging measurement engine that builds slow, fast, logging and fast-logging display
 * outputs and weights them with broadband and peak weightings only. It limits the trigger-input
 * and sound-recording choices. It also creates, opens or loads the fast-logging and logging
 * recordings, and for each project handles the recordings first, then MarkerFile.dat, then a new
 * profile-annotation container in the current slot. Loading additionally switches on freeze mode
 * and sets the current logging time to the start of the logging recording.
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
    class MeasurementMachineLoggingLight : MeasurementMachineLoggingSLM
    {
        public MeasurementMachineLoggingLight( ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported) : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }

        /// <summary>
        /// Base disposal runs only while the disposed flag is still false, so calls made after that
        /// do nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
        }

        #region Display buffers
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Each array is kept in its field and handed to its buffer only if that buffer has
            // been created. The slow and logging builders also receive false as a third argument.
            slowMeasurementOutputs = (MeasurementOutput[])LoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, false).ToArray(typeof(MeasurementOutput));
            if (slowDisplayBuffer != null)
                slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
            
            fastMeasurementOutputs = (MeasurementOutput[])SLMFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastDisplayBuffer != null)
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;

            loggingMeasurementOutputs = (MeasurementOutput[])LoggingSLMDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, false).ToArray(typeof(MeasurementOutput));
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.MeasurementOutputs = loggingMeasurementOutputs;

            fastLoggingMeasurementOutputs = (MeasurementOutput[])FastLoggingDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if (fastLoggingDisplayBuffer != null)
                fastLoggingDisplayBuffer.MeasurementOutputs = fastLoggingMeasurementOutputs;

            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;
            // Without measurement support, both weightings fall back to the enum's zero member.
            if (measurementsSupported)
            {
                broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = frontend.Settings.PeakFreqWeight;
            }
            else
            {
                broadBandFreqWeight = (BroadBandFreqWeight)0;
                peakFreqWeight = (FreqWeight)0;
            }

            // Slow, fast and logging outputs get broadband and peak weightings. Fast-logging
            // outputs get only the broadband weighting.
            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);

            DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
        }

        protected override void InitializeTriggerInputSetupParameters()
        {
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
                    // Enum values act as positions in the current list. After each Remove the
                    // later entries move down one place, and the next lookup sees the shifted
                    // list.
                    ValueDomainListRecord v = p.List[(int)TriggerInputType.VoltageLevel];
                    p.List.Remove(v);
                    v = p.List[(int)TriggerInputType.VoltageAt];
                    p.List.Remove(v);
                    // No external trigger if Matron is not supported
                    if (!frontend.Settings.MatronSupported)
                    {
                        // Only without Matron support is a further entry removed, taken at the
                        // VoltageLevel position of the list as it now stands.
                        p = setupParameters["TriggerInputType"];
                        v = p.List[(int)TriggerInputType.VoltageLevel];
                        p.List.Remove(v);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the current project's recordings into the current slots. The flag
        /// OpenTheLoggingRecording returns is not used here.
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
        /// Marks the project unsaved and saves the setup and UI template into the temporary
        /// project. It then creates new recordings, a marker file and an annotation container
        /// there.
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
        /// Follows the same opening steps for the given project. It also turns on freeze mode, sets
        /// SaveSignal to null on each reachable measurement output, and derives the start time from
        /// the logging recording. Returns OpenTheLoggingRecording's flag.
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
            // Start is the recording's StartTime plus its start offset, converted through
            // BKTimeSpan. The stop offset is read but not used.
            openLoggingRecording[currentLoggingRecording].GetTimes(out startTimeOffset, out stopTimeOffset);
            DateTime start = openLoggingRecording[currentLoggingRecording].StartTime + new BKTimeSpan(startTimeOffset).TimeSpan;

            loadLoggingTimeBegin = DateTime.MinValue;
            loadLoggingTimeEnd = DateTime.MaxValue;

            loadFastLoggingTimeBegin = DateTime.MinValue;
            loadFastLoggingTimeEnd = DateTime.MaxValue;
            loadCurrentLoggingTime  = start;
            loadCurrentFastLoggingTime  = start;
            freezeTime = DateTime.MinValue;

            // Since the frontend is started ie gives times in the computers timezone TemporyProject time we need to translate this to the project time.
            IParameter startDateTimeOutputParameter;

            startDateTimeOutputParameter = outputParameters["StartDateTime"];

            // The zone comes from the StartDateTime output's DateTimeZone value, and the
            // internal-clock flag from its ValueBoolean.
            BKTimeZone timeZone = ((DateTimeZone)startDateTimeOutputParameter.Value).TimeZone;
            bool internalClock = startDateTimeOutputParameter.ValueBoolean;

            setupParameters["CurrentLoggingTime-Set"].Value = new DateTimeZone( start, timeZone, internalClock);

            // Keep the result time update on project open, when recording initial feedback from UI template parameter group change
            if (resultSelector==OutputParameterGroupIndex.Total)
            {
                // For the Total result group, the StartDateTime value replaces the start just
                // computed.
                setupParameters["CurrentLoggingTime-Set"].Value = outputParameters["StartDateTime"].Value;
            }

            if (MeasurementMachineBase.traceParameterUsage.TraceInfo)
                TraceOutputParameterUsage("LoadRecordings End");
            
            return unableToCreatePersistentFileLoggingData;
        }

        /// <summary>
        /// Offset 1, a trimmed mode list with AllEvents only on Gen4 and later, RepPost as the default,
        /// and no Cpb recording weighting.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter soundRecordingSetupParameter;
            ValueDomainListRecord item=null;

            // The post-recording offset is fixed at 1 before the list edits.
            soundRecordingBlock.PostRecordingOffset = 1;

            soundRecordingSetupParameter = setupParameters["SoundRecordingMode"];
            // Below G4, the entry at the AllEvents position is removed. Off is then assigned
            // against the resulting list.
            if (model.SlmGeneration < PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4)
            {
                item = soundRecordingSetupParameter.List[(int)SoundRecordingMode.AllEvents];
                soundRecordingSetupParameter.List.Remove(item);
            }
            soundRecordingSetupParameter.Value = SoundRecordingMode.Off; //workaround for missing dB GUI references

            soundRecordingSetupParameter = setupParameters["SoundRecordingFrequencyWeighting"];
            // Removes the first entry whose value is FreqWeight.Input, if there is one, and stops
            // scanning.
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

        #endregion
    }
}
