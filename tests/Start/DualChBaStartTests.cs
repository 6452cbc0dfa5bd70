using System;
using System.Collections;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory dual-channel building acoustics template: the source and receiving room levels measured at once on the simulator's two channels, saved as L1 and L2 positions, and their level difference on the result page.</summary>
    public class DualChBaStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresBothRoomsOnTheTwoChannelsBehindTheLicenceCheckAndShowsTheResult()
        {
            short[] r = (short[])InInstrument("Dual Channel Building Acoustics", "Measure");
            Assert.Equal(7700, r[0]);               // one channel (L1 separately): the recording's tone in its band
            Assert.Equal(0, r[1]);                  // refused at the licence check: nothing measured
            Assert.Equal(16, r[2]);                 // ISO: 100 Hz .. 3.15 kHz in third octaves
            Assert.Equal(7000, r[3]);               // both channels at the 10 dB input gain of two-channel operation: the tone on channel 1
            Assert.Equal(6700, r[4]);               // and on channel 2, where the recording is 3 dB lower
            Assert.Equal(1, r[5]);                  // one L1 position with data in the project
            Assert.Equal(1, r[6]);                  // one L2 position with data, from the same measurement
            Assert.Equal(7000, r[7]);               // L1 room average at the tone, from channel 1
            Assert.Equal(6700, r[8]);               // L2 room average at the tone, from channel 2
            Assert.Equal(300, r[9]);                // level difference D = L1 - L2 at the tone
            Assert.Equal(1, r[10]);                 // the result page entered
            Assert.Equal(1, r[11]);                 // its value panel shows the computed single-number rating, a number
            Assert.Equal(r[9], r[12]);              // the saved project opened in the Viewer: its result view holds the project's D at the tone
            Assert.Equal(600, r[13]);               // T2 measured: its Decay tab has the decay, 3 s in 5 ms
            Assert.Equal(100, r[14]);               // its Spectrum tab: T20 at 1 kHz
            Assert.Equal(2000, r[15]);              // the Overview tab after the save: L1's position (channel 1) at the selected 100 Hz
        }

        /// <summary>The tone band of the instantaneous spectrum with one channel; then D chosen from the result formula list, L1 and L2 at once: start (refused), start behind the check, pause, save (then the Overview tab); result page; T2 (impulse) chosen and measured: its Decay and Spectrum tabs; the saved project opened from the Explorer in the Viewer. Returns the values asserted above.</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            short[] r = new short[16];
            DateTime t = DateTime.Now.AddSeconds(3);
            Run(delegate
                {
                    if (!Running) return false;
                    PageController page = (PageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController");
                    switch (step)
                    {
                        case 0:
                            if (DateTime.Now < t) break;
                            r[0] = ((short[])model.OutputParameters["CPBLACZF"].Value)[13];
                            model.SetupParameters["MeasL1andL2"].Value = SimmultaneousSeparate.Simultaneously;
                            foreach (ValueDomainListRecord record in model.SetupParameters["SelectedReductionParameter"].ValueDomain.List)
                                if ((int)record.Value == (int)BACalculation.Airb_Formula.D) Keys.PutParameter(model.SetupParameters["SelectedReductionParameter"], record.Value);
                            Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            r[1] = (short)((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds;
                            Behind(); step++; break;
                        case 2:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 4) break;
                            foreach (short l in (short[])model.OutputParameters["Leq"].Value) if (l != short.MinValue) r[2]++;
                            r[3] = Level(model, "Leq"); r[4] = Level(model, "Leq-Ch2");
                            Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 3: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 4:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            if (r[15] == 0) { Tab(1); step = 102; t = DateTime.Now; break; }    // the Overview tab (step 102), then on
                            r[5] = Positions(model, "L1"); r[6] = Positions(model, "L2");
                            r[7] = Level(model, "L1RoomAverageSave"); r[8] = Level(model, "L2RoomAverageSave"); r[9] = Level(model, "ReductionSpectrum");
                            page.OnEnter(new PageEnterArgs { ExitPreviousPage = true });
                            r[10] = (short)(page is BAResultPageController ? 1 : 0);
                            page.CurrentViewIndex = 1;
                            step++; t = DateTime.Now; break;
                        case 5:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            foreach (object c in (System.Collections.IEnumerable)Field(((BAResultPageController)page).ViewList[1], "controllers"))
                                if (c is BAResultValuePanelController)
                                {
                                    string text = ((CppValuePanel)Field(c, "panel")).ValueText;
                                    r[11] = (short)(text.Length > 0 && char.IsDigit(text[0]) ? 1 : 0);
                                }
                            model.SetupParameters["Excitation"].Value = Excitation.Impulsive;
                            model.SetupParameters["BAFunction"].Value = BACalculation.SuppFunc.T2;
                            step++; t = DateTime.Now; break;
                        case 6: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 7: if (!model.OutputParameters["T20"].Undefined || DateTime.Now > t.AddSeconds(20)) { Tab(1); step++; t = DateTime.Now; } break;
                        case 8: if (DateTime.Now > t.AddSeconds(2)) { r[13] = ((short[])((RTDecayController)Panel()).MainParameter(1).Value)[6]; Tab(2); step++; t = DateTime.Now; } break;
                        case 9: if (DateTime.Now > t.AddSeconds(2)) { r[14] = ((short[])((System.Collections.IList)Field(Field(Panel(), "spectrum"), "myValues"))[0])[10]; DisplayManager.MainView.MainForm.ApplicationController.OnEnterExplorerPage(); step++; t = DateTime.Now; } break;
                        case 10: if (DateTime.Now > t.AddSeconds(1)) { TapInExplorer(model.CurrentJob.Projects[0].Name); step++; t = DateTime.Now; } break;
                        case 11:
                            ViewerPageController viewer = (ViewerPageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "viewerPageController");
                            ArrayList views = (ArrayList)Field(viewer, "viewList");
                            r[12] = short.MinValue;
                            if (viewer.currentModel != null && views.Count > 0)
                            {
                                r[12] = Level(((BAResultSpectrumController)((ArrayList)Field(views[0], "controllers"))[3]).MainParameter(0));
                                return true;
                            }
                            return DateTime.Now > t.AddSeconds(20);
                        case 102:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            r[15] = Overview(Panel());
                            step = 4; break;
                    }
                    return false;
                }, 120);
            return r;
        }

        [Fact]
        public void TheGeneratorButtonIsEnabledAgainWhenTheInternalGeneratorIsChosenAfterAnExternalOne()
        {
            Assert.Equal("Input False, Generator True", (string)InInstrument("Dual Channel Building Acoustics", "Generator"));
        }

        /// <summary>The external generator chosen, L1 and L2 at once (the aux output passes the input on), then the internal generator: the aux output and whether the status panel's generator button is enabled, each time.</summary>
        public string Generator(string root)
        {
            PowerOn(root);
            Model model = Model;
            CppStatusPanel panel = DisplayManager.MainView.MainForm.StatusPanel;
            string r = "";
            int step = 0;
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(1);
                    switch (step++)
                    {
                        case 0: Keys.PutParameter(model.SetupParameters["GeneratorTypeBAL"], GeneratorType.External); return false;
                        case 1: Keys.PutParameter(model.SetupParameters["MeasL1andL2"], SimmultaneousSeparate.Simultaneously); return false;
                        case 2:
                            r = model.SetupParameters["AuxOutput"].Value + " " + panel.GeneratorButton.Enabled;
                            Keys.PutParameter(model.SetupParameters["GeneratorTypeBAL"], GeneratorType.Internal); return false;
                        default: r += ", " + model.SetupParameters["AuxOutput"].Value + " " + panel.GeneratorButton.Enabled; return true;
                    }
                });
            return r;
        }

        /// <summary>The positions with data of a function in the working project.</summary>
        private static short Positions(Model model, string function)
        {
            short n = 0;
            foreach (IPersistentDataRelation relation in (System.Collections.IEnumerable)((IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value).Functions[function].Relations)
                if (relation.HasData) n++;
            return n;
        }

        /// <summary>The tone band's value of a band output parameter (short.MinValue when undefined).</summary>
        private static short Level(Model model, string name) { return Level(model.OutputParameters[name]); }

        private static short Level(IParameter p)
        {
            return p.Undefined ? short.MinValue : ((short[])p.Value)[13];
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
