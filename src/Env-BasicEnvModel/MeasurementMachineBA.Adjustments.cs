/*
 * Keeps the frequency axis of the measurement consistent with the CPB bandwidth and lower and
 * upper frequency setup parameters, and drives the measurement state machine from timer and
 * completion events. A frequency change flows from AdjustFrequencyRangeValuedomain or
 * AdjustFrequencyRange, which compute axis indexes and an AxisDescriptor, to
 * AdjustFrequencyRangeFunctionBlocks, which pushes the range into the averaging, decay and display
 * blocks and the noise generator. AdjustSerialMeasurementIndexes then remaps the serial band
 * selections onto the new axis, and SerialMeasurementInit resets serial progress. The serial
 * cursor (serialFrequencyBandIndex and bkIndexToMeasureSerially) is shared state:
 * NextBandToMeasureSerially advances it, and PresetTimeReached, MeasurementDone and
 * EscapeTimeReached read it to choose a transition. ActionsBeforeChange and ActionsAfterChange
 * must be called in pairs, because refCount decides when the machine stops and restarts.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Reflection;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Hardware;

using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Summary description for MeasurementMachine.
    /// </summary>
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Resets the frequency range to the minimum range that the calculation reports for the
        /// given standard and task. Unlike AdjustFrequencyRange, it also overwrites the lower and
        /// upper frequency values and may change the stored CPB bandwidth.
        /// </summary>
        internal void AdjustFrequencyRangeValuedomain(BACalculation.SuppStd standard, BACalculation.SuppTask task)
        {
            // While this flag is set the method returns before touching anything, so
            // oldFrequencyFirstIndex and oldFrequencyLastIndex keep their previous values.
            if (ignoreFrequencyValueChanges)
                return;
            BandwidthCpb bandwidthComputation;
            short valueDomainIndexMinimumStart = 0;
            short valueDomainIndexMinimumEnd = 0;
            String minimumStart = null, minimumEnd = null;
            // Converts the setup enum to the calculation enum. Every value other than Octaves is
            // treated as third octaves.
            if ((CpbBandwidth)(setupParameters["CPBBandwidth"].Value) == CpbBandwidth.Octaves)
                bandwidthComputation = BandwidthCpb.Octaves;
            else
                bandwidthComputation = BandwidthCpb.ThirdOctaves;

            // The bandwidth is passed by ref, so the calculation can return a different bandwidth
            // than the one requested. The following lines convert the result back and store it, so
            // the bandwidth the calculation settled on is the one the rest of the method uses.
            baCalculation.GetMinimumFrequencyRange(standard, task, ref bandwidthComputation, ref valueDomainIndexMinimumStart, ref valueDomainIndexMinimumEnd, ref minimumStart, ref minimumEnd);
            CpbBandwidth newBandWidth;
            if (bandwidthComputation == BandwidthCpb.Octaves)
                newBandWidth = CpbBandwidth.Octaves;
            else
                newBandWidth = CpbBandwidth.ThirdOctaves;

            setupParameters["CPBBandwidth"].Value = newBandWidth;

            IParameter lowerParam = setupParameters["LowerFrequency"];
            IParameter upperParam = setupParameters["HigherFrequency"];
            IParameter intervalParam = setupParameters["FrequencySelector"];
            // Picks the list of frequency strings that matches the bandwidth now in effect; its
            // first and last entries bound the lower and upper domains below.
            String[] frequencyDomain = (newBandWidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO);

            // The lower frequency may range from the first list entry up to minimumStart, and the
            // upper one from minimumEnd up to the last entry. Any choice inside these domains
            // therefore still covers the minimum range, and the selector is limited to the span
            // between the two.
            SetValueDomain(lowerParam, frequencyDomain[0], minimumStart);
            SetValueDomain(upperParam, minimumEnd, frequencyDomain[frequencyDomain.Length - 1]);
            SetValueDomain(intervalParam, minimumStart, minimumEnd);

            // Both limits start at exactly the minimum range computed above.
            lowerParam.Value = minimumStart;
            upperParam.Value = minimumEnd;
            
            const short THIRD_OCTAVE_DOMAIN_OFFSET = 17;
            const short OCTAVE_DOMAIN_OFFSET = 6;

            // The constant is added to the lower parameter's position in its value domain to give
            // the first axis index. The upper index instead adds valueDomainIndexMinimumEnd,
            // because the upper domain starts at minimumEnd rather than at the list start. Example
            // (third octaves): lower at domain position 2 gives 2+17 = 19; upper at position 3
            // with valueDomainIndexMinimumEnd 25 gives 28, so Count is 28-19+1 = 10.
            short offsetToUse = (newBandWidth == CpbBandwidth.ThirdOctaves ? THIRD_OCTAVE_DOMAIN_OFFSET : OCTAVE_DOMAIN_OFFSET);
            short newIndex = (short)(ModelParameterGroup.ValueDomainIndexString(lowerParam) + offsetToUse);
            short newEndIndex = (short)(ModelParameterGroup.ValueDomainIndexString(upperParam) + valueDomainIndexMinimumEnd);

            // refresh frequency axis
            AxisDescriptor axisDescriptor = new AxisDescriptor(DataDescriptorCategory.Axis, 0, 0, AxisType.CPB10, 0, 0, 0);
            // The descriptor is built with zero first value and count and then filled in. Count is
            // inclusive of both ends, so lower and upper at the same band give Count 1.
            axisDescriptor.FirstValue = newIndex;
            axisDescriptor.Count = newEndIndex - newIndex + 1;
            // The axis step is 1 for octaves and 3 for third octaves.
            if (newBandWidth == CpbBandwidth.Octaves)
            {
                axisDescriptor.Delta = 1;
            }
            else
            {
                axisDescriptor.Delta = 3;
            }
            // The descriptor is passed through AdjustAxisdescriptor before it is handed to any
            // parameter, so every consumer below receives the adjusted form.
            AdjustAxisdescriptor(axisDescriptor);
            IParameter parameter;

            // Each of these output parameters may be missing from the model; a null lookup just
            // skips that parameter.
            parameter = model.OutputParameters["ReductionSpectrum"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            parameter = model.OutputParameters["ReductionSpectrumStatus"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            parameter = model.OutputParameters["RefCurveReductionSpectrum"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            // Applies the new range to the processing and display blocks and to the noise
            // generator, using the same descriptor the output parameters received.
            AdjustFrequencyRangeFunctionBlocks(newBandWidth, newIndex, newEndIndex, axisDescriptor);

            // Records the indexes now in effect for later frequency adjustments.
            oldFrequencyFirstIndex = newIndex;
            oldFrequencyLastIndex = newEndIndex;
        }
        /// <summary>
        /// Names which setup value changed, so AdjustFrequencyRange knows which value domains to
        /// rebuild.
        /// </summary>
        internal enum AdjustFreqType
        {
            SetLower,
            SetHigher,
            SetBandwidth
        }
        /// <summary>
        /// Recomputes the axis after the user changes the lower or higher frequency or the
        /// bandwidth. It keeps the user's current lower and upper values and the stored bandwidth,
        /// uses the current standard and task for the minimum range, and, when measurements are
        /// supported, also remaps the serial band selections.
        /// </summary>
        internal void AdjustFrequencyRange(AdjustFreqType adjust)
        {
            if (ignoreFrequencyValueChanges)
                return;
            BandwidthCpb bandwidthComputation;
            short valueDomainIndexMinimumStart = 0;
            short valueDomainIndexMinimumEnd = 0;
            String minimumStart = null, minimumEnd = null;
            // get minimum values for frequency axis reduction
            if ((CpbBandwidth)(setupParameters["CPBBandwidth"].Value) == CpbBandwidth.Octaves)
                bandwidthComputation = BandwidthCpb.Octaves;
            else
                bandwidthComputation = BandwidthCpb.ThirdOctaves;
            
            // Only the minimum start and end values and valueDomainIndexMinimumEnd are taken from
            // this call. The bandwidth used below is read back from the setup parameter on the
            // next line.
            baCalculation.GetMinimumFrequencyRange(currentStandard, currentTask, ref bandwidthComputation, ref valueDomainIndexMinimumStart, ref valueDomainIndexMinimumEnd, ref minimumStart, ref minimumEnd);
            CpbBandwidth newBandWidth = (CpbBandwidth)(setupParameters["CPBBandwidth"].Value);

            IParameter lowerParam = setupParameters["LowerFrequency"];
            IParameter upperParam = setupParameters["HigherFrequency"];
            IParameter intervalParam = setupParameters["FrequencySelector"];
            String[] frequencyDomain = (newBandWidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO);

            // SetLower and SetHigher only narrow the selector to the current lower and upper
            // values. SetBandwidth first rebuilds the lower and upper domains from the new
            // frequency list and only then the selector, so the selector reads the limit values
            // after their domains have been reset.
            switch (adjust)
            {
                case AdjustFreqType.SetLower:
                    SetValueDomain(intervalParam, lowerParam.ValueString, upperParam.ValueString);
                    break;
                case AdjustFreqType.SetHigher:
                    SetValueDomain(intervalParam, lowerParam.ValueString, upperParam.ValueString);
                    break;
                case AdjustFreqType.SetBandwidth:
                    SetValueDomain(upperParam, minimumEnd, frequencyDomain[frequencyDomain.Length - 1]);
                    SetValueDomain(lowerParam, frequencyDomain[0], minimumStart);
                    SetValueDomain(intervalParam, lowerParam.ValueString, upperParam.ValueString);
                    break;
            }
            const short THIRD_OCTAVE_DOMAIN_OFFSET = 17;
            const short OCTAVE_DOMAIN_OFFSET = 6;

            short offsetToUse = (newBandWidth == CpbBandwidth.ThirdOctaves ? THIRD_OCTAVE_DOMAIN_OFFSET : OCTAVE_DOMAIN_OFFSET);
            short newIndex = (short)(ModelParameterGroup.ValueDomainIndexString(lowerParam) + offsetToUse);
            short newEndIndex = (short)(ModelParameterGroup.ValueDomainIndexString(upperParam) + valueDomainIndexMinimumEnd);

            // refresh frequency axis
            AxisDescriptor axisDescriptor = new AxisDescriptor(DataDescriptorCategory.Axis, 0, 0, AxisType.CPB10, 0, 0, 0);
            // The first value and count follow the same rule as in
            // AdjustFrequencyRangeValuedomain, with an inclusive count and a step of 1 or 3.
            axisDescriptor.FirstValue = newIndex;
            axisDescriptor.Count = newEndIndex - newIndex + 1;
            if (newBandWidth == CpbBandwidth.Octaves)
            {
                axisDescriptor.Delta = 1;
            }
            else
            {
                axisDescriptor.Delta = 3;
            }
            AdjustAxisdescriptor(axisDescriptor);

            IParameter parameter;
            
            parameter = model.OutputParameters["ReductionSpectrum"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            parameter = model.OutputParameters["ReductionSpectrumStatus"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            parameter = model.OutputParameters["RefCurveReductionSpectrum"];
            if (parameter != null)
                SetAxisDescriptor(parameter, axisDescriptor);

            AdjustFrequencyRangeFunctionBlocks(newBandWidth, newIndex, newEndIndex, axisDescriptor);
            // Both serial index arrays are remapped to the new axis window. Each call ends in
            // SerialMeasurementInit, which resets the serial cursor.
            if (this.measurementsSupported)
            {
                parameter = model.SetupParameters["LevelSerialMeasurementIndexes"];
                AdjustSerialMeasurementIndexes(parameter, axisDescriptor.FirstValue, axisDescriptor.Count);
                parameter = model.SetupParameters["ReverbSerialMeasurementIndexes"];
                AdjustSerialMeasurementIndexes(parameter, axisDescriptor.FirstValue, axisDescriptor.Count);
            }
            oldFrequencyFirstIndex = newIndex;
            oldFrequencyLastIndex = newEndIndex;
        }
        /// <summary>
        /// Shifts an array of selected band indexes, in which short.MinValue marks an unselected
        /// slot, onto a new axis window of newCount slots starting at newFirstValue. The offset
        /// between axis index and slot is taken from the first selected entry, and the overlap of
        /// the old and new windows is copied. Example: the old array [Min, 21, 22, Min, Min] gives
        /// delta 20, so it spans axis 20 to 24. A new window starting at 22 with count 5 spans 22
        /// to 26, so startI = 2, copyCount = 1+24-22 = 3, and the result is [22, Min, Min, Min,
        /// Min].
        /// </summary>
        protected void AdjustSerialMeasurementIndexes(IParameter param, int newFirstValue, int newCount)
        {
            short[] indexes = (short[])param.Value;
            // Every slot starts as unselected; only the overlapping part is filled in later.
            short[] indexes2 = new short[newCount];
            for (int index2 = 0; index2 < newCount; index2++)
                indexes2[index2] = short.MinValue;
            short delta = short.MinValue;
            for (int index = 0; index < indexes.Length; index++)
            {
                if (indexes[index] != short.MinValue)
                {
                    // delta is the axis index of slot 0, derived from the first selected entry. If
                    // every entry is short.MinValue, delta stays short.MinValue and the result is
                    // all unselected.
                    delta = (short)(indexes[index] - index);
                    break;
                }
            }
            if (delta != short.MinValue)
            {
                int endA = newFirstValue + newCount - 1;
                int endB = delta + indexes.Length - 1;
                int startT = 0;
                int startI = newFirstValue - delta;

                // If the new window begins before the old one, the copy starts further into the
                // target array instead. Example: old span 20 to 24 and new window 18 to 21 give
                // startI = -2, so startT = 2 and startI = 0. copyCount = 1+21-20 = 2, which copies
                // old slots 0 and 1 into new slots 2 and 3.
                if (startI < 0)
                {
                    startT = -startI;
                    startI = 0;
                }
                // When the windows do not overlap, copyCount is zero or negative and the loop
                // copies nothing.
                int copyCount = 1 + Math.Min(endA, endB) - Math.Max(newFirstValue, delta);
                for (int index = 0; index < copyCount; index++)
                {
                    indexes2[index + startT] = indexes[index + startI];
                }
            }
            param.Value = indexes2;
            // The serial cursor is reset because its slot positions no longer match the remapped
            // array.
            SerialMeasurementInit();
        }

        /// <summary>
        /// Puts serial measurement back at its start: the cursor is -1 and the band is
        /// short.MinValue, meaning no band in progress. The status arrays are sized to the index
        /// array of the current function, and the band-to-copy setting receives -1. The reverb path
        /// sizes the T20 and T30 status arrays, and the level path sizes the two per-channel status
        /// arrays.
        /// </summary>
        internal void SerialMeasurementInit()
        {
            serialFrequencyBandIndex = -1;
            bkIndexToMeasureSerially = short.MinValue;
            int length;
            if (currentFunction == BACalculation.SuppFunc.T2)
            {
                length = ((short[])(setupParameters["ReverbSerialMeasurementIndexes"].Value)).Length;
                t20StatusSerial = new int[length];
                t30StatusSerial = new int[length];
                AdjustSingleFrequencyBandToCopy(serialFrequencyBandIndex);
            }
            else
            {
                length = ((short[])(setupParameters["LevelSerialMeasurementIndexes"].Value)).Length;
                serialSpectrumStatus[0] = new int[length];
                serialSpectrumStatus[1] = new int[length];
                SetLeqAveragerCpb(serialFrequencyBandIndex);
            }

            // Outside initialisation, the noise generator range is sent again from the values that
            // AdjustFrequencyRangeFunctionBlocks last stored in currentBandwidth,
            // currentLowerIndex and currentUpperIndex.
            if (!Init && measurementsSupported)
            {
                frontend.Settings.SetNoiseGeneratorFrequencyRange(currentBandwidth, currentLowerIndex, currentUpperIndex);
            }
        }

        /// <summary>
        /// Overridable hook that passes the serial band slot, or -1, to the CPB Leq averager.
        /// </summary>
        protected virtual void SetLeqAveragerCpb(int frequencyBandIndex)
        {
            leqAveragerCpb.SingleFrequencyBandToCopy = frequencyBandIndex;
        }

        /// <summary>
        /// Moves to the next Band to measure serially
        /// </summary>

        protected void NextBandToMeasureSerially()
        {
            // This local shadows the field of the same name; the field is updated through this.
            // once a band is found.
            short[] bkIndexToMeasureSerially;
            if (currentFunction == BACalculation.SuppFunc.T2)
            {
                bkIndexToMeasureSerially = (short[])(setupParameters["ReverbSerialMeasurementIndexes"].Value);
            }
            else
            {
                bkIndexToMeasureSerially = (short[])(setupParameters["LevelSerialMeasurementIndexes"].Value);
            }

            // Searches from the slot after the cursor for the next selected entry, so the first
            // call after a reset (cursor -1) starts at slot 0. Example: for [Min, 21, 22]
            // successive calls give slot 1 with band 21, slot 2 with band 22, and then -1 with
            // short.MinValue, which callers treat as the end of the serial run.
            int startIndex = serialFrequencyBandIndex + 1;
            for (int index = startIndex; index < bkIndexToMeasureSerially.Length; index++)
            {
                if (bkIndexToMeasureSerially[index] != short.MinValue)
                {
                    serialFrequencyBandIndex = index;
                    this.bkIndexToMeasureSerially = bkIndexToMeasureSerially[index];
                    return;
                }
            }
            serialFrequencyBandIndex = -1;
            this.bkIndexToMeasureSerially = short.MinValue;
        }

        /// <summary>
        /// Helper function to adjust the axis descriptor info.
        /// </summary>
        protected virtual void AdjustFrequencyRangeFunctionBlocks(CpbBandwidth bandwidth, short lowerIndex, short higherIndex, AxisDescriptor axisDescriptor)
        {
            // The function blocks, display buffers and noise generator are updated only when
            // measurements are supported, while the axis-descriptor parameters below are updated
            // in every case. Each block's frequency range is set before its outputs are read and
            // wired into the display buffers. The range is also stored in the current fields for
            // SerialMeasurementInit.
            if (measurementsSupported)
            {
                leqAveragerCpb.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                reverberationDecay.FrequencyRange(bandwidth, lowerIndex, higherIndex);

                cpbRangeAdjust.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                baFastDisplayBuffer.LCPBinstInput = cpbRangeAdjust.CpbInstOutput;

                baDisplayBuffer.LeqInput = leqAveragerCpb.LeqCpbOutput;
                baDisplayBuffer.LeqStatusInput = leqAveragerCpb.LeqCpbStatusOutput;
                baDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);
                baFastDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);

                currentBandwidth = bandwidth;
                currentLowerIndex = lowerIndex;
                currentUpperIndex = higherIndex;
                frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, lowerIndex, higherIndex);
            }
            // The cast throws InvalidCastException if templateModel is not a BAModel.
            foreach (IParameter parameter in ((BAModel)templateModel).UpdateAxisDescriptorParameters)
            {
                SetAxisDescriptor(parameter, axisDescriptor);
            }
        }

        /// <summary>
        /// Adjusts calibration active parameter
        /// </summary>
        /// <param name="active">new active parameter</param>

        protected virtual void AdjustCalibrationActive(bool active)
        {
            // Sets the calibration flag on the reverberation decay block.
            reverberationDecay.CalibrationActive = active;
        }

        /// <summary>
        /// MaxDecayTime parameter adjustment
        /// </summary>
        /// <param name="newDecayTime">New maximum decay time</param>

        protected virtual void AdjustMaxDecayTime(int newDecayTime)
        {
            // Sets the maximum decay time on the reverberation decay block.
            reverberationDecay.MaxDecayTime = newDecayTime;
        }

        /// <summary>
        /// Ensemble averages adjustment for ReverbDecay function
        /// </summary>
        /// <param name="newNoEnsembleAverages">new value for number of ensemble averages</param>

        protected virtual void AdjustNoEnsembleAverages(int newNoEnsembleAverages)
        {
            // Sets the number of ensemble averages on the reverberation decay block.
            reverberationDecay.NoEnsembleAverages = newNoEnsembleAverages;
        }

        /// <summary>
        /// Method adjustment for ReverbDecay function
        /// </summary>
        /// <param name="newMethod">new value for method of excitation</param>

        protected virtual void AdjustReverberationMethod(Excitation newMethod)
        {
            // Sets the excitation method on the reverberation decay block.
            reverberationDecay.ReverberationMethod = newMethod;
        }

        /// <summary>
        /// sets parameter SingleFrequencyBandToCopy for ReverbCalculation model
        /// </summary>
        /// <param name="newFrequency">new value for measurement</param>

        protected virtual void AdjustSingleFrequencyBandToCopy(int newFrequency)
        {
            // Sets the single band that the decay block copies; SerialMeasurementInit passes -1
            // here.
            reverberationDecay.SingleFrequencyBandToCopy = newFrequency;
        }

        /// <summary>
        /// Adjust the standard
        /// </summary>
        protected virtual void AdjustStandard(BACalculation.SuppStd newStandard)
        {
            // Sets the standard on the reverberation decay block.
            reverberationDecay.Standard = newStandard;
        }

        /// <summary>
        /// Forwards a new trigger level to the reverberation decay block.
        /// </summary>
        protected virtual void AdjustTriggerLevel(short newLevel)
        {
            reverberationDecay.TriggerLevel = newLevel;
        }

        #region event handling

        /// <summary>
        /// Nested setup changes are counted so that the measurement stops only on the outermost
        /// change. Nothing is counted during initialisation.
        /// </summary>
        protected override void ActionsBeforeChange()
        {
            if (Init)
                return;
            if (refCount == 0)
                Stop();
            refCount++;
        }
        /// <summary>
        /// The measurement restarts only when the last nested change completes. Reaching a negative
        /// count means an After call came without a matching Before, and the method throws.
        /// </summary>
        protected override void ActionsAfterChange()
        {
            if (Init)
                return;
            refCount--;
            if (refCount == 0)
            {
                Init = false;
                Start();
            }
            else if (refCount < 0)
                throw new Exception("Missing BeforeChangeHandler refCount < 0");
        }
        #endregion

        /// <summary>
        /// Indicates if results exist in the display buffer.
        /// </summary>
        /// <returns>True if time has elapsed</returns>
        protected virtual bool HasBeenMeasuringForLongPeriod()
        {
            // Enter and Leave are paired through try/finally, so the lock is released on every
            // return path.
            Enter();
            try
            {
                // Only the Running, BuildUp and WaitForTrigger states can report a long
                // measurement; Paused always gives false here.
                if (stateMachine.CurrentState == States.Running || stateMachine.CurrentState == States.BuildUp || stateMachine.CurrentState == States.WaitForTrigger)
                {
                    return (DisplayBufferElapsedTime >= 1000);
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        ///  Indicates if a measurement is being made
        /// </summary>
        /// <returns>True if a measurement is being made</returns>
        protected virtual bool IsMeasuring()
        {
            Enter();
            try
            {
                // Unlike HasBeenMeasuringForLongPeriod, Escape counts as measuring. Paused counts
                // only when the display buffer has some elapsed time, which tells a paused
                // measurement from one that never started.
                return ((stateMachine.CurrentState == States.Running)
                        || (stateMachine.CurrentState == States.Escape)
                        || (stateMachine.CurrentState == States.BuildUp)
                        || (stateMachine.CurrentState == States.WaitForTrigger)
                        || ((stateMachine.CurrentState == States.Paused)
                            && (DisplayBufferElapsedTime != 0)));
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Private wrapper around the serial band field; the methods in this class read and write
        /// the field directly.
        /// </summary>
        private short BkIndexToMeasureSerially
        {
            get
            {
                return bkIndexToMeasureSerially;
            }
            set
            {
                bkIndexToMeasureSerially = value;
            }
        }

        /// <summary>
        /// Private wrapper around the serial cursor field; -1 means no band is in progress.
        /// </summary>
        private int SerialFrequencyBandIndex
        {
            get
            {
                return serialFrequencyBandIndex;
            }
            set
            {
                serialFrequencyBandIndex = value;
            }
        }

        /// <summary>
        /// Handles state changes that have to do with PresetTimeAllowed events.
        /// </summary>
        /// <param name="allow">When method returns true it means that the request can be allowed.</param>

        protected override void PresetTimeAllowed(out bool allow)
        {
            // The default answer is to refuse. Reverberation (T2) measurements always refuse.
            allow = false;
            bool reverberationMeasurement = (((BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value) == BACalculation.SuppFunc.T2);
            if (reverberationMeasurement)
                return;
            // Uses a non-blocking lock attempt, so a busy lock refuses the request instead of
            // waiting. Only a running measurement accepts, and it is paused through the
            // preset-time transition.
            if (criticalSection.TryEnter())
            {
                if (stateMachine.CurrentState == States.Running)
                {
                    allow = true;
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseFromPresetTime);
                }
                criticalSection.Leave();
            }
        }
        /// <summary>
        /// Handles state changes that have to do with PresetTimeReached events.
        /// </summary>
        protected override void PresetTimeReached()
        {
            bool locked;
            // The state handling below runs whether or not the lock was obtained, and the result
            // of the attempt is passed to TryLeave.
            locked = TryEnter();

            MeasurementMode levelMode = (MeasurementMode)(setupParameters["LevelMeasurementMode"].Value);
            // Parallel level mode, or function B2, finishes at the first preset time; autosave
            // chooses between the storing and the plain transition.
            if (levelMode == MeasurementMode.Parallel || ((BACalculation.SuppFunc)setupParameters["BAFunction"].Value == BACalculation.SuppFunc.B2))
            {
                AutoSave autosave = (AutoSave)(setupParameters["LevelAutoSave"].Value);
                if (autosave == AutoSave.on)
                {
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PresetTimeReachedStore);
                }
                else
                {
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PresetTimeReached);
                }

            }
            else if (levelMode == MeasurementMode.Serial || levelMode == MeasurementMode.Mixed)
            {
                // In serial or mixed mode, the status of the band just measured is merged into the
                // accumulated per-channel arrays with the SERIALMEAS flag set. When no band is in
                // progress (cursor -1), the whole status array is taken instead. The second
                // channel is optional.
                IParameter statusParam = outputParameters["LeqStatus"];
                IParameter statusParam_Chan2 = outputParameters["LeqStatus-Ch2"];
                if (statusParam != null && !statusParam.Undefined)
                {
                    if (serialFrequencyBandIndex != -1)
                        serialSpectrumStatus[0][serialFrequencyBandIndex] = ((int[])statusParam.Value)[serialFrequencyBandIndex] | CalculationSupport.SERIALMEAS;
                    else
                        serialSpectrumStatus[0] = (int[])statusParam.Value;
                }
                if (statusParam_Chan2 != null && !statusParam_Chan2.Undefined)
                {
                    if (serialFrequencyBandIndex != -1)
                        serialSpectrumStatus[1][serialFrequencyBandIndex] = ((int[])statusParam_Chan2.Value)[serialFrequencyBandIndex] | CalculationSupport.SERIALMEAS;
                    else
                        serialSpectrumStatus[1] = (int[])statusParam_Chan2.Value;
                }
                // Advances to the next selected band. If one exists, measurement continues there;
                // otherwise the run is complete.
                this.NextBandToMeasureSerially();
                if (bkIndexToMeasureSerially != short.MinValue)
                {
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand);
                }
                else
                {
                    // Writes the accumulated serial status back to the outputs before the final
                    // transition, so the stored result shows every band of the run.
                    statusParam.Value = serialSpectrumStatus[0];
                    if (statusParam_Chan2 != null) statusParam_Chan2.Value = serialSpectrumStatus[1];
                    AutoSave autosave = (AutoSave)(setupParameters["LevelAutoSave"].Value);
                    if (autosave == AutoSave.on)
                    {
                        stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PresetTimeReachedStore);
                    }
                    else
                    {
                        stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PresetTimeReached);
                    }
                }
            }
            TryLeave(locked);
        }
        /// <summary>
        /// Handles state changes that have to do with EscapeTimeReached events.
        /// </summary>
        public override void EscapeTimeReached()
        {
            bool locked;
            locked = TryEnter();
            MeasurementMode eMode;
            {
                // The mode is read from the reverb or level setting depending on the current
                // function.
                if (currentFunction == BACalculation.SuppFunc.T2)
                {
                    eMode = (MeasurementMode)(setupParameters["ReverbMeasurementMode"].Value);
                }
                else
                {
                    eMode = (MeasurementMode)(setupParameters["LevelMeasurementMode"].Value);
                }
            }
            // && binds tighter than ||, so this branch covers Parallel mode or Mixed mode with no
            // band in progress. Mixed or Serial mode with a band in progress moves to the next
            // band. Any other combination, such as Serial mode with cursor -1, is traced and
            // pauses the measurement.
            if (eMode == MeasurementMode.Parallel || eMode == MeasurementMode.Mixed && serialFrequencyBandIndex == -1)
            {

                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.EscapeTimeReached);
            }
            else if (serialFrequencyBandIndex > -1 && (eMode == MeasurementMode.Serial || eMode == MeasurementMode.Mixed))
            {
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand);
            }
            else
            {
                string error = "Error in " + eMode.ToString() + " measurements: Index is " + serialFrequencyBandIndex.ToString();
                DebugPrint.Trace(error);
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
            }
            TryLeave(locked);
        }

        /// <summary>
        /// Handles state changes that have to do with BuildupTimeReached events.
        /// </summary>
        public override void BuildupTimeReached()
        {
        }

        /// <summary>
        /// Handles state changes that have to do with BuildupTimeReached events.
        /// </summary>
        public void BuildupTimeReached(bool running)
        {
            // The running flag chooses between the two buildup transitions.
            bool locked;
            locked = TryEnter();
            if (running)
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.BuildupTimeReachedRunning);
            else
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.BuildupTimeReached);
            TryLeave(locked);
        }

        /// <summary>
        /// Handles state changes that have to do with MeasurementDone events.
        /// </summary>
        public override void MeasurementDone()
        {
            // Non-blocking lock: if it is busy, this completion is not handled. Only a running
            // measurement reacts, and the reverb mode setting decides between finishing and
            // advancing to the next serial band.
            if (criticalSection.TryEnter())
            {
                if (stateMachine.CurrentState == States.Running)
                {
                    MeasurementMode reverbMode = (MeasurementMode)(setupParameters["ReverbMeasurementMode"].Value);
                    if (reverbMode == MeasurementMode.Parallel)
                    {
                        AutoSave autosave = (AutoSave)(setupParameters["ReverbAutoSave"].Value);
                        if (autosave == AutoSave.on)
                        {
                            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.MeasurementDoneStore);
                        }
                        else
                        {
                            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.MeasurementDone);
                        }
                    }
                    else if (reverbMode == MeasurementMode.Serial || reverbMode == MeasurementMode.Mixed)
                    {
                        // Serial and mixed reverb runs finish only after NextBandToMeasureSerially
                        // finds no further selected band.
                        this.NextBandToMeasureSerially();
                        if (bkIndexToMeasureSerially != short.MinValue)
                        {
                            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand);
                        }
                        else
                        {
                            AutoSave autosave = (AutoSave)(setupParameters["ReverbAutoSave"].Value);
                            if (autosave == AutoSave.on)
                            {
                                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.MeasurementDoneStore);
                            }
                            else
                            {
                                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.MeasurementDone);
                            }
                        }
                    }
                }
                criticalSection.Leave();
            }
        }
        /// <summary>
        /// Handles state changes that have to do with AutorangeDone events.
        /// </summary>
        public override void AutorangeDone(bool done)
        {
            // The done flag chooses between the completed and the skipped autorange transition.
            bool locked;
            locked = TryEnter();
            if (done)
            {
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.AutorangeDone);
            }
            else
            {
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.AutorangeSkipped);
            }
            TryLeave(locked);
        }

        /// <summary>
        /// Indicates whether a warning on a request to set up a model should be issued.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            bool result = false;
            Enter();

            // A warning is considered only in states where a measurement is active or has results,
            // and never while calibration is active. Reverberation measurements always warn; other
            // functions warn once the display buffer elapsed time reaches 1000.
            States state = stateMachine.CurrentState;
            if (state == States.Paused || state == States.Running || state == States.BuildUp || state == States.ptReached || state == States.Escape)
            {
                if (calibration.CalibrationActive == false)
                {
                    bool reverberationMeasurement = (((BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value) == BACalculation.SuppFunc.T2);
                    if (reverberationMeasurement)
                    {
                        result = true;
                    }
                    else if (!reverberationMeasurement && DisplayBufferElapsedTime >= 1000)
                    {
                        result = true;
                    }
                }
            }

            Leave();
            return result;
        }

        /// <summary>
        /// Utility method to retrieve available remaining disk space
        /// </summary>
        /// <returns>available disk space</returns>
        protected virtual long AvailableDiskSpace(bool StartMeasurement)
        {
            // Publishes the device's free space to the AvailableSpace system parameter and returns
            // the free space left after a reserve. The reserve is 2000000 with sound recording on
            // and 512000 otherwise, doubled when a measurement is starting, and raised to 5% of
            // total space if that is larger. Example: total 100000000 and free 3000000, with
            // recording off and starting, gives a reserve of max(1024000, 5000000) = 5000000, and
            // the result is clamped from -2000000 to 0.
            long availableDiskSpace = 0;
            long spaceNeeded = 0; //the space needed to finish saving the result
            try
            {
                model.SystemParameters["AvailableSpace"].ValueInt64 =
                (model.CurrentDevice.AvailableSpace);
                if (((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value) != SoundRecordingMode.Off)
                {
                    spaceNeeded = 2000000;
                }
                else
                {
                    spaceNeeded = 512000;
                }
                if (StartMeasurement)
                    spaceNeeded = spaceNeeded * 2;
                long freeSpace = model.CurrentDevice.AvailableSpace;
                // The division happens before the multiplication, so the remainder is truncated
                // first. For example, a total of 1999 gives 19*5 = 95.
                long minFreeSpace = (model.CurrentDevice.TotalSpace / 100) * 5;
                if (minFreeSpace > spaceNeeded)
                    spaceNeeded = minFreeSpace;
                availableDiskSpace = freeSpace - spaceNeeded;
                if (availableDiskSpace < 0)
                    availableDiskSpace = 0;
            }
            catch (System.IO.IOException)
            {
                availableDiskSpace = 0;
            }
            return availableDiskSpace;
        }

        /// <summary>
        /// retrieve the aproximate remaining time of  measurement based on available disk space.
        /// </summary>
        /// <returns>time remaining in measurement machine object TimeSpan</returns>
        protected override TimeSpan TimeRemaining()
        {

            // Always returns TimeSpan.MaxValue. Its effect lies in pausing the measurement when
            // AvailableDiskSpace reports zero. During calibration it returns before any disk
            // check.
            long availableDiskSpace = AvailableDiskSpace(false);

            //if availableDiskSpace is zero it means that the disk is full or an error was generated by the OS
            TimeSpan remainingTime = TimeSpan.MaxValue;

            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return remainingTime;
            }
            Leave();

            //check error first
            if (availableDiskSpace == 0)
            {
                // Only active states are paused. The transition runs under the lock, and the
                // disk-full message is shown after the lock has been released.
                if (stateMachine.CurrentState == States.Running || stateMachine.CurrentState == States.BuildUp || stateMachine.CurrentState == States.Escape || stateMachine.CurrentState == States.WaitForTrigger)
                {
                    Enter();
                    try
                    {
                        stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
                    }
                    finally
                    {
                        Leave();
                    }
                    model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.Warning);
                }
            }
            return remainingTime;
        }
    }
}
