namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;

    #endregion

    /// <summary>
    /// WeatherDataInOut
    /// </summary>
    public class WeatherDataInOut
	{
        // Count of wind direction
        public int weatherCountR1;
        // Count of temperature
        public int weatherCountR2;
        // Count of raingauge
        public int weatherCountR3;
        /// <summary>
        /// Count used for internal temperature and external power averages.
        /// </summary>
        public int weatherCountR5;

        // Wind direction (min/max/average)
        public float windDirectionAverage;
        public float windDirectionMin;
        public float windDirectionMax;

        // Wind speed (average/min/max)
        public float windSpeedAverage;
        public float windSpeedMin;
        public float windSpeedMax;

        // Temperature (min/max/average)
        public float temperatureAverage;
        public float temperatureMin;
        public float temperatureMax;

        // Humidity (min/max/average)
        public float humidityAverage;
        public float humidityMin;
        public float humidityMax;

        // Pressure (min/max/average)
        public float pressureAverage;
        public float pressureMin;
        public float pressureMax;

        // Rain gauge (average - min - max)
        public float rainGaugeAverage;
        public float rainGaugeMin;
        public float rainGaugeMax;

        // cb15 (average - min - max)
        public float internalTemperatureAverage;
        public float internalTemperatureMin;
        public float internalTemperatureMax;

        // cb16 (average - min - max)
        public float externalPowerAverage;
        public float externalPowerMin;
        public float externalPowerMax;

        public DateTime startTime;

        public DateTime stopTime;

		public bool endOfData;

        public WeatherDataInOut()
		{
        }
    }
}
