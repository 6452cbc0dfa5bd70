/*
 * Wraps a control implemented in native code behind a surface modelled on Windows Forms. Many
 * properties and methods pass the native handle in cppControl to a CppExternal function and throw
 * InvalidOperationException when that function returns 0. Colour, font, text and size getters
 * answer from fields, while location, visibility, focus and capture are read back from the native
 * side. InitializeInput registers the control with CppMessageWindow and points the native
 * control's callbacks at that window's handle; OnClick and OnMouseDown then apply the top-level
 * form's modal-container rules before raising their events. Invoke hands delegates to the same
 * message window, BeginInvoke does so from a new thread tracked by the nested AsyncResult, and
 * Dispose tears down children, then the native control, then the registration.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;

using Keys = System.Windows.Forms.Keys;
using PRIROLOR.Platform.Utility.Win32;
using static PRIROLOR.Platform.Utility.Win32.Rectangles;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Presentation
{
	using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

	/// <summary>
	/// Implements ISynchronizeInvoke only in part: arguments are refused, InvokeRequired is always
	/// false, and Invoke and EndInvoke always return null.
	/// </summary>
	public class CppControl : ISynchronizeInvoke, IWin32Window, IDisposable
	{
		private bool disposed = false;
		/// <summary>
		/// Cached size. A -1 in either field means the size has not been read yet, so the Size
		/// getter asks the native control and stores both values.
		/// </summary>
		int width = -1;
		int height = -1;

		// background color.
		protected Color backRGB = Color.FromArgb(200, 175, 200);

		// foreground color.
		protected Color foreRGB = Color.FromArgb(200, 175, 200);

		// Font nämns från start som Tahoma
		protected string ceFaceName = "Tahoma";
		protected float cePointSize = 10f; // In Cpp still an int
		/// <summary>
		/// Style flags are kept as 0 or 1 so they can be compared with the flags derived from a
		/// Font and passed straight to CppSetFont.
		/// </summary>
		protected int ceBold = 0;
		protected int ceItalic = 0;
		protected int ceUnderline = 0;

		private EventHandler clickEvent;
		private EventHandler closedEvent;
		private EventHandler loadedEvent;
		private EventHandler gotActiveEvent;
		private EventHandler lostActiveEvent;
		private EventHandler mouseDownEvent;
		private EventHandler mouseMoveEvent;
		private EventHandler resizeEvent;
		/// <summary>
		/// Coordinates handed from InvokeClick to ClickEventHandler, because the delegate sent
		/// through Invoke carries no arguments.
		/// </summary>
		int clickX, clickY;

		/// <summary>
		/// Native control handle given to every CppExternal call. The constructors leave it zero,
		/// and Dispose resets it to zero after destroying the native control.
		/// </summary>
		protected IntPtr cppControl;
		protected IntPtr hWndParent;
		protected CppControl cppParentControl;
		protected Form cppParentForm;

		/// <summary>
		/// Hand-off slot between BeginInvoke and its worker thread. The event is signalled by the
		/// worker once it has copied the slot, so BeginInvoke can release its lock without the slot
		/// being overwritten first.
		/// </summary>
		private CppControl.AsyncResult asyncResult;
		private AutoResetEvent waitBeginInvokeStarted;

		private bool activePossible = false;
		private bool isActive = false;
		private bool preferedActive = false;
		private int row;
		private int column;

		private Color normalForeColor = Color.White;
		private Color disabledForeColor = Color.Black;
		private object elementClass;

		/// <summary>
		/// Child wrappers that Dispose disposes and clears; nothing in the constructors adds to it.
		/// </summary>
		private ArrayList cppControls;

		private int activeElementWidth = 0;
		private Color activeElementColor = Color.White;

		private string text;

		/// <summary>
		/// Sets top level component
		/// </summary>
		protected internal CppControl()
		{
			cppParentControl = null;
			hWndParent = IntPtr.Zero;
			cppControl = IntPtr.Zero;
			cppControls = new ArrayList();
		}


		/// <summary>
		/// Reads the parent's Handle, which calls into the native side and throws if the parent's
		/// window handle cannot be obtained. This control is not added to the parent's CppControls.
		/// </summary>
		protected CppControl(CppControl cppParentControl)
		{
			this.cppParentControl = cppParentControl;
			this.cppParentForm = null;
			hWndParent = cppParentControl.Handle;
			cppControl = IntPtr.Zero;
			cppControls = new ArrayList();
		}

		/// <summary>
		/// Uses the form's window handle as the parent handle. cppParentControl stays null, so
		/// TopLevelControl returns this form at once.
		/// </summary>
		protected CppControl(Form parentForm)
		{
			this.cppParentControl = null;
			this.cppParentForm = parentForm;
			hWndParent = Handles.GetWindowHandle(parentForm);
			cppControl = IntPtr.Zero;
			cppControls = new ArrayList();
		}


		/// <summary>
		/// Raises the click through Invoke rather than calling OnClick directly.
		/// </summary>
		public void InvokeClick(int x, int y)
		{
			clickX = x;
			clickY = y;
			Invoke(new EventHandler(ClickEventHandler));
		}

		private void ClickEventHandler(object sender, EventArgs e)
		{
			OnClick(clickX, clickY);
		}

		/// <summary>
		/// Performs the OnClick calculation for this control class at desired x, y coordinates inside that control
		/// If the main container is ModalContainer, the this.Container (this is commonly a ContentContainer)
		/// will be given events before sending the click event to the child control
		/// </summary>
		public virtual void OnClick(int x, int y)
		{
			// Click filtering runs in this order. First, ignore every click while the top-level
			// form is an IModalContainer with ScreenAllLocked. Next, while ScreenLocked and the
			// modal control is not an IMessageBox, report UserActionInLock and ignore the click.
			// Last, when a modal control exists and the click falls outside it, ignore the click
			// for a message box; otherwise cancel modal controls until none is left or one
			// contains the point, swallowing the click either way.
			Control revisionControl = TopLevelControl as Control;

			if (revisionControl is IModalContainer)
			{
				IModalContainer modalParent = revisionControl as IModalContainer;

				if (modalParent.ScreenAllLocked)
				{
					return;
				}
			}
			if (revisionControl is IModalContainer 
				&& (revisionControl as IModalContainer).ScreenLocked
				&& !((revisionControl as IModalContainer).ModalControl is IMessageBox))
			{
				(revisionControl as IModalContainer).UserActionInLock();
				return;
			}
			if (revisionControl is IModalContainer && (revisionControl as IModalContainer).ModalControl != null)
			{
				// The point is made global by adding this control's GlobalLocation, which is the
				// same space ModalControlContains uses for the modal control.
				if (!ModalControlContains(this.GlobalLocation.X + x, this.GlobalLocation.Y + y))
				{
					if ((revisionControl as IModalContainer).ModalControl is IMessageBox)
					{
						return;
					}
					// The loop ends only when ModalControl becomes null or the current modal
					// control contains the point, so it relies on Cancel changing ModalControl.
					while ((revisionControl as IModalContainer).ModalControl != null)
					{
						if (ModalControlContains(this.GlobalLocation.X + x, this.GlobalLocation.Y + y))
						{
							return;
						}
						(revisionControl as IModalContainer).ModalControl.Cancel();
					}
					return;
				}
			}
			if (clickEvent != null)
			{
				// The trace name drops everything up to and including the first "Cpp" in ToString.
				// For "Ns.CppLabel", IndexOf gives 3, nameStart becomes 6, and a click at (5,7)
				// traces "----- Label(5,7)". A name without "Cpp" is printed whole.
				string controlName = this.ToString();
				int nameStart = controlName.IndexOf("Cpp");
				if (nameStart < 0)
				{
					nameStart = 0;
				}
				else
				{
					nameStart += 3;
				}
				DebugPrint.Trace("----- " + controlName.Remove(0, nameStart) + "(" + x + "," + y + ")");
				// Handlers get a left single-click MouseEventArgs in this control's coordinates,
				// passed as plain EventArgs, so they must cast it to read X and Y.
				MouseEventArgs e = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0);
				clickEvent(this, e);
			}
		}

		/// <summary>
		/// Tests a global point against the modal control's global rectangle. Rectangle.Contains
		/// excludes the right and bottom edges, so a modal control at (100,50) sized 200 by 100
		/// accepts X from 100 to 299 and Y from 50 to 149. Returns false when there is no modal
		/// control. The cast requires the modal control to be a CppControl, and callers check that
		/// the top-level form is an IModalContainer first.
		/// </summary>
		private bool ModalControlContains(int x, int y)
		{
			IModalContainer modalParent = this.TopLevelControl as IModalContainer;
			CppControl controlClicked = (CppControl)modalParent.ModalControl;
			if (controlClicked != null)
			{
				Point locationOfControl = controlClicked.GlobalLocation;
				Rectangle r = new Rectangle(locationOfControl.X, controlClicked.GlobalLocation.Y,
					controlClicked.Width, controlClicked.Height);
				return r.Contains(x, y);
			}
			return false;
		}

		public event EventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				clickEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				clickEvent -= value;
			}
		}

		/// <summary>
		/// Handler exceptions are caught and discarded, so a failing Closed subscriber cannot stop
		/// the caller; once one subscriber throws, later subscribers in the same invocation list
		/// are skipped.
		/// </summary>
		internal protected virtual void OnClosed()
		{
			if (closedEvent != null)
			{
				try
				{
					closedEvent(this, EventArgs.Empty);
				}
				catch (Exception)
				{}
			}
		}

		public event EventHandler Closed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				closedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				closedEvent -= value;
			}
		}
		protected internal virtual void OnMouseDown(int x, int y)
		{
			// Applies OnClick's ScreenLocked rule and its outside-the-modal-control rule, but
			// never checks ScreenAllLocked and never cancels modal controls; a press outside the
			// modal control is just dropped.
			Control revisionControl = this.TopLevelControl as Control;
			if (revisionControl is IModalContainer 
				&& (revisionControl as IModalContainer).ScreenLocked
				&& !((revisionControl as IModalContainer).ModalControl is IMessageBox))
			{
				(revisionControl as IModalContainer).UserActionInLock();
				return;
			}
			Boolean isModalAndNotInModalControl = revisionControl is IModalContainer 
				&& (revisionControl as IModalContainer).ModalControl != null 
				&& !ModalControlContains(this.GlobalLocation.X + x, this.GlobalLocation.Y + y);

			if (!isModalAndNotInModalControl)
			{
				if (mouseDownEvent != null)
				{
					MouseEventArgs e = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x , y, 0);
					mouseDownEvent(this, e);
				}
			}
		}

		public event EventHandler MouseDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mouseDownEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mouseDownEvent -= value;
			}
		}

		protected internal virtual void OnMouseMove(int x, int y)
		{
			// Raised with no modal or lock checks, unlike clicks and presses.
			if (mouseMoveEvent != null)
			{
				MouseEventArgs e = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x , y, 0);
				mouseMoveEvent(this, e);
			}
       
		}

		public event EventHandler MouseMove
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mouseMoveEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mouseMoveEvent -= value;
			}
		}
		/// <summary>
		/// Worker thread body for BeginInvoke. It copies asyncResult before signalling, because
		/// BeginInvoke's lock only guards the slot until that signal. Completed is set after Invoke
		/// returns, which signals any wait handle EndInvoke is waiting on.
		/// </summary>
		void BeginInvokeThread()
		{
			CppControl.AsyncResult ar = this.asyncResult;
			this.waitBeginInvokeStarted.Set();
			EventHandler methodToInvoke = ar.Method;

			this.Invoke(methodToInvoke);

			ar.Completed = true;
		}

		/// <summary>
		/// Must run after cppControl holds a native handle, since that handle is passed to
		/// CppSetCallbackWindow. The control is added to CppMessageWindow before the native
		/// registration, so it is already listed when a failure throws.
		/// </summary>
		protected virtual void InitializeInput()
		{
			CppMessageWindow.AddCppControl(this);
			if (CppExternal.CppSetCallbackWindow(cppControl, CppMessageWindow.MessageWindow.Hwnd) == 0)
			{
				throw new InvalidOperationException("Could not register the window handle for the callback window with the C++ control");
			}
		}

		/// <summary>
		/// Non-null args are refused even when the array is empty. The method is cast to
		/// EventHandler, so any other delegate type fails with InvalidCastException. The thread is
		/// created before taking the lock; inside the lock the start event is made on first use,
		/// the worker is started, and the call waits until the worker has read asyncResult.
		/// </summary>
		public virtual IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			if (method == null)
			{
				throw new ArgumentNullException("method", "Delegate for 'BeginInvoke' cannot be 'null'");
			}

			if (args != null)
			{
				throw new ArgumentException("Cannot accept arguments to 'BeginInvoke' for Windows CE", "args");
			}

			Thread t = new Thread(new ThreadStart(this.BeginInvokeThread));
			t.Name = "CppInvoke";

			lock (this)
			{
				if (this.waitBeginInvokeStarted == null)
				{
					this.waitBeginInvokeStarted = new AutoResetEvent(false);
				}
				this.asyncResult = new CppControl.AsyncResult((EventHandler)method);
				t.Start();
				this.waitBeginInvokeStarted.WaitOne();
				return this.asyncResult;
			}
		}

		/// <summary>
		/// Waits on the result's handle and always returns null. AsyncResult creates that handle
		/// already signalled when the work is done. Any IAsyncResult is accepted, not only one from
		/// BeginInvoke.
		/// </summary>
		public virtual object EndInvoke(IAsyncResult result)
		{
			if (result == null)
			{
				throw new ArgumentNullException("result", "IAsyncResult argument must be specified");
			}
			result.AsyncWaitHandle.WaitOne();
			return null;
		}

		public virtual object Invoke(Delegate method, object[] args)
		{
			if (args != null)
			{
				throw new ArgumentException("Windows CE does not accept arguments to 'Invoke'");
			}
			return this.Invoke(method);
		}

		/// <summary>
		/// Does not run the delegate itself: it stores the delegate in the message window's
		/// InvokeDelegate, sends that window message 1025, and returns null. MessageWindow is
		/// static, so every control writes to the same delegate slot.
		/// </summary>
		public virtual object Invoke(Delegate method)
		{
			CppMessageWindow cppMessageWindow = CppMessageWindow.MessageWindow;
			cppMessageWindow.InvokeDelegate = method;
			Messages.SendMessage(cppMessageWindow.Hwnd, 1025, 0, 0);
			return null;
		}

		/// <summary>
		/// Sends message 1025 to the shared message window without setting its InvokeDelegate
		/// first.
		/// </summary>
		private void InvokeDelegate()
		{
			CppMessageWindow cppMessageWindow = CppMessageWindow.MessageWindow;
			Messages.SendMessage(cppMessageWindow.Hwnd, 1025, 0, 0);
		}

		/// <summary>
		/// Queried from the native side on every read; the value is not cached.
		/// </summary>
		public virtual IntPtr Handle
		{
			get
			{
				IntPtr hWnd;
				int result;

				result = CppExternal.CppGethWnd(cppControl, out hWnd);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve the window handle for the C++ control");
				}
				return hWnd;			
			}

		}
		public virtual bool InvokeRequired
		{
			get
			{
				return false;
			}

		}


		// Called by the garbage collector:
		~CppControl()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Finalization is suppressed before cleanup, so if Dispose(true) throws, the finalizer
		/// will not retry it.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			this.Dispose(true);
		}

		// Common cleanup code and flag to prevent repeat cleanup:
		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path passes false and only sets the flag; native and child cleanup
			// happen only through Dispose().
			if (disposed) return;
			if (disposing)
			{
				if (this.Controls != null)
				{
					int i = this.Controls.Count;
					for (int j = 0; j < i; j++)
					{
						Control c = Controls[j];
						c.Dispose();
						c = null;
					}
					Controls.Clear();
				}

				// Children are disposed before this control's native control is destroyed, and
				// each slot is nulled before the list is cleared.
				if (this.CppControls != null)
				{
					int numItems = CppControls.Count;
					for (int i = 0; i < numItems; i++)
					{
						((CppControl)CppControls[i]).Dispose();
						CppControls[i] = null;
					}
					CppControls.Clear();					
				}

				if (cppControl != IntPtr.Zero)
				{
					// If destroying fails, the exception leaves the handle, the message-window
					// registration and the disposed flag unchanged, so Dispose can be called
					// again.
					if (CppExternal.CppDestroyControl(cppControl) == 0)
					{
						throw new InvalidOperationException("Could not destroy the C++ control");
					}
					CppMessageWindow.RemoveCppControl(this);
					cppControl = IntPtr.Zero;					
				}

				// Setting Parent to null only clears the field; no native reparenting happens.
				Parent = null;
				cppParentForm = null;
				// Dispose of the object's resources.
			}
			disposed = true;
		}

		public virtual System.Drawing.Color BackColor
		{
			get
			{
				return backRGB;
			}
			set
			{
				// Color.Equals also compares the colour's name state, so Color.Red and
				// FromArgb(255, 0, 0) count as different and the second still reaches the native
				// side.
				if (backRGB.Equals(value))
					return;
				backRGB = value;
				// Alpha is masked off: the default FromArgb(200, 175, 200) gives ToArgb 0xFFC8AFC8
				// and sends 0x00C8AFC8. The field is updated before the native call.
				if (CppExternal.CppSetBackColor(cppControl, (backRGB.ToArgb() & 0x00FFFFFF)) == 0)
				{
					throw new InvalidOperationException("Could not set the background colour of a C++ control");
				}
			}
		}

		/// <summary>
		/// Each read asks the native side for Location and adds the cached height.
		/// </summary>
		public int Bottom
		{
			get
			{
				return (this.Location.Y + this.Size.Height);
			}
		}

		public System.Drawing.Rectangle Bounds
		{
			get
			{
				Point p = this.Location;
				Size s = this.Size;
				return new Rectangle (p.X, p.Y, s.Width, s.Height);
			}
			// Updates the cached width and height before the native call and, unlike Size, raises
			// no Resize event.
			set
			{
				height = value.Height;
				width = value.Width;
				if (CppExternal.CppSetBounds(cppControl, value.X, value.Y, value.Width, value.Height) == 0)
				{
					throw new InvalidOperationException("Could not set the bounds for a C++ control");
				}
			}
		}
		
		public bool Capture 
		{
			get
			{
				Int32 l_capture;

				int result = CppExternal.CppGetCapture(cppControl, out l_capture);

				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve the mouse capture from a C++ control");
				}
				return (l_capture == 0 ? false : true);
			}
			set
			{
				if (CppExternal.CppSetCapture(cppControl, value == true ? 1 : 0) == 0)
				{
					throw new InvalidOperationException("Could not capture the mouse/release the capture of a C++ control");
				}
			}
		}
				
		public System.Drawing.Rectangle ClientRectangle 
		{
			get
			{
				Int32 hLeft;
				Int32 hTop;
				Int32 hWidth;
				Int32 hHeight;
				Int32 result;

				result = CppExternal.CppGetClientRectangle(cppControl, out hLeft, out hTop, out hWidth, out hHeight);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve the client rectangle from a C++ control");
				}
				return new Rectangle(hLeft, hTop, hWidth, hHeight);			
			}
		}
		
		public System.Drawing.Size ClientSize 
		{
			get
			{
				Int32 hWidth;
				Int32 hHeight;
				Int32 result;

  result = CppExternal.CppGetClientSize(cppControl, out hWidth, out hHeight);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve the client size from a C++ control");
				}
				return new Size(hWidth, hHeight);			
			}
		}
		
		public virtual string ImageName
		{
			get
			{
				return null;			
			}
			set
			{
			}
		}

		public virtual string ImageScheme
		{
			get
			{
				return null;
			}
			set
			{ }
		}

		public virtual string ImageVariant
		{
			get
			{
				return null;
			}
			set
			{ }
		}

		public virtual object ElementClass
		{
			get
			{
				return elementClass;
			}
			set
			{
				elementClass = value;
			}
		}

		public bool Enabled 
		{
			get
			{
				Int32 isEnabled;

				int result = CppExternal.CppGetEnabled(cppControl, out isEnabled);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve if a C++ control is enabled or not");
				}
				return (isEnabled == 0 ? false : true);
			}
			// After the native change, the fore colour follows the state: NormalForeColor when
			// enabled and DisabledForeColor when disabled. ForeColor skips its native call when
			// the colour is unchanged.
			set
			{
				if (CppExternal.CppSetEnabled(cppControl, value == true ? 1 : 0) == 0)
				{
					throw new InvalidOperationException("Could not enable/disable a C++ control");
				}
				if (value)
				{
					this.ForeColor = NormalForeColor;
				}
				else
				{
					this.ForeColor = DisabledForeColor; 
				}

			}

		}

		public bool Focused
		{
			get
			{
				Int32 isFocused;

				int result = CppExternal.CppGetFocused(cppControl, out isFocused);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve if a C++ control has input focus or not");
				}
				return (isFocused == 0 ? false : true);
			}
		}

		/// <summary>
		/// Rebuilt from the stored fields on every read, so each read returns a new Font object.
		/// </summary>
		public virtual System.Drawing.Font Font
		{
			get
			{
				FontStyle style;
				style = (ceBold == 0 ? FontStyle.Regular : FontStyle.Bold)
					| (ceItalic == 0 ? FontStyle.Regular : FontStyle.Italic)
					| (ceUnderline == 0 ? FontStyle.Regular : FontStyle.Underline);
				return new Font(ceFaceName, cePointSize, style);
			}
			set
			{
				// Reduces the style to three 0/1 flags, so other style bits such as Strikeout are
				// dropped. The setter returns early when size, name and all three flags match.
				int cBold = ((value.Style & FontStyle.Bold) == 0 ? 0 : 1);
				int cItalic = ((value.Style & FontStyle.Italic) == 0 ? 0 : 1);
				int cUnderline = ((value.Style & FontStyle.Underline) == 0 ? 0 : 1);
				if (cePointSize == value.Size && ceFaceName == value.Name && ceBold == cBold
					&& ceItalic == cItalic && ceUnderline == cUnderline)
						return;
				ceFaceName = value.Name;
				cePointSize = value.Size;
				ceBold = cBold;
				ceItalic = cItalic;
				ceUnderline = cUnderline;

				// The point size is passed by reference, so the stored size is whatever the call
				// leaves in it.
				if (CppExternal.CppSetFont(cppControl, ceFaceName, ref cePointSize, ceBold, ceItalic, ceUnderline) == 0)
				{
					throw new InvalidOperationException("Could not set the font for a C++ control");
				}
			}
		}
		
		public virtual System.Drawing.Color ForeColor
		{
			get
			{
				return foreRGB;
			}
			set
			{
				if (foreRGB.Equals(value))
					return;
				foreRGB = value;

				if (CppExternal.CppSetForeColor(cppControl, (foreRGB.ToArgb() & 0x00FFFFFF)) == 0)
				{
					throw new InvalidOperationException("Could not set the foreground colour of a C++ control");
				}
				
			}
		}

		/// <summary>
		/// Parameters come in height-then-width order, the reverse of Size: HeightWidth(20, 100)
		/// sets a size 100 wide and 20 high.
		/// </summary>
		public virtual void HeightWidth(int Height, int Widht)
		{
			this.Size = new Size(Widht, Height);
		}

		/// <summary>
		/// Goes through Size, so a set keeps the cached width and also raises Resize.
		/// </summary>
		public virtual int Height
		{
			get
			{
				return this.Size.Height;
			}
			set
			{
				this.Size = new Size(this.Size.Width, value);
			}
		}

		public int Left
		{
			get
			{
				return this.Location.X;
			}
			set
			{
				this.Location = new Point(value, this.Location.Y);
			}
		}


		/// <summary>
		/// Location is not cached; every read and every write is a native call.
		/// </summary>
		public System.Drawing.Point Location
		{
			get
			{
				Int32 hLeft;
				Int32 hTop;
				Int32 result;

				result = CppExternal.CppGetLocation(cppControl, out hLeft, out hTop);
				if (result == 0)
				{
					throw new InvalidOperationException("Could not retrieve the location from a C++ control");
				}
				return new Point(hLeft, hTop);			
			}
			set
			{
				if (CppExternal.CppSetLocation(cppControl, value.X, value.Y) == 0)
				{
					throw new InvalidOperationException("Could not set the location for a C++ control");
				}
			}
		}

		public CppControl Parent
		{
			get
			{
				return cppParentControl;
			}
			// A null value only clears the field and leaves the native parent as it was. Otherwise
			// the native parent is switched to value.Handle first, and the field changes only if
			// that succeeds.
			set
			{
				if (value == null)
				{
					cppParentControl = null;
					return;
				}

				if (CppExternal.CppSetParent(cppControl, value.Handle) == 0)
				{
					throw new InvalidOperationException("Could not set parent for a C++ control");
				}
				cppParentControl = value;
			}
		}

		public Form ParentForm
		{
			get
			{
				return cppParentForm;
			}
		}

		public int Right
		{
			get
			{
				return (this.Location.X + this.Size.Width);
			}
		}

		/// <summary>
		/// The first read fills the cache from the native side. Later reads, including reads after
		/// Bounds or Size sets, come from the cache, so a size changed natively afterwards is not
		/// seen here.
		/// </summary>
		public System.Drawing.Size Size
		{
			get
			{
				if (height == -1 || width == -1)
				{
					int result = CppExternal.CppGetSize(cppControl, out width, out height);
					if (result == 0)
					{
						throw new InvalidOperationException("Could not retrieve the size from a C++ control");
					}
				}
				return new Size(width, height);
			}
			set
			{
				// The native call is skipped when the size matches the cache, but the cache is
				// still written and Resize is raised on every set, changed or not.
				if (width != value.Width || height != value.Height)
				{

					if (CppExternal.CppSetSize(cppControl, value.Width, value.Height) == 0)
					{
						throw new InvalidOperationException("Could not set the size of a C++ control");
					}
				}
				width = value.Width;
				height = value.Height;
				if (resizeEvent != null)
				{
					resizeEvent(this, EventArgs.Empty);				
				}
			}
		}

		public event EventHandler Resize
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				resizeEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				resizeEvent -= value;
			}
		}

		/// <summary>
		/// Positions of the colours in the array given to SetGraphColors.
		/// </summary>
		public enum ColorIndex
		{
			Grid,
			Cursor,
			SegmentText,
			Running,
			Paused,
			Stored
		}

		public virtual void SetGraphColors(Color[] colors)
		{}
		
		public virtual int ActiveElementWidth
		{
			get
			{
				return this.activeElementWidth;
			}
			set
			{
				this.activeElementWidth = value;
			}
		}

		public virtual System.Drawing.Color ActiveElementColor
		{
			get
			{
				return this.activeElementColor;
			}
			set
			{
				this.activeElementColor = value;
			}
		}
		
		public virtual string ImageID
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// The setter reads Enabled from the native side and applies the colour only while the
		/// control is disabled.
		/// </summary>
		public virtual System.Drawing.Color DisabledForeColor
		{
			get
			{
				return this.disabledForeColor;
			}
			set
			{
				this.disabledForeColor = value;
				if (Enabled == false)
				{
					this.ForeColor = value;
				}
			}
		}

		/// <summary>
		/// The setter reads Enabled from the native side and applies the colour only while the
		/// control is enabled.
		/// </summary>
		public virtual System.Drawing.Color NormalForeColor
		{
			get
			{
				return this.normalForeColor;
			}
			set
			{
				this.normalForeColor = value;
				if (Enabled == true)
				{
					this.ForeColor = value;
				}
			}
		}

		/// <summary>
		/// Walks up the Parent chain until it reaches a control with a ParentForm, then returns
		/// that form. A control built directly on a form returns that form at once.
		/// </summary>
		public System.Windows.Forms.Control TopLevelControl
		{
			get
			{
				CppControl ctrlObj;
				ctrlObj = Parent;
				Form parentForm = ParentForm;

				while (parentForm == null)
				{
					parentForm = ctrlObj.ParentForm;
					ctrlObj = ctrlObj.Parent;
				}
				return parentForm;
			}
		}

		public virtual bool Visible {
			get {
				Int32 isVisible;

				int result = CppExternal.CppGetVisible(cppControl, out isVisible);
				if (result == 0) {
					throw new InvalidOperationException("Could not retrieve if a C++ control is visible or not");
				}
				return (isVisible == 0 ? false : true);
			}
			set {
				if (CppExternal.CppSetVisible(cppControl, value == true ? 1 : 0) == 0) {
					throw new InvalidOperationException("Could not show/hide a C++ control");
				}
			}
		}
		/// <summary>
		/// The getter returns the stored string, not the native text, and the field is set before
		/// the native call.
		/// </summary>
		public virtual string Text 
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
				if (CppExternal.CppSetText(cppControl, value) == 0)
				{
					throw new InvalidOperationException("Could not set the text in a C++ control");
				}
			}
		}

		/// <summary>
		/// Write-only: the value goes straight to the native control and is not stored. RightMargin
		/// works the same way.
		/// </summary>
		public int LeftMargin
		{
			set
			{
				if (CppExternal.CppSetLeftMargin(cppControl, value) == 0)
				{
					throw new InvalidOperationException("Could not set left margin of C++ label control");
				}
			}
		}
		
		public int RightMargin
		{
			set
			{
				if (CppExternal.CppSetRightMargin(cppControl, value) == 0)
				{
					throw new InvalidOperationException("Could not set right margin of C++ label control");
				}
			}
		}
		/// <summary>
		/// Fixed defaults whose setters ignore the value, like the other Tolerance and Image
		/// properties.
		/// </summary>
		public virtual Color ToleranceParamValueBackColor
		{
			get
			{
				return Color.White;
			}
			set
			{
			}
		}
		public virtual Color ToleranceParamValueForeColor
		{
			get
			{
				return Color.Black;
			}
			set
			{
			}
		}
		public virtual bool ToleranceParamValueVisible
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public void BringToFront()
		{
			if (CppExternal.CppBringToFront(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not bring a C++ control to the top of the Z-order");
			}
		}

		/// <summary>
		/// Either returns true or throws; it never returns false.
		/// </summary>
		public bool Focus()
		{
			if (CppExternal.CppSetFocus(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not set focus to a C++ control");
			}
			return true;
		}

		public void Invalidate()
		{
			if (CppExternal.CppInvalidate(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not invalidate a C++ control");
			}
		}
		
		/// <summary>
		/// Converts to a RECT whose right and bottom are Left + Width and Top + Height, the
		/// Rectangle's exclusive edges.
		/// </summary>
		public void Invalidate(Rectangle value)
		{
			RECT r;

			r = new RECT();
			r.left = value.Left;
			r.top = value.Top;
			r.right = value.Right;
			r.bottom = value.Bottom;
			if (CppExternal.CppInvalidateRectangle(cppControl, ref r) == 0)
			{
				throw new InvalidOperationException("Could not invalidate a C++ control");
			}
		}

		public Point PointToClient(Point p)
		{
			Point retPoint = Point.Empty;
			if (CppExternal.CppPointToClient(cppControl, ref p, ref retPoint) == 0)
			{
				throw new InvalidOperationException("Could not translate a point in screen coordinates to client coordinates for a C++ control");
			}
			return retPoint;
		}

		public Point PointToScreen(Point p)
		{
			Point retPoint = Point.Empty;
			if (CppExternal.CppPointToScreen(cppControl, ref p, ref retPoint) == 0)
			{
				throw new InvalidOperationException("Could not translate a point in client coordinates to screen coordinates for a C++ control");
			}
			return retPoint;
		}

		/// <summary>
		/// The input RECT uses Rectangle's exclusive right and bottom. The result's width and
		/// height are taken as right minus left plus one from the returned RECT, so a returned left
		/// of 10 and right of 29 gives width 20. RectangleToScreen works the same way.
		/// </summary>
		public Rectangle RectangleToClient(Rectangle r)
		{
			RECT inRect, outRect;

			inRect = new RECT();
			inRect.left = r.Left;
			inRect.top = r.Top;
			inRect.right = r.Right;
			inRect.bottom = r.Bottom;
			outRect = new RECT();
			if (CppExternal.CppRectangleToClient(cppControl, ref inRect, ref outRect) == 0)
			{
				throw new InvalidOperationException("Could not translate a rectangle in screen coordinates to client coordinates for a C++ control");
			}
			return new Rectangle(outRect.left, outRect.top, outRect.right-outRect.left+1, outRect.bottom-outRect.top+1);
		}
		
		public Rectangle RectangleToScreen(Rectangle r)
		{
			RECT inRect, outRect;

			inRect = new RECT();
			inRect.left = r.Left;
			inRect.top = r.Top;
			inRect.right = r.Right;
			inRect.bottom = r.Bottom;
			outRect = new RECT();
			if (CppExternal.CppRectangleToScreen(cppControl, ref inRect, ref outRect) == 0)
			{
				throw new InvalidOperationException("Could not translate a rectangle in client coordinates to screen coordinates for a C++ control");
			}
			return new Rectangle(outRect.left, outRect.top, outRect.right-outRect.left+1, outRect.bottom-outRect.top+1);
		}

		public void Refresh()
		{
			if (CppExternal.CppRefresh(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not refresh C++ control");
			}
		}

		public void SendToBack()
		{
			if (CppExternal.CppSendToBack(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not send C++ control to the bottom of the Z-order");
			}
		}

		public void Show()
		{
			this.Visible = true;
		}

		public void Update()
		{
			if (CppExternal.CppUpdate(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not update C++ control");
			}
		}
		public IntPtr CppControlId
		{
			get
			{
				return cppControl;
			}
		}
		/// <summary>
		/// Returns a new empty table on each read, so anything added to it is lost.
		/// </summary>
		public virtual Hashtable InternalControls
		{
			get
			{
				 return new Hashtable();
			}
		}
		/// <summary>
		/// Performs a click at the fixed point (1, 1).
		/// </summary>
		public virtual void PerformClick()
		{
			Point p=new Point(1, 1);
			if (CppExternal.CppPerformClick(cppControl, ref p) == 0)
			{
				throw new InvalidOperationException("Could not perform a click operation on a C++ control at (1,1)");
			}
		}
		/// <summary>
		/// Unlike the overload below, this one does not throw on failure. The message goes to
		/// Trace, and the method returns retWidth, which is 0 if the native call itself threw and
		/// otherwise whatever the call left there.
		/// </summary>
		public virtual int GetTextWidth()
		{
			int retWidth = 0;
			try
			{
				if (CppExternal.CppGetTextWidth(cppControl, out retWidth)==0)
				{
					throw new InvalidOperationException("Could not retrieve the width of a C++ controls text");
				} 
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
			return retWidth;
		}
		public virtual int GetTextWidth(string newText)
		{
			int outWidth;
			if (CppExternal.CppGetNewTextWidth(cppControl, newText, out outWidth)==0)
			{
				throw new InvalidOperationException("Could not retrieve the width of a new text for a given control");
			}
			return outWidth;
		}
		/// <summary>
		/// Joins the texts with "¤" after every entry, the last one included, and ends the string
		/// with '\0', so ["ab", "c"] becomes "ab¤c¤\0". The same delimiter is passed alongside the
		/// string. A null array throws NullReferenceException, and a null entry adds only its
		/// delimiter.
		/// </summary>
		public virtual int GetMaxTextWidth(string[] texts)
		{
			int texts_len=texts.Length;
			int outWidth;
			string delimiter="¤";
			// Eleven characters per text is only the starting capacity; the builder grows as
			// needed.
			System.Text.StringBuilder textBuilder=new System.Text.StringBuilder(texts_len*11);
			for(int i=0; i<texts_len; i++)
			{
				textBuilder.Append(texts[i]);
				textBuilder.Append(delimiter);
			}
			textBuilder.Append('\0');
			string newText=textBuilder.ToString();

			if (CppExternal.CppGetMaxTextWidth(cppControl, newText, delimiter, out outWidth)==0)
			{
				throw new InvalidOperationException("could not retrieve the max width of a c++ controls text");
			}
			return outWidth;
		}
		/// <summary>
		/// Returns the line count that the native side computes for the text wrapped to the given
		/// width.
		/// </summary>
		public virtual int FormatMultipleLines(string text, int width)
		{
			int lines;
			if (CppExternal.CppFormatMultipleLines(cppControl,text,width,out lines)==0)
			{
				throw new InvalidOperationException("Could not calculate the number of lines in a text for a given control");
			}
			return lines; 
		}
		public event EventHandler Loaded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				loadedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				loadedEvent -= value;
			}
		}
		/// <summary>
		/// Raised with null EventArgs, as GotActive and LostActive are.
		/// </summary>
		internal void OnLoaded()
		{
			if (loadedEvent!=null)
				loadedEvent(this, null);
		}
		public bool IsActive
		{
			get
			{
				return isActive;
			}
			// Events fire only on a real change, and the field is updated before the event, so
			// handlers read the new value.
			set
			{
				if (isActive != value)
				{
					if (value==true)
					{
						isActive = value;
						OnActive();
					}
					else
					{
						isActive = value;
						OnInActive();
					}
				}
			}
		}
		/// <summary>
		/// Plain storage with no native effect, like PreferedActive, Row and Column.
		/// </summary>
		public virtual bool ActivePossible
		{
			get
			{
				return this.activePossible;
			}
			set
			{
				this.activePossible = value;
			}
		}
		public bool PreferedActive
		{
			get
			{
				return this.preferedActive;
			}
			set
			{
				this.preferedActive = value;
			}
		}
		public event EventHandler GotActive
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				gotActiveEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				gotActiveEvent -= value;
			}
		}
		protected void OnActive()
		{
			if (gotActiveEvent!=null)
				gotActiveEvent(this, null);
		}
		public event EventHandler LostActive
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				lostActiveEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				lostActiveEvent -= value;
			}
		}
		protected void OnInActive()
		{
			if (lostActiveEvent!=null)
				lostActiveEvent(this, null);
		}

		private KeyEventHandler keyDownEvent;
		public event KeyEventHandler KeyDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				keyDownEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				keyDownEvent -= value;
			}
		}
		/// <summary>
		/// Public, so any caller can raise KeyDown; the event args are passed through unchanged,
		/// and OnKeyUp works the same way.
		/// </summary>
		public void OnKeyDown(KeyEventArgs e)
		{
			if (keyDownEvent!=null)
				keyDownEvent(this, e);
		}
		private KeyEventHandler keyUpEvent;
		public event KeyEventHandler KeyUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				keyUpEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				keyUpEvent -= value;
			}
		}
		public void OnKeyUp(KeyEventArgs e)
		{
			if (keyUpEvent!=null)
				keyUpEvent(this, e);
		}

		/// <summary>
		/// Always null: this wrapper has no Windows Forms child collection.
		/// </summary>
		public Control.ControlCollection Controls
		{
			get
			{
				return null;
			}
		}
		public ArrayList CppControls
		{
			get
			{
				return cppControls;
			}
		}
		public virtual int Width
		{
			get
			{
				return this.Size.Width;
			}
			set
			{
				this.Size = new Size(value, this.Size.Height);
			}
		}

		public virtual int Column
		{
			get{return column;}
			set{column=value;}
		}
		public virtual int Row
		{
			get{return row;}
			set{row=value;}
		}

		/// <summary>
		/// Adds the Location of each ancestor except the outermost one, so the result is relative
		/// to the root CppControl. A control at (10,5) under a parent at (20,30), whose own parent
		/// is the root, gives (30,35).
		/// </summary>
		public System.Drawing.Point GlobalLocation
		{
			get
			{
				Point p=Location;
				for (CppControl parentTemp=Parent; (parentTemp!=null && parentTemp.Parent!=null); parentTemp=parentTemp.Parent)
				{
					p.X+=parentTemp.Location.X;
					p.Y+=parentTemp.Location.Y;
				}
				return p;
			}
		}
		/// <summary>
		/// Returns the same handle as CppControlId.
		/// </summary>
		public IntPtr Control
		{
			get
			{
				return cppControl;
			}
		}
		/// <summary>
		/// Handle taken in the constructors: the form's handle, the parent control's handle, or
		/// zero for the top-level constructor. It is not updated when Parent changes.
		/// </summary>
		public IntPtr NonCppFormParent
		{
			get
			{
				return (IntPtr)(hWndParent);
			}
		}

		private delegate void DelegateInitialize();

		/// <summary>
		/// IAsyncResult for BeginInvoke. The worker sets Completed, and the wait handle is created
		/// lazily, both under lock(this). Setting Completed therefore either signals an existing
		/// event or leaves the flag for a later AsyncWaitHandle read.
		/// </summary>
		private class AsyncResult : IAsyncResult
		{
			private EventHandler method;
			private bool completed;
			private ManualResetEvent completedEvent;

			public bool Completed
			{
				get
				{
					return this.completed;
				}
				set
				{
					lock (this)
					{
						this.completed = value;

						if (this.completedEvent != null)
						{
							this.completedEvent.Set();
						}
					}
				}
			}

			public EventHandler Method
			{
				get
				{
					return method;
				}
			}

			public AsyncResult(EventHandler method)
			{
				this.method = method;
			}

			public virtual object AsyncState
			{
				get
				{
					return null;
				}
			}

			/// <summary>
			/// Always false, because BeginInvoke always runs the work on another thread; AsyncState
			/// is always null.
			/// </summary>
			public virtual bool CompletedSynchronously
			{
				get
				{
					return false;
				}
			}

			public virtual WaitHandle AsyncWaitHandle
			{
				get
				{
					if (this.completedEvent == null)
					{
						lock (this)
						{
							if (this.completedEvent == null)
							{
								// Created in the signalled state if the work has already finished,
								// so a late EndInvoke does not wait forever. It stays signalled, so
								// every wait after completion returns.
								this.completedEvent = new ManualResetEvent(this.completed);
							}
						}
					}
					return this.completedEvent;
				}
			}

			public virtual bool IsCompleted
			{
				get
				{
					return this.completed;
				}
			}
		}
	}
}
