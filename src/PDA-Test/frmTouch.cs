using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDA_Test
{
	/// <summary>
	/// Touchpad test: a cross is shown at the centre and near each corner of the screen in turn,
	/// and each must be tapped. The test passes when all crosses are hit; Failed (or Backspace)
	/// fails it.
	/// </summary>
	public class frmTouch : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Button btnFailed;
		private System.Windows.Forms.Timer timerLoopAll;

		// A tap within this many pixels of the cross centre is a hit.
		const int Tolerance = 8;
		const int CrossSize = 10;

		private Point[] Targets = new Point[] {
			new Point(120, 160),
			new Point(24, 24),
			new Point(216, 24),
			new Point(216, 296),
			new Point(24, 296)};
		private int Target = 0;
		private int Misses = 0;

		public frmTouch()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblInstructions = new System.Windows.Forms.Label();
			this.btnFailed = new System.Windows.Forms.Button();
			this.timerLoopAll = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// lblInstructions
			// 
			this.lblInstructions.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblInstructions.Location = new System.Drawing.Point(40, 200);
			this.lblInstructions.Name = "lblInstructions";
			this.lblInstructions.Size = new System.Drawing.Size(160, 32);
			this.lblInstructions.Text = "Tap the centre of each cross";
			this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnFailed
			// 
			this.btnFailed.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.btnFailed.Location = new System.Drawing.Point(88, 240);
			this.btnFailed.Name = "btnFailed";
			this.btnFailed.Size = new System.Drawing.Size(64, 24);
			this.btnFailed.TabIndex = 1;
			this.btnFailed.Text = "Failed";
			this.btnFailed.Click += new System.EventHandler(this.btnFailed_Click);
			// 
			// timerLoopAll
			// 
			this.timerLoopAll.Interval = 200;
			this.timerLoopAll.Tick += new System.EventHandler(this.timerLoopAll_Tick);
			// 
			// frmTouch
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.DimGray;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.btnFailed);
			this.Controls.Add(this.lblInstructions);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "frmTouch";
			this.Text = "Touchpad";
			this.Load += new System.EventHandler(this.frmTouch_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmTouch_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_Event);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown_Click);
			this.ResumeLayout(false);
		}
		#endregion

		private void frmTouch_Load(object sender, System.EventArgs e)
		{
			Global.TestPassed = false;
			Show();
			BringToFront();
			// Without an operator the crosses are tapped by the timer.
			if (Global.LoopAll)
			{
				timerLoopAll.Enabled = true;
			}
		}

		// Draw the current cross
		private void frmTouch_Paint(object sender, PaintEventArgs e)
		{
			if (Target >= Targets.Length) return;
			Point p = Targets[Target];
			Pen pen = new Pen(Color.White);
			e.Graphics.DrawLine(pen, p.X - CrossSize, p.Y, p.X + CrossSize, p.Y);
			e.Graphics.DrawLine(pen, p.X, p.Y - CrossSize, p.X, p.Y + CrossSize);
			pen.Dispose();
		}

		private void MouseDown_Event(object sender, MouseEventArgs e)
		{
			Tap(e.X, e.Y);
		}

		// A tap: a hit moves on to the next cross, the last hit passes the test
		private void Tap(int X, int Y)
		{
			if (Target >= Targets.Length) return;
			Point p = Targets[Target];
			if (Math.Abs(X - p.X) <= Tolerance && Math.Abs(Y - p.Y) <= Tolerance)
			{
				Target++;
				Refresh();
				if (Target == Targets.Length)
				{
					timerLoopAll.Enabled = false;
					Global.AddLog("- All " + Targets.Length + " targets hit, " + Misses + " missed taps");
					Global.TestPassed = true;
					this.Visible = false;
					Close();
				}
			}
			else
			{
				Misses++;
				Global.AddLog("- Tap at " + X + "," + Y + " missed target at " + p.X + "," + p.Y);
			}
		}

		private void btnFailed_Click(object sender, System.EventArgs e)
		{
			timerLoopAll.Enabled = false;
			Global.AddLog("- Touchpad test failed");
			Global.TestPassed = false;
			this.Visible = false;
			Close();
		}

		private void KeyDown_Click(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Back)
				btnFailed_Click(this, e);
		}

		private void timerLoopAll_Tick(object sender, System.EventArgs e)
		{
			if (Target < Targets.Length)
			{
				Tap(Targets[Target].X, Targets[Target].Y);
			}
		}
	}
}
