/*
 * Collects timing statistics per operation name, keyed in a static hashtable. Start and End
 * bracket an operation, and calls to them are omitted unless MODEL_PERFORMANCE is defined where
 * they are made. DisplayStatistics writes a tab-separated table when the trace switch enables info
 * output. The first completed measurement for each name is kept apart as the initial time, and
 * later ones feed the count, sum, sum of squares, minimum and maximum.
 */
using System;
using System.Diagnostics;
using System.Collections;

using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Application
{
   public class ModelPerformance
   {
      private class PerformanceInfo
      {
         public long count;
         public int callDepth;
         public int maxCallDepth;
         public double initialTime;
         public double time;
         public double timeSqr;
         public double maxTime;
         /// <summary>
         /// -1 marks that no measurement is in progress, and End rejects a name whose start is
         /// still -1.
         /// </summary>
         public long startTime = -1;
         public long endTime = -1;
         public double minTime = double.MaxValue;
      }

      private static PRIROLOR.Platform.Tools.Debug.TraceSwitch performanceTrace = new PRIROLOR.Platform.Tools.Debug.TraceSwitch("ModelPerformance", "Timing for major Model operations");

      private static long frequency;
      private static Hashtable performanceInfo = new Hashtable();

      [Conditional("MODEL_PERFORMANCE")]
      public static void End(ModelPerformanceType type)
      {
         End(type.ToString());
      }

      [Conditional("MODEL_PERFORMANCE")]
      public static void End(string type)
      {
         // Requires a matching earlier Start for the same name.
         PerformanceInfo info = (PerformanceInfo)performanceInfo[type];
         if (info == null || info.startTime < 0)
            throw new InvalidOperationException("ModelPerformance.Start not called for: " + type);

         PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceCounter(ref info.endTime);
         // Post-increment: when count is 0 the result goes to initialTime, and each later End adds
         // to the statistics.
         if (info.count++ >= 1)
         {
            // Elapsed counter ticks divided by the frequency read once in the static constructor.
            double totalTime = (double)(info.endTime - info.startTime) / (double)frequency;
            info.time += totalTime;
            info.timeSqr += totalTime * totalTime;
            if (totalTime < info.minTime)
               info.minTime = totalTime;
            if (totalTime > info.maxTime)
               info.maxTime = totalTime;
         }
         else
            info.initialTime = (double)(info.endTime - info.startTime) / (double)frequency;
         // Nested Start calls share one startTime, so each overwrites it and an inner End measures
         // from the latest Start; the markers are cleared only when the depth returns to zero.
         info.callDepth--;
         if (info.callDepth == 0)
         {
            info.startTime = -1;
            info.endTime = -1;
         }
         else if (info.callDepth < 0)
            throw new InvalidOperationException("ModelPerformance.End called to many times for: " + type);
      }

      public static void DisplayStatistics()
      {
         if (!performanceTrace.TraceInfo)
            return;

         ArrayList sortedKeys = new ArrayList();
         foreach (DictionaryEntry entry in performanceInfo)
            sortedKeys.Add((string)entry.Key);
         sortedKeys.Sort();

         PRIROLOR.Platform.Tools.Debug.Trace("ModelPerformance - Type\tCount (-initial)\tTime (min-initial)\tTime (avg-initial)\tTime (max-initial)\tTime (stddev-initial)\tTime (total-initial)\tTime (initial)\tMax call depth");
         for (int i = 0, l = sortedKeys.Count; i < l; i++)
         {
            PerformanceInfo info = (PerformanceInfo)performanceInfo[(string)sortedKeys[i]];
            // n excludes the initial measurement; avg and stdDev print as -1 when too few samples
            // exist.
            long n = info.count - 1;
            double avg = n > 0 ? info.time / n : -1;
            // Sample standard deviation from the running sums: times 2 and 4 give time 6, timeSqr
            // 20 and n 2, so (20 - 36/2)/1 = 2 and stdDev is about 1.414.
            double stdDev = n > 1 ? Math.Sqrt((info.timeSqr - info.time * info.time / n) / (n - 1)) : -1;
            PRIROLOR.Platform.Tools.Debug.Trace(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}"
               , sortedKeys[i], n
               , info.minTime == double.MaxValue ? -1 : info.minTime, avg, info.maxTime, stdDev
               , info.time, info.initialTime
               , info.maxCallDepth));
         }
      }

      [Conditional("MODEL_PERFORMANCE")]
      public static void Start(ModelPerformanceType type)
      {
         Start(type.ToString());
      }

      [Conditional("MODEL_PERFORMANCE")]
      public static void Start(string type)
      {
         PerformanceInfo info = (PerformanceInfo)performanceInfo[type];
         if (info == null)
         {
            info = new PerformanceInfo();
            // A name is created on its first Start and never removed.
            performanceInfo.Add(type, info);
         }
         info.callDepth++;
         if (info.callDepth > info.maxCallDepth)
            info.maxCallDepth = info.callDepth;
         PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceCounter(ref info.startTime);
      }

      static ModelPerformance()
      {
         PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceFrequency(ref frequency);
      }
   }
}
