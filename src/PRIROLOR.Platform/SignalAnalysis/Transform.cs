using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for Transform.
	/// </summary>
	public class Transform
	{
		/// <summary>
		/// The native engine is taken from Factory once, when the type is first touched, and is
		/// shared by every call afterwards.
		/// </summary>
		private static FunctionsBaseImpl functionsImpl;
		static Transform()
		{
			functionsImpl = Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Create lookup tables here, if you need any
		/// </summary>
		private static void CreateTables()
		{

		}

		/// <summary>
		/// This is a static class. Lets prevent instantiation of new objects!
		/// </summary>
		private Transform()
		{
		}

		/// <summary>
		/// This runs a forward real-to-complex FFT on every record of every signal, with Float32
		/// input and Complex32 output.
		/// </summary>
		public unsafe static void FFT(IDataAccess inputBuffer, IDataAccess outputBuffer, FFTDescriptor descriptor)
		{
			if(inputBuffer == null)	throw new ArgumentNullException("inputBuffer", "Inputbuffer null");
			if(outputBuffer == null) throw new ArgumentNullException("outputBuffer", "Outputbuffer null");

			//Check that real- and complex databuffers are of correct type
			if(inputBuffer.DataType != DataType.Float || outputBuffer.DataType != DataType.ComplexFloat)
			{
				String error = "Input- and output buffer must be float's (real and complex, respectively) "
					+ "InputBuffer contains " + inputBuffer.DataType.ToString() + ", OutputBuffer contains " + outputBuffer.DataType.ToString();
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that input- and output buffer contains the same number of signals
			if(inputBuffer.NumberOfSignals != outputBuffer.NumberOfSignals)
			{
				String error = "Input- and output buffer must contain the same number of signals. "
					+ "InputBuffer contains " + inputBuffer.NumberOfSignals + " signals, OutputBuffer contains "
					+ outputBuffer.NumberOfSignals + " signals";
				throw new ArgumentOutOfRangeException(error);
			}

			// The descriptor is checked only after the type and signal count checks, so those
			// errors are reported first.
			if(descriptor == null) throw new ArgumentNullException("descriptor", "FFT descriptor is null");
			
			//Check that input- and output buffer have rank 1
			if(inputBuffer.Dimensions.Length != 1 || outputBuffer.Dimensions.Length != 1)
			{
				String error = "Input- and output buffer must be vectors "
					+ "InputBuffer has rank " + inputBuffer.Dimensions.Length + ", OutputBuffer has rank "
					+ outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(error);
			}
			
			//Check that number of samples in each signal matches the FFTDescriptor
			if(inputBuffer.Dimensions[0] != descriptor.RecordLength || outputBuffer.Dimensions[0] != (descriptor.RecordLength/2 + 1))
			{
				String error = "Buffer must have the right vector length "
					+ "InputBuffer is " + inputBuffer.Dimensions[0] + ", should be " + descriptor.RecordLength.ToString()
					+ "OutputBuffer is " + outputBuffer.Dimensions[0] + ", should be " + (descriptor.RecordLength/2 + 1).ToString();
				throw new ArgumentOutOfRangeException(error);
			}

			//Check number of records in buffers
			int records = Math.Min(inputBuffer.WindowLength, outputBuffer.WindowLength);
			if(records < 1)
			{
				String error = "Input and output buffer must contain at least 1 record. "
					+ "InputBuffer contains " + inputBuffer.WindowLength + " records"
					+ "OutputBuffer contains " + outputBuffer.WindowLength + " records";
				throw new ArgumentOutOfRangeException(error);
			}
			
			// Each entry points to a table of record pointers for one signal.
			System.IntPtr[] inputPointers = inputBuffer.GetValuePointers(records);
			System.IntPtr[] outputPointers = outputBuffer.GetValuePointers(records);
			
			//Perform calculations
			for(int sig = 0; sig < inputBuffer.NumberOfSignals; sig++)
			{
				// Record pointers are read as float pointers, whatever the element type, and then
				// passed on as raw IntPtr values.
				float** srcRec = (float**)inputPointers[sig].ToPointer();
				float** dstRec = (float**)outputPointers[sig].ToPointer();
				for(int rec = 0; rec < records; rec++)
				{
					// All records share descriptor.FFTSpec and descriptor.Buffer, so the record
					// loop runs one record after another.
					int ret = functionsImpl.FFTFwd_32f((System.IntPtr)srcRec[rec], (System.IntPtr)dstRec[rec], descriptor.FFTSpec, descriptor.Buffer);
					if(ret != 0)
					{
						string errorMsg = "There was an error in the FFT in signal " + sig + " from databuffer \""
							+ inputBuffer.Name + "\" to databuffer \"" + outputBuffer.Name + "\"";
						functionsImpl.ReportError(errorMsg, ret);
					}
				}
			}
		}
	}
}
