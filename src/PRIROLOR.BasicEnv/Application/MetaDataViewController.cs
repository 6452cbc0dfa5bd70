/*
 * Shows ten metadata entries of a project or annotation container as value panels below a two-row
 * status bar that displays the container's path. The constructor builds the status and value
 * panels once. OnEnter picks the container, fills each panel from model.ParameterFromMetaData, and
 * subscribes to parameter, persistent-data and date-format events. OnExit removes those
 * subscriptions and releases the parameters, so the two calls must stay paired. Clicking a value
 * opens an inline editor whose Active change writes the value back through model.NewMetaDataValue,
 * while clicking a name opens the metadata edit page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using System.Windows.Forms;
using System.Xml;
namespace PRIROLOR.BasicEnv.Application
{
	public  class MetaDataViewController : ViewController {
		#region variables

		/// <summary>
		/// One slot per panel, where index i holds metadata number i + 1. The array is null outside
		/// OnEnter/OnExit, and CreateMetaData(int) and DisposeMetaData use that null as the sign
		/// that the view is not active.
		/// </summary>
		private IParameter[]		metaDataParameters;
		/// <summary>
		/// Editor kind chosen by the last value click. It is passed to model.NewMetaDataValue when
		/// that edit completes, then reset to Undefined.
		/// </summary>
		private MetaDataType			valueClickType;
		private PageController pageController;
	
		#region Cpp controls
		//--------------------------
		// status panel
		//--------------------------
		private CppPanel		blackPanel,statusPanel;
		/// <summary>
		/// Shows the text built by ProjectPath; it is refreshed on entry and on project or metadata
		/// change events.
		/// </summary>
		private CppLabel		pathLabel;
        //--------------------------
        // metadata panel
        //--------------------------
        private CppValuePanel[] panels;   
        //--------------------------
        // variables 
        //--------------------------
        private int editClickIndex = -1;
        /// <summary>
        /// Panel of a value edit in progress, or -1 when there is none. It is set by the value
        /// click and cleared when the parameter reports an Active change or by a MetaDataChanged
        /// event.
        /// </summary>
        private int valueClickIndex = -1;

        /// <summary>
        /// True when the container being shown is the model's current annotation container;
        /// ProjectPath also recomputes it. A user rename during a running measurement switches to
        /// the measurement page only when this is true.
        /// </summary>
        private bool currAnnotationContainer = false;
        /// <summary>
        /// Project or node whose metadata is shown. It is kept across re-entry because OnEnter only
        /// replaces it when BackPage is false.
        /// </summary>
        private IPersistentDataAnnotationContainer container;
        #endregion
		#endregion variables

		#region public methods
		/// <summary>
		/// Builds the status bar in the form's main panel and the ten value panels once; OnEnter
		/// fills their contents later. Help topics are set only for the Standard type on 2250 and
		/// 2270 instruments.
		/// </summary>
		public MetaDataViewController(IModel model, DynamicForm parent, PageController pageController, string type) : base(model, parent) {
			this.pageController = pageController;
			if(type == "Standard") {

				switch(model.InstrumentType) {
					case InstrumentTypes.Type2250:
						LocalHelp = "Help.Metadata";
						break;
					case InstrumentTypes.Type2270:
						LocalHelp = "Help2270.Metadata";
						break;
				}
			}

			// set positions and size
			theViewPanel.Location = new Point(0, CppControlStyle.LineHeight * 4);
			// The status bar occupies rows one and two of the main panel and the black strip row
			// three, which fits the view panel placed at row four.
			StatusPanel(parent.MainPanel);
			MetadataPanels();

			// set localname
			LocalName = "GUI.MetaData.LocalName";

			InitActiveElementManager();
			Visible= false;
			model.Localization.Localize(this, "");

			Controller.viewName="";
			
		
		}



		/// <summary>
		/// Removes the status controls from their parents before disposing them, then releases the
		/// metadata parameters and event subscriptions. Removing a delegate with the same target
		/// and method detaches the earlier subscription, and removing one that is not attached has
		/// no effect, so this also works after OnExit. The disposed flag limits cleanup to one run,
		/// and base.Dispose runs in finally even if cleanup throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
            if(!disposed) {
                try {
                    lock(this) {
                        if (disposing){
							statusPanel.CppControls.Remove(pathLabel);
							pathLabel.Dispose();
							pathLabel = null;

							((DynamicForm)parent).MainPanel.CppControls.Remove(statusPanel);
							statusPanel.Dispose();
							statusPanel = null;

                            ((DynamicForm)parent).MainPanel.CppControls.Remove(blackPanel);
							blackPanel.Dispose();
							blackPanel = null;

							DisposeMetaData();
                            model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
                            model.SystemParameters["DateTimeFormat"].AfterChange -= new ParameterEventHandler(MetaDataViewController_AfterChange);
                            model.Localization.RemoveAutoLocalization(this, "");
                        }
                    }
                }
                finally {
                    base.Dispose(disposing);
                }
            }
		
		}

		//---------------------------------------------------------------------------------

		public override void OnEnter(PageEnterArgs e) {
            // if the view is not opened first (ax meta data edit page), then 
            // container and metadata is initialized
            if (!e.BackPage) {
                // Metadata is displayed for the project on the current container if the container
                // is initialised. Otherwise, the project cotainer is displayed.
                if (e is AnnotationPageEnterEventArgs) {
                    // Only a container that is also a node replaces the current one; any other
                    // annotation container leaves the previous value.
                    IPersistentDataAnnotationContainer annotationContainer = ((AnnotationPageEnterEventArgs)e).container;
                    if (annotationContainer is IPersistentDataNode)
                        this.container = annotationContainer;
                } else {
                    // Without annotation arguments, the model's current annotation container is
                    // shown.
                    this.container = model.CurrentAnnotationContainer;
                }
                // When a project is open, any container that is not a project, including a node
                // chosen above, is replaced by the current project. A node's metadata is therefore
                // shown only when no project is open.
                if (model.CurrentProject != null && !(this.container is IPersistentDataProject))
                    container = model.CurrentProject;
                // initialize metadata for default values
                ((Model)model).InitializeMetaDataSettings(container as IPersistentDataProject);
            }
            // Recomputed on every entry, including re-entry with BackPage set, where the container
            // was kept.
            currAnnotationContainer = (container == model.CurrentAnnotationContainer);
			// Panels are filled before the model handlers are attached. OnExit detaches them, so
			// each OnEnter must be matched by one OnExit to avoid duplicate subscriptions.
			CreateMetaData();
			model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
			model.SystemParameters["DateTimeFormat"].AfterChange += new ParameterEventHandler(MetaDataViewController_AfterChange);

			form.TitlePanel.ChangeApplicationPossible(false, false);
			// The form's own status bar is hidden, and the private status bar is brought to the
			// front in its place below.
			form.StatusPanel.Visible=false;
			
			theViewPanel.BringToFront();
			blackPanel.Visible=true;
			blackPanel.BringToFront();
            // The path is built after the container is chosen because ProjectPath depends on it.
            pathLabel.Text = ProjectPath();
			statusPanel.Visible=true; 
			statusPanel.BringToFront();
			base.OnEnter();
		}

		/// <summary>
		/// Reverses OnEnter: it hides the status bar, detaches the model handlers and releases the
		/// parameters so the next entry starts without subscriptions.
		/// </summary>
		public override void OnExit() {
			blackPanel.Visible=false;blackPanel.SendToBack();
			statusPanel.Visible=false;statusPanel.SendToBack();
			model.SystemParameters["DateTimeFormat"].AfterChange -= new ParameterEventHandler(MetaDataViewController_AfterChange);
			model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

            currAnnotationContainer = false;
            DisposeMetaData();
			base.OnExit ();
		}

		//---------------------------------------------------------------------------------

		#endregion public methods

		#region private methods

		/*----------------------------------------------------------------------------
		 *  Metadata methods
		 *----------------------------------------------------------------------------*/
		private void CreateMetaData() {
			// Exactly ten slots, matching the ten panels from MetadataPanels. Metadata numbers run
			// from 1 to 10, while indexes run from 0 to 9.
			metaDataParameters= new IParameter[10];
			for(int i = 0;i <10;i++) {
				IParameter parameter = model.ParameterFromMetaData(i + 1);
				if(parameter != null && parameter.Enabled) {
					panels[i].ParamText = parameter.LocalName;
					panels[i].ValueText = parameter.Text();
					parameter.AfterChange += new ParameterEventHandler(param_AfterChange);
					panels[i].EditClick += new EventHandler(MetaDataViewController_EditClick);
					panels[i].ValueClick += new EventHandler(MetaDataViewController_ValueClick);
				} else 	{	 
					panels[i].ParamText = "";
					panels[i].ValueText = "";
					panels[i].EditClick += new EventHandler(MetaDataViewController_EditClick);
				}
				// Stored even when disabled or null; DisposeMetaData and the value click handler
				// read this slot.
				metaDataParameters[i] = parameter;
			}
		}

		/// <summary>
		/// Refreshes a single panel the same way as the full rebuild, and does nothing while
		/// metaDataParameters is null. Call DisposeMetaData(index) first, as PersistentData_Changed
		/// does, or the handlers are attached twice.
		/// </summary>
		private void CreateMetaData(int index) {
			if(metaDataParameters != null) {
                IParameter parameter = model.ParameterFromMetaData(index + 1);
				if(parameter != null && parameter.Enabled) {
					panels[index].ParamText = parameter.LocalName;
					panels[index].ValueText = parameter.Text();					
					parameter.AfterChange += new ParameterEventHandler(param_AfterChange);
					panels[index].EditClick += new EventHandler(MetaDataViewController_EditClick);
					panels[index].ValueClick += new EventHandler(MetaDataViewController_ValueClick);
				} else 	{	 
					panels[index].ParamText = "";
					panels[index].ValueText = "";
					panels[index].EditClick += new EventHandler(MetaDataViewController_EditClick);
				}
				metaDataParameters[index] = parameter;
			}		
		}

		/// <summary>
		/// Runs DisposeMetaData(int) for all ten panels, then clears the array so that a second
		/// call, such as from Dispose after OnExit, does nothing.
		/// </summary>
		private void DisposeMetaData() {
			if(metaDataParameters != null) {
				
				for(int x=0;x<10;x++) {
					DisposeMetaData(x);
				}
				metaDataParameters = null;

			}
		}

		private void DisposeMetaData(int index) {
			if(metaDataParameters != null) {

				// Taken before the slot is cleared so the parameter can still be disposed.
				IDisposable parameter = metaDataParameters[index] as IDisposable;
				panels[index].EditClick -= new EventHandler(MetaDataViewController_EditClick);
				panels[index].ValueClick -= new EventHandler(MetaDataViewController_ValueClick);
				if(metaDataParameters[index] != null)
					metaDataParameters[index].AfterChange -= new ParameterEventHandler(param_AfterChange);
				if(parameter is IDisposable) {
					parameter.Dispose();
					metaDataParameters[index] = null;			
				}

				metaDataParameters[index] = null;
				parameter = null;
			}
		}

		/// <summary>
		/// A Text change maps the parameter name back to its panel: for MetaData3, removing the 8
		/// characters of MetaData leaves 3, which gives panel index 2. A name without MetaData, a
		/// non-numeric remainder or an index outside the panels all leave temp at -1, and the
		/// finally block then raises InvalidDataException. An Active change ends an inline edit
		/// started by a value click.
		/// </summary>
		private void param_AfterChange(object sender, ParameterEventArgs e) {
            IParameter metaParam = sender as IParameter;
            if (metaParam != null) {
                switch (e.Part) {
                    // text change
                    case ParameterChange.Text: {
                        string name = metaParam.Name;
                        int temp = -1;
                        try {
                            temp = name.IndexOf("MetaData");
                            if (temp > -1) {
                                name = name.Remove(temp, 8);
                                temp = Int32.Parse(name) - 1;
                                panels[temp].ParamText = metaParam.LocalName;
                                panels[temp].ValueText = metaParam.Text();
                            }
                        } catch {
                            temp = -1;
                        } finally {
                            if (temp < 0) { 
                                throw new System.IO.InvalidDataException("Metadata Parameter Name: " + name);
                            }                        
                        }
                        break;
                    }
                    case ParameterChange.Active: {
                            if (valueClickIndex > -1) {
                                panels[valueClickIndex].ValueText = metaParam.Text();
                                // Saves the value for the shown container, using the editor kind
                                // chosen at click time.
                                model.NewMetaDataValue(container as IPersistentDataProject, valueClickIndex, valueClickType, metaParam.Value);
                            }
                            // Cleared on every Active change, even when no value edit was pending.
                            valueClickType = MetaDataType.Undefined;
                            valueClickIndex = -1;
                            break;
                        }
                }
            }
		}

		/// <summary>
		/// Remembers the panel whose name was clicked so that a later MetaDataChanged event
		/// rebuilds only that panel. An out-of-range panel number clears the index and opens
		/// nothing.
		/// </summary>
		private void MetaDataViewController_EditClick(object sender, EventArgs e) {
			editClickIndex = ((CppValuePanel.ValuePanelEventArgs)e).panelNumber;
			if(editClickIndex >= 0 && editClickIndex < this.panels.Length) {
				MetaDataEditPageEnterArgs args  = new MetaDataEditPageEnterArgs();
				args.ExitPreviousPage = false;
				args.index = editClickIndex;
                // The edit page receives the panel index and the shown container as a project,
                // which is null when the container is a node.
                args.project = container as IPersistentDataProject;
                args.SinglePageMode = true;
				this.applicationController.EnterMetaDataEditPage(args);
			} else {
				editClickIndex = -1;
			}
		}

		/// <summary>
		/// Opens an inline editor that matches the parameter's data type and records its panel and
		/// editor kind; param_AfterChange finishes the edit. Only panels with an enabled parameter
		/// have this handler, so the slot read below is set.
		/// </summary>
		private void MetaDataViewController_ValueClick(object sender, EventArgs e) {
			valueClickIndex = ((CppValuePanel.ValuePanelEventArgs)e).panelNumber;
			if(valueClickIndex >= 0 && valueClickIndex < panels.Length) {
				// The editor is anchored at x 239 and at the clicked panel's screen Y.
				Point ref1 = new Point(239,((CppControl)sender).GlobalLocation.Y);
				IParameter metaParam = metaDataParameters[valueClickIndex];
				switch(metaParam.DataType) {
					case ParameterDataType.Double :
						HandleDoubleSingleSetup(ref1, metaParam);
						valueClickType = MetaDataType.Number;
						break;

					case ParameterDataType.Int32 :
						HandleIntegerSetup(ref1, metaParam);
						valueClickType = MetaDataType.Number;
						break;
					case ParameterDataType.Enum :
						// An enum with an empty value list is edited as free text instead of as a
						// pick list.
						if(((System.Collections.ICollection)metaParam.ValueDomain.List).Count > 0) {
							HandleEnumSetup(ref1, metaParam);							
							valueClickType = MetaDataType.PickList;
						} else {
							HandleStringSetup(ref1, metaParam);							
							valueClickType = MetaDataType.Text;
						}
						break;
					// Other data types open no editor and set no editor kind.
					default:
						return;
				}
			} else {
				valueClickIndex = -1;
			}
		}
		
		public override bool Visible {
			get {
				return base.Visible;
			}
			set {
				base.Visible = value;
			}
		}

		/// <summary>
		/// Nothing is read from or written to XML for this view; its layout is built in code.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader) {}
		
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {}

        /// <summary>
        /// When the keyboard panel closes with OK, text longer than 30 characters shows a warning
        /// with OK and Cancel, and the answer goes to OnRenameAnswered.
        /// </summary>
        protected override void KeyBoardInputPanelClosed(bool ok) {
            base.KeyBoardInputPanelClosed(ok);
            // project name length check
            if (ok && keyBoardInputPanelString.Length > 30) {
                ShowMessageBox(model.Localization.GetString("GUI.Explorer.NameTooLong"),
                    PopUpButtons.OkAndCancel,
                    PopUpSeverity.Warning,
                    new MessageBoxClass.OnAnswered(OnRenameAnswered)				
                    );
            } 
        }

        //---------------------------------------------------------------------------------
        #endregion private methods

		#region private event handling methods 

        /*----------------------------------------------------------------------------
         * event handling
         *----------------------------------------------------------------------------*/
        void MetaDataViewController_AfterChange(object sender, ParameterEventArgs eventArgs) {
            switch(eventArgs.Part) {
                case ParameterChange.Text:

                   break;

            }
        }

		// Handles model PersistentData events
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, 
				object eventType, string oldFullPath, object userObject) {
            // Events are ignored unless this view's page controller is the current one.
            if(this.pageController != PageController.CurrentPageController)
                return;
			switch(objectType) {
				// device connected/ disconnected
				case PersistentDataObjectType.Device:
					if(((PersistentDataEventType)eventType) == PersistentDataEventType.DevicesChanged) 
						return;
					break;
				// modified, access denied, file error, etc
				case PersistentDataObjectType.Job:
					// Each listed job event ends the handler. Nothing follows the switch, so other
					// job events also cause no change here.
					if(((PersistentDataJobEventType)eventType) == PersistentDataJobEventType.ProjectAdded)
						return;
					else if( ((PersistentDataJobEventType)eventType) == PersistentDataJobEventType.JobAdded)
						return;
					else if( ((PersistentDataJobEventType)eventType) == PersistentDataJobEventType.ProjectAdded)
						return;
					else if( ((PersistentDataJobEventType)eventType) == PersistentDataJobEventType.JobDirectlyDeleted)
						return;
					else if( ((PersistentDataJobEventType)eventType) == PersistentDataJobEventType.Renamed)
						return;
					break;
				// project name/ current project
				case PersistentDataObjectType.Project:
					// When a project is created while one is open, that project becomes the shown
					// container and the status bar is refreshed; with no open project nothing
					// changes.
					if(((PersistentDataProjectEventType)eventType) == PersistentDataProjectEventType.Created) {
                        // current project wasn't open before
                        if(model.CurrentProject == null)
                            return;
                        // update project name and metadata to status panel
                        container = model.CurrentProject;
                        pathLabel.Text = ProjectPath();
                    } else if(((PersistentDataProjectEventType)eventType) == PersistentDataProjectEventType.RelationAdded) {
                    } else if(((PersistentDataProjectEventType)eventType) == PersistentDataProjectEventType.RelationDeleted || 
						((PersistentDataProjectEventType)eventType) == PersistentDataProjectEventType.SourceDeleted) {
						return;
                    }
					break;
				// structure change
				case PersistentDataObjectType.MetaData:
					// A MetaDataChanged event is handled in one of three ways. After a name edit
					// only that panel is rebuilt, during a value edit only the pending index is
					// cleared, and otherwise the path and all ten panels are rebuilt.
					if(((PersistentDataMetaDataEventType)eventType) == PersistentDataMetaDataEventType.MetaDataChanged) {
                        if (this.editClickIndex > -1 && editClickIndex < this.panels.Length) {
                            DisposeMetaData(editClickIndex);
                            CreateMetaData(editClickIndex);
                            editClickIndex = -1;
                        } else if (this.valueClickIndex > -1 && valueClickIndex < this.panels.Length) {
                            valueClickIndex = -1;
                            break;
                        } else {
                            pathLabel.Text = ProjectPath();
                            DisposeMetaData();
                            CreateMetaData();
                            break;
                        }
					} else {
						return;
					}
					break;
				// state change
				case PersistentDataObjectType.User:
					// On a user rename while the measurement state is Running and the current
					// annotation container is shown, control moves to the measurement page.
					if(((PersistentDataUserEventType)eventType) ==  PersistentDataUserEventType.Renamed) {
						IParameter meas = GetParameter("MeasState");
						if( ((States)meas.Value) == States.Running && this.currAnnotationContainer == true) {
							this.applicationController.OnEnterMeasurementPage();
						}
					}
					break;
				default:
					// this should never occur
					break;
			}
		}
		#endregion

		#region private components
		/// <summary>
		/// Metadata panels
		/// </summary>
		private void MetadataPanels() {
			// Ten panels are stacked one row apart inside the view panel, and Row is offset by 4
			// to match the view panel's position below the status bar.
			panels = new CppValuePanel[10];
			for(int i = 0;i < 10;i++) 	{
				CppValuePanel panel = new CppValuePanel(theViewPanel, true, false, i);
				panel.ElementClass = ElementClass.ValuePanel;
				panel.Location = new System.Drawing.Point(0, i * CppControlStyle.LineHeight);
				panel.PanelSize = CppValuePanel.PanelSizes.Normal;
				panel.ToleranceParamValueVisible = false;
				panel.ParamLabel.ActivePossible = false;
                panel.ValueLabel.ActivePossible = true;
				panel.Column = 0;
				panel.Row = i + 4;
				panels[i] = panel;
				// Each panel is registered both in cppControls and in the view panel's controls.
				cppControls.Add(panel);
				this.theViewPanel.CppControls.Add(panel);
			}	
		}

		/// <summary>
		/// Status panel controls
		/// </summary>
		private void StatusPanel(CppControl parent) {
			// black overlap panel
			this.blackPanel = new CppPanel(parent);
			// The black strip is one row tall at row three, between the status bar and the
			// metadata panels, and stays hidden until OnEnter.
			cppControls.Add(blackPanel);
			parent.CppControls.Add(blackPanel);
			blackPanel.Bounds = new Rectangle(0, CppControlStyle.LineHeight * 3,
				240,CppControlStyle.LineHeight);
			blackPanel.BackColor = Color.Black;
			blackPanel.Visible=false;

			// status panel
			this.statusPanel = new CppPanel(parent);
			// The status panel spans rows one and two and is 240 wide.
			cppControls.Add(statusPanel);
			parent.CppControls.Add(this.statusPanel);
			statusPanel.Bounds = new Rectangle(0, CppControlStyle.LineHeight,
				240, CppControlStyle.LineHeight * 2);		
			statusPanel.ElementClass = ElementClass.Status;
			statusPanel.Visible=false;
			
			this.pathLabel = new CppLabel(statusPanel);
			cppControls.Add(pathLabel);
			statusPanel.CppControls.Add(pathLabel);
			// The label is inset by one pixel on each side of the 240-wide status panel.
			pathLabel.Bounds = new Rectangle(1, 0, 238, CppControlStyle.LineHeight);
			pathLabel.ElementClass = ElementClass.Status;
			pathLabel.TextAlign = CppTextAlign.MiddleCenter;
		}
        /// <summary>
        /// Builds the project path shown on the satus bar
        /// </summary>
        private string ProjectPath() {
            // For a node that is not the current annotation container, the device name and node
            // path are shown. This check also updates currAnnotationContainer.
            if (container is IPersistentDataNode) {
                currAnnotationContainer = (container == model.CurrentAnnotationContainer);
                // If the container is not the current annotation container, show the device and path
                if (!currAnnotationContainer) {
                    IPersistentDataNode node = container as IPersistentDataNode;
                    return node.Device.Name + node.Path;
                }
            }
            // otherwise show the job and project name
			string pathTemp = "";
            string jobPath = model.SystemParameters["Job"].ValueString;
            string projectName = model.SystemParameters["ProjectName"].ValueString;
            bool dirty = model.SystemParameters["ProjectDirty"].ValueBoolean;

            // A job path of a single backslash is the root and is left out. Job Site with project
            // P1 gives Site\P1, the root with P1 gives P1, and a dirty project adds a star, as in
            // Site\P1*.
            if(jobPath == "\\"){
				pathTemp = projectName;
			} else {
				pathTemp = jobPath + "\\" + projectName;
			}
			if(dirty){
				pathTemp += "*";
			}
			return pathTemp;	
        }

        #region ILocalization Members

        public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName) {
            return base.Localize(lm, assembly, contextName, componentName);
        }

        #endregion
        #endregion
	}
}
