/*
 * Copies live weather-station readings into the model's six weather output parameters on each
 * Timer3 compute tick, but only after a Start command. The constructor caches the machine's
 * weather handler, and Compute reads the weather serial port from the machine on every tick. A
 * tick passes several gates in order: the running flag, a non-null port, all six parameters found,
 * then the port being open. The handler's Running state then picks real values or NaN for all six
 * outputs, and its R1, R2 and R3 validity flags pick per reading group. Apart from the running
 * flag, the class keeps no state between ticks.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;

    using PRIROLOR.Platform.Utility;

    #endregion

    /// <summary>
    /// WeatherUpdate
    /// </summary>
    public class WeatherUpdate
    {
        #region constructor/destructor/dispose

        /// <summary>
		/// Initializes a new instance of the WeatherUpdate class.
        /// </summary>
        /// <param name="measurementMachine">measurementMachine</param>
        /// <param name="model">model</param>
        public WeatherUpdate(IMeasurementMachine measurementMachine, ITemplateModelSupport model)
        {
            this.m_measurementMachine = measurementMachine;
            this.m_model = model;
            // The cast throws if the machine is not a MeasurementMachineNMT. The handler is read
            // once here and reused on every tick.
            this.m_weatherHandler = ((MeasurementMachineNMT) measurementMachine).WeatherHandler;
        }

        #endregion

        #region Variables

        private IMeasurementMachine m_measurementMachine;
        private ITemplateModelSupport m_model;
        /// <summary>
        /// Defaults to false, so Compute does nothing until a Start command arrives. Nothing in
        /// this class sets it back to false.
        /// </summary>
        private Boolean m_running;
	    private WeatherHandler m_weatherHandler;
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
                    this.m_running = true;
                    break;
                case CommandType.Compute:
                    // The data must be a boxed FrontendBase.Timers value, or the cast throws.
                    // Ticks from other timers are ignored.
                    if (((FrontendBase.Timers)data) == FrontendBase.Timers.Timer3)
                    {
                        this.Compute();
                    }
                    break;
            }
        }

        #endregion

        #region private function

        /// <summary>
        /// Compute
        /// </summary>
        private void Compute()
		{
            if (!m_running)
            {
                return;
            }

	        // No weather serial port means the outputs are left untouched.
	        SerialPort weatherStation = ((MeasurementMachineBase) this.m_measurementMachine).serialPortWeather;

	        // Compute casts to MeasurementMachineBase for the port, while the constructor casts to
	        // MeasurementMachineNMT, so the machine must satisfy both casts.
	        if (weatherStation == null)
	        {
	            return;
	        }

            // All six parameters are looked up by name on every tick, and the null check below
            // covers any that are missing. The names must match the model's output parameter names
            // exactly.
            IParameter windSpeed = this.m_model.OutputParameters["WeatherStationWindSpeed"];
            IParameter windDirection = this.m_model.OutputParameters["WeatherStationWindDirection"];
            IParameter temperature = this.m_model.OutputParameters["WeatherStationTemperature"];
            IParameter humidity = this.m_model.OutputParameters["WeatherStationHumidity"];
            IParameter pressure = this.m_model.OutputParameters["WeatherStationPressure"];
            IParameter rainGauge = this.m_model.OutputParameters["WeatherStationRainGauge"];

		    // Updates only when all six output parameters exist.
		    bool hasParameters = (windSpeed != null && windDirection != null && temperature != null && humidity != null && pressure != null && rainGauge != null);

            if (hasParameters)
            {
                if (weatherStation.IsOpen)
                {
                    bool weatherStationOn = true;
                    // A stopped handler gives NaN outputs while the port is open.
                    weatherStationOn = m_weatherHandler.Running;
                    // When the handler has stopped, the validity flags are not consulted at all.
                    if (weatherStationOn)
                    {
                        // R1 gates the wind pair, R2 gates temperature, humidity and pressure, and
                        // R3 gates rain. These groups match the R1, R2 and R3 sample counts that
                        // WeatherData averages by.
                        if (m_weatherHandler.R1ValidData)
                        {
                            windSpeed.SetValue(m_weatherHandler.WindSpeed);
                            windDirection.SetValue(m_weatherHandler.WindDirection);
                        }
                        else
                        {
                            // Each reading group falls back to NaN on its own when its data is not
                            // valid.
                            windSpeed.SetValue(float.NaN);
                            windDirection.SetValue(float.NaN);
                        }

                        if (m_weatherHandler.R2ValidData)
                        {
                            temperature.SetValue(m_weatherHandler.Temperature);
                            humidity.SetValue(m_weatherHandler.Humidity);
                            pressure.SetValue(m_weatherHandler.Pressure);
                        }
                        else
                        {
                            temperature.SetValue(float.NaN);
                            humidity.SetValue(float.NaN);
                            pressure.SetValue(float.NaN);
                        }

                        if (m_weatherHandler.R3ValidData)
                        {
                            rainGauge.SetValue(m_weatherHandler.RainGauge);
                        }
                        else
                        {
                            rainGauge.SetValue(float.NaN);
                        }
                    }
                    else
                    {
                        // All six outputs are set to NaN together, so consumers see a stopped
                        // handler the same way as invalid data in every group.
                        windSpeed.SetValue(float.NaN);
                        windDirection.SetValue(float.NaN);
                        temperature.SetValue(float.NaN);
                        humidity.SetValue(float.NaN);
                        pressure.SetValue(float.NaN);
                        rainGauge.SetValue(float.NaN);
                    }
                }
                else
                {
                    // A closed port marks the values undefined instead of NaN.
                    windSpeed.Undefined = true;
                    // Only the Undefined flag is set here. SetValue is not called, so whatever
                    // value each parameter last held is left as it was.
                    windDirection.Undefined = true;
                    temperature.Undefined = true;
                    humidity.Undefined = true;
                    pressure.Undefined = true;
                    rainGauge.Undefined = true;
                }
            }
		}
        #endregion
    }
}
