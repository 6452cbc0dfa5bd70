/*
 * Builds and runs the SI result page. The constructor creates a status panel on the form's main
 * panel and reads an "SIResult" XML element through ParseElement into view controllers and a
 * status panel controller. When exactly two views were read, it puts a total view, built from an
 * inline XML fragment, in front of them. The Enter and Exit handlers hooked in the constructor
 * swap the form's status panel for this page's panel, save and restore the title panel's
 * task-label mode, and attach the view tab selection handler only while the page is shown.
 * BKXmlSerialize writes the same element layout that ParseElement reads.
 */
namespace PRIROLOR.BasicEnv.Application {
    using System;
    using System.Text;
    using System.Xml;
    using System.Threading;
    using PRIROLOR.BasicEnv.Presentation;
    using System.Collections;
    using PRIROLOR.Platform.Utility;

    public class SIResultPageController : PageController {
        private CppStatusPanel statusPanel;

        private SIResultStatusPanelController statusPanelController;

        private string localName;

        /// <summary>
        /// Counter passed as the number of each view controller that ParseElement creates; how it
        /// counts depends on TaskController.CreatingTask.
        /// </summary>
        private int viewNo;

        /// <summary>
        /// Holds the title panel's task-label mode saved on entry; the Exit handler sets it to -1,
        /// which the Enter handler treats as nothing saved.
        /// </summary>
        private int saveStdTaskInUse;

        public SIResultPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader, ArrayList parameterGroups, ArrayList selectionCollections)
            : base(model, parent) {
            

            // The panel is registered both in this controller's cppControls and in the form's main
            // panel, and it starts hidden because the Enter handler shows it.
            statusPanel = new CppStatusPanel(parent.mainPanel);
            
            statusPanel.Type = "SI";            
            statusPanel.HideLineTwo();
            statusPanel.MoveLineThreeToLineTwo();
            statusPanel.Visible = false;
            statusPanel.ElementClass = ElementClass.Status;
            cppControls.Add(statusPanel);
            parent.MainPanel.CppControls.Add(statusPanel);

            // Let the form know about statuspanel
            parent.SIResultStatusPanel = statusPanel;

            this.parameterGroups = parameterGroups;
            this.selectionCollections = selectionCollections;

            currentView = 0;
            if (xmlReader != null)
                ParseObject(xmlReader, "SIResult");

            // With exactly two parsed views, a total view numbered 0 is placed first, so the list
            // becomes total, first parsed, second parsed; Read() moves the reader onto the View
            // element before it is handed over.
            if (viewList.Count == 2) {
                BKXmlTextReader totalReader = GetXmlReader(TotalView());
                totalReader.Read();

                SIResultViewController totalView = new SIResultViewController(model, parent, totalReader, parameterGroups, selectionCollections, 0);

                ArrayList newList = new ArrayList(3);
                newList.Add(totalView);
                newList.Add(viewList[0]);
                newList.Add(viewList[1]);

                viewList.Clear();
                viewList = newList;

            }

            // localize stuff

            int localizeIndex = 3;
            // Requires viewList to hold at least three entries, which the two-view case above
            // provides; each LocalName is a localization key replaced here by its text.
            for (int i = 0; i < localizeIndex; i++) {
                SIResultViewController siResultViewController = viewList[i] as SIResultViewController;
                siResultViewController.Name = model.Localization.GetString(siResultViewController.LocalName);
                siResultViewController.LocalHelp = model.Localization.GetString("Help2270.SIResultView");
            }

              
            InitViewController();

            Enter += new EnterPageHandler(EnterSIResultPage);
            Exit += new EventHandler(ExitSIResultPage);
            LocalTitle = "GUI.SIResult";
            
            ConnectToLocalization();

            
            ((ViewController)(viewList[currentView])).DeConnect();
            // The current view is disconnected first, then index 2 becomes current, regardless of
            // any InitialView read from the XML.
            CurrentViewIndex = 2;
            Controller.pageName = "";

        }

        public SIResultStatusPanelController SIResultStatusPanelController {
            get {
                return statusPanelController;
            }
        }

