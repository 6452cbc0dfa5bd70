/*
 * Runs a full-screen display check that the user steps through by tapping the screen or pressing
 * Enter. A counter picks the next stage on each tap: white, red, green, blue and black fills, then
 * a grey ramp from black to white drawn across the bottom 256 rows, and the next tap closes the
 * form. Each stage is logged to the shared test report as information. `DeadPixelTest.Run` shows
 * the form modally and returns once it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
    /// <summary>
    /// Dialog for LCD test
    /// </summary>
    internal sealed class DeadPixelTestForm : Form
    {
        /// <summary>
        /// Counts taps handled so far and chooses the next stage: 0–4 are solid fills, 5 draws the
        /// ramp, and 6 closes the form.
        /// </summary>
        private int counter;
        /// <summary>
        /// Set in the constructor and cleared by the first Paint, so the form is maximized only
        /// once.
        /// </summary>
        private bool firstPaint;
        private ITestReport testReport;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeadPixelTestForm(ITestReport testReport)
        {
            InitializeComponent();

            this.testReport = testReport;

            this.firstPaint = true;
            this.counter = 0;
        }

        private void frmScreen_Load(object sender, System.EventArgs e)
        {
            this.testReport.Log(TestResult.Information, "Dead pixel test started");
        }

        private void frmScreen_Click(object sender, System.EventArgs e)
        {
            switch (this.counter)
            {
                case 0:
                    // The instruction text is hidden so that it does not cover the solid colour
                    // fills.
                    this.lblInstructions.Visible = false;

                    this.testReport.Log(TestResult.Information, "Showing white screen");
                    this.BackColor = System.Drawing.Color.White;
                    break;

                case 1:
                    this.testReport.Log(TestResult.Information, "Showing red screen");
                    this.BackColor = System.Drawing.Color.Red;
                    break;

                case 2:
                    this.testReport.Log(TestResult.Information, "Showing green screen");
                    this.BackColor = System.Drawing.Color.Green;
                    break;

                case 3:
                    this.testReport.Log(TestResult.Information, "Showing blue screen");
                    this.BackColor = System.Drawing.Color.Blue;
                    break;

                case 4:
                    this.testReport.Log(TestResult.Information, "Showing black screen");
                    this.BackColor = System.Drawing.Color.Black;
                    break;

                case 5:
                    this.testReport.Log(TestResult.Information, "Showing black->white gradient");

                    // Gradiation check                
                    Graphics g = CreateGraphics();
                    Pen p = new Pen(Color.FromArgb(50, 50, 50));
                    for (int i = 0; i < 256; ++i)
                    {
                        // Draws rows from y = Height − 256 up to Height − 1. For example, i = 0
                        // gives a black row 256 pixels above the bottom, and i = 255 gives a white
                        // bottom row.
                        int y = Height - 255 - 1 + i;

                        // The pen's starting colour is replaced before every line, so each row
                        // gets its own grey level equal to i.
                        p.Color = Color.FromArgb(i, i, i);
                        g.DrawLine(p, 0, y, Width, y);
                    }
                    p.Dispose();
                    g.Dispose();

                    this.lblInstructions.Text = "Check for smooth intensity change\nand no colors visible";
                    // White text is chosen because the background is still black from the previous
                    // stage.
                    this.lblInstructions.ForeColor = Color.White;
                    this.lblInstructions.Visible = true;
                    break;
                case 6:
                    this.testReport.Log(TestResult.Information, "Dead pixel test completed");
                    this.Close();
                    break;
            }
            // Increments after every stage, including the closing one, so each tap advances
            // exactly one step.
            counter++;
        }

        private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only Enter advances the test. Marking it handled stops further processing, and the
            // key event is passed on as the click's event args.
            if (e.KeyData == System.Windows.Forms.Keys.Enter)
            {
                e.Handled = true;
                frmScreen_Click(this, e);
            }
        }

        private void frmScreen_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Maximizing is done on the first paint instead of in the constructor. Together with
            // the borderless style, this lets the colours fill the screen.
            if (firstPaint)
            {
                // Maximize the window on the first paint event
                this.WindowState = FormWindowState.Maximized;
                this.firstPaint = false;
            }
        }

        #region Windows Form Designer generated code


        private System.Windows.Forms.Label lblInstructions;

        /// <summary>
        /// The form is borderless with no control box, so taps and Enter are its only controls. It
        /// starts with a white background and shows the instruction label until the first tap.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInstructions = new System.Windows.Forms.Label();
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new System.Drawing.Point(8, 16);
            this.lblInstructions.Size = new System.Drawing.Size(224, 32);
            this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblInstructions.Text = "Tap screen to change color\nand check that all pixels are the same color";
            // 
            // frmScreen
            // 
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.lblInstructions);
            this.Text = "Test Screen";
            this.KeyDown += new KeyEventHandler(this.KeyDown_Click);
            this.Click += new System.EventHandler(this.frmScreen_Click);
            this.Load += new System.EventHandler(this.frmScreen_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmScreen_Paint);

            this.BackColor = System.Drawing.Color.White;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Perform a dead-pixel check.
    /// The screen is placed in full screen mode and 
    /// the user taps it repeatedly to test pixels and the 
    /// backlight
    /// </summary>
	internal sealed class DeadPixelTest : ITestCaseImpl
    {
        #region ITestCase Members

        public string Name
        {
            get { return "Dead pixel"; }
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback)
        {
            DeadPixelTestForm deadPixelTest = new DeadPixelTestForm(testReport);
            // Blocks until the form closes itself after the final tap.
            deadPixelTest.ShowDialog();
        }

        #endregion
    }
}
