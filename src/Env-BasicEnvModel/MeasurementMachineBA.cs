using System;
using PRIROLOR.BasicEnv.Application;
using s= PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;
using d= PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using System.ComponentModel;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
	{
		#region constants
		public const String bal = "BAL";

		/// <summary>
		/// Two free-space thresholds; the one used when sound recording is on is the larger, about
		/// four times the plain one.
		/// </summary>
		private const int MinAvailableSpace = 512000;
		private const int MinAvailableSpaceWithSound = 2000000;
		
		/// <summary>
		/// Named flags for a pause argument, so call sites read as fePause or noPause rather than a
		/// bare true or false.
		/// </summary>
		protected const bool fePause = true;
		protected const bool noPause = false;
		#endregion
		
		#region member variable
		// SNcF
		protected BADisplayBuffer baDisplayBuffer;
		protected BAFastDisplayBuffer baFastDisplayBuffer;
		protected BAStateFunctionBlock baStateFunctionBlock;
		// RT
		protected ReverberationDecay reverberationDecay;
		// External ReverberationMeasurement Use
		protected CPBRangeAdjust cpbRangeAdjust;
		protected LeqAveragerCpb leqAveragerCpb;
		
		protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
		protected float oldSensitivityParameter;
		// old values
		protected THpfFrequency oldHighPassFilter;
		short oldFrequencyFirstIndex;
		short oldFrequencyLastIndex;
		protected TOnOff oldStopModeParameter;
		protected bool oldUseLeqStateMachine;
		protected bool oldUseImpulseStateMachine;
		protected AccelerometerType oldAcceleromterType;
		protected MicrophoneType oldMicrophoneType;
		protected SoundRecordingMode oldSoundRecordingMode;
		protected bool stopCalibrationInProgress;
		protected bool startCalibrationInProgress;
		/// <summary>
		/// Stays null when the protected constructor is called with measurementsSupported false, so
		/// every use must sit behind a measurementsSupported check, as in Excitation_AfterChange.
		/// </summary>
		protected BAMeasurementStateMachine stateMachine;
		private IPersistentDataFunctionProject changedFromProject;
		// Result Increment
		protected ReferenceCurveIncrement referenceCurveIncrement;
		// EnsembleAveraging
		protected EnsembleAveraging ensembleAveraging;

		// RT = T20
		protected Int32 buildUpTime;
		protected Int32 escapeTime;
		// RT = T20

		protected BACalculation baCalculation = new BACalculation();
		internal bool ignoreFrequencyValueChanges = false;
		
		
		protected object newStepFrequency;	// Has to be cast explicitly to the type of top or base first spectrum line.
		protected Object[] formulars;
		protected Int16 defaultFormular;

		// Reference RatingParameter
		Object[] ratingParameters;
		Int16[] defaultRatingParameter;
		
		#region workspace
		protected BACalculation.SuppStd currentStandard;
		protected BACalculation.SuppTask currentTask;
		protected BACalculation.SuppFunc currentFunction;
		protected BACalculation.SuppFunc FunctionBeforeValue;
		protected BACalculation.SuppTask TaskBeforeValue = BACalculation.SuppTask.Airborne;
		protected Int16 awaitChangesToSetup;
		
		private IParameterCollection T2Parameters;
		private IParameterCollection L1Parameters;
		private IParameterCollection L2Parameters;
		private IParameterCollection B2Parameters;

		protected bool doResultCalculations;

		// LA3 measure L1 and L2 (and T2)
		protected SimmultaneousSeparate measL1andL2;
		short bkIndexToMeasureSerially;
		int serialFrequencyBandIndex;
		/// <summary>
		/// Only the outer array of two is allocated here; both inner arrays start null and must be
		/// assigned before any element is read.
		/// </summary>
		int[][] serialSpectrumStatus = new int[2][];
		int[] t20StatusSerial;
		int[] t30StatusSerial;
		// LA3 measure L1 and L2 (and T2)
		
		protected CpbBandwidth currentBandwidth;
		protected Int16 currentLowerIndex;
		protected Int16 currentUpperIndex;
		#endregion workspace
		
		protected Int32 startCmd;
		#endregion member variables
		
		#region properties
		protected bool frontendCommandEnabled = true;
		protected bool doDoAutorange = true;
		#endregion properties
		
		#region constructors and destructors
		/// <summary>
		/// Always passes measurementsSupported as true to the base, so this constructor always
		/// builds the state machine.
		/// </summary>
		public MeasurementMachineBA(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters) : base(model, templateModel, outputParameters, true)
		{
			stateMachine = new BasicEnv.BAMeasurementStateMachine();
			// Each sub machine reports its transitions through its own handler; the subscriptions
			// are made once per instance and are never removed here.
			stateMachine.BALeqMeasurementStateMachine.MeasurementControl += new BALeqMeasurementStateMachine.TransitionEventHandler(UpdateStateLeq);
			stateMachine.BARTImpulseMeasurementStateMachine.MeasurementControl += new BARTImpulseMeasurementStateMachine.TransitionEventHandler(UpdateStateRTImpulse);
			stateMachine.BARTInterruptedMeasurementStateMachine.MeasurementControl += new BARTInterruptedMeasurementStateMachine.TransitionEventHandler(UpdateStateRTInterrupted);
		}

		/// <summary>
		/// With measurementsSupported false no state machine exists and no transition handler is
		/// attached, so this instance can handle setup parameters but cannot drive measurements.
		/// </summary>
		protected MeasurementMachineBA(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported) : base(model, templateModel, outputParameters, measurementsSupported)
		{
			if (measurementsSupported)
			{
				stateMachine = new BasicEnv.BAMeasurementStateMachine();
				stateMachine.BALeqMeasurementStateMachine.MeasurementControl += new BALeqMeasurementStateMachine.TransitionEventHandler(UpdateStateLeq);
				stateMachine.BARTImpulseMeasurementStateMachine.MeasurementControl += new BARTImpulseMeasurementStateMachine.TransitionEventHandler(UpdateStateRTImpulse);
				stateMachine.BARTInterruptedMeasurementStateMachine.MeasurementControl += new BARTInterruptedMeasurementStateMachine.TransitionEventHandler(UpdateStateRTInterrupted);
			}
		}
		#endregion constructors and destructors

		#region functionality
		/// <summary>
		/// Throws InvalidOperationException when the setup has no working project. The function
		/// comes from the BAFunction parameter, and its enum name is the key into the project's
		/// functions. Returns true when the "SxRy" relation already existed before the call and
		/// false when it was created here.
		/// </summary>
		protected virtual bool InitStarMeasurement(object state)
		{
			IPersistentDataFunctionProject wp = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
			if (wp == null)
				throw new System.InvalidOperationException("MeasurementMachineBA.InitStarMeasurement - no working project");

			BACalculation.SuppFunc function = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
			String strFunction = function.ToString();
            IPersistentDataFunction func = wp.Functions[strFunction];
			IPersistentDataRelation rel = func.Relations["SxRy"];
			bool relationAlreadyExists = rel != null;
			IParameter selectorParameter = model.SetupParameters["RelationSelector" + strFunction];
			
			// For planned measurements the relation takes its name from the selector's current
			// entry; otherwise it is named from the function's measurement counter.
			if (Planned(function))
			{
				if (!relationAlreadyExists)
				{
					// A new relation is set up between CreateRelationBegin and CreateRelationEnd
					// and is marked Temporary and Excluded before it is ended.
					rel = func.CreateRelationBegin("SxRy"); 
					rel.MeasurementName = selectorParameter.ValueString;
					rel.Temporary = true;				
					rel.Excluded = true;
					rel.CreateRelationEnd();
				}
				else if (selectorParameter.ValueString != "SxRy")
				{
					// While the selector still names the temporary relation (a paused
					// measurement continued), the relation keeps its measurement name.
					rel.MeasurementName = selectorParameter.ValueString;
				}
			}
			else
			{
				if (!relationAlreadyExists)
				{
					rel = func.CreateRelationBegin("SxRy"); 
					// D2 pads the counter to at least two digits: 7 gives "Pos 07" and 123 gives
					// "Pos 123".
					rel.MeasurementName = "Pos " +  func.MeasurementCounter.ToString("D2");
					rel.Temporary = true;				
					rel.Excluded = true;
					rel.CreateRelationEnd();
				}
				else
				{
					rel.MeasurementName = "Pos " + func.MeasurementCounter.ToString("D2");
				}
			}

			// After this the selector names the working relation, so a second call in the planned
			// case finds "SxRy" in the selector and leaves the existing name unchanged.
			selectorParameter.Value = "SxRy";
			return relationAlreadyExists;
		}
		
		/// <summary>
		/// Moves the selector to the next position after a measurement, but only when the relevant
		/// flow is not Manual and the function is planned. T2 uses ReverbMeasFlow; every other
		/// function uses LevelMeasFlow.
		/// </summary>
		internal virtual void ActivateNextRelation(BACalculation.SuppFunc function)
		{
			// apply PlannedMeasurement, move to next position.
			if (function == BACalculation.SuppFunc.T2)
			{
				if ((MeasurementFlow)model.SetupParameters["ReverbMeasFlow"].Value == MeasurementFlow.Manual)
				{
					return;
				}
				if (Planned(function))
				{
					NextRelation();
				}
			}
			else
			{
				if ((MeasurementFlow)model.SetupParameters["LevelMeasFlow"].Value == MeasurementFlow.Manual)
				{
					return;
				}
				if (Planned(function))
				{
					NextRelation();
				}
			}
		}
		
		/// <summary>
		/// Steps the selector one entry back in the explicit list that is the first element of its
		/// value domain, wrapping from the first entry to the last: with [A, B, C] and A selected,
		/// C is chosen. A value not in the list, or an empty list, leaves the selector unchanged.
		/// The cast throws InvalidCastException if that first element is not an explicit list.
		/// </summary>
		public virtual void PreviousRelation()
		{
			IParameter relationSelector = RelationSelectorParameter;
			String value = relationSelector.ValueString;
			int i;
			IValueDomainExplicitList vdExplicitList = (IValueDomainExplicitList)relationSelector.ValueDomain.Elements[0];
			int max=vdExplicitList.ListValues.Length;

			// The loop does not stop at a match, but it compares against the value read before the
			// loop, so changing the selector inside the loop cannot make a later entry match.
			for (i=0; i<max; i++)
			{
				if (value == (String)vdExplicitList.ListValues[i])
				{
					if (i == 0)
					{
						relationSelector.Value = vdExplicitList.ListValues[max-1];
					}
					else
					{
						relationSelector.Value = vdExplicitList.ListValues[i-1];
					}
				}
			}
			return;
		}
		
		/// <summary>
		/// Mirror of PreviousRelation that steps forward and wraps from the last entry to the
		/// first: with [A, B, C] and C selected, A is chosen. An unknown value or an empty list
		/// changes nothing.
		/// </summary>
		public virtual void NextRelation()
		{
			IParameter relationSelector = RelationSelectorParameter;
			String value = relationSelector.ValueString;
			int i;
			IValueDomainExplicitList vdExplicitList = (IValueDomainExplicitList)relationSelector.ValueDomain.Elements[0];
			int max=vdExplicitList.ListValues.Length;

			for (i=0; i<max; i++)
			{
				if (value == (String)vdExplicitList.ListValues[i])
				{
					if (i == max-1)
					{
						relationSelector.Value = vdExplicitList.ListValues[0];
					}
					else
					{
						relationSelector.Value = vdExplicitList.ListValues[i+1];
					}
				}
			}
			return;
		}
		#endregion functionality

		#region eventhandlers

        // uilanguage parameter
        protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            // HasFlag also accepts combined change flags, as long as Value is among them. The
            // weights are read back from the frontend when measurements are supported and from the
            // setup parameters otherwise, and both slow and fast outputs get the same values.
            if (eventArgs.Part.HasFlag(ParameterChange.Value))
            {
                BroadBandFreqWeight broadBandFreqWeight;
                FreqWeight peakFreqWeight;
                if (measurementsSupported)
                {
                    broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                    peakFreqWeight = frontend.Settings.PeakFreqWeight;
                }
                else
                {
                    broadBandFreqWeight = (BroadBandFreqWeight)setupParameters["BroadBandFreqWeight"].Value;
                    peakFreqWeight = (FreqWeight)(model.SetupParameters["PeakFreqWeight"].Value);
                }

                DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

                SetLocalParameterNameDisplayBuffer();

                // currentTask and currentStandard are refreshed from the setup before the three
                // value domains below are rebuilt.
                currentTask = (BACalculation.SuppTask)((setupParameters["BATask"].Value));
                currentStandard = (BACalculation.SuppStd)((setupParameters["BAStandard"].Value));

                UpdateValueDomainResultSpectrum();
                UpdateValueDomainBATask();
                UpdateValueDomainBAFunction();
            }
        }
		
		/// <summary>
		/// Does nothing while no display buffer has been created.
		/// </summary>
		protected virtual void SetLocalParameterNameDisplayBuffer()
		{
			if (baDisplayBuffer != null)
			{
				baDisplayBuffer.SetLocalParameterNames();
			}
		}

        /// <summary>
        /// The switch matches exact Part values, so a combined flag value matches no case and is
        /// ignored. The preset time is sent to the frontend as whole seconds, truncated: 90.7 s
        /// becomes 90. A value change counts as non-critical, while a value domain change counts as
        /// a full setup change.
        /// </summary>
        protected virtual void PresetTimespanAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        frontend.Settings.PresetTime = (Int32)param.ValueTimeSpan.TotalSeconds;
                    }
                    SetupParameterNotCriticalChanged(true);								
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }
		
        /// <summary>
        /// The new weighting first adjusts dependent parameters. When measurements are supported it
        /// is then written to the frontend and read back, so the display buffers get whatever value
        /// the frontend settings hold afterwards, and the AUX and headphone outputs are re-sent at
        /// the same time.
        /// </summary>
        protected virtual void BroadBandFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    BroadBandFreqWeight broadBandFreqWeight = (BroadBandFreqWeight)param.Value;
                    AdjustParametersToNewBBFreqWeight(broadBandFreqWeight);

                    if (measurementsSupported)
                    {
                        frontend.Settings.BroadBandFreqWeight = broadBandFreqWeight;
                        broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                        frontend.Settings.AUXOutput = (AUXOutputType)setupParameters["AuxOutput"].Value;
                        frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                    }

                    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the broadband handler: the peak weighting written to the frontend is
        /// read back before it reaches the slow and fast display buffers.
        /// </summary>
        protected virtual void PeakFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    FreqWeight peakFreqWeight = (FreqWeight)param.Value;
                    if (measurementsSupported)
                    {
                        frontend.Settings.PeakFreqWeight = peakFreqWeight;
                        peakFreqWeight = frontend.Settings.PeakFreqWeight;
                    }

                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }
		
		/// <summary>
		/// Loads data for currentFunction rather than for the BAFunction parameter, so
		/// currentFunction must already name the right function when the selector changes.
		/// </summary>
		internal void RelationSelector_AfterChange(object sender, ParameterEventArgs e)
		{
			IParameter param = sender as IParameter;
			if (param == null)
			{
				return;
			}
			switch (e.Part)
			{
				case ParameterChange.Value :
				case ParameterChange.Undefined  :
					RelationData(currentFunction, ((IParameter)sender).ValueString);
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Returns without action when there is no template model or working project, or when the
		/// function is NoOfFuncs. If the named relation has a "Data" recording, that recording is
		/// read into the model with a new, empty descriptor collection. A missing relation or
		/// recording resets the save parameters with the project given, and an empty name resets
		/// them with no project.
		/// </summary>
		internal virtual void RelationData(BACalculation.SuppFunc function, String relation)
		{
			IPersistentDataFunctionProject workingProject = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

			if (templateModel == null || workingProject == null || function == BACalculation.SuppFunc.NoOfFuncs)
			{
				return;
			}
			
			if (relation != "")
			{
				IPersistentDataRelation rel = workingProject.Functions[function.ToString()].Relations[relation];
				s.IStorageRecording rec = null;
				if (rel != null)
				{
					rec = rel.StorageFolder.GetRecording("Data");
				}
				if (rec != null)
				{
					// if no function and datdescriptors are needed by model, descriptor can be set to null here.
					d.IDataDescriptorCollection ddc = new d.DataDescriptorCollection();
					((BAModel)templateModel).ReadRecording(function, rec, ddc);
					return;
				}
				ResetSaveParametersAll(function, workingProject);
				return;
			}
			ResetSaveParametersAll(function, null);
		}
		
		/// <summary>
		/// Marks every save parameter of the model as undefined, unless a project is given and its
		/// "SxRy" relation for the function holds data. With a null project the parameters are
		/// always cleared.
		/// </summary>
		protected void ResetSaveParametersAll(BACalculation.SuppFunc function, IPersistentDataFunctionProject project)
		{
			if (templateModel == null) return;
            IPersistentDataRelation rel = null;

			if (project != null)
			{
				rel = project.Functions[function.ToString()].Relations["SxRy"];
			}
			// don't reset parameters when on refercence measurement
			if (rel == null || !rel.HasData)
			{
				foreach (IParameter param in ((BAModel)templateModel).SaveParametersAll)
				{
					param.Undefined = true;
				}
			}
			return;
		}
		
		/// <summary>
		/// Skipped during Init and when measurements are not supported; only a decrease in a count
		/// is checked. Source counts are compared with the lower index and per-source counts with
		/// the upper index that DataInFunction reports for the function's stored data. Setting Fail
		/// rejects the new value. Example: NoOfL1PerSource going from 6 to 3 while DataInFunction
		/// reports an upper index of 4 fails, because 3 &lt; 4.
		/// </summary>
		protected virtual void NoOfPositionsBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			if (Init)
			{
				return;
			}
			IParameter param = sender as IParameter;
			if (param == null)
			{
				return;
			}
			int lowerIndex, upperIndex, newValue;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value :
					newValue = (int)eventArgs.NewValue;
					if (measurementsSupported)
					{
						if (newValue < param.ValueInt32)
						{
							switch (param.Name)
							{
								case ("NoOfLevelSources"):
									if (DataInFunction(BACalculation.SuppFunc.L1, out lowerIndex, out upperIndex))
									{
										if (newValue < lowerIndex)
										{
											eventArgs.Fail = true;
											// This break leaves the whole switch, so once the L1
											// check fails the L2 check is never run.
											break;
										}
									}
									if (DataInFunction(BACalculation.SuppFunc.L2, out lowerIndex, out upperIndex))
									{
										if (newValue < lowerIndex)
										{
											eventArgs.Fail = true;
											break;
										}
									}
									break;
								case ("NoOfL1PerSource"):
									if (DataInFunction(BACalculation.SuppFunc.L1, out lowerIndex, out upperIndex))
									{
										if (newValue < upperIndex)
										{
											eventArgs.Fail = true;
											break;
										}
									}
									break;
								case ("NoOfL2PerSource"):
									if (DataInFunction(BACalculation.SuppFunc.L2, out lowerIndex, out upperIndex))
									{
										if (newValue < upperIndex)
										{
											eventArgs.Fail = true;
											break;
										}
									}
									break;
								case ("NoOfReverbSources"):
									if (DataInFunction(BACalculation.SuppFunc.T2, out lowerIndex, out upperIndex))
									{
										if (newValue < lowerIndex)
										{
											eventArgs.Fail = true;
											break;
										}
									}
									break;
								case ("NoOfT2PerSource"):
									if (DataInFunction(BACalculation.SuppFunc.T2, out lowerIndex, out upperIndex))
									{
										if (newValue < upperIndex)
										{
											eventArgs.Fail = true;
											break;
										}
									}
									break;
								default: 
									break;
							}
						}
					}
					break;
				default         :
					break;
			}
		}
		
		/// <summary>
		/// A Value change can rebuild the relation selector's list, but only when the changed count
		/// belongs to currentFunction. An Undefined change skips that step but still marks the
		/// setup as changed.
		/// </summary>
		protected virtual void  NoOfPositions_AfterChange(object sender, ParameterEventArgs e)
		{
			IParameter param = sender as IParameter;
			if (param == null)
			{
				return;
			}

			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (templateModel != null)
					{
						if ((ParameterChange.Value == e.Part))
						{
							switch (param.Name)
							{
								case ("NoOfLevelSources"):
									if (currentFunction == BACalculation.SuppFunc.L1 || currentFunction == BACalculation.SuppFunc.L2 || currentFunction == BACalculation.SuppFunc.L1andL2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								case ("NoOfL1PerSource"):
									// When the function's input uses both channels, an odd
									// per-source count is raised to the next even number, for
									// example 5 becomes 6.
									if ((param.ValueInt32 % 2 != 0) && ChannelUsed.BothChannels == (ChannelUsed)setupParameters["L1Input"].Value)
									{
										param.ValueInt32 += 1;
									}
									if (currentFunction == BACalculation.SuppFunc.L1)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								case ("NoOfL2PerSource"):
									if ((param.ValueInt32 % 2 != 0) && ChannelUsed.BothChannels == (ChannelUsed)setupParameters["L2Input"].Value)
									{
										param.ValueInt32 += 1;
									}
									if (currentFunction == BACalculation.SuppFunc.L2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								case ("NoOfReverbSources"):
									if (currentFunction == BACalculation.SuppFunc.T2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								case ("NoOfT2PerSource"):
									if ((param.ValueInt32 % 2 != 0) && ChannelUsed.BothChannels == (ChannelUsed)setupParameters["T2Input"].Value)
									{
										param.ValueInt32 += 1;
									}
									if (currentFunction == BACalculation.SuppFunc.T2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								default: 
									break;
							}					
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
		/// Like the position-count handler, a flow change rebuilds the relation selector's list
		/// only when the flow belongs to currentFunction: LevelMeasFlow for L1, L2 and L1andL2, and
		/// ReverbMeasFlow for T2.
		/// </summary>
		private void MeasurementFlow_AfterChange(object sender, ParameterEventArgs e)
		{
			IParameter param = sender as IParameter;
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (templateModel != null)
					{
						if ((ParameterChange.Value == e.Part))
						{
							switch (param.Name)
							{
								case ("LevelMeasFlow"):
									if (currentFunction == BACalculation.SuppFunc.L1 || currentFunction == BACalculation.SuppFunc.L2 || currentFunction == BACalculation.SuppFunc.L1andL2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								case ("ReverbMeasFlow"):
									if (currentFunction == BACalculation.SuppFunc.T2)
									{
										((BAModel)templateModel).UpdateRelationSelectorValueDomain();
									}
									break;
								default: 
									break;
							}					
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
		/// Only ReverbAutoSave affects another parameter: TriggerRepeat is enabled when auto save
		/// is on. Excitation_AfterChange also sets TriggerRepeat's Enabled, so whichever handler
		/// runs last decides it.
		/// </summary>
		private void AutoSave_AfterChange(Object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					IParameter param = (IParameter)sender;
					if (param.Name == "ReverbAutoSave")
					{
						bool enabled = ((AutoSave)param.Value == AutoSave.on);
						setupParameters["TriggerRepeat"].Enabled = enabled;
					}
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}
		
		/// <summary>
		/// Every change to TriggerRepeat, whether to its value or its value domain, counts as a
		/// full setup change.
		/// </summary>
		private void TriggerRepeat_AfterChange(object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}
		
		/// <summary>
		/// Changes are ignored while the parameter is disabled. Turning it on enables Floor, and
		/// the results are recalculated before the setup is marked as changed.
		/// </summary>
		private void RubberHammer_AfterChange(Object sender, ParameterEventArgs e)
		{
			IParameter param = sender as IParameter;
			if (param.Enabled)
			{
				switch (e.Part)
				{
					case ParameterChange.Value:
					case ParameterChange.Undefined:
						model.SetupParameters["Floor"].Enabled = (OffOn.on == (OffOn)param.Value);
						ResultCalculations();
						SetupParameterChanged(true);
						break;
					case ParameterChange.ValueDomain:
						SetupParameterChanged(true);
						break;
				}
			}
		}
		
		protected void TriggerLevel_AfterChange(Object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// The level goes to the frontend in hundredths and is truncated by the
						// Int16 cast: 1.5 gives 150 and 1.237 gives 123.
						AdjustTriggerLevel((Int16)(((IParameter)sender).ValueDouble*100));
					}
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		protected void MaxDecayTime_AfterChange(Object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// A maximum of 20 or less switches the decay to automatic: 20 gives
						// automatic, 21 does not. reverberationDecay must already exist whenever
						// measurements are supported.
						AdjustMaxDecayTime(((IParameter)sender).ValueInt32);
						reverberationDecay.Automatic = ((IParameter)sender).ValueInt32 <= 20;
					}
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterNotCriticalChanged(true);
					break;
			}
		}
		
		/// <summary>
		/// The state machine switch between impulse and Leq handling happens between Enter and
		/// Leave. Interrupted noise enables the generator parameters and disables triggering; an
		/// internal generator enables all noise settings, while an external one keeps only
		/// BuildUpTime and EscapeTime. Any other excitation disables the generator parameters and
		/// enables the trigger. For T2 the AUX output and the simulation type follow the
		/// excitation.
		/// </summary>
		protected void Excitation_AfterChange(Object sender, ParameterEventArgs e)
		{
			IParameter param = (IParameter)sender;
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					Enter();
					if (measurementsSupported)
					{
						stateMachine.UseImpulseStateMachine = ((Excitation)param.Value == Excitation.Impulsive);
					}
					Leave();

					if ((Excitation)((IParameter)sender).Value == Excitation.InterruptedNoise)
					{
						if (measurementsSupported && currentFunction == BACalculation.SuppFunc.T2)
						{
							((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2InterruptedNoise;
						}
						setupParameters["GeneratorType"].Enabled = true;
						if ((GeneratorType)setupParameters["GeneratorType"].Value == GeneratorType.Internal)
						{
							setupParameters["NoiseType"].Enabled        = true;
							setupParameters["NoiseLevel"].Enabled       = true;
							setupParameters["BuildUpTime"].Enabled      = true;
							setupParameters["EscapeTime"].Enabled       = true;
							setupParameters["SoundSourceEqualizationType"].Enabled = true;
							setupParameters["NoOfDecays"].Enabled       = true;
							setupParameters["TriggerLevel"].Enabled = false;
							setupParameters["TriggerRepeat"].Enabled = false;
						}
						else
						{
							setupParameters["NoiseType"].Enabled        = false;
							setupParameters["NoiseLevel"].Enabled       = false;
							setupParameters["BuildUpTime"].Enabled      = true;
							setupParameters["EscapeTime"].Enabled       = true;
							setupParameters["SoundSourceEqualizationType"].Enabled = false;
							setupParameters["NoOfDecays"].Enabled       = false;
							setupParameters["TriggerLevel"].Enabled = false;
							setupParameters["TriggerRepeat"].Enabled = false;
						}
						if (currentFunction == BACalculation.SuppFunc.T2)
						{
							setupParameters["AuxOutput"].Value = AUXOutputType.Generator;
						}
					}
					else
					{
						if (measurementsSupported && currentFunction == BACalculation.SuppFunc.T2)
						{
							((SettingsBA)frontend.Settings).SimulationTypeBA = SimulationTypeBA.T2Impulse;
						}
						setupParameters["GeneratorType"].Enabled        = false;
						setupParameters["NoiseType"].Enabled        = false;
						setupParameters["NoiseLevel"].Enabled       = false;
						setupParameters["BuildUpTime"].Enabled      = false;
						setupParameters["EscapeTime"].Enabled       = false;
						setupParameters["SoundSourceEqualizationType"].Enabled = false;
						setupParameters["NoOfDecays"].Enabled       = false;
						setupParameters["TriggerLevel"].Enabled = true;
						setupParameters["TriggerRepeat"].Enabled = true;
						if (currentFunction == BACalculation.SuppFunc.T2)
						{
							setupParameters["AuxOutput"].Value = AUXOutputType.Off;
						}
					}
					if (measurementsSupported)
					{
						// Both values are re-sent on every excitation change; NoOfDecays is read
						// even when it has just been disabled.
						AdjustReverberationMethod((Excitation)((IParameter)sender).Value);
						AdjustNoEnsembleAverages((Int32)setupParameters["NoOfDecays"].Value);
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}
		#endregion eventhandlers	
	} //End Of Class MeasurementMachineBA
} //End Of NameSpace BasicEnv
