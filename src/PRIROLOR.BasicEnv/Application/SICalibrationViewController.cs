/*
 * Builds the sound intensity calibration view and keeps its one button in step with the
 * calibration run. The view holds a dual bar graph of the 100 ms levels, panels for calibration
 * time, the sensitivity of each channel, and ambient temperature and pressure, plus that button.
 * UpdateValue reacts to CalibrationState by moving the UserState of the
 * SICalibrationPageController and changing the button caption. The click handler reads the same
 * UserState to choose which command to put to the dispatcher, so that UserState is the state the
 * two share. OnEnter and OnExit are guarded by the active flag, so the initialize and terminate
 * commands and the CalibrationChannel handler are issued once per entry and exit.
 */
using System;
using System.Threading;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// SICalibrationView controller, controls the SICalibrationView
    /// GUI updates the parameters
    /// </summary>
    public class SICalibrationViewController : ViewController
    {
        /// <summary>
        /// Stored as the base type, but every use casts it to SICalibrationPageController, so any
        /// other page controller type makes those casts give null and the member accesses throw.
        /// </summary>
        private PageController pageController; // SICalibrationPageController;
        private CppLabel calibrationButton;
        private SetupPanelController setupPanelCalibrationTime;
        private SetupPanelController setupPanelCalibrationSensitivityCh1;
        private SetupPanelController setupPanelCalibrationSensitivityCh2;
        private SetupPanelController setupPanelCalibrationAmbientTemperature;
        private SetupPanelController setupPanelCalibrationAmbientPressure;
        /// <summary>
        /// This field and setupPanelTransducerId are not assigned in this class;
        /// UpdateTransducerParameters initializes them only when they are non-null.
        /// </summary>
        private SetupPanelController setupPanelCalibrationDeviationFromInitial;
        private SetupPanelController setupPanelTransducerId;

        /// <summary>
        /// Makes OnEnter and OnExit idempotent, so a second call without the opposite call returns
        /// at once.
        /// </summary>
        private bool active = false;

        public SICalibrationViewController(IModel model, DynamicForm parent, PageController pageController)
            : base(model, parent)
        {
            this.pageController = pageController;

            // The panel starts at grid row 3; the button's vertical position is computed relative
            // to this row.
            theViewPanel.Location = new System.Drawing.Point(0, 60);
            theViewPanel.Row = 3;
            this.LocalName = "GUI.Calibration.SICalibrationView";
            this.LocalHelp = "Help2270.SICalibrationView";
            Controller tmp = null;

            // Added first, so it sits at controllers[0]; SetActiveBarGraphChannels relies on that
            // index. It shows two decimals.
            tmp = new DualBarGraphController(model, theViewPanel, form, 0, 3, "LCZF(100ms)", "LCZF(100ms)-Ch2");
            controllers.Add(tmp);
            (tmp as DualBarGraphController).NoOfDecimals = 2;

            // The order of additions fixes the indices: 0 bar graph, 1 time, 2 and 3
            // sensitivities, 4 temperature, 5 pressure. SetupChangesLocked addresses 2 to 5
            // directly, so inserting a controller earlier shifts them. The time panel is made
            // read-only below and is outside that property, so it always stays read-only.
            setupPanelCalibrationTime = new SetupPanelController(model, theViewPanel, form, 7, 0, "CalibrationTime");
            controllers.Add(setupPanelCalibrationTime);
            // The new controller's panel must also be added to the view panel's controls, or it is
            // not part of the view.
            theViewPanel.CppControls.Add((controllers[controllers.Count - 1] as SetupPanelController).panel);
            (controllers[controllers.Count - 1] as SetupPanelController).ReadOnly = true;

            // The parameter name is the base name with the channel name appended. The same naming
            // is used again in UpdateTransducerParameters.
            this.setupPanelCalibrationSensitivityCh1 = new SensitivityPanelController(model, this.theViewPanel, form, 8, 0, "CalibrationSensitivity" + Model.ChannelName(TChannels.Ch1));
            controllers.Add(this.setupPanelCalibrationSensitivityCh1);
            this.theViewPanel.CppControls.Add((this.controllers[this.controllers.Count - 1] as SensitivityPanelController).panel);
            // Overwrites the system parameter's LocalName with a per-channel localized caption, so
            // the two sensitivity panels can be told apart.
            IParameter par = model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch1)];
            par.LocalName = model.Localization.GetString("GUI.CalibrationSensitivityCh1");

            this.setupPanelCalibrationSensitivityCh2 = new SensitivityPanelController(model, this.theViewPanel, form, 9, 0, "CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2));
            controllers.Add(this.setupPanelCalibrationSensitivityCh2);
            this.theViewPanel.CppControls.Add((this.controllers[this.controllers.Count - 1] as SensitivityPanelController).panel);
            par = model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)];
            par.LocalName = model.Localization.GetString("GUI.CalibrationSensitivityCh2");
            
            // Temperature and pressure stay editable unless SetupChangesLocked is set to true.
            setupPanelCalibrationAmbientTemperature = new SetupPanelController(model, theViewPanel, form, 10, 0, "AmbientTemperature");
            controllers.Add(setupPanelCalibrationAmbientTemperature);
            theViewPanel.CppControls.Add((controllers[controllers.Count - 1] as SetupPanelController).panel);

            setupPanelCalibrationAmbientPressure = new SetupPanelController(model, theViewPanel, form, 11, 0, "AmbientPressure");
            controllers.Add(setupPanelCalibrationAmbientPressure);
            theViewPanel.CppControls.Add((controllers[controllers.Count - 1] as SetupPanelController).panel);

            // The button is a CppLabel styled as a button, not a controller. For that reason
            // Dispose must unhook, remove and dispose it by hand. No caption is set here;
            // UpdateValue supplies it once CalibrationState arrives.
            calibrationButton = new CppLabel(theViewPanel);
            calibrationButton.Row = 12;
            calibrationButton.Column = 7;
            calibrationButton.TextAlign = CppTextAlign.MiddleCenter;
            // Y is 21 pixels per grid row below the panel's row: (12 − 3) × 21 = 189.
            calibrationButton.Location = new System.Drawing.Point(55, 21 * (calibrationButton.Row - theViewPanel.Row));
            calibrationButton.Size = new System.Drawing.Size(130, 30);
            calibrationButton.ElementClass = ElementClass.Button;
            calibrationButton.ActivePossible = true;
            calibrationButton.Border = Presentation.BorderStyle.BorderNone;
            theViewPanel.CppControls.Add(calibrationButton);
            calibrationButton.Click += new EventHandler(calibrationButton_Click);
            calibrationButton.Visible = true;

            // Index order matters: UpdateValue reads parameters[1] as the calibration state text.
            // Only CalibrationState is acted on by name; the other two reach just the refresh
            // calls at the end of UpdateValue.
            parameterNames = new string[3];
            parameters = new IParameter[3];
            parameterNames[0] = "CalibrationChannel";
            parameterNames[1] = "CalibrationState";
            parameterNames[2] = "MeasState";

            InitActiveElementManager();
            viewName = "";
        }

        /// <summary>
        /// Enables bar graph channels to match the selection. Any ChannelUsed value not listed
        /// leaves both flags as they were.
        /// </summary>
        public void SetActiveBarGraphChannels(ChannelUsed activeChannels)
        {
            switch (activeChannels)
            {
                case ChannelUsed.Channel1:
                    (controllers[0] as DualBarGraphController).Ch1Enabled = true;
                    (controllers[0] as DualBarGraphController).Ch2Enabled = false;
                    break;
                case ChannelUsed.Channel2:
                    (controllers[0] as DualBarGraphController).Ch1Enabled = false;
                    (controllers[0] as DualBarGraphController).Ch2Enabled = true;
                    break;
                case ChannelUsed.BothChannels:
                    (controllers[0] as DualBarGraphController).Ch1Enabled = true;
                    (controllers[0] as DualBarGraphController).Ch2Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Updates the calibration button and the calibration parameters on a parameter change
        /// </summary>
        /// <param name="index"></param>
        public override void UpdateValue(Int32 index)
        {
            // Undefined or missing parameters return before the unit and transducer refresh too.
            IParameter par = parameters[index];
            if (par == null || par.Undefined)
            {
                return;
            }
            ILocalizationManager loc = model.Localization;
            // Only CalibrationState is handled here; every other name falls through to the refresh
            // at the end.
            switch (par.Name)
            {
                #region CalibrationState
                case "CalibrationState":
                    {
                        // Two-level dispatch: first on the page's UserState, then on the state
                        // just reported. A state not listed for the current UserState changes
                        // nothing.
                        switch ((pageController as SICalibrationPageController).UserState)
                        {
                            // In Enter, idle and finished states show Start. Detection,
                            // stable-level and first-measurement states mean a run is under way,
                            // so UserState moves to Calibrating and the button offers Stop.
                            case SICalibrationPageController.userStates.Enter:
                                {
                                    switch ((CalibrationState)par.Value)
                                    {
                                        case CalibrationState.Stopped:
                                        case CalibrationState.Failed:
                                        case CalibrationState.LevelStableOutOfRange:
                                        case CalibrationState.UserReject:
                                        case CalibrationState.Calib4231:
                                        case CalibrationState.Calib3541:
                                        case CalibrationState.Calib4297:
                                        case CalibrationState.CalibCustom:
                                            calibrationButton.Text = loc.GetString("GUI.Calibration.SIStart");
                                            calibrationButton.Enabled = true;
                                            break;
                                        case CalibrationState.LevelDetect4231Ch1Ch2:
                                        case CalibrationState.LevelDetect4297Ch1Ch2:
                                        case CalibrationState.LevelDetectCustomCh2:
                                        case CalibrationState.LevelStable4231Ch1Ch2:
                                        case CalibrationState.LevelStable4297Ch1Ch2:
                                        case CalibrationState.LevelStableCustomCh2:
                                        case CalibrationState.FirstMeasDone4231:
                                        case CalibrationState.FirstMeasDoneCustom:
                                        case CalibrationState.LevelDetect:
                                            (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Calibrating;
                                            calibrationButton.Text = loc.GetString("GUI.Calibration.SIStop");
                                            calibrationButton.Enabled = true;
                                            break;
                                        default: break;
                                    }
                                    break;
                                }
                            case SICalibrationPageController.userStates.Calibrating:
                                switch ((CalibrationState)par.Value)
                                {
                                    // Success returns UserState to Enter without changing the
                                    // caption here. The message joining the state text and the
                                    // out-of-range warning is shown only if the user did not press
                                    // Stop; userCancel is not reset in this method.
                                    case CalibrationState.Success:
                                        (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Enter;
                                        if (!((pageController as SICalibrationPageController).userCancel))
                                        {
                                            (pageController as SICalibrationPageController).calibrationStatusPanel.Message = parameters[1].Text() + ". " + model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
                                        }
                                        break;
                                    // Failures, rejections and stops end the run: back to Enter
                                    // with Start offered.
                                    case CalibrationState.FailedFieldCheckLevel:
                                    case CalibrationState.FailedFieldCheckDirection:
                                    case CalibrationState.UserRejectPhase:
                                    case CalibrationState.Stopped:
                                    case CalibrationState.Failed:
                                    case CalibrationState.LevelStableOutOfRange:
                                    case CalibrationState.UserReject:
                                        (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Enter;
                                        calibrationButton.Text = loc.GetString("GUI.Calibration.SIStart");
                                        calibrationButton.Enabled = true;
                                        break;
                                    // A finished phase measurement waits for the user, who is
                                    // offered Continue.
                                    case CalibrationState.PhaseMeasurementDone:
                                        (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Wait;
                                        calibrationButton.Text = loc.GetString("GUI.Calibration.Continue");
                                        calibrationButton.Enabled = true;
                                        break;
                                    default: break;
                                }
                                break;
                            // From Wait, a stable-level or custom first-measurement state resumes
                            // Calibrating with Stop offered. FirstMeasDone4231 keeps the view in
                            // Wait.
                            case SICalibrationPageController.userStates.Wait:
                                switch ((CalibrationState)par.Value)
                                {
                                    case CalibrationState.LevelStable4231Ch1Ch2:
                                    case CalibrationState.LevelStable4297Ch1Ch2:
                                    case CalibrationState.LevelStableCustomCh2:
                                    case CalibrationState.FirstMeasDoneCustom:
                                        (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Calibrating;
                                        calibrationButton.Text = loc.GetString("GUI.Calibration.SIStop");
                                        calibrationButton.Enabled = true;
                                        break;
                                    case CalibrationState.FirstMeasDone4231:
                                        break;
                                    default: break;
                                }
                                break;
                            // In Done, the caption is Exit whatever state value arrived.
                            case SICalibrationPageController.userStates.Done:
                                calibrationButton.Text = loc.GetString("GUI.Calibration.Exit");
                                calibrationButton.Enabled = true;
                                break;

                            default: break;
                        }
                        break;
                    }
                #endregion
            }
            // Runs after every defined update. Both methods return early unless the calibration
            // page is open.
            UpdateUnitOfCalibrationParameters();
            UpdateTransducerParameters();
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// Reacts only to value changes of CalibrationChannel. On a 2270 it forces ChannelUsed to
        /// both channels, whichever channel was chosen.
        /// </summary>
        private void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter calibPar = (IParameter)sender;
            ILocalizationManager loc = model.Localization;

            if (eventArgs.Part != ParameterChange.Value)
            {
                return;
            }

            switch (calibPar.Name)
            {
                case "CalibrationChannel":
                    {
                        if (model.InstrumentType == InstrumentTypes.Type2270)
                        {
                            // set BarGraph to Both Ch1 and Ch2
                            model.SetupParameters["ChannelUsed"].Value = ChannelUsed.BothChannels;
                        }
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Event on label calibration button event.
        /// Commands the Dispatcher ApplicationController dependent on the calibration state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void calibrationButton_Click(object sender, EventArgs e)
        {
            // Assumes the sender is a CppLabel; it is marked active before the command is chosen.
            CppLabel label = sender as CppLabel;
            label.IsActive = true;
            // Enter sends Start, Calibrating sends Stop and sets userCancel, which suppresses the
            // Success message, and Wait sends Continue. Done leaves for the measurement page.
            // UserState itself is not changed here; it moves only when UpdateValue sees the
            // resulting CalibrationState.
            switch ((pageController as SICalibrationPageController).UserState)
            {
                case SICalibrationPageController.userStates.Enter:
                    this.form.Dispatcher.PutCommand("StartCalibration");
                    break;
                case SICalibrationPageController.userStates.Calibrating:
                    this.form.Dispatcher.PutCommand("StopCalibration");
                    (pageController as SICalibrationPageController).userCancel = true;
                    break;
                case SICalibrationPageController.userStates.Wait:
                    this.form.Dispatcher.PutCommand("ContinueCalibration");
                    break;
                case SICalibrationPageController.userStates.Done:
                    this.applicationController.OnEnterMeasurementPage();
                    break;
                case SICalibrationPageController.userStates.PhaseCalibrating:
                case SICalibrationPageController.userStates.PResIVerify:
                    break;
                default: break;
            }
        }

        private void UpdateUnitOfCalibrationParameters()
        {
            // Guards against changing units while the calibration page is closed, as the comment
            // below states.
            if (!(pageController as SICalibrationPageController).IsCalibrationPageOpen)
            {
                // Don't update units if not in calibration page, for this may mistakenly alter main page units
                return;
            }

            IUnit unitSel = null;
            IParameter measPar = null;
            IParameter barGraphPar = null;
            // Loops over Ch1 and Ch2 inclusive by stopping before Ch2 + 1.
            for (TChannels chIndex = TChannels.Ch1; chIndex < TChannels.Ch2 + 1; chIndex++)
            {
                // We have to update the units here, for we could be in Phase 2.
                Hardware.FamilyEnum family = model.GetCurrentTransducer(chIndex).Family;
                // Auxiliary gives V, Accelerometer gives m/s², and every other family, including
                // Unknown, gives dB.
                if (family == Hardware.FamilyEnum.Auxiliary)
                {
                    unitSel = ModelUnits.UnitV;
                }
                else if (family == Hardware.FamilyEnum.Accelerometer)
                {
                    unitSel = ModelUnits.UnitmPers2;
                }
                else if (family == Hardware.FamilyEnum.Unknown)
                {
                    unitSel = ModelUnits.UnitdB;
                }
                else
                {
                    unitSel = ModelUnits.UnitdB;
                }

                // Both the broadband and the 100 ms bar graph outputs of the channel get the same
                // unit.
                measPar = model.OutputParameters["LCZF" + Model.ChannelName(chIndex)];
                barGraphPar = model.OutputParameters["LCZF(100ms)" + Model.ChannelName(chIndex)];

                // The UserObject of the unit being replaced is read first and written onto the new
                // unit, so it survives the swap.
                object o = measPar.UnitOutput.UserObject;
                measPar.UnitOutput = unitSel;
                measPar.UnitOutput.UserObject = o;

                o = barGraphPar.UnitOutput.UserObject;
                barGraphPar.UnitOutput = unitSel;
                barGraphPar.UnitOutput.UserObject = o;
            }
        }

        /// <summary>
        /// Updates the GUI values for calibration time, sensitivities and present TransducerId
        /// </summary>
        private void UpdateTransducerParameters()
        {
            if (!(pageController as SICalibrationPageController).IsCalibrationPageOpen)
            {
                // Don't update parameters if not in calibration page, for this may mistakenly alter main page parameters
                return;
            }

            // Channel2 selects Ch2; Channel1, BothChannels or any other value leave Ch1.
            ChannelUsed chUsed = (ChannelUsed)(model.OutputParameters["CalibrationChannel"].Value);
            TChannels theCh = TChannels.Ch1;
            switch (chUsed)
            {
                case ChannelUsed.Channel1: theCh = TChannels.Ch1; break;
                case ChannelUsed.Channel2: theCh = TChannels.Ch2; break;
            }
            string isCh = Model.ChannelName(theCh);

            // Calibration time follows the selected channel, while both sensitivity panels are
            // always reloaded.
            setupPanelCalibrationTime.Initialize(model, model.SystemParameters["CalibrationTime" + isCh]);
            setupPanelCalibrationSensitivityCh1.Initialize(model, model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch1)]);
            setupPanelCalibrationSensitivityCh2.Initialize(model, model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
            if (setupPanelCalibrationDeviationFromInitial != null)
            {
                setupPanelCalibrationDeviationFromInitial.Initialize(model, model.SystemParameters["CalibrationDeviationFromInitial" + isCh]);
            }
            if (setupPanelTransducerId != null)
            {
                setupPanelTransducerId.Initialize(model, model.SystemParameters["TransducerId" + isCh]);
            }
        }


        /// <summary>
        /// Steps, in order: mark both LCZF outputs undefined, subscribe to CalibrationChannel, set
        /// units, run the base entry, then put InitializeCalibration. After that it loads the
        /// transducer panels, resets UserState to Enter and updates the page UI before
        /// reconnecting.
        /// </summary>
        public override void OnEnter()
        {
            if (this.active)
            {
                return;
            }
            this.active = true;

            model.OutputParameters["LCZF"].Undefined = true;
            model.OutputParameters["LCZF-Ch2"].Undefined = true;
            // Removed again in OnExit; the active flag keeps it from being added twice.
            model.OutputParameters["CalibrationChannel"].AfterChange += new ParameterEventHandler(myParameter_AfterChange);
            this.UpdateUnitOfCalibrationParameters();

            base.OnEnter();
            form.Dispatcher.PutCommand("InitializeCalibration");

            this.UpdateTransducerParameters();

            (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.Enter;
            (pageController as SICalibrationPageController).UpdateUIState();

            ReConnect();
        }

        public override void OnExit()
        {
            if (!this.active)
            {
                return;
            }
            this.active = false;

            // A new delegate instance removes the earlier one because delegates compare equal by
            // target and method.
            model.OutputParameters["CalibrationChannel"].AfterChange -= new ParameterEventHandler(myParameter_AfterChange);

            base.OnExit();
            // TerminateCalibration is queued after the base exit, before the controllers are
            // disconnected.
            form.Dispatcher.PutCommand("TerminateCalibration");

            this.DeConnect();
        }

        /// <summary>
        /// Holds the object's monitor during cleanup; base.Dispose runs in finally even if cleanup
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    Monitor.Enter(this);
                    if (disposing)
                    {
                        // Cleanup controllers.
                        Int32 nController = controllers.Count;
                        // Disposes each child controller. After that, this.Disconnect calls the
                        // override below on the same controllers and then the base.
                        for (int i = 0; i < nController; i++)
                        {
                            (controllers[i] as Controller).Dispose();
                        }
                        this.Disconnect();

                        // remember to cleanup my removed controls since this control is not controller.
                        calibrationButton.Click -= new EventHandler(calibrationButton_Click);
                        theViewPanel.CppControls.Remove(calibrationButton);
                        calibrationButton.Dispose();
                        calibrationButton = null;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Disconnect all controllers from Model
        /// </summary>
        public override void Disconnect()
        {
            // Children are disconnected first, then the base; Connect below uses the same order.
            Int32 nController = controllers.Count;
            for (int i = 0; i < nController; i++)
            {
                (controllers[i] as Controller).Disconnect();
            }
            base.Disconnect();
        }

        /// <summary>
        /// Connect all controllers from Model
        /// </summary>
        public override void Connect()
        {
            Int32 nController = controllers.Count;
            for (int i = 0; i < nController; i++)
            {
                (controllers[i] as Controller).Connect();
            }
            base.Connect();
        }

        /// <summary>
        /// Exposes the button for code outside this view.
        /// </summary>
        public CppLabel CalibrationButton
        {
            get { return calibrationButton; }
        }

        /// <summary>
        /// Write-only. True makes indices 2 to 5 read-only: sensitivity Ch1, sensitivity Ch2,
        /// temperature and pressure.
        /// </summary>
        public bool SetupChangesLocked
        {
            set
            {
                (this.controllers[2] as SensitivityPanelController).ReadOnly = value;
                (this.controllers[3] as SensitivityPanelController).ReadOnly = value;
                (this.controllers[4] as SetupPanelController).ReadOnly = value;
                (this.controllers[5] as SetupPanelController).ReadOnly = value;
            }
        }


        /// <summary>BKXmlParse, parses the xml element
        /// </summary>
        /// <param name="xmlReader">XmlTextReader: xmlReader - The XML Text Reader Object to use for parsing </param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }

        /// <summary>
        /// Nothing is read from or written to XML for this view; both overrides are empty.
        /// </summary>
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
        }
    }
}
