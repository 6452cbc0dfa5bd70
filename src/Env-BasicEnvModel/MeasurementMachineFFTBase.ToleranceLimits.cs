/*
 * Keeps the tolerance-window editing parameters in step with the stored per-window and
 * per-quantity setup slots of the FFT measurement model. Before-change handlers validate a new
 * value against its counterpart limit or the frequency range. They reject it by setting Fail and
 * showing a localized warning, and for FFT windows they store the result of RMS_TWSetupChanged in
 * the shared tw_rms_setupChanged field. After-change handlers copy the accepted value into the
 * slot chosen by ToleranceFor, rerun tolerance checks, and act on that flag. The window-number
 * handler works the other way, loading the selected window's stored values into the unsuffixed
 * editing parameters.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region Methods
        /// <summary>
        /// Copies an accepted upper limit into the slot for the current ToleranceFor choice and
        /// refreshes the results that depend on it. FFT slots are named by window index, e.g.
        /// window 3 writes ToleranceWindowUpperLimit3. The single-value quantities use a fixed
        /// suffix such as LAeq or RPM. Only Value and Defaulted changes do anything; other parts
        /// fall through the switch untouched.
        /// </summary>
        private void ToleranceUpperLimitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            short twWindow = 0;
            string dummy = "";

            IParameter parameter = sender as IParameter;

            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    IParameter toleranceFor = model.SetupParameters["ToleranceFor"];
                    // The window enum is turned into a short through GetHashCode and used as the
                    // name suffix; it is read here for every type, so the relocation reset further
                    // down gets the current window index even when ToleranceFor is not FFT.
                    twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();

                    switch ((ToleranceFor)toleranceFor.Value)
                    {
                        case ToleranceFor.FFT:
                            twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                            // The slot is written before the recalculation below, which takes the
                            // window index and the window's TOTAL_RMS output value.
                            model.SetupParameters["ToleranceWindowUpperLimit" + twWindow].Value = parameter.Value;
                            // Only windows whose ToleranceValue is Sum get their ToleranceResult
                            // recomputed here; other value kinds keep their current result until
                            // another check runs.
                            if ((ToleranceValue)model.SetupParameters["ToleranceValue" + twWindow].Value == ToleranceValue.Sum)
                                model.OutputParameters["ToleranceResult" + twWindow].SetValue(postProcessing.CalculateToleranceResultForDeltaWindow(twWindow,
                                                                                            model.OutputParameters["TOTAL_RMS" + twWindow].ValueDouble));
                            break;
                        case ToleranceFor.LAeq:
                            dummy = "LAeq";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            // LAeq and LBeq both check the LACeq value, just as LAF and LBF below
                            // both check LACF, so the A and B variants share one result channel.
                            postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
                            break;
                        case ToleranceFor.LBeq:
                            dummy = "LBeq";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
                            break;
                        case ToleranceFor.LAF:
                            dummy = "LAF";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACF");
                            break;
                        case ToleranceFor.LBF:
                            dummy = "LBF";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACF");
                            break;
                        case ToleranceFor.AverageRPM:
                            dummy = "RPM";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            // The two RPM kinds check different processed values: average RPM uses
                            // Proc_LRPM and instantaneous RPM uses Proc_IRPM.
                            postProcessing.CheckSingleValueOnToleranceWindow("Proc_LRPM");
                            break;
                        case ToleranceFor.InstantaneousRPM:
                            dummy = "InstRPM";
                            model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("Proc_IRPM");
                            break;
                        // An unknown ToleranceFor writes no slot, but the checks and notifications
                        // after the switch still run.
                        default:
                            break;

                    }

                    var isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
                    // The full exceedance check runs only while no measurement is running and
                    // batch editing is off, so batch edits of several windows do not trigger a
                    // check after each single value.
                    if (!IsRunning() && !isBatchMode)
                    {
                        postProcessing.CheckToleranceExceedance(false);
                    }

                    // tw_rms_setupChanged is the flag left by the before-change handler for an FFT
                    // window; this handler acts on whatever value it holds and does not clear it.
                    if (tw_rms_setupChanged)
                    {
                        ActionsAfterChange();
                        ResetStartMeasurementOnRelocation(twWindow);
                    }

                    // Reached for every Value or Defaulted change, including the default case.
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Validates a proposed upper limit before it is stored. It reads the matching lower limit
        /// for the current ToleranceFor and refuses infinite values or values below that lower
        /// limit. Setting eventArgs.Fail rejects the change, and the return skips the FFT
        /// setup-change tracking at the end. Only Value changes are checked.
        /// </summary>
        private void ToleranceUpperLimitBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            if (eventArgs.Part != ParameterChange.Value)
                return;

            double lowerLimit = 0;
            string dummy = "";
            var isBatchMode = false;
            // Window index used both for the FFT lower-limit slot name and for RMS_TWSetupChanged.
            short twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
            IParameter toleranceForParameter = model.SetupParameters["ToleranceFor"];
            switch ((ToleranceFor)toleranceForParameter.Value)
            {
                case ToleranceFor.FFT:
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + twWindow].Value;
                    break;
                case ToleranceFor.LAeq:
                    dummy = "LAeq";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                case ToleranceFor.LBeq:
                    dummy = "LBeq";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                case ToleranceFor.LAF:
                    dummy = "LAF";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                case ToleranceFor.LBF:
                    dummy = "LBF";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                case ToleranceFor.AverageRPM:
                    dummy = "RPM";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                case ToleranceFor.InstantaneousRPM:
                    dummy = "InstRPM";
                    lowerLimit = (double)model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value;
                    break;
                // With an unknown ToleranceFor, lowerLimit stays 0, so any negative upper limit,
                // e.g. -1, is refused.
                default:

                    break;
            }
            isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
            // Batch edits, recalls and template loading skip both checks, so values arriving that
            // way are stored without warnings even if they would fail them.
            if (!isBatchMode && !((FFTModel)templateModel).isRecall && !((FFTModel)templateModel).isTemplateLoading)
            {
                if (double.IsInfinity((double)eventArgs.NewValue))
                {
                    string message = model.Localization.GetString("GUI.Warning.UpperLimitZero");
                    model.QueryUser(string.Format(message, eventArgs.NewValue.ToString()), PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;
                    return;
                }
                // The comparison is strict: lower 2.0 with new upper 2.0 passes, while new upper
                // 1.5 gives 2.0 > 1.5 and is refused.
                if (lowerLimit > (double)eventArgs.NewValue)
                {
                    string message = model.Localization.GetString("GUI.Warning.UpperLimitInvalid");
                    model.QueryUser(string.Format(message, eventArgs.NewValue.ToString()), PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;
                    return;
                }
            }
            // Only FFT windows record whether the RMS window setup changed; the after-change
            // handler reads this flag to decide on ActionsAfterChange and the relocation reset.
            if ((ToleranceFor)toleranceForParameter.Value == ToleranceFor.FFT)
            {
                tw_rms_setupChanged = RMS_TWSetupChanged("UpperLimit", twWindow, eventArgs);
            }
        }

        /// <summary>
        /// Mirror of the upper-limit after-change handler for the lower limit. It writes the
        /// accepted value into the slot chosen by ToleranceFor and recomputes Sum results for FFT
        /// windows. It then turns batch mode off, checks exceedance when idle, and runs the
        /// setup-change actions when flagged. Only Value and Defaulted changes are handled.
        /// </summary>
        private void ToleranceLowerLimitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            short twWindow = 0;
            string dummy = "";

            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    IParameter toleranceFor = model.SetupParameters["ToleranceFor"];
                    twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                    switch ((ToleranceFor)toleranceFor.Value)
                    {
                        case ToleranceFor.FFT:
                            twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                            model.SetupParameters["ToleranceWindowLowerLimit" + twWindow].Value = parameter.Value;
                            // As for the upper limit, only windows whose ToleranceValue is Sum get
                            // ToleranceResult recomputed from TOTAL_RMS of that window.
                            if ((ToleranceValue)model.SetupParameters["ToleranceValue" + twWindow].Value == ToleranceValue.Sum)
                                model.OutputParameters["ToleranceResult" + twWindow].SetValue(postProcessing.CalculateToleranceResultForDeltaWindow(twWindow,
                                                                                            model.OutputParameters["TOTAL_RMS" + twWindow].ValueDouble));
                            break;
                        case ToleranceFor.LAeq:
                            dummy = "LAeq";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
                            break;
                        case ToleranceFor.LBeq:
                            dummy = "LBeq";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACeq");
                            break;
                        case ToleranceFor.LAF:
                            dummy = "LAF";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACF");
                            break;
                        case ToleranceFor.LBF:
                            dummy = "LBF";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("LACF");
                            break;
                        case ToleranceFor.AverageRPM:
                            dummy = "RPM";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("Proc_LRPM");
                            break;
                        case ToleranceFor.InstantaneousRPM:
                            dummy = "InstRPM";
                            model.SetupParameters["ToleranceWindowLowerLimit" + dummy].Value = parameter.Value;
                            postProcessing.CheckSingleValueOnToleranceWindow("Proc_IRPM");
                            break;
                        default:
                            break;
                    }

                    // Editing a lower limit always ends batch mode, unlike the upper-limit
                    // handler, which only reads the flag. The window-number handler restores the
                    // flag after it loads a window's values.
                    model.SetupParameters["ToleranceSetupBatchMode"].SetValue(false);

                    // Because batch mode was just turned off, the exceedance check here depends
                    // only on whether a measurement is running.
                    if (!IsRunning())
                    {
                        postProcessing.CheckToleranceExceedance(false);
                    }

                    if (tw_rms_setupChanged)
                    {
                        ActionsAfterChange();
                        ResetStartMeasurementOnRelocation(twWindow);
                    }

                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Validates a proposed lower limit against the stored upper limit of the current
        /// ToleranceFor. It refuses infinite values and values above that upper limit by setting
        /// Fail after a localized warning. For FFT windows it also records whether the RMS window
        /// setup changed. Only Value changes are checked.
        /// </summary>
        private void ToleranceLowerLimitBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            if (eventArgs.Part != ParameterChange.Value)
                return;

            double upperLimit = 0;
            string dummy = "";
            var isBatchMode = false;
            short twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
            IParameter toleranceForParameter = model.SetupParameters["ToleranceFor"];
            switch ((ToleranceFor)toleranceForParameter.Value)
            {
                case ToleranceFor.FFT:
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + twWindow].Value;
                    // Batch mode is read only for FFT windows; for the single-value kinds
                    // isBatchMode stays false, so there only recall or template loading skips the
                    // checks.
                    isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
                    break;
                case ToleranceFor.LAeq:
                    dummy = "LAeq";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                case ToleranceFor.LBeq:
                    dummy = "LBeq";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                case ToleranceFor.LAF:
                    dummy = "LAF";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                case ToleranceFor.LBF:
                    dummy = "LBF";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                case ToleranceFor.AverageRPM:
                    dummy = "RPM";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                case ToleranceFor.InstantaneousRPM:
                    dummy = "InstRPM";
                    upperLimit = (double)model.SetupParameters["ToleranceWindowUpperLimit" + dummy].Value;
                    break;
                // With an unknown ToleranceFor, upperLimit stays 0, so any positive lower limit,
                // e.g. 0.5, is refused.
                default:

                    break;
            }

            if (!isBatchMode && !((FFTModel)templateModel).isRecall && !((FFTModel)templateModel).isTemplateLoading)
            {
                if (double.IsInfinity((double)eventArgs.NewValue))
                {
                    string message = model.Localization.GetString("GUI.Warning.LowerLimitZero");
                    model.QueryUser(string.Format(message, eventArgs.NewValue.ToString()), PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;
                    return;
                }
                // Strict comparison: a lower limit equal to the upper limit is accepted; upper 4.0
                // with new lower 4.5 is refused.
                if ((double)eventArgs.NewValue > upperLimit)
                {
                    string message = model.Localization.GetString("GUI.Warning.LowerLimitInvalid");
                    model.QueryUser(string.Format(message, eventArgs.NewValue.ToString()), PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;
                    return;
                }
            }

            // A rejected value returns before this point, so the flag keeps its previous value
            // when validation fails.
            if ((ToleranceFor)toleranceForParameter.Value == ToleranceFor.FFT)
            {
                tw_rms_setupChanged = RMS_TWSetupChanged("LowerLimit", twWindow, eventArgs);
            }
        }

        /// <summary>
        /// Loads the stored setup of the newly selected tolerance window into the unsuffixed
        /// editing parameters, so the editors show that window's check flag, value kind, limits,
        /// caption and frequency range. Here the index comes from the sender's own value rather
        /// than from the ToleranceWindowNumber setup parameter.
        /// </summary>
        private void ToleranceWindowNumberAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            short twWindow = 0;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // For a window index of 2, the reads below come from ToleranceCheck2,
                    // ToleranceValue2, ToleranceWindowUpperLimit2 and so on.
                    twWindow = (short)((ToleranceWindowNumber)parameter.Value).GetHashCode();
                    IParameter toleranceCheck = model.SetupParameters["ToleranceCheck"];
                    IParameter toleranceValue = model.SetupParameters["ToleranceValue"];
                    IParameter twUpperLimit = model.SetupParameters["ToleranceWindowUpperLimit"];
                    IParameter twLowerLimit = model.SetupParameters["ToleranceWindowLowerLimit"];
                    IParameter toleranceCaption = model.SetupParameters["ToleranceCaption"];
                    IParameter toleranceFreqRngeUppLimit = model.SetupParameters["ToleranceFreqRangeUpperLimit"];
                    IParameter toleranceFreqRngeLowLimit = model.SetupParameters["ToleranceFreqRangeLowerLimit"];

                    // Batch mode is read before the copies, because writing the editing parameters
                    // can change it; the lower-limit after-change handler in this class turns it
                    // off.
                    var isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;

                    // The editing parameters are set through Value, so any handlers attached to
                    // them run for each copy, in this order.
                    toleranceCheck.Value = model.SetupParameters["ToleranceCheck" + twWindow].Value;
                    toleranceValue.Value = model.SetupParameters["ToleranceValue" + twWindow].Value;
                    twUpperLimit.Value = model.SetupParameters["ToleranceWindowUpperLimit" + twWindow].Value;
                    twLowerLimit.Value = model.SetupParameters["ToleranceWindowLowerLimit" + twWindow].Value;
                    toleranceCaption.Value = model.SetupParameters["ToleranceCaption" + twWindow].Value;
                    toleranceFreqRngeLowLimit.Value = model.SetupParameters["ToleranceFreqRangeLowerLimit" + twWindow].Value;
                    toleranceFreqRngeUppLimit.Value = model.SetupParameters["ToleranceFreqRangeUpperLimit" + twWindow].Value;

                    // Restores batch mode if it was on before the copies; if it was off, it is
                    // left as the copies leave it.
                    if (isBatchMode)
                    {
                        model.SetupParameters["ToleranceSetupBatchMode"].SetValue(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Rejects an empty caption or one longer than MAX_TOL_WINDOWS characters before it is
        /// stored. Only Value changes are checked.
        /// </summary>
        private void ToleranceCaptionBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (((string)eventArgs.NewValue).Length < 1 || ((string)eventArgs.NewValue).Length > MAX_TOL_WINDOWS)
                    {
                        // Fail is set before the warning is shown, so the caption is refused
                        // whatever the user answers.
                        eventArgs.Fail = true;
                        string message = model.Localization.GetString("GUI.Warning.ToleranceCaptionInvalid");
                        PopUpAnswer answer = model.QueryUser(String.Format(message, new object[] { }), PopUpButtons.Ok, PopUpSeverity.Warning);
                        if (answer == PopUpAnswer.Ok)
                            eventArgs.Fail = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores an accepted caption in the slot for the current ToleranceFor and renames the
        /// related output parameters after it. For FFT windows it builds names from the caption
        /// plus localized suffixes. For the single-value kinds it renames that kind's result
        /// output. Only Value and Defaulted changes are handled.
        /// </summary>
        private void ToleranceCaptionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            short twWindow = 0;
            string dummy = "";

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    IParameter toleranceFor = model.SetupParameters["ToleranceFor"];
                    switch ((ToleranceFor)toleranceFor.Value)
                    {
                        // The window index is read only in the FFT branch, because the other kinds
                        // use fixed suffixes.
                        case ToleranceFor.FFT:
                            twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                            string tWRMS = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
                            string tWMAX = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWMAX");
                            string tWRPM = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRPM");
                            string tWLAF = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLAF");
                            string tWLBF = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLBF");
                            model.SetupParameters["ToleranceCaption" + twWindow].Value = (string)parameter.Value;
                            model.OutputParameters["ToleranceResult" + twWindow].LocalName = (string)parameter.Value;
                            // Each output's display name is the caption followed by a localized
                            // suffix, e.g. a caption of Gear gives TOTAL_RMS3 the name Gear plus
                            // the TWRMS text for window 3.
                            model.OutputParameters["TOTAL_RMS" + twWindow].LocalName = (string)parameter.Value + tWRMS;
                            model.OutputParameters["MAX_RMS" + twWindow].LocalName = (string)parameter.Value + tWMAX;
                            model.OutputParameters["TW_RPM" + twWindow].LocalName = (string)parameter.Value + tWRPM;
                            // TW_LAF gets the LAF suffix for AZ or AC broadband weighting and the
                            // LBF suffix for BC or CZ; with any other weighting its name is left
                            // unchanged.
                            if ((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AZ ||
                                (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC)
                                model.OutputParameters["TW_LAF" + twWindow].LocalName = (string)parameter.Value + tWLAF;
                            else if ((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.BC ||
                                    (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.CZ)
                                model.OutputParameters["TW_LAF" + twWindow].LocalName = (string)parameter.Value + tWLBF;
                            break;
                        case ToleranceFor.LAeq:
                            dummy = "LAeq";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            // LAeq and LBeq rename the same ToleranceResultLACeq output, and LAF
                            // and LBF below share ToleranceResultLACF, matching the shared checks
                            // in the limit handlers.
                            model.OutputParameters["ToleranceResultLACeq"].LocalName = (string)parameter.Value;
                            break;
                        case ToleranceFor.LBeq:
                            dummy = "LBeq";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            model.OutputParameters["ToleranceResultLACeq"].LocalName = (string)parameter.Value;
                            break;
                        case ToleranceFor.LAF:
                            dummy = "LAF";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            model.OutputParameters["ToleranceResultLACF"].LocalName = (string)parameter.Value;
                            break;
                        case ToleranceFor.LBF:
                            dummy = "LBF";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            model.OutputParameters["ToleranceResultLACF"].LocalName = (string)parameter.Value;
                            break;
                        case ToleranceFor.AverageRPM:
                            dummy = "RPM";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            // The RPM kinds use their suffix directly, giving ToleranceResultRPM
                            // and ToleranceResultInstRPM.
                            model.OutputParameters["ToleranceResult" + dummy].LocalName = (string)parameter.Value;
                            break;
                        case ToleranceFor.InstantaneousRPM:
                            dummy = "InstRPM";
                            model.SetupParameters["ToleranceCaption" + dummy].Value = (string)parameter.Value;
                            model.OutputParameters["ToleranceResult" + dummy].LocalName = (string)parameter.Value;
                            break;
                        default:
                            break;
                    }
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Validates a new upper frequency for the current FFT window. The value must lie between
        /// the window's stored lower frequency and X_MAX_DEFAULT, both ends included. The
        /// setup-change flag is recorded whenever the value is not rejected.
        /// </summary>
        private void FrequencyRangeUpperLimitBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
                return;
            short twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
            // Read before the Part switch, so the window's lower frequency slot is looked up for
            // every change part; the cast requires the stored value to be a boxed float.
            float tw_XMin = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + twWindow].Value;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    float xResolution = X_MAX_DEFAULT;
                    var isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
                    if (!isBatchMode)
                    {
                        // Example: with a lower frequency of 100, a new upper of 50 fails the
                        // first test and a value above X_MAX_DEFAULT fails the second; 100 itself
                        // is accepted.
                        if (tw_XMin > (float)eventArgs.NewValue || xResolution < (float)eventArgs.NewValue)
                        {
                            // An out-of-range value during recall or template loading is not
                            // refused; it passes on to the setup-change tracking and is stored.
                            if (!((FFTModel)templateModel).isRecall && !((FFTModel)templateModel).isTemplateLoading)
                            {
                                string message = model.Localization.GetString("GUI.Warning.FrequencyRangeInvalid");
                                model.QueryUser(string.Format(message, tw_XMin.ToString(), xResolution.ToString(), eventArgs.NewValue.ToString()), PopUpButtons.Ok, PopUpSeverity.Warning);
                                eventArgs.Fail = true;
                                return;
                            }
                        }
                    }

                    // Runs in batch mode too, so batch edits still set tw_rms_setupChanged for the
                    // after-change handler.
                    tw_rms_setupChanged = RMS_TWSetupChanged("TopFrequency", twWindow, eventArgs);
                    break;
            }
        }

        /// <summary>
        /// Stores an accepted upper frequency in the slot of the current window. It checks
        /// exceedance only when idle and outside batch mode, and runs the setup-change actions when
        /// the before-change handler flagged them. Only Value and Defaulted changes are handled.
        /// </summary>
        private void FrequencyRangeUpperLimitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            short twWindow = 0;
            IParameter parameter = sender as IParameter;

            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    twWindow = (short)((ToleranceWindowNumber)model.SetupParameters["ToleranceWindowNumber"].Value).GetHashCode();
                    // Unlike the limit handlers, this one does not look at ToleranceFor; the value
                    // always goes to the numbered FFT window slot.
                    model.SetupParameters["ToleranceFreqRangeUpperLimit" + twWindow].Value = (float)parameter.Value;

                    var isBatchMode = (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;
                    if (!IsRunning() && !isBatchMode)
                    {
                        postProcessing.CheckToleranceExceedance(false);
                    }

                    if (tw_rms_setupChanged)
                    {
                        ActionsAfterChange();
                        ResetStartMeasurementOnRelocation(twWindow);
                    }

                    SetupParameterChanged(true);
                    break;
            }
        }
        #endregion
    }
}
