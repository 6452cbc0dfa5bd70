/*
 * Declares one event-type enumeration for each kind of persistent data object: project, source,
 * receiver, relation, user, preferences, template, template folder, transducer and transducer
 * database. Every member has an explicit integer, so its value comes from that assignment and not
 * from where it sits in the list. Several enums reuse member names with different numbers. For
 * example, AnnotationAdded is 8 for projects, 5 for sources and receivers, and 9 for templates, so
 * an integer from one enum must not be read as another enum's member.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application {
        public enum PersistentDataProjectEventType {
            Created = 0,
            Renamed = 1,
            /// <summary>
            /// AnnotationAdded is declared third but numbered 8. Created, Renamed and
            /// AnnotationDeleted therefore keep 0, 1 and 2, and the explicit value decides the
            /// number.
            /// </summary>
            AnnotationAdded = 8,
            AnnotationDeleted = 2,
            AnnotationDirectlyDeleted = 3,
            TemplateTypeChanged = 4,
            TemplateTypeNameChanged = 5,
            TemplatePathChanged = 6,
            LastTaskChanged = 7,
            /// <summary>
            /// The source, receiver and relation members follow on from 9 to 16, after
            /// LastTaskChanged = 7 and AnnotationAdded = 8, so project values run 0 to 16 without
            /// gaps.
            /// </summary>
            SourceAdded = 9,
            SourceDeleted = 10,
            SourceDirectlyDeleted = 11,
            ReceiverAdded = 12,
            ReceiverDeleted = 13,
            ReceiverDirectlyDeleted = 14,
            RelationAdded = 15,
            RelationDeleted = 16,
        }
        /// <summary>
        /// Source events have the same member names and numbers as PersistentDataReceiverEventType.
        /// They are still separate types, so moving a value between them needs an explicit cast.
        /// </summary>
        public enum PersistentDataSourceEventType {
            Created = 0,
            CreationCompleted = 1,
            Renamed = 2,
            AnnotationDeleted = 3,
            AnnotationDirectlyDeleted = 4,
            AnnotationAdded = 5,
            LocationChanged = 6,
            Temporary = 7,
        }
        public enum PersistentDataReceiverEventType {
            Created = 0,
            CreationCompleted = 1,
            Renamed = 2,
            AnnotationDeleted = 3,
            AnnotationDirectlyDeleted = 4,
            AnnotationAdded = 5,
            LocationChanged = 6,
            Temporary = 7,
        }
        /// <summary>
        /// For relation events, Excluded and Temporary take 1 and 2, and the three annotation
        /// members then use 3 to 5, as in the source and receiver enums.
        /// </summary>
        public enum PersistentDataRelationEventType {
            Created = 0,
            Excluded = 1,
            Temporary = 2,
            AnnotationDeleted = 3,
            AnnotationDirectlyDeleted = 4,
            AnnotationAdded = 5,
        }
        /// <summary>
        /// User events are numbered 0 to 10. Eight of the eleven members record that a "last" item
        /// changed, such as the last job, project, template or device.
        /// </summary>
        public enum PersistentDataUserEventType {
            Created = 0,
            Renamed = 1,
            PasswordChanged = 2,
            LastJobChanged = 3,
            LastProjectChanged = 4,
            LastTemplateChanged = 5,
            LastTemplateFolderChanged = 6,
            LastMessageChanged = 7,
            LastDeviceChanged = 8,
            LastMeasStateChanged = 9,
            InitialLastMeasStateChanged = 10,
        }
        /// <summary>
        /// There is one preferences event per setting, numbered 0 to 84 without gaps. An unnumbered
        /// member added after the last one would get 85.
        /// </summary>
        public enum PersistentDataPreferencesEventType {
            IntensityChanged = 0,
            PreviewerChanged = 1,
            ColorSchemeChanged = 2,
            ProjectPrefixSelectorChanged = 3,
            ProjectPrefixChanged = 4,
            ProjectPrefixFromDateChanged = 5,
            KeyboardChanged = 6,
            DateSeparatorChanged = 7,
            DateTimeFormatChanged = 8,
            DecimalPointChanged = 9,
            BacklightOnIntensityChanged = 10,
            BackLightDimChanged = 11,
            TurnOffAfterChanged = 12,
            UILanguageChanged = 13,
            TimeZoneIndexChanged = 14,
            BackLightDimPeriodChanged = 15,
            /// <summary>
            /// These three headphone members, and the alarm members from 60 to 63, have no Changed
            /// suffix but are ordinary members of this enum.
            /// </summary>
            HeadphoneOutput = 16,
            HeadphoneGainInput = 17,
            HeadphoneGainAnnotation = 18,
            PrinterUsedChanged = 19,
            PrintTopMarginChanged = 20,
            PrintLeftMarginChanged = 21,
            PrintWidthChanged = 22,
            PrintHeightChanged = 23,
            ModemEnableChanged = 24,
            HeadphoneAutomaticGainControl = 25,
            HeadphoneCompressedGain = 26,
            NoOfDecimalsChanged = 27,
            ModemInitChanged = 28,
            LANAdapterChanged = 29,
            ImageControlChanged = 30,
            DisplaySettingsChanged = 31,
            WirelessLANAccessPointChanged = 32,
            WirelessLANSecurityTypeChanged = 33,
            WirelessLANEncryptionTypeChanged = 34,
            WirelessLANEncryptionKeyChanged = 35,
            SMTPHostChanged = 36,
            SMTPPortChanged = 37,
            EMailFromChanged = 38,
            EMailToChanged = 39,
            EMailUserNameChanged = 40,
            EMailPasswordChanged = 41,
            SSLTLSChanged = 42,
            SMSAccountActiveChanged = 43,
            SMSPhoneNumberChanged = 44,
            SMSUserNameChanged = 45,
            SMS1AccountActiveChanged = 46,
            SMS1PhoneNumberChanged = 47,
            SMS1UserNameChanged = 48,
            DynDNSAccountActiveChanged = 49,
            DynDNSHostNameChanged = 50,
            DynDNSUserNameChanged = 51,
            DynDNSPasswordChanged = 52,
            NotificationChanged = 53,
            UpgradeServerChanged = 54,
            ModemModeChanged = 55,
            DialupAPNChanged = 56,
            DialupUsernameChanged = 57,
            DialupPasswordChanged = 58,
            DialupDomainChanged = 59,
            TriggerInputVoltageAlarmLimit = 60,
            InternalBatteryAlarmLimit = 61,
            FreeDiskspaceAlarmLimit = 62,
            LevelTriggerEventsAlarm = 63,
            LANConnectionTypeChanged = 64,
            LANDNSTypeChanged = 65,
            LANIPAddressChanged = 66,
            LANSubnetMaskChanged = 67,
            LANDefaultGatewayChanged = 68,
            LANPreferredDNSServerChanged = 69,
            LANAlternateDNSServerChanged = 70,
            VelocityUnitChanged = 71,
            TemperatureUnitChanged = 72,
            LengthUnitChanged = 73,
            ExternalPowerChanged = 74,
            ServerNameChanged = 75,
            PortNumberChanged = 76,
            InstanceNameChanged = 77,
            AutoConnectChanged = 78,
            DatastoreRetentionChanged = 79,
            DailyNotificationAlarm = 80,
            DailyNotificationAlarmTime = 81,
            ReportLevelNotificationAlam = 82,
            ReportLevelNotificationThresholdAlam = 83,
            PasswordProtectBZ5503Changed = 84,
        }
        /// <summary>
        /// Template events start with the same 0 to 4 members as source events, then add
        /// template-specific changes.
        /// </summary>
        public enum PersistentDataTemplateEventType {
            Created = 0,
            CreationCompleted = 1,
            Renamed = 2,
            AnnotationDeleted = 3,
            AnnotationDirectlyDeleted = 4,
            TemplateTypeChanged = 5,
            TemplateTypeNameChanged = 6,
            TemplatePathChanged = 7,
            LastTaskChanged = 8,
            /// <summary>
            /// Here AnnotationAdded is 9, after LastTaskChanged = 8, while the project enum gives
            /// the same name the value 8.
            /// </summary>
            AnnotationAdded = 9,
            IsQuickSelectChanged = 10,
        }
        /// <summary>
        /// Template folder events run 0 to 10. Folders, templates and annotations each have a
        /// separate Deleted member and DirectlyDeleted member.
        /// </summary>
        public enum PersistentDataTemplateFolderEventType {
            Created = 0,
            Renamed = 1,
            TemplateFolderDeleted = 2,
            TemplateDeleted = 3,
            AnnotationDeleted = 4,
            AnnotationDirectlyDeleted = 5,
            TemplateFolderDirectlyDeleted = 6,
            TemplateDirectlyDeleted = 7,
            AnnotationAdded = 8,
            TemplateAdded = 9,
            TemplateFolderAdded = 10
        }
        /// <summary>
        /// Transducer events keep ChangedNominalSensitivity as its own value, apart from the
        /// general Changed = 1.
        /// </summary>
        public enum PersistentDataTransducerEventType {
            Created = 0,
            Changed = 1,
            ChangedNominalSensitivity = 2,
        }
        /// <summary>
        /// Transducer database events give top and rear socket changes separate values, and
        /// SocketChanged = 3 is a further member.
        /// </summary>
        public enum PersistentDataTransducerDatabaseEventType {
            TopSocketTransducerChanged = 0,
            RearSocketTransducerChanged = 1,
            TransducerDeleted = 2,
            SocketChanged = 3,
        }
}
