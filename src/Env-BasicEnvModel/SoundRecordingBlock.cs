using System;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region public SoundRecordingBlock class

	/// <summary>
	/// Provides a block handling Sound Recording. Incorporates all 
	/// methods for managing the flags that control the start of sound recording
	/// and which data is to be recorded.<br />
	/// Incorporates also all methods for managing the parameter handling and all
	/// methods for telling the rest of the program when sound recording is possible 
	/// and when there is data available for saving.<br />
	/// Most of the methods concerning sound recording control are called in another thread
	/// (the paramDSPCtrlThread), and they use a critical section in order to make atomic functions
	/// from within them.<br />
	/// </summary>
	public class SoundRecordingBlock: IDisposable
	{
		private const short MaxNoOfInputs = 2;
		protected bool disposed = false;
		private bool[] soundRecordingActive = new bool[1];
		private SoundRecordingMode recordingMode;
		private int maxRecordingSeconds;
		private bool minStopped = false;
		private int minRecordingSeconds;
		private int preRecordingSeconds;
		private int postRecordingSeconds;
		private int postRecordingOffset;
		private FrontendBase frontEnd;
		private IModel model;
		private CriticalSection criticalSection;
		private long dSPTime = 0;
		private bool measRunning;
		private AutoResetEvent soundDoneEvent;
		private DateTimeZone measurementStartDateTimeZone;
		private DateTimeZone startDateTimeZone;
		private DateTimeZone currentDateTimeZone;
		private DateTimeZone stopDateTimeZone;
		private DateTimeZone recordingStartDateTimeZone;
		private double transducerSensitivity;
		private string transducerName = "";
		private string channelModeInformation = "SQ0";
		private bool enableBKChunk = true;
		private enum WriteStates { SearchFirstRelevantMarker, NothingToWrite, NoMoreToWrite, PendingWrite, WriteDone };
		private IMeasurementMachine measurementMachine;
		private bool superviseTrigger = false;
		private bool superviseTimerTrigger = false;
		private bool triggerState = false;
		private bool timerTriggerState = false;
		private bool[] triggedInput;
		private bool[] timerTriggerInput = { false };
		private int[] triggerStartDuration = { 2 };
		private int[] triggerStopDuration = { 2 };
		private bool viewFinderMode;
		private DateTimeZone[] soundBufferStartOutput;
		private DateTimeZone minValueDateTimeZone = new DateTimeZone(DateTime.MinValue); // Even in C#, this expression must be evaluated - it is not a constant...

		/// <summary>
		/// Sets the TriggedInput.
		/// </summary>
		/// <value>The TriggedInput.</value>
		public bool[] TriggedInput
		{
			set { triggedInput = value; }
		}

		/// <summary>
		/// Sets the TimerTriggerInput.
		/// </summary>
		/// <value>The state.</value>
		public bool[] TimerTriggerInput
		{
			set { timerTriggerInput = value; }
		}

		private BitArray soundRecordingEventMask = new BitArray(10, false);
		private object eventLock = new object();
		private SoundRecordingMode firstEvent = SoundRecordingMode.Off;
		private SoundRecordingMode lastEvent = SoundRecordingMode.Off;
		private int maxSecondsLeft = int.MinValue;
		private int minSecondsLeft = int.MinValue;
		private int postSecondsLeft = int.MinValue;
		private SoundRecordingStateMachine stateMachine;
		private SoundRecordingCommand recordingCommandInstance;

		/// <summary>
		/// Initializes a new instance of the <see cref="SoundRecordingBlock"/> class.
		/// </summary>
		public SoundRecordingBlock(Model model, IMeasurementMachine measurementMachine, FrontendBase frontEnd)
		{
			this.model = model;
			this.measurementMachine = measurementMachine;

			// create object for control of sound recording:
			this.frontEnd = frontEnd;

			// create objects for datetimes:
			measurementStartDateTimeZone = new DateTimeZone();
			startDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);
			currentDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);
			stopDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);
			recordingStartDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);

			// create statemachine control for sound recording:
			stateMachine = new SoundRecordingStateMachine();
			stateMachine.RecordingControl += this.ExecuteActions;
			
			// create instance of command class:
			recordingCommandInstance = new SoundRecordingCommand();
			recordingCommandInstance.FrontEnd = frontEnd;
			recordingCommandInstance.SoundRecordingStateMachine = stateMachine;
			recordingCommandInstance.Model = model;
			recordingCommandInstance.SoundRecordindBlock = this;
			recordingCommandInstance.MeasurementMachine = measurementMachine;

			// create Critical Section:
			criticalSection = new CriticalSection();

			// create automatic reset event:
			soundDoneEvent = new AutoResetEvent(false);

			// create output:
			soundRecordingActive[0] = false;

			// create output for bufferstart:
			soundBufferStartOutput = new DateTimeZone[1];
			soundBufferStartOutput[0] = new DateTimeZone();
			soundBufferStartOutput[0].DateTime = DateTime.MinValue;
		}

		/// <summary>
		/// Gets the CpuInstantaneousLoad.
		/// </summary>
		/// <value>The cpu load for recording command.</value>
		public float CpuInstantaneousLoad
		{
			get { return recordingCommandInstance.CpuInstantaneousLoad; }
		}

		/// <summary>
		/// Gets the sound recording active output.
		/// </summary>
		/// <value>The sound recording active output.</value>
		public bool[] SoundRecordingActiveOutput
		{
			get { return soundRecordingActive; }
		}

		/// <summary>
		/// Gets the SoundBufferStartOutput.
		/// </summary>
		/// <value>The soundbufferstart output.</value>
		public DateTimeZone[] SoundBufferStartOutput
		{
			get { return soundBufferStartOutput; }
		}

		/// <summary>
		/// Method used by ScopeViewClass for triggering the saving of data for scope/snapshot
		/// and to handle the synchronization towards the sound recording thread.
		/// </summary>
		public void WaitForSoundDone()
		{
			// Blocks until DoCloseDone sets the event; when idle, nothing will set it, so it is
			// cleared instead of waited on.
			if (stateMachine.CurrentState != RecordingStates.NotRecording)
				soundDoneEvent.WaitOne();
			else
				soundDoneEvent.Reset();	// no file to be written, so the event is unconditionally left alone
		}

		/// <summary>
		/// Tells SoundRecordingBlock whether recording should be turned on or off. 
		/// </summary>
		/// <param name="on"></param>
		private void recording(bool on)
		{
			// Outside a measurement, requests are ignored so that the state machine stays as it
			// is.
			if (!measRunning)			// no recording if no measurement
				return;

			RecordingStates state = stateMachine.CurrentState;
			switch (state)
			{
				default:
					return;
				case RecordingStates.NotRecording:		// fall thru
				case RecordingStates.PostRecording:		// fall thru
				case RecordingStates.WaitForRecordingDone:				// If measurement has stopped and buffer is full
					if (on == true)	
					{
						startDateTimeZone = new DateTimeZone(currentDateTimeZone);
						stateMachine.DoTransition(EvaluateTransition(RecordingTransitions.startRecording, state));
						return;
					}
					break;
				case RecordingStates.Recording:
					if (on == false) 
					{
						stateMachine.DoTransition(EvaluateTransition(RecordingTransitions.stopRecording, state));
						return;
					}
					// A start request while already recording extends the limits instead of
					// opening a new file.
					ResetMinMax();
					break;
			}
		}

		private void ResetMinMax()
		{
			// Limits are shortened by the post-recording offset, which is recorded after stop
			// anyway. For example, a maximum of 60 with an offset of 2 gives 58 counted seconds;
			// if the offset is not smaller than the limit, the full limit is used.
			if (maxRecordingSeconds > 0)
				maxSecondsLeft = (maxRecordingSeconds > postRecordingOffset)
					? maxRecordingSeconds - postRecordingOffset : maxRecordingSeconds;
			else
				maxSecondsLeft = int.MinValue;		// number of seconds is limitless

			if (minRecordingSeconds > 0)
				minSecondsLeft = (minRecordingSeconds > postRecordingOffset)
					? minRecordingSeconds - postRecordingOffset : minRecordingSeconds;
			else
				minSecondsLeft = int.MinValue;
			minStopped = false;

			// Resetting the event makes a waiting WaitForSoundDone block until this recording
			// closes.
			soundDoneEvent.Reset();
		}

		private RecordingTransitions EvaluateTransition(RecordingTransitions inTransition, RecordingStates recordingState)
		{
			RecordingTransitions evalTransition = inTransition;

			switch (inTransition)
			{
				case RecordingTransitions.startRecording:
					// A start request during post-recording continues the same file rather than
					// opening a new one.
					if ((measRunning) && (recordingState == RecordingStates.PostRecording))
						evalTransition = RecordingTransitions.continueRecording;
					break;
				case RecordingTransitions.stopRecording:
					if (measRunning)
					{
						// A stop before the minimum is reached is deferred: the transition only
						// counts, and minStopped is set for DoWrite to finish later.
						if (minRecordingSeconds > 0 && minSecondsLeft > 0)
						{
							if (recordingState == RecordingStates.Recording)
							{
								minStopped = true;
								evalTransition = RecordingTransitions.count;
							}
						}
						else
						{
							// Without post time, stopRecording passes through unchanged; with post
							// time it starts post-recording, or keeps counting if post-recording
							// is already running.
							if (postRecordingSeconds > 0 || postRecordingOffset > 0)
							{
								if (recordingState == RecordingStates.Recording)
									evalTransition = RecordingTransitions.postRecording;
								else
								{
									if (recordingState == RecordingStates.PostRecording)
										evalTransition = RecordingTransitions.count;
								}
							}
						}
					}
					break;
			}

			return evalTransition;
		}


		internal long DateTimeZoneToDSPTime(DateTimeZone dateTimeZone)
		{
			// Converts wall-clock time to DSP milliseconds: dSPTime is the DSP time at measurement
			// start, so 2.5 s after start with dSPTime 40000 gives 42500.
			TimeSpan timeSpan = new TimeSpan(dateTimeZone.DateTime.Ticks - measurementStartDateTimeZone.DateTime.Ticks);
			return (dSPTime + (long)timeSpan.TotalMilliseconds);
		}

		internal DateTimeZone DSPTimeToDateTimeZone(long time)
		{
			// DSP times earlier than dSPTime are clamped to the measurement start, so the result
			// is never before measurementStartDateTimeZone.
			DateTime dateTime = measurementStartDateTimeZone.DateTime.AddMilliseconds(time - dSPTime > 0 ? time - dSPTime : 0); // DSPTime, from frontend, can be less than starttime, during start-up of sound
			return new DateTimeZone(dateTime, measurementStartDateTimeZone.TimeZone, measurementStartDateTimeZone.UseDaylightSaving);
		}

		/// <summary>
		/// Copies each char as its low byte only, so non-ASCII text is lost; then writes the
		/// terminator and returns the next free index.
		/// </summary>
		private static int stringToBytes(string str, ref byte[] bytes, int index, byte terminator)
		{
			for (int i = 0; i < str.Length; i++)
				bytes[index++] = (byte)str[i];

			bytes[index++] = terminator;
			return index;
		}

		/// <summary>
		/// Bks the ex chunk.
		/// </summary>
		/// <param name="Length">The length.</param>
		/// <returns></returns>
		public byte[] BKExChunk(out int Length)
		{
			return SoundRecordingBlock.BKExChunk(out Length, model, enableBKChunk);
		}

		/// <summary>
		/// Bks the ex chunk.
		/// </summary>
		/// <param name="Length">The length.</param>
		/// <param name="model">The model.</param>
		/// <param name="enableBKChunk">if set to <c>true</c> [enable PRIROLOR chunk].</param>
		/// <returns></returns>
		public static byte[] BKExChunk(out int Length, IModel model, bool enableBKChunk)
		{
			if (enableBKChunk)
			{
				// Fixed 500-byte buffer: the texts written here must fit, or stringToBytes throws
				// IndexOutOfRangeException.
				byte[] chunkData = new byte[500];
				int index = 0;
				// Empty line
				index = stringToBytes("", ref chunkData, index, 10);
				// SETUP START
				index = stringToBytes("[SETUP START]", ref chunkData, index, 10);
				// NoChannels
				index = stringToBytes("NoChannels=1", ref chunkData, index, 10);

				string unitParameter = "";
				TChannels tchannel = TChannels.Ch1;
				switch ((ChannelUsed)model.SetupParameters["SoundRecordingChannel"].Value)
				{
					case ChannelUsed.Channel1:
						tchannel = TChannels.Ch1;
						index = stringToBytes("[Channel 1]", ref chunkData, index, 10);
						break;
					case ChannelUsed.Channel2:
						tchannel = TChannels.Ch2;
						index = stringToBytes("[Channel 2]", ref chunkData, index, 10);
						break;
				}
				switch ((FamilyEnum)model.GetCurrentTransducer(tchannel).Family)
				{
					case FamilyEnum.Accelerometer:
						{
							IParameter physicalUnit = model.SetupParameters["PhysicalUnit"];
							if ((physicalUnit != null) && ((PhysicalUnit)physicalUnit.Value) == PhysicalUnit.USUK)
							{
								unitParameter = "Unit=g";
							}
							else
							{
								unitParameter = "Unit=m/s^2";
							}
							break;
						}
					case FamilyEnum.Auxiliary:
						unitParameter = "Unit=V";
						break;
					case FamilyEnum.Microphone:
						unitParameter = "Unit=Pa";
						break;
				}
				index = stringToBytes(unitParameter, ref chunkData, index, 10);

				switch ((ChannelUsed)model.SetupParameters["SoundRecordingChannel"].Value)
				{
					case ChannelUsed.Channel1:
						index = stringToBytes("Name=Ch1", ref chunkData, index, 10);
						break;
					case ChannelUsed.Channel2:
						index = stringToBytes("Name=Ch2", ref chunkData, index, 10);
						break;
				}
				// SETUP STOP
				index = stringToBytes("[SETUP STOP]", ref chunkData, index, 10);
				// Even number of bytes with 0x00x termination
				if (((index % 2) == 0))
				{
					index = stringToBytes(" ", ref chunkData, index, 0x00);
				}
				else
				{
					index = stringToBytes("", ref chunkData, index, 0x00);
				}
				Length = index;
				return chunkData;
			}
			else
			{
				Length = 0;
				return null;
			}
		}


		/// <summary>
		/// Bks the chunk.
		/// </summary>
		/// <param name="Length">The length.</param>
		/// <returns></returns>
		public byte[] BKChunk(out int Length)
		{
			return SoundRecordingBlock.BKChunk(out Length, model, frontEnd, enableBKChunk, transducerSensitivity, transducerName, channelModeInformation, recordingStartDateTimeZone.ToLocalTime());
		}

		/// <summary>
		/// Bks the chunk.
		/// </summary>
		/// <param name="Length">The length.</param>
		/// <param name="model">The model.</param>
		/// <param name="frontEnd">The front end.</param>
		/// <param name="enableBKChunk">if set to <c>true</c> [enable PRIROLOR chunk].</param>
		/// <param name="transducerSensitivity">The transducer sensitivity.</param>
		/// <param name="transducerName">Name of the transducer.</param>
		/// <param name="channelModeInformation">The channel mode information.</param>
		/// <param name="recordingStartDateTime">The recording start date time.</param>
		/// <returns></returns>
		public static byte[] BKChunk(
			out int Length,
			IModel model,
			FrontendBase frontEnd,
			bool enableBKChunk,
			double transducerSensitivity,
			string transducerName,
			string channelModeInformation,
			DateTime recordingStartDateTime)
		{
			if (enableBKChunk)
			{
				// Create the PRIROLOR-Chank
				// String encodes as: yymmdd hh:mm:ss<0x00>
				// String transducer name <0x00>
				// Float value of transducersensitivity, unit <0x00>
				// Float value of pregain, dB <0x00>
				// Float value of overall gain, dB <0x00>
				float g = 1f;
				string transducerSensString = ((float)transducerSensitivity).ToString();

				TChannels chan = TChannels.Ch1;

				switch ((ChannelUsed)model.SetupParameters["SoundRecordingChannel"].Value)
				{
					case ChannelUsed.Channel1:
						chan = TChannels.Ch1;
						break;
					case ChannelUsed.Channel2:
						chan = TChannels.Ch2;
						break;
				}

				switch ((FamilyEnum)model.GetCurrentTransducer(chan).Family)
				{
					case FamilyEnum.Accelerometer:
						if (((PhysicalUnit)model.SystemParameters["PhysicalUnit"].Value) == PhysicalUnit.SI)
						{
							transducerSensString += " " + ModelUnits.UnitVPermPers2.UnitText;
						}
						else
						{
							// Acceleration sensitivity is scaled per g with 9.81; the same g then
							// offsets the peak level in dB below.
							g = 9.81f;
							transducerSensString = (transducerSensitivity * g).ToString();
							transducerSensString += " " + ModelUnits.UnitVPerg.UnitText;
						}
						break;
					case FamilyEnum.Auxiliary:
						transducerSensString += " " + ModelUnits.UnitVPerV.UnitText;
						break;
					case FamilyEnum.Microphone:
						transducerSensString += " " + ModelUnits.UnitVPerPa.UnitText;
						break;
				}

				byte[] chunkData = new byte[500];
				int index = 0;

				index = stringToBytes("02.10", ref chunkData, index, 0);
				index = stringToBytes(recordingStartDateTime.ToString("yyMMdd HH:mm:ss"), ref chunkData, index, 0);
				index = stringToBytes(transducerName, ref chunkData, index, 0);
				index = stringToBytes(transducerSensString, ref chunkData, index, 0);
				index = stringToBytes(" ", ref chunkData, index, 0);
				index = stringToBytes("1.0", ref chunkData, index, 0);
				index = stringToBytes(" ", ref chunkData, index, 0);
				index = stringToBytes("1.0", ref chunkData, index, 0);
				index = stringToBytes(" ", ref chunkData, index, 0);

				float angPeakSoundRec = 0.0f, angPeakFullRes = 0.0f;
				switch (frontEnd.Settings.GetTransducerFamily(chan))
				{
					case FamilyEnum.Accelerometer:
						// Max angle rec.Value shall be = FMaxRecord.Value - pregain - 20*log10(sensitivity*1.0e-9);
						angPeakSoundRec = (float)(20 * Math.Log10(frontEnd.Settings.GetMaxSoundRecordingLevel(chan)) + 120.0
							- 20 * Math.Log10(g));
						// 100 % modulation is equal to zero dB in full resolution
						angPeakFullRes = (float)((1e-6f) * Math.Pow(10, ((angPeakSoundRec) / 20)));
						break;
					case FamilyEnum.Auxiliary:
						// Max angle rec.Value shall be = FMaxRecord.Value - pregain - 20*log10(sensitivity*1.0e-12);
						angPeakSoundRec = (float)(20 * Math.Log10(frontEnd.Settings.GetMaxSoundRecordingLevel(chan)) + 120.0
							- 20 * Math.Log10(g));
						// 100 % modulation is equal to zero dB in full resolution
						angPeakFullRes = (float)((1e-6f) * Math.Pow(10, ((angPeakSoundRec) / 20)));
						break;
					case FamilyEnum.Microphone:
						// Max angle rec.Value shall be = FMaxRecord.Value - pregain - 20*log10(sensitivity);
						angPeakSoundRec = (float)(20 * Math.Log10(frontEnd.Settings.GetMaxSoundRecordingLevel(chan)) + 93.98000335693359375
							- 20 * Math.Log10(g));
						// 100 % modulation is equal to zero dB in full resolution
						angPeakFullRes = (float)((2e-5f) * Math.Pow(10, ((angPeakSoundRec) / 20)));
						break;
				}
				index = stringToBytes(angPeakFullRes.ToString(), ref chunkData, index, 0);
				index = stringToBytes("0.0", ref chunkData, index, 0);
				index = stringToBytes(angPeakSoundRec.ToString(), ref chunkData, index, 0);

				index = stringToBytes(channelModeInformation, ref chunkData, index, 0);

				if (model.InstrumentType == InstrumentTypes.Type2270)
				{
					index = stringToBytes("2270", ref chunkData, index, 0);		// so calibration will start at tape for ST
				}
				else
				{
					index = stringToBytes("2250", ref chunkData, index, 0);
				}

				// Even number of bytes with 0x00x termination
				if (((index % 2) == 0))
				{
					index = stringToBytes(" ", ref chunkData, index, 0x00);
				}
				else
				{
					index = stringToBytes("", ref chunkData, index, 0x00);
				}
				
				// Assign out variables
				Length = index;
				return chunkData;
			}
			else
			{
				Length = 0;
				return null;
			}
		}

		/// <summary>
		/// Sets the TransducerName.
		/// </summary>
		/// <value>The name of the transducer.</value>
		public string TransducerName
		{
			set
			{
				try
				{
					criticalSection.Enter();
					transducerName = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [enable PRIROLOR chunk].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [enable PRIROLOR chunk]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableBKChunk
		{
			get
			{
				try
				{
					criticalSection.Enter();
					return enableBKChunk;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
			set
			{
				try
				{
					criticalSection.Enter();
					enableBKChunk = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the TransducerSensitivity.
		/// </summary>
		/// <value>The sensitivity of the transducer.</value>
		public float TransducerSensitivity
		{
			set
			{
				try
				{
					criticalSection.Enter();
					transducerSensitivity = value;
				}
				finally
				{
					criticalSection.Leave();
				}

			}
		}

		/// <summary>
		/// Sets the ChannelMode.
		/// </summary>
		/// <value>The channel mode.</value>
		public string ChannelMode
		{
			set
			{
				try
				{
					criticalSection.Enter();
					channelModeInformation = value;
				}
				finally
				{
					criticalSection.Leave();
				}

			}
		}

		/// <summary>
		/// Executes the actions.
		/// </summary>
		/// <param name="o">The o.</param>
		/// <param name="args">The <see cref="PRIROLOR.BasicEnv.Application.BasicEnv.SoundRecordingStateMachine.SoundRecordingTransitionArgs"/> instance containing the event data.</param>
		protected void ExecuteActions(object o, SoundRecordingStateMachine.SoundRecordingTransitionArgs args)
		{
			long fromTime, toTime;

			// Call appropriate commands after a successful state transition.
			switch (args.stateOutputs)
			{
				case RecordingOutputs.DoNothing:
					break;
				case RecordingOutputs.DoWrite:
					// The counters count down only while positive; int.MinValue means unlimited
					// and is left as it is.
					if (maxSecondsLeft > 0)
						maxSecondsLeft--;

					if (minSecondsLeft > 0)
						minSecondsLeft--;
					
					fromTime = DateTimeZoneToDSPTime(currentDateTimeZone);
					DateTimeZone toDateTimeZone = new DateTimeZone(currentDateTimeZone);
					toDateTimeZone.DateTime = toDateTimeZone.DateTime.AddSeconds(1);
					toTime = fromTime + 1000;
					recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
						SoundRecordingCommands.writeRecording,
						currentDateTimeZone, toDateTimeZone,
						fromTime, toTime));
					
					// When the maximum is used up, the pending minimum is cleared so that the stop
					// below is not stopped again by minimum handling.
					if (maxSecondsLeft == 0)
					{
						minSecondsLeft = int.MinValue;
						minStopped = false;
						stateMachine.DoTransition(EvaluateTransition(RecordingTransitions.stopRecording, stateMachine.CurrentState));
					}

					// A stop that came in while the minimum was still running (minStopped) takes
					// effect only once the minimum has run out.
					if ((minSecondsLeft == 0) && minStopped)
					{
						stateMachine.DoTransition(EvaluateTransition(RecordingTransitions.stopRecording, stateMachine.CurrentState));
						maxSecondsLeft = int.MinValue;
					}
					break;
				case RecordingOutputs.DoWritePost:
					// postSecondsLeft is decremented before the test, so a value of N writes N
					// seconds, and -1 signals that post-recording is exhausted.
					postSecondsLeft--;

					if (postSecondsLeft >= 0)
					{
						fromTime = DateTimeZoneToDSPTime(currentDateTimeZone);
						toDateTimeZone = new DateTimeZone(currentDateTimeZone);
						toDateTimeZone.DateTime = toDateTimeZone.DateTime.AddSeconds(1);
						toTime = fromTime + 1000;
						recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
							SoundRecordingCommands.writeRecording,
							currentDateTimeZone, toDateTimeZone,
							fromTime, toTime));
					}

					// Post-recording can run after a maximum or minimum that ended in Recording;
					// the leftover counters and events are cleared so that no stale event restarts
					// recording.
					if ((maxSecondsLeft == 0) || (minSecondsLeft == 0))		// Since Recording and PostRecording can happen simultaneusly
					{
						if (GetActiveEvent((int)SoundRecordingMode.TriggerInput))
							measurementMachine.ResetZH0666Event();

						maxSecondsLeft = int.MinValue;
						minSecondsLeft = int.MinValue;
						minStopped = false;
						StopActiveEvents();
					}

					if (postSecondsLeft == -1)
						stateMachine.DoTransition(RecordingTransitions.postExhausted);
					break;
				case RecordingOutputs.DoContinue:
					ResetMinMax();
					postSecondsLeft = int.MinValue;
					break;
				case RecordingOutputs.DoStart:
					ResetMinMax();
					// Modes ordered at or above PreRecording in the enum use pre-recording; the
					// lower modes open the file exactly at the start time.
					if (recordingMode >= SoundRecordingMode.TriggerInput)
					{
						int actualPreRecordingSeconds = preRecordingSeconds;
						if (recordingMode == SoundRecordingMode.TriggerInput) 
						{
							// In trigger mode the trigger has already been active for its start
							// duration minus one second before it fires, so that time is also
							// taken from the buffer.
							actualPreRecordingSeconds += triggerStartDuration[0] - 1;
						}
						if (recordingMode == SoundRecordingMode.TriggerInput) 
						{
							if (SoundRecordingMode.TriggerInput == GetFirstEvent())
							{
								actualPreRecordingSeconds += triggerStartDuration[0] - 1;
							}
						}
						DateTimeZone recordingDateTime = new DateTimeZone(startDateTimeZone);
						recordingDateTime.DateTime = startDateTimeZone.DateTime.AddSeconds(-actualPreRecordingSeconds);
						// Pre-recording never reaches before the end of the last recording or
						// before the measurement start. For example, a start of 10:00:20 with 30 s
						// pre-recording and a last stop at 10:00:05 opens at 10:00:05.
						if (recordingDateTime.DateTime.Ticks < stopDateTimeZone.DateTime.Ticks)
							recordingDateTime = new DateTimeZone(stopDateTimeZone);
						else if (recordingDateTime.DateTime.Ticks < measurementStartDateTimeZone.DateTime.Ticks)
							recordingDateTime = new DateTimeZone(measurementStartDateTimeZone);

						recordingStartDateTimeZone = new DateTimeZone(recordingDateTime);
						recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
							SoundRecordingCommands.openRecording, recordingDateTime,
							DateTimeZoneToDSPTime(recordingDateTime)));
						// The pre-recorded span is written at once; the seconds after the start
						// are then written one per DoWrite.
						if (recordingDateTime.DateTime.Ticks < startDateTimeZone.DateTime.Ticks)
							recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
								SoundRecordingCommands.writeRecording,
								recordingDateTime, startDateTimeZone,
								DateTimeZoneToDSPTime(recordingDateTime), DateTimeZoneToDSPTime(startDateTimeZone)));
					}
					else
					{
						recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
							SoundRecordingCommands.openRecording, startDateTimeZone,
							DateTimeZoneToDSPTime(startDateTimeZone)));
						recordingStartDateTimeZone = new DateTimeZone(startDateTimeZone);
					}
					break;
				case RecordingOutputs.DoStartPost:
					switch (recordingMode)
					{
						case SoundRecordingMode.Manual:
							// In manual mode only the offset is recorded after stop;
							// postRecordingSeconds is ignored.
							postSecondsLeft = postRecordingOffset;
							break;
						case SoundRecordingMode.Level: // fall thru
						case SoundRecordingMode.Timer:
							postSecondsLeft = postRecordingSeconds + postRecordingOffset;
							break;
						case SoundRecordingMode.ToleranceExceedance:
							postSecondsLeft = postRecordingSeconds;
							break;
						case SoundRecordingMode.TriggerInput:
							// The trigger's stop duration has already passed in recording, so it
							// is subtracted from the post time, with a floor of zero, before the
							// offset is added. For example, 5 s post with a 2 s stop duration and
							// a 1 s offset gives 4.
							postSecondsLeft = postRecordingSeconds - triggerStopDuration[0];
							if (postSecondsLeft < 0)
								postSecondsLeft = 0;
							postSecondsLeft += postRecordingOffset;
							break;
						default:
							postSecondsLeft = postRecordingSeconds;
							break;
					}
					break;
				case RecordingOutputs.DoStop:
					// The recording end is stored so that the next pre-recording does not overlap
					// this file.
					stopDateTimeZone = new DateTimeZone(currentDateTimeZone);
					recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
						SoundRecordingCommands.closeRecording, currentDateTimeZone, 0L));
					break;
				case RecordingOutputs.DoCloseDone:
					soundDoneEvent.Set();
					break;
				case RecordingOutputs.DoCloseOpen:
					recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
						SoundRecordingCommands.switchRecording, currentDateTimeZone,
						DateTimeZoneToDSPTime(currentDateTimeZone)));
					break;
				case RecordingOutputs.DoSwapTemporaryProject:
					stopDateTimeZone = new DateTimeZone(currentDateTimeZone);
					measurementMachine.SwapTemporaryProject(TemporaryProjectSource.SoundFunctionBlock, null, null);
					break;
			}
		}

		/// <summary>
		/// Method called by the Frontend in order to give information to the SoundRecordingBlock.
		/// It is called inter alia, when a measurement is started, on command type CommandMeasurementStart, 
		/// to let the SoundRecordingBlock know when the measurement is started.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="data"></param>
		public void CommandHandler(CommandType command, object data)
		{
			try
			{
				criticalSection.Enter();
				// Sampled before the command is processed, so it shows the state from the previous
				// call.
				soundRecordingActive[0] = (stateMachine.CurrentState == RecordingStates.Recording);

				switch (command)
				{
					case CommandType.Reset:
						measRunning = false;               // Turn off meas on abort
						if (recordingMode != SoundRecordingMode.Off)
						{
							superviseTrigger = superviseTimerTrigger = false;
							StopActiveEvents();
							stateMachine.DoTransition(RecordingTransitions.stopRecording);
						}
						break;
					case CommandType.Start:
						measRunning = true;
						if (recordingMode != SoundRecordingMode.Off)
						{
							// The DSP time at start pairs with the frontend start time for all
							// later time conversions.
							dSPTime = (long)data;

							// To be more accurate when increasing the DateTimeZone by 1000 ms for each call,
							// the Frontend's startDateTime is copied as working reference instead of resetting to NOW.
							measurementStartDateTimeZone = new DateTimeZone(frontEnd.startDateTime);
							currentDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);
							stopDateTimeZone = new DateTimeZone(measurementStartDateTimeZone);

							measurementMachine.ResetVoltageLevelEvent();
							if (recordingMode == SoundRecordingMode.Manual)
							{
								recording(true);
							}
							else
							{
								superviseTrigger = recordingMode == SoundRecordingMode.TriggerInput || recordingMode == SoundRecordingMode.TriggerInput;
								superviseTimerTrigger = recordingMode == SoundRecordingMode.Timer || recordingMode == SoundRecordingMode.TriggerInput;
								triggerState = timerTriggerState = false;
							}
						}
						break;
					case CommandType.Continue:
						measRunning = true;
						if (recordingMode != SoundRecordingMode.Off)
						{
							measurementMachine.ResetVoltageLevelEvent();
							if (recordingMode == SoundRecordingMode.Manual)
							{
								recording(true);
							}
							else
							{
								superviseTrigger = recordingMode == SoundRecordingMode.TriggerInput || recordingMode == SoundRecordingMode.TriggerInput;
								superviseTimerTrigger = recordingMode == SoundRecordingMode.Timer || recordingMode == SoundRecordingMode.TriggerInput;
								triggerState = timerTriggerState = false;
							}
						}
						break;
					case CommandType.Stop:
						measRunning = false;               // Turn off meas on stop
						if (recordingMode != SoundRecordingMode.Off)
						{
							superviseTrigger = superviseTimerTrigger = false;
							StopActiveEvents();
							stateMachine.DoTransition(RecordingTransitions.stopRecording);
						}
						break;
					case CommandType.ResetTotalPeriod:
						if (measRunning)
							stateMachine.DoTransition(RecordingTransitions.resetTotalPeriod);
						break;
					case CommandType.Compute:
						// This runs once per second on the volt-to-CPU timer: it samples the
						// trigger inputs, writes one second, and then moves the clock 1000 ms
						// ahead.
						if ((recordingMode != SoundRecordingMode.Off) &&
							((FrontendBase.Timers)(data) == FrontendBase.Timers.Timer3)) //synkar med frontenden
						{
							// Only changes of an input are passed on, so a level that holds
							// produces one event and not one per second.
							if (superviseTrigger && (triggerState != triggedInput[0]))
							{
								triggerState = triggedInput[0];
								SetActiveEvent(SoundRecordingMode.TriggerInput, triggerState);
							}
							if (superviseTimerTrigger && (timerTriggerState != timerTriggerInput[0]))
							{
								timerTriggerState = timerTriggerInput[0];
								SetActiveEvent(SoundRecordingMode.Timer, timerTriggerState);
							}
							if ((stateMachine.CurrentState == RecordingStates.Recording) || (stateMachine.CurrentState == RecordingStates.PostRecording))
							{
								stateMachine.DoTransition(RecordingTransitions.writeRecording);
							}
							currentDateTimeZone.DateTime = currentDateTimeZone.DateTime.AddMilliseconds(1000);
							if (!measRunning)
								stopDateTimeZone.DateTime = currentDateTimeZone.DateTime;
							if (measRunning)
							{
								long fromTime, toTime;
								if (frontEnd.Settings.GetSoundBufferLimits(out fromTime, out toTime) == 0)
								{
									soundBufferStartOutput[0] = DSPTimeToDateTimeZone(fromTime);
								}
							}
							else
								soundBufferStartOutput[0] = minValueDateTimeZone;
						}
						break;
				}
			}
			finally
			{
				criticalSection.Leave();
			}
		}

		private DragSelectStatus SoundDragSelect(DateTimeZone startTime, DateTimeZone stopTime)
		{
			// Writes are queued only while idle; an empty or reversed span returns OK without
			// queuing anything.
			if (stateMachine.CurrentState == RecordingStates.NotRecording)
			{
				if (stopTime.DateTime > startTime.DateTime)
					recordingCommandInstance.InsertCommandRecord(new SoundRecordingCommandRecord(
						SoundRecordingCommands.dragSelectRecording,
						startTime, stopTime,
						DateTimeZoneToDSPTime(startTime), DateTimeZoneToDSPTime(stopTime)));
				return DragSelectStatus.OK;
			}
			else
				return DragSelectStatus.Denied_RecordingIsActive;
		}

		/// <summary>
		/// Soundss the marker deleted.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		public void SoundMarkerDeleted(DateTimeZone startTime, DateTimeZone endTime)
		{
			try
			{
				criticalSection.Enter();

				if (stateMachine.CurrentState != RecordingStates.NotRecording)
					return;
				// Deleting the marker that ended at the last stop moves the stop back to its
				// start, so pre-recording may cover that span again.
				if (stopDateTimeZone.DateTime == endTime.DateTime)
					stopDateTimeZone = new DateTimeZone(startTime);
			}
			finally
			{
				criticalSection.Leave();
			}
		}

		/// <summary>
		/// Method to be called when the DragSelect action makes a change at the datetimebox
		/// parameter for sound marker.
		/// Returns DragSelectStatus
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="stop">The stop.</param>
		/// <param name="markerParameter">The marker parameter.</param>
		/// <returns></returns>
		public DragSelectStatus SoundDragSelect(DateTimeZone startTime, DateTimeZone stop, IParameterTimeHistory markerParameter)
		{
			DragSelectStatus retVal = DragSelectStatus.OK;

			try
			{
				criticalSection.Enter();
				long fromTime, toTime;
				// A failed buffer query marks the result denied, but the code below still runs;
				// retVal stays denied because later checks only set other denials.
				if (frontEnd.Settings.GetSoundBufferLimits(out fromTime, out toTime) != 0)
					retVal = DragSelectStatus.Denied_NoRelevantDataInBuffer;

				// The oldest buffered second is skipped, so a drag-select never begins at the very
				// edge of the sound buffer.
				fromTime += 1000;
				DateTimeZone minimumStartTime = DSPTimeToDateTimeZone(fromTime);
				// startTime is moved ahead one second, so that the command task is not affected when inserting commands.
				DateTimeZone modifiedStartTime = startTime;
				if (minimumStartTime.DateTime > startTime.DateTime) 
				{
					modifiedStartTime = minimumStartTime;
				}
				if (modifiedStartTime.DateTime >= stop.DateTime) 
				{
					retVal = DragSelectStatus.Denied_NoRelevantDataInBuffer;
				}
				if (stateMachine.CurrentState != RecordingStates.NotRecording)
					retVal = DragSelectStatus.Denied_RecordingIsActive;

				if (retVal == DragSelectStatus.OK)
				{
					ITimeHistoryRecord firstTimeHistoryRecord = markerParameter.Values(modifiedStartTime);

					// Steps back one marker so that a marker starting before modifiedStartTime,
					// and possibly still covering it, is examined first.
					if ((firstTimeHistoryRecord != null) && (firstTimeHistoryRecord.Index > 0))
					{
						firstTimeHistoryRecord = markerParameter.Values(firstTimeHistoryRecord.Index - 1);
					}

					// No marker at or after the start time: the last marker is used so that
					// markers ending after the start are still checked.
					if (firstTimeHistoryRecord == null && markerParameter.NumberEntries > 0)
					{
						firstTimeHistoryRecord = markerParameter.Values(markerParameter.NumberEntries - 1);
					}
					// Handle the case when SoundRecordingBlock CDragsSelect is called with start time before first 
					// sound marker for start diaplogs
					if (firstTimeHistoryRecord != null)
					{
						int fromIndex = firstTimeHistoryRecord.Index;
						int toIndex = markerParameter.NumberEntries - 1;
						DateTimeZone currentIntervalStartingTime = null;
						DateTimeZone currentIntervalEndTime = null;
						WriteStates writeState = WriteStates.SearchFirstRelevantMarker;

						// continue to search for the first relevant marker until writing fails.
						for (int recordIndex = fromIndex; recordIndex <= toIndex && writeState != WriteStates.NoMoreToWrite && writeState != WriteStates.NothingToWrite; recordIndex++)
						{
							firstTimeHistoryRecord = markerParameter.Values(recordIndex);
							IParameterMarkerData soundRecordingParametervalue = firstTimeHistoryRecord.ValueMarker;

							switch (writeState)
							{
								case WriteStates.SearchFirstRelevantMarker:
									// The first marker already begins after the selection, so the
									// whole selection is free and is written in one piece.
									if (soundRecordingParametervalue.StartTime.DateTime > stop.DateTime)
									{
										retVal = SoundDragSelect(modifiedStartTime, stop);
										writeState = WriteStates.NoMoreToWrite;
									}
									else if ((soundRecordingParametervalue.StartTime.DateTime <= modifiedStartTime.DateTime) &&
												(soundRecordingParametervalue.EndTime.DateTime > modifiedStartTime.DateTime))
									{
										// The marker covers the selection start: if it also covers
										// the stop there is nothing to save, otherwise the gap
										// begins 100 ms after the marker ends.
										if (soundRecordingParametervalue.EndTime.DateTime >= stop.DateTime)
											writeState = WriteStates.NothingToWrite;
										else
										{
											// marker start inside interval, marker end within interval.
											currentIntervalStartingTime = new DateTimeZone(soundRecordingParametervalue.EndTime);
											currentIntervalStartingTime.DateTime = currentIntervalStartingTime.DateTime.AddMilliseconds(100);
											writeState = WriteStates.PendingWrite;
										}

									}
									else if (soundRecordingParametervalue.StartTime.DateTime > modifiedStartTime.DateTime)
									{
										currentIntervalStartingTime = new DateTimeZone(modifiedStartTime);

										if (soundRecordingParametervalue.EndTime.DateTime < stop.DateTime)
										{
											currentIntervalEndTime = new DateTimeZone(soundRecordingParametervalue.StartTime);
											// Gaps stop 100 ms before a marker starts and begin
											// 100 ms after it ends, so saved spans never touch
											// existing recordings.
											currentIntervalEndTime.DateTime = currentIntervalEndTime.DateTime.AddMilliseconds(-100);
											retVal = SoundDragSelect(currentIntervalStartingTime, currentIntervalEndTime);
											currentIntervalStartingTime = new DateTimeZone(soundRecordingParametervalue.EndTime);
											currentIntervalStartingTime.DateTime = currentIntervalStartingTime.DateTime.AddMilliseconds(100);

											writeState = WriteStates.PendingWrite;
										}
										else
										{
											// end marker later than stop
											currentIntervalEndTime = new DateTimeZone(soundRecordingParametervalue.StartTime);
											currentIntervalEndTime.DateTime = currentIntervalEndTime.DateTime.AddMilliseconds(-100);
											retVal = SoundDragSelect(currentIntervalStartingTime, currentIntervalEndTime);
											writeState = WriteStates.NoMoreToWrite;
										}
									}
									break;
								case WriteStates.PendingWrite:
									// While a gap is open, each marker that starts by the stop
									// closes the current gap and opens the next one after its end.
									if ((DateTime)soundRecordingParametervalue.StartTime <= stop.DateTime)
									{
										// marker start later than start
										currentIntervalEndTime = new DateTimeZone(soundRecordingParametervalue.StartTime);
										currentIntervalEndTime.DateTime = currentIntervalEndTime.DateTime.AddMilliseconds(-100);
										retVal = SoundDragSelect(currentIntervalStartingTime, currentIntervalEndTime);
										currentIntervalStartingTime = new DateTimeZone(soundRecordingParametervalue.EndTime);
										currentIntervalStartingTime.DateTime = currentIntervalStartingTime.DateTime.AddMilliseconds(100);
									}
									else
									{
										// The next marker lies beyond the stop, so the open gap
										// runs up to the stop and the search ends.
										retVal = SoundDragSelect(currentIntervalStartingTime, stop);
										writeState = WriteStates.NoMoreToWrite;
									}
									break;
							}

							// Once recording becomes active, every further write would be denied,
							// so the loop stops.
							if (retVal == DragSelectStatus.Denied_RecordingIsActive)
								writeState = WriteStates.NothingToWrite;

							// After the last marker, any gap still open, or a selection that no
							// marker touched, runs to the stop.
							if (recordIndex == toIndex)
							{
								if (writeState == WriteStates.SearchFirstRelevantMarker)
								{
									retVal = SoundDragSelect(modifiedStartTime, stop);
								}
								else if (writeState == WriteStates.PendingWrite)
								{
									retVal = SoundDragSelect(currentIntervalStartingTime, stop);
								}
							}
							// Others are terminal states.
							// do nothing more
						}
					}
					else
					{
						retVal = SoundDragSelect(modifiedStartTime, stop);
					}

					// stopDateTimeZone only moves forward, so a later pre-recording does not reach
					// back into the span just saved.
					if (stopDateTimeZone.DateTime < stop.DateTime)
						stopDateTimeZone = new DateTimeZone(stop);
				}
			}
			finally
			{
				criticalSection.Leave();
			}

			return retVal;
		}

		#region public GetActiveEvent

		/// <summary>
		/// Method to test whether a certain sound recording event is active or not
		/// </summary>
		/// <param name="eventNo"></param>
		/// <returns></returns>
		public bool GetActiveEvent(int eventNo)
		{
			bool retVal;

			lock (eventLock)
				retVal = soundRecordingEventMask.Get(eventNo);

			return retVal;
		}

		#endregion
		/// <summary>
		/// Gets the get first event.
		/// </summary>
		/// <returns></returns>
		public SoundRecordingMode GetFirstEvent()
		{
			return firstEvent;
		}

		/// <summary>
		/// Gets the get last event.
		/// </summary>
		/// <returns></returns>
		public SoundRecordingMode GetLastEvent()
		{
			return lastEvent;
		}

		/// <summary>
		/// Sets the event active.
		/// </summary>
		/// <param name="callersMode">The callers mode.</param>
		/// <param name="on">if set to <c>true</c> [on].</param>
		/// <returns></returns>
		public DateTimeZone SetActiveEvent(SoundRecordingMode callersMode, bool on)
		{
			DateTimeZone stopTime = new DateTimeZone(DateTime.MinValue);
			int eventNo = (int)callersMode;	// Convert from soundrecording mode to Event number

			try
			{
				criticalSection.Enter();

				bool isCurrentlyActive = GetActiveEvent(eventNo);

				// In combined mode every source may set its own bit; otherwise only the active
				// mode's source counts.
				if (recordingMode == callersMode || recordingMode == SoundRecordingMode.TriggerInput)
				{
					lock (eventLock)
						soundRecordingEventMask.Set(eventNo, on);
					if (stateMachine.CurrentState == RecordingStates.Recording)
					{
						if (on)
						{
							// Only a new activation resets the limits; repeating an active event
							// does not extend them.
							if (!isCurrentlyActive)
								ResetMinMax();
							stopTime = new DateTimeZone(currentDateTimeZone);
						}
						else
						{
							// Recording stops only when the last active event turns off; its
							// source is kept for the post-time rules.
							if (NoActiveEvents())               // Log the last even as the one turning off the recording
							{
								firstEvent = SoundRecordingMode.Off;
								lastEvent = callersMode;

								// turn off recording
								recording(false);
							}

							// When using events only the stoptime is adjusted one step forward
							// to provide a correct markerdata from the sound markerparameter.
							stopTime = new DateTimeZone(currentDateTimeZone.DateTime.AddMilliseconds(1000));
						}
					}
					else // Non-Recording
					{
						if (on)
						{
							// A new start is refused once the maximum is used up, until the
							// counter has been cleared.
							if (maxSecondsLeft == int.MinValue || maxSecondsLeft > 0) // Figure out when the event shall be made
							{
								firstEvent = callersMode;
								lastEvent = SoundRecordingMode.Off;

								// turn on recording
								recording(true);
								stopTime = new DateTimeZone(startDateTimeZone);
							}
						}
						else
						{
							stopTime = new DateTimeZone(currentDateTimeZone);
						}

					}
				}
			}
			finally { criticalSection.Leave(); }

			return stopTime;
		}

		/// <summary>
		/// Noes the active events.
		/// </summary>
		/// <returns></returns>
		public bool NoActiveEvents()
		{
			// True only when no bit in the mask is set, including with an empty mask.
			int i = 0, eventEnd = 0;
			bool retVal = false;

			lock (eventLock)
			{
				eventEnd = soundRecordingEventMask.Length;
				for (; (i < eventEnd); i++)                 // (See if no flags are set
					if (soundRecordingEventMask.Get(i))	// End loop if one flag is set
						break;
			}

			if (i >= eventEnd)
				retVal = true;

			return retVal;
		}

		/// <summary>
		/// Stops the active events.
		/// </summary>
		private void StopActiveEvents()
		{
			lock (eventLock)
				soundRecordingEventMask.SetAll(false);
		}


		/// <summary>
		/// Gets a value indicating whether recording is on.
		/// </summary>
		/// <value><c>true</c> if recording is on; otherwise, <c>false</c>.</value>
		public bool RecordingIsOn
		{
			get
			{
				return (stateMachine.CurrentState == RecordingStates.Recording);
			}
		}

		/// <summary>
		/// Sets the RecordingMode.
		/// </summary>
		/// <value>The recording mode.</value>
		public SoundRecordingMode RecordingMode
		{
			set
			{
				try
				{
					criticalSection.Enter();
					recordingMode = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Gets the rec state machine.
		/// </summary>
		/// <value>The rec state machine.</value>
		public SoundRecordingStateMachine RecStateMachine
		{
			get
			{
				try
				{
					criticalSection.Enter();
					return stateMachine;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the MinimumRecordingSeconds.
		/// </summary>
		/// <value>The minimum recording seconds.</value>
		public int MinimumRecordingSeconds
		{
			set
			{
				try
				{
					criticalSection.Enter();
					minRecordingSeconds = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the MaximumRecordingSeconds.
		/// </summary>
		/// <value>The maximum recording seconds.</value>
		public int MaximumRecordingSeconds
		{
			set
			{
				try
				{
					criticalSection.Enter();
					maxRecordingSeconds = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether [max duration exhausted].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [max duration exhausted]; otherwise, <c>false</c>.
		/// </value>
		public bool MaxDurationExhausted
		{
			get
			{
				return (maxSecondsLeft != int.MinValue) && !(maxSecondsLeft > 0);
			}
		}

		/// <summary>
		/// Sets the PreRecordingSeconds.
		/// </summary>
		/// <value>The pre recording seconds.</value>
		public int PreRecordingSeconds
		{
			set
			{
				try
				{
					criticalSection.Enter();
					preRecordingSeconds = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the PostRecordingSeconds.
		/// </summary>
		/// <value>The post recording seconds.</value>
		public int PostRecordingSeconds
		{
			set
			{
				try
				{
					criticalSection.Enter();
					postRecordingSeconds = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the PostRecordingOffset.
		/// </summary>
		/// <value>The post recording offset.</value>
		public int PostRecordingOffset
		{
			set
			{
				try
				{
					criticalSection.Enter();
					postRecordingOffset = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the TriggerStartDuration.
		/// </summary>
		/// <value>The trigger start duration.</value>
		public int[] TriggerStartDuration
		{
			set
			{
				try
				{
					criticalSection.Enter();
					triggerStartDuration = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the TriggerStopDuration.
		/// </summary>
		/// <value>The trigger stop duration.</value>
		public int[] TriggerStopDuration
		{
			set
			{
				try
				{
					criticalSection.Enter();
					triggerStopDuration = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}

		/// <summary>
		/// Sets the ViewFinderMode.
		/// </summary>
		/// <value>The view finder mode.</value>
		public bool ViewFinderMode
		{
			set
			{
				try
				{
					criticalSection.Enter();
					viewFinderMode = value;
				}
				finally
				{
					criticalSection.Leave();
				}
			}
		}
		#region IDisposable Members

		/// <summary>
		/// Destructor
		/// </summary>
		~SoundRecordingBlock()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			this.Dispose(true);
		}

		/// <summary>
		/// Dispose pattern method
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(Boolean disposing)
		{
			// The disposed flag makes a second Dispose do nothing; a finalizer pass only marks the
			// object disposed.
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						// Unregister event handlers
						this.stateMachine.RecordingControl-= this.ExecuteActions;

						// Dispose objects
						this.recordingCommandInstance.Dispose();

						// Dereference and set to null
						this.recordingCommandInstance = null;
						this.soundDoneEvent.Close();
						this.soundDoneEvent = null;
						this.triggedInput = null;
						this.timerTriggerInput = null;
						this.model = null;
						this.measurementMachine = null;
						this.frontEnd = null;
					}
				}
				this.disposed = true;
			}
		}
		#endregion

	}
	#endregion
}
