namespace PRIROLOR.BasicEnv.Application {
	#region Using Directives

	using System;
	using System.Text;
	using System.Globalization;
	using System.Reflection;
	using System.Threading;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
	using PRIROLOR.BasicEnv.DebugTraces;
	using PRIROLOR.BasicEnv.Storage;
	using PRIROLOR.BasicEnv.Hardware;

	#endregion

	/// <summary>
	/// This is the Model class of the 2250/2270 Environment
	/// the implementation is split according to the functional areas to its various
	/// source files.
	/// </summary>
	public partial class Model : ITemplateModelSupport, IModel, IDisposable {

		#region Internal Methods

		/// <summary>
		/// Called when switching to view other project than the one currently managed by the TemplateModel
		/// </summary>
		/// <param name="project">
		/// The project to switch to
		/// </param>
		private void ModelViewProject(IPersistentDataProject project) {
			// Check for valid parameter reference
			if (project == null) {
				throw new ArgumentNullException("project","Model.ModelViewProject must be given a non-null 'project' argument");
			}
			// Check for current user
			if (currentUser == null) {
				throw new InvalidOperationException("Model.ModelViewProject - Current user has not been set");
			}
			// Synchronize this method with the rest of the model
			lock (lockObject) {
				// Do we already have a view for this model?
				if (viewModel != null) {
					// Is the view not for the correct type of project
					if (viewModel.TemplateModel == null || project.TemplateType != viewModel.TemplateModel.TemplateType) {
						// Then we dispose of the view
						viewModel.Dispose();
						// Setting the field to null forces the creation branch below to build a
						// view model for the new template type.
						viewModel = null;
					}
				}
				// Do we have to create a new view?
				if (viewModel == null) {
					// Get current mode
					IParameter modeParameter = this.systemParameters["ModelMode"];
					ModelMode mode = ((ModelMode)modeParameter.Value) == ModelMode.Pulse ? ModelMode.Pulse : ModelMode.Instrument;
					// The view model gets its own Model instance, always Pulse or Instrument mode,
					// created with false for the third argument; it is torn down only when the
					// template type changes.
					viewModel = new Model(this, mode, false, modelFlags, instrumentType);
					// And load the model view assembly and class
					viewModel.TemplateModelLoadAssemblyAndCreate(project.TemplateTypeName, false);
					// The device is copied after the template model is created, so the template
					// model's constructor runs before currentDevice is set on the view model.
					viewModel.currentDevice = this.currentDevice;
				}
				// Check that we initialized the ModelView
				if (viewModel.TemplateModel == null) {
					// A failed load inside TemplateModelLoadAssemblyAndCreate returns false after
					// showing a popup, so this check turns that silent failure into an exception
					// for the caller.
					throw new InvalidOperationException(String.Format("Could not load template type: '{0}'",project.TemplateType));
				}
				// Prepare the project loading
				viewModel.TemplateModel.CloseProject();
				// Load the template from the project
				viewModel.TemplateModel.LoadFromProject(project, true);
				// Save the job to project mapping
				viewModel.currentJob = project.ParentJob;
				viewModel.currentProject = project;
				// Start the template
				viewModel.TemplateModel.Active = true;
				// The log line dereferences StorageFolder, so a project without a storage folder
				// throws here, after the template has already been activated.
				LogMessage("ModelViewProject: " + project.StorageFolder.FullPath + " - " + project.ApplicationDescription + ", EnvVersion: " + project.EnvVersion);
			}
		}
		#endregion
		#region Private Methods

