/*
 * Drives a sound-intensity status panel by routing parameter updates, arriving through UpdateValue
 * by parameter name, to label updates, a panel state machine and an overload display. A four-state
 * transition table is built by InitNewState and advanced by NewState under lock(this). It records
 * whether a measurement is in use and whether the star page is active, and the SIStatePanel is
 * shown only in InUseSpecSurf. SIStateHandling fills the cached info, state, scan number and scan
 * time strings from MeasState and MeasurementMachine, and UpdateStatePanel copies them onto the
 * panel and swaps panel visibility. A background thread, woken through a ManualResetEvent by
 * MomentaryOverload and MomentaryUnderrange updates, shows or hides the overload label until
 * Dispose stops and joins it.
 */
using System;
using System.Drawing;
using System.Threading;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;
using System.Text;
using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Specialized StatePanel to control the SoundIntensity StatusPanel
    /// Additional functionality is added due to the fact that there could be two different and consecutive 
    /// measurements. 
    /// </summary>
    public class SIStatusPanelController : StatusPanelController
    {
        #region private members
        #region variable members
        /// <summary>
        /// Loop flag for the overload thread. The full constructor sets it before the thread
        /// starts, and Dispose clears it before setting the event, so a woken thread skips its pass
        /// and leaves the loop.
        /// </summary>
        bool threadOverloadUnderrangeRunning;
        /// <summary>
        /// Recomputed by UseCondition whenever SITask or Standard changes. SIStateHandling does
        /// nothing while it is false.
        /// </summary>
        protected bool useIfApplicable;
        /// <summary>
        /// Current scan within a measurement: 1 or 2 while running and 0 after a stop. Its text
        /// form is cached in currScanNo for the SIStatePanel.
        /// </summary>
        protected short scanNo;
        /// <summary>
        /// Cached panel texts written by SIStateHandling and the ElapsedTime case of UpdateValue,
        /// and pushed to the SIStatePanel by UpdateStatePanel, so a later redisplay can reuse them
        /// without recomputing.
        /// </summary>
        protected string currInfoText = "";
        protected string currMeasState;
        protected string currScanNo;
        protected string currScanTime;
        /// <summary>
        /// Elapsed time captured on the first Running update of scan 2, taken from currScanTime as
        /// last set by ElapsedTime. Empty means nothing has been captured yet, and it is cleared
        /// again on Stopped.
        /// </summary>
        protected string scanOneTime = "";
        #endregion
        #region constant members
        /// <summary>
        /// Null when the three-argument constructor is used. In that case measMachine is also null,
        /// so UseCondition keeps useIfApplicable false.
        /// </summary>
        protected IParameter gridCursor;
        protected IParameter measMachine;
        protected IParameter measState;
        protected IParameter siStandard;
        protected IParameter siTask;
        /// <summary>
        /// Status word shown by the smiley pop-ups. It is reset to 0 in ActivateStatusPanel and set
        /// to 0 whenever the observed status parameter is missing or undefined.
        /// </summary>
        protected ushort statusWord;
        #endregion
        #region events
        /// <summary>
        /// Manual-reset event that starts unsignalled. UpdateValue and Dispose set it, and the
        /// worker resets it at the end of each pass, so a Set arriving during a pass is cleared by
        /// that pass's Reset and does not start another one.
        /// </summary>
        private ManualResetEvent eventOverloadUnderrange = new ManualResetEvent(false);
        #endregion
        #region statesMachines
        #region SIStatePanel
        // The table with the new states for each combination 
        // of state and event is implemented as a 2D array
        myStates[,] newState = new myStates[4, 4];

        // The variable containing the current stage for the Statepanel
        myStates myPanelState = myStates.noOfStates;
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Constructor used when windows application is started
        /// Standard constructor 
        /// </summary>
        /// <param name="model"> StatusPanelController uses Model to access parameters </param>
        /// <param name="parent"> instance of the StatusPanel the instance is a Controller for </param>
        /// <param name="form"> Current form where the StatusPanel is located </param>
        /// <param name="xmlReader"> Used to find extra info needed in the StatusPanel </param>
        /// <param name="type"> Specify wich StatusPanel should be used </param>
        public SIStatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form,
            BKXmlTextReader xmlReader, string type)
            : base(model, parent, form, type)
        {
            // The result caption is taken from the model's localization rather than from the XML
            // reader, which this constructor does not read.
            statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.SI.Result");

            // The setup parameters come straight from model.SetupParameters, while
            // MeasurementMachine and MeasState are looked up through GetParameter.
            gridCursor = model.SetupParameters["GridCursor"];
            siStandard = model.SetupParameters["Standard"];
            siTask = model.SetupParameters["SITask"];
            measMachine = GetParameter("MeasurementMachine");

            measState = GetParameter("MeasState");
            // The SIStatePanel starts unused and is only marked in use when a scan 1 run begins in
            // SIStateHandling.
            form.SIStatePanel.InUse = false;

            // Must run before any NewState call, because myPanelState starts at noOfStates (4),
            // which is out of range for the 4x4 table. InitNewState moves it to NIUSpecSurf.
            InitNewState();
            // The flag is set before Start so the loop condition is already true when the thread
            // first checks it.
            threadOverloadUnderrangeRunning = true;
            myThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(OverloadUnderrangeThread);
            myThread.Name = "StatusPanel";
            myThread.SetThreadQuantum(0);
            // The thread immediately blocks in WaitOne and does no work until an overload or
            // underrange update, or Dispose, signals the event.
            myThread.Start();
            // The overload label is cleared at start, so nothing is shown until the worker writes
            // a localized text.
            statusPanel.OverloadLabel.Text = "";
        }

        /// <summary>
        /// Constructor used when dynamic link library is started
        /// Specialized Constructor 
        /// </summary>
        /// <param name="model"> StatusPanelController uses Model to access parameters </param>
        /// <param name="parent"> instance of the StatusPanel the instance is a Controller for </param>
        /// <param name="form"> Current form where the StatusPanel is located </param>
        public SIStatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form)
            : base(model, parent, form)
        {
            // No grid cursor, measurement machine or overload thread is set up here. The SI state
            // machine therefore stays inert, because UseCondition needs measMachine to be
            // non-null.
            gridCursor = null;
            measMachine = null;
            measState = GetParameter("MeasState");
            siStandard = model.SetupParameters["Standard"];
            siTask = model.SetupParameters["SITask"];
            form.SIStatePanel.InUse = false;
            // The table is still built, so the NewState calls from the PagesActive case index a
            // valid state.
            InitNewState();
        }

        protected override void UpdateResultLabel()
        {
            // Reapplies the localized result caption, so the label follows the model's current
            // localization.
            statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.SI.Result");
        }

        protected override void UpdateDisplayLabel()
        {
            statusPanel.DisplayLabel.Text = "Display";
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed guard makes repeated calls do nothing, and the finally block runs
            // base.Dispose even if the teardown below throws.
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        // Hands the display back to the ordinary status panel before the handlers
                        // and parameter references are dropped.
                        form.SIStatePanel.InUse = false;
                        form.SIStatePanel.Visible = false;
                        statusPanel.Visible = true;
                        // Handlers are removed before measState is cleared, because every click
                        // handler reads measState.Value.
                        DisconnectEH();
                        gridCursor = null;
                        measMachine = null;
                        measState = null;
                        siStandard = null;
                        siTask = null;

                        // The order matters: the flag is cleared first and the event set second,
                        // so the waking worker sees false and exits instead of reading the
                        // parameters again.
                        threadOverloadUnderrangeRunning = false;
                        eventOverloadUnderrange.Set();
                        // The thread is joined before the event is closed, so a thread still in a
                        // one-second sleep inside a pass can finish its Reset first.
                        if (myThread != null)
                        {
                            myThread.Join();
                            myThread = null;
                        }
                        eventOverloadUnderrange.Close();
                        // The reference is cleared so that a later UpdateValue for overload or
                        // underrange cannot Set the closed handle; it would fail with a null
                        // reference instead.
                        eventOverloadUnderrange = null;
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Connects the controller to the StatusPanel Buttons. By default all the guidelines is using the same buttons
        /// therefor we need this method here
        /// </summary>
        public override void ConnectEH()
        {
            // lockEH serialises subscription changes with DisconnectEH and the title-label
            // methods.
            lock (lockEH)
            {
                statusPanel.NextRelationButton.Click += NextSegment_Click;
                statusPanel.PreviousRelationButton.Click += PrevSegment_Click;
                statusPanel.RowLabel.Click += RowLabel_Click;
                statusPanel.ColLabel.Click += ColLabel_Click;
                statusPanel.ProjectSmiley.Click += ProjectSmiley_Click;
                statusPanel.SurfaceName.Click += SurfaceName_Click;
                // Result-panel subclasses do not get result, standard or task clicks, but
                // DisconnectEH removes those handlers from every instance.
                if (!(this is SIResultStatusPanelController))
                {
                    statusPanel.ResultLabel.Click += ResultLabel_Click;
                    form.TitlePanel.StandardLabel.Click += SIStandardLabel_Click;
                    form.TitlePanel.TaskLabel.Click += TaskLabel_Click;
                }
            }
        }

        /// <summary>
        /// Detaches all nine click handlers that ConnectEH can attach and returns the project
        /// smiley to green, so a detached panel shows no leftover status.
        /// </summary>
        public override void DisconnectEH()
        {
            lock (lockEH)
            {
                if ((statusPanel != null) && (statusPanel.ProjectSmiley != null))
                {
                    statusPanel.ProjectSmiley.SetSmiley(StatusCategory.green, false);
                }

                statusPanel.NextRelationButton.Click -= NextSegment_Click;
                statusPanel.PreviousRelationButton.Click -= PrevSegment_Click;
                statusPanel.RowLabel.Click -= RowLabel_Click;
                statusPanel.ColLabel.Click -= ColLabel_Click;
                statusPanel.ProjectSmiley.Click -= ProjectSmiley_Click;
                statusPanel.SurfaceName.Click -= SurfaceName_Click;
                statusPanel.ResultLabel.Click -= ResultLabel_Click;
                form.TitlePanel.StandardLabel.Click -= SIStandardLabel_Click;
                form.TitlePanel.TaskLabel.Click -= TaskLabel_Click;
            }
        }

        /// <summary>
        /// Connect the task and standard labels to the event handler when they are in use.
        /// </summary>
        public void ConnectTitlePanelLabels()
        {
            lock (lockEH)
            {
                form.TitlePanel.StandardLabel.Click += SIStandardLabel_Click;
                form.TitlePanel.TaskLabel.Click += TaskLabel_Click;
            }
        }

        /// <summary>
        /// Disconnect the task and standard labels from the event handler.
        /// </summary>
        public void DisconnectTitlePanelLabels()
        {
            lock (lockEH)
            {
                form.TitlePanel.StandardLabel.Click -= SIStandardLabel_Click;
                form.TitlePanel.TaskLabel.Click -= TaskLabel_Click;
            }
        }

        /// <summary>
        /// Sets useIfApplicable only when all three parameters exist, the task is SP and the
        /// standard is ANSIs12_2 or ECMA160. For example, SP with ECMA160 gives true, and SP with
        /// any other standard gives false.
        /// </summary>
        protected void UseCondition()
        {
            useIfApplicable = false;
            if (measMachine != null && siTask != null && siStandard != null)
            {
                if ((SITask.SP == (SITask)siTask.Value) && 
                    ((SIStandard.ANSIs12_2 == (SIStandard)siStandard.Value)
                      || (SIStandard.ECMA160 == (SIStandard)siStandard.Value)))
                {
                    useIfApplicable = true;
                }
            }
        }

        /// <summary>
        /// Overrides the implementation in the StatusPanelController to showing the special State 
        /// descriptions used when doing sound intensity
        /// </summary>
        /// <param name="index"> the index used to lookup the parameter in the parameters array</param>
        public override void UpdateValue(int index)
        {
            // The index points into the parameters array sized and named in ActivateStatusPanel,
            // and the switch below dispatches on the parameter's name rather than its index.
            IParameter parameter = parameters[index];
            if (parameter == null)
            {
                return; // if the parameter is null no updating should be done
            }
            string parameterName = parameter.Name;
            switch (parameterName)
            {
                case "MeasState":
                    // The state machine runs before the base update, so the panel swap and scan
                    // texts are in place before the base class handles MeasState.
                    SIStateHandling(parameter);
                    IsDirty(); // Must be called before the base.UpdateValue to avoid flickering of the mark.
                    base.UpdateValue(index);
                    break;
                case "ElapsedTime":
                    // The cached time is also the source for scanOneTime when scan 2 starts.
                    currScanTime = parameter.Text();
                    if (ShowSIStatePanel)
                    {
                        form.SIStatePanel.ScanTime = currScanTime;
                    }
                    // The ordinary panel's time label is updated whether or not the SIStatePanel
                    // is showing, so it is current when the panels are swapped back.
                    statusPanel.TimeLabelText = currScanTime;
                    break;
                case "GridCursor":
                    // While the SIStatePanel is showing, the state handling is rerun so the
                    // row/column suffix of its info text follows the cursor. Otherwise the row and
                    // column labels are written directly.
                    if (ShowSIStatePanel)
                    {
                        SIStateHandling(parameters[StatuspanelParameters.MeasState]);
                    }
                    else
                    {
                        WriteRowCol(parameter.ValueInt32);
                    }
                    break;
                case "TotalStatusA":
                    // An undefined TotalStatusA leaves the smiley green.
                    StatusCategory status = StatusCategory.green;

                    if (!parameter.Undefined)
                    {
                        status = EvaluateSIStatus((ushort)parameter.ValueInt16);
                    }
                    statusPanel.ProjectSmiley.SetSmiley(status, false);
                    break;
                case "MomentaryOverload":
                case "MomentaryUnderrange":
                    // Only wakes the worker. The worker reads both parameters itself, so either
                    // update leads to the same pass.
                    eventOverloadUnderrange.Set();
                    break;
                case "SurfaceNames":
                    statusPanel.SurfaceName.Text = parameter.ValueString;
                    break;
                case "SITask":
                    // Uses the same lock as the state machine and the panel visibility changes.
                    lock (this)
                    {
                        if (!(this is SIResultStatusPanelController))
                        {
                            var standardLabel = form.TitlePanel.StandardLabel;
                            // For SP, the standard label is made clickable and filled only if it
                            // is visible, and two title labels are marked in use. For any other
                            // task only one label is used, the standard text is blanked and its
                            // click handler is removed.
                            if (((SITask)parameter.Value) == SITask.SP)
                            {
                                if (standardLabel.Visible)
                                {
                                    form.TitlePanel.StdTaskLabelsInUse = 2;
                                    standardLabel.Click -= SIStandardLabel_Click; // avoid double subscription.
                                    standardLabel.Click += SIStandardLabel_Click;
                                    form.TitlePanel.StandardText = model.SetupParameters["Standard"].Text();
                                }
                                form.TitlePanel.TaskText = model.Localization.GetString("GUI.SI.SP");
                            }
                            else
                            {
                                form.TitlePanel.StdTaskLabelsInUse = 1;
                                standardLabel.Click -= SIStandardLabel_Click;
                                form.TitlePanel.StandardText = "";
                                form.TitlePanel.TaskText = parameter.Text();
                            }
                        }
                        // Recomputed after every task change, because useIfApplicable depends on
                        // the task.
                        UseCondition();
                    }
                    break;
                case "Standard":
                    lock (this)
                    {
                        if (!(this is SIResultStatusPanelController))
                        {
                            // The current task is read from the setup parameters, so the standard
                            // text is blanked whenever the task is not SP.
                            if ((SITask)model.SetupParameters["SITask"].Value == SITask.SP)
                            {
                                form.TitlePanel.StandardText = parameter.Text();
                            }
                            else
                            {
                                form.TitlePanel.StandardText = "";
                            }
                        }
                        UseCondition();
                    }
                    break;
                case "PagesActive":
                    myInputs input = myInputs.noOfInputs; // initializing to "impossible"
                    // Value 1 feeds LeaveStarPage and redraws with the current MeasState, and
                    // value 2 feeds GoToStarPage and forces the ordinary panel. For example, from
                    // InUseSpecSurf, value 2 moves to InUseStar_SpecSurf, and value 1 then returns
                    // to InUseSpecSurf so a Running state shows the SIStatePanel again.
                    switch (parameter.ValueInt32)
                    {
                        case 1:
                            input = myInputs.LeaveStarPage;
                            NewState(input);
                            UpdateStatePanel((States)measState.Value);
                            break;
                        case 2:
                            input = myInputs.GoToStarPage;
                            NewState(input);
                            lock (this)
                            {
                                // The ordinary panel is forced back directly, because
                                // UpdateStatePanel only hides the SIStatePanel for Running, Paused
                                // or Stopped states.
                                form.SIStatePanel.Visible = false;
                                statusPanel.Visible = true;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case "SegmentStatusA":
                    // Intentionally left empty! 
                    // This parameter is updated for remote access only.
                    // Its value is not used in SI.
                    break;
                case "TotalSurfaceType":
                    // This parameter is subscribed even though it is not shown in SI
                    break;
                default:
                    // Every other name, including the base panel's parameters, is handled by
                    // StatusPanelController.
                    base.UpdateValue(index);
                    break;
            }
        }

        /// <summary>
        /// Overrides the method from the base in order to make the 
        /// SoundIntensity specific buttons work. 
        /// </summary>
        /// <param name="type"> the type of StatusPanel wanted</param>
        internal override void ActivateStatusPanel(string type)
        {
            // Existing handlers are detached first, so the ConnectEH at the end does not subscribe
            // them a second time.
            DisconnectEH();
            statusWord = 0;
            statusPanel.RelationSmiley.SetSmiley(StatusCategory.green, false);
            statusPanel.ProjectSmiley.SetSmiley(StatusCategory.green, false);
            // Removing the handler before adding it keeps exactly one generator subscription when
            // the panel is activated repeatedly.
            statusPanel.GeneratorButton.Click -= GeneratorButton_Click;
            statusPanel.SmileyToneStatusIndication.Visible = false;
            statusPanel.GeneratorButton.Click += GeneratorButton_Click;
            statusPanel.MakeGeneratorVisible = true;
            UpdateLineTwo();
            this.type = type;
            statusPanel.Type = type;
            // Thirty names are assigned below, and each StatuspanelParameters constant used must
            // be below this size, or the assignment throws IndexOutOfRangeException.
            noOfParameters = 30;

            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];

            parameterNames[StatuspanelParameters.Device] = "Device";
            parameterNames[StatuspanelParameters.Job] = "Job";
            parameterNames[StatuspanelParameters.ProjectName] = "ProjectName";
            parameterNames[StatuspanelParameters.ProjectDirty] = "ProjectDirty";
            parameterNames[StatuspanelParameters.MeasState] = "MeasState";
            parameterNames[StatuspanelParameters.MomentaryOverload] = "MomentaryOverload";
            parameterNames[StatuspanelParameters.PersistentOverload] = "PersistentOverload";
            parameterNames[StatuspanelParameters.ElapsedTime] = "ElapsedTime";
            parameterNames[StatuspanelParameters.FeedBack] = "FeedBack";
            // Channel-specific names are built by appending the model's channel name. Only the
            // transducer icons also carry the channel 1 name.
            parameterNames[StatuspanelParameters.TransducerIcon1] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
            parameterNames[StatuspanelParameters.TransducerIcon2] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
            parameterNames[StatuspanelParameters.CalibrationState] = "CalibrationState";
            parameterNames[StatuspanelParameters.IsCalibrated1] = "IsCalibrated";
            parameterNames[StatuspanelParameters.Input] = "Input";
            parameterNames[StatuspanelParameters.TransducerId1] = "TransducerId";
            parameterNames[StatuspanelParameters.AuxOutput] = "AuxOutput";
            parameterNames[StatuspanelParameters.Input2] = "Input" + Model.ChannelName(TChannels.Ch2);
            parameterNames[StatuspanelParameters.TransducerId2] = "TransducerId" + Model.ChannelName(TChannels.Ch2);
            parameterNames[StatuspanelParameters.ChannelUsed] = "ChannelUsed";
            parameterNames[StatuspanelParameters.NoiseGen] = "NoiseGenerator";
            parameterNames[StatuspanelParameters.IsCalibrated2] = "IsCalibrated" + Model.ChannelName(TChannels.Ch2);
            parameterNames[StatuspanelParameters.GridCursor] = "GridCursor";
            parameterNames[StatuspanelParameters.SurfaceNames] = "SurfaceNames";
            parameterNames[StatuspanelParameters.SegmentStatusA] = "SegmentStatusA";
            parameterNames[StatuspanelParameters.TotalStatusA] = "TotalStatusA";
            parameterNames[StatuspanelParameters.MomentaryUnderrange] = "MomentaryUnderrange";
            parameterNames[StatuspanelParameters.TotalSurfaceType] = "TotalSurfaceType";
            parameterNames[StatuspanelParameters.SITask] = "SITask";
            parameterNames[StatuspanelParameters.Standard] = "Standard";
            parameterNames[StatuspanelParameters.PagesActive] = "PagesActive";

            // Handlers are connected only after the name and parameter arrays have been rebuilt.
            ConnectEH();
            applicationController.ReConnect(0);
        }

        /// <summary>
        /// Contains the statemachine for all SI measurement. Depending on the combination of 
        /// SITask, Standard and State, the right information will be shown in the sistatepanel
        /// </summary>
        /// <param name="stateParameter"></param>
        protected void SIStateHandling(IParameter stateParameter)
        {
            // Runs only when UseCondition found the SP task with a supported standard and
            // MeasurementMachine currently has a value.
            if (useIfApplicable)
            {
                if (!measMachine.Undefined)
                {
                    // The machine with new states
                    bool halfwayButtonWasPressed = false;
                    States currState = (States)stateParameter.Value;

                    // Running feeds StartMeas and Stopped feeds StopMeas. Paused and every other
                    // state leave the panel state as it is.
                    if (currState == States.Running)
                    {
                        NewState(myInputs.StartMeas);
                    }

                    if (currState == States.Stopped)
                    {
                        NewState(myInputs.StopMeas);
                    }

                    switch (currState)
                    {
                        case States.Running:
                            // A machine state of RunningScan2 means the second scan. scanOneTime
                            // is captured only on its first Running update, because later updates
                            // find it non-empty.
                            if (((States)measMachine.Value) == States.RunningScan2)
                            {
                                scanNo = 2;
                                if (scanOneTime.Length == 0)
                                {
                                    scanOneTime = currScanTime;
                                }
                            }
                            else
                            {
                                // Scan 1 marks the SIStatePanel as in use. The Stopped branch
                                // clears the mark again.
                                scanNo = 1;
                                lock (this)
                                {
                                    form.SIStatePanel.InUse = true;
                                }
                            }
                            currInfoText = model.Localization.GetString("GUI.SIStatePanel.Scanning");
                            // RowCol appends a new line with the one-based row and column of the
                            // grid cursor.
                            currInfoText += RowCol(gridCursor);
                            currMeasState = "Running";
                            currScanNo = scanNo.ToString();
                            // The scan time is reset to zero on each Running update, and
                            // ElapsedTime updates then overwrite it.
                            currScanTime = "00:00:00";
                            break;
                        case States.Paused:
                            switch (((States)measMachine.Value))
                            {
                                case States.Running:
                                    currInfoText = model.Localization.GetString("GUI.SIStatePanel.PauseMeas");
                                    break;
                                case States.Scan1Done:
                                case States.Scan2Done:
                                    // When scan 2 was active and the machine reports a finished
                                    // scan, the display reverts to scan 1 with its saved time, and
                                    // StartMeas is fed. For example, with scanNo 2 and scanOneTime
                                    // "00:01:30", ScanNumber becomes "1" and ScanTime "00:01:30".
                                    if (scanNo > 1)
                                    {
                                        scanNo = 1;
                                        currScanNo = scanNo.ToString();
                                        currScanTime = scanOneTime;
                                        NewState(myInputs.StartMeas);
                                    }
                                    currInfoText = model.Localization.GetString("GUI.SIStatePanel.StartScan2");
                                    break;
                                case States.wfstore:
                                case States.wfpauseStore:
                                    currInfoText = model.Localization.GetString("GUI.SIStatePanel.StoreSegm");
                                    // Marks the store step, so the extra stop sequence after
                                    // UpdateStatePanel is run.
                                    halfwayButtonWasPressed = true;
                                    break;
                                case States.Stored:
                                    currInfoText = model.Localization.GetString("GUI.SIStatePanel.SegmStored");
                                    break;
                                // This machine state, like any state not listed, keeps the
                                // previous info text.
                                case States.ptReachedScan2:
                                    break;
                            }
                            // The row/column suffix is added after whichever info text was chosen
                            // above.
                            currInfoText += RowCol(gridCursor);
                            currMeasState = "Paused";
                            break;
                        case States.Stopped:
                            {
                                // Stopping clears every cached value, including the scan 1 time,
                                // so the next measurement starts from scan 1 with zero time.
                                scanNo = 0;
                                currInfoText = "Not Applicable";
                                currMeasState = "Stopped";
                                currScanNo = scanNo.ToString();
                                currScanTime = "00:00:00";
                                scanOneTime = "";
                                lock (this)
                                {
                                    form.SIStatePanel.InUse = false;
                                }
                            }
                            break;
                    }
                    // The cached texts are pushed to the panels for the state just handled.
                    UpdateStatePanel(currState);
                    if (halfwayButtonWasPressed)
                    {
                        // This is done to update the progressBar and get the text on the 
                        // right site. The problem is this: Scan action doesnt react on the 
                        // 'STOP'.
                        NewState(myInputs.StopMeas);
                        UpdateStatePanel(States.Stopped);
                    }
                }
            }
        }

        /// <summary>
        /// This method should be used to correctly update the statepanel. 
        /// </summary>
        /// <param name="currState"> the current state, which is used to 
        /// determined what statepanel should be shown</param>
        public void UpdateStatePanel(States currState)
        {
            // Running and Paused either fill and show the SIStatePanel (only when ShowSIStatePanel
            // is true) or force the ordinary panel. Stopped swaps back only if the SIStatePanel is
            // visible, and all other states change nothing.
            switch (currState)
            {
                case States.Running:
                case States.Paused:
                    if (ShowSIStatePanel)
                    {
                        form.SIStatePanel.InfoText = currInfoText;
                        form.SIStatePanel.MeasState = currMeasState;
                        form.SIStatePanel.ScanNumber = currScanNo;
                        form.SIStatePanel.ScanTime = currScanTime;
                        // Visibility is switched only on a change, so repeated updates rewrite the
                        // texts without toggling the panels.
                        if (!form.SIStatePanel.Visible)
                        {
                            lock (this)
                            {
                                statusPanel.Visible = false;
                                form.SIStatePanel.Visible = true;
                            }
                        }
                    }
                    else
                    {
                        lock (this)
                        {
                            form.SIStatePanel.Visible = false;
                            statusPanel.Visible = true;
                        }
                    }

                    break;

                case States.Stopped:
                    if (form.SIStatePanel.Visible)
                    {
                        lock (this)
                        {
                            form.SIStatePanel.Visible = false;
                            statusPanel.Visible = true;
                            // The row and column labels are refreshed on the way back, because the
                            // GridCursor case skips WriteRowCol while the SIStatePanel is showing.
                            WriteRowCol(gridCursor.ValueInt32);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Derives the dirty mark from MeasState: Stopped clears it, while Running and Paused set
        /// it only for the SP task. Any other state leaves the mark unchanged, and nothing happens
        /// once Dispose has cleared measState.
        /// </summary>
        protected void IsDirty()
        {
            if (measState != null)
            {
                switch ((States)measState.Value)
                {
                    case States.Stopped:
                        {
                            statusPanel.DirtyMark = false;
                        }
                        break;
                    case States.Paused:
                    case States.Running:
                        {
                            if ((SITask)siTask.Value == SITask.SP)
                            {
                                statusPanel.DirtyMark = true;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the packed cursor to one-based text. For example, an unpacked r = 0 and c = 2
        /// give "\nR1, C3".
        /// </summary>
        protected string RowCol(IParameter parameter)
        {
            int r, c;

            UnpackInteger(parameter.ValueInt32, out r, out c);
            return "\nR" + (r + 1) + ", C" + (c + 1);
        }

        /// <summary>
        /// Writes labels such as "R1" and "C3". SelectedItem later parses these back by dropping
        /// the first character and subtracting one.
        /// </summary>
        protected void WriteRowCol(int cursorPosition)
        {
            int r, c;

            UnpackInteger(cursorPosition, out r, out c);

            statusPanel.RowLabel.Text = "R" + (r + 1);
            statusPanel.ColLabel.Text = "C" + (c + 1);
            IsDirty();
        }

        protected void NextSegment_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Segment changes are allowed only when the measurement is Stopped, Paused or Halted.
            // In any other state an information box is shown instead.
            States temp = (States)measState.Value;
            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
            {
                // ChangingGridCursor is set true before the command and false after it, bracketing
                // the cursor change.
                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], true);
                // Signal to AppCont that cursor handling can begin
                form.Dispatcher.PutCommand("NextSegment");
                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], false); // signal done
            }
            else
            {
                ShowMessageBox(model.Localization.GetString("GUI.Warning.SegmentSelector"), PopUpSeverity.Information);
            }
        }

        protected void PrevSegment_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Uses the same state gate and ChangingGridCursor bracket as NextSegment_Click, but
            // sends the previous-segment command.
            States temp = (States)measState.Value;
            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
            {
                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], true);
                // Signal to AppCont that cursor handling can begin
                form.Dispatcher.PutCommand("PreviousSegment");
                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], false);
                // Signal to AppCont that cursor handling has ended
            }
            else
            {
                ShowMessageBox(model.Localization.GetString("GUI.Warning.SegmentSelector"), PopUpSeverity.Information);
            }
        }

        protected void RowLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Uses the same Stopped/Paused/Halted gate as the segment buttons.
            States temp = (States)measState.Value;
            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
            {
                int col, row;
                // The cursor unpacks as row first and then column, matching the out order used in
                // RowCol.
                UnpackInteger(GetParameter("GridCursor").ValueInt32, out row, out col);
                int rows = GetParameter("Rows").ValueInt32;

                // One entry per row: names are one-based and objects are zero-based. For example,
                // with rows = 3 and row = 1 the names are R1, R2, R3 and the preselected index is
                // 1.
                CppDropDownList.DropDownContents selections = new CppDropDownList.DropDownContents(rows);
                selections.Indentation = null;
                selections.SubMenuIndication = null;
                for (int i = 0; i < rows; i++)
                {
                    selections.SelectionNames[i] = "R" + (i + 1);
                    // Find out if the type is the same as the current one
                    if (row == i)
                    {
                        selections.PriorIndex = i;
                    }
                    selections.SelectionObjects[i] = i;
                }
                // The reason tells SelectedItem to treat the chosen object as a new row.
                dropdownReason = DropdownReasons.rowSelector;
                ShowDropDownList(selections, ((CppControl)sender).GlobalLocation, false);
            }
            else
            {
                ShowMessageBox(model.Localization.GetString("GUI.Warning.SegmentSelector"), PopUpSeverity.Information);
            }
        }

        protected void ColLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Mirrors RowLabel_Click for columns, using Columns for the count and the unpacked
            // column for the preselected index.
            States temp = (States)measState.Value;
            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
            {
                int col, row;
                UnpackInteger(GetParameter("GridCursor").ValueInt32, out row, out col);
                int columns = GetParameter("Columns").ValueInt32;

                CppDropDownList.DropDownContents selections = new CppDropDownList.DropDownContents(columns);
                selections.Indentation = null;
                selections.SubMenuIndication = null;
                for (int i = 0; i < columns; i++)
                {
                    selections.SelectionNames[i] = "C" + (i + 1);
                    // Find out if the type is the same as the current one
                    if (col == i)
                    {
                        selections.PriorIndex = i;
                    }
                    selections.SelectionObjects[i] = i;
                }
                // The reason tells SelectedItem to treat the chosen object as a new column.
                dropdownReason = DropdownReasons.columnSelector;
                ShowDropDownList(selections, ((CppControl)sender).GlobalLocation, false);
            }
            else
            {
                ShowMessageBox(model.Localization.GetString("GUI.Warning.SegmentSelector"), PopUpSeverity.Information);
            }
        }

        /// <summary>
        /// Overrides the method from the base to show ProjectStatus as OK or not OK. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ProjectSmiley_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // The status word comes from the parameter that SIStatusParameter returns for
            // SoundPowerAllLAeq, or is 0 when it returns null or an undefined value. The word is
            // shown with the smiley parameter's local name.
            IParameter smiley = GetParameter("SoundPowerAllLAeq");
            IParameter observable = SIStatusParameter(smiley);
            if (observable != null && !observable.Undefined)
            {
                statusWord = (ushort)observable.ValueInt16;
            }
            else
            {
                statusWord = 0;
            }
            ShowMeasStatusPanel((CppButton)sender, statusWord, smiley.LocalName, true);
        }

        /// <summary>
        /// Overrides the method from the base to show RelationStatus as OK or not OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void RelationSmiley_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Same as the project smiley but based on SoundPowerLAeq.
            IParameter smiley = GetParameter("SoundPowerLAeq");
            IParameter observable = SIStatusParameter(smiley);
            if (observable != null && !observable.Undefined)
            {
                statusWord = (ushort)observable.ValueInt16;
            }
            else
            {
                statusWord = 0;
            }
            ShowMeasStatusPanel((CppButton)sender, statusWord, smiley.LocalName, true);
        }

        /// <summary>
        /// Creates a DropDownList with the different calculation methods you must choose 
        /// between when doing SI and in need of pos errors. 
        /// </summary>
        /// <param name="sender"> Is the StatusPanel itself</param>
        /// <param name="e"></param>
        protected void SurfaceName_Click(object sender, EventArgs e)
        {
            // The list opens two pixels right of and below the surface-name label. The reason is
            // set so SelectedItem stores the chosen index as SurfaceNumber.
            CppControl ctrl = (CppControl)sender;
            ctrl.IsActive = true;
            dropdownReason = DropdownReasons.segmentSelector;
            Point loc = ctrl.GlobalLocation;
            Point where = new Point(loc.X + 2, ctrl.GlobalLocation.Y + 2);
            HandleSurfaceName_Click(where, model.SetupParameters["SurfaceNames"]);
            currentParameter = null;
        }

        /// <summary>
        /// Used to establish the connection between the DynamicStatePanel and an IOPosition.
        /// The IOPosition is the possible choices there is to the title on a Statepanel. 
        /// </summary>
        /// <param name="location"> The point of origo </param>
        /// <param name="parameter"> The IParameter containing the IOPosition information </param>
        protected void HandleSurfaceName_Click(Point location, IParameter parameter)
        {
            // Builds one entry per value-domain item and preselects SurfaceNumber minus one when
            // the parameter's current value is among the items. For example, SurfaceNumber 3
            // preselects index 2.
            dropdownReason = DropdownReasons.segmentSelector;
            IValueDomainListCollection selections = parameter.ValueDomain.List;
            string mark = "";
            const bool otherUnits = true;
            int length = selections.Count;
            CppDropDownList.DropDownContents dropDownContents =
                new CppDropDownList.DropDownContents(length);
            dropDownContents.Indentation = null;
            int found = -1;
            for (int i = 0; i < length; i++)
            {
                dropDownContents.SelectionNames[i] = selections[i].Text + mark;
                dropDownContents.SelectionObjects[i] = selections[i].Value;
                if (dropDownContents.SelectionObjects[i].Equals(parameter.Value))
                {
                    found = i;
                }
            }
            if (found > -1)
            {
                dropDownContents.PriorIndex = model.SetupParameters["SurfaceNumber"].ValueInt32 - 1;
            }
            // The target parameter is recorded only when there is more than one surface to choose
            // from.
            if (length > 1)
            {
                currentParameter = parameter;
            }
            // The UI is locked before the list is shown.
            lockUi = true;
            ShowDropDownList(dropDownContents, location, false, otherUnits, true);
        }

        private void SIStandardLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // Builds the standard list from the Standard value domain. No entry gets a submenu
            // marker, because the indication array is left all false.
            IParameter title = GetParameter("Standard");
            object titleValue = title.Value;
            IValueDomainListCollection selections = title.ValueDomain.List;
            int length = selections.Count;
            string[] withMark = new string[length];
            object[] objects = new object[length];
            bool[] indication = new bool[length];
            int prior = 0;
            for (int i = 0; i < length; i++)
            {
                withMark[i] = selections[i].Text;
                objects[i] = selections[i].Value;
                // The current standard is found by comparing hash codes. The last match wins, and
                // index 0 is preselected when nothing matches.
                if (objects[i].GetHashCode() == titleValue.GetHashCode())
                {
                    prior = i;
                }
            }
            // Set the IParameter the Dropdown button action should be applied to
            this.currentParameter = title;
            CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();
            contents.SelectionNames = withMark;
            contents.SelectionObjects = objects;
            contents.SubMenuIndication = indication;
            contents.PriorIndex = prior;
            CppControl label = (CppControl)sender;
            ShowDropDownList(contents, label.GlobalLocation, label.Width,
                /*indent=*/false);
        }

        protected void TaskLabel_Click(object sender, EventArgs e)
        {
            CppControl ctrl = (CppControl)sender;
            ctrl.IsActive = true;
            // Opens the task list at the right edge of the label, targeted at siTask. SelectedItem
            // then decides whether to dispatch the choice.
            dropdownReason = DropdownReasons.taskSelector;
            Point pos = ctrl.GlobalLocation;
            var where = new Point(pos.X + ctrl.Width, ctrl.GlobalLocation.Y);
            HandleEnumSetup(where, siTask, true);
            currentParameter = null;
        }

        protected override void SelectedItem(bool ok)
        {
            // The base handler runs first. The list is then closed on every path except a display
            // choice with no active drop-down, which returns early.
            base.SelectedItem(ok);
            if (ok)
            {
                switch (dropdownReason)
                {
                    case DropdownReasons.lowFreqSelector:
                    case DropdownReasons.highFreqSelector:
                        // do nothing
                        break;
                    case DropdownReasons.displaySelector:
                        if (form.ActiveDropDown < 0)
                        {
                            return;
                        }
                        break;
                    case DropdownReasons.rowSelector:
                        {
                            // The column comes from the column label text, with any "*" removed,
                            // then the leading "C" dropped and one subtracted. For example, "C3*"
                            // becomes "3" and gives col = 2.
                            string selectedCol = ((CppControl)statusPanel.ColLabel).Text;
                            selectedCol = selectedCol.Replace("*", "");
                            int col = int.Parse(selectedCol.Remove(0, 1)) - 1;
                            // int.MinValue stands for "nothing selected" when the list returned no
                            // object.
                            int row = int.MinValue;
                            if (dropDownSelectedObject != null)
                            {
                                row = (int)dropDownSelectedObject;
                            }

                            States temp = (States)measState.Value;

                            // The measurement state is checked again, because it can change while
                            // the list is open.
                            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
                            {
                                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], true);
                                form.Dispatcher.PutCommand("SetCurrentSegment", false, true, row, col);
                                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], false);
                                    // signal done
                            }
                            else
                            {
                                ShowMessageBox(model.Localization.GetString("GUI.Warning.RowSelector"), PopUpSeverity.Information);
                            }
                        }
                        break;
                    case DropdownReasons.columnSelector:
                        {
                            string selectedRow = ((CppControl)statusPanel.RowLabel).Text;
                            // The row comes from the row label text with the leading "R" dropped
                            // and one subtracted. For example, "R2" gives row = 1.
                            int row = int.Parse(selectedRow.Remove(0, 1)) - 1;
                            int col = int.MinValue;
                            if (dropDownSelectedObject != null)
                            {
                                col = (int)dropDownSelectedObject;
                            }

                            States temp = (States)measState.Value;

                            if (temp == States.Stopped || States.Paused == temp || States.Halted == temp)
                            {
                                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], true);
                                form.Dispatcher.PutCommand("SetCurrentSegment", false, true, row, col);
                                    // pastCommand, parseRow, parseCol
                                form.Dispatcher.PutParameter(model.SetupParameters["ChangingGridCursor"], false);
                                    // signal done
                            }
                            else
                            {
                                ShowMessageBox(model.Localization.GetString("GUI.Warning.ColSelector"), PopUpSeverity.Information);
                            }
                        }
                        break;
                    case DropdownReasons.segmentSelector:
                        // SurfaceNumber is one-based, so selected index 0 is written as 1. The
                        // value is sent only when both an index and an object were returned.
                        if (dropDownSelectedIndex >= 0 && dropDownSelectedObject != null)
                        {
                            IParameter position = model.SetupParameters["SurfaceNumber"];
                            form.Dispatcher.PutParameter(position, dropDownSelectedIndex + 1, true, true);
                        }
                        break;
                    case DropdownReasons.taskSelector:
                        if (dropDownSelectedObject != null)
                        {
                            // Dispatch is skipped when the chosen task equals the current one,
                            // except for TV, which is always sent again.
                            var selectedTask = (SITask)dropDownSelectedObject;
                            IParameter currentTask = model.SetupParameters["SITask"];
                            // Don't do anything if we try to set the same task as before.
                            if (selectedTask != (SITask)currentTask.Value || selectedTask == SITask.TV)
                            {
                                form.Dispatcher.PutParameter(currentTask, selectedTask, true, true);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // The list is closed both after a choice and after a cancel.
            CloseDropDownList();
        }

        #region Overload handling
        /// <summary>
        /// Each wake-up runs one pass over both flags, and overload takes priority. The label stays
        /// up at least one second, and afterwards it switches to the other message if only that
        /// flag is still set, or hides if neither is. For example, with overload set and underrange
        /// clear, if after the sleep overload is clear and underrange set, the low-level text
        /// replaces the overload text.
        /// </summary>
        private void OverloadUnderrangeThread()
        {
            while (threadOverloadUnderrangeRunning)
            {
                eventOverloadUnderrange.WaitOne();
                // The flag is checked again after waking, because Dispose sets the event only to
                // release this wait.
                if (threadOverloadUnderrangeRunning)
                {
                    // MomentaryOverload and MomentaryUnderrange cause display of helpful text.
                    IParameter overload = GetParameter("MomentaryOverload");
                    IParameter underrange = GetParameter("MomentaryUnderrange");
                    if (!overload.ValueBoolean && !underrange.ValueBoolean)
                    {
                        statusPanel.OverloadLabel.Visible = false;
                    }
                    else
                    {
                        if (overload.ValueBoolean)
                        {
                            statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.Overload");
                            statusPanel.OverloadLabel.Visible = true;
                            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(1000);
                            if (!overload.ValueBoolean)
                            {
                                if (underrange.ValueBoolean)
                                {
                                    statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.LowLevel");
                                }
                                else
                                {
                                    statusPanel.OverloadLabel.Visible = false;
                                }
                            }
                        }
                        else if (underrange.ValueBoolean)
                        {
                            statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.LowLevel");
                            statusPanel.OverloadLabel.Visible = true;
                            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(1000);
                            if (!underrange.ValueBoolean)
                            {
                                if (overload.ValueBoolean)
                                {
                                    statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.Overload");
                                }
                                else
                                {
                                    statusPanel.OverloadLabel.Visible = false;
                                }
                            }
                        }
                    }
                    // The event is reset after the pass, so the next WaitOne blocks until a new
                    // update arrives.
                    eventOverloadUnderrange.Reset();
                }
            }
        }
        #endregion

        #region SIStatePanel
        #region new states funcionality
        /// <summary>
        /// Builds the 4x4 transition table. StartMeas and StopMeas toggle the in-use half of the
        /// state, GoToStarPage and LeaveStarPage toggle the star half, and every other input keeps
        /// the state. For example, NIUStar_SpecSurf with StartMeas gives InUseStar_SpecSurf, and
        /// NIUSpecSurf with LeaveStarPage stays NIUSpecSurf.
        /// </summary>
        private void InitNewState()
        {
            lock (this)
            {
                for (int s = 0; s < 4; s++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        switch (s)
                        {
                            case (int)myStates.NIUSpecSurf:
                                switch (i)
                                {
                                    case (int)myInputs.StartMeas:
                                        newState[s, i] = myStates.InUseSpecSurf;
                                        break;
                                    case (int)myInputs.GoToStarPage:
                                        newState[s, i] = myStates.NIUStar_SpecSurf;
                                        break;
                                    default:
                                        newState[s, i] = (myStates)s;
                                        break;
                                }
                                break;
                            case (int)myStates.InUseSpecSurf:
                                switch (i)
                                {
                                    case (int)myInputs.StopMeas:
                                        newState[s, i] = myStates.NIUSpecSurf;
                                        break;
                                    case (int)myInputs.GoToStarPage:
                                        newState[s, i] = myStates.InUseStar_SpecSurf;
                                        break;
                                    default:
                                        newState[s, i] = (myStates)s;
                                        break;
                                }
                                break;
                            case (int)myStates.NIUStar_SpecSurf:
                                switch (i)
                                {
                                    case (int)myInputs.LeaveStarPage:
                                        newState[s, i] = myStates.NIUSpecSurf;
                                        break;
                                    case (int)myInputs.StartMeas:
                                        newState[s, i] = myStates.InUseStar_SpecSurf;
                                        break;
                                    default:
                                        newState[s, i] = (myStates)s;
                                        break;
                                }
                                break;
                            case (int)myStates.InUseStar_SpecSurf:
                                switch (i)
                                {
                                    case (int)myInputs.StopMeas:
                                        newState[s, i] = myStates.NIUStar_SpecSurf;
                                        break;
                                    case (int)myInputs.LeaveStarPage:
                                        newState[s, i] = myStates.InUseSpecSurf;
                                        break;
                                    default:
                                        newState[s, i] = (myStates)s;
                                        break;
                                }
                                break;
                        }
                    }
                }
                // The machine starts with no measurement in use and the star page not shown.
                myPanelState = myStates.NIUSpecSurf;
            }
        }
        
        /// <summary>
        /// A pure table lookup. The input must be one of the four real inputs, because noOfInputs
        /// (4) is out of range for the table.
        /// </summary>
        private void NewState(myInputs input)
        {
            lock (this)
            {
                myPanelState = newState[(int)myPanelState, (int)input];
            }
        }
        #endregion

        #region sipanel    
        /// <summary>
        /// Property to determine if the StatusPanel or the SIStatePanel 
        /// should be showed. 
        /// </summary>
        private bool ShowSIStatePanel
        {
            // True only in InUseSpecSurf, which means a measurement is in use and the star page is
            // not active. The read is taken under the same lock as NewState.
            get
            {
                bool showSIStatePanel = false;
                lock (this)
                {
                    showSIStatePanel = myPanelState == myStates.InUseSpecSurf;
                }
                return showSIStatePanel;
            }
        }
        #endregion

        // The events that acts as input in the statemachine
        // The events by index value
        enum myInputs
        {
            /// <summary>
            /// The values double as column indices into newState, and noOfInputs is both the count
            /// and the "no input" value.
            /// </summary>
            StartMeas = 0,
            StopMeas = 1,
            GoToStarPage = 2,
            LeaveStarPage = 3,
            noOfInputs = 4
        }

        // The states by index value
        enum myStates
        {
            /// <summary>
            /// The values double as row indices into newState, and noOfStates is both the count and
            /// the value before initialisation.
            /// </summary>
            NIUSpecSurf = 0,
            InUseSpecSurf = 1,
            NIUStar_SpecSurf = 2,
            InUseStar_SpecSurf = 3,
            noOfStates = 4
        }
        #endregion
    }
}
