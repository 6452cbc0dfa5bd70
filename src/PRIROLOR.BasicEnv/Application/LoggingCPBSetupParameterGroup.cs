using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>Setup parameters for CPB data logging settings.
    /// If setup expansion switches are carried out, these setup
    /// parameters and/or tags must be updated.</summary>
    public class LoggingCPBSetupParameterGroup : ModelParameterGroup
    {
        #region Parameter names
        /// <summary>Selects the CPB measurements to log.
        /// Type = enumByte: all (0), selected (1), none (2).</summary>
        public const string CpbLoggingSelectorName = "CpbLoggingSelector";

        /// <summary>Selects 1 of the measurements to log:
        /// freq (0),
        /// level (1) is always active, 
        /// rms (2).
        /// statCalcBand (3), is always active
        /// = last of the settable list.
        /// </summary>
        public const string CpbLoggingParameter1Name = "CpbLoggingParameter1";

        /// <summary>Selects 1 of the measurements to log. See CpbLoggingParameter1Name.</summary>
        public const string CpbLoggingParameter2Name = "CpbLoggingParameter2";

        /// <summary>Selects 1 of the measurements to log. See CpbLoggingParameter1Name.</summary>
        public const string CpbLoggingParameter3Name = "CpbLoggingParameter3";

        /// <summary>Controls whether statistics are logged. Default: False.</summary>
        public const string StatisticsCpbLoggingSelectorName = "StatisticsCpbLoggingSelector";
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region Object methods
        /// <summary>LoggingCPBSetupParameterGroup constructor.</summary>
        public LoggingCPBSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // GroupId distinguishes this group from the SLM logging group (11).
            GroupId = 12;
            Version = 0;

            IParameter par = null;

            // Logging
            par = ParameterFactory.CreateScalarParameter(
                CpbLoggingSelectorName,
                ParameterDataType.Enum,
                ParametersToLog.All, ParametersToLog.Selected, ParametersToLog.None);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            // The three CPB parameters use the list documented on CpbLoggingParameter1Name. They
            // only matter when the selector is Selected.
            par = ParameterFactory.CreateScalarParameter(
                CpbLoggingParameter1Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                CpbLoggingParameter2Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                CpbLoggingParameter3Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            // Version 1: Added StatisticsCpbLoggingSelector.
            Version = 1;
            // Added in version 1, so it must come after the Version bump and after all version-0
            // parameters.
            par = ParameterFactory.CreateScalarParameter(
                StatisticsCpbLoggingSelectorName,
                ParameterDataType.Boolean, booleanList);
            // The default must be set before loading so that SetupLoaded can copy it in for
            // version-0 setups.
            par.DefaultValue = false;
            lm.Localize(par, par.Name);
            Parameters.Add(par);
        }

        /// <summary>
        /// Upgrades setups saved with a lower Version. Each new version needs its own "savedVersion
        /// &lt;" check here.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
            if (savedVersion < 1)
            {
                // Setups saved before version 1 lack this flag, so it is reset to its default of
                // false.
                Parameters[StatisticsCpbLoggingSelectorName].Value = Parameters[StatisticsCpbLoggingSelectorName].DefaultValue;
            }
        }

        ~LoggingCPBSetupParameterGroup()
        {
            Dispose(false);
        }
        #endregion

        #region Parameter definitions
        /// <summary>
        /// Instance field initializers run before the constructor body, so this list is ready when
        /// the statistics flag is created.
        /// </summary>
        private readonly object[] booleanList =
            {
                false, 
                true
            };
        #endregion
    }
}
