 namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.Calculations;
    using PRIROLOR.Platform.Utility;
	
    /// <content>
    /// BA-application part under  <see cref="MeasurementMachineBase"/> .cs
    /// </content>
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        #region private methods
        /// <summary>
        /// Sets the "ninth" output parameter AUXOutput
        /// </summary>
        protected void SetupGenerator()
        {
            // Derives the AuxOutput parameter from the current function and, for a sound-source
            // output, copies the matching generator settings to the frontend. Parameter names are
            // built by appending typeToken, so for suppfunc1, 3 and 4 the reads are "NoiseLevel" +
            // bal and so on, while suppfunc5 reads plain "NoiseLevel".
            AUXOutputType auxOutput = AUXOutputType.Off;
            IParameter param = null;
            string typeToken = "";
            // Functions not listed here leave the output Off and typeToken empty.
            switch (currentFunction)
            {
                case BACalculation.SuppFunc.L1:
                case BACalculation.SuppFunc.L2:
                    param = setupParameters["GeneratorType" + bal];
                    // A continuous generator keeps the output Off for suppfunc1 and suppfunc3; any
                    // other generator type, Off included, selects the sound source.
                    if ((GeneratorType)param.Value != GeneratorType.External)
                    {
                        auxOutput = AUXOutputType.Generator;
                    }
                    typeToken = bal;
                    break;
                case BACalculation.SuppFunc.L1andL2:  
                     param = setupParameters["GeneratorType" + bal];
                     // suppfunc4 drives both outputs only for a simultaneous task with a
                     // continuous generator; every other combination uses the sound source alone.
                     if ((BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value == BACalculation.SuppTask.Airborne && (GeneratorType)param.Value == GeneratorType.External)
                     {
                         auxOutput = AUXOutputType.Input;
                     }
                     else
                     {
                         auxOutput = AUXOutputType.Generator;
                     }
                    
                    typeToken = bal;
                    break;
                // suppfunc5 leaves typeToken empty, so the unsuffixed generator parameters are
                // read below and the build-up time gets its extra step.
                case BACalculation.SuppFunc.T2:
                    if (Excitation.InterruptedNoise == (Excitation)setupParameters["Excitation"].Value)
                    {
                        auxOutput = AUXOutputType.Generator;
                    }
                    break;
            }
            // Frontend generator settings and the escape and build-up times are updated only for a
            // plain SoundSource output. Off and Both leave them as they were, though AuxOutput is
            // still written below.
            if (this.measurementsSupported && auxOutput != AUXOutputType.Off && auxOutput != AUXOutputType.Input)
            {
                param = this.setupParameters["GeneratorType" + typeToken];
                // The internal noise generator is enabled only when the generator type reads Off.
                this.frontend.Settings.NoiseGeneratorInternal = (GeneratorType)param.Value == GeneratorType.Off;

                param = this.setupParameters["NoiseType" + typeToken];

                // Every noise type other than Pink is sent to the frontend as White.
                if ((NoiseType)param.Value == NoiseType.Pink)
                {
                    this.frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.Pink;
                }
                else
                {
                    this.frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.White;
                }

                // ValueSingle is handed to the frontend as it stands; no range check happens here.
                param = this.setupParameters["NoiseLevel" + typeToken];
                this.frontend.Settings.NoiseGeneratorLevel = param.ValueSingle;

                param = this.setupParameters["SoundSourceEqualizationType" + typeToken];
                this.frontend.Settings.NoiseGeneratorEqualization = (SoundSourceEqualizationType)param.Value;

                param = this.setupParameters["EscapeTime" + typeToken];
                this.escapeTime = param.ValueInt32;

                param = this.setupParameters["BuildUpTime" + typeToken];
                this.buildUpTime = param.ValueInt32;

                // Prolong the build-up time by one second when the generator settings without type token are used.
                if (typeToken == "")
                {
                    // A stored build-up time of 3 is used as 4.
                    this.buildUpTime++;
                }
            }

            // Written in every case, including Off, so a function without a generator clears an
            // output left over from an earlier setup.
            this.setupParameters["AuxOutput"].Value = auxOutput;
        }
        #endregion private methods

        #region protected methods
        #region BAL single channel specific

        /// <summary>
        /// Handler for PresetTimespan before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void PresetTimespanBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }

        /// <summary>
        /// Handler for FreqWeightingTimeLevel before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void BroadBandFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            // Only edits made by the user are vetted; updates of any other part pass without
            // confirmation.
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                // Frequency weightings ask for confirmation only; CriticalSetupChangeAllowed is
                // not consulted for them.
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for FreqWeightingPeakHold before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void PeakFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for CpbBandwidth before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // ignoreFrequencyValueChanges bypasses only the bandwidth check; the critical-setup
            // check and confirmation still apply. A bandwidth rejected by CheckBandwidth is vetoed
            // without calling ConfirmChange.
            if (this.ignoreFrequencyValueChanges || this.CheckBandwidth((CpbBandwidth)eventArgs.NewValue))
            {
                // Order matters: && short-circuits, so when CriticalSetupChangeAllowed refuses,
                // ConfirmChange is not called and the user is not asked. ActionsBeforeChange runs
                // only after both pass.
                if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
                {
                    this.ActionsBeforeChange();
                }
                else
                {
                    eventArgs.Fail = true;
                }
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for Excitation before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void ExcitationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Same rule as for the bandwidth: the critical-setup check comes first, and any
            // refusal sets Fail, which vetoes the new value.
            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for LevelPlannedMeas before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void LevelPlannedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for Lmin_L1 before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void L1InputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) &&
                this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for Lmin_L2 before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void L2InputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for B2Input before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void B2InputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for T2Input before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void T2InputBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for ReverbPlanned before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void ReverbPlannedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        protected virtual void LowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        protected virtual void HigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for ReferenceCurveIncrement before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void ReferenceCurveIncrementBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
        }

        /// <summary>
        /// Handler for ProgScanoNoOfAveragedSpectra before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void EnsembleAveragingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }

        /// <summary>
        /// handler for Apply6dBRule before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void Apply6dBRuleBeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(param) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for GeneratorType before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void GeneratorTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(sender as IParameter) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for GeneratorType before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void GeneratorTypeBAL_BeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(sender as IParameter) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }
		#endregion BAL single channel specific

        #region BA main (-channel) parameter handling
        /// <summary>
        /// Handler for BAStandardTask before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected void BAStandardTask_BeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            IParameter param = sender as IParameter;

            // During session initialization only a standard change is handled, and only when measurements are not supported
            if (this.Init && (this.measurementsSupported || param.Name != "BAStandard"))
            {
                // Returning without setting Fail lets the change through unchecked. During
                // initialization this covers every parameter when measurements are supported, and
                // every parameter except BAStandard when they are not.
                return;
            }

            // BA Task - this should be adressed by the model as for some reason the model might allow changing from 
            // TASK = both with GEN - COntinous to STD = DIFFUS and TASK = LEF to Both. In both cases the generator
            // type will change to Off as a consequence. A BAL -> BAL or DU -> DU update would then reinitializa the 
            // generator type to the first option in the collection (-> off) produce this behaviour.

            if (param.Name == "BATask")
            {
                            
                // A task change is refused when it would clash with saved project data in three
                // cases. First, switching to lef while suppfunc1 data exists, or while suppfunc3
                // data exists and the BAL generator is Off. Second, leaving lef while suppfunc3
                // data exists. Third, in a DUALCHBA template measuring L1 and L2 separately with a
                // continuous BAL generator, leaving simultaneous while suppfunc1 or suppfunc3 data
                // exists. TaskBeforeValue is stored before this check, so it holds the outgoing
                // task even when the change is then refused.
                this.TaskBeforeValue = (BACalculation.SuppTask)this.setupParameters["BATask"].Value;

                // changing  from .. to LEF is not allowed and not possible
                if (((BACalculation.SuppTask)eventArgs.NewValue == BACalculation.SuppTask.Impact &&
                    (this.SavedDataInProject(BACalculation.SuppFunc.L1.ToString()) ||
                     (this.SavedDataInProject(BACalculation.SuppFunc.L2.ToString()) &&
                     (GeneratorType)this.model.SetupParameters["GeneratorTypeBAL"].Value == GeneratorType.Off ))) ||
                    // changing from lef -> ... is insofar not allowed, as it would enforce recalulation 
                    ((BACalculation.SuppTask)eventArgs.NewValue != BACalculation.SuppTask.Impact &&
                    (BACalculation.SuppTask)this.setupParameters["BATask"].Value == BACalculation.SuppTask.Impact &&
                    this.SavedDataInProject(BACalculation.SuppFunc.L2.ToString())) ||
                    // changinge STD (with this.model.TemplateModel.TemplateType because the parameter is tricky 
                    ((this.model.TemplateModel.TemplateTypeName == "DUALCHBA" &&
                     (SimmultaneousSeparate)this.model.SetupParameters["MeasL1andL2"].Value == SimmultaneousSeparate.Separately ) &&
                    (GeneratorType)this.model.SetupParameters["GeneratorTypeBAL"].Value == GeneratorType.External &&
                    (BACalculation.SuppTask)this.setupParameters["BATask"].Value == BACalculation.SuppTask.Airborne &&
                    (BACalculation.SuppTask)eventArgs.NewValue != BACalculation.SuppTask.Airborne &&
                    (this.SavedDataInProject(BACalculation.SuppFunc.L1.ToString()) || this.SavedDataInProject(BACalculation.SuppFunc.L2.ToString()))))
                {
                    // Fail
                    string msg = this.model.Localization.GetString("GUI.Warning.CannotChangeSetup");
                    // The warning is shown before the veto, so the user learns why the task stays
                    // unchanged.
                    this.model.QueryUser(msg, PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;                
                }
                else if (this.FindAndDeleteTemporaryRelation(true))
                {
                    // An allowed task change still needs FindAndDeleteTemporaryRelation(true) to
                    // return true; otherwise it is vetoed and ActionsBeforeChange is not run.
                    this.ActionsBeforeChange();
                }
                else
                {
                    eventArgs.Fail = true;
                }
                
            } 
            else if (param.Name == "BAStandard")
            {
                                
                bool sessionReset;
                // sessionReset is set by SavedDataInProject and decides below whether
                // FindAndDeleteTemporaryRelation must succeed before the standard can change.
                bool existingData = this.SavedDataInProject(out sessionReset);
                bool allowChange = false;
                BACalculation.SuppStd newStd = (BACalculation.SuppStd)eventArgs.NewValue;
                
                // The frequency, bandwidth and level checks apply only when the project already
                // holds saved data; with none, any standard passes this step.
                if (existingData)
                {
                    // CheckFrequencyRangeAndBandwidth decides first; the level checks below run
                    // only when it passes.
                    allowChange = this.CheckFrequencyRangeAndBandwidth(newStd);

                    // Check if MaxLevelPlanned is set for ISO717 LEF, ISO3382 and prEN16283 as this is not supported in those cases
                    if (allowChange)
                    {
                      // For standard B with the stdsetting task, standard O with any task but lef,
                      // and standard P, saved data is kept only if LevelPlannedMeas is set.
                      if((newStd == BACalculation.SuppStd.ISO&& BACalculation.SuppTask.Facade ==  this.currentTask) ||
                          (newStd == BACalculation.SuppStd.SS && this.currentTask != BACalculation.SuppTask.Impact) ||
                          (newStd == BACalculation.SuppStd.NEN2006))
                        {
                            // This replaces the frequency result, which is already true at this
                            // point, so a cleared LevelPlannedMeas alone refuses the change.
                            allowChange = this.model.SetupParameters["LevelPlannedMeas"].ValueBoolean;

                            // Standard B also needs at least two level sources: a NoOfLevelSources
                            // of 0 or 1 refuses the change.
                            if (allowChange && newStd == BACalculation.SuppStd.ISO &&
                                (int)this.model.SetupParameters["NoOfLevelSources"].Value < 2)
                            {
                                allowChange = false;
                            }
                        }
                        
                    }
                }

                // A refusal warns and returns before the session-reset step, so no temporary
                // relation is deleted for a rejected standard.
                if (existingData && !allowChange)
                {
                    // Fail
                    string msg = this.model.Localization.GetString("GUI.Warning.CannotChangeSetup");
                    this.model.QueryUser(msg, PopUpButtons.Ok, PopUpSeverity.Warning);
                    eventArgs.Fail = true;
                    return;
                }

                if (sessionReset)
                {
                    // The result is inverted: sessionReset now means the deletion failed, and that
                    // vetoes the change.
                    sessionReset = !this.FindAndDeleteTemporaryRelation(true);
                    if (sessionReset)
                    {
                        eventArgs.Fail = true;
                        return;
                    }
                }

                // Reached when there is no saved data or the checks passed, and any required
                // session reset succeeded.
                this.ActionsBeforeChange();
            }
            else
            {
                // Only BATask and BAStandard are handled here; a change to any other parameter
                // reaching this handler is vetoed.
                eventArgs.Fail = true;
            }
        }

        /// <summary> 
        /// Set & adjust frequency-Range (CPB Bandwidth) according to chosen Standard 
        /// </summary>
        /// <param name="standard">ISO/EN-Standard according to which the measurment is taken</param>
        /// <param name="task">concrete task type within an ISO/EN-Standard</param>
        protected void setFreqAndBandwidth(BACalculation.SuppStd standard, BACalculation.SuppTask task)
        {
            // Only third-octave bandwidth maps to Factor3; every other bandwidth value is passed
            // as Factor1.
            BandwidthCpb bwrCpb = (CpbBandwidth)this.setupParameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves ? BandwidthCpb.ThirdOctaves : BandwidthCpb.Octaves;
            short deltaFLow = 0;
            short deltaFHigh = 0;
            string lowLimit = null;
            string highLimit = null;
            
            this.baCalculation.GetMinimumFrequencyRange(standard, task, ref bwrCpb, ref deltaFLow, ref deltaFHigh, ref lowLimit, ref highLimit);

            // CPB-min: User must not be allowed to decrease CPB-max or increase CPB-Bandwidth for a given ISO/EN-STD & BA-Task again.
            this.AdjustFrequencyRangeValuedomain(standard, task);
        }

        /// <summary>
        /// Handler for  the Functions first "BAFunction/{ BA_L, BA_R, BA_S, BA_X, BA_Y, BA_Z }" before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected void BAFunction_BeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
            
            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // A user change of the function depends only on deleting the temporary relation;
            // ConfirmChange is not called here.
            if (this.FindAndDeleteTemporaryRelation(true))
            {
                // param.Value still holds the outgoing function; the incoming one is in
                // eventArgs.NewValue. It is recorded only after the deletion succeeded, so a
                // vetoed change leaves FunctionBeforeValue untouched.
                this.FunctionBeforeValue = (BACalculation.SuppFunc)param.Value;
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }
        #endregion  BA main (-channel) parameter handling

         #region BAL stochastic specific

        /// <summary>
        /// Handler for NoOfDecays before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void NoOfDecays_BeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
     
        }

        /// <summary>
        /// Handler for NoiseType before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void NoiseTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(sender as IParameter) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for NoiseLevel before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void NoiseLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(sender as IParameter) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for SoundSourceEqualizationType before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void SoundSourceEqualizationTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change
            if (this.CriticalSetupChangeAllowed(sender as IParameter) && this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Handler for BuildUpTime before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void BuildUpTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }

        /// <summary>
        /// Handler for EscapeTime before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void EscapeTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }

        /// <summary>
        /// Handler for ReverbMeasMode before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void ReverbMeasModeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }

        /// <summary>
        /// Handler for LevelMeasMode before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected virtual void LevelMeasModeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
        }
         #endregion  BAL stochastic specific 

         #region parameterhandling for FFTA
        /// <summary>
        /// Handler for the Ninth parameter in ninth column "SoundRecording" , before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // When measurements are not supported, a sound recording change passes without
            // confirmation and without ActionsBeforeChange.
            if (this.measurementsSupported)
            {
                // Confirm change
                if (this.ConfirmChange(ConfirmedChange.Template))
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
        /// Handler for  Second parameter in in ninth column "SoundRecordingSampleFrequency" before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingSampleFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change

            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                // Confirmation is asked whether or not measurements are supported, unlike the
                // SoundRecording handler.
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }

        }

        /// <summary>
        /// Handler for Third parameter in ninth column "MaxPeakRecordingLevel" before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void MaxPeakRecordingLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change

            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }

        }

        /// <summary>
        /// Handler for Fourth parameter in ninth column "AutomaticGainControl" before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void AutomaticGainControlBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }


            ParameterChange part = eventArgs.Part;

            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change

            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }

        }

        /// <summary>
        /// Handler for Fifth parameter in ninth column " SoundRecordingFrequencyWeighting"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingFrequencyWeightingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }


            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }

            // Confirm change

            if (this.ConfirmChange(ConfirmedChange.Template))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }

        }
        /// <summary>
        /// Handler for Sixth parameter in ninth column "MaxInputLevel"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void MaxInputLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            if (part != ParameterChange.Value)
            {
                return;
            }
        }

        /// <summary>
        /// Handler for Seventh parameter in ninth column "SoundRecordingPreRecordingTime"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingPreRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {

        }

        /// <summary>
        /// Handler for Eighth parameter in ninth column " SoundRecordingPostRecordingTime"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingPostRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handler for tenth parameter in ninth column " SoundRecordingMinimumRecordingTime"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingMinimumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handler for eleventh parameter in ninth column " SoundRecordingMaximumRecordingTime"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingMaximumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handler for twelfth parameter in ninth column " SoundRecordingLimitedRecordingTime"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void SoundRecordingLimitedRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handler for thirteenth parameter in ninth column " TriggerInputType"  before change event
        /// </summary>
        /// <param name="sender">Parameter changed</param>
        /// <param name="eventArgs">Event details</param>
        protected override void TriggerInputTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        } 
        #endregion 

     #region more BAL-stuff
       
        /// <summary>
        /// derived  AfterChange version that allows control of state enum in all relevant situations
        /// </summary>
        /// <param name="sender">Sender of the event </param>
        /// <param name="eventArgs">Quantity that determines the essential event in the StateAutomata ecosystem </param>
        protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            // Update only if state has changed (and not if, say, just the helptext changed):
            if ((eventArgs.Part & ParameterChange.Value) == 0)
            {
                // Part is tested as a flag set: the mapping runs whenever ValueUpdatedByUser is
                // among the bits, even if other parts changed with it.
                return;
            }

            // Without measurement support neither MeasState nor LastMeasState is touched.
            if (this.measurementsSupported)
            {
                switch ((States)param.Value)
                {
                    // These states leave both the displayed state and LastMeasState as they were,
                    // so the display keeps the last state set below.
                    case States.PausedBeforeStore:
                    case States.wfstore:
                    case States.wfpause:
                    case States.wfpauseStore:
                        break;
                    case States.Paused:
                        outputParameters["MeasState"].Value = States.Paused;
                        // A pause with zero elapsed display-buffer time is shown and stored as
                        // Ready rather than Paused; with any elapsed time it stays Paused.
                        if (this.DisplayBufferElapsedTime == 0)
                        {
                          //if possible, redirect to more meaningfull (but not freaking out the user) State (after an interrupted meas state)
                           outputParameters["MeasState"].Value = States.Stopped;
                           this.model.CurrentUser.LastMeasState = States.Stopped;
                            break;
                        }
                        else
                        {
                        outputParameters["MeasState"].Value = States.Paused;
                        this.model.CurrentUser.LastMeasState = States.Paused;
                        }
                        break;
                    // AbortingDown is displayed and stored as Ready, the same as Ready and
                    // Aborting below.
                    case States.Error:
                        outputParameters["MeasState"].Value = States.Stopped;
                        this.model.CurrentUser.LastMeasState = States.Stopped;
                        break;
                    // Calibration runs are displayed as an ordinary Running state.
                    case States.Running:
                    case States.RunningCalib:
                        outputParameters["MeasState"].Value = States.Running;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                    // Preparing, Stopping, Pausing and Reporting are displayed as themselves, but
                    // LastMeasState records Running. From this handler LastMeasState only ever
                    // receives Ready, Paused or Running.
                    case States.Escape:
                        outputParameters["MeasState"].Value = States.Escape;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                    case States.BuildUp:
                        outputParameters["MeasState"].Value = States.BuildUp;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                    case States.WaitForTrigger:
                        outputParameters["MeasState"].Value = States.WaitForTrigger;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                    case States.Autorange:
                        outputParameters["MeasState"].Value = States.Autorange;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                    case States.Stopped:
                    case States.Halted:
                        outputParameters["MeasState"].Value = States.Stopped;
                        this.model.CurrentUser.LastMeasState = States.Stopped;
                        break;
                    // Any state not listed is ignored.
                    default:
                        break;
                }
            }
        }
        #endregion



        /// <summary>Elapsed time of the display buffer.</summary>
        /// <returns>Total elapsed recording time</returns>
        protected virtual long DisplayBufferElapsedTime
        {
            get
            {
                // Virtual so a derived machine can supply the time from another source; a value of
                // zero turns a Paused state into Ready in the after-change handler.
                return this.baDisplayBuffer.ElapsedTime;
            }
        }
        #endregion
    }
}
