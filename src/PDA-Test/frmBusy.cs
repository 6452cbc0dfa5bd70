using System.Drawing;
using System.Windows.Forms;

namespace PDA_Test
{
	public class frmBusy : System.Windows.Forms.Form
	{
		public frmBusy()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Centres on a 240 × 320 screen, then lifts the form by one height. A 40-pixel-high
			// form gets Top = (320 − 40)/2 − 40 = 100.
			this.Left = (240-this.Width)/2;
			this.Top = (320-this.Height)/2-this.Height;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// frmBusy
			// 
			this.ClientSize = new System.Drawing.Size(90, 0);
			this.ControlBox = false;
			this.Text = " Working ...";

			this.BringToFront();
		}
		#endregion
	}
}
