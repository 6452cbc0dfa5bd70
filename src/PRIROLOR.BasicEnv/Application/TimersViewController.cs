/*
 * Shows the model's timers as a tree of editable parameters, one node per timer with leaves for
 * state, name, template, start time, preset, stop time, number of starts, start interval and user,
 * and writes each edit back to its timer object. AddTimer builds a timer's parameters and leaves
 * and keeps the parameters in a hashtable keyed by timer ID plus parameter name, which every other
 * method uses to find them. myParameter_AfterChange routes edits back to the timer, keeps the
 * derived stop time in step and saves through model.Timers.Update. Timers whose user or template
 * can no longer be resolved are dropped by UpdateTemplateAndUser, from the model only in the
 * constructor and later from the tree and hashtable too. Template lists are rebuilt when
 * persistent data, the user or the language changes. The new and delete buttons are hooked only
 * between OnEnter and OnExit, and deletion runs through a drop-down, a confirmation box and
 * OnDeleteTimer.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using PRIROLOR.BasicEnv.Presentation;
	using System.Xml;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// ViewController for the GUI-objects in the TimersViewController
	/// </summary>
	public class TimersViewController : ViewController
	{
		/// <summary>
		/// Tree on the view panel; each node is keyed by a timer ID and each leaf carries a
		/// timersTreeViewUserObject holding the parameter it shows.
		/// </summary>
		private CppTreeView2 timersTreeView;
		/// <summary>
		/// Panel with the new and delete buttons; its click events are subscribed only while the
		/// page is entered.
		/// </summary>
		private CppTimersSetupPanel statusPanel;
		/// <summary>
		/// All timer parameters, keyed by timer ID followed by parameter name, so a timer with ID
		/// "x" has keys from "xTimerState" to "xTimerUser"; AddTimer adds nine entries per timer
		/// and OnDeleteTimer removes them.
		/// </summary>
		private System.Collections.Hashtable myParameters = new System.Collections.Hashtable();
		/// <summary>
		/// Parameter being edited in the keyboard panel, set on the leaf click and read when the
		/// panel closes.
		/// </summary>
		private PRIROLOR.Platform.Utility.IParameter keyBoardParameter;
		/// <summary>
		/// Timer that OnDeleteTimer removes; set from the delete drop-down choice before the
		/// confirmation box, or directly by UpdateTemplateAndUser just before it calls
		/// OnDeleteTimer.
		/// </summary>
		private TimerControl.TimerInformation deleteTimer;

		/// <summary>
		/// Builds the tree view, picks help for the instrument type, drops timers whose user or
		/// template is gone and then creates tree nodes for the remaining timers; the button
		/// handlers are attached later, in OnEnter.
		/// </summary>
		public TimersViewController(IModel model, DynamicForm parent, CppTimersSetupPanel statusPanel, TimersPageController pageController, string type) : base(model, parent)
		{
			this.statusPanel = statusPanel;
			cppControls.Add(this.statusPanel);

			//Creating a child of the StatusController ViewPanel
			theViewPanel.HeightWidth(10, 240);
			theViewPanel.Location = new Point(0, 40);
			TabbedView = false;

			timersTreeView = new CppTreeView2(theViewPanel);
			timersTreeView.Location = new Point(0, 0);
			timersTreeView.Size = new Size(theViewPanel.Width-15, 0);
			timersTreeView.Row = 3;
			timersTreeView.Column = 0;
			timersTreeView.LeafClick += new EventHandler(timersTreeView_LeafClick);
			timersTreeView.HeightWidth(260, 225);
			timersTreeView.ElementClass = ElementClass.TreeView;
			// The tree joins the view panel's controls and is then made the scroll target, so
			// scrolling the view moves the timer list.
			theViewPanel.CppControls.Add(timersTreeView);

			Scrollable = timersTreeView;

			// A help topic is chosen only for the Standard type and one of the four listed
			// instrument types; in every other case LocalHelp is not set here.
			if(type=="Standard")
			{
				switch (model.InstrumentType)
				{
					case InstrumentTypes.Type2270:
						LocalHelp = "Help2270.TimerSetup";
						break;
					case InstrumentTypes.Type2250:
						LocalHelp = "Help.TimerSetup";
						break;
					case InstrumentTypes.Type2250Light:
						LocalHelp = "HelpLight.TimerSetup";
						break;
					case InstrumentTypes.Type2250MatronLight:
						LocalHelp = "HelpMatronLight.TimerSetup";
						break;
				}
			}

			// The return button of the title panel gets focus first.
			InitActiveElementManager();
			activeElementManager.SetActive(form.TitlePanel.ReturnButton);
			// Localization runs while myParameters is still empty, so the Localize override takes
			// its early return and touches no template lists.
			model.Localization.Localize(this, ""); 

			Visible = false;

			// Both subscriptions are undone in Dispose.
			model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
			model.SystemParameters["DateTimeFormat"].AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(DateTimerFormatAfterChangeHandler);

			// Removes orphaned timers from the model only, because no parameters or tree nodes
			// exist for them yet, so AddTimer below only meets timers whose user and template path
			// resolve, which it needs to read the template title.
			UpdateTemplateAndUser(false);

			for(int i=0; i<model.Timers.Count; i++)
			{
				AddTimer(model.Timers[i]);
			}
			Controller.viewName = "";
		}


		#region Connect / Disconnect

		public override void Connect()
		{
		}

		
		public override void Disconnect()
		{
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// A repeat call does nothing once disposed is set.
			if(!disposed)
			{
				// The finally block makes sure the base class is disposed even if one of the
				// unsubscribes throws.
				try
				{
					lock(this)
					{
						// If disposing equals true, dispose all managed 
						// and unmanaged resources. Unmanaged copies are never created 
						// in this class.
						if(disposing)
						{
							// Every handler this class attached is detached so the panel, tree,
							// model and date-format parameter no longer call into a disposed view.
							statusPanel.NewButtonClick -= new EventHandler(NewTimerClicked);
							statusPanel.DeleteButtonClick -= new EventHandler(DeleteTimerClicked);
							timersTreeView.LeafClick -= new EventHandler(timersTreeView_LeafClick);
							model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
							model.SystemParameters["DateTimeFormat"].AfterChange -= new PRIROLOR.Platform.Utility.ParameterEventHandler(DateTimerFormatAfterChangeHandler);
							model.Localization.RemoveAutoLocalization(this, "");
						}
					}
				}
				finally
				{
					// Call Dispose on the base class.
					base.Dispose(disposing);
				}
			}
		}
		#endregion

		#region On Change of Screen

		public override void OnEnter(PageEnterArgs e)
		{
			// Button handlers are attached on every entry, because OnExit detaches them. They are
			// removed first so only one subscription exists; removing a handler that was never
			// attached has no effect.
			{
				statusPanel.NewButtonClick -= new EventHandler(NewTimerClicked);
				statusPanel.DeleteButtonClick -= new EventHandler(DeleteTimerClicked);
				statusPanel.NewButtonClick += new EventHandler(NewTimerClicked);
				statusPanel.DeleteButtonClick += new EventHandler(DeleteTimerClicked);
			}

			// Timers orphaned while the page was away are removed from tree and model, and the
			// rest get their enabled states recomputed since the current user may have changed.
			UpdateTemplateAndUser(true);
			for(int i=0; i<model.Timers.Count; i++)
			{
				TimerControl.TimerInformation timerObject = model.Timers[i];

				UpdateEnable(timerObject);
			}
			base.OnEnter();

			// The status panel is raised before the view panel, so the view panel ends up on top.
			statusPanel.Visible = true;
			statusPanel.BringToFront();
			theViewPanel.BringToFront();
		}

		public override void OnExit()
		{
			// Detaching here keeps button clicks from reaching this controller while another page
			// is shown.
			statusPanel.NewButtonClick -= new EventHandler(NewTimerClicked);
			statusPanel.DeleteButtonClick -= new EventHandler(DeleteTimerClicked);
			statusPanel.Visible = false;
			base.OnExit();
		}

		#endregion

		#region Remove a parameter

		/// <summary>
		/// Removes a parameter from delegates and localizion
		/// </summary>
		/// <param name="myParameter">The parameter to remove</param>
		/// <param name="key">The key in the parameter hashtable</param>
		/// <param name="removeFromCollection">Should the parameter also be removed from the hashtable?</param>
		private void RemoveParameter(PRIROLOR.Platform.Utility.IParameter myParameter, string key, bool removeFromCollection)
		{
			// A missing hashtable key yields null, so asking to remove a parameter that was never
			// built is harmless.
			if(myParameter == null)
			{
				return;
			}
			// Handlers are detached with new delegates for the same target and method, which
			// delegate equality matches.
			myParameter.AfterChange -= new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			myParameter.BeforeChange -= new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
			if(removeFromCollection)
			{
				myParameters.Remove(key);
			}
			model.Localization.RemoveAutoLocalization(myParameter, myParameter.Name);
		}

		#endregion

		#region XML
		/// <summary>
		/// Parse the tags for this object
		/// </summary>
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
		}
		/// <summary>
		/// Serialize this object into the xml file
		/// </summary>
		/// <param name="xmlTextWriter">Xml writer to use</param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}
		#endregion

		#region DateTimer Format Eventhandler
		protected void DateTimerFormatAfterChangeHandler(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
		{
			// Sender is the system date-format parameter, and its value string is the new format.
			PRIROLOR.Platform.Utility.IParameter senderValue = sender as PRIROLOR.Platform.Utility.IParameter;
			if(senderValue == null)
			{
				return;
			}
			PRIROLOR.Platform.Utility.IParameter parameter;
			// Only a change of the value matters; other parts of the format parameter are ignored.
			switch (eventArgs.Part)
			{
				case PRIROLOR.Platform.Utility.ParameterChange.Value:
				{
					if(myParameters == null)
						return;

					// Every date parameter follows the system format, so changing it
					// reformats start and stop for all timers.
					foreach(System.Collections.DictionaryEntry entry in myParameters)
					{
						parameter = (PRIROLOR.Platform.Utility.IParameter)entry.Value;

						if(parameter != null)
						{
							PRIROLOR.Platform.Utility.ParameterDataType type = parameter.DataType;
							// Only TimerStartTime and TimerStopsAt are DateTime parameters, so
							// those two leaves of each timer take the new format.
							if (type == PRIROLOR.Platform.Utility.ParameterDataType.DateTime)
							{
								parameter.FormatOutput = senderValue.ValueString;
							}
						}
					}
					break;
				}
			}
		}
		#endregion

		#region Template

		/// <summary>
		/// Get all the Template titles
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		private string[] TemplateTitles(string user)
		{
			//Creating drop down listings
			IPersistentDataTemplateCollection templateCollection = model.PersistentData.Users[user].TopTemplateFolder.Templates;
			// Two passes over the user's top-level templates: the first counts those
			// IncludeTemplate accepts so the array is sized exactly, the second fills it in the
			// same order. Only the top template folder is read, so templates in subfolders never
			// appear. Example: templates of types A, RT and B give a two-entry array holding the
			// titles of A and B.
			int counter = 0;
			for(int i=0; i<templateCollection.Count; i++)
			{
				if(IncludeTemplate(templateCollection[i].TemplateTypeName))
				{
					counter++;
				}
			}
			string[] templates = new string[counter];
			counter = 0;
			for(int i=0; i<templateCollection.Count; i++)
			{
				if(IncludeTemplate(templateCollection[i].TemplateTypeName))
				{
					templates[counter] = templateCollection[i].Title;
					counter++;
				}
			}
			return templates;
		}

		/// <summary>
		/// Template types RT, SI, BA and DUALCHBA are refused for timers; every other type name is
		/// accepted.
		/// </summary>
		private bool IncludeTemplate( string templateTypeName)
		{
			if(	templateTypeName=="RT"
				 || templateTypeName == "SI"
				 || templateTypeName == "BA"
				 || templateTypeName == "DUALCHBA")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refreshes the template list of each timer owned by the current user; timers of other
		/// users keep their old list.
		/// </summary>
		private void UpdateTemplateTitles()
		{
			for(int i=0; i<model.Timers.Count; i++)
			{
				TimerControl.TimerInformation timerObject = model.Timers[i];
				if(timerObject.User==model.CurrentUser.Name)
				{
					
					// The current selection is read before the list is swapped and written back
					// afterwards, so the timer keeps its template title as long as that title is
					// still in the list.
					PRIROLOR.Platform.Utility.IParameter p = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerUseTemplate"];
					string val = p.ValueString;
					// The first element of the value domain is the explicit list AddTimer created
					// from the template titles.
					PRIROLOR.Platform.Utility.IValueDomainExplicitList vd = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)p.ValueDomain.Elements[0];
					string[] templates = TemplateTitles(model.CurrentUser.Name);
					vd.ListValues = templates;
					p.Value = val;
				}
			}
		}

		/// <summary>
		/// Update the templates when something happens with a user or a template
		/// </summary>
		/// <param name="objectType"></param>
		/// <param name="changedObject"></param>
		/// <param name="eventType"></param>
		/// <param name="oldFullPath"></param>
		/// <param name="userObject"></param>
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// objectType decides which event enum eventType holds, so each branch casts it to a
			// different type.
			switch (objectType)
			{
				case PersistentDataObjectType.TransducerDatabase:
				{
					switch((PersistentDataEventType)eventType)
					{
						// A change of the last user can leave timers whose user or template no
						// longer resolves; they are removed from tree and model.
						case PersistentDataEventType.LastUserChanged:
						{
							UpdateTemplateAndUser(true);
							break;
						}
					}
					break;
				}
				case PersistentDataObjectType.Template:
				{
					switch((PersistentDataTemplateEventType)eventType)
					{
						case PersistentDataTemplateEventType.Renamed:
						{
							// Only timers belonging to the renamed template's user are refreshed.
							IPersistentDataTemplate newNode = (IPersistentDataTemplate) changedObject;
							string userName = newNode.User.Name;
							for(int i=0; i<model.Timers.Count; i++)
							{
								TimerControl.TimerInformation timerObject = model.Timers[i];
								if(timerObject.User==userName)
								{
									PRIROLOR.Platform.Utility.IParameter p = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerUseTemplate"];
									string val;
									// oldFullPath is compared with user, "@Templates:" and the
									// stored template path, so user U1 with path T gives
									// "U1@Templates:T". On a match the timer pointed at the
									// renamed template and now selects its new title; otherwise it
									// keeps its current title.
									if(oldFullPath == timerObject.User + "@Templates:" + timerObject.UseTemplate)
									{
										val = newNode.Title;
									}
									else
									{
										val = p.ValueString;
									}
									PRIROLOR.Platform.Utility.IValueDomainExplicitList vd = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)p.ValueDomain.Elements[0];
									string[] templates = TemplateTitles(userName);
									vd.ListValues = templates;
									// Setting the value fires myParameter_AfterChange for Value,
									// which maps the title back to a path and saves the timers.
									p.Value = val;
								}
							}
							break;
						}
						// A type change can move a template into or out of the refused types, so
						// the lists are rebuilt.
						case PersistentDataTemplateEventType.TemplateTypeChanged:
						{
							UpdateTemplateTitles();
							break;
						}
					}
					break;
				}
				case PersistentDataObjectType.TemplateFolder:
				{
					switch((PersistentDataTemplateFolderEventType)eventType)
					{
						case PersistentDataTemplateFolderEventType.TemplateFolderDeleted:
						{
							// Deleting a folder can take a timer's template with it; those timers
							// are removed first, then the remaining lists are rebuilt.
							UpdateTemplateAndUser(true);
							UpdateTemplateTitles(); //Wasn't updated properly if a subfolder was deleted!
							break;
						}
						case PersistentDataTemplateFolderEventType.TemplateAdded:
						{
							// A newly added top-level template may have to appear in the lists.
							UpdateTemplateTitles();
							break;
						}
					}
					break;
				}
			}
		}
		#endregion

		#region Add / edit timers
		/// <summary>
		/// Add a timer and parameters to the treeView
		/// </summary>
		/// <param name="timerObject">Reference to the timerObject</param>
		private void AddTimer(TimerControl.TimerInformation timerObject)
		{
			// Node text is the localized TimerID label followed by the timer name in parentheses;
			// the node key is the timer ID, which every later GetNodeIndex lookup relies on.
			timersTreeView.AddNode(model.Localization.GetString("TimerName.TimerID") + "(" + timerObject.Name + ")", timerObject.ID);

			PRIROLOR.Platform.Utility.IParameter parameter;

			// Each parameter follows the same steps: register under ID plus name, localize, set
			// Owner to the timer so the change handler can find it, set the initial value, then
			// attach handlers. Because the value is set before AfterChange is attached, filling it
			// neither writes back to the timer nor saves.
			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarEnumParameter("TimerState", typeof(TimerState));
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			parameter.Value = timerObject.State;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerState"), parameter.Name);

			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerName", PRIROLOR.Platform.Utility.ParameterDataType.String);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			parameter.Value = timerObject.Name;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerName"), parameter.Name);

			string[] templateTitles = TemplateTitles(timerObject.User);
			// Allowed values are the titles of the includable templates of the timer's owner, not
			// of the current user.
			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerUseTemplate", PRIROLOR.Platform.Utility.ParameterDataType.String, templateTitles);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			// The timer stores a template path, but the parameter shows that template's title, so
			// the path is resolved through the timer's user.
			parameter.Value = ((IPersistentDataTemplate)model.PersistentData.Users[timerObject.User].GetTemplateNodeFromPath(timerObject.UseTemplate)).Title;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			// The leaf label is a single space, so only the template title is visible.
			timersTreeView.AddLeaf(" ", parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerUseTemplate"), parameter.Name);

			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerStartTime", PRIROLOR.Platform.Utility.ParameterDataType.DateTime);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			// Date parameters take the system date-time format now and follow later format changes
			// through DateTimerFormatAfterChangeHandler.
			parameter.FormatOutput = model.SystemParameters["DateTimeFormat"].Value.ToString();
			parameter.Owner = timerObject;
			parameter.Value = timerObject.StartTime;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerStartTime"), parameter.Name);

			// Preset time is limited to between one second and 31 days.
			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerPresetTime", PRIROLOR.Platform.Utility.ParameterDataType.TimeSpan, System.TimeSpan.FromSeconds(1), System.TimeSpan.FromDays(31));
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			parameter.Value = timerObject.PresetTime;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerPresetTime"), parameter.Name);

			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerStopsAt", PRIROLOR.Platform.Utility.ParameterDataType.DateTime);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.FormatOutput = model.SystemParameters["DateTimeFormat"].Value.ToString();
			parameter.Owner = timerObject;
			// Stop time is derived, not stored on the timer: start 15:00 plus preset 1:00 gives
			// 16:00.
			DateTime d = timerObject.StartTime+timerObject.PresetTime;
			parameter.Value = d;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerStopsAt"), parameter.Name);

			// Number of starts ranges from 1 to 10000 and is shown without a unit and without
			// localized value-domain text.
			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerNoOfStarts", PRIROLOR.Platform.Utility.ParameterDataType.Int32, 1, 10000);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			parameter.ValueDomain.EnableLocalization = false;
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Unit = ModelUnits.UnitNoUnit;
			parameter.UnitOutput = ModelUnits.UnitNoUnit;
			parameter.Owner = timerObject;
			parameter.Value = timerObject.NoOfStarts;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerNoOfStarts"), parameter.Name);

			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerStartEvery", PRIROLOR.Platform.Utility.ParameterDataType.TimeSpan);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			parameter.Value = timerObject.StartEvery;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerStartEvery"), parameter.Name);

			parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateScalarParameter("TimerUser", PRIROLOR.Platform.Utility.ParameterDataType.String);
			myParameters.Add(timerObject.ID + parameter.Name, parameter);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.Owner = timerObject;
			parameter.Value = timerObject.User;
			parameter.AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(myParameter_AfterChange);
			parameter.BeforeChange += new PRIROLOR.Platform.Utility.ParameterBeforeChangeEventHandler (myParameter_BeforeChange);
			timersTreeView.AddLeaf(parameter.LocalName, parameter.Text(), new timersTreeViewUserObject(parameter, timerObject.ID, "TimerUser"), parameter.Name);

			// UpdateEnable reads eight of these parameters by key, so it must run after the last
			// one is registered.
			UpdateEnable(timerObject);

		}

		/// <summary>
		/// Remove timers with reference to either a template and/or a user which isn't loaded
		/// </summary>
		/// <param name="deleteFromTreeView">Delete timer and it's child parameters from the treeView</param>
		private void UpdateTemplateAndUser( bool deleteFromTreeView )
		{
			// Collects first and deletes afterwards, because removing a timer while walking
			// model.Timers would shift the indexes; deleteList is indexed like model.Timers and
			// holds null for each timer to keep.
			TimerControl.TimerInformation[] deleteList = new TimerControl.TimerInformation[model.Timers.Count];
			for(int i=0, number = model.Timers.Count; i<number; i++)
			{
				string user = model.Timers[i].User;
				string template = model.Timers[i].UseTemplate;
				// An unknown user marks the timer; for a known user the timer stays marked only if
				// its template path does not resolve.
				if(model.PersistentData.Users[user] == null)
				{
					deleteList[i] = model.Timers[i];
				}
				else
				{
					deleteList[i] = model.Timers[i];
					if(model.PersistentData.Users[user].GetTemplateNodeFromPath(template) != null)
					{
						deleteList[i] = null;
					}
				}
			}
			for(int i=0; i<deleteList.Length; i++)
			{
				if(deleteList[i] != null)
				{
					// With deleteFromTreeView the timer's parameters and node go too, through the
					// same path as a confirmed delete; otherwise only the model entry is removed,
					// as the constructor needs before any node exists.
					if(deleteFromTreeView)
					{
						deleteTimer = deleteList[i];
						OnDeleteTimer(PopUpAnswer.Yes);
					}
					else
					{
						model.Timers.RemoveTimer(deleteList[i].ID);
					}
				}
			}
		}

		/// <summary>
		/// Update the enables of the parameters on the window
		/// </summary>
		/// <param name="nodeObject"></param>
		private void UpdateEnable(TimerControl.TimerInformation nodeObject)
		{
			PRIROLOR.Platform.Utility.IParameter parameter;
			// An enabled timer is locked: every leaf except the state itself is disabled, so the
			// timer has to be disabled before it can be edited.
			if(nodeObject.State == TimerState.Enabled)
			{
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerName"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStartTime"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerPresetTime"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStopsAt"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerUser"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerUseTemplate"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStartEvery"];
				parameter.Enabled = false;
				parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerNoOfStarts"];
				parameter.Enabled = false;
				return;
			}
			bool enableBools;
			// Only the timer's owner may edit it.
			if(model.CurrentUser.Name == nodeObject.User)
			{
				enableBools = true;
			}
			else
			{
				enableBools = false;
			}
			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerName"];
			parameter.Enabled = enableBools;

			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStartTime"];
			parameter.Enabled = enableBools;

			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerPresetTime"];
			parameter.Enabled = enableBools;

			// Stop time is derived from start and preset, and the user is fixed at creation, so
			// both stay read-only.
			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStopsAt"];
			parameter.Enabled = false;

			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerUser"];
			parameter.Enabled = false;

			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerUseTemplate"];
			parameter.Enabled = enableBools;

			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerNoOfStarts"];
			parameter.Enabled = enableBools;
			bool startEveryBool;
			// The interval between starts only matters with more than one start: NoOfStarts 1
			// disables it even for the owner, while 2 enables it; the count is read from the
			// parameter, not the timer.
			if(parameter.ValueInt32==1 || enableBools==false)
			{
				startEveryBool = false;
			}
			else
			{
				startEveryBool = true;
			}
			parameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[nodeObject.ID + "TimerStartEvery"];
			parameter.Enabled = startEveryBool;

		}

		/// <summary>
		/// Create a new timer
		/// </summary>
		private void NewTimerClicked(object sender, EventArgs e)
		{
			//Check if we are allowed
			string selectedTemplate = null;
			// At most 10 timers may exist, counted across all users.
			if(model.Timers.Count == 10)
			{
				ShowMessageBox(model.Localization.GetString("GUI.TimerWarnings.MaxNoOfTimersExceeded"), PopUpButtons.Ok, PopUpSeverity.Information, null);
				return;
			}
			// The current template is used when its type is allowed, otherwise the first allowed
			// template in the current user's top folder; with none, the click does nothing and
			// shows no message.
			if(!IncludeTemplate(model.CurrentTemplate.TemplateTypeName))
			{
				for (int i=0; i<model.CurrentUser.TopTemplateFolder.Templates.Count; i++)
				{
					if(IncludeTemplate(model.CurrentUser.TopTemplateFolder.Templates[i].TemplateTypeName))
					{
						selectedTemplate = model.CurrentUser.TopTemplateFolder.Templates[i].Path;
						break;
					}
				}
				if(selectedTemplate == null)
					return;
			}
			else
			{
				selectedTemplate = model.CurrentTemplate.Path;
			}


			//Calculating nearest stop at
			TimeSpan StopTime;
			// Start is rounded up to the next whole hour: at 14:20:05 StopTime is 15:00,
			// nextOClock becomes midnight of today and startTime is 15:00 today; at exactly
			// 14:00:00.000 it stays 14:00, and at 23:30 the 24-hour span rolls to midnight of the
			// next day.
			DateTime nextOClock = DateTime.Now;
			TimeSpan PresetTime = new TimeSpan (1,0,0);
			if(nextOClock.Minute>0 || nextOClock.Second>0 || nextOClock.Millisecond>0)
			{
				StopTime = new TimeSpan(nextOClock.Hour+1,0,0);
			}
			else
			{
				StopTime = new TimeSpan(nextOClock.Hour,0,0);
			}
			nextOClock = nextOClock.Subtract(new TimeSpan(0, nextOClock.Hour, nextOClock.Minute, nextOClock.Second, nextOClock.Millisecond));
			DateTime startTime = nextOClock.Add(StopTime);
			TimeSpan interval = new TimeSpan(1,0,0);

			// The name is the smallest positive number not used by any timer: with names "1" and
			// "3" the loop tries "1", finds it taken, then tries "2" and stops.
			bool done = true;
			int counter = 1;
			string nameString = counter.ToString();
			while (done)
			{	
				nameString = counter.ToString();
				done = false;
				for (int i=0; i<model.Timers.Count; i++)
				{
					if (model.Timers[i].Name == nameString)
					{
						done = true;
						break;
					}
				}
				counter = counter+1;
			}

			// New timers start disabled with a one-hour preset, one start, a one-hour interval and
			// the current user as owner; the model gets the timer before AddTimer builds its
			// leaves.
			TimerControl.TimerInformation nodeObject = new TimerControl.TimerInformation(Guid.NewGuid().ToString(), nameString, TimerState.Disabled, startTime, interval, 1, PresetTime, selectedTemplate, model.CurrentUser.Name);
			model.Timers.AddTimer(nodeObject);
			AddTimer(nodeObject);
		}

		/// <summary>
		/// Delete a timer
		/// </summary>
		private void DeleteTimerClicked(object sender, System.EventArgs e)
		{
			// Only the current user's timers are offered for deletion; with none, no list opens.
			activeElementManager.SetActive(statusPanel.deleteButton);
			int noOfTimers = model.Timers.Count;
			if (noOfTimers==0)
			{
				return;
			}

			int currUserTimerCounter=0;
			// The first pass sizes the drop-down contents exactly, the second fills names and
			// timer objects in the same order.
			for(int i=0; i<noOfTimers; i++)
			{
				if(model.Timers[i].User==model.CurrentUser.Name)
				{
					currUserTimerCounter++;
				}
			}

			if(currUserTimerCounter==0)
			{
				return;
			}
			CppDropDownList.DropDownContents content = new CppDropDownList.DropDownContents(currUserTimerCounter);

			int nodeCount = 0;
			for (int i=0; i<noOfTimers; i++)
			{
				if(model.Timers[i].User==model.CurrentUser.Name)
				{
					content.SelectionNames[nodeCount] = model.Timers[i].Name;
					content.SelectionObjects[nodeCount] = model.Timers[i];
					nodeCount = nodeCount + 1;
				}
			}
			// currentDropDown tells SelectedItem which list the choice came from.
			currentDropDown = DropDowns.DeleteTimer;
			ShowDropDownList(content, statusPanel.deleteButton.GlobalLocation, false);
		}

		/// <summary>
		/// If an OK-item is selected in a DropDownList
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem (ok);
			CloseAll();
			if(ok)
			{
				switch(currentDropDown)
				{
					case DropDowns.DeleteTimer:
					{
						// The chosen timer is held in deleteTimer until the confirmation box calls
						// OnDeleteTimer with the answer.
						deleteTimer = (TimerControl.TimerInformation)dropDownSelectedObject;
						ShowMessageBox(model.Localization.GetString("GUI.TimerWarnings.DeleteTimerConfirm"), PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnDeleteTimer));
						break;
					}
				}
			}
			// Reset even on cancel, so a later selection is not taken for a delete.
			currentDropDown = DropDowns.None;
		}

		/// <summary>
		/// Handles the selected answer from delete timer dialog
		/// </summary>
		/// <param name="answer"></param>
		private void OnDeleteTimer(PopUpAnswer answer)
		{
			// Parameters are unhooked and removed first, then the tree node is found by timer ID
			// and removed, and the model timer goes last.
			if(answer == PopUpAnswer.Yes)
			{
				string timerKeyPrefix = deleteTimer.ID;
				string key;
				
				key = timerKeyPrefix + "TimerName";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerState";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerStartTime";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerPresetTime";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerNoOfStarts";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerStopsAt";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerStartEvery";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerUseTemplate";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);
				key = timerKeyPrefix + "TimerUser";
				RemoveParameter((PRIROLOR.Platform.Utility.IParameter)myParameters[key], key, true);

				timersTreeView.RemoveNode(timersTreeView.GetNodeIndex(deleteTimer.ID));
				model.Timers.RemoveTimer(deleteTimer.ID);
			}
		}
		#endregion

		#region localization
		public override bool Localize(PRIROLOR.Platform.Utility.ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
		{
			// Skips the template refresh when no timers have been built yet, for example when
			// localization runs during construction before AddTimer.
			if (myParameters.Count == 0)
			{
				return base.Localize(lm, assembly, contextName, contextName);
			}
			// Rebuilds the template lists of the current user's timers so the titles follow the
			// new language, then selects the title for each timer's stored path.
			for (int i=0; i<model.Timers.Count; i++)
			{
				TimerControl.TimerInformation timerObject = model.Timers[i];
				if(timerObject.User==model.CurrentUser.Name)
				{
					string e = timerObject.UseTemplate;
					PRIROLOR.Platform.Utility.IParameter p = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerUseTemplate"];
					PRIROLOR.Platform.Utility.IValueDomainExplicitList vd = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)p.ValueDomain.Elements[0];
					string[] templates = TemplateTitles(model.CurrentUser.Name);
					vd.ListValues = templates;
					p.Value = model.CurrentUser.GetTemplateFromPath(e).Title;
				}
			}
			return base.Localize(lm, assembly, contextName, contextName);

		}
		#endregion

		#region Parameter eventhandlers
		/// <summary>
		/// Sender is a parameter built by AddTimer, whose Owner is its timer; node and leaf are
		/// then found by timer ID and parameter name.
		/// </summary>
		private void myParameter_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
		{
			PRIROLOR.Platform.Utility.IParameter presetTime=null, startTimeParameter=null, stopAtParameter=null;
			PRIROLOR.Platform.Utility.IParameter parameter = (PRIROLOR.Platform.Utility.IParameter)sender;
			TimerControl.TimerInformation timerObject = (TimerControl.TimerInformation)parameter.Owner;
			int node = timersTreeView.GetNodeIndex(timerObject.ID);
			int leaf = timersTreeView.GetLeafIndex(node, parameter.Name);

			// Display-related changes update the leaf text and copy the value into the timer
			// object.
			if(eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.LocalName || 
				eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.Text || 
				eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.Value ||
				eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.ValueDomain )
			{
				switch (parameter.Name)
				{
					case "TimerName":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						// The node title follows the name, in the same form AddTimer built.
						string nodeText = model.Localization.GetString("TimerName.TimerID") + "(" + parameter.Text() + ")";
						timersTreeView.SetNodeText(node, nodeText, "");
						timerObject.Name = parameter.ValueString;
						break;
					case "TimerState":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						timerObject.State = (TimerState)parameter.Value;
						UpdateEnable(timerObject);
						break;
					case "TimerStartTime":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						presetTime = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerPresetTime"];
						// Changing the start also sets TimerStopsAt, whose own AfterChange updates
						// its leaf; start 15:00 with preset 2:00 gives 17:00.
						DateTime d = parameter.ValueDateTime + presetTime.ValueTimeSpan;
						stopAtParameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerStopsAt"];
						stopAtParameter.Value = d;
						timerObject.StartTime = parameter.ValueDateTime;
						break;
					case "TimerPresetTime":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						startTimeParameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerStartTime"];
						// Reuses d from the start-time case for the same sum with the new preset:
						// start 15:00 with a new preset of 0:30 gives 15:30.
						d = startTimeParameter.ValueDateTime + parameter.ValueTimeSpan;
						stopAtParameter = (PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerStopsAt"];
						stopAtParameter.Value = d;
						timerObject.PresetTime = parameter.ValueTimeSpan;
						break;
					case "TimerStopsAt":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						break;
					case "TimerNoOfStarts":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						timerObject.NoOfStarts = parameter.ValueInt32;
						// NoOfStarts decides whether TimerStartEvery is editable.
						UpdateEnable(timerObject);
						break;
					case "TimerStartEvery":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						timerObject.StartEvery = parameter.ValueTimeSpan;
						break;
					case "TimerUseTemplate":
						timersTreeView.SetLeafText(node, leaf, " ", parameter.Text());

						// The template list belongs to the timer's user, read from the TimerUser
						// leaf text.
						string user = ((PRIROLOR.Platform.Utility.IParameter)myParameters[timerObject.ID + "TimerUser"]).Text();
						//setting path for selected template
						string selectedTemplate = null;
						// The title is mapped back to a path by taking the first template in the
						// user's top folder with that title; with no match the timer keeps its old
						// path.
						for (int j=0; j<model.PersistentData.Users[user].TopTemplateFolder.Templates.Count; j++)
						{
							if (model.PersistentData.Users[user].TopTemplateFolder.Templates[j].Title == parameter.Text())
							{
								selectedTemplate = ((IPersistentDataAnnotationContainer)model.PersistentData.Users[user].TopTemplateFolder.Templates[j]).Path;
								break;
							}
						}
						if(selectedTemplate == null)
							break;
						timerObject.UseTemplate = selectedTemplate;
						
						break;
					case "TimerUser":
						timersTreeView.SetLeafText(node, leaf, parameter.LocalName, parameter.Text());
						timerObject.User = parameter.ValueString;
						break;
				}
			}
			
			// Enable changes, which come from UpdateEnable, only grey or ungrey the leaf and are
			// not saved.
			if(eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.Enabled )
			{
				timersTreeView.SetLeafEnabled(node, leaf, parameter.Enabled);
				return;
			}
			// Every value change is saved through the timer collection, including the TimerStopsAt
			// change made by the start or preset cases.
			if(eventArgs.Part == PRIROLOR.Platform.Utility.ParameterChange.Value)
			{
				model.Timers.Update();
			}

		}
		private void myParameter_BeforeChange(object sender, PRIROLOR.Platform.Utility.ParameterBeforeChangeEventArgs eventArgs)
		{
		}
		#endregion

		#region Event methods
		/// <summary>
		/// Stored as each leaf's user object; the leaf-click handler takes the parameter from it to
		/// choose an editor.
		/// </summary>
		private struct timersTreeViewUserObject
		{
			public PRIROLOR.Platform.Utility.IParameter parameter;
			public string Id;
			public string parameterName;
			public timersTreeViewUserObject(PRIROLOR.Platform.Utility.IParameter parameter, string Id, string parameterName)
			{
				this.parameter = parameter;
				this.Id = Id;
				this.parameterName = parameterName;
			}
		}

		#endregion

		#region EventHandlers
		private void timersTreeView_LeafClick(object sender, EventArgs e)
		{
			// Clicks on greyed leaves are ignored.
			if(((CppTreeView2.LeafClickEventArgs)e).disabledLeaf)
			{
				return;
			}
			object userObject = ((CppTreeView2.LeafClickEventArgs)e).UserObject;
			// The clicked line minus the scroll offset gives the visible row, which places the
			// editor popup beside it: row 3 sits three line heights below the tree's top.
			int line = ((CppTreeView2.LeafClickEventArgs)e).Line-timersTreeView.Scroll;
			if (userObject is timersTreeViewUserObject)
			{
				timersTreeViewUserObject thisUserObject = (timersTreeViewUserObject)userObject;
				PRIROLOR.Platform.Utility.IParameter parameter = thisUserObject.parameter;
				if (parameter is PRIROLOR.Platform.Utility.IParameterDateTime )
				{
					HandleFullDateTimeSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter);
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterEnum)
				{
					HandleEnumSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter);
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterTimeSpan)
				{
					HandleTimeSpanSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter);
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterObject)
				{
					HandleObjectSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter);
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterString && parameter.ValueDomain.List.Count == 0 && parameter.Name != "TimerUser" && parameter.Name != "TimerUseTemplate" && parameter.Name != "TimerStopsAt")
				{
					keyBoardParameter = parameter;
					ShowKeyBoardInputPanel(null, new Point(0, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter.Text());
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterInt32 )
				{
					HandleDoubleSingleSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter,0);
				}
				else if (parameter is PRIROLOR.Platform.Utility.IParameterString )
				{
					// Remaining string parameters, such as the template with its title list, open
					// a selection list.
					HandleEnumSetup(new Point(timersTreeView.Width, timersTreeView.GlobalLocation.Y+CppControlStyle.LineHeight*line), parameter);
				}

			}
		}

		/// <summary>
		/// This method is called when the KeyBoardInputPanel is closed
		/// </summary>
		protected override void KeyBoardInputPanelClosed(bool ok)
		{
			base.KeyBoardInputPanelClosed (ok);
			if(ok)
			{

				// Names over 20 characters are refused with an error box and not applied; any
				// other text becomes the parameter value, which fires myParameter_AfterChange.
				if(keyBoardParameter.Name == "TimerName" && keyBoardInputPanelString.Length>20)
				{
					ShowMessageBox(model.Localization.GetString("TimerName.NameTooLong"), PopUpButtons.OkAndCancel, PopUpSeverity.Error, new MessageBoxClass.OnAnswered (OnRenameAnswered));
				}
				else
				{
					keyBoardParameter.Value = keyBoardInputPanelString;
				}
			}
		}

		#endregion

		#region DropDownHandling
		/// <summary>
		/// Names the drop-down that is open, so SelectedItem knows how to treat the chosen object.
		/// </summary>
		private enum DropDowns
		{
			DeleteTimer,
			None
		}
		private DropDowns currentDropDown = DropDowns.None;
		#endregion

	}
}
