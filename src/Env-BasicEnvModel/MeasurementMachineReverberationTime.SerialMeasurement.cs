/*
 * Keeps the machine's frequency range, relation selection and serial band stepping in step with
 * its setup parameters, and turns timer and completion callbacks into state machine transitions. A
 * change to the lower, higher, wideband or bandwidth settings goes through AdjustFrequencyRange.
 * That method narrows the dependent frequency lists with SetValueDomain, builds an axis
 * descriptor, pushes it to the function blocks and remaps the per-band serial indexes. A serial
 * run walks the ReverbSerialMeasurementIndexes array with a cursor that SerialMeasurementInit
 * resets and that NextBandToMeasureSerially advances from MeasurementDone. A temporary relation
 * named SxRy under function T2 holds the pending measurement. ActionsBeforeChange and
 * ActionsAfterChange wrap setup edits in a counter so the machine is stopped once and restarted
 * once.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Implements the measurement state machine and other datamodel
    /// requirements for a reverberation time measurement system.
    /// 
    /// Handles the Plugin measurement functions and commands, setup parameters
    /// and output parameters.
    /// Methods down below simply starts the appropriate measurements. It does not
    /// wait for something to be completed.
    /// </summary>
    public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
    {
        #region Serial measurement

        /// <summary>
        /// Initializes the SLM setup parameters.
        /// </summary>
        protected void InitializeSLMSetupParameters()
        {
            // These values are fixed and do not depend on any stored setup.
            setupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
            setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;
            setupParameters["ExtendedLowFrequency"].ValueBoolean = false;
        }

        /// <summary>
        /// Disconnects the setup parameter event handlers.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            // Each removal builds a new delegate. C# delegate equality compares target and method,
            // so it matches a handler added earlier for the same method on this instance. This
            // list must stay in step with wherever the handlers are attached, or a stale handler
            // keeps firing.
            setupParameters["SelectedOverviewParameter"].AfterChange -= new ParameterEventHandler(SaveNonCritical_AfterChange);

            setupParameters["RelationSelector"].AfterChange -= new ParameterEventHandler(RelationSelector_AfterChange);
            setupParameters["RelationSelector"].BeforeChange -= new ParameterBeforeChangeEventHandler(RelationSelector_BeforeChange);
            setupParameters["MeasurementFlow"].AfterChange -= new ParameterEventHandler(MeasurementFlow_AfterChange);
            
            setupParameters["AutoSave"].AfterChange -= new ParameterEventHandler(AutoSave_AfterChange);
            setupParameters["Excitation"].BeforeChange -= new ParameterBeforeChangeEventHandler(ExcitationBeforeChangeHandler);
            setupParameters["Excitation"].AfterChange -= new ParameterEventHandler(Excitation_AfterChange);
            setupParameters["NoOfMeasurements"].AfterChange -= new ParameterEventHandler(NoOfMeasurements_AfterChange);

            setupParameters["CPBBandwidth"].AfterChange -= new ParameterEventHandler(CpbBandwidthAfterChangeHandler);
            setupParameters["CPBBandwidth"].BeforeChange -= new ParameterBeforeChangeEventHandler(CpbBandwidthBeforeChangeHandler);

            setupParameters["LowerFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(LowerFrequencyBeforeChangeHandler);
            setupParameters["LowerFrequency"].AfterChange -= new ParameterEventHandler(LowerFrequencyAfterChangeHandler);

            setupParameters["HigherFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(HigherFrequencyBeforeChangeHandler);
            setupParameters["HigherFrequency"].AfterChange -= new ParameterEventHandler(HigherFrequencyAfterChangeHandler);

            setupParameters["WBLowerFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(WBLowerFrequencyBeforeChangeHandler);
            setupParameters["WBLowerFrequency"].AfterChange -= new ParameterEventHandler(WBLowerFrequencyAfterChangeHandler);
            setupParameters["WBHigherFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(WBHigherFrequencyBeforeChangeHandler);
            setupParameters["WBHigherFrequency"].AfterChange -= new ParameterEventHandler(WBHigherFrequencyAfterChangeHandler);
            
            setupParameters["EnsembleAveraging"].BeforeChange -= new ParameterBeforeChangeEventHandler(EnsembleAveragingBeforeChangeHandler);
            setupParameters["EnsembleAveraging"].AfterChange -= new ParameterEventHandler(EnsembleAveragingAfterChangeHandler);
            
            setupParameters["GeneratorType"].BeforeChange -= new ParameterBeforeChangeEventHandler(GeneratorTypeBeforeChangeHandler);
            setupParameters["GeneratorType"].AfterChange -= new ParameterEventHandler(GeneratorTypeAfterChangeHandler);

            setupParameters["NoiseType"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseTypeBeforeChangeHandler);
            setupParameters["NoiseType"].AfterChange -= new ParameterEventHandler(NoiseTypeAfterChangeHandler);

            setupParameters["NoiseLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoiseLevelBeforeChangeHandler);
            setupParameters["NoiseLevel"].AfterChange -= new ParameterEventHandler(NoiseLevelAfterChangeHandler);

            setupParameters["SoundSourceEqualizationType"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundSourceEqualizationTypeBeforeChangeHandler);
            setupParameters["SoundSourceEqualizationType"].AfterChange -= new ParameterEventHandler(SoundSourceEqualizationTypeAfterChangeHandler);

            setupParameters["BuildUpTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(BuildUpTimeBeforeChangeHandler);
            setupParameters["BuildUpTime"].AfterChange -= new ParameterEventHandler(BuildUpTimeAfterChangeHandler);
            setupParameters["TriggerLevel"].AfterChange -= new ParameterEventHandler(TriggerLevel_AfterChange);
            setupParameters["MeasTime"].AfterChange -= new ParameterEventHandler(MeasurementTime_AfterChange);
            
            // Device is a system parameter rather than a setup parameter, so it is looked up in
            // systemParameters.
            systemParameters["Device"].AfterChange -= new ParameterEventHandler(DeviceNameAfterChangeHandler);

            setupParameters["MapBased"].AfterChange -= new ParameterEventHandler(MapBased_AfterChange);
            setupParameters["MapBased"].BeforeChange -= new ParameterBeforeChangeEventHandler(MapBasedBeforeChangeHandler);
            setupParameters["MeasAllPos"].AfterChange -= new ParameterEventHandler(MeasAllPos_AfterChange);
            setupParameters["MeasAllPos"].BeforeChange -= new ParameterBeforeChangeEventHandler(MeasAllPosBeforeChangeHandler);
            setupParameters["NoPosPerSource"].AfterChange -= new ParameterEventHandler(NoPosPerSource_AfterChange);
            setupParameters["NoPosPerSource"].BeforeChange -= new ParameterBeforeChangeEventHandler(NoPosPerSourceBeforeChangeHandler);

            setupParameters["BroadBandFreqWeight"].AfterChange -= new ParameterEventHandler(BroadBandFreqWeightAfterChangeHandler);
            setupParameters["BroadBandFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(BroadBandFreqWeightBeforeChangeHandler);

            setupParameters["PeakFreqWeight"].AfterChange -= new ParameterEventHandler(PeakFreqWeightAfterChangeHandler);
            setupParameters["PeakFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(PeakFreqWeightBeforeChangeHandler);

            setupParameters["ReverbMeasurementMode"].AfterChange -= new ParameterEventHandler(ReverbMeasModeAfterChangeHandler);
            setupParameters["ReverbSerialMeasurementIndexes"].AfterChange -= new ParameterEventHandler(ReverbSerialMeasIndexes_AfterChangeHandler);


            // The base class detaches its own handlers here, and the T20Status output handler is
            // removed only after that call.
            base.DisconnectSetupParameterEventHandlers();

            outputParameters["T20Status"].AfterChange -= new ParameterEventHandler(UpdatePersistentOverload_AfterChange);
        }

        /// <summary>
        /// Setups the parameter changed.
        /// </summary>
        /// <param name="templateParameter">if set to <c>true</c> [template parameter].</param>
        protected override void SetupParameterChanged(bool templateParameter)
        {
            // A save happens only when a project is open and was made from this machine's template
            // type. A project of any other template type causes no save and leaves TemplateDirty
            // as it is.
            if (model.CurrentProject != null)
            {
                if (model.CurrentProject.TemplateTypeName == templateModel.TemplateTypeName)
                {
                    templateModel.SaveSetup(model.CurrentProject.StorageFolder,false);
                    if (templateParameter)
                    {
                        // Only template parameters flag the template as dirty, but other setup
                        // changes are still saved to the project above.
                        systemParameters["TemplateDirty"].SetValue(true);
                    }
                }
            }
            else
            {
                // With no project open there is nowhere to save, so the dirty flag is the only
                // effect.
                if (templateParameter)
                {
                    systemParameters["TemplateDirty"].SetValue(true);
                }

            }
        }

        /// <summary>
        /// Setups the parameter not critical changed.
        /// </summary>
        /// <param name="templateParameter">if set to <c>true</c> [template parameter].</param>
        protected override void SetupParameterNotCriticalChanged(bool templateParameter)
        {
            // The non-critical path behaves like SetupParameterChanged and saves to the project
            // folder under the same conditions.
            if (model.CurrentProject != null)
            {
                if (model.CurrentProject.TemplateTypeName == templateModel.TemplateTypeName)
                {
                    templateModel.SaveSetup(model.CurrentProject.StorageFolder,false);
                    // As for critical changes, only a template parameter marks the template dirty;
                    // a non-template change leaves the flag as it is.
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


        /// <summary>
        /// Saves the temporary relation.
        /// </summary>
        /// <param name="load">if set to <c>true</c> [load].</param>
        /// <returns></returns>
        bool SaveTemporaryRelation(bool load)
        {
            // This works on the WorkingProject setup parameter, not on model.CurrentProject. With
            // no working project nothing is written and false is returned.
            IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
            if (project != null)
            {
                // SxRy under function T2 is the temporary relation that InitStarMeasurement
                // creates. If it does not exist yet, the method returns false without creating it.
                IPersistentDataRelation relation = project.Functions["T2"].Relations["SxRy"];
                if (relation != null)
                {
                    // The Data recording is reused when present and created otherwise, so repeated
                    // saves go to one recording of that name.
                    IStorageRecording storageRecording = relation.StorageFolder.GetRecording("Data");
                    if (storageRecording == null)
                    {
                        storageRecording = relation.StorageFolder.CreateRecording("Data");
                    }
                    ((ReverberationTimeModel)templateModel).WriteRecording(storageRecording);
                    // LoadRelationParameters runs only after the recording has been written, and
                    // only when load is true.
                    if (load)
                    {
                        LoadRelationParameters();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the temporary relation.
        /// </summary>
        /// <returns></returns>
        internal bool ClearTemporaryRelation()
        {
            // Returns true only when the temporary relation existed and Delete completed. A
            // missing project or relation, or any exception from Delete, gives false.
            IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
            if (project != null)
            {
                IPersistentDataRelation relation = project.Functions["T2"].Relations["SxRy"];
                if (relation != null)
                {
                    try
                    {
                        relation.Delete();
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets up a new temporary relation if the measurementflow is relative.
        /// </summary>
        void InitStarMeasurement()
        {
            // Both branches prepare the temporary SxRy relation in T2 and then point
            // RelationSelector at it.
            IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
            if (project != null)
            {
                bool mapBased = (MapBased)model.SetupParameters["MapBased"].Value == MapBased.on;
                IParameter selector = model.SetupParameters["RelationSelector"];
                if (mapBased)
                {
                    // The selector's current value is read before it is overwritten below, so the
                    // relation takes over the name of the entry that was selected.
                    string name = selector.ValueString;
                    IPersistentDataRelation relation = project.Functions["T2"].Relations["SxRy"];
                    if (relation == null)
                    {
                        // CreateRelationBegin and CreateRelationEnd bracket the setup, so the name
                        // and the Temporary flag are set before the relation is completed.
                        relation = project.Functions["T2"].CreateRelationBegin("SxRy");
                        relation.MeasurementName = name;
                        relation.Temporary = true;
                        relation.CreateRelationEnd();
                    }
                    else
                    {
                        // An existing temporary relation is renamed rather than recreated. While
                        // the selector still names it, it keeps its measurement name.
                        if (name != "SxRy")
                            relation.MeasurementName = name;
                    }
                    // The selector is set only after the relation exists, so it never points at a
                    // relation that has not been created.
                    selector.Value = "SxRy";
                }
                else
                {
                    // Without a map, the name comes from the function's MeasurementCounter
                    // formatted to two digits. For example, counter 7 gives "Pos 07" and counter
                    // 12 gives "Pos 12".
                    IPersistentDataFunction function = project.Functions["T2"];
                    IPersistentDataRelation relation = function.Relations["SxRy"];
                    if (relation == null)
                    {
                        relation = project.Functions["T2"].CreateRelationBegin("SxRy");
                        // Name relation based on function relation count.
                        relation.MeasurementName = "Pos " + function.MeasurementCounter.ToString("D2");
                        relation.Temporary = true;
                        relation.CreateRelationEnd();
                    }
                    else
                    {
                        // An existing relation is renamed on every call, so its name follows the
                        // counter's current value.
                        relation.MeasurementName = "Pos " + function.MeasurementCounter.ToString("D2");
                    }
                    selector.Value = "SxRy";
                }
           }
        }
        #endregion

        #region Measurement Methods

        internal void ActivateNextRelation()
        {
            // Manual flow never advances the relation. Only map-based absolute flow steps to the
            // next relation after a measurement.
            if ((MeasurementFlow)model.SetupParameters["MeasurementFlow"].Value==MeasurementFlow.Manual)
            {
                return;
            }
            // With MapBased off, flows other than Manual also leave the selector unchanged.
            if ((MapBased)model.SetupParameters["MapBased"].Value == MapBased.on)
            {
                NextRelation();
            }
        }

        /// <summary>
        /// Selects previous measurement relation.
        /// </summary>
        public virtual void PreviousRelation()
        {
            // Steps RelationSelector one entry back through the first list in its value domain,
            // wrapping from the first entry to the last. With [A, B, C] and A selected, C becomes
            // selected.
            IParameter rs = model.SetupParameters["RelationSelector"];
            string relName = rs.ValueString;
            IValueDomainExplicitList vd = (IValueDomainExplicitList)rs.ValueDomain.Elements[0];
            int len = vd.ListValues.Length;
            // The loop does not break after a match. Because relName was captured before the
            // change, a later entry matches again only if the list holds duplicates. A current
            // value that is not in the list leaves the selector unchanged.
            for (int i = 0; i < len; i++)
            {
                if (relName == (string)vd.ListValues[i])
                {
                    if (i == 0) rs.Value = vd.ListValues[len - 1];
                    else rs.Value = vd.ListValues[i - 1];
                }
            }
        }

        /// <summary>
        /// Selects next measurement relation.
        /// </summary>
        public virtual void NextRelation()
        {
            // Moves forward through the list, wrapping from the last entry to the first. With [A,
            // B, C] and C selected, A becomes selected; an unknown current value changes nothing.
            IParameter rs = model.SetupParameters["RelationSelector"];
            string relName = rs.ValueString;
            IValueDomainExplicitList vd = (IValueDomainExplicitList)rs.ValueDomain.Elements[0];
            int len = vd.ListValues.Length;
            for (int i = 0; i < len; i++)
            {
                if (relName == (string)vd.ListValues[i])
                {
                    if (i == (len - 1)) rs.Value = vd.ListValues[0];
                    else rs.Value = vd.ListValues[i + 1];
                }
            }
        }

        /// <summary>
        /// Raises x to the integer power y by repeated multiplication in float. A y of zero or less
        /// returns 1, so Power(10, 2) is 100 and Power(10, 0) is 1.
        /// </summary>
        public float Power(int x, int y)
        {
            float sum = 1;
            for (int i = 0; i < y; i++)
            {
                sum *= x;
            }
            return sum;
        }

        /// <summary>
        /// Gets the frequency from string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public float GetFrequencyFromString(string text)
        {
            // Parses a label such as "31.5 Hz" or "1,25 kHz" into hertz. f stays 0 when parsing
            // fails, because any exception inside the try is swallowed.
            float f = 0;
            try
            {
                // The decimal separator may be a dot or a comma, and the dot is tried first.
                int i = text.IndexOf(".");
                if (i == -1)
                {
                    i = text.IndexOf(",");
                }
                if (i > -1)
                {
                    // j is the number of fraction digits between the separator and the first
                    // space, and it is used as the power of ten. For "31.5 Hz" the separator is at
                    // 2 and the space at 4, so j is 1 and f becomes 31 + 5 / 10 = 31.5.
                    int j = text.IndexOf(' ') - i - 1;
                    // Integer and fraction parts are parsed separately with int.Parse, so the
                    // current culture's decimal separator does not matter.
                    f = int.Parse(text.Substring(0, i));
                    f += int.Parse(text.Substring(i + 1, j)) / Power(10,j);
                }
                else
                {
                    // Without a separator, the text up to the first space is taken whole, so "100
                    // Hz" gives 100. A label with no space makes Substring throw, and f stays 0.
                    f = float.Parse(text.Substring(0, text.IndexOf(' ')));
                }
            }
            catch
            {
            }
            // The k test runs even after a parse failure and looks for k anywhere in the text.
            // "1.25 kHz" parses to 1.25 and is then scaled to 1250.
            if (text.IndexOf('k') > -1)
            {
                f = f * 1000;
            }
            return f;
        }

        /// <summary>
        /// finds the frequency closest to 'oldFreq'
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="oldFreq"></param>
        /// <returns></returns>
        string GetNewFrequencyFromOld(IParameter parameter, string oldFreq)
        {
            // Picks the entry in the parameter's list whose parsed frequency is nearest to
            // oldFreq. Both sides go through GetFrequencyFromString, so labels from different
            // lists are compared as numbers.
            object[] sFs = ((IValueDomainExplicitList)parameter.ValueDomain.Elements[0]).ListValues;
            int minIndex = 0;
            float f = GetFrequencyFromString(oldFreq);
            float min = float.MaxValue;
            for (int i = 0; i < sFs.Length; i++)
            {
                string fN = (string)sFs[i];
                float g = GetFrequencyFromString(fN);
                float diff = g > f ? g - f : f - g;
                // Strict less-than keeps the earlier entry on a tie. Example: an old value of
                // "1.25 kHz" (1250) against "1 kHz" and "2 kHz" gives differences of 250 and 750,
                // so "1 kHz" wins.
                if (diff < min)
                {
                    min = diff;
                    minIndex = i;
                }
            }
            // The list must not be empty; with no entries minIndex stays 0 and this indexing
            // throws.
            return (string)sFs[minIndex];
        }

        /// <summary>
        /// Set the minimum and maximum values of the freqency parameter.
        /// </summary>
        /// <param name="newMinValue"></param>
        /// <param name="newMaxValue"></param>
        public void SetValueDomain(string newMinValue, string newMaxValue)
        {
            // Only FrequencySelector is adjusted here, and a missing parameter is skipped
            // silently.
            IParameter parameter = setupParameters["FrequencySelector"];
            if (parameter!=null)
            {
                SetValueDomain(parameter, newMinValue, newMaxValue);
            }
        }


        /// <summary>
        /// Set the minimum and maximum values of the freqency parameter.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="newMinValue"></param>
        /// <param name="newMaxValue"></param>
        protected void SetValueDomain(IParameter parameter, string newMinValue, string newMaxValue)
        {
            // The old value is captured before the list is replaced so that a nearby value can be
            // restored afterwards.
            string oldFreq = parameter.ValueString;
            IValueDomainExplicitList vd = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

            CpbBandwidth bandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
            // Both bounds are looked up in the full master list for the current bandwidth,
            // third-octave or octave, not in the parameter's current list.
            string[] frequencyList = bandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;

            int lowerIndex = 0;
            int upperIndex = frequencyList.Length - 1;
            // A bound that is not in the master list falls back to the end of the list: an unknown
            // minimum starts at index 0 and an unknown maximum ends at the last index.
            for (int i = 0; i < frequencyList.Length; i++)
            {
                if (newMinValue == frequencyList[i])
                {
                    lowerIndex = i;
                }
                if (newMaxValue == frequencyList[i])
                {
                    upperIndex = i;
                }
            }
            // The slice is inclusive. For example, lowerIndex 3 and upperIndex 7 give 5 entries,
            // master[3] through master[7].
            int neededFrequencies = upperIndex - lowerIndex + 1;
            string[] domainList = new string[neededFrequencies];
            for (int i = 0; i < neededFrequencies; i++)
            {
                domainList[i] = frequencyList[i + lowerIndex];
            }

            // AdjustFrequencyRange returns at once while this flag is set, so a change raised
            // while the list is replaced does not start a nested range adjustment.
            ignoreFrequencyValueChanges = true;
            vd.ListValues = domainList;
            ignoreFrequencyValueChanges = false;
            // If the new list no longer holds the old value, the parameter has moved; it is then
            // set to the entry nearest the old frequency. This assignment happens after the flag
            // is cleared, so it is not suppressed.
            if (oldFreq != parameter.ValueString)
            {
                parameter.Value = GetNewFrequencyFromOld(parameter, oldFreq);
            }
        }


        /// <summary>
        /// Names which setting changed, so that AdjustFrequencyRange recomputes only the domains
        /// that depend on it.
        /// </summary>
        internal enum AdjustFreqType { SetLower, SetHigher, SetWBLower, SetWBHigher, SetBandwidth };
        /// <summary>
        /// Updates the frequency range to match the parameters.
        /// </summary>
        /// <param name="adjust">The Which parameter adjust.</param>
        internal void AdjustFrequencyRange(AdjustFreqType adjust)
        {
            // SetValueDomain sets this flag while it replaces a list, and returning here keeps
            // that replacement from re-entering the adjustment.
            if (ignoreFrequencyValueChanges)
            {
                return;
            }
            CpbBandwidth bandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
            IParameter lowerFrequency = setupParameters["LowerFrequency"];
            IParameter higherFrequency = setupParameters["HigherFrequency"];
            IParameter WBlowerFrequency = setupParameters["WBLowerFrequency"];
            IParameter WBhigherFrequency = setupParameters["WBHigherFrequency"];
            IParameter frequencySelector = setupParameters["FrequencySelector"];

            // The list is chosen from the current CPBBandwidth, so every bound below refers to
            // labels of the current bandwidth.
            string[] frequencyList = bandwidth == CpbBandwidth.ThirdOctaves ? GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
            switch (adjust)
            {
                case AdjustFreqType.SetLower:
                    // Order matters, because each call reads the ValueString of parameters that
                    // earlier calls may have moved. A new lower frequency first bounds higher and
                    // the selector from below. The wideband pair is then fitted inside the
                    // lower-to-higher range, with WBlower set twice so its upper end follows the
                    // final WBhigher.
                    SetValueDomain(higherFrequency, lowerFrequency.ValueString, frequencyList[frequencyList.Length - 1]); //Set last frequency.
                    SetValueDomain(frequencySelector, lowerFrequency.ValueString, higherFrequency.ValueString);
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, frequencyList[frequencyList.Length - 1]); //Set last frequency.
                    SetValueDomain(WBhigherFrequency, WBlowerFrequency.ValueString, higherFrequency.ValueString);   //Adjust WBhigherFrequency to new lowerFrequency.
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, WBhigherFrequency.ValueString);    //Adjust WBlowerFrequency to new lowerFrequency.
                    break;
                case AdjustFreqType.SetHigher:
                    // This mirrors SetLower: a new higher frequency caps lower, the selector and
                    // the wideband pair. WBhigher is set twice so its lower end follows the final
                    // WBlower.
                    SetValueDomain(lowerFrequency, frequencyList[0], higherFrequency.ValueString); //Set first frequency.
                    SetValueDomain(frequencySelector, lowerFrequency.ValueString, higherFrequency.ValueString);
                    SetValueDomain(WBhigherFrequency, frequencyList[0], higherFrequency.ValueString); //Set first frequency.
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, WBhigherFrequency.ValueString);    //Adjust WBhigherFrequency to new lowerFrequency.
                    SetValueDomain(WBhigherFrequency, WBlowerFrequency.ValueString, higherFrequency.ValueString);   //Adjust WBlowerFrequency to new lowerFrequency.
                    break;
                case AdjustFreqType.SetWBLower:
                    // A wideband change only moves the opposite wideband bound; the main range and
                    // the selector are left untouched.
                    SetValueDomain(WBhigherFrequency, WBlowerFrequency.ValueString, higherFrequency.ValueString);
                    break;
                case AdjustFreqType.SetWBHigher:
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, WBhigherFrequency.ValueString);
                    break;
                case AdjustFreqType.SetBandwidth:
                    // The old upper values are saved because a bandwidth switch replaces every
                    // list with labels from the other master list, which can move the current
                    // values.
                    string oldhigher = higherFrequency.ValueString;
                    string oldhigherWB = WBhigherFrequency.ValueString;
                    // Lower is first opened to the whole new list, so its value is re-fitted
                    // before anything else is derived from it.
                    SetValueDomain(lowerFrequency, frequencyList[0], frequencyList[frequencyList.Length - 1]);     //Reset FrequencyValueDomain
                    SetValueDomain(higherFrequency, lowerFrequency.ValueString, frequencyList[frequencyList.Length - 1]); //Set last frequency.
                    SetValueDomain(lowerFrequency, frequencyList[0], higherFrequency.ValueString); //Set first frequency.
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, frequencyList[frequencyList.Length - 1]);     //Set last frequency.
                    SetValueDomain(WBhigherFrequency, WBlowerFrequency.ValueString, higherFrequency.ValueString);   //Adjust WBhigherFrequency to new lowerFrequency.
                    SetValueDomain(WBlowerFrequency, lowerFrequency.ValueString, WBhigherFrequency.ValueString);    //Adjust WBlowerFrequency to new lowerFrequency.
                    SetValueDomain(frequencySelector, lowerFrequency.ValueString, higherFrequency.ValueString);
                    // Try to keep old settings.
                    if (higherFrequency.ValueString != oldhigher)
                    {
                        // If the higher value had to move, it is set to the entry numerically
                        // closest to its old frequency; the wideband higher value below is treated
                        // the same way.
                        higherFrequency.Value = GetNewFrequencyFromOld(higherFrequency, oldhigher);
                    }
                    if (WBhigherFrequency.ValueString != oldhigherWB)
                    {
                        WBhigherFrequency.Value = GetNewFrequencyFromOld(WBhigherFrequency, oldhigherWB);
                    }
                    break;
            }
            // The axis is built whichever case ran. dADS is a fixed offset per bandwidth, 17 for
            // third octaves and 6 for octaves, added to the lower frequency's position in its
            // list.
            short dADS = (short)(bandwidth == CpbBandwidth.ThirdOctaves ? 17 : 6);
            short minIndex = (short)(ModelParameterGroup.ValueDomainIndexString(lowerFrequency) + dADS);
            // The higher value's position is added to minIndex rather than to dADS, because the
            // higher parameter's list is set to start at the lower frequency. Example for third
            // octaves: lower at position 0 gives minIndex 17, higher at position 20 gives maxIndex
            // 37, and Count below is 21.
            short maxIndex = (short)(ModelParameterGroup.ValueDomainIndexString(higherFrequency) + minIndex);
            AxisDescriptor axisDescriptor = new AxisDescriptor(
                DataDescriptorCategory.Axis,
                0, 0, AxisType.CPB10, 0, 0, 0);
            axisDescriptor.FirstValue = minIndex;
            axisDescriptor.Count = maxIndex - minIndex + 1; // Total frequency bands we observe
            if (bandwidth == CpbBandwidth.Octaves)
            {
                axisDescriptor.Delta = 1;
            }
            else
            {
                axisDescriptor.Delta = 3;
            }

            AdjustAxisdescriptor(axisDescriptor);
        
                AdjustFrequencyRangeFunctionBlocks(bandwidth, minIndex, maxIndex, axisDescriptor);

            // Fix serial measurement indexes.
            if (measurementsSupported)
            {
                // The serial band array is keyed by axis position, so it is remapped to the new
                // FirstValue and Count. The remap also resets the serial cursor through
                // SerialMeasurementInit.
                IParameter ser = model.SetupParameters["ReverbSerialMeasurementIndexes"];
                AdjustSerialMeasurementIndexes(ser, axisDescriptor.FirstValue, axisDescriptor.Count);
            }
        }

        /// <summary>
        /// Each slot of the serial index array holds either short.MinValue, meaning the band is not
        /// selected, or a value equal to the array's first axis value plus the slot number. The
        /// method keeps the selection of bands present in both the old and the new range and drops
        /// the rest.
        /// </summary>
        protected void AdjustSerialMeasurementIndexes(IParameter param,int newFirstValue, int newCount)
        {
            short[] oldIndexes = (short[])param.Value;
            // New slots start unset, so bands outside the old range come in unselected.
            short[] newIndexes = new short[newCount];
            for (int i = 0; i < newCount; ++i)
            {
                newIndexes[i] = short.MinValue;
            }
            short oldFirst = short.MinValue;
            for (int i = 0; i < oldIndexes.Length; i++)
            {
                if (oldIndexes[i] != short.MinValue)
                {
                    oldFirst = (short)(oldIndexes[i] - i); //Frequency with bkIndex = 0 will give index in array.
                    break;
                }
            } //If oldFirst = short.MinValue then all indexes are unset, no fixing needed.
            if (oldFirst != short.MinValue)
            {
                int oldLast = oldFirst + oldIndexes.Length - 1;
                int startIndex = 0;
                // newI is the old slot of the new range's first band. When the new range starts
                // below the old one, newI is negative, and the copy starts at new slot -newI
                // instead.
                int newI = newFirstValue - oldFirst;
                if (newI < 0)
                {
                    startIndex = -newI;
                    newI = 0;
                }
                // finalIndex counts the bands shared by both ranges. Example: old range 17 to 37
                // and new first 20 with count 10 give newI 3 and finalIndex 1 + 29 - 20 = 10, so
                // new[0..9] take old[3..12]. A new first of 14 with count 10 gives startIndex 3,
                // newI 0 and finalIndex 1 + 23 - 17 = 7, so new[3..9] take old[0..6]. Ranges with
                // no overlap give zero or less, and nothing is copied.
                int finalIndex = 1 + Math.Min(newFirstValue + newCount - 1, oldLast) - Math.Max(newFirstValue, oldFirst);
                for (int i = 0; i < finalIndex; ++i)
                {
                    newIndexes[i + startIndex] = oldIndexes[i + newI];
                }
            }
            // The parameter gets a new array rather than an edited one. The serial cursor and
            // status arrays are then rebuilt to its length.
            param.Value = newIndexes;

            SerialMeasurementInit();
        }

        /// <summary>
        /// Propagates the single frequency band to copy to device.
        /// </summary>
        /// <param name="newFrequency">The new frequency.</param>
        protected virtual void AdjustSingleFrequencyBandToCopy(int newFrequency)
        {
            // SerialMeasurementInit passes -1 here when it resets the serial cursor.
            reverberationDecay.SingleFrequencyBandToCopy = newFrequency;            
        }

        /// <summary>
        /// Adjust function blocks when frequency range is changed.
        /// </summary>
        /// <param name="bandwidth">The bandwidth.</param>
        /// <param name="lowerIndex">Index of the lower.</param>
        /// <param name="higherIndex">Index of the higher.</param>
        /// <param name="axisDescriptor">The axis descriptor.</param>
        protected virtual void AdjustFrequencyRangeFunctionBlocks(CpbBandwidth bandwidth, short lowerIndex, short higherIndex, AxisDescriptor axisDescriptor)
        {

            // The device-side blocks are reconfigured only when measurements are supported, but
            // the axis descriptor parameters below are updated in both cases.
            if (measurementsSupported)
            {
                reverberationDecay.FrequencyRange(bandwidth, lowerIndex, higherIndex);
                // The input is reassigned after FrequencyRange, so it picks up whatever output the
                // decay block exposes once reconfigured.
                fastDisplayBuffer.LCPBinstInput = reverberationDecay.CpbInstOutput;
                reverberationTimeDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);
                fastDisplayBuffer.CommandHandler(CommandType.AxisDescriptor, axisDescriptor);
                frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, lowerIndex, higherIndex);
                // The range is stored so SerialMeasurementInit can reapply it to the noise
                // generator later without recomputing it. lowerIndex and higherIndex receive the
                // caller's minIndex and maxIndex, which are axis positions rather than list
                // positions.
                currentBandwidth = bandwidth;
                currentLowerIndex = lowerIndex;
                currentUpperIndex = higherIndex;
                frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, lowerIndex, higherIndex);
            }

            // Every output parameter in UpdateAxisDescriptorParameters gets the same descriptor.
            foreach (IParameter output in ((ReverberationTimeModel)templateModel).UpdateAxisDescriptorParameters)
            {
                SetAxisDescriptor(output, axisDescriptor);
            }
        }

        /// <summary>
        /// Holds short.MinValue when no band is pending; otherwise it holds the value copied from
        /// the serial index array for the current slot.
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
        /// The slot in ReverbSerialMeasurementIndexes of the band being measured; -1 means before
        /// the first selected band or after the last one.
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
        /// Initialize parameters for serial measurement.
        /// </summary>
        private void SerialMeasurementInit()
        {
            // Resetting the cursor makes the next NextBandToMeasureSerially call start scanning at
            // slot 0.
            SerialFrequencyBandIndex = -1;
            BkIndexToMeasureSerially = short.MinValue;
            int indexesLength = ((short[])setupParameters["ReverbSerialMeasurementIndexes"].Value).Length;
            // The per-band status arrays are reallocated to the index array's length, so earlier
            // statuses are discarded and every entry starts at 0.
            edtStatusSerial = new int[indexesLength];
            t20StatusSerial = new int[indexesLength];
            t30StatusSerial = new int[indexesLength];
            
            AdjustSingleFrequencyBandToCopy(SerialFrequencyBandIndex);

            // While Init is set, the generator is not reconfigured here.
            if (!Init)
            {
                if (measurementsSupported)
                {
                    // Call New frequency range to update cpb-lossless window.
                    frontend.Settings.SetNoiseGeneratorFrequencyRange(currentBandwidth, currentLowerIndex, currentUpperIndex);                    
                }
            }
        }
        /// <summary>
        /// Propagates the next bk index that should be measured.
        /// </summary>
        protected void NextBandToMeasureSerially()
        {
            // Scans forward from the slot after the current one to the next selected band.
            // Example: indexes [unset, 18, unset, 20] starting from -1 give slot 1 with 18, then
            // slot 3 with 20, then -1 with short.MinValue.
            short[] indexes = (short[])setupParameters["ReverbSerialMeasurementIndexes"].Value;
            int ind = SerialFrequencyBandIndex + 1;
            for (int i = ind; i < indexes.Length; i++)
            {
                if (indexes[i] != short.MinValue)
                {
                    SerialFrequencyBandIndex = i;
                    BkIndexToMeasureSerially = indexes[i];
                    return;
                }
            }
            // Reaching the end resets both values, and MeasurementDone and EscapeTimeReached read
            // this as no band left.
            SerialFrequencyBandIndex = -1;
            BkIndexToMeasureSerially = short.MinValue;
        }

        /// <summary>
        /// Selects the new frequency value by index.
        /// </summary>
        /// <param name="index">The index.</param>
        public virtual void SetFrequency(int index)
        {
            IParameter parameter = model.SetupParameters["FrequencySelector"];
            IValueDomainExplicitList fs = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
            // Out-of-range indexes, including negative ones, are ignored, and the selector keeps
            // its value.
            if (index >= 0 && index < fs.ListValues.Length)
            {
                parameter.Value = fs.ListValues[(int)index];
            }
        }
        /// <summary>
        /// If not in the Init-state the measurement machine is stopped before
        /// the first of a series of changes.
        /// The Init flag is used to delay the change to Started state until all
        /// change-commands have been sent.
        /// </summary>
        protected override void ActionsBeforeChange()
        {
            // During Init, changes are not counted, so nothing is stopped or started while Init is
            // true.
            if (Init)
            {
                return;
            }
            // refCount nests Before and After calls, so only the first Before of a series stops
            // the machine. For example, three nested changes stop it once, and it restarts when
            // the third After brings the count back to 0.
            if (refCount == 0)
            {                
                Stop();
            }
            refCount++;
        }
        /// <summary>
        /// If not in the Init-state the measurement machine is started again
        /// when the last of a series of changes is done.
        /// The Init flag is used to delay the change to Started state until all
        /// change-commands have been sent.
        /// </summary>
        protected override void ActionsAfterChange()
        {
            if (Init)
            {
                return;
            }
            // The end of a series restarts the machine. An After with no matching Before drives
            // the count below zero and throws.
            refCount--;

            if (refCount == 0)
            {
                Init = false;
                Start();
            }
            else if (refCount < 0)
            {
                throw new Exception("Missing BeforeChangeHandler refCount < 0");
            }
        }


        /// <summary>
        /// Determines whether the measurement have been running for a longer time.
        /// </summary>
        /// <remarks>
        /// The SLM is not allowed to change parameters in the middle of a measurement.
        /// This method is called to see if the SLM machine should be allowed to do
        /// restart the measurement due to changed parameters.
        /// </remarks>
        /// <returns>
        /// <c>true</c> if the measurement is running; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool HasBeenMeasuringForLongPeriod()
        {
            // Enter and Leave bracket the state read, and the finally block makes Leave run on
            // both return paths.
            Enter();
            try
            {
                // Only these four running states count, so Paused and Escape always give false.
                if (stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningInterrupted ||
                    stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse ||
                    stateMachine.CurrentState == RTMeasurementStateMachine.States.Buildup ||
                    stateMachine.CurrentState == RTMeasurementStateMachine.States.WaitForTrigger)
                {
                    // The elapsed time of the reverberation display buffer is compared with 1000
                    // in that buffer's own units.
                    return reverberationTimeDisplayBuffer.ElapsedTime >= 1000;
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

        #endregion

        #region Interface sub methods

        /// <summary>
        /// Determines whether a measurement is active.
        /// </summary>
        /// <remarks>
        /// This method is used during the measure serially measurements.
        /// It gives information on whether the logger has started working before
        /// resetting it for the next measurement.
        /// </remarks>
        /// <returns>
        /// <c>true</c> if this instance is measuring; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsMeasuring()
        {
            Enter();
            try
            {
                // This is wider than HasBeenMeasuringForLongPeriod: Escape also counts, and Paused
                // counts only when the display buffer has nonzero elapsed time.
                return stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningInterrupted
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.Escape
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.Buildup
                    || stateMachine.CurrentState == RTMeasurementStateMachine.States.WaitForTrigger
                    || (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused && reverberationTimeDisplayBuffer.ElapsedTime != 0);
            }
            finally
            {
                Leave();
            }
        }
        #endregion


        #region IFrequencyMeasurement Members

        /// <summary>
        /// Presets the time allowed.
        /// </summary>
        /// <param name="allow">if set to <c>true</c> [allow].</param>
        protected override void PresetTimeAllowed(out bool allow)
        {
            // Presetting the time is never allowed for this machine, and PresetTimeReached below
            // does nothing.
            allow = false;
        }

        /// <summary>
        /// Presets the time reached.
        /// </summary>
        protected override void PresetTimeReached()
        {
        }

        /// <summary>
        /// Escapes the time reached.
        /// </summary>
        public override void EscapeTimeReached()
        {
            bool TL = TryEnter();
            // The mode is read on every call, so the transition follows the ReverbMeasurementMode
            // value current at that moment.
            MeasurementMode mm = (MeasurementMode)setupParameters["ReverbMeasurementMode"].Value;
            // SerialFrequencyBandIndex of -1 means no further selected band remains, so serial
            // runs end the same way as a parallel run.
            if (mm == MeasurementMode.Parallel || SerialFrequencyBandIndex == -1)//If single mode or last serial freq bad
            {
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.EscapeTimeReached);
            }
            else if (mm == MeasurementMode.Serial || mm == MeasurementMode.Mixed)
            {
                // Any other mode with a band still pending triggers no transition.
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand);
            }
            TryLeave(TL);
        }

        /// <summary>
        /// Buildups the time reached.
        /// </summary>
        public override void BuildupTimeReached()
        {
            bool TL = TryEnter();
            // Forwards the build-up timer event as a state transition, with no checks of its own.
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.BuildupTimeReached);
            TryLeave(TL);
        }

        /// <summary>
        /// Measurements the done.
        /// </summary>
        public override void MeasurementDone()
        {
            // TryEnter reports whether the lock was taken, so TryLeave releases only what this
            // call acquired. The completion notice is handled either way.
            bool TL = TryEnter();
            {
                // Completion notices in states other than RunningImpulse and RunningInterrupted
                // are ignored.
                if (stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse ||
                    stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningInterrupted)
                {
                    MeasurementMode mm = (MeasurementMode)setupParameters["ReverbMeasurementMode"].Value;
                    if (mm == MeasurementMode.Parallel)
                    {
                        // AutoSave chooses between the storing transition and the plain done
                        // transition.
                        AutoSave autoSave = (AutoSave)setupParameters["AutoSave"].Value;

                        if (autoSave == AutoSave.on)
                        {
                            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.MeasurementDoneStore);
                        }
                        else
                        {
                            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.MeasurementDone);
                        }
                    }
                    else if (mm == MeasurementMode.Serial || mm == MeasurementMode.Mixed)
                    {
                        // The serial cursor is advanced first. A remaining band leads to
                        // NextSerialFrequencyBand, and after the last band the run ends exactly as
                        // in Parallel mode.
                        NextBandToMeasureSerially();
                        if (BkIndexToMeasureSerially != short.MinValue)
                        {
                            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand);
                        }
                        else
                        {
                            AutoSave autoSave = (AutoSave)setupParameters["AutoSave"].Value;

                            if (autoSave == AutoSave.on)
                            {
                                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.MeasurementDoneStore);
                            }
                            else
                            {
                                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.MeasurementDone);
                            }
                        }
                    }
                }
                // The lock is released on every path, including when the state is ignored.
                TryLeave(TL);
            }
        }

        /// <summary>
        /// Autoranges the done.
        /// </summary>
        /// <param name="done">if set to <c>true</c> [done].</param>
        public override void AutorangeDone(bool done)
        {
        }

        #endregion

        #region Overrides for at subclass du nedarve fra denne klasse (PrientDialog)

        /// <summary>
        /// Setups the change warning needed.
        /// </summary>
        /// <returns></returns>
        protected override bool SetupChangeWarningNeeded()
        {
            // A warning is needed only when the machine is Paused and no calibration is active;
            // the state is read between Enter and Leave.
            bool needed = false;
            Enter();
            if (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused && !calibration.CalibrationActive)
            {
                needed = true;
            }
            Leave();
            return needed;
        }
        #endregion
    }
}
