/*
 * Provides a backlight self-test: a dialog with a 0–100 slider that writes the chosen level to the
 * current user's backlight registry settings and logs each attempt. Each slider change scales the
 * percentage to the registry's 0–127 range, writes the on and dim levels, signals a named event,
 * and reports passed or failed to the shared test report. `BacklightTest.Run` creates the dialog
 * and blocks in `ShowDialog` until Done closes it.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using Microsoft.Win32;

using PRIROLOR.Platform.Utility.Win32;


namespace PRIROLOR.BasicEnv.Tools
{
    /// <summary>
    /// Dialog for backlight test
    /// </summary>
    internal sealed class BacklightTestForm : Form
    {
        /// <summary>
        /// Receives one log entry per slider change, including the change made at construction.
        /// </summary>
        ITestReport testReport;

        /// <summary>
        /// Constructor
        /// </summary>
        public BacklightTestForm(ITestReport testReport)
        {
            InitializeComponent();

            this.testReport = testReport;
            
            // Setting the slider's value after `InitializeComponent` has hooked `ValueChanged`
            // means the handler can run here as well as in the explicit call below.
            BacklightLevelTrackBar.Value = 100;
            // The explicit call makes sure the starting level is written and the percentage label
            // is filled in before the dialog is shown.
            BacklightLevelTrackBar_ValueChanged(this, EventArgs.Empty);

        }

        private void BacklightLevelTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // The slider runs from 0 to 100, so the value is read as a percentage.
            int intensity = this.BacklightLevelTrackBar.Value;
            try
            {
                // The key is opened writable. Any exception while opening it, writing values or
                // signalling is caught below and logged as a failure.
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("ControlPanel\\BackLight", true))
                {
                    // Integer scaling from percent to 0–127, truncating: 100 gives 127, 50 gives
                    // 6350 / 100 = 63, and 0 gives 0.
                    key.SetValue("OnLevel", intensity * 127 / 100);
                    key.SetValue("DimLevel", intensity * 127 / 100);
                    // Written as a fixed 0 on every change, whatever the slider value.
                    key.SetValue("ACTimeout", 0);
                    // Opens or creates the event named "BackLightChangeEvent", signals it after
                    // the registry values are written, and then closes this process's handle to
                    // it.
                    IntPtr ev = Synchronisation.CreateEvent(null, 0, 0, "BackLightChangeEvent");
                    Synchronisation.SetEvent(ev);
                    Handles.CloseHandle(ev);
                }

                this.testReport.Log(TestResult.Passed, "Backlight intensity set to " + intensity + "%");
            }
            catch (Exception ex)
            {
                // The failure entry keeps the requested percentage and adds the exception message.
                this.testReport.Log(TestResult.Failed, "Backlight intensity set to " + intensity + "%: " + ex.Message);
            }
            finally
            {
                // Runs on both the success and the failure path, so the label always shows the
                // slider position, even when the write failed.
                this.BacklightLevelLabel.Text = intensity.ToString() + "%";
            }
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar BacklightLevelTrackBar;
        private System.Windows.Forms.Button DoneButton;
        private System.Windows.Forms.Label BacklightLevelLabel;

        void InitializeComponent ()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.BacklightLevelTrackBar = new System.Windows.Forms.TrackBar();
            this.DoneButton = new System.Windows.Forms.Button();
            this.BacklightLevelLabel = new System.Windows.Forms.Label();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Size = new System.Drawing.Size(168, 40);
            this.label1.Text = "Move the slider to adjust the backlight level";
            // 
            // BacklightLevelTrackBar
            // 
            this.BacklightLevelTrackBar.LargeChange = 25;
            this.BacklightLevelTrackBar.Location = new System.Drawing.Point(9, 48);
            // No minimum is set, so the range runs from the TrackBar default minimum of 0 up to
            // this maximum of 100.
            this.BacklightLevelTrackBar.Maximum = 100;
            this.BacklightLevelTrackBar.Size = new System.Drawing.Size(176, 42);
            // Hooks the change handler, so every later change to the slider's value writes to the
            // registry and adds a log entry.
            this.BacklightLevelTrackBar.ValueChanged += new EventHandler(this.BacklightLevelTrackBar_ValueChanged);
            // 
            // DoneButton
            // 
            this.DoneButton.Location = new System.Drawing.Point(120, 136);
            this.DoneButton.Text = "Done";
            this.DoneButton.Click += new System.EventHandler(this.DoneButton_Click);
            // 
            // BacklightLevelLabel
            // 
            this.BacklightLevelLabel.Location = new System.Drawing.Point(47, 96);
            // 
            // TestForm
            // 
            this.ClientSize = new System.Drawing.Size(194, 159);
            // With no control box, the Done button is the dialog's only built-in way to close.
            this.ControlBox = false;
            this.Controls.Add(this.BacklightLevelLabel);
            this.Controls.Add(this.DoneButton);
            this.Controls.Add(this.BacklightLevelTrackBar);
            this.Controls.Add(this.label1);
            this.Location = new System.Drawing.Point(20, 68);
            this.Text = "Backlight test";

        }

        #endregion

        private void DoneButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


    }

    /// <summary>
    /// Control the backlight
    /// </summary>
    internal sealed class BacklightTest : ITestCaseImpl
    {
        #region ITestCase Members

        public string Name
        {
            get { return "Backlight"; }
        }

        public void Run(ITestReport testReport, AbortCallback abortCallback)
        {
            BacklightTestForm frmBacklightTest = new BacklightTestForm(testReport);
            // Blocks until the dialog closes, so this test case ends only when Done is pressed.
            frmBacklightTest.ShowDialog();        
        }

        #endregion
    }
}
