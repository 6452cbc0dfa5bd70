/*
 * Shows the annotations of one container (a job node, device, template, source/receiver node or
 * relation) as a file list with a path panel above it, and turns clicks on that list into page
 * changes, context menus, clipboard actions, renames, deletes and sound playback. OnEnter takes
 * the container from the AnnotationPageController, subscribes to parameter, recording and
 * persistent-data events, then fills the list through UpdateExplorer; OnExit and Dispose remove
 * those same subscriptions. Menu entries store EventHandler delegates that SelectedItem invokes
 * when the user confirms a choice. Multi-item deletes and pastes run on worker threads under a
 * UserInterfaceLock with the progress indicator shown, and finish through form.Invoke. Sound
 * playback shares playAnnotation between the UI and the player's callbacks under playLock.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Threading;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv;

using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application
{
	public class AnnotationViewController: ViewController
	{
		/// <summary>
		/// List control inside theViewPanel; row indexes it reports are used directly as indexes
		/// into container.Annotations.
		/// </summary>
		private CppFileList							fileExplorer = null;
		/// <summary>
		/// Path, column-heading and toolbar panel that lives in the parent's main panel rather than
		/// in theViewPanel.
		/// </summary>
		private CppAnnotationsExplorerPathPanel		pathPanel = null;

		/// <summary>
		/// Container whose annotations are listed; set by OnEnter from the page controller, and
		/// replaced by the model's current container when annotations change in that container.
		/// </summary>
		protected IPersistentDataAnnotationContainer		container = null;
		private PageController								pageController = null;
		/// <summary>
		/// Annotation last clicked in the list; the copy, cut, delete, rename, open and play
		/// actions all work on it.
		/// </summary>
		protected IPersistentDataAnnotation					currentAnnotation = null;
		/// <summary>
		/// Shared lock held while a sound menu is shown or a playback is started, and released
		/// right after.
		/// </summary>
		private IPersistentDataLock							lockObject = null;
		private IPersistentDataAnnotation					inputAnnotationItem = null;
		private IPersistentDataAnnotation					deleteAnnotation = null;

		/// <summary>
		/// Screen point below the clicked row, used to place drop-down menus and the rename
		/// keyboard.
		/// </summary>
		private Point										inputLocation =  new Point(0, 0);

		private CDateTimeFormat								dateTimeFormat = null;
		
		/// <summary>
		/// Message box shown while a sound plays; cleared by the player's Finished callback and set
		/// back to null when the box is answered.
		/// </summary>
		private MessageBoxClass								playAnnotation = null;
		/// <summary>
		/// Guards playAnnotation between the player's thread (myPlayer_Finished) and the answer
		/// callback.
		/// </summary>
		private object										playLock = new Object();

		private UserInterfaceLock							deleteLock = null;
		private Thread										deleteThread = null;
		/// <summary>
		/// First index and number of rows in the current multi-selection; the copy, cut and delete
		/// helpers treat them as the contiguous range multiselectStart to
		/// multiselectStart+multiselectCount-1.
		/// </summary>
		private int											multiselectStart = 0;
		private int											multiselectCount = 0;
		protected DropDownListEnum							currentDropDown;

		protected enum DropDownListEnum{Annotation, DateTime, Multiselect};

		private Thread	DoPasteThread = null;
		private UserInterfaceLock pasteLock = null;
		/// <summary>
		/// Written by the paste worker thread and read by PasteComplete after form.Invoke hands
		/// control back.
		/// </summary>
		private bool pasteSuccess;
		private string pasteErrorString;

		/// <summary>
		/// True only while the shown container is the model's current annotation container; selects
		/// the Job\Project path format and the dirty-marker refresh.
		/// </summary>
		protected bool currentAnnotationContainer = false;
		/// <summary>
		/// Serializes OnEnter and OnExit so event subscriptions are never added and removed at the
		/// same time.
		/// </summary>
		private	object EnterExit = new Object();

		public AnnotationViewController(IModel model, DynamicForm parent, PageController pageController, string type)
			: base(model, parent)
		{		
			this.pageController = pageController;

			// The view panel starts four lines down, leaving the line above the list to the path
			// panel at one line down.
			theViewPanel.Location = new System.Drawing.Point(0,4*CppControlStyle.LineHeight);

			pathPanel = new CppAnnotationsExplorerPathPanel(parent.mainPanel, 2);
			pathPanel.Location = new System.Drawing.Point(0,CppControlStyle.LineHeight);
			pathPanel.ElementClass = ElementClass.Status;

			// These panels are shared between pages, do not dispose by ourselves. A1433.
			cppControls.Add(pathPanel);  
			// Registered with this controller and with the parent's main panel, so it appears and
			// hides together with the page.
			parent.MainPanel.CppControls.Add(pathPanel);
			pathPanel.PasteButtonClick += new EventHandler(pasteButtonClick);
			pathPanel.NewNoteButtonClick += new EventHandler(pathPanel_NewNoteButtonClick);
			pathPanel.NewSoundButtonClick += new EventHandler(pathPanel_NewSoundButtonClick);
			pathPanel.NewImageButtonClick += new System.EventHandler(pathPanel_NewImageButtonClick);

			// SLM has camera only on 2270 instruments
			if (model.InstrumentType != InstrumentTypes.Type2270)
			{
				pathPanel.NewImageButtonInvisible = true;
				pathPanel.PasteButton.Left = pathPanel.NewImageButton.Left;
			}

			// SLM2 does not have any of the clipboard features
			if (model.InstrumentType == InstrumentTypes.Type2250)
			{
				pathPanel.PasteButtonInvisible = true;
				pathPanel.NewNoteButtonInvisible = true;
				pathPanel.NewSoundButtonInvisible = true;
			}

			// The width leaves one column free on a 240-pixel-wide screen; UpdateExplorer splits
			// it into name and date columns.
			fileExplorer = new CppFileList(theViewPanel);
			fileExplorer.EnableMutliselect = true;
			fileExplorer.Size = new System.Drawing.Size(240-CppControlStyle.ColumnWidth, 220);
			fileExplorer.Location = new System.Drawing.Point(0,0);
			fileExplorer.Row = 4;
			fileExplorer.ElementClass = ElementClass.Form;
			fileExplorer.FileClick += new EventHandler(fileExplorer_FileClick);
			theViewPanel.CppControls.Add(fileExplorer);
	
			Scrollable = fileExplorer;

			// Help topics are only set for the "Standard" type; instrument types not listed in the
			// switch leave LocalHelp unchanged.
			if (type == "Standard")
			{
				switch (model.InstrumentType)
				{
					case InstrumentTypes.Type2270:
						LocalHelp = "Help2270.Annotations";
						break;

					case InstrumentTypes.Type2250:
						LocalHelp = "Help.Annotations";
						break;

					case InstrumentTypes.Type2250Light:
						LocalHelp = "HelpLight.Annotations";
						break;

					case InstrumentTypes.Type2250MatronLight:
						LocalHelp = "HelpMatronLight.Annotations";
						break;
				}
			}

			LocalName = "GUI.Annotations.LocalName";

			InitActiveElementManager();

			// Starts hidden; OnEnter brings the panels to the front when the page is entered.
			Visible = false;

			model.Localization.Localize(this, "");

			Controller.viewName = "";
		}

		/// <summary>
		/// Overridden Dispose(): called when view controller is actually deleted (free resources).
		/// </summary>
		/// <param name="disposing">F - be done if dispose not called from finalizer, T - other.</param>
		protected override void Dispose(bool disposing)
		{  
			// The disposed flag makes repeated Dispose calls do nothing; base.Dispose runs in
			// finally even if unsubscribing throws.
			if (!disposed)
			{
				try  
				{
					lock(this)
					{
						if (disposing)
						{   
							// Each removal builds a new delegate; .NET delegates compare equal by
							// target and method, so this removes the handler added earlier.
							fileExplorer.FileClick -= new EventHandler(fileExplorer_FileClick);
							model.SystemParameters["DateTimeFormat"].AfterChange -=new ParameterEventHandler(AnnotationViewController_AfterChange);
							
							pathPanel.PasteButtonClick -= new EventHandler(pasteButtonClick);
							pathPanel.NewNoteButtonClick -= new EventHandler(pathPanel_NewNoteButtonClick);
							pathPanel.NewSoundButtonClick -= new EventHandler(pathPanel_NewSoundButtonClick);
							pathPanel.NewImageButtonClick -= new EventHandler(pathPanel_NewImageButtonClick);

							((DynamicForm)parent).MainPanel.CppControls.Remove(pathPanel);
							pathPanel.Dispose();
							theViewPanel.CppControls.Remove(fileExplorer);
							fileExplorer.Dispose();

							// Spottfix. The layout precedure for dynamic annotations did not work right
							// after loading the annotation container data. A1396.
							if (container != null) 
							{
								// Matches the Changed subscription made in OnEnter; container is
								// null if the page was never entered.
								container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
							}
							
							model.Localization.RemoveAutoLocalization(this, "");
							form.StartedRecording -= new DynamicForm.StartedRecordingEventHandler(form_StartedRecording);
							form.RemainingTimeChanged -= new DynamicForm.RemainingTimeEventHandler(form_RemainingTimeChanged);
							form.StoppedRecording -= new EventHandler(form_StoppedRecording);						
						}
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}
		

		/// <summary>
		/// Rebuilds the list from the container: one row per annotation, with an icon chosen by
		/// type and the write time formatted by dateTimeFormat, which OnEnter must have set before
		/// the first call. Locking fileExplorer keeps the Clear-and-refill from interleaving with
		/// another refresh that also locks it.
		/// </summary>
		private void UpdateExplorer()
		{
			lock(fileExplorer)
			{
				// If the node's device is no longer in the user's device list, the explorer page
				// is entered and the method returns before clearing, so column headings and the
				// active-element manager are left as they were.
				if (container != null && container is IPersistentDataNode)
				{
					IPersistentDataDevice device = (container as IPersistentDataNode).Device;
					if (device.User.Devices[device.Guid] == null)
					{
						// Change location to prevent view to be left without entering another view.
						applicationController.EnterExplorerPage(new ExplorerPageEnterEventArgs());
						return;
					}
				}
							
				fileExplorer.Clear();
		
				if (container != null)
				{
					IPersistentDataAnnotationCollection annotations = container.Annotations;
					int num_of_items = annotations.Count;
			
					for (int i = 0; i < num_of_items; i++)
					{
						String iconName = null;
						// The type is compared as a string; Sound, SoundRec and the
						// noParameterName constant all get the sound icon, and any unlisted type
						// gets PROJECTUNKNOWN.
						switch (Convert.ToString(annotations[i].Type))
						{
							case "Text":
								iconName = "NOTES";
								break;
							case noParameterName:
								iconName = "SOUND_ANNOTATION";
								break;
							case "Sound":
								iconName = "SOUND_ANNOTATION";
								break;
							case "SoundRec":
								iconName = "SOUND_ANNOTATION";
								break;
							case "Image":
								iconName = "IMAGE";
								break;
							default:
								iconName = "PROJECTUNKNOWN";
								break;
						}

						fileExplorer.AddFile(annotations[i].Name, iconName, 
							dateTimeFormat.Format(annotations[i].LastWriteTimeUtc, true), false, null);
					}
				}
			}
			
			// The name column takes the list width minus 100 and the date column is 80 wide
			// starting at that point; for a 220-pixel list that gives a name column of 120 and a
			// date column from 120 to 200.
			pathPanel.SetColumnText(model.Localization.GetString("GUI.Explorer.Name"), 0, 
				fileExplorer.Width-100, 0, 0);
			pathPanel.SetColumnText(model.Localization.GetString("GUI.Explorer.Date"), 1, 
				80, fileExplorer.Width-100, 1);

			// The active-element manager is rebuilt for the new rows, but only started when no
			// modal control owns the input.
			InitActiveElementManager();
			if (form.ModalControl == null)
			{
				activeElementManager.Start();
			}
		}

		/// <summary>
		/// Sets the path text for the container kind, subscribes to events, then fills the list.
		/// Every subscription here is removed in OnExit, so OnExit must run before the next
		/// OnEnter, or handlers would be added twice.
		/// </summary>
		public override void OnEnter(PageEnterArgs e)
		{
			lock(EnterExit)
			{
				currentAnnotationContainer = false;
		
				container = ((AnnotationPageController)pageController).container;
				if (container is IPersistentDataNode)
				{
					// If this is the current annotation container, set path panel as Job\Projectname
					if (container == model.CurrentAnnotationContainer)
					{
						currentAnnotationContainer = true;
						string job = model.SystemParameters["Job"].ValueString;
						string projectName = model.SystemParameters["ProjectName"].ValueString;
						bool dirty = model.SystemParameters["ProjectDirty"].ValueBoolean;

						string pathText = "";
						// A job of "\" is the root, so only the project name is shown; job \Site
						// with project P1 and ProjectDirty true gives \Site\P1*.
						if (job == "\\") 
						{
							pathText = projectName;
						}
						else 
						{
							pathText = job + "\\" + projectName;
						}

						if (dirty)
						{
							pathText += "*";
						}

						pathPanel.PathText = pathText;
					}
					else
					{		
						IPersistentDataNode node = (container as IPersistentDataNode);
						// Other job nodes show the device name followed by the node's path.
						pathPanel.PathText = node.Device.Name + ((IPersistentDataAnnotationContainer)node).Path;
					}

				}
				else if (container is IPersistentDataDevice)
				{	
					IPersistentDataDevice device = (container as IPersistentDataDevice);
					pathPanel.PathText = device.Name;
				}
				else if (container is IPersistentDataTemplate)
				{	
					pathPanel.PathText = (container as IPersistentDataTemplate).Title;
				}
                else if (container is IPersistentDataSourceReceiverNode)
                {
                    pathPanel.PathText = LocalSourceReceiverName((container as IPersistentDataSourceReceiverNode).Name);
                }
                else if (container is IPersistentDataRelation)
                {
                    pathPanel.PathText = LocalSourceReceiverName((container as IPersistentDataRelation).Name);
                }
                		
				model.SystemParameters["DateTimeFormat"].AfterChange +=new ParameterEventHandler(AnnotationViewController_AfterChange);
				form.StartedRecording += new DynamicForm.StartedRecordingEventHandler(form_StartedRecording);
				form.RemainingTimeChanged += new DynamicForm.RemainingTimeEventHandler(form_RemainingTimeChanged);
				form.StoppedRecording += new EventHandler(form_StoppedRecording);	
				
				// Spottfix. The layout precedure for dynamic annotations did not work right
				// after loading the annotation container data. A1396.
				container.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

				// Must come before UpdateExplorer, which formats each row's date with it.
				dateTimeFormat = ((DynamicForm)parent).PreferencesParameters.DateTimeFormat;
				// The title panel's application change is switched off and the status panel hidden
				// while this page is shown.
				form.TitlePanel.ChangeApplicationPossible(false, false);
				form.StatusPanel.Visible = false;

				UpdateExplorer();
				
				theViewPanel.BringToFront();
				pathPanel.BringToFront();

				base.OnEnter();
			}
		}

		/// <summary>
		/// Removes the subscriptions made by OnEnter and clears currentAnnotationContainer so the
		/// path-text refresh in PersistentData_Changed stops.
		/// </summary>
		public override void OnExit()
		{
			lock(EnterExit)
			{
				model.SystemParameters["DateTimeFormat"].AfterChange -= new ParameterEventHandler(AnnotationViewController_AfterChange);

				if (container != null)
				{
					container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
				}					
				
				currentAnnotationContainer = false;
				form.RemainingTimeChanged -= new DynamicForm.RemainingTimeEventHandler(form_RemainingTimeChanged);
				form.StartedRecording -= new DynamicForm.StartedRecordingEventHandler(form_StartedRecording);
				form.StoppedRecording -= new EventHandler(form_StoppedRecording);
				base.OnExit();
			}
		}

		/// <summary>
		/// The path panel is outside theViewPanel, so its visibility has to follow this view's by
		/// hand.
		/// </summary>
		public override bool Visible
		{
			get{return base.Visible;}

			set
			{
				base.Visible = value;
				pathPanel.Visible = value;
			}
		}

		/// <summary>
		/// Nothing is read from or written to XML for this view.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
		}

		/// <summary>
		/// dropDownSelectedObject holds the EventHandler stored in SelectionObjects by one of the
		/// Show...Menu methods; it is only invoked when the choice is confirmed.
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem (ok);
			if (ok && dropDownSelectedObject != null)
			{
				((EventHandler)dropDownSelectedObject) (this, null);
			}
		}

		/// <summary>
		/// SoundRec annotations cannot go to the clipboard and get a warning instead; the other
		/// types are copied together with their source container.
		/// </summary>
		protected void CopyAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			if (container != null)
			{
				if (currentAnnotation.Type != PersistentDataAnnotationType.SoundRec)
				{
					form.ClipBoard.Copy(currentAnnotation, container);
				}
				else
				{
					ShowMessageBox(model.Localization.GetString("GUI.CannotCopySoundRec"),
						PopUpButtons.Ok, PopUpSeverity.Warning, null);
				}
			}
		}
		
		/// <summary>
		/// Same rule as CopyAnnotation: SoundRec annotations are refused and the rest are cut to
		/// the clipboard with their container.
		/// </summary>
		protected void CutAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			if (container != null)
			{
				if (currentAnnotation.Type != PersistentDataAnnotationType.SoundRec)
				{
					form.ClipBoard.Cut(currentAnnotation, container);
				}
				else
				{
					ShowMessageBox(model.Localization.GetString("GUI.CannotCutSoundRec"),
						PopUpButtons.Ok, PopUpSeverity.Warning, null);
				}
			}
		}
		
		/// <summary>
		/// The annotation is stored in deleteAnnotation so the answer callback deletes the one
		/// named in the prompt, even if currentAnnotation changes before the user answers.
		/// </summary>
		protected void DeleteAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			deleteAnnotation = currentAnnotation;
			ShowMessageBox(model.Localization.GetString("GUI.Explorer.DeleteAnnotationConfirm")+"\n"
				+model.Localization.GetString("GUI.Explorer.Annotation")+": "+deleteAnnotation.Name, 
				PopUpButtons.OkAndCancel, PopUpSeverity.Error, new MessageBoxClass.OnAnswered(OnDelAnnotationAnswered));
		}

		/// <summary>
		/// Deletes only on Yes; Cancel leaves the annotation as it is.
		/// </summary>
		protected void OnDelAnnotationAnswered(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Yes)
			{
				for (int i = 0; i < container.Annotations.Count; i++)
				{
					if (container.Annotations[i] == deleteAnnotation)
					{
						break;
					}
				}

				deleteAnnotation.Delete();
			}
		}

		/// <summary>
		/// Remembers the annotation being renamed and opens the keyboard at the clicked row with
		/// its current name; KeyBoardInputPanelClosed finishes the rename.
		/// </summary>
		protected void RenameAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			inputAnnotationItem = currentAnnotation;
			ShowKeyBoardInputPanel(null, inputLocation, currentAnnotation.Name);
		}

		/// <summary>
		/// Player callback (Ignored if not A03); Throws InvalidOperationException. Throws BasicException.
		/// </summary>
		/// <param name="sender"></param>
		private void myPlayer_ZeroGain (object sender)
		{
			// Called on the player's thread; if the headphone gain is above zero it is set to 0
			// through the same path the message box's value editor uses.
			IParameter outputGain = model.SystemParameters["HeadphoneGainAnnotation"];
			if (outputGain.ValueSingle > 0)
			{
				OnPlayAnnotationApply(0);
			}
		}

		/// <summary>
		/// Player callback (Ignored if not A03). Throws InvalidOperationException. Throws BasicException.
		/// </summary>
		private void myPlayer_Finished(object sender, EventArgs args)
		{
			// Takes playLock so clearing the box cannot run at the same time as
			// OnPlayAnnotationAnswered setting playAnnotation to null.
			lock (playLock)
			{
				if (playAnnotation != null)
				{
					playAnnotation.ClearMessage(PopUpAnswer.Cancel);
				}
			}
		}

		private void myPlayer_Error (string error)
		{
			ShowMessageBox(error, PopUpSeverity.Information, 4);
			DebugPrint.Trace("PlayerError: " + error);
		}
		
		/// <summary>
		/// Checks the typed name in order: invalid characters, then length (11 characters pass, 12
		/// fail), then an unchanged name does nothing, then a name already in the container is
		/// refused. Each refusal shows a box answered by OnRenameAnswered and stops.
		/// </summary>
		protected override void KeyBoardInputPanelClosed(bool ok)
		{
			base.KeyBoardInputPanelClosed (ok);

			if (ok)
			{
				if (!IsValidName(keyBoardInputPanelString))
				{
					ShowMessageBox(model.Localization.GetString("GUI.Explorer.InvalidCharactersInName"),
						PopUpButtons.OkAndCancel, PopUpSeverity.Error,
						new MessageBoxClass.OnAnswered(OnRenameAnswered));
					return;
				}

				if (keyBoardInputPanelString.Length > 11)
				{
					ShowMessageBox(model.Localization.GetString("GUI.Explorer.NameTooLong"),
						PopUpButtons.OkAndCancel, PopUpSeverity.Error,
						new MessageBoxClass.OnAnswered(OnRenameAnswered));
					return;
				}

				if (inputAnnotationItem != null && inputAnnotationItem.Name != keyBoardInputPanelString)
				{
					if(NameExists(keyBoardInputPanelString))
					{
						ShowMessageBox(model.Localization.GetString("GUI.Explorer.NameExists"),
							PopUpButtons.Ok, PopUpSeverity.Error,
							new MessageBoxClass.OnAnswered(OnRenameAnswered));
						return;
					}

					inputAnnotationItem.Rename(keyBoardInputPanelString);
					// After the rename the row index is found by a linear scan of the container,
					// so only that row's text is updated instead of rebuilding the list.
					int fileNo = 0;
					for (; fileNo < container.Annotations.Count; fileNo++)
					{
						if (container.Annotations[fileNo] == inputAnnotationItem)
						{
							break ;
						}
					}
			
					fileExplorer.SetFileName(fileNo, keyBoardInputPanelString);
				}
			}
		}

		/// <summary>
		/// Relies on the collection's name indexer returning null when no annotation has that name.
		/// </summary>
		private bool NameExists (string name)
		{
			IPersistentDataAnnotationCollection annCollection = container.Annotations;
			IPersistentDataAnnotation ann = annCollection[name];
			return (ann != null) ;
		}
		
		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// Source/receiver prefixes are refreshed first because LocalSourceReceiverName uses
			// them for path text.
			GetSourceReceiverPrefixes(lm);

			// Re-applies the localized column headings with the same widths UpdateExplorer uses.
			if (fileExplorer != null && pathPanel != null)
			{
				pathPanel.SetColumnText(model.Localization.GetString("GUI.Explorer.Name"), 0, 
					fileExplorer.Width-100, 0, 0);

				pathPanel.SetColumnText(model.Localization.GetString("GUI.Explorer.Date"), 1, 
					80, fileExplorer.Width-100, 1);
			}

			return base.Localize (lm, assembly, contextName, componentName);
		}

		private void AnnotationViewController_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			// Only this Part value of the DateTimeFormat parameter change causes the list to be
			// redrawn with new date text.
			if ((int)eventArgs.Part == 131072)
			{
				UpdateExplorer();
			}
		}


		/// <summary>
		/// The clicked row number is used as an index into container.Annotations, so rows must be
		/// in collection order as UpdateExplorer adds them.
		/// </summary>
		private void fileExplorer_FileClick(object sender, EventArgs e)
		{
			int fileNo = ((CppFileList.FileClickEventArgs)e).File;
			int line = ((CppFileList.FileClickEventArgs)e).line;
			currentAnnotation = container.Annotations[fileNo];

			inputLocation = new Point(20, fileExplorer.GlobalLocation.Y+line*CppControlStyle.LineHeight);

			CppFileList.FileClickEventArgs args = (CppFileList.FileClickEventArgs)e;

			// If multiselect, form multiselect menu.
			if (args.Args.Length > 1)
			{
				multiselectStart = fileNo;
				multiselectCount = args.Args.Length;
				ShowMultiselectMenu(inputLocation);
				return;
			}

			switch(((CppFileList.FileClickEventArgs)e).Part)
			{
				case CppFileList.FileClickParts.Name:
					// Clicking the name opens text notes and images in their pages, ignores type
					// None, and plays any other type only on generation 4 or later, or on
					// instruments other than Type2250.
					switch (currentAnnotation.Type)
					{
						case PersistentDataAnnotationType.Text:
							ShowTextAnnotation();
							break;
						case PersistentDataAnnotationType.Image:
							ShowImageAnnotation(false);
							break;
						case PersistentDataAnnotationType.None:
							return;
						default:
							if ((int)model.SlmGeneration >= 4 || model.InstrumentType != InstrumentTypes.Type2250)
							{
								PlaySoundAnnotation();
							}
							break;
					}
					break;

				// Clicking the icon opens the context menu that matches the type; type None gets
				// no menu.
				case CppFileList.FileClickParts.Image:
					switch (currentAnnotation.Type)
					{
						case PersistentDataAnnotationType.Text:
							ShowTextAnnotationMenu(inputLocation);
							break;
						case PersistentDataAnnotationType.Image:
							ShowImageAnnotationMenu(inputLocation);
							break;
						case PersistentDataAnnotationType.None:
							break;
						default:
							ShowSoundAnnotationMenu(inputLocation);
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Three entries, each wired to the multi-select handler that works on the range saved by
		/// fileExplorer_FileClick.
		/// </summary>
		private void ShowMultiselectMenu(Point location)
		{
			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(3);
			dropDownContents.Indentation = null;
			
			ILocalizationManager lm = model.Localization;
		
			dropDownContents.SelectionNames[0] = lm.GetString("GUI.DropDownList.Copy");
			dropDownContents.SelectionObjects[0] = new EventHandler(CopyMultiselect);
		
			dropDownContents.SelectionNames[1] = lm.GetString("GUI.DropDownList.Cut");
			dropDownContents.SelectionObjects[1] = new EventHandler(CutMultiselect);
		
			dropDownContents.SelectionNames[2] = lm.GetString("GUI.DropDownList.Delete");
			dropDownContents.SelectionObjects[2] = new EventHandler(DeleteMultiselect);
			
			currentDropDown = DropDownListEnum.Multiselect;
			ShowDropDownList(dropDownContents, location, false);
		}

		/// <summary>
		/// The selected annotations are taken off the clipboard, then a confirmation is asked; the
		/// actual deletion only starts in OnDeleteMultiselect on Yes.
		/// </summary>
		private void DeleteMultiselect(object sender, EventArgs e)
		{
			for(int file = 0; file < multiselectCount; file++)
			{
				// Remove items from clipboard.
				form.ClipBoard.RemoveItem(container.Annotations[file+multiselectStart]);
			}

			CloseDropDownList();

			ILocalizationManager localizationManager = model.Localization;

			ShowMessageBox(localizationManager.GetString("GUI.Explorer.DeleteMultiple"), 
				PopUpButtons.OkAndCancel, PopUpSeverity.Error, new MessageBoxClass.OnAnswered( OnDeleteMultiselect ));

			// De-select file.
			fileExplorer.SetActive(0, 1);
		}

		/// <summary>
		/// A system UI lock and the progress indicator are set before the worker starts;
		/// DeleteComplete removes the lock again.
		/// </summary>
		private void OnDeleteMultiselect(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Yes)
			{
				deleteLock = form.AddLock(UserInterfaceLockType.System);
				form.ProgressIndicator.Visible = true;

				deleteThread = new Thread(new ThreadStart(DoDeleteMultiselect));
				deleteThread.Name = "Explorer785";

				deleteThread.Start();
			}
		}

		/// <summary>
		/// Runs on the worker thread; a failed Delete is swallowed so the remaining items are still
		/// tried.
		/// </summary>
		private void DoDeleteMultiselect()
		{
			// Delete backwards, more effective.
			for(int file = (multiselectCount-1+multiselectStart); file >= multiselectStart; file--)
			{
				try
				{
					container.Annotations[file].Delete();
				}
				catch
				{
					// Ignore, leave the file if it can't be deleted (e.g. if locked).
				}
			}

			// Completion is passed through form.Invoke so the lock and progress indicator are
			// reset from the form rather than the worker.
			form.Invoke(new EventHandler(DeleteComplete));
		}

		private void DeleteComplete(object sender, System.EventArgs e)
		{
			// Execute the delete operation on behalf of system thread and progress indicator off.
			form.ProgressIndicator.Visible = false;
			form.RemoveLock(deleteLock);
			// Redraw deleted.
			fileExplorer.Invalidate();
		}

		private void CopyMultiselect(object sender, EventArgs e)
		{
			AddMultiselect(ClipBoard.ClipBoardActions.Copy);
		}
		
		private void CutMultiselect(object sender, EventArgs e)
		{
			AddMultiselect(ClipBoard.ClipBoardActions.Cut);
		}

		/// <summary>
		/// The clipboard is cleared first, so it holds exactly the selected range afterwards, all
		/// tagged with one Copy or Cut action. With a count of 0 only the reselect below runs.
		/// </summary>
		private void AddMultiselect(ClipBoard.ClipBoardActions action)
		{
			form.ClipBoard.Clear();

			if (multiselectCount > 0)
			{
				ILocalizationManager lm = model.Localization;
				for(int file = 0; file < multiselectCount; file++)
				{
					form.ClipBoard.AddItem(container.Annotations[file+multiselectStart], container, lm);
				}

				form.ClipBoard.Action = action;
				CloseDropDownList();
			}

			// De-select file.
			fileExplorer.SetActive(multiselectStart, 1);
		}

		/// <summary>
		/// Menu order is Open, Copy, Cut, Delete, Rename; the SelectionObjects index of each
		/// handler must match its SelectionNames index.
		/// </summary>
		protected virtual void ShowTextAnnotationMenu(Point location)
		{
			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(5);
			dropDownContents.Indentation = null;
			
			ILocalizationManager lm = model.Localization;
		
			dropDownContents.SelectionNames[0] = lm.GetString("GUI.DropDownList.Open");
			dropDownContents.SelectionObjects[0] = new EventHandler(ShowTextAnnotation);

			dropDownContents.SelectionNames[1] = lm.GetString("GUI.DropDownList.Copy");
			dropDownContents.SelectionObjects[1] = new EventHandler(CopyAnnotation);
		
			dropDownContents.SelectionNames[2] = lm.GetString("GUI.DropDownList.Cut");
			dropDownContents.SelectionObjects[2] = new EventHandler(CutAnnotation);
		
			dropDownContents.SelectionNames[3] = lm.GetString("GUI.DropDownList.Delete");
			dropDownContents.SelectionObjects[3] = new EventHandler(DeleteAnnotation);
			
			dropDownContents.SelectionNames[4] = lm.GetString("GUI.DropDownList.Rename");
			dropDownContents.SelectionObjects[4] = new EventHandler(RenameAnnotation);
		
			currentDropDown = DropDownListEnum.Annotation;
			ShowDropDownList(dropDownContents, location, false);
		}

		/// <summary>
		/// Open points to ShowTextAnnotation(object, EventArgs), which checks the type and opens
		/// images in the camera page.
		/// </summary>
		protected virtual void ShowImageAnnotationMenu(Point location)
		{
			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(5);
			dropDownContents.Indentation = null;

			ILocalizationManager lm = model.Localization;

			dropDownContents.SelectionNames[0] = lm.GetString("GUI.DropDownList.Open");
			dropDownContents.SelectionObjects[0] = new EventHandler(ShowTextAnnotation);

			dropDownContents.SelectionNames[1] = lm.GetString("GUI.DropDownList.Copy");
			dropDownContents.SelectionObjects[1] = new EventHandler(CopyAnnotation);

			dropDownContents.SelectionNames[2] = lm.GetString("GUI.DropDownList.Cut");
			dropDownContents.SelectionObjects[2] = new EventHandler(CutAnnotation);

			dropDownContents.SelectionNames[3] = lm.GetString("GUI.DropDownList.Delete");
			dropDownContents.SelectionObjects[3] = new EventHandler(DeleteAnnotation);

			dropDownContents.SelectionNames[4] = lm.GetString("GUI.DropDownList.Rename");
			dropDownContents.SelectionObjects[4] = new EventHandler(RenameAnnotation);

			currentDropDown = DropDownListEnum.Annotation;
			ShowDropDownList(dropDownContents, location, false);
		}

		/// <summary>
		/// Older Type2250 units (generation below 4) get four entries without Play; all others get
		/// five with Play first, matching the play rule in fileExplorer_FileClick.
		/// </summary>
		private void ShowSoundAnnotationMenu(Point location)
		{
			int contSize;
			if ((int)model.SlmGeneration < 4 && model.InstrumentType == InstrumentTypes.Type2250)
			{
				contSize = 4;
			}
			else
			{
				contSize = 5;
			}

			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(contSize);
			dropDownContents.Indentation = null;
			
			ILocalizationManager lm = model.Localization;

			if ((int)model.SlmGeneration < 4 && model.InstrumentType == InstrumentTypes.Type2250)
			{
				dropDownContents.SelectionNames[0] = lm.GetString("GUI.DropDownList.Copy");
				dropDownContents.SelectionObjects[0] = new EventHandler(CopyAnnotation);
		
				dropDownContents.SelectionNames[1] = lm.GetString("GUI.DropDownList.Cut");
				dropDownContents.SelectionObjects[1] = new EventHandler(CutAnnotation);
		
				dropDownContents.SelectionNames[2] = lm.GetString("GUI.DropDownList.Delete");
				dropDownContents.SelectionObjects[2] = new EventHandler(DeleteAnnotation);
		
				dropDownContents.SelectionNames[3] = lm.GetString("GUI.DropDownList.Rename");
				dropDownContents.SelectionObjects[3] = new EventHandler(RenameAnnotation);
			}
			else
			{
				dropDownContents.SelectionNames[0] = lm.GetString("GUI.DropDownList.Play");
				dropDownContents.SelectionObjects[0] = new EventHandler(PlaySoundAnnotation);

				dropDownContents.SelectionNames[1] = lm.GetString("GUI.DropDownList.Copy");
				dropDownContents.SelectionObjects[1] = new EventHandler(CopyAnnotation);

				dropDownContents.SelectionNames[2] = lm.GetString("GUI.DropDownList.Cut");
				dropDownContents.SelectionObjects[2] = new EventHandler(CutAnnotation);

				dropDownContents.SelectionNames[3] = lm.GetString("GUI.DropDownList.Delete");
				dropDownContents.SelectionObjects[3] = new EventHandler(DeleteAnnotation);

				dropDownContents.SelectionNames[4] = lm.GetString("GUI.DropDownList.Rename");
				dropDownContents.SelectionObjects[4] = new EventHandler(RenameAnnotation);
			}
			
			currentDropDown = DropDownListEnum.Annotation;
			
			// A shared lock works as an in-use check: if it cannot be taken the annotation is busy
			// and a warning is shown instead of the menu. When it is taken, it is released as soon
			// as the list is shown.
			lockObject = ((IPersistentDataLockableObject)currentAnnotation).Lock(PersistentDataLockType.Shared);
			if (lockObject != null)
			{
				ShowDropDownList(dropDownContents, location, false);

				if (lockObject != null)
				{
					lockObject.Unlock();
					lockObject = null;
				}				
			} 
			else 
			{
				ShowMessageBox(string.Format(CultureInfo.InvariantCulture, 
						model.Localization.GetString("GUI.General.ErrorInUse"),
						currentAnnotation.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);

				DebugPrint.Trace("SoundAnnotationError: " + currentAnnotation.Name);
			}
		}

		private void PlaySoundAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			PlaySoundAnnotation();
		}


		/// <summary>
		/// Shows the "playing" box with the headphone gain as an editable value, then starts the
		/// player. The shared lock is held only while the box is set up and the player started, and
		/// is released in finally whether or not Play succeeds.
		/// </summary>
		private void PlaySoundAnnotation()
		{			
			IParameter outputGain = GetParameter("HeadphoneGainAnnotation");
			string playingText = model.Localization.GetString("GUI.Explorer.PlayingSound");
			string outputGainValueString = outputGain.ValueSingle.ToString("f", numberFormatInfo);
			
			lockObject = ((IPersistentDataLockableObject)currentAnnotation).Lock(PersistentDataLockType.Shared);
			
			if (lockObject != null)
			{
				try
				{
					playAnnotation = ShowMessageBox(playingText, 
						outputGainValueString , PopUpButtons.Cancel, PopUpSeverity.Warning, outputGain,
						new MessageBoxClass.OnAnswered(OnPlayAnnotationAnswered),
						new CppPopUpPanel.OnApplying(OnPlayAnnotationApply));

					// The player takes an array of files; here it always has one entry.
					IStorageFile[] soundFile = { currentAnnotation.StorageFile };
					if (model.SoundPlayer != null)
					{
						// These callbacks are called from the Player's own thread.
						model.SoundPlayer.ZeroDigitalGain = new SoundAnnotationPlayer.ZeroDigitalGainEventHandler (myPlayer_ZeroGain);
						// If Play reports failure the box is cleared at once; if there is no
						// SoundPlayer the box stays until the user cancels it.
						if (!model.SoundPlayer.Play(soundFile, 
							new SoundAnnotationPlayer.FinishedEventHandler(myPlayer_Finished), 
							new SoundAnnotationPlayer.PlayingErrorEventHandler(myPlayer_Error),
							false))
						{
							playAnnotation.ClearMessage();
						}
					}
				}
				finally
				{
					if (lockObject != null)
					{
						lockObject.Unlock();
						lockObject = null;
					}
				}
			}
			else
			{
				ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
					model.Localization.GetString("GUI.General.ErrorInUse"),
					currentAnnotation.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);

				DebugPrint.Trace("PlaySndAnnErr: " + currentAnnotation.Name);
			}
		}

		/// <summary>
		/// With no buttons it falls back to a plain message and returns null, so callers must not
		/// count on getting a box back. Otherwise the box gets the apply callback and gain limits
		/// before it is shown.
		/// </summary>
		private MessageBoxClass ShowMessageBox(string messageText, string valueText,
			PopUpButtons buttons, PopUpSeverity severity, IParameter parameter, 
			MessageBoxClass.OnAnswered onAnswered, CppPopUpPanel.OnApplying onApplying)
		{
			if (buttons == PopUpButtons.None)
			{
				ShowMessageBox(messageText, severity) ;
				return null ;
			}
			else
			{
				MessageBoxClass messageBoxClass = form.GetMessageBox(onAnswered);
				messageBoxClass.ApplyingCallBack = onApplying;
				SetGainLimits(messageBoxClass.MessageBoxControl, parameter);
				messageBoxClass.ShowMessageBox(messageText, valueText, buttons, severity, parameter);
				return messageBoxClass;
			}
		}


		/// <summary>
		/// Answered callback for play message box; Throws InvalidOperationException.
		/// </summary>
		/// <param name="answer">Answered value</param>
		private void OnPlayAnnotationAnswered(PopUpAnswer answer)
		{
			// Get play lock (finished message will be hidden).
			lock (playLock)
			{
				// User has pressed Stop.
				if (answer == PopUpAnswer.Cancel)
				{
					try
					{
						if (model.SoundPlayer != null)
						{
							model.SoundPlayer.StopPlaying();
						}
					}
					catch
					{
						DebugTraces.DebugPrint.Trace("OnPlayAnnAswd");
                        throw new InvalidOperationException("OnPlayAnnAswd");
					}
				}	

				// Any answer ends the playback session, which makes later Finished and Apply
				// callbacks do nothing.
				playAnnotation = null;
			}
		}

		/// <summary>
		/// Apply callback; do not Throw InvalidOperationException.
		/// </summary>
		/// <param name="inputValue"></param>
		private void OnPlayAnnotationApply(float inputValue)
		{
			// Does nothing once playAnnotation is null, so a late ZeroGain callback after the box
			// closed has no effect.
			if (playAnnotation != null)
			{
				CppPopUpPanel messageBoxControl = playAnnotation.MessageBoxControl;
				IParameter outputParameter = messageBoxControl.Parameter;
				// The value is written only if the parameter's domain accepts it and it differs
				// from the current value; otherwise the panel is just told the edit is done. The
				// "f" format gives fixed-point text, for example 3.5 becomes 3.50 when the format
				// info uses two decimals.
				if (outputParameter.ValueDomain.Validate(inputValue) && outputParameter.ValueSingle != inputValue)
				{
					AssignSingleParameter(outputParameter, inputValue);
                    messageBoxControl.UpdateValueText(inputValue.ToString("f", numberFormatInfo));
				}
				else
				{
					messageBoxControl.UpdateDone();
				}
			}
		}

		protected void ShowTextAnnotation(object sender, EventArgs e)
		{
			CloseAll();

			// Show annotation
			if(currentAnnotation.Type == PersistentDataAnnotationType.Image)
			{
				ShowImageAnnotation(false);
			}
			else
			{
				ShowTextAnnotation();
			}
		}

		/// <summary>
		/// The shared lock is not released here; it is handed to the camera page in
		/// cameraPageEnterArgs.lockObject. SelectForSurface leaves this page, while Open keeps it
		/// as the previous page.
		/// </summary>
		protected void ShowImageAnnotation(bool selectForSurface)
		{
			if(currentAnnotation == null)
			{
				return ;
			}

			IPersistentDataLock annotationLock = ((IPersistentDataLockableObject)currentAnnotation).Lock(PersistentDataLockType.Shared);

			if (annotationLock != null)
			{
				CameraPageEnterArgs cameraPageEnterArgs = new CameraPageEnterArgs();
				
				cameraPageEnterArgs.annotation = currentAnnotation;
				cameraPageEnterArgs.container = container;
				cameraPageEnterArgs.SinglePageMode = ((AnnotationPageController)pageController).SinglePageMode;
				cameraPageEnterArgs.lockObject = annotationLock;

				if (selectForSurface)
				{
					cameraPageEnterArgs.cameraEnterAction = CameraEnterAction.SelectForSurface;
					cameraPageEnterArgs.ExitPreviousPage = true;
					applicationController.EnterCameraPage(cameraPageEnterArgs);
				} 
				else 
				{
					cameraPageEnterArgs.cameraEnterAction = CameraEnterAction.Open;
					cameraPageEnterArgs.ExitPreviousPage = false;
					applicationController.EnterCameraPage(cameraPageEnterArgs);
				}
			} 
			else 
			{
				ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
					model.Localization.GetString("GUI.General.ErrorInUse"),
					currentAnnotation.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);
			}
		}

		/// <summary>
		/// Like ShowImageAnnotation, the shared lock taken here is passed on to the notes page,
		/// which then holds it.
		/// </summary>
		protected void ShowTextAnnotation()
		{
			if(currentAnnotation == null)
			{
				return ;
			}

			IPersistentDataLock annotationLock = ((IPersistentDataLockableObject)currentAnnotation).Lock(PersistentDataLockType.Shared);
			if(annotationLock != null)
			{
				NotesPageEnterArgs notesPageEnterArgs = new NotesPageEnterArgs();
				notesPageEnterArgs.annotation = currentAnnotation;	
				notesPageEnterArgs.container = container;
				notesPageEnterArgs.ExitPreviousPage = false;
				notesPageEnterArgs.SinglePageMode = ((AnnotationPageController)pageController).SinglePageMode;
				notesPageEnterArgs.lockObject = annotationLock;

				applicationController.EnterNotesPage(notesPageEnterArgs);
			} 
			else 
			{
				ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
					model.Localization.GetString("GUI.General.ErrorInUse"),
					currentAnnotation.Name), PopUpButtons.Ok, PopUpSeverity.Warning, null);
			}
		}

		/// <summary>
		/// Check if the given parent job is an ancestor of (or equal to) the child node.
		/// </summary>
		/// <param name="child">child node</param>
		/// <param name="parent">parent (tested) job node </param>
		/// <returns>true if node found in tree</returns>
		private bool IsAncestor (IPersistentDataNode child, IPersistentDataJob parent)
		{
			// The walk starts at the child itself, so a child equal to the parent counts as a
			// match; a null child, for example a container that is not a node, returns false.
			for (IPersistentDataNode persistentDataNode = child; persistentDataNode != null; persistentDataNode = persistentDataNode.ParentJob)
			{
				if (persistentDataNode == parent)
				{
					return true ;
				}
			}
			return false ;
		}

		private void PersistentData_Changed(PersistentDataObjectType objectType, 
			object changedObject, object eventType, string oldFullPath, Object userObject)
		{
			// Events are ignored while another page is current, so only the visible annotation
			// list is refreshed.
			if (pageController != PageController.CurrentPageController)
			{
				return ;
			}

			switch (objectType)
			{
				case PersistentDataObjectType.Annotation:
					if (   (PersistentDataAnnotationEventType)eventType == PersistentDataAnnotationEventType.MoveTo
						&& container == ((IPersistentDataAnnotation)changedObject).ParentContainer)
					{
						UpdateExplorer();
					}
					break;

				case PersistentDataObjectType.PersistentData:
					if ((PersistentDataEventType)eventType == PersistentDataEventType.DevicesChanged)
					{
						UpdateExplorer();
					}
					break;

				case PersistentDataObjectType.Job:

					if ((PersistentDataJobEventType)eventType == PersistentDataJobEventType.JobDeleted 
						|| (PersistentDataJobEventType)eventType == PersistentDataJobEventType.ProjectDeleted)
					{
						// If the deleted job is the container itself nothing happens here; if it
						// is an ancestor of the container, the view leaves for the measurement
						// page.
						if (container == (IPersistentDataAnnotationContainer)changedObject)
						{
							break ;
						}
						else if (IsAncestor (container as IPersistentDataNode, (IPersistentDataJob)changedObject)) 
						{
							applicationController.OnEnterMeasurementPage();
						}
					}
					else if ((PersistentDataJobEventType)eventType == PersistentDataJobEventType.AnnotationAdded ||
                        (PersistentDataJobEventType)eventType == PersistentDataJobEventType.AnnotationDeleted)
					{
						// We need to update path text if current annotation container is the current page (without projectname delete or rename)
						if(currentAnnotationContainer)
						{
							container = model.CurrentAnnotationContainer;
						
							string pathText = pathPanel.PathText;
							int dirtyIndex = pathText.LastIndexOf('*');
							pathText = (dirtyIndex < 0) ? pathText : pathText.Remove(dirtyIndex, 1);

							if (model.SystemParameters["ProjectDirty"].ValueBoolean)
							{
								pathText += "*";
							}

							pathPanel.PathText = pathText;
						}

						UpdateExplorer();
					}
					else if ((PersistentDataJobEventType)eventType == PersistentDataJobEventType.ProjectAdded)
					{					
						if (container == (IPersistentDataAnnotationContainer)changedObject)
						{
							UpdateExplorer();
						}
						if (IsAncestor (container as IPersistentDataNode, (IPersistentDataJob)changedObject)) 
						{
							UpdateExplorer();
						}
					}
					break;

				// Project
				case PersistentDataObjectType.Project:

					if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.AnnotationDirectlyDeleted)
					{
						// Only a direct annotation delete in the shown project triggers a refresh;
						// a rename or added source refreshes whatever the shown container is.
						if (container == (IPersistentDataAnnotationContainer)changedObject)
						{
							UpdateExplorer();
						}
					} 
					else if((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.Renamed
						|| (PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.SourceAdded)
					{
						UpdateExplorer();
					}
					break;

				// Template
				case PersistentDataObjectType.Template:

					if((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.AnnotationDirectlyDeleted)
					{
						if(container == (IPersistentDataAnnotationContainer)changedObject)
						{
							UpdateExplorer();
						}
					}
					else if ((PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.TemplatePathChanged
						|| (PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.LastTaskChanged)
					{
						UpdateExplorer();
					}
					break;

					// All the dynamic instrument related items
				case PersistentDataObjectType.Source:
						if ((PersistentDataSourceEventType)eventType == PersistentDataSourceEventType.AnnotationDirectlyDeleted
							|| (PersistentDataSourceEventType)eventType == PersistentDataSourceEventType.AnnotationDeleted)
						{
 							UpdateExplorer();
						}
						break;
				case PersistentDataObjectType.Receiver:
						if ((PersistentDataReceiverEventType)eventType == PersistentDataReceiverEventType.AnnotationDirectlyDeleted
							|| (PersistentDataReceiverEventType)eventType == PersistentDataReceiverEventType.AnnotationDeleted)
						{
							UpdateExplorer();
						}
						break;
				case PersistentDataObjectType.Relation:
						if ((PersistentDataRelationEventType)eventType == PersistentDataRelationEventType.AnnotationDirectlyDeleted
							|| (PersistentDataRelationEventType)eventType == PersistentDataRelationEventType.AnnotationDeleted)
						{
							UpdateExplorer();
						}
						break;


				case PersistentDataObjectType.User:
					if ((PersistentDataUserEventType)eventType == PersistentDataUserEventType.LastDeviceChanged)
					{
						// If the last device changes while a measurement is running and this is
						// the current container, the list is cleared and the measurement page is
						// entered.
						IParameter measState = GetParameter("MeasState");
						if ((States)measState.Value == States.Running && currentAnnotationContainer)
						{
							fileExplorer.Clear();
							applicationController.OnEnterMeasurementPage();
						}
					}
					break;

				case PersistentDataObjectType.CalibrationSetup:
				case PersistentDataObjectType.Device:
				case PersistentDataObjectType.ProfileAnnotation:
				case PersistentDataObjectType.TemplateFolder:
					break;
			}
		}

		/// <summary>
		/// Shows progress and takes a system UI lock before starting the paste thread;
		/// PasteComplete undoes both.
		/// </summary>
		private void pasteButtonClick(object sender, System.EventArgs e)
		{
			form.ProgressIndicator.Visible = true;
			form.ProgressIndicator.BringToFront();
			pasteLock = form.AddLock(UserInterfaceLockType.System);

			DoPasteThread = new Thread(new ThreadStart(DoPaste));
			DoPasteThread.Name = "AnnotationPaste";
			DoPasteThread.Start();
		}

		private void DoPaste()
		{
			try
			{
				// pasteSuccess is set before the paste so that only an exception marks it false.
				pasteSuccess = true;
				form.ClipBoard.Paste(container, model.Localization);
			}
			catch(Exception ex)
			{
				pasteSuccess = false;
				pasteErrorString = ex.Message;
				return;
			}
			finally
			{
				// The finally block runs even after the return in catch, so PasteComplete is
				// invoked on success and on failure.
				form.Invoke(new EventHandler(PasteComplete));
			}
		}

		/// <summary>
		/// Clears the clipboard whether or not the paste succeeded, after showing and tracing any
		/// error text, and moves focus back to the paste button.
		/// </summary>
		private void PasteComplete(object sender, System.EventArgs e)
		{
			form.ProgressIndicator.Visible = false;
			form.RemoveLock(pasteLock);

			if (!pasteSuccess)
			{
				ShowMessageBox(pasteErrorString, PopUpButtons.Ok, PopUpSeverity.Error, null);
				DebugPrint.Trace("pasteError: " + pasteErrorString);
			}

			form.ClipBoard.Clear();
			activeElementManager.SetActive(pathPanel.PasteButton);
			fileExplorer.Invalidate();
		}

		private void pathPanel_NewNoteButtonClick(object sender, EventArgs e)
		{
			// No annotation is set, only the container, so the notes page is entered without an
			// existing note.
			NotesPageEnterArgs notesPageEnterArgs = new NotesPageEnterArgs();
			notesPageEnterArgs.container = container;
			notesPageEnterArgs.ExitPreviousPage = false;
			applicationController.EnterNotesPage(notesPageEnterArgs);
		}

		private void pathPanel_NewSoundButtonClick(object sender, EventArgs e)
		{
			ShowMessageBox(model.Localization.GetString("GUI.Explorer.SoundAnnotationPossible"),
				PopUpButtons.Ok, PopUpSeverity.Warning, 
				new MessageBoxClass.OnAnswered(OnAddAnnotationAnswered));

			// Records this container on the form as SoundAnnotationsContainer after the
			// information box is shown.
			form.SoundAnnotationsContainer = container;			
		}

		private void pathPanel_NewImageButtonClick(object sender, System.EventArgs e)
		{
			// Enters the camera page with only the container set, then closes any open child views
			// of this page.
			CameraPageEnterArgs cameraPageEnterArgs = new CameraPageEnterArgs();
			cameraPageEnterArgs.container = container;
			cameraPageEnterArgs.ExitPreviousPage = false;
			applicationController.EnterCameraPage(cameraPageEnterArgs);

			// Close all possible child views
			CloseAll();
		}

		private void form_StartedRecording(object sender, DynamicForm.StartRecordingEventArgs e)
		{
			pathPanel.RecordingImage.Visible = true;
			pathPanel.RecordingTime.Visible = true;
			pathPanel.RecordingTime.BringToFront();
		}

		private void form_StoppedRecording(object sender, EventArgs e)
		{
			pathPanel.RecordingImage.Visible = false;
			pathPanel.RecordingTime.SendToBack();
			pathPanel.RecordingTime.Visible = false;
		}

		private void form_RemainingTimeChanged(object sender, DynamicForm.RemainingTimeArgs e)
		{
			// Remaining seconds shown in TimeSpan form; 75 seconds gives 00:01:15.
			pathPanel.RecordingTimeText = TimeSpan.FromSeconds(e.RemainingSeconds).ToString();
		}
	}
}
