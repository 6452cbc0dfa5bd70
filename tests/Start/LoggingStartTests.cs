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
            Assert.Equal(r[7], r[8]);   // the saved project opened in the Viewer: its value panel holds the project's LAeq
            Assert.Equal(0, r[9]);      // and the Viewer's waiting page is gone: the project's status is shown
            Assert.Equal(r[1], r[10]);  // the profile view's graph: every logged interval, in the recording's range, at its level
        }

        /// <summary>
        /// Starts (refused at the licence check), logs 65 s of 1 s intervals behind it (past the minute save), pauses
        /// and saves: logged intervals when refused, profile entries, overview values set, projects added, entries
        /// of the saved project's logging recording, the first level of the profile view's graph and the first maximum of the
        /// overview view, the defined points of that graph (80 dB, within the logged intervals' times); then opens the saved project from the Explorer: LAeq when saved, the LAeq that the Viewer's first value panel holds and whether its waiting page is still shown.
        /// </summary>
        public int[] Log(string root)
        {
            PowerOn(root);
            CommandDispatcher keys = Keys;
            Model model = Model;
            int step = 0, profiled = 0, overviewed = 0, projects = 0, refused = -1, logged = 0, overview = 0, saved = 0, viewed = short.MinValue, waiting = -1, entries = -1, points = -1;
            DateTime t = DateTime.MaxValue, first = DateTime.MinValue, last = DateTime.MaxValue;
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
                                first = profile.Values(0).Time.ToLocalTime(); last = profile.Values(logged - 1).Time.ToLocalTime();
                                Tab(1); step++; t = DateTime.Now;   // the profile
                            }
                            break;
                        case 4:   // the profile reloads when the front end is not busy, retried every 2 s; then the overview
                            if (DateTime.Now > t.AddSeconds(2) && ((points = ProfilePoints(first, last, out profiled)) == logged || DateTime.Now > t.AddSeconds(20))) { Tab(2); step++; t = DateTime.Now; }
                            break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { overviewed = ((short[])((IParameter[])Field(Panel(), "parameters"))[0].Value)[5]; projects = model.CurrentJob.Projects.Count; keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 6:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            IStorageRecording recording = model.CurrentProject == null ? null : model.CurrentProject.StorageFolder.GetRecording("LoggingData");
                            entries = recording == null ? -1 : Entries(recording);
                            saved = Convert.ToInt32(model.OutputParameters["LACeq"].Value);
                            DisplayManager.MainView.ApplicationController.OnEnterExplorerPage(); step++; t = DateTime.Now; break;
                        case 7: if (DateTime.Now > t.AddSeconds(1)) { TapInExplorer(model.CurrentJob.Projects[0].Name); step++; t = DateTime.Now; } break;
                        case 8:
                            ViewerPageController viewer = (ViewerPageController)Field(DisplayManager.MainView.ApplicationController, "viewerPageController");
                            ArrayList views = (ArrayList)Field(viewer, "viewList");
                            if (viewer.currentModel != null && views.Count > 0)
                            {
                                IParameter shown = ((ValuePanelController)((ArrayList)Field(views[0], "controllers"))[1]).MainParameter;
                                viewed = shown.Undefined ? short.MinValue : Convert.ToInt32(shown.Value);
                                waiting = DisplayManager.MainView.MainForm.LoadPage.Visible ? 1 : 0;
                                return !shown.Undefined || DateTime.Now > t.AddSeconds(20);   // the project's values load after its views
                            }
                            return DateTime.Now > t.AddSeconds(20);
                    }
                    return false;
                }, 120);
            return new int[] { refused, logged, overview, model.CurrentJob.Projects.Count - projects, entries, profiled, overviewed, saved, viewed, waiting, points };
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
    }
}
