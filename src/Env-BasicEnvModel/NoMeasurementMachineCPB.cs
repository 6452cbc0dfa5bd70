/*
 * Stands in for a measurement machine when no device is present. It derives from
 * MeasurementMachineCPB, but every control and calibration command does nothing and every query
 * returns a fixed idle value. The only real work is in Initialize and Dispose. Initialize builds
 * the measurement outputs with measurements marked unsupported, then hands on to base
 * initialization. Dispose forwards to the base only while the inherited disposed flag is unset.
 */
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal class NoMeasurementMachineCPB : MeasurementMachineCPB
    {
        #region Ctor&Dtor
        public NoMeasurementMachineCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }

        protected override void Dispose (bool disposing)
        {
 		    // disposed is inherited state; once it is set, later calls return without reaching
 		    // base.Dispose a second time.
 		    if (!disposed)
            {
                base.Dispose (disposing);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Fixed answers: storing never fails and nothing is ever stored, every CPU load reads 0.0,
        /// and the frontend is reported by a constant name.
        /// </summary>
        public override bool CantStore { get { return false; } }
        public override float SoundCpuInstantaneousLoad { get { return 0.0f; } }
        public override float DisplayBufferCpuInstantaneousLoad { get { return 0.0f; } }
        public override float FrontendCpuInstantaneousLoad { get { return 0.0f; } }
        public override string FrontendName { get { return "No frontend"; } }
        public override bool HasStored { get { return false; } }
        #endregion
        #region Methods

        public override void Initialize()
        {
            // The outputs are created with measurements unsupported before base.Initialize runs,
            // so they already exist in that form during base initialization.
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
 	    }
        /// <summary>
        /// These command overrides are deliberately empty, so calling them has no effect on any
        /// state.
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
        public override bool TestSignal
        {
            // Assigned values are discarded, so the getter reports false no matter what was set.
            set { 
            }
            get { 
                return false; 
            }
        }
       	public override bool ConfirmChange(ConfirmedChange change)
        {
            // Every requested change is confirmed unconditionally.
            return true;
        }
        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }

        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // No annotation is created; callers of this method and of CreateSoundAnnotation
            // receive null.
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

		#endregion
            
        #region Multistep-setup -support methods

        protected override void ActionsBeforeChange()
        {
        }
        protected override void ActionsAfterChange()
        {
        }
        protected override bool HasBeenMeasuringForLongPeriod ()
        {
            return false;
        }

        protected override void PresetTimeAllowed (out bool allow)
        {
            // The out parameter is always false, so preset time is never allowed.
            allow = false;
        }
         
        protected override bool SetupChangeWarningNeeded()
        {
            // No setup-change warning is ever requested, and a long measuring period is never
            // reported.
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        {
        }

        #endregion
    }
}
