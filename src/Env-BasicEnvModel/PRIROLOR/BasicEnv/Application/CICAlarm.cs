/*
 * Raises a latched alarm from changes to a CIC status parameter. On each value change, if the
 * "AutoCICCheckOn" setup parameter is true, the handler copies the status to the
 * "NotificationMsg.CICStatus" output and reloads the localized alarm text. It then sets or clears
 * the alarm according to the status. Dispose detaches the handler before base disposal.
 */
using System;
using System.Text;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
	internal class CICAlarm : Alarm
	{
		private PRIROLOR.Platform.Utility.IParameter cicStatusParameter = null;
		private PRIROLOR.Platform.Utility.IParameter autoCICCheckOn = null;

		public CICAlarm(IModel model, PRIROLOR.Platform.Utility.IParameter cicStatusParameter)
			: base(model, Alarm.Type.Latched)
		{
			// A null status parameter is accepted, but then this class never sets or clears the
			// alarm.
			if (cicStatusParameter != null)
			{
				this.cicStatusParameter = cicStatusParameter;
				cicStatusParameter.AfterChange += new ParameterEventHandler(CICStatusAfterChangeHandler);
			}

			autoCICCheckOn = model.SetupParameters["AutoCICCheckOn"];
		}

		private void CICStatusAfterChangeHandler(
			object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter cic = sender as IParameter;

			if (cic == null)
			{
				return;
			}

			// The alarm is ignored unless AutoCICCheckOn exists and is true.
			if (autoCICCheckOn == null ||
				(autoCICCheckOn != null && autoCICCheckOn.ValueBoolean == false))
			{
				return;
			}

			// Only value changes are handled; other parts of the parameter change are ignored.
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					{
						CICStatusInformation cicStatus = (CICStatusInformation)(cic.Value);
						model.OutputParameters["NotificationMsg.CICStatus"].Value = cic.Value;
						this.Text = model.Localization.GetString("NotificationMsg." + MessageTag + ".CICAlarm");

						// ReferenceUndefined, both deviation states and Undefined set the alarm.
						// Success and BackgroundNoiseTooHigh clear it, and any other status leaves
						// it unchanged.
						switch (cicStatus)
						{
							case CICStatusInformation.ReferenceUndefined: { Set = true; } break;
							case CICStatusInformation.DeviationFromReference: { Set = true; } break;
							case CICStatusInformation.DeviationFromReferenceTolerance: { Set = true; } break;
							case CICStatusInformation.Undefined: { Set = true; } break;
							case CICStatusInformation.Success: { Set = false; } break;
							case CICStatusInformation.BackgroundNoiseTooHigh: { Set = false; } break;
							default: { break; }
						}
						break;
					}
				default: { break; }
			}
		}

		#region IDisposable Members

		/// <summary>
		/// The handler is removed before base disposal so later status changes no longer reach this
		/// alarm.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (cicStatusParameter != null)
					{
						cicStatusParameter.AfterChange -= CICStatusAfterChangeHandler;
						cicStatusParameter = null;
					}

					autoCICCheckOn = null;
				}
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
