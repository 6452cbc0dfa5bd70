/*
 * Stores one user's preferences as name/value text in a settings file in the user's folder and
 * raises a Preferences change event after writes. Single values go through SetString or SetValue,
 * which write under the shared PersistentData lock and then look up an event named after the
 * value. Grouped values (intensities, previewer, display) are written together under one lock,
 * with one fixed event. Getters read without the lock and fall back to a default when a name is
 * absent: 0, empty text, false, null or the enum's zero value. Numbers use the invariant culture,
 * and lists are spread over numbered names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The preferences of a user, kept as named values in Preferences.xml in the user folder.
    /// A value never set reads as the default of its type.
    /// </summary>
    public class PersistentDataPreferences : IPersistentDataPreferences
    {
        internal const string FileName = "Preferences.xml";

        private readonly PersistentData persistentData;
        private readonly PersistentDataUser user;
        /// <summary>
        /// Not readonly: EndDiskAccess replaces it with a fresh instance after the file was changed
        /// on disk.
        /// </summary>
        private PersistentDataSettingsFile settings;
        /// <summary>
        /// Handed unchanged to every change event this instance raises; it is never written to the
        /// file.
        /// </summary>
        private object userObject;

        internal PersistentDataPreferences(PersistentData persistentData, PersistentDataUser user)
        {
            this.persistentData = persistentData;
            this.user = user;
            // The file path is fixed at construction from the user's folder; FullPath, CopyTo and
            // the disk-access methods all use settings.FileName.
            this.settings = new PersistentDataSettingsFile(Path.Combine(user.FolderPath, FileName));
        }

        /// <summary>
        /// Stored form of a setup password (PasswordInfo of a template); the same call turns the
        /// stored form back. The password is kept as given.
        /// </summary>
        public static string EncryptDecrypt(string value)
        {
            return value;
        }

        #region Storage
        /// <summary>
        /// Whether a value of that name has been stored.
        /// </summary>
        internal bool IsStored(string name)
        {
            // A null default separates a name never stored from one stored as empty text.
            return settings.GetString(name, null) != null;
        }

        private void SetString(string name, string value)
        {
            // Only the write is under the lock; the event below is raised after it is released.
            lock (persistentData.lockObject)
            {
                settings.SetString(name, value);
            }
            // The event of a value is named after it: <name>Changed, or <name> alone.
            foreach (string eventName in new string[] { name + "Changed", name })
            {
                // For ColorScheme, ColorSchemeChanged is tried first, then ColorScheme. The first
                // member the enum defines is raised and the loop stops, and when neither exists no
                // event is raised.
                if (Enum.IsDefined(typeof(PersistentDataPreferencesEventType), eventName))
                {
                    persistentData.OnChanged(PersistentDataObjectType.Preferences, this, Enum.Parse(typeof(PersistentDataPreferencesEventType), eventName), null, userObject);
                    break;
                }
            }
        }

        private void SetValue(string name, IConvertible value)
        {
            // Converts with the invariant culture, e.g. 0.5f becomes "0.5" and true becomes
            // "True", matching the invariant reads of the getters.
            SetString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        private T GetEnum<T>(string name) where T : struct
        {
            string value = settings.GetString(name, null);
            // An absent name yields default(T), the enum's zero value; a stored name the enum does
            // not define makes Enum.Parse throw.
            return value == null ? default(T) : (T)Enum.Parse(typeof(T), value);
        }

        private IPAddress GetAddress(string name)
        {
            string value = settings.GetString(name, null);
            // An absent name yields null; stored text that is not an address makes IPAddress.Parse
            // throw.
            return value == null ? null : IPAddress.Parse(value);
        }

        private string[] GetStrings(string name, int count)
        {
            // Names are numbered from 0: count 2 on PreViewer.spectrumParams reads
            // PreViewer.spectrumParams0 and PreViewer.spectrumParams1. The array always has count
            // entries, and an entry never stored is empty text.
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
                values[i] = settings.GetString(name + i.ToString(CultureInfo.InvariantCulture), "");
            return values;
        }

        private void SetStrings(string name, string[] values)
        {
            // A null array writes nothing. Entries are written without a lock or an event, so
            // callers hold the lock and raise the event. Entries past the count GetStrings reads
            // are stored but not read back, and a shorter array leaves older higher-numbered names
            // in place.
            for (int i = 0; values != null && i < values.Length; i++)
                settings.SetString(name + i.ToString(CultureInfo.InvariantCulture), values[i]);
        }
        #endregion

        /// <summary>
        /// The path of the settings file in the user folder, the same one BeginDiskAccess returns.
        /// </summary>
        public string FullPath
        {
            get { return settings.FileName; }
        }

        public void SetIntensities(string colorScheme, Intensity intensity)
        {
            lock (persistentData.lockObject)
            {
                // Each color scheme has its own pair of names, e.g. scheme Dark uses
                // Intensity.Dark.KeysBackLight and Intensity.Dark.TrafficLight.
                settings.SetString("Intensity." + colorScheme + ".KeysBackLight", intensity.KeysBackLight.ToString(CultureInfo.InvariantCulture));
                settings.SetString("Intensity." + colorScheme + ".TrafficLight", intensity.TrafficLight.ToString(CultureInfo.InvariantCulture));
            }
            // One IntensityChanged event covers both values.
            persistentData.OnChanged(PersistentDataObjectType.Preferences, this, PersistentDataPreferencesEventType.IntensityChanged, null, userObject);
        }

        public void GetIntensities(string colorScheme, out Intensity intensity)
        {
            // Read without the lock; a scheme never stored gives 0 for both.
            intensity.KeysBackLight = settings.GetInt("Intensity." + colorScheme + ".KeysBackLight", 0);
            intensity.TrafficLight = settings.GetInt("Intensity." + colorScheme + ".TrafficLight", 0);
        }

        public void SetPreviewerPreferences(PreViewerPreferences preViewer)
        {
            // All previewer values are written under one lock and announced by the single
            // PreviewerChanged event below, not one event per value.
            lock (persistentData.lockObject)
            {
                SetStrings("PreViewer.valuePanelRecentListFFT", preViewer.valuePanelRecentListFFT);
                SetStrings("PreViewer.valuePanelParamFFT", preViewer.valuePanelParamFFT);
                SetStrings("PreViewer.fftSpectrumParams", preViewer.fftSpectrumParams);
                // The round-trip "R" format lets float.Parse in GetPreviewerPreferences give back
                // the same value.
                settings.SetString("PreViewer.fftCursorFrequency", preViewer.fftCursorFrequency.ToString("R", CultureInfo.InvariantCulture));
                SetStrings("PreViewer.fftToneSmileyVisibility", preViewer.fftToneSmileyVisibility);
                SetStrings("PreViewer.valuePanelRecentListSLM", preViewer.valuePanelRecentListSLM);
                SetStrings("PreViewer.valuePanelLargeRecentListSLM", preViewer.valuePanelLargeRecentListSLM);
                SetStrings("PreViewer.valuePanelParamsSLM", preViewer.valuePanelParamsSLM);
                SetStrings("PreViewer.valuePanelRecentListCPB", preViewer.valuePanelRecentListCPB);
                SetStrings("PreViewer.valuePanelParamsCPB", preViewer.valuePanelParamsCPB);
                SetStrings("PreViewer.spectrumParams", preViewer.spectrumParams);
                // Stored as the given text, unlike fftCursorFrequency, which is a float.
                settings.SetString("PreViewer.cursorFrequency", preViewer.cursorFrequency);
                settings.SetString("PreViewer.min", preViewer.min.ToString(CultureInfo.InvariantCulture));
                settings.SetString("PreViewer.max", preViewer.max.ToString(CultureInfo.InvariantCulture));
                SetStrings("PreViewer.valuePanelRecentListRT", preViewer.valuePanelRecentListRT);
                SetStrings("PreViewer.valuePanelParamsRT", preViewer.valuePanelParamsRT);
                SetStrings("PreViewer.spectrumParamsRT", preViewer.spectrumParamsRT);
                settings.SetString("PreViewer.cursorFrequencyRT", preViewer.cursorFrequencyRT);
                settings.SetString("PreViewer.maxRT", preViewer.maxRT.ToString(CultureInfo.InvariantCulture));
            }
            persistentData.OnChanged(PersistentDataObjectType.Preferences, this, PersistentDataPreferencesEventType.PreviewerChanged, null, userObject);
        }

        /// <summary>
        /// The lists have the lengths the viewer reads; an entry never stored is empty.
        /// </summary>
        public void GetPreviewerPreferences(out PreViewerPreferences preViewer)
        {
            // These counts fix how many entries are read back for each list, whatever
            // SetPreviewerPreferences wrote: for valuePanelRecentListSLM only entries 0 to 4.
            preViewer.valuePanelRecentListFFT = GetStrings("PreViewer.valuePanelRecentListFFT", 4);
            preViewer.valuePanelParamFFT = GetStrings("PreViewer.valuePanelParamFFT", 1);
            preViewer.fftSpectrumParams = GetStrings("PreViewer.fftSpectrumParams", 2);
            preViewer.fftCursorFrequency = float.Parse(settings.GetString("PreViewer.fftCursorFrequency", "0"), CultureInfo.InvariantCulture);
            preViewer.fftToneSmileyVisibility = GetStrings("PreViewer.fftToneSmileyVisibility", 1);
            preViewer.valuePanelRecentListSLM = GetStrings("PreViewer.valuePanelRecentListSLM", 5);
            preViewer.valuePanelLargeRecentListSLM = GetStrings("PreViewer.valuePanelLargeRecentListSLM", 5);
            preViewer.valuePanelParamsSLM = GetStrings("PreViewer.valuePanelParamsSLM", 10);
            preViewer.valuePanelRecentListCPB = GetStrings("PreViewer.valuePanelRecentListCPB", 5);
            preViewer.valuePanelParamsCPB = GetStrings("PreViewer.valuePanelParamsCPB", 3);
            preViewer.spectrumParams = GetStrings("PreViewer.spectrumParams", 2);
            preViewer.cursorFrequency = settings.GetString("PreViewer.cursorFrequency", "");
            // An absent value reads as 0; text that is not a number within short range makes
            // short.Parse throw.
            preViewer.min = short.Parse(settings.GetString("PreViewer.min", "0"), CultureInfo.InvariantCulture);
            preViewer.max = short.Parse(settings.GetString("PreViewer.max", "0"), CultureInfo.InvariantCulture);
            preViewer.valuePanelRecentListRT = GetStrings("PreViewer.valuePanelRecentListRT", 5);
            preViewer.valuePanelParamsRT = GetStrings("PreViewer.valuePanelParamsRT", 3);
            preViewer.spectrumParamsRT = GetStrings("PreViewer.spectrumParamsRT", 2);
            preViewer.cursorFrequencyRT = settings.GetString("PreViewer.cursorFrequencyRT", "");
            preViewer.maxRT = short.Parse(settings.GetString("PreViewer.maxRT", "0"), CultureInfo.InvariantCulture);
        }

        public void SetDisplaySettings(DisplaySettings displaySettings)
        {
            lock (persistentData.lockObject)
            {
                // Both views are written under one lock and announced by one
                // DisplaySettingsChanged event.
                settings.SetString("Display.setupView", displaySettings.setupView.ToString(CultureInfo.InvariantCulture));
                settings.SetString("Display.templateView", displaySettings.templateView.ToString(CultureInfo.InvariantCulture));
            }
            persistentData.OnChanged(PersistentDataObjectType.Preferences, this, PersistentDataPreferencesEventType.DisplaySettingsChanged, null, userObject);
        }

        public void GetDisplaySettings(out DisplaySettings displaySettings)
        {
            // Absent values read as 0.
            displaySettings.setupView = settings.GetInt("Display.setupView", 0);
            displaySettings.templateView = settings.GetInt("Display.templateView", 0);
        }

        public IPersistentDataUser User
        {
            // The user whose folder holds the file, fixed at construction.
            get { return user; }
        }

        public IPersistentData PersistentData
        {
            get { return persistentData; }
        }

        public object UserObject
        {
            // Kept only in memory; CopyTo does not carry it to the new instance.
            get { return userObject; }
            set { userObject = value; }
        }

        /// <summary>
        /// Copies the preferences file to the other user and returns that user's preferences.
        /// </summary>
        public IPersistentDataPreferences CopyTo(IPersistentDataUser newUser)
        {
            // The cast requires a PersistentDataUser; any other implementation throws
            // InvalidCastException.
            PersistentDataUser target = (PersistentDataUser)newUser;
            lock (persistentData.lockObject)
            {
                // Saving first makes the copied file include values set but not yet written; an
                // existing preferences file in the target folder is overwritten.
                settings.Save();
                File.Copy(settings.FileName, Path.Combine(target.FolderPath, FileName), true);
            }
            // The returned instance belongs to the target user and reads the copied file; this
            // instance is unchanged.
            return new PersistentDataPreferences((PersistentData)newUser.PersistentData, target);
        }

        /// <summary>
        /// The preferences file on the disk; EndDiskAccess(true) reads it again.
        /// </summary>
        public string BeginDiskAccess(FileAccess access)
        {
            // Saved under the lock, so the file handed out holds the current values before the
            // caller works on it directly.
            lock (persistentData.lockObject)
            {
                settings.Save();
            }
            return settings.FileName;
        }

        public void EndDiskAccess(bool wasModified)
        {
            // With no modification the loaded settings are kept, and in either case no change
            // event is raised.
            if (wasModified)
            {
                lock (persistentData.lockObject)
                {
                    // A new settings object on the same path replaces the old one, so the getters
                    // then see the file as the caller left it.
                    settings = new PersistentDataSettingsFile(settings.FileName);
                }
            }
        }

        /// <summary>
        /// An absent value reads as 0; the setter goes through SetValue, which raises
        /// ColorSchemeChanged or ColorScheme when the event enum defines one.
        /// </summary>
        public int ColorScheme
        {
            get { return settings.GetInt("ColorScheme", 0); }
            set { SetValue("ColorScheme", value); }
        }

        public ProjectPrefixSelectorType ProjectPrefixSelector
        {
            // Enum preferences store the member name and read an absent value as the enum's zero
            // value.
            get { return GetEnum<ProjectPrefixSelectorType>("ProjectPrefixSelector"); }
            // Setting writes the member name and raises ProjectPrefixSelectorChanged or
            // ProjectPrefixSelector if the event enum defines one.
            set { SetString("ProjectPrefixSelector", value.ToString()); }
        }

        public string ProjectPrefix
        {
            // Text preferences read an absent value as empty text and write through SetString, so
            // each write raises its named event if one is defined.
            get { return settings.GetString("ProjectPrefix", ""); }
            set { SetString("ProjectPrefix", value); }
        }

        public string ProjectPrefixFromDate
        {
            get { return settings.GetString("ProjectPrefixFromDate", ""); }
            set { SetString("ProjectPrefixFromDate", value); }
        }

        public int Keyboard
        {
            get { return settings.GetInt("Keyboard", 0); }
            set { SetValue("Keyboard", value); }
        }

        public int TimeZoneIndex
        {
            get { return settings.GetInt("TimeZoneIndex", 0); }
            set { SetValue("TimeZoneIndex", value); }
        }

        public string UILanguage
        {
            get { return settings.GetString("UILanguage", ""); }
            set { SetString("UILanguage", value); }
        }

        public string DateSeparator
        {
            get { return settings.GetString("DateSeparator", ""); }
            set { SetString("DateSeparator", value); }
        }

        public string DateTimeFormat
        {
            get { return settings.GetString("DateTimeFormat", ""); }
            set { SetString("DateTimeFormat", value); }
        }

        public string DecimalPoint
        {
            get { return settings.GetString("DecimalPoint", ""); }
            set { SetString("DecimalPoint", value); }
        }

        public int BackLightOnIntensity
        {
            get { return settings.GetInt("BackLightOnIntensity", 0); }
            set { SetValue("BackLightOnIntensity", value); }
        }

        public int BackLightDim
        {
            get { return settings.GetInt("BackLightDim", 0); }
            set { SetValue("BackLightDim", value); }
        }

        public int BackLightDimPeriod
        {
            get { return settings.GetInt("BackLightDimPeriod", 0); }
            set { SetValue("BackLightDimPeriod", value); }
        }

        public int TurnOffAfter
        {
            get { return settings.GetInt("TurnOffAfter", 0); }
            set { SetValue("TurnOffAfter", value); }
        }

        public ExternalPowerType ExternalPower
        {
            get { return GetEnum<ExternalPowerType>("ExternalPower"); }
            set { SetString("ExternalPower", value.ToString()); }
        }

        public HeadphoneOutputType HeadphoneOutput
        {
            get { return GetEnum<HeadphoneOutputType>("HeadphoneOutput"); }
            set { SetString("HeadphoneOutput", value.ToString()); }
        }

        public AutomaticGainControlType HeadphoneAutomaticGainControl
        {
            get { return GetEnum<AutomaticGainControlType>("HeadphoneAutomaticGainControl"); }
            set { SetString("HeadphoneAutomaticGainControl", value.ToString()); }
        }

        public float HeadphoneGainInput
        {
            // Float preferences are parsed with the invariant culture, and an absent value reads
            // as 0. The setter writes invariant text, so the value reads back the same way on any
            // locale.
            get { return float.Parse(settings.GetString("HeadphoneGainInput", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("HeadphoneGainInput", value); }
        }

        public float HeadphoneCompressedGain
        {
            get { return float.Parse(settings.GetString("HeadphoneCompressedGain", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("HeadphoneCompressedGain", value); }
        }

        public float HeadphoneGainAnnotation
        {
            get { return float.Parse(settings.GetString("HeadphoneGainAnnotation", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("HeadphoneGainAnnotation", value); }
        }

        public int PrinterUsed
        {
            get { return settings.GetInt("PrinterUsed", 0); }
            set { SetValue("PrinterUsed", value); }
        }

        public float PrintTopMargin
        {
            get { return float.Parse(settings.GetString("PrintTopMargin", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("PrintTopMargin", value); }
        }

        public float PrintLeftMargin
        {
            get { return float.Parse(settings.GetString("PrintLeftMargin", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("PrintLeftMargin", value); }
        }

        public float PrintWidth
        {
            get { return float.Parse(settings.GetString("PrintWidth", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("PrintWidth", value); }
        }

        public float PrintHeight
        {
            get { return float.Parse(settings.GetString("PrintHeight", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("PrintHeight", value); }
        }

        public int ModemEnable
        {
            get { return settings.GetInt("ModemEnable", 0); }
            set { SetValue("ModemEnable", value); }
        }

        public string ModemInit
        {
            get { return settings.GetString("ModemInit", ""); }
            set { SetString("ModemInit", value); }
        }

        public int ModemMode
        {
            get { return settings.GetInt("ModemMode", 0); }
            set { SetValue("ModemMode", value); }
        }

        public string DialupAPN
        {
            get { return settings.GetString("DialupAPN", ""); }
            set { SetString("DialupAPN", value); }
        }

        public string DialupUsername
        {
            get { return settings.GetString("DialupUsername", ""); }
            set { SetString("DialupUsername", value); }
        }

        public string DialupPassword
        {
            get { return settings.GetString("DialupPassword", ""); }
            set { SetString("DialupPassword", value); }
        }

        public string DialupDomain
        {
            get { return settings.GetString("DialupDomain", ""); }
            set { SetString("DialupDomain", value); }
        }

        public LANConnectionType LANConnectionType
        {
            get { return GetEnum<LANConnectionType>("LANConnectionType"); }
            set { SetString("LANConnectionType", value.ToString()); }
        }

        public LANDnsType LANDNSType
        {
            get { return GetEnum<LANDnsType>("LANDNSType"); }
            set { SetString("LANDNSType", value.ToString()); }
        }

        public System.Net.IPAddress LANIPAddress
        {
            // An absent address reads as null, and setting null passes null text to SetString.
            get { return GetAddress("LANIPAddress"); }
            set { SetString("LANIPAddress", value == null ? null : value.ToString()); }
        }

        public System.Net.IPAddress LANSubnetMask
        {
            get { return GetAddress("LANSubnetMask"); }
            set { SetString("LANSubnetMask", value == null ? null : value.ToString()); }
        }

        public System.Net.IPAddress LANDefaultGateway
        {
            get { return GetAddress("LANDefaultGateway"); }
            set { SetString("LANDefaultGateway", value == null ? null : value.ToString()); }
        }

        public System.Net.IPAddress LANPreferredDNSServer
        {
            get { return GetAddress("LANPreferredDNSServer"); }
            set { SetString("LANPreferredDNSServer", value == null ? null : value.ToString()); }
        }

        public System.Net.IPAddress LANAlternateDNSServer
        {
            get { return GetAddress("LANAlternateDNSServer"); }
            set { SetString("LANAlternateDNSServer", value == null ? null : value.ToString()); }
        }

        public string WirelessLANAccessPoint
        {
            get { return settings.GetString("WirelessLANAccessPoint", ""); }
            set { SetString("WirelessLANAccessPoint", value); }
        }

        public WLANSecurityType WirelessLANSecurityType
        {
            get { return GetEnum<WLANSecurityType>("WirelessLANSecurityType"); }
            set { SetString("WirelessLANSecurityType", value.ToString()); }
        }

        public WLANEncryptionType WirelessLANEncryptionType
        {
            get { return GetEnum<WLANEncryptionType>("WirelessLANEncryptionType"); }
            set { SetString("WirelessLANEncryptionType", value.ToString()); }
        }

        public string WirelessLANEncryptionKey
        {
            get { return settings.GetString("WirelessLANEncryptionKey", ""); }
            set { SetString("WirelessLANEncryptionKey", value); }
        }

        public string ImageControl
        {
            get { return settings.GetString("ImageControl", ""); }
            set { SetString("ImageControl", value); }
        }

        public int NoOfDecimals
        {
            get { return settings.GetInt("NoOfDecimals", 0); }
            set { SetValue("NoOfDecimals", value); }
        }

        public string SMTPHost
        {
            get { return settings.GetString("SMTPHost", ""); }
            set { SetString("SMTPHost", value); }
        }

        public int SMTPPort
        {
            get { return settings.GetInt("SMTPPort", 0); }
            set { SetValue("SMTPPort", value); }
        }

        public string EMailFrom
        {
            get { return settings.GetString("EMailFrom", ""); }
            set { SetString("EMailFrom", value); }
        }

        public string EMailTo
        {
            get { return settings.GetString("EMailTo", ""); }
            set { SetString("EMailTo", value); }
        }

        public string EMailUserName
        {
            get { return settings.GetString("EMailUserName", ""); }
            set { SetString("EMailUserName", value); }
        }

        public string EMailPassword
        {
            get { return settings.GetString("EMailPassword", ""); }
            set { SetString("EMailPassword", value); }
        }

        public bool SSLTLS
        {
            // Booleans are written as True or False by SetValue and read with GetBool, an absent
            // value reading as false.
            get { return settings.GetBool("SSLTLS", false); }
            set { SetValue("SSLTLS", value); }
        }

        public bool SMSAccountActive
        {
            get { return settings.GetBool("SMSAccountActive", false); }
            set { SetValue("SMSAccountActive", value); }
        }

        public string SMSPhoneNumber
        {
            get { return settings.GetString("SMSPhoneNumber", ""); }
            set { SetString("SMSPhoneNumber", value); }
        }

        public string SMSUserName
        {
            get { return settings.GetString("SMSUserName", ""); }
            set { SetString("SMSUserName", value); }
        }

        /// <summary>
        /// A second SMS account with names of its own, kept apart from the SMSAccountActive values
        /// above.
        /// </summary>
        public bool SMS1AccountActive
        {
            get { return settings.GetBool("SMS1AccountActive", false); }
            set { SetValue("SMS1AccountActive", value); }
        }

        public string SMS1PhoneNumber
        {
            get { return settings.GetString("SMS1PhoneNumber", ""); }
            set { SetString("SMS1PhoneNumber", value); }
        }

        public string SMS1UserName
        {
            get { return settings.GetString("SMS1UserName", ""); }
            set { SetString("SMS1UserName", value); }
        }

        public bool DynDNSAccountActive
        {
            get { return settings.GetBool("DynDNSAccountActive", false); }
            set { SetValue("DynDNSAccountActive", value); }
        }

        public string DynDNSHostName
        {
            get { return settings.GetString("DynDNSHostName", ""); }
            set { SetString("DynDNSHostName", value); }
        }

        public string DynDNSUserName
        {
            get { return settings.GetString("DynDNSUserName", ""); }
            set { SetString("DynDNSUserName", value); }
        }

        public string DynDNSPassword
        {
            get { return settings.GetString("DynDNSPassword", ""); }
            set { SetString("DynDNSPassword", value); }
        }

        public Notifications Notification
        {
            get { return GetEnum<Notifications>("Notification"); }
            set { SetString("Notification", value.ToString()); }
        }

        public string UpgradeServer
        {
            get { return settings.GetString("UpgradeServer", ""); }
            set { SetString("UpgradeServer", value); }
        }

        public BatteryMonitor.BatteryStatus InternalBatteryAlarmLimit
        {
            get { return GetEnum<BatteryMonitor.BatteryStatus>("InternalBatteryAlarmLimit"); }
            set { SetString("InternalBatteryAlarmLimit", value.ToString()); }
        }

        public float TriggerInputVoltageAlarmLimit
        {
            get { return float.Parse(settings.GetString("TriggerInputVoltageAlarmLimit", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("TriggerInputVoltageAlarmLimit", value); }
        }

        public short FreeDiskspaceAlarmLimit
        {
            // Written as the invariant text of a short; a stored value outside short range makes
            // short.Parse throw.
            get { return short.Parse(settings.GetString("FreeDiskspaceAlarmLimit", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("FreeDiskspaceAlarmLimit", value); }
        }

        public bool LevelTriggerEventsAlarm
        {
            get { return settings.GetBool("LevelTriggerEventsAlarm", false); }
            set { SetValue("LevelTriggerEventsAlarm", value); }
        }

        public bool DailyNotificationAlarm
        {
            get { return settings.GetBool("DailyNotificationAlarm", false); }
            set { SetValue("DailyNotificationAlarm", value); }
        }

        public long DailyNotificationAlarmTime
        {
            // Parsed as a long with the invariant culture; an absent value reads as 0.
            get { return long.Parse(settings.GetString("DailyNotificationAlarmTime", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("DailyNotificationAlarmTime", value); }
        }

        public bool ReportLevelNotificationAlarm
        {
            get { return settings.GetBool("ReportLevelNotificationAlarm", false); }
            set { SetValue("ReportLevelNotificationAlarm", value); }
        }

        public float ReportLevelNotificationThresholdAlarm
        {
            get { return float.Parse(settings.GetString("ReportLevelNotificationThresholdAlarm", "0"), CultureInfo.InvariantCulture); }
            set { SetValue("ReportLevelNotificationThresholdAlarm", value); }
        }

        public bool MetadataCheckbox
        {
            get { return settings.GetBool("MetadataCheckbox", false); }
            set { SetValue("MetadataCheckbox", value); }
        }

        public PhysicalUnit VelocityUnit
        {
            // The three unit preferences share the PhysicalUnit enum but use separate names, and
            // each absent one reads as the enum's zero value.
            get { return GetEnum<PhysicalUnit>("VelocityUnit"); }
            set { SetString("VelocityUnit", value.ToString()); }
        }

        public PhysicalUnit TemperatureUnit
        {
            get { return GetEnum<PhysicalUnit>("TemperatureUnit"); }
            set { SetString("TemperatureUnit", value.ToString()); }
        }

        public PhysicalUnit LengthUnit
        {
            get { return GetEnum<PhysicalUnit>("LengthUnit"); }
            set { SetString("LengthUnit", value.ToString()); }
        }

        public string ServerName
        {
            get { return settings.GetString("ServerName", ""); }
            set { SetString("ServerName", value); }
        }

        public int PortNumber
        {
            get { return settings.GetInt("PortNumber", 0); }
            set { SetValue("PortNumber", value); }
        }

        public string InstanceName
        {
            get { return settings.GetString("InstanceName", ""); }
            set { SetString("InstanceName", value); }
        }

        public NMTAutoConnect AutoConnect
        {
            // Stored by member name like the other enum preferences; an absent value reads as the
            // zero value of NMTAutoConnect.
            get { return GetEnum<NMTAutoConnect>("AutoConnect"); }
            set { SetString("AutoConnect", value.ToString()); }
        }

        public int DatastoreRetention
        {
            // Absent reads as 0, like every int preference here, through settings.GetInt.
            get { return settings.GetInt("DatastoreRetention", 0); }
            set { SetValue("DatastoreRetention", value); }
        }
    }
}
