#region Using directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
#endregion

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Class that represents the System Properties parameter group for Env
	/// </summary>
	public class SystemParameterGroup : ModelParameterGroup, IDisposable
	{
		/// <summary>
		/// Disposing of group parameters
		/// </summary>
		/// <param name="disposing">Indicator that dispose is in progress</param>
		protected override void Dispose(bool disposing)
		{
			// Only forwards to the base class; this group adds no resources of its own to release.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~SystemParameterGroup()
		{
			// Passes false so the base class skips work that is only valid during an explicit
			// Dispose call, as the finalizer runs on the finalizer thread.
			Dispose(false);
		}

		/// <summary>
		/// Boolean object list
		/// </summary>
		private readonly object[] booleanList = new object[] { false, true };
		/// <summary>
		/// List with the available date formats
		/// </summary>
		private readonly string[] dateFormatList = 
		  new string[] { "yyyy/MM/dd", "dd/MM/yyyy", "MM/dd/yyyy", "yy/MM/dd", "dd/MM/yy", "MM/dd/yy" };
		/// <summary>
		/// List with the available date and time formats
		/// </summary>
		private readonly string[] dateTimeFormatList = 
		  new string[] { "yyyy/MM/dd HH:mm:ss", "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss", "yy/MM/dd hh:mm:ss tt", "dd/MM/yy hh:mm:ss tt", "MM/dd/yy hh:mm:ss tt" };
		/// <summary>
		/// List with the available date separators
		/// </summary>
		private readonly string[] dateSeparatorList = new string[] { "-", "/", "." };
		/// <summary>
		/// Default value for the date separator
		/// </summary>
		private const string defaultDateSeparator = "-";
		/// <summary>
		/// Default value for the date and time format
		/// </summary>
		private const string defaultDateTimeFormat = "dd/MM/yyyy HH:mm:ss";
		/// <summary>
		/// List with the available decimal points
		/// </summary>
		private readonly string[] decimalPointList = new string[] { ".", "," };
		/// <summary>
		/// Default value for the decimal point
		/// </summary>
		private const string defaultDecimalPoint = ".";
		/// <summary>
		/// Placeholder value for IP addresses
		/// </summary>
		private const string dummyIPValue = "0.0.0.0";
		/// <summary>
		/// Placeholder value for MAC addresses
		/// </summary>
		private const string dummyMACValue = "00:00:00:00:00:00";
		/// <summary>
		/// List with the available language codes
		/// </summary>
		private readonly string[] languageList = new string[] { "en-US" };
		/// <summary>
		/// List with the available templates
		/// </summary>
		private readonly string[] templateList = new string[] { "" };
		/// <summary>
		/// List with the available time format
		/// </summary>
		private readonly string[] timeFormatList = new string[] { "HH:mm:ss", "hh:mm:ss tt" };
		/// <summary>
		/// List with the available time format (short)
		/// </summary>
		private readonly string[] timeFormatShortList = new string[] { "HH:mm", "hh:mm tt" };
		/// <summary>
		/// List with the available UI language codes
		/// </summary>
		private readonly string[] uiLanguageList = new string[] { "" };
		/// <summary>
		/// List with available turn off times
		/// </summary>
		private readonly string[] turnOffTimes = new string[] { "0", "1800", "600", "300", "120", "60" };
		/// <summary>
		/// List with available network adapters
		/// </summary>
		private readonly string[] networkAdapterList = new string[] { "" };
		/// <summary>
		/// List with the near by WLAN access points
		/// </summary>
		private readonly string[] nearbyAccessPointList = new string[] { "" };
		/// <summary>
		/// List with the preferred WLAN access points
		/// </summary>
		private readonly string[] preferredAccessPointList = new string[] { "" };
		/// <summary>
		/// List with the near by WLAN access points shadow parameter
		/// </summary>
		private readonly string[] shadowNearbyAccessPointList = new string[] { "" };
		/// <summary>
		/// List with the preferred WLAN access points shadow parameter
		/// </summary>
		private readonly string[] shadowPreferredAccessPointList = new string[] { "" };

		/// <summary>
		/// Name of the query status is on parameter
		/// </summary>
		public const string QueryStatusIsOnName = "QueryStatusIsOn";
		/// <summary>
		/// Name of the battery status parameter
		/// </summary>
		public const string BatteryStatusName = "BatteryStatus";
		/// <summary>
		/// Name of the battery max charge parameter
		/// </summary>
		public const string BatteryMaxChargeName = "BatteryMaxCharge";
		/// <summary>
		/// Name of the charge percent parameter
		/// </summary>
		public const string BatteryChargePercentName = "BatteryChargePercent";
		/// <summary>
		/// Name of the battery life time parameter
		/// </summary>
		public const string BatteryLifeTimeName = "BatteryLifeTime";
		/// <summary>
		/// Name of the battery is calibrating parameter
		/// </summary>
		public const string BatteryCalibratingName = "BatteryCalibrating";
		/// <summary>
		/// Name of the calibration state parameter
		/// </summary>
		public const string CalibrationStateName = "CalibrationState";
		/// <summary>
		/// Name of the calibration mode parameter
		/// </summary>
		public const string CalibrationModeName = "CalibrationMode";
		/// <summary>
		/// Name of the date separator parameter
		/// </summary>
		public const string DateSeparatorName = "DateSeparator";
		/// <summary>
		/// Name of the date format parameter
		/// </summary>
		public const string DateFormatName = "DateFormat";
		/// <summary>
		/// Name of the date time format parameter
		/// </summary>
		public const string DateTimeFormatName = "DateTimeFormat";
		/// <summary>
		/// Name of the device parameter
		/// </summary>
		public const string DeviceName = "Device";
		/// <summary>
		/// Name of the decimal point parameter
		/// </summary>
		public const string DecimalPointName = "DecimalPoint";
		/// <summary>
		/// Name of external power parameter
		/// </summary>
		public const string ExternalPowerName = "ExternalPower";
		/// <summary>
		/// Name of headphone output parameter
		/// </summary>
		public const string HeadphoneOutputName = "HeadphoneOutput";
		/// <summary>
		/// Name of headphone gain parameter
		/// </summary>
		public const string HeadphoneGainInputName = "HeadphoneGainInput";
		/// <summary>
		/// Name of headphone gain compressed parameter
		/// </summary>
		public const string HeadphoneCompressedGainName = "HeadphoneCompressedGain";
		/// <summary>
		/// Name of headphone gain uncompressed parameter
		/// </summary>
		public const string HeadphoneUncompressedGainName = "HeadphoneUncompressedGain";
		/// <summary>
		/// Name of headphone automatic gain control parameter
		/// </summary>
		public const string HeadphoneAutomaticGainControlName = "HeadphoneAutomaticGainControl";
		/// <summary>
		/// Name of the headphone gain annotation parameter
		/// </summary>
		public const string HeadphoneGainAnnotationName = "HeadphoneGainAnnotation";
		/// <summary>
		/// Name of the job parameter
		/// </summary>
		public const string JobName = "Job";
		/// <summary>
		/// Name of the language parameter
		/// </summary>
		public const string LanguageName = "Language";
		/// <summary>
		/// Name of the last calibration sensitivity parameter
		/// </summary>
		public const string LastCalibrationSensitivityName = "LastCalibrationSensitivity";
		/// <summary>
		/// Name of the local date time parameter
		/// </summary>
		public const string LocalDateTimeName = "LocalDateTime";
		/// <summary>
		/// Name of the UI language parameter
		/// </summary>
		public const string UILanguageName = "UILanguage";
		/// <summary>
		/// Name of the model mode parameter
		/// </summary>
		public const string ModelModeName = "ModelMode";
		/// <summary>
		/// Name of model version parameter
		/// </summary>
		public const string ModelVersionName = "ModelVersion";
		/// <summary>
		/// Name of the multi user parameter
		/// </summary>
		public const string MultiUserName = "MultiUser";
		/// <summary>
		/// Name of the no of decimals parameter
		/// </summary>
		public const string NoOfDecimalsName = "NoOfDecimals";
		/// <summary>
		/// Name of the project parameter
		/// </summary>
		public const string ProjectName = "Project";
		/// <summary>
		/// Name of the project name parameter
		/// </summary>
		public const string ProjectNameName = "ProjectName";
		/// <summary>
		/// Name of the project prefix selector parameter
		/// </summary>
		public const string ProjectPrefixSelectorName = "ProjectPrefixSelector";
		/// <summary>
		/// Name of the project prefix parameter
		/// </summary>
		public const string ProjectPrefixName = "ProjectPrefix";
		/// <summary>
		/// Name of the project prefix from date parameter
		/// </summary>
		public const string ProjectPrefixFromDateName = "ProjectPrefixFromDate";
		/// <summary>
		/// Name of the project dirty parameter
		/// </summary>
		public const string ProjectDirtyName = "ProjectDirty";
		/// <summary>
		/// Name of the real time clock system date time
		/// </summary>
		public const string SystemDateTimeName = "SystemDateTime";
		/// <summary>
		/// Name of the template dirty parameter
		/// </summary>
		public const string TemplateDirtyName = "TemplateDirty";
		/// <summary>
		/// Name of the time format parameter
		/// </summary>
		public const string TimeFormatName = "TimeFormat";
		/// <summary>
		/// Name of the short time format parameter
		/// </summary>
		public const string TimeFormatShortName = "TimeFormatShort";
		/// <summary>
		/// Name of the time zone parameter
		/// </summary>
		public const string TimeZoneName = "TimeZone";
		/// <summary>
		/// Name of the use daylight saving parameter
		/// </summary>
		public const string UseDaylightSavingName = "UseDaylightSaving";
		/// <summary>
		/// Name of the warning level parameter
		/// </summary>
		public const string WarningLevelName = "WarningLevel";
		/// <summary>
		/// Name of the template parameter
		/// </summary>
		public const string TemplateName = "Template";
		/// <summary>
		/// Name of the instrument connected parameter
		/// </summary>
		public const string InstrumentConnectedName = "InstrumentConnected";
		/// <summary>
		/// Name of the turn off parameter
		/// </summary>
		public const string TurnOffAfterName = "TurnOffAfter";
		/// <summary>
		/// Name of the modem enable parameter
		/// </summary>
		public const string ModemEnableName = "ModemEnable";
		/// <summary>
		/// Name of the modem init parameter
		/// </summary>
		public const string ModemInitName = "ModemInit";
		/// <summary>
		/// Name of the modem feedback parameter
		/// </summary>
		public const string ModemFeedbackName = "ModemFeedback";
		/// <summary>
		/// Name of the modem mode parameter
		/// </summary>
		public const string ModemModeName = "ModemMode";
		/// <summary>
		/// Name of the dial up APN parameter
		/// </summary>
		public const string DialupAPNName = "DialupAPN";
		/// <summary>
		/// Name of the dial up username parameter
		/// </summary>
		public const string DialupUsernameName = "DialupUsername";
		/// <summary>
		/// Name of the dial up password parameter
		/// </summary>
		public const string DialupPasswordName = "DialupPassword";
		/// <summary>
		/// Name of the dialup domain parameter
		/// </summary>
		public const string DialupDomainName = "DialupDomain";
		/// <summary>
		/// Name of the LAN adapter name
		/// </summary>
		public const string LANAdapterName = "LANAdapter";
		/// <summary>
		/// Name of the LAN connection parameter
		/// </summary>
		public const string LANConnectionName = "LANConnection";
		/// <summary>
		/// Name of the WLAN IP address parameter
		/// </summary>
		public const string LANIPAddressName = "LANIPAddress";
		/// <summary>
		/// Name of the WLAN subnet mask parameter
		/// </summary>
		public const string LANSubnetMaskName = "LANSubnetMask";
		/// <summary>
		/// Name of the WLAN default gateway parameter
		/// </summary>
		public const string LANDefaultGatewayName = "LANDefaultGateway";
		/// <summary>
		/// Name of the WLAN DNS type parameter
		/// </summary>
		public const string LANDnsTypeName = "LANDnsType";
		/// <summary>
		/// Name of the WLAN preferred DNS server parameter
		/// </summary>
		public const string LANPreferredDNSServerName = "LANPreferredDNSServer";
		/// <summary>
		/// Name of the WLAN alternate DNS server parameter
		/// </summary>
		public const string LANAlternateDNSServerName = "LANAlternateDNSServer";
		/// <summary>
		/// Name of the WLAN MAC address parameter
		/// </summary>
		public const string LANMACAddressName = "LANMACAddress";
		/// <summary>
		/// Name of the WLAN access point parameter
		/// </summary>
		public const string LANAccessPointName = "LANAccessPoint";
		/// <summary>
		/// Name of the WLAN near by access points parameter
		/// </summary>
		public const string LANNearbyAccessPointsName = "LANNearbyAccessPoints";
		/// <summary>
		/// Name of the WLAN near by access points indication parameter
		/// </summary>
		public const string ShadowLANNearbyAccessPointsName = "ShadowLANNearbyAccessPoints";
		/// <summary>
		/// Name of the WLAN preferred access point parameter
		/// </summary>
		public const string LANPreferredAccessPointsName = "LANPreferredAccessPoints";
		/// <summary>
		/// Name of the WLAN preferred access points indication parameter
		/// </summary>
		public const string ShadowLANPreferredAccessPointsName = "ShadowLANPreferredAccessPoints";
		/// <summary>
		/// Name of the WLAN security type parameter
		/// </summary>
		public const string LANSecurityTypeName = "LANSecurityType";
		/// <summary>
		/// Name of the WLAN encryption type parameter
		/// </summary>
		public const string LANEncryptionTypeName = "LANEncryptionType";
		/// <summary>
		/// Name of the WLAN encryption key parameter
		/// </summary>
		public const string LANEncryptionKeyName = "LANEncryptionKey";
		/// <summary>
		/// Name of the WLAN connection status parameter
		/// </summary>
		public const string LANConnectionStatusName = "LANConnectionStatus";
		/// <summary>
		/// Name of the image control parameter
		/// </summary>
		public const string ImageControlName = "ImageControl";
		/// <summary>
		/// Name of the transducer channel used parameter
		/// </summary>
		public const string TransducerChannelUsedName = "TransducerChannelUsed";
		/// <summary>
		/// Name of the current meas view parameter
		/// </summary>
		public const string CurrentMeasViewName = "CurrentMeasView";
		/// <summary>
		/// Name of the location ID parameter
		/// </summary>
		public const string LocationIDName = "LocationID";
		/// <summary>
		/// Name of the SMTP host parameter
		/// </summary>
		public const string SMTPHostName = "SMTPHost";
		/// <summary>
		/// Name of the SMTP port parameter
		/// </summary>
		public const string SMTPPortName = "SMTPPort";
		/// <summary>
		/// Name of the e-mail from parameter
		/// </summary>
		public const string EMailFromName = "EMailFrom";
		/// <summary>
		/// Name of the e-mail to parameter
		/// </summary>
		public const string EMailToName = "EMailTo";
		/// <summary>
		/// Name of the e-mail username parameter
		/// </summary>
		public const string EMailUserNameName = "EMailUserName";
		/// <summary>
		/// Name of the e-mail password parameter
		/// </summary>
		public const string EMailPasswordName = "EMailPassword";
		/// <summary>
		/// Name of the web server enabled parameter
		/// </summary>
		public const string WebServerEnabledName = "WebServerEnabled";
		/// <summary>
		/// Name of the web server username parameter
		/// </summary>
		public const string WebServerUserNameName = "WebServerUserName";
		/// <summary>
		/// Name of the web server password parameter
		/// </summary>
		public const string WebServerPasswordName = "WebServerPassword";
		/// <summary>
		/// Name of the web server guest protection enabled parameter
		/// </summary>
		public const string WebServerGuestProtectionEnabledName = "WebServerGuestProtectionEnabled";
		/// <summary>
		/// Name of the web server guest user name parameter
		/// </summary>
		public const string WebServerGuestUserNameName = "WebServerGuestUserName";
		/// <summary>
		/// Name of the web server guest password parameter
		/// </summary>
		public const string WebServerGuestPasswordName = "WebServerGuestPassword";
		/// <summary>
		/// Name of the SSL/TLS parameter
		/// </summary>
		public const string SSLTLSName = "SSLTLS";
		/// <summary>
		/// Name of the SMS account active parameter
		/// </summary>
		public const string SMSAccountActiveName = "SMSAccountActive";
		/// <summary>
		/// Name of the SMS phone number parameter
		/// </summary>
		public const string SMSPhoneNumberName = "SMSPhoneNumber";
		/// <summary>
		/// Name of the SMS username parameter
		/// </summary>
		public const string SMSUserNameName = "SMSUserName";
		/// <summary>
		/// Name of the SMS 1 account active parameter
		/// </summary>
		public const string SMS1AccountActiveName = "SMS1AccountActive";
		/// <summary>
		/// Name of the SMS 1 phone number parameter
		/// </summary>
		public const string SMS1PhoneNumberName = "SMS1PhoneNumber";
		/// <summary>
		/// Name of the SMS 1 username parameter
		/// </summary>
		public const string SMS1UserNameName = "SMS1UserName";
		/// <summary>
		/// Name of the DynDNS account active parameter
		/// </summary>
		public const string DynDNSAccountActiveName = "DynDNSAccountActive";
		/// <summary>
		/// Name of the DynDNS host name parameter
		/// </summary>
		public const string DynDNSHostNameName = "DynDNSHostName";
		/// <summary>
		/// Name of the DynDNS username parameter
		/// </summary>
		public const string DynDNSUserNameName = "DynDNSUserName";
		/// <summary>
		/// Name of the DynDNS password parameter
		/// </summary>
		public const string DynDNSPasswordName = "DynDNSPassword";
		/// <summary>
		/// Name of the notification parameter
		/// </summary>
		public const string NotificationName = "Notification";
		/// <summary>
		/// Name of the available space on disk parameter
		/// </summary>
		public const string AvailableSpaceName = "AvailableSpace";
		/// <summary>
		/// Name of the upgrade progress parameter
		/// </summary>
		public const string UpgradeProgressName = "UpgradeProgress";
		/// <summary>
		/// Name of the upgrade message parameter
		/// </summary>
		public const string UpgradeMessageName = "UpgradeMessage";
		/// <summary>
		/// Name of upgrade server parameter
		/// </summary>
		public const string UpgradeServerName = "UpgradeServer";
		/// <summary>
		/// Name of level trigger events status parameter
		/// </summary>
		public const string LevelTriggerEventsStatusName = "LevelTriggerEventsStatus";
		/// <summary>
		/// Name of level trigger events alarm parameter
		/// </summary>
		public const string LevelTriggerEventsAlarmName = "LevelTriggerEventsAlarm";
		/// <summary>
		/// Name of trigger input voltage status parameter
		/// </summary>
		public const string TriggerInputVoltageStatusName = "TriggerInputVoltageStatus";
		/// <summary>
		/// Name of trigger input voltage alarm limit parameter
		/// </summary>
		public const string TriggerInputVoltageAlarmLimitName = "TriggerInputVoltageAlarmLimit";
		/// <summary>
		/// Name of internal battery alarm limit parameter
		/// </summary>
		public const string InternalBatteryAlarmLimitName = "InternalBatteryAlarmLimit";
		/// <summary>
		/// Name of freespace allocation alarm limit parameter
		/// </summary>
		public const string FreeDiskspaceAlarmLimitName = "FreeDiskspaceAlarmLimit";
		/// <summary>
		/// Name of the upgrade state parameter
		/// </summary>
		public const string UpgradeStateName = "UpgradeState";
		/// <summary>
		/// Parameter Name of the WAN IP Address that can be accessed to outside internet.
		/// </summary>
		public const string WANIPName = "WANIP";
		/// <summary>
		/// Parameter Name of the Ambient temperature for calculation
		/// </summary>
		public const string AmbientTemperatureName = "AmbientTemperature";
		/// <summary>
		/// Parameter Name of the Ambient pressure for calculation
		/// </summary>
		public const string AmbientPressureName = "AmbientPressure";
		/// <summary>
		/// Parameter name of Velocity Unit
		/// </summary>
		public const string VelocityUnitName = "VelocityUnit";
		/// <summary>
		/// Parameter name of Temperature Unit
		/// </summary>
		public const string TemperatureUnitName = "TemperatureUnit";
		/// <summary>
		/// Parameter name of Length Unit
		/// </summary>
		public const string LengthUnitName = "LengthUnit";
		/// <summary>
		/// Name of the server address parameter
		/// </summary>
		public const string ServerNameName = "ServerName";
		/// <summary>
		/// Name of the port number parameter
		/// </summary>
		public const string PortNumberName = "PortNumber";
		/// <summary>
		/// Name of the instance name parameter
		/// </summary>
		public const string InstanceNameName = "InstanceName";
		/// <summary>
		/// Name of the auto connect parameter
		/// </summary>
		public const string AutoConnectName = "AutoConnect";
		/// <summary>
		/// Name of the datastore retention parameter
		/// </summary>
		public const string DatastoreRetentionName = "DatastoreRetention";
		/// <summary>
		/// Name of the daily notification alarm parameter
		/// </summary>
		public const string DailyNotificationAlarmName = "DailyNotificationAlarm";
		/// <summary>
		/// Name of the daily notification alarm time parameter
		/// </summary>
		public const string DailyNotificationAlarmTimeName = "DailyNotificationAlarmTime";
		/// <summary>
		/// Name of the report level notification alarm parameter
		/// </summary>
		public const string ReportLevelNotificationAlarmName = "ReportLevelNotificationAlarm";
		/// <summary>
		/// Name of the report level notification threshold parameter
		/// </summary>
		public const string ReportLevelNotificationThresholdName = "ReportLevelNotificationThreshold";
		/// <summary>
		/// Name of the password protect BZ-5503 parameter
		/// </summary>
		public const string PasswordProtectBZ5503Name = "PasswordProtectBZ5503";
		/// <summary>
		/// Constant to indicate the maximum number of meta data
		/// </summary>
		public const int maxMDNumber = 10;
		/// <summary>
		/// Constant to indicate the maximum number of a metadata entry
		/// </summary>
		public const int maxMDEntries = 30;
		/// <summary>
		/// Name of the meta data
		/// </summary>
		public const string MetaDataName = "MetaData";
		/// <summary>
		/// Name of the meta data number
		/// </summary>
		public const string mdNumberName = "MetaDataNumber";
		/// <summary>
		/// Name of the meta data value
		/// </summary>
		public const string mdValueName = "MetaDataValue";
		/// <summary>
		/// Name of the meta data header
		/// </summary>
		public const string mdHeaderName = "MetaDataHeader";
		/// <summary>
		/// Name of the meta data type
		/// </summary>
		public const string mdTypeName = "MetaDataType";
		/// <summary>
		/// Name of the meta data entry number
		/// </summary>
		public const string mdEntryNoName = "MetaDataEntryNumber";
		/// <summary>
		/// Name of the meta data entry text
		/// </summary>
		public const string mdEntryTextName = "MetaDataEntryText";
		/// <summary>
		/// Name of the meta data current number
		/// </summary>
		public const string mdCurrentNoName = "MetaDataCurrentNumber";
		/// <summary>
		/// Name of the meta data current index
		/// </summary>
		public const string mdCurrentIndexName = "MetaDataCurrentIndex";
		/// <summary>
		/// Name of the meta data step 
		/// </summary>
		public const string mdStepName = "MetaDataStep";
		/// <summary>
		/// Name of the meta data low limit
		/// </summary>
		public const string mdLowLimitName = "MetaDataLowLimit";
		/// <summary>
		/// Name of the meta data high limit
		/// </summary>
		public const string mdHighLimitName = "MetaDataHighLimit";
		/// <summary>
		/// Name of the meta data check box (after wizard navigation)
		/// </summary>
		public const string mdCheckBoxName = "MetaDataCheckBox";
		/// <summary>
		/// Name of the parameter for registering page entry
		/// </summary>
		public const string PagesActiveName = "PagesActive";

		/// <summary>
		/// Constructor for SystemParameters group.
		/// </summary>
		public SystemParameterGroup(ILocalizationManager lm) : base(lm)
		{
			// GroupId and Version start at -1. A saved group whose version is below zero triggers
			// the ImageControl correction in SetupLoaded.
			GroupId = -1; // Undefined groupId
			Version = -1; // Undefined version
            // This one variable is reused for nearly every parameter below, so each block must
            // finish configuring p before the next CreateScalarParameter call replaces it.
            IParameter p = null;

            #region instument status
			// Query status is on
			p = ParameterFactory.CreateScalarParameter(QueryStatusIsOnName, ParameterDataType.Boolean);
			// The instrument status query is on by default.
			p.DefaultValue = true;
			Parameters.Add(p);
            #endregion instument status

            #region system params
			// LanguageList
			p = ParameterFactory.CreateScalarParameter(LanguageName, ParameterDataType.String, languageList);
			Parameters.Add(p);
			// The language list holds only "en-US", so this is the only value the domain offers.
			p.ValueString = "en-US";

            // UILanguageList
            p = ParameterFactory.CreateScalarParameter(UILanguageName, ParameterDataType.String, uiLanguageList);
            Parameters.Add(p);
            // The UI language domain holds a single empty entry here. It stays undefined until a
            // real value is set.
            lm.Localize(p, p.Name);
            p.Undefined = true;

            // DecimalPoint (Default may differ from undefined value)
			p = ParameterFactory.CreateScalarParameter(DecimalPointName, ParameterDataType.String, decimalPointList);
			// The default differs from the undefined state. The parameter starts undefined, and
			// the default "." is what a reset to defaults applies.
			p.DefaultValue = defaultDecimalPoint;
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;
            p.UndefinedValue = defaultDecimalPoint;

			// NoOFDecimals
			NumberUserObject userObject;
			// The number of decimals is limited to the range 1 to 2.
			p = ParameterFactory.CreateScalarParameter(NoOfDecimalsName, ParameterDataType.Int32, 1, 2);
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// DateSeparator (Default may differ from undefined value)
			p = ParameterFactory.CreateScalarParameter(DateSeparatorName, ParameterDataType.String, dateSeparatorList);
			// The default "-" is the first entry of dateSeparatorList, while the parameter itself
			// starts undefined.
			p.DefaultValue = defaultDateSeparator;
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// DateFormat
			p = ParameterFactory.CreateScalarParameter(DateFormatName, ParameterDataType.String, dateFormatList);
			// DateFormat has no default, so it stays undefined until a value is set.
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// DateTimeFormat (Default may differ from undefined value)
			p = ParameterFactory.CreateScalarParameter(DateTimeFormatName, ParameterDataType.String, dateTimeFormatList);
			// The default must be one of the entries in dateTimeFormatList. "dd/MM/yyyy HH:mm:ss"
			// is the second entry.
			p.DefaultValue = defaultDateTimeFormat;
			// The DateTimeValueFormat lets the string value be read through a date/time format as
			// well as the plain string domain.
			p.ValueDomain.ValueFormats.Add(new DateTimeValueFormat(ParameterDataType.String));
			// "CT" is the output format code handed to the parameter framework as it stands.
			p.FormatOutput = "CT";
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// TimeFormat (Default may differ from undefined value)
			p = ParameterFactory.CreateScalarParameter(TimeFormatName, ParameterDataType.String, timeFormatList);
			// The time formats come in two families, 24-hour "HH" and 12-hour "hh ... tt". The
			// short list mirrors the long list in the same order.
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// TimeFormatShort (Default may differ from undefined value)
			p = ParameterFactory.CreateScalarParameter(TimeFormatShortName, ParameterDataType.String, timeFormatShortList);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// LocalDateTime
			p = ParameterFactory.CreateScalarParameter(LocalDateTimeName, ParameterDataType.DateTime);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// SystemDateTime
			p = ParameterFactory.CreateScalarParameter(SystemDateTimeName, ParameterDataType.DateTime);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

            // TimeZone
            p = ParameterFactory.CreateScalarParameter(TimeZoneName, ParameterDataType.Int32, new object[] { 0 });
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

            // UseDaylightSaving
            p = ParameterFactory.CreateScalarParameter(UseDaylightSavingName, ParameterDataType.Boolean, new object[] { true, false });
            // UseDaylightSaving lists true before false and starts at true, unlike the shared
            // booleanList, which lists false first.
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.ValueBoolean = true;

			// Model Mode
			p = ParameterFactory.CreateScalarParameter(ModelModeName, ParameterDataType.Enum,
			  ModelMode.Instrument, ModelMode.NoMeasurement, ModelMode.Pulse);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
			p.SetValue(ModelMode.Instrument);

			// Version
			p = ParameterFactory.CreateScalarParameter(ModelVersionName, ParameterDataType.String);
			// The model version has no domain and no initial value. It is filled in at run time.
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// Multi user
			p = ParameterFactory.CreateScalarParameter(MultiUserName, ParameterDataType.Boolean, booleanList);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;

			// WarningLevelList
			p = ParameterFactory.CreateScalarParameter(WarningLevelName, ParameterDataType.Int32);
			Parameters.Add(p);
            lm.Localize(p, p.Name);
			// The warning level starts at 31. The domain is unrestricted Int32.
			p.ValueInt32 = 31;
            #endregion system params
            #region Battery params
            // BatteryStatus
			p = ParameterFactory.CreateScalarParameter(BatteryStatusName, ParameterDataType.Enum,
			  BatteryMonitor.BatteryStatus.Charging, BatteryMonitor.BatteryStatus.Critical, BatteryMonitor.BatteryStatus.Full,
			  BatteryMonitor.BatteryStatus.High, BatteryMonitor.BatteryStatus.Low, BatteryMonitor.BatteryStatus.Unknown);
			// BatteryStatus has no initial value. It is expected to be set from the battery
			// monitor states listed here.
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// MaxCharge
			p = ParameterFactory.CreateScalarParameter(BatteryMaxChargeName, ParameterDataType.Int32);
			Parameters.Add(p);
			// The maximum charge is shown in mAh.
			p.UnitOutput = ModelUnits.UnitmAh;
			lm.Localize(p, p.Name);

			// Chargepercent
			p = ParameterFactory.CreateScalarParameter(BatteryChargePercentName, ParameterDataType.Int32);
			Parameters.Add(p);
			// The charge is shown as a percentage.
			p.UnitOutput = ModelUnits.UnitPercent;
            lm.Localize(p, p.Name);

			// Lifetime
			p = ParameterFactory.CreateScalarParameter(BatteryLifeTimeName, ParameterDataType.String);
			// The battery life time is held as a string, not as a number.
			Parameters.Add(p);
			lm.Localize(p, p.Name);

            // Battery Calibration Status
            p = ParameterFactory.CreateScalarParameter(BatteryCalibratingName, ParameterDataType.Boolean);
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // InstrumentConnected
            p = ParameterFactory.CreateScalarParameter(InstrumentConnectedName, ParameterDataType.Boolean, booleanList);
            Parameters.Add(p);
            lm.Localize(p, p.Name);
           

			// ExternalPowerList
			p = ParameterFactory.CreateScalarParameter(ExternalPowerName, ParameterDataType.Enum,
			  new object[] { ExternalPowerType.ChargeOnly, ExternalPowerType.TurnOnAndCharge });
			Parameters.Add(p);
			lm.Localize(p, p.Name);


            // TurnOffAfterList
            p = ParameterFactory.CreateScalarParameter(TurnOffAfterName, ParameterDataType.String, turnOffTimes);
            // The turn-off times are strings, not numbers. Any consumer must parse them. "0" is
            // the first entry.
            Parameters.Add(p);
            p.Undefined = true;
            lm.Localize(p, p.Name);
            #endregion battery params

            #region job /project params
            // TemplateList
            p = ParameterFactory.CreateScalarParameter(TemplateName, ParameterDataType.String, templateList);
            // The template domain holds a single empty entry until real templates are supplied.
            // The parameter stays undefined.
            Parameters.Add(p);
            p.Undefined = true;

			// DeviceNameList
			p = ParameterFactory.CreateScalarParameter(DeviceName, ParameterDataType.String);
			// Device, Job, Project and ProjectName have no domain and start undefined. They are
			// not localized.
			Parameters.Add(p);
			p.Undefined = true;

			// JobList
			p = ParameterFactory.CreateScalarParameter(JobName, ParameterDataType.String);
			Parameters.Add(p);
			p.Undefined = true;

			// ProjectIDList
			p = ParameterFactory.CreateScalarParameter(ProjectName, ParameterDataType.String);
			Parameters.Add(p);
			p.Undefined = true;

			// ProjectNameList
			p = ParameterFactory.CreateScalarParameter(ProjectNameName, ParameterDataType.String);
			Parameters.Add(p);
			p.Undefined = true;

            // Project prefix selector
            p = ParameterFactory.CreateScalarParameter(ProjectPrefixSelectorName, ParameterDataType.Enum, new object[] { ProjectPrefixSelectorType.UserDefined,
              ProjectPrefixSelectorType.FromDate });
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            // The project prefix starts as user defined. FromDate is the other option, backed by
            // ProjectPrefixFromDate.
            p.SetValue(ProjectPrefixSelectorType.UserDefined);

            // Project prefix used on single project
            p = ParameterFactory.CreateScalarParameter(ProjectPrefixName, ParameterDataType.String);
            // AlwaysUpdate is set so that writing the same prefix again still counts as an update.
            p.AlwaysUpdate = true;
            p.Undefined = true;
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // Project prefix from date shadow parameter
            p = ParameterFactory.CreateScalarParameter(ProjectPrefixFromDateName, ParameterDataType.String);
            // AlwaysUpdate is set so that the date-based prefix still counts as an update when the
            // same text is written again.
            p.AlwaysUpdate = true;
            Parameters.Add(p);
            // The prefix is computed once, when the group is built. It is six digits, year, month
            // and day, followed by a trailing space. InvariantCulture keeps the digits independent
            // of the regional settings.
            p.SetValue(DateTime.Now.ToString("yyMMdd ", CultureInfo.InvariantCulture));
            lm.Localize(p, p.Name);


            // ProjectDirty Indicating if the project info has been changed
            p = ParameterFactory.CreateScalarParameter(ProjectDirtyName, ParameterDataType.Boolean, booleanList);
            // The dirty flags use booleanList, so their domain order is false, then true.
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // TemplateDirtyList to indicate if the template has been changed
            p = ParameterFactory.CreateScalarParameter(TemplateDirtyName, ParameterDataType.Boolean, booleanList);
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // The calibration state domain lists every state the calibration flow can report. A
            // state missing from this list cannot be set as a valid option.
            p = ParameterFactory.CreateScalarParameter(CalibrationStateName, ParameterDataType.Enum,
          CalibrationState.Stopped,
          CalibrationState.InternalCalibration,
          CalibrationState.LevelDetect,
          CalibrationState.LevelStable,
          CalibrationState.MeasurementDone,
          CalibrationState.Failed,
          CalibrationState.FailedFieldCheckLevel,
          CalibrationState.FailedFieldCheckDirection,
          CalibrationState.Success,
          CalibrationState.SuccessFieldCheck,
          CalibrationState.UserReject,
          CalibrationState.LevelStableOutOfRange,
          CalibrationState.CICMeasuringBackground,
          CalibrationState.CICMeasuringCIC,
          CalibrationState.CICDone,
          CalibrationState.CICSuccess,
          CalibrationState.CICFailed,
          CalibrationState.CICAutoSuccess,
          CalibrationState.InternalPhaseCalibration,
          CalibrationState.Calib4231,
          CalibrationState.Calib3541,
          CalibrationState.Calib4297,
          CalibrationState.CalibCustom,
          CalibrationState.CalibFieldCheck,
          CalibrationState.LevelDetect4231Ch2,
          CalibrationState.LevelDetect4231Ch1Ch2,
          CalibrationState.LevelDetect3541Ch1Ch2,
          CalibrationState.LevelDetect4297Ch1Ch2,
          CalibrationState.LevelDetectCustomCh1,
          CalibrationState.LevelDetectCustomCh2,
          CalibrationState.LevelStable4231Ch2,
          CalibrationState.LevelStable4231Ch1Ch2,
          CalibrationState.LevelStable3541Ch1Ch2,
          CalibrationState.LevelStable4297Ch1Ch2,
          CalibrationState.LevelStableCustomCh1,
          CalibrationState.LevelStableCustomCh2,
          CalibrationState.FirstMeasDone4231,
          CalibrationState.FirstMeasDoneCustom,
          CalibrationState.CalibPhase4231,
          CalibrationState.CalibPhase3541,
          CalibrationState.CalibPhase4297,
          CalibrationState.CalibPhaseCustom,
          CalibrationState.AcousticPhaseCorrMeas3541,
          CalibrationState.PhaseCorrDone3541,
          CalibrationState.PResISpectrumMeas3541,
          CalibrationState.PResIDone3541,
          CalibrationState.AcousticPhaseCorrMeas4297,
          CalibrationState.PhaseCorrDone4297,
          CalibrationState.PResISpectrumMeas4297,
          CalibrationState.PResIDone4297,
          CalibrationState.PhaseMeasurementDone,
          CalibrationState.SuccessPhaseVerify,
          CalibrationState.SuccessPhaseCalib,
          CalibrationState.UserRejectPhase,
          CalibrationState.FirstPassFieldCheck,
          CalibrationState.FirstPassDoneFieldCheck,
          CalibrationState.SecondPassFieldCheck,
          CalibrationState.MeasurementDoneFieldCheck,
          CalibrationState.CalibDetails
          );
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // Calibration mode
            p = ParameterFactory.CreateScalarParameter(CalibrationModeName, ParameterDataType.Boolean, new object[] { false, true });
            // The calibration mode is a plain boolean. It is not localized.
            Parameters.Add(p);


            // Last calibration sensitivity
            p = ParameterFactory.CreateScalarParameter(LastCalibrationSensitivityName + Model.ChannelName(TChannels.Ch1),
              ParameterDataType.Single);
            // Two sensitivity parameters exist, one per channel. Each name is the base name plus
            // the channel name from Model.ChannelName. Both are unlocalized Single values with no
            // range.
            Parameters.Add(p);
            p = ParameterFactory.CreateScalarParameter(LastCalibrationSensitivityName + Model.ChannelName(TChannels.Ch2),
              ParameterDataType.Single);
            Parameters.Add(p);

            // Headphone output list
            p = ParameterFactory.CreateScalarParameter(HeadphoneOutputName, ParameterDataType.Enum,
              HeadphoneOutputType.AnnotationsOnly,
              HeadphoneOutputType.InputAWeighted,
              HeadphoneOutputType.InputCWeighted,
              HeadphoneOutputType.InputZWeighted,
              HeadphoneOutputType.Input);
            // The headphone source options are listed in the order of HeadphoneOutputType, without
            // the later InputBWeighted.
            lm.Localize(p, p.Name);
            Parameters.Add(p);


            // Headphone Gain input
            p = ParameterFactory.CreateScalarParameter(HeadphoneGainInputName, ParameterDataType.Single, -60f, 60f);
            // The gain range is -60 to 60 dB. Precision 0.1 with step 1 means the user steps in 1
            // dB but values are shown to one decimal.
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            userObject = new NumberUserObject();
            userObject.Precision = 0.1f;
            userObject.Step = 1;
            p.UserObject = userObject;
            Parameters.Add(p);

            // Headphone Gain compressed
            p = ParameterFactory.CreateScalarParameter(HeadphoneCompressedGainName, ParameterDataType.Single, -60f, 0f);
            // The compressed gain is limited to -60 to 0 dB, so it can only attenuate.
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            userObject = new NumberUserObject();
            userObject.Precision = 0.1f;
            userObject.Step = 1;
            p.UserObject = userObject;
            Parameters.Add(p);

            // Headphone Gain uncompressed
            p = ParameterFactory.CreateScalarParameter(HeadphoneUncompressedGainName, ParameterDataType.Single, -60f, 60f);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            userObject = new NumberUserObject();
            userObject.Precision = 0.1f;
            userObject.Step = 1;
            p.UserObject = userObject;
            Parameters.Add(p);

            // Headphone Gain annotation
            p = ParameterFactory.CreateScalarParameter(HeadphoneGainAnnotationName, ParameterDataType.Single, ParameterSteppedList.Linear,
              -60f, 60f, 1.5f);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            userObject = new NumberUserObject();
            userObject.Precision = 1.5f;
            userObject.Step = 1.5f;
            p.UserObject = userObject;
            Parameters.Add(p);

            // Automatic gain control status
            p = ParameterFactory.CreateScalarParameter(HeadphoneAutomaticGainControlName, ParameterDataType.Enum,
              new object[] { AutomaticGainControlType.Off, AutomaticGainControlType.On });
            // AGC lists Off before On.
            lm.Localize(p, p.Name);
            Parameters.Add(p);


            #endregion job /project params

            #region hardware params
            // Loopback, GeneratorAmplitude and GeneratorFrequency use literal names with no
            // constants. They are not localized, and the generator values are unrestricted Single.
            p = ParameterFactory.CreateScalarParameter("Loopback", ParameterDataType.Boolean, booleanList);
            Parameters.Add(p);
            p = ParameterFactory.CreateScalarParameter("GeneratorAmplitude", ParameterDataType.Single);
            Parameters.Add(p);
            p = ParameterFactory.CreateScalarParameter("GeneratorFrequency", ParameterDataType.Single);
            Parameters.Add(p);

            #region Modem params
            // ModemEnableList
            p = ParameterFactory.CreateScalarParameter(ModemEnableName, ParameterDataType.Boolean, new object[] { false, true });
            // ModemEnable uses its own false/true array. It is not localized.
            Parameters.Add(p);


            // Modem init string
            p = ParameterFactory.CreateScalarParameter(ModemInitName, ParameterDataType.String);
            Parameters.Add(p);
            lm.Localize(p, p.Name);


            // Modem feedback string
            p = ParameterFactory.CreateScalarParameter(ModemFeedbackName, ParameterDataType.String);
            // The modem feedback is inactive from the start. It is read-only status text, not a
            // setting.
            p.Active = false;
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // ModemModeList
            p = ParameterFactory.CreateScalarParameter(ModemModeName, ParameterDataType.Enum, new object[] { ModemModeType.Disabled,
              ModemModeType.EnabledForGPRS_3GDialup });
            // The modem mode lists Disabled first, then GPRS/3G dial-up.
            Parameters.Add(p);
            lm.Localize(p, p.Name);


            // APN
            p = ParameterFactory.CreateScalarParameter(DialupAPNName, ParameterDataType.String, "");
            // The dial-up APN, username, password and domain all start as empty strings.
            Parameters.Add(p);
            lm.Localize(p, p.Name);


            // DialupUsernameList
            p = ParameterFactory.CreateScalarParameter(DialupUsernameName, ParameterDataType.String, "");
            Parameters.Add(p);
            lm.Localize(p, p.Name); 
            

            // DialupPasswordList
            p = ParameterFactory.CreateScalarParameter(DialupPasswordName, ParameterDataType.String, "");
            Parameters.Add(p);
            lm.Localize(p, p.Name); 
            

			// Dialup Domain List
            p = ParameterFactory.CreateScalarParameter(DialupDomainName, ParameterDataType.String, "");
            Parameters.Add(p);
            lm.Localize(p, p.Name); 
            #endregion

            #region WLAN params
            // LAN Adapter List
            p = ParameterFactory.CreateScalarParameter(LANAdapterName, ParameterDataType.String, networkAdapterList);
            // The adapter domain holds one empty entry until the real adapters are listed. It
            // starts undefined.
            p.Undefined = true;
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // LAN connection type
            p = ParameterFactory.CreateScalarParameter(LANConnectionName, ParameterDataType.Enum, new object[] { LANConnectionType.DHCP,
              LANConnectionType.StaticIP });
            p.Undefined = true;
            // While undefined, the connection type reports DHCP.
            p.UndefinedValue = LANConnectionType.DHCP;
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // LAN IP Address List
            p = ParameterFactory.CreateScalarParameter(LANIPAddressName, ParameterDataType.String, dummyIPValue);
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// Subnet List
			p = ParameterFactory.CreateScalarParameter(LANSubnetMaskName, ParameterDataType.String, dummyIPValue);
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// Default Gateway List
			p = ParameterFactory.CreateScalarParameter(LANDefaultGatewayName, ParameterDataType.String, dummyIPValue);
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// DNS type
            p = ParameterFactory.CreateScalarParameter(LANDnsTypeName, ParameterDataType.Enum, new object[] { LANDnsType.Automatically,
				LANDnsType.Manually });
			// The DNS type starts inactive and undefined. Until it is set, it reports
			// Automatically.
			p.Active = false;
			p.Undefined = true;
			p.UndefinedValue = LANDnsType.Automatically;
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// Preferred Dns List
			p = ParameterFactory.CreateScalarParameter(LANPreferredDNSServerName, ParameterDataType.String, dummyIPValue);
			Parameters.Add(p);
            lm.Localize(p, p.Name);

            // Alternate Dns List
            p = ParameterFactory.CreateScalarParameter(LANAlternateDNSServerName, ParameterDataType.String, dummyIPValue);
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// LAN MAC Address
			p = ParameterFactory.CreateScalarParameter(LANMACAddressName, ParameterDataType.String, dummyMACValue);
			// The MAC address is inactive and starts at the all-zero placeholder. It is display
			// only.
			p.Active = false;
			Parameters.Add(p);
			lm.Localize(p, p.Name);
            


            // LANAccessPointList
			p = ParameterFactory.CreateScalarParameter(LANAccessPointName, ParameterDataType.String, "");
			// AlwaysUpdate lets the same access point name be selected again and still register as
			// an update.
			p.AlwaysUpdate = true;
			Parameters.Add(p);
            lm.Localize(p, p.Name);

            // LocalNearbyAccessPoints
            p = ParameterFactory.CreateScalarParameter(LANNearbyAccessPointsName, ParameterDataType.String, nearbyAccessPointList);
			p.Undefined = true;
			// Validation is off, so values outside the single empty placeholder entry can be set
			// while the nearby list changes at run time.
			p.Validating = false;
			Parameters.Add(p);
			lm.Localize(p, p.Name);

			// ShadowLANNearbyAccessPoints
			p = ParameterFactory.CreateScalarParameter(ShadowLANNearbyAccessPointsName, ParameterDataType.String, shadowNearbyAccessPointList);
			// The shadow lists are not localized. Each one pairs with the visible list of the same
			// base name.
			p.Undefined = true;
			Parameters.Add(p);

			// LANPreferredAccessPoints
			p = ParameterFactory.CreateScalarParameter(LANPreferredAccessPointsName, ParameterDataType.String, preferredAccessPointList);
			p.Undefined = true;
			Parameters.Add(p);
            lm.Localize(p, p.Name);

			// ShadowLANPreferredAccessPoints
			p = ParameterFactory.CreateScalarParameter(ShadowLANPreferredAccessPointsName, ParameterDataType.String, shadowPreferredAccessPointList);
			p.Undefined = true;
			Parameters.Add(p);

			// LANSecurityType
            p = ParameterFactory.CreateScalarParameter(LANSecurityTypeName, ParameterDataType.Enum, WLANSecurityType.Open, WLANSecurityType.Shared,
				WLANSecurityType.WPAPSK, WLANSecurityType.WPA2PSK);
			// The security type is undefined until set and reports Open meanwhile. AlwaysUpdate
			// makes a repeated selection register as an update.
			p.Undefined = true;
			p.UndefinedValue = WLANSecurityType.Open;
			p.AlwaysUpdate = true;
			Parameters.Add(p);
			lm.Localize(p, p.Name);

			// LANEncryptionTypeList
            p = ParameterFactory.CreateScalarParameter(LANEncryptionTypeName, ParameterDataType.Enum, WLANEncryptionType.WEPDisabled,
              WLANEncryptionType.WEPEnabled, WLANEncryptionType.TKIPEnabled, WLANEncryptionType.AESEnabled);
			// The encryption type reports WEPDisabled while undefined.
			p.Undefined = true;
			p.UndefinedValue = WLANEncryptionType.WEPDisabled;
			p.AlwaysUpdate = true;
			Parameters.Add(p);
			lm.Localize(p, p.Name);

			// LANEncryptionKeyList
			p = ParameterFactory.CreateScalarParameter(LANEncryptionKeyName, ParameterDataType.String);
			p.Undefined = true;
			// "***" is shown while the key is undefined, so the stored key text is not displayed
			// as the undefined value.
			p.UndefinedValue = "***";
			p.AlwaysUpdate = true;
			Parameters.Add(p);
			lm.Localize(p, p.Name);


            // LAN Connection status
            p = ParameterFactory.CreateScalarParameter(LANConnectionStatusName, ParameterDataType.String);
			// The connection status is inactive status text. It shows an empty string while
			// undefined.
			p.Active = false;
			p.Undefined = true;
			p.UndefinedValue = "";
			Parameters.Add(p);
			lm.Localize(p, p.Name);
			#endregion
            #endregion hardware params

            #region calculation params

            // ImageControl
			p = ParameterFactory.CreateScalarParameter(ImageControlName, ParameterDataType.Enum,
			  new object[] { ImageControlMode.ViewFinder, ImageControlMode.ManualEvent });
			Parameters.Add(p);
			// Order matters here. The parameter starts at ViewFinder, but DefaultValue is
			// ManualEvent. SetupLoaded copies DefaultValue in for older saved groups.
			p.AlwaysUpdate = true;
			p.Undefined = true;
			lm.Localize(p, p.Name);
			p.DefaultValue = ImageControlMode.ManualEvent;
			p.SetValue(ImageControlMode.ViewFinder);


			// ChannelUsed
			p = ParameterFactory.CreateScalarParameter(TransducerChannelUsedName, ParameterDataType.Enum,
			  new object[] { ChannelUsed.Channel1, ChannelUsed.Channel2 });
			Parameters.Add(p);
			lm.Localize(p, p.Name);
			// Channel 1 is both the default and the initial value.
			p.DefaultValue = ChannelUsed.Channel1;
			p.SetValue(ChannelUsed.Channel1);

            // CurrentMeasViewList
            p = ParameterFactory.CreateScalarParameter(CurrentMeasViewName, ParameterDataType.Int32, 0);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // LocationID
            p = ParameterFactory.CreateScalarParameter(LocationIDName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion calculation params

            #region email params

            // SMTPPort
			p = ParameterFactory.CreateScalarParameter(SMTPPortName, ParameterDataType.Int32, 0, 65535);
			// The SMTP port range is 0 to 65535, the full TCP port range, with default 25.
			// Localization of the value domain is off, so the port number is not shown with
			// regional digit grouping.
			p.DefaultValue = 25;
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// SMTPHost
			p = ParameterFactory.CreateScalarParameter(SMTPHostName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// EMail address
			p = ParameterFactory.CreateScalarParameter(EMailFromName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// E-Mail to
			p = ParameterFactory.CreateScalarParameter(EMailToName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// E-Mail username
			p = ParameterFactory.CreateScalarParameter(EMailUserNameName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// E-Mail password
			p = ParameterFactory.CreateScalarParameter(EMailPasswordName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// SSL/TLS protocol
			p = ParameterFactory.CreateScalarParameter(SSLTLSName, ParameterDataType.Boolean, booleanList);
            // SSL/TLS is a plain boolean toggle.
            lm.Localize(p, p.Name);
			Parameters.Add(p);
            #endregion email params

            #region webserver params
			// Web server enabled
			p = ParameterFactory.CreateScalarParameter(WebServerEnabledName, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
			Parameters.Add(p);

            // Password Protection for PDA
            p = ParameterFactory.CreateScalarParameter(PasswordProtectBZ5503Name, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
            // PDA password protection is off by default.
            p.DefaultValue = false;
            Parameters.Add(p);

			// Web server username
			p = ParameterFactory.CreateScalarParameter(WebServerUserNameName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Web server password
			p = ParameterFactory.CreateScalarParameter(WebServerPasswordName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Web server guest protection
			p = ParameterFactory.CreateScalarParameter(WebServerGuestProtectionEnabledName, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Web server guest username
			p = ParameterFactory.CreateScalarParameter(WebServerGuestUserNameName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Web server guest password
			p = ParameterFactory.CreateScalarParameter(WebServerGuestPasswordName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);
            #endregion webserver params

            #region SMS params
            // SMSAccountActive
			p = ParameterFactory.CreateScalarParameter(SMSAccountActiveName, ParameterDataType.Boolean, booleanList);
			// Both SMS accounts and the DynDNS account default to inactive.
			p.DefaultValue = false;
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// SMSPhoneNumber
			p = ParameterFactory.CreateScalarParameter(SMSPhoneNumberName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// SMSUserName
			p = ParameterFactory.CreateScalarParameter(SMSUserNameName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

            // SMS1AccountActive
            p = ParameterFactory.CreateScalarParameter(SMS1AccountActiveName, ParameterDataType.Boolean, booleanList);
            p.DefaultValue = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // SMS1PhoneNumber
            p = ParameterFactory.CreateScalarParameter(SMS1PhoneNumberName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // SMS1UserName
            p = ParameterFactory.CreateScalarParameter(SMS1UserNameName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion SMS params

            #region DynDNS params
			// DynDNS account active
			p = ParameterFactory.CreateScalarParameter(DynDNSAccountActiveName, ParameterDataType.Boolean, booleanList);
			p.DefaultValue = false;
			lm.Localize(p, p.Name);
			Parameters.Add(p);

			// DynDNS host name
			p = ParameterFactory.CreateScalarParameter(DynDNSHostNameName, ParameterDataType.String, "");
			lm.Localize(p, p.Name);
			Parameters.Add(p);

			// DynDNSUserName
			p = ParameterFactory.CreateScalarParameter(DynDNSUserNameName, ParameterDataType.String, "");
			lm.Localize(p, p.Name);
			Parameters.Add(p);

			// DynDNSPassword
			p = ParameterFactory.CreateScalarParameter(DynDNSPasswordName, ParameterDataType.String, "");
			lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion DynDNS params

            #region notification params
            // Notification
			p = ParameterFactory.CreateScalarParameter(NotificationName, ParameterDataType.Enum, Notifications.None, Notifications.EMail, Notifications.SMS);
			// Notification defaults to None. EMail and SMS are the alternatives.
			p.DefaultValue = Notifications.None;
            lm.Localize(p, p.Name);
			Parameters.Add(p);
            #endregion notification params

            #region datastore params

			// Available space
			p = ParameterFactory.CreateScalarParameter(AvailableSpaceName, ParameterDataType.Int64);
            // Set through ValueInt64 from the device and read back as a long.
            lm.Localize(p, p.Name);
			Parameters.Add(p);

            #endregion datastore params

            #region upload & alarms params

            // DailyNotificationAlarm
            p = ParameterFactory.CreateScalarParameter(DailyNotificationAlarmName, ParameterDataType.Boolean, booleanList);
            p.DefaultValue = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // DailyNotificationAlarmTime
            p = ParameterFactory.CreateScalarParameter(DailyNotificationAlarmTimeName, ParameterDataType.TimeSpan, new TimeSpan(0), 
                new TimeSpan(23, 59, 59));
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // ReportLevelNotificationAlarm
            p = ParameterFactory.CreateScalarParameter(ReportLevelNotificationAlarmName, ParameterDataType.Boolean, booleanList);
            p.DefaultValue = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // ReportLevelNotificationThreshold
            p = ParameterFactory.CreateScalarParameter(ReportLevelNotificationThresholdName, ParameterDataType.Single,
              -100f, 200f);
            // The report level threshold ranges from -100 to 200 dB.
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            #endregion upload & alarms params

            #region model version check params

            // Upgrade progress
            p = ParameterFactory.CreateScalarParameter(UpgradeProgressName, ParameterDataType.Int16);
            // The upgrade progress is an Int16 shown in percent. It starts undefined.
            p.Unit = ModelUnits.UnitPercent;
            p.UnitOutput = ModelUnits.UnitPercent;
            p.Undefined = true;
            p.UserObject = new UserObject();
            lm.Localize(p, p.Name);
            Parameters.Add(p);


			// Upgrade message
			p = ParameterFactory.CreateScalarParameter(UpgradeMessageName, ParameterDataType.String);
			p.Undefined = true;
			p.UserObject = new UserObject();
			lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Upgrade server name
			p = ParameterFactory.CreateScalarParameter(UpgradeServerName, ParameterDataType.String);
			// The upgrade server starts as an empty string rather than undefined.
			p.Value = "";
			p.UserObject = new UserObject();
			lm.Localize(p, p.Name);
            Parameters.Add(p);

            #endregion model version check params

            #region level trigger event params
            // Trigger voltage status parameter
            p = ParameterFactory.CreateScalarParameter(TriggerInputVoltageStatusName, ParameterDataType.Single, -20f, 20f);
            // The trigger voltage ranges from -20 to 20 V. It starts at 0, and 0 is also reported
            // while undefined.
            p.ValueSingle = 0f;
            p.UndefinedValue = 0;
            p.UserObject = new UserObject();
            p.Unit = ModelUnits.UnitV;
            p.UnitOutput = ModelUnits.UnitV;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Internal battery alarm limit parameter
            p = ParameterFactory.CreateScalarParameter(InternalBatteryAlarmLimitName, ParameterDataType.Enum,
              BatteryMonitor.BatteryStatus.High, BatteryMonitor.BatteryStatus.Low, BatteryMonitor.BatteryStatus.Critical);
            Parameters.Add(p);
            // The battery alarm limit offers only High, Low and Critical, and starts at Critical.
            p.Value = BatteryMonitor.BatteryStatus.Critical;
            lm.Localize(p, p.Name);

            // Trigger voltage alarm limit parameter
            p = ParameterFactory.CreateScalarParameter(TriggerInputVoltageAlarmLimitName, ParameterDataType.Single, 0f, 20f);
            // The trigger alarm limit ranges from 0 to 20 V, so it is never negative, unlike the
            // status it is compared with.
            p.ValueSingle = 0f;
            p.UserObject = new UserObject();
            p.UnitOutput = ModelUnits.UnitV; 
            p.Unit = ModelUnits.UnitV; 
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // FreeDiskspaceAlarmLimit
            p = ParameterFactory.CreateScalarParameter(FreeDiskspaceAlarmLimitName, ParameterDataType.Int16, (short)0, (short)100);
            // The free disk space limit is 0 to 100 percent as Int16. The literals are cast to
            // short to match the data type.
            p.Value = (short)0;
            p.Unit = ModelUnits.UnitPercent;
            p.UnitOutput = ModelUnits.UnitPercent;
            p.UserObject = new UserObject();
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Upgrade state parameter
            p = ParameterFactory.CreateScalarParameter(UpgradeStateName, ParameterDataType.Boolean);
            // The upgrade state reports false while undefined.
            p.UndefinedValue = false;
            p.UserObject = new UserObject();
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            #region WAN Support Parameter
            // The WAN IP starts as an empty string.
            p = ParameterFactory.CreateScalarParameter(WANIPName, ParameterDataType.String);
            p.Value = "";
            p.UserObject = new UserObject();
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion

            // Level Trigger events alarm
            p = ParameterFactory.CreateScalarParameter(LevelTriggerEventsAlarmName, ParameterDataType.Boolean, booleanList);
            p.UserObject = new UserObject();
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Level trigger events status
            p = ParameterFactory.CreateScalarParameter(LevelTriggerEventsStatusName, ParameterDataType.Boolean, booleanList);
            p.UserObject = new UserObject();
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion

            #region air absorption
            // AmbientTemperature
            p = ParameterFactory.CreateScalarParameter(AmbientTemperatureName, ParameterDataType.Double, 253.15, 343.15);
            // The temperature is stored in kelvin and shown in Celsius. The range 253.15 to 343.15
            // K is -20 to 70 °C, and the default 293.15 K is 20 °C.
            p.Unit = ModelUnits.UnitKelvin;
            p.UnitOutput = ModelUnits.UnitCelsius;
            p.DefaultValue = 293.15;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // AmbientPressure
            p = ParameterFactory.CreateScalarParameter(AmbientPressureName, ParameterDataType.Int32, 30000, 300000);
            // The pressure is stored in Pa and shown in hPa. The range 30000 to 300000 Pa is 300
            // to 3000 hPa, and the default 101300 Pa is 1013 hPa.
            p.UnitOutput = ModelUnits.UnithPa;
            p.Unit = ModelUnits.UnitPa;
            p.DefaultValue = 101300;
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            #endregion

            #region meta data parameters

            // mdLow is the lowest entry number, index, step and low limit used by the metadata
            // parameters below.
            int mdLow = 1;

            // MetaDataNumber
            p = ParameterFactory.CreateScalarParameter(mdNumberName, ParameterDataType.Int32, 0, maxMDNumber);
			p.DefaultValue = 0;
            lm.Localize(p, p.Name);
			Parameters.Add(p);

            // MetaDataValue
			p = ParameterFactory.CreateScalarParameter(mdValueName, ParameterDataType.Enum,
			  new object[] { MetaDataValue.Enabled, MetaDataValue.Disabled });
			// Metadata is disabled by default.
			p.DefaultValue = MetaDataValue.Disabled;
            lm.Localize(p, p.Name);
			Parameters.Add(p);

			// Header
			p = ParameterFactory.CreateScalarParameter(mdHeaderName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
			Parameters.Add(p);

            // MetaDataType
            p = ParameterFactory.CreateScalarParameter(mdTypeName, ParameterDataType.Enum,
              MetaDataType.Undefined, MetaDataType.Text, MetaDataType.PickList, MetaDataType.Number, MetaDataType.Index);
            // The type starts as Undefined until the user picks Text, PickList, Number or Index.
            p.DefaultValue = MetaDataType.Undefined;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataEntryNumber
            p = ParameterFactory.CreateScalarParameter(mdEntryNoName, ParameterDataType.Int32, mdLow, maxMDEntries);
            // Entry numbers run from 1 to maxMDEntries (30).
            p.DefaultValue = mdLow;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataEntryText
            p = ParameterFactory.CreateScalarParameter(mdEntryTextName, ParameterDataType.String, "");
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataCurrentNumber
            p = ParameterFactory.CreateScalarParameter(mdCurrentNoName, ParameterDataType.Double, (double)0);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataCurrentIndex
            p = ParameterFactory.CreateScalarParameter(mdCurrentIndexName, ParameterDataType.Int32, mdLow);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataStep
            p = ParameterFactory.CreateScalarParameter(mdStepName, ParameterDataType.Int32, mdLow);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataLowLimit
            p = ParameterFactory.CreateScalarParameter(mdLowLimitName, ParameterDataType.Int32, mdLow);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // MetaDataHighLimit
            p = ParameterFactory.CreateScalarParameter(mdHighLimitName, ParameterDataType.Int32, mdLow + 19);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // The check box is defined but not localized. It defaults to true.
            p = ParameterFactory.CreateScalarParameter(mdCheckBoxName, ParameterDataType.Boolean);
            p.DefaultValue = true;
            Parameters.Add(p);

			#endregion meta data parameters

			#region transducer parameters

            // Transducer channel parameter
			IParameter transdChangedPar = ParameterFactory.CreateScalarParameter("TransducerChanged",
			  ParameterDataType.Enum, new object[] { ChannelUsed.Channel1, ChannelUsed.Channel2 });
			// TranducerChanged uses a literal name. AlwaysUpdate lets a repeated change on the
			// same channel still register as an update.
			lm.Localize(transdChangedPar, transdChangedPar.Name);
            transdChangedPar.AlwaysUpdate = true;
			Parameters.Add(transdChangedPar);

			#endregion transducer parameters

			// PagesActive
			IParameter pagesActivePar = ParameterFactory.CreateScalarParameter(PagesActiveName, ParameterDataType.Int32, false);
			// The default, undefined and initial values are all 0, so PagesActive reads 0 whether
			// or not it has been set.
			pagesActivePar.DefaultValue = 0;
			pagesActivePar.UndefinedValue = 0;
			pagesActivePar.ValueInt32 = 0;
			Parameters.Add(pagesActivePar);

            #region Cpr parameters

            // Velocity Unit
            p = ParameterFactory.CreateScalarParameter(VelocityUnitName, ParameterDataType.Enum,
              new object[] { PhysicalUnit.SI,
              PhysicalUnit.USUK });
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            // Each unit system starts undefined and reports SI until a choice is made.
            p.Undefined = true;
            p.UndefinedValue = PhysicalUnit.SI;

            // Temperature Unit
            p = ParameterFactory.CreateScalarParameter(TemperatureUnitName, ParameterDataType.Enum,
              new object[] { PhysicalUnit.SI,
              PhysicalUnit.USUK });
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;
            p.UndefinedValue = PhysicalUnit.SI;

            // Length Unit
            p = ParameterFactory.CreateScalarParameter(LengthUnitName, ParameterDataType.Enum,
              new object[] { PhysicalUnit.SI,
              PhysicalUnit.USUK });
            Parameters.Add(p);
            lm.Localize(p, p.Name);
            p.Undefined = true;
            p.UndefinedValue = PhysicalUnit.SI;
            #endregion

            #region Web connection parameters
            // Server address
            p = ParameterFactory.CreateScalarParameter(ServerNameName, ParameterDataType.String);
            lm.Localize(p, p.Name);
            // The server address defaults to empty, and the port defaults to 80 within 0 to 65535.
            p.DefaultValue = "";
            Parameters.Add(p);

            // Port number
            p = ParameterFactory.CreateScalarParameter(PortNumberName, ParameterDataType.Int32, 0, 65535);
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            p.DefaultValue = 80;
            p.Unit = ModelUnits.UnitNoUnit;
            p.UnitOutput = ModelUnits.UnitNoUnit;
            Parameters.Add(p);

            // Instance name
            p = ParameterFactory.CreateScalarParameter(InstanceNameName, ParameterDataType.String);
            lm.Localize(p, p.Name);
            // The instance name defaults to "streamer".
            p.DefaultValue = "streamer";
            Parameters.Add(p);


			//Mode
			IParameter p1 = ParameterFactory.CreateScalarParameter(AutoConnectName, ParameterDataType.Enum,
				new object[] { NMTAutoConnect.Yes, NMTAutoConnect.No });
			// Auto connect defaults to Yes.
			p1.DefaultValue = NMTAutoConnect.Yes;
            lm.Localize(p1, p1.Name);
			Parameters.Add(p1);


			//DatastoreRetention
			IParameter p2 = ParameterFactory.CreateScalarParameter(DatastoreRetentionName, ParameterDataType.Int32, 864000, 2592000);
			// Retention is stored in seconds and shown in days. The range 864000 to 2592000 s is
			// 10 to 30 days, and the default 1296000 s is 15 days.
			p2.DefaultValue = 1296000;
			p2.Unit = ModelUnits.Units;
			p2.UnitOutput = ModelUnits.Unitd;
            p2.ValueDomain.EnableLocalization = false;
            lm.Localize(p2, p2.Name);
			Parameters.Add(p2);

            #endregion
        }

		/// <summary>
		/// Implement any setup of the loaded parameters
		/// </summary>
		/// <param name="savedVersion">Saved version number</param>
		protected override void SetupLoaded(int savedVersion)
		{
			// Fix of ImageControl to work with earlier Env versions
			if (savedVersion < 0)
				Parameters[ImageControlName].Value = Parameters[ImageControlName].DefaultValue;
		}
	}
}
