/*
 * Sets up a logging sound level meter measurement machine for a light frontend, plus a subclass
 * for when measurements are unsupported, whose operations do nothing and report neutral values.
 * CreateSetMeasurementOutputs builds the slow, fast, logging and fast logging output sets through
 * each display buffer type's static factory. It attaches them to any buffers already created and
 * applies broadband and peak weightings, taken from the frontend or from fixed defaults. Setup is
 * narrowed by trimming the trigger input and sound recording value lists by index. The subclass
 * builds its outputs with measurements off before base initialization.
 */
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The SLM/Matron measurement machine for light frontend.
    /// </summary>
    internal class MeasurementMachineLoggingMatronLight : MeasurementMachineLoggingSLM
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model using this MeasurementMachine.</param>
        /// <param name="templateModel">The template model using this MeasurementMachine.</param>
        /// <param name="outputParameters">The MeasurementMachine template parameters.</param>
        /// <param name="measurementsSupported">True if the current CPU supports measurements.</param>
        public MeasurementMachineLoggingMatronLight(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }
        #endregion

        #region Outputs

        /// <summary>
        /// Creates set of MeasurementOutputs.
        /// </summary>
        /// <param name="measurementsSupported">True if the current CPU supports measurements.</param>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Each output set is handed to its buffer only if that buffer already exists;
            // otherwise only the field is set, as happens when the subclass calls this before
            // initialization.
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
            // With measurements supported, the weightings come from the frontend settings.
            // Otherwise AC broadband and Z peak are used, and the frontend is not touched.
            if (measurementsSupported)
            {
                broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = frontend.Settings.PeakFreqWeight;
            }
            else
            {
                broadBandFreqWeight = BroadBandFreqWeight.AC;
                peakFreqWeight = FreqWeight.Z;
            }
            // The slow, fast and logging outputs get broadband and peak weightings, the fast
            // logging outputs only broadband, and no CPB weighting is set.
            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
        }
        #endregion

        #region MeasurementMachine overridden methods/properties

        /// <summary>
        /// Initializes trigger input setup parameters.
        /// </summary>
        protected override void InitializeTriggerInputSetupParameters()
        {
            // The list is trimmed only when measurements are supported; the enable state and value
            // below are set either way.
            if (measurementsSupported)
            {
                IParameter parameter = setupParameters["TriggerInputType"];
                // Removal runs from high to low index so each index refers to the untrimmed list.
                // Indices 4, 3, 2 and 0 go, leaving the record that was at 1 and any that were
                // beyond 4.
                ValueDomainListRecord record = parameter.List[4];
                parameter.List.Remove(record);
                record = parameter.List[3];
                parameter.List.Remove(record);
                record = parameter.List[2];
                parameter.List.Remove(record);
                record = parameter.List[0];
                parameter.List.Remove(record);
            }
            setupParameters["TriggerInputType"].Enabled = true;
            setupParameters["TriggerInputType"].Value = TriggerInputType.VoltageLevel;
        }

        /// <summary>
        /// Adjust the sound recording value domain to show correct sound recording modes
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter parameter = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord record = null;
            soundRecordingBlock.PostRecordingOffset = 1;
            // Removing indices 9, 8, 7, 6, 5, 3, 2 and 1 in that order keeps the records that were
            // at 0 and 4 and any that were after 9, since no removal shifts an index still to be
            // used.
            record = parameter.List[9];
            parameter.List.Remove(record);		// Leq30min SIL3
            record = parameter.List[8];
            parameter.List.Remove(record);		// Leq15min SIL3
            record = parameter.List[7];
            parameter.List.Remove(record);		// Leq30min PSIL
            record = parameter.List[6];
            parameter.List.Remove(record);		// Leq15min PSIL
            record = parameter.List[5];
            parameter.List.Remove(record);		// Leq30min SIL
            record = parameter.List[3];
            parameter.List.Remove(record);		// Leq30min A
            record = parameter.List[2];
            parameter.List.Remove(record);		// Leq15min A
            record = parameter.List[1];
            parameter.List.Remove(record);		// Leq10s A
            // TriggerInput, the mode left at index 4, is forced as the value so the parameter never
            // keeps a mode that was just removed.
            parameter.Value = SoundRecordingMode.TriggerInput;
            // Only the first record with value 5 is removed, and the loop stops at once because
            // removal shifts the later indices; if none matches, the list stays whole.
            parameter = setupParameters["SoundRecordingFrequencyWeighting"];
            for (int i = 0; i < parameter.List.Count; i++)
            {
                if ((int)parameter.List[i].Value == 5) // SILDB0
                {
                    record = parameter.List[i];
                    parameter.List.Remove(record);
                    break;
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// Passes false to the base constructor, so the trigger input list is not trimmed and fixed
    /// weightings apply. Every operation does nothing and returns a neutral result.
    /// </summary>
    internal class NoMeasurementMachineLoggingMatronLight :
        MeasurementMachineLoggingMatronLight,
        IMeasurementMachine
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model using this MeasurementMachine.</param>
        /// <param name="templateModel">The template model using this MeasurementMachine.</param>
        /// <param name="outputParameters">The MeasurementMachine template parameters.</param>
        public NoMeasurementMachineLoggingMatronLight(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }
        #endregion
        #region IMeasurementMachine Members

        /// <summary>
        /// Reports that nothing is blocked from storing, nothing is stored and no CPU load exists.
        /// </summary>
        public override bool CantStore
        {
            get
            {
                return false;
            }
        }

        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }

        public override string FrontendName
        {
            get
            {
                return "No frontend";
            }
        }

        public override bool HasStored
        {
            get
            {
                return false;
            }
        }

        public override void Initialize()
        {
            // Outputs are built with measurements off before base initialization, so the frontend
            // settings are never read for weightings.
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// Measurement, storage and calibration commands all do nothing.
        /// </summary>
        public override void BackErase()
        {
        }

        public override void DataStored()
        {
        }

        public override void DataNotStored()
        {
        }

        public override void PauseContinue()
        {
        }

        public override void ReInitialize(bool suspend)
        {
        }

        public override void Reset()
        {
        }

        public override void Start()
        {
        }

        public override void StartUp()
        {
        }

        public override void Stop()
        {
        }

        public override void Store()
        {
        }

        public override void StartCalibration()
        {
        }

        public override void ContinueCalibration()
        {
        }

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// Always reads false and ignores writes.
        /// </summary>
        public override bool TestSignal
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Every change is confirmed without asking.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change)
        {
            return true;
        }

        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }
        /// <summary>
        /// No annotations are created; callers get null.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        #endregion

        #region MeasurementMachine overriden methods/properties

        protected override void ActionsBeforeChange()
        {
        }

        protected override void ActionsAfterChange()
        {
        }

        /// <summary>
        /// Never reports long measuring, never allows preset time and never asks for a setup change
        /// warning.
        /// </summary>
        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false;
        }

        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        {
        }
        #endregion
    }
}
