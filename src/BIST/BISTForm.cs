using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace BIST {
  /// <summary>
  /// The sole purpose of this program is to start the BuiltInSelfTestGui.exe process after checking to make sure it's there.
  /// The reason for this rigmarole is that BuiltInSelfTestGui.exe creates a window that can't be removed until the program ends.
  /// This windows creates a new process and exits leaving BuiltInSelfTestGui.exe running in its own process.
  /// </summary>
  public class BISTForm : System.Windows.Forms.Form {
    #region private members
    private System.Windows.Forms.Label label1;
    
    [DllImport("coredll.dll")]
    private static extern int CreateProcess(string lpszImageName, string lpszCmdLine,
     IntPtr lpsaProcess, IntPtr lpsaThread, int fInheritHandles, int fdwCreate,
     IntPtr lpvEnvironment, IntPtr lpszCurDir, IntPtr lpsiStartInfo,
     IntPtr lppiProcInfo);

    [DllImport("coredll.dll")]
    private static extern int CloseHandle(IntPtr hObject);

    [DllImport("coredll.dll")]
    private static extern int GetLastError();  // get last 32 bit Win32 error code

    [DllImport("coredll.dll")]
    private static extern bool GetModuleFileName(IntPtr hModule, IntPtr lpFilename, int nSize);

    private const int MAX_PATH=260; // max size of module path
    #endregion //private members


    public BISTForm() {
      InitializeComponent();
    }
    
    protected override void Dispose(bool disposing) {
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.label1 = new System.Windows.Forms.Label();
      this.label1.Size = new System.Drawing.Size(240, 216);
      this.label1.Text = "Checking DLLs etc.";
      this.ClientSize = new System.Drawing.Size(234, 208);
      this.Controls.Add(this.label1);
      this.Text = "BIST Loader";
      this.Load += new System.EventHandler(BISTLoaded);
    }

    static void Main() {
      System.Windows.Forms.Application.Run(new BISTForm() );
    }

    private unsafe struct PROCESS_INFORMATION {
      public IntPtr 	hProcess;
      public IntPtr	  hThread;
      public int   	  dwProcessId;
      public int   	  dwThreadId;
    }

    private string GetWorkingDirectory() {
      char c = '\0';
      IntPtr s = LocalAlloc(LPTR, MAX_PATH * Marshal.SizeOf(c));

      // get the module name
      GetModuleFileName(IntPtr.Zero, s, MAX_PATH); // module filename

      // The zeroed tail of the buffer reads as '\0' characters, so the last backslash is still the
      // end of the directory part.
      string path = Marshal.PtrToStringUni(s, MAX_PATH);
      LocalFree(s);
      // For example "\Windows\BIST.exe" gives "\Windows", with no trailing backslash; callers add
      // their own.
      return path.Substring(0, path.LastIndexOf("\\"));
    }

    unsafe private void BISTLoaded(object sender, EventArgs e) {
      PROCESS_INFORMATION ProcInfo = new PROCESS_INFORMATION();
      // CreateProcess fills ProcInfo through this pointer; it points at a stack local, so the
      // address stays fixed for the call.
      IntPtr StructPTR = (IntPtr)(&ProcInfo);
      // Every check runs even after a failure, so all missing files are listed, not just the
      // first.
      bool OKtoLaunch = true;

      string ExePath = GetWorkingDirectory();
      string FilePath = ExePath + "\\BuiltInSelfTestGui.exe";
      if (!File.Exists(FilePath)) {
        label1.Text += "\r\n" + FilePath + " not found";
        OKtoLaunch = false;
      }
      FilePath = ExePath + "\\BuiltInSelfTest.dll";
      if (!File.Exists(FilePath)) {
        label1.Text += "\r\n" + FilePath + " not found";
        OKtoLaunch = false;
      }
      // Unlike the first two checks, this path is fixed and not relative to the loader's folder.
      FilePath = "\\Flash Disk\\BKAPPS\\BasicEnv\\Dsp\\calib.bin";
      if (!File.Exists(FilePath)) {
        label1.Text += "\r\n" + FilePath + " not found";
        OKtoLaunch = false;
      }

      if (OKtoLaunch) {
        int iResult = CreateProcess(ExePath + "\\BuiltInSelfTestGui.exe", "",
           IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, StructPTR);
        // On failure the message replaces the list, and the loader stays open.
        if (iResult == 0)
          this.label1.Text = "createprocess returned " + iResult + ", le=" + GetLastError();
        else {
          // Closing these handles does not stop the child process.
          CloseHandle(ProcInfo.hProcess);
          CloseHandle(ProcInfo.hThread);
          this.Close();   // shut down the BIST loader
        }
      }
    }

    private const int LPTR = 64; // LH zeroes the memory.

    [DllImport("coredll.dll")]
    public static extern IntPtr LocalAlloc(int uFlags, int uBytes);

    [DllImport("coredll.dll")]
    public static extern IntPtr LocalFree(IntPtr hMem);

  }
}
