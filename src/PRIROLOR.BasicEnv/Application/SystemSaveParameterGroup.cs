/*
 * Defines several model parameter groups. Each constructor sets a GroupId, then builds named
 * parameters through ParameterFactory, localizes each one through the ILocalizationManager and
 * adds it to the inherited Parameters collection. Inside a constructor, Version is assigned in
 * ascending steps just before each block of parameters, so the last assignment leaves the group at
 * its current version. SetupLoaded receives the version of loaded data and assigns values to
 * parameters introduced after that version. LoggingSetupNoSaveParameterGroup takes the Parameters
 * collection of a LoggingSetupParameterGroup and references three of its period parameters from an
 * array parameter, so the setup group must exist first.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Group 1, which ends construction at Version 2 with four parameters: SerialNo, User,
  /// InstrumentType and SlmGeneration.
  /// </summary>
  public class SystemSaveParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string SerialNoName = "SerialNo";
    public const string UserName = "User";
    public const string InstrumentTypeName = "InstrumentType";
    public const string SlmGenerationName = "SlmGeneration";

    /// <summary>
    /// One-element list passed as the third factory argument for User, but only when the
    /// constructor's validation flag is true.
    /// </summary>
    private readonly string[] userList = { "" };

    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Only forwards to the base class; this group holds nothing of its own to release.
      base.Dispose(disposing);
    }
    #endregion

    /// <summary>
    /// The validation flag only changes how User is created: with the userList value list when
    /// true, or without one when false.
    /// </summary>
    public SystemSaveParameterGroup(ILocalizationManager lm, bool validation)
      : base(lm)
    {
      GroupId = 1;
      IParameter parameter = null;

      #region Since Version 0
      Version = 0;
      parameter = ParameterFactory.CreateScalarParameter(SerialNoName, ParameterDataType.String);
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);

      if (validation)
      {
        parameter = ParameterFactory.CreateScalarParameter(UserName, ParameterDataType.String, userList);
      }
      else
      {
        parameter = ParameterFactory.CreateScalarParameter(UserName, ParameterDataType.String);
      }
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);
      // Undefined is set on the User parameter only, after it has been localized and added.
      parameter.Undefined = true;
      #endregion
      #region Since Version 1
      // InstrumentType belongs to version 1, so SetupLoaded assigns its default when loaded data
      // is older than that.
      Version = 1;
      parameter = ParameterFactory.CreateScalarParameter(InstrumentTypeName, ParameterDataType.String);
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);
      #endregion
      #region Since Version 2
      Version = 2;
      // The allowed values are the five listed SlmGeneration members, with UnknownGeneration
      // first.
      parameter = ParameterFactory.CreateScalarParameter(
        SlmGenerationName, ParameterDataType.Enum, new object[] {
    SlmGeneration.UnknownGeneration, SlmGeneration.G1, SlmGeneration.G2, SlmGeneration.G3, SlmGeneration.G4
  }
      );
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);
      #endregion
    }

    /// <summary>
    /// Same as the two-argument constructor with validation set to true.
    /// </summary>
    public SystemSaveParameterGroup(ILocalizationManager lm)
      : this(lm, true)
    {
    }

    /// <summary>
    /// Fills parameters the saved data cannot contain. For savedVersion 0 both branches run:
    /// InstrumentType gets its DefaultValue and SlmGeneration gets G3. For savedVersion 1 only
    /// SlmGeneration is set. For 2 or higher nothing changes.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
      if (savedVersion < 1)
      {
        Parameters[InstrumentTypeName].Value = Parameters[InstrumentTypeName].DefaultValue;
      }

      if (savedVersion < 2)
      {
        // Uses the fixed value G3 instead of the parameter's DefaultValue, unlike the
        // InstrumentType branch above.
        Parameters[SlmGenerationName].Value = SlmGeneration.G3;
      }
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~SystemSaveParameterGroup()
    {
      // Finalizer path: passes false so the base Dispose knows it was not called explicitly.
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Group 2, which ends at Version 2 with StopMode, PresetTimespan, Autorange and SetupLockedMode.
  /// Both constructors share one body in DoSetupParameterGroup.
  /// </summary>
  public class SetupParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string StopModeName = "StopMode";
    public const string PresetTimespanName = "PresetTimespan";
    public const string AutorangeName = "Autorange";
    public const string SetupLockedModeName = "SetupLockedMode";

    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    public SetupParameterGroup(ILocalizationManager lm)
      : base(lm)
    {
      // Passing TimeSpan.MinValue for both bounds makes DoSetupParameterGroup choose the
      // PresetTimespan overload without a range.
      DoSetupParameterGroup(lm, TimeSpan.MinValue, TimeSpan.MinValue);
    }

    public SetupParameterGroup(ILocalizationManager lm, TimeSpan minValue, TimeSpan maxValue)
      : base(lm)
    {
      DoSetupParameterGroup(lm, minValue, maxValue);
    }

    /// <summary>
    /// Builds the whole parameter list. In this group each parameter is localized before it is
    /// added, whereas SystemSaveParameterGroup adds first.
    /// </summary>
    private void DoSetupParameterGroup(ILocalizationManager lm, TimeSpan minValue, TimeSpan maxValue)
    {
      GroupId = 2;
      #region Since Version 0
      Version = 0;
      IParameter parameter = null;

      parameter = ParameterFactory.CreateScalarParameter(StopModeName, ParameterDataType.Enum, new object[] { StopMode.Manual, StopMode.Preset });
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      // Only the pair (MinValue, MinValue) selects the unbounded overload. If either bound
      // differs, the bounded overload gets both values as given. For example, (MinValue, 1 hour)
      // creates a range whose lower end is TimeSpan.MinValue.
      if (minValue == TimeSpan.MinValue && maxValue == TimeSpan.MinValue)
      {
        parameter = ParameterFactory.CreateScalarParameter(PresetTimespanName, ParameterDataType.TimeSpan);
      }
      else
      {
        parameter = ParameterFactory.CreateScalarParameter(PresetTimespanName, ParameterDataType.TimeSpan, minValue, maxValue);
      }
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
      #region Since Version 1
      Version = 1;
      parameter = ParameterFactory.CreateScalarParameter(AutorangeName, ParameterDataType.Enum, new object[] { Autorange.Off, Autorange.On });
      // This default is what SetupLoaded copies into Value when loaded data is older than version
      // 1.
      parameter.DefaultValue = Autorange.Off;
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
      #region Since Version 2
      Version = 2;
      parameter = ParameterFactory.CreateScalarParameter(SetupLockedModeName, ParameterDataType.Boolean);
      // The default false is also what SetupLoaded copies into Value when loaded data is older
      // than version 2.
      parameter.DefaultValue = false;
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
    }

    /// <summary>
    /// For savedVersion 0 both Autorange and SetupLockedMode are reset to their defaults. For 1
    /// only SetupLockedMode is reset. For 2 or higher nothing is assigned.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
      if (savedVersion < 1)
      {
        Parameters[AutorangeName].Value = Parameters[AutorangeName].DefaultValue;
      }

      if (savedVersion < 2)
      {
        Parameters[SetupLockedModeName].Value = Parameters[SetupLockedModeName].DefaultValue;
      }
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~SetupParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Group 4, which ends at Version 1 with two weighting enums, a boolean and a period TimeSpan.
  /// </summary>
  public class SLMParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string BroadBandFreqWeightName = "BroadBandFreqWeight";
    public const string PeakFreqWeightName = "PeakFreqWeight";
    public const string ExtendedLowFrequencyName = "ExtendedLowFrequency";
    public const string LAeqdTPeriodTimeName = "LAeqdTPeriodTime";

    /// <summary>
    /// Shared value list of false and true, passed as the allowed values of the
    /// ExtendedLowFrequency boolean.
    /// </summary>
    private readonly object[] booleanList = new object[] { false, true };
    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    public SLMParameterGroup(ILocalizationManager lm, bool validation)
      : base(lm)
    {
      GroupId = 4;
      #region Since Version 0
      Version = 0;
      IParameter parameter = null;

      // The six combined broadband weightings, in the order they are offered.
      parameter = ParameterFactory.CreateScalarParameter(BroadBandFreqWeightName, ParameterDataType.Enum, new object[] {
                                                         BroadBandFreqWeight.AZ , BroadBandFreqWeight.AC , BroadBandFreqWeight.CZ , BroadBandFreqWeight.BZ , BroadBandFreqWeight.BC , BroadBandFreqWeight.ZZ });
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      // With validation on, the peak weighting list omits B. Without validation, B is also
      // accepted.
      if (validation)
      {
        parameter = ParameterFactory.CreateScalarParameter(PeakFreqWeightName, ParameterDataType.Enum, new object[] {
                                                           FreqWeight.A , FreqWeight.C , FreqWeight.Z });
      }
      else
      {
        parameter = ParameterFactory.CreateScalarParameter(PeakFreqWeightName, ParameterDataType.Enum, new object[] {
                                                           FreqWeight.A , FreqWeight.C , FreqWeight.Z , FreqWeight.B });
      }
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(ExtendedLowFrequencyName, ParameterDataType.Boolean, booleanList);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
      #region Since Version 1
      Version = 1;
      // The range is 1 minute to 1 hour. The default set below (15 minutes) lies inside it.
      parameter = ParameterFactory.CreateScalarParameter(LAeqdTPeriodTimeName, ParameterDataType.TimeSpan, TimeSpan.FromMinutes(1), TimeSpan.FromHours(1));
      parameter.DefaultValue = new TimeSpan(0, 15, 0);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
    }

    /// <summary>
    /// No values are assigned here for any saved version.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~SLMParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Group 39, holding a single version-0 enum parameter.
  /// </summary>
  public class NoiseParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string CPBLoudnessName = "CPBLoudness";

    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    public NoiseParameterGroup(ILocalizationManager lm)
      : base(lm)
    {
      GroupId = 39;
      #region Since Version 0
      Version = 0;
      IParameter parameter = null;

      parameter = ParameterFactory.CreateScalarParameter(CPBLoudnessName, ParameterDataType.Enum, new object[] {
                                                         Loudness.FreeField, Loudness.DifuseField , Loudness.Auto });
      lm.Localize(parameter, parameter.Name);
      parameter.Enabled = true;
      // DefaultValue and UndefinedValue are both Auto, the last of the three allowed values.
      parameter.DefaultValue = Loudness.Auto;
      parameter.UndefinedValue = Loudness.Auto;
      Parameters.Add(parameter);
      #endregion
    }

    protected override void SetupLoaded(int savedVersion)
    {
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~NoiseParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Group 9, which ends at Version 1. The three period parameters Total, Logged and Fast all share
  /// the localization key LoggingPeriodTimespanName instead of their own names.
  /// </summary>
  public class LoggingSetupParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string TotalLoggingTimespanName = "TotalLoggingTimespan";
    public const string LoggingPeriodTimespanName = "LoggingPeriodTimespan";
    /// <summary>
    /// The Group and Result names are not created by this class. LoggingSetupNoSaveParameterGroup
    /// uses them for its own parameters.
    /// </summary>
    public const string LoggingPeriodTimespanNameGroup = "LoggingPeriodTimespan-Group";
    public const string LoggingPeriodTimespanNameTotal = "LoggingPeriodTimespan-Total";
    public const string LoggingPeriodTimespanNameLogged = "LoggingPeriodTimespan-Logged";
    public const string LoggingPeriodTimespanNameFast = "LoggingPeriodTimespan-Fast";
    public const string LoggingPeriodTimespanNameResult = "LoggingPeriodTimespan-Result";
    public const string SyncLoggingPeriodsWithClockName = "SyncLoggingPeriodsWithClock";
    public const string FullStatisticsLoggedName = "FullStatisticsLogged";
    public const string PreMarkerTimeName = "PreMarkerTime";
    public const string CICCheckName = "CICCheck";

    private readonly object[] booleanList = new object[] { false, true };
    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    public LoggingSetupParameterGroup(ILocalizationManager lm)
      : base(lm)
    {
      GroupId = 9;
      #region Since Version 0
      Version = 0;
      IParameter parameter = null;

      // Total logging time may range from 1 second to 31 days.
      parameter = ParameterFactory.CreateScalarParameter(TotalLoggingTimespanName, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromDays(31));
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      // Minimum and maximum are both 1 second, so the Total period can only hold that value.
      parameter = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameTotal, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
      // Localized under the shared key, not under the parameter's own name. RemoveAutoLocalization
      // below must map back to the same key.
      lm.Localize(parameter, LoggingPeriodTimespanName);
      Parameters.Add(parameter);

      // The Logged period ranges from 1 second to 1 day.
      parameter = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameLogged, ParameterDataType.TimeSpan, TimeSpan.FromSeconds(1), TimeSpan.FromDays(1));
      lm.Localize(parameter, LoggingPeriodTimespanName);
      Parameters.Add(parameter);

      // The Fast period is fixed at 100 milliseconds, because minimum and maximum are equal.
      parameter = ParameterFactory.CreateScalarParameter(LoggingPeriodTimespanNameFast, ParameterDataType.TimeSpan, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100));
      lm.Localize(parameter, LoggingPeriodTimespanName);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(SyncLoggingPeriodsWithClockName, ParameterDataType.Boolean, booleanList);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(FullStatisticsLoggedName, ParameterDataType.Boolean, booleanList);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      // Int32 range 0 to 5.
      parameter = ParameterFactory.CreateScalarParameter(PreMarkerTimeName, ParameterDataType.Int32, 0, 5);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
      #region Since Version 1
      Version = 1;
      parameter = ParameterFactory.CreateScalarParameter(CICCheckName, ParameterDataType.Enum, new object[] {
                                                         OffOn.off , OffOn.on });
      parameter.DefaultValue = OffOn.off;
      // Both DefaultValue and Value start as off, so a new group and one migrated by SetupLoaded
      // agree.
      parameter.Value = OffOn.off;
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
    }

    /// <summary>
    /// For each parameter, removes localization with the key it was localized under. The three
    /// period parameters use LoggingPeriodTimespanName; every other parameter uses its own Name.
    /// The key passed here has to match the key used in the constructor.
    /// </summary>
    public override void RemoveAutoLocalization()
    {
      // The count is read once, so the loop expects Parameters not to change while it runs.
      int count = Parameters.Count;
      for (int i = 0; i < count; i++)
      {
        IParameter parameter = Parameters[i];
        string name = parameter.Name;
        switch (name)
        {
          case LoggingPeriodTimespanNameTotal:
          case LoggingPeriodTimespanNameLogged:
          case LoggingPeriodTimespanNameFast:
            name = LoggingPeriodTimespanName;
            break;
        }
        lm.RemoveAutoLocalization(parameter, name);
      }
    }

    /// <summary>
    /// Loaded data older than version 1 has no CICCheck, so it gets its default, off.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
      if (savedVersion < 1)
      {
        Parameters[CICCheckName].Value = Parameters[CICCheckName].DefaultValue;
      }
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~LoggingSetupParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Uses GroupId and Version -1 instead of the numbering of the saved groups. It holds runtime
  /// logging state plus an array that references the setup group's period parameters.
  /// </summary>
  public class LoggingSetupNoSaveParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string CurrentLoggingTimeName = "CurrentLoggingTime";
    public const string CurrentLoggingTimeNameSet = "CurrentLoggingTime-Set";
    public const string CurrentLoggingTimeNameResult = "CurrentLoggingTime-Result";
    public const string FreezeModeName = "FreezeMode";
    public const string LoadLoggingTimeBeginName = "LoadLoggingTimeBegin";
    public const string LoadLoggingTimeEndName = "LoadLoggingTimeEnd";
    public const string LoadLoggingModeName = "LoadLoggingMode";
    public const string ResultSelectorName = "ResultSelector";
    public const string SettingResultSelectorName = "SettingResultSelector";
    public const string MarkersLoadedName = "MarkersLoaded";
    public const string AutoCICCheckOnName = "AutoCICCheckOn";
    public const string RecordedLoggingPerSecondName = "RecordedLoggingPerSecondName";

    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    /// <summary>
    /// setupParameters is indexed by the Total, Logged and Fast period names of
    /// LoggingSetupParameterGroup, so it must contain all three, for example that group's
    /// Parameters.
    /// </summary>
    public LoggingSetupNoSaveParameterGroup(ILocalizationManager lm, IParameterCollection setupParameters)
      : base(lm)
    {
      GroupId = -1;
      Version = -1;
      IParameter parameter = null;

      parameter = ParameterFactory.CreateScalarParameter(CurrentLoggingTimeNameSet, ParameterDataType.DateTimeZone);
      // AlwaysUpdate is set on both CurrentLoggingTime parameters, which share the
      // CurrentLoggingTimeName key.
      parameter.AlwaysUpdate = true;
      lm.Localize(parameter, CurrentLoggingTimeName);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(CurrentLoggingTimeNameResult, ParameterDataType.DateTimeZone);
      parameter.AlwaysUpdate = true;
      lm.Localize(parameter, CurrentLoggingTimeName);
      Parameters.Add(parameter);

      // The Result period ranges from 0 milliseconds to 1 day and is localized under the shared
      // period key.
      parameter = ParameterFactory.CreateScalarParameter(LoggingSetupParameterGroup.LoggingPeriodTimespanNameResult, ParameterDataType.TimeSpan, TimeSpan.FromMilliseconds(0), TimeSpan.FromDays(1));
      lm.Localize(parameter, LoggingSetupParameterGroup.LoggingPeriodTimespanName);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(FreezeModeName, ParameterDataType.Boolean, new object[] { false, true });
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      // Begin and end both start at the UTC time of construction. Unlike most parameters here,
      // neither is localized.
      parameter = ParameterFactory.CreateScalarParameter(LoadLoggingTimeBeginName, ParameterDataType.DateTime);
      parameter.ValueDateTime = DateTime.UtcNow;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(LoadLoggingTimeEndName, ParameterDataType.DateTime);
      parameter.ValueDateTime = DateTime.UtcNow;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(LoadLoggingModeName, ParameterDataType.Enum,
                                                         new object[] { LoadLoggingMode.None , LoadLoggingMode.Relative, LoadLoggingMode.RelativeLess, LoadLoggingMode.RelativeGreater, LoadLoggingMode.Absolute });
      // Value starts as Absolute, the last of the five modes.
      parameter.Value = LoadLoggingMode.Absolute;
      Parameters.Add(parameter);

      // The selector values Total, Logged and Fast follow the same order as array elements 0, 1
      // and 2 set below.
      parameter = ParameterFactory.CreateScalarParameter(ResultSelectorName, ParameterDataType.Enum,
                                                         new object[] { OutputParameterGroupIndex.Total, OutputParameterGroupIndex.Logged, OutputParameterGroupIndex.Fast });
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);

      parameter = ParameterFactory.CreateScalarParameter(SettingResultSelectorName, ParameterDataType.Boolean);
      Parameters.Add(parameter);
      lm.Localize(parameter, parameter.Name);

      // Array parameter created through CreateParameter instead of CreateScalarParameter, then
      // filled by index after it has been added.
      parameter = ParameterFactory.CreateParameter(LoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup, ParameterDataType.Array, 1, false);
      Parameters.Add(parameter);
      lm.Localize(parameter, LoggingSetupParameterGroup.LoggingPeriodTimespanName);
      // Looked up again by name and cast with as, so array is null if the stored parameter does
      // not implement IParameterArray.
      IParameterArray array = Parameters[LoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup] as IParameterArray;
      // Elements 0, 1 and 2 receive the Total, Logged and Fast parameters found in
      // setupParameters, in that order.
      array[0] = setupParameters[LoggingSetupParameterGroup.LoggingPeriodTimespanNameTotal];
      array[1] = setupParameters[LoggingSetupParameterGroup.LoggingPeriodTimespanNameLogged];
      array[2] = setupParameters[LoggingSetupParameterGroup.LoggingPeriodTimespanNameFast];

      parameter = ParameterFactory.CreateScalarParameter(MarkersLoadedName, ParameterDataType.Boolean, new object[] { false, true });
      lm.Localize(parameter, parameter.Name);
      // MarkersLoaded starts true, while AutoCICCheckOn below starts false.
      parameter.Value = true;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(AutoCICCheckOnName, ParameterDataType.Boolean, new object[] { false, true });
      lm.Localize(parameter, parameter.Name);
      parameter.Value = false;
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(RecordedLoggingPerSecondName, ParameterDataType.Double);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
    }

    /// <summary>
    /// Maps the Set and Result time parameters to CurrentLoggingTimeName, and the Result and Group
    /// period parameters to LoggingPeriodTimespanName. These are the keys used when they were
    /// localized. Every other parameter is passed with its own Name.
    /// </summary>
    public override void RemoveAutoLocalization()
    {
      int count = Parameters.Count;
      for (int i = 0; i < count; i++)
      {
        IParameter parameter = Parameters[i];
        string name = parameter.Name;
        switch (name)
        {
          case CurrentLoggingTimeNameSet:
          case CurrentLoggingTimeNameResult:
            name = CurrentLoggingTimeName;
            break;
          case LoggingSetupParameterGroup.LoggingPeriodTimespanNameResult:
          case LoggingSetupParameterGroup.LoggingPeriodTimespanNameGroup:
            name = LoggingSetupParameterGroup.LoggingPeriodTimespanName;
            break;
        }
        lm.RemoveAutoLocalization(parameter, name);
      }
    }

    /// <summary>
    /// No values are assigned here for any saved version.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~LoggingSetupNoSaveParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Group 10, which holds six version-0 string parameters, each localized under its own name.
  /// </summary>
  public class LoggingMarkerParameterGroup : ModelParameterGroup, IDisposable
  {
    public const string Marker1Name = "Marker1Name";
    public const string Marker2Name = "Marker2Name";
    public const string Marker3Name = "Marker3Name";
    public const string Marker4Name = "Marker4Name";
    public const string Marker5Name = "Marker5Name";
    public const string Marker6Name = "Marker6Name";

    private readonly object[] booleanList = new object[] { false, true };
    #region IDisposable Members

    /// <summary>
    /// Free the resources used by the object
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
    #endregion

    public LoggingMarkerParameterGroup(ILocalizationManager lm)
      : base(lm)
    {
      GroupId = 10;
      #region Since Version 0
      Version = 0;
      IParameter parameter = null;

      parameter = ParameterFactory.CreateScalarParameter(Marker1Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(Marker2Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(Marker3Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(Marker4Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(Marker5Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);

      parameter = ParameterFactory.CreateScalarParameter(Marker6Name, ParameterDataType.String);
      lm.Localize(parameter, parameter.Name);
      Parameters.Add(parameter);
      #endregion
    }

    /// <summary>
    /// No values are assigned here for any saved version.
    /// </summary>
    protected override void SetupLoaded(int savedVersion)
    {
    }

    #region Boilerplate for IDisposable Pattern
    /// <summary>
    /// Destructor in case we were not explicitly disposed
    /// </summary>
    ~LoggingMarkerParameterGroup()
    {
      Dispose(false);
    }
    #endregion
  }

}
