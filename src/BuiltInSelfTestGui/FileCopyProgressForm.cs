/*
 * Copies a set of named directories from one root to another on a worker thread that the
 * constructor starts, showing progress and logging each step to an ITestReport. The worker first
 * counts every file and directory, then deletes existing destination directories, then copies
 * recursively, adding to count for each directory created and each file copied. UI updates go
 * through Invoke, with the values handed over in member fields. The copy counts as a success only
 * when count reaches the precomputed total without an abort; afterwards only the OK button shows,
 * and it closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Summary description for FileCopyProgressForm.
	/// </summary>
	internal sealed class FileCopyProgressForm : System.Windows.Forms.Form
	{
		private ITestReport testReport;
		private string sourceRoot;
		private string destinationRoot;
		/// <summary>
		/// Directory names relative to both roots, joined to them with a backslash.
		/// </summary>
		private string[] sourceDirs;
		private EventHandler fileCopyProgressUpdate;
		private EventHandler fileCopyButtonUpdate;
		/// <summary>
		/// For each source dir, 1 for the dir itself plus everything nested in it; count must reach
		/// this total for success.
		/// </summary>
		private int numberOfFilesAndDirs;
		private int count;
		/// <summary>
		/// Handed from the worker thread to the UI-thread handlers, set just before each Invoke.
		/// </summary>
		private string fcstatus;
		private Thread workerThread;
		/// <summary>
		/// Set by the Abort button on the UI thread, polled by RecursiveFileCopy before each
		/// directory and file.
		/// </summary>
		private bool abortCopying;
		private bool abortButtonEnabled;
		private bool okButtonEnabled;
		private string title;

		private System.Windows.Forms.Label fileCopyProgressLabel;
		private System.Windows.Forms.Button fileCopyAbortButton;
		private System.Windows.Forms.Button fileCopyOkButton;
		private System.Windows.Forms.ProgressBar fileCopyProgressBar;


		public FileCopyProgressForm(ITestReport testReport, string sourceRoot, string destinationRoot, string[] sourceDirs, string title)
		{
			InitializeComponent();

			// show only the abort button at first
			abortButtonEnabled = fileCopyAbortButton.Visible = fileCopyAbortButton.Enabled =
				true;
			// OK shares the Abort button's location, so exactly one of them is visible at a time.
			okButtonEnabled = fileCopyOkButton.Visible = fileCopyOkButton.Enabled =
				false;

			this.Text = this.title = title;
			this.testReport = testReport;
			this.sourceRoot = sourceRoot;
			this.destinationRoot = destinationRoot;
			this.sourceDirs = sourceDirs;
			fileCopyProgressUpdate = new EventHandler(FileCopyProgressUpdate);
			fileCopyButtonUpdate = new EventHandler(FileCopyButtonUpdate);
			count = 0;
			abortCopying = false;

			workerThread = new Thread(new ThreadStart(WorkerThread));
			// The thread updates this form through Invoke, which needs the window handle.
			CreateHandle();
			// The thread starts before the constructor returns, so copying may begin before the
			// form is shown.
			workerThread.Start();
		}





		private void WorkerThread()
		{
			try
			{
				FileCopyProgressUpdate("Preparing, please wait...");

				int numDirs = sourceDirs.GetLength(0);
				// Example: "a" holding 2 files and subdir "b" with 1 file gives 1 + (2 + 1 + 1) =
				// 5.
				for (int i=0; i<numDirs; i++)
				{
					// 1 for root source dir of this file copy operation
					numberOfFilesAndDirs += 1
						+ GetNumberOfFilesAndDirs(sourceRoot + "\\" + sourceDirs[i]);
				}
				string status = "Found " + numberOfFilesAndDirs + " source files/dirs.";
				FileCopyProgressUpdate(status);
				testReport.Log(TestResult.Information, status);

				// first, ensure no destination directory exists
				for (int i=0; i<numDirs; i++)
				{
					// All deletions finish before any copy, because File.Copy without overwrite
					// throws if the target file exists.
					if (System.IO.Directory.Exists(destinationRoot + "\\" + sourceDirs[i]))
					{
						FileCopyProgressUpdate("Removing destination directory\r\n"
							+ sourceDirs[i]);
						testReport.Log(TestResult.Information,
							"Removing destination directory " + sourceDirs[i]);
						System.IO.Directory.Delete(destinationRoot + "\\" + sourceDirs[i],
							true);	// recursive delete
					}
				}

				// then, copy the source files
				for (int i=0; i<numDirs; i++)
				{
					RecursiveFileCopy(sourceRoot + "\\" + sourceDirs[i],
						destinationRoot + "\\" + sourceDirs[i]);
				}
			}
			catch (System.Exception ex)
			{
				// Any exception stops all remaining copying; finally then reports failure because
				// count is below the total.
				testReport.Log(TestResult.Failed, title + " failed: " + ex.Message);
			}
			catch	// should catch non-CLS compliant exceptions
			{
				testReport.Log(TestResult.Failed,
					title + " failed with a non-CLS compliant exception");
			}
			finally
			{
				// Abort is checked first, so an aborted run is never reported as done or failed.
				if (abortCopying)
				{
					FileCopyProgressUpdate("Operation aborted.\r\nPress OK to continue.");
					testReport.Log(TestResult.Information, "Copying operation aborted.");
				}
				else if (count == numberOfFilesAndDirs)
				{
					FileCopyProgressUpdate("Done.\r\nPress OK to continue.");
					testReport.Log(TestResult.Information, "Copying operation completed.");
				}
				else
				{
					FileCopyProgressUpdate(
						"Copying failed.\r\nExamine log for details.\r\nPress OK to continue.");
					testReport.Log(TestResult.Failed,
						"Copying operation failed. Examine log for details.");
				}

				// leave only OK button enabled
				FileCopyButtonUpdate(false, true);
			}
		}

		/// <summary>
		/// Counts everything nested below sourceDirectory at any depth, but not sourceDirectory
		/// itself.
		/// </summary>
		private int GetNumberOfFilesAndDirs(string sourceDirectory)
		{
			string[] filenames = System.IO.Directory.GetFiles(sourceDirectory);
			int numFiles = filenames.GetLength(0);

			string[] directories = System.IO.Directory.GetDirectories(sourceDirectory);
			int numDirectories = directories.GetLength(0);
			int numFilesAndDirectories = numFiles + numDirectories;

			for (int i=0; i<numDirectories; i++)
			{
				string dirName = directories[i];
				numFilesAndDirectories += GetNumberOfFilesAndDirs(dirName);
			}

			return numFilesAndDirectories;
		}

		private void RecursiveFileCopy(string sourceDirectory, string destinationDirectory)
		{
			if (abortCopying)
				return;	// stop recursion

			testReport.Log(TestResult.Information, "Creating directory " + destinationDirectory);
			// extract last directory name from destination path
			string dirName = destinationDirectory.Substring(
				1 + destinationDirectory.LastIndexOfAny(new char[] { '\\', '/' }));
			// Example: "\d\x\y" gives "y".
			FileCopyProgressUpdate("Creating directory\r\n" + dirName);
			System.IO.Directory.CreateDirectory(destinationDirectory);
			// This increment matches the 1 counted for each root dir and each subdirectory in the
			// counting pass.
			count ++;

			string[] filenames = System.IO.Directory.GetFiles(sourceDirectory);
			int numFiles = filenames.GetLength(0);
			for (int i=0; i<numFiles; i++)
			{
				if (abortCopying)
					return;	// stop recursion

				string SourceName = filenames[i];
				// extract the filename from fully qualified path
				string filename = filenames[i].Substring(
					1 + filenames[i].LastIndexOfAny(new char[] { '\\', '/' }));
				string DestName = destinationDirectory + "\\" + filename;
				testReport.Log(TestResult.Information, "Copying " + SourceName + " -> " + DestName);
				FileCopyProgressUpdate("Copying file\r\n" + filename);
				System.IO.File.Copy(SourceName, DestName);
				count ++;
			}
			// now recurse into directories in this directory
			string[] directories = System.IO.Directory.GetDirectories(sourceDirectory);
			int numDirectories = directories.GetLength(0);
			for (int i=0; i<numDirectories; i++)
			{
				string SourceName = directories[i];
				// this string indexing copies the string after
				// directory path, keeping the separator in front
				int prefixIndex = sourceDirectory.Length;
				// Example: sourceDirectory "\s\a" and subdir "\s\a\b" give Substring(5) = "\b",
				// appended to the destination path.
				string DestName = destinationDirectory
					+ directories[i].Substring(prefixIndex);
				RecursiveFileCopy(SourceName, DestName);
			}
		}


		private void fileCopyAbortButton_Click(object sender, System.EventArgs e)
		{
			FileCopyProgressUpdate("Aborting. Please wait...");
			// The flag is only read between steps, so a file copy already running finishes before
			// the worker stops.
			abortCopying = true;
		}

		private void fileCopyOkButton_Click(object sender, System.EventArgs e)
		{
			Close();	// exit the form
		}


		///////////////////////////////////////////////////////////////
		#region Progress updates
		private void FileCopyButtonUpdate(bool abortButtonEnabled, bool okButtonEnabled)
		{
			this.abortButtonEnabled = abortButtonEnabled;
			this.okButtonEnabled = okButtonEnabled;
			// Invoke blocks the worker until the UI handler has applied both flags.
			Invoke(fileCopyButtonUpdate);
		}
		private void FileCopyButtonUpdate(object sender, EventArgs e)
		{
			fileCopyAbortButton.Visible = fileCopyAbortButton.Enabled = abortButtonEnabled;
			fileCopyOkButton.Visible = fileCopyOkButton.Enabled = okButtonEnabled;
		}

		private void FileCopyProgressUpdate(string status)
		{
			// copy to member variable
			this.fcstatus = status;
			Invoke(fileCopyProgressUpdate);
		}

		private void FileCopyProgressUpdate(object sender, EventArgs e)
		{
			fileCopyProgressLabel.Text = fcstatus;
			// The total stays zero during the counting phase, so this guards against division by
			// zero.
			if (numberOfFilesAndDirs > 0)
			{
				// Integer percent for the bar's default 0 to 100 range, e.g. 3 of 5 gives 60.
				fileCopyProgressBar.Value = 100 * count / numberOfFilesAndDirs;
			}
			else
			{
				fileCopyProgressBar.Value = 0;
			}
		}
		#endregion

		#region Form Designer generated code
		private void InitializeComponent()
		{
			this.fileCopyProgressLabel = new System.Windows.Forms.Label();
			this.fileCopyProgressBar = new System.Windows.Forms.ProgressBar();
			this.fileCopyAbortButton = new System.Windows.Forms.Button();
			this.fileCopyOkButton = new System.Windows.Forms.Button();
			// 
			// fileCopyProgressLabel
			// 
			this.fileCopyProgressLabel.Location = new System.Drawing.Point(8, 8);
			this.fileCopyProgressLabel.Size = new System.Drawing.Size(192, 88);
			// 
			// fileCopyProgressBar
			// 
			this.fileCopyProgressBar.Location = new System.Drawing.Point(5, 96);
			this.fileCopyProgressBar.Size = new System.Drawing.Size(192, 20);
			// 
			// fileCopyAbortButton
			// 
			this.fileCopyAbortButton.Location = new System.Drawing.Point(120, 128);
			this.fileCopyAbortButton.Text = "Abort";
			this.fileCopyAbortButton.Click += new EventHandler(fileCopyAbortButton_Click);
			// 
			// fileCopyOkButton
			// 
			this.fileCopyOkButton.Location = new System.Drawing.Point(120, 128);
			this.fileCopyOkButton.Text = "OK";
			this.fileCopyOkButton.Click += new EventHandler(fileCopyOkButton_Click);
			// 
			// FileCopyProgressForm
			// 
			this.ClientSize = new System.Drawing.Size(202, 159);
			this.ControlBox = false;
			this.Controls.Add(this.fileCopyOkButton);
			this.Controls.Add(this.fileCopyAbortButton);
			this.Controls.Add(this.fileCopyProgressBar);
			this.Controls.Add(this.fileCopyProgressLabel);
			this.Location = new System.Drawing.Point(16, 68);
			this.Text = "Copying files";
		}
		#endregion


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}



}
