using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Class holding parameters for reverberation time setup
    /// </summary>
    public class ReverberationTimeSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// Contains an array of names for the different parameters that the application can select as overview.
        /// </summary>
        public static readonly string[] rtParamNames = new[] { "T20", "T30", "EDT", "None" };

        /// <summary>
        /// Contains an array of names for the different reference parameters that the application can select as overview.
        /// </summary>
        public static readonly string[] rtRefParamNames = new[] { "T20", "T30", "EDT", "T20Room", "T30Room", "EDTRoom", "None" };
        
        /// <summary>
        /// Name of the parameter holding Excitation
        /// </summary>
        public const string ExcitationName = "Excitation";

        /// <summary>
        /// Name of the parameter holding AutoSave
        /// </summary>
        public const string AutoSaveName = "AutoSave";

        /// <summary>
        /// Name of the parameter holding Measurement flow
        /// </summary>
        public const string MeasurementFlowName = "MeasurementFlow";

        /// <summary>
        /// Name of the parameter holding No of measurements
        /// </summary>
        public const string NoOfMeasurementsName = "NoOfMeasurements";

        /// <summary>
        /// Name of the parameter holding Measurement time
        /// </summary>
        public const string MeasTimeName = "MeasTime";

        /// <summary>
        /// Name of the parameter holding SampleRate
        /// </summary>
        public const string SampleRateName = "SampleRate";

        /// <summary>
        /// Name of the parameter holding TriggerLevel
        /// </summary>
        public const string TriggerLevelName = "TriggerLevel";

        /// <summary>
        /// Name of the parameter holding LowerFrequency
        /// </summary>
        public const string LowerFrequencyName = "LowerFrequency";

        /// <summary>
        /// Name of the parameter holding HigherFrequency
        /// </summary>
        public const string HigherFrequencyName = "HigherFrequency";

        /// <summary>
        /// Name of the parameter holding LowerFrequency for white balloon
        /// </summary>
        public const string WBLowerFrequencyName = "WBLowerFrequency";

        /// <summary>
        /// Name of the parameter holding HigherFrequency for white blooon
        /// </summary>
        public const string WBHigherFrequencyName = "WBHigherFrequency";

        /// <summary>
        /// Name of the parameter which holds the CPB band width (1/3 or 1/1)
        /// </summary>
        public const string CPBBandwidthName = "CPBBandwidth";

        /// <summary>
        /// Name of the parameter which holds the on/off-setting for ensemble averaging
        /// </summary>
        public const string EnsembleAveragingName = "EnsembleAveraging";

        /// <summary>
        /// Name of the parameter which holds the on/off-setting for map based measurement
        /// </summary>
        public const string MapBasedName = "MapBased";

        /// <summary>
        /// Name of the parameter which holds the on/off-setting for only measuring the first position of reference and source before continuing
        /// </summary>
        public const string MeasAllPosName = "MeasAllPos";

        /// <summary>
        /// Name of the parameter which holds the number of positions to measure on for each source
        /// </summary>
        public const string NoPosPerSourceName = "NoPosPerSource";

        /// <summary>
        /// Name of the parameter which holds the on/off-setting for trigger repeat
        /// </summary>
        public const string TriggerRepeatName = "TriggerRepeat";

        /// <summary>
        /// Name of the parameter which holds the marker parameter shown on KPIParameter in overview
        /// </summary>
        public const string SelectedOverviewParameterName = "SelectedOverviewParameter";

        /// <summary>
        /// Name of the parameter which holds the indication if a measurement is made in serial or parallel mode
        /// </summary>
        public const string MeasurementModeName = "ReverbMeasurementMode";

        /// <summary>
        /// Name of the parameter which hold the indexes of receivers to be measured during a serial measurement
        /// </summary>
        public const string SerialMeasurementIndexesName = "ReverbSerialMeasurementIndexes";

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">if set to true the class should also dispose managed resources and clean callbacks.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes a new instance of the ReverberationTimeSetupParameterGroup class.
        /// </summary>
        /// <param name="lm">The LocalizationManager that the object should connect to</param>
        public ReverberationTimeSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // Group id 17 identifies this group in saved settings and must not change. Version
            // stays at its initial value for the first block of parameters.
            GroupId = 17;

            IParameter p = null;


            // Parameters added before the first Version assignment make up version 0. New
            // parameters must be appended at the end, after a new Version step.
            p = ParameterFactory.CreateScalarParameter(ExcitationName, ParameterDataType.Enum, Excitation.Impulsive, Excitation.InterruptedNoise);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = Excitation.Impulsive;

            p = ParameterFactory.CreateScalarParameter(AutoSaveName, ParameterDataType.Enum, AutoSave.off, AutoSave.on);
            lm.Localize(p, p.Name);
            p.DefaultValue = AutoSave.off;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(MeasurementFlowName, ParameterDataType.Enum, MeasurementFlow.SourcesFirst, MeasurementFlow.ReceiversFirst, MeasurementFlow.Manual);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = MeasurementFlow.SourcesFirst;

            // Enabling localization is turned off for the numeric range, so numbers are shown as
            // they are.
            p = ParameterFactory.CreateScalarParameter(NoOfMeasurementsName, ParameterDataType.Int32, 1, 100);
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            p.DefaultValue = 1;
            Parameters.Add(p);

            // The version 0 measurement time, limited to 1 to 20. It is kept under the name
            // "MeasTimeObsolete" so that old values can be copied into MeasTime by SetupLoaded,
            // and it must remain at this position.
            p = ParameterFactory.CreateScalarParameter("MeasTimeObsolete", ParameterDataType.Int32, 1, 20); //Obsolete since version 1
            p.Unit = ModelUnits.Units;
            p.UnitOutput = ModelUnits.Units;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(TriggerLevelName, ParameterDataType.Double, 0.0, 200.0);
            p.DefaultValue = 80.0;
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Both frequency limits choose from the generator frequency list. By default they span
            // the whole list, from the first entry to the last.
            p = ParameterFactory.CreateScalarParameter(LowerFrequencyName, ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[0];

            p = ParameterFactory.CreateScalarParameter(HigherFrequencyName, ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[GeneratorSetupParameterGroup.FrequencyList.Length - 1];

            p = ParameterFactory.CreateScalarParameter(CPBBandwidthName, ParameterDataType.Enum, CpbBandwidth.ThirdOctaves, CpbBandwidth.Octaves);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = CpbBandwidth.ThirdOctaves;

            // Unlike the other on/off settings, this is set to AlwaysUpdate.
            p = ParameterFactory.CreateScalarParameter(EnsembleAveragingName, ParameterDataType.Enum, EnsembleAveraging.on, EnsembleAveraging.off);
            lm.Localize(p, p.Name);
            p.DefaultValue = EnsembleAveraging.off;
            p.AlwaysUpdate = true;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(MapBasedName, ParameterDataType.Enum, MapBased.on, MapBased.off);
            lm.Localize(p, p.Name);
            p.DefaultValue = MapBased.off;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(MeasAllPosName, ParameterDataType.Enum, MeasAllPos.on, MeasAllPos.off);
            lm.Localize(p, p.Name);
            p.DefaultValue = MeasAllPos.on;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(NoPosPerSourceName, ParameterDataType.Int32, 1, 10);
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            p.DefaultValue = 1;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(TriggerRepeatName, ParameterDataType.Enum, TriggerRepeat.on, TriggerRepeat.off);
            lm.Localize(p, p.Name);
            p.DefaultValue = TriggerRepeat.on;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(WBLowerFrequencyName, ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[0];

            p = ParameterFactory.CreateScalarParameter(WBHigherFrequencyName, ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
            p.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[GeneratorSetupParameterGroup.FrequencyList.Length - 1];

            Version = 1;

            // The replacement for the version 0 measurement time allows 1 to 30, so values copied
            // from the old 1 to 20 range always fit.
            p = ParameterFactory.CreateScalarParameter(MeasTimeName, ParameterDataType.Int32, 1, 30); //Added in version 1
            p.Unit = ModelUnits.Units;
            p.UnitOutput = ModelUnits.Units;
            p.ValueDomain.EnableLocalization = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            Version = 2; //Version 2 added

            p = ParameterFactory.CreateScalarParameter(SelectedOverviewParameterName, ParameterDataType.Enum, RTSingOverviewParameter.T20, RTSingOverviewParameter.T30, RTSingOverviewParameter.EDT);
            lm.Localize(p, p.Name);
            p.DefaultValue = RTSingOverviewParameter.T30;
            Parameters.Add(p);

            Version = 3; //Version 3 added

            // Localized under "RTMeasurementMode", not under its own name. RemoveAutoLocalization
            // must use the same name.
            p = ParameterFactory.CreateScalarParameter(MeasurementModeName, ParameterDataType.Enum, MeasurementMode.Parallel, MeasurementMode.Serial, MeasurementMode.Mixed);
            p.DefaultValue = MeasurementMode.Parallel;
            Parameters.Add(p);
            lm.Localize(p, "RTMeasurementMode");

            // The default is a one-element array holding short.MinValue. SetupLoaded has no
            // version 3 step, so groups saved before version 3 get no explicit reset.
            p = ParameterFactory.CreateParameter(SerialMeasurementIndexesName, ParameterDataType.Int16, 1, true);
            p.DefaultValue = new short[] { short.MinValue };
            Parameters.Add(p);
            lm.Localize(p, p.Name);
        }

        #region CALLBACKS

        /// <summary>
        /// Performs setup when a group is loaded.
        /// </summary>
        /// <param name="savedVersion">Version number of the loaded group</param>
        protected override void SetupLoaded(int savedVersion)
        {
            // Migrate from version 0

            if (savedVersion < 1)
            {
                // The old measurement time is copied as it is, since 1 to 20 fits inside the new
                // range of 1 to 30.
                Parameters[MeasTimeName].Value = Parameters["MeasTimeObsolete"].Value;
            }

            if (savedVersion < 2)
            {
                // The overview parameter did not exist before version 2, so it is set to its
                // default of T30.
                Parameters[SelectedOverviewParameterName].Value = Parameters[SelectedOverviewParameterName].DefaultValue;
            }
        }

        #endregion

        #region Common parameters

        /// <summary>
        /// Removes the manual localization.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            for (int i = Parameters.Count, j = 0; j < i; j++)
            {
                IParameter p = Parameters[j];
                string name = p.Name;

                // Only the measurement mode was localized under a different name. Every other
                // parameter is unlocalized under its own name.
                switch (name)
                {
                    case MeasurementModeName:
                        name = "RTMeasurementMode";
                        break;
                }

                lm.RemoveAutoLocalization(p, name);
            }
        }

        #endregion 

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~ReverberationTimeSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
