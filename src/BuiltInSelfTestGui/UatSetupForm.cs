/*
 * Lets the user choose which unattended tests are enabled by setting the Enabled flag of test
 * cases looked up by name in the suite. Three check boxes write their test's flag at once on every
 * change. The frontend check box and its two radio buttons take effect only when OK is pressed,
 * enabling FrontendTest or FrontendExternalTest, or neither. The constructor copies the current
 * flags into the controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Form for selecting unattended tests
	/// </summary>
	public class UatSetupForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox fePowerOnOffCheckBox;
		private System.Windows.Forms.CheckBox powerSuppliesCheckBox;
		private System.Windows.Forms.CheckBox feI2CCheckBox;
		private System.Windows.Forms.Button uatSelectOkButton;
		private System.Windows.Forms.CheckBox feFrontendCheckBox;
		private System.Windows.Forms.RadioButton feInternal;
		private System.Windows.Forms.RadioButton feExternal;

		private ITestSuite testSuite;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="testSuite">the BIST test suite</param>
		public UatSetupForm(ITestSuite testSuite)
		{
			InitializeComponent();
			// Must be assigned before the check boxes are set below, because setting them can fire
			// the change handlers, which use testSuite.
			this.testSuite = testSuite;
			fePowerOnOffCheckBox.Checked = testSuite["Frontend power on/off"].Enabled;
			feI2CCheckBox.Checked = testSuite["I2C Test"].Enabled;
			powerSuppliesCheckBox.Checked = testSuite["Power supplies"].Enabled;
			// The frontend box is checked when either frontend variant is enabled.
			feFrontendCheckBox.Checked = testSuite["FrontendTest"].Enabled || testSuite["FrontendExternalTest"].Enabled;
			// When only FrontendExternalTest or neither variant is enabled, the external radio
			// button is selected.
			if (testSuite["FrontendTest"].Enabled)
			{
				feInternal.Checked = true;
				feExternal.Checked = false;
			}
			else
			{
				feInternal.Checked = false;
				feExternal.Checked = true;
			}

			if (feFrontendCheckBox.Checked)
				feInternal.Enabled = feExternal.Enabled = true;
			else
				feInternal.Enabled = feExternal.Enabled = false;
		}

		/// <summary>
		/// Turns the frontend choice into flags: box unchecked disables both variants, otherwise
		/// only the selected one is enabled.
		/// </summary>
		private void uatSelectOkButton_Click(object sender, System.EventArgs e)
		{
			if (feFrontendCheckBox.Checked)
			{
				if (feInternal.Checked)
				{
					testSuite["FrontendTest"].Enabled = true;
					testSuite["FrontendExternalTest"].Enabled = false;
				}
				else
				{
					testSuite["FrontendTest"].Enabled = false;
					testSuite["FrontendExternalTest"].Enabled = true;
				}
			}
			else
			{
				testSuite["FrontendTest"].Enabled = false;
				testSuite["FrontendExternalTest"].Enabled = false;
			}

			Close();
		}

		/// <summary>
		/// Writes the flag immediately, not on OK, and the same holds for the other single-test
		/// check boxes.
		/// </summary>
		private void fePowerOnOffCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			testSuite["Frontend power on/off"].Enabled = fePowerOnOffCheckBox.Checked;
		}

		private void powerSuppliesCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			testSuite["Power supplies"].Enabled = powerSuppliesCheckBox.Checked;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private void InitializeComponent()
		{
			this.uatSelectOkButton = new System.Windows.Forms.Button();
			this.fePowerOnOffCheckBox = new System.Windows.Forms.CheckBox();
			this.powerSuppliesCheckBox = new System.Windows.Forms.CheckBox();
			this.feI2CCheckBox = new System.Windows.Forms.CheckBox();
			this.feFrontendCheckBox = new System.Windows.Forms.CheckBox();
			this.feInternal = new System.Windows.Forms.RadioButton();
			this.feExternal = new System.Windows.Forms.RadioButton();
			// 
			// uatSelectOkButton
			// 
			this.uatSelectOkButton.Location = new System.Drawing.Point(192, 8);
			this.uatSelectOkButton.Size = new System.Drawing.Size(32, 20);
			this.uatSelectOkButton.Text = "OK";
			this.uatSelectOkButton.Click += new System.EventHandler(this.uatSelectOkButton_Click);
			// 
			// fePowerOnOffCheckBox
			// 
			this.fePowerOnOffCheckBox.Location = new System.Drawing.Point(8, 8);
			this.fePowerOnOffCheckBox.Size = new System.Drawing.Size(160, 20);
			this.fePowerOnOffCheckBox.Text = "Frontend power on/off";
			this.fePowerOnOffCheckBox.CheckStateChanged += new System.EventHandler(this.fePowerOnOffCheckBox_CheckStateChanged);
			// 
			// powerSuppliesCheckBox
			// 
			this.powerSuppliesCheckBox.Location = new System.Drawing.Point(8, 40);
			this.powerSuppliesCheckBox.Size = new System.Drawing.Size(120, 20);
			this.powerSuppliesCheckBox.Text = "Power supplies";
			this.powerSuppliesCheckBox.CheckStateChanged += new System.EventHandler(this.powerSuppliesCheckBox_CheckStateChanged);
			// 
			// feI2CCheckBox
			// 
			this.feI2CCheckBox.Location = new System.Drawing.Point(8, 24);
			this.feI2CCheckBox.Size = new System.Drawing.Size(160, 20);
			this.feI2CCheckBox.Text = "I2C on frontend";
			this.feI2CCheckBox.CheckStateChanged += new System.EventHandler(this.feI2CCheckBox_CheckStateChanged);
			// 
			// feFrontendCheckBox
			// 
			this.feFrontendCheckBox.Location = new System.Drawing.Point(8, 80);
			this.feFrontendCheckBox.Size = new System.Drawing.Size(120, 20);
			this.feFrontendCheckBox.Text = "Frontend";
			this.feFrontendCheckBox.CheckStateChanged += new System.EventHandler(this.feFrontendCheckBox_CheckStateChanged);
			// 
			// feInternal
			// 
			this.feInternal.Checked = true;
			this.feInternal.Location = new System.Drawing.Point(24, 96);
			this.feInternal.Size = new System.Drawing.Size(128, 20);
			this.feInternal.Text = "Internal loopback";
			// 
			// feExternal
			// 
			this.feExternal.Location = new System.Drawing.Point(24, 112);
			this.feExternal.Size = new System.Drawing.Size(112, 20);
			this.feExternal.Text = "External cables";
			// 
			// UatSetupForm
			// 
			this.ClientSize = new System.Drawing.Size(234, 295);
			this.ControlBox = false;
			this.Controls.Add(this.feExternal);
			this.Controls.Add(this.feInternal);
			this.Controls.Add(this.feFrontendCheckBox);
			this.Controls.Add(this.feI2CCheckBox);
			this.Controls.Add(this.powerSuppliesCheckBox);
			this.Controls.Add(this.fePowerOnOffCheckBox);
			this.Controls.Add(this.uatSelectOkButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Select unattended tests";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void feI2CCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			testSuite["I2C Test"].Enabled = feI2CCheckBox.Checked;
		}

		/// <summary>
		/// Only enables or disables the radio buttons; the suite is not changed until OK.
		/// </summary>
		private void feFrontendCheckBox_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (feFrontendCheckBox.Checked)
				feInternal.Enabled = feExternal.Enabled = true;
			else
				feInternal.Enabled = feExternal.Enabled = false;
		}
	}
}
