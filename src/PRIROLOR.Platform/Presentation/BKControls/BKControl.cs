/*
 * Wraps a Windows Forms control so that most property reads, writes and common operations run on
 * the thread that owns the window. Most public members store their argument in a private scratch
 * field. They then run a matching private EventHandler, directly when already on the owning thread
 * and through Invoke otherwise, and finally read the result back from the scratch field. The
 * owning thread is found lazily: the window handle is fetched through Invoke, and the OS is then
 * asked which thread created it. BeginInvoke adds a worker-thread path on top of Invoke. The class
 * also tracks an active state that swaps the background colour and raises GotActive or LostActive,
 * holds Column and Row values, and disposes child controls and the CppControls list.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Presentation.WinForms;

// Disable warning for access to "Control.Handle"
#pragma warning disable 618


namespace PRIROLOR.Platform.Presentation.BKControls {

    /// <summary>
    /// Base control supporting Invokes.
    /// </summary>
    public class BKControl : Control, ISynchronizeInvoke, IWin32Window, IActive, IDualParameterCollections, IPosition, IDisposable {
        /// <summary>
        /// Set on the first Dispose(bool) call, so any later or re-entrant call skips teardown
        /// entirely.
        /// </summary>
        protected bool  disposed;

        /// <summary>
        /// Cached window handle. It is zero until Handle or CreatorThreadId runs GetHwnd, and it is
        /// never cleared afterwards.
        /// </summary>
        protected IntPtr hWnd;
        /// <summary>
        /// Zero means the owning thread has not been looked up yet. CreatorThreadId fills it from
        /// hWnd, and InvokeRequired compares it with the calling thread.
        /// </summary>
        private   int    creatorThreadId;

        /// <summary>
        /// Only read and written through ActivePossible. Nothing in this class consults it when
        /// IsActive changes.
        /// </summary>
        private bool activePossible;
        private bool isActive;

        /// <summary>
        /// activeColor becomes BackColor while the control is active. nonActiveColor holds the
        /// BackColor captured at activation so that deactivation can restore it.
        /// </summary>
        private Color activeColor;
        private Color nonActiveColor;

        /// <summary>
        /// Both start at -1 and are exposed unmarshalled through the IPosition Column and Row
        /// properties.
        /// </summary>
        private int column;
        private int row;

        /// <summary>
        /// Objects owned by this control that are disposed with it. Every entry must implement
        /// IDisposable, or the cast in Dispose throws.
        /// </summary>
        private ArrayList cppControls;

        /// <summary>
        /// Scratch fields that carry a value to or from the control's thread. A member writes its
        /// field, runs the matching Get or Set handler there, then reads the field after Invoke
        /// returns. Most fields are shared by several members; for example, invokeInt serves Bottom
        /// and Right.
        /// </summary>
        private bool      invokeBool;
        private Color     invokeColor;
        private int       invokeInt;
        private int       invokeHeight;
        private int       invokeLeft;
        private Font      invokeFont;
        private object    invokeObject;
        private Point     invokePoint;
        private Rectangle invokeRect;
        private Size      invokeSize;
        private string    invokeText;
        /// <summary>
        /// Used only by ActivePossible and ActiveColor, so those two properties never overwrite the
        /// general-purpose scratch fields.
        /// </summary>
        private bool      invokeActivePossible;
        private Color     invokeActiveColor;

        /// <summary>
        /// Disposes any cpp backup controls and contained controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The flag is set before any child is disposed, so a nested call that reaches this
            // control again returns immediately.
            if (!this.disposed) {
                disposed = true;

                if (disposing) {
                    // Always takes element 0 until the collection is empty, relying on each
                    // disposed child removing itself from this collection. Every child must be a
                    // BKControl, or the cast throws.
                    while (this.Controls.Count > 0) {
                        ((BKControl) this.Controls[0]).Dispose();
                    }
                    Controls.Clear();

                    // Here the entry is removed explicitly after disposal, because disposing an
                    // object does not take it out of this list.
                    while (CppControls.Count > 0) {
                        ((IDisposable)CppControls[0]).Dispose();
                        CppControls.RemoveAt(0);
                    }
                    CppControls.Clear();
                }
                // Runs for both values of disposing, but only once per instance.
                base.Dispose(disposing);
            }
        }

        #region PRIROLOR.Platform.Presentation.WinForms.Control
        /// <summary>
        /// The getter runs GetBackColor on the owning thread and returns what it left in
        /// invokeColor. ForeColor shares that field.
        /// </summary>
        public override Color BackColor {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetBackColor));
                } else {
                    GetBackColor(this, EventArgs.Empty);
                }
                return invokeColor;
            }
            set {
                // The value is stored before the handler runs, because SetBackColor reads it from
                // the field on the other thread. The handler also invalidates the control, so the
                // new colour is painted.
                invokeColor = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetBackColor));
                } else {
                    SetBackColor(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Bottom and Right share invokeInt.
        /// </summary>
        public int Bottom {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetBottom));
                } else {
                    GetBottom(this, EventArgs.Empty);
                }
                return invokeInt;
            }
        }
        /// <summary>
        /// invokeRect also carries values for ClientRectangle, both Invalidate overloads and the
        /// rectangle conversion methods.
        /// </summary>
        public Rectangle Bounds {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetBounds));
                } else {
                    GetBounds(this, EventArgs.Empty);
                }
                return invokeRect;
            }
            set {
                invokeRect = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetBounds));
                } else {
                    SetBounds(this, EventArgs.Empty);
                }
            }
        }
        public bool Capture {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetCapture));
                } else {
                    GetCapture(this, EventArgs.Empty);
                }
                return invokeBool;
            }
            set {
                invokeBool = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetCapture));
                } else {
                    SetCapture(this, EventArgs.Empty);
                }
            }
        }
        public Rectangle ClientRectangle {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetClientRectangle));
                } else {
                    GetClientRectangle(this, EventArgs.Empty);
                }
                return invokeRect;
            }
        }
        public Size ClientSize {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetClientSize));
                } else {
                    GetClientSize(this, EventArgs.Empty);
                }
                return invokeSize;
            }
        }
        public bool Enabled {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetEnabled));
                } else {
                    GetEnabled(this, EventArgs.Empty);
                }
                return invokeBool;
            }
            set {
                invokeBool = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetEnabled));
                } else {
                    SetEnabled(this, EventArgs.Empty);
                }
            }
        }
        public bool Focused {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetFocused));
                } else {
                    GetFocused(this, EventArgs.Empty);
                }
                return invokeBool;
            }
        }
        public override Font Font {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetFont));
                } else {
                    GetFont(this, EventArgs.Empty);
                }
                // Reads back what GetFont stored in invokeFont on the control's thread.
                // No other member uses that field.
                return invokeFont;
            }
            set {
                invokeFont = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetFont));
                } else {
                    SetFont(this, EventArgs.Empty);
                }
            }
        }
        public override Color ForeColor {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetForeColor));
                } else {
                    GetForeColor(this, EventArgs.Empty);
                }
                return invokeColor;
            }
            set {
                invokeColor = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetForeColor));
                } else {
                    SetForeColor(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Height has its own scratch field. Width is not wrapped here, and IPosition.Width goes
        /// straight to the base property.
        /// </summary>
        public int Height {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetHeight));
                } else {
                    GetHeight(this, EventArgs.Empty);
                }
                return invokeHeight;
            }
            set {
                invokeHeight = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetHeight));
                } else {
                    SetHeight(this, EventArgs.Empty);
                }
            }
        }
        public int Left {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetLeft));
                } else {
                    GetLeft(this, EventArgs.Empty);
                }
                return invokeLeft;
            }
            set {
                invokeLeft = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetLeft));
                } else {
                    SetLeft(this, EventArgs.Empty);
                }
            }
        }
        public Point Location {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetLocation));
                } else {
                    GetLocation(this, EventArgs.Empty);
                }
                return invokePoint;
            }
            set {
                invokePoint = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetLocation));
                } else {
                    SetLocation(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Declared with new, so code holding this object as a plain Control gets the base Parent
        /// without marshalling. The setter passes the value through invokeObject, and SetParent
        /// casts it back to Control.
        /// </summary>
        public new Control Parent {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetParent));
                } else {
                    GetParent(this, EventArgs.Empty);
                }
                return (Control)invokeObject;
            }
            set {
                invokeObject = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetParent));
                } else {
                    SetParent(this, EventArgs.Empty);
                }
            }
        }
        public int Right {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetRight));
                } else {
                    GetRight(this, EventArgs.Empty);
                }
                return invokeInt;
            }
        }
        public Size Size {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetSize));
                } else {
                    GetSize(this, EventArgs.Empty);
                }
                return invokeSize;
            }
            set {
                invokeSize = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetSize));
                } else {
                    SetSize(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Shares invokeObject with Parent and CreateGraphics.
        /// </summary>
        public Control TopLevelControl {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetTopLevelControl));
                } else {
                    GetTopLevelControl(this, EventArgs.Empty);
                }
                return (Control)invokeObject;
            }
        }
        public bool Visible {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetVisible));
                } else {
                    GetVisible(this, EventArgs.Empty);
                }
                return invokeBool;
            }
            set {
                invokeBool = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetVisible));
                } else {
                    SetVisible(this, EventArgs.Empty);
                }
            }
        }
        public override string Text {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetText));
                } else {
                    GetText(this, EventArgs.Empty);
                }
                return invokeText;
            }
            set {
                invokeText = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetText));
                } else {
                    SetText(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region IDualParameterCollections

        /// <summary>
        /// Hands out the base collection directly, with no thread marshalling.
        /// </summary>
        ControlCollection IDualParameterCollections.Controls {
            get {
                return Controls;
            }
        }
        #endregion

        #region IActive
        /// <summary>
        /// Marshalled like the other properties even though it only touches a field, so reads and
        /// writes happen on the owning thread.
        /// </summary>
        public bool ActivePossible {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetActivePossible));
                } else {
                    GetActivePossible(this, EventArgs.Empty);
                }
                return invokeActivePossible;
            }
            set {
                invokeActivePossible = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetActivePossible));
                } else {
                    SetActivePossible(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Acts only on a real change of state. For example, with BackColor White, setting true
        /// saves White and paints activeColor. Setting true again does nothing, and setting false
        /// paints White again. A BackColor assigned while the control is active is therefore lost
        /// when it is deactivated.
        /// </summary>
        public virtual bool IsActive {
            get {
                return this.isActive;
            }
            set {
                if (this.isActive != value) {
                    this.isActive = value;

                    if (this.isActive) {
                        // The current colour must be saved before it is overwritten, or
                        // deactivation would restore the active colour.
                        this.nonActiveColor = this.BackColor;
                        this.BackColor = this.activeColor;
                        OnActive();
                    } else {
                        this.BackColor = this.nonActiveColor;
                        OnInActive();
                    }
                }
            }
        }
        /// <summary>
        /// Changes only the stored colour. If the control is already active, BackColor keeps the
        /// old active colour until the next activation.
        /// </summary>
        public Color ActiveColor {
            get {
                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.GetActiveColor));
                } else {
                    GetActiveColor(this, EventArgs.Empty);
                }
                return invokeActiveColor;
            }
            set {
                invokeActiveColor = value;

                if (this.InvokeRequired) {
                    Invoke(new EventHandler(this.SetActiveColor));
                } else {
                    SetActiveColor(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region IPosition
        int IPosition.Width {
            get {
                return Width;
            }
            set {
                Width = value;
            }
        }

        /// <summary>
        /// Column and Row are plain virtual fields with no marshalling, and both default to -1.
        /// </summary>
        virtual public int Column {
            get {
                return this.column;
            }
            set {
                this.column = value;
            }
        }

        virtual public int Row {
            get {
                return this.row;
            }
            set {
                this.row = value;
            }
        }
        #endregion

        #region GotActive/LostActive Event
        /// <summary>
        /// Backing delegate for GotActive. OnActive reads it without taking the lock that add and
        /// remove use.
        /// </summary>
        private   event   System.EventHandler   gotActive;
        
        /// <summary>
        /// Raised when the control becomes active.
        /// </summary>
        public event System.EventHandler GotActive {
            // Synchronized makes add and remove lock on this instance, which is the same monitor
            // that BeginInvoke holds while it waits for its worker thread.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                gotActive += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                gotActive -= value;
            }
        }
        
        private   event   System.EventHandler   lostActive;
        
        /// <summary>
        /// Raised when the control is no longer active.
        /// </summary>
        public event System.EventHandler LostActive {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                lostActive += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                lostActive -= value;
            }
        }
        #endregion GotActive/LostActive Event

        #region ISynchronizeInvoke
        /// <summary>
        /// When no handle is cached, GetHwnd runs through Invoke even if the caller is already on
        /// the owning thread. The result is cached for later calls.
        /// </summary>
        public virtual IntPtr Handle {
            get {
                if (hWnd == IntPtr.Zero) {
                    Invoke(new EventHandler(this.GetHwnd));
                }
                return hWnd;
            }
        }

        public virtual bool InvokeRequired {
            get {
                // The current thread's OS id is compared with the owning thread's id. The first
                // evaluation can itself trigger an Invoke, because CreatorThreadId may have to
                // fetch the handle.
                return ! (PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId() == CreatorThreadId);
            }
        }

        /// <summary>
        /// A completion flag plus a ManualResetEvent that is created only when someone asks for
        /// AsyncWaitHandle. Setting Completed signals the event if it exists. If the event is
        /// created after completion, it starts signalled, so a late waiter does not block.
        /// </summary>
        private class AsyncResult : IAsyncResult {
            public   bool   Completed {
                get {
                    return completed;
                }
                set {
                    // Completion and event creation both lock on this result, so the signal cannot
                    // fall between the null check and the event's creation.
                    lock(this) {
                        completed = value;
                        if (completedEvent != null) {
                            completedEvent.Set();
                        }
                    }
                }
            }

            private   bool   completed = false;
            private   System.Threading.ManualResetEvent   completedEvent = null;
            private   System.EventHandler   method;
            public    System.EventHandler    Method {
                get {
                    return method;
                }
            }
            public AsyncResult(System.EventHandler method) {
                this.method = method;
            }

            #region "IAsyncResult Members"
            /// <summary>
            /// No state object is supported. Completion is never synchronous, because the delegate
            /// always runs from a separate worker thread.
            /// </summary>
            public Object AsyncState { get { return null; } }

            public Boolean CompletedSynchronously { get { return false; } }

            public System.Threading.WaitHandle AsyncWaitHandle {
                get {
                    // Checked again under the lock, so only one event is created when several
                    // threads ask for it at once.
                    if (completedEvent == null) {
                        lock(this) {
                            if (completedEvent == null)
                                completedEvent = new System.Threading.ManualResetEvent(completed);
                        }
                    }
                    return completedEvent;
                }
            }

            public Boolean IsCompleted { get { return completed; } }
            #endregion
        }

        /// <summary>
        /// Passes each new AsyncResult to its worker thread. Every BeginInvoke overwrites it, which
        /// is why the start-up handshake below is needed.
        /// </summary>
        private   AsyncResult  asyncResult;
        /// <summary>
        /// Created on the first BeginInvoke. It holds the caller until the worker has copied
        /// asyncResult.
        /// </summary>
        private   System.Threading.AutoResetEvent   waitBeginInvokeStarted;
        
        /// <summary>
        /// Accepts only a non-null delegate with null args, and the delegate must be an
        /// EventHandler, or the cast below throws. The method is returned to the caller before the
        /// delegate runs. Holding the lock until the worker signals keeps a second BeginInvoke from
        /// replacing asyncResult before the first worker has read it.
        /// </summary>
        public virtual  IAsyncResult  BeginInvoke(Delegate method, object[] args) {
            if (method == null) {
                throw new ArgumentNullException("method", "Delegate for 'BeginInvoke' cannot be 'null'");
            }
            if (args != null) {
                throw new ArgumentException("Cannot accept arguments to 'BeginInvoke' for Windows CE", "args");
            }
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread  thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new System.Threading.ThreadStart(this.BeginInvokeThread));
            thread.Name = "BKControl invoke";
            
            lock (this) {
                if (waitBeginInvokeStarted == null) {
                    this.waitBeginInvokeStarted = new System.Threading.AutoResetEvent(false);
                }
                this.asyncResult = new AsyncResult((EventHandler) method);
                thread.Start();
                
                // Waits only for the worker to take its AsyncResult, not for the delegate to
                // finish.
                waitBeginInvokeStarted.WaitOne();
                return this.asyncResult;
            }
        }

        private void BeginInvokeThread() {
            // Copied into a local before signalling, because once Set runs, another BeginInvoke
            // may overwrite the field.
            AsyncResult  ar = this.asyncResult;
            this.waitBeginInvokeStarted.Set();
            // Blocks this worker until the owning thread has run the delegate. Only after that is
            // the result marked complete, which signals any waiter.
            Invoke(ar.Method);
            ar.Completed = true;
        }

        /// <summary>
        /// Waits on the result's handle and then always returns null, so any return value of the
        /// delegate is dropped.
        /// </summary>
        public virtual object EndInvoke(IAsyncResult result) {
            if (result == null) {
                throw new ArgumentNullException("result", "IAsyncResult argument must be specified");
            }
            result.AsyncWaitHandle.WaitOne();
            return null;
        }

        /// <summary>
        /// Only null args are accepted. The delegate is then passed to the base Invoke, which takes
        /// no arguments.
        /// </summary>
        public virtual object Invoke(Delegate method, object[] args) {
            if (args != null) {
                throw new ArgumentException("Windows CE does not accept arguments to 'Invoke'");
            }
            return base.Invoke(method);
        }
        #endregion

        /// <summary>
        /// The thread id and the handle start at zero, so both are looked up lazily on first use.
        /// </summary>
        public BKControl() {
            disposed = false;
            this.activePossible   = false;
            this.isActive         = false;
            this.activeColor      = BKColor.FromToneNumber(3);
            this.column = -1;
            this.row = -1;

            this.creatorThreadId  = 0;
            this.hWnd = IntPtr.Zero;

            // Both focus events route to FocusChanged, which only invalidates, so the control
            // repaints whenever it gains or loses focus.
            this.GotFocus  += new EventHandler(this.FocusChanged);
            this.LostFocus += new EventHandler(this.FocusChanged);

            // This goes through the marshalling Font property. It is therefore the first
            // InvokeRequired check, which fetches the handle and the owning thread id during
            // construction.
            this.Font = new Font( "Tahoma", 10, FontStyle.Regular);

            // Dispose walks this list through CppControls, so the list must exist for every
            // constructed instance.
            cppControls = new ArrayList();
        }

        #region "Invoke Functions"
        /// <summary>
        /// Gets the handle of the Control base class.  For the use of Win32 function outside the .Net Compact Framework.
        /// </summary>
        private void GetHwnd(object sender, System.EventArgs e) {
            // Both Handle and CreatorThreadId run this through Invoke and cache the result in
            // hWnd.
            hWnd = PRIROLOR.Platform.Utility.Win32.Handles.GetWindowHandle(this);
        }

        /// <summary>
        /// Makes sure the handle is known, then asks the OS which thread created that window. The
        /// process id is discarded. A zero result is not cached, so the lookup repeats on the next
        /// call.
        /// </summary>
        public int CreatorThreadId {
            get {
                if (hWnd == IntPtr.Zero) {
                    Invoke(new EventHandler(this.GetHwnd));
                }
                if (creatorThreadId == 0) {
                    int  processId = 0;
                    this.creatorThreadId = PRIROLOR.Platform.Utility.Win32.Thread.GetWindowThreadProcessId(hWnd, ref processId);
                }
                return creatorThreadId;
            }
        }
        #region Invokes for Control
        /// <summary>
        /// This and the following operations use the same pattern as the properties, with Do
        /// handlers that call the base member on the owning thread.
        /// </summary>
        public void BringToFront() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoBringToFront));
            } else {
                DoBringToFront(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Graphics object comes back through invokeObject, and the caller receives the one
        /// created by the base CreateGraphics.
        /// </summary>
        public Graphics CreateGraphics() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoCreateGraphics));
            } else {
                DoCreateGraphics(this, EventArgs.Empty);
            }
            return (Graphics) invokeObject;
        }

        /// <summary>
        /// The base Focus result is carried back in invokeBool.
        /// </summary>
        public bool Focus() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoFocus));
            } else {
                DoFocus(this, EventArgs.Empty);
            }
            return invokeBool;
        }

        public void Invalidate() {
            // Rectangle.Empty tells DoInvalidate to invalidate the whole control. Passing an empty
            // rectangle to the other overload has the same effect.
            this.invokeRect = Rectangle.Empty;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoInvalidate));
            } else {
                DoInvalidate(this, EventArgs.Empty);
            }
        }

        public void Invalidate( Rectangle value) {
            this.invokeRect = value;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoInvalidate));
            } else {
                DoInvalidate(this, EventArgs.Empty);
            }
        }

        public Point PointToClient(Point p) {
            // The input point goes into invokePoint, and DoPointToClient replaces it in place. For
            // example, a screen point passed in comes back converted to client coordinates through
            // the same field.
            this.invokePoint = p;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoPointToClient));
            } else {
                DoPointToClient(this, EventArgs.Empty);
            }
            return invokePoint;
        }

        public Point PointToScreen(Point p) {
            this.invokePoint = p;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoPointToScreen));
            } else {
                DoPointToScreen(this, EventArgs.Empty);
            }
            return invokePoint;
        }

        /// <summary>
        /// The input and the converted rectangle both travel through invokeRect.
        /// </summary>
        public Rectangle RectangleToClient(Rectangle r) {
            this.invokeRect = r;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoRectangleToClient));
            } else {
                DoRectangleToClient(this, EventArgs.Empty);
            }
            return invokeRect;
        }

        public Rectangle RectangleToScreen(Rectangle r) {
            this.invokeRect = r;

            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoRectangleToScreen));
            } else {
                DoRectangleToScreen(this, EventArgs.Empty);
            }
            return invokeRect;
        }

        public override void Refresh() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoRefresh));
            } else {
                DoRefresh(this, EventArgs.Empty);
            }
        }

        public void SendToBack() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoSendToBack));
            } else {
                DoSendToBack(this, EventArgs.Empty);
            }
        }

        public void Show() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoShow));
            } else {
                DoShow(this, EventArgs.Empty);
            }
        }

        public void Update() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoUpdate));
            } else {
                DoUpdate(this, EventArgs.Empty);
            }
        }

        private void DoBringToFront(object sender, System.EventArgs e) {
            base.BringToFront();
        }

        private void DoCreateGraphics(object sender, System.EventArgs e) {
            this.invokeObject = base.CreateGraphics();
        }

        private void DoFocus(object sender, System.EventArgs e) {
            this.invokeBool = base.Focus();
        }

        private void DoHide(object sender, System.EventArgs e) {
            base.Hide();
        }

        private void DoInvalidate(object sender, System.EventArgs e) {
            if (this.invokeRect == Rectangle.Empty) {
                base.Invalidate();
            } else {
                base.Invalidate(this.invokeRect);
            }
        }

        private void DoPointToClient(object sender, System.EventArgs e) {
            this.invokePoint = base.PointToClient(this.invokePoint);
        }

        private void DoPointToScreen(object sender, System.EventArgs e) {
            this.invokePoint = base.PointToScreen(this.invokePoint);
        }

        private void DoRectangleToClient(object sender, System.EventArgs e) {
            this.invokeRect = base.RectangleToClient(this.invokeRect);
        }

        private void DoRectangleToScreen(object sender, System.EventArgs e) {
            this.invokeRect = base.RectangleToScreen(this.invokeRect);
        }

        /// <summary>
        /// Produces a click by sending window messages to the control's own handle, rather than by
        /// raising Click directly.
        /// </summary>
        public virtual void PerformClick() {
            if (this.InvokeRequired) {
                Invoke(new EventHandler(this.DoPerformClick));
            } else {
                DoPerformClick(this, EventArgs.Empty);
            }
        }

        private void DoPerformClick(object sender, System.EventArgs e) {
            // SendMessage returns only after the message is handled, so the button-down is fully
            // processed before the button-up is sent. Both messages use the same lParam built by
            // General.MakeInt(1, 1). this.Handle fetches the handle first if it is not cached.
            Messages.SendMessage(this.Handle, Messages.WM_LBUTTONDOWN, 1, General.MakeInt(1, 1));
            Messages.SendMessage(this.Handle, Messages.WM_LBUTTONUP, 1, General.MakeInt(1, 1));
        }

        private void DoRefresh(object sender, System.EventArgs e) {
            base.Refresh();
        }

        private void DoSendToBack(object sender, System.EventArgs e) {
            base.SendToBack();
        }

        private void DoShow(object sender, System.EventArgs e) {
            base.Show();
        }

        private void DoUpdate(object sender, System.EventArgs e) {
            base.Update();
        }

        #endregion
        #region Invokes for Controls
        /// <summary>
        /// The Get handlers copy a base property into a scratch field. The Set handlers assign the
        /// field to the base property and then invalidate, so the change is repainted.
        /// </summary>
        private void GetBackColor(object sender, System.EventArgs e) {
            this.invokeColor = base.BackColor;
        }

        private void SetBackColor(object sender, System.EventArgs e) {
            base.BackColor = invokeColor;
            base.Invalidate();
        }

        private void GetBottom(object sender, System.EventArgs e) {
            this.invokeInt = base.Bottom;
        }

        private void GetBounds(object sender, System.EventArgs e) {
            this.invokeRect = base.Bounds;
        }

        private void SetBounds(object sender, System.EventArgs e) {
            base.Bounds = this.invokeRect;
            base.Invalidate();
        }

        private void GetCapture(object sender, System.EventArgs e) {
            this.invokeBool = base.Capture;
        }

        private void SetCapture(object sender, System.EventArgs e) {
            base.Capture = invokeBool;
            base.Invalidate();
        }

        private void GetClientRectangle(object sender, System.EventArgs e) {
            this.invokeRect = base.ClientRectangle;
        }

        private void GetClientSize(object sender, System.EventArgs e) {
            this.invokeSize = base.ClientSize;
        }

        private void GetEnabled(object sender, System.EventArgs e) {
            this.invokeBool = base.Enabled;
        }

        private void SetEnabled(object sender, System.EventArgs e) {
            base.Enabled = invokeBool;
            base.Invalidate();
        }

        private void GetFocused(object sender, System.EventArgs e) {
            this.invokeBool = base.Focused;
        }

        private void GetFont(object sender, System.EventArgs e) {
            this.invokeFont = base.Font;
        }

        private void SetFont(object sender, System.EventArgs e) {
            base.Font = invokeFont;
            base.Invalidate();
        }

        private void GetForeColor(object sender, System.EventArgs e) {
            this.invokeColor = base.ForeColor;
        }

        private void SetForeColor(object sender, System.EventArgs e) {
            base.ForeColor = this.invokeColor;
            base.Invalidate();
        }

        private void GetHeight(object sender, System.EventArgs e) {
            this.invokeHeight = base.Height;
        }

        private void SetHeight(object sender, System.EventArgs e) {
            base.Height = invokeHeight;
            base.Invalidate();
        }

        private void GetLeft(object sender, System.EventArgs e) {
            this.invokeLeft = base.Left;
        }

        private void SetLeft(object sender, System.EventArgs e) {
            base.Left = invokeLeft;
            base.Invalidate();
        }

        private void GetLocation(object sender, System.EventArgs e) {
            this.invokePoint = base.Location;
        }

        private void SetLocation(object sender, System.EventArgs e) {
            base.Location = this.invokePoint;
            base.Invalidate();
        }

        /// <summary>
        /// Stored as object so that Parent and TopLevelControl can share invokeObject.
        /// </summary>
        private void GetParent(object sender, System.EventArgs e) {
            this.invokeObject = base.Parent;
        }

        private void SetParent(object sender, System.EventArgs e) {
            base.Parent = (System.Windows.Forms.Control)invokeObject;
            base.Invalidate();
        }

        private void GetRight(object sender, System.EventArgs e) {
            this.invokeInt = base.Right;
        }

        private void GetSize(object sender, System.EventArgs e) {
            this.invokeSize = base.Size;
        }

        private void SetSize(object sender, System.EventArgs e) {
            base.Size = this.invokeSize;
            base.Invalidate();
        }

        private void GetText(object sender, System.EventArgs e) {
            this.invokeText = base.Text;
        }

        private void SetText(object sender, System.EventArgs e) {
            base.Text = this.invokeText;
            base.Invalidate();
        }

        private void GetTopLevelControl(object sender, System.EventArgs e) {
            this.invokeObject = base.TopLevelControl;
        }

        private void GetVisible(object sender, System.EventArgs e) {
            this.invokeBool = base.Visible;
        }

        private void SetVisible(object sender, System.EventArgs e) {
            base.Visible = invokeBool;
            base.Invalidate();
        }

        /// <summary>
        /// Wired to both GotFocus and LostFocus in the constructor.
        /// </summary>
        private void FocusChanged(object sender, System.EventArgs e) {
            base.Invalidate();
        }
        #endregion

        #region IActive
        /// <summary>
        /// These handlers only move values between the backing fields and the scratch fields, but
        /// they run on the owning thread like the rest of the class.
        /// </summary>
        private void GetActivePossible(object sender, System.EventArgs e) {
            this.invokeActivePossible = this.activePossible;
        }

        private void SetActivePossible(object sender, System.EventArgs e) {
            this.activePossible = this.invokeActivePossible;
        }

        private void GetActiveColor(object sender, System.EventArgs e) {
            this.invokeActiveColor = this.activeColor;
        }

        private void SetActiveColor(object sender, System.EventArgs e) {
            this.activeColor = this.invokeActiveColor;
        }

        /// <summary>
        /// Raised with null EventArgs, so handlers must not dereference e. IsActive calls it after
        /// the active colour is applied.
        /// </summary>
        protected void OnActive() {
            if (gotActive != null) {
                gotActive(this, null);
            }
        }

        /// <summary>
        /// Raised after the saved BackColor has been restored, also with null EventArgs.
        /// </summary>
        protected void OnInActive() {
            if (lostActive != null) {
                lostActive(this, null);
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Returns the live list rather than a copy. Objects added here are disposed along with
        /// this control.
        /// </summary>
        public virtual ArrayList CppControls {
            get {
                return cppControls;
            }
        }

        /// <summary>
        /// Returns the name and contained Controls of this BKControl.
        /// </summary>
        public virtual Hashtable InternalControls {
            // Returns a new, empty Hashtable on every call in this class.
            get {
                return new Hashtable();
            }
        }

        void IDisposable.Dispose() {
            // The base Dispose calls Dispose(true), so the override above still disposes children
            // and CppControls.
            base.Dispose();
        }
    }
}
