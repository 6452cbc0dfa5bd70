using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    ///  This type specifies the color combination used to
    ///  achieve a color value between two others,
    ///  by themselves constituting full colors.
    /// </summary>
    public enum BlendMode
    {
        /// <summary>
        ///  Blend color undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        ///  Rendering segment nodes.
        /// </summary>
        Node,
        /// <summary>
        ///  Rendering the "low" value.
        ///  1/6 highColor, 5/6 lowColor.
        /// </summary>
        Low,
        /// <summary>
        ///  Rendering a value from between high and low.
        /// </summary>
        Even,
        /// <summary>
        ///  Rendering the "high" value
        ///  5/6 highColor, 1/6 lowColor.
        /// </summary>
        High,
        /// <summary>
        ///  Rendering a full color.
        /// </summary>
        Full
    }

    /// <summary>
    ///  This structure encapsulates the method by which to label a segment.
    /// </summary>
    public enum LabelMode
    {
        /// <summary>
        ///  Undefined label mode
        /// </summary>
        Undefined = 0,
        /// <summary>
        ///  Rendering control with no labels.
        /// </summary>
        None,
        /// <summary>
        ///  Rendering labels with text.
        /// </summary>
        Text,
        /// <summary>
        ///  Rendering labels with value.
        /// </summary>
        Value,
        /// <summary>
        ///  Rendering labels with coordinates
        /// </summary>
        Coordinate,
        /// <summary>
        ///  Rendering labels with order, i.e. 3 in third column of second
        ///  row will be 8.
        /// </summary>
        Order
    };

    /// <summary>
    ///  This structure encapsulates the method by which to draw a segment
    /// </summary>
    public enum RenderStyle
    {
        /// <summary>
        ///  Undefined render style
        /// </summary>
        Undefined = 0,
        /// <summary>
        ///  Rendering control with color only.
        ///  Associated with the value 0x1;
        /// </summary>
        Color,
        /// <summary>
        ///  Rendering control with color and curves.
        ///  Associated with the value 0x2;
        /// </summary>
        Curves,
        /// <summary>
        ///  Volumes are rendered as "pancakes"
        ///  Associated with the value 0x3;
        /// </summary>
        Pancake,
        /// <summary>
        /// Gray values represent magnitude.
        /// Associated with the value 0x4;
        /// </summary>
        Contour
    };

    /// <summary>
    /// This interface provides the necessary methods to specify a rendering
    /// </summary>
    public interface IColor
    {
        /// <summary>
        /// Color of the outer frame
        /// </summary>
        Color Frame { get; set; }
        /// <summary>
        /// Color of grid lines
        /// </summary>
        Color Grid { get; set; }
        /// <summary>
        /// Color of the background
        /// </summary>
        Color Back { get; set; }
        /// <summary>
        /// Color of the foreground. This would be the normal color for
        /// text and for processed measurements in the Surface View.
        /// </summary>
        Color Text { get; set; }
        /// <summary>
        /// Color of the back when the control has the current focus
        /// </summary>
        Color ActiveBack { get; set; }
        /// <summary>
        /// Color of the foreground when the control has the current focus
        /// </summary>
        Color ActiveText { get; set; }
        /// <summary>
        /// Color of the cursor. This is the highlight color for a cell.
        /// </summary>
        Color Cursor { get; set; }
    };
    
    /// <summary>
    /// This interface provides the control of visible items
    /// </summary>
    public interface IVisible
    {
        /// <summary>
        /// A thick frame drawn outside the visible area.
        /// </summary>
        bool FrameOuter { get; set; }
        /// <summary>
        /// A thin frame drawn inside the visible area.
        /// Note that this will "shrink" the visible area by hiding
        /// the most outer pixels.
        /// </summary>
        bool FrameInner { get; set; }
        /// <summary>
        /// The raw bitmap picture of the video content.
        /// </summary>
        bool Picture { get; set; }
        /// <summary>
        /// Segmentation processed measurements For segmentation this will
        /// initialize the mapping function that maps the domain to the 
        /// bitmap picture, when rendering.
        /// </summary>
        bool Segments { get; set; }
        /// <summary>
        /// Grid field, visible or not
        /// </summary>
        bool Grid { get; set; }
    };

    /// <summary>
    ///  This class is a container that defines
    ///  the look and behavior for a CppVideoView.
    /// </summary>
   public class CppSurfaceView : CppControl,
        IMultiline, IMulticolumn
    {
        #region Public Events

        /// <summary>
        /// Called when a click event on a segment.
        /// </summary>
        public delegate void OnSegmentClicked(int cursorPos, int x, int y);
        /// <summary>
        /// Accessors are synchronized so subscribing and unsubscribing from several threads cannot
        /// lose a handler.
        /// </summary>
        public event OnSegmentClicked SegmentClicked
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.onSegmentClicked += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.onSegmentClicked -= value;
            }
        }
        OnSegmentClicked onSegmentClicked;

        /// <summary>
        /// Called when the segmentation has changed.
        /// </summary>
        public delegate void OnSegmentMoved(int row, int column);
        public event OnSegmentMoved SegmentMoved
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.onSegmentMoved += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.onSegmentMoved -= value;
            }
        }
        OnSegmentMoved onSegmentMoved;

        #endregion Public Events

        #region Private Members

        private int borderWidth = 2;
        private Color borderRGB = Color.DimGray;
        bool disposed;
        /// <summary>
        /// -1 until DefineGrid succeeds; with -1, MoveUp and MoveRight always return false because
        /// no row or column is below it.
        /// </summary>
        private int noRows = -1;
        private int noCols = -1;
        BorderStyle border;
        Color borderColor;

        #endregion Private Members

        #region Constructors

        public CppSurfaceView(Form parent)
            : base(parent)
        {
            // Create the custom paint control...
            if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppSurfaceView", out cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ Surface View");
            }
            // Create it more!
            this.InitializeInput();

            // Set the size...
            this.Size = new System.Drawing.Size(240,200); 

            // These subscriptions are removed again in Dispose, which builds matching delegates to
            // the same handlers.
            Click += new EventHandler(CppSegment_Click);
            GotActive += new EventHandler(CppSurfaceView_GotActive);
            LostActive += new EventHandler(CppSurfaceView_LostActive);
        }

        public CppSurfaceView(CppControl parent)
            : base(parent)
        {
            // Create the custom paint control...
            if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppSurfaceView", out cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ Surface View");
            }
            // Create it more!
            this.InitializeInput();

            Click += new EventHandler(CppSegment_Click);
            GotActive += new EventHandler(CppSurfaceView_GotActive);
            LostActive += new EventHandler(CppSurfaceView_LostActive);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        ///  Event handler for the GotActive event.
        ///  Sets the correct variables in the C++ code, thus calling
        ///  events and repainting.
        /// </summary>
        /// <param name="sender">The object instance calling the method</param>
        /// <param name="e">Event data</param>
        public void CppSurfaceView_GotActive(object sender, EventArgs e)
        {
            // Activating also recolors the border with the foreground color, so focus is visible
            // without a separate repaint call.
            if (!IsActive)
            {
                IsActive = true;
            }
            BorderColor = foreRGB;
        }

        /// <summary>
        ///  Event handler for the LostActive event.
        ///  Sets the correct variables in the C++ code, thus calling events
        ///  and repainting.
        /// </summary>
        /// <param name="sender">The object instance calling the method</param>
        /// <param name="e">Event data</param>
        public void CppSurfaceView_LostActive(object sender, EventArgs e)
        {
            if (IsActive)
            {
                IsActive = false;
            }
            // Inactive state restores the default dim gray border.
            BorderColor = borderRGB;
        }

        #endregion Methods

        #region Accessors
        public BorderStyle Border
        {
            set
            {
                border = value;
                // While active, the native border is left as is and only the stored style changes;
                // it applies the next time the color or width is set.
                if (!IsActive)
                {
                    if (CppExternal.CppSetBorder(cppControl,
                        (int)border,
                        borderWidth,
                        borderColor.ToArgb()&0xffffff,
                        borderColor.ToArgb()&0xffffff) == 0)
                        throw new InvalidOperationException(
                        "Could not set border of C++ Surface View");
                }
            }
        }
        public Color BorderColor
        {
            set
            {
                borderColor = value;
                // The alpha byte is masked off, so the native side receives 0xRRGGBB; for example,
                // opaque DimGray 0xFF696969 becomes 0x696969.
                if (CppExternal.CppSetBorder(cppControl,
                    (int)border,
                    borderWidth,
                    borderColor.ToArgb()&0xffffff,
                    borderColor.ToArgb()&0xffffff) == 0)
                    throw new InvalidOperationException(
                    "Could not set border color of C++ Surface View");
            }
        }
        public int BorderWidth
        {
            set
            {
                borderWidth = value;
                if (CppExternal.CppSetBorder(cppControl,
                    (int)border,
                    borderWidth,
                    borderColor.ToArgb()&0xffffff,
                    borderColor.ToArgb()&0xffffff) == 0)
                    throw new InvalidOperationException("" +
                    "Could not set border width of C++ Surface View");
            }
        }
        /// <summary>
        /// Uses the active-element width and color in both branches; only the style switches
        /// between Fixed3D and None.
        /// </summary>
        public void ChangeActiveBorderColor()
        {
            if (IsActive)
            {
                if (CppExternal.CppSetBorder(cppControl,
                    (int)BorderStyle.BorderAll,
                    ActiveElementWidth,
                    ActiveElementColor.ToArgb()&0xffffff,
                    ActiveElementColor.ToArgb()&0xffffff) == 0)
                throw new InvalidOperationException(
                "Could not change active border of C++ Surface View");
            }
            else
            {
                if (CppExternal.CppSetBorder(cppControl,
                    (int)BorderStyle.BorderNone,
                    ActiveElementWidth,
                    ActiveElementColor.ToArgb()&0xffffff,
                    ActiveElementColor.ToArgb()&0xffffff) == 0)
                throw new InvalidOperationException(
                "Could not change active border of C++ Surface View");
            }
        }

        /// <summary>
        /// Event handler for Click events in the C++ code. Raises the
        /// SegmentClicked event with the clicked position and the
        /// global coordinates.
        /// 
        /// Also sets the IsActive when clicked by the user.
        /// </summary>
        /// <param name="sender">The object instance calling the method</param>
        /// <param name="e">Event data</param>
        private void CppSegment_Click(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                IsActive = true;
            }

            int position = -1;
            // Casts without checking, so the Click event must carry MouseEventArgs or this throws
            // InvalidCastException.
            int x = ((MouseEventArgs)e).X;
            int y = ((MouseEventArgs)e).Y;
            if (CppExternal.CppClickToPosition(this.cppControl, x, y,
                out position) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not set click at C++ Surface View");
            }

            if (onSegmentClicked != null)
            {
                // Control-relative coordinates are shifted by GlobalLocation so subscribers
                // receive global positions.
                onSegmentClicked(position, x + this.GlobalLocation.X,
                    y + this.GlobalLocation.Y);
            }
        }

        public bool CursorOn
        {
            set
            {
                if (CppExternal.CppSetCursorOn(this.cppControl, value) == 0)
                {
                    throw new InvalidOperationException("" +
                    "Could not enable/disable cursor of C++ Surface View");
                }
                // Turning the cursor on or off also resets the border color to match the active
                // state.
                if (IsActive)
                {
                    BorderColor = foreRGB;
                }
                else
                {
                    BorderColor = borderRGB;
                }
            }
        }

        public void GetGridCursor(ref int cursorValue)
        {
            int pos;
            if (CppExternal.CppGetCursor(this.cppControl, out pos) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not get cursor position of C++ Surface View");
            }
            cursorValue = pos;
        }

        public void SetGridCursor(int newVal)
        {
            if (CppExternal.CppSetCursor(this.cppControl, newVal) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not set cursor position of C++ Surface View");
            }
        }

        public void DoPaint()
        {
            if (CppExternal.CppDoPaint(this.cppControl) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not force paint of C++ Surface View");
            }
        }

        /// <summary>
        /// Zero sizes and counts are accepted; only negative values are rejected. Row and column
        /// counts are stored only after the native call succeeds.
        /// </summary>
        public void DefineGrid(float width, int columns,float height, int rows)
        {
            if (width < 0 || height < 0 || columns < 0 || rows < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (CppExternal.CppSetDimensions(this.cppControl, rows,
                columns, height, width) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not set definition of C++ Surface View");
            }
            noRows = rows;
            noCols = columns;
        }

        public void GetCoordinates(int cursorPosition, out int x, out int y)
        {
            if (cursorPosition < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (CppExternal.CppGetCoordinates(this.cppControl,
                cursorPosition, out x, out y) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not get position coordinates of C++ Surface View");
            }
        }

        public void GetExcluded(int cursorPosition, out bool on)
        {
            if (cursorPosition < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (CppExternal.GetExcluded(this.cppControl,
                cursorPosition, out on) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not get excluded of C++ Surface View");
            }
        }

        public void SetExcluded(int cursorPosition, bool on)
        {
            if (cursorPosition < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (CppExternal.CppSetMeasurementExcluded(this.cppControl,
                cursorPosition, on) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not set excluded of C++ Surface View");
            }
        }
        public void SetMeasurementValue(int corsorPosition, string value,
            CppExternal.StatusCategory smiley)
        {
            // A negative position is silently ignored here, unlike the other setters, which throw.
            if (corsorPosition < 0)
                return;
            if (CppExternal.CppSetMeasurementValue(this.cppControl,
                corsorPosition, value,
                smiley.ToString()) == 0)
            {
                throw new InvalidOperationException("" +
                "Could not set measurement value of C++ Surface View");
            }
        }

        public Color NodeColor {
            set {
                int tmp = value.ToArgb() & 0xffffff;
                if(CppExternal.CppSetNodeColor(this.cppControl,
                    tmp) == 0) {
                    throw new InvalidOperationException("" +
                        "Could not set node color, i.e. meas.state color of segment.");
                }
            }
        }
        #endregion Accessors

        #region IMultiline implementation

        public bool MoveDown()
        {
            int row;
            int col;
            GetRowCol(out row, out col);
            // Down lowers the row index, so row 0 is the bottom row; MoveUp raises it.
            row--;
            if (row >= 0)
            {
                // Only raises SegmentMoved; the cursor itself is not moved here, so a subscriber
                // has to call SetGridCursor.
                if (onSegmentMoved != null)
                    onSegmentMoved(row, col);
                return true;
            }

            return false;
        }

        public bool MoveUp()
        {
            int row;
            int col;
            GetRowCol(out row, out col);
            row++;
            if (row < noRows)
            {
                if (onSegmentMoved != null)
                    onSegmentMoved(row, col);
                return true;
            }

            return false;
        }

        public bool IsActiveTop
        {
            set
            {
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

        public void Return()
        {
            int position = -1;
            this.GetGridCursor(ref position);
            int x, y;
            GetCoordinates(position, out x, out y);
            if (onSegmentClicked != null)
            {
                // Both axes are offset by GlobalLocation, as in the click path.
                onSegmentClicked(position, x + this.GlobalLocation.X,
                    y + this.GlobalLocation.Y);
            }
        }

        public string GetTextLine(int lineNumber, int position)
        {
            return null;
        }
        #region IMulticolumn implementation
        public bool MoveRight()
        {
            int row;
            int col;
            GetRowCol(out row, out col);
            col++;
            if (col < noCols)
            {
                if (onSegmentMoved != null)
                    onSegmentMoved(row, col);
                return true;
            }
            return false;
        }

        public bool MoveLeft()
        {
            int row;
            int col;
            GetRowCol(out row, out col);
            col--;
            if (col >= 0)
            {
                if (onSegmentMoved != null)
                    onSegmentMoved(row, col);
                return true;
            }
            return false;
        }

        #endregion

        #endregion

        private void GetRowCol(out int row, out int col)
        {
            int cursorValue = 0;
            this.GetGridCursor(ref cursorValue);
            // The cursor packs the row in the high 16 bits and the column in the low 16 bits. For
            // example, 0x00030005 gives row 3 and column 5.
            row = cursorValue >> 16;
            // Shifting left and then arithmetically right sign-extends the low half, so 0xFFFF in
            // the low half reads as -1.
            col = (cursorValue << 16) >> 16;
        }
        #region Destructor

        ~CppSurfaceView()
        {
            Dispose(false);
        }
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The lock and the disposed flag make repeated or concurrent Dispose calls detach
            // handlers and call base Dispose only once.
            lock (this)
            {
                if (!this.disposed)
                {
                    // Remove event handlers                
                    this.Click -= new EventHandler(CppSegment_Click);
                    this.GotActive -= new EventHandler(CppSurfaceView_GotActive);
                    this.LostActive -= new EventHandler(CppSurfaceView_LostActive);

                    // Mark as disposed
                    this.disposed = true;

                    // Call the base class Dispose
                    base.Dispose(disposing);
                }
            }
        }

        #endregion
        #endregion

    }
}
