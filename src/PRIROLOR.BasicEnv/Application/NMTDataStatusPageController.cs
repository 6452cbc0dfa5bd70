/*
 * Runs the NMT data status page. The constructor builds a hidden status panel, registers it with
 * the form's main panel, reads its views from XML and declares five parameters to watch. Entering
 * the page connects, hooks the Clear button and the view-tab selection, and shows the panel with
 * the current view. Exiting undoes these steps and disconnects. The Clear button sends a command
 * through the form's dispatcher, and UpdateValue shows the clear-time parameter on the panel.
 */
using System;
using System.Collections;
using System.Xml;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application {
    public class NMTDataStatusPageController : PageController {
        private CppNMTDataStatusStatusPanel statusPanel;
        private string localName;

        private DateTime m_clearTime;
        /// <summary>
        /// True from an entry that connected until the next exit, so a back-navigation entry can
        /// skip connecting again.
        /// </summary>
        private bool m_connected;
        
        public NMTDataStatusPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader, ArrayList parameterGroups)
            : base(model, parent) {
            m_clearTime = DateTime.UtcNow;
            this.parameterGroups = parameterGroups;

            // initialize the status panel
            statusPanel = new CppNMTDataStatusStatusPanel(parent.mainPanel);
            // Stays hidden until EnterNMTDataStatusPage shows it.
            statusPanel.Visible = false;

            // Associate the element class with the status panel.
            statusPanel.ElementClass = ElementClass.Status;

            cppControls.Add(statusPanel);
            parent.MainPanel.CppControls.Add(statusPanel);
            // Dispose sets this form reference back to null.
            parent.NMTDataStatusStatusPanel = statusPanel;
            currentView = 0;

            if (xmlReader != null) {
                // ParseElement handles the View and LocalName children of this element.
                ParseObject(xmlReader, "NMTDataStatus");
            }

            ((NMTDataStatusViewController)viewList[0]).Name = model.Localization.GetString("GUI.NMT.DataStatusTitle");
            Enter += new EnterPageHandler(EnterNMTDataStatusPage);
            Exit += new EventHandler(ExitNMTDataStatusPage);
            LocalTitle = "GUI.NMTDataStatus";

            ConnectToLocalization();

            // The order of these names sets the indices that UpdateValue receives. Only index 4,
            // NMTDataStatusClearTime, is acted on there.
            int numParams = 5;
            parameterNames = new string[numParams];
            parameters = new IParameter[numParams];
            parameterNames[0] = "ProjectDirty";
            parameterNames[1] = "ProjectName";
            parameterNames[2] = "Job";
            parameterNames[3] = "Device";
            parameterNames[4] = "NMTDataStatusClearTime";
            Controller.pageName = String.Empty;
        }

        protected override void Dispose(bool disposing) {

            // A second call does nothing, so handlers and the panel are released only once.
            if (disposed) return;

            try {
                lock (this) {

                    if (disposing) {

                        // Handlers are removed before the panel is disposed and set to null, so no
                        // event reaches a disposed panel. base.Dispose runs in the finally block
                        // even if this cleanup throws.
                        form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
                        Enter -= new EnterPageHandler(EnterNMTDataStatusPage);
                        Exit -= new EventHandler(ExitNMTDataStatusPage);

                        cppControls.Clear();
                        ((DynamicForm)parent).MainPanel.CppControls.Remove(statusPanel);
                        ((DynamicForm)parent).NMTDataStatusStatusPanel = null;
                        statusPanel.Dispose();
                        statusPanel = null;
                    }
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        private void EnterNMTDataStatusPage(object sender, PageEnterArgs e) {
            // Removing the handler before it is added again at the end of this method keeps one
            // subscription across repeated entries.
            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
            // A back-navigation without an exit in between keeps the existing connection and Clear
            // handler, so connecting or subscribing again would duplicate them.
            if (!e.BackPage || !m_connected) {
                Connect();
                statusPanel.Clear.Click += new EventHandler(Clear_Click);
                m_connected = true;
            }
            // Hides the form's general status panel so this page's panel takes its place in front.
            form.TitlePanel.ChangeApplicationPossible(false, false);
            form.StatusPanel.Visible = false;
            statusPanel.BringToFront();
            statusPanel.Visible = true;
            UpdateViewTabs(false);

            form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
            form.TitlePanel.TitleText = model.Localization.GetString("GUI.NMT.DataStatusTitle");

            form.ViewTabPanel.Visible = true;
            // Reselects the view that was current at the last visit and lets that view run its own
            // entry logic.
            form.ViewTabPanel.SelectedIndex = currentView;
            ((NMTDataStatusViewController)viewList[currentView]).OnEnter();
        }

        private void ExitNMTDataStatusPage(object sender, EventArgs e) {
            // Mirrors the entry steps so that no Clear handler or tab handler stays attached while
            // the page is not shown.
            statusPanel.Clear.Click -= new EventHandler(Clear_Click);
            statusPanel.Visible = false;
            statusPanel.SendToBack();
            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
            ((NMTDataStatusViewController)viewList[currentView]).OnExit();
            Disconnect();
            // Reset so the next entry connects again, even when it is a back-navigation.
            m_connected = false;
        }

        private void Clear_Click(object sender, EventArgs e) {
            form.Dispatcher.PutCommand("NMTDataStatusClear");
        }

        protected override void ParseElement(BKXmlTextReader xmlReader) {
            String tag = xmlReader.Name;

            switch (tag) {
                case "View":
                    NMTDataStatusViewController viewController
                        = new NMTDataStatusViewController(model, (DynamicForm)parent, xmlReader, parameterGroups);
                    viewList.Add(viewController);
                    break;
                case "LocalName":
                    localName = ParseNode(xmlReader);
                    break;
                default:
                    // Tags other than View and LocalName are skipped, and parsing goes on.
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }

        public ArrayList ViewList {
            get {
                return viewList;
            }
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
            xmlTextWriter.WriteStartElement("NMTDataStatus");
            // LocalName is written only when it was read, so a round trip keeps it absent.
            if (localName != null) {
                xmlTextWriter.WriteStartElement("LocalName");
                xmlTextWriter.WriteString(localName);
                xmlTextWriter.WriteEndElement();
            }

            // Views
            for (int i = 0; i < viewList.Count; i++) {
                ((NMTDataStatusViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
            }
            xmlTextWriter.WriteEndElement();
        }

        public override void UpdateValue(int index) {
            IParameter parameter = parameters[index];

            // A missing or undefined parameter leaves the panel text as it was.
            if (parameter == null || parameter.Undefined) {
                return;
            }

            switch (parameter.Name) {
                case "NMTDataStatusClearTime":
                    // The value is converted to local time and then formatted with the current
                    // user's preferred date-time format.
                    statusPanel.ClearTime.Text = parameter.ValueDateTime.ToLocalTime().ToString(model.CurrentUser.Preferences.DateTimeFormat);
                    break;
            }
        }
    }
}
