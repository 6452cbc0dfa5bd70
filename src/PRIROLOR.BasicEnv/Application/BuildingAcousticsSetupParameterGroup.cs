/*
 * Builds the whole building-acoustics setup in one constructor. Every parameter is created by
 * name, most get a default, and each passes through AddLocalized, which localizes it under its own
 * name and appends it to Parameters. Many names are produced by loops or prefixes, so a search for
 * a full name such as "LevelAutoSave" or "RelationSelectorL1" finds no literal. The
 * dualChannelPossible flag only widens two enum choice lists; the same parameters are created
 * either way. Version is 0 and SetupLoaded is empty, so saved values are used without migration.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Saved building-acoustics setup: inputs, standard and task, frequency range, level and
    /// reverberation measurement control and the calculation settings. The relation and reduction
    /// selectors get their lists from the measurement machine; they start with one entry.
    /// </summary>
    public class BuildingAcousticsSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// The reverberation times measured for each relation (the decay gives T20 and T30); the
        /// last entry, "None", is no reverberation time.
        /// </summary>
        public static readonly string[] rtInternalParamNames = new[] { "T20", "T30", "None" };

        /// <summary>
        /// This is the prefix of one relation selector per function: the loop near the end appends
        /// the SuppFunc name, giving e.g. "RelationSelectorL1".
        /// </summary>
        public const string RelationSelectorName = "RelationSelector";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// dualChannelPossible adds BothChannels to the inputs and L1andL2 to the functions.
        /// </summary>
        public BuildingAcousticsSetupParameterGroup(ILocalizationManager lm, bool dualChannelPossible)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.BuildingAcousticsSetupParameterGroupId;
            Version = 0;

            // One inputs array is shared by all four input parameters, so every input offers the
            // same channel list. The functions array is used only by BAFunction.
            object[] inputs;
            object[] functions;
            if (dualChannelPossible)
            {
                inputs = new object[] { ChannelUsed.Channel1, ChannelUsed.Channel2, ChannelUsed.BothChannels };
                functions = new object[] { BACalculation.SuppFunc.L1, BACalculation.SuppFunc.L2, BACalculation.SuppFunc.B2,
                    BACalculation.SuppFunc.T2, BACalculation.SuppFunc.L1andL2 };
            }
            else
            {
                inputs = new object[] { ChannelUsed.Channel1, ChannelUsed.Channel2 };
                functions = new object[] { BACalculation.SuppFunc.L1, BACalculation.SuppFunc.L2, BACalculation.SuppFunc.B2,
                    BACalculation.SuppFunc.T2 };
            }

            IParameter p = null;

            // Creates L1Input, L2Input, B2Input and T2Input. Each defaults to Channel1, which
            // appears in both input lists.
            foreach (string name in new string[] { "L1Input", "L2Input", "B2Input", "T2Input" })
            {
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Enum, inputs);
                p.DefaultValue = ChannelUsed.Channel1;
                AddLocalized(p);
            }

            p = ParameterFactory.CreateScalarParameter("BAFunction", ParameterDataType.Enum, functions);
            p.DefaultValue = BACalculation.SuppFunc.L1;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("MeasL1andL2", ParameterDataType.Enum,
                SimmultaneousSeparate.Simultaneously, SimmultaneousSeparate.Separately);
            // Separately is the default, although Simultaneously is listed first.
            p.DefaultValue = SimmultaneousSeparate.Separately;
            AddLocalized(p);

            // Standard, task
            object[] standards = new object[(int)BACalculation.SuppStd.NoOfStds];
            // The standard choices are every SuppStd value from 0 up to, but not including,
            // NoOfStds, so this relies on the enum being numbered consecutively from 0. Example:
            // if NoOfStds were 3, the choices would be the values 0, 1 and 2 cast to SuppStd.
            for (int i = 0; i < standards.Length; i++)
                standards[i] = (BACalculation.SuppStd)i;
            p = ParameterFactory.CreateScalarParameter("BAStandard", ParameterDataType.Enum, standards);
            p.DefaultValue = BACalculation.SuppStd.ISO;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("BATask", ParameterDataType.Enum,
                BACalculation.SuppTask.Airborne, BACalculation.SuppTask.Impact, BACalculation.SuppTask.Facade);
            p.DefaultValue = BACalculation.SuppTask.Airborne;
            AddLocalized(p);

            // Frequency range
            p = ParameterFactory.CreateScalarParameter("CPBBandwidth", ParameterDataType.Enum, CpbBandwidth.ThirdOctaves, CpbBandwidth.Octaves);
            p.DefaultValue = CpbBandwidth.ThirdOctaves;
            AddLocalized(p);

            // Both frequency limits are strings chosen from
            // GeneratorSetupParameterGroup.FrequencyList. Their defaults are therefore written in
            // that list's text form, such as "100 Hz" and "3.15 kHz", not as numbers.
            p = ParameterFactory.CreateScalarParameter("LowerFrequency", ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            p.DefaultValue = "100 Hz";
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("HigherFrequency", ParameterDataType.String, GeneratorSetupParameterGroup.FrequencyList);
            p.DefaultValue = "3.15 kHz";
            AddLocalized(p);

            // Level and reverberation measurement control
            foreach (string prefix in new string[] { "Level", "Reverb" })
            {
                // Each pass creates five parameters named with the prefix, e.g. LevelPlannedMeas
                // and ReverbPlannedMeas, so the loop yields ten parameters in all.
                p = ParameterFactory.CreateScalarParameter(prefix + "PlannedMeas", ParameterDataType.Enum, OffOn.off, OffOn.on);
                p.DefaultValue = OffOn.off;
                AddLocalized(p);

                p = ParameterFactory.CreateScalarParameter(prefix + "MeasFlow", ParameterDataType.Enum,
                    MeasurementFlow.SourcesFirst, MeasurementFlow.ReceiversFirst, MeasurementFlow.Manual);
                p.DefaultValue = MeasurementFlow.SourcesFirst;
                AddLocalized(p);

                p = ParameterFactory.CreateScalarParameter(prefix + "AutoSave", ParameterDataType.Enum, AutoSave.off, AutoSave.on);
                p.DefaultValue = AutoSave.off;
                AddLocalized(p);

                p = ParameterFactory.CreateScalarParameter(prefix + "MeasurementMode", ParameterDataType.Enum,
                    MeasurementMode.Parallel, MeasurementMode.Serial, MeasurementMode.Mixed);
                p.DefaultValue = MeasurementMode.Parallel;
                AddLocalized(p);

                // This one is built with CreateParameter and the extra arguments 1 and true, not
                // with CreateScalarParameter. Its default is a one-element short array holding
                // short.MinValue.
                p = ParameterFactory.CreateParameter(prefix + "SerialMeasurementIndexes", ParameterDataType.Int16, 1, true);
                p.DefaultValue = new short[] { short.MinValue };
                AddLocalized(p);
            }

            foreach (string name in new string[] { "NoOfLevelSources", "NoOfL1PerSource", "NoOfL2PerSource", "NoOfReverbSources", "NoOfT2PerSource" })
            {
                // The five counts range from 1 to 10 and default to 1. Value-domain localization
                // is switched off for these numeric ranges.
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Int32, 1, 10);
                p.ValueDomain.EnableLocalization = false;
                p.DefaultValue = 1;
                AddLocalized(p);
            }

            // The maximum decay time ranges from 1 to 30 and defaults to 3, in ModelUnits.Units.
            p = ParameterFactory.CreateScalarParameter("MaxDecayTime", ParameterDataType.Int32, 1, 30);
            p.Unit = ModelUnits.Units;
            p.UnitOutput = ModelUnits.Units;
            p.ValueDomain.EnableLocalization = false;
            p.DefaultValue = 3;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("Excitation", ParameterDataType.Enum, Excitation.Impulsive, Excitation.InterruptedNoise);
            p.DefaultValue = Excitation.InterruptedNoise;
            AddLocalized(p);

            // The number of decays ranges from 1 to 100 and defaults to 1.
            p = ParameterFactory.CreateScalarParameter("NoOfDecays", ParameterDataType.Int32, 1, 100);
            p.ValueDomain.EnableLocalization = false;
            p.DefaultValue = 1;
            AddLocalized(p);

            // The trigger level is limited to 0 to 200 dB and starts at 80 dB.
            p = ParameterFactory.CreateScalarParameter("TriggerLevel", ParameterDataType.Double, 0.0, 200.0);
            p.Unit = ModelUnits.UnitdB;
            p.UnitOutput = ModelUnits.UnitdB;
            p.DefaultValue = 80.0;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("TriggerRepeat", ParameterDataType.Enum, TriggerRepeat.on, TriggerRepeat.off);
            p.DefaultValue = TriggerRepeat.on;
            AddLocalized(p);

            // Calculations
            p = ParameterFactory.CreateScalarParameter("ReferenceCurveIncrement", ParameterDataType.Enum,
                ReferenceCurveIncrement.OneTenthDB, ReferenceCurveIncrement.OneDB);
            p.DefaultValue = ReferenceCurveIncrement.OneDB;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("EnsembleAveraging", ParameterDataType.Enum, EnsembleAveraging.on, EnsembleAveraging.off);
            p.DefaultValue = EnsembleAveraging.off;
            // This is the only parameter in the group with AlwaysUpdate set to true.
            p.AlwaysUpdate = true;
            AddLocalized(p);

            foreach (string name in new string[] { "ReceivingRoomVolume", "PartitionArea", "ReceivingRoomFloorArea", "SourceRoomVolume", "SourceRoomFloorArea" })
            {
                // The room volumes and areas get no unit, range or default in this constructor.
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Double);
                AddLocalized(p);
            }

            p = ParameterFactory.CreateScalarParameter("T0", ParameterDataType.Double);
            p.Unit = ModelUnits.UnitSecond;
            p.UnitOutput = ModelUnits.UnitSecond;
            p.DefaultValue = 0.5;
            AddLocalized(p);

            // The evaluation the results use; any value but "T20" selects T30.
            p = ParameterFactory.CreateScalarParameter("CalculateUsing", ParameterDataType.String, new object[] { "T20", "T30" });
            p.DefaultValue = "T20";
            AddLocalized(p);

            // This is a Boolean that starts true, unlike the switches below, which use the OffOn
            // enum and start off.
            p = ParameterFactory.CreateScalarParameter("CorrectForBackgroundNoise", ParameterDataType.Boolean);
            p.DefaultValue = true;
            AddLocalized(p);

            foreach (string name in new string[] { "Apply6dBRule", "ApplyStandardDeviationCheck", "RubberHammer" })
            {
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Enum, OffOn.off, OffOn.on);
                p.DefaultValue = OffOn.off;
                AddLocalized(p);
            }

            p = ParameterFactory.CreateScalarParameter("Floor", ParameterDataType.Enum, BACalculation.FloorType.wood, BACalculation.FloorType.stone);
            p.DefaultValue = BACalculation.FloorType.wood;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("TrafficType", ParameterDataType.Enum,
                BACalculation.TrafficType.road, BACalculation.TrafficType.rail, BACalculation.TrafficType.air, BACalculation.TrafficType.other);
            p.DefaultValue = BACalculation.TrafficType.road;
            AddLocalized(p);

            foreach (string name in new string[] { "Cr", "CL", "CorrOILR", "CorrOITL" })
            {
                // These four are Int16, and the default is given as (short)0 so its type matches.
                // A plain 0 would be an int.
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Int16);
                p.DefaultValue = (short)0;
                AddLocalized(p);
            }

            // Result selections
            foreach (string name in new string[] { "SelectedReductionParameter", "SelectedReductionRatingParameterVP1",
                "SelectedReductionRatingParameterVP2", "SelectedReductionRatingParameterVP3" })
            {
                // The four result selections are plain Int32 values that start at 0, with no
                // range.
                p = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Int32);
                p.DefaultValue = 0;
                AddLocalized(p);
            }

            // The loop covers each SuppFunc value from L1 up to, but not including, L1andL2, and
            // creates a selector such as RelationSelectorL1 for each. These selectors exist
            // whether or not dualChannelPossible is set. Each starts with "SxRy" as its only
            // choice and default.
            for (BACalculation.SuppFunc function = BACalculation.SuppFunc.L1; function < BACalculation.SuppFunc.L1andL2; function++)
            {
                p = ParameterFactory.CreateScalarParameter(RelationSelectorName + function.ToString(), ParameterDataType.String, new object[] { "SxRy" });
                p.DefaultValue = "SxRy";
                AddLocalized(p);
            }

            // The single-channel overview offers T20, T30 and EDT, and the dual-channel one offers
            // T20 and T30 for each channel. Both default to T30.
            p = ParameterFactory.CreateScalarParameter("SelectedOverviewParameter", ParameterDataType.Enum,
                RTSingOverviewParameter.T20, RTSingOverviewParameter.T30, RTSingOverviewParameter.EDT);
            p.DefaultValue = RTSingOverviewParameter.T30;
            AddLocalized(p);

            p = ParameterFactory.CreateScalarParameter("SelectedRTDualChParameter", ParameterDataType.Enum,
                RTDualOverviewParameter.T20, RTDualOverviewParameter.T20Ch2, RTDualOverviewParameter.T30, RTDualOverviewParameter.T30Ch2);
            p.DefaultValue = RTDualOverviewParameter.T30;
            AddLocalized(p);
        }

        /// <summary>
        /// The localization key equals the parameter name, so every name created above is also its
        /// text key.
        /// </summary>
        private void AddLocalized(IParameter p)
        {
            lm.Localize(p, p.Name);
            Parameters.Add(p);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~BuildingAcousticsSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
