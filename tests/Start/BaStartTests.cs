using System;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory building acoustics template: the source and receiving room levels (L1, L2) measured on the simulator and their level difference on the result page.</summary>
    public class BaStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresTheSourceAndReceivingRoomLevelsBehindTheLicenceCheckAndShowsTheLevelDifference()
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
        }

        /// <summary>L1: start (refused), start behind the check, pause, save; L2 likewise; result page. Returns: elapsed when refused, bands, 1 kHz and 100 Hz levels, L1 positions, L1 and L2 room averages and D at 1 kHz, result page shown, rating shown.</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            short refused = -1, bands = 0, tone = 0, low = 0, positions = 0, l1 = 0, l2 = 0, d = 0, result = 0, shown = 0;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    short[] leq = model.OutputParameters["Leq"].Value as short[];
                    switch (step)
                    {
                        case 0: Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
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
                            model.SetupParameters["BAFunction"].Value = BACalculation.SuppFunc.L2;
                            step++; t = DateTime.Now; break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { Behind(); step++; t = DateTime.Now; } break;
                        case 6: if (DateTime.Now > t.AddSeconds(5)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 8:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            l2 = Level(model, "L2RoomAverageSave");
                            d = Level(model, "ReductionSpectrum");
                            PageController page = (PageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController");
                            page.OnEnter(new PageEnterArgs { ExitPreviousPage = true });
                            result = (short)(page is BAResultPageController ? 1 : 0);
                            page.CurrentViewIndex = 1;
                            step++; t = DateTime.Now; break;
                        case 9:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            BAResultViewController view = (BAResultViewController)((BAResultPageController)Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController")).ViewList[1];
                            foreach (object c in (System.Collections.IEnumerable)Field(view, "controllers"))
                                if (c is BAResultValuePanelController)
                                {
                                    string text = ((CppValuePanel)Field(c, "panel")).ValueText;
                                    shown = (short)(text.Length > 0 && char.IsDigit(text[0]) ? 1 : 0);
                                }
                            return true;
                    }
                    return false;
                });
            return new short[] { refused, bands, tone, low, positions, l1, l2, d, result, shown };
        }

        /// <summary>The 1 kHz value of a band output parameter (short.MinValue when undefined).</summary>
        private static short Level(Model model, string name)
        {
            IParameter p = model.OutputParameters[name];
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
