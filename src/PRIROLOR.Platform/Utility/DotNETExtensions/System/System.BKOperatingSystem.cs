using global::System;
using global::System.Configuration;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// What kind of machine the application runs on. The kind is read from the application setting
  /// "BKPlatformID" (flag names of BKPlatformID, e.g. "Type22x0, DevelopmentMachine"); without
  /// that setting the machine counts as a development machine.
  /// </summary>
  public static class BKOperatingSystem {

    private static readonly BKPlatformID platformID = BKOperatingSystem.ReadPlatformID();

    private static BKPlatformID ReadPlatformID() {
      string setting = ConfigurationManager.AppSettings["BKPlatformID"];
      if (string.IsNullOrEmpty(setting)) {
        return BKPlatformID.DevelopmentMachine;
      }
      return (BKPlatformID)Enum.Parse(typeof(BKPlatformID), setting, true);
    }

    public static BKPlatformID BKPlatformID {
      get { return BKOperatingSystem.platformID; }
    }

    /// <summary>
    /// Pointer size of the process in bits (32 or 64).
    /// </summary>
    public static int AddressSize {
      get { return IntPtr.Size * 8; }
    }

    public static bool IsPocketPC {
      get { return (BKOperatingSystem.platformID & BKPlatformID.PocketPC) != 0; }
    }

    public static bool IsType22x0 {
      get { return (BKOperatingSystem.platformID & BKPlatformID.Type22x0) != 0; }
    }

    public static bool IsType22x1 {
      get { return (BKOperatingSystem.platformID & BKPlatformID.Type22x1) != 0; }
    }
  }
}