		private void TemplateModelLoad(IPersistentDataTemplate template) {
			string templateTypeName = template.TemplateTypeName;
			if (templateTypeName == null || templateTypeName.Length == 0) {
				throw new InvalidOperationException(String.Format("Model.TemplateModelLoad - Cannot initialize - template type name not known for template: '{0}'",template.Name));
			}
			TemplateModelLoad(templateTypeName);
		}
		private void TemplateModelLoad(string templateTypeName) {
			// Check for valid argument
			if (templateTypeName == null || templateTypeName.Length == 0) {
				throw new ArgumentNullException("templateTypeName","Model.TemplateModelLoad - 'null' or blank 'TemplateTypeName' is invalid");
			}
			// Indicate if measurements are enabled?
			IParameter modeParameter = this.systemParameters["ModelMode"];
			// Measurements are enabled only in Instrument mode; any other mode, Pulse included,
			// loads the template model without measurement support.
			bool measurementsSupported = ((ModelMode)modeParameter.Value) == ModelMode.Instrument;

			ModelPerformance.Start(ModelPerformanceType.TemplateModelCreate);
			// Load the correct assembly and create the instance
			if (TemplateModelLoadAssemblyAndCreate(templateTypeName, measurementsSupported) == false) {
				// The performance counter is ended on both paths so every Start is paired with an
				// End, even when loading fails.
				ModelPerformance.End(ModelPerformanceType.TemplateModelCreate);
				return;
			}

			ModelPerformance.End(ModelPerformanceType.TemplateModelCreate);
		}
		private static InstrumentTypes GetInstrumentType() {
			string instrumentTypeName = SystemInfoFactory.CreateSystemInfo().InstrumentType;
			switch (instrumentTypeName) {
				case "Type2250":
					return InstrumentTypes.Type2250;
				case "Type2250-L":
					return InstrumentTypes.Type2250Light;
				case "Type2250-M":
					return InstrumentTypes.Type2250MatronLight;
				case "Type2270":
					return InstrumentTypes.Type2270;
			}
			// An unrecognised or null instrument type string falls back to Type2250 instead of
			// failing.
			return InstrumentTypes.Type2250;
		}
		private InstrumentTypes GetInstrumentTypePulse() {
			if(modelMode == ModelMode.Pulse) {
				// In Pulse mode the stored instrumentTypePulse is used; otherwise the type is read
				// from the system info on each call.
				return instrumentTypePulse;
			}
			return GetInstrumentType();
		}
		private bool TemplateModelLoadAssemblyAndCreate(string templateTypeName, bool measurementsSupported) {
			// Check for valid argument
			if (templateTypeName == null || templateTypeName.Length == 0) {
				throw new ArgumentNullException("templateTypeName","Model.TemplateModelLoadAssemblyAndCreate - 'null' or blank 'TemplateTypeName' is invalid");
			}
			ModelPerformance.Start("TemplateModel LoadAssemblyAndCreate");
			// Turn to upper-case
			templateTypeName = templateTypeName.Trim().ToUpper(CultureInfo.InvariantCulture);

			// Convert to actual type string
			string assemblyName = null;
			if(IsTemplateTypeValidForInstrument(templateTypeName)) {
				assemblyName = getTemplateType(templateTypeName);
				// An empty mapping is treated the same as a template type that is not valid for
				// this instrument.
				if(assemblyName == "") {
					QueryUser(String.Format(localizationManager.GetString("GUI.Warning.UnknownTemplateType"), templateTypeName),PopUpButtons.Ok,PopUpSeverity.Error);
					return false;
				}
			}
			else {
				QueryUser(String.Format(localizationManager.GetString("GUI.Warning.UnknownTemplateType"), templateTypeName),PopUpButtons.Ok,PopUpSeverity.Error);
				return false;				
			}

			// Build type object
			Type type = Type.GetType(assemblyName);
			if (type == null) {
				QueryUser(String.Format("Cannot load assembly for template type: '{0}' - cannot load project/template",assemblyName),PopUpButtons.Ok,PopUpSeverity.Error);
				return false;
			}
			// Retrieve constructor
			ConstructorInfo constructorInfo = type.GetConstructor(new Type[] { typeof(ITemplateModelSupport), typeof(bool) });
			if (constructorInfo == null) {
				QueryUser(String.Format("Cannot load project/template - cannot find constructor 'TemplateModel(ITemplateModelSupport model, bool measurementsSupported)' for template type: '{0}'",assemblyName),PopUpButtons.Ok,PopUpSeverity.Error);
				return false;
			}
			// Instantiate template
			templateModelNeedsRestart = false;
			templateModelRestartEnabled = false;
			try {
                // If the constructor throws, templateModel keeps its previous value, which callers
                // then see as still loaded.
                templateModel = (ITemplateModel)constructorInfo.Invoke(new object[] { this, measurementsSupported });
            } catch (Exception ex) {
				// The performance counter started above is not ended on the failure returns in
				// this method.
				string message = GetFullExceptionText(ex, "Cannot create template model (template type: '{0}')",assemblyName);
				DebugPrint.Trace(message);
				QueryUser(message,PopUpButtons.Ok,PopUpSeverity.Error);
				return false;
			}
			ModelPerformance.End("TemplateModel LoadAssemblyAndCreate");
			return true;
		}

