/*
 * Holds one minute of acoustic samples, per-minute aggregates and weather summaries, which
 * VariableMinuteData and WeatherData read on each Compute. The constructor creates the two-entry
 * outer arrays for the leq, lieq and lmax buffers before it calls Initialize, which then fills
 * them and allocates every other per-sample buffer. Initialize can be called again to reallocate
 * all these buffers with new sizes, while statistics keeps the size set at construction. All
 * fields are public and the instance is shared by reference, so every holder sees a write at once.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;

	#endregion
	
    /// <summary>
    /// OneMinuteDataInOut
    /// </summary>
    public class OneMinuteDataInOut
    {
        /// <summary>
        /// Outer index 0 and 1 each hold a separate buffer of maxCount entries, allocated in
        /// Initialize.
        /// </summary>
        public short[][] leqSamples;
		public short[][] lieqSamples;
		public short[][] lmaxSamples;
        public short[] lpeakSamples;
        public short[,] cpbLeqSamples;
        public float[] pnlSamples;
        public float[] pnltSamples;
		public bool[] cicSamples;
		public double leqSum;
		public double leqSumSquare;
		public double leqDose;
		public double leq2Dose;
        public double lieqDose;
        public int leqDoseCount;
        public short lmax;
		public short lmin;
		public short lmaxLeq;
        public short lminLeq;
        public bool overload;
        public int[] statistics;
        public DateTime startTime;
        public bool endOfData;
        public float distributionStartLevelOutput;

        public int weatherCountR1;
        public int weatherCountR2;
        public int weatherCountR3;
        public int weatherCountR5;
        public float[] windDirectionSum;
        public float windDirectionMin;
        public float windDirectionMax;
        public float windSpeedAverage;
        public float windSpeedMin;
        public float windSpeedMax;
        public float temperatureAverage;
        public float temperatureMin;
        public float temperatureMax;
        public float humidityAverage;
        public float humidityMin;
        public float humidityMax;
        public float pressureAverage;
        public float pressureMin;
        public float pressureMax;
        public float rainGaugeAverage;
        public float rainGaugeMin;
        public float rainGaugeMax;
        public float internalTemperatureAverage;
        public float internalTemperatureMin;
        public float internalTemperatureMax;
        public float externalPowerAverage;
        public float externalPowerMin;
        public float externalPowerMax;
        public short[] windDirection;
        public short[] windSpeed;
        public short ubTemperature;
        public short ubMainsVoltage;
        public short ubDcVoltage;
        public short ubBatteryVoltage;

        public OneMinuteDataInOut(int maxCount, int maxNoFrequencies, int noClasses)
        {
            this.leqSamples = new short[2][];
			this.lieqSamples = new short[2][];
			this.lmaxSamples = new short[2][];
			this.Initialize(maxCount, maxNoFrequencies);
            // The first noClasses entries are level classes. VariableMinuteData reads the three
            // extra slots at noClasses, noClasses+1 and noClasses+2 as total, under-range and
            // over-range counts, so with its noClasses of 110 this array needs at least 113
            // entries.
            this.statistics = new int[noClasses + 3];
        }

        public void Initialize(int maxCount, int maxNoFrequencies)
        {
			this.leqSamples[0] = new short[maxCount];
			this.leqSamples[1] = new short[maxCount];
			this.lieqSamples[0] = new short[maxCount];
			this.lieqSamples[1] = new short[maxCount];
			this.lmaxSamples[0] = new short[maxCount];
			this.lmaxSamples[1] = new short[maxCount];
            this.lpeakSamples = new short[maxCount];
            // Rectangular array of maxCount rows by maxNoFrequencies columns, e.g. 60 by 30 gives
            // 1800 entries.
            this.cpbLeqSamples = new short[maxCount, maxNoFrequencies];
            this.pnlSamples = new float[maxCount];
            this.pnltSamples = new float[maxCount];
			this.cicSamples = new bool[maxCount];
            this.windDirectionSum = new float[2];
            // Fixed at 60 entries, whatever maxCount is.
            this.windDirection = new short[60];
            this.windSpeed = new short[60];
        }
    }
}
