/*
 * Stands in as a logging measurement machine with no measurement behind it. It builds on the
 * logging light machine with measurements marked unsupported and makes every measuring, storing,
 * calibration and suspend operation a no-op. Status members report zero load, a fixed frontend
 * name, nothing stored and no test signal. Annotation factories return null, and every change is
 * confirmed. Initialize alone does work of its own: it sets up the measurement outputs for the
 * unsupported case and then runs the base initialization.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class NoMeasurementMachineLoggingLight : MeasurementMachineLoggingLight, IMeasurementMachine
    {
        #region constructor, destructor ------------------------------------------------

        /// <summary>
        /// Passes false as the base's measurementsSupported argument, so the base is configured for
        /// a machine without measurements.
        /// </summary>
        public NoMeasurementMachineLoggingLight(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false) { }
        /// <summary>
        /// Calls the base only while the inherited disposed flag is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        public override bool CantStore { get { return false; } }

        public override void UnSuspend()  {  }
        /// <summary>
        /// Accepts every change without any check, so callers never get a refusal from this
        /// machine.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change)  { return true;  }
        public override void Suspend()  {  }

        #region IMeasurementMachine Members

        #region Loadmeter

        /// <summary>
        /// All three load meters read a constant zero because nothing runs on the sound CPU,
        /// display buffer or frontend.
        /// </summary>
        public override float SoundCpuInstantaneousLoad { get { return 0.0f; } }

        public override float DisplayBufferCpuInstantaneousLoad { get { return 0.0f; } }

        public override float FrontendCpuInstantaneousLoad { get { return 0.0f; } }

        #endregion

        public override string FrontendName { get { return "No frontend"; } }

        #region persistent data section

        /// <summary>
        /// Returns null, as does CreateSoundAnnotation, so callers building annotations from this
        /// machine must handle a missing annotation.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        public override bool HasStored { get { return false; } }

        #endregion

        #region Methods

        /// <summary>
        /// Outputs are set with false before base.Initialize, matching the false given to the base
        /// constructor.
        /// </summary>
        public override void Initialize()
        {
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        public override void BackErase() { }
        public override void DataStored() { }
        public override void DataNotStored() { }
        public override void PauseContinue() { }
        public override void ReInitialize(bool suspend) { }
        public override void Reset() { }
        public override void Start() { }
        public override void StartUp() { }
        public override void Stop() { }
        public override void Store() { }
        public override void StartCalibration() { }
        public override void ContinueCalibration() { }
        public override void StopCalibration() { }
        public override void SuspendUpdate(bool suspend) { }

        #endregion

        /// <summary>
        /// Always reads false; the setter discards whatever is assigned.
        /// </summary>
        public override bool TestSignal { get { return false; } set { } }

        protected override void ActionsBeforeChange() { }
        protected override void ActionsAfterChange() { }
        protected override bool HasBeenMeasuringForLongPeriod() { return false; }
        /// <summary>
        /// Sets allow to false, so a preset time is never allowed.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow) { allow = false; }
        protected override bool SetupChangeWarningNeeded() { return false; }
        protected override void SetupParameterChanged(bool templateParameter) { }
        #endregion
    }
}
