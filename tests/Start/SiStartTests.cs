using System;
using System.Reflection;
using System.Threading.Tasks;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the factory sound intensity template: intensity spectra from the probe's two channels on the simulator.</summary>
    public class SiStartTests : InstrumentTest
    {
        [Fact]
        public void MeasuresIntensitySpectraBehindTheLicenceCheck()
        {
            short[] r = (short[])InInstrument("Sound Intensity", "Measure");
            Assert.Equal(0, r[0]);                  // refused (no probe pair in the factory data): nothing measured
            Assert.Equal(1, r[1]);                  // the machine's lock is free after the refusal
            Assert.Equal(27, r[2]);                 // third octaves 25 Hz .. 10 kHz
            Assert.Equal(7000, r[3]);               // 1 kHz pressure (left channel)
            Assert.Equal(6700, r[4]);               // 1 kHz intensity (right channel), 3 dB below
            Assert.Equal(0, r[5]);                  // flowing away from the probe
        }

        /// <summary>Third octaves, Start (refused), start behind the check: elapsed when refused, lock free, bands, 1 kHz pressure, intensity and direction.</summary>
        public short[] Measure(string root)
        {
            PowerOn(root);
            Model model = Model;
            int step = 0;
            short refused = -1, free = 0, bands = 0, pressure = 0, intensity = 0, direction = -1;
            DateTime t = DateTime.MaxValue;
            Run(delegate
                {
                    if (!Running) return false;
                    switch (step)
                    {
                        case 0:
                            Keys.PutParameter(model.SetupParameters["CPBBandwidth"], CpbBandwidth.ThirdOctaves);
                            step++; t = DateTime.Now; break;
                        case 1: if (DateTime.Now > t.AddSeconds(2)) { Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; } break;
                        case 2:
                            if (DateTime.Now < t.AddSeconds(3)) break;
                            refused = (short)((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds;
                            CriticalSection section = (CriticalSection)Field(Machine, "criticalSection");
                            free = (short)(Task.Run(() => { bool e = section.TryEnter(); if (e) section.Leave(); return e; }).Result ? 1 : 0);
                            Behind(); step++; t = DateTime.Now; break;
                        case 3:
                            if (((TimeSpan)model.OutputParameters["ElapsedTime"].Value).TotalSeconds < 4) break;
                            short[] p = (short[])model.OutputParameters["PressureCPBLZeq"].Value;
                            short[] i = (short[])model.OutputParameters["IntensityCPBLZeq"].Value;
                            foreach (short l in p) if (l != short.MinValue) bands++;
                            pressure = p[16]; intensity = i[16]; direction = i[bands + 16];
                            Keys.PutCommand("PauseContinue"); step++; t = DateTime.Now; break;
                        case 4: return DateTime.Now > t.AddSeconds(2);
                    }
                    return false;
                });
            return new short[] { refused, free, bands, pressure, intensity, direction };
        }

        /// <summary>What the SI PauseContinue does after the licence check, on the SI state machine.</summary>
        private void Behind()
        {
            object machine = Machine;
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((SIStateMachine)Field(machine, "stateMachine")).DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
        }
    }
}
