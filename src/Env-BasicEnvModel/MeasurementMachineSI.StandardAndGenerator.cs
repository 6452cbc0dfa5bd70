/*
 * Parameter-change handlers for a sound intensity measurement machine keep the hardware frontend,
 * the measurement objects, the state machine and the stored surfaces in line with the setup
 * parameters. Each after-change handler first checks that the sender is an IParameter, then acts
 * on the part of the parameter that changed. Most handlers finish by calling SetupParameterChanged
 * or SetupParameterNotCriticalChanged. The standard and task handlers share the newStandard and
 * oldStandard fields, so the standard must be set before a task change can pick the right state
 * machine. The generator handlers use AdjustGeneratorFrequencyRange, GetNewFrequencyFromOld and
 * GetFrequencyFromString to keep the lower and higher noise frequencies consistent.
 */
using System;
using System.Collections.Generic;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using System.IO;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region Event handlers - they are called from parameter settings

        /// <summary>
        /// Starts the aural feedback measurement when the boolean parameter turns true and resets
        /// it when it turns false. This happens only while measurements are supported and the state
        /// machine is idle.
        /// </summary>
        protected virtual void GainPanelClickAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Enter and Leave bracket the whole value branch, so they run in pairs even
                    // when the start or reset is skipped.
                    Enter();
                    if (measurementsSupported && !stateMachine.Running)
                    {
                        if (parameter.ValueBoolean)
                            siAuralFeedbackMeasurement.CommandHandler(CommandType.Start, null);
                        else
                            siAuralFeedbackMeasurement.CommandHandler(CommandType.Reset, null);
                    }
                    Leave();
                    break;
            }
        }

        /// <summary>
        /// Applies the excluded-band mask to the CPB intensity output flags, the instantaneous,
        /// calibration and scan-averaging objects, and the stored surface results.
        /// </summary>
        protected virtual void ExcludedBandsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null || parameter.Undefined)
                return;
            // Two excluded-band parameters exist, one for octaves and one for the other bandwidth.
            // Only the one that matches the current CPB bandwidth is acted on, and a change to the
            // other is ignored.
            if ((CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.Octaves)
            {
                if (parameter.Name != SIParameterGroup.OctExcludedBandsName)
                    return;
            }
            else
            {
                if (parameter.Name != SIParameterGroup.ExcludedBandsName)
                    return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The mask holds one bool per band. Its length N is used to index the second
                    // half of the output array.
                    bool[] bands = (bool[])parameter.Value;
                    int numExcBands = bands.Length;
                    IParameter freqParam = model.OutputParameters["IntensityCPBLZeq"];
                    if (freqParam != null)
                    {
                        short[] values = (short[])freqParam.Value;
                        // The output array is expected to hold 2N shorts, with a flag word for
                        // each band in the second half. If the lengths differ, the flags are left
                        // untouched.
                        if (values.Length == (2 * numExcBands))
                        {
                            for (int i = 0; i < numExcBands; i++)
                            {
                                // Bit 0 of each flag word marks the band as excluded. For example,
                                // a flag value of 4 becomes 5 when the band is excluded. The -2
                                // mask (all bits but bit 0) turns 5 back into 4 and keeps the
                                // other bits.
                                if (bands[i])
                                    values[numExcBands + i] |= 1;
                                else
                                    values[numExcBands + i] &= -2;
                            }
                        }
                    }
                    if (siInstantaneous != null)
                    {
                        siInstantaneous.ExcludedBands(bands);
                        //update surface results
                        if (model.CurrentProject != null && this.TotalSurface.CurrentSurface != null)
                        {
                            // Segments are recalculated first, then surfaces, then all surfaces,
                            // so each level works from freshly excluded band data before the
                            // display is refreshed.
                            TotalSurface.RecalculateSegmentValues();
                            TotalSurface.RecalculateSurfaceValues();
                            TotalSurface.RecalculateAllSurfaces();
                            // output new data to display
                            (templateModel as SIModel).UpdateDisplayFromCurrentProject();
                        }
                    }
                    if (siCalibration != null)
                        siCalibration.ExcludedBands = bands;
                    if (siScanAverager != null)
                        siScanAverager.ExcludedBands = bands;
                    // An Undefined change still pushes the mask to the consumers, but only a real
                    // value change counts as a setup change.
                    if (eventArgs.Part == ParameterChange.Value)
                        SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Recalculates the stored surface results when the residual pressure-intensity index
        /// changes. It does not refresh the display and does not report a setup change.
        /// </summary>
        protected virtual void ResidualPIIndexCPBAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null || parameter.Undefined)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (model.CurrentProject != null && this.TotalSurface.CurrentSurface != null)
                    {
                        TotalSurface.RecalculateSegmentValues();
                        TotalSurface.RecalculateSurfaceValues();
                        TotalSurface.RecalculateAllSurfaces();
                    }
                    break;
            }
        }

        /// <summary>
        /// Recalculates surface results and refreshes the display when the grade changes. A grade
        /// change counts only as a non-critical setup change.
        /// </summary>
        protected virtual void GradeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (model.CurrentProject != null && this.TotalSurface.CurrentSurface != null)
                    {
                        TotalSurface.RecalculateSegmentValues();
                        TotalSurface.RecalculateSurfaceValues();
                        TotalSurface.RecalculateAllSurfaces();
                        // output new data to display
                        (templateModel as SIModel).UpdateDisplayFromCurrentProject();
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Stores the short averaging time as the temporal-variability period. It reconfigures the
        /// frontend only when the current task is TV.
        /// </summary>
        protected virtual void TVShortAvgTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        // The temporal-variability object is disabled before its period is
                        // changed. It is enabled again below only when the task is TV.
                        siTemporalVariability.Enabled = false;
                        siTemporalVariability.Period = parameter.ValueInt32;
                    }
                    IParameter siTask = setupParameters["SITask"];
                    if ((SITask)siTask.Value == SITask.TV)
                    {
                        if (measurementsSupported)
                        {
                            // The frontend preset time is ten times the short averaging time. For
                            // example, a value of 5 gives 50, and preset mode stays off.
                            frontend.Settings.PresetTime = parameter.ValueInt32 * 10;
                            frontend.Settings.PresetTimeMode = TOnOff.EOff;
                            stateMachine = stateMachineContainer.SITempVarStateMachine;
                            siScanAverager.Enabled = false;
                            siTemporalVariability.Enabled = true;
                        }
                    }
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Selects the state machine, the averaging objects and the frontend preset-time settings
        /// for the chosen task (SP, TV or CP). It then recalculates the surfaces for SP.
        /// </summary>
        protected virtual void SITaskAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    StopMode localStopMode;
                    if (measurementsSupported)
                    {
                        // Temporal variability is switched off up front, and only the TV branch
                        // turns it back on.
                        siTemporalVariability.Enabled = false;

                        if ((SITask)parameter.Value == SITask.SP)
                        {
                            // For SP, the state machine follows the standard stored in newStandard
                            // by the standard handler. None, ISO 9614-1 and ANSI S12.2 use the
                            // simple machine without scan averaging, and the other standards use
                            // the scan machine with averaging.
                            if (newStandard == SIStandard.None || newStandard == SIStandard.ISO9614_1
                                || newStandard == SIStandard.ANSIs12_2)
                            {
                                stateMachine = stateMachineContainer.SISimpleStateMachine;
                                siScanAverager.Enabled = false;
                            }
                            else
                            {
                                stateMachine = stateMachineContainer.SIScanStateMachine;
                                siScanAverager.Enabled = true;
                            }
                            // Preset mode is on only when the stop mode is Preset. The preset time
                            // is the whole seconds of the preset timespan, so 90.7 s becomes 90.
                            localStopMode = (StopMode)setupParameters[SetupParameterGroup.StopModeName].Value;
                            if (localStopMode == StopMode.Preset)
                                frontend.Settings.PresetTimeMode = TOnOff.EOn;
                            else
                                frontend.Settings.PresetTimeMode = TOnOff.EOff;
                            frontend.Settings.PresetTime = (int)(setupParameters[SetupParameterGroup.PresetTimespanName].ValueTimeSpan.TotalSeconds);
                        }
                        else if ((SITask)parameter.Value == SITask.TV)
                        {
                            // Uses the same TV setup as the short-averaging-time handler: ten
                            // times the short averaging time, preset mode off, and the
                            // temporal-variability machine.
                            frontend.Settings.PresetTime = setupParameters[SIParameterGroup.TVShortAvgTimeName].ValueInt32 * 10;
                            frontend.Settings.PresetTimeMode = TOnOff.EOff;
                            stateMachine = stateMachineContainer.SITempVarStateMachine;
                            siScanAverager.Enabled = false;
                            siTemporalVariability.Enabled = true;
                        }
                        else if ((SITask)parameter.Value == SITask.CP)
                        {
                            // CP always uses the simple state machine with preset mode on and
                            // leaves the preset time unchanged.
                            stateMachine = stateMachineContainer.SISimpleStateMachine;
                            siScanAverager.Enabled = false;
                            frontend.Settings.PresetTimeMode = TOnOff.EOn;
                        }
                    }
                    ActionsAfterChange();

                    //update surface results
                    ISurfaceManager currentSurface = this.TotalSurface != null ? this.TotalSurface.CurrentSurface : null;
                    // Surfaces are recalculated only for SP, only with a project and a current
                    // surface, and not while the ChangingSurfaceSurface flag is set.
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean
                        && model.CurrentProject != null && (SITask)parameter.Value == SITask.SP && currentSurface != null)
                    {
                        TotalSurface.RecalculateSegmentValues();
                        TotalSurface.RecalculateSurfaceValues();
                        TotalSurface.RecalculateAllSurfaces();
                        // output new data to display
                        (templateModel as SIModel).UpdateDisplayFromCurrentProject();
                    }

                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies a new measurement standard. It converts the stored total surface between the
        /// ANSI paired layout and the ordinary layout, picks the state machine, and sets the aural
        /// feedback first period count.
        /// </summary>
        protected virtual void SIStandardAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Row and column labels and the double-count option are reset first. The ANSI
                    // branch below then adds halfN to the labels and re-enables the option, so a
                    // switch away from ANSI leaves them in their default state.
                    RowsColsLocalName(-1); //set back to standard
                    setupParameters[SINoSaveParameterGroup.DoubleNoOfName].Enabled = false;
                    newStandard = (SIStandard)parameter.Value;
                    //decide what to do
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean && oldStandard == SIStandard.ANSIs12_2 && newStandard != SIStandard.ANSIs12_2)
                    {
                        //make ordinary surface from ANSI surface
                        if (this.TotalSurface != null)
                        {
                            if (this.TotalSurface is ANSITotalSurface)
                            {

                                ANSITotalSurface tempTotal = this.TotalSurface as ANSITotalSurface;
                                // The ANSI total holds surfaces in pairs, numbered from 1. The
                                // ordinary index is (s + 1) / 2, so both selected surface 5 and
                                // selected surface 6 map to 3.
                                int selectedNewSurface = (tempTotal.SelectedSurface + 1) / 2;
                                SITotalSurface newTotal = new SITotalSurface(model);
                                newTotal.CurrentPath = tempTotal.CurrentPath;
                                newTotal.Type = tempTotal.Type;
                                int cppicor = 0;
                                int numberOfSurfaces = tempTotal.NumberOfSurfaces; //N
                                // Holds one base name per kept surface, so N ANSI surfaces give N
                                // / 2 names.
                                string[] tempArray = new string[numberOfSurfaces / 2];
                                for (int i = 1; i <= numberOfSurfaces; i++)
                                {
                                    IANSISurfaceManager surface = (IANSISurfaceManager)tempTotal.Surface(i);
                                    if (surface != null)
                                    {
                                        // Odd-numbered surfaces are handed to the new total, and
                                        // their base names fill the name array in order (i = 1
                                        // goes to slot 0, i = 3 to slot 1). Even-numbered partners
                                        // are removed.
                                        if (i % 2 == 1) //i is odd
                                        {
                                            newTotal.NewSurface(surface);
                                            tempArray[(i - 1) / 2] = surface.BaseName;
                                            cppicor++;
                                            // Odd surfaces with an index above N / 2 are also
                                            // removed from the old total after being handed over.
                                            if (i > (numberOfSurfaces / 2))
                                                tempTotal.RemoveSurface(i);
                                        }
                                        else // i is even
                                        {
                                            tempTotal.RemoveSurface(i);
                                        }
                                    }
                                }
                                tempTotal.Dispose();
                                this.TotalSurface = newTotal; //should delete the old total
                                // The name and number domain is rebuilt for N / 2 surfaces, with
                                // the mapped selection.
                                UpdateNameAndNumberDomain(tempArray, numberOfSurfaces / 2, selectedNewSurface);
                            }
                            else
                            {
                                // An ANSI standard with a non-ANSI total surface only shows an
                                // error popup. The total is then left as it is.
                                model.QueryUser("This should not happen:\n(TotalSurface is not ANSITotalSurface)!", PopUpButtons.Ok, PopUpSeverity.Error);
                            }
                        }
                        else
                        {
                            // The exception message names the current project, or the temporary
                            // project when there is no current one.
                            IPersistentDataProject tempProject = model.CurrentProject;
                            if (tempProject == null)
                                tempProject = model.TemporaryProject;
                            throw new InvalidDataException("No Total Surface present in project " + (tempProject == null ? ", which does not exist!" : tempProject.Name));
                        }
                    }
                    // Uses the same standard-to-state-machine mapping as the SP branch of the task
                    // handler.
                    if (measurementsSupported)
                    {
                        switch (newStandard)
                        {
                            case SIStandard.None:
                            case SIStandard.ISO9614_1:
                            case SIStandard.ANSIs12_2:
                                siScanAverager.Enabled = false;
                                stateMachine = stateMachineContainer.SISimpleStateMachine;
                                break;
                            case SIStandard.ISO9614_2:
                            case SIStandard.ECMA160:
                                siScanAverager.Enabled = true;
                                stateMachine = stateMachineContainer.SIScanStateMachine;
                                break;
                        }
                    }
                    switch (newStandard)
                    {
                        case SIStandard.ISO9614_1:
                            if (measurementsSupported)
                                siAuralFeedbackMeasurement.FirstPeriodCount = 25;
                            break;
                        case SIStandard.ISO9614_2:
                        case SIStandard.ECMA160:
                            if (measurementsSupported)
                                siAuralFeedbackMeasurement.FirstPeriodCount = 20;
                            break;
                        case SIStandard.ANSIs12_2:
                            if (measurementsSupported)
                                siAuralFeedbackMeasurement.FirstPeriodCount = 30;
                            // Under ANSI, the row and column labels get halfN appended and the
                            // double-count option is enabled.
                            setupParameters[SINoSaveParameterGroup.RowsName].LocalName += halfN;
                            setupParameters[SINoSaveParameterGroup.ColumnsName].LocalName += halfN;
                            setupParameters[SINoSaveParameterGroup.DoubleNoOfName].Enabled = true;
                            // Converts an ordinary total into the ANSI paired layout unless one is
                            // already present or the surface flag is set.
                            if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean && !(this.TotalSurface is ANSITotalSurface))
                            {
                                ANSITotalSurface newTotal = new ANSITotalSurface(model);
                                // Ordinary surface s becomes the first of its ANSI pair, 2s - 1,
                                // so surface 3 becomes 5.
                                int selectedNewSurface = TotalSurface.SelectedSurface * 2 - 1;
                                newTotal.CurrentPath = TotalSurface.CurrentPath;
                                newTotal.Type = TotalSurface.Type;
                                int numberOfSurfaces = TotalSurface.NumberOfSurfaces;
                                string[] tempArray = new string[numberOfSurfaces * 2];
                                // Surfaces are walked from last to first, and each one is given to
                                // NewSurfaces together with the shared name array sized 2N.
                                for (int i = numberOfSurfaces; i > 0; i--)
                                {
                                    ISurfaceManager surface = TotalSurface.Surface(i);
                                    if (surface != null)
                                        newTotal.NewSurfaces(surface, ref tempArray);
                                }
                                this.TotalSurface.Dispose();
                                this.TotalSurface = newTotal; //should delete the old total
                                UpdateNameAndNumberDomain(tempArray, numberOfSurfaces * 2, selectedNewSurface);
                            }
                            break;
                        default:
                            if (measurementsSupported)
                                siAuralFeedbackMeasurement.FirstPeriodCount = 20;
                            break;
                    }
                    // oldStandard is updated last, so the next change can tell whether it leaves
                    // ANSI S12.2.
                    oldStandard = newStandard;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sends the full-scale level to the Leq averager and the instantaneous measurement. It
        /// reports no setup change.
        /// </summary>
        protected void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        siLeqAverager.FullScaleLevel = parameter.ValueDouble;
                        siInstantaneous.FullScaleLevel = parameter.ValueDouble;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the peak frequency weighting on the frontend and on both display output buffers.
        /// </summary>
        protected virtual void PeakFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    FreqWeight freqWeight = (FreqWeight)parameter.Value;
                    if (measurementsSupported)
                    {
                        frontend.Settings.PeakFreqWeight = freqWeight;
                        // The weighting is read back from the frontend, so the display buffers get
                        // the value the frontend actually holds. Without measurement support, the
                        // parameter value is used directly.
                        freqWeight = frontend.Settings.PeakFreqWeight;
                    }
                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, freqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, freqWeight);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Routes the AUX output to off, an intensity signal or the noise generator. It enables
        /// only the setup parameters that apply to that choice.
        /// </summary>
        protected override void AuxOutputAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The frontend is null-checked here, so the output type is stored even without
                    // a frontend.
                    if (frontend != null)
                        frontend.Settings.AUXOutput = (AUXOutputType)parameter.Value;
                    switch ((AUXOutputType)parameter.Value)
                    {
                        case AUXOutputType.Off:
                            // Off and the intensity outputs both stop the noise generator. Only
                            // the intensity outputs enable the zero-voltage dB value.
                            SetNoiseGenerator(false);
                            setupParameters[SIParameterGroup.ZeroVoltagedBValueName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.NoiseTypeName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.NoiseLevelName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorHigherFrequencyName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorLowerFrequencyName].Enabled = false;
                            break;
                        case AUXOutputType.IntensityAWeighted:
                        case AUXOutputType.IntensityCWeighted:
                        case AUXOutputType.IntensityZWeighted:
                            SetNoiseGenerator(false);
                            setupParameters[SIParameterGroup.ZeroVoltagedBValueName].Enabled = true;
                            setupParameters[GeneratorSetupParameterGroup.NoiseTypeName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.NoiseLevelName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorHigherFrequencyName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorLowerFrequencyName].Enabled = false;
                            break;
                        case AUXOutputType.Generator:
                            // Selecting the generator output leaves the generator itself off and
                            // only enables its type, level and frequency parameters.
                            if (frontend != null)
                                frontend.Settings.NoiseGeneratorOn = false;
                            setupParameters[SIParameterGroup.ZeroVoltagedBValueName].Enabled = false;
                            setupParameters[GeneratorSetupParameterGroup.NoiseTypeName].Enabled = true;
                            setupParameters[GeneratorSetupParameterGroup.NoiseLevelName].Enabled = true;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorHigherFrequencyName].Enabled = true;
                            setupParameters[GeneratorSetupParameterGroup.GeneratorLowerFrequencyName].Enabled = true;
                            break;
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Passes the zero-voltage dB value to the SI frontend settings as a 16-bit value.
        /// </summary>
        protected virtual void ZeroVoltagedBValueAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (frontend != null)
                        ((SettingsSI)frontend.Settings).ZeroVoltagedBValue = parameter.ValueInt16;
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A new higher frequency limits the lower frequency list to values up to it, then updates
        /// the generator range.
        /// </summary>
        protected virtual void GeneratorHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    //make max range constrains according CpbBandwidth
                    AdjustGeneratorFrequencyRange(AdjustFreqType.SetHigher);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A new lower frequency limits the higher frequency list to values from it upward, then
        /// updates the generator range.
        /// </summary>
        protected virtual void GeneratorLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    //make max range constrains according CpbBandwidth
                    AdjustGeneratorFrequencyRange(AdjustFreqType.SetLower);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Keeps the lower and higher generator frequency lists consistent with each other and with
        /// the CPB bandwidth. It then sends the resulting band range to the frontend.
        /// </summary>
        private void AdjustGeneratorFrequencyRange(AdjustFreqType adjust)
        {
            // Third-octave bandwidth uses FrequencyList, and every other bandwidth uses
            // FrequencyListO.
            CpbBandwidth localOctave = (CpbBandwidth)setupParameters[CPBParameterGroup.CPBBandwidthName].Value;
            IParameter lowerFrequency = setupParameters[GeneratorSetupParameterGroup.GeneratorLowerFrequencyName];
            IParameter higherFrequency = setupParameters[GeneratorSetupParameterGroup.GeneratorHigherFrequencyName];
            short low;
            short high;

            if (lowerFrequency != null && higherFrequency != null)
            {
                switch (adjust)
                {
                    case AdjustFreqType.SetLower:
                        // SetLower changes the higher frequency's list. The old higher value is
                        // kept so it can be snapped to the nearest allowed value.
                        IParameter parameter = higherFrequency;
                        string oldHigherValue = parameter.ValueString;
                        // The value domain is expected to hold one explicit-list element at index
                        // 0.
                        IValueDomainExplicitList valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0]; //the only member of discrete List of the Domain!
                        string[] frequencies= localOctave == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
                        string[] newFrequencies;
                        int minIndex = 0;
                        // Finds the lower frequency's position. If it is not in the list, minIndex
                        // stays 0 and the full list is allowed.
                        for (int k = 0; k < frequencies.Length; k++)
                        {
                            if (lowerFrequency.ValueString == frequencies[k])
                            {
                                minIndex = k;
                                break;
                            }
                        }
                        // Keeps the tail from the lower frequency. For example, with lower at
                        // index 2 of five entries, count is 3 and the list is entries 2 to 4.
                        int count = frequencies.Length - minIndex;
                        newFrequencies = new string[count];
                        for (int k = 0; k < count; k++)
                        {
                            newFrequencies[k] = frequencies[k + minIndex];
                        }
                        valueDomain.ListValues = newFrequencies;
                        // If replacing the list changed the current value, the parameter is set to
                        // the allowed frequency nearest the old one.
                        if (oldHigherValue != parameter.ValueString)
                        {
                            parameter.Value = GetNewFrequencyFromOld(oldHigherValue, newFrequencies);
                        }
                        break;
                    case AdjustFreqType.SetHigher:
                        // SetHigher mirrors SetLower and cuts the lower frequency's list to
                        // entries 0 through the higher frequency's index.
                        parameter = lowerFrequency;
                        string oldLowerValue = parameter.ValueString;
                        valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0]; //the only member of discrete List of the Domain!
                        frequencies = localOctave == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
                        // If the higher frequency is not found, maxIndex stays 0 and only the
                        // first entry remains.
                        int maxIndex = 0;
                        for (int k = 0; k < frequencies.Length; k++)
                        {
                            if (higherFrequency.ValueString == frequencies[k])
                            {
                                maxIndex = k;
                                break;
                            }
                        }
                        newFrequencies = new string[maxIndex + 1];
                        for (int k = 0; k <= maxIndex; k++)
                        {
                            newFrequencies[k] = frequencies[k];
                        }
                        valueDomain.ListValues = newFrequencies;
                        if (oldLowerValue != parameter.ValueString)
                        {
                            parameter.Value = GetNewFrequencyFromOld(oldLowerValue, newFrequencies);
                        }
                        break;
                    // A bandwidth change resets the lower list to the full list for the new
                    // bandwidth and snaps the lower value. It then runs SetLower and SetHigher,
                    // which each also push a range to the frontend.
                    case AdjustFreqType.SetBandwidth:
                        //setting bandwith
                        parameter = lowerFrequency;
                        oldLowerValue = parameter.ValueString;
                        valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0]; //the only member of discrete List of the Domain!
                        frequencies = localOctave == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
                        valueDomain.ListValues = frequencies;
                        if (oldLowerValue != parameter.ValueString)
                        {
                            parameter.Value = GetNewFrequencyFromOld(oldLowerValue, frequencies);
                        }
                        AdjustGeneratorFrequencyRange(AdjustFreqType.SetLower);
                        parameter = higherFrequency;
                        string oldHigherValue2 = parameter.ValueString;
                        if (oldHigherValue2 != parameter.ValueString)
                        {
                            parameter.Value = GetNewFrequencyFromOld(oldHigherValue2, frequencies);
                        }
                        AdjustGeneratorFrequencyRange(AdjustFreqType.SetHigher);
                        break;
                }
                //end of setting bandwith
                low = (short)(localOctave == CpbBandwidth.ThirdOctaves ? 17 : 6);
                // Each bound is built from an index given by ValueDomainIndexString plus the
                // running sum. For example, with third octaves, a lower index of 2 and a higher
                // index of 3, the values are 19 and then 22, passed in that order.
                high = (short)(ModelParameterGroup.ValueDomainIndexString(lowerFrequency) + low);
                low = (short)(ModelParameterGroup.ValueDomainIndexString(higherFrequency) + high);
                if (measurementsSupported)
                    frontend.Settings.SetNoiseGeneratorFrequencyRange(localOctave, high, low);
            }
        }

        /// <summary>
        /// Returns the list entry whose numeric frequency is closest to the old one. On a tie the
        /// earlier entry wins, because only a strictly smaller difference replaces the match.
        /// </summary>
        private string GetNewFrequencyFromOld(string oldFreq, string[] frequencies)
        {
            // Expects a non-empty list, since index 0 is returned when nothing closer is found.
            int index = 0;
            float oldFreqNum = GetFrequencyFromString(oldFreq);
            float minDiff = Single.MaxValue;

            for (int i = 0; i < frequencies.Length; i++)
            {
                string freqString = frequencies[i];
                float freqNum = GetFrequencyFromString(freqString);
                float diff = freqNum > oldFreqNum ? freqNum - oldFreqNum : oldFreqNum - freqNum;
                if (diff < minDiff)
                {
                    minDiff = diff;
                    index = i;
                }
            }
            return frequencies[index];
        }

        /// <summary>
        /// Parses a frequency label such as "31.5 Hz" or "1.25 kHz" into hertz. A dot or comma
        /// separates the decimals, and a space ends the number.
        /// </summary>
        public float GetFrequencyFromString(string text)
        {
            float retVal = 0f;
            try
            {
                int dotIndex = text.IndexOf(".");
                if (dotIndex == -1)
                    dotIndex = text.IndexOf(",");
                if (dotIndex > -1)
                {
                    // Counts the digits between the separator and the space. For "31.5 Hz", the
                    // separator is at 2 and the space at 4, so there is 1 digit and the result is
                    // 31 + 5/10 = 31.5.
                    int decNumCount = text.IndexOf(' ') - dotIndex - 1;
                    retVal = int.Parse(text.Substring(0, dotIndex));
                    retVal += (int.Parse(text.Substring(dotIndex + 1, decNumCount)) / (Power(10, decNumCount)));
                }
                else
                {
                    // With no separator, the text before the first space is parsed, so "1 kHz"
                    // gives 1.
                    retVal = float.Parse(text.Substring(0, text.IndexOf(' ')));
                }
            }
            catch
            {
            }
            // Any 'k' in the label scales to hertz, so "1.25 kHz" gives 1.25 × 1000 = 1250.
            if (text.IndexOf('k') > -1)
                retVal *= 1000;
            return retVal;
        }



        /// <summary>
        /// Raises x to a whole power by repeated multiplication. A y of 0 or less returns 1, and
        /// Power(10, 2) is 100.
        /// </summary>
        public float Power(int x, int y)
        {
            float retVal = 1f;
            for (int i = 0; i < y; i++)
            {
                retVal *= x;
            }
            return retVal;
        }

        /// <summary>
        /// Selects the internal noise generator with a pink or white signal. Any type other than
        /// Pink gives white.
        /// </summary>
        protected virtual void NoiseTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        frontend.Settings.NoiseGeneratorInternal = true;
                        if ((NoiseType)parameter.Value == NoiseType.Pink)
                            frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.Pink;
                        else
                            frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.White;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Passes the noise level to the frontend as a single-precision value.
        /// </summary>
        protected virtual void NoiseLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
					{
						frontend.Settings.NoiseGeneratorLevel = parameter.ValueSingle;
					}	
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Asks the user to confirm a CPB bandwidth change, then runs the before-change actions. It
        /// then unhooks both excluded-band handlers and clears the band masks in all consumers.
        /// </summary>
        protected virtual void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (!ConfirmChange(ConfirmedChange.Setup))
                    {
                        // When the user declines, Fail is set, and no before-change actions or
                        // unhooking happen.
                        eventArgs.Fail = true;
                        break;
                    }
                    ActionsBeforeChange();
                    // Removing a newly created delegate works because delegates for the same
                    // method on the same object compare equal. This detaches this instance's
                    // handler from both excluded-band parameters.
                    setupParameters[SIParameterGroup.OctExcludedBandsName].AfterChange -= new ParameterEventHandler(ExcludedBandsAfterChangeHandler);
                    setupParameters[SIParameterGroup.ExcludedBandsName].AfterChange -= new ParameterEventHandler(ExcludedBandsAfterChangeHandler);
                    // The masks are cleared because the band count changes with the bandwidth.
                    if (siInstantaneous != null)
                        siInstantaneous.ExcludedBands(null);
                    if (siCalibration != null)
                        siCalibration.ExcludedBands = null;
                    if (siScanAverager != null)
                        siScanAverager.ExcludedBands = null;
                    break;
            }
        }

        /// <summary>
        /// Shared before-change handler: asks the user to confirm the setup change. If the user
        /// declines, it sets Fail, and otherwise it runs ActionsBeforeChange.
        /// </summary>
        protected virtual void DefaultBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (!ConfirmChange(ConfirmedChange.Setup))
                    {
                        eventArgs.Fail = true;
                        break;
                    }
                    ActionsBeforeChange();
                    break;
            }
        }

        #endregion Event handlers - they are called from parameter settings
    }
}
