/*
 * Wraps a native multi-label control created through CppExternal. Each IMultiLabel member forwards
 * to a private helper that calls one CppExternal function on cppControl and throws
 * InvalidOperationException when the call returns 0. Both constructors create the native control
 * before Initialize subscribes the click and active-state handlers, so the handle exists before
 * any handler uses it. The border style, width and color are kept in fields. While the control is
 * active the border is drawn with BorderAll, ActiveElementWidth and ActiveElementColor instead,
 * and LostActive puts the stored border back. Colors cross to native code as the low 24 bits of
 * ToArgb, which drops the alpha byte.
 */
namespace PRIROLOR.BasicEnv.Presentation {
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	public class CppMultiLabel : CppControl, IMultiLabel {
		/// <summary>
		/// Cached copy of the last draw-enable value the native side accepted, because DrawEnable
		/// reads this field rather than asking the native control.
		/// </summary>
		private bool drawEnable = true;
		private int borderWidth = 1;
		/// <summary>
		/// Also overwritten by the ForeColor setter, so the normal border follows the text color.
		/// </summary>
		private Color borderColor = Color.Black;

		public  delegate void MultiLabelClickedEventHandler(int x, int y);
		/// <summary>
		/// Raised from the click handler with the position worked out there, or not raised at all
		/// when nobody is subscribed.
		/// </summary>
		public  event MultiLabelClickedEventHandler MultiLabelClicked;
		private BorderStyle border;
		/// <summary/>
		public CppMultiLabel(Form parent) : base(parent) {
			// hWndParent and cppControl come from the base class; the out parameter is only
			// meaningful when the call returns nonzero.
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppMultiLabel", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ color scale control");

			// Must run after the native control exists, because the handlers it subscribes pass
			// cppControl to CppExternal.
			Initialize();
		}
		/// <summary/>
		public CppMultiLabel(CppControl parent) : base(parent) {
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppMultiLabel", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ color scale control");

