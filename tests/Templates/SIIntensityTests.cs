/*
 * Drives an SIInstantaneous block with hand-set pressure, intensity and direction spectra and
 * checks its broadband and per-band outputs. It also checks that a surface survives a culture
 * change and that segment files on disk are opened and converted. The spectrum arrays are handed
 * to the block in the constructor and then changed in place by Band, so the next FastTick sees the
 * new values. The file tests each work in a uniquely named temporary path and delete it in a
 * finally block.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The SI instantaneous block (SIInstantaneous): intensity and PI index from the probe's pressure and intensity spectra as the frontend delivers them.</summary>
    public class SIIntensityTests
    {
        private const int Bands = 27;
        private readonly short[,] pressure = new short[1, Bands];
        private readonly short[,] intensity = new short[1, Bands];
        private readonly bool[,] negative = new bool[1, Bands];
        private readonly SIInstantaneous block = new SIInstantaneous(null);

        public SIIntensityTests()
        {
            // Every band starts at short.MinValue; the first test's sums show that such bands add
            // nothing, so only bands set through Band contribute.
            for (int i = 0; i < Bands; i++)
            {
                pressure[0, i] = -32768;
                intensity[0, i] = -32768;
            }
            block.PressureCpbInstInput = pressure;
            block.IntensityCpbInstInput = intensity;
            block.DirectionCpbInstInput = negative;
            block.LpkInput = new short[][] { new short[] { 0, 0, -32768 }, new short[] { 0, 0, -32768 } };
        }

        private void Band(int band, short pressureDB100, short intensityDB100, bool towardsProbe)
        {
            pressure[0, band] = pressureDB100;
            intensity[0, band] = intensityDB100;
            negative[0, band] = towardsProbe;
        }

        private void FastTick()
        {
            // Timer2 is the tick on which the block recomputes; the slow-timer test shows that
            // Timer3 leaves the outputs unchanged.
            block.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer2);
        }

        [Fact]
        public void BroadbandIntensityIsTheEnergySumAndPIIndexIsPressureMinusIntensity()
        {
            Band(10, 8000, 7500, false);
            Band(11, 8000, 7500, false);
            FastTick();

            // Two bands at 80 dB sum to 10 lg(2·10^8) = 83.01 dB, stored as 8301; the intensity
            // likewise gives 78.01 dB, and the PI index is 8301 − 7801 = 500.
            Assert.Equal(8301, block.Outputs.pressureZ);            // 80 dB + 10 lg 2
            Assert.Equal(7801, block.Outputs.intensityZ[0]);
            Assert.Equal(0, block.Outputs.intensityZ[1]);           // positive flow
            Assert.Equal(500, block.Outputs.piIndexZ[0]);
            Assert.Equal(500, block.Outputs.piIndexCpb[10]);
        }

        [Fact]
        public void OpposedBandsSubtractAndTheNetDirectionIsKept()
        {
            Band(10, 8000, 7000, false);
            Band(11, 8000, 7500, true);
            FastTick();

            // 10^7.5 − 10^7.0 ≈ 2.162·10^7, whose 10 lg is 73.35 dB, so the stronger band towards
            // the probe sets both the magnitude and the direction.
            Assert.Equal(7335, block.Outputs.intensityZ[0]);        // 10 lg(10^7.5 - 10^7.0)
            Assert.Equal(4096, block.Outputs.intensityZ[1]);        // net flow towards the probe
            // From index Bands on, piIndexCpb holds each band's direction value: set for band 11,
            // clear for band 10.
            Assert.Equal(4096, block.Outputs.piIndexCpb[Bands + 11]);
            Assert.Equal(0, block.Outputs.piIndexCpb[Bands + 10]);
        }

        [Fact]
        public void TheSlowTimerDoesNotRecompute()
        {
            Band(10, 8000, 7500, false);
            block.CommandHandler(CommandType.Compute, FrontendBase.Timers.Timer3);

            // The output still holds short.MinValue, so nothing was computed from band 10.
            Assert.Equal(-32768, block.Outputs.intensityZ[0]);
        }

        [Fact]
        public void ASurfaceSavedUnderACommaCultureReadsBackTheSameUnderAPointCulture()
        {
            // The thread culture is saved here and restored in the finally block, so that later
            // tests on this thread are not affected.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes 1.5 with a decimal comma, so the radius reads back as 1.5 only if
                // the stored XML does not depend on the current culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                string xml = ((IBaseItem)new Sphere("Sphere", 1.5)).Xml;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Sphere sphere = new Sphere();
                ((IBaseItem)sphere).Xml = xml;
                Assert.Equal(1.5, ((ISphere)sphere).Radius);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ASurfaceGivenANewRecordingFileCanOpenItForItsSegments()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "surface-" + System.Guid.NewGuid().ToString("N") + ".sgm");
            try
            {
                new SurfaceManager().RecordingPath = path;
                // FileMode.Open does not create a file; the test expects that assigning
                // RecordingPath has left one that can be opened.
                SIRecording recording = SIRecording.GetRecording(path, System.IO.FileMode.Open);
                Assert.NotNull(recording);
                recording.Close();
            }
            finally { System.IO.File.Delete(path); }
        }

        [Fact]
        public void SegmentFilesBesideOneThatCannotBeOpenedAreStillConverted()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "surfaces-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(root);
            try
            {
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(root, "Surface1.sgm"), new byte[0]);                    // no header
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(root, "Surface2.sgm"), new byte[] { 6, 0, 0xC8, 0x02 }); // version 6, 712-byte chunks, no segment yet
                // The device path ends in its separator, so that the recording finds its folder by that separator under Mono too.
                SurfaceManager.ConvertSegmentFiles(new PRIROLOR.BasicEnv.Storage.DiskFolderMedia().CreateDevice("PersistentData", root + System.IO.Path.DirectorySeparatorChar).TopFolder);
                // The first two bytes read 6 before the conversion; reading 7 shows that Surface2
                // was converted even though Surface1, which has no header, could not be opened.
                Assert.Equal(7, System.BitConverter.ToInt16(System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, "Surface2.sgm")), 0));
            }
            finally { System.IO.Directory.Delete(root, true); }
        }
    }
}
