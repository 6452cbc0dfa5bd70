using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIROLOR.BasicEnv.Hardware;
using Xunit;

namespace Tests.Hardware
{
    /// <summary>The front-end simulator replaying the shipped SLM recording (data/Dsp/BasicEnv).</summary>
    public class FrontendSimulatorTests
    {
        const int Footer = 125, TimerBits = 0xF000, ParModeRun = 0, ParModeStop = 1;

        /// <summary>The shipped recording, copied beside the program by the build.</summary>
        static string Recording(string name) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dsp", "BasicEnv", name);

        static short[] Words(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            return Enumerable.Range(0, bytes.Length / 2).Select(i => BitConverter.ToInt16(bytes, 2 * i)).ToArray();
        }

        /// <summary>The simulator that FrontendWrapperFactory hands out with FrontendSimulator=on; loads the program as
        /// FrontendControl does (…BIN, replayed from …SIM) and starts it with the shortest timers.</summary>
        static IFrontendWrapper Start(string recording)
        {
            Type type = typeof(IFrontendWrapper).Assembly.GetType("PRIROLOR.BasicEnv.Hardware.FrontendSimulator");
            var sim = (IFrontendWrapper)Activator.CreateInstance(type, new object[] { null });
            sim.Load = recording.Substring(0, recording.Length - 3) + "BIN";
            for (int timer = 0; timer < 4; timer++)
                sim.SetDspParArray("Par_TiPre", timer, 1);
            sim.SetDspPar("Par_Mode", ParModeRun);
            return sim;
        }

        /// <summary>One WaitForNewData/ReadDspResult round, as the splitter reads the DSP.</summary>
        static short[] NextBlock(IFrontendWrapper sim)
        {
            int length;
            bool failed;
            sim.WaitForNewData(out length, out failed);
            Assert.False(failed);
            var buffer = new short[4096];
            int read = buffer.Length;
            sim.ReadDspResult(buffer, ref read);
            return buffer.Take(read).ToArray();
        }

        [Fact]
        public void ReplaysTheRecordingInOrderAndWrapsToItsStart()
        {
            string recording = Recording("BZ72223.SIM");
            short[] file = Words(recording);
            // The last record closes the recording (a stop footer); replay wraps before it.
            int cycle = file.Length - 2;
            var sim = Start(recording);

            var replayed = new List<short>();
            for (int call = 0; call < 1000 && replayed.Count < cycle + 2; call++)
                replayed.AddRange(NextBlock(sim));

            Assert.Equal(file.Take(cycle), replayed.Take(cycle));
            Assert.Equal(file.Take(2), replayed.Skip(cycle).Take(2));
        }

        [Fact]
        public void StopEndsReplayWithTheClosingStopFooterOnce()
        {
            string recording = Recording("BZ72223.SIM");
            short[] file = Words(recording);
            var sim = Start(recording);
            NextBlock(sim);
            NextBlock(sim);

            sim.SetDspPar("Par_Mode", ParModeStop);
            var blocks = new List<short[]>();
            for (int call = 0; call < 300; call++)
                blocks.Add(NextBlock(sim));

            // The state changes at the end of a 1 s frame; then the stop footer comes once, then nothing.
            int stop = blocks.FindIndex(b => b.Length == 2);
            Assert.True(stop > 0);
            Assert.Equal(file.Skip(file.Length - 2), blocks[stop]);
            Assert.Equal(Footer, blocks[stop][0] & 0x7f);
            Assert.Equal(0, blocks[stop][1] & TimerBits);
            Assert.All(blocks.Skip(stop + 1), b => Assert.Empty(b));
        }

        [Fact]
        public void FftSimulatorReplaysAShorterRecordingLoadedAfterALineCountChange()
        {
            Type type = typeof(IFrontendWrapper).Assembly.GetType("PRIROLOR.BasicEnv.Hardware.FrontendFFTSimulator");
            var sim = (IFrontendWrapper)Activator.CreateInstance(type);
            string longer = Recording("BZ72221_6400.SIM"), shorter = Recording("BZ72221_100.SIM");
            sim.Load = longer.Substring(0, longer.Length - 3) + "BIN";
            sim.SetDspPar("Par_Mode", ParModeRun);
            short[] file = Words(shorter);
            int read = 0;
            for (int call = 0; call < 1000 && read <= file.Length; call++)
                read += NextBlock(sim).Length;
            Assert.True(read > file.Length);

            // 100 lines instead of 6400 loads the shorter recording, as Par_FFTL2N does; replay goes on at its start.
            sim.Load = shorter.Substring(0, shorter.Length - 3) + "BIN";
            short[] block = NextBlock(sim);
            Assert.NotEmpty(block);
            Assert.Equal(file[0], block[0]);
        }
    }
}
