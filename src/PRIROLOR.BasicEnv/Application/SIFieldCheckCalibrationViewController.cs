/*
 * Drives the intensity field check view: a spectrum of instantaneous intensity, an elapsed time
 * panel, and one button. CalibrationState, seen in UpdateValue, sets the button caption and a
 * private guiState. A click puts StartFieldCheck or StopFieldCheck to the dispatcher according to
 * guiState. Around the second pass the click also rescales the spectrum's Y axis; yMax and yMin
 * hold the range saved on entry or before rescaling and restore it on stop or exit. When the first
 * pass is done, the spectrum cursor is moved to the highest non-excluded band.
 */
using System;
using System.Threading;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// SIFieldCheckCalibrationView controller, controls the SIFieldCheckCalibrationView
    /// GUI updates the parameters
    /// </summary>
    public class SIFieldCheckCalibrationViewController : ViewController
    {
        /// <summary>
        /// Which command the button sends next. It is not set in the constructor, so it starts at
        /// Start, the enum default.
        /// </summary>
        private enum GuiState { Start, Stop };
        private PageController pageController;// SICalibrationPageController
        private CppLabel fieldCheckButton;
        private GuiState guiState;
        /// <summary>
        /// The saved spectrum Y range, restored on stop in final states and on exit.
        /// </summary>
        private short yMax, yMin;
        /// <summary>
        /// Makes OnEnter and OnExit idempotent.
        /// </summary>
        private bool active = false;


        public SIFieldCheckCalibrationViewController(IModel model, DynamicForm parent, PageController pageController)
            : base(model, parent)
        {
            this.pageController = pageController;

            theViewPanel.Location = new System.Drawing.Point(0, 60);
            theViewPanel.Row = 3;
            this.LocalName = "GUI.Calibration.FieldCheckView";
            this.LocalHelp = "Help2270.SIFieldCheckView";
            Controller tmp = null;

            // The spectrum is the first controller, so every later access reaches it as
            // controllers[0].
            tmp = new SISpectrumController(model, (CppControl)theViewPanel, form, true, true, false, "IntensityCPBZInst100ms", noParameterName);
            controllers.Add(tmp);
            (tmp as SISpectrumController).Spectrum.Row = 3;
            (tmp as SISpectrumController).Spectrum.Column = 0;
            (tmp as SISpectrumController).ControllerName = "Field";

            // Shows ElapsedTime in an extra-extra-large value panel.
            ValuePanelController vTime = new ValuePanelController(model, (CppControl)theViewPanel, form, CppValuePanel.PanelSizes.ExtraExtraLarge, false);
            // multifunctionpanel
            vTime.Initialize(model, null, null, null, 0, 11, model.OutputParameters["ElapsedTime"], 0);
            controllers.Add(vTime);

            fieldCheckButton = new CppLabel(theViewPanel);
            fieldCheckButton.Row = 12;
            fieldCheckButton.Column = 0;
            fieldCheckButton.TextAlign = CppTextAlign.MiddleCenter;
            // Y is (12 − 3) × 21 = 189 pixels below the panel top.
            fieldCheckButton.Location = new System.Drawing.Point(62, 21 * (fieldCheckButton.Row - theViewPanel.Row));
            fieldCheckButton.Size = new System.Drawing.Size(116, 30);
            fieldCheckButton.ElementClass = ElementClass.Button;
            fieldCheckButton.ActivePossible = true;
            fieldCheckButton.Border = Presentation.BorderStyle.BorderNone; 
            // The initial caption matches the initial guiState of Start.
            fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.StartFieldCheck");
            fieldCheckButton.Click += new EventHandler(FieldCheckButton_Click);
            theViewPanel.CppControls.Add(fieldCheckButton);

            InitActiveElementManager();
            viewName = "";

            // Only CalibrationState is watched, at index 0.
            parameterNames = new string[1];
            parameters = new IParameter[1];
            parameterNames[0] = "CalibrationState";
        }

        public override void OnEnter()
        {
            if (this.active)
            {
                return;
            }
            this.active = true;

            base.OnEnter();
            // InitializeFieldCheck is queued, then the current Y range is saved and UserState is
            // set to FieldCheck.
            form.Dispatcher.PutCommand("InitializeFieldCheck");
            yMax = (controllers[0] as SISpectrumController).Spectrum.YMaxValue;
            yMin = (controllers[0] as SISpectrumController).Spectrum.YMinValue;
            (pageController as SICalibrationPageController).UserState = SICalibrationPageController.userStates.FieldCheck;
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

            base.OnExit();
            // Restores the range saved on entry or at the second-pass start, so the 0 to 500 scale
            // does not leak out of this view.
            form.Dispatcher.PutCommand("TerminateFieldCheck");
            (controllers[0] as SISpectrumController).Spectrum.YMaxValue = yMax;
            (controllers[0] as SISpectrumController).Spectrum.YMinValue = yMin;
            
            this.DeConnect();
        }
        /// <summary>
        /// Event on label field check button event.
        /// Commands the Dispatcher ApplicationController dependent on the field check state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FieldCheckButton_Click(object sender, EventArgs e)
        {
            // Read directly from SystemParameters rather than from the watched parameters array.
            IParameter calibrationState = model.SystemParameters["CalibrationState"];

            switch (guiState)
            {
                case GuiState.Start:
                    form.Dispatcher.PutCommand("StartFieldCheck");
                    // Starting from FirstPassDoneFieldCheck, the second pass, first saves the
                    // current range and then fixes the axis to 0 to 500.
                    if ((CalibrationState)(calibrationState.Value) == CalibrationState.FirstPassDoneFieldCheck)
                    {
                        yMax = (controllers[0] as SISpectrumController).Spectrum.YMaxValue;
                        yMin = (controllers[0] as SISpectrumController).Spectrum.YMinValue;
                        (controllers[0] as SISpectrumController).Spectrum.YMaxValue = 500;
                        (controllers[0] as SISpectrumController).Spectrum.YMinValue = 0;
                    }
                    break;
                case GuiState.Stop:
                    form.Dispatcher.PutCommand("StopFieldCheck");
                    // Stopping in a failed, finished or successful state puts the saved range
                    // back; other states keep the 0 to 500 scale.
                    if ((CalibrationState)(calibrationState.Value) == CalibrationState.FailedFieldCheckDirection 
                        || (CalibrationState)(calibrationState.Value) == CalibrationState.FailedFieldCheckLevel
                        || (CalibrationState)(calibrationState.Value) == CalibrationState.MeasurementDoneFieldCheck
                        || (CalibrationState)(calibrationState.Value) == CalibrationState.SuccessFieldCheck)
                    {
                        (controllers[0] as SISpectrumController).Spectrum.YMaxValue = yMax;
                        (controllers[0] as SISpectrumController).Spectrum.YMinValue = yMin;
                    }
                    break;
                default: break;
            }
        }

        public override void UpdateValue(Int32 index)
        {
            // Undefined or missing parameters are ignored.
            IParameter par = parameters[index];
            if (par == null || par.Undefined)
            {
                return;
            }

            switch (par.Name)
            {
                #region CalibrationState
                case "CalibrationState":
                    {
                        // Stopped changes nothing. Each other listed state sets a caption and
                        // guiState; Finish states keep Stop, so the final click sends
                        // StopFieldCheck and restores the range.
                        switch ((CalibrationState)par.Value)
                        {
                            case CalibrationState.Stopped:
                                {
                                    break;
                                }
                            case CalibrationState.CalibFieldCheck:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.StartFieldCheck");
                                    guiState = GuiState.Start;
                                    break;
                                }
                            case CalibrationState.FirstPassFieldCheck:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.StopFirstPassFieldCheck");
                                    guiState = GuiState.Stop;
                                    break;
                                }
                            case CalibrationState.FirstPassDoneFieldCheck:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.StartSecondPassFieldCheck");
                                    // Finds the highest band in the first half of the level array,
                                    // skipping excluded bands. The excluded list is
                                    // OctExcludedBands when the bandwidth is third octaves, else
                                    // ExcludedBands. With d = {10, 30, 30, 5, ...} and none
                                    // excluded, maxInd is 2, because >= lets a later tie win. If
                                    // every band is excluded, maxInd stays 0.
                                    IParameter par1 = model.OutputParameters["IntensityCPBLZeq"];
                                    short[] d = (short[])par1.Value;
                                    Boolean active = (CpbBandwidth.ThirdOctaves == (CpbBandwidth)(model.SetupParameters["CPBBandwidth"].Value));
                                    IParameter ex = ((active ? model.SetupParameters["OctExcludedBands"] : model.SetupParameters["ExcludedBands"]));
                                    Boolean[] excluded = (Boolean[])ex.Value;
                                    Int32 maxInd = 0;
                                    short maxValue = short.MinValue;
                                    for (Int32 i = 0; i < d.Length / 2; i++)
                                    {
                                        if (!excluded[i] && d[i] >= maxValue)
                                        {
                                            maxValue = d[i];
                                            maxInd = i;
                                        }
                                    }

                                    ((controllers[0] as SISpectrumController)).Spectrum.Cursor = maxInd;

                                    // The next click sends StartFieldCheck, which begins the
                                    // second pass and rescales the axis.
                                    guiState = GuiState.Start;
                                    break;
                                }
                            case CalibrationState.SecondPassFieldCheck:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.StopSecondPassFieldCheck");
                                    guiState = GuiState.Stop;
                                    break;
                                }
                            case CalibrationState.FailedFieldCheckLevel:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.Finish");
                                    guiState = GuiState.Stop;
                                    break;
                                }
                            // Handled exactly like SuccessFieldCheck through goto case.
                            case CalibrationState.MeasurementDoneFieldCheck:
                                {
                                    // Intentionally fall through
                                    goto case CalibrationState.SuccessFieldCheck;
                                }
                            case CalibrationState.SuccessFieldCheck:
                                {
                                    fieldCheckButton.Text = model.Localization.GetString("GUI.Calibration.Finish");
                                    guiState = GuiState.Stop;
                                    break;
                                }
                            default: break;
                        }
                        break;
                    }
                #endregion
            }
        }


        /// <summary>
        /// Unhooks the button and disposes each controller, nulling its slot and clearing the list;
        /// base.Dispose runs in finally.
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
                        fieldCheckButton.Click -= new EventHandler(FieldCheckButton_Click);
                        Int32 nController = controllers.Count;
                        for (int i = 0; i < nController; i++)
                        {
                            (controllers[i] as Controller).Dispose();
                            controllers[i] = null;
                        }
                        controllers.Clear();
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
        /// Children are connected first, then the base; Disconnect follows the same order.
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

   
        public override void Disconnect()
        {
            Int32 nController = controllers.Count;
            for (int i = 0; i < nController; i++)
            {
                (controllers[i] as Controller).Disconnect();
            }
            base.Disconnect();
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
