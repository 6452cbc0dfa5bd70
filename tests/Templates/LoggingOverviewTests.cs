using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
	/// <summary>The overview of a logging run (LoggingOverview): 240 LAmax/LAmin pairs whose interval doubles when they are full.</summary>
	public class LoggingOverviewTests
	{
		private const int header = 5;
		private readonly short[] leq = new short[4];
		private readonly LoggingOverview overview = new LoggingOverview();

		public LoggingOverviewTests()
		{
			overview.LeqInput = leq;
			overview.FreqWeight = BroadBandFreqWeight.AC;
		}

		private void Tick(short dB100)
		{
			leq[0] = dB100;
			overview.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);
		}

		[Fact]
		public void FullOverviewMergesPairsAndDoublesTheInterval()
		{
			overview.CommandHandler(CommandType.Start, null);
			for (int i = 0; i < 240; i++)
			{
				Tick((short)(i % 2 == 0 ? 6000 : 7000));
			}
			short[] data = overview.OverviewOutput;
			Assert.Equal(239, data[1]);      // last pair in use
			Assert.Equal(1, data[3]);        // one tick per pair

			Tick(8000);                      // the 241st tick does not fit

			Assert.Equal(2, data[3]);        // two ticks per pair now
			Assert.Equal(120, data[1]);      // the merged half plus the new pair
			Assert.Equal(7000, data[header]);        // max of ticks 0 and 1
			Assert.Equal(6000, data[header + 1]);    // min of ticks 0 and 1
			Assert.Equal(8000, data[header + 240]);  // pair 120 holds the new tick
			Assert.Equal(short.MaxValue, data[header + 243]); // pair 121 is cleared (min of no data)
		}

		[Fact]
		public void PausedIntervalsAreMarkedAndTheOutputIsFrozen()
		{
			overview.CommandHandler(CommandType.Start, null);
			Tick(6000);
			overview.CommandHandler(CommandType.Stop, null);   // pause
			Tick(9000);
			Assert.Equal(0, overview.OverviewOutput[1]);      // the output keeps the state at the pause

			overview.CommandHandler(CommandType.Continue, null);
			short[] data = overview.OverviewOutput;
			Assert.Equal(1, data[1]);
			Assert.Equal(short.MaxValue, data[header + 2]);   // the paused pair: max/min reversed
			Assert.Equal(short.MinValue, data[header + 3]);
		}
	}
}
