using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory data's frequency analyser (CPB) template.</summary>
    public class CpbStartTests : InstrumentTest
    {
        [Fact]
        public void StartsOnTheFrequencyAnalyserAndMeasuresBandsBehindTheLicenceCheck()
        {
            int[] r = (int[])InInstrument("Frequency Analyzer", "Measure");
            Assert.Equal(new[] { 0, short.MinValue }, new[] { r[0], r[1] });     // refused at the licence check: no band measured
            Assert.Equal(new[] { 33, 8000 }, new[] { r[2], r[3] });             // 1/3 octaves: the recording's 33 bands, its 80 dB tone band
            Assert.InRange(r[4], 4, 5);                                          // paused after 4-5 s
            Assert.Equal(new[] { 0, 0, short.MinValue }, new[] { r[5], r[6], r[7] }); // back-erase takes the last 5 s back out
            Assert.Equal(new[] { 33, 8000 }, new[] { r[13], r[14] });          // continued (behind the check) from there
            Assert.InRange(r[12], 2, 3);
            Assert.Equal(new[] { 0, short.MinValue }, new[] { r[8], r[9] });     // reset clears the bands
            Assert.Equal(new[] { 11, 8000 }, new[] { r[10], r[11] });           // 1/1 octaves: 11 bands
            Assert.Equal(new[] { 11, 8000 }, new[] { r[15], r[16] });          // saved, opened from the Explorer: the viewer's spectrum has them
        }

        /// <summary>
        /// Starts (refused), measures 1/3 octaves behind the licence check, pauses, back-erases, continues, pauses,
        /// resets, switches the setup's bandwidth to octaves and measures again: the defined bands and top band level
        /// at each step, and the elapsed seconds around the back-erase; then saves and taps the project's line on the
        /// Explorer page: the bands of the viewer's spectrum (-1: no spectrum view).
        /// </summary>
        public int[] Measure(string root)
        {
            PowerOn(root);
            CommandDispatcher keys = Keys;
            Model model = Model;
            IParameter bands = null, elapsed = null;
            int step = 0;
            int[] r = new int[17];
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running) return false;
                    if (bands == null) { bands = model.OutputParameters["CPBLACZeq"]; elapsed = model.OutputParameters["ElapsedTime"]; }
                    int seconds = (int)((TimeSpan)elapsed.Value).TotalSeconds;
                    bool waited = DateTime.Now > t.AddSeconds(2);
                    switch (step)
                    {
                        case 0: keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1: if (waited) { Bands(bands, r, 0); StartBehindLicenceCheck(); step++; } break;
                        case 2: if (seconds >= 4) { keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 3: if (waited) { Bands(bands, r, 2); r[4] = seconds; keys.PutCommand("BackErase"); step++; t = DateTime.Now; } break;
                        case 4: if (waited) { r[5] = seconds; Bands(bands, r, 6); StartBehindLicenceCheck(); step = 20; } break;
                        case 20: if (seconds >= 2) { keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 21: if (waited) { r[12] = seconds; Bands(bands, r, 13); keys.PutCommand("Reset"); step = 5; t = DateTime.Now; } break;
                        case 5:
                            if (!waited) break;
                            Bands(bands, r, 8);
                            model.SetupParameters["CPBBandwidth"].Value = CpbBandwidth.Octaves;
                            step++; t = DateTime.Now; break;
                        case 6: if (waited) { StartBehindLicenceCheck(); step++; } break;
                        case 7: if (seconds >= 3) { keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 8: if (waited) { Bands(bands, r, 10); keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 9: if (waited) { DisplayManager.MainView.ApplicationController.OnEnterExplorerPage(); step++; t = DateTime.Now.AddSeconds(-1); } break;
                        case 10: if (waited) { TapInExplorer(model.CurrentJob.Projects[0].Name); step++; t = DateTime.Now.AddSeconds(18); } break;
                        case 11:
                            ArrayList views = (ArrayList)Field(Field(DisplayManager.MainView.ApplicationController, "viewerPageController"), "viewList");
                            if (views.Count < 2 && !waited) break;
                            IParameter shown = views.Count < 2 ? null : ((SpectrumController)((ArrayList)Field(views[1], "controllers"))[3]).MainParameter(0);
                            r[15] = -1;
                            if (shown != null) Bands(shown, r, 15);
                            return true;
                    }
                    return false;
                }, 90);
            return r;
        }

        [Fact]
        public void ATapAboveTheFirstRowOfTheSpectrumTableIsIgnored()
        {
            Assert.Equal("tapped", (string)InInstrument("Frequency Analyzer", "TapAboveTable"));
        }

        /// <summary>Opens the Table page from the measurement page's spectrum and taps its top edge, above the first row.</summary>
        public string TapAboveTable(string root)
        {
            PowerOn(root);
            string r = "no spectrum";
            int step = 0;
            DateTime t = DateTime.Now;
            Run(delegate
                {
                    if (!Running || DateTime.Now < t.AddSeconds(2)) return false;
                    t = DateTime.Now;
                    if (step++ == 0)
                    {
                        foreach (object view in (IList)Field(PageController.CurrentPageController, "viewList"))
                            foreach (object c in (IList)Field(view, "controllers"))
                                if (c is BaseSpectrumController)
                                {
                                    c.GetType().GetMethod("TableEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { false });
                                    return false;
                                }
                        return true;
                    }
                    object table = Field(((ArrayList)Field(Field(DisplayManager.MainView.ApplicationController, "tablePageController"), "viewList"))[0], "table");
                    ((CppTableView)table).ScrollLabel.OnClick(100, 2);   // as the message window delivers a tap
                    r = "tapped";
                    return true;
                });
            return r;
        }

        [Fact]
        public void ASetupReadIntoNewCollectionsChecksItsFrequencyLimitsAgain()
        {
            Assert.Equal(new[] { "CPB True True", "CPBLIGHT1_1 True True", "CPBLIGHT1_3 True True", "LOGGINGCPB True True", "ENHANCEDLOGGINGCPB True True" },
                (string[])InInstrument("Frequency Analyzer", "ReadSetup"));
        }

        /// <summary>The template saved, its setup read by the static loader of each template type that has the frequency limits: whether the limits check a value again.</summary>
        public string[] ReadSetup(string root)
        {
            PowerOn(root);
            var r = new System.Collections.Generic.List<string>();
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || Model.IsLoadingTemplateOrProject) return false;
                    if (t == DateTime.MinValue) { Keys.PutCommand("SaveTemplate"); t = DateTime.Now; }
                    if (DateTime.Now < t.AddSeconds(2)) return false;
                    foreach (string type in new[] { "CPB", "CPBLIGHT1_1", "CPBLIGHT1_3", "LOGGINGCPB", "ENHANCEDLOGGINGCPB" })
                    {
                        ParameterCollection setup = new ParameterCollection();
                        ArrayList groups;
                        PRIROLOR.BasicEnv.Application.BasicEnv.BasicEnvModel.LoadSetup(Model.Localization, Model.CurrentTemplate.StorageFolder, new ParameterCollection(), setup, type, "", out groups);
                        r.Add(type + " " + setup["LACZeqLowerFrequency"].Validating + " " + setup["LACZeqHigherFrequency"].Validating);
                    }
                    return true;
                });
            return r.ToArray();
        }

        /// <summary>The number of defined bands and the highest band level (dB100).</summary>
        static void Bands(IParameter p, int[] r, int i)
        {
            r[i] = 0; r[i + 1] = short.MinValue;
            foreach (short level in (short[])p.Value)
                if (level != short.MinValue) { r[i]++; r[i + 1] = Math.Max(r[i + 1], level); }
        }
    }
}
