using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>The ouput on-hour data interface to the BasicEnv Controller through 
    /// MeasureResults.
    /// </summary>
    public class OneHourDataInOut
    {
        /// <summary>Flag indicating an overload has occured during the one hour measurement period.
        /// </summary>
        public bool overload;
        /// <summary>Equivalent (A-weigted) sound level (Leq).  The sound level is a mean sound level measured in dB(A) per second over the one hour measurement period.
        /// </summary>
        public float leq;
        /// <summary>Equivalent (C-weigted) sound level (Leq).  The sound level is a mean sound level measured in dB(C) per second over the one hour measurement period.
        /// </summary>
        public float leq2;
        /// <summary>Equivalent (A-weigted) impulse sound level (LIeq).  The sound level is a mean impulse sound level measured in dB(A1s) per second over the one hour measurement period.
        /// </summary>
        public float lieq;
        /// <summary>The highest equivalent A-weighted sound level (Leq) of the one minute periods within the one hour measurement period.
        /// </summary>
        public float lmaxLeq;
        /// <summary>The lowest equivalent A-weighted sound level (Leq) of the one minute periods within the one hour measurement period.
        /// </summary>
        public float lminLeq;
        /// <summary>The higest A-weigted sound level (Lmax) of all samples within the one hour measurement period.
        /// </summary>
        public float lmax;
        /// <summary>The lowest A-weighted sound level (Lmin) of all samples within the one hour measurement period.
        /// </summary>
        public float lmin;
        /// <summary>The mean of A-weighted sound levels evaluated over the one hour measurement period.
        /// </summary>
        public float mean;
        /// <summary>The standard deviation of A-weighted sound levels evaluated over the one hour measurement period.
        /// </summary>
        public float stdDev;
        /// <summary>The distribution evaluated on the A-weigted sound levels arranged in 110 amplitudes equal bins over the one hour measurement period.  The width of a bin is 1 dB. The lower edge of the class 0 is determined by the lower limit of startlevel. The units are per mil.
        /// </summary>
        public short[] distribution;
        /// <summary>The ratio [%] of the samples below the start level over the one hour measurement period.
        /// </summary>
        public float underRangePercent;
        /// <summary>The ratio [%] of the samples at or above the upper edge of the distribution over the one hour measurement period.
        /// </summary>
        public float overRangePercent;
        /// <summary>Date and time giving start time of the evaluated one-hour period.
        /// </summary>
        public DateTime startTime;
        /// <summary>Date and time giving stop time of the evaluated one-hour period.
        /// </summary>
        public DateTime stopTime;
        /// <summary>Flag indicating whether the data set is complete or in the process of being complete.
        /// </summary>
        public bool endOfData;
        /// <summary>GSPS WGS-84 Latitude.  Positive value refers to the North half of the earth, negative value the South half.
        /// </summary>
        public double latitude;
        /// <summary>GSPS WGS-84 Longitude position.  Positive value refers to the East half of the earth, negative value the West half.
        /// </summary>
        public double longitude;
        /// <summary>GSPS WGS-84 altitude [m] above the nominal sea level.
        /// </summary>
        public double altitude;
        /// <summary>Horizontal accuracy estimate [m] of the position, usually 10 m at 50 % probability. Discrete values are assigned when no GPS is available:  VdbData.LargePositionError, VdbData.OutOfMemoryError, VdbData.OutOfFunctionError
        /// </summary>
        public double positionError;
        /// <summary>System clock time [UTC] of the determination of the position for which it was most accurate.
        /// </summary>
        public DateTime timeStamp;
        /// <summary>Number of datasets received.
        /// </summary>
        public int gpsDataCount;
        /// <summary>Number of valid datasets for combining.
        /// </summary>
        public int gpsDataValidCount;
        /// <summary>The lowest valid CTP longitude position [degree] occured during the evaluated one-hour period
        /// </summary>
        public double longitudeMin;
        /// <summary>The highest valid CTP longitude position [degree] occured during the evaluated one-hour period
        /// </summary>
        public double longitudeMax;
        /// <summary>The lowest valid CTP latitude position [degree] occured during the evaluated one-hour period
        /// </summary>
        public double latitudeMin;
        /// <summary>The highest valid CTP latitude position [degree] occured during the evaluated one-hour period
        /// </summary>
        public double latitudeMax;
        /// <summary>Utility board temperature mean value, refer to simulink calculation for the 1 min values with the index [count/samplesPerSecond]
        /// </summary>
        public short[] ubTemperature;
        /// <summary>Utility board main voltage ([V]) mean value.
        /// </summary>
        public short[] ubMainsVoltage;
        /// <summary>Utility board voltages from circuit outside the board, ([V]) mean value.
        /// </summary>
        public short[] ubDcVoltage;
        /// <summary>Utility board battery voltage ([V]) mean value.
        /// </summary>
        public short[] ubBatteryVoltage;

        /// <summary>Constructor for OneHourDataInOut
        /// </summary>
        public OneHourDataInOut( int noClasses)
        {
            // Length must equal the class count used for the counters in OneMinuteData.
            this.distribution = new short[ noClasses];
            // The four per-minute arrays need exactly 60 slots because OneHourData indexes them by
            // minute of hour.
            this.ubTemperature    = new short[60];
            this.ubMainsVoltage   = new short[60];
            this.ubDcVoltage      = new short[60];
            this.ubBatteryVoltage = new short[60];
        }
    }
}
