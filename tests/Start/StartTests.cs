/*
 * Starts the program on the sound level meter template and checks measuring, states, save, reset
 * and the battery display from inside the instrument. Each fact names a method that InInstrument
 * runs. That method powers on and hands Run a delegate that is ignored until Running. The delegate
 * moves through numbered steps and returns true to stop. Levels are shorts in hundredths of a dB.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory data's sound level meter template.</summary>
    public class StartTests : InstrumentTest
    {
        [Fact]
        public void StartsOnTheSoundLevelMeterAndMeasuresBehindTheLicenceCheck()
        {
            short[] levels = (short[])InInstrument(null, "Measure");
            Assert.Equal(short.MinValue, levels[0]);
            // 70 to 90 dB, in hundredths of a dB.
            Assert.InRange(levels[1], (short)7000, (short)9000);
            // The single Save adds exactly one project.
            Assert.Equal(1, levels[2]);
            Assert.Equal(short.MinValue, levels[3]);
            Assert.Equal((short)States.Running, levels[4]);
            Assert.Equal((short)States.Paused, levels[5]);
            Assert.Equal(levels[1], levels[6]);   // the steady tone's fast level is its Leq
        }

        /// <summary>Starts, is refused at the licence check, measures behind it, pauses, saves and resets: LACeq refused, LACeq measured, projects added, LACeq reset, MeasState while running and paused, LACF beside the measured LACeq.</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            CommandDispatcher keys = Keys;
            Model model = Model;
            int step = 0, projects = 0;
            object refused = null, measured = null, reset = null, running = null, paused = null, fast = null;
            // Step 0 sets t before step 1 reads it.
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    IParameter leq = model.OutputParameters["LACeq"];
                    TimeSpan elapsed = (TimeSpan)model.OutputParameters["ElapsedTime"].Value;
                    switch (step)
                    {
                        // PauseContinue is pressed before the licence check is started, so this
                        // start is expected to be refused.
                        case 0: keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 1:
                            if (DateTime.Now < t.AddSeconds(2)) break;
                            refused = leq.Value;
                            StartBehindLicenceCheck();
                            step++; break;
                        // MeasState is read before PauseContinue; LACeq and LACF are read in the
                        // same call, so both come from the same moment.
                        case 2: if (elapsed.TotalSeconds >= 3) { running = model.OutputParameters["MeasState"].Value; keys.PutCommand("PauseContinue"); measured = leq.Value; fast = model.OutputParameters["LACF"].Value; step++; t = DateTime.Now; } break;
                        // The count before Save is kept so the result can give the Save's
                        // difference.
                        case 3: if (DateTime.Now > t.AddSeconds(1)) { paused = model.OutputParameters["MeasState"].Value; projects = model.CurrentJob.Projects.Count; keys.PutCommand("Save"); step++; t = DateTime.Now; } break;
                        case 4: if (DateTime.Now > t.AddSeconds(3)) { keys.PutCommand("Reset"); step++; t = DateTime.Now; } break;
                        case 5: if (DateTime.Now > t.AddSeconds(2)) { reset = leq.Value; return true; } break;
                    }
                    return false;
                });
            // The unboxing casts need LACeq and LACF to hold boxed shorts and MeasState a boxed
            // States; any other type throws InvalidCastException.
            return new short[] { (short)refused, (short)measured, (short)(model.CurrentJob.Projects.Count - projects), (short)reset, (short)(States)running, (short)(States)paused, (short)fast };
        }

        [Fact]
        public void TheBatteryButtonShowsAFullBatteryAfterCharging()
        {
            Assert.Equal("Full", (string)InInstrument(null, "ChargeAndUnplug"));
        }

        /// <summary>Reports a charging battery, then a full one off the mains, as the battery monitor does: the battery state the bottom panel shows at once.</summary>
        public string ChargeAndUnplug(string root)
        {
            PowerOn(root);
            IParameter battery = Model.SystemParameters["BatteryStatus"];
            string shown = null;
            int step = 0;
            Run(delegate
                {
                    if (!Running) return false;
                    // step++ counts delegate calls, so cases 1 to 4 are empty calls between
                    // Charging and Full.
                    switch (step++)
                    {
                        case 0: battery.Value = BatteryMonitor.BatteryStatus.Charging; break;
                        // BatteryState is read in the same call that sets Full, so the bottom
                        // panel must already show the change.
                        case 5: battery.Value = BatteryMonitor.BatteryStatus.Full; shown = DisplayManager.MainView.MainForm.BottomPanel.BatteryState.ToString(); return true;
                    }
                    return false;
                });
            return shown;
        }
    }
}
