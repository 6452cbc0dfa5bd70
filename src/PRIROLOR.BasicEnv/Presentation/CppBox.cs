/*
 * Drives a native box view with five surfaces, each wrapped by a CppBoxSurface that talks to the
 * same native control. Setters cache state in fields and skip the native call when the value is
 * unchanged, and a zero return from CppExternal throws InvalidOperationException. A stylus click
 * is mapped to a surface by the native side and raised as SurfaceClicked in screen coordinates.
 * Arrow-key moves only raise SurfaceMoved with the neighbouring surface and never change the
 * selection themselves. Gaining or losing activity clears the native selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppBox : CppControl, IBox, IMultiline, IMulticolumn
	{
		/// <summary>
		/// x and y are screen coordinates: the position relative to the control plus
		/// GlobalLocation.
		/// </summary>
		public delegate void SurfaceClickedEventHandler(BoxSurface surface, int x, int y);
		/// <summary>
		/// Carries the surface that a key move points to; the Move methods never change selected,
		/// so the selection stays put unless a handler acts on this event.
		/// </summary>
		public delegate void SurfaceMovedEventHandler(BoxSurface surface);

		public event SurfaceClickedEventHandler SurfaceClicked;
		public event SurfaceMovedEventHandler SurfaceMoved;

		public CppBox(Form parent):base(parent)
		{
			// Create graph
			if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppBox", out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ Box control");

			Initialize();
		}

		public CppBox(CppControl parent):base(parent)
		{
			// Create graph
			if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppBox", out this.cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ Box control");

			Initialize();
		}

		private void SetupSurfaces()
		{
			// The array has five slots, so each of these cast surface values has to fall between 0
			// and 4.
			surfaces[(int)BoxSurface.Front] = new CppBoxSurface(this, BoxSurface.Front);
			surfaces[(int)BoxSurface.Left] = new CppBoxSurface(this, BoxSurface.Left);
			surfaces[(int)BoxSurface.Back] = new CppBoxSurface(this, BoxSurface.Back);
			surfaces[(int)BoxSurface.Right] = new CppBoxSurface(this, BoxSurface.Right);
			surfaces[(int)BoxSurface.Top] = new CppBoxSurface(this, BoxSurface.Top);
		}

		private void Initialize()
		{
			// Surfaces are created first so that IBox.Front and the other surface getters return
			// objects, and the event handlers are attached before InitializeInput runs.
			SetupSurfaces();

			this.Row = 5;
			this.Column = 0;

			this.Click += new EventHandler(CppBox_Click);
			this.GotActive += new EventHandler(CppBox_GotActive);
			this.LostActive += new EventHandler(CppBox_LostActive);

			InitializeInput();
		}

		// Select done with stylus
		public  void CppBox_Click(Object sender, EventArgs e)
		{
			int cursorPosition = -1;
			// The cast assumes Click is raised with MouseEventArgs; any other EventArgs throws
			// InvalidCastException.
			int x = ((MouseEventArgs)e).X;
			int y = ((MouseEventArgs)e).Y;

			if (CppExternal.CppClickToPosition(this.cppControl, x, y, out cursorPosition) == 0)
				throw new InvalidOperationException("Could not set click at C++ Box");

			// A result of -1 means the point hit no surface, so no event is raised.
			if (cursorPosition == -1)
				return;

			if (SurfaceClicked != null)
				SurfaceClicked((BoxSurface)cursorPosition, x + this.GlobalLocation.X, y + this.GlobalLocation.Y);
		}

		public void CppBox_GotActive(Object sender, EventArgs e)
		{
			if (this.IsActive == false)
				this.IsActive = true;

			// Both gaining and losing activity pass -1 to clear the native selection; gaining
			// activity leaves the managed selected field as it was.
			if (CppExternal.CppSetBoxSurfaceSelected(this.cppControl, -1) == 0)
				throw new InvalidOperationException("Could not set the swlected surface for box");
		}

		public void CppBox_LostActive(Object sender, EventArgs e)
		{
			if (this.IsActive == true)
				this.IsActive = false;

			if (CppExternal.CppSetBoxSurfaceSelected(this.cppControl, -1) == 0)
				throw new InvalidOperationException("Could not set the swlected surface for box");

			// Only losing activity resets the managed selection to Undefined.
			selected = BoxSurface.Undefined;
		}

		private void SetWidth(float value)
		{
			// Writing the same value returns early; otherwise the field changes and all three
			// dimensions are sent again.
			if (this.width == value)
				return;

			width = value;
			UpdateBoxDimensions();
		}

		private void SetHeight(float value)
		{
			if (this.height == value)
				return;

			height = value;
			UpdateBoxDimensions();
		}

		private void SetLength(float value)
		{
			if (this.length == value)
				return;

			length = value;
			UpdateBoxDimensions();
		}

		private void SetDrawEnable(bool draw)
		{
			// The native flag uses -1 for true and 0 for false. Unlike the other setters, this one
			// calls the native side even when the value is unchanged.
			short enable = 0;
			if(draw)
				enable = -1;
			
			if (CppExternal.CppSetDrawEnable(this.cppControl, enable) == 0)
				throw new InvalidOperationException("Could not set draw enable for box");

			drawEnable = draw;
		}

		private void SetActiveSurface(BoxSurface surface)
		{
			if (this.active == surface)
				return;

			if (CppExternal.CppSetBoxSurfaceActive(this.cppControl, (short)surface) == 0)
				throw new InvalidOperationException("Could not set the swlected surface for box");
		
			active = surface;
		}

		private void SetSelectedSurface(BoxSurface surface)
		{
			if (this.selected == surface)
				return;

			if (CppExternal.CppSetBoxSurfaceSelected(this.cppControl, (short)surface) == 0)
				throw new InvalidOperationException("Could not set the swlected surface for box");

			selected = surface;
		}

		private void SetTotalSurfaceMode(TotalSurfaceMode value)
		{
			if (this.totalSurfaceMode == value)
				return;

			if (CppExternal.CppSetTotalSurfaceMode(this.cppControl, (short)value) == 0)
				throw new InvalidOperationException("Could not set dimensions for box");

			totalSurfaceMode = value;
		}

		private void UpdateBoxLayout()
		{
			if (CppExternal.CppUpdateLayout(this.cppControl) == 0)
				throw new InvalidOperationException("Could not update layout for box");
		}

		private void UpdateBoxDimensions()
		{
			if (CppExternal.CppSetBoxDimensions(this.cppControl, this.width, this.height, this.length) == 0)
				throw new InvalidOperationException("Could not set dimensions for box");
		}

		private void UpdateBoxDimensions(float width, float height, float length)
		{
			// Returns early only when all three values match. The fields are updated after the
			// native call succeeds, so a failure leaves the cached size as it was.
			if (this.width == width && this.height == height && this.length == length)
				return;

			if (CppExternal.CppSetBoxDimensions(this.cppControl, width, height, length) == 0)
				throw new InvalidOperationException("Could not set dimensions for box");

			this.width = width;
			this.height = height;
			this.length = length;
		}

		private void SetNumberOfDecimals(short value)
		{
			if (this.numberOfDecimals == value)
				return;

			if (CppExternal.CppSetNumberOfDecimals(this.cppControl, value) == 0)
				throw new InvalidOperationException("Could not set the number of decimals for C++ Surface control");

			numberOfDecimals = value;
		}

		/// <summary>
		/// Unlike NumberOfDecimals, which returns the cached setting (-1 until it is set), this
		/// reads the value back from the native control on every call.
		/// </summary>
		private short GetAdjustedNumberOfDecimals()
		{
			short number = -1;
			if (CppExternal.CppGetNumberOfDecimals(this.cppControl, out number) == 0)
				throw new InvalidOperationException("Could not set the number of decimals for C++ Surface control");

			return number;
		}

		// Control
		public override Font Font
		{
			get
			{
				return base.Font;
			}

			set
			{
				base.Font = value;
			}
		}

		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}

			set
			{
				base.ImageScheme = value;
			}
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}

			set
			{
				base.BackColor = value;
			}
		}

		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}

			set
			{
				base.ForeColor = value;
			}
		}

		// IInput
		//This has to do with the arrow-keys

		public bool IsActiveTop
		{
			set
			{
				// The assigned value is ignored: any assignment activates the box and selects
				// Back.
				if (this.IsActive == false)
					this.IsActive = true;

				selected = BoxSurface.Back;
				
				if (CppExternal.CppSetBoxSurfaceSelected(this.cppControl, (short)selected) == 0)
					throw new InvalidOperationException("Could not set the swlected surface for box");
			}
		}

		public bool IsActiveBottom
		{
			set
			{
				// The assigned value is ignored: any assignment activates the box and selects
				// Front.
				if (this.IsActive == false)
					this.IsActive = true;

				selected = BoxSurface.Front;
				
				if (CppExternal.CppSetBoxSurfaceSelected(this.cppControl, (short)selected) == 0)
					throw new InvalidOperationException("Could not set the swlected surface for box");
			}
		}

		// IBox
		float IBox.Width
		{
			get {return width;}
			set {SetWidth(value);}
		}

		float IBox.Height
		{
			get	{return height;}
			set {SetHeight(value);}
		}

		float IBox.Length
		{
			get	{return length;}
			set {SetLength(value);}
		}

		IBoxSurface[] IBox.Surfaces
		{
			// Returns the internal array itself, so callers can replace its entries.
			get {return surfaces;}
		}

		IBoxSurface IBox.Front
		{
			get {return surfaces[(int)BoxSurface.Front];}
		}

		IBoxSurface IBox.Left
		{
			get {return surfaces[(int)BoxSurface.Left];}
		}

		IBoxSurface IBox.Back
		{
			get {return surfaces[(int)BoxSurface.Back];}
		}

		IBoxSurface IBox.Right
		{
			get {return surfaces[(int)BoxSurface.Right];}
		}

		IBoxSurface IBox.Top
		{
			get {return surfaces[(int)BoxSurface.Top];}
		}

		BoxSurface IBox.Selected
		{
			get {return selected;}
			set {SetSelectedSurface(value);}
		}

		BoxSurface IBox.Active
		{
			get {return active;}
			set {SetActiveSurface(value);}
		}

		bool IBox.DrawEnable
		{
			get {return drawEnable;}
			set {SetDrawEnable(value);}
		}

		void IBox.SetDimensions(float width, float height, float length)
		{
			UpdateBoxDimensions(width, height, length);
		}

		TotalSurfaceMode IBox.TotalSurfaceMode
		{
			get {return totalSurfaceMode;}
			set {SetTotalSurfaceMode(value);}
		}

		short IBox.NumberOfDecimals
		{
			get {return numberOfDecimals;}
			set {SetNumberOfDecimals(value);}
		}

		short IBox.AdjustedNumberOfDecimals
		{
			get {return GetAdjustedNumberOfDecimals();}
		}

		void IBox.UpdateLayout()
		{
			UpdateBoxLayout();
		}

		// IMultiline

		public void Return()
		{
			int x;
			int y;

			// Reports the selected surface as though it had been clicked, using the native
			// coordinates of that surface; GetCoordinates throws if the cast selected value is
			// negative.
			GetCoordinates((int)selected, out x, out y);

			if (SurfaceClicked != null)
				SurfaceClicked(selected, x + this.GlobalLocation.X, y + this.GlobalLocation.Y);
		}

		public string GetTextLine(int lineNumber, int position)
		{
			return null;
		}

		public bool MoveRight()
		{
			// Returns false when Right is selected, because it is the edge in this direction.
			// Otherwise it raises SurfaceMoved with the neighbour and returns true, even with no
			// subscriber. When selected is Undefined no case matches, so it returns true without
			// raising anything.
			switch (selected)
			{
				case BoxSurface.Front:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Right);
					break;
				case BoxSurface.Left:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Top);
					break;
				case BoxSurface.Back:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Right);
					break;
				case BoxSurface.Right:
					return false;
				case BoxSurface.Top:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Right);
					break;
			}

			return true;
		}

		public bool MoveLeft()
		{
			// Same pattern as MoveRight: Left is the edge, and Right leads to Top.
			switch (selected)
			{
				case BoxSurface.Front:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Left);
                    break;
				case BoxSurface.Left:
					return false;
				case BoxSurface.Back:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Left);
                    break;
				case BoxSurface.Right:
					if (SurfaceMoved != null)
						SurfaceMoved(BoxSurface.Top); 
					break;
				case BoxSurface.Top:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Left);
                    break;
			}

			return true;
		}

		public bool MoveDown()
		{
			// Front is the edge; Back leads to Top, and the other surfaces lead to Front.
			switch (selected)
			{
				case BoxSurface.Front:
					return false;
				case BoxSurface.Left:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Front);
                    break;
				case BoxSurface.Back:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Top); 
					break;
				case BoxSurface.Right:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Front);
                    break;
				case BoxSurface.Top:
                    if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Front);
                    break;
			}

			return true;
		}

		public bool MoveUp()
		{
			// Back is the edge; Front leads to Top, and the other surfaces lead to Back.
			switch (selected)
			{
				case BoxSurface.Front:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Top);
                    break;
				case BoxSurface.Left:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Back);
                    break;
				case BoxSurface.Back:
					return false;
				case BoxSurface.Right:
					if (SurfaceMoved != null) SurfaceMoved(BoxSurface.Back);
                    break;
				case BoxSurface.Top:
					if (SurfaceMoved != null)
						SurfaceMoved(BoxSurface.Back);
                    break;
			}

			return true;
		}

		public void GetCoordinates(int cursorPosition, out int x, out int y)
		{
			// Negative positions are rejected before they reach native code.
			if (cursorPosition < 0)
				throw new ArgumentOutOfRangeException();

			if (CppExternal.CppGetCoordinates(this.cppControl, cursorPosition, out x, out y) == 0)
				throw new InvalidOperationException("Could not get position coordinates of C++ Box View");
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag turns repeat calls into no-ops, so base.Dispose runs only once.
			if (disposed)
				return;

			if (disposing)
			{
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				this.Click -= new EventHandler(CppBox_Click);
				this.GotActive -= new EventHandler(CppBox_GotActive);
				this.LostActive -= new EventHandler(CppBox_LostActive);
			}

			disposed = true;

			base.Dispose(disposing);
		}

		private bool drawEnable = true;

		private float width;
		private float height;
		private float length;

		/// <summary>
		/// Indexed by the BoxSurface value and filled once in SetupSurfaces.
		/// </summary>
		private IBoxSurface[] surfaces = new IBoxSurface[5];
		/// <summary>
		/// -1 marks the setting as never made, so the first assignment of any other value reaches
		/// native code.
		/// </summary>
		private short numberOfDecimals = -1;
		private BoxSurface active = BoxSurface.Undefined;
		private BoxSurface selected = BoxSurface.Undefined;
		private TotalSurfaceMode totalSurfaceMode;
		private bool disposed;
	}
}
