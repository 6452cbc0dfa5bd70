using System;
using System.Text;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Defines the alarm used in the SLM, which emmits at the end of a time segment timeout and
    /// calculation of an interval level
    /// </summary>
    class ReportAlarm : Alarm
    {
        private IParameter loggingReportReached;

        /// <summary>
        /// Instantiate the report alarm, which will be emmitted at the end of a time report timeout and
        /// calculation of an interval level. The alarm is sent with data
        /// </summary>
        /// <param name="model">Model containing locale information</param>
        public ReportAlarm(IModel model)
            : base(model, Type.Allways)
        {
            // Setups without this parameter get no subscription, and Dispose then has nothing to
            // detach.
            if (model.SetupParameters["LoggingPeriodReached"] != null)
            {
                loggingReportReached = model.SetupParameters["LoggingPeriodReached"];
                loggingReportReached.AfterChange += new ParameterEventHandler(LoggingReportReachedAfterChangeHandler);
            }
        }

        /// <summary>
        /// The event LoggingPeriodReached of the logger has been fired. This can lead to 
        /// a report level notification for time report
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArgs">Event arguments</param>
        private void LoggingReportReachedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Only the Value part of the change can raise the alarm. Other parts fall
                // through without effect.
                case ParameterChange.Value:
                    //Notification for level exceeded?
                    if ((bool)model.SystemParameters["ReportLevelNotificationAlarm"].Value &&
                        model.OutputParameters["LACeq-Report"].ValueInt16 >= (model.SystemParameters["ReportLevelNotificationThreshold"].ValueSingle * 100))
                    {
                        // The text is assigned before Set, so the alarm carries the message when
                        // it is raised.
                        this.Text = model.Localization.GetString("NotificationMsg." + MessageTag + ".ReportLevelNotification");
                        Set = true;
                    }
                    break;

                case ParameterChange.Unit:
                    // No changes
                    break;
            }
        }

        /// <summary>
        /// Cleanup objects
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && loggingReportReached != null)
                {
                    // A new delegate instance still unsubscribes, because delegates compare equal
                    // by target and method. Without this the parameter would keep the alarm alive
                    // and keep raising it.
                    loggingReportReached.AfterChange -= new ParameterEventHandler(LoggingReportReachedAfterChangeHandler);
                    loggingReportReached = null;
                }
                // The base cleanup runs even when not disposing, while the guard above keeps the
                // whole cleanup to one pass.
                base.Dispose(disposing);
            }
        }

    }
}
