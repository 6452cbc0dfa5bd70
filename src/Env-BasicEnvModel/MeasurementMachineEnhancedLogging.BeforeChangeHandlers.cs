/*
 * Attaches handlers to the enhanced logging setup parameters and makes every value change of those
 * parameters wait for the user's confirmation. InitializeEnhancedLoggingSetupParameterEvents and
 * InitializeInternalLevelTriggerSetupParameterEvents look up each parameter by its exact name in
 * setupParameters. They add an AfterChange handler, a BeforeChange handler or both.
 * InitializeEnhancedLoggingSetupParameters then enables or disables each trigger's nine settings
 * from that trigger's ILTrigger value. Every BeforeChange handler in this class forwards to
 * EnhancedSetupBeforeChange. That method calls ConfirmChange and either vetoes the change through
 * eventArgs.Fail or runs ActionsBeforeChange.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Enhanced logging measurement machine: connection of the setup parameter events (the
	/// counterpart of the disconnection) and the confirmation of setup changes.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
	{
		/// <summary>
		/// Connects the event handlers of the enhanced logging setup parameters
		/// (DisconnectSetupParameterEventHandlers removes them again).
		/// </summary>
		protected void InitializeEnhancedLoggingSetupParameterEvents()
		{
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method, so this detaches the handler added earlier.
            setupParameters["LoggingPeriodTimespan-Report"].AfterChange += new ParameterEventHandler(LoggingPeriodTimespanNamePeriodAfterChangeHandler);
            // Keys are looked up by their full text, so the "-Report" suffix is part of the name
            // and must match the registered parameter exactly.
            setupParameters["LoggingPeriodTimespan-Report"].BeforeChange += new ParameterBeforeChangeEventHandler(LoggingPeriodTimespanNamePeriodBeforeChangeHandler);

            // SaveLoggedDataAt follows the same pattern: a confirmation through its BeforeChange
            // handler and its own AfterChange handler.
            setupParameters["SaveLoggedDataAt"].AfterChange += new ParameterEventHandler(SaveLoggedDataAtNameAfterChangeHandler);
            setupParameters["SaveLoggedDataAt"].BeforeChange += new ParameterBeforeChangeEventHandler(SaveLoggedDataAtNameBeforeChangeHandler);

            // ContinuousLogging gets only a BeforeChange handler, so its changes are confirmed,
            // but no handler attached here runs after them.
            setupParameters["ContinuousLogging"].BeforeChange += new ParameterBeforeChangeEventHandler(ContinuousLoggingBeforeChangeHandler);


            // The three start hours and two penalties are wired in two passes: all five
            // BeforeChange handlers first, then all five AfterChange handlers. Each parameter
            // still ends up with exactly one of each.
            setupParameters["DayStartHour"].BeforeChange += new ParameterBeforeChangeEventHandler(DayStartHourBeforeChangeHandler);
            setupParameters["EveningStartHour"].BeforeChange += new ParameterBeforeChangeEventHandler(EveningStartHourBeforeChangeHandler);
            setupParameters["NightStartHour"].BeforeChange += new ParameterBeforeChangeEventHandler(NightStartHourBeforeChangeHandler);
            setupParameters["EveningPenalty"].BeforeChange += new ParameterBeforeChangeEventHandler(EveningPenaltyBeforeChangeHandler);
            setupParameters["NightPenalty"].BeforeChange += new ParameterBeforeChangeEventHandler(NightPenaltyBeforeChangeHandler);

            setupParameters["DayStartHour"].AfterChange += new ParameterEventHandler(DayStartHourAfterChangeHandler);
            setupParameters["EveningStartHour"].AfterChange += new ParameterEventHandler(EveningStartHourAfterChangeHandler);
            setupParameters["NightStartHour"].AfterChange += new ParameterEventHandler(NightStartHourAfterChangeHandler);
            setupParameters["EveningPenalty"].AfterChange += new ParameterEventHandler(EveningPenaltyAfterChangeHandler);
            setupParameters["NightPenalty"].AfterChange += new ParameterEventHandler(NightPenaltyAfterChangeHandler);

            // The statistics selector goes through the same confirmation as the other setup
            // parameters, so the user can refuse a switch.
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].AfterChange += new ParameterEventHandler(StatisticsCpbEnhancedLoggingSelectorAfterChangeHandler);
            setupParameters["StatisticsCpbEnhancedLoggingSelector"].BeforeChange += new ParameterBeforeChangeEventHandler(StatisticsCpbEnhancedLoggingSelectorBeforeChangeHandler);

            // UserInterfaceLock has no BeforeChange handler, so changing it never goes through
            // ConfirmChange.
            setupParameters["UserInterfaceLock"].AfterChange += new ParameterEventHandler(UserInterfaceLockAfterChangeHandler);

            // Each timer trigger parameter has its own pair of handlers, and all four BeforeChange
            // handlers end in the same confirmation.
            setupParameters["TimerTriggerPeriod"].AfterChange += new ParameterEventHandler(TimerTriggerPeriodAfterChangeHandler);
            setupParameters["TimerTriggerPeriod"].BeforeChange += new ParameterBeforeChangeEventHandler(TimerTriggerPeriodBeforeChangeHandler);

            setupParameters["TimerTriggerSyncWithClock"].AfterChange += new ParameterEventHandler(TimerTriggerSyncWithClockAfterChangeHandler);
            setupParameters["TimerTriggerSyncWithClock"].BeforeChange += new ParameterBeforeChangeEventHandler(TimerTriggerSyncWithClockBeforeChangeHandler);

            setupParameters["TimerTriggerEnable"].AfterChange += new ParameterEventHandler(TimerTriggerEnableAfterChangeHandler);
            setupParameters["TimerTriggerEnable"].BeforeChange += new ParameterBeforeChangeEventHandler(TimerTriggerEnableBeforeChangeHandler);

            setupParameters["TimerTriggerDuration"].AfterChange += new ParameterEventHandler(TimerTriggerDurationAfterChangeHandler);
            setupParameters["TimerTriggerDuration"].BeforeChange += new ParameterBeforeChangeEventHandler(TimerTriggerDurationBeforeChangeHandler);

            setupParameters["DailyCIC"].AfterChange += new ParameterEventHandler(DailyCICAfterChangeHandler);
            // DailyCIC has its own AfterChange handler but shares CICParametersBeforeChangeHandler
            // with the four check-time parameters.
            setupParameters["DailyCIC"].BeforeChange += new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            // FirstCheck to FourthCheck share one AfterChange handler, which can tell which check
            // changed only from the sender.
            setupParameters["FirstCheck"].AfterChange += new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["FirstCheck"].BeforeChange += new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["SecondCheck"].AfterChange += new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["SecondCheck"].BeforeChange += new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["ThirdCheck"].AfterChange += new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["ThirdCheck"].BeforeChange += new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);
            setupParameters["FourthCheck"].AfterChange += new ParameterEventHandler(CICParametersAfterChangeHandler);
            setupParameters["FourthCheck"].BeforeChange += new ParameterBeforeChangeEventHandler(CICParametersBeforeChangeHandler);

            // The base handlers are detached only after this class's handlers, which mirrors the
            // usual order of connecting base first.
		}

		/// <summary>
		/// Connects the event handlers of the four internal level triggers
		/// (DisconnectInternalLevelTriggerSetupParameterEventHandlers removes them again).
		/// </summary>
		protected override void InitializeInternalLevelTriggerSetupParameterEvents()
		{
            // Example: index 2 builds "ILTrigger2", "StartTime2" and so on up to "BBParameter2".
            // All ten names must exist for each of the four triggers, because each is fetched
            // through the indexer.
            for (int index = 0; index < 4; index++)
            {
                // The first trigger uses the bare parameter names ("ILTrigger", "StartTime", ...),
                // and the others add the suffix "1" to "3". The four passes match the four
                // InternalLevelTriggerEnhanced blocks.
                string triggerNumber = (index == 0) ? "" : index.ToString();

                // Every trigger's parameters share one handler per parameter kind, so the handlers
                // have to tell the triggers apart from the parameter that raised the event.
                setupParameters["ILTrigger" + triggerNumber].AfterChange += new ParameterEventHandler(ILTriggerEnhancedAfterChangeHandler);
                // The trigger switch itself uses ILTriggerEnhancedAfterChangeHandler. Each of its
                // nine dependent settings uses the handler pair for its own kind.
                setupParameters["ILTrigger" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(ILTriggersBeforeChangeHandler);

                setupParameters["StartTime" + triggerNumber].AfterChange += new ParameterEventHandler(StartTimesAfterChangeHandler);
                setupParameters["StartTime" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StartTimesBeforeChangeHandler);

                setupParameters["StopTime" + triggerNumber].AfterChange += new ParameterEventHandler(StopTimesAfterChangeHandler);
                setupParameters["StopTime" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StopTimesBeforeChangeHandler);

                setupParameters["HoldOffTime" + triggerNumber].AfterChange += new ParameterEventHandler(HoldOffTimesAfterChangeHandler);
                setupParameters["HoldOffTime" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(HoldOffTimesBeforeChangeHandler);

                setupParameters["LevelSlope" + triggerNumber].AfterChange += new ParameterEventHandler(LevelSlopesAfterChangeHandler);
                setupParameters["LevelSlope" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(LevelSlopesBeforeChangeHandler);

                setupParameters["StartLevel" + triggerNumber].AfterChange += new ParameterEventHandler(StartLevelsAfterChangeHandler);
                setupParameters["StartLevel" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StartLevelsBeforeChangeHandler);

                setupParameters["StartDuration" + triggerNumber].AfterChange += new ParameterEventHandler(StartDurationsAfterChangeHandler);
                setupParameters["StartDuration" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StartDurationsBeforeChangeHandler);

                setupParameters["StopLevel" + triggerNumber].AfterChange += new ParameterEventHandler(StopLevelsAfterChangeHandler);
                setupParameters["StopLevel" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StopLevelsBeforeChangeHandler);

                setupParameters["StopDuration" + triggerNumber].AfterChange += new ParameterEventHandler(StopDurationsAfterChangeHandler);
                setupParameters["StopDuration" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(StopDurationsBeforeChangeHandler);

                setupParameters["BBParameter" + triggerNumber].AfterChange += new ParameterEventHandler(BBParametersAfterChangeHandler);
                setupParameters["BBParameter" + triggerNumber].BeforeChange += new ParameterBeforeChangeEventHandler(BBParametersBeforeChangeHandler);
            }
		}

		/// <summary>
		/// Enables the settings of each internal level trigger only while the trigger is on.
		/// </summary>
		protected void InitializeEnhancedLoggingSetupParameters()
		{
			// The nine settings governed by one trigger. Each is looked up with its trigger's
			// suffix, so pass 0 uses the bare names.
			string[] dependents = { "BBParameter", "LevelSlope", "StartTime", "StopTime", "HoldOffTime", "StartLevel", "StartDuration", "StopLevel", "StopDuration" };
			for (int i = 0; i < 4; i++)
			{
				string index = i == 0 ? "" : i.ToString();
				// Every state other than ILTrigger.Off counts as on. Example: with ILTrigger1 set
				// to Off, BBParameter1 through StopDuration1 are disabled, and any other value
				// enables all nine. The stored Value has to unbox as ILTrigger.
				bool on = (ILTrigger)setupParameters["ILTrigger" + index].Value != ILTrigger.Off;
				foreach (string name in dependents)
				{
					// Only Enabled is set here, so the settings keep their values while they are
					// disabled.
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
			// Only value changes raised by an IParameter need confirming. A change of any other
			// part, or any other sender, returns at once with Fail left as it was.
			if (!(sender is IParameter) || eventArgs.Part != ParameterChange.Value)
			{
				return;
			}
			// If the user refuses, the change is vetoed through Fail and ActionsBeforeChange is
			// skipped, so nothing is prepared for a value that will not be taken.
			if (!ConfirmChange(ConfirmedChange.Setup))
			{
				// Fail is set to true here and never cleared, so a veto from another BeforeChange
				// handler on the same event still stands.
				eventArgs.Fail = true;
			}
			else
			{
				// Reached once per value change, and only after ConfirmChange has returned true.
				ActionsBeforeChange();
			}
		}

		/// <summary>
		/// Shared by BBParameter through BBParameter3. Like every handler below, it forwards
		/// unchanged, so the confirmation rule lives in EnhancedSetupBeforeChange alone.
		/// </summary>
		protected void BBParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by DailyCIC and FirstCheck through FourthCheck, so a change to any of the five
		/// asks for confirmation once.
		/// </summary>
		protected void CICParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Attached to ContinuousLogging, the only parameter wired in this class that has a
		/// BeforeChange handler but no AfterChange handler.
		/// </summary>
		protected void ContinuousLoggingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// DayStartHour, EveningStartHour and NightStartHour each have their own wrapper, yet all
		/// three apply the same confirmation.
		/// </summary>
		protected void DayStartHourBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// EveningPenalty and NightPenalty are confirmed in the same way as the start hours.
		/// </summary>
		protected void EveningPenaltyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		protected void EveningStartHourBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by HoldOffTime through HoldOffTime3.
		/// </summary>
		protected void HoldOffTimesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			EnhancedSetupBeforeChange(sender, eventArgs);
		}

		/// <summary>
		/// Shared by ILTrigger through ILTrigger3. This handler leaves the Enabled state of the
		/// trigger's nine settings alone; InitializeEnhancedLoggingSetupParameters sets that state.
		/// </summary>
		protected void ILTriggersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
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

		/// <summary>
		/// Shared by StartDuration through StartDuration3. The StartLevel, StartTime, StopDuration,
		/// StopLevel and StopTime handlers below are each shared across the four triggers in the
		/// same way.
		/// </summary>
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

		/// <summary>
		/// Attached to StatisticsCpbEnhancedLoggingSelector.
		/// </summary>
		protected void StatisticsCpbEnhancedLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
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
		/// TimerTriggerDuration, TimerTriggerEnable, TimerTriggerPeriod and
		/// TimerTriggerSyncWithClock each have their own wrapper, and all four lead to the same
		/// confirmation.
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
