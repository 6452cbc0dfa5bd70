/*
 * Lets the user pick a text file when the form loads, edit it in a multiline box with the soft
 * input panel, and write the box's text back to the same path on Save. If the file dialog is
 * cancelled, the form closes at once. If reading fails, the box shows the error and Save is
 * disabled. The shared log file is closed before the chosen file is read, after the opening entry
 * is logged.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PDA_Test
{
    public class frmEditor : System.Windows.Forms.Form
    {
        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        static extern bool SipShowIM(int dwFlag);

        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.TextBox txtEditor;
        /// <summary>
        /// Set only when the file dialog returns OK, and used as the target path on Save.
        /// </summary>
        private string FileName = "";
        private bool firstPaint = true;

        public frmEditor()
        {
            InitializeComponent();

            // Placed at the top-left; the borderless 240 by 320 client area covers the screen.
            Top = 0;
            Left = 0;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void frmTouch_Paint(object sender, PaintEventArgs e)
        {
            if (firstPaint)
            {
                WindowState = FormWindowState.Maximized;
                firstPaint = false;
            }
        }

        private void InitializeComponent()
        {
            txtEditor = new System.Windows.Forms.TextBox();
            btnSave = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            openFileDialog = new System.Windows.Forms.OpenFileDialog();

            // txtEditor
            // 
            txtEditor.Font = new Font("Arial", 9);
            txtEditor.Location = new Point(8, 8);
            txtEditor.Multiline = true;
            txtEditor.ScrollBars = ScrollBars.Vertical;
            txtEditor.Size = new Size(224, 168);
            txtEditor.Text = "";

            // 
            // btnSave
            // 
            btnSave.Font = new Font("Microsoft Sans Serif", 9, FontStyle.Bold);
            btnSave.Location = new Point(168, 184);
            btnSave.Size = new Size(64, 24);
            btnSave.Text = "Save";

            btnSave.Click += new System.EventHandler(this.btnSave_Click);

            // 
            // btnCancel
            // 
            btnCancel.Font = new Font("Microsoft Sans Serif", 9, FontStyle.Bold);
            btnCancel.Location = new Point(88, 184);
            btnCancel.Size = new Size(64, 24);
            btnCancel.Text = "Cancel";

            btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            // 
            // frmEditor
            // 
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(240, 320);
            ControlBox = false;
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(txtEditor);
            Text = "frmEditor";

            Load += new System.EventHandler(this.frmEditor_Load);
        }

        private void frmEditor_Load(object sender, System.EventArgs e)
        {
            // Show and bring to front
            Show();
            BringToFront();

            // Refresh the dialog in case there were errors updating the log files.
            Refresh();

            openFileDialog.FileName = "";
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog.InitialDirectory = @"\temp";
            // Any result other than OK closes the form from inside its own Load handler.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                FileName = openFileDialog.FileName;
                Global.AddLog("- Opening: " + FileName);
                // AddLog runs before the close so the opening entry is written; LogFileOpen is
                // cleared to match the closed file.
                Global.LogFile.Close();
                Global.LogFileOpen = false;

                try
                {
                    StreamReader sr = new StreamReader(FileName);
                    txtEditor.Text = sr.ReadToEnd();
                    sr.Close();
                    // Puts the caret after the last character so typing appends.
                    txtEditor.SelectionStart = txtEditor.TextLength;
                    txtEditor.Focus();
                    inputPanel1.Enabled = true;
                    // Places the input panel at (0, 216), just below the buttons, which end at y
                    // 208.
                    Global.SetSIPPosition(0, 216);
                    System.Windows.Forms.Application.DoEvents();
                }
                catch (FileNotFoundException)
                {
                    Global.AddLog("- File not found: " + FileName);
                    txtEditor.Text = "File not found:" + "\r\n" +
                                  FileName + "\r\n";
                    txtEditor.SelectionStart = txtEditor.TextLength;
                    txtEditor.Focus();
                    // Disabling Save stops the error text from being written over the file.
                    btnSave.Enabled = false;
                }
                catch (Exception ex)
                {
                    Global.AddLog("- Exception:");
                    Global.AddLog("   Error: " + ex.Message);
                    Global.AddLog("   File: " + FileName);
                    txtEditor.Text = "Exception:" + "\r\n" +
                                  "- Error: " + ex.Message + "\r\n" +
                                  "- File: " + FileName + "\r\n";
                    txtEditor.SelectionStart = txtEditor.TextLength;
                    txtEditor.Focus();
                    btnSave.Enabled = false;
                }
            }
            else
            {
                Close();
            }
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            inputPanel1.Enabled = false;
            try
            {
                StreamWriter sw = new StreamWriter(FileName);
                sw.Write(txtEditor.Text);
                sw.Close();
            }
            catch (Exception ex)
            {
                Global.AddLog("- Exception:");
                Global.AddLog("   Error: " + ex.Message);
                Global.AddLog("   File: " + FileName);
                MessageBox.Show("File could not be created !!" + "\r\n\r\n" +
                              "Exception:" + "\r\n" +
                              "- Error: " + ex.Message + "\r\n" +
                              "- File: " + FileName + "\r\n");
                txtEditor.SelectionStart = txtEditor.TextLength;
                txtEditor.Focus();
                // Returning keeps the form open with the text unchanged, so the save can be tried
                // again.
                return;
            }
            Global.AddLog("- Saving: " + FileName);
            Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            inputPanel1.Enabled = false;
            Close();
        }

    }
}
