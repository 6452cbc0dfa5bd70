/*
 * Captures reverberation decays per frequency band from spectrum level input and evaluates T20,
 * T30 and EDT from them. CommandHandler drives the capture: Start allocates and clears the
 * buffers. Each Compute tick on Timer1 then either fills a pre-trigger ring or appends a sample
 * after the trigger. When the decay length is reached it finishes the measurement. For impulsive
 * excitation it rotates the ring into time order, backward-integrates, compacts the buffer and
 * runs the Reverberation calculations. For other excitations it can first average several decays.
 * Results and single-element flag arrays are exposed through getters that return the live arrays.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using System;
	using PRIROLOR.BasicEnv.Calculations;
	using PRIROLOR.Platform.Data;
	using CommandType = PRIROLOR.BasicEnv.Application.CommandType;

	public class ReverberationDecay : IDisposable
	{
		/// <summary>
		/// Values passed to StateChange: Started when a capture is armed, Activated when the
		/// trigger fires, NextEnsemble when a further averaged decay is awaited, and Stopped when
		/// results are ready.
		/// </summary>
		public enum ReverberationDecayState
		{
			Started = 0,
			Activated = 1,
			Stopped = 2,
			NextEnsemble = 4,
		} ;
		public delegate void StateChangeEventHandler(ReverberationDecayState stateChange, object data);
		private StateChangeEventHandler stateChangeHandler = null;

		public string decayName = "single";
		private short noSpectralLines = 22;
		private short firstFrequencyIndex = 17;
		private const short version = 0;
		/// <summary>
		/// Every decay buffer starts with this many header shorts. ResetDecay fills slots 0–4 and
		/// 6–9 with version, header length, average count, sampling interval, band count, decay
		/// length, pre-recorded sample count, bandwidth and first band index.
		/// </summary>
		private const int decayHeaderLength = 15;
		/// <summary>
		/// Dividing a decay time by this gives a sample count per band, e.g. the default 20000 / 5
		/// = 4000 samples.
		/// </summary>
		private const int samplingInterval = 5;
		/// <summary>
		/// Scales the MaxDecayTime setting and rounds ElapsedTimeOutput down to whole multiples of
		/// itself.
		/// </summary>
		private const int preRecordingTime = 1000;
		/// <summary>
		/// Serves both as the size of the pre-trigger ring and as the window length of
		/// FindAutoDecayLength.
		/// </summary>
		private const int noAutoDetectSamples = 200;
		private const int maxDectctableReverberationTime = 20000;

		/// <summary>
		/// Running least-squares sums for one band over the current auto-detect window, where x is
		/// the sample index and y the stored level.
		/// </summary>
		private struct RTSums
		{
			public long sumX;
			public long sumY;
			public long sumX2;
			public long sumY2;
			public long sumXY;
		}
		protected bool disposed = false;
		private Reverberation reverberation = new Reverberation();
		private bool[] overloadInput;
		private bool[] generatorOnInput;

		private short[,] cpbInput;							// Increases sequentially for each frequency band
		private short[,] cpbInstInput;						// Increases sequentially for each frequency band

		/// <summary>
		/// These single-element arrays are replaced only in the constructor, so a consumer holding
		/// the reference sees every later update.
		/// </summary>
		private bool[] dataAvailable = new bool[1];
		private long[] elapsedTime = new long[1];
		private short[,] cpbInstOutput;

		private short[] decayOutput;						// The final result (8 byte values)
		private short[] decayOutputTemp;					// The "temp" result, uncompressed (8 byte values)
		/// <summary>
		/// After the first averaged decay, each further noise decay is captured here and then
		/// folded into decayOutputTemp by Reverberation.EnsammbleAveraging.
		/// </summary>
		private short[] ensembleAveragingInputBuffer;
		/// <summary>
		/// Points at the buffer currently being filled. Layout: the header, then one slot of
		/// maxDecayLength samples per band, where the first noPreRecordings samples of each slot
		/// form the pre-trigger ring.
		/// </summary>
		private short[] multibuffer;

		private short[] t20;
		private short[] t30;
		private short[] edt;
		private int[] t20Status;
		private int[] t30Status;
		private int[] edtStatus;
		private short[] t20Regression;
		private short[] t30Regression;
		private short[] edtRegression;

		private BandwidthCpb bandwidth;
		private short axisDescriptorFirstValue;
		private short axisDescriptorCount;

		private bool started = false;
		private bool automatic = true;
		private bool latchedOverload = false;
		private bool[] overloadBuffer;
		private Excitation reverberationMethod = Excitation.Impulsive;
		/// <summary>
		/// Set through MaxDecayTime; e.g. a setting of 5 gives 6000, which is 1200 samples.
		/// </summary>
		private int maxDecayTime = maxDectctableReverberationTime;
		private short triggerLevel = 8000;

		private int maxDecayLength;
		/// <summary>
		/// Samples kept per band. Start resets it to maxDecayLength, and FindAutoDecayLength may
		/// shorten it.
		/// </summary>
		private int decayLength = 0;
		/// <summary>
		/// Zero while waiting for a trigger; after the trigger it is the index within each band
		/// slot where the next sample goes.
		/// </summary>
		private int decayCount = 0;
		private int noEnsembleAverages = 1;
		private int ensembleAveragingCount = 0;
		private int autoDetectCount = 0;
		private int noPreRecordings = noAutoDetectSamples;
		/// <summary>
		/// preRecordingWrite is where the next pre-trigger sample goes. Once the ring has wrapped,
		/// preRecordingRead moves with it and marks the oldest sample.
		/// </summary>
		private int preRecordingRead = 0;
		private int preRecordingWrite = 0;
		private bool preRecordingFull = false;

		private int[] decayStatus;
		private int[] ensembleAverageStatus;
		private RTSums[] rtSums;
		private bool[] autoDetectFound;
		private bool decayTimeFound = false;

		private bool calibrationActive = false;
		private bool previousGeneratorOn = false;

		private BACalculation.SuppStd standard = BACalculation.SuppStd.ISO;

		/// <summary>
		/// When true, sampling and evaluation touch only band singleFrequencyBandToCopy.
		/// </summary>
		private bool updateSingleFrequencyBand = false;
		private int singleFrequencyBandToCopy = 0;

		public bool[] OverloadInput
		{
			set { overloadInput = value; }
		}

		public bool[] GeneratorOnInput
		{
			set { generatorOnInput = value; }
		}

		public short[,] CpbInput
		{
			set { cpbInput = value; }
		}

		public short[,] CpbInstInput
		{
			set { cpbInstInput = value; }
		}

		/// <summary>
		/// Each read replaces the field with a new zeroed array of noSpectralLines columns, so
		/// later Timer2 copies land in the array most recently returned.
		/// </summary>
		public short[,] CpbInstOutput
		{
			get {cpbInstOutput = new short[1, (int)noSpectralLines]; return cpbInstOutput; } 
		}

		public bool[] DataAvailableOutput
		{
			get { return dataAvailable; }
		}

		public long[] ElapsedTimeOutput
		{
			get { return elapsedTime; }
		}
		/// <summary>
		/// Either decayOutputTemp itself or a compacted copy. Its band stride is decayLength, not
		/// maxDecayLength.
		/// </summary>
		public short[] DecayOutput
		{
			get { return decayOutput; }
		}
		
		public short[] T20Output
		{
			get { return t20; }
		}
		
		public short[] T30Output
		{
			get { return t30; }
		}
		
		public short[] EdtOutput
		{
			get { return edt; }
		}

	    [CLSCompliant(false)]
		public int[] T20Status
		{
			get { return t20Status; }
		}

	    [CLSCompliant(false)]
		public int[] T30Status
		{
			get { return t30Status; }
		}
		
	    [CLSCompliant(false)]
		public int[] EdtStatus
		{
			get { return edtStatus; }
		}
		
		public short[] T20Regression
		{
			get { return t20Regression; }
		}
		
		public short[] T30Regression
		{
			get { return t30Regression; }
		}
		
		public short[] EdtRegression
		{
			get { return edtRegression; }
		}


		/// <summary>
		/// MethodImplOptions.Synchronized locks the instance, so subscribing is serialized.
		/// Handlers run synchronously inside CommandHandler, Compute or the
		/// SingleFrequencyBandToCopy setter.
		/// </summary>
		public event StateChangeEventHandler StateChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { stateChangeHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { stateChangeHandler -= value; }
		}

		/// <summary>
		/// Until CpbInstOutput is first read, Timer2 copies go into this 36-column array.
		/// </summary>
		public ReverberationDecay()
		{
			standard = BACalculation.SuppStd.ISO;
			dataAvailable = new bool[1];
			elapsedTime = new long[1];

			automatic = true;
			triggerLevel = 8000;

			reverberationMethod = Excitation.Impulsive;

			noPreRecordings = noAutoDetectSamples;
			maxDecayTime = maxDectctableReverberationTime;

			noEnsembleAverages = 1;

			overloadBuffer = new bool[noPreRecordings];

			cpbInstOutput = new short[1, 36];
		}


		/// <summary>
		/// While calibration is active, every command, including unknown ones, is ignored without
		/// an exception.
		/// </summary>
		public void CommandHandler(CommandType command, object data)
		{
			if (calibrationActive)
				return;

			switch (command)
			{
				case CommandType.Start:
					started = true;
					dataAvailable[0] = false;
					elapsedTime[0] = 0;

					latchedOverload = false;

					preRecordingWrite = 0;
					preRecordingFull = false;
					preRecordingRead = 0;
					autoDetectCount = 0;

					// All per-band arrays are sized from noSpectralLines here, so FrequencyRange
					// must be called before Start for a changed band count to take effect.
					rtSums = new RTSums[noSpectralLines];

					// Extra "safety", since we don't know the number of spectral lines
					maxDecayLength = maxDecayTime / samplingInterval;
					// The full length applies until auto detection shortens it.
					decayLength = maxDecayLength;

					decayOutputTemp = new short[decayHeaderLength + noSpectralLines * maxDecayLength];
					ensembleAveragingInputBuffer = new short[decayHeaderLength + noSpectralLines * maxDecayLength];

					multibuffer = decayOutputTemp;

					t20 = new short[noSpectralLines];
					t30 = new short[noSpectralLines];
					edt = new short[noSpectralLines];

					t20Status = new int[noSpectralLines];
					t30Status = new int[noSpectralLines];
					edtStatus = new int[noSpectralLines];

					t20Regression = new short[noSpectralLines * 6];
					t30Regression = new short[noSpectralLines * 6];
					edtRegression = new short[noSpectralLines * 6];

					autoDetectFound = new bool[noSpectralLines];
					decayTimeFound = false;
					decayCount = 0;
					ensembleAveragingCount = 0;

					decayStatus = new int[noSpectralLines];
					ensembleAverageStatus = new int[noSpectralLines];


					previousGeneratorOn = false;

					// Must come after the allocations above, since it writes the headers into the
					// new buffers and clears decayStatus.
					ResetDecay();
					if (stateChangeHandler != null) stateChangeHandler(ReverberationDecayState.Started, null);
					break;



				case CommandType.AxisDescriptor:
					AxisDescriptor axisDescriptor = (AxisDescriptor)data;
					axisDescriptorFirstValue = (short)axisDescriptor.FirstValue;
					axisDescriptorCount = (short)axisDescriptor.Count;
					break;

				// Stops sampling but keeps the current results.
				case CommandType.Continue:
					started = false;
					break;

				// Besides stopping, marks every result as empty: values become short.MinValue and
				// statuses 0.
				case CommandType.BackErase:
					started = false;
					ResetOutputs();
					break;

				// data must be a FrontendBase.Timers. Timer1 advances the capture by one sample,
				// and Timer2 only refreshes the instantaneous spectrum copy.
				case CommandType.Compute:
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer1)
						Compute();
					else if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
                        CopyToCpbInstOutput();
					break;

				case CommandType.Stop:
				case CommandType.None:
				case CommandType.Reset:
				case CommandType.ResetLogging:
				case CommandType.ResetPeriodReport:
				case CommandType.ResetTotalPeriod:
				case CommandType.BufferOverrun:
					break;

				default:
					throw (new ArgumentOutOfRangeException("LeqAverager: Unknown command:" + command));
			}
		}

		/// <summary>
		/// Selects the bands to process. E.g. indices 17 to 38 give 22 spectral lines starting at
		/// 17, which are the defaults.
		/// </summary>
		public void FrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
		{
			if (bandwidth == CpbBandwidth.Octaves)
				this.bandwidth = BandwidthCpb.Octaves;
			else if (bandwidth == CpbBandwidth.ThirdOctaves)
				this.bandwidth  = BandwidthCpb.ThirdOctaves;
			else
				throw (new InvalidOperationException("Incorrect bandwidth, value: " + bandwidth.ToString()));

			firstFrequencyIndex = (short)lowerIndex;
			noSpectralLines = (short)(higherIndex - lowerIndex + 1);    
		}
		
		public bool Automatic
		{
			set { automatic = value; }
		}

		public bool CalibrationActive
		{
			set { calibrationActive = value; }
		}

		public Excitation ReverberationMethod
		{
			set { reverberationMethod = value; }
		}
		
		public int MaxDecayTime
		{
			// Adds one preRecordingTime on top of the requested value to make room for the
			// pre-trigger part.
			set { maxDecayTime = value*preRecordingTime + preRecordingTime; }
		}

		public short TriggerLevel
		{
			set { triggerLevel = value; }
		}

		public BACalculation.SuppStd Standard
		{
			set { standard = value; }
		}
		
		public int NoEnsembleAverages
		{
			set { noEnsembleAverages = value; }
		}


		/// <summary>
		/// Zeros the samples of both buffers and rewrites their headers. Impulsive excitation is
		/// forced to a single average before that count is written to header slot 2.
		/// </summary>
		private void ResetDecay()
		{
			for (int i = decayHeaderLength; i < decayOutputTemp.Length; i++)
			{
				decayOutputTemp[i] = 0;
				ensembleAveragingInputBuffer[i] = 0;
			}

			if (reverberationMethod == Excitation.Impulsive)
				noEnsembleAverages = 1;

			decayOutputTemp[0] = ensembleAveragingInputBuffer[0] = (short)version;
			decayOutputTemp[1] = ensembleAveragingInputBuffer[1] = (short)decayHeaderLength;
			decayOutputTemp[2] = ensembleAveragingInputBuffer[2] = (short)noEnsembleAverages;
			decayOutputTemp[3] = ensembleAveragingInputBuffer[3] = (short)samplingInterval;

			decayOutputTemp[4] = ensembleAveragingInputBuffer[4] = (short)noSpectralLines;
			decayOutputTemp[6] = ensembleAveragingInputBuffer[6] = (short)decayLength;
			decayOutputTemp[7] = ensembleAveragingInputBuffer[7] = (short)noPreRecordings;
			decayOutputTemp[8] = ensembleAveragingInputBuffer[8] = (short)bandwidth;
			decayOutputTemp[9] = ensembleAveragingInputBuffer[9] = (short)firstFrequencyIndex;

			for (int i = 0; i < noSpectralLines; i++)
				decayStatus[i] = 0;

			for (int sample = 0; sample < noPreRecordings; sample++)
				overloadBuffer[sample] = false;
		}

		/// <summary>
		/// short.MinValue marks a result value as absent. The arrays are only filled, never
		/// reallocated, and any that are still null are skipped.
		/// </summary>
		private void ResetOutputs()
		{
			dataAvailable[0] = false;
			elapsedTime[0] = 0;

			if (decayOutput != null)
				for (int i = 0; i < decayOutput.Length; i++)
					decayOutput[i] = short.MinValue;

			if (t20 != null)
				for (int i = 0; i < t20.Length; i++)
					t20[i] = short.MinValue;

			if (t30 != null)
				for (int i = 0; i < t30.Length; i++)
					t30[i] = short.MinValue;

			if (edt != null)
				for (int i = 0; i < edt.Length; i++)
					edt[i] = short.MinValue;

			if (t20Status != null)
				for (int i = 0; i < t20Status.Length; i++)
					t20Status[i] = 0;

			if (t30Status != null)
				for (int i = 0; i < t30Status.Length; i++)
					t30Status[i] = 0;

			if (edtStatus != null)
				for (int i = 0; i < edtStatus.Length; i++)
					edtStatus[i] = 0;
			
			if (t20Regression != null)
				for (int i = 0; i < t20Regression.Length; i++)
					t20Regression[i] = short.MinValue;
			
			if (t30Regression != null)
				for (int i = 0; i < t30Regression.Length; i++)
					t30Regression[i] = short.MinValue;
			
			if (edtRegression != null)
				for (int i = 0; i < edtRegression.Length; i++)
					edtRegression[i] = short.MinValue;
		}

		/// <summary>
		/// Column i of the output takes input column i + firstFrequencyIndex −
		/// axisDescriptorFirstValue; e.g. with an axis starting at 10 and first band 17, output
		/// column 0 reads input column 7.
		/// </summary>
		private void CopyToCpbInstOutput()
		{
            if (cpbInstInput != null)
				for (int i = 0; i < noSpectralLines; i++)
					cpbInstOutput[0, i] = cpbInstInput[0, (i + firstFrequencyIndex - axisDescriptorFirstValue)];
		}
				
		/// <summary>
		/// A state machine advanced once per Timer1 tick. With decayCount at zero it waits for a
		/// trigger while filling the pre-trigger ring. It then appends samples until the decay
		/// length is reached, and finally evaluates, or re-arms for another ensemble decay.
		/// </summary>
		private void Compute()
		{
			if (started)
			{
				if (decayCount == 0)
				{
					if (TriggerFound)
					{
						latchedOverload = false;
						
						// Check number of averages!
						if (preRecordingFull)
							decayCount = noPreRecordings;
						else
							decayCount = preRecordingWrite;
					
						// Header slot 7 is overwritten with the number of samples before the
						// trigger, e.g. 200 with a full ring or 37 if only 37 ticks preceded it.
						// The trigger sample is stored right after them.
						multibuffer[7] = (short)decayCount;
						MultiBufferAdd(decayCount); 
				
						// Auto length detection runs only during the first decay of an ensemble;
						// later averaged decays reuse the length found.
						if (automatic && ensembleAveragingCount == 0 && !decayTimeFound)
							FindAutoDecayLength();
						
						decayCount++;
						if (stateChangeHandler != null)
							stateChangeHandler(ReverberationDecayState.Activated, null);
					}
					else
					{
						PreRecording();
					}
				}
				else if (decayCount < decayLength - 1)		// "-1" Since we need a "normal decay" - we compensate with an extension if possible
				{
					// Writing stops one sample short of decayLength. With decayLength 4000,
					// indices up to 3998 are filled and the tick after that evaluates.
					MultiBufferAdd(decayCount);
				
					if (automatic && ensembleAveragingCount == 0 && !decayTimeFound)
						FindAutoDecayLength();
					
					decayCount++;
				}
				else
				{
					// Only impulsive decays are backward-integrated before evaluation.
					if (reverberationMethod == Excitation.Impulsive)
					{
						// Rotation is needed only when the ring has wrapped and its oldest sample
						// is not at index 0.
						if ((preRecordingFull) && (preRecordingRead != 0))
							ReshufflePreRecording();

						BackwardIntegration();
						CompressDecayOutput();
						CalculateReverberationTime();

						dataAvailable[0] = true;
						started = false;
						if (stateChangeHandler != null)
							stateChangeHandler(ReverberationDecayState.Stopped, null);
					}
					else												// Noise or Analog
					{
						if (noEnsembleAverages > 1)
						{
							if (ensembleAveragingCount == 0)
							{
								if ((preRecordingFull) && (preRecordingRead != 0))
									ReshufflePreRecording();

								// The first decay stays in decayOutputTemp as the running average;
								// later ones are captured into the separate buffer.
								multibuffer = ensembleAveragingInputBuffer;
								ensembleAveragingCount = 1;
							}
							else
							{
								// Copy the whole buffer, or just the pre recording 
								if ((preRecordingFull) && (preRecordingRead != 0))
									ReshufflePreRecording();

								reverberation.EnsammbleAveraging(
									noSpectralLines,
									decayHeaderLength,
									decayLength,
									1, /* noPreRecordingAverages */
									multibuffer,
									ref ensembleAveragingCount,
									decayOutputTemp);
							}
							if (ensembleAveragingCount < noEnsembleAverages)
							{
								// A zero decayCount makes the next tick wait for a new trigger.
								// The pre-trigger ring indices are not reset for this.
								decayCount = 0;
								if (stateChangeHandler != null)
									stateChangeHandler(ReverberationDecayState.NextEnsemble, null);
							}
							else
							{
								// Restoring decayOutputTemp as the target leaves the object ready
								// for the next Start.
								multibuffer = decayOutputTemp;

								for (int i = 0; i < noSpectralLines; i++)
									ensembleAverageStatus[i] = 1;

								CompressDecayOutput();
								CalculateReverberationTime();

								dataAvailable[0] = true;
								started = false;
								if (stateChangeHandler != null)
									stateChangeHandler(ReverberationDecayState.Stopped, null);
							}
						}
						else
						{
							if ((preRecordingFull) && (preRecordingRead != 0))
								ReshufflePreRecording();

							for (int i = 0; i < noSpectralLines; i++)
								ensembleAverageStatus[i] = 1;

							CompressDecayOutput();
							CalculateReverberationTime();
							
							dataAvailable[0] = true;
							started = false;
							if (stateChangeHandler != null)
								stateChangeHandler(ReverberationDecayState.Stopped, null);
						}
					}
				} // Decay length

				// The integer division truncates to whole seconds in milliseconds; e.g. decayCount
				// 450 gives 2250 / 1000 = 2, so 2000.
				elapsedTime[0] = (long)(decayCount * samplingInterval / preRecordingTime * preRecordingTime);
			}
		}

		/// <summary>
		/// Impulsive excitation triggers when any selected band exceeds triggerLevel. Other
		/// excitations trigger on the generator switching from on to off. The getter updates
		/// previousGeneratorOn, so every read consumes one sample of generator state.
		/// </summary>
		private bool TriggerFound
		{
			get
			{
				bool triggerFound = false;

				if (reverberationMethod == Excitation.Impulsive)
				{
					for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
					{
						if (cpbInput[0, (frequencyIndex + firstFrequencyIndex - axisDescriptorFirstValue)] > triggerLevel)
						{
							triggerFound = true;
							break;
						}
					}
				}
				else
				{
					if (previousGeneratorOn)
						triggerFound = !generatorOnInput[0];
					else
						triggerFound = false;

					previousGeneratorOn = generatorOnInput[0];
				}

				return triggerFound;
			}
		}
		
		/// <summary>
		/// E.g. with a 200-sample ring: writes 0..199 fill it, and wrapping to 0 sets
		/// preRecordingFull. The next write goes to 0 and moves preRecordingRead to 1, the oldest
		/// sample.
		/// </summary>
		private void PreRecording()
		{
			MultiBufferAdd(preRecordingWrite);

			overloadBuffer[preRecordingWrite] = overloadInput[0];
			preRecordingWrite++;

			if (preRecordingWrite == noPreRecordings)
				preRecordingWrite = 0;

			if (preRecordingFull)
			{
				preRecordingRead++;
				if (preRecordingRead == noPreRecordings)
					preRecordingRead = 0;
			}
			else
			{
				if (preRecordingWrite == 0)
					preRecordingFull = true;
			}
		}

		/// <summary>
		/// Stores one sample of every selected band at offset startIndex within each band slot, and
		/// latches any overload seen in this tick.
		/// </summary>
		private void MultiBufferAdd(int startIndex)
		{
			int inputBufferIndex = decayHeaderLength;
			int loop1 = 0;
			int loop2 = noSpectralLines;
			
			if ( updateSingleFrequencyBand )
			{
				loop1 = SingleFrequencyBandToCopy;
				loop2 = SingleFrequencyBandToCopy+1;
				// Skips the slots of the preceding bands so the single band lands in its own slot.
				inputBufferIndex += maxDecayLength * loop1;
			}

			for (int frequencyIndex = loop1; frequencyIndex < loop2; frequencyIndex++)
			{
				multibuffer[inputBufferIndex + startIndex] = cpbInput[0, frequencyIndex + firstFrequencyIndex - axisDescriptorFirstValue];
				inputBufferIndex += maxDecayLength;
			}

			latchedOverload |= overloadInput[0];
		}
		
		/// <summary>
		/// Rotates each band's pre-trigger ring left by preRecordingRead so samples run oldest
		/// first. E.g. with read 50, samples 0–49 are saved, 50–199 move to 0–149, and the saved
		/// ones go to 150–199.
		/// </summary>
		private void ReshufflePreRecording()
		{
			short [] buffer = new short[preRecordingRead];
			int bandStartIndex = 0;
			int currentIndex, startIndex, beginIndex;
			int restBufferLen = noPreRecordings - preRecordingRead;

			for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
			{
				currentIndex = decayHeaderLength + bandStartIndex;

				for (int index = 0; index < preRecordingRead; index++)
					buffer[index] = multibuffer[index + currentIndex];

				startIndex = currentIndex + preRecordingRead;
				for (int index = 0; index < restBufferLen; index++)
					multibuffer[index + currentIndex] = multibuffer[index + startIndex];

				beginIndex = currentIndex + restBufferLen;
				for (int index = 0; index < preRecordingRead; index++)
					multibuffer[index + beginIndex] = buffer[index];

				bandStartIndex += maxDecayLength;
			}

			// We exit on overload so we wont use an overloaded result in the spec calcualtion....
			
			for (int index = 0; index < noPreRecordings; index++)
			{
				// Any overloaded pre-trigger sample latches the flag, which later marks every
				// evaluated band OVERLOADED.
				latchedOverload |= overloadBuffer[index];
				if (latchedOverload)
					return;
			}
		}		

		/// <summary>
		/// Fits a straight line per band to each window of 200 consecutive samples. Once every
		/// band's slope is no steeper than −1.5 per sample, the decay is cut at the current sample.
		/// </summary>
		private void FindAutoDecayLength()
		{
			short x, y;

			int inputBufferIndex = decayHeaderLength;

			for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
			{
				x = (short)decayCount;
				y = multibuffer[inputBufferIndex + decayCount];
				rtSums[frequencyIndex].sumX += x;
				rtSums[frequencyIndex].sumY += y;
				rtSums[frequencyIndex].sumX2 += x * x;
				rtSums[frequencyIndex].sumY2 += y * y;
				rtSums[frequencyIndex].sumXY += x * y;

				inputBufferIndex += maxDecayLength;
			}

			autoDetectCount++;
			
			if (autoDetectCount >= noAutoDetectSamples)
			{
				double averageSlope;
				bool decayTimeFoundones = true;
				double slopeLimit = 1.5;
				
				for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
				{
				    // Least-squares slope (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²) with n = 200.
				    averageSlope = (noAutoDetectSamples * rtSums[frequencyIndex].sumXY - rtSums[frequencyIndex].sumX * rtSums[frequencyIndex].sumY)
						/ (double)(noAutoDetectSamples * rtSums[frequencyIndex].sumX2 - rtSums[frequencyIndex].sumX * rtSums[frequencyIndex].sumX);
				    // A band marked as found stays marked for later windows, even if its slope
				    // falls again.
				    if (averageSlope >= -slopeLimit) 
						autoDetectFound[frequencyIndex] = true;
				    decayTimeFoundones &= autoDetectFound[frequencyIndex];
				}

				autoDetectCount = 0;

				for (int i = 0; i < noSpectralLines; i++)
					rtSums[i] = new RTSums();
				
				// E.g. if all bands flatten in the window ending at decayCount 1399, decayLength
				// becomes 1400 and the capture ends on the following tick.
				if (decayTimeFoundones)
				{
					decayLength = decayCount + 1;
					decayTimeFound = true;
				}
			}
		}
		
		/// <summary>
		/// Integrates each band in place in multibuffer. A band whose integration reports failure
		/// gets decayStatus 1.
		/// </summary>
		private void BackwardIntegration()
		{
			int bufferIndex = decayHeaderLength;

			for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
			{
			    bool integrated = reverberation.BackwardIntegration(bufferIndex, decayLength, multibuffer);
				if (!integrated)
					decayStatus[frequencyIndex] = 1;

			    bufferIndex += maxDecayLength;
			}
		}

		/// <summary>
		/// Setting a band index of 0 or more restarts a capture of that band only. It keeps the
		/// existing buffers, the other bands' data and the current decayLength. A negative value
		/// just turns single-band mode off.
		/// </summary>
		public int SingleFrequencyBandToCopy
		{
			get
			{
				return singleFrequencyBandToCopy;
			}
			set
			{
				updateSingleFrequencyBand = (value > -1) ? true:false;

				if ( updateSingleFrequencyBand )
				{
					singleFrequencyBandToCopy = value;
					started = true;
					dataAvailable[0] = false;

					latchedOverload = false;

					preRecordingWrite = 0;
					preRecordingFull = false;
					preRecordingRead = 0;
					autoDetectCount = 0;

					rtSums = new RTSums[noSpectralLines];

					// Extra "safety", since we don't know the number of spectral lines
					maxDecayLength = (maxDecayTime / samplingInterval);
					// Buffers are allocated only if none exist yet; otherwise the current ones and
					// multibuffer are reused.
					if ( ( decayOutputTemp == null ) )
					{
						decayOutputTemp = new short[decayHeaderLength + noSpectralLines * maxDecayLength];
						ensembleAveragingInputBuffer = new short[decayHeaderLength + noSpectralLines * maxDecayLength];
						multibuffer = new short[decayHeaderLength + noSpectralLines * maxDecayLength];
					}

					autoDetectFound = new bool[noSpectralLines];
						
					decayCount = 0;
					ensembleAveragingCount = 0;

					previousGeneratorOn = false;

					// Clears the samples of the chosen band's slot before recapturing it.
					for (int i = decayHeaderLength + maxDecayLength * value; 
						i < maxDecayLength * ( value + 1 ) ; i++)
					{
						decayOutputTemp[i] = 0;
						ensembleAveragingInputBuffer[i] = 0;
					}

					for (int i = 0; i < noPreRecordings; i++)
						overloadBuffer[i] = false;

					if (stateChangeHandler != null)
						stateChangeHandler(ReverberationDecayState.Started, null);
				}
			}
		}

		/// <summary>
		/// Evaluates decayOutput in its compacted layout, with band stride decayLength and six
		/// regression values per band. It uses header slot 7 for the pre-trigger sample count and
		/// slot 2 for the average count.
		/// </summary>
		private void CalculateReverberationTime()
		{
			short averagePower;
			short frequency = firstFrequencyIndex;
			int bufferIndex = decayHeaderLength;
			int regressionIndex = 0;

			int loop1 = 0; 
			int loop2 = noSpectralLines;

			if ( updateSingleFrequencyBand )
			{
				loop1 = SingleFrequencyBandToCopy;
				loop2 = SingleFrequencyBandToCopy+1;
				frequency += (short)loop1;
				bufferIndex += decayLength * loop1;
				regressionIndex += 6 * loop1;
			    t20Status[SingleFrequencyBandToCopy] |= CalculationSupport.SERIALMEAS;
			    t30Status[SingleFrequencyBandToCopy] |= CalculationSupport.SERIALMEAS;
			    edtStatus[SingleFrequencyBandToCopy] |= CalculationSupport.SERIALMEAS;
			}

			// Overload replaces the whole status word, including any SERIALMEAS bit set above.
			if (latchedOverload)
			{
				for (int i = loop1; i < loop2; i++)
				{
					t20Status[i] = CalculationSupport.OVERLOADED;
					t30Status[i] = CalculationSupport.OVERLOADED;
					edtStatus[i] = CalculationSupport.OVERLOADED;
				}
			}

			for (int i = loop1; i < loop2; i++)
			{
				// The average level computed here is handed to each following CalculateRTX call.
				reverberation.Calc_YAvg(bufferIndex, decayOutput, decayOutput[7], out averagePower);

				reverberation.CalculateRTX(500, 2500, standard, bandwidth, frequency, bufferIndex,
					decayLength, decayOutput, decayOutput[7], samplingInterval, averagePower,
					decayOutput[2], out t20[i], regressionIndex, t20Regression, ref t20Status[i]);
			    reverberation.CalculateRTX(500, 3500, standard, bandwidth, frequency, bufferIndex,
			        decayLength, decayOutput, decayOutput[7], samplingInterval, averagePower,
			        decayOutput[2], out t30[i], regressionIndex, t30Regression, ref t30Status[i]);

			    // T20Status returns the same array as t20Status, so this passes the element by
			    // reference like the others.
			    reverberation.CompareT30T20(t20[i], regressionIndex, t20Regression, ref T20Status[i], ref t30[i], t30Regression,
					ref t30Status[i]);

			    reverberation.CalculateRTX(0, 1000, standard, bandwidth, frequency, bufferIndex,
			        decayLength, decayOutput, decayOutput[7], samplingInterval, averagePower,
			        decayOutput[2], out edt[i], regressionIndex, edtRegression, ref edtStatus[i]);

			    frequency++;
				bufferIndex += decayLength;
				regressionIndex += 6;
			}
		}

		/// <summary>
		/// Without the compaction below, band slots in decayOutputTemp stay maxDecayLength apart.
		/// E.g. 22 bands cut to decayLength 1200 give a new array of 15 + 22 × 1200 = 26415 shorts.
		/// </summary>
		private void CompressDecayOutput()
		{
			// The compress inpuffer is now compressed...
			if (decayLength != maxDecayLength)
			{
				// A fresh array per measurement, so a previously returned DecayOutput is left as
				// it was.
				decayOutput = new short[decayHeaderLength + noSpectralLines * decayLength];

				for (int i = 0; i < decayHeaderLength; i++)
					decayOutput[i] = decayOutputTemp[i];

				decayOutput[6] = (short)decayLength;

				int inputBufferIndex = decayHeaderLength;
				int outputBufferIndex = decayHeaderLength;

				for (int frequencyIndex = 0; frequencyIndex < noSpectralLines; frequencyIndex++)
				{
					for (int sampleIndex = 0; sampleIndex < decayLength; sampleIndex++)
						decayOutput[outputBufferIndex + sampleIndex] = decayOutputTemp[inputBufferIndex + sampleIndex];

					inputBufferIndex += maxDecayLength;
					outputBufferIndex += decayLength;
				}
			}
			else
				decayOutput = decayOutputTemp;
		}

		/// <summary>
		/// Only sets the disposed flag, just as Dispose does.
		/// </summary>
		~ReverberationDecay()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Implement System.IDisposable
		/// </summary>
		public void Dispose()
		{
			// Suppressing finalization first means Dispose(false) never runs after an explicit
			// Dispose.
			System.GC.SuppressFinalize(this);   
			Dispose(true);
		}
		
		/// <summary>
		/// Do the clean up
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		    // Locks the instance, so this serializes with StateChange subscription; the disposed
		    // flag is the only state changed.
		    lock (this)
		    {
		        if (!disposed)
		        {
		            disposed = true;
		        }
		    }
		}
	}
}
