/*
 * Shows logging graphs drawn by a native control, with a time cursor over them. Draw passes the
 * data array to the native side and reads from it the number of max/min pairs and the base
 * interval, which define a time span of (pairs - 1) * baseInterval across pixels 0 to Width - 1.
 * The cursor is moved by SetCursor, by a mouse click, or in freeze mode by the left and right
 * arrow keys, and clicks and key releases report the cursor time through MouseClick. Call Draw
 * first, since every time-pixel conversion depends on the values it sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppLoggingOverview : CppControl
    {
        public CppLoggingOverview(System.Windows.Forms.Form parent)
            : base(parent)
        {
            // Creating the native control must succeed before the handlers and input are set up.
            if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppLoggingOverview", out cppControl) == 0)
                throw new InvalidOperationException("Could not create C++ logging overview control");
            ActivePossible = true;
            Click += new EventHandler(Mouse_Click);
            GotActive += new System.EventHandler(gotActive);
            LostActive += new EventHandler(lostActive);
            KeyDown += new KeyEventHandler(keyDown);
            KeyUp += new KeyEventHandler(keyUp);
            InitializeInput();
        }

        public CppLoggingOverview(CppControl parent)
            : base(parent)
        {
            if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppLoggingOverview", out cppControl) == 0)
                throw new InvalidOperationException("Could not create C++ logging overview control");
            ActivePossible = true;
            Click += new EventHandler(Mouse_Click);
            GotActive += new System.EventHandler(gotActive);
            LostActive += new EventHandler(lostActive);
            KeyDown += new KeyEventHandler(keyDown);
            KeyUp += new KeyEventHandler(keyUp);
            InitializeInput();
        }
        
        // Draw

        public void SetGraphColor(int graph, Color color)
        {
            if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0xffffff) == 0)
                throw new InvalidOperationException("Could not set graph color of C++ profile control");
        }

        /// <summary>
        /// Colour i goes to graph i, for as many colours as the array holds.
        /// </summary>
        public override void SetGraphColors(Color [] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                SetGraphColor(i, colors[i]);
            }
        }

        public void Draw(short[] overview)
        {
            // overview[1] holds one less than the number of pairs and overview[3] the base
            // interval; both are read before the native call.
            noMaxMinPairs = (short)(overview[1]+1);
            baseInterval = overview[3];
            if (CppExternal.CppDraw(cppControl, overview) == 0)
                throw new InvalidOperationException("Could not set graph of C++ CppLoggingOverview control");
        }

        public void ReDraw()
        {
            if (CppExternal.CppRedraw(cppControl) == 0)
                throw new InvalidOperationException("Could not redraw C++ profile control");
        }

        public void Reset()
        {
            if (CppExternal.CppReset(cppControl) == 0)
                throw new InvalidOperationException("Could not set graph of C++ CppLoggingOverview control");
        }
        
        // Cursor

        public void SetCursor(int time)
        {
            this.time = time;
            // Converts time to a pixel: with 101 pairs, baseInterval 10 and Width 201, time 500
            // gives 500 / 1000 * 200 = 100.
            xPos = (short)System.Math.Round((double)time / (double)(baseInterval * (noMaxMinPairs - 1)) * (Width - 1));
            SetCursor();
        }

        private void SetCursor()
        {
            // Only time is sent to the native side; xPos stays local.
            if (CppExternal.CppSetCursor(cppControl, time) == 0)
                throw new InvalidOperationException("Could not set cursor of C++ profile control");
        }

        private void ShowCursor(bool showCursor)
        {
            if (CppExternal.CppShowCursor(cppControl, showCursor) == 0)
                throw new InvalidOperationException("Could not set show cursor of C++ profile control");
        }

        // Freeze

        private bool freezeMode = false;
        public bool FreezeMode
        {
            set
            {
                freezeMode = value;
                if (freezeMode)
                {
                    // Freezing puts the cursor at the right edge, the end of the span, e.g. 100 *
                    // 10 = 1000 for the values above.
                    xPos = (short)(Width - 1);
                    time = (int)System.Math.Round((double)xPos / (double)(Width - 1) * (noMaxMinPairs - 1) * baseInterval);
                    SetCursor();
                }
            }
        }

        /// <summary>
        /// Write-only; marks the native cursor as active or not.
        /// </summary>
        private bool ActiveCursor
        {
            set
            {
                if (CppExternal.CppSetActiveCursor(cppControl, value) == 0)
                    throw new InvalidOperationException("Could not set active cursor of C++ profile control");
            }
        }

        private void Mouse_Click(object sender, System.EventArgs e)
        {
            IsActive = true;
            ActiveCursor = true;
            // Inverse of SetCursor(int): X = 50 with the values above gives 50 / 200 * 100 * 10 =
            // 250.
            xPos = (short)((System.Windows.Forms.MouseEventArgs)e).X;
            time = (int)System.Math.Round((double)xPos / (double)(Width - 1) * (noMaxMinPairs - 1) * baseInterval);
            SetCursor();
            // MouseClick reports the time, not the pixel.
            if (MouseClick != null)
                MouseClick(sender, time);
        }

        private void gotActive(object sender, System.EventArgs e)
        {
            // Outside freeze mode a change of active state changes nothing here.
            if (freezeMode)
            {
                IsActive = true;
                ActiveCursor = true;
            }
        }

        private void lostActive(object sender, System.EventArgs e)
        {
            if (freezeMode)
            {
                IsActive = false;
                ActiveCursor = false;
            }
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            if (freezeMode)
            {
                if (e.KeyData == (Keys)Constants.VK_RIGHT)
                {
                    // Each right arrow moves by the larger of baseInterval and the logging period,
                    // clamped to the end of the span.
                    time += Math.Max(baseInterval, (int)loggingPeriod);
                    time = Math.Min(time, (noMaxMinPairs - 1) * baseInterval);
                    xPos = (short)System.Math.Round((double)time / (double)(baseInterval * (noMaxMinPairs - 1)) * (Width - 1));
                    SetCursor();
                }
                else if (e.KeyData == (Keys)Constants.VK_LEFT)
                {
                    time -= Math.Max(baseInterval, (int)loggingPeriod);
                    // Clamped at zero.
                    time = Math.Max(time, 0);
                    xPos = (short)System.Math.Round((double)(time - baseInterval) / (double)(baseInterval * (noMaxMinPairs - 1)) * (Width - 1));
                    SetCursor();
                }
            }
        }

        private void keyUp(object sender, KeyEventArgs e)
        {
            if (freezeMode)
            {
                // Listeners get the new time when an arrow key is released, not on each KeyDown
                // repeat.
                if (e.KeyData == (Keys)Constants.VK_LEFT || e.KeyData == (Keys)Constants.VK_RIGHT)
                { 
                    if (MouseClick != null)
                        MouseClick(sender, time);
                }
            }
        }

        /// <summary>
        /// Set from outside and used only as the arrow-key step.
        /// </summary>
        private double loggingPeriod;
        public double LoggingPeriod
        {
            set
            {
                loggingPeriod = value;
            }
        }

        // Total

        private bool totalSelected = false;
        public bool TotalSelected
        {
            set
            {
                // Selecting the total hides the cursor and disables the control; clearing it shows
                // and enables them again.
                totalSelected = value;
                ShowCursor(!totalSelected);
                Enabled = !totalSelected;
            }
        }

        public delegate void MouseClickEventHandler(object sender, int time);
        public event MouseClickEventHandler MouseClick;

        /// <summary>
        /// Set by Draw; zero until then.
        /// </summary>
        private short noMaxMinPairs;
        private short baseInterval;
        /// <summary>
        /// Cursor position in pixels and its time; every cursor change updates both.
        /// </summary>
        private short xPos;
        private int time;

        #region Dispose
        private bool disposed;
        /// <summary>
        /// Handlers are removed only on the first call with disposing true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Click -= new EventHandler(Mouse_Click);
                    GotActive -= new System.EventHandler(gotActive);
                    LostActive -= new EventHandler(lostActive);
                    KeyDown -= new KeyEventHandler(keyDown);
                    KeyUp -= new KeyEventHandler(keyUp);
                }
                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
