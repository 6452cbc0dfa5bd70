/*
 * Reacts to setup-parameter changes for a sound intensity measurement. Most handlers here ignore a
 * null sender and act on the Value, Undefined or ValueDomain part of the change. On a value change
 * they push the new setting into the frontend, keep the paired parameters of the two channels in
 * step, and report the change through SetupParameterChanged (critical) or
 * SetupParameterNotCriticalChanged. These handlers touch frontend and stateMachine only when
 * measurementsSupported is true. A bandwidth change rebuilds both frequency selectors, which share
 * FindFrequencyCursor to keep the selected band. A device-name change moves the files and
 * annotations of the project held in changedFromProject into the temporary project, then resets
 * the state machine, or falls back to the template or safe mode on failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class extends <see cref="MeasurementMachineBase" /> with functionality that is sound intensity specific.
    /// </summary>
    partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region Constants
        /// <summary>
        /// Minimum space available.
        /// </summary>
        private const int MinAvailableSpace = 512000;
        /// <summary>
        /// Each length constant equals the character count of its string: " N/2" has 4 characters
        /// and " N" has 2.
        /// </summary>
        protected const string halfN = " N/2";
        protected const string fullN = " N";
        protected const int halfNlength = 4;
        protected const int fullNlength = 2;
        #endregion 

        #region Declerations
        /// <summary>
        /// Starts at the same standard that newStandard is given, so the two compare equal until
        /// one of them is changed.
        /// </summary>
        protected PRIROLOR.BasicEnv.Calculations.SIStandard oldStandard = SIStandard.ISO9614_1;
        /// <summary>
        /// Keep track of the old number of surfaces.
        /// </summary>
        private int oldNumberOfSurfaces;

        /// <summary>
        /// Owns the scan, temporal-variability and simple state machines; it and stateMachine stay
        /// null when measurements are not supported, which is why every use of stateMachine here is
        /// behind a measurementsSupported check.
        /// </summary>
        protected SIStateMachineContainer stateMachineContainer;
        /// <summary>
        /// The machine that receives the Reset transitions in DeviceNameAfterChangeHandler; the
        /// constructor points it at the simple machine.
        /// </summary>
        protected SIStateMachine stateMachine;

        /// <summary>
        /// Previous setting values; the four array fields among them are created with two entries
        /// each in the constructor.
        /// </summary>
        protected CpbBandwidth oldBandwidthParameter;
        protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
        protected RangeSetting oldRangeSetting;
        protected float[] oldSensitivityParameter;
        protected THpfFrequency[] oldHighPassFilter;
        protected AccelerometerType[] oldAcceleromterType;
        protected MicrophoneType[] oldMicrophoneType;
        protected AutoSave oldAutoSave;
        protected StopMode oldStopMode;
        protected TimeSpan oldPresetTime;
        protected SIStandard newStandard = SIStandard.ISO9614_1;

        protected DisplayBufferBase fastDisplayBuffer;
        protected DisplayBufferBase slowDisplayBuffer;
        protected DisplayBufferBase instDisplayBuffer;

        /// <summary>
        /// Of these processing objects, this part of the class uses only the two aural-feedback
        /// ones.
        /// </summary>
        protected MeasurementOutput[] instMeasurementOutputs;
        protected SIInstantaneous siInstantaneous;
        protected SIAverager siLeqAverager;
        protected SITemporalVariability siTemporalVariability;
        protected SIScanAverager siScanAverager;
        protected SICalibration siCalibration;
        protected SIAutoranger siAutoranger;
        /// <summary>
        /// Dereferenced without a null check by the aural-feedback handlers when
        /// measurementsSupported is true, so it must be assigned before AuralFeedback or
        /// AuralFeedbackGain changes in that mode; the same holds for siAuralFeedbackCompass.
        /// </summary>
        protected SIAuralFeedbackMeasurement siAuralFeedbackMeasurement;
        public SIAuralFeedbackCompass siAuralFeedbackCompass;
        protected short awaitChangesToSetup;
        /// <summary>
        /// Set outside these handlers; DeviceNameAfterChangeHandler does its project transfer only
        /// while this is non-null and clears it in its finally block, so one assignment leads to at
        /// most one transfer.
        /// </summary>
        private IPersistentDataProject changedFromProject;
        private int dontStopStartMeasurement;

        #endregion
        #region Instantiation
        /// <summary>
        /// Hands every argument to the base constructor. It then wires the state machines only when
        /// measurementsSupported is true, subscribing UpdateStateScan, UpdateStateTempVar and
        /// UpdateStateSimple to the MeasurementControl event of the matching machine.
        /// </summary>
        public MeasurementMachineSI(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, Platform.Utility.IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
            // Allocated whatever measurementsSupported is, so the two-entry snapshot arrays exist
            // even on a model without measurement support.
            oldAcceleromterType = new AccelerometerType[2];
            oldMicrophoneType = new MicrophoneType[2];
            oldSensitivityParameter = new float[2];
            oldHighPassFilter = new THpfFrequency[2];

            if (measurementsSupported)
            {
                // Instantiate the Statemachine...
                stateMachineContainer = new SIStateMachineContainer(this);
                // The scan and temporal-variability machines get their handlers here but are not
                // the active stateMachine; only the simple machine is selected below.
                stateMachineContainer.SIScanStateMachine.MeasurementControl += UpdateStateScan;
                stateMachineContainer.SITempVarStateMachine.MeasurementControl += UpdateStateTempVar;
                stateMachine = stateMachineContainer.SISimpleStateMachine;
                stateMachine.MeasurementControl += UpdateStateSimple;
            }
        }
        #endregion

        #region Methods - After parameter changes

        /// <summary>
        /// The empty override means the base class's handling of a UI language change does not run
        /// for this class.
        /// </summary>
        protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
        }
        #region Everything on State

        /// <summary>
        /// Acts only on Value and Undefined changes while changedFromProject is set. If either
        /// temporary project in the device's annotation job uses one of the four logging template
        /// types, nothing is transferred. Otherwise the temporary projects are deleted and rebuilt
        /// from the current project, or from changedFromProject when there is no current project.
        /// Any exception sends control to the catch block, and the finally block then clears
        /// changedFromProject and issues a Reset or sets safe mode.
        /// </summary>
        protected virtual void DeviceNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        if (changedFromProject != null)
                        {
                            bool resetStateMachine = true;
                            try
                            {
                                try
                                {
                                    // If Device is null, this read throws and control goes
                                    // straight to the catch block, so no files or annotations are
                                    // touched.
                                    string s = changedFromProject.Device.FullPath;

                                    IPersistentDataJob InitialJob = model.CurrentDevice.AnnotationJob;
                                    bool saveAnnotation = false;
                                    if (InitialJob != null)
                                    {
                                        // Only the two temporary projects with these exact names
                                        // are inspected; a missing one is skipped by the null
                                        // checks below.
                                        IPersistentDataProject Temp0 = InitialJob.GetProject("Temporary0");
                                        IPersistentDataProject Temp1 = InitialJob.GetProject("Temporary1");
                                        if (Temp0 != null)
                                        {
                                            // Any one of the four logging template names on either
                                            // temporary project is enough to keep the annotations
                                            // where they are.
                                            if (Temp0.TemplateTypeName == "LoggingSLM" || Temp0.TemplateTypeName == "LoggingCPB"
                                                || Temp0.TemplateTypeName == "EnhancedLoggingSLM" || Temp0.TemplateTypeName == "EnhancedLoggingCPB")
                                                saveAnnotation = true;
                                        }
                                        if (Temp1 != null)
                                        {
                                            if (Temp1.TemplateTypeName == "LoggingSLM" || Temp1.TemplateTypeName == "LoggingCPB"
                                                || Temp1.TemplateTypeName == "EnhancedLoggingSLM" || Temp1.TemplateTypeName == "EnhancedLoggingCPB")
                                                saveAnnotation = true;

                                        }
                                    }

                                    // When saveAnnotation is true this whole block is skipped; the
                                    // finally block still clears changedFromProject and issues a
                                    // Reset.
                                    if (!saveAnnotation)
                                    {
                                        // dest is read after the deletion, so it refers to
                                        // whatever TemporaryProject yields once the old temporary
                                        // projects are gone.
                                        model.DeleteTemporaryProjects();
                                        IPersistentDataProject dest = model.TemporaryProject;

                                        if (model.CurrentProject != null)
                                        {
                                            // First step of the current-project path: only file
                                            // nodes are copied into the temporary storage folder;
                                            // other node types are left behind.
                                            foreach (IStorageNode node in ((IPersistentDataAnnotationContainer)model.CurrentProject).StorageFolder.Nodes)
                                            {
                                                // copy files regardly of it is *.2270ann which doesn't matter in temporary
                                                if (node.Type == StorageNodeType.File)
                                                    node.CopyTo(((IPersistentDataAnnotationContainer)dest).StorageFolder);
                                            }

                                            // Clears the device's annotation job. The loop always
                                            // removes element 0 and so relies on Delete shrinking
                                            // the collection; the MoveTo loop below depends on the
                                            // same rule.
                                            IPersistentDataAnnotationCollection oldAnnotations = ((IPersistentDataAnnotationContainer)model.CurrentDevice.AnnotationJob).Annotations;
                                            while (oldAnnotations.Count > 0)
                                                oldAnnotations[0].Delete();
                                            // Moving the annotations empties the current project
                                            // and fills the emptied annotation job. The copy loop
                                            // that follows puts duplicates back, so both end up
                                            // with the same set.
                                            IPersistentDataAnnotationCollection annotations = ((IPersistentDataAnnotationContainer)model.CurrentProject).Annotations;
                                            while (annotations.Count > 0)
                                                annotations[0].MoveTo(((IPersistentDataAnnotationContainer)model.CurrentDevice.AnnotationJob));

                                            annotations = ((IPersistentDataAnnotationContainer)model.CurrentDevice.AnnotationJob).Annotations;
                                            for (int i = 0; i < annotations.Count; i++)
                                                annotations[i].CopyTo(((IPersistentDataAnnotationContainer)model.CurrentProject));

                                            // Surface data is reloaded from the temporary project
                                            // only after its files have been copied in, so the
                                            // load sees the copied files.
                                            LoadSurfaceData(this.GetPath(dest, true, true));
                                        }
                                        else
                                        {
                                            // Without a current project, files come from
                                            // changedFromProject instead, only when dest exists,
                                            // and annotations are not moved.
                                            if (dest != null)
                                            {
                                                foreach (IStorageNode node in ((IPersistentDataAnnotationContainer)changedFromProject).StorageFolder.Nodes)
                                                {
                                                    // copy files regardly of it is *.2270ann which doesn't matter in temporary
                                                    if (node.Type == StorageNodeType.File)
                                                        node.CopyTo(((IPersistentDataAnnotationContainer)dest).StorageFolder);
                                                }
                                                LoadSurfaceData(this.GetPath(dest, true, true));
                                            }

                                        }
                                        // The project is dropped before the state machine is
                                        // reset, so the Reset transition sees no current project.
                                        model.CurrentProject = null;
                                        SetupParameterChanged(false);
                                        // Enter and Leave bracket this first Reset; the finally
                                        // block issues a second Reset outside the bracket, so a
                                        // completed transfer resets twice.
                                        this.Enter();
                                        if (measurementsSupported)
                                            stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                                        this.Leave();

                                        // Reset the setup paramters that need saving to an annotation.
                                        ((SIModel)templateModel).ResetSaveParameters();

                                        if (TotalSurface != null && TotalSurface.CurrentSurface != null)
                                        {
                                            // Puts the segment cursor back on the first segment of
                                            // the current surface.
                                            TotalSurface.CurrentSurface.CurrentSegment = TotalSurface.CurrentSurface.FirstSegment;
                                            if (model.CurrentProject != null)
                                            {
                                                TotalSurface.RecalculateSegmentValues();
                                                TotalSurface.RecalculateSurfaceValues();
                                                TotalSurface.RecalculateAllSurfaces();
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // Any exception lands here. With a template available, the
                                    // setup is reloaded from it, Init is cleared and Start is
                                    // called. Otherwise resetStateMachine is cleared so the
                                    // finally block chooses safe mode instead of a Reset.
                                    model.CurrentProject = null;
                                    if (model.CurrentTemplate != null)
                                    {
                                        templateModel.LoadFromTemplate(model.CurrentTemplate);
                                        Init = false;
                                        Start();
                                    }
                                    else
                                    {
                                        resetStateMachine = false;
                                    }
                                }
                            }
                            finally
                            {
                                // Cleared on every path, success or failure, so later device-name
                                // changes do nothing until changedFromProject is set again.
                                changedFromProject = null;
                                if (resetStateMachine)
                                {
                                    if (measurementsSupported)
                                    {
                                        stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                                    }
                                }
                                else
                                {
                                    // set safe mode
                                    model.SetSafeMode();
                                }
                            }
                        }
                        // ValueDomain and other parts are ignored by this handler.
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets called when the model have changed the <code>CpbBandwidth</code> parameter.
        /// Updates the frequency selectors and the sound power values for the new bandwidth.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        DSPCpbBandwidth bandwidth;
                        string[] frequencies;

                        // Any value other than Octaves falls back to third octaves and the
                        // third-octave band list.
                        if ((CpbBandwidth)parameter.Value == CpbBandwidth.Octaves)
                        {
                            bandwidth = DSPCpbBandwidth.Octaves;
                            frequencies = SINoSaveParameterGroup.FrequencyListO;
                        }
                        else
                        {
                            bandwidth = DSPCpbBandwidth.ThirdOctaves;
                            frequencies = SINoSaveParameterGroup.FrequencyList;
                        }

                        if (measurementsSupported)
                        {
                            // The frontend DSP program is switched before the selectors are
                            // rebuilt; without measurement support only the selector lists change.
                            frontend.Settings.DSPProgram = bandwidth;
                        }

                        // The plain selector and the SI selector are rebuilt from the same band
                        // list; the SI one also gets the two broadband letters.
                        SetFreqSelector(bandwidth, frequencies);
                        SetSIFreqSelector(bandwidth, frequencies);

                        // Excluded Bands - i.e. frequency range corrections
                        setupParameters["OctExcludedBands"].AfterChange -= this.ExcludedBandsAfterChangeHandler;
                        setupParameters["OctExcludedBands"].AfterChange += this.ExcludedBandsAfterChangeHandler;
                        setupParameters["ExcludedBands"].AfterChange -= this.ExcludedBandsAfterChangeHandler;
                        setupParameters["ExcludedBands"].AfterChange += this.ExcludedBandsAfterChangeHandler;

                        // Sound power is recomputed after the band layout changes, first for the
                        // surface, then for all surfaces.
                        SIPostProcessing.UpdateSoundPowerSurface(model, null);
                        SIPostProcessing.UpdateSoundPowerAll(model, null, null);

                        ActionsAfterChange();
                        SetupParameterChanged(true);

                        break;
                    }
                // A domain change only marks the setup as critically changed; frontend and
                // selectors are left alone.
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }


        /// <summary>
        /// Finds current frequency cursor.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private int FindFrequencyCursor(IParameter parameter, DSPCpbBandwidth bandwidth, string[] frequencies)
        {
            // Reads the selector's old list from its first value-domain element and returns an
            // index into the new list, or -1 when nothing matches; both callers then fall back to
            // entry 0. Old list entries are compared with commas turned into dots, while
            // ValueString is compared as it stands.
            object[] parameterFreq = ((IValueDomainExplicitList)parameter.ValueDomain.Elements[0]).ListValues;

            string sFreq = parameter.ValueString;

            // Index of the last old entry, used to tell whether the selection has an upper
            // neighbour.
            int parameterFreqLength = parameterFreq.Length - 1;
            int freqNew = -1;
            // Going to octaves, an exact match may not exist, so the current band and its two
            // neighbours in the old list are all accepted as matches.
            if (bandwidth == DSPCpbBandwidth.Octaves)
            {
                int curFrequency = -1;
                for (int i = 0; i < parameterFreq.Length; i++)
                {
                    // Finds the selection's position in the old list; if it is not found,
                    // curFrequency stays -1 and the method returns -1.
                    if (sFreq == parameterFreq[i].ToString().Replace(",", "."))
                    {
                        curFrequency = i;
                        break;
                    }
                }

                if (curFrequency > -1)
                {
                    string sLastFreq;
                    // Example: old list {100, 125, 160} with 160 selected gives curFrequency 2,
                    // sFrequency empty (no upper neighbour) and sLastFreq 125; a new octave list
                    // {63, 125, 250} then yields index 1.
                    string sFrequency = curFrequency < parameterFreqLength ? parameterFreq[curFrequency + 1].ToString().Replace(",", ".") : "";
                    sLastFreq = curFrequency > 0 ? parameterFreq[curFrequency - 1].ToString().Replace(",", ".") : "";

                    for (int i = 0; i < frequencies.Length; i++)
                    {
                        string sFreqNew = frequencies[i].ToString().Replace(",", ".");
                        // The first new entry matching any of the three labels wins. In an
                        // ascending list, that means a lower neighbour beats the current band when
                        // both are present.
                        if (sLastFreq == sFreqNew || sFreq == sFreqNew || sFrequency == sFreqNew)
                        {
                            freqNew = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                // For third octaves, only an exact label match keeps the selection.
                for (int i = 0; i < frequencies.Length; i++)
                {
                    if (sFreq == frequencies[i].ToString().Replace(",", "."))
                    {
                        freqNew = i;
                        break;
                    }
                }
            }

            return freqNew;
        }

        /// <summary>
        /// Set the list of the frequency selector and keep the selected frequency where possible.
        /// </summary>
        /// <param name="bandwidth"></param>
        /// <param name="frequencies"></param>
        private void SetFreqSelector(DSPCpbBandwidth bandwidth, string[] frequencies)
        {

            // The cursor must be found before ListValues is replaced, because FindFrequencyCursor
            // reads the old list from this same value domain.
            IParameter freqParameter = setupParameters["FrequencySelector"];
            int newFreq = FindFrequencyCursor(freqParameter, bandwidth, frequencies);
            IValueDomainExplicitList valDomain = (IValueDomainExplicitList)freqParameter.ValueDomain.Elements[0];
            valDomain.ListValues = frequencies;
            // When no band matched, the selector falls back to the first entry of the new list.
            freqParameter.ValueString = newFreq > -1 ? frequencies[newFreq] : frequencies[0];
        }

        /// <summary>
        /// Set the list of the SI frequency selector, including the broadband weightings,
        /// and keep the selected frequency where possible.
        /// </summary>
        /// <param name="bandwidth"></param>
        /// <param name="frequencies"></param>
        private void SetSIFreqSelector(DSPCpbBandwidth bandwidth, string[] frequencies)
        {
            // Room for two extra entries is reserved for the broadband weightings appended below.
            int origCount = frequencies.Length;
            ArrayList freq = new ArrayList(origCount + 2);
            for (int i = 0; i < origCount; i++)
            {
                freq.Add(frequencies[i]);
            }

            IParameter broadBandParameter = model.SetupParameters["BroadBandFreqWeight"];
            // With BroadBandFreqWeight missing or undefined, the SI selector is left completely
            // unchanged, including its old band list.
            if (broadBandParameter == null || broadBandParameter.Undefined) return;

            // Each weighting setting appends exactly two letters after the bands; the default case
            // appends nothing.
            switch ((BroadBandFreqWeight)broadBandParameter.Value)
            {
                case BroadBandFreqWeight.AC:
                    freq.Add("A");
                    freq.Add("C");
                    break;
                case BroadBandFreqWeight.AZ:
                    freq.Add("A");
                    freq.Add("Z");
                    break;
                case BroadBandFreqWeight.BC:
                    freq.Add("B");
                    freq.Add("C");
                    break;
                case BroadBandFreqWeight.BZ:
                    freq.Add("B");
                    freq.Add("Z");
                    break;
                case BroadBandFreqWeight.CZ:
                    freq.Add("C");
                    freq.Add("Z");
                    break;
                default: break;
            }

            IParameter freqParameter = setupParameters["SIFrequencySelector"];
            int newFreq = -1;
            string currentFreq = freqParameter.ValueString;

            // Only the two appended broadband positions are checked first. Example: with 10 bands
            // and weighting AC, "A" and "C" sit at indexes 10 and 11, and a current selection of
            // "C" gives newFreq 11 in the new list.
            for (int i = origCount; i < origCount + 2; i++)
            {
                if (currentFreq == freq[i] as string)
                {
                    newFreq = i;
                    break;
                }
            }

            if (newFreq < 0)
            {
                // A band selection is matched through FindFrequencyCursor against the band list
                // only, so the returned index also holds in freq, whose leading entries are the
                // same bands.
                newFreq = FindFrequencyCursor(freqParameter, bandwidth, frequencies);
            }

            IValueDomainExplicitList valDomain = (IValueDomainExplicitList)freqParameter.ValueDomain.Elements[0];
            // As in SetFreqSelector, the list is replaced only after the new index has been found
            // from the old list.
            valDomain.ListValues = freq.ToArray();
            freqParameter.ValueString = newFreq > -1 ? freq[newFreq] as string : freq[0] as string;
        }
        #endregion

        #region Settings

        /// <summary>
        /// Gets called when the model have changed the <code>ExtendedLowFrequency</code> parameter.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Value and Undefined changes run ActionsAfterChange before marking the setup
            // critically changed; a domain change only marks it.
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Checks whether the transducers on the two channels form a probe. On return, channel
        /// holds the other channel, which callers use to address the partner parameter: passing Ch1
        /// gives back Ch2, and any other value gives back Ch1. It returns true without any check
        /// when measurements are not supported.
        /// </summary>
        protected bool IsProbe(ref TChannels channel)
        {
            bool isProbe = true;
            if (measurementsSupported)
            {
                IPersistentDataTransducer transducer1 = null;
                IPersistentDataTransducer transducer2 = null;

                if (channel == TChannels.Ch1)
                {
                    transducer1 = model.GetCurrentTransducer(channel);
                    channel = TChannels.Ch2;
                    transducer2 = model.GetCurrentTransducer(channel);
                }
                else
                {
                    transducer2 = model.GetCurrentTransducer(channel);
                    channel = TChannels.Ch1;
                    transducer1 = model.GetCurrentTransducer(channel);
                }
                isProbe = Model.IsProbe(transducer1, transducer2);
            }
            return isProbe;
        }

        /// <summary>
        /// The base class applies the change to its own channel; when the two transducers form a
        /// probe, the same value is then written to the partner channel's SoundField parameter.
        /// </summary>
        protected override void SoundFieldAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Base does the main one, just cater for probes...
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            base.SoundFieldAfterChangeHandler(sender, eventArgs);

            // The channel is taken from the parameter's name; IsProbe then swaps it to the
            // partner, whose name builds the target parameter.
            TChannels channel = Model.GetChannel(parameter.Name);
            if (IsProbe(ref channel))
            {
                setupParameters[String.Concat("SoundField", Model.ChannelName(channel))].Value = parameter.Value;
            }
        }

        /// <summary>
        /// Same probe mirroring as the sound-field handler, here for the windscreen auto-detect
        /// setting.
        /// </summary>
        protected override void WindScreenAutoDetectAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Base does the main one, just cater for probes...
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            base.WindScreenAutoDetectAfterChangeHandler(sender, eventArgs);

            TChannels channel = Model.GetChannel(parameter.Name);
            if (IsProbe(ref channel))
            {
                setupParameters[String.Concat("WindScreenAutoDetect", Model.ChannelName(channel))].Value = parameter.Value;
            }
        }
        /// <summary>
        /// Same probe mirroring again, for the windscreen correction setting.
        /// </summary>
        protected override void WindScreenCorrectionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Base does the main one, just cater for probes...
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            base.WindScreenCorrectionAfterChangeHandler(sender, eventArgs);

            TChannels channel = Model.GetChannel(parameter.Name);
            if (IsProbe(ref channel))
            {
                setupParameters[String.Concat("WindScreenCorrection", Model.ChannelName(channel))].Value = parameter.Value;
            }
        }

        /// <summary>
        /// Gets called when the model have changed the <code>AcousticPhaseCorrectionLF</code> parameter
        /// or when the <code>IsBuilding</code> status changes. Need to update the <code>SettingsSI</code>
        /// structure.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void AcousticPhaseCorrectionLFAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Writes the low-frequency phase correction into the frontend settings, which must
            // then be SettingsSI for the cast to succeed; the write happens only with measurement
            // support, while ActionsAfterChange and the change report run either way.
            IParameter parameter = sender as IParameter;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        if (measurementsSupported)
                        {
                            ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionLF = parameter.ValueDouble;
                        }
                        ActionsAfterChange();

                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets called when the model have changed the <code>AcousticPhaseCorrectionHF</code> parameter
        /// or when the <code>IsBuilding</code> status changes. Need to update the <code>SettingsSI</code>
        /// structure.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void AcousticPhaseCorrectionHFAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The high-frequency counterpart of the low-frequency handler above, writing
            // AcousticPhaseCorrectionHF instead.
            IParameter parameter = sender as IParameter;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        if (measurementsSupported)
                        {
                            ((SettingsSI)frontend.Settings).AcousticPhaseCorrectionHF = parameter.ValueDouble;
                        }
                        ActionsAfterChange();

                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }


        }

        /// <summary>
        /// When the transducer on one channel is a microphone part whose OtherPart completes a
        /// probe, and both channels use the same input, the partner channel's TransducerId system
        /// parameter is set to the partner part's id. If that write re-enters this handler for the
        /// partner channel, the id comparison finds the first channel already matching, so no
        /// further write follows.
        /// </summary>
        protected override void TransducerIdAfterChangeHandlerDerived(Object sender, ParameterEventArgs eventArgs)
        {
            if (measurementsSupported)
            {
                IParameter parameter = (IParameter)sender;
                // Only the presence of ChannelUsed is tested; its value does not affect the
                // outcome.
                IParameter chanUsed = setupParameters["ChannelUsed"];
                TChannels channel = Model.GetChannel(parameter.Name);
                IPersistentDataTransducer transducer1 = null;
                IPersistentDataTransducer transducer2 = null;
                if (chanUsed != null)
                {
                    if (templateModel != null)
                    {
                        switch (channel)
                        {
                            case TChannels.Ch1:
                                transducer1 = model.GetCurrentTransducer(channel);
                                if (transducer1 != null && transducer1 is IPersistentDataMicrophonePartTransducer)
                                {
                                    transducer2 = ((IPersistentDataMicrophonePartTransducer)transducer1).OtherPart;
                                    if (Model.IsProbe(transducer1, transducer2) &&
                                        (InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value ==
                                        (InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value &&
                                        systemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)].ValueString != transducer2.Id)
                                    {
                                        systemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)].ValueString = transducer2.Id;
                                    }
                                }

                                break;
                            case TChannels.Ch2:
                                transducer2 = model.GetCurrentTransducer(channel);
                                if (transducer2 != null && transducer2 is IPersistentDataMicrophonePartTransducer)
                                {
                                    // Mirror of the Ch1 case: the Ch2 part's OtherPart supplies
                                    // the id written to the Ch1 TransducerId.
                                    transducer1 = ((IPersistentDataMicrophonePartTransducer)transducer2).OtherPart;
                                    if (Model.IsProbe(transducer1, transducer2) &&
                                         (InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value ==
                                        (InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value &&
                                        systemParameters["TransducerId" + Model.ChannelName(TChannels.Ch1)].ValueString != transducer1.Id)
                                    {
                                        systemParameters["TransducerId" + Model.ChannelName(TChannels.Ch1)].ValueString = transducer1.Id;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The new input is read before the base handler runs, and is then copied to the other
        /// channel so both channels of the probe use the same input. The inequality check skips the
        /// write when the partner already matches, which ends the echo if the partner's change
        /// comes back here.
        /// </summary>
        protected override void InputAfterChangeHandlerDerived(TInputSignal inputSignal, TChannels channel)
        {
            if (measurementsSupported)
            {
                string cName = Model.ChannelName(channel);
                InputEnum newInput = (InputEnum)setupParameters["Input" + cName].Value;

                base.InputAfterChangeHandlerDerived(inputSignal, channel);

                switch (channel)
                {
                    case TChannels.Ch1:
                        {
                            if ((InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value !=
                                newInput)
                            {
                                setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value = newInput;
                            }
                            break;
                        }
                    case TChannels.Ch2:
                        {
                            if ((InputEnum)setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value !=
                                newInput)
                            {
                                setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value = newInput;
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// The empty override means the base class's automatic gain control handling does not run
        /// for this class.
        /// </summary>
        protected override void AutomaticGainControlAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
        }
        
        /// <summary>
        /// Gets called when the model have changed the <code>StopMode</code> parameter.
        /// Need to update the stop mode display and the <code>StopTime</code> display to 
        /// display the correct values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void StopModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Only Manual and Preset change anything; for any other StopMode value, the change is
            // still reported as not critical.
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        IParameter stopTimeParameter = setupParameters["PresetTimespan"];
                        switch ((StopMode)parameter.Value)
                        {
                            case PRIROLOR.BasicEnv.Application.StopMode.Manual:
                                {
                                    // Manual mode disables and deactivates the preset time and
                                    // AutoSave, and switches the frontend's preset-time mode off.
                                    stopTimeParameter.Enabled = false;
                                    stopTimeParameter.Active = false;
                                    setupParameters["AutoSave"].Enabled = false;
                                    if (measurementsSupported)
                                    {
                                        frontend.Settings.PresetTimeMode = TOnOff.EOff;
                                    }
                                    break;
                                }
                            case PRIROLOR.BasicEnv.Application.StopMode.Preset:
                                {
                                    stopTimeParameter.Enabled = true;
                                    stopTimeParameter.Active = true;
                                    setupParameters["AutoSave"].Enabled = true;
                                    if (measurementsSupported)
                                    {
                                        // The preset time is pushed before the mode is switched
                                        // on. The cast truncates, so 90.7 seconds becomes 90.
                                        frontend.Settings.PresetTime = (int)stopTimeParameter.ValueTimeSpan.TotalSeconds;
                                        frontend.Settings.PresetTimeMode = TOnOff.EOn;
                                    }
                                    break;
                                }
                        }
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
            }

        }

        /// <summary>
        /// Gets called when the model have changed the <code>StopTime</code> parameter.
        /// Need to update the <code>PresetMeasurementTime</code> to be the same as the <code>StopTime</code>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void PresetTimespanAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The time is pushed to the frontend whatever StopMode is; whether it applies depends
            // on the PresetTimeMode set by the stop-mode handler.
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        if (measurementsSupported)
                        {
                            frontend.Settings.PresetTime = (int)parameter.ValueTimeSpan.TotalSeconds;
                        }
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                // Unlike the value case, a domain change here is reported as critical.
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        protected override void CalibrationStateAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // Stopped, MeasurementDone and Failed each start StopCalibration on a
                        // separate thread, using the platform Thread type aliased above. The
                        // handler returns without waiting, so StopCalibration runs alongside
                        // whatever follows the parameter change.
                        switch ((CalibrationState)parameter.Value)
                        {
                            case CalibrationState.Stopped:
                            case CalibrationState.MeasurementDone:
                            case CalibrationState.Failed:
                                Thread th = new Thread(new ThreadStart(StopCalibration));
                                th.Name = "CalibrationStop";
                                th.Start();
                                break;
                        }
                        // Other calibration states, and domain changes, are ignored, and no setup
                        // change is reported.
                        break;
                    }
            }
        }
        /// <summary>
        /// Handler for the <code>AuralFeedbackParameter</code> change.
        /// Switches the generator signal in the headphone and the aural feedback on or off.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void AuralFeedbackAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // The AuralFeedbackGain parameter is enabled only while feedback is on,
                        // even without measurement support; the headphone generator and both
                        // feedback objects switch together.
                        switch ((OffOn)parameter.Value)
                        {
                            case OffOn.off:
                                if (measurementsSupported)
                                {
                                    frontend.Settings.GeneratorSignalInHeadphone = false;
                                    siAuralFeedbackMeasurement.AuralFeedback = false;
                                    siAuralFeedbackCompass.AuralFeedback = false;
                                }
                                setupParameters["AuralFeedbackGain"].Enabled = false;
                                break;
                            case OffOn.on:
                                if (measurementsSupported)
                                {
                                    frontend.Settings.GeneratorSignalInHeadphone = true;
                                    siAuralFeedbackMeasurement.AuralFeedback = true;
                                    siAuralFeedbackCompass.AuralFeedback = true;
                                }
                                setupParameters["AuralFeedbackGain"].Enabled = true;
                                break;
                        }
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Handler for the <code>AuralFeedbackGainParameter</code> change.
        /// Set the tone level of the aural feedback based on the new parameter value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected virtual void AuralFeedbackGainAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // The same gain value goes to both the measurement and the compass
                        // feedback objects, so their tone levels stay equal.
                        if (measurementsSupported)
                        {
                            siAuralFeedbackMeasurement.ToneLevel = parameter.ValueSingle;
                            siAuralFeedbackCompass.ToneLevel = parameter.ValueSingle;
                        }
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
            }
        }
        #endregion

        #endregion


    }

}
