/*
 * Collects test log entries, shows them in a text box and can also append them to log files on the
 * CF and SD cards. Log filters each entry by verbosity and builds the text in the shared field s.
 * It queues that text in pending, appends it to each enabled file, and then has the UI thread run
 * OutputString through control.Invoke to empty the queue into the text box. Both file names are
 * fixed in the constructor, so one instance appends to the same file pair for its whole lifetime.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Tools
{
    class TestReport : PRIROLOR.BasicEnv.Tools.ITestReport
    {
        /// <summary>
        /// Raised for every Failed entry with a non-null description, before the verbosity filter,
        /// so subscribers see failures even when they are not displayed.
        /// </summary>
        public event TestErrorHandler OnTestFailed;

        /// <summary>
        /// The last formatted entry; WriteLogFile reads it instead of taking a parameter, so it
        /// must be set before the file writes, and both happen under lock(this).
        /// </summary>
        string s;
        /// <summary>
        /// Text waiting for the UI thread; it has its own lock so OutputString never needs
        /// lock(this).
        /// </summary>
        StringBuilder pending = new StringBuilder();

        TextBox textBox;
        Control control;
        EventHandler outputString;
        string cfRoot;
        string sdRoot;
        string cfFilename;
        string sdFilename;

        bool logToCf;
        bool logToSd;
        bool logVerbose;

        public TestReport( Control control, TextBox textBox, string cfRoot, string sdRoot)
        {
            this.cfRoot = cfRoot;
            this.sdRoot = sdRoot;
            // Format is "\BistLog-SN<serial>-<yyyyMMdd-HHmmss>.txt"; it is computed once, so a new
            // file is only started by creating a new TestReport.
            string filenameRoot = "\\BistLog-SN" + Tools.GetSerialNumber() + "-" + Tools.GetDateTime() + ".txt";
            this.cfFilename = this.cfRoot + filenameRoot;
            this.sdFilename = this.sdRoot + filenameRoot;
            // All three switches start off and are changed only through the properties below.
            this.logToCf = false;
            this.logToSd = false;
            this.logVerbose = false;

            this.control = control;
            this.textBox = textBox;
            // One delegate is created here and reused for every Invoke in Log.
            outputString = new EventHandler(OutputString);
        }

        private TestReport()
        {
        }

        public void Log(TestResult testResult, string description)
        {
            // A null description does nothing at all: no event, no display and no file write.
            if (description == null)
                return;

            if (testResult == TestResult.Failed && OnTestFailed != null)
                OnTestFailed(this, new TestFailedEventArgs(description));

            // Outside verbose mode only Always and Failed entries are shown and logged;
            // Passed, Started, Finished, Information and Warning are dropped.
            if (!logVerbose)
            {
                if (testResult != TestResult.Always && testResult != TestResult.Failed)
                    return;
            }

            // The shared field s is built, queued for display and written under one lock, so log calls from
            // other threads cannot swap the text between these steps.
            lock (this)
            {
                // Only Started and Finished get a prefix, for example Started with "Backup"
                // becomes "Starting Backup\r\n".
                switch (testResult)
                {
                    case TestResult.Started:
                        s = "Starting " + description;
                        break;
                    case TestResult.Finished:
                        s = "Finished " + description;
                        break;
                    default:
                        s = description;
                        break;
                }

                // The test is made on description, but neither prefix changes the ending, so every
                // entry ends with exactly one added or existing line break.
                if (!description.EndsWith("\r\n"))
                    s += "\r\n";

                // The text is queued here and appended by the UI thread in the same order.
                lock (pending)
                    pending.Append(s);

                // Each enabled file gets its own append of the same text; a failed write is
                // reported by WriteLogFile and does not stop the other file or the display.
                if (logToCf)
                    WriteLogFile(cfFilename);
                if (logToSd)
                    WriteLogFile(sdFilename);
            }

            // Invoke runs outside the lock, so the UI thread is never waited on while the lock is held.
            control.Invoke(outputString);
        }

        public bool LogToCf
        {
            get
            {
                return logToCf;
            }
            set
            {
                // The card is checked only when logging is switched on; switching off always
                // succeeds, and a missing card throws and leaves the flag unchanged.
                if (value && !Directory.Exists(cfRoot))
                    throw new IOException("Compact Flash card not found");
                logToCf = value;
            }
        }

        public bool LogToSd
        {
            get
            {
                return logToSd;
            }
            set
            {
                if (value && !Directory.Exists(sdRoot))
                    throw new IOException("SD card not found");
                logToSd = value;
            }
        }

        public bool LogVerbose
        {
            get
            {
                return logVerbose;
            }
            set
            {
                logVerbose = value;
            }
        }

        /// <summary>
        /// Runs on the UI thread and takes the whole queue, so one call may show text from several
        /// Log calls and a later call may find the queue empty.
        /// </summary>
        private void OutputString(Object sender, EventArgs e)
        {
            string text;
            lock (pending)
            {
                text = pending.ToString();
                pending.Length = 0;
            }
            textBox.Text += text;
            // Once the text exceeds 5000 characters the oldest part is cut so 4800 remain, for
            // example 5100 characters lose their first 300.
            if (textBox.Text.Length > 5000)
                textBox.Text = textBox.Text.Remove(0, textBox.Text.Length - 4800);
            // The caret is moved to the end and scrolled into view so the newest entry stays
            // visible.
            textBox.SelectionStart = textBox.Text.Length;
            textBox.ScrollToCaret();
        }

        /// <summary>
        /// The file is opened in append mode and closed for every entry, so an entry is on the card
        /// as soon as Log returns.
        /// </summary>
        private void WriteLogFile(string filename)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(filename, true, Encoding.ASCII))
                {
                    writer.Write(s);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                // The error is shown in a message box on the thread that called Log instead of
                // being thrown out of Log.
                MessageBox.Show("Could not write to log file \"" + filename + "\"\n" + e.Message, "I/O error",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }
    }
}
