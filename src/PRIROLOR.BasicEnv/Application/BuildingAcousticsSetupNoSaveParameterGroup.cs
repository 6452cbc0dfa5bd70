/*
 * Declares the building-acoustics parameters that live only in memory: a frequency selector, the
 * working project object, a relation lock flag, reverberation-time selections, a data-availability
 * flag, a reference-curve spectrum name, a manual-data value, and level and channel selectors. The
 * constructor builds each parameter through ParameterFactory, registers most of them with the
 * localization manager, and adds them to Parameters. RemoveAutoLocalization walks the same list
 * and must pass the same key used at construction, so the two methods have to be changed together.
 * The group is marked -1 for both id and version, and SetupLoaded does nothing.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Group of parameters whose GroupId and Version are both -1; it holds runtime selections and
    /// state rather than stored setup values.
    /// </summary>
    public class BuildingAcousticsSetupNoSaveParameterGroup : ModelParameterGroup
    {
        readonly object[] booleanList = new object[] { false, true };

        public const string WorkingProjectName = "WorkingProject";

        public const string FrequencySelectorName = "FrequencySelector";
        public const string SelectedRTParameterName = "SelectedRTParameter";
        public const string RTDataAvailableName = "RTDataAvailable";
        public const string ViewModeName = "ViewMode";
        public const string RelationLockedName = "RelationLocked";
        public const string SelectedRTRefParameterName = "SelectedRTRefParameter";
        public const string SelectedRefCurveReductionSpectrumName = "SelectedRefCurveReductionSpectrum";
        public const string ManualDataName = "ManualData";

        public const string SelectedLevelParameterName = "SelectedLevelParameter";
        public const string SelectedChannelParameterName = "SelectedChannelParameter";

        /// <summary>
        /// Only forwards to the base class; the finalizer reaches it with disposing set to false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public BuildingAcousticsSetupNoSaveParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // Both identifiers are set to -1 before any parameter is added.
            GroupId = -1; // no group
            Version = -1;

            // One local is reused for every parameter, so each block must finish configuring it
            // before the next CreateParameter call replaces it.
            IParameter param = null;

            // FrequencySelector
            param = ParameterFactory.CreateScalarParameter(FrequencySelectorName, ParameterDataType.String,
                    GeneratorSetupParameterGroup.FrequencyList);
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            // The default is the first entry of the same list the parameter's values come from, so
            // that list must not be empty.
            param.DefaultValue = GeneratorSetupParameterGroup.FrequencyList[0];
            
            // Working project
            param = ParameterFactory.CreateParameter(WorkingProjectName, ParameterDataType.Object, 0, true);
            Parameters.Add(param);

            // Relation pointer
            param = ParameterFactory.CreateScalarParameter(RelationLockedName, ParameterDataType.Boolean, false);
            param.ValueBoolean = false;
            Parameters.Add(param);

            // SelectedRTParameterName
            param = ParameterFactory.CreateScalarParameter(SelectedRTParameterName, ParameterDataType.String,
                    ReverberationTimeSetupParameterGroup.rtRefParamNames);
            lm.Localize(param, param.Name);
            param.DefaultValue = ReverberationTimeSetupParameterGroup.rtRefParamNames[0];
            Parameters.Add(param);

            // SelectedRTRefParameterName
            param = ParameterFactory.CreateScalarParameter(SelectedRTRefParameterName, ParameterDataType.String,
                    ReverberationTimeSetupParameterGroup.rtRefParamNames);
            lm.Localize(param, param.Name);
            param.DefaultValue = ReverberationTimeSetupParameterGroup.rtRefParamNames[0];
            Parameters.Add(param);

            // RTDataAvailable
            param = ParameterFactory.CreateScalarParameter(RTDataAvailableName, ParameterDataType.Boolean, false);
            param.ValueBoolean = false;
            param.AlwaysUpdate = true;
            Parameters.Add(param);

            // SelectedRefCurveReductionSpectrumName
            param = ParameterFactory.CreateScalarParameter(SelectedRefCurveReductionSpectrumName, ParameterDataType.String,
                   SelectedRefCurveReductionSpectrumName);
            param.AlwaysUpdate = true;
            Parameters.Add(param);

            // Manual Data - to save if to be used or not
            param = ParameterFactory.CreateScalarParameter(ManualDataName, ParameterDataType.Int32);
            param.AlwaysUpdate = true;
            Parameters.Add(param);

            // SelectedLevelParameterName
            param = ParameterFactory.CreateScalarParameter(SelectedLevelParameterName, ParameterDataType.Enum,
                            new object[] { BACalculation.SuppFunc.L1, BACalculation.SuppFunc.L2 });
            // Localized under "BAFunction" rather than its own name; RemoveAutoLocalization maps
            // back to this same key.
            lm.Localize(param, "BAFunction");
            param.DefaultValue = BACalculation.SuppFunc.L1;
            Parameters.Add(param);

            // SelectedChannelParameterName
            param = ParameterFactory.CreateScalarParameter(SelectedChannelParameterName, ParameterDataType.Enum,
                            new object[] { ChannelUsed.Channel1, ChannelUsed.Channel2 });
            // Localized under "ChannelUsed"; the default is Channel2, the second of the two
            // allowed values.
            lm.Localize(param, "ChannelUsed");
            param.DefaultValue = ChannelUsed.Channel2;
            Parameters.Add(param);
        }

        /// <summary>
        /// Undoes the localization for every parameter in Parameters. For each one it builds the
        /// key from the parameter name. For example, "SelectedLevelParameter" becomes "BAFunction"
        /// and "SelectedChannelParameter" becomes "ChannelUsed", matching the Localize calls in the
        /// constructor. Any other parameter keeps its own name as the key.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            int cnt = Parameters.Count;
            for (int i = 0; i < cnt; i++)
            {
                IParameter param = Parameters[i];
                string posfix = param.Name;
                switch (posfix)
                {
                    case SelectedLevelParameterName:
                        posfix = "BAFunction";
                        break;
                    case SelectedChannelParameterName:
                        posfix = "ChannelUsed";
                        break;
                }

                lm.RemoveAutoLocalization(param, posfix);
            }
        }


        /// <summary>
        /// Ignores savedVersion; loading needs no adjustment for this group.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~BuildingAcousticsSetupNoSaveParameterGroup()
        {
            Dispose(false);
        }
    }
}
