using System;
using System.Collections;
using System.Linq;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the enhanced logging template.</summary>
    public class EnhancedLoggingStartTests : InstrumentTest
    {
        [Fact]
        public void EnhancedLoggingLoadsAndLogsBehindTheLicenceCheck()
        {
            int[] r = (int[])InInstrument("Enhanced Logging", "Log");
            Assert.Equal(0, r[0]);
            Assert.InRange(r[1], 1, 100);
            Assert.InRange(r[2], 1, 1000);
            Assert.Equal(1, r[3]);
            Assert.Equal(1, r[4]);
            Assert.InRange(r[5], 1, short.MaxValue);
            Assert.InRange(r[6], 7000, 9000);            // the profile view's graph: LACeq logged (dB100)
            Assert.InRange(r[7], 7000, 9000);            // the overview view's parameter: the first interval's maximum
            Assert.Equal(new[] { 7, 19, 23 }, r.Skip(8).Take(3));
            Assert.Equal(r[11], r[12]); // the saved project opened in the Viewer: its value panel holds the project's LAeq
            Assert.Equal(0, r[13]);     // and the Viewer's waiting page is gone: the project's status is shown
            Assert.Equal(r[14], r[15]); // the profile view's graph: every logged interval, in the recording's range, at its level
        }

        /// <summary>
        /// Starts (refused at the licence check), logs behind it, pauses and saves: logged intervals when refused,
        /// logged intervals, overview values set, projects added, logging recording in the saved project, and
        /// Lday, Levening or Lnight, the one the clock falls in, the first level of the profile view's graph and the first maximum of the
        /// overview view, the day, evening and night start hours of the template as shipped, LAeq when saved, the LAeq that the
        /// Viewer's first value panel holds once the saved project is opened from the Explorer and whether its waiting page is still shown;
        /// the profile's entries when it is opened and the defined points of its graph (80 dB, within the logged intervals' times).
        /// </summary>
        public int[] Log(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0, profiled = 0, overviewed = 0, projects = 0, refused = -1, logged = 0, overview = 0, indicator = 0, saved = 0, viewed = short.MinValue, waiting = -1, entries = -1, points = -1;
            bool recorded = false;
            DateTime t = DateTime.MaxValue, first = DateTime.MinValue, last = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    IParameterTimeHistory profile = (IParameterTimeHistory)model.OutputParameters["LACeq-Profile"];
                    switch (step)
                    {
                        case 0: Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = profile.NumberEntries;
                            StartBehindLicenceCheck();
                            step++; t = DateTime.Now; break;
                        case 2:
                            if (profile.NumberEntries >= 3 || DateTime.Now > t.AddSeconds(30))
                            {
                                Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now;
                                logged = profile.NumberEntries;
                                overview = ((short[])model.OutputParameters["LoggingOverview"].Value).Count(v => v != 0);
                                indicator = Convert.ToInt32(model.OutputParameters[CurrentPeriod()].Value);
                            }
                            break;
                        case 3:
                            if (DateTime.Now > t.AddSeconds(1))
                            {
                                entries = profile.NumberEntries;
                                first = profile.Values(0).Time.ToLocalTime(); last = profile.Values(entries - 1).Time.ToLocalTime();
                                Tab(1); step++; t = DateTime.Now;   // the profile
                            }
                            break;
                        case 4:   // the profile reloads when the front end is not busy, retried every 2 s; then the overview
                            if (DateTime.Now > t.AddSeconds(2) && ((points = ProfilePoints(first, last, out profiled)) == entries || DateTime.Now > t.AddSeconds(20))) { Tab(2); step++; t = DateTime.Now; }
                            break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { overviewed = ((short[])((IParameter[])Field(Panel(), "parameters"))[0].Value)[5]; projects = model.CurrentJob.Projects.Count; Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 6:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            recorded = model.CurrentProject != null && model.CurrentProject.StorageFolder.GetRecording("LoggingData") != null;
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
                }, 90);
            return new int[] { refused, logged, overview, model.CurrentJob.Projects.Count - projects, recorded ? 1 : 0, indicator, profiled, overviewed }
                .Concat(new[] { "DayStartHour", "EveningStartHour", "NightStartHour" }.Select(n => model.SetupParameters[n].ValueDateTime.Hour)).Concat(new[] { saved, viewed, waiting, entries, points }).ToArray();
        }

        /// <summary>The indicator of the period the clock falls in now, by the factory template's day from 07:00, evening from 19:00 and night from 23:00.</summary>
        static string CurrentPeriod()
        {
            int hour = DateTime.Now.Hour;
            return hour >= 7 && hour < 19 ? "Lday" : hour >= 19 && hour < 23 ? "Levening" : "Lnight";
        }
    }
}
