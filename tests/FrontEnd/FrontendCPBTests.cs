using System;
using System.Collections.Generic;
using System.Threading;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.FrontEnd
{
    /// <summary>The SLM/CPB front end on the front-end simulator replaying data/Dsp/BasicEnv/BZ72223.SIM:
    /// a steady 80.00 dB broadband level, 80.00 dB in the 1 kHz third octave and 30.00 dB in the other bands.</summary>
    public class FrontendCPBTests
    {
        /// <summary>FrontendSimulator=on comes from the tests' App.config; the recordings are in bin/Dsp, where the
        /// front end loads its DSP programs.</summary>
        static FrontendCPB Create()
        {
            var frontend = (FrontendCPB)FrontendFactory.CreateFrontend("FrontendCPB", false);
            frontend.DefaultSettings();
            return frontend;
        }

        [Fact]
        public void MeasuringFillsTheOutputsWithTheRecordedLevels()
        {
            var frontend = Create();
            try
            {
                frontend.Initialize();
                frontend.Start();
                var outputs = (OutputsCPB)frontend.Outputs;
                for (int i = 0; i < 100 && outputs.CpbLeqOutput[0][0, 19] != 8000; i++)
                    Thread.Sleep(50);

                // Broadband Leq with A and C weighting, in hundredths of a dB after the front end's correction.
                Assert.Equal(8000, outputs.LeqOutput[0][(int)FreqWeight.A]);
                Assert.Equal(8000, outputs.LeqOutput[0][(int)FreqWeight.C]);
                // Third-octave bands from band 11 up: column 19 is band 30, 1 kHz.
                Assert.Equal(8000, outputs.CpbLeqOutput[0][0, 19]);
                Assert.Equal(3000, outputs.CpbLeqOutput[0][0, 18]);
            }
            finally
            {
                frontend.Dispose();
            }
        }

        [Fact]
        public void PauseWaitsForThePausedHeaderAndIsReportedAsStopThenContinueAsContinue()
        {
            var frontend = Create();
            var commands = new List<CommandType>();
            frontend.ExecuteCommand += (command, data) => { if (command != CommandType.Compute) lock (commands) commands.Add(command); };
            try
            {
                frontend.Initialize();
                frontend.Start();
                frontend.Pause();
                Assert.True(frontend.IsPaused);
                frontend.Continue();
                Assert.False(frontend.IsPaused);
                lock (commands)
                    Assert.Equal(new[] { CommandType.AxisDescriptor, CommandType.Start, CommandType.Stop, CommandType.Continue }, commands.ToArray());
                // Continue is an input the running state does not take.
                Assert.Throws<Exception>(() => frontend.Continue());
            }
            finally
            {
                frontend.Dispose();
            }
        }
    }
}
