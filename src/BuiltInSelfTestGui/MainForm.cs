/*
 * A maximized three-tab form drives a device self-test tool, and every action writes through one
 * shared TestReport built over the on-screen log box and the CF and SD card roots. The main tab
 * runs system info, system log, backup and restore, and sets verbose and per-card file logging.
 * The unattended tab reads loop and error limits from two up-down lists and runs the suite in a
 * modal dialog. The manual tab starts single tests looked up by name. A 500 ms timer polls whether
 * each card root directory exists, and the logging checkboxes follow the cards through their
 * CheckStateChanged handlers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace PRIROLOR.BasicEnv.Tools
{
    class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Suite read by index and Count, edited in UatSetupForm and passed to UatRunningForm; its
        /// per-test Enabled flags decide whether Run tests is enabled.
        /// </summary>
        private ITestSuite unattendedTests;
        /// <summary>
        /// Suite looked up by name string from the manual-test buttons.
        /// </summary>
        private ITestSuite manualTests;
        /// <summary>
        /// Shared by every handler and dialog, so logging settings changed on the main tab apply to
        /// all tests and tools run afterwards.
        /// </summary>
        private TestReport testReport;
        
        /// <summary>
        /// Whether the CF root existed at the previous poll; CheckStorageCards acts only when the
        /// current result differs from this value.
        /// </summary>
        private bool cfExistsLast;
        private System.Windows.Forms.Button HeadPhoneButton;
        private bool sdExistsLast;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage uatTabPage;
        private System.Windows.Forms.TabPage matTabPage;
        private System.Windows.Forms.TabPage mainTabPage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button sysInfoButton;
        private System.Windows.Forms.Button sysLogButton;
        private System.Windows.Forms.Button clearLogButton;
        private System.Windows.Forms.CheckBox logToSDCheckBox;
        private System.Windows.Forms.CheckBox logToCFCheckBox;
        private System.Windows.Forms.TextBox log;
        private System.Windows.Forms.Button selTestsButton;
        private System.Windows.Forms.DomainUpDown nErrorsUpDown;
        private System.Windows.Forms.Button runTestsButton;
        private System.Windows.Forms.Button keypadTestButton;
        private System.Windows.Forms.Button deadPixelTestButton;
        private System.Windows.Forms.Button matronTestButton;
        private System.Windows.Forms.Button backlightTestButton;
        private System.Windows.Forms.Button batteryTestButton;
        private System.Windows.Forms.Button backUpButton;
        private System.Windows.Forms.Button restoreButton;
        private System.Windows.Forms.DomainUpDown nLoopsUpDown;
        private System.Windows.Forms.CheckBox logVerboseCheckBox;
        /// <summary>
        /// Fires every 500 ms on the UI thread. It also serves as the lock object in the tick
        /// handler and in runTestsButton_Click.
        /// </summary>
        private System.Windows.Forms.Timer memoryCardTimer;

        /// <summary>
        /// The order is fixed. Controls exist only after InitializeComponent, the report needs the
        /// log box, and the initial card check needs the report before the timer starts polling.
        /// </summary>
        public MainForm()
        {
            // Every control field is null until this call returns.
            InitializeComponent();
            this.unattendedTests = TestSuites.UnattendedTests;
            this.manualTests = TestSuites.ManualTests;
            // The report writes to the log text box and, when enabled, to files under the two card
            // roots.
            this.testReport =
                new TestReport(this, log, Tools.CfRoot, Tools.SdRoot);
            
            // IndexOf depends on the designer entries "1" and "0" existing; without them it
            // returns -1 and setting SelectedIndex throws.
            this.nLoopsUpDown.SelectedIndex =
                this.nLoopsUpDown.Items.IndexOf("1");
            this.nErrorsUpDown.SelectedIndex =
                this.nErrorsUpDown.Items.IndexOf("0");
            // Sets both the report and the checkbox to false in one assignment, so they start in
            // agreement before any CheckStateChanged event arrives.
            this.testReport.LogVerbose =
                this.logVerboseCheckBox.Checked = false;
            // Both card checkboxes start disabled and the "last seen" flags start false. The first
            // CheckStorageCards call then sees any card already inserted as newly present and
            // enables its box.
            this.logToCFCheckBox.Enabled = false;
            this.logToCFCheckBox.Checked = false;
            this.cfExistsLast = false;
            this.logToSDCheckBox.Enabled = false;
            this.logToSDCheckBox.Checked = false;
            this.sdExistsLast = false;
            // Runs before the timer starts, so the checkboxes match the cards from the moment the
            // form appears.
            CheckStorageCards();
            UpdateRunTestsButton();
            memoryCardTimer.Enabled = true;
            
            // Appended after the card check, so this text follows anything the report has already
            // written to the box.
            log.Text += "If you need to calibrate the\r\n" +
                "touchscreen, press the upper\r\nleft key on the keypad.\r\n\r\n";
            log.Text += "'Back up' makes a backup of all\r\n" +
                "customer data to CF card.\r\n";
            log.Text += "'Restore' restores a backup.\r\n\r\n";
        }

        #region Main
        private void sysInfoButton_Click(object sender, System.EventArgs e)
        {
            Tools.SysInfo(testReport);
        }

        private void sysLogButton_Click(object sender, System.EventArgs e)
        {
            Tools.SysLog(testReport);
        }

        private void clearLogButton_Click(object sender, System.EventArgs e)
        {
            // Only the on-screen text box is cleared; the report and its logging flags stay as
            // they are.
            this.log.Text = string.Empty;
        }

        private void backUpButton_Click(object sender, System.EventArgs e)
        {
            Tools.BackUp(testReport);
        }

        private void restoreButton_Click(object sender, System.EventArgs e)
        {
            Tools.Restore(testReport);
        }

        private void logVerboseCheckBox_CheckStateChanged(
            object sender, System.EventArgs e)
        {
            // The report stores the verbose flag, so tests started later read it from there rather
            // than from the checkbox.
            testReport.LogVerbose = this.logVerboseCheckBox.Checked;
        }

        private void logToCFCheckBox_CheckStateChanged(
            object sender, System.EventArgs e)
        {
            // Also fires when CheckStorageCards sets Checked in code, so the report's flag follows
            // every change to the box, including the forced untick when the card is removed.
            testReport.LogToCf = this.logToCFCheckBox.Checked;
        }

        private void logToSDCheckBox_CheckStateChanged(
            object sender, System.EventArgs e)
        {
            testReport.LogToSd = this.logToSDCheckBox.Checked;
        }
        #endregion

        #region Manual tests

        private void mainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only F9 with no modifier keys matches, because KeyData includes modifier flags.
            if (e.KeyData == Keys.F9)
            {
                // Calibration writes its output through the same report as the other tools.
                Tools.TouchCalibrate(testReport);
            }
        }
        
        #endregion

        #region Unattended tests

        private void selTestsButton_Click(object sender, System.EventArgs e)
        {
            new UatSetupForm(unattendedTests).ShowDialog();
            // The setup dialog may toggle which tests are enabled, so the button state is
            // recomputed once the dialog closes.
            UpdateRunTestsButton();
        }

        private void runTestsButton_Click(object sender, System.EventArgs e)
        {
            // With the defaults set in the constructor this gives 1 loop and 0 errors. Choosing
            // "Infinite" in either list passes -1.
            int nLoops = DomainStringToInt(this.nLoopsUpDown);
            int nErrors = DomainStringToInt(this.nErrorsUpDown);

            // The lock is re-entrant on the UI thread, so it does not block the timer; what keeps
            // a tick from firing is disabling the timer before the modal run and enabling it again
            // after the dialog closes.
            lock (this.memoryCardTimer)
            {
                this.memoryCardTimer.Enabled = false;
                // Modal, so this method does not return until the run dialog closes, and the timer
                // stays off for the whole run.
                new UatRunningForm(
                    unattendedTests, testReport, nLoops, nErrors).ShowDialog();
                this.memoryCardTimer.Enabled = true;
            }
        }

        #endregion
       
        #region Manual tests
        private void keypadTestButton_Click(object sender, System.EventArgs e)
        {
            // The lookup uses the test's name string, which must match the name in
            // TestSuites.ManualTests exactly, including case and spacing.
            manualTests["Keypad"].Run(testReport, null);
        }

        private void deadPixelTestButton_Click(object sender, System.EventArgs e)
        {
            manualTests["Dead pixel"].Run(testReport, null);
        }

        private void matronTestButton_Click(object sender, System.EventArgs e)
        {
            manualTests["Matron"].Run(testReport, null);
        }

        private void backlightTestButton_Click(object sender, System.EventArgs e)
        {
            manualTests["Backlight"].Run(testReport, null);
        }

        private void batteryTestButton_Click(object sender, System.EventArgs e)
        {
            manualTests["Battery"].Run(testReport, null);
        }

        private void HeadPhoneButton_Click(object sender, System.EventArgs e)
        {
            // The key "HeadPhone" differs from the button text "Headphone"; the lookup uses this
            // string, not the label.
            manualTests["HeadPhone"].Run(testReport, null);
        }
        #endregion

        private void mainForm_Closing(object sender, CancelEventArgs e)
        {
            // Receives the CancelEventArgs, so the closing dialog can cancel the form closing.
            new ClosingForm(e).ShowDialog();
        }

        /// <summary>
        /// Maps a DomainUpDown entry to a count, with "Infinite" giving -1. For example, "100"
        /// gives 100. The method assumes an item is selected and that every entry other than
        /// "Infinite" is an integer string; a new non-numeric entry would make Convert.ToInt32
        /// throw.
        /// </summary>
        private int DomainStringToInt(DomainUpDown dud)
        {
            // The cast works because the designer adds only strings to both lists.
            string o = (string)dud.Items[dud.SelectedIndex];
            // For example, "1000" returns 1000 and "Infinite" returns -1.
            if (o != "Infinite")
                return Convert.ToInt32(o);
            else
                return -1;
        }

        private void memoryCardTimer_Tick(object sender, System.EventArgs e)
        {
            // Timer ticks run on the UI thread. Disabling the timer while the card check runs
            // keeps a slow directory probe from piling up further ticks, and it is turned back on
            // afterwards.
            lock (memoryCardTimer)
            {
                memoryCardTimer.Enabled = false;
                CheckStorageCards();
                memoryCardTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Polled every 500 ms. The checkboxes are touched only when a card appears or disappears,
        /// so the user's choice holds while the card stays in place. When a card returns, the box
        /// is ticked again from the report's stored flag rather than from the cleared box.
        /// </summary>
        private void CheckStorageCards()
        {
            // Card presence is judged only by whether its root directory exists, so an unmounted
            // or unreadable card counts as absent.
            bool cfExists = Directory.Exists(Tools.CfRoot);
            if (cfExists != cfExistsLast)
            {
                if (cfExists)
                {
                    this.logToCFCheckBox.Enabled = true;
                    // The constructor starts with the flag false, so the first card found leaves
                    // the box unticked until the user ticks it.
                    this.logToCFCheckBox.Checked = testReport.LogToCf;
                }
                else
                {
                    this.logToCFCheckBox.Enabled = false;
                    // Unticking fires CheckStateChanged, which also switches off file logging to
                    // this card in the report.
                    this.logToCFCheckBox.Checked = false;
                }
                // Stored only after a change, so the next tick compares against the state just
                // handled.
                cfExistsLast = cfExists;
            }
            
            // The SD card follows the same edge-triggered steps as the CF card, with its own flag
            // and checkbox.
            bool sdExists = Directory.Exists(Tools.SdRoot);
            if (sdExists != sdExistsLast)
            {
                if (sdExists)
                {
                    this.logToSDCheckBox.Enabled = true;
                    this.logToSDCheckBox.Checked = testReport.LogToSd;
                }
                else
                {
                    this.logToSDCheckBox.Enabled = false;
                    this.logToSDCheckBox.Checked = false;
                }
                sdExistsLast = sdExists;
            }
        }

        /// <summary>
        /// Run tests is enabled only if at least one unattended test is enabled. With an empty
        /// suite it stays disabled.
        /// </summary>
        private void UpdateRunTestsButton()
        {
            // Example: with three tests where only index 1 is enabled, the loop sets the flag at i
            // = 1 and stops without checking index 2.
            bool anyEnabled = false;
            int nTests = unattendedTests.Count;
            for (int i = 0; i < nTests; i++)
                if (unattendedTests[i].Enabled)
                {
                    anyEnabled = true;
                    break;
                }
            this.runTestsButton.Enabled = anyEnabled;
        }
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.mainTabPage = new System.Windows.Forms.TabPage();
            this.logVerboseCheckBox = new System.Windows.Forms.CheckBox();
            this.restoreButton = new System.Windows.Forms.Button();
            this.log = new System.Windows.Forms.TextBox();
            this.logToSDCheckBox = new System.Windows.Forms.CheckBox();
            this.logToCFCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.clearLogButton = new System.Windows.Forms.Button();
            this.sysLogButton = new System.Windows.Forms.Button();
            this.backUpButton = new System.Windows.Forms.Button();
            this.sysInfoButton = new System.Windows.Forms.Button();
            this.uatTabPage = new System.Windows.Forms.TabPage();
            this.nLoopsUpDown = new System.Windows.Forms.DomainUpDown();
            this.runTestsButton = new System.Windows.Forms.Button();
            this.nErrorsUpDown = new System.Windows.Forms.DomainUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.selTestsButton = new System.Windows.Forms.Button();
            this.matTabPage = new System.Windows.Forms.TabPage();
            this.HeadPhoneButton = new System.Windows.Forms.Button();
            this.batteryTestButton = new System.Windows.Forms.Button();
            this.backlightTestButton = new System.Windows.Forms.Button();
            this.matronTestButton = new System.Windows.Forms.Button();
            this.deadPixelTestButton = new System.Windows.Forms.Button();
            this.keypadTestButton = new System.Windows.Forms.Button();
            this.memoryCardTimer = new System.Windows.Forms.Timer();
            this.mainTabControl.SuspendLayout();
            this.mainTabPage.SuspendLayout();
            this.uatTabPage.SuspendLayout();
            this.matTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Controls.Add(this.mainTabPage);
            this.mainTabControl.Controls.Add(this.uatTabPage);
            this.mainTabControl.Controls.Add(this.matTabPage);
            this.mainTabControl.Location = new System.Drawing.Point(0, 0);
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.SelectedIndex = 0;
            this.mainTabControl.Size = new System.Drawing.Size(240, 304);
            this.mainTabControl.TabIndex = 0;
            // 
            // mainTabPage
            // 
            this.mainTabPage.Controls.Add(this.logVerboseCheckBox);
            this.mainTabPage.Controls.Add(this.restoreButton);
            this.mainTabPage.Controls.Add(this.log);
            this.mainTabPage.Controls.Add(this.logToSDCheckBox);
            this.mainTabPage.Controls.Add(this.logToCFCheckBox);
            this.mainTabPage.Controls.Add(this.label3);
            this.mainTabPage.Controls.Add(this.clearLogButton);
            this.mainTabPage.Controls.Add(this.sysLogButton);
            this.mainTabPage.Controls.Add(this.backUpButton);
            this.mainTabPage.Controls.Add(this.sysInfoButton);
            this.mainTabPage.Location = new System.Drawing.Point(4, 25);
            this.mainTabPage.Name = "mainTabPage";
            this.mainTabPage.Size = new System.Drawing.Size(232, 275);
            this.mainTabPage.Text = "Main";
            // 
            // logVerboseCheckBox
            // 
            this.logVerboseCheckBox.Location = new System.Drawing.Point(136, 28);
            this.logVerboseCheckBox.Name = "logVerboseCheckBox";
            this.logVerboseCheckBox.Size = new System.Drawing.Size(92, 20);
            this.logVerboseCheckBox.TabIndex = 0;
            this.logVerboseCheckBox.Text = "Verbose log";
            this.logVerboseCheckBox.CheckStateChanged += new System.EventHandler(this.logVerboseCheckBox_CheckStateChanged);
            // 
            // restoreButton
            // 
            this.restoreButton.Location = new System.Drawing.Point(164, 2);
            this.restoreButton.Name = "restoreButton";
            this.restoreButton.Size = new System.Drawing.Size(66, 20);
            this.restoreButton.TabIndex = 1;
            this.restoreButton.Text = "Restore";
            this.restoreButton.Click += new System.EventHandler(this.restoreButton_Click);
            // 
            // log
            // 
            this.log.Location = new System.Drawing.Point(0, 68);
            this.log.MaxLength = 1000;
            this.log.Multiline = true;
            this.log.Name = "log";
            this.log.ReadOnly = true;
            this.log.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.log.Size = new System.Drawing.Size(228, 184);
            this.log.TabIndex = 2;
            this.log.WordWrap = false;
            // 
            // logToSDCheckBox
            // 
            this.logToSDCheckBox.Location = new System.Drawing.Point(190, 49);
            this.logToSDCheckBox.Name = "logToSDCheckBox";
            this.logToSDCheckBox.Size = new System.Drawing.Size(48, 20);
            this.logToSDCheckBox.TabIndex = 3;
            this.logToSDCheckBox.Text = "SD";
            this.logToSDCheckBox.CheckStateChanged += new System.EventHandler(this.logToSDCheckBox_CheckStateChanged);
            // 
            // logToCFCheckBox
            // 
            this.logToCFCheckBox.Location = new System.Drawing.Point(152, 49);
            this.logToCFCheckBox.Name = "logToCFCheckBox";
            this.logToCFCheckBox.Size = new System.Drawing.Size(46, 20);
            this.logToCFCheckBox.TabIndex = 4;
            this.logToCFCheckBox.Text = "CF";
            this.logToCFCheckBox.CheckStateChanged += new System.EventHandler(this.logToCFCheckBox_CheckStateChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(70, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 20);
            this.label3.Text = "Log to file on:";
            // 
            // clearLogButton
            // 
            this.clearLogButton.Location = new System.Drawing.Point(2, 48);
            this.clearLogButton.Name = "clearLogButton";
            this.clearLogButton.Size = new System.Drawing.Size(64, 20);
            this.clearLogButton.TabIndex = 6;
            this.clearLogButton.Text = "Clear log";
            this.clearLogButton.Click += new System.EventHandler(this.clearLogButton_Click);
            // 
            // sysLogButton
            // 
            this.sysLogButton.Location = new System.Drawing.Point(2, 22);
            this.sysLogButton.Name = "sysLogButton";
            this.sysLogButton.Size = new System.Drawing.Size(64, 20);
            this.sysLogButton.TabIndex = 7;
            this.sysLogButton.Text = "SysLog";
            this.sysLogButton.Click += new System.EventHandler(this.sysLogButton_Click);
            // 
            // backUpButton
            // 
            this.backUpButton.Location = new System.Drawing.Point(98, 2);
            this.backUpButton.Name = "backUpButton";
            this.backUpButton.Size = new System.Drawing.Size(66, 20);
            this.backUpButton.TabIndex = 8;
            this.backUpButton.Text = "Back up";
            this.backUpButton.Click += new System.EventHandler(this.backUpButton_Click);
            // 
            // sysInfoButton
            // 
            this.sysInfoButton.Location = new System.Drawing.Point(2, 2);
            this.sysInfoButton.Name = "sysInfoButton";
            this.sysInfoButton.Size = new System.Drawing.Size(64, 20);
            this.sysInfoButton.TabIndex = 9;
            this.sysInfoButton.Text = "SysInfo";
            this.sysInfoButton.Click += new System.EventHandler(this.sysInfoButton_Click);
            // 
            // uatTabPage
            // 
            this.uatTabPage.Controls.Add(this.nLoopsUpDown);
            this.uatTabPage.Controls.Add(this.runTestsButton);
            this.uatTabPage.Controls.Add(this.nErrorsUpDown);
            this.uatTabPage.Controls.Add(this.label2);
            this.uatTabPage.Controls.Add(this.label1);
            this.uatTabPage.Controls.Add(this.selTestsButton);
            this.uatTabPage.Location = new System.Drawing.Point(4, 25);
            this.uatTabPage.Name = "uatTabPage";
            this.uatTabPage.Size = new System.Drawing.Size(232, 275);
            this.uatTabPage.Text = "Unattended tests";
            // 
            // nLoopsUpDown
            // 
            this.nLoopsUpDown.Items.Add("Infinite");
            this.nLoopsUpDown.Items.Add("1000");
            this.nLoopsUpDown.Items.Add("100");
            this.nLoopsUpDown.Items.Add("10");
            this.nLoopsUpDown.Items.Add("3");
            this.nLoopsUpDown.Items.Add("1");
            this.nLoopsUpDown.Location = new System.Drawing.Point(144, 31);
            this.nLoopsUpDown.Name = "nLoopsUpDown";
            this.nLoopsUpDown.Size = new System.Drawing.Size(80, 24);
            this.nLoopsUpDown.TabIndex = 0;
            // 
            // runTestsButton
            // 
            this.runTestsButton.Location = new System.Drawing.Point(8, 85);
            this.runTestsButton.Name = "runTestsButton";
            this.runTestsButton.Size = new System.Drawing.Size(72, 20);
            this.runTestsButton.TabIndex = 1;
            this.runTestsButton.Text = "Run tests";
            this.runTestsButton.Click += new System.EventHandler(this.runTestsButton_Click);
            // 
            // nErrorsUpDown
            // 
            this.nErrorsUpDown.Items.Add("Infinite");
            this.nErrorsUpDown.Items.Add("1000");
            this.nErrorsUpDown.Items.Add("100");
            this.nErrorsUpDown.Items.Add("10");
            this.nErrorsUpDown.Items.Add("3");
            this.nErrorsUpDown.Items.Add("1");
            this.nErrorsUpDown.Items.Add("0");
            this.nErrorsUpDown.Location = new System.Drawing.Point(144, 55);
            this.nErrorsUpDown.Name = "nErrorsUpDown";
            this.nErrorsUpDown.Size = new System.Drawing.Size(80, 24);
            this.nErrorsUpDown.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(152, 20);
            this.label2.Text = "Max number of errors:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(154, 16);
            this.label1.Text = "Number of loops:";
            // 
            // selTestsButton
            // 
            this.selTestsButton.Location = new System.Drawing.Point(8, 8);
            this.selTestsButton.Name = "selTestsButton";
            this.selTestsButton.Size = new System.Drawing.Size(88, 20);
            this.selTestsButton.TabIndex = 5;
            this.selTestsButton.Text = "Select tests...";
            this.selTestsButton.Click += new System.EventHandler(this.selTestsButton_Click);
            // 
            // matTabPage
            // 
            this.matTabPage.Controls.Add(this.HeadPhoneButton);
            this.matTabPage.Controls.Add(this.batteryTestButton);
            this.matTabPage.Controls.Add(this.backlightTestButton);
            this.matTabPage.Controls.Add(this.matronTestButton);
            this.matTabPage.Controls.Add(this.deadPixelTestButton);
            this.matTabPage.Controls.Add(this.keypadTestButton);
            this.matTabPage.Location = new System.Drawing.Point(4, 25);
            this.matTabPage.Name = "matTabPage";
            this.matTabPage.Size = new System.Drawing.Size(232, 275);
            this.matTabPage.Text = "Manual tests";
            // 
            // HeadPhoneButton
            // 
            this.HeadPhoneButton.Location = new System.Drawing.Point(8, 128);
            this.HeadPhoneButton.Name = "HeadPhoneButton";
            this.HeadPhoneButton.Size = new System.Drawing.Size(72, 20);
            this.HeadPhoneButton.TabIndex = 0;
            this.HeadPhoneButton.Text = "Headphone";
            this.HeadPhoneButton.Click += new System.EventHandler(this.HeadPhoneButton_Click);
            // 
            // batteryTestButton
            // 
            this.batteryTestButton.Location = new System.Drawing.Point(8, 104);
            this.batteryTestButton.Name = "batteryTestButton";
            this.batteryTestButton.Size = new System.Drawing.Size(72, 20);
            this.batteryTestButton.TabIndex = 1;
            this.batteryTestButton.Text = "Battery";
            this.batteryTestButton.Click += new System.EventHandler(this.batteryTestButton_Click);
            // 
            // backlightTestButton
            // 
            this.backlightTestButton.Location = new System.Drawing.Point(8, 80);
            this.backlightTestButton.Name = "backlightTestButton";
            this.backlightTestButton.Size = new System.Drawing.Size(72, 20);
            this.backlightTestButton.TabIndex = 2;
            this.backlightTestButton.Text = "Backlight";
            this.backlightTestButton.Click += new System.EventHandler(this.backlightTestButton_Click);
            // 
            // matronTestButton
            // 
            this.matronTestButton.Location = new System.Drawing.Point(8, 56);
            this.matronTestButton.Name = "matronTestButton";
            this.matronTestButton.Size = new System.Drawing.Size(72, 20);
            this.matronTestButton.TabIndex = 3;
            this.matronTestButton.Text = "Matron";
            this.matronTestButton.Click += new System.EventHandler(this.matronTestButton_Click);
            // 
            // deadPixelTestButton
            // 
            this.deadPixelTestButton.Location = new System.Drawing.Point(8, 32);
            this.deadPixelTestButton.Name = "deadPixelTestButton";
            this.deadPixelTestButton.Size = new System.Drawing.Size(72, 20);
            this.deadPixelTestButton.TabIndex = 4;
            this.deadPixelTestButton.Text = "Dead pixel";
            this.deadPixelTestButton.Click += new System.EventHandler(this.deadPixelTestButton_Click);
            // 
            // keypadTestButton
            // 
            this.keypadTestButton.Location = new System.Drawing.Point(8, 8);
            this.keypadTestButton.Name = "keypadTestButton";
            this.keypadTestButton.Size = new System.Drawing.Size(72, 20);
            this.keypadTestButton.TabIndex = 5;
            this.keypadTestButton.Text = "Keypad";
            this.keypadTestButton.Click += new System.EventHandler(this.keypadTestButton_Click);
            // 
            // memoryCardTimer
            // 
            this.memoryCardTimer.Interval = 500;
            this.memoryCardTimer.Tick += new System.EventHandler(this.memoryCardTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.mainTabControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Built-in selftest";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.mainForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainForm_KeyDown);
            this.mainTabControl.ResumeLayout(false);
            this.mainTabPage.ResumeLayout(false);
            this.uatTabPage.ResumeLayout(false);
            this.matTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The form holds no extra components of its own, so only the base class cleanup runs.
            base.Dispose( disposing );
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main() 
        {
            // Runs the message loop until the form closes. Because a close can be cancelled from
            // the Closing handler, this call returns only when closing goes ahead.
            System.Windows.Forms.Application.Run(new MainForm());            
        }
    }
}