        /// <summary>
        /// Cleanup runs only once, guarded by disposed, and under a lock on this instance;
        /// base.Dispose sits in the outer finally so it runs even if the managed cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                try {
                    Monitor.Enter(this);
                    try {
                        if (disposing) {                            
                            // Removing with a new delegate instance works because delegates with
                            // the same target and method compare equal.
                            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
                            Enter -= new EnterPageHandler(EnterSIResultPage);
                            Exit -= new EventHandler(ExitSIResultPage);

                            this.cppControls.Remove(statusPanel);
                            ((DynamicForm)parent).MainPanel.CppControls.Remove(statusPanel);
                            // Couple to DynamicForm
                            ((DynamicForm)parent).SIResultStatusPanel = null;

                            if (statusPanelController != null) {
                                statusPanelController.Dispose();
                                statusPanelController = null;
                            }
                            statusPanel.Dispose();                            
                            statusPanel = null;
                            cppControls.Clear();
                        }
                    }
                    finally {
                        Monitor.Exit(this);                        
                    }
                }
                finally {
                    base.Dispose(disposing);
                }
            }
        }


        private void EnterSIResultPage(object sender, PageEnterArgs e) {
             // The title panel's task-label mode is saved on a fresh entry, and on a back entry
             // after the page was left (which cleared it); when coming back from a page opened
             // over this one the value saved earlier is kept, so leaving restores the mode from
             // before the first entry.
             if (!e.BackPage || saveStdTaskInUse < 0)
                saveStdTaskInUse = form.TitlePanel.StdTaskLabelsInUse;
            
            // Removing the handler before adding it again at the end of this method keeps it from
            // being attached twice when the page is entered repeatedly.
            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
            form.TitlePanel.StdTaskLabelsInUse = 1; // task label only
            form.TitlePanel.ChangeApplicationPossible(false, true);
            // The form's own status panel is hidden while this page's panel is shown in its place.
            this.form.StatusPanel.Visible = false;
            statusPanel.Visible = true;

            UpdateViewTabs(false);

            CurrentViewIndex = currentView;
            

            form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
            form.TitlePanel.TitleText = model.Localization.GetString("GUI.SI.ResultTitle");
                        
            ((SIResultViewController)viewList[currentView]).OnEnter(e);
            
        }

        /// <summary>
        /// Detaching the tab handler here means tab selections made while another page is shown do
        /// not reach this page.
        /// </summary>
        private void ExitSIResultPage(object sender, EventArgs e) {

            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
            ((SIResultViewController)viewList[currentView]).OnExit();

           
            // Restores the label mode saved on entry and then clears it, so a later entry, fresh or
            // back, saves the mode again.
            form.TitlePanel.StdTaskLabelsInUse = saveStdTaskInUse;
            saveStdTaskInUse = -1;
            this.statusPanel.Visible = false;
            

        }
               

        protected override void ParseElement(BKXmlTextReader xmlReader) {
            string name = xmlReader.Name;

            switch (name) {
                case "LocalName":
                    localName = ParseNode(xmlReader);
                    break;

                // Only the element's presence matters, since its content is not read, and each
                // occurrence creates a new controller on the same panel.
                case "Status":
                    statusPanelController = new SIResultStatusPanelController(model, statusPanel, (DynamicForm)parent);
                    break;

                // With CreatingTask "SI" the counter is raised before each view is created, giving
                // 1, 2, 3; with "SP" it is raised after, giving 0, 1, 2; with any other task every
                // view gets 0.
                case "View":
                    // standard View Controllers
                    viewNo += (TaskController.CreatingTask == "SI" ? 1 : 0);
                    SIResultViewController svc = new SIResultViewController(model, (DynamicForm)parent, xmlReader, parameterGroups, selectionCollections, viewNo);
                    viewList.Add(svc);
                    // increase viewNumber in 3 SP views
                    viewNo += (TaskController.CreatingTask == "SP" ? 1 : 0);
                    break;

                // The view chosen so far must already exist, so an InitialView that comes before
                // every View element fails on viewList[0]; int.Parse throws on text that is not a
                // number.
                case "InitialView":
                    ((ViewController)(viewList[currentView])).DeConnect();
                    currentView = int.Parse(ParseNode(xmlReader));
                    break;

                default:
                    DiscardTag(xmlReader, name);
                    break;

            }
        }

        public ArrayList ViewList {
            get {
                return viewList;
            }
        }

        #region Xml Serialization Methods
        /// <summary>
        /// Writes the elements in the order ParseElement reads them, with LocalName written only
        /// when one was parsed; the prepended total view is written too, so reading the output back
        /// yields three views and no second total view is added.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {

            xmlTextWriter.WriteStartElement("SIResult");
            
            if (localName != null) {
                xmlTextWriter.WriteStartElement("LocalName");
                xmlTextWriter.WriteString(localName);
                xmlTextWriter.WriteEndElement();
            }

            // A single space is written as content because only the element's presence is read
            // back.
            xmlTextWriter.WriteStartElement("Status");
            xmlTextWriter.WriteValue(" ");
            xmlTextWriter.WriteEndElement();

            
            for (int i = 0; i < viewList.Count; i++) {
                ((SIResultViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
            }

            xmlTextWriter.WriteStartElement("InitialView");
            xmlTextWriter.WriteString(currentView.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteEndElement();


        }
        #endregion

        /// <summary>
        /// Returns the fixed XML for the total view; its LocalName is a localization key that the
        /// constructor's loop turns into the view's name.
        /// </summary>
        private string TotalView() {

            return @"
                <View>
                    <LocalName>GUI.SI.ResultTotalSurfaceView</LocalName>
                    <TotalSurfaceView>
                        <Location>0,3</Location>
                        <Parameter>SoundPowerCPBLAeq</Parameter>
                    </TotalSurfaceView>
                    <ValuePanel>
                        <Location>0,13</Location>
                        <Size>Normal</Size>
                        <Parameter>SoundPowerAllLAeq</Parameter>
                        <ParameterGroup>Result Display Parameters</ParameterGroup>
                    </ValuePanel>
                </View>";
        }

    }
}
