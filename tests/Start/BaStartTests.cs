using System;
using System.Collections;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory building acoustics template: the source and receiving room levels (L1, L2), the receiving room's reverberation time (T2, the simulator's decay recording) and background (B2) measured, their level difference and DnT on the result page.</summary>
    public class BaStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresLevelsReverberationAndBackgroundBehindTheLicenceCheckAndShowsTheLevelDifferenceAndDnT()
        {
            short[] r = (short[])InInstrument("Building Acoustics", "Measure");
            Assert.Equal(0, r[0]);                  // refused at the licence check: nothing measured
            Assert.Equal(16, r[1]);                 // ISO: 100 Hz .. 3.15 kHz in third octaves
            Assert.Equal(7700, r[2]);               // the recording's 1 kHz tone, right channel
            Assert.Equal(2700, r[3]);
            Assert.Equal(1, r[4]);                  // one L1 position with data in the project
            Assert.Equal(7700, r[5]);               // L1 room average at 1 kHz, from the saved position
            Assert.Equal(7700, r[6]);               // L2 room average at 1 kHz, saved in the same project
            Assert.Equal(0, r[7]);                  // level difference D = L1 - L2 at 1 kHz (the same recording)
            Assert.Equal(1, r[8]);                  // the result page entered
            Assert.Equal(1, r[9]);                  // its value panel shows the computed single-number rating, a number
            Assert.Equal(16, r[10]);                // T2: T20 of the decay recording, 1 s (95..105 x 10 ms) in every band
            Assert.Equal(100, r[11]);               // T20 room average at 1 kHz, from the saved T2 position
            Assert.Equal(7700, r[12]);              // B2 room average at 1 kHz, from the saved B2 position
            Assert.Equal(430, r[13]);               // DnT at 1 kHz: D corrected for B2 (L2 - B2 < 6 dB: 1.3 dB) + 10 lg(T2 / 0.5 s)
            Assert.True(r[14] > 1);                 // the result formula list offers the standard's formulas from the start
            Assert.Equal(130, r[15]);               // the saved project opened in the Viewer: its result view holds the project's D at 1 kHz (the formula saved with it), corrected for B2 (1.3 dB)
            Assert.Equal(600, r[16]);               // T2's Decay tab: the decay, 3 s in 5 ms
            Assert.Equal(100, r[17]);               // its Spectrum tab: T20 at 1 kHz
            Assert.Equal(2700, r[18]);              // L2's Overview tab: the position's level at the selected 100 Hz
            Assert.Equal(1, r[19]);                 // right after the load (L1): the BALevel task's page, its Overview tab on the room overview
        }

        /// <summary>L1: start (refused), start behind the check, pause, save; D chosen from the result formula list; L2 likewise; T2 (impulse) started, its decay measured, saved; B2 as L2; DnT chosen from the result formula list; result page. The Overview tab is opened once L2 is saved, T2's Decay and Spectrum tabs once its decay is measured. Right after the load the Overview tab is opened (step 103), then the BA tab again. Returns: elapsed when refused, bands, 1 kHz and 100 Hz levels, L1 positions, L1 and L2 room averages and D at 1 kHz, result page shown, rating shown, T2 bands of 1 s, T20 and B2 room averages and DnT at 1 kHz, formulas in the list at start; the project opened from the Explorer: the D at 1 kHz that the Viewer's result view holds; the decay view's points, the RT spectrum's T20 and the room overview's L2 position at 100 Hz; the load's Overview tab on the room overview (1).</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            IParameter formula = null;
            int step = 0;
            short refused = -1, bands = 0, tone = 0, low = 0, positions = 0, l1 = 0, l2 = 0, d = 0, result = 0, shown = 0, t20 = 0, t2 = 0, b2 = 0, dnt = 0, formulas = 0, viewed = short.MinValue, decayPoints = 0, band = 0, position = 0, loaded = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    short[] leq = model.OutputParameters["Leq"].Value as short[];
                    switch (step)
                    {
                        case 0:
                            if (loaded == 0) { Tab(1); step = 103; t = DateTime.Now; break; }    // right after the load: the Overview tab (step 103), then on
                            formula = model.SetupParameters["SelectedReductionParameter"]; formulas = (short)formula.ValueDomain.List.Count; Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            refused = (short)((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds;
                            Behind(); step++; t = DateTime.Now; break;
                        case 2:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 4) break;
                            foreach (short l in leq) if (l != short.MinValue) bands++;
                            tone = leq[13]; low = leq[0];
                            Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 3: case 7: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 4:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            foreach (IPersistentDataRelation relation in (System.Collections.IEnumerable)((IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value).Functions["L1"].Relations)
                                if (relation.HasData) positions++;
                            l1 = Level(model, "L1RoomAverageSave");
                            Choose(formula, BACalculation.Airb_Formula.D);
                            model.SetupParameters["BAFunction"].Value = BACalculation.SuppFunc.L2;
                            step++; t = DateTime.Now; break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 6: if (DateTime.Now > t.AddSeconds(5)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 8:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            if (position == 0) { Tab(1); step = 102; t = DateTime.Now; break; }    // L2's Overview tab (step 102), then on
                            l2 = Level(model, "L2RoomAverageSave");
                            d = Level(model, "ReductionSpectrum");
                            model.SetupParameters["Excitation"].Value = Excitation.Impulsive;
                            model.SetupParameters["BAFunction"].Value = BACalculation.SuppFunc.T2;
                            step++; t = DateTime.Now; break;
                        case 9: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 10:
                            if (model.OutputParameters["T20"].Undefined && DateTime.Now < t.AddSeconds(20)) break;
                            if (decayPoints == 0) { Tab(1); step = 100; t = DateTime.Now; break; }    // T2's Decay and Spectrum tabs (steps 100, 101), then on
                            if (!model.OutputParameters["T20"].Undefined) foreach (short v in (short[])model.OutputParameters["T20"].Value) if (v >= 95 && v <= 105) t20++;
                            Keys.PutCommand("Save"); step++; t = DateTime.Now; break;
                        case 11:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            t2 = Level(model, "T20RoomAverage");
                            model.SetupParameters["BAFunction"].Value = BACalculation.SuppFunc.B2;
                            step++; t = DateTime.Now; break;
                        case 12: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 13: if (DateTime.Now > t.AddSeconds(5)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 14: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 15:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            b2 = Level(model, "B2RoomAverageSave");
                            Choose(formula, BACalculation.Airb_Formula.DnT);
                            step++; t = DateTime.Now; break;
                        case 16:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            dnt = Level(model, "ReductionSpectrum");
                            PageController page = (PageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController");
                            page.OnEnter(new PageEnterArgs { ExitPreviousPage = true });
                            result = (short)(page is BAResultPageController ? 1 : 0);
                            page.CurrentViewIndex = 1;
                            step++; t = DateTime.Now; break;
                        case 17:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            BAResultViewController view = (BAResultViewController)((BAResultPageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController")).ViewList[1];
                            foreach (object c in (System.Collections.IEnumerable)Field(view, "controllers"))
                                if (c is BAResultValuePanelController)
                                {
                                    string text = ((CppValuePanel)Field(c, "panel")).ValueText;
                                    shown = (short)(text.Length > 0 && char.IsDigit(text[0]) ? 1 : 0);
                                }
                            DisplayManager.MainView.ApplicationController.OnEnterExplorerPage();
                            step++; t = DateTime.Now; break;
                        case 18: if (DateTime.Now > t.AddSeconds(1)) { TapInExplorer(model.CurrentJob.Projects[0].Name); step++; t = DateTime.Now; } break;
                        case 19:
                            ViewerPageController viewer = (ViewerPageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "viewerPageController");
                            ArrayList views = (ArrayList)Field(viewer, "viewList");
                            if (viewer.currentModel != null && views.Count > 0)
                            {
                                IParameter spectrum = ((BAResultSpectrumController)((ArrayList)Field(views[0], "controllers"))[3]).MainParameter(0);
                                viewed = spectrum.Undefined ? short.MinValue : ((short[])spectrum.Value)[13];
                                return true;
                            }
                            return DateTime.Now > t.AddSeconds(20);
                        case 100: if (DateTime.Now > t.AddSeconds(2)) { decayPoints = ((short[])((RTDecayController)Panel()).MainParameter(1).Value)[6]; Tab(2); step++; t = DateTime.Now; } break;
                        case 101: if (DateTime.Now > t.AddSeconds(2)) { band = ((short[])((System.Collections.IList)Field(Field(Panel(), "spectrum"), "myValues"))[0])[10]; step = 10; } break;
                        case 102: if (DateTime.Now > t.AddSeconds(2)) { position = Overview(Panel()); step = 8; } break;
                        case 103: if (DateTime.Now > t.AddSeconds(2)) { loaded = (short)(Panel() is RoomOverviewController ? 1 : -1); Tab(0); step = 0; } break;
                    }
                    return false;
                }, 150);
            return new short[] { refused, bands, tone, low, positions, l1, l2, d, result, shown, t20, t2, b2, dnt, formulas, viewed, decayPoints, band, position, loaded };
        }

        [Fact]
        public void TheStandardDeviationCheckOfALargeSourceRoomFlagsNoBandOfASteadyTone()
        {
            short[] r = (short[])InInstrument("Building Acoustics", "LargeRoom");
            Assert.Equal(16, r[0]);                 // the L1 room average saved, its 16 bands checked
            Assert.Equal(0, r[1]);                  // 300 m³ (the table's last row, 250 m³ and up): a tone measured at one position deviates in no band
        }

        /// <summary>DIN, whose setup offers the standard deviation check: the check on, the source room 300 m³; L1 measured behind the licence check, paused and saved. Returns: the bands of the L1 room average's status, those flagged as exceeding the standard deviation.</summary>
        public short[] LargeRoom(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            short bands = 0, exceeded = -1;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    switch (step)
                    {
                        case 0:
                            model.SetupParameters["BAStandard"].Value = BACalculation.SuppStd.DIN;
                            model.SetupParameters["ApplyStandardDeviationCheck"].Value = OffOn.on;
                            model.SetupParameters["SourceRoomVolume"].Value = 300.0;
                            step = 100; t = DateTime.Now; break;
                        case 100: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step = 1; t = DateTime.Now; } break;
                        case 1: if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds >= 4) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 2: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 3:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            IParameter status = model.OutputParameters["L1RoomAverageSaveStatus"];
                            if (status.Undefined) return true;
                            exceeded = 0;
                            foreach (int s in (int[])status.Value)
                            {
                                bands++;
                                if ((s & CalculationSupport.STANDARDDEVIATIONEXCEEDED) != 0) exceeded++;
                            }
                            return true;
                    }
                    return false;
                }, 60);
            return new short[] { bands, exceeded };
        }

        [Fact]
        public void AMeasurementContinuedAtAPlannedPositionIsSavedAtThePositionChosen()
        {
            string[] r = (string[])InInstrument("Building Acoustics", "Remeasure");
            Assert.Equal(new[] { "S1R1", "S1R3" }, r);      // the L1 positions with data: continued at the same position, and at the one chosen before it went on
        }

        /// <summary>L1 with three planned positions: start behind the check (at S1R1), pause, start again, pause, save; start (at S1R2, the next), pause, choose S1R3, start again, pause, save. Returns the names of the L1 positions with data, in order.</summary>
        public string[] Remeasure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            DateTime t = DateTime.MaxValue;
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            Run(delegate
                {
                    if (!Running) return false;
                    switch (step)
                    {
                        case 0: Keys.PutParameter(model.SetupParameters["LevelPlannedMeas"], OffOn.on); Keys.PutParameter(model.SetupParameters["NoOfL1PerSource"], 3); step++; t = DateTime.Now; break;
                        case 1: case 3: case 7: case 10: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 2: case 4: case 8: case 11: if (DateTime.Now > t.AddSeconds(4)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 5: case 12: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 6: if (DateTime.Now > t.AddSeconds(3)) { step++; t = DateTime.Now; } break;
                        case 9: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutParameter(model.SetupParameters["RelationSelectorL1"], "S1R3"); step++; t = DateTime.Now; } break;
                        case 13:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            foreach (IPersistentDataRelation relation in (System.Collections.IEnumerable)((IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value).Functions["L1"].Relations)
                                if (relation.HasData) names.Add(relation.MeasurementName);
                            return true;
                    }
                    return false;
                }, 120);
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        [Fact]
        public void TheSourcesCanBeReducedAgainOnceAnUnplannedPositionIsSaved()
        {
            int[] r = (int[])InInstrument("Building Acoustics", "Reduce");
            Assert.Equal(new[] { 1, 2, 1 }, r);     // L1 positions with data, sources raised to 2, and reduced to 1 again
        }

        /// <summary>L1 without planned positions: start behind the check, pause, save (a position named by the counter, Pos 01); the level sources raised to 2 and reduced to 1. Returns the L1 positions with data and the sources after each change.</summary>
        public int[] Reduce(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0, positions = 0, raised = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    IParameter sources = model.SetupParameters["NoOfLevelSources"];
                    switch (step)
                    {
                        case 0: Behind(); step++; t = DateTime.Now; break;
                        case 1: if (DateTime.Now > t.AddSeconds(4)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 2: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 3:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            foreach (IPersistentDataRelation relation in (System.Collections.IEnumerable)((IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value).Functions["L1"].Relations)
                                if (relation.HasData) positions++;
                            Keys.PutParameter(sources, 2); step++; t = DateTime.Now; break;
                        case 4: if (DateTime.Now > t.AddSeconds(2)) { raised = sources.ValueInt32; Keys.PutParameter(sources, 1); step++; t = DateTime.Now; } break;
                        case 5: return DateTime.Now > t.AddSeconds(2);
                    }
                    return false;
                }, 90);
            return new[] { positions, raised, model.SetupParameters["NoOfLevelSources"].ValueInt32 };
        }

        /// <summary>The 1 kHz value of a band output parameter (short.MinValue when undefined).</summary>
        private static short Level(Model model, string name)
        {
            IParameter p = model.OutputParameters[name];
            return p.Undefined ? short.MinValue : ((short[])p.Value)[13];
        }

        /// <summary>Chooses a result formula from the list the result page offers, as the user does.</summary>
        private void Choose(IParameter formula, BACalculation.Airb_Formula chosen)
        {
            foreach (ValueDomainListRecord record in formula.ValueDomain.List)
                if ((int)record.Value == (int)chosen) Keys.PutParameter(formula, record.Value);
        }

        /// <summary>What PauseContinue does after the licence check, on the building acoustics state machine.</summary>
        private void Behind()
        {
            object machine = Machine;
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((BAMeasurementStateMachine)Field(machine, "stateMachine")).DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
        }
    }
}
