/*
 * Builds one model parameter group (GroupId 34) that holds connection settings, device type and
 * serial data, event and sound-recording settings, and battery, temperature and modem-power
 * limits. The constructor creates each parameter through ParameterFactory from a public name
 * constant, a data type and an optional range or list of allowed values, localizes it through the
 * given ILocalizationManager keyed by its own name, sets enabled state, default and units, and
 * appends it to Parameters. Version is raised from 0 to 6 between blocks of additions, so the
 * group ends construction at Version 6. Other code can look parameters up through the same name
 * constants, and disposal is passed straight to the base class.
 */
#region Using directives

using System;

using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Summary description for NMTParameterGroup.
    /// </summary>
    public class NMTParameterGroup : ModelParameterGroup, IDisposable
    {
        #region Public constants

        /// <summary>
        /// The stored name carries an "Obsolete" suffix, so a lookup must use this constant; the
        /// bare word "ServerName" will not match. The next four constants follow the same pattern.
        /// </summary>
        public const string ServerNameName = "ServerNameObsolete";

        public const string PortNumberName = "PortNumberObsolete";

        public const string InstanceNameName = "InstanceNameObsolete";

        public const string AutoConnectName = "AutoConnectObsolete";

        public const string DatastoreRetentionName = "DatastoreRetentionObsolete";

        public const string BKTypeName = "BKType";

        public const string BKSubTypeName = "BKSubType";

        /// <summary>
        /// Members take the C# default values A = 0 and B = 1; BkSubTypeToChar turns them into the
        /// letters used in device type strings.
        /// </summary>
        public enum BKSubType
        {
            A,

            B,
        };

        public const string BKSerialNumberName = "BKSerialNumber";

        public const string EventTriggerTypeName = "EventTriggerType";

        public const string EventTriggerLevelName = "EventTriggerLevel";

        public const string EventMinDurationName = "EventMinDuration";

        public const string EventMaxDurationName = "EventMaxDuration";

        /// <summary>
        /// The stored name has an "NMT" prefix that the constant's own name lacks, and the next two
        /// constants follow the same pattern.
        /// </summary>
        public const string SoundRecordingModeName = "NMTSoundRecordingMode";
        
        public const string SoundRecordingQualityName = "NMTSoundRecordingQuality";

        /// <summary>
        /// Used only as a prefix: the constructor's loop appends 0 to 3, giving the four names
        /// "NMTCicTimes0" to "NMTCicTimes3".
        /// </summary>
        public const string CicTimesName = "NMTCicTimes";

        /// <summary>
        /// Maps A to 'A' and B to 'B'. Any other value throws, for example (BKSubType)2 cast from
        /// an int.
        /// </summary>
        public static char BkSubTypeToChar(BKSubType value)
        {
            switch (value)
            {
                case BKSubType.A:
                    return 'A';
                case BKSubType.B:
                    return 'B';
                default:
                    // The exception has no message and no parameter name, so a caller sees only
                    // the exception type.
                    throw new ArgumentException();
            }
        }

        public const string ShortReportDurationName = "ShortReportDuration";

        #region Version3

        public const string EventEndDurationName = "EventEndDuration";

        #endregion

        public const string BatteryLowLimitName = "BatteryLowLimit";

        public const string TemperatureHighLimitName = "TemperatureHighLimit";

        public const string PhysicalUnitName = "PhysicalUnit";

        public const string TemperatureControlledModemPowerName = "TemperatureControlledModemPower";

        public const string ModemTemperatureHighLimitName = "ModemTemperatureHighLimit";

        public const string TimeControlledModemPowerName = "TimeControlledModemPower";

        public const string ModemPowerIntervalName = "ModemPowerInterval";

        #endregion

        #region Protected methods

        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base class, so the parameters in
        /// Parameters are released however the base handles them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Parameter construction
        /// </summary>
        public NMTParameterGroup(ILocalizationManager lm) : base(lm)
        {
            // With a null manager the whole body is skipped, leaving an empty group whose GroupId
            // and Version this class never set.
            if (lm != null)
            {
                // The group is identified by this number rather than by its type, so it must not
                // be changed or reused by another group.
                GroupId = 34;

                // Each new parameter is assigned to this one variable, configured, then added.
                // Every block must call Add before the variable is reassigned.
                IParameter parameter;

                // Version 0

                this.Version = 0;

                // ServerName: String: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(ServerNameName, ParameterDataType.String);
                // The parameter's own name is the localization key, so renaming a constant changes
                // which localized text is found.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = true;
                parameter.DefaultValue = "envvm.server.example";
                this.Parameters.Add(parameter);

                // PortNumber: Int: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(PortNumberName, ParameterDataType.Int32, 0, 65535);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "80" etc.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = true;
                // The default 80 lies inside the 0..65535 domain set two lines above.
                parameter.DefaultValue = 80;
                parameter.Unit = ModelUnits.UnitNoUnit;
                parameter.UnitOutput = ModelUnits.UnitNoUnit;
                this.Parameters.Add(parameter);

                // InstanceName: String: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(InstanceNameName, ParameterDataType.String);
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = true;
                parameter.DefaultValue = "streamer";
                this.Parameters.Add(parameter);

                // BKType: Int: Unit:- Output:-
                //
                // 23xx: 2300..2399, 3650..3659, 3660..3669
                // 24xx: 2400..2499
                // 72xx: 7200..7299
                //
                parameter = ParameterFactory.CreateScalarParameter(BKTypeName, ParameterDataType.Int32, 0, 9999);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "3639" etc.
                lm.Localize(parameter, parameter.Name);
                // The device identity parameters are created disabled, unlike ServerName and
                // PortNumber in the block above.
                parameter.Enabled = false;
                parameter.DefaultValue = 3639;
                this.Parameters.Add(parameter);

                // BKSubType: EnumParameterType: Unit:- Output:-
                //
                // In BK2300: SubType 'A' = BK2309 'A' with Streamer 'C' and SubType 'B' = BK2309 'B' with Streamer 'D'
                // In BK2700: SubType determines BK2271 frequency range: 0 = 10 Hz...3,15 kHz, 1 = 4-16 Hz...5-10 kHz SpecAn modes
                //
                parameter = ParameterFactory.CreateScalarParameter(BKSubTypeName, ParameterDataType.Enum, BKSubType.A, BKSubType.B);
                // For an Enum parameter, the allowed values are the enum members passed to the
                // factory: here A and B, in that order.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                parameter.DefaultValue = BKSubType.A;
                this.Parameters.Add(parameter);

                // BKSerialNumber: ULong: Unit:- Output:-
                long bkMin = 0;
                // The bound 9999999999 has ten digits and exceeds Int32.MaxValue (2147483647), so
                // both bounds are long and the parameter uses Int64.
                long bkMax = 9999999999;
                parameter = ParameterFactory.CreateScalarParameter(BKSerialNumberName, ParameterDataType.Int64, bkMin, bkMax);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "1234567890" etc.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                parameter.DefaultValue = 1234567890;
                this.Parameters.Add(parameter);

                // Version 1

                this.Version = 1;

                // EventTriggerType: EnumParameterType: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(EventTriggerTypeName, ParameterDataType.Enum,
                    EventTriggerType.Spl, EventTriggerType.Leq, EventTriggerType.Spl2, EventTriggerType.Leq2);
                // No DefaultValue is assigned here, so the starting value is whatever the factory
                // or base type gives an Enum parameter.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                this.Parameters.Add(parameter);

                // EventTriggerLevel: Short: Unit:dB Output:dB
                parameter = ParameterFactory.CreateScalarParameter(EventTriggerLevelName, ParameterDataType.Int16);
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                parameter.Unit = ModelUnits.UnitdB;
                parameter.UnitOutput = ModelUnits.UnitdB;
                this.Parameters.Add(parameter);

                // EventMinDuration: Short: Unit:s Output:s
                parameter = ParameterFactory.CreateScalarParameter(EventMinDurationName, ParameterDataType.Int16, (Int16)0, Int16.MaxValue);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "5" etc.
                lm.Localize(parameter, parameter.Name);
                // The 0..Int16.MaxValue range caps the duration at 32767 s, about 9 h 6 min.
                parameter.Enabled = false;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Units;
                this.Parameters.Add(parameter);


                // EventMaxDuration: Short: Unit:s Output:s
                parameter = ParameterFactory.CreateScalarParameter(EventMaxDurationName, ParameterDataType.Int16, (Int16)0, Int16.MaxValue);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "10000" etc.
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Units;
                this.Parameters.Add(parameter);

                // SoundRecordingMode: EnumParameterType: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(SoundRecordingModeName, ParameterDataType.Enum,
                    // Note: Order and values must correspond with Streamer Application definitions
                    NMTSoundRecordingMode.Off, NMTSoundRecordingMode.EventReport,
                    NMTSoundRecordingMode.ShortReport, NMTSoundRecordingMode.Continuous);
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = false;
                this.Parameters.Add(parameter);

                // SoundRecordingQuality: EnumParameterType: Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(SoundRecordingQualityName, ParameterDataType.Enum,
                    NMTSoundRecordingQuality.Listening, NMTSoundRecordingQuality.Analysis);
                // Enabled is set before Localize here, the reverse of the neighbouring blocks.
                // Each call sets its own property, so the order has no visible effect in this
                // code.
                parameter.Enabled = false;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // CicTimesN: TimeParameterType: Unit:- Output:- s, min, h, d
                for (int i = 0; i < 4; i++)
                {
                    // Each pass builds a name from the prefix and the loop index: i = 2 gives
                    // "NMTCicTimes2". All four are TimeSpan parameters created disabled.
                    parameter = ParameterFactory.CreateScalarParameter(CicTimesName + i.ToString(), ParameterDataType.TimeSpan);
                    lm.Localize(parameter, parameter.Name);
                    parameter.Enabled = false;
                    this.Parameters.Add(parameter);        
                }
        
                // ShortReportDuration: Short: Unit:s Output:s
                parameter = ParameterFactory.CreateScalarParameter(ShortReportDurationName, ParameterDataType.Int16, (Int16)0, Int16.MaxValue);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "300" etc.
                lm.Localize(parameter, parameter.Name);
                // Like the event durations, the short report duration is stored in seconds and
                // limited to 0..32767 s.
                parameter.Enabled = false;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Units;
                this.Parameters.Add(parameter);

                // Version 2

                this.Version = 2;

                // EventEndDuration: Short: Unit:s Output:s
                parameter = ParameterFactory.CreateScalarParameter(EventEndDurationName, ParameterDataType.Int16, (Int16)0, Int16.MaxValue);
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in "5" etc.
                lm.Localize(parameter, parameter.Name);
                // EventEndDuration is the only parameter added while Version is 2.
                parameter.Enabled = false;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Units;
                this.Parameters.Add(parameter);

                // Version 3

                this.Version = 3;

                // AutoConnect: EnumParameterType Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(AutoConnectName, ParameterDataType.Enum, NMTAutoConnect.Yes, NMTAutoConnect.No);
                // AutoConnect is added at Version 3, even though its name constant is declared
                // with the connection names. It is enabled and defaults to Yes.
                parameter.Enabled = true;
                parameter.DefaultValue = NMTAutoConnect.Yes;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // Version 4

                this.Version = 4;

                // PhysicalUnit: EnumParameterType Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(PhysicalUnitName, ParameterDataType.Enum,
                    PhysicalUnit.SI, PhysicalUnit.USUK);
                lm.Localize(parameter, parameter.Name);
                // PhysicalUnit is enabled and defaults to SI, the first of its two allowed values.
                parameter.Enabled = true;
                parameter.DefaultValue = Application.PhysicalUnit.SI;
                this.Parameters.Add(parameter);

                // BatteryLowLimit: Double: Unit:V Output:V
                parameter = ParameterFactory.CreateScalarParameter(BatteryLowLimitName, ParameterDataType.Double, 10.0, 15.0);
                // The limit is held in volts within 10.0..15.0, and the default 11.9 V lies in
                // that range.
                parameter.Enabled = true;
                parameter.DefaultValue = 11.9;
                parameter.Unit = ModelUnits.UnitV;
                parameter.UnitOutput = ModelUnits.UnitV;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // TemperatureHighLimit: Double: Unit: K Output: C
                parameter = ParameterFactory.CreateScalarParameter(TemperatureHighLimitName, ParameterDataType.Double, 303.15, 353.15);
                // The value is stored in kelvin but shown in Celsius: 303.15..353.15 K is 30..80
                // °C, and the default 333.15 K is 60 °C.
                parameter.Enabled = true;
                parameter.DefaultValue = 333.15;
                parameter.Unit = ModelUnits.UnitKelvin;
                parameter.UnitOutput = ModelUnits.UnitCelsius;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // ModemTemperatureHighLimit: Double: Unit: K Output: C
                parameter = ParameterFactory.CreateScalarParameter(ModemTemperatureHighLimitName, ParameterDataType.Double, 303.15, 353.15);
                // The modem limit uses the same 30..80 °C range as the general temperature limit,
                // but its default is 323.15 K, which is 50 °C.
                parameter.Enabled = true;
                parameter.DefaultValue = 323.15;
                parameter.Unit = ModelUnits.UnitKelvin;
                parameter.UnitOutput = ModelUnits.UnitCelsius;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // ModemPowerInterval: Int: Unit:s Output:d
                parameter = ParameterFactory.CreateScalarParameter(ModemPowerIntervalName, ParameterDataType.Int32, 86400, 604800);
                // The interval is stored in seconds and shown in days: 86400..604800 s is 1..7
                // days, and the default 259200 s is 3 days.
                parameter.Enabled = true;
                parameter.DefaultValue = 259200;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Unitd;
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in 86400 etc.
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // Version 5

                this.Version = 5;

                // TemperatureControlledModemPower: EnumParameterType Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(TemperatureControlledModemPowerName, ParameterDataType.Enum, YesNo.Yes, YesNo.No);
                // Temperature-controlled modem power defaults to No.
                parameter.Enabled = true;
                parameter.DefaultValue = YesNo.No;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // TimeControlledModemPower: EnumParameterType Unit:- Output:-
                parameter = ParameterFactory.CreateScalarParameter(TimeControlledModemPowerName, ParameterDataType.Enum, YesNo.Yes, YesNo.No);
                // Time-controlled modem power defaults to Yes, so with both defaults the
                // ModemPowerInterval added at Version 4 is the active control.
                parameter.Enabled = true;
                parameter.DefaultValue = YesNo.Yes;
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);

                // Version 6

                this.Version = 6;

                // DatastoreRetention: Int: Unit:s Output:d
                parameter = ParameterFactory.CreateScalarParameter(DatastoreRetentionName, ParameterDataType.Int32, 86400*10, 86400*30);
                // The bounds are written as multiples of a day in seconds: 86400*10 = 864000 s and
                // 86400*30 = 2592000 s give 10..30 days, well within Int32.
                parameter.Enabled = true;
                // The default 86400*15 = 1296000 s is shown as 15 days through the Unitd output
                // unit.
                parameter.DefaultValue = 86400*15;
                parameter.Unit = ModelUnits.Units;
                parameter.UnitOutput = ModelUnits.Unitd;
                parameter.ValueDomain.EnableLocalization = false; // No localization to avoid thousands separator in 864000 etc.
                lm.Localize(parameter, parameter.Name);
                this.Parameters.Add(parameter);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The finalizer passes false so that disposal on the finalizer thread is marked as not
        /// coming from an explicit Dispose call.
        /// </summary>
        ~NMTParameterGroup()
        {
            Dispose(false);
        }

        /// <summary>
        /// Overrides the load hook with no action, so any saved version passed in is ignored by
        /// this group.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        #endregion
    }
}
