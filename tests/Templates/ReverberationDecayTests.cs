/*
 * Feeds a ReverberationDecay recorder a synthetic interrupted-noise run on one band and checks the
 * reverberation times and status flags it reports. The constructor configures the recorder and
 * sends Start. Play holds 80 dB for 250 samples, clears the generator flag and lowers the level
 * each sample until the recorder reports data. Tick writes each level into the shared spectrum
 * array and issues a Timer1 Compute. The overload and generator flags are one-element arrays the
 * recorder holds by reference, so setting their element changes its input.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Templates
{
    /// <summary>
    /// The reverberation time template's decay recorder (ReverberationDecay) on one octave band
    /// with interrupted noise: 80 dB while the generator is on, then a straight decay after switch-off.
    /// Levels are in hundredths of a dB, one sample every 5 ms; reverberation times are in 10 ms.
    /// </summary>
    public class ReverberationDecayTests
    {
        const short Band = 6;

        readonly ReverberationDecay decay = new ReverberationDecay();
        /// <summary>
        /// A single spectrum row of 36 bands in which only index Band is written; the same array
        /// serves as both the averaged and the instantaneous input.
        /// </summary>
        readonly short[,] cpb = new short[1, 36];
        readonly bool[] overload = { false };
        readonly bool[] generatorOn = { true };

        public ReverberationDecayTests()
        {
            decay.FrequencyRange(CpbBandwidth.Octaves, Band, Band);
            decay.ReverberationMethod = Excitation.InterruptedNoise;
            decay.Automatic = false;
            decay.MaxDecayTime = 2;
            decay.CpbInput = cpb;
            decay.CpbInstInput = cpb;
            decay.OverloadInput = overload;
            decay.GeneratorOnInput = generatorOn;
            decay.CommandHandler(CommandType.Start, null);
        }

        /// <summary>Builds up at 80 dB, switches the generator off and decays by dropPerSample down to a 20 dB floor.</summary>
        void Play(int dropPerSample, int overloadAtSample = -1, short floor = 2000)
        {
            for (int i = 0; i < 250; i++)
                Tick(8000);
            generatorOn[0] = false;
            // Stops at the first sample that makes data available, or after 1000 samples (5 s) if
            // none does.
            for (int i = 0; i < 1000 && !decay.DataAvailableOutput[0]; i++)
            {
                // True on exactly one sample; the default -1 never matches, so the run has no
                // overload.
                overload[0] = i == overloadAtSample;
                // With dropPerSample 30 the level falls 0.3 dB every 5 ms, i.e. 60 dB/s: sample
                // 100 is 5000, and from sample 200 on it stays at the 2000 floor.
                Tick((short)System.Math.Max(8000 - dropPerSample * i, floor));
            }
        }

        void Record(int dropPerSample, int overloadAtSample = -1, short floor = 2000)
        {
            Play(dropPerSample, overloadAtSample, floor);
            Assert.True(decay.DataAvailableOutput[0]);
        }

        void Tick(short level)
        {
            cpb[0, Band] = level;
            decay.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer1);
        }

        [Fact]
        public void StraightDecayOf60DbPerSecondGivesOneSecond()
        {
            Record(30);

            // At 60 dB/s a 60 dB fall takes 1 s, which is 100 in units of 10 ms; both T20 and T30
            // see the same straight slope.
            Assert.InRange(decay.T20Output[0], 98, 102);
            Assert.InRange(decay.T30Output[0], 98, 102);
            Assert.NotEqual(0, decay.T20Status[0] & CalculationSupport.DATAPRESENT);
            Assert.Equal(0, decay.T20Status[0] & CalculationSupport.OVERLOADED);
        }

        [Fact]
        public void OverloadDuringTheDecayMarksTheResults()
        {
            Record(30, overloadAtSample: 50);

            Assert.NotEqual(0, decay.T20Status[0] & CalculationSupport.OVERLOADED);
            Assert.NotEqual(0, decay.T30Status[0] & CalculationSupport.OVERLOADED);
        }

        [Fact]
        public void NoDecayAfterSwitchOffGivesNoReverberationTime()
        {
            // The level stays at 8000 after switch-off, yet Record still requires data to become
            // available within the 1000 samples.
            Record(0);

            Assert.Equal(short.MinValue, decay.T20Output[0]);
            Assert.Equal(0, decay.T20Status[0] & CalculationSupport.DATAPRESENT);
        }

        [Fact]
        public void DecayTooShortForT30IsReplacedByT20()
        {
            // The decay stops at the 50 dB floor, 30 dB below the start, after 100 samples.
            Record(30, floor: 5000);

            Assert.Equal(0, decay.T20Status[0] & CalculationSupport.T30REPBYT20);
            Assert.NotEqual(0, decay.T30Status[0] & CalculationSupport.T30REPBYT20);
            Assert.Equal(decay.T20Output[0], decay.T30Output[0]);
        }

        [Fact]
        public void T30TenPercentAboveT20MarksBothResults()
        {
            // 60 dB/s down to 55 dB, then 30 dB/s: T20 stays at 1 s, T30 is longer.
            for (int i = 0; i < 250; i++)
                Tick(8000);
            generatorOn[0] = false;
            for (int i = 0; i < 1000 && !decay.DataAvailableOutput[0]; i++)
                Tick((short)System.Math.Max(i < 84 ? 8000 - 30 * i : 5480 - 15 * (i - 84), 2000));

            Assert.NotEqual(0, decay.T30Status[0] & CalculationSupport.DIFFGT10PCT);
            Assert.NotEqual(0, decay.T20Status[0] & CalculationSupport.DIFFGT10PCT);
        }

        [Fact]
        public void CommandsAreIgnoredWhileCalibrating()
        {
            decay.CalibrationActive = true;
            // Play runs all 1000 samples here, since DataAvailableOutput never turns true.
            Play(30);

            Assert.False(decay.DataAvailableOutput[0]);
        }
    }
}
