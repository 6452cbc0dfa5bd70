using System;
using System.Linq;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	// ---------------------------------------------------------------------
    /// <summary>
    /// Goes with NoFrontend, the measurement machine handler used to emulate measurement machine without available frontend.
    /// Replaces AbstractMeasurementMachine, inherited from MeasurementMachineNMT.
    /// Override - no measuring
    /// </summary>
	// ---------------------------------------------------------------------
	internal class NoMeasurementMachineNMT : MeasurementMachineNMT, IMeasurementMachine
	{
		#region ctor

		/// <summary>
		/// ctor
		/// </summary>
        public NoMeasurementMachineNMT(
			ITemplateModelSupport model,
            IBasicEnvTemplateModel templateModel,
            PRIROLOR.Platform.Utility.IParameterCollection outputParameters)
			: base(model, templateModel, outputParameters, false)
		{
		}


		#endregion

		#region IEnv Members

		/// <summary>
		/// Can't store. This property specifies if the <see cref="AbstractMeasurementMachine">measurement machine</see>
		/// can hold data in memory. Template should then not export this measurement.
		/// </summary>
		public override bool CantStore
		{
			// Returns false, so the template will still export this measurement.
			get { return false; }
		}


		/// <summary>
		/// Provides the CPU load needed to perform sound recording.
		/// Values range from 0.0 to 1.0 corresponds to 0% up to 100%.
		/// </summary>
		public override float SoundCpuInstantaneousLoad
		{
			// With no frontend there is no sound, display or streaming work, so every CPU load is
			// reported as 0.
			get { return (float)0.0; }
		}

		/// <summary>
		/// Provides the CPU load needed so that analyzing and displaying can be performed.
		/// Values range from 0.0 to 1.0 corresponds to 0% up to 100%.
		/// </summary>
		public override float DisplayBufferCpuInstantaneousLoad
		{
			get { return (float)0.0; }
		}

		/// <summary>
		/// Provides the CPU load needed so that time buffers (results) can be transfered from the
		/// backend to the frontend via NMTStreamer.
		/// Values range from 0.0 to 1.0 corresponds to 0% up to 100%.
		/// </summary>
		public override float FrontendCpuInstantaneousLoad
		{
			get { return (float)0.0; }
		}

		public override string FrontendName
		{
			// Name shown for this machine when no frontend is available.
			get { return "No frontend"; }
		}

		/// <summary>
		/// True if in storing state and already have stored
		/// </summary>
		public override bool HasStored
		{
			// Never reports stored data, because this machine does not measure.
			get { return false; }
		}
		#endregion

		public override void Initialize()
		{
			// With measurementsSupported set to false no measurement outputs are offered. This is
			// called before base.Initialize.
			CreateSetMeasurementOutputs( false );

			base.Initialize();
		}

        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Overide
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

		#region IStateHandling Members

 		/// <summary>
		/// Progress measurement stopping.
		/// </summary>
		public override void BackErase()
		{}

		/// <summary>
		/// Data stored.
		/// </summary>
		public override void DataStored()
		{}

		/// <summary>
		/// Data not stored.
		/// </summary>
		public override void DataNotStored()
		{}

		/// <summary>
		/// Handle PausContinue
		/// </summary>
		public override void PauseContinue()
		{}

		/// <summary>
		/// Reinitialize templates paused measurement
		/// </summary>
		public override void ReInitialize(bool suspend)
		{}

		/// <summary>
		/// Send a reset command to measurementmachine to put it in stopped state. Start from state paused
		/// </summary>
		public override void Reset()
		{}

		/// <summary>
		/// Send a start command to measurementmachine to start the measurement
		/// </summary>
		public override void Start()
		{}

		/// <summary>
		/// Send a Initialize command to measurementmachine to put it in stopped state
		/// </summary>
		public override void StartUp()
		{}

		/// <summary>
		/// Save state data for measurementmachine that is stopped or resetted
		/// </summary>
		public override void Stop()
		{}

		/// <summary>
		/// Flush data
		/// </summary>
		public override void Store()
		{}

        public override void StartCalibration()
        {}

        public override void ContinueCalibration()
        {}

        public override void StopCalibration()
        {}

		/// <summary>
		/// Suspend an update from measurementmachine, i.e, suspend input of data from socketready
		/// </summary>
        /// <param name="suspend">true to suspend, unsuspend if it was suspended</param>
		public override void SuspendUpdate(bool suspend)
		{ }

		/// <summary>
		/// True if in testsignal. Can only be called in stopped state
		/// </summary>
		public override bool TestSignal
		{
			// Always false; any assigned value is ignored.
			get { return false; }
			set {}
		}

        public override bool ConfirmChange(ConfirmedChange change)
        {
			// Every change is accepted without confirmation, since no measurement can be affected.
			return true;
        }

        #endregion

        /// <summary>
        /// Suspend measurement machine
        /// </summary>
        public override void Suspend()
        { }

        /// <summary>
        /// Unsuspend measurement machine
        /// </summary>
        public override void UnSuspend()
        { }

        /// <summary>
        /// Returns null because no annotations exist here; callers must handle a null annotation.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(
            PersistentDataAnnotationType type,
            IPersistentDataAnnotationContainer container,
            PersistentDataProfileAnnotationContainer profileContainerAnnotations,
            PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
        {
            // No annotations supported
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(
            PersistentDataProfileAnnotationContainer profileContainerAnnotations,
            PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
        {
            return null;
        }

        protected override void ActionsBeforeChange()
        { }

        protected override void ActionsAfterChange()
        { }

        protected override void PresetTimeAllowed(out bool allow)
        {
            // Presetting the time is never allowed.
            allow = false;
        }

        protected override bool SetupChangeWarningNeeded()
        {
            // No warning is shown on a setup change, since nothing is being measured.
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        { }
    }
}
