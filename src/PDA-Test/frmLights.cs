/*
 * Runs an interactive lights test that sweeps each traffic LED through intensity levels, switches
 * the keypad light setting through the registry and steps the backlight level down and back up,
 * while the operator confirms or fails what they see. On load the form saves the current timeouts,
 * keypad setting and on level, then sets both timeouts to zero. A single timer tick runs the whole
 * loop on the UI thread and calls Application.DoEvents between steps, which gives the buttons,
 * Return or Backspace a chance to set TestStop. CloseForm writes the saved values back and turns
 * the LEDs off, and every exit after the LED link is opened goes through it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using static PRIROLOR.BasicEnv.Hardware.TrafficLight;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility.Win32;
using PDA_Test.Registry;
using Thread = System.Threading.Thread;

namespace PDA_Test
{
	public class frmLights : Form
	{
		#region Constants
		/// <summary>
		/// Milliseconds per step, used both as the timer interval and as every sleep, e.g. one
		/// intensity sweep is seven steps, about 1.4 seconds.
		/// </summary>
		const int FlashTime = 200;
		const string ACKeyName = @"HKCU/ControlPanel/BackLight/ACTimeout";
		const string BatteryKeyName = @"HKCU/ControlPanel/BackLight/BatteryTimeout";
		const string KeyboardLEDKeyName = @"HKCU/ControlPanel/BackLight/KeypadLedsAlwaysOff";
		const string OnKeyName = @"HKCU/ControlPanel/BackLight/OnLevel";
		#endregion

		#region Variables
		private Panel panelKeys;
		private Panel panelBacklight;
		private Panel panelTraffic;
		/// <summary>
		/// These initial values stay in place if a registry read throws, and they are what
		/// CloseForm writes back.
		/// </summary>
		uint ACTimeOut = 15;
		uint BatteryTimeOut = 15;
		/// <summary>
		/// The loop runs on the UI thread, so clicks can only set this during Application.DoEvents,
		/// and it is checked after each colour and each pair of backlight steps.
		/// </summary>
		private bool TestStop = false; //true to stop test loop
		uint KeyboardLEDValue = 0;
		private System.Windows.Forms.Timer tmrTest;
		private Label lblInstructions;
		IntPtr eventBackLight;
		/// <summary>
		/// Lets frmLights_Paint maximize the window on the first paint only.
		/// </summary>
		bool firstPaint = true;
		/// <summary>
		/// Copy of the on level taken at load, which CloseForm writes back as 10 bytes.
		/// </summary>
		byte[] OnLevel;
		private System.Windows.Forms.Button btnFailed;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblKeys;
		private System.Windows.Forms.Label lblYellow;
		private System.Windows.Forms.Label lblGreen;
		private System.Windows.Forms.Label lblRed;
		private System.Windows.Forms.Label lblBacklight;
		#endregion

		#region Constructor
		public frmLights()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

		#region GUI Event Handlers
		private void frmLights_Paint(object sender, PaintEventArgs e)
		{
			if (firstPaint)
			{
				WindowState = FormWindowState.Maximized;
				firstPaint = false;
			}
		}
		#endregion

		#region Setup Test Form
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.lblInstructions = new Label();
			this.btnFailed = new System.Windows.Forms.Button();
			this.panelKeys = new System.Windows.Forms.Panel();
			this.lblKeys = new System.Windows.Forms.Label();
			this.panelTraffic = new System.Windows.Forms.Panel();
			this.lblRed = new System.Windows.Forms.Label();
			this.lblYellow = new System.Windows.Forms.Label();
			this.lblGreen = new System.Windows.Forms.Label();
			this.panelBacklight = new System.Windows.Forms.Panel();
			this.lblBacklight = new System.Windows.Forms.Label();
			this.tmrTest = new System.Windows.Forms.Timer();
			this.panelKeys.SuspendLayout();
			this.panelTraffic.SuspendLayout();
			this.panelBacklight.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnOK.Location = new System.Drawing.Point(168, 272);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 24);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// Instructions
			//
			lblInstructions.Location = new Point(8, 16);
			lblInstructions.Name = "lblInstructions";
			lblInstructions.Size = new Size(224, 32);
			lblInstructions.TextAlign = ContentAlignment.TopCenter;
			// 
			// btnFailed
			// 
			this.btnFailed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnFailed.Location = new System.Drawing.Point(88, 272);
			this.btnFailed.Name = "btnFailed";
			this.btnFailed.Size = new System.Drawing.Size(64, 24);
			this.btnFailed.TabIndex = 0;
			this.btnFailed.Text = "Failed";
			this.btnFailed.Click += new System.EventHandler(this.btnFailed_Click);
			// 
			// panelKeys
			// 
			this.panelKeys.BackColor = System.Drawing.Color.DarkGray;
			this.panelKeys.Controls.Add(this.lblKeys);
			this.panelKeys.Controls.Add(this.panelTraffic);
			this.panelKeys.Location = new System.Drawing.Point(40, 64);
			this.panelKeys.Name = "panelKeys";
			this.panelKeys.Size = new System.Drawing.Size(160, 104);
			// 
			// lblKeys
			// 
			this.lblKeys.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblKeys.Location = new System.Drawing.Point(40, 16);
			this.lblKeys.Name = "lblKeys";
			this.lblKeys.Size = new System.Drawing.Size(80, 16);
			this.lblKeys.Text = "6x White";
			this.lblKeys.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panelTraffic
			// 
			this.panelTraffic.BackColor = System.Drawing.Color.Gray;
			this.panelTraffic.Controls.Add(this.lblRed);
			this.panelTraffic.Controls.Add(this.lblYellow);
			this.panelTraffic.Controls.Add(this.lblGreen);
			this.panelTraffic.Location = new System.Drawing.Point(40, 40);
			this.panelTraffic.Name = "panelTraffic";
			this.panelTraffic.Size = new System.Drawing.Size(80, 56);
			// 
			// lblRed
			// 
			this.lblRed.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblRed.Location = new System.Drawing.Point(8, 8);
			this.lblRed.Name = "lblRed";
			this.lblRed.Size = new System.Drawing.Size(64, 16);
			this.lblRed.Text = "2x Red";
			this.lblRed.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblYellow
			// 
			this.lblYellow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblYellow.Location = new System.Drawing.Point(8, 40);
			this.lblYellow.Name = "lblYellow";
			this.lblYellow.Size = new System.Drawing.Size(64, 16);
			this.lblYellow.Text = "2x Yellow";
			this.lblYellow.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblGreen
			// 
			this.lblGreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblGreen.Location = new System.Drawing.Point(8, 24);
			this.lblGreen.Name = "lblGreen";
			this.lblGreen.Size = new System.Drawing.Size(64, 16);
			this.lblGreen.Text = "2x Green";
			this.lblGreen.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panelBacklight
			// 
			this.panelBacklight.BackColor = System.Drawing.Color.DarkGray;
			this.panelBacklight.Controls.Add(this.lblBacklight);
			this.panelBacklight.Location = new System.Drawing.Point(24, 176);
			this.panelBacklight.Name = "panelBacklight";
			this.panelBacklight.Size = new System.Drawing.Size(192, 80);
			// 
			// lblBacklight
			// 
			this.lblBacklight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblBacklight.Location = new System.Drawing.Point(48, 24);
			this.lblBacklight.Name = "lblBacklight";
			this.lblBacklight.Size = new System.Drawing.Size(96, 24);
			this.lblBacklight.Text = "Backlight";
			this.lblBacklight.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// tmrTest
			//
			this.tmrTest.Interval = FlashTime;
			this.tmrTest.Tick += new System.EventHandler(this.tmrTest_Tick);
			// 
			// frmLights
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.btnFailed);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.panelKeys);
			this.Controls.Add(this.panelBacklight);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "frmLights";
			this.Text = "frmLights";
			this.Load += new System.EventHandler(this.frmLights_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmLights_Paint);
			this.KeyDown += new KeyEventHandler(this.KeyDown_Click);
			this.panelKeys.ResumeLayout(false);
			this.panelTraffic.ResumeLayout(false);
			this.panelBacklight.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Startup Test Form
		/// <summary>
		/// Settings are saved before anything is changed, so every later failure path has values to
		/// restore.
		/// </summary>
		private void frmLights_Load(object sender, System.EventArgs e)
		{
			int OnLevelCount = 10;
			byte[] ByteData;
			ByteData = new byte[OnLevelCount];
			OnLevel = new byte[OnLevelCount];

			Global.TestPassed = true;
			lblInstructions.Text = "Check number of lights changing" +
				"\n intensity, and tap OK/Failed";
			lblKeys.Visible = false;
			lblKeys.ForeColor = Color.White;
			lblRed.Visible = false;
			lblRed.ForeColor = Color.Red;
			lblYellow.Visible = false;
			lblYellow.ForeColor = Color.Yellow;
			lblGreen.Visible = false;
			lblGreen.ForeColor = Color.LightGreen;
			lblBacklight.Visible = false;
			lblBacklight.ForeColor = Color.White;
			// Signalled after each keypad or backlight registry write, and closed either in
			// CloseForm or on the early failure path.
			eventBackLight = Synchronisation.CreateEvent(false, false,
				"BackLightChangeEvent");
			// Decrement Light Timers
			try
			{
				// An exception in any of these reads is swallowed, which leaves that field and the
				// ones after it at their earlier values.
				Global.GetRegistryValue(ACKeyName, ref ACTimeOut);
				Global.GetRegistryValue(BatteryKeyName, ref BatteryTimeOut);
				Global.GetRegistryValue(KeyboardLEDKeyName, ref KeyboardLEDValue);
			}
			catch (Exception err)
			{
				err = err;
			}
			// Both timeouts are set to zero for the length of the test, and the saved values are
			// restored on exit.
			uint RegValue = 0;
			Global.SetRegistryValue(ACKeyName, RegValue, false);
			Global.SetRegistryValue(BatteryKeyName, RegValue, false);

			// Store current On level settings
			try
			{
				// Unlike the reads above, a failure here ends the test, because without a saved on
				// level there is nothing to restore it to.
				Global.GetRegistryValue(OnKeyName, out ByteData, ref OnLevelCount);
				ByteData.CopyTo(OnLevel, 0);
			}
			catch (Exception err)
			{
				Global.AddLog(@"- Registry Exception:");
				Global.AddLog(@"   Error: " + err.Message);
				Global.TestPassed = false;
				// The timeouts are restored by hand instead of through CloseForm, because
				// CloseForm would also write back OnLevel and close a LED link that has not been
				// opened yet.
				Global.SetRegistryValue(ACKeyName, ACTimeOut, false);
				Global.SetRegistryValue(BatteryKeyName, BatteryTimeOut, false);
				Handles.CloseHandle(eventBackLight);
				Visible = false;
				Close();
				return;
			}
			// Set LED intensity to High
			lblBacklight.Visible = true;
			lblKeys.Visible = false;
			try
			{
				LedIntensity.OpenMicroLan();
				LedIntensity.IntensityHigh();
			}
			catch (Exception err)
			{
				Global.AddLog(@"- LED Intensity Exception:");
				Global.AddLog(@"   Error: " + err.Message);
				Global.TestPassed = false;
				// From here on the LED link may be open, so cleanup goes through CloseForm.
				CloseForm();
				Visible = false;
				Close();
				return;
			}
			// Show Form
			Show();
			Activate();
			BringToFront();
			// Start Test Loop
			tmrTest.Enabled = true;
		}
		#endregion

		#region Button Event handlers
		/// <summary>
		/// Only sets flags; the running loop sees TestStop at its next check and performs the
		/// cleanup.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			TestStop = true;
			Global.TestPassed = true;
		}

		private void btnFailed_Click(object sender, System.EventArgs e)
		{
			TestStop = true;
			Global.AddLog("- Lights test failed");
			Global.TestPassed = false;
		}

		/// <summary>
		/// KeyPreview is set, so the form sees these keys first: Return counts as OK and Backspace
		/// as Failed.
		/// </summary>
		private void KeyDown_Click(object sender, KeyEventArgs e)
		{
			if(e.KeyData == Keys.Return)
				btnOK_Click(this, e);
			if(e.KeyData == Keys.Back)
				btnFailed_Click(this, e);
		}
		#endregion

		#region Stop Test
		/// <summary>
		/// Closes the LED link, writes back the timeouts, on level and keypad setting, signals the
		/// events, closes their handles and turns the traffic LEDs off.
		/// </summary>
		private void CloseForm()
		{
			int OnLevelCount = 10;

			LedIntensity.CloseMicroLan();
			// Wake up display, ACTimeOut and BatteryTimeOut
			IntPtr DownEvent = Synchronisation.CreateEvent(false, false, "PEN_DOWN_EVENT");
			IntPtr UpEvent = Synchronisation.CreateEvent(false, false, "PEN_UP_EVENT");

			// Restore ACTimeOut and BatteryTimeOut settings
			Global.SetRegistryValue(ACKeyName, ACTimeOut, false);
			Global.SetRegistryValue(BatteryKeyName, BatteryTimeOut, false);
			// The length is fixed at 10, which matches the size OnLevel was given at load.
			Global.SetRegistryValue(OnKeyName, OnLevel, OnLevelCount, false);
			// Restore saved keyboard lights setting
			Global.SetRegistryValue(KeyboardLEDKeyName, KeyboardLEDValue, false);
			// The events are signalled only after all four values have been written back.
			Global.SetEvent(eventBackLight);
			Global.SetEvent(DownEvent);
			Global.SetEvent(UpEvent);
			Handles.CloseHandle(eventBackLight);
			Handles.CloseHandle(DownEvent);
			Handles.CloseHandle(UpEvent);
			// Turn off traffic lights
			RedLed.Off();
			YellowLed.Off();
			GreenLed.Off();
		}
		#endregion

		#region Set Level procedures
		/// <summary>
		/// Steps through high, normal, low, off and back up to high, holding each level for
		/// SleepTime, so one call blocks for seven times SleepTime.
		/// </summary>
		private void IntensitySweep(int SleepTime)
		{
			LedIntensity.IntensityHigh();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityNormal();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityLow();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityOff();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityLow();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityNormal();
			Thread.Sleep(SleepTime);
			LedIntensity.IntensityHigh();
			Thread.Sleep(SleepTime);
		}

		/// <summary>
		/// Writes the whole Level array under KeyName, which is 10 bytes for the tick's buffer,
		/// then signals EventHandle and waits SleepTime.
		/// </summary>
		private void SetBacklightLevel(IntPtr EventHandle, string KeyName,
			byte[] Level, int SleepTime)
		{
			// Set Backlight level
			Global.SetRegistryValue(KeyName, Level,
				(Level.GetUpperBound(0) + 1), false);
			Global.SetEvent(EventHandle);
			Thread.Sleep(SleepTime);
		}
		#endregion
		
		#region Test Loop Timer Handler
		/// <summary>
		/// The timer is switched off first, because Application.DoEvents inside the loop would
		/// otherwise let further ticks start the loop again.
		/// </summary>
		private void tmrTest_Tick(object sender, System.EventArgs e)
		{
			// Stop Timer from reentering
			tmrTest.Enabled = false;

			// Backlight levels are multiples of 31, stepping 124, 93, 62, 31, 0 and back up to
			// 124.
			int BacklightLevelIncrement = 31;
			byte[] ByteData;
			int OnLevelCount = 10;
			ByteData = new byte[OnLevelCount];

			// While not instructed to stop
			while (!TestStop && !Global.TestAbort)
			{
				lock(this)
				{
					// Turn on keyboard lights
					try
					{
						Global.SetRegistryValue(KeyboardLEDKeyName, 1, false);
						Global.SetEvent(eventBackLight);
					}
					catch (Exception err)
					{
						Global.AddLog(@"- Keyboard Light Exception:");
						Global.AddLog(@"   Error: " + err.Message);
						Global.TestPassed = false;
						CloseForm();
						Visible = false;
						Close();
						return;
					}
					try
					{
						// Sweep Red
						RedLed.On();
						lblRed.Visible = true;
						Application.DoEvents();
						IntensitySweep(FlashTime);
						RedLed.Off();
						lblRed.Visible = false;
						Application.DoEvents();
						// A break leaves the while loop and falls through to the CloseForm call at
						// the end, so stopping mid-cycle still restores the settings.
						if (TestStop) break;
						// Sweep Yellow
						YellowLed.On();
						lblYellow.Visible = true;
						Application.DoEvents();
						IntensitySweep(FlashTime);
						YellowLed.Off();
						lblYellow.Visible = false;
						Application.DoEvents();
						if (TestStop) break;
						// Sweep Green
						GreenLed.On();
						lblGreen.Visible = true;
						Application.DoEvents();
						IntensitySweep(FlashTime);
						GreenLed.Off();
						lblGreen.Visible = false;
						Application.DoEvents();
						if (TestStop) break;
					}
					catch (Exception err)
					{
						Global.AddLog(@"- LED Exception:");
						Global.AddLog(@"   Error: " + err.Message);
						Global.TestPassed = false;
						CloseForm();
						Visible = false;
						Close();
						return;
					}
				}
				// Turn off keyboard lights
				lblKeys.Visible = true;
				Application.DoEvents();
				try
				{
					Global.SetRegistryValue(KeyboardLEDKeyName, 0, false);
					Global.SetEvent(eventBackLight);
				}
				catch (Exception err)
				{
					Global.AddLog(@"- Keyboard Light Exception:");
					Global.AddLog(@"   Error: " + err.Message);
					Global.TestPassed = false;
					CloseForm();
					Visible = false;
					Close();
					return;
				}
				// Adjust backlight (return to On later)
				lblBacklight.Visible = true;
				Application.DoEvents();
				try
				{
					// Only the first byte changes; the other nine stay zero and are written as
					// well.
					ByteData[0] = (byte)(BacklightLevelIncrement * 4);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					ByteData[0] = (byte)(BacklightLevelIncrement * 3);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					// After every second level the form is raised and events are pumped so a stop
					// request can take effect.
					BringToFront();
					Application.DoEvents();
					if (TestStop) break;
					ByteData[0] = (byte)(BacklightLevelIncrement * 2);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					ByteData[0] = (byte)(BacklightLevelIncrement *1);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					BringToFront();
					Application.DoEvents();
					if (TestStop) break;
					ByteData[0] = 0;
					SetBacklightLevel(eventBackLight, OnKeyName, ByteData,
						FlashTime);
					ByteData[0] = (byte)(BacklightLevelIncrement * 1);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					BringToFront();
					Application.DoEvents();
					if (TestStop) break;
					ByteData[0] = (byte)(BacklightLevelIncrement * 2);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					ByteData[0] = (byte)(BacklightLevelIncrement * 3);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
					BringToFront();
					Application.DoEvents();
					if (TestStop) break;
					ByteData[0] = (byte)(BacklightLevelIncrement*4);
					SetBacklightLevel(eventBackLight, OnKeyName,
						ByteData, FlashTime);
				}
				catch (Exception err)
				{
					Global.AddLog(@"- Backlight Exception:");
					Global.AddLog(@"   Error: " + err.Message);
					Global.TestPassed = false;
					CloseForm();
					Visible = false;
					Close();
					return;
				}
				lblBacklight.Visible = false;
				lblKeys.Visible = false;
				Application.DoEvents();
				// With LoopAll set, the cycle runs once and then ends as if the operator had
				// stopped it, keeping the current pass or fail result.
				if (Global.LoopAll)
					TestStop = true;
			}
			// Reached after a normal stop or any break above; the error paths have already cleaned
			// up and returned.
			CloseForm();
			Visible = false;
			Close();
		}
		#endregion
	}
}
