/*
 * Checks the keypad with a form that shows one read-only text box for each key under test.
 * Pressing a listed key hides its box, and every press except the backlight key is shown in the
 * info label and logged as Information, as is every release. Done passes the test only if no text
 * box is still visible, logs the outcome and closes the form. KeypadTest.Run opens the form
 * modally, so the test ends when Done is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
    /// <summary>
    /// User interface for the keypad test
    /// </summary>
    internal sealed class KeypadTestForm : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public KeypadTestForm(ITestReport testReport)
        {
            InitializeComponent();

            this.testReport = testReport;
        }

        // Event handlers
        private void frmKeyboard_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Every key is marked handled, so the control with focus does no further processing of
            // it.
            e.Handled = true;

            // Both sides are cast to int because e.KeyData includes modifier bits, so the
            // backlight key pressed with a modifier held does not match and is treated as an
            // ordinary key.
            const Keys backlight = Keys.F21; // Backlight toggle key

            // For the backlight key, a press neither hides a marker nor is logged. Its release is
            // still logged by the KeyUp handler.
            if ((int)e.KeyData != (int)backlight) // Handle all but back light keys
            {
                // Keys not listed here are still shown and logged but hide nothing.
                switch (e.KeyData)
                {
                    // The cases match the whole KeyData value, so Shift+Left does not match
                    // Keys.Left and leaves its box visible, though it is still logged below.
                    case Keys.Left:     this.txtLeft.Visible = false; break;
                    case Keys.Right:    this.txtRight.Visible = false; break;
                    case Keys.Up:       this.txtUp.Visible = false; break;
                    case Keys.Down:     this.txtDown.Visible = false; break;
                    case Keys.Enter:    this.txtEnter.Visible = false; break;
                    case Keys.Back:     this.txtBack.Visible = false; break;
                    case Keys.F5:       this.txtF5.Visible = false; break;
                    case Keys.F6:       this.txtF6.Visible = false; break;
                    case Keys.F7:       this.txtF7.Visible = false; break;
                    case Keys.F8:       this.txtF8.Visible = false; break;
                    case Keys.F9:       this.txtF9.Visible = false; break;
                    case Keys.F10:      this.txtF10.Visible = false; break;
                }

                // Keys.ToString gives the enum name, e.g. "Key pressed: F5", or a flag list such
                // as "Left, Shift" when a modifier is held.
                string keyInfo = "Key pressed: " + e.KeyData.ToString();
                this.lblInfo.Text = keyInfo;
                this.testReport.Log(TestResult.Information, keyInfo);
            }
        }

        private void frmKeyboard_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            e.Handled = true;

            string keyInfo = "Key released: " + e.KeyData.ToString();
            this.lblInfo.Text = keyInfo;
            this.testReport.Log(TestResult.Information, keyInfo);
        }

        private void btnDone_Click(object sender, System.EventArgs e)
        {
            // Starts as passed and turns false at the first text box found still visible, e.g. if
            // only F8 was never pressed, its box stays visible and the result is a warning.
            bool passed = true;

            // Look for any key that has not been hidden
            foreach( Control control in this.Controls )
            {
                // Only direct children of the form are scanned, and every text box among them is a
                // key marker, so a text box added to the form later would also have to be hidden
                // for a pass.
                if( control is TextBox)
                {
                    if( control.Visible)
                    {
                        passed = false;
                        break;
                    }
                }
            }

            if( passed)
            {
                this.testReport.Log(TestResult.Passed, "All keys pressed");
            }
            else
            {
                // Missed keys are reported as a warning, not a failure.
                this.testReport.Log(TestResult.Warning, "Not all keys were pressed");
            }

            // Closing the form ends ShowDialog in KeypadTest.Run.
            Close();
        }

        private KeypadTestForm()
        {
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code


        private System.Windows.Forms.Button btnDone;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.TextBox txtUp;
        private System.Windows.Forms.TextBox txtDown;
        private System.Windows.Forms.TextBox txtLeft;
        private System.Windows.Forms.TextBox txtRight;
        private System.Windows.Forms.TextBox txtEnter;
        private System.Windows.Forms.TextBox txtBack;
        private System.Windows.Forms.TextBox txtF9;
        private System.Windows.Forms.TextBox txtF10;
        private System.Windows.Forms.TextBox txtF6;
        private System.Windows.Forms.TextBox txtF5;
        private System.Windows.Forms.TextBox txtF7;
        private System.Windows.Forms.TextBox txtF8;

        /// <summary>
        /// Set once by the public constructor and used by all three handlers to log into the same
        /// report.
        /// </summary>
        ITestReport testReport;

        /// <summary>
        /// Each key text box and the form route KeyDown and KeyUp to the same handlers, because key
        /// events go to whichever control has focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDone = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.txtUp = new System.Windows.Forms.TextBox();
            this.txtDown = new System.Windows.Forms.TextBox();
            this.txtLeft = new System.Windows.Forms.TextBox();
            this.txtRight = new System.Windows.Forms.TextBox();
            this.txtEnter = new System.Windows.Forms.TextBox();
            this.txtBack = new System.Windows.Forms.TextBox();
            this.txtF9 = new System.Windows.Forms.TextBox();
            this.txtF10 = new System.Windows.Forms.TextBox();
            this.txtF6 = new System.Windows.Forms.TextBox();
            this.txtF5 = new System.Windows.Forms.TextBox();
            this.txtF7 = new System.Windows.Forms.TextBox();
            this.txtF8 = new System.Windows.Forms.TextBox();
            // 
            // btnDone
            // 
            this.btnDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.btnDone.Location = new System.Drawing.Point(160, 264);
            this.btnDone.Size = new System.Drawing.Size(64, 24);
            this.btnDone.Text = "Done";
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            this.btnDone.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.btnDone.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular);
            this.lblInfo.Location = new System.Drawing.Point(8, 276);
            this.lblInfo.Size = new System.Drawing.Size(152, 24);
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new System.Drawing.Point(8, 8);
            this.lblInstructions.Size = new System.Drawing.Size(224, 32);
            this.lblInstructions.Text = "Keys disappear from the display\nas they are pressed";
            this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtUp
            // 
            this.txtUp.Location = new System.Drawing.Point(88, 56);
            this.txtUp.Multiline = true;
            this.txtUp.ReadOnly = true;
            this.txtUp.Size = new System.Drawing.Size(56, 24);
            this.txtUp.Text = "Up";
            this.txtUp.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtUp.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtUp.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtDown
            // 
            this.txtDown.Location = new System.Drawing.Point(88, 120);
            this.txtDown.Multiline = true;
            this.txtDown.ReadOnly = true;
            this.txtDown.Size = new System.Drawing.Size(56, 24);
            this.txtDown.Text = "Down";
            this.txtDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtDown.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtDown.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtLeft
            // 
            this.txtLeft.Location = new System.Drawing.Point(56, 88);
            this.txtLeft.Multiline = true;
            this.txtLeft.ReadOnly = true;
            this.txtLeft.Size = new System.Drawing.Size(56, 24);
            this.txtLeft.Text = "Left";
            this.txtLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtLeft.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtLeft.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtRight
            // 
            this.txtRight.Location = new System.Drawing.Point(120, 88);
            this.txtRight.Multiline = true;
            this.txtRight.ReadOnly = true;
            this.txtRight.Size = new System.Drawing.Size(56, 24);
            this.txtRight.Text = "Right";
            this.txtRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtRight.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtRight.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtEnter
            // 
            this.txtEnter.Location = new System.Drawing.Point(160, 128);
            this.txtEnter.Multiline = true;
            this.txtEnter.ReadOnly = true;
            this.txtEnter.Size = new System.Drawing.Size(56, 24);
            this.txtEnter.Text = "Return";
            this.txtEnter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtEnter.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtEnter.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtBack
            // 
            this.txtBack.Location = new System.Drawing.Point(16, 128);
            this.txtBack.Multiline = true;
            this.txtBack.ReadOnly = true;
            this.txtBack.Size = new System.Drawing.Size(56, 24);
            this.txtBack.Text = "Back";
            this.txtBack.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtBack.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtBack.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF9
            // 
            this.txtF9.Location = new System.Drawing.Point(16, 48);
            this.txtF9.Multiline = true;
            this.txtF9.ReadOnly = true;
            this.txtF9.Size = new System.Drawing.Size(56, 24);
            this.txtF9.Text = "F9";
            this.txtF9.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF9.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF9.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF10
            // 
            this.txtF10.Location = new System.Drawing.Point(160, 48);
            this.txtF10.Multiline = true;
            this.txtF10.ReadOnly = true;
            this.txtF10.Size = new System.Drawing.Size(56, 24);
            this.txtF10.Text = "F10";
            this.txtF10.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF10.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF10.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF6
            // 
            this.txtF6.Location = new System.Drawing.Point(88, 160);
            this.txtF6.Multiline = true;
            this.txtF6.ReadOnly = true;
            this.txtF6.Size = new System.Drawing.Size(56, 24);
            this.txtF6.Text = "F6";
            this.txtF6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF6.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF6.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF5
            // 
            this.txtF5.Location = new System.Drawing.Point(16, 168);
            this.txtF5.Multiline = true;
            this.txtF5.ReadOnly = true;
            this.txtF5.Size = new System.Drawing.Size(56, 24);
            this.txtF5.Text = "F5";
            this.txtF5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF5.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF5.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF7
            // 
            this.txtF7.Location = new System.Drawing.Point(160, 168);
            this.txtF7.Multiline = true;
            this.txtF7.ReadOnly = true;
            this.txtF7.Size = new System.Drawing.Size(56, 24);
            this.txtF7.Text = "F7";
            this.txtF7.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF7.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF7.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF8
            // 
            this.txtF8.Location = new System.Drawing.Point(88, 224);
            this.txtF8.Multiline = true;
            this.txtF8.ReadOnly = true;
            this.txtF8.Size = new System.Drawing.Size(56, 24);
            this.txtF8.Text = "F8";
            this.txtF8.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtF8.KeyDown += new KeyEventHandler(this.frmKeyboard_KeyDown);
            this.txtF8.KeyUp += new KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // TestForm
            // 
            this.ClientSize = new System.Drawing.Size(234, 295);
            this.ControlBox = false;
            this.Controls.Add(this.txtF8);
            this.Controls.Add(this.txtF7);
            this.Controls.Add(this.txtF5);
            this.Controls.Add(this.txtF6);
            this.Controls.Add(this.txtF10);
            this.Controls.Add(this.txtF9);
            this.Controls.Add(this.txtBack);
            this.Controls.Add(this.txtEnter);
            this.Controls.Add(this.txtRight);
            this.Controls.Add(this.txtLeft);
            this.Controls.Add(this.txtDown);
            this.Controls.Add(this.txtUp);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnDone);
            this.Text = "Keypad test";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(frmKeyboard_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(frmKeyboard_KeyUp);
        }

        #endregion
    }

	/// <summary>
	/// Runs the keypad check as a named test case that writes its results into the report passed to
	/// Run.
	/// </summary>
	internal sealed class KeypadTest : ITestCaseImpl
	{
        #region ITestCase Members

        public string Name
        {
            get { return "Keypad"; }
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback)
        {
            KeypadTestForm f = new KeypadTestForm(testReport);
            // Blocks until Done closes the form.
            f.ShowDialog();
        }


        #endregion
    }
}
