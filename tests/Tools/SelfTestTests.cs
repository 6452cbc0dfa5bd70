/*
 * Exercises the self-test GUI through reflection, since its forms, handlers and fields are not
 * public. The helpers reach private members by name, build a report bound to a live text box, and
 * close modal dialogs from a timer. One test changes the unattended suite through the setup form.
 * Another checks the error limit of an unattended run. The third runs a backup on folders that it
 * creates and removes again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Tools;
using Xunit;

namespace Tests.Tools
{
    /// <summary>The built-in self-test GUI on its test library.</summary>
    public class SelfTestTests
    {
        /// <summary>
        /// Covers every member kind, so the helpers work for private fields, handlers and
        /// constructors alike.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Gui = typeof(UatSetupForm).Assembly;

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
        /// <summary>
        /// Invokes a handler as if the control raised it, with the object itself as sender.
        /// </summary>
        static void Click(object o, string handler) => o.GetType().GetMethod(handler, Any).Invoke(o, new object[] { o, EventArgs.Empty });
        static object New(string type, params object[] args) =>
            Activator.CreateInstance(Gui.GetType("PRIROLOR.BasicEnv.Tools." + type), Any, null, args, null);

        /// <summary>A TestReport of the GUI writing into a text box of a live window.</summary>
        static object Report(out TextBox box)
        {
            var host = new Form();
            box = new TextBox();
            host.Controls.Add(box);
            // Reading Handle creates the native window, so the host is live before TestReport
            // receives it.
            var handle = host.Handle;
            return New("TestReport", host, box, "/no-card/cf", "/no-card/sd");
        }

        /// <summary>Closes the next dialog of type T once its control `button` is enabled.</summary>
        static void CloseWhenEnabled(string type, string button)
        {
            var timer = new Timer { Interval = 50 };
            // A WinForms timer ticks on the UI thread, so it keeps firing inside the modal loop of
            // ShowDialog; without it the dialog would block the test forever.
            timer.Tick += (s, e) =>
            {
                var f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == type);
                // Waiting for the button to be enabled means the form has finished its work; the
                // timer stops first so it never closes a later dialog.
                if (f != null && Field<Button>(f, button).Enabled) { timer.Stop(); f.Close(); }
            };
            timer.Start();
        }

        [Fact]
        public void OnlyTheInternalFrontendTestRunsUntilTheSetupFormSelectsOthers()
        {
            // The setup form edits this shared suite in place, so Enabled() reads the new state
            // after the form is disposed.
            ITestSuite suite = TestSuites.UnattendedTests;
            string[] Enabled() => Enumerable.Range(0, suite.Count).Select(i => suite[i]).Where(t => t.Enabled).Select(t => t.Name).ToArray();
            Assert.Equal(new[] { "FrontendTest" }, Enabled());

            using (var form = new UatSetupForm(suite))
            {
                Field<CheckBox>(form, "powerSuppliesCheckBox").CheckState = CheckState.Checked;
                Field<RadioButton>(form, "feExternal").Checked = true;
                Click(form, "uatSelectOkButton_Click");
            }
            Assert.Equal(new[] { "Power supplies", "FrontendExternalTest" }, Enabled());
        }

        /// <summary>
        /// Acts as both a suite of one and its only case: both indexers return itself.
        /// </summary>
        class FailingTest : ITestCase, ITestSuite
        {
            public int Runs;
            public string Name => "Failing";
            public bool Enabled { get; set; } = true;
            public int Count => 1;
            public ITestCase this[int index] => this;
            public ITestCase this[string name] => this;
            /// <summary>
            /// Runs is incremented before it is logged, so messages count from 1.
            /// </summary>
            public void Run(ITestReport report, AbortCallback abort) => report.Log(TestResult.Failed, "failure " + ++Runs);
        }

        [Fact]
        public void AnUnattendedRunStopsOnceTheErrorsExceedTheLimit()
        {
            var suite = new FailingTest();
            var report = Report(out var box);
            var form = (Form)New("UatRunningForm", suite, report, -1, 2);
            CloseWhenEnabled("UatRunningForm", "uatOkButton");
            form.ShowDialog();

            // With 2 errors allowed, only the third failure exceeds the limit, so the run stops
            // after three tries.
            Assert.Equal(3, suite.Runs);
            Assert.Equal("Max. number of errors exceeded.", Field<Label>(form, "uatStatus1Label").Text);
            Assert.Equal("failure 1\r\nfailure 2\r\nfailure 3\r\n", box.Text);
        }

        [Fact]
        public void BackUpCopiesTheDataFoldersIntoAFolderNamedBySerialAndTime()
        {
            string[] made = { "/Storage Card", "/Flash Disk", "/Flash Disk/2250Data", "/Flash Disk/License", "/Proc" };
            // Only folders missing beforehand are created, so cleanup removes only what the test
            // added.
            made = made.Where(d => !Directory.Exists(d)).ToArray();
            foreach (var d in made) Directory.CreateDirectory(d);
            string about = "/Proc/About.txt", kept = about + ".kept";
            if (File.Exists(about)) File.Move(about, kept);
            // A random folder name keeps the test's data apart from existing contents of 2250Data.
            string data = "/Flash Disk/2250Data/bist-" + Guid.NewGuid().ToString("N"), sub = data + "/sub";
            // This snapshot lets Except find the single folder that the backup adds.
            string[] before = Directory.GetDirectories("/Storage Card");
            try
            {
                File.WriteAllText(about, "Model:\tType 2250\r\nSerial number:\tTEST\t2512345\r\n");
                Directory.CreateDirectory(sub);
                File.WriteAllText(sub + "/a.txt", "measurement");

                var report = Report(out var box);
                CloseWhenEnabled("FileCopyProgressForm", "fileCopyOkButton");
                Gui.GetType("PRIROLOR.BasicEnv.Tools.Tools").GetMethod("BackUp").Invoke(null, new[] { report });

                string backup = Directory.GetDirectories("/Storage Card").Except(before).Single();
                // The name takes "Type2250" from the model line with its space dropped, and
                // 2512345 from the last field of the serial line.
                Assert.Matches(@"^Type2250-Backup-SN2512345-\d{8}-\d{6}$", Path.GetFileName(backup));
                string copy = backup + "/2250Data/" + Path.GetFileName(data) + "/sub/a.txt";
                Assert.Equal("measurement", File.ReadAllText(copy));
                Assert.True(Directory.Exists(backup + "/License"));
                Assert.DoesNotContain("failed", box.Text);
            }
            finally
            {
                foreach (var d in Directory.GetDirectories("/Storage Card").Except(before)) Directory.Delete(d, true);
                if (Directory.Exists(data)) Directory.Delete(data, true);
                File.Delete(about);
                if (File.Exists(kept)) File.Move(kept, about);
                // Reverse order deletes children before their parents; otherwise a parent deleted
                // recursively would make the child's Delete throw.
                foreach (var d in Enumerable.Reverse(made)) Directory.Delete(d, true);
            }
        }
    }
}
