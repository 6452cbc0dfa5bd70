// PDA-Test
// Main window

using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.IO;
using PRIROLOR.Platform.Utility.Win32;
using File = System.IO.File;

namespace PDA_Test
{
	/// <summary>
	/// Full-screen main window of the handheld test program. At load it checks the unit and its
	/// libraries and builds the test checklist from a testlist file. The Run/Stop button runs the
	/// checked tests in list order. Messages queued in Global are copied into the Log tab. State
	/// shared with the test dialogs travels through static Global members such as TestPassed,
	/// TestAbort, StopMode and LoopAll.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		// Number of tests
		const int NoOfTests = 18;

		// List for selected testfunctions
		private struct TestList
		{
			/// <summary>
			/// Test name as read from the testlist file. It selects the checkbox in CreateTestList
			/// and is written to the log and to the PCB result file.
			/// </summary>
			public string Name;
			/// <summary>
			/// Initial checked state for the checkbox. It is true when the file's status field is +
			/// or OK.
			/// </summary>
			public bool Enabled;
			/// <summary>
			/// True for entries accepted from the file or from the default list. Only visible
			/// entries get a checkbox bound and are written to \Temp\PCB.txt.
			/// </summary>
			public bool Visible;
			/// <summary>
			/// Checkbox bound to this entry, or null when the name matched no checkbox.
			/// btnTest_Click skips null entries and compares this reference to choose which test
			/// method runs.
			/// </summary>
			public CheckBox Ctrl;
			/// <summary>
			/// Result of the latest attempt at this test in the last run.
			/// </summary>
			public bool Passed;
			/// <summary>
			/// Set once a passed result has been appended to \Temp\PCB.txt, so later runs in this
			/// session don't append it again. Failed results stay unsaved and are written again
			/// after each run.
			/// </summary>
			public bool Saved;
		}
		/// <summary>
		/// Allocated in frmMain_Load before CreateTestList fills it. The index order here is the
		/// run order, which is the order of accepted lines in the testlist file.
		/// </summary>
		private TestList[] Tests;
		
		/// <summary>
		/// Tab indices as frmMain_Load rebuilds the tab control: Tests 0, Functions 1, Options 2,
		/// Log 3. KeyDown_Click compares the selected index against these.
		/// </summary>
		const int tabTestNum = 0;
		const int tabFunctionsNum = 1;
		const int tabOptionsNum = 2;
		const int tabLogNum = 3;
		/// <summary>
		/// The Debug page is appended only by a DEBUGMODE line in the testlist or by the F7+F10
		/// unlock, and then lands at index 4. The Right-arrow handler uses this value as its upper
		/// limit.
		/// </summary>
		const int tabDebugNum = 4;

		/// <summary>
		/// Instance created at startup; everything else in this form reaches Global through static
		/// members.
		/// </summary>
		private Global cGlobal;
		/// <summary>
		/// A new player is created for each headphone test and disposed in that test's finally
		/// block.
		/// </summary>
		private PInvokeLibrary.WaveOut wo;
		/// <summary>
		/// True while btnTest_Click is looping. A second Run/Stop click (or F6) then only sets
		/// Global.TestAbort, and F8 power-off is ignored.
		/// </summary>
		private bool TestRunning = false;

		// Some runtime variables
		private bool ButtonClicked = false;
		/// <summary>
		/// Set by the volume slider and polled by the headphone test loop, which applies the new
		/// volume and clears the flag.
		/// </summary>
		private bool HTVolumeChanged = false;
		/// <summary>
		/// Key-down flags for F7 and F10, cleared on key-up. Pressing one while the other is held
		/// unlocks the Debug tab in PRODUCTIONBK mode.
		/// </summary>
		private bool F7Pressed = false;
		private bool F10Pressed = false;
		
		private System.Windows.Forms.CheckBox checkUSB;
		private System.Windows.Forms.CheckBox checkSDcard;
		private System.Windows.Forms.CheckBox checkCFcard;
		private System.Windows.Forms.CheckBox checkLights;
		private System.Windows.Forms.CheckBox checkDisplay;
		private System.Windows.Forms.RadioButton radioIgnoreErrors;
		private System.Windows.Forms.RadioButton radioLoopOnError;
		private System.Windows.Forms.RadioButton radioStopOnError;
		private System.Windows.Forms.CheckBox checkClock;
		private System.Windows.Forms.TabControl tabSetup;
		private System.Windows.Forms.TabPage tabTests;
		private System.Windows.Forms.TabPage tabFunctions;
		private System.Windows.Forms.TabPage tabOptions;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.TabPage tabDebug;
		private System.Windows.Forms.Label lblInfo;
		/// <summary>
		/// Fires once 500 ms after start and then disables itself; each later use re-enables it
		/// with a 2000 ms interval to clear the status label.
		/// </summary>
		private System.Windows.Forms.Timer timerUpdate;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.CheckBox checkMic;
		private System.Windows.Forms.CheckBox checkCamera;
		private System.Windows.Forms.CheckBox checkTouchpad;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.CheckBox checkKeys;
		private System.Windows.Forms.CheckBox checkHeadphone;
		private System.Windows.Forms.CheckBox checkLAN;
		/// <summary>
		/// Shown only during the microphone and headphone tests. A tap, or Enter while it is
		/// visible, sets ButtonClicked to end their wait loops.
		/// </summary>
		private System.Windows.Forms.Button btnTap;
		private System.Windows.Forms.CheckBox checkLoopAll;
		/// <summary>
		/// Placeholder entry: when it is checked, the run records a pass without testing anything.
		/// </summary>
		private System.Windows.Forms.CheckBox checkNotUsed;
		private System.Windows.Forms.CheckBox checkLogFile;
		private System.Windows.Forms.CheckBox checkBattery;
		private System.Windows.Forms.CheckBox checkMAC;
		private System.Windows.Forms.CheckBox checkSerial;
		/// <summary>
		/// Started at the end of a run while Run Test is disabled. Its first tick, after 1000 ms,
		/// enables the button again.
		/// </summary>
		private System.Windows.Forms.Timer timerStop;
		private System.Windows.Forms.ListBox listLog;
		private System.Windows.Forms.CheckBox checkSupplies;
		private System.Windows.Forms.CheckBox checkPCBID;
		/// <summary>
		/// Range 0..15 with a default of 14. TestHeadphone converts the value into codec
		/// attenuation.
		/// </summary>
		private System.Windows.Forms.TrackBar trackVolume;
		private System.Windows.Forms.Label lblHTVolume;
		/// <summary>
		/// Ticks every second to bring the window to the top and flush queued log messages. Dialog
		/// and long-running handlers switch it off while they work.
		/// </summary>
		private System.Windows.Forms.Timer timerFocus;
		private System.Windows.Forms.Button btnTouchTracking;
		private System.Windows.Forms.Button btnKeyboard;
		private System.Windows.Forms.Button btnCalibrate;
		private System.Windows.Forms.Button btnBacklight;
		private System.Windows.Forms.Button btnTurnOff;
		private System.Windows.Forms.Button btnEditor;
		private System.Windows.Forms.Button btnAbout;
		/// <summary>
		/// Scales the CF test by 100 and the SD/MMC test by 20.
		/// </summary>
		private System.Windows.Forms.CheckBox chkLargeTestFile;
		private System.Windows.Forms.Button btnAllTests;
		private System.Windows.Forms.Button btnNoneTests;
		private System.Windows.Forms.Button btnDefaultE2;
		private System.Windows.Forms.Button btnEraseE2;
		private System.Windows.Forms.CheckBox checkTracking;
		private System.Windows.Forms.Label lblLoopDelay;
		/// <summary>
		/// Seconds to wait between loops when Loop all is on. Text that does not parse as a number
		/// counts as 0.
		/// </summary>
		private System.Windows.Forms.TextBox txtLoopDelay;
		/// <summary>
		/// Soft input panel, shown only while the loop-delay box has focus.
		/// </summary>
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

		/// <summary>
		/// coredll.dll imports used to find the taskbar window and post it a message after the
		/// shell OnTop registry value is changed.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "FindWindow")]
		private static extern IntPtr FindWindow(string className, string appName);

		/// <summary>
		/// Posted asynchronously; the return value is ignored at both call sites.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "PostMessage")]
		private static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Makes the Paint handler maximize the window only on the first paint.
		/// </summary>
		bool firstPaint = true;
		
