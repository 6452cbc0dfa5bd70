/*
 * Wraps one System.Diagnostics.Process object. The constructor is private, so GetCurrentProcess is
 * the only way to get an instance, and each call wraps a newly obtained process object. Every
 * member reads straight from the wrapped object.
 */
using global::System.Diagnostics;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics {
  /// <summary>
  /// A process of the machine; hands on to System.Diagnostics.Process.
  /// </summary>
  public sealed class Process {

    private readonly global::System.Diagnostics.Process process;

    private Process(global::System.Diagnostics.Process process) {
      this.process = process;
    }

    public static Process GetCurrentProcess() {
      return new Process(global::System.Diagnostics.Process.GetCurrentProcess());
    }

    public ProcessThreadCollection Threads {
      get { return this.process.Threads; }
    }

    public ProcessModuleCollection Modules {
      get { return this.process.Modules; }
    }

    public string ProcessName {
      get { return this.process.ProcessName; }
    }

    public int Id {
      get { return this.process.Id; }
    }

    public global::System.IntPtr Handle {
      get { return this.process.Handle; }
    }

    public int BasePriority {
      get { return this.process.BasePriority; }
    }
  }
}
