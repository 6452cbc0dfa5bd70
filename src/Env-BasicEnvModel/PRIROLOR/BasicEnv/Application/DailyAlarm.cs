/*
 * Alarm that watches the LocalDateTime system parameter and raises a daily notification when the
 * clock's time of day equals DailyNotificationAlarmTime while DailyNotificationAlarm is switched
 * on. The constructor subscribes to the parameter's AfterChange event only when that parameter
 * exists, and Dispose removes the subscription.
 */
using System;
using System.Text;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    class DailyAlarm : Alarm
    {
        IParameter localDateTimeParameter;

        public DailyAlarm(IModel model)
            :base(model, Type.Allways)
		{
            
            if (model.SystemParameters["LocalDateTime"] != null)
            {
                localDateTimeParameter = model.SystemParameters["LocalDateTime"];
                localDateTimeParameter.AfterChange +=
                        new ParameterEventHandler(LocalDateTimeAfterChangeHandler);
            }

		}

        void LocalDateTimeAfterChangeHandler(object sender,
                       PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Ticks are compared exactly, so the alarm fires only on a clock value equal to
                // the alarm time. For example 07:30:00 against 07:30:00 fires, but 07:30:00.5 does
                // not. The text is looked up from a key built with MessageTag before Set is
                // raised.
                case ParameterChange.Value:
                    if ((bool)model.SystemParameters["DailyNotificationAlarm"].Value)
                    {
                        long clockTicks, alarmTicks;
                        clockTicks = parameter.ValueDateTime.TimeOfDay.Ticks;
                        alarmTicks = model.SystemParameters["DailyNotificationAlarmTime"].ValueTimeSpan.Ticks;
                        if (clockTicks == alarmTicks)
                        {
                            // text message
                            this.Text = model.Localization.GetString("NotificationMsg." +
                                    MessageTag + ".DailyNotification");
							Set = true;
                        }
                    }
                    break;
                case ParameterChange.Unit:
                    break;
            }

        }

        /// <summary>
        /// The handler is unhooked only on explicit disposal. A new delegate for the same method
        /// and instance compares equal, so -= removes the one added in the constructor. The
        /// disposed flag keeps this block and the base call to a single run.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if( localDateTimeParameter != null )
                    {
                        localDateTimeParameter.AfterChange -=
                            new ParameterEventHandler(LocalDateTimeAfterChangeHandler);
                        localDateTimeParameter = null;
                    }
                }

				base.Dispose(disposing);
            }
        }

    }
}
