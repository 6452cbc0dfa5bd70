/*
 * A small Windows Forms panel for viewing and editing AC'97 registers through a native DLL. The
 * constructor opens the device and Dispose closes it. Four combo boxes share one table of named
 * register offsets. Picking an entry reads that register and shows it as hex in the paired text
 * box. Read refreshes all four boxes, and Write parses all four as hex and writes them in order.
 * Each text change re-enables Write only when every box parses as hex.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AC97
{
    //Summary
    //Form1 is the main form for the AC'97 Register Viewer.
    //Summary
    public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed as the device argument to every native call this form makes.
		/// </summary>
		private const byte DEV_AUDIO = 2;
		private const string AC97DllName = "AC97.dll";

		#region DLLImport
		[DllImport(AC97DllName, EntryPoint = "AC97Init")]
		private static extern int AC97InitDll(int dev);
		[DllImport(AC97DllName, EntryPoint = "AC97Deinit")]
		private static extern int AC97DeinitDll(int dev);
		[DllImport(AC97DllName, EntryPoint = "AC97RegisterRead")]
		private static extern int AC97RegisterReadDll(int offset, out int pData, int dev);
		[DllImport(AC97DllName, EntryPoint="AC97RegisterWrite")]
		private static extern int AC97RegisterWriteDll(int offset, int data, int dev);
		#endregion

		#region AC97 Control Panel GUI
		private System.Windows.Forms.ComboBox comboBox1;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;
		#endregion

		/// <summary>
		/// Every combo box holds the same AC97Register instances, so SelectedItem can be set by
		/// reference to an array element.
		/// </summary>
		private object[] AC97Registers;

		#region Summary
		//Form1 constructor
		//Summary
		public Form1()
		{
			InitializeComponent();
			// The device must be initialized before the selections below are set, because each
			// assignment raises SelectedIndexChanged, which reads a register through the DLL.
			AC97Init();
			this.AC97Registers = new object[] {
				new AC97Register("Reset", 0x0000),
				new AC97Register("Master volume", 0x0002),
				new AC97Register("Mic volume", 0x000E),
				new AC97Register("Record select", 0x001A),
				new AC97Register("Record gain", 0x001C),
				new AC97Register("General purpose", 0x0020),
				new AC97Register("Power down C/S", 0x0026),
				new AC97Register("Ext'd audio ID", 0x0028),
				new AC97Register("Ext'd audio S/C", 0x002A),
				new AC97Register("Audio DAC rate", 0x002C),
				new AC97Register("Audio ADC rate", 0x0032),
				new AC97Register("Feature CSR1",0x006A),
				new AC97Register("Feature CSR2",0x006C),
				new AC97Register("Vendor ID1",0x007C),
				new AC97Register("Vendor ID2",0x007E)
			};

			foreach (object r in this.AC97Registers)
			{
				this.comboBox1.Items.Add(r);
				this.comboBox2.Items.Add(r);
				this.comboBox3.Items.Add(r);
				this.comboBox4.Items.Add(r);
			}

			// Defaults are entries 1 to 4, which are Master volume, Mic volume, Record select and
			// Record gain, so the text boxes are filled with live values while the form is being
			// constructed.
			this.comboBox1.SelectedItem = this.AC97Registers[1];
			this.comboBox2.SelectedItem = this.AC97Registers[2];
			this.comboBox3.SelectedItem = this.AC97Registers[3];
			this.comboBox4.SelectedItem = this.AC97Registers[4];
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Runs whatever the disposing flag is, after the base class has disposed the controls.
			AC97Deinit();
		}
		#endregion

		#region AC97 Control panel Init
		private void InitializeComponent()
		{
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();

			// comboBox1
			this.comboBox1.Location = new System.Drawing.Point(8, 8);
			this.comboBox1.Size = new System.Drawing.Size(128, 21);
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);

			// label1
			this.label1.Location = new System.Drawing.Point(136, 16);
			this.label1.Size = new System.Drawing.Size(24, 20);
			this.label1.Text = "0x";

			// textBox1
			this.textBox1.Location = new System.Drawing.Point(152, 8);
			this.textBox1.Size = new System.Drawing.Size(64, 20);
			this.textBox1.Text = "";
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);

			// button1
			this.button1.Location = new System.Drawing.Point(32, 136);
			this.button1.Text = "&Read";
			this.button1.Click += new System.EventHandler(this.button1_Click);

			// comboBox2
			this.comboBox2.Location = new System.Drawing.Point(8, 40);
			this.comboBox2.Size = new System.Drawing.Size(128, 21);
			this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);

			// comboBox3
			this.comboBox3.Location = new System.Drawing.Point(8, 72);
			this.comboBox3.Size = new System.Drawing.Size(128, 21);
			this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_SelectedIndexChanged);

			// comboBox4
			this.comboBox4.Location = new System.Drawing.Point(8, 104);
			this.comboBox4.Size = new System.Drawing.Size(128, 21);
			this.comboBox4.SelectedIndexChanged += new System.EventHandler(this.comboBox4_SelectedIndexChanged);

			// label2
			this.label2.Location = new System.Drawing.Point(136, 48);
			this.label2.Size = new System.Drawing.Size(24, 20);
			this.label2.Text = "0x";

			// label3
			this.label3.Location = new System.Drawing.Point(136, 80);
			this.label3.Size = new System.Drawing.Size(24, 20);
			this.label3.Text = "0x";

			// label4
			this.label4.Location = new System.Drawing.Point(136, 112);
			this.label4.Size = new System.Drawing.Size(24, 20);
			this.label4.Text = "0x";

			// textBox2
			this.textBox2.Location = new System.Drawing.Point(152, 40);
			this.textBox2.Size = new System.Drawing.Size(64, 20);
			this.textBox2.Text = "";
			this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);

			// textBox3
			this.textBox3.Location = new System.Drawing.Point(152, 72);
			this.textBox3.Size = new System.Drawing.Size(64, 20);
			this.textBox3.Text = "";
			this.textBox3.TextChanged += new System.EventHandler(this.textBox3_TextChanged);

			// textBox4
			this.textBox4.Location = new System.Drawing.Point(152, 104);
			this.textBox4.Size = new System.Drawing.Size(64, 20);
			this.textBox4.Text = "";
			this.textBox4.TextChanged += new System.EventHandler(this.textBox4_TextChanged);

			// button2
			this.button2.Location = new System.Drawing.Point(128, 136);
			this.button2.Text = "&Write";
			this.button2.Click += new System.EventHandler(this.button2_Click);

			// Form1
			this.ClientSize = new System.Drawing.Size(226, 167);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.textBox4);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Text = "AC97 Forplade";
			this.Load += new EventHandler(Form1_Load);
		}
		#endregion

		static void Main()
		{
			// Blocks until the form closes; the form's Dispose then deinitializes the device.
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, EventArgs e)
		{
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Returns early while nothing is selected, since the cast below needs an AC97Register.
			if (this.comboBox1.SelectedItem == null) return;
			int offset = ((AC97Register)this.comboBox1.SelectedItem).Offset;
			int register = this.AC97GetRegister(offset);
			// "X4" pads to at least four uppercase hex digits, so 0x1F shows as 001F; a negative
			// int shows all eight digits.
			this.textBox1.Text = register.ToString("X4");
		}

		private void comboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.comboBox2.SelectedItem == null) return;
			int offset = ((AC97Register)this.comboBox2.SelectedItem).Offset;
			int register = this.AC97GetRegister(offset);
			this.textBox2.Text = register.ToString("X4");
		}

		private void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.comboBox3.SelectedItem == null) return;
			int offset = ((AC97Register)this.comboBox3.SelectedItem).Offset;
			int register = this.AC97GetRegister(offset);
			this.textBox3.Text = register.ToString("X4");
		}

		private void comboBox4_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.comboBox4.SelectedItem == null) return;
			int offset = ((AC97Register)this.comboBox4.SelectedItem).Offset;
			int register = this.AC97GetRegister(offset);
			this.textBox4.Text = register.ToString("X4");
		}

		#region Summary
		//Reads the AC97 register at the give offset.
		//Summary
		private int AC97GetRegister(int offset)
		{
			int value;
			// Whatever the DLL stores in value is returned unchanged; the call's status result is
			// not examined.
			AC97RegisterReadDll(offset, out value, DEV_AUDIO);
			return value;
		}
		#endregion

		#region Summary
		//Write the AC97 register at the given offset.
		//Summary
		private void AC97SetRegister(int offset, int value)
		{
			AC97RegisterWriteDll(offset, value,DEV_AUDIO);
		}
		#endregion

		#region Summary
		//Initializes AC97 initialize function.
		//Summary
		private void AC97Init()
		{
			AC97InitDll(DEV_AUDIO);
		}
		#endregion

		#region Summary
		//Deinitializes the AC97 deinitialize function.
		//Summary
		private void AC97Deinit()
		{
			AC97DeinitDll(DEV_AUDIO);
		}	
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Calls the selection handlers directly with empty arguments to re-read all four
			// registers, even when no selection has changed.
			comboBox1_SelectedIndexChanged(this, EventArgs.Empty);
			comboBox2_SelectedIndexChanged(this, EventArgs.Empty);
			comboBox3_SelectedIndexChanged(this, EventArgs.Empty);
			comboBox4_SelectedIndexChanged(this, EventArgs.Empty);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Write needs a selection in every combo box; the hex parses below depend on the
			// TextChanged handlers having disabled the button while any box held bad text.
			if (this.comboBox1.SelectedItem == null || this.comboBox2.SelectedItem == null ||
				this.comboBox3.SelectedItem == null || this.comboBox4.SelectedItem == null) return;
			int offset = ((AC97Register)this.comboBox1.SelectedItem).Offset;
			// Writes go out one at a time from box 1 to box 4. If box 1 and box 4 both select
			// Master volume, box 4's value is the one left in the register.
			this.AC97SetRegister(offset, Convert.ToInt32(this.textBox1.Text, 16));

			offset = ((AC97Register)this.comboBox2.SelectedItem).Offset;
			this.AC97SetRegister(offset, Convert.ToInt32(this.textBox2.Text, 16));

			offset = ((AC97Register)this.comboBox3.SelectedItem).Offset;
			this.AC97SetRegister(offset, Convert.ToInt32(this.textBox3.Text, 16));

			offset = ((AC97Register)this.comboBox4.SelectedItem).Offset;
			this.AC97SetRegister(offset, Convert.ToInt32(this.textBox4.Text, 16));
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Only this box's parse decides the catch path. On success, AllHexValid rechecks
				// all four boxes, so one valid box cannot re-enable Write while another holds bad
				// text.
				int x = Convert.ToInt32(this.textBox1.Text, 16);
				this.button2.Enabled = this.AllHexValid();
			}
			catch
			{
				this.button2.Enabled = false;
			}
		}

		private void textBox2_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int x = Convert.ToInt32(this.textBox2.Text, 16);
				this.button2.Enabled = this.AllHexValid();
			}
			catch
			{
				this.button2.Enabled = false;
			}
		}

		private void textBox3_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int x = Convert.ToInt32(this.textBox3.Text, 16);
				this.button2.Enabled = this.AllHexValid();
			}
			catch
			{
				this.button2.Enabled = false;
			}
		}

		private void textBox4_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int x = Convert.ToInt32(this.textBox4.Text, 16);
				this.button2.Enabled = this.AllHexValid();
			}
			catch
			{
				this.button2.Enabled = false;
			}
		}

		private bool AllHexValid()
		{
			try
			{
				// Base-16 parsing accepts up to eight hex digits, so "FFFFFFFF" passes as -1 and
				// is written as that int.
				Convert.ToInt32(this.textBox1.Text, 16);
				Convert.ToInt32(this.textBox2.Text, 16);
				Convert.ToInt32(this.textBox3.Text, 16);
				Convert.ToInt32(this.textBox4.Text, 16);
				return true;
			}
			catch
			{
				// Any exception from any of the four parses makes the whole check fail.
				return false;
			}
		}
	}

	/// <summary>
	/// Pairs a display name with a register offset. ToString returns the name, which is what the
	/// combo boxes display.
	/// </summary>
	internal class AC97Register
	{
		private string name;
		private int offset;

		public AC97Register(string name, int offset)
		{
			this.name = name;
			this.offset = offset;
		}

		public int Offset
		{
			get { return this.offset; }
		}

		public override string ToString()
		{
			return name;
		}

		private AC97Register()
		{
		}
	}
}
