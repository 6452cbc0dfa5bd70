using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// This class contains a number of functions performing signal
	/// processing vector- and matrix arithmetic.
	/// </summary>
	public class Vector
	{

		#region Fields

		/// <summary>
		/// Captured once by the static constructor, so every call through Vector uses the
		/// implementation the factory returned on first use of this class.
		/// </summary>
		static private FunctionsBaseImpl functionsImpl;

		/// <summary>
		/// Maps each DataType to the AddDelegate for that type. Only Int16, Float and Double have
		/// entries, and the Hashtable indexer returns null for any other key.
		/// </summary>
		static private Hashtable addFunctions;
		
		#endregion

		#region Constructor

		/// <summary>
		/// Only static functions
		/// </summary>
		private Vector()
		{
		}

		/// <summary>
		/// Static constructor. Initializes default functions
		/// </summary>
		static Vector()
		{
			// The implementation must be fetched before CreateTables, because the delegates bind
			// to its instance methods. Any exception thrown here makes every later use of Vector
			// fail with TypeInitializationException.
			functionsImpl = PRIROLOR.Platform.SignalAnalysis.Factory.FunctionsImpl;
			CreateTables();
		}

		#endregion

		#region Private Methods


		/// <summary>
		/// This functions creates the tables of function pointers used to find
		/// the correct function to use.
		/// </summary>
		static void CreateTables()
		{
			// The table maps each input data type to the add function for that type
			
			addFunctions = new Hashtable();
			
			// Each delegate binds to the override in the configured subclass. A type whose
			// override is missing throws NotImplementedException only when Add is called, not
			// here.
			addFunctions.Add(DataType.Short, new AddDelegate(functionsImpl.Add_16s));
			addFunctions.Add(DataType.Float, new AddDelegate(functionsImpl.Add_32f));
			addFunctions.Add(DataType.Double, new AddDelegate(functionsImpl.Add_64f));

		}
		#endregion

		#region Public Methods

		/// <summary>
		/// This function add two input buffers element wise
		/// </summary>
		/// <param name="inputBuffer1">Inputbuffer 1. First term in sum.</param>
		/// <param name="inputBuffer2">Inputbuffer 2. Second term in sum.</param>
		/// <param name="outputBuffer">The resultant buffer.</param>
		/// <param name="length">The number of elements in the buffers to add.</param>
		static public void Add(IDataAccess inputBuffer1, IDataAccess inputBuffer2, IDataAccess outputBuffer, int length)
		{
			int i;
			IntPtr p1, p2, pRes;
			int res;

			// Nulls are rejected before any property of the buffers is read.
			if (inputBuffer1 == null)
			{
				throw new ArgumentNullException("inputBuffer1", "Inputbuffer 1 is null");
			}

			if(inputBuffer2 == null)
			{
				throw new ArgumentNullException("inputBuffer2", "Inputbuffer 2 is null");
			}

			if(outputBuffer == null)
			{
				throw new ArgumentNullException("outputBuffer", "OutputBuffer is null");
			}

			// Check datatypes in the tables.

			if(inputBuffer1.DataType != outputBuffer.DataType || inputBuffer2.DataType != outputBuffer.DataType)
			{
				string message = "Input- and output buffers must contain the same type of data. " +
					"InputBuffer1 contains " + inputBuffer1.DataType + ", " +
					"InputBuffer2 contains " + inputBuffer2.DataType + ", " +
					"OutputBuffer contains " + outputBuffer.DataType;
				throw new ArgumentOutOfRangeException(message);
			}

			// Check the number of signals in the two buffers

			if(inputBuffer1.NumberOfSignals != outputBuffer.NumberOfSignals || inputBuffer2.NumberOfSignals != outputBuffer.NumberOfSignals)
			{
				string message = "Input- and output buffers must contain the same number of signals. " +
					"InputBuffer1 contains " + inputBuffer1.NumberOfSignals + " signals, " + 
					"InputBuffer2 contains " + inputBuffer2.NumberOfSignals + " signals, " + 	
					"OutputBuffer contains " + outputBuffer.NumberOfSignals + " signals";
				throw new ArgumentOutOfRangeException(message);
			}

			// Check that the input buffers have the same type of dimensions

			if(inputBuffer1.Dimensions.Length != outputBuffer.Dimensions.Length || inputBuffer2.Dimensions.Length != outputBuffer.Dimensions.Length)
			{
				string message = "Input- and output buffers must have the same rank. " +
					"InputBuffer1 has rank " + inputBuffer1.Dimensions.Length + ", " +
					"InputBuffer2 has rank " + inputBuffer2.Dimensions.Length + ", " + 
					"OutputBuffer has rank " + outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(message);
			}

			// Check the dimensions

			if(outputBuffer.Dimensions.Length > 0)
			{
				// Only rank 0, one scalar per sample, gets past this check.
				string message = "Adding is not supported on databuffers with rank > 0. Buffers have rank " + outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(message);
			}

			// length is checked against the window length of all three buffers. Zero or negative
			// values pass these checks and reach the native add unchanged.
			if (inputBuffer1.WindowLength < length)
			{
				string message = "Input buffer must contain at least 'length' samples. " +
				"InputBuffer 1 contains " + inputBuffer1.WindowLength + " samples, " +
					"Specified length is " +length;
				throw new ArgumentOutOfRangeException(message);
			}


			if (inputBuffer2.WindowLength < length)
			{
				string message = "Input buffer must contain at least 'length' samples. " +
					"InputBuffer 2 contains " + inputBuffer2.WindowLength + " samples, " +
					"Specified length is " +length;
				throw new ArgumentOutOfRangeException(message);
			}

			if(outputBuffer.WindowLength < length)
			{
				string message = "Output buffer must have room for at least 'length' samples. " +
				"OutputBuffer has room for " + outputBuffer.WindowLength + " samples, " +
					"Specified filter length is " +length;
				throw new ArgumentOutOfRangeException(message);
			}

			// The lookup is keyed on inputBuffer1 alone, which is enough because all three buffers
			// were shown to have the same DataType.
			AddDelegate function =(AddDelegate)addFunctions[inputBuffer1.DataType];

			// Always true here, since higher ranks were rejected above.
			if(inputBuffer1.Dimensions.Length == 0) // add two scalars
			{
				for(i = 0; i < inputBuffer1.NumberOfSignals; i++)
				{
				
					p1 = inputBuffer1.GetValuePointer(i, length, 0);
					p2 = inputBuffer2.GetValuePointer(i, length, 0);
					pRes = outputBuffer.GetValuePointer(i, length, 0);

					// Returns 0 on success. A nonzero code is reported for that signal, and the
					// loop moves on to the next signal only if the configured ReportError returns
					// instead of throwing.
					res = function(p1, p2, pRes, length);


					if(res != 0)
					{
						string message = "There was an error when adding signals " + i + 
							" from databuffers \"" + 
							inputBuffer1.Name + 
							"\" and \""  + inputBuffer2.Name +  
							"\" to databuffer \"" + 
							outputBuffer.Name +
							"\"";

						functionsImpl.ReportError(message, res);
					}
				}
			}

			return;
		}

		public enum PowerSpectrDcScaling
		{
			DcScaling,
			AcScaling,
			ZoomScaling
		}

		/// <summary>
		/// This function calculates the power spectrum using default dc scaling, i.e. DC is divided by 2
		/// </summary>
		/// <param name="input">Input complex values.</param>
		/// <param name="output">The resulting power spectrum values.</param>
		/// <param name="length">Number of elements to work on.</param>
		static public void PowerSpectr(IDataAccess input, IDataAccess output, int length)
		{
			// Defaults to DcScaling.
			PowerSpectr(input, output, length, PowerSpectrDcScaling.DcScaling);
		}

		/// <summary>
		/// This function calculates the power spectrum.
		/// </summary>
		/// <param name="input">Input complex values.</param>
		/// <param name="output">The resulting power spectrum values.</param>
		/// <param name="length">Number of elements to work on.</param>
		/// <param name="dcScaling">Dc scaling method</param>
		static public void PowerSpectr(IDataAccess input, IDataAccess output, int length, PowerSpectrDcScaling dcScaling)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input", "Input buffer is null");
			}

			if(output == null)
			{
				throw new ArgumentNullException("output", "Output buffer is null");
			}

			// The types are fixed: complex float spectra in, float powers out. There is no
			// dispatch table as there is in Add.
			if(input.DataType != DataType.ComplexFloat)
			{
				string message = "Input datatype must be ComplexFloat, is: " +  input.DataType;
				throw new ArgumentOutOfRangeException(message);
			}

			if(output.DataType != DataType.Float)
			{
				string message = "Output datatype must be Float, is: " + output.DataType;
				throw new ArgumentOutOfRangeException(message);
			}

			// Check number of signals

			if(input.NumberOfSignals != output.NumberOfSignals)
			{
				string message = "Input- and output buffers must contain the same number of signals. " +
					"Input buffer contains " + input.NumberOfSignals + " signals, " +
					"Output buffer contains " + output.NumberOfSignals + " signals";
				throw new ArgumentOutOfRangeException(message);
			}

			// Check the dimensions

			if(input.Dimensions.Length != output.Dimensions.Length)
			{
				string message = "Input- and output buffers must have the same rank. " +
					"Input buffer has rank " + input.Dimensions.Length + ", " +
					"Output buffer has rank " + output.Dimensions.Length;
				throw new ArgumentOutOfRangeException(message);
			}

			int rank = output.Dimensions.Length;

			switch(rank)
			{
				// Scalar buffers are still length-checked, so a too-short scalar buffer reports
				// ArgumentOutOfRangeException before the NotImplementedException is reached.
				case 0:
				{
					if(input.WindowLength < length)
					{
						string message = "Input buffer must contain at least 'length' samples. " +
							"Input buffer contains " + input.WindowLength + " samples, " +
							"Specified length is " +length;
						throw new ArgumentOutOfRangeException(message);
					}
			
					if(output.WindowLength < length)
					{
						string message = "Output buffer must have room for at least 'length' samples. " +
							"Output buffer has room for " + output.WindowLength + " samples, " +
							"Specified length is " +length;
						throw new ArgumentOutOfRangeException(message);
					}

					throw new NotImplementedException("Not implemented for scalars, only vectors");
		
				}
				// For vectors, length is measured against the element count of the vector,
				// Dimensions[0], not against the window length.
				case 1:
				{
					if(input.Dimensions[0] < length)
					{
						string message = "Input vector must contain at least 'length' elements. " +
							"Input buffer contains " + input.Dimensions[0] + " elements, " +
							"Specified length is " + length;
						throw new ArgumentOutOfRangeException(message);
					}
			
					if(output.Dimensions[0] < length)
					{
						string message = "Output vector must have room for at least 'length' elements. " +
							"Output buffer has room for " + output.Dimensions[0] + " elements, " +
							"Specified length is " + length;
						throw new ArgumentOutOfRangeException(message);
					}


					// Only windows present in both buffers are processed. For example, 10 input
					// windows and 8 output windows give 8, and the last 2 input windows are left
					// alone.
					int windows = Math.Min(input.WindowLength, output.WindowLength);

					IntPtr[] inputPointers = input.GetValuePointers(windows);	// Each pointer element is a pointer
					IntPtr[] outputPointers = output.GetValuePointers(windows); // to a full window

					int w, s;

					// The signal loop is bounded by the input. Indexing outputPointers with the
					// same s relies on the signal counts having been checked equal above.
					for (s = 0; s < inputPointers.Length; s++)
					{
						for (w = 0; w < windows; w++)
						{
							unsafe
							{
								// Each entry of inputPointers points to an array of window
								// pointers. Adding w selects the w-th entry, which is then read as
								// the start of that window's samples.
								float* p1 = (float*)(void*)*((IntPtr*)(void*)inputPointers[s] +w);
								float* p2 = (float*)(void*)*((IntPtr*)(void*)outputPointers[s] +w);
							
								// call function
				
								int result = functionsImpl.PowerSpectr_32fc((IntPtr)p1, (IntPtr)p2, length);
				

								// The message names the signal s but not the window w that failed.
								if(result != 0)
								{
									string message = "There was an error when calculating power spectrum " + s + 
										" from databuffers \"" + 
										input.Name + 
										"\" to databuffer \""  + output.Name +  
										"\"";
									functionsImpl.ReportError(message, result);
								}
							}
						}
					}

				}

					// case 1 leaves the switch here, after its braced block.
					break;

				default:
				{
					string message = "Adding is not supported on databuffers with rank > 1. Buffers have rank " + output.Dimensions.Length;
					throw new ArgumentOutOfRangeException(message);
				}
			}

			return;
		}

		#endregion
	}
}
