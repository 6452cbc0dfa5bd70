using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;


namespace PDA_Test
{
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtInput;
		private System.Windows.Forms.Label lblInstruction;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

		private InputBox()
		{
			InitializeComponent();
			//Constructor is private, to preclude default instantiation.
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){base.Dispose( disposing );}

		private void InitializeComponent() 
		{
			// lblInstruction control values:
			this.lblInstruction     = new System.Windows.Forms.Label();
			this.lblInstruction.Font     = new System.Drawing.Font("Microsoft Sans Serif",9F, FontStyle.Regular);
			this.lblInstruction.Location = new System.Drawing.Point(8, 8);
			this.lblInstruction.Size     = new System.Drawing.Size(216, 16);
			this.lblInstruction.Text     = "Instruction"; //Default text.

			// btnOK control values:
			this.btnOK				= new System.Windows.Forms.Button();
			this.btnOK.Font			= new System.Drawing.Font("Microsoft Sans Serif",9F, FontStyle.Bold);
			this.btnOK.Location		= new System.Drawing.Point(80, 64);
			this.btnOK.Size			= new System.Drawing.Size(64, 24);
			this.btnOK.Text			= "OK";
			this.btnOK.Click		+= new System.EventHandler(this.btnOK_Click);

			// btnCancel control values
			this.btnCancel		    = new System.Windows.Forms.Button();
			this.btnCancel.Font		= new System.Drawing.Font("Microsoft Sans Serif",9F, FontStyle.Bold);
			this.btnCancel.Location = new System.Drawing.Point(160, 64);
			this.btnCancel.Size		= new System.Drawing.Size(64, 24);
			this.btnCancel.Text		= "Cancel";
			this.btnCancel.Click	+= new System.EventHandler(this.btnCancel_Click);

			// txtInput control values:
			this.txtInput			= new System.Windows.Forms.TextBox();
			this.txtInput.Font		= new System.Drawing.Font("Microsoft Sans Serif",9F, FontStyle.Regular);
			this.txtInput.Location	= new System.Drawing.Point(8, 32);
			this.txtInput.Size		= new System.Drawing.Size(216, 21);
			this.txtInput.Text		= "Input"; //Default text.
			this.txtInput.KeyPress  += new System.Windows.Forms.KeyPressEventHandler(this.InputBox_KeyPress);

			// inputPanel1:
			this.inputPanel1		= new Microsoft.WindowsCE.Forms.InputPanel();

			this.ClientSize          = new System.Drawing.Size(234, 95);
			this.ControlBox			 = false;
			// Controls.Add is the technically 
			// prescribed way to add a control to a form:
			this.Controls.Add(this.txtInput);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblInstruction);
            this.Font				 = new System.Drawing.Font("Microsoft Sans Serif",8.25F, FontStyle.Bold);
			this.Text				 = "Instruction"; //Default text.
		}

		//Only the Show method is public, to preclude the 
		//default practice of instantiating an object.
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void InputBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Character 13 is Enter, so Enter accepts the text as OK without pressing the button.
			if (e.KeyChar==System.Convert.ToChar(13))
			{
				// The result is set before closing so ShowDialog returns OK here; Close alone
				// would leave it unset.
				this.DialogResult=System.Windows.Forms.DialogResult.OK;
				System.EventArgs myDefault=new System.EventArgs();
				this.btnOK_Click(this,myDefault);

			}
			
			if (e.KeyChar==System.Convert.ToChar(27))  // Escape key
			{
				this.DialogResult=System.Windows.Forms.DialogResult.Cancel;
				System.EventArgs myDefault=new System.EventArgs();
				this.btnCancel_Click(this,myDefault);
			}

		}
		
		public static InputBoxResult Show(string Prompt, string Title, 
			string DefaultResponse, bool Password, int Xpos, int Ypos)
		{
			//Method is declared Static (a.k.a. Shared) so that it can
			//be called without instantiating an object from it.

			//To instantiate the class and use the object reference is 
			//fine, it seems, but this keeps it clean.
			InputBox form = new InputBox();

			//For the almost non-existant chance that 
			//some error is generated, set the TextBox to 
			//a null string and intialize a blank cancel result.
			InputBoxResult myResult = new InputBoxResult();

			//Setting values that the user passed in:
			form.lblInstruction.Text = Prompt;
			form.Text = Title;
			form.txtInput.Text = DefaultResponse;

            if (Password==true)
            {
				form.txtInput.PasswordChar = '*';
            }
			

			//If user doesn't give a position, assume it should be 
			//centered.  If user gives a position, use it.
			if((Xpos >= 0) && (Ypos >= 0))
			{
				form.Left   = Xpos;
				form.Top    = Ypos;
			}
			else
			{
				// With no usable position, the form is centred across a 240-pixel width; a
				// 200-pixel form gives Left = 20, and Top reuses that same value.
				form.Left = (240-form.Width)/2;
				//Doesn't take into account SIP height.  Should actually
				//Get reference to inputPanel1 and use value formResize.
				form.Top    = form.Left;
			}
			// The input panel is enabled before ShowDialog so the on-screen keyboard is shown
			// while the modal form waits.
			form.inputPanel1.Enabled=true;
			Global.SetSIPPosition(0, 216);
			form.txtInput.Focus();
			//This is the main portion of the function -
			//The modal form is called - everything freezes
			//until the form closes:
			DialogResult userResponse = form.ShowDialog();

			if (userResponse == DialogResult.OK)
			{
				// The text is only copied when OK was chosen, so Cancel or Escape returns an empty
				// string with OK false.
				myResult.Text = form.txtInput.Text;
				myResult.OK=true;
			}
            
			// The keyboard is switched off again before the form is disposed.
			form.inputPanel1.Enabled=false;

			//Tidies up:
			form.Dispose(true);

			return myResult;
		}
	}

	/// <summary>
	/// Defaults give an empty string and false, which is what a cancelled dialog returns.
	/// </summary>
	public class InputBoxResult
	{
		//Small object for easier communication
		//back from InputBox.
		public string  Text = "";
		public bool OK=false;
	}
}
