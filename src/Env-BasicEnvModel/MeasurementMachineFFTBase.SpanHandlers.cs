/*
 * Handles the setup parameter events for span, FFT lines and centre frequency on an FFT
 * measurement machine. Each new value is pushed to post-processing, to the frontend settings when
 * measurements are supported, and to the axis descriptors of the Proc_FFT and Proc_MAX outputs. A
 * span change first recomputes samplingFrequency, which UpdateDelayValue and UpdateHoldOffValue
 * then use to turn delay and hold-off times into sample counts. Each after-change path recomputes
 * record length from span and lines. Defaulted paths also refresh averaging time, noise bandwidth
 * and the viewport, then restart a measurement that was running before the change. The remaining
 * methods handle the tone-assessment licence and its execution, plus instantaneous RPM output.
 */
using System;
using System.Linq;
using System.Text;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using System.Timers;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region Event Handlers

        /// <summary>
        /// Reacts to a span change. The Value part pushes the span, recomputes record length and
        /// re-derives delay and hold-off. The Defaulted part does the same and also recentres the
        /// viewport, recalculates averaging time and noise bandwidth, and restarts a running
        /// measurement.
        /// </summary>
        private void SpanAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Events whose sender is not an IParameter are ignored.
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            ConstantBandwidthAxisDescriptor cabandwidthDesc;

            IParameter fftOutputParam = model.OutputParameters["Proc_FFT"];
            IParameter maxOutputParam = model.OutputParameters["Proc_MAX"];
            IParameter delayParam = model.SetupParameters["Delay"];
            IParameter holdOffParam = model.SetupParameters["HoldOffTime"];

            bool isCurrentlyRunning = wasRunning;  // Running state before changing the parameter

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        // The frontend is updated only when measurements are supported, but
                        // post-processing always receives the new span.
                        frontend.Settings.FrequencySpan = (int)param.Value;
                    }
                    postProcessing.Span = (int)param.Value;
                    // This must run before UpdateDelayValue and UpdateHoldOffValue below, because
                    // both convert times to counts using the samplingFrequency set here.
                    CalculateSamplingFrequency((FFTSpan)param.Value);

                    // The same descriptor key is read from both Proc_FFT and Proc_MAX, so the two
                    // outputs keep an identical span on their axis.
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.Span = (int)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.Span = (int)param.Value;

                    FFTSpan spanTrigger = (FFTSpan)model.SetupParameters["Span"].Value;
                    FFTLines fftLines = (FFTLines)model.SetupParameters["Lines"].Value;
                    // Resolution is the span's numeric value divided by the line count. For
                    // example, a span value of 1000 over 400 lines gives a resolution of 2.5 and a
                    // record length of 0.4.
                    double resolution = (((double)spanTrigger.GetHashCode()) / (((int)fftLines.GetHashCode())));
                    double recordLength = 1 / resolution;
                    // Record lengths under one second select milliseconds as the output unit, and
                    // longer ones select seconds. The stored value is recordLength either way.
                    if (1 / resolution < 1)
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.Unitms;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.Unitms;
                    }
                    else
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.UnitSecond;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.UnitSecond;
                    }
                    setupParameters["RecordLengthDisplay"].Value = recordLength;
                    vibrationUnitConversionScaled.RecordLength = recordLength;

                    setupParameters["RecordLength"].Value = recordLength;
                    // Post-processing is reset only after the span and record length it relies on
                    // have been updated.
                    postProcessing.ResetParameters();

                    //Update the Delay and HoldOff time to resolve the no triggers
                    //with high PT's caused due to holdoff issue.
                    UpdateDelayValue(delayParam);
                    UpdateHoldOffValue(holdOffParam);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        frontend.Settings.FrequencySpan = (int)param.Value;
                    }
                    postProcessing.Span = (int)param.Value;

                    FFTSpan span = (FFTSpan)param.Value;
                    CalculateSamplingFrequency(span);

                    // The batchMode field is refreshed from the setup parameter. It decides
                    // whether the centre is derived from the XMin/XMax viewport or validated
                    // against the current centre.
                    batchMode = (bool)setupParameters["BatchMode"].Value;

                    if (batchMode)
                    {
                        float spanValue, firstStartValue, lastEndValue, centrefreqValue;
                        // Fail safe mechanism to make sure center and span of view port are matching
                        spanValue = span.GetHashCode();
                        firstStartValue = (float)model.SetupParameters["XMin"].Value;
                        lastEndValue = (float)model.SetupParameters["XMax"].Value;
                        // The centre is the middle of the viewport, pulled inward so that centre ±
                        // half span stays within 0..X_MAX_DEFAULT. For example, XMin 0 and XMax
                        // 2000 give a centre of 1000. With a span value of 5000, 1000 − 2500 is
                        // below zero, so the centre becomes 2500.
                        centrefreqValue = firstStartValue + (lastEndValue - firstStartValue) / 2;
                        if (centrefreqValue - (spanValue / 2) < 0)
                        {
                            centrefreqValue = 0 + (spanValue / 2);
                        }
                        else if (centrefreqValue + (spanValue / 2) > X_MAX_DEFAULT)
                        {
                            centrefreqValue = X_MAX_DEFAULT - (spanValue / 2);
                        }

                        model.SetupParameters["CentreFrequency"].SetValue(centrefreqValue);
                    }
                    else
                    {
                        // Outside batch mode, the current centre frequency is clamped to the new
                        // span. XMin/XMax are rewritten only if no clamp was needed.
                        ValidateCentreFreq(span);
                    }

                    // This repeats the Value-path record length calculation from the now-current
                    // Span and Lines setup parameters.
                    FFTSpan spanTrigger2 = (FFTSpan)model.SetupParameters["Span"].Value;
                    FFTLines fftLines2 = (FFTLines)model.SetupParameters["Lines"].Value;
                    double resolution2 = (((double)spanTrigger2.GetHashCode()) / (((int)fftLines2.GetHashCode())));
                    double recordLength2 = 1 / resolution2;
                    if (1 / resolution2 < 1)
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.Unitms;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.Unitms;
                    }
                    else
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.UnitSecond;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.UnitSecond;
                    }
                    setupParameters["RecordLengthDisplay"].Value = recordLength2;
                    
                    vibrationUnitConversionScaled.RecordLength = recordLength2;
                    setupParameters["RecordLength"].Value = recordLength2;
                    // Averaging time depends on span and lines, so it is recalculated after both
                    // are current.
                    CalculateAverageTime();
                    IParameter windowType = setupParameters["WindowType"];
                    // The noise bandwidth shown is 1.5 × resolution for a Hanning window, and the
                    // bare resolution for any other window. A resolution of 2.5 therefore shows
                    // 3.75 with Hanning.
                    if ((WindowType)windowType.Value == WindowType.Hanning)
                    {
                        setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * resolution2;
                    }
                    else
                    {
                        setupParameters["NoiseBandwidthDisplay"].Value = resolution2;
                    }

                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.Span = (int)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.Span = (int)param.Value;

                    UpdateDelayValue(delayParam);
                    UpdateHoldOffValue(holdOffParam);
                    ActionsAfterChange();
                    SetupParameterChanged(true);

                    // Only the Defaulted path restarts a running measurement. stopRestart
                    // suppresses the restart when the viewport has triggered it. Enter and Leave
                    // bracket the PauseContinue transition.
                    if (isCurrentlyRunning && !stopRestart) //Restart measurement in case it was running, if restart was not triggered from view port
                    {
                        Enter();
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                        Leave();
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts the delay parameter into a negative pre-trigger sample count for the frontend,
        /// clamps that count to MIN_PRETRIGGERS..MAX_PRETRIGGERS, and picks a display unit. It
        /// reads samplingFrequency, so the caller must set the rate first.
        /// </summary>
        protected void UpdateDelayValue(IParameter param)
        {
            double nanoSeconds = 0, displayScale = 0;
            //If the value of the delay is greater than 300 displays the parameter as 300 and sets the parameter value to 300
            if ((double)param.Value > 300)
            {
                param.SetValue(300);
            }
            double absValue = Math.Abs((double)param.Value);
            // The scale multiplies both the value and the sample period, so it cancels out of the
            // count. The count is effectively −(int)(value × samplingFrequency).
            if (absValue >= 1)
            {
                displayScale = 1;
            }
            else if (absValue < 1 && absValue >= 0.001)
            {
                displayScale = 1e3;
            }
            else
            {
                displayScale = 1e6;
            }

            nanoSeconds = (double)param.Value * displayScale;

            // Worked example: a delay of 0.01 at 1280 Hz uses scale 1e3. That gives 10 /
            // (1e3/1280) = 12.8, which truncates to 12, so preTriggers is −12.
            double currentTime = (double)(displayScale * (1.0 / (double)(samplingFrequency)));
            this.preTriggers = (int)(nanoSeconds / currentTime) * (-1);

            // When the count is clamped, the parameter is rewritten from the clamped count so that
            // the displayed delay matches what the frontend receives.
            if (preTriggers > MAX_PRETRIGGERS)
            {
                preTriggers = MAX_PRETRIGGERS;
                nanoSeconds = currentTime * preTriggers * (-1);
                param.Value = (double)nanoSeconds / displayScale;
            }
            else if (preTriggers < MIN_PRETRIGGERS)
            {
                preTriggers = MIN_PRETRIGGERS;
                nanoSeconds = currentTime * preTriggers * (-1);
                param.Value = (double)nanoSeconds / displayScale;
            }

            if (measurementsSupported)
            {
                this.frontend.Settings.Delay = preTriggers;
            }

            // The unit is chosen from absValue, which is measured before any pre-trigger clamping:
            // 1 and above uses Units, 0.001 up to 1 uses ms, and anything smaller uses µs.
            if (absValue >= 1)
            {
                param.UnitOutput = ModelUnits.Units;
            }
            else if (absValue < 1 && absValue >= 0.001)
            {
                param.UnitOutput = ModelUnits.Unitms;
            }
            else
            {
                param.UnitOutput = ModelUnits.Unitµs;
            }
        }

        /// <summary>
        /// This function calculates the hold off count based on the hold off 
        /// time to be sent to the frontend
        /// </summary>
        protected void UpdateHoldOffValue(IParameter param)
        {
            double nanoSeconds = 0, displayScale = 0;
            // Hold-off is limited to the range 0..300 before conversion.
            if ((double)param.Value < 0)
            {
                param.SetValue(0);
            }
            else if ((double)param.Value > 300)
            {
                param.SetValue(300);
            }
            double absValue = Math.Abs((double)param.Value);
            if (absValue >= 1)
            {
                displayScale = 1;
            }
            else if (absValue < 1 && absValue >= 0.001)
            {
                displayScale = 1e3;
            }
            else
            {
                displayScale = 1e6;
            }

            nanoSeconds = (double)param.Value * displayScale;

            double currentTime = (double)(displayScale * (1.0 / (double)(samplingFrequency)));
            // The count is (int)(value × samplingFrequency), because the display scale cancels.
            // For example, 300 at 25600 Hz gives 7,680,000.
            totalHoldOff = (int)(nanoSeconds / currentTime);

            // The count must fit in 23 bits (8,388,607). A larger or negative count is replaced by
            // that maximum, and the parameter is rewritten to match it.
            if (totalHoldOff > (int)(Math.Pow(2, 23) - 1) || totalHoldOff < 0)
            {
                totalHoldOff = (int)(Math.Pow(2, 23) - 1);
                nanoSeconds = currentTime * totalHoldOff;
                param.Value = (double)nanoSeconds / displayScale;
            }

            if (measurementsSupported)
            {
                this.frontend.Settings.HoldOffTime = totalHoldOff;
            }
            if (absValue >= 1)
            {
                param.UnitOutput = ModelUnits.Units;
            }
            else if (absValue < 1 && absValue >= 0.001)
            {
                param.UnitOutput = ModelUnits.Unitms;
            }
            else
            {
                param.UnitOutput = ModelUnits.Unitµs;
            }
        }

        /// <summary>
        /// Maps each listed span to a sampling rate of 1.28 times the frequency in its case name,
        /// for example KHz20 to 25600. A span not listed leaves samplingFrequency at its previous
        /// value.
        /// </summary>
        private void CalculateSamplingFrequency(FFTSpan changedSpan)
        {
            FFTSpan newSpan = changedSpan;
            switch (newSpan)
            {
                case FFTSpan.KHz20:
                    samplingFrequency = 25600;
                    break;

                case FFTSpan.KHz10:
                    samplingFrequency = 12800;
                    break;

                case FFTSpan.KHz5:
                    samplingFrequency = 6400;
                    break;

                case FFTSpan.KHz2:
                    samplingFrequency = 2560;
                    break;

                case FFTSpan.KHz1:
                    samplingFrequency = 1280;
                    break;

                case FFTSpan.Hz500:
                    samplingFrequency = 640;
                    break;

                case FFTSpan.Hz200:
                    samplingFrequency = 256;
                    break;

                case FFTSpan.Hz100:
                    samplingFrequency = 128;
                    break;
            }


        }

        /// <summary>
        /// These are empty virtual hooks for delay and hold-off events, which a derived class can
        /// override.
        /// </summary>
        protected virtual void DelayBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {

        }

        protected virtual void HoldOffTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {

        }

        protected virtual void DelayAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {

        }

        protected virtual void HoldOffTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {

        }

        /// <summary>
        /// Before a Defaulted change to the lines setting, asks for confirmation when measurements
        /// are supported. Declining fails the change and sets isCancel. When measurements are not
        /// supported, the change goes ahead without a prompt.
        /// </summary>
        private void FrequencyLinesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Defaulted:
                    {
                        if (measurementsSupported)
                        {
                            if (ConfirmChange(ConfirmedChange.Setup))
                            {
                                // ActionsBeforeChange runs only after the user has confirmed, and
                                // isCancel is cleared so that later handlers act on the change.
                                ActionsBeforeChange();
                                isCancel = false;
                            }
                            else
                            {
                                eventArgs.Fail = true;
                                // Create flag to indicate warning message is cancelled to avoid
                                // acting on further range chagnes
                                isCancel = true;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies a new line count to the frontend, display buffer, post-processing and axis
        /// descriptors, then recomputes record length. The Defaulted path also refreshes averaging
        /// time, noise bandwidth and the peak tolerance-window buffers, and restarts a running
        /// measurement.
        /// </summary>
        private void FrequencyLinesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            bool isCurrentlyRunning = wasRunning;  // Running state before changing the parameter
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            ConstantBandwidthAxisDescriptor cabandwidthDesc;

            IParameter fftOutputParam = model.OutputParameters["Proc_FFT"];
            IParameter maxOutputParam = model.OutputParameters["Proc_MAX"];

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        frontend.Settings.NumberOfLines = (int)param.Value;
                        // The display buffer size follows the line count only when measurements
                        // are supported.
                        fftDisplayBuffer.Lines = (int)param.Value;
                    }
                    postProcessing.NoOfLines = (int)param.Value;

                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.FFTLines = (int)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.FFTLines = (int)param.Value;

                    FFTSpan span = (FFTSpan)model.SetupParameters["Span"].Value;
                    FFTLines fftLines = (FFTLines)model.SetupParameters["Lines"].Value;
                    // This is the same resolution and record-length calculation as in the span
                    // handler, using the lines value just applied.
                    double resolution = (((double)span.GetHashCode()) / (((int)fftLines.GetHashCode())));
                    double recordLength = 1 / resolution;
                    if (1 / resolution < 1)
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.Unitms;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.Unitms;
                    }
                    else
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.UnitSecond;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.UnitSecond;
                    }
                    setupParameters["RecordLengthDisplay"].Value = recordLength;
                    setupParameters["RecordLength"].Value = recordLength;
                    vibrationUnitConversionScaled.RecordLength = recordLength;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        frontend.Settings.NumberOfLines = (int)param.Value;
                        fftDisplayBuffer.Lines = (int)param.Value;
                    }
                    postProcessing.NoOfLines = (int)param.Value;

                    FFTSpan spanTrigger = (FFTSpan)model.SetupParameters["Span"].Value;
                    FFTLines fftLines2 = (FFTLines)model.SetupParameters["Lines"].Value;
                    double resolution2 = (((double)spanTrigger.GetHashCode()) / (((int)fftLines2.GetHashCode())));
                    double recordLength2 = 1 / resolution2;
                    if (1 / resolution2 < 1)
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.Unitms;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.Unitms;
                    }
                    else
                    {
                        setupParameters["RecordLength"].UnitOutput = ModelUnits.UnitSecond;
                        setupParameters["RecordLengthDisplay"].UnitOutput = ModelUnits.UnitSecond;
                    }
                    setupParameters["RecordLengthDisplay"].Value = recordLength2;
                    setupParameters["RecordLength"].Value = recordLength2;
                    vibrationUnitConversionScaled.RecordLength = recordLength2;
                    CalculateAverageTime();
                    IParameter windowType = setupParameters["WindowType"];
                    if ((WindowType)windowType.Value == WindowType.Hanning)
                    {
                        setupParameters["NoiseBandwidthDisplay"].Value = 1.5 * resolution2;
                    }
                    else
                    {
                        setupParameters["NoiseBandwidthDisplay"].Value = resolution2;
                    }

                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.FFTLines = (int)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.FFTLines = (int)param.Value;

                    // For each tolerance window that is On with a Peak value, Raw_TW is resized to
                    // lines + 1 entries. Windows in any other state are left untouched.
                    ToleranceCheck tolCheck = ToleranceCheck.Off;
                    ToleranceValue tolValue = default(ToleranceValue);
                    for (int i = 1; i <= MAX_TOL_WINDOWS; i++)
                    {
                        tolCheck = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i.ToString()].Value;
                        tolValue = (ToleranceValue)model.SetupParameters["ToleranceValue" + i.ToString()].Value;
                        if (tolCheck == ToleranceCheck.On && ToleranceValue.Peak == tolValue)
                        {
                            short[] data = null;
                            data = (short[])model.OutputParameters["Raw_TW" + i].Value;
                            // The buffer is replaced only when its length differs. A new buffer is
                            // filled with short.MinValue, so that every bin starts below any real
                            // sample. For 400 lines this means 401 entries.
                            if (data.Length != ((int)param.Value + 1))
                            {
                                data = new short[(int)param.Value + 1];
                                for (short j = 0; j <= (int)param.Value; j++)
                                {
                                    data[j] = short.MinValue;
                                }
                                model.OutputParameters["Raw_TW" + i].SetValue(data);
                            }
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);

                    if (isCurrentlyRunning && !stopRestart) //Restart measurement in case it was running, if restart was not triggered from view port
                    {
                        Enter();
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                        Leave();
                    }
                    break;
            }
        }

        /// <summary>
        /// Validates a Defaulted centre frequency before it is applied. A centre that would push
        /// the viewport outside 0..X_MAX_DEFAULT is clamped into the parameter and the change
        /// fails. Otherwise confirmation is requested when measurements are supported.
        /// </summary>
        private void CentreFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Defaulted:
                    float newFreq = (float)eventArgs.NewValue;
                    // The requested value is kept so that the warning can show what the user
                    // entered after newFreq has been clamped.
                    float old = newFreq;

                    float oldCenterFreq = (float)model.SetupParameters["CentreFrequency"].Value;
                    if (!ValidateCentreFreq(ref newFreq))
                    {
                        // The clamped centre is written directly, and the original change is then
                        // failed.
                        param.Value = newFreq;
                        // The warning appears only when clamping lands on the existing centre,
                        // meaning the value visibly does not move.
                        if (oldCenterFreq == newFreq)
                        {
                            model.QueryUser(
                                string.Format(model.Localization.GetString("GUI.Warning.CenterFrequencyInvalid"), old.ToString()),
                                PopUpButtons.Ok, PopUpSeverity.Information);
                        }
                        eventArgs.Fail = true;
                        return;
                    }
                    if (measurementsSupported)
                    {
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            // A declined confirmation fails the change without touching the
                            // centre.
                            eventArgs.Fail = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pushes a new centre frequency to the frontend, post-processing and axis descriptors. The
        /// Defaulted path also leaves batch mode and rebuilds XMin/XMax around the centre, then
        /// restarts a running measurement.
        /// </summary>
        private void CentreFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            bool isCurrentlyRunning = wasRunning; // Running state before changing the parameter
            IParameter param = sender as IParameter;
            if (param == null)
                return;
            ConstantBandwidthAxisDescriptor cabandwidthDesc = null;

            IParameter fftOutputParam = model.OutputParameters["Proc_FFT"];
            IParameter maxOutputParam = model.OutputParameters["Proc_MAX"];

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        frontend.Settings.CenterFrequency = (float)param.Value;
                    }
                    postProcessing.CenterFrequency = (float)param.Value;

                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.CenterFrequency = (float)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.CenterFrequency = (float)param.Value;

                    postProcessing.ResetParameters();
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        frontend.Settings.CenterFrequency = (float)param.Value;
                    }
                    postProcessing.CenterFrequency = (float)param.Value;

                    FFTSpan span = (FFTSpan)model.SetupParameters["Span"].Value;
                    // The span value is truncated to short, and spanValue / 2 is integer division,
                    // so an odd span loses half a unit.
                    short spanValue = (short)span.GetHashCode();

                    // Batch mode is switched off because the viewport is now derived from the
                    // centre rather than the reverse.
                    model.SetupParameters["BatchMode"].Value = false;

                    // For example, a centre of 2500 with a span value of 1000 gives XMin 2000 and
                    // XMax 3000.
                    model.SetupParameters["XMin"].SetValue((float)param.Value - (spanValue / 2));
                    model.SetupParameters["XMax"].SetValue((float)param.Value + (spanValue / 2));

                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)fftOutputParam.Descriptors[13L];
                    cabandwidthDesc.CenterFrequency = (float)param.Value;
                    cabandwidthDesc = (ConstantBandwidthAxisDescriptor)maxOutputParam.Descriptors[13L];
                    cabandwidthDesc.CenterFrequency = (float)param.Value;

                    ActionsAfterChange();
                    SetupParameterChanged(true);

                    // Unlike the span and lines handlers, this restart does not check stopRestart.
                    if (isCurrentlyRunning) //Restart measurement in case it was running
                    {
                        Enter();
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                        Leave();
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Derives the averaging time, and the total averaging time, from the span, line count,
        /// measurement mode and window type. The results are written as TimeSpan values to the
        /// setup and output parameters.
        /// </summary>
        protected void CalculateAverageTime()
        {
            IParameter averageParam = model.SetupParameters["AveragingTime"];
            IParameter totalAverageParam = model.SetupParameters["TotalAveragingTime"];
            IParameter totalAverageParamDisplay = model.OutputParameters["TotalAveragingTimeDisplay"];
            IParameter measParam = model.SetupParameters["MeasurementMode"];
            IParameter windowParam = model.SetupParameters["WindowType"];
            FFTSpan span = (FFTSpan)model.SetupParameters["Span"].Value;
            FFTLines fftlines = (FFTLines)model.SetupParameters["Lines"].Value;
            int averages = (int)model.SetupParameters["NumberOfAverageSpectra"].Value;
            short spectrumPerTrigger = (short)model.SetupParameters["NumberOfSpectraPerTrigger"].Value;
            short triggers = (short)model.SetupParameters["NumberOfTriggers"].Value;
            // In Manual mode the total covers spectra per trigger × number of triggers.
            int totalTriggers = spectrumPerTrigger * triggers;
            if ((MeasMode)MeasMode.Manual == (MeasMode)measParam.Value)
            {
                if ((WindowType)windowParam.Value == WindowType.Hanning)
                {
                    // Hanning in Manual mode uses (count + 2) × lines / (3 × span) seconds. For
                    // example, 10 spectra per trigger, 400 lines and a span value of 1000 give 12
                    // × 400 / 3000 = 1.6 s.
                    this.avgTime = ((double)spectrumPerTrigger + 2) * ((int)fftlines.GetHashCode()) / (3 * (int)span.GetHashCode());
                    this.totalAvgTime = ((double)totalTriggers + 2) * ((int)fftlines.GetHashCode()) / (3 * (int)span.GetHashCode());
                }
                else
                {
                    // Without Hanning, each spectrum adds a full lines/span record. For example,
                    // 10 × 400 / 1000 gives 4 s.
                    this.avgTime = ((double)spectrumPerTrigger) * ((int)fftlines.GetHashCode()) / (int)span.GetHashCode();
                    this.totalAvgTime = ((double)totalTriggers) * ((int)fftlines.GetHashCode()) / (int)span.GetHashCode();
                }
            }
            else
            {
                // Outside Manual mode, only avgTime is recomputed here, from
                // NumberOfAverageSpectra using the Hanning-style formula.
                this.avgTime = ((double)averages + 2) * ((int)fftlines.GetHashCode()) / (3 * (int)span.GetHashCode());
            }
            // Seconds are converted to milliseconds and then to ticks at 10,000 per millisecond.
            // The cast to long drops fractional milliseconds, so 1.6 s becomes 1600 ms and
            // 16,000,000 ticks.
            this.avgTime = this.avgTime * 1000;
            this.totalAvgTime = this.totalAvgTime * 1000;
            TimeSpan time = new TimeSpan((long)(10000 * (long)avgTime));
            averageParam.Value = time;
            // In triggered mode the total equals a single averaging time.
            if ((MeasMode)measParam.Value == MeasMode.Triggered)
            {
                totalAverageParam.SetValue(time);
                totalAverageParamDisplay.SetValue(time);
                return;
            }
            time = new TimeSpan((long)(10000 * (long)totalAvgTime));
            totalAverageParam.SetValue(time);
            totalAverageParamDisplay.SetValue(time);
        }

        /// <summary>
        /// Tone assessment is allowed only on 2250 and 2270 instruments that hold the licence. In every
        /// other case the feature is switched off, along with its states and the cursor, and
        /// pre-weighting is reset to A.
        /// </summary>
        internal override void CheckForToneAssessmentLicense()
        {
            bool returnVal;
            if (model.InstrumentType == InstrumentTypes.Type2250 || model.InstrumentType == InstrumentTypes.Type2270)
            {

                // The licence is checked only for the two listed instrument types. Any other type
                // falls straight through to deactivation.
                returnVal = this.lC.IsToneAssessmentLicenseAvailable();
                if (returnVal == true)
                {

                    isToneAssessmentAllowed = true;
                    toneAssessmentParamEnableDisable.isToneAssessmentAllowed = true;
                    measurementControl.isToneAssessmentAllowed = true;
                    model.SetupParameters["ToneAtCursorStatus"].Enabled = true;
                    // The shared flags are set before the Update calls, so that both controls
                    // refresh from the new permission.
                    measurementControl.Update();
                    toneAssessmentParamEnableDisable.Update();
                    return;

                }
            }
            // deactivate the tone assessmnet feature.
            isToneAssessmentAllowed = false;
            toneAssessmentParamEnableDisable.isToneAssessmentAllowed = false;
            measurementControl.isToneAssessmentAllowed = false;
            // Switching the feature off also turns both tone states off and disables the cursor
            // status parameter, so that nothing is left enabled without a licence.
            model.SetupParameters["ToneAssessmentStatus"].Value = ToneAssessmentState.Off;
            model.SetupParameters["ToneAtCursorStatus"].Value = ToneAtCursorState.Off;
            model.SetupParameters["ToneAtCursorStatus"].Enabled = false;
            model.SetupParameters["PreWeighting"].Value = PreWeighting.A;
            toneAssessmentParamEnableDisable.Update();
            measurementControl.Update();
        }

        /// <summary>
        /// Runs tone assessment only when the tone cursor is selected, the licence allows it and
        /// ToneAssessmentStatus is On. While measuring, it runs only when the assessment spectrum
        /// is Proc_RefSpectrum. Otherwise it runs only if no tone has been detected yet.
        /// </summary>
        internal void DoToneAssessment()
        {
            if (model.OutputParameters["IsToneCursorSelected"].ValueBoolean == false)
                return;
            if (isToneAssessmentAllowed)
            {
                IParameter toneAssessmentStatus = model.SetupParameters["ToneAssessmentStatus"];
                IParameter isToneDetected = model.OutputParameters["IsToneDetected"];
                if ((ToneAssessmentState)toneAssessmentStatus.Value == ToneAssessmentState.On)
                {
                    if (measurementsSupported)
                    {
                        if (this.IsRunning())
                        {
                            // When a measurement is running on another spectrum type, the
                            // post-processing running flag is set and the status indicator is
                            // refreshed instead of assessing.
                            if (postProcessing.ToneAssessmentSpectrumType == "Proc_RefSpectrum")
                            {
                                postProcessing.DoToneAssessment();
                            }
                            else
                            {
                                this.postProcessing.isMeasurementRunning = true;
                                this.postProcessing.UpdateStatusIndicator();
                            }
                        }
                        else
                        {
                            if (isToneDetected.ValueBoolean == false)
                            {
                                postProcessing.DoToneAssessment();
                            }
                        }
                    }
                    else
                    {
                        if (isToneDetected.ValueBoolean == false)
                        {
                            postProcessing.DoToneAssessment();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the current centre so that centre ± half the new span stays within
        /// 0..X_MAX_DEFAULT. XMin/XMax are rewritten only when no clamp was needed. After a clamp,
        /// only CentreFrequency is written here.
        /// </summary>
        private void ValidateCentreFreq(FFTSpan changedSpan)
        {
            bool changeInCentreFreq = true;
            float newSpan = changedSpan.GetHashCode();
            float minElement = 0;
            float maxElement = X_MAX_DEFAULT;

            IParameter eParam = model.SetupParameters["CentreFrequency"];
            float currentCentreFreq = (float)eParam.Value;

            // The upper check runs after the lower one. If the span is wider than X_MAX_DEFAULT,
            // both fire and the upper clamp wins.
            if (currentCentreFreq < minElement + newSpan / 2)
            {
                currentCentreFreq = minElement + newSpan / 2;
                model.SetupParameters["CentreFrequency"].SetValue(currentCentreFreq);
                changeInCentreFreq = false;
            }

            if (currentCentreFreq > (maxElement - newSpan / 2))
            {
                currentCentreFreq = maxElement - newSpan / 2;
                model.SetupParameters["CentreFrequency"].SetValue(currentCentreFreq);
                changeInCentreFreq = false;
            }

            if (changeInCentreFreq)
            {
                model.SetupParameters["CentreFrequency"].Value = currentCentreFreq;
                model.SetupParameters["XMin"].SetValue((float)(currentCentreFreq - (newSpan / 2)));
                model.SetupParameters["XMax"].SetValue((float)(currentCentreFreq + (newSpan / 2)));
            }
        }

        /// <summary>
        /// Returns true when centreFreq ± half span fits within 0..X_MAX_DEFAULT. Otherwise it
        /// moves centreFreq to the nearest fitting value through the ref argument and returns
        /// false.
        /// </summary>
        private bool ValidateCentreFreq(ref float centreFreq)
        {
            bool changeInCentreFreq = true;
            FFTSpan span = (FFTSpan)model.SetupParameters["Span"].Value;
            short spanValue = (short)span.GetHashCode();

            float xMaxValue = centreFreq + (spanValue / 2);
            float xMinValue = centreFreq - (spanValue / 2);

            if (xMaxValue > X_MAX_DEFAULT)
            {
                centreFreq = X_MAX_DEFAULT - (spanValue / 2);
                changeInCentreFreq = false;
            }

            // The lower check runs last, so when the span exceeds the whole range, the result is
            // half the span. For example, a span value of 1000 with a request of 100 gives xMin
            // −400, so the centre becomes 500.
            if (xMinValue < 0)
            {
                centreFreq = (spanValue / 2);
                changeInCentreFreq = false;
            }
            return changeInCentreFreq;
        }

        /// <summary>
        /// On a Defaulted change with the tacho Off, Proc_IRPM is recomputed from Raw_IRPM through
        /// ProcessIRPM. Value changes are ignored.
        /// </summary>
        private void InstantaneousRPM_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            switch (eventArgs.Part)
            {
                #region ParameterChange.EditString
                case ParameterChange.Defaulted:
                    {
                        if ((TachoEnable)model.SetupParameters["Tacho"].Value == TachoEnable.Off)
                        {
                            model.OutputParameters["Proc_IRPM"].SetValue(ProcessIRPM(model.OutputParameters["Raw_IRPM"].ValueDouble));
                        }
                    }
                    break;
                #endregion
                #region ParameterChange.DataValue
                case ParameterChange.Value:
                    break;
                    #endregion
            }
        }
    }
}
