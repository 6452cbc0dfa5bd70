/*
 * Drives the building-acoustics result page. The constructor builds a status panel, reads View and
 * LocalName elements from XML through ParseElement, and names the first two views. Entering the
 * page calls Connect, hooks the status-panel click handlers, shows the panel and loads the current
 * view. Exiting undoes all of that. UpdateValue refreshes the path, area, volume and status
 * smiley, looking up a parameter by its index in the name table set up in the constructor.
 * BKXmlSerialize writes the same structure that ParseElement reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Summary description for BAResultPageController.
    /// </summary>
    public class BAResultPageController : PRIROLOR.BasicEnv.Application.PageController
    {
        /// <summary>
        /// One panel instance is registered in three places: this controller's cppControls, the
        /// main panel's control list and the parent form's BAResultStatusPanel. Dispose removes it
        /// from all three before disposing it.
        /// </summary>
        CppBAResultStatusPanel statusPanel;
        /// <summary>
        /// localName round-trips between the LocalName XML element and BKXmlSerialize; project and
        /// job cache parameter text so UpdateProjectPath can rebuild the path whenever any one part
        /// changes.
        /// </summary>
        string localName, project, job;
        /// <summary>
        /// Mirrors the ProjectDirty parameter and adds a trailing asterisk to the path text.
        /// </summary>
        bool dirty = false;
        /// <summary>
        /// Combined status bits shown by the smiley and passed to ShowMeasStatusPanel on click;
        /// reset to 0 when the spectrum is undefined.
        /// </summary>
        uint projStatus;

        public BAResultPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader)
            : base(model, parent)
        {
            this.statusPanel = new CppBAResultStatusPanel(parent.mainPanel);
            // Stays hidden until EnterBAResultPage shows it.
            this.statusPanel.Visible = false;
            this.statusPanel.ElementClass = ElementClass.Status;

            this.cppControls.Add(this.statusPanel);
            ((DynamicForm)this.parent).MainPanel.CppControls.Add(this.statusPanel);
            parent.BAResultStatusPanel = statusPanel;

            // Index 1 selects the second parsed view; the name overrides below likewise index
            // viewList[0] and viewList[1].
            this.currentView = 1; // default, Spectrum view
            // View controllers are appended to viewList by ParseElement during this parse.
            if (xmlReader != null) ParseObject(xmlReader, "BAResult");

            // Override names
            ((BAResultViewController)viewList[0]).Name = model.Localization.GetString("GUI.BuildingAcoustics.ResultOverview");
            ((BAResultViewController)viewList[1]).Name = model.Localization.GetString("GUI.BuildingAcoustics.ResultSpectrumView");

            // Click handlers on the status panel are attached in EnterBAResultPage and removed in
            // ExitBAResultPage, so they are live only while the page is shown.
            this.Enter += new EnterPageHandler(EnterBAResultPage);
            this.Exit += new EventHandler(ExitBAResultPage);

            base.LocalTitle = "GUI.BAResult";
            base.ConnectToLocalization();

            // The position of each name is the index UpdateValue receives, and the
            // SelectedReductionParameter case calls UpdateValue(5) directly, so reordering this
            // table means changing that call.
            int count = 8;
            this.parameterNames = new string[count];
            this.parameters = new IParameter[count];

            this.parameterNames[0] = "ProjectDirty";
            this.parameterNames[1] = "ProjectName";
            this.parameterNames[2] = "Job";
            this.parameterNames[3] = "Device";
            this.parameterNames[4] = "SelectedReductionParameter";
            this.parameterNames[5] = "ReductionSpectrumStatus";
            this.parameterNames[6] = "PartitionArea";
            this.parameterNames[7] = "ReceivingRoomVolume";

            Controller.pageName = "";
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag keeps a second Dispose from unsubscribing and disposing the panel
            // again.
            if (!this.disposed)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing)
                        {
                            // A fresh delegate removes the earlier one because delegate equality
                            // compares target and method.
                            form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
                            this.statusPanel.ProjectSmiley.Click -= new EventHandler(this.ProjectSmiley_Click);
                            this.Enter -= new EnterPageHandler(this.EnterBAResultPage);
                            this.Exit -= new EventHandler(this.ExitBAResultPage);
                            this.cppControls.Clear();
                            ((DynamicForm)this.parent).MainPanel.CppControls.Remove(this.statusPanel);
                            ((DynamicForm)this.parent).BAResultStatusPanel = null;
                            this.statusPanel.Dispose();
                            this.statusPanel = null;
                        }
                    }
                }
                finally
                {
                    // Base cleanup runs in finally, so it still happens if the unsubscribing above
                    // throws.
                    base.Dispose(disposing);
                }
            }
        }

        private void UpdateProjectPath()
        {
            // The path is device name + job + backslash + project, and a job of a single backslash
            // avoids a doubled separator. For example, device D, job \ and project P give D\P,
            // while job \J gives D\J\P, plus an asterisk when dirty.
            string path = model.CurrentDevice.Name;
            if (job == "\\")
                path += "\\" + project;
            else
                path += job + "\\" + project;
            if (dirty) path += "*";
            statusPanel.PathText = path;
        }

        private void EnterBAResultPage(object sender, PageEnterArgs e)
        {
            // Removing before adding at the end keeps repeated entries from stacking several
            // Selected handlers.
            this.form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

            // On back navigation, Connect and the click subscriptions are skipped.
            if (!e.BackPage)
            {
                Connect();
                this.statusPanel.Path.Click += new EventHandler(Path_Click);
                this.statusPanel.ProjectSmiley.Click += new EventHandler(ProjectSmiley_Click);
                this.statusPanel.Volume.Click += new EventHandler(Volume_Click);
                this.statusPanel.Area.Click += new EventHandler(PartitionArea_Click);
            }

            // The application switch is disabled while this page is shown.
            this.form.TitlePanel.ChangeApplicationPossible(false, true);
            // The page's own status panel replaces the form's general one until exit.
            this.form.StatusPanel.Visible = false;
            this.statusPanel.BringToFront();
            this.statusPanel.Visible = true;
            UpdateViewTabs(false);
            // Restores the view that was current when the page was last left.
            CurrentViewIndex = currentView;

            this.form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

            this.form.TitlePanel.TitleText = this.model.Localization.GetString("GUI.BuildingAcoustics.ResultTitle");
            // Tabs are shown only when there is more than one view to choose between.
            this.form.ViewTabPanel.Visible = viewList.Count > 1;

            // Trigger current result view to load
            ((BAResultViewController)viewList[currentView]).OnEnter(e);
        }

        private void ExitBAResultPage(object sender, EventArgs e)
        {
            // Undoes the Connect and handler wiring done on entry, and hands the current view its
            // OnExit so it can pair with its earlier OnEnter.
            Disconnect();
            this.form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

            this.statusPanel.ProjectSmiley.Click -= new EventHandler(ProjectSmiley_Click);
            this.statusPanel.Path.Click -= new EventHandler(Path_Click);
		    this.statusPanel.Volume.Click -= new EventHandler(Volume_Click);
		    this.statusPanel.Area.Click -= new EventHandler(PartitionArea_Click);

            this.statusPanel.Visible = false;
            // Sent back so other pages' panels are drawn above it.
            this.statusPanel.SendToBack();

            ((BAResultViewController)viewList[currentView]).OnExit();
        }

        private void ProjectSmiley_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // The dialog title is the local name of the ReductionSpectrum parameter, while the
            // status shown is projStatus.
            IParameter p = GetParameter("ReductionSpectrum");
            string name = p.LocalName;
            ShowMeasStatusPanel((CppButton)sender, projStatus, name, true);
        }

        private void Path_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // Without a current project the explorer opens through the general args type;
            // otherwise it opens at that project.
            if (model.CurrentProject == null)
            {
                ExplorerPageEnterEventArgs args = new ExplorerPageEnterEventArgs();
                args.ExitPreviousPage = false;
                applicationController.EnterExplorerPage(args);
            }
            else
            {
                ExplorerPageEnterArgs args = new ExplorerPageEnterArgs(model.CurrentProject);
                // ExitPreviousPage false keeps this page alive, so the explorer returns here.
                args.ExitPreviousPage = false;
                applicationController.EnterExplorerPage(args);
            }
        }

        private void Volume_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // Opens the setup page for editing the receiving room volume; the new value returns
            // through UpdateValue.
            IParameter p = GetParameter("ReceivingRoomVolume");
            SetupPageEnterArgs args = new SetupPageEnterArgs(p);
            args.ExitPreviousPage = false;
            applicationController.EnterSetupPage(args);
        }

        private void PartitionArea_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // Same flow as Volume_Click, for the partition area.
            IParameter p = GetParameter("PartitionArea");
            SetupPageEnterArgs args = new SetupPageEnterArgs(p);
            args.ExitPreviousPage = false;
            applicationController.EnterSetupPage(args);
        }


        /// <summary>
        /// Called per child element: View builds a controller that reads its own subtree from the
        /// same reader, LocalName is stored, and any other tag is skipped.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string tag = xmlReader.Name;

            switch (tag)
            {
                case "View":
                    BAResultViewController vctrl =
                        new BAResultViewController(model, (DynamicForm)this.parent, xmlReader);
                    viewList.Add(vctrl);
                    break;

                case "LocalName" :
                    localName = ParseNode(xmlReader);
                    break;

                default:
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }

        public ArrayList ViewList
        {
            get { return viewList; }
        }

        /// <summary>
        /// Writes LocalName only when one was read, then each view in list order, mirroring what
        /// ParseElement accepts.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("BAResult");
            if (localName != null) xmlTextWriter.WriteElementString("LocalName", localName);
            for (int i = 0; i < viewList.Count; ++i)
                ((BAResultViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
            xmlTextWriter.WriteEndElement();
        }

        public override void UpdateValue(int index)
        {
            // index refers to parameterNames; an unbound slot is ignored.
            IParameter p = this.parameters[index];
            if (p == null) return;
            string name = p.Name;

            try
            {
                switch (name)
                {
                    case "Device":
                        UpdateProjectPath();
                        break;

                    case "Job":
                        job = p.Text();
                        UpdateProjectPath();
                        break;

                    case "ProjectDirty":
                        dirty = p.ValueBoolean;
                        UpdateProjectPath();
                        break;

                    case "PartitionArea":
                        // With a unit the text is label, space, value and unit; without a unit the
                        // value follows the label with no space, unlike the volume case.
                        if (p.UnitOutput != null)
                            statusPanel.Area.Text =
                                model.Localization.GetString("GUI.BuildingAcoustics.ResultPartitionSize") + " " +
                                p.Text() + p.UnitOutput.UnitText;
                        else
                            statusPanel.Area.Text =
                                model.Localization.GetString("GUI.BuildingAcoustics.ResultPartitionSize") + p.Text();
                        break;

                    case "ProjectName":
                        project = p.Text();
                        UpdateProjectPath();
                        break;

                    case "ReceivingRoomVolume":
                        if (p.UnitOutput != null)
                            statusPanel.Volume.Text =
                                model.Localization.GetString("GUI.BuildingAcoustics.ResultVolume") + " " +
                                p.Text() + p.UnitOutput.UnitText;
                        else
                            statusPanel.Volume.Text =
                                model.Localization.GetString("GUI.BuildingAcoustics.ResultVolume") + " " +
                                p.Text();
                        break;

                    case "SelectedReductionParameter":
                        // Re-evaluates the status smiley, since the status depends on which
                        // reduction parameter is selected.
                        UpdateValue(5);  // ReductionSpectrumStatus
                        break;

                    case "ReductionSpectrumStatus":
                        IParameter p2 = p; if (p2 == null) break;
                        // An undefined spectrum shows the neutral smiley and clears the status
                        // bits.
                        if (p2.Undefined)
                        {
                            projStatus = 0;
                            statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
                        }
                        else
                        {
                            // Status flags from the spectrum and the ReductionStatus parameter are
                            // OR-ed together. If TotalStatus gives 1 and ReductionStatus gives 4,
                            // projStatus becomes 5 before EvaluateRTStatus maps it to a category.
                            uint sstatus = (uint)GetParameter("ReductionStatus").ValueInt32;
                            projStatus = TotalStatus(p2) | sstatus;
                            StatusCategory cat = EvaluateRTStatus(projStatus);
                            statusPanel.ProjectSmiley.SetSmiley(cat, false);
                        }
                        break;

                    default:
                        // A name in the table with no case here is traced, and in development
                        // builds it throws. The catch below turns that into a second exception.
                        string taceStr = "BAResultPageController.UpdateValue, Parameter not in use: " + name;
                        DebugPrint.Trace(taceStr, true);
                        if (this.isDevelopmentBuild)
                            throw new InvalidOperationException(taceStr);
                        break;
                }
            }
            catch
            {
                // Any failure in the switch, such as a lookup or text error, is traced with the
                // parameter name and swallowed, unless this is a development build.
                string traceStr = "BAResultPageController.UpdateValue: Parameter " + p.Name;
                DebugPrint.Trace(traceStr, true);
                if (this.isDevelopmentBuild)
                    throw new InvalidOperationException(traceStr);
            }
        }
    }
}
