/*
 * Detects noise events on one measurement channel and builds their results. Each Compute call
 * picks a trigger level from the channel's weighted Leq, Lmax and spectrum inputs. It then runs an
 * Idle → Trigged → Stopping state machine that stores one level and one spectrum per update
 * period. When an event ends, FinalDataProcessing fills the shared EventDataInOut with compressed
 * samples, spectra, maxima, SEL, Leq and T10 values. Samples outside events feed a background
 * dose, and an hourly event Leq and background Leq are published when the one-hour input reports
 * end of data. The inputs must be set through the property setters before the first Compute.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	
	#region DataClasses

	/// <summary>
	/// Carries the event detector's settings in and its results out; one instance is owned by
	/// EventData and rewritten in place after each event or hour.
	/// </summary>
	public class EventDataInOut
	{
		
		// =============================  IN PUTS  =============================
		public short							minDuration;
		/// <summary>
		/// Duration settings are in seconds; EventData turns them into sample counts by multiplying
		/// by samples per second.
		/// </summary>
		public short							maxDuration;
		public short							endDuration;
		public float							setl;
		public EventTriggerType					triggerType;

		// ============================  OUT PUTS  =============================
		public short							noSamples;
		/// <summary>
		/// Number of update periods combined into each entry of samples, so that at most 100
		/// compressed entries follow the pre-trigger entry.
		/// </summary>
		public short							compressionFactor;
		/// <summary>
		/// Index 0 holds the level just before the trigger and indexes 1 to noSamples hold the
		/// compressed event levels, in tenths of a dB.
		/// </summary>
		public short[]							samples;

		// These fields must be valid in the event of endOfOneHourData = true
		public bool								endOfOneHourData;
		/// <summary>
		/// Per-band average spectrum of the event, in tenths of a dB.
		/// </summary>
		public short[]							cpbLeq;
		public float							epnl;
		public float							sel;
		public float							leq;
		public float							lieq;
		public float							leq2;
		public float							leq2_1;
		public DateTime							splMaxTime;
		public float							splMax;
		public DateTime							leqMaxTime;
		public float							leqMax;
		public short							t10Duration;
		public float							selT10;
		public float							leqEvent;
		public float							leqBackground;

		// These fields must be valid in the event of endOfData = true
		public DateTime							startTime;
		public DateTime							stopTime;
		public bool								endOfData;
		/// <summary>
		/// A single-element array whose state lasts only one Compute period, because Compute sets
		/// it back to Idle at the start of every call.
		/// </summary>
		public NMTSoundRecording.SoundTriggerType[]	soundTrigger;
		public bool								halfSecond;
		/// <summary>
		/// Count of levels in eventLevels after the pre-trigger level at index 0.
		/// </summary>
		public short							noEventLevels;
		public short[]							eventLevels;
		public short							noEventSpectra;
		public short[,] 						eventSpectra;

		/// <summary>
		/// Weather values taken at the moment of the highest SPL, scaled by 100 and truncated to
		/// int after rounding to two decimals.
		/// </summary>
		public int							windSpeed_centiMeterPrSec;
		public int							windDirection_centiDeg;
		public int							temperature_centiCelcius;
		public int							humidity_centiPercent;

		public float							windSpeed_MeterPrSec;
		public float							maxWindSpeed_MeterPrSec;


		/// <summary>
		/// Sizes the per-event arrays through Initialize, then allocates the fixed 101-entry
		/// samples array and the single sound-trigger slot.
		/// </summary>
		public EventDataInOut(int maxEventCount, int maxNoFrequencies)
		{
			Initialize(maxEventCount, maxNoFrequencies);
			// Matches the 100-entry cap enforced by the compression in CalculateSamples.
			samples		= new short[101];	// Max 100 levels + 1 for nothing before trigger
			soundTrigger		= new NMTSoundRecording.SoundTriggerType[1];
		}

		/// <summary>
		/// Called again whenever the sample rate or the frequency axis changes; it replaces the
		/// arrays, so earlier contents are lost.
		/// </summary>
		public void Initialize(int maxEventCount, int maxNoFrequencies)
		{
			cpbLeq 		= new short[maxNoFrequencies];
			// Row or element 0 holds the pre-trigger value, so an event of maxEventCount periods
			// fills indexes 1 to maxEventCount.
			eventLevels 	= new short[maxEventCount+1];			// One more to save level before trigger
			eventSpectra 	= new short[maxEventCount+1, maxNoFrequencies];	// One more to save spectrum before trigger
		}
	}
	#endregion

	/// <summary>
	/// Per-channel event detector and evaluator driven by CommandHandler; it is also disposable and
	/// drops its references to inputs and collaborators on Dispose.
	/// </summary>
	public class EventData : IDisposable
	{
		/// <summary>
		/// Idle waits for the trigger level to reach setl, Trigged records while the level stays at
		/// or above it, and Stopping records the tail after the level has fallen.
		/// </summary>
		private enum EventState { Idle, Trigged, Stopping };

		/// <summary>
		/// Matches the 101-entry samples array in EventDataInOut; Reset clears indexes 1 to 100.
		/// </summary>
		private const int			maxNoEvents	=	101;	// Maximum number of level saved for Evaluation and Spectrum
		/// <summary>
		/// In seconds; the MaxDuration setter clamps to this, and at 2 samples per second it sizes
		/// the per-event arrays to 360 periods.
		/// </summary>
		private const short		maxDuration =	180;	// Max. allowed triggered time (sec)

		protected	bool	disposed = false;
		private	TChannels	channel;
		private IModel			model;
		private IMeasurementMachine	measurementMachine;
		private	FrontendBase	frontEnd;
		private	bool			running;

		private	FreqWeight		frequencyWeighting;
		private	FreqWeight		frequencyWeighting2;
		private	TimeWeight		timeWeighting;
		private	int				weightingIndex;
		private	int				weightingIndex2;

		/// <summary>
		/// Set when the second weighting drives the trigger, so CalculateSelLeqTg can keep leq2_1
		/// as the second weighting minus the first.
		/// </summary>
		private bool			revertedLeqOrder;
		private bool			fullOctave;
		private bool			allEventSpectra;
		private int				maxEventCount;
		private	int				maxNoFrequencies = 33;
		private int				samplesPerSecond;

		private	EventState		state;
		private	int				count;
		/// <summary>
		/// Duration limits expressed in update periods, for example 2 s × 2 samples/s gives 4.
		/// </summary>
		private	int				minDurationCount;
		private	int				maxDurationCount;
		private	int				endDurationCount;
		/// <summary>
		/// Number of recorded periods in the part of the event at or above setl; the tail after it
		/// is excluded from SEL, Leq and spectrum averages.
		/// </summary>
		private	int				tgCount;

		/// <summary>
		/// Trigger threshold in hundredths of a dB, which is the unit of all level inputs.
		/// </summary>
		private	short			setl;

		/// <summary>
		/// Background and event sample counters and doses accumulate over one hour and are cleared
		/// by ResetHour.
		/// </summary>
		private	short			countEvent;
		private	short			countBackground;
		private	short			countEventTemp;

		private	short			oldLevel;
		/// <summary>
		/// Last trigger level and spectrum seen before the trigger; they become entry 0 of the
		/// event samples and spectra.
		/// </summary>
		private	short			levelBeforeTrigger;
		private	short[]			oldSpectrum;
		private	short[]			spectrumBeforeTrigger;

		// Temporary variables used in the compute methods
		private	int				maxSplIndex;
		/// <summary>
		/// Indexes of the highest Leq and SPL within the current event, kept by
		/// GetMaxAndWeatherData.
		/// </summary>
		private	int				maxLeqIndex;

		private short			maxSpl;
		private short			maxLeq;
		private float			maxWindSpeed;

		/// <summary>
		/// eventTempDose sums the current event's samples until the event is classified, after
		/// which the sum goes into eventDose or backgroundDose.
		/// </summary>
		private	double			eventDose;
		private	double			eventTempDose;
		private	double			backgroundDose;

		private short[]			eventLeq;
		private short[]			eventLIeq;
		private short[]			eventLeqOther;
		private short[]			eventSpl;
		private short[,] 		eventCpbLeq;
		/// <summary>
		/// One-second Leq values built by CalculateMax at 2 samples per second and read by
		/// CalculateSELT10.
		/// </summary>
		private short[]			eventLeq1s;

		private	short[]			leqInput;
		private	short[]			lieqInput;
		private	short[]			lmaxInput;
		private	short[, ]		cpbLeqInput;
		private	CicDataInOut	cicInputs;

		private	OneHourDataInOut	oneHourInputs;
		private	OneMinuteDataInOut	outMinuteInputs;

		private	WeatherHandler		weatherHandler;
		private	EventDataInOut		outputs;


		#region Properties

		/// <summary>
		/// Keeps only this channel's row of each frontend output, so Compute reads plain
		/// per-channel arrays.
		/// </summary>
		public OutputsCPB FrontendInputs
		{
			set
			{
				leqInput 	= value.LeqOutput[(int)channel];
				lieqInput 	= value.LimOutput[(int)channel];
				lmaxInput 	= value.LMaxOutput[(int)channel];
				cpbLeqInput	= value.CpbLeqOutput[(int)channel];
			}
		}

		public CicDataInOut CicInputs
		{
			set
			{
				cicInputs = value;
			}
		}

		public OneHourDataInOut OneHourInputs
		{
			set
			{
				oneHourInputs = value;
			}
		}

		public OneMinuteDataInOut OneMinuteData
		{
			set
			{
				outMinuteInputs = value;
			}
		}

		public EventDataInOut Outputs
		{
			get
			{
				return outputs;
			}
		}

		public FrontendBase FrontEnd
		{
           set
            {
                  frontEnd = value;
            }
		}

		public FreqWeight FrequencyWeighting
		{
			set
			{
				frequencyWeighting = value;
				WeightingIndex();
			}
		}

		/// <summary>
		/// NoFreqWeight is replaced by A, so the second weighting always names a valid input
		/// column.
		/// </summary>
		public FreqWeight FrequencyWeighting2
		{
			set
			{
			 	if(value != FreqWeight.NoFreqWeight)
				{
					frequencyWeighting2	= value;
				}
				else
				{
					frequencyWeighting2	= FreqWeight.A;
				}
				WeightingIndex();
			}
		}

		public TimeWeight TimeWeighting
		{
			set
			{
				timeWeighting = value;
				WeightingIndex();
			}
		}

		/// <summary>
		/// Recomputes all duration counts from the stored second values and resizes the output
		/// arrays, so the durations may be set before or after the rate.
		/// </summary>
		public int SamplesPerSecond
		{
			set
			{
				samplesPerSecond	= value;

				minDurationCount	= outputs.minDuration * samplesPerSecond;
				maxDurationCount	= outputs.maxDuration * samplesPerSecond;
				endDurationCount	= outputs.endDuration * samplesPerSecond;

				maxEventCount		= maxDuration * samplesPerSecond;

				outputs.Initialize(maxEventCount, maxNoFrequencies);
			}
		}

		public short MinDuration
		{
			set
			{
				outputs.minDuration = value;
				minDurationCount	= outputs.minDuration * samplesPerSecond;
			}
		}

		/// <summary>
		/// For example a request of 300 s is stored as 180 s.
		/// </summary>
		public short MaxDuration
		{
			set
			{
				outputs.maxDuration = Math.Min(value, maxDuration);
				maxDurationCount	= outputs.maxDuration * samplesPerSecond;
			}
		}

		public short EndDuration
		{
			set
			{
				outputs.endDuration = value;
				endDurationCount	= outputs.endDuration * samplesPerSecond;
			}
		}

		/// <summary>
		/// Acts only on a change: 65.5 becomes 6550, and the remembered pre-trigger level and
		/// spectrum are zeroed so values from the old threshold are not used.
		/// </summary>
		public float Setl
		{
			set
			{
				if(outputs.setl != value)
				{
					outputs.setl	= value;
					setl 			= (short)(value * 100.0f);
					oldLevel		= 0;
					for(int n = 0; n < maxNoFrequencies; n++)
					{
						oldSpectrum[n]	= 0;
					}
				}
			}
		}

		public EventTriggerType TriggerType
		{
			set
			{
				outputs.triggerType = value;
			}
		}

		public bool AllEventSpectra
		{
			set
			{
				allEventSpectra = value;
			}
		}

		/// <summary>
		/// The getter reports whether an event is in progress, while the setter only stores the run
		/// request that Compute checks.
		/// </summary>
		public bool Running
		{
			get
			{
				return state != EventState.Idle;
			}
			set
			{
				running = value;
			}
		}

		public bool SetupAllowed
		{
			get
			{
				return state == EventState.Idle;
			}
		}

		#endregion	// Properties

		/// <summary>
		/// Constructor
		/// </summary>
		public EventData(TChannels channel, IModel model, IMeasurementMachine measurementMachine)
		{
			// MeasurementMachine is expected to be a MeasurementMachineNMT; a null machine leaves
			// weatherHandler null and skips all clock reads.
			this.channel	= channel;
			this.model		= model;
			this.measurementMachine	= measurementMachine;
			// The weather handler is read once here; a later change in the machine is not picked
			// up.
			if(measurementMachine != null)
				weatherHandler	= ((MeasurementMachineNMT)measurementMachine).WeatherHandler;
			
			running 		= false;
			frequencyWeighting	= FreqWeight.A;
			frequencyWeighting	= FreqWeight.C;
			timeWeighting	= 0;
            WeightingIndex();

			// Defaults give 2 samples per second and a 360-period event buffer for the 180 s
			// limit.
			samplesPerSecond = 2;
			maxEventCount	= maxDuration * samplesPerSecond;

			allEventSpectra	= true;

			oldSpectrum		= new short[maxNoFrequencies];
			spectrumBeforeTrigger	= new short[maxNoFrequencies];
			eventLeq 		= new short[maxEventCount];
			eventLIeq		= new short[maxEventCount];
			eventLeqOther	= new short[maxEventCount];
			eventSpl		= new short[maxEventCount];
			eventCpbLeq 	= new short[maxEventCount, maxNoFrequencies];

			// Outputs and all arrays must exist before Reset, which writes into them.
			outputs			= new EventDataInOut(maxEventCount, maxNoFrequencies);
			Reset();

			// Defaults: a 2 s minimum, the 180 s maximum and a 2 s end duration, converted to 4,
			// 360 and 4 periods.
			outputs.minDuration = 2;
			outputs.maxDuration = maxDuration;
			outputs.endDuration = 2;
			minDurationCount	= outputs.minDuration * samplesPerSecond;
			maxDurationCount	= outputs.maxDuration * samplesPerSecond;
			endDurationCount	= outputs.endDuration * samplesPerSecond;
			// A threshold of 200 becomes 20000 in hundredths of a dB.
			outputs.setl		= 200;
			setl 			= (short)(outputs.setl * 100.0f);
			outputs.triggerType = EventTriggerType.Leq;
			outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Idle;
		}
		
		/// <summary>
		/// Receives and processes Commands from the BasicEnv class
		/// </summary>
		/// <param name="command">The Command the Function is asked to execute</param>
		/// <param name="data">Accompanying data</param>
		public void CommandHandler(CommandType command, object data)
		{
			// Start and Stop both clear the current event, Compute runs only for Timer3 ticks, and
			// AxisDescriptor resizes the spectrum outputs.
			switch (command)
			{
				case CommandType.Start:
					// Reset does not touch running, so Start sets the flag first and Stop leaves
					// it as it is.
					running = true;	// true request to run, me same time reset for a new one
					Reset();
					break;
				
				case CommandType.Stop:
					Reset();
					break;

				case CommandType.Compute:
					// The data object must be a FrontendBase.Timers value here; other timers are
					// ignored.
					if((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}
					break;

				case CommandType.AxisDescriptor:
					AxisDescriptor axis = (AxisDescriptor)data;
					// An axis step of 1 marks a full-octave spectrum, which skips the EPNL
					// calculation.
					fullOctave = (axis.Delta == 1);
					maxNoFrequencies = axis.Count;
					outputs.Initialize(maxEventCount, maxNoFrequencies);
					break;
			}
		}

		/// <summary>
		/// Reset function, use before starting new function.
		/// </summary>
		private void Reset()
		{
			// Returns to Idle and clears every per-event value; hourly doses are kept.
			outputs.endOfOneHourData			= false;
			outputs.noSamples					= 0;
			outputs.compressionFactor			= 1;
			// Starts at 1, so the pre-trigger entry samples[0] keeps its last value.
			for(int n = 1; n < maxNoEvents; n++)
			{
				outputs.samples[n]				= 0;
			}
			for(int n = 0; n < maxNoFrequencies; n++)
			{
				outputs.cpbLeq[n]				= 0;
			}
			outputs.epnl						= float.MinValue;
			outputs.sel							= float.MinValue;
			outputs.leq							= float.MinValue;
			outputs.lieq						= float.MinValue;
			outputs.leq2						= float.MinValue;
			outputs.splMaxTime					= new DateTime(0);
			outputs.splMax						= float.MinValue;
			outputs.leqMaxTime					= new DateTime(0);
			outputs.leqMax						= float.MinValue;
			outputs.t10Duration					= 0;
			outputs.selT10						= float.MinValue;
            if (measurementMachine != null)
                outputs.startTime = ((MeasurementMachineNMT)measurementMachine).CurrentTime;
			outputs.endOfData					= false;
			count								= 0;
			// Clears all rows of the event buffers, whose length was fixed in the constructor.
			for(int n = 0; n < eventCpbLeq.GetLength(0); n++)
			{
				for(int m = 0; m < maxNoFrequencies; m++)
				{
					eventCpbLeq[n, m]			= 0;
				}
				eventLeq[n]						= 0;
				eventLIeq[n]					= 0;
				eventLeqOther[n]				= 0;
				eventSpl[n]						= 0;
			}
			// The event icon parameter is cleared only when a model is attached.
			state								= EventState.Idle;
			if(model != null)
				model.OutputParameters["EventIcon"].Value = false;
		}

		/// <summary>
		/// Clears the hourly accumulators after a completed hour has been published.
		/// </summary>
		private void ResetHour()
		{
			eventDose					= 0.0;
			backgroundDose				= 0.0;
			countEvent					= 0;
			countBackground				= 0;
			outputs.leqEvent			= 0.0f;
			outputs.leqBackground		= 0.0f;
			outputs.endOfOneHourData	= false;
		}

		/// <summary>
		/// Computes data.
		/// </summary>
		private void Compute()
		{
			// A trigger or stop notice is visible for exactly one period before it returns to Idle
			// here.
			outputs.soundTrigger[0]		= NMTSoundRecording.SoundTriggerType.Idle;
			// Results flagged on the previous call stay valid for one period; they are cleared
			// here before new data is processed.
			if(outputs.endOfOneHourData)
			{
				ResetHour();
			}

			if(outputs.endOfData)
			{
				Reset();
			}

			if(running)
			{
				// All inputs are in hundredths of a dB; the Leq and Lieq columns are chosen by
				// frequency weighting, the Lmax column by weightingIndex.
				short leq			= leqInput[(int)frequencyWeighting];
				short lieq			= lieqInput[(int)frequencyWeighting];
				short leqOther		= leqInput[(int)frequencyWeighting2];
				short lmax			= lmaxInput[weightingIndex];
				short lmax2			= lmaxInput[weightingIndex2];
				short trigLevel		= short.MinValue;
				short eventLeq		= short.MinValue;
				short eventLeqOther	= short.MinValue;

				// Spl and Leq trigger on the first weighting, Spl2 and Leq2 on the second, and the
				// latter two swap the primary and other Leq.
				switch(outputs.triggerType)
				{
					case 	EventTriggerType.Spl:

						trigLevel	= lmax;
						eventLeq	= leq;
						eventLeqOther= leqOther;
						revertedLeqOrder = false;
						break;
					
					case 	EventTriggerType.Leq:
		
						trigLevel	= leq;
						eventLeq	= leq;
						eventLeqOther= leqOther;
						revertedLeqOrder = false;
						break;
		
					case 	EventTriggerType.Spl2:
		
						trigLevel	= lmax2;
						eventLeq	= leqOther;
						eventLeqOther= leq;
						revertedLeqOrder = true;
						break;
		
					case 	EventTriggerType.Leq2:
		
						trigLevel	= leqOther;
						eventLeq	= leqOther;
						eventLeqOther= leq;
						revertedLeqOrder = true;
						break;
				}

				#region SwitchEventState
				switch(state)
				{
					case EventState.Idle:
					{
						// A new event can start only while the CIC input is not running.
						if(!cicInputs.running && (trigLevel >= setl))
						{
							for(int m = 0; m < maxNoFrequencies; m++)
							{
								eventCpbLeq[0, m]	= cpbLeqInput[0, m];
							}
							
							this.eventLeq[0]		= eventLeq;
							this.eventLIeq[0]		= lieq;
							this.eventLeqOther[0]	= eventLeqOther;
							this.eventSpl[0]		= lmax;
							maxSpl					= lmax;
							maxWindSpeed			= -1;
							maxLeq					= eventLeq;
							GetMaxAndWeatherData(count, lmax, eventLeq);
							count++;

							// The dose restarts with the first sample rather than being added to,
							// so eventTempDose holds only the current event.
							eventTempDose			= DB100.FromdB100(eventLeq);
							countEventTemp 			= 1;
							if(measurementMachine != null)	// not not within Edit mode
								outputs.startTime	= ((MeasurementMachineNMT)measurementMachine).CurrentTime;
							outputs.soundTrigger[0]	= NMTSoundRecording.SoundTriggerType.Trigged;
							// Saves the level and spectrum seen in the previous period, before
							// this sample went over the threshold.
							levelBeforeTrigger		= oldLevel;
							for(int m = 0; m < maxNoFrequencies; m++)
							{
								spectrumBeforeTrigger[m]	= oldSpectrum[m];
							}
							state 					= EventState.Trigged;
							if(model != null)
								model.OutputParameters["EventIcon"].Value = true;
						}
						else
						{
							// Below-threshold periods count toward the background only while CIC
							// is not running.
							if(!cicInputs.running)
							{
								backgroundDose 			+= DB100.FromdB100(eventLeq);
								countBackground++;
							}
						}
						break;
					}
					case EventState.Trigged:
					{
						// The first period below the threshold decides whether the event lasted
						// long enough to keep.
						if(trigLevel < setl)
						{
							// With minDurationCount 4, a level that drops during the third period
							// gives count 3, so the event is discarded.
							if(count < minDurationCount)
							{
								// Reset runs before the doses are moved, because it clears the
								// event arrays but keeps the hourly sums.
								Reset();
								backgroundDose+= 
									DB100.FromdB100(eventLeq) + eventTempDose;
								countBackground	+= (short)(1 + countEventTemp);
								outputs.soundTrigger[0]	= NMTSoundRecording.SoundTriggerType.StoppedNoFile;
							}
							else
							{
								// tgCount records the number of above-threshold periods before
								// this first below-threshold sample is stored.
								tgCount = count;
								for(int m = 0; m < maxNoFrequencies; m++)
								{
									eventCpbLeq[count, m]	= cpbLeqInput[0, m];
								}
								this.eventLeq[count]		= eventLeq;
								this.eventLIeq[count]		= lieq;
								this.eventLeqOther[count]	= eventLeqOther;
								this.eventSpl[count]		= lmax;
								GetMaxAndWeatherData(count, lmax, eventLeq);
								count++;

								eventTempDose		+= DB100.FromdB100(eventLeq);
								countEventTemp++;
								if(count >= maxDurationCount)
								{
									MaxDurationReached(eventLeq);
								}
								else if(endDurationCount <= 1)
								{
									// An end duration of one period or less ends the event on the
									// first period below the threshold.
									EndDurationReached(eventLeq);
								}
								else
								{
									// From here on the tail is recorded until endDurationCount
									// periods have passed since tgCount.
									state 				= EventState.Stopping;
								}
							}
						}
						else
						{
							for(int m = 0; m < maxNoFrequencies; m++)
							{
								eventCpbLeq[count, m]	= cpbLeqInput[0, m];
							}
							this.eventLeq[count]		= eventLeq;
							this.eventLIeq[count]		= lieq;
							this.eventLeqOther[count]	= eventLeqOther;
							this.eventSpl[count]		= lmax;
							GetMaxAndWeatherData(count, lmax, eventLeq);
							count++;

							eventTempDose			+= DB100.FromdB100(eventLeq);
							countEventTemp++;
							if(count >= maxDurationCount)
							{
								MaxDurationReached(eventLeq);
							}
						}
						break;
					}
					case EventState.Stopping:
					{
						// A return above the threshold resumes Trigged, and tgCount is set again
						// at the next drop.
						if(trigLevel >= setl)
						{				
							for(int m = 0; m < maxNoFrequencies; m++)
							{
								eventCpbLeq[count, m]	= cpbLeqInput[0, m];
							}
							this.eventLeq[count]			= eventLeq;
							this.eventLIeq[count]			= lieq;
							this.eventLeqOther[count]		= eventLeqOther;
							this.eventSpl[count]			= lmax;
							GetMaxAndWeatherData(count, lmax, eventLeq);
							count++;

							eventTempDose					+= DB100.FromdB100(eventLeq);
							countEventTemp++;
							if(count >= maxDurationCount)
							{
								MaxDurationReached(eventLeq);
							}
							else
							{
								// The maximum duration is checked first, so a long event ends
								// there even while it is still rising again.
								state						= EventState.Trigged;
							}
						}
						else
						{
							for(int m = 0; m < maxNoFrequencies; m++)
							{
								eventCpbLeq[count, m]	= cpbLeqInput[0, m];
							}
							this.eventLeq[count]			= eventLeq;
							this.eventLIeq[count]			= lieq;
							this.eventLeqOther[count]		= eventLeqOther;
							this.eventSpl[count]			= lmax;
							GetMaxAndWeatherData(count, lmax, eventLeq);
							count++;

							eventTempDose			+= DB100.FromdB100(eventLeq);
							countEventTemp++;
							if(count >= maxDurationCount)
							{
								MaxDurationReached(eventLeq);
							}
							else if((count - tgCount) >= endDurationCount)
							{
								// With tgCount 10 and endDurationCount 4, the event ends when
								// count reaches 14, after four tail samples at indexes 10 to 13.
								EndDurationReached(eventLeq);
							}
						}
						break;
					}
				}
				#endregion			

				// Kept every running period, so a trigger can always report the level and spectrum
				// just before it.
				oldLevel		= trigLevel;
				for(int m = 0; m < maxNoFrequencies; m++)
				{
					oldSpectrum[m]	= cpbLeqInput[0, m];
				}
			}

			// The hour is closed even when not running; an event still in progress is counted by
			// how long it has lasted so far.
			if(oneHourInputs.endOfData)
			{
				if(state != EventState.Idle)
				{
                    // Check Minimum Duration
                    if(measurementMachine != null)
                    {
                        // An unfinished event shorter than the minimum duration is counted as
                        // background, otherwise as event.
                        if(((MeasurementMachineNMT)measurementMachine).CurrentTime - outputs.startTime < TimeSpan.FromSeconds(outputs.minDuration))
                        {
                            backgroundDose	+= eventTempDose;
                            countBackground	+= countEventTemp;
                        }
                        else
                        {
                            eventDose 		+= eventTempDose;
                            countEvent		+= countEventTemp;
                        }
                    }
                    else
                    {
                        eventDose 		+= eventTempDose;
                        countEvent		+= countEventTemp;
                    }
					eventTempDose 		= 0;
				}
				
				if(countBackground > 0)
				{
					// Background Leq is the average over background samples only.
					outputs.leqBackground 	= (float)(DB100.TodB100(backgroundDose / countBackground) / 100.0);
				}
				if(countEvent > 0)
				{
					// Event Leq spreads the event dose over a full hour of periods, for example
					// 3600 × 2 = 7200 at 2 samples per second.
					outputs.leqEvent		= (float)(DB100.TodB100(eventDose / (3600 * samplesPerSecond)) / 100.0);
				}
				outputs.endOfOneHourData	= true;
			}
		}

		/// <summary>
		/// Ends an event that hit the length limit; setting tgCount to maxDurationCount makes every
		/// recorded period count as above threshold.
		/// </summary>
		private void MaxDurationReached(short leq)
		{
			// This also removes the extra tail period from the totals computed in
			// FinalDataProcessing.
			tgCount							= maxDurationCount;
			FinalDataProcessing();

			outputs.soundTrigger[0]			= NMTSoundRecording.SoundTriggerType.StoppedByEvent;
			state 							= EventState.Idle;
			if(model != null)
				model.OutputParameters["EventIcon"].Value = false;
		}

		/// <summary>
		/// Ends an event after its tail; the sample of this period also goes into the background
		/// dose.
		/// </summary>
		private void EndDurationReached(short leq)
		{
			FinalDataProcessing();

			backgroundDose 					+= DB100.FromdB100(leq);
			countBackground++;
			outputs.soundTrigger[0]			= NMTSoundRecording.SoundTriggerType.StoppedByEvent;
			state 							= EventState.Idle;
			if(model != null)
				model.OutputParameters["EventIcon"].Value = false;
		}

		/// <summary>
		/// The order matters: CalculateSamples sets samples[0], which CalculateMax reads, and
		/// CalculateSELT10 needs leqMax and eventLeq1s from CalculateMax.
		/// </summary>
		private void FinalDataProcessing()
		{
			CalculateSamples();
			CalculateMax();
			CalculateSpectrum();
			CalculateSelLeqTg();
			CalculateSELT10();

			// The total includes the first below-threshold period unless the event was cut at the
			// maximum length.
			int totalDurationUpdatePeriods 	= tgCount + (tgCount == maxDurationCount ? 0 : 1);
			outputs.stopTime 				= outputs.startTime +
                                                new TimeSpan(totalDurationUpdatePeriods * TimeSpan.TicksPerMillisecond * 1000L / samplesPerSecond);
			outputs.endOfData				= true;
		}

		/// <summary>
		/// Compresses the event to at most 100 entries: SPL triggers keep the highest value of each
		/// block, Leq triggers keep the average.
		/// </summary>
		private	void CalculateSamples()
		{
			int totalDurationUpdatePeriods 	= tgCount + (tgCount == maxDurationCount ? 0 : 1);
			// For 251 periods the factor is 3, giving 83 full blocks and a last block of 2, so
			// noSamples is 84.
			short compressionFactor			= (short)Math.Ceiling(totalDurationUpdatePeriods / 100.0);
			short noLoops					= (short)(totalDurationUpdatePeriods / compressionFactor);

			outputs.noEventLevels			= (short)totalDurationUpdatePeriods;
			short lastLoop					= (short)(totalDurationUpdatePeriods % compressionFactor);

			// Levels are stored in tenths of a dB by dividing the hundredths by 10 and rounding.
			outputs.samples[0]				= (short)Math.Round(levelBeforeTrigger / 10.0);
			outputs.eventLevels[0]			= (short)Math.Round(levelBeforeTrigger / 10.0);

			outputs.halfSecond				= (samplesPerSecond == 2);
			
			// eventLevels always keeps every period uncompressed, taken from the same source array
			// that feeds samples.
			if((outputs.triggerType == EventTriggerType.Spl) ||
				(outputs.triggerType == EventTriggerType.Spl2))
			{
				for(int n = 0; n < outputs.noEventLevels; n++)
				{
					outputs.eventLevels[n + 1]	= (short)Math.Round(eventSpl[n] / 10.0);
				}

				// Each block starts from 0, so negative levels come out as 0.
				for(int n = 0; n < noLoops; n++)
				{
					outputs.samples[n + 1]		= 0;
					for(int m = 0; m < compressionFactor; m++)
					{
						outputs.samples[n + 1] 	= Math.Max(eventSpl[m + n*compressionFactor], outputs.samples[n + 1]);
					}
					outputs.samples[n + 1]		= (short)Math.Round(outputs.samples[n + 1] / 10.0);
				}

				// A shorter last block is averaged over its own length, lastLoop, and not over the
				// compression factor.
				if(lastLoop > 0)
				{
					outputs.samples[noLoops + 1]	= 0;
					for(int m = 0; m < lastLoop; m++)
					{
						outputs.samples[noLoops + 1] 	= Math.Max(eventSpl[m + noLoops*compressionFactor], outputs.samples[noLoops + 1]);
					}
					outputs.samples[noLoops + 1]			= (short)Math.Round(outputs.samples[noLoops + 1] / 10.0);
				}
			}
			else
			{
				for(int n = 0; n < outputs.noEventLevels; n++)
				{
					outputs.eventLevels[n + 1]	= (short)Math.Round(eventLeq[n] / 10.0);
				}
				// Leq blocks are averaged after DB100.FromdB100 conversion and then converted back
				// with DB100.TodB100.
				for(int n = 0; n < noLoops; n++)
				{
					double temp = 0.0;
					for(int m = 0; m < compressionFactor; m++)
					{
						temp				+=	DB100.FromdB100(eventLeq[m + n*compressionFactor]);
					}
					outputs.samples[n + 1]	= (short)Math.Round(DB100.TodB100(temp / compressionFactor) / 10.0);
				}
				if(lastLoop > 0)
				{
					double temp 			= 0.0;
					for(int m = 0; m < lastLoop; m++)
					{
						temp				+= DB100.FromdB100(eventLeq[m + noLoops*compressionFactor]);
					}
					outputs.samples[noLoops + 1]	= (short)Math.Round(DB100.TodB100(temp / lastLoop) / 10.0);
				}
			}
			outputs.compressionFactor = compressionFactor;
			// The count of entries after samples[0], including a partial last block.
			outputs.noSamples = (short)(lastLoop > 0 ? noLoops + 1 : noLoops);
		}

		/// <summary>
		/// Fills the event spectra, the averaged spectrum and the EPNL value, converting the stored
		/// rows to tenths of a dB in place.
		/// </summary>
		private void CalculateSpectrum()
		{
			if(tgCount > 0)
			{
				// With allEventSpectra the rows are the pre-trigger spectrum plus one per period;
				// otherwise there is a single row.
				outputs.noEventSpectra	= (short)(allEventSpectra ? (tgCount + (tgCount == maxDurationCount ? 0 : 1)) : 1);
				if(allEventSpectra)
				{
					for(int m = 0; m < maxNoFrequencies; m++)
					{
						outputs.eventSpectra[0, m] 	= (short)Math.Round(spectrumBeforeTrigger[m] / 10.0);
					}
					for(int n = 0; n < outputs.noEventSpectra; n++)
					{
						for(int m = 0; m < maxNoFrequencies; m++)
						{
							outputs.eventSpectra[n + 1, m] 	= (short)Math.Round(eventCpbLeq[n, m] / 10.0);
						}
					}
				}
				else
				{
					// The single spectrum is taken at the SPL peak for SPL triggers and at the Leq
					// peak for Leq triggers.
					bool splCase	=	(outputs.triggerType == EventTriggerType.Spl ||
						outputs.triggerType == EventTriggerType.Spl2);
					int peakIndex	=	splCase ? maxSplIndex : maxLeqIndex;
					for(int m = 0; m < maxNoFrequencies; m++)
					{
						outputs.eventSpectra[0, m]	= (short)Math.Round(eventCpbLeq[peakIndex, m] / 10.0);
					}
				}

				// The average spectrum uses only the tgCount above-threshold periods.
				double[] temp 				= new double[maxNoFrequencies];
				for(int m = 0; m < maxNoFrequencies; m++)
				{
					for(int n = 0; n < tgCount; n++)
					{
						temp[m] 			+= DB100.FromdB100(eventCpbLeq[n, m]);
						// Rows are overwritten with tenths of a dB after their linear value has
						// been summed, so the EPNL call below receives tenths.
						eventCpbLeq[n, m] 	= (short)Math.Round(eventCpbLeq[n, m] / 10.0);
					}
					outputs.cpbLeq[m]       = (short)Math.Round(DB100.TodB100(temp[m] / tgCount) / 10.0);
				}
				
			}

			#region EPNL calculations
			// A value of -1 stays in place for full-octave spectra.
			outputs.epnl 				= -1;
			if(!fullOctave)
			{
				Calculations.PNLT_EPNL epnl	= new Calculations.PNLT_EPNL();
				outputs.epnl				= epnl.GetEPNL(ref eventCpbLeq, (short)(tgCount - 1));
			}
			#endregion EPNL calculations
		}

		/// <summary>
		/// SEL, Leq, Lieq and the second-weighting Leq are computed over the above-threshold
		/// periods, and the event dose is added to the hourly totals.
		/// </summary>
		private void CalculateSelLeqTg()
		{
			// Calculate SEL and Tg
			double sumA;
			double sumB;
			double sumC;
			sumA = sumB = sumC = 0.0;

			for(int n = 0; n < tgCount; n++)
			{
				sumA += DB100.FromdB100(eventLeq[n]);
				sumB += DB100.FromdB100(eventLIeq[n]);
				sumC += DB100.FromdB100(eventLeqOther[n]);
			}

			// Dividing by samplesPerSecond weights each sample by its length in seconds, so SEL
			// grows with event duration.
			outputs.sel 	= (float)(DB100.TodB100(sumA / samplesPerSecond) / 100.0);
			if(tgCount > 0)
			{
				outputs.leq 	= (float)(DB100.TodB100(sumA / tgCount) / 100.0);
				outputs.lieq 	= (float)(DB100.TodB100(sumB / tgCount) / 100.0);
				outputs.leq2 	= (float)(DB100.TodB100(sumC / tgCount) / 100.0);
				// Either branch gives the second weighting minus the first, because the Spl2 and
				// Leq2 triggers swapped leq and leq2.
				if(!revertedLeqOrder)
				{
					outputs.leq2_1	= outputs.leq2 - outputs.leq;
				}
				else
				{
					outputs.leq2_1	= outputs.leq - outputs.leq2;
				}
			}
			// Only the above-threshold periods enter the hourly event dose; tail periods do not.
			eventDose		+= sumA;
			countEvent		+= (short)tgCount;
		}

		/// <summary>
		/// Converts the peak indexes into times and levels; at 2 samples per second the Leq maximum
		/// is found on one-second values.
		/// </summary>
		private void CalculateMax()
		{
			// Ticks are 10^7 per second, so index 7 at 2 samples per second lies 3.5 s after the
			// start.
			outputs.splMaxTime	= outputs.startTime + new TimeSpan((10000000L * maxSplIndex) / samplesPerSecond);
			outputs.splMax		= maxSpl;
			outputs.splMax		/= 100.0f;

			if(samplesPerSecond == 1)
			{
				outputs.leqMaxTime	= outputs.startTime + new TimeSpan((10000000L * maxLeqIndex) / samplesPerSecond);
				outputs.leqMax		= maxLeq;
				outputs.leqMax		/= 100.0f;
			}
			else
			{
				#region Calculate 1s Leq and find max

				int noLeq1s;
				DateTime startTime1s;

				// A start on a whole second pairs the half-second samples (0,1), (2,3) and so on.
				if(outputs.startTime.Millisecond == 0)
				{
					startTime1s = outputs.startTime;
					// An odd count of periods drops the last half-second sample.
					noLeq1s	 	= (short)(this.tgCount / 2);
					eventLeq1s 	= new short[noLeq1s];
					for(int n = 0; n < noLeq1s; n++)
					{
						eventLeq1s[n] = DB100.TodB100((DB100.FromdB100(eventLeq[2 * n])+
																			DB100.FromdB100(eventLeq[2 * n + 1])) / 2.0);
					}
				}
				else	// t0 had odd milliseconds
				{
					// The other branch assumes a half-second offset and shifts the one-second grid
					// back by 500 ms.
					startTime1s = outputs.startTime - new TimeSpan(5000000);	// minus 500 ms
					noLeq1s	 	= (short)(this.tgCount / 2);
					eventLeq1s 	= new short[noLeq1s];
					// The first second combines the pre-trigger level, taken back from tenths to
					// hundredths, with the first event sample, and later pairs are (1,2), (3,4)
					// and so on.
					eventLeq1s[0] = DB100.TodB100((DB100.FromdB100((short)(outputs.samples[0] * 10))+	// Use 1/2 sec sample from event analysis
																		DB100.FromdB100(eventLeq[0])) / 2.0);
					for(int n = 1; n < noLeq1s; n++)
					{
						eventLeq1s[n] = DB100.TodB100((DB100.FromdB100(eventLeq[2 * n - 1])+
																			DB100.FromdB100(eventLeq[2 * n])) / 2.0);
					}
				}

				short maxLeq1s 	= short.MinValue;
				int indexMaxLeq1s = 0;
				for(int n = 0; n < noLeq1s; n++)
				{
					if(eventLeq1s[n] > maxLeq1s)
					{
						maxLeq1s = eventLeq1s[n];
						indexMaxLeq1s = n;
					}
				}
				// Ties keep the earliest second because only a strictly greater value replaces the
				// maximum.
				outputs.leqMaxTime	= startTime1s + new TimeSpan(10000000L * indexMaxLeq1s);
				outputs.leqMax		= maxLeq1s;
				outputs.leqMax		/= 100.0f;
				#endregion Calculate 1s Leq and find max
			}
		}

		/// <summary>
		/// Sums the one-second values within 10 dB of the Leq maximum and reports that sum as a
		/// level, together with how many seconds it covers.
		/// </summary>
		private void CalculateSELT10()
		{
			// leqMax is stored in dB, so it is scaled back to hundredths to compare with the
			// buffers.
			float reducedMax 					= outputs.leqMax * 100.0f;
			int noValues, databufferDuration;
			short[] databuffer;

			if(samplesPerSecond == 1)
			{
				noValues = tgCount;				// Use 1/s values
				databuffer = eventLeq;
			}
			else
			{
				noValues = eventLeq1s.Length;
				databuffer = eventLeq1s;
			}

			double sumLeq10					= 0.0;
			databufferDuration				= 0;
 			for(int n = 0; n < noValues; n++)
			{
				// 1000 hundredths is 10 dB; with a maximum of 8000 only values above 7000 are
				// counted.
				if(databuffer[n] > (reducedMax - 1000))
				{
					sumLeq10				+= DB100.FromdB100(databuffer[n]);
					databufferDuration++;
				}
			}
			outputs.selT10	= (float)(DB100.TodB100(sumLeq10) / 100.0);
			outputs.t10Duration	= (short)databufferDuration;
		}

		/// <summary>
		/// Updates the running peaks with ties moving to the latest index, and takes a weather
		/// snapshot at each new SPL peak.
		/// </summary>
		private	void GetMaxAndWeatherData(int index, short spl, short leq)
		{
			if(leq >= maxLeq)
			{
				maxLeq 					= leq;
				maxLeqIndex				= index;
			}
			if(spl >= maxSpl)
			{
				maxSpl 					= spl;
				maxSplIndex 			= index;
				// Weather values are rounded to two decimals, scaled by 100 and cast to int.
				if(weatherHandler != null)
				{
					outputs.windSpeed_centiMeterPrSec  = (int)(Math.Round((double)weatherHandler.WindSpeed,2) * 100);
					outputs.windSpeed_MeterPrSec	   =       weatherHandler.WindSpeed;
					outputs.windDirection_centiDeg     = (int)(Math.Round((double)weatherHandler.WindDirection, 2) * 100);
					outputs.temperature_centiCelcius   = (int)(Math.Round((double)weatherHandler.Temperature, 2) * 100);
					outputs.humidity_centiPercent      = (int)(Math.Round((double)weatherHandler.Humidity, 2) * 100);
				}

			}

			// The maximum wind speed covers every recorded period; it was set to -1 at the
			// trigger, so the first reading always replaces it.
			if(weatherHandler != null)
			{
				if(weatherHandler.WindSpeed > maxWindSpeed)
				{
					maxWindSpeed                   = weatherHandler.WindSpeed;
					outputs.maxWindSpeed_MeterPrSec= maxWindSpeed;
				}	
			}
		}

		private	void WeightingIndex()
		{
			// Lmax columns are laid out three per frequency weighting, so frequency 1 with time 2
			// gives index 5.
			weightingIndex			= 3 * (int)frequencyWeighting + (int)timeWeighting;
			weightingIndex2			= 3 * (int)frequencyWeighting2 + (int)timeWeighting;
		}

		#region Implementation of IDisposable

		/// <summary>
		/// The finalizer only marks the object disposed and leaves the managed references alone.
		/// </summary>
		~EventData ()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		/// <summary>
		/// lock(this) with the disposed flag makes repeated calls harmless; only an explicit
		/// Dispose drops the input arrays and collaborators.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						leqInput		= null;
						lieqInput		= null;
						lmaxInput		= null;
						cpbLeqInput		= null;
						frontEnd		= null;
						measurementMachine = null;
						model			= null;
					}
					disposed = true;
				}
			}
		}
		#endregion
	}
}