		/// <summary>
		/// Real startup work happens in frmMain_Load, not in the constructor.
		/// </summary>
		public frmMain()
		{
			InitializeComponent();
		}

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
			this.lblInfo = new System.Windows.Forms.Label();
			this.timerUpdate = new System.Windows.Forms.Timer();
			this.tabSetup = new System.Windows.Forms.TabControl();
			this.tabTests = new System.Windows.Forms.TabPage();
			this.checkTracking = new System.Windows.Forms.CheckBox();
			this.checkPCBID = new System.Windows.Forms.CheckBox();
			this.checkSupplies = new System.Windows.Forms.CheckBox();
			this.checkMAC = new System.Windows.Forms.CheckBox();
			this.checkBattery = new System.Windows.Forms.CheckBox();
			this.checkNotUsed = new System.Windows.Forms.CheckBox();
			this.checkLAN = new System.Windows.Forms.CheckBox();
			this.checkHeadphone = new System.Windows.Forms.CheckBox();
			this.checkCamera = new System.Windows.Forms.CheckBox();
			this.checkMic = new System.Windows.Forms.CheckBox();
			this.checkClock = new System.Windows.Forms.CheckBox();
			this.btnNoneTests = new System.Windows.Forms.Button();
			this.btnAllTests = new System.Windows.Forms.Button();
			this.checkUSB = new System.Windows.Forms.CheckBox();
			this.checkSDcard = new System.Windows.Forms.CheckBox();
			this.checkCFcard = new System.Windows.Forms.CheckBox();
			this.checkLights = new System.Windows.Forms.CheckBox();
			this.checkDisplay = new System.Windows.Forms.CheckBox();
			this.checkTouchpad = new System.Windows.Forms.CheckBox();
			this.checkKeys = new System.Windows.Forms.CheckBox();
			this.tabOptions = new System.Windows.Forms.TabPage();
			this.txtLoopDelay = new System.Windows.Forms.TextBox();
			this.lblLoopDelay = new System.Windows.Forms.Label();
			this.checkSerial = new System.Windows.Forms.CheckBox();
			this.checkLogFile = new System.Windows.Forms.CheckBox();
			this.checkLoopAll = new System.Windows.Forms.CheckBox();
			this.radioIgnoreErrors = new System.Windows.Forms.RadioButton();
			this.radioLoopOnError = new System.Windows.Forms.RadioButton();
			this.radioStopOnError = new System.Windows.Forms.RadioButton();
			this.tabDebug = new System.Windows.Forms.TabPage();
			this.chkLargeTestFile = new System.Windows.Forms.CheckBox();
			this.btnDefaultE2 = new System.Windows.Forms.Button();
			this.lblHTVolume = new System.Windows.Forms.Label();
			this.trackVolume = new System.Windows.Forms.TrackBar();
			this.btnEraseE2 = new System.Windows.Forms.Button();
			this.tabFunctions = new System.Windows.Forms.TabPage();
			this.btnBacklight = new System.Windows.Forms.Button();
			this.btnTurnOff = new System.Windows.Forms.Button();
			this.btnEditor = new System.Windows.Forms.Button();
			this.btnAbout = new System.Windows.Forms.Button();
			this.btnCalibrate = new System.Windows.Forms.Button();
			this.btnKeyboard = new System.Windows.Forms.Button();
			this.btnTouchTracking = new System.Windows.Forms.Button();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.listLog = new System.Windows.Forms.ListBox();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnTest = new System.Windows.Forms.Button();
			this.btnTap = new System.Windows.Forms.Button();
			this.timerStop = new System.Windows.Forms.Timer();
			this.timerFocus = new System.Windows.Forms.Timer();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.tabSetup.SuspendLayout();
			this.tabTests.SuspendLayout();
			this.tabOptions.SuspendLayout();
			this.tabDebug.SuspendLayout();
			this.tabFunctions.SuspendLayout();
			this.tabLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblInfo
			// 
			this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.lblInfo.Location = new System.Drawing.Point(8, 216);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(224, 16);
			this.lblInfo.Text = "Starting 2250/2270";
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// timerUpdate
			// 
			this.timerUpdate.Enabled = true;
			this.timerUpdate.Interval = 500;
			this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
			// 
			// tabSetup
			// 
			this.tabSetup.Controls.Add(this.tabTests);
			this.tabSetup.Controls.Add(this.tabOptions);
			this.tabSetup.Controls.Add(this.tabDebug);
			this.tabSetup.Controls.Add(this.tabFunctions);
			this.tabSetup.Controls.Add(this.tabLog);
			this.tabSetup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.tabSetup.Location = new System.Drawing.Point(0, 0);
			this.tabSetup.Name = "tabSetup";
			this.tabSetup.SelectedIndex = 0;
			this.tabSetup.Size = new System.Drawing.Size(240, 208);
			this.tabSetup.TabIndex = 3;
			this.tabSetup.GotFocus += new System.EventHandler(this.tabSetup_GotFocus);
			this.tabSetup.SelectedIndexChanged += new System.EventHandler(this.tabSetup_Changed);
			// 
			// tabTests
			// 
			this.tabTests.Controls.Add(this.checkTracking);
			this.tabTests.Controls.Add(this.checkPCBID);
			this.tabTests.Controls.Add(this.checkSupplies);
			this.tabTests.Controls.Add(this.checkMAC);
			this.tabTests.Controls.Add(this.checkBattery);
			this.tabTests.Controls.Add(this.checkNotUsed);
			this.tabTests.Controls.Add(this.checkLAN);
			this.tabTests.Controls.Add(this.checkHeadphone);
			this.tabTests.Controls.Add(this.checkCamera);
			this.tabTests.Controls.Add(this.checkMic);
			this.tabTests.Controls.Add(this.checkClock);
			this.tabTests.Controls.Add(this.btnNoneTests);
			this.tabTests.Controls.Add(this.btnAllTests);
			this.tabTests.Controls.Add(this.checkUSB);
			this.tabTests.Controls.Add(this.checkSDcard);
			this.tabTests.Controls.Add(this.checkCFcard);
			this.tabTests.Controls.Add(this.checkLights);
			this.tabTests.Controls.Add(this.checkDisplay);
			this.tabTests.Controls.Add(this.checkTouchpad);
			this.tabTests.Controls.Add(this.checkKeys);
			this.tabTests.Location = new System.Drawing.Point(4, 22);
			this.tabTests.Name = "tabTests";
			this.tabTests.Size = new System.Drawing.Size(232, 182);
			this.tabTests.Text = "Tests";
			// 
			// checkTracking
			// 
			this.checkTracking.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkTracking.Location = new System.Drawing.Point(168, 80);
			this.checkTracking.Name = "checkTracking";
			this.checkTracking.Size = new System.Drawing.Size(80, 16);
			this.checkTracking.TabIndex = 0;
			this.checkTracking.Text = "Tracking";
			this.checkTracking.Visible = false;
			// 
			// checkPCBID
			// 
			this.checkPCBID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkPCBID.Location = new System.Drawing.Point(168, 56);
			this.checkPCBID.Name = "checkPCBID";
			this.checkPCBID.Size = new System.Drawing.Size(80, 16);
			this.checkPCBID.TabIndex = 1;
			this.checkPCBID.Text = "PCB ID";
			this.checkPCBID.Visible = false;
			this.checkPCBID.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkSupplies
			// 
			this.checkSupplies.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkSupplies.Location = new System.Drawing.Point(168, 32);
			this.checkSupplies.Name = "checkSupplies";
			this.checkSupplies.Size = new System.Drawing.Size(80, 16);
			this.checkSupplies.TabIndex = 2;
			this.checkSupplies.Text = "Supplies";
			this.checkSupplies.Visible = false;
			this.checkSupplies.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkMAC
			// 
			this.checkMAC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkMAC.Location = new System.Drawing.Point(168, 8);
			this.checkMAC.Name = "checkMAC";
			this.checkMAC.Size = new System.Drawing.Size(80, 16);
			this.checkMAC.TabIndex = 3;
			this.checkMAC.Text = "MAC";
			this.checkMAC.Visible = false;
			this.checkMAC.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkBattery
			// 
			this.checkBattery.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkBattery.Location = new System.Drawing.Point(88, 128);
			this.checkBattery.Name = "checkBattery";
			this.checkBattery.Size = new System.Drawing.Size(80, 16);
			this.checkBattery.TabIndex = 4;
			this.checkBattery.Text = "Battery";
			this.checkBattery.Visible = false;
			this.checkBattery.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkNotUsed
			// 
			this.checkNotUsed.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkNotUsed.Location = new System.Drawing.Point(88, 152);
			this.checkNotUsed.Name = "checkNotUsed";
			this.checkNotUsed.Size = new System.Drawing.Size(80, 16);
			this.checkNotUsed.TabIndex = 5;
			this.checkNotUsed.Text = "Not Used";
			this.checkNotUsed.Visible = false;
			this.checkNotUsed.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkLAN
			// 
			this.checkLAN.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkLAN.Location = new System.Drawing.Point(88, 32);
			this.checkLAN.Name = "checkLAN";
			this.checkLAN.Size = new System.Drawing.Size(80, 16);
			this.checkLAN.TabIndex = 6;
			this.checkLAN.Text = "LAN";
			this.checkLAN.Visible = false;
			this.checkLAN.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkHeadphone
			// 
			this.checkHeadphone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkHeadphone.Location = new System.Drawing.Point(88, 104);
			this.checkHeadphone.Name = "checkHeadphone";
			this.checkHeadphone.Size = new System.Drawing.Size(80, 16);
			this.checkHeadphone.TabIndex = 7;
			this.checkHeadphone.Text = "Headph.";
			this.checkHeadphone.Visible = false;
			this.checkHeadphone.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkCamera
			// 
			this.checkCamera.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkCamera.Location = new System.Drawing.Point(88, 80);
			this.checkCamera.Name = "checkCamera";
			this.checkCamera.Size = new System.Drawing.Size(80, 16);
			this.checkCamera.TabIndex = 8;
			this.checkCamera.Text = "Camera";
			this.checkCamera.Visible = false;
			this.checkCamera.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkMic
			// 
			this.checkMic.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkMic.Location = new System.Drawing.Point(88, 56);
			this.checkMic.Name = "checkMic";
			this.checkMic.Size = new System.Drawing.Size(80, 16);
			this.checkMic.TabIndex = 9;
			this.checkMic.Text = "Mic. Left";
			this.checkMic.Visible = false;
			this.checkMic.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkClock
			// 
			this.checkClock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkClock.Location = new System.Drawing.Point(8, 104);
			this.checkClock.Name = "checkClock";
			this.checkClock.Size = new System.Drawing.Size(80, 16);
			this.checkClock.TabIndex = 10;
			this.checkClock.Text = "Clock";
			this.checkClock.Visible = false;
			this.checkClock.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// btnNoneTests
			// 
			this.btnNoneTests.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnNoneTests.Location = new System.Drawing.Point(176, 152);
			this.btnNoneTests.Name = "btnNoneTests";
			this.btnNoneTests.Size = new System.Drawing.Size(48, 24);
			this.btnNoneTests.TabIndex = 11;
			this.btnNoneTests.Text = "None";
			this.btnNoneTests.Click += new System.EventHandler(this.btnNoneTests_Click);
			// 
			// btnAllTests
			// 
			this.btnAllTests.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnAllTests.Location = new System.Drawing.Point(176, 120);
			this.btnAllTests.Name = "btnAllTests";
			this.btnAllTests.Size = new System.Drawing.Size(48, 24);
			this.btnAllTests.TabIndex = 12;
			this.btnAllTests.Text = "All";
			this.btnAllTests.Click += new System.EventHandler(this.btnAllTests_Click);
			// 
			// checkUSB
			// 
			this.checkUSB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkUSB.Location = new System.Drawing.Point(88, 8);
			this.checkUSB.Name = "checkUSB";
			this.checkUSB.Size = new System.Drawing.Size(80, 16);
			this.checkUSB.TabIndex = 13;
			this.checkUSB.Text = "USB";
			this.checkUSB.Visible = false;
			this.checkUSB.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkSDcard
			// 
			this.checkSDcard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkSDcard.Location = new System.Drawing.Point(8, 152);
			this.checkSDcard.Name = "checkSDcard";
			this.checkSDcard.Size = new System.Drawing.Size(80, 16);
			this.checkSDcard.TabIndex = 14;
			this.checkSDcard.Text = "SD card";
			this.checkSDcard.Visible = false;
			this.checkSDcard.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkCFcard
			// 
			this.checkCFcard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkCFcard.Location = new System.Drawing.Point(8, 128);
			this.checkCFcard.Name = "checkCFcard";
			this.checkCFcard.Size = new System.Drawing.Size(80, 16);
			this.checkCFcard.TabIndex = 15;
			this.checkCFcard.Text = "CF card";
			this.checkCFcard.Visible = false;
			this.checkCFcard.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkLights
			// 
			this.checkLights.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkLights.Location = new System.Drawing.Point(8, 80);
			this.checkLights.Name = "checkLights";
			this.checkLights.Size = new System.Drawing.Size(80, 16);
			this.checkLights.TabIndex = 16;
			this.checkLights.Text = "Lights";
			this.checkLights.Visible = false;
			this.checkLights.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkDisplay
			// 
			this.checkDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkDisplay.Location = new System.Drawing.Point(8, 32);
			this.checkDisplay.Name = "checkDisplay";
			this.checkDisplay.Size = new System.Drawing.Size(80, 16);
			this.checkDisplay.TabIndex = 17;
			this.checkDisplay.Text = "Display";
			this.checkDisplay.Visible = false;
			this.checkDisplay.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkTouchpad
			// 
			this.checkTouchpad.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkTouchpad.Location = new System.Drawing.Point(8, 56);
			this.checkTouchpad.Name = "checkTouchpad";
			this.checkTouchpad.Size = new System.Drawing.Size(80, 16);
			this.checkTouchpad.TabIndex = 18;
			this.checkTouchpad.Text = "Touchpad";
			this.checkTouchpad.Visible = false;
			this.checkTouchpad.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// checkKeys
			// 
			this.checkKeys.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkKeys.Location = new System.Drawing.Point(8, 8);
			this.checkKeys.Name = "checkKeys";
			this.checkKeys.Size = new System.Drawing.Size(80, 16);
			this.checkKeys.TabIndex = 19;
			this.checkKeys.Text = "Keys";
			this.checkKeys.Visible = false;
			this.checkKeys.Click += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// tabOptions
			// 
			this.tabOptions.Controls.Add(this.txtLoopDelay);
			this.tabOptions.Controls.Add(this.lblLoopDelay);
			this.tabOptions.Controls.Add(this.checkSerial);
			this.tabOptions.Controls.Add(this.checkLogFile);
			this.tabOptions.Controls.Add(this.checkLoopAll);
			this.tabOptions.Controls.Add(this.radioIgnoreErrors);
			this.tabOptions.Controls.Add(this.radioLoopOnError);
			this.tabOptions.Controls.Add(this.radioStopOnError);
			this.tabOptions.Location = new System.Drawing.Point(4, 22);
			this.tabOptions.Name = "tabOptions";
			this.tabOptions.Size = new System.Drawing.Size(232, 182);
			this.tabOptions.Text = "Options";
			// 
			// txtLoopDelay
			// 
			this.txtLoopDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtLoopDelay.Location = new System.Drawing.Point(160, 86);
			this.txtLoopDelay.Name = "txtLoopDelay";
			this.txtLoopDelay.Size = new System.Drawing.Size(40, 19);
			this.txtLoopDelay.TabIndex = 0;
			this.txtLoopDelay.Text = "10";
			this.txtLoopDelay.GotFocus += new System.EventHandler(this.ActivateSIP);
			this.txtLoopDelay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.txtLoopDelay.LostFocus += new System.EventHandler(this.DeactivateSIP);
			// 
			// lblLoopDelay
			// 
			this.lblLoopDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.lblLoopDelay.Location = new System.Drawing.Point(8, 88);
			this.lblLoopDelay.Name = "lblLoopDelay";
			this.lblLoopDelay.Size = new System.Drawing.Size(152, 16);
			this.lblLoopDelay.Text = "Delay between loops (secs):";
			// 
			// checkSerial
			// 
			this.checkSerial.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkSerial.Location = new System.Drawing.Point(120, 56);
			this.checkSerial.Name = "checkSerial";
			this.checkSerial.Size = new System.Drawing.Size(104, 16);
			this.checkSerial.TabIndex = 2;
			this.checkSerial.Text = "Write to serial";
			this.checkSerial.CheckStateChanged += new System.EventHandler(this.checkSerial_CheckStateChanged);
			// 
			// checkLogFile
			// 
			this.checkLogFile.Checked = true;
			this.checkLogFile.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkLogFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkLogFile.Location = new System.Drawing.Point(120, 32);
			this.checkLogFile.Name = "checkLogFile";
			this.checkLogFile.Size = new System.Drawing.Size(104, 16);
			this.checkLogFile.TabIndex = 3;
			this.checkLogFile.Text = "Write to log file";
			this.checkLogFile.CheckStateChanged += new System.EventHandler(this.checkLogFile_CheckStateChanged);
			// 
			// checkLoopAll
			// 
			this.checkLoopAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.checkLoopAll.Location = new System.Drawing.Point(120, 8);
			this.checkLoopAll.Name = "checkLoopAll";
			this.checkLoopAll.Size = new System.Drawing.Size(104, 16);
			this.checkLoopAll.TabIndex = 4;
			this.checkLoopAll.Text = "Loop all";
			this.checkLoopAll.CheckStateChanged += new System.EventHandler(this.checkLoopAll_CheckStateChanged);
			// 
			// radioIgnoreErrors
			// 
			this.radioIgnoreErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.radioIgnoreErrors.Location = new System.Drawing.Point(8, 56);
			this.radioIgnoreErrors.Name = "radioIgnoreErrors";
			this.radioIgnoreErrors.Size = new System.Drawing.Size(96, 16);
			this.radioIgnoreErrors.TabIndex = 5;
			this.radioIgnoreErrors.Text = "Ignore errors";
			this.radioIgnoreErrors.CheckedChanged += new System.EventHandler(this.radioIgnoreErrors_CheckedChanged);
			// 
			// radioLoopOnError
			// 
			this.radioLoopOnError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.radioLoopOnError.Location = new System.Drawing.Point(8, 32);
			this.radioLoopOnError.Name = "radioLoopOnError";
			this.radioLoopOnError.Size = new System.Drawing.Size(96, 16);
			this.radioLoopOnError.TabIndex = 6;
			this.radioLoopOnError.Text = "Loop on error";
			this.radioLoopOnError.CheckedChanged += new System.EventHandler(this.radioLoopOnError_CheckedChanged);
			// 
			// radioStopOnError
			// 
			this.radioStopOnError.Checked = true;
			this.radioStopOnError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.radioStopOnError.Location = new System.Drawing.Point(8, 8);
			this.radioStopOnError.Name = "radioStopOnError";
			this.radioStopOnError.Size = new System.Drawing.Size(96, 16);
			this.radioStopOnError.TabIndex = 7;
			this.radioStopOnError.Text = "Stop on error";
			this.radioStopOnError.CheckedChanged += new System.EventHandler(this.radioStopOnError_CheckedChanged);
			// 
			// tabDebug
			// 
			this.tabDebug.Controls.Add(this.chkLargeTestFile);
			this.tabDebug.Controls.Add(this.btnDefaultE2);
			this.tabDebug.Controls.Add(this.lblHTVolume);
			this.tabDebug.Controls.Add(this.trackVolume);
			this.tabDebug.Controls.Add(this.btnEraseE2);
			this.tabDebug.Location = new System.Drawing.Point(4, 22);
			this.tabDebug.Name = "tabDebug";
			this.tabDebug.Size = new System.Drawing.Size(232, 182);
			this.tabDebug.Text = "Debug";
			// 
			// chkLargeTestFile
			// 
			this.chkLargeTestFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.chkLargeTestFile.Location = new System.Drawing.Point(8, 72);
			this.chkLargeTestFile.Name = "chkLargeTestFile";
			this.chkLargeTestFile.Size = new System.Drawing.Size(144, 16);
			this.chkLargeTestFile.TabIndex = 0;
			this.chkLargeTestFile.Text = "Use large SD/CF testfile";
			// 
			// btnDefaultE2
			// 
			this.btnDefaultE2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnDefaultE2.Location = new System.Drawing.Point(112, 120);
			this.btnDefaultE2.Name = "btnDefaultE2";
			this.btnDefaultE2.Size = new System.Drawing.Size(112, 24);
			this.btnDefaultE2.TabIndex = 1;
			this.btnDefaultE2.Text = "Default EEPROM";
			this.btnDefaultE2.Click += new System.EventHandler(this.btnDefaultE2_Click);
			// 
			// lblHTVolume
			// 
			this.lblHTVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.lblHTVolume.Location = new System.Drawing.Point(8, 8);
			this.lblHTVolume.Name = "lblHTVolume";
			this.lblHTVolume.Size = new System.Drawing.Size(144, 16);
			this.lblHTVolume.Text = "Headphone Test Volume";
			this.lblHTVolume.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// trackVolume
			// 
			this.trackVolume.Location = new System.Drawing.Point(8, 24);
			this.trackVolume.Maximum = 15;
			this.trackVolume.Name = "trackVolume";
			this.trackVolume.Size = new System.Drawing.Size(144, 45);
			this.trackVolume.TabIndex = 3;
			this.trackVolume.Value = 14;
			this.trackVolume.ValueChanged += new System.EventHandler(this.trackVolume_ValueChanged);
			// 
			// btnEraseE2
			// 
			this.btnEraseE2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnEraseE2.Location = new System.Drawing.Point(112, 152);
			this.btnEraseE2.Name = "btnEraseE2";
			this.btnEraseE2.Size = new System.Drawing.Size(112, 24);
			this.btnEraseE2.TabIndex = 4;
			this.btnEraseE2.Text = "Erase EEPROM";
			this.btnEraseE2.Click += new System.EventHandler(this.btnEraseE2_Click);
			// 
			// tabFunctions
			// 
			this.tabFunctions.Controls.Add(this.btnBacklight);
			this.tabFunctions.Controls.Add(this.btnTurnOff);
			this.tabFunctions.Controls.Add(this.btnEditor);
			this.tabFunctions.Controls.Add(this.btnAbout);
			this.tabFunctions.Controls.Add(this.btnCalibrate);
			this.tabFunctions.Controls.Add(this.btnKeyboard);
			this.tabFunctions.Controls.Add(this.btnTouchTracking);
			this.tabFunctions.Location = new System.Drawing.Point(4, 22);
			this.tabFunctions.Name = "tabFunctions";
			this.tabFunctions.Size = new System.Drawing.Size(232, 182);
			this.tabFunctions.Text = "Functions";
			// 
			// btnBacklight
			// 
			this.btnBacklight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnBacklight.Location = new System.Drawing.Point(8, 152);
			this.btnBacklight.Name = "btnBacklight";
			this.btnBacklight.Size = new System.Drawing.Size(104, 24);
			this.btnBacklight.TabIndex = 0;
			this.btnBacklight.Text = "Backlight Off";
			this.btnBacklight.Click += new System.EventHandler(this.btnBacklight_Click);
			// 
			// btnTurnOff
			// 
			this.btnTurnOff.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnTurnOff.Location = new System.Drawing.Point(120, 152);
			this.btnTurnOff.Name = "btnTurnOff";
			this.btnTurnOff.Size = new System.Drawing.Size(104, 24);
			this.btnTurnOff.TabIndex = 1;
			this.btnTurnOff.Text = "Turn Off";
			this.btnTurnOff.Click += new System.EventHandler(this.btnTurnOff_Click);
			// 
			// btnEditor
			// 
			this.btnEditor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnEditor.Location = new System.Drawing.Point(120, 40);
			this.btnEditor.Name = "btnEditor";
			this.btnEditor.Size = new System.Drawing.Size(104, 24);
			this.btnEditor.TabIndex = 2;
			this.btnEditor.Text = "Text Editor";
			this.btnEditor.Click += new System.EventHandler(this.btnEditor_Click);
			// 
			// btnAbout
			// 
			this.btnAbout.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnAbout.Location = new System.Drawing.Point(120, 80);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Size = new System.Drawing.Size(104, 24);
			this.btnAbout.TabIndex = 3;
			this.btnAbout.Text = "About";
			this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
			// 
			// btnCalibrate
			// 
			this.btnCalibrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnCalibrate.Location = new System.Drawing.Point(120, 8);
			this.btnCalibrate.Name = "btnCalibrate";
			this.btnCalibrate.Size = new System.Drawing.Size(104, 24);
			this.btnCalibrate.TabIndex = 4;
			this.btnCalibrate.Text = "Calibrate Touch";
			this.btnCalibrate.Click += new System.EventHandler(this.btnCalibrate_Click);
			// 
			// btnKeyboard
			// 
			this.btnKeyboard.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnKeyboard.Location = new System.Drawing.Point(8, 8);
			this.btnKeyboard.Name = "btnKeyboard";
			this.btnKeyboard.Size = new System.Drawing.Size(104, 24);
			this.btnKeyboard.TabIndex = 5;
			this.btnKeyboard.Text = "Keyboard Test";
			this.btnKeyboard.Click += new System.EventHandler(this.btnKeyboard_Click);
			// 
			// btnTouchTracking
			// 
			this.btnTouchTracking.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnTouchTracking.Location = new System.Drawing.Point(8, 40);
			this.btnTouchTracking.Name = "btnTouchTracking";
			this.btnTouchTracking.Size = new System.Drawing.Size(104, 24);
			this.btnTouchTracking.TabIndex = 6;
			this.btnTouchTracking.Text = "Touch Tracking";
			this.btnTouchTracking.Click += new System.EventHandler(this.btnTouchTracking_Click);
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.listLog);
			this.tabLog.Location = new System.Drawing.Point(4, 22);
			this.tabLog.Name = "tabLog";
			this.tabLog.Size = new System.Drawing.Size(232, 182);
			this.tabLog.Text = "Log";
			// 
			// listLog
			// 
			this.listLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.listLog.Location = new System.Drawing.Point(0, 8);
			this.listLog.Name = "listLog";
			this.listLog.Size = new System.Drawing.Size(232, 170);
			this.listLog.TabIndex = 0;
			this.listLog.SelectedIndexChanged += new System.EventHandler(this.listLog_SelectedIndexChanged);
			// 
			// btnExit
			// 
			this.btnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.btnExit.Location = new System.Drawing.Point(184, 272);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(48, 24);
			this.btnExit.TabIndex = 2;
			this.btnExit.Text = "Exit";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnTest
			// 
			this.btnTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.btnTest.Location = new System.Drawing.Point(72, 272);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(96, 24);
			this.btnTest.TabIndex = 1;
			this.btnTest.Text = "Run Test";
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// btnTap
			// 
			this.btnTap.Enabled = false;
			this.btnTap.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.btnTap.Location = new System.Drawing.Point(8, 216);
			this.btnTap.Name = "btnTap";
			this.btnTap.Size = new System.Drawing.Size(224, 40);
			this.btnTap.TabIndex = 0;
			this.btnTap.Text = "Tap this button to continue test";
			this.btnTap.Visible = false;
			this.btnTap.Click += new System.EventHandler(this.btnTap_Click);
			// 
			// timerStop
			// 
			this.timerStop.Interval = 1000;
			this.timerStop.Tick += new System.EventHandler(this.timerStop_Tick);
			// 
			// timerFocus
			// 
			this.timerFocus.Enabled = true;
			this.timerFocus.Interval = 1000;
			this.timerFocus.Tick += new System.EventHandler(this.timerFocus_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.LightGray;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.btnTap);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.tabSetup);
			this.Controls.Add(this.lblInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.Text = "PDA-Test";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);
			this.Click += new System.EventHandler(this.frmMain_Click);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp_Click);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.tabSetup.ResumeLayout(false);
			this.tabTests.ResumeLayout(false);
			this.tabOptions.ResumeLayout(false);
			this.tabDebug.ResumeLayout(false);
			this.tabFunctions.ResumeLayout(false);
			this.tabLog.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// Everything the form does runs inside Application.Run. Any exception that escapes a
			// handler therefore ends up in one of the two catches below, and the program exits.
			try
			{
				Application.Run(new frmMain());
			}
			catch (MissingMethodException exc)
			{
				// When .dll's are missing, the program cannot start
				string PDATestPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
				// The folder of CodeBase (a file URI), with a trailing separator for the file names
				// added later.
				PDATestPath = Path.GetDirectoryName(new Uri(PDATestPath).LocalPath) + "\\";
				// The message always names Win32-Declarations.dll in the program folder as the
				// library to check, whichever method was missing.
				MessageBox.Show("Error starting PDA-Test.\r\nError: " + exc.Message + "\r\n\r\nCheck library:\r\n'" + PDATestPath + "Win32-Declarations.dll'",
					"Starting PDA-Test",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
				Application.Exit();
			}
			catch (Exception exc)
			{
				// Trap any unexpected exceptions
				// An exception should normally not occur.
				MessageBox.Show("Error occurred in PDA-Test.\r\nError: " + exc.Message + "\r\n\r\nCheck 'testlog.txt' for futher information.",
					"Critical error in PDA-Test",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
				Application.Exit();
			}
		}

		// Update status
		private void timerUpdate_Tick(object sender, System.EventArgs e)
		{
			// One-shot: the timer disables itself on each tick, so the label is cleared once. The
			// 2000 ms interval applies when the timer is re-enabled, as at the end of a run.
			timerUpdate.Enabled = false;
			timerUpdate.Interval = 2000;
			lblInfo.Text = "";
			UpdateLog();
		}

		// Reenable test after status-displayed has been shown
		private void timerStop_Tick(object sender, System.EventArgs e)
		{
			// Run Test was disabled at the end of btnTest_Click. After one tick it works again, so
			// a press arriving right as a run finishes does not start a new run.
			timerStop.Enabled = false;
			btnTest.Enabled = true;
		}

		// Paint window
		private void frmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The maximized state from the designer is applied again on the first paint only.
			if (firstPaint)
			{
				WindowState = FormWindowState.Maximized;
				firstPaint = false;
			}
		}

		// Deactivate softkeyboard
		private void frmMain_Click(object sender, System.EventArgs e)
		{
			// Tapping the form background hides the soft input panel and takes focus back from the
			// loop-delay box.
			inputPanel1.Enabled = false;
			this.Focus();
		}

		// Application start
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// Startup runs in this order: log the version, check identity, rebuild the tabs, check
			// libraries, read the board type, build the test list, reset backlight settings,
			// enable buttons, and possibly start an automatic run. The early returns end the
			// program before the test list exists.
			string StartTime;
			IntPtr TaskBarWnd;
			string Registry;
			string Identity;
			string[] LibList;
			string MissingLibs;
			string PDATestPath;
			int ii;
			string[] LibList1;
			int jj;
			string ProtocolType;
			IntPtr ControlPanelWindow;
			IntPtr PEN_Down_Handle;
			IntPtr PEN_Up_Handle;

			// Get version
			cGlobal = new Global();
			System.Reflection.Assembly ExecAss = System.Reflection.Assembly.GetExecutingAssembly();
			string Version = ExecAss.FullName.ToString();
			Version=Version.Substring(Version.IndexOf("Version=")+8);
			Version=Version.Substring(0,Version.IndexOf(",")); 
			Global.AddLog("PDA-Test started, version " + Version);

			// Get start-time
			StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			// Disable all buttons
			btnExit.Enabled = false;
			// Buttons, the update timer and the delay box stay off until startup finishes. Exit
			// and Run Test are enabled again near the end of this method.
			btnTest.Enabled = false;
			timerUpdate.Enabled = false;
			txtLoopDelay.Enabled = false;

			// Determine if the Explorer shell has been running before PDA-Test
			Global.UIRunning = Process.ProcessRunning("explorer.exe");

			// Bring taskbar to foreground
			try
			{
				// Only when the taskbar window exists: the shell OnTop value is set to 0, the
				// taskbar is posted a message, and 500 ms pass before startup continues.
				// btnExit_Click writes 1 back and posts the same message.
				TaskBarWnd = FindWindow("HHTaskBar",null);
				if (TaskBarWnd != IntPtr.Zero)
				{
					Registry="HKLM/Software/Microsoft/Shell/OnTop/Default";
					Global.SetRegistryValue(Registry, (uint)0, true);
					PostMessage(TaskBarWnd,0x001A,IntPtr.Zero,(System.IntPtr)0x1388);
					System.Threading.Thread.Sleep(500);
				}
			}
			catch (Exception exc)
			{
				// A failure here is only logged; startup carries on.
				Global.AddLog("- Exception: " + exc.Message);
			}

			// Test for correct identity
			Identity = Global.GetIdentity();
			Global.AddLog("- Identity: " + Identity);
			// The unit is accepted only when the upper-cased identity starts with one of these
			// four prefixes (IndexOf == 0). For example, "bk2250-a" passes and "xbk2250" does not.
			if ((Identity.ToUpper().IndexOf("BK2250")) == 0 ||
			    (Identity.ToUpper().IndexOf("BK2270")) == 0 ||
			    (Identity.ToUpper().IndexOf("HANDHELDANALYZER")) == 0 ||
			    (Identity.ToUpper().IndexOf("BKANALYZER")) == 0)
			{
				Global.SerialMessage("PDA-Test started " + StartTime, true);
				Global.SerialMessage("- Identity: " + Identity, true);
			}
			else
			{
				// This is not a 2250/2270 handheld,
				// so kill PDA-Test
				Hide();
				// The hidden form gets a chance to disappear before the modal error box appears.
				Application.DoEvents();
				MessageBox.Show("This is not a\r\nB&K handheld analyzer !!\r\nPDA-Test does NOT work on this unit.\r\n(Identity: " + Identity + ")",
					"Checking identity",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
				// Exit plus Dispose ends the program; return skips the rest of startup.
				Application.Exit();
				Dispose();
				return;
			}

			// Hide all tabpages before root tabpages are added
			Hide();
			// Removes the page at index 0 until the tab control has no children left. The do-while
			// always removes at least one page, so it relies on the designer having added pages.
			do
			{
				tabSetup.TabPages.RemoveAt(0);
			} while (tabSetup.Controls.Count > 0);

			// Enable tabpages
			tabSetup.TabPages.Add(tabTests);
			// Pages are added back in the order the tab*Num constants assume; Debug is left out
			// here.
			tabTests.Text = "Tests";
			tabSetup.TabPages.Add(tabFunctions);
			tabFunctions.Text = "Functions";
			tabSetup.TabPages.Add(tabOptions);
			tabOptions.Text = "Options";
			tabSetup.TabPages.Add(tabLog);
			tabLog.Text = "Log";

			// Show all tabpages
			Update();

			// Check for missing .dll libraries
			LibList = new string[]{
						  "SystemInfo2270.dll",
						  "TrafficLight.dll"};
			// First group: these libraries must sit next to the executable. Each missing name is
			// added as a line to MissingLibs, logged and sent to serial, and one warning box lists
			// them all.
			MissingLibs = "";
			PDATestPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
			// CodeBase is a file URI. LocalPath turns it into a device path, and the trailing
			// backslash lets library names be appended directly.
			PDATestPath = Path.GetDirectoryName(new Uri(PDATestPath).LocalPath) + "\\";
			Global.AddLog("Checking libraries in '" + PDATestPath + "' ...");
			for (ii=0;ii<=LibList.GetUpperBound(0);ii++)
			{
				if (!File.Exists(PDATestPath + LibList[ii]))
				{
					MissingLibs = MissingLibs + "- " + LibList[ii] + "\r\n";
					Global.AddLog("- Library missing: " + LibList[ii]);
					Global.SerialMessage("- Library missing: " + LibList[ii], true);
				}
			}
			if (MissingLibs != "")
			{
				MessageBox.Show("Libraries missing in '" + PDATestPath + "':\r\n" + MissingLibs + "\r\nPDA-Test will not function properly.",
					"Checking libraries",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				// Flushes the log so the missing-library lines show up in the list straight away.
				UpdateLog();
			}
			LibList1 = new string[]{
						   "AC97.dll",
						   "I2CEEPROMSupport.dll",
						   "uLan2270Driver.dll",
						   "Win32Wrap.dll"};
			// Second group: a library counts as present if it is found either next to the
			// executable or in \Windows.
			MissingLibs = "";
			for (jj=0;jj<=LibList1.GetUpperBound(0);jj++)
			{
				if (!File.Exists(PDATestPath + LibList1[jj]) &&
					!File.Exists(@"\Windows\" + LibList1[jj]))
				{
					MissingLibs = MissingLibs + "- " + LibList1[jj] + "\r\n";
					Global.AddLog("- Library missing: " + LibList1[jj]);
					Global.SerialMessage("- Library missing: " + LibList1[jj], true);
				}
			}
			if (MissingLibs != "")
			{
				MessageBox.Show("Libraries missing in '" + PDATestPath + @"' or in \Windows:" + "\r\n" + MissingLibs + "\r\nPDA-Test will not function properly.",
					"Checking libraries",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				UpdateLog();
			}

			// Get CPUType
			Global.CPUType = Global.GetCPUType();

			// Get board type (2250/2270)
			ProtocolType = Global.GetProtocolType();
			Global.BoardType = Global.GetBoardType();
			Global.AddLog("- Board Type: " + Global.BoardType);
			Global.SerialMessage("- Board Type: " + Global.BoardType, true);
			Global.SerialMessage("- Protocol: " + ProtocolType, true);
			Global.AddLog("- Protocol: " + ProtocolType);
			// Type22x1 boards, and any OS with major version 6 or higher, are refused here and the
			// program exits.
			if (Global.BoardType == "Type22x1" || System.Environment.OSVersion.Version.Major >= 6)
			{
				MessageBox.Show("This is a G4 instrument that is not supported, in this version of PDA-Test.\nUse PDA-Test G4 4.x for this instrument.",
					"Instrument Generation",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
				Application.Exit();
				Dispose();
				return;
			}
			UpdateLog();

			// Setup StopMode
			Global.StopMode = Global.StopModes.Stop;

			// Initialize testlist
			Tests = new TestList[NoOfTests];
			// Must run after the board type is read, because LAN, camera and mic entries are
			// filtered by board. A STOPMODE line in the file can also override the Stop default
			// set just above.
			CreateTestList();
			lblInfo.Text = "";

			// Force window with focus to top
			Activate();
			Application.DoEvents();


			// Initialize backlight
			try
			{
				// Sets the backlight on level to 127 and the dim level to 0. Three named events
				// are then created, each signalled once, and their handles closed. A failure is
				// only logged.
				Registry = "HKCU/ControlPanel/BackLight/OnLevel";
				Global.SetRegistryValue(Registry, (uint)127, false);
				Registry = "HKCU/ControlPanel/BackLight/DimLevel";
				Global.SetRegistryValue(Registry, (uint)0, false);
				ControlPanelWindow = Synchronisation.CreateEvent(false,false,"BackLightChangeEvent");
				PEN_Down_Handle = Synchronisation.CreateEvent(false,false,"PEN_DOWN_EVENT");
				PEN_Up_Handle = Synchronisation.CreateEvent(false,false,"PEN_UP_EVENT");
				Synchronisation.SetEvent(ControlPanelWindow);
				Synchronisation.SetEvent(PEN_Down_Handle);
				Synchronisation.SetEvent(PEN_Up_Handle);
				Handles.CloseHandle(ControlPanelWindow);
				Handles.CloseHandle(PEN_Down_Handle);
				Handles.CloseHandle(PEN_Up_Handle);
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception: " + exc.Message);
			}

			// Done, enable all buttons
			btnExit.Enabled = true;
			btnTest.Enabled = true;

			// Force window with focus to top
			Activate();

			// If started in automatic-mode, start test automatically
			if (Global.TestMode.ToUpper() == "AUTO")
			{
				// AUTO mode forces serial output on and starts a run at once. btnTest_Click
				// returns only when that run ends, so Load finishes afterwards and then starts the
				// update timer.
				checkSerial.Checked = true;
				btnTest_Click(this,e);
			}

			// Start update timer
			timerUpdate.Enabled = true;
		}

		#region Misc controls
		// Radio-button checked
		private void radioStopOnError_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only the button becoming checked sets the mode. The event on the button being
			// unchecked also fires, but it changes nothing.
			if (radioStopOnError.Checked)
			{
				Global.StopMode = Global.StopModes.Stop;
			}

			// Focus returns to the form so its KeyDown handler keeps getting arrow and function
			// keys.
			this.Focus(); //ugly workaround
		}

		// Radio-button checked
		private void radioLoopOnError_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioLoopOnError.Checked)
			{
				Global.StopMode = Global.StopModes.Loop;
			}

			this.Focus(); //ugly workaround
		}

		// Radio-button checked
		private void radioIgnoreErrors_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioIgnoreErrors.Checked)
			{
				Global.StopMode = Global.StopModes.Ignore;
			}

			this.Focus(); //ugly workaround
		}

		// Test volume changed
		private void trackVolume_ValueChanged(object sender, System.EventArgs e)
		{
			// Only raises the flag; TestHeadphone applies the value on its next 400 ms loop pass.
			HTVolumeChanged = true;
		}

		// Checkbox checked
		private void checkLoopAll_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Loop all also shortens the interactive waits. The microphone and headphone wait
			// loops end after one pass, the camera poll ends after 20 passes, and TestTouchpad
			// skips calibration.
			Global.LoopAll = checkLoopAll.Checked;
			// The loop-delay box is editable only while Loop all is checked.
			txtLoopDelay.Enabled = checkLoopAll.Checked;
		
			this.Focus(); //ugly workaround
		}

		// Checkbox checked
		private void checkLogFile_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Read by the logging code in Global to decide whether messages also go to the log
			// file.
			Global.WriteLogFile = checkLogFile.Checked;
		
			this.Focus(); //ugly workaround
		}

		// Checkbox checked
		private void checkSerial_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Also forced on by AUTO mode and by DEBUGMODE in the testlist.
			Global.WriteSerial = checkSerial.Checked;

			this.Focus(); //ugly workaround
		}

		// Another item clicked
		private void listLog_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Shared focus handler: every test checkbox's Click and the log list's selection
			// change use it to give focus back to the form.
			this.Focus();
		}

		// Restore focus, after some system dialog
		private void timerFocus_Tick(object sender, System.EventArgs e)
		{
			// Brings a window to top
			Activate();

			// A few 'invisible' updates
			UpdateLog();

			// Only on kernel versions 2.x and 3.x reset focus (it gets lost)
			if (Global.GetKernelVersion().Substring(0,2) == "2." ||
			    Global.GetKernelVersion().Substring(0,2) == "3.")
			{
				// Only on 2.x/3.x kernels, judged by the first two characters of the version
				// string. A focused Button or RadioButton, either directly on the form or on any
				// tab page, gives up focus, and the form is disabled and re-enabled.
				foreach (Control c in this.Controls)
				{
					if (c is Button || c is RadioButton)
					{
						if (c.Focused)
						{
							this.Focus();
							this.Enabled = false;
							this.Enabled = true;
						}
					}
				}
				foreach (Control tp in tabSetup.Controls)
				{
					foreach (Control c in tp.Controls)
					{
						if (c is Button || c is RadioButton)
						{
							if (c.Focused)
							{
								// Focus goes to the control's tab page instead of the form.
								c.Parent.Focus();
								this.Enabled = false;
								this.Enabled = true;
							}
						}
					}
				}
			}
		}
		#endregion

		#region A few buttons and form related
		// Response for left/right key detection
		private void tabSetup_GotFocus(object sender, System.EventArgs e)
		{
			// Focus handed to the tab control goes to the form, so Left/Right reach KeyDown_Click,
			// which changes pages itself.
			this.Focus();
		}

		// Tabpage changed
		// Turn off SIP, this is needed when script exited with SIP on
		private void tabSetup_Changed(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
		}

		/// <summary>
		/// Tap to continue
		/// </summary>
		private void btnTap_Click(object sender, System.EventArgs e)
		{
			// Read by the wait loops in TestMicrophone and TestHeadphone, which clear it before
			// showing the button.
			ButtonClicked = true;
		}

		// Calibrate touch-screen
		private void btnCalibrate_Click(object sender, System.EventArgs e)
		{
			// The focus timer is stopped so its once-per-second Activate does not run during
			// calibration.
			timerFocus.Enabled = false;
			btnCalibrate.Enabled = false;
			string Registry = "HKLM/Hardware/DeviceMap/Touch/Calibrated";

			if (!Global.TouchCalibrate())
			{
				Global.AddLog("Touchpad could not be calibrated !!");
				this.btnCalibrate.Enabled = true;
				timerFocus.Enabled = true;
				UpdateLog(); //ugly workaround
			}
			else
			{
				Global.AddLog("Touchpad calibrated");
				try
				{
					string RegistryValue = "True";
					// Stored as the string True. TestTouchpad looks for TRUE in this value,
					// ignoring case, to decide whether calibration can be skipped.
					Global.SetRegistryValue(Registry, ref RegistryValue, true);
				}
				catch (Exception exc)
				{
					Global.AddLog("Registry Exception: " + exc.Message);
				}
			
				btnCalibrate.Enabled = true;
				Activate();

				UpdateLog(); //ugly workaround
			}
		}

		// Erase E2 button pressed
		private void btnEraseE2_Click(object sender, System.EventArgs e)
		{
			DialogResult Response;
			frmBusy frmB;
			// 0x1000 = 4096 bytes, all set to 0xFF below and written from address 0 in one call.
			uint MyLength = 0x1000;
			byte[] MyBytes = new Byte[MyLength];

			timerFocus.Enabled = false;
			// The default button is No (Button2), so pressing Enter does not erase.
			Response = MessageBox.Show("Are you sure you want to erase the EEPROM ?","Erase EEPROM",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			btnEraseE2.Enabled = false;
			Application.DoEvents();
			if (Response == DialogResult.Yes)
			{
				Global.AddLog("Erasing EEPROM ...");
				UpdateLog();
				frmB = new frmBusy();
				frmB.Owner = this;
				frmB.Show();
				// Lets the busy form paint before the blocking write.
				Application.DoEvents();

				// Collect data
				for (int ii=0;ii<MyLength;ii++)
				{
					MyBytes[ii] = 0xFF;
				}
				Global.WriteEEPROM(0, MyLength, MyBytes, false);

				// Changes are done
				frmB.Dispose();
				Activate();
				MessageBox.Show("EEPROM are now erased.\r\n\r\nRemember to write serial-number, MAC-addresses and " +
					"PCB-ID information,\r\nto EEPROM before use.",
					"EEPROM erased",MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button1);
			}
			btnCalibrate.Enabled = true;
			btnEraseE2.Enabled = true;
			timerFocus.Enabled = true;
		}

		// Test-all-Tests button pressed
		private void btnAllTests_Click(object sender, System.EventArgs e)
		{
			// Checks every checkbox on the Tests tab, including hidden ones. Only boxes bound in
			// Tests are actually run.
			foreach (Control c in tabTests.Controls)
			{
				if (c is CheckBox)
				{
					CheckBox cb = (CheckBox)c;
					cb.Checked = true;
				}
			}

			this.Focus(); //ugly workaround
		}

		// Deselect-all tests
		private void btnNoneTests_Click(object sender, System.EventArgs e)
		{
			// Unchecks every box on the Tests tab, hidden ones included.
			foreach (Control c in tabTests.Controls)
			{
				if (c is CheckBox)
				{
					CheckBox cb = (CheckBox)c;
					cb.Checked = false;
				}
			}

			this.Focus(); //ugly workaround
		}

		// Exit program
		private void btnExit_Click(object sender, System.EventArgs e)
		{
			IntPtr TaskBarWnd;

			try
			{
				// TestAbort is set first so any loop that polls it stops at its next check.
				Global.TestAbort = true;
				timerFocus.Enabled = false;
				Global.AddLog("Exiting PDA-Test ...");
				UpdateLog();
				// The log file is closed before exiting, and LogFileOpen is cleared to match.
				Global.LogFile.Close();
				Global.LogFileOpen = false;

				// Start the Explorer shell, if it was never started before
				if (!Global.UIRunning)
				{
					// explorer.exe is started only if it was not running at startup (UIRunning,
					// set in frmMain_Load). Then 500 ms pass before the taskbar is looked up.
					Global.ProcessInfo ShellProcess = new Global.ProcessInfo();
					Global.CreateProcess("explorer.exe","",IntPtr.Zero,IntPtr.Zero,0,0,IntPtr.Zero,IntPtr.Zero,new byte[128],ShellProcess);
					System.Threading.Thread.Sleep(500);
				}
	
				// Bring taskbar to foreground
				TaskBarWnd = FindWindow("HHTaskBar",null);
				if (TaskBarWnd != IntPtr.Zero)
				{
					string Registry="HKLM/Software/Microsoft/Shell/OnTop/Default";
					// Writes OnTop back to 1, the reverse of the 0 written at startup.
					Global.SetRegistryValue(Registry, (uint)1, true);
					PostMessage(TaskBarWnd,0x001A,IntPtr.Zero,(System.IntPtr)0x1388);
				}
				Application.DoEvents();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Exception thrown during shutdown.\nError: " + exc.Message, "Error in PDA-Test");
			}
			finally
			{
				// In finally, so the program exits even when a shutdown step throws.
				Application.Exit();
				Dispose();
			}
		}

		// Show about form
		private void btnAbout_Click(object sender, System.EventArgs e)
		{
			// Modal dialogs here follow one pattern: stop timerFocus so its Activate calls do not
			// pull the window over the dialog, show the dialog with this form as owner, dispose
			// it, flush the log, then restart the timer.
			timerFocus.Enabled = false;
			frmAbout frmA = new frmAbout();
			frmA.Owner = this;
			frmA.ShowDialog();
			frmA.Dispose();
			UpdateLog();
			timerFocus.Enabled = true;
		}

		// Start Editor
		private void btnEditor_Click(object sender, System.EventArgs e)
		{
			timerFocus.Enabled = false;
			Global.AddLog("Starting Editor ...");
			frmEditor frmE = new frmEditor();
			frmE.Owner = this;
			frmE.ShowDialog();
			frmE.Dispose();
			UpdateLog();
			timerFocus.Enabled = true;
		}

		// Turn off instrument
		unsafe private void btnTurnOff_Click(object sender, System.EventArgs e)
		{
			DialogResult Response;
			// MyFlag = 1 is passed by address to the power-off flag control code before the power
			// state call.
			int MyFlag = 1;
			IntPtr pMyFlag;
			int OutBuf = 0;
			
			timerFocus.Enabled = false;
			// Yes is the default button here. On Yes the focus timer stays off and the power state
			// call follows; only No restarts the timer.
			Response = MessageBox.Show("Are you sure you want to turn the instrument Off ?","Turn Off",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
			if (Response == DialogResult.Yes)
			{
				Global.AddLog("Turning power off ...");
				UpdateLog();
				
				// Setup poweroff address
				pMyFlag = new IntPtr(&MyFlag);

				// Set power-off flag
				Global.KernelIoControl(Global.IOCTL_OEM_SET_POWEROFFFLAG, pMyFlag, Marshal.SizeOf(pMyFlag), null, 0, ref OutBuf);

				// Turn instrument off (POWER_STATE_OFF, POWER_FORCE)
				Global.SetSystemPowerState(null, 0x00020000, 0x1000);
			}
			else
			{
				timerFocus.Enabled = true;
			}
		}

		// Write default values into EEPROM
		private void btnDefaultE2_Click(object sender, System.EventArgs e)
		{
			DialogResult Response;
			byte[] MyBytes = new Byte[8];
			uint MyLength;

			timerFocus.Enabled = false;
			Response = MessageBox.Show("Are you sure you want to put default values into the EEPROM ?\r\n" +
				"- Version= 1.0\r\n- Serial-number= 0000000\r\n- HW Version= 1.0\r\n- MAC's= 00:00:00:00:00:00\r\n" +
				"(PCB-ID is left unchanged)",
				"Default EEPROM",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			btnDefaultE2.Enabled = false;
			Application.DoEvents();
			if (Response == DialogResult.Yes)
			{
				// Fill EEPROM with default values
				Global.AddLog("Writing default values to EEPROM ...");
				UpdateLog();

				// Device Version
				MyLength = 4;
				// Layout written here: 4 version bytes at 0, 4 serial bytes at 4, 1 assembly-type
				// byte at 10, 2 hardware-version bytes at 12, and two 6-byte MACs at 0x0FF0 and
				// 0x0FF8. The PCB-ID bytes are not written.
				MyBytes = new Byte[MyLength];
				MyBytes[0] = 1;
				MyBytes[1] = 0;
				MyBytes[2] = 1;
				MyBytes[3] = 0;
				Global.WriteEEPROM(0, MyLength, MyBytes, false);

				// Serial Number
				MyLength = 4;
				MyBytes = new Byte[MyLength];
				// A serial number of 0, parsed from the decimal string "0000000".
				Global.ConvertSerial2Bytes(ref MyBytes, Convert.ToUInt32("0000000",10));
				Global.WriteEEPROM(4, MyLength, MyBytes, true);

				// Assembly Type
				MyLength = 1;
				MyBytes = new Byte[MyLength];
				MyBytes[0] = Convert.ToByte(0);
				Global.WriteEEPROM(10, MyLength, MyBytes, false);

				// Hardware Version
				MyLength = 2;
				MyBytes = new Byte[MyLength];
				MyBytes[0] = Convert.ToByte(1);
				MyBytes[1] = Convert.ToByte(0);
				Global.WriteEEPROM(12, MyLength, MyBytes, false);

				// MAC 17xx
				MyLength = 6;
				MyBytes = new Byte[MyLength];
				Global.ConvertHexString2Bytes("000000000000", ref MyBytes);
				Global.WriteEEPROM(0x0FF0, MyLength, MyBytes, true);

				// MAC LAN
				MyLength = 6;
				// Reuses the 6-byte buffer from the previous MAC, refilled with zeros.
				Global.ConvertHexString2Bytes("000000000000", ref MyBytes);
				Global.WriteEEPROM(0x0FF8, MyLength, MyBytes, true);

				MessageBox.Show("EEPROM now contains default values.\r\n\r\nRemember to write serial-number, MAC-addresses and " +
					"PCB-ID information,\r\nto EEPROM before use.",
					"Default EEPROM",MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button1);
			}
			btnDefaultE2.Enabled = true;
			timerFocus.Enabled = true;
		}

		/// <summary>
		/// Keyboard dispatcher for the form and the loop-delay box. F6 runs or stops tests, Enter
		/// taps the continue button, and Left/Right change tabs. F5, F9, F7 and F10 act on the
		/// Functions tab, Up/Down move the log selection on Options and Log, and F8 powers off when
		/// no run is active.
		/// </summary>
		private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == Keys.F6)
			{
				// During a run this only sets TestAbort, because btnTest_Click checks TestRunning
				// first.
				btnTest_Click(this,e);
			}

			if (e.KeyData == Keys.Enter)
			{
				// Enter counts only while the continue button is shown.
				if (btnTap.Visible)
				{
					btnTap_Click(this,e);
				}
			}

			if (e.KeyData == Keys.Left)
			{
				if (tabSetup.SelectedIndex > 0)
				{
					tabSetup.SelectedIndex--;
				}
			}
			if (e.KeyData == Keys.Right)
			{
				if (tabSetup.SelectedIndex < tabDebugNum)
				{
					tabSetup.SelectedIndex++;
				}
			}

			if (tabSetup.SelectedIndex == tabFunctionsNum)
			{
				if (e.KeyData == Keys.F5)
				{
					DialogResult Response;
					timerFocus.Enabled = false;
					Response = MessageBox.Show("Clear touch-screen data ?","Clear touch calibration",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
					Application.DoEvents();
					if (Response == DialogResult.Yes)
					{
						// Remove all calibration data from registry entries
						try
						{
							string RegistryPath = "HKLM/Hardware/DeviceMap/Touch/CalibrationData";
							// Writes a fixed calibration string and sets Calibrated to False. On
							// its next run, TestTouchpad then calibrates again unless Loop all is
							// on.
							string RegistryValue = "492,474 176,805 174,142 803,140 805,804 ";
							Global.SetRegistryValue(RegistryPath, ref RegistryValue, true);
							RegistryPath = "HKLM/Hardware/DeviceMap/Touch/Calibrated";
							RegistryValue = "False";
							Global.SetRegistryValue(RegistryPath, ref RegistryValue, true);
						}
						catch (Exception exc)
						{
							Global.AddLog("Registry Exception: " + exc.Message);
						}

						// Recommend user to restart instrument
						Response = MessageBox.Show("Turn instrument off/on, for clearing to take effect.\nTurn off now ?",
							"Clear touch calibration",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
						if (Response == DialogResult.Yes)
						{
							// Turn instrument off
							btnTurnOff_Click(this,e);
						}
					}
					timerFocus.Enabled = true;
				}
				if (e.KeyData == Keys.F9)
				{
					DialogResult Response;
					timerFocus.Enabled = false;
					Response = MessageBox.Show("Calibrate touch-screen ?","Calibrate touch",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
					Application.DoEvents();
					if (Response == DialogResult.Yes)
					{
						btnCalibrate_Click(this,e);
					}
					timerFocus.Enabled = true;
				}
				if (e.KeyData == Keys.F7)
				{
					btnTouchTracking_Click(this,e);
				}
				if (e.KeyData == Keys.F10)
				{
					btnAbout_Click(this,e);
				}
			}

			if (tabSetup.SelectedIndex == tabOptionsNum ||
			    tabSetup.SelectedIndex == tabLogNum)
			{
				listLog.TopIndex++;
				if (e.KeyData == Keys.Up)
				{
					if (listLog.SelectedIndex > 0)
						listLog.SelectedIndex--;
				}
				if (e.KeyData == Keys.Down)
				{
					if (listLog.SelectedIndex < listLog.Items.Count-1)
						listLog.SelectedIndex++;
				}

				// Debug unlock, checked only while Options or Log is selected. In PRODUCTIONBK
				// mode with no Debug tab, pressing F7 while F10 is held (or the reverse) adds the
				// tab. A lone press only sets its flag, which KeyUp_Click clears.
				if (Global.TestMode.ToUpper() == "PRODUCTIONBK" && tabSetup.TabPages.IndexOf(tabDebug) == -1)
				{
					if (e.KeyData == Keys.F7 || e.KeyData == Keys.F10)
					{
						if (e.KeyData == Keys.F7 && F10Pressed || e.KeyData == Keys.F10 && F7Pressed)
						{
							// Display debug information
							try
							{
								Global.DebugMode = true;
								tabFunctions.Text = "Func.";
								tabSetup.TabPages.Add(tabDebug);
								tabDebug.Text = "Debug";
								// Debug is appended after the four standard pages, so it lands at
								// index tabDebugNum (4).
								tabSetup.SelectedIndex = tabDebugNum;
								Application.DoEvents();
							}
							catch (Exception exc)
							{
								Global.AddLog("- tabSetup Exception:");
								Global.AddLog("   Error: " + exc.Message);
							}
						}
						else
						{
							if (e.KeyData == Keys.F7)
								F7Pressed = true;
							if (e.KeyData == Keys.F10)
								F10Pressed = true;
						}
					}
				}
				if (tabSetup.SelectedIndex == tabOptionsNum)
				{
					if (e.KeyData == Keys.Enter || e.KeyData == Keys.Escape)
					{
						// Enter or Escape on the Options tab hides the soft input panel opened for
						// the delay box.
						inputPanel1.Enabled = false;
					}
				}
			}

			// Turn instrument off
			if (e.KeyData == Keys.F8 && !TestRunning)
			{
				// F8 powers off from any tab, but not while a run is active.
				btnTurnOff_Click(this,e);
			}
		}

		/// <summary>
		/// Clears the held flags, so the debug unlock needs F7 and F10 down at the same time.
		/// </summary>
		private void KeyUp_Click(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == Keys.F7)
			{
				F7Pressed = false;
			}
			if (e.KeyData == Keys.F10)
			{
				F10Pressed = false;
			}
		}

		// Enter Tracking test
		private void btnTouchTracking_Click(object sender, System.EventArgs e)
		{
			timerFocus.Enabled = false;
			frmTracking frmT = new frmTracking(false);
			frmT.Owner = this;
			frmT.ShowDialog();
			frmT.Dispose();
			UpdateLog();
			timerFocus.Enabled = true;
		}

		// Start keyboard test
		private void btnKeyboard_Click(object sender, System.EventArgs e)
		{
			timerFocus.Enabled = false;
			frmKeys frmK = new frmKeys(true);
			frmK.Owner = this;
			frmK.ShowDialog();
			frmK.Dispose();
			UpdateLog();
			timerFocus.Enabled = true;
		}

		// Backlight On/Off
		private void btnBacklight_Click(object sender, System.EventArgs e)
		{
			string RegistryAC;
			string RegistryBatt;
			// These 30 s values are kept if the registry values cannot be read.
			uint AC_Timeout = 30;
			uint Batt_Timeout = 30;
			IntPtr BackLightWindow;

			// This button will disable the backlight for 1 second, then
			// reenable with original settings.
			btnBacklight.Enabled = false;
			Application.DoEvents();

			// Save timeouts
			RegistryAC = "HKCU/ControlPanel/BackLight/ACTimeout";
			RegistryBatt = "HKCU/ControlPanel/BackLight/BatteryTimeout";
			try
			{
				// Save value
				Global.GetRegistryValue(RegistryAC, ref AC_Timeout);
				Global.GetRegistryValue(RegistryBatt, ref Batt_Timeout);
			}
			catch (Exception exc)
			{
				exc = exc;
				// Key did not exist, default values will be used
			}

			// Disable and restore backlight
			try
			{
				// Sets both timeouts to 1 s and signals the change event, then waits 1.2 s. It
				// writes the saved timeouts back and signals again. The event handle is closed
				// only if no step throws.
				BackLightWindow = Synchronisation.CreateEvent(false,false,"BackLightChangeEvent");
				Global.SetRegistryValue(RegistryAC, (uint)1, false);
				Global.SetRegistryValue(RegistryBatt, (uint)1, false);
				Synchronisation.SetEvent(BackLightWindow);
				Synchronisation.ResetEvent(BackLightWindow);
				System.Threading.Thread.Sleep(1200);
				Global.SetRegistryValue(RegistryAC, AC_Timeout, false);
				Global.SetRegistryValue(RegistryBatt, Batt_Timeout, false);

				// Signal backlight reset
				Synchronisation.SetEvent(BackLightWindow);
				Handles.CloseHandle(BackLightWindow);
			}
			catch (Exception exc)
			{
				Global.AddLog("- Registry/Event Exception:");
				Global.AddLog("   Error: " + exc.Message);
			}

			// Update logfile
			UpdateLog();
			btnBacklight.Enabled = true;
		}

		#endregion

		#region Tests

		// Test supplies
		private bool TestSupplies()
		{
			// Reads four ADC channels and checks each against its expected value with a percentage
			// band: Min = Expected*(1+low/100), Max = Expected*(1+high/100). Which checks run
			// depends on PDAVersion and PDAPartNo. Any failed check makes the result false, and an
			// exception while measuring returns false at once.
			bool bFault = false;
			double Tolerance;			// Relative tolerance
			double Min;					// Minimum voltage
			double Max;					// Maximum voltage
			double A0_Value = 0;		// Value measured by AtoD-Channel0
			double ExpectedA0 = 0;		// Expected value for A0
			double A1_Value = 0;		// Value measured by AtoD-Channel1
			double ExpectedA1 = 4.8;	// Expected value for A1 (unloaded)
			double A2_Value = 0;		// Value measured by AtoD-Channel2
			double ExpectedA2 = 5.0;	// Expected value for A2
			double A3_Value = 0;		// Value measured by AtoD-Channel3
			double ExpectedA3 = 18.0;	// Expected value for A3 (average-voltage)
			frmBusy frmB;

			Global.AddLog("Testing Supplies ...");
			UpdateLog();

			// PDAVersion has not been determined yet
			if (Global.PDAVersion == 0)
			{
				// PDAVersion is read once, behind a busy form; 0 means it has not been read yet.
				frmB = new frmBusy();
				frmB.Show();
				Application.DoEvents();
				Global.GetPDAVersion();
				frmB.Dispose();
				Activate();
			}
		
			// The expected voltages depends on the kind of processor used
			if (Global.CPUType == "STRONGARM 4.6")
			{
				// ExpectedA0 is 1.3 only for this CPU type; for every other CPU it stays 0.
				ExpectedA0 = 1.3;
			}

			// Perform supplies-tests
			try
			{
				// Measure voltages
				A0_Value = (Global.MeasureADC(0));
				A1_Value = (Global.MeasureADC(1));
				A2_Value = (Global.MeasureADC(2));
				// The channel 3 reading is divided by 0.188; for example, a reading of 3.384 gives
				// 18.0.
				A3_Value = (Global.MeasureADC(3)/0.188);

				// Vcore test
				Tolerance = -10.0;
				// Example: ExpectedA0 = 1.3 with -10%/+10% gives Min 1.170 and Max 1.430.
				Min = ExpectedA0 * (1 + Tolerance / 100);
				Tolerance = 10.0;
				Max = ExpectedA0 * (1 + Tolerance / 100);
				if (A0_Value >= Min && A0_Value <= Max)
				{
					Global.AddLog("- Vcore: " + A0_Value.ToString("0.000") + " Volt");
				}
				else
				{
					Global.AddLog("- Vcore Failed: " + A0_Value.ToString("0.000") + " Volt");
					Global.AddLog("- Expected: " + Min.ToString("0.000") + " < Vcore < " + Max.ToString("0.000"));
					bFault = true;
				}

				// V Main test
				// PCB versions before 12 does not support supplies-testing
				if (Global.PDAVersion >= 12 || Global.PDAPartNo=="ZD0881" || Global.PDAPartNo=="ZD0882")
				{
					Tolerance = -5.0;
					// 4.8 with -5%/+8% gives a band of 4.560 to 5.184 V.
					Min = ExpectedA1 * (1 + Tolerance / 100);
					Tolerance = 8.0;
					Max = ExpectedA1 * (1 + Tolerance / 100);
					if (A1_Value >= Min && A1_Value <= Max)
					{
						Global.AddLog("- VMain: " + A1_Value.ToString("0.000") + " Volt");
					}
					else
					{
						Global.AddLog("- VMain Failed: " + A1_Value.ToString("0.000") + " Volt");
						Global.AddLog("- Expected: " + Min.ToString("0.000") + " < VMain < " + Max.ToString("0.000"));
						Global.AddLog("  (be shure to connect external power");
						Global.AddLog("   during this test !)");
						bFault = true;
					}

					// Skip this test if the instrument does not use this circuit
					if (Global.PDAPartNo!="ZD0881" && Global.PDAPartNo!="ZD0882")
					{
						// 5V test
						Tolerance = -5.0;
						// 5.0 with -5%/+8% gives a band of 4.750 to 5.400 V.
						Min = ExpectedA2 * (1 + Tolerance / 100);
						Tolerance = 8.0;
						Max = ExpectedA2 * (1 + Tolerance / 100);
						if (A2_Value >= Min && A2_Value <= Max)
						{
							Global.AddLog("- LCD_AVDD: " + A2_Value.ToString("0.000") + " Volt");
						}
						else
						{
							Global.AddLog("- LCD_AVDD Failed: " + A2_Value.ToString("0.000") + " Volt");
							Global.AddLog("- Expected: " + Min.ToString("0.000") + " < VLCD_AVdd < " + Max.ToString("0.000"));
							bFault = true;
						}
					}

					// LCD_Von test
					if (Global.PDAVersion == 12 && Global.PDAPartNo == "ZD0872")
					{
						Tolerance = -17.0;
						// 18.0 with -17%/+11% gives a band of 14.940 to 19.980 V.
						Min = ExpectedA3 * (1 + Tolerance / 100);
						Tolerance = 11.0;
						Max = ExpectedA3 * (1 + Tolerance / 100);
						if (A3_Value >= Min && A3_Value <= Max)
						{
							Global.AddLog("- LCD_Von: " + A3_Value.ToString("0.000") + " Volt");
						}
						else
						{
							Global.AddLog("- LCD_Von Failed: " + A3_Value.ToString("0.000") + " Volt");
							Global.AddLog("- Expected: " + Min.ToString("0.000") + " < VLCD_Von < " + Max.ToString("0.000"));
							bFault = true;
						}
					}

					// Ext Power test
					// Do not perform test on PCB versions < V13
					if (Global.PDAVersion >= 13 || Global.PDAPartNo=="ZD0881" || Global.PDAPartNo=="ZD0882")
					{
						// The same scaled channel-3 value is reused; here it only has to reach
						// 0.1.
						if (A3_Value >= 0.1)
						{
							Global.AddLog("- Vext: " + A3_Value.ToString("0.000") + " Volt");
						}
						else
						{
							Global.AddLog("- Vext Failed: " + A3_Value.ToString("0.000") + " Volt");
							Global.AddLog("  or no external supply connected");
							bFault = true;
						}
					}
				}
				else
				{
					Global.AddLog("- (PDA PCB older than version 12)");
				}
			}
			catch (Exception exc)
			{
				Global.AddLog("- MeasureADC Exception:");
				Global.AddLog("   Error: " + exc.Message);
				return false;
			}

			return !bFault;
		}

		// Edit MAC
		private bool SetupMAC()
		{
			Global.AddLog("Storing serial and MAC ...");
			UpdateLog();
			// Dialog tests share one pattern: TestPassed is cleared, the dialog runs modally and
			// may set it, and its value becomes the result. A dialog that closes without setting
			// it counts as a failure.
			Global.TestPassed = false;
			frmMAC frmM = new frmMAC();
			frmM.Owner = this;
			frmM.ShowDialog();
			frmM.Dispose();

			return Global.TestPassed;
		}

		// Test PCBID
		private bool TestPCBID()
		{
			Global.AddLog("Testing PCB-ID's ...");
			UpdateLog();
			Global.TestPassed = false;
			frmPCBID frmP = new frmPCBID();
			frmP.Owner = this;
			frmP.ShowDialog();
			frmP.Dispose();

			return Global.TestPassed;
		}

		// Test keyboard
		private bool TestKeys()
		{
			Global.AddLog("Testing Keys ...");
			UpdateLog();
			Global.TestPassed = false;
			frmKeys frmK = new frmKeys(false);
			frmK.Owner = this;
			frmK.ShowDialog();
			frmK.Dispose();

			Activate();
			return Global.TestPassed;
		}

		// Test touchpad
		private bool TestTouchpad()
		{
			Global.AddLog("Testing Touchpad ...");
			UpdateLog();
			Global.TestPassed = false;
			string Registry = "HKLM/Hardware/DeviceMap/Touch/Calibrated";
			string Value = "";
			
			// Do not perform test, until already calibrated
			try
			{
				// If the read throws, Value stays empty, which counts as not calibrated.
				Global.GetRegistryValue(Registry, out Value);
			}
			catch (Exception exc)
			{
				exc = exc;
			}
			// Check whether fields contains string "true", ignoring case
			if (Value.ToUpper().IndexOf("TRUE") == -1 && !Global.LoopAll)
			{
				// Calibration is tried only when the value lacks TRUE and Loop all is off. In loop
				// mode, an uncalibrated panel goes straight to the touch dialog.
				if (!Global.TouchCalibrate())
				{
					Global.AddLog("- Could not be calibrated");
					return false;
				}
				else
				{
					Global.AddLog("- Touchpad now calibrated");
					try
					{
						Value = "True";
						Global.SetRegistryValue(Registry, ref Value, true);
					}
					catch (Exception exc)
					{
						Global.AddLog("- Registry Exception:");
						Global.AddLog("   Error: " + exc.Message);
						return false;
					}
				}
			}
			else
			{
				Global.AddLog("- Touchpad already calibrated");
			}

			// Test touchpad itself
			frmTouch frmTP = new frmTouch();
			frmTP.Owner = this;
			frmTP.ShowDialog();
			frmTP.Dispose();

			Activate();
			return Global.TestPassed;
		}

		// Test tracking
		private bool TestTracking()
		{
			Global.AddLog("Testing Tracking ...");
			UpdateLog();
			Global.TestPassed = false;
			frmTracking frmT = new frmTracking(true);
			frmT.Owner = this;
			frmT.ShowDialog();
			frmT.Dispose();

			Activate();
			return Global.TestPassed;
		}

		// Test display
		private bool TestDisplay()
		{
			Global.AddLog("Testing Display ...");
			UpdateLog();
			Global.TestPassed = false;
			frmScreen frmS = new frmScreen();
			frmS.Owner = this;
			frmS.ShowDialog();
			frmS.Dispose();

			Activate();
			return Global.TestPassed;
		}

		// Test traffic-lights
		private bool TestLights()
		{
			Global.AddLog("Testing Lights ...");
			UpdateLog();
			Global.TestPassed = false;
			frmLights frmL = new frmLights();
			frmL.Owner = this;
			frmL.ShowDialog();
			frmL.Dispose();

			Activate();
			return Global.TestPassed;
		}

		// Test battery charging
		private bool TestBattery()
		{
			Global.AddLog("Testing Battery charging ...");
			UpdateLog();
			Global.TestPassed = false;

			// Test battery charging
			frmBattery frmBa = new frmBattery();
			frmBa.Owner = this;
			frmBa.ShowDialog();
			frmBa.Dispose();

			return Global.TestPassed;
		}

		// Clock test
		private bool TestClock()
		{
			// Times one RTC period. After one edge (waiting up to 2000 ms), TickCount is sampled;
			// it is sampled again after the next edge. A period of 980..1020 ms passes, for
			// example 1003. If InitI2CEEPROM returns false, both times stay 0 and the 0 ms
			// difference fails.
			long StartTime = 0;
			long StopTime = 0;
			frmBusy frmB;
			bool bFirst = true;

			Global.AddLog("Testing clock ...");
			frmB = new frmBusy();
			frmB.Show();
			UpdateLog();

			while (true)
			{
				try
				{
					if (Global.InitI2CEEPROM())
					{
						// Wait for edge on RTC output
						Global.WaitForRTCChange(2000);
						Application.DoEvents();

						// Second edge
						StartTime = Environment.TickCount;
						Global.WaitForRTCChange(2000);
						StopTime = Environment.TickCount;
						Application.DoEvents();

						Global.ExitI2CEEPROM();
					}
				}
				catch (Exception exc)
				{
					Global.AddLog("- WaitForRTCChange Exception:");
					Global.AddLog("   Error: " + exc.Message);
				}
				finally
				{
					frmB.Dispose();
					Activate();
				}

				// Check RTC-period
				if (StopTime >= StartTime + 980 && StopTime <= StartTime + 1020)
				{
					Global.AddLog("- Clock duration: " + Convert.ToString((StopTime - StartTime)) + " msecs");
					return true;
				}
				else
				{
					Global.AddLog("- Clock Duration Failed: " + Convert.ToString((StopTime - StartTime)) + " msecs");
					Global.AddLog("  Expected: 980 < msecs < 1020");
					// bFirst lets the measurement run a second time before the test gives up.
					if (bFirst)
					{
						bFirst = false;
					}
					else
					{
						break;
					}
				}
			}

			return false;
		}
		
		// CF card interface test
		private bool TestCFcard()
		{
			// Writes TestSize copies of a 1000-character random line to the CF card, then reads
			// the same number of lines back. Only the last line read is compared with the
			// original. The file is deleted only on a match.
			string TestData = "";
			Random RandomNo = new Random(Environment.TickCount);
			int ii;
			int TestSize;
			long StartTime;
			long StopTime;
			string ReadStr = "";

			Global.AddLog("Testing CF interface ...");
			UpdateLog();

			// Fill buffer with 1000 random ascii chars
			for (ii=0;ii<1000;ii++)
			{
				// Gives codes 32 to 127: NextDouble()*95+32 stays below 127, and Convert.ToInt16
				// rounds to the nearest integer.
				TestData += Convert.ToChar(Convert.ToInt16((RandomNo.NextDouble() * 95) + 32));
			}

			// Perform long or short test
			TestSize = 100;
			// 100 lines normally, 10,000 with the large-file option.
			if (chkLargeTestFile.Checked)
			{
				TestSize *= 100;
			}

			// Get starttime
			StartTime = Environment.TickCount;
			StopTime = 0;

			// Write/Read file
			// Any exceptions thrown, indicate failure
			if (!Directory.Exists(@"\Storage Card"))
			{
				Global.AddLog("- No CF memorycard present");
				return false;
			}
			long freeBytesAvailable;
			long totalNumberOfBytes;
			long totalNumberOfFreeBytes;
			Global.GetDiskFreeSpaceEx(@"\Storage Card",out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
			// Space is measured in 1000-byte units, one per line. Fewer units than TestSize/100
			// fails the test. Fewer than TestSize divides TestSize by 10, and the next check may
			// divide again. Example: TestSize 10,000 with 500,000 bytes free gives 500 units, so
			// TestSize becomes 1000 and then 100.
			if ((freeBytesAvailable / TestData.Length) < (TestSize/100))
			{
				Global.AddLog("- Not enough free space on CF-card !!");
				Global.AddLog("   Bytes free: " + freeBytesAvailable.ToString());
				return false;
			}
			if ((freeBytesAvailable / TestData.Length) < TestSize)
			{
				TestSize = TestSize / 10;
				Global.AddLog("- Reduced test due to lack of free space !!");
			}
			if ((freeBytesAvailable / TestData.Length) < TestSize)
			{
				TestSize = TestSize / 10;
			}
			// Exit stays disabled from here on, and both the exception path and the normal path
			// enable it again.
			btnExit.Enabled = false;
			try
			{
				// Write file
				StreamWriter sw = new StreamWriter(@"\Storage Card\CF-Test.Txt");
				for (ii=0;ii<TestSize;ii++)
				{
					sw.WriteLine(TestData);
					Application.DoEvents();
				}
				sw.Close();

				// Read file
				StreamReader sr = new StreamReader(@"\Storage Card\CF-Test.Txt");
				for (ii=0;ii<TestSize;ii++)
				{
					ReadStr = sr.ReadLine();
					Application.DoEvents();
				}
				sr.Close();
				StopTime = Environment.TickCount;
				if (ReadStr == TestData)
				{
					// Delete file
					FileInfo file = new FileInfo(@"\Storage Card\CF-Test.Txt");
					file.Delete();
				}
				else
				{
					Global.AddLog("- Write/Read contents differ");
					Global.AddLog("  Write/Read size: " + ReadStr.Length.ToString() + " / " + TestData.Length.ToString());
				}
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				Global.AddLog(@"   File: \Storage Card\CF-Test.Txt");
				btnExit.Enabled = true;
				return false;
			}
			if (chkLargeTestFile.Checked)
			{
				// The time is measured from before the card check and free-space query, in ms; it
				// is shown in seconds for the large file.
				Global.AddLog("- CF test duration: " + Convert.ToString((StopTime - StartTime)/1000) + " secs");
				Global.AddLog("  (Normal duration: 60-65 secs)");
			}
			else
			{
				Global.AddLog("- CF test duration: " + Convert.ToString(StopTime - StartTime) + " msecs");
				Global.AddLog("  (Normal duration: 550-650 msecs)");
			}	
			btnExit.Enabled = true;

			// Verify read-string
			return ReadStr == TestData;
		}
		
		// SD/MMC memorycard test
		private bool TestSDcard()
		{
			// Same scheme as TestCFcard with a fixed line: each of the 1000 passes adds two
			// characters, giving a 2000-character line. It writes 500 lines, or 10,000 with the
			// large-file option, and only the first line is read back and compared.
			string TestData = "";
			int ii;
			int TestSize;
			long StartTime;
			long StopTime;
			string ReadStr = "";
			string Sd_File = "";

			Global.AddLog("Testing SD/MMC interface ...");
			UpdateLog();

			// Fill buffer with 1000 fixed chars ctrl o + ctrl o
			for (ii=0;ii<1000;ii++)
			{
				TestData += Convert.ToChar(15) + Convert.ToChar(15);
			}

			// Perform long or short test
			TestSize = 500;
			if (chkLargeTestFile.Checked)
			{
				TestSize *= 20;
			}

			// Get starttime
			StartTime = Environment.TickCount;
			StopTime = 0;

			// Write/Read file
			// Any exceptions thrown, indicate failure
			if (Directory.Exists(@"\SD Card"))
			{
				Sd_File = @"\SD Card\SD-Test.Txt";
				Global.AddLog("- SD memorycard present");
			}
			// If both folders exist, the MMC path wins because it is checked second.
			if (Directory.Exists(@"\MultiMediaCard"))
			{
				Sd_File = @"\MultiMediaCard\SD-Test.Txt";
				Global.AddLog("- MMC memorycard present");
			}
			if (Sd_File == "")
			{
				Global.AddLog("- No SD/MMC memorycard present");
				return false;
			}
			long freeBytesAvailable;
			long totalNumberOfBytes;
			long totalNumberOfFreeBytes;
			Global.GetDiskFreeSpaceEx(Sd_File,out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
			// Units here are 2000 bytes, so the default 500 lines need at least 5 units (10,000
			// bytes) to run at all.
			if ((freeBytesAvailable / TestData.Length) < (TestSize/100))
			{
				Global.AddLog("- Not enough free space on SD/MMC-card !!");
				Global.AddLog("   Bytes free: " + freeBytesAvailable.ToString());
				return false;
			}
			if ((freeBytesAvailable / TestData.Length) < TestSize)
			{
				TestSize = TestSize / 10;
				Global.AddLog("- Reduced test due to lack of free space !!");
			}
			if ((freeBytesAvailable / TestData.Length) < TestSize)
			{
				TestSize = TestSize / 10;
			}
			btnExit.Enabled = false;
			try
			{
				// Write file
				StreamWriter sw = new StreamWriter(Sd_File);
				for (ii=0;ii<TestSize;ii++)
				{
					sw.WriteLine(TestData);
					Application.DoEvents();
				}
				sw.Close();

				// Read file
				StreamReader sr = new StreamReader(Sd_File);
				// Only the first line is read back and compared with the test line.
				ReadStr = sr.ReadLine();
				sr.Close();
				StopTime = Environment.TickCount;
				if (ReadStr == TestData)
				{
					// Delete file
					FileInfo file = new FileInfo(Sd_File);
					file.Delete();
				}
				else
				{
					Global.AddLog("- Write/Read contents differ");
					Global.AddLog("  Write/Read size: " + ReadStr.Length.ToString() + " / " + TestData.Length.ToString());
				}
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				Global.AddLog("   File: " + Sd_File);
				btnExit.Enabled = true;
				return false;
			}
			if (chkLargeTestFile.Checked)
			{
				Global.AddLog("- SD/MMC test duration: " + Convert.ToString((StopTime - StartTime)/1000) + " secs");
				Global.AddLog("  (Normal duration: 40-80 secs)");
			}
			else
			{
				// Milliseconds shown as seconds with one decimal; for example, 2345 ms is shown as
				// 2.3.
				Global.AddLog("- SD/MMC test duration: " + (Convert.ToDouble(StopTime - StartTime)/1000).ToString("0.0") + " secs");
				Global.AddLog("  (Normal duration: 1.7-4.2 secs)");
			}	
			btnExit.Enabled = true;

			// Verify read-string
			return ReadStr == TestData;
		}

		// USB interface test
		unsafe private bool TestUSB()
		{
			// On newer boards with a battery of at least 3400, external power is turned off and
			// charging enabled. The battery current is read after 100 ms, then charging is
			// disabled and the current read again. The test passes only if the first reading is at
			// least 100 mA above the second: 450 vs 320 passes, 380 vs 320 fails.
			bool bOk = true;
			int OutBuf = 0;
			int BytesReturned = 0;
			IntPtr pOutBuf;
			frmBusy frmB;

			Global.AddLog("Testing USB ...");
			UpdateLog();

			// PDA Version must be determined first
			if (Global.PDAVersion == 0)
			{
				frmB = new frmBusy();
				frmB.Owner = this;
				frmB.Show();
				Application.DoEvents();
				Global.GetPDAVersion();
				frmB.Dispose();
				Activate();
			}
		
			// When charger is connected, USB chargin feature cannot be tested
			btnExit.Enabled = false;

			// Setup output buffer
			pOutBuf = new IntPtr(&OutBuf);
		
			// Test only works on PCB versions >= 16
			Power.SYSTEM_POWER_STATUS_EX2 ps;
			if (Global.PDAVersion >= 16 || Global.PDAPartNo=="ZD0881" || Global.PDAPartNo=="ZD0882")
			{
				ps = new Power.SYSTEM_POWER_STATUS_EX2();
				// Get battery-voltage
				Power.GetSystemPowerStatusEx2(ref ps,Marshal.SizeOf(typeof(Power.SYSTEM_POWER_STATUS_EX2)),1);
				// The limit of 3400 is logged as 3.4V, so BatteryVoltage is read in millivolts
				// here.
				if (ps.BatteryVoltage < 3400)
				{
					Global.AddLog("- Test aborted, No battery mounted !!");
					Global.AddLog("  (or battery-voltage < 3.4V)");
					btnExit.Enabled = true;
					return false;
				}


				// Disable external power
				OutBuf = 0;
				// pOutBuf points at the local OutBuf, so the value just assigned is what this call
				// reads. The size passed is the size of the pointer.
				Global.KernelIoControl(Global.IOCTL_OEM_EXT_POWER, pOutBuf, Marshal.SizeOf(pOutBuf), null, 0, ref BytesReturned);
		
				// Enable charging
				OutBuf = 1;
				Global.KernelIoControl(Global.IOCTL_OEM_CHARGE_ENB, pOutBuf, Marshal.SizeOf(pOutBuf), null, 0, ref BytesReturned);
				Global.AddLog("- USB-charging enabled");
				System.Threading.Thread.Sleep(100);
		
				double StartCurrent = 0;
				try
				{
					Power.GetSystemPowerStatusEx2(ref ps,Marshal.SizeOf(typeof(Power.SYSTEM_POWER_STATUS_EX2)),1);
					StartCurrent = (double)ps.BatteryCurrent;
					Global.AddLog("- Charging Current: " + StartCurrent.ToString("0") + "mA");
				}
				catch (Exception exc)
				{
					Global.AddLog("- PowerStatus Exception:");
					Global.AddLog("   Error: " + exc.Message);
					bOk = false;
				}
		
				if (bOk)
				{
					// Disable charging
					OutBuf = 0;
					Global.KernelIoControl(Global.IOCTL_OEM_CHARGE_ENB, pOutBuf, Marshal.SizeOf(pOutBuf), null, 0, ref BytesReturned);
					Global.AddLog("- USB-charging disabled");
					System.Threading.Thread.Sleep(100);
		
					try
					{
						Power.GetSystemPowerStatusEx2(ref ps,Marshal.SizeOf(typeof(Power.SYSTEM_POWER_STATUS_EX2)),1);
						Global.AddLog("- Charging Current: " + Convert.ToString(ps.BatteryCurrent) + "mA");
						if (StartCurrent < (ps.BatteryCurrent + 100))
						{
							Global.AddLog("- Charge current changed < 100mA");
							bOk = false;
						}
					}
					catch (Exception exc)
					{
						Global.AddLog("- PowerStatus Exception:");
						Global.AddLog("   Error: " + exc.Message);
						bOk = false;
					}
				}
			}
			else
			{
				Global.AddLog("- No test performed,");
				Global.AddLog("  PCB older than version 16");
				btnExit.Enabled = true;
				// Older boards skip the test and count as passed.
				return true;
			}

			// Enable external power
			OutBuf = 1;
			// External power goes back on after both the pass and the fail paths of the current
			// check. The early battery-voltage return never turned it off.
			Global.KernelIoControl(Global.IOCTL_OEM_EXT_POWER, pOutBuf, Marshal.SizeOf(pOutBuf), null, 0, ref BytesReturned);
			btnExit.Enabled = true;

			return bOk;
		}

		// Test ethernet
		private bool TestLAN()
		{
			int ii = 0;
			string IP = "";

			Global.AddLog("Testing LAN ...");
			// Boards other than Type2270 pass without testing unless debug mode is on.
			if (Global.BoardType.ToUpper() != "TYPE2270" && !Global.DebugMode)
			{
				Global.AddLog("- Only available on 2270");
				return true;
			}

			// Check if IP-address has been received, retry once
			while (true)
			{
				IP = Global.GetIPAddress();
				// An address counts only if it is not empty, "<Unknown>" or 0.0.0.0. The lookup
				// runs twice, 1 s apart (ii 0, then 1), before the test fails.
				if (IP != "" && IP != "<Unknown>" && IP != "0.0.0.0")
				{
					Global.AddLog("- IP found: " + IP);
					return true;
				}

				Global.AddLog("- Not connected, or no DHCP-server present");
				if (ii >= 1)
				{
					break;
				}
				ii++;
				Application.DoEvents();
				System.Threading.Thread.Sleep(1000);
			}

			return false;
		}

		// Test microphone (ac97)
		private bool TestMicrophone()
		{
			string OldText;

			Global.AddLog("Testing Microphone ...");
			UpdateLog();
			btnExit.Enabled = false;

			// Only available on 2250/2270
			if (Global.BoardType.ToUpper() != "TYPE2250" && Global.BoardType.ToUpper() != "TYPE2270" && !Global.DebugMode)
			{
				// Boards other than Type2250/Type2270 pass without testing unless debug mode is
				// on.
				Global.AddLog("- Only available on 2250/2270");
				return true;
			}

			// Init ac97 codec
			try
			{
				// Returns true whenever the codec sequence finishes without an exception; the tap
				// only ends the wait.
				AC97.AC97Init();

				// Headphone volume max
				AC97.AC97RegisterWriteDll(0x32,44100,0x2);

				// LINE_OUT volume max
				AC97.AC97RegisterWriteDll(0x2C,44100,0x2);

				// PCM_OUT = MUTE
				AC97.AC97RegisterWriteDll(0x1A,0,0x2);

				// MIC_IN = MUTE
				AC97.AC97RegisterWriteDll(0x1C,0,0x2);

				// CD_IN = MUTE
				AC97.AC97RegisterWriteDll(0xE,0,0x2);

				// LINE_IN = MUTE
				AC97.AC97RegisterWriteDll(0x2,0,0x02);
				
				// Video volume max
				AC97.AC97RegisterWriteDll(0x20,128,0x02);

				// Record Mic Input
				AC97.AC97RegisterWriteDll(0x6A,89,0x02);
				AC97.MicPower(true);

				// Wait for TAP on the button
				OldText = btnTap.Text;
				ButtonClicked = false;
				btnTap.Enabled = true;
				btnTap.Visible = true;
				btnTap.Focus();
				do
				{
					// Every 400 ms the button text blinks between its caption and empty, and the
					// output volume, line-in and mic power are written again. The loop ends on a
					// tap, on Stop, or after its first pass when Loop all is on.
					System.Threading.Thread.Sleep(400);
					btnTap.Text = (btnTap.Text == "") ? OldText : "";
					Application.DoEvents();

					// LINE_OUT volume max
					AC97.AC97RegisterWriteDll(0x2C,44100,0x2);

					// LINE_IN Enabled
					AC97.AC97RegisterWriteDll(0x2,0,0x02);
					AC97.MicPower(true);
				} while (!ButtonClicked && !Global.TestAbort && !Global.LoopAll);

				btnTap.Text = OldText;
				btnTap.Enabled = false;
				btnTap.Visible = false;

				// MIC_IN back to mute
				AC97.AC97RegisterWriteDll(0x1C,32768,0x02);
				AC97.AC97RegisterWriteDll(0x20,0,0x02);

				AC97.AC97Deinit();
				AC97.MicPower(false);
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				AC97.AC97Deinit();
				btnExit.Enabled = true;
				return false;
			}
			btnExit.Enabled = true;

			return true;
		}

		// Test headphone (ac97)
		private bool TestHeadphone()
		{
			string OldText;
			int OldValue = 0;
			int NewValue = 0;

			Global.AddLog("Testing Headphone output ...");
			UpdateLog();
			btnExit.Enabled = false;
			// A new player for each run, disposed in the finally block below.
			wo = new PInvokeLibrary.WaveOut();

			try
			{
				AC97.AC97Init();

				// Set MIC_IN to mute
				AC97.AC97RegisterWriteDll(0x1C,32768,0x02);

				// Get PCM_OUT volumes and save them
				AC97.AC97RegisterReadDll(0x2,out OldValue,0x02);

				// Setup test-sine
				wo.PlaySine(0.933);	// Request 933Hz (actual: 953Hz)
				wo.Resume();		// Start sine

				// Setup 1KHz at adjustable volume
				HTVolumeChanged = false;
				ButtonClicked = false;
				btnTap.Enabled = true;
				btnTap.Visible = true;
				btnTap.Focus();
				// Slider value v maps to 31 - 2v - 1: v=14 gives 2, v=0 gives 30, and v=15 gives
				// 0. Adding the value shifted left by 8 copies it into the upper byte as well, so
				// 2 becomes 0x0202.
				NewValue = 31 - (trackVolume.Value * 2) - 1;

				NewValue += NewValue << 8;
				AC97.AC97RegisterWriteDll(0x02,NewValue,0x02);
				Application.DoEvents();

				// Wait for TAP on the button
				OldText = btnTap.Text;
				do
				{
					if (HTVolumeChanged)
					{
						Global.AddLog("- Testvolume: " + Convert.ToString(trackVolume.Value));
						NewValue = 31 - (trackVolume.Value * 2) - 1;
						NewValue += NewValue << 8;
						AC97.AC97RegisterWriteDll(0x02,NewValue,0x02);
						HTVolumeChanged = false;
					}
					System.Threading.Thread.Sleep(400);
					btnTap.Text = (btnTap.Text == "") ? OldText : "";
					Application.DoEvents();
				} while (!ButtonClicked && !Global.TestAbort && !Global.LoopAll);
				btnTap.Text = OldText;

				// Pause sine
				wo.Pause();
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				btnExit.Enabled = true;
				return false;
			}
			finally
			{
				// Restore PCM_OUT volumes
				wo.Dispose();
				// Runs even after the catch returns. The value read at the start goes back before
				// deinit; OldValue is still 0 if that read had not happened.
				AC97.AC97RegisterWriteDll(0x02,OldValue,0x02);
				AC97.AC97Deinit();
				btnTap.Enabled = false;
				btnTap.Visible = false;
			}
			btnExit.Enabled = true;

			return true;
		}

		// Test camera
		private bool TestCamera()
		{
			Global.AddLog("Testing camera ...");
			if (Global.BoardType.ToUpper() != "TYPE2270" && !Global.DebugMode)
			{
				Global.AddLog("- Only available on 2270");
				return true;
			}

			// When image 2.x or 3.x perform cameratest
			if (Global.GetKernelVersion().Substring(0,2) == "2." ||
			    Global.GetKernelVersion().Substring(0,2) == "3.")
			{
				// Kill any instance of VINtest
				long StartTime = Environment.TickCount;
				// Kills any running vintest.exe, starts a new one, and polls every 50 ms while it
				// runs. Under Loop all, polling stops after 20 passes (about 1 s) and the process
				// is killed. Ending within 1000 ms of the start counts as a failure.
				Process.KillProcess("vintest.exe");

				// Start camera-test application
				Global.ProcessInfo Camera_exe = new Global.ProcessInfo();
				Global.CreateProcess("vintest.exe", "",IntPtr.Zero,IntPtr.Zero,0,0,IntPtr.Zero,IntPtr.Zero,new byte[128],Camera_exe);
				System.Threading.Thread.Sleep(500);

				// Test as long as application is running (or never finish running yet)
				int LoopCnt = 20;
				bool bLoopUp = false;
				while (Process.ProcessRunning("vintest.exe") && !Global.TestAbort && !bLoopUp)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep (50);
					LoopCnt--;
					if (Global.LoopAll && LoopCnt == 0)
					{
						bLoopUp = true;
					}
				}

				Process.KillProcess("vintest.exe");
				if ((Environment.TickCount - StartTime) < 1000)
				{
					Global.AddLog("- Camera test Failed");
					Global.AddLog("  (Possibly because no camera was found)");
					return false;
				}
			}
			else
			{
				Global.AddLog("- Not available with image 1.x");
				return true;
			}

			return true;
		}

		#endregion

		// Run selected test
		private void btnTest_Click(object sender, System.EventArgs e)
		{
			// Run/Stop button. A run executes synchronously on the UI thread and pumps messages
			// with DoEvents. A click during a run therefore arrives as a nested call that only
			// sets TestAbort and returns.
			bool AllPassed = true;			// True if all tests went well
			bool TestResult = true;			// True if test went well
			bool SkipRestore = false;		// True if test ended before setup was done
			long Looptimes = 0;				// No of loop-times done
			uint ScreenTimeout = 60;
			int ii;
			int vv;
			int aa;
			DialogResult TooLow;
			long VideoMemory;
			long ProgramMemory;
			long sdDelay;
			// The AC user-idle timeout is read and saved, set to 0 for the run, and restored
			// afterwards.
			string Registry = "HKLM/System/CurrentControlSet/Control/Power/Timeouts/ACUserIdle";

			// Stop running test when test button pressed
			if (TestRunning)
			{
				Global.TestAbort = true;
				lblInfo.Text = "Stopping ...";
				return;
			}

			// Prepair for testing
			try
			{
				timerFocus.Enabled = false;
				timerUpdate.Enabled = false;
				lblInfo.Text = "Test running ";
				btnTest.Text = "Stop Test";
				TestRunning = true;
				Global.TestAbort = false;
				btnAbout.Enabled = false;
				btnEditor.Enabled = false;
				btnCalibrate.Enabled = false;
				btnKeyboard.Enabled = false;
				btnTouchTracking.Enabled = false;
				btnAllTests.Enabled = false;
				btnNoneTests.Enabled = false;
				btnEraseE2.Enabled = false;
				btnDefaultE2.Enabled = false;
				UpdateLog();

				// Create new test-log file
				Global.LogFile.Close();
				// After the close, the AddLog calls below write the new run's first lines. If they
				// throw, SkipRestore is set and neither the tests nor the restore steps run.
				Global.LogFileOpen = false;
				try
				{
					Global.AddLog("Testmode: " + Global.TestMode);
					Global.AddLog("Test started " + DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));
				}
				catch (Exception exc)
				{
					Global.AddLog("- Error creating log-file !!");
					Global.AddLog("   Error: " + exc.Message);
					SkipRestore = true;
				}
				// A Stop that arrived through DoEvents in the meantime also skips the run.
				if (Global.TestAbort) SkipRestore = true;

				if (!SkipRestore)
				{
					// Save user-inactivity timeout
					aa = 0;
					try
					{
						Global.GetRegistryValue(Registry, ref ScreenTimeout);
						Global.AddLog("- ACUserIdle: " + ScreenTimeout + "secs");

						// Setup indefinit screen-timeout
						aa = 0;
						// Writes 0, then signals the named reload event so the new timeout value
						// is picked up.
						Global.SetRegistryValue(Registry, (uint)aa, false);
						IntPtr SysExec_Event = Synchronisation.CreateEvent(false,false,"PowerManager/ReloadActivityTimeouts");
						Synchronisation.SetEvent(SysExec_Event);
						Handles.CloseHandle(SysExec_Event);
					}
					catch (Exception exc)
					{
						Global.AddLog("- Registry/Event Exception:");
						Global.AddLog("   Error: " + exc.Message);
					}

					// Disable checkboxes on test-form
					for (vv=0;vv<=Tests.GetUpperBound(0);vv++)
					{
						// Every bound checkbox is greyed during the run. The current test's box is
						// enabled while it runs, which marks progress.
						if (Tests[vv].Ctrl != null)
							Tests[vv].Ctrl.Enabled = false;
					}

					// Loop on enabled tests
					do
					{
						// Outer do-while: one pass over Tests in index order per loop. It repeats
						// only while Loop all is on and no Stop has been requested.
						for (ii=0;ii<=Tests.GetUpperBound(0);ii++)
						{
							// Display Test-status-bar
							lblInfo.Text = lblInfo.Text + ".";
							Application.DoEvents();
	
							// As long as errors occur, stay on error
							do
							{
								// Default result
								TestResult = true;

								// Check all tests
								if (Tests[ii].Ctrl != null && Tests[ii].Ctrl.Checked)
								{
									// Signal which test activated
									Tests[ii].Ctrl.Enabled = true;
									Application.DoEvents();

									// Call specific tests
									if (Tests[ii].Ctrl == checkMAC)
									{
										// The bound checkbox reference selects the test method. An
										// unchecked or unbound entry keeps TestResult true and
										// counts as passed.
										TestResult = SetupMAC();
									}
									if (Tests[ii].Ctrl == checkPCBID)
									{
										TestResult = TestPCBID();
									}
									if (Tests[ii].Ctrl == checkSupplies)
									{
										TestResult = TestSupplies();
									}
									if (Tests[ii].Ctrl == checkKeys)
									{
										TestResult = TestKeys();
									}
									if (Tests[ii].Ctrl == checkDisplay)
									{
										TestResult = TestDisplay();
									}
									if (Tests[ii].Ctrl == checkTouchpad)
									{
										TestResult = TestTouchpad();
									}
									if (Tests[ii].Ctrl == checkTracking)
									{
										TestResult = TestTracking();
									}
									if (Tests[ii].Ctrl == checkLights)
									{
										TestResult = TestLights();
									}
									if (Tests[ii].Ctrl == checkBattery)
									{
										TestResult = TestBattery();
									}
									if (Tests[ii].Ctrl == checkClock)
									{
										TestResult = TestClock();
									}
									if (Tests[ii].Ctrl == checkCFcard)
									{
										TestResult = TestCFcard();
									}
									if (Tests[ii].Ctrl == checkSDcard)
									{
										TestResult = TestSDcard();
									}
									if (Tests[ii].Ctrl == checkCamera)
									{
										TestResult = TestCamera();
									}
									if (Tests[ii].Ctrl == checkUSB)
									{
										TestResult = TestUSB();
									}
									if (Tests[ii].Ctrl == checkLAN)
									{
										TestResult = TestLAN();
									}
									if (Tests[ii].Ctrl == checkMic)
									{
										TestResult = TestMicrophone();
									}
									if (Tests[ii].Ctrl == checkHeadphone)
									{
										TestResult = TestHeadphone();
									}
									if (Tests[ii].Ctrl == checkNotUsed)
									{
										TestResult = true;
									}

									// Save result ok/fail
									Tests[ii].Passed = TestResult;
									// Passed holds the latest attempt's result, which is what the
									// PCB file receives.
									Activate();
									UpdateLog();

									// Disable test again
									Tests[ii].Ctrl.Enabled = false;
								}
				
								// When 'Stop' exit test
								if (Global.TestAbort)
								{
									break;
								}

								// When test not passed
								if (!TestResult)
								{
									// Any failure, even one that later passes in loop mode, makes
									// the final status "failed".
									AllPassed = false;

									// Test for what to do in case of error
									// If radio-button 'Stop on error' set, ask user if to continue or not
									if (Global.StopMode == Global.StopModes.Stop)
									{
										// Stop mode switches to the Log tab and asks the user. No
										// sets TestAbort and leaves the retry loop; Yes moves on
										// to the next test.
										Global.AddLog("Stopped on error testing: " + Tests[ii].Name);
										tabSetup.SelectedIndex = tabLogNum;
										TooLow = MessageBox.Show("Stopped on error testing:\n" + Tests[ii].Name + "\n\nContinue test ?","Stop on error in test",
											MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
										// If user aborts test, return
										if (TooLow == DialogResult.No)
										{
											Global.TestAbort = true;
											break;
										}
									}

									// If radio-button 'Loop on error' set, retest failing test
									if (Global.StopMode == Global.StopModes.Loop)
									{
										// Loop mode: the while condition repeats this test until
										// it passes or Stop is pressed. Ignore mode just moves on.
										Global.AddLog("Looping on error testing: " + Tests[ii].Name);
										lblInfo.Text = "Looping on:\r\n" + Tests[ii].Name;
										Application.DoEvents();
									}
								}
								else
								{
									// If test passed, continue
									TestResult = true;
									break;
								}

								// Repeat test if 'Loop' radio-button set
							} while (Global.StopMode == Global.StopModes.Loop);

							// When 'Stop' exit test
							if (Global.TestAbort)
							{
								break;
							}
						}

						// Test loop-limit
						Looptimes++;
						// Without Loop all, the run ends after one pass.
						if (!Global.LoopAll || Global.TestAbort)
						{
							break;
						}
						Global.AddLog("Testloops done: " + Looptimes);
						Global.AddLog("- Time: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
						lblInfo.Text = "Test running ";

						// Log memory used
						VideoMemory = 0;
						ProgramMemory = 0;
						try
						{	
							VideoMemory = Global.GetFreeMemory(true);
							ProgramMemory = Global.GetFreeMemory(false);
							Global.AddLog("- Storage Free: " + (VideoMemory / 1024).ToString("#,###") + "KB");
							Global.AddLog("- Program Free: " + (ProgramMemory / 1024).ToString("#,###") + "KB");
							// Limits are in bytes: below 1000 bytes of storage or 100,000 bytes of
							// program memory, a Yes/No prompt appears. Its default is No, which
							// stops the run.
							if (VideoMemory < 1000 || ProgramMemory < 100000)
							{
								TooLow = MessageBox.Show("Running low on memory !!\nStorage Memory Free: " + (VideoMemory / 1024).ToString("#,###") + "KB\nProgram Memory Free: " +
									(ProgramMemory / 1024).ToString("#,###") + "KB\nContinue test ?","Low on memory",
									MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
								if (TooLow == DialogResult.No)
								{
									Global.TestAbort = true;
								}
							}
						}
						catch (Exception exc)
						{
							Global.AddLog("- Error getting free memory");
							Global.AddLog("   Error: " + exc.Message);
						}
						Activate();
						UpdateLog();
						try
						{
							// Unparsable text gives a delay of 0. The countdown updates the label
							// every second and stops early on Stop.
							sdDelay = Convert.ToInt32(txtLoopDelay.Text);
						}
						catch (Exception exc)
						{
							exc = exc;
							sdDelay = 0;
						}
						if (sdDelay > 0)
						{
							while (sdDelay > 0 && !Global.TestAbort)
							{
								lblInfo.Text = "Test running  (in " + sdDelay + " secs)";
								Application.DoEvents();
								System.Threading.Thread.Sleep(1000);
								sdDelay--;
							}
							lblInfo.Text = "Test running ";
						}
					} while (!Global.TestAbort);
				}
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				MessageBox.Show("Exception occurred during test execution.\r\nError: " + exc.Message,
					"Exception in 'Run Test'",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
				AllPassed = false;
			}

			// Restoring happens only if the run really started; otherwise the timeout was never
			// changed.
			if (!SkipRestore)
			{
				// Enable checkboxes on test-form
				for (vv=0;vv<=Tests.GetUpperBound(0);vv++)
				{
					if (Tests[vv].Ctrl != null)
						Tests[vv].Ctrl.Enabled = true;
				}

				// Restore user-inactivity back to old value
				try
				{
					Global.SetRegistryValue(Registry, ScreenTimeout, false);
					IntPtr SysExec_Event = Synchronisation.CreateEvent(false,false,"PowerManager/ReloadActivityTimeouts");
					Synchronisation.SetEvent(SysExec_Event);
					Handles.CloseHandle(SysExec_Event);
				}
				catch (Exception exc)
				{
					Global.AddLog("- Registry/Event Exception:");
					Global.AddLog("   Error: " + exc.Message);
				}
			}

			// If PCB file in \temp, append test-results to it
			if (File.Exists(@"\Temp\PCB.txt"))
			{
				Global.AddLog("Appending test-results to PCB-file");
				try
				{
					StreamWriter sw = new StreamWriter(@"\Temp\PCB.txt",true);
					sw.WriteLine("Testresults;" + Global.TestMode + "  (" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + ")");
					for (aa=0;aa<=Tests.GetUpperBound(0);aa++)
					{
						if (Tests[aa].Visible && !Tests[aa].Saved)
						{
							sw.WriteLine("#" + Tests[aa].Name + ";" + (Tests[aa].Passed ? "Ok" : "Failed"));
							if (Tests[aa].Passed) Tests[aa].Saved = true;
						}
					}
					sw.Close();
				}
				catch (Exception exc)
				{
					Global.AddLog("- StreamWriter Exception:");
					Global.AddLog("   Error: " + exc.Message);
				}
			}

			// Enable all buttons
			btnAbout.Enabled = true;
			btnEditor.Enabled = true;
			btnCalibrate.Enabled = true;
			btnKeyboard.Enabled = true;
			btnTouchTracking.Enabled = true;
			btnAllTests.Enabled = true;
			btnNoneTests.Enabled = true;
			btnEraseE2.Enabled = true;
			btnDefaultE2.Enabled = true;

			// Display test status
			if (AllPassed)
			{
				lblInfo.Text = "All tests passed";
				Global.AddLog("All tests passed");
			}
			else
			{
				lblInfo.Text = "One or more tests failed !!";
				Global.AddLog("One or more tests failed !!");
			}
			Activate();
			UpdateLog();

			// Close logfile
			Global.LogFile.Close();
			Global.LogFileOpen = false;

			// Ignore commandline restart on test finished
			timerStop.Enabled = true;
			// Run Test stays disabled until timerStop's first tick.
			btnTest.Enabled = false;
			TestRunning = false;
			Global.TestAbort = false;
			btnTest.Text = "Run Test";
			// The status label is cleared by timerUpdate 2 s later.
			timerUpdate.Interval = 2000;
			timerUpdate.Enabled = true;
			timerFocus.Enabled = true;
		}

		#region CreateTestList

		// Read a list of tests from a file
		// As default all tests are included in test,
		// these cannot be deselected since the testcheckbox is invisible

		private void CreateTestList()
		{
			// File lookup order: \temp\testlist.txt, then testlist.txt in the program folder. If
			// neither exists, the \temp path is kept, so the read throws FileNotFoundException and
			// the default list is written there.
			string TestListPath = @"\testlist.txt";
			string PDATestPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
			PDATestPath = Path.GetDirectoryName(new Uri(PDATestPath).LocalPath);
		
			if (File.Exists(@"\temp" + TestListPath))
			{
				TestListPath = @"\temp" + TestListPath;	// use global testlist
				Global.AddLog("Reading (global) testlist file ...");
			}
			else if (File.Exists(PDATestPath + TestListPath))
			{
				TestListPath = PDATestPath + TestListPath;	// use local testlist
				Global.AddLog("Reading (local) testlist file ...");
			}
			else
			{
				TestListPath = @"\temp" + TestListPath;	// create global list
			}

			lblInfo.Text = "Creating testlist ...";
			Application.DoEvents();
		
			int ii;
			for (ii=0;ii<=Tests.GetUpperBound(0);ii++)
			{
				// Clears bindings, visibility and results; entries left invisible are ignored by
				// everything below.
				Tests[ii].Ctrl = null;
				Tests[ii].Visible = false;
				Tests[ii].Passed = false;
				Tests[ii].Saved = false;
			}
		
			// Read testlist from file
			try
			{
				string sTestLine;
				// Lines are split on any of ; , : =, so "Keys;+", "Keys=+" and "Keys:+" read the
				// same.
				string Delimiters = @";,:=";
				char[] cDelimiters = Delimiters.ToCharArray();
				string[] sFieldList = null;
				int CurrentTestName = 0;

				StreamReader sr = new StreamReader(TestListPath);
				// Empty lines, lines whose first field starts with // or #, and lines with fewer
				// than two fields are skipped. For example, "# Stop mode" and a bare "Keys" are
				// ignored.
				while ((sTestLine = sr.ReadLine()) != null)
				{
					// Remove spaces before and after string
					sTestLine = sTestLine.Trim();

					// Split into Testname;+/-
					sFieldList = sTestLine.Split(cDelimiters);

					// Skip comments / Check if test enabled
					// Skip empty lines
					// Skip lines not containing a Name and Status field
					if (sTestLine == "" ||
						sFieldList[0].StartsWith("//") ||
						sFieldList[0].StartsWith("#") ||
						(sFieldList.GetUpperBound(0) < 1))
					{
						continue;
					}

					// Remove spaces at beginning or after testname
					sFieldList[0] = sFieldList[0].Trim();
					sFieldList[1] = sFieldList[1].Trim();

					// StopMode configuration
					if (sFieldList[0].ToUpper() == "STOPMODE")
					{
						// Checks for STOP, LOOP and IGN in that order, each checking its radio
						// button. A value containing several of them ends on the last match. The
						// radio handlers then set Global.StopMode.
						sFieldList[1] = sFieldList[1].ToUpper();
						if (sFieldList[1].IndexOf("STOP") > -1)
						{
							radioStopOnError.Checked = true;
						}
						if (sFieldList[1].IndexOf("LOOP") > -1)
						{
							radioLoopOnError.Checked = true;
						}
						if (sFieldList[1].IndexOf("IGN") > -1)
						{
							radioIgnoreErrors.Checked = true;
						}
						continue;
					}

					// TestMode configuration
					if (sFieldList[0].ToUpper() == "TESTMODE")
					{
						// Keeps the value's original case; the AUTO and PRODUCTIONBK comparisons
						// elsewhere upper-case it.
						Global.TestMode = sFieldList[1];
						Global.AddLog("- TestMode: " + sFieldList[1]);
						continue;
					}

					// DebugMode enable
					if (sFieldList[0].ToUpper() == "DEBUGMODE")
					{
						// The status is tested before upper-casing, so only "+" or "OK" in upper
						// case turn debug on. Enabling it adds the Debug tab and turns on serial
						// output. It affects the board filter only for lines after it.
						int iDebugMode = (sFieldList[1] == "+" || sFieldList[1] == "OK" ? 1 : 0);
						Global.DebugMode = (iDebugMode != 0);
						if (Global.DebugMode)
						{
							tabSetup.TabPages.Add(tabDebug);
							tabDebug.Text = "Debug";
							checkSerial.Checked = true;
							Global.AddLog("- DebugMode: Enabled");
						}
						continue;
					}

					// Convert to uppercase
					sFieldList[1] = sFieldList[1].ToUpper();

					// Skip LAN & camera if not 2270, Skip mic if not 2250 or 2270
					if (Global.BoardType.ToUpper() == "TYPE2270" || // 2270 all 
						Global.DebugMode ||
						(sFieldList[0].ToUpper() != "LAN" && 
						sFieldList[0].ToUpper() != "CAMERA"))
					{
						// Board filter: LAN and CAMERA lines are kept only on Type2270 or in debug
						// mode, and MIC only on Type2250/Type2270 or in debug mode. All other
						// names pass.
						if ((Global.BoardType.ToUpper() == "TYPE2250" ||
							Global.BoardType.ToUpper() == "TYPE2270" || // Mic 2250 & 2270
							Global.DebugMode) ||
							(sFieldList[0].ToUpper() != "MIC"))
						{
							// Setup testvariables
							Tests[CurrentTestName].Name = sFieldList[0];
							// The status is upper-cased by now, so "ok" also enables the test.
							// Anything else, such as "-", leaves the box unchecked.
							if (sFieldList[1] == "+" || sFieldList[1] == "OK")
							{
								Tests[CurrentTestName].Enabled = true;
							}
							else
							{
								Tests[CurrentTestName].Enabled = false;
							}
							Tests[CurrentTestName].Visible = true;
							// Accepted lines fill Tests in file order from index 0, which is also
							// the run order.
							CurrentTestName++;
						}
					}
				}
				// Close testlist
				sr.Close();
			}
			catch (FileNotFoundException exc)
			{
				exc = exc;
				// Add mandatory test if no testlist-file present
				int ii2 = 0;
				// Default list when no file exists. MAC is added hidden, so it gets no checkbox.
				// Camera and LAN are added only for Type2270 or debug mode, and Mic for
				// Type2250/Type2270 or debug mode.
				Tests[ii2].Name = "Supplies";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "MAC";
				Tests[ii2].Enabled = false;
				Tests[ii2].Visible = false;
				ii2++;
				Tests[ii2].Name = "PCBID";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Keys";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Display";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Touchpad";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Tracking";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Lights";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Battery";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "Clock";
				Tests[ii2].Enabled = true;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "CF card";
				Tests[ii2].Enabled = false;
				Tests[ii2].Visible = true;
				ii2++;
				Tests[ii2].Name = "SD card";
				Tests[ii2].Enabled = false;
				Tests[ii2].Visible = true;
				ii2++;
				if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
				{
					Tests[ii2].Name = "Camera";
					Tests[ii2].Enabled = true;
					Tests[ii2].Visible = true;
					ii2++;
				}
				Tests[ii2].Name = "USB";
				Tests[ii2].Enabled = false;
				Tests[ii2].Visible = true;
				ii2++;
				if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
				{
					Tests[ii2].Name = "LAN";
					Tests[ii2].Enabled = false;
					Tests[ii2].Visible = true;
					ii2++;
				}
				Tests[ii2].Name = "Headphone";
				Tests[ii2].Enabled = false;
				Tests[ii2].Visible = true;
				ii2++;
				if (Global.BoardType.ToUpper() == "TYPE2250" ||
					Global.BoardType.ToUpper() == "TYPE2270" || // Mic 2250 & 2270
					Global.DebugMode)
				{
					Tests[ii2].Name = "Mic";
					Tests[ii2].Enabled = false;
					Tests[ii2].Visible = true;
					ii2++;
				}
				// The file written below holds the same names except MAC; the next start reads it
				// instead of building this list.
				Global.TestMode = "Service";

				// Create new testlist file
				try
				{
					StreamWriter sr = new StreamWriter(TestListPath);
					sr.WriteLine("# Tests for service test");
					sr.WriteLine("TestMode=Service");
					sr.WriteLine("Supplies;+");
					sr.WriteLine("PCB ID;+");
					sr.WriteLine("Keys;+");
					sr.WriteLine("Display;+");
					sr.WriteLine("Touchpad;+");
					sr.WriteLine("Tracking;+");
					sr.WriteLine("Lights;+");
					sr.WriteLine("Battery;+");
					sr.WriteLine("Clock;+");
					sr.WriteLine("CF card;-");
					sr.WriteLine("SD card;-");
					if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
					{
						sr.WriteLine("Camera;+");
					}
					sr.WriteLine("USB;-");
					if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
					{
						sr.WriteLine("LAN;-");
					}
					sr.WriteLine("Headphone;+");
					if (Global.BoardType.ToUpper() == "TYPE2250" ||
						Global.BoardType.ToUpper() == "TYPE2270" || // Mic 2250 & 2270
						Global.DebugMode)
					{
						sr.WriteLine("Mic;-");
					}
					sr.WriteLine("# Stop mode");
					sr.WriteLine("StopMode;Stop");
					sr.Close();
				}
				catch (Exception exc2)
				{
					Global.AddLog("- Exception:");
					Global.AddLog("   Error: " + exc2.Message);
					Global.AddLog("   File: " + TestListPath);
				}
			}
			catch (Exception exc)
			{
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				Global.AddLog("   File: " + TestListPath);
			}

			// Create and initialize each enabled checkbox
			int ShiftRight = 4;
			int ShiftDown = 8;
			CheckBox tcb;
			string TestName = "";
			for (int ii2=0;ii2<=Tests.GetUpperBound(0);ii2++)
			{
				// Convert name to get rid of space etc.
				tcb = null;
				if (Tests[ii2].Visible)
				{
					// Matching uses the upper-cased name: exact for most tests, a prefix for PCB
					// and MIC. CF and SD must start with those letters and contain CARD, so "SD
					// card", "SDCARD" and "PCB ID" all match.
					TestName = Tests[ii2].Name.ToUpper();
					if (TestName == "SUPPLIES")
					{
						tcb = checkSupplies;
					}
					if (TestName == "MAC")
					{
						tcb = checkMAC;
					}
					if (TestName.IndexOf("PCB") == 0)
					{
						tcb = checkPCBID;
					}
					if (TestName == "KEYS")
					{
						tcb = checkKeys;
					}
					if (TestName == "DISPLAY")
					{
						tcb = checkDisplay;
					}
					if (TestName == "TOUCHPAD")
					{
						tcb = checkTouchpad;
					}
					if (TestName == "TRACKING")
					{
						tcb = checkTracking;
					}
					if (TestName == "LIGHTS")
					{
						tcb = checkLights;
					}
					if (TestName == "BATTERY")
					{
						tcb = checkBattery;
					}
					if (TestName == "CLOCK")
					{
						tcb = checkClock;
					}
					if (TestName.IndexOf("CF") == 0 && TestName.IndexOf("CARD") != -1)
					{
						tcb = checkCFcard;
					}
					if (TestName.IndexOf("SD") == 0 && TestName.IndexOf("CARD") != -1)
					{
						tcb = checkSDcard;
					}
					if (TestName == "CAMERA")
					{
						tcb = checkCamera;
					}
					if (TestName == "USB")
					{
						tcb = checkUSB;
					}
					if (TestName == "LAN")
					{
						tcb = checkLAN;
					}
					if (TestName == "HEADPHONE")
					{
						tcb = checkHeadphone;
					}
					if (TestName.IndexOf("MIC") == 0)
					{
						tcb = checkMic;
					}
					if (TestName == "NOTUSED")
					{
						tcb = checkNotUsed;
					}

					// Test found then update checkbox
					if (tcb != null)
					{
						// Names that match no checkbox keep Ctrl null and are skipped at run time.
						Tests[ii2].Ctrl = tcb;
						tcb.Checked = Tests[ii2].Enabled;
						tcb.Visible = true;
						tcb.Left = ShiftRight;
						tcb.Top = ShiftDown;
						ShiftDown += 24;
						if (ShiftDown > 152)
						{
							ShiftRight += 80;
							ShiftDown = 8;
						}
					}
				}
			}
			
			UpdateLog();
		}

		#endregion

		#region UpdateLog
		/// <summary>
		/// Appends logmessages to ListLog-textbox, and optional
		/// also to a logfile or the serial port.
		/// </summary>
		private void UpdateLog()
		{
			// Global.LogMessages works as a queue counted by NextMessage. Entries 0..NextMessage-1
			// are copied into the list, which is scrolled to the end, and the count is reset to 0.
			if (Global.NextMessage == 0) return;

			// Add all new log messages
			for (int ii = 0; ii < Global.NextMessage; ii++)
			{
				listLog.Items.Add(Global.LogMessages[ii]);
			}
			// Scroll to end of logmessage list
			listLog.SelectedIndex = listLog.Items.Count - 1;
			//Let's not let it grow too much, it slows down
			if (listLog.Items.Count > 1000)
			{
				// Above 1000 items the 100 oldest are dropped; for example, 1005 items become 905.
				for (int ii = 0; ii < 100; ii++)
				{
					listLog.Items.RemoveAt(0);
				}
			}

			Global.NextMessage = 0;
			// Pumps messages so the list repaints. Like every DoEvents call here, this can run
			// click handlers in the middle of a test.
			Application.DoEvents();
		}
		#endregion

		#region Activate or deactivate softkeyboard
		/// <summary>
		/// Called when the loop-delay box gets focus; SetSIPPosition(0,150) places the panel.
		/// </summary>
		private void ActivateSIP(System.Object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = true;
			Global.SetSIPPosition(0,150);
		}

		/// <summary>
		/// Called when the delay box loses focus. The panel is also hidden on a tab change, a form
		/// click, and Enter or Escape on the Options tab.
		/// </summary>
		private void DeactivateSIP(System.Object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
		}
		#endregion
	}
}
