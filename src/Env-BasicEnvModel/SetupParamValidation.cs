/*
 * Checks a sound-logger measurement setup and corrects conflicting values before a measurement
 * starts. The constructor looks up parameter handles by name. It picks either a single-trigger
 * layout or a four-trigger layout with daily check times, and fetches FFT-only parameters when a
 * ToleranceCheck parameter exists. Validate runs four steps in a fixed order: read the current
 * values into plain fields and copy them into matching new* fields; adjust the new* fields and
 * queue warnings; write back each value that changed, with a popup for every change; then show the
 * queued warnings. The old/new field pairs and the pendingWarnings list are the state these steps
 * share.
 */
using System;
using System.Collections;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

using SuppFunc = PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc;
using SuppStd = PRIROLOR.BasicEnv.Calculations.BACalculation.SuppStd;
using SuppTask = PRIROLOR.BasicEnv.Calculations.BACalculation.SuppTask;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Validate can run more than once on one instance, because Initialize re-reads every value
	/// from the parameters and recreates the warning list each time.
	/// </summary>
	public class SetupParamValidation
	{
		/// <summary>
		/// The parameter handles are looked up once and kept. Names missing from the collection
		/// give null, which later code tests for. Parameters that are read without such a test must
		/// exist in the collection.
		/// </summary>
		public SetupParamValidation( IModel model, IParameterCollection setupParameters )
		{
			this.model 							= model;

			samplingFrequencyParam				= setupParameters ["SoundSampleFrequency"];
			recordedLoggingPerSecParam			= setupParameters["RecordedLoggingPerSecondName"]; 
			recordingModeParam 					= setupParameters["SoundRecordingMode"];
			maximumRecordingTimeParam			= setupParameters["MaximumRecordingTime"];
			triggerInputTypeParam				= setupParameters["TriggerInputType"];
			cpbLoggingSelectorParam				= setupParameters["CpbLoggingSelector"];
			cpbLoggingParameter1Param			= setupParameters["CpbLoggingParameter1"];
			cpbLoggingParameter2Param			= setupParameters["CpbLoggingParameter2"];
			cpbLoggingParameter3Param			= setupParameters["CpbLoggingParameter3"];
			
			excitationParam						= setupParameters["Excitation"];
			bAFunctionParam						= setupParameters["BAFunction"];
			bATaskParam							= setupParameters["BATask"];
			bAStandardParam						= setupParameters["BAStandard"];
			generatorTypeParam					= setupParameters["GeneratorTypeBAL"];
			channelUsedParam					= setupParameters["ChannelUsed"];
			T2GeneratorTypeParam				= setupParameters["GeneratorType"];

			totalLoggingTimespanParam			= setupParameters["TotalLoggingTimespan"];
			preRecordingTimeParam				= setupParameters["PreRecordingTime"];  
			postRecordingTimeParam				= setupParameters["PostRecordingTime"];
			limitedRecordingTimeParam			= setupParameters["LimitedRecordingTime"];
			minimumRecordingTimeParam			= setupParameters["MinimumRecordingTime"];
			statisticsCpbLoggingSelectorParam	= setupParameters["StatisticsCpbLoggingSelector"];
			auxOutputParam						= setupParameters["AuxOutput"];
			noOfLevelSourcesParam				= setupParameters["NoOfLevelSources"];
			noOfL1PerSourceParam				= setupParameters["NoOfL1PerSource"];
			measL1andL2Param					= setupParameters["MeasL1andL2"];
			noOfT2PerSourceParam				= setupParameters["NoOfT2PerSource"];
			timerTriggerEnableParam				= setupParameters["TimerTriggerEnable"];
			timerTriggerDurationParam			= setupParameters["TimerTriggerDuration"];
			T2MeasureModeParam					= setupParameters["ReverbMeasurementMode"];	
			LevelMeasModeParam					= setupParameters["LevelMeasurementMode"];	
			noOfL2PerSourceParam				= setupParameters["NoOfL2PerSource"];	
			levelPlannedParam					= setupParameters["LevelPlannedMeas"];	
			reverbPlannedParam					= setupParameters["ReverbPlannedMeas"];	
			
			// The presence of ToleranceCheck marks the FFT template. Measurement mode, trigger
			// type and tacho are fetched only then, and CalculateNewValues reads them only under
			// the same flag.
			if ( setupParameters["ToleranceCheck"] != null )
			{
				isFFTTemplate = true;
			}

			if ( isFFTTemplate )
			{
				measurementModeParam			= setupParameters["MeasurementMode"];
				triggerTypeParam		    	= setupParameters["TriggerType"];
				tachoParam						= setupParameters["Tacho"];
			}
			
			// When ILTrigger1 is absent, the single-trigger fields are used. Otherwise the
			// per-trigger arrays and the daily check parameters are used. Every later step
			// branches on loggingOrEnhancedlogging.
			if (setupParameters["ILTrigger1"] == null)
			{
				loggingOrEnhancedlogging = true;
			}
			else
			{
				loggingOrEnhancedlogging = false;
			}	
			if (loggingOrEnhancedlogging)
			{
				internalLevelTriggerParam		= setupParameters["ILTrigger"]; 
				startDurationParam				= setupParameters["StartDuration"]; 
				stopDurationParam				= setupParameters["StopDuration"];
			}
			else
			{
				// These arrays are parallel and indexed by trigger number. The plain arrays keep
				// the values as read, and the new* arrays receive the corrections.
				internalLevelTriggerParamArray				= new IParameter[internalLevelTriggerArrayLength];
				internalLevelTriggerStartTimeParamArray		= new IParameter[internalLevelTriggerArrayLength];
				internalLevelTriggerStopTimeParamArray		= new IParameter[internalLevelTriggerArrayLength];
				startDurationParamArray						= new IParameter[internalLevelTriggerArrayLength];
				stopDurationParamArray						= new IParameter[internalLevelTriggerArrayLength];
				internalLevelTriggerArray					= new ILTrigger[internalLevelTriggerArrayLength];
				internalLevelTriggerStartTimeArray			= new long[internalLevelTriggerArrayLength];
				internalLevelTriggerStopTimeArray			= new long[internalLevelTriggerArrayLength];
				startDurationArray							= new long[internalLevelTriggerArrayLength];
				stopDurationArray							= new long[internalLevelTriggerArrayLength];
				newInternalLevelTriggerArray				= new ILTrigger[internalLevelTriggerArrayLength];
				newInternalLevelTriggerStopTimeArray		= new long[internalLevelTriggerArrayLength];
				newStartDurationArray						= new long[internalLevelTriggerArrayLength];
				newStopDurationArray						= new long[internalLevelTriggerArrayLength];
				
				String generatorNumber;
				for(int i = 0; i < internalLevelTriggerArrayLength; i++)
				{
					// Index 0 uses the bare name and the others append their index, so the names
					// read are ILTrigger, ILTrigger1, ILTrigger2 and ILTrigger3 (likewise for
					// StartTime, StopTime and the durations).
					generatorNumber							= (i == 0 ) ? "" : Convert.ToString(i);
					internalLevelTriggerParamArray[i]		= setupParameters["ILTrigger" + generatorNumber]; 
					internalLevelTriggerStartTimeParamArray[i]	= setupParameters["StartTime" + generatorNumber];
					internalLevelTriggerStopTimeParamArray[i]	= setupParameters["StopTime" + generatorNumber]; 
					startDurationParamArray[i]					= setupParameters["StartDuration" + generatorNumber]; 
					stopDurationParamArray[i]					= setupParameters["StopDuration" + generatorNumber];
				}

				// The save time and the four check times exist only in the multi-trigger layout.
				// Initialize reads them without a null test.
				saveLoggedDataAtNameParam			= setupParameters["SaveLoggedDataAt"]; 
				dailyCICNameParam					= setupParameters["DailyCIC"];
				firstCheckNameParam					= setupParameters["FirstCheck"];
				secondCheckNameParam				= setupParameters["SecondCheck"];
				thirdCheckNameParam					= setupParameters["ThirdCheck"];
				fourthCheckNameParam				= setupParameters["FourthCheck"];
			}
		}
		
		/// <summary>
		/// The steps depend on this order. CalculateNewValues works on the values captured by
		/// Initialize, and UpdateParamValues writes its results before SettingWarnings runs.
		/// Corrections are therefore already applied even when the user later cancels a warning and
		/// false is returned.
		/// </summary>
		public bool Validate()
		{
			Initialize();
			CalculateNewValues();
			UpdateParamValues();
			startMeasure = SettingWarnings();
			return startMeasure;
		}
		
		
		/// <summary>
		/// Getting all the appropriate setup Parameteres
		/// </summary>	
		private void Initialize()
		{
			// Standard Sound Logger Setup parameters
			totalLoggingTimespan		=	totalLoggingTimespanParam == null ? 0 : ((TimeSpan)totalLoggingTimespanParam.Value).TotalSeconds;
			// These five parameters are read without a null test. The times are kept in ticks so
			// they compare directly with MaxPreRecordingTime.
			preRecordingTime			=	 ((TimeSpan)preRecordingTimeParam.Value).Ticks;
			postRecordingTime			=	 ((TimeSpan)postRecordingTimeParam.Value).Ticks;
			limitedRecordingTime		=	 (LimitedRecordingTimeType)limitedRecordingTimeParam.Value;
			minimumRecordingTime		=	 ((TimeSpan)minimumRecordingTimeParam.Value).Ticks;
			maximumRecordingTime		=	 ((TimeSpan)maximumRecordingTimeParam.Value).Ticks;
			// Durations are whole seconds and are turned into ticks, with 10,000,000 ticks per
			// second; 5 s gives 50,000,000. The long TicksPerSecond keeps the product from overflowing
			// int.
			startDuration				=	startDurationParam == null ? 0 : ((int)startDurationParam.Value) * TimeSpan.TicksPerSecond;
			stopDuration				=	stopDurationParam == null ? 0 : (int)stopDurationParam.Value  * TimeSpan.TicksPerSecond;
			// When the single trigger parameter is absent, the field holds the zero value of
			// ILTrigger.
			internalLevelTrigger		=	 internalLevelTriggerParam == null ? 0 : (ILTrigger)internalLevelTriggerParam.Value;
			statisticsCpbLoggingSelector=	statisticsCpbLoggingSelectorParam == null ? false : statisticsCpbLoggingSelectorParam.ValueBoolean;
			auxOutput					=	 (AUXOutputType)auxOutputParam.Value;
			levelPlanned				=	levelPlannedParam == null ? 0 : (OffOn)levelPlannedParam.Value;
			reverbPlanned				=	reverbPlannedParam == null ? 0 : (OffOn)reverbPlannedParam.Value;
			// Defaults for absent parameters: 1 level source, 5 L1 positions, 5 L2 positions, 3 T2
			// positions.
			noOfLevelSources			=	noOfLevelSourcesParam == null ? 1 : noOfLevelSourcesParam.ValueInt32;
			generatorType				=	generatorTypeParam == null ? 0 : (GeneratorType)generatorTypeParam.Value;
			noOfL1PerSource				=	noOfL1PerSourceParam == null ? 5 : noOfL1PerSourceParam.ValueInt32;
			noOfL2PerSource				=	noOfL2PerSourceParam == null ? 5 : noOfL2PerSourceParam.ValueInt32;
			noOfT2PerSource				=	noOfT2PerSourceParam == null ? 3 : noOfT2PerSourceParam.ValueInt32;
			MeasL1andL2					=	measL1andL2Param == null ? SimmultaneousSeparate.Separately : (SimmultaneousSeparate)measL1andL2Param.Value;
			// NoOfFuncs stands in when BAFunction is absent, so the position-count switch below
			// falls to its default.
			baFunction					=	bAFunctionParam == null ? SuppFunc.NoOfFuncs : (SuppFunc)bAFunctionParam.Value;
			// bothChannels is true only when ChannelUsed exists and equals BothChannels.
			bothChannels				=	channelUsedParam == null ? false : ChannelUsed.BothChannels == (ChannelUsed)channelUsedParam.Value;
			timerTriggerEnable			=	timerTriggerEnableParam == null ? false : timerTriggerEnableParam.ValueBoolean;
			timerTriggerDuration		=	timerTriggerDurationParam == null ? 0 : ((TimeSpan)timerTriggerDurationParam.Value).Ticks;


			// Standard Sound Logger New values
			newTotalLoggingTimespan		= totalLoggingTimespan;
			newPreRecordingTime			= preRecordingTime;
			newPostRecordingTime		= postRecordingTime;
			newLimitedRecordingTime		= limitedRecordingTime;
			newMinimumRecordingTime		= minimumRecordingTime;
			newStartDuration			= startDuration;
			newInternalLevelTrigger		= internalLevelTrigger;
			newStatisticsCpbLoggingSelector = statisticsCpbLoggingSelector;
			newAuxOutput				= auxOutput;
			newLevelPlanned				= levelPlanned;
			newNoOfLevelSources			= noOfLevelSources;
			newGeneratorType			= generatorType;
			newNoOfL1PerSource			= noOfL1PerSource;
			newMeasL1andL2				= MeasL1andL2;
			newTimerTriggerDuration		= timerTriggerDuration;
			newTimerTriggerEnable		= timerTriggerEnable;
			
			// newNoOfPosPerSource holds the position count of the active function, or 1 for any
			// other function. It is rounded up to an even number later when both channels are
			// used.
			switch ( baFunction )
			{
				
				case SuppFunc.L1:		newNoOfPosPerSource	= noOfL1PerSource;
					break;
				case SuppFunc.L2:	newNoOfPosPerSource	= noOfL2PerSource;
					break;
				case SuppFunc.T2:		newNoOfPosPerSource	= noOfT2PerSource;
					break;
				default:				newNoOfPosPerSource	= 1;
					break;
			}

			// A fresh list is created so that warnings from an earlier Validate run do not carry
			// over.
			pendingWarnings = new ArrayList();

			// For every trigger index this reads the on/off state, the start and stop times of day
			// in ticks, and the start and stop durations in ticks (whole seconds × 10,000,000),
			// then copies them into the new* arrays.
			if ( !loggingOrEnhancedlogging )
			{
				for ( int i = 0; i < internalLevelTriggerArrayLength; i++ )
				{
					internalLevelTriggerArray[i]			 = internalLevelTriggerParamArray[i] == null ? (ILTrigger)0 :(ILTrigger)internalLevelTriggerParamArray[i].Value;
					internalLevelTriggerStartTimeArray[i]	 = ((TimeSpan)internalLevelTriggerStartTimeParamArray[i].Value).Ticks;
					internalLevelTriggerStopTimeArray[i]	 = ((TimeSpan)internalLevelTriggerStopTimeParamArray[i].Value).Ticks;
					startDurationArray[i]					 = ((int)startDurationParamArray[i].Value) * TimeSpan.TicksPerSecond;
					stopDurationArray[i]					 = ((int)stopDurationParamArray[i].Value) * TimeSpan.TicksPerSecond;
					newInternalLevelTriggerArray[i]			 = internalLevelTriggerArray[i];
					newInternalLevelTriggerStopTimeArray[i]  = internalLevelTriggerStopTimeArray[i];
					newStartDurationArray[i]				 = startDurationArray[i];
					newStopDurationArray[i]					 = stopDurationArray[i];
				}

				// SaveLoggedDataAt holds a DateTime, and only its time of day is kept. The check
				// times are already TimeSpans.
				saveLoggedDataAtName		= ((System.DateTime)saveLoggedDataAtNameParam.Value).TimeOfDay; 
				dailyCICName				= (DailyCICNumber)dailyCICNameParam.Value;
				firstCheckName				= (TimeSpan)firstCheckNameParam.Value;
				secondCheckName				= (TimeSpan)secondCheckNameParam.Value;
				thirdCheckName				= (TimeSpan)thirdCheckNameParam.Value;
				fourthCheckName				= (TimeSpan)fourthCheckNameParam.Value;
			}
			// The trigger input type is read for every template, but only the FFT path writes it
			// back.
			triggerInputType			= (TriggerInputType)triggerInputTypeParam.Value;
		}

		/// <summary>
		/// Calculates the new values for all parameters that must be changed.
		/// </summary>
		private void CalculateNewValues()
		{
			// The maximum pre-recording budget is computed once here. The property reads other
			// setup values and throws for an unsupported sampling frequency, which propagates out
			// of Validate.
			ILocalizationManager lm = model.Localization;
			long tmpMaxPre = MaxPreRecordingTime;

			// The minimum recording time is lowered to the maximum when it exceeds it. For
			// example, min 10 s and max 5 s give a new min of 5 s. A maximum of 0 skips the check.
			if ( (maximumRecordingTime > 0) && (minimumRecordingTime > maximumRecordingTime) )
			{
				newMinimumRecordingTime = maximumRecordingTime;
			}
			
			SoundRecordingMode		recordingMode		= (SoundRecordingMode)recordingModeParam.Value;
			// Total seconds × logged records per second is capped at 4,000,000,000. Example: 3600
			// s at 2,000,000 per second gives 7.2e9, so the new timespan becomes 4e9 / 2e6 = 2000.
			// This value is in seconds, and UpdateParamValues wraps it with TimeSpan.FromSeconds.
			if ( totalLoggingTimespanParam != null )
			{
				TimeSpan			totalSec			= (TimeSpan)totalLoggingTimespanParam.Value;
				double				totalTime			 = totalSec.TotalSeconds * recordedLoggingPerSecParam.ValueDouble;
				if ( totalTime > 4000000000 )//4,000,000,000
				{
					newTotalLoggingTimespan = (long)(4000000000 / recordedLoggingPerSecParam.ValueDouble);
				}
			}
			#region Logging or Enhancedlogging

			if ( loggingOrEnhancedlogging )
			{
				// When level triggering applies (Level mode, or AllEvents with the trigger on),
				// start duration plus pre-recording must fit in tmpMaxPre. Example with a 30 s
				// budget: start 10 s and pre 25 s gives pre 20 s; start 40 s cuts start to 30 s
				// and pre to 0. Post-recording is raised to at least the stop duration. This
				// branch reads ILTrigger directly, so it must exist in AllEvents mode.
				if (recordingMode == SoundRecordingMode.Level || (recordingMode == SoundRecordingMode.AllEvents && (ILTrigger)internalLevelTriggerParam.Value == ILTrigger.On) )
				{
					if (tmpMaxPre < startDuration) 
					{
						newStartDuration = tmpMaxPre;
						newPreRecordingTime = 0;
					}
					else if (tmpMaxPre < (startDuration + preRecordingTime) )  
					{
						newPreRecordingTime = tmpMaxPre - startDuration;
					}
					if (postRecordingTime < stopDuration)  
					{
						newPostRecordingTime= stopDuration;
					}
				}
				else
				{
					// Without level triggering, only the pre-recording time is capped, at the
					// budget.
					newPreRecordingTime = Math.Min(preRecordingTime, tmpMaxPre);
				}

				
				
				// Level mode needs the internal level trigger, so it is switched on when it is
				// off.
				if (  (SoundRecordingMode)recordingModeParam.Value == SoundRecordingMode.Level && internalLevelTrigger == ILTrigger.Off ) 
				{
					newInternalLevelTrigger = ILTrigger.On;
				}
			}
			#endregion
			else
			{
				// tmpILTrigger becomes On when at least one of the four triggers is on.
				ILTrigger tmpILTrigger			= ILTrigger.Off;

				for (int i=0; i < internalLevelTriggerArrayLength; i++)
				{
					if (internalLevelTriggerArray[i] == ILTrigger.On)  
					{
						tmpILTrigger			= ILTrigger.On;
					}
				}

				if ( recordingMode == SoundRecordingMode.Level || (recordingMode == SoundRecordingMode.AllEvents && tmpILTrigger == ILTrigger.On) ) 
				{
					for (int i = 0; i < internalLevelTriggerArrayLength; i++)
					{
						// For each trigger the same budget rule applies as in the single-trigger
						// case; pre-recording keeps the shortest and post-recording the longest
						// value that any trigger asks for.
						if ( internalLevelTriggerArray[i] == ILTrigger.On && tmpMaxPre < startDurationArray[i] )
						{
							newStartDurationArray[i] = tmpMaxPre;
							newPreRecordingTime = 0;
						}
						else if ( tmpMaxPre < ( startDurationArray[i] + preRecordingTime ) ) 
						{
							// Pre-recording shrinks to fit the tightest trigger and is floored at
							// 0. Example with a 30 s budget and pre 25 s: a start duration of 10 s
							// gives min(25, 20) = 20 s, then a start duration of 15 s gives
							// min(20, 15) = 15 s.
							newPreRecordingTime = Math.Max(0L, Math.Min(newPreRecordingTime, tmpMaxPre - (long)startDurationArray[i]));
						}
						
						if ( postRecordingTime < stopDurationArray[i] ) 
						{
							newPostRecordingTime = Math.Max(newPostRecordingTime, (long)stopDurationArray[i]);
						}
					}
				}
				else
				{
					newPreRecordingTime = Math.Min(preRecordingTime, tmpMaxPre);
				}

				// In Level mode with no trigger on, the first trigger is switched on. Because the
				// compact lists below are built from the new array, that trigger is included.
				if (  recordingMode == SoundRecordingMode.Level && tmpILTrigger == ILTrigger.Off ) 
				{
					newInternalLevelTriggerArray[0] = ILTrigger.On;
				}
				
				int countTrigger	= internalLevelTriggerArrayLength;
				
				// When two triggers that are on share a start time, the earlier index is switched
				// off, so the last of them survives. Example: triggers 0 and 2 both on at 08:00
				// leaves only trigger 2. The comparison uses the states as read.
				for ( int i = 0; i < internalLevelTriggerArrayLength - 1; i++ )
				{
					if ( internalLevelTriggerArray[i] == ILTrigger.On )
					{
						for ( int x = (i + 1); x < internalLevelTriggerArrayLength; x++ )
						{
							if ( (internalLevelTriggerArray[x] == ILTrigger.On) && ( internalLevelTriggerStartTimeArray[i] == internalLevelTriggerStartTimeArray[x]) ) 
							{
								newInternalLevelTriggerArray[i] = ILTrigger.Off;
							}
						}
					}
				}

				// countTrigger ends as the number of triggers still on in the new array, and it
				// sizes the compact start/stop lists.
				for (int i = 0; i < internalLevelTriggerArrayLength; i++)
				{
					if ( newInternalLevelTriggerArray[i] == ILTrigger.Off )
					{
						countTrigger--;
					}
				}
				
				// The start and stop times of the triggers that are on are copied into compact
				// lists, keeping each pair at the same position.
				long[] tmpStartM			= new long[countTrigger];
				long[] tmpStopM				= new long[countTrigger];
				int		countCopy			= 0;

				for (int i = 0; i < internalLevelTriggerArrayLength; i++)
				{
					if ( newInternalLevelTriggerArray[i] == ILTrigger.On )
					{
						tmpStartM[countCopy]	= internalLevelTriggerStartTimeArray[i];
						tmpStopM[countCopy]		= internalLevelTriggerStopTimeArray[i];
						countCopy ++;
					}
				}

				// This bubble sort orders the windows by start time and moves each stop time
				// together with its start.
				for ( int i = 0; i < countTrigger - 1; i++ )
				{
					for ( int j = 0; j < countTrigger - i - 1; j ++ ) 
					{
						if ( tmpStartM[j].CompareTo(tmpStartM[j + 1])>0 ) 
						{
							long tmpLong	= tmpStartM[j];         
							long tmpLong1	= tmpStopM[j];          
							tmpStartM[j]	= tmpStartM[j + 1];
							tmpStopM[j]		= tmpStopM[j + 1];
							tmpStartM[j+1]	= tmpLong;
							tmpStopM[j+1]	= tmpLong1;
						}
					}
				}

				// A stop time later than the next window's start is cut to that start, so windows
				// do not overlap. Example: 08:00–10:00 followed by 09:00–11:00 becomes
				// 08:00–09:00.
				for ( int i = 0; i < (countTrigger - 1); i++ )
				{
					if ( (tmpStopM[i].CompareTo(tmpStartM[i + 1]))>0 ) 
					{
						tmpStopM[i]	= tmpStartM[i + 1];
					}
				}

				// The last window may run past midnight (start after stop). If its stop then
				// passes the first window's start, it is cut there. Example: 22:00–07:00 with a
				// first start of 06:00 becomes 22:00–06:00.
				if ( (countTrigger > 0) && (tmpStartM[countTrigger-1].CompareTo(tmpStopM[countTrigger - 1]) == 1) && (tmpStopM[countTrigger - 1].CompareTo(tmpStartM[0]) == 1) ) 
				{
					tmpStopM[countTrigger - 1] = tmpStartM[0];
				}
			
				// Corrected stop times are matched back to their triggers by start time. This
				// relies on the start times of the triggers still on being distinct after the
				// duplicate pass.
				for ( int i = 0; i < internalLevelTriggerArrayLength; i++ )
				{
					for ( int j = 0; j < countTrigger; j++ )
					{
						if (newInternalLevelTriggerArray[i] == ILTrigger.On && internalLevelTriggerStartTimeArray[i] == tmpStartM[j])
						{
							newInternalLevelTriggerStopTimeArray[i] = tmpStopM[j];
						}
					}
				}
			}
			

			// Scenario 2
			if ( (SoundRecordingMode)recordingModeParam.Value == SoundRecordingMode.AllEvents )
			{
				if( ( (TriggerInputType)triggerInputTypeParam.Value == TriggerInputType.VoltageLevel )
					|| ( (TriggerInputType)triggerInputTypeParam.Value == TriggerInputType.VoltageAt )
					|| ( (TriggerInputType)triggerInputTypeParam.Value == TriggerInputType.ZH0666 ) )
				{
					pendingWarnings.Add( new WarningArgs( lm.GetString("GUI.Warning.ExternalEventNoTriggerInput") ) );
				}
			}


			// Scenario 3
			if ( (SoundRecordingMode)recordingModeParam.Value == SoundRecordingMode.Timer && !timerTriggerEnable )
			{
				newTimerTriggerEnable = true;
			}

			// Scenario 4
			if ( newTimerTriggerEnable && newLimitedRecordingTime == LimitedRecordingTimeType.On )
			{
				if (timerTriggerDuration < newMinimumRecordingTime)
				{
					newTimerTriggerDuration = newMinimumRecordingTime;
				}
				else if ( maximumRecordingTime > 0 && timerTriggerDuration > maximumRecordingTime )
				{
					newTimerTriggerDuration = maximumRecordingTime;
				}
			}
			
			// Standard Sound Logger AND Sound Quality Template
			if ( statisticsCpbLoggingSelectorParam != null && statisticsCpbLoggingSelectorParam.ValueBoolean )
			{
				if ( (ParametersToLog)cpbLoggingSelectorParam.Value == ParametersToLog.None
					|| ( ((ParametersToLog)cpbLoggingSelectorParam.Value == ParametersToLog.Selected) && cpbLoggingParameter1Param.ValueString == "None" && cpbLoggingParameter2Param.ValueString == "None" && ((string)cpbLoggingParameter3Param.ValueString) == "None")
				)
				{
					newStatisticsCpbLoggingSelector = false;
				}
			}
			
			// Standard Sound Logger, Frequency Response Analyzer and PRIROLOR Acoustic Template
			if ( excitationParam != null )
			{
				// BKAT or FRA
				if ( SuppFunc.T2 == baFunction || model.TemplateModel.TemplateTypeName == ReverberationTimeModel.TemplateModelTemplateTypeName )
				{
					CheckT2MeasMode( lm );
				
				}
			}

			// The level-mode check runs when a generator is on outside T2. An internal generator
			// is then turned off for tasks other than Airborne, and for Airborne it forces L1 and
			// L2 to be measured simultaneously.
			if (generatorTypeParam != null )
			{
				if (baFunction != SuppFunc.T2)
				{
					if ( generatorType != GeneratorType.Off)
					{
						CheckLevelMeasMode(lm);
					}
				}
				
				if (bATaskParam != null && measL1andL2Param != null)
				{
					if ( (GeneratorType)generatorTypeParam.Value == GeneratorType.Internal && (SuppTask)bATaskParam.Value != SuppTask.Airborne )
					{
						newGeneratorType = GeneratorType.Off;
					}
					else if ( (GeneratorType)generatorTypeParam.Value == GeneratorType.Internal && (SuppTask)bATaskParam.Value == SuppTask.Airborne )
					{
						newMeasL1andL2 = SimmultaneousSeparate.Simultaneously;
					}
				}
			}

			// With both channels in use, a mismatch in microphone polarization queues a blocking
			// warning. In planned mode the positions per source are rounded up to an even number
			// (5 becomes 6). For L1andL2 the L1 count is set to the L2 count. The planned
			// parameters are read without a null test here.
			if (bothChannels)
			{
				if (bAFunctionParam != null)
				{
					CheckMicrophones(lm);
				}

				switch ( baFunction )
				{
					case SuppFunc.L1:
					case SuppFunc.L2:
						if ( OffOn.on == (OffOn)levelPlannedParam.Value && (newNoOfPosPerSource % 2 != 0) )  
						{
							newNoOfPosPerSource++;
						}
					break;

					case SuppFunc.T2:
						if ( OffOn.on == (OffOn)reverbPlannedParam.Value && (newNoOfPosPerSource % 2 != 0) ) 
						{
							newNoOfPosPerSource++;
						}
					break;

					case SuppFunc.L1andL2:
						if ( OffOn.on == (OffOn)levelPlannedParam.Value ) 
						{
							newNoOfL1PerSource = noOfL2PerSource;
						}
					break;
				}
			}

			// Index 0 of both arrays is the save time and indices 1..n are the check times, all in
			// seconds of day. tmpInOrder receives the adjusted times while tmpDataChecks keeps the
			// sorted originals.
			if ( !loggingOrEnhancedlogging )
			{
				int enumLength			= 0;
				double[] tmpDataChecks  = null;
				double[] tmpInOrder		= null;

				switch ( dailyCICName )
				{
					case DailyCICNumber.None: 
						enumLength = 0;
						tmpDataChecks = null;
						tmpInOrder = null;
						break;
					case DailyCICNumber.Once:
						enumLength = 1;
						tmpDataChecks = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds};
						tmpInOrder = new double[]{saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds};
						break;
					case DailyCICNumber.Twice:
						enumLength = 2;
						tmpDataChecks = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds };
						tmpInOrder = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds };
						break;
					case DailyCICNumber.Thrice:
						enumLength = 3;
						tmpDataChecks = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds, thirdCheckName.TotalSeconds };
						tmpInOrder = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds, thirdCheckName.TotalSeconds };
						break;
					case DailyCICNumber.FourTimes:
						enumLength = 4;
						tmpDataChecks = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds, thirdCheckName.TotalSeconds, fourthCheckName.TotalSeconds };
						tmpInOrder = new double[]{ saveLoggedDataAtName.TotalSeconds, firstCheckName.TotalSeconds, secondCheckName.TotalSeconds, thirdCheckName.TotalSeconds, fourthCheckName.TotalSeconds };
						break;
					default :
						enumLength = 0;
						tmpDataChecks = null;
						tmpInOrder =null;
						break;
				}
				
				if ( tmpDataChecks != null )
				{
					// This bubble sort covers indices 1..n only, so the save time stays at index
					// 0. Both arrays are swapped together and hold the same sorted values
					// afterwards.
					for ( int i = 0; i < (enumLength - 1); i++ )
					{
						for ( int j = 1; j < enumLength - i; j++ ) 
						{
							if ( tmpDataChecks[j].CompareTo(tmpDataChecks[j+1]) > 0 )  
							{
								double tmpSwap		= tmpDataChecks[j];          
								tmpDataChecks[j]	= tmpDataChecks[j+1];
								tmpDataChecks[j+1]	= tmpSwap;
								double temp			= tmpInOrder[j];         
								tmpInOrder[j]		= tmpInOrder[j+1];
								tmpInOrder[j+1]		= temp;
							}
						}
					}

					// tmpCheck is the save time plus 12 hours, wrapped into the day. Example: save
					// 20:00 (72,000 s) gives 115,200, which wraps to 28,800 (08:00). The half-day
					// from the save time to tmpCheck counts as "after" the save.
					double tmpCheck		= GetTimeInRange(tmpDataChecks[0] + 12* 3600);
					int countBeforeM	= 0;
					int countAfterM		= 0;

					// countBeforeM counts the checks in the half-day before the save time. It then
					// counts down as those checks are placed.
					for ( int i = 1; i <= enumLength; i++ )
					{
						if ((CompareToPeriod(tmpDataChecks[i], tmpDataChecks[0], tmpCheck)) == false)
						{
							countBeforeM ++;
						}
					}
					
					double moveTmpBefore	= 0;
					double moveTmpAfter		= 0;
					// A check in the after-half that falls within k minutes of the save time (k =
					// after-checks so far) moves to save + k minutes. Example: save 72,000 and a
					// first check at 72,030 gives 72,060. A check in the before-half moves back to
					// save − 60 × remaining count when it lies between that point and the save
					// time. Otherwise a check too close to the previous adjusted time is placed 60
					// s after it.
					for ( int i = 0;i < enumLength; i++ )
					{
						if (CompareToPeriod(tmpDataChecks[i+1],tmpDataChecks[0],tmpCheck) == true)
						{
							countAfterM ++;
							moveTmpAfter = GetTimeInRange(tmpDataChecks[0] + 60 * countAfterM);
							if ( CompareToPeriod(tmpDataChecks[i+1], tmpDataChecks[0], moveTmpAfter) == true)
							{
								tmpInOrder[i+1] = moveTmpAfter;
							}
							else if ((CompareToPeriod(tmpDataChecks[i+1], tmpDataChecks[i], tmpInOrder[i]+60)) == true)
							{
								tmpInOrder[i+1] = GetTimeInRange(tmpInOrder[i]+ 60);
							}
						}
						else
						{
							moveTmpBefore = GetTimeInRange(tmpDataChecks[0] - 60 * countBeforeM);
							countBeforeM--;
							if ((CompareToPeriod(tmpDataChecks[i+1], moveTmpBefore, tmpDataChecks[0])) == true)
							{
								tmpInOrder[i+1] = moveTmpBefore;
							}
							else if ((CompareToPeriod(tmpDataChecks[i+1], tmpDataChecks[i], tmpInOrder[i]+60)) == true)
							{
								tmpInOrder[i+1] = GetTimeInRange(tmpInOrder[i] + 60);
							}
						}
					}
				}
				
				// Adjusted seconds become ticks (×10^7). The check names receive the adjusted
				// times in sorted order, so the earliest time goes to the first check.
				switch ( dailyCICName )
				{
					case DailyCICNumber.None: 
						break;
					case DailyCICNumber.Once:
						newFirstCheckName		= new System.TimeSpan((long)(tmpInOrder[1] * 1e+07));
						break;
					case DailyCICNumber.Twice:
						newFirstCheckName		= new System.TimeSpan((long)(tmpInOrder[1] * 1e+07));
						newSecondCheckName		= new System.TimeSpan((long)(tmpInOrder[2] * 1e+07));
						break;
					case DailyCICNumber.Thrice:
						newFirstCheckName		= new System.TimeSpan((long)(tmpInOrder[1] * 1e+07));
						newSecondCheckName		= new System.TimeSpan((long)(tmpInOrder[2] * 1e+07));
						newThirdCheckName		= new System.TimeSpan((long)(tmpInOrder[3] * 1e+07));
						break;
					case DailyCICNumber.FourTimes:
						newFirstCheckName		= new System.TimeSpan((long)(tmpInOrder[1] * 1e+07));
						newSecondCheckName		= new System.TimeSpan((long)(tmpInOrder[2] * 1e+07));
						newThirdCheckName		= new System.TimeSpan((long)(tmpInOrder[3] * 1e+07));
						newFourthCheckName		= new System.TimeSpan((long)(tmpInOrder[4] * 1e+07));
						break;
				}
			}

			// For the FFT template the trigger input becomes VoltageAt, unless it already is, when
			// the measurement is manual with an internal trigger or the tacho is off. The return
			// only leaves this last block.
			if ( isFFTTemplate )
			{
				if( (TriggerInputType)triggerInputTypeParam.Value != TriggerInputType.VoltageAt )
				{
					if( ((MeasMode)measurementModeParam.Value == MeasMode.Manual && (TriggerType)triggerTypeParam.Value == TriggerType.Internal) 
						|| ((TachoEnable)tachoParam.Value) == TachoEnable.Off)
					{
						newtriggerInputType = TriggerInputType.VoltageAt;
						return;
					}
				}
				newtriggerInputType = (TriggerInputType)triggerInputTypeParam.Value;
			}
		}

		/// <summary>
		/// Update all parameters, make a string that can be shown on a dialog for the user
		/// </summary>
		private void UpdateParamValues()
		{
			// Every write goes through Update, which changes a parameter only if its new value
			// differs from the one read. The total timespan is kept in seconds and written as a
			// TimeSpan.
			Update( totalLoggingTimespanParam, totalLoggingTimespan, newTotalLoggingTimespan, TimeSpan.FromSeconds(newTotalLoggingTimespan) );
			if ( loggingOrEnhancedlogging )
			{
				Update( internalLevelTriggerParam, internalLevelTrigger, newInternalLevelTrigger, newInternalLevelTrigger );
				// The start duration is written back as whole seconds cast to StartDuration.
				// Example: 300,000,000 ticks / 10,000,000 = 30.
				Update( startDurationParam, startDuration, newStartDuration, (StartDuration)(newStartDuration / TimeSpan.TicksPerSecond) );
			}
			else
			{
				for ( int i = 0; i < internalLevelTriggerArrayLength; i++ )
				{
					// For each trigger, the state, the stop time and the start duration are
					// written back. Start times and stop durations are not written.
					Update( internalLevelTriggerParamArray[i], internalLevelTriggerArray[i], newInternalLevelTriggerArray[i], newInternalLevelTriggerArray[i]);
					Update( internalLevelTriggerStopTimeParamArray[i], internalLevelTriggerStopTimeArray[i], newInternalLevelTriggerStopTimeArray[i],new TimeSpan(newInternalLevelTriggerStopTimeArray[i]) );
					Update( startDurationParamArray[i], startDurationArray[i], newStartDurationArray[i], (StartDuration)(newStartDurationArray[i] / TimeSpan.TicksPerSecond) );
				}

				switch ( dailyCICName )
				{
					case DailyCICNumber.None: 
						break;
					case DailyCICNumber.Once:
						Update( firstCheckNameParam, firstCheckName, newFirstCheckName, newFirstCheckName);
						break;
					case DailyCICNumber.Twice:
						Update( firstCheckNameParam, firstCheckName, newFirstCheckName, newFirstCheckName);
						Update( secondCheckNameParam, secondCheckName, newSecondCheckName, newSecondCheckName);
						break;
					case DailyCICNumber.Thrice:
						Update( firstCheckNameParam, firstCheckName, newFirstCheckName, newFirstCheckName);
						Update( secondCheckNameParam, secondCheckName, newSecondCheckName, newSecondCheckName);
						Update( thirdCheckNameParam, thirdCheckName, newThirdCheckName, newThirdCheckName);
						break;
					case DailyCICNumber.FourTimes:
						Update( firstCheckNameParam, firstCheckName, newFirstCheckName, newFirstCheckName);
						Update( secondCheckNameParam, secondCheckName, newSecondCheckName, newSecondCheckName);
						Update( thirdCheckNameParam, thirdCheckName, newThirdCheckName, newThirdCheckName);
						Update( fourthCheckNameParam, fourthCheckName, newFourthCheckName, newFourthCheckName);
						break;
				}
			}
			
			// Every changed value here raises its own popup, in this order.
			Update( preRecordingTimeParam, preRecordingTime, newPreRecordingTime, new TimeSpan(newPreRecordingTime) );
			Update( postRecordingTimeParam, postRecordingTime, newPostRecordingTime, new TimeSpan(newPostRecordingTime) );
			Update( minimumRecordingTimeParam, minimumRecordingTime, newMinimumRecordingTime, new TimeSpan(newMinimumRecordingTime) );
			Update( limitedRecordingTimeParam, limitedRecordingTime, newLimitedRecordingTime, newLimitedRecordingTime );
			Update( statisticsCpbLoggingSelectorParam, statisticsCpbLoggingSelector, newStatisticsCpbLoggingSelector, newStatisticsCpbLoggingSelector );
			Update( auxOutputParam, auxOutput, newAuxOutput, newAuxOutput );
			Update( levelPlannedParam, levelPlanned, newLevelPlanned, newLevelPlanned );
			Update( noOfLevelSourcesParam, noOfLevelSources, newNoOfLevelSources, newNoOfLevelSources );
			Update( generatorTypeParam, generatorType, newGeneratorType, newGeneratorType );
			Update( measL1andL2Param, MeasL1andL2,  newMeasL1andL2, newMeasL1andL2 );
			Update( timerTriggerEnableParam, timerTriggerEnable, newTimerTriggerEnable, newTimerTriggerEnable );
			Update( timerTriggerDurationParam, timerTriggerDuration, newTimerTriggerDuration, new TimeSpan(newTimerTriggerDuration) );
		
			// The even-rounded position count goes to the parameter of the active function. For
			// L1andL2 it is the copied L1 count.
			if (bothChannels)
			{
				switch (baFunction)
				{
					case SuppFunc.L1:
						Update( noOfL1PerSourceParam, noOfL1PerSource, newNoOfPosPerSource, newNoOfPosPerSource );
						break;
					case SuppFunc.L2 :
						Update( noOfL2PerSourceParam, noOfL2PerSource, newNoOfPosPerSource, newNoOfPosPerSource );
						break;
					case SuppFunc.T2:
						Update( noOfT2PerSourceParam, noOfT2PerSource, newNoOfPosPerSource, newNoOfPosPerSource );
						break;
					case SuppFunc.L1andL2:
						Update( noOfL1PerSourceParam, noOfL1PerSource, newNoOfL1PerSource, newNoOfL1PerSource );
						break;
				}
			}

			// The trigger input type is written back only for the FFT template, which is the only
			// path that sets newtriggerInputType.
			if ( isFFTTemplate )
			{
				Update( triggerInputTypeParam, triggerInputType, newtriggerInputType, newtriggerInputType );
			}
			
		}

		/// <summary>
		/// Update one parameter
		/// </summary>
		/// <param name="param"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		/// <param name="paramValue"></param>
		private void Update(IParameter param, object oldValue, object newValue, object paramValue)
		{
			// A parameter is written only when its value changed and it is enabled. Because &&
			// short-circuits, param is dereferenced only after a change, so an absent parameter
			// with an unchanged value is harmless. The values are boxed, and Equals on boxed
			// values is true only when the types match as well as the values. Each change shows
			// the parameter name and its new text.
			string tmpString = "";
			if ( !( newValue.Equals(oldValue)) && param.Enabled )
			{
				param.Value = paramValue;		
				tmpString = param.LocalName + " = " +  param.Text();
				InformUserAboutNewSetupParameterValues( tmpString );
			}
		}

		/// <summary>
		/// Show a warning for the user.
		/// If any warning does not go (return false) 
		/// Change of the parameters shall not be allowed. 
		/// </summary>
		/// <returns></returns>
		private bool SettingWarnings()
		{
			// Warnings are shown first in, first out, each with its own buttons. Cancel discards
			// the rest and returns false. Otherwise any attached parameter value is applied, and
			// the result is the goOnOk of the last warning shown, or true when the list is empty.
			bool tmpOk = true;
			while (pendingWarnings.Count > 0)
			{
				WarningArgs tmpArgs	= (WarningArgs)pendingWarnings[0];
				PopUpAnswer tmp		= ((ITemplateModelSupport)model).QueryUser( tmpArgs.warning, tmpArgs.useButtons, PopUpSeverity.Warning );
				if ( tmp == PopUpAnswer.Cancel )
				{
					pendingWarnings.Clear();
					return false;
				}
				if ( tmpArgs.parameter != null && tmpArgs.newValue != null )
				{
					tmpArgs.parameter.Value = tmpArgs.newValue;
				}
				tmpOk = tmpArgs.goOnOk;
				pendingWarnings.RemoveAt(0);
			}
			return tmpOk;
		}

		/// <summary>
		/// Each changed value gets its own Ok popup, headed by a localized notice. The answer is
		/// not used.
		/// </summary>
		private void InformUserAboutNewSetupParameterValues(string text)
		{
			((ITemplateModelSupport)model).QueryUser( model.Localization.GetString("GUI.SetupParamtersChanged") + text, PopUpButtons.Ok, PopUpSeverity.Warning );
		}
		
		/// <summary>
		/// Max no of samples is dependent on sampling frequency, bit rate and hardware(embedded system 100,300,500,1100 Gwords).		
		/// Max pre recording time in Ticks
		/// </summary>
		private long MaxPreRecordingTime
		{
			// The budget comes from a table keyed by SLM generation (G4 and later versus earlier),
			// sampling frequency and sample width, with larger entries for 16-bit samples. Bit
			// depth is read from model.SetupParameters rather than the collection given to the
			// constructor. Any other frequency throws.
			get
			{
				long res;
				SoundBitsPerSample	bits = (SoundBitsPerSample)model.SetupParameters["SoundBitsPerSample"].Value;
				if (model.SlmGeneration >= SlmGeneration.G4)
				{
					SoundSampleFrequency freq	= (SoundSampleFrequency)samplingFrequencyParam.Value;
					switch (freq)
					{
						case SoundSampleFrequency.SF48kHz:
							res = (bits == SoundBitsPerSample.Bits16 ? 4700000000L : 3100000000L);
							break;
						case SoundSampleFrequency.SF24kHz:
							res = (bits == SoundBitsPerSample.Bits16 ? 2300000000L : 1500000000L);
							break;
						case SoundSampleFrequency.SF16kHz:
							res = (bits == SoundBitsPerSample.Bits16 ? 1500000000L : 960000000L);
							break;
						case SoundSampleFrequency.SF8kHz:
							res = (bits == SoundBitsPerSample.Bits16 ? 700000000L : 430000000L);
							break;
						default:
							throw new System.InvalidOperationException("Non supported sampling frequency");
					}
				}
				else
				{
					switch ((SoundSampleFrequency)samplingFrequencyParam.Value)
					{
						case SoundSampleFrequency.SF48kHz:
							if (bits == SoundBitsPerSample.Bits16)
							{
								res = 1100000000;
							}
							else
							{
								res = 700000000;
							}
							break;
						case SoundSampleFrequency.SF24kHz:
							if (bits == SoundBitsPerSample.Bits16)
							{
								res = 500000000;
							}
							else
							{
								res = 300000000;
							}
							break;
						case SoundSampleFrequency.SF16kHz:
							if (bits == SoundBitsPerSample.Bits16)
							{
								res = 300000000;
							}
							else
							{
								res = 160000000;
							}
							break;
						case SoundSampleFrequency.SF8kHz:
							if (bits == SoundBitsPerSample.Bits16)
							{
								res = 100000000;
							}
							else
							{
								res = 30000000;
							}
							break;
						default:
							throw new System.InvalidOperationException("Non supported sampling frequency");
					}
				}
				return res;   
			}
		}


		/// <summary>
		/// Returns 1 when checkTime lies in [startTime, saveTime), −1 when it lies in [saveTime,
		/// stopTime), and 0 otherwise, using the same wrap-around windows as CompareToPeriod.
		/// </summary>
		private int CompareThreePeriod( double checkTime, double saveTime, double startTime, double stopTime )
		{
			if ( CompareToPeriod( checkTime, startTime, saveTime ) )
			{
				return 1;
			}
			else if ( CompareToPeriod( checkTime, saveTime, stopTime ) )
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Tests whether currentTime lies in [startTime, stopTime) within one day. When startTime ≥
		/// stopTime, the window wraps past midnight. Example: start 22:00 and stop 02:00 give true
		/// at 23:00 and at 01:00, and false at 12:00. Equal start and stop counts as the whole day.
		/// </summary>
		private bool CompareToPeriod( double currentTime, double startTime, double stopTime )
		{
			if ( !CompareToTime( startTime, stopTime ) )
			{
				if ( CompareToTime( currentTime, startTime ) && !CompareToTime( currentTime, stopTime ) )
				{
					return true;
				}
				else 
				{
					return false;	
				}
			}
			else
			{
				if ( CompareToTime( currentTime, stopTime ) && !CompareToTime( currentTime, startTime ) )
				{
					return false; 
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Using ≥ makes equal times count as reached, which keeps the windows start-inclusive and
		/// stop-exclusive.
		/// </summary>
		private bool CompareToTime( double time1, double time2 )
		{
			if ( time1 >= time2 )
			{
				return true;
			}
			else
			{
				return false;
			}
			
		}

		/// <summary>    
		/// In order to handle when time is beyond the range   
		/// </summary>
		private double GetTimeInRange(double time)
		{
			// Wraps by at most one day: −60 becomes 86,340 and 90,000 becomes 3,600. Exactly
			// 86,400 is returned unchanged.
			if ( time < 0 )
			{
				return (time + 24 * 3600);
			}
			else if ( time > 24 * 3600 )
			{
				return (time - 24 * 3600);
			}
			else
			{
				return time; 
			}
		}

		private void CheckT2MeasMode( ILocalizationManager lm )
		{			
			if ( T2MeasureModeParam != null && T2GeneratorTypeParam != null )
			{
				// MeasurementMode has no Sweep, E_MLS or Impulse mode, so no conflict can arise here.
			}
		}

		private void CheckLevelMeasMode( ILocalizationManager lm )
		{
			if ( LevelMeasModeParam != null )
			{
				// MeasurementMode has no Sweep, E_MLS or Impulse mode, so no conflict can arise here.
			}
		}

		/// <summary>
		/// Only two microphone transducers are compared. A polarization mismatch queues an Ok-only
		/// warning with goOnOk false, so if it is the last warning shown, Validate returns false.
		/// </summary>
		private void CheckMicrophones(ILocalizationManager lm)
		{
			IPersistentDataTransducer ch0Transducer = model.GetCurrentTransducer(TChannels.Ch1);
			IPersistentDataTransducer ch1Transducer = model.GetCurrentTransducer(TChannels.Ch1);
			if ( ch0Transducer is PersistentDataMicrophoneTransducer && ch1Transducer is PersistentDataMicrophoneTransducer )
			{
				bool ch0UsePol	= (ch0Transducer as IPersistentDataMicrophoneTransducer).UsePolarizationVoltage;
				bool ch1UsePol	= (ch1Transducer as IPersistentDataMicrophoneTransducer).UsePolarizationVoltage;
				
				if ( ch0UsePol != ch1UsePol )
				{
					string ch			= " " + lm.GetString("GUI.OnChannel");
					string usePol		= lm.GetString("GUI.UsingPolVolt") + "\\n";
					string notUsePol	= lm.GetString("GUI.NotUsingPolVolt") + "\\n";
					string warning		= lm.GetString("GUI.MicroPhoneMismatch") + "\\n\\n";
					warning				= warning + ch0Transducer.Name + ch + " 1:\\n" + (ch0UsePol ? usePol : notUsePol);
					warning				= warning + ch1Transducer.Name + ch + " 2:\\n" + (ch1UsePol ? usePol : notUsePol);
					warning				= warning + "\\n" + lm.GetString("GUI.MeasDisCont") + "!\\n";
					pendingWarnings.Add( new WarningArgs(warning, false) );
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////////////////////////
		/// INTERNAL PRIVATE ERROR MODEL DATA TYPES
		///////////////////////////////////////////////////////////////////////////////////////////////////////////

		struct WarningArgs
		{
			/// <summary>
			/// goOnOk decides what SettingWarnings returns after Ok. parameter and newValue, when
			/// both are set, are applied on Ok.
			/// </summary>
			public string			warning;
			public PopUpButtons		useButtons;
			public IParameter		parameter;
			public object			newValue;
			public bool				goOnOk;

			/// <summary>
			/// Ok/Cancel warning: Ok continues, Cancel stops the measurement.
			/// </summary>
			public WarningArgs(string text)
			{
				warning			= text;
				useButtons		= PopUpButtons.OkAndCancel;
				parameter		= null;
				newValue		= null;
				goOnOk			= true;
			}

			/// <summary>
			/// Ok-only warning. continueOnOk decides whether the measurement may still start.
			/// </summary>
			public WarningArgs(string text, bool continueOnOk)
			{
				warning			= text;
				useButtons		= PopUpButtons.Ok;
				parameter		= null;
				newValue		= null;
				goOnOk			= continueOnOk;
			}

			/// <summary>
			/// Ok/Cancel warning that also sets param to value when the user confirms.
			/// </summary>
			public WarningArgs(string text, IParameter param, object value)
			{
				warning			= text;
				useButtons		= PopUpButtons.OkAndCancel;
				parameter		= param;
				newValue		= value;
				goOnOk			= true;
			}
		};

		/// <summary>
		/// Besides localization and setup values, model is cast to ITemplateModelSupport for every
		/// popup, so it must implement that interface.
		/// </summary>
		private IModel				model;

		private IParameter			samplingFrequencyParam;
		private IParameter			totalLoggingTimespanParam;
		private IParameter			recordedLoggingPerSecParam;
		private IParameter			recordingModeParam;
		private IParameter			maximumRecordingTimeParam;
		private IParameter			stopDurationParam;
		private IParameter			triggerInputTypeParam;
		private IParameter			cpbLoggingSelectorParam;
		private IParameter			cpbLoggingParameter1Param;
		private IParameter			cpbLoggingParameter2Param;
		private IParameter			cpbLoggingParameter3Param;
		private IParameter			excitationParam;
		private IParameter			bAStandardParam;
		private IParameter			bAFunctionParam;
		private IParameter			bATaskParam;
		private IParameter			generatorTypeParam;
		private IParameter			measL1andL2Param;
		private IParameter			channelUsedParam;
		private IParameter			T2GeneratorTypeParam;
		private IParameter			preRecordingTimeParam;   
		private IParameter			postRecordingTimeParam;  
		private IParameter			limitedRecordingTimeParam;
		private IParameter			minimumRecordingTimeParam;
		private IParameter			startDurationParam;
		private IParameter			internalLevelTriggerParam;
		private IParameter			statisticsCpbLoggingSelectorParam;
		private IParameter			auxOutputParam;
		private IParameter			noOfLevelSourcesParam;
		private IParameter			noOfL1PerSourceParam;
		private IParameter			noOfT2PerSourceParam;
		private IParameter			timerTriggerEnableParam;
		private IParameter			timerTriggerDurationParam;
		private IParameter			T2MeasureModeParam;
		private IParameter			LevelMeasModeParam;
		private IParameter			noOfL2PerSourceParam;
		private IParameter			levelPlannedParam;
		private IParameter			reverbPlannedParam;
		
		/// <summary>
		/// The total logging timespan is in seconds. The recording times and durations are in
		/// ticks.
		/// </summary>
		private double				totalLoggingTimespan;	
		private long				preRecordingTime;
		private	long				postRecordingTime;
		private long				minimumRecordingTime;
		private long				maximumRecordingTime;
		private LimitedRecordingTimeType limitedRecordingTime;
		private long				startDuration; 
		private long				stopDuration;
		private ILTrigger			internalLevelTrigger;
		private ArrayList			pendingWarnings = null;
		private bool				statisticsCpbLoggingSelector;
		private AUXOutputType		auxOutput;
		private OffOn				levelPlanned;
		private OffOn				reverbPlanned;
		private int 				noOfLevelSources;
		private GeneratorType		generatorType;
		private int					noOfL1PerSource;
		private int					noOfL2PerSource;
		private int					noOfT2PerSource;
		private	SimmultaneousSeparate MeasL1andL2;
		private bool				bothChannels;
		private SuppFunc			baFunction;
	
		/// <summary>
		/// new* fields are the corrected counterparts of the fields above. Update compares each
		/// pair.
		/// </summary>
		private	long				newPreRecordingTime;
		private	long				newPostRecordingTime;
		private LimitedRecordingTimeType newLimitedRecordingTime;
		private	double				newTotalLoggingTimespan;
		private long				newMinimumRecordingTime;
		private long				newStartDuration; 
		private ILTrigger			newInternalLevelTrigger;
		private bool				newStatisticsCpbLoggingSelector;
		private AUXOutputType		newAuxOutput;
		private	OffOn				newLevelPlanned;
		private int 				newNoOfLevelSources;
		private GeneratorType		newGeneratorType;
		private int					newNoOfL1PerSource;
		private SimmultaneousSeparate newMeasL1andL2;
		/// <summary>
		/// The active function's position count, possibly raised to even. It is written to the
		/// matching parameter only when both channels are used.
		/// </summary>
		private int					newNoOfPosPerSource;
		private bool				timerTriggerEnable;
		private bool				newTimerTriggerEnable;
		private long				timerTriggerDuration;
		private long				newTimerTriggerDuration;
		/// <summary>
		/// startMeasure keeps the result of the last Validate run.
		/// </summary>
		private bool				startMeasure;
		private bool				loggingOrEnhancedlogging;	
		private bool				isFFTTemplate;
		/// <summary>
		///  Setup parameters for multiple Internal Level Trigger
		/// </summary>
		private IParameter[]		internalLevelTriggerParamArray;
		private IParameter[]		internalLevelTriggerStartTimeParamArray;
		private IParameter[]		internalLevelTriggerStopTimeParamArray;
		private IParameter[]		startDurationParamArray;
		private IParameter[]		stopDurationParamArray;
		private ILTrigger[]			internalLevelTriggerArray;
		private long[]				internalLevelTriggerStartTimeArray;
		private long[]				internalLevelTriggerStopTimeArray;
		private long[]				startDurationArray;
		private long[]				stopDurationArray;
		private ILTrigger[]			newInternalLevelTriggerArray;
		private long[]				newInternalLevelTriggerStopTimeArray;
		private long[]				newStartDurationArray;
		private long[]				newStopDurationArray;
		
		private IParameter			saveLoggedDataAtNameParam;
		private IParameter			dailyCICNameParam;
		private IParameter			firstCheckNameParam;
		private IParameter			secondCheckNameParam;
		private IParameter			thirdCheckNameParam;
		private IParameter			fourthCheckNameParam;
		
		private System.TimeSpan		saveLoggedDataAtName;
		private DailyCICNumber		dailyCICName;
		private System.TimeSpan		firstCheckName;
		private System.TimeSpan		secondCheckName;
		private System.TimeSpan		thirdCheckName;
		private System.TimeSpan		fourthCheckName;
		private System.TimeSpan		newFirstCheckName;
		private System.TimeSpan		newSecondCheckName;
		private System.TimeSpan		newThirdCheckName;
		private System.TimeSpan		newFourthCheckName;

		private IParameter			measurementModeParam;
		private IParameter			triggerTypeParam;
		private IParameter			tachoParam;
		private TriggerInputType	triggerInputType;
		private TriggerInputType	newtriggerInputType;

		private const long			G4Bytes						= 4000000000;// 4 Gbyte
		/// <summary>
		/// Sets the number of internal level triggers, the size of every per-trigger array and the
		/// highest name suffix (3).
		/// </summary>
		private const int			internalLevelTriggerArrayLength = 4; //4 
		private const int			oneDayInSeconds = 24 * 3600; // 1 day in seconds

	}
}
