/*
 * Builds four scalar parameters in the constructor: an on/off flag, a period and a duration as
 * TimeSpan values, and a clock-sync flag. Each is localized under its own name and appended to the
 * inherited Parameters list. Version is 0 and SetupLoaded is empty, so saved setups are taken as
 * they are, with no step that depends on the saved version.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved timer trigger setup of the logging templates, GroupId 35, Version 0: whether the timer
    /// triggers, its period and duration, and whether the periods follow the clock.
    /// </summary>
    public class TimerTriggerSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// These names also serve as localization keys, because Add passes parameter.Name to
        /// Localize. Renaming a constant changes both the lookup name and the text key.
        /// </summary>
        public const string TimerTriggerEnableName = "TimerTriggerEnable";
        public const string TimerTriggerPeriodName = "TimerTriggerPeriod";
        public const string TimerTriggerDurationName = "TimerTriggerDuration";
        public const string TimerTriggerSyncWithClockName = "TimerTriggerSyncWithClock";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public TimerTriggerSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.TimerTriggerParameterGroupId;
            Version = 0;

            Add(ParameterFactory.CreateScalarParameter(TimerTriggerEnableName, ParameterDataType.Boolean));
            Add(ParameterFactory.CreateScalarParameter(TimerTriggerPeriodName, ParameterDataType.TimeSpan));
            Add(ParameterFactory.CreateScalarParameter(TimerTriggerDurationName, ParameterDataType.TimeSpan));
            Add(ParameterFactory.CreateScalarParameter(TimerTriggerSyncWithClockName, ParameterDataType.Boolean));
        }

        private void Add(IParameter parameter)
        {
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~TimerTriggerSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
