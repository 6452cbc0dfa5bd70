using System;
using System.Collections;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for SignalGeneration.
	/// </summary>
	public class SignalGeneration
	{
		/// <summary>
		/// The native engine is taken from Factory once, when the type is first touched, and is
		/// shared by every call afterwards.
		/// </summary>
		private static FunctionsBaseImpl functionsImpl;
		private static Hashtable sineFunctions;
		static SignalGeneration()
		{
			functionsImpl = Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Create lookup tables here, if you need any
		/// </summary>
		private static void CreateTables()
		{
			sineFunctions = new Hashtable();
			// Only Int16 buffers are registered, and they use the 16sc routine, so every other
			// type throws in Sine.
			sineFunctions.Add(DataType.Short, new SineDelegate(functionsImpl.Sine_16sc));
		}

		/// <summary>
		/// This is a static class. Lets prevent instantiation of new objects!
		/// </summary>
		private SignalGeneration()
		{
		}
		
		
		/// <summary>
		/// Generates a sine signal into the DataBuffer. Most parameters are set, using a SineParameters struct.
		/// </summary>
		/// <param name="parameters"> a SineParameters struct </param>
		/// <param name="outputBuffer"> Data buffer for output </param>
		public static void Sine(IDataAccess outputBuffer, SineParameters parameters)
		{
			// This overload unpacks the fields of parameters and hands them to the overload that
			// takes each value separately.
			if(parameters == null) throw new ArgumentNullException("parameters", "Parameter object null");
			Sine(outputBuffer, parameters.number, parameters.magnitude, parameters.rfrequency, parameters.phases);
		}

		/// <summary>
		/// Generates a sine signal of arbitrary many channels. Frequency is always the same, amplitude and phase must be given for each channel.
		/// </summary>
		/// <param name="rfrequency">Sine frequency</param>
		/// <param name="magnitude"> Peak amplitude of sine signal, use full scale normalization </param>
		/// <param name="phases"> Array with size equal to number of outputBuffer.NumberOfSignal, holding phase for each channel, starting to count at the first channel</param>
		/// <param name="number"> Number of samples to be generated </param>
		/// <param name="outputBuffer"> Databuffer that will hold output </param>
		public static void Sine(IDataAccess outputBuffer, int number, double magnitude, double rfrequency, IntPtr[] phases)
		{
			if(outputBuffer == null) throw new ArgumentNullException("outputBuffer", "OutputBuffer interface null");
			if(phases == null) throw new ArgumentNullException("phases", "Phases array null");
			// Each signal reads phases[sig], so there must be exactly one phase pointer for each
			// signal.
			if(phases.Length != outputBuffer.NumberOfSignals)
			{
				String errMsg = "Number of phase values must match number of signals in buffer. "
					+ "Number of phase values: " + phases.Length + " Number of signals: " + outputBuffer.NumberOfSignals;
				throw new ArgumentOutOfRangeException("phases", errMsg);
			}
		

			// A missing key gives null, and the check below turns that into
			// NotImplementedException instead of a failed call.
			SineDelegate Function= (SineDelegate) sineFunctions[outputBuffer.DataType];
			if (Function == null)
			{
				throw new System.NotImplementedException("DataType." + outputBuffer.DataType.ToString() + " not recognized");
			}

			for(int sig = 0; sig < outputBuffer.NumberOfSignals; sig++)
			{
				// The write position is number, the same value passed as the sample count.
				IntPtr data = outputBuffer.GetValuePointer(sig, number, 0);
				// Frequency and magnitude are the same for every signal; only the phase pointer
				// changes from one signal to the next.
				int ret = Function(data, number, magnitude, rfrequency, phases[sig], HintAlgorithm.None);
				if(ret != 0)
				{
					string errorMsg = "There was an error when calculating a sine for signal " + sig + " in databuffer \""
						+ outputBuffer.Name + "\"";
					functionsImpl.ReportError(errorMsg,ret);
				}
			}
		}
	}
	
}