			Initialize();
		}
		
		private void Initialize() {
			this.Click += new EventHandler(CppMultiLabel_Click);
			GotActive += new EventHandler(CppMultiLabel_GotActive);
			LostActive += new EventHandler(CppMultiLabel_LostActive);
			InitializeInput();
		}
		
		/// <summary>
		/// Casts e to MouseEventArgs, so an EventArgs of any other type throws
		/// InvalidCastException. A click reported at exactly (1,1) is redirected to the control's
		/// centre. With GlobalLocation (10,20), Width 100 and Height 40, a click at (1,1) reports
		/// (60,40), while a click at (5,7) reports (15,27).
		/// </summary>
		private void CppMultiLabel_Click(object sender, EventArgs e) {
			int X, Y;

			Point p = GlobalLocation;
			X = p.X; Y = GlobalLocation.Y;
			if (((MouseEventArgs) e).X == 1 && ((MouseEventArgs) e).Y == 1) {
				X += this.Width / 2;
				Y += this.Height / 2;
			}
			else {
				X += ((MouseEventArgs) e).X;
				Y += ((MouseEventArgs) e).Y;
			}

			if (MultiLabelClicked != null) {
				MultiLabelClicked(X, Y);
			}
		}
		
		/// <summary>
		/// Sets IsActive only when it is not already set, then draws the active border with
		/// BorderAll whatever border style is stored.
		/// </summary>
		private void CppMultiLabel_GotActive(object sender, EventArgs e) {
			if (!IsActive)
				IsActive = true;
			if (CppExternal.CppSetBorder(cppControl, (int) BorderStyle.BorderAll, ActiveElementWidth,
			                             ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0) {
				throw new InvalidOperationException( "Could not set border of C++ panel control" );
			}
		}
		
		/// <summary>
		/// Restores the stored border style, width and color that the setters kept while the
		/// control was active.
		/// </summary>
		private void CppMultiLabel_LostActive(object sender, EventArgs e) {
			if (IsActive)
				IsActive = false;
			if ( CppExternal.CppSetBorder(cppControl, (int) border, borderWidth,
			         borderColor.ToArgb()&0xffffff, borderColor.ToArgb() & 0xffffff) == 0) {
				throw new InvalidOperationException( "Could not set border of C++ panel control" );
			}
		}
		
		private void SetLabelCount(short labelCount) {
			if (CppExternal.CppSetLabelCount(cppControl, labelCount) == 0)
				throw new InvalidOperationException("Could not set the labelCount for the multilabel");
		}
		
		private void GetLabelCount( out short labelCount) {
			if (CppExternal.CppGetLabelCount(cppControl, out labelCount) == 0)
				throw new InvalidOperationException("Could not get the labelCount for the multilabel");
		}
		
		private void SetLabelText(short index, String text) {
			if (CppExternal.CppSetLabelText(cppControl, index, text) == 0)
				throw new InvalidOperationException("Could not set text for the label in the multilabel");
		}
		
		private void GetLabelText(short index, out String text) {
			if (CppExternal.CppGetLabelText(cppControl, index, out text) == 0)
				throw new InvalidOperationException("Could not get the text from the label in the multilabel");
		}
		
		private void SetLabelDirection(Direction direction) {
			if (CppExternal.CppSetLabelDirection(cppControl, (short) direction) == 0)
				throw new InvalidOperationException("Could not set the direction for the multilabel");
		}
		
		/// <summary>
		/// The native value arrives as a short and is cast back without a range check, so an
		/// unknown number becomes an unnamed Direction value.
		/// </summary>
		private void GetLabelDirection(out Direction direction) {
			short temp;
			if (CppExternal.CppGetLabelDirection(cppControl, out temp) == 0)
				throw new InvalidOperationException("Could not get the direction for the multilabel");
			direction = (Direction) temp;
		}
		
		private void SetLabelStyle(Style style) {
			if (CppExternal.CppSetLabelStyle(cppControl, (short) style) == 0)
				throw new InvalidOperationException("Could not set the style for the multilabel");
		}
		
		private void GetLabelStyle(out Style style) {
			short temp;
			if (CppExternal.CppGetLabelStyle(cppControl, out temp)==0)
				throw new InvalidOperationException("Could not get the style for the multilabel");
			style = (Style) temp;
		}
		
		private void SetActiveLabel(short index) {
			if (CppExternal.CppSetLabelActive(cppControl, index) == 0)
				throw new InvalidOperationException("Could not set the active label for the multilabel");
		}
		
		private void SetActiveTextColor(Color color) {
			// For example, Color.Red gives ToArgb 0xFFFF0000, and the mask leaves 0xFF0000.
			int temp = color.ToArgb() & 0xffffff;
			if (CppExternal.CppSetActiveTextColor(cppControl, temp) == 0)
				throw new InvalidOperationException("Could not set the active text color for the multilabel");
		}
		
		private void SetActiveBackColor(Color color) {
			int temp = color.ToArgb() & 0xffffff;
			if (CppExternal.CppSetActiveBackColor(cppControl, temp) == 0)
				throw new InvalidOperationException("Could not set the active back color for the multilabel");
		}
		
		private void SetViewportWidth(short width) {
			if (CppExternal.CppSetMultiLabelWidthInPixels(cppControl, width) == 0)
				throw new InvalidOperationException("Could not set the viewport width for the multilabel");
		}
		
		private void SetViewportHeight(short height) {
			if (CppExternal.CppSetMultiLabelHeightInPixels(cppControl, height) == 0)
				throw new InvalidOperationException("Could not set the viewport height for the multilabel");
		}

		/// <summary>
		/// Nothing is cached: each read and write goes to the native control.
		/// </summary>
		short IMultiLabel.NumberOfLabels {
			get {
				short numberOfLabels;
				GetLabelCount(out numberOfLabels);
				return numberOfLabels;
			}
			set {
				SetLabelCount(value);
			}
		}
		
		void IMultiLabel.SetLabel(short index, string label) {
			SetLabelText(index, label);
		}
		
		string IMultiLabel.GetLabel(short index) {
			string text;
			GetLabelText(index, out text);
			return text;
		}

		Direction IMultiLabel.Direction {
			get {
				Direction direction;
				GetLabelDirection(out direction);
				return direction;
			}
			set {
				SetLabelDirection(value);
			}
		}
		
		Style IMultiLabel.Style {
			get {
				Style style;
				GetLabelStyle(out style);
				return style;
			}
			set {
				SetLabelStyle(value);
			}
		}

		short IMultiLabel.WidthInPixels {
			 get {
				return 0;
			}
			// Only the native control receives the width; nothing is kept on the managed side.
			set {
				SetViewportWidth(value);
			}
		}
		
		short IMultiLabel.HeightInPixels {
			get {
				return 0;
			}
			set {
				SetViewportHeight(value);
			}
		}
		
		void IMultiLabel.SetActive(short index) {
			SetActiveLabel(index);
		}
		
		Color IMultiLabel.ActiveTextColor {
			set {
				SetActiveTextColor(value);
			}
		}
		
		Color IMultiLabel.ActiveBackColor {
			set {
				SetActiveBackColor(value);
			}
		}
		
		void IMultiLabel.SetLocalizedRowAndColumnLabels(String row, String column) {
			if (CppExternal.CppSetLocalizedRowAndColumnLabels(cppControl, row, column) == 0)
				throw new InvalidOperationException("Could not set localized row and column labels for multilabel");
		}
		
		/// <summary>
		/// The getter returns the cached field, which changes only after a successful native call.
		/// </summary>
		bool IMultiLabel.DrawEnable {
			get {
				return drawEnable;
			}
			set {
				SetDrawEnable(value);
			}
		}
		
		/// <summary>
		/// Maps true to -1 and false to 0 for the native short. drawEnable is assigned after the
		/// call, so if the call throws, the cached value still matches the native state.
		/// </summary>
		private void SetDrawEnable(bool draw) {
			short value = 0;

			if(draw)
				value = -1;
			if (CppExternal.CppSetDrawEnable(cppControl, value) == 0)
				throw new InvalidOperationException("Could not SetDrawEnable");
			drawEnable=draw;
		}

		public override Font Font {
			get {
				return base.Font;
			}
			set {
				base.Font = value;
			}
		}
		public override String ImageScheme {
			get {
				return base.ImageScheme;
			}
			set {
				base.ImageScheme = value;
			}
		}

		/// <summary>
		/// The width is always stored, but it is sent to the native control only when the control
		/// is inactive. Sending it while active would replace the active-border look. LostActive
		/// applies the stored width later.
		/// </summary>
		public int BorderWidth {
			set {
				this.borderWidth = value;
				if (!this.IsActive) {
					if ( CppExternal.CppSetBorder(cppControl, (int) this.border, borderWidth,
					                              this.borderColor.ToArgb()&0xffffff, this.borderColor.ToArgb() & 0xffffff) == 0) {
						throw new InvalidOperationException( "Could not set border of C++ panel control" );
					}
				}
			}
		}

		/// <summary>
		/// Also sets the active back color, so the highlighted label background follows the control
		/// background.
		/// </summary>
		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
				((IMultiLabel) this).ActiveBackColor = value;
			}
		}

		/// <summary>
		/// Sets the active text color and the stored border color. The border color is not sent to
		/// the native control here; it shows at the next BorderWidth set or LostActive.
		/// </summary>
		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				base.ForeColor = value;
				((IMultiLabel) this).ActiveTextColor = value;
				borderColor = value;
			}
		}
		

		/// <summary>Checks if the object is disposed.</summary>
		private bool disposed = false;
		
		/// <summary/>
		protected override void Dispose(bool disposing) {
			// The flag is tested before the lock and set inside it, so a second call returns at
			// once. Handlers are removed only on an explicit Dispose, when disposing is true.
			if (!this.disposed) {
				// Multiple threads can get in here, make sure only one does. 
				lock (this) {
					if (disposing) {
						this.Click -= new EventHandler(CppMultiLabel_Click);
						this.GotActive -= new EventHandler(CppMultiLabel_GotActive);
						this.LostActive -= new EventHandler(CppMultiLabel_LostActive);
					}
					
					// Indicate that the instance has been disposed.
					this.disposed = true;   
				
					// Call the base to clean native window
					base.Dispose(disposing);
				}
			}
		}

	}
} // BasicEnv.Presentation    
