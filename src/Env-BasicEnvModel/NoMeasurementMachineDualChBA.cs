/*
 * Stands in for a dual-channel measurement machine when no measurement frontend is present,
 * deriving from MeasurementMachineDualChBA and overriding its members with fixed answers. Load
 * figures read zero, the frontend name is fixed text, and the storage, warning and preset checks
 * all answer false. Commands such as start, stop, store and calibration do nothing, change
 * requests are always confirmed, and annotation factories yield null. The only real work is in
 * Initialize, which sets up the measurement outputs as unsupported before the base initialization
 * runs.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal class NoMeasurementMachineDualChBA : MeasurementMachineDualChBA, IMeasurementMachine
    {
        /// <summary>
        /// The caller supplies the first three base arguments, while the fourth is fixed to false
        /// for this machine.
        /// </summary>
        public NoMeasurementMachineDualChBA(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, PRIROLOR.Platform.Utility.IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }

        /// <summary>
        /// Together with HasStored, this reports a machine that neither blocks storing nor holds
        /// stored data.
        /// </summary>
        public override bool CantStore
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// All three CPU load readings are a constant 0.0f, so anything showing or adding loads
        /// gets nothing from this machine.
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
        /// The outputs are created with measurementsSupported set to false before base.Initialize
        /// runs, so the base starts with them already marked unsupported.
        /// </summary>
        public override void Initialize()
        {
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }

        /// <summary>
        /// Hands the flag to the base unchanged and adds nothing of its own.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// Every lifecycle, storage and calibration command below is empty, so callers may issue
        /// them in any order with no effect.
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
        /// Values written here are dropped, and reads always give false.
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
        /// Every change is accepted, so no confirmation ever holds a change back.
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
        /// Gives null for every annotation type and argument, so callers receive no annotation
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

        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        /// <summary>
        /// Preset time is never allowed on this machine.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false; ;
        }

        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        /// <summary>
        /// Setup parameter changes, whether critical or not, cause no reaction here.
        /// </summary>
        protected override void SetupParameterChanged(bool templateParameter)
        {
        }

        protected override void SetupParameterNotCriticalChanged(bool templateParameter)
        {

        }

        protected override void SaveReductionParameters()
        {
        }
    }
}
