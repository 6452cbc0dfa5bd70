/*
 * Runs a manual battery test in a dialog. A worker thread polls the system power status every 100
 * ms. It passes the status text and the checkbox's enabled flag to the UI thread through shared
 * fields and Invoke. The checkbox sends an IOCTL that switches external power on or off. Done sets
 * exitThread and closes the form, and the worker returns at the top of its next loop pass.
 * BatteryTest.Run builds the form and blocks in ShowDialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Form for testing the battery and external power.
	/// </summary>
	internal sealed class BatteryTestForm : System.Windows.Forms.Form
	{
		#region IOCTL declarations
		/// <summary>
		/// IOCTL code for KernelIoControl with a 4-byte int input: 1 turns external power on and 0
		/// turns it off.
		/// </summary>
		private const int IOCTL_OEM_EXT_POWER = 0x1011F98;
		#endregion

		/// <summary>
		/// Bit in BatteryFlag that marks charging; any nonzero result after masking counts as
		/// charging.
		/// </summary>
		private const int BATTERY_FLAG_CHARGING = 0x08;

		private Thread batteryChargeThread;

		// Variables used to update controls from diffferent threads
		private EventHandler updateBatteryStatus;
		/// <summary>
		/// Created once and reused on every Invoke, so each poll does not allocate a new delegate.
		/// </summary>
		private EventHandler updateExternalPowerCheckBox;

		// Variables used to update controls from diffferent threads
		private bool externalPowerCheckBoxEnabled;
		/// <summary>
		/// Written by the worker just before Invoke and read by the UI handler.
		/// </summary>
		private string batteryTestStatusLabel;

		// Test wants to exit
		private bool exitThread;

		public BatteryTestForm( ITestReport testReport )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			// Add event handlers to central update event
			updateBatteryStatus = new EventHandler( UpdateBatteryStatus );
			updateExternalPowerCheckBox = new EventHandler( UpdateExternalPowerCheckBox );

			// Starts with external power on. The handler is then called directly, so the IOCTL
			// with value 1 is sent before the worker runs.
			ExternalPowerCheckBox.Checked = true;
			this.ExternalPowerCheckBox_CheckStateChanged( this, EventArgs.Empty );

			exitThread = false;
			batteryChargeThread = new Thread( new System.Threading.ThreadStart( BatteryChargeThread ) );
			// The thread updates this form through Invoke, which needs the window handle.
			CreateHandle();
			// Started only after CreateHandle, because the worker's first Invoke needs the handle.
			batteryChargeThread.Start();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		// Monitoring thread
		void BatteryChargeThread()
		{
			PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2 stat = 
				new PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2();

			while( true )
			{
				if( exitThread )
					return;

				PRIROLOR.Platform.Utility.Win32.Power.GetSystemPowerStatusEx2( 
					ref stat, Marshal.SizeOf(typeof( PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2 ) ), 1 );
				
				// A BatteryLifePercent of 255 is treated as no battery, and the checkbox is then
				// disabled.
				bool batteryInstallFlag = ( stat.BatteryLifePercent != 255 );

				UpdateExternalPowerCheckBox( batteryInstallFlag );

				if( batteryInstallFlag )
				{
					bool isCharging = ( ( stat.BatteryFlag & BATTERY_FLAG_CHARGING ) > 0 );
					int batteryLife = stat.BatteryLifePercent;
					// For example, a charging battery at 87% gives "Charging\n87%\n" followed by
					// the voltage and current lines.
					UpdateBatteryStatus( ( isCharging?"Charging\n":"Not charging\n" ) + batteryLife.ToString() + "%\n"
						+ stat.BatteryVoltage + " mV\n"
						+ stat.BatteryCurrent + " mA" );
				}
				else
				{
					UpdateBatteryStatus( "No battery" );
				}
				// The poll period sets both the refresh rate and how soon exitThread is seen.
				System.Threading.Thread.Sleep( 100 );
			}
		}

		// External power status changed
		unsafe void ExternalPowerCheckBox_CheckStateChanged( object sender, System.EventArgs e )
		{
			if( ExternalPowerCheckBox.Checked )
			{
				int val = 1;

				// Points at a stack local. This is valid only for the synchronous call below.
				System.IntPtr valPtr = new System.IntPtr( &val );
				PRIROLOR.Platform.Utility.Win32.Kernel.KernelIoControl(
					IOCTL_OEM_EXT_POWER, valPtr, Marshal.SizeOf( val ), System.IntPtr.Zero, 0, System.IntPtr.Zero );
			}
			else
			{
				int val = 0;

				System.IntPtr valPtr = new System.IntPtr( &val );
				PRIROLOR.Platform.Utility.Win32.Kernel.KernelIoControl(
					IOCTL_OEM_EXT_POWER, valPtr, Marshal.SizeOf( val ), System.IntPtr.Zero, 0, System.IntPtr.Zero );
			}
		}

		// Close form
		private void BatteryTestDoneButton_Click(object sender, System.EventArgs e)
		{
			// Set before Close so the worker returns rather than polling again.
			exitThread = true;
			Close();
		}

		// Update battery test control
		private void UpdateBatteryStatus( string text )
		{
			batteryTestStatusLabel = text;

			// Invoke blocks the worker until the UI thread has applied this text.
			Invoke( updateBatteryStatus );
		}

		// Update battery test control
		private void UpdateBatteryStatus( object sender, EventArgs e )
		{
			BatteryTestSTatusLabel.Text = batteryTestStatusLabel;
		}

		// Update external power checkbox
		private void UpdateExternalPowerCheckBox( bool enabled )
		{
			externalPowerCheckBoxEnabled = enabled;

			Invoke( updateExternalPowerCheckBox );
		}

		// Update external power checkbox
		private void UpdateExternalPowerCheckBox( object sender, EventArgs e )
		{
			ExternalPowerCheckBox.Enabled = externalPowerCheckBoxEnabled;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ExternalPowerCheckBox = new System.Windows.Forms.CheckBox();
			this.BatteryTestSTatusLabel = new System.Windows.Forms.Label();
			this.BatteryTestDoneButton = new System.Windows.Forms.Button();

			this.ExternalPowerCheckBox.Location = new System.Drawing.Point(8, 8);
			this.ExternalPowerCheckBox.Size = new System.Drawing.Size(184, 20);
			this.ExternalPowerCheckBox.Text = "External power enabled";
			this.ExternalPowerCheckBox.CheckStateChanged += new System.EventHandler(this.ExternalPowerCheckBox_CheckStateChanged);

			this.BatteryTestSTatusLabel.Location = new System.Drawing.Point(8, 40);
			this.BatteryTestSTatusLabel.Size = new System.Drawing.Size(184, 80);

			this.BatteryTestDoneButton.Location = new System.Drawing.Point(120, 128);
			this.BatteryTestDoneButton.Text = "Done";
			this.BatteryTestDoneButton.Click += new System.EventHandler(this.BatteryTestDoneButton_Click);

			this.ClientSize = new System.Drawing.Size(194, 151);
			this.Controls.Add(this.BatteryTestDoneButton);
			this.Controls.Add(this.BatteryTestSTatusLabel);
			this.Controls.Add(this.ExternalPowerCheckBox);
			this.Location = new System.Drawing.Point(20, 72);
			this.Text = "Battery test";
			this.ControlBox = false;
		}
		#endregion

		private CheckBox ExternalPowerCheckBox;
		private Label BatteryTestSTatusLabel;
		private Button BatteryTestDoneButton;
	}

	/// <summary>
	/// Implementation of the battery test
	/// </summary>
	internal sealed class BatteryTest : ITestCaseImpl
	{
		#region ITestCaseImpl Members

		public string Name
		{
			get { return "Battery"; }
		}

		public void Run( ITestReport testReport, AbortCallback abortCallback )
		{
			BatteryTestForm batteryTestForm = new BatteryTestForm( testReport );
			// Blocks until Done closes the form.
			batteryTestForm.ShowDialog();
		}

		#endregion
	}
}
