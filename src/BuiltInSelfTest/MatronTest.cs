using System;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Hardware;


namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Form for testing the Matron switch and LED.
	/// </summary>
	internal sealed class MatronTestForm : System.Windows.Forms.Form
	{
		private ITestReport testReport;
		/// <summary>
		/// Created on the worker thread during setup. UI handlers reach it only through controls
		/// the worker enables afterwards, or through Done.
		/// </summary>
		IFrontendWrapper fe;
		bool exitThread;
		Thread switchMonitorThread;

		// Variables used to update controls from diffferent threads
		private string testStatus;
		/// <summary>
		/// Each worker-side value goes through a field because an EventHandler carries no payload.
		/// The paired handler reads the field on the UI thread.
		/// </summary>
		private EventHandler updateTestStatus;
		private string switchStatus;
		private EventHandler updateSwitchStatus;
		private bool matronTestLedCheckBoxEnabled;
		private EventHandler updateLedCheckBox;
		private bool matronTestDoneButtonEnabled;
		private EventHandler updateDoneButton;

		/// <summary>
		/// Both controls start disabled. The frontend is set up on a separate thread so the form
		/// can paint its status meanwhile. That thread enables the LED box only after setup
		/// succeeds, and the Done button in any case.
		/// </summary>
		public MatronTestForm (ITestReport testReport)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Disable controls
			matronTestLedCheckBox.Enabled = false;
			matronTestDoneButton.Enabled = false;

			this.testReport = testReport;

			// Setup EventHandlers
			updateSwitchStatus += new EventHandler(UpdateSwitchStatus);
			updateTestStatus += new EventHandler(UpdateTestStatus);
			updateLedCheckBox += new EventHandler(UpdateLedCheckBox);
			updateDoneButton += new EventHandler(UpdateDoneButton);

			// Disable controls
			matronTestLedCheckBoxEnabled = 
				matronTestLedCheckBox.Enabled = false;
			matronTestDoneButtonEnabled = 
				matronTestDoneButton.Enabled = false;
		
			exitThread = false;

			// Start switch monitor thread
			switchMonitorThread = new Thread(new ThreadStart(SwitchMonitorThread));
			// The thread updates this form through Invoke, which needs the window handle.
			CreateHandle();
			switchMonitorThread.Start();
		}

		private MatronTestForm()
		{
		}

		// FE matron led turnde on or off
		private void matronTestLedCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Reached only after the worker has enabled the box, so fe is already set. This runs
			// on the UI thread, so the label is written directly.
			try
			{
				// Turn Matron led on or off
				fe.MatronLed = matronTestLedCheckBox.Checked == true ? TOnOff.EOff : TOnOff.EOn;
			}
			catch (Exception ex)
			{
				matronTestStatusLabel.Text = "Frontend error:\r\n" + ex.Message;
				testReport.Log(TestResult.Failed, "Frontend error: " + ex.Message);
			}
		}

		// Monitor switch
		private void SwitchMonitorThread()
		{
			UpdateTestStatus("Initializing frontend.\r\nPlease wait...");
			testReport.Log(TestResult.Information, "Initializing frontend");
			try
			{
				// Create wrapper to BasicEnv frontend package
				fe = PRIROLOR.BasicEnv.Hardware.FrontendWrapperFactory.CreateWrapper();

				// Initialize frontend instrument
				fe.InitSetup("\\Flash Disk\\BKAPPS\\BasicEnv\\Dsp\\");

				// Disable Matron switch
				fe.MatronEnable = TOnOff.EOff;
				// Turn Matron led on
				fe.MatronLed = TOnOff.EOn;
				// Enable the LED checkbox
				UpdateLedCheckBox(true);

				UpdateTestStatus("Frontend initialized.\r\nYou can test the Matron switch now.");
				testReport.Log(TestResult.Information, "Frontend initialized");
			}
			catch(Exception e)
			{
				UpdateTestStatus("Error initializing frontend:\r\n" + e.Message);
				testReport.Log(TestResult.Failed, "Error initializing frontend: " + e.Message);
				// The finally block still enables Done, but the monitor loop is never entered
				// after a failed setup.
				return;
			}
			finally
			{
				// Always enable Done button - regardless of error states
				UpdateDoneButton(true);
			}
			
			// Read switch while waiting for user input
			while (true)
			{
				try
				{
					// Polled about every 100 ms, so the loop ends within one sleep after Done sets
					// the flag.
					if (exitThread == true)
						break;

					string s = "Matron switch is ";
					s += (fe.MatronSwitch == TOnOff.EOff ? "pressed" : "released");
					UpdateSwitchStatus(s);
					Thread.Sleep(100);
				}
				catch (Exception ex)
				{
					UpdateTestStatus("Error reading Matron switch: " + ex.Message);
					testReport.Log(TestResult.Failed, "Error reading Matron switch: " + ex.Message);
					break;
				}
				catch
				{
					UpdateTestStatus("Error reading Matron switch");
					testReport.Log(TestResult.Failed, "Error reading Matron switch");
					break;
				}
			}
		}

		// Close form - shutdown frontend
		private void matronTestDoneButton_Click(object sender, System.EventArgs e)
		{
			// Disable controls
			matronTestLedCheckBox.Enabled = false;
			matronTestDoneButton.Enabled = false;

			matronTestStatusLabel.Text = "Shutting down frontend.\r\nPlease wait...";
			testReport.Log(TestResult.Information, "Shutting down frontend");

			// Setup disabled the switch, and it is enabled again before the frontend is killed. If
			// setup failed, fe can be null; the exception is caught and logged, and the form still
			// closes.
			try
			{
				// Stop switch monitor thread
				exitThread = true;
				Thread.Sleep(1);

				// Enable Matron switch
				fe.MatronEnable = TOnOff.EOn;
				// Kill frontend
				fe.KillSetup();
			}
			catch (Exception ex)
			{
				matronTestStatusLabel.Text = "Error shutting down frontend:\r\n" + ex.Message;
				testReport.Log(TestResult.Failed, "Error shutting down frontend: " + ex.Message);
			}
		
			Close();
		}

		// Worker thread - shortcut to updating test status label
		private void UpdateTestStatus (string s)
		{
			testStatus = s;
			// Invoke runs the handler on the UI thread and waits for it, so the field is read
			// before the worker can overwrite it.
			Invoke(updateTestStatus);
		}

		// Main thread - update test status control
		private void UpdateTestStatus (object o, EventArgs e)
		{
			matronTestStatusLabel.Text = testStatus;
		}

		// Worker thread - shortcut to updating switch status label
		private void UpdateSwitchStatus (string s)
		{
			switchStatus = s;
			Invoke(updateSwitchStatus);
		}

		// Main thread - update status control
		private void UpdateSwitchStatus(object o, EventArgs e)
		{
			matronTestSwitchLabel.Text = switchStatus;
		}

		// Worker thread - shortcut to updating LED checkbox enabled
		private void UpdateLedCheckBox (bool enabled)
		{
			matronTestLedCheckBoxEnabled = enabled;
			Invoke(updateLedCheckBox);
		}

		// Main thread - update enabled state of LED checkbox
		private void UpdateLedCheckBox (object o, EventArgs e)
		{
			matronTestLedCheckBox.Enabled = matronTestLedCheckBoxEnabled;
		}

		// Worker thread - shortcut to updating Done button enabled
		private void UpdateDoneButton (bool enabled)
		{
			matronTestDoneButtonEnabled = enabled;
			Invoke(updateDoneButton);
		}

		// Main thread - update enabled state of Done button
		private void UpdateDoneButton (object o, EventArgs e)
		{
			matronTestDoneButton.Enabled = matronTestDoneButtonEnabled;
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.matronTestDoneButton = new System.Windows.Forms.Button();
			this.matronTestStatusLabel = new System.Windows.Forms.Label();
			this.matronTestLedCheckBox = new System.Windows.Forms.CheckBox();
			this.matronTestSwitchLabel = new System.Windows.Forms.Label();
			// 
			// matronTestDoneButton
			// 
			this.matronTestDoneButton.Location = new System.Drawing.Point(96, 152);
			this.matronTestDoneButton.Text = "Done";
			this.matronTestDoneButton.Click += new System.EventHandler(this.matronTestDoneButton_Click);
			// 
			// matronTestStatusLabel
			// 
			this.matronTestStatusLabel.Location = new System.Drawing.Point(8, 0);
			this.matronTestStatusLabel.Size = new System.Drawing.Size(160, 80);
			// 
			// matronTestLedCheckBox
			// 
			this.matronTestLedCheckBox.Location = new System.Drawing.Point(8, 120);
			this.matronTestLedCheckBox.Size = new System.Drawing.Size(160, 20);
			this.matronTestLedCheckBox.Text = "Matron LED on";
			this.matronTestLedCheckBox.CheckStateChanged += new System.EventHandler(this.matronTestLedCheckBox_CheckStateChanged);
			// 
			// matronTestSwitchLabel
			// 
			this.matronTestSwitchLabel.Location = new System.Drawing.Point(8, 96);
			this.matronTestSwitchLabel.Size = new System.Drawing.Size(160, 20);
			// 
			// MatronTestForm
			// 
			this.ClientSize = new System.Drawing.Size(170, 175);
			this.ControlBox = false;
			this.Controls.Add(this.matronTestSwitchLabel);
			this.Controls.Add(this.matronTestLedCheckBox);
			this.Controls.Add(this.matronTestStatusLabel);
			this.Controls.Add(this.matronTestDoneButton);
			this.Location = new System.Drawing.Point(32, 60);
			this.Text = "Matron test";

		}

		private System.Windows.Forms.Button matronTestDoneButton;
		private System.Windows.Forms.CheckBox matronTestLedCheckBox;
		private System.Windows.Forms.Label matronTestStatusLabel;
		private System.Windows.Forms.Label matronTestSwitchLabel;
		#endregion
	}

	#region MatronTest

	/// <summary>
	/// Implementation of the Matron test suite.
	/// </summary>
	internal sealed class MatronTest : ITestCaseImpl
	{
		#region ITestCaseImpl Members

		public string Name
		{
			get { return "Matron"; }
		}

		public void Run(ITestReport testReport, AbortCallback abortCallback)
		{
			MatronTestForm standSwitchTestForm = new MatronTestForm(testReport);
			// Blocks until Done closes the form, so the suite moves to the next test only
			// afterwards.
			standSwitchTestForm.ShowDialog();
		}
		#endregion

	}
	#endregion

}
