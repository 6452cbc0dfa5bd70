/*
 * A small exit dialog with four buttons: start the executable at a fixed flash-disk path through
 * native CreateProcess, power off, reboot, or return. The caller passes in a CancelEventArgs that
 * the form keeps. Only the "Return to BIST" button sets its Cancel flag. Every other path leaves
 * the flag unchanged, so the caller's exit goes ahead.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Summary description for ClosingForm.
	/// </summary>
	internal sealed class ClosingForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared with the caller; setting Cancel here is how the form reports that the exit should
		/// not go ahead.
		/// </summary>
		private System.ComponentModel.CancelEventArgs cancelEventArgs;
		private System.Windows.Forms.Button startMeasAppButton;
		private System.Windows.Forms.Button rebootInstrumentButton;
		private System.Windows.Forms.Button cancelExitButton;
		private System.Windows.Forms.Button powerOffButton;


		/// <summary>
		/// Native process creation from coredll.dll, the Windows CE core library; it returns zero
		/// on failure.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern int CreateProcess(string lpszImageName, string lpszCmdLine,
			IntPtr lpsaProcess, IntPtr lpsaThread, int fInheritHandles,
			int fdwCreate, IntPtr lpvEnvironment, IntPtr lpszCurDir,
			IntPtr lpsiStartInfo, IntPtr lppiProcInfo);
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern int CloseHandle(IntPtr hObject);
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern int GetLastError();

		/// <summary>
		/// Matches the Win32 PROCESS_INFORMATION layout so CreateProcess can fill it through a raw
		/// pointer.
		/// </summary>
		struct PROCESS_INFORMATION
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		};


		public ClosingForm(CancelEventArgs cancelEventArgs)
		{
			InitializeComponent();
			this.cancelEventArgs = cancelEventArgs;
		}


		private unsafe void startMeasAppButton_Click(object sender, System.EventArgs e)
		{
			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
			// pi is a stack local, so its address stays fixed for the native call; this is why the
			// method is unsafe.
			IntPtr piPtr = new IntPtr(&pi);

			int retValue = CreateProcess(
				@"\flash disk\bkapps\basicenv\basicenv.exe",
				"", IntPtr.Zero, IntPtr.Zero, 0, 0,
				IntPtr.Zero, IntPtr.Zero, 
				IntPtr.Zero, piPtr);
			// On failure, GetLastError must be read right after CreateProcess, before other native
			// calls overwrite it.
			if (retValue == 0)
			{
				MessageBox.Show("Can't open Basicenv.exe\r\ncreateprocess returned " +
					retValue + ", lasterror=" + GetLastError());
			}
			else
			{
				// The form never waits on the new process, so both returned handles are released
				// at once.
				CloseHandle(pi.hProcess);
				CloseHandle(pi.hThread);
			}

			Close();
		}

		private void powerOffButton_Click(object sender, System.EventArgs e)
		{
			Tools.PowerOff();
			// don't need Close();
		}

		private void rebootInstrumentButton_Click(object sender, System.EventArgs e)
		{
			Tools.Reboot();
			// don't need Close();
		}

		private void cancelExitButton_Click(object sender, System.EventArgs e)
		{
			// Cancel is set before Close so the caller sees it once the dialog has closed.
			cancelEventArgs.Cancel = true;
			Close();
		}


		// make sure default constructor is not accessible
		private ClosingForm()
		{
		}

		#region Form Designer generated code

		private void InitializeComponent()
		{
			this.startMeasAppButton = new System.Windows.Forms.Button();
			this.rebootInstrumentButton = new System.Windows.Forms.Button();
			this.powerOffButton = new System.Windows.Forms.Button();
			this.cancelExitButton = new System.Windows.Forms.Button();
			// 
			// startMeasAppButton
			// 
			this.startMeasAppButton.Location = new System.Drawing.Point(9, 8);
			this.startMeasAppButton.Size = new System.Drawing.Size(192, 20);
			this.startMeasAppButton.Text = "Start measurement application";
			this.startMeasAppButton.Click += new EventHandler(startMeasAppButton_Click);
			// 
			// rebootInstrumentButton
			// 
			this.rebootInstrumentButton.Location = new System.Drawing.Point(9, 72);
			this.rebootInstrumentButton.Size = new System.Drawing.Size(192, 20);
			this.rebootInstrumentButton.Text = "Reboot";
			this.rebootInstrumentButton.Click += new EventHandler(rebootInstrumentButton_Click);
			// 
			// powerOffButton
			// 
			this.powerOffButton.Location = new System.Drawing.Point(9, 40);
			this.powerOffButton.Size = new System.Drawing.Size(192, 20);
			this.powerOffButton.Text = "Power off";
			this.powerOffButton.Click += new EventHandler(powerOffButton_Click);
			// 
			// cancelExitButton
			// 
			this.cancelExitButton.Location = new System.Drawing.Point(8, 104);
			this.cancelExitButton.Size = new System.Drawing.Size(192, 20);
			this.cancelExitButton.Text = "Return to BIST";
			this.cancelExitButton.Click += new EventHandler(cancelExitButton_Click);
			// 
			// ClosingForm
			// 
			this.ClientSize = new System.Drawing.Size(210, 135);
			this.ControlBox = false;
			this.Controls.Add(this.cancelExitButton);
			this.Controls.Add(this.powerOffButton);
			this.Controls.Add(this.rebootInstrumentButton);
			this.Controls.Add(this.startMeasAppButton);
			this.Location = new System.Drawing.Point(12, 80);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Exit";
		}
		#endregion


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
