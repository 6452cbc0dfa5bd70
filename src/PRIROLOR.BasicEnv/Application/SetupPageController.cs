/*
 * Builds and runs the setup page: the "Setup" XML is parsed into a list of setup views, and a full
 * view built from the template's parameter nodes is appended unless the parsed type is
 * "NoFullView". Entering the page wires the title-bar edit and lock buttons and the view-tab
 * handler, and exiting removes them and saves the current view index in the user's display
 * settings. In edit mode, ParameterClick stores the clicked object and node, and the message-box
 * callbacks OnMoveAnswered and OnDeleteAnswered read them to copy an item from the full view into
 * the short view or remove it from there. The lock flow toggles the "SetupLockedMode" parameter
 * and the template's lock flag, optionally behind a password typed into the keyboard panel;
 * KeyBoardInputPanelClosed and the answer callbacks carry that flow on after each dialog.
 */
using System;

using System.Drawing;
using System.Collections;
using System.Xml;

using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	public class SetupPageController : PageController
	{
		/// <summary>
		/// Toggled by EditClick and forced back to false in ExitSetupPage, so each visit to the
		/// page starts outside edit mode.
		/// </summary>
		public bool editMode = false;
		/// <summary>
		/// Bound in the constructor to the "SetupLockedMode" setup parameter; its boolean value is
		/// the lock state that every lock handler below branches on.
		/// </summary>
		public IParameter setupLockMode;
		private SetupViewController viewController = null;
		/// <summary>
		/// Set by ParameterClick in edit mode and read later by OnMoveAnswered and
		/// OnDeleteAnswered, because the answer arrives in a separate callback.
		/// </summary>
		private object clickedObject = null;
		private SetupViewController.SetupNode node = null;
		/// <summary>
		/// XML tag of the clicked node, used to find or create the matching node in the short view
		/// when an item is moved.
		/// </summary>
		private string nodeLocalName = null;
		/// <summary>
		/// Static and null until FullViewName first runs, which refills it on every call;
		/// IsParamExculdedOnLock treats null as "nothing excluded".
		/// </summary>
		public static string[] excludeParamsOnLock = null;
		private IParameter uiParamLockTemplate = null;
		private IParameter uiParamUnLockTemplate = null;
		/// <summary>
		/// Compared against the trimmed password length in IsPasswordValid.
		/// </summary>
		private const short PASSWORD_MINLENGTH = 2;
		/// <summary>
		/// A password containing any of these characters is rejected by IsPasswordValid.
		/// </summary>
		private static char[] invalidChars = new char[] {'*','<','>','[',']','=','+','"','/','\\',',','.',';',':','$','@','¤','£','!'};
		/// <summary>
		/// Index of the constructor-built full view in viewList; it is only assigned when that view
		/// is added, otherwise it keeps its default of 0.
		/// </summary>
		private int indexOfFull;

		/// <summary>
		/// Returns the localized full-view name for the current template type, falling back to the
		/// SLM string when there is no template or the type is not listed. Views are told apart by
		/// comparing their Name with this result. Each call also rebuilds excludeParamsOnLock.
		/// </summary>
		private string FullViewName()
		{
			string viewName = model.Localization.GetString("GUI.SoundLevelmeter.SetupFullView");
			IPersistentDataTemplate template = model.CurrentTemplate;
			if (template != null) 
			{
				string templateTypeName = template.TemplateTypeName;
				switch (templateTypeName) 
				{
					case "SLM":
						viewName = model.Localization.GetString("GUI.SoundLevelmeter.SetupFullView");
						break;

					case "SLMLight":
						viewName = model.Localization.GetString("GUI.SoundLevelmeterLight.SetupFullView");
						break;

					case "CPB":
						viewName = model.Localization.GetString("GUI.FrequencyAnalyzer.SetupFullView");
						break;

					case "CPBLight1_1":
						viewName = model.Localization.GetString("GUI.FrequencyAnalyzer1_1Light.SetupFullView");
						break;

					case "CPBLight1_3":
						viewName = model.Localization.GetString("GUI.FrequencyAnalyzer1_3Light.SetupFullView");
						break;

					case "LoggingSLM":
						viewName = model.Localization.GetString("GUI.LoggingSLM.SetupFullView");
						break;

					case "EnhancedLoggingSLM":
						viewName = model.Localization.GetString("GUI.EnhancedLoggingSLM.SetupFullView");
						break;

					case "LoggingSLMLight":
						viewName = model.Localization.GetString("GUI.LoggingSLMLight.SetupFullView");
						break;

					case "LoggingSLM-M":
						viewName = model.Localization.GetString("GUI.LoggingSLMLight.SetupFullView");
						break;

					case "LoggingCPB":
						viewName = model.Localization.GetString("GUI.LoggingCPB.SetupFullView");
						break;

					case "LoggingCPBLight1_1":
						viewName = model.Localization.GetString("GUI.LoggingCPBLight1_1.SetupFullView");
						break;

					case "LoggingCPBLight1_3":
						viewName = model.Localization.GetString("GUI.LoggingCPBLight1_3.SetupFullView");
						break;

					case "LoggingCPB-M1_3":
						viewName = model.Localization.GetString("GUI.LoggingCPBLight1_3.SetupFullView");
						break;

					case "EnhancedLoggingCPB":
						viewName = model.Localization.GetString("GUI.EnhancedLoggingCPB.SetupFullView");
						break;

					case "FFT":
						viewName = model.Localization.GetString("GUI.FFTAnalyzer.SetupFullView");
						break;

					case "BA":
						viewName = model.Localization.GetString("GUI.BuildingAcoustics.SetupFullView");
						break;

					case "DUALCHBA":
						viewName = model.Localization.GetString("GUI.BuildingAcoustics.SetupFullView");
						break;

					case "RT":
						viewName = model.Localization.GetString("GUI.ReverberationTime.SetupFullView");
						break;

					case "SI":
						viewName = model.Localization.GetString("GUI.SoundIntensity.SetupFullView");
						break;
				}
			}

			// Hide the following parameters when LockSetupMode Is true.
			excludeParamsOnLock = new string[4];
			excludeParamsOnLock[0] = "ToleranceWindowNumber";
			excludeParamsOnLock[1] = "ToleranceFor";
			excludeParamsOnLock[2] = "TransducerId";			
			excludeParamsOnLock[3] = "TransducerId-Ch2";

			return viewName;
		}

		/// <summary>
		/// Order matters: the parameter groups reader runs first, then the "Setup" XML is parsed
		/// (setting type and adding parsed views), and only then is the full view appended, so it
		/// always ends up last.
		/// </summary>
		public SetupPageController(IModel model, DynamicForm parent, ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader) : base(model,parent)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;

			BKXmlTextReader readGroups = GetXmlReader(model.TemplateModel.SetupParameterGroups());
			ReadGroups rg = new ReadGroups(model, form, readGroups, parameterGroups, selectionCollections);

			setupLockMode = model.SetupParameters["SetupLockedMode"];
			
			ParseObject(xmlReader, "Setup");
			
			// type comes from the "Type" element handled in ParseElement; any value other than
			// "NoFullView" gets a full view.
			if (type != "NoFullView") 
			{
				BKXmlTextReader xmlFullReader = GetXmlReader(model.TemplateModel.SetupParameterNodes());
				SetupViewController view = new SetupViewController(model, parent, parameterGroups, selectionCollections, xmlFullReader, false, "", this);
				// Taken before Add, so it equals the index the full view receives.
				this.indexOfFull = viewList.Count;
				this.viewList.Add(view);
			}

			// Views show as tabs only when there is more than one; a lone short view or lone full
			// view is untabbed.
			int viewCount = viewList.Count;
			for (int i = 0; i < viewCount; i++) 
			{
				((SetupViewController)viewList[i]).TabbedView = viewCount > 1;
			}

			Enter += new EnterPageHandler(EnterSetupPage);
			Exit += new EventHandler(ExitSetupPage);

			Visible = false;
			LocalTitle = "GUI.SETUP";

			ConnectToLocalization();
			
			Controller.pageName = "";

			// Templates for the keyboard panel used to enter a new password when locking and to
			// type it back when unlocking.
			uiParamLockTemplate = GetParameter("PadLock");
			uiParamUnLockTemplate = GetParameter("PadUnLock");
		}

		/// <summary>
		/// The tab Selected handler is detached while the tabs are rebuilt and reattached
		/// afterward; removing a delegate that is not subscribed does nothing, so repeated entries
		/// leave exactly one subscription.
		/// </summary>
		private void EnterSetupPage(object sender, PageEnterArgs e)
		{
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			bool backPage = e.BackPage;

			// Toggle button to setup editmode (on screen setup)
			form.TitlePanel.FunctionButton.ImageName = "EDIT";
			// Added on every entry and removed in ExitSetupPage and Dispose, keeping one
			// subscription per visit.
			form.TitlePanel.FunctionButton.Click += new EventHandler(EditClick);

			// Toggle button for locking parts of changeable parameters
			if (setupLockMode.ValueBoolean)
			{
				form.TitlePanel.LockSetupButton.ImageName = "LOCKSETUP";
			}
			else
			{
				form.TitlePanel.LockSetupButton.ImageName = "UNLOCKSETUP";
			}
			
			form.TitlePanel.LockSetupButton.Click += new EventHandler(LockSetupClick);
			int viewCount = UpdateViewTabs(true);
			form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

			if (e.SinglePageMode) 
			{
				form.TitlePanel.ChangeApplicationPossible(false, false);
				form.ViewTabPanel.Visible = (viewList.Count > 1);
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
				form.ViewTabPanel.Visible = (viewList.Count > 1);
				form.StatusPanel.Visible = false;
			}

			DisplaySettings displaySettings = default(DisplaySettings);
			model.CurrentUser.Preferences.GetDisplaySettings(out displaySettings);
			// The saved view index is only restored when it is in range; e.g. a saved 2 with two
			// views is ignored and currentView keeps its value.
			if (displaySettings.setupView < viewCount)
				currentView = displaySettings.setupView;
			// A requested active parameter always opens the full view, since that is where every
			// parameter can be found.
			if (e is SetupPageEnterArgs && ((SetupPageEnterArgs)e).ActiveParameter != null)
			{
				currentView = indexOfFull;
			}
			form.ViewTabPanel.SelectedIndex = currentView;

			SetupViewController viewController = (SetupViewController) viewList[currentView];
			viewController.OnEnter();
			
			if (e is SetupPageEnterArgs && ((SetupPageEnterArgs)e).ActiveParameter != null)
			{
				viewController.SetParameterActive(((SetupPageEnterArgs)e).ActiveParameter);
			}
			else
			{
				viewController.activeElementManager.SetActive(form.TitlePanel.ReturnButton);
			}
			// Only the listed instrument types update the edit button's visibility here; for other
			// types it is left as it was.
			switch(model.InstrumentType) 
			{
				case InstrumentTypes.Type2250:
				case InstrumentTypes.Type2270:
				case InstrumentTypes.Type2250Light:
					form.TitlePanel.FunctionButton.Visible = ((ModelMode)model.SystemParameters["ModelMode"].Value != ModelMode.NoMeasurement);
					break;			
			}

			form.TitlePanel.LockSetupButton.Visible = ((ModelMode)model.SystemParameters["ModelMode"].Value != ModelMode.NoMeasurement);
				
			form.TitlePanel.FunctionButton.Text = model.Localization.GetString("GUI.General.Edit");
		}

		/// <summary>
		/// Mirrors EnterSetupPage: handlers are removed and currentView is written to the user's
		/// display settings so the next entry can restore it.
		/// </summary>
		private void ExitSetupPage(object sender, EventArgs e)
		{
			// Toggle button to setup editmode (on screen setup)
			form.TitlePanel.FunctionButton.Click -= new EventHandler(EditClick);

			// Toggle button for locking parts of changeable parameters
			form.TitlePanel.LockSetupButton.Click -= new EventHandler(LockSetupClick);
			form.TitlePanel.LockSetupButton.Visible = false;
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			DisplaySettings displaySettings = default(DisplaySettings);
			model.CurrentUser.Preferences.GetDisplaySettings(out displaySettings);
			displaySettings.setupView = currentView;
			model.CurrentUser.Preferences.SetDisplaySettings(displaySettings);

			((SetupViewController) viewList[currentView]).OnExit();
			form.TitlePanel.FunctionButton.Visible = false;

			// Ensure that editmode is off when exiting setup so it won't be a trap when you enter next time.
			if (editMode) 
			{
				editMode = false;
			}
		}

		/// <summary>
		/// Toggles edit mode and shows it in the title; leaving edit mode puts the page title back.
		/// </summary>
		private void EditClick(object sender, EventArgs e)
		{
			form.TitlePanel.FunctionButton.IsActive = true;
			if (editMode) 
			{
				form.TitlePanel.TitleText = Title;
				editMode = false;
			}
			else 
			{
				// Show info about mode in header and say that new parameters may be added and that old can be removed...
				form.TitlePanel.TitleText = model.Localization.GetString("GUI.General.EditMode");
				editMode = true;
			}		
		}

		/// <summary>
		/// When locked, a template password (anything other than empty or the "##" marker) must be
		/// typed to unlock; otherwise it unlocks at once. When unlocked, the user is asked whether
		/// to protect the lock with a password, which needs a current template.
		/// </summary>
		private void LockSetupClick(object sender, EventArgs e)
		{
			form.TitlePanel.LockSetupButton.IsActive = true;
			if (setupLockMode.ValueBoolean) 
			{
				// "##" is the value written whenever the setup is locked without a password or
				// unlocked, so it means "no password set".
				if (model.CurrentTemplate != null && model.CurrentTemplate.PasswordInfo != string.Empty && model.CurrentTemplate.PasswordInfo != "##")
				{
					ShowKeyBoardInputPanel(this.uiParamUnLockTemplate,new Point(0,20),string.Empty);
				} 
				else 
				{
					setupLockMode.SetValue(false);
					if (model.CurrentTemplate != null)
					{
						model.CurrentTemplate.IsTemplateLocked = false;
					}
					form.TitlePanel.LockSetupButton.ImageName = "UNLOCKSETUP";
					ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupExit"), PopUpSeverity.Information);	
				}
			}
			else 
			{
				if (model.CurrentTemplate != null)
				{
					ShowMessageBox(model.Localization.GetString("GUI.General.IsPasswordProtection"), PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnPasswordLockDecision));
				}
				else
				{
					ShowMessageBox(model.Localization.GetString("GUI.General.NoTemplateForPassword"), PopUpSeverity.Warning);
				}
			}
		}

		/// <summary>
		/// Serves both the lock and the unlock keyboard panels, telling them apart by the current
		/// lock state: unlocked means a new password was typed, locked means an unlock attempt.
		/// </summary>
		protected override void KeyBoardInputPanelClosed(bool ok)
		{
			base.KeyBoardInputPanelClosed (ok);
			if (ok)
			{
				if (!setupLockMode.ValueBoolean)
				{
					// IsPasswordValid also stores the password on the template when it passes.
					if (!IsPasswordValid(this.keyBoardInputPanelString))
					{
						ShowMessageBox(model.Localization.GetString("GUI.General.InvalidPassword"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnInvalidPasswordAnswered));
						return;
					}
					setupLockMode.SetValue(true);
					model.CurrentTemplate.IsTemplateLocked = true;
					form.TitlePanel.LockSetupButton.ImageName = "LOCKSETUP";
					ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupEnterPassword"), PopUpSeverity.Information);	
				}
				else
				{
					// Plain string comparison with the stored password; on a match the stored
					// value is reset to "##" so the next lock starts without a password.
					if (model.CurrentTemplate.PasswordInfo != this.keyBoardInputPanelString)
					{
						ShowMessageBox(model.Localization.GetString("GUI.General.IncorrectPassword"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnIncorrectPasswordAnswered));
					}
					else
					{
						setupLockMode.SetValue(false);
						model.CurrentTemplate.IsTemplateLocked = false;
						form.TitlePanel.LockSetupButton.ImageName = "UNLOCKSETUP";
						model.CurrentTemplate.PasswordInfo = "##";
						ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupExit"), PopUpSeverity.Information);	
					}
				}
			}
			else
			{
				// Cancelling the new-password panel still locks the setup, just without a
				// password.
				if (!setupLockMode.ValueBoolean)
				{
					setupLockMode.SetValue(true);
					model.CurrentTemplate.IsTemplateLocked = true;
					form.TitlePanel.LockSetupButton.ImageName = "LOCKSETUP";
					model.CurrentTemplate.PasswordInfo = "##";
					ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupEnter"), PopUpSeverity.Information);	
				}
				else
				{					
					// Cancelling the unlock panel is handled like a wrong password.
					ShowMessageBox(model.Localization.GetString("GUI.General.IncorrectPassword"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnIncorrectPasswordAnswered));
				}
			}
		}

		/// <summary>
		/// The length rule uses the trimmed string, but the untrimmed string is what gets stored: "
		/// a " trims to "a" (length 1 &lt; 2) and fails, "ab" passes, "a.b" fails on '.'.
		/// </summary>
		private bool IsPasswordValid(string keyBoardInputPanelString)
		{
			if (keyBoardInputPanelString.Trim().Length < PASSWORD_MINLENGTH)
				return false;
			if (keyBoardInputPanelString.IndexOfAny(invalidChars) >= 0)
				return false;
			model.CurrentTemplate.PasswordInfo = keyBoardInputPanelString;
			return true;
		}

		/// <summary>
		/// Yes opens the password panel and the lock happens in KeyBoardInputPanelClosed; No locks
		/// straight away with the "##" no-password marker.
		/// </summary>
		protected virtual void OnPasswordLockDecision(PopUpAnswer answer)
		{
			if(answer == PopUpAnswer.Yes)
			{
				ShowKeyBoardInputPanel(uiParamLockTemplate,new Point(0,20), string.Empty);
			}
			else
			{
				model.CurrentTemplate.PasswordInfo = "##";
				setupLockMode.SetValue(true);
				model.CurrentTemplate.IsTemplateLocked = true;
				form.TitlePanel.LockSetupButton.ImageName = "LOCKSETUP";
				ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupEnter"), PopUpSeverity.Information);	
			}
		}

		/// <summary>
		/// Ok reopens the new-password panel; any other answer leaves the setup unlocked.
		/// </summary>
		protected virtual void OnInvalidPasswordAnswered(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Ok)
			{
				ShowKeyBoardInputPanel(uiParamLockTemplate,new Point(0,20),string.Empty);
			}
		}

		/// <summary>
		/// Ok sets the lock again and keeps it in place; any other answer changes nothing.
		/// </summary>
		protected virtual void OnIncorrectPasswordAnswered(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Ok)
			{
				setupLockMode.SetValue(true);
				if (model.CurrentTemplate != null)
				{
					model.CurrentTemplate.IsTemplateLocked = true;
				}
				form.TitlePanel.LockSetupButton.ImageName = "LOCKSETUP";
			}
		}

		/// <summary>
		/// Detaches every handler this class attached; base.Dispose sits in finally so it still
		/// runs if detaching throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try 
				{
					lock(this) 
					{
						if (disposing) 
						{
							Enter -= new EnterPageHandler(EnterSetupPage);
							Exit -= new EventHandler(ExitSetupPage);
							form.TitlePanel.FunctionButton.Click -= new EventHandler(EditClick);
							form.TitlePanel.LockSetupButton.Click -= new EventHandler(LockSetupClick);
							form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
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
		/// "Type" is normalized so anything other than "Standard" or "NoFullView" becomes
		/// "Standard". A "View" named like the full view is disposed and dropped, because the
		/// constructor builds the full view itself from the template nodes.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch (name) 
			{
				case "Type":
					xmlReader.Read();
					type = xmlReader.Value;
					if (type != "Standard" && type != "NoFullView")
					{
						type = "Standard";
					}
					break;
				case "View":
					ViewController newView = new SetupViewController(model, (DynamicForm) parent, parameterGroups, selectionCollections, xmlReader, true, this.FullViewName(), this);
					if (newView.Name == this.FullViewName()) 
					{
						newView.Dispose();
						break;
					}
					viewList.Add(newView);
					break;
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		/// <summary>
		/// Writes the Type and every view except the full view, so the full view is rebuilt from
		/// the template each time rather than read back from this XML.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Setup" );

			xmlTextWriter.WriteElementString("Type", type);

			int viewCount = viewList.Count;

			for(int i=0; i < viewCount; i++) 
			{
				if (((ViewController)viewList[i]).Name != this.FullViewName())
				{
					((SetupViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
				}
			}

			xmlTextWriter.WriteEndElement();
		}

		/// <summary>
		/// Returns true when this method has handled the click by showing a message, and false to
		/// leave the click to normal processing. In edit mode a full-view click offers a move and
		/// any other view offers a delete. Outside edit mode, a locked setup blocks clicks except
		/// on excluded or disabled parameters.
		/// </summary>
		internal bool ParameterClick(SetupViewController viewController, object clickedObject, SetupViewController.SetupNode node)
		{
			bool fullViewClick = false;
			this.viewController = viewController;
			this.node = node;
			
			if (viewController.Name == this.FullViewName()) 
			{			
				// If Click in full setup View 
				fullViewClick = true;
			}

			if (editMode) 
			{
				this.clickedObject = clickedObject;
				this.nodeLocalName = node.XMLTag;

				if (fullViewClick) 
				{
					ShowMessageBox(model.Localization.GetString("GUI.General.MoveNode"), PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnMoveAnswered));
				}
				else 
				{
					ShowMessageBox(model.Localization.GetString("GUI.General.DeleteNode"), PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnDeleteAnswered));
				}
				
				return true;
			}
			else 
			{
				if (setupLockMode.ValueBoolean) 
				{
					// Excluded Params are still active.
					if (clickedObject is IParameter && IsParamExculdedOnLock((IParameter)clickedObject))
					{
						return false;
					}
					else if (clickedObject is IParameter && !((IParameter)clickedObject).Enabled)
					{
						return false;
					}
					else 
					{
						ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupInfo"), PopUpSeverity.Information);
						return true;
					}
				}
				else 
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Linear scan by parameter name; false when the exclusion list has not been built yet.
		/// </summary>
		public static bool IsParamExculdedOnLock(IParameter parameter)
		{
			if (excludeParamsOnLock != null)
			{
				int count = excludeParamsOnLock.Length;
				for (short i=0; i < count; i++)
				{
					if  (parameter.Name ==  excludeParamsOnLock[i])
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// On Yes, marks the template dirty and uses the last view that is not the full view as the
		/// short view, returning if there is none. A parameter is added to the short counterpart of
		/// its full-view group; a selection group is added to the matching parameter configuration.
		/// When no matching group or configuration exists, it goes to the node with the clicked
		/// node's tag, or into a new node.
		/// </summary>
		protected virtual void OnMoveAnswered(PopUpAnswer answer)
		{
			string paramGroupName = "";
			if (answer == PopUpAnswer.Yes)
			{
				int viewCount = viewList. Count;
				SetupViewController shortSetupView = null;
				IParameter p = clickedObject as IParameter;
				IParameter templateDirty = GetParameter("TemplateDirty");
				form.Dispatcher.PutParameter(templateDirty, true);
				for (int i=0; i < viewCount; i++) 
				{
					if (((ViewController)viewList[i]).Name != this.FullViewName())
					{
						shortSetupView = (SetupViewController) viewList[i];
					}
				}
				if (shortSetupView == null)
				{
					return;
				}
				if (p != null) 
				{
					foreach (UserInterfaceParameterCollection pg in parameterGroups)
					{
						// Full view parameter collections contains tag _INTERNAL_ 
						if (pg.Name.IndexOf("_INTERNAL_ ") != -1 && pg[p.Name] != null)
						{
							paramGroupName = pg.Name;
							break;
						}
					}

					// e.g. "_INTERNAL_ FullInput" becomes "ShortInput"; if no group matched, the
					// name is empty.
					string shortParamGroupName = paramGroupName.Replace("Full", "Short").Replace("_INTERNAL_ ","");
					foreach (UserInterfaceParameterCollection pg in parameterGroups) 
					{
						if (pg.Name == shortParamGroupName) 
						{
							if (pg[p.Name] != null) 
							{
								ShowMessageBox(model.Localization.GetString("GUI.General.LeafExists"), PopUpSeverity.Warning);
							}
							else 
							{
								shortSetupView.AddLeafNode(p, shortParamGroupName);
							}
							return;
						}
					}

					// If paramgroup doesn't exists... 
					UserInterfaceParameterCollection paramCollection = new UserInterfaceParameterCollection(model);
					paramCollection.Name = shortParamGroupName;
					paramCollection.Add(p);
					parameterGroups.Add(paramCollection);

					foreach (SetupViewController.SetupNode node in shortSetupView.Nodes)
					{
						if (node.XMLTag == nodeLocalName)
						{
							node.AddParameterGroup(paramCollection);
							return;
						}
					}

					shortSetupView.AddNode(paramCollection, nodeLocalName);
				}
				else 
				{
					SetupViewController.SelectionGroup sg = (SetupViewController.SelectionGroup)clickedObject;
					// The selection's own collection is used when there is one, else the group's
					// parameter collection.
					UserInterfaceParameterCollection uc = sg.selection != null ? sg.selection.collection : (UserInterfaceParameterCollection)sg.parameterCollection;
					paramGroupName = ((UserInterfaceParameterCollection)sg.parameterCollection).Name;
					IParameter newParameter = GetParameter(sg.parameterName);
					foreach (SetupViewController.SetupNode node in shortSetupView.Nodes)
					{
						for (int i = 0; i < node.nodeItems.Count; i++)
						{
							if (node.nodeItems[i] is SetupViewController.ParameterConfiguration)
							{
								SetupViewController.ParameterConfiguration pc = (SetupViewController.ParameterConfiguration)node.nodeItems[i];
								if (pc.name == uc.Name)
								{
									// An existing configuration that already has this parameter
									// gets only a warning, so no duplicate leaf is added.
									if (pc.ConnectedToParameter(newParameter))
									{
										ShowMessageBox(model.Localization.GetString("GUI.General.LeafExists"), PopUpSeverity.Warning);
									}
									else
									{
										shortSetupView.AddLeafNode(node, pc, sg, newParameter);
									}
									return;
								}
							}
						}
					}

					foreach (SetupViewController.SetupNode node in shortSetupView.Nodes)
					{
						if (nodeLocalName == node.XMLTag)
						{
							node.AddConfigurationGroup(uc, newParameter);
							return;
						}
					}

					// Uses the collection chosen above, so this path also works without a selection.
					shortSetupView.AddNode(uc, nodeLocalName, newParameter);
				}
			}
		}

		/// <summary>
		/// On Yes, marks the template dirty, picks the short view the same way as OnMoveAnswered,
		/// and removes the clicked parameter or selection group from it.
		/// </summary>
		protected virtual void OnDeleteAnswered(PopUpAnswer answer)
		{
			string paramGroupName = "";
			if (answer == PopUpAnswer.Yes)
			{
				int viewCount = viewList. Count;
				SetupViewController shortSetupView = null;
				IParameter templateDirty = GetParameter("TemplateDirty");
				form.Dispatcher.PutParameter(templateDirty, true);
				for (int i=0; i < viewCount; i++) 
				{
					if (((ViewController)viewList[i]).Name != this.FullViewName())
					{
						shortSetupView = (SetupViewController) viewList[i];
					}
				}
				IParameter p = clickedObject as IParameter;
				if (p != null)
				{
					foreach (UserInterfaceParameterCollection pg in parameterGroups)
					{
						// Short view parameter collections does not contains tag _INTERNAL_ 
						if (pg.Name.IndexOf("_INTERNAL_ ") == -1 && pg[p.Name] != null)
						{
							paramGroupName = pg.Name;
							break;
						}
					}

					shortSetupView.RemoveLeaf(p, paramGroupName);
				}
				else 
				{
					SetupViewController.SelectionGroup sg = (SetupViewController.SelectionGroup)clickedObject;
					IParameter parameter = GetParameter(sg.parameterName);
					shortSetupView.RemoveLeaf(sg, parameter);					
				}
			}
		}
	}
}
