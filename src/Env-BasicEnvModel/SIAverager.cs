/*
 * Averages per-band pressure and signed intensity spectra over time. On each Timer3 tick while
 * running, it converts channel-1 dB100 input levels to linear form, adds them to running doses,
 * and writes each band's mean back as dB100 into the shared Outputs object. It also writes the
 * overload percentage, a latched overload flag and elapsed times. Start and Continue snapshot the
 * doses so that BackErase can roll back to that point. AxisDescriptor picks octave or third-octave
 * bands, and the input arrays must be set before ticks arrive.
 */
using System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class SIAverager : IDisposable
	{
		/// <summary>
		/// Capacity of all per-band arrays; a band count from an axis descriptor must not exceed
		/// it, or the band loops index past the end.
		/// </summary>
		const int maxNoSpectralLines = 27;
		const int valueIndex = 0;
		const int statusIndex = 1;

		public const int underrangeHeadroom = 30;

		protected bool disposed;
		
		private IMeasurementMachine measurementMachine;

		private bool fullOctave;
		private int noBands;
		private short[] aWeighting;
		protected bool running;
		
		private int count;
		private int countPaused;
		private int countTotal;
		private double fullScaleLevel;
		private int rangeSetting;
		private bool latchedOverloadPaused;

		// Internal state variables
		private double[] pressureDoseCpb;
		private double[] intensityDoseCpb;
		private double overloadPercentDose;
		/// <summary>
		/// Snapshot copies written by SaveBackErase and restored by RecallBackErase.
		/// </summary>
		private double[] pressureDoseCpbPaused;
		private double[] intensityDoseCpbPaused;

		// Inputs
		private short[,] pressureCpbLeqInput;
		private short[,] intensityCpbLeqInput;
    private bool[,] directionCpbLeqInput;
		private short[] overloadPercentInput;
		private bool[][] overloadInput;
		private short[][] lpkInput;

		// Outputs
    private SIAveragerInOut outputs;

    public short[,] PressureCpbLeqInput
    {
      set { pressureCpbLeqInput = value; }
    }
    public short[,] IntensityCpbLeqInput
    {
      set { intensityCpbLeqInput = value; }
    }
    public bool[,] DirectionCpbLeqInput
    {
      set { directionCpbLeqInput = value; }
    }
    public short[] OverloadPercentInput
    {
      set { overloadPercentInput = value; }
    }
    public bool[][] OverloadInput
    {
      set { overloadInput = value; }
    }
    public short[][] LpkInput
    {
      set { lpkInput = value; }
    }

    public SIAveragerInOut Outputs
    {
      get { return outputs; }
    }

    public double FullScaleLevel
    {
      set { fullScaleLevel = value; }
    }

    public int RangeSetting
    {
      set { rangeSetting = value; }
    }

		public SIAverager(IMeasurementMachine measurementMachine)
		{
			this.measurementMachine = measurementMachine;

			fullOctave = false;
			noBands = maxNoSpectralLines;
			aWeighting = SICalculation.aWeightingThirdOctave;

			pressureDoseCpb = new double[maxNoSpectralLines];
			intensityDoseCpb = new double[maxNoSpectralLines];
			pressureDoseCpbPaused = new double[maxNoSpectralLines];
			intensityDoseCpbPaused = new double[maxNoSpectralLines];
			outputs = new SIAveragerInOut( maxNoSpectralLines );

			Reset();
		}

		// Control
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.Start:
					running = true;
					// Reset runs before SaveBackErase, so the snapshot taken at Start is empty and
					// a back erase straight after start clears everything.
					Reset();
          SaveBackErase();
					break;
				case CommandType.Reset:
					running = false;
					Reset();
					break;
				case CommandType.Continue:
          // The snapshot is taken before running resumes, so BackErase throws away only data
          // gathered since this continue.
          SaveBackErase();
          running = true;
					break;
				case CommandType.Stop:
					running = false;
					break;
				case CommandType.BackErase:
          RecallBackErase();
          break;
        case CommandType.AxisDescriptor:
          AxisDescriptor axisDescriptor = (AxisDescriptor)data;

          // A delta of 1 selects full-octave bands and the octave A-weighting table; any other
          // delta selects the third-octave table.
          fullOctave = axisDescriptor.Delta == 1;
          noBands = axisDescriptor.Count;
          aWeighting = fullOctave ? SICalculation.aWeightingOctave : SICalculation.aWeightingThirdOctave;
				  break;
				case CommandType.Compute:
					if ((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}
  	
					break;
				case CommandType.BufferOverrun:
				case CommandType.None:
				case CommandType.ResetLogging:
					break;
			}
		}

		public void Reset()
		{
      for (int band = 0; band < noBands; band++)
      {
        // short.MinValue marks a band that has no level yet.
        outputs.pressureCpbZ[band] = short.MinValue;
        pressureDoseCpb[band] = 0;

        outputs.intensityCpbZ[band] = short.MinValue;
        outputs.intensityCpbZ[band + noBands] = 0;
        intensityDoseCpb[band] = 0;

        overloadPercentDose = 0;
      }

      for(int index = noBands; index < (noBands + noBands); index++)
      {
        outputs.intensityCpbZ[index] = 0;
      }

      count = 0;
			countTotal = 0;
			outputs.elapsedTime = 0;
      outputs.measurementTime = 0;
      outputs.latchedOverload = false;
		}

		// Private support functions
		private void Compute()
		{
			// countTotal counts every Timer3 tick, stopped ones included, so measurementTime keeps
			// growing while elapsedTime covers running ticks only.
			countTotal++;

      if (running)
      {
        count++;

        // Integrate input for leq and higher levels
        CalculateDose();

        // Calculate pressure and intensity spectra from dose
        CalculatePressureIntensitySpectra();

        // Calculate percent calculation
        if(count == 0 || overloadPercentDose == 0)
        {
          outputs.overloadPercent = short.MinValue;
        }
        else
        {
          // Mean linear overload value scaled by 10000; for example a dose of 0.5 over count 10
          // gives 0.05 * 10000 = 500. A zero dose reports short.MinValue instead.
          outputs.overloadPercent = (short)(overloadPercentDose / count * 10000);
        }

        // Check for overload
        if (overloadInput[(int)TChannels.Ch1][0] || overloadInput[(int)TChannels.Ch2][0])
        {
          outputs.latchedOverload = true;
        }

        // Each tick adds 1000, so 5 running ticks give an elapsedTime of 5000.
        outputs.elapsedTime = count * 1000;
        outputs.measurementTime = countTotal * 1000;
			}
		}

		private void CalculateDose()
		{
			for (int band = 0; band < noBands; band++)
			{
				// Levels are summed in linear form because dB100 values cannot be averaged
				// directly; only channel 1 feeds the spectra.
				pressureDoseCpb[band] += DB100.FromdB100(pressureCpbLeqInput[(int)TChannels.Ch1, band]);
				// A true direction flag makes that band's contribution negative, so flows in
				// opposite directions cancel in the dose.
				intensityDoseCpb[band] += (directionCpbLeqInput[(int)TChannels.Ch1, band] ? -1 : 1) * DB100.FromdB100(intensityCpbLeqInput[(int)TChannels.Ch1, band]);
			}

			overloadPercentDose += DB100.FromdB100(overloadPercentInput[(int)TChannels.Ch1]);
		}

		private void CalculatePressureIntensitySpectra()
		{
			for (int band = 0; band < noBands; band++)
			{
        outputs.pressureCpbZ[band] = DB100.TodB100(pressureDoseCpb[band] / count);

        // The level comes from the magnitude of the mean; the sign goes into the second half of
        // the array as 0x1000 when the dose is negative and 0 otherwise.
        outputs.intensityCpbZ[band] = DB100.TodB100(Math.Abs(intensityDoseCpb[band]) / count);
        outputs.intensityCpbZ[noBands + band] = (short)(intensityDoseCpb[band] >= 0 ? 0 : 0x1000);
      }
		}

		private void SaveBackErase()
		{
			for (int band = 0; band < noBands; band++)
			{
				pressureDoseCpbPaused[band] = pressureDoseCpb[band];
				intensityDoseCpbPaused[band] = intensityDoseCpb[band];
			}
			
			countPaused = count;
		  latchedOverloadPaused = outputs.latchedOverload;
		}

		private void RecallBackErase()
		{
			count = countPaused;

			// A zero snapshot count means nothing had been gathered at the save point, so a full
			// Reset is used, which also avoids dividing by a zero count when the spectra are
			// rebuilt.
			if (count == 0)
			{
				Reset();
			}
			else
			{
				for (int band = 0; band < noBands; band++)
				{
					pressureDoseCpb[band] = pressureDoseCpbPaused[band];
					intensityDoseCpb[band] = intensityDoseCpbPaused[band];
				}

				CalculatePressureIntensitySpectra();

        outputs.latchedOverload = latchedOverloadPaused;
      }

      // elapsedTime is rebuilt from the restored count at 1000 per tick.
      outputs.elapsedTime = count * 1000;
    }

		// IDisposable
		~SIAverager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					// Drops the machine reference and marks the instance disposed.
					measurementMachine = null;

					disposed = true;
				}
			}
		}
	}
}
