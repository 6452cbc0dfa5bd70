/*
 * Tracks several accumulators for one input channel: running maxima and minima of twelve level
 * values, maxima of four peak values, and counts of ticks on which each peak value is above three
 * thresholds. It also records the time of the latest new peak maximum. Inputs arrive as array
 * references, either from FrontendInputs (selected by channel) or from FrontendInputsFFT.
 * CommandHandler sets the running state and, on each Timer3 Compute command, advances a tick
 * counter and calls Compute. Compute folds in the inputs while running and not blocked by
 * autoCicRunning[0], stores all accumulators in a six-slot ring for BackErase, and then copies
 * everything to the output arrays. The peak time is the frontend's start time plus the tick offset
 * in seconds.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
   using PRIROLOR.Platform.Utility;
   using System;
   using PRIROLOR.BasicEnv.Hardware;




   ///<summary>
   /// Handles Max and Min for Peak values.
   ///</summary>
   public class MaxMinPeak : IDisposable
   {
      #region Fields
      private const int NoOfOutputs = 7;
      private const int noOfPeaksOvers = 3;
      #endregion


      #region Private
      protected bool disposed;

      /// <summary>
      /// Selects which per-channel arrays FrontendInputs takes from OutputsCPB.
      /// </summary>
      private Hardware.TChannels channel;    // Input channel.
      /// <summary>
      /// Supplies startDateTime when a Start command arrives.
      /// </summary>
      private FrontendBase         frontend;

      /// <summary>
      /// Each Value array counts the accumulating ticks on which the peak input was strictly above
      /// the exposure, upper or lower threshold. The matching Output arrays are copies refreshed on
      /// every Compute.
      /// </summary>
      private int[]  peaksOverLimitValue;
      private int[]  peaksUpperLimitValue;
      private int[]  peaksLowerLimitValue;
      private int[]  peaksOverLimitOutput;
      private int[]  peaksUpperLimitOutput;
      private int[]  peaksLowerLimitOutput;

      /// <summary>
      /// timeOffsetFromStart counts Timer3 ticks since Start, including ticks while stopped.
      /// lastMaxPeakTimeOffset is the tick of the latest new peak maximum, or -1 when there is
      /// none.
      /// </summary>
      private int                timeOffsetFromStart;
      private int                lastMaxPeakTimeOffset;
      private DateTimeZone       startTime,
                                 timeOfMaxPeak;
      private DateTimeZone[]     timeOfMaxPeakOutput;

      private bool[] autoCicRunning;
      private short[]   lMaxOutput;
      private short[]   lMinOutput;
      private short[]   lpkMaxOutput;
      /// <summary>
      /// Thresholds are compared with strict greater-than against the raw peak inputs.
      /// </summary>
      private short  peakExposureLimitThresholdLevel = 14000;
      private short  peakUpperActionThresholdLevel = 13700;
      private short  peakLowerActionThresholdLevel = 13500;

      /// <summary>
      /// These hold array references, not copies, of the frontend outputs. Compute reads 12 level
      /// values and 4 peak values from them, so they must be assigned before the first accumulating
      /// tick.
      /// </summary>
      private short[]   lMaxInput;
      private short[]   lMinInput;
      private short[]   lpkInput;
      private short[]   maxValue;
      private short[]   minValue;
      private short[]   peakMaxValue;
      private bool    running;

      private bool    ignoreBackErase;
      /// <summary>
      /// Six slots of 41 ints each. Entries 0–11 hold the maxima, 12–23 the minima, 24–27 the peak
      /// maxima, 28–31 the over counts, 32–35 the upper counts, 36–39 the lower counts and 40 the
      /// peak tick offset.
      /// </summary>
      private int[,]  backEraseBuffer;
      private int     backEraseWrite;
      private int     backEraseRead;
      private bool    backEraseBufferFull;
      #endregion


      #region Properties
      public OutputsFFT FrontendInputsFFT
      {
         set
         {
            lMaxInput = value.LMaxOutput;
            lMinInput = value.LMinOutput;
            lpkInput  = value.LpkOutput;
         }
      }


      /// <summary>
      /// Inputs from frontend
      /// </summary>
      public OutputsCPB FrontendInputs
      {
         set
         {
            lMaxInput = value.LMaxOutput[(int) channel];
            lMinInput = value.LMinOutput[(int) channel];
            lpkInput  = value.LpkOutput[(int) channel];
         }
      }
      public bool[]     AutomaticCicRunning  { set  {autoCicRunning  = value;} }
      public short[]    LMaxOutput           { get  {return lMaxOutput;} }
      public short[]    LMinOutput           { get  {return lMinOutput;} }
      public short[]    LpkMaxOutput         { get  {return lpkMaxOutput;} }
      public int[]      PeaksOverOutput      { get  {return peaksOverLimitOutput;} }
      public int[]      PeaksUpperLimitOutput{ get  {return peaksUpperLimitOutput;} }
      public int[]      PeaksLowerLimitOutput{ get  {return peaksLowerLimitOutput;} }
      public DateTimeZone[] TimeOfMaxPeakOutput { get {return timeOfMaxPeakOutput;}}
      /// <summary>
      /// Scales by 100 before storing, so 140.0 becomes 14000, the same as the default.
      /// </summary>
      public double     PeakExposureLimitThresholdLevel { set  {peakExposureLimitThresholdLevel = (short) (value * 100.0);} }
      public short      PeakUpperActionThresholdLevel { set  {peakUpperActionThresholdLevel = value;} }
      public short      PeakLowerActionThresholdLevel { set  {peakLowerActionThresholdLevel = value;} }
      #endregion


      /// <summary>
      /// Constructor.
      /// </summary>
      public MaxMinPeak(Hardware.TChannels channel,  FrontendBase frontend)
      {
         this.channel     = channel;
         this.frontend    = frontend;
         running          = false;
         startTime        = new DateTimeZone();
         timeOfMaxPeak    = new DateTimeZone(startTime);

         // Create intermediate values
         maxValue       = new short[12];
         minValue       = new short[12];
         peakMaxValue   = new short[4];

         // Create outputs
         lMaxOutput     = new short[12];
         lMinOutput     = new short[12];
         lpkMaxOutput   = new short[4];

         peaksOverLimitValue    = new int[4]; 
         peaksOverLimitOutput   = new int[4];
         peaksUpperLimitValue   = new int[4]; 
         peaksUpperLimitOutput  = new int[4];
         peaksLowerLimitValue   = new int[4]; 
         peaksLowerLimitOutput  = new int[4];

         // Time of max peak
         timeOfMaxPeakOutput = new DateTimeZone[1];
         // DateTime.MinValue marks that no peak time is known yet.
         timeOfMaxPeakOutput[0] = new DateTimeZone(DateTime.MinValue);

         // Create back erase buffer
         int bufferLen  = maxValue.Length
                             + minValue.Length
                             + peakMaxValue.Length
                             + peaksOverLimitValue.Length
                             + peaksUpperLimitValue.Length
                             + peaksLowerLimitValue.Length
                             + 1;  // Time of max peak time offset

         // 12 + 12 + 4 + 4 + 4 + 4 + 1 = 41 entries per slot; peak and level shorts are stored
         // widened to int.
         backEraseBuffer = new int[6, bufferLen];
         backEraseWrite           = 0;
         backEraseRead            = 0;
         backEraseBufferFull     = false;

         ResetMaxMinPeakValues();
      }


      /// <summary>
      /// Returns every accumulator to its start state: extrema to their sentinels, counters to
      /// zero, and the peak tick to -1, which later gives DateTime.MinValue as the peak time. The
      /// counter loops use the Output lengths, which equal the Value lengths.
      /// </summary>
      private void ResetMaxMinPeakValues()
      {
         int i, n;
         n = maxValue.Length;
         for (i = 0; i < n; i++)
         {
            maxValue[i]    = short.MinValue;
         }

         n = minValue.Length;
         for (i = 0; i < n; i++)
         {
            minValue[i]    = short.MaxValue;
         }

         n = peakMaxValue.Length;
         for (i = 0; i < n; i++)
         {
            peakMaxValue[i]   = short.MinValue;
         }

         n = peaksOverLimitOutput.Length;
         for (i = 0; i < n; i++)
         {
            peaksOverLimitValue[i]    = 0;
         }
         n = peaksUpperLimitOutput.Length;
         for (i = 0; i < n; i++)
         {
            peaksUpperLimitValue[i] = 0;
         }
         n = peaksLowerLimitOutput.Length;
         for (i = 0; i < n; i++)
         {
            peaksLowerLimitValue[i] = 0;
         }

         lastMaxPeakTimeOffset = -1;
      }


      public void CommandHandler(CommandType command, Object data)
      {
         switch(command)
         {
            case CommandType.BackErase:
               // The writer is at 1 right after a ring reset, so recall needs at least one later
               // save. The first save after a reset makes write 2 and recalls slot 0.
               if((backEraseBufferFull == false) && (backEraseWrite <= 1))
               {
                  // No buffer exists
               }
               else
               {
                  RecallBackErase();
               }
               break;
            //---------------------------------------------------------------

            case CommandType.Start:
               ResetMaxMinPeakValues();
               running        = true;
               ResetBackErase();
               // Start also takes the frontend's start time and zeroes the tick count, so peak
               // times are measured from this Start. Continue keeps both.
               startTime         = new DateTimeZone(frontend.startDateTime);
               timeOffsetFromStart = 0;
               break;
            //---------------------------------------------------------------

            case CommandType.Continue:
               running  = true;
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.Stop:
               running  = false;
               break;
            //---------------------------------------------------------------

            case CommandType.Reset:
               ResetMaxMinPeakValues();
               running  = false;
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.BufferOverrun:
               // Clears the accumulators and the ring but leaves running, startTime and the tick
               // count unchanged.
               ResetMaxMinPeakValues();
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.Compute:
               if((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
               {
                  // The tick count advances before Compute, so the first tick after Start is
                  // offset 1. It also advances while stopped or blocked.
                  timeOffsetFromStart++;
                  Compute();
               }
               break;
            //---------------------------------------------------------------

            case CommandType.AxisDescriptor:
            case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
            case CommandType.None:
               // Not used
               break;
            //---------------------------------------------------------------

            default:
               // Any command not listed above throws.
               throw new ArgumentOutOfRangeException("MaxMinPeak: Unknown command:" + command);
            //---------------------------------------------------------------
         }
      }


      public void Compute()
      {
         short temp;
         int   i;
         bool  autoCIC;
         // Accumulation is blocked only while autoCicRunning[0] is true; a null array never blocks
         // it.
         autoCIC = (autoCicRunning == null) || (autoCicRunning[0] == false);
         // Compute output
         if(running == true)
         {
            if(autoCIC == true)
            {
               i = lMaxOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  temp          = lMaxInput[o];
                  maxValue[o]    = Math.Max(temp, maxValue[o]);
               }

               i = lMinOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  temp          = lMinInput[o];
                  minValue[o]    = Math.Min(temp, minValue[o]);
               }
               i = lpkMaxOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  temp = lpkInput[o];
                  // Strictly greater, so a repeat of the current maximum keeps the older time. All
                  // four peak values share one offset, so a rise in any of them moves it.
                  if (temp > peakMaxValue[o])
                  {
                     peakMaxValue[o]          = temp;
                     lastMaxPeakTimeOffset   = timeOffsetFromStart;
                  }
               }
               i = peaksOverLimitOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  // Each counter adds one per accumulating tick on which its input exceeds the
                  // level, so a peak held across three ticks counts 3.
                  if (lpkInput[o] > peakExposureLimitThresholdLevel)
                  {
                     peaksOverLimitValue[o]++;
                  }
               }

               i = peaksUpperLimitOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  if (lpkInput[o] > (short) peakUpperActionThresholdLevel)
                  {
                     peaksUpperLimitValue[o]++;
                  }
               }
               i = peaksLowerLimitOutput.Length;
               for (int o = 0; o < i; o++)
               {
                  if (lpkInput[o] > peakLowerActionThresholdLevel)
                  {
                     peaksLowerLimitValue[o]++;
                  }
               }
               SaveBackErase();
            }
         }

         // Outputs are copied on every call, even when stopped or blocked.
         i = lMaxOutput.Length;
         for (int o = 0; o < i; o++)
         {
            lMaxOutput[o]  = maxValue[o];
         }

         i = lMinOutput.Length;
         for (int o = 0; o < i; o++)
         {
            // short.MaxValue means no input has lowered this element yet, so it is reported as
            // short.MinValue.
            if(minValue[o] == short.MaxValue)
            {
               lMinOutput[o]  = short.MinValue;
            }
            else
            {
               lMinOutput[o]  = minValue[o];
            }
         }

         i = lpkMaxOutput.Length;
         for (int o = 0; o < i; o++)
         {
            // Peak maxima stay at short.MinValue until something is accumulated.
            lpkMaxOutput[o]  = peakMaxValue[o];
         }

         i = peaksOverLimitOutput.Length;
         for (int o = 0; o < i; o++)
         {
            peaksOverLimitOutput[o]  = peaksOverLimitValue[o];
         }

         i = peaksUpperLimitOutput.Length;
         for (int o = 0; o < i; o++)
         {
            peaksUpperLimitOutput[o]  = peaksUpperLimitValue[o];
         }

         i = peaksLowerLimitOutput.Length;
         for (int o = 0; o < i; o++)
         {
            peaksLowerLimitOutput[o]  = peaksLowerLimitValue[o];
         }

         // -1 means no peak maximum has been recorded since the last reset.
         if (lastMaxPeakTimeOffset < 0)
         {
            timeOfMaxPeakOutput[0] = new DateTimeZone(DateTime.MinValue);
         }
         else
         {
            // For example, with start time S and a new maximum on tick 3, the output is S plus 3
            // seconds.
            timeOfMaxPeak                 = (DateTimeZone) startTime.Clone();
            timeOfMaxPeak.DateTime        = timeOfMaxPeak.DateTime.AddSeconds(lastMaxPeakTimeOffset) ;
            timeOfMaxPeakOutput[0]     = new DateTimeZone(timeOfMaxPeak);
         }
      }


      #region Back erase
      /// <summary>
      /// Restarting the ring discards older snapshots and stores the current accumulators in slot
      /// 0, which leaves write at 1.
      /// </summary>
      private void ResetBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         backEraseWrite          = 0;
         backEraseRead           = 0;
         backEraseBufferFull     = false;
         SaveBackErase();
      }


      private void RecallBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         int i;
         // Restores from backEraseRead, the oldest retained snapshot, in the slot layout. The
         // first three blocks are narrowed back to short.
         for (i = 0; i < maxValue.Length; i++)
         {
            maxValue[i] =(short) backEraseBuffer[backEraseRead, i];
         }

         int j = maxValue.Length;
         for (i = 0; i < minValue.Length; i++)
         {
            minValue[i] = (short) backEraseBuffer[backEraseRead, j + i];
         }

         j += minValue.Length;
         for (i = 0; i < peakMaxValue.Length; i++)
         {
            peakMaxValue[i]   = (short) backEraseBuffer[backEraseRead, j + i];
         }

         j += peakMaxValue.Length;
         for (i = 0; i < peaksOverLimitValue.Length; i++)
         {
            peaksOverLimitValue[i]  = backEraseBuffer[backEraseRead, j + i];
         }

         j += peaksOverLimitValue.Length;
         for (i = 0; i < peaksUpperLimitValue.Length; i++)
         {
            peaksUpperLimitValue[i] = backEraseBuffer[backEraseRead, j + i];
         }

         j += peaksUpperLimitValue.Length;
         for (i = 0; i < peaksLowerLimitValue.Length; i++)
         {
            peaksLowerLimitValue[i] = backEraseBuffer[backEraseRead, j + i];
         }
         j += peaksLowerLimitValue.Length;
         // The peak tick is restored too, so the peak time rolls back together with the peak
         // maxima.
         lastMaxPeakTimeOffset = backEraseBuffer[backEraseRead, j];
         // The restored state becomes the only snapshot, so another BackErase needs a further save
         // first.
         ResetBackErase();
      }


      private void SaveBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         int i;
         for (i = 0; i < maxValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite, i]  = maxValue[i];
         }
         int j = maxValue.Length;
         for (i = 0; i < minValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite,j +i]  = minValue[i];
         }
         j += minValue.Length;
         for (i = 0; i < peakMaxValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite,j + i]  = peakMaxValue[i];
         }
         j+= peakMaxValue.Length;
         for (i = 0; i < peaksOverLimitValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite,j + i] = peaksOverLimitValue[i];
         }
         j+= peaksOverLimitValue.Length;
         for (i = 0; i < peaksUpperLimitValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite,j + i] = peaksUpperLimitValue[i];
         }
         j+= peaksUpperLimitValue.Length;
         for (i = 0; i < peaksLowerLimitValue.Length; i++)
         {
            backEraseBuffer[backEraseWrite,j + i] = peaksLowerLimitValue[i];
         }
         j += peaksLowerLimitValue.Length;
         // The last slot entry holds the peak tick offset.
         backEraseBuffer[backEraseWrite,j] = lastMaxPeakTimeOffset;
         // The writer advances modulo six slots. Once it has wrapped, each save overwrites the
         // oldest slot and the reader follows, so read always names the oldest snapshot.
         backEraseWrite++;
         if (backEraseWrite == backEraseBuffer.GetLength(0))
         {
            backEraseWrite   = 0;
         }

         if (backEraseBufferFull)
         {
            backEraseRead++;
            if (backEraseRead == backEraseBuffer.GetLength(0))
            {
               backEraseRead = 0;
            }
         }
         else
         {
            if (backEraseWrite == 0)
            {
               backEraseBufferFull = true;
            }
         }
      }


      /// <summary>
      /// Disables the back erase buffer when set.
      /// </summary>
      public bool IgnoreBackErase
      {
         set
         {
            ignoreBackErase = value;
            if (ignoreBackErase == true)
            {
               // Every back-erase method returns early while the flag is set, so the null buffer
               // is not accessed through them.
               backEraseBuffer = null;
            }
            else if (backEraseBuffer == null)
            {
               // Re-enabling allocates a 41-entry-per-slot ring and restarts all indices, so it
               // stays empty until the next save.
               backEraseBuffer = new int[6, maxValue.Length + minValue.Length + peakMaxValue.Length
                                            + peaksOverLimitValue.Length + peaksUpperLimitValue.Length
                                            + peaksLowerLimitValue.Length + 1];
               backEraseWrite      = 0;
               backEraseRead       = 0;
               backEraseBufferFull = false;
            }
         }
      }
      #endregion


      #region Housekeeping
      ~MaxMinPeak()
      {
         Dispose(false);
      }


      public void Dispose()
      {
         GC.SuppressFinalize(this);
         Dispose(true);
      }


      protected virtual void Dispose(bool disposing)
      {
         // Both Dispose and the finalizer reach this point, and the disposed flag makes the
         // cleanup run once.
         lock(this)
         {
            if(!disposed)
            {
               if(disposing)
               {
                  // Only the references supplied from outside are released, including the
                  // frontend; owned accumulators and outputs stay allocated.
                  autoCicRunning  = null;
                  lMaxInput       = null; 
                  lMinInput       = null; 
                  lpkInput        = null; 
                  frontend        = null;
               }
               disposed = true;
            }
         }
      }
      #endregion
   }
}
