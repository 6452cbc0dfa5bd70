using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    using System.Xml;
    using System;
    using System.Windows.Forms;
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// This class implements the page controller for the Timer Settings page
    /// </summary>
    public class TimersPageController : PageController
    {
        #region members
        /// <summary>
        /// The timers setup panel is shared by the page and its only view controller, viewList[0].
        /// Visibility and disposal follow the page.
        /// </summary>
        private CppTimersSetupPanel statusPanel;
        #endregion


        #region constructor

        /// <summary>
        /// The constructor for the Timers Settings page controller
        /// </summary>
        /// <param name="model">The data model</param>
        /// <param name="parent">The DynamicForm in the GUI notebook</param>
        /// <param name="xmlReader">A xmlReader if the page should be initialized</param>
        public TimersPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader) :
            base(model, parent)
        {
            statusPanel = new CppTimersSetupPanel(parent.MainPanel);
            statusPanel.Row = 1;
            statusPanel.Column = 0;
            statusPanel.ElementClass = ElementClass.Status;
            parent.MainPanel.CppControls.Add(statusPanel);

            // A null reader means a fresh page with default settings. Parsing happens before the
            // view controller is created.
            if (xmlReader != null)
            {
                ParseObject(xmlReader, "TimersSetup");
            }

            // Enter and Exit cast viewList[0] to TimersViewController, so this must remain the
            // first and only view added.
            TimersViewController viewController = new TimersViewController(model, parent, statusPanel, this, this.type);
            viewList.Add(viewController);

            Enter += new EnterPageHandler(EnterTimersSetupPage);
            Exit += new EventHandler(ExitTimersSetupPage);

            // The page starts hidden. The Visible override also hides the status panel, which is
            // why statusPanel must be assigned before this line.
            Visible = false;

            this.LocalTitle = "GUI.TIMERSSETUP";

            ConnectToLocalization();
            Controller.pageName = "";

        }


        #endregion

        #region Visible property
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                // The status panel is a separate control on MainPanel, so it has to be shown and
                // hidden together with the page.
                statusPanel.Visible = value;
            }
        }

        /// <summary>
        /// Implement IDispose.
        /// </summary>
        /// <param name="disposing">True if explicit disposal</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing)
                        {
                            // These handlers are removed before the panel is disposed, so a late
                            // enter or exit event cannot reach a disposed view.
                            Enter -= new EnterPageHandler(EnterTimersSetupPage);
                            Exit -= new EventHandler(ExitTimersSetupPage);

                            ((DynamicForm)parent).MainPanel.CppControls.Remove(statusPanel);
                            statusPanel.Dispose();
                            statusPanel = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        #endregion

        /// <summary>
        /// Java-like serialization
        /// </summary>
        /// <param name="xmlReader">The BKXmlTextReader instance to parse from</param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }

        /// <summary>
        /// Implement Xml serialization
        /// </summary>
        /// <param name="xmlTextWriter">The Xml writer instance</param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
        }


        #region Private methods

        /// <summary>
        /// This method is executed when the Timers Settings page is entered.
        /// </summary>
        /// <param name="sender">The object that broadcast the event</param>
        /// <param name="e">The PageEnterArgs for the TimersSetup page</param>
        private void EnterTimersSetupPage(object sender, PageEnterArgs e)
        {
            // The title panel's application switching is turned off while this settings page is
            // shown.
            form.TitlePanel.ChangeApplicationPossible(false, false);
            form.ViewTabPanel.Visible = false;
            //The main PageController will let us control the statuspanel so it wont take back control
            //while we are visiting. The main PageController relies on its ViewControllers to tell if
            //it has control of the statuspanel or not.
            form.StatusPanel.Visible = false;

            ((TimersViewController)viewList[0]).OnEnter(e);
        }

        /// <summary>
        /// This method is executed when the Timers Settings page is left.
        /// </summary>
        /// <param name="sender">The object that broadcast the event</param>
        /// <param name="e">The event PageEnterArgs for the TimersSettings page</param>
        private void ExitTimersSetupPage(object sender, EventArgs e)
        {
            ((TimersViewController)viewList[0]).OnExit();
        }
        #endregion

    }

} //namespace
