/*
 * Averages two measurement scans of a spectrum and reports how far they differ, driven by commands
 * passed to CommandHandler. With FirstScan set, Compute copies the current input pressure and
 * intensity spectra into private scan-one buffers. A later Compute without FirstScan
 * energy-averages the saved scan one with the current inputs, writes the averages back into the
 * shared SIAveragerInputs object and fills the differences in Outputs. BackErase puts scan one
 * back into the inputs. An AxisDescriptor command must arrive before computing, because it sets
 * the band count and the weighting table.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;

using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class to handle averaging
    /// </summary>
    public class SIScanAverager : IDisposable
    {
        /// <summary>
        /// Upper limit on bands; it sizes the pressure buffer and the outputs, while an
        /// AxisDescriptor can later set noBands lower.
        /// </summary>
        const int maxNoSpectralLines = 27; // SISettingDefinition.maxNoSpectralLines;

        /// <summary>
        /// This variable shall be set to true if the object is disposed (used in the Dispose(bool) method.
        /// </summary>
        protected bool disposed;

        private IMeasurementMachine measurementMachine;

        private int noBands;
        private bool enabled;
        private bool firstScan;

        private Int16[] aWeighting;

        // Structures with averaged data
        private Int16[] pressureScan1Cpb;
        private Int16[] intensityScan1Cpb;
        private bool[] excludedBands;

        private SIAveragerInOut siAveragerInputs;
        private SIScanAveragerInOut outputs;

        public SIAveragerInOut SIAveragerInputs
        {
            set { siAveragerInputs = value; }
        }
        public SIScanAveragerInOut Outputs
        {
            get { return outputs; }
        }
        public bool Enabled
        {
            set { enabled = value; }
        }
        public bool FirstScan
        {
            set { firstScan = value; }
        }
        public bool[] ExcludedBands
        {
            set { excludedBands = value; }
        }
        public SIScanAverager(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            noBands = maxNoSpectralLines;
            pressureScan1Cpb = new Int16[maxNoSpectralLines];
            // Twice the band limit: the first noBands entries hold intensity levels, and the
            // entries from noBands onward hold per-band values that averaging combines by bitwise
            // OR.
            intensityScan1Cpb = new Int16[54];
            outputs = new SIScanAveragerInOut(maxNoSpectralLines);
        }
        public void CommandHandler(CommandType command, object data)
        {
            // While disabled, every command except AxisDescriptor is dropped, so the band layout
            // stays current.
            if (command != CommandType.AxisDescriptor && !enabled)
                return;

            switch (command)
            {
            case CommandType.Start:
                outputs.Reset(false);
                outputs.NextScan();
                return;
            case CommandType.Reset:
                outputs.Reset(true);
                return;
            case CommandType.Compute:
                // FirstScan decides whether the current inputs become scan one or are averaged
                // with the scan one already saved.
                if (firstScan)
                    SaveScan1();
                else
                    CalculateAverageAndDifference();
                return;
            case CommandType.BackErase:
                // When scan two is active, undoing it restores scan one into the inputs and sets
                // the counter back to one; otherwise all scan state is cleared.
                if (outputs.ScanTwo)
                {
                    LoadScan1();
                    outputs.ScanOne();

                }
                else
                    outputs.Reset(true);
                return;
            case CommandType.Stop:
            case CommandType.Continue:
            case CommandType.BufferOverrun:
            case CommandType.None:
                return;
            case CommandType.AxisDescriptor:
                {
                    AxisDescriptor ad = (AxisDescriptor)data;
                    // A Delta of 1 selects the octave weighting table, and any other value selects
                    // the third-octave table.
                    bool isFirstOctave = (ad.Delta == 1);
                    noBands = ad.Count;
                    aWeighting = isFirstOctave ? SICalculation.aWeightingOctave : SICalculation.aWeightingThirdOctave;
                }
                return;
            }
        }
        private void LoadScan1()
        {
            // A zero elapsed time means no scan one was saved, so the inputs are left as they are.
            if (outputs.elapsedTimeScan1 > 0)
            {
                siAveragerInputs.pressureCpbZ = (short[])pressureScan1Cpb.Clone();
                siAveragerInputs.intensityCpbZ = (short[])intensityScan1Cpb.Clone();
                siAveragerInputs.elapsedTime = outputs.elapsedTimeScan1;
            }
        }
        private void SaveScan1()
        {
            if (siAveragerInputs.elapsedTime > 0)
            {
                // Copies are kept because averaging later overwrites the input arrays in place.
                pressureScan1Cpb = (short[])siAveragerInputs.pressureCpbZ.Clone();
                intensityScan1Cpb = (short[])siAveragerInputs.intensityCpbZ.Clone();
                outputs.elapsedTimeScan1 = siAveragerInputs.elapsedTime;
            }
        }
        private void CalculateAverageAndDifference()
        {
            // The averaging is an energetic average (i.e. it averages in the linear domain). The
            // conversion back and forth between dB100 representation and the linear domain introduces
            // a small error which is acknowledged, i.e. ignored.

            Int16[] scan1PressureCpb = (Int16[])siAveragerInputs.pressureCpbZ.Clone();
            Int16[] scan1IntensityCpb = (Int16[])siAveragerInputs.intensityCpbZ.Clone();
            outputs.elapsedTimeScan2 = siAveragerInputs.elapsedTime;

            // Per band, the two dB100 levels are converted to linear, averaged and converted back,
            // so two equal levels give back that same level.
            for (int i = 0; i < noBands; ++i)
            {
                siAveragerInputs.pressureCpbZ[i] = DB100.TodB100(0.5 * ( DB100.FromdB100(pressureScan1Cpb[i]) + DB100.FromdB100(scan1PressureCpb[i])));
                siAveragerInputs.intensityCpbZ[i] = DB100.TodB100(0.5 * (DB100.FromdB100(intensityScan1Cpb[i]) + DB100.FromdB100(scan1IntensityCpb[i])));
                siAveragerInputs.intensityCpbZ[noBands + i] = (Int16)(intensityScan1Cpb[noBands + i] | scan1IntensityCpb[noBands + i]);

                // Compares the saved scan one with the copy of the current input taken before
                // averaging, so the averaged values written above do not affect the difference.
                outputs.scanDifferenceCpb[i] = (Int16)Math.Abs(intensityScan1Cpb[i] - scan1IntensityCpb[i]);
            }

            Int16[] ScanTwoBroadBandAndBandIndex = new Int16[2];
            Int16[] ScanOneBroadBandAndBandIndex = new Int16[2];
            Int16[] ScanTwoBroadBandAwAndBandIndex = new Int16[2];
            Int16[] ScanOneBroadBandAwAndBandIndex = new Int16[2];

            // Broadband levels are computed once for each scan; each call fills two two-element
            // arrays, and only element 0 of each feeds the absolute differences below.
            SICalculation.CalculateIntensityBroadBand(aWeighting, noBands, excludedBands, intensityScan1Cpb, ScanTwoBroadBandAndBandIndex, ScanOneBroadBandAwAndBandIndex);
            SICalculation.CalculateIntensityBroadBand(aWeighting, noBands, excludedBands, scan1IntensityCpb, ScanOneBroadBandAndBandIndex, ScanTwoBroadBandAwAndBandIndex);
            outputs.scanDifferenceZ = (Int16)Math.Abs(ScanTwoBroadBandAndBandIndex[0] - ScanOneBroadBandAndBandIndex[0]);
            outputs.scanDifferenceA = (Int16)Math.Abs(ScanOneBroadBandAwAndBandIndex[0] - ScanTwoBroadBandAwAndBandIndex[0]);
        }

        ~SIScanAverager()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        /// <summary>
        /// Only releases the measurement machine reference; the disposed flag turns repeated calls
        /// into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!(this.disposed))
                {
                    this.measurementMachine = null;
                    this.disposed = true;
                }
            }
        }
   }
}
