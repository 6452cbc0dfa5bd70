/*
 * Handles setup, frontend and post-processing parameter events for the FFT measurement machine:
 * tolerance-window frequency limits, batch zoom span selection, window type, full-scale level, the
 * headphone list and the current spectrum count. Before-change handlers either veto a change by
 * setting eventArgs.Fail or prepare it with ActionsBeforeChange. The matching after-change
 * handlers push the new value into model setup parameters, frontend settings, post-processing and
 * vibrationUnitConversionScaled, then call ActionsAfterChange and SetupParameterChanged. The
 * lower-limit handler pair shares tw_rms_setupChanged, so its before handler must run before its
 * after handler. GenerateOutputVoltage is a polling loop that maps tolerance results to the AUX DC
 * output until stopGeneratingVoltageThread is set, and CurrentSpectrumAfterChangeHandler starts
 * LinearPauseMeasurementControl on a new thread when the last spectrum is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public partial class MeasurementMachineFFTBase : MeasurementMachineBase
	{
		//=======================
		#region events

		//=======================
		#region Setup parameter events

		//=======================
		/// <summary>
		/// Event handler for the 'LowerFrequencyRange' setup parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void FrequencyRangeLowerLimitBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					const float lowFrequencyLimit = 0;
					const String keyBase = "ToleranceFreqRangeUpperLimit";
					float rangeUpperLimitFrequency = 0;
					// fcword is the selected tolerance window turned into a short and appended to
					// each key base, so every window keeps its own limits; if it yields 2, the
					// upper limit is read from 'ToleranceFreqRangeUpperLimit2'.
					short fcword = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
					rangeUpperLimitFrequency = (float)model.SetupParameters[keyBase + fcword].Value;
					float rangeLowerLimitFrequency = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + fcword].Value;
					// In batch mode the range check is skipped and the value goes straight to
					// RMS_TWSetupChanged.
					bool batchmode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
					if (batchmode != true)
					{
						// Because && binds tighter than ||, a value below lowFrequencyLimit is
						// rejected even during a recall or template load, while a value above the
						// window's upper limit is rejected only when neither flag is set; with an
						// upper limit of 500, both 600 and -1 fail.
						if (lowFrequencyLimit > (float)eventArgs.NewValue || (float)eventArgs.NewValue > rangeUpperLimitFrequency
							&& ((FFTModel)templateModel).isRecall != true
							&& ((FFTModel)templateModel).isTemplateLoading != true)
						{
							string str = model.Localization.GetString("GUI.Warning.FrequencyRangeInvalid");
							model.QueryUser(string.Format(str, lowFrequencyLimit.ToString(), rangeUpperLimitFrequency.ToString(), ((float)eventArgs.NewValue).ToString()),
								PopUpButtons.Ok, PopUpSeverity.Error);
							// Setting Fail vetoes the change, and the break skips
							// RMS_TWSetupChanged, so tw_rms_setupChanged keeps whatever it held
							// before.
							eventArgs.Fail = true;
							break;
						}
					}
					// The result is kept in tw_rms_setupChanged for
					// FrequencyRangeLowerLimitAfterChangeHandler, which uses it to decide whether
					// to rerun the after-change actions.
					tw_rms_setupChanged = RMS_TWSetupChanged("BottomFrequency", fcword, eventArgs);
					break;
			}
		}

		/// <summary>
		/// Stores the accepted lower limit under the per-window key, rechecks tolerances when idle
		/// and finishes the change prepared by the before handler. That handler acts only on Value
		/// parts, so on Defaulted tw_rms_setupChanged still holds the value left by an earlier
		/// change.
		/// </summary>
		private void FrequencyRangeLowerLimitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			const String keyBase = "ToleranceFreqRangeLowerLimit";
			short fcword = 0;
			if (parameter == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					float rangeLowerFrequency = (float)parameter.Value;
					fcword = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
					model.SetupParameters[keyBase + fcword].Value = (float)parameter.Value;
					bool batchmode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
					// Tolerance exceedance is recomputed only while no measurement is running and
					// batch mode is off.
					if (IsRunning() == false && batchmode != true)
					{
						postProcessing.CheckToleranceExceedance(false);
					}
					// ActionsAfterChange and the relocation reset run only when the before handler
					// reported that the RMS tolerance-window setup changed for this window.
					if (tw_rms_setupChanged)
					{
						ActionsAfterChange();
						ResetStartMeasurementOnRelocation(fcword);
					}
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Event handler for the 'BatchMode.' setup parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void BatchModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					bool isOk = false;

					// XMax and XMin are read before the branch but are used only when batch mode
					// is switched on; switching it off does nothing here.
					float xMax = (float)model.SetupParameters["XMax"].Value;
					float xMin = (float)model.SetupParameters["XMin"].Value;
					
					if ((bool)parameter.Value)
					{
						float difference = xMax - xMin;

						int spanNum = span.Length;

						FFTSpan c1 = 0;
						// Picks the first entry of span that is at least XMax - XMin wide and
						// breaks after that entry whether or not Span changes. If no entry is wide
						// enough, nothing changes and batch mode stays on. With XMin 300 and XMax
						// 900, the first entry of at least 600 is used.
						for (int i = 0; i < spanNum; i++)
						{
							if (span[i] >= difference)
							{
								IParameter spanParam = model.SetupParameters["Span"];
								// Each case sets isOk only when the chosen span differs from the
								// current Span. A chosen span equal to the current one, or one
								// outside the listed cases, leaves isOk false.
								switch ((FFTSpan)span[i])
								{
									case FFTSpan.Hz100:
										if ((FFTSpan)spanParam.Value != FFTSpan.Hz100)
										{
											isOk = true;
											c1 = FFTSpan.Hz100;
										}
										break;

									case FFTSpan.Hz200:
										if ((FFTSpan)spanParam.Value != FFTSpan.Hz200)
										{
											isOk = true;
											c1 = FFTSpan.Hz200;
										}
										break;

									case FFTSpan.Hz500:
									if ((FFTSpan)spanParam.Value != FFTSpan.Hz500)
									{
										isOk = true;
										c1 = FFTSpan.Hz500;
									}
									break;

									case FFTSpan.KHz1:
									if ((FFTSpan)spanParam.Value != FFTSpan.KHz1)
									{
										isOk = true;
										c1 = FFTSpan.KHz1;
									}
									break;

									case FFTSpan.KHz2:
									if ((FFTSpan)spanParam.Value != FFTSpan.KHz2)
									{
										isOk = true;
										c1 = FFTSpan.KHz2;
									}
									break;

									case FFTSpan.KHz5:
									if ((FFTSpan)spanParam.Value != FFTSpan.KHz5)
									{
										isOk = true;
										c1 = FFTSpan.KHz5;
									}
									break;

									case FFTSpan.KHz10:
									if ((FFTSpan)spanParam.Value != FFTSpan.KHz10)
									{
										isOk = true;
										c1 = FFTSpan.KHz10;
									}
									break;

									case FFTSpan.KHz20:
									if ((FFTSpan)spanParam.Value != FFTSpan.KHz20)
									{
										isOk = true;
										c1 = FFTSpan.KHz20;
									}
									break;
								}

								// When no span change is possible, the user is warned, XMax and
								// XMin are moved to centreFrequency plus and minus half the
								// current span (integer division), and batch mode is turned back
								// off; with centre 1000 and a span value of 400, XMax becomes 1200
								// and XMin 800.
								if (!isOk)
								{
									string message = model.Localization.GetString("GUI.Warning.ZoomInRangeInvalid");
									model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);

									float centreFrequency = (float)model.SetupParameters["CentreFrequency"].Value;
									if (xMax != (centreFrequency + ((int)spanParam.Value / 2)))
									{
										model.SetupParameters["XMax"].SetValue((float)centreFrequency + ((int)spanParam.Value / 2));
									}
									if (xMin != (centreFrequency - ((int)spanParam.Value / 2)))
									{
										model.SetupParameters["XMin"].SetValue((float)centreFrequency - ((int)spanParam.Value / 2));
									}
									parameter.Value = false;
								}
								else
								{
									// Otherwise Span is switched to the wider span found above.
									spanParam.SetValue(c1);
									c1 = 0;
								}
								break;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Event handler for the 'XMin' setup parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void XMinAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Defaulted:
					// XMin becomes the LowFrequency of vibrationUnitConversionScaled on every
					// value or default change.
					vibrationUnitConversionScaled.LowFrequency = (float)parameter.Value;
					break;
			}
		}

		/// <summary>
		/// Event handler for the 'WindowType' setup parameter, before the change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void WindowTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					// isCancel records whether the user declined the setup change; on a decline,
					// Fail vetoes the change and ActionsBeforeChange is skipped.
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						isCancel = false;
						ActionsBeforeChange();
						break;
					}
					isCancel = true;
					eventArgs.Fail = true;
					break;
			}
		}

		/// <summary>
		/// Event handler for the 'WindowType' setup parameter, after the change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void WindowTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					vibrationUnitConversionScaled.TimeWindow = (WindowType)parameter.Value;
					switch ((WindowType)parameter.Value)
					{
						case WindowType.Hanning:
							// Only Hanning and Rectangular set WindowTypeFactor; any other window
							// type leaves the previous factor in place.
							TotalRMSCalculations.WindowTypeFactor = 1.5;
							break;
						case WindowType.Rectangular:
							TotalRMSCalculations.WindowTypeFactor = 1.0;
							break;
					}

					IParameter measMode = model.SetupParameters["MeasurementMode"];
					FFTSpan currentSpan = (FFTSpan)model.SetupParameters["Span"].Value;
					FFTLines lines = (FFTLines)model.SetupParameters["Lines"].Value;
					// Line spacing is span divided by lines as doubles; with a span value of 1000
					// and 400 lines it is 2.5, giving a NoiseBandwidthDisplay of 3.75 for Hanning
					// and 2.5 for Rectangular.
					double lineSpacing = (double)((int)currentSpan) / (double)((int)lines);

					// In Triggered mode the window type chooses the signal type; in Manual
					// mode Hanning and Continuous are always used, whatever the chosen window.
					if (MeasMode.Triggered == (MeasMode)measMode.Value)
					{
						if ((WindowType)parameter.Value == WindowType.Hanning)
						{
							IParameter signalType = model.SetupParameters["SignalType"];
							signalType.SetValue(SignalType.Continuous);
							UpdateFCValueDomainList(WindowType.Hanning);
							// The frontend window setting is written only when measurements are
							// supported; otherwise only the model parameters change.
							if (measurementsSupported)
							{
								((SettingsFFT)frontend.Settings).WindowType = (short)WindowType.Hanning;
							}
							setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * lineSpacing;
						}
						else
						{
							// In Triggered mode, any window other than Hanning is treated as
							// Rectangular for the signal type, value domain list, frontend window
							// and noise bandwidth.
							IParameter signalType = model.SetupParameters["SignalType"];
							signalType.SetValue(SignalType.Transient);
							UpdateFCValueDomainList(WindowType.Rectangular);
							if (measurementsSupported)
							{
								((SettingsFFT)frontend.Settings).WindowType = (short)WindowType.Rectangular;
							}
							setupParameters["NoiseBandwidthDisplay"].Value = lineSpacing;
						}
					}
					else if ((MeasMode)measMode.Value == MeasMode.Manual)
					{
						IParameter signalType = model.SetupParameters["SignalType"];
						signalType.SetValue(SignalType.Continuous);
						UpdateFCValueDomainList(WindowType.Hanning);
						if (measurementsSupported)
						{
							((SettingsFFT)frontend.Settings).WindowType = (short)WindowType.Hanning;
						}
						setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * lineSpacing;
					}

					// In a mode that is neither Triggered nor Manual, the signal type and noise
					// bandwidth are left as they were. The average time is recomputed for the new
					// window before ActionsAfterChange and SetupParameterChanged complete the
					// change.
					CalculateAverageTime();
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
			}
		}

		//=======================
		#endregion

		#region Frontend events

		//=======================
		/// <summary>
		/// Drives the AUX DC output level from the tolerance results until the AUX output
		/// is no longer set to a tolerance check or the thread is stopped.
		/// </summary>
		private void GenerateOutputVoltage()
		{
			// first and firstLatched are separate toggles for the two AUX modes, so switching
			// between modes does not carry over the None alternation phase.
			bool first = true;
			bool firstLatched = true;

			var outputCheck = model.OutputParameters["Momentory_Exceedence"];
			var outputLatching = model.OutputParameters["Tolerance_Persistent_Exceedence"];
			var auxOutput = model.SetupParameters["AuxOutput"];
			while (!stopGeneratingVoltageThread)
			{
				// The loop ends itself when the AUX output is set to anything other than the two
				// tolerance checks; setting the flag and continuing makes the while condition exit
				// without a further sleep.
				if ((AUXOutputType)auxOutput.Value != AUXOutputType.ToleranceCheck && (AUXOutputType)auxOutput.Value != AUXOutputType.LatchedToleranceCheck)
				{
					stopGeneratingVoltageThread = true;
					continue;
				}

				// The case labels must equal the enum member names because the mode is matched
				// through ToString; a mode that matches neither label skips the sleep.
				switch (auxOutput.Value.ToString())
				{
					case "ToleranceCheck":
						if (outputCheck.Value != null)
						{
							ToleranceResult tolerance = (ToleranceResult)outputCheck.Value;

							// Any result other than None resets the toggle, so the next
							// None phase always starts at +165.
							if (tolerance != ToleranceResult.None)
							{
								first = true;
							}

							// The AUX output is switched back on when a conclusive result arrives
							// after a BeyondLimits one has turned it off.
							if (tolerance != ToleranceResult.BeyondLimits && frontend.Settings.AUXOutput == AUXOutputType.Off)
							{
								frontend.Settings.AUXOutput = AUXOutputType.DCVoltage;
							}

							switch (tolerance)
							{
								// BeyondLimits switches the AUX output off instead of setting a
								// level, so the last level is left unchanged.
								case ToleranceResult.BeyondLimits:
									frontend.Settings.AUXOutput = AUXOutputType.Off;
									break;

								case ToleranceResult.Passed:
									frontend.Settings.AUXDCOutputLevel = 0;
									break;

								case ToleranceResult.AboveLimit:
									frontend.Settings.AUXDCOutputLevel = DC_OUPUT_VOLTAGE;
									break;

								case ToleranceResult.BelowLimit:
									frontend.Settings.AUXDCOutputLevel = -DC_OUPUT_VOLTAGE;
									break;

								// None alternates the level between +165 and -165 on every
								// pass, which is every 500 ms because of the sleep below.
								case ToleranceResult.None:
									if (first)
										frontend.Settings.AUXDCOutputLevel = DC_OUPUT_VOLTAGE;
									else
										frontend.Settings.AUXDCOutputLevel = -DC_OUPUT_VOLTAGE;
									first = !first;
									break;
							}
						}
						else
						{
							// A missing result resets the toggle, so the None alternation restarts
							// from the positive level once results arrive again.
							first = true;
						}
						// The 500 ms sleep sets both the update rate and the None
						// alternation period.
						Thread.Sleep(500);
						break;

					case "LatchedToleranceCheck":
						if (outputLatching.Value != null)
						{
							// This branch mirrors the ToleranceCheck branch but reads
							// Tolerance_Persistent_Exceedence and keeps its own firstLatched
							// toggle.
							ToleranceResult tolerance = (ToleranceResult)outputLatching.Value;

							if (tolerance != ToleranceResult.None)
							{
								firstLatched = true;
							}

							if (tolerance != ToleranceResult.BeyondLimits && frontend.Settings.AUXOutput == AUXOutputType.Off)
							{
								frontend.Settings.AUXOutput = AUXOutputType.DCVoltage;
							}

							switch (tolerance)
							{
								case ToleranceResult.BeyondLimits:
									frontend.Settings.AUXOutput = AUXOutputType.Off;
									break;

								case ToleranceResult.Passed:
									frontend.Settings.AUXDCOutputLevel = 0;
									break;

								case ToleranceResult.AboveLimit:
									frontend.Settings.AUXDCOutputLevel = DC_OUPUT_VOLTAGE;
									break;

								case ToleranceResult.BelowLimit:
									frontend.Settings.AUXDCOutputLevel = -DC_OUPUT_VOLTAGE;
									break;

								case ToleranceResult.None:
									if (firstLatched)
										frontend.Settings.AUXDCOutputLevel = DC_OUPUT_VOLTAGE;
									else
										frontend.Settings.AUXDCOutputLevel = -DC_OUPUT_VOLTAGE;
									firstLatched = !firstLatched;
									break;
							}
						}
						else
						{
							firstLatched = true;
						}
						Thread.Sleep(500);
						break;
				}
			}
		}

		/// <summary>
		/// Event handler for the 'FullScaleLevelA/B' setup parameters.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		protected void SetupFullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					TChannels channel = Model.GetChannel(parameter.Name);
					// The post-processing YMax follows the full-scale setup value only for a
					// channel that ValidChannelUsed accepts.
					if (model.ValidChannelUsed(channel))
					{
						postProcessing.YMax = parameter.ValueDouble;
					}
					break;
			}
		}


		/// <summary>
		/// Event handler for the 'FullScaleLevelA/B' frontend parameters.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		protected void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			TChannels channel = Model.GetChannel(parameter.Name);
			// SetGuiFullScale runs for every part of the change, including non-Value parts and
			// unused channels, because it comes before the channel check.
			SetGuiFullScale();

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (!model.ValidChannelUsed(channel))
						break;

					// Init is forced true while Level and FullScaleLevel are set and then
					// restored, so handlers triggered by those SetValue calls see Init true and
					// the caller's Init state is kept.
					bool previousInit = Init;
					Init = true;
					double fullScaleLevel = parameter.ValueDouble;
					IParameter level = model.SetupParameters["Level"];
					if (level != null)
					{
						// Level must lie between full scale minus 96.99 and full scale plus 3.01;
						// with a full scale of 10, a Level of 20 or -90 is reset to the lower
						// bound, -86.99.
						double maxLevel = fullScaleLevel + 3.01f;
						double minLevel = fullScaleLevel - 96.99f;
						if ((double)level.Value < minLevel || (double)level.Value > maxLevel)
						{
							model.SetupParameters["Level"].SetValue(fullScaleLevel - 96.99f);
						}
					}
					model.SetupParameters["FullScaleLevel"].SetValue(fullScaleLevel);
					Init = previousInit;
					break;
			}
		}



		/// <summary>
		/// In model 2270CPB, for ever headphone output other than OFF,
		/// REC: and PLAY: should be replaced with 
		/// OUT A: and OUT B: respectively.
		/// 
		/// To meet this requirement, an complicate clue is to adjust the 
		/// displayed list elements of “HeadphoneOutput”,
		/// which is realized in below method.
		/// The trick is that using a non-visible VDL “HeadphoneOutput2” for storing
		/// all possible values of “HeadphoneOutput”,
		/// while “HeadphoneOutput” is displayed on Panel.
		/// </summary>
		private void AdjustParametersforHeadphone()
		{
			var headphoneOutput = systemParameters["HeadphoneOutput"];
			var output = (HeadphoneOutputType)headphoneOutput.Value;
			// vdl is the first element of the value domain, an explicit list whose ListValues set
			// the entries the parameter can show.
			var vdl = (IValueDomainExplicitList)headphoneOutput.ValueDomain.Elements[0];
			object[] values = new object[headphoneOutput.List.Count];

			vdl = (IValueDomainExplicitList)(headphoneOutput.ValueDomain.Elements[0]);
			object[] liststoreHeadphoneOutputType =
			{
				HeadphoneOutputType.AnnotationsOnly,
				HeadphoneOutputType.InputZWeighted,
				HeadphoneOutputType.InputBWeighted,
				HeadphoneOutputType.InputCWeighted,
				HeadphoneOutputType.Input
			};
			// The fixed list is installed before the loop below reads headphoneOutput.List.
			vdl.ListValues = liststoreHeadphoneOutputType;

			// The target list is one element shorter than the source list because the
			// Input entry is dropped.
			values = new object[headphoneOutput.List.Count - 1];

			// Each InputAWeighted entry becomes InputZWeighted and each Input entry is dropped.
			// The array holds Count - 1 items, so the list must contain exactly one Input entry
			// for every slot to be filled without running past the end.
			for (int i = 0, j = 0; i < headphoneOutput.List.Count; ++i)
			{
				HeadphoneOutputType item = (HeadphoneOutputType)headphoneOutput.List[i].Value;

				if (item == HeadphoneOutputType.InputAWeighted)
				{
					values[j++] = HeadphoneOutputType.InputZWeighted;
				}
				else if (item != HeadphoneOutputType.Input)
				{
					values[j++] = item;
				}
			}
			// The value is moved off entries the new list no longer offers, using the output read
			// at the start: Input becomes InputCWeighted before the list is replaced, and
			// InputAWeighted becomes InputZWeighted after it.
			if (output == HeadphoneOutputType.Input)
			{
				headphoneOutput.Value = HeadphoneOutputType.InputCWeighted;
			}
			vdl.ListValues = values;

			if (output == HeadphoneOutputType.InputAWeighted)
			{
				headphoneOutput.Value = HeadphoneOutputType.InputZWeighted;
			}

			// Localizing again refreshes the display texts for the changed list.
			model.Localization.Localize(headphoneOutput, headphoneOutput.Name);
		}
		
		//=======================
		#endregion

		#region Post Processor events

		//=======================
		protected virtual void FFTBroadBandFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					// This follows the same confirm-or-veto pattern as the other before handlers;
					// on a decline, ActionsBeforeChange is skipped.
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
			}
		}

		//=======================
		#endregion

		//=======================
		#region Post-processing events
		//=======================

		//=======================
		#region Setup parameter events
		//=======================

		/// <summary>
		/// Event handler for the 'CurrentSpectrum' setup parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void CurrentSpectrumAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:

					// Negative spectrum numbers are ignored.
					if (0 > parameter.ValueDouble)
						break;

					short numberOfSpectraPerTrigger = (short)model.SetupParameters["NumberOfSpectraPerTrigger"].Value;
					short numberOfTriggers = (short)model.SetupParameters["NumberOfTriggers"].Value;
					int numberOfAverageSpectra = (int)model.SetupParameters["NumberOfAverageSpectra"].Value;
					int expectedNumberOfSpectra;

					IParameter measMode = model.SetupParameters["MeasurementMode"];
					IParameter averageType = model.SetupParameters["AveragingType"];
					IParameter currentSpectrumNum = model.OutputParameters["CurrentAverageNumber"];
					IParameter signalType = model.SetupParameters["SignalType"];

					// linAvgSpectraCounter keeps the spectrum number as an int for the trigger
					// count below.
					linAvgSpectraCounter = (int)parameter.ValueDouble;

					if (MeasMode.Triggered == (MeasMode)measMode.Value)
					{
						currentTriggerState = TriggerState.TriggerReceived;
						// CurrentAverageNumber and the average time are updated only up to
						// linAvgSpectraTotal; int.Parse needs the value's string form to be a
						// whole number such as "5".
						if ((double)parameter.Value <= linAvgSpectraTotal)
						{
							CalculateCurrentAverageTime((double)parameter.Value);
							expectedNumberOfSpectra = int.Parse(parameter.Value.ToString());
							currentSpectrumNum.SetValue(expectedNumberOfSpectra);
						}

						if (measurementsSupported)
						{
							int value = 0;
							// Reaching linAvgSpectraTotal or MAX_ALLOWED starts
							// LinearPauseMeasurementControl on its own thread and counts the
							// current trigger without rounding up.
							if (parameter.ValueDouble == linAvgSpectraTotal || parameter.ValueDouble == MAX_ALLOWED)
							{
								Thread serialPortThread =
									new Thread(new System.Threading.ThreadStart(LinearPauseMeasurementControl))
									{
										Name = "LinearPauseMeasurementControl"
									};
								serialPortThread.Start();
								value = 0;
							}
							else if (linAvgSpectraCounter % numberOfSpectraPerTrigger != 0)
							{
								value = 1;
							}
							
							else
							{
								value = 0;
							}
							// The trigger number is the spectrum count divided by spectra per
							// trigger, rounded up except at the end; with 4 spectra per trigger,
							// spectrum 10 gives trigger 3 and spectrum 8 gives 2.
							// numberOfSpectraPerTrigger must be non-zero.
							currentTrigger = linAvgSpectraCounter / numberOfSpectraPerTrigger + value;
							model.OutputParameters["CurrentTrigger"].SetValue(currentTrigger);
						}
					}
					else
					{
						// Outside Triggered mode, values above linAvgSpectraTotal are clamped so
						// the display stops at the total; Undefined is cleared only in the first
						// branch.
						if ((double)parameter.Value <= linAvgSpectraTotal)
						{
							CalculateCurrentAverageTime((double)parameter.Value);
							currentSpectrumNum.Undefined = false;
							expectedNumberOfSpectra = int.Parse(parameter.Value.ToString());
							currentSpectrumNum.SetValue(expectedNumberOfSpectra);
						}
						else if ((double)parameter.Value > linAvgSpectraTotal)
						{
							CalculateCurrentAverageTime(linAvgSpectraTotal);
							currentSpectrumNum.SetValue((int)linAvgSpectraTotal);
						}

						// In Manual mode the pause thread starts only for linear averaging and
						// never during a recall.
						if (measurementsSupported && ((FFTModel)templateModel).isRecall == false && (AveragingType)averageType.Value == AveragingType.Linear)
						{
							if (parameter.ValueDouble == linAvgSpectraTotal || parameter.ValueDouble == MAX_ALLOWED)
							{
								Thread serialPortThread = new Thread(new System.Threading.ThreadStart(LinearPauseMeasurementControl)) { Name = "LinearPauseMeasurementControl" };
								serialPortThread.Start();
							}
						}
					}
					// Without measurement support, post-processing refreshes the paused spectrum
					// for every non-negative spectrum number.
					if (measurementsSupported == false)
					{
						postProcessing.UpdateSpectrumWhenPaused();
					}
					break;
			}
		}

		/// <summary>
		/// Controls the linear measurement once the last spectrum of a linear average
		/// has been reached. Runs on its own thread.
		/// </summary>
		protected virtual void LinearPauseMeasurementControl()
		{
		}

		/// <summary>
		/// Calculates the average time per spectrum depending on the current spectrum number
		/// and the window type
		/// </summary>
		private void CalculateCurrentAverageTime(double currentSpectrumNo)
		{
			// avgTime and the level update period are in seconds until they are scaled to
			// milliseconds. GetHashCode on an int returns the int itself, so the formulas use the
			// raw span and line values.
			IParameter averageTime = model.OutputParameters["CurrentAverageTime"];
			IParameter windowType = model.SetupParameters["WindowType"];
			double recordLength = (double)setupParameters["RecordLength"].Value;
			// This local span hides the span field used by BatchModeAfterChangeHandler.
			FFTSpan span = (FFTSpan)(FFTSpan) model.SetupParameters["Span"].Value;
			FFTLines lines = (FFTLines)model.SetupParameters["Lines"].Value;
			IParameter measMode = model.SetupParameters["MeasurementMode"];
			short noSpectraperTrigger = (short) model.SetupParameters["NumberOfSpectraPerTrigger"].Value;
			double periodOfLevelUpdates = 0;

			if ((WindowType)windowType.Value == WindowType.Hanning)
			{
				// For Hanning, the time is (n + 2) * lines / (3 * span); with n 10, 400 lines and
				// a span value of 1000, this is 12 * 400 / 3000 = 1.6 s. The leading double keeps
				// the division fractional.
				avgTime = ((double)currentSpectrumNo + 2) * ((int)lines).GetHashCode() / (3 * ((int)span).GetHashCode());
				if (MeasMode.Triggered == (MeasMode)measMode.Value)
				{
					// In Triggered mode the level update period uses the spectra per trigger
					// rather than the current spectrum number.
					periodOfLevelUpdates = ((noSpectraperTrigger + 2) * ((int) lines).GetHashCode()) /
					                       (3.0 * ((int) span).GetHashCode());
				}
				else
				{
					periodOfLevelUpdates = avgTime;
				}
			}
			else
			{
				// For Rectangular and any other window, the time is n * lines / span, so n 10
				// gives 4 s, and the level update period is one record, lines / span = 0.4 s.
				avgTime = (double)currentSpectrumNo * ((int)lines).GetHashCode() / ((int)span).GetHashCode();
				periodOfLevelUpdates = ((double)((int) lines).GetHashCode()) / ((double) ((int) span).GetHashCode());
			}
			// Scaling to milliseconds turns 1.6 s into 1600.
			avgTime *= 1000;
			//////////////////////////////////// vibrationconversion scaled /////////////////////

			vibrationUnitConversionScaled.AvgTime = 1000 * periodOfLevelUpdates; // 1000 * periodofLvlUpdt

			//////////////////////////////////// vibrationconversion scaled /////////////////////
			TimeSpan displayTime = new TimeSpan(10000L * (long)avgTime);
			// displayTime uses 10000 ticks per millisecond after the long cast drops any fraction
			// of a millisecond, so 1600 ms displays as 1.6 s.
			averageTime.Value = displayTime;
		}

		/// <summary>
		/// Event handler for the 'SignalType' setup parameter.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void SignalTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

		    var parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
			{
				case ParameterChange.Value:
			        // Unlike WindowTypeBeforeChangeHandler, this handler leaves isCancel
			        // untouched.
			        if (ConfirmChange(ConfirmedChange.Setup))
			        {
			            ActionsBeforeChange();
			            break;
			        }
				    eventArgs.Fail = true;
					break;
			}
		}
		//=======================
		#endregion
		#endregion
		#endregion events
	}
}
