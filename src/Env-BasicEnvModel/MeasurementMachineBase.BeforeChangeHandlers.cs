// MeasurementMachineBase must be:
// 1.Abstract as it's "just" a common interface and shared functionality to BAModel and SIModel
// 2.IDisposable so that event handlers can be removed
// 3.It can keep a reference to the model as it needs access to common model stuff, setup parameters, restore parameters etc.

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.Platform.Utility;
    using FamilyEnum = PRIROLOR.BasicEnv.Hardware.FamilyEnum;

    /// <summary>
    /// Abstract MeasurementMachine class which SIModel and BAModel inherit from.
    /// This class is for any general utility methods that can be used by both the BA and SI machines.
    /// </summary>
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        #region protected methods
        /// <summary>
        /// Initialize sound recording setup parameters that determines most of the possible recording states that can be set.
        /// </summary>
        protected virtual void InitializeSoundRecordingSetupParameters()
        {
            if (this.measurementsSupported)
            {
                if (this.frontend.Settings.SoundEnable
                    == FrontendSettings.SoundRecording.On)
                {
                    this.setupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Manual;
                }
                else
                {
                    this.setupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
                }

                // The mode value is set before trimming the list of modes. The removal step
                // indexes the list by enum value, so it depends on the list being complete.
                this.AdjustSoundRecordingSetupParameters();
            }

            // The mode parameter is enabled even when measurements are not supported, so the
            // parameter stays reachable in every configuration.
            this.setupParameters["SoundRecordingMode"].Enabled = true;
            this.setupParameters["SoundSampleFrequency"].Value = this.measurementsSupported ? this.frontend.Settings.SoundSampleFreq : SoundSampleFrequency.SF24kHz;

            // When measurements are not supported, fixed fallbacks are used instead of frontend
            // settings: 140 for the input level, CamericMax for the recording level, 22.1 kHz
            // sampling, and AGC and frequency weighting off.
            double maxInputLevel0 = this.measurementsSupported ? this.frontend.Settings.GetMaxInputLevel(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1) : 140;
            double maxInputLevel1 = this.measurementsSupported ? this.frontend.Settings.GetMaxInputLevel(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2) : 140;
            this.setupParameters["MaxInputLevel" + Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)].Value = maxInputLevel0;
            this.setupParameters["MaxInputLevel" + Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)].Value = maxInputLevel1;

            MaxRecordingLevel level0 = this.measurementsSupported ? this.frontend.Settings.GetMaxRecordingLevel(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1) : MaxRecordingLevel.Max140dB;
            MaxRecordingLevel level1 = this.measurementsSupported ? this.frontend.Settings.GetMaxRecordingLevel(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2) : MaxRecordingLevel.Max140dB;

            // The lists are rebuilt through this helper, and the value is not assigned directly.
            // The comment below explains why this matters.
            this.NewValueListMaxPeakRecordingLevel(maxInputLevel0, level0, PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
            this.NewValueListMaxPeakRecordingLevel(maxInputLevel1, level1, PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);
            // Without a frontend (the viewer) the lists are not the ones a project was measured with: its levels are taken as saved.
            this.setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)].Validating = this.measurementsSupported;
            this.setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)].Validating = this.measurementsSupported;

            /*
             * Why not: this.setupParameters["MaxPeakRecordingLevel" + this.model.ChannelName(BasicEnv.Hardware.TChannels.A)].Value = level0;
             *          this.setupParameters["MaxPeakRecordingLevel" + this.model.ChannelName(BasicEnv.Hardware.TChannels.B)].Value = level1;
             * Simple answer. If we do that and change channel A from say Pol and preamp to a transducer on a CCLD plug
             * we will end up generating an exception because we try to modify the valuelist of the setup parameter that
             * is in use in a HWD from NMT
             */
            if (this.measurementsSupported)
            {
                if (this.frontend.Settings.SoundRecordingAGC)
                {
                    this.setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.On;
                }
                else
                {
                    this.setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;
                }
            }
            else
            {
                this.setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;
            }

            this.setupParameters["SoundRecordingFrequencyWeighting"].Value = this.measurementsSupported ? this.frontend.Settings.SoundRecordingFreqWeight : FreqWeight.NoFreqWeight;

            if (this.measurementsSupported)
            {
                // Default recording times are 10 s before the trigger, 2 s after it, a minimum of
                // 5 s and a maximum of 2 min.
                this.setupParameters["PreRecordingTime"].Value = new TimeSpan(0, 0, 10);
                this.setupParameters["PostRecordingTime"].Value = new TimeSpan(0, 0, 2);
                this.setupParameters["MinimumRecordingTime"].Value = new TimeSpan(0, 0, 5);
                this.setupParameters["MaximumRecordingTime"].Value = new TimeSpan(0, 2, 0);

                this.setupParameters["LimitedRecordingTime"].Value = LimitedRecordingTimeType.Off;

                // The enable and disable states are refreshed only after all the values above are
                // in place, because those states depend on the values.
                this.soundRecordingParamEnableDisable.Update();
            }
        }

        /// <summary>
        /// Calculates a new ValueList for MaxPeakRecordingLevel Parameters.
        /// The old value is maintained if present in the new ValueList.
        /// </summary>
        /// <param name="MaxInputLevel">Maximum input level: The value that determines the new ValueList.</param>
        /// <param name="maxRecordingLevel">the MaxRecordingLevel</param>
        /// <param name="channel">The channel parameter value to change.</param>
        protected void NewValueListMaxPeakRecordingLevel(double MaxInputLevel, MaxRecordingLevel maxRecordingLevel, PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            var tmpPar = this.setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(channel)];

            // Find the index of the element equal to the value of the parameter
            int index = 0;

            // Standard scalefactor used for Camera and Sharc measurements
            // Standard scalefactor = 4.31dB
            // This value is added to maxPeakRecordingLevel(real VB stuff: maxInputlevel) to get the correct recording scale
            MaxInputLevel += 4.31;

            // The MaxPeakRecordingLevel value domain is taken to be a single explicit list, and
            // its values are rewritten in place instead of the parameter being replaced, so that
            // the parameter keeps its identity and its position in the list.
            var valDom = (IValueDomainExplicitList)tmpPar.ValueDomain.Elements[0];

            // The list keeps its length. Entry i is the raised maximum input level minus 10 dB for
            // each step. For example, a maximum input level of 140 gives 144.31, 134.31, 124.31
            // and so on, one entry for each existing list entry.
            var values = new object[tmpPar.List.Count];
            for (int i = 0; i < tmpPar.List.Count; i++)
            {
                // The current value is looked up against the old list contents before they are
                // overwritten. The index found this way is used below to keep the same list
                // position when no explicit level is requested. If nothing matches, index stays at
                // 0, which is the highest level.
                if (tmpPar.Value.Equals(tmpPar.List[i].Value))
                {
                    index = i;
                }

                values[i] = MaxInputLevel;
                MaxInputLevel -= 10;
            }

            // The new list is assigned only once the current position has been found. Assigning it
            // earlier would compare the value against the new numbers and lose the old position.
            valDom.ListValues = values;

            // Update the parameter value (and thereby also the NMT-map and the network
            // host/pc on the system bus).
            if (maxRecordingLevel != unchecked((MaxRecordingLevel)(-1)))
            {
                // Setting Value here also pushes the change on to the parameter map and to any
                // connected host. It can therefore raise change events of its own.
                tmpPar.Value = tmpPar.List[(int)maxRecordingLevel].Value;
            }
            else
            {
                // With None, the previously selected position is kept, so the user's choice
                // survives a change of the maximum input level.
                tmpPar.Value = tmpPar.List[index].Value;
            }
        }

        /// <summary>
        /// Removes parameters that are not available for SI but is in the BA Template.
        /// </summary>
        protected virtual void AdjustSoundRecordingSetupParameters()
        {
            IParameter soundRecordingMode = this.setupParameters["SoundRecordingMode"];
            ValueDomainListRecord valueToRemove = null;

        }

        /// <summary>
        /// Handles any adjustments for different templates without needing separate setup parameters.
        /// </summary>
        protected virtual void AdjustAuxoutputSetupParameters()
        {
            // Options are removed by matching their text, not by index. As a result, earlier
            // removals cannot shift the later lookups, and an option that is missing is skipped
            // without error.
            IParameter auxOut = this.setupParameters["AuxOutput"];
            ValueDomainListRecord valueToRemove = null;
            int i = 0;
            bool found = false;

            for (i = 0; i < auxOut.List.Count; i++)
            {
                if ("Input" == auxOut.List[i].Value.ToString())
                {
                    found = true;
                    break;
                }
            }

            // found is cleared after each removal so the next search starts fresh. The index i is
            // valid only when found is true.
            if (found)
            {
                found = false;
                valueToRemove = auxOut.List[i];
                auxOut.List.Remove(valueToRemove);
            }

            for (i = 0; i < auxOut.List.Count; i++)
            {
                if ("ToleranceCheck" == auxOut.List[i].Value.ToString())
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                found = false;
                valueToRemove = auxOut.List[i];
                auxOut.List.Remove(valueToRemove);
            }

            for (i = 0; i < auxOut.List.Count; i++)
            {
                if ("LatchedToleranceCheck" == auxOut.List[i].Value.ToString())
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                found = false;
                valueToRemove = auxOut.List[i];
                auxOut.List.Remove(valueToRemove);
            }

            // Template-specific trimming happens only when a template model exists. Without one,
            // just the three options above are removed.
            if (templateModel != null)
            {
                string template = templateModel.TemplateModelType.ToString();

                // Generator is offered only with the CPB template.
                if (template != CPBModel.TemplateModelTemplateTypeName)
                {
                    found = false;
                    valueToRemove = null;

                    for (i = 0; i < auxOut.List.Count; i++)
                    {
                        if ("Generator" == auxOut.List[i].Value.ToString())
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        valueToRemove = auxOut.List[i];
                        auxOut.List.Remove(valueToRemove);
                    }
                }

                // OffTrafficNoise is offered only with the BA and dual-channel BA templates.
                if ((template != BAModel.TemplateModelTemplateTypeName) &&
                    (template != DualChBAModel.TemplateModelTemplateTypeName))
                {
                    found = false;
                    valueToRemove = null;

                    for (i = 0; i < auxOut.List.Count; i++)
                    {
                        if ("OffTrafficNoise" == auxOut.List[i].Value.ToString())
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        valueToRemove = auxOut.List[i];
                        auxOut.List.Remove(valueToRemove);
                    }
                }

                // Every option whose text begins with "Intensity" is removed unless the template
                // is SI. Because more than one entry can match, this loop runs without a break.
                if (template != SIModel.TemplateModelTemplateTypeName)
                {
                    for (i = 0; i < auxOut.List.Count; i++)
                    {
                        if (auxOut.List[i].Value.ToString().StartsWith("Intensity"))
                        {
                            valueToRemove = auxOut.List[i];
                            auxOut.List.Remove(valueToRemove);
                            // i is stepped back after each removal, so the entry that moves into
                            // the removed slot is also checked.
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize Trigger Input events for a measure re-trig.
        /// </summary>
        protected virtual void InitializeTriggerInputSetupParameterEvents()
        {
            // Both handlers are subscribed each time this runs. Calling it twice would make each
            // handler run twice.
            this.setupParameters["TriggerInputType"].AfterChange += this.TriggerInputTypeAfterChangeHandler;
            this.setupParameters["TriggerInputType"].BeforeChange += this.TriggerInputTypeBeforeChangeHandler;
        }

        /// <summary>
        /// Initialize Trigger Input setup parameters.
        /// </summary>
        protected virtual void InitializeTriggerInputSetupParameters()
        {
            this.setupParameters["TriggerInputType"].Enabled = true;
            // The value is set to None before any list entries are removed. The removals below
            // index the list by enum value, so the selected entry stays valid.
            this.setupParameters["TriggerInputType"].Value = TriggerInputType.None;

            if (this.measurementsSupported)
            {
                IParameter triggerInputType = this.setupParameters["TriggerInputType"];
                // The intensity retrigger option is always removed when measurements are
                // supported. Its index is taken from the enum while the list is still complete.
                ValueDomainListRecord valueToRemove = triggerInputType.List[(int)TriggerInputType.NoneForFFT];
                triggerInputType.List.Remove(valueToRemove);

                if (this.frontend.Settings.MatronSupported == false)
                {
                    triggerInputType = this.setupParameters["TriggerInputType"];
                    // This index assumes that Hardwarestart's position is still correct after the
                    // earlier removal, meaning it comes before the removed entry in the enum
                    // order.
                    valueToRemove = triggerInputType.List[(int)TriggerInputType.ZH0666];
                    triggerInputType.List.Remove(valueToRemove);
                }
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void ChannelUsedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            // Other parts of the change, such as remote replies, pass through without asking. This
            // way the user is asked only once for each change.
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                // Setting Fail cancels the pending change, so the parameter keeps its old value.
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void InputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                if (measurementsSupported)
                {
                    // A reset happens only for an interactive change, never while a setup is
                    // loading. It is done when either channel has a temporary transducer, and it
                    // runs before the common pre-change actions.
                    if (templateModel.LoadingSetup == false)
                    {
                        if ((this.model.GetCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1).IsTemporaryTransducer == true) ||
                            (this.model.GetCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2).IsTemporaryTransducer == true))
                        {
                            this.Reset();
                        }
                    }
                }

                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void AuxOutputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            // BA and CPB allow aux output changes without asking. SI and SIG always refuse them.
            // Other types pass through. Unlike the other handlers, this one ignores which part of
            // the change is being reported.
            switch (this.model.InstrumentType)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void AuxOutputGainInputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void AuxDCOutputLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SensitivityBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // While a change of physical unit is being processed, sensitivity changes go through
            // without confirmation. This avoids asking the user a second time for the same change.
            if (this.physicalUnitChanged == false)
            {
                if (this.ConfirmChange(ConfirmedChange.Setup))
                {
                    this.ActionsBeforeChange();
                }
                else
                {
                    eventArgs.Fail = true;
                }
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void WindScreenCorrectionBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void WindScreenAutoDetectBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundFieldBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void LoopbackBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void GeneratorAmplitudeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void GeneratorFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void MicrophonePartBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // When measurements are not supported, sound recording changes are accepted without
            // asking.
            if (this.measurementsSupported)
            {
                if (this.ConfirmChange(ConfirmedChange.Setup))
                {
                    this.ActionsBeforeChange();
                }
                else
                {
                    eventArgs.Fail = true;
                }
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingSampleFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void MaxPeakRecordingLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void AutomaticGainControlBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                // The previous AGC state is stored before the change is applied, for use after the
                // change.
                this.automaticGainControlBefore = changed.ValueBoolean;
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingFrequencyWeightingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingPreRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingPostRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingMinimumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingMaximumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void MaxInputLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            // Only the CommandToDevice part is filtered here. The change is then accepted without
            // confirmation, for the reason given in the block comment.
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            /*
             * This event is not handled because at the moment a change to a different valuelist triggers
             * a change to value (and hence an event). The MaxPeakRecordingLevel parameters should be changed
             * to Value and ValueList to fix this issue.
             */
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void SoundRecordingLimitedRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Trigger Input. This is the root class for ModeModel event setup.
        /// Trigger Input: Enable/disable/modify trigger input for a measure re-trig.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void TriggerInputTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            if (this.measurementsSupported)
            {
                // Hardwarestart is refused outright when the frontend does not support it, with no
                // prompt. This protects the value even if the trimmed list is bypassed.
                if ((this.frontend.Settings.MatronSupported == false)
                    && ((TriggerInputType)eventArgs.NewValue == TriggerInputType.ZH0666))
                {
                    eventArgs.Fail = true;
                    return;
                }

                if (this.ConfirmChange(ConfirmedChange.Setup))
                {
                    this.ActionsBeforeChange();

                    // A confirmed change stops the trigger input before the new type takes effect.
                    this.StartStopTriggerInput(false);
                }
                else
                {
                    eventArgs.Fail = true;
                }
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void UILanguageBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // This checks the CommandToDevice flag with a bitwise test, unlike the other handlers,
            // which require an exact match.
            if ((eventArgs.Part & ParameterChange.Value) != 0)
            {
                var measState = this.model.OutputParameters["MeasState"];
                // The language change is refused, with a notice to the user, while the state is
                // Measuring.
                if (measState != null && States.Running == ((States)measState.Value))
                {
                    string message = this.model.Localization.GetString("GUI.Warning.CannotChangeLanguage");
                    this.model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Information);
                    eventArgs.Fail = true;
                }
            }
        }

        /// <summary>
        /// Sets up BeforeChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void TransducerChangedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // The new value is cast to a channel and checked with the model before the user is
            // asked. An invalid channel is refused without a prompt.
            if (this.model.ValidChannelUsed((PRIROLOR.BasicEnv.Hardware.TChannels)eventArgs.NewValue) == false)
            {
                eventArgs.Fail = true;
                return;
            }
    
            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets up AfterChange Event handlers specifically for Measure ModeModels. This is the root class for ModeModel event setup.
        /// In here we only configure the events that have been verified. All but a few parameters in the Model.cs must have their
        /// handler assigned to the OnBeforeChange event. The few excluded are typically read only or have no influence on the result of measurements.
        /// </summary>
        /// <param name="sender">The parameter send this event.</param>
        /// <param name="eventArgs">Information about the parameter just before it's value change.</param>
        protected virtual void TransducerChangedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter changed = sender as PRIROLOR.Platform.Utility.IParameter;

            if (changed == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The setup lock is lifted for the whole update so the many dependent
                    // parameters below can be written. It is restored only at the end of this
                    // case, so an exception thrown partway leaves it lifted.
                    this.templateModel.IgnoreSetupLocked = true;

                    PRIROLOR.BasicEnv.Hardware.TChannels channel = (PRIROLOR.BasicEnv.Hardware.TChannels)changed.Value;
                    bool isMicrophone = false;
                    bool isAccelerometer = false;

                    // The transducer data travels in the parameter's UserObject, and the
                    // parameter's Value holds the channel.
                    Application.IPersistentDataTransducer persistentDataTransducer = (Application.IPersistentDataTransducer)changed.UserObject;
                    if ((persistentDataTransducer is Application.PersistentDataMicrophoneTransducer) ||
                     (persistentDataTransducer is Application.PersistentDataMicrophonePartTransducer))
                    {
                        isMicrophone = true;
                    }
                    if (persistentDataTransducer is Application.PersistentDataAccelerometerTransducer)
                    {
                        isAccelerometer = true;
                    }

                    string ch = Model.ChannelName(channel);

                    if (isMicrophone)
                    {
                        if (measurementsSupported)
                        {
                            // A microphone-part transducer also counts as a microphone, and here
                            // it is cast to the microphone type. This cast succeeds only if the
                            // part type derives from that type.
                            this.frontend.Settings.SetMicrophoneType(channel, ((Application.PersistentDataMicrophoneTransducer)persistentDataTransducer).MicrophoneType);

                            if (((Application.PersistentDataMicrophoneTransducer)persistentDataTransducer).UsePolarizationVoltage)
                            {
                                this.frontend.Settings.PolVoltage = PolVolt.V200;
                            }
                            else
                            {
                                this.frontend.Settings.PolVoltage = PolVolt.V0;
                            }
                        }
                    }
                    else if (isAccelerometer)
                    {
                        // Accelerometer handling runs even when measurements are not supported.
                        // Only the frontend type setting depends on that support.
                        this.Accelerometer(channel);

                        if (this.measurementsSupported)
                        {
                            this.frontend.Settings.SetAccelerometerType(channel, ((Application.PersistentDataAccelerometerTransducer)persistentDataTransducer).AccelerometerType);
                        }
                    }

                    this.UpdateWindScreenParameters(persistentDataTransducer, isMicrophone, isAccelerometer, channel);

                    this.TransducerName(persistentDataTransducer.Name, channel);

                    PRIROLOR.BasicEnv.Hardware.InputEnum inp = (PRIROLOR.BasicEnv.Hardware.InputEnum)this.setupParameters["Input" + ch].Value;

                    // The input signal is worked out from the current Input setting for the
                    // channel together with the transducer family and the CCLD flag. The CCLD and
                    // family steps below consume it.
                    PRIROLOR.BasicEnv.Hardware.TInputSignal input = this.InputSignal((InputEnum)inp, (FamilyEnum)persistentDataTransducer.Family, persistentDataTransducer.IsCCLDPowered, channel);

                    if (persistentDataTransducer.IsCCLDPowered == true)
                    {
                         this.TransducerIsCCLDPowered(input, channel);
                    }

                    // The family is applied after CCLD powering, so both steps see the same input
                    // signal.
                    this.TransducerFamily(input, channel, (FamilyEnum)persistentDataTransducer.Family);

                    if (this.measurementsSupported)
                    {
                        this.UpdateUnitOfCalibrationParameters((FamilyEnum)persistentDataTransducer.Family, channel);
                    }

                    // The unit, full-scale and GUI updates come after the family and calibration
                    // changes, because those changes feed them.
                    this.UpdateUnitOutputUserobject();

                    this.UpdateFullScale(channel);

                    this.SetGuiTransducerIcons();

                    this.SetGuiFullScale();

                    // The after-change actions pair with the actions run in the before-change
                    // handler when the user confirmed.
                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);

                    this.templateModel.IgnoreSetupLocked = false;
                    break;

                // A remote reply only marks the setup as changed, without applying the transducer
                // to the hardware again.
                case ParameterChange.Synchronized:
                    this.SetupParameterChanged(true);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
