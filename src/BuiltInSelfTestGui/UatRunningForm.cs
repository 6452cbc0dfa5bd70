/*
 * Runs the enabled test cases of a suite in repeated loops on a worker thread while this form
 * shows the progress. The constructor subscribes to the report's OnTestFailed to count errors,
 * creates the window handle and starts the thread. The worker changes labels and buttons through
 * Invoke, each time passing the target and value in shared fields set just before the call. The
 * Abort button only sets a flag that the loops check and that tests can poll through
 * AbortCallback. At the end the Abort button is hidden and the OK button, which closes the form,
 * is shown in its place.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Form that shows the unattended testing status
	/// </summary>
	sealed class UatRunningForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// A value of -1 means loop forever.
		/// </summary>
		private int nLoops;
		/// <summary>
		/// Incremented by OnTestFailed on the thread that calls Log, here the worker thread.
		/// </summary>
		private int nErrors;
		/// <summary>
		/// A value of -1 means no error limit.
		/// </summary>
		private int nMaxErrors;

		private ITestSuite testSuite;
		TestReport testReport;
		System.Threading.Thread workerThread;

		/// <summary>
		/// Set by the Abort button on the UI thread and read by the worker loops and by
		/// AbortCallback.
		/// </summary>
		bool abortTesting;

		//
		// Label update
		//
		EventHandler updateLabel;
		/// <summary>
		/// Target and text for the next UpdateLabel; Invoke returns only after UpdateLabel has run,
		/// so a following UpdateUI cannot overwrite them too early.
		/// </summary>
		Label l;
		private Label loopNumberLabel;
		private Button uatAbortButton;
		private Label uatStatus1Label;
		private Button uatOkButton;
		private Label uatStatus2Label;
		string s;

		//
		// Button update
		//
		EventHandler updateButton;
		/// <summary>
		/// Target and state for the next UpdateButton, handed over the same way as l and s.
		/// </summary>
		Button	m_but;
		bool	m_enable;

		//
		// Constructor/Destructor
		//
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="testSuite">the BIST test suite</param>
		/// <param name="testReport">current test report</param>
		/// <param name="nLoops">number of loops, -1 loops infinitely</param>
		/// <param name="nMaxErrors">max. number of errors, -1 means no limit</param>
		public UatRunningForm(ITestSuite testSuite, TestReport testReport, int nLoops, int nMaxErrors)
		{
			InitializeComponent();
			//
			// Initialization
			//
			uatStatus1Label.Text = string.Empty;
			// Clears the designer placeholder texts before the first update.
			uatStatus2Label.Text = string.Empty;
			loopNumberLabel.Text = string.Empty;
			numberOfErrorsLabel.Text = string.Empty;

			updateLabel = new EventHandler(UpdateLabel);
			updateButton = new EventHandler(UpdateButton);
			// Both buttons sit at the same position, so only one is shown at a time.
			uatAbortButton.Visible = uatAbortButton.Enabled = true;
			uatOkButton.Visible = uatOkButton.Enabled = false;

			this.testSuite = testSuite;
			this.testReport = testReport;
			// Subscribed before the thread starts so a failure in the first test is counted.
			this.testReport.OnTestFailed += new TestErrorHandler(OnTestFailed);
			this.nLoops = nLoops;
			this.nErrors = 0;
			this.nMaxErrors = nMaxErrors;
			abortTesting = false;
			workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(WorkerThread));
			// The thread updates this form through Invoke, which needs the window handle.
			CreateHandle();
			workerThread.Start();
		}

		private UatRunningForm()
		{
		}

		//
		// Executes in a worker thread
		//
		void WorkerThread()
		{
			UpdateUI(uatStatus1Label, "Testing in progress...");
			string s = "Unattended testing on " + Tools.GetDateTime();
			testReport.Log(TestResult.Started, s);
			bool looping = nLoops == -1;
			bool unlimtd = nMaxErrors == -1;
			int numberOfTests = testSuite.Count;
			AbortCallback doAbort = new AbortCallback(AbortTesting);
			// The limit test uses <=, so testing stops only after nErrors exceeds nMaxErrors, for
			// example with a limit of 2 the third error ends the run; the inner loop repeats the
			// test before each case.
			for (int loopct = 1; !abortTesting && (looping || loopct <= nLoops) && (unlimtd || nErrors <= nMaxErrors); loopct++)
			{
				testReport.Log(TestResult.Information, "Loop " + loopct);
				for (int testct = 0; !abortTesting && testct < numberOfTests && (unlimtd || nErrors <= nMaxErrors); testct++)
				{
					// Both counters are refreshed before every case, including disabled ones.
					UpdateUI(loopNumberLabel, "Loop " + loopct + (looping ? "  (looping infinitely)" : " of " + nLoops));
					UpdateUI(numberOfErrorsLabel, nErrors + " error" + ((nErrors != 1) ? "s" : "") + " so far "
						  + (unlimtd ? "(no error limit)" : "(max. is " + nMaxErrors + ")"));
					ITestCase testCase = testSuite[testct];
					if (testCase.Enabled)
					{
						UpdateUI(uatStatus2Label, testCase.Name);
						// doAbort lets a long test poll the abort flag while it runs.
						testCase.Run(testReport, doAbort);
					}
				}
			}
			testReport.Log(TestResult.Finished, "Unattended testing on " + Tools.GetDateTime());

			UpdateUI(numberOfErrorsLabel, "Total number of errors: " + nErrors);
			EnableButton(uatAbortButton, false);
			EnableButton(uatOkButton, true);

			// Abort takes precedence; the error-limit message appears only when a limit is set and
			// was exceeded.
			if (abortTesting)
				UpdateUI(uatStatus1Label, "Testing aborted.");
			else if (!unlimtd && nErrors > nMaxErrors)
				UpdateUI(uatStatus1Label, "Max. number of errors exceeded.");
			else
				UpdateUI(uatStatus1Label, "Testing finished.");

			UpdateUI(uatStatus2Label, "Press OK to continue.");
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			testReport.OnTestFailed -= new TestErrorHandler(OnTestFailed);
		}

		//
		// Button callback
		//
		private void uatAbortButton_Click(object sender, System.EventArgs e)
		{
			UpdateUI(uatStatus1Label, "Aborting tests. Please wait...");
			// The worker notices the flag at its next loop check, or earlier if the running test
			// polls doAbort.
			abortTesting = true;
		}

		//
		// Button callback
		//
		private void uatOkButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		//
		// Called on test failure
		//
		void OnTestFailed(Object obj, TestFailedEventArgs testError)
		{
			nErrors++;
		}

		/// <summary>
		/// Updates a label in this dialog
		/// </summary>
		/// <param name="lab">label to be updated</param>
		/// <param name="str">string to be displayed</param>
		void UpdateUI(Label lab, string str)
		{
			l = lab;
			s = str;
			Invoke(updateLabel);
		}

		void UpdateLabel(Object sender, EventArgs e)
		{
			l.Text = s;
		}

		// Enables/disables a button in this dialog
		void EnableButton(Button but, bool enable)
		{
			m_but = but;
			m_enable = enable;
			Invoke(updateButton);
		}

		void UpdateButton(Object sender, EventArgs e)
		{
			m_but.Visible = m_but.Enabled = m_enable;
		}

		/// <summary>
		/// The AbortCallback passed to every test case.
		/// </summary>
		private bool AbortTesting()
		{
			return abortTesting;
		}
		#region Windows Form Designer generated code
		private System.Windows.Forms.Label numberOfErrorsLabel;

		private void InitializeComponent()
		{
			this.loopNumberLabel = new System.Windows.Forms.Label();
			this.uatAbortButton = new System.Windows.Forms.Button();
			this.numberOfErrorsLabel = new System.Windows.Forms.Label();
			this.uatStatus1Label = new System.Windows.Forms.Label();
			this.uatOkButton = new System.Windows.Forms.Button();
			this.uatStatus2Label = new System.Windows.Forms.Label();
			// 
			// loopNumberLabel
			// 
			this.loopNumberLabel.Location = new System.Drawing.Point(8, 56);
			this.loopNumberLabel.Size = new System.Drawing.Size(200, 20);
			this.loopNumberLabel.Text = "loopNumber";
			// 
			// uatAbortButton
			// 
			this.uatAbortButton.Location = new System.Drawing.Point(69, 112);
			this.uatAbortButton.Text = "Abort";
			this.uatAbortButton.Click += new System.EventHandler(this.uatAbortButton_Click);
			// 
			// numberOfErrorsLabel
			// 
			this.numberOfErrorsLabel.Location = new System.Drawing.Point(8, 80);
			this.numberOfErrorsLabel.Size = new System.Drawing.Size(200, 20);
			this.numberOfErrorsLabel.Text = "numberOfErrors";
			// 
			// uatStatus1Label
			// 
			this.uatStatus1Label.Location = new System.Drawing.Point(8, 8);
			this.uatStatus1Label.Size = new System.Drawing.Size(200, 16);
			this.uatStatus1Label.Text = "uatStatus1";
			// 
			// uatOkButton
			// 
			this.uatOkButton.Location = new System.Drawing.Point(69, 112);
			this.uatOkButton.Text = "OK";
			this.uatOkButton.Click += new System.EventHandler(this.uatOkButton_Click);
			// 
			// uatStatus2Label
			// 
			this.uatStatus2Label.Location = new System.Drawing.Point(8, 24);
			this.uatStatus2Label.Size = new System.Drawing.Size(200, 20);
			this.uatStatus2Label.Text = "uatStatus2";
			// 
			// UatRunningForm
			// 
			this.ClientSize = new System.Drawing.Size(210, 143);
			this.ControlBox = false;
			this.Controls.Add(this.uatStatus2Label);
			this.Controls.Add(this.uatOkButton);
			this.Controls.Add(this.uatStatus1Label);
			this.Controls.Add(this.numberOfErrorsLabel);
			this.Controls.Add(this.uatAbortButton);
			this.Controls.Add(this.loopNumberLabel);
			this.Location = new System.Drawing.Point(12, 76);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Unattended testing";

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion
	}
	/// <summary>
	/// Delegate of test error events
	/// </summary>
	internal delegate void TestErrorHandler(Object obj, TestFailedEventArgs testError);
}
