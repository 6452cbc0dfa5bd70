using PRIROLOR.BasicEnv.Calculations;
using Xunit;

namespace Tests.Calculations
{
    /// <summary>
    /// PNL, PNLT and EPNL (aircraft noise certification method) from 33 third-octave bands
    /// (12.5 Hz to 20 kHz) in tenths of a dB.
    /// </summary>
    public class PnltTests
    {
        const int Band1kHz = 19;
        const int Band250Hz = 13;

        static short[] Spectrum(short level)
        {
            short[] spl = new short[33];
            for (int i = 0; i < spl.Length; i++) spl[i] = level;
            return spl;
        }

        [Fact]
        public void PureToneAt1kHzGivesPnlEqualToItsLevelAndTheFullMidBandToneCorrection()
        {
            // 80 dB at 1 kHz is 16 noy, i.e. 80 PNdB; a tone 80 dB above its neighbours gets 6 2/3 dB.
            short[] spl = Spectrum(0);
            spl[Band1kHz] = 800;
            PNLT_EPNL p = new PNLT_EPNL();

            p.GetPNLT(ref spl);

            Assert.Equal(800, p.PNL);
            Assert.Equal(867, p.PNLT);
        }

        [Fact]
        public void ToneOf6dBInALowBandAddsF6ButAFlatSpectrumGetsNoCorrection()
        {
            PNLT_EPNL p = new PNLT_EPNL();
            short[] flat = Spectrum(600);
            p.GetPNLT(ref flat);
            Assert.Equal(p.PNL, p.PNLT);

            short[] tone = Spectrum(600);
            tone[Band250Hz] = 660;
            p.GetPNLT(ref tone);
            Assert.Equal(10, p.PNLT - p.PNL);
        }

        [Fact]
        public void EpnlIntegratesTheTenDbDownRecordsOfHalfASecondOver10Seconds()
        {
            // 40 records (20 s) at PNLT 86.7 between records 20 dB lower: 86.7 + 10 log(20 s / 10 s).
            short[,] levels = new short[48, 33];
            for (int k = 0; k < 48; k++)
                levels[k, Band1kHz] = (short)(k < 4 || k >= 44 ? 600 : 800);
            PNLT_EPNL p = new PNLT_EPNL();

            short epnl = p.GetEPNL(ref levels, 47);

            Assert.Equal(867, p.PNLTM);
            Assert.Equal(897, epnl);
        }
    }
}
