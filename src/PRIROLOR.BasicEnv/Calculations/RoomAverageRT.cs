/*
 * Averages reverberation-time spectra over several measurements in two ways. In the first way,
 * InitAverageRT sizes the running sums and counts. Each AverageRT call then adds one measurement's
 * per-line times to them, and GetAverageRT divides them out. In the ensemble way,
 * InitAverageRTEnsemble copies a first decay record, and each AverageRTEnsemble call merges a
 * further decay into that copy through Reverberation, using delays computed for both records;
 * GetAverageRTEnsemble then runs the regressions on the merged decay. Both getters finally let
 * values registered through the SetManual methods replace the computed ones wherever the
 * registered status carries the MANUAL flag.
 */
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Calculations
{
   /// <summary>
   /// Class that handles the method for averaging reveberation times
   /// according to the survey option "RT by ensembles"
   /// </summary>
   public class RoomAverageRT
   {
      /// <summary>
      /// Class that deals with the calculation of reverberation time.
      /// </summary>
      private Reverberation reverberation;

      #region Common variables
      /// <summary>
      /// Number of result rows (the caller's paramNumber range) and of spectral lines;
      /// InitAverageRTEnsemble sets them again from its own input.
      /// </summary>
      private short noParamNames;
      private short noSpectralLines;
      /// <summary>
      /// Per parameter and spectral line these hold the sum of valid times, the OR of all status
      /// flags, and the number of valid times added; InitAverageRT allocates them zeroed.
      /// </summary>
      private int[][] rtSpectrumSum;
      private int[][] rtSpectrumStatus;
      private int[][] rtSpectrumSumCount;
      #endregion

      #region Ensemble variables

      /// <summary>
      /// Dereverberated time record of longest decay so far
      /// </summary>
      private short decayLengthA;
      /// <summary>
      /// Dereverberated time record of this decay
      /// </summary>
      private short decayLengthB;
      /// <summary>
      /// Ensemble-average counts read from element 2 of each decay; the B count is passed by ref to
      /// the merge and written back into decayB[2].
      /// </summary>
      private int noEnsembleAveragesA;
      private int noEnsembleAveragesB;
      /// <summary>
      /// Source level of longest decay so far, at each spectral line
      /// </summary>
      private short[] levelA;
      /// <summary>
      /// Source level of this decay, at each spectral line
      /// </summary>
      private short[] levelB;
      /// <summary>
      /// Per-line flags taken from t20Status, masked to the SERIALMEAS and OVERLOADED bits only.
      /// </summary>
      private int[] statusA;
      private int[] statusB;
      /// <summary>
      /// Reverb deca of longest decay so far
      /// </summary>
      private short[] decayA;
      /// <summary>
      /// Reverb decay of this decay.
      /// </summary>
      private short[] decayB;
      /// <summary>
      /// Delays from Reverberation.CalculateDelay for the merged record (B) and the newest record
      /// (A); their difference lowers decayB[7] after a merge.
      /// </summary>
      private int delayA;
      private int delayB;
      /// <summary>
      /// Read from decay elements 1, 3, 8 and 9 in InitAverageRTEnsemble and reused for every later
      /// decay, so all decays are expected to share them.
      /// </summary>
      private int headerLength;
      private int samplingInterval;
      private BandwidthCpb bandwidth;
      private short firstFrequencyIndex;

      /// <summary>
      /// Per-line scratch for CalculateDelay, refilled by each ensemble call: the regression
      /// intercepts and the CalculateRTX results.
      /// </summary>
      private float[] yInterception;
      private short[] t20;
      /// <summary>
      /// Set by the accumulate and init calls and checked by the getters, which return all-null
      /// outputs while the flag is unset.
      /// </summary>
      private bool hasData, hasDataEnsemble;

      /// <summary>
      /// Data for one entire measurement containing T30, T20 and EDT spectra from the totalled regression.
      /// </summary>
      private short[][] roomAverageRTOld;
      /// <summary>
      /// Per parameter, manual values and their flags from the SetManual methods; a null row means
      /// there is no override for that parameter.
      /// </summary>
      private int[][] roomAverageStatusRTOld;

      #endregion

      /// <summary>
      /// Constructor
      /// </summary>
      public RoomAverageRT()
      {
         // This single Reverberation instance does every decay-level calculation in the ensemble
         // methods.
         this.reverberation = new Reverberation();
      }

      /// <summary>
      /// Clears calculated data
      /// </summary>
      public void Clear()
      {
         // Only the flag is reset; the sums, counts and status flags keep their values until
         // InitAverageRT allocates new arrays, so AverageRT after Clear adds to the old sums.
         this.hasData = false;
      }

      /// <summary>
      /// Standard init method.
      /// </summary>
      /// <param name="noParamNames">Number of calculated times, i.e. 3 (for T30, T20, EDT).</param>
      /// <param name="noSpectralLines">Number of spectral lines</param>
      public void InitAverageRT(short noParamNames, short noSpectralLines)
      {
         // Must run before AverageRT and SetManualAverageRT, since it allocates the zeroed
         // accumulators and a fresh override table whose rows are all null.
         this.noParamNames = noParamNames;
         this.noSpectralLines = noSpectralLines;
         rtSpectrumSum = new int[noParamNames][];
         rtSpectrumStatus = new int[noParamNames][];
         rtSpectrumSumCount = new int[noParamNames][];
         for (int i = 0; i < noParamNames; i++)
         {
            rtSpectrumSum[i] = new int[noSpectralLines];
            rtSpectrumStatus[i] = new int[noSpectralLines];
            rtSpectrumSumCount[i] = new int[noSpectralLines];
         }
         this.roomAverageRTOld = new short[noParamNames][];
         this.roomAverageStatusRTOld = new int[noParamNames][];
      }

      /// <summary>
      /// Averages reverberation times according to survey option "RT by ensembles".
      /// </summary>
      public void AverageRT(int paramNumber, short[] rtSpectrum, int[] rtStatus)
      {
            // Values equal to -32768 mark an invalid line and are neither summed nor counted, but
            // their status flags are still ORed in; example: 120, -32768 and 130 over three calls
            // give sum 250 and count 2 for that line.
            for (int k = 0; k < noSpectralLines; k++)
            {
                // Only count level if the spectral line calculation is valid.
                if (rtSpectrum[k] != -32768)
                {
                    rtSpectrumSum[paramNumber][k] += rtSpectrum[k];
                    rtSpectrumSumCount[paramNumber][k]++;
                }
                rtSpectrumStatus[paramNumber][k] |= rtStatus[k];
            }
            // Set even when every value was invalid; GetAverageRT then reports -32768 for those
            // lines.
            this.hasData = true;
      }

      /// <summary>
      /// Adding the old manual RT that is used as part of the RT+ method.
      /// </summary>
      public void SetManualAverageRT(int paramNumber, short[] roomAverageOld, int[] roomAverageStatusOld)
      {
         // Stores the caller's array references, so GetAverageRT reads whatever they hold when it
         // runs.
         this.roomAverageRTOld[paramNumber] = roomAverageOld;
         this.roomAverageStatusRTOld[paramNumber] = roomAverageStatusOld;
      }

      /// <summary>
      /// Get the average RT according to survey option "RT by ensembles".
      /// </summary>
      public void GetAverageRT(out short[][] average, out double[][] averageExact, out int[][] status)
      {
         if (!this.hasData)
         {
            average = null;
            averageExact = null;
            status = null;
            return;
         }

         average = new short[noParamNames][];
         averageExact = new double[noParamNames][];
         status = new int[noParamNames][];
         for (int i = 0; i < noParamNames; i++)
         {
            average[i] = new short[noSpectralLines];
            averageExact[i] = new double[noSpectralLines];
            // A copy of the accumulated flags, so the rewrites below leave rtSpectrumStatus as
            // it is for the measurements averaged after this call.
            status[i] = (int[])rtSpectrumStatus[i].Clone();
         }

         for (int i = 0; i < noParamNames; i++)
         {
             for (int k = 0; k < noSpectralLines; k++)
             {
                // Calculate average reveberation time
                if (rtSpectrumSumCount[i][k] != 0)
                {
                    // Example: sum 250 over count 2 gives 125.0; a line with no valid values gets
                    // the -32768 marker instead.
                    averageExact[i][k] = rtSpectrumSum[i][k] / (double)rtSpectrumSumCount[i][k];
                }
                else
                {
                    averageExact[i][k] = -32768d;
                }
                // The short result is the exact average rounded by BACalculation.RoundTodB100.
                average[i][k] = BACalculation.RoundTodB100(averageExact[i][k]);

                // Any MANUAL or COPIED flag ORed in from the inputs is reported as its AFF
                // counterpart, with the plain flag cleared.
                if ((status[i][k] & CalculationSupport.MANUAL) != 0)
                {
                    status[i][k] |= CalculationSupport.MANUALAFF;
                    status[i][k] &= ~CalculationSupport.MANUAL;
                }

                if ((status[i][k] & CalculationSupport.COPIED) != 0)
                {
                    status[i][k] |= CalculationSupport.COPIEDAFF;
                    status[i][k] &= ~CalculationSupport.COPIED;
                }
            }
         }

         // If the old manual T30 exists and the new T30 is manual 
         // they shall not just be overwritten!!!
         for (int i = 0; i < this.roomAverageRTOld.Length; i++)
         {
             // Rows never set through SetManualAverageRT stay null and are skipped.
             if (this.roomAverageRTOld[i] == null)
             {
                 continue;
             }
             for (int k = 0; k < noSpectralLines; k++)
             {
                 // Where the old status has MANUAL, the old value replaces both outputs and its
                 // status is copied unchanged, so MANUAL stays set on that line instead of
                 // becoming MANUALAFF.
                 if ((this.roomAverageStatusRTOld[i][k] & CalculationSupport.MANUAL) != 0)
                 {
                     averageExact[i][k] = this.roomAverageRTOld[i][k];
                     average[i][k] = this.roomAverageRTOld[i][k];
                     status[i][k] = this.roomAverageStatusRTOld[i][k];
                 }
             }
         }
      }

      #region Ensemble methods

      /// <summary>
      /// Clears calculated data
      /// </summary>
      public void ClearEnsemble()
      {
         // Only the flag is reset; decayB and the other ensemble fields keep their contents.
         this.hasDataEnsemble = false;
      }

      /// <summary>
      /// Call this method prior to the regressions, ensemble one file.
      /// </summary>
      public void InitAverageRTEnsemble(short[] regression, short[] decay, int[] t20Status)
      {
         // Ensemble results always have three rows, and the override table is reset here, so
         // SetManualAverageRTEnsemble must be called after this method.
         this.noParamNames = 3;
         this.roomAverageRTOld = new short[this.noParamNames][];
         this.roomAverageStatusRTOld = new int[this.noParamNames][];
         // Decay header layout as read here: element 1 is the header length, 2 the
         // ensemble-average count, 3 the sampling interval, 4 the line count, 6 the decay length,
         // 8 the bandwidth and 9 the first frequency index; element 7 is passed on to Calc_YAvg
         // and CalculateRTX.
         this.noSpectralLines = decay[4];
         this.headerLength = decay[1];
         // Values per line after the header; example: length 1010 with header 10 and 10 lines
         // gives 100, so line k starts at 10 + 100k, and integer division drops any remainder.
         int leng = (decay.Length - this.headerLength) / this.noSpectralLines;
         this.decayLengthB = decay[6];
         this.noEnsembleAveragesB = decay[2];
         this.samplingInterval = decay[3];
         this.bandwidth = (BandwidthCpb)decay[8];
         this.firstFrequencyIndex = decay[9];

         this.levelB = new short[this.noSpectralLines];
         this.statusB = new int[this.noSpectralLines];
         this.levelA = new short[this.noSpectralLines];
         this.statusA = new int[this.noSpectralLines];

         int tab = this.headerLength, c = CalculationSupport.SERIALMEAS | CalculationSupport.OVERLOADED, k;
         for (k = 0; k < this.noSpectralLines; k++)
         {
             this.reverberation.Calc_YAvg(tab, decay, decay[7], out this.levelB[k]);
             this.statusB[k] = t20Status[k] & c;
             tab += leng;
         }

         // Copied element by element, so the merge can change decayB without touching the caller's
         // first decay.
         this.decayB = new short[decay.Length];
         int i;
         for (i = 0; i < this.decayB.Length; i++)
         {
             this.decayB[i] = decay[i];
         }

         this.yInterception = new float[this.noSpectralLines];
         this.t20 = new short[this.noSpectralLines];

         tab = this.headerLength;
         short firstFreqIdx = this.firstFrequencyIndex;
         short[] status = new short[6];
         int pos = 0;
         for (i = 0; i < this.noSpectralLines; i++)
         {
            // Only the t20 output is kept; status and pos are throwaway scratch for this call.
            this.reverberation.CalculateRTX(500, 2500, BACalculation.SuppStd.ISO, this.bandwidth,
                firstFreqIdx, tab, this.decayLengthB, this.decayB, this.decayB[7], this.samplingInterval,
                this.levelB[i], this.decayB[2], out this.t20[i], 0, status, ref pos);

            float x1, x2, y1, y2;
            // The regression holds six values per line, of which elements 1 to 4 are read as x1,
            // x2, y1 and y2.
            x1 = (float)regression[(6 * i) + 1];
            x2 = (float)regression[(6 * i) + 2];
            y1 = (float)regression[(6 * i) + 3];
            y2 = (float)regression[(6 * i) + 4];
            if ((x2 - x1) > 0)
            {
               // Intercept at x = 0 of the line through (x1, y1) and (x2, y2); example: (1, 10)
               // and (3, 6) give (30 - 6) / 2 = 12. A non-increasing x range yields -1 instead of
               // a division by zero or a negative span.
               this.yInterception[i] = ((y1 * x2) - (y2 * x1)) / (x2 - x1);
            }
            else
            {
               this.yInterception[i] = -1F;
            }
            firstFreqIdx++;

            tab += leng;
         }

         // Delay of the first record, held in delayB for comparison with each later decay.
         this.reverberation.CalculateDelay(this.bandwidth, this.firstFrequencyIndex, this.samplingInterval,
             this.levelB, this.yInterception, this.t20, out this.delayB);

         this.hasDataEnsemble = true;
      }
      
      /// <summary>
      /// Call this method prior to the regressions if ensembles are used.
      /// </summary>
      public void AverageRTEnsemble(short[] regression, short[] decay, int[] t20Status)
      {
         // Requires InitAverageRTEnsemble first, because it uses that call's header length, line
         // count, bandwidth, first frequency index and allocated arrays, and it assumes the new
         // decay has the same layout.
         int index = (decay.Length - headerLength) / noSpectralLines;
         decayLengthA = decay[6];
         this.noEnsembleAveragesA = decay[2];

         int headerOfs = headerLength, t20ResultMask = CalculationSupport.SERIALMEAS | CalculationSupport.OVERLOADED, j;
         for (j = 0; j < noSpectralLines; j++)
         {
             this.reverberation.Calc_YAvg(headerOfs, decay, decay[7], out this.levelA[j]);
             this.statusA[j] = t20Status[j] & t20ResultMask;
             headerOfs += index;
         }

         // Holds the caller's array itself, not a copy.
         this.decayA = decay;
         this.decayLengthA = decay[6];

         int n = headerLength;
         short k = firstFrequencyIndex;
         short[] status = new short[6];
         int pos = 0;
         float x1, x2, y1, y2;
         for (j = 0; j < noSpectralLines; j++)
         {
            // Same steps as in InitAverageRTEnsemble, now refilling t20 and yInterception for this
            // decay to obtain delayA.
            this.reverberation.CalculateRTX(500, 2500, BACalculation.SuppStd.ISO, this.bandwidth, k, n, decayLengthA, decayA,
                this.decayA[7], this.samplingInterval, this.levelA[j], this.decayA[2], out this.t20[j], 0, status, ref pos);

            x1 = (float)regression[(6 * j) + 1];
            x2 = (float)regression[(6 * j) + 2];
            y1 = (float)regression[(6 * j) + 3];
            y2 = (float)regression[(6 * j) + 4];
            if ((x2 - x1) > 0)
            {
               this.yInterception[j] = ((y1 * x2) - (y2 * x1))/(x2 - x1);
            }
            else
            {
               this.yInterception[j] = -1F;
            }
            k++;
            n += index;
         }

         this.reverberation.CalculateDelay(this.bandwidth, this.firstFrequencyIndex, this.samplingInterval, this.levelA, this.yInterception, this.t20, out this.delayA);

         // Taken before the merge, which can change delayB by ref; example: delayB 5 and delayA 3
         // give 2, while delayA at or above delayB gives 0.
         int kend = delayB > delayA ? (delayB - delayA) : 0;

         // Merges record A into the running record B; B's length, average count and delay come
         // back by ref.
         this.reverberation.EnsembleAveragingPositions(this.noSpectralLines, this.headerLength, this.decayLengthA,
             this.noEnsembleAveragesA, this.levelA, this.statusA, this.decayA, this.delayA,
             ref this.decayLengthB, ref this.noEnsembleAveragesB, this.levelB, this.statusB, this.decayB, ref this.delayB);

         // Writes the merged count and length back into B's header and lowers element 7 by kend.
         this.decayB[2] = (short)this.noEnsembleAveragesB;
         this.decayB[6] = this.decayLengthB;
         this.decayB[7] -= (short)kend;
      }

      /// <summary>
      /// Adding the old manual RT that is used as part of the RT+ method.
      /// </summary>
      public void SetManualAverageRTEnsemble(int paramNumber, short[] roomAverageOld, int[] roomAverageStatusOld)
      {
         // The override table exists only after InitAverageRTEnsemble has run.
         this.roomAverageRTOld[paramNumber] = roomAverageOld;
         this.roomAverageStatusRTOld[paramNumber] = roomAverageStatusOld;
      }

      /// <summary>
      /// Get the average RT according to survey option "RT by ensembles".
      /// </summary>
      public void GetAverageRTEnsemble(out short[][] roomAverage, out double[][] roomAverageExact, out int[][] roomAverageStatus,
         out short[][] roomAverageRegression, out short[] decayRoomAverage)
      {
         if (!this.hasDataEnsemble)
         {
            roomAverage = null;
            roomAverageExact = null;
            roomAverageStatus = null;
            roomAverageRegression = null;
            decayRoomAverage = null;
            return;
         }
         
         short i;
         short k = this.firstFrequencyIndex;
         // n walks to each line's block in decayB; headerOfs steps six values per line into the
         // regression outputs.
         int n = headerLength, headerOfs = 0;
         int index = (decayB.Length - headerLength) / this.noSpectralLines;

         roomAverage = new short[this.noParamNames][];
         roomAverageExact = new double[this.noParamNames][];
         roomAverageStatus = new int[this.noParamNames][];
         roomAverageRegression = new short[this.noParamNames][];
         for (int j = 0; j < this.noParamNames; j++)
         {
            roomAverage[j] = new short[this.noSpectralLines];
            roomAverageExact[j] = new double[this.noSpectralLines];
            roomAverageStatus[j] = new int[this.noSpectralLines];
            roomAverageRegression[j] = new short[6 * this.noSpectralLines];
         }

         for (int j = 0; j < this.noSpectralLines; j++)
         {
            // Level of the merged decay for this line, fed to all three CalculateRTX calls.
            this.reverberation.Calc_YAvg(n, decayB, this.decayB[7], out i);

            this.reverberation.CalculateRTX(500, 2500, BACalculation.SuppStd.ISO, this.bandwidth, k,
                n, this.decayLengthB, this.decayB, this.decayB[7], this.samplingInterval, i, this.decayB[2],
                out roomAverage[0][j], headerOfs, roomAverageRegression[0], ref roomAverageStatus[0][j]);
            // Rows 0 and 1 differ only in the 2500 and 3500 limits; CompareT30T20 then reconciles
            // them and may change row 1's value and status by ref.
            this.reverberation.CalculateRTX(500, 3500, BACalculation.SuppStd.ISO, this.bandwidth, k,
                n, this.decayLengthB, this.decayB, this.decayB[7], this.samplingInterval, i, this.decayB[2],
                out roomAverage[1][j], headerOfs, roomAverageRegression[1], ref roomAverageStatus[1][j]);
            this.reverberation.CompareT30T20(roomAverage[0][j], headerOfs, roomAverageRegression[0], ref roomAverageStatus[0][j],
                ref roomAverage[1][j], roomAverageRegression[1], ref roomAverageStatus[1][j]);
            // Row 2 uses the limits 0 and 1000.
            this.reverberation.CalculateRTX(0, 1000, BACalculation.SuppStd.ISO, this.bandwidth, k,
                n, this.decayLengthB, this.decayB, this.decayB[7], this.samplingInterval, i, this.decayB[2],
                out roomAverage[2][j], headerOfs, roomAverageRegression[2], ref roomAverageStatus[2][j]);

            // In this path the exact values are only the short results widened to double.
            roomAverageExact[0][j] = roomAverage[0][j];
            roomAverageExact[1][j] = roomAverage[1][j];
            roomAverageExact[2][j] = roomAverage[2][j];

            k++;
            n += index;
            headerOfs += 6;
         }
         // Returns decayB itself, so a later AverageRTEnsemble call changes the array the caller
         // received.
         decayRoomAverage = this.decayB;

         // If the old manual T30 exists and the new T30 is manual 
         // they shall not just be overwritten!!!
         for (int j = 0; j < this.roomAverageRTOld.Length; j++)
         {
            if (this.roomAverageRTOld[j] != null)
            {
               for (int q = 0; q < this.noSpectralLines; q++)
               {
                  if ((this.roomAverageStatusRTOld[j][q] & CalculationSupport.MANUAL) != 0)
                  {
                     roomAverage[j][q] = this.roomAverageRTOld[j][q];
                     roomAverageExact[j][q] = this.roomAverageRTOld[j][q];
                     roomAverageStatus[j][q] = this.roomAverageStatusRTOld[j][q];
                  }
               }
            }
            // Runs for every row, overridden or not, adding the statusB flags kept for the
            // ensemble on top of each status.
            for (int q = 0; q < this.noSpectralLines; q++)
            {
               roomAverageStatus[j][q] |= this.statusB[q];
            }
         }
      }

      #endregion
   }
}
