/*
 * A static pass-through to System.Diagnostics.Trace. Output goes to whatever is in Listeners, so
 * adding or removing a listener there changes where every WriteLine, Assert and Fail message ends
 * up.
 */
using global::System.Diagnostics;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics {
  /// <summary>
  /// Trace output of the application; hands on to System.Diagnostics.Trace.
  /// </summary>
  public static class Trace {

    public static TraceListenerCollection Listeners {
      get { return global::System.Diagnostics.Trace.Listeners; }
    }

    public static void Assert(bool condition) {
      // A false condition reports a failure through the listeners; a true condition does nothing.
      global::System.Diagnostics.Trace.Assert(condition);
    }

    public static void Assert(bool condition, string message) {
      global::System.Diagnostics.Trace.Assert(condition, message);
    }

    public static void Assert(bool condition, string message, string detailMessage) {
      global::System.Diagnostics.Trace.Assert(condition, message, detailMessage);
    }

    public static void Fail(string message) {
      global::System.Diagnostics.Trace.Fail(message);
    }

    public static void Fail(string message, string detailMessage) {
      global::System.Diagnostics.Trace.Fail(message, detailMessage);
    }

    public static void WriteLine(string message) {
      global::System.Diagnostics.Trace.WriteLine(message);
    }
  }
}
