/*
 * Connects the SLM enhanced logging setup parameters to their handlers and requires the user's
 * confirmation before any of their values change. The two Initialize...Events methods look up each
 * parameter by name in setupParameters and attach handlers with method group conversion.
 * InitializeEnhancedLoggingSetupParameters then sets each trigger's nine settings to Enabled only
 * while that trigger is not Off. Every BeforeChange handler defined here delegates to
 * EnhancedSetupBeforeChange, which calls ConfirmChange. A refusal sets eventArgs.Fail; an approval
 * runs ActionsBeforeChange.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Enhanced logging measurement machine: connection of the setup parameter events (the
	/// counterpart of the disconnection) and the confirmation of setup changes.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		/// <summary>
		/// Connects the event handlers of the enhanced logging setup parameters
		/// (DisconnectSetupParameterEventHandlers removes them again).
		/// </summary>
		protected void InitializeEnhancedLoggingSetupParameterEvents()
		{
			// Each += adds one delegate made from the method group. The "-Report" key has to match
			// the registered parameter name character for character.
			setupParameters["LoggingPeriodTimespan-Report"].AfterChange += LoggingPeriodTimespanNamePeriodAfterChangeHandler;
			setupParameters["LoggingPeriodTimespan-Report"].BeforeChange += LoggingPeriodTimespanNamePeriodBeforeChangeHandler;
			setupParameters["SaveLoggedDataAt"].AfterChange += SaveLoggedDataAtNameAfterChangeHandler;
			setupParameters["SaveLoggedDataAt"].BeforeChange += SaveLoggedDataAtNameBeforeChangeHandler;

			// ContinuousLogging gets only a BeforeChange handler, so its changes are confirmed,
			// but nothing attached here runs after them.
			setupParameters["ContinuousLogging"].BeforeChange += ContinuousLoggingBeforeChangeHandler;
			setupParameters["DayStartHour"].BeforeChange += DayStartHourBeforeChangeHandler;
			setupParameters["EveningStartHour"].BeforeChange += EveningStartHourBeforeChangeHandler;
			setupParameters["NightStartHour"].BeforeChange += NightStartHourBeforeChangeHandler;
			setupParameters["EveningPenalty"].BeforeChange += EveningPenaltyBeforeChangeHandler;
			setupParameters["NightPenalty"].BeforeChange += NightPenaltyBeforeChangeHandler;
			// The five AfterChange handlers are attached only after all five BeforeChange
			// handlers, and each parameter ends up with one of each.
			setupParameters["DayStartHour"].AfterChange += DayStartHourAfterChangeHandler;
			setupParameters["EveningStartHour"].AfterChange += EveningStartHourAfterChangeHandler;
			setupParameters["NightStartHour"].AfterChange += NightStartHourAfterChangeHandler;
			setupParameters["EveningPenalty"].AfterChange += EveningPenaltyAfterChangeHandler;
			setupParameters["NightPenalty"].AfterChange += NightPenaltyAfterChangeHandler;
			// UserInterfaceLock gets no BeforeChange handler, so changing it never asks for
			// confirmation.
			setupParameters["UserInterfaceLock"].AfterChange += UserInterfaceLockAfterChangeHandler;
			// Each of the four timer trigger parameters gets its own pair of handlers, and every
			// BeforeChange handler in the pair ends in the same confirmation.
			setupParameters["TimerTriggerPeriod"].AfterChange += TimerTriggerPeriodAfterChangeHandler;
			setupParameters["TimerTriggerPeriod"].BeforeChange += TimerTriggerPeriodBeforeChangeHandler;
			setupParameters["TimerTriggerSyncWithClock"].AfterChange += TimerTriggerSyncWithClockAfterChangeHandler;
			setupParameters["TimerTriggerSyncWithClock"].BeforeChange += TimerTriggerSyncWithClockBeforeChangeHandler;
			setupParameters["TimerTriggerEnable"].AfterChange += TimerTriggerEnableAfterChangeHandler;
			setupParameters["TimerTriggerEnable"].BeforeChange += TimerTriggerEnableBeforeChangeHandler;
			setupParameters["TimerTriggerDuration"].AfterChange += TimerTriggerDurationAfterChangeHandler;
			setupParameters["TimerTriggerDuration"].BeforeChange += TimerTriggerDurationBeforeChangeHandler;

			// DailyCIC keeps its own AfterChange handler but shares
			// CICParametersBeforeChangeHandler with the four check times.
			setupParameters["DailyCIC"].AfterChange += DailyCICAfterChangeHandler;
			setupParameters["DailyCIC"].BeforeChange += CICParametersBeforeChangeHandler;

			// FirstCheck to FourthCheck share one handler per event, so those handlers can tell
			// the checks apart only through the sender.
			setupParameters["FirstCheck"].AfterChange += CICParametersAfterChangeHandler;
			setupParameters["FirstCheck"].BeforeChange += CICParametersBeforeChangeHandler;
			setupParameters["SecondCheck"].AfterChange += CICParametersAfterChangeHandler;
			setupParameters["SecondCheck"].BeforeChange += CICParametersBeforeChangeHandler;
			setupParameters["ThirdCheck"].AfterChange += CICParametersAfterChangeHandler;
			setupParameters["ThirdCheck"].BeforeChange += CICParametersBeforeChangeHandler;
			setupParameters["FourthCheck"].AfterChange += CICParametersAfterChangeHandler;
			setupParameters["FourthCheck"].BeforeChange += CICParametersBeforeChangeHandler;

			// The handlers of this class are removed before the base class removes its own.
		}

		/// <summary>
		/// Connects the event handlers of the four internal level triggers
		/// (DisconnectInternalLevelTriggerSetupParameterEventHandlers removes them again).
		/// </summary>
		protected override void InitializeInternalLevelTriggerSetupParameterEvents()
		{
			// Pass 0 uses the bare names, and passes 1 to 3 append the digit. For example, i = 3
			// gives "StopLevel3" and "BBParameter3".
			for (int i = 0; i < 4; i++)
			{
				string indexString = i == 0 ? "" : i.ToString();
				// All four triggers share one handler per parameter kind, so a handler learns
				// which trigger changed only from the sender.
				setupParameters["ILTrigger" + indexString].AfterChange += ILTriggerEnhancedAfterChangeHandler;
				setupParameters["ILTrigger" + indexString].BeforeChange += ILTriggersBeforeChangeHandler;

				setupParameters["StartTime" + indexString].AfterChange += StartTimesAfterChangeHandler;
				setupParameters["StartTime" + indexString].BeforeChange += StartTimesBeforeChangeHandler;
				setupParameters["StopTime" + indexString].AfterChange += StopTimesAfterChangeHandler;
				setupParameters["StopTime" + indexString].BeforeChange += StopTimesBeforeChangeHandler;
				setupParameters["HoldOffTime" + indexString].AfterChange += HoldOffTimesAfterChangeHandler;
				setupParameters["HoldOffTime" + indexString].BeforeChange += HoldOffTimesBeforeChangeHandler;
				setupParameters["LevelSlope" + indexString].AfterChange += LevelSlopesAfterChangeHandler;
				setupParameters["LevelSlope" + indexString].BeforeChange += LevelSlopesBeforeChangeHandler;

				setupParameters["StartLevel" + indexString].AfterChange += StartLevelsAfterChangeHandler;
				setupParameters["StartLevel" + indexString].BeforeChange += StartLevelsBeforeChangeHandler;
				setupParameters["StartDuration" + indexString].AfterChange += StartDurationsAfterChangeHandler;
				setupParameters["StartDuration" + indexString].BeforeChange += StartDurationsBeforeChangeHandler;
				setupParameters["StopLevel" + indexString].AfterChange += StopLevelsAfterChangeHandler;
				setupParameters["StopLevel" + indexString].BeforeChange += StopLevelsBeforeChangeHandler;
				setupParameters["StopDuration" + indexString].AfterChange += StopDurationsAfterChangeHandler;
				setupParameters["StopDuration" + indexString].BeforeChange += StopDurationsBeforeChangeHandler;
				setupParameters["BBParameter" + indexString].AfterChange += BBParametersAfterChangeHandler;
				setupParameters["BBParameter" + indexString].BeforeChange += BBParametersBeforeChangeHandler;
			}
		}

		/// <summary>
		/// Enables the settings of each internal level trigger only while the trigger is on.
		/// </summary>
		protected void InitializeEnhancedLoggingSetupParameters()
		{
			// The settings that depend on one trigger, each suffixed like the trigger itself.
			string[] dependents = { "BBParameter", "LevelSlope", "StartTime", "StopTime", "HoldOffTime", "StartLevel", "StartDuration", "StopLevel", "StopDuration" };
			for (int i = 0; i < 4; i++)
			{
				string index = i == 0 ? "" : i.ToString();
				// Any state other than ILTrigger.Off enables the settings. Example: if ILTrigger2
				// is Off, StartTime2, StopLevel2 and the other seven are disabled. The Value must
				// unbox as ILTrigger.
				bool on = (ILTrigger)setupParameters["ILTrigger" + index].Value != ILTrigger.Off;
				foreach (string name in dependents)
				{
					// Only Enabled is written, so the values of disabled settings are kept.
					setupParameters[name + index].Enabled = on;
				}
			}
		}

		/// <summary>
		/// A change of an enhanced logging setup parameter has to be confirmed, since it affects
		/// the running measurement.
		/// </summary>
		private void EnhancedSetupBeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			// Changes to any part other than the value, or events from a sender that is not an
			// IParameter, pass through with Fail untouched.
			if (!(sender is IParameter) || eventArgs.Part != ParameterChange.Value)
			{
				return;
			}
			// The user is asked once per value change. A refusal vetoes the change and skips
			// ActionsBeforeChange.
			if (!ConfirmChange(ConfirmedChange.Setup))
			{
				// Fail is set but never reset here, so a veto from another handler on the same
				// event is not undone.
				eventArgs.Fail = true;
			}
			else
			{
				// Runs only after ConfirmChange has returned true.
				ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Shared by BBParameter through BBParameter3. This and every wrapper below forward
		/// unchanged, so confirmation behaves alike for all of them.
		/// </summary>
		protected void BBParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by DailyCIC and the four check-time parameters.
		/// </summary>
		protected void CICParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void ContinuousLoggingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void DayStartHourBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void EveningPenaltyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void EveningStartHourBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void HoldOffTimesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by ILTrigger through ILTrigger3. It does not update the Enabled state of the
		/// dependent settings; InitializeEnhancedLoggingSetupParameters sets that state.
		/// </summary>
		protected void ILTriggersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by LevelSlope through LevelSlope3.
		/// </summary>
		protected void LevelSlopesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Attached to the "LoggingPeriodTimespan-Report" parameter.
		/// </summary>
		protected void LoggingPeriodTimespanNamePeriodBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void NightPenaltyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void NightStartHourBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void SaveLoggedDataAtNameBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StartDurationsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StartLevelsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StartTimesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StopDurationsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StopLevelsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void StopTimesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// The four timer trigger wrappers are each attached to one timer parameter and apply the
		/// same confirmation.
		/// </summary>
		protected void TimerTriggerDurationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void TimerTriggerEnableBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void TimerTriggerPeriodBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void TimerTriggerSyncWithClockBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}
	}
}
