/*
 * Provides a measurement machine for when no frontend is attached. It derives from
 * MeasurementMachineFFTBase but reports zero CPU load, nothing stored and the name "No frontend".
 * Initialize builds the measurement outputs, runs the base setup, hooks the FFT setup parameter
 * events and then subscribes InputSignalAfterChangeHandler to the TransducerId system parameter.
 * Dispose(true) removes that subscription again. Measurement, storage and calibration commands do
 * nothing, every change is confirmed, and the annotation factories return null.
 */
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal class NoMeasurementMachineFFT : MeasurementMachineFFTBase
    {
        public NoMeasurementMachineFFT(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }

        /// <summary>
        /// 
        /// Refer to! http://msdn.microsoft.com/en-us/library/ms244737(v=vs.110).aspx
        /// Only keep the destructor if unmanaged resources are used.
        /// 
        /// </summary>
        ~NoMeasurementMachineFFT()
        {
            // The finalizer passes false, so only base cleanup runs and the managed event
            // subscription is not touched from the finalizer thread.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // Skips all work once disposed is set, so a Dispose call after that point has no
            // effect here.
            if (!disposed)
            {
                if (disposing)
                {
                    // Removes the handler added at the end of Initialize. This is done only when
                    // disposing, because on the finalizer path other managed objects may already
                    // have been finalized.
                    systemParameters["TransducerId"].AfterChange -= InputSignalAfterChangeHandler;
                }
                base.Dispose(disposing);
            }
        }


        public override bool CantStore
        {
            get { return false; }
        }

        /// <summary>
        /// No frontend runs, so this load and the two that follow are fixed at zero.
        /// </summary>
        public override float SoundCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override string FrontendName
        {
            get { return "No frontend"; }
        }

        public override bool HasStored
        {
            get { return false; }
        }
        
        public override void Initialize()
        {
            CreateSetMeasurementOutputs( true );
            base.Initialize( true );
            InitializeFFTSetupParameterEvents();
            // Subscribed as the last step, after the outputs and base setup exist. Each call to
            // Initialize adds one subscription, and Dispose(true) removes one.
            systemParameters["TransducerId"].AfterChange += InputSignalAfterChangeHandler;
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
            get { return false; }
            // The setter discards the value, so TestSignal reads false whatever is assigned.
            set { }
        }

        public override bool ConfirmChange(ConfirmedChange change)
        {
            // Reports every change as confirmed.
            return true;
        }

        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }
 
        //////// Store Annotations /////////////////////////////////////////////////

        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations,
                                                                    PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
        {
            // No annotations can be created; callers receive null for any type and container.
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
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

        protected override void PresetTimeAllowed(out bool allow)
        {
            // Preset time is never allowed for this machine.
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
}
