using System;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory building acoustics template: the source room level (L1) measured on the simulator.</summary>
    public class BaStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresTheSourceRoomLevelBehindTheLicenceCheckAndStoresItAsAPosition()
        {
            short[] r = (short[])InInstrument("Building Acoustics", "Measure");
            Assert.Equal(0, r[0]);                  // refused at the licence check: nothing measured
            Assert.Equal(16, r[1]);                 // ISO: 100 Hz .. 3.15 kHz in third octaves
            Assert.Equal(7700, r[2]);               // the recording's 1 kHz tone, right channel
            Assert.Equal(2700, r[3]);
            Assert.Equal(1, r[4]);                  // one L1 position with data in the project
            Assert.Equal(1, r[5]);                  // the result page entered
        }

        /// <summary>Start (refused), start behind the check, pause, save, result page: elapsed when refused, bands measured, 1 kHz and 100 Hz levels, L1 positions, result page shown.</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            short refused = -1, bands = 0, tone = 0, low = 0, positions = 0, result = 0;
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
                        case 3: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 4:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            foreach (IPersistentDataRelation relation in (System.Collections.IEnumerable)((IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value).Functions["L1"].Relations)
                                if (relation.HasData) positions++;
                            object page = Field(DisplayManager.MainView.MainForm.ApplicationController, "resultPageController");
                            ((PageController)page).OnEnter(new PageEnterArgs { ExitPreviousPage = true });
                            result = (short)(page is BAResultPageController ? 1 : 0);
                            step++; t = DateTime.Now; break;
                        case 5: return DateTime.Now > t.AddSeconds(2);
                    }
                    return false;
                });
            return new short[] { refused, bands, tone, low, positions, result };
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
