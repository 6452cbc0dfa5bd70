/*
 * Shows stored measurement projects one at a time and rebuilds the viewer's views to match each
 * loaded project. Entering the page or pressing next/previous takes a lock on the project and
 * queues a load through the form's dispatcher. When the load completes, InvokeModelLoaded runs on
 * the UI thread: it tears down the old views, works out the project kind (logging, FFT,
 * reverberation time, building acoustics, sound intensity, or basic/CPB), builds parameter groups
 * and value-panel collections, creates the views, and watches a small per-kind array of status
 * parameters whose changes reach UpdateValue by index. The user's panel and graph choices go back
 * into the previewer preferences on navigation, page exit and shutdown. Handlers and views from
 * the previous project must be removed before the next model is hooked up.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Globalization;

	using Application;
	using PRIROLOR.BasicEnv.Presentation;
	using PRIROLOR.Platform.Data;
	using EventHandler = System.EventHandler;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR;
	using IParameter = Platform.Utility.IParameter;
	using TransducerFamily = PRIROLOR.BasicEnv.Hardware.FamilyEnum;

	/// <summary>
	/// Page controller behind the viewer page. It owns one shared status panel that every view
	/// controller receives, and it swaps the whole set of views each time a different project is
	/// loaded. The base class supplies model, parameters, parameterNames, viewList and currentView,
	/// which this class fills per project kind.
	/// </summary>
	public class ViewerPageController : PageController
	{
		/// <summary>
		/// View kinds this page can create. Each name's ToString becomes the view's Type, and
		/// oldView holds that string so the same kind of tab can be selected again after another
		/// project is loaded.
		/// </summary>
		public enum Views { DataViewer, CPBDataViewer, CalibrationViewer, RTDataViewer, LogDataViewer,
			FFTViewer, BACalcViewer, SIDataViewer, SICalibrationViewer };

        /// <summary>
        /// Added to parameter names only in logging projects (see AddResultNameSuffix) and removed
        /// again before names are stored in preferences, so logging and non-logging projects share
        /// one set of stored names. Example: "CurrentLoggingTime" becomes
        /// "CurrentLoggingTime-Result" in a logging project.
        /// </summary>
        public const string ResultNameSuffix = "-Result";

		/// <summary>
		/// Status panel shared with every view controller made in CreateView; it is built once in
		/// the constructor and disposed only in Dispose, while the views around it are rebuilt for
		/// every project.
		/// </summary>
		internal CppViewerStatusPanel viewerStatusPanel;

		/// <summary>
		/// Remembers which navigation button started a load, so that after the new views exist
		/// InvokeModelLoaded can make that button active in each of them; it is cleared once used.
		/// </summary>
		private CppControl prevNextBotton;

		/// <summary>
		/// Model given to the constructor. ExitViewerPage sets model back to it, and its
		/// CurrentViewModel supplies each loaded project's model.
		/// </summary>
		public IModel measurementModel;			// Parent measurement model

		/// <summary>
		/// Model of the project currently shown; set in InvokeModelLoaded and set to null by
		/// DisposeViews and Dispose.
		/// </summary>
		public IModel currentModel;				// Date model

		/// <summary>
		/// openProject is skipped when stepping through projects; project is the one currently
		/// shown and the one that gets locked and loaded.
		/// </summary>
		public IPersistentDataProject openProject;
		public IPersistentDataProject project;

		/// <summary>
		/// The shown project's sibling projects from its parent job; next/previous step through
		/// this list by index.
		/// </summary>
		public IPersistentDataProjectCollection theProjects;
        
		/// <summary>
		/// Small value-panel choice list for basic and logging projects: five recently used
		/// parameters taken from preferences.
		/// </summary>
		private UserInterfaceParameterCollection collectionValuePanelSLM;

		/// <summary>
		/// Large value-panel choice list for basic and logging projects; its selection draws on
		/// parameterGroupsLargePanel instead of parameterGroups.
		/// </summary>
		private UserInterfaceParameterCollection collectionLargeValuePanelSLM;

		private UserInterfaceParameterCollection collectionValuePanelCPB;

		/// <summary>
		/// Parameters the CPB spectrum graph can plot, filtered in CreateParameterGroups by display
		/// type and by the total or profile group mask.
		/// </summary>
		private UserInterfaceParameterCollection CPBcollection;

		private UserInterfaceParameterCollection collectionValuePanelFFT;

		/// <summary>
		/// Spectrum parameters the FFT graph can plot: output parameters that carry a
		/// constant-bandwidth axis descriptor.
		/// </summary>
		private UserInterfaceParameterCollection FFTcollection;

		private UserInterfaceParameterCollection collectionValuePanelRT;

        private UserInterfaceParameterCollection collectionValuePanelSI;

		/// <summary>
		/// Same group collections that CreateParameterGroups puts into parameterGroups for non-FFT
		/// projects, kept as a second list for the large value panel. DisposeViews only empties
		/// this list; the collections in it are not disposed here.
		/// </summary>
		private ArrayList parameterGroupsLargePanel = new ArrayList();

		private ArrayList collectionCPBSpectrumSI = new ArrayList(); 

		/// <summary>
		/// Working copy of the user's previewer preferences. It is read once per load in
		/// CreateParameterGroups, changed by SavePreferences and then written back through
		/// Preferences.
		/// </summary>
		private PreViewerPreferences myPreViewer;

		// The explorer page controller
		private ExplorerPageController explorerPageController;

		// Single data page mode ?
		private bool singlePageMode = false;

		// When true the user has entered the this page.
		private bool onViewerPage = false;

		// IDataLock for the project!
		IPersistentDataLock lockObject;

		// This model is a Logging model !
		private bool projectIsLogging = false;

		// This model is a CPB !
		private bool projectIsCPB = false;

		// This model is a FFT !
		private bool projectIsFFT = false;

		// This model is a Reverberation Time !
		private bool projectIsRT = false;

		// This model is a Survey !
		private bool projectIsSLM = false;

		// This model is a Building Acoustics !
		private bool projectIsBA = false;

		// This model is a Sound Intensity !
		private bool projectIsSI = false;

		/// <summary>
		/// Logging result selection carried over between loads: SavePreferences captures it, a
		/// fresh page entry resets it to Total, and InitializeViewTabs writes it back to the
		/// ResultSelector parameter.
		/// </summary>
		private OutputParameterGroupIndex resultSelector = OutputParameterGroupIndex.Total;
		/// <summary>
		/// Title-panel standard and task texts as they were before a building-acoustics project
		/// overwrote them (UpdateValue indices 6 and 7); restoreOrgStandardText puts them back when
		/// leaving the project.
		/// </summary>
		private string BAStandardOrg = "";
		private string BATaskOrg = "";

		/// <summary>
		/// Last combined status words from TotalStatus for the project and relation smileys, passed
		/// to ShowMeasStatusPanel when a smiley is clicked; set to 0 when the status parameter is
		/// undefined.
		/// </summary>
		private uint projStatus = 0;
		private uint relStatus = 0;
		/// <summary>
		/// When true, InitializeViewTabs forces the title panel's return button active once and
		/// then clears the flag; EnterViewerPage sets it again on each fresh entry outside
		/// single-page mode.
		/// </summary>
		private bool setReturnButtonActive = true;
		/// <summary>
		/// Type of the last selected view. After a new load InitializeViewTabs looks for a view of
		/// this type; when there is none, tab 0 is chosen and this field is updated to that view's
		/// type.
		/// </summary>
		private string oldView = Views.DataViewer.ToString(); 

		//**********************************************************
		// Constructor
		//**********************************************************

		public ViewerPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader) : base(model, parent)
		{
			// The constructor model becomes the measurement model; model itself is later switched
			// to each loaded project's view model and back.
			measurementModel = model;

			// The status panel is added both to this page's control list and to the form's list;
			// Dispose removes it from the form's list before disposing it.
			viewerStatusPanel = new CppViewerStatusPanel(parent.mainPanel);
			viewerStatusPanel.ElementClass = ElementClass.Status;
            // Annotation, tone smiley and next/previous handlers stay bound for the controller's
            // lifetime, unlike the per-kind status handlers that InvokeModelLoaded adds and
            // RemoveEventHandlers removes.
            viewerStatusPanel.annotationButton.Click += new EventHandler(annotationButton_Click);
			viewerStatusPanel.SmileyToneStatusIndication.Click += new System.EventHandler(this.ToneStatusIndication_Click);

			cppControls.Add(viewerStatusPanel);
			parent.CppControls.Add(viewerStatusPanel);
			viewerStatusPanel.NextButtonClick += new EventHandler(nextButton_Click);
			viewerStatusPanel.PreviousButtonClick += new EventHandler(previousButton_Click);

			// The XML reader is optional; when given, ParseObject reads the "Viewer" element,
			// which reaches ParseElement for each child element.
			if (xmlReader != null)
			{
				ParseObject(xmlReader, "Viewer");
			}

			// Page entry loads the chosen project, page exit tears the views down, and form
			// shutdown saves preferences while the page is shown.
			Enter += new EnterPageHandler(EnterViewerPage);
			Exit += new EventHandler(ExitViewerPage);
			form.ShutDown += new EventHandler(form_ShutDown); 

			// Setting Visible through the override also hides the status panel.
			Visible = false;
			onViewerPage = false;
			projectIsFFT = false;

			LocalTitle = "GUI.VIEWER";

			ConnectToLocalization();

			Controller.pageName = "";
		}

		//**********************************************************
		// Overrides to handle view creation
		//**********************************************************

		private ViewerBaseController CreateView(Views type)
		{
			// Maps a view kind to its controller. Every controller gets the same arguments,
			// including this page and the shared status panel, and the kind's name as its Type.
			// Every enum value has a case.
			ViewerBaseController viewerController = null;
			switch (type)
			{
				case Views.SIDataViewer:
					viewerController = new ViewerSIDataController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.SIDataViewer.ToString());
					break;
				case Views.BACalcViewer:
					viewerController = new ViewerBACalcController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.BACalcViewer.ToString());
					break;
				case Views.CalibrationViewer:
					viewerController = new ViewerCalibrationController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.CalibrationViewer.ToString());
					break;
				case Views.SICalibrationViewer:
					viewerController = new ViewerSICalibrationController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.SICalibrationViewer.ToString());
					break;
				case Views.CPBDataViewer:
					viewerController = new ViewerCPBDataController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.CPBDataViewer.ToString());
					break;
				case Views.DataViewer:
					viewerController = new ViewerDataController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.DataViewer.ToString());
					break;
				case Views.FFTViewer:
					viewerController = new ViewerFFTController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.FFTViewer.ToString());
					break;
				case Views.LogDataViewer:
					viewerController = new ViewerLogDataController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.LogDataViewer.ToString());
					break;
				case Views.RTDataViewer:
					viewerController = new ViewerRTDataController(measurementModel, currentModel, (DynamicForm)parent, this, viewerStatusPanel, Views.RTDataViewer.ToString());
					break;
			}
			
			// Views are appended in creation order, and that order is the tab order:
			// InvokeModelLoaded creates the data views first and the calibration view last, and
			// SavePreferences relies on those positions.
			viewList.Add(viewerController);
			return viewerController;
		}

		/// <summary>
		/// Releases everything built for the current project so InvokeModelLoaded and
		/// ExitViewerPage can start clean. Each collection field is disposed only if set and then
		/// set to null, so a second call or a later Dispose does nothing with it.
		/// </summary>
		private void DisposeViews()
		{
			// Only references are dropped here; these collections are also held in parameterGroups
			// and are not disposed by this loop.
			for (int i = 0; i < parameterGroupsLargePanel.Count; ++i)
			{
					parameterGroupsLargePanel[i] = null;
			}
			parameterGroupsLargePanel.Clear();
			
			// Each entry is cast to ViewerBaseController, so viewList may hold only views created
			// by CreateView.
			for (int i = 0; i < viewList.Count; i++)
			{
				((ViewerBaseController) viewList[i]).Dispose();
				viewList[i] = null;
			}
			viewList.Clear();
			if (collectionValuePanelSLM != null)
			{
				collectionValuePanelSLM.Dispose();
				collectionValuePanelSLM = null;
			}
			if (collectionLargeValuePanelSLM != null)
			{
				collectionLargeValuePanelSLM.Dispose();
				collectionLargeValuePanelSLM = null;
			}
			if (collectionValuePanelCPB != null)
			{
				collectionValuePanelCPB.Dispose();
				collectionValuePanelCPB = null;
			}
			if (CPBcollection != null)
			{
				CPBcollection.Dispose();
				CPBcollection = null;
			}
			if (collectionValuePanelFFT != null)
			{
				collectionValuePanelFFT.Dispose();
				collectionValuePanelFFT = null;
			}
			if (FFTcollection != null)
			{
				FFTcollection.Dispose();
				FFTcollection = null;
			}
			if (collectionValuePanelRT != null)
			{
				collectionValuePanelRT.Dispose();
				collectionValuePanelRT = null;
			}
			if (collectionValuePanelSI != null)
			{
				collectionValuePanelSI.Dispose();
				collectionValuePanelSI = null;
			}
			// No model is current until the next InvokeModelLoaded sets one.
			currentModel = null;
		}

		/// <summary>
		/// Moves to the next valid project in the job, wrapping from the last to the first, and
		/// reloads the page with it. Preferences are saved and the title texts restored before the
		/// current project is left.
		/// </summary>
		private void nextButton_Click(object sender, EventArgs e)
		{
			this.SavePreferences();
			restoreOrgStandardText();
			
			// The current project is found by Path. If no entry matches, indexProject stays 0 and
			// the search starts at index 1.
			int indexProject = 0;
			int projectCount = this.theProjects.Count;
			int index;
			// Get current Project index.
			for (index = 0; index < projectCount; index++)
			{
				if (this.theProjects[index].Path == this.project.Path)
				{
					indexProject = index;
					break;
				}
			}
			
			// Show data belonging to the next project.
			IPersistentDataProject vProject = null;
			int wrongInstrumentType = 0;
			// Steps forward with wrap-around until the candidate is non-null and valid. Example:
			// with three projects and the current one at index 2, the first candidate is index 0.
			// A candidate equal to openProject is passed over with one more step before the
			// validity check.
			while (vProject == null || !vProject.IsValid)
			{
				if (indexProject == projectCount-1)
				{
					indexProject = 0;
				}
				else
				{
					indexProject++;
				}
				vProject = this.theProjects[indexProject];
				
				if (this.openProject != null && this.openProject.Equals(vProject))
				{
					if (indexProject == projectCount-1)
					{
						indexProject = 0;
					}
					else
					{
						indexProject++;
					}
					vProject = this.theProjects[indexProject];
				}
				// When the current model's instrument type is known, candidates whose instrument
				// type is unknown, or null and read as "Unknown", are rejected by setting vProject
				// to null, which keeps the loop going.
				if (this.model.InstrumentType != InstrumentTypes.TypeUnknown)
				{
					string thisInstrumentType = vProject.InstrumentType == null ? "Unknown" : vProject.InstrumentType.ToString();
					if (thisInstrumentType == InstrumentTypes.TypeUnknown.ToString())
					{
						wrongInstrumentType++;
						// Only the first two rejections in one click show a warning; later
						// rejections pass silently.
						if (wrongInstrumentType < 3)
							this.ShowMessageBox(vProject.Name.ToString() + ": " + this.model.Localization.GetString("GUI.Warning.LoadTemplateWrongInstrumentType") + ": " + thisInstrumentType, PopUpButtons.Ok, PopUpSeverity.Warning, null);
						vProject = null;
					}
				}
			}

			this.project = vProject;
			// Kept so InvokeModelLoaded can make this button active in every new view.
			this.prevNextBotton = viewerStatusPanel.nextButton;

			// Single-page mode loads without taking a lock.
			if ( singlePageMode )
			{
				LoadModel();
			}
			else
			{
				// A shared lock on the new project is taken first; only when it succeeds is the
				// old lock released and replaced, so the lock changes hands without a gap. If the
				// lock fails, no load happens and a warning names the project.
				IPersistentDataLock testlock = project.Lock(PersistentDataLockType.Shared);
				if (testlock != null)
				{
					lockObject.Unlock();
					lockObject = testlock;
					LoadModel();
				}
				else
				{	// Show a warning!
					this.ShowMessageBox(string.Format(CultureInfo.InvariantCulture, this.measurementModel.Localization.GetString("GUI.General.ErrorInUse"), project.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);
				}
			}
		}

		/// <summary>
		/// Mirror of nextButton_Click that steps backwards, wrapping from the first project to the
		/// last. Example: with the current project at index 0 and four projects, the first
		/// candidate is index 3.
		/// </summary>
		private void previousButton_Click(object sender, EventArgs e)
		{
			this.SavePreferences();
			 restoreOrgStandardText();
			
			int indexProject = 0;
			int projectCount = this.theProjects.Count;
			int index;
			// Get current Project index.
			for (index = 0; index < projectCount; index++)
			{
				if (this.theProjects[index].Path == this.project.Path)
				{
					indexProject = index;
					break;
				}
			}

			IPersistentDataProject vProject = null;
			int wrongInstrumentType = 0;
			while (vProject == null || !vProject.IsValid)
			{
				// Wrap-around step backwards; the same openProject skip and instrument-type
				// rejection as in nextButton_Click follow.
				if (indexProject == 0)
				{
					indexProject = projectCount-1;
				}
				else
				{
					indexProject--;
				}
				vProject = this.theProjects[indexProject];
				
				if (this.openProject != null && this.openProject.Equals(vProject))
				{
					if (indexProject == 0)
					{
						indexProject = projectCount-1;
					}
					else
					{
						indexProject--;
					}
					vProject = this.theProjects[indexProject];
				}
				if (this.model.InstrumentType != InstrumentTypes.TypeUnknown)
				{
					string thisInstrumentType = vProject.InstrumentType == null ? "Unknown" : vProject.InstrumentType.ToString();
					if (thisInstrumentType == InstrumentTypes.TypeUnknown.ToString())
					{
						wrongInstrumentType++;
						if (wrongInstrumentType < 3)
							this.ShowMessageBox(vProject.Name.ToString() + ": " + this.model.Localization.GetString("GUI.Warning.LoadTemplateWrongInstrumentType") + ": " + thisInstrumentType, PopUpButtons.Ok, PopUpSeverity.Warning, null);
						vProject = null;
					}
				}
			}
			this.project = vProject;
			this.prevNextBotton = viewerStatusPanel.previousButton;

			if ( singlePageMode )
			{
				LoadModel();
			}
			else
			{
				// Same lock handover as for the next button: the old lock is released only after
				// the new shared lock is obtained.
				IPersistentDataLock testlock = project.Lock(PersistentDataLockType.Shared);
				if (testlock != null)
				{
					lockObject.Unlock();
					lockObject = testlock;
					LoadModel();
				}
				else
				{	// Show a warning!
					this.ShowMessageBox(string.Format(CultureInfo.InvariantCulture, this.measurementModel.Localization.GetString("GUI.General.ErrorInUse"), project.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);
				}
			}
		}

		void TestForInstrumentType(PopUpAnswer answer)
		{
		}

		/// <summary>
		/// Refreshes the status panel for one watched parameter. The index is a slot in parameters,
		/// and its meaning depends on the status panel Type set in InvokeModelLoaded. Logging: 0
		/// result selector, 1 time cursor, 2 overload. Reverberation time: 0 relation, 1 selected
		/// RT parameter, 2 relation status, 3 room-average status. Building acoustics: 0 function,
		/// 1–4 relation selectors, 5 reduction status, 6 standard, 7 task. FFT: 0 tone detected, 1
		/// tone status bits. Sound intensity: 0 surface names, 1 grid cursor.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter param;
			IParameter param2;

			IParameter params_ = parameters[index];
			// Slots that could not be resolved stay null and are ignored.
			if (params_ == null) return;
			
			switch (index)
			{
				case (0):
					// Logging: the sample label shows the result selector, or a localized
					// "undefined" text.
					if (viewerStatusPanel.Type == "Logging")
					{
						if (params_.Undefined)
							this.viewerStatusPanel.SampleLabel.Text = model.Localization.GetString("GUI.Undefined");
						else
							this.viewerStatusPanel.SampleLabel.Text = params_.Text();
						// With the Total result there is nothing to step through, so the logging
						// step buttons are hidden and the time cursor label is disabled; any other
						// result shows and enables them.
						if ((OutputParameterGroupIndex)params_.Value == OutputParameterGroupIndex.Total)
						{
							this.viewerStatusPanel.NextLoggingButton.Visible = false;
							this.viewerStatusPanel.PreviousLoggingButton.Visible = false;
							this.viewerStatusPanel.TimeCursorLabel.Enabled = false;
						}
						else
						{
							this.viewerStatusPanel.NextLoggingButton.Visible = true;
							this.viewerStatusPanel.PreviousLoggingButton.Visible = true;
							this.viewerStatusPanel.TimeCursorLabel.Enabled = true;
						}
					}
					else if (viewerStatusPanel.Type == "ReverberationTime")
					{
						// Reverberation time: a new relation shows the relation buttons and
						// selector, and the selector displays the localized source/receiver name.
						viewerStatusPanel.NextRelationButton.Visible = true;
						viewerStatusPanel.PreviousRelationButton.Visible = true;
						viewerStatusPanel.RelationSelector.Enabled = true;
						viewerStatusPanel.RelationSelector.Text = LocalSourceReceiverName(params_.Text());
					}
					else if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						// Building acoustics: after the function text changes, the update is run
						// again, by name, for whichever relation selector parameter
						// GetRelationSelectorParameter returns.
						viewerStatusPanel.FunctionText	= params_.Text();
						UpdateValue(GetRelationSelectorParameter().Name);
					}
					else if (viewerStatusPanel.Type == "BasicFFT")
					{
						// FFT slot 0: the tone smiley is handled only when the system transducer
						// family is Microphone.
						param = this.model.SystemParameters["TransducerFamily"];
						if ((TransducerFamily)param.Value == TransducerFamily.Microphone)
						{
							// A missing ToneAssessmentStatus parameter counts as assessment
							// switched off.
							bool ToneAssessmentStatus = GetParameter("ToneAssessmentStatus") != null && GetParameter("ToneAssessmentStatus").ValueBoolean;
							param2 = GetParameter("ToneStatusIndicator") == null ? null : GetParameter("ToneStatusIndicator");
							// The tone status indicator is a 16-bit set of bkToneStatuses flags,
							// read into an int for the bit tests below.
							int toneStatusIndicator = (int)param2.ValueInt16;

							IParameter elTime = this.GetParameter("ElapsedTime");
							viewerStatusPanel.ElapsedTime = elTime.Text();

							// While no tone calculation is running, the UnableToAssectYet flag
							// follows the elapsed time. Under one minute it is set and written
							// back, unless RestartCalClicked is set. From one minute on it is
							// cleared and written back if it was set. Example: indicator 0 at 30 s
							// gains UnableToAssectYet; at 65 s the flag is removed.
							if ((toneStatusIndicator & (int) bkToneStatuses.ToneClaculationRunning) != (int) bkToneStatuses.ToneClaculationRunning)
							{
								TimeSpan timeSpanValue;
								timeSpanValue = elTime.ValueTimeSpan;
								if (timeSpanValue.TotalMinutes < 1.0)
								{
									// True exactly when the RestartCalClicked bit is not set in
									// the indicator.
									if (toneStatusIndicator != (toneStatusIndicator | (int) bkToneStatuses.RestartCalClicked))
									{
										toneStatusIndicator = toneStatusIndicator | (int) bkToneStatuses.UnableToAssectYet;
										param2.SetValue((short) toneStatusIndicator); 
									}
								}
								else if (elTime.ValueTimeSpan.TotalMinutes >= 1.0 && (toneStatusIndicator & (int) bkToneStatuses.UnableToAssectYet) != 0)
								{
									toneStatusIndicator = toneStatusIndicator & (~ (int)bkToneStatuses.UnableToAssectYet);
									param2.SetValue((short) toneStatusIndicator);
								}
							}

							
							// An indicator of zero hides the smiley. Otherwise it shows only with
							// tone assessment on and the tone cursor selected. A running
							// calculation hides it. Any of OutsideTease, ToneRedetectionNeeded or
							// PointPickRejected shows the unhappy face; other flag mixes show the
							// neutral face.
							if (param2.ValueInt16 == 0)
							{
								viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
							}
							else
							{
								if ((ToneAssessmentStatus) && (model.OutputParameters["IsToneCursorSelected"].ValueBoolean))
								{
									viewerStatusPanel.SmileyToneStatusIndication.Visible = true;
									if ((toneStatusIndicator & (int)bkToneStatuses.ToneClaculationRunning) == (int)bkToneStatuses.ToneClaculationRunning)
									{
										viewerStatusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
										viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
									}
									else if (((toneStatusIndicator & (int)bkToneStatuses.OutsideTease) == (int)bkToneStatuses.OutsideTease) ||
											 ((toneStatusIndicator & (int)bkToneStatuses.ToneRedetectionNeeded) == (int)bkToneStatuses.ToneRedetectionNeeded) ||
										     ((toneStatusIndicator & (int)bkToneStatuses.PointPickRejected) == (int)bkToneStatuses.PointPickRejected))
									{
										viewerStatusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
									}
									else
									{
										viewerStatusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_NEUTRAL";
									}
								}
								else
								{
									viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
								}
							}
							
							// Disable it in the smile since there are no tones participating
							if (PageController.CurrentPageController.CurrentViewController.Name == "Calibration")
								viewerStatusPanel.SmileyToneStatusIndication.Visible = false;

						}
					}
					else if (viewerStatusPanel.Type == "SoundIntensity")
					{
						// Sound intensity: the surface name, segment stepping buttons and
						// row/column labels are shown only while the Calibration view is current.
						if (PageController.CurrentPageController.CurrentViewController.Name == "Calibration")
						{
							viewerStatusPanel.SurfaceNameText = params_.Text();
							viewerStatusPanel.SurfaceNameLabel.Visible = true;
							viewerStatusPanel.PreviousRelationButton.Visible = true;
							viewerStatusPanel.NextRelationButton.Visible = true;
							viewerStatusPanel.RowLabel.Visible = true;
							viewerStatusPanel.ColLabel.Visible = true;
						}
						else
						{
							viewerStatusPanel.SurfaceNameLabel.Visible = false;
							viewerStatusPanel.PreviousRelationButton.Visible = false;
							viewerStatusPanel.NextRelationButton.Visible = false;
							viewerStatusPanel.RowLabel.Visible = false;
							viewerStatusPanel.ColLabel.Visible = false;
						}
					}
					break;

				case (1):
					if (viewerStatusPanel.Type == "Logging")
					{
						// The time cursor includes seconds only when the result selector is
						// Logged.
						bool includesSeconds = ((OutputParameterGroupIndex)(parameters[0].Value) == OutputParameterGroupIndex.Logged);
						if (params_.Undefined)
							this.viewerStatusPanel.TimeCursorLabel.Text = model.Localization.GetString("GUI.Undefined");
						else
							this.viewerStatusPanel.TimeCursorLabel.Text = form.PreferencesParameters.DateTimeFormat.FormatTime(
								(DateTimeZone) params_.Value, false, includesSeconds);
					}
					else if (viewerStatusPanel.Type == "ReverberationTime")
					{
						// A new selected RT parameter changes which status parameters slots 2 and
						// 3 watch. Their names are rebuilt from its value with "Room" removed, for
						// example "XRoom" gives "XStatus" and "XRoomAverageStatus". The change
						// handler is moved to the new parameter, and each slot is refreshed at
						// once so its smiley matches.
						if (parameters[2] != null)
							parameters[2].AfterChange -=  new ParameterEventHandler(Parameter_AfterChange);
						parameterNames[2] = params_.ValueString.Replace("Room","") + "Status";
						parameters[2] = this.GetParameter(parameterNames[2]);
						parameters[2].AfterChange +=  new ParameterEventHandler(Parameter_AfterChange);
						this.UpdateValue(2);

						if (parameterNames[3] != null)
							parameters[3].AfterChange -=  new ParameterEventHandler(Parameter_AfterChange);
						parameterNames[3] = params_.ValueString.Replace("Room","") + "RoomAverageStatus";
						parameters[3] = this.GetParameter(parameterNames[3]);
						parameters[3].AfterChange +=  new ParameterEventHandler(Parameter_AfterChange);
						this.UpdateValue(3);
					}
					else if ( viewerStatusPanel.Type == "BasicFFT")
					{
						// FFT slot 1: with assessment on and the tone cursor selected the smiley
						// is shown, then hidden again for a zero indicator or a running
						// calculation. The Calibration view always hides it.
						bool ToneAssessmentStatus = GetParameter("ToneAssessmentStatus") != null && GetParameter("ToneAssessmentStatus").ValueBoolean;
						IParameter TSIndicator = GetParameter("ToneStatusIndicator") == null ? null : GetParameter("ToneStatusIndicator");
						int toneStatusInd = TSIndicator.ValueInt16;
						if ((ToneAssessmentStatus) && (model.OutputParameters["IsToneCursorSelected"].ValueBoolean))
						{
							viewerStatusPanel.SmileyToneStatusIndication.Visible = true;
							if (TSIndicator.ValueInt16 == 0)
								viewerStatusPanel.SmileyToneStatusIndication.Visible = false;

							if ((toneStatusInd & (int)bkToneStatuses.ToneClaculationRunning) == (int)bkToneStatuses.ToneClaculationRunning)
							{
								viewerStatusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
								viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
							}
						}
						
						if (PageController.CurrentPageController.CurrentViewController.Name == "Calibration")
							viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
					}
					else if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						// Building acoustics slots 1 to 4 are the relation selectors; a change in
						// any one of them rewrites the selector text.
						viewerStatusPanel.RelationSelector.Text = LocalSourceReceiverName(params_.Text());
					}
					else if (viewerStatusPanel.Type == "SoundIntensity")
					{
						// The grid cursor packs the row and column into one integer. The labels
						// show them 1-based: row 0, column 2 gives "R1" and "C3". Other handlers
						// read these label texts back as indices.
						int rowIndex;
						int colIndex;
						UnpackInteger(params_.ValueInt32, out rowIndex, out colIndex);
						viewerStatusPanel.RowLabel.Text = "R" + (rowIndex+1).ToString();
						viewerStatusPanel.ColLabel.Text = "C" + (colIndex+1).ToString();
					}
					break;
				case (2):
					if (viewerStatusPanel.Type == "Logging")
					{
						// Logging: the overload button is visible only while the persistent
						// overload flag is true.
						viewerStatusPanel.overloadButton.Visible = (params_.ValueBoolean);
					}
					else if (viewerStatusPanel.Type == "ReverberationTime")
					{
						// Reverberation time: an undefined relation status shows a red relation
						// smiley and stores 0. Otherwise the combined status word is stored for
						// the click handler and turned into a smiley category by EvaluateRTStatus.
						if (params_ != null)
						{
							if (params_.Undefined)
							{
								relStatus = 0;
								viewerStatusPanel.RelationSmiley.SetSmiley(CppExternal.StatusCategory.red, false);
							}
							else
							{
								relStatus = TotalStatus(params_);
								CppExternal.StatusCategory status;
								status = EvaluateRTStatus(relStatus);
								viewerStatusPanel.RelationSmiley.SetSmiley(status, false);
							}
						}
					}
					else if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						viewerStatusPanel.RelationSelector.Text = LocalSourceReceiverName(params_.Text());
					}
					break;
				case (3):
					// Reverberation time slot 3 drives the project smiley in the same way, from
					// the room-average status.
					if (viewerStatusPanel.Type == "ReverberationTime")
					{
						if (params_ != null)
						{
							if (params_.Undefined)
							{
								projStatus = 0;
								viewerStatusPanel.ProjectSmiley.SetSmiley(CppExternal.StatusCategory.red, false);
							}
							else
							{
								projStatus = TotalStatus(params_);
								CppExternal.StatusCategory status;
								status = EvaluateRTStatus(projStatus);
								viewerStatusPanel.ProjectSmiley.SetSmiley(status, false);

							}
						}
					}
					else if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						viewerStatusPanel.RelationSelector.Text = LocalSourceReceiverName(params_.Text());
					}
					break;
				case (4):
					if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						viewerStatusPanel.RelationSelector.Text = LocalSourceReceiverName(params_.Text());
					}
					break;
				case (5):
					// Building acoustics slot 5: the reduction spectrum status drives the project
					// smiley with the same rules as the reverberation time smileys.
					if (viewerStatusPanel.Type == "BuildingAcoustics")
					{
						if (params_ != null)
						{
							if (params_.Undefined)
							{
								projStatus = 0;
								viewerStatusPanel.ProjectSmiley.SetSmiley(CppExternal.StatusCategory.red, false);
							}
							else
							{
								projStatus = TotalStatus(params_);
								CppExternal.StatusCategory status;
								status = EvaluateRTStatus(projStatus);
								viewerStatusPanel.ProjectSmiley.SetSmiley(status, false);
							}
						}
					}
					break;
				// Building acoustics slots 6 and 7 write the standard and task into the title
				// panel; restoreOrgStandardText puts back the texts saved before the project was
				// loaded.
				case (6):
					// BA standard
					if ((viewerStatusPanel.Type == "BuildingAcoustics") && (!params_.Undefined))
					{
						string buildingAcousticsStandard  = params_.Text();
						this.form.TitlePanel.StandardText = buildingAcousticsStandard.ToString();
					}
					break;
				case (7):
					// BA task
					if ((viewerStatusPanel.Type == "BuildingAcoustics") && (!params_.Undefined))
					{
						string buildingAcousticsTask  = params_.Text();
						this.form.TitlePanel.TaskText = buildingAcousticsTask.ToString();
					}
					break;
			}
		}

		/// <summary>
		/// Disposes once, guarded by the disposed flag. The base Dispose runs in the finally block
		/// even if the cleanup here throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		
			if (!disposed)
			{
				try
				{
					// Holds the instance's monitor so the cleanup does not overlap other code that
					// locks on this object.
					lock(this)
					{
						if (disposing)
						{
							Enter -= new EnterPageHandler(EnterViewerPage);
							Exit -= new EventHandler(ExitViewerPage);
							form.ShutDown -= new EventHandler(form_ShutDown); 

							// Releases the project lock still held when the page is disposed.
							if (lockObject != null)	lockObject.Unlock();
							
							if (collectionValuePanelSLM != null)
							{
								collectionValuePanelSLM.Dispose();
								collectionValuePanelSLM = null;
							}
							if (collectionLargeValuePanelSLM != null)
							{
								collectionLargeValuePanelSLM.Dispose();
								collectionLargeValuePanelSLM = null;
							}
							if (collectionValuePanelCPB != null)
							{
								collectionValuePanelCPB.Dispose();
								collectionValuePanelCPB = null;
							}
							if (CPBcollection != null)
							{
								CPBcollection.Dispose();
								CPBcollection = null;
							}
							if (collectionValuePanelFFT != null)
							{
								collectionValuePanelFFT.Dispose();
								collectionValuePanelFFT = null;
							}
							if (FFTcollection != null)
							{
								FFTcollection.Dispose();
								FFTcollection = null;
							}
							if (collectionValuePanelRT != null)
							{
								collectionValuePanelRT.Dispose();
								collectionValuePanelRT = null;
							}
							if (collectionValuePanelSI != null)
							{
								collectionValuePanelSI.Dispose();
								collectionValuePanelSI = null;
							}
							((DynamicForm) parent).CppControls.Remove(viewerStatusPanel);
							viewerStatusPanel.annotationButton.Click -= new EventHandler(annotationButton_Click);
							viewerStatusPanel.NextButtonClick -= new EventHandler(nextButton_Click);
							viewerStatusPanel.PreviousButtonClick -= new EventHandler(previousButton_Click);
							viewerStatusPanel.SmileyToneStatusIndication.Click -= new System.EventHandler(this.ToneStatusIndication_Click);
							viewerStatusPanel.Dispose();
							viewerStatusPanel = null;
							// Title-panel and tab handlers are removed here too, since the page
							// may be disposed while it is entered.
							form.TitlePanel.StandardLabel.Click -= new EventHandler(StandardLabel_Click);
							form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
							currentModel = null;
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
		/// Showing or hiding the page shows or hides the shared status panel with it.
		/// </summary>
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}

			set
			{
				base.Visible = value;
				viewerStatusPanel.Visible = value;
			}
		}

		//**********************************************************
		// Preference access methods
		//**********************************************************

		private PreViewerPreferences Preferences
		{
			// Each read fetches the preferences again from the current user; CreateParameterGroups
			// keeps the result in myPreViewer, and SavePreferences writes it back through the
			// setter.
			get
			{
				PreViewerPreferences preferences;
				measurementModel.CurrentUser.Preferences.GetPreviewerPreferences(out preferences);
				return preferences;
			}
			set
			{
				measurementModel.CurrentUser.Preferences.SetPreviewerPreferences(value);
			}
		}

		//**********************************************************
		// Create parameter groups according to the
		// project model
		//**********************************************************

		private void CreateParameterGroups()
		{
            // Builds parameterGroups, the grouped parameter lists offered by value-panel
            // selectors, and the per-kind value-panel collections and graph lists, all from
            // currentModel. The kind flags set in InvokeModelLoaded pick the branches. Logging and
            // basic/CPB projects run the SLM branch, and CPB appends to the selection list that
            // branch created.
            this.parameterGroupsLargePanel = new ArrayList();
			UserInterfaceParameterCollection tempcollectionValuePanelFFT;
			ParameterSelection colVLPanelSelection;

			// Number of output parameters; both the grouping loop and the spectrum filters walk
			// all of them.
			int size = currentModel.OutputParameters.Count;


			// Non-FFT projects get one collection per parameter group found among the output
			// parameters.
			if (!this.projectIsFFT)
			{
				this.parameterGroups = new ArrayList();

				 for (int i = 0; i < size; i++)
				 {
					 IParameter param = this.currentModel.OutputParameters[i];
					 // Only parameters whose UserObject is a UserObject are grouped; TimeRemaining
					 // is always left out.
					 if (param.UserObject != null && param.UserObject is UserObject && param.Name != "TimeRemaining")
					 {
						 EParameterGroup group = ((UserObject) param.UserObject).ParameterGroup;
						 bool added = false;
						 // Housekeeping groups and None are excluded from grouping.
						 bool inGroup = ( group != EParameterGroup.HouseKeeping ) && ( group != EParameterGroup.HouseKeepingProfile )
							 && ( group != EParameterGroup.None ) && ( group != (EParameterGroup.HouseKeepingResult | EParameterGroup.HouseKeepingResult));
						 // Logging projects keep groups whose masked value equals ProfileMask;
						 // other projects keep those equal to TotalMask.
						 bool groupLogging = projectIsLogging ?
							 (((int)group & (int)EParameterGroup.Mask) == ((int)EParameterGroup.ProfileMask)) :
							 (((int)group & (int)EParameterGroup.Mask) == ((int)EParameterGroup.TotalMask));
						 
						 if (inGroup)
						 {
							 if (groupLogging) // Logging
							 {
								 EDisplayType type = ((UserObject) param.UserObject).DisplayType;
								 // Only the BroadBandSlow, BroadBandFast and Weather display types
								 // are grouped.
								 if (type == EDisplayType.BroadBandSlow || type == EDisplayType.BroadBandFast || type == EDisplayType.Weather)
								 {
									 // An existing collection is matched by its LocalName,
									 // "GUI.ParameterGroups." plus the group name, so each group
									 // appears at most once.
									 for (int j = this.parameterGroups.Count, k = 0; k < j; k++)
									 {
										 UserInterfaceParameterCollection collection = 
											 (UserInterfaceParameterCollection) parameterGroups[k];
										 if ("GUI.ParameterGroups." + group.ToString() == collection.LocalName)
										 {
											 collection.Add(param);
											 added = true;
											 break;
										 }
									 }
									 // A new group collection is named by localizing that key and
									 // goes into both group lists, which is why both lists hold
									 // the same collections.
									 if (!added)
									 {
										 UserInterfaceParameterCollection collection = 
											 new UserInterfaceParameterCollection(currentModel);
										 collection.LocalName = "GUI.ParameterGroups." + group.ToString();
										 collection.Name = currentModel.Localization.GetString(collection.LocalName);
										 collection.Add(param);
										 this.parameterGroups.Add(collection);

										 this.parameterGroupsLargePanel.Add(collection);
									 }
								 }
							 }
						 }
					 }
				 }
				 // Preferences are loaded here for every non-FFT kind, so the SLM, RT and SI
				 // branches below can read myPreViewer.
				 this.myPreViewer = this.Preferences;
			}

			// FFT projects get fixed groups in a set order: general, frequency, measured,
			// broadband, special, weather, tone.
			if (projectIsFFT)
			{
				this.parameterGroups = new ArrayList();
				
				AddGeneralParameters();
				AddFrequencyParameters();
				AddMeasuredParameters();
				AddBroadBandParameters();
				AddSpecialParameters();
				AddWeatherParameters();
				AddToneParameters(); 
				
				// ValuePanel
				this.myPreViewer = this.Preferences;
				// The four recent FFT value-panel parameters come from preferences. The suffix
				// call leaves names unchanged here, because an FFT project is never flagged as
				// logging.
				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionFFT";
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListFFT[0])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListFFT[1])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListFFT[2])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListFFT[3])));
				this.selectionCollections = new ArrayList();
				// Ties the recent list to the groups as the single selection entry for the FFT
				// value panel.
				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroups, this.currentModel);
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionValuePanelFFT = tempcollectionValuePanelFFT;

				// FFT Graph
				IParameter parameter;
				// FFT graph choices are all output parameters with at least one descriptor, a
				// constant-bandwidth axis descriptor, and no "Proc_TW" in their name.
				FFTcollection = new UserInterfaceParameterCollection(currentModel);
				FFTcollection.Name = "FFT Spectrum parameters";
				
				for (int i = 0; i < size; i++)
				{
					parameter = currentModel.OutputParameters[i];
					if (parameter.Descriptors != null)	// Is it a spectrum parameter
					{
						if (parameter.Descriptors.Count != 0 && (parameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType] != null) && 
							(!parameter.Name.Contains("Proc_TW")))
						{
							FFTcollection.Add(parameter);
						}
					}
				}
			}

			// Basic and logging projects get two selections: index 0 pairs the five small-panel
			// recents with parameterGroups, and index 1 pairs the five large-panel recents with
			// parameterGroupsLargePanel.
			if (this.projectIsSLM)
			{
				// ValuePanel for small panel
				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionSLM";
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListSLM[0])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListSLM[1])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListSLM[2])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListSLM[3])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListSLM[4])));
				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroups, this.currentModel);
				this.selectionCollections = new ArrayList();
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionValuePanelSLM = tempcollectionValuePanelFFT;

				// ValuePanel for large panel
				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionSLMLarge";
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelLargeRecentListSLM[0])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelLargeRecentListSLM[1])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelLargeRecentListSLM[2])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelLargeRecentListSLM[3])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelLargeRecentListSLM[4])));
				// The large-panel selection draws only on the group list built for the large
				// panel.
				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroupsLargePanel, this.currentModel);
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionLargeValuePanelSLM = tempcollectionValuePanelFFT;
			}

			// CPB is only chosen in the basic branch, which leaves projectIsSLM true, so the SLM
			// selections already exist and the CPB selection is appended after them.
			if (projectIsCPB)
			{
				this.myPreViewer = this.Preferences;

				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionCPB";
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListCPB[0])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListCPB[1])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListCPB[2])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListCPB[3])));
				tempcollectionValuePanelFFT.Add(GetParameter(AddResultNameSuffix(myPreViewer.valuePanelRecentListCPB[4])));
				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroups, this.currentModel);
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionValuePanelCPB = tempcollectionValuePanelFFT;

				// CPB graph choices are CPBSlow parameters whose group passes the same total or
				// profile mask test as above.
				CPBcollection = new UserInterfaceParameterCollection(currentModel);
				CPBcollection.Name = "Spectrum parameters";
				for (int i = 0; i < size; i++)
				{
					IParameter param = this.currentModel.OutputParameters[i];
					if ((param.UserObject != null) && (param.UserObject is UserObject))
					{
						EDisplayType type = ((UserObject)param.UserObject).DisplayType;
						if (type == EDisplayType.CPBSlow)
						{
							EParameterGroup group = ((UserObject)param.UserObject).ParameterGroup;
							bool groupLogging = projectIsLogging ?
								(((int)group & (int)EParameterGroup.Mask) == ((int)EParameterGroup.ProfileMask)) :
								(((int)group & (int)EParameterGroup.Mask) == ((int)EParameterGroup.TotalMask));
							if (groupLogging)
							{
								CPBcollection.Add(param);
							}
						}
					}
				}
				
			}

			// Reverberation time names are used without the result suffix, because an RT project
			// is never flagged as logging.
			if (projectIsRT)
			{
				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionRT";
				tempcollectionValuePanelFFT.Add(GetParameter(myPreViewer.valuePanelRecentListRT[0]));
				tempcollectionValuePanelFFT.Add(GetParameter(myPreViewer.valuePanelRecentListRT[1]));
				tempcollectionValuePanelFFT.Add(GetParameter(myPreViewer.valuePanelRecentListRT[2]));
				tempcollectionValuePanelFFT.Add(GetParameter(myPreViewer.valuePanelRecentListRT[3]));
				tempcollectionValuePanelFFT.Add(GetParameter(myPreViewer.valuePanelRecentListRT[4]));

				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroups, this.currentModel);
				this.selectionCollections = new ArrayList();
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionValuePanelRT = tempcollectionValuePanelFFT;

			}

			// Sound intensity uses a fixed list of eight parameters instead of preferences.
			if ( this.projectIsSI)
			{
				tempcollectionValuePanelFFT = new UserInterfaceParameterCollection(currentModel);
				tempcollectionValuePanelFFT.Name = "ViewerCollectionSI";
				tempcollectionValuePanelFFT.Add(GetParameter("SoundPowerAllLAeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("SoundPowerAllLZeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("PressureAllLAeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("PressureAllLZeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("IntensityAllLAeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("IntensityAllLZeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("PIIndexAllLAeq"));
				tempcollectionValuePanelFFT.Add(GetParameter("PIIndexAllLZeq"));

				colVLPanelSelection = new ParameterSelection(tempcollectionValuePanelFFT, parameterGroups, this.currentModel);
				this.selectionCollections = new ArrayList();
				this.selectionCollections.Add(colVLPanelSelection);
				this.collectionValuePanelSI = tempcollectionValuePanelFFT;


			}

		}

		/// <summary>
		/// Adds a "measured parameters" group to parameterGroups. Like the other Add… methods, it
		/// wraps each named parameter in its own one-item collection named by localizing the
		/// parameter's name, and nests those in one parent collection with a localized heading.
		/// </summary>
		private void AddMeasuredParameters()
		{
			IParameter parameter;

			// Parent collection for the group; each child collection holds exactly one parameter.
			UserInterfaceParameterCollection pcollectionParams = new UserInterfaceParameterCollection(currentModel);
			pcollectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.MeasuredParameters");
			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);

			parameter = GetParameter("TOTAL_FFT");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("TOTAL_MAX");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("TOTAL_REF");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Proc_IRPM");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Proc_LRPM");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			this.parameterGroups.Add(pcollectionParams);
		}

		/// <summary>
		/// Adds the FFT frequency settings group (lines, span, centre frequency, record length,
		/// noise bandwidth, window, tolerance window) to parameterGroups.
		/// </summary>
		private void AddFrequencyParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection collectionParams = new UserInterfaceParameterCollection(currentModel);
			collectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.FrequencySettings");

			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);
			
			parameter = GetParameter("Lines");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Span");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("CentreFrequency");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("RecordLengthDisplay");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("NoiseBandwidthDisplay");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindowType");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("ToleranceWindow");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			this.parameterGroups.Add(collectionParams);
		}

		/// <summary>
		/// Adds the FFT broadband special group of three parameters to parameterGroups.
		/// </summary>
		private void AddSpecialParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection collectionParams = new UserInterfaceParameterCollection(currentModel);
			collectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.BroadbandSpecial");

			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LAFTeq");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LACIeq");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LCZIeq");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			this.parameterGroups.Add(collectionParams);
		}

		/// <summary>
		/// Adds the FFT general group: average number and time, elapsed time, start and stop times
		/// and OLpct.
		/// </summary>
		private void AddGeneralParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection collectionParams = new UserInterfaceParameterCollection(currentModel);
			collectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.General");

			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("CurrentAverageNumber");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("CurrentAverageTime");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("ElapsedTime");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("StartDateTime");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("StopDateTime");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("OLpct");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			collectionParams.Add(collection);

			this.parameterGroups.Add(collectionParams);
		}

		/// <summary>
		/// Adds the FFT broadband group of seven parameters to parameterGroups.
		/// </summary>
		private void AddBroadBandParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection pcollectionParams = new UserInterfaceParameterCollection(currentModel);
			pcollectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.BroadBandParameters");
			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);
			
			parameter = GetParameter("LACeq");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LCZeq");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LACZpeak");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LACFmax");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LCZFmax");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LACFmin");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("LCZFmin");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			this.parameterGroups.Add(pcollectionParams);
		}

		/// <summary>
		/// Adds the weather group (wind direction and speed, temperature, humidity, pressure, rain
		/// gauge) under the same localized heading key the non-FFT grouping uses for weather.
		/// </summary>
		private void AddWeatherParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection pcollectionParams = new UserInterfaceParameterCollection(currentModel);
			pcollectionParams.Name = model.Localization.GetString("GUI.ParameterGroups.Weather");
			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);

			parameter = GetParameter("WindDirectionAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindDirectionMin");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindDirectionMax");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindSpeedAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindSpeedMin");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("WindSpeedMax");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("TemperatureAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("HumidityAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("PressureAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("RainGaugeAverage");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			this.parameterGroups.Add(pcollectionParams);
		}

		/// <summary>
		/// Adds the tone assessment group of eight parameters; it is the last FFT group added.
		/// </summary>
		private void AddToneParameters()
		{
			IParameter parameter;

			UserInterfaceParameterCollection pcollectionParams = new UserInterfaceParameterCollection(currentModel);
			pcollectionParams.Name = model.Localization.GetString("GUI.FFTAnalyzer.ToneParameters");
			UserInterfaceParameterCollection collection = new UserInterfaceParameterCollection(currentModel);

			parameter = GetParameter("Adjustment");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Lta");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Lpn");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Lpti");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("SCB-ECB");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
				
			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("CFCB");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("Lpt");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);

			collection = new UserInterfaceParameterCollection(currentModel);
			parameter = GetParameter("ToneStandard");
			collection.Name = model.Localization.GetString(parameter.Name);
			collection.Add(parameter);
			pcollectionParams.Add(collection);
			
			this.parameterGroups.Add(pcollectionParams);
		}

		//**********************************************************
		// Command handlers
		//**********************************************************

		private void LoadModel()
		{
			// Status handlers on the old model's parameters are removed before the load is queued.
			// ViewProjectCommand loads the project, and ModelLoaded is its completion callback.
			RemoveEventHandlers();
			form.Dispatcher.PutCommand("ViewProjectCommand", null, true, true, project, new CommandDispatcher.CommandDelegate(ModelLoaded), null, null, null, null, int.MinValue, int.MinValue);
		}

		/// <summary>
		/// Control.Invoke runs InvokeModelLoaded on the form's UI thread and waits for it to
		/// finish.
		/// </summary>
		private void ModelLoaded()
		{
			((System.Windows.Forms.Control) this.form).Invoke(new EventHandler(InvokeModelLoaded));
		}

		/// <summary>
		/// Gives the model parameter name for a stored preference name. Logging projects add
		/// "-Result"; TimeRemaining and the no-parameter name are returned unchanged. Example: "X"
		/// gives "X-Result" when logging and "X" otherwise.
		/// </summary>
		private string AddResultNameSuffix(string parameter)
		{
			if (parameter == "TimeRemaining" || parameter == noParameterName)
				return parameter;
			return projectIsLogging ? parameter + ResultNameSuffix : parameter;
		}

		/// <summary>
		/// Cuts the name at the first "-Result" occurrence, so "X-Result" gives "X"; names without
		/// it are returned unchanged.
		/// </summary>
		private string RemoveResultNameSuffix(string parameter)
		{
            int pos = parameter.IndexOf(ResultNameSuffix);
			return pos != -1 ? parameter.Substring(0, pos) : parameter;
		}

		//**********************************************************
		// Event handlers
		//**********************************************************

		private void InvokeModelLoaded(object o, EventArgs e)
		{
			// Rebuilds the page for the project just loaded. It leaves and disposes the old views,
			// takes the new view model, works out the project kind, chooses the watched status
			// parameters, builds groups and views, selects a tab, and updates the status panel.
			// The current view gets OnExit before it is disposed.
			if (viewList.Count > 0)
				((ViewController) viewList[currentView]).OnExit();

			DisposeViews();

			// From here model and currentModel both refer to the loaded project until
			// ExitViewerPage sets model back.
			model = measurementModel.CurrentViewModel;
			currentModel = model;

			// Every kind flag is reset, with SLM as the default. Specific templates clear it,
			// while basic/CPB and logging projects keep it.
			projectIsSLM = true;
			projectIsRT = false;
			projectIsFFT = false;
			projectIsLogging = false;
			projectIsCPB = false;
			projectIsBA = false;
			projectIsSI = false;
			// Captured before any building-acoustics status update can overwrite the title texts.
			saveOrgStandardText();
			
			// Logging is tested before the template type name, so a logging template is always
			// treated as logging. Its four slots are the result selector, time cursor, overload
			// and logging time setting; UpdateValue has no case for slot 3.
			if (IsLoggingTemplate(currentModel))
			{
				projectIsLogging = true;
				viewerStatusPanel.Type = "Logging";
				parameterNames = new string[4];
				parameters = new IParameter[4];
				parameterNames[0] = "ResultSelector";
				parameterNames[1] = "CurrentLoggingTime-Result";
				parameterNames[2] = "PersistentOverload-Result";
				parameterNames[3] = "CurrentLoggingTime-Set";

				// Logging-only status handlers; RemoveEventHandlers removes them before the next
				// load.
				viewerStatusPanel.SampleLabel.Click += new EventHandler(SampleLabel_Click);
				viewerStatusPanel.NextLoggingButton.Click += new EventHandler(NextLoggingButton_Click);
				viewerStatusPanel.PreviousLoggingButton.Click += new EventHandler(PreviousLoggingButton_Click);															 
				viewerStatusPanel.TimeCursorLabel.Click += new EventHandler(TimeCursorLabel_Click);	

			}
			else
			{
				switch (currentModel.TemplateModel.TemplateTypeName)
				{
					// FFT watches the tone detected flag and the tone status bits.
					case "FFT":
						projectIsFFT = true;
						projectIsSLM = false;
						parameterNames = null;
						parameterNames = new string[2];
						parameters = new IParameter[2];
						parameterNames[0] = "IsToneDetected";
						parameterNames[1] = "ToneStatusIndicator";
						viewerStatusPanel.Type = "BasicFFT";
						break;
					// The two status parameter names are built from the current
					// SelectedRTParameter value with "Room" removed; UpdateValue slot 1 rebuilds
					// them when that value changes.
					case "RT":
						projectIsRT = true;
						projectIsSLM = false;
						viewerStatusPanel.Type = "ReverberationTime";
						parameterNames = new string[4];
						parameters = new IParameter[4];
						parameterNames[0] = "RelationSelector";
						parameterNames[1] = "SelectedRTParameter";
						string param = GetParameter(parameterNames[1]).ValueString;
						parameterNames[2] = param.Replace("Room","") + "Status";
						parameterNames[3] = param.Replace("Room","") + "RoomAverageStatus";

						viewerStatusPanel.NextRelationButton.Click += new EventHandler(NextRelationButton_Click);
						viewerStatusPanel.PreviousRelationButton.Click += new EventHandler(PreviousRelationButton_Click);															 
						viewerStatusPanel.RelationSelector.Click += new EventHandler(RelationSelector_Click);

						viewerStatusPanel.ProjectSmiley.Click += new EventHandler(ProjectSmiley_Click);
						viewerStatusPanel.RelationSmiley.Click += new EventHandler(RelationSmiley_Click);
						
						break;
					// Both single and dual-channel building acoustics templates use the same eight
					// slots; slots 6 and 7 feed the title panel.
					case "BA":
					case "DUALCHBA":
						projectIsBA	= true;
						projectIsSLM = false;
						viewerStatusPanel.Type = "BuildingAcoustics";
						parameterNames = new string[8];
						parameters = new IParameter[8];
						parameterNames[0] = "BAFunction";
						parameterNames[1] = "RelationSelectorL1";
						parameterNames[2] = "RelationSelectorL2";
						parameterNames[3] = "RelationSelectorB2";
						parameterNames[4] = "RelationSelectorT2";
						parameterNames[5] = "ReductionSpectrumStatus";
						parameterNames[6] = "BAStandard";
						parameterNames[7] = "BATask";

						viewerStatusPanel.NextRelationButton.Click += new EventHandler(NextRelationButton_Click);
						viewerStatusPanel.PreviousRelationButton.Click += new EventHandler(PreviousRelationButton_Click);															 
						viewerStatusPanel.RelationSelector.Click += new EventHandler(RelationSelector_Click);
						viewerStatusPanel.FunctionLabel.Click += new EventHandler(FunctionLabel_Click);																											  
						viewerStatusPanel.ProjectSmiley.Click += new EventHandler(ProjectSmiley_Click);

						break;
					// Sound intensity fixes the calibration graph parameters before its views are
					// built, and reuses the relation buttons as segment stepping buttons.
					case "SI":
						projectIsSI = true;
						projectIsSLM = false;
						this.model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = "SoundPowerAllCPBLAeq";
						this.model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = "PIIndexAllCPBLeq";
						viewerStatusPanel.Type = "SoundIntensity";
						parameterNames = new string[2];
						parameters = new IParameter[2];
						parameterNames[0] = "SurfaceNames";
						parameterNames[1] = "GridCursor";
						viewerStatusPanel.NextRelationButton.Click += new EventHandler(NextSegmentButton_Click);
						viewerStatusPanel.PreviousRelationButton.Click += new EventHandler(PreviousSegmentButton_Click);															 
						viewerStatusPanel.RowLabel.Click += new EventHandler(RowLabel_Click);
						viewerStatusPanel.ColLabel.Click += new EventHandler(ColLabel_Click);	
						viewerStatusPanel.SurfaceNameLabel.Click += new EventHandler(SurfaceNameLabel_Click);	

						viewerStatusPanel.ProjectSmiley.Click += new EventHandler(ProjectSmiley_Click);
						break;
					// Any other template is basic; it is CPB when IsCPBTemplate says so, and it
					// has no watched parameter names.
					default:
						projectIsCPB = IsCPBTemplate(currentModel);
						parameterNames = null;
						viewerStatusPanel.Type = "Basic";
						break;
				}
			}

			// Source/receiver prefixes are loaded for the kinds whose status panel shows relation
			// names.
			if (projectIsBA || projectIsRT)
				GetSourceReceiverPrefixes(model.Localization);
			
			// Binds the title panel's standard label click only for building acoustics.
			AdjustTitlePanel(true, projectIsBA);
			CreateParameterGroups();

			// tempString is the channel name appended to per-channel system parameter names.
			// Channel 1 and both channels give the Ch1 name, channel 2 the Ch2 name, and any other
			// value an empty string.
			ChannelUsed myChannelUsed;
			String tempString;
			myChannelUsed = (ChannelUsed) model.SetupParameters["ChannelUsed"].Value;
			tempString = "";
			switch (myChannelUsed)
			{
				case ChannelUsed.Channel1:
					tempString = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
					break;
				case ChannelUsed.Channel2:
					tempString = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);
					break;
				case ChannelUsed.BothChannels:
					tempString = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
					break;
			}


			// NoOfDecimals
			this.NoOfDecimals = 1;
			// Decimals default to 1 and are overridden by the NoOfDecimals system parameter when
			// it exists.
			IParameter sysParameter = this.measurementModel.SystemParameters["NoOfDecimals"];
			if (sysParameter != null)
				this.NoOfDecimals = sysParameter.ValueInt32;

			// Create Views
			ViewerBaseController viewController = null;
			IParameter vlPanelParameter = null;
			Controller controller = null;
			
			// The FFT view has a value panel as controller 0 and the spectrum graph as controller
			// 1.
			if (projectIsFFT)
			{
				viewController = CreateView(Views.FFTViewer);

				// ValuePanel
				vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamFFT[0]));
				controller = (Controller) viewController.Controllers[0];
				((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelFFT, 0, 13, vlPanelParameter, this.NoOfDecimals);
				// Graph
				vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.fftSpectrumParams[0]));
				IParameter param2 = GetParameter(AddResultNameSuffix(myPreViewer.fftSpectrumParams[1]));
				controller = (Controller) viewController.Controllers[1];
				// IsToneCursorSelected is set true only when the graph's tone cursor is selected,
				// the transducer on the used channel is a microphone, and tone assessment is on;
				// otherwise it is false and the tone smiley is hidden.
				if ((((FFTSpectrumController) controller).spectrum.IsToneCursorSelected && ((model.SystemParameters["TransducerFamily" + tempString].Value).ToString() == "Microphone") && (model.SetupParameters["ToneAssessmentStatus"].ValueBoolean)))
				{
					model.OutputParameters["IsToneCursorSelected"].ValueBoolean = true;

				}
				else
				{
					model.OutputParameters["IsToneCursorSelected"].ValueBoolean = false;
					viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
				}
				((FFTSpectrumController) controller).Initialize(this.currentModel, 0, 3, parameterGroups, FFTcollection, vlPanelParameter, param2, NoOfDecimals); 
				((FFTSpectrumController) controller).Cursor	= myPreViewer.fftCursorFrequency;

				// Set the updating first then switch the bool to false (so the views only are recalculated once)
				model.OutputParameters["SetXAxis"].SetValue(true);
				model.OutputParameters["SetYAxisParameters"].SetValue(true);
				model.OutputParameters["SetYAxisParameters"].SetValue(false);
			}
			else
			{
				// Basic projects get ten value panels: controller 0 is the large panel and
				// controllers 1–9 small panels, each filled from valuePanelParamsSLM at the same
				// index.
				if (projectIsSLM)
				{
					if (! projectIsLogging)
					{
						viewController = CreateView(Views.DataViewer);

						// ValuePanel
						vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsSLM[0]));
						controller = (Controller) viewController.Controllers[0];
						((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroupsLargePanel,this.selectionCollections, this.collectionLargeValuePanelSLM, 0, 3, vlPanelParameter, this.NoOfDecimals);

						for (int i = 1; i < 10; i++)
						{
							vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsSLM[i]));
							controller = (Controller) viewController.Controllers[i];
							((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelSLM, 0, 4+i, vlPanelParameter, this.NoOfDecimals);
						}
					}
					else
					{
						// Logging projects put the logging overview at controller 0, the large
						// panel at controller 1 and eight small panels at controllers 2–9, fed
						// from valuePanelParamsSLM 0–8; SavePreferences reads them back with the
						// same offset.
						viewController = CreateView(Views.LogDataViewer);

						vlPanelParameter = GetParameter("LoggingOverview");
						controller = (Controller) viewController.Controllers[0];
						((LoggingOverviewController) controller).Initialize(this.currentModel, 0, 3, vlPanelParameter);

						// ValuePanel
						vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsSLM[0]));
						controller = (Controller) viewController.Controllers[1];
						((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroupsLargePanel,this.selectionCollections, this.collectionLargeValuePanelSLM, 0, 4, vlPanelParameter, this.NoOfDecimals);

						for (int i = 1; i < 9; i++)
						{
							vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsSLM[i]));
							controller = (Controller) viewController.Controllers[i+1];
							((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelSLM, 0, 5+i, vlPanelParameter, this.NoOfDecimals);
						}
					}
				}					
				// A CPB project also has the SLM flag, so its CPB view comes after the data view
				// and sits at viewList index 1, the index SavePreferences uses.
				if (projectIsCPB)
				{
					viewController = CreateView(Views.CPBDataViewer);

					// ValuePanel
					vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsCPB[0]));
					controller = (Controller) viewController.Controllers[0];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelCPB, 0, 11, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsCPB[1]));
					controller = (Controller) viewController.Controllers[1];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelCPB, 0, 12, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.valuePanelParamsCPB[2]));
					controller = (Controller) viewController.Controllers[2];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelCPB, 0, 13, vlPanelParameter, this.NoOfDecimals);

					// Graph
					IParameter param2;

					controller = (Controller) viewController.Controllers[3];
					vlPanelParameter = GetParameter(AddResultNameSuffix(myPreViewer.spectrumParams[0]));
					param2 = GetParameter(AddResultNameSuffix(myPreViewer.spectrumParams[1]));
					((SpectrumController) controller).Initialize(this.currentModel, 0, 3, NoOfDecimals, parameterGroups, CPBcollection, vlPanelParameter, param2); 
					((SpectrumController) controller).Cursor	= myPreViewer.cursorFrequency;
					((SpectrumController) controller).Min		= myPreViewer.min;
					((SpectrumController) controller).Max		= myPreViewer.max;
				}
				// The RT graph's Max is set before Initialize and its Cursor after.
				if (projectIsRT)
				{
					viewController = CreateView(Views.RTDataViewer);
					
					// ValuePanel
					vlPanelParameter = GetParameter(myPreViewer.valuePanelParamsRT[0]);
					controller = (Controller) viewController.Controllers[0];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelRT, 0, 11, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter(myPreViewer.valuePanelParamsRT[1]);
					controller = (Controller) viewController.Controllers[1];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelRT, 0, 12, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter(myPreViewer.valuePanelParamsRT[2]);
					controller = (Controller) viewController.Controllers[2];
					((ValuePanelController) controller).Initialize(this.currentModel, this.parameterGroups,this.selectionCollections, this.collectionValuePanelRT, 0, 13, vlPanelParameter, this.NoOfDecimals);
					// Graph
					controller = (Controller) viewController.Controllers[3];
					((RTSpectrumController) controller).Max			= myPreViewer.maxRT;
					((RTSpectrumController) controller).Initialize(this.currentModel, 0, 3, NoOfDecimals, parameterGroups, selectionCollections, GetParameter(myPreViewer.spectrumParamsRT[0]), GetParameter(myPreViewer.spectrumParamsRT[1])); 
					((RTSpectrumController) controller).Cursor		= myPreViewer.cursorFrequencyRT;
				}
				if (projectIsBA)
				{
					viewController = CreateView(Views.BACalcViewer);

					controller = (Controller) viewController.Controllers[0];
					((BAResultValuePanelController) controller).Initialize(this.currentModel, 0, 11, NoOfDecimals);
					controller = (Controller) viewController.Controllers[1];
					((BAResultValuePanelController) controller).Initialize(this.currentModel, 0, 12, NoOfDecimals);
					controller = (Controller) viewController.Controllers[2];
					((BAResultValuePanelController) controller).Initialize(this.currentModel, 0, 13, NoOfDecimals);
					controller = (Controller) viewController.Controllers[3];
					((BAResultSpectrumController) controller).Initialize(this.currentModel, 0, 3, NoOfDecimals);

				}
				// Sound intensity value panels get null groups and selections, so their parameters
				// come only from the fixed SI collection.
				if (projectIsSI)
				{
					viewController = CreateView(Views.SIDataViewer);
					
					// ValuePanel
					vlPanelParameter = GetParameter("SoundPowerAllLAeq");
					controller = (Controller) viewController.Controllers[0];
					((ValuePanelController) controller).Initialize(this.currentModel, null, null,this.collectionValuePanelSI, 0, 11, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter("IntensityAllLAeq");
					controller = (Controller) viewController.Controllers[1];
					((ValuePanelController) controller).Initialize(this.currentModel, null, null,this.collectionValuePanelSI, 0, 12, vlPanelParameter, this.NoOfDecimals);
					vlPanelParameter = GetParameter("PIIndexAllLAeq");
					controller = (Controller) viewController.Controllers[2];
					((ValuePanelController) controller).Initialize(this.currentModel, null, null,this.collectionValuePanelSI, 0, 13, vlPanelParameter, this.NoOfDecimals);
					// Graph
					IParameter param2;

					controller = (Controller) viewController.Controllers[3];
					vlPanelParameter = GetParameter("SoundPowerAllCPBLAeq");
					param2 = GetParameter("PIIndexAllCPBLeq");
					((SISpectrumController) controller).Initialize(this.currentModel, 0, 3, NoOfDecimals, null, null, vlPanelParameter, param2); 
					((SISpectrumController) controller).Cursor	= myPreViewer.cursorFrequency;
				}
			}

			// Calibration page:
			if (this.projectIsSI)
			{
				// A calibration view is always created last. Sound intensity uses per-segment
				// transducer output parameters; other kinds use the standard calibration view.
				viewController = CreateView(Views.SICalibrationViewer);
				String chanName1, chanName2;
				chanName1 = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
				chanName2 = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);
				//Transducer setup panel
				controller = (Controller) viewController.Controllers[0];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentTransducer1PressureCalibrationTime"];
				((SetupPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				//Tranducer sensitivity panel
				controller = (Controller) viewController.Controllers[1];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentTransducer1CalibrationSensitivity"];
				((SensitivityPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				//Transducer serial # panel
				controller = (Controller) viewController.Controllers[2];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentTransducer1Used"];
				((SetupPanelController)controller).Initialize(this.currentModel, vlPanelParameter);

				controller = (Controller) viewController.Controllers[3];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentTransducer2CalibrationSensitivity"];
				((SensitivityPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				controller = (Controller) viewController.Controllers[4];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentTransducer2Used"];
				((SetupPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				controller = (Controller) viewController.Controllers[5];
				vlPanelParameter = this.currentModel.OutputParameters["SegmentCalibrationTypeCh1"];
				((SetupPanelController)controller).Initialize(this.currentModel, vlPanelParameter);
				controller = (Controller) viewController.Controllers[6];
				vlPanelParameter = this.currentModel.OutputParameters["MaxInputLevel"];
				((SetupPanelController)controller).Initialize(this.currentModel, vlPanelParameter);
			}
			else
			{
				viewController = CreateView(Views.CalibrationViewer);
				// Reverberation time and building acoustics read calibration data from the
				// project's output parameters; other kinds read the per-channel system parameters
				// named with tempString.
				bool isRT_or_BA = projectIsRT || projectIsBA;
				//Transducer setup panel
				controller = (Controller) viewController.Controllers[0];
				vlPanelParameter = isRT_or_BA ? currentModel.OutputParameters["CalibrationTime"] :
					this.currentModel.SystemParameters["CalibrationTime" + tempString];
				((SetupPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				//Tranducer sensitivity panel
				controller = (Controller) viewController.Controllers[1];
				vlPanelParameter = isRT_or_BA ? currentModel.OutputParameters["CalibrationSensitivity"] :
					this.currentModel.SystemParameters["CalibrationSensitivity" + tempString];
				((SensitivityPanelController)controller).Initialize( this.currentModel, vlPanelParameter);
				//Transducer serial # panel
				controller = (Controller) viewController.Controllers[2];
				vlPanelParameter = isRT_or_BA ? currentModel.OutputParameters["TransducerSerialNo"] :
					this.currentModel.SystemParameters["TransducerFriendlyName" + tempString];
				((SetupPanelController)controller).Initialize(this.currentModel, vlPanelParameter);
				//Transducer Preamp panel
				controller = (Controller) viewController.Controllers[3];
				vlPanelParameter = isRT_or_BA ? currentModel.OutputParameters["TransducerPreampSerialNo"] :
					this.currentModel.SystemParameters["CalibrationType" + tempString];
				((SetupPanelController)controller).Initialize(this.currentModel, vlPanelParameter);
			}
			InitializeViewTabs();

			viewerStatusPanel.ProjectName = project.Name;
			// Kinds with watched status parameters connect them through LocalConnect; FFT connects
			// as well but falls under the basic branch, which also fills overload, start and
			// elapsed times.
			if (projectIsLogging || projectIsRT || projectIsBA || projectIsSI)
			{
				viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
				LocalConnect();
			}
			else
			{
				viewerStatusPanel.overloadButton.Visible = (GetParameter("PersistentOverload") != null && 
					GetParameter("PersistentOverload").ValueBoolean);
				IParameter paramTemp;
				paramTemp = GetParameter("StartDateTime");
				viewerStatusPanel.SaveTime = form.PreferencesParameters.DateTimeFormat.Format((DateTimeZone) paramTemp.Value,	false);
				paramTemp = GetParameter("ElapsedTime");
				viewerStatusPanel.ElapsedTime = paramTemp.Text();
				// Code 4 is the "no result" value and also what BelowLimit maps to below.
				viewerStatusPanel.PersistentLimitExceedence = (short) 4; // No Result
				if (projectIsFFT)
				{
					LocalConnect();

					// A missing tolerance parameter counts as BelowLimit. Codes sent to the status
					// panel: Passed 0, AboveLimit 1, BeyondLimits 2, None 3, BelowLimit 4.
					ToleranceResult result = GetParameter("Tolerance_Persistent_Exceedence") == null? 
						ToleranceResult.BelowLimit : (ToleranceResult) GetParameter("Tolerance_Persistent_Exceedence").Value;
					switch (result)
					{
						case ToleranceResult.Passed:
							viewerStatusPanel.PersistentLimitExceedence = (short)0;
							break;
						case ToleranceResult.AboveLimit:
							viewerStatusPanel.PersistentLimitExceedence = (short)1;
							break;
						case ToleranceResult.BeyondLimits:
							viewerStatusPanel.PersistentLimitExceedence = (short)2;
							break;
						case ToleranceResult.None:
							viewerStatusPanel.PersistentLimitExceedence = (short)3;
							break;
						case ToleranceResult.BelowLimit:
							viewerStatusPanel.PersistentLimitExceedence = (short)4;
							break;
					}
				}				
				else
				{
					viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
				}
			}

			// After next/previous, the pressed button becomes the active element in every new view
			// so repeated presses keep working, and the reference is then dropped.
			if (this.prevNextBotton != null)
			{
				for (int i = 0; i < this.viewList.Count; i++)
				{
					((ViewerBaseController) viewList[i]).activeElementManager.SetActive(this.prevNextBotton);
				}
				this.prevNextBotton = null;
			}

			// Hides the loading page that EnterViewerPage showed.
			if (form.LoadPage.Visible)
			{
				form.LoadPage.SendToBack();
				form.LoadPage.Visible = false;
			}
            // The annotation button appears only for projects with annotations or metadata.
            viewerStatusPanel.annotationButton.Visible = project.HasAnnotations || project.HasMetadata;
			viewerStatusPanel.BringToFront();
			viewerStatusPanel.Visible = true;

		}

		/// <summary>
		/// Pushes the remembered logging result selection, chooses which view to show, fills the
		/// tab panel with the view names and enters the chosen view.
		/// </summary>
		private void InitializeViewTabs()
		{
			
			bool enabled = false;

			// The remembered selection is written for logging projects unless it is Fast on a
			// template other than EnhancedLoggingCPB.
			if (this.projectIsLogging)
			{
				// used the first time the logging results are shown (before the ViewerLogDataController is initialised)
                if (this.currentModel.TemplateModel.TemplateTypeName == "EnhancedLoggingCPB" || this.resultSelector != OutputParameterGroupIndex.Fast)
                {
                    form.Dispatcher.PutParameter(GetParameter("ResultSelector"), this.resultSelector);
                }
			}

			int size = viewList.Count;
			String[] viewNames = new String[size];

			// Reselects the kind of view the user had open. Example: oldView "CPBDataViewer" with
			// an FFT project loaded finds no match, so tab 0 is shown and oldView becomes
			// "FFTViewer".
			this.currentView = this.ViewTabIndex(oldView);
			if (this.currentView == -1)
			{
				this.currentView = 0;
				this.oldView = ((ViewerBaseController) viewList[currentView]).Type;
			}

			for (int i = 0; i < size; i++)
			{
				viewNames[i] = ((ViewerBaseController) viewList[i]).Name;
			}
			form.ViewTabPanel.Initialize(viewNames, enabled);
			// Tabs are shown only when there is more than one view.
			form.ViewTabPanel.Visible = viewNames.Length > 1;
			form.ViewTabPanel.SelectedIndex = currentView;
			((ViewController) viewList[currentView]).OnEnter();
			// The return button is forced active only once per fresh page entry, not on each
			// project change.
			if (this.setReturnButtonActive)
			{
				((ViewerBaseController) viewList[currentView]).activeElementManager.ForceActive(form.TitlePanel.ReturnButton);
				this.setReturnButtonActive = false;
			}

		}

		/// <summary>
		/// Linear search of viewList by view Type; -1 when no view has that type.
		/// </summary>
		private int ViewTabIndex(String view)
		{
			for (int i = 0; i < viewList.Count; i++)
			{
				if ( ((ViewerBaseController) viewList[i]).Type == view)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Leaves the current view, remembers the tab panel's selected control as the new view's
		/// saved active element, then enters the new view.
		/// </summary>
		public override void SwitchView(int viewNumber)
		{
			((ViewController) viewList[currentView]).OnExit();
			currentView = viewNumber;
			((ViewController) viewList[currentView]).activeElementManager.savedActive = form.ViewTabPanel.SelectedControl;
			((ViewController) viewList[currentView]).OnEnter();
		}

		//Hook
		protected override void ViewTabPanel_Selected()
		{
			// Ignore this event is this page is not current.
			// This occurs otherwise when if there are more
			// data pagees and the annotation dialog is
			// opened.
			if ( PageController.CurrentPageController != this )
				return;
			
			// Handler for tab changes; ignored unless this page is current. For FFT the tone
			// smiley is shown on the "FFT Spectrum" view when the tone cursor is selected and
			// hidden on Calibration; other views leave it as it is.
			if (model.TemplateModel.TemplateTypeName == "FFT")
			{
				if ( (PageController.CurrentPageController.CurrentViewController.Name == "FFT Spectrum") && (model.OutputParameters["IsToneCursorSelected"].ValueBoolean))
				{
					viewerStatusPanel.SmileyToneStatusIndication.Visible = true;
				}
				else if ( PageController.CurrentPageController.CurrentViewController.Name == "Calibration")
				{
					viewerStatusPanel.SmileyToneStatusIndication.Visible = false;
				}
			}
            
			// Sound intensity shows the segment controls only on the Calibration view, refreshing
			// the surface name from slot 0.
			if (model.TemplateModel.TemplateTypeName == "SI")
			{
				if (PageController.CurrentPageController.CurrentViewController.Name == "Calibration")
				{
					viewerStatusPanel.SurfaceNameText = parameters[0].Text();
					viewerStatusPanel.SurfaceNameLabel.Visible = true;
					viewerStatusPanel.PreviousRelationButton.Visible = true;
					viewerStatusPanel.NextRelationButton.Visible = true;
					viewerStatusPanel.RowLabel.Visible = true;
					viewerStatusPanel.ColLabel.Visible = true;
				}
				else
				{
					viewerStatusPanel.SurfaceNameLabel.Visible = false;
					viewerStatusPanel.PreviousRelationButton.Visible = false;
					viewerStatusPanel.NextRelationButton.Visible = false;
					viewerStatusPanel.RowLabel.Visible = false;
					viewerStatusPanel.ColLabel.Visible = false;
				}
			}

			// The view switches only when the index really changed, but oldView is updated either
			// way.
			int index = form.ViewTabPanel.SelectedIndex;
			if (currentView != index)
			{
				SwitchView(index);
			}
			this.oldView = ((ViewerBaseController) viewList[currentView]).Type;
		}

		/// <summary>
		/// For building acoustics, the result view shows receiving room volume and partition area
		/// in the status panel and every other view hides them. With a unit the text is label,
		/// space, value and unit; without a unit the value follows the label directly.
		/// </summary>
		public void ModifyStatusPanelForView( String type )
		{
			if (this.projectIsBA)
			{
				if ( type == Views.BACalcViewer.ToString() )
				{
					String volume = string.Empty;
					String size = string.Empty;
					IParameter param = this.GetParameter("ReceivingRoomVolume");
					if (param.UnitOutput != null)
					{
						volume = model.Localization.GetString("GUI.BuildingAcoustics.ResultVolume") + " "  + param.Text() + param.UnitOutput.UnitText;
					}
					else
					{
						volume = model.Localization.GetString("GUI.BuildingAcoustics.ResultVolume") + param.Text();
					}
					param = this.GetParameter("PartitionArea");
					if (param.UnitOutput != null)
					{
						size = model.Localization.GetString("GUI.BuildingAcoustics.ResultPartitionSize") + " " + param.Text() + param.UnitOutput.UnitText;
					}
					else
					{
						size = model.Localization.GetString("GUI.BuildingAcoustics.ResultPartitionSize") + param.Text();
					}
					viewerStatusPanel.ShowPartitionData(volume, size);
				}
				else
				{
					viewerStatusPanel.HidePartitionData();
				}
			}
		}

		/// <summary>
		/// Runs on each page entry. It takes over the status area, shows the loading page, reads
		/// the project handed over in the entry arguments and starts the load. The status panel
		/// controller's handlers stay disconnected until ExitViewerPage reconnects them.
		/// </summary>
		private void EnterViewerPage(object sender, PageEnterArgs e)
		{

			this.applicationController.StatusPanelController.DisconnectEH();
			form.TitlePanel.ChangeApplicationPossible(false, false);
			viewerStatusPanel.Visible = false;
			form.LoadPage.Visible = true;		// Show waiting
			form.LoadPage.BringToFront();
			// Update paints the loading page at once, before the load starts.
			form.LoadPage.Update();

			// Coming back from another page keeps the current state and only saves FFT
			// preferences. A fresh entry resets the tab, result selector and return-button flag
			// and subscribes to tab selection, which ExitViewerPage removes again.
			if (e.BackPage)
			{
				if (projectIsFFT)
				{
					SavePreferences();
				}
			}
			else
			{
				currentView = 0;
				if (!this.singlePageMode)	// When returning to context control shall be titlepanel.returnbutton
					this.setReturnButtonActive = true;
				this.resultSelector = OutputParameterGroupIndex.Total;
				form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
			}

			this.singlePageMode = e.SinglePageMode;

			// Project to show..
			if (e is ViewerPageEnterArgs && ((ViewerPageEnterArgs) e).ViewerProject != null)
			{
				// The explorer controller is kept only when it was the previous page.
				if (PageController.PreviousPageController is ExplorerPageController)
				{
					this.explorerPageController = (ExplorerPageController) PageController.PreviousPageController;
				}

				// The project, its siblings and the lock the caller already took are all taken
				// from the entry arguments; the lock is released on exit or replaced during
				// navigation.
				this.openProject = ((ViewerPageEnterArgs) e).OpenProject;
				this.project = ((ViewerPageEnterArgs) e).ViewerProject;
				theProjects = project.ParentJob.Projects;
				this.lockObject = ((ViewerPageEnterArgs) e).lockObject;
			}

			// Single-page mode hides the status panel, the bottom panel buttons and the progress
			// indicator, and disables the bottom panel.
			if (singlePageMode)
			{
				form.TitlePanel.ChangeApplicationPossible(false, false);
				form.ViewTabPanel.Visible = viewList.Count > 1;
				form.StatusPanel.Visible = false;
				form.BottomPanel.MenuButton.Visible = false;
				form.BottomPanel.ContrastButton.Visible = false;
				form.BottomPanel.HelpButton.Visible = false;
				form.BottomPanel.BatteryButton.Visible = false;
				form.BottomPanel.TimeLabel.Visible = false;
				form.BottomPanel.Enabled = false;
				form.LoadPage.SendToBack();
				form.LoadPage.Visible = false;
				form.ProgressIndicator.Visible = false;
			}
			else
			{
				form.TitlePanel.ChangeApplicationPossible(false, false);
				form.StatusPanel.Visible = false;
			}

			form.ViewTabPanel.Visible = viewList.Count > 1;
			if (project != null)
			{
	            // In single-page mode the next button is made active in the current view before
	            // the load.
	            if ( singlePageMode )
	            {
	                ((ViewerBaseController) viewList[currentView]).activeElementManager.ForceActive(viewerStatusPanel.nextButton);
	            }
				LoadModel();
			}

			this.onViewerPage = true;
		}

		/// <summary>
		/// Copies the current choices from the live controllers and collections into myPreViewer
		/// and writes it to the user's preferences. It reads the views directly, so it must run
		/// before DisposeViews. Names are stored without the result suffix.
		/// </summary>
		private void SavePreferences()
		{
			ViewerBaseController valuePanelsController = null;

			if (projectIsFFT)
			{
				// The FFT view is first in viewList: controller 0 is its value panel and
				// controller 1 its spectrum graph.
				valuePanelsController = (ViewerBaseController) viewList[0];
				for (int i = 0; i < 4; i++)
				{
					myPreViewer.valuePanelRecentListFFT[i] = RemoveResultNameSuffix(this.collectionValuePanelFFT[i].Name);
				}

				// ValuePanelController
				myPreViewer.valuePanelParamFFT[0] = ((ValuePanelController)valuePanelsController.Controllers[0]).MainParameter.Name;

				// FFT Graph
				int index = 0;
				
				for (int j = 0; j < 2; j++)
				{
					IParameter parameter = ((FFTSpectrumController)valuePanelsController.Controllers[1]).MainParameter(j);

					// A graph slot with no parameter is stored as the localized "none" text.
					if ( parameter != null)
						myPreViewer.fftSpectrumParams[index++] = RemoveResultNameSuffix(parameter.Name);
					else
						myPreViewer.fftSpectrumParams[index++] = measurementModel.Localization.GetString("GUI.Graph.None");
				}
				myPreViewer.fftCursorFrequency = ((FFTSpectrumController)valuePanelsController.Controllers[1]).Cursor;
				
					// The tone smiley is stored as visible only when the tone cursor is selected
					// and the indicator is neither 0 nor 1.
					if (((model.OutputParameters["IsToneCursorSelected"].ValueBoolean) &&
						(model.OutputParameters["ToneStatusIndicator"].ValueInt16 != 0) &&
						(model.OutputParameters["ToneStatusIndicator"].ValueInt16 != 1))
						) 
						myPreViewer.fftToneSmileyVisibility[0] = "true";
					else
						myPreViewer.fftToneSmileyVisibility[0] = "false";
			}
			else 
			{
				if (projectIsSLM)
				{
					if (! projectIsLogging)
					{
						// Basic projects store five small-panel recents, five large-panel recents
						// and the ten panel parameters from controllers 0–9.
						valuePanelsController = (ViewerBaseController) viewList[0];

						for (int i = 0; i < 5; i++)
						{
							myPreViewer.valuePanelRecentListSLM[i] = RemoveResultNameSuffix(this.collectionValuePanelSLM[i].Name);
						}
						for (int i = 0; i < 5; i++)
						{
							myPreViewer.valuePanelLargeRecentListSLM[i] = RemoveResultNameSuffix(this.collectionLargeValuePanelSLM[i].Name);
						}
						for (int i = 0; i < 10; i++)
						{
							myPreViewer.valuePanelParamsSLM[i] = RemoveResultNameSuffix(((ValuePanelController) valuePanelsController.Controllers[i]).MainParameter.Name);
						}
					}
					else
					{
						// Logging projects read panel parameters from controllers 1–9, matching
						// the layout built in InvokeModelLoaded with the overview at controller 0.
						valuePanelsController = (ViewerBaseController) viewList[0];

						for (int i = 0; i < 5; i++)
						{
							myPreViewer.valuePanelRecentListSLM[i] = RemoveResultNameSuffix(this.collectionValuePanelSLM[i].Name);
						}
						for (int i = 0; i < 5; i++)
						{
							myPreViewer.valuePanelLargeRecentListSLM[i] = RemoveResultNameSuffix(this.collectionLargeValuePanelSLM[i].Name);
						}
						for (int i = 0; i < 9; i++)
						{
							myPreViewer.valuePanelParamsSLM[i] = RemoveResultNameSuffix(((ValuePanelController) valuePanelsController.Controllers[i+1]).MainParameter.Name);
						}
					}
				}
				if (projectIsCPB)
				{
					// The CPB view is second in viewList, after the data view.
					valuePanelsController = (ViewerBaseController) viewList[1];

					for (int i = 0; i < 5; i++)
					{
						myPreViewer.valuePanelRecentListCPB[i] = RemoveResultNameSuffix(this.collectionValuePanelCPB[i].Name);
					}

					// ValuePanel
					for (int i = 0; i < 3; i++)
					{
						myPreViewer.valuePanelParamsCPB[i] = RemoveResultNameSuffix(((ValuePanelController) valuePanelsController.Controllers[i]).MainParameter.Name);
					}

					// Graph
					for (int j = 0; j < 2; j++)
					{
						IParameter parameter = ((SpectrumController)valuePanelsController.Controllers[3]).MainParameter(j);

						if ( parameter != null)
							myPreViewer.spectrumParams[j] = RemoveResultNameSuffix(parameter.Name);
						else
							myPreViewer.spectrumParams[j] = measurementModel.Localization.GetString("GUI.Graph.None");
					}
					myPreViewer.cursorFrequency = ((SpectrumController)valuePanelsController.Controllers[3]).Cursor;
					myPreViewer.min = ((SpectrumController)valuePanelsController.Controllers[3]).Min;
					myPreViewer.max = ((SpectrumController)valuePanelsController.Controllers[3]).Max;
				}
				// Reverberation time names are stored as they are, since no suffix was added.
				if (projectIsRT)
				{
					valuePanelsController = (ViewerBaseController) viewList[0];
					for (int i = 0; i < 5; i++)
					{
						myPreViewer.valuePanelRecentListRT[i] = this.collectionValuePanelRT[i].Name;
					}
					// ValuePanel
					for (int i = 0; i < 3; i++)
					{
						myPreViewer.valuePanelParamsRT[i] = ((ValuePanelController) valuePanelsController.Controllers[i]).MainParameter.Name;
					}
					// Graph
					for (int j = 0; j < 2; j++)
					{
						IParameter parameter = ((BaseSpectrumController)valuePanelsController.Controllers[3]).MainParameter(j);
						if ( parameter != null)
							myPreViewer.spectrumParamsRT[j] = parameter.Name;
						else
							myPreViewer.spectrumParamsRT[j] = measurementModel.Localization.GetString("GUI.Graph.None");
					}
					myPreViewer.cursorFrequencyRT = ((BaseSpectrumController)valuePanelsController.Controllers[3]).Cursor;
					myPreViewer.maxRT = ((BaseSpectrumController)valuePanelsController.Controllers[3]).Max;
				}
			}
			// Written back for every kind, even when no branch above changed myPreViewer.
			Preferences = myPreViewer;

			// Remembers the logging result selection for InitializeViewTabs on the next load.
			if (projectIsLogging)
			{
				this.resultSelector = (OutputParameterGroupIndex) GetParameter("ResultSelector").Value;
			}
		}

		/// <summary>
		/// Leaves the page. Handlers are removed, preferences are saved while the views still
		/// exist, the view project is closed, every controller is disconnected, the lock is
		/// released, the title texts are restored, the views are disposed and the model goes back
		/// to the measurement model.
		/// </summary>
		private void ExitViewerPage(object sender, EventArgs e)
		{
			
			form.TitlePanel.StandardLabel.Click -= new EventHandler(StandardLabel_Click);
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(this.ViewTabPanel_Selected);
			this.applicationController.StatusPanelController.ConnectEH();
			this.SavePreferences();
			((ViewerBaseController) viewList[currentView]).OnExit();
			this.onViewerPage = false;
			currentView = 0;
			form.Dispatcher.PutCommand("CloseViewProjectCommand");
			for (int i = viewList.Count, j = 0; j < i; j++)
			{
				ViewerBaseController viewerController = (ViewerBaseController) viewList[j];
				for (int k = viewerController.Controllers.Count, m = 0; m < k; m++)
				{
					((Controller) viewerController.Controllers[m]).Disconnect();
				}
			}
			RemoveEventHandlers();

			if (lockObject != null) lockObject.Unlock();

			restoreOrgStandardText();
			DisposeViews();
			model = measurementModel;
		}

		/// <summary>
		/// Removes every kind-specific status handler whatever the current kind; removing a
		/// delegate that was never added has no effect. The watched parameters are disconnected
		/// first.
		/// </summary>
		private void RemoveEventHandlers()
		{
			LocalDisconnect();
			 viewerStatusPanel.SampleLabel.Click -= new EventHandler(SampleLabel_Click);
			 viewerStatusPanel.NextLoggingButton.Click -= new EventHandler(NextLoggingButton_Click);
			 viewerStatusPanel.PreviousLoggingButton.Click -= new EventHandler(PreviousLoggingButton_Click);															 
			 viewerStatusPanel.TimeCursorLabel.Click -= new EventHandler(TimeCursorLabel_Click);	
									 
			 viewerStatusPanel.NextRelationButton.Click -= new EventHandler(NextRelationButton_Click);
			 viewerStatusPanel.PreviousRelationButton.Click -= new EventHandler(PreviousRelationButton_Click);															 
			 viewerStatusPanel.RelationSelector.Click -= new EventHandler(RelationSelector_Click);
									 
			 viewerStatusPanel.ProjectSmiley.Click -= new EventHandler(ProjectSmiley_Click);
			 viewerStatusPanel.RelationSmiley.Click -= new EventHandler(RelationSmiley_Click);

			 viewerStatusPanel.FunctionLabel.Click -= new EventHandler(FunctionLabel_Click);											 

			 viewerStatusPanel.SurfaceNameLabel.Click -= new EventHandler(SurfaceNameLabel_Click);	
			 viewerStatusPanel.NextRelationButton.Click -= new EventHandler(NextSegmentButton_Click);
			 viewerStatusPanel.PreviousRelationButton.Click -= new EventHandler(PreviousSegmentButton_Click);															 
			 viewerStatusPanel.RowLabel.Click -= new EventHandler(RowLabel_Click);
			 viewerStatusPanel.ColLabel.Click -= new EventHandler(ColLabel_Click);	
		}

		//**********************************************************
		// Page xml parser method overrides and handler methods
		//**********************************************************

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			// Reads the "Viewer" element's children. A Type of any value other than "Standard" is
			// replaced by "Standard", and every other element is discarded.
			string element = xmlReader.Name;

			switch (element)
			{
				case "Type":
					xmlReader.Read();
					this.type = xmlReader.Value;
					if ( this.type != "Standard" )
					{
						type = "Standard";
						return;
					}
					break;
				default:
					DiscardTag(xmlReader, element);
					break;
			}
		}

		/// <summary>
		/// Writes the same Viewer/Type shape that ParseElement reads back.
		/// </summary>
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Viewer");		// Begin Viewer tag
			xmlTextWriter.WriteElementString("Type", this.type);
			xmlTextWriter.WriteEndElement();			//End Viewer tag.
		}

		/// <summary>
		/// Opens the annotations page for the current project in viewer mode without leaving this
		/// page; does nothing in single-page mode.
		/// </summary>
		private void annotationButton_Click(object sender, EventArgs e)
		{
			if ( !singlePageMode )
			{
				((CppControl)sender).IsActive = true;
				AnnotationPageEnterEventArgs enterArgs = new AnnotationPageEnterEventArgs();
				enterArgs.container = project;
				enterArgs.SinglePageMode = this.singlePageMode;
				enterArgs.ExitPreviousPage = false;
				enterArgs.ViewerMode = true;
				applicationController.EnterAnnotationsPage(enterArgs);
			}
				
		}

		/// <summary>
		/// Shows the measurement status panel for the current tone status bits. The sender must be
		/// a CppButton because of the casts.
		/// </summary>
		private void ToneStatusIndication_Click(object sender, System.EventArgs e)
		{
			((CppControl) sender).IsActive = true;

			IParameter toneStatusIndicator = this.model.OutputParameters["ToneStatusIndicator"];
			short toneStatusValue = toneStatusIndicator.ValueInt16;
			this.ShowMeasStatusPanel((CppControl)(CppButton) sender, (uint) toneStatusValue);

		}

		//**********************************************************
		// Page event handlers 
		//**********************************************************

		private void form_ShutDown(object sender, EventArgs e)
		{
			// Preferences are saved on shutdown only while the viewer page is entered.
			if (onViewerPage)
				SavePreferences();
		}

		/// <summary>
		/// Records the title panel's standard and task texts so restoreOrgStandardText can put them
		/// back.
		/// </summary>
		private void saveOrgStandardText()
		{
			this.BAStandardOrg = this.form.TitlePanel.StandardText;
			this.BATaskOrg = this.form.TitlePanel.TaskText;
		}

		private void restoreOrgStandardText()
		{
			this.form.TitlePanel.StandardText = this.BAStandardOrg;
			this.form.TitlePanel.TaskText = this.BATaskOrg;
		}

		/// <summary>
		/// Opens the result selector list 15 pixels right of the sample label. Example: a label at
		/// x 100 that is 60 wide gives x 175.
		/// </summary>
		private void SampleLabel_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			Point location;
			Point localLocation;
			localLocation = this.viewerStatusPanel.SampleLabel.GlobalLocation;
			location = new Point(localLocation.X + this.viewerStatusPanel.SampleLabel.Width + 15, 
				this.viewerStatusPanel.SampleLabel.GlobalLocation.Y);
			this.HandleEnumSetup(location, parameters[0]);
		}

		private void TimeCursorLabel_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			this.ShowTimeCursorInputPanel((CppControl) sender);
		}

		/// <summary>
		/// The step is queued as a dispatcher callback, and DoNext runs it later.
		/// </summary>
		private void NextLoggingButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoNext), null, false, true);
		}

		/// <summary>
		/// Moves the logging time cursor forward by one logging period; a 60-second period moves it
		/// from t to t + 60 s.
		/// </summary>
		private void DoNext(object args)
		{
			CurrentDateTime = CurrentDateTime.Add(GetParameter("LoggingPeriodTimespan-Result").ValueTimeSpan);

		}

		private void PreviousLoggingButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoPrevious), null, false, true);
		}

		/// <summary>
		/// Moves the logging time cursor back by one logging period.
		/// </summary>
		private void DoPrevious(object args)
		{
			CurrentDateTime = CurrentDateTime.Subtract(GetParameter("LoggingPeriodTimespan-Result").ValueTimeSpan);
		}
		

		/// <summary>
		/// The argument must be a DateTime, as boxed by CursorDateTime_Changed.
		/// </summary>
		private void DoSetCurrentLoggingTime(object args)
		{
			this.CurrentDateTime = (DateTime) args;
		}

		/// <summary>
		/// Opens the digital input panel to edit the time cursor. The panel sits 120 pixels plus
		/// half its width from the left, level with the label, and is pre-filled with the current
		/// cursor time. The title shows the date syntax from the user's format and separator. The
		/// panel is made modal, and TimeCursorInputPanelClosed undoes each step.
		/// </summary>
		protected void ShowTimeCursorInputPanel(CppControl sender)
		{
			Point location = new Point(120 + this.form.DigitalInputPanel.Width / 2, sender.GlobalLocation.Y);
			string valueDateTime = form.PreferencesParameters.DateTimeFormat.Format((DateTimeZone) parameters[1].Value, false);
			string format = measurementModel.CurrentUser.Preferences.DateTimeFormat;
			this.form.DigitalInputPanel.TitleString = GetDateTimeSyntax(format, measurementModel.CurrentUser.Preferences.DateSeparator);
			
			form.DigitalInputPanel.Initialize(location, valueDateTime, format, true);
			form.DigitalInputPanel.Closing += new OnClosing(TimeCursorInputPanelClosed);
			form.DigitalInputPanel.LocalDateTimeChanged += new CppDigitalInputPanel.DateTimeChangedEventHandler(CursorDateTime_Changed);
			form.DigitalInputPanel.Visible = true;
			form.DigitInputPanelActiveElementManager.Start();
			form.DigitalInputPanel.RestoreLastActive();
			form.AddModalControl(form.DigitalInputPanel);
			form.DigitalInputPanel.BringToFront();
		}

		/// <summary>
		/// Removes the handlers, hides the panel, stops its focus handling and ends its modal
		/// state, whether the user confirmed or not.
		/// </summary>
		protected virtual void TimeCursorInputPanelClosed(bool ok)
		{
			form.DigitalInputPanel.Closing -= new OnClosing(TimeCursorInputPanelClosed);
			form.DigitalInputPanel.LocalDateTimeChanged -= new CppDigitalInputPanel.DateTimeChangedEventHandler(CursorDateTime_Changed);
			form.DigitalInputPanel.Visible = false;
			form.DigitInputPanelActiveElementManager.Stop();
			form.RemoveModalControl(form.DigitalInputPanel);
		}

		// Setting new cursor values should not be sent as commands over the CommandQueue since the
		// returned cpp-messages during e.g. a logging measurement will create significant delays in
		// the system in contemporary touch screen handling.
		// Therefore these cursor messages will be sent directly to cpp.
		protected virtual void CursorDateTime_Changed(DateTime localDateTime)
		{
			// Each time picked in the panel is queued as a callback, and DoSetCurrentLoggingTime
			// applies it.
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime), localDateTime, false, true);
		}

		/// <summary>
		/// Opens the relation list at the selector. The first temporary relation of the working
		/// project's current function that has a measurement name is marked with its name plus "*",
		/// at its position in the selector's value list. When there is none, the index stays -1 and
		/// the name stays empty.
		/// </summary>
		private void RelationSelector_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			IPersistentDataFunctionProject workingProject = (IPersistentDataFunctionProject) model.SetupParameters["WorkingProject"].Value;
			IPersistentDataFunction function = workingProject.Functions[Function];
			IPersistentDataRelation modifiedRelation = null;
			int relationCount = function.Relations.Count;
			int modifiedRelationIndex = -1;
			string modifiedRelationName = "";
			for (int i = 0; i < relationCount; i++)
			{
				modifiedRelation = function.Relations[i];
				if (modifiedRelation.Temporary && modifiedRelation.MeasurementName != "")
				{
					modifiedRelationIndex = i;
					modifiedRelationName = modifiedRelation.MeasurementName + "*";
					break;
				}
			}

			IParameter param = GetRelationSelectorParameter();
			if (modifiedRelationIndex != -1)
				modifiedRelationIndex = ModelParameterGroup.ValueDomainIndexString(param, modifiedRelation.Name);

			Point location = new Point(0, 0);
			Point localLocation;
			localLocation = this.viewerStatusPanel.RelationSelector.GlobalLocation;
			location = new Point(localLocation.X, 
				this.viewerStatusPanel.RelationSelector.GlobalLocation.Y);
			HandleEnumSetup(location, param, true, modifiedRelationIndex, modifiedRelationName);

		}

		/// <summary>
		/// Relation stepping is left to the model's NextRelation command; the selector text follows
		/// through UpdateValue.
		/// </summary>
		private void NextRelationButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			this.currentModel.Commands["NextRelation"].Execute();
		}

		private void PreviousRelationButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			this.currentModel.Commands["PreviousRelation"].Execute();
		}

		/// <summary>
		/// Shows the project status detail. The parameter named in the panel depends on the kind:
		/// the RT room average ("XRoom" gives "XRoomAverage"), the building acoustics reduction
		/// spectrum, or the sound intensity CPB total status. Any other kind uses the no-parameter
		/// name.
		/// </summary>
		private void ProjectSmiley_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			// show total measurement or overall status for the selected measurement function.
			String param = noParameterName;
			if (viewerStatusPanel.Type == "ReverberationTime")
			{
				IParameter parameter = GetParameter("SelectedRTParameter");
				String parameterName = parameter.ValueString.Replace("Room","");
				parameter = GetParameter(parameterName + "RoomAverage");
				param = parameter.LocalName;
			}
			else if (viewerStatusPanel.Type == "BuildingAcoustics")
			{
				IParameter parameter = GetParameter("ReductionSpectrum");
				param = parameter.LocalName;
			}
			else if (viewerStatusPanel.Type == "SoundIntensity")
			{
				IParameter parameter = GetParameter("TotalStatusCPB");
				param = parameter.LocalName;
			}
			ShowMeasStatusPanel((CppControl)(CppButton) sender, projStatus, param, true);

		}

		/// <summary>
		/// Shows the relation status for the selected reverberation time, named by its value with
		/// "Room" removed.
		/// </summary>
		private void RelationSmiley_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			// Always show the status for the selected reverberation time
			IParameter parameter = GetParameter("SelectedRTParameter");
			String parameterName = parameter.ValueString.Replace("Room","");
			parameter = GetParameter(parameterName);
			ShowMeasStatusPanel((CppControl)(CppButton) sender, relStatus, parameter.LocalName, true);
		}

		/// <summary>
		/// The click handler is removed before it may be added again, so repeated loads never bind
		/// it twice.
		/// </summary>
		private void AdjustTitlePanel(bool returnButton, bool taskInUse)
		{
			this.form.TitlePanel.StandardLabel.Click -= new EventHandler(StandardLabel_Click);

			if (taskInUse)
			{
				this.form.TitlePanel.StandardLabel.Click += new EventHandler(StandardLabel_Click);
			}
		}

		/// <summary>
		/// Opens the building acoustics standard list, slot 6, 15 pixels right of the title panel's
		/// standard label.
		/// </summary>
		private void StandardLabel_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			Point location;
			Point localLocation;
			localLocation = this.form.TitlePanel.StandardLabel.GlobalLocation;
			location = new Point(localLocation.X + this.form.TitlePanel.StandardLabel.Width + 15, 
				this.form.TitlePanel.StandardLabel.GlobalLocation.Y);
			this.HandleEnumSetup(location, parameters[6]);
		}

		/// <summary>
		/// Opens the building acoustics function list at the right edge of the function label.
		/// </summary>
		private void FunctionLabel_Click(object sender, EventArgs e)
		{
			CppControl button = (CppControl)sender;
			button.IsActive = true;

			Point location;
			Point localLocation;
			localLocation = button.GlobalLocation;
			location = new Point(localLocation.X + button.Width, button.GlobalLocation.Y);
			IParameter param = GetParameter("BAFunction");
			HandleEnumSetup(location, param, true);
		}

		/// <summary>
		/// Handles a confirmed pick from a dropdown opened by this page, using dropdownReason to
		/// tell the lists apart. Reason 11 is the row list, 12 the column list and 15 the surface
		/// list.
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);

			if (ok)
			{
				switch (this.dropdownReason)
				{
					case DropdownReasons.sourceReceiverNode:
						break; // Nothing to do is auto gen.
					case DropdownReasons.relationSelector:
						break; // Nothing to do is auto gen.
					// With no active dropdown the method returns before closing the list.
					case 0:
						if (this.form.ActiveDropDown < 0) return;
						break;
					// Row pick: Execute gets the picked row first and the column parsed from
					// ColLabel second, the same row-then-column order case 12 and the segment
					// buttons use. Example: "C3" gives column 2. With nothing picked, int.MinValue
					// is passed.
					case 11: // RowsSelection controlled by C# DropDown
					{
						string temp = this.viewerStatusPanel.ColLabel.Text;
						int rowIndex = (int.Parse(temp.Remove(0,1))) - 1;
						int colIndex = int.MinValue;
						if (this.dropDownSelectedObject != null)
						{
                            colIndex = (int) this.dropDownSelectedObject;
						}
						// ChangingGridCursor is true only while the segment command runs.
						form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], true );
						this.currentModel.Commands["SetCurrentSegment"].Execute(colIndex, rowIndex);
						form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], false );
						break;
					}
					// Column pick: the row is parsed from RowLabel, so "R2" gives row 1, and the
					// picked column follows it.
					case 12: // ColSelection controlled by C# DropDown
					{
						string temp = this.viewerStatusPanel.RowLabel.Text;
						int rowIndex = int.Parse(temp.Remove(0,1)) - 1;
						int colIndex = int.MinValue;
						if (this.dropDownSelectedObject != null)
						{
                            colIndex = (int) this.dropDownSelectedObject;
						}
						form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], true );
						this.currentModel.Commands["SetCurrentSegment"].Execute(rowIndex, colIndex);
						form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], false );
						break;
					}
					// Surface numbers are 1-based: picking the first entry, index 0, sets
					// SurfaceNumber to 1.
					case 15:
					{
						if (this.dropDownSelectedIndex >= 0)
						{
							if(this.dropDownSelectedObject != null)
							{
								IParameter param = this.model.SetupParameters["SurfaceNumber"];
								this.form.Dispatcher.PutParameter(param, this.dropDownSelectedIndex + 1, true, true);
							}
						}
						break;
					}
				}
			}
			this.CloseDropDownList();
		}

		/// <summary>
		/// Fills a row list "R1" to "Rn" from the Rows parameter, marks the grid cursor's current
		/// row, and stores 0-based indices as the selection objects for SelectedItem reason 11.
		/// </summary>
		private void RowLabel_Click(object sender, EventArgs e)
		{
			((CppControl) sender).IsActive = true;
			int rowIndex, colIndex;
			UnpackInteger(GetParameter("GridCursor").ValueInt32, out rowIndex, out colIndex);
			int totaly = GetParameter("Rows").ValueInt32;

			CppDropDownList.DropDownContents dropDownContents = new
				CppDropDownList.DropDownContents(totaly);
			dropDownContents.Indentation = null;
			dropDownContents.SubMenuIndication = null;
			for (int i = 0; i < totaly; i++)
			{
				dropDownContents.SelectionNames[i] = "R" + (i+1).ToString();
				if (rowIndex == i)
					dropDownContents.PriorIndex = i;
				dropDownContents.SelectionObjects[i] = i;
			}
			this.dropdownReason = 11;
			this.ShowDropDownList(dropDownContents, ((CppControl) sender).GlobalLocation, false);	
		}

		/// <summary>
		/// Column counterpart of RowLabel_Click, using Columns, "C" labels and reason 12.
		/// </summary>
		private void ColLabel_Click(object sender, EventArgs e)
		{
			((CppControl) sender).IsActive = true;
			int rowIndex, colIndex;
			UnpackInteger(GetParameter("GridCursor").ValueInt32, out rowIndex, out colIndex);
			int totalx = GetParameter("Columns").ValueInt32;

			CppDropDownList.DropDownContents dropDownContents = new
				CppDropDownList.DropDownContents(totalx);
			dropDownContents.Indentation = null;
			dropDownContents.SubMenuIndication = null;
			for (int i = 0; i < totalx; i++)
			{
				dropDownContents.SelectionNames[i] = "C" + (i+1).ToString();
				if (colIndex == i)
					dropDownContents.PriorIndex = i;
				dropDownContents.SelectionObjects[i] = i;
			}
			this.dropdownReason = 12;
			this.ShowDropDownList(dropDownContents, ((CppControl) sender).GlobalLocation, false);	
		}

		/// <summary>
		/// The reason is set before the list opens, so SelectedItem treats the pick as a surface
		/// choice; the list opens 2 pixels in from the label.
		/// </summary>
		private void SurfaceNameLabel_Click(object sender, EventArgs e)
		{
			CppControl button = (CppControl) sender;
			button.IsActive = true;
			this.dropdownReason = 15;
			Point location;
			Point localLocation = button.GlobalLocation;
			location = new Point(localLocation.X + 2, button.GlobalLocation.Y + 2);
			this.HandleEnumSetup(location, this.GetParameter("SurfaceNames"), true);
			this.currentParameter = null;
		}

		/// <summary>
		/// Runs NextSegment, then reads the row and column back from the labels and sends them with
		/// SetCurrentSegment inside a ChangingGridCursor window. Example: "R2" and "C3" give row 1
		/// and column 2.
		/// </summary>
		protected void NextSegmentButton_Click(object sender, System.EventArgs e)
		{
			((CppControl) sender).IsActive = true;
			this.currentModel.Commands["NextSegment"].Execute();
			string colLabel = this.viewerStatusPanel.ColLabel.Text;
			string rowLabel = this.viewerStatusPanel.RowLabel.Text;
			int col = int.Parse(colLabel.Remove(0,1)) - 1;
			int row = int.Parse(rowLabel.Remove(0,1)) - 1;
			form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], true );
			this.currentModel.Commands["SetCurrentSegment"].Execute(row, col);
			form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], false );
		}

		/// <summary>
		/// Same as NextSegmentButton_Click with PreviousSegment as the step command.
		/// </summary>
		protected void PreviousSegmentButton_Click(object sender, System.EventArgs e)
		{
			((CppControl) sender).IsActive = true;
			this.currentModel.Commands["PreviousSegment"].Execute();
			string colLabel = this.viewerStatusPanel.ColLabel.Text;
			string rowLabel = this.viewerStatusPanel.RowLabel.Text;
			int col = int.Parse(colLabel.Remove(0,1)) - 1;
			int row = int.Parse(rowLabel.Remove(0,1)) - 1;
			form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], true );
			this.currentModel.Commands["SetCurrentSegment"].Execute(row, col);
			form.Dispatcher.PutParameter( model.SetupParameters["ChangingGridCursor"], false );
		}

		/// <summary>
		/// Connects the watched status parameters. Empty slots are first resolved from
		/// parameterNames, then each parameter's handler is removed and added again so it is bound
		/// exactly once, then every slot is refreshed. Nothing happens without slots.
		/// </summary>
		private void LocalConnect()
		{
			if (parameters == null || parameters.Length == 0) return;

			int size = parameters.Length;
			int i;

			for (i = 0; i < size; i++)
			{
				IParameter param = parameters[i];
				if (param == null && parameterNames != null)
				{
					param = parameters[i] = GetParameter(parameterNames[i]);
				}
			}
			for (i = 0; i < size; i++)
			{
				IParameter param = parameters[i];
				if (param != null)
				{
					param.AfterChange -= afterChange;
					param.AfterChange += afterChange;
				}
			}
			for (i = 0; i < size; i++)
			{
				UpdateName(i);
				UpdateValue(i);
				UpdateUnit(i);
				UpdateEnabled(i);
			}
		}

		/// <summary>
		/// Unbinds and clears every slot so the next LocalConnect resolves the names against the
		/// newly loaded model.
		/// </summary>
		private void LocalDisconnect()
		{
			if (parameters == null) return;
			for (int i = parameters.Length, j = 0; j < i; j++)
			{
				if (parameters[j] != null)
				{
					parameters[j].AfterChange -= new ParameterEventHandler(Parameter_AfterChange);
					parameters[j] = null;
				}
			}
		}
	}
}
