/*
 * Runs the DiskPerformance program as a separate Mono process against a small tmpfs mounted as its
 * "SD Card" volume, then checks its exit code, console output and log file. NewDir creates a
 * uniquely named folder and mounts the card. Run copies the executable into it with either the
 * shipped config or a generated one listing the given tests. Remove unmounts and deletes the
 * folder, and each test pairs NewDir with Remove in a finally block so the mount never outlives
 * the test. Shell fails the test whenever mount or umount exits non-zero, so the tests need the
 * rights to run both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Tools
{
    /// <summary>The DiskPerformance console program, run on a volume folder from its config.</summary>
    public class DiskPerformanceTests
    {
        /// <summary>
        /// Folder of the DiskPerformance assembly the tests reference; the executable, its config
        /// and its native libraries are taken from here.
        /// </summary>
        static string BinDir => Path.GetDirectoryName(typeof(DiskPerformance.DiskPerformanceToolsCs).Assembly.Location);

        /// <summary>Runs DiskPerformance.exe in a new folder holding an "SD Card" volume folder and the given test lines (none: its config as shipped).</summary>
        static (int exit, string output, string log) Run(string dir, params string[] tests)
        {
            File.Copy(Path.Combine(BinDir, "DiskPerformance.exe"), Path.Combine(dir, "DiskPerformance.exe"));
            // The generated config logs to perf.log in the folder, points SD root and volume at
            // the card folder, leaves the CF and USB roots empty, and numbers the tests Test0,
            // Test1 and so on in the order given.
            if (tests.Length == 0) File.Copy(Path.Combine(BinDir, "DiskPerformance.exe.config"), Path.Combine(dir, "DiskPerformance.exe.config"));
            else File.WriteAllText(Path.Combine(dir, "DiskPerformance.exe.config"),
                "<configuration><appSettings>" +
                "<add key=\"LogFile\" value=\"perf.log\" /><add key=\"SDRoot\" value=\"SD Card/\" /><add key=\"SDVolume\" value=\"SD Card\" />" +
                "<add key=\"CFRoot\" value=\"\" /><add key=\"USBRoot\" value=\"\" />" +
                string.Concat(tests.Select((t, i) => "<add key=\"Test" + i + "\" value=\"" + t + "\" />")) +
                "</appSettings></configuration>");
            var psi = new ProcessStartInfo("mono", "DiskPerformance.exe")
            {
                UseShellExecute = false, WorkingDirectory = dir,
                RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true
            };
            // Lets Mono map Windows-style paths and letter case onto the Linux file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The copied executable loads its assemblies and native libraries from BinDir without
            // their being copied.
            psi.EnvironmentVariables["MONO_PATH"] = BinDir;
            psi.EnvironmentVariables["LD_LIBRARY_PATH"] = BinDir;
            using (var p = Process.Start(psi))
            {
                // Standard error is drained in the background while standard output is read to the
                // end; reading one after the other could block once the program filled the unread
                // pipe.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // Fails after two minutes instead of hanging the test run.
                Assert.True(p.WaitForExit(120000), "DiskPerformance did not end");
                string log = Path.Combine(dir, "perf.log");
                // A missing log becomes empty text, so Contains checks fail instead of throwing.
                return (p.ExitCode, output + err.Result, File.Exists(log) ? File.ReadAllText(log) : "");
            }
        }

        /// <summary>A new folder holding "SD Card", a small card (a tmpfs, 2 MB unless given), so no test can fill this machine's disk.</summary>
        static string NewDir(string size = "2m")
        {
            string dir = Path.Combine(Path.GetTempPath(), "diskperf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "SD Card"));
            // The size uses mount's own notation, such as 2m or 16m.
            Shell("mount", "-t tmpfs -o size=" + size + " tmpfs \"" + Path.Combine(dir, "SD Card") + "\"");
            return dir;
        }

        static void Remove(string dir)
        {
            // Unmounting first leaves an empty mount point for Delete, so it does not descend into
            // the card.
            Shell("umount", "\"" + Path.Combine(dir, "SD Card") + "\"");
            Directory.Delete(dir, true);
        }

        static void Shell(string command, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(command, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, command + " " + args + " failed");
            }
        }

        [Fact]
        public void FormatsTheVolumeAndWritesTheConfiguredShareOfItsFreeSpace()
        {
            string dir = NewDir(), card = Path.Combine(dir, "SD Card");
            try
            {
                // A file written before the run shows whether Format really empties the volume.
                File.WriteAllText(Path.Combine(card, "old.txt"), "old");
                // 99 % of 2048 KB less the 100 KB margin is 481 buffers of 4 KB, 120 in each of 4 intervals.
                var r = Run(dir, "Format", "WriteUntillDiskFull,FileStream,4096,4,1,0,1,99", "WriteUntillDiskFull,Win32,4096,4,1,1,0,99");

                Assert.Equal(0, r.exit);
                Assert.Contains("Format(SD Card) succeded!", r.log);
                // Each write test must log 4 × 120 × 4096 = 1966080 bytes; the 481st buffer drops
                // out when 481 buffers are split into 4 equal intervals.
                Assert.Equal(2, Regex.Matches(r.log, "Total: 1966080 bytes").Count);
                // An empty card shows old.txt is gone and neither test left data behind.
                Assert.Empty(Directory.GetFileSystemEntries(card));
            }
            finally { Remove(dir); }
        }

        [Fact]
        public void TheShippedConfigWritesAndTimesDataInEachWriteTestOnTheReadmesVolume()
        {
            string dir = NewDir("16m");
            // A 16 MB card gives the shipped config room; each of its three write tests must
            // report a non-zero total.
            try { Assert.Equal(3, Regex.Matches(Run(dir).output, "Total: [1-9][0-9]* bytes").Count); }
            finally { Remove(dir); }
        }

        [Fact]
        public void MalformedTestLinesAreReportedAndAShareAbove99StopsTheProgram()
        {
            string dir = NewDir();
            try
            {
                // Order matters: the unknown test and unknown File API lines come before the share
                // of 100, which stops the program so the Format after it never starts.
                var r = Run(dir, "Bogus", "WriteUntillDiskFull,Bogus,512,1,1,0,0,1", "WriteUntillDiskFull,FileStream,512,1,1,0,0,100", "Format");

                Assert.Contains("Unknown test: Bogus", r.log);
                Assert.Contains("Unknown File API: Bogus", r.output);
                Assert.Contains("Disk Usage percentage argument > 99", r.output);
                Assert.NotEqual(0, r.exit);
                Assert.DoesNotContain("Format(SD Card) started", r.output);
            }
            finally { Remove(dir); }
        }
    }
}
