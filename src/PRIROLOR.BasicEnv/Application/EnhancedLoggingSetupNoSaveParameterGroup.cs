using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Class holding parameters for enhanced logging. Parameters is NOT saved per measurement.
    /// </summary>
    public class EnhancedLoggingSetupNoSaveParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// Name of the parameter holding the set time for the freezed logging
        /// </summary>
        public const string CurrentLoggingTimeName = "CurrentLoggingTime";

        /// <summary>
        /// Name of the parameter holding the current logging time set
        /// </summary>
        public const string CurrentLoggingTimeNameSet = "CurrentLoggingTime-Set";

        /// <summary>
        /// Name of the parameter holding the current logging time result
        /// </summary>
        public const string CurrentLoggingTimeNameResult = "CurrentLoggingTime-Result";

        /// <summary>
        /// Name of the parameter holding the freeze mode toggling the frozen timing. Logging will output values at this time.
        /// </summary>
        public const string FreezeModeName = "FreezeMode";

        /// <summary>
        /// Name of the parameter holding the set time for the loaded logging
        /// </summary>
        public const string LoadLoggingTimeBeginName = "LoadLoggingTimeBegin";

        /// <summary>
        /// Name of the parameter holding the time for the end of the next loaded logging
        /// </summary>
        public const string LoadLoggingTimeEndName = "LoadLoggingTimeEnd";

        /// <summary>
        /// Name of the parameter holding the mode which time to load
        /// </summary>
        public const string LoadLoggingModeName = "LoadLoggingMode";

        /// <summary>
        /// Name of the parameter holding the selection of shown result
        /// </summary>
        public const string ResultSelectorName = "ResultSelector";

        /// <summary>
        /// Name of the parameter holding the set selection of shown result
        /// </summary>
        public const string SettingResultSelectorName = "SettingResultSelector";

        /// <summary>
        /// Name of the parameter whether the program UI is locked(i.e. measurement in Basic UI is ongoing) or not    
        /// </summary>
        public const string UserInterfaceLockName = "UserInterfaceLock";

        /// <summary>
        /// Name of the parameter holding the fact that if the Markers have been loaded
        /// </summary>
        public const string MarkersLoadedName = "MarkersLoaded";

        /// <summary>
        /// Name of the Parameter holding the fact that if the user wants to apply the auto cic check on results
        /// </summary>
        public const string AutoCICCheckOnName = "AutoCICCheckOn";

        /// <summary>
        /// Name of the parameter to hold the currently recorded LEq per second
        /// </summary>
        public const string RecordedLoggingPerSecondName = "RecordedLoggingPerSecondName";

        /// <summary>
        /// Name of the parameter holding the reached setup logging period
        /// </summary>
        public const string LoggingPeriodReachedName = "LoggingPeriodReached";

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">if set to true the class should also dispose managed resources and clean callbacks.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes a new instance of the EnhancedLoggingSetupNoSaveParameterGroup class.
        /// </summary>
        /// <param name="lm">Localization manager</param>
        /// <param name="setupParameters">Setup parameters containing Total-Group of timespans</param>
        public EnhancedLoggingSetupNoSaveParameterGroup(ILocalizationManager lm, IParameterCollection setupParameters)
            : base(lm)
        {
            // Group id and version of -1 keep this group out of saved settings; SetupLoaded has
            // nothing to migrate.
            GroupId = -1;
            Version = -1;

            IParameter p = null;

            // Set and Result both use the CurrentLoggingTime localization text;
            // RemoveAutoLocalization maps them back to it.
            p = ParameterFactory.CreateScalarParameter(CurrentLoggingTimeNameSet, ParameterDataType.DateTimeZone);

            Parameters.Add(p);
            // AlwaysUpdate is set on the parameter after it has been added to the collection, and
            // applies to the same object.
            p.AlwaysUpdate = true;

            lm.Localize(p, CurrentLoggingTimeName);

            p = ParameterFactory.CreateScalarParameter(CurrentLoggingTimeNameResult, ParameterDataType.DateTimeZone);
            Parameters.Add(p);
            p.AlwaysUpdate = true;

            lm.Localize(p, CurrentLoggingTimeName);

            // Unlike the saved periods, the result period allows zero as its minimum.
            p = ParameterFactory.CreateScalarParameter(EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameResult, ParameterDataType.TimeSpan, TimeSpan.FromMilliseconds(0), TimeSpan.FromDays(1));
            lm.Localize(p, EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanName);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(FreezeModeName, ParameterDataType.Boolean, false, true);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(LoadLoggingTimeBeginName, ParameterDataType.DateTime);
            // The load window starts as an empty range at the current UTC time. Because these two
            // are not localized, RemoveAutoLocalization unlocalizes them under their own names.
            p.ValueDateTime = DateTime.UtcNow;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(LoadLoggingTimeEndName, ParameterDataType.DateTime);
            p.ValueDateTime = DateTime.UtcNow;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(LoadLoggingModeName, ParameterDataType.Enum, LoadLoggingMode.None, LoadLoggingMode.Relative, LoadLoggingMode.RelativeLess, LoadLoggingMode.RelativeGreater, LoadLoggingMode.Absolute);
            // Absolute is the starting mode, even though None is the first allowed value.
            p.Value = LoadLoggingMode.Absolute;
            Parameters.Add(p);

            // Result selector choices: Total, Logged, Fast and Report.
            p = ParameterFactory.CreateScalarParameter(ResultSelectorName, ParameterDataType.Enum, OutputParameterGroupIndex.Total, OutputParameterGroupIndex.Logged, OutputParameterGroupIndex.Fast, OutputParameterGroupIndex.Report);
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            p = ParameterFactory.CreateScalarParameter(SettingResultSelectorName, ParameterDataType.Boolean);
            Parameters.Add(p);
            lm.Localize(p, p.Name);

            // The four entries below are filled by index into an array parameter, so their order
            // (Total, Logged, Fast, Report) must match the order of the result selector enum.
            p = ParameterFactory.CreateParameter(EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup, ParameterDataType.Array, 1, false);
            Parameters.Add(p);
            lm.Localize(p, EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanName);
            IParameterArray array = Parameters[EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup] as IParameterArray;
            // The entries are the parameter objects taken from setupParameters, so setupParameters
            // must already contain all four period parameters when this constructor runs. Each key
            // that is missing gives whatever the collection returns for an unknown name.
            array[0] = setupParameters[EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameTotal];
            array[1] = setupParameters[EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameLogged];
            array[2] = setupParameters[EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameFast];
            array[3] = setupParameters[EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameReport];

            p = ParameterFactory.CreateScalarParameter(UserInterfaceLockName, ParameterDataType.Boolean, false, true);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(MarkersLoadedName, ParameterDataType.Boolean, false, true);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(AutoCICCheckOnName, ParameterDataType.Boolean, false, true);
            lm.Localize(p, p.Name);
            // Auto CIC check starts switched off.
            p.Value = false;
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(RecordedLoggingPerSecondName, ParameterDataType.Double);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // AlwaysUpdate is set so the update fires each time this is assigned, even when the
            // same value is written again.
            p = ParameterFactory.CreateScalarParameter(LoggingPeriodReachedName, ParameterDataType.Boolean);
            Parameters.Add(p);
            p.AlwaysUpdate = true;
            lm.Localize(p, p.Name);
        }

        /// <summary>
        /// Removes the manual localization.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            for (int i = Parameters.Count, j = 0; j < i; j++)
            {
                IParameter p = Parameters[j];
                string name = p.Name;
                // This must stay in step with the lm.Localize calls in the constructor that use a
                // name other than the parameter's own.
                switch (name)
                {
                    case CurrentLoggingTimeNameSet:
                        name = CurrentLoggingTimeName;
                        break;
                    case CurrentLoggingTimeNameResult:
                        name = CurrentLoggingTimeName;
                        break;
                    case EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameResult:
                        name = EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanName;
                        break;
                    case EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup:
                        name = EnhancedLoggingSetupParameterGroup.LoggingPeriodTimespanName;
                        break;
                }

                lm.RemoveAutoLocalization(p, name);
            }
        }

        #region CALLBACKS

        /// <summary>
        /// Performs setup when a group is loaded.
        /// </summary>
        /// <param name="savedVersion">Version number of the loaded group</param>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        #endregion

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~EnhancedLoggingSetupNoSaveParameterGroup()
        {
            Dispose(false);
        }
    }
}
