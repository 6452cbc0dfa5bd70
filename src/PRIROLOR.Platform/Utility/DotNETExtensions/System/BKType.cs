using global::System;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Type helpers; hand on to System.Type.
  /// </summary>
  public static class BKType {

    /// <summary>
    /// The type of an assembly-qualified name ("type, assembly"), or null when it cannot be
    /// found.
    /// </summary>
    public static Type GetType(string typeName) {
      return Type.GetType(typeName);
    }
  }
}
