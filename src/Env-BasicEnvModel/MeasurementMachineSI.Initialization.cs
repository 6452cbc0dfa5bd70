/*
 * Sets up the sound-intensity measurement machine and drives pausing and continuing of a
 * measurement. Initialize creates the function blocks and the three display buffers, builds their
 * measurement outputs, wires the front end's outputs into the block inputs, and starts the front
 * end and a windscreen-detect thread. It then attaches parameter change handlers and assigns
 * default setup values before handing over to the base class. CreateSetMeasurementOutputs rebuilds
 * the output arrays and relocalizes the fast outputs, and it can run again later. PauseContinue
 * and MeasPause move the shared state machine between Enter and Leave, while
 * DoubleNoOfBeforeChange can veto doubling the segment grid.
 */
using System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics;
using System.Threading;
using System.Resources;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

using App2270 = PRIROLOR.BasicEnv.Application.BasicEnv;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region MeasurementMachineSI
    internal partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region DoubleNoOfBeforeChangeHandler
        /// <summary>
        /// Before-change handler for DoubleNoOf that vetoes a change by setting eventArgs.Fail.
        /// Under the ANSIs12_2 standard, when ChangingSurfaceSurface is false, the change goes
        /// through only if four things hold: the user confirms a setup change, twin surface 0 has
        /// no segment recordings, and the doubled row or column count stays within 14. Every other
        /// case runs ActionsBeforeChange and lets the value through.
        /// </summary>
        protected virtual void DoubleNoOfBeforeChange(Object sender,
            ParameterBeforeChangeEventArgs eventArgs)
        {
            // A sender that is not a parameter is ignored, and the change is not failed.
            IParameter doubleNoOf = sender as IParameter;
            if (doubleNoOf == null)
                return;

            // Only the value part is checked; changes to other parts pass without
            // ActionsBeforeChange running.
            if (eventArgs.Part != ParameterChange.Value)
                return;

            if ((SIStandard)setupParameters["Standard"].Value == SIStandard.ANSIs12_2 &&
                !model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
            {
                // This default message covers both a declined confirmation and a surface that
                // already has recordings; only the too-many-columns and too-many-rows cases
                // replace it.
                string message = model.Localization.GetString("GUI.Warning.SegmentsMeasured");

                // If the confirmation is declined, control falls through to the warning and Fail
                // below with the SegmentsMeasured message.
                if (ConfirmChange(ConfirmedChange.Setup))
                {
                    IANSISurfaceManager surface =
                        TotalSurface.TwinSurface(0);

                    // A twin surface with one or more segment recordings keeps the default message
                    // and is refused.
                    if (surface.SegmentRecordings <= 0)
                    {
                        DoubleWhat doubleWhat = (DoubleWhat)eventArgs.NewValue;
                        ISurfaceManager outerSurface = surface;

                        int surfaceNumber = surface.SurfaceNumber;
                        // For an even surface number the size limit is checked against the current
                        // surface; for an odd one it is checked against twin surface 0 itself.
                        if (surfaceNumber % 2 == 0)
                            outerSurface = TotalSurface.CurrentSurface;

                        // The doubled count must not exceed 14. For example, 7 columns doubles to
                        // 14, and since 14 < 14 is false the change is allowed; 8 columns doubles
                        // to 16 and is refused with TooManyCols.
                        if (doubleWhat == DoubleWhat.Columns &&
                            14 < 2 * outerSurface.Columns)
                        {
                            message = model.Localization.GetString("GUI.Warning.TooManyCols");
                        }
                        else if (doubleWhat == DoubleWhat.Rows &&
                            14 < 2 * outerSurface.Rows)
                        {
                            message = model.Localization.GetString("GUI.Warning.TooManyRows");
                        }
                        else
                        {// command ok
                            // The accepted path does the same work as the non-ANSI path and
                            // returns before the warning, so Fail stays unset.
                            ActionsBeforeChange();
                            return;
                        }
                    }
                }

                // Every refused path ends here: the user sees a warning, and Fail rejects the new
                // DoubleNoOf value.
                model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Warning);
                eventArgs.Fail = true;
                return;
            }

            // Reached for other standards, or under ANSIs12_2 while ChangingSurfaceSurface is
            // true.
            ActionsBeforeChange();
        }
        #endregion

        #region SI Pause function
        /*****************************************************************************
        * Description:	Pauses or continues the measurement.
        * Precondition:	ErrorFree() (Implicit) .
        * Postcondition: None.
        *****************************************************************************/
        public override void PauseContinue()
        {
            // The check that a probe pair is selected comes before Enter, so this early return
            // needs no Leave.
            IPersistentDataTransducer transducerLeft = model.GetCurrentTransducer(TChannels.Ch1);
            IPersistentDataTransducer transducerRight = model.GetCurrentTransducer(TChannels.Ch2);
            if (!Model.IsProbe(transducerLeft, transducerRight))
            {
                model.QueryUser(model.Localization.GetString("GUI.SelectMicrophonePairBeforeStartMeasurement"),
                   PopUpButtons.Ok, PopUpSeverity.Information);
                return;
            }

            // The trace label is chosen from the running state before the transition, so it names
            // the action about to happen.
            if (traceParameterUsage.TraceInfo)
            {
                TraceOutputParameterUsage(
                    stateMachine.Running ? "Pausing" : "Continuing"
                    );
            }

            // Every path after Enter reaches Leave, the early returns of the start checks below too.
            Enter();
            // The start checks run only when the measurement is not running; pausing a running
            // measurement skips them.
            if (!stateMachine.Running)
            {
                if (!lC.Valid()) { Leave(); return; }
                if (!SpeedTestResult()) { Leave(); return; }
                if (!setupParamValidation.Validate()) { Leave(); return; }

                // An elapsed time of zero on the slow buffer marks a measurement that has not yet
                // accumulated data, and only then is the post-processing resume update called with
                // false.
                if (slowDisplayBuffer.ElapsedTime == 0)
                    templateModel.PostProcessingResumeUpdate(false);
                // When no template is current, SaveTemplate is executed before the transition
                // starts the measurement.
                if (model.CurrentTemplate == null)
                {
                    model.Commands["SaveTemplate"].Execute();
                }
            }
            // The same PauseContinue transition either pauses or continues, depending on the state
            // machine's current state.
            stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);

            Leave();
        }
        #endregion

        #region SI MeasurementMachine Member functions
        /// <summary>
        /// Pauses only. The guard on RunningAndCanStore keeps the toggling PauseContinue transition
        /// from resuming a measurement that is already paused.
        /// </summary>
        public void MeasPause()
        {
            Enter();
            if (stateMachine.RunningAndCanStore)
            {
                stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            }
            Leave();
        }
        #endregion

        #region SI CreateSetMeasurementOutputs
        // CreateSetMeasurementOutputs is called to re-localiza fast signal and run time outputs
        // which are dependend on the localized post-fix values from the branding chapter
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            // Each display buffer type builds its own output list from the shared
            // outputParameters, and the list is turned into a typed array. The arrays are kept in
            // fields so that buffers created later can receive them.
            fastMeasurementOutputs =
                (MeasurementOutput[])SIFastDisplayBuffer.CreateMeasurementOutputs(
                outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            slowMeasurementOutputs =
                (MeasurementOutput[])SILeqDisplayBuffer.CreateMeasurementOutputs(
                outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            instMeasurementOutputs =
               (MeasurementOutput[])SIInstDisplayBuffer.CreateMeasurementOutputs(
               outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            // The null checks let this method run before the buffers exist. Initialize creates the
            // buffers first and then calls this method, so on that path all three buffers receive
            // their arrays.
            if (slowDisplayBuffer != null)
                slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;

            if (fastDisplayBuffer != null)
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;

            if (instDisplayBuffer != null)
                instDisplayBuffer.MeasurementOutputs = instMeasurementOutputs;

            if (measurementsSupported)
            {
                BroadBandFreqWeight frequencyWeights = frontend.Settings.BroadBandFreqWeight;
            }

            // Localize
            int length = fastMeasurementOutputs.Length;
            // Only the fast outputs are relocalized; the slow and inst arrays keep whatever
            // localization they were created with.
            for (int n = 0; n < length; n++)
            {
                MeasurementOutput output = fastMeasurementOutputs[n];
                string name = output.Parameter.Name;
                // The two LCZF(100ms) parameters are localized under per-channel names. For
                // example, "LCZF(100ms)-Ch2" becomes "LCZF-Ch2", and every other parameter keeps
                // its own name.
                if (name == "LCZF(100ms)")
                    name = "LCZF-Ch1";
                if (name == "LCZF(100ms)-Ch2")
                    name = "LCZF-Ch2";


                // The old auto-localization is removed under the previous BaseLocalName before
                // that name is overwritten, since the removal looks it up by the old name.
                // Repeated calls therefore don't pile up registrations.
                model.Localization.RemoveAutoLocalization(output.Parameter,
                    ((BasicEnvUserObject)((UserObject)output.Parameter.UserObject).SpecificUserObject).BaseLocalName);

                ((BasicEnvUserObject)((UserObject)output.Parameter.UserObject).SpecificUserObject).BaseLocalName = name;

                model.Localization.Localize(output.Parameter, name);
            }
        }
        #endregion

        #region SI Initialize
        /*****************************************************************************
        * Description:	Creates all functions blocks, Fast Signal Outputs and Run time
        *				Outputs for the currently selected Standard.
        * Precondition:	None.
        * Postcondition: !ErrorActive.
        *****************************************************************************/
        public override void Initialize(bool createFunctionBlocks)
        {
            // When measurements are not supported, or createFunctionBlocks is false, no blocks are
            // created or wired. Only the parameter events, the defaults and the base
            // initialization run.
            if (measurementsSupported)
            {
                if (createFunctionBlocks)
                {
                    InitializeSerialPorts();

                    // no inputs
                    siInstantaneous = new SIInstantaneous(this);
                    // These blocks take their inputs through the property assignments further
                    // down, not through their constructors.
                    siLeqAverager = new SIAverager(this);
                    siTemporalVariability = new SITemporalVariability(this, model);
                    siScanAverager = new SIScanAverager(this);
                    siAutoranger = new SIAutoranger(this, frontend, model);
                    siAuralFeedbackMeasurement = new SIAuralFeedbackMeasurement(this, frontend);
                    siAuralFeedbackCompass = new SIAuralFeedbackCompass(this, frontend, model);
                    // Display Buffers
                    siCalibration = new SICalibration(model, frontend);
                    // The buffers are created before CreateSetMeasurementOutputs(true), so its
                    // null checks pass and each buffer gets its output array right away.
                    fastDisplayBuffer = new SIFastDisplayBuffer(
                        this, model, outputParameters);

                    slowDisplayBuffer = new SILeqDisplayBuffer(
                        this, model, frontend, outputParameters, templateModel);

                    instDisplayBuffer = new SIInstDisplayBuffer(
                        this, model, frontend, outputParameters, templateModel);

                    CreateSetMeasurementOutputs(true);

                    #region Outputs2Block Connections
                    // These casts require the SI-specific front end outputs and buffer types; any
                    // other type throws InvalidCastException here.
                    OutputsSI outputs = (OutputsSI)frontend.Outputs;
                    SIFastDisplayBuffer fastDisplay = (SIFastDisplayBuffer)fastDisplayBuffer;
                    SILeqDisplayBuffer leqDisplay = (SILeqDisplayBuffer)slowDisplayBuffer;
                    SIInstDisplayBuffer instDisplay = (SIInstDisplayBuffer)instDisplayBuffer;

                    // The instantaneous block reads pressure, intensity and intensity-sign
                    // spectra, plus peak level, from the front end.
                    siInstantaneous.PressureCpbInstInput = outputs.PressureInstOutput;
                    siInstantaneous.IntensityCpbInstInput = outputs.IntensityInstOutput;
                    siInstantaneous.DirectionCpbInstInput = outputs.IntensityInstSignOutput;
                    siInstantaneous.LpkInput = outputs.LpkOutput;

                    // Overload percent is taken from index 1, the second channel's entry, and only
                    // that entry is wired.
                    siLeqAverager.PressureCpbLeqInput = outputs.PressureLeqOutput;
                    siLeqAverager.IntensityCpbLeqInput = outputs.IntensityLeqOutput;
                    siLeqAverager.DirectionCpbLeqInput = outputs.IntensityLeqSignOutput;
                    siLeqAverager.OverloadPercentInput = outputs.OverloadPercentOutput[1]; // Empire OverloadPercent on channel 2 is used as input for all other channels
                    siLeqAverager.OverloadInput = outputs.OverloadOutput;
                    siLeqAverager.LpkInput = outputs.LpkOutput;

                    siTemporalVariability.IntensityCpbLeqInput = outputs.IntensityLeqOutput;
                    // The scan averager reads the leq averager's outputs, so siLeqAverager must be
                    // created before this assignment.
                    siScanAverager.SIAveragerInputs = siLeqAverager.Outputs;

                    siAutoranger.OverloadInput = outputs.OverloadOutput;
                    siAutoranger.LpkInput = outputs.LpkOutput;

                    siAuralFeedbackMeasurement.OverloadInput = outputs.OverloadOutput;

                    //									 fastSignalOutputs[0], short time averaging Inst values for bar graphs only
                    fastDisplay.SIInstantaneousInputs = siInstantaneous.Outputs;
                    // Index 0 of LInstOutput feeds channel 1 and index 1 feeds channel 2; the inst
                    // buffer below is wired the same way.
                    fastDisplay.LInstBarGraphInputCh1 = outputs.LInstOutput[0];
                    fastDisplay.LInstBarGraphInputCh2 = outputs.LInstOutput[1];

                    //									 leqSignalOutputs[0], long term averaging (Leq,PI, II, etc)
                    leqDisplay.SIAveragerInputs = siLeqAverager.Outputs;
                    leqDisplay.SICalibrationInputs = siCalibration.Outputs;
                    leqDisplay.SIScanAveragerInputs = siScanAverager.Outputs;
                    leqDisplay.TimeRemainingInput = outputs.TimeRemainingOutput;

                    //									 leqSignalOutputs[0], short time averaging Inst values for bar graphs and running spectrum
                    instDisplay.LInstBarGraphInputCh1 = outputs.LInstOutput[0];
                    instDisplay.LInstBarGraphInputCh2 = outputs.LInstOutput[1];
                    instDisplay.SIInstantaneousInputs = siInstantaneous.Outputs;
                    instDisplay.OverloadInput = outputs.OverloadOutput;
                    instDisplay.GpsDataInputs = gpsData.Outputs;

                    //									 Calibration Filterbank
                    siCalibration.PressureCpbInput = outputs.PressureLeqOutput;
                    siCalibration.IntensityCpbInput = outputs.IntensityLeqOutput;
                    siCalibration.DirectionCpbInput = outputs.IntensityLeqSignOutput;
                    siCalibration.Leq100msInput = outputs.CalibrationLeq100msOutput;
                    siCalibration.SyncInfoInput = outputs.SyncInfoOutput[1]; // Empire SyncInfo on channel 2 is make sense for all channels
                    siCalibration.SIAveragerInputs = siLeqAverager.Outputs;
                    #endregion Outputs2Block Connections

                    // The front end is initialized only after every block input has been
                    // connected.
                    frontend.Initialize();

                    if (measurementsSupported)
                    {
                        // The running flag is set before Start, so it is already true when the
                        // thread body begins.
                        windScreenAutoDetectRunning = true;
                        windScreenAutoDetectThread =
                            new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(WindScreenAutoDetectThread));
                        windScreenAutoDetectThread.Name = "Windscreen Detect(1)";
                        windScreenAutoDetectThread.Start();
                        windScreenAutoDetectThread.SetThreadQuantum(0);
                    }
                }
            }

            // The handlers are attached before the defaults are assigned, so any change events
            // raised by those assignments reach them. The bandwidth call below then runs the
            // handler directly, with the setup value as sender.
            InitializeSISetupParameterEvents();
            InitializeSISetupParameter();
            // The front end follows the setup's bandwidth, as after a change of it.
            CpbBandwidthAfterChangeHandler(setupParameters["CPBBandwidth"], new ParameterEventArgs(ParameterChange.Value));
            InitializeSIOutputParameterEvents();
            InitializeSIOutputParameter();
            // The base initialization runs with false, so it does not create function blocks
            // again.
            base.Initialize(false);
        }
        #endregion  //SI Initialize

        #region SI_Adjusting
        /// <summary>
        /// Replaces the AuxOutput choices with five SI-specific values and relocalizes the
        /// parameter so its display texts follow the new list. The cast requires the first
        /// value-domain element to be an explicit list.
        /// </summary>
        protected override void AdjustAuxoutputSetupParameters()
        {
            IParameter auxOutput = setupParameters["AuxOutput"];
            IValueDomainExplicitList vd =
               (IValueDomainExplicitList)auxOutput.ValueDomain.Elements[0];
            vd.ListValues = new object[]{AUXOutputType.Off,
                                                          AUXOutputType.IntensityAWeighted,
                                                          AUXOutputType.IntensityCWeighted,
                                                          AUXOutputType.Generator,
                                                          AUXOutputType.IntensityZWeighted
                                                     };
            model.Localization.Localize(auxOutput, auxOutput.Name);
        }
        #endregion //SI_Ajusting

        #region SI Initialize events
        /*****************************************************************************
         * Description: Installs event handlers for all setup parameters.
         * Precondition: setupparameters defined..
         * Postcondition: None.
         *****************************************************************************/
        public void InitializeSISetupParameterEvents()
        {
            // Device and the ambient and unit parameters live in systemParameters, and their
            // handlers are attached here together with the setup ones.
            systemParameters["Device"].AfterChange +=
                new ParameterEventHandler(DeviceNameAfterChangeHandler);

            setupParameters["StopMode"].AfterChange +=
                new ParameterEventHandler(StopModeAfterChangeHandler);
            setupParameters["StopMode"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(StopModeBeforeChangeHandler);

            setupParameters["PresetTimespan"].AfterChange +=
                new ParameterEventHandler(PresetTimespanAfterChangeHandler);
            setupParameters["PresetTimespan"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(PresetTimespanBeforeChangeHandler);

            setupParameters["CPBBandwidth"].AfterChange +=
                new ParameterEventHandler(CpbBandwidthAfterChangeHandler);
            setupParameters["CPBBandwidth"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(CpbBandwidthBeforeChangeHandler);

            setupParameters["TotalSurfaceType"].AfterChange +=
                new ParameterEventHandler(TotalSurfaceTypeAfterChangeHandler);
            setupParameters["TotalSurfaceType"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(TotalSurfaceTypeBeforeChangeHandler);

            setupParameters["NumberOfSurfaces"].AfterChange +=
                new ParameterEventHandler(NumberOfSurfacesAfterChangeHandler);
            setupParameters["NumberOfSurfaces"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(NumberOfSurfacesBeforeChangeHandler);

            setupParameters["Rows"].AfterChange +=
                new ParameterEventHandler(RowsAfterChangeHandler);
            setupParameters["Rows"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(RowsBeforeChangeHandler);

            setupParameters["Columns"].AfterChange +=
                new ParameterEventHandler(ColumnsAfterChangeHandler);
            setupParameters["Columns"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(ColumnsBeforeChangeHandler);

            setupParameters["SurfaceImageAnnotation"].AfterChange +=
                new ParameterEventHandler(SurfaceImageNameAfterChangeHandler);

            setupParameters["SurfaceImageSelection"].AfterChange +=
                new ParameterEventHandler(SurfaceImageSelectionAfterChangeHandler);

            setupParameters["SurfaceNumber"].AfterChange +=
                new ParameterEventHandler(SurfaceNumberAfterChangeHandler);
            setupParameters["SurfaceNumber"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SurfaceNumberBeforeChangeHandler);

            setupParameters["SurfaceName"].AfterChange +=
                new ParameterEventHandler(SurfaceNameAfterChangeHandler);

            setupParameters["SurfaceHeight"].AfterChange +=
                new ParameterEventHandler(SurfaceHeightAfterChangeHandler);
            // SurfaceHeight and SurfaceWidth share a single before-change handler, while each has
            // its own after-change handler.
            setupParameters["SurfaceHeight"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SurfaceParametersBeforeChangeHandler);

            setupParameters["SurfaceWidth"].AfterChange +=
                new ParameterEventHandler(SurfaceWidthAfterChangeHandler);
            setupParameters["SurfaceWidth"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SurfaceParametersBeforeChangeHandler);

            setupParameters["SegmentHeight"].AfterChange +=
                new ParameterEventHandler(SegmentHeightAfterChangeHandler);
            setupParameters["SegmentHeight"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SegmentHeightBeforeChangeHandler);
            setupParameters["SegmentWidth"].AfterChange +=
                new ParameterEventHandler(SegmentWidthAfterChangeHandler);
            setupParameters["SegmentWidth"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SegmentWidthBeforeChangeHandler);

            setupParameters["DoubleNoOf"].AfterChange +=
                new ParameterEventHandler(DoubleNoOfAfterChange);
            setupParameters["DoubleNoOf"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(DoubleNoOfBeforeChange);

            setupParameters["SegmentOrder"].AfterChange +=
                new ParameterEventHandler(SegmentOrderAfterChangeHandler);

            setupParameters["GridCursor"].AfterChange +=
                new ParameterEventHandler(GridCursorAfterChangeHandler);

            setupParameters["SurfaceMeasurementImageBlendMode"].AfterChange +=
                new ParameterEventHandler(SurfaceMeasurementImageBlendModeAfterChangeHandler);
            setupParameters["SurfaceMeasurementImageVisible"].AfterChange +=
                new ParameterEventHandler(SurfaceMeasurementImageVisibleAfterChangeHandler);
            setupParameters["SurfaceResultImageBlendMode"].AfterChange +=
                new ParameterEventHandler(SurfaceResultImageBlendModeAfterChangeHandler);
            setupParameters["SurfaceResultImageVisible"].AfterChange +=
                new ParameterEventHandler(SurfaceResultImageVisibleAfterChangeHandler);

            setupParameters["RangeSetting"].AfterChange +=
                new ParameterEventHandler(RangeSettingAfterChangeHandler);
            setupParameters["RangeSetting"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(RangeSettingBeforeChangeHandler);

            // The channel-2 RangeSetting shares both handlers with the plain RangeSetting, so
            // those handlers have to tell the channels apart by sender.
            setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(RangeSettingAfterChangeHandler);
            setupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].BeforeChange +=
                new ParameterBeforeChangeEventHandler(RangeSettingBeforeChangeHandler);
            // The right channel (the probe's second microphone) hands its sensitivity to the front
            // end as the left one does.
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].AfterChange +=
                new ParameterEventHandler(SensitivityAfterChangeHandler);
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);

            setupParameters["AuralFeedback"].AfterChange +=
                new ParameterEventHandler(AuralFeedbackAfterChangeHandler);
            setupParameters["AuralFeedbackGain"].AfterChange +=
                new ParameterEventHandler(AuralFeedbackGainAfterChangeHandler);

            systemParameters["AmbientTemperature"].AfterChange +=
                new ParameterEventHandler(AmbientTemperatureAfterChangeHandler);
            systemParameters["AmbientTemperature"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(AmbientTemperatureBeforeChangeHandler);

            systemParameters["AmbientPressure"].AfterChange +=
                new ParameterEventHandler(AmbientPressureAfterChangeHandler);
            systemParameters["AmbientPressure"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(AmbientPressureBeforeChangeHandler);

            setupParameters["Spacer"].AfterChange +=
                new ParameterEventHandler(SpacerAfterChangeHandler);
            setupParameters["Spacer"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SpacerBeforeChangeHandler);

            systemParameters["LengthUnit"].AfterChange +=
                new ParameterEventHandler(LengthUnitAfterChangeHandler);
            systemParameters["TemperatureUnit"].AfterChange +=
                new ParameterEventHandler(TemperatureUnitAfterChangeHandler);

            setupParameters["Grade"].AfterChange +=
                new ParameterEventHandler(GradeAfterChangeHandler);

            setupParameters["TVShortAvgTime"].AfterChange +=
                new ParameterEventHandler(TVShortAvgTimeAfterChangeHandler);

            setupParameters["SITask"].AfterChange +=
                new ParameterEventHandler(SITaskAfterChangeHandler);
            setupParameters["SITask"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SITaskBeforeChangeHandler);

            setupParameters["Standard"].AfterChange +=
                new ParameterEventHandler(SIStandardAfterChangeHandler);
            setupParameters["Standard"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(SIStandardBeforeChangeHandler);


            // Only channel 1 phase corrections get change handlers, and their before-change step
            // is the shared DefaultBeforeChangeHandler.
            systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(TChannels.Ch1)].AfterChange += new ParameterEventHandler(AcousticPhaseCorrectionHFAfterChangeHandler);
            systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(TChannels.Ch1)].BeforeChange += new ParameterBeforeChangeEventHandler(DefaultBeforeChangeHandler);
            systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(TChannels.Ch1)].AfterChange += new ParameterEventHandler(AcousticPhaseCorrectionLFAfterChangeHandler);
            systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(TChannels.Ch1)].BeforeChange += new ParameterBeforeChangeEventHandler(DefaultBeforeChangeHandler);

            // FullScaleLevel is an output parameter, but its handler is attached here among the
            // setup events.
            outputParameters["FullScaleLevel"].AfterChange +=
                new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

            setupParameters["PeakFreqWeight"].AfterChange +=
                new ParameterEventHandler(PeakFreqWeightAfterChangeHandler);
            setupParameters["PeakFreqWeight"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(PeakFreqWeightBeforeChangeHandler);


            setupParameters["ZeroVoltagedBValue"].AfterChange +=
               new ParameterEventHandler(ZeroVoltagedBValueAfterChangeHandler);


            setupParameters["NoiseType"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(NoiseTypeBeforeChangeHandler);
            setupParameters["NoiseType"].AfterChange +=
                new ParameterEventHandler(NoiseTypeAfterChangeHandler);

            setupParameters["NoiseLevel"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(NoiseLevelBeforeChangeHandler);
            setupParameters["NoiseLevel"].AfterChange +=
                new ParameterEventHandler(NoiseLevelAfterChangeHandler);

            setupParameters["GeneratorLowerFrequency"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(GeneratorLowerFrequencyBeforeChangeHandler);
            setupParameters["GeneratorLowerFrequency"].AfterChange +=
                new ParameterEventHandler(GeneratorLowerFrequencyAfterChangeHandler);

            setupParameters["GeneratorHigherFrequency"].BeforeChange +=
                new ParameterBeforeChangeEventHandler(GeneratorHigherFrequencyBeforeChangeHandler);
            setupParameters["GeneratorHigherFrequency"].AfterChange +=
                new ParameterEventHandler(GeneratorHigherFrequencyAfterChangeHandler);
        }

        /// <summary>
        /// Attaches after-change handlers to two output parameters; Initialize calls this after the
        /// setup events and defaults are in place.
        /// </summary>
        public void InitializeSIOutputParameterEvents()
        {
            outputParameters["ResidualPIIndexCPB"].AfterChange +=
                new ParameterEventHandler(ResidualPIIndexCPBAfterChangeHandler);

            outputParameters["GainPanelClick"].AfterChange +=
                new ParameterEventHandler(GainPanelClickAfterChangeHandler);
        }
        #endregion //SI Initialize events

        #region SI Initialize parameters
        /// <summary>
        /// Assigns the SI defaults. Manual stop mode goes with a preset timespan that is both
        /// disabled and inactive, though its value is still set to 30 seconds.
        /// </summary>
        public void InitializeSISetupParameter()
        {
            setupParameters["StopMode"].Value = StopMode.Manual;

            setupParameters["PresetTimespan"].Enabled = false;
            setupParameters["PresetTimespan"].Active = false;
            setupParameters["PresetTimespan"].ValueTimeSpan = TimeSpan.FromSeconds(30);

            setupParameters["CpbFreqWeight"].Value = FreqWeight.Z;

            setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch1)].Value = WindScreenAutoDetect.Off;
            setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = WindScreenAutoDetect.Off;

            // The gain is assigned as a float literal, -10.0f.
            setupParameters["AuralFeedbackGain"].Value = -10.0f;

            setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;
            // Render mode must be set before the UIDrawer is started!

            setupParameters["SurfaceResultRenderMode"].Value = RenderMode.Number;
            // Both render modes are set to Number here, ahead of the UIDrawer start that the
            // existing comment requires.
            setupParameters["TotalSurfaceRenderMode"].Value = RenderMode.Number;
        }

        public void InitializeSIOutputParameter()
        {
            // GainPanelClick starts false; InitializeSIOutputParameterEvents has already attached
            // its handler by the time Initialize calls this.
            outputParameters["GainPanelClick"].ValueBoolean = false;
        }
        #endregion //SI Initialize Parameters
    }
    #endregion MeasurementMachineSI
}
