/*
 * Provides an SLM measurement machine that creates its output parameters but does no measuring: it
 * derives from MeasurementMachineSLM and overrides the control, calibration, storage and
 * annotation members with empty bodies or fixed results. Initialize builds the outputs with
 * measurement support off before the base initialization runs. The overrides shown keep no state
 * of their own, so callers see zero CPU loads, nothing stored, no test signal and null
 * annotations.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Special class for providing optional output parameters when used with 'NO SLM'-templates
	/// </summary>
	internal class NoMeasurementMachineSLM : MeasurementMachineSLM, IMeasurementMachine
	{
        /// <summary>
        /// The base always gets a constant false as its fourth argument; callers can't choose that
        /// setting through this type.
        /// </summary>
        public NoMeasurementMachineSLM(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
			: base(model, templateModel, outputParameters, false)
		{
		}


		protected override void Dispose(Boolean disposing)
		{
			// Base disposal runs only while the inherited disposed flag is false, so a repeated
			// Dispose call does nothing here.
			if(!disposed)
			{
                base.Dispose(disposing);
			}
		}

		public override bool CantStore
		{
			get { return false; }
		}

		#region SN Calc

		public override float SoundCpuInstantaneousLoad
		{
			get
			{
				return 0.0f;
			}
		}

		public override float DisplayBufferCpuInstantaneousLoad
		{
			get
			{
				return 0.0f;
			}
		}

		public override float FrontendCpuInstantaneousLoad
		{
			get
			{
                return 0.0f;
			}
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

		public override void Initialize()
		{
            // Outputs are created with measurementsSupported false before base.Initialize starts,
            // so they exist by the time it runs.
            CreateSetMeasurementOutputs(false);
			base.Initialize();
		}

		#region IMeasurementMachineRuleSet Members

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
            base.CreateSetMeasurementOutputs(measurementsSupported);
		}

		public override void BackErase()
		{
            // Do nothing, there is no data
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
            // Do nothing, there is no data
		}

		public override void Start()
		{
		}

        public override void StartUp()
        {
            // Do nothing, there is no data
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
		/// Reads as false and ignores writes, so the test signal can't be switched on here.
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
		/// Every change is accepted at once, whatever its kind.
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
		/// Callers get null here and from CreateSoundAnnotation, so code that annotates must handle
		/// a missing annotation.
		/// </summary>
		public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
		{
			return null;
		}

		public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
		{
			return null;	
		}

		#endregion

		protected override void ActionsBeforeChange()
		{
			// no special actions
        }

		protected override void ActionsAfterChange()
		{
			// no special actions
		}

		protected override bool HasBeenMeasuringForLongPeriod()
		{
			return false;
		}

        /// <summary>
        /// The out parameter always refuses preset time.
        /// </summary>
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
            // do nothing
		}
        
    }
}
