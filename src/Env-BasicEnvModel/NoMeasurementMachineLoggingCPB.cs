/*
 * Stands in for a measurement machine when none is present: each override reports an idle state
 * (false, zero loads, null annotations) or does nothing, so code that uses IMeasurementMachine can
 * call it like any other machine. The only real work is in the constructor, which forwards its
 * arguments to the base with a fixed false flag, and in Initialize, which sets up the measurement
 * outputs as unsupported before running the base initialization.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class NoMeasurementMachineLoggingCPB : MeasurementMachineLoggingCPB, IMeasurementMachine
    {
        /// <summary>
        /// Forwards the three arguments unchanged and passes false as the base constructor's last
        /// argument.
        /// </summary>
        public NoMeasurementMachineLoggingCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {}

        #region IMeasurementMachine Members

        public override bool CantStore
        {
            get { return false; }
        }

        public override float SoundCpuInstantaneousLoad
        {
            get { return 0.0F; }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get { return 0.0F; }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get { return 0.0F; }
        }

        public override string FrontendName
        {
            // Fixed text returned where a real frontend would give its name.
            get { return "No frontend"; }
        }

        public override bool HasStored
        {
            get { return false; }
        }

        public override void Initialize()
        {
            // The outputs are created with measurements marked unsupported before base.Initialize
            // runs, so they already exist when the base initialization starts.
            CreateSetMeasurementOutputs(false);

            base.Initialize();
        }

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Passes the flag straight to the base without adding anything; Initialize calls it
            // with false.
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

        /// <summary>
        /// The setter discards the value, so TestSignal still reads false after being set to true.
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
        /// Accepts every proposed change without any check.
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
        /// Returns null whatever the annotation type, container or time zone, so callers get no
        /// annotation object from this machine.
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
        /// The out parameter is always set to false, so preset time is never allowed.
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
        /// Parameter changes are ignored whether or not they come from the template.
        /// </summary>
        protected override void SetupParameterChanged(bool templateParameter)
        {
        }
    }
}
