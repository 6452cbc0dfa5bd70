/*
 * Builds the preferences page. Its group definitions and its navigation view are chosen as XML
 * text by hardware generation and instrument type, in two methods whose branches must stay paired.
 * The constructor parses the groups into a list with ReadGroups, builds one
 * PreferencesSetupViewController on that same list, and hooks enter and exit handlers that Dispose
 * unhooks. On entry the page hides the view tab and status panels, forwards the entry to the view,
 * and activates the title panel's return button. The page stores only a Type element, which always
 * reads back as "Standard".
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Presentation;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Summary description for PreferencesPageController.
    /// </summary>
    public class PreferencesPageController : PageController
    {
        /// <summary>
        /// The same object as viewList[0]; the enter and exit handlers reach the view through
        /// viewList, not through this field.
        /// </summary>
        PreferencesSetupViewController myViewController;

        /// <summary>
        /// Returns the parameter group definitions for the settings page as XML text, chosen first
        /// by hardware generation and then by instrument type. Each branch returns a complete
        /// document, so the first matching test wins and an unmatched type falls through to the
        /// last return of its generation block. Group names here are the keys that xmlNodes refers
        /// to. Renaming, adding or dropping a group means making the same change in the xmlNodes
        /// branch that matches this one.
        /// </summary>
        private string xmlGroups()
        {
            // The generation is compared by its underlying integer. Every generation numbered 4 or
            // above takes this block, including any value added to the enum later, and everything
            // lower takes the else block.
            if ((int)model.SlmGeneration >= 4)
            {
                // IT4437 gets the same groups as IT4435 plus an Image group holding ImageControl.
                // Image is defined only in the IT4437 branches, and only the IT4437 views in
                // xmlNodes have a node for it.
                if (model.InstrumentType == InstrumentTypes.Type2270)
                {
                    // A Name value must match a node's ParameterGroup text character for
                    // character, including the _INTERNAL_ prefix and the space after it, because
                    // that string is the only link between a node and its group. Entries starting
                    // with _HEADLINE_ sit in the same Parameter list as real parameters, so moving
                    // one changes which parameters follow it. In this generation the Power group
                    // holds ExternalPower, where the blocks below generation 4 hold
                    // BackLightDimPeriod instead.
                    return 
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>ColorScheme</Parameter>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                    <Parameter>ExternalPower</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                    <Parameter>HeadphoneGainAnnotation</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Image</Name>
                    <Parameter>ImageControl</Parameter>                    
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>TriggerInputVoltageAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>LevelTriggerEventsAlarm</Parameter>
                    <Parameter>ReportLevelNotificationAlarm</Parameter>
                    <Parameter>ReportLevelNotificationThreshold</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ NMTServer</Name>
                    <Parameter>ServerName</Parameter>
                    <Parameter>PortNumber</Parameter>
                    <Parameter>InstanceName</Parameter>
                    <Parameter>AutoConnect</Parameter>
                    <Parameter>DatastoreRetention</Parameter>
                </ParameterGroup>
            </groups>";
                }
                // Besides the IT4437 list, only this list has ColorScheme in Display and the four
                // alarm entries TriggerInputVoltageAlarmLimit, LevelTriggerEventsAlarm,
                // ReportLevelNotificationAlarm and ReportLevelNotificationThreshold in
                // Notification. It matches the IT4437 text except for the Image group.
                if (model.InstrumentType == InstrumentTypes.Type2250)
                {
                    // The returned text is parsed only when the constructor wraps it with
                    // GetXmlReader and hands it to ReadGroups, so an XML mistake in an edited
                    // literal shows only when a page is built for this model. Inside a verbatim @
                    // string a double quote must be written twice, which matters if attributes are
                    // ever added to these elements. This list has twelve groups, and the Type2250
                    // view that xmlNodes returns for this generation has a node for each of them.
                    return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>ColorScheme</Parameter>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                    <Parameter>ExternalPower</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                    <Parameter>HeadphoneGainAnnotation</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>TriggerInputVoltageAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>LevelTriggerEventsAlarm</Parameter>
                    <Parameter>ReportLevelNotificationAlarm</Parameter>
                    <Parameter>ReportLevelNotificationThreshold</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ NMTServer</Name>
                    <Parameter>ServerName</Parameter>
                    <Parameter>PortNumber</Parameter>
                    <Parameter>InstanceName</Parameter>
                    <Parameter>AutoConnect</Parameter>
                    <Parameter>DatastoreRetention</Parameter>
                </ParameterGroup>
            </groups>";
                }

                // This is the fallback for every other instrument type at generation 4 or above,
                // and it covers IT4107 too, because this block has no IT4107 test. Compared with
                // the IT4435 list it drops ColorScheme and the four extra alarm entries, but it
                // keeps HeadphoneGainAnnotation and the NMTServer group. The Users group is
                // defined here, but the matching view in xmlNodes has no node that names it.
                return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                    <Parameter>ExternalPower</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                    <Parameter>HeadphoneGainAnnotation</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ NMTServer</Name>
                    <Parameter>ServerName</Parameter>
                    <Parameter>PortNumber</Parameter>
                    <Parameter>InstanceName</Parameter>
                    <Parameter>AutoConnect</Parameter>
                    <Parameter>DatastoreRetention</Parameter>
                </ParameterGroup>
            </groups>";
            }
            else
            {
                // Below generation 4, every branch's Power group holds BackLightDimPeriod and no
                // ExternalPower. IT4107 has its own test in this block, unlike the block above.
                if (model.InstrumentType == InstrumentTypes.Type2270)
                {
                // IT4437 below generation 4 has no NMTServer group, which all three generation 4
                // lists have. The matching view in xmlNodes also leaves out the NMTServer node, so
                // the two stay in step. The Image group is still here.
                return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>ColorScheme</Parameter>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>BackLightDimPeriod</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                    <Parameter>HeadphoneGainAnnotation</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Image</Name>
                    <Parameter>ImageControl</Parameter>                    
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>TriggerInputVoltageAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>LevelTriggerEventsAlarm</Parameter>
                    <Parameter>ReportLevelNotificationAlarm</Parameter>
                    <Parameter>ReportLevelNotificationThreshold</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
            </groups>";
                }
                // IT4435 is the only type below generation 4 whose list has the NMTServer group.
                // Its text matches the generation 4 IT4435 list, except that Power holds
                // BackLightDimPeriod instead of ExternalPower.
                if (model.InstrumentType == InstrumentTypes.Type2250)
                {
                    // Twelve groups: the Type2270 list of this block without Image, plus
                    // NMTServer. Each of them, Users included, has a node in the Type2250 view
                    // that xmlNodes returns below generation 4. Display keeps ColorScheme and
                    // Output keeps HeadphoneGainAnnotation, as in the Type2270 list of this block.
                    return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>ColorScheme</Parameter>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>BackLightDimPeriod</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                    <Parameter>HeadphoneGainAnnotation</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>TriggerInputVoltageAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>LevelTriggerEventsAlarm</Parameter>
                    <Parameter>ReportLevelNotificationAlarm</Parameter>
                    <Parameter>ReportLevelNotificationThreshold</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ NMTServer</Name>
                    <Parameter>ServerName</Parameter>
                    <Parameter>PortNumber</Parameter>
                    <Parameter>InstanceName</Parameter>
                    <Parameter>AutoConnect</Parameter>
                    <Parameter>DatastoreRetention</Parameter>
                </ParameterGroup>
            </groups>";
                }
                // IT4107 has no ColorScheme, no HeadphoneGainAnnotation, none of the four extra
                // alarm entries, and no Image or NMTServer group. This text is the same as the
                // fallback that follows. The two branches differ only in the help key xmlNodes
                // gives them, so edit both if they are meant to stay alike.
                if (model.InstrumentType == InstrumentTypes.Type2250Light)
                {
                    // Eleven groups are defined here, but the Type2250Light view in xmlNodes has
                    // only ten nodes. ReadGroups still reads MultiUser into the Users group, yet
                    // no node names that group.
                    return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>BackLightDimPeriod</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
            </groups>";
                }

                // This is the fallback for every other type below generation 4. It has the same
                // groups as the IT4107 branch above, including a Users group that the matching
                // view in xmlNodes never names.
                return
                    @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Display</Name>
                    <Parameter>TrafficLightIntensity</Parameter>
                    <Parameter>KeyboardBacklight</Parameter>
                    <Parameter>NoOfDecimals</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Power</Name>
                    <Parameter>BackLightDim</Parameter>
                    <Parameter>BackLightDimPeriod</Parameter>
                    <Parameter>TurnOffAfter</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Regional</Name>
                    <Parameter>DecimalPoint</Parameter>
                    <Parameter>DateSeparator</Parameter>
                    <Parameter>DateTimeFormat</Parameter>
                    <Parameter>TimeZone</Parameter>
                    <Parameter>UILanguage</Parameter>
                    <Parameter>Keyboard</Parameter>
                    <Parameter>VelocityUnit</Parameter>
                    <Parameter>TemperatureUnit</Parameter>
                    <Parameter>LengthUnit</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Storage</Name>
                  <Parameter>ProjectPrefixSelector</Parameter>
                  <Parameter>ProjectPrefix</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                <Name>_INTERNAL_ Output</Name>
                    <Parameter>HeadphoneOutput</Parameter>
                    <Parameter>HeadphoneAutomaticGainControl</Parameter>
                    <Parameter>HeadphoneGainInput</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Users</Name>
                    <Parameter>MultiUser</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Printer</Name>
                    <Parameter>PrinterUsed</Parameter>
                    <Parameter>PrintTopMargin</Parameter>
                    <Parameter>PrintLeftMargin</Parameter>
                    <Parameter>PrintWidth</Parameter>
                    <Parameter>PrintHeight</Parameter>
                </ParameterGroup> 
                <ParameterGroup>
                    <Name>_INTERNAL_ Modem</Name>
                    <Parameter>ModemMode</Parameter>
                    <Parameter>ModemFeedback</Parameter>
                    <Parameter>_HEADLINE_DialupNetworking</Parameter>
                    <Parameter>DialupAPN</Parameter>
                    <Parameter>DialupUsername</Parameter>
                    <Parameter>DialupPassword</Parameter>
                    <Parameter>DialupDomain</Parameter>
                    <Parameter>_HEADLINE_DynDNS</Parameter>
                    <Parameter>DynDNSAccountActive</Parameter>
                    <Parameter>DynDNSHostName</Parameter>
                    <Parameter>DynDNSUserName</Parameter>
                    <Parameter>DynDNSPassword</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ LAN</Name>
                    <Parameter>LocationID</Parameter>
                    <Parameter>LANAdapter</Parameter>
                    <Parameter>LANConnection</Parameter>
                    <Parameter>LANIPAddress</Parameter>
                    <Parameter>LANSubnetMask</Parameter>
                    <Parameter>LANDefaultGateway</Parameter>
                    <Parameter>LANPreferredDNSServer</Parameter>
                    <Parameter>LANAlternateDNSServer</Parameter>
                    <Parameter>LANMACAddress</Parameter>
                    <Parameter>LANConnectionStatus</Parameter>
                    <Parameter>_HEADLINE_Wireless</Parameter>
                    <Parameter>LANAccessPoint</Parameter>
                    <Parameter>LANNearbyAccessPoints</Parameter>
                    <Parameter>LANSecurityType</Parameter>
                    <Parameter>LANEncryptionType</Parameter>
                    <Parameter>LANEncryptionKey</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Notification</Name>
                    <Parameter>Notification</Parameter>
                    <Parameter>DailyNotificationAlarm</Parameter>
                    <Parameter>DailyNotificationAlarmTime</Parameter>
                    <Parameter>_HEADLINE_Alarm</Parameter>
                    <Parameter>InternalBatteryAlarmLimit</Parameter>
                    <Parameter>FreeDiskspaceAlarmLimit</Parameter>
                    <Parameter>_HEADLINE_EMail</Parameter>
                    <Parameter>EMailTo</Parameter>
                    <Parameter>SMTPHost</Parameter>
                    <Parameter>SMTPPort</Parameter>
                    <Parameter>SSLTLS</Parameter>
                    <Parameter>EMailFrom</Parameter>
                    <Parameter>EMailUserName</Parameter>
                    <Parameter>EMailPassword</Parameter>
                    <Parameter>_HEADLINE_SMS</Parameter>
                    <Parameter>SMSAccountActive</Parameter>
                    <Parameter>SMSUserName</Parameter>
                    <Parameter>SMSPhoneNumber</Parameter>
                    <Parameter>SMS1AccountActive</Parameter>
                    <Parameter>SMS1UserName</Parameter>
                    <Parameter>SMS1PhoneNumber</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Webserver</Name>
                    <Parameter>WebServerEnabled</Parameter>
                    <Parameter>PasswordProtectBZ5503</Parameter>
                    <Parameter>WebServerUserName</Parameter>
                    <Parameter>WebServerPassword</Parameter>
                    <Parameter>WebServerGuestProtectionEnabled</Parameter>
                    <Parameter>WebServerGuestUserName</Parameter>
                    <Parameter>WebServerGuestPassword</Parameter>
                </ParameterGroup>
            </groups>";
            }
        }

        /// <summary>
        /// Returns the navigation view for the settings page as XML text. Each Node points at a
        /// group from xmlGroups by its ParameterGroup text, so every name used here must also
        /// appear, exactly as written, in the xmlGroups text chosen for the same generation and
        /// instrument type. The branch tests copy those in xmlGroups one for one, which is what
        /// keeps each view paired with its own group list. Any instrument type not tested falls
        /// through to the last return of its generation block.
        /// </summary>
        private string xmlNodes()
        {
            // This has to stay the same test as the one in xmlGroups. If the two differed, a model
            // could get its groups from one generation and its nodes from the other, and nodes
            // would name groups that were never defined.
            if ((int)model.SlmGeneration >= 4)
            {
                // The nodes are listed in the order written. Here the Image node comes last, after
                // NMTServer. Every view in this method gives its Display node the
                // ScreenCalibration command. The help key Help2270.Preferences is used only by the
                // IT4437 views, in both generations.
                if (model.InstrumentType == InstrumentTypes.Type2270)
                {
                    // Thirteen nodes, one for each group in the Type2270 list that xmlGroups
                    // returns for this generation. That group text puts Image before Notification
                    // while this view puts it last, so the order of nodes here does not have to
                    // follow the order of groups there.
                    return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Users</LocalName>
                    <ParameterGroup>_INTERNAL_ Users</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.NMTServer</LocalName>
                    <ParameterGroup>_INTERNAL_ NMTServer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Image</LocalName>
                    <ParameterGroup>_INTERNAL_ Image</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.Preferences</LocalHelp>
            </View>";
                }
                // The IT4435 view is the IT4437 view without the Image node, and it uses the help
                // key Help.Preferences. The IT4435 view below generation 4 is identical to this
                // one.
                if (model.InstrumentType == InstrumentTypes.Type2250)
                {
                    // Twelve nodes, and each group of the Type2250 generation 4 list has one,
                    // including Users and NMTServer.
                    return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Users</LocalName>
                    <ParameterGroup>_INTERNAL_ Users</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.NMTServer</LocalName>
                    <ParameterGroup>_INTERNAL_ NMTServer</ParameterGroup>
                </Node>
                <LocalHelp>Help.Preferences</LocalHelp>
            </View>";
                }
                // This is the fallback view at generation 4 and above, also used by IT4107. It has
                // no Users node, though the matching group list defines Users. Its help key
                // HelpMatronLight.Preferences is shared with the fallback below generation 4.
                return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.NMTServer</LocalName>
                    <ParameterGroup>_INTERNAL_ NMTServer</ParameterGroup>
                </Node>
                <LocalHelp>HelpMatronLight.Preferences</LocalHelp>
            </View>";
            }
            else
            {
                // IT4437 below generation 4 has no NMTServer node, which matches its group list
                // having no NMTServer group. The Image node and the Users node are kept.
                if (model.InstrumentType == InstrumentTypes.Type2270)
                {
                // Twelve nodes, one for each of the twelve groups in the Type2270 list below
                // generation 4. As in the generation 4 view, Image comes last here although the
                // group text places it before Notification.
                return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Users</LocalName>
                    <ParameterGroup>_INTERNAL_ Users</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Image</LocalName>
                    <ParameterGroup>_INTERNAL_ Image</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.Preferences</LocalHelp>
            </View>";
                }
                // IT4435 below generation 4 has the NMTServer node, which matches the only group
                // list in this block that defines NMTServer.
                if (model.InstrumentType == InstrumentTypes.Type2250)
                {
                    // Every one of its twelve nodes names a group in the Type2250 list of this
                    // block, and no group in that list is left without a node.
                    return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Users</LocalName>
                    <ParameterGroup>_INTERNAL_ Users</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.NMTServer</LocalName>
                    <ParameterGroup>_INTERNAL_ NMTServer</ParameterGroup>
                </Node>
                <LocalHelp>Help.Preferences</LocalHelp>
            </View>";
                }

                // The IT4107 view has the same nodes as the fallback below. It differs only in its
                // help key, HelpLight.Preferences, and it has no Users, NMTServer or Image node.
                if (model.InstrumentType == InstrumentTypes.Type2250Light)
                {
                    // Ten nodes against the eleven groups of the Type2250Light list in xmlGroups;
                    // Users is the one group with no node. HelpLight.Preferences appears nowhere
                    // else in this method.
                    return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <LocalHelp>HelpLight.Preferences</LocalHelp>
            </View>";
                }

                // This is the fallback view below generation 4. It has the same nodes as the
                // IT4107 view, with the HelpMatronLight.Preferences help key.
                return
                @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.Preferences.Display</LocalName>
                    <ParameterGroup>_INTERNAL_ Display</ParameterGroup>
                    <Command>ScreenCalibration</Command>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Power</LocalName>
                    <ParameterGroup>_INTERNAL_ Power</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Regional</LocalName>
                    <ParameterGroup>_INTERNAL_ Regional</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Storage</LocalName>
                    <ParameterGroup>_INTERNAL_ Storage</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ Output</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Printer</LocalName>
                    <ParameterGroup>_INTERNAL_ Printer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Modem</LocalName>
                    <ParameterGroup>_INTERNAL_ Modem</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.LAN</LocalName>
                    <ParameterGroup>_INTERNAL_ LAN</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Notification</LocalName>
                    <ParameterGroup>_INTERNAL_ Notification</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.Preferences.Webserver</LocalName>
                    <ParameterGroup>_INTERNAL_ Webserver</ParameterGroup>
                </Node>
                <LocalHelp>HelpMatronLight.Preferences</LocalHelp>
            </View>";
            }
        }

        /// <summary>
        /// Builds the preferences page. It reads the saved page type when a reader is given, builds
        /// the groups and the single setup view for the current model and generation, and attaches
        /// the enter and exit handlers that Dispose later removes.
        /// </summary>
        public PreferencesPageController(IModel model, DynamicForm parent, ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader)
            : base(model, parent)
        {
            // This controller builds its own group list from xmlGroups. The same list object is
            // handed to ReadGroups and then to the view controller.
            this.parameterGroups = new ArrayList();

            // With no reader, nothing is parsed and type keeps the value it already had.
            if (xmlReader != null)
                ParseObject(xmlReader, "Preferences");

            // The ReadGroups instance is not stored. It gets this.parameterGroups before the view
            // controller is created with the same list, so keep this order: the groups from
            // xmlGroups are read before the view is built from xmlNodes.
            new ReadGroups(model, form, GetXmlReader(xmlGroups()), this.parameterGroups, selectionCollections);
            // The view is built from the xmlNodes text for the same model as the groups above, so
            // its node names line up with the group names just read.
            myViewController = new PreferencesSetupViewController(model, parent, this.parameterGroups, selectionCollections, GetXmlReader(xmlNodes()), false, "", this);

            // This is the only view this constructor adds, and the enter and exit handlers reach
            // it through viewList[0].
            viewList.Add(myViewController);
            
            // TabbedView is true only when the list holds more than one view. With just the one
            // view added above, vN is 1 and every view gets false. A second view would make vN 2
            // and turn TabbedView on for all of them. The count is taken once, before the loop
            // starts.
            for (int vN = viewList.Count, i = 0; i < vN; ++i)
                ((SetupViewController)viewList[i]).TabbedView = (vN > 1);

            // Both handlers are removed again in Dispose.
            this.Enter += new EnterPageHandler(EnterPreferencesPage);
            // Exit uses the plain EventHandler type while Enter uses EnterPageHandler, and Dispose
            // must remove each handler with the same delegate type it was added with.
            this.Exit += new EventHandler(ExitPreferencesPage);

            // The page starts hidden; the enter handler hides the view tab and status panels but
            // does not change this page's own Visible.
            this.Visible = false;
            this.LocalTitle = "GUI.PREFERENCES";

            // This is called after LocalTitle is set and the view has been created.
            ConnectToLocalization();

            //Delete any head page browsing history so that we never saves it.
            Controller.pageName = "";
        }

        /// <summary>
        /// Runs each time the page is entered. It stops application changes from the title panel,
        /// hides the view tab and status panels, passes the entry on to the single view, and then
        /// makes the title panel's return button the active element.
        /// </summary>
        private void EnterPreferencesPage(object sender, PageEnterArgs e)
        {
            // Runs each time the Enter event fires, not just the first time, so the title panel
            // and the two panels are set up again on every entry.
            form.TitlePanel.ChangeApplicationPossible(false, false);
            form.ViewTabPanel.Visible = false;
            // ExitPreferencesPage does not make these panels visible again. The return button is
            // made active only after the view's OnEnter, so it is the last SetActive call made on
            // entry.
            form.StatusPanel.Visible = false;
            ((ViewController)viewList[0]).OnEnter();
            ((ViewController)viewList[0]).activeElementManager.SetActive(form.TitlePanel.ReturnButton);
        }

        /// <summary>
        /// Passes the exit on to the first view. viewList[0] exists once the constructor has run,
        /// since the constructor always adds one view.
        /// </summary>
        private void ExitPreferencesPage(object sender, EventArgs e)
        {
            ((ViewController)viewList[0]).OnExit();
        }

        /// <summary>
        /// Follows the .NET Dispose(bool) pattern, where disposing is true for a call through
        /// Dispose() and false when called from a finalizer. This method undoes only the two event
        /// subscriptions; it does not dispose the view controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on an explicit dispose.
            if (disposing)
            {
                // A new delegate for the same target and method compares equal to the one added in
                // the constructor, so these lines remove the handlers attached there. Any handler
                // added to the constructor needs a matching removal here.
                this.Enter -= new EnterPageHandler(EnterPreferencesPage);
                this.Exit -= new EventHandler(ExitPreferencesPage);
            }
            // The base class is disposed on both paths, whether disposing is true or false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads one child element of the saved Preferences element. Only Type is read into a
        /// field.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            // Taken once before the switch, because after the Read in the Type case the reader
            // sits on the element's content, where Name no longer gives the element name.
            string elementName = xmlReader.Name;

            // The match is case-sensitive, so an element written as "type" goes to DiscardTag.
            switch (elementName)
            {
                case "Type":
                    // Moves from the Type start tag to its content, so that Value holds the stored
                    // text.
                    xmlReader.Read();
                    // An empty Type element, or any text other than "Standard", is overwritten by
                    // the check below.
                    type = xmlReader.Value;
                    // Any stored text other than "Standard" is replaced. So whenever a Type
                    // element is read, type ends up as "Standard"; a saved value of "Custom", for
                    // example, comes back as "Standard".
                    if (type != "Standard")
                        type = "Standard";
                    // Only one Read is done in this case, so the reader is left on the Type
                    // content when control returns to the caller.
                    break;
                // Every element name other than Type is handed to DiscardTag together with its
                // name.
                default:
                    DiscardTag(xmlReader, elementName);
                    break;
            }
        }

        /// <summary>
        /// Writes a Preferences element holding one Type element. These names match the
        /// "Preferences" passed to ParseObject in the constructor and the "Type" case in
        /// ParseElement, so renaming either one on only the write side or the read side stops the
        /// saved type from being read back.
        /// </summary>
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("Preferences");
            // Whatever value type holds is written as is. After a Type element has been read, that
            // value is always "Standard".
            xmlTextWriter.WriteElementString("Type", type);
            // WriteElementString writes the Type start tag, text and end tag in one call, so this
            // closes only the Preferences element.
            xmlTextWriter.WriteEndElement();
        }
    }
}
