/*
 * Wraps a native "BasicEnvCppPanel" control whose border depends on its active state. The Border,
 * BorderWidth and BorderColor setters store their value and send the full border only while the
 * panel is inactive. GotActive draws BorderAll with ActiveElementWidth and ActiveElementColor, and
 * LostActive restores the stored values. Both constructors create the native control and call
 * InitializeInput before subscribing the active-state handlers.
 */
namespace PRIROLOR.BasicEnv.Presentation {
	using System;
	using System.Windows.Forms;
	using System.Drawing;
    
	public class CppPanel : CppControl { 
		public CppPanel(Form parent) : base(parent) {
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppPanel", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ panel control");
			InitializeInput();
			GotActive += new EventHandler(this.CppPanel_GotActive);
			LostActive += new EventHandler(this.CppPanel_LostActive);
		}
		
		public CppPanel(CppControl parent) : base(parent) {
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppPanel", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ panel control");
			InitializeInput();
			GotActive += new EventHandler(this.CppPanel_GotActive);
			LostActive += new EventHandler(this.CppPanel_LostActive);
		}
		
		/// <summary>
		/// Holds the enum's zero value until Border is set.
		/// </summary>
		private BorderStyle border;

		/// <summary>
		/// Each setter sends all three stored values, so the order in which they are set does not
		/// matter.
		/// </summary>
		public BorderStyle Border {
			set {
				border = value;
				if (!IsActive)
					if (CppExternal.CppSetBorder(cppControl, (int) border, borderWidth,
				                          borderColor.ToArgb() & 0xffffff, borderColor.ToArgb() & 0xffffff) == 0)
					throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		private int borderWidth = 1;
		public int BorderWidth {
			set {
				borderWidth = value;
				if (!IsActive)
					if (CppExternal.CppSetBorder(cppControl, (int) border, borderWidth,
				                          borderColor.ToArgb() & 0xffffff, borderColor.ToArgb() & 0xffffff) == 0)
					throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		private Color borderColor = Color.Black;

		public Color BorderColor {
			set {
				borderColor = value;
				if (!IsActive)
					if (CppExternal.CppSetBorder(cppControl, (int) border, borderWidth,
				                          borderColor.ToArgb() & 0xffffff, borderColor.ToArgb() & 0xffffff) == 0)
					throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		/// <summary>
		/// Ignores the stored style and always draws the active border on all sides.
		/// </summary>
		public void CppPanel_GotActive(object sender, EventArgs e) {
			if ( CppExternal.CppSetBorder(cppControl, (int) BorderStyle.BorderAll, ActiveElementWidth,
			                              ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0) {
				throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		/// <summary>
		/// Sends the values stored by the setters, including any changes made while the panel was
		/// active.
		/// </summary>
		public void CppPanel_LostActive(object sender, EventArgs e) {
			if ( CppExternal.CppSetBorder(cppControl, (int) border, borderWidth,
			                              borderColor.ToArgb() & 0xffffff, borderColor.ToArgb() & 0xffffff) == 0) {
				throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		/// <summary>
		/// Reapplies the active border, for example after ActiveElementColor or ActiveElementWidth
		/// changes. It does nothing while the panel is inactive, since GotActive will draw the
		/// active border later.
		/// </summary>
		public void ChangeActiveBorderColor() {
			if(IsActive)
				if ( CppExternal.CppSetBorder(cppControl, (int) BorderStyle.BorderAll, ActiveElementWidth,
			                              ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0) {
				throw new InvalidOperationException("Could not set border of C++ panel control");
			}
		}
		
		/// <summary>Checks if the object is disposed.</summary>
		private bool disposed = false;
		
		/// <summary/>
		protected override void Dispose(bool disposing) {
			// The handlers subscribed in the constructors are removed only on an explicit Dispose.
			// The flag makes later calls return without calling base.Dispose again.
			if (!this.disposed) {
				// Multiple threads can get in here, make sure only one does. 
				lock (this) {
					if (disposing) {
						GotActive -= new EventHandler(this.CppPanel_GotActive);
						LostActive -= new EventHandler(this.CppPanel_LostActive);
					}
					
					// Indicate that the instance has been disposed.
					this.disposed = true;   
				
					// Call the base to clean native window
					base.Dispose(disposing);
				}
			}
		}
	}
}
