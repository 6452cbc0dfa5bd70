/*
 * Turns wind, temperature, humidity, pressure and rain readings from a WeatherHandler into
 * smoothed instantaneous values and running averages, written to a WeatherAveragerInOut.
 * CommandHandler drives everything under one critical section. On each Timer2 Compute tick the
 * instantaneous values are always updated, the accumulated sums grow only while running, and the
 * outputs are then recomputed from those sums. A six-slot ring of snapshots of the sums lets a
 * BackErase command roll the accumulation back to the oldest kept snapshot. Unavailable results
 * are reported as Int16.MinValue or double.MinValue.
 */
using System;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class WeatherAverager : IDisposable
	{
		const double instAveragingTime=5;
		protected bool disposed=false;
		private WeatherHandler weatherHandler=null;
		private WeatherAveragerInOut outputs=null;
		private bool running=false;
		private bool backEraseBufferFull=false;
		private int backEraseRead=0;
		private int backEraseWrite=0;
		private bool ignoreBackErase=false;
		/// <summary>
		/// Ring buffer of copies of weatherData. With six slots it holds the accumulated state at
		/// up to six successive save points.
		/// </summary>
		private WeatherData[] backEraseBuffer=null;
		private CriticalSection criticalSectionBackEraseAllowed=null;
		/// <summary>
		/// Smoothed unit-vector components and speed, carried between ticks for the instantaneous
		/// outputs. Reset leaves them untouched.
		/// </summary>
		private double windDirectionInstPreviousCos=0;
		private double windDirectionInstPreviousSin=0;
		private double windSpeedInstPrevious=0;
		private WeatherData weatherData;
		/// <summary>
		/// Sums ("doses") and counts per record type, so each average is a dose divided by its
		/// count. Direction is summed as cosine and sine components.
		/// </summary>
		private struct WeatherData
		{
			public int weatherCountR1;
			public int weatherCountR2;
			public int weatherCountR3;
			public double windDirectionDoseX;
			public double windDirectionDoseY;
			public double windDirectionMin;
			public double windDirectionMax;
			public double windSpeedDose;
			public double windSpeedMin;
			public double windSpeedMax;
			public double temperatureDose;
			public double humidityDose;
			public double pressureDose;
			public double rainGaugeDose;
		}
		public WeatherAveragerInOut Outputs{get{return outputs;}}
		/// <summary>
		/// Setting true drops the buffer, so every back-erase step returns early. Setting false
		/// allocates a fresh empty six-slot buffer only when none exists, keeping a live buffer's
		/// contents.
		/// </summary>
		public bool IgnoreBackErase
		{
			set
			{
				ignoreBackErase=value;
				if(ignoreBackErase)
				{
					backEraseBuffer=null;
				}
				else if(backEraseBuffer==null)
				{
					backEraseBuffer=new WeatherData[6];
					backEraseWrite=0;
					backEraseRead=0;
					backEraseBufferFull=false;
				}
			} 
		}
		public WeatherAverager(WeatherHandler weatherHandler)
		{
			this.weatherHandler=weatherHandler;
			backEraseBuffer=new WeatherData[6];
			criticalSectionBackEraseAllowed=new CriticalSection();
			weatherData=new WeatherData();
			outputs=new WeatherAveragerInOut();
		}
		/// <summary>
		/// The critical section serialises every command, so a BackErase cannot interleave with a
		/// Compute that is saving snapshots. Start clears the sums and begins a new back-erase
		/// history. Continue keeps the sums but starts a new history. Reset clears and stops
		/// accumulation and also resets the handler.
		/// </summary>
		public void CommandHandler(CommandType command, object data)
		{
			criticalSectionBackEraseAllowed.Enter();
			try
			{
			switch(command)
			{
                case CommandType.BackErase:
					// Rolls back only with at least two snapshots: either write>1 before any wrap,
					// or a full ring. With just the base snapshot at index 0, nothing is rolled
					// back.
					if(backEraseBufferFull||backEraseWrite>1)
					{
						RecallBackErase();
					}
					break;
                case CommandType.Start:
					Reset();
					running=true;
					ResetBackErase();
					break;
                case CommandType.Continue:
					running=true;
					ResetBackErase();
					break;
                case CommandType.Stop:
					running=false;
					break;
                case CommandType.Reset:
					Reset();
					running=false;
					ResetBackErase();
					weatherHandler.ResetAll();
					break;
                case CommandType.Compute:
					if((FrontendBase.Timers)data==FrontendBase.Timers.Timer2)
					{
						Compute();
					}
					break;
                case CommandType.AxisDescriptor:
                case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
                case CommandType.None:
					break;
				default:
					throw new ArgumentOutOfRangeException("LeqAverager: Unknown command:" + command);
			}
			}
			finally
			{
				criticalSectionBackEraseAllowed.Leave();
			}
		}
		/// <summary>
		/// The snapshot is saved after this tick's readings are added, and the outputs are computed
		/// last so they reflect either change.
		/// </summary>
		private void Compute()
		{
			AverageInstWeatherData();
			if(running)
			{
				AverageWeatherData();
				SaveBackErase();
			}
			CalculateWeatherData();
		}
		/// <summary>
		/// Minimums start at double.MaxValue and maximums at double.MinValue, so the first sample
		/// replaces both.
		/// </summary>
		private void Reset()
		{
			weatherData.weatherCountR1=0;
			weatherData.weatherCountR2=0;
			weatherData.weatherCountR3=0;
			weatherData.windDirectionDoseX=0;
			weatherData.windDirectionDoseY=0;
			weatherData.windDirectionMin=double.MaxValue;
			weatherData.windDirectionMax=double.MinValue;
			weatherData.windSpeedDose=0;
			weatherData.windSpeedMin=double.MaxValue;
			weatherData.windSpeedMax=double.MinValue;
			outputs.windDirectionInst=Int16.MinValue;
			outputs.windSpeedInst=double.MinValue;
			outputs.windDirectionAverage=Int16.MinValue;
			outputs.windDirectionMin=Int16.MinValue;
			outputs.windDirectionMax=Int16.MinValue;
			outputs.windSpeedAverage=double.MinValue;
			outputs.windSpeedMin=double.MinValue;
			outputs.windSpeedMax=double.MinValue;
			weatherData.temperatureDose=0;
			weatherData.humidityDose=0;
			weatherData.pressureDose=0;
			outputs.temperatureAverage=double.MinValue;
			outputs.humidityAverage=double.MinValue;
			outputs.pressureAverage=double.MinValue;
			weatherData.rainGaugeDose=0;
			outputs.rainGaugeAverage=double.MinValue;
		}
		/// <summary>
		/// Stores the current sums as snapshot 0. After Start, this base snapshot is the zeroed
		/// state.
		/// </summary>
		private void ResetBackErase()
		{
			if(ignoreBackErase)
			{
				return;
			}
			backEraseWrite=0;
			backEraseRead=0;
			backEraseBufferFull=false;
			SaveBackErase();
		}
		/// <summary>
		/// backEraseRead points at the oldest snapshot still held, so the sums fall back by as many
		/// ticks as the ring spans. That restored state then becomes the new base.
		/// </summary>
		private void RecallBackErase()
		{
			if(ignoreBackErase)
			{
				return;
			}
			weatherData=backEraseBuffer[backEraseRead];
			ResetBackErase();
		}
		/// <summary>
		/// Example: after ResetBackErase, write=1. Five running ticks fill slots 1..5 and wrap
		/// write to 0, marking the ring full. The sixth tick overwrites slot 0 and moves read to 1,
		/// the oldest remaining slot. WeatherData is a struct, so each slot holds a copy.
		/// </summary>
		private void SaveBackErase()
		{
			if(ignoreBackErase)
			{
				return;
			}
			backEraseBuffer[backEraseWrite]=weatherData;
			backEraseWrite++;
			if(backEraseWrite==backEraseBuffer.Length)
			{
				backEraseWrite=0;
			}
			if(backEraseBufferFull)
			{
				backEraseRead++;
				if(backEraseRead==backEraseBuffer.Length)
				{
					backEraseRead=0;
				}
			}
			else
			{
				if(backEraseWrite==0)
				{
					backEraseBufferFull=true;
				}
			}
		}
		/// <summary>
		/// Exponential smoothing with weight k=1/3 on each new reading. Starting from zero, a
		/// constant speed of 9 yields 3, then 5, then 6.33. Direction is smoothed on its cosine and
		/// sine, not on the raw angle.
		/// </summary>
		private void AverageInstWeatherData()
		{
			if(weatherHandler.ParseWeatherDataR1())
			{
				double direction=weatherHandler.WindDirection;
				double r=0.017453292519943295*direction;
				double nw_cos=Math.Cos(r);
				double nw_sin=Math.Sin(r);
				double speed=weatherHandler.WindSpeed;
				double k=1.0/3.0; 
				double _1ok=1.0-k;
				double cn_cos=_1ok*windDirectionInstPreviousCos + k*nw_cos;
				double cn_sin=_1ok*windDirectionInstPreviousSin + k*nw_sin;
				windDirectionInstPreviousCos=cn_cos;
				windDirectionInstPreviousSin=cn_sin;
				// Atan2 returns -180..180 degrees, and negative values get 360 added, so -90
				// becomes 270.
				double cn_angle=57.29577951308232 * Math.Atan2(cn_sin,cn_cos);
				cn_angle=cn_angle>=0?cn_angle:cn_angle+360;
				// Rounding can yield 360, for example from 359.6, so the result lies in 0..360.
				outputs.windDirectionInst=unchecked((Int16)Math.Round(cn_angle));
				double cn_speed=_1ok*windSpeedInstPrevious + k*speed;
				windSpeedInstPrevious=cn_speed;
				outputs.windSpeedInst=cn_speed;
			}
			else
			{
				outputs.windDirectionInst=Int16.MinValue;
				outputs.windSpeedInst=double.MinValue;
			}
		}
		/// <summary>
		/// Only readings parsed in this tick are added. Each record type keeps its own count, so a
		/// missing R2 or R3 record does not affect the wind averages.
		/// </summary>
		private void AverageWeatherData()
		{
			if(weatherHandler.ParseWeatherDataR1())
			{
				double direction=weatherHandler.WindDirection;
				double r=0.017453292519943295*direction; 
				double nw_cos=Math.Cos(r);
				double nw_sin=Math.Sin(r);
				double windSpeed=weatherHandler.WindSpeed;
				weatherData.windDirectionDoseX+=nw_cos;
				weatherData.windDirectionDoseY+=nw_sin;
				// Min and max compare raw degrees, not positions around the circle, so readings of
				// 350 and 10 give min 10 and max 350.
				weatherData.windDirectionMin=Math.Min(weatherData.windDirectionMin,direction);
				weatherData.windDirectionMax=Math.Max(weatherData.windDirectionMax,direction);
				weatherData.windSpeedDose+=windSpeed;
				weatherData.windSpeedMin=Math.Min(weatherData.windSpeedMin,windSpeed);
				weatherData.windSpeedMax=Math.Max(weatherData.windSpeedMax,windSpeed);
				weatherData.weatherCountR1++;
			}
			if(weatherHandler.ParseWeatherDataR2())
			{
				double temperature=weatherHandler.Temperature;
				double humidity=weatherHandler.Humidity;
				double pressure=weatherHandler.Pressure;
				weatherData.temperatureDose+=temperature;
				weatherData.humidityDose+=humidity;
				weatherData.pressureDose+=pressure;
				weatherData.weatherCountR2++;
			}
			if(weatherHandler.ParseWeatherDataR3())
			{
				double rainGauge=weatherHandler.RainGauge;
				weatherData.rainGaugeDose+=rainGauge;
                weatherData.weatherCountR3++;
			}
		}
		private void CalculateWeatherData()
		{
			if(weatherData.weatherCountR1>0)
			{
				// Vector mean: 350 and 10 degrees sum to about (1.97, 0), which gives 0 degrees
				// rather than the arithmetic mean of 180.
				double angle=57.29577951308232 * Math.Atan2(weatherData.windDirectionDoseY,weatherData.windDirectionDoseX);
				angle=angle>=0?angle:angle+360;
				outputs.windDirectionAverage=unchecked((Int16)Math.Round(angle));
				// This cast truncates toward zero, unlike the rounded average above.
				outputs.windDirectionMin=unchecked((Int16)weatherData.windDirectionMin);
				outputs.windDirectionMax=unchecked((Int16)weatherData.windDirectionMax);
				outputs.windSpeedAverage=weatherData.windSpeedDose/(double)weatherData.weatherCountR1;
				outputs.windSpeedMin=weatherData.windSpeedMin;
				outputs.windSpeedMax=weatherData.windSpeedMax;
			}
			else
			{
				outputs.windDirectionAverage=Int16.MinValue;
				outputs.windDirectionMin=Int16.MinValue;
				outputs.windDirectionMax=Int16.MinValue;
				outputs.windSpeedAverage=double.MinValue;
				outputs.windSpeedMin=double.MinValue;
				outputs.windSpeedMax=double.MinValue;
			}
			if(weatherData.weatherCountR2>0)
			{
				// The mean temperature is shifted by 273.15 before output.
				outputs.temperatureAverage=weatherData.temperatureDose/weatherData.weatherCountR2 + 273.15;
				outputs.humidityAverage=weatherData.humidityDose/weatherData.weatherCountR2;
				outputs.pressureAverage=weatherData.pressureDose/weatherData.weatherCountR2;
			}
			else
			{
				outputs.temperatureAverage=double.MinValue;
				outputs.humidityAverage=double.MinValue;
				outputs.pressureAverage=double.MinValue;
			}
			if(weatherData.weatherCountR3>0)
			{
				// The summed rain is divided by the constant 60, not by the R3 count.
				outputs.rainGaugeAverage=weatherData.rainGaugeDose/60;
			}
			else
			{
				outputs.rainGaugeAverage=double.MinValue;
			}
		}
        public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
        ~WeatherAverager()
		{
			Dispose(false);
		}
        /// <summary>
        /// The lock and the disposed flag turn repeated calls into no-ops. Only the explicit
        /// Dispose path drops the critical section reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				if(!this.disposed)
				{
					if(disposing)
					{
						criticalSectionBackEraseAllowed=null;
					}
					this.disposed=true;
				}
			}
		}	
	}
	/// <summary>
	/// Holds the fields consumers read. A MinValue in a field marks it unavailable, either after
	/// Reset or when no reading was counted.
	/// </summary>
	public class WeatherAveragerInOut
	{
		public Int16 windDirectionAverage=0;
		public Int16 windDirectionMin=0;
		public Int16 windDirectionMax=0;
		public Int16 windDirectionInst=0;
		public double windSpeedAverage=0;
		public double windSpeedMin=0;
		public double windSpeedMax=0;
		public double windSpeedInst=0;
		public double temperatureAverage=0;
		public double humidityAverage=0;
		public double pressureAverage=0;
		public double rainGaugeAverage=0;
	}
}
