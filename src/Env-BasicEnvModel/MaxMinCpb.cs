/*
 * Keeps running per-element maxima and minima of two 36-column grids of short values, taken from
 * CpbMaxInput and CpbMinInput, and publishes them through CpbMaxOutput and CpbMinOutput.
 * CommandHandler drives the state. Start and Reset clear the extrema, Start and Continue enable
 * accumulation, Stop halts it, and a Compute command carrying Timer3 folds in the current inputs
 * and refreshes the outputs. Each accumulating Compute also stores the extrema in a six-slot ring,
 * so a BackErase command can roll them back to the oldest stored snapshot. The input grids must be
 * assigned before the first accumulating Compute.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
   using System;
   using PRIROLOR.Platform.Utility;




   ///<summary>
   /// Handles Max and Min for Cpb filter values.
   ///</summary>
   public class MaxMinCpb : IDisposable
   {
      #region Fields
      private const short MaxNoOfInputs = 3;
      /// <summary>
      /// Number of rows in every extrema and output grid; the second dimension is
      /// noOfSpectralLines.
      /// </summary>
      private const int   NoOfOutputs   = 2;
      #endregion


      #region Private
      protected bool disposed;

      /// <summary>
      /// Only element 0 is read in Compute. When this is null, accumulation
      /// is never blocked.
      /// </summary>
      private bool[]  autoCicRunning;
      /// <summary>
      /// Caller-owned input grids. Compute indexes them with the extrema's dimensions, so each must
      /// be at least NoOfOutputs by noOfSpectralLines.
      /// </summary>
      private short[,]   cpbMinInput;
      private short[,]   cpbMaxInput;
      private short[,]   cpbMinOutput;
      private short[,]   cpbMaxOutput;
      /// <summary>
      /// maxValue starts at short.MinValue and minValue at short.MaxValue, so the first folded
      /// input replaces every element.
      /// </summary>
      private short[,]   minValue;
      private short[,]   maxValue;
      private bool    running;
      private int     noOfSpectralLines;

      /// <summary>
      /// backEraseWrite is the next slot to fill and backEraseRead the oldest retained snapshot.
      /// backEraseBufferFull turns true once the writer has wrapped, and from then on the reader
      /// advances with it.
      /// </summary>
      private bool    ignoreBackErase;
      private short[,]   backEraseBuffer;
      private int     backEraseWrite;
      private int     backEraseRead;
      private bool    backEraseBufferFull;
      #endregion


      #region Properties
      public bool[] AutomaticCicRunning   { set {autoCicRunning    = value;} }
      public short[,]  CpbMaxInput           { set {cpbMaxInput  = value;} }
      public short[,]  CpbMinInput           { set {cpbMinInput  = value;} }
      public short[,]  CpbMaxOutput          { get {return cpbMaxOutput;} }
      public short[,]  CpbMinOutput          { get {return cpbMinOutput;} }
      #endregion


      /// <summary>
      /// Constructor.
      /// </summary>
      public MaxMinCpb()
      {
         running           = false;
         noOfSpectralLines = 36;

         // Create output buffers
         cpbMinOutput = new short[NoOfOutputs, noOfSpectralLines];
         cpbMaxOutput = new short[NoOfOutputs, noOfSpectralLines];

         // Create intermediate buffers
         minValue = new short[NoOfOutputs, noOfSpectralLines];
         maxValue = new short[NoOfOutputs, noOfSpectralLines];

         // Create back erase buffer
         int bufferLen      = 2 * NoOfOutputs * noOfSpectralLines;
         // Six snapshot slots. Each holds maxValue flattened row by row followed by minValue,
         // which is 72 + 72 = 144 shorts.
         backEraseBuffer    = new short[6, bufferLen];
         backEraseWrite     = 0;
         backEraseRead      = 0;
         backEraseBufferFull = false;

         ResetMaxMinValues();
      }


      /// <summary>
      /// Sets every extremum to its sentinel. Only the first noOfSpectralLines columns are touched,
      /// which matches the allocated width.
      /// </summary>
      private void ResetMaxMinValues()
      {
         int i, j, n;

         n = maxValue.GetLength(0);
         for (i = 0; i < n; i++)
         {
            for (j = 0; j < noOfSpectralLines; j++)
            {
               maxValue[i, j] = short.MinValue;
            }
         }

         n = minValue.GetLength(0);
         for (i = 0; i < n; i++)
         {
            for (j = 0; j < noOfSpectralLines; j++)
            {
               minValue[i, j] = short.MaxValue;
            }
         }
      }


      public  void CommandHandler(CommandType command, Object data)
      {
         switch(command)
         {
            case CommandType.BackErase:
               // After ResetBackErase the writer sits at 1 and only the reset snapshot is stored,
               // so a recall needs at least one later save. For example, Start followed by one
               // accumulating Compute leaves write at 2 and recalls the Start snapshot in slot 0.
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
               // The extrema are cleared before ResetBackErase, so the first ring slot holds the
               // cleared state. Continue keeps the extrema and only restarts the ring.
               ResetMaxMinValues();
               running = true;
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.Continue:
               running = true;
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.Stop:
               running = false;
               break;
            //---------------------------------------------------------------

            case CommandType.Reset:
               ResetMaxMinValues();
               running = false;
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.BufferOverrun:
               // Clears the extrema and the ring but leaves running unchanged.
               ResetMaxMinValues();
               ResetBackErase();
               break;
            //---------------------------------------------------------------

            case CommandType.Compute:
               // Only Timer3 ticks trigger a computation; data is unboxed to FrontendBase.Timers.
               if((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
               {
                  Compute();
               }
               break;
            //---------------------------------------------------------------

            case CommandType.AxisDescriptor:
            case CommandType.ResetLogging:
            case CommandType.None:
               // Not used
               break;
            //---------------------------------------------------------------

            default:
               // Any other command throws here, including ResetPeriodReport and ResetTotalPeriod,
               // which MaxMinPeak ignores.
               throw new ArgumentOutOfRangeException("MaxMinCpb: Unknown command:" + command);
            //---------------------------------------------------------------
         }
      }


      public void Compute()
      {
         short temp;
         int i, j, n;
         bool autoCIC;

         // Compute output
         autoCIC = (autoCicRunning == null) || (autoCicRunning[0] == false);
         // Accumulation is blocked while autoCicRunning[0] is true. The outputs below are still
         // refreshed in every case.
         if(running == true)
         {
            if(autoCIC == true)
            {
               n = maxValue.GetLength(0);
               int m = maxValue.GetLength(1);
               for (i = 0; i < n; i++)
               {
                  for(j = 0; j < m; j++)
                  {
                     temp          = cpbMaxInput[i, j];
                     // Element-wise maximum. For example, a stored 120 and an input of 150 give
                     // 150, and a later input of 90 keeps 150.
                     maxValue[i, j] = Math.Max(temp, maxValue[i, j]);
                  }
               }

               n = minValue.GetLength(0);
               m = minValue.GetLength(1);
               for (i = 0; i < n; i++)
               {
                  for(j = 0; j < m; j++)
                  {
                     temp          = cpbMinInput[i, j];
                     minValue[i, j] = Math.Min(temp, minValue[i, j]);
                  }
               }
               // One snapshot per accumulating tick, taken after both folds so the max and min
               // halves match.
               SaveBackErase();
            }
         }

         // Outputs are copied on every call, even when stopped or blocked, so readers always see
         // the current extrema.
         n = maxValue.GetLength(0);
         int l = maxValue.GetLength(1);
         for (i = 0; i < n; i++)
         {
            for(j = 0; j < l; j++)
            {
               cpbMaxOutput[i, j] = maxValue[i, j];
            }
         }

         n = minValue.GetLength(0);
         l = minValue.GetLength(1);
         for (i = 0; i < n; i++)
         {
            for (j = 0; j < l; j++)
            {
               // short.MaxValue means no input has lowered this element yet, so it is reported as
               // short.MinValue, the same value an untouched maximum shows.
               if(minValue[i, j] == short.MaxValue)
               {
                  cpbMinOutput[i, j] = short.MinValue;
               }
               else
               {
                  cpbMinOutput[i, j] = minValue[i, j];
               }
            }
         }
      }


      #region Back erase
      /// <summary>
      /// Resets the back erase buffer.
      /// </summary>
      private void ResetBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         // Restarting the ring discards the older snapshots and stores the current extrema in slot
         // 0 at once, which leaves write at 1.
         backEraseWrite       = 0;
         backEraseRead        = 0;
         backEraseBufferFull  = false;
         SaveBackErase();
      }


      /// <summary>
      /// Recalls the back erase buffer
      /// </summary>
      private void RecallBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         // Restores from backEraseRead, the oldest snapshot still in the ring. The layout is the
         // one SaveBackErase writes: all max values, then all min values.
         int bufIndex = 0;
         for (int o = 0; o < maxValue.GetLength(0); o++)
         {
            for (int i = 0; i < maxValue.GetLength(1); i++)
            {
               maxValue[o, i] = backEraseBuffer[backEraseRead, bufIndex];
               bufIndex++;
            }
         }

         for (int o = 0; o < minValue.GetLength(0); o++)
         {
            for (int i = 0; i < minValue.GetLength(1); i++)
            {
               minValue[o,i] = backEraseBuffer[backEraseRead, bufIndex];
               bufIndex++;
            }
         }
         // The restored state becomes the only snapshot, so a further BackErase needs another save
         // first.
         ResetBackErase();
      }


      /// <summary>
      /// Saves the back erase buffer
      /// </summary>
      private void SaveBackErase()
      {
         if (ignoreBackErase)
         {
            return;
         }
         int bufIndex = 0;
         for (int o = 0; o < maxValue.GetLength(0); o++)
         {
            for (int i = 0; i < maxValue.GetLength(1); i++)
            {
               backEraseBuffer[backEraseWrite, bufIndex] = maxValue[o,i];
               bufIndex++;
            }
         }

         for (int o = 0; o < minValue.GetLength(0); o++)
         {
            for (int i = 0; i < minValue.GetLength(1); i++)
            {
               backEraseBuffer[backEraseWrite, bufIndex] = minValue[o, i];
               bufIndex++;
            }
         }
         // The writer advances modulo the six slots. Once it has wrapped, each save overwrites the
         // oldest slot and the reader moves with it. For example, the seventh save since a reset
         // writes slot 0 and moves read to 1.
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
            if (ignoreBackErase)
            {
               // Every back-erase method returns early while the flag is set, so the null buffer
               // is not accessed through them.
               backEraseBuffer = null;
            }
            else if (backEraseBuffer == null)
            {
               // Re-enabling allocates a ring of the same shape; the indices keep their previous
               // values.
               backEraseBuffer = new short[6, 2 * NoOfOutputs * noOfSpectralLines];
            }
         }
      }
      #endregion


      #region Housekeeping
      ~MaxMinCpb()
      {
         Dispose(false);
      }


      public void Dispose()
      {
         // Both Dispose and the finalizer go through Dispose(bool), and the disposed flag makes it
         // act only once.
         GC.SuppressFinalize(this);
         Dispose(true);
      }


      protected virtual void Dispose(bool disposing)
      {
         lock(this)
         {
            if(!disposed)
            {
               if(disposing)
               {
                  // Only the caller-supplied references are released; the owned extrema and output
                  // grids stay allocated.
                  autoCicRunning  = null;
                  cpbMaxInput     = null;
                  cpbMinInput     = null; 
               }
               disposed = true;
            }
         }
      }
      #endregion
   }
}
