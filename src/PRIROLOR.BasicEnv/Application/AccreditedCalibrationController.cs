/*
 * Builds a calibration-reminder view with a heading label, four setup panels and a contact label.
 * The panels are bound to the NextCalibration, LastCalibration, CalibrationInterval and
 * AutomaticCalibrationReminder parameters. The constructor positions the panel, picks help text by
 * instrument type, creates the controls, then starts the active element manager and localization.
 * A handler on the system DateTimeFormat parameter reformats the two date panels, and Dispose
 * unsubscribes it. Entering the view moves the owning calibration page from its Done state back to
 * Enter and refreshes that page's UI state.
 */
using System.Drawing;
using System.Reflection;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class AccreditedCalibrationController : ViewController
    {
        private PageController pageController;

        private CppMultiLineLabel accredited;

        private CppMultiLineLabel contact;

        public AccreditedCalibrationController(IModel model, DynamicForm parent, PageController pageController) : 
            base(model, parent)
        {
            this.pageController = pageController;

            // set the view up to have the right size
            theViewPanel.Location = new Point(0, 60);
            theViewPanel.Row = 3;

            LocalName = "GUI.Calibration.Reminder";
            // Instrument types not listed here leave LocalHelp unset, so Help keeps whatever value
            // it already had.
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2270:
                    LocalHelp = "Help2270.AccreditedCalibration";
                    break;

                case InstrumentTypes.Type2250:
                    LocalHelp = "Help.AccreditedCalibration";
                    break;

                case InstrumentTypes.Type2250Light:
                    LocalHelp = "HelpLight.AccreditedCalibration";
                    break;

                case InstrumentTypes.Type2250MatronLight:
                    LocalHelp = "HelpMatronLight.AccreditedCalibration";
                    break;
            }

            InitializeParameters();
            InitActiveElementManager();

            model.Localization.Localize(this, "");
            Visible = false;

            // Dispose removes this subscription with an equal delegate built from the same target
            // and method, so the two lines must stay in step.
            model.SystemParameters["DateTimeFormat"].AfterChange += new ParameterEventHandler(DateTimerFormatAfterChangeHandler);
            Controller.viewName = "";
        }

        private void InitializeParameters()
        {
            accredited = new CppMultiLineLabel(theViewPanel);
            accredited.Bounds = new Rectangle(0, 0, 240, CppControlStyle.LineHeight * 2);
            accredited.ElementClass = ElementClass.Form;
            accredited.Text = model.Localization.GetString("GUI.Calibration.CalibrationAccredited");
            theViewPanel.CppControls.Add(accredited);

            SetupPanelController spc;
            // Insertion order matters: the date-format handler reaches the NextCalibration panel
            // as controllers[0] and the LastCalibration panel as controllers[1]. Adding a
            // controller ahead of these shifts both indexes.
            spc = new SetupPanelController(model, theViewPanel, form, 5, 0, "NextCalibration");
            controllers.Add(spc);
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
            ((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;

            // NextCalibration above is set read-only, while LastCalibration stays editable and
            // uses full date-and-time entry.
            spc = new SetupPanelController(model, theViewPanel, form, 6, 0, "LastCalibration");
            spc.FullDateTimeSetup = true;
            controllers.Add(spc);
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);

            //Interval
            controllers.Add(new SetupPanelController(model, theViewPanel, form, 7, 0, "CalibrationInterval"));
            theViewPanel.CppControls.Add(((SetupPanelController)
                controllers[controllers.Count - 1]).panel);

            //Automatic reminder next calibration
            controllers.Add(new SetupPanelController(model, theViewPanel, form, 8, 0, "AutomaticCalibrationReminder"));
            theViewPanel.CppControls.Add((( SetupPanelController )
                controllers[controllers.Count - 1]).panel);

            contact = new CppMultiLineLabel(theViewPanel);
            // The contact text starts eight line heights down and is three lines tall. The heading
            // above is two lines tall at the top of the panel.
            contact.Bounds = new Rectangle(0, CppControlStyle.LineHeight * 8, 
                240, CppControlStyle.LineHeight * 3);
            contact.ElementClass = ElementClass.Form;
            contact.Text = model.Localization.GetString("GUI.Calibration.CalibrationAccreditedContact");
            theViewPanel.CppControls.Add(contact);
        }

        public void Initialize()
        {
        }

        protected void DateTimerFormatAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Events raised by anything other than an IParameter are ignored.
            IParameter p = sender as IParameter;
            if (null == p)
            {
                return;
            }
            // Only value and default-value changes reformat the dates; other change parts fall
            // through and do nothing.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.DefaultValue:
                    // The new format string is copied to both output parameters first, so that
                    // UpdateValue(0) on each panel redraws with the new format.
                    model.OutputParameters["LastCalibration"].FormatOutput = p.ValueString;
                    model.OutputParameters["NextCalibration"].FormatOutput = p.ValueString;
                    ((SetupPanelController)controllers[1]).UpdateValue(0);
                    ((SetupPanelController)controllers[0]).UpdateValue(0);
                    break;
            }
        }

        public override void OnEnter()
        {
            // The base call shows the panel and starts focus handling before the page state is
            // adjusted. The casts below assume the constructor received a
            // CalibrationPageController, otherwise they throw InvalidCastException.
            base.OnEnter();

            // if done already, move to entry ... then done at the bottom
            if (((CalibrationPageController)pageController).UserState == CalibrationPageController.userStates.Done)
            {
                ((CalibrationPageController)pageController).UserState = 
                    CalibrationPageController.userStates.Enter;
            }

            // update the state of the calibration page controller
            ((CalibrationPageController)pageController).UpdateUIState();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            // The base ViewController constructor calls Localize before InitializeParameters has
            // created the labels. At that point controllers is still empty, and this guard keeps
            // the null labels from being touched.
            if (controllers.Count > 0)
            {
                // localize controls not connected to localization
                accredited.Text = model.Localization.GetString("GUI.Calibration.CalibrationAccredited");
                contact.Text = model.Localization.GetString("GUI.Calibration.CalibrationAccreditedContact");
            }

            return base.Localize(lm, assembly, contextName, contextName);
        }

        protected override  void Dispose(bool disposing)
        {
            // A second Dispose call returns at once, so child controllers are not disposed twice.
            if (disposed)
            {
                return;
            }

            try
            {
                lock (this)
                {
                    // Child cleanup, unsubscribing and localization removal run only for an
                    // explicit dispose, not for a finalizer-driven one.
                    if (disposing)
                    {
                        // disconnect all controllers
                        for (int i = 0, count = controllers.Count; i < count; i++)
                        {
                            ((Controller)controllers[i]).Dispose();
                        }

                        model.SystemParameters["DateTimeFormat"].AfterChange -= new ParameterEventHandler(DateTimerFormatAfterChangeHandler);
                        model.Localization.RemoveAutoLocalization(this, "");
                        Disconnect();
                    }
                }
            }
            finally
            {
                // Running the base dispose in finally lets base cleanup happen even if a child
                // controller throws while being disposed.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Child controllers are disconnected before the base view, the same order Connect uses for
        /// reconnection.
        /// </summary>
        public override void Disconnect()
        {
            // disconnect all of our controllers
            for (int i = 0, count = controllers.Count; i < count; i++)
            {
                ((Controller)controllers[i]).Disconnect();
            }

            base.Disconnect();
        }

        public override void Connect()
        {
            // reconnect all of our controllers
            for (int i = 0, count = controllers.Count; i < count; i++)
            {
                ((Controller)controllers[i]).Connect();
            }

            base.Connect();
        }

        // *************************************************
        #region Serialization

        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }

        /// <summary>
        /// Writes nothing, so this view adds no XML of its own; ParseElement likewise reads
        /// nothing.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
        }
        #endregion
    }
}
