/*
 * Feeds the frequency analyser's band averager, max/min block and a whole-measurement averager
 * from one shared band array, one compute per second. It checks the energy mean, the maxima and
 * minima, back-erase and logging-interval resets. The constructor wires every input to the same
 * array and starts all three blocks, so each write in Seconds reaches all of them in the same
 * second.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The frequency analyser's band blocks (LeqAveragerCpb, MaxMinCpb), fed one-second band levels as the frontend delivers them.</summary>
    public class CpbAveragingTests
    {
        /// <summary>
        /// Two rows of 36 bands, in hundredths of a dB. Both rows are filled alike, and the tests
        /// read row 0.
        /// </summary>
        private readonly short[,] bands = new short[2, 36];
        private readonly LeqAveragerCpb averager = new LeqAveragerCpb();
        private readonly MaxMinCpb maxMin = new MaxMinCpb();
        private readonly LeqAveragerCpb total = new LeqAveragerCpb { Total = true };    // a logging machine's whole-measurement averager

        public CpbAveragingTests()
        {
            averager.LeqCpbInput = bands;
            total.LeqCpbInput = bands;
            maxMin.CpbMaxInput = bands;
            maxMin.CpbMinInput = bands;
            averager.CommandHandler(CommandType.Start, null);
            total.CommandHandler(CommandType.Start, null);
            maxMin.CommandHandler(CommandType.Start, null);
        }

        /// <summary>Band 10 at the given level, band 11 not measured, for the given seconds.</summary>
        private void Seconds(int count, short dB100)
        {
            for (int i = 0; i < count; i++)
            {
                for (int row = 0; row < 2; row++)
                {
                    bands[row, 10] = dB100;
                    // short.MinValue marks a band with no level; the tests expect it to come out
                    // of the blocks unchanged.
                    bands[row, 11] = short.MinValue;
                }
                // Each pass counts as one second, so 20 passes give 20000 ms elapsed.
                averager.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
                total.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
                maxMin.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
            }
        }

        [Fact]
        public void EachBandIsTheEnergyMeanAndTheMaxAndMinOfItsSeconds()
        {
            Seconds(10, 8000);
            Seconds(10, 9000);

            Assert.Equal(8740, averager.LeqCpbOutput[0, 10]);    // 10 lg((10 * 10^8 + 10 * 10^9) / 20)
            Assert.Equal(short.MinValue, averager.LeqCpbOutput[0, 11]);
            Assert.Equal(20000, averager.ElapsedTimeOutput[0]);
            Assert.Equal(9000, maxMin.CpbMaxOutput[0, 10]);
            Assert.Equal(8000, maxMin.CpbMinOutput[0, 10]);
            Assert.Equal(short.MinValue, maxMin.CpbMinOutput[0, 11]);
        }

        [Fact]
        public void BackEraseTakesTheLastFiveSecondsOutOfTheBands()
        {
            Seconds(10, 8000);
            Seconds(5, 10000);
            // Stop pauses before BackErase is sent. The total averager receives neither, and this
            // test does not read it.
            foreach (CommandType pauseThenErase in new[] { CommandType.Stop, CommandType.BackErase })
            {
                averager.CommandHandler(pauseThenErase, null);
                maxMin.CommandHandler(pauseThenErase, null);
            }
            // The max/min outputs are recomputed explicitly after the erase, before they are read.
            maxMin.Compute();

            // 10 s at 80 dB and 5 s at 100 dB, less the last five seconds, leave 80 dB over 10000
            // ms.
            Assert.Equal(8000, averager.LeqCpbOutput[0, 10]);
            Assert.Equal(10000, averager.ElapsedTimeOutput[0]);
            Assert.Equal(8000, maxMin.CpbMaxOutput[0, 10]);
        }

        [Fact]
        public void ALoggingIntervalRestartsTheLoggedBandsWhileTheTotalKeepsAll()
        {
            Seconds(10, 8000);
            // Only the interval averager and the total get ResetLogging; maxMin keeps running.
            averager.CommandHandler(CommandType.ResetLogging, null);
            total.CommandHandler(CommandType.ResetLogging, null);
            Assert.Equal(8000, averager.LeqCpbOutput[0, 10]);    // the interval ended stays there to be logged
            Seconds(10, 9000);

            Assert.Equal(9000, averager.LeqCpbOutput[0, 10]);
            Assert.Equal(10000, averager.ElapsedTimeOutput[0]);
            // The total still averages all 20 s: 10 lg((10 · 10^8 + 10 · 10^9) / 20) gives 8740.
            Assert.Equal(8740, total.LeqCpbOutput[0, 10]);
            Assert.Equal(20000, total.ElapsedTimeOutput[0]);
        }
    }
}
