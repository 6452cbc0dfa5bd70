/*
 * Lets a Windows Forms text box be read and changed from any thread. Each public wrapper puts its
 * input into a private slot field, then runs the matching Get, Set or Do handler. The handler runs
 * directly when the caller is on the window's owning thread, and through Invoke when it is not.
 * The wrapper then reads any result back from the same slot. The owning thread is found by looking
 * up the native handle through GetHwnd and asking the Win32 layer which thread owns that window,
 * and both values are cached. BeginInvoke hands a delegate to a worker thread, which runs it with
 * a blocking Invoke and then marks an AsyncResult complete; EndInvoke waits on that result.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Presentation.BKControls
{
	/// <summary>
	/// Summary description for TextBox.
	/// </summary>
	public class BKTextBox : System.Windows.Forms.TextBox, System.ComponentModel.ISynchronizeInvoke, System.Windows.Forms.IWin32Window
	{
		#region Fields
		/// <summary>
		/// Standard Win32 left-button message codes, which DoPerformClick sends to imitate a tap.
		/// </summary>
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_LBUTTONUP = 0x0202;

		/// <summary>
		/// This is cached by GetHwnd. While it is zero, CreatorThreadId and Handle fetch it first.
		/// </summary>
		protected IntPtr hWnd;
		/// <summary>
		/// Holds the Win32 ID of the thread that owns the window. It stays zero until
		/// CreatorThreadId looks it up, and once it is nonzero it is never refreshed.
		/// </summary>
		private int creatorThreadId = 0;
		/// <summary>
		/// The pending result passed from BeginInvoke to its worker thread. It is written only
		/// inside BeginInvoke's lock, and BeginInvokeThread reads it once.
		/// </summary>
		private AsyncResult asyncResult;
		/// <summary>
		/// BeginInvoke blocks on this event, and BeginInvokeThread sets it once it has copied
		/// asyncResult. It is created on first use. As an AutoResetEvent, each Set releases one
		/// waiter and then resets.
		/// </summary>
		private System.Threading.AutoResetEvent waitBeginInvokeStarted;

		/// <summary>
		/// These are shared transfer slots. Each wrapper writes its argument here, runs the
		/// matching handler on the owning thread, and then reads the result back. Calls that
		/// overlap on the same slot can see each other's values.
		/// </summary>
		private char invokeChar;
		private System.Windows.Forms.ScrollBars invokeScollBars;
		/// <summary>
		/// Used only by Select and DoSelect, to carry the selection length next to the start held
		/// in invokeInt.
		/// </summary>
		private int invokeLength;
		private bool invokeBool;
		private System.Drawing.Point invokePoint;
		private System.Drawing.Size invokeSize;
		private System.Drawing.Rectangle invokeRect;
		private int invokeInt;
		/// <summary>
		/// MaxLength has its own slot, so it does not share invokeInt with the other integer
		/// properties.
		/// </summary>
		private int invokeMaxLength;
		private System.Drawing.Color invokeColor;
		/// <summary>
		/// Carries reference values in both directions: Font, Parent, TopLevelControl and the
		/// Graphics from CreateGraphics. Each reader casts it back to the type it expects.
		/// </summary>
		private object invokeObject;
		private string invokeText;
		#endregion
		#region TextBox Properties
		/// <summary>
		/// Hides the base MaxLength. Every read and write goes through GetMaxLength and
		/// SetMaxLength, on the owning thread when needed.
		/// </summary>
		public new int MaxLength
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetMaxLength));
				else
					GetMaxLength(this, EventArgs.Empty);
				// The getter returns whatever GetMaxLength left in its own slot.
				return invokeMaxLength;
			}
			// The slot is filled before the thread check, so the handler finds the value on either
			// path.
			set
			{
				invokeMaxLength = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetMaxLength));
				else
					SetMaxLength(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Shares invokeBool with Multiline, ReadOnly, WordWrap, Enabled, Capture, Visible, Focused
		/// and Focus. A getter returns whatever is in that slot when its handler finishes.
		/// </summary>
		public new bool Modified
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetModified));
				else
					GetModified(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetModified));
				else
					SetModified(this, EventArgs.Empty);
			}
		}

		public new bool Multiline
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetMultiline));
				else
					GetMultiline(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetMultiline));
				else
					SetMultiline(this, EventArgs.Empty);
			}
		}

		public new char PasswordChar
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetPasswordChar));
				else
					GetPasswordChar(this, EventArgs.Empty);
				return invokeChar;
			}
			set
			{
				invokeChar = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetPasswordChar));
				else
					SetPasswordChar(this, EventArgs.Empty);
			}
		}

		public new bool ReadOnly
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetReadOnly));
				else
					GetReadOnly(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetReadOnly));
				else
					SetReadOnly(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Shares invokeText with Text. Setting it replaces the current selection through
		/// base.SelectedText.
		/// </summary>
		public new string SelectedText
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetSelectedText));
				else
					GetSelectedText(this, EventArgs.Empty);
				return invokeText;
			}
			set
			{
				invokeText = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetSelectedText));
				else
					SetSelectedText(this, EventArgs.Empty);
			}
		}

		public new System.Windows.Forms.ScrollBars ScrollBars
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetScrollBars));
				else
					GetScrollBars(this, EventArgs.Empty);
				return invokeScollBars;
			}
			set
			{
				invokeScollBars = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetScrollBars));
				else
					SetScrollBars(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Shares invokeInt with SelectionStart, TextLength, Bottom, Height, Left, Right and the
		/// start value staged by Select.
		/// </summary>
		public new int SelectionLength
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetSelectionLength));
				else
					GetSelectionLength(this, EventArgs.Empty);
				return invokeInt;
			}
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetSelectionLength));
				else
					SetSelectionLength(this, EventArgs.Empty);
			}
		}

		public new int SelectionStart
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetSelectionStart));
				else
					GetSelectionStart(this, EventArgs.Empty);
				return invokeInt;
			}
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetSelectionStart));
				else
					SetSelectionStart(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only, because the base TextBox has no setter for the text length. It changes only
		/// through Text or SelectedText.
		/// </summary>
		public new int TextLength
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetTextLength));
				else
					GetTextLength(this, EventArgs.Empty);
				return invokeInt;
			}
		}

		public new bool WordWrap
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetWordWrap));
				else
					GetWordWrap(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetWordWrap));
				else
					SetWordWrap(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Controls Properties
		/// <summary>
		/// An override, not a hiding member, so base-class code that reads or sets BackColor also
		/// goes through the thread check. The setter repaints through SetBackColor.
		/// </summary>
		public override System.Drawing.Color BackColor
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetBackColor));
				else
					GetBackColor(this, EventArgs.Empty);
				return invokeColor;
			}
			set
			{
				invokeColor = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetBackColor));
				else
					SetBackColor(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only: the bottom edge is Top plus Height, read on the owning thread.
		/// </summary>
		public int Bottom
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetBottom));
				else
					GetBottom(this, EventArgs.Empty);
				return invokeInt;
			}
		}

		/// <summary>
		/// Setting Bounds moves and resizes the control in one call through SetBounds, and then
		/// repaints it.
		/// </summary>
		public System.Drawing.Rectangle Bounds
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetBounds));
				else
					GetBounds(this, EventArgs.Empty);
				return invokeRect;
			}
			set
			{
				invokeRect = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetBounds));
				else
					SetBounds(this, EventArgs.Empty);
			}
		}

		public bool Capture
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetCapture));
				else
					GetCapture(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetCapture));
				else
					SetCapture(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only. It is the client area in client coordinates, read on the owning thread into
		/// invokeRect.
		/// </summary>
		public System.Drawing.Rectangle ClientRectangle
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetClientRectangle));
				else
					GetClientRectangle(this, EventArgs.Empty);
				return invokeRect;
			}
		}

		/// <summary>
		/// Read-only. It is the client area size, and has its own slot, invokeSize, which it shares
		/// with Size.
		/// </summary>
		public System.Drawing.Size ClientSize
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetClientSize));
				else
					GetClientSize(this, EventArgs.Empty);
				return invokeSize;
			}
		}

		public bool Enabled
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetEnabled));
				else
					GetEnabled(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetEnabled));
				else
					SetEnabled(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only, and taken from base.Focused on the owning thread. To request focus, use Focus
		/// instead.
		/// </summary>
		public bool Focused
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetFocused));
				else
					GetFocused(this, EventArgs.Empty);
				return invokeBool;
			}
		}

		/// <summary>
		/// An override, so font changes made anywhere also pass through SetFont, which repaints
		/// afterwards.
		/// </summary>
		public override System.Drawing.Font Font
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetFont));
				else
					GetFont(this, EventArgs.Empty);
				return (System.Drawing.Font)invokeObject;
			}
			set
			{
				invokeObject = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetFont));
				else
					SetFont(this, EventArgs.Empty);
			}
		}

		public override System.Drawing.Color ForeColor
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetForeColor));
				else
					GetForeColor(this, EventArgs.Empty);
				return invokeColor;
			}
			set
			{
				invokeColor = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetForeColor));
				else
					SetForeColor(this, EventArgs.Empty);
			}
		}

		public int Height
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetHeight));
				else
					GetHeight(this, EventArgs.Empty);
				return invokeInt;
			}
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetHeight));
				else
					SetHeight(this, EventArgs.Empty);
			}
		}

		public int Left
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetLeft));
				else
					GetLeft(this, EventArgs.Empty);
				return invokeInt;
			}
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetLeft));
				else
					SetLeft(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Uses the invokePoint slot, which PointToClient and PointToScreen also use.
		/// </summary>
		public System.Drawing.Point Location
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetLocation));
				else
					GetLocation(this, EventArgs.Empty);
				return invokePoint;
			}
			set
			{
				invokePoint = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetLocation));
				else
					SetLocation(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Stores the new parent in invokeObject. SetParent casts it back to Control on the owning
		/// thread before assigning it and repainting.
		/// </summary>
		public System.Windows.Forms.Control Parent
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetParent));
				else
					GetParent(this, EventArgs.Empty);
				return (System.Windows.Forms.Control)invokeObject;
			}
			set
			{
				invokeObject = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetParent));
				else
					SetParent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only: the right edge is Left plus Width.
		/// </summary>
		public int Right
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetRight));
				else
					GetRight(this, EventArgs.Empty);
				return invokeInt;
			}
		}

		/// <summary>
		/// Shares invokeSize with ClientSize. The setter resizes and then repaints through SetSize.
		/// </summary>
		public System.Drawing.Size Size
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetSize));
				else
					GetSize(this, EventArgs.Empty);
				return invokeSize;
			}
			set
			{
				invokeSize = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetSize));
				else
					SetSize(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Read-only. It returns the top-level container found on the owning thread, passed back
		/// through invokeObject.
		/// </summary>
		public System.Windows.Forms.Control TopLevelControl
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetTopLevelControl));
				else
					GetTopLevelControl(this, EventArgs.Empty);
				return (System.Windows.Forms.Control)invokeObject;
			}
		}

		public bool Visible
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetVisible));
				else
					GetVisible(this, EventArgs.Empty);
				return invokeBool;
			}
			set
			{
				invokeBool = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetVisible));
				else
					SetVisible(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// An override, so Text set by any caller goes through SetText, which assigns base.Text and
		/// then invalidates.
		/// </summary>
		public override string Text
		{
			get
			{
				if(InvokeRequired)
					Invoke(new EventHandler(GetText));
				else
					GetText(this, EventArgs.Empty);
				return invokeText;
			}
			set
			{
				invokeText = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetText));
				else
					SetText(this, EventArgs.Empty);
			}
		}
		#endregion		
		#region New Properties
		/// <summary>
		/// Declared virtual so subclasses can supply their own handle. This class fills it through
		/// GetHwnd.
		/// </summary>
		public virtual IntPtr Handle
		{
			get {
				// The handle is looked up once through Invoke and cached. While it is still zero,
				// every read repeats the lookup.
				if (hWnd == IntPtr.Zero)
					Invoke(new EventHandler(GetHwnd));
				return hWnd;
			}
		}

		public virtual bool InvokeRequired 
		{
			get
			{
				// Compares the current thread with the thread that owns the window handle, and not
				// with the thread that built the object.
				return Thread.GetCurrentThreadId() != CreatorThreadId;
			}
		}
		/// <summary>
		/// Runs an argument-free EventHandler asynchronously. A new worker thread performs a
		/// blocking Invoke onto the owning thread, while the caller gets back an AsyncResult for
		/// EndInvoke. The call returns only after the worker has taken its copy of the pending
		/// result.
		/// </summary>
		public virtual IAsyncResult BeginInvoke(Delegate method, object[] args) {
			if (method == null)
				throw new ArgumentNullException("method", "Delegate for 'BeginInvoke' cannot be 'null'");
			if (args != null) {
				// Only argument-free delegates are supported, and the delegate is cast to
				// EventHandler further down.
				throw new ArgumentException("Cannot accept arguments to 'BeginInvoke' for Windows CE", "args");
			}
			// A new thread is created for every call. No thread is reused.
			PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread t = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new System.Threading.ThreadStart(BeginInvokeThread));
			t.Name = "BKTextBox invoke";
			// The lock and the wait together keep a second BeginInvoke from overwriting
			// asyncResult before the worker thread has read it.
			lock(this) {
                if (waitBeginInvokeStarted == null)
					waitBeginInvokeStarted = new System.Threading.AutoResetEvent(false);
				// Precondition: the delegate must be an EventHandler. Any other delegate type
				// fails this cast with InvalidCastException, before any thread starts.
				asyncResult = new AsyncResult((EventHandler)method);
				// Start has to come before WaitOne, because only the new thread sets the event.
				// Waiting first would block forever.
				t.Start();
				waitBeginInvokeStarted.WaitOne();
				// Returning from inside the lock releases it. The next BeginInvoke can then
				// replace asyncResult, and the worker has already copied its own reference.
				return asyncResult;
			}
		}

		/// <summary>
		/// Works with any IAsyncResult by waiting on its AsyncWaitHandle. For this class's
		/// AsyncResult, the handle is created already signalled if the work has finished.
		/// </summary>
		public virtual object EndInvoke(IAsyncResult result) {
			if (result == null)
				throw new ArgumentNullException("result", "IAsyncResult argument must be specified");
			// This blocks until BeginInvokeThread marks the result completed. There is no return
			// value, so null is always returned.
			result.AsyncWaitHandle.WaitOne();
			return null;
		}

		/// <summary>
		/// The args must be null. The call is then forwarded to the single-argument Invoke.
		/// </summary>
		public virtual object Invoke(Delegate method, object[] args) {
			if (args != null) {
				throw new ArgumentException("Windows CE does not accept arguments to 'Invoke'");
			}
			return Invoke(method);
		}
		#endregion
		#region Private members
		#region New Properties support
		/// <summary>
		/// A handle or thread ID that has already been found is returned from the cache without any
		/// Invoke. A lookup that yields zero is repeated on the next read.
		/// </summary>
		public int CreatorThreadId {
			get {
				// The handle has to exist before its owning thread can be asked for. A thread ID
				// of 0 means it has not been looked up yet.
				if (hWnd == IntPtr.Zero)
					Invoke(new EventHandler(GetHwnd));
			// If GetWindowThreadProcessId returns 0, creatorThreadId stays 0 and the lookup runs
			// again on the next read.
			if (creatorThreadId == 0) {
					// Receives the process ID from the Win32 call. The code never reads it.
					int unused = 0;
					// The result is cached after the first lookup. The process ID output is not
					// used.
					creatorThreadId = PRIROLOR.Platform.Utility.Win32.Thread.GetWindowThreadProcessId(hWnd, ref unused);
				}
				return creatorThreadId;
			}
		}
		#endregion
		#endregion
		#region New Methods
		/// <summary>
		/// Example: Select(3, 5) puts 3 into invokeInt and 5 into invokeLength. DoSelect then calls
		/// base.Select(3, 5), which selects characters 3 to 7.
		/// </summary>
		public void Select(int Start, int Length)
		{
			// Both values are staged before the cross-thread call, because DoSelect reads the two
			// slots.
			invokeInt = Start;
			invokeLength = Length;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoSelect));
			else
				DoSelect(this, EventArgs.Empty);
		}

		public void SelectAll()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoSelectAll));
			else
				DoSelectAll(this, EventArgs.Empty);
		}

		public void BringToFront()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoBringToFront));
			else
				DoBringToFront(this, EventArgs.Empty);
		}

		/// <summary>
		/// The Graphics is created on the owning thread and passed back through invokeObject.
		/// Nothing in this class disposes it, so the caller owns the returned object.
		/// </summary>
		public System.Drawing.Graphics CreateGraphics()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoCreateGraphics));
			else
				DoCreateGraphics(this, EventArgs.Empty);
			return (System.Drawing.Graphics)invokeObject;
		}

		/// <summary>
		/// Returns base.Focus's own success flag, carried back through invokeBool.
		/// </summary>
		public bool Focus()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoFocus));
			else
				DoFocus(this, EventArgs.Empty);
			return invokeBool;
		}

		public void Invalidate()
		{
			// An empty rectangle tells DoInvalidate to repaint the whole control.
			invokeRect = System.Drawing.Rectangle.Empty;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoInvalidate));
			else
				DoInvalidate(this, EventArgs.Empty);
		}

		/// <summary>
		/// A non-empty rectangle repaints only that area, given in client coordinates.
		/// </summary>
		public void Invalidate(System.Drawing.Rectangle value)
		{
			invokeRect = value;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoInvalidate));
			else
				DoInvalidate(this, EventArgs.Empty);
		}

		/// <summary>
		/// Example: if the client origin is at screen point (100, 50), the screen point (130, 70)
		/// becomes (30, 20).
		/// </summary>
		public System.Drawing.Point PointToClient(System.Drawing.Point p)
		{
			// The same slot carries the point in and the converted point back out.
			invokePoint = p;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoPointToClient));
			else
				DoPointToClient(this, EventArgs.Empty);
			return invokePoint;
		}

		/// <summary>
		/// The reverse of PointToClient: with the client origin at (100, 50), the point (30, 20)
		/// becomes (130, 70).
		/// </summary>
		public System.Drawing.Point PointToScreen(System.Drawing.Point p)
		{
			invokePoint = p;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoPointToScreen));
			else
				DoPointToScreen(this, EventArgs.Empty);
			return invokePoint;
		}

		/// <summary>
		/// Only the rectangle's location is converted; its width and height are unchanged.
		/// </summary>
		public System.Drawing.Rectangle RectangleToClient(System.Drawing.Rectangle r)
		{
			invokeRect = r;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoRectangleToClient));
			else
				DoRectangleToClient(this, EventArgs.Empty);
			return invokeRect;
		}

		public System.Drawing.Rectangle RectangleToScreen(System.Drawing.Rectangle r)
		{
			invokeRect = r;
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoRectangleToScreen));
			else
				DoRectangleToScreen(this, EventArgs.Empty);
			return invokeRect;
		}

		/// <summary>
		/// An override, so Refresh calls from any thread, base code included, are routed through
		/// DoRefresh on the owning thread.
		/// </summary>
		public override void Refresh()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoRefresh));
			else
				DoRefresh(this, EventArgs.Empty);
		}

		public void SendToBack()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoSendToBack));
			else
				DoSendToBack(this, EventArgs.Empty);
		}

		public void Show()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoShow));
			else
				DoShow(this, EventArgs.Empty);
		}

		/// <summary>
		/// Paints any invalidated areas at once on the owning thread, without waiting for the
		/// message loop.
		/// </summary>
		public void Update()
		{
			if(InvokeRequired)
				Invoke(new System.EventHandler(DoUpdate));
			else
				DoUpdate(this, EventArgs.Empty);
		}
		#endregion
		#region New Methods support
		/// <summary>
		/// Virtual, so derived controls can return their own table. Here nothing is cached.
		/// </summary>
		public virtual Hashtable InternalControls {
			// Returns a new empty table on each call. Subclasses can override this to expose their
			// inner controls.
			get { return new Hashtable(); }
		}
		/// <summary>
		/// Imitates a user click by sending mouse messages to the window through DoPerformClick on
		/// the owning thread.
		/// </summary>
		public virtual void PerformClick() {
			if (InvokeRequired)
				Invoke(new System.EventHandler(DoPerformClick));
			else
				DoPerformClick(this, EventArgs.Empty);
		}
		#endregion
		#region Constructors
		/// <summary>
		/// hWnd and creatorThreadId start at zero, so the first read of Handle, CreatorThreadId or
		/// InvokeRequired runs the lookups. Both focus events are routed to one handler.
		/// </summary>
		public BKTextBox()
		{
			creatorThreadId = 0;
			hWnd = IntPtr.Zero;
			this.GotFocus += new EventHandler(FocusChanged);
			this.LostFocus += new EventHandler(FocusChanged);
		}
		#endregion
		#region TextBox Methods
		/// <summary>
		/// Each Get handler copies a base property into its slot, and each Set handler copies the
		/// slot back into the base property. They are always run on the owning thread, either
		/// directly or through Invoke.
		/// </summary>
		private void GetMaxLength(object sender, System.EventArgs e)
		{
			invokeMaxLength = base.MaxLength;
		}
		private void SetMaxLength(object sender, System.EventArgs e)
		{
			base.MaxLength = invokeMaxLength;
		}
		private void GetModified(object sender, System.EventArgs e)
		{
			invokeBool = base.Modified;
		}
		private void SetModified(object sender, System.EventArgs e)
		{
			base.Modified = invokeBool;
		}
		private void GetMultiline(object sender, System.EventArgs e)
		{
			invokeBool = base.Multiline;
		}
		private void SetMultiline(object sender, System.EventArgs e)
		{
			base.Multiline = invokeBool;
		}
		private void GetPasswordChar(object sender, System.EventArgs e)
		{
			invokeChar = base.PasswordChar;
		}
		private void SetPasswordChar(object sender, System.EventArgs e)
		{
			base.PasswordChar = invokeChar;
		}
		private void GetReadOnly(object sender, System.EventArgs e)
		{
			invokeBool = base.ReadOnly;
		}
		private void SetReadOnly(object sender, System.EventArgs e)
		{
			base.ReadOnly = invokeBool;
		}
		private void GetSelectedText(object sender, System.EventArgs e)
		{
			invokeText = base.SelectedText;
		}
		private void SetSelectedText(object sender, System.EventArgs e)
		{
			base.SelectedText = invokeText;
		}
		private void GetScrollBars(object sender, System.EventArgs e)
		{
			invokeScollBars = base.ScrollBars;
		}
		private void SetScrollBars(object sender, System.EventArgs e)
		{
			base.ScrollBars = invokeScollBars;
		}
		private void GetSelectionLength(object sender, System.EventArgs e)
		{
			invokeInt = base.SelectionLength;
		}
		private void SetSelectionLength(object sender, System.EventArgs e)
		{
			base.SelectionLength = invokeInt;
		}
		private void GetSelectionStart(object sender, System.EventArgs e)
		{
			invokeInt = base.SelectionStart;
		}
		private void SetSelectionStart(object sender, System.EventArgs e)
		{
			base.SelectionStart = invokeInt;
		}
		private void GetTextLength(object sender, System.EventArgs e)
		{
			invokeInt = base.TextLength;
		}
		private void GetWordWrap(object sender, System.EventArgs e)
		{
			invokeBool = base.WordWrap;
		}
		private void SetWordWrap(object sender, System.EventArgs e)
		{
			base.WordWrap = invokeBool;
		}
		#endregion
		#region New Methods support
		/// <summary>
		/// Reads the start and length slots that Select filled in, in that order.
		/// </summary>
		private void DoSelect(object sender, System.EventArgs e)
		{
			base.Select(invokeInt, invokeLength);
		}

		private void DoSelectAll(object sender, System.EventArgs e)
		{
			base.SelectAll();
		}

		private void DoBringToFront(object sender, System.EventArgs e)
		{
			base.BringToFront();
		}

		/// <summary>
		/// Stores the new Graphics in invokeObject so CreateGraphics can return it to the thread
		/// that asked for it.
		/// </summary>
		private void DoCreateGraphics(object sender, System.EventArgs e)
		{
			invokeObject = base.CreateGraphics();
		}

		private void DoFocus(object sender, System.EventArgs e)
		{
			invokeBool = base.Focus();
		}

		private void DoHide(object sender, System.EventArgs e)
		{
			this.Hide();
		}

		private void DoInvalidate(object sender, System.EventArgs e)
		{
			// An empty rectangle falls back to invalidating everything. This means an empty region
			// cannot be invalidated on its own.
			if(invokeRect == System.Drawing.Rectangle.Empty)
				base.Invalidate();
			else
				base.Invalidate(invokeRect);
		}

		/// <summary>
		/// Converts invokePoint in place, overwriting the caller's input with the result that
		/// PointToClient returns.
		/// </summary>
		private void DoPointToClient(object sender, System.EventArgs e)
		{
			invokePoint = base.PointToClient(invokePoint);
		}

		private void DoPointToScreen(object sender, System.EventArgs e)
		{
			invokePoint = base.PointToScreen(invokePoint);
		}

		/// <summary>
		/// Overwrites invokeRect with the converted rectangle. The same slot also carries the
		/// rectangle for Invalidate and Bounds.
		/// </summary>
		private void DoRectangleToClient(object sender, System.EventArgs e)
		{
			invokeRect = base.RectangleToClient(invokeRect);
		}

		private void DoRectangleToScreen(object sender, System.EventArgs e)
		{
			invokeRect = base.RectangleToScreen(invokeRect);
		}
		
		/// <summary>
		/// wParam 1 is the standard MK_LBUTTON flag, marking the left button as pressed.
		/// this.Handle runs GetHwnd through Invoke the first time if no handle is cached yet.
		/// </summary>
		private void DoPerformClick(object sender, EventArgs e) {
            // Simulates a tap by sending a button-down and then a button-up at client point (1,1).
            // SendMessage is synchronous, so the two messages are handled in order.
            Messages.SendMessage(this.Handle, WM_LBUTTONDOWN, 1, General.MakeInt((short) 1, (short) 1));
            Messages.SendMessage(this.Handle, WM_LBUTTONUP, 1, General.MakeInt((short) 1, (short) 1));
		}

		private void DoRefresh(object sender, System.EventArgs e)
		{
			base.Refresh();
		}

		private void DoSendToBack(object sender, System.EventArgs e)
		{
			base.SendToBack();
		}

		private void DoShow(object sender, System.EventArgs e)
		{
			base.Show();
		}

		private void DoUpdate(object sender, System.EventArgs e)
		{
			base.Update();
		}
		#endregion
		#region Controls Methods
		/// <summary>
		/// Fills the hWnd cache that Handle and CreatorThreadId rely on. Those callers always run
		/// it through Invoke.
		/// </summary>
		private void GetHwnd(object sender, System.EventArgs e)
		{
			hWnd = Handles.GetWindowHandle(this);
		}

		private void GetBackColor(object sender, System.EventArgs e)
		{
			invokeColor = base.BackColor;
		}
		private void SetBackColor(object sender, System.EventArgs e)
		{
			// Each setter here invalidates after the change so the new state is redrawn.
			base.BackColor = invokeColor;
			base.Invalidate();
		}

		private void GetBottom(object sender, System.EventArgs e)
		{
			invokeInt = base.Bottom;
		}

		private void GetBounds(object sender, System.EventArgs e)
		{
			invokeRect = base.Bounds;
		}
		/// <summary>
		/// Assigns position and size together, then invalidates the whole control.
		/// </summary>
		private void SetBounds(object sender, System.EventArgs e)
		{
			base.Bounds = invokeRect;
			base.Invalidate();
		}

		private void GetCapture(object sender, System.EventArgs e)
		{
			invokeBool = base.Capture;
		}
		private void SetCapture(object sender, System.EventArgs e)
		{
			base.Capture = invokeBool;
			base.Invalidate();
		}

		private void GetClientRectangle(object sender, System.EventArgs e)
		{
			invokeRect = base.ClientRectangle;
		}

		private void GetClientSize(object sender, System.EventArgs e)
		{
			invokeSize = base.ClientSize;
		}

		private void GetEnabled(object sender, System.EventArgs e)
		{
			invokeBool = base.Enabled;
		}
		private void SetEnabled(object sender, System.EventArgs e)
		{
			base.Enabled = invokeBool;
			base.Invalidate();
		}

		private void GetFocused(object sender, System.EventArgs e)
		{
			invokeBool = base.Focused;
		}

		private void GetFont(object sender, System.EventArgs e)
		{
			invokeObject = base.Font;
		}
		/// <summary>
		/// Casts the staged object back to Font, applies it, and repaints.
		/// </summary>
		private void SetFont(object sender, System.EventArgs e)
		{
			base.Font = (System.Drawing.Font)invokeObject;
			base.Invalidate();
		}

		private void GetForeColor(object sender, System.EventArgs e)
		{
			invokeColor = base.ForeColor;
		}
		private void SetForeColor(object sender, System.EventArgs e)
		{
			base.ForeColor = invokeColor;
			base.Invalidate();
		}

		private void GetHeight(object sender, System.EventArgs e)
		{
			invokeInt = base.Height;
		}
		private void SetHeight(object sender, System.EventArgs e)
		{
			base.Height = invokeInt;
			base.Invalidate();
		}

		private void GetLeft(object sender, System.EventArgs e)
		{
			invokeInt = base.Left;
		}
		private void SetLeft(object sender, System.EventArgs e)
		{
			base.Left = invokeInt;
			base.Invalidate();
		}

		private void GetLocation(object sender, System.EventArgs e)
		{
			invokePoint = base.Location;
		}
		private void SetLocation(object sender, System.EventArgs e)
		{
			base.Location = invokePoint;
			base.Invalidate();
		}

		private void GetParent(object sender, System.EventArgs e)
		{
			invokeObject = base.Parent;
		}
		/// <summary>
		/// Moves the control under the staged parent and then repaints it.
		/// </summary>
		private void SetParent(object sender, System.EventArgs e)
		{
			base.Parent = (System.Windows.Forms.Control)invokeObject;
			base.Invalidate();
		}

		private void GetRight(object sender, System.EventArgs e)
		{
			invokeInt = base.Right;
		}

		private void GetSize(object sender, System.EventArgs e)
		{
			invokeSize = base.Size;
		}
		private void SetSize(object sender, System.EventArgs e)
		{
			base.Size = invokeSize;
			base.Invalidate();
		}

		private void GetText(object sender, System.EventArgs e)
		{
			invokeText = base.Text;
		}
		/// <summary>
		/// Applies the staged text and repaints. The base control may raise its own change events
		/// during the assignment.
		/// </summary>
		private void SetText(object sender, System.EventArgs e)
		{
			base.Text = invokeText;
			base.Invalidate();
		}

		private void GetTopLevelControl(object sender, System.EventArgs e)
		{
			invokeObject = base.TopLevelControl;
		}

		private void GetVisible(object sender, System.EventArgs e)
		{
			invokeBool = base.Visible;
		}
		private void SetVisible(object sender, System.EventArgs e)
		{
			base.Visible = invokeBool;
			base.Invalidate();
		}
		#endregion
		#region Control methods events
		/// <summary>
		/// Repaints when focus is gained or lost, so the focus appearance is updated.
		/// </summary>
		private void FocusChanged(object sender, EventArgs e)
		{
			// The base Invalidate is called directly, without the thread check, because focus
			// events arrive on the owning thread.
			base.Invalidate();
		}
		#endregion
		#region New Proeprties support
		/// <summary>
		/// Runs on a new thread. It copies the pending result before signalling, so that
		/// BeginInvoke can return and the next call can replace asyncResult without this thread
		/// losing its own.
		/// </summary>
		private void BeginInvokeThread() {
			AsyncResult ar = asyncResult;
			waitBeginInvokeStarted.Set();
			// Blocks this worker thread until the owning thread has run the delegate.
			Invoke(ar.Method);
			// Setting the flag also signals completedEvent if a waiter has already created it,
			// which releases EndInvoke.
			ar.Completed = true;
		}

		/// <summary>
		/// Tracks a single BeginInvoke call: the EventHandler to run, a completion flag, and a wait
		/// handle that is created only when someone asks for it.
		/// </summary>
		private class AsyncResult : IAsyncResult {
			private bool completed = false;
			/// <summary>
			/// Stays null until AsyncWaitHandle is first read. If no one reads it, no kernel event
			/// is ever made.
			/// </summary>
			private System.Threading.ManualResetEvent completedEvent = null;
			private EventHandler method;

			public bool Completed {
				get { return completed; }

				set {
					// Takes the same lock as AsyncWaitHandle, so the event cannot be created
					// between setting the flag and checking for the event.
					lock(this) {
						completed = value;
						if (completedEvent != null)
							completedEvent.Set();
					}
				}
			}

			public EventHandler Method {
				get { return method; }
			}

			public AsyncResult(EventHandler method) {
				this.method = method;
			}

			#region IAsyncResult interface members
			/// <summary>
			/// Always null, because BeginInvoke takes no state object.
			/// </summary>
			public object AsyncState {
				get { return null; }
			}

			/// <summary>
			/// Always false, because the delegate runs through a separate worker thread and never
			/// on the caller's thread.
			/// </summary>
			public bool CompletedSynchronously {
				get { return false;	}
			}

			/// <summary>
			/// The event is created lazily and starts signalled if the work has already finished,
			/// so a waiter that arrives late does not block.
			/// </summary>
			public System.Threading.WaitHandle AsyncWaitHandle {
				get { 
					// The outer null check skips the lock once the event exists. The inner check
					// stops two racing readers from each creating an event.
					if (completedEvent == null) {
						lock(this) {
							if (completedEvent == null)
								completedEvent = new System.Threading.ManualResetEvent(completed);
						}
					}
					return completedEvent;
				}
			}

			/// <summary>
			/// Reads the flag without locking. It can be polled instead of waiting on
			/// AsyncWaitHandle.
			/// </summary>
			public bool IsCompleted {
				get { return completed;	}
			}
		#endregion
		}
		#endregion
	}
}
