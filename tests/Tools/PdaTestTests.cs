/*
 * Tests PDA-Test's main form and PCB-ID form in this process, reaching their private members
 * through reflection. NewMain resets the static Global settings every test shares and returns a
 * main form with an empty Tests array. CreateTestList fills that array from \temp\testlist.txt or,
 * when the file is missing, writes a default list there. TempFolder wraps each test so the list
 * and the \temp folder are left as they were, and tests that change registry values remove
 * afterwards any keys they had to create. The last tests run real test methods and read results
 * from the on-screen log and \temp\testlog.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PDA_Test;
using PRIROLOR.BasicEnv.Hardware;
using Xunit;

namespace Tests.Tools
{
    /// <summary>PDA-Test: its test list, the production login and a test run on the stand-ins.</summary>
    public class PdaTestTests
    {
        const string GlobalList = @"\temp\testlist.txt";

        /// <summary>
        /// Field reads and Call invokes a private instance member by name, Call returning the
        /// method's result; a wrong name throws.
        /// </summary>
        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        static CheckBox Check(frmMain form, string name) => (CheckBox)Field(form, name);

        /// <summary>A main form as its Load leaves it before the test list: no tab pages, an empty list of tests.</summary>
        static frmMain NewMain(string boardType)
        {
            // Global holds static state, so every setting a run can change is reset before a new
            // form is built.
            Global.TestMode = "";
            Global.DebugMode = false;
            Global.LoopAll = false;
            Global.StopMode = Global.StopModes.Stop;
            Global.BoardType = boardType;
            Global.NextMessage = 0;
            var form = new frmMain();
            ((TabControl)Field(form, "tabSetup")).TabPages.Clear();
            // The 18-slot array takes its element type from the field itself, so the test needs no
            // access to that type.
            var field = typeof(frmMain).GetField("Tests", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(form, Array.CreateInstance(field.FieldType.GetElementType(), 18));
            return form;
        }

        /// <summary>
        /// A test counts as listed when its Visible field is true; names come back in Tests array
        /// order.
        /// </summary>
        static string[] VisibleTests(frmMain form) =>
            ((Array)Field(form, "Tests")).Cast<object>()
                .Where(t => (bool)t.GetType().GetField("Visible").GetValue(t))
                .Select(t => (string)t.GetType().GetField("Name").GetValue(t)).ToArray();

        /// <summary>\temp as on the device, with no test list in it; what was there before is put back.</summary>
        sealed class TempFolder : IDisposable
        {
            /// <summary>
            /// Field initialisers run before the constructor body, so made and hadList record the
            /// state before \temp is created and the list deleted.
            /// </summary>
            readonly bool made = !Directory.Exists(@"\temp");
            /// <summary>
            /// A fresh temp file that receives a copy of an existing list and is deleted on
            /// Dispose.
            /// </summary>
            readonly string saved = Path.GetTempFileName();
            readonly bool hadList = File.Exists(GlobalList);

            public TempFolder()
            {
                Directory.CreateDirectory(@"\temp");
                if (hadList) File.Copy(GlobalList, saved, true);
                File.Delete(GlobalList);
            }

            public void Dispose()
            {
                // Closes the log file a run may have opened and marks it closed, so the next test
                // starts without it.
                if (Global.LogFile != null) Global.LogFile.Close();
                Global.LogFileOpen = false;
                File.Delete(GlobalList);
                // The saved list is copied back only if one existed; \temp is removed only if this
                // object made it.
                if (hadList) File.Copy(saved, GlobalList);
                File.Delete(saved);
                if (made) Directory.Delete(@"\temp", true);
            }
        }

        [Fact]
        public void MissingTestListIsWrittenWithTheServiceTests()
        {
            using (new TempFolder())
            using (var form = NewMain("Type2250"))
            {
                // With no list present, CreateTestList falls back to the service set and writes it
                // out.
                Call(form, "CreateTestList");

                Assert.Equal("Service", Global.TestMode);
                Assert.Equal(new[] { "Supplies", "PCBID", "Keys", "Display", "Touchpad", "Tracking", "Lights", "Battery",
                    "Clock", "CF card", "SD card", "USB", "Headphone", "Mic" }, VisibleTests(form));
                // Supplies is listed and checked; CF card is listed but left unchecked.
                Assert.True(Check(form, "checkSupplies").Checked);
                Assert.False(Check(form, "checkCFcard").Checked);
                // Camera and LAN are 2270 tests; the list written is read back the same way at the next start.
                string list = File.ReadAllText(GlobalList);
                Assert.Contains("TestMode=Service", list);
                Assert.Contains("Mic;-", list);
                Assert.DoesNotContain("LAN", list);
                Assert.DoesNotContain("Camera", list);
            }
        }

        [Fact]
        public void TestListSetsStopTestAndDebugModeAndTheTests()
        {
            using (new TempFolder())
            using (var form = NewMain("Type2250"))
            {
                // The lines use ;, =, : and , as separators, with spaces allowed, plus a # line, a
                // line behind // and OK as a value; the asserts below show how each is taken.
                File.WriteAllLines(GlobalList, new[] { "# PCB production", "StopMode;Ignore errors", "TestMode = ProductionBK",
                    "DebugMode:+", "Keys;+", "// Clock;+", "CF card,-", "LAN=OK" });
                Call(form, "CreateTestList");

                // "Ignore errors" selects the Ignore stop mode both on the form and in Global.
                Assert.True(((RadioButton)Field(form, "radioIgnoreErrors")).Checked);
                Assert.Equal(Global.StopModes.Ignore, Global.StopMode);
                Assert.Equal("ProductionBK", Global.TestMode);
                Assert.True(Global.DebugMode);
                // Debug mode also checks the serial option.
                Assert.True(Check(form, "checkSerial").Checked);
                // Debug mode also lets the 2270-only LAN test in on this 2250.
                Assert.Equal(new[] { "Keys", "CF card", "LAN" }, VisibleTests(form));
                Assert.True(Check(form, "checkKeys").Checked);
                Assert.False(Check(form, "checkCFcard").Checked);
                Assert.True(Check(form, "checkLAN").Checked);
                // The Clock line behind // leaves Clock neither listed nor checked.
                Assert.False(Check(form, "checkClock").Checked);
            }
        }

        class UnreadPcb : IPcbInfo
        {
            /// <summary>
            /// Reports I2CReadError as its status, with fixed values for the rest.
            /// </summary>
            public PcbInfoStatus Status => PcbInfoStatus.I2CReadError;
            public int Manufacturer => 0;
            public string PartNo => "ZD0872";
            public int VersionNoPcb => 12;
            public int VersionNoMount => 1;
            public DateTime ProgrammingDate => new DateTime(2008, 1, 1);
            public int OraclePONo => 0;
            public int OraclePORelease => 0;
            public string SupplierID => "";
            public int SupplierBatch => 0;
            public int UniquePcbNo => 0;
            public byte[] raw => new byte[32];
        }

        [Fact]
        public void ProductionLoginRefusesAWrongPassword()
        {
            using (new TempFolder())
            using (var form = new frmPCBID())
            {
                Global.TestMode = "ProductionBK";
                Global.DebugMode = false;
                // NextMessage starts at zero so the log check below sees only this run's messages.
                Global.NextMessage = 0;
                bool refused = false;
                // CheckPCBInfo shows modal dialogs whose message loops still fire this Windows
                // Forms timer, so every 100 ms it acts as the operator.
                var operatorHand = new Timer { Interval = 100 };
                operatorHand.Tick += (s, e) =>
                {
                    // OpenForms is copied first because closing a form while enumerating the live
                    // collection would change it.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (f is InputBox)
                        {
                            ((TextBox)Field(f, "txtInput")).Text = "not the password";
                            ((Button)Field(f, "btnOK")).PerformClick();
                        }
                        else if (f.Text == "Updating EEPROM")
                        {
                            // A window titled "Updating EEPROM" after the wrong password counts as
                            // the refusal; closing it lets CheckPCBInfo return.
                            refused = true;
                            f.Close();
                        }
                    }
                };
                operatorHand.Start();
                // The board's EEPROM copy is unreadable, so the production test wants to rewrite it.
                bool ok = (bool)Call(form, "CheckPCBInfo", new UnreadPcb(), "PDA", 3952u, false, false);
                // Stopped at once so it cannot act on forms of later tests.
                operatorHand.Stop();

                // The refusal must leave the result false, with neither the password nor the
                // EEPROM update marked as done.
                Assert.False(ok);
                Assert.True(refused, "no 'Password not correct' message");
                Assert.Contains("- Incorrect password entered", Global.LogMessages.Take(Global.NextMessage));
                Assert.False((bool)Field(form, "PasswordOK"));
                Assert.False((bool)Field(form, "EEPROMUpdated"));
            }
        }

        [Fact]
        public void ClockTestRunsOnTheStandInClockWithResultsInTheLog()
        {
            // The run saves and restores the idle timeout in the registry; keys it makes are removed after.
            string made = new[] { "System", @"System\CurrentControlSet", @"System\CurrentControlSet\Control",
                @"System\CurrentControlSet\Control\Power", @"System\CurrentControlSet\Control\Power\Timeouts" }
                .FirstOrDefault(k => Registry.LocalMachine.OpenSubKey(k) == null);
            // made is the outermost missing key on the Timeouts path, so deleting its tree in
            // finally removes exactly the keys the run created; null means all existed and nothing
            // is deleted.
            try
            {
                using (new TempFolder())
                using (var form = NewMain("Type2270"))
                {
                    new Global();
                    // Only Clock is listed, with Ignore as stop mode, so the run is the clock test
                    // alone.
                    File.WriteAllLines(GlobalList, new[] { "StopMode;Ignore", "Clock;+" });
                    Call(form, "CreateTestList");
                    // Calling the Test button's click handler directly runs the whole list before
                    // it returns.
                    Call(form, "btnTest_Click", form, EventArgs.Empty);

                    var log = ((ListBox)Field(form, "listLog")).Items.Cast<string>().ToList();
                    Assert.Contains("Testing clock ...", log);
                    Assert.Contains(log, l => l.StartsWith("- Clock duration: "));
                    Assert.Equal("All tests passed", log.Last());
                    // The same results reach testlog.txt in \temp, which goes only when TempFolder
                    // removes a \temp it made.
                    Assert.Contains("- Clock duration: ", File.ReadAllText(@"\temp\testlog.txt"));
                }
            }
            finally
            {
                // false: no error if the tree is already gone.
                if (made != null) Registry.LocalMachine.DeleteSubKeyTree(made, false);
            }
        }

        [Fact]
        public void LightsTestLeavesTheKeypadLightsAsItFoundThem()
        {
            // The backlight values the test saves and restores; keys made here are removed after.
            string made = new[] { "ControlPanel", @"ControlPanel\BackLight" }
                .FirstOrDefault(k => Registry.CurrentUser.OpenSubKey(k) == null);
            try
            {
                // Known starting values, so the check after the run shows whether they were
                // restored.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"ControlPanel\BackLight"))
                {
                    key.SetValue("ACTimeout", 60);
                    key.SetValue("BatteryTimeout", 30);
                    key.SetValue("OnLevel", new byte[] { 124, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, RegistryValueKind.Binary);
                    key.SetValue("KeypadLedsAlwaysOff", 0);
                }
                using (new TempFolder())
                using (var form = NewMain("Type2270"))
                {
                    new Global();
                    // One cycle of the lights, as in the remote mode.
                    Global.LoopAll = true;
                    Assert.True((bool)Call(form, "TestLights"));

                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"ControlPanel\BackLight"))
                    {
                        // Both values must be back as set before the run.
                        Assert.Equal(60, key.GetValue("ACTimeout"));
                        Assert.Equal(0, key.GetValue("KeypadLedsAlwaysOff"));
                    }
                }
            }
            finally
            {
                // LoopAll is static, so it is reset even when the test fails, before other tests
                // read it.
                Global.LoopAll = false;
                if (made != null) Registry.CurrentUser.DeleteSubKeyTree(made, false);
            }
        }
    }
}
