/*
 * Wraps a native surface control and exposes it through the ISurface, ISegments, IMultiline and
 * IMulticolumn interfaces. Each constructor creates the native control through CppExternal and
 * then wires up events and input. Most setters follow one pattern: skip the call if the cached
 * field already holds the value, pass the value to the native control, update the cache only after
 * that succeeds, then raise any change event. The control keeps a rows-by-columns grid of
 * CppSegment objects, rebuilt whenever either count changes. Row and column travel together as one
 * int, with the row in the upper 16 bits and the column in the lower 16.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppSurface: CppControl, ISurface, ISegments, IMultiline, IMulticolumn
	{
		public delegate void DimensionChangedEventHandler(short width, short height); 
		public delegate void ActiveChangedEventHandler(short row, short column); 
		public delegate void RowsChangedEventHandler(short rows); 
		public delegate void ColumnsChangedEventHandler(short columns); 
		/// <summary>
		/// The x and y passed to handlers are the hit point plus GlobalLocation, not coordinates
		/// local to the control.
		/// </summary>
		public delegate void SegmentClickedEventHandler(short row, short column, int x, int y); 
		public delegate void SegmentMovedEventHandler(short row, short column); 
		public delegate void RenderModeChangedEventHandler(RenderMode renderMode);

		public event DimensionChangedEventHandler DimensionChanged;
		public event ActiveChangedEventHandler ActiveChanged;
		public event RowsChangedEventHandler RowsChanged;
		public event ColumnsChangedEventHandler ColumnsChanged;
		public event SegmentClickedEventHandler SegmentClicked;
		public event SegmentMovedEventHandler SegmentMoved;
		public event RenderModeChangedEventHandler RenderModeChanged;

		public CppSurface(Form parent): base(parent)
		{
			// A zero return from the native call means failure; on success cppControl holds the
			// handle that every later CppExternal call in this class uses.
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSurface", out cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create C++ Surface control");
			}
			// Runs only after the native handle exists, because Initialize subscribes to events
			// whose handlers call into the native control.
			Initialize();
		}

		public CppSurface(CppControl parent) : base(parent)
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppSurface", out cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create C++ Surface control");
			}
			Initialize();
		}

		void Initialize()
		{
			//Segments
			Row = 5;
			Column = 0;

			//Event handlers
			this.Click += new EventHandler(CppSurface_Click);
			this.GotActive += new EventHandler(CppSurface_GotActive);
			this.LostActive += new EventHandler(CppSurface_LostActive);

			InitializeInput();
		}

		private void CppSurface_Click(object sender, System.EventArgs e)
		{
			int result = -1;
			// The cast assumes the Click event carries MouseEventArgs; the position is passed to
			// the native control to find the segment under it.
			int x = ((MouseEventArgs)e).X;
			int y = ((MouseEventArgs)e).Y;
			if (CppExternal.CppClickToPosition(cppControl, x, y, out result) == 0)
			{
				throw new InvalidOperationException("Could not set click at C++ Surface");
			}
			// A negative result means the click hit no segment, so no event is raised.
			if (result < 0)
			{
				return;
			}
			if (SegmentClicked != null)
			{
				// Unpacks the result: the arithmetic shift gives the row, and shifting left then
				// right sign-extends the low half to give the column. For example, 131075 gives
				// row 2 and column 3.
				SegmentClicked((short) (result >> 16), (short) ((result << 16) >> 16), x + GlobalLocation.X, y + GlobalLocation.Y);
			}
		}

		public void CppSurface_GotActive(object sender, System.EventArgs e)
		{
			if (!this.IsActive)
			{
				IsActive = true;
			}
			// The active frame width is 3 and the inactive width is 2, so the cursor frame is
			// drawn thicker while the surface is active.
			if (CppExternal.CppSetCursorFrameWidth(cppControl, cursorFrameWidthActive) == 0)
			{
				throw new InvalidOperationException("Could not set the cursor frame width for C++ Surface control");
			}
		}

		public void CppSurface_LostActive(object sender, System.EventArgs e)
		{
			if (this.IsActive)
			{
				IsActive = false;
			}
			if (CppExternal.CppSetCursorFrameWidth(cppControl, cursorFrameWidth) == 0)
			{
				throw new InvalidOperationException("Could not set the cursor frame width for C++ Surface control");
			}
		}

		void UpdateSegments()
		{
			// The counts start at -1, so the grid is built only once both rows and columns have
			// been set to at least 1.
			if (rows < 1)
			{
				return;
			}
			if (columns < 1)
			{
				return;
			}
			// Replaces the whole array, so CppSegment objects obtained earlier are no longer the
			// ones held by the grid.
			segments = new ISegment[rows,columns];
			for (short i = 0; i < rows; i++)
			{
				for (short j = 0; j < columns; j++)
				{
					segments[i, j] = new CppSegment(this, i, j);
				}
			}
		}

		void SetWidth(float value)
		{
			if (width == value)
			{
				return;
			}
			if (CppExternal.CppSetSurfaceWidth(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set width for the surface");
			}
			// The cached width changes only after the native call succeeds, so a failed call
			// leaves it at the old value.
			width = value;
			if (this.DimensionChanged != null)
			{
				// The event reports the pixel size read back from the native control, not the
				// float value that was just set.
				short w;
				if (CppExternal.CppGetSurfaceWidthInPixels(cppControl, out w) == 0)
				{
					throw new InvalidOperationException("Could not get the surface width in pixels");
				}
				short h;
				if (CppExternal.CppGetSurfaceHeightInPixels(cppControl, out h) == 0)
				{
					throw new InvalidOperationException("Could not get the surface height in pixels");
				}
				// Both sizes are read again here, so the handler gets the current width and height
				// even though only one of them changed.
				DimensionChanged(w, h);
			}
		}

		void SetHeight(float value)
		{
			if (height == value)
			{
				return;
			}
			if (CppExternal.CppSetSurfaceHeight(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set height for the surface");
			}
			height = value;
			if (this.DimensionChanged != null)
			{
				short w;
				if (CppExternal.CppGetSurfaceWidthInPixels(cppControl, out w) == 0)
				{
					throw new InvalidOperationException("Could not get the surface width in pixels");
				}
				short h;
				if (CppExternal.CppGetSurfaceHeightInPixels(cppControl, out h) == 0)
				{
					throw new InvalidOperationException("Could not get the surface height in pixels");
				}
				DimensionChanged(w, h);
			}
		}

		void SetBitmap(IntPtr bitmap)
		{
			// Handles are compared by their 32-bit values, matching the int form in which the
			// handle is passed to the native control.
			if (this.bitmap.ToInt32() == bitmap.ToInt32())
			{
				return;
			}
			if (CppExternal.CppSetSurfaceBitmap(cppControl, bitmap.ToInt32()) == 0)
			{
				throw new InvalidOperationException("Could not set bitmap for the surface");
			}
			this.bitmap = bitmap;
		}

		void SetCursorColor(Color color)
		{
			if (cursorColor == color)
			{
				return;
			}
			if (CppExternal.CppSetCursorColor(cppControl, color.ToArgb()) == 0)
			{
				throw new InvalidOperationException("Could not set the cursor color for the surface");
			}
			cursorColor = color;
		}

		void SetGridColor(Color color)
		{
			if (gridColor == color)
			{
				return;
			}
			if (CppExternal.CppSetGridColor(cppControl, color.ToArgb()) == 0)
			{
				throw new InvalidOperationException("Could not set the grid color for the surface");
			}
			gridColor = color;
		}

		void SetRowCount(short value)
		{
			if (rows == value)
			{
				return;
			}
			if (CppExternal.CppSetSegmentRows(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set segment rows for the surface");
			}
			rows = value;
			// Rebuilds the segment grid before RowsChanged is raised, so handlers already see the
			// resized grid.
			UpdateSegments();
			if (this.RowsChanged != null)
			{
				this.RowsChanged(value);
			}
		}

		void SetColumnCount(short value)
		{
			if (columns == value)
			{
				return;
			}
			if (CppExternal.CppSetSegmentColumns(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set segment columns for the surface");
			}
			columns = value;
			UpdateSegments();
			if (this.ColumnsChanged != null)
			{
				this.ColumnsChanged(value);
			}
		}


		ISegment GetSegment(int cursor)
		{
			// The cursor holds the row in the upper 16 bits and the column in the lower 16, as
			// produced by PackInteger.
			short row = (short) (cursor >> 16);
			short column = (short) ((cursor << 16) >> 16);
			// Assumes the grid exists and that the indices lie within it; otherwise the array
			// access throws.
			return (ISegment) segments[row, column];
		}

		public void SegmentActivated(short row, short column)
		{
			if (ActiveChanged != null)
			{
				ActiveChanged(row, column);
			}
		}

		ISegment GetActiveSegment()
		{
			short row;
			short column;
			if (CppExternal.CppGetActiveSegment(cppControl, out row, out column) == 0)
			{
				throw new InvalidOperationException("Could not get the active segment");
			}
			return (ISegment) segments[row, column];
		}

		void GetActiveSegment(out short row, out short column)
		{
			if (CppExternal.CppGetActiveSegment(cppControl, out row, out column) == 0)
			{
				throw new InvalidOperationException("Could not get the active segment");
			}
		}

		void SetBackImage(bool value)
		{
			// The native flag takes -1 for true and 0 for false; the same encoding is used by the
			// other show and draw setters below.
			short result = 0;
			if (value)
			{
				result = -1;
			}
			if (CppExternal.CppSetBackImage(cppControl, result) == 0)
			{
				throw new InvalidOperationException("Could not set segment active");
			}
		}

		bool GetBackImage()
		{
			short result;
			if (CppExternal.CppGetBackImage(cppControl, out result) == 0)
			{
				throw new InvalidOperationException("Could not get the active segment");
			}
			// Only -1 counts as true; any other value returned by the native control reads as
			// false.
			if (result == -1)
			{
				return true;
			}
			return false;
		}

		void SetShowLabels(bool show)
		{
			short result = 0;
			if (show)
			{
				result = -1;
			}
			if (CppExternal.CppSetShowLabels(cppControl, result) == 0)
			{
				throw new InvalidOperationException("Could not set segment active");
			}
		}

		void SetDrawLabels(bool draw)
		{
			short result = 0;
			if (draw)
			{
				result = -1;
			}
			if (CppExternal.CppSetDrawLabels(cppControl, result) == 0)
			{
				throw new InvalidOperationException("Could not set segment active");
			}
		}

		void SetDrawEnable(bool draw)
		{
			short result = 0;
			if (draw)
			{
				result = -1;
			}
			if (CppExternal.CppSetDrawEnable(cppControl, result) == 0)
			{
				throw new InvalidOperationException("Could not set segment active");
			}
			drawEnable = draw;
		}

		void SetRenderMode(RenderMode value)
		{
			if (value != renderMode)
			{
				// The enum is passed to the native control as its underlying numeric value.
				if (CppExternal.CppSetRenderMode(cppControl, (short) value) == 0)
				{
					throw new InvalidOperationException("Could not set segment active");
				}
				if (RenderModeChanged != null)
				{
					// RenderModeChanged is raised before renderMode is updated, so a handler that
					// reads ISurface.RenderMode during the event gets the previous mode.
					RenderModeChanged(value);
				}
				renderMode = value;
			}
		}

		void SetShowSmileys(bool show)
		{
			short result = 0;
			if (show)
			{
				result = -1;
			}
			// Nothing is cached, so every call reaches the native control even when the value has
			// not changed.
			if (CppExternal.CppSetShowSmileys(cppControl, result) == 0)
			{
				throw new InvalidOperationException("Could not set segment active");
			}
		}

		void SetShowNothing(bool show)
		{
			if (show != showNothing)
			{
				short result = 0;
				if (show)
				{
					result = -1;
				}
				if (CppExternal.CppSetShowNothing(cppControl, result) == 0)
				{
					throw new InvalidOperationException("Could not set segment active");
				}
				showNothing = show;
			}
		}

		void SetShowCursor(bool show)
		{
			if (show != showCursor)
			{
				short result = 0;
				if (show)
				{
					result = -1;
				}
				if (CppExternal.CppSetShowCursor(cppControl, result) == 0)
				{
					throw new InvalidOperationException("Could not set segment active");
				}
				showCursor = show;
			}
		}

		void SetShowGrid(bool show)
		{
			if (show != showGrid)
			{
				short result = 0;
				if (show)
				{
					result = -1;
				}
				if (CppExternal.CppSetShowGrid(cppControl, result) == 0)
				{
					throw new InvalidOperationException("Could not set segment active");
				}
				showGrid = show;
			}
		}

		void SetShowMaxima(bool show)
		{
			if (show != showMaxima)
			{
				short result = 0;
				if (show)
				{
					result = -1;
				}
				if (CppExternal.CppSetShowMaxima(cppControl, result) == 0)
				{
					throw new InvalidOperationException("Could not set segment active");
				}
				showMaxima = show;
			}
		}

		bool GetShowGrid()
		{
			return showGrid;
		}

		bool GetShowCursor()
		{
			return showCursor;
		}

		void DoWhiteBlend()
		{
			// Blend mode moves one step at a time within the range -4 to 4; at 4 further white
			// steps are ignored.
			if (blendMode == 4)
			{
				return;
			}
			blendMode++;
			if (CppExternal.CppSetBlendMode(cppControl, blendMode) == 0)
			{
				throw new InvalidOperationException("Could not set the white blend for C++ Surface control");
			}
		}

		void DoBlackBlend()
		{
			// At -4 further black steps are ignored.
			if (blendMode == -4)
			{
				return;
			}
			blendMode--;
			if (CppExternal.CppSetBlendMode(cppControl, blendMode) == 0)
			{
				throw new InvalidOperationException("Could not set the black blend for C++ Surface control");
			}
		}

		short GetBlendMode()
		{
			short result;
			// Reads the blend mode from the native control instead of returning the cached
			// blendMode field.
			if (CppExternal.CppGetBlendMode(cppControl, out result) == 0)
			{
				throw new InvalidOperationException("Could not set the black blend for C++ Surface control");
			}
			return result;

		}

		void SetBlendMode(short value)
		{
			// Values outside -4 to 4 are silently ignored, which keeps the range that the step
			// methods keep.
			if (value < -4 || value > 4)
			{
				return;
			}
			blendMode = value;
			if (CppExternal.CppSetBlendMode(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set the black blend for C++ Surface control");
			}

		}

		void SetNumberOfDecimals(short value)
		{
			if (numberOfDecimals == value)
			{
				return;
			}
			if (CppExternal.CppSetNumberOfDecimals(cppControl, value) == 0)
			{
				throw new InvalidOperationException("Could not set the number of decimals for C++ Surface control");
			}
			numberOfDecimals = value;
		}

		short GetAdjustedNumberOfDecimals()
		{
			short result = -1;
			// Reads the decimal count from the native control, whereas NumberOfDecimals returns
			// the cached requested value.
			if (CppExternal.CppGetNumberOfDecimals(cppControl, out result) == 0)
			{
				throw new InvalidOperationException("Could not set the number of decimals for C++ Surface control");
			}
			return result;
		}

		void SetShowSegments(bool value)
		{
			// Unlike the other flag setters, this one sends 1 for true and 0 for false.
			if (CppExternal.CppSetShowSegments(cppControl, (short) (value ? 1 : 0)) == 0)
			{
				throw new InvalidOperationException("Could not create C++ Surface control");
			}
		}

		void SetTextColor(Color value)
		{
			// There is no equality check; the color is pushed to every segment in the native
			// control on each call. The loops do nothing while either count is below 1.
			colorText = value;
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					if (CppExternal.CppSetSegmentForeColor(cppControl, (short) i, (short) j, value.ToArgb()) == 0)
					{
						throw new InvalidOperationException("Could not create C++ Surface control");
					}
				}
			}
		}

		/// <summary>
		/// The running, paused and stored colors are only stored here; their setters make no native
		/// calls.
		/// </summary>
		Color colorRunning = Color.FromArgb(0, 255, 0);
		Color colorPaused = Color.Yellow;
		Color colorStored = Color.FromArgb(0, 255, 255);
		Color colorText = Color.Black;
		bool drawEnable = true;

		/// <summary>
		/// Width and height start at -1, so the first real value always differs from the cache and
		/// reaches the native control.
		/// </summary>
		float width = -1F;
		float height = -1F;
		void SetContourTransparency(Transparency value)
		{
			if (contourTransparency == value)
			{
				return;
			}
			if (CppExternal.CppSetContourTransparency(cppControl, (short) value) == 0)
			{
				throw new InvalidOperationException("Could not set contour transparency for the surface");
			}
			contourTransparency = value;
		}

		/// <summary>
		/// A count of -1 means the count has not been set yet, and no segment grid exists until
		/// both counts are set.
		/// </summary>
		short rows = -1;
		short columns = -1;
		IntPtr bitmap = (IntPtr) (0);
		Color cursorColor = Color.White;
		Color gridColor = Color.White;
		Color surfaceBackColor = Color.Black;
		/// <summary>
		/// Starts at -1, so the first call to SetNumberOfDecimals always reaches the native
		/// control.
		/// </summary>
		short numberOfDecimals = -1;
		bool showCursor = true;
		bool showGrid = true;
		Transparency contourTransparency = Transparency.Percent10;
		/// <summary>
		/// Frame width used while the surface is inactive; cursorFrameWidthActive is used while it
		/// is active.
		/// </summary>
		short cursorFrameWidth = 2;
		short cursorFrameWidthActive = 3;
		ISegment[,] segments;
		short blendMode = 0;

		bool showNothing = false;
		bool showMaxima = false;
		RenderMode renderMode = RenderMode.Curve;

		#region Properties
		float ISurface.Width
		{
			get
			{
				return width;
			}
			set
			{
				SetWidth(value);
			}
		}

		float ISurface.Height
		{
			get
			{
				return height;
			}
			set
			{
				SetHeight(value);
			}
		}

		bool ISurface.BackImage
		{
			get
			{
				return GetBackImage();
			}
			set
			{
				SetBackImage(value);
			}
		}

		IntPtr ISurface.Bitmap
		{
			get
			{
				return bitmap;
			}
			set
			{
				SetBitmap(value);
			}
		}

		Color ISurface.GridColor
		{
			set
			{
				SetGridColor(value);
			}
		}

		ICursor ISurface.Cursor
		{
			get
			{
				// Each read creates a new CppCursor bound to this surface.
				return new CppCursor(this);
			}
		}

		void ISurface.WhiteBlend()
		{
			DoWhiteBlend();
		}

		void ISurface.BlackBlend()
		{
			DoBlackBlend();
		}

		short ISurface.BlendMode
		{
			get
			{
				return GetBlendMode();
			}
			set
			{
				SetBlendMode(value);
			}
		}

		bool ISurface.ShowNothing
		{
			get
			{
				return showNothing;
			}
			set
			{
				SetShowNothing(value);
			}
		}

		bool ISurface.ShowCursor
		{
			get
			{
				return GetShowCursor();
			}
			set
			{
				SetShowCursor(value);
			}
		}

		bool ISurface.ShowGrid
		{
			get
			{
				return GetShowGrid();
			}
			set
			{
				SetShowGrid(value);
			}
		}

		bool ISurface.ShowMaxima
		{
			get
			{
				return showMaxima;
			}
			set
			{
				SetShowMaxima(value);
			}
		}

		bool ISurface.ShowLabels
		{
			set
			{
				SetShowLabels(value);
			}
		}

		bool ISurface.DrawLabels
		{
			set
			{
				SetDrawLabels(value);
			}
		}

		bool ISurface.ShowSmileys
		{
			set
			{
				SetShowSmileys(value);
			}
		}

		short ISurface.NumberOfDecimals
		{
			get
			{
				return numberOfDecimals;
			}
			set
			{
				SetNumberOfDecimals(value);
			}
		}

		short ISurface.AdjustedNumberOfDecimals
		{
			get
			{
				return GetAdjustedNumberOfDecimals();
			}
		}

		bool ISurface.DrawEnable
		{
			get
			{
				return drawEnable;
			}
			set
			{
				SetDrawEnable(value);
			}
		}

		RenderMode ISurface.RenderMode
		{
			get
			{
				return renderMode;
			}
			set
			{
				SetRenderMode(value);
			}
		}

		Transparency ISurface.ContourTransparency
		{
			get
			{
				return contourTransparency;
			}
			set
			{
				SetContourTransparency(value);
			}
		}

//ISegments
		short ISegments.Rows
		{
			get
			{
				return rows;
			}
			set
			{
				SetRowCount(value);
			}
		}

		short ISegments.Columns
		{
			get
			{
				return columns;
			}
			set
			{
				SetColumnCount(value);
			}
		}

		short ISegments.Count
		{
			get
			{
				// Gives the number of grid cells, for example 3 rows by 4 columns gives 12.
				return (short) (rows * columns);
			}
		}

		ISegment ISegments.Segment(int cursor)
		{
			return GetSegment(cursor);
		}

		ISegment ISegments.Segment(short row, short column)
		{
			// Indexes the grid directly, with no range check beyond what the array itself does.
			return (ISegment) segments[row, column];
		}

		ISegment ISegments.ActiveSegment
		{
			get
			{
				return GetActiveSegment();
			}
		}

		bool ISegments.Visible
		{
			set
			{
				SetShowSegments(value);
			}
		}

		Color ISegments.TextColor
		{
			get
			{
				return colorText;
			}
			set
			{
				SetTextColor(value);
			}
		}

		Color ISegments.RunningColor
		{
			get
			{
				return colorRunning;
			}
			set
			{
				colorRunning = value;
			}
		}

		Color ISegments.PausedColor
		{
			get
			{
				return colorPaused;
			}
			set
			{
				colorPaused = value;
			}
		}

		Color ISegments.StoredColor
		{
			get
			{
				return colorStored;
			}
			set
			{
				colorStored = value;
			}
		}

		void ISegments.ClearData()
		{
			ClearData();
		}

		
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
				// Only "DAY" and "NIGHT" change the native scheme; any other string is stored in
				// the base only.
				switch (value)
				{
					case "DAY":
					{
						if (CppExternal.CppSetImageSchemeDay(cppControl) == 0)
						{
							throw new InvalidOperationException("Could not Set Image Scheme Day");
						}
						break;
					}
					case "NIGHT":
					{
						if (CppExternal.CppSetImageSchemeNight(cppControl) == 0)
						{
							throw new InvalidOperationException("Could not Set Image Scheme Night");
						}
						break;
					}
				}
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
		
		public bool IsActiveTop
		{
			set
			{
				// Whatever value is assigned, this setter only ever activates the surface.
				if (!IsActive)
				{
					IsActive = true;
				}
			}
		}

		public bool IsActiveBottom
		{
			set
			{
				if (!IsActive)
				{
					IsActive = true;
				}
			}
		}
		#endregion

		// IMultiline
		public void Return()
		{
			short row;
			short column;
			// Reports the active segment as if it had been clicked, using the screen position of
			// its coordinates, the same way CppSurface_Click reports a real click.
			GetActiveSegment(out row, out column);
			int x;
			int y;
			this.GetCoordinates(row, column, out x, out y);
			if (SegmentClicked != null)
			{
				SegmentClicked(row, column, x + GlobalLocation.X, y + GlobalLocation.Y);
			}
		}

		//IMultiline and IMulticolumn
		public string GetTextLine(int lineNumber, int position)
		{
			return null;
		}

		//IMulticolumn
		public bool MoveRight()
		{
			short row;
			short column;
			// The move methods do not change the active segment themselves. They raise
			// SegmentMoved with the target position and leave the move to handlers.
			GetActiveSegment(out row, out column);
			// At the last column no event is raised and false is returned. For example, with 4
			// columns and the active column at 3, column becomes 4 and the method returns false.
			if (++column >= columns)
			{
				return false;
			}
			if (SegmentMoved != null)
			{
				SegmentMoved(row, column);
			}
			return true;
		}

		public bool MoveLeft()
		{
			short row;
			short column;
			GetActiveSegment(out row, out column);
			if (--column < 0)
			{
				return false;
			}
			if (SegmentMoved != null)
			{
				SegmentMoved(row, column);
			}
			return true;
		}

		public bool MoveDown()
		{
			short row;
			short column;
			// Moving down lowers the row index, and moving up raises it. At row 0 MoveDown returns
			// false without raising an event.
			GetActiveSegment(out row, out column);
			if (--row < 0)
			{
				return false;
			}
			if (SegmentMoved != null)
			{
				SegmentMoved(row, column);
			}
			return true;
		}

		public bool MoveUp()
		{
			short row;
			short column;
			GetActiveSegment(out row, out column);
			// At the last row no event is raised and false is returned.
			if (++row >= rows)
			{
				return false;
			}
			if (SegmentMoved != null)
			{
				SegmentMoved(row, column);
			}
			return true;
		}

		//ISurface
		public void GetCoordinates(short row, short column, out int x, out int y)
		{
			int position = this.PackInteger(row, column);
			// A negative packed value comes from a negative row, which is rejected before the
			// native call.
			if (position < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (CppExternal.CppGetCoordinates(this.cppControl, position, out x, out y) == 0)
			{
				throw new InvalidOperationException("Could not get position coordinates of C++ Surface View");
			}
		}

		public void GetCoordinates(int cursorPosition, out int x, out int y)
		{
			if (cursorPosition < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (CppExternal.CppGetCoordinates(this.cppControl, cursorPosition, out x, out y) == 0)
			{
				throw new InvalidOperationException("Could not get position coordinates of C++ Surface View");
			}
		}

		protected int PackInteger(short upper, short lower)
		{
			// For example, row 2 and column 3 give 2 * 65536 + 3 = 131075.
			return (upper << 16) + lower;
		}

		protected void UnpackInteger(int anInt32, out int upper, out int lower)
		{
			upper = anInt32 >> 16;
			// Shifting left and then right sign-extends the low 16 bits, so a column stored there
			// as 0xFFFF comes back as -1.
			lower = (anInt32 << 16) >> 16;
		}

		public void ClearData()
		{
			ISegment segment = null;
			// Every segment gets its data flag cleared and its value reset to zero with no
			// direction. This relies on the grid having been built for the current rows and
			// columns.
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					segment = (ISegment) segments[i, j];
					segment.HasData = false;
					segment.ValueAndDirection(System.Convert.ToSingle(0), FieldDirection.None);
				}
			}
		}

		bool disposed = false;
		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeated Dispose calls return early, so the base is disposed
			// only once.
			if (disposed)
			{
				return;
			}
			lock (this)
			{
				if (disposing)
				{
					// Removing a new delegate for the same method works because delegates with the
					// same target and method compare equal. The handlers are detached only on an
					// explicit dispose, not from a finalizer.
					this.Click -= new EventHandler(CppSurface_Click);
					this.GotActive -= new EventHandler(CppSurface_GotActive);
					this.LostActive -= new EventHandler(CppSurface_LostActive);
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
