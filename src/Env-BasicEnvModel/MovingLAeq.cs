using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Implements the AveragerAxMin algorithm from standard IEC 61672-1, Appendix D.2.
	/// </summary>
	public class MovingLAeq : IDisposable {

		private const short MaxNoOfInputs = 2;
		private bool[] autoCicRunning;
		private short[] movinglAeqOutput;
		private short[] maxMovinglAeqOutput;
		private short[] leqInput;
		private double[] doseLeq;
		private short maxValue;
		private short countDose;
		private double sumDose;
		private bool running;
		private short period;		// The number of seconds
		private short currentIndex;
		private TimeSpan periodTimeSpan;
		private bool ignoreBackErase;

		const int backEraseLength = 5;
		const int backEraseCountEmpty = -1;
		private int backEraseCount;

		// Information needed to support back erase.
		struct BackEraseInformation {
			public double value1;
			public double value2;
			public BackEraseCommand command1;
			public BackEraseCommand command2;
			public short maxValue;
		}
		
		private enum BackEraseCommand {Nothing=0, Remove=1, Add=2, Sub=3 }
		private BackEraseInformation[] backEraseBuffer;

		protected bool disposed = false;
		/// <summary>
		/// This marks a missing value in inputs and outputs.
		/// </summary>
		const short NaN = short.MinValue;
		public bool[] AutomaticCicRunning {
			set { autoCicRunning = value; }
		}
		public short[] LeqInput {
			set { leqInput = value; }
		}
		public short[] LAeqOutput {
			get { return movinglAeqOutput; }
		}
		public short[] MaxLAeqOutput {
			get { return maxMovinglAeqOutput; }
		}
		public MovingLAeq()
		{
			running = false;
			period = 60*60; 
			doseLeq = new double[period];
			periodTimeSpan = new TimeSpan(1,0,0);
			ResetLeqAverager();
			movinglAeqOutput = new short[1];
			maxMovinglAeqOutput = new short[1];
			currentIndex = -1;
			sumDose = 0;
			maxValue = short.MinValue;
			InitBackErase();
		} //ctor

		void InitBackErase() {
			backEraseCount = backEraseCountEmpty;
			backEraseBuffer = new BackEraseInformation[backEraseLength];
		}

		public TimeSpan Period {
			get { return periodTimeSpan; }
			set { 
				periodTimeSpan = value;
				// TotalSeconds is truncated and cast to short, so the period must be between 1 and
				// 32767 seconds. A zero period gives an empty buffer and a modulo by zero in
				// InsertValue. Changing the period discards all readings.
				period = (short)(periodTimeSpan.TotalSeconds);
				doseLeq = new double[period];
				ResetLeqAverager();
				backEraseCount = backEraseCountEmpty;
				movinglAeqOutput[0] = NaN;
				maxMovinglAeqOutput[0] = maxValue;
			}
		}

		/// <summary>
		/// To be called before doing anything that can be erased.
		/// </summary>
		/// <param name="value1">The first value</param>
		/// <param name="command1">The command corresponding to the first value</param>
		/// <param name="value2">The second value</param>
		/// <param name="command2">the command corresponding to the second value</param>
		/// <param name="maxValue">The value of maxValue</param>
		void SaveBackErase(double value1, BackEraseCommand command1, double value2,
			BackEraseCommand command2, short maxValue) {
			if (ignoreBackErase) return;
			backEraseCount += 1;

			// Ensure that the array is not overflown
			if (backEraseCount >= backEraseLength) {
				for (int i=0; i<backEraseLength-1; i+=1) {
					backEraseBuffer[i] = backEraseBuffer[i+1];
				}
				backEraseCount -= 1;
			}
			// Save the information needed to revert the changes
			backEraseBuffer[backEraseCount].command1 = command1;
			backEraseBuffer[backEraseCount].command2 = command2;
			backEraseBuffer[backEraseCount].value1 = value1;
			backEraseBuffer[backEraseCount].value2 = value2;
			backEraseBuffer[backEraseCount].maxValue = maxValue;
		}

		/// <summary>
		/// Will make the back erase of all commands.
		/// </summary>
		void RecallBackErase()
		{
			if (ignoreBackErase) return;
			// Only do it if the array is not empty
			if (backEraseCount != backEraseCountEmpty) {
				// Steps are undone from newest to oldest, each one moving the index back one slot.
				// The index wraps to the end of the buffer only while readings remain.
				short currIndex = currentIndex;
				
				// For all elements in the buffer, revert the performed operations
				for (int i=backEraseCount; i != backEraseCountEmpty; i--) {
					maxValue = backEraseBuffer[i].maxValue;

					// Revert the first command
					switch (backEraseBuffer[i].command1) {
						case BackEraseCommand.Add:
							sumDose += backEraseBuffer[i].value1;
							doseLeq[currIndex] = backEraseBuffer[i].value1;
							break;
						case BackEraseCommand.Remove:
							sumDose -= backEraseBuffer[i].value1;
							countDose--;
							break;
						case BackEraseCommand.Sub:
							sumDose -= backEraseBuffer[i].value1;
							break;
					}  // switch

					// Revert the second command
					switch (backEraseBuffer[i].command2) {
						case BackEraseCommand.Add:
							sumDose += backEraseBuffer[i].value2;
							doseLeq[currIndex] = backEraseBuffer[i].value2;
							break;
						case BackEraseCommand.Remove :
							sumDose -= backEraseBuffer[i].value2;
							countDose--;
							break;
						case BackEraseCommand.Sub :
							sumDose -= backEraseBuffer[i].value2;
							break;
					} // switch

					// Update the index pointers
					currIndex--;
					if (currIndex < 0 && countDose > 0) {
						// Wrap around at the edge of the buffer.
						currIndex = (short) (period-1);
					}
				}

				// Update the index pointer
				currentIndex = currIndex;
			}

			// Clear the buffer
			ResetBackErase();
		}

		void ResetBackErase() {
			if (ignoreBackErase) return;
			backEraseCount = backEraseCountEmpty;
		}

		#region ICommandHandler Members

		public void CommandHandler(CommandType command, object data) {
			switch (command) {
				case CommandType.BackErase:
					if (backEraseCount != backEraseCountEmpty) {
						RecallBackErase();
						// Update output
						movinglAeqOutput[0] = LastValue();
						maxMovinglAeqOutput[0] = maxValue;
					}
					break;
				// Start clears the window, while Continue keeps the readings gathered before
				// the pause.
				case CommandType.Start:
					ResetLeqAverager();
					running = true;
					ResetBackErase();
					break;
				case CommandType.Continue:
					running = true;
					ResetBackErase();
					break;
				case CommandType.Stop :
					running = false;
					break;
				case CommandType.Reset:
					ResetLeqAverager();
					running = false;
					ResetBackErase();
					movinglAeqOutput[0] = NaN;
					maxMovinglAeqOutput[0] = maxValue;
					break;

				// Each Timer3 tick processes one reading, which is one second of input.
				case CommandType.Compute:
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3){
						Compute();
					}
					break;
				// Commands not listed here throw an exception, so any new CommandType must be
				// added to the ignored group.
				default : 
					throw new System.ArgumentOutOfRangeException("LeqAveragerXMin: Unknown command:" + command);
				case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
				case CommandType.None :
				case CommandType.BufferOverrun:
				case CommandType.AxisDescriptor:
					break;
			}
		}
		#endregion

		public bool IgnoreBackErase {
			set { ignoreBackErase = value; } 
		}

		private void ResetLeqAverager() {
			countDose = 0;
			currentIndex = -1;
			sumDose = 0;
			maxValue = short.MinValue;
		}

		private void Compute() {
			// A reading is inserted only while running, when autoCicRunning is null or its first
			// element is false, and when the input is not NaN. The outputs are refreshed on every
			// call.
			bool isAutoCicRunning = (autoCicRunning == null || !autoCicRunning[0]);
			if (running) {
				// Performed klockedrift and automatisk CIC functionality.
				if (isAutoCicRunning && leqInput[0] != NaN ) InsertValue(leqInput[0]);
			}
			movinglAeqOutput[0] = LastValue();
			maxMovinglAeqOutput[0] = maxValue;
		}

		private short LastValue() {
			if (countDose > 0 && currentIndex != -1) {
				// The mean is taken over linear values and then converted back with DB100.
				return DB100.TodB100(sumDose/countDose);
			}
			return NaN;
		}

		private short MaxValue() {
			if (countDose > 0 && currentIndex != -1) {
				return DB100.TodB100(sumDose/countDose);
			}
			return NaN;
		}

		/// <summary>
		/// Adds one reading to a ring buffer of period slots while keeping sumDose equal to the sum
		/// of the stored linear values. For example, with period 3600 and currentIndex 3599, the
		/// next index is 0, which overwrites the oldest second.
		/// </summary>
		private void InsertValue(short value) {
			double newValue = DB100.FromdB100(value);
			if (currentIndex != -1) {
				sumDose += newValue;
				currentIndex++;
				currentIndex %=period;
				// The buffer is full, so the slot about to be overwritten is the oldest reading.
				// Its value is saved so that a back erase can put it back and remove the new one.
				if (countDose == period) {
					// Subtract old value;
					SaveBackErase(doseLeq[currentIndex], BackEraseCommand.Add,
						newValue, BackEraseCommand.Sub, maxValue);

					sumDose -= doseLeq[currentIndex];
					doseLeq[currentIndex] = newValue;
				} else {
					// The buffer is not yet full, so undoing this step only removes the new value
					// and decrements countDose.
					SaveBackErase(newValue, BackEraseCommand.Remove,
						newValue, BackEraseCommand.Nothing, maxValue);
					doseLeq[currentIndex] = newValue;
				}
			} else {	// First value
				// Old first value not in array. 
				SaveBackErase(newValue, BackEraseCommand.Remove,
					newValue, BackEraseCommand.Nothing, maxValue);

				sumDose = newValue;
				currentIndex++;
				doseLeq[currentIndex] = newValue;
			}

			if (countDose < period) {
				countDose++;
			}
	
			// The maximum only tracks averages over a complete period, so it stays short.MinValue,
			// which is also NaN, until period readings have arrived.
			if (countDose == period) {
				short temp = DB100.TodB100(sumDose/countDose);
				if (temp >= maxValue) {
					maxValue = temp;
				}
			}
		} // InsertValues

		~MovingLAeq() {
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		public void Dispose() {	
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
			lock (this) {
				// Check to see if Dispose has already been called.
				if(!this.disposed) {
					// If disposing equals true, dispose all managed
					// and unmanaged resources.
					if(disposing) {
						// Dispose managed resources.
						autoCicRunning = null;
						leqInput = null;
						doseLeq = null;
						countDose = 0;
						backEraseBuffer = null;
					}
				}
				disposed = true;
			}
		}
	}
}
