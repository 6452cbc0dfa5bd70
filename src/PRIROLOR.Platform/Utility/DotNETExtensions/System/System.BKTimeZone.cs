using global::System;
using global::System.Collections.Generic;
using global::System.Globalization;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// A time zone of the machine's time zone list, with the registry view of its biases (minutes,
  /// UTC = local time + bias) and the instrument's current zone and daylight saving switch.
  /// The list is the machine's TimeZoneInfo list; Index is the position in that list.
  /// </summary>
  public class BKTimeZone : TimeZone {

    private static readonly object sync = new object();
    private static BKTimeZone[] timeZones;
    private static BKTimeZone currentTimeZone;
    private static bool daylightSavingsActive = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);

    private readonly TimeZoneInfo info;
    private readonly int index;

    /// <summary>
    /// Raised when the current time zone is changed.
    /// </summary>
    public static event EventHandler Changed;

    private BKTimeZone(TimeZoneInfo info, int index) {
      this.info = info;
      this.index = index;
    }

    /// <summary>
    /// All time zones; the same instances are returned on every call.
    /// </summary>
    public static BKTimeZone[] GetTimeZones() {
      lock (BKTimeZone.sync) {
        if (BKTimeZone.timeZones == null) {
          List<TimeZoneInfo> infos = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
          // The machine's own zone is always in the list, also when the system list lacks it.
          if (!infos.Exists(delegate(TimeZoneInfo info) { return info.Id == TimeZoneInfo.Local.Id; })) {
            infos.Add(TimeZoneInfo.Local);
          }
          BKTimeZone[] zones = new BKTimeZone[infos.Count];
          for (int i = 0; i < zones.Length; i++) {
            zones[i] = new BKTimeZone(infos[i], i);
          }
          BKTimeZone.timeZones = zones;
        }
        return BKTimeZone.timeZones;
      }
    }

    /// <summary>
    /// The zone with the given index, or null.
    /// </summary>
    public static BKTimeZone GetTimeZoneByIndex(int index) {
      BKTimeZone[] zones = BKTimeZone.GetTimeZones();
      return (index >= 0 && index < zones.Length) ? zones[index] : null;
    }

    /// <summary>
    /// The zone whose Name or StandardName is the given name (case ignored), or null.
    /// </summary>
    public static BKTimeZone GetTimeZoneByName(string name) {
      foreach (BKTimeZone zone in BKTimeZone.GetTimeZones()) {
        if (string.Equals(zone.Name, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(zone.StandardName, name, StringComparison.OrdinalIgnoreCase)) {
          return zone;
        }
      }
      return null;
    }

    /// <summary>
    /// The instrument's time zone; starts as the machine's local zone.
    /// </summary>
    public static new BKTimeZone CurrentTimeZone {
      get {
        lock (BKTimeZone.sync) {
          if (BKTimeZone.currentTimeZone == null) {
            string localId = TimeZoneInfo.Local.Id;
            foreach (BKTimeZone zone in BKTimeZone.GetTimeZones()) {
              if (zone.info.Id == localId) {
                BKTimeZone.currentTimeZone = zone;
              }
            }
          }
          return BKTimeZone.currentTimeZone;
        }
      }
      set {
        lock (BKTimeZone.sync) {
          BKTimeZone.currentTimeZone = value;
        }
        EventHandler handler = BKTimeZone.Changed;
        if (handler != null) {
          handler(null, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// True while the clock is on daylight saving time.
    /// </summary>
    public static bool DaylightSavingsActive {
      get { return BKTimeZone.daylightSavingsActive; }
      set { BKTimeZone.daylightSavingsActive = value; }
    }

    public int Index {
      get { return this.index; }
    }

    /// <summary>
    /// The key name of the zone (its id).
    /// </summary>
    public string Name {
      get { return this.info.Id; }
    }

    public override string StandardName {
      get { return this.info.StandardName; }
    }

    public override string DaylightName {
      get { return this.info.DaylightName; }
    }

    public string EnglishStandardName {
      get { return this.info.StandardName; }
    }

    /// <summary>
    /// Minutes to add to local standard time to get UTC.
    /// </summary>
    public int Bias {
      get { return -(int)this.info.BaseUtcOffset.TotalMinutes; }
    }

    /// <summary>
    /// The zone's biases and the daylight saving rule of the current year.
    /// </summary>
    public Time.TIME_ZONE_INFORMATION_REGISTRY TzRegistry {
      get {
        Time.TIME_ZONE_INFORMATION_REGISTRY tzi = new Time.TIME_ZONE_INFORMATION_REGISTRY();
        tzi.Bias = this.Bias;
        int year = DateTime.Now.Year;
        TimeZoneInfo.AdjustmentRule rule = this.GetRule(year);
        if (rule != null) {
          tzi.DaylightBias = -(int)rule.DaylightDelta.TotalMinutes;
          tzi.StandardDate = BKTimeZone.ToSystemTime(rule.DaylightTransitionEnd, year);
          tzi.DaylightDate = BKTimeZone.ToSystemTime(rule.DaylightTransitionStart, year);
        }
        return tzi;
      }
    }

    public override TimeSpan GetUtcOffset(DateTime time) {
      return this.info.GetUtcOffset(time);
    }

    public override DaylightTime GetDaylightChanges(int year) {
      TimeZoneInfo.AdjustmentRule rule = this.GetRule(year);
      if (rule == null) {
        return new DaylightTime(DateTime.MinValue, DateTime.MinValue, TimeSpan.Zero);
      }
      return new DaylightTime(BKTimeZone.TransitionDate(rule.DaylightTransitionStart, year),
        BKTimeZone.TransitionDate(rule.DaylightTransitionEnd, year), rule.DaylightDelta);
    }

    private TimeZoneInfo.AdjustmentRule GetRule(int year) {
      if (!this.info.SupportsDaylightSavingTime) {
        return null;
      }
      foreach (TimeZoneInfo.AdjustmentRule rule in this.info.GetAdjustmentRules()) {
        if (rule.DateStart.Year <= year && rule.DateEnd.Year >= year && rule.DaylightDelta != TimeSpan.Zero) {
          return rule;
        }
      }
      return null;
    }

    private static DateTime TransitionDate(TimeZoneInfo.TransitionTime transition, int year) {
      DateTime day;
      if (transition.IsFixedDateRule) {
        day = new DateTime(year, transition.Month, transition.Day);
      }
      else {
        // Week 1..4 is the n-th given weekday of the month, week 5 the last one.
        day = new DateTime(year, transition.Month, 1);
        day = day.AddDays(((int)transition.DayOfWeek - (int)day.DayOfWeek + 7) % 7);
        day = day.AddDays(7 * (transition.Week - 1));
        while (day.Month != transition.Month) {
          day = day.AddDays(-7);
        }
      }
      return day + transition.TimeOfDay.TimeOfDay;
    }

    /// <summary>
    /// A fixed date is given with its year; a rule "n-th weekday of the month" without year, with
    /// the week in wDay (5: the last one).
    /// </summary>
    private static Time.SYSTEMTIME ToSystemTime(TimeZoneInfo.TransitionTime transition, int year) {
      Time.SYSTEMTIME systemTime = new Time.SYSTEMTIME();
      if (transition.IsFixedDateRule) {
        systemTime.wYear = (short)year;
      }
      systemTime.wMonth = (short)transition.Month;
      systemTime.wDay = (short)(transition.IsFixedDateRule ? transition.Day : transition.Week);
      systemTime.wDayOfWeek = (short)transition.DayOfWeek;
      systemTime.wHour = (short)transition.TimeOfDay.Hour;
      systemTime.wMinute = (short)transition.TimeOfDay.Minute;
      systemTime.wSecond = (short)transition.TimeOfDay.Second;
      return systemTime;
    }
  }
}
