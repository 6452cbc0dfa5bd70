/*
 * Shows a small "Loading" splash window centred on a 240×320 screen, launches PDA-Test.exe through
 * the Windows CE CreateProcess call, and closes itself after about five seconds. The constructor
 * shows the form, starts the timer and launches the child process. Main then runs the message
 * loop, in which each timer tick extends the label and counts down to Application.Exit.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace Start_PDA_Test {
    /// <summary> 
    /// Summary description for frmMain.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form {
        #region Process Class
        /// <summary>
        /// Sequential layout keeps the four ints in declared order, so the native call can fill
        /// them as process handle, thread handle and their IDs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class ProcessInfo {
            public int Process = 0, Thread = 0, ProcessID = 0, ThreadID = 0;
        }
        #endregion Process Class
        [DllImport("coredll.Dll")]
        private static extern int CreateProcess(string strImageName, string strCmdLine, IntPtr pProcessAttributes, IntPtr pThreadAttributes, Int32 bInheritsHandle, Int32 dwCreationFlags, IntPtr pEnvironment, IntPtr pCurrentDir, byte[] bArray, ProcessInfo oProc);
        /// <summary>
        /// Ticks left before the launcher exits; 20 ticks at 250 ms give about 5 seconds.
        /// </summary>
        private int KillTime;
        private System.Windows.Forms.Timer timerProgress;
        private System.Windows.Forms.Label lblStarting;
        public frmMain() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Hard-coded 240×320 screen size; a 200-pixel-wide form gets Left = 20.
            Left = (240 - Width) / 2;
            Top = (320 - Height) / 2;
            Show();

            // Lets the shown form paint before the constructor goes on to launch the child
            // process.
            Application.DoEvents();
            KillTime = 20;
            timerProgress.Enabled = true;
            string DWLpath = Assembly.GetExecutingAssembly().GetName().CodeBase;
            // Removes the file name from CodeBase (a file URI), leaving only the launcher's folder.
            DWLpath = Path.GetDirectoryName(new Uri(DWLpath).LocalPath);
            ProcessInfo oProcInfo = new ProcessInfo();
            // Prefers a PDA-Test.exe beside the launcher, otherwise tries the one in \Windows; the
            // return value and the filled ProcessInfo are not read.
            if (File.Exists(DWLpath + "\\PDA-Test.exe"))
                CreateProcess(DWLpath + "\\PDA-Test.exe", "", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], oProcInfo);
            else {
                CreateProcess("\\Windows" + "\\PDA-Test.exe", "", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], oProcInfo);
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.lblStarting = new System.Windows.Forms.Label();
            this.timerProgress = new System.Windows.Forms.Timer();
            // 
            // lblStarting
            // 
            this.lblStarting.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblStarting.Location = new System.Drawing.Point(8, 8);
            this.lblStarting.Size = new System.Drawing.Size(200, 24);
            this.lblStarting.Text = "Loading";
            // 
            // timerProgress
            // 
            this.timerProgress.Interval = 250;
            this.timerProgress.Tick += new System.EventHandler(this.timerProgress_Tick);
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(218, 39);
            this.ControlBox = false;
            this.Controls.Add(this.lblStarting);
            this.Text = "Starting PDA-Test";

        }
        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main() {
            Application.Run(new frmMain());
        }
        /// <summary>
        /// Adds one " ." per tick; the launcher exits when the countdown ends, whether or not the
        /// child process is still running.
        /// </summary>
        private void timerProgress_Tick(object sender, System.EventArgs e) {
            lblStarting.Text += " .";
            KillTime--;
            if (KillTime <= 0)
                Application.Exit();
        }
    } // End Class
}