		private void TemplateModelUnload(bool shutdown) {
			// This runs before the try block, so an exception from it leaves the template model
			// loaded and skips the cleanup in finally.
			SwitchToCurrentTransducer();
			try {
				// Are we closing with an active template model?
				if (templateModel != null) {
					int i, count;
					// Yes, handle detach/attach of parameters
					if (!shutdown) {
						for (i=0,count = modelUsers.Count; i<count; i++) {
							modelUsers[i].DetachParameters();
						}
					}
					// Try cleaning up
					templateModel.Stop();
					// A template model that implements IDisposable is disposed after Stop: its
					// measurement machine's threads end with it.
					IDisposable disp = templateModel as IDisposable;
					if (disp != null) {
						disp.Dispose();
					}
					disp = null;
					// Yes, cleanup and remove template
					templateModel = null;
				}
			}
			finally {
				// Cleanup commands and scan description
				outputParameters.Clear();
				setupParameters.Clear();
				commands.Clear();
				// Reset to '0dB' scaling factor
				ModelUnits.ReInitializeUnits();
				// Now install commands defined by Model class
				if (!shutdown) {
					// The Model's own commands are re-added only when the environment keeps
					// running; on shutdown the command list stays empty.
					ModelAddCommands();
				}
			}
		}
		#endregion

