using System.Collections;
using System.Globalization;
using global::System;
using global::System.Threading;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading {
  /// <summary>
  /// Thread that keeps a table of the live threads of the application (Threads) and announces each
  /// new one (NewThread), so that settings such as the culture can be passed on to all threads.
  /// The work itself is done by a System.Threading.Thread.
  /// </summary>
  public sealed class Thread {

    private static readonly Hashtable threads = Hashtable.Synchronized(new Hashtable());

    [ThreadStatic]
    private static Thread current;

    private readonly global::System.Threading.Thread thread;
    private readonly ThreadStart start;
    private IntPtr threadId;
    private int quantum = -1;

    /// <summary>
    /// Raised when a thread is created; the sender is the new thread, which has not started yet.
    /// </summary>
    public static event EventHandler NewThread;

    public Thread(ThreadStart start) {
      this.start = start;
      this.thread = new global::System.Threading.Thread(this.Run);
      Thread.threads[this.thread.ManagedThreadId] = this;
      EventHandler handler = Thread.NewThread;
      if (handler != null) {
        handler(this, EventArgs.Empty);
      }
    }

    private Thread(global::System.Threading.Thread thread) {
      this.thread = thread;
      this.threadId = (IntPtr)Win32.Thread.GetCurrentThreadId();
    }

    private void Run() {
      Thread.current = this;
      this.threadId = (IntPtr)Win32.Thread.GetCurrentThreadId();
      if (this.quantum >= 0) {
        Win32.Thread.CeSetThreadQuantum(this.threadId, (uint)this.quantum);
      }
      try {
        this.start();
      }
      finally {
        Thread.threads.Remove(this.thread.ManagedThreadId);
      }
    }

    /// <summary>
    /// The threads of the application: key is the managed thread id, value the Thread.
    /// </summary>
    public static Hashtable Threads {
      get { return Thread.threads; }
    }

    /// <summary>
    /// The calling thread. A thread not created by this class is entered in Threads on first use.
    /// </summary>
    public static Thread CurrentThread {
      get {
        if (Thread.current == null) {
          Thread.current = new Thread(global::System.Threading.Thread.CurrentThread);
          Thread.threads[Thread.current.thread.ManagedThreadId] = Thread.current;
        }
        return Thread.current;
      }
    }

    /// <summary>
    /// Native id of the thread (zero until the thread runs).
    /// </summary>
    public IntPtr ThreadId {
      get { return this.threadId; }
    }

    public string Name {
      get { return this.thread.Name; }
      set { this.thread.Name = value; }
    }

    public ThreadPriority Priority {
      get { return this.thread.Priority; }
      set { this.thread.Priority = value; }
    }

    public bool IsBackground {
      get { return this.thread.IsBackground; }
      set { this.thread.IsBackground = value; }
    }

    public bool IsAlive {
      get { return this.thread.IsAlive; }
    }

    public int ManagedThreadId {
      get { return this.thread.ManagedThreadId; }
    }

    public CultureInfo CurrentCulture {
      get { return this.thread.CurrentCulture; }
      set { this.thread.CurrentCulture = value; }
    }

    public CultureInfo CurrentUICulture {
      get { return this.thread.CurrentUICulture; }
      set { this.thread.CurrentUICulture = value; }
    }

    public ApartmentState ApartmentState {
      get { return this.thread.GetApartmentState(); }
      set { this.thread.SetApartmentState(value); }
    }

    /// <summary>
    /// Sets the time slice of the thread in milliseconds (0: the thread runs until it blocks).
    /// Before the thread runs, the value is kept and set when it starts.
    /// </summary>
    public void SetThreadQuantum(int milliseconds) {
      this.quantum = milliseconds;
      if (this.threadId != IntPtr.Zero) {
        Win32.Thread.CeSetThreadQuantum(this.threadId, (uint)milliseconds);
      }
    }

    public void Start() {
      this.thread.Start();
    }

    public void Abort() {
      this.thread.Abort();
    }

    public void Join() {
      this.thread.Join();
    }

    public bool Join(int millisecondsTimeout) {
      return this.thread.Join(millisecondsTimeout);
    }

    public static global::System.Runtime.Remoting.Contexts.Context CurrentContext {
      get { return global::System.Threading.Thread.CurrentContext; }
    }

    public static void Sleep(int millisecondsTimeout) {
      global::System.Threading.Thread.Sleep(millisecondsTimeout);
    }

    public static LocalDataStoreSlot AllocateDataSlot() {
      return global::System.Threading.Thread.AllocateDataSlot();
    }

    public static LocalDataStoreSlot AllocateNamedDataSlot(string name) {
      return global::System.Threading.Thread.AllocateNamedDataSlot(name);
    }

    public static object GetData(LocalDataStoreSlot slot) {
      return global::System.Threading.Thread.GetData(slot);
    }

    public static void SetData(LocalDataStoreSlot slot, object data) {
      global::System.Threading.Thread.SetData(slot, data);
    }
  }
}
