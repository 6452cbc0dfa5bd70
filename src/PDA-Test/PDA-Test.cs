/*
 * Three helpers for a device test sequence: a thin wrapper over a native AC97 audio library, a
 * battery-charging test form and a PCB-ID check form. Both forms report through the shared Global
 * object by setting Global.TestPassed and appending to the test log, then hide and close
 * themselves. The battery form polls the power status on a timer and leaves the verdict to the
 * operator, although its OK path still fails when the measured capacity is under the expected
 * limit. The PCB-ID form runs its whole check from its Load handler and compares each board's
 * PCB-ID with its EEPROM record. In debug or the listed test modes it can rewrite a board's EEPROM
 * record after a Yes answer and a password, then rechecks every board.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using PRIROLOR.BasicEnv.Hardware;

namespace PDA_Test
{
	// 
	// ZD1326: Class Test renamed to PDA_Test to prevent usage of (debug) environment variable "MAIN_ASSEMBLY"
	//
	public class AC97
	{
		/// <summary>
		/// Device number passed as the last argument to every native AC97 call in this class.
		/// </summary>
		public const byte DEV_AUDIO = 2;

		/// <summary>
		/// Register offsets for AC97RegisterReadDll and AC97RegisterWriteDll.
		/// </summary>
		public const int AC97MasterVolume = 0x02;
		public const int AC97MicVolume = 0x0E;
		public const int AC97RecordSelect = 0x1A;
		public const int AC97RecordGain = 0x1C;
		public const int AC97GeneralPurpose = 0x20;
		public const int AC97PowerDownCtrl = 0x26;
		public const int AC97AudioDACrate = 0x2C;
		public const int AC97AudioADCrate = 0x32;
		public const int AC97ADCControl = 0x66;
		public const int AC97ADCData = 0x68;
		public const int AC97FeatureCSR1 = 0x6A;
		public const int AC97FeatureCSR2 = 0x6C;

		private const string AC97DllName = "AC97.dll";

		[DllImport(AC97DllName, EntryPoint = "AC97Init")]
		private static extern int AC97InitDll(int dev);
		[DllImport(AC97DllName, EntryPoint = "AC97Deinit")]
		private static extern int AC97DeinitDll(int dev);
		[DllImport(AC97DllName, EntryPoint = "AC97RegisterRead")]
		public static extern int AC97RegisterReadDll(int offset, out int pData, int dev);
		[DllImport(AC97DllName, EntryPoint = "AC97RegisterWrite")]
		public static extern int AC97RegisterWriteDll(int offset, int data, int dev);

        [DllImport("I2CEEPROMSupport.dll", EntryPoint = "MicPower")]
        public static extern Boolean MicPower(Boolean PowerOn);

        /// <summary>
        /// Opens the audio device and then writes two registers. The device has to be initialised
        /// before the register writes. The native return codes are ignored.
        /// </summary>
        public static void AC97Init()
		{
			AC97InitDll(DEV_AUDIO);
			AC97RegisterWriteDll(AC97FeatureCSR1, 0x59, DEV_AUDIO);
			AC97RegisterWriteDll(AC97PowerDownCtrl, 0x0000, DEV_AUDIO);
		}

		public static void AC97Deinit()
		{
			AC97DeinitDll(DEV_AUDIO);
		}
	}


	public class frmBattery : System.Windows.Forms.Form
	{

		// ZD1713: Capacity limits
		private int MaxCapacity;								//ZD3237
		/// <summary>
		/// Latest readings copied from the power status on each timer tick and written to the log
		/// when a button ends the test; BatteryVoltage is in millivolts.
		/// </summary>
		private double BatteryVoltage;
		private double BatteryCurrent;
		private double ExternalVoltage;
		/// <summary>
		/// Minimum accepted capacity, set in the Load handler only when Global.PDAVersion is still
		/// 0; otherwise it keeps its default of 0.
		/// </summary>
		private int CapacityLimit;

		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblBattery;
		private System.Windows.Forms.Label lblAC;
		private System.Windows.Forms.Button btnFailed;
		private System.Windows.Forms.Timer timerUpdate;
		private System.Windows.Forms.Label lblVoltage;
		private System.Windows.Forms.Label lblCapacity;
		private System.Windows.Forms.Label lblVext;
		private System.Windows.Forms.Label lblCurrent;
		private System.Windows.Forms.Button btnOK;

		#region Create CreateFile and CloseHandle DLL's

		// ZD1713: Start
		[DllImport("coredll.dll", SetLastError=true)]
		internal static extern IntPtr CreateFile(
			string lpFileName,
			uint dwDesiredAccess,
			uint dwShareMode,
			IntPtr lpSecurityAttributes,
			uint dwCreationDisposition,
			uint dwFlagsAndAttributes,
			IntPtr hTemplateFile);
		[DllImport("coredll.dll", EntryPoint="DeviceIoControl", SetLastError=true)]
		internal static extern bool DeviceIoControlCE(
			IntPtr hDevice,
			uint dwIoControlCode,
			byte[] lpInBuffer,
			int nInBufferSize,
			byte[] lpOutBuffer,
			int nOutBufferSize,
			ref int lpBytesReturned,
			IntPtr lpOverlapped);
		[DllImport("coredll.dll", SetLastError=true)]
		internal static extern IntPtr CloseHandle(
			IntPtr hFile);
		// ZD1713: Stop
		#endregion

		public frmBattery()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Centres the form across a 240-pixel-wide screen and puts it the same distance from
			// the top; a form 200 pixels wide gets Left = Top = 20.
			this.Left=(240-this.Width)/2;
			this.Top=this.Left;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblBattery = new System.Windows.Forms.Label();
			this.lblAC = new System.Windows.Forms.Label();
			this.btnFailed = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.timerUpdate = new System.Windows.Forms.Timer();
			this.lblVoltage = new System.Windows.Forms.Label();
			this.lblCapacity = new System.Windows.Forms.Label();
			this.lblVext = new System.Windows.Forms.Label();
			this.lblCurrent = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(8, 8);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(96, 16);
			this.lblStatus.Text = "Current status:";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblBattery
			// 
			this.lblBattery.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblBattery.Location = new System.Drawing.Point(16, 72);
			this.lblBattery.Name = "lblBattery";
			this.lblBattery.Size = new System.Drawing.Size(176, 16);
			this.lblBattery.Text = "??";
			this.lblBattery.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblAC
			// 
			this.lblAC.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblAC.Location = new System.Drawing.Point(16, 40);
			this.lblAC.Name = "lblAC";
			this.lblAC.Size = new System.Drawing.Size(176, 16);
			this.lblAC.Text = "??";
			this.lblAC.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnFailed
			// 
			this.btnFailed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnFailed.Location = new System.Drawing.Point(48, 184);
			this.btnFailed.Name = "btnFailed";
			this.btnFailed.Size = new System.Drawing.Size(64, 24);
			this.btnFailed.TabIndex = 5;
			this.btnFailed.Text = "Failed";
			this.btnFailed.Click += new System.EventHandler(this.btnFailed_Click);
			// 
			// btnOK
			// 
			this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnOK.Location = new System.Drawing.Point(128, 184);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 24);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// timerUpdate
			// 
			this.timerUpdate.Interval = 500;
			this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
			// 
			// lblVoltage
			// 
			this.lblVoltage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular);
			this.lblVoltage.Location = new System.Drawing.Point(8, 120);
			this.lblVoltage.Name = "lblVoltage";
			this.lblVoltage.Size = new System.Drawing.Size(192, 16);
			this.lblVoltage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblCapacity
			// 
			this.lblCapacity.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular);
			this.lblCapacity.Location = new System.Drawing.Point(8, 152);
			this.lblCapacity.Name = "lblCapacity";
			this.lblCapacity.Size = new System.Drawing.Size(192, 16);
			this.lblCapacity.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblVext
			// 
			this.lblVext.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular);
			this.lblVext.Location = new System.Drawing.Point(8, 104);
			this.lblVext.Name = "lblVext";
			this.lblVext.Size = new System.Drawing.Size(192, 16);
			this.lblVext.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblCurrent
			// 
			this.lblCurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular);
			this.lblCurrent.Location = new System.Drawing.Point(5, 136);
			this.lblCurrent.Name = "lblCurrent";
			this.lblCurrent.Size = new System.Drawing.Size(192, 16);
			this.lblCurrent.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// frmBattery
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(202, 215);
			this.ControlBox = false;
			this.Controls.Add(this.lblCurrent);
			this.Controls.Add(this.lblVext);
			this.Controls.Add(this.lblCapacity);
			this.Controls.Add(this.lblVoltage);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnFailed);
			this.Controls.Add(this.lblAC);
			this.Controls.Add(this.lblBattery);
			this.Controls.Add(this.lblStatus);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBattery";
			this.Text = "Battery Charging";
			this.Load += new System.EventHandler(this.frmBattery_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.ResumeLayout(false);
		}
		#endregion

		#region Start/stop timer
		private void frmBattery_Load(object sender, System.EventArgs e)
		{
			// Global.PDAVersion of 0 means the version has not been read yet. A busy form covers
			// the version read and the capacity probe, which can take up to 1.5 s.
			if(Global.PDAVersion==0)
			{
				frmBusy Dlg1=new frmBusy();
				Dlg1.Show();
				Application.DoEvents();

				Global.GetPDAVersion();

				// ZD1713: Get expected battery capacity
				CapacityLimit=ExpectedCapacity()-300;	//ZD3237 5200mAh nominal - 300 = > 4900mAh 

				Dlg1.Dispose();
				this.Show();
				this.BringToFront();
				this.Refresh();
			}

			// Polling starts only after the probe, so the first tick already has a CapacityLimit
			// to compare against.
			timerUpdate.Enabled=true;	
		}
		#endregion

		#region Buttons
		private void btnFailed_Click(object sender, System.EventArgs e)
		{
			// Stops the timer first so that a later tick cannot update labels or close the form a
			// second time.
			timerUpdate.Enabled=false;
			
			Global.AddLog("- (Battery voltage= "+(BatteryVoltage/1000).ToString("0.000")+" V )");	//ZD1306
			Global.AddLog("- (Battery current= "+BatteryCurrent.ToString("0")+" mA )");

			//ZD3237:Check battery capacity (contrary to BPDISP we allow do charge battery and move back into test)
			if(MaxCapacity<CapacityLimit)
			{
				Global.AddLog("- Battery capacity failed, < "+CapacityLimit.ToString()+" mA/h");
			}
			else
			{
				Global.AddLog("- (Battery capacity = "+MaxCapacity.ToString()+" mA/h)");
			}
			
			Global.AddLog("- Battery charging failed");

			// The Failed path always fails the test, whatever the capacity.
			Global.TestPassed=false;
			this.Visible=false;
			Close();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			timerUpdate.Enabled=false;
			// External voltage is logged only on boards where the timer measures it; on other
			// boards ExternalVoltage stays 0.
			if ((Global.PDAVersion>=13)|| (Global.PDAPartNo=="ZD0881")|| (Global.PDAPartNo=="ZD0882")) //OCA_1_0++
			{
				Global.AddLog("- (External voltage= "+ExternalVoltage.ToString("0.000")+" V )");	//ZD1391
			}
			Global.AddLog("- (Battery voltage= "+(BatteryVoltage/1000).ToString("0.000")+" V )");	//ZD1306
			Global.AddLog("- (Battery current= "+BatteryCurrent.ToString("0")+" mA )");
			
			//ZD3237:Stricter limit for battery capacity, test otherwise fails
			if(MaxCapacity<CapacityLimit)
			{
				Global.AddLog("- Battery capacity failed, < "+CapacityLimit.ToString()+" mA/h");
				Global.TestPassed=false;
			}
			else
			{
				Global.AddLog("- (Battery capacity = "+MaxCapacity.ToString()+" mA/h)");
				Global.TestPassed=true;
			}

			this.Visible=false;
			Close();
		}
		#endregion

		/// <summary>
		/// Return acts as OK and Backspace as Failed; KeyPreview lets the form see these keys
		/// before the controls.
		/// </summary>
		private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyData==Keys.Return)
			{
				btnOK_Click(this,e);
			}

			if(e.KeyData==Keys.Back)
			{
				btnFailed_Click(this,e);
			}
		}

		private void timerUpdate_Tick(object sender, System.EventArgs e)
		{
			// Each tick reads a fresh status. Any exception fails the test and closes the form, so
			// the timer is disabled before Close.
			PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2 PowerStatus;
			int power,status;
			
			PowerStatus=new PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2();
			power=0;
			status=0;
			try 
			{
				// Read status
				PRIROLOR.Platform.Utility.Win32.Power.GetSystemPowerStatusEx2(ref PowerStatus, Marshal.SizeOf(typeof(PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2)), 1);
				power=PowerStatus.ACLineStatus;
				status=PowerStatus.BatteryFlag;
				BatteryVoltage=PowerStatus.BatteryVoltage;		//ZD1306
				BatteryCurrent=PowerStatus.BatteryCurrent;
				MaxCapacity=PowerStatus.BatterymAHourConsumed;	//ZD3237
			}
			catch(Exception exc)
			{
				Global.AddLog("- PowerStatus Exception:");
				Global.AddLog("   Error: "+exc.Message);
				Global.TestPassed=false;
				timerUpdate.Enabled=false;
				this.Visible=false;
				Close();
				return;
			}
			
			// Display values
			if((power & 0x01)==0x01)
			{
				lblAC.Text="External Supply";
			}
			else
			{
				lblAC.Text="No External Supply";
			}
			
			// Bit 0x08 of BatteryFlag selects the charging text; for example, a flag of 0x09 shows
			// "Charging Battery".
			if((status & 0x08)==0x08)
			{
				lblBattery.Text="Charging Battery";
			}
			else
			{
				lblBattery.Text="Not Charging Battery";
			}
			
			// ZD1391: Measure external power
			if((Global.PDAVersion>=13)|| (Global.PDAPartNo=="ZD0881")|| (Global.PDAPartNo=="ZD0882")) //OCA_1_0
			{
				// Reads ADC channel 3 and scales it by the fixed divisor, using the same board
				// condition as the OK handler.
				ExternalVoltage=Global.MeasureADC(3)/0.188;			//ZD1391
				lblVext.Text="( External Voltage: "+ExternalVoltage.ToString("0.000")+" V )";	//ZD1391
			}

			// The millivolt reading is shown in volts, so 4123 becomes "4.123".
			lblVoltage.Text="( Battery Voltage: "+(BatteryVoltage/1000).ToString("0.000")+" V )";	//ZD1306
			lblCurrent.Text="( Battery Charging: "+BatteryCurrent.ToString("0")+" mA )";
			lblCapacity.Text="( Max. Capacity: "+MaxCapacity.ToString("0")+" mA/h )";

			this.BringToFront();
			Application.DoEvents();

			// ZD1922: Add remote mode
			if(Global.LoopAll)
			{
				timerUpdate.Enabled=false;
				System.Threading.Thread.Sleep (500);
				btnOK_Click(this,e);
			}
		}


		// ZD1713: Read actual battery capacity
		private int ExpectedCapacity()
		{
			// Default expected capacity, kept whenever the battery cannot be read or reports a
			// different ID.
			int retval=4800;
			int ioctlreturnsz=32;
			int ret=0;
			bool IOCTL_ret;
			byte[] outbuf = new byte[32];
			byte battid;

			string KernelVer=Global.GetKernelVersion();
			// Compares kernel versions as integers with the dots removed, so "2.0.0037" gives
			// 200037 and passes, while "1.9.0050" gives 190050 and is only logged.
			if (Convert.ToInt32(KernelVer.Replace(".",""))>= 200037) 
			{
				// Use CreateFile instead of GetDeviceByPrefix()
				IntPtr hdev=CreateFile("BAT1:",0x0C0000000,0x00,IntPtr.Zero,0x03,0x00,IntPtr.Zero);
				if(hdev!=new IntPtr(-1))
				{
					// Up to three attempts, 500 ms apart. A successful call breaks out with
					// timecount still above 0, so the error below is logged only after three
					// failures.
					int timecount=3;
					while(timecount>0)
					{
						System.Threading.Thread.Sleep (500);
						Application.DoEvents();
						IOCTL_ret=DeviceIoControlCE(hdev, 0x01011F9C, outbuf, 0, outbuf, ioctlreturnsz, ref ret, IntPtr.Zero);
						if(IOCTL_ret)
						{
							// Keeps bits 2 to 4 of byte 16. For example, 0x13 & 0x1C gives 0x10,
							// which selects 5200; any other value keeps 4800.
							battid=Convert.ToByte(outbuf[16] & 0x1C);			//ZD3237
							if(battid == 0x10)//---> Battery ID = 0x10 for 5200 mAh batteries 
							{
								retval=5200;
								Global.AddLog("- BatteryID: "+battid);	//ZD3247 save battery ID compare expected capacity
								break;
							}
							break;
						}
						timecount--;
					}
					if(timecount==0)
					{
						Global.AddLog("- Error during: DeviceIOControlCE");
					}
					// ZD1713: Close handle to battery device
					CloseHandle(hdev);
				}
				else
				{
					Global.AddLog("- Error during: CreateFile 'BAT1:'");
				}
			}
			else
			{
				Global.AddLog("- Kernelversion < 2.0.0037  ("+KernelVer+")");
			}

			Global.AddLog("- (Expected capacity: "+retval.ToString()+" mA/h)");

			return retval;
		}
	}


	public class frmPCBID : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by the Yes/No buttons or keys and polled by WaitYesNo. It is reset to None before
		/// each question.
		/// </summary>
		private DialogResult ButtonClicked;
		/// <summary>
		/// Lets CheckPCBInfo write without asking for the password; it is set only in the Load
		/// handler.
		/// </summary>
		private bool MACPresent;
		private bool PasswordOK;						// For PRIROLOR-service
		/// <summary>
		/// Set after any EEPROM write; CheckPCBID then uses it to decide whether to run the recheck
		/// pass.
		/// </summary>
		private bool EEPROMUpdated;

		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.ListBox listPCBID;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.Button btnYes;

		public frmPCBID()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Centres horizontally on a 240-pixel-wide screen and uses half that margin at the
			// top, e.g. Left 11 and Top 5 for a form 218 pixels wide.
			this.Left=(240-this.Width)/2;
			this.Top=this.Left/2;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnNo = new System.Windows.Forms.Button();
			this.btnYes = new System.Windows.Forms.Button();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.listPCBID = new System.Windows.Forms.ListBox();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// btnNo
			// 
			this.btnNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.btnNo.Location = new System.Drawing.Point(144, 232);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(64, 24);
			this.btnNo.TabIndex = 3;
			this.btnNo.Text = "No";
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// btnYes
			// 
			this.btnYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.btnYes.Location = new System.Drawing.Point(64, 232);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(64, 24);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "Yes";
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// txtMessage
			// 
			this.txtMessage.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtMessage.Location = new System.Drawing.Point(8, 8);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.Size = new System.Drawing.Size(200, 112);
			this.txtMessage.TabIndex = 1;
			this.txtMessage.Text = "Message";
			// 
			// listPCBID
			// 
			this.listPCBID.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
			this.listPCBID.Location = new System.Drawing.Point(8, 136);
			this.listPCBID.Name = "listPCBID";
			this.listPCBID.Size = new System.Drawing.Size(200, 80);
			this.listPCBID.TabIndex = 0; 
			// 
			// frmPCBID
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(218, 263);
			this.ControlBox = false;
			this.Controls.Add(this.listPCBID);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.btnNo);
			this.KeyPreview = true;
			this.Name = "frmPCBID";
			this.Text = "Check PCB-ID's";
			this.Load += new System.EventHandler(this.frmPCBID_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.ResumeLayout(false);

		}
		#endregion

		#region Start/stop procedure
		private void frmPCBID_Load(object sender, System.EventArgs e)
		{
			if(System.IO.File.Exists(@"\temp\mac.txt"))
			{
				// The MAC file alone is not enough; MACPresent is set only in debug mode or a
				// "PRIROLOR" test mode, and it then allows EEPROM writes without a password.
				if(Global.DebugMode || Global.TestMode.ToUpper()=="PRODUCTIONBK" || Global.TestMode.ToUpper()=="SERVICEBK") 
				{
					MACPresent=true;
				}
			}
			// Load runs before the form appears, so the form is shown and painted first; the whole
			// check then runs synchronously and the form closes with its result.
			this.Show();
			this.BringToFront();
			this.Refresh();

			Global.TestPassed=CheckPCBID();
			this.Visible=false;
			Close();
		}
		#endregion

		#region Buttons
		private void btnNo_Click(object sender, System.EventArgs e)
		{
			ButtonClicked=System.Windows.Forms.DialogResult.No;
		}

		private void btnYes_Click(object sender, System.EventArgs e)
		{
			ButtonClicked=System.Windows.Forms.DialogResult.Yes;
		}
		#endregion

		private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyData==Keys.Return)
			{
				btnYes_Click(this,e);
			}

			if(e.KeyData==Keys.Back)
			{
				btnNo_Click(this,e);
			}
		}

#region "Boardlabel procedures"
		/// <summary>
		/// Checks the boards in a first pass that may rewrite their EEPROM records. If anything was
		/// written, it rereads all boards in a check-only second pass. Returns true when no
		/// mismatch was found, or when the recheck passes.
		/// </summary>
		private bool CheckPCBID()
		{
			txtMessage.Text="Comparing PCD-ID's with EEPROM ...\r\n";
			btnYes.Enabled=false;
			btnNo.Enabled=false;

			frmBusy frmBusy=new frmBusy();
			frmBusy.Show();
			Application.DoEvents();

			bool retvalue=false;
			bool MismatchFound=false;

			try
			{
				ISystemInfo system_info=SystemInfoFactory.CreateSystemInfo ();

				IPcbInfo PDAInfo;
				PDAInfo=system_info.PcbInfos[Pcb.Pda];		// PDA PCB can be unsealed or sealed

				frmBusy.Hide();			// To show info messages next to PCB-ID (done via listPCBID)
				this.BringToFront();
				
				DisplayPCBInfo(PDAInfo,"PDA");
				// The EEPROM offsets 3952, 3984, 4016 and 4048 are 32 apart, one 32-byte record
				// per board, matching the size written by CheckPCBInfo.
				if(!CheckPCBInfo(PDAInfo,"PDA",3952,MACPresent,false))
					MismatchFound=true;

				IPcbInfo CommInfo;
				CommInfo=system_info.PcbInfos[Pcb.Frontend];	// Communication PCB
				
				DisplayPCBInfo(CommInfo,"FrontEnd");
				if (!CheckPCBInfo(CommInfo, "FrontEnd", 3984, MACPresent, false))
					MismatchFound=true;
								
				IPcbInfo DisplayInfo;
				DisplayInfo=system_info.PcbInfos[Pcb.Display];		// Display PCB

				DisplayPCBInfo(DisplayInfo,"Display");
				if (!CheckPCBInfo(DisplayInfo, "Display", 4016, MACPresent, false))
					MismatchFound=true;

				IPcbInfo CamMicInfo;
				CamMicInfo=system_info.PcbInfos[Pcb.CameraMic];		// CamMic PCB
				// The Camera/Mic board is displayed and checked only for these two board types,
				// but its version is still copied into Global below.
				if(Global.BoardType.ToUpper()=="TYPE2250" || Global.BoardType.ToUpper()=="TYPE2270")	//OCA_1_0c
				{
					DisplayPCBInfo(CamMicInfo,"Camera/Mic.");
					if (!CheckPCBInfo(CamMicInfo, "Camera/Mic.", 4048, MACPresent, false))
						MismatchFound=true;
				}
				
				// Get version numbers
				Global.PDAVersion=PDAInfo.VersionNoPcb;
				Global.PDAPartNo=PDAInfo.PartNo;
				Global.FrontEndVersion=CommInfo.VersionNoPcb;
				Global.DisplayVersion=DisplayInfo.VersionNoPcb;
				Global.CameraMicVersion=CamMicInfo.VersionNoPcb;

				// A mismatch without any EEPROM write fails the test at once. After a write, the
				// result depends only on the recheck.
				if(MismatchFound)
				{
					if(EEPROMUpdated)
					{
						// EEPROM was updated, recheck
						txtMessage.Text="Rechecking ...\r\n";
						listPCBID.Items.Clear();

						frmBusy.Show();
						frmBusy.BringToFront();
						Application.DoEvents();

						system_info=SystemInfoFactory.CreateSystemInfo();
						PDAInfo=system_info.PcbInfos[Pcb.Pda];		// PDA PCB can be unsealed or sealed

						frmBusy.Hide();			// To show info messages next to PCB-ID (done via listPCBID)
						this.BringToFront();

						// Recheck with ActionPossible false and CheckOnly true, so nothing is
						// written. A remaining mismatch can only be acknowledged with the Ok
						// button.
						if(!CheckPCBInfo(PDAInfo,"PDA",3952,false,true))
						{
							Global.AddLog("- PCB-ID failed for PDA-board");
							retvalue=true;
						}
					
						CommInfo=system_info.PcbInfos[Pcb.Frontend];	// Communication PCB
						if(!CheckPCBInfo(CommInfo,"FrontEnd",3984,false,true))
						{
							Global.AddLog("- PCB-ID failed for FrontEnd-board");
							retvalue=true;
						}
					
						DisplayInfo=system_info.PcbInfos[Pcb.Display];		// Display PCB
						if(!CheckPCBInfo(DisplayInfo,"Display",4016,false,true))
						{
							Global.AddLog("- PCB-ID failed for Display-board");
							retvalue=true;
						}

						CamMicInfo=system_info.PcbInfos[Pcb.CameraMic];		// CamMic PCB
						if(Global.BoardType.ToUpper()=="TYPE2250" || Global.BoardType.ToUpper()=="TYPE2270")	//OCA_1_0c
						{
							if(!CheckPCBInfo(CamMicInfo,"Camera/Mic.",4048,false,true))
							{
								Global.AddLog("- PCB-ID failed for Camera/Mic-board");
								retvalue=true;
							}
						}
						// Runs after every recheck, whether it passed or not.
						Global.MakePCBFile(	Global.GetSerialNumber(),
											Global.GetHWVersion(),
											Global.GetMACAddress(false),
											Global.GetMACAddress(true));
					}
					else		// EEPROM was not updated (service)
					{
						retvalue=true;
					}
				}

			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: "+exc.Message);
				// Any exception fails the check; the finally block still disposes the busy form.
				return false;
			}
			finally
			{
				frmBusy.Dispose();
				this.BringToFront();
			}

			return !retvalue;
		}

		private void DisplayPCBInfo(IPcbInfo PCBInfo,string Header)
		{
			// Clears the list first, so it shows only the board displayed last.
			listPCBID.Items.Clear();
			// An empty part number means the board is absent; no status lines are shown for it.
			if(PCBInfo.PartNo=="")
			{
				listPCBID.Items.Add(Header+" - Not present");
				Global.AddLog("- "+Header+": Not present");
				return;
			}
			else
			{
				listPCBID.Items.Add(Header+" - "+PCBInfo.PartNo+":");

				listPCBID.Items.Add("- Version PCB.Mount: "+PCBInfo.VersionNoPcb.ToString("00")+"."+PCBInfo.VersionNoMount.ToString("00"));
				listPCBID.Items.Add("- Date: "+PCBInfo.ProgrammingDate.Year+"-"+PCBInfo.ProgrammingDate.Month.ToString("00")+"-"+PCBInfo.ProgrammingDate.Day.ToString("00"));
				// Zero-padded fields keep the layout fixed; for example, batch 1234 and PCB number
				// 7 give "-000001234-007".
				listPCBID.Items.Add("- Supplier: "+PCBInfo.SupplierID.Trim()+"-"+PCBInfo.SupplierBatch.ToString("000000000")+"-"+PCBInfo.UniquePcbNo.ToString("000"));
				//NOTE:Don't split supplier info on more lines (scanned for in Dispatch)
				listPCBID.Items.Add("- PO: "+PCBInfo.OraclePONo.ToString("00000000")+"-"+PCBInfo.OraclePORelease.ToString("000"));

				if((PCBInfo.Status & PcbInfoStatus.I2CReadError)==PcbInfoStatus.I2CReadError)
				{
					listPCBID.Items.Add("- EEPROM Read Error !!");
					Global.AddLog("- "+Header+": EEPROM Read Error");
				}

				if((PCBInfo.Status & PcbInfoStatus.uLanReadError)==PcbInfoStatus.uLanReadError)
				{
					listPCBID.Items.Add("- uLan Read Error !!");
					Global.AddLog("- "+Header+": uLan Read Error");
				}

				if((PCBInfo.Status & PcbInfoStatus.Mismatch)==PcbInfoStatus.Mismatch)
				{
					listPCBID.Items.Add("- uLan/EEPROM Mismatch !!");
					Global.AddLog("- "+Header+": uLan/EEPROM Mismatch");

				}
			}
			Application.DoEvents();
			return;
		}

		/// <summary>
		/// Returns true only when the status is OK. Otherwise it reports the problem and may write
		/// PCBInfo.raw into the board's EEPROM record, but it still returns false so that the
		/// caller counts a mismatch.
		/// </summary>
		private bool CheckPCBInfo(IPcbInfo PCBInfo,string BoardName,uint EEPROMOffset, bool ActionPossible, bool CheckOnly)
		{
			bool DoIt=false;
			
			bool MismatchFound=false;
			// Each board's record is 32 bytes, so a write at 3952 covers bytes 3952 to 3983 and
			// ends just before the FrontEnd record.
			uint EEPROMSize=0x020;

			// Writing is allowed only in debug mode, in the two "PRIROLOR" test modes, or when
			// ActionPossible is passed in; CheckOnly always wins and turns writing off.
			if(ActionPossible || Global.DebugMode || Global.TestMode.ToUpper()=="PRODUCTIONBK" || Global.TestMode.ToUpper()=="SERVICEBK") 
			{
				if(!CheckOnly)
					DoIt=true;
			}

			// An absent board is never written, even in the write-enabled modes.
			if(PCBInfo.PartNo==""){DoIt=false;}		// Board is not present
			
			if(PCBInfo.Status!=PcbInfoStatus.OK)
			{
				if(((PCBInfo.Status & PcbInfoStatus.uLanReadError)==PcbInfoStatus.uLanReadError))
				{
								txtMessage.Text+="PCB-ID could not be read from board.\r\nPossible uLan error on: "+BoardName+"\r\n";
				}
							
				// An empty EEPROM is queued for rewriting without asking when writing is allowed.
				// The Mismatch question below is then skipped through !MismatchFound.
				if(((PCBInfo.Status & PcbInfoStatus.I2CReadError)==PcbInfoStatus.I2CReadError))
				{
								txtMessage.Text+="No contents in EEPROM for: "+BoardName+"\r\n";
								if(DoIt)
								{
									MismatchFound=true;
								}
				}
							
				if((PCBInfo.Status & PcbInfoStatus.Mismatch)==PcbInfoStatus.Mismatch && !MismatchFound)
				{
					txtMessage.Text+="Mismatch between PCB-ID and EEPROM contents on: "+BoardName+"\r\n";
					if(DoIt)
					{
						txtMessage.Text+="\r\nUpdate EEPROM with PCB-ID contents ?\r\n";
					}
					
					// Clears the previous answer; otherwise WaitYesNo would return at once with
					// the last board's choice.
					ButtonClicked=System.Windows.Forms.DialogResult.None;
					if(WaitYesNo(DoIt))
					{
						if(DoIt)
						{
							MismatchFound=true;
						}
					}
				}
							
				txtMessage.SelectionStart=txtMessage.TextLength;
				txtMessage.ScrollToCaret();
				this.BringToFront();
				this.Refresh();

				if(MismatchFound)
				{
					// Asks for the password once per form; after a correct entry PasswordOK skips
					// the prompt for the remaining boards.
					if(!ActionPossible && !PasswordOK)
					{
						if(Global.DebugMode || Global.TestMode.ToUpper()=="PRODUCTIONBK" || Global.TestMode.ToUpper()=="SERVICEBK") 
						{
							string Password="";
							try
							{
								
								InputBoxResult result = InputBox.Show("Enter password (production login):", "Updating EEPROM", "", true, -1, -1);
								Password=result.Text;
							}
							catch (Exception exc)
							{
								Global.AddLog("- InputBox Exception:");
								Global.AddLog("   Error: "+exc.Message);
								return false;
							}

							if(Password=="<production-password>")
							{
								Global.AddLog("- Password correctly entered");
								PasswordOK=true;
							}
							else
							{
								// An empty entry cancels silently, while a wrong one is logged and
								// shown. Either way nothing is written.
								if(Password!="")
								{
									Global.AddLog("- Incorrect password entered");
									MessageBox.Show("Password not correct","Updating EEPROM", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
								}
								return false;
							}

						}
					}

					//Get PCB-ID and write to EEPROM
					txtMessage.Text+="Updating EEPROM for: "+BoardName+"\r\n";
					Global.WriteEEPROM(EEPROMOffset,EEPROMSize,PCBInfo.raw,false);
					EEPROMUpdated=true;		// Not reset to false when finished, because all boards are checked and displayed
				}
				// Also returned after a successful write; the caller relies on EEPROMUpdated to
				// start the recheck.
				return false;
			}	
			else
			{
				txtMessage.Text+=BoardName+" "+PCBInfo.PartNo+": OK\r\n";
				Global.AddLog("- "+BoardName+": OK");
				return true;
			}
		}

		/// <summary>
		/// Blocks by pumping messages every 200 ms until a button or key sets ButtonClicked, or
		/// Global.TestAbort is set. Returns true only for Yes. With ActionPossible false it hides
		/// Yes and relabels No as "Ok", so the user can only acknowledge.
		/// </summary>
		private bool WaitYesNo(bool ActionPossible)
		{
			if(!ActionPossible)
			{
				btnYes.Visible=false;
				btnNo.Text="Ok";
			}
			else
			{
				btnYes.Enabled=true;
			}
			btnNo.Enabled=true;
			txtMessage.SelectionStart=txtMessage.TextLength;
			txtMessage.ScrollToCaret();

			do
			{
				this.BringToFront();
				Application.DoEvents();
				System.Threading.Thread.Sleep (200);
			}	while((ButtonClicked==System.Windows.Forms.DialogResult.None) && (!Global.TestAbort));

			btnNo.Enabled=false;
			btnYes.Enabled=false;
			btnNo.Text="No";
			this.Refresh();

			if(ButtonClicked==System.Windows.Forms.DialogResult.Yes)
				return true;
			else
				return false;
		}
#endregion
	}
}
