/*
 * A touch-screen test form that plots white pixels straight onto the screen wherever the user
 * touches, so they can check that touches register out to the display edge. Mouse down, move and
 * click all go through DrawPixel, which shares the screen DC and the last-position fields with the
 * load handler. When instructions are shown and Global.LoopAll is set, a 5 ms timer instead traces
 * the 240x320 border by itself and closes the form. Done, Return or the end of the trace set
 * Global.TestPassed and close; F5 or Clear repaints the form over the dots.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PDA_Test
{
	/// <summary>
	/// Summary description for frmTracking.
	/// </summary>
	public class frmTracking : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.Button btnDone;
		private System.Windows.Forms.Timer timerFocus;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Timer timerLoopAll;

		
		#region " Win32-API declarations "

		// ##############################################################################
		// # Imports coredll.dll
		// ##############################################################################
		[DllImport("coredll.dll")]
		internal static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll.dll")]
		internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("coredll.dll")]
		internal static extern int GetPixel(IntPtr hdc, int nXPos, int nYPos);

		[DllImport("coredll.dll")]
		internal static extern int SetPixel(IntPtr hdc, int nXPos, int nYPos, int Clr);
	
		#endregion

		/// <summary>
		/// Static position state is shared by every instance; Load seeds both pairs with the cursor
		/// position so the first drawn line has a valid start point.
		/// </summary>
		private static int Xpos;
		private static int Ypos;
		private static int LastXpos;
		private static int LastYpos;

		private static IntPtr hDC;
		/// <summary>
		/// Re-entrancy guard, because Application.DoEvents inside DrawPixel can dispatch another
		/// mouse event that calls DrawPixel again.
		/// </summary>
		private static bool Drawing = false;
		/// <summary>
		/// Static and only ever cleared, so the first DrawPixel call in the process is skipped, not
		/// the first call per form.
		/// </summary>
		private static bool BlockDrawing = true;
		private bool ShowInstructions;
		/// <summary>
		/// Border-trace cursor: LoopSide 0 to 3 are top, right, bottom and left edges; 4 ends the
		/// trace.
		/// </summary>
		private int LoopXpos;
		private int LoopYpos;
		private int LoopSide;

		public frmTracking(bool Instructions)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ShowInstructions = Instructions;
		}

		#region Disposing
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion


		/// <summary>
		/// Maximizing on the first Paint rather than in Load makes the form fill the screen once it
		/// is actually visible.
		/// </summary>
		private bool firstPaint = true;
		private void frmTracking_Paint(object sender, PaintEventArgs e)
		{
			if (firstPaint)
			{
				// do things here only the first time the window is visible...
				this.WindowState = FormWindowState.Maximized;
				firstPaint = false;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnDone = new System.Windows.Forms.Button();
			this.lblInfo = new System.Windows.Forms.Label();
			this.btnClear = new System.Windows.Forms.Button();
			this.timerFocus = new System.Windows.Forms.Timer();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.timerLoopAll = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// btnDone
			// 
			
			this.btnDone.Font = new System.Drawing.Font(
									"Microsoft Sans Serif",9f,System.Drawing.FontStyle.Bold);
			
			this.btnDone.Location = new System.Drawing.Point(168, 272);
			this.btnDone.Name = "btnDone";
			this.btnDone.Size = new System.Drawing.Size(64, 24);
			this.btnDone.TabIndex = 3;
			this.btnDone.Text = "Done";
			
			this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
			
			// 
			// lblInfo
			// 
			this.lblInfo.Font = new System.Drawing.Font(
									"Microsoft Sans Serif",10f,System.Drawing.FontStyle.Regular);
			this.lblInfo.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblInfo.Location = new System.Drawing.Point(64, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(112, 24);
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnClear
			// 
			
			this.btnClear.Font = new System.Drawing.Font(
									"Microsoft Sans Serif",9f,System.Drawing.FontStyle.Bold);
			
			this.btnClear.Location = new System.Drawing.Point(96, 272);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(64, 24);
			this.btnClear.TabIndex = 1;
			this.btnClear.Text = "Clear";
			
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			
			// 
			// timerFocus
			// 
			this.timerFocus.Enabled = true;
			this.timerFocus.Interval = 1000;
			
			this.timerFocus.Tick += new System.EventHandler(this.timerFocus_Tick);
			
			// 
			// lblInstructions
			// 
			this.lblInstructions.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblInstructions.Location = new System.Drawing.Point(8, 56);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(224, 48);
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// timerLoopAll
			// 
			this.timerLoopAll.Interval = 5;
			
			this.timerLoopAll.Tick += new System.EventHandler(this.timerLoopAll_Tick);
			
			// 
			// frmTracking
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.DimGray;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.btnDone);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "frmTracking";
			this.Text = "Touch Tracking";
			
			this.Load += new System.EventHandler(this.frmTracking_Load);
			
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmTracking_Paint);
			
			this.Click += new System.EventHandler(this.frmTracking_Click);
			
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_Event);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMove_Event);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.ResumeLayout(false);

		}
		#endregion


		private void frmTracking_Load(object sender, System.EventArgs e)
		{
			// Device context of the whole screen, not of this form, so pixels are written in
			// screen coordinates and land on top of the buttons and labels too. Released in
			// btnDone_Click and when the automatic border trace finishes.
			hDC = GetDC(IntPtr.Zero);
			
			base.Show();
			base.BringToFront();
			base.Refresh();

			Xpos = Control.MousePosition.X;
			Ypos = Control.MousePosition.Y;
			LastXpos = Xpos;
			LastYpos = Ypos;

			lblInfo.Text = "X= " + Xpos.ToString() + ", Y= " + Ypos.ToString();
			lblInfo.Refresh();

			// Show the instructions...
			if (ShowInstructions)
			{
				lblInstructions.Text = "Touch the screen around the edge,\nand check that a dotted line is drawn\nright at the display-edge.";
				lblInstructions.Visible = true;
				
				// The automatic trace can start only when instructions are shown.
				if (Global.LoopAll)
				{
					LoopXpos = 0;
					LoopYpos = 0;
					LoopSide = 0;
					timerLoopAll.Enabled = true;
				}
			}
			else   
				lblInstructions.Visible = false;
			
			lblInstructions.Refresh();
		}

		private void btnDone_Click(object sender, System.EventArgs e)
		{
			// Done and the Return key release the screen DC here; finishing through the automatic
			// border trace releases it in timerLoopAll_Tick.
			ReleaseDC(IntPtr.Zero, hDC);
			
			timerFocus.Enabled = false;
			Global.TestPassed = true;
			
			this.Visible = false;
			this.Close();
		}

		private void MouseDown_Event(object sender, MouseEventArgs e)
		{
			DrawPixel(false);
		}

		private void MouseMove_Event(object sender, MouseEventArgs e)
		{
			DrawPixel(true);
		}

		private void frmTracking_Click(object sender, EventArgs e)
		{
			DrawPixel(false);
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			// Refresh repaints the form, covering the pixels drawn over it; the child refreshes
			// cover pixels drawn over the controls.
			this.BackColor = Color.DimGray;
			btnClear.Refresh();
			btnDone.Refresh();
			lblInfo.Refresh();
			lblInstructions.Refresh();
			this.Focus();
			this.Refresh();
		}

		private void KeyDown_Click(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.F5) 
				btnClear_Click(this, e);
			
			if (e.KeyData == Keys.Return) 
				btnDone_Click(this, e);
		}

		private void timerFocus_Tick(object sender, System.EventArgs e)
		{
			// Refocusing every second keeps KeyPreview key handling (F5, Return) working if focus
			// moves away.
			this.Focus();
		}

		private void DrawPixel(bool DrawLine)
		{
			//Skip mouse-up/down events from touch-down/up...
			if (BlockDrawing)
			{
				BlockDrawing = false;
				return;
			}

			if (Drawing) return;
			Drawing = true;

			try
			{
				// Get touch-panel coordinates...
				Xpos = Control.MousePosition.X;
				Ypos = Control.MousePosition.Y;

				// Info...
				lblInfo.Text = "X= " + Xpos.ToString() + ", Y= " + Ypos.ToString();

				// NOTE: An invalid mouse-coordinate is returned, if the mouse/touch-position
				// is too close to the edge. Therefore:
				if (Xpos >= this.Width) Xpos = this.Width-1;
				// Clamping example: with Width 240, an X of 240 becomes 239.
				if (Xpos <  0)          Xpos = 0;
				if (Ypos >= this.Height) Ypos = this.Height-1;
				if (Ypos <  0)          Ypos = 0;
			
				//Draw...
				if (DrawLine)
				{
					// Midpoint between the last and current point fills gaps on fast moves; from
					// (100,50) to (110,56), i=5 and j=3, plotting (105,53). Integer division
					// truncates toward zero, so from 100 to 91, i=-4 and the dot lands at 95.
					int i = (Xpos - LastXpos) / 2;
					int j = (Ypos - LastYpos) / 2;
					SetPixel(hDC, Xpos - i, Ypos - j, 0xFFFFFF);
				}
			
				SetPixel(hDC, Xpos, Ypos, 0xFFFFFF);

				LastXpos = Xpos;
				LastYpos = Ypos;

				// Pumping messages here is what can re-enter DrawPixel, hence the Drawing flag.
				Application.DoEvents();
			}
			catch(Exception Ex)
			{
				PDA_Test.Global.AddLog("- Exception:");
				PDA_Test.Global.AddLog("   Error: " + Ex.Message);
			
				MessageBox.Show("Exception occurred during touchpad tracking." +
					"\r\nError: " + Ex.Message,
					"Error in frmTracking", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Warning, 
					MessageBoxDefaultButton.Button1);
			}
			finally
			{
				// Reset even after an exception so later touches still draw.
				Drawing = false;
			}
		}

		private void timerLoopAll_Tick(object sender, System.EventArgs e)
		{
			// Each tick moves 3 pixels clockwise from (0,0); overshoot is clamped to the edge,
			// e.g. X steps 237 to 240 and is set to 239, so each corner pixel is plotted before
			// the next side starts.
			switch(LoopSide)
			{
				case 0:
					LoopXpos += 3;
					if (LoopXpos >= 240)
					{
						LoopSide++;
						LoopXpos = 239;
					}
					break;
				
				case 1:
					LoopYpos += 3;
					if (LoopYpos >= 320)
					{
						LoopSide++;
						LoopYpos = 319;
					}
					break;
				
				case 2:
					LoopXpos -= 3;
					if (LoopXpos < 0)
					{
						LoopSide++;
						LoopXpos = 0;
					}
					break;
				
				case 3:
					LoopYpos -= 3;
					if (LoopYpos < 0)
					{
						LoopSide++;
						LoopYpos = 0;
					}
					break;
				
				// The form closes here, but the code after the switch still plots (0,0) and then
				// releases the DC.
				case 4:
					timerLoopAll.Enabled = false;
					Global.TestPassed = true;

					this.Visible = false;
					this.Close();
					break;
			}

			SetPixel(hDC, LoopXpos, LoopYpos, 0xFFFFFF);
			if (LoopSide == 4)
				ReleaseDC(IntPtr.Zero, hDC);
			Application.DoEvents();		
		}
	}
}
