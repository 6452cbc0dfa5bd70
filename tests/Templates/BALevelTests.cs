using System;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The building acoustics level path: the simulator replaying the recording for the BA front end's timers
    /// (FrontendSimulator, Par_TiPre of FrontendRT), and the band averaging over the standard's range (LeqAveragerCpb).</summary>
    public class BALevelTests
    {
        /// <summary>The timer bits of the header of each of the first 100 blocks (one recorded round).</summary>
        private static int[] HeaderTimers(int timer3, int timer2, int timer1, int timer0)
        {
            Type type = typeof(IFrontendWrapper).Assembly.GetType("PRIROLOR.BasicEnv.Hardware.FrontendSimulator");
            IFrontendWrapper sim = (IFrontendWrapper)Activator.CreateInstance(type, new object[] { null });
            sim.Load = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dsp", "BasicEnv", "BZ72223.BIN");
            int[] presets = { timer0, timer1, timer2, timer3 };
            for (int timer = 0; timer < 4; timer++)
                sim.SetDspParArray("Par_TiPre", timer, presets[timer]);
            sim.SetDspPar("Par_Mode", 0);
            int[] timers = new int[100];
            short[] buffer = new short[4096];
            for (int call = 0, block = 0; call < 1000 && block < timers.Length; call++)
            {
                int length;
                bool failed;
                sim.WaitForNewData(out length, out failed);
                int read = buffer.Length;
                sim.ReadDspResult(buffer, ref read);
                if (read > 0 && (buffer[0] & 0x7f) == 124)
                    timers[block++] = (ushort)buffer[1] & 0xF000;
            }
            return timers;
        }

        [Fact]
        public void WithTimer3TheFastTimerTheRecordedTimer1AndTimer3Trade()
        {
            int[] slm = HeaderTimers(1000, 100, 10, 200);       // FrontendCPB: timer1 fast, timer3 the second
            int[] ba = HeaderTimers(5, 200, 1000, 100);         // FrontendRT/BA: timer3 fast, timer1 the second

            Assert.Equal(0x2000, slm[0]);
            Assert.Equal(0x8000, ba[0]);
            Assert.Equal(0x6000, slm[9]);
            Assert.Equal(0xC000, ba[9]);
            Assert.Equal(0xF000, slm[99]);                      // the second frame carries every timer
            Assert.Equal(0xF000, ba[99]);
        }

        [Fact]
        public void OnlyTheStandardsBandsAreAveragedFromTheFirstLineOfTheRangeAdjustedInput()
        {
            short[,] bands = new short[1, 36];
            for (int i = 0; i < 36; i++)
                bands[0, i] = 7000;
            LeqAveragerCpb averager = new LeqAveragerCpb();
            averager.LeqCpbInput = bands;
            averager.FrequencyRange(CpbBandwidth.ThirdOctaves, 20, 35);   // ISO: 100 Hz .. 3.15 kHz
            averager.CommandHandler(CommandType.Start, null);
            averager.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
            bands[0, 0] = 8000;
            averager.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);

            Assert.Equal(7740, averager.LeqCpbOutput[0, 0]);    // 10 lg((10^7 + 10^8) / 2)
            Assert.Equal(7000, averager.LeqCpbOutput[0, 15]);
            Assert.Equal(short.MinValue, averager.LeqCpbOutput[0, 16]);
            Assert.Equal(2000, averager.ElapsedTimeOutput[0]);
        }
    }
}