		#region State transitions
		internal void StateTransitionCloseViewProject() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to close view
				bool error = false;
				string message = null;
				try {
					ModelCloseViewProject();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not close currently view'ed project{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
			}
		}
		internal void StateTransitionEmergencyShutdown() {
			// Synchronize with state machine
			lock (lockObject) {
				EmergencyShutdown();
			}
		}
		internal void StateTransitionExit() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to shut down
				bool error = false;
				string message = null;
				try {
					// A false return from ModelShutdown is handled the same way as an exception;
					// message then stays null and is shown as "Unknown".
					error = ModelShutdown(ShutdownReason.Exit) == false;
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not perform a normal 'Exit' of instrument\r\n{0}\r\n\r\n{1}",(message==null?"Unknown":message.Replace("\n","\r\n")),RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					// Any failure during a normal exit escalates to an emergency shutdown.
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
			}
		}
		internal void StateTransitionInitialize() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to initialize
				bool error = false;
				string message = null;
				try {
					InitializeModelEnvironment();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Error during initialization of instrument\r\n{0}\r\n\r\n{1}",message.Replace("\n","\r\n"),RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
				else {
					stateMachine.DoTransition(ModelStateTransition.InstrumentInitialized);
				}
			}
		}
		internal void StateTransitionInstrumentInitialized() {
			// Synchronize with state machine
			lock (lockObject) {
				// Initialize PowerOff/Suspend functionality
				StateTransitionEnablePowerOff();
				// Dealing with pulse mode?
				IParameter modeParameter = this.systemParameters["ModelMode"];
				if(((ModelMode)modeParameter.Value) != ModelMode.Pulse){
					// Outside Pulse mode the login runs on its own thread so that this transition
					// and its lock return first; in Pulse mode InitializeUser runs synchronously
					// while the lock is held.
					PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(InitializeUser));
					thread.Name = "Model Login";
					thread.Start();
				}
				else {
					// Initialize user from data on permanent storage
					InitializeUser();
				}
			}
		}
		internal void StateTransitionLoadProject(IPersistentDataProject project) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to load the project
				bool error = false;
				string message = null;
				try {
					// A false return from ModelLoadProject counts as a failure even though no
					// exception message exists.
					error = ModelLoadProject(project) == false;
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not load project '{0}'{1}",project==null?"<Not specified>":project.Name,message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.ProjectLoadFailed);
				}
				else {
					stateMachine.DoTransition(ModelStateTransition.ProjectLoaded);
				}
			}
		}
		internal void StateTransitionLoadNewProjectAndTemplateModel(IPersistentDataProject project) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to unload template
				bool unloadOk = false;
				bool error = false;
				string message = null;
				try {
					// This call dereferences project before the null checks used in the message
					// below, so a null project is reported through the catch block.
					unloadOk = ModelUnloadTemplateModel(project.TemplateType);
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not unload current Template Model (during load of project: '{0}'){1}",project==null?"<Unknown>":project.Name,message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				// And transition to new state
				stateMachine.DoTransition(ModelStateTransition.TemplateModelUnloaded,unloadOk,project);
			}
		}
		internal void StateTransitionLoadNewTemplateAndTemplateModel(IPersistentDataTemplate template) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to unload template
				bool unloadOk = false;
				bool error = false;
				string message = null;
				try {
					// This call dereferences template before the null check used in the message
					// below.
					unloadOk = ModelUnloadTemplateModel(template.TemplateType);
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not unload current Template Model (during load of template: '{0}'){1}",template==null?"<Unknown>":template.Name,message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				// And transition to new state
				stateMachine.DoTransition(ModelStateTransition.TemplateModelUnloaded,unloadOk,template);
			}
		}
		internal void StateTransitionLoadNothing() {
			// Synchronize with state machine
			lock (lockObject) {
				stateMachine.DoTransition(ModelStateTransition.TemplateLoaded);
			}
		}
        public void SetSafeMode()
        {
            // Synchronize with state machine
            lock (lockObject)
            {
                // Safe mode is reached by reusing the ProjectLoadFailed transition, and the state
                // machine routes that to safe mode.
                stateMachine.DoTransition(ModelStateTransition.ProjectLoadFailed);
            }
        }
		internal void StateTransitionLoadSafeMode() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to enter 'Safe Mode'
				bool error = false;
				string message = null;
				try {
					ModelSafeMode();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not enter 'Safe Mode'{0}\n\n{1}",message==null?"":"\n"+message,RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					// Safe mode is the last fallback, so failing to enter it leaves only an
					// emergency shutdown.
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
			}
		}
		internal void StateTransitionLoadTemplate(IPersistentDataTemplate template) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to load the template
				bool error = false;
				string message = null;
				try {
					error = ModelLoadTemplate(template) == false;
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not load template '{0}'{1}",template==null?"<Not specified>":template.Name,message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.TemplateLoadFailed);
				}
				else {
					stateMachine.DoTransition(ModelStateTransition.TemplateLoaded);
				}
			}
		}
		internal void StateTransitionLogoutSelected() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to get permission to logout
				bool confirm = false;
				bool error = false;
				string message = null;
				try {
					// Confirmation is asked for only in multi-user mode; in single-user mode
					// confirm stays false and logout is always treated as not confirmed.
					if (this.PersistentData.MultiUser) {
						confirm = ModelConfirmLogout();
					}
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
					confirm = false;
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not get confirmation for logout from end-user{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				if (confirm) {
					// Stop template model
					templateModel.Stop();
					// Transition to switch project state
					stateMachine.DoTransition(ModelStateTransition.LogoutConfirmed);
				}
				else {
					// Otherwise transition to no switch state
					this.ModelUserShowPage(false);
					stateMachine.DoTransition(ModelStateTransition.LogoutNotConfirmed);
				}
			}
		}
		/// <summary>
		/// Initializes the LogIn user
		/// </summary>
		internal void StateTransitionLoggedIn() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to start user
				object startNext = null;
				bool error = false;
				string message = null;
				bool failed = false;
				try {
					startNext = StartupUser();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not start with user: '{0}'{1}",currentUser!=null?currentUser.Name:"<Unknown>",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					// Try to switch to 'Multi User' mode (current user may be invalid)
					if (!SwitchMultiUser(true)) {
						failed = true;
						messageToUser = String.Format("Cannot continue - invalid user: '{0}' and not possible to switch to multi user mode\r\n\r\n{1}",currentUser!=null?currentUser.Name:"<Unknown>",RestartText);
						QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					}
					// After an error startNext is cleared so the type checks below fall through to
					// the InvalidUser or EmergencyShutdown branch.
					startNext = null;
				}
				if (startNext is IPersistentDataTemplate) {
					stateMachine.DoTransition(ModelStateTransition.UserInitialized,(IPersistentDataTemplate)startNext,true);
				}
				else if (startNext is IPersistentDataProject) {
					// When a recovered project exists it is passed with false for the last
					// argument, which is the startup flag in StateTransitionTemplateModelUnloaded;
					// the project is then still loaded rather than replaced by the last template.
					if (this.recoveredProject != null) {
						stateMachine.DoTransition(ModelStateTransition.UserInitialized,(IPersistentDataProject)startNext, false);
					}
					else {
						stateMachine.DoTransition(ModelStateTransition.UserInitialized,(IPersistentDataProject)startNext, true);
					}
				}
				else {
					// Not possible to restore previous state, we give up
					if (!failed) {
						// Normal transition back to 'LoggingIn' state
						stateMachine.DoTransition(ModelStateTransition.InvalidUser);
					}
					else {
						stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
					}
				}
			}
		}
		internal void StateTransitionNewProjectSelected(IPersistentDataProject project) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to get permission to switch to the new project
				bool confirm = false;
				bool error = false;
				string message = null;
				try {
					// An exception while asking is treated as a refusal, so a project is never
					// switched without a confirmation.
					confirm = ModelConfirmSwitchProject(project);
				}
				catch (Exception ex) {
					confirm = false;
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not get project switch confirmation from end-user{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				if (confirm) {
					// Transition to switch project state
					stateMachine.DoTransition(ModelStateTransition.NewProjectConfirmed,project);
				}
				else {
					// Otherwise transition to no switch state
					stateMachine.DoTransition(ModelStateTransition.NewProjectNotConfirmed);
				}
			}
		}
		internal void StateTransitionNewTemplateSelected(IPersistentDataTemplate template) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to get permission to switch to the new project
				bool confirm = false;
				bool error = false;
				string message = null;
				try {
					// As with projects, an exception while asking counts as a refusal.
					confirm = ModelConfirmSwitchTemplate(template);
				}
				catch (Exception ex) {
					confirm = false;
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not get template switch confirmation from end-user{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				if (confirm) {
					// Transition to switch project state
					stateMachine.DoTransition(ModelStateTransition.NewTemplateConfirmed,template);
				}
				else {
					// Otherwise transition to no switch state
					stateMachine.DoTransition(ModelStateTransition.NewTemplateNotConfirmed);
				}
			}
		}

		internal void StateTransitionPowerOff() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to shut down
				bool error = false;
				string message = null;
				try {
					// A failed normal power-off escalates to an emergency shutdown instead of
					// leaving the instrument half shut down.
					error = ModelShutdown(ShutdownReason.PowerOff) == false;
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not perform a normal 'PowerOff' of instrument\r\n{0}\r\n\r\n{1}",(message==null?"Unknown":message.Replace("\n","\r\n")),RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
			}
		}
		internal void StateTransitionPowerOffEmergency() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to shut down
				bool error = false;
				string message = null;
				try {
					// The same escalation applies even when the power-off itself was already an
					// emergency one.
					error = ModelShutdown(ShutdownReason.EmergencyPowerOff) == false;
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not perform a normal 'PowerOff' of instrument\r\n{0}\r\n\r\n{1}",(message==null?"Unknown":message.Replace("\n","\r\n")),RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
			}
		}
		internal void StateTransitionPowerOn(ModelMode modelMode, string initialUser) {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to continue after restart
				bool error = false;
				string message = null;
				try {
					InitializeModel(modelMode,initialUser);
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Error during initialization of instrument\r\n{0}\r\n\r\n{1}",message.Replace("\n","\r\n"),RestartText);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
				}
				else if ((modelFlags & ModelFlags.ImmediateInitialization) != 0) {
					// Initialize at once
					stateMachine.DoTransition(ModelStateTransition.Initialize);
				}
			}
		}
		internal void StateTransitionProjectLoaded() {
			// Synchronize with state machine
			lock (lockObject) {
				stateMachine.DoTransition(ModelStateTransition.TaskStarted);
			}
		}
		internal void StateTransitionSaveTemplate() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to save model modifications
				bool error = false;
				string message = null;
				try {
					ModelSaveTemplate();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Error during save to template{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				// SavedTemplate fires even after a failed save, so the flow continues after an
				// error is reported.
				stateMachine.DoTransition(ModelStateTransition.SavedTemplate);
			}
		}
		internal void StateTransitionSaveToProject() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to save model modifications
				bool error = false;
				string message = null;
				try {
					ModelSaveToProject();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Error during save to project{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				// SavedProject fires even after a failed save, so the flow continues after an
				// error is reported.
				stateMachine.DoTransition(ModelStateTransition.SavedProject);
			}
		}
		internal void StateTransitionSuspendFromLogin() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to enter suspend mode (must work)
				bool error = false;
				string message = null;
				try {
					ModelSuspend();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not suspend instrument{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				// Nothing to unsuspend in Model (this is due to unwanted un-suspend from scroll wheel)
				stateMachine.DoTransition(ModelStateTransition.Unsuspend);
			}
		}
		internal void StateTransitionSuspendFromRunning() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to enter suspend mode (must work)
				bool error = false;
				string message = null;
				try {
					ModelSuspend();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not suspend instrument{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				stateMachine.DoTransition(ModelStateTransition.Unsuspend);
			}
		}
		internal void StateTransitionSuspendFromSafeMode() {
			// Synchronize with state machine
			lock (lockObject) {
				// Try to enter suspend mode (must work)
				bool error = false;
				string message = null;
				try {
					ModelSuspend();
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (error) {
					// Error - display to end-user
					string messageToUser = String.Format("Could not suspend instrument{0}",message==null?"":"\n"+message);
					DebugPrint.Trace(messageToUser);
					QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
				}
				stateMachine.DoTransition(ModelStateTransition.Unsuspend);
			}
		}
		internal void StateTransitionTaskStarted() {
			// Synchronize with state machine
			lock (lockObject) {
				DisplayLastMessage();
			}
		}
		internal void StateTransitionTemplateLoaded() {
			// Synchronize with state machine
			lock (lockObject) {
				stateMachine.DoTransition(ModelStateTransition.TaskStarted);
			}
		}
		internal void StateTransitionTemplateModelUnloaded(bool unloaded, IPersistentDataProject project, bool startup) {
			// Synchronize with state machine
			lock (lockObject) {
				// Save reference to current template (still not replaced by new assignment at this stage)
				bool error = false;
				string message = null;
				// previousTemplate has to be captured before ModelLoadTemplateModel, because
				// loading may replace currentTemplate.
				previousTemplate = currentTemplate;
				// At startup the project itself is not loaded; the flow falls back to a template
				// instead.
				bool loadProject = !startup;
				IPersistentDataTemplate template = null;
				string templateTypeName = null;
				try {
					template = currentUser.GetTemplateFromPath(project.TemplatePath);
					templateTypeName = project.TemplateTypeName;
					// A project with no stored type name cannot select an assembly, so the type is
					// taken first from the project's template and then from the user's last
					// template; the project itself is then not loaded.
					if (templateTypeName == null || templateTypeName.Length == 0) {
						// Bug - load template to use template to select assembly
						loadProject = false;
						templateTypeName = null;
						if (template != null) {
							templateTypeName = template.TemplateTypeName;
						}
						// Try again with 'LastTemplate' on user
						if (templateTypeName == null) {
							template = currentUser.LastTemplate;
							if (template != null) {
								templateTypeName = template.TemplateTypeName;
							}
						}
					}
					// Load the template that the project uses
					if (templateTypeName != null && templateTypeName.Length != 0) {
						ModelLoadTemplateModel(unloaded,template,templateTypeName);
					}
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (templateModel == null || error) {
					if (error) {
						// Error - display to end-user
						string messageToUser = String.Format("Error during load of template type: {0}{1}",templateTypeName,message==null?"":"\n"+message);
						DebugPrint.Trace(messageToUser);
						QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					}
					stateMachine.DoTransition(ModelStateTransition.TemplateModelLoadFailed);
				}
				else {
					// Only true if the new template model supports loading of 'LastProject'
					if (loadProject) {
						// Even when loading is allowed, the new template model decides whether the
						// project should be loaded.
						loadProject = templateModel.ShouldLoadLastProject(project);
					}
					if (loadProject) {
						stateMachine.DoTransition(ModelStateTransition.TemplateModelLoaded,project);
					}
					else {
						if (template == null) {
							// If neither the project nor the fallback produced a template, the
							// user's last template is passed on and may still be null.
							template = currentUser.LastTemplate;
						}
						stateMachine.DoTransition(ModelStateTransition.TemplateModelLoaded,template);
					}
				}
			}
		}
		internal void StateTransitionTemplateModelUnloaded(bool unloaded, IPersistentDataTemplate template, bool startup) {
			// Synchronize with state machine
			lock (lockObject) {
				// Save reference to current template (still not replaced by new assignment at this stage)
				bool error = false;
				string message = null;
				previousTemplate = currentTemplate;
				try {
					// Unlike the project overload, this one has no fallback, so a template without
					// a type name fails through ModelLoadTemplateModel.
					ModelLoadTemplateModel(unloaded,template,template.TemplateTypeName);
				}
				catch (Exception ex) {
					error = true;
					message = GetFullExceptionText(ex,null);
				}
				// Error?
				if (templateModel == null || error) {
					if (error) {
						// Error - display to end-user
						string messageToUser = String.Format("Error during load of template: {0}{1}",template.Name,message==null?"":"\n"+message);
						DebugPrint.Trace(messageToUser);
						QueryUser(messageToUser,PopUpButtons.Ok,PopUpSeverity.Error);
					}
					stateMachine.DoTransition(ModelStateTransition.TemplateModelLoadFailed);
				}
				else {
					stateMachine.DoTransition(ModelStateTransition.TemplateModelLoaded,template);
				}
			}
		}
		internal void StateTransitionTurnOffLoggingIn() {
			// Synchronize with state machine
			lock (lockObject) {
				powerOffSuspend.PowerOffSuspendStart();
			}
		}
		#endregion
	}
}
