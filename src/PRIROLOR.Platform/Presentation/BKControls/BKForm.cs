/*
 * A Windows Forms form that runs property reads and writes, focus, clicks and closing on the
 * thread that created its window. It does this by invoking private Get/Set/Do helpers that pass
 * values through the shared invokeBool, invokeText and invokeCpuInstantaneousLoad fields. The
 * window handle is fetched lazily by invoking GetHwnd, and the creator thread id read from that
 * handle is what InvokeRequired compares against. ShowDialog runs its own message loop until a
 * close is detected. BeginInvoke hands an AsyncResult to a helper thread that calls Invoke and
 * then marks it complete, and EndInvoke waits on it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using ThreadWin32 = PRIROLOR.Platform.Utility.Win32.Thread;
using ThreadExtension = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.Platform.Presentation.BKControls {
	public class BKForm : Form, IWin32Window {
		#region private types
		/// <summary>
		/// Holds a completion flag and an event that is created only when a waiter asks for it; the
		/// Completed setter signals the event only if it already exists.
		/// </summary>
		private class AsyncResult : IAsyncResult {
			private bool completed = false;
			private ManualResetEvent completedEvent = null;
			private EventHandler method;

			public bool Completed {
				get {
					return completed;
				}
				set {
					lock(this) {
						completed = value;
						if (completedEvent != null) {
							completedEvent.Set();
						}
					}
				}
			}

			public EventHandler Method {
				get {
					return method;
				}
			}

			public AsyncResult(EventHandler method) {
				this.method = method;
			}

			#region IAsyncResult Members
			public Object AsyncState {
				get {
					return null;
				}
			}

			public Boolean CompletedSynchronously {
				get {
					return false;
				}
			}

			public WaitHandle AsyncWaitHandle {
				get {
					if (completedEvent == null) {
						lock (this) {
							if (completedEvent == null) {
								// Creating the event in the current completed state means a waiter
								// that arrives after completion is not blocked.
								completedEvent = new ManualResetEvent(completed);
							}
						}
					}
					return completedEvent;
				}
			}

			public Boolean IsCompleted {
				get {
					return completed;
				}
			}
			#endregion
		}
		#endregion

		#region private members
		/// <summary>
		/// Passed from BeginInvoke to the helper thread; the lock and waitBeginInvokeStarted keep a
		/// later BeginInvoke from replacing it before the helper has read it.
		/// </summary>
		private AsyncResult asyncResult;
		private AutoResetEvent waitBeginInvokeStarted;
		/// <summary>
		/// The caller sets these before invoking a setter helper, and reads them after invoking a
		/// getter helper.
		/// </summary>
		private Boolean invokeBool;
		private String invokeText;
		private Int32 creatorThreadId;
		private IntPtr hWnd;
		private Boolean showDialog = false;
		private Boolean closeForm;
		private IntPtr workerThreadHandle;
		/// <summary>
		/// Counter ticks per second; it turns counter differences into seconds in
		/// DoCpuInstantaneousLoad.
		/// </summary>
		private Int64 frequency = 0;
		private Int64 startInstantaneousTime = 0;
		private Single startInstantaneousCpuTime = 0;
		private Single invokeCpuInstantaneousLoad = 0;
		#endregion

		public virtual IntPtr Handle {
			get {
				if (hWnd == IntPtr.Zero) {
					// The first access invokes GetHwnd on the window's thread; later calls return
					// the cached value.
					Invoke(new EventHandler(GetHwnd));
				}
				return hWnd;
			}
		}

		public virtual Boolean IsClosed {
			get {
				return closeForm;
			}
		}

		public void Close() {
			if (showDialog) {
				// While ShowDialog's loop is running, a posted WM_CLOSE is picked up by that loop
				// and ends it.
				Messages.PostMessage(hWnd, Messages.WM_CLOSE, 0, 0);
			} else if (InvokeRequired) {
				Invoke(new EventHandler(DoClose));
			} else {
				DoClose(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Polls every 100 ms, and a timeout of zero or less waits indefinitely. With timeout 250
		/// the remainder goes 150, 50, -50, so the method returns false after three sleeps; it
		/// returns true once closed.
		/// </summary>
		public Boolean WaitUntilClosed(Int32 timeout) {
			Boolean enableTimeOut = timeout > 0;
			while (!IsClosed) {
				ThreadExtension.Sleep(100);
				if (enableTimeOut) {
					timeout = timeout - 100;
					if (timeout <= 0) {
						return false;
					}
				}
			}
			return true;
		}

		public void ShowDialog() {
			closeForm = false;
			// Reading Handle first caches hWnd and fixes the handle used by the IsWindow check and
			// the WM_CLOSE match below.
			IntPtr handle = Handle;
			this.Show();
			showDialog = true;
			while (!closeForm) {
				// Waits at most 100 ms for input, so a window destroyed without a message reaching
				// this loop is still noticed on timeout.
				Int32 waitResult = Synchronisation.MsgWaitForMultipleObjectsEx(0, null, 100, Synchronisation.QS_ALLINPUT, Synchronisation.MWMO_INPUTAVAILABLE);
				switch (waitResult) {
					case Synchronisation.WAIT_TIMEOUT : {
						if (!closeForm) {
							closeForm = (Windows.IsWindow(handle) == 0);
						}
						break;
					}
					case Synchronisation.WAIT_OBJECT_0 : {
						Messages.MSG msg = new Messages.MSG();
						while (!closeForm && Messages.PeekMessage(ref msg, IntPtr.Zero, 0, 0, Messages.PM_NOREMOVE) != 0) {
							// GetMessage returns 0 for WM_QUIT and -1 on error; both end the loop.
							waitResult = Messages.GetMessage(ref msg, IntPtr.Zero, 0, 0);
							if (waitResult == 0) {
								closeForm = true;
								break;
							}
							if (waitResult == -1) {
								closeForm = true;
								break;
							}
							// Because && binds tighter than ||, WM_CLOSE must target this window,
							// but WM_DESTROY or WM_NCDESTROY for any window ends the loop. The
							// message is still dispatched below.
							if (msg.hwnd == handle.ToInt32() && msg.message == Messages.WM_CLOSE || msg.message == Messages.WM_DESTROY || msg.message == Messages.WM_NCDESTROY) {
								closeForm = true;
							}
							// Dialog navigation keys are handled by IsDialogMessage; only other
							// messages are translated and dispatched.
							if (DialogBoxes.IsDialogMessage(new IntPtr(msg.hwnd), ref msg) == 0) {
								Messages.TranslateMessage(ref msg);
								Messages.DispatchMessage(ref msg);
							}
						}
						break;
					}
				}
			}
		}
		
		public BKForm()
			: base() {
			MinimizeBox = false;
			// A zero result means no high-resolution counter, which the load measurement depends
			// on.
			Int32 result = Time.QueryPerformanceFrequency(ref frequency);
			if (result == 0) {
				throw new InvalidOperationException("Could not use QueryPerformanceFrequency");
			}
			// The constructing thread's id, stored as an IntPtr, is what GetThreadCpuTime
			// receives.
			workerThreadHandle = (IntPtr)ThreadWin32.GetCurrentThreadId();
			ResetInstantaneousCounter();
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);
			// Setting this ends both the ShowDialog loop and WaitUntilClosed.
			closeForm = true;
		}

		protected virtual void GetHwnd(object sender, EventArgs e) {
			this.hWnd = Handles.GetWindowHandle(this);
		}

		#region Invoke Members
		public virtual Boolean InvokeRequired {
			get {
				// On first use CreatorThreadId may itself invoke GetHwnd.
				return !((ThreadWin32.GetCurrentThreadId() == CreatorThreadId));
			}
		}

		public virtual IAsyncResult BeginInvoke(Delegate method, Object[] args) {
			if (args != null) {
				throw new ArgumentException("Cannot accept arguments to 'BeginInvoke' for Windows CE", "args");
			}
			return BeginInvoke(method);
		}

		/// <summary>
		/// The delegate is cast to EventHandler, so other delegate types throw. The lock holds
		/// until the helper thread has copied asyncResult, which makes concurrent calls take turns.
		/// </summary>
		public virtual IAsyncResult BeginInvoke(Delegate method) {
			if (method == null) {
				throw new ArgumentNullException("method", "Delegate for 'BeginInvoke' cannot be 'null'");
			}
			ThreadExtension thread = new ThreadExtension(new ThreadStart(BeginInvokeThread));
			thread.Name = "BKForm invoke";
			IAsyncResult result;
			lock (this) {
				if (waitBeginInvokeStarted == null) {
					waitBeginInvokeStarted = new AutoResetEvent(false);
				}
				asyncResult = new AsyncResult((EventHandler)method);
				thread.Start();
				waitBeginInvokeStarted.WaitOne();
				result = asyncResult;
			}
			return result;
		}

		public virtual Object EndInvoke(IAsyncResult result) {
			if (result == null) {
				throw new ArgumentNullException("result", "IAsyncResult argument must be specified");
			}
			// Blocks until the helper thread sets Completed; no return value is produced.
			result.AsyncWaitHandle.WaitOne();
			return null;
		}

		public virtual Object Invoke(Delegate method, Object[] args) {
			if (args != null) {
				throw new ArgumentException("Windows CE does not accept arguments to 'Invoke'");
			}
			return base.Invoke(method);
		}
		#endregion

		/// <summary>
		/// Copies asyncResult before signalling, so BeginInvoke may release its lock. base.Invoke
		/// blocks until the window's thread has run the method, and only then is the result marked
		/// complete.
		/// </summary>
		private void BeginInvokeThread() {
			AsyncResult result = asyncResult;
			waitBeginInvokeStarted.Set();
			EventHandler method = result.Method;
			base.Invoke(method);
			result.Completed = true;
		}

		public Int32 CreatorThreadId {
			get {
				if (hWnd == IntPtr.Zero) {
					Invoke(new EventHandler(GetHwnd));
				}
				if (creatorThreadId == 0) {
					Int32 processId = 0;
					// GetWindowThreadProcessId returns the id of the thread that created hWnd; the
					// value is cached after the first read.
					creatorThreadId = ThreadWin32.GetWindowThreadProcessId(hWnd, ref processId);
				}
				return creatorThreadId;
			}
		}

		#region IWin32Window Delegates
		public Boolean Visible {
			get {
				if (InvokeRequired) {
					Invoke(new EventHandler(GetVisible));
				} else {
					GetVisible(this, EventArgs.Empty);
				}
				return invokeBool;
			}
			set {
				// Stored before marshalling because SetVisible reads it on the window's thread.
				invokeBool = value;
				if (InvokeRequired) {
					Invoke(new EventHandler(SetVisible));
				} else {
					SetVisible(this, EventArgs.Empty);
				}
			}
		}

		public Boolean Focus() {
			if (InvokeRequired) {
				Invoke(new EventHandler(DoFocus));
			} else {
				DoFocus(this, EventArgs.Empty);
			}
			return invokeBool;
		}

		public override String Text {
			get {
				if (InvokeRequired) {
					Invoke(new EventHandler(GetText));
				} else {
					GetText(this, EventArgs.Empty);
				}
				return invokeText;
			}
			set {
				invokeText = value;
				if (InvokeRequired) {
					Invoke(new EventHandler(SetText));
				} else {
					SetText(this, EventArgs.Empty);
				}
			}
		}

		public Boolean Enabled {
			get {
				if (InvokeRequired) {
					Invoke(new EventHandler(GetEnabled));
				} else {
					GetEnabled(this, EventArgs.Empty);
				}
				return invokeBool;
			}
			set {
				invokeBool = value;
				if (InvokeRequired) {
					Invoke(new EventHandler(SetEnabled));
				} else {
					SetEnabled(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Each read measures the span since the previous read and then restarts the baseline.
		/// </summary>
		public Single CpuInstantaneousLoad {
			get {
				if (InvokeRequired) {
					Invoke(new EventHandler(DoCpuInstantaneousLoad));
				} else {
					DoCpuInstantaneousLoad(this, EventArgs.Empty);
				}
				return invokeCpuInstantaneousLoad;
			}
		}

		public virtual void PerformClick() {
			if (InvokeRequired) {
				Invoke(new EventHandler(DoPerformClick));
			} else {
				DoPerformClick(this, EventArgs.Empty);
			}
		}
		#endregion

		#region IWin32Window Event delegates
		private void GetVisible(object sender, EventArgs e) {
			this.invokeBool = base.Visible;
		}

		private void SetVisible(object sender, EventArgs e) {
			base.Visible = invokeBool;
			base.Invalidate();
		}

		private void GetText(object sender, EventArgs e) {
			this.invokeText = base.Text;
		}

		private void SetText(object sender, EventArgs e) {
			base.Text = invokeText;
			base.Invalidate();
		}

		private void GetEnabled(object sender, EventArgs e) {
			this.invokeBool = base.Enabled;
		}

		private void SetEnabled(object sender, EventArgs e) {
			base.Enabled = invokeBool;
			base.Invalidate();
		}

		private void ResetInstantaneousCounter() {
			startInstantaneousTime = 0;
			Int32 result = Time.QueryPerformanceCounter(ref startInstantaneousTime);
			if (result == 0) {
				throw new InvalidOperationException("Could not use QueryPerformanceCounter");
			}
			startInstantaneousCpuTime = ThreadWin32.GetThreadCpuTime(workerThreadHandle);
		}

		private void DoCpuInstantaneousLoad(object sender, EventArgs e) {
			Single instantaneousLoad = 0;
			Int64 instantaneousTime = 0;
			Int32 result = Time.QueryPerformanceCounter(ref instantaneousTime);
			if (result == 0) {
				throw new InvalidOperationException("Could not use QueryPerformanceCounter");
			}
			Single instantaneousCpuTime = ThreadWin32.GetThreadCpuTime(workerThreadHandle);
			// For example, frequency 1,000,000 and a counter difference of 500,000 give 0.5
			// seconds. A CPU time difference of 0.1 then gives a load of 0.2. With no counter
			// change the float division yields infinity or NaN rather than an exception.
			Single seconds = (Single)(instantaneousTime - startInstantaneousTime) / frequency;
			instantaneousLoad = (instantaneousCpuTime - startInstantaneousCpuTime) / seconds;
			ResetInstantaneousCounter();
			this.invokeCpuInstantaneousLoad = instantaneousLoad;
		}

		private void DoPerformClick(object sender, EventArgs e) {
			// Sends a synchronous button down and up at the point built from 1 and 1 by
			// General.MakeInt.
			Messages.SendMessage(Handle, Messages.WM_LBUTTONDOWN, 1, General.MakeInt((Int16)1, (Int16)1));
			Messages.SendMessage(Handle, Messages.WM_LBUTTONUP, 1, General.MakeInt((Int16)1, (Int16)1));
		}

		private void DoClose(object sender, EventArgs e) {
			// Cleared before closing, so load readings taken afterwards pass a zero id to
			// GetThreadCpuTime.
			workerThreadHandle = IntPtr.Zero;
			base.Close();
		}

		private void DoFocus(object sender, EventArgs e) {
			this.invokeBool = base.Focus();
		}
		#endregion

		/// <summary>
		/// Reads Visible, so the check is marshalled to the window's thread when needed.
		/// </summary>
		public virtual Boolean IsReady {
			get {
				return Visible;
			}
		}
	}
}
