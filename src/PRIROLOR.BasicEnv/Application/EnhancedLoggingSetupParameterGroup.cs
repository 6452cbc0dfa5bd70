using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Class holding parameters for enhanced logging setup
    /// </summary>
    public class EnhancedLoggingSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// Name of the parameter holding the logging period obsolete. Obsolete since version 5.
        /// </summary>
        public const string LoggingPeriodTimespanNameReportObsolete = "LoggingPeriodTimespan-ReportObsolete";

        /// <summary>
        /// Name of the parameter holding the logging period Report
        /// </summary>
        public const string LoggingPeriodTimespanNameReport = "LoggingPeriodTimespan-Report";

        /// <summary>
        /// Name of the parameter holding the total logging time span
        /// </summary>
        public const string TotalLoggingTimespanName = "TotalLoggingTimespan";

        /// <summary>
        /// Name of the parameter holding the logging period
        /// </summary>
        public const string LoggingPeriodTimespanName = "LoggingPeriodTimespan";

        /// <summary>
        /// Name of the parameter holding the logging period group
        /// </summary>
        public const string LoggingPeriodTimespanNameGroup = "LoggingPeriodTimespan-Group";

        /// <summary>
        /// Name of the parameter holding the logging period total
        /// </summary>
        public const string LoggingPeriodTimespanNameTotal = "LoggingPeriodTimespan-Total";

        /// <summary>
        /// Name of the parameter holding the logging period logged
        /// </summary>
        public const string LoggingPeriodTimespanNameLogged = "LoggingPeriodTimespan-Logged";

        /// <summary>
        /// Name of the parameter holding the logging period fast
        /// </summary>
        public const string LoggingPeriodTimespanNameFast = "LoggingPeriodTimespan-Fast";

        /// <summary>
        /// Name of the parameter holding the logging period result. Logging period measured i.e. logging only happens at result.
        /// </summary>
        public const string LoggingPeriodTimespanNameResult = "LoggingPeriodTimespan-Result";

        /// <summary>
        /// Name of the parameter holding the start of logging synchronization.
        /// </summary>
        public const string SyncLoggingPeriodsWithClockName = "SyncLoggingPeriodsWithClock";

        /// <summary>
        /// Provide full statistics; i.e. not only mean values, max and min are logged too.
        /// </summary>
        public const string FullStatisticsLoggedName = "FullStatisticsLogged";

        /// <summary>
        /// Name of the parameter holding the pre marker time.
        /// </summary>
        public const string PreMarkerTimeName = "PreMarkerTime";

        /// <summary>
        /// Parameter holding day start hour
        /// </summary>
        public const string DayStartHourName = "DayStartHour";

        /// <summary>
        /// Parameter holding evening start hour
        /// </summary>
        public const string EveningStartHourName = "EveningStartHour";

        /// <summary>
        /// Parameter holding night start hour
        /// </summary>
        public const string NightStartHourName = "NightStartHour";

        /// <summary>
        /// Parameter holding evening penalty
        /// </summary>
        public const string EveningPenaltyName = "EveningPenalty";

        /// <summary>
        /// Parameter holding night penalty
        /// </summary>
        public const string NightPenaltyName = "NightPenalty";

        /// <summary>
        /// Name of the parameter whether the logging takes selected result measurements as effective or every measurement
        /// </summary>
        public const string StatisticsCpbEnhancedLoggingSelectorName = "StatisticsCpbEnhancedLoggingSelector";

        /// <summary>
        /// Parameter identifying save time of logged data.
        /// </summary>
        public const string SaveLoggedDataAtName = "SaveLoggedDataAt";

        /// <summary>
        /// Parameter identifying whether logging is continuous.
        /// </summary>
        public const string ContinuousLoggingName = "ContinuousLogging";

        /// <summary>
        /// Name/identifier for DailyCIC enum parameter (None, Once, Twice, Thrice, Fourtimes)
        /// </summary>
        public const string DailyCICName = "DailyCIC";

        /// <summary>
        /// Time length of the First DailyCIC
        /// </summary>
        public const string FirstCheckName = "FirstCheck";

        /// <summary>
        /// Time length of the Second DailyCIC
        /// </summary>
        public const string SecondCheckName = "SecondCheck";

        /// <summary>
        /// Time length of the Third DailyCIC
        /// </summary>
        public const string ThirdCheckName = "ThirdCheck";

        /// <summary>
        /// Time length of the Fourth DailyCIC
        /// </summary>
        public const string FourthCheckName = "FourthCheck";

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">if set to true the class should also dispose managed resources and clean callbacks.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private readonly object[] booleanList = new object[] { false, true };
        
        /// <summary>
        /// Initializes a new instance of the EnhancedLoggingSetupParameterGroup class.
        /// </summary>
        public EnhancedLoggingSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // Group id 15 identifies this group among saved groups, so it must stay unique and
            // unchanged or earlier saved settings will no longer match this group.
            GroupId = 15;
            // Version is raised step by step while parameters are added; every parameter added
            // after a Version assignment belongs to that version, and SetupLoaded compares the
            // saved version with these steps to decide what to migrate.
            Version = 0;

            IParameter p = null;

            ////Version == 0
            p = ParameterFactory.CreateScalarParameter(TotalLoggingTimespanName, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromDays(31));
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Minimum and maximum are both one second, so the Total logging period is fixed and
            // cannot be changed by the user.
            p = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameTotal, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            // Total, Logged and Fast all share the LoggingPeriodTimespan localization text;
            // RemoveAutoLocalization must map them back to the same name.
            lm.Localize(p, LoggingPeriodTimespanName);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameLogged, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromDays(1));
            lm.Localize(p, LoggingPeriodTimespanName);
            Parameters.Add(p);

            // Fixed at 100 ms, as both bounds are equal.
            p = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameFast, ParameterDataType.TimeSpan, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100));
            lm.Localize(p, LoggingPeriodTimespanName);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(SyncLoggingPeriodsWithClockName, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(FullStatisticsLoggedName, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Pre marker time accepts whole values from 0 to 5.
            p = ParameterFactory.CreateScalarParameter(PreMarkerTimeName, ParameterDataType.Int32, 0, 5);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Kept only so that values saved before version 5 can still be read and moved to
            // LoggingPeriodTimespanNameReport in SetupLoaded. It is not localized, and it must
            // stay at this position.
            p = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameReportObsolete, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromDays(1));
            Parameters.Add(p);

            //Version == 1
            Version = 1;

            p = ParameterFactory.CreateScalarParameter(DayStartHourName, ParameterDataType.DateTime);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(EveningStartHourName, ParameterDataType.DateTime);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(NightStartHourName, ParameterDataType.DateTime);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Penalties are in dB, limited to 0 to 20.
            p = ParameterFactory.CreateScalarParameter(EveningPenaltyName, ParameterDataType.Double, 0.0, 20.0);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(NightPenaltyName, ParameterDataType.Double, 0.0, 20.0);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            //Version == 2
            Version = 2;

            // The explicit default of false is what SetupLoaded assigns when loading groups saved
            // before version 2.
            p = ParameterFactory.CreateScalarParameter(StatisticsCpbEnhancedLoggingSelectorName, ParameterDataType.Boolean, booleanList);
            p.DefaultValue = false;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            //Version == 3
            Version = 3;

            // SetupLoaded resets this to its default for groups saved before version 3.
            p = ParameterFactory.CreateScalarParameter(SaveLoggedDataAtName, ParameterDataType.DateTime);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            //Version == 4
            Version = 4;

            p = ParameterFactory.CreateScalarParameter(ContinuousLoggingName, ParameterDataType.Boolean, booleanList);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            //Version == 5
            Version = 5;
            // The replacement report period has a one minute minimum, where the obsolete one
            // allowed one second. SetupLoaded rounds old values up to whole minutes so they stay
            // in range.
            p = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameReport, ParameterDataType.TimeSpan, TimeSpan.FromMinutes(1), TimeSpan.FromDays(1));
            lm.Localize(p, LoggingPeriodTimespanNameReport);
            Parameters.Add(p);

            //Version == 6
            Version = 6;

            // Added in version 6. Groups saved earlier get None and the default check times
            // through SetupLoaded.
            p = ParameterFactory.CreateScalarParameter(DailyCICName, ParameterDataType.Enum, DailyCICNumber.None, DailyCICNumber.Once, DailyCICNumber.Twice, DailyCICNumber.Thrice, DailyCICNumber.FourTimes);
            p.DefaultValue = DailyCICNumber.None;
            // Value is set as well as DefaultValue so a new group starts with no daily checks.
            p.Value = DailyCICNumber.None;
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            // Each check time is a time of day from 00:00:00 to 23:59:59. The defaults of 3, 9, 15
            // and 21 hours space the four checks six hours apart.
            p = ParameterFactory.CreateScalarParameter(FirstCheckName, ParameterDataType.TimeSpan, new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            p.DefaultValue = TimeSpan.FromHours(3);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
			
            p = ParameterFactory.CreateScalarParameter(SecondCheckName, ParameterDataType.TimeSpan, new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            p.DefaultValue = TimeSpan.FromHours(9);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(ThirdCheckName, ParameterDataType.TimeSpan, new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            p.DefaultValue = TimeSpan.FromHours(15);
            lm.Localize(p, p.Name);
            Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(FourthCheckName, ParameterDataType.TimeSpan, new TimeSpan(0, 0, 0), new TimeSpan(23, 59, 59));
            p.DefaultValue = TimeSpan.FromHours(21);
            lm.Localize(p, p.Name);
            Parameters.Add(p);
        }

        /// <summary>
        /// Removes the manual localization.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            // The count is read once before the loop; the loop does not add or remove parameters.
            for (int i = Parameters.Count, j = 0; j < i; j++)
            {
                IParameter p = Parameters[j];
                string name = p.Name;
                // Parameters that were localized under a name other than their own must be
                // unlocalized under that same name. This switch must match the lm.Localize calls
                // in the constructor.
                switch (name)
                {
                    case LoggingPeriodTimespanNameTotal:
                        name = LoggingPeriodTimespanName;
                        break;
                    case LoggingPeriodTimespanNameLogged:
                        name = LoggingPeriodTimespanName;
                        break;
                    case LoggingPeriodTimespanNameFast:
                        name = LoggingPeriodTimespanName;
                        break;
                    // These two cases map to the name they already have and are kept only to list
                    // every period parameter.
                    case LoggingPeriodTimespanNameReportObsolete:
                        name = LoggingPeriodTimespanNameReportObsolete;
                        break;
                    case LoggingPeriodTimespanNameReport:
                        name = LoggingPeriodTimespanNameReport;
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
            // Migrate from version 1
            if (savedVersion < 2)
            {
                Parameters[StatisticsCpbEnhancedLoggingSelectorName].Value = Parameters[StatisticsCpbEnhancedLoggingSelectorName].DefaultValue;
            }

            if (savedVersion < 3)
            {
                Parameters[SaveLoggedDataAtName].Value = Parameters[SaveLoggedDataAtName].DefaultValue;
            }

            // move LoggingPeriodTimepsanNameReportObsolete as it was innacurate.
            if (savedVersion < 5)
            {
                // Whole seconds are rounded up to the next minute and milliseconds are dropped.
                // For example, 1 h 2 min 30 s becomes 1 h 3 min, and 45 s becomes 1 min, which
                // fits the one minute minimum of the new parameter. A value with 0 s is copied
                // unchanged.
                TimeSpan temp = (TimeSpan)Parameters[LoggingPeriodTimespanNameReportObsolete].Value;
                if (temp.Seconds > 0)
                {
                    // If Minutes is 59 this passes 60. The TimeSpan constructor carries the extra
                    // minutes into the hour, so 2 h 59 min 10 s becomes 3 h.
                    temp = new TimeSpan(temp.Days, temp.Hours, temp.Minutes + 1, 0, 0);
                    Parameters[LoggingPeriodTimespanNameReport].Value = temp;
                }
                else
                {
                    Parameters[LoggingPeriodTimespanNameReport].Value = Parameters[LoggingPeriodTimespanNameReportObsolete].Value;
                }
            }

            // Bit our of order due to introduction of DailyCIC out of migration step mistake
            if (savedVersion < 6)
            {
                // The default is cast back to DailyCICNumber so the value stored is the enum type
                // and not just an object.
                Parameters[DailyCICName].Value = (DailyCICNumber)Parameters[DailyCICName].DefaultValue;
                Parameters[FirstCheckName].Value = Parameters[FirstCheckName].DefaultValue;
                Parameters[SecondCheckName].Value = Parameters[SecondCheckName].DefaultValue;
                Parameters[ThirdCheckName].Value = Parameters[ThirdCheckName].DefaultValue;
                Parameters[FourthCheckName].Value = Parameters[FourthCheckName].DefaultValue;
            }
        }

        #endregion

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~EnhancedLoggingSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
