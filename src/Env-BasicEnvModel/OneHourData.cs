/*
 * Builds one-hour noise results from a stream of completed one-minute result sets. On each Timer3
 * compute command, Compute adds a finished minute's linear doses, dB sums, extremes, level
 * histogram and utility board readings to running totals, and it polls GPS to build a position
 * average. The first minute added sets the hour boundaries, so the hour ends on a clock hour
 * shifted by the minutes part of the local time offset. When the count reaches sixty minute slots,
 * the totals become dB values, statistics and a per-mil histogram, and endOfData is raised. The
 * next compute call resets before adding anything new. OneMinuteInputs must be set before the
 * first compute command.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Summary description for OneHourData.
    /// Provides one-hour data that can be saved to hard disk or USB. 
    /// The OneHourData aggregates the OneMinuteData, provides automatic call of reset and accepts settings commands.
    /// </summary>
    public class OneHourData : IDisposable
    {
        #region Class constants
        private const int duration = 60*60; //seconds
        /// <summary>Class width [0.01dB].</summary>
        private const short classWidth = 100;
        private const int noClasses = 110;
        #endregion
        //--------------------------------------
        #region Private variables
        /// <summary>Use to check for multiple calls</summary>
        protected bool disposed;
        private IMeasurementMachine measurementMachine;
        private FrontendBase frontEnd;
        private GpsHandler gpsHandler; 
        private FreqWeight frequencyWeighting;
        private TimeWeight timeWeighting;
        /// <summary>
        /// Three times the frequency weighting plus the time weighting, recalculated whenever
        /// either weighting is set.
        /// </summary>
        private int weightingIndex;
        /// <summary>
        /// True from a reset until minute 59 of the hour has been counted, so settings can change
        /// only before the hour is nearly complete.
        /// </summary>
        private bool setupAllowed;
        /// <summary>
        /// Minute-of-hour slot of the next minute to add. It also indexes the 60-element utility
        /// board arrays, so it stays in 0..59 while adding, and reaching 60 closes the hour.
        /// </summary>
        private int countMinutes;
        /// <summary>
        /// Number of samples behind the dose sums, summed from the minute inputs; it divides both
        /// the dose sums and the dB sums.
        /// </summary>
        private int leqDoseCount;
        /// <summary>
        /// Sums of linear doses; averaging happens in the linear domain and only the result is
        /// converted back to dB.
        /// </summary>
        private double leqDose;
        private double leq2Dose;
        private double lieqDose;
        /// <summary>
        /// Sums of the levels and of their squares in 0.01 dB, used for the arithmetic mean and the
        /// standard deviation.
        /// </summary>
        private double sumdB;
        private double sumdBSquare;
        /// <summary>
        /// Totals of the minutes' under-range, over-range and all-sample counters, used for the
        /// percentages and the histogram.
        /// </summary>
        private int underRangeCounter;
        private int overRangeCounter;
        private int totalCounter;
        /// <summary>
        /// Raw sample counts per 1 dB class, added from each minute and turned into per mil at the
        /// end of the hour.
        /// </summary>
        private int[] distribution;
        private OneMinuteDataInOut oneMinuteInputs;
        private OneHourDataInOut outputs;
        #endregion
        //--------------------------------------
        #region Interface
        /// <summary>Inputs interface 
        /// </summary>
        public OneMinuteDataInOut OneMinuteInputs
        {
            set { oneMinuteInputs = value; }
        }
        /// <summary>Outputs interface.
        /// </summary>
        public OneHourDataInOut Outputs
        {
            get { return outputs; }
        }
        /// <summary>Set the front-end. 
        /// </summary>
        public FrontendBase FrontEnd
        {
            set { frontEnd = value; }
        }
        /// <summary>Set the frequency weighting ()
        /// </summary>
        public FreqWeight FrequencyWeighting
        {
            // Setting either weighting recalculates weightingIndex at once, so the two setters can
            // be called in any order.
            set { frequencyWeighting = value; WeightingIndex(); }
        }
        /// <summary>Set the time weighting
        /// </summary>
        public TimeWeight TimeWeighting
        {
            set { timeWeighting = value; WeightingIndex(); }
        }
        /// <summary>Query interface
        /// </summary>
        public bool SetupAllowed
        {
            get { return setupAllowed; }
        }
        #endregion
        #region Constructor/Destructor
        /// <summary>Constructor for the OneHourData class
        /// </summary>
        public OneHourData(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            if (measurementMachine != null)
            {
                // The GPS handler is taken only when a machine is given; the cast requires the
                // machine to be a MeasurementMachineNMT.
                this.gpsHandler = ((MeasurementMachineNMT)measurementMachine).GpsHandler;
            }
            frequencyWeighting = FreqWeight.A;
            timeWeighting = TimeWeight.Fast;
            WeightingIndex();

            // output data has 110 distribution classes
            distribution = new int[noClasses];
            // Output arrays are allocated once here and Reset only clears their contents, so
            // references held by readers remain valid.
            outputs = new OneHourDataInOut( noClasses);

            // Reset writes into outputs and distribution, so it must run after both are allocated.
            Reset(1);
        }
        /// <summary>Handing commands.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                // Start begins a new hour from scratch. Compute reacts only to Timer3 and ignores
                // the other timer values.
                case CommandType.Start:
                    Reset(2);
                    break;
                case CommandType.Compute:
                    if ((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reset one hour data.
        /// </summary>
        public void Reset(int caller)
        {
            countMinutes = 0;
            leqDose = 0.0;
            leq2Dose = 0.0;
            lieqDose = 0.0;
            leqDoseCount = 0;
            sumdB = 0.0;
            sumdBSquare = 0.0;
            // Extremes start at the opposite end of the short range so that the first minute's
            // Max/Min replaces them. Leq and the similar fields keep -32768 until an hour
            // completes.
            outputs.overload = false;
            outputs.leq = -32768f;
            outputs.lieq = -32768f;
            outputs.lmaxLeq = -32768f;
            outputs.lminLeq = 32767f;
            outputs.lmax = -32768f;
            outputs.lmin = 32767f;
            outputs.mean = -32768f;
            outputs.stdDev = -32768f;
            underRangeCounter = 0;
            overRangeCounter = 0;
            totalCounter = 0;
            for (int i = 0; i < distribution.Length; i++)
            {
                distribution[i] = 0;
            }
            outputs.endOfData = false;
            setupAllowed = true;
            outputs.latitude = 0;
            outputs.longitude = 0;
            outputs.altitude = 0;
            // Position error starts at 1000 m, so the first valid GPS fix with a smaller error
            // sets positionError and timeStamp.
            outputs.positionError = 1000.0;
            outputs.timeStamp = new System.DateTime();
            outputs.gpsDataCount = 0;
            outputs.gpsDataValidCount = 0;
            // Each min starts at MaxValue and each max at MinValue, so the first valid fix sets
            // both.
            outputs.longitudeMin = double.MaxValue;
            outputs.longitudeMax = double.MinValue;
            outputs.latitudeMin = double.MaxValue;
            outputs.latitudeMax = double.MinValue;
            // Clears the per-minute utility board slots; 60 matches the array size that
            // OneHourDataInOut allocates.
            for (int i = 0; i < 60; i++)
            {
                outputs.ubTemperature[i]   = 0;
                outputs.ubMainsVoltage[i]  = 0;
                outputs.ubDcVoltage[i]     = 0;
                outputs.ubBatteryVoltage[i] = 0;
            }

            // The handler counters are zeroed so that gpsDataCount and gpsDataValidCount count
            // only fixes from this hour.
            if (this.gpsHandler != null)
            {
                this.gpsHandler.DataCount = 0;
                this.gpsHandler.DataValidCount = 0;
            }
        }
        #endregion
        #region Private methodes
        /// <summary>Aggregate one minute dosis results.
        /// </summary>
        private void Compute()
        {
            // A completed hour stays readable in outputs until the next compute call, which clears
            // it before accumulating again.
            if (outputs.endOfData)
            {
                Reset(0);
            }
            // Minute data are added only on the call where that minute is complete, while GPS is
            // polled on every call.
            if (oneMinuteInputs.endOfData)
            {
                if (countMinutes == 0)
                {
                    // offset holds only the minutes component of local minus UTC time, in ticks,
                    // so whole-hour offsets do not move the hour boundary.
                    long offset = ((((MeasurementMachineNMT)measurementMachine).CurrentLocalTime - 
                                    ((MeasurementMachineNMT)measurementMachine).CurrentTime).Minutes) *
                                    TimeSpan.TicksPerMinute;
                    // Floors the start time, shifted by offset, to a whole hour and then shifts it
                    // back. Example with an offset of 30 min and a first minute at 10:23: 10:53
                    // floors to 10:00 and start becomes 09:30. stopTime is then 10:30 and
                    // countMinutes is 53, so only 7 minutes are added to this first hour.
                    long start = (oneMinuteInputs.startTime.Ticks + offset) /
                                  TimeSpan.TicksPerHour;
                    start = start * TimeSpan.TicksPerHour - offset;
                    outputs.startTime = oneMinuteInputs.startTime;
                    outputs.stopTime = new DateTime(start) + new TimeSpan(TimeSpan.TicksPerHour);
                    // A minute starting mid-hour sets countMinutes above zero, so a partial first
                    // hour still ends at the clock boundary and the earlier utility slots stay 0.
                    countMinutes = (int)((oneMinuteInputs.startTime.Ticks - start) / (TimeSpan.TicksPerMinute));
                }
                // The minute's raw accumulators are summed rather than its averages, so each
                // minute counts in proportion to its number of samples.
                leqDose += oneMinuteInputs.leqDose;
                leq2Dose += oneMinuteInputs.leq2Dose;
                lieqDose += oneMinuteInputs.lieqDose;
                leqDoseCount += oneMinuteInputs.leqDoseCount;
                sumdB += oneMinuteInputs.leqSum;
                sumdBSquare += (double)oneMinuteInputs.leqSumSquare;
                // Extremes are still in 0.01 dB here; they are scaled to dB only when the hour
                // closes.
                outputs.lmax = (float)Math.Max((double)oneMinuteInputs.lmax, (double)outputs.lmax);
                outputs.lmin = (float)Math.Min((double)oneMinuteInputs.lmin, (double)outputs.lmin);
                outputs.lmaxLeq = (float)Math.Max((double)oneMinuteInputs.lmaxLeq, (double)outputs.lmaxLeq);
                outputs.lminLeq = (float)Math.Min((double)oneMinuteInputs.lminLeq, (double)outputs.lminLeq);
                if (oneMinuteInputs.overload)
                {
                    outputs.overload = true;
                }
                int i;
                // Classes 0..109 of statistics are added one by one; indices 110, 111 and 112 hold
                // the minute's total, under-range and over-range counts.
                for (i = 0; i < noClasses; i++)
                {
                    distribution[i] += oneMinuteInputs.statistics[i];
                }
                totalCounter  += oneMinuteInputs.statistics[noClasses];
                underRangeCounter += oneMinuteInputs.statistics[noClasses+1];
                overRangeCounter  += oneMinuteInputs.statistics[noClasses+2];

                // Each minute's single utility board reading is stored in its minute-of-hour slot.
                outputs.ubTemperature[countMinutes] = oneMinuteInputs.ubTemperature;
                outputs.ubMainsVoltage[countMinutes] = oneMinuteInputs.ubMainsVoltage;
                outputs.ubDcVoltage[countMinutes] = oneMinuteInputs.ubDcVoltage;
                outputs.ubBatteryVoltage[countMinutes] = oneMinuteInputs.ubBatteryVoltage;

                countMinutes = countMinutes +1;
            }
            GetGpsData();
            // At 59 counted minutes, setup is blocked for the final minute; Reset reopens it.
            if (countMinutes == 59)
            {
                setupAllowed = false;
            }
            // The hour closes only when the count is exactly 60. Leq and LIeq default to 0 when no
            // samples were accumulated.
            if (countMinutes == 60)
            {
                outputs.leq = 0f;
                outputs.lieq = 0f;
                if (leqDoseCount != 0)
                {
                    // TodB100 turns the mean linear dose into 0.01 dB, and dividing by 100 gives
                    // dB.
                    outputs.leq = (float)((DB100.TodB100(leqDose / leqDoseCount)) / 100.0);
                    outputs.leq2 = (float)((DB100.TodB100(leq2Dose / leqDoseCount)) / 100.0);
                    outputs.lieq = (float)((DB100.TodB100(lieqDose / leqDoseCount)) / 100.0);
                }
                outputs.lmaxLeq = (float) (outputs.lmaxLeq / 100.0);
                outputs.lminLeq = (float) (outputs.lminLeq / 100.0);
                outputs.lmax = (float) (outputs.lmax / 100.0);
                outputs.lmin = (float) (outputs.lmin / 100.0);
                // Position sums are averaged over the valid fixes and then written as degrees*100
                // plus minutes. With no valid fix they stay 0.
                if (outputs.gpsDataValidCount != 0)
                {
                    outputs.latitude = ConvertCoordinateToDecimalMinutes( outputs.latitude / outputs.gpsDataValidCount );
                    outputs.longitude = ConvertCoordinateToDecimalMinutes (outputs.longitude / outputs.gpsDataValidCount);
                    outputs.altitude = outputs.altitude / outputs.gpsDataValidCount;
                }
                CalculateStatistics();
                outputs.endOfData = true;
            }
        }

        private double ConvertCoordinateToDecimalMinutes(double coordinateDegree)
        {
            // Example: 47.5 degrees gives iInt 47 and faction 30.0, and the method returns 4730.0.
            int iInt = (int)Math.Floor(coordinateDegree);
            double faction = (coordinateDegree - iInt) * 60.0;
            return (double)(iInt * 100 + faction);
        }

        private void CalculateStatistics()
        {
            // Results stay 0 when there are too few samples, which also avoids dividing by zero
            // below.
            outputs.mean = 0f;
            outputs.stdDev = 0f;
            outputs.underRangePercent = 0f;
            outputs.overRangePercent = 0f;
            for (int i = 0; i < distribution.Length; i++)
            {
                outputs.distribution[i] = 0;
            }

            // Dose calculation
            if (leqDoseCount >= 2)
            {
                // Mean and sample standard deviation come from sums in 0.01 dB, divided by 100 for
                // dB. Example with 6000 and 6200: n=2, sum 12200 and sum of squares 74440000.
                // (2*74440000 - 12200^2)/(2*1) = 20000, whose square root is 141.4, giving a mean
                // of 61.0 dB and an SD of 1.41 dB.
                outputs.mean = (float) ((sumdB / (double)leqDoseCount) / 100.0);
                // Estimated SD using computational efficiant expression
                outputs.stdDev =  (float) (Math.Sqrt( ( (double)leqDoseCount * sumdBSquare - sumdB * sumdB ) / 
                                            ( (double)leqDoseCount * ((double)leqDoseCount - 1.0) ) ) / 100.0 );
            }
            // Distribution counters
            if (totalCounter >= 2)
            {
                outputs.underRangePercent = (float)( 100.0 * (double)underRangeCounter / (double)totalCounter);
                outputs.overRangePercent = (float)( 100.0 * (double)overRangeCounter / (double)totalCounter);
                // Under-range and over-range samples are folded into the first and last class so
                // that the histogram covers all samples.
                distribution[0] += underRangeCounter;
                distribution[distribution.Length - 1] += overRangeCounter;
                int sum = 0;
                int max = 0;
                int maxIndex = 0;
                for( int i = 0; i < distribution.Length; i++)
                {
                    // Each class becomes its per mil of all samples, rounded, and the first class
                    // holding the largest value is remembered.
                    outputs.distribution[i] = (short)Math.Round(((double)(distribution[i]) * 1000.0 / (double)totalCounter));
                    if ( outputs.distribution[i] > max)
                    {
                        max = outputs.distribution[i];
                        maxIndex = i;
                    }
                    // The rounding remainder 1000 - sum goes to the largest class so that the
                    // classes add up to 1000. For example, three equal classes of 333 sum to 999,
                    // and the first one becomes 334.
                    sum += outputs.distribution[i];
                }
                // Improve rounding error to a sum of 1000 [‰]
                outputs.distribution[maxIndex] += (short)(1000 - sum);
            }
        }

        /// <summary>
        /// Get current GPS data.
        /// </summary>
        private void GetGpsData()
        {
            // When the handler reports no parsed data, nothing is accumulated on this call.
            if (!this.gpsHandler.ParseGpsDataSimple())
            {
                return;
            }
            double newLat = this.gpsHandler.Latitude;
            double newLon = this.gpsHandler.Longitude;
            double newAlt = this.gpsHandler.Altitude;
            double newPositionError = this.gpsHandler.PositionError;

            // The handler's counters grow over the hour. Only an increase in the valid count marks
            // a new fix to add, so the same fix is not summed twice.
            if (this.gpsHandler.DataCount > outputs.gpsDataCount)
            {
                outputs.gpsDataCount = this.gpsHandler.DataCount;
            }

            if (this.gpsHandler.DataValidCount > outputs.gpsDataValidCount)
            {
                outputs.gpsDataValidCount = this.gpsHandler.DataValidCount;

                outputs.latitudeMax  = Math.Max( outputs.latitudeMax, newLat );
                outputs.latitudeMin  = Math.Min( outputs.latitudeMin, newLat );
                outputs.longitudeMax = Math.Max( outputs.longitudeMax, newLon );
                outputs.longitudeMin = Math.Min( outputs.longitudeMin, newLon );
                
                // The averaged position sums use the handler's decimal-degree properties, while
                // the bounds above use Latitude and Longitude.
                outputs.latitude += this.gpsHandler.LatitudeDecimalDegrees;
                outputs.longitude += this.gpsHandler.LongitudeDecimalDegrees;
                outputs.altitude += newAlt;

                // The most accurate fix wins, and the machine's UTC time at that moment is kept as
                // timeStamp.
                if ( newPositionError < outputs.positionError)
                {
                    outputs.positionError = newPositionError;
                    outputs.timeStamp = ((MeasurementMachineNMT)this.measurementMachine).CurrentTime;
                }
            }
        }

        /// <summary>Calculate weighting index for arrays.
        /// </summary>
        private void WeightingIndex()
        {
            // Example: frequency index 1 and time index 2 give 5.
            weightingIndex = 3 * (int)frequencyWeighting + (int)timeWeighting;
        }
        #endregion
        //--------------------------------------
        #region Destructor/Constructor
        /// <summary>Destructor for OneHourData class.
        /// </summary>
	    ~OneHourData()
		{
            // The finalizer passes false, so references are cleared only by an explicit Dispose.
            Dispose(false);
		}

        /// <summary>Public Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>Dispose
        /// </summary>
        /// <param name="disposing">true if explicitly called via Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            // The lock and the disposed flag make any later Dispose call do nothing.
            lock (this)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        // We are in an user initiated call, dispose managed resources
                        oneMinuteInputs = null;
                        frontEnd = null;
                        measurementMachine = null;
                    }
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
