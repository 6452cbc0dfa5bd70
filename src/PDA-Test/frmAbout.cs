/*
 * Collects device, power, clock, memory and EEPROM details when the dialog loads and lists them as
 * text lines in one list box. A second button, or F10, replaces that list with one record per
 * circuit board. The load handler shows a busy form and disables both buttons, then reads each
 * source in its own try block. A failed read sets an error flag and leaves its field at a
 * "<Unknown>" or zero default, and a single warning follows at the end. The PCB handler writes
 * board version and part number into shared Global fields, and later loads of this dialog read
 * them to decide whether to show the external voltage.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace PDA_Test
{
    /// <summary>
    /// Summary description for frmAbout.
    /// </summary>
    public class frmAbout : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Receives every output line from both the load handler and the PCB handler; the PCB
        /// handler clears it first.
        /// </summary>
        private System.Windows.Forms.ListBox listAbout;
        private System.Windows.Forms.Button btnPCB;
        private System.Windows.Forms.Label lblProgram;

        public frmAbout()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Centres the form horizontally on a 240-pixel-wide screen, e.g. a width of 224 gives
            // Left 8 and Top 4; Top is half of Left, so the vertical gap follows the horizontal
            // one rather than the screen height.
            Left = (240 - Width) / 2;
            Top = Left / 2; // Approximately the borders
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblProgram = new System.Windows.Forms.Label();
            btnOK = new System.Windows.Forms.Button();
            listAbout = new System.Windows.Forms.ListBox();
            btnPCB = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // lblProgram
            //
            lblProgram.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lblProgram.Location = new System.Drawing.Point(8, 8);
            lblProgram.Name = "lblProgram";
            lblProgram.Size = new System.Drawing.Size(200, 32);
            lblProgram.Text = "Program";
            lblProgram.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // btnOK
            //
            btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            btnOK.Location = new System.Drawing.Point(144, 232);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(64, 24);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.Click += new System.EventHandler(btnOK_Click);
            //
            // listAbout
            //
            listAbout.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
            listAbout.Location = new System.Drawing.Point(8, 40);
            listAbout.Name = "listAbout";
            listAbout.Size = new System.Drawing.Size(200, 184);
            listAbout.TabIndex = 1;
            listAbout.KeyDown += new System.Windows.Forms.KeyEventHandler(KeyDown_Click);
            //
            // btnPCB
            //
            btnPCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
            btnPCB.Location = new System.Drawing.Point(64, 232);
            btnPCB.Name = "btnPCB";
            btnPCB.Size = new System.Drawing.Size(64, 24);
            btnPCB.TabIndex = 0;
            btnPCB.Text = "PCB Info";
            btnPCB.Click += new System.EventHandler(btnPCB_Click);
            //
            // frmAbout
            //
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            ClientSize = new System.Drawing.Size(218, 263);
            ControlBox = false;
            Controls.Add(btnPCB);
            Controls.Add(listAbout);
            Controls.Add(btnOK);
            Controls.Add(lblProgram);
            Name = "frmAbout";
            Text = "About PDA-Test";
            Load += new System.EventHandler(frmAbout_Load);
            KeyDown += new System.Windows.Forms.KeyEventHandler(KeyDown_Click);
            ResumeLayout(false);
        }
        #endregion

        #endregion

        #region kernelIoCtl
        /// <summary>
        /// Platform call into the Windows CE kernel: the reply is written into lpOutBuf, and
        /// lpBytesReturned is set to its length.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
        private static extern bool KernelIoControl(
                                 int dwIoControlCode,
                                 IntPtr lpInBuf,
                                 int nInBufSize,
                                 byte[] lpOutBuf,
                                 int nOutBufSize,
                                 ref int lpBytesReturned);

        internal static int METHOD_BUFFERED = 0;
        internal static int FILE_ANY_ACCESS = 0;
        internal static int FILE_DEVICE_HAL = 0x00000101;
        /// <summary>
        /// Follows the Windows CTL_CODE layout: device type from bit 16, access at bit 14, function
        /// number at bit 2, method in the low bits. Worked: 0x101 &lt;&lt; 16 is 0x01010000 and
        /// 2001 &lt;&lt; 2 is 0x1F44, so the code is 0x01011F44. Static initializers run in textual
        /// order, so the three fields above must stay declared before this one or it is computed
        /// from zeros.
        /// </summary>
        internal static int IOCTL_OEM_GET_DEVICEVER = (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) | 2001 << 2 | METHOD_BUFFERED;
        #endregion

        /// <summary>
        /// Marked unsafe because it takes the address of a local int to pass as the input buffer of
        /// the kernel control call.
        /// </summary>
        private unsafe void frmAbout_Load(object sender, System.EventArgs e)
        {
            // Show and bring to front
            Show();
            // Shows and paints the dialog before the slow reads, so it is visible behind the busy
            // form.
            BringToFront();

            // Refresh the dialog
            Refresh();

            // Show busy watch cursor
            frmBusy fBusy = new frmBusy();
            fBusy.Owner = this;
            fBusy.Show();
            // DoEvents lets the busy form paint before the blocking hardware calls start.
            System.Windows.Forms.Application.DoEvents();

            // Set by any inner catch, so a partial failure yields one warning that points to the
            // log instead of one box per failure.
            bool error = false;         // Signal an error happened in the try statement.

            try
            {
                // The buttons stay disabled until the finally block; the key handler calls the
                // click methods directly, so Return and F10 are not blocked by this.
                btnOK.Enabled = false;
                btnPCB.Enabled = false;

                // Variables
                Global.SYSTEM_TIME SystemTime = new Global.SYSTEM_TIME();
                Global.TIME_ZONE_INFORMATION TZInfo = new Global.TIME_ZONE_INFORMATION();
                PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2 PowerStatusInfo = new PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2();

                // These defaults are what the list shows when the matching read throws, e.g. a
                // failed power call leaves Battery Voltage at 0.000 Volt.
                double Vcore = 0.0;
                int BattChargeCurrent = 0;
                double BattVoltage = 0.0;
                int BattMilliamps = 0;
                double ExtVoltage = 0.0;
                int BattLifePercent = 0;


                // Stays 0 with the text "<Unknown>" when the registry read throws; after a
                // successful read only the value 1 gives "Yes" and any other value gives "No".
                uint dwAutoDST = 0;
                string AutoDSTStr = "<Unknown>";


                // PowerState Info
                try
                {
                    // The struct size is passed so the callee knows how many bytes it may fill.
                    PRIROLOR.Platform.Utility.Win32.Power.GetSystemPowerStatusEx2(ref PowerStatusInfo, System.Runtime.InteropServices.Marshal.SizeOf(typeof(PRIROLOR.Platform.Utility.Win32.Power.SYSTEM_POWER_STATUS_EX2)), 1);

                    // Divided by 1000, so 3850 becomes 3.85, which is listed later as 3.850 Volt.
                    BattVoltage = (double)PowerStatusInfo.BatteryVoltage / 1000.0;
                    BattChargeCurrent = PowerStatusInfo.BatteryCurrent;
                    BattMilliamps = PowerStatusInfo.BatterymAHourConsumed;
                    BattLifePercent = PowerStatusInfo.BatteryLifePercent;
                }
                catch (Exception ex)
                {
                    Global.AddLog("- PowerStatus Exception:");
                    Global.AddLog("   Error: " + ex.Message);
                    error = true;
                }

                // One 256-byte buffer serves both version queries below, and the same size is
                // passed as its capacity.
                int PROPBUFFSIZ = 256;
                int nBytesReturned = 0;
                byte[] arrszProductID = new byte[PROPBUFFSIZ];
                IntPtr outBuffSource;
                int lahdlID = 0;

                // this is the image version
                System.Reflection.Assembly thisexe = System.Reflection.Assembly.GetExecutingAssembly();
                string strFullVer = thisexe.FullName.ToString();
                strFullVer = strFullVer.Substring(strFullVer.IndexOf("Version=") + 8);
                strFullVer = strFullVer.Substring(0, strFullVer.IndexOf(","));
                string strVer = strFullVer.Substring(0, strFullVer.LastIndexOf("."));

                lblProgram.Text = "SLM Testprogram - " + strVer + "\n(C) Northwind Instruments 2005-2012";
                this.BringToFront();

                // Shown again because BringToFront just raised the dialog above the busy form.
                fBusy.Show();
                System.Windows.Forms.Application.DoEvents();

                // A throw here outside the nested try blocks goes straight to the catch below, for
                // example from the version queries, ADC or memory reads. The listing then stops at
                // that point, so later lines are missing.
                try
                {
                    // Set default values
                    string strEEPROMVersion = "<Unknown>";
                    string strSerialNumber = "<Unknown>";
                    string strHWVer = "<Unknown>";
                    string strLanAddr = "<Unknown>";
                    string strUsbAddr = "<Unknown>";
                    string strCpuVersion = "<Unknown>";
                    string strBootImgVer = "<Unknown>";
                    string strBoardVer = "<Unknown>";
                    string strCPLDVer = "<Unknown>";
                    string strProtocol = "<Unknown>";
                    int cpuSpeed = 0;

                    // Get OS image version
                    strCpuVersion = Global.GetKernelVersion();

                    // Get boot image version
                    lahdlID = 2;
                    // The input buffer is the address of lahdlID, whose value selects what is
                    // queried (2 here, 5 for the CPLD). It points at a local, so it is valid only
                    // during the call.
                    outBuffSource = new System.IntPtr((void*)&lahdlID);
                    KernelIoControl(IOCTL_OEM_GET_DEVICEVER, outBuffSource, Marshal.SizeOf(outBuffSource), arrszProductID, PROPBUFFSIZ, ref nBytesReturned);
                    // The reply bytes pass through Global.Unicode2AsciiString and every '\0' is
                    // removed, so the unused part of the 256-byte buffer does not appear in the
                    // list.
                    strBootImgVer = Global.Unicode2AsciiString(arrszProductID).Replace("\0", "");

                    // Get board type
                    strBoardVer = Global.GetBoardType();

                    // Get CPLD version
                    lahdlID = 5;
                    outBuffSource = new System.IntPtr((void*)&lahdlID);
                    KernelIoControl(IOCTL_OEM_GET_DEVICEVER, outBuffSource, Marshal.SizeOf(outBuffSource), arrszProductID, PROPBUFFSIZ, ref nBytesReturned);
                    strCPLDVer = Global.Unicode2AsciiString(arrszProductID).Replace("\0", "");

                    // Get protocol
                    strProtocol = Global.GetProtocolType();

                    byte[] eepbuffer;
                    uint noBytes;
                    bool error2;
                    try
                    {
                        // Get EEPROM version
                        noBytes = 4;
                        error2 = false;
                        eepbuffer = new byte[noBytes];
                        Global.ReadEEPROM(0x0000, ref noBytes, ref eepbuffer, ref error2);
                        // The four bytes at address 0 hold the version twice. It is accepted only
                        // when both copies match: 3,1,3,1 gives "3.1", while 3,1,3,2 keeps
                        // "<Unknown>".
                        if ((eepbuffer[0] == eepbuffer[2]) && (eepbuffer[1] == eepbuffer[3]))
                        {
                            // Each byte is printed as a decimal number, not as hex.
                            strEEPROMVersion = Convert.ToString(eepbuffer[0]) + "." + Convert.ToString(eepbuffer[1]);
                        }

                        // Get serial number
                        strSerialNumber = Global.GetSerialNumber();

                        // Get board revision
                        strHWVer = Global.GetHWVersion();

                        // false asks for the LAN address and true for the USB address, matching
                        // how the two values are labelled in the list.
                        strLanAddr = Global.GetMACAddress(false);
                        
                        strUsbAddr = Global.GetMACAddress(true);
                    }
                    catch (Exception ex)
                    {
                        Global.AddLog("- ReadEEPROM Exception:");
                        Global.AddLog("   Error: " + ex.Message);
                        error = true;
                    }

                    // Not wrapped in its own try, so a throw here skips every list line below.
                    Vcore = Global.MeasureADC(0);


                    try
                    {
                        // The clock and the time zone share one try, so a failure in either also
                        // skips the AutoDST lookup.
                        Global.GetDateTimeFromRTC(ref SystemTime);
                        Global.GetTimeZoneInformation(ref TZInfo);

                        try
                        {
                            string regvalue = @"HKLM/Software/Microsoft/Clock/AutoDST";

                            Global.GetRegistryValue(regvalue, ref dwAutoDST);
                            AutoDSTStr = dwAutoDST == 1 ? "Yes" : "No";
                        }
                        catch (Exception)
                        {
                            // No AutoDST in Registry
                        }

                    }
                    catch (Exception ex)
                    {
                        Global.AddLog("- Date/Time/Zone Exception:");
                        Global.AddLog("   Error: " + ex.Message);
                        error = true;
                    }

                    // System info
                    try
                    {
                        var sysInfo = PRIROLOR.BasicEnv.Hardware.SystemInfoFactory.CreateSystemInfo();
                        cpuSpeed = sysInfo.CpuClockFrequencyMhz;
                    }
                    catch (Exception ex)
                    {
                        Global.AddLog("- SystemInfo Exception:");
                        Global.AddLog("   Error: " + ex.Message);
                        error = true;
                    }
                    // ADC channels

                    if (Global.PDAVersion == 0) Global.GetPDAVersion();
                    // The same condition is repeated where the external voltage line is added;
                    // keep both in step, or the value is measured but hidden, or shown as 0.000.
                    if ((Global.PDAVersion >= 13) || (Global.PDAPartNo == "ZD0881") || (Global.PDAPartNo == "ZD0882"))
                    {
                        // The ADC reading is divided by 0.188, e.g. 0.94 becomes 5.000.
                        ExtVoltage = Global.MeasureADC(3) / 0.188;
                    }

                    // Operating system
                    listAbout.Items.Add("OS: " + Environment.OSVersion.ToString());
                    // Environment.Version reports the version of the common language runtime.
                    listAbout.Items.Add("OS Version: " + Environment.Version.ToString());
                    listAbout.Items.Add("Image version: " + strCpuVersion);
                    listAbout.Items.Add("Boot version: " + strBootImgVer);
                    listAbout.Items.Add("Board Type: " + strBoardVer);
                    listAbout.Items.Add("CPLD Version: " + strCPLDVer);

                    // Application
                    listAbout.Items.Add("PDA-Test Build: " + strFullVer);

                    // Hardware versions
                    listAbout.Items.Add("Processor: " + Global.CPUType);
                    // cpuSpeed stays 0 when the system info read threw, and that case is listed as
                    // "<Unknown>".
                    if (cpuSpeed > 0)
                    {
                        listAbout.Items.Add("Processor Speed: " + cpuSpeed + "MHz");
                    }
                    else
                    {
                        listAbout.Items.Add("Processor Speed: <Unknown>");
                    }

                    listAbout.Items.Add("Protocol: " + strProtocol);
                  
                    // Divided by 1024 and grouped with "#,###", so 52,428,800 bytes shows as
                    // "51,200KB"; the "#,###" format prints nothing for zero.
                    listAbout.Items.Add("Storage Memory Free: " + (Global.GetFreeMemory(true) / 1024).ToString("#,###") + "KB");
                    listAbout.Items.Add("Program Memory Free: " + (Global.GetFreeMemory(false) / 1024).ToString("#,###") + "KB");
        
                    listAbout.Items.Add("EEPROM Version: " + strEEPROMVersion);
                    listAbout.Items.Add("Serial Number: " + strSerialNumber);
                    listAbout.Items.Add("Hardware Version: " + strHWVer);


                    // The LAN MAC and LAN IP lines appear only for one board type or in debug
                    // mode, while the USB MAC is always listed.
                    if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
                    {
                        listAbout.Items.Add("LAN MAC: " + strLanAddr);
                    }
                    listAbout.Items.Add("USB MAC: " + strUsbAddr);

                    // Network
                    if (Global.BoardType.ToUpper() == "TYPE2270" || Global.DebugMode)
                    {
                        listAbout.Items.Add("LAN IP: " + Global.GetIPAddress());
                    }

                    // Time
                    listAbout.Items.Add("RTC: " + SystemTime.Year.ToString("0000") + "-" +
                        SystemTime.Month.ToString("00") + "-" + SystemTime.Day.ToString("00") + " " +
                        SystemTime.Hour.ToString("00") + ":" + SystemTime.Minute.ToString("00") + ":" + SystemTime.Second.ToString("00"));
                    listAbout.Items.Add("Time Zone: " + TZInfo.StandardName);
                    // Bias is in minutes and counts from local time to UTC, so its sign is
                    // flipped; a Bias of -60 shows "1 hour".
                    listAbout.Items.Add("Time Zone Offset: " + (-TZInfo.Bias / 60).ToString() + " hour");
                    listAbout.Items.Add("Auto DST: " + AutoDSTStr);

                    // Voltages
                    listAbout.Items.Add("Vcore: " + Vcore.ToString("0.000") + " Volt");
                    listAbout.Items.Add("Battery Voltage: " + BattVoltage.ToString("0.000") + " Volt");
                    listAbout.Items.Add("Battery Charging Current: " + BattChargeCurrent.ToString("0") + " mA");
                    listAbout.Items.Add("Battery Capacity: " + BattMilliamps.ToString("0") + " mA/H");
                    listAbout.Items.Add("Battery Remaining Capacity: " + BattLifePercent.ToString("0") + " %");
                    if ((Global.PDAVersion >= 13) || (Global.PDAPartNo == "ZD0881") || (Global.PDAPartNo == "ZD0882"))
                        listAbout.Items.Add("External Voltage: " + ExtVoltage.ToString("0.000") + " Volt");

                    // License moved in/out
                    AddMovedLicenses();
                }
                catch (Exception ex)
                {
                    Global.AddLog("- Exception:");
                    Global.AddLog("   Error: " + ex.Message);
                    error = true;
                }

                // Close busy background
                fBusy.Dispose();

                // Manage error in the try block.
                if (error)
                {
                    MessageBox.Show("Not all information could be extracted." + "\r\n" +
                        "Look in the 'Log' for an error description.", "Error in frmAbout",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                // Reached only from code outside the inner try blocks, such as the assembly
                // version parsing. The message is shown directly instead of through the flag.
                Global.AddLog("- Exception:");
                Global.AddLog("   Error: " + ex.Message);
                MessageBox.Show("Exception occurred during extracting information." + "\r\n" +
                    "Error: " + ex.Message, "Error in frmAbout",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Show and bring to front
                BringToFront();

                // In finally, so the dialog can always be closed after any exception.
                btnOK.Enabled = true;
                btnPCB.Enabled = true;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void btnPCB_Click(object sender, System.EventArgs e)
        {
            // Clear list of about
            listAbout.Items.Clear();
            // The placeholder paints during the DoEvents below and is cleared again before the
            // boards are listed.
            listAbout.Items.Add("Extracting PCB information ...");

            // Disable Close button
            btnOK.Enabled = false;
            btnPCB.Visible = false;

            frmBusy fBusy = new frmBusy();
            fBusy.Show();
            System.Windows.Forms.Application.DoEvents();

            listAbout.Items.Clear();
            try
            {
                // Boards are listed in a fixed order: PDA, front end and display always, then
                // camera/mic and tender only for two board types. The camera/mic record is read
                // for every board type so its version can be stored below.
                PRIROLOR.BasicEnv.Hardware.ISystemInfo SlmInfo = PRIROLOR.BasicEnv.Hardware.SystemInfoFactory.CreateSystemInfo();
                PRIROLOR.BasicEnv.Hardware.IPcbInfo BoardInfoSlm = SlmInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Pda];
                DisplayPCBInfo(BoardInfoSlm, "PDA");
                PRIROLOR.BasicEnv.Hardware.IPcbInfo BoardInfoFrontEnd = SlmInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Frontend];
                DisplayPCBInfo(BoardInfoFrontEnd, "FrontEnd");
                PRIROLOR.BasicEnv.Hardware.IPcbInfo BoardInfoDisplay = SlmInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Display];
                DisplayPCBInfo(BoardInfoDisplay, "Display");
                PRIROLOR.BasicEnv.Hardware.IPcbInfo BoardInfoCamera = SlmInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.CameraMic];
                
                if (Global.BoardType.ToUpper() == "TYPE2250" || Global.BoardType.ToUpper() == "TYPE2270")
                {
                    DisplayPCBInfo(BoardInfoCamera, "Camera/Mic.");
                    PRIROLOR.BasicEnv.Hardware.IPcbInfo BoardInfoTender = SlmInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Tender];
                    DisplayPCBInfo(BoardInfoTender, "Tender");
                }
                // These shared values are what later loads of the dialog use to decide whether to
                // list the external voltage. If any board read throws, they are not updated.
                Global.PDAVersion = BoardInfoSlm.VersionNoPcb;
                Global.PDAPartNo = BoardInfoSlm.PartNo;
                Global.FrontEndVersion = BoardInfoFrontEnd.VersionNoPcb;
                Global.DisplayVersion = BoardInfoDisplay.VersionNoPcb;
                Global.CameraMicVersion = BoardInfoCamera.VersionNoPcb;
            }

            catch (Exception ex)
            {
                Global.AddLog("- PCBInfo Exception:");
                Global.AddLog("   Error: " + ex.Message);
                listAbout.Items.Add("- Exception:");
                // The error goes to both the log and the list, after any boards already listed.
                listAbout.Items.Add("   Error: " + ex.Message);
            }
            // Enable close button
            btnOK.Enabled = true;
            btnPCB.Enabled = true;
            // Close busy background
            fBusy.Dispose();

            // Show and bring to front
            this.BringToFront();

            System.Windows.Forms.Application.DoEvents();
        }

        private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only an unmodified Return or F10 matches.
            if (e.KeyData == Keys.Return)
            {
                btnOK_Click(this, e);
            }
            if (e.KeyData == Keys.F10)
            {
                btnPCB_Click(this, e);
            }
        }

        #region Private members
        /// <summary>
        /// Adds one block of lines per board to the list. A record without a part number is shown
        /// only as "Not present".
        /// </summary>
        private void DisplayPCBInfo(PRIROLOR.BasicEnv.Hardware.IPcbInfo PCBInfo, string BoardName)
        {
            string VerStr;
            // A board counts as absent when it has no part number. A read error alone also means
            // absent, but only for the board labelled "Tender", so this check depends on the label
            // passed in.
            if (PCBInfo.PartNo == "" || ((PCBInfo.Status & PRIROLOR.BasicEnv.Hardware.PcbInfoStatus.uLanReadError) != 0 && BoardName.ToUpper() == "TENDER"))
            {
                listAbout.Items.Add(BoardName + " - Not present");
                return;
            }
            // PCB versions 1 to 4 map to letters by adding 0x40, so 2 gives 'B'; larger versions
            // add 0x3A, so 12 gives 0x46, 'F'.
            char chrVerPcb = Convert.ToChar(PCBInfo.VersionNoPcb + (PCBInfo.VersionNoPcb <= 4 ? 0x40 : 0x3A));
            VerStr = chrVerPcb.ToString();
            listAbout.Items.Add(BoardName + " - " + PCBInfo.PartNo + ":");
            // e.g. PCB version 2 with mount version 1 gives "2.1 (B)".
            listAbout.Items.Add("- Version PCB.Mount: " + PCBInfo.VersionNoPcb.ToString("0") + "." + PCBInfo.VersionNoMount.ToString("0") + " (" + VerStr + ")");
            listAbout.Items.Add("- Date: " + PCBInfo.ProgrammingDate.Year.ToString("0000") + "-" + PCBInfo.ProgrammingDate.Month.ToString("00") + "-" + PCBInfo.ProgrammingDate.Day.ToString("00"));
            // The numbers are zero-padded to fixed widths: batch 1234 becomes "000001234" and PCB
            // number 7 becomes "007".
            listAbout.Items.Add("- Supplier: " + PCBInfo.SupplierID.Trim() + "-" + PCBInfo.SupplierBatch.ToString("000000000") + "-" + PCBInfo.UniquePcbNo.ToString("000"));
            listAbout.Items.Add("- PO: " + PCBInfo.OraclePONo.ToString("00000000") + "-" + PCBInfo.OraclePORelease.ToString("000"));
            // The status flags are checked independently, so one board can show several error
            // lines.
            if ((PCBInfo.Status & PRIROLOR.BasicEnv.Hardware.PcbInfoStatus.I2CReadError) != 0)
            {
                listAbout.Items.Add("- EEPROM Read Error !!");
            }
            if ((PCBInfo.Status & PRIROLOR.BasicEnv.Hardware.PcbInfoStatus.uLanReadError) != 0)
            {
                listAbout.Items.Add("- uLan Read Error !!");
            }

            if ((PCBInfo.Status & PRIROLOR.BasicEnv.Hardware.PcbInfoStatus.Mismatch) != 0)
            {
                listAbout.Items.Add("- uLan/EEPROM contents differ !!");
            }
            // Lets the list repaint after each board, because the handler runs on the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Lists license records kept in EEPROM: 62 slots of 8 bytes starting at 0x10, which covers
        /// addresses up to 0x1FF.
        /// </summary>
        private void AddMovedLicenses()
        {
            string SerialNumStr = "";
            string VersionStr = "";
            byte MovedInOut = 0;
            string MovedInOutText = "Unknown";
            byte dataChksum = 0;
            int calcChksum = 0;

            try
            {
                byte[] buffer;
                uint dataLen;
                bool error;

                for (uint loop = 0; loop < 62; loop++)
                {
                    dataLen = 8;
                    error = false;
                    buffer = new byte[dataLen];

                    // The slot address grows by 8 per loop, e.g. loop 3 reads from 0x10 + 24 =
                    // 0x28.
                    Global.ReadEEPROM(0x0010 + (loop * dataLen), ref dataLen, ref buffer, ref error);

                    // A slot is skipped when either of its first two bytes is 0xFF.
                    if ((buffer[0] != 255) && (buffer[1] != 255))
                    {
                        // The first two bytes form a big-endian number, e.g. 0x12, 0x34 gives
                        // 4660, listed as "BZ4660".
                        SerialNumStr = Convert.ToString((256 * buffer[0]) + buffer[1]);
                        VersionStr = Global.ConvertBytes2HexString(buffer, 1, 2).Substring(0, 1) + "." +
                            Global.ConvertBytes2HexString(buffer, 1, 2).Substring(1, 1);
                        MovedInOut = buffer[3];
                        if (MovedInOut == 1)
                        {
                            MovedInOutText = "Moved In";
                        }
                        if (MovedInOut == 2)
                        {
                            MovedInOutText = "Moved Out";
                        }
                        Global.ConvertBytes2HexString(buffer, 3, 4);
                        dataChksum = buffer[7];
                        calcChksum = 0;
                        // XOR of bytes 0 to 6 must equal byte 7, e.g. 0x12, 0x34, 0x21, 0x01 and
                        // three zeros give 0x06.
                        for (int chksLoop = 0; chksLoop < 7; chksLoop++)
                        {
                            calcChksum ^= buffer[chksLoop];
                        }
                        listAbout.Items.Add("BZ" + SerialNumStr + " version " + VersionStr + ": " + MovedInOutText);
                        // The record line is listed first; a mismatch adds a second line after it.
                        if (dataChksum != calcChksum)
                        {
                            listAbout.Items.Add("BZ" + SerialNumStr + ": Checksum error !!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining slots and is only logged, so the load handler's
                // warning does not appear.
                Global.AddLog("- ReadEEPROM Exception:");
                Global.AddLog("   Error: " + ex.Message);
            }
        }
        #endregion
    }
}
