using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class PnltReport : IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Number of maximum computation steps: 
		/// report has a duration of 12 hours with a leq every 6 minutes
		/// </summary>
		private const int maxCount = 120;

		/// <summary>
		/// Number of frequency bands in a 1/3-octave spectrum from 6.3 Hz to 20kHz
		/// </summary>
		private const int maxNoFrequencies = 33;

		/// <summary>
		/// Secure disposing
		/// </summary>
		protected bool disposed = false;
		
		/// <summary>
		/// Time of Pnlt measurement starts
		/// </summary>
		private DateTime[] startTime;

		/// <summary>
		/// Measurement machine
		/// </summary>
		private IMeasurementMachine measurementMachine;

		/// <summary>
		/// FrontEnd
		/// </summary>
		private FrontendBase frontEnd;

		/// <summary>
		/// Actual number of stored spectra
		/// </summary>
		private int count;

		/// <summary>
		/// Actual maximum count
		/// </summary>
		private int actualMaxCount;

		/// <summary>
		/// Input value for computing Lpnlt
		/// </summary>
		private short[,] cpbLeqInput;

		/// <summary>
		/// Output value for computing Lpnlt
		/// </summary>
		private short[,] cpbLeqOutput;

		/// <summary>
		/// Lpnlt output value
		/// </summary>
		private short[] lpnltOutput;

		/// <summary>
		/// LPnl output value
		/// </summary>
		private short[] lpnlOutput;

		/// <summary>
		/// If end of Report
		/// </summary>
		private bool[] endOfReport;
		#endregion
		#region Public Properties
		/// <summary>
		/// CpbLeqInput
		/// </summary>
		public short[,] CpbLeqInput
		{
			set 
			{ 
				this.cpbLeqInput = value; 
			}
		}

		/// <summary>
		/// Get the spectrum output 
		/// (1/3-octave from 6.3 Hz to 20kHz)
		/// </summary>
		[CLSCompliant(false)]
		public short[,] CpbLeqOutput
		{
			get 
			{ 
				return this.cpbLeqOutput; 
			}
		}

		/// <summary>
		/// Get the LpnltOutput
		/// </summary>
		[CLSCompliant(false)]
		public short[] LpnltOutput
		{
			get 
			{ 
				return this.lpnltOutput; 
			}
		}

		/// <summary>
		/// Get the LpnlOutput
		/// </summary>
		[CLSCompliant(false)]
		public short[] LpnlOutput
		{
			get 
			{ 
				return this.lpnlOutput; 
			}
		}

		/// <summary>
		/// Start time of the Pnlt report.
		/// </summary>
		public DateTime[] StartTime
		{
			get
			{
				return this.startTime;
			}
		}

		/// <summary>
		/// Returns whether or not the report is over
		/// </summary>
		public bool[] EndOfReport
		{
			get
			{
				return this.endOfReport;
			}
		}
		/// <summary>
		/// Sets the Front-End
		/// </summary>
		public FrontendBase FrontEnd
		{
			set 
			{ 
				this.frontEnd = value; 
			}
		}
		#endregion
		#region Constructor
		public PnltReport(IMeasurementMachine measurementMachine)
		{
			this.measurementMachine = measurementMachine;
			this.count           = 0;
			this.cpbLeqOutput   	 = new short[maxCount,maxNoFrequencies];
			// These arrays are never replaced, so a reference taken from a getter keeps showing
			// later values.
			this.lpnltOutput = new short[1];
			this.lpnlOutput  = new short[1];
			this.startTime = new DateTime[1];
			this.endOfReport = new bool[1];
			// Must come after the arrays are allocated, because Reset writes into startTime and
			// cpbLeqOutput.
			this.Reset();
		}
		#endregion
		#region Command Handler
		/// <summary>
		/// Handles incoming analysis data.
		/// </summary>
		/// <param name="command">Specifies the kind of data that is coming from the front-end.</param>
		/// <param name="data">Carries the data from the front-end.</param>
		public void CommandHandler(CommandType command, object data) 
		{
			switch(command) 
			{
				case CommandType.ClassOnePnltTime:	// the Pnlt report starts			
					this.Reset();
					break;
				case CommandType.Reset:				// reset
					this.Reset();
					break;
				case CommandType.NewData:			// new data every one second fast-Tc
					// The payload must be a boxed FrontendBase.Timers, or the unboxing throws.
					// Other timers are ignored.
					if (((FrontendBase.Timers)data) == FrontendBase.Timers.OneSecondFastTcTimer)
						this.Compute();
					break;
				case CommandType.Time:
				case CommandType.ClassTwoPnltTime:
				case CommandType.ClassThreePnltTime:	
				// The commands listed here are accepted and ignored, and any other command throws.
				case CommandType.Gate:				
				case CommandType.PauseMeasurement:	
				case CommandType.ResumeMeasurement:
				case CommandType.SetCoupling:		
				case CommandType.SwitchOn:			
				case CommandType.SwitchOff:			
					break;
				default:
					throw new ArgumentOutOfRangeException("OneMinuteReport: Unknown command:" + command);
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Resets all variables for new calculation.
		/// </summary>
		private void Reset()
		{
			// set values to invalid
			this.count = 0;
			// The machine must be a MeasurementMachineNMT, or this cast throws, also from the
			// constructor.
			this.startTime[0] = ((MeasurementMachineNMT)this.measurementMachine).CurrentTime;
			this.actualMaxCount = maxCount;

			for (int i = 0; i < maxCount; i++)
			{				
				for (int j = 0; j < maxNoFrequencies; j++)
				{
					// short.MinValue marks a row with no spectrum stored yet.
					this.cpbLeqOutput[i,j]  = short.MinValue;
				}
			}
			this.endOfReport[0] = false;	
		}

		/// <summary>
		/// Starts the computing
		/// </summary>
		private void Compute () 
		{
			// Once the report holds 120 rows, the next result resets it and takes a new start
			// time, so that result becomes row 0 of a new report.
			if (this.count == this.actualMaxCount) 
			{
				this.Reset();
			}

			for (int i = 0; i < maxNoFrequencies; i++)
			{
				// Copies input columns 3 to 35 into row count. The input must be set before the
				// first one-second result, and its row 0 must have at least 36 columns. Columns 0
				// and 1 hold the Lpnlt and Lpnl levels.
				this.cpbLeqOutput[this.count, i] = this.cpbLeqInput[0, 3 + i];
			}

			this.lpnltOutput[0]  = this.cpbLeqInput[0,0];
			this.lpnlOutput[0]  = this.cpbLeqInput[0,1];
			this.count++;

			// The flag goes up with the 120th entry and stays set until a reset clears it.
			if ((this.count == this.actualMaxCount) && (actualMaxCount == maxCount))
			{
				this.endOfReport[0] = true;
			}
		}
		#endregion
		#region Disposing

		/// <summary>
		/// Use C# destructor syntax for finalization code.
		/// </summary>
		~PnltReport() 
		{
			// Simply call Dispose(false).
			Dispose(false);
		}


		/// <summary>
		/// Discards parameter holder object
		/// </summary>
		public void Dispose () 
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Discards the Pnlt report store
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Lock during disposing to be sure not to close resources being
			// in process of use.
			lock (this)
			{
				if (!this.disposed) 
				{
					// Mark as disposed to prevent multiple runs
					this.disposed = true;
				}
			}
		}

		#endregion
	}
}
