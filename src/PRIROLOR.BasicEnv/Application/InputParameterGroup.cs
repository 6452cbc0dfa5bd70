/*
 * Builds, for one channel of an instrument, its set of input parameters and brings parameters
 * loaded from older saved layouts up to date. Those parameters are the input socket, sound field,
 * sensitivity, range, channel choice, and windscreen correction and auto-detect settings for each
 * microphone type. The constructor adds every parameter in a fixed order while stepping Version
 * from 0 to 11. Each parameter is added while Version holds the same number that SetupLoaded later
 * tests with savedVersion < n to fill it in. For channel 2 every parameter name gets the suffix
 * "-Ch2", and RemoveAutoLocalization strips it again to reach the key that parameter was localized
 * under.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Group of parameters describeng the input settings of an instrument.
    /// </summary>
    public class InputParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base class; the finalizer at the end
        /// of the class calls it with false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Base names of the parameters. The constructor appends channelName to each to form the
        /// stored name, and the same constants are the keys for the Parameters lookups in
        /// SetupLoaded and for the switch in RemoveAutoLocalization.
        /// </summary>
        public const string InputName = "Input";
        public const string SensitivityName = "Sensitivity";
        public const string SoundFieldName = "SoundField";

        // Obsolete parameter in version 0, replaced by WindScreenCorrection (for Driver Version4.xx and higher)
        public const string WindScreenCorrectionObsoleteName = "WindScreenCorrectionObsolete";

        // Obsolete parameter in version 1 for microphone type 4189, 4191, 4193 (Diver Version 4.x to 5.3.2)
        public const string WindScreenCorrectionObsolete2Name = "WindScreenCorrectionObsolete2";
        /// <summary>
        /// Combined correction parameter offering every windscreen value; SetupLoaded fills it from
        /// one of the two obsolete parameters when the saved layout is older than version 5.
        /// </summary>
        public const string WindScreenCorrectionName = "WindScreenCorrection";
        /// <summary>
        /// Whole-input auto-detect switch offering Off and On, localized with the channel-suffixed
        /// name.
        /// </summary>
        public const string WindScreenAutoDetectName = "WindScreenAutoDetect";
        /// <summary>
        /// Correction parameter whose only choice is NoCorrection.
        /// </summary>
        public const string WindScreenCorrectionUnknownName = "WindScreenCorrectionUnknown";

        // Type = "4189" Note the SE Version of this Microphone has same serial number as 4190 but the 3rd digit is an 8 or a 9
        public const string WindScreenCorrection4189Name = "WindScreenCorrection4189";
        public const string WindScreenCorrection4190Name = "WindScreenCorrection4190";
        public const string WindScreenCorrection4191Name = "WindScreenCorrection4191";
        public const string WindScreenCorrection4193Name = "WindScreenCorrection4193";
        public const string WindScreenCorrection49520Name = "WindScreenCorrection49520";
        public const string WindScreenCorrection4184A90Name = "WindScreenCorrection4184A90";
        public const string WindScreenCorrection4184A0Name = "WindScreenCorrection4184A0";

        // Type = "4952" Note the SE Version of this Microphone has same serial number has 495290 but the 4th digit is an 8 or a 9
        public const string WindScreenCorrection495290Name = "WindScreenCorrection495290";

        // Type = "4950"
        public const string WindScreenCorrection4950Name = "WindScreenCorrection4950";

        // Type = "4939"
        public const string WindScreenCorrection4939Name = "WindScreenCorrection4939";

        // Type = "4197"
        public const string WindScreenCorrection4197Name = "WindScreenCorrection4197";

        // Type = "4181"
        public const string WindScreenCorrection4181Name = "WindScreenCorrection4181";


        /// <summary>
        /// Auto-detect switches per microphone type; all offer Off and On except the 4950 one,
        /// which offers only Off.
        /// </summary>
        public const string WindScreenAutoDetect4189Name = "WindScreenAutoDetect4189";
        public const string WindScreenAutoDetect4190Name = "WindScreenAutoDetect4190";
        public const string WindScreenAutoDetect4191Name = "WindScreenAutoDetect4191";
        public const string WindScreenAutoDetect4193Name = "WindScreenAutoDetect4193";
        public const string WindScreenAutoDetect49520Name = "WindScreenAutoDetect49520";
        public const string WindScreenAutoDetect4184A90Name = "WindScreenAutoDetect4184A90";
        public const string WindScreenAutoDetect4184A0Name = "WindScreenAutoDetect4184A0";

        // Type = "4952" Note the SE Version of this Microphone has same serial number has 495290 but the 4th digit is an 8 or a 9
        public const string WindScreenAutoDetect495290Name = "WindScreenAutoDetect495290";

        // Type = "4950"
        public const string WindScreenAutoDetect4950Name = "WindScreenAutoDetect4950";

        // Type = "4197"
        public const string WindScreenAutoDetect4197Name = "WindScreenAutoDetect4197";

        // Type = "4181"
        public const string WindScreenAutoDetect4181Name = "WindScreenAutoDetect4181";

        // Type = "4939"
        public const string WindScreenAutoDetect4939Name = "WindScreenAutoDetect4939";

        /// <summary>
        /// Channel offers Ch1 and Ch2, ChannelUsed has choices that depend on the instrument type,
        /// and RangeSetting offers Low and High with High as its default.
        /// </summary>
        public const string ChannelName = "Channel";
        public const string ChannelUsedName = "ChannelUsed";
        public const string RangeSettingName = "RangeSetting";

        /// <summary>
        /// Immutable list of possible choices for those parameters that are defined as booleans (to make them appear
        /// graphically in a nice way on the browser).
        /// </summary>
        private readonly object[] booleanList = new object[] { false, true };

        /// <summary>
        /// Suffix appended to every parameter name: empty for channel 1 and "-Ch2" for any other
        /// channel. It is set once in the constructor, and RemoveAutoLocalization and SetupLoaded
        /// use it to rebuild the same names.
        /// </summary>
        private string channelName = "";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="lm">The ILocalizationManager used to localize links to given localization keys</param>
        public InputParameterGroup(ILocalizationManager lm, bool validation, InstrumentTypes instrumentType, TChannels channel)
            : this(lm, validation, instrumentType, channel, false)
        {
        }



        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="lm">The ILocalizationManager used to localize links to given localization keys</param>
        /// <param name="instrumentType">to define which input parameters are used</param>
        /// <param name="channel">to define which channel of the instrument uses these parameters</param>
        /// <param name="twoChannels">set to true if two channels are needed</param>
        public InputParameterGroup(ILocalizationManager lm, bool validation, InstrumentTypes instrumentType, TChannels channel, bool twoChannels)
            : base(lm)
        {
            // Only Ch1 selects the first group id and leaves names unsuffixed; every other
            // TChannels value is treated as channel 2, so Ch2 gives names such as
            // "Sensitivity-Ch2".
            if (channel == TChannels.Ch1)
                GroupId = (int)ParameterGroupId.InputParameterGroupId;
            else
            {
                // The channel 2 group id keeps the two channel groups apart, while the suffix
                // keeps their parameter names apart.
                GroupId = (int)ParameterGroupId.InputParameterGroupIdChannel2;
                channelName = "-Ch2";
            }
            Version = 0;         // Reset to make sure, we set all defaults in the right manner

            // One variable is reused for every parameter. Each block creates a new parameter,
            // optionally localizes it and sets Value or DefaultValue, then adds it, so any setting
            // must happen before target is reassigned.
            IParameter target = null;
            switch (instrumentType)
            {
                // Unknown, 2250 and 2270 share one input list with TopSocket, Direct and Unknown.
                case InstrumentTypes.TypeUnknown:				// Intentional fall-through
                case InstrumentTypes.Type2250:					// Intentional fall-through
                case InstrumentTypes.Type2270:
                    {
                        target = ParameterFactory.CreateScalarParameter(
                            InputName + channelName,
                            ParameterDataType.Enum, new object[] { InputEnum.TopSocket, InputEnum.Direct, InputEnum.Unknown });
                        break;
                    }
                // Both light variants get the same list without Direct.
                case InstrumentTypes.Type2250Light:                 // Intentional fall-through
                case InstrumentTypes.Type2250MatronLight:
                    {
                        target = ParameterFactory.CreateScalarParameter(
                            InputName + channelName,
                            ParameterDataType.Enum, new object[] { InputEnum.TopSocket, InputEnum.Unknown });
                        break;
                    }
            }

            // Input is localized under its channel-suffixed name, so RemoveAutoLocalization
            // handles it in its default branch.
            lm.Localize(target, InputName + channelName);
            Parameters.Add(target);



            // SoundField offers FreeField and DifuseField and is also localized with the suffixed
            // name.
            target = ParameterFactory.CreateScalarParameter(
                SoundFieldName + channelName,
                ParameterDataType.Enum, new object[] { SoundField.FreeField, SoundField.DifuseField });

            lm.Localize(target, SoundFieldName + channelName);
            Parameters.Add(target);

            // Sensitivity is a single-precision value with dB as both its unit and its output
            // unit. It is localized under the base name, so channel 2 shares channel 1's key here,
            // unlike Input and SoundField.
            target = ParameterFactory.CreateScalarParameter(
                SensitivityName + channelName,
                ParameterDataType.Single);
            target.UnitOutput = ModelUnits.UnitdB;
            target.Unit = ModelUnits.UnitdB;
            lm.Localize(target, SensitivityName);
            Parameters.Add(target);

            // The version 0 correction is created and added but not localized. SetupLoaded copies
            // its value into WindScreenCorrection for layouts saved before version 1.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrectionObsoleteName + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650, WindScreenCorrection.UA1404 });
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetectName + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetectName + channelName);
            Parameters.Add(target);
            // The parameters added from here until Version becomes 2 correspond to the
            // savedVersion < 1 block in SetupLoaded.
            Version = 1;

            // Four-choice correction, not localized. SetupLoaded copies it into
            // WindScreenCorrection for layouts saved under versions 1 to 4.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrectionObsolete2Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650, WindScreenCorrection.UA1404, WindScreenCorrection.UA1679 });
            Parameters.Add(target);

            // Per-type corrections: 4189 offers NoCorrection, UA1650 and UA1404, while 4191 and
            // 4193 offer only NoCorrection and UA1650. Each is localized under its base name.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4189Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650, WindScreenCorrection.UA1404 });
            lm.Localize(target, WindScreenCorrection4189Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4191Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650 });
            lm.Localize(target, WindScreenCorrection4191Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4193Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650 });
            lm.Localize(target, WindScreenCorrection4193Name);
            Parameters.Add(target);

            // This type and 495290 offer UA1679 as their only choice, so their value cannot
            // be switched off.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection49520Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.UA1679 });
            lm.Localize(target, WindScreenCorrection49520Name);
            Parameters.Add(target);


            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection495290Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.UA1679 });
            lm.Localize(target, WindScreenCorrection495290Name);
            Parameters.Add(target);

            // Auto-detect switches for the same five types, all Off and On; SetupLoaded sets each
            // to Off for layouts saved before version 1.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4189Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4189Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4191Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4191Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4193Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4193Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect49520Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect49520Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect495290Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect495290Name);
            Parameters.Add(target);
            // The parameter added at version 2 is filled by the savedVersion < 2 block.
            Version = 2;

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrectionUnknownName + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection });
            lm.Localize(target, WindScreenCorrectionUnknownName);
            Parameters.Add(target);
            // Version 3 adds the 4950 pair: its auto-detect has Off as its only choice, and its
            // correction offers NoCorrection or UA0237.
            Version = 3;

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4950Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off });
            lm.Localize(target, WindScreenAutoDetect4950Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4950Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA0237 });
            lm.Localize(target, WindScreenCorrection4950Name);
            Parameters.Add(target);
            Version = 4;
            // Version 4 adds no parameter, so the value moves straight on to 5, where
            // WindScreenCorrection is added. SetupLoaded's range of versions 1 to 4 ends just
            // below this number.
            Version = 5;
            // Combined correction parameter covering every windscreen value NoCorrection through
            // UA1070. It is localized with the channel-suffixed name, unlike the per-type
            // parameters, which use the base name.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrectionName + channelName,
                ParameterDataType.Enum,
                new object[]
                                    {
                                        WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650,
                                        WindScreenCorrection.UA1404, WindScreenCorrection.UA1679,
                                        WindScreenCorrection.UA0237, WindScreenCorrection.UA0781,
                                        WindScreenCorrection.UA1070
                                    });
            // Localized with the suffixed name, so RemoveAutoLocalization treats it in its default
            // branch.
            lm.Localize(target, WindScreenCorrectionName + channelName);
            Parameters.Add(target);
            // Version 6 adds Channel and ChannelUsed; SetupLoaded has no savedVersion < 6 block,
            // so these two are not filled in on upgrade.
            Version = 6;

            // Channel offers both Ch1 and Ch2 whichever channel this group belongs to, and is
            // localized under the base name.
            target = ParameterFactory.CreateScalarParameter(
                ChannelName + channelName,
                ParameterDataType.Enum,
                new object[]
                        {
                            TChannels.Ch1, TChannels.Ch2
                        });
            lm.Localize(target, ChannelName);
            Parameters.Add(target);

            // A 2270 with twoChannels offers Channel1, Channel2 and BothChannels and starts at
            // BothChannels. A 2270 without it offers Channel1 and Channel2 and starts at Channel1.
            // Every other instrument type offers only Channel1.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                if (twoChannels)
                {
                    target = ParameterFactory.CreateScalarParameter(
                        ChannelUsedName + channelName,
                        ParameterDataType.Enum,
                        new object[]
                            {
                                ChannelUsed.Channel1, ChannelUsed.Channel2, ChannelUsed.BothChannels
                            });
                    target.Value = ChannelUsed.BothChannels;
                }
                else
                {
                    target = ParameterFactory.CreateScalarParameter(
                        ChannelUsedName + channelName,
                        ParameterDataType.Enum,
                        new object[]
                            {
                                ChannelUsed.Channel1, ChannelUsed.Channel2
                            });
                    target.Value = ChannelUsed.Channel1;
                }
            }
            else
            {
                target = ParameterFactory.CreateScalarParameter(
                    ChannelUsedName + channelName,
                    ParameterDataType.Enum,
                    new object[]
                        {
                            ChannelUsed.Channel1
                        });
                target.Value = ChannelUsed.Channel1;
            }

            // All three branches share this localization under the base name and this single add.
            lm.Localize(target, ChannelUsedName);
            Parameters.Add(target);
            // Version 7 adds the 4190 pair with the same choices as 4189; it is filled by the
            // savedVersion < 7 block.
            Version = 7;
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4190Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA1650, WindScreenCorrection.UA1404 });
            lm.Localize(target, WindScreenCorrection4190Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4190Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4190Name);
            Parameters.Add(target);
            Version = 8;

            // RangeSetting defaults to High. SetupLoaded copies this DefaultValue into Value for
            // layouts saved before version 8, so changing the default here also changes what
            // upgraded layouts receive.
            target = ParameterFactory.CreateScalarParameter(
                RangeSettingName + channelName,
                ParameterDataType.Enum,
                new object[] { RangeSetting.Low, RangeSetting.High });
            target.DefaultValue = RangeSetting.High;
            lm.Localize(target, RangeSettingName + channelName);
            Parameters.Add(target);

            // Version 9 adds the 4197 and 4939 pairs; both corrections offer NoCorrection or
            // UA0781.
            Version = 9;

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4197Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA0781 });
            lm.Localize(target, WindScreenCorrection4197Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4939Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA0781 });
            lm.Localize(target, WindScreenCorrection4939Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4939Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4939Name);
            // Default and current value are both set to Off here, the same value SetupLoaded
            // assigns to this switch for layouts saved before version 9.
            target.DefaultValue = WindScreenAutoDetect.Off;
            target.Value = target.DefaultValue;
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4197Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4197Name);
            target.DefaultValue = WindScreenAutoDetect.Off;
            target.Value = target.DefaultValue;
            Parameters.Add(target);
            // Version 10 adds the 4181 pair, with the same choices and Off default as 4197.
            Version = 10;

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4181Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.NoCorrection, WindScreenCorrection.UA0781 });
            lm.Localize(target, WindScreenCorrection4181Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4181Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4181Name);
            target.DefaultValue = WindScreenAutoDetect.Off;
            target.Value = target.DefaultValue;
            Parameters.Add(target);
            // Version 11 is the final value the constructor leaves, and the parameters after it
            // are filled by the savedVersion < 11 block.
            Version = 11;

            // Both 4184 variants offer only UA1070. SetupLoaded assigns that same value on
            // upgrade.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4184A0Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.UA1070 });
            lm.Localize(target, WindScreenCorrection4184A0Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenCorrection4184A90Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenCorrection.UA1070 });
            lm.Localize(target, WindScreenCorrection4184A90Name);
            Parameters.Add(target);

            // Auto-detect for both 4184 variants offers Off and On and, like the other per-type
            // parameters, is localized by base name.
            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4184A0Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4184A0Name);
            Parameters.Add(target);

            target = ParameterFactory.CreateScalarParameter(
                WindScreenAutoDetect4184A90Name + channelName,
                ParameterDataType.Enum,
                new object[] { WindScreenAutoDetect.Off, WindScreenAutoDetect.On });
            lm.Localize(target, WindScreenAutoDetect4184A90Name);
            Parameters.Add(target);
        }

        /// <summary>
        /// Undoes localization for every parameter, passing the same key the constructor used for
        /// it. The count is read once before the loop.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            for (int i = Parameters.Count, j = 0; j < i; j++)
            {
                IParameter parameter = Parameters[j];
                string parameterName = parameter.Name;
                // The guard is needed because string.Replace throws ArgumentException when the
                // value to replace is empty, as it is for channel 1. For channel 2,
                // "WindScreenCorrection4190-Ch2" becomes "WindScreenCorrection4190".
                if (channelName != "")
                {
                    parameterName = parameterName.Replace(channelName, "");
                }

                // Names listed here were localized under their base name, or for the two obsolete
                // parameters only created under it, so the stripped name is passed. Input,
                // SoundField, WindScreenAutoDetect, WindScreenCorrection and RangeSetting were
                // localized with the suffixed name and fall to the default branch. A new parameter
                // must be listed here or not to match the key chosen in the constructor.
                switch (parameterName)
                {
                    case SensitivityName:
                    case WindScreenCorrectionObsoleteName:
                    case WindScreenCorrectionObsolete2Name:
                    case WindScreenCorrection4189Name:
                    case WindScreenCorrection4191Name:
                    case WindScreenCorrection4193Name:
                    case WindScreenCorrection49520Name:
                    case WindScreenCorrection495290Name:
                    case WindScreenAutoDetect4189Name:
                    case WindScreenAutoDetect4191Name:
                    case WindScreenAutoDetect4193Name:
                    case WindScreenAutoDetect49520Name:
                    case WindScreenAutoDetect495290Name:
                    case WindScreenCorrectionUnknownName:
                    case WindScreenAutoDetect4950Name:
                    case WindScreenCorrection4950Name:
                    case ChannelName:
                    case ChannelUsedName:
                    case WindScreenCorrection4190Name:
                    case WindScreenAutoDetect4190Name:
                    case WindScreenCorrection4197Name:
                    case WindScreenCorrection4939Name:
                    case WindScreenAutoDetect4197Name:
                    case WindScreenAutoDetect4939Name:
                    case WindScreenAutoDetect4181Name:
                    case WindScreenCorrection4181Name:
                    case WindScreenCorrection4184A0Name:
                    case WindScreenCorrection4184A90Name:
                    case WindScreenAutoDetect4184A0Name:
                    case WindScreenAutoDetect4184A90Name:
                        // Passes the stripped name, the key these parameters were localized under.
                        lm.RemoveAutoLocalization(parameter, parameterName);
                        break;

                    default:
                        // Passes the full stored name, which for channel 2 still carries the
                        // suffix.
                        lm.RemoveAutoLocalization(parameter, parameter.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Receives the version the loaded group was saved under, and each block runs when
        /// savedVersion is below the Version at which its parameters were added. For example,
        /// savedVersion 0 runs every block except the 1-to-4 one, savedVersion 8 runs only the &lt;
        /// 9, &lt; 10 and &lt; 11 blocks, and savedVersion 11 runs none. Lookups combine base name
        /// and channelName, so each group touches only its own channel's parameters.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
            // Serializer has reloaded a parameter group, and the version is 
            // smaller than what introduced new properties. Thus, serializer will just leave 
            // those new parameters with their default values -> We need to put meaningful values in there

            if (savedVersion < 1)
            {
                // New parameters introduced: WindScreenCorrection, WindScreenAutoDetect
                Parameters[WindScreenCorrectionName + channelName].Value = Parameters[WindScreenCorrectionObsoleteName + channelName].Value;
                // Driver Version? to 5.3.2
                Parameters[WindScreenCorrection4189Name + channelName].Value = WindScreenCorrection.NoCorrection;
                // The 4191 and 4193 corrections start at NoCorrection, one of their two choices.
                Parameters[WindScreenCorrection4191Name + channelName].Value = WindScreenCorrection.NoCorrection;
                Parameters[WindScreenCorrection4193Name + channelName].Value = WindScreenCorrection.NoCorrection;
                // These two types only allow UA1679, so they are set to that single allowed
                // choice rather than to off.
                Parameters[WindScreenCorrection49520Name + channelName].Value = WindScreenCorrection.UA1679;
                Parameters[WindScreenCorrection495290Name + channelName].Value = WindScreenCorrection.UA1679;

                // All five per-type auto-detect switches added at version 1 start at Off.
                Parameters[WindScreenAutoDetect4189Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect4191Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect4193Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect49520Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect495290Name + channelName].Value = WindScreenAutoDetect.Off;
            }

            if (savedVersion < 2)
            {
                // New parameters introduced: WindScreenCorrectionUnknown
                Parameters[WindScreenCorrectionUnknownName + channelName].Value = WindScreenCorrection.NoCorrection;
            }

            if (savedVersion < 3)
            {
                // The 4950 correction gets NoCorrection, one of its two choices, and its
                // auto-detect gets Off, its only choice.
                Parameters[WindScreenCorrection4950Name + channelName].Value = WindScreenCorrection.NoCorrection;
                Parameters[WindScreenAutoDetect4950Name + channelName].Value = WindScreenAutoDetect.Off;
            }

            // This block never overlaps with the savedVersion < 1 block. Version 0 takes its
            // correction from the first obsolete parameter and versions 1 to 4 from the second, so
            // savedVersion 3 copies WindScreenCorrectionObsolete2. From version 5 on, the loaded
            // combined value is kept.
            if (savedVersion >= 1 && savedVersion < 5)
            {
                // WindScreenCorrection was introuduced in version 5. 
                // This load tells how to setup the parameter loaded from previous versions of this firmware
                // WindScreenCorrectionObsolete2 is not kept in sync with WindScreenCorrection before it becomes visible in driver version 5.0 
                Parameters[WindScreenCorrectionName + channelName].Value = Parameters[WindScreenCorrectionObsolete2Name + channelName].Value;
            }

            if (savedVersion < 7)
            {
                // The 4190 pair gets the same upgrade values as the 4189 pair received for version
                // 1.
                Parameters[WindScreenCorrection4190Name + channelName].Value = WindScreenCorrection.NoCorrection;
                Parameters[WindScreenAutoDetect4190Name + channelName].Value = WindScreenAutoDetect.Off;
            }

            if (savedVersion < 8)
            {
                // Takes the DefaultValue set in the constructor, which is High.
                Parameters[RangeSettingName + channelName].Value = Parameters[RangeSettingName + channelName].DefaultValue;
            }

            if (savedVersion < 9)
            {
                // The 4197 and 4939 corrections start at NoCorrection and both of their
                // auto-detect switches at Off.
                Parameters[WindScreenCorrection4197Name + channelName].Value = WindScreenCorrection.NoCorrection;
                Parameters[WindScreenCorrection4939Name + channelName].Value = WindScreenCorrection.NoCorrection;

                Parameters[WindScreenAutoDetect4939Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect4197Name + channelName].Value = WindScreenAutoDetect.Off;
            }

            if (savedVersion < 10)
            {
                // The 4181 pair gets the same values as the 4197 pair above.
                Parameters[WindScreenCorrection4181Name + channelName].Value = WindScreenCorrection.NoCorrection;
                Parameters[WindScreenAutoDetect4181Name + channelName].Value = WindScreenAutoDetect.Off;
            }

            if (savedVersion < 11)
            {
                // UA1070 is the only allowed choice for both 4184 variants.
                Parameters[WindScreenCorrection4184A0Name + channelName].Value = WindScreenCorrection.UA1070;
                Parameters[WindScreenCorrection4184A90Name + channelName].Value = WindScreenCorrection.UA1070;
                // Both 4184 auto-detect switches start at Off.
                Parameters[WindScreenAutoDetect4184A0Name + channelName].Value = WindScreenAutoDetect.Off;
                Parameters[WindScreenAutoDetect4184A90Name + channelName].Value = WindScreenAutoDetect.Off;
            }
        }

        /// <summary>
        /// Finalizer, which calls Dispose with false.
        /// </summary>
        ~InputParameterGroup()
        {
            Dispose(false);
        }
    }
}
