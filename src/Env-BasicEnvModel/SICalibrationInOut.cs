namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class SICalibrationInOut
    {
         // Spectrum of PressTIndex/THIndex in third octaves
        public short[] PResIIndexSpectrumThirdOctaves;
        // Spectrum of PressTIndex/THIndex in octaves
        public short[] PResIIndexSpectrumOctaves;
        //Verification of spectrum agaisnt IEC specification
        public short[] IECComplianceStatus;
        // Spectrum used for calibration
        public short[] fieldCheckSpectrum;
        // Flag of calibration spectrum/s corection fro excetin setting
        public short[] fieldCheckSpectrumStatus;

        /// <summary>
        /// A negative noSpectralLines throws OverflowException on allocation; zero gives empty
        /// arrays.
        /// </summary>
        public SICalibrationInOut(int noSpectralLines)
        {
            // Third-octave array holds twice noSpectralLines entries, while the status and check
            // arrays below hold one per line.
            PResIIndexSpectrumThirdOctaves = new short[noSpectralLines + noSpectralLines];
            // Octave array length is integer division of the third-octave length: noSpectralLines
            // 10 gives 20 third-octave entries and 6 octave entries, with the remainder dropped.
            PResIIndexSpectrumOctaves = new short[(noSpectralLines + noSpectralLines) / 3];
            IECComplianceStatus = new short[noSpectralLines];
            fieldCheckSpectrum = new short[noSpectralLines];
            fieldCheckSpectrumStatus = new short[noSpectralLines];
        }
    }
}
