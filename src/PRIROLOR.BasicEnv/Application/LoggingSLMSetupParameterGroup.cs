using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>Setup parameters for SLM data logging settings.
    /// If setup expansion switches are carried out, these setup
    /// parameters and/or tags must be updated.</summary>
    public class LoggingSLMSetupParameterGroup : ModelParameterGroup
    {
        #region Parameter names
        /// <summary>Selects the broadband measurements to log.
        /// Type = enumByte: all (0), selected (1).</summary>
        public const string BroadbandLoggingSelectorName = "BroadbandLoggingSelector";

        /// <summary>Selects 1 out of up to 20 measurements to log.
        /// leq (0), 
        /// lpk (1), 
        /// pkhis (2), 
        /// sel (3), 
        /// sp (4), 
        /// statR (5) is always active, 
        /// statRWithField (6), 
        /// statS (7) is always active, 
        /// statSWithField (8),
        /// statC (9), 
        /// statSPL (10), 
        /// statE (11), 
        /// statN (12), 
        /// statRS0 (13), 
        /// statRSC0 (14), 
        /// statRSC1 (15), 
        /// statRSC2 (16), 
        /// statLC01_1 (17),
        /// statLC01_2 (18),
        /// statLC01_3 (19) = last of the settable list.
        /// </summary>
        public const string BroadbandLoggingParameter1Name = "BroadbandLoggingParameter1";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter2Name = "BroadbandLoggingParameter2";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter3Name = "BroadbandLoggingParameter3";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter4Name = "BroadbandLoggingParameter4";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter5Name = "BroadbandLoggingParameter5";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter6Name = "BroadbandLoggingParameter6";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter7Name = "BroadbandLoggingParameter7";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter8Name = "BroadbandLoggingParameter8";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter9Name = "BroadbandLoggingParameter9";

        /// <summary>Selects 1 of up to 20 measurements to log. See BroadbandLoggingParameter1Name.</summary>
        public const string BroadbandLoggingParameter10Name = "BroadbandLoggingParameter10";

        /// <summary>Selects whether to log 100ms Leq values.</summary>
        public const string Leq100msLoggedName = "Leq100msLogged";

        /// <summary>Obsolete. Its value is carried over to Inst100msLoggedFast.</summary>
        public const string Inst100msLoggedObsoleteName = "Inst100msLoggedObsolete";

        /// <summary>Selects whether to log 100ms Inst values (Fast).</summary>
        public const string Inst100msLoggedFastName = "Inst100msLoggedFast";

        /// <summary>Selects whether to log 100ms Inst values (Slow).</summary>
        public const string Inst100msLoggedSlowName = "Inst100msLoggedSlow";

        /// <summary>Trend period. Range 1 to 60, default 15.</summary>
        public const string LAeqTrendPeriods = "LAeqTrendPeriods";
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region Object methods
        /// <summary>LoggingSLMSetupParameterGroup constructor.</summary>
        public LoggingSLMSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // GroupId identifies this group among the setup groups and should not be reused by
            // another group.
            GroupId = 11;
            // Version starts at 0 and is raised as later parameters are added, so the order of
            // parameters and version steps must be kept.
            Version = 0;

            // min/max:
            short min = 1;
            // The trend period range is 1 to 60. short is used to match the type of the default
            // value set below.
            short max = 60;

            IParameter par = null;

            // Logging
            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingSelectorName,
                ParameterDataType.Enum,
                ParametersToLog.All, ParametersToLog.Selected);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            // The ten broadband parameters share the one value list documented on
            // BroadbandLoggingParameter1Name. They only matter when the selector is set to
            // Selected.
            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter1Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter2Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter3Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter4Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter5Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter6Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter7Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter8Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter9Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                BroadbandLoggingParameter10Name, ParameterDataType.String);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                Leq100msLoggedName, ParameterDataType.Boolean, booleanList);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            // Kept only so that its value in old setups can be carried over to Inst100msLoggedFast
            // in SetupLoaded. Removing it would break that upgrade.
            par = ParameterFactory.CreateScalarParameter(
                Inst100msLoggedObsoleteName, ParameterDataType.Boolean, booleanList);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            // Version 1: Added LAeqTrendPeriods.
            Version = 1;
            // The trend period is a one-byte value bounded by min and max, so the range of 1 to 60
            // is set here.
            par = ParameterFactory.CreateScalarParameter(
                LAeqTrendPeriods,
                ParameterDataType.Int16, min, max);
            Parameters.Add(par);
            // The default of 15 is what SetupLoaded copies in for setups saved before version 1.
            // It must stay within min and max (1 to 60).
            par.DefaultValue = (short)15;

            // Version 2: Added Inst100msLoggedFast and Inst100msLoggedSlow.
            Version = 2;

            par = ParameterFactory.CreateScalarParameter(
                Inst100msLoggedFastName, ParameterDataType.Boolean, booleanList);
            lm.Localize(par, par.Name);
            Parameters.Add(par);

            par = ParameterFactory.CreateScalarParameter(
                Inst100msLoggedSlowName, ParameterDataType.Boolean, booleanList);
            lm.Localize(par, par.Name);
            Parameters.Add(par);
        }

        /// <summary>
        /// Upgrades older saved setups after loading. savedVersion is the Version stored with the
        /// setup, compared against the Version steps in the constructor.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
            // Each check is "saved version is lower than the version that added the parameter",
            // and the checks are independent. A version-0 setup therefore gets both upgrades. New
            // upgrades should follow the same pattern for the next Version number.
            if (savedVersion < 1)
            {
                // Setups saved before version 1 have no trend period, so it is set to its default
                // of 15 rather than left at whatever the new parameter held.
                Parameters[LAeqTrendPeriods].Value = Parameters[LAeqTrendPeriods].DefaultValue;
            }

            if (savedVersion < 2)
            {
                // Setups saved before version 2 have no Fast flag, so it takes the value of the
                // obsolete Inst flag. The Slow flag is left as loaded. The obsolete parameter must
                // stay registered so that this copy has a value to read.
                Parameters[Inst100msLoggedFastName].Value = Parameters[Inst100msLoggedObsoleteName].Value;
            }
        }

        /// <summary>
        /// The finalizer only forwards to Dispose(false) so that base cleanup also runs when
        /// Dispose is never called.
        /// </summary>
        ~LoggingSLMSetupParameterGroup()
        {
            Dispose(false);
        }
        #endregion

        #region Parameter definitions
        /// <summary>
        /// Instance field initializers run before the constructor body, so this list is already
        /// filled when the boolean parameters are created.
        /// </summary>
        private readonly object[] booleanList =
            {
                false, 
                true
            };
        #endregion
    }
}
