/*
 * Supplies a BA measurement machine for when measuring is not supported. It passes false to the
 * base constructor and creates its measurement outputs with measurements unsupported. Every
 * operation is a no-op: start, stop, store, calibration and suspend. Status properties report zero
 * CPU loads, "No frontend", nothing stored and no test signal. Every confirmed change is accepted,
 * and annotation factories return null.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal class NoMeasurementMachineBA : MeasurementMachineBA, IMeasurementMachine
	{
		public NoMeasurementMachineBA(
				 PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
				 IBasicEnvTemplateModel templateModel,
				 PRIROLOR.Platform.Utility.IParameterCollection outputParameters)
			: base(model, templateModel, outputParameters, false)
		{
		}

		#region IDisposable Members

		/// <summary>
		/// The disposed flag comes from the base class; disposal is forwarded only once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		public override bool CantStore
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The three CPU load properties all report 0.
		/// </summary>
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
			get { return "No frontend"; }
		}

		public override bool HasStored
		{
			get { return false; }
		}

		/// <summary>
		/// Outputs are created with measurementsSupported false before the base Initialize runs.
		/// </summary>
		public override void Initialize()
		{
			CreateSetMeasurementOutputs(false);
			base.Initialize();
		}

		/// <summary>
		/// Only forwards to the base, keeping the call overridable at this level.
		/// </summary>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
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

		public override void StopCalibration()
		{
		}

		public override void SuspendUpdate(bool suspend)
		{
		}

		/// <summary>
		/// Reads false, and the setter discards any value.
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
		/// Returns true, so every change is confirmed without prompting.
		/// </summary>
		public override bool ConfirmChange(
										  PRIROLOR.BasicEnv.Application.ConfirmedChange change)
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
		/// Returns null, so callers must handle a missing annotation.
		/// </summary>
		public override IPersistentDataAnnotation CreateAnnotation(
			  PersistentDataAnnotationType type,
			  IPersistentDataAnnotationContainer container,
			  PersistentDataProfileAnnotationContainer profileContainerAnnotations,
			  DateTimeZone dateTimeZone)
		{
			return null;
		}

		public override IPersistentDataAnnotation CreateSoundAnnotation(
			  PersistentDataProfileAnnotationContainer profileContainerAnnotations,
				PRIROLOR.Platform.Utility.DateTimeZone dateTimeZone)
		{
			return null;
		}

		/// <summary>
		/// Empty, so the T2 parameter setters inherited from MeasurementMachineBA perform no before
		/// or after actions here.
		/// </summary>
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
		/// Always reports that a preset time is not allowed.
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
		}

		protected override void SetupParameterNotCriticalChanged(bool templateParameter)
		{
		}

		protected override void SaveReductionParameters()
		{
		}
	}
}
