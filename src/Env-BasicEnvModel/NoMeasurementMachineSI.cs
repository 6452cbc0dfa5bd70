using System.Runtime.Serialization.Formatters.Binary;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Calculations;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Instrument
    /// handles everything not related to file IO. 
    /// One instance per channel.
    /// </summary>
    internal class NoMeasurementMachineSI : MeasurementMachineSI, IMeasurementMachine
    {
        /// <summary>
        /// Instrument
        /// </summary>
        public NoMeasurementMachineSI(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {   
        }

        /// <summary>
        /// CantStore
        /// </summary>
        public override bool CantStore
        {
            get
            {
                // A channel without measurement never blocks storing.
                return false;
            }
        }

        /// <summary>
        /// SoundCpuInstantaneousLoad
        /// </summary>
        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                // This channel has no sound processing, display buffers or frontend work. This
                // load and the two load properties below always report 0.
                return 0;
            }
        }

        /// <summary>
        /// DisplayBufferCpuInstantaneousLoad
        /// </summary>
        public override float DisplayBufferCpuInstantaneousLoad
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
                return 0;
            }
        }

        /// <summary>
        /// FrontendName
        /// </summary>
        public override string FrontendName
        {
            get
            {
                // This returns a fixed name and never reads a frontend's name.
                return "No frontend";
            }
        }

        /// <summary>
        /// HasStored
        /// </summary>
        public override bool HasStored
        {
            get
            {
                // Nothing is ever stored by this channel.
                return false;
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            // Prepare connections between parameters in various collections
            this.CreateSetMeasurementOutputs(false);

            // Call the underlying layers
            base.Initialize();
        }

        /// <summary>
        /// CreateSetMeasurementOutputs
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // This only forwards the flag. Initialize in this class always passes false before
            // calling base.Initialize, so the outputs are set up for a channel that cannot
            // measure.
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        /// <summary>
        /// BackErase
        /// </summary>
        public override void BackErase()
        {
        }

        /// <summary>
        /// DataStored
        /// </summary>
        public override void DataStored()
        {
        }

        /// <summary>
        /// DataNotStored
        /// </summary>
        public override void DataNotStored()
        {
        }

        /// <summary>
        /// PauseContinue
        /// </summary>
        public override void PauseContinue()
        {
        }

        /// <summary>
        /// ReInitialize
        /// </summary>
        /// <param name="suspend"></param>
        public override void ReInitialize(bool suspend)
        {
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Start
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// StartUp
        /// </summary>
        public override void StartUp()
        {
        }

        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
        }

        /// <summary>
        /// Store
        /// </summary>
        public override void Store()
        {
        }

        /// <summary>
        /// StartCalibration
        /// </summary>
        public override void StartCalibration()
        {
        }

        /// <summary>
        /// ContinueCalibration
        /// </summary>
        public override void ContinueCalibration()
        {
        }

        /// <summary>
        /// StopCalibration
        /// </summary>
        public override void StopCalibration()
        {
        }

        /// <summary>
        /// SuspendUpdate
        /// </summary>
        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// TestSignal
        /// </summary>
        public override bool TestSignal
        {
            get
            {
                return false;
            }

            // Assignments are ignored, so the test signal always reads false.
            set
            {
            }
        }
        #region Members: Confirm change.

        /// <summary>
        /// ConfirmChange
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change)
        {
            // Every requested change is accepted without asking the user.
            return true; // no-op
        }

        #endregion
        #region Members: Suspend state.

        /// <summary>
        /// Suspend
        /// </summary>
        public override void Suspend()
        {
        }

        /// <summary>
        /// UnSuspend
        /// </summary>
        public override void UnSuspend()
        {
        }

        #endregion
        #region What to do when setup changes

        /// <summary>
        /// Create annotation
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // No annotation is ever created, so callers get null and must handle it.
            return null;
        }

        /// <summary>
        /// Create sound annotation
        /// </summary>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // Sound annotations are never created either; callers get null.
            return null;
        }
        #endregion
        #region SetSetupParameters
        
        /// <summary>
        /// Actions performed before setting any setup parameter
        /// </summary>
        protected override void ActionsBeforeChange()
        {
        }

        /// <summary>
        /// Actions performed after all setup parameters have been set
        /// </summary>
        protected override void ActionsAfterChange()
        {
        }

        /// <summary>
        /// Function that determines if it is allowed to set preset time
        /// </summary>
        /// <param name="allow">bool</param>
        protected override void PresetTimeAllowed(out bool allow)
        {
            // Preset time can never be set on this channel.
            allow = false;
        }

        /// <summary>
        /// True is returned if a dialog needs to be shown before new setup parameter setting.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            // Setup changes on this channel never need a warning dialog.
            return false;
        }

        /// <summary>
        /// SetupParameterChanged
        /// </summary>
        /// <param name="templateParameter"></param>
        protected override void SetupParameterChanged(bool templateParameter)
        {
        }

        #endregion

        #region IDISPOSABLE

        /// <summary>
        /// Dispose method for the class
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // All cleanup is done by the base Dispose; this override adds nothing of its own.
            if (!disposed)
            {
                // call the base class
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
