using System;
using System.Collections;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory data's reverberation time template.</summary>
    public class RtStartTests : InstrumentTest
    {
        [Fact]
        public void StartsOnReverberationTimeAndMeasuresADecayBehindTheLicenceCheck()
        {
            string[] r = (string[])InInstrument("Reverberation Time", "Measure");
            Assert.Equal("ReverberationTimeModel Stopped", r[0]);
            Assert.Equal("RunningImpulse", r[1]);
            foreach (string t in r[2].Split(',')) Assert.InRange(int.Parse(t), 95, 105);
            foreach (string t in r[3].Split(',')) Assert.InRange(int.Parse(t), 95, 105);
            Assert.Equal(r[2], r[4]);   // saved, opened from the Explorer: the viewer's RT spectrum holds the T20 measured
            Assert.Equal(new[] { "600", "100", "100" }, new[] { r[5], r[6], r[7] }); // its tabs: the decay (3 s in 5 ms), T20 per band, the position's T30 in the room overview
        }

        /// <summary>
        /// Starts (refused at the licence check), then starts behind it: the simulator's decay recording triggers the
        /// impulse decay. Returns the template model and state after the refused start, the state while the decay is
        /// recorded, T20 and T30 per band (10 ms) as the decay recorder evaluates them; then, from the measurement page's tabs,
        /// the points of the decay view's curve, the RT spectrum's T20 at 1 kHz and the room overview's value of the position;
        /// then saves and taps the project's line on the Explorer page: the viewer's RT spectrum per band.
        /// </summary>
        public string[] Measure(string root)
        {
            PowerOn(root);
            int step = 0;
            string refused = null, recording = null, viewed = "no view", decayPoints = null, band = null, position = null;
            short[] t20 = null, t30 = null;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    RTMeasurementStateMachine.States state = ((RTMeasurementStateMachine)Field(Machine, "stateMachine")).CurrentState;
                    object decay = Field(Machine, "reverberationDecay");
                    switch (step)
                    {
                        case 0: Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = Model.TemplateModel.GetType().Name + " " + state;
                            StartBehindLicenceCheck();
                            step++; break;
                        case 2:
                            if ((int)Field(decay, "decayCount") == 0 || state == RTMeasurementStateMachine.States.WaitForTrigger) break;
                            recording = state.ToString();
                            // The evaluated decay, taken as the recorder reports it.
                            ((ReverberationDecay)decay).StateChange += delegate(ReverberationDecay.ReverberationDecayState change, object data)
                            {
                                if (change != ReverberationDecay.ReverberationDecayState.Stopped) return;
                                t = DateTime.Now;
                                t30 = (short[])((ReverberationDecay)decay).T30Output.Clone();
                                t20 = (short[])((ReverberationDecay)decay).T20Output.Clone();
                            };
                            step++; break;
                        case 3: if (t20 != null) { Tab(1); step++; t = DateTime.Now; } break;
                        case 4: case 5: case 6:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            object view = Panel();
                            if (step == 4) decayPoints = ((short[])((RTDecayController)view).MainParameter(1).Value)[6].ToString();
                            if (step == 5) band = ((short[])((System.Collections.IList)Field(Field(view, "spectrum"), "myValues"))[0])[10].ToString();
                            if (step == 6) { position = Overview(view).ToString(); Keys.PutCommand("Save"); step++; t = DateTime.Now; break; }
                            Tab(++step - 3); t = DateTime.Now; break;
                        case 7: if (DateTime.Now > t.AddSeconds(3)) { DisplayManager.MainView.ApplicationController.OnEnterExplorerPage(); t = DateTime.Now; step++; } break;
                        case 8: if (DateTime.Now > t.AddSeconds(1)) { TapInExplorer(Model.CurrentJob.Projects[0].Name); t = DateTime.Now; step++; } break;
                        case 9:
                            ArrayList views = (ArrayList)Field(Field(DisplayManager.MainView.ApplicationController, "viewerPageController"), "viewList");
                            if (views.Count == 0 && DateTime.Now < t.AddSeconds(20)) break;
                            IParameter shown = views.Count == 0 ? null : ((RTSpectrumController)((ArrayList)Field(views[0], "controllers"))[3]).MainParameter(0);
                            if (shown != null) viewed = shown.Undefined ? "undefined" : string.Join(",", (short[])shown.Value);
                            return true;
                    }
                    return false;
                }, 90);
            return new string[] { refused, recording, string.Join(",", t20), string.Join(",", t30), viewed, decayPoints, band, position };
        }

        [Fact]
        public void ResetUndefinesTheStatusAverageWithTheAverage()
        {
            Assert.Equal(new[]
            {
                "T20Average 100", "T20StatusAverage 1",                 // the impulse decay measured behind the check: T20 1 s over the range
                "T20Average undefined", "T20StatusAverage undefined",   // after Reset the range's status goes with its T20
            }, (string[])InInstrument("Reverberation Time", "MeasureAndReset"));
        }

        /// <summary>Starts behind the licence check, waits for the decay's T20, then Reset: the T20 average over the range and its status average, before and after.</summary>
        public string[] MeasureAndReset(string root)
        {
            PowerOn(root);
            var r = new System.Collections.Generic.List<string>();
            Action averages = delegate
            {
                foreach (string n in new[] { "T20Average", "T20StatusAverage" })
                {
                    IParameter p = Model.OutputParameters[n];
                    r.Add(n + " " + (p.Undefined ? "undefined" : Convert.ToString(p.Value)));
                }
            };
            int step = 0;
            DateTime t = DateTime.MinValue;
            Run(delegate
                {
                    if (!Running || DateTime.Now < t) return false;
                    t = DateTime.Now.AddSeconds(1);
                    switch (step++)
                    {
                        case 0: StartBehindLicenceCheck(); return false;
                        case 1:
                            if (Model.OutputParameters["T20"].Undefined) { step--; return false; }
                            averages(); Keys.PutCommand("Reset"); return false;
                    }
                    averages(); return true;
                }, 60);
            return r.ToArray();
        }

        /// <summary>What PauseContinue does after the licence check, on the reverberation time state machine.</summary>
        void StartBehindLicenceCheck()
        {
            object machine = Machine;
            bool impulse = (Excitation)Model.SetupParameters["Excitation"].Value == Excitation.Impulsive;
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((RTMeasurementStateMachine)Field(machine, "stateMachine")).DoTransition(impulse
                ? RTMeasurementStateMachine.StateTransitions.StartImpulse : RTMeasurementStateMachine.StateTransitions.StartInterrupted);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
        }
    }
}
