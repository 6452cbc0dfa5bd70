using System;
using System.Collections;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation {
	/// <summary>
	/// Native win32 window to receive Window messages sent from the native Windows 
	/// messagehooks for cpp controls.
	/// </summary>
	public class CppMessageWindow : MessageWindow {
		// Custom messages are defined from WM_USER(0x0400) to 0x7FFF. The wParam and lParam 
		// values are custom defined too.
		public enum WMs { 
			/// <summary>
			/// Custom range WM_USER + 1 .. WM_USER + 8. WndProc relies on MESSAGE_MIN..MESSAGE_MAX
			/// to filter forwarded control events.
			/// </summary>
			WM_USER = 0x0400,
			MESSAGE_MIN = 0x0400,
			MESSAGE_INVOKE = MESSAGE_MIN + 1,
			MESSAGE_CLICK = MESSAGE_MIN + 2,
			MESSAGE_CLOSE = MESSAGE_MIN + 3,
			MESSAGE_MOUSEDOWN = MESSAGE_MIN + 4,
			MESSAGE_MOUSEMOVE = MESSAGE_MIN + 5,
			MESSAGE_KEYDOWN = MESSAGE_MIN + 6,
			MESSAGE_KEYUP = MESSAGE_MIN + 7,
			MESSAGE_LOADED = MESSAGE_MIN + 8,
			MESSAGE_MAX = MESSAGE_LOADED
		};
 		
		/// <summary>
		/// Single live instance. The constructor replaces it and Dispose clears it.
		/// </summary>
		public static CppMessageWindow	MessageWindow = null;
		/// <summary>
		/// Maps the native control id (as int) to its CppControl. It is static and shared, and is
		/// reset by every construction.
		/// </summary>
		public static Hashtable			cppControls;
		
		/// <summary>
		/// Adds a CppControl to a table of CppControl objects that receive win32 window messages
		/// </summary>
		/// <param name="cppControl">A CppControl object to add</param>
		public static void AddCppControl ( CppControl cppControl ) {
			if ( cppControl == null )
				throw new ArgumentNullException ( "cppControl", "A non-null 'CppControl' must be supplied to CppMessageWindow.AddCppControl" );
			// hash table key is the C++ CPicture* to the C++ VPicture object
			int key = ((IntPtr) cppControl.CppControlId ).ToInt32 ();
			// Duplicates are refused so a control cannot silently replace another under the same
			// native id.
			if ( cppControls.Contains ( key ) )
				throw new ArgumentException ( "The 'CppControl' is added twice to the CppMessageWindow" );
			cppControls [ key ] = cppControl;
		}
		
		/// <summary>
		/// Removes the CppControl object (with key derived from the C++ VPicture pointer) from the 
		/// hash table, thereby resulting in the C++ valloc/malloc objects to be deallocated
		/// Call this before calling the destructor of the C++ VPicture object.
		/// </summary>
		/// <param name="cppControl">A CppControl object to remove</param>
		public static void RemoveCppControl ( CppControl cppControl ) {
			if ( cppControl == null )
				return;
			// hash table key is the C++ CPicture* to the C++ VPicture object
			int key = ((IntPtr) cppControl.CppControlId ).ToInt32 ();
			// Removing an unknown or already removed control is a no-op.
			if ( ! cppControls.Contains ( key ) )
				return;
			cppControls.Remove ( key );
		}
		
		/// <summary>
		/// A place to invoke back a user created Invoke delegate on this MessageWindow. 
		/// This is used on the ncompact 2.x so that it works faster
		/// </summary>
		public Delegate InvokeDelegate {
			get {
				return this.invokeDelegate;
			}
			set {
				// Only EventHandler is accepted, because WndProc calls it with (null,
				// EventArgs.Empty).
				if ( ! ( value is EventHandler ) )
					throw new ArgumentOutOfRangeException ( "InvokeDelegate requires a delegate with 'EventHandler' signature" );
				this.invokeDelegate = (EventHandler) value;
			}
		}
		
		public CppMessageWindow () {
			// Creating a second window discards every registration made with the first.
			cppControls = new Hashtable ();
			CppMessageWindow.MessageWindow = this;
		}
		
		public new void Dispose () {
			cppControls.Clear ();
			CppMessageWindow.MessageWindow = null;
			base.Dispose();
		}
		
		// called on Windows messages being sent to this window
		unsafe protected override void WndProc ( ref Message m ) {
			int msg = m.Msg;
			if ( msg == (int) WMs.MESSAGE_INVOKE ) {
				// Exceptions from the delegate are swallowed so they never propagate out of the
				// message loop.
				if ( this.invokeDelegate != null )
					try { 
						invokeDelegate ( null, EventArgs.Empty ); 
					}
					catch ( Exception ) {}
			}

			// custom messages received from the wndproc for user interaction with the C++ 
			// picture and measurement list objects
			else if ( (int) WMs.MESSAGE_MIN <= msg && msg <= (int) WMs.MESSAGE_MAX ) {
				CppControl cppControl = null;
				// wParam contains a pointer to the structure describing arguments of the native Windows hook
				int cppControlId = 0;
				// The WParam block is laid out as [0] count, [1] control id, [2] key code, [4] X,
				// [5] Y.
				int* parameters = (int *) m.WParam;
				int nrParameters = 0;
				if ( (IntPtr) parameters != IntPtr.Zero ) {
					nrParameters = *parameters;
					// The id is read only when the block holds more than one int. Otherwise the
					// message is not routed.
					if ( nrParameters > 1 )
						cppControlId = *(parameters + 1 );
				}

				if ( cppControlId != 0 )
					cppControl = (CppControl) cppControls [ cppControlId ];
				switch ( msg ) {
					case (int) WMs.MESSAGE_CLICK:
						if ( cppControl != null )
							cppControl.OnClick ( *(parameters+4), *(parameters+5) );
						break;
					case (int) WMs.MESSAGE_CLOSE:
						if ( cppControl != null )
							cppControl.OnClosed();
						break;
					case (int) WMs.MESSAGE_MOUSEDOWN:
						if ( cppControl != null )
							cppControl.OnMouseDown ( *(parameters+4), *(parameters+5) );
						break;
					case (int) WMs.MESSAGE_MOUSEMOVE:
						if ( cppControl != null )
							cppControl.OnMouseMove ( *(parameters+4), *(parameters+5) );
						break;
					case (int) WMs.MESSAGE_KEYDOWN:
						if ( cppControl != null )
							cppControl.OnKeyDown ( new KeyEventArgs ( (Keys)(*(parameters + 2)) ) );
						break;
					case (int) WMs.MESSAGE_KEYUP:
						if ( cppControl != null )
							cppControl.OnKeyUp ( new KeyEventArgs ( (Keys)(*(parameters + 2)) ) );
						break;
					case (int) WMs.MESSAGE_LOADED:
						if ( cppControl != null )
							cppControl.OnLoaded ();
						break;
				}
			}
			// Every message, custom ones included, still reaches the base handler.
			base.WndProc ( ref m );
		}

		// Find a CppControl by its rendering screen windows handle
		static private CppControl FindCppControl ( IntPtr hWnd ) {
			foreach ( DictionaryEntry c in cppControls ) {
				CppControl cppControl = (CppControl) c.Value;
				// Linear scan of all registered controls, matched by window handle.
				if ( cppControl.Handle == hWnd )
					return cppControl;
			}
			return null;
		}
		
		private EventHandler invokeDelegate = null;
	} // cppMessageWindow
} // PRIROLOR.BasicEnv.Presentation
