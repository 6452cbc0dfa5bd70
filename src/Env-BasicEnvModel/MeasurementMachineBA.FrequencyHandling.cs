/*
 * Keeps the setup, template and working project of the BA measurement machine in step with
 * parameter changes, and keeps the frequency selector within a chosen band range.
 * DisconnectSetupParameterEventHandlers unhooks the change handlers from setup, system and output
 * parameters. SetupParameterChanged and SetupParameterNotCriticalChanged pass through
 * SaveSetupToProject, which writes the setup only when the awaitChangesToSetup counter is zero.
 * SaveTemporaryRelation and ClearTemporaryRelation write or delete the "SxRy" relation of the
 * current BA function and set doDoAutorange. The frequency helpers parse labels such as "1.25 kHz"
 * into Hz, trim the FrequencySelector list, and compare the LowerFrequency and HigherFrequency
 * settings with the minimum range that baCalculation.GetMinimumFrequencyRange returns.
 */
#region using
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DataDescriptors;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        #region DisconnectSetupParameterEventHandlers

        /// <summary>
        /// Each line removes a handler by building a new delegate for the same method on this
        /// instance. C# delegate removal matches on target and method, so this undoes the matching
        /// subscription, and removing one that was never added does nothing. Several parameters
        /// share one handler method, so each removal must name the parameter it was attached to.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            setupParameters["L1Input"].BeforeChange -= new ParameterBeforeChangeEventHandler(L1InputBeforeChangeHandler);
            setupParameters["L1Input"].AfterChange -= new ParameterEventHandler(L1InputAfterChange);
            setupParameters["L2Input"].BeforeChange -= new ParameterBeforeChangeEventHandler(L2InputBeforeChangeHandler);
            setupParameters["L2Input"].AfterChange -= new ParameterEventHandler(L2InputAfterChange);
            setupParameters["T2Input"].BeforeChange -= new ParameterBeforeChangeEventHandler(T2InputBeforeChangeHandler);
            setupParameters["T2Input"].AfterChange -= new ParameterEventHandler(T2InputAfterChange);
            setupParameters["B2Input"].BeforeChange -= new ParameterBeforeChangeEventHandler(B2InputBeforeChangeHandler);
            setupParameters["B2Input"].AfterChange -= new ParameterEventHandler(B2InputAfterChange);

            // Standard and task share one pair of handlers, so a change to either goes through the
            // same before and after logic.
            setupParameters["BAStandard"].AfterChange -= new ParameterEventHandler(BAStandardTask_AfterChange);
            setupParameters["BAStandard"].BeforeChange -= new ParameterBeforeChangeEventHandler(BAStandardTask_BeforeChangeHandler);
            setupParameters["BATask"].AfterChange -= new ParameterEventHandler(BAStandardTask_AfterChange);
            setupParameters["BATask"].BeforeChange -= new ParameterBeforeChangeEventHandler(BAStandardTask_BeforeChangeHandler);
            setupParameters["CPBBandwidth"].AfterChange -= new ParameterEventHandler(CpbBandwidthAfterChangeHandler);
            setupParameters["CPBBandwidth"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbBandwidthBeforeChangeHandler);
            setupParameters["LowerFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(LowerFrequencyBeforeChangeHandler);
            setupParameters["LowerFrequency"].AfterChange -= new ParameterEventHandler(LowerFrequencyAfterChangeHandler);
            setupParameters["HigherFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(HigherFrequencyBeforeChangeHandler);
            setupParameters["HigherFrequency"].AfterChange -= new ParameterEventHandler(HigherFrequencyAfterChangeHandler);

            setupParameters["LevelPlannedMeas"].BeforeChange -= new ParameterBeforeChangeEventHandler(LevelPlannedBeforeChangeHandler);
            setupParameters["LevelPlannedMeas"].AfterChange -= new ParameterEventHandler(LevelPlannedAfterChange);

            // The level position counts here and the reverb position counts further down all share
            // NoOfPositionsBeforeChangeHandler and NoOfPositions_AfterChange.
            setupParameters["NoOfLevelSources"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfPositionsBeforeChangeHandler);
            setupParameters["NoOfLevelSources"].AfterChange -= new ParameterEventHandler(NoOfPositions_AfterChange);
            setupParameters["NoOfL1PerSource"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfPositionsBeforeChangeHandler);
            setupParameters["NoOfL1PerSource"].AfterChange -= new ParameterEventHandler(NoOfPositions_AfterChange);
            setupParameters["NoOfL2PerSource"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfPositionsBeforeChangeHandler);
            setupParameters["NoOfL2PerSource"].AfterChange -= new ParameterEventHandler(NoOfPositions_AfterChange);
            setupParameters["LevelMeasFlow"].AfterChange -= new ParameterEventHandler(MeasurementFlow_AfterChange);

            setupParameters["PresetTimespan"].BeforeChange -= new ParameterBeforeChangeEventHandler(PresetTimespanBeforeChangeHandler);
            setupParameters["PresetTimespan"].AfterChange -= new ParameterEventHandler(PresetTimespanAfterChangeHandler);
            setupParameters["LevelAutoSave"].AfterChange -= new ParameterEventHandler(AutoSave_AfterChange);
            setupParameters["LevelMeasurementMode"].AfterChange -= new ParameterEventHandler(LevelMeasMode_AfterChangeHandler);
            setupParameters["LevelSerialMeasurementIndexes"].AfterChange -= new ParameterEventHandler(LevelSerialMeasIndexes_AfterChangeHandler);

            // The BAL generator group reuses the plain generator handler methods for noise type,
            // noise level, escape, build-up and equalization. Only the generator type has its own
            // BAL handlers.
            setupParameters["GeneratorTypeBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(GeneratorTypeBAL_BeforeChangeHandler);
            setupParameters["GeneratorTypeBAL"].AfterChange -= new ParameterEventHandler(GeneratorTypeBAL_AfterChangeHandler);
            setupParameters["NoiseTypeBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseTypeBeforeChangeHandler);
            setupParameters["NoiseTypeBAL"].AfterChange -= new ParameterEventHandler(NoiseTypeAfterChangeHandler);
            setupParameters["NoiseLevelBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseLevelBeforeChangeHandler);
            setupParameters["NoiseLevelBAL"].AfterChange -= new ParameterEventHandler(NoiseLevelAfterChangeHandler);
            setupParameters["EscapeTimeBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(EscapeTimeBeforeChangeHandler);
            setupParameters["EscapeTimeBAL"].AfterChange -= new ParameterEventHandler(EscapeTimeAfterChangeHandler);
            setupParameters["BuildUpTimeBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(BuildUpTimeBeforeChangeHandler);
            setupParameters["BuildUpTimeBAL"].AfterChange -= new ParameterEventHandler(BuildUpTimeAfterChangeHandler);
            setupParameters["SoundSourceEqualizationTypeBAL"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundSourceEqualizationTypeBeforeChangeHandler);
            setupParameters["SoundSourceEqualizationTypeBAL"].AfterChange -= new ParameterEventHandler(SoundSourceEqualizationTypeAfterChangeHandler);

            setupParameters["ReverbPlannedMeas"].BeforeChange -= new ParameterBeforeChangeEventHandler(ReverbPlannedBeforeChangeHandler);
            setupParameters["ReverbPlannedMeas"].AfterChange -= new ParameterEventHandler(ReverbPlannedAfterChange);

            setupParameters["NoOfReverbSources"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfPositionsBeforeChangeHandler);
            setupParameters["NoOfReverbSources"].AfterChange -= new ParameterEventHandler(NoOfPositions_AfterChange);
            setupParameters["NoOfT2PerSource"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfPositionsBeforeChangeHandler);
            setupParameters["NoOfT2PerSource"].AfterChange -= new ParameterEventHandler(NoOfPositions_AfterChange);
            setupParameters["ReverbMeasFlow"].AfterChange -= new ParameterEventHandler(MeasurementFlow_AfterChange);

            setupParameters["ReverbAutoSave"].AfterChange -= new ParameterEventHandler(AutoSave_AfterChange);
            setupParameters["MaxDecayTime"].AfterChange -= new ParameterEventHandler(MaxDecayTime_AfterChange);
            setupParameters["Excitation"].BeforeChange -= new ParameterBeforeChangeEventHandler(ExcitationBeforeChangeHandler);
            setupParameters["Excitation"].AfterChange -= new ParameterEventHandler(Excitation_AfterChange);
            setupParameters["NoOfDecays"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoOfDecays_BeforeChangeHandler);
            setupParameters["NoOfDecays"].AfterChange -= new ParameterEventHandler(NoOfDecays_AfterChange);
            setupParameters["TriggerLevel"].AfterChange -= new ParameterEventHandler(TriggerLevel_AfterChange);
            setupParameters["TriggerRepeat"].AfterChange -= new ParameterEventHandler(TriggerRepeat_AfterChange);
            setupParameters["ReverbMeasurementMode"].AfterChange -= new ParameterEventHandler(ReverbMeasModeAfterChangeHandler);
            setupParameters["ReverbSerialMeasurementIndexes"].AfterChange -= new ParameterEventHandler(ReverbSerialMeasIndexes_AfterChangeHandler);

            setupParameters["GeneratorType"].BeforeChange -= new ParameterBeforeChangeEventHandler(GeneratorTypeBeforeChangeHandler);
            setupParameters["GeneratorType"].AfterChange -= new ParameterEventHandler(GeneratorTypeAfterChangeHandler);
            setupParameters["NoiseType"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseTypeBeforeChangeHandler);
            setupParameters["NoiseType"].AfterChange -= new ParameterEventHandler(NoiseTypeAfterChangeHandler);
            setupParameters["NoiseLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseLevelBeforeChangeHandler);
            setupParameters["NoiseLevel"].AfterChange -= new ParameterEventHandler(NoiseLevelAfterChangeHandler);
            setupParameters["EscapeTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(EscapeTimeBeforeChangeHandler);
            setupParameters["EscapeTime"].AfterChange -= new ParameterEventHandler(EscapeTimeAfterChangeHandler);
            setupParameters["BuildUpTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(BuildUpTimeBeforeChangeHandler);
            setupParameters["BuildUpTime"].AfterChange -= new ParameterEventHandler(BuildUpTimeAfterChangeHandler);
            setupParameters["SoundSourceEqualizationType"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundSourceEqualizationTypeBeforeChangeHandler);
            setupParameters["SoundSourceEqualizationType"].AfterChange -= new ParameterEventHandler(SoundSourceEqualizationTypeAfterChangeHandler);
            setupParameters["ReferenceCurveIncrement"].BeforeChange -= new ParameterBeforeChangeEventHandler(ReferenceCurveIncrementBeforeChangeHandler);
            setupParameters["ReferenceCurveIncrement"].AfterChange -= new ParameterEventHandler(ReferenceCurveIncrementAfterChangeHandler);
            setupParameters["EnsembleAveraging"].BeforeChange -= new ParameterBeforeChangeEventHandler(EnsembleAveragingBeforeChangeHandler);
            setupParameters["EnsembleAveraging"].AfterChange -= new ParameterEventHandler(EnsembleAveragingAfterChangeHandler);

            // Room sizes, T0 and the rating inputs below go to RecalculationNeeded_AfterChange.
            // The floor areas and the view selectors go only to SaveNonCritical_AfterChange.
            setupParameters["PartitionArea"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["ReceivingRoomVolume"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["ReceivingRoomFloorArea"].AfterChange -= new ParameterEventHandler(SaveNonCritical_AfterChange);
            setupParameters["SourceRoomVolume"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["SourceRoomFloorArea"].AfterChange -= new ParameterEventHandler(SaveNonCritical_AfterChange);
            setupParameters["T0"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);

            setupParameters["CalculateUsing"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["CorrectForBackgroundNoise"].AfterChange -= new ParameterEventHandler(CorrectForBackgroundNoise_AfterChange);
            setupParameters["Apply6dBRule"].BeforeChange -= new ParameterBeforeChangeEventHandler(Apply6dBRuleBeforeChange);
            setupParameters["Apply6dBRule"].AfterChange -= new ParameterEventHandler(Apply6dBRule_AfterChange);
            setupParameters["ApplyStandardDeviationCheck"].AfterChange -= new ParameterEventHandler(ApplyStandardDeviationCheck_AfterChange);
            setupParameters["RubberHammer"].AfterChange -= new ParameterEventHandler(RubberHammer_AfterChange);
            setupParameters["Floor"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["Cr"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["CL"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["TrafficType"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["CorrOILR"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);
            setupParameters["CorrOITL"].AfterChange -= new ParameterEventHandler(RecalculationNeeded_AfterChange);

            setupParameters["BAFunction"].AfterChange -= new ParameterEventHandler(BAFunctionAfterChange);
            setupParameters["BAFunction"].BeforeChange -= new ParameterBeforeChangeEventHandler(BAFunction_BeforeChangeHandler);
            setupParameters["BroadBandFreqWeight"].AfterChange -= new ParameterEventHandler(BroadBandFreqWeightAfterChangeHandler);
            setupParameters["BroadBandFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadBandFreqWeightBeforeChangeHandler);
            setupParameters["PeakFreqWeight"].AfterChange -= new ParameterEventHandler(PeakFreqWeightAfterChangeHandler);
            setupParameters["PeakFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(PeakFreqWeightBeforeChangeHandler);

            // Device is read from systemParameters, not setupParameters.
            systemParameters["Device"].AfterChange -= new ParameterEventHandler(DeviceNameAfterChangeHandler);
            setupParameters["SelectedReductionRatingParameterVP1"].AfterChange -= new ParameterEventHandler(SelectedReductionRatingParameter_AfterChange);
            setupParameters["SelectedReductionRatingParameterVP2"].AfterChange -= new ParameterEventHandler(SelectedReductionRatingParameter_AfterChange);
            setupParameters["SelectedReductionRatingParameterVP3"].AfterChange -= new ParameterEventHandler(SelectedReductionRatingParameter_AfterChange);
            setupParameters["SelectedReductionParameter"].AfterChange -= new ParameterEventHandler(SelectedReductionParameter_AfterChange);
            setupParameters["SelectedRefCurveReductionSpectrum"].AfterChange -= new ParameterEventHandler(SelectedRefCurveReductionSpectrum_AfterChange);
            setupParameters["ManualData"].AfterChange -= new ParameterEventHandler(UpdateManualData_AfterChange);
            setupParameters["SelectedOverviewParameter"].AfterChange -= new ParameterEventHandler(SaveNonCritical_AfterChange);
            setupParameters["SelectedRTDualChParameter"].AfterChange -= new ParameterEventHandler(SaveNonCritical_AfterChange);

            // The counter is the SuppFunc enum type, so "RelationSelector" + i uses the enum's
            // string form. For the values 0 to 3 that is the member name when one is defined,
            // otherwise the number.
            for (BACalculation.SuppFunc i = 0; (int)i < 4; i++)
            {
                setupParameters["RelationSelector" + i].AfterChange -= new ParameterEventHandler(RelationSelector_AfterChange);
            }

            // The base class unhooks its own handlers after this class's setup handlers and before
            // the output status handlers below.
            base.DisconnectSetupParameterEventHandlers();

            // Both status outputs feed the same persistent overload handler.
            outputParameters["LeqStatus"].AfterChange -= new ParameterEventHandler(UpdatePersistentOverload_AfterChange);
            outputParameters["T20Status"].AfterChange -= new ParameterEventHandler(UpdatePersistentOverload_AfterChange);
        }

        #endregion

        #region DisconnectTriggerInputParameterEventHandlers

        /// <summary>
        /// The body is empty, so at this level nothing is unhooked and the base implementation is
        /// not called.
        /// </summary>
        public override void DisconnectTriggerInputParameterEventHandlers()
        {
        }

        #endregion

        #region setupparameterchanged

        /// <summary>
        /// Acts only when measurements are supported. With an open project whose template type
        /// matches templateModel, it saves the setup, and a template parameter also sets
        /// TemplateDirty. With no project, only the template flag can change. With an open project
        /// of another template type, nothing happens.
        /// </summary>
        protected override void SetupParameterChanged(bool templateParameter)
        {
            if (measurementsSupported)
            {
                if (model.CurrentProject != null)
                {
                    if (model.CurrentProject.TemplateTypeName == templateModel.TemplateTypeName)
                    {
                        SaveSetupToProject(false);
                        if (templateParameter)
                        {
                            systemParameters["TemplateDirty"].SetValue(true);
                        }
                    }
                }
                else
                {
                    if (templateParameter)
                    {
                        systemParameters["TemplateDirty"].SetValue(true);
                    }
                }
            }
        }

        /// <summary>
        /// Like SetupParameterChanged, only a template parameter marks the template dirty. A
        /// non-template change leaves the flag as it is.
        /// </summary>
        protected override void SetupParameterNotCriticalChanged(bool templateParameter)
        {
            // The body matches SetupParameterChanged step by step, so the same project and
            // template-type checks decide whether the setup is saved.
            if (measurementsSupported)
            {
                if (model.CurrentProject != null)
                {
                    if (model.CurrentProject.TemplateTypeName == templateModel.TemplateTypeName)
                    {
                        SaveSetupToProject(false);
                        if (templateParameter)
                        {
                            systemParameters["TemplateDirty"].SetValue(true);
                        }
                    }
                }
                else
                {
                    if (templateParameter)
                    {
                        systemParameters["TemplateDirty"].SetValue(true);
                    }
                }        
            }
        }

        /// <summary>
        /// awaitChangesToSetup counts the changes still expected before a write. Passing true
        /// consumes one, and the setup is written only when the count is zero. Example: from 2, two
        /// calls with true give 1 (no write) and then 0 (write). A call with false at 0 writes at
        /// once.
        /// </summary>
        protected void SaveSetupToProject(bool finalChangesMade)
        {
            if (measurementsSupported && model.CurrentProject != null && !model.IsLoadingTemplateOrProject)
            {
                if (finalChangesMade)
                {
                    awaitChangesToSetup--;
                }
                if (awaitChangesToSetup == 0)
                {
                    templateModel.SaveSetup(model.CurrentProject.StorageFolder, false);
                }
            }
            else
            {
                // With no project, while a template or project is loading, or when measurements
                // are unsupported, the count is reset. Pending changes from that time then cannot
                // hold back later saves.
                awaitChangesToSetup = 0;
            }
        }

        /// <summary>
        /// Takes the current BAFunction enum name as the key into the working project's Functions.
        /// If that function has an "SxRy" relation, the template model's data for the function is
        /// written into the relation's "Data" recording and true is returned. It returns false with
        /// no write when the project is not a function project, the function entry is absent, or
        /// the relation is absent.
        /// </summary>
        protected virtual bool SaveTemporaryRelation(bool load)
        {
            String suppFuncString;

            BACalculation.SuppFunc function = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
            suppFuncString = function.ToString();
            IPersistentDataFunctionProject functionProject = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
            if (functionProject != null && functionProject.Functions[suppFuncString] != null)
            {
                // Functions[...] is checked for null here, as in ClearTemporaryRelation.
                IPersistentDataRelation relation = functionProject.Functions[suppFuncString].Relations["SxRy"];
                if (relation != null)
                {
                    IStorageRecording recording;
                    recording = relation.StorageFolder.GetRecording("Data");
                    // An existing "Data" recording is reused, so repeated saves overwrite one
                    // recording rather than adding more.
                    if (recording == null)
                    {
                        recording = relation.StorageFolder.CreateRecording("Data");
                    }
                    ((BAModel)templateModel).WriteRecording(function, recording);
                    // Autoranging stays off while a temporary relation holds data.
                    // ClearTemporaryRelation turns it back on.
                    doDoAutorange = false;
                    if (load)
                    {
                        // Parameters are reloaded from the relation only on request, after the
                        // recording has been written.
                        LoadRelationParameters();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns autoranging back on first, so this happens even when there is no project, function
        /// or relation to delete. The relation is looked up by the same function name and "SxRy"
        /// key as in SaveTemporaryRelation.
        /// </summary>
        internal virtual void ClearTemporaryRelation()
        {
            doDoAutorange = true;
            IPersistentDataFunctionProject functionProject = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
            if (functionProject != null)
            {
                IPersistentDataRelation relation = null; 
                BACalculation.SuppFunc function = (BACalculation.SuppFunc) model.SetupParameters["BAFunction"].Value;
                if (functionProject.Functions[function.ToString()] != null)
                {
                    relation = functionProject.Functions[function.ToString()].Relations["SxRy"];
                }
                if (relation != null)
                {
                    // Any exception from Delete is swallowed, so a failed delete leaves the
                    // relation in place and raises nothing to the caller.
                    try
                    {
                        relation.Delete();
                    }
                    catch { }
                }
            }
        }
        #endregion

        #region frequency handling

        /// <summary>
        /// Selects an entry of the FrequencySelector's explicit list by position. An index outside
        /// the list is ignored and the current value stays. Example: with 5 entries, index 5
        /// changes nothing.
        /// </summary>
        public virtual void SetFrequency(int index)
        {
            IParameter freqSelectorParam = model.SetupParameters["FrequencySelector"];

            IValueDomainExplicitList freqSelectorValues =
                (IValueDomainExplicitList)freqSelectorParam.ValueDomain.Elements[0];

            if (index >= 0 && index < freqSelectorValues.ListValues.Length)
            {
                freqSelectorParam.Value = freqSelectorValues.ListValues[index];
            }
        }

        /// <summary>
        /// Raises x to the whole power y by repeated multiplication in float. When y is zero or
        /// negative the loop does not run and 1 is returned. Example: Power(10, 2) gives 100.
        /// </summary>
        public float Power(int x, int y)
        {
            float result = 1;
            for (int i = 0; i < y; i++)
            {
                result *= x;
            }
            return result;
        }

        /// <summary>
        /// Expects a number, then a space, then a unit. The digits after the separator are read as
        /// an integer and divided by 10 to the power of their count. Example: "1.05 kHz" has '.' at
        /// 1 and ' ' at 4, so 2 digits; 1 + 5/100 = 1.05, then times 1000 gives 1050. "500 Hz" has
        /// no separator and parses as 500.
        /// </summary>
        public float GetFrequencyFromString(String text)
        {
            float resultInHZ = 0;
            try
            {
                int indexOfFirstFloatingPoint = text.IndexOf(".");
                if (indexOfFirstFloatingPoint == -1)
                {
                    // A comma is used as the decimal separator only when the text has no '.'.
                    indexOfFirstFloatingPoint = text.IndexOf(",");
                }
                if (indexOfFirstFloatingPoint > -1)
                {
                    int commas = text.IndexOf(' ') - indexOfFirstFloatingPoint - 1;
                    resultInHZ = int.Parse(text.Substring(0, indexOfFirstFloatingPoint));
                    resultInHZ += (int.Parse(text.Substring(indexOfFirstFloatingPoint + 1, commas)) / Power(10, commas));
                }
                else
                {
                    resultInHZ = float.Parse(text.Substring(0, text.IndexOf(' ')));
                }
            }
            catch { }

            // The 'k' test runs on the whole text and outside the try, so it also scales a partly
            // parsed value.
            if (text.IndexOf('k') > -1)
            {
                resultInHZ = resultInHZ * 1000;
            }
            return resultInHZ;
        }

        /// <summary>
        /// Returns the allowed list entry closest in Hz to oldFreq. The strict comparison keeps the
        /// earlier entry on a tie. Example: from "100 Hz" and "125 Hz", an old value of 112.5 Hz
        /// gives "100 Hz". With "100 Hz", "125 Hz" and "160 Hz", an old "150 Hz" has differences
        /// 50, 25 and 10, so "160 Hz" is chosen.
        /// </summary>
        private String GetNewFrequencyFromOld(IParameter parameter, String oldFreq)
        {
            Object[] freqSelectorValidValues = ((IValueDomainExplicitList)parameter.ValueDomain.Elements[0]).ListValues;
            int indexOfResult = 0;

            float oldFreqValInHZ = GetFrequencyFromString(oldFreq);
            float smallestDiff = float.MaxValue;
            for (int i = 0; i < freqSelectorValidValues.Length; i++)
            {
                String currFreq = (String)freqSelectorValidValues[i];
                float currFreqValInHZ = GetFrequencyFromString(currFreq);
                float diff;
                if (currFreqValInHZ > oldFreqValInHZ)
                {
                    diff = currFreqValInHZ - oldFreqValInHZ;
                }
                else
                {
                    diff = oldFreqValInHZ - currFreqValInHZ;
                }
                if (diff < smallestDiff)
                {
                    smallestDiff = diff;
                    indexOfResult = i;
                }
            }
            return (String)freqSelectorValidValues[indexOfResult];
        }

        /// <summary>
        /// Does nothing when setupParameters has no FrequencySelector entry.
        /// </summary>
        public void SetValueDomain(String newMinValue, String newMaxValue)
        {
            IParameter freqSelectorParam = setupParameters["FrequencySelector"];
            if (freqSelectorParam != null)
            {
                SetValueDomain(freqSelectorParam, newMinValue, newMaxValue);
            }
        }

        /// <summary>
        /// Cuts the selector's list down to the inclusive slice between newMinValue and newMaxValue
        /// of the full third-octave or octave list, chosen by CPBBandwidth. The bounds are found by
        /// exact string match. An unmatched minimum stays at the first entry and an unmatched
        /// maximum at the last. Example: a minimum at index 3 and a maximum at index 20 give 18
        /// entries.
        /// </summary>
        protected void SetValueDomain(IParameter parameter, String newMinValue, String newMaxValue)
        {
            String oldFreq = parameter.ValueString;
            IValueDomainExplicitList valDom = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
            CpbBandwidth bandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
            String[] allPossibleFreqs = bandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;

            int indexLow = 0;
            int indexHigh = allPossibleFreqs.Length - 1;
            for (int i = 0; i < allPossibleFreqs.Length; i++)
            {
                if (newMinValue == allPossibleFreqs[i])
                {
                    indexLow = i;
                }
                if (newMaxValue == allPossibleFreqs[i])
                {
                    indexHigh = i;
                }
            }

            int newcnt = indexHigh - indexLow + 1;
            String[] selectorVals = new String[newcnt];
            for (int i = 0; i < newcnt; i++)
            {
                selectorVals[i] = allPossibleFreqs[i + indexLow];
            }

            // The flag is true only while the list is replaced, so code that checks
            // ignoreFrequencyValueChanges can tell this swap from a user change.
            ignoreFrequencyValueChanges = true;
            valDom.ListValues = selectorVals;
            ignoreFrequencyValueChanges = false;

            // Only when replacing the list changed the parameter's value string is it reassigned,
            // to the new entry closest in Hz to the old one.
            if (oldFreq != parameter.ValueString)
            {
                parameter.Value = GetNewFrequencyFromOld(parameter, oldFreq);
            }
        }

        /// <summary>
        /// Returns true when the current setup already meets the minimum range for currentStandard
        /// and currentTask. It returns false when the calculation asks for another bandwidth, when
        /// LowerFrequency is above startF, or when HigherFrequency is below endF. Example: with a
        /// required range of 100 Hz to 3.15 kHz, a setting of 50 Hz to 5 kHz passes and 125 Hz to 5
        /// kHz fails. The start and end indexes are not used.
        /// </summary>
        internal bool CheckFrequencyRangeAndBandwidth()
        {
            bool changed = false;
            // Any CPBBandwidth value other than ThirdOctaves counts as octaves here.
            BandwidthCpb newbw = (CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves ? BandwidthCpb.ThirdOctaves : BandwidthCpb.Octaves; 
            BandwidthCpb bandwidth = newbw;
            Int16 start = 0;
            Int16 end = 0;
            String startF = null;
            String endF = null;

            baCalculation.GetMinimumFrequencyRange(currentStandard, currentTask, ref newbw, ref start, ref end, ref startF, ref endF);

            // newbw was passed by ref, so a different value means the calculation requires another
            // bandwidth for this standard and task.
            if (bandwidth != newbw)
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                setupParameters["LowerFrequency"].ValueString) > GetFrequencyFromString(startF))
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                setupParameters["HigherFrequency"].ValueString) < GetFrequencyFromString(endF))
            {
                changed = true;
            }
            return !changed;
        }

        /// <summary>
        /// Same check as the version above, but for the given standard, paired with the task
        /// currently in BATask.
        /// </summary>
        internal bool CheckFrequencyRangeAndBandwidth(BACalculation.SuppStd standard)
        {
            bool changed = false;
            BACalculation.SuppTask task = (BACalculation.SuppTask)setupParameters["BATask"].Value;
            BandwidthCpb newbw = (CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves ? BandwidthCpb.ThirdOctaves : BandwidthCpb.Octaves;
            BandwidthCpb bandwidth = newbw;
            Int16 start = 0;
            Int16 end = 0;
            String startF = null;
            String endF = null;

            baCalculation.GetMinimumFrequencyRange(standard, task, ref newbw, ref start, ref end, ref startF, ref endF);

            if (bandwidth != newbw)
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                setupParameters["LowerFrequency"].ValueString) > GetFrequencyFromString(startF))
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                setupParameters["HigherFrequency"].ValueString) < GetFrequencyFromString(endF))
            {
                changed = true;
            }
            return !changed;
        }

        /// <summary>
        /// Same check with standard and task given. Bandwidth and range are read from the passed
        /// collection, so settings other than the live setupParameters can be tested.
        /// </summary>
        internal bool CheckFrequencyRangeAndBandwidth(BACalculation.SuppStd standard, BACalculation.SuppTask task,
            ParameterCollection parameters)
        {
            bool changed = false;
            BandwidthCpb newbw = (CpbBandwidth)parameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves ? BandwidthCpb.ThirdOctaves : BandwidthCpb.Octaves;
            BandwidthCpb bandwidth = newbw;
            Int16 start = 0;
            Int16 end = 0;
            String startF = null;
            String endF = null;

            baCalculation.GetMinimumFrequencyRange(standard, task, ref newbw, ref start, ref end, ref startF, ref endF);

            if (bandwidth != newbw)
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                parameters["LowerFrequency"].ValueString) > GetFrequencyFromString(startF))
            {
                changed = true;
            }

            if (GetFrequencyFromString(
                parameters["HigherFrequency"].ValueString) < GetFrequencyFromString(endF))
            {
                changed = true;
            }
            return !changed;
        }

        /// <summary>
        /// Checks only whether the given bandwidth is acceptable for currentStandard and
        /// currentTask. It returns true when GetMinimumFrequencyRange leaves it unchanged, and the
        /// returned range is ignored.
        /// </summary>
        internal bool CheckBandwidth(CpbBandwidth bandwidth)
        {
            bool changed = false;
            BandwidthCpb newbw = bandwidth == CpbBandwidth.ThirdOctaves ? BandwidthCpb.ThirdOctaves : BandwidthCpb.Octaves;
            BandwidthCpb oldbw = newbw;
            Int16 start = 0;
            Int16 end = 0;
            String startF = null;
            String endF = null;

            baCalculation.GetMinimumFrequencyRange(currentStandard, currentTask, ref newbw, ref start, ref end, ref startF, ref endF);

            if (oldbw != newbw)
            {
                changed = true;
            }
            return !changed;
        }

        #endregion
    }
}
