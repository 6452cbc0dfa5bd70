using System;
using System.Collections;
using System.IO;
using System.Linq;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the logging SLM template.</summary>
    public class LoggingStartTests : InstrumentTest
    {
        [Fact]
        public void LoggingSLMLoadsAndLogsBehindTheLicenceCheck()
        {
            int[] r = (int[])InInstrument("Logging", "Log");
            Assert.Equal(0, r[0]);
            Assert.InRange(r[1], 55, 70);
            Assert.InRange(r[2], 1, 1000);
            Assert.Equal(1, r[3]);
            Assert.Equal(r[1], r[4]);
            Assert.InRange(r[5], 7000, 9000);            // the profile view's graph: the recording's 80 dB (LACeq, dB100) logged
            Assert.InRange(r[6], 7000, 9000);            // the overview view's parameter: the first interval's maximum
        }

        /// <summary>
        /// Starts (refused at the licence check), logs 65 s of 1 s intervals behind it (past the minute save), pauses
        /// and saves: logged intervals when refused, profile entries, overview values set, projects added, entries
        /// of the saved project's logging recording, the first level of the profile view's graph and the first maximum of the overview view.
        /// </summary>
        public int[] Log(string root)
        {
            PowerOn(root);
            CommandDispatcher keys = Keys;
            Model model = Model;
            int step = 0, profiled = 0, overviewed = 0, projects = 0, refused = -1, logged = 0, overview = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    IParameterTimeHistory profile = (IParameterTimeHistory)model.OutputParameters["LACeq-Profile"];
                    switch (step)
                    {
                        case 0: keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = profile.NumberEntries;
                            StartBehindLicenceCheck();
                            step++; t = DateTime.Now; break;
                        case 2:
                            if (DateTime.Now > t.AddSeconds(65))
                            {
                                keys.PutCommand("PauseContinue"); step++; t = DateTime.Now;
                                overview = ((short[])model.OutputParameters["LoggingOverview"].Value).Count(v => v != 0);
                            }
                            break;
                        case 3:
                            if (DateTime.Now > t.AddSeconds(1))
                            {
                                logged = profile.NumberEntries;
                                Tab(1); step++; t = DateTime.Now;   // the profile
                            }
                            break;
                        case 4: if (DateTime.Now > t.AddSeconds(2)) { profiled = ((short[])Field(((ArrayList)Field(Panel(), "graphs"))[0], "yValues"))[0]; Tab(2); step++; t = DateTime.Now; } break;   // the overview
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { overviewed = ((short[])((IParameter[])Field(Panel(), "parameters"))[0].Value)[5]; projects = model.CurrentJob.Projects.Count; keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 6: if (DateTime.Now > t.AddSeconds(3)) return true; break;
                    }
                    return false;
                }, 120);
            IStorageRecording recording = model.CurrentProject == null ? null : model.CurrentProject.StorageFolder.GetRecording("LoggingData");
            return new int[] { refused, logged, overview, model.CurrentJob.Projects.Count - projects, recording == null ? -1 : Entries(recording), profiled, overviewed };
        }

        /// <summary>Number of entries in a saved recording, read back the way the program reads one.</summary>
        private static int Entries(IStorageRecording recording)
        {
            IStorageOpenRecording open = (IStorageOpenRecording)recording.Open(FileAccess.Read);
            try
            {
                long oldest, newest;
                open.Rewind();
                if (open.GetTimes(out oldest, out newest)) return 0;
                int n = 1;
                while (!open.NextRecord()) n++;
                return n;
            }
            finally { open.Close(); }
        }

        /// <summary>Taps the measurement page's tab of the view of that index.</summary>
        void Tab(int view) { ((CppLabel[])Field(DisplayManager.MainView.MainForm.ViewTabPanel, "myLabels"))[view].InvokeClick(1, 1); }

        /// <summary>The first panel controller of the view that the measurement page shows.</summary>
        static object Panel() { return ((ArrayList)Field(PageController.CurrentPageController.CurrentViewController, "controllers"))[0]; }
    }
}
