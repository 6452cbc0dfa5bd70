/*
 * Combines one-minute weather summaries into periods of Duration minutes. When a period is full,
 * it turns the sums into averages, a wind direction taken from summed components, and minima and
 * maxima scaled by 100. CommandHandler resets on Start and runs Compute on each Timer3 tick.
 * Compute clears any result left from the previous tick and adds a minute whenever the
 * OneMinuteDataInOut input reports endOfData, aligning the first minute to a local-time boundary.
 * It calls CalculateWeatherResult once countMinutes equals duration. The average fields of Outputs
 * hold running sums during a period, so they are meaningful only while endOfData is true.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;
    using PRIROLOR.BasicEnv.Calculations;

    #endregion

    /// <summary>
    /// WeatherData
    /// </summary>
    public class WeatherData : IDisposable
    {
        #region constructor/destructor/dispose

        /// <summary>
		/// Initializes a new instance of the WeatherData class.
        /// </summary>
        /// <param name="measurementMachine">measurementMachine</param>
        public WeatherData(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            // With the default of one minute, each incoming minute completes a period on its own.
            this.duration = 1;
            this.outputs = new WeatherDataInOut();
            this.Reset();
        }
        
		// the finalizer will be called if Dispose isn't called.
        ~WeatherData()
        {
            // call Dispose argument disposing = false to cleanup our unmanaged stuff
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);          // we don't need the finalizer to run.
            Dispose(true);                      // call Dispose with disposing = true to free managed resources
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
			// Locking on this and checking disposed let only the first Dispose call release the
			// references.
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						this.oneMinuteInputs = null;
						this.measurementMachine = null;
					}

					disposed = true;
				}
			}
        }

		#endregion

		#region Variables

		protected bool disposed = false;

		private IMeasurementMachine measurementMachine;
        private int duration;
        private int countMinutes;
        /// <summary>
        /// Running component sums for the period, kept here rather than in Outputs. Entry 1 becomes
        /// the first and entry 0 the second argument of Math.Atan2.
        /// </summary>
        public float[] windDirectionSum = new float[2];
        private OneMinuteDataInOut oneMinuteInputs;
        private WeatherDataInOut outputs;
  
        #endregion

        #region Propertys
        /// <summary>
        /// OneMinuteInputs
        /// </summary>
        public OneMinuteDataInOut OneMinuteInputs
        {
            set
            {
                this.oneMinuteInputs = value;
            }
        }
        /// <summary>
		/// Outputs
		/// </summary>
		public WeatherDataInOut Outputs
		{
			get
			{
				return this.outputs;
			}
		}
		/// <summary>
		/// Duration
		/// </summary>
		public short Duration
		{
			set
			{
				// Zero and negative values are ignored, and the previous duration is kept.
				if (value > 0)
				{
					this.duration = value;
				}
			}
		}
		#endregion

		#region public function
		/// <summary>
		/// CommandHandler
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="data">data</param>
		public void CommandHandler(CommandType command, Object data)
		{
			switch (command)
			{
				case CommandType.Start:
					this.Reset();
					break;
				case CommandType.Compute:
                    // data must be a boxed FrontendBase.Timers value; only Timer3 leads to
                    // Compute.
                    if (((FrontendBase.Timers)data) == FrontendBase.Timers.Timer3)
					{
						this.Compute();
					}

					break;
			}
		}

		/// <summary>
		/// Reset
		/// </summary>
		public void Reset()
		{
            // Averages restart at 0 because they accumulate as sums. Minima and maxima start at
            // int.MaxValue and int.MinValue, stored as floats, so the first minute's Math.Min and
            // Math.Max replace them.
            this.countMinutes = 0;

            windDirectionSum[0] = 0;
            windDirectionSum[1] = 0;
            // int countR1
            outputs.weatherCountR1 = 0;
            // int countR2
            outputs.weatherCountR2 = 0;
            // int countR3 
            outputs.weatherCountR3 = 0;
            // int countR5
            outputs.weatherCountR5 = 0;

            // float wind direction average
            outputs.windDirectionAverage = 0.0f;
            // float wind direction min
            outputs.windDirectionMin = int.MaxValue;
            // float wind direction max
            outputs.windDirectionMax = int.MinValue;
            // float wind speed average
            outputs.windSpeedAverage = 0.0f;
            // float wind speed min
            outputs.windSpeedMin = int.MaxValue;
            // float wind speed max
            outputs.windSpeedMax = int.MinValue;

            // float temperature average
            outputs.temperatureAverage = 0.0f;
            // float temperature min
            outputs.temperatureMin = int.MaxValue;
            // float temperature max
            outputs.temperatureMax = int.MinValue;

            // float humidity average
            outputs.humidityAverage = 0.0f;
            // float humidity min
            outputs.humidityMin = int.MaxValue;
            // float humidity max
            outputs.humidityMax = int.MinValue;

            // float pressure average
            outputs.pressureAverage = 0.0f;
            // float pressure min
            outputs.pressureMin = int.MaxValue;
            // float pressure max
            outputs.pressureMax = int.MinValue;

            // float raingauge average 
            outputs.rainGaugeAverage = 0.0f;
            // float rainguage min 
            outputs.rainGaugeMin = int.MaxValue;
            // float rainguage max 
            outputs.rainGaugeMax = int.MinValue;

            // float cb15 average
            outputs.internalTemperatureAverage = 0.0f;
            // float cb15 min
            outputs.internalTemperatureMin = int.MaxValue;
            // float cb15 max
            outputs.internalTemperatureMax = int.MinValue;

            // float cb16 average 
            outputs.externalPowerAverage = 0.0f;
            // float cb16 min
            outputs.externalPowerMin = int.MaxValue;
            // float cb16 max
            outputs.externalPowerMax = int.MinValue;

            outputs.endOfData = false;
		}

		#endregion

		#region private function
		/// <summary>
		/// Compute
		/// </summary>
		private void Compute()
        {
            // Outputs stay complete for exactly one tick; the next tick clears them before new
            // data is added.
            if (outputs.endOfData == true)
			{
				this.Reset();
            }

            if (this.oneMinuteInputs.endOfData == true)
            {
                // Set start index
                if (this.countMinutes == 0)
                {
                    // Local minus UTC time, rounded to whole minutes and expressed in ticks, so
                    // boundaries follow local time including its hour part.
                    long timeZoneOffset = (long)Math.Round((((MeasurementMachineNMT)this.measurementMachine).CurrentLocalTime -
                                           ((MeasurementMachineNMT)this.measurementMachine).CurrentTime).TotalMinutes) *
                                          TimeSpan.TicksPerMinute;
                    // Same alignment as in VariableMinuteData, but in whole minutes. E.g. duration
                    // 10, offset +120 minutes and a start at 08:23 UTC give local 10:23, floored
                    // to 10:20, i.e. 08:20 UTC. stopTime is then 08:30 and countMinutes starts at
                    // 3.
                    long ticks = (this.oneMinuteInputs.startTime.Ticks + timeZoneOffset) /
                        (TimeSpan.TicksPerMinute * this.duration);
                    ticks *= TimeSpan.TicksPerMinute * this.duration;
                    ticks -= timeZoneOffset;
                    this.outputs.startTime = this.oneMinuteInputs.startTime;
                    this.outputs.stopTime = new System.DateTime(ticks) + new TimeSpan(TimeSpan.TicksPerMinute * this.duration);
                    // Counting the minutes already past the boundary makes a mid-period start
                    // still end at stopTime. In the example above that takes 7 real minutes.
                    this.countMinutes = (int)((this.oneMinuteInputs.startTime.Ticks - ticks) / TimeSpan.TicksPerMinute);
                }

                // Components are summed raw, and the angle is formed only at period end from these
                // sums.
                windDirectionSum[0] += this.oneMinuteInputs.windDirectionSum[0];
                windDirectionSum[1] += this.oneMinuteInputs.windDirectionSum[1];
                // Per-minute averages are summed into the output fields themselves;
                // CalculateWeatherResult later divides them by the matching count.
                this.outputs.windSpeedAverage += this.oneMinuteInputs.windSpeedAverage;

                this.outputs.temperatureAverage += this.oneMinuteInputs.temperatureAverage;
                this.outputs.humidityAverage += this.oneMinuteInputs.humidityAverage;
                this.outputs.pressureAverage += this.oneMinuteInputs.pressureAverage;
                this.outputs.rainGaugeAverage += this.oneMinuteInputs.rainGaugeAverage;
                this.outputs.internalTemperatureAverage += this.oneMinuteInputs.internalTemperatureAverage;
                this.outputs.externalPowerAverage += this.oneMinuteInputs.externalPowerAverage;

                // Each count pairs with a group: R1 with wind direction and speed, R2 with
                // temperature, humidity and pressure, R3 with the rain gauge, and R5 with internal
                // temperature and external power.
                this.outputs.weatherCountR1 += this.oneMinuteInputs.weatherCountR1;
                this.outputs.weatherCountR2 += this.oneMinuteInputs.weatherCountR2;
                this.outputs.weatherCountR3 += this.oneMinuteInputs.weatherCountR3;
                this.outputs.weatherCountR5 += this.oneMinuteInputs.weatherCountR5;

                // Minima and maxima are tracked on the unscaled per-minute values and multiplied
                // by 100 only in CalculateWeatherResult.
                this.outputs.windDirectionMin = Math.Min(this.oneMinuteInputs.windDirectionMin, this.outputs.windDirectionMin);
                this.outputs.windSpeedMin = Math.Min(this.oneMinuteInputs.windSpeedMin, this.outputs.windSpeedMin);
                this.outputs.temperatureMin = Math.Min(this.oneMinuteInputs.temperatureMin, this.outputs.temperatureMin);
                this.outputs.humidityMin = Math.Min(this.oneMinuteInputs.humidityMin, this.outputs.humidityMin);
                this.outputs.pressureMin = Math.Min(this.oneMinuteInputs.pressureMin, this.outputs.pressureMin);
                this.outputs.rainGaugeMin = Math.Min(this.oneMinuteInputs.rainGaugeMin, this.outputs.rainGaugeMin);
                this.outputs.internalTemperatureMin = Math.Min(this.oneMinuteInputs.internalTemperatureMin, this.outputs.internalTemperatureMin);
                this.outputs.externalPowerMin = Math.Min(this.oneMinuteInputs.externalPowerMin, this.outputs.externalPowerMin);

                this.outputs.windDirectionMax = Math.Max(this.oneMinuteInputs.windDirectionMax, this.outputs.windDirectionMax);
                this.outputs.windSpeedMax = Math.Max(this.oneMinuteInputs.windSpeedMax, this.outputs.windSpeedMax);
                this.outputs.temperatureMax = Math.Max(this.oneMinuteInputs.temperatureMax, this.outputs.temperatureMax);
                this.outputs.humidityMax = Math.Max(this.oneMinuteInputs.humidityMax, this.outputs.humidityMax);
                this.outputs.pressureMax = Math.Max(this.oneMinuteInputs.pressureMax, this.outputs.pressureMax);
                this.outputs.rainGaugeMax = Math.Max(this.oneMinuteInputs.rainGaugeMax, this.outputs.rainGaugeMax);
                this.outputs.internalTemperatureMax = Math.Max(this.oneMinuteInputs.internalTemperatureMax, this.outputs.internalTemperatureMax);
                this.outputs.externalPowerMax = Math.Max(this.oneMinuteInputs.externalPowerMax, this.outputs.externalPowerMax);

                this.countMinutes++;
            }

            // Compared with duration itself, because here duration counts minutes.
            if (this.countMinutes == this.duration)
            {
                // Results are scaled before endOfData is raised, so a consumer that sees the flag
                // finds final values.
                CalculateWeatherResult();
                outputs.endOfData = true;

            }
		}


		/// <summary>
		/// CalculateWeatherResult
		/// </summary>
		private void CalculateWeatherResult()
		{
            if (outputs.weatherCountR1 > 0)
            {
                // Math.Atan2 returns radians from -π to π, and 360 / 2π converts them to degrees.
                // Dividing both arguments by the same positive count leaves the angle unchanged.
                double angle = 360.0 / 2.0 / Math.PI * Math.Atan2(windDirectionSum[1] / outputs.weatherCountR1, windDirectionSum[0] / outputs.weatherCountR1);

                // Moves negative angles into 180 to 360, e.g. -90 becomes 270.
                if (angle <0)
                {
                    angle = angle + 360;

                }

                // Stored in hundredths of a degree, e.g. 123.456 becomes 12346.
                this.outputs.windDirectionAverage = (float)Math.Round(angle * 100.0);
                // Wind speed shares the R1 guard; with R1 at 0, the speed field keeps its unscaled
                // sum.
                this.outputs.windSpeedAverage = (float)Math.Round(this.outputs.windSpeedAverage / outputs.weatherCountR1 * 100.0f);
            }

            if (outputs.weatherCountR2 > 0)
            {
                // Each average is sum / count × 100, rounded, e.g. a sum of 105.3 over a count of
                // 5 gives 21.06, stored as 2106.
                this.outputs.temperatureAverage = (float)Math.Round(this.outputs.temperatureAverage / outputs.weatherCountR2 * 100.0f);
                this.outputs.humidityAverage = (float)Math.Round(this.outputs.humidityAverage / outputs.weatherCountR2 * 100.0f);
                this.outputs.pressureAverage = (float)Math.Round(this.outputs.pressureAverage / outputs.weatherCountR2 * 100.0f);

            }

            if (outputs.weatherCountR3 > 0)
            {
                // The rain gauge is also multiplied by duration, e.g. sum 0.6, count 3 and
                // duration 10 give 0.2 × 100 × 10 = 200.
                this.outputs.rainGaugeAverage = (float)Math.Round(this.outputs.rainGaugeAverage / outputs.weatherCountR3 * 100.0f *duration);

            }

            if (outputs.weatherCountR5 > 0)
            {
                // Groups with a zero count skip their division and keep their accumulated sums.
                this.outputs.internalTemperatureAverage = (float)Math.Round(this.outputs.internalTemperatureAverage / outputs.weatherCountR5 * 100.0f);
                this.outputs.externalPowerAverage = (float)Math.Round(this.outputs.externalPowerAverage / outputs.weatherCountR5 * 100.0f);

            }

            // Minima and maxima are scaled by 100 and rounded regardless of the counts, e.g. 12.34
            // becomes 1234.
            this.outputs.windDirectionMin = (float)Math.Round(this.outputs.windDirectionMin * 100.0f);
            this.outputs.windSpeedMin = (float)Math.Round(this.outputs.windSpeedMin * 100.0f);
            this.outputs.temperatureMin = (float)Math.Round(this.outputs.temperatureMin * 100.0f);
            this.outputs.humidityMin = (float)Math.Round(this.outputs.humidityMin * 100.0f);
            this.outputs.pressureMin = (float)Math.Round(this.outputs.pressureMin * 100.0f);
            this.outputs.rainGaugeMin = (float)Math.Round(this.outputs.rainGaugeMin * 100.0f);
            this.outputs.internalTemperatureMin = (float)Math.Round(this.outputs.internalTemperatureMin * 100.0f);
            this.outputs.externalPowerMin = (float)Math.Round(this.outputs.externalPowerMin * 100.0f);

            this.outputs.windDirectionMax = (float)Math.Round(this.outputs.windDirectionMax * 100.0f);
            this.outputs.windSpeedMax = (float)Math.Round(this.outputs.windSpeedMax * 100.0f);
            this.outputs.temperatureMax = (float)Math.Round(this.outputs.temperatureMax * 100.0f);
            this.outputs.humidityMax = (float)Math.Round(this.outputs.humidityMax * 100.0f);
            this.outputs.pressureMax = (float)Math.Round(this.outputs.pressureMax * 100.0f);
            this.outputs.rainGaugeMax = (float)Math.Round(this.outputs.rainGaugeMax * 100.0f);
            this.outputs.internalTemperatureMax = (float)Math.Round(this.outputs.internalTemperatureMax * 100.0f);
            this.outputs.externalPowerMax = (float)Math.Round(this.outputs.externalPowerMax * 100.0f);

        }

		#endregion
    }
}
