using System;
using System.Collections;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// Summary description for Filter.
	/// </summary>
	public class Filter
	{
		/// <summary>
		/// The native engine is fetched before the tables are built, because the delegates in the
		/// tables bind to its methods.
		/// </summary>
		private static FunctionsBaseImpl functionsImpl;
		/// <summary>
		/// These map a DataType to its native IIR routine; only Float32 and Int16 are registered.
		/// </summary>
		private static Hashtable iirFunctions;
		/// <summary>
		/// These map a DataType to its native FIR routine; only Float32 and Int16 are registered.
		/// </summary>
		private static Hashtable firFunctions;
		static Filter()
		{
			functionsImpl = Factory.FunctionsImpl;
			CreateTables();
		}

		/// <summary>
		/// Create lookup tables here, if you need any
		/// </summary>
		private static void CreateTables()
		{
			iirFunctions = new Hashtable();
			// The delegates bind to the engine instance captured here, so replacing functionsImpl
			// later does not update these tables.
			iirFunctions.Add(DataType.Float, new IIRDelegate(functionsImpl.IIR_32f));
			iirFunctions.Add(DataType.Short, new IIRDelegate(functionsImpl.IIR_16s));

			firFunctions = new Hashtable();
			firFunctions.Add(DataType.Float, new FIRDelegate(functionsImpl.FIR_32f));
			firFunctions.Add(DataType.Short, new FIRDelegate(functionsImpl.FIR_16s));			
		}

		/// <summary>
		/// This is a static class. Lets prevent instantiation of new objects!
		/// </summary>
		private Filter()
		{
		}

		/// <summary>
		/// IIR Filtering
		/// </summary>
		public static void IIR(IDataAccess inputBuffer, IDataAccess outputBuffer, int length, IIRState[] states)
		{
			if(inputBuffer == null)	throw new ArgumentNullException("inputBuffer", "Inputbuffer null");
			if(outputBuffer == null) throw new ArgumentNullException("outputBuffer", "Outputbuffer null");

			//Check that databuffers are of same type
			if(inputBuffer.DataType != outputBuffer.DataType)
			{
				String error = "Input- and output buffer must contain the same type of data. "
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

			//Check that input- and output buffer have the same rank
			if(inputBuffer.Dimensions.Length != outputBuffer.Dimensions.Length)
			{
				String error = "Input- and output buffer must have the same rank. "
					+ "InputBuffer has rank " + inputBuffer.Dimensions.Length + ", OutputBuffer has rank "
					+ outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that rank of buffers are at most 1!
			if(inputBuffer.Dimensions.Length > 1)
			{
				String error = "IIR filtering not supported on databuffers with rank > 1. "
					+ "InputBuffer has rank " + inputBuffer.Dimensions.Length + ", OutputBuffer has rank "
					+ outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that inputBuffer can hold enough samples
			if(inputBuffer.WindowLength < length)
			{
				String error = "Input buffer must contain at least 'length' samples. "
					+ "InputBuffer contains " + inputBuffer.WindowLength + " samples, Specified filter length is "
					+ length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that outputBuffer can hold enough samples
			if(outputBuffer.WindowLength < length)
			{
				String error = "Output buffer must have room for at least 'length' samples. "
					+ "OutputBuffer has room for " + outputBuffer.WindowLength + " samples, Specified filter length is "
					+ length;
				throw new ArgumentOutOfRangeException(error);
			}

			// The states are checked only after the buffer checks, so a buffer error is reported
			// first even when states is also null.
			if(states == null) throw new ArgumentNullException("states", "IIRState collection is null");
			// The per-element check does not compare states.Length with NumberOfSignals, so a
			// shorter array fails later, when states[sig] is indexed.
			foreach(IIRState s in states)
			{
				if(s == null)
				{
					String error = "One or more IIRState parameters are null";
					throw new ArgumentNullException("states", error);
				}
			}
			

			// A DataType with no entry yields null here, with no check, so an unregistered type
			// fails only when the delegate is called.
			IIRDelegate Function = (IIRDelegate)iirFunctions[inputBuffer.DataType];

			//Calculations
			int startPos = 0;
			// With a rank above 1 already rejected, n ends up as 1 for rank 0 and for
			// rank 1.
			int n = 0;
			if(inputBuffer.Dimensions.Length == 0)
			{
				// For a rank 0 buffer, one native call handles the whole block, and it is
				// addressed at position length.
				startPos = length;
				n = 1;
			}
			else if(inputBuffer.Dimensions.Length == 1)
			{
				// For a rank 1 buffer, the position comes from the vector size, and one
				// native call handles the whole block.
				startPos = inputBuffer.Dimensions[0];
				n = 1;
			}

			for(int sig = 0; sig < inputBuffer.NumberOfSignals; sig++)
			{
				for(int look = 0; look < n; look++)
				{
					IntPtr src = inputBuffer.GetValuePointer(sig, startPos, 0);
					IntPtr dst = outputBuffer.GetValuePointer(sig, startPos, 0);
					int rank = inputBuffer.Dimensions.Length;
					// Each signal uses its own state, indexed by signal number, so states needs at
					// least NumberOfSignals entries.
					int ret = Function(src, dst, rank, length, states[sig]);
					if(ret != 0)
					{
						string errorMsg = "There was an error when IIR filtering signal " + sig + " from databuffer \""
							+ inputBuffer.Name + "\" to databuffer \"" + outputBuffer.Name + "\"";
						// A native error is handed to ReportError and the loop keeps going, so the
						// effect on the remaining signals depends on that method.
						functionsImpl.ReportError(errorMsg, ret);
					}
				}
			}
		}

		/// <summary>
		/// FIR Filtering
		/// </summary>
		public static void FIR(IDataAccess inputBuffer, IDataAccess outputBuffer, int length, FIRState[] states)
		{
			if(inputBuffer == null)	throw new ArgumentNullException("inputBuffer", "Inputbuffer null");
			if(outputBuffer == null) throw new ArgumentNullException("outputBuffer", "Outputbuffer null");

			//Check that databuffers are of same type
			if(inputBuffer.DataType != outputBuffer.DataType)
			{
				String error = "Input- and output buffer must contain the same type of data. "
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

			//Check that input- and output buffer have the same rank
			if(inputBuffer.Dimensions.Length != outputBuffer.Dimensions.Length)
			{
				String error = "Input- and output buffer must have the same rank. "
					+ "InputBuffer has rank " + inputBuffer.Dimensions.Length + ", OutputBuffer has rank "
					+ outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that rank of buffers are at most 1!
			if(inputBuffer.Dimensions.Length > 1)
			{
				String error = "IIR filtering not supported on databuffers with rank > 1. "
					+ "InputBuffer has rank " + inputBuffer.Dimensions.Length + ", OutputBuffer has rank "
					+ outputBuffer.Dimensions.Length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that inputBuffer can hold enough samples
			if(inputBuffer.WindowLength < length)
			{
				String error = "Input buffer must contain at least 'length' samples. "
					+ "InputBuffer contains " + inputBuffer.WindowLength + " samples, Specified filter length is "
					+ length;
				throw new ArgumentOutOfRangeException(error);
			}

			//Check that outputBuffer can hold enough samples
			if(outputBuffer.WindowLength < length)
			{
				String error = "Output buffer must have room for at least 'length' samples. "
					+ "OutputBuffer has room for " + outputBuffer.WindowLength + " samples, Specified filter length is "
					+ length;
				throw new ArgumentOutOfRangeException(error);
			}

			// The states are checked only after the buffer checks, so a buffer error is reported
			// first even when states is also null.
			if(states == null) throw new ArgumentNullException("states", "FIRState collection is null");
			foreach(FIRState s in states)
			{
				if(s == null)
				{
					String error = "One or more FIRState parameters are null";
					throw new ArgumentNullException("states", error);
				}
			}
			

			// A DataType with no entry yields null here, with no check, so an unregistered type
			// fails only when the delegate is called.
			FIRDelegate Function = (FIRDelegate)firFunctions[inputBuffer.DataType];

			//Calculations
			int startPos = 0;
			int n = 0;
			if(inputBuffer.Dimensions.Length == 0)
			{
				// For a rank 0 buffer, one native call handles the whole block, and it is
				// addressed at position length.
				startPos = length;
				n = 1;
			}
			else if(inputBuffer.Dimensions.Length == 1)
			{
				// For a rank 1 buffer, the position comes from the vector size, and one
				// native call handles the whole block.
				startPos = inputBuffer.Dimensions[0];
				n = 1;
			}

			for(int sig = 0; sig < inputBuffer.NumberOfSignals; sig++)
			{
				for(int look = 0; look < n; look++)
				{
					IntPtr src = inputBuffer.GetValuePointer(sig, startPos, 0);
					IntPtr dst = outputBuffer.GetValuePointer(sig, startPos, 0);
					int rank = inputBuffer.Dimensions.Length;
					// Each signal uses its own state, indexed by signal number, so states needs at
					// least NumberOfSignals entries.
					int ret = Function(src, dst, rank, length, states[sig]);
					if(ret != 0)
					{
						string errorMsg = "There was an error when FIR filtering signal " + sig + " from databuffer \""
							+ inputBuffer.Name + "\" to databuffer \"" + outputBuffer.Name + "\"";
						functionsImpl.ReportError(errorMsg, ret);
					}
				}
			}
		}
	}
	
}
