/*
 * Applies setup parameter changes to four enhanced level triggers and passes frontend commands to
 * the measurement, logging and display components in a fixed order. It also handles a frontend
 * buffer overrun and tracks when a result parameter gains its first or loses its last after-change
 * subscriber, loading logged data when it gains one. It copies the selected group element into the
 * UpdateFinished result, and disconnects, disposes and creates the parts this enhanced logging
 * machine adds to its base. The trigger handlers, the command dispatcher and the result handlers
 * share resultSelector, measurementsSupported and the setupParameters and outputParameters maps.
 */
#region using

using System;
using System.Text;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Application;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		#region after changed handler

		/// <summary>
		/// Reacts to a change of one of the four StartDuration setup parameters. On Value or
		/// Defaulted it writes the new value into the trigger with the same index and into the
		/// switch's input for that index, but only when measurements are supported. It then runs
		/// the common after-change actions.
		/// </summary>
		protected void StartDurationsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					if (measurementsSupported)
					{
						int value = parameter.ValueInt32;
						for (int i = 0; i < 4; i++)
						{
							// Index 0 has no suffix, so the keys are "StartDuration",
							// "StartDuration1", "StartDuration2" and "StartDuration3"; for
							// example, i = 2 gives "StartDuration2".
							string indexString = i == 0 ? "" : i.ToString();
							// Names are compared rather than objects, and the loop does not stop
							// at a match, so all four keys are looked up on every change.
							if (parameter.Name == setupParameters["StartDuration" + indexString].Name)
							{
								internalLevelTriggerEnhanced[i].StartDuration = value;
								internalLevelTriggerEnhancedSwitch.SetStartDurationInput(i, value);
							}
						}
					}
					// These two calls run even when measurements are not supported, so the setup
					// is still marked as changed.
					this.ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				// Validating only marks the setup as changed; no value reaches the triggers.
				case ParameterChange.Validating:
					SetupParameterChanged(true);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Same pattern as the StartDuration handler, but for the four StopLevel parameters read as
		/// double. Only the trigger object gets the level; the switch gets no call here.
		/// </summary>
		protected void StopLevelsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					if (measurementsSupported)
					{
						double value = parameter.ValueDouble;
						for (int i = 0; i < 4; i++)
						{
							string indexString = i == 0 ? "" : i.ToString();
							if (parameter.Name == setupParameters["StopLevel" + indexString].Name)
							{
								internalLevelTriggerEnhanced[i].StopLevel = value;
							}
						}
					}
					this.ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Validating:
					SetupParameterChanged(true);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Same pattern for the four StopDuration parameters: the integer value goes to the
		/// matching trigger and to the switch's stop-duration input for that index.
		/// </summary>
		protected void StopDurationsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					if (measurementsSupported)
					{
						int value = parameter.ValueInt32;
						for (int i = 0; i < 4; i++)
						{
							string indexString = i == 0 ? "" : i.ToString();
							if (parameter.Name == setupParameters["StopDuration" + indexString].Name)
							{
								internalLevelTriggerEnhanced[i].StopDuration = value;
								internalLevelTriggerEnhancedSwitch.SetStopDurationInput(i, value);
							}
						}
					}
					this.ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Validating:
					SetupParameterChanged(true);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Same pattern for the four BBParameter setup parameters. Their string value names an
		/// output parameter of the model, and that parameter becomes the trigger parameter of the
		/// matching trigger.
		/// </summary>
		protected void BBParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					if (measurementsSupported)
					{
						// The lookup by name happens once, before the loop, and the same object is
						// given to whichever index matches.
						IParameter value = ((IModel)model).OutputParameters[parameter.ValueString];
						for (int i = 0; i < 4; i++)
						{
							string indexString = i == 0 ? "" : i.ToString();
							if (parameter.Name == setupParameters["BBParameter" + indexString].Name)
							{
								internalLevelTriggerEnhanced[i].TriggerParameter = value;
							}
						}
					}
					this.ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Validating:
					SetupParameterChanged(true);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Reacts only to time-history changes of the sound marker parameter. When records are
		/// removed, each removed marker's start and end times go to the sound recording block; the
		/// other time-history parts are ignored.
		/// </summary>
		private void SoundMarkerAfterChangeHandler(object sender, ParameterEventArgs eventArtgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;

			// Plain ParameterEventArgs give null here, and the handler then does nothing.
			ParameterTimeHistoryEventArgs eventArgs = eventArtgs as ParameterTimeHistoryEventArgs;

			// Without a frontend no marker deletion is forwarded.
			if (frontend == null)
			{
				return;
			}

			if (eventArgs != null)
			{
				switch (eventArgs.PartTimeHistory)
				{
					case ParameterTimeHistoryChange.Update:
						break;
					
					case ParameterTimeHistoryChange.Remove:
						// Two removed records, for example, give two SoundMarkerDeleted calls, one
						// per start/end span.
						for (int i = 0; i < eventArgs.DeletedRecords.Length; i++)
						{
							DateTimeZone start = eventArgs.DeletedRecords[i].ValueMarker.StartTime;
							DateTimeZone end = eventArgs.DeletedRecords[i].ValueMarker.EndTime;
							soundRecordingBlock.SoundMarkerDeleted(start, end);
						}
						break;
					
					case ParameterTimeHistoryChange.EndUpdate:
						break;
					
					case ParameterTimeHistoryChange.Delete:
						break;
				}
			}

			return;
		}

		#endregion

		#region commands

		/// <summary>
		/// Passes one frontend command on to every component under three gates. None and
		/// ResetTotalPeriodEarlyWarning skip the calibration, timer trigger and logging blocks and
		/// the measurement blocks. Only ResetTotalPeriodEarlyWarning skips the enhanced logging
		/// blocks. The watchdog, the display buffers, the sound recording block and the CIC check
		/// get every command. Reset and Start then also clear local state.
		/// </summary>
		protected override void frontend_ExecuteCommand(CommandType commandType, object data)
		{
			// :NOTE: it's here, because an IParameterDependencyUpdateRequest can arrive during the template is updated
			if ((commandType != CommandType.None) && (commandType != CommandType.ResetTotalPeriodEarlyWarning))
			{
				// command pass on to the components
				calibration.CommandHandler(commandType, data);
				// The logging blocks receive the command after calibration and the timer trigger.
				timerTrigger.CommandHandler(commandType, data);

				taktMaxLogging.CommandHandler(commandType, data);
				maxMinPeakLogging.CommandHandler(commandType, data);
				leqAveragerLogging.CommandHandler(commandType, data);
				weatherAveragerLogging.CommandHandler(commandType, data);
				statisticsLogging.CommandHandler(commandType, data);
				leqDifferencesLogging.CommandHandler(commandType, data);
			}

			// The watchdog is optional; when present it gets every command, including None.
			if (watchdog != null)
			{
				watchdog.CommandHandler(commandType, data);
			}

			switch (commandType)
			{
				case CommandType.ResetTotalPeriodEarlyWarning:
					break;
				
				case CommandType.None:
					break;
				
				// The measurement blocks receive each command other than None and
				// ResetTotalPeriodEarlyWarning.
				default:
					// command pass on to the components
					taktMax.CommandHandler(commandType, data);
					maxMinPeak.CommandHandler(commandType, data);
					leqAverager.CommandHandler(commandType, data);
					movingLAeq.CommandHandler(commandType, data);
					weatherAverager.CommandHandler(commandType, data);
					gpsData.CommandHandler(commandType, data);
					statistics.CommandHandler(commandType, data);
					leqDifferences.CommandHandler(commandType, data);

					// The four triggers each get the command before the switch does.
					for (int i = 0; i < 4; ++i)
					{
						internalLevelTriggerEnhanced[i].CommandHandler(commandType, data);
					}
					internalLevelTriggerEnhancedSwitch.CommandHandler(commandType, data);

					// after all other changes have made
					loggingOverview.CommandHandler(commandType, data);
					break;
			}

			// commands pass directly on to the enhanced logging output values
			if (commandType != CommandType.ResetTotalPeriodEarlyWarning)
			{
				taktMaxEnhancedLogging.CommandHandler(commandType, data);
				maxMinPeakEnhancedLogging.CommandHandler(commandType, data);
				leqAveragerEnhancedLogging.CommandHandler(commandType, data);
				weatherAveragerEnhancedLogging.CommandHandler(commandType, data);
				statisticsEnhancedLogging.CommandHandler(commandType, data);
				leqDifferencesEnhancedLogging.CommandHandler(commandType, data);
			}

			// The display buffers and the sound recording block get every command without a gate.
			loggingDisplayBuffer.CommandHandler(commandType, data);
			fastLoggingDisplayBuffer.CommandHandler(commandType, data);
			fastDisplayBuffer.CommandHandler(commandType, data);
			reportLoggingDisplayBuffer.CommandHandler(commandType, data);
			slowDisplayBuffer.CommandHandler(commandType, data);
			soundRecordingBlock.CommandHandler(commandType, data);

			// clear CIC parameter reset indicators; when no measurement is running and
			// CIC check is not running (both)
			this.CICAutomaticRunningReset();

			// The CIC check gets the command after the CIC reset indicators have been cleared.
			onTimeCICCheck.CommandHandler(commandType, data);

			// clear load range indicators
			if (commandType == CommandType.Reset)
			{
				// MinValue as begin and MaxValue as end leave each load range unbounded on both
				// sides.
				loadLoggingTimeBegin = DateTime.MinValue;
				loadLoggingTimeEnd = DateTime.MaxValue;

				loadFastLoggingTimeBegin = DateTime.MinValue;
				loadFastLoggingTimeEnd = DateTime.MaxValue;

				loadReportTimeBegin = DateTime.MinValue;
				loadReportTimeEnd = DateTime.MaxValue;

				// force recalculation
				// (may be not yet calculate, e.g. if an exception has occurred during start up phase)
				currentFastLoggingTimeDirty = true;
				currentLoggingTimeDirty = true;

				// Reset also clears the freeze time.
				freezeTime = DateTime.MinValue;
			}

			// clear CIC parameters
			if (commandType == CommandType.Start)
			{
				// The four CIC parameter sets are reset on Start only while the slow display
				// buffer is not suspending updates; the LAeqdT result is reset on every Start.
				if (!slowDisplayBuffer.SuspendUpdate)
				{
					this.ResetCICParameters("First");
					this.ResetCICParameters("Second");
					this.ResetCICParameters("Third");
					this.ResetCICParameters("Fourth");
				}

				this.ResetLAeqdTResult();
			}
		}

		#endregion

		/// <summary>
		/// Handles a frontend buffer overrun. It moves the state machine on, saves the project
		/// unless a temporary project source is swapped in, warns the user, and leaves the
		/// MeasurementMachine output at Stored.
		/// </summary>
		protected override void bufferOverrunInFrontend()
		{
			// move to State Storing facilitates force the IMeasurmentCommunication object to release the data base
			stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.BufferOverrunInFrontend);

			// The project is saved only when swapTemporaryProjectSource is zero.
			if (swapTemporaryProjectSource == 0)
			{
				model.SaveProject(false);
			}

			// move to state MeasurementMachine.States.Stored required to settle down in a save state to save the data before ending the measurement process
			outputParameters["MeasurementMachine"].SetValue(MeasurementStateMachine.States.Running);
			// The warning is shown while the output reads Running; Stored is written only after
			// QueryUser returns.
			model.QueryUser(((IModel)model).Localization.GetString("GUI.BufferOverrun"), PopUpButtons.Ok, PopUpSeverity.Warning);
			outputParameters["MeasurementMachine"].SetValue(MeasurementStateMachine.States.Stored);
		}

		/// <summary>
		/// Tracks after-change subscriptions on grouped result parameters. Removing the last
		/// handler from a group's result parameter marks elements 1 to 3 as no longer in use.
		/// Adding the first handler marks them as in use and loads data for the element chosen by
		/// resultSelector. Events other than AfterChange, and parameters with no user object, no
		/// group or at group index 0, are ignored.
		/// </summary>
		protected override void MeasurementMachineLogging_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (eventArgs.Event != ParameterEvent.AfterChange)
			{
				return;
			}

			if (parameter.UserObject == null)
			{
				// result parameter is just for display
				return;
			}

			IParameterArray groupParam = ((UserObject)parameter.UserObject).GroupParameter;
			if (groupParam == null)
			{
				return;
			}

			// Events from element 0 of the group stop here.
			if (groupParam[0] == parameter)
			{
				return;
			}

			switch (eventArgs.EventChange)
			{
				case ParameterEventChange.Remove:
					// A count of zero means the last subscriber was just removed.
					if (parameter.NumberAfterChangeEventHandlers == 0)
					{
						MeasurementOutput measurementOutput = null;

						UserObject userObject = (UserObject)groupParam.UserObject;
						if (userObject != null)
						{
							IParameter resultParameter = userObject.ResultParameter;
							if (resultParameter == parameter)
							{
								// The bounds are inclusive, so elements 1, 2 and 3 are visited; a
								// null element is skipped.
								for (int i = 1; i <= 3; ++i)
								{
									IParameter param = groupParam[i];
									if (param != null)
									{
										measurementOutput = (MeasurementOutput)((UserObject)param.UserObject).MeasurementOutput;
										if (measurementOutput != null)
										{
											measurementOutput.ResultParameterInUse = false;
										}
									}
								}

								return;
							}
						}
					}
					break;

				case ParameterEventChange.Add:
					// A count of one means this is the first subscriber.
					if (parameter.NumberAfterChangeEventHandlers == 1)
					{
						MeasurementOutput measurementOutput = null;

						UserObject userObject = (UserObject)groupParam.UserObject;
						IParameter resultParameter;
						int j;
						if (userObject != null)
						{
							resultParameter = userObject.ResultParameter;
							if (resultParameter == parameter)
							{
								for (j = 1; j <= 3; ++j)
								{
									IParameter param = groupParam[j];
									if (param != null)
									{
										measurementOutput = (MeasurementOutput)((UserObject)param.UserObject).MeasurementOutput;
										if (measurementOutput != null)
										{
											measurementOutput.ResultParameterInUse = true;
										}
									}
								}
							}
						}

						IParameter loadLoggingTimeBeginParam = setupParameters["LoadLoggingTimeBegin"];
						IParameter loadLoggingTimeEndParam = setupParameters["LoadLoggingTimeEnd"];

						DateTime loadLoggingTimeBegin;
						// An undefined or null begin gives MinValue and an undefined or null end
						// gives MaxValue, so a missing bound leaves that side of the load range
						// open.
						if (loadLoggingTimeBeginParam.Undefined || (loadLoggingTimeBeginParam.Value == null))
						{
							loadLoggingTimeBegin = DateTime.MinValue;
						}
						else
						{
							loadLoggingTimeBegin = loadLoggingTimeBeginParam.ValueDateTime;
						}

						DateTime loadLoggingTimeEnd;
						if (loadLoggingTimeEndParam.Undefined || (loadLoggingTimeEndParam.Value == null))
						{
							loadLoggingTimeEnd = DateTime.MaxValue;
						}
						else
						{
							loadLoggingTimeEnd = loadLoggingTimeEndParam.ValueDateTime;
						}

						// resultSelector is used as the group index of the element to load.
						IParameter selectedParameter = groupParam[(int)resultSelector];
						IParameterTimeHistory parameterTimeHistory = selectedParameter as IParameterTimeHistory;
						if (parameterTimeHistory != null)
						{
							// When the new subscriber is on the selected time history itself, data
							// in the whole setup load range is loaded, by Logged, Fast or Report
							// loader. Any other selector value loads nothing but still returns.
							if (parameterTimeHistory == parameter)
							{
								if (resultSelector == OutputParameterGroupIndex.Logged)
								{
									LoadLoggedData(parameterTimeHistory, loadLoggingTimeBegin, loadLoggingTimeEnd);
								}
								else if (resultSelector == OutputParameterGroupIndex.Fast)
								{
									LoadFastData(parameterTimeHistory, loadLoggingTimeBegin, loadLoggingTimeEnd);
								}
                                else if (resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    LoadPeriodLoggedData(parameterTimeHistory, loadLoggingTimeBegin, loadLoggingTimeEnd);
                                }

								return;
							}
							else
							{
								// When the subscriber is on the group's result parameter, the
								// selected history is loaded only if nobody else listens to it,
								// and then the result parameter is updated.
								IParameter resultParameterTemp = ((UserObject)groupParam.UserObject).ResultParameter;
								if (resultParameterTemp == parameter)
								{
									if (parameterTimeHistory.NumberAfterChangeEventHandlers == 0)
									{
										if (resultSelector == OutputParameterGroupIndex.Logged)
										{
											// Begin and end are both currentLoggingTime; for
											// example, with currentLoggingTime at 10:00, only the
											// 10:00 instant is requested.
											LoadLoggedData(parameterTimeHistory, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
										}
										else if (resultSelector == OutputParameterGroupIndex.Fast)
										{
											LoadFastData(parameterTimeHistory, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
										}
                                        else if (resultSelector == OutputParameterGroupIndex.Report)
                                        {
                                            LoadPeriodLoggedData(parameterTimeHistory, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                        }
									}

									// The index starts at -1 before it is passed by reference.
									int index = -1;
									this.UpdateResultParameter(resultSelector, groupParam, ParameterChange.Value, null, ref index);

									return;
								}
							}
						}
						else if ((selectedParameter != null))
						{
							// A selected element that is not a time history gets no load; only the
							// result parameter is updated.
							int index = -1;
							this.UpdateResultParameter(resultSelector, groupParam, ParameterChange.Value, null, ref index);
						}
					}
					break;

				default:
					break;
			}
		}

		// second group of result parameters
		protected override void UpdateFinishedGroup_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// Copies the group element chosen by resultSelector into the UpdateFinished-Result
			// output. On a Value change outside freeze mode it first sets CurrentLoggingTime-Set
			// to the start time of that element's scope.
			IParameterArray param = sender as IParameterArray;
			if (param == null)
			{
				return;
			}

			// The array raises an element's change with the part Value; any other part is ignored
			// here, so arrayEventArgs is expected to be a ParameterArrayEventArgs from this point on.
			if (eventArgs.Part != ParameterChange.Value)
			{
				return;
			}

			ParameterArrayEventArgs arrayEventArgs = eventArgs as ParameterArrayEventArgs;

			// Only element changes are handled; Assign, Clear and other parts do nothing.
			switch (arrayEventArgs.PartArray)
			{
				case ParameterArrayChange.Change:
					ParameterChange partChange = arrayEventArgs.PartElement;
					if ((partChange != ParameterChange.Value) && (partChange != ParameterChange.Validating))
					{
						return;
					}

					int index = arrayEventArgs.Index;
					IParameter parameter = param[index];

					// Changes to elements other than the one resultSelector chooses are ignored.
					if (index !=  (int)resultSelector)
					{
						return;
					}

					// In freeze mode the value is copied without touching CurrentLoggingTime-Set;
					// a Validating change is copied the same way.
					if (freezeMode)
					{
						outputParameters["UpdateFinished-Result"].Value = parameter.Value;
						return;
					}

					switch (partChange)
					{
						case ParameterChange.Value:
							// scope output parameters recalculation to avoid a restore that overriddes a recalculation
							DateTimeZone dateTimeCIC = null;
							{
								// For example, index 2 uses StartDateTime-ProfileFast only when
								// that history has entries; with none, dateTimeCIC stays null and
								// CurrentLoggingTime-Set is left as it was.
								switch (index)
								{
									case 0: // scope is whole data set
										dateTimeCIC = (DateTimeZone)outputParameters["StartDateTime"].Value;
										break;
									
									case 1: // scope is logging
										if (((IParameterTimeHistory)outputParameters["StartDateTime-Profile"]).NumberEntries > 0)
											dateTimeCIC = (DateTimeZone)outputParameters["StartDateTime-Profile"].Value;
										break;
									
									case 2: // scope is fast logging
										if (((IParameterTimeHistory)outputParameters["StartDateTime-ProfileFast"]).NumberEntries > 0)
											dateTimeCIC = (DateTimeZone)outputParameters["StartDateTime-ProfileFast"].Value;
										break;

                                    case 3: // scope is report logging
                                        if (((IParameterTimeHistory)outputParameters["StartDateTime-Report"]).NumberEntries > 0)
                                            dateTimeCIC = (DateTimeZone)outputParameters["StartDateTime-Report"].Value;
                                        break;
									
									default:
										// Any index beyond 3 throws.
										throw new InvalidOperationException(string.Format("MeasurementMachineLogging.UpdateFinishedGroup_AfterChangeHandler - unknown value='{0}' for 'OutputParameterGroupIndex'", index));
								}

								if (dateTimeCIC != null)
								{
									setupParameters["CurrentLoggingTime-Set"].Value = dateTimeCIC;
								}

								// The result is copied even when no start time was found.
								outputParameters["UpdateFinished-Result"].Value = parameter.Value;
							}
							break;

						case ParameterChange.Validating:
							// An undefined element makes CurrentLoggingTime-Set undefined as well;
							// a defined one leaves it unchanged.
							if (parameter.Undefined)
							{
								setupParameters["CurrentLoggingTime-Set"].Undefined = true;
							}
							break;

						default:
							break;
					}
					break;

				case ParameterArrayChange.Assign:
					break;

				case ParameterArrayChange.Clear:
					break;

				default:
					break;
			}
		}

		#region events and delegates

		#region SetupParameter events and delegates

		/// <summary>
		/// Removes the handlers of the enhanced logging setup parameters, then lets the base class
		/// remove its own. The four CIC check parameters share one after-change and one
		/// before-change handler, and DailyCIC also uses that shared before-change handler.
		/// </summary>
		public override void DisconnectSetupParameterEventHandlers()
		{
			setupParameters["LoggingPeriodTimespan-Report"].AfterChange -= LoggingPeriodTimespanNamePeriodAfterChangeHandler;
			setupParameters["LoggingPeriodTimespan-Report"].BeforeChange -= LoggingPeriodTimespanNamePeriodBeforeChangeHandler;
			setupParameters["SaveLoggedDataAt"].AfterChange -= SaveLoggedDataAtNameAfterChangeHandler;
			setupParameters["SaveLoggedDataAt"].BeforeChange -= SaveLoggedDataAtNameBeforeChangeHandler;

			setupParameters["ContinuousLogging"].BeforeChange -= ContinuousLoggingBeforeChangeHandler;
			setupParameters["DayStartHour"].BeforeChange -= DayStartHourBeforeChangeHandler;
			setupParameters["EveningStartHour"].BeforeChange -= EveningStartHourBeforeChangeHandler;
			setupParameters["NightStartHour"].BeforeChange -= NightStartHourBeforeChangeHandler;
			setupParameters["EveningPenalty"].BeforeChange -= EveningPenaltyBeforeChangeHandler;
			setupParameters["NightPenalty"].BeforeChange -= NightPenaltyBeforeChangeHandler;
			setupParameters["DayStartHour"].AfterChange -= DayStartHourAfterChangeHandler;
			setupParameters["EveningStartHour"].AfterChange -= EveningStartHourAfterChangeHandler;
			setupParameters["NightStartHour"].AfterChange -= NightStartHourAfterChangeHandler;
			setupParameters["EveningPenalty"].AfterChange -= EveningPenaltyAfterChangeHandler;
			setupParameters["NightPenalty"].AfterChange -= NightPenaltyAfterChangeHandler;
			setupParameters["UserInterfaceLock"].AfterChange -= UserInterfaceLockAfterChangeHandler;
			setupParameters["TimerTriggerPeriod"].AfterChange -= TimerTriggerPeriodAfterChangeHandler;
			setupParameters["TimerTriggerPeriod"].BeforeChange -= TimerTriggerPeriodBeforeChangeHandler;
			setupParameters["TimerTriggerSyncWithClock"].AfterChange -= TimerTriggerSyncWithClockAfterChangeHandler;
			setupParameters["TimerTriggerSyncWithClock"].BeforeChange -= TimerTriggerSyncWithClockBeforeChangeHandler;
			setupParameters["TimerTriggerEnable"].AfterChange -= TimerTriggerEnableAfterChangeHandler;
			setupParameters["TimerTriggerEnable"].BeforeChange -= TimerTriggerEnableBeforeChangeHandler;
			setupParameters["TimerTriggerDuration"].AfterChange -= TimerTriggerDurationAfterChangeHandler;
			setupParameters["TimerTriggerDuration"].BeforeChange -= TimerTriggerDurationBeforeChangeHandler;

			setupParameters["DailyCIC"].AfterChange -= DailyCICAfterChangeHandler;
			setupParameters["DailyCIC"].BeforeChange -= CICParametersBeforeChangeHandler;

			setupParameters["FirstCheck"].AfterChange -= CICParametersAfterChangeHandler;
			setupParameters["FirstCheck"].BeforeChange -= CICParametersBeforeChangeHandler;
			setupParameters["SecondCheck"].AfterChange -= CICParametersAfterChangeHandler;
			setupParameters["SecondCheck"].BeforeChange -= CICParametersBeforeChangeHandler;
			setupParameters["ThirdCheck"].AfterChange -= CICParametersAfterChangeHandler;
			setupParameters["ThirdCheck"].BeforeChange -= CICParametersBeforeChangeHandler;
			setupParameters["FourthCheck"].AfterChange -= CICParametersAfterChangeHandler;
			setupParameters["FourthCheck"].BeforeChange -= CICParametersBeforeChangeHandler;

			// The base handlers are removed after this class's own.
			base.DisconnectSetupParameterEventHandlers();
		}

		/// <summary>
		/// Removes the before-change and after-change handlers of the trigger setup parameters for
		/// all four indices, using the same suffix scheme as the after-change handlers above; no
		/// base method is called here.
		/// </summary>
		public override void DisconnectInternalLevelTriggerSetupParameterEventHandlers()
		{
			for (int i = 0; i < 4; i++)
			{
				string indexString = i == 0 ? "" : i.ToString();
				setupParameters["ILTrigger" + indexString].AfterChange -= ILTriggerEnhancedAfterChangeHandler;
				setupParameters["ILTrigger" + indexString].BeforeChange -= ILTriggersBeforeChangeHandler;

				setupParameters["StartTime" + indexString].AfterChange -= StartTimesAfterChangeHandler;
				setupParameters["StartTime" + indexString].BeforeChange -= StartTimesBeforeChangeHandler;
				setupParameters["StopTime" + indexString].AfterChange -= StopTimesAfterChangeHandler;
				setupParameters["StopTime" + indexString].BeforeChange -= StopTimesBeforeChangeHandler;
				setupParameters["HoldOffTime" + indexString].AfterChange -= HoldOffTimesAfterChangeHandler;
				setupParameters["HoldOffTime" + indexString].BeforeChange -= HoldOffTimesBeforeChangeHandler;
				setupParameters["LevelSlope" + indexString].AfterChange -= LevelSlopesAfterChangeHandler;
				setupParameters["LevelSlope" + indexString].BeforeChange -= LevelSlopesBeforeChangeHandler;

				setupParameters["StartLevel" + indexString].AfterChange -= StartLevelsAfterChangeHandler;
				setupParameters["StartLevel" + indexString].BeforeChange -= StartLevelsBeforeChangeHandler;
				setupParameters["StartDuration" + indexString].AfterChange -= StartDurationsAfterChangeHandler;
				setupParameters["StartDuration" + indexString].BeforeChange -= StartDurationsBeforeChangeHandler;
				setupParameters["StopLevel" + indexString].AfterChange -= StopLevelsAfterChangeHandler;
				setupParameters["StopLevel" + indexString].BeforeChange -= StopLevelsBeforeChangeHandler;
				setupParameters["StopDuration" + indexString].AfterChange -= StopDurationsAfterChangeHandler;
				setupParameters["StopDuration" + indexString].BeforeChange -= StopDurationsBeforeChangeHandler;
				setupParameters["BBParameter" + indexString].AfterChange -= BBParametersAfterChangeHandler;
				setupParameters["BBParameter" + indexString].BeforeChange -= BBParametersBeforeChangeHandler;
			}
		}

		#endregion

		#endregion

		#region SLM creation

		/// <summary>
		/// Disposes the parts this class adds, then calls the base. Managed parts are released only
		/// when disposing is true, and each field is set to null after its Dispose. The base
		/// Dispose runs for both values of disposing whenever disposed is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (maxMinPeakEnhancedLogging != null)
					{
						maxMinPeakEnhancedLogging.Dispose();
						maxMinPeakEnhancedLogging = null;
					}
					if (taktMaxEnhancedLogging != null)
					{
						taktMaxEnhancedLogging.Dispose();
						taktMaxEnhancedLogging = null;
					}
					if (leqAveragerEnhancedLogging != null)
					{
						leqAveragerEnhancedLogging.Dispose();
						leqAveragerEnhancedLogging = null;
					}
					if (leqDifferencesEnhancedLogging != null)
					{
						leqDifferencesEnhancedLogging.Dispose();
						leqDifferencesEnhancedLogging = null;
					}
					if (statisticsEnhancedLogging != null)
					{
						statisticsEnhancedLogging.Dispose();
						statisticsEnhancedLogging = null;
					}

					if (internalLevelTriggerEnhanced != null)
					{
						// Each of the four trigger entries is disposed and set to null, but the
						// array itself is kept.
						for (int i = 0; i < 4; i++)
						{
							internalLevelTriggerEnhanced[i].Dispose();
							internalLevelTriggerEnhanced[i] = null;
						}
					}
					if (internalLevelTriggerEnhancedSwitch != null)
					{
						internalLevelTriggerEnhancedSwitch.Dispose();
						internalLevelTriggerEnhancedSwitch = null;
					}

					// registered in the logging SLM	to ensure all IstartDateTime calls are finished before disposing the
					// report logging output value
					paramStartDateTimeProfileReport.AfterChange -= dummyHandler;

					if (onTimeCICCheck != null)
					{
						onTimeCICCheck.Dispose();
						onTimeCICCheck = null;
					}

					// Period recordings are closed after the CIC check is disposed and before the
					// alarms are.
					this.ClosePeriodRecordings();

					if (reportAlarm != null)
					{
						reportAlarm.Dispose();
						reportAlarm = null;
					}

					if (thirdCICAlarm != null)
					{
						thirdCICAlarm.Dispose();
						thirdCICAlarm = null;
					}

					if (fourthCICAlarm != null)
					{
						fourthCICAlarm.Dispose();
						fourthCICAlarm = null;
					}
				}

				// The base is disposed last, after this class has released its own parts.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// The base buffers are disposed first, then the report logging buffer this class adds.
		/// </summary>
		protected override void DisposeDisplayBuffers()
		{
			base.DisposeDisplayBuffers();

			// :NOTE: disposing function blocks will only remove the evet handler of the after change ...
			//        ... references to the result parameters

			if (reportLoggingDisplayBuffer != null)
			{
				reportLoggingDisplayBuffer.Dispose();
				reportLoggingDisplayBuffer = null;
			}
		}

		/// <summary>
		/// Initilizes a SLM
		/// </summary>
		/// <param name="createFuntionBlocks">true when the function blocks need to be created</param>
		override public void Initialize(bool createFuntionBlocks)
		{
			// Creates all function blocks SLM measurements
			base.Initialize(false);

			// With measurements supported, the frontend settings turn on total-period logging at 1
			// × 60 × 60 × 24 = 86400 seconds (one day). The enhanced log rate becomes the report
			// period in whole seconds; for example, a 15-minute period gives 900.
			if (measurementsSupported)
			{
				((SettingsEnhancedLogging)frontend.Settings).TotalPeriodLogging = true;
				((SettingsEnhancedLogging)frontend.Settings).TotalPeriodLogRate = 1L * 60 * 60 * 24;
				((SettingsEnhancedLogging)frontend.Settings).EnhancedLogRate = (long)setupParameters["LoggingPeriodTimespan-Report"].ValueTimeSpan.TotalSeconds;
			}

			// The setup parameter events are connected before the enhanced setup parameters are
			// initialized.
			InitializeEnhancedLoggingSetupParameterEvents();
			InitializeEnhancedLoggingSetupParameters();
		}

		/// <summary>
		/// Replaces the base display buffers with the enhanced logging set.
		/// </summary>
		protected override void CreateDisplayBuffers()
		{
			CreateSLMEnhancedLoggingDisplayBuffers();
		}

		protected void CreateSLMEnhancedLoggingDisplayBuffers()
		{
			// Only the slow buffer also receives templateModel; five buffers are created in all.
			slowDisplayBuffer = new EnhancedLoggingSLMSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);

			fastDisplayBuffer = new SLMFastDisplayBuffer(this, model, outputParameters);

			loggingDisplayBuffer = new LoggingSLMDisplayBuffer(this, model, frontend, outputParameters);
			fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer(this, model, frontend, outputParameters);
			reportLoggingDisplayBuffer = new ReportLoggingSLMDisplayBuffer(this, model, frontend, outputParameters);
		}

		/// <summary>
		/// The SLM blocks are created and set up first, then the logging blocks, and the enhanced
		/// logging blocks last.
		/// </summary>
		protected override void CreateFunctionBlocks()
		{
			CreateSLMFunctionBlocks();
			SetupSLMFunctionBlocks();

			CreateLoggingSLMFunctionBlocks();
			CreateEnhancedLoggingSLMFunctionBlocks();
		}

		#endregion
	}
}
