/*
 * Stores a unit's serial number, hardware version and LAN/USB MAC addresses in EEPROM and reports
 * the result in Global.TestPassed. When the form loads, it reads the current EEPROM values, then
 * reads key/value pairs from \temp\mac.txt; if that file is absent it only checks the EEPROM. From
 * the file it may set the clock and check the kernel version. It then writes values to EEPROM,
 * after a Yes/No prompt if they differ from the stored ones, and reads them back to verify.
 * CalculateHWVersion derives the hardware version from a lookup file and the part numbers of the
 * fitted boards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using PRIROLOR.BasicEnv.Hardware;
using Microsoft.WindowsCE.Forms;

namespace PDA_Test
{
	public class frmMAC : System.Windows.Forms.Form
	{
		/// <summary>
		/// Answer to the overwrite prompt. It is set by the Yes/No handlers, and by Enter/Backspace
		/// through KeyDown_Click. MakeSetup resets it to None and then polls it until it changes.
		/// </summary>
		DialogResult					ButtonClicked;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.Label lblEEPROM;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.TextBox txtEEPROM;
		
		public frmMAC()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Centers the form horizontally on a 240-pixel-wide screen, so a Width of 218 gives
			// Left = 11, and pins it to the top edge.
			this.Left		= (240-this.Width)/2;
			this.Top		= 0;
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
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.lblFile = new System.Windows.Forms.Label();
			this.lblEEPROM = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.txtEEPROM = new System.Windows.Forms.TextBox();
			this.btnNo = new System.Windows.Forms.Button();
			this.btnYes = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtMessage
			// 
			this.txtMessage.Font = new System.Drawing.Font("Arial", 7.5F, System.Drawing.FontStyle.Regular);
			this.txtMessage.Location = new System.Drawing.Point(8, 8);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.Size = new System.Drawing.Size(200, 64);
			this.txtMessage.TabIndex = 6;
			this.txtMessage.Text = "Message";
			// 
			// lblFile
			// 
			this.lblFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblFile.Location = new System.Drawing.Point(8, 80);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(128, 16);
			this.lblFile.Text = "File contents:";
			this.lblFile.Visible = false;
			// 
			// lblEEPROM
			// 
			this.lblEEPROM.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblEEPROM.Location = new System.Drawing.Point(8, 168);
			this.lblEEPROM.Name = "lblEEPROM";
			this.lblEEPROM.Size = new System.Drawing.Size(128, 16);
			this.lblEEPROM.Text = "EEPROM contents:";
			this.lblEEPROM.Visible = false;
			// 
			// txtFile
			// 
			this.txtFile.Font = new System.Drawing.Font("Arial", 7.5F, System.Drawing.FontStyle.Regular);
			this.txtFile.Location = new System.Drawing.Point(8, 96);
			this.txtFile.Multiline = true;
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(200, 64);
			this.txtFile.TabIndex = 3;
			this.txtFile.Text = "File";
			this.txtFile.Visible = false;
			// 
			// txtEEPROM
			// 
			this.txtEEPROM.Font = new System.Drawing.Font("Arial", 7.5F, System.Drawing.FontStyle.Regular);
			this.txtEEPROM.Location = new System.Drawing.Point(8, 184);
			this.txtEEPROM.Multiline = true;
			this.txtEEPROM.Name = "txtEEPROM";
			this.txtEEPROM.Size = new System.Drawing.Size(200, 64);
			this.txtEEPROM.TabIndex = 2;
			this.txtEEPROM.Text = "EEPROM";
			this.txtEEPROM.Visible = false;
			// 
			// btnNo
			// 
			this.btnNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnNo.Location = new System.Drawing.Point(144, 256);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(64, 24);
			this.btnNo.TabIndex = 1;
			this.btnNo.Text = "No";
			this.btnNo.Visible = false;
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// btnYes
			// 
			this.btnYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnYes.Location = new System.Drawing.Point(64, 256);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(64, 24);
			this.btnYes.TabIndex = 0;
			this.btnYes.Text = "Yes";
			this.btnYes.Visible = false;
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// frmMAC
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(218, 287);
			this.ControlBox = false;
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.txtEEPROM);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.lblEEPROM);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.txtMessage);
			this.KeyPreview = true;
			this.Name = "frmMAC";
			this.Text = "Storing Serial and MAC";
			this.Load += new System.EventHandler(this.frmMAC_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.ResumeLayout(false);
		}
		#endregion

		private void btnYes_Click(object sender, System.EventArgs e)
		{
			ButtonClicked = DialogResult.Yes;
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			ButtonClicked = DialogResult.No;
		}

		private void frmMAC_Load(object sender, System.EventArgs e)
		{
			// All work runs synchronously inside Load. The form is shown and painted first so the
			// status text is visible, and MakeSetup's result becomes Global.TestPassed before the
			// form hides and closes itself. Because the message loop is blocked meanwhile, later
			// screen updates depend on the explicit Refresh and DoEvents calls.
			this.Show();
			this.BringToFront();
			this.Refresh();
			Global.TestPassed	= MakeSetup();
			this.Visible		= false;
			this.Close();
		}

		private void KeyDown_Click(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is on, so the form sees these keys first: Enter acts as Yes and Backspace
			// as No.
			if (e.KeyData == Keys.Enter)
			{
				btnYes_Click(this, e);
			}
			if (e.KeyData == Keys.Back)
			{
				btnNo_Click(this, e);
			}
		}

		/// <summary>
		/// Returns true only if every step passes. Any read, parse, kernel, write or verify failure
		/// is logged and returns false at once. A date/time error is held until the end, so the
		/// EEPROM steps still run.
		/// </summary>
		private bool MakeSetup()
		{
			string			EEP_Ver, EEP_SerialNo, EEP_HWVer, EEP_LAN, EEP_USB, EEP_KVer;
			string			FIL_Ver, FIL_SerialNo, FIL_HWVer, FIL_LAN, FIL_USB, FIL_DT, FIL_KVer;
			byte[]			data;
			uint			DataLength;
			bool			AddrSys16Bit, Calibrated;
			frmBusy			Busy;

			// Cleared here so that only a choice made during this run answers the prompt.
			ButtonClicked		= DialogResult.None;
			EEP_Ver				= "";
			EEP_SerialNo		= "";
			EEP_HWVer			= "";
			EEP_LAN				= "";
			EEP_USB				= "";
			EEP_KVer			= "";
			FIL_Ver				= "";
			FIL_SerialNo		= "";
			FIL_HWVer			= "";
			FIL_LAN				= "";
			FIL_USB				= "";
			FIL_DT				= "";
			FIL_KVer			= "";
			bool Only2270		= false;
			bool DateTimeError	= false;

			txtMessage.Text		= "Reading values in EEPROM ...";
			this.BringToFront();
			this.Refresh();

			try
			{
				//Read from EEPROM
				DataLength	= 4;
				data		= new byte[DataLength];
				AddrSys16Bit		= false;
				// Reads the 4-byte version block at address 0. It counts as valid only when bytes
				// 0–1 repeat in bytes 2–3: for example 2,3,2,3 gives "2.3". Otherwise EEP_Ver
				// stays empty.
				Global.ReadEEPROM(0, ref DataLength, ref data, ref AddrSys16Bit);
				if ((data[0] == data[2]) && (data[1] == data[3]))
				{
					EEP_Ver	= Convert.ToString(data[0]) + "." + Convert.ToString(data[1]);
				}
				EEP_SerialNo	= Global.GetSerialNumber();
				EEP_HWVer		= Global.GetHWVersion();
				EEP_LAN			= Global.GetMACAddress(false);
				EEP_USB			= Global.GetMACAddress(true);
				lblEEPROM.Visible	= true;
				txtEEPROM.Visible	= true;
				txtEEPROM.Text		= "EEPROM version: " + EEP_Ver +
					"\r\nSerial number: " + EEP_SerialNo +
					"\r\nHardware version: " + EEP_HWVer +
					"\r\nLAN MAC: " + EEP_LAN +
					"\r\nUSB MAC: " + EEP_USB;
				this.Refresh();
			}
			catch (Exception exc)
			{
				//Log
				Global.AddLog("- ReadEEPROM Exception:");
				Global.AddLog("   Error: " + exc.Message);
				//Return
				return false;
			}

			//Check if file is missing
			if (!File.Exists("\\temp\\mac.txt"))
			{
				// Without mac.txt this step only checks the EEPROM. Any empty value fails it,
				// except an empty LAN MAC, which fails only on a TYPE2270 board.
				bool eepromOk = true;

				if (EEP_Ver != "")
				{
					Global.AddLog("- EEPROM version stored: " + EEP_Ver);
				}
				else
				{
					Global.AddLog("- EEPROM version stored: <None>");
					eepromOk = false;
				}
				if (EEP_SerialNo != "")
				{
					Global.AddLog("- Serial number stored: " + EEP_SerialNo);
				}
				else
				{
					Global.AddLog("- Serial number stored: <None>");
					eepromOk = false;
				}
				if (EEP_HWVer != "")
				{
					Global.AddLog("- Hardware version stored: " + EEP_HWVer);
				}
				else
				{
					Global.AddLog("- Hardware version stored: <None>");
					eepromOk = false;
				}
				if (EEP_LAN != "")
				{
					Global.AddLog("- LAN MAC stored: " + EEP_LAN);
				}
				else
				{
				    Global.AddLog("- LAN MAC stored: <None>");
					if (Global.BoardType.ToUpper() == "TYPE2270")
						eepromOk = false;
				}
				if (EEP_USB != "")
				{
					Global.AddLog("- USB MAC stored: " + EEP_USB);
				}
				else
				{
					Global.AddLog("- USB MAC stored: <None>");
					eepromOk = false;
				}

				if (eepromOk == true)
					Global.AddLog("- MAC file not found, but EEPROM checked");
				else
					Global.AddLog("- EEPROM contents not correct");

				// In debug mode, in a test mode starting with PRODUCTION (any case), or in
				// SERVICEBK, a PCB file is made from the EEPROM values. Exceptions there are only
				// logged and do not change the returned result.
				if (Global.DebugMode ||
					((Global.TestMode.Length >= 10) && (Global.TestMode.Substring(0,10).ToUpper() == "PRODUCTION")) ||
					(Global.TestMode.ToUpper() == "SERVICEBK"))
				{
					//Make PCB-file
					try
					{
						txtMessage.Text	= "Creating PCB-file ...";
						Busy			= new frmBusy();
						Busy.Show();
						Application.DoEvents();
						Global.MakePCBFile(EEP_SerialNo, EEP_HWVer, EEP_LAN, EEP_USB);
						Busy.Dispose();
						this.BringToFront();
						this.Refresh();
					}
					catch (Exception exc)
					{
						//Log
						Global.AddLog("- MakePCBFile Exception:");
						Global.AddLog("   Error: " + exc.Message);
					}
				}

				//Reset 
				txtMessage.Text	= "";

				// This early return skips the clock, kernel and EEPROM-write steps.
				return eepromOk;
			}

			//Read mac.txt file
			try
			{
				// Each line is split on ';', ',' or '=', so "Serial=12345" yields key SERIAL and
				// value 12345. Lines that are empty, start with // or #, or have fewer than two
				// fields are skipped. A repeated key overwrites the earlier value. A NOPCBS line
				// sets Only2270, which is used in the PCB-info step.
				string	DelimStr	= ";,=";                                                                                                                                                                                                                                                        
				char[]	Delimiter	= DelimStr.ToCharArray();
				string	Line;
				string[]Words		= null;

				StreamReader	sr	= new StreamReader("\\temp\\mac.txt");
				while ((Line = sr.ReadLine()) != null)
				{
					Line = Line.Trim();
					Words		= Line.Split(Delimiter);

					//Check for comment
					if ((Line == "") || Words[0].StartsWith("//") || 
						Words[0].StartsWith("#") || (Words.GetUpperBound(0) < 1))
					{
						continue;
					}

					// Only the key is upper-cased. Inner spaces stay, so both spellings such as
					// "LAN MAC" and "LANMAC" are matched below.
					Words[0] = Words[0].Trim();
					Words[0] = Words[0].ToUpper();
					Words[1] = Words[1].Trim();

					if (Words[0] == "VERSION")
						FIL_Ver = Words[1];
					else if (Words[0] == "SERIAL")
						FIL_SerialNo = Words[1];
					else if ((Words[0] == "HW VERSION") || (Words[0] == "HARDWARE VERSION"))
					{
						// The version calculated from HW-Version.txt wins. The mac.txt value is
						// used only when that file is absent, which gives an empty result.
						FIL_HWVer = CalculateHWVersion();
						if (FIL_HWVer == "")
							FIL_HWVer = Words[1];
					}
					else if (Words[0] == "LAN MAC" || Words[0] == "LANMAC")
						FIL_LAN = Words[1];
					else if (Words[0] == "USB MAC" || Words[0] == "USBMAC")
						FIL_USB = Words[1];
					else if (Words[0] == "NOPCBS")
						Only2270 = true;
					else if (Words[0] == "DATETIME" || Words[0] == "DATE TIME")
						FIL_DT = Words[1];
					else if (Words[0] == "KERNEL VERSION")
						FIL_KVer = Words[1];
				}
				sr.Close();

				lblFile.Visible			= true;
				txtFile.Visible			= true;
				txtFile.Text			= "EEPROM version: " + FIL_Ver +
					"\r\nSerial number: " + FIL_SerialNo +
					"\r\nHardware version: " + FIL_HWVer +
					"\r\nLAN MAC: " + FIL_LAN +
					"\r\nUSB MAC: " + FIL_USB;
				this.Refresh();
			}
			catch (Exception exc)
			{
				//Log
				Global.AddLog("- " + "\\temp\\mac.txt Exception:");
				Global.AddLog("   Error: " + exc.Message);
				Global.AddLog("   File: " +"\\temp\\mac.txt");
				//Return
				return false;
			}

			//Check DateTime
			if (FIL_DT != "")
			{
				// registryValue starts at 1, so when the AutoDST value cannot be read (the
				// exception is swallowed) the one-hour compensation still applies.
				Global.SYSTEM_TIME sysMACTime		= new Global.SYSTEM_TIME();
				uint               registryValue	= 1;

				try
				{
					Global.SYSTEM_TIME sysMACTime1;
					Global.SYSTEM_TIME sysMACTime2;

					sysMACTime1				= new Global.SYSTEM_TIME();
					sysMACTime2				= new Global.SYSTEM_TIME();
					// The DATETIME text is parsed with the device's current culture. A parse
					// failure goes to the catch below and fails the step.
					sysMACTime1.Year		= (ushort) DateTime.Parse(FIL_DT).Year;
					sysMACTime1.Month		= (ushort) DateTime.Parse(FIL_DT).Month;
					sysMACTime1.Day			= (ushort) DateTime.Parse(FIL_DT).Day;
					sysMACTime1.Hour		= (ushort) DateTime.Parse(FIL_DT).Hour;
					sysMACTime1.Minute		= (ushort) DateTime.Parse(FIL_DT).Minute;
					sysMACTime1.Second		= (ushort) DateTime.Parse(FIL_DT).Second;
					Application.DoEvents();

					DateTime dtTemp = DateTime.Now;
					bool appTzSummerTime = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dtTemp);

					DateTime dtMAC = new DateTime(sysMACTime1.Year, sysMACTime1.Month, sysMACTime1.Day, sysMACTime1.Hour, sysMACTime1.Minute, sysMACTime1.Second);

					bool macTzSummerTime = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dtMAC);

					try
					{
						string keyNameDst = @"HKLM/Software/Microsoft/Clock";
						string valueNameDst = "AutoDST";
						Global.GetRegistryValue(keyNameDst + "/" + valueNameDst, ref registryValue);
					}
					catch(Exception registryExc)
					{
						registryExc.ToString();
					}

					Global.AddLog("- Date/Time set: " + FIL_DT);
					sysMACTime2 = sysMACTime1;

					// Applies when the clock is now outside daylight saving time, the requested
					// time falls inside it, and AutoDST is not 0. The hour is then set one lower:
					// a file time of 14:30 is written as 13:30.
					if (appTzSummerTime == false && macTzSummerTime == true && registryValue!=0)
					{
						sysMACTime2.Hour = (ushort) ((DateTime.Parse(FIL_DT).Hour)-1);
						Global.SetLocalTime(ref sysMACTime2);
						Global.AddLog("  (Compensating -1 hour)");
					}

					// After setting the time it waits 500 ms, then reads the RTC separately, so
					// both the system clock and the RTC are checked.
					Global.SetLocalTime(ref sysMACTime2);
					Thread.Sleep(500);
					Application.DoEvents();
					Global.GetDateTimeFromRTC(ref sysMACTime);
					dtMAC = DateTime.Now;
					
					// Time of day in seconds: 10:00:00 gives 36000. An RTC reading of 36002 passes
					// the ±2 second window below, while 36003 fails it.
					int inputTimeInSeconds = sysMACTime1.Hour * 3600 + sysMACTime1.Minute * 60 + sysMACTime1.Second;
					int rtcTimeInSeconds = (int)(sysMACTime.Hour * 3600 + sysMACTime.Minute * 60 + sysMACTime.Second);

					// Only the date of the system clock is checked against the requested value;
					// the time of day is checked against the RTC.
					if (sysMACTime1.Year != dtMAC.Year || sysMACTime1.Month != dtMAC.Month || sysMACTime1.Day != dtMAC.Day)
					{
						Global.AddLog("- Error setting Date/Time:");
						Global.AddLog("   Date/Time read: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
						DateTimeError = true;
					}

					if ((sysMACTime1.Year	!= sysMACTime.Year)  ||
						(sysMACTime1.Month	!= sysMACTime.Month) ||
						(sysMACTime1.Day	!= sysMACTime.Day    ) ||
						(rtcTimeInSeconds   > inputTimeInSeconds + 2 || rtcTimeInSeconds < inputTimeInSeconds - 2))
					{
						Global.AddLog("- Error setting RTC Date/Time:");
						Global.AddLog("   RTC: " + 
							sysMACTime.Year.ToString("0000") + "-" +
							sysMACTime.Month.ToString("00") + "-" +
							sysMACTime.Day.ToString("00") + " " +
							sysMACTime.Hour.ToString("00") + ":" +
							sysMACTime.Minute.ToString("00") + ":" +
							sysMACTime.Second.ToString("00"));
						// Errors only set DateTimeError and logging continues, so the EEPROM work
						// below still runs.
						DateTimeError = true;
					}
				}
				catch (Exception exc)
				{
					//Log
					Global.AddLog("- SetLocalTime Exception:");
					Global.AddLog("   Error: " + exc.Message);
					//Return
					return false;
				}
			}

			//Check kernel version
			if (FIL_KVer != "")
			{
				// The file's kernel text must contain the actual version as a substring, so an
				// expected "5.0.1234" accepts an actual "5.0". A mismatch fails before any EEPROM
				// write.
				EEP_KVer = Global.GetKernelVersion();
				if (FIL_KVer.IndexOf(EEP_KVer) < 0)
				{
					Global.AddLog("- Kernel version mismatch:");
					Global.AddLog("  Expected: " + FIL_KVer);
					Global.AddLog("  Actual: " + EEP_KVer);
					return false;
				}

				Global.AddLog("- Kernel version: OK");
			}

			//Try to store values in EEPROM
			try
			{
				bool UpdateEEPROM	= false;

				//Check if EEPROM already has values
				if (EEP_SerialNo == "")
				{
					// An EEPROM without a serial number is treated as unprogrammed and is written
					// without asking.
					UpdateEEPROM	= true;
				}
				else
				{
					// Only fields present in the file are compared, and a file LAN MAC of twelve
					// zeros never counts as a difference.
					if (((FIL_Ver != "")			&& (FIL_Ver != EEP_Ver)) ||
						((FIL_SerialNo != "")		&& (FIL_SerialNo != EEP_SerialNo)) ||
						((FIL_HWVer != "")			&& (FIL_HWVer != EEP_HWVer)) ||
						((FIL_LAN != "")			&& (FIL_LAN != "000000000000") && (FIL_LAN != EEP_LAN)) ||
						((FIL_USB != "")			&& (FIL_USB != EEP_USB)))
					{
						txtMessage.Text	= "Values already stored in EEPROM,\r\nis different from values in MAC file.\r\n\r\nWrite new values to EEPROM ?";
						btnNo.Visible	= true;
						btnYes.Visible	= true;
						// Polls every 200 ms, pumping messages so clicks and keys get handled,
						// until a choice is made or Global.TestAbort is set. An abort leaves None,
						// which takes the No path.
						do
						{
							this.BringToFront();
							Application.DoEvents();
							Thread.Sleep(200);
						} while((ButtonClicked == DialogResult.None) && !Global.TestAbort);
						if (ButtonClicked == DialogResult.Yes)
						{
							UpdateEEPROM = true;
						}
						else
						{
							//Log
							Global.AddLog("- MAC file and EEPROM contents differ");
							//Return
							return false;
						}
					}

					// If the file LAN MAC is all zeros and the stored one begins with 0080DA, the
					// stored address is kept. Later writes and checks then use it.
					if ((FIL_LAN == "000000000000") && (EEP_LAN.IndexOf("0080DA") == 0))
						FIL_LAN = EEP_LAN;
				}

				//Update EEPROM
				if (UpdateEEPROM)
				{
					//Set wait message
					txtMessage.Text	= "Updating EEPROM contents .";

					//Grey buttons
					btnYes.Enabled	= false;
					btnNo.Enabled	= false;

					//Show busy
					Busy			= new frmBusy();
					Busy.Show();
					Application.DoEvents();

					//Variables
					decimal decVal;

					if (FIL_Ver != "")
					{
						//Create EEPROM-version
						DataLength	= 4;
						data		= new byte[DataLength];
						// Encodes "M.N" as two bytes: the integer part, then the fraction scaled
						// by 10 until it is whole. For "1.25" this gives 1, then 2.5, then 25, so
						// the bytes are 1,25. Bytes 2–3 repeat them, as the read check at address
						// 0 expects.
						decVal		= Convert.ToDecimal(FIL_Ver);
						data[0]		= (byte) decimal.Truncate(decVal);
						decVal		= (decVal - data[0]) * 10;

						while (decVal != decimal.Truncate(decVal))
						{
							decVal *= 10;
						}

						data[1]		= (byte) decVal;

						data[2]		= data[0];
						data[3]		= data[1];

						//Store EEPROM-version
						Global.WriteEEPROM(0, DataLength, data, false);
					}

					if (FIL_SerialNo != "")
					{
						//Create serial number
						DataLength	= 4;
						data		= new byte[DataLength];
						// The serial is parsed as a base-10 UInt32. Non-numeric text throws, and
						// the outer catch returns false.
						Global.ConvertSerial2Bytes(ref data, Convert.ToUInt32(FIL_SerialNo, 10)); 

						//Store serial number
						Global.WriteEEPROM(4, DataLength, data, true); 
					}

					if (FIL_HWVer != "")
					{
						//Create hardware version
						DataLength	= 2;
						data		= new byte[DataLength];
						// Same encoding as the EEPROM version, but stored as 2 bytes at address 12
						// with no duplicate copy.
						decVal		= Convert.ToDecimal(FIL_HWVer);
						data[0]		= (byte) decimal.Truncate(decVal);
						decVal		= (decVal - data[0]) * 10;

						while (decVal != decimal.Truncate(decVal))
						{
							decVal *= 10;
						}
						data[1]		= (byte) decVal;

						//Store hardware version
						Global.WriteEEPROM(12, DataLength, data, false);
					}

					//Reset EEPROM reset flag
					DataLength = 1;
					data = new byte[DataLength];
					// Writes a single zero byte at address 10 on every update.
					data[0] = 0;
					Global.WriteEEPROM(10, DataLength, data, false); 

					//Create LAN MAC
					DataLength = 6;
					// Each hex MAC string becomes 6 bytes. LAN goes to 0x1000-16 = 4080 and USB to
					// 0x1000-8 = 4088. Both are written even when the file left them empty.
					data = new byte[DataLength];
					Global.ConvertHexString2Bytes(FIL_LAN, ref data);

					//Store LAN MAC
					Global.WriteEEPROM((0x1000-16), DataLength, data, true); 

					//Create USB MAC
					DataLength = 6;
					// Reuses the same 6-byte buffer for the USB MAC.
					Global.ConvertHexString2Bytes(FIL_USB, ref data);

					//Store USB MAC
					Global.WriteEEPROM((0x1000-8), DataLength, data, true);

					//Remove busy
					Busy.Dispose();
					this.BringToFront();
					this.Refresh();
				}

				//Update PCB info (incl HW-version)
				if (UpdateEEPROM || Only2270)
				{
					//Set wait message
					txtMessage.Text	= "Updating EEPROM contents ..";

					//Show busy
					frmBusy busy = new frmBusy();
					busy.Show();
					Application.DoEvents();

					// This block runs after an update or when mac.txt had a NOPCBS line. Each
					// board's PCB info is read in turn, and a dot is added to the message after
					// each read as progress.
					bool isProductionTest = false;
					try
					{
						//Get PCB info
						ISystemInfo SI		= SystemInfoFactory.CreateSystemInfo();
						IPcbInfo PCBInfo	= SI.PcbInfos[Pcb.Pda];
						txtMessage.Text		+= ".";
						this.Refresh();
						IPcbInfo FEPCBInfo	= SI.PcbInfos[Pcb.Frontend];
						txtMessage.Text		+= ".";
						this.Refresh();
						IPcbInfo DispPCBInfo= SI.PcbInfos[Pcb.Display];
						txtMessage.Text		+= ".";
						this.Refresh();
						IPcbInfo CMPCBInfo	= SI.PcbInfos[Pcb.CameraMic];
						if (Global.BoardType.ToUpper() == "TYPE2250" || Global.BoardType.ToUpper() == "TYPE2270")
						{
							txtMessage.Text		+= ".";
							this.Refresh();
							IPcbInfo FALCONPCBInfo	= SI.PcbInfos[Pcb.Tender];
							txtMessage.Text		+= ".";
							this.Refresh();
						}
						Global.PDAVersion		= PCBInfo.VersionNoPcb;
						Global.PDAPartNo		= PCBInfo.PartNo;
						Global.FrontEndVersion	= FEPCBInfo.VersionNoPcb;
						Global.DisplayVersion	= DispPCBInfo.VersionNoPcb;
						Global.CameraMicVersion	= CMPCBInfo.VersionNoPcb;
						// This is an exact match, unlike the PRODUCTION prefix test used for the
						// PCB file. The flag is passed only to the front-end, display and
						// camera/microphone writes.
						if (Global.TestMode.ToUpper() == "PRODUCTION")
							isProductionTest = true;

						//Variables
						DataLength				= 32;
						// Slots are 32 bytes apart: PDA at 0x1000-128 = 3968, front-end at 4000,
						// display at 4032 and camera/microphone at 4064. A board's raw block is
						// written only when bit value 2 of its Status is clear. With NOPCBS, this
						// 0xFF block blanks every slot except the PDA one.
						data					= new byte[DataLength];
						uint i;
						for (i=0; i<DataLength; i++)
						{
							data[i] = 0xff;
						}

						//Store PCB-info for PDA
						if (((int)PCBInfo.Status & 2) == 0) 
							Global.WriteEEPROM((0x1000-128), DataLength, PCBInfo.raw, false, false);

						//Store PCB-info for Front-End
						if (Only2270)
						{
							Global.WriteEEPROM((0x1000-96), DataLength, data, false);
						}
						else if (((int)FEPCBInfo.Status & 2) == 0)
						{
							Global.WriteEEPROM((0x1000-96), DataLength, FEPCBInfo.raw, false, isProductionTest);
						}

						//Store PCB-info for Display board
						if (Only2270)
						{
							Global.WriteEEPROM((0x1000-64), DataLength, data, false);
						}
						else if (((int)DispPCBInfo.Status & 2) == 0)
						{
							Global.WriteEEPROM((0x1000-64), DataLength, DispPCBInfo.raw, false, isProductionTest);
						}

						//Store PCB-info for Camera/Microphone board
						if (Global.BoardType.ToUpper() == "TYPE2250" || Global.BoardType.ToUpper() == "TYPE2270")
						{
							if (Only2270)
							{
								Global.WriteEEPROM((0x1000-32), DataLength, data, false);
							}
							else if (((int)CMPCBInfo.Status & 2) == 0)
							{
								Global.WriteEEPROM((0x1000-32), DataLength, CMPCBInfo.raw, false, isProductionTest);
							}
						}

						//Log
						Global.AddLog("- PCB-ID's in EEPROM updated");
						if (Only2270)
						{
							Global.AddLog("  (All but PDA's has been deleted)");
						}
					}
					catch (Exception exc)
					{
						//Log
						Global.AddLog("- Exception:");
						// Exceptions in the PCB-info step are only logged, so the run goes on to
						// verification.
						Global.AddLog("   Error: " + exc.Message);
					}
					finally
					{
						//Remove busy
						busy.Dispose();
						this.BringToFront();
					}
				}

				//Check EEPROM values after storage
				if (UpdateEEPROM)
				{
					//Set wait message
					txtMessage.Text = "Checking EEPROM contents ...";

					//Enable buttons
					btnYes.Enabled = true;
					btnNo.Enabled = true;

					//Show busy
					frmBusy busy = new frmBusy();
					busy.Show();
					Application.DoEvents();

					if (FIL_Ver != "")
					{
						// Reads back each field written from the file and stops at the first
						// mismatch. The busy form is disposed before each return.
						DataLength = 4;
						Calibrated = false;
						data = new byte[DataLength];
						Global.ReadEEPROM(0, ref DataLength, ref data, ref Calibrated);
						if ((data[0] != data[2]) || (data[1] != data[3]))
						{
							Global.AddLog("- Error storing EEPROM version");
							busy.Dispose();
							return false;
						}
					}

					if (FIL_SerialNo != "")
					{
						DataLength = 4;
						// For the serial number and both MACs, the ref flag must come back true,
						// in addition to the value matching.
						Calibrated = true;
						data = new byte[DataLength];
						Global.ReadEEPROM(4, ref DataLength, ref data, ref Calibrated);
						Global.ConvertBytes2Serial(data);
						if ((Convert.ToUInt32(FIL_SerialNo, 10) != Global.ConvertBytes2Serial(data)) ||
							(Calibrated != true))
						{
							Global.AddLog("- Error storing serial number");
							busy.Dispose();
							return false;
						}
					}

					if (FIL_HWVer != "")
					{
						DataLength = 2;
						Calibrated = false;
						data = new byte[DataLength];
						Global.ReadEEPROM(12, ref DataLength, ref data, ref Calibrated);
						// The stored bytes are rebuilt as text and compared with the file value:
						// bytes 1,2 give "1.2".
						if ((data[0].ToString() + "." + data[1].ToString() != FIL_HWVer))
						{
							Global.AddLog("- Error storing Hardware version");
							busy.Dispose();
							return false;
						}
					}

					if (FIL_LAN != "")
					{
						DataLength = 6;
						Calibrated = true;
						data = new byte[DataLength];
						Global.ReadEEPROM(0x1000-16, ref DataLength, ref data, ref Calibrated);
						// The hex text of the stored bytes must equal the file string exactly,
						// including letter case and the absence of separators.
						if ((Global.ConvertBytes2HexString(data, DataLength) != FIL_LAN) || 
							(Calibrated != true))
						{
							Global.AddLog("- Error storing LAN MAC");
							busy.Dispose();
							return false;
						}
					}

					if (FIL_USB != "")
					{
						DataLength = 6;
						Calibrated = true;
						data = new byte[DataLength];
						Global.ReadEEPROM(0x1000-8, ref DataLength, ref data, ref Calibrated);
						if ((Global.ConvertBytes2HexString(data, DataLength) != FIL_USB) || 
							(Calibrated != true))
						{
							Global.AddLog("- Error storing USB MAC");
							busy.Dispose();
							return false;
						}
					}

					busy.Dispose();
					this.BringToFront();
					this.Refresh();
				}

				//Write to log
				if (FIL_Ver != "")
					Global.AddLog("- EEPROM version " + FIL_Ver);
				if (FIL_SerialNo != "")
					Global.AddLog("- Serial number: " + FIL_SerialNo);
				if (FIL_HWVer != "")
					Global.AddLog("- Hardware version: " + FIL_HWVer);
				if (FIL_LAN != "")
					Global.AddLog("- LAN MAC: " + FIL_LAN);
				if (FIL_USB != "")
					Global.AddLog("- USB MAC: " + FIL_USB);

				if (UpdateEEPROM || Global.DebugMode ||
					((Global.TestMode.Length >= 10) && (Global.TestMode.Substring(0,10).ToUpper() == "PRODUCTION")) ||
					(Global.TestMode.ToUpper() == "SERVICEBK"))
				{
					//Make PCB-file
					{
						// Runs after an update, in debug mode, or in the PRODUCTION/SERVICEBK
						// modes. File values are used when the file gave a serial or hardware
						// version; otherwise the EEPROM values are used. Unlike the no-file path,
						// an exception here fails the step.
						frmBusy busy = new frmBusy();
						busy.Show();
						Application.DoEvents();
						if (FIL_SerialNo != "" || FIL_HWVer != "")
						{
							Global.MakePCBFile(FIL_SerialNo, FIL_HWVer, FIL_LAN, FIL_USB);
						}
						else
						{
							Global.MakePCBFile(EEP_SerialNo, EEP_HWVer, EEP_LAN, EEP_USB);
						}
						busy.Dispose();
						this.BringToFront();
						this.Refresh();
					}
				}
			}
			catch (Exception exc)
			{
				//Log
				Global.AddLog("- Exception:");
				Global.AddLog("   Error: " + exc.Message);
				//Return
				return false;
			}

			// Checked last so that a clock error still lets the EEPROM work finish but fails the
			// test.
			if (DateTimeError)
				return false;

			return true;
		}


		private string CalculateHWVersion()
		{
			// Returns "" when HW-Version.txt is absent. Otherwise it returns the lowest hardware
			// version among the boards found in the file, formatted with one decimal.
			if (!File.Exists("\\temp\\HW-Version.txt"))
				return "";

			//Wait message
			frmBusy busy = new frmBusy();
			busy.Show();
			Application.DoEvents();

			//HW-Versions
			decimal partNoFeLatest		= 1;
			decimal partNoPdaLatest		= 1;
			decimal partNoDispLatest	= 1;
			decimal partNoCamMicLatest	= 1;
			// Starts at 99 so the first board found lowers it; if no board is found, the result is
			// "99.0". Each board's starting value matters only once that board is found.
			decimal lowestVersion		= 99;

			//Check flags
			bool partNoFeFound			= false;
			bool partNoPdaFound			= false;
			bool partNoDispFound		= false;
			bool partNoCamMicFound		= false;

			//Get part number and version
			ISystemInfo SI				= SystemInfoFactory.CreateSystemInfo();
			// Each board's PCB and mount version numbers are later matched against the file rows.
			IPcbInfo PcbFe				= SI.PcbInfos[Pcb.Frontend];
			int partNoFeVersion			= PcbFe.VersionNoPcb;
			int partNoFeMount			= PcbFe.VersionNoMount;
			IPcbInfo PcbPDA				= SI.PcbInfos[Pcb.Pda];
			int partNoPdaVersion		= PcbPDA.VersionNoPcb;
			int partNoPdaMount			= PcbPDA.VersionNoMount;
			IPcbInfo PcbDisp			= SI.PcbInfos[Pcb.Display];
			int partNoDispVersion		= PcbDisp.VersionNoPcb;
			int partNoDispMount			= PcbDisp.VersionNoMount;
			IPcbInfo PcbCamMic			= SI.PcbInfos[Pcb.CameraMic];
			int partNoCamMicVersion		= PcbCamMic.VersionNoPcb;
			int partNoCamMicMount		= PcbCamMic.VersionNoMount;

			string Line					= "";
			string[] Words				= null;
			string DelimStr				= ";";
			char[] Delimiter			= DelimStr.ToCharArray();
			
			string MountDash = "";

			//Loop all records
			StreamReader sr = new StreamReader("\\temp\\HW-Version.txt");
			while ((Line = sr.ReadLine()) != null)
			{
				//Trim line
				Line = Line.Trim();

				//Check for comment
				if ((Line == "") || (Line.Substring(0,1) == "#"))
				{
					continue;
				}

				//Change all to upper case
				Line = Line.ToUpper();

				//Remove formatting from line
				Line = Line.Replace("-", "");
				// After upper-casing, this strips dashes, spaces, tabs and the words PCB and HW.
				// So "1234; PCB 2.3; HW 1.4" becomes "1234;2.3;1.4": part number, PCB.mount, and
				// version.
				Line = Line.Replace(" ", "");
				Line = Line.Replace("\t", "");
				Line = Line.Replace("PCB", "");
				Line = Line.Replace("HW", "");

				//Get words
				Words = Line.Split(Delimiter);

				//Check if data is row found
				if (Words.GetUpperBound(0) >= 2)
				{
					//Row (PCB) version
					int partNoVersion = Convert.ToInt16(Words[1].Substring(0, Words[1].IndexOf(".")));

					//Mount version
					MountDash = Words[1].Substring(Words[1].IndexOf(".")+1);
					// Text before the dot is the PCB version and text after it is the mount
					// version. A field without a dot makes Substring throw, which reaches
					// MakeSetup's mac.txt handler and fails the step.
					int partNoMount;
					try
					{
						partNoMount = Convert.ToInt16(MountDash);
					}
					catch(Exception exc)
					{
						exc.ToString();
						//0 is considered as all numbers so if the whole word is * then
						//assign a 0 otherwise some invalid number.
						if (MountDash == "*")
						{
							partNoMount = 0;
						}
						else
						{ 
							// Any other non-numeric mount text becomes -1.
							partNoMount = -1;
						}
					}

					//Check front-end
					if ((partNoFeFound == false) &&
						(Words[0] == PcbFe.PartNo) && (partNoVersion == partNoFeVersion) &&
						((partNoMount == partNoFeMount) || (partNoMount == 0)))
					{
						// Each board takes the first matching row, and later rows are ignored. A
						// mount of 0 or * accepts any mount version.
						partNoFeLatest = Convert.ToDecimal(Words[2]);
						partNoFeFound = true;
					}

					//Check PDA
					if ((partNoPdaFound == false) &&
						(Words[0] == PcbPDA.PartNo) && (partNoVersion == partNoPdaVersion) &&
						((partNoMount == partNoPdaMount) || (partNoMount == 0)))
					{
						partNoPdaLatest = Convert.ToDecimal(Words[2]);
						partNoPdaFound = true;
					}

					//Check display board
					if ((partNoDispFound == false) &&
						(Words[0] == PcbDisp.PartNo) && (partNoVersion == partNoDispVersion) &&
						((partNoMount == partNoDispMount) || (partNoMount == 0)))
					{
						partNoDispLatest = Convert.ToDecimal(Words[2]);
						partNoDispFound = true;
					}

					//Check Camera/Microphone board
					if (Global.BoardType.ToUpper() == "TYPE2250" || Global.BoardType.ToUpper() == "TYPE2270")
					{
						if ((partNoCamMicFound == false) &&
							(Words[0] == PcbCamMic.PartNo) && (partNoVersion == partNoCamMicVersion) &&
							((partNoMount == partNoCamMicMount) || (partNoMount == 0)))
						{
							partNoCamMicLatest = Convert.ToDecimal(Words[2]);
							partNoCamMicFound = true;
						}
					}
					else
					{
						// Boards other than TYPE2250/TYPE2270 have no camera/microphone row to
						// find, so it counts as found.
						partNoCamMicFound = true;
					}
				}
			}

			//Check lowest version
			if ((partNoFeFound == true) && (partNoFeLatest < lowestVersion))
				lowestVersion = partNoFeLatest;

			// Takes the lowest version among found boards: front-end 1.4, PDA 1.2 and display 1.3
			// give 1.2.
			if ((partNoPdaFound == true) && (partNoPdaLatest < lowestVersion))
				lowestVersion = partNoPdaLatest;

			if ((partNoDispFound == true) && (partNoDispLatest < lowestVersion))
				lowestVersion = partNoDispLatest;

			if (Global.BoardType.ToUpper() == "TYPE2250" || Global.BoardType.ToUpper() == "TYPE2270")
			{
				if ((partNoCamMicFound == true) && (partNoCamMicLatest < lowestVersion))
					lowestVersion = partNoCamMicLatest;
			}

			busy.Dispose();
			this.BringToFront();
			this.Refresh();

			//Check for errors
			if ((partNoFeFound == false) || (partNoPdaFound == false) || 
				(partNoDispFound == false) || (partNoCamMicFound == false))
			{
				// Missing rows are logged and a message box waits for OK. The lowest version found
				// is still returned and used.
				Global.AddLog("- Version(s) missing in HW-version file:");
				if (partNoFeFound == false)
					Global.AddLog("- " + PcbFe.PartNo + " HW-version missing: " + PcbFe.VersionNoPcb + "." + PcbFe.VersionNoMount);
				if (partNoPdaFound == false)
					Global.AddLog("- " + PcbPDA.PartNo + " HW-version missing: " + PcbPDA.VersionNoPcb + "." + PcbPDA.VersionNoMount);
				if (partNoDispFound == false)
					Global.AddLog("- " + PcbDisp.PartNo + " HW-version missing: " + PcbDisp.VersionNoPcb + "." + PcbDisp.VersionNoMount);
				if (partNoCamMicFound == false)
					Global.AddLog("- " + PcbCamMic.PartNo + " HW-version missing: " + PcbCamMic.VersionNoPcb + "." + PcbCamMic.VersionNoMount);

				MessageBox.Show("Hardware version for one or more PCB's is missing in hardware-version file."+
					"\r\nManually check PCB-versions against contents of version file." +
					"\r\nHW-version will be set to: " + lowestVersion.ToString("0.0"),
					"Calculating HW-version",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			}
			else
			{
				Global.AddLog("- HW-version calculated: " + lowestVersion.ToString("0.0"));
			}

			//Finish
			return lowestVersion.ToString("0.0");
		}
	}
}
