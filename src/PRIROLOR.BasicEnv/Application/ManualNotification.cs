using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Notification sent by hand from the main menu: setting the watched parameter to true sends
	/// one notice through the current user's notification channel and sets the parameter back.
	/// </summary>
	public class ManualNotification : Alarm
	{
		private IParameter manualNotificationParameter;

		public ManualNotification(IModel model, IParameter manualNotificationParameter)
			: base(model, Type.Allways)
		{
			this.manualNotificationParameter = manualNotificationParameter;
			this.manualNotificationParameter.AfterChange += new ParameterEventHandler(ManualNotificationAfterChangeHandler);
		}

		private void ManualNotificationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null || eventArgs.Part != ParameterChange.Value || !parameter.ValueBoolean)
			{
				return;
			}

			Text = model.Localization.GetString("NotificationMsg." + MessageTag + ".ManualNotification");
			Set = true;
			// Back to false, so the next menu selection is a change again.
			parameter.ValueBoolean = false;
		}

		public override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing && manualNotificationParameter != null)
				{
					manualNotificationParameter.AfterChange -= new ParameterEventHandler(ManualNotificationAfterChangeHandler);
					manualNotificationParameter = null;
				}
				base.Dispose(disposing);
			}
		}
	}
}
