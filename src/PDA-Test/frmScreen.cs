/*
 * Walks the user through a series of display checks on a borderless 240x320 form. The checks are a
 * white screen, red, green, blue and black fills, white and black squares on gray for spotting
 * defect pixels, and a gray ramp. Load shows the white screen. Each tap, Enter press or timer tick
 * (when Global.LoopAll is set) then increments the shared counter, which the click handler
 * switches on to draw the next check. The eighth advance sets Global.TestPassed and closes the
 * form. Exceptions are logged with Global.AddLog and shown in a message box instead of being
 * rethrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDA_Test
{
    /// <summary>
    /// Class that defines the screen check screen.
    /// It defines the class constructor and subs to draw the screen.
    /// In debug mode it draws marker pixels in several colors.
    /// After each tap (or Enter) it shows the next check: full
    /// color screens, a white and a black square for defect
    /// pixels, and a gray intensity gradient.
    /// </summary>
    public class frmScreen : System.Windows.Forms.Form
    {
        // Define variables
        private int counter;
        /// <summary>
        /// Hidden on the first advance, then shown again in white with new text for steps 5, 6 and
        /// 7.
        /// </summary>
        private System.Windows.Forms.Label lblInstructions;
        /// <summary>
        /// Fires every 500 ms and calls the click handler. It is enabled only at load when
        /// Global.LoopAll is set and is stopped at step 8.
        /// </summary>
        private System.Windows.Forms.Timer timerLoopAll;
        /// <summary>
        /// Ensures the paint handler maximizes the window only once and leaves it alone on later
        /// repaints.
        /// </summary>
        private bool firstPaint = true;

        // Class constructor
        public frmScreen()
        {
            InitializeComponent();
            Application.DoEvents();
        }

        // Clean up any resources being used.
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }
        
        private void frmScreen_Paint(object sender, PaintEventArgs e)
        {
            // Maximize after first paint so InitializeComponent can work correctly.
            if (firstPaint)
            {
                // Clearing the flag right after matters because maximizing triggers another paint,
                // which must not re-run this block.
                WindowState = FormWindowState.Maximized;
                firstPaint = false;
            }
        }
        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.lblInstructions = new System.Windows.Forms.Label();
            this.timerLoopAll = new System.Windows.Forms.Timer();
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new System.Drawing.Point(0, 16);
            this.lblInstructions.Size = new System.Drawing.Size(240, 32);
            this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timerLoopAll
            // 
            this.timerLoopAll.Interval = 500;
            this.timerLoopAll.Tick += new System.EventHandler(this.timerLoopAll_Tick);
            // 
            // frmScreen
            // 
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.lblInstructions);
            this.Text = "Test Screen";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
            this.Click += new System.EventHandler(this.frmScreen_Click);
            this.Load += new System.EventHandler(this.frmScreen_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmScreen_Paint);
        }
        #endregion

        private void frmScreen_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Check all screen pixels
                counter = 0;
                // With the counter at 0 the white screen acts as step 0, so the first advance
                // lands on case 1 (red).
                this.BackColor = Color.FromArgb(255, 255, 255);
                lblInstructions.Text = "Tap screen to change color, and\ncheck that all pixels are same color.";
                // Pixels drawn through CreateGraphics are not kept by the form, so it is shown,
                // raised and painted before the markers are drawn on top.
                Show();
                BringToFront();
                Refresh();

                // Draw failing pixels
                Brush myColor = new SolidBrush(Color.FromArgb(0, 255, 255));
                // Draws cyan, magenta, yellow and black markers at x=100, y=100/140/180/220;
                // FailingPixelsOn then adds four more at x=140.
                FailingPixels(myColor, 100, 100);
                myColor = new SolidBrush(Color.FromArgb(255, 0, 255));
                FailingPixels(myColor, 100, 140);
                myColor = new SolidBrush(Color.FromArgb(255, 255, 0));
                FailingPixels(myColor, 100, 180);
                myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                FailingPixels(myColor, 100, 220);

                // Draw positive 4 pixels
                FailingPixelsOn();

                // Dispose temp colors
                myColor.Dispose();

                // Loop to exit?
                if (Global.LoopAll) timerLoopAll.Enabled = true;
            }
            catch (Exception e1)
            {
                // The error is logged in two lines, a heading and then the message.
                Global.AddLog("- Graphics Exception:");
                Global.AddLog("   Error: " + e1.Message);

                MessageBox.Show("Exception occurred during testing screen.\r\nError: " + e1.Message, "Error in frmScreen",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Drives the whole sequence: each call increments the counter and draws the matching step.
        /// Once the counter passes 8 no case matches and nothing changes.
        /// </summary>
        private void frmScreen_Click(object sender, System.EventArgs e)
        {
            try
            {
                // 'Clear' instruction label
                lblInstructions.Visible = false;

                // Counter
                counter = counter + 1;

                // Starts as a black brush so the Dispose after the switch has an object in every
                // case, including 4 and 8, which assign none.
                Brush myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                switch (counter)
                {
                    case 1:
                        this.BackColor = Color.FromArgb(255, 0, 0);
                        // Lets the new background repaint first; markers drawn before that repaint
                        // would be erased by it.
                        Application.DoEvents();
                        // Draw
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        FailingPixels(myColor, 100, 100);
                        FailingPixels(myColor, 100, 220);
                        FailingPixelsOn();
                        break;

                    case 2:
                        this.BackColor = Color.FromArgb(0, 255, 0);
                        Application.DoEvents();
                        // Draw
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        // The black marker sits at y=150 here and at y=200 in the blue step,
                        // against y=100 in the red step.
                        FailingPixels(myColor, 100, 150);
                        FailingPixels(myColor, 100, 220);
                        FailingPixelsOn();
                        break;

                    case 3:
                        this.BackColor = Color.FromArgb(0, 0, 255);
                        Application.DoEvents();
                        // Draw
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        FailingPixels(myColor, 100, 200);
                        FailingPixels(myColor, 100, 220);
                        FailingPixelsOn();
                        break;

                    case 4:
                        this.BackColor = Color.FromArgb(0, 0, 0);
                        Application.DoEvents();
                        // Draw
                        FailingPixelsOn();
                        break;

                    case 5:
                        // Check defect pixels from white and black
                        this.BackColor = Color.FromArgb(128, 128, 128);
                        Application.DoEvents();
                        Graphics g1 = this.CreateGraphics();
                        myColor = new SolidBrush(Color.FromArgb(255, 255, 255));
                        // Fills rows 60 through 238 (y=60, height 179), using the form's Left as x
                        // and its Width as width.
                        g1.FillRectangle(myColor, Left, 60, Width, 179);
                        g1.Dispose();
                        // Draw failing pixels
                        myColor = new SolidBrush(Color.FromArgb(0, 255, 255));
                        FailingPixels(myColor, 100, 100);
                        myColor = new SolidBrush(Color.FromArgb(255, 0, 255));
                        FailingPixels(myColor, 100, 140);
                        myColor = new SolidBrush(Color.FromArgb(255, 255, 0));
                        FailingPixels(myColor, 100, 180);
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        FailingPixels(myColor, 100, 220);
                        FailingPixelsOn();
                        // The label is shown after the square is drawn, so its text is painted
                        // over the square.
                        lblInstructions.Text = "Check for defect pixels in white\nsquare. Max 2 defects allowed.";
                        lblInstructions.ForeColor = Color.White;
                        lblInstructions.Show();
                        Application.DoEvents();
                        break;

                    case 6:
                        // Check defect pixels from white and black
                        this.BackColor = Color.FromArgb(128, 128, 128);
                        Application.DoEvents();
                        Graphics g2 = this.CreateGraphics();
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        // Uses the same rectangle as step 5, filled black instead of white.
                        g2.FillRectangle(myColor, Left, 60, Width, 179);
                        g2.Dispose();
                        FailingPixelsOn();
                        lblInstructions.Text = "Check for defect pixels in black\nsquare. Max 2 defects allowed.";
                        lblInstructions.ForeColor = Color.White;
                        lblInstructions.Show();
                        Application.DoEvents();
                        break;

                    case 7:
                        // Draw gradient
                        this.BackColor = Color.FromArgb(0, 0, 0);
                        Application.DoEvents();
                        Graphics g3 = this.CreateGraphics();
                        Pen myPen = new Pen(Color.FromArgb(50, 50, 50));
                        int n;
                        // Draws 256 rows, one per gray level: row n = Height - 256 + a. With
                        // Height 320, a=0 (black) lands on y=64 and a=255 (white) on y=319, the
                        // bottom row.
                        for (int a = 0; a <= 255; a++)
                        {
                            n = this.Height - 255 - 1 + a;
                            myPen.Color = Color.FromArgb(a, a, a);
                            g3.DrawLine(myPen, this.Left, n, this.Width, n);
                        }
                        // Dispose Pen
                        myPen.Dispose();
                        g3.Dispose();

                        // Draw failing pixels
                        myColor = new SolidBrush(Color.FromArgb(0, 255, 255));
                        FailingPixels(myColor, 100, 100);
                        myColor = new SolidBrush(Color.FromArgb(255, 0, 255));
                        FailingPixels(myColor, 100, 140);
                        myColor = new SolidBrush(Color.FromArgb(255, 255, 0));
                        FailingPixels(myColor, 100, 180);
                        myColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                        FailingPixels(myColor, 100, 220);
                        FailingPixelsOn();
                        lblInstructions.Text = "Check for smooth intensity change,\nand no colors visible.";
                        lblInstructions.ForeColor = Color.White;
                        lblInstructions.Show();
                        Application.DoEvents();
                        break;
                        
                    case 8:
                        // Exit
                        timerLoopAll.Enabled = false;
                        // The timer is stopped first so it cannot call this handler again while
                        // the form closes.
                        Global.TestPassed = true;
                        Close();
                        break;
                }
                myColor.Dispose();
            }
            catch (Exception e1)
            {
                Global.AddLog("- Exception:");
                Global.AddLog("   Error: " + e1.Message);

                MessageBox.Show("Exception occurred during testing screen.\r\nError: " + e1.Message, "Error in frmScreen",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private void timerLoopAll_Tick(object sender, System.EventArgs e)
        {
            // Reuses the click handler, so with LoopAll set the eight steps advance unattended and
            // close after 8 ticks, about 4 seconds.
            frmScreen_Click(this, e);
        }
        private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only plain Enter advances; Shift+Enter and every
            // other key are ignored.
            if (e.KeyData == System.Windows.Forms.Keys.Enter)
            {
                frmScreen_Click(this, e);
            }
        }
        /// <summary>
        /// Draws one 1x1 marker in client coordinates, but only when Global.DebugMode is set. In
        /// normal runs it returns at once, without even calling DoEvents.
        /// </summary>
        private void FailingPixels(Brush myColor, Int32 Xpos, Int32 Ypos)
        {
            // Draw pixel if allowed
            if (!Global.DebugMode) return;

            // Negative coordinates skip the drawing, but DoEvents still runs.
            if (Xpos >= 0 && Ypos >= 0)
            {
                Graphics g = this.CreateGraphics();
                g.FillRectangle(myColor, Xpos, Ypos, 1, 1);
                g.Dispose();
            }
            Application.DoEvents();
        }
        /// <summary>
        /// Draws the fixed red, green, blue and white markers at x=140, y=100/140/180/220. Each
        /// step calls it after its background is in place.
        /// </summary>
        private void FailingPixelsOn()
        {
            // Draw 4 failing pixels
            Brush myColor = new SolidBrush(Color.FromArgb(255, 0, 0));
            FailingPixels(myColor, 140, 100);
            myColor = new SolidBrush(Color.FromArgb(0, 255, 0));
            FailingPixels(myColor, 140, 140);
            myColor = new SolidBrush(Color.FromArgb(0, 0, 255));
            FailingPixels(myColor, 140, 180);
            myColor = new SolidBrush(Color.FromArgb(255, 255, 255));
            FailingPixels(myColor, 140, 220);
            myColor.Dispose();

        }
    }
}
