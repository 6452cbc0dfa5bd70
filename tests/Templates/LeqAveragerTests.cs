/*
 * Feeds the SLM averaging block one level per compute, as its one-second input, and checks Leq,
 * LAE, elapsed time, the day/evening/night split with Lden, pausing and back-erase. The
 * constructor gives every other input a fixed array, so only LeqInput varies. Seconds writes
 * element 0 and computes once per second.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The SLM averaging block (LeqAverager), fed one-second levels as the frontend delivers them.</summary>
    public class LeqAveragerTests
    {
        /// <summary>
        /// Only element 0 is written, and the outputs are read at index 0 as well.
        /// </summary>
        private readonly short[] leq = new short[4];
        private readonly LeqAverager averager;
        private readonly FrontendBase frontend = new FrontendBase("Test", true);

        public LeqAveragerTests()
        {
            averager = new LeqAverager(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, frontend);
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
        public void EachSecondCountsInTheDayOrNightOfItsTimeAndLdenAddsTheNightPenalty()
        {
            // Day 07:00 to 22:00, no evening, night 22:00 to 07:00 with a 10 dB penalty; started at 06:59:50 local time.
            averager.DayStartHour = new DateTime(1, 1, 1, 7, 0, 0);
            // Evening starts when night starts, so the evening has no length: the day runs 15 h
            // and the night 9 h.
            averager.EveningStartHour = new DateTime(1, 1, 1, 22, 0, 0);
            averager.NightStartHour = new DateTime(1, 1, 1, 22, 0, 0);
            // 1000 is 10 dB in the hundredths the levels use.
            averager.NightPenalty = 1000;
            DateTime local = new DateTime(2026, 1, 1, 6, 59, 50);
            var start = new PRIROLOR.Platform.Utility.DateTimeZone(local);
            // Shifts the zoned start by the gap between the wanted local time and its own local
            // reading, so it reads 06:59:50 locally whatever the machine's time zone.
            start.DateTime += local - start.ToLocalTime();
            frontend.startDateTime = start;
            averager.CommandHandler(CommandType.Start, null);
            // The first ten seconds, at 65 dB, end at 07:00:00 and fall in the night; the next
            // ten, at 70 dB, fall in the day.
            Seconds(10, 6500);
            Seconds(10, 7000);

            short[] leqden = averager.LeqdenOutput;     // Lday, Levening, Lnight, Lden, Ldn
            Assert.Equal(7000, leqden[0]);
            Assert.Equal(6500, leqden[2]);
            Assert.Equal(7258, leqden[3]);                  // 10 lg((15 h 10^7 + 9 h 10^((65 + 10) / 10)) / 24 h)
        }

        [Fact]
        public void PausedSecondsAreNotAveraged()
        {
            averager.CommandHandler(CommandType.Start, null);
            Seconds(10, 8000);
            // Stop pauses the averager, so the ten seconds at 90 dB after it are not counted.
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
            // No pause is sent first. 10 s at 80 dB plus 5 s at 100 dB, less five seconds, leave
            // 80 dB and 10000 ms.
            averager.CommandHandler(CommandType.BackErase, null);

            Assert.Equal(8000, averager.LeqOutput[0]);
            Assert.Equal(10000, averager.ElapsedTimeOutput[0]);
        }
    }
}
