/*
 * A static pass-through to System.Environment. Each property reads the platform value on every
 * access, and GetLogicalDrives returns a new array of drive names on every call.
 */
namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Environment values of the application; hands on to System.Environment.
  /// </summary>
  public static class Environment {

    public static string NewLine {
      get { return global::System.Environment.NewLine; }
    }

    public static string MachineName {
      get { return global::System.Environment.MachineName; }
    }

    public static string SystemDirectory {
      get { return global::System.Environment.SystemDirectory; }
    }

    public static string[] GetLogicalDrives() {
      return global::System.Environment.GetLogicalDrives();
    }
  }
}
