/*
 * Two do-nothing measurement machines, one deriving from MeasurementMachineLogging and one from
 * MeasurementMachineSLMCPB, give the display path a machine object when no measurement runs. Each
 * passes false as the fourth base constructor argument, reports zero CPU load and a fixed frontend
 * name, accepts every ConfirmChange, and turns start, stop, store, calibration and suspend calls
 * into no-ops. Besides the constructor, only Initialize, CreateSetMeasurementOutputs and
 * Dispose(true) call into base-class code. The two classes have identical member bodies, so a
 * change to one usually needs the same change in the other.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// (Very) basic measurement machine - used fo display redirection when no measurement takes place.
    /// </summary>
    internal class NoMeasurementMachineLogging : MeasurementMachineLogging
    {
        /// <summary>
        /// The fourth base argument is fixed to false here, so callers cannot choose it; the other
        /// three pass straight through.
        /// </summary>
        public NoMeasurementMachineLogging(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
          : base(model, templateModel, outputParameters, false)
        {
        }
        /// <summary>
        /// The finalizer calls Dispose(false), which the override below turns into no work, so
        /// finalization never reaches base cleanup.
        /// </summary>
        ~NoMeasurementMachineLogging()
        {
            this.Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs only on an explicit Dispose(true); the finalizer path skips it,
            // so base resources are released only when a caller disposes the object.
            if (disposing)
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// CantStore and HasStored both report false, so storage state reads as neither blocked nor
        /// completed.
        /// </summary>
        public override bool CantStore
        {
            get { return false; }
        }

        /// <summary>
        /// All three CPU load readings are fixed at zero, as no sound, display-buffer or frontend
        /// processing runs in this class.
        /// </summary>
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

        /// <summary>
        /// Outputs are set up with measurementsSupported false before base initialization, so the
        /// base initializes against that reduced output setup; swapping the two calls would change
        /// that order.
        /// </summary>
        public override void Initialize()
        {
            this.CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        /// <summary>
        /// A pass-through override that adds no behavior over the base.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// Every lifecycle command from here on is an empty override, so callers may invoke them in
        /// any order with no effect.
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

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// Always reads false and silently ignores writes.
        /// </summary>
        public override bool TestSignal
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Returning true accepts any requested change without a prompt.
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
        /// Both annotation factories return null, so callers must handle receiving no annotation
        /// object.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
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
        /// These protected hooks report no long measurement, no allowed preset time and no
        /// setup-change warning.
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
    }

    /// <summary>
    /// (Very) basic measurement machine - used fo display redirection when no measurement takes place.
    /// </summary>
    internal class NoMeasurementMachineSLMCPB : MeasurementMachineSLMCPB
    {
        /// <summary>
        /// Same shape as the logging variant: false is fixed as the fourth base argument.
        /// </summary>
        public NoMeasurementMachineSLMCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
          : base(model, templateModel, outputParameters, false)
        {
        }
        ~NoMeasurementMachineSLMCPB()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// As in the logging class, base disposal happens only on Dispose(true), never from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                base.Dispose(disposing);
            }
        }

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

        /// <summary>
        /// Outputs are created with measurements unsupported before base.Initialize runs, matching
        /// the logging variant's order.
        /// </summary>
        public override void Initialize()
        {
            this.CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// Store, calibration, suspend and lifecycle calls below are all no-ops.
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

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        public override bool TestSignal
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Accepts every change unconditionally.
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
        /// Returns null; no annotation is created for any type or container.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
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

        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        /// <summary>
        /// Always denies preset time by setting allow to false.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false;
        }

        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        /// <summary>
        /// Parameter changes are ignored, whether templateParameter is true or false.
        /// </summary>
        protected override void SetupParameterChanged(bool templateParameter)
        {
        }
    }
}
