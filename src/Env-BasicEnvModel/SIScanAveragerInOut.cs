/*
 * Holds the averager's outputs: per-band and broadband scan differences, the elapsed time of each
 * scan, and a scan counter. -32768, the smallest Int16, marks a difference as not computed.
 * Reset(false) clears only the differences, while Reset(true) also zeroes the times and the
 * counter.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class for inpt and output signals for the averager unit
    /// </summary>
    public class SIScanAveragerInOut
    {
        /// <summary>
        /// Difference per band between scan one and two
        /// </summary>
        public Int16[] scanDifferenceCpb;
        public Int16 scanDifferenceZ;
        public Int16 scanDifferenceA;

        public Int32 elapsedTimeScan1;
        public Int32 elapsedTimeScan2;
        public Int32 scanNo;

        private int noOfLines;
        
        public SIScanAveragerInOut(int noSpectralLines)
        {
            scanDifferenceCpb = new Int16[noSpectralLines];
            noOfLines = noSpectralLines;
            Reset(true);
        }
        public bool ScanTwo
        {
            get { return scanNo == 2; }
        }
        public void ScanOne()
        {
            scanNo = 1;
        }
        public void NextScan()
        {
            // The counter stops at 2, so further Start commands keep ScanTwo true; a negative
            // counter is never advanced.
            if (scanNo > -1 && scanNo < 2)
                ++scanNo;
        }
        public void Reset(bool all)
        {
            for (int i = 0; i < noOfLines; ++i)
                scanDifferenceCpb[i] = -32768;
            scanDifferenceZ = -32768;
            scanDifferenceA = -32768;
            if (all)
            {
                elapsedTimeScan1 = 0;
                elapsedTimeScan2 = 0;
                scanNo = 0;
            }
        }
    }
}
