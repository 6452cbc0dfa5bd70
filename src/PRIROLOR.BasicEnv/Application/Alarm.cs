/*
 * Turns monitored system conditions into user notifications. Each concrete alarm subscribes to
 * AfterChange events of the model's system parameters and re-evaluates its condition in DoAlarm.
 * It then stores a localized message in Text and writes Set or Clear. The base Alarm keeps one
 * on/off flag, and its Type decides whether a Set calls Send, which builds e-mail or SMS messages
 * from the current user's preferences and queues them with model.AddMessage. The base also listens
 * to the Notification system parameter, so a latched alarm that is still active is sent again when
 * notifications switch to e-mail or SMS. Every subscription made in a constructor is removed in
 * Dispose(bool), with subclasses unhooking their own parameters before calling the base.
 */
#region Using directives

using System;
using System.Text;

using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Application.MessageSystem;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Base for the alarms below. It holds the active flag that Set, Clear, AlarmType and the
    /// Notification handler all read or write. The subclasses drive it from their parameter
    /// handlers, and it must be disposed to detach from the Notification parameter.
    /// </summary>
    public class Alarm : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool); the subclass overrides check it too, so unsubscribing and the
        /// base call happen only on the first Dispose.
        /// </summary>
        protected bool disposed;

        #region Classes

        /// <summary>
        /// Selects how Set reacts: Allways sends on every Set with true, Latched sends only when
        /// the alarm goes from inactive to active.
        /// </summary>
        public enum Type
        {
            Allways,
            Latched
        }

        #endregion

        #region Fields

        /// <summary>
        /// Source of parameters, localization, user preferences and the message queue.
        /// Dispose(true) sets it to null, so members that use it must not be called after disposal.
        /// </summary>
        protected IModel model;
        private Type type;
        /// <summary>
        /// True while the alarm counts as active; for a Latched alarm this flag is what suppresses
        /// repeated sends.
        /// </summary>
        private bool alarm;
        /// <summary>
        /// Message body; Information puts the model's alarm information after it, and Send appends
        /// it to the e-mail subject.
        /// </summary>
        private string text;
        /// <summary>
        /// -1 means no retry count is passed on: Send copies this value to a message only when it
        /// differs from -1, otherwise the message's Retry is left as the message created it.
        /// </summary>
        private int retry;

        #endregion

        #region Constructors

        /// <summary>
        /// The subscription is made only when a model with a Notification parameter is given;
        /// Dispose(true) checks the same condition before removing it.
        /// </summary>
        public Alarm(IModel model, Type type)
        {
            this.model = model;
            this.type = type;

            // Starts inactive, so the first Set with true on a Latched alarm sends.
            alarm = false;
            retry = -1;

            if ((model != null) && (model.SystemParameters["Notification"] != null))
            {
                model.SystemParameters["Notification"].AfterChange += new ParameterEventHandler(
                    NotificationAfterChangeHandler);
            }
        }

        #endregion

        #region Properties

        public virtual int Retry
        {
            set { retry = value; }
            get { return retry; }
        }

        public Type AlarmType
        {
            get { return type; }
            // Changing the type also resets the active flag, so after a switch the next Set with
            // true sends again.
            set
            {
                alarm = false;
                type = value;
            }
        }

        /// <summary>
        /// Write-only: any assigned value, even false, just deactivates the alarm without sending;
        /// the subclasses assign true.
        /// </summary>
        public bool Clear
        {
            set { alarm = false; }
        }

        public bool Set
        {
            set
            {
                switch (type)
                {
                    // Allways: the flag follows the value and every write of true sends, e.g.
                    // three writes of true queue three notifications.
                    case Type.Allways:
                        alarm = value;
                        if (alarm)
                        {
                            Send();
                        }
                        break;

                    // Latched: a send happens only on the edge from inactive to active; writes of
                    // true while active change nothing, and a write of false or Clear re-arms it.
                    // Example: true, true, false, true sends twice.
                    case Type.Latched:
                        if (!alarm)
                        {
                            if (value)
                            {
                                Send();
                            }
                        }
                        // Updated after the check so the test above sees the previous state.
                        alarm = value;
                        break;
                }
            }
        }

        /// <summary>
        /// The subclasses set this right before Set, so the message Send builds inside Set matches
        /// the current condition and notification type.
        /// </summary>
        public virtual string Text
        {
            set { text = value; }
            get { return text; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds and queues notifications according to the current user's Notification preference.
        /// Nothing is sent when there is no current user or the preference is neither EMail nor
        /// SMS.
        /// </summary>
        public virtual void Send()
        {

            if (model.CurrentUser == null)
            {
                return;
            }

            // All message fields come from these preferences, read at send time, so a preference
            // change affects the next send.
            IPersistentDataPreferences xPrefs = model.CurrentUser.Preferences;

            switch (xPrefs.Notification)
            {
                case Notifications.EMail:
                    EMailMessage xEMailMessage = new EMailMessage(model);
                    xEMailMessage.SSLTLS = xPrefs.SSLTLS;
                    xEMailMessage.From = xPrefs.EMailFrom;
                    xEMailMessage.Host = xPrefs.SMTPHost;
                    xEMailMessage.Password = xPrefs.EMailPassword;
                    xEMailMessage.Port = xPrefs.SMTPPort;
                    xEMailMessage.To = xPrefs.EMailTo;
                    xEMailMessage.UserName = xPrefs.EMailUserName;
                    // Body is Text, a line break, and the model's extra information for the
                    // current notification tag.
                    xEMailMessage.Text = Information(MessageTag, this);
                    // Subject joins a localized prefix, the instrument serial number, the location
                    // ID and Text with single spaces.
                    xEMailMessage.Subject = model.Localization.GetString("NotificationMsg.EMailFrom") + " " +
                        model.PersistentData.SystemInfo.InstrumentSerialNumber.ToString() + " " +
                        model.PersistentData.LocationID + " " + Text;

                    if (retry != -1)
                    {
                        xEMailMessage.Retry = retry;
                    }

                    model.AddMessage(xEMailMessage);
                    break;

                // SMS goes to up to two numbers, one per active account, each with its own message
                // built the same way; with neither account active nothing is queued.
                case Notifications.SMS:
                    SMSMessage xSMSMessage = null;

                    if (xPrefs.SMSAccountActive)
                    {
                        xSMSMessage = new SMSMessage(model);
                        xSMSMessage.PhoneNumber = xPrefs.SMSPhoneNumber;
                        xSMSMessage.Text = Information(MessageTag, this);

                        if (retry != -1)
                        {
                            xSMSMessage.Retry = retry;
                        }

                        model.AddMessage(xSMSMessage);
                    }

                    if (xPrefs.SMS1AccountActive)
                    {
                        xSMSMessage = new SMSMessage(model);
                        xSMSMessage.PhoneNumber = xPrefs.SMS1PhoneNumber;
                        xSMSMessage.Text = Information(MessageTag, this);

                        if (retry != -1)
                        {
                            xSMSMessage.Retry = retry;
                        }

                        model.AddMessage(xSMSMessage);
                    }
                    break;
            }
        }

        /// <summary>
        /// Joins the text field, CRLF and model.AlarmInformation for the given tag and alarm. For
        /// example, text "Battery low" becomes "Battery low" plus "\r\n" followed by the model's
        /// text.
        /// </summary>
        private string Information(string messageTag, Alarm alarm)
        {
            // Append additional Alarm Information.
            string strAlarmInformation = text;
            strAlarmInformation += "\r\n";
            strAlarmInformation += model.AlarmInformation(messageTag, alarm);
            return strAlarmInformation;
        }

        /// <summary>
        /// Reacts only to value changes of the Notification parameter. Switching to EMail or SMS
        /// while a Latched alarm is still active sends it again through the new channel. Switching
        /// to None, or any change while the alarm is inactive or of type Allways, sends nothing.
        /// </summary>
        private void NotificationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The value is cast directly, so the Notification parameter must hold a
                    // Notifications value.
                    Notifications notifications = (Notifications)parameter.Value;
                    switch (notifications)
                    {
                        case Notifications.EMail:
                        case Notifications.SMS:
                            if (alarm && AlarmType == Type.Latched)
                            {
                                Send();
                            }
                            break;
                        case Notifications.None:
                            break;

                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the current Notification parameter to the tag used in localization keys and
        /// AlarmInformation: EMail gives "EMail", SMS gives "SMS", anything else an empty string.
        /// With SMS, for example, the battery alarm looks up
        /// "NotificationMsg.SMS.InternalBatteryAlarm".
        /// </summary>
        public string MessageTag
        {
            get
            {
                Notifications notifications =
                    (Notifications)model.SystemParameters["Notification"].Value;
                switch (notifications)
                {
                    case Notifications.EMail:
                        return "EMail";
                    case Notifications.SMS:
                        return "SMS";
                    case Notifications.None:
                        return "";
                    default:
                        return "";
                }
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Suppresses finalization and calls the virtual Dispose(bool), so a subclass override runs
        /// first and reaches this base cleanup through its own base call.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }
        /// <summary>
        /// Runs once: the flag is set first, then the Notification subscription is removed and
        /// model released. With disposing false nothing is done and the flag stays false.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Set 'disposed' flag to 'true'.
                    this.disposed = true;

                    if (model != null)
                    {
                        if (model.SystemParameters["Notification"] != null)
                        {
                            model.SystemParameters["Notification"].AfterChange -= new ParameterEventHandler(
                                NotificationAfterChangeHandler);
                        }
                        model = null;
                    }
                }
            }
        }

        /// <summary>
        /// Calls Dispose(false), which does no cleanup; event subscriptions are removed only by an
        /// explicit Dispose.
        /// </summary>
        ~Alarm()
        {
            Dispose(false);
        }

        #endregion
    }

    // ------------------------------------------------
    //          Alarms
    // ------------------------------------------------
    #region Alarms

    internal class InternalBatteryLowAlarm : Alarm
    {
        /// <summary>
        /// Battery state written by BatteryMonitor's polling thread and the user-chosen threshold;
        /// a change of either re-evaluates the alarm.
        /// </summary>
        private IParameter paramBatteryStatus;
        private IParameter paramInternalBatteryAlarmLimit;

        /// <summary>
        /// Latched, so a battery that stays low sends one notification until it recovers and drops
        /// again.
        /// </summary>
        public InternalBatteryLowAlarm(IModel model) :
            base(model, Type.Latched)
        {
            paramBatteryStatus = model.SystemParameters["BatteryStatus"];
            if (paramBatteryStatus != null)
            {
                paramBatteryStatus.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }

            paramInternalBatteryAlarmLimit = model.SystemParameters["InternalBatteryAlarmLimit"];
            if (paramInternalBatteryAlarmLimit != null)
            {
                paramInternalBatteryAlarmLimit.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }
        }

        /// <summary>
        /// Unlike the other alarms here, a change of the Undefined state also triggers evaluation.
        /// </summary>
        private void AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    DoAlarm();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the alarm when the battery status is at or below the chosen limit, ordered Critical
        /// below Low below High. Example: with limit Low, status Critical or Low sets, while High,
        /// Full or Charging clears. A limit of Full, Charging or Unknown falls to the default
        /// branch and always clears. A missing parameter leaves the state unchanged.
        /// </summary>
        private void DoAlarm()
        {
            if (paramBatteryStatus == null)
            {
                return;
            }
            if (paramInternalBatteryAlarmLimit == null)
            {
                return;
            }

            // Both values are cast to BatteryStatus, so both parameters must hold that enum.
            BatteryMonitor.BatteryStatus xBatteryStatus =
               (BatteryMonitor.BatteryStatus)paramBatteryStatus.Value;

            BatteryMonitor.BatteryStatus xAlarmLimit =
                (BatteryMonitor.BatteryStatus)paramInternalBatteryAlarmLimit.Value;

            switch (xAlarmLimit)
            {
                case BatteryMonitor.BatteryStatus.Critical:
                    if (xBatteryStatus == BatteryMonitor.BatteryStatus.Critical)
                    {
                        // Text is set before Set, so the Send that runs inside Set uses this
                        // message.
                        Text = model.Localization.GetString(
                            "NotificationMsg." + MessageTag + ".InternalBatteryAlarm");
                        Set = true;
                    }
                    else
                    {
                        Clear = true;
                    }
                    break;
                case BatteryMonitor.BatteryStatus.Low:
                    if ((xBatteryStatus == BatteryMonitor.BatteryStatus.Critical) ||
                        (xBatteryStatus == BatteryMonitor.BatteryStatus.Low))
                    {
                        Text = model.Localization.GetString(
                            "NotificationMsg." + MessageTag + ".InternalBatteryAlarm");
                        Set = true;
                    }
                    else
                    {
                        Clear = true;
                    }
                    break;
                case BatteryMonitor.BatteryStatus.High:
                    if ((xBatteryStatus == BatteryMonitor.BatteryStatus.Critical) ||
                        (xBatteryStatus == BatteryMonitor.BatteryStatus.Low) ||
                        (xBatteryStatus == BatteryMonitor.BatteryStatus.High))
                    {
                        Text = model.Localization.GetString(
                            "NotificationMsg." + MessageTag + ".InternalBatteryAlarm");
                        Set = true;
                    }
                    else
                    {
                        Clear = true;
                    }
                    break;
                default:
                    Clear = true;
                    break;
            }
        }

        #region Dispose

        /// <summary>
        /// Unhooks this class's handlers, each with the handler it was added with, before the base
        /// removes the Notification subscription and releases model. The base call sits inside the
        /// disposed check, so a second Dispose does nothing.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (paramBatteryStatus != null)
                    {
                        paramBatteryStatus.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramBatteryStatus = null;
                    }
                    if (paramInternalBatteryAlarmLimit != null)
                    {
                        paramInternalBatteryAlarmLimit.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramInternalBatteryAlarmLimit = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// Latched alarm for low free storage on a device, evaluated against a percentage limit and
    /// only while a measurement is running.
    /// </summary>
    internal class DiskSpaceAlarm : Alarm
    {
        private IParameter paramAvailableSpace;
        private IParameter paramDeviceName;
        private IParameter paramFreeDiskspaceAlarmLimit;

        public DiskSpaceAlarm(IModel model) :
            base(model, Type.Latched)
        {
            // Changes of AvailableSpace or the limit re-evaluate against model.CurrentDevice; a
            // change of the Device parameter re-evaluates against the device it names.
            paramAvailableSpace = model.SystemParameters["AvailableSpace"];
            if (paramAvailableSpace != null)
            {
                paramAvailableSpace.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }

            paramDeviceName = model.SystemParameters["Device"];
            if (paramDeviceName != null)
            {
                paramDeviceName.AfterChange += new ParameterEventHandler(DeviceNameAfterChangeHandler);
            }

            paramFreeDiskspaceAlarmLimit = model.SystemParameters["FreeDiskspaceAlarmLimit"];
            if (paramFreeDiskspaceAlarmLimit != null)
            {
                paramFreeDiskspaceAlarmLimit.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }
        }

        private void AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    DoAlarm(model.CurrentDevice);
                    break;
                default:
                    break;
            }
        }

        private void DeviceNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The Device value is parsed as a Guid and looked up in the current user's
                    // devices, so it must be a valid Guid string and a current user must exist.
                    DoAlarm(model.CurrentUser.Devices[new Guid(parameter.ValueString)]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any state other than Running clears the alarm first, so a stopped measurement re-arms
        /// it. Missing parameters or a null device leave the state unchanged.
        /// </summary>
        private void DoAlarm(IPersistentDataDevice device)
        {
            if (!Measuring)
            {
                Clear = true;
                return;
            }

            if (paramFreeDiskspaceAlarmLimit == null)
            {
                return;
            }
            if (paramAvailableSpace == null)
            {
                return;
            }

            if (device != null)
            {
                // AvailableSpace is unboxed as long and the limit read as a 16-bit percentage.
                long availableSpace = (long)paramAvailableSpace.Value;
                int limitPercent = paramFreeDiskspaceAlarmLimit.ValueInt16;

                // The threshold is the limit's share of the device's total space. For example,
                // TotalSpace 2000 and limit 10 give 2000 / 100 * 10 = 200, so 200 or less
                // available sets the alarm and 201 clears it.
                if (availableSpace <= (device.TotalSpace / 100 * limitPercent))
                {
                    Text = model.Localization.GetString(
                        "NotificationMsg." + MessageTag + ".FreeDiskSpaceAlarm");
                    Set = true;
                }
                else
                {
                    Clear = true;
                }
            }
        }

        /// <summary>
        /// True only for state Running; a missing MeasState parameter and every other state,
        /// including any not listed, give false.
        /// </summary>
        private bool Measuring
        {
            get
            {
                if (model.OutputParameters["MeasState"] == null)
                {
                    return (false);
                }

                States xMeasState = (States)model.OutputParameters["MeasState"].Value;
                bool xMeasuring = false;
                switch (xMeasState)
                {
                    case States.Paused:
                    case States.Stopped:
                    case States.WaitForTrigger:
                    case States.BuildUp:
                    case States.Escape:
                    case States.Stored:
                    case States.Halted:
                    case States.wfstore:
                    case States.wfpause:
                    case States.ptReached:
                    case States.Autorange:
                    case States.Error:
                    case States.RunningCalib:
                    case States.wfpauseStore:
                    case States.NextFrequency:
                        xMeasuring = false;
                        break;
                    case States.Running:
                        xMeasuring = true;
                        break;
                }
                return (xMeasuring);
            }
        }

        #region Dispose

        /// <summary>
        /// Removes all three subscriptions, pairing each parameter with the handler it was added
        /// with, then defers to the base.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (paramAvailableSpace != null)
                    {
                        paramAvailableSpace.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramAvailableSpace = null;
                    }
                    if (paramDeviceName != null)
                    {
                        paramDeviceName.AfterChange -= new ParameterEventHandler(DeviceNameAfterChangeHandler);
                        paramDeviceName = null;
                    }
                    if (paramFreeDiskspaceAlarmLimit != null)
                    {
                        paramFreeDiskspaceAlarmLimit.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramFreeDiskspaceAlarmLimit = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// Latched alarm driven by two boolean system parameters.
    /// </summary>
    internal class LevelTriggerEventsAlarm : Alarm
    {
        private IParameter paramLevelTriggerEventsStatus;
        private IParameter paramLevelTriggerEventsAlarm;

        public LevelTriggerEventsAlarm(IModel model) :
            base(model, Type.Latched)
        {
            paramLevelTriggerEventsStatus = model.SystemParameters["LevelTriggerEventsStatus"];
            if (paramLevelTriggerEventsStatus != null)
            {
                paramLevelTriggerEventsStatus.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }

            paramLevelTriggerEventsAlarm = model.SystemParameters["LevelTriggerEventsAlarm"];
            if (paramLevelTriggerEventsAlarm != null)
            {
                paramLevelTriggerEventsAlarm.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }
        }

        private void AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    DoAlarm();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An Undefined status leaves the alarm unchanged. Otherwise it sets only when both
        /// LevelTriggerEventsAlarm and LevelTriggerEventsStatus are true; for example, status true
        /// with the alarm parameter false clears it.
        /// </summary>
        private void DoAlarm()
        {
            if (paramLevelTriggerEventsStatus.Undefined)
            {
                return;
            }

            bool xAlarmStatus = paramLevelTriggerEventsStatus.ValueBoolean;
            bool xLevelTriggerEventsAlarm = paramLevelTriggerEventsAlarm.ValueBoolean;

            if (xLevelTriggerEventsAlarm)
            {
                if (xAlarmStatus)
                {
                    Text = model.Localization.GetString(
                        "NotificationMsg." + MessageTag + ".LevelTriggerEventsAlarm");
                    Set = true;
                }
                else
                {
                    Clear = true;
                }
            }
            else
            {
                Clear = true;
            }
        }

        #region Dispose

        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (paramLevelTriggerEventsStatus != null)
                    {
                        paramLevelTriggerEventsStatus.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramLevelTriggerEventsStatus = null;
                    }
                    if (paramLevelTriggerEventsAlarm != null)
                    {
                        paramLevelTriggerEventsAlarm.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramLevelTriggerEventsAlarm = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// Latched alarm comparing the trigger input voltage with a voltage limit.
    /// </summary>
    internal class TriggerInputVoltageLowAlarm : Alarm
    {
        private IParameter paramTriggerInputVoltageStatus;
        private IParameter paramTriggerInputVoltageAlarmLimit;

        public TriggerInputVoltageLowAlarm(IModel model) :
            base(model, Type.Latched)
        {
            paramTriggerInputVoltageStatus = model.SystemParameters["TriggerInputVoltageStatus"];
            if (paramTriggerInputVoltageStatus != null)
            {
                paramTriggerInputVoltageStatus.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }

            paramTriggerInputVoltageAlarmLimit = model.SystemParameters["TriggerInputVoltageAlarmLimit"];
            if (paramTriggerInputVoltageAlarmLimit != null)
            {
                paramTriggerInputVoltageAlarmLimit.AfterChange += new ParameterEventHandler(AfterChangeHandler);
            }
        }

        private void AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    DoAlarm();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An Undefined voltage leaves the state unchanged. The limit is inclusive: with limit 5.0,
        /// a reading of 5.0 sets the alarm and 5.1 clears it.
        /// </summary>
        private void DoAlarm()
        {
            if (paramTriggerInputVoltageStatus.Undefined)
            {
                return;
            }

            float triggerInputVoltage = paramTriggerInputVoltageStatus.ValueSingle;
            float alarmLimitVoltage = paramTriggerInputVoltageAlarmLimit.ValueSingle;

            if (triggerInputVoltage <= alarmLimitVoltage)
            {
                Text = model.Localization.GetString(
                    "NotificationMsg." + MessageTag + ".TriggerInputVoltageAlarm");
                Set = true;
            }
            else
            {
                Clear = true;
            }
        }

        #region Dispose

        public override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (paramTriggerInputVoltageStatus != null)
                    {
                        paramTriggerInputVoltageStatus.AfterChange -= new ParameterEventHandler(AfterChangeHandler);
                        paramTriggerInputVoltageStatus = null;
                    }
                    if (paramTriggerInputVoltageAlarmLimit != null)
                    {
                        paramTriggerInputVoltageAlarmLimit.AfterChange -= new ParameterEventHandler(
                            AfterChangeHandler);
                        paramTriggerInputVoltageAlarmLimit = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    #endregion
    // End Alarms
    //-------------------------------------------------

}// namespace PRIROLOR.BasicEnv.Application
