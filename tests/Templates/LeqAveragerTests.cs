using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The SLM averaging block (012 LeqAverager), fed one-second levels as the frontend delivers them.</summary>
    public class LeqAveragerTests
    {
        private readonly short[] leq = new short[4];
        private readonly LeqAverager averager;

        public LeqAveragerTests()
        {
            averager = new LeqAverager(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, null);
            averager.LeqInput = leq;
            averager.LimInput = new short[4];
            averager.OverloadInput = new bool[1];
            averager.OLPctInput = new short[1];
            averager.TimeRemainingInput = new int[] { -1 };
        }

        private void Seconds(int count, short dB100)
        {
            for (int i = 0; i < count; i++)
            {
                leq[0] = dB100;
                averager.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
            }
        }

        [Fact]
        public void LeqIsTheEnergyMeanOfTheSecondsAndLeGrowsWithTheTime()
        {
            averager.CommandHandler(CommandType.Start, null);
            Seconds(10, 8000);
            Seconds(10, 9000);

            Assert.Equal(8740, averager.LeqOutput[0]);      // 10 lg((10 * 10^8 + 10 * 10^9) / 20)
            Assert.Equal(10041, averager.LAEOutput[0]);     // Leq + 10 lg(20 s)
            Assert.Equal(20000, averager.ElapsedTimeOutput[0]);   // milliseconds
        }

        [Fact]
        public void PausedSecondsAreNotAveraged()
        {
            averager.CommandHandler(CommandType.Start, null);
            Seconds(10, 8000);
            averager.CommandHandler(CommandType.Stop, null);
            Seconds(10, 9000);

            Assert.Equal(8000, averager.LeqOutput[0]);
            Assert.Equal(10000, averager.ElapsedTimeOutput[0]);
        }

        [Fact]
        public void BackEraseGoesBackFiveSeconds()
        {
            averager.CommandHandler(CommandType.Start, null);
            Seconds(10, 8000);
            Seconds(5, 10000);
            averager.CommandHandler(CommandType.BackErase, null);

            Assert.Equal(8000, averager.LeqOutput[0]);
            Assert.Equal(10000, averager.ElapsedTimeOutput[0]);
        }
    }
}
