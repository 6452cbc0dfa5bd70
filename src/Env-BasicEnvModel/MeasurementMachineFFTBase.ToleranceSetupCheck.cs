/*
 * Decides whether a proposed change to a tolerance-window setup parameter needs the running
 * measurement to be confirmed or restarted, and removes the machine's parameter event
 * subscriptions when it is disposed. HasSetupChanged compares a window's stored value with the
 * proposed new value and can report a change only when tolerances apply to FFT results.
 * RMS_TWSetupChanged builds on that answer. It checks whether a linear-averaged measurement has
 * already run, then either runs the pre-change actions or asks for confirmation, and vetoes the
 * change through the before-change event args when it is declined. Dispose unhooks the handlers,
 * stops the voltage generator thread and disposes post-processing, then defers to the base class.
 */
using System;
using PRIROLOR.Platform;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Represents the Measurement Machine in basic environment container for FFT base supported channels.
    /// </summary>
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region TOLERANCE ASSESSMENT: private utility functions related to Tolerance windows setup

        /// <summary>
        /// Returns true only when ToleranceFor is FFT and the new value differs from the stored
        /// value for the given window. A change to ToleranceValue always counts. Every other
        /// handled parameter counts only when the window's ToleranceValue is Peak. Parameter names
        /// that no case handles give false.
        /// </summary>
        private bool HasSetupChanged(string changedParameter, short winNumber,
            PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
        {
            bool toleranceSetupChanged = false;

            ToleranceFor toleranceFor = (ToleranceFor)model.SetupParameters["ToleranceFor"].Value;

            // In any tolerance mode other than FFT the switch is skipped, so the method returns
            // false whatever changed.
            if (toleranceFor == ToleranceFor.FFT)
            {
                switch (changedParameter)
                {
                    case "ToleranceCheck":
                        // Per-window keys are built by appending the window number, so winNumber 3
                        // reads "ToleranceCheck3". The empty branch means an unchanged value is
                        // not reported as a change.
                        if ((ToleranceCheck)model.SetupParameters["ToleranceCheck" + winNumber].Value
                                                    == (ToleranceCheck)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            // A new check setting only matters when the window evaluates peak
                            // values.
                            if (((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value)
                                                                            == ToleranceValue.Peak)
                                toleranceSetupChanged = true;
                        }
                        break;

                    case "ToleranceValue":
                        if ((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value
                                                            == (ToleranceValue)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            // Changing the value type always counts, even away from or to Peak,
                            // because it changes what the window evaluates.
                            toleranceSetupChanged = true;
                        }
                        break;

                    case "TopFrequency":
                        // The event name TopFrequency maps to the setup key
                        // ToleranceFreqRangeUpperLimit. Both sides are unboxed as float, so
                        // NewValue must box a float or the cast throws InvalidCastException.
                        if ((float)model.SetupParameters["ToleranceFreqRangeUpperLimit" + winNumber].Value
                                                            == (float)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            if (((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value)
                                                                            == ToleranceValue.Peak)
                                toleranceSetupChanged = true;
                        }
                        break;

                    case "BottomFrequency":
                        // BottomFrequency maps to ToleranceFreqRangeLowerLimit, with the same
                        // float unboxing rule as the upper limit.
                        if ((float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + winNumber].Value
                            == (float)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            if (((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value)
                                                                            == ToleranceValue.Peak)
                                toleranceSetupChanged = true;
                        }

                        break;

                    case "UpperLimit":
                        // UpperLimit maps to ToleranceWindowUpperLimit and is compared as double
                        // with exact equality. For example, 1.0 against 1.0000001 counts as a
                        // difference.
                        if ((double)model.SetupParameters["ToleranceWindowUpperLimit" + winNumber].Value
                            == (double)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            if (((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value)
                                                                            == ToleranceValue.Peak)
                                toleranceSetupChanged = true;
                        }
                        break;

                    case "LowerLimit":
                        // LowerLimit maps to ToleranceWindowLowerLimit, with the same double
                        // unboxing and exact comparison as the upper limit.
                        if ((double)model.SetupParameters["ToleranceWindowLowerLimit" + winNumber].Value
                            == (double)eventArgs.NewValue)
                        {
                        }
                        else
                        {
                            if (((ToleranceValue)model.SetupParameters["ToleranceValue" + winNumber].Value)
                                                                            == ToleranceValue.Peak)
                                toleranceSetupChanged = true;
                        }
                        break;
                }
            }

            return toleranceSetupChanged;
        }

        /// <summary>
        /// Returns true only after ActionsBeforeChange has run for an accepted change. False covers
        /// both "no action needed" and "user declined". Callers can tell the two apart because only
        /// a declined change sets eventArgs.Fail.
        /// </summary>
        private bool RMS_TWSetupChanged(string changedParameter, short winNumber,
            PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
        {
            // When measurements are not supported, nothing is checked and nothing is changed.
            if (measurementsSupported)
            {
                // Read before the change assessment so that batch mode can bypass the confirmation
                // prompt below.
                bool ToleranceSetupBatchMode =
                    (bool)model.SetupParameters["ToleranceSetupBatchMode"].Value;

                if (HasSetupChanged(changedParameter, winNumber, eventArgs))
                {
                    // A restart matters only if a measurement has already run (non-zero elapsed
                    // time) and linear averaging is active; in every other case the change goes
                    // through with no prompt and false is returned.
                    if ((model.OutputParameters["ElapsedTime"].ValueTimeSpan.Ticks != 0)  &&
                        ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Linear))
                    {
                        // Batch mode skips the prompt only when SetupChangeWarningNeeded also
                        // returns true. Batch mode with no warning needed, or non-batch mode,
                        // falls through to ConfirmChange.
                        if (ToleranceSetupBatchMode && SetupChangeWarningNeeded())
                        {
                            ActionsBeforeChange();
                            return true;
                        }
                        else
                        {
                            // ActionsBeforeChange runs before the new value is applied, because
                            // this path works on before-change event args.
                            if (ConfirmChange(ConfirmedChange.Setup))
                            {
                                ActionsBeforeChange();
                                return true;
                            }
                            // Setting Fail on the before-change args rejects the pending parameter
                            // change, so the stored value stays as it was.
                            eventArgs.Fail = true;
                            return false;
                        }
                    }
                }
                // Reached when no relevant change was detected or no linear-averaged measurement
                // has run. The change proceeds without any pre-change actions.
                return false;
            }
            return false;
        }
        #endregion TOLERANCE ASSESSMENT: private utility functions related to Tolerance windows setup

        /// <summary>
        /// To dispose all the references created in the measurement machine constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposed is already set, nothing here runs, including the base Dispose call.
            if (!disposed)
            {
                if (disposing)
                {
                    // Each removal must name the same handler instance that was attached. Removing
                    // a delegate that was never added does nothing, and a handler left attached
                    // keeps the parameter collection referencing this machine.
                    setupParameters["Span"].AfterChange -= SpanAfterChangeHandler;
                    setupParameters["Span"].BeforeChange -= SpanBeforeChangeHandler;

                    setupParameters["CentreFrequency"].AfterChange -= CentreFrequencyAfterChangeHandler;
                    setupParameters["CentreFrequency"].BeforeChange -= CentreFrequencyBeforeChangeHandler;

                    setupParameters["Lines"].AfterChange -= FrequencyLinesAfterChangeHandler;
                    setupParameters["Lines"].BeforeChange -= FrequencyLinesBeforeChangeHandler;

                    // ToleranceFor and ToleranceWindowNumber have only an after-change handler to
                    // remove.
                    setupParameters["ToleranceFor"].AfterChange -= ToleranceForAfterChangeHandler;

                    setupParameters["ToleranceCheck"].AfterChange -= ToleranceCheckAfterChangeHandler;
                    setupParameters["ToleranceCheck"].BeforeChange -= ToleranceCheckBeforeChangeHandler;

                    setupParameters["ToleranceValue"].BeforeChange -= ToleranceValueBeforeChangeHandler;
                    setupParameters["ToleranceValue"].AfterChange -= ToleranceValueAfterChangeHandler;

                    setupParameters["ToleranceWindowNumber"].AfterChange -= ToleranceWindowNumberAfterChangeHandler;

                    setupParameters["ToleranceWindowLowerLimit"].AfterChange -= ToleranceLowerLimitAfterChangeHandler;
                    setupParameters["ToleranceWindowLowerLimit"].BeforeChange -= ToleranceLowerLimitBeforeChangeHandler;

                    setupParameters["ToleranceWindowUpperLimit"].AfterChange -= ToleranceUpperLimitAfterChangeHandler;

                    setupParameters["ToleranceWindowUpperLimit"].BeforeChange -= ToleranceUpperLimitBeforeChangeHandler;

                    setupParameters["ToleranceCaption"].AfterChange -= ToleranceCaptionAfterChangeHandler;
                    setupParameters["ToleranceCaption"].BeforeChange -= ToleranceCaptionBeforeChangeHandler;

                    setupParameters["ToleranceFreqRangeUpperLimit"].AfterChange -= FrequencyRangeUpperLimitAfterChangeHandler;

                    setupParameters["ToleranceFreqRangeUpperLimit"]
                                               .BeforeChange -=
                                               FrequencyRangeUpperLimitBeforeChangeHandler;

                    setupParameters["ToleranceFreqRangeLowerLimit"].AfterChange -= FrequencyRangeLowerLimitAfterChangeHandler;

                    setupParameters["ToleranceFreqRangeLowerLimit"]
                                                .BeforeChange -=
                                                FrequencyRangeLowerLimitBeforeChangeHandler;


                    // Display, unit and scaling parameters each have a before-change and
                    // after-change pair removed separately.
                    setupParameters["SpectrumDisplay"].BeforeChange -= SpectrumDisplayBeforeChangeHandler;
                    setupParameters["SpectrumDisplay"].AfterChange -= SpectrumDisplayAfterChangeHandler;

                    setupParameters["SaveAsRef"].AfterChange -= SaveAsReferenceAfterChangeHandler;
                    setupParameters["YaxisDisplay"].BeforeChange -= YAxisDisplayBeforeChangeHandler;
                    setupParameters["YaxisDisplay"].AfterChange -= YAxisDisplayAfterChangeHandler;
                    setupParameters["PhysicalUnit"].BeforeChange -= PhysicalUnitBeforeChangeHandler;
                    setupParameters["PhysicalUnit"].AfterChange -= PhysicalUnitAfterChangeHandler;

                    setupParameters["BatchMode"].AfterChange -= BatchModeAfterChangeHandler;

                    setupParameters["XMin"].AfterChange -= XMinAfterChangeHandler;

                    setupParameters["Scaling"].BeforeChange -= ScalingBeforeChangeHandler;
                    setupParameters["Scaling"].AfterChange -= ScalingAfterChangeHandler;


                    // The three weighting parameters share one pair of handlers, so each
                    // parameter's subscription has to be removed on its own.
                    setupParameters["PostWeighting"].AfterChange -= WeightingAfterChangeHandler;
                    setupParameters["PostWeighting"].BeforeChange -= WeightingBeforeChangeHandler;
                    setupParameters["PreWeighting"].AfterChange -= WeightingAfterChangeHandler;
                    setupParameters["PreWeighting"].BeforeChange -= WeightingBeforeChangeHandler;
                    setupParameters["Weighting"].AfterChange -= WeightingAfterChangeHandler;
                    setupParameters["Weighting"].BeforeChange -= WeightingBeforeChangeHandler;

                    setupParameters["MeasurementMode"].AfterChange -= MeasurementModeAfterChangeHandler;
                    setupParameters["MeasurementMode"].BeforeChange -= MeasurementModeBeforeChangeHandler;
                    setupParameters["NumberOfSpectraPerTrigger"].AfterChange -= NumberOfSpectraPerTriggerAfterChangeHandler;
                    setupParameters["NumberOfSpectraPerTrigger"].BeforeChange -= NumberOfSpectraPerTriggerBeforeChangeHandler;

                    setupParameters["WindowType"].AfterChange -= WindowTypeAfterChangeHandler;
                    setupParameters["WindowType"].BeforeChange -= WindowTypeBeforeChangeHandler;

                    setupParameters["NumberOfAverageSpectra"].AfterChange -= AverageSpectraAfterChangeHandler;
                    setupParameters["NumberOfAverageSpectra"].BeforeChange -= AverageSpectraBeforeChangeHandler;

                    setupParameters["AveragingType"].AfterChange -= AveragingTypeAfterChangeHandler;
                    setupParameters["AveragingType"].BeforeChange -= AveragingTypeBeforeChangeHandler;

                    setupParameters["NumberOfTriggers"].AfterChange -= NumberOfTriggersAfterChangeHandler;
                    setupParameters["NumberOfTriggers"].BeforeChange -= NumberOfTriggersBeforeChangeHandler;

                    setupParameters["SignalType"].AfterChange -= SignalTypeAfterChangeHandler;
                    setupParameters["SignalType"].BeforeChange -= SignalTypeBeforeChangeHandler;

                    // The RPM outputs are reached through model.OutputParameters rather than the
                    // outputParameters collection used for the full-scale outputs.
                    model.OutputParameters["Raw_LRPM"].AfterChange -= LatchedRPM_AfterChangeHandler;
                    model.OutputParameters["Raw_IRPM"].AfterChange -= InstantaneousRPM_AfterChangeHandler;


                    outputParameters["FullScaleLevel"].
                        AfterChange -= FullScaleLevelAfterChangeHandler;

                    // The second channel's full-scale output shares the same handler as the
                    // default one, so both subscriptions must be removed.
                    outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].
                        AfterChange -= FullScaleLevelAfterChangeHandler;

                    // setup parameter changed event handler.
                    setupParameters["FullScaleLevel"].
                        AfterChange -= SetupFullScaleLevelAfterChangeHandler;

                    // The current spectrum output has only an after-change handler attached here.
                    outputParameters["CurrentSpectrum"].AfterChange -= CurrentSpectrumAfterChangeHandler;

                    // Broad-band and peak frequency weightings each have their own before-change
                    // and after-change pair.
                    setupParameters["BroadBandFreqWeight"].AfterChange -= BroadBandFreqWeightAfterChangeHandler;
                    setupParameters["BroadBandFreqWeight"].BeforeChange -= BroadBandFreqWeightBeforeChangeHandler;
                    setupParameters["PeakFreqWeight"].AfterChange -= PeakFreqWeightAfterChangeHandler;
                    setupParameters["PeakFreqWeight"].BeforeChange -= PeakFreqWeightBeforeChangeHandler;



                    // The flag asks the voltage generator thread to stop. The loop below then
                    // polls every 10 ms until the thread has exited, so Dispose continues only
                    // once the thread has ended.
                    stopGeneratingVoltageThread = true;

                    if (this.voltageGeneratorThread != null)
                    {
                        while (this.voltageGeneratorThread.IsAlive)
                        {
                            PRIROLOR.Platform.Utility.DotNETExtensions.
                                System.Threading.Thread.Sleep(10);
                        }
                    }

                    // The callback is detached before post-processing is disposed, so disposal
                    // cannot call back into this machine.
                    postProcessing.unlockToneAssessmentOnNT -= UnlockToneAssessmentOnNT;

                    postProcessing.Dispose();

                    // The LACF output subscription is removed last, after post-processing has been
                    // released.
                    model.OutputParameters["LACF"].AfterChange -= LACFAfterChangeHandler;
                }
                // Runs whether disposing is true or false, while the managed cleanup above runs
                // only when disposing is true.
                base.Dispose(disposing);
            }
        }
    }
}
