/*
 * Tests a device's twelve hardware keys on a 240x320 form with one read-only TextBox per key. In
 * interactive mode a key's box is hidden while the key is held and shown again on release, and
 * Done just closes the form. Otherwise each recognized press hides its box for good and records
 * the key in KeysActivated. Each release clears that key's Activated flag and calls CheckButtons,
 * which sets Global.TestPassed and closes the form once every box is hidden or Done is pressed.
 * When Global.LoopAll is set, Load simulates all twelve presses itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDA_Test
{
	public class frmKeys : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set once by the constructor; decides whether releases reshow the boxes and whether a
		/// pass or fail result is recorded.
		/// </summary>
		private bool InteractiveMode;

		/// <summary>
		/// One slot per distinct key seen; Activated is true between a recorded key-down and its
		/// key-up.
		/// </summary>
		private struct KeyStruct
		{
			public Keys Key;
			public bool Activated;
		}

		/// <summary>
		/// Filled in order from index 0; the first slot whose Key is Keys.None marks the end of the
		/// used part, and every scan stops there.
		/// </summary>
		private KeyStruct[] KeysActivated;
		private Label lblInfo;
		private Label lblInstructions;
		private TextBox txtUp;
		private TextBox txtDown;
		private TextBox txtLeft;
		private TextBox txtRight;
		private TextBox txtEnter;
		private TextBox txtBack;
		private TextBox txtF9;
		private TextBox txtF10;
		private TextBox txtF6;
		private TextBox txtF5;
		private TextBox txtF7;
		private TextBox txtF8;
		private Button btnDone;

		public frmKeys(bool Interactive) :base() 
		{
			InitializeComponent();
			InteractiveMode = Interactive;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

		bool firstPaint = true;
		/// <summary>
		/// Maximizes only on the first paint; the flag stops the window state being set again on
		/// every repaint.
		/// </summary>
		private void frmKeyboard_Paint(object sender, System.Windows.Forms.PaintEventArgs e) 
		{
			if (firstPaint)
			{
				this.WindowState = FormWindowState.Maximized;
				firstPaint = false;
			}
		}

		private void InitializeComponent() 
		{
			this.btnDone = new Button();
			this.lblInfo = new Label();
			this.lblInstructions = new Label();
			this.txtUp = new TextBox();
			this.txtDown = new TextBox();
			this.txtLeft = new TextBox();
			this.txtRight = new TextBox();
			this.txtEnter = new TextBox();
			this.txtBack = new TextBox();
			this.txtF9 = new TextBox();
			this.txtF10 = new TextBox();
			this.txtF6 = new TextBox();
			this.txtF5 = new TextBox();
			this.txtF7 = new TextBox();
			this.txtF8 = new TextBox();

			this.SuspendLayout();
            // 
            // btnDone
            // 
			this.btnDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnDone.Location = new System.Drawing.Point(168, 272);
			this.btnDone.Name = "btnDone";
			this.btnDone.Size = new System.Drawing.Size(64, 24);
			this.btnDone.TabIndex = 14;
			this.btnDone.Text = "Done";
			this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
			this.btnDone.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
			this.btnDone.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
            // 
            // lblInfo
            // 
			this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular);
			this.lblInfo.Location = new System.Drawing.Point(8, 276);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(152, 24);
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblInstructions
            // 
			this.lblInstructions.Location = new System.Drawing.Point(8, 16);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(224, 32);
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtUp
            // 
			this.txtUp.Location = new System.Drawing.Point(88, 72);
			this.txtUp.Multiline = true;
			this.txtUp.Name = "txtUp";
			this.txtUp.ReadOnly = true;
			this.txtUp.Size = new System.Drawing.Size(56, 24);
			this.txtUp.TabIndex = 11;
			this.txtUp.Text = "Up";
			this.txtUp.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtUp.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtUp.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtDown
            // 
			this.txtDown.Location = new System.Drawing.Point(88, 136);
			this.txtDown.Multiline = true;
			this.txtDown.Name = "txtDown";
			this.txtDown.ReadOnly = true;
			this.txtDown.Size = new System.Drawing.Size(56, 24);
			this.txtDown.TabIndex = 10;
			this.txtDown.Text = "Down";
			this.txtDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtDown.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtDown.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtLeft
            // 
			this.txtLeft.Location = new System.Drawing.Point(56, 104);
			this.txtLeft.Multiline = true;
			this.txtLeft.Name = "txtLeft";
			this.txtLeft.ReadOnly = true;
			this.txtLeft.Size = new System.Drawing.Size(56, 24);
			this.txtLeft.TabIndex = 9;
			this.txtLeft.Text = "Left";
			this.txtLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtLeft.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtLeft.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtRight
            // 
			this.txtRight.Location = new System.Drawing.Point(120, 104);
			this.txtRight.Multiline = true;
			this.txtRight.Name = "txtRight";
			this.txtRight.ReadOnly = true;
			this.txtRight.Size = new System.Drawing.Size(56, 24);
			this.txtRight.TabIndex = 8;
			this.txtRight.Text = "Right";
			this.txtRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtRight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtRight.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtEnter
            // 
			this.txtEnter.Location = new System.Drawing.Point(160, 144);
			this.txtEnter.Multiline = true;
			this.txtEnter.Name = "txtEnter";
			this.txtEnter.ReadOnly = true;
			this.txtEnter.Size = new System.Drawing.Size(56, 24);
			this.txtEnter.TabIndex = 7;
			this.txtEnter.Text = "Return";
			this.txtEnter.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtEnter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtEnter.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtBack
            // 
			this.txtBack.Location = new System.Drawing.Point(16, 144);
			this.txtBack.Multiline = true;
			this.txtBack.Name = "txtBack";
			this.txtBack.ReadOnly = true;
			this.txtBack.Size = new System.Drawing.Size(56, 24);
			this.txtBack.TabIndex = 6;
			this.txtBack.Text = "Back";
			this.txtBack.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtBack.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtBack.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF9
            // 
			this.txtF9.Location = new System.Drawing.Point(16, 64);
			this.txtF9.Multiline = true;
			this.txtF9.Name = "txtF9";
			this.txtF9.ReadOnly = true;
			this.txtF9.Size = new System.Drawing.Size(56, 24);
			this.txtF9.TabIndex = 5;
			this.txtF9.Text = "F9";
			this.txtF9.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF9.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF9.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF10
            // 
			this.txtF10.Location = new System.Drawing.Point(160, 64);
			this.txtF10.Multiline = true;
			this.txtF10.Name = "txtF10";
			this.txtF10.ReadOnly = true;
			this.txtF10.Size = new System.Drawing.Size(56, 24);
			this.txtF10.TabIndex = 4;
			this.txtF10.Text = "F10";
			this.txtF10.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF10.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF10.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF6
            // 
			this.txtF6.Location = new System.Drawing.Point(88, 176);
			this.txtF6.Multiline = true;
			this.txtF6.Name = "txtF6";
			this.txtF6.ReadOnly = true;
			this.txtF6.Size = new System.Drawing.Size(56, 24);
			this.txtF6.TabIndex = 3;
			this.txtF6.Text = "F6";
			this.txtF6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF6.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF6.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF5
            // 
			this.txtF5.Location = new System.Drawing.Point(16, 184);
			this.txtF5.Multiline = true;
			this.txtF5.Name = "txtF5";
			this.txtF5.ReadOnly = true;
			this.txtF5.Size = new System.Drawing.Size(56, 24);
			this.txtF5.TabIndex = 2;
			this.txtF5.Text = "F5";
			this.txtF5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF5.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF7
            // 
			this.txtF7.Location = new System.Drawing.Point(160, 184);
			this.txtF7.Multiline = true;
			this.txtF7.Name = "txtF7";
			this.txtF7.ReadOnly = true;
			this.txtF7.Size = new System.Drawing.Size(56, 24);
			this.txtF7.TabIndex = 1;
			this.txtF7.Text = "F7";
			this.txtF7.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF7.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF7.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // txtF8
            // 
			this.txtF8.Location = new System.Drawing.Point(88, 240);
			this.txtF8.Multiline = true;
			this.txtF8.Name = "txtF8";
			this.txtF8.ReadOnly = true;
			this.txtF8.Size = new System.Drawing.Size(56, 24);
			this.txtF8.TabIndex = 0;
			this.txtF8.Text = "F8";
			this.txtF8.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtF8.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.txtF8.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);
            // 
            // frmKeyboard
            // 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 320);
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
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "frmKeys";
			this.Text = "frmKeys";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmKeyboard_Paint);
			this.Load += new System.EventHandler(this.frmKeyboard_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmKeyboard_KeyUp);

			this.ResumeLayout(false);
		}

		private void frmKeyboard_Load(object sender, EventArgs e) 
		{

			if (InteractiveMode)
			{
				lblInstructions.Text = "Keys are erased on the display\nwhile they are pressed";
			}
			else
			{
				lblInstructions.Text = "Press all hardware keys once\n(keys shown have not been pressed)";
			}
			this.Show();
			this.Activate();
			this.BringToFront();

			// A new struct array already has every Key at Keys.None (0) and Activated false, which
			// the scans treat as empty slots.
			KeysActivated = new KeyStruct[12];
			for (int i = 0;i < KeysActivated.GetUpperBound(0);i++)
			{
				KeysActivated[i].Key = Keys.None;
			}

			// Automatic run: every key is pressed and released once
			if ((Global.LoopAll == true) && (InteractiveMode == false))
			{
				// Each PressKey ends in KeyUp and so in CheckButtons; after the twelfth key, F8,
				// every box is hidden and no slot is still active, so the form records a pass and
				// closes.
				KeyEventArgs KEA = new KeyEventArgs(Keys.F9);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Up);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.F10);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Left);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Right);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Back);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Down);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.Return);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.F5);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.F6);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.F7);
				PressKey(KEA);
				KEA = new KeyEventArgs(Keys.F8);
				PressKey(KEA);
			}
				
				
		}
		/// <summary>
		/// In interactive mode no result is written. Otherwise CheckButtons(true) forces a verdict,
		/// logs a missing key and closes even if some boxes are still visible.
		/// </summary>
		private void btnDone_Click(object sender, EventArgs e)
		{
			if (InteractiveMode)
			{
				this.Visible = false;
				this.Close();
			}
			else
			{
				CheckButtons(true);
			}
		}

		/// <summary>
		/// Calls the handlers directly rather than through the message queue, then blocks the UI
		/// thread for 100 ms between simulated keys.
		/// </summary>
		private void PressKey(KeyEventArgs KEA)
		{
			frmKeyboard_KeyDown(this, KEA);
			frmKeyboard_KeyUp(this, KEA);
			System.Threading.Thread.Sleep(100);
		}

		#region private void frmKeyboard_KeyDown(object sender, KeyEventArgs e) **************************************
		private void frmKeyboard_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;	// stop focus from changing controls
			bool KeyPressFound = false;
			if (e.KeyData != Keys.F21)	// Power button
			{
				lblInfo.Text = "Key pressed: " + e.KeyData.ToString();
				switch (e.KeyData)
				{
					case Keys.Left:
						txtLeft.Visible = false;
						break;
					case Keys.Right:
						txtRight.Visible = false;
						break;
					case Keys.Up:
						txtUp.Visible = false;
						break;
					case Keys.Down:
						txtDown.Visible = false;
						break;
					case Keys.Return:
						txtEnter.Visible = false;
						break;
					case Keys.Back:
						txtBack.Visible = false;
						break;
					case Keys.F5:
						txtF5.Visible = false;
						break;
					case Keys.F6:
						txtF6.Visible = false;
						break;
					case Keys.F7:
						txtF7.Visible = false;
						break;
					case Keys.F8:
						txtF8.Visible = false;
						break;
					case Keys.F9:
						txtF9.Visible = false;
						break;
					case Keys.F10:
						txtF10.Visible = false;
						break;
					default:
						// Set only for keys outside the twelve, so such keys still show in lblInfo
						// but are never recorded.
						KeyPressFound = true;
						break;
				}
				// If not in interactive mode bring the form 
				// to the top and record the key in the key-element array
				// unless it is listed there already.
				if ((KeyPressFound == false) && (InteractiveMode == false))
				{
						this.BringToFront();
						// Processes pending messages so the form can repaint with the box hidden
						// before the array is updated.
						Application.DoEvents();
						// Stops at the first empty slot and records the key there, or stops at the
						// key's existing slot without setting it again. For example, a second
						// press of Up leaves its Activated false after the first release.
						for (int i = 0;i <= KeysActivated.GetUpperBound(0);i++)
						{
							if (KeysActivated[i].Key == Keys.None)
							{
								KeysActivated[i].Key = e.KeyData;
								KeysActivated[i].Activated = true;
								break;
							}
							else
							{
								if (KeysActivated[i].Key == e.KeyData)
								{
									break;
								}
							}
						}
				}
			}
		}
		#endregion private void frmKeyboard_KeyDown(object sender, KeyEventArgs e) **************************************


		#region private void frmKeyboard_KeyUp(object sender, KeyEventArgs e) ***************************************
		private void frmKeyboard_KeyUp(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			if (InteractiveMode == true)
			{
				switch (e.KeyData)
				{
					case Keys.Left:
						txtLeft.Visible = true;
						break;
					case Keys.Right:
						txtRight.Visible = true;
						break;
					case Keys.Up:
						txtUp.Visible = true;
						break;
					case Keys.Down:
						txtDown.Visible = true;
						break;
					case Keys.Return:
						txtEnter.Visible = true;
						break;
					case Keys.Back:
						txtBack.Visible = true;
						break;
					case Keys.F5:
						txtF5.Visible = true;
						break;
					case Keys.F6:
						txtF6.Visible = true;
						break;
					case Keys.F7:
						txtF7.Visible = true;
						break;
					case Keys.F8:
						txtF8.Visible = true;
						break;
					case Keys.F9:
						txtF9.Visible = true;
						break;
					case Keys.F10:
						txtF10.Visible = true;
						break;
				}
				lblInfo.Text = "Key released: " + e.KeyData.ToString();
			}
			else
			{
				// A release of a key with no slot changes nothing, but CheckButtons still runs.
				for (int i = 0;i <= KeysActivated.GetUpperBound(0);i++)
				{
					if (KeysActivated[i].Key == Keys.None)
					{
						break;
					}
					else
					{
						if (KeysActivated[i].Key == e.KeyData)
						{
							KeysActivated[i].Activated = false;
							break;
						}
					}
				}
				CheckButtons(false);
			}
		}
		#endregion private void frmKeyboard_KeyUp(object sender, KeyEventArgs e) ***************************************


		#region private void CheckButtons(bool DoExit) ***********************************************************
		/// <summary>
		/// When DoExit is false and a box is still visible, it returns without doing anything. Only
		/// the first visible TextBox in Controls order is logged, because the loop breaks there.
		/// Once it runs to the end, any slot still Activated is logged and turns the result into a
		/// fail before the form closes.
		/// </summary>
		private void CheckButtons(bool DoExit)
		{
			bool TestsPassed = true;
			foreach (Control aControl in this.Controls)
			{
				// Only TextBox controls count toward the result; the labels and the Done button
				// are ignored.
				if (aControl is TextBox)
				{
					if (aControl.Visible == true)
					{
						TestsPassed = false;
						if (DoExit == true)
						{
							Global.AddLog("- Missing key-press on: " + aControl.Text);
						}
						break;
					}
				}
			}
			// If Exit is set or keys have been tested, set the key results
			if (DoExit == true || TestsPassed == true)
			{
				for (int i = 0;i <= KeysActivated.GetUpperBound(0);i++)
				{
					if (KeysActivated[i].Key == Keys.None)
					{
						break;
					}
					else
					{
						if (KeysActivated[i].Activated == true)
						{
							TestsPassed = false;
							Global.AddLog("- Key not released: " + KeysActivated[i].Key);
						}
					}
				}
				Global.TestPassed = TestsPassed;
				this.Visible = false;
				this.Close();
			}
		}
		#endregion private void CheckButtons(bool DoExit) ***********************************************************
	}
}
