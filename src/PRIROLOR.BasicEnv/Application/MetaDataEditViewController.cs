namespace PRIROLOR.BasicEnv.Application
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Drawing;
    using System.Collections;
    using PRIROLOR.BasicEnv.Presentation;
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// Page that edits the metadata of one recording. A status panel above the view shows the
    /// project path and, when a project is given, a tick box that applies the metadata to all its
    /// recordings.
    /// </summary>
    public class MetaDataEditViewController : SetupViewController
    {
        // GUI elements
        CppPanel statusPanel;
        CppLabel pathLabel;
        CppLabel saveLabel;
        CppButton checkBox;
        /// <summary>
        /// These characters are removed from the end of the localized warning before display.
        /// TrimEnd removes any run of them, so "Applies to new projects." becomes "Applies to new
        /// projects".
        /// </summary>
        char[] trimChars = {' ', '.','!', '?'};

        // Container project
        IPersistentDataProject container;

        #region Constructor and destructor
        // ============================================================================
        // Constructor and destructor
        // ============================================================================

        /// <summary>
        /// Initialize a new instance of the MetaDataEditViewController class which is
        /// a Page
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent view</param>
        /// <param name="parameterGroups">The parameter groups</param>
        /// <param name="xmlReader">Xml-reader</param>
        /// <param name="row">The row</param>
        /// <param name="pageController">The page controller</param>
        /// <param name="scroll">True if scrolling needed</param>
        public MetaDataEditViewController(IModel model, DynamicForm parent,
            ArrayList parameterGroups, BKXmlTextReader xmlReader,
            PageController pageController, int row, bool scroll) : base(
            model, parent, parameterGroups, xmlReader, pageController, row, scroll)
        {
            // Page controller
            this.pageController = pageController;

            // Change the view panel offset
            theViewPanel.Location = new Point(0, 3 * CppControlStyle.LineHeight);

            // Create the status panel
            StatusPanel(parent.MainPanel);
        }

        /// <summary>
        /// Dispose the object resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guard
            if (disposed) return;

            // Clean up the managed resources
            if (disposing)
            {
                // Detaches the handler attached in StatusPanel, so a click after disposal no
                // longer reaches this page.
                checkBox.Click -= new System.EventHandler(checkBox_Click);
            } // End Clean up managed

            // Run the default dispose behaviour
            base.Dispose(disposing);
        } // End Dispose()
        #endregion Constructor and destructor

        #region Entering and exiting the page
        // ============================================================================
        // Entering and exiting the page
        // ============================================================================

        /// <summary>
        /// Called at entering
        /// </summary>
        /// <param name="e">Information needed when entering a page</param>
        public override void OnEnter(PageEnterArgs e)
        {
            // Set the container
            if (!e.BackPage)
            {
                // Only a forward entry carries a project. On a back entry the container from the
                // last forward entry is kept. A null project means OnExit saves to the
                // instrument's own parameters.
                container = (e as MetaDataEditPageEnterArgs).project;
            }

            // Call the base
            base.OnEnter();

            // Expand topmost folder
            TreeView.Expand(0);

            // Bring view to front
            theViewPanel.BringToFront();

            // Bring Status panel visible and to the front
            pathLabel.Text = ProjectPath();
            // The path is rebuilt on every entry because the project or the instrument's project
            // parameters may have changed since the last visit.
            statusPanel.Visible = true;
            statusPanel.BringToFront();

            // Save warning text
            string s = model.Localization.GetString("GUI.Warning.MetadataForNewProjects").TrimEnd(trimChars);
            // Without a container there are no project recordings to apply the metadata to, so the
            // tick box is hidden. The warning text is shown in both cases.
            if (container == null)
            {
                checkBox.Visible = false;		
                saveLabel.Text = s;
                return;
            }	
            checkBox.Visible = true;
            saveLabel.Text = s;
        } // End OnEnter()
        #endregion

        #region Leaving the page
        // ============================================================================
        // Leaving the page
        // ============================================================================

        /// <summary>
        /// Called at exit
        /// </summary>
        public override void OnExit()
        {
            // If no container, save the metadata to the parameters of this instrument
            if (container == null)
            {
                // Save metadata to current instument
                form.Dispatcher.PutCommand("SaveMetaData");
            }
            else
            {
                // Get state of tick-box "Apply metadata to all recordings in project"
                bool chkBox = model.SystemParameters["MetaDataCheckBox"].ValueBoolean;
                // Save to the container project
                form.Dispatcher.PutCommand("SaveMetaData", container, chkBox.ToString());
            }

            // Hide status panel
            statusPanel.Visible = false;

            // Base
            base.OnExit();
        } // End OnExit()
        #endregion

        #region Tick Box
        // ============================================================================
        // Tick box
        // ============================================================================

        /// <summary>
        /// Tick box shows current state of checkbox at first and
        /// changes when the user clicks on the checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event parameters</param>
        private void checkBox_Click(object sender, EventArgs e)
        {
            // The tick state is kept in the MetaDataCheckBox system parameter, not in the button,
            // because OnExit reads the parameter when saving. The image is set to match the
            // toggled value.
            bool check = model.SystemParameters["MetaDataCheckBox"].ValueBoolean;
            check = !check;	// Toggle state
            if (check)
            {
                checkBox.ImageName = "INCLUDED";
            }
            else
            {
                checkBox.ImageName = "EXCLUDED";
            }
            model.SystemParameters["MetaDataCheckBox"].ValueBoolean = check;
        } // End checkBox_Click()
        #endregion

        #region Status panel
        // ============================================================================
        // Status panel
        // ============================================================================

        /// <summary>
        /// Create the status panel holding the project path, the tick box
        /// and the save text
        /// </summary>
        /// <param name="parent">The parent control</param>
        private void StatusPanel(CppControl parent)
        {
            // Panel
            statusPanel = new CppPanel(parent);
            // The panel is added both to this page's control list and to the parent's children. It
            // sits on the parent's main panel, not inside the view panel.
            cppControls.Add(statusPanel);
            parent.CppControls.Add(statusPanel);
            statusPanel.ActivePossible = true;
            statusPanel.Bounds = new Rectangle(0, CppControlStyle.LineHeight, 240, 2 * CppControlStyle.LineHeight);
            statusPanel.ElementClass = ElementClass.Status;
            // The panel stays hidden until OnEnter. OnExit hides it again because it lives on the
            // shared parent panel.
            statusPanel.Visible = false;

            // Path label
            pathLabel = new CppLabel(statusPanel);
            cppControls.Add(pathLabel);
            statusPanel.CppControls.Add(pathLabel);
            pathLabel.ActivePossible = false;
            pathLabel.Bounds = new Rectangle(1, 0, 238, CppControlStyle.LineHeight);
            pathLabel.ElementClass = ElementClass.Status;
            pathLabel.TextAlign = CppTextAlign.MiddleLeft;

            // Tick box
            checkBox = new CppButton(statusPanel);
            cppControls.Add(checkBox);
            statusPanel.CppControls.Add(checkBox);
            checkBox.ActivePossible = true;
            // This is a 15×15 box at the left of the second line. The save label starts at x = 15
            // and is 224 wide, so it ends at 239, inside the 240-wide panel, without overlapping
            // the box.
            checkBox.Bounds = new Rectangle(1, CppControlStyle.LineHeight + 1, 15, 15);
            checkBox.ElementClass = ElementClass.Status;
            checkBox.ImageAlign = CppTextAlign.MiddleCenter;
            // The first image follows the stored parameter, so the box shows the state kept from
            // earlier use.
            if (model.SystemParameters["MetaDataCheckBox"].ValueBoolean)
            {
                checkBox.ImageName = "INCLUDED";
            }
            else
            {
                checkBox.ImageName = "EXCLUDED";
            }
            checkBox.Click += new System.EventHandler(checkBox_Click);
            // Row and column place the tick box for the active element manager, which it is added
            // to so that it can be selected.
            checkBox.Row = 2;
            checkBox.Column = 0;
            activeElementManager.AddElement(checkBox);

            // Save label
            saveLabel = new CppLabel(statusPanel);
            cppControls.Add(saveLabel);
            statusPanel.CppControls.Add(saveLabel);
            saveLabel.ActivePossible = false;
            saveLabel.Bounds = new Rectangle(15, CppControlStyle.LineHeight, 224, CppControlStyle.LineHeight);
            saveLabel.ElementClass = ElementClass.Status;
            // OnEnter replaces this with the trimmed text, so this value only lasts until the
            // first entry.
            saveLabel.Text = model.Localization.GetString("GUI.Warning.MetadataForNewProjects");
            saveLabel.TextAlign = CppTextAlign.MiddleLeft;
        } // End StatusPanel()
        #endregion

        #region Info path
        // ============================================================================
        // Info path
        // ============================================================================

        /// <summary>
        /// Show project path on the project info row in Metadata Edit/Report
        /// </summary>
        /// <returns></returns>
        private string ProjectPath()
        {
            string label = "";
            if (container != null)
            {
                label = this.container.Path;
                // Remove "\" from the start		
                int index = label.IndexOf(@"\");
                // Only a backslash at position 0 is removed, e.g. "\Jobs\P1" becomes "Jobs\P1".
                // Later backslashes stay.
                if (index == 0) label = label.Remove(0, 1);
            }
            else
            {
                string device = model.SystemParameters["Device"].ValueString;
                string directory = model.SystemParameters["Job"].ValueString;
                string projectName = model.SystemParameters["ProjectName"].ValueString;
                bool dirty = model.SystemParameters["ProjectDirty"].ValueBoolean;

                // A job directory of "\" is the root, so only the project name is shown. Otherwise
                // "Jobs" and "P1" give "Jobs\P1".
                if (directory == "\\")
                {
                    label = projectName;
                }
                else
                {
                    label = directory + @"\" + projectName;
                }

                // An asterisk marks a project with unsaved changes, e.g. "Jobs\P1*".
                if (dirty)
                {
                    label += "*";
                }
            }

            return label;
        }
        #endregion
    }
}
