/*
 * Computes statistics of level distributions held as per-class counters in an int array, where
 * class i stands for the level underRangeLimit + i * classWidth. It returns the sample standard
 * deviation of one distribution and Ln values, which are the levels exceeded by a given share of
 * counts. Percentages are in hundredths of a percent, so 1000 means 10.00 %. Both LnValues
 * overloads sort the requested percentages, run LnValuesSorted on a slice of the counter array
 * chosen by an offset, and write the results back in the caller's order.
 */
using System;
using System.Linq;

namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Class containing calculations regarding statistical algorithms
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Standard deviation of a level distribution
        /// </summary>
        public static short StdDev(int[] levelCounters, int offset, int noLevelCounters, short underRangeLimit, short classWidth)
        {
            // Accumulates the count-weighted sum and sum of squares in a single pass, so the
            // variance follows from the shortcut formula without a second walk over the counters.
            double sumPower = 0.0;
            double sumSquarePower = 0.0;
            double centerOfClass = underRangeLimit;
            double squaredCenter = centerOfClass * centerOfClass;
            int totalCounter = 0;

            for (int index = 0; index < noLevelCounters; index++)
            {
                int counter = levelCounters[offset + index];
                sumPower += counter * centerOfClass;
                sumSquarePower += counter * squaredCenter;
                centerOfClass += classWidth;
                squaredCenter = centerOfClass * centerOfClass;
                totalCounter += counter;
            }

            // With fewer than two counts the divisor N - 1 would be zero or negative, so No_Data
            // is returned instead.
            if (totalCounter < 2)
                return CalculationSupport.No_Data;

            double mean = sumPower / totalCounter;
            // Sample standard deviation is sqrt((sum of n times x squared - N times mean squared)
            // / (N - 1)), rounded to a short. For example, one count each at levels 0 and 10 gives
            // sum 10, squares 100 and mean 5, so (100 - 50) / 1 = 50 and the result is 7.
            return (short)Math.Round(Math.Sqrt((sumSquarePower - totalCounter * mean * mean) / (totalCounter - 1)));
        }

        /// <summary>
        /// LnValues function from classLab datasheet
        /// </summary>
        public static short[] LnValues(short[] lnPercentages, int[] levelCounters, int offset, int noLevelCounters, int totalCounter,
            int underRangeCounter, int overRangeCounter, short underRangeLimit, short overRangeLimit, short classWidth)
        {
            int noOfLnValues = lnPercentages.Length;
            // Sorts a copy so the caller's array keeps its order, and sorts the index array
            // alongside it so each sorted entry remembers its origin. For example, {9000, 1000,
            // 5000} becomes {1000, 5000, 9000} with indices {1, 2, 0}.
            short[] sortedPercentages = (short[])lnPercentages.Clone();
            int[] sortedIndices = new int[noOfLnValues];
            for (int i = 0; i < noOfLnValues; ++i)
                sortedIndices[i] = i;
            Array.Sort(sortedPercentages, sortedIndices);

            short[] tempResult = new short[noOfLnValues];
            short[] result = LnValuesSorted(sortedPercentages, levelCounters, offset, noLevelCounters,
                totalCounter, underRangeCounter, overRangeCounter, underRangeLimit, overRangeLimit, classWidth);

            // Scatters each sorted result back to its original slot, so in the example the result
            // for 1000 lands in tempResult[1].
            for (int i = 0; i < noOfLnValues; ++i)
                tempResult[sortedIndices[i]] = result[i];

            return tempResult;
        }

        // This function assumes that the Ln parameters are sorted in an ascending order.
        /// <summary>
        /// Calculating LnValues sorted ascending
        /// </summary>
        public static short[] LnValuesSorted(short[] lnPercentages, int[] levelCounters, int offset, int noLevelCounters, int totalCounter,
            int underRangeCounter, int overRangeCounter, short underRangeLimit, short overRangeLimit, short classWidth)
        {
            int noOfLnValues = lnPercentages.Length;

            short[] lnValues = new short[noOfLnValues];

            int indexLnParam = 0;
            // When no total is supplied, it is rebuilt from the class counters alone, without the
            // under-range and over-range counts. If those counters are all zero too, every Ln
            // value becomes No_Data.
            if (totalCounter == 0) // Not capdata calc. Local calc. on empty dsg
            {
                for (int index = noLevelCounters - 1; index >= 0; index--)
                    totalCounter += levelCounters[offset + index];
            }

            // First, percentages at or below the over-range share get overRangeLimit. For example,
            // 3 over-range counts out of 100 give 300, so both 100 and 300 return overRangeLimit.
            if (totalCounter != 0)
            {
                // 4.1.1.1 LnValuesSorted
                short overRangePercentage = (short)(10000.0 * overRangeCounter / totalCounter);

                // a) 
                while (indexLnParam < noOfLnValues && lnPercentages[indexLnParam] <= overRangePercentage)
                    lnValues[indexLnParam++] = overRangeLimit;

                // b)
                int levelCounterSum = overRangeCounter;
                // Walks the classes from the highest level down, with a running total that starts
                // at the over-range count, so the running share is the fraction of counts at or
                // above the current class.
                for (int levelCounterIndex = noLevelCounters - 1; levelCounterIndex >= 0; levelCounterIndex--)
                {
                    levelCounterSum += levelCounters[offset + levelCounterIndex];
                    var intPercentageFromN = (int)(10000.0 * levelCounterSum / totalCounter);

                    // A class with a zero count leaves the share unchanged, so no new percentage
                    // is reached there and its count is never used as a divisor.
                    while (indexLnParam < noOfLnValues && lnPercentages[indexLnParam] <= intPercentageFromN)
                    {
                        // Starts from the class level and adds classWidth times the surplus
                        // (running total minus total * p / 10000) divided by the class count. For
                        // example, classWidth 10, underRangeLimit 0, class 5 with 4 counts, a
                        // running total of 10 out of 100 and p = 800 give 50 + 10 / 4 * (10 - 8) =
                        // 55.
                        lnValues[indexLnParam] = (short)(levelCounterIndex * classWidth + underRangeLimit);
                        lnValues[indexLnParam] += (short)((double)classWidth / levelCounters[offset + levelCounterIndex]
                            * (levelCounterSum - (double)totalCounter * lnPercentages[indexLnParam] / 100.0 / 100.0));
                        indexLnParam++;
                    }
                }
            }

            // Fill remaining lnValues with NO_DATA
            if (indexLnParam < noOfLnValues)
            {
                // Percentages the running share never reaches, such as those covered only by
                // under-range counts, are marked No_Data.
                for (int indexNoData = indexLnParam; indexNoData < noOfLnValues; ++indexNoData)
                    lnValues[indexNoData] = CalculationSupport.No_Data;
            }
            return lnValues;
        }

        /// <summary>
        /// LnValue calculations for multiple time included deciads
        /// </summary>
        public static short[][] LnValues(int noDistributions, short[] lnPercentages, int[] levelCounters, int initialOffset, 
            int noLevelCounters, int[] totalCounter, int[] underRangeCounter, int[] overRangeCounter, short underRangeLimit,
            short overRangeLimit, short classWidth)
        {
            int noOfLnValues = lnPercentages.Length;
            short[] sortedPercentages = (short[])lnPercentages.Clone();
            int[] sortedIndices = new int[noOfLnValues];
            for (int i = 0; i < noOfLnValues; ++i)
                sortedIndices[i] = i;
            Array.Sort(sortedPercentages, sortedIndices);

            // The result is indexed [Ln parameter][distribution], giving one row per requested
            // percentage with one value for each distribution.
            short[][] tempResult = new short[noOfLnValues][];
            for (int i = 0; i < noOfLnValues; ++i)
                tempResult[i] = new short[noDistributions];

            short[] result;
            int offset = initialOffset;

            for (int index = 0; index < noDistributions; ++index)
            {
                // Each distribution supplies its own total, under-range and over-range counters at
                // the same index, while the limits and class width are shared.
                result = LnValuesSorted(sortedPercentages, levelCounters, offset, noLevelCounters,
                    totalCounter[index], underRangeCounter[index], overRangeCounter[index], underRangeLimit,
                    overRangeLimit, classWidth);
                for (int i = 0; i < noOfLnValues; ++i)
                    tempResult[sortedIndices[i]][index] = result[i];

                // Distributions lie back to back in levelCounters, each levelCounters.Length /
                // noDistributions entries long. For example, 300 counters and 3 distributions give
                // slices starting at initialOffset, +100 and +200.
                offset += levelCounters.Length / noDistributions;
            }

            return tempResult;
        }
    }
}
