/*
 * Exercises the AC97 register viewer and the BIST and StartPDATest launchers. The AC97 test and
 * the missing-file BIST test build the forms in this process and call their private handlers
 * through reflection. The other two copy a launcher with its native libraries into a fresh temp
 * folder, run it under Mono, and watch /proc for the processes it starts. Each of those ends in
 * KillAll, which stops every process whose command line names its folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Tools
{
    /// <summary>The AC97 register viewer and the two launchers, run as a user runs them.</summary>
    public class LauncherTests
    {
        /// <summary>
        /// Reads a private instance field, such as a designer-made control, by name; a wrong name
        /// throws.
        /// </summary>
        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Invokes a private event handler with the form as sender and EventArgs.Empty, as a click
        /// would.
        /// </summary>
        static void Call(object o, string name) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { o, EventArgs.Empty });

        [Fact]
        public void Ac97WritesRegistersAndReadsThemBack()
        {
            using (var form = new AC97.Form1())
            {
                var boxes = new[] { 1, 2, 3, 4 }.Select(i => (TextBox)Field(form, "textBox" + i)).ToArray();
                Assert.All(boxes, b => Assert.Equal("0000", b.Text));
                string[] values = { "8000", "001F", "0404", "0A0A" };
                for (int i = 0; i < 4; i++) boxes[i].Text = values[i];
                // button2 writes the four boxes; clearing them and pressing button1 proves the
                // values come back from the register, not from the boxes.
                Call(form, "button2_Click");
                foreach (var b in boxes) b.Text = "";
                Call(form, "button1_Click");
                Assert.Equal(values, boxes.Select(b => b.Text).ToArray());

                // Choosing another register reads that one; an invalid hex value keeps Write disabled.
                var combo = (ComboBox)Field(form, "comboBox1");
                // After this the first box shows 001F, the value written from the second box
                // above.
                combo.SelectedIndex = 2;
                Assert.Equal("001F", boxes[0].Text);
                boxes[0].Text = "12G4";
                Assert.False(((Button)Field(form, "button2")).Enabled);
            }
        }

        [Fact]
        public void BistListsMissingFiles()
        {
            using (var form = new BIST.BISTForm())
            {
                // Neither file is where this form looks, so the label names each one.
                Call(form, "BISTLoaded");
                string text = ((Label)Field(form, "label1")).Text;
                Assert.Contains("BuiltInSelfTestGui.exe not found", text);
                Assert.Contains("BuiltInSelfTest.dll not found", text);
            }
        }

        [Fact]
        public void BistStartsTheGuiWhenAllFilesAreThere()
        {
            string dir = CopyPrograms("BIST.exe");
            // A copy of the launcher gives a runnable program under the GUI's name; the DLL only
            // has to exist, so an empty file does.
            File.Copy(Path.Combine(dir, "BIST.exe"), Path.Combine(dir, "BuiltInSelfTestGui.exe"));
            File.WriteAllText(Path.Combine(dir, "BuiltInSelfTest.dll"), "");
            const string calib = "/Flash Disk/BKAPPS/BasicEnv/Dsp/calib.bin";
            // The calibration file is created only if missing and deleted only if this test
            // created it, so an existing one is left alone.
            bool made = !File.Exists(calib);
            if (made) { Directory.CreateDirectory(Path.GetDirectoryName(calib)); File.WriteAllText(calib, ""); }
            try
            {
                // The launcher closes itself after starting the GUI, which then runs on its own.
                using (var launcher = Start(dir, "BIST.exe"))
                    Assert.True(launcher.WaitForExit(30000), "the launcher did not close");
                Assert.True(WaitForProcess(Path.Combine(dir, "BuiltInSelfTestGui.exe")), "the GUI was not started");
            }
            finally
            {
                if (made) File.Delete(calib);
                // Stops the GUI copy, which keeps running after the launcher exits.
                KillAll(dir);
            }
        }

        [Fact]
        public void StartPdaTestStartsPdaTestFromItsFolderAndCloses()
        {
            string dir = CopyPrograms("StartPDATest.exe", "BIST.exe");
            // The renamed BIST.exe gives the launcher a program named PDA-Test.exe to start from
            // its folder.
            File.Move(Path.Combine(dir, "BIST.exe"), Path.Combine(dir, "PDA-Test.exe"));
            try
            {
                using (var launcher = Start(dir, "StartPDATest.exe"))
                {
                    Assert.True(WaitForProcess(Path.Combine(dir, "PDA-Test.exe")), "PDA-Test.exe was not started");
                    Assert.True(launcher.WaitForExit(30000), "the launcher did not close after its progress dots");
                }
            }
            finally { KillAll(dir); }
        }

        static string BinDir => Path.GetDirectoryName(typeof(BIST.BISTForm).Assembly.Location);

        static string CopyPrograms(params string[] names)
        {
            string dir = Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Copies the named programs plus every lib*.so native library from BinDir, since the
            // programs run from the new folder.
            foreach (var f in names.Concat(Directory.GetFiles(BinDir, "lib*.so").Select(Path.GetFileName)))
                File.Copy(Path.Combine(BinDir, f), Path.Combine(dir, f));
            return dir;
        }

        static Process Start(string dir, string exe)
        {
            // The path is quoted for mono's argument line, and the new folder is also the working
            // folder.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\"") { UseShellExecute = false, WorkingDirectory = dir };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        static string[] CommandLines() =>
            Directory.GetDirectories("/proc").Select(p => { try { return File.ReadAllText(p + "/cmdline"); } catch { return ""; } }).ToArray();

        static bool WaitForProcess(string path)
        {
            // Polls every 200 ms for up to 150 tries, about 30 s; the sleep sits in the loop's
            // step, so a match on the first scan returns at once.
            for (int i = 0; i < 150; i++, Thread.Sleep(200))
                if (CommandLines().Any(c => c.Contains(path))) return true;
            return false;
        }

        static void KillAll(string dir)
        {
            foreach (var p in Directory.GetDirectories("/proc"))
            {
                string c;
                try { c = File.ReadAllText(p + "/cmdline"); } catch { continue; }
                // Only numeric /proc entries are processes; a failed Kill, such as on a process
                // already gone, is ignored. The unique folder name keeps other processes out of
                // the match.
                if (c.Contains(dir) && int.TryParse(Path.GetFileName(p), out int pid))
                    try { Process.GetProcessById(pid).Kill(); } catch { }
            }
        }
    }
}
