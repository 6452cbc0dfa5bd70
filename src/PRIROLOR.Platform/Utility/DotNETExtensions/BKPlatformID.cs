using global::System;

namespace PRIROLOR.Platform.Utility.DotNETExtensions {
  /// <summary>
  /// Kind of machine the application runs on (bit flags).
  /// </summary>
  [Flags]
  public enum BKPlatformID {
    None = 0,
    DevelopmentMachine = 0x01,
    PocketPC = 0x02,
    Type22x0 = 0x04,
    Type22x1 = 0x08
  }
}
