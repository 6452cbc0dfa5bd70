using System;
using System.Collections;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application
{
    using Presentation;
    using Platform.Utility;

    /// <summary>
    /// The <c>MetaDataEditPageEnterArgs</c> class holds data for the
    /// MetaDataEdit page.
    /// </summary>
    /// <remarks>
    /// The class currently holds an index at which the specifed 
    /// file is located and the container project.
    /// </remarks>
    public class MetaDataEditPageEnterArgs : PageEnterArgs
    {
        /// <summary>
        /// Zero-based position of the recording in the project. The page shows it as index + 1.
        /// </summary>
        public int index;
        /// <summary>
        /// Project the metadata is saved to. Null means the metadata is saved to the instrument's
        /// own parameters.
        /// </summary>
        public IPersistentDataProject project;
    }

    /// <summary>
    /// The metadata edit Page controller initializes and 
    /// manages the pages of the MetaDataEditPage.
    /// </summary>
    public class MetaDataEditPageController : PageController
    {
        // View controller
        MetaDataEditViewController myViewController;		

        /// <summary>
        /// Get XML groups for the View
        /// </summary>
        /// <returns></returns>
        string xmlGroups()
        {
            // Both instrument types share one parameter group. Its name must match the
            // ParameterGroup element returned by xmlNodes.
            if (model.InstrumentType == InstrumentTypes.Type2270 ||
                model.InstrumentType == InstrumentTypes.Type2250)
            {
                return
                    @"<groups>
                <ParameterGroup>
                  <Name>_INTERNAL_ Metadata</Name>
                  <Parameter>MetaDataValue</Parameter>
                  <Parameter>MetaDataHeader</Parameter>
                  <Parameter>MetaDataType</Parameter>
                  <Parameter>MetaDataEntryNumber</Parameter>
                  <Parameter>MetaDataEntryText</Parameter>
                  <Parameter>MetaDataCurrentNumber</Parameter>
                  <Parameter>MetaDataCurrentIndex</Parameter>
                  <Parameter>MetaDataStep</Parameter>
                  <Parameter>MetaDataLowLimit</Parameter>
                  <Parameter>MetaDataHighLimit</Parameter>
                </ParameterGroup>
            </groups>";
            }

            // If no match, perhaps an error ==> stop debugging
            return null;
        } // End XmlGroups()

        /// <summary>
        /// Get XML nodes for the View
        /// </summary>
        /// <returns></returns>
        string xmlNodes()
        {
            // The two views differ only in the help key.
            if (model.InstrumentType == InstrumentTypes.Type2270)
            {
                return
                    @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.MetaData.LocalName</LocalName>
                    <ParameterGroup>_INTERNAL_ Metadata</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.MetadataEdit</LocalHelp>
            </View>";
            }
            else
                if (model.InstrumentType == InstrumentTypes.Type2250)
            {
                return
                    @"<View>
                <Name>Default</Name>
                <Node>
                    <LocalName>GUI.MetaData.LocalName</LocalName>
                    <ParameterGroup>_INTERNAL_ Metadata</ParameterGroup>
                </Node>
                <LocalHelp>Help.MetadataEdit</LocalHelp>
            </View>";
            }
            // If no match, perhaps an error ==> stop debugging
            return null;
        }// End XmlNodes()


        #region Constructor
        /// <summary>
        /// Initialize a new instance of the MetaDataEditPageController class which is
        /// a page. 
        /// </summary>
        /// <param name="model">The data model.</param>
        /// <param name="parent">The parent form.</param>
        public MetaDataEditPageController(IModel model, DynamicForm parent, ArrayList parameterGroups)
            : base(model, parent)
        {
            // Read groups
            this.parameterGroups = new ArrayList();
            // Groups must be read before the view controller is built, because it receives the
            // filled parameterGroups list.
            new ReadGroups(model, form, GetXmlReader(xmlGroups()),
                this.parameterGroups, selectionCollections);

            // Create our ViewController component
            myViewController = new MetaDataEditViewController(model, parent,
                this.parameterGroups, GetXmlReader(xmlNodes()), this, 3, false);
            // The enter and exit handlers reach the view through viewList[0], so it must remain
            // the first entry.
            viewList.Add(myViewController);

            // Add onEnter event handler which handles the
            // initializing of the page.
            this.Enter += new EnterPageHandler(EnterMetaDataEditPage);

            // The page will be resetted 
            // prior to exiting the page.
            this.Exit += new EventHandler(ExitMetaDataEditPage);

            // Start with page not visible.
            this.Visible = false;

            // Title
            LocalTitle = "GUI.MetaData.EditTitle";


            // Connect to Localization component for translation events.
            this.ConnectToLocalization();

            // Set name to Controller
            Controller.pageName = "";
        } // MetaDataEditPageController ctor
        #endregion Constructor

        #region Destructor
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
                // Removing with a new delegate instance works because delegates compare equal by
                // target and method.
                this.Enter -= new EnterPageHandler(EnterMetaDataEditPage);
                this.Exit -= new EventHandler(ExitMetaDataEditPage);
            } // Done clean up of managed objects

            // Call the base clase Dispose to finish disposing
            base.Dispose(disposing);
        } // End Dispose()
        #endregion Destructor
        // ===================================================================
        // EVENT HANDLERS
        // ===================================================================

        #region EnterMetaDataEditPage
        /// <summary>
        /// Handles the metadata edit page before entering by initializing
        /// the active element manager and points to the proper metadata file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Page enter argument.</param>
        private void EnterMetaDataEditPage(object sender, PageEnterArgs e)
        {
            // Index of the instance in the project.
            int fileNumber = 0;
            // Get the lenght of the selected file in chars.
            IParameter parameter = GetParameter("MetaDataNumber");
            // On a forward entry the one-based file number comes from the args and is written to
            // MetaDataNumber. On a back entry it is read back from that parameter, which
            // ExitMetaDataEditPage resets to 0.
            if (!e.BackPage)
            {
                MetaDataEditPageEnterArgs args = e as MetaDataEditPageEnterArgs;
                // For example, index 4 gives file number 5.
                fileNumber = 1 + args.index; // Number of file in project
                form.Dispatcher.PutParameter(parameter, fileNumber, false, true);
            }
            else fileNumber = parameter.ValueInt32;

            // Title to the specific page            
            form.TitlePanel.ChangeApplicationPossible(false, false);
            // The title is the localized edit title plus the file number, e.g. "<title> 5".
            form.TitlePanel.TitleText = model.Localization.GetString
                (LocalTitle) + " " + fileNumber.ToString();

            // Hide tabs and status panel.
            form.ViewTabPanel.Visible = false;
            // The form's status panel is hidden so the view controller's own status panel, with
            // the path and tick box, is the one shown.
            form.StatusPanel.Visible = false;

            // Let the ViewController continue the page initializing
            ((ViewController)viewList[0]).OnEnter(e);
            ((ViewController)viewList[0]).activeElementManager.SetActive(form.TitlePanel.ReturnButton);
        } // End EnterMetaDataEditPage();
        #endregion

        #region ExitMetaDataEditPage
        /// <summary>
        /// Handles the metadata edit page before exiting by 
        /// resetting the metadata index
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event argument.</param>
        private void ExitMetaDataEditPage(object sender, EventArgs e)
        {
            // Meta data entry is set to 0
            IParameter parameter = GetParameter("MetaDataNumber");
            // Set metadata entry
            form.Dispatcher.PutParameter(parameter, 0);
            ((ViewController)viewList[0]).OnExit();
        } // End ExitMetaDataEditPage()
        #endregion

        // ===================================================================
        // BKXmlUnserialize
        // ===================================================================
        #region ParseElement
        /// <summary>
        /// This method has nothing to do -- override the <c>ParseElement</c>
        /// method to suppress default behaviour.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            // Nothing to do
        } // End ParseElement()
        #endregion

        // ===================================================================
        // BKXmlSerialize
        // ===================================================================
        #region BKXmlSerialize
        /// <summary>
        /// This method has nothing to do -- override the <c>BKXmlSerialize</c>
        /// method to suppress default behaviour.
        /// </summary>
        /// <param name="xmlTextWriter">The XMLtextWriter.</param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Nothing to do.
        } // End BKXmlSerialize()
        #endregion
    } // End class MetaDataEditPageController
}
