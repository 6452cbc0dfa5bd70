namespace PRIROLOR.BasicEnv.Application {
	using System;
	using System.Data;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.IO; 
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;
	using System.Text;
	using PRIROLOR.BasicEnv.DebugTraces;
	using PRIROLOR.BasicEnv.Hardware;
	using PRIROLOR.BasicEnv.Storage;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.Win32;
	using PRIROLOR.BasicEnv.Application.MessageSystem;

#if (!M2601) && (!M2231)
	using PRIROLOR.Platform.Utility.Win32;
#endif
	using PRIROLOR.Platform.Utility.DotNETExtensions.System; // Hide that we are using older version of .NET when compiling for Toptuna

	public partial class Model : ITemplateModelSupport, IModel, IDisposable {
		/// <summary>Handles Automatic Calibration Reminders and Upgrade Software.</summary>
		[SuppressMessage("Microsoft.Reliability", "CA2007:ConsiderCallingConfigureAwaitOnTheResultOfATask", Justification = "Obsolete code")] //Attribute added while porting deprecated code
		private object StartupUser() {
			string resultText;

			string upgradeInfo;
			long upgradeSize;
			bool upgradeFlag;
			string updateResult = Upgrade.CheckDevices(this, out upgradeInfo, out upgradeSize, out upgradeFlag);

			string errorMessage;
			if (UpdateSoftware.GetResultText(updateResult, out errorMessage)) {
				ShowMessage(Localization.GetString("GUI.Upgrade.SoftwareUpdateSucess"), PopUpSeverity.Information, 20);
			} else if (errorMessage.Length > 0) {
				ShowMessage(errorMessage, PopUpSeverity.Error, 20);
			} 
			
			UpdateSoftware.Cleanup(updateResult);

			if (showAccreditedCalibration && persistentData.TransducerDatabase.CalibrationSetup.LastCalibration == persistentData.TransducerDatabase.CalibrationSetup.DefaultAccreditedCalibrationDateTime && persistentData.TransducerDatabase.CalibrationSetup.AutomaticCalibrationReminder == AutomaticCalibrationReminder.On) {  //Ugly check to see if date has been set
				resultText = Localization.GetString("GUI.Calibration.CalibrationAccredited") + "\n\n" + Localization.GetString("GUI.Calibration.NoLastCalibrationDate");
				QueryUser(resultText, PopUpButtons.Ok, PopUpSeverity.Information);
			} else {
				DateTime today = DateTime.Now;
				today = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);
				//Accredited calibration message
				if (showAccreditedCalibration) {
					DateTime given = persistentData.TransducerDatabase.CalibrationSetup.NextAccreditedCalibrationDateTime;
					if (given.Ticks <= today.Ticks) { //days overdue or today
						if (persistentData.TransducerDatabase.CalibrationSetup.AutomaticCalibrationReminder == AutomaticCalibrationReminder.On) {
							if (persistentData.TransducerDatabase.CalibrationSetup.AccreditedReminder == AutomaticCalibrationReminder.On) {
								IParameter lastParameter = ParameterFactory.CreateScalarParameter("LastCalibration", ParameterDataType.DateTime);
								lastParameter.Value = persistentData.TransducerDatabase.CalibrationSetup.LastCalibration;
								Localization.Localize(lastParameter, lastParameter.Name);
								IParameter nextParameter = ParameterFactory.CreateScalarParameter("NextCalibration", ParameterDataType.DateTime);
								nextParameter.Value = persistentData.TransducerDatabase.CalibrationSetup.NextCalibration;
								Localization.Localize(nextParameter, nextParameter.Name);
								resultText = Localization.GetString("GUI.Calibration.CalibrationAccredited");
								resultText += "\r\n\r\n";
								resultText += lastParameter.LocalName;
								resultText += ": ";
								resultText += lastParameter.ValueDateTime.ToString(SystemParameters["DateFormat"].ValueString, PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
								resultText += "\r\n" + nextParameter.LocalName;
								resultText += ": ";
								resultText += nextParameter.ValueDateTime.ToString(SystemParameters["DateFormat"].ValueString, PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
								resultText += "\r\n\r\n" + Localization.GetString("GUI.Calibration.CalibrationContact");
								PopUpAnswer answer = QueryUser(resultText, PopUpButtons.OkAndCheckBox, PopUpSeverity.Information, Localization.GetString("GUI.General.MessageBoxPrompt"));
								this.PersistentData.TransducerDatabase.CalibrationSetup.NextAccreditedCalibrationDateTime = today.AddDays(7);
								if (answer == PopUpAnswer.OKShowMessage) {
									persistentData.TransducerDatabase.CalibrationSetup.AccreditedReminder = AutomaticCalibrationReminder.Off;
								}
							}
						}
					}
				}  
			}
#region Load user

			if (currentUser == null) {
				throw new System.InvalidOperationException("Model.StartupUser - No user established");
			}
			ModelPerformance.Start(ModelPerformanceType.ModelStartupUser);

			try {
				if (modelMode != ModelMode.Pulse) {
					DebugPrint.Trace("StartUpUser " + currentUser.Name + "InitialLastMeasState: " + currentUser.initialLastMeasState.ToString());
					DebugPrint.Trace("StartUpUser LastMeasState: " + currentUser.LastMeasState.ToString());
				}
				if (CurrentUser.initialLastMeasState != States.Running) {
					currentUser.initialLastMeasState = currentUser.LastMeasState; // remembered for template loading at restart
				}
				if (modelMode != ModelMode.Pulse) {
					DebugPrint.Trace("StartUpUser InitialLastMeasState 2: " + currentUser.initialLastMeasState.ToString());
				}

				IPersistentDataDevice newDevice = currentUser.LastDevice;
				if (newDevice == null || !newDevice.IsValid || newDevice.IsReadOnly) {
					newDevice = currentUser.MainDevice;
				}
				if (newDevice == null || !newDevice.IsValid) {
					throw new System.InvalidOperationException(
							String.Format("Cannot initialize user: '{0}' - 'Internal Disk' not available", currentUser.Name)
					);
				}
				this.CurrentDevice = newDevice;

				IPersistentDataJob newJob = currentUser.LastJob;
				if (newJob == null && currentDevice != null || newJob.Device.IsReadOnly) {
					newJob = currentDevice.TopJob;
				}
				this.CurrentProject = null;
				if ((ModelMode)systemParameters["ModelMode"].Value != ModelMode.Pulse) {
					this.CurrentJob = newJob;
				}
				systemParameters["ProjectDirty"].SetValue(false);
				systemParameters["TemplateDirty"].SetValue(false);

				// Determine Project/Template to load - NOT AUTO-LOAD
				IPersistentDataProject autoLoadProject = currentUser.LastProject;
				if (autoLoadProject != null) {
					if (!autoLoadProject.IsValid || autoLoadProject.Device.IsReadOnly) {
						autoLoadProject = null;
					}
				}
				autoLoadProject = recoveredProject;
				if (autoLoadProject != null) {
					return autoLoadProject;
				}

				IPersistentDataTemplate userLastTemplate = currentUser.LastTemplate;
				// in pulse mode LastTemplate is the Template saved on current device 
				if ((ModelMode)systemParameters["ModelMode"].Value == ModelMode.Pulse && pulseTemplateEdit != null) {
					userLastTemplate = this.pulseTemplateEdit;   // template received from Pulse Software
				}

				if (userLastTemplate == null) {
					IPersistentDataTemplateCollection topTemplates = currentUser.TopTemplateFolder.Templates;
					if (topTemplates.Count == 0) {
						QueryUser(
							string.Format(this.localizationManager.GetString("GUI.Warning.NoTemplatesFound"), currentUser.Name),
							PopUpButtons.Ok,
							PopUpSeverity.Warning
						);
						this.SwitchMultiUser(true); // Toggles UserSwitch state, changes .DoubleKey, setups new screen and swaps menus
						return null;
					}
					// Default to loading the SLM template, load first if not found
					foreach (IPersistentDataTemplate templateFoundInCollection in topTemplates) {
						if (templateFoundInCollection.TemplateTypeName == "SLM") {
							userLastTemplate = templateFoundInCollection;
							break;
						}
					}
					if (userLastTemplate == null) {
						userLastTemplate = topTemplates[0];
					}
				}
				return userLastTemplate;
			} finally {
				if (modelMode == ModelMode.Instrument) {
					// Power On Alarm
					Alarm alarm = new Alarm(this, Alarm.Type.Allways);
					alarm.Text = Localization.GetString("NotificationMsg." + alarm.MessageTag + ".PowerOn");
					alarm.Set = true;
					alarm.Dispose();
					alarm = null;

					// Create permanent 'Internal Battery Low' alarm
					if (this.internalBatteryLowAlarm == null) {
						this.internalBatteryLowAlarm = new InternalBatteryLowAlarm(this);
					}

					//Create permanent 'Trigger Input Voltage Low' alarm
					if (this.triggerInputVoltageLowAlarm == null) {
						this.triggerInputVoltageLowAlarm = new TriggerInputVoltageLowAlarm(this);
					}

					//Create permanent 'Trigger Status' alarm - it will be active in E-drive only
					if (this.LevelTriggerEventsAlarm == null) {
						this.LevelTriggerEventsAlarm = new LevelTriggerEventsAlarm(this);
					}
					systemParameters["TriggerInputVoltageStatus"].Undefined = true;

					// Internal disk space alarm
					if (this.diskSpaceAlarm == null) {
						this.diskSpaceAlarm = new DiskSpaceAlarm(this);
					}

					// SMS & DynDNS
					if (this.smsReceive == null) {
						this.smsReceive = new SMSReceive(this);
						this.AddMessage(this.smsReceive);
					} 

					if (this.dynDNS == null) {
						this.dynDNS = new DynDNS(this);
						this.AddMessage(this.dynDNS);
					} 
				}
				ModelPerformance.End(ModelPerformanceType.ModelStartupUser);
			}

#endregion Load user
		}


		/// <summary>Emergency shutdown, probably due to low battery.</summary>
		/// <returns><c>true</c> if shutting down/user changed.</returns>
		internal bool ModelEmergencyPowerOff() {
			try {
				LogMessage("ModelEmergencyPowerOff - current state: '{0}'", stateMachine.CurrentState);

				if (stateMachine.IsNormalOperation) {
					commands["Shutdown"].Execute("EmergencyPowerOff");
				} else {
					EmergencyShutdown();
				}
			} catch (Exception ex) {
				string text = GetFullExceptionText(ex, "Could not perform Emergency PowerOff of instrument");
				LogMessage(text);
				QueryUser(text, PopUpButtons.Ok, PopUpSeverity.Error);
				throw;
			}
			return false;
		}


		private bool ModelLoadProject(IPersistentDataProject newProject) {
			ModelPerformance.Start(ModelPerformanceType.ModelLoadProject);

			if (newProject == null) {
				LogMessage("ModelLoadProject: newProject == null");
				throw new System.ArgumentNullException(
					"newProject",
					"Model.ModelLoadProject must be given a non-blank 'newProject' argument"
				);
			}
			PersistentDataLockType dataType = PersistentDataLockType.Shared;
			IPersistentDataLock projectLock = newProject.Lock(dataType);
			if (projectLock == null) {
				LogMessage("ModelLoadProject: Project is locked");
				QueryUser(localizationManager.GetString("GUI.Warning.LoadProjectLocked"), PopUpButtons.Ok, PopUpSeverity.Information);
				return false;
			}
			templateModelRestartEnabled = false;
			try {
				templateModel.CloseProject(); // close current project
				if (!stateMachine.IsLoggingIn) {
					CurrentProject = null; // This returns mode to Start
				}
				CurrentJob = newProject.ParentJob;

				bool setupLocked = SetupParameters["SetupLockedMode"].ValueBoolean;
				if (!this.templateModel.LoadFromProject(newProject, false)) {
					if (stateMachine.IsLoggingIn) {
						if (RestartingLoggingTemplate(currentUser.initialLastMeasState)) {
							string message = newProject.Name + " ";
							message += this.localizationManager.GetString("GUI.Warning.IncompleteProject");
							QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Warning);
						}
					} else {
						string message = newProject.Name + " ";
						message += this.localizationManager.GetString("GUI.Warning.IncompleteProject");
						QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Warning);
					}
					LogMessage("ModelLoadProject: Incomplete project");
				}
				UpdateSetupLockMode(setupLocked);

				if (!GetCurrentTransducer(TChannels.Ch1).IsTemporaryTransducer) {
					// temporary Transducer must not be restored to data base, but it may be needed again at the end of the project
					UpdateCurrentTransducer(TChannels.Ch1);
				}


				if (!GetCurrentTransducer(TChannels.Ch2).IsTemporaryTransducer) {
					UpdateCurrentTransducer(TChannels.Ch2);
				}
				// update transducer information at the time when this project was saved
				loadingProject = true;  // to avoid DetachOccupation in case the transducer is in 'temporary mode'
				CurrentProject = newProject;
				loadingProject = false;
				templateModel.CompletedLoadFromProject(newProject);
				// update transducer dependent information		
				systemParameters["ProjectDirty"].SetValue(false);
				systemParameters["TemplateDirty"].SetValue(false);
				if (traceParameterUsage.TraceInfo) {
					TraceAllParameterUsage("Before IModelUser.LoadProject");
				}
				for (int i = 0, n = this.modelUsers.Count; i < n; i++) {
					IModelUser modelUser = this.modelUsers[i];
					modelUser.LoadProject(newProject);
					modelUser.AttachParameters();
				}
				if (traceParameterUsage.TraceInfo) {
					TraceAllParameterUsage("After IModelUser.LoadProject");
				}

				if (newProject.IsHidden) {
					// Avoid asking for the hidden project to be stored
					string name = newProject.Name;
					CurrentProject = null;
					IParameter param = systemParameters["ProjectName"];
					param.ValueString = name;
					newProject.Delete();
				}
				if (CurrentProject != null) {
					loadedProjectTemplatePath = CurrentProject.TemplatePath;
					LogMessage("ModelLoadProject: Project loaded: " + currentProject.StorageFolder.FullPath + " - " + currentProject.ApplicationDescription + ", EnvVersion: " + currentProject.EnvVersion);
				} else {
					loadedProjectTemplatePath = null;
					LogMessage("ModelLoadProject: No project loaded");
				}

				templateModel.Start();
			} finally {
				if (projectLock != null) {
					projectLock.Unlock();
				}
				templateModelRestartEnabled = true;
			}

			ModelPerformance.End(ModelPerformanceType.ModelLoadProject);
			return true;
		}

		private void UpdateSetupLockMode(bool earlierLockValue) {

			// SetupLockedMode may be changed in the project loading process.
			// In that case the earlier did lock should not be changed (The tight lock wins).

			if (!SetupParameters["SetupLockedMode"].ValueBoolean) {
				if (earlierLockValue) {
					SetupParameters["SetupLockedMode"].SetValue(true);
				}
			}

		}


		private bool ModelLoadTemplate(IPersistentDataTemplate newTemplate) {
			if (watchdog != null) {
				watchdog.CleanUp();
			}

			ModelPerformance.Start(ModelPerformanceType.ModelLoadTemplate);

			if (newTemplate == null) {
				LogMessage("ModelLoadTemplate: newTemplate == null");
				throw new System.ArgumentNullException(
					"newTemplate",
					"Model.ModelLoadTemplate must be given a non-blank 'newTemplate' argument"
				);
			}
			// Check if new Template is locked.
			PersistentDataLockType dataType = PersistentDataLockType.Shared;
			IPersistentDataLock templateLock = newTemplate.Lock(dataType);
			if (templateLock == null) {
				LogMessage("ModelLoadTemplate: Template is locked");
				QueryUser(localizationManager.GetString("GUI.Warning.LoadTemplateLocked"), PopUpButtons.Ok, PopUpSeverity.Information);
				return false;
			}

			templateModelRestartEnabled = false;
			try {
				SwitchToCurrentTransducer();
				// Ensure dirty flag is not set
				systemParameters["TemplateDirty"].SetValue(false);
				systemParameters["ProjectDirty"].SetValue(false);
				if (templateModel != null) {
					templateModel.CloseProject();
				}
				this.CurrentProject = null;
				templateModel.LoadFromTemplate(newTemplate);
				this.CurrentTemplate = newTemplate;
				UpdateCurrentTransducer(TChannels.Ch1);
				UpdateCurrentTransducer(TChannels.Ch2);

				LogMessage("ModelLoadTemplate: Template Loaded: " + newTemplate.StorageFolder.FullPath + " - " + newTemplate.ApplicationDescription + ", EnvVersion: " + newTemplate.EnvVersion);

				if (traceParameterUsage.TraceInfo) {
					TraceAllParameterUsage("Before IModelUser.LoadTemplate and .AttachParameters");
				}
				for (int i = 0, n = modelUsers.Count; i < n; i++) {
					IModelUser modelUser = modelUsers[i];
					modelUser.LoadTemplate(newTemplate);
					modelUser.AttachParameters();
				}
				if (traceParameterUsage.TraceInfo) {
					TraceAllParameterUsage("After IModelUser.LoadTemplate and .AttachParameters");
				}

				templateModel.Start();
				SystemParameters["TemplateDirty"].SetValue(false);

			} finally {
				if (templateLock != null) {
					templateLock.Unlock();
				}
				templateModelRestartEnabled = true;
			}
			ModelPerformance.End(ModelPerformanceType.ModelLoadTemplate);

			if (watchdog != null && templateModel.UseWatchDog) {
				watchdog.GlobalEnableWatchdog();
				DebugPrint.Trace("Watchdog version " + watchdog.HardwareVersion.ToString());
			}

			return true;
		}



		private void ModelLoadTemplateModel(
			bool unloaded,
			IPersistentDataTemplate newTemplate,
			string newTemplateTypeName
		) {
			if (watchdog != null) {
				watchdog.CleanUp();
			}
			ModelPerformance.Start(ModelPerformanceType.ModelLoadTemplateModel);
			if (newTemplateTypeName == null || newTemplateTypeName.Length == 0) {
				throw new System.ArgumentNullException(
					"newTemplateTypeName",
					"Model.ModelLoadTemplateModel must be given a non-blank 'newTemplateTypeName' argument"
				);
			}
			if (unloaded || templateModel == null) {
				TemplateModelLoad(newTemplateTypeName);
			}
			if (templateModel == null) {
				return;
			}
			CurrentTemplate = newTemplate;
			ModelPerformance.End(ModelPerformanceType.ModelLoadTemplateModel);

			if (watchdog != null && templateModel.UseWatchDog) {
				watchdog.GlobalEnableWatchdog();
			}
		}

		internal void ModelPowerOffSuspendEnd()	{
			lock(lockObject) {
				powerOffSuspend.PowerOffSuspendEnd();
			}
		}

		private void ModelSafeMode() {
			bool error = false;
			string message = null;
			try {
				int usersCount = this.modelUsers.Count;
				for (int i = 0; i < usersCount; i++) {
					this.modelUsers[i].SetSafeMode(true);
				}
				this.ModelUnloadCurrentProjectOrTemplate();
				this.CurrentProject = null;
				this.CurrentTemplate = null;
				for (int i = 0; i < usersCount; i++) {
					this.modelUsers[i].ChangeTemplateSafeMode();
				}
			} catch (Exception ex) {
				error = true;
				message = GetFullExceptionText(ex, null);
			}
			if (error) {
				DebugPrint.Trace("Could not start 'Safe Mode' " + message);
				QueryUser(String.Format("Could not start 'Safe Mode'\n{0}", message), PopUpButtons.Ok, PopUpSeverity.Error);
			}
			string resultText;
			if (systemParameters["MultiUser"].ValueBoolean) {
				resultText = localizationManager.GetString("GUI.SafeMode.EntryMessageMultiUser");
			} else {
				resultText = localizationManager.GetString("GUI.SafeMode.EntryMessageSingleUser");
			}
			LogMessage("ModelSafeMode");
			QueryUser(
				resultText,
				PopUpButtons.Ok,
				PopUpSeverity.Information
			);
		}


		internal void ModelSaveCurrentProjectAsTemplate(string templateFolderPath, string templateName) {
			if (templateName == null || templateName.Length == 0) {
				throw new System.ArgumentNullException("project", "Model.ModelSaveCurrentProjectAsTemplate - a non-blank template name must be specified");
			}

			if (currentUser == null) {
				throw new System.InvalidOperationException("Model.ModelSaveCurrentProjectAsTemplate - No user established");
			}
			if (currentProject == null) {
				throw new System.InvalidOperationException("Model.ModelSaveCurrentProjectAsTemplate - no project; cannot save to template");
			}

			lock (lockObject) {

				IPersistentDataTemplateFolder folder = currentUser.GetTemplateFolderFromPath(templateFolderPath);
				if (folder == null) {
					throw new System.ArgumentException(string.Format("Model.ModelSaveCurrentProjectAsTemplate - The template folder: '{0}' does not exist", templateFolderPath));
				}

				IPersistentDataLock templateLock = null;
				try {
					// Check disk space
					try {
						long availableSpace = currentDevice.AvailableSpace - persistentData.MinFreeDeviceSpace;
						if (availableSpace <= 0) {
							ShowMessage(localizationManager.GetString("GUI.DiskFull"), PopUpSeverity.Warning);
							return;
						}
					} catch (IOException) {
						ShowMessage(localizationManager.GetString("GUI.DeviceRemoved"), PopUpSeverity.Warning);
						return;
					}
					// Overwrite query if a template with the same name exists
					IPersistentDataTemplate template = folder.GetTemplate(templateName);
					if (template != null) {
						templateLock = template.Lock(PersistentDataLockType.Shared);
						if (templateLock == null) {
							ShowMessage(localizationManager.GetString("GUI.Warning.SaveTemplateLocked"), PopUpSeverity.Information);
							return;
						}
						PopUpAnswer answer = QueryUser(localizationManager.GetString("GUI.Warning.SaveTemplateOverwrite"), PopUpButtons.YesAndNo, PopUpSeverity.Warning);
						if (answer == PopUpAnswer.Cancel) {
							return;
						}
					}

					// Save current project as template
					template = folder.CreateTemplateBegin(templateName);
					templateModel.SaveToTemplate(template);
					SaveUI(template.UI);
					template.CreateTemplateEnd();
					LogMessage("ModelSaveCurrentProjectAsTemplate: " + template.StorageFolder.FullPath + " - " + template.ApplicationDescription + ", EnvVersion: " + template.EnvVersion);
				} finally {
					if (templateLock != null) {
						templateLock.Unlock();
					}
				}
			}


		}


		private bool ModelSaveTemplate() {
			bool isNewTemplate = false;
			IPersistentDataTemplate saveTemplate = currentTemplate;

			if (saveTemplate == null) {
				if (currentUser == null) {
					LogMessage("ModelSaveTemplate: Failed - no current user");
					throw new System.InvalidOperationException("Model.ModelSaveTemplate - No current user");
				}
				// Check disk space
				long availableSpace;
				try {
					availableSpace = currentDevice.AvailableSpace - persistentData.MinFreeDeviceSpace;
					if (availableSpace <= 0) {
						LogMessage("ModelSaveTemplate: Failed - Disk Full");
						ShowMessage(localizationManager.GetString("GUI.DiskFull"), PopUpSeverity.Warning);
						return false;
					}
				}
				catch (IOException) {
					LogMessage("ModelSaveTemplate: Failed - Device removed");
					ShowMessage(localizationManager.GetString("GUI.DeviceRemoved"), PopUpSeverity.Warning);
					return false;
				}

				// Find template path
				string templatePath = null;
				if (currentProject != null) {
					templatePath = currentProject.TemplatePath;
				} else if (loadedProjectTemplatePath != null) {
					templatePath = loadedProjectTemplatePath;
				} else {
					throw new System.InvalidOperationException("Model.ModelSaveTemplate - template path could not be determined");
				}
				string folderPath = null;
				int index = templatePath.LastIndexOf('\\');
				if (index == 0) {
					folderPath = "\\";
				} else {
					folderPath = templatePath.Substring(0, index);
				}
				string templateName = templatePath.Substring(index + 1);
				IPersistentDataTemplateFolder folder = currentUser.CreateTemplateFolderFromPath(folderPath);
				if (folder == null) {
					throw new System.InvalidOperationException("Model.SaveTemplate - No top template folder exists");
				}
				saveTemplate = folder.GetTemplate(templateName);
				if (saveTemplate == null) {
					saveTemplate = folder.CreateTemplateBegin(templateName);
					isNewTemplate = true;
				}
				if (saveTemplate == null) {
					throw new System.InvalidOperationException(string.Format("Model.SaveTemplate - Could not create template with name: '{0}'", templatePath));
				}
				saveTemplate.TemplateType = this.templateModel.TemplateType;
				saveTemplate.TemplateTypeName = this.templateModel.TemplateTypeName;
			}
			if (setupParameters["SetupLockedMode"].ValueBoolean && !templateModel.IgnoreSetupLocked) {
				ShowMessage(localizationManager.GetString("GUI.General.LockSetupInfo"), PopUpSeverity.Information);
			} else {
				saveTemplate.InstrumentType = this.InstrumentType;
				saveTemplate.EnvVersion = System.Configuration.ConfigurationManager.AppSettings["EnvVersion"];
				saveTemplate.ApplicationDescription = this.templateModel.ApplicationDescription;
				templateModel.SaveToTemplate(saveTemplate);
				SaveUI(saveTemplate.UI);
				SystemParameters["TemplateDirty"].SetValue(false);
				if (isNewTemplate) {
					saveTemplate.CreateTemplateEnd();
					saveTemplate.CreationCompleted();
					CurrentTemplate = saveTemplate;
				}
				LogMessage("ModelSaveTemplate: " + saveTemplate.StorageFolder.FullPath + " - " + saveTemplate.ApplicationDescription + ", EnvVersion: " + saveTemplate.EnvVersion);
			}
			return true;
		}


		private bool ModelSaveToProject() {
			ModelPerformance.Start(ModelPerformanceType.ModelSaveProject);

			try {
				return SaveProject(false);
			}
			finally {
				ModelPerformance.End(ModelPerformanceType.ModelSaveProject);
			}
		}



		private bool ModelShutdown(ShutdownReason reason) {
			if (reason == ShutdownReason.Suspend) {
				throw new System.ArgumentException("Model.ModelShutdown - cannot handle 'Suspend', use Model.ModelSuspend");
			}
			bool echoSent = false;
			try {
				shutdownReason = reason;
				if (reason != ShutdownReason.EmergencyPowerOff) {
					ModelSaveTemplateIfNoCurrentProjectAndDirty();
					if (templateModel != null && currentProject == null && (ModelMode)systemParameters["ModelMode"].Value != ModelMode.Pulse) {
						SaveProject(true);
					}
					stateMachine.IsModelUsersLoaded = false;
					echoSent = true;
					int usersCount = this.modelUsers.Count;
					for (int i = 0; i < usersCount; i++) {
						this.modelUsers[i].Shutdown(reason);
					}
				}
			} catch (Exception ex) {
				string text = GetFullExceptionText(ex, "Could not perform '{0}' of instrument", reason);
				DebugPrint.Trace(text);
				QueryUser(text, PopUpButtons.Ok, PopUpSeverity.Error);
				switch (reason) {
				case ShutdownReason.PowerOff:
				case ShutdownReason.EmergencyPowerOff:	// Should power off even if file cannot be saved
					break;
				default:
					throw;
				}
			}
			if (reason == ShutdownReason.PowerOff || reason == ShutdownReason.EmergencyPowerOff) {
				LogMessage("ModelShutdown - Powering instrument off; state: '{0}'", stateMachine.CurrentState);

#region Power Off 2270 Windows CE true power off

				if (BKOperatingSystem.IsType22x0) {
					if (Timers.TimerStart) {
						String dateTimeFormat = systemParameters["DateTimeFormat"].Value.ToString();
						LogMessage("ModelShutdown - Timer Start activated to start at: '{0}'", Timers.ActiveTimerStartTime.ToString(dateTimeFormat));
						BKPowerManager.PowerOff(Timers.ActiveTimerStartTime - TimeSpan.FromSeconds(150));
					} else {
						BKPowerManager.PowerOff();
					}
				}
#endregion
				return false;
			}
			return echoSent;
		}

		private void DisconnectChannels() {
			// 2270 Stop background detached thread check from accidently pulling on plug opposite the powering cable
			IntPtr powerEvent = Synchronisation.CreateEvent(null, 0, 0, "BKUSB_DEVICE_DETACH");
			Synchronisation.SetEvent(powerEvent);
			Handles.CloseHandle(powerEvent);
		}


		private void ModelSuspend() {
			DisconnectChannels();

			DebugPrint.Trace("ModelSuspend");
			if (templateModel != null && currentProject == null) {
				SaveProject(true);
			}
			suspendCurrentJob = CurrentJob;
			if (persistentData != null) {
				persistentData.Suspend();
			}

			int count = this.modelUsers.Count;
			for (int i = 0; i < count; i++) {
				this.modelUsers[i].Suspend();
			}

			IParameter modemParameters = SystemParameters["ModemEnable"];
			bool modemEnable = modemParameters.ValueBoolean;
			if (modemEnable) {
				modemParameters.SetValue(false);
			}
			if (templateModel != null) {
				templateModel.Stop();
				templateModel.Suspend();
			} else if (frontendBase != null) {
				frontendBase.Suspend();
			}
			LogMessage("Suspending instrument - state: '{0}'", stateMachine.CurrentState);
			ShowMessage(localizationManager.GetString("GUI.PowerOffSuspend.Resuming"), PopUpSeverity.Information);
			if (BKOperatingSystem.IsType22x0) {
				BKPowerManager.Suspend();
			}
			if (templateModel != null) {
				for (int i = 0; i < count; i++) {
					this.modelUsers[i].UserInterFaceLock = true;
				}
				templateModel.UnSuspend();
				templateModel.Start();
				for (int i = 0; i < count; i++) {
					this.modelUsers[i].UserInterFaceLock = false;
				}
			} else if (frontendBase != null) {
				frontendBase.UnSuspend();
			}
			for (int i = 0; i < count; i++) {
				this.modelUsers[i].UnSuspend();
			}
			DisplayLastMessage();

			if (modemEnable) {
				modemParameters.SetValue(true);
			}
			if (persistentData != null) {
				persistentData.UnSuspend();
			}

			resumeDateTime = DateTime.Now;
		}


		private void ModelUnloadCurrentProjectOrTemplate() {
			if (currentUser == null) {
				throw new System.InvalidOperationException("Model.ModelUnloadCurrentProjectOrTemplate - Current user has not been set");
			}
			int count = this.modelUsers.Count;
			for (int i = 0; i < count; i++) {
				this.modelUsers[i].UnloadProjectAndTemplate();
			}
			if (templateModel != null) {
				templateModel.CloseProject();
			}
			TemplateModelUnload(false);
		}


		private bool ModelUnloadTemplateModel(string newTemplateType) {
			if (watchdog != null) {
				watchdog.CleanUp();
			}
			ModelPerformance.Start(ModelPerformanceType.ModelUnloadTemplateModel);
			if (newTemplateType == null || newTemplateType.Length == 0) {
				throw new System.ArgumentNullException("newTemplateType", "Model.ModelUnloadTemplateModel must be given a non-blank 'newTemplateType' argument");
			}
			string oldTemplateType = (templateModel != null ? templateModel.TemplateType : "");
			// Unload model only if field measurement type changes
			bool templateModelUnloaded = (newTemplateType != oldTemplateType);

			if (traceParameterUsage.TraceInfo) {
				TraceAllParameterUsage("Before IModelUser.DetachParameters");
			}
			for (int i = 0, n = modelUsers.Count; i < n; i++) {
				modelUsers[i].DetachParameters();
			}
			if (traceParameterUsage.TraceInfo) {
				TraceAllParameterUsage("After IModelUser.DetachParameters");
			}

			if (templateModelUnloaded) {
				TemplateModelUnload(false);
			} else if (templateModel != null) {
				templateModel.Pause();
			}
			ModelPerformance.End(ModelPerformanceType.ModelUnloadTemplateModel);
			return templateModelUnloaded;
		}
	}
}
