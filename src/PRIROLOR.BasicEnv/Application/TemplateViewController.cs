using PRIROLOR.Platform.Utility;
using System;
using System.Xml;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// This view controller controls all the templates in the storage. 
    /// </summary>
    public class TemplateViewController : ViewController
    {
        /// <summary>
        /// The list shows templates in the order of container.Templates. A click index is mapped
        /// back through templateNames, so the list and that array have to be rebuilt together.
        /// </summary>
        private CppFileList fileExplorer;
        private IPersistentDataTemplateFolder container;
        private PageController pageController;
        private Point inputLocation = new Point(0, 0);
        private string[] templateNames;
        private IPersistentDataTemplate inputTemplate;
        private string type = string.Empty;
        private int templateNumber;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="model">The data model</param>
        /// <param name="parent">The DynamicForm</param>
        /// <param name="pageController">The PageController this instance belongs to</param>
        /// <param name="templateStatusPanel">The TemplateStatusPanel that shows current template</param>
        /// <param name="type">Either "Standard" or "Quick"</param>
        /// <param name="name">Title for the view page.</param>
        public TemplateViewController(IModel model, DynamicForm parent, PageController pageController,
            CppTemplateExplorerPathPanel templateStatusPanel, string type, string name)
            : base(model, parent)
        {
            this.pageController = pageController;

            // The view panel starts four text lines down so the template status panel added in the
            // constructor stays visible above the list.
            theViewPanel.Location = new Point(0, 4 * CppControlStyle.LineHeight);

            container = model.CurrentUser.TopTemplateFolder;

            this.LocalName = name;
            this.type = type;

            // The status panel goes into this view's own control list, not into theViewPanel, so
            // it is not scrolled with the template belt.
            cppControls.Add(templateStatusPanel);

            fileExplorer = new CppFileList(theViewPanel);
            fileExplorer.Size = new Size(240 - CppControlStyle.ColumnWidth, 220);
            fileExplorer.Location = new Point(0, 0);
            fileExplorer.Row = 4;
            fileExplorer.ElementClass = ElementClass.Form;
            fileExplorer.FileClick += new EventHandler(fileExplorer_FileClick);

            theViewPanel.CppControls.Add(fileExplorer);
            this.Scrollable = fileExplorer;	// when the arrow keys are pressed - the fileExplorer belt will move

            // Only "Standard" and "Quick" pages get a help topic. Any other type, or an instrument
            // type not listed, leaves LocalHelp unchanged.
            if (type == "Standard" || type == "Quick")
            {
                switch (model.InstrumentType)
                {
                    case InstrumentTypes.Type2270:
                        this.LocalHelp = "Help2270.Templates";
                        break;

                    case InstrumentTypes.Type2250:
                        this.LocalHelp = "Help.Templates";
                        break;

                    case InstrumentTypes.Type2250Light:
                        this.LocalHelp = "HelpLight.Templates";
                        break;

                    case InstrumentTypes.Type2250MatronLight:
                        this.LocalHelp = "HelpMatronLight.Templates";
                        break;

                    default:
                        break;
                }
            }


            InitActiveElementManager();

            this.TabbedView = false;		// the belt is empty = no tabs
            this.Visible = false;			// nothing to see

            model.Localization.Localize(this, "");
            Controller.viewName = "";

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
                            // The handler is removed before the explorer is disposed, so a late
                            // click cannot reach a controller that is being torn down.
                            fileExplorer.FileClick -= new EventHandler(fileExplorer_FileClick);
                            this.theViewPanel.CppControls.Remove(fileExplorer);
                            fileExplorer.Dispose();
                            fileExplorer = null;
                            // The container is only assigned in the constructor and OnEnter, and
                            // OnExit may already have unsubscribed. Removing a handler that is not
                            // subscribed does nothing, so this line is harmless either way.
                            if (container != null)
                            {
                                container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
                            }

                            model.Localization.RemoveAutoLocalization(this, "");
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Returns the bitmap belongning to this template name
        /// </summary>
        ///<param name ="template">The PersistentDataTemplate</param>
        /// <returns>Bitmap name</returns>
        private string GetTemplateImage(IPersistentDataTemplate template)
        {
            string image;

            // Unknown or new template type names fall back to the generic bitmap instead of
            // failing. A new type only needs a case here if it should get its own icon.
            switch (template.TemplateTypeName)
            {
                case "CPB":
                case "CPBLight1_1":
                case "CPBLight1_3":
                    image = "PROJECTCPB";
                    break;
                case "SLM":
                case "SLMLight":
                    image = "PROJECTSLM";
                    break;
                case "LoggingCPB":
                case "LoggingCPBLight1_1":
                case "LoggingCPBLight1_3":
                case "LoggingCPB-M1_3":
                    image = "PROJECTLOG";
                    break;
                case "LoggingSLM":
                case "LoggingSLMLight":
                case "LoggingSLM-M":
                    image = "PROJECTSLMLOG";
                    break;
                case "EnhancedLoggingCPB":
                    image = "PROJECTENHLOG";
                    break;
                case "EnhancedLoggingSLM":
                    image = "PROJECTENHSLMLOG";
                    break;
                case "RT":
                    image = "PROJECTREVTIME";
                    break;
                case "FFT":
                    image = "PROJECTFFT";
                    break;
                case "DUALCHBA":
                    image = "PROJECTDUALCHBA";
                    break;
                case "BA":
                    image = "PROJECTBA";
                    break;
                case "NMT":
                    image = "PROJECTNMT";
                    break;
                case "SI":
                    image = "PROJECTSI";
                    break;
                default:
                    image = "PROJECTUNKNOWN";
                    break;
            }

            return image;
        }

        /// <summary>
        /// Clears the explorer belt and reinserts all templates.
        /// </summary>
        private void UpdateExplorer()
        {
            fileExplorer.Clear();
            if (container != null)
            {
                IPersistentDataTemplateCollection templates = this.container.Templates;
                int nTemplates = templates.Count;
                // Despite its name, this counts every template that will be listed. On a "Quick"
                // page that is only quick templates; on any other page it is all templates.
                int nQuickTemplates = 0;

                // The templates are named by their actual template titles in order to get them printed in right view. 
                // Hence they cannot be accessed by the Name property from the outside.
                // Name and Title are equal when template is saved.
                // templateNames array holds the names which the templates are identified by at work-level.
                for (int i = 0; i < nTemplates; i++)
                {
                    // && binds tighter than ||, so this reads as (Quick page and quick template)
                    // or (not a Quick page). The same test must appear in both loops, or
                    // templateNames gets the wrong length or index order.
                    if (type == "Quick" && templates[i].IsQuickTemplate ||
                        type != "Quick")
                    {
                        nQuickTemplates++;
                    }
                }

                // With no matching templates the array is empty and the belt stays empty. Clicks
                // then cannot occur, because no file entries exist.
                templateNames = new string[nQuickTemplates];

                int ii = 0;

                for (int i = 0; i < nTemplates; i++)
                {
                    if (type == "Quick" && templates[i].IsQuickTemplate ||
                        type != "Quick")
                    {
                        string image = GetTemplateImage(templates[i]);

                        string name = templates[i].Title;
                        // The belt shows Title, but lookups use Name. Title can be changed by
                        // rename while Name stays fixed, so the click handler must look up by this
                        // stored Name.
                        templateNames[ii] = templates[i].Name;

                        fileExplorer.AddFile(name, image, "", templates[i].HasAnnotations, null);

                        ii++;
                    }
                }
            }

            // The active element manager is rebuilt after every refill, so keyboard focus covers
            // the new set of belt entries.
            InitActiveElementManager();
            activeElementManager.Start();
        }

        /// <summary>
        /// Is called whenever the page controller is entered.
        /// </summary>
        public override void OnEnter()
        {
            // The template folder is read again on every entry because the current user may have
            // changed since construction.
            container = model.CurrentUser.TopTemplateFolder;

            base.OnEnter();

            //Register for changes in the tree structure.
            container.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

            form.TitlePanel.ChangeApplicationPossible(false, false);

            TemplatePageController templatePageController = (TemplatePageController)pageController;
            if (!templatePageController.editMode)
            {
                form.TitlePanel.TitleText = model.Localization.GetString("GUI.TEMPLATEEXPLORER");
            }
            else
            {
                form.TitlePanel.TitleText = model.Localization.GetString("GUI.General.EditModeTemplates");
            }
            form.StatusPanel.Visible = false;

            // The explorer is refilled only after the handler is registered, so a change made
            // during the refill still triggers an update.
            UpdateExplorer();

            //References to a static object. Has to be reinitalized every time the page is entered to make it work.
            InitActiveElementManager();
        }

        /// <summary>
        /// Is called whenever the page is exited.
        /// </summary>
        public override void OnExit()
        {
            if (container != null)
            {
                container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
            }

            base.OnExit();
        }

        /// <summary>
        /// Implement java style serialization
        /// </summary>
        /// <param name="xmlReader">The reader instance to parse from</param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {

        }

        /// <summary>
        /// Implement Xml serialization
        /// </summary>
        /// <param name="xmlTextWriter">The writer instance</param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {

        }


        /// <summary>
        /// Loads the selected task or template
        /// </summary>
        /// <param name="ok">True if the choice is accepted, false if it is cancelled</param>
        protected override void SelectedItem(bool ok)
        {
            base.SelectedItem(ok);

            // a template created with a 2270 instrument type is not allowed to load
            // and open in other instrument types.
            if (ok && dropDownSelectedObject != null)
            {
                // The 2270 instrument may open any template. Other instruments refuse only
                // templates whose InstrumentType is Sys2270. The check covers every menu action,
                // not just Open.
                if (model.InstrumentType == InstrumentTypes.Type2270)
                {
                    ((EventHandler)dropDownSelectedObject)(this, null);
                }
                else
                {
                    string templateInstType = inputTemplate.InstrumentType == InstrumentTypes.TypeUnknown ? "Unknown" : inputTemplate.InstrumentType.ToString();

                    // if trying to load a 2270 template in another instrument - not possible, cause a message-box displayed.
                    if (templateInstType == InstrumentTypes.Type2270.ToString())
                    {
                        string warningMsg = model.Localization.GetString("GUI.Warning.LoadTemplateWrongInstrumentType") + ": " + templateInstType;
                        ShowMessageBox(warningMsg, PopUpButtons.Ok, PopUpSeverity.Warning, null);
                    }
                    else
                    {
                        ((EventHandler)dropDownSelectedObject)(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the template for editing
        /// </summary>
        /// <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void ChangeTemplate(object sender, EventArgs e)
        {
            CloseAll();



            DoChangeTemplate();
        }

        private void DoChangeTemplate()
        {
            form.LoadPage.Visible = true;
            form.LoadPage.BringToFront();
            form.LoadPage.Update();

            // Reopening the template that is already loaded resets it instead of starting a new
            // project from the same path.
            if (model.CurrentTemplate != null &&
                model.CurrentTemplate.Path == inputTemplate.Path)
            {
                form.Dispatcher.PutCommand("ResetTemplate");  // Command for deleting the unsaved measurements and resetting the model
                return;
            }

            form.Dispatcher.PutCommand("NewProjectFromTemplate", inputTemplate.Path); // new project 

        }

        /// <summary>
        /// Deletes the template from the template database (but not the one in use)
        /// </summary>
        /// <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void DeleteTemplate(object sender, EventArgs e)
        {
            CloseAll();

            // Quick templates presets can not be removed
            if (type == "Quick")
            {
                ShowMessageBox(model.Localization.GetString("GUI.General.DeleteTemplateQuick"), PopUpButtons.Ok, PopUpSeverity.Warning, null);
                return;
            }
            // Can not delete the template in use
            if (model.CurrentTemplate != null &&
                inputTemplate.Path == model.CurrentTemplate.Path)
            {

                ShowMessageBox(model.Localization.GetString("GUI.Explorer.CannotDeleteActiveTemplate"), PopUpButtons.Ok, PopUpSeverity.Warning, null);
                return;
            }
            // Can not delete a template marked as locked.
            if (inputTemplate.IsTemplateLocked)
            {
                ShowMessageBox(model.Localization.GetString("GUI.Explorer.CannotDeleteTemplate"), PopUpSeverity.Information);
                return;
            }

            // Deletion happens only in OnDelTemplateAnswered, after the user confirms. The list
            // then refreshes through the TreeNodeRemoved change event.
            ShowMessageBox(string.Format(model.Localization.GetString("GUI.Explorer.DeleteTemplateConfirm"), this.inputTemplate.Name),
                PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(this.OnDelTemplateAnswered));
        }

        /// <summary>
        /// Adds a textAnnotation to the template
        /// </summary>
        ///  <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void AddTextAnnotation(object sender, EventArgs e)
        {
            NotesPageEnterArgs args = new NotesPageEnterArgs();

            args.container = inputTemplate;
            args.ExitPreviousPage = false;

            // The notes page is entered before CloseAll, and ExitPreviousPage is false, so this
            // page stays underneath and is shown again on return.
            applicationController.EnterNotesPage(args);

            CloseAll();
        }

        private void AddImageAnnotation(object sender, EventArgs e)
        {
            CameraPageEnterArgs args = new CameraPageEnterArgs();

            args.container = inputTemplate;
            args.ExitPreviousPage = false;

            this.applicationController.EnterCameraPage(args);

            CloseAll();
        }

        private void AddSoundAnnotation(object sender, EventArgs e)
        {
            CloseAll();

            ShowMessageBox(model.Localization.GetString("GUI.Explorer.SoundAnnotationPossible"),
                PopUpButtons.Ok, PopUpSeverity.Information,
                new MessageBoxClass.OnAnswered(this.OnAddAnnotationAnswered));
            // The container is set after the message box is shown. The sound annotation is then
            // recorded against this template.
            form.SoundAnnotationsContainer = inputTemplate;
        }

        /// <summary>
        /// callback for the delete-template dialog.
        /// </summary>
        /// <param name="answer"></param>
        private void OnDelTemplateAnswered(PopUpAnswer answer)
        {
            switch (answer)
            {
                //Delete
                case PopUpAnswer.Ok:
                    this.inputTemplate.Delete();
                    break;
            }
        }

        /// <summary>
        /// Changes the name of a template
        /// </summary>
        /// <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void RenameTemplate(object sender, EventArgs e)
        {
            CloseAll();

            if (inputTemplate.IsTemplateLocked)
            {
                ShowMessageBox(model.Localization.GetString("GUI.Explorer.CannotRenameTemplate"),
                    PopUpSeverity.Information);
                return;
            }

            // The active template cannot be renamed. This reuses the "cannot delete" message text.
            if (model.CurrentTemplate != null &&
                inputTemplate.Path == model.CurrentTemplate.Path)
            {
                ShowMessageBox(model.Localization.GetString("GUI.Explorer.CannotDeleteActiveTemplate"),
                    PopUpButtons.Ok, PopUpSeverity.Warning, null);
                return;
            }
            // Passing null means the result arrives in KeyBoardInputPanelClosed, where the new
            // text becomes inputTemplate.Title.
            ShowKeyBoardInputPanel(null, inputLocation, inputTemplate.Title);
        }

        /// <summary>
        /// Creates a clone of a template
        /// </summary>
        /// <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void CloneTemplate(object sender, EventArgs e)
        {
            CloseAll();

            // Both title and name get a unique " (n)" suffix. For example, "Road" becomes "Road
            // (0)", or "Road (1)" if "Road (0)" exists. The copy is stored under a "TEMP (n)" name
            // so it does not collide in the container.
            string title = GetTempTemplateName(inputTemplate.Title);
            string name = GetTempTemplateName("TEMP");

            IPersistentDataTemplate newTemplate = (IPersistentDataTemplate)((IPersistentDataTemplateNode)inputTemplate).CopyTo(container, name);
            newTemplate.Title = title;
            // The clone becomes inputTemplate, so the keyboard panel that follows renames the copy
            // and not the original. If the user cancels, the copy keeps the generated title.
            inputTemplate = newTemplate;

            ShowKeyBoardInputPanel(null, new Point(0, 0), title);
        }

        /// <summary>
        /// Saves the templaty title for the coming save as command.
        /// </summary>
        /// <param name="templateTitle">The tempalte title</param>
        public void SaveTemplateAs(string templateTitle)
        {
            // A null inputTemplate marks this as "save as". KeyBoardInputPanelClosed then sends a
            // SaveTemplateAs command instead of renaming.
            this.inputTemplate = null;
            ShowKeyBoardInputPanel(null, new Point(0, 20), GetTempTemplateName(templateTitle));
        }

        /// <summary>
        /// Performs the appropriate action when the keyboard input panel is closed
        /// </summary>
        /// <param name="ok">True if the choice is accepted, false if it is cancelled</param>
        protected override void KeyBoardInputPanelClosed(bool ok)
        {
            base.KeyBoardInputPanelClosed(ok);

            string newName = this.keyBoardInputPanelString;

            if (ok)
            {
                // An unchanged title is accepted without validation, so the duplicate check below
                // does not reject the template's own name.
                if (inputTemplate != null && inputTemplate.Title == newName)
                {
                    //Performing rename with a name that dosn't change does nothing.
                    return;
                }

                if (!IsValidName(newName))
                {
                    ShowMessageBox(model.Localization.GetString("GUI.Explorer.InvalidCharactersInName"),
                        PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(this.OnRenameAnswered));
                    return;
                }
                // Uniqueness is checked against GetTemplate(newName), which is the same lookup
                // GetTempTemplateName uses for its generated titles.
                if (container.GetTemplate(newName) != null)
                {
                    ShowMessageBox(model.Localization.GetString("GUI.Explorer.TemplateNameDublicated"),
                        PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(this.OnRenameAnswered));
                    return;
                }
                if (inputTemplate == null)
                {
                    form.Dispatcher.PutCommand("SaveTemplateAs", newName, true);
                    applicationController.OnEnterMeasurementPage();
                    return;
                }
                inputTemplate.Title = newName;
            }
        }

        /// <summary>
        /// Creates a name not present in the current template container
        /// </summary>
        /// <param name="inName">The input name</param>
        /// <returns>The new name</returns>
        private string GetTempTemplateName(string inName)
        {
            string title = inName;
            int iterator = 0;
            // The loop runs at least once, so the result always carries a suffix even when inName
            // itself is free, starting at " (0)".
            do
            {
                title = inName + " (" + iterator.ToString() + ")";
                iterator++;
            }
            while (container.GetTemplate(title) != null);

            return title;
        }

        /// <summary>
        /// Handles the click in the file explorer.
        /// </summary>
        /// <param name="sender">The belt</param>
        /// <param name="e">FileClickEventArgs</param>
        private void fileExplorer_FileClick(object sender, EventArgs e)
        {
            templateNumber = ((CppFileList.FileClickEventArgs)e).File;
            int line = ((CppFileList.FileClickEventArgs)e).line;
            // The click index counts visible belt entries. It is mapped back through templateNames
            // because on a Quick page it does not match the container index.
            inputTemplate = container.Templates[templateNames[templateNumber]];

            // Check if the edit mode should be entered (user didn't mark title for save or cancel).
            TemplatePageController templatePageController = (TemplatePageController)pageController;
            // While the page controller is in edit mode it takes over the click. Nothing else
            // happens, but inputTemplate has already been updated.
            if (templatePageController.ParameterClick(this))
            {
                return;
            }

            switch (((CppFileList.FileClickEventArgs)e).Part)
            // Which part of the clicking belt that was pressed
            {
                case CppFileList.FileClickParts.Name:
                    // Load the template pressed upon
                    if (model.InstrumentType != InstrumentTypes.Type2270 && inputTemplate.InstrumentType == InstrumentTypes.Type2270)
                    {
                        ShowMessageBox(model.Localization.GetString("GUI.Warning.LoadTemplateWrongInstrumentType") + ": " + InstrumentTypes.Type2270.ToString(),
                            PopUpButtons.Ok, PopUpSeverity.Warning, null);
                        break;
                    }
                    DoChangeTemplate();
                    break;

                case CppFileList.FileClickParts.Image:
                    // The menu is placed at the clicked row: the belt's screen Y plus the row
                    // number times the line height.
                    inputLocation = new Point(20, fileExplorer.GlobalLocation.Y + line * CppControlStyle.LineHeight);
                    ShowMenu(inputLocation);
                    break;

                case CppFileList.FileClickParts.Annotation:
                    DoShowAnnotations();
                    break;
            }
        }

        public IPersistentDataTemplate InputTemplate
        {
            get { return this.inputTemplate; }
        }

        /// <summary>
        /// shows the directory annotations
        /// </summary>
        /// <param name="sender">The object giving the event</param>
        /// <param name="e">The event</param>
        private void ShowAnnotations(object sender, EventArgs e)
        {
            CloseAll();
            DoShowAnnotations();
        }

        private void DoShowAnnotations()
        {
            AnnotationPageEnterEventArgs args = new AnnotationPageEnterEventArgs();

            args.container = inputTemplate;
            args.ExitPreviousPage = false;

            applicationController.EnterAnnotationsPage(args);

            CloseAll();
        }

        /// <summary>
        /// Shows the menu belonging to the annotation belt
        /// </summary>
        /// <param name="location">The location in screen coordinates</param>
        private void ShowMenu(Point location)
        {
            int size = 0;

            if (model.InstrumentType == InstrumentTypes.Type2270)
            {
                // The menu size must cover the highest index written below. On the 2270 that is 8
                // with SHOW_ANNOTATIONS (index 7) and 7 without. Other listed models need 7 or 6.
                size = (inputTemplate.HasAnnotations) ? FILE_MENU_SIZE_W_ANN_2270 : FILE_MENU_SIZE_WO_ANN_2270;
            }
            else if (model.InstrumentType == InstrumentTypes.Type2250 || model.InstrumentType == InstrumentTypes.Type2250Light || model.InstrumentType == InstrumentTypes.Type2250MatronLight)
            {
                size = (inputTemplate.HasAnnotations) ? FILE_MENU_SIZE_W_ANN : FILE_MENU_SIZE_WO_ANN;
            }

            // On any instrument type not listed, size stays 0, and the index writes below would
            // fall outside the list.
            CppDropDownList.DropDownContents dropDownList = new CppDropDownList.DropDownContents(size);
            dropDownList.Indentation = null;

            ILocalizationManager loc = model.Localization;
            dropDownList.SelectionNames[OPEN] = loc.GetString("GUI.DropDownList.Open");
            dropDownList.SelectionObjects[OPEN] = new EventHandler(ChangeTemplate);

            dropDownList.SelectionNames[CLONE] = loc.GetString("GUI.DropDownList.Clone");
            dropDownList.SelectionObjects[CLONE] = new EventHandler(CloneTemplate);

            dropDownList.SelectionNames[DELETE] = loc.GetString("GUI.DropDownList.Delete");
            dropDownList.SelectionObjects[DELETE] = new EventHandler(DeleteTemplate);

            dropDownList.SelectionNames[RENAME] = loc.GetString("GUI.DropDownList.Rename");
            dropDownList.SelectionObjects[RENAME] = new EventHandler(RenameTemplate);

            dropDownList.SelectionNames[ADD_ANNOTATION_NOTE] = loc.GetString("GUI.DropDownList.AddNote");
            dropDownList.SelectionObjects[ADD_ANNOTATION_NOTE] = new EventHandler(AddTextAnnotation);

            dropDownList.SelectionNames[ADD_ANNOTATION_COMMENT] = loc.GetString("GUI.DropDownList.AddComment");
            dropDownList.SelectionObjects[ADD_ANNOTATION_COMMENT] = new EventHandler(AddSoundAnnotation);

            if (model.InstrumentType == InstrumentTypes.Type2270)
            {
                dropDownList.SelectionNames[ADD_ANNOTATION_IMAGE] = loc.GetString("GUI.DropDownList.AddImage");
                dropDownList.SelectionObjects[ADD_ANNOTATION_IMAGE] = new EventHandler(AddImageAnnotation);
                if (inputTemplate.HasAnnotations)
                {
                    dropDownList.SelectionNames[SHOW_ANNOTATIONS] = loc.GetString("GUI.DropDownList.Annotations");
                    dropDownList.SelectionObjects[SHOW_ANNOTATIONS] = new EventHandler(ShowAnnotations);
                }
            }
            else if (inputTemplate.HasAnnotations)
            {
                // Models other than the 2270 have no image entry, so slot 6 is reused for "show
                // annotations". That is why their size with annotations is 7.
                dropDownList.SelectionNames[ADD_ANNOTATION_IMAGE] = loc.GetString("GUI.DropDownList.Annotations");
                dropDownList.SelectionObjects[ADD_ANNOTATION_IMAGE] = new EventHandler(ShowAnnotations);
            }

            ShowDropDownList(dropDownList, location, false);
        }

        /// <summary>
        ///Shows a messagebox and sets the buttons to push
        ///
        /// </summary>
        /// <param name="messageText">The messages shown</param>
        /// <param name="valueText">The value shown</param>
        /// <param name="buttons">The buttons to push (select from an enumeration)</param>
        /// <param name="severity">The severity level to show</param>
        /// <param name="parameter">The parameter to correspond to</param>
        /// <param name="onAnswered">The event handler to run when the button is pushed</param>
        /// <param name="onApplying">This is called during the apply phase. If it returns true the apply is canceled 
        /// and the message box remains.</param>
        private MessageBoxClass ShowMessageBox(string messageText, string valueText, PopUpButtons buttons, PopUpSeverity severity,
            IParameter parameter, MessageBoxClass.OnAnswered onAnswered, CppPopUpPanel.OnApplying onApplying)
        {
            if (buttons == PopUpButtons.None)
            {
                ShowMessageBox(messageText, severity);
                return null;
            }
            else
            {
                MessageBoxClass msgBox = this.form.GetMessageBox(onAnswered);
                msgBox.ApplyingCallBack = onApplying;
                SetGainLimits(msgBox.MessageBoxControl, parameter);
                msgBox.ShowMessageBox(messageText, valueText, buttons, severity, parameter);
                return msgBox;
            }
        }

        #region Event Handlers
        /// <summary>
        /// The data model was changed, update tha panel.
        /// </summary>
        /// <param name="objectType">The type of the object</param>
        /// <param name="changedObject">The changed object</param>
        /// <param name="eventType">Type of event can both be cast into member of the enumeration TemplateTreeEventType or MeasurementTreeEventType.</param>
        /// <param name="oldFullPath">Path for last position in tree for object as string.</param>
        /// <param name="userObject">Arguments for update from view-controller. See view-controller for
        /// clarification</param>
        private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType,
            string oldFullPath, object userObject)
        {
            // Change events can arrive while another page or view is active. Only the visible
            // template view refreshes, and it catches up in OnEnter through UpdateExplorer.
            if (this.pageController != PageController.CurrentPageController || PageController.CurrentPageController.CurrentViewController != this)
            {
                return;
            }

            switch (objectType)
            {
                case PersistentDataObjectType.TemplateFolder:
                    //A new node has been inserted in the template view.
                    if ((PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.Created)
                    {
                        // An insert, remove, rename or move all cause a full refill. Other
                        // template tree event types are ignored.
                        UpdateExplorer();
                    }
                    if ((PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.AnnotationDeleted ||
                        (PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.Renamed ||
                        (PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.TemplatePathChanged)
                    {
                        UpdateExplorer();
                    }
                    break;
                case PersistentDataObjectType.Template:
                    UpdateExplorer();
                    break;

                default:
                    break;
            }

        }

        #endregion

        #region string constants

        /// <summary>The drop down list ids
        /// </summary>
        protected const int OPEN = 0, CLONE = 1, DELETE = 2, RENAME = 3, ADD_ANNOTATION_NOTE = 4, ADD_ANNOTATION_COMMENT = 5, ADD_ANNOTATION_IMAGE = 6, SHOW_ANNOTATIONS = 7;
        /// <summary>
        /// These sizes are the highest used drop-down index plus one for each instrument and
        /// annotation state. They must change together with the ids above.
        /// </summary>
        private const int FILE_MENU_SIZE_WO_ANN = 6, FILE_MENU_SIZE_W_ANN = 7;
        private const int FILE_MENU_SIZE_WO_ANN_2270 = 7, FILE_MENU_SIZE_W_ANN_2270 = 8;
        #endregion string constants

    }
}
