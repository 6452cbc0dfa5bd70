using System;
using PRIROLOR.BasicEnv.Application;       // Modes
using PRIROLOR.BasicEnv.Hardware;  
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Calibration class
	/// </summary>
	public class Calibration : IDisposable
	{
		// Must be the same as BasicEnvModel\Plugins\Calibration\Calibration.cs
		private const int NoOfOutputs = 1;

		bool calibrationActive;
		double cicGeneratorAdjust;
		bool useLowerLevelForTest;
		bool internalCalibrationInProgress;
		bool automaticCalibration;
		FreqWeight frequencyWeight = FreqWeight.Z;
		bool running;
		bool cICCalibrationActive;
		int index1KHz;
		/// <summary>
		/// Everything below is thrown away on Dispose(true), so every method here must be called
		/// before disposal; Compute and CommandHandler do not check the disposed flag.
		/// </summary>
		private FrontendBase frontend;
		bool resetRMS;

		// Cpb_Inst[w, t] (w=leq/fast/slow/impulse, t=snapshot time) is assumed to always be the 1 kHz center frequency
		bool[] autoCICCheckRunning;
		/// <summary>
		/// Every output array holds NoOfOutputs entries, but only index 0 is ever written.
		/// </summary>
		short[] backgroundLevelBeforeOutput;
		short[] backgroundLevelAfterOutput;
		short[] cICMeasLevelOutput;
		short[] cICGeneratorLevelOutput;
		bool[] syncInfoInput;
		/// <summary>
		/// The first index is the weighting and the second is the band; the CIC steps read only
		/// weighting 0 at index1KHz.
		/// </summary>
		short[,] leqCpbInput;				// [w, KHz]
		/// <summary>
		/// Flattened as [sample * 4 + weighting], so it must hold at least noOfInputSamplesPerSec *
		/// 4 entries.
		/// </summary>
		short[] leq100msInput;              // [w]
		short[] currentCalibStateOutput;

		short Leq;
		int noOfInputSamplesPerSec;
		int count;
		int timingFactor;
		CICStates cICState;
		double leqSum;
		double leqAverage;
		double squaredSum;
		double stdDeviation;
		double calibratorLevel;
		double currentSensitivity;
		double calculatedSensitivity;
		/// <summary>
		/// While this is true, the CIC state machine does not advance; each Compute call only polls
		/// syncInfoInput[0] until it reports true.
		/// </summary>
		bool waitSyncInfo;				// True means the we should be awaiting that the syncronization to take effect

		CalibrationState calibrationState;
		FamilyEnum transducerFamily;
		protected ITemplateModelSupport model;  // used in Calibration to know what the state is for a DeleteCalibrationRequestEVent
		bool calibrationSuccess;

		// Important dispose member
		protected bool disposed = false;

		public bool[] SyncInfoInput { set { syncInfoInput = value; } }
		public short[,] LeqCpbInput { set { leqCpbInput = value;  } }
		public short[] Leq100msInput { set { leq100msInput = value; } }
		public short[] CurrentCalibStateOutput { get { return currentCalibStateOutput; } }

		/// <summary>
		/// Is automatic CIC check running?
		/// </summary>
		public bool[] AutomaticCICRunning { get { lock (this) { return autoCICCheckRunning; } } set { lock (this) { autoCICCheckRunning = value; } } }

		/// <summary>
		/// The parameter specified if the RMS buffer should be cleared or not when CIC has been completed.
		/// </summary>
		public bool ResetRMS { get { lock (this) { return resetRMS; } } set { lock (this) { resetRMS = value; } } }

		/// <summary>
		/// CIC generator adjust
		/// </summary>
		public double CICGeneratorAdjust { set { lock (this) { cicGeneratorAdjust = value; } } }

		/// <summary>
		/// Background level measured before output
		/// </summary>
		public short[] BackgroundLevelBeforeOutput { get { return backgroundLevelBeforeOutput; } }

		/// <summary>
		/// Background level measured after output
		/// </summary>
		public short[] BackgroundLevelAfterOutput { get { return backgroundLevelAfterOutput; } }

		/// <summary>
		/// CIC microphone level 
		/// </summary>
		public short[] CICMeasLevelOutput { get { return cICMeasLevelOutput; } }

		/// <summary>
		/// CIC generator level (generator level minus reference microphone level)
		/// </summary>
		public short[] CICGeneratorLevelOutput { get { return cICGeneratorLevelOutput; } }

		/// <summary>
		/// Number of input samples per second
		/// </summary>
		public int NoOfInputSamplesPerSec { set { noOfInputSamplesPerSec = value; } }

		/// <summary>
		/// Is CIC calibration active
		/// </summary>
		public bool CICCalibrationActive
		{
			get
			{
				lock (this)
					return cICCalibrationActive;
			}
			set
			{
				lock (this)
				{
					cICCalibrationActive = value;
					if (value)
					{
						// Starting CIC always restarts the sequence at the background measurement,
						// whatever step was running before.
						calibrationState = CalibrationState.CICMeasuringBackground;
						cICState = CICStates.BackgroundBefore;
					}
					if (value)
					{
						// Must take place in a syncronized context
						frontend.Settings.SyncInfo = true;
						waitSyncInfo = true;
					}
					else
					{
						frontend.Settings.SyncInfo = false;
						waitSyncInfo = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Timing Factor
		/// </summary>
		public int TimingFactor { set { timingFactor = value; } }

		/// <summary>
		/// Until the input arrays are set through their properties, Compute throws if it reaches
		/// the branch that reads them.
		/// </summary>
		public Calibration(FrontendBase frontend)
		{
			this.frontend = frontend;
			cICCalibrationActive = false;
			calibrationActive = false;
			running = false;
			useLowerLevelForTest = true;
			automaticCalibration = true;
			calibrationSuccess = false;
			noOfInputSamplesPerSec = 10;
			timingFactor = 1;
			index1KHz = 1;

			currentCalibStateOutput = new short[NoOfOutputs];           
			backgroundLevelBeforeOutput = new short[NoOfOutputs];
			backgroundLevelAfterOutput = new short[NoOfOutputs];
			cICMeasLevelOutput = new short[NoOfOutputs];
			cICGeneratorLevelOutput = new short[NoOfOutputs];

			autoCICCheckRunning = new bool[NoOfOutputs];
			autoCICCheckRunning[0] = false;

			cICState = CICStates.Done;
			waitSyncInfo = false;
		}

		/// <summary>
		/// Command handler
		/// </summary>
		/// <param name="command"></param>
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.AxisDescriptor:
					AxisDescriptor axisDesc = (AxisDescriptor)data;
					// Locates the 1 kHz band in the band axis from the first band number. For
					// example, with Delta 1 and FirstValue 3, index1KHz is 7.
					if (axisDesc.Delta == 1)
						index1KHz = 10 - axisDesc.FirstValue;
					else
						index1KHz = 30 - axisDesc.FirstValue;
					break;
				case CommandType.Start:
					running = true;
					break;
				case CommandType.Continue:
					running = true;
					break;
				case CommandType.Stop:
					running = false;
					break;
				case CommandType.Reset:					
						running = false;
					break;
				case CommandType.Compute:
					
						// Only the CICTimer tick drives calibration; every other timer is ignored
						// here.
						FrontendBase.Timers _timer = (FrontendBase.Timers)data;
						switch (_timer)
						{
							case FrontendBase.Timers.Timer3:
								Compute();
								break;
							default:
								// Ignore others
								break;
						}
					break;
				case CommandType.BackErase:
				case CommandType.BufferOverrun:
				case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod:
				case CommandType.None:
					break;
				default:
					// An unlisted command throws instead of being ignored, so every new
					// CommandType must be added to a case.
					throw new ArgumentOutOfRangeException("Calibration: Unknown command:" + command);
			}
		}

		/// <summary>
		/// Is internal or CIC calibration active?
		/// </summary>
		public bool CalibrationActive
		{
			get
			{
				lock (this)
				{
					// Also true while only the CIC check runs, so callers cannot use this to tell
					// internal calibration and CIC apart.
					return calibrationActive || cICCalibrationActive;
				}
			}
			set
			{
				lock (this)
				{
					calibrationActive = value;
				}
			}
		}
		/// <summary>
		/// Internal calibration automatic?
		/// </summary>
		public bool AutomaticCalibration
		{
			get
			{
				lock (this)
				{
					return automaticCalibration;
				}
			}
			set
			{
				lock (this)
				{
					automaticCalibration = value;
				}
			}
		}

		/// <summary>
		/// Current sensitivity
		/// </summary>
		public double CurrentSensitivity
		{
			get
			{
				lock (this)
				{
					return currentSensitivity;
				}
			}
			set
			{
				lock (this)
				{
					currentSensitivity = value;
				}
			}
		}

		/// <summary>
		/// Current calibrator level
		/// </summary>
		public double CalibratorLevel
		{
			get
			{
				lock (this)
				{
					return calibratorLevel;
				}
			}
			set
			{
				lock (this)
				{
					calibratorLevel = value;
				}
			}
		}

		/// <summary>
		/// Calculated sensitivity
		/// </summary>
		public double CalculatedSensitivity
		{
			get
			{
				lock (this)
				{
					return calculatedSensitivity;
				}
			}
			set
			{
				lock (this)
				{
					calculatedSensitivity = value;
				}
			}
		}

		/// <summary>
		/// Current calibration state
		/// </summary>
		public CalibrationState CurrentCalibrationState
		{
			get
			{
				lock (this)
				{
					return calibrationState;
				}
			}
			set
			{
				lock (this)
				{
					calibrationState = value;
				}
			}
		}

		/// <summary>
		/// Internal calibration in progress
		/// </summary>
		public bool InternalCalibrationInProgress
		{
			get
			{
				lock (this)
				{
					return internalCalibrationInProgress;
				}
			}
			set
			{
				lock (this)
				{
					internalCalibrationInProgress = value;
					if (internalCalibrationInProgress)
					{
						calibrationState = CalibrationState.InternalCalibration;
					}
					else
					{
						// Setting this to false always moves to the end state, even if no
						// measurement ran and CalibrationSuccess is still false.
						calibrationState = CalibrationState.MeasurementDone;
					}
				}
			}
		}

		/// <summary>
		/// Calibration success
		/// </summary>
		public bool CalibrationSuccess
		{
			get
			{
				lock (this)
				{
					return calibrationSuccess;
				}
			}
			set
			{
				lock (this)
				{
					calibrationSuccess = value;
				}
			}
		}

		/// <summary>
		/// Transducer family
		/// </summary>
		public FamilyEnum TransducerFamily
		{
			get
			{
				lock (this)
				{
					return transducerFamily;
				}
			}
			set
			{
				lock (this)
				{
					transducerFamily = value;
				}
			}
		}

		/// <summary>
		/// Frequency weighting
		/// </summary>
		public FreqWeight FrequencyWeight
		{
			get
			{
				lock (this)
				{
					return frequencyWeight;
				}
			}
			set
			{
				lock (this)
				{
					frequencyWeight = value;
				}
			}
		}

		/// <summary>
		/// Reset calibration counters
		/// </summary>
		private void ResetCalibrationCountersAndSums()
		{
			count = 0;
			leqSum = 0;
			leqAverage = 0;
			squaredSum = 0;
			stdDeviation = 0;
			// Any earlier success is cleared here, so a result is valid only until the next
			// restart.
			calibrationSuccess = false;
		}

		/// <summary>
		/// Compute outputs
		/// </summary>
		private void Compute()
		{
			double tmpLeq;
			lock (this)
			{
				// Internal calibration takes priority: while calibrationActive is true the CIC
				// branch never runs.
				if (calibrationActive && running)
				{
					if (calibrationState == CalibrationState.LevelStable ||
						calibrationState == CalibrationState.InternalCalibration)
					{
						// Check input levels
						tmpLeq = 0;

						// On average 10 input samples
						for (int i = 0; i < noOfInputSamplesPerSec; i++)
						{
							// Values are in hundredths of a dB. For example, 9400 becomes 94.00.
							Leq = leq100msInput[i * 4 + (int)FrequencyWeight];
							tmpLeq += (double)Leq / 100; // Scale to dB
						}
						// Throws nothing for zero samples, but the result is NaN, which fails both
						// level windows.
						tmpLeq = tmpLeq / noOfInputSamplesPerSec;
						
						if (automaticCalibration)
						{
							// Check if levels are appropiate
							if (tmpLeq >= calibratorLevel - 4 && tmpLeq <= calibratorLevel + 4)
							{
								// Lower Level
								if (useLowerLevelForTest)
								{
									// Start calibration levels
									if (calibrationState != CalibrationState.LevelStable)
									{
										calibrationState = CalibrationState.LevelStable;
										ResetCalibrationCountersAndSums();
									}
								}
								else
								{
									useLowerLevelForTest = true;
									// Start calibration levels
									calibrationState = CalibrationState.InternalCalibration;
								}
							}
							else if (tmpLeq >= calibratorLevel + 16 && tmpLeq <= calibratorLevel + 24)
							{
								// Start calibration levels
								if (!useLowerLevelForTest)
								{
									// Start calibration levels
									if (calibrationState != CalibrationState.LevelStable)
									{
										calibrationState = CalibrationState.LevelStable;
										ResetCalibrationCountersAndSums();
									}
								}
								else
								{
									useLowerLevelForTest = false;
									calibrationState = CalibrationState.InternalCalibration;
								}
							}
							else
							{
								// Outside both windows no averaging result is accepted; the state
								// stays active and the sums are reset only when count fills.
								calibrationState = CalibrationState.InternalCalibration;
							}
						}
						else
						{
							if (calibrationState != CalibrationState.LevelStable)
							{
								calibrationState = CalibrationState.LevelStable;
								ResetCalibrationCountersAndSums();
							}
						}
					}

					if (calibrationState == CalibrationState.LevelStable ||
						calibrationState == CalibrationState.InternalCalibration)
					{
						// Check input levels
						// On average 10 input samples
						for (int i = 0; i < noOfInputSamplesPerSec; i++)
						{
							Leq = leq100msInput[i * 4 + (int)FrequencyWeight];
							tmpLeq = (double)Leq / 100; // Scale to dB

							count++;
							leqSum += tmpLeq;
							leqAverage = leqSum / count;
							// This uses the running mean at each step, so it approximates the
							// variance rather than computing it exactly.
							squaredSum += (tmpLeq - leqAverage) * (tmpLeq - leqAverage);
						}
						
						// The window holds 5 * timingFactor updates' worth of samples. For
						// example, 10 samples per update with timingFactor 1 gives 50.
						if (count >= noOfInputSamplesPerSec * 5 * timingFactor)
						{
							// count is at least 50 here in the usual setup, so count - 1 is never
							// zero; noOfInputSamplesPerSec 0 would give 0/-1.
							stdDeviation = Math.Sqrt((double)squaredSum / (count - 1));

							if (stdDeviation < 0.1)
							{
								if (calibrationState == CalibrationState.LevelStable)
								{
									// The new sensitivity shifts the current one by the measured
									// error. For example, 50.0 + (94.0 - 93.6) gives 50.4.
									calculatedSensitivity = currentSensitivity +
										(calibratorLevel - leqAverage);

									if (automaticCalibration && useLowerLevelForTest == false)
									{
										// The higher-level window sits 20 dB above the calibrator,
										// so 20 is added back here.
										calculatedSensitivity += 20;
									}

									calibrationSuccess = true;
									calibrationState = CalibrationState.MeasurementDone;
								}
								else
								{
									if (false) // FamilyEnum has no family that calibrates to Success here
									{
										calibrationState = CalibrationState.Success;
									}
									else
									{
										calibrationState = CalibrationState.InternalCalibration;
									}
								}
							}
							else
							{
								// Always start over if the standard deviation is too big
								calibrationState = CalibrationState.InternalCalibration;
							}

							// Counters are reset after every full window, whatever the outcome, so
							// each decision uses a fresh window.
							ResetCalibrationCountersAndSums();
						}
					}
				}
				else if (cICCalibrationActive && running)
				{
					if (waitSyncInfo)
					{
						// Assume that it is false by default
						bool syncInfo = syncInfoInput[0];

						if (syncInfo)
						{
							// Syncronization took place
							waitSyncInfo = false;
							frontend.Settings.SyncInfo = false;
						}
					}
					else
					{
						switch (cICState)
						{
							case CICStates.Done:
								break;
							case CICStates.RMSReset:
								cICState = CICStates.Done;
								calibrationState = CalibrationState.CICDone;
								break;
							case CICStates.BackgroundAfter:
								{
									// Spectrum obtained
									backgroundLevelAfterOutput[0] = leqCpbInput[0, index1KHz];
									if (resetRMS)
									{
										cICState = CICStates.RMSReset;
										// The Done state and its success report are only reached
										// one sync cycle after the reset.
										frontend.RMSReset();
									}
									else
									{
										cICState = CICStates.Done;
										calibrationState = CalibrationState.CICDone;
									}

									frontend.Settings.SyncInfo = true;
									waitSyncInfo = true;
								}
								break;
							case CICStates.BackgroundBefore:
								{
									// Spectrum obtained
									backgroundLevelBeforeOutput[0] = leqCpbInput[0, index1KHz];
									calibrationState = CalibrationState.CICMeasuringCIC;
									cICState = CICStates.CIC;
									frontend.Settings.CIC = true;
									frontend.Settings.SyncInfo = true;
									waitSyncInfo = true;
								}
								break;
							case CICStates.CIC:
								{
									// Spectrum obtained
									cICMeasLevelOutput[0] = leqCpbInput[0, index1KHz];
									// First setup CIC generator state
									calibrationState = CalibrationState.CICMeasuringCIC;

									cICState = CICStates.CICGenerator;
									frontend.Settings.CIC = false;
									frontend.Settings.CICGenerator(true,cicGeneratorAdjust);
									frontend.Settings.SyncInfo = true;
									waitSyncInfo = true;
								}
								break;
							case CICStates.CICGenerator:
								// Spectrum obtained
								cICGeneratorLevelOutput[0] = (short)(leqCpbInput[0, index1KHz] - (short)cicGeneratorAdjust);
								// Disable CIC Generator
								cICState = CICStates.BackgroundAfter;
								calibrationState = CalibrationState.CICMeasuringBackground;
								frontend.Settings.CICGenerator(false,0);
								frontend.Settings.SyncInfo = true;
								waitSyncInfo = true;
								break;
							default:
								break;

						}
					}
				}
				// Published on every tick, even when neither calibration is running.
				currentCalibStateOutput[0] = (short) calibrationState;
			}
		}

		private enum CICStates
		{
			Done,               // Averaging not running, nothing to do
			BackgroundBefore,   // Background level before
			BackgroundAfter,    // Background level after
			CIC,                // Averaging CIC snapshot
			CICGenerator,       // Averaging CIC generator snapshot
			RMSReset            // Resetting RMS
		}

		/// <summary>
		/// Optional destructor including a call to Dispose(false) that is itself calling the specialized
		/// termination code of derived classes through the overloaded Dispose(bool) method. For details see:
		/// http://msdn2.microsoft.com/en-US/library/s2ts2fb8.aspx
		/// </summary>
		~Calibration()
		{
			Dispose(false);
		}

		/// <summary>
		/// Optional overloading of Dispose() that is itself calling the overloaded Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			// Take call for other GC-Dispose-methods off the queue
			GC.SuppressFinalize(this);

			// Now call actual termination code itself
			Dispose(true);
		}

		/// <summary>
		/// Overridden dispose method that will be called from the regular Dispose() and the finalizer. For
		/// details see: http://msdn2.microsoft.com/de-de/library/b1yfkh5e.aspx 
		/// </summary>
		/// <param name="disposing">
		/// Pass true if Dispose-method from IDispose interface was called, pass false if this method is
		/// called from inside the finalizer (other references might not exist any more due rule of thumb 1)  
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						// Get rid of managed resources, call Dispose on member variables...
						frontend = null;
						autoCICCheckRunning = null;
						syncInfoInput = null;
						leqCpbInput = null;
						leq100msInput = null;
					}
					// Get rid of unmanaged resources...

					// Note disposing has been done
					disposed = true;
				}
			}
		}
	}
}
