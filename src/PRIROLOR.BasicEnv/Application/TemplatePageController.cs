/*
 * Drives the template explorer page: a path panel showing the current template title plus a dirty
 * marker, and two template views shown as tabs. The constructor optionally reads the page type
 * from XML, builds the panel and views, and hooks the Enter and Exit handlers. Entering registers
 * for template changes and the title panel's Edit button, then restores the view index saved in
 * the user's display settings. Exiting saves that index and drops the registrations. In edit mode,
 * ParameterClick asks whether to add or remove the view's template as a quick template, and the
 * answer handlers apply it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Xml;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

#pragma warning disable 1591

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Carries the title to show on entry; EnterTemplatePage reads currentTemplateTitle only when
	/// the enter arguments are of this type.
	/// </summary>
	public class TemplatePageEnterEventArgs : PageEnterArgs
	{
		public string currentTemplateTitle;		
		public TemplatePageEnterEventArgs()
		{

		}
	}


	public class TemplatePageController : PageController
	{
		#region Members description
		#region Controlfields
		CppTemplateExplorerPathPanel pathPanel;
		#endregion Controlfields

		#region other fields
		/// <summary>
		/// Set on entry or when the current template's type changes, and shown with a trailing "*"
		/// while the template is dirty.
		/// </summary>
		private string templateTitle;
		/// <summary>
		/// The current user's top template folder; its PersistentData.Changed event is subscribed
		/// on entry and unsubscribed on exit and dispose.
		/// </summary>
		private IPersistentDataTemplateFolder container;
		#endregion other fields

		/// <summary>
		/// Toggled by EditClick and reset on exit; while true, ParameterClick turns clicks into add
		/// or remove prompts.
		/// </summary>
		public bool editMode;

		#endregion Members description

		#region Constructor
		public TemplatePageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader) : base(model, parent)
		{

			// Parsing must come first, because the second view below is built with this.type,
			// which ParseElement sets.
			if (xmlReader != null)
				this.ParseObject(xmlReader, "TemplateExplorer");

			// find folder
			this.container = model.CurrentUser.TopTemplateFolder;
			// pathpanel
			this.pathPanel = new CppTemplateExplorerPathPanel(parent.mainPanel, 2/*columns*/);
			this.pathPanel.Location = new Point(0, CppControlStyle.LineHeight);
			this.pathPanel.ElementClass = ElementClass.Status;	//silver
			this.pathPanel.Row = 1;
			this.pathPanel.Column = 0;
			this.cppControls.Add(this.pathPanel);
			parent.CppControls.Add(pathPanel);
			this.pathPanel.SaveButtonClick += new EventHandler(pathPanel_SaveButtonClick);
			this.pathPanel.SaveAsButtonClick += new EventHandler(pathPanel_SaveAsButtonClick);

			// The short view's LocalName is what ParameterClick tests to choose between the remove
			// and add prompts.
			this.viewList.Add(new TemplateViewController(model, parent, this, this.pathPanel, "Quick", "GUI.TemplateShortView"));
			this.viewList.Add(new TemplateViewController(model, parent, this, this.pathPanel, this.type, "GUI.TemplateFullView"));

			// Every view becomes tabbed when there is more than one; with the two views above,
			// both are tabbed.
			for (int i = this.viewList.Count, j = 0; j < i; j++)
				((TemplateViewController)this.viewList[j]).TabbedView = (i > 1);

			this.editMode = false;

			//eventhandler needed for ViewController
			this.Enter += new PageController.EnterPageHandler(this.EnterTemplatePage);
			this.Exit += new EventHandler(this.ExitTemplatePage);

			this.LocalTitle = "GUI.TEMPLATEEXPLORER";
			this.ConnectToLocalization();

			//needed for pagecontroller base
			this.parameterNames = new string[1];
			// A single bound parameter: index 0 is TemplateDirty, and that index is what
			// UpdateValue receives when it changes.
			this.parameters = new IParameter[1];
			//order is important
			this.parameterNames[0] = "TemplateDirty";
			this.Visible = false;

			Controller.pageName = string.Empty;
		}
		#endregion Constructor

		#region Methods Paramater Update
		/// <summary>
		/// Only index 0 (TemplateDirty) has an effect: it redraws the path text. Other indexes are
		/// ignored.
		/// </summary>
		public override void UpdateValue(int index)
		{
			switch(index)
			{
				case 0:
					SetPathText();
					break;
				default:
					break;
			}
		}
		#endregion Methods Paramater Update

		#region Methods for Property Get and Set
		/// <summary>
		/// Does nothing until parameter 0 is bound. Otherwise it shows, for example, title "A" as
		/// "A*" when dirty. The name column's size is 100 less than 240 minus the style's column
		/// width, so a style width of 40 gives 100.
		/// </summary>
		private void SetPathText()
		{
			if( this.parameters == null || this.parameters[0] == null)
				return;
			this.pathPanel.PathText = templateTitle + (this.parameters[0].ValueBoolean ? "*" : "");

			int columnWidth=240 - CppControlStyle.ColumnWidth;
			this.pathPanel.SetColumnText(this.model.Localization.GetString("GUI.Explorer.Name"), 0,columnWidth-100 , 0, 0);
			this.pathPanel.SetColumnText("", 1, 80, columnWidth - 100, 1);
		}

		private void pathPanel_SaveButtonClick(object sender, EventArgs e)
		{
			// Saving runs as SaveTemplateCallback through the form's dispatcher rather than
			// directly inside the click handler.
			this.form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(this.SaveTemplateCallback), null, true, true);
		}

		/// <summary>
		/// The current view handles Save As, starting from the title currently shown.
		/// </summary>
		private void pathPanel_SaveAsButtonClick(object sender, EventArgs e)
		{
			((TemplateViewController)this.viewList[this.currentView]).SaveTemplateAs(this.templateTitle);
		}

		/// <summary>
		/// If the SaveTemplate command throws InvalidOperationException, a SuspendUpdate error is
		/// shown and the page stays. Otherwise control moves to the measurement page.
		/// </summary>
		private void SaveTemplateCallback(object arg)
		{
			try
			{
				this.model.Commands["SaveTemplate"].Execute();
			}
			catch (InvalidOperationException)
			{
				ShowMessageBox(this.model.Localization.GetString("GUI.Warning.SuspendUpdate"), PopUpButtons.Ok, PopUpSeverity.Error, null);
				return;
			}
			this.applicationController.OnEnterMeasurementPage();
		}

		/// <summary>
		/// Keeps the path panel's visibility in step with the page's.
		/// </summary>
		public override bool Visible
		{
			get{ return base.Visible; }
			set
			{
				base.Visible = value;
				this.pathPanel.Visible = value;
			}
		}
		#endregion Methods Control Events

		#region Dispose Methods
		/// <summary>
		/// Removes the handlers added in the constructor and on entry; removing one that is not
		/// registered has no effect. The base dispose runs in finally, even if cleanup throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( !this.disposed )
			{
                try
                {
					lock (this )
					{
						if( disposing )
						{
							this.Enter -= new PageController.EnterPageHandler(this.EnterTemplatePage);
							this.Exit -= new EventHandler(this.ExitTemplatePage);

							this.form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);

							pathPanel.SaveButtonClick -= new EventHandler(pathPanel_SaveButtonClick);
							pathPanel.SaveAsButtonClick -= new EventHandler(pathPanel_SaveAsButtonClick);

							((DynamicForm)this.parent).MainPanel.CppControls.Remove(this.pathPanel);
							// Unregister from PersistentData.Changed event
							if( this.container != null)
								this.container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

							this.pathPanel.Dispose();
							// unregister titlepanel event
							this.form.TitlePanel.FunctionButton.Click -= new EventHandler(this.EditClick);
						}
					}
                }
                finally
                {
                    // call baseclass dispose last
                    base.Dispose (disposing);
                }
			}
		}
		#endregion Dispose Methods

		#region Methods Control Events
		/// <summary>
		/// Selected is removed first so that repeated entries never register ViewTabPanel_Selected
		/// twice.
		/// </summary>
		private void EnterTemplatePage(object sender, PageEnterArgs e)
		{
			this.form.TitlePanel.ChangeApplicationPossible(false, false);

			this.form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);

			// Returning from a subpage skips these subscriptions. A fresh entry adds them, and
			// ExitTemplatePage removes them.
			if(!e.BackPage)//backpage is true, if we came back from a subpage
			{
				// Register to PersistentData.Changed event
				this.container.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
				//titlepanel events
				this.form.TitlePanel.FunctionButton.Click += new EventHandler(EditClick);
			}
			// TabbedView is set in the constructor

			// update viewtabs
			int viewTabCount = this.UpdateViewTabs(true);

			this.form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);

			//updates
			pathPanel.BringToFront();
			pathPanel.Visible = true;
			// With plain PageEnterArgs, the previously shown title is kept.
			if( e is TemplatePageEnterEventArgs )
			{
				this.templateTitle = ((TemplatePageEnterEventArgs)e).currentTemplateTitle;
				SetPathText();
			}

			// The tab strip is shown only when there are at least two views.
			this.form.ViewTabPanel.Visible = (viewTabCount > 1);
			DisplaySettings settings =new DisplaySettings();
			this.model.CurrentUser.Preferences.GetDisplaySettings(out settings);
			// A saved index is used only if it is in range; for example, a saved 2 with two tabs
			// leaves currentView unchanged.
			if(settings.templateView < viewTabCount)
				this.currentView = settings.templateView;
			
			this.form.ViewTabPanel.SelectedIndex = this.currentView;

            // The chosen view is entered and the title panel's return button gets the active
            // focus.
            TemplateViewController active = (TemplateViewController)this.viewList[this.currentView];
            active.OnEnter();
            active.activeElementManager.SetActive(this.form.TitlePanel.ReturnButton);

			this.form.TitlePanel.FunctionButton.ImageName = "EDIT";
			this.form.TitlePanel.FunctionButton.Visible = true;
			this.form.TitlePanel.FunctionButton.Text = this.model.Localization.GetString("GUI.General.Edit");
		}


		/// <summary>
		/// Saves the current view index into display settings so the next entry reopens that view,
		/// then leaves edit mode.
		/// </summary>
		private void ExitTemplatePage(object sender, EventArgs e)
		{
			this.form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);

			DisplaySettings settings= new DisplaySettings();
			this.model.CurrentUser.Preferences.GetDisplaySettings(out settings);
			settings.templateView = this.currentView;
			this.model.CurrentUser.Preferences.SetDisplaySettings(settings);
			((TemplateViewController)this.viewList[this.currentView]).OnExit();
			if( this.container != null)
				this.container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
			this.form.TitlePanel.FunctionButton.Click -= new EventHandler(EditClick);
			this.form.TitlePanel.FunctionButton.Visible = false;
			if( this.editMode )
				this.editMode = false;

		}

		/// <summary>
		/// Each click flips edit mode, swapping the title between the page title and the edit-mode
		/// caption.
		/// </summary>
		private void EditClick(object sender, EventArgs e)
		{
			this.form.TitlePanel.FunctionButton.IsActive = true;
			if( this.editMode)
			{
				this.form.TitlePanel.TitleText = this.Title;
				this.editMode = false;
			}
			else
			{
				this.form.TitlePanel.TitleText = this.model.Localization.GetString("GUI.General.EditModeTemplates");
				this.editMode = true;
			}
		}


		/// <summary>
		/// Returns true when edit mode consumed the click by showing a prompt. The full view offers
		/// to add the template to the quick templates, and any other view offers removal. Returns
		/// false outside edit mode.
		/// </summary>
		internal bool ParameterClick(TemplateViewController viewController)
		{
            bool fullView = false;
			if( viewController.LocalName == "GUI.TemplateFullView")
                fullView = true;
			if( this.editMode)
			{
                if (fullView)
                    ShowMessageBox(this.model.Localization.GetString("GUI.General.AddTemplate"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(this.OnAddAnswered));
                else
                    ShowMessageBox(this.model.Localization.GetString("GUI.General.RemoveTemplate"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(this.OnRemoveAnswered));

				return true;
			}
			return false;
		}


        /// <summary>
        /// Only a Yes answer changes the current view's template; any other answer leaves it as it
        /// is.
        /// </summary>
        protected virtual void OnRemoveAnswered(PopUpAnswer answer)
        {
            if (answer == PopUpAnswer.Yes)
            {
                ((TemplateViewController)this.viewList[this.currentView]).InputTemplate.IsQuickTemplate = false;
            }
        }

        protected virtual void OnAddAnswered(PopUpAnswer answer)
        {
            if (answer == PopUpAnswer.Yes)
            {
                ((TemplateViewController)this.viewList[this.currentView]).InputTemplate.IsQuickTemplate = true;
            }

        }

		#endregion Methods Control Events

		#region Parsing xml
		/// <summary>
		/// Whatever Type is read, the result is "Standard". Any other element is discarded.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tag = xmlReader.Name;

			switch(tag)
			{
				case "Type":
					xmlReader.Read();
					this.type = xmlReader.Value;
					if(this.type != "Standard")
						this.type = "Standard";//we always have standard, if it changes here
					break;
				default:
					DiscardTag(xmlReader, tag);
					break;
			}

		}
		#endregion Parsing xml

		#region Events for changes

		#region PersistentData_Changed
		// Fired if templates change. We have to check if the current template was changed.
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// Changes are ignored unless this page is the current page.
			if (this != CurrentPageController)
				return;

			switch (objectType)
			{
				case PersistentDataObjectType.Template:
					// Only a type change of the template whose Path equals the current template's
					// Path refreshes the title; other change kinds and object types do nothing.
					if (((PersistentDataTemplateEventType)eventType) == PersistentDataTemplateEventType.TemplateTypeChanged)
					{
						// Anzeige des geaenderten Drucktextes
						if( this.model.CurrentTemplate != null && (this.model.CurrentTemplate).Path == ((IPersistentDataTemplate) changedObject).Path )
						{
							this.templateTitle = this.model.CurrentTemplate.Title;
							SetPathText();
						}
					}
					return;
			}
		} 
		#endregion PersistentData_Changed
		#endregion Events for changes

		#region Localization
		/// <summary>
		/// Combinding my own localization with the localization of my child components.
		/// </summary>
		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// Only the name column caption is refreshed, taken from the model's localization; the
			// method always reports success.
			if( (this.pathPanel) != null )
			{
				int columnWidth=240 - CppControlStyle.ColumnWidth;
				this.pathPanel.SetColumnText(this.model.Localization.GetString("GUI.Explorer.Name"), 0,columnWidth-100 , 0, 0);
			}
			return true;
		}
		#endregion Localization

		#region Xml Serialization
		/// <summary>
		/// Writes the Type element that ParseElement reads back when the page is rebuilt.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("TemplateExplorer");

			//Type
			xmlTextWriter.WriteElementString("Type", this.type);

			xmlTextWriter.WriteEndElement();
		}
		#endregion Xml Serialization
	}
}
