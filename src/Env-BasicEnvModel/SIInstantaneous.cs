using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Builds the instantaneous pressure, intensity and pressure-intensity index values for each
	/// band and broadband from the per-band inputs on every FastTimer tick. The input setters must
	/// be assigned before the first tick.
	/// </summary>
	public class SIInstantaneous: IDisposable
	{
		protected bool disposed = false;
		IMeasurementMachine measurementMachine;

		#region Init
		/// <summary>
		/// The output arrays are sized once for 27 bands. An axis with more bands would overrun
		/// them.
		/// </summary>
		private const int noSpectralLines = 27; 
		private const int valueIndex = 0;
		private const int statusIndex = 1;

		private bool fullOctave;
		private int noBands;
		double fullScaleLevel;
		private int rangeSetting;
		private short[] aWeighting;
		private bool[] excludedBands;

		private short[,] pressureCpbInstInput;
		private short[,] intensityCpbInstInput;
		private bool[,] directionCpbInstInput;
		private bool[][] overloadInput;
		private short[][] lpkInput;

		private SIInstantaneousInOut outputs;
		public short[,] PressureCpbInstInput{ set{ pressureCpbInstInput = value;}}
		public short[,] IntensityCpbInstInput{ set{ intensityCpbInstInput = value;}}
		public bool[,] DirectionCpbInstInput{ set{ directionCpbInstInput = value;}}
		public bool[][] OverloadInput{ set{ overloadInput = value;}}
		public short[][] LpkInput{ set{ lpkInput = value;}}
		public SIInstantaneousInOut Outputs { get{ return outputs; }}
		public double FullScaleLevel{ set{ fullScaleLevel = value;}}
		public int RangeSetting{ set{ rangeSetting = value;}}
		#endregion

		#region Constructor
		public SIInstantaneous( IMeasurementMachine measurementMachine)
		{
			this.measurementMachine = measurementMachine;
			fullOctave = false;
			noBands = noSpectralLines;
			aWeighting = SICalculation.aWeightingThirdOctave;
			outputs = new SIInstantaneousInOut( noSpectralLines);
			Reset();
		}
		#endregion//Constructor

		#region Commands
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.AxisDescriptor:
				{
					AxisDescriptor axisDescriptor = (AxisDescriptor) data;
					// An axis step of 1 means full octaves, and those use the octave A-weighting
					// table. Any other step uses the third-octave table.
					fullOctave = (axisDescriptor.Delta == 1);
					noBands = axisDescriptor.Count;
					aWeighting = fullOctave ? SICalculation.aWeightingOctave : SICalculation.aWeightingThirdOctave;
					break;
				}
				case CommandType.Compute:
				{
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
					{
						Compute();
					}
					break;
				}
			}
		}
		#endregion//Commands

		#region Compute
		/// <summary>
		/// -32768 marks "no value" in levels. The second element of each pair, and the upper half
		/// of the band arrays, hold flags and are cleared to 0.
		/// </summary>
		public void Reset()
		{
			outputs.pressureZ = -32768;
			outputs.pressureA = -32768;
			outputs.intensityZ[0] = -32768;
			outputs.intensityA[0] = -32768;
			outputs.piIndexZ[0] = -32768;
			outputs.piIndexA[0] = -32768;
			outputs.intensityZ[1] = 0;
			outputs.intensityA[1] = 0;
			outputs.piIndexZ[1] = 0;
			outputs.piIndexA[1] = 0;
			for(int i = 0; i < noBands; i ++)
			{
				outputs.pressureCpbZ[i] = -32768;
				outputs.pressureCpbA[i] = -32768;
				outputs.intensityCpbZ[i] = -32768;
				outputs.intensityCpbA[i] = -32768;
				outputs.piIndexCpb[i] = -32768;
			}
			for(int i = noBands; i < noBands+noBands ; i ++)
			{
				outputs.intensityCpbZ[i] = 0;
				outputs.intensityCpbA[i] = 0;
				outputs.piIndexCpb[i] = 0;
			}
			outputs.underrange = false;
		}

		/// <summary>
		/// The order is required. Z spectra must be copied in before A-weighting is applied, and
		/// broadband values must be computed before the broadband pressure-intensity index, which
		/// reads them.
		/// </summary>
		private void Compute()
		{
			CalculatePressureIntensitySpectra();
			SICalculation.CalculatePressureAweigtingCPB( aWeighting, noBands, 
				outputs.pressureCpbZ, outputs.pressureCpbA);
			SICalculation.CalculateIntensityAweigtingCPB( aWeighting, noBands, 
				outputs.intensityCpbZ, outputs.intensityCpbA);
			SICalculation.CalculatePressureBroadBand( aWeighting, noBands, excludedBands, 
				outputs.pressureCpbZ, out outputs.pressureZ, out outputs.pressureA);
			SICalculation.CalculateIntensityBroadBand( aWeighting, noBands, excludedBands, 
				outputs.intensityCpbZ, outputs.intensityZ, outputs.intensityA);
			SICalculation.CalculatePIIndexCPB ( noBands, outputs.pressureCpbZ, outputs.intensityCpbZ, 
				outputs.piIndexCpb);
			SICalculation.CalculatePIIndexBroadBand( outputs.pressureZ, outputs.intensityZ, 
				outputs.piIndexZ);
			SICalculation.CalculatePIIndexBroadBand( outputs.pressureA, outputs.intensityA, 
				outputs.piIndexA);
			CalculateUnderrange();
		}

		private void CalculatePressureIntensitySpectra()
		{
			for (int i = 0; i < noBands; i ++)
			{
				outputs.pressureCpbZ[i] = pressureCpbInstInput[0, i];
				outputs.intensityCpbZ[i] = intensityCpbInstInput[0, i];
				// The upper half of the intensity array stores direction per band as 4096 when the
				// flag is set and 0 when it is not. With 27 bands, band i's flag sits at 27+i.
				outputs.intensityCpbZ[noBands + i] = (short)(directionCpbInstInput[0, i] ? 4096 : 0);
			}
		}

		/// <summary>
		/// Underrange is only evaluated for range setting 0. The threshold is 60 dB below full
		/// scale, in hundredths of a dB, so a full scale of 120 dB gives 6000. Both the Z and A
		/// peak readings must be valid and at or below the threshold.
		/// </summary>
		private void CalculateUnderrange()
		{
			if (rangeSetting == 0)
			{
				double threshold = (fullScaleLevel - 30.0 - 30.0) * 100;
				short lapkZ = lpkInput[0][2];
				short lapkA = lpkInput[1][2];
				outputs.underrange = ((lapkZ != -32768) && (lapkZ <= threshold) && 
					(lapkA != -32768) && (lapkA <= threshold));
			}
			else
			{
				outputs.underrange = false;
			}
		}
		#endregion//Compute



		public void ExcludedBands( bool[] excludedBands)
		{
			this.excludedBands = excludedBands;
		}

		/// <summary>
		/// This destructor will run only if the Dispose method 
		/// does not get called.
		/// It gives your base class the opportunity to finalize.
		/// Do not provide destructors in types derived from this class.
		/// </summary>
		~SIInstantaneous()      
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		public void Dispose()
		{
			measurementMachine = null;
			GC.SuppressFinalize(this);
			// Call Dispose method with a parameter to guarantee
			// proper execution during garbage collection.
			Dispose(true);
		}

		// If disposing is true, the method has been called directly
		// or indirectly by a user's code, so managed and unmanaged
		// resources can be disposed.
		// If disposing equals false, the method has been called by the
		// runtime from inside the destructor and you should not reference
		// other objects.
		// Only unmanaged resources can be disposed.
		protected virtual void Dispose(bool disposing)
		{
			// Ensure the cleanup is only done one time.
			lock(this)
			{
				if(!this.disposed)
				{       
					disposed = true;
				}
			}
		}
	}//class SIInstantaneous


	/// <summary>
	/// Values are dB×100 shorts. The two-element arrays hold [value, status], and band arrays of
	/// length 2n hold n levels followed by n flags.
	/// </summary>
	public class SIInstantaneousInOut
	{
		public short pressureZ;
		public short pressureA;
		public short[] intensityZ;
		public short[] intensityA;
		public short[] piIndexZ;
		public short[] piIndexA;
		public short[] pressureCpbZ;
		public short[] pressureCpbA;
		public short[] intensityCpbZ;
		public short[] intensityCpbA;
		public short[] piIndexCpb;
		public bool underrange;
		public SIInstantaneousInOut(int noSpectralLines)
		{
			intensityZ = new short[2]; 
			intensityA = new short[2]; 
			piIndexZ = new short[2]; 
			piIndexA = new short[2]; 
			pressureCpbZ = new short[noSpectralLines]; 
			pressureCpbA = new short[noSpectralLines]; 
			intensityCpbZ = new short[noSpectralLines+noSpectralLines]; 
			intensityCpbA = new short[noSpectralLines+noSpectralLines]; 
			piIndexCpb = new short[noSpectralLines+noSpectralLines]; 
		}
	}
}
