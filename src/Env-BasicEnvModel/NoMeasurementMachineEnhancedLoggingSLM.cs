/*
 * Measurement machine for use without a frontend: it builds the base machine with its flag set to
 * false, creates measurement outputs with measurements not supported, and turns the control,
 * calibration and suspend calls into no-ops. Its properties report zero CPU load, "No frontend",
 * nothing stored and no need to block storing, and it creates no annotations.
 */
using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class NoMeasurementMachineEnhancedLoggingSLM : MeasurementMachineEnhancedLoggingSLM
    {
        /// <summary>
        /// The false passed to the base constructor matches the false used when the outputs are
        /// created in Initialize.
        /// </summary>
        public NoMeasurementMachineEnhancedLoggingSLM(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }

        #region Properties

        public override bool CantStore
        {
            get { return false; }
        }

        public override float SoundCpuInstantaneousLoad
        {
            get { return 0.0f; }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get { return 0.0f; }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get { return 0.0f; }
        }

        public override string FrontendName
        {
            get { return "No frontend"; }
        }

        public override bool HasStored
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// The outputs are created with measurements marked unsupported before the base
        /// initialization runs, so the base works on that set.
        /// </summary>
        public override void Initialize()
        {
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        /// <summary>
        /// Only forwards to the base; the override leaves a place to change output creation for
        /// this machine.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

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

        public override bool ConfirmChange(ConfirmedChange change)
        {
            // no frontend available so no problem with confirmed changes
            return true;
        }

        public override void Suspend()
        {
        }
        public override void UnSuspend()
        {
        }

        /// <summary>
        /// No annotation is created without a frontend, so callers get null from both annotation
        /// factories.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type,
            IPersistentDataAnnotationContainer container,
            PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }


        protected override void ActionsBeforeChange()
        {

        }

        protected override void ActionsAfterChange()
        {

        }

        /// <summary>
        /// Always reports that no long measurement took place, so any warning about it never
        /// appears for this machine.
        /// </summary>
        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        /// <summary>
        /// Preset time is always refused here.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false;
        }

        /// <summary>
        /// Setup changes never ask for a warning, since there is no measurement to disturb.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        {
        }
    }
}
