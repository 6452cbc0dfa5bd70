/*
 * Builds the saved sound recording setup group. It first adds a fixed list of scalar parameters
 * for mode, weighting, channel, gain control, sample format and recording times. It then adds the
 * per-channel level pair without a suffix and, on a Type2270 or unknown instrument, again with the
 * Channel 2 name appended. Every parameter goes through the private Add, which localizes it under
 * its own name before adding it to the collection. The validation flag narrows the weighting list
 * and switches validation of the peak recording level on or off.
 */
using System;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved sound recording setup, GroupId 13, Version 0. The peak recording level and the maximum
    /// input level exist once per channel; the Channel 2 copies carry the "-Ch2" suffix and exist
    /// only on two-channel instruments.
    /// </summary>
    public class SoundRecordingSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// These names are also the localization keys, since Add passes parameter.Name to Localize.
        /// </summary>
        public const string SoundRecordingModeName = "SoundRecordingMode";
        public const string SoundRecordingFrequencyWeightingName = "SoundRecordingFrequencyWeighting";
        public const string SoundRecordingChannelName = "SoundRecordingChannel";
        public const string SoundRecordingAutomaticGainControlName = "SoundRecordingAutomaticGainControl";
        public const string SoundAutomaticGainQueryName = "SoundAutomaticGainQuery";
        public const string SoundSampleFrequencyName = "SoundSampleFrequency";
        public const string SoundBitsPerSampleName = "SoundBitsPerSample";
        public const string PreRecordingTimeName = "PreRecordingTime";
        public const string PostRecordingTimeName = "PostRecordingTime";
        public const string MinimumRecordingTimeName = "MinimumRecordingTime";
        public const string MaximumRecordingTimeName = "MaximumRecordingTime";
        public const string LimitedRecordingTimeName = "LimitedRecordingTime";
        public const string MaxPeakRecordingLevelName = "MaxPeakRecordingLevel";
        /// <summary>
        /// Same string as Parameters.MaxInputLevelName. The Channel 2 copy appends the channel name
        /// to it.
        /// </summary>
        public const string MaxInputLevelName = "MaxInputLevel";

        /// <summary>
        /// Peak recording levels in dB, in the order of MaxRecordingLevel, because the index of the
        /// selected entry is what is sent to the frontend.
        /// </summary>
        private static readonly object[] peakRecordingLevels = new object[] { 140.0, 130.0, 120.0, 110.0, 100.0, 90.0, 80.0, 70.0, 60.0, 50.0 };

        /// <summary>
        /// Adds nothing to the base disposal. The finalizer below calls it with false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public SoundRecordingSetupParameterGroup(ILocalizationManager lm, bool validation, InstrumentTypes instrumentType)
            : base(lm)
        {
            // GroupId and Version identify the saved group. Version 0 is the only layout handled,
            // since SetupLoaded ignores savedVersion.
            GroupId = (int)ParameterGroupId.SoundRecordingSetupParamterGroupId;
            Version = 0;
            IParameter parameter = null;

            parameter = ParameterFactory.CreateScalarParameter(SoundRecordingModeName, ParameterDataType.Enum, new object[] {
                SoundRecordingMode.Off, SoundRecordingMode.Automatic, SoundRecordingMode.Manual, SoundRecordingMode.Exclude,
                SoundRecordingMode.TriggerInput, SoundRecordingMode.Level, SoundRecordingMode.Timer, SoundRecordingMode.AllEvents,
                SoundRecordingMode.ToleranceExceedance, SoundRecordingMode.ImageEvent });
            // Only the mode, the pre- and post-recording times and the peak recording levels get
            // defaults in this constructor.
            parameter.DefaultValue = SoundRecordingMode.Off;
            Add(parameter);

            // With validation on, the list omits B, as the peak weighting of the SLM group does.
            if (validation)
            {
                // Input and NoFreqWeight sit at different positions in the two lists, because B
                // comes before them in the second one.
                parameter = ParameterFactory.CreateScalarParameter(SoundRecordingFrequencyWeightingName, ParameterDataType.Enum, new object[] {
                    FreqWeight.A, FreqWeight.C, FreqWeight.Z, FreqWeight.Input, FreqWeight.NoFreqWeight });
            }
            else
            {
                parameter = ParameterFactory.CreateScalarParameter(SoundRecordingFrequencyWeightingName, ParameterDataType.Enum, new object[] {
                    FreqWeight.A, FreqWeight.C, FreqWeight.Z, FreqWeight.B, FreqWeight.Input, FreqWeight.NoFreqWeight });
            }
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(SoundRecordingChannelName, ParameterDataType.Enum, new object[] {
                ChannelUsed.Channel1, ChannelUsed.Channel2, ChannelUsed.BothChannels });
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(SoundRecordingAutomaticGainControlName, ParameterDataType.Enum, new object[] {
                AutomaticGainControlType.Off, AutomaticGainControlType.On });
            Add(parameter);

            // A plain Boolean with no value list and no default, unlike the enum parameters around
            // it.
            parameter = ParameterFactory.CreateScalarParameter(SoundAutomaticGainQueryName, ParameterDataType.Boolean);
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(SoundSampleFrequencyName, ParameterDataType.Enum, new object[] {
                SoundSampleFrequency.SF8kHz, SoundSampleFrequency.SF16kHz, SoundSampleFrequency.SF24kHz, SoundSampleFrequency.SF48kHz });
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(SoundBitsPerSampleName, ParameterDataType.Enum, new object[] {
                SoundBitsPerSample.Bits16, SoundBitsPerSample.Bits24 });
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(PreRecordingTimeName, ParameterDataType.TimeSpan);
            // The same pre- and post-recording times that a default setup gets (10 s and 2 s).
            parameter.DefaultValue = TimeSpan.FromSeconds(10);
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(PostRecordingTimeName, ParameterDataType.TimeSpan);
            parameter.DefaultValue = TimeSpan.FromSeconds(2);
            Add(parameter);

            // The minimum and maximum recording times get no default value.
            parameter = ParameterFactory.CreateScalarParameter(MinimumRecordingTimeName, ParameterDataType.TimeSpan);
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(MaximumRecordingTimeName, ParameterDataType.TimeSpan);
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(LimitedRecordingTimeName, ParameterDataType.Enum, new object[] {
                LimitedRecordingTimeType.Off, LimitedRecordingTimeType.On });
            Add(parameter);

            // Channel 1 uses an empty suffix, so its names are exactly MaxPeakRecordingLevel and
            // MaxInputLevel.
            AddChannelParameters("", validation);
            // Other instrument types get no Channel 2 level parameters at all, so code that reads
            // them must allow for their absence.
            if (instrumentType == InstrumentTypes.Type2270 || instrumentType == InstrumentTypes.TypeUnknown)
            {
                AddChannelParameters(Model.ChannelName(TChannels.Ch2), validation);
            }
        }

        private void AddChannelParameters(string channelName, bool validation)
        {
            // The allowed values are the ten levels from 140 dB down to 50 dB in 10 dB steps. The
            // default is the first of them, 140 dB.
            IParameter parameter = ParameterFactory.CreateScalarParameter(MaxPeakRecordingLevelName + channelName, ParameterDataType.Double, peakRecordingLevels);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = peakRecordingLevels[0];
            // The levels follow the frontend's input range: a setup read without validation takes them as saved.
            parameter.Validating = validation;
            Add(parameter);

            // The maximum input level has no value list and no default, and Validating is not set
            // for it here.
            parameter = ParameterFactory.CreateScalarParameter(MaxInputLevelName + channelName, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            Add(parameter);
        }

        private void Add(IParameter parameter)
        {
            // Localize runs before the parameter joins Parameters, using the base class's lm.
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        /// <summary>
        /// Left empty, so any saved version is taken as loaded without conversion.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~SoundRecordingSetupParameterGroup()
        {
            // Passes false, which is the finalizer path of the dispose pattern.
            Dispose(false);
        }
    }
}
