/*
 * Preferences tied to a user, kept as a flat set of settable properties covering display,
 * regional, power, headphone, printer, modem, network, mail, SMS, dynamic DNS, alarm and unit
 * settings. Three structured settings are read through Get methods with out parameters and written
 * through matching Set methods. FullPath, User and PersistentData are read-only.
 */
using System.Net;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataPreferences
    {
        string FullPath
        {
            get;
        }

        /// <summary>
        /// Here the color scheme is named by a string, while the ColorScheme property below is an
        /// int.
        /// </summary>
        void SetIntensities(string colorScheme, Intensity intensity);
        void GetIntensities(string colorScheme, out Intensity intensity);

        void SetPreviewerPreferences(PreViewerPreferences preViewer);
        void GetPreviewerPreferences(out PreViewerPreferences preViewer);

        void SetDisplaySettings(DisplaySettings settings);
        void GetDisplaySettings(out DisplaySettings settings);

        int ColorScheme
        {
            get; set;
        }

        /// <summary>
        /// The three project prefix properties also appear, with the same types, on
        /// IPersistentDataJob.
        /// </summary>
        ProjectPrefixSelectorType ProjectPrefixSelector
        {
            get; set;
        }

        string ProjectPrefix
        {
            get; set;
        }

        string ProjectPrefixFromDate
        {
            get; set;
        }

        int Keyboard
        {
            get; set;
        }

        int TimeZoneIndex
        {
            get; set;
        }

        string UILanguage
        {
            get; set;
        }

        /// <summary>
        /// The date separator, date-time format and decimal point are free strings; the type does
        /// not limit their length or form.
        /// </summary>
        string DateSeparator
        {
            get; set;
        }

        string DateTimeFormat
        {
            get; set;
        }

        string DecimalPoint
        {
            get; set;
        }

        /// <summary>
        /// The backlight and power-off settings are ints, and the type states no unit for them.
        /// </summary>
        int BackLightOnIntensity
        {
            get; set;
        }

        int BackLightDim
        {
            get; set;
        }

        int BackLightDimPeriod
        {
            get; set;
        }

        int TurnOffAfter
        {
            get; set;
        }

        ExternalPowerType ExternalPower
        {
            get; set;
        }

        HeadphoneOutputType HeadphoneOutput
        {
            get; set;
        }

        AutomaticGainControlType HeadphoneAutomaticGainControl
        {
            get; set;
        }

        float HeadphoneGainInput
        {
            get; set;
        }

        float HeadphoneCompressedGain
        {
            get; set;
        }

        float HeadphoneGainAnnotation
        {
            get; set;
        }

        /// <summary>
        /// The printer is chosen by an int, while the margins and page size are floats whose units
        /// the type does not give.
        /// </summary>
        int PrinterUsed
        {
            get; set;
        }

        float PrintTopMargin
        {
            get; set;
        }

        float PrintLeftMargin
        {
            get; set;
        }

        float PrintWidth
        {
            get; set;
        }

        float PrintHeight
        {
            get; set;
        }

        IPersistentDataUser User
        {
            get;
        }

        IPersistentData PersistentData
        {
            get;
        }

        object UserObject
        {
            get; set;
        }

        int ModemEnable
        {
            get; set;
        }

        string ModemInit
        {
            get; set;
        }

        int ModemMode
        {
            get; set;
        }

        string DialupAPN
        {
            get; set;
        }

        string DialupUsername
        {
            get; set;
        }

        /// <summary>
        /// Like the e-mail password and the WLAN encryption key, this is a plain string property.
        /// </summary>
        string DialupPassword
        {
            get; set;
        }

        string DialupDomain
        {
            get; set;
        }

        LANConnectionType LANConnectionType
        {
            get; set;
        }

        LANDnsType LANDNSType
        {
            get; set;
        }

        System.Net.IPAddress LANIPAddress
        {
            get; set;
        }

        System.Net.IPAddress LANSubnetMask
        {
            get; set;
        }

        System.Net.IPAddress LANDefaultGateway
        {
            get; set;
        }

        System.Net.IPAddress LANPreferredDNSServer
        {
            get; set;
        }

        System.Net.IPAddress LANAlternateDNSServer
        {
            get; set;
        }

        string WirelessLANAccessPoint
        {
            get; set;
        }

        WLANSecurityType WirelessLANSecurityType
        {
            get; set;
        }

        WLANEncryptionType WirelessLANEncryptionType
        {
            get; set;
        }

        string WirelessLANEncryptionKey
        {
            get; set;
        }

        string ImageControl
        {
            get; set;
        }
        int NoOfDecimals
        {
            get; set;
        }		
        /// <summary>
        /// Returns preferences for the given user; User has no setter here, so this object cannot
        /// be moved to another user.
        /// </summary>
        IPersistentDataPreferences CopyTo(IPersistentDataUser newUser);
		
		/// <summary>
		/// The same disk access bracket as on IPersistentDataNode: a string comes back first, and
		/// EndDiskAccess takes only a modified flag.
		/// </summary>
		string BeginDiskAccess(System.IO.FileAccess access);
        void EndDiskAccess(bool wasModified);


        string SMTPHost { get; set; }
        int SMTPPort { get; set; }
        string EMailFrom { get; set; }
        string EMailTo { get; set; }
        string EMailUserName { get; set; }
        string EMailPassword { get; set; }
        bool SSLTLS { get; set; }
        
        
        /// <summary>
        /// There are two SMS account slots, SMS and SMS1, each with an active flag, a phone number
        /// and a user name.
        /// </summary>
        bool SMSAccountActive { get; set; }
        string SMSPhoneNumber { get; set; }
        string SMSUserName { get; set; }

        bool SMS1AccountActive { get; set; }
        string SMS1PhoneNumber { get; set; }
        string SMS1UserName { get; set; }


        /// <summary>
        /// The dynamic DNS account pairs an active flag with host, user and password strings.
        /// </summary>
        bool DynDNSAccountActive { get; set; }
        string DynDNSHostName { get; set; }
        string DynDNSUserName { get; set; }
        string DynDNSPassword { get; set; }

        Notifications Notification { get; set; }

        string UpgradeServer
        {
            get; set;
        }

        /// <summary>
        /// The battery limit is a BatteryMonitor.BatteryStatus value, not a number; the trigger
        /// voltage limit is a float and the disk space limit a short.
        /// </summary>
        BatteryMonitor.BatteryStatus InternalBatteryAlarmLimit { get;set;}
        float TriggerInputVoltageAlarmLimit{get;set;}
        short FreeDiskspaceAlarmLimit { get; set; }

        bool LevelTriggerEventsAlarm { get; set; }

        bool DailyNotificationAlarm { get; set; }
        /// <summary>
        /// The daily notification time is a long rather than a DateTime or TimeSpan, so its unit is
        /// set outside this interface.
        /// </summary>
        long DailyNotificationAlarmTime { get; set;}

        bool ReportLevelNotificationAlarm { get;set;}
        float ReportLevelNotificationThresholdAlarm { get; set; }

        bool MetadataCheckbox { get; set; }

        /// <summary>
        /// Velocity, temperature and length share the PhysicalUnit type, so the type alone does not
        /// stop a length unit being set as a temperature unit.
        /// </summary>
        PhysicalUnit VelocityUnit { get; set; }
        PhysicalUnit TemperatureUnit { get; set; }
        PhysicalUnit LengthUnit { get; set; }
        string ServerName { get; set;}
        int PortNumber { get; set;}
        string InstanceName { get; set; }
        NMTAutoConnect AutoConnect { get; set; }
        int DatastoreRetention { get; set;}
    }
} // PRIROLOR.BasicEnv.Application
