/*
 * Stands in for a measurement machine when no frontend exists. It reports zero CPU load, nothing
 * stored and no test signal, accepts every confirmed change, and returns null for annotations.
 * Only Initialize does any work: it creates outputs as unsupported before the base initialization
 * runs.
 */
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	///<summary>
	/// A measurement machine used when no frontend is present; all actions do nothing.
	///</summary>
	internal class NoMeasurementMachineEnhancedLogging:MeasurementMachineEnhancedLogging,IMeasurementMachine {
		public NoMeasurementMachineEnhancedLogging(ITemplateModelSupport model,IBasicEnvTemplateModel templateModel,IParameterCollection outputParameters):
							base(model,templateModel,outputParameters,false)
		                       {}

		public override bool CantStore {
			get { return false; }
		}

		public override float SoundCpuInstantaneousLoad {
			get { return 0;}
		}

		public override float DisplayBufferCpuInstantaneousLoad {
			get { return 0;}
		}

		public override float FrontendCpuInstantaneousLoad {
			get { return 0;}
		}

		public override string FrontendName {
			get { return "No frontend";}
		}

		public override bool HasStored {
			get { return false; }
		}

		/// <summary>
		/// The CreateSetMeasurementOutputs override only forwards to the base, so this call runs
		/// the base creation with measurementsSupported set to false.
		/// </summary>
		public override void Initialize() {
			this.CreateSetMeasurementOutputs(false);

			base.Initialize();
		}

		public override void CreateSetMeasurementOutputs(bool measurementsSupported) {
			base.CreateSetMeasurementOutputs(measurementsSupported);
		}

		public override void BackErase() {
		}

		public override void DataStored() {
		}

		public override void DataNotStored() {
		}

		public override void PauseContinue() {
		}

		public override void ReInitialize(bool suspend) {
		}

		public override void Reset() {
		}

		public override void Start() {
		}

		public override void StartUp() {
		}

		public override void Stop() {
		}

		public override void Store() {
		}

		public override void StartCalibration() {
		}

		public override void ContinueCalibration() {
		}

		public override void StopCalibration() {
		}

		public override void SuspendUpdate(bool suspend) {
		}

		/// <summary>
		/// The getter always returns false and the setter discards the value, so assigning
		/// TestSignal has no effect.
		/// </summary>
		public override bool TestSignal {
			get {
				return false;
			}
			set {
			}
		}
		/// <summary>
		/// Returning true accepts every change request.
		/// </summary>
		public override bool ConfirmChange(ConfirmedChange change) {
			return true;
		}

		public override void Suspend() {
		}

		public override void UnSuspend() {
		}

		/// <summary>
		/// Both annotation factories return null, so callers get no annotation object from this
		/// machine.
		/// </summary>
		public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type,
															IPersistentDataAnnotationContainer container,
															PersistentDataProfileAnnotationContainer profileContainerAnnotations,
															DateTimeZone dateTimeZone) {
			return null;
		}

		public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations,DateTimeZone dateTimeZone) {
			return null;
		}

		protected override void ActionsBeforeChange() {
		}

		protected override void ActionsAfterChange() {
		}

		/// <summary>
		/// Never reports a long measuring period, and below never asks for a setup-change warning,
		/// since Start does nothing here.
		/// </summary>
		protected override bool HasBeenMeasuringForLongPeriod() {
			return false;
		}

		/// <summary>
		/// The out value always denies presetting the time.
		/// </summary>
		protected override void PresetTimeAllowed(out bool allow) {
			allow=false;
		}

		protected override bool SetupChangeWarningNeeded() {
			return false;
		}

		protected override void SetupParameterChanged(bool templateParameter) {
		}
	}
}
