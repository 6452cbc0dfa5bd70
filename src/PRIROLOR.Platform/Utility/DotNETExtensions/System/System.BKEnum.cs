/*
 * A static pass-through to System.Enum. Parse returns the enum value boxed as object and throws
 * ArgumentException for a name the enum type does not define.
 */
using global::System;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Enum helpers; hand on to System.Enum.
  /// </summary>
  public static class BKEnum {

    public static object Parse(Type enumType, string value) {
      return Enum.Parse(enumType, value);
    }

    public static object Parse(Type enumType, string value, bool ignoreCase) {
      return Enum.Parse(enumType, value, ignoreCase);
    }

    public static Array GetValues(Type enumType) {
      return Enum.GetValues(enumType);
    }
  }
}
