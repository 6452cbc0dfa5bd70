/*
 * Part of the SI measurement machine. It detaches the change handlers that the machine has on its
 * system, setup and output parameters. It rebuilds the surface-number and surface-name domains
 * together and reselects a surface. It also turns each output of the simple state machine into
 * frontend commands, a FeedBack value, display-buffer resets and a state for the current surface
 * segment. The Init flag is raised around domain updates and handler calls. The Unlock flag is
 * raised around most frontend commands. After every handled transition, the state machine's
 * current state is published to the MeasurementMachine output parameter.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal partial class MeasurementMachineSI : MeasurementMachineBase
        {
        #region Event handlers for SetupParameters that are common for all measurement machines loaded here

        /// <summary>
        /// This method disconnects all event handlers for SetupParameters common for all measurement machines are handled here
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            // Parameters are looked up by string key, so renaming a parameter means changing its
            // key here as well; Device, AmbientTemperature, AmbientPressure, LengthUnit,
            // TemperatureUnit and the phase corrections come from systemParameters rather than
            // setupParameters.
            systemParameters["Device"].AfterChange -= this.DeviceNameAfterChangeHandler;            
            setupParameters["StopMode"].AfterChange -= this.StopModeAfterChangeHandler;
            setupParameters["StopMode"].BeforeChange -= this.StopModeBeforeChangeHandler;            
            setupParameters["PresetTimespan"].AfterChange -= this.PresetTimespanAfterChangeHandler;
            setupParameters["PresetTimespan"].BeforeChange -= this.PresetTimespanBeforeChangeHandler;
            setupParameters["ExcludedBands"].AfterChange -= this.ExcludedBandsAfterChangeHandler;
            // ExcludedBands and OctExcludedBands share one AfterChange handler, so it is removed
            // from both parameters.
            setupParameters["OctExcludedBands"].AfterChange -= this.ExcludedBandsAfterChangeHandler;
            setupParameters["CPBBandwidth"].AfterChange -= this.CpbBandwidthAfterChangeHandler;
            setupParameters["CPBBandwidth"].BeforeChange -= this.CpbBandwidthBeforeChangeHandler;
            setupParameters["TotalSurfaceType"].AfterChange -= this.TotalSurfaceTypeAfterChangeHandler;
            setupParameters["TotalSurfaceType"].BeforeChange -= this.TotalSurfaceTypeBeforeChangeHandler;
            setupParameters["NumberOfSurfaces"].AfterChange -= this.NumberOfSurfacesAfterChangeHandler;
            setupParameters["NumberOfSurfaces"].BeforeChange -= this.NumberOfSurfacesBeforeChangeHandler;
            setupParameters["Rows"].AfterChange -= this.RowsAfterChangeHandler;
            setupParameters["Rows"].BeforeChange -= this.RowsBeforeChangeHandler;
            setupParameters["Columns"].AfterChange -= this.ColumnsAfterChangeHandler;
            setupParameters["Columns"].BeforeChange -= this.ColumnsBeforeChangeHandler;
            setupParameters["SurfaceImageAnnotation"].AfterChange -= this.SurfaceImageNameAfterChangeHandler;
            setupParameters["SurfaceImageSelection"].AfterChange -= this.SurfaceImageSelectionAfterChangeHandler;
            setupParameters["SurfaceNumber"].AfterChange -= this.SurfaceNumberAfterChangeHandler;
            setupParameters["SurfaceNumber"].BeforeChange -= this.SurfaceNumberBeforeChangeHandler;
            setupParameters["SurfaceName"].AfterChange -= this.SurfaceNameAfterChangeHandler;
            setupParameters["SurfaceHeight"].AfterChange -= this.SurfaceHeightAfterChangeHandler;
            // SurfaceHeight and SurfaceWidth share SurfaceParametersBeforeChangeHandler as their
            // BeforeChange handler.
            setupParameters["SurfaceHeight"].BeforeChange -= this.SurfaceParametersBeforeChangeHandler;
            setupParameters["SurfaceWidth"].AfterChange -= this.SurfaceWidthAfterChangeHandler;
            setupParameters["SurfaceWidth"].BeforeChange -= this.SurfaceParametersBeforeChangeHandler;
            setupParameters["SegmentHeight"].AfterChange -= this.SegmentHeightAfterChangeHandler;
            setupParameters["SegmentHeight"].BeforeChange -= this.SegmentHeightBeforeChangeHandler;
            setupParameters["SegmentWidth"].AfterChange -= this.SegmentWidthAfterChangeHandler;
            setupParameters["SegmentWidth"].BeforeChange -= this.SegmentWidthBeforeChangeHandler;
            setupParameters["DoubleNoOf"].AfterChange -= this.DoubleNoOfAfterChange;
            setupParameters["DoubleNoOf"].BeforeChange -= this.DoubleNoOfBeforeChange;
            setupParameters["SegmentOrder"].AfterChange -= this.SegmentOrderAfterChangeHandler;
            setupParameters["GridCursor"].AfterChange -= this.GridCursorAfterChangeHandler;
            // A newly built ParameterEventHandler still removes the attached one, because delegate
            // equality compares the target object and the method, not the delegate instance.
            setupParameters["SurfaceMeasurementImageBlendMode"].AfterChange -= new ParameterEventHandler(this.SurfaceMeasurementImageBlendModeAfterChangeHandler);
            setupParameters["SurfaceMeasurementImageVisible"].AfterChange -= new ParameterEventHandler(this.SurfaceMeasurementImageVisibleAfterChangeHandler);
            setupParameters["SurfaceResultImageBlendMode"].AfterChange -= new ParameterEventHandler(this.SurfaceResultImageBlendModeAfterChangeHandler);
            setupParameters["SurfaceResultImageVisible"].AfterChange -= new ParameterEventHandler(this.SurfaceResultImageVisibleAfterChangeHandler);
            setupParameters["RangeSetting"].AfterChange -= this.RangeSettingAfterChangeHandler;
            setupParameters["RangeSetting"].BeforeChange -= this.RangeSettingBeforeChangeHandler;
            // The channel 2 keys are the base name followed by Model.ChannelName(TChannels.Ch2),
            // and they use the same range handlers as the unsuffixed RangeSetting parameter.
            setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].AfterChange -= this.RangeSettingAfterChangeHandler;
            setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].BeforeChange -= this.RangeSettingBeforeChangeHandler;            
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].AfterChange -= this.SensitivityAfterChangeHandler;
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].BeforeChange -= this.SensitivityBeforeChangeHandler;
            setupParameters["AuralFeedback"].AfterChange -= this.AuralFeedbackAfterChangeHandler;
            setupParameters["AuralFeedbackGain"].AfterChange -= this.AuralFeedbackGainAfterChangeHandler;
            systemParameters["AmbientTemperature"].AfterChange -= this.AmbientTemperatureAfterChangeHandler;
            systemParameters["AmbientTemperature"].BeforeChange -= this.AmbientTemperatureBeforeChangeHandler;
            systemParameters["AmbientPressure"].AfterChange -= this.AmbientPressureAfterChangeHandler;
            systemParameters["AmbientPressure"].BeforeChange -= this.AmbientPressureBeforeChangeHandler;
            setupParameters["Spacer"].AfterChange -= this.SpacerAfterChangeHandler;
            setupParameters["Spacer"].BeforeChange -= this.SpacerBeforeChangeHandler;
            systemParameters["LengthUnit"].AfterChange -= this.LengthUnitAfterChangeHandler;
            systemParameters["TemperatureUnit"].AfterChange -= this.TemperatureUnitAfterChangeHandler;                        
            setupParameters["Grade"].AfterChange -= this.GradeAfterChangeHandler;
            setupParameters["TVShortAvgTime"].AfterChange -= this.TVShortAvgTimeAfterChangeHandler;            
            setupParameters["SITask"].AfterChange -= this.SITaskAfterChangeHandler;
            setupParameters["SITask"].BeforeChange -= this.SITaskBeforeChangeHandler;
            setupParameters["Standard"].AfterChange -= this.SIStandardAfterChangeHandler;
            setupParameters["Standard"].BeforeChange -= this.SIStandardBeforeChangeHandler;
            // The phase-correction keys carry the channel 1 name suffix, and both parameters share
            // DefaultBeforeChangeHandler for their before-change step.
            systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(Hardware.TChannels.Ch1)].AfterChange -= AcousticPhaseCorrectionHFAfterChangeHandler;
            systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(Hardware.TChannels.Ch1)].BeforeChange -= DefaultBeforeChangeHandler;
            systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(Hardware.TChannels.Ch1)].AfterChange -= AcousticPhaseCorrectionLFAfterChangeHandler;
            systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(Hardware.TChannels.Ch1)].BeforeChange -= DefaultBeforeChangeHandler;
            // FullScaleLevel is the only output parameter detached here.
            outputParameters["FullScaleLevel"].AfterChange -= this.FullScaleLevelAfterChangeHandler;
            setupParameters["PeakFreqWeight"].AfterChange -= this.PeakFreqWeightAfterChangeHandler;
            setupParameters["PeakFreqWeight"].BeforeChange -= this.PeakFreqWeightBeforeChangeHandler;
        }

        /// <summary>
        /// This method updates the surface names and the surface number when the SI standard changes
        /// </summary>
        /// <param name="names">Names of the surfaces</param>
        /// <param name="noOfSurfaces">Number of surfaces</param>
        /// <param name="currentSurface">The surface to select</param>
        private void UpdateNameAndNumberDomain(object[] names, int noOfSurfaces, int currentSurface)
        {
            // The names array must match the surface count, and the chosen surface is 1-based and
            // must fall within that count. For example, 3 names, 3 surfaces and surface 2 pass,
            // while surface 0 or 4 or a 2-element array throws.
            if (names.Length == noOfSurfaces && currentSurface > 0 && currentSurface <= noOfSurfaces)
            {
                // Init is saved and forced to true while the number-of-surfaces domain is rebuilt
                // on the template model, and then restored to its earlier value.
                bool temp = Init;
                Init = true;
                ((SIModel)templateModel).UpdateNumberOfSurfacesDomain(noOfSurfaces);
                Init = temp;
                // The new names are written into the explicit list that is the first element of
                // the SurfaceNames value domain, so one name is listed per surface.
                IParameter parSurfaceNames = this.model.SetupParameters["SurfaceNames"];
                ((IValueDomainExplicitList)parSurfaceNames.ValueDomain.Elements[0]).ListValues = names;
                IParameter parSurface = this.model.SetupParameters["SurfaceNumber"];
                // Assigning a different surface number goes through the normal value change. When
                // the number is unchanged, the same refresh is forced by calling
                // SurfaceNumberAfterChangeHandler directly.
                if(currentSurface != parSurface.ValueInt32)
                {
                  parSurface.ValueInt32 = currentSurface;
                }
                else
                {
                  // The direct handler call runs with Init raised, as with the domain update
                  // above, and Init is then put back.
                  Init = true;
                  this.SurfaceNumberAfterChangeHandler(parSurface, new ParameterEventArgs(ParameterChange.Value));
                  Init = temp;
                }
               
            }
            else
            {
                // The surface count or surface index does not agree with the names supplied, so no
                // domain or selection is changed.
                throw new InvalidDataException("Mismatch on change of SI Standard.");
            }
        }
        #endregion SetupParameters event handlers for all measurement machines loaded here

        /// <summary>
        /// Updates the measurement according to the output of the simple SI state machine
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected  void UpdateStateSimple(object o, SIStateMachine.TransitionArgsBase args)
        {
            // The args must be SISimpleStateMachine.TransitionArgs, otherwise the cast throws.
            // Every output must be handled below, because unknown outputs reach the default branch
            // and throw.
            SISimpleStateMachine.StateOutputs stateOut = ((SISimpleStateMachine.TransitionArgs)args).stateOutputs;
            switch (stateOut)
            {
                case SISimpleStateMachine.StateOutputs.NoFunction:
                    outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    break;
                // The average-data flag is cleared, and the frontend is paused (with Unlock
                // raised) and then reset, so a new measurement starts from empty.
                case SISimpleStateMachine.StateOutputs.Start:
                    setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;
                    frontend.Reset();
                    break;
                case SISimpleStateMachine.StateOutputs.StartAfterInternalCalib:
                    outputParameters["FeedBack"].Value = FeedBack.Start;
                    UpdateResidualPIIndex(); // used for calculation of mediumSPLdBABalanced when pressure balancing (current calibration, difference noreficalibrationsincestart - noselficalibrationssincestart)
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    break;
                case SISimpleStateMachine.StateOutputs.Pause:
                    outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.Paused;
                    }
                    break;
                // The frontend is paused before it is stopped, both under Unlock. The fast, slow
                // and instantaneous display buffers are then reset, and the current segment goes
                // back to None.
                case SISimpleStateMachine.StateOutputs.PauseStop:
                    Unlock = true;
                    frontend.Pause();
                    frontend.Stop();
                    Unlock = false;
                    fastDisplayBuffer.ResetParameters();
                    slowDisplayBuffer.ResetParameters();
                    instDisplayBuffer.ResetParameters();
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.None;
                    }
                    break;
                case SISimpleStateMachine.StateOutputs.PauseStore:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;
                    break;
                // The slow display buffer's elapsed time chooses the frontend command. At 0
                // nothing has accumulated, so the frontend is started fresh with FeedBack.Start.
                // At any other value it is continued and FeedBack is set to Reset.
                case SISimpleStateMachine.StateOutputs.Continue:
                    setupParameters["SIAverageDataAvailable"].ValueBoolean = true;
                    if (slowDisplayBuffer.ElapsedTime == 0)
                    {
                        UpdateResidualPIIndex(); // used for calculation of mediumSPLdBABalanced when pressure balancing (current calibration, difference noreficalibrationsincestart - noselficalibrationssincestart). Used during measurement start and after reset from stop
                        outputParameters["FeedBack"].Value = FeedBack.Start;
                        
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Reset;
                       
                        Unlock = true;
                        frontend.Continue();
                        Unlock = false;
                    }
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.Running;
                    }
                    break;
                // Same as PauseStop but without the preceding pause: stop, reset all three display
                // buffers, and clear the segment state.
                case SISimpleStateMachine.StateOutputs.Stop:
                    Unlock = true;
                    frontend.Stop();
                    Unlock = false;
                    fastDisplayBuffer.ResetParameters();
                    slowDisplayBuffer.ResetParameters();
                    instDisplayBuffer.ResetParameters();
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.None;
                    }
                    break;
                // Clears the average-data flag, returns PeakFreqWeight to Z and resets the
                // frontend, leaving the current segment at None.
                case SISimpleStateMachine.StateOutputs.Reset:
                    setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
                    outputParameters["FeedBack"].Value = FeedBack.Reset;

                    // Reset frequency weighting to Z:
                    setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;

                    frontend.Reset();
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.None;
                    }
                    break;
                // Refreshes the residual index, then pauses, resets and restarts the frontend in
                // that order, with Unlock raised around the pause and the start.
                case SISimpleStateMachine.StateOutputs.ResetStart:
                    UpdateResidualPIIndex(); // used for calculation of mediumSPLdBABalanced when pressure balancing (current calibration, difference noreficalibrationsincestart - noselficalibrationssincestart)

                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;

                    frontend.Reset();
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    break;
                // Unlike ResetStart, there is no pause before the reset. The average-data flag is
                // set to true and the segment is marked Running.
                case SISimpleStateMachine.StateOutputs.ResetStartFromStored:
                    UpdateResidualPIIndex(); // used for calculation of mediumSPLdBABalanced when pressure balancing (current calibration, difference noreficalibrationsincestart - noselficalibrationssincestart)

                    setupParameters["SIAverageDataAvailable"].ValueBoolean = true;
                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    
                    frontend.Reset();
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                      this.TotalSurface.CurrentSurface.State = SegmentState.Running;
                    }
                    break;
                // After the back-erase, the slow buffer's elapsed time decides what remains. At 0
                // the average data is flagged unavailable and the segment returns to None. Any
                // other value keeps the segment Paused.
                case SISimpleStateMachine.StateOutputs.BackErase:
                    outputParameters["FeedBack"].Value = FeedBack.BackEraseSI;
                    frontend.BackErase();
                    if (slowDisplayBuffer.ElapsedTime == 0)
                    {
                        setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
                    }
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                        if (slowDisplayBuffer.ElapsedTime != 0)
                        {
                            this.TotalSurface.CurrentSurface.State = SegmentState.Paused;
                        }
                        else
                        {
                            this.TotalSurface.CurrentSurface.State = SegmentState.None;
                        }
                    }
                    break;
                // Same as BackErase, but the frontend is paused under Unlock before erasing.
                case SISimpleStateMachine.StateOutputs.PauseBackErase:
                    outputParameters["FeedBack"].Value = FeedBack.PauseBackEraseSI;
                    Unlock = true;
                    frontend.Pause();
                    Unlock = false;
                    frontend.BackErase();
                    if (slowDisplayBuffer.ElapsedTime == 0)
                    {
                        setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
                    }
                    if (this.TotalSurface.CurrentSurface != null)
                    {
                        if (slowDisplayBuffer.ElapsedTime != 0)
                        {
                            this.TotalSurface.CurrentSurface.State = SegmentState.Paused;
                        }
                        else
                        {
                            this.TotalSurface.CurrentSurface.State = SegmentState.None;
                        }
                    }
                    break;
                // PresetPause only changes FeedBack, and PresetTimeReached changes nothing here
                // apart from the state published after the switch.
                case SISimpleStateMachine.StateOutputs.PresetPause:
                    outputParameters["FeedBack"].Value = FeedBack.PresetPause;
                    break;
                case SISimpleStateMachine.StateOutputs.PresetTimeReached:
                    break;
                case SISimpleStateMachine.StateOutputs.PresetTimeReachedStore:
                    // StartThreadStore handles the store when the preset time is reached with
                    // storing.
                    StartThreadStore();
                    break;
                // A frontend buffer overrun only sets FeedBack to ResetStart here.
                case SISimpleStateMachine.StateOutputs.BufferOverrunInFrontend:
                    outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                    break;
                // Storing from the paused state clears the average-data flag and sets FeedBack to
                // Continue, with no frontend call.
                case SISimpleStateMachine.StateOutputs.StoreMeasFromPaused:
                    setupParameters["SIAverageDataAvailable"].ValueBoolean = false;

                    outputParameters["FeedBack"].Value = FeedBack.Continue;

                    break;
                // When the disk is removed while stored or paused, a frontend reset under Unlock
                // is enough.
                case SISimpleStateMachine.StateOutputs.DiskRemovedFromStored:
                case SISimpleStateMachine.StateOutputs.DiskRemovedFromPaused:
                    Unlock = true;
                    frontend.Reset(); // This also cause the measureDataManager to stop generating output.
                    Unlock = false;
                    break;
                // When the disk is removed while running, the frontend is paused first and then
                // reset.
                case SISimpleStateMachine.StateOutputs.DiskRemovedFromRunning:
                    Unlock = true;
                    frontend.Pause(); // Added with pause to avoid overload on the event - end detector
                    frontend.Reset();
                    Unlock = false;
                    break;
                // The average-data flag is cleared and the input gain on both channels is set to
                // 30 before the frontend restarts.
                case SISimpleStateMachine.StateOutputs.Autorange:
                  setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
                    // Set the input gain and start the frontend
                    foreach (TChannels channel in new TChannels[] { TChannels.Ch1, TChannels.Ch2 })
                    {
                        frontend.Settings.SetInputgain(channel, 30);
                    }
                    Unlock = true;
                    // The frontend is paused only if it is not already paused, and then started.
                    // The autoranger is triggered only after Unlock is lowered again.
                    if (frontend.IsPaused == false)
                    { // Since this branch may be entered even if the detector end is paused. Occurs when pressing autorange in ~pressure clipped event.
                        frontend.Pause();
                    }
                    frontend.Start();
                    Unlock = false;
                    siAutoranger.StartAutorange = true;
                    break;
                case SISimpleStateMachine.StateOutputs.AutorangeDone:
                    // Once autoranging is done, ThreadFrontendPauseReset is called and nothing
                    // else happens here.
                    ThreadFrontendPauseReset();
                    break;                
                default:
                    // This branch throws before the MeasurementMachine parameter is updated, so an
                    // unknown output leaves the published state unchanged.
                    throw new Exception("Unknown output from measurement state machine:" + stateOut.ToString());
            }
            // Regardless of the reason for going to the new state, the corresponding parameter must be made known to the user.
            outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
        }      
      }
    }
