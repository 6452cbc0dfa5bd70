using System;
using PRIROLOR.Platform.Utility.StateMachine;

using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This class represents the finite state machine for managing the model state
	/// </summary>
	public class ModelStateMachine : StateMachine
	{
		/// <summary>
		/// Builds the whole transition table and then starts in PowerOff. Start must stay last so
		/// that no transition can run against a half-registered table. The 23 passed to the base is
		/// the number of states registered below, so adding a ModelState means raising it.
		/// </summary>
		public ModelStateMachine(Model model)
		  : base(23)
		{
				// sanity check
			if (model == null)
			{
				// The model is required because every transition handler except NoAction and the
				// two Saved handlers calls into it.
				throw new ArgumentNullException("model", "ModelStateMachine constructor - the 'model' argument must not be 'null'") ;
			}

				// store the model
			this.model = model ;

				// create the critical section
			stateCriticalSection = new CriticalSection() ;

				// register all of the states
			RegisterState((int) ModelState.Error, 0) ;
			// Each count here equals the number of RegisterTransition calls made below for that
			// state. For example, Running has 13 and SafeMode has 8. Any transition added or
			// removed must change the matching count.
			RegisterState((int) ModelState.ConfirmingLogout, 2) ;
			RegisterState((int) ModelState.ConfirmingNewProject, 2) ;
			RegisterState((int) ModelState.ConfirmingNewTemplate, 2) ;
			RegisterState((int) ModelState.ConfirmingLoggingInTurnOff, 3);
			RegisterState((int) ModelState.ConfirmingRunningTurnOff, 3) ;
			RegisterState((int) ModelState.ConfirmingSafeModeTurnOff, 3) ;
			// Exiting and Error have no outgoing transitions, so any transition requested in them
			// goes to the null transition handler.
			RegisterState((int) ModelState.Exiting, 0) ;
			RegisterState((int) ModelState.InitializingInstrument, 4) ;
			RegisterState((int) ModelState.InitializingUser, 4) ;
			RegisterState((int) ModelState.LoadingTemplateOrProject, 5) ;
			RegisterState((int) ModelState.LoggingIn, 8) ;
			// PowerOff allows PowerOn, a repeated PowerOff and EmergencyShutdown, which makes 3.
			RegisterState((int) ModelState.PowerOff, 3) ;
			// Running counts NewTemplate, NewProject, Logout, Save, SaveTemplate, ViewProject,
			// CloseViewProject, PowerOff, PowerOffEmergency, Exit, Suspend, TurnOff and
			// ProjectLoadFailed, which makes 13.
			RegisterState((int) ModelState.Running, 13) ;
			RegisterState((int) ModelState.SafeMode, 8) ;
			RegisterState((int) ModelState.SavingProject, 1) ;
			RegisterState((int) ModelState.SavingTemplate, 1) ;
			RegisterState((int) ModelState.SuspendedLoggingIn, 1) ;
			RegisterState((int) ModelState.SuspendedRunning, 1) ;
			RegisterState((int) ModelState.SuspendedSafeMode, 1) ;
			RegisterState((int) ModelState.SwitchingTemplateModel, 4) ;
			RegisterState((int) ModelState.SwitchingTask, 2) ;
			RegisterState((int) ModelState.UnloadingProjectOrTemplate, 1) ;

				// register all of the transitions
			RegisterTransition(ModelState.PowerOff, ModelStateTransition.PowerOn, ModelState.InitializingInstrument, new OnTransitionHandler(PowerOn)) ;
			// A second PowerOff while already powered off is accepted and does nothing.
			RegisterTransition(ModelState.PowerOff, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(NoAction)) ;
			RegisterTransition(ModelState.PowerOff, ModelStateTransition.EmergencyShutdown, ModelState.PowerOff, new OnTransitionHandler(EmergencyShutdown));
			
			// Initialize loops back to InitializingInstrument. Only InstrumentInitialized moves on
			// to LoggingIn.
			RegisterTransition(ModelState.InitializingInstrument, ModelStateTransition.Initialize, ModelState.InitializingInstrument, new OnTransitionHandler(Initialize)) ;
			RegisterTransition(ModelState.InitializingInstrument, ModelStateTransition.InstrumentInitialized, ModelState.LoggingIn, new OnTransitionHandler(InstrumentInitialized)) ;
			RegisterTransition(ModelState.InitializingInstrument, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;
			RegisterTransition(ModelState.InitializingInstrument, ModelStateTransition.EmergencyShutdown, ModelState.PowerOff, new OnTransitionHandler(EmergencyShutdown));
	
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.InvalidLogin, ModelState.LoggingIn, new OnTransitionHandler(InvalidLogin)) ;
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.LoggedIn, ModelState.InitializingUser, new OnTransitionHandler(LoggedIn)) ;
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;
			// Suspend here and in Running and SafeMode calls SuspendDirect. That handler picks the
			// suspend action from the state it finds, so all three share one handler.
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.Suspend, ModelState.SuspendedLoggingIn, new OnTransitionHandler(SuspendDirect)) ;
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.Exit, ModelState.Exiting, new OnTransitionHandler(Exit)) ;
			// TurnOff does not power off directly. It waits in a confirming state, which can then
			// power off, suspend or return.
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.TurnOff, ModelState.ConfirmingLoggingInTurnOff, new OnTransitionHandler(TurnOffLoggingIn)) ;
			RegisterTransition(ModelState.LoggingIn, ModelStateTransition.EmergencyShutdown, ModelState.PowerOff, new OnTransitionHandler(EmergencyShutdown));
			
			RegisterTransition(ModelState.InitializingUser, ModelStateTransition.UserInitialized, ModelState.SwitchingTemplateModel, new OnTransitionHandler(UserInitialized)) ;
			RegisterTransition(ModelState.InitializingUser, ModelStateTransition.InvalidUser, ModelState.LoggingIn, new OnTransitionHandler(InvalidUser)) ;
			RegisterTransition(ModelState.InitializingUser, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;
			RegisterTransition(ModelState.InitializingUser, ModelStateTransition.EmergencyShutdown, ModelState.PowerOff, new OnTransitionHandler(EmergencyShutdown));
      
			// TemplateModelUnloaded stays in SwitchingTemplateModel. The machine only leaves on
			// TemplateModelLoaded or TemplateModelLoadFailed.
			RegisterTransition(ModelState.SwitchingTemplateModel, ModelStateTransition.TemplateModelUnloaded, ModelState.SwitchingTemplateModel, new OnTransitionHandler(TemplateModelUnloaded)) ;
			RegisterTransition(ModelState.SwitchingTemplateModel, ModelStateTransition.TemplateModelLoaded, ModelState.LoadingTemplateOrProject, new OnTransitionHandler(LoadTemplateOrProject)) ;
			// Every load failure here, in LoadingTemplateOrProject and in Running ends in SafeMode
			// through the same LoadSafeMode handler.
			RegisterTransition(ModelState.SwitchingTemplateModel, ModelStateTransition.TemplateModelLoadFailed, ModelState.SafeMode, new OnTransitionHandler(LoadSafeMode)) ;
			RegisterTransition(ModelState.SwitchingTemplateModel, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;

			RegisterTransition(ModelState.LoadingTemplateOrProject, ModelStateTransition.ProjectLoaded, ModelState.SwitchingTask, new OnTransitionHandler(ProjectLoaded)) ;
			RegisterTransition(ModelState.LoadingTemplateOrProject, ModelStateTransition.TemplateLoaded, ModelState.SwitchingTask, new OnTransitionHandler(TemplateLoaded)) ;
			RegisterTransition(ModelState.LoadingTemplateOrProject, ModelStateTransition.ProjectLoadFailed, ModelState.SafeMode, new OnTransitionHandler(LoadSafeMode)) ; ;
			RegisterTransition(ModelState.LoadingTemplateOrProject, ModelStateTransition.TemplateLoadFailed, ModelState.SafeMode, new OnTransitionHandler(LoadSafeMode)) ;
			RegisterTransition(ModelState.LoadingTemplateOrProject, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;

			RegisterTransition(ModelState.SwitchingTask, ModelStateTransition.TaskStarted, ModelState.Running, new OnTransitionHandler(TaskStarted)) ;
			RegisterTransition(ModelState.SwitchingTask, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;

			RegisterTransition(ModelState.Running, ModelStateTransition.NewTemplateSelected, ModelState.ConfirmingNewTemplate, new OnTransitionHandler(NewTemplateSelected)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.NewProjectSelected, ModelState.ConfirmingNewProject, new OnTransitionHandler(NewProjectSelected)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.Logout, ModelState.ConfirmingLogout, new OnTransitionHandler(LogoutSelected)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.Save, ModelState.SavingProject, new OnTransitionHandler(SaveToProject)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.SaveTemplate, ModelState.SavingTemplate, new OnTransitionHandler(SaveTemplate)) ;
			// ViewProject and CloseViewProject keep the machine in Running. They only run their
			// handlers.
			RegisterTransition(ModelState.Running, ModelStateTransition.ViewProject, ModelState.Running, new OnTransitionHandler(ViewProject)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.CloseViewProject, ModelState.Running, new OnTransitionHandler(CloseViewProject));
			RegisterTransition(ModelState.Running, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.Exit, ModelState.Exiting, new OnTransitionHandler(Exit)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.Suspend, ModelState.SuspendedRunning, new OnTransitionHandler(SuspendDirect)) ;
			RegisterTransition(ModelState.Running, ModelStateTransition.TurnOff, ModelState.ConfirmingRunningTurnOff, new OnTransitionHandler(TurnOffRunning)) ;
			// A project load failure reported while running also falls back to SafeMode.
			RegisterTransition(ModelState.Running, ModelStateTransition.ProjectLoadFailed, ModelState.SafeMode, new OnTransitionHandler(LoadSafeMode)) ; ;
			
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.NewTemplateSelected, ModelState.SwitchingTemplateModel, new OnTransitionHandler(LoadNewTemplateAndTemplateModel)) ;
			// Logout from SafeMode returns straight to LoggingIn through the InstrumentInitialized
			// handler, with no confirmation step. Leaving Running after a confirmed logout goes
			// through UnloadingProjectOrTemplate first.
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.Logout, ModelState.LoggingIn, new OnTransitionHandler(InstrumentInitialized)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.PowerOffEmergency, ModelState.PowerOff, new OnTransitionHandler(PowerOffEmergency)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.Exit, ModelState.Exiting, new OnTransitionHandler(Exit)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.Suspend, ModelState.SuspendedSafeMode, new OnTransitionHandler(SuspendDirect)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.TurnOff, ModelState.ConfirmingSafeModeTurnOff, new OnTransitionHandler(TurnOffSafeMode)) ;
			RegisterTransition(ModelState.SafeMode, ModelStateTransition.EmergencyShutdown, ModelState.PowerOff, new OnTransitionHandler(EmergencyShutdown));
			
			// Declining a confirmation returns to Running with no action, so the pending template
			// or project is left unused.
			RegisterTransition(ModelState.ConfirmingNewTemplate, ModelStateTransition.NewTemplateNotConfirmed, ModelState.Running, new OnTransitionHandler(NoAction)) ;
			RegisterTransition(ModelState.ConfirmingNewTemplate, ModelStateTransition.NewTemplateConfirmed, ModelState.SwitchingTemplateModel, new OnTransitionHandler(LoadNewTemplateAndTemplateModel)) ;
			
			RegisterTransition(ModelState.ConfirmingNewProject, ModelStateTransition.NewProjectNotConfirmed, ModelState.Running, new OnTransitionHandler(NoAction)) ;
			RegisterTransition(ModelState.ConfirmingNewProject, ModelStateTransition.NewProjectConfirmed, ModelState.SwitchingTemplateModel, new OnTransitionHandler(LoadNewProjectAndTemplateModel)) ;
			
			RegisterTransition(ModelState.ConfirmingLogout, ModelStateTransition.LogoutNotConfirmed, ModelState.Running, new OnTransitionHandler(NoAction)) ;
			RegisterTransition(ModelState.ConfirmingLogout, ModelStateTransition.LogoutConfirmed, ModelState.UnloadingProjectOrTemplate, new OnTransitionHandler(UnloadProjectOrTemplate)) ; 
			
			RegisterTransition(ModelState.SavingProject, ModelStateTransition.SavedProject, ModelState.Running, new OnTransitionHandler(SavedProject)) ;
			RegisterTransition(ModelState.SavingTemplate, ModelStateTransition.SavedTemplate, ModelState.Running, new OnTransitionHandler(SavedTemplate)) ;
			
			// After unloading, the InstrumentInitialized handler is reused to re-enter the login
			// flow.
			RegisterTransition(ModelState.UnloadingProjectOrTemplate, ModelStateTransition.UnloadedProjectTemplate, ModelState.LoggingIn, new OnTransitionHandler(InstrumentInitialized)) ;
			
			RegisterTransition(ModelState.ConfirmingLoggingInTurnOff, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.ConfirmingLoggingInTurnOff, ModelStateTransition.Suspend, ModelState.SuspendedLoggingIn, new OnTransitionHandler(SuspendFromLogin)) ;
			// Declining a turn-off re-enables powering off and returns to the state the
			// confirmation came from. Leaving a suspended state below does the same.
			RegisterTransition(ModelState.ConfirmingLoggingInTurnOff, ModelStateTransition.TurnOffNotConfirmed, ModelState.LoggingIn, new OnTransitionHandler(EnablePowerOff));
			
			RegisterTransition(ModelState.ConfirmingRunningTurnOff, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.ConfirmingRunningTurnOff, ModelStateTransition.Suspend, ModelState.SuspendedRunning, new OnTransitionHandler(SuspendFromRunning)) ;
			RegisterTransition(ModelState.ConfirmingRunningTurnOff, ModelStateTransition.TurnOffNotConfirmed, ModelState.Running, new OnTransitionHandler(EnablePowerOff)) ;
			
			RegisterTransition(ModelState.ConfirmingSafeModeTurnOff, ModelStateTransition.PowerOff, ModelState.PowerOff, new OnTransitionHandler(PowerOff)) ;
			RegisterTransition(ModelState.ConfirmingSafeModeTurnOff, ModelStateTransition.Suspend, ModelState.SuspendedSafeMode, new OnTransitionHandler(SuspendFromSafeMode)) ;
			RegisterTransition(ModelState.ConfirmingSafeModeTurnOff, ModelStateTransition.TurnOffNotConfirmed, ModelState.SafeMode, new OnTransitionHandler(EnablePowerOff));
			
			// Unsuspend is the only transition allowed in a suspended state, so other requests go
			// to the null transition handler.
			RegisterTransition(ModelState.SuspendedLoggingIn, ModelStateTransition.Unsuspend, ModelState.LoggingIn, new OnTransitionHandler(EnablePowerOff));
			RegisterTransition(ModelState.SuspendedRunning, ModelStateTransition.Unsuspend, ModelState.Running, new OnTransitionHandler(EnablePowerOff));
			RegisterTransition(ModelState.SuspendedSafeMode, ModelStateTransition.Unsuspend, ModelState.SafeMode, new OnTransitionHandler(EnablePowerOff));
			
				// allow null transitions
			AllowNullTransitions = true ;

				// register the NullTransition() handler
			NullTransition += new NullTransitionHandler(ModelStateMachine_NullTransition) ;

				// start the states for the state machine
			Start((int) ModelState.PowerOff) ;
	}
		
		/// <summary>
		/// Hides the base property so callers see the integer state as a ModelState.
		/// </summary>
		public new ModelState CurrentState 
			{
			get {return (ModelState) base.CurrentState ;}
			}
			
		/// <summary>
		/// SwitchingTemplateModel also counts as loading, because it comes before
		/// LoadingTemplateOrProject in both the login flow and the new template or project flow.
		/// </summary>
		public bool IsLoadingTemplateOrProject
			{
			get
				{
				return(CurrentState == ModelState.LoadingTemplateOrProject || CurrentState == ModelState.SwitchingTemplateModel) ;
				}
			}

			
		/// <summary>
		/// This is set by the Initialize, InstrumentInitialized, InvalidLogin and InvalidUser
		/// handlers. It is cleared only by TaskStarted.
		/// </summary>
		public bool IsLoggingIn
			{
			get {return isLoggingIn;}
			}

		/// <summary>
		/// This class only stores the flag and never reads it.
		/// </summary>
		public bool IsModelUsersLoaded
			{
			get {return isModelUsersLoaded;}
			set {isModelUsersLoaded = value;}
			}

		/// <summary>
		/// Only Running counts. SafeMode and the confirming, saving and suspended states do not.
		/// </summary>
		public bool IsNormalOperation
			{
			get {return CurrentState == ModelState.Running;}
			}

		/// <summary>
		/// Any of the three suspend states counts as suspended.
		/// </summary>
		public bool IsSuspended
			{
			get
				{
				return(CurrentState == ModelState.SuspendedRunning || CurrentState == ModelState.SuspendedLoggingIn || CurrentState == ModelState.SuspendedSafeMode) ;
				}
			}
		
		
			#region I N T E R N A L   M E T H O D S
		
			/// <summary> do the requested transition </summary>
		public void DoTransition(ModelStateTransition transition)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			// The critical section is entered before the try, so Leave only runs once Enter has
			// succeeded. The transition and its handler run while holding it.
			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// Pulse mode skips tracing, so it skips the ToString formatting as well.
					Log(String.Format("DoTransition({0}) - current state: {1}", transition.ToString(), CurrentState.ToString())) ;
					}

					// do the transition
				base.DoTransition((int)transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
		/// <summary>
		/// Passes no user.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, ModelMode modelMode)
			{
			DoTransition(transition, modelMode, null) ;
			}

		/// <summary>
		/// Used for PowerOn. The PowerOn handler reads the mode and user saved here.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, ModelMode modelMode, string user)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// A null user is traced as the text "null".
					Log(String.Format("DoTransition({0}, {1}, {2}) - current state: {3}", transition.ToString(), modelMode.ToString(), user == null ? "null" : user, CurrentState.ToString())) ;
					}

					// record the parameters that are needed by the end state
				transitionModelMode = modelMode ;
				// The fields are written before base.DoTransition because the handlers read them
				// during the call. They are written inside the lock so that no concurrent caller
				// can swap them in between.
				transitionString = user ;

					// do the transition
				base.DoTransition((int) transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
		/// <summary>
		/// Overload with startup set to false.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, IPersistentDataProject project)
			{
			DoTransition(transition, project, false) ;
			}

		/// <summary>
		/// The project must not be null unless the model is in Pulse mode, because its Name is read
		/// for the trace before it is stored.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, IPersistentDataProject project, bool startup)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// Reads project.Name, which fails on a null project when tracing is on.
					Log(String.Format("DoTransition({0}, {1}, {2}) - current state: {3}", transition.ToString(), project.Name, startup.ToString(), CurrentState.ToString())) ;
					}

					// record the parameters that are needed by the end state
				transitionProject = project ;
				// The project stays stored until a handler takes it. If the transition is ignored
				// or its handler does not consume it, the reference remains for a later transition
				// to pick up.
				transitionStartup = startup ;

					// do the transition
				base.DoTransition((int) transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
		/// <summary>
		/// Overload with startup set to false.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, IPersistentDataTemplate template)
			{
			DoTransition(transition, template, false) ;
			}

		/// <summary>
		/// The template must not be null unless the model is in Pulse mode, because its Name is
		/// read for the trace.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, IPersistentDataTemplate template, bool startup)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// Reads template.Name, which fails on a null template when tracing is on.
					Log(String.Format("DoTransition({0}, {1}, {2}) - current state: {3}", transition.ToString(), template.Name, startup.ToString(), CurrentState.ToString())) ;
					}

					// record the parameters that are needed by the end state
				transitionTemplate = template ;
				// A stored project is not cleared here. Handlers that check the project first will
				// still prefer it over this template.
				transitionStartup = startup ;

					// do the transition
				base.DoTransition((int) transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
		/// <summary>
		/// Overload with startup set to false.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, bool flag, IPersistentDataProject project)
			{
			DoTransition(transition, flag, project, false) ;
			}

		/// <summary>
		/// The flag is only read by TemplateModelUnloaded. It is never reset, so it keeps its last
		/// value until the next call to an overload that sets it.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, bool flag, IPersistentDataProject project, bool startup)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// Reads project.Name, which needs a non-null project unless the model is in
					// Pulse mode.
					Log(String.Format("DoTransition({0}, {1}, {2}, {3}) - current state: {4}", transition.ToString(), flag.ToString(), project.Name, startup.ToString(), CurrentState.ToString())) ;
					}

					// record the parameters that are needed by the end state
				transitionFlag = flag ;
				transitionProject = project ;
				// The stored values are consumed and cleared by TemplateModelUnloaded or
				// UserInitialized.
				transitionStartup = startup ;

					// do the transition
				base.DoTransition((int) transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
		/// <summary>
		/// Overload with startup set to false.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, bool flag, IPersistentDataTemplate template)
			{
			DoTransition(transition, flag, template, false) ;
			}

		/// <summary>
		/// Same as the project variant, but the template is stored instead.
		/// </summary>
		public void DoTransition(ModelStateTransition transition, bool flag, IPersistentDataTemplate template, bool startup)
			{
				// enter the critical section
			stateCriticalSection.Enter() ;

			try
				{
					// trace the transition, but don't trace anything for a pulse
				if (model != null && model.ModelMode != ModelMode.Pulse)
					{
					// Reads template.Name, which needs a non-null template unless the model is in
					// Pulse mode.
					Log(String.Format("DoTransition({0}, {1}, {2}, {3}) - current state: {4}", transition.ToString(), flag.ToString(), template.Name, startup.ToString(), CurrentState.ToString())) ;
					}

					// record the parameters that are needed by the end state
				transitionFlag = flag ;
				transitionTemplate = template ;
				// The stored values are consumed and cleared by TemplateModelUnloaded or
				// UserInitialized.
				transitionStartup = startup ;

					// do the transition
				base.DoTransition((int) transition) ;
				}
			finally
				{
					// leave the critical section
				stateCriticalSection.Leave() ;
				}
			}
			
			#endregion


			#region P R I V A T E   M E T H O D S

		/// <summary>
		/// Runs on CloseViewProject while Running. It has no parameters to consume.
		/// </summary>
		private void CloseViewProject()
			{
				// tell the model to do the transition
			model.StateTransitionCloseViewProject() ;
			}
			
		/// <summary> do the EmergencyShutdown transition action </summary>
		private void EmergencyShutdown() 
			{
				// tell the model to do the transition
			model.StateTransitionEmergencyShutdown() ;
			}
			
		/// <summary> do the Exit transition action </summary>
		private void Exit() 
			{
				// tell the model to do the transition
			model.StateTransitionExit() ;
			}
			
		/// <summary> do the Initialize transition action </summary>
		private void Initialize() 
			{
				// update the model attribute
			isLoggingIn = true ;

				// tell the model to do the transition
			model.StateTransitionInitialize() ;
			}
			
		/// <summary> do the InstrumentInitialized transition action </summary>
		private void InstrumentInitialized() 
			{
				// update the model attribute
			isLoggingIn = true ;

				// tell the model to do the transition
			model.StateTransitionInstrumentInitialized() ;
			}

		/// <summary> do the InvalidLogin transition action </summary>
		private void InvalidLogin() 
			{
				// update the model attribute
			isLoggingIn = true ;

				// tell the model to do the transition
			model.StateTransitionInstrumentInitialized() ;
			}
			
		/// <summary> do the InvalidUser transition action </summary>
		private void InvalidUser() 
			{
				// update the model attribute
			isLoggingIn = true ;

				// tell the model to do the transition
			model.StateTransitionInstrumentInitialized() ;
			}
			
		/// <summary> do the LoadNewProjectAndTemplateModel transition action </summary>
		private void LoadNewProjectAndTemplateModel()
			{
				// check if we are loading a new project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// The field is cleared before the model call, so the reference is already dropped
				// even if the model throws.
				transitionProject = null ;
				// Reached from ConfirmingNewProject. A project must have been stored, otherwise
				// this handler throws.
				model.StateTransitionLoadNewProjectAndTemplateModel(project) ;
				}
			else
				{
					// throw an error, because no project was specified
				throw new InvalidOperationException("ModelStateMachine.LoadNewProjectAndTemplateModel - no project has been specified") ;
				}
			}

		/// <summary> do the LoadNewTemplateAndTemplateModel transition action </summary>
		private void LoadNewTemplateAndTemplateModel()
			{
				// check if we are loading a new template
			if (transitionTemplate != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataTemplate template = transitionTemplate ;
				// The startup flag is reset here, so the next load is not treated as a startup.
				transitionStartup = false;
				transitionTemplate = null ;
				// Shared by the SafeMode and ConfirmingNewTemplate transitions into
				// SwitchingTemplateModel.
				model.StateTransitionLoadNewTemplateAndTemplateModel(template) ;
				}
			else
				{
					// throw an error, because no template was specified
				throw new InvalidOperationException("ModelStateMachine.LoadNewTemplateAndTemplateModel - no template has been specified") ;
				}
			}

		/// <summary> do the LoadSafeMode transition action </summary>
		private void LoadSafeMode()
			{
				// tell the model to do the transition
			model.StateTransitionLoadSafeMode() ;
			}

		/// <summary> do the LoadTemplateOrProject transition action </summary>
		private void LoadTemplateOrProject() 
			{
				// check if we are loading a project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// A project takes precedence. If both a project and a template are stored, the
				// template stays stored.
				transitionProject = null ;

				// The startup flag is reset on every branch, so it never carries past this load.
				transitionStartup = false;
				model.StateTransitionLoadProject(project) ;
				}
				// check if we are loading a template
			else if (transitionTemplate != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataTemplate template = transitionTemplate ;
				// The field is cleared before the model call, so the reference is already dropped
				// even if the model throws.
				transitionTemplate = null ;
				transitionStartup = false;
				model.StateTransitionLoadTemplate(template) ;
				}
				// nothing is being loaded
			else
				{
					// tell the model to do the transition
				transitionStartup = false;
				// With nothing stored, the machine still moves to LoadingTemplateOrProject and the
				// model is told that nothing is loaded.
				model.StateTransitionLoadNothing() ;
				}
			}
			
		/// <summary> do the LoggedIn transition action </summary>
		private void LoggedIn() 
			{
				// tell the model to do the transition
			model.StateTransitionLoggedIn() ;
			}
			
		/// <summary> do the LogoutSelected transition action </summary>
		private void LogoutSelected()
			{
				// tell the model to do the transition
			model.StateTransitionLogoutSelected() ;
			}
			
		/// <summary> do the NewProjectSelected transition action </summary>
		private void NewProjectSelected()
			{
				// check if we are loading a new project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// The project is taken from the field and the field is cleared before the model is
				// told. The same project must then be supplied again for the confirmation.
				transitionStartup = false;
				transitionProject = null ;
				model.StateTransitionNewProjectSelected(project) ;
				}
			else
				{
					// throw an error, because no project was specified
				throw new InvalidOperationException("ModelStateMachine.NewProjectSelected - no project has been specified") ;
				}
			}

		/// <summary> do the NewTemplateSelected transition action </summary>
		private void NewTemplateSelected()
			{
				// check if we are loading a new template
			if (transitionTemplate != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataTemplate template = transitionTemplate ;
				// The startup flag and the stored template are cleared before the model call.
				transitionStartup = false;
				transitionTemplate = null ;

				// The watchdog may be absent, so it is only disabled when the model provides one.
				WatchdogWrapper watchdog = model.WatchDog;
				if(watchdog != null)
				{
					// The watchdog is disabled before the model handles the template selection.
					watchdog.GlobalDisableWatchdog();
				}

				// The template passed here is no longer stored. NewTemplateConfirmed then needs
				// the template supplied again, or LoadNewTemplateAndTemplateModel throws.
				model.StateTransitionNewTemplateSelected(template) ;
				}
			else
				{
					// throw an error, because no template was specified
				throw new InvalidOperationException("ModelStateMachine.NewTemplateSelected - no template has been specified") ;
				}
			}

		/// <summary> do nothing for this transition/state combination </summary>
		private void NoAction()
			{
			}
			
		/// <summary> do the PowerOff transition action </summary>
		private void PowerOff()
			{
				// tell the model to do the transition
			model.StateTransitionPowerOff() ;
			}

		/// <summary> do the EnablePowerOff transition action </summary>
		private void EnablePowerOff()
			{
			// Used whenever a suspend or turn-off confirmation is left without powering off.
			model.StateTransitionEnablePowerOff();
			}

		/// <summary> do the PowerOffEmergency transition action </summary>
		private void PowerOffEmergency()
			{
				// tell the model to do the transition
			model.StateTransitionPowerOffEmergency() ;
			}
			
		/// <summary> do the PowerOn transition action </summary>
		private void PowerOn()
			{
				// tell the model to do the transition
			model.StateTransitionPowerOn(transitionModelMode, transitionString) ;
			}
			
		/// <summary> do the ProjectLoaded transition action </summary>
		private void ProjectLoaded()
			{
				// tell the model to do the transition
			model.StateTransitionProjectLoaded() ;
			}
			
		/// <summary> do the SavedProject transition action </summary>
		private void SavedProject() 
			{
			}
			
		/// <summary> do the SavedTemplate transition action </summary>
		private void SavedTemplate() 
			{
			}
			
		/// <summary> do the SaveTemplate transition action </summary>
		private void SaveTemplate()
			{
				// tell the model to do the transition
			model.StateTransitionSaveTemplate() ;
			}
			
		/// <summary> do the SaveToProject transition action </summary>
		private void SaveToProject()
			{
				// tell the model to do the transition
			model.StateTransitionSaveToProject() ;
			}
			
		/// <summary>
		/// This switches on the current state, not on the source state, so it relies on
		/// CurrentState already being the suspended end state while the handler runs. If no
		/// suspended state matches, only the power-off disabling happens.
		/// </summary>
		private void SuspendDirect()
			{
				// get the current state
			ModelState state = CurrentState ;

				// disable powering off
			model.StateTransitionDisablePowerOff() ;

				// tell the model to do the transition to the right suspend state
			if (state == ModelState.SuspendedLoggingIn)
				{
				// The LoggingIn, Running and SafeMode sources each map to their own suspend
				// action.
				model.StateTransitionSuspendFromLogin() ;
				}
			else if (state == ModelState.SuspendedRunning)
				{
				model.StateTransitionSuspendFromRunning() ;
				}
			else if (state == ModelState.SuspendedSafeMode)
				{
				model.StateTransitionSuspendFromSafeMode() ;
				}
			}
			
			/// <summary> do the SuspendFromLogin transition action </summary>
		private void SuspendFromLogin()
			{
				// tell the model to do the transition
			model.StateTransitionSuspendFromLogin() ;
			}
			
		/// <summary> do the SuspendFromRunning transition action </summary>
		private void SuspendFromRunning()
			{
				// tell the model to do the transition
			model.StateTransitionSuspendFromRunning() ;
			}
			
		/// <summary> do the SuspendFromSafeMode transition action </summary>
		private void SuspendFromSafeMode()
			{
				// tell the model to do the transition
			model.StateTransitionSuspendFromSafeMode() ;
			}
			
		/// <summary> do the TaskStarted transition action </summary>
		private void TaskStarted() 
			{
				// tell the model to do the transition
			model.StateTransitionTaskStarted() ;

				// update the model attribute
			isLoggingIn = false ;
			}
		
		/// <summary> do the TemplateModelUnloaded transition action</summary>
		private void TemplateModelUnloaded()
			{
				// check if we are loading a new project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// The startup flag is copied before it is reset, so the model receives the value
				// the caller passed.
				bool startup = transitionStartup ;

				transitionProject = null ;
				transitionStartup = false ;
				// A project is preferred over a template. If neither is stored, the model is not
				// called at all.
				model.StateTransitionTemplateModelUnloaded(transitionFlag, project, startup);
				}
				// check if we are loading a new template
			else if (transitionTemplate != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataTemplate template = transitionTemplate ;
				bool startup = transitionStartup ;

				transitionTemplate = null ;
				transitionStartup = false ;
				// transitionFlag is passed as it is and is not reset.
				model.StateTransitionTemplateModelUnloaded(transitionFlag, template, startup);
				}

			}

		/// <summary> do the TemplateLoaded transition action </summary>
		private void TemplateLoaded() 
			{
				// tell the model to do the transition
			model.StateTransitionTemplateLoaded() ;
			}
			
		/// <summary> do the TurnOffLoggingIn transition action </summary>
		private void TurnOffLoggingIn()
			{
				// tell the model to do the transition
			model.StateTransitionTurnOffLoggingIn() ;
			}
			
		/// <summary> do the TurnOffRunning transition action </summary>
		private void TurnOffRunning()
			{
				// tell the model to do the transition
			model.StateTransitionTurnOffRunning() ;
			}
			
		/// <summary> do the TurnOffSafeMode transition action </summary>
		private void TurnOffSafeMode()
			{
				// tell the model to do the transition
			model.StateTransitionTurnOffSafeMode() ;
			}
			
		/// <summary> do the UnloadProjectOrTemplate transition action </summary>
		private void UnloadProjectOrTemplate() 
			{
				// tell the model to do the transition
			model.StateTransitionUnloadProjectOrTemplate() ;
			}
			
		/// <summary> do the UserInitialized transition action </summary>
		private void UserInitialized()
			{
				// check if we are loading a project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// The startup flag is copied before it is reset, so the model receives the value
				// the caller passed.
				bool startup = transitionStartup ;

				transitionProject = null ;
				transitionStartup = false ;
				// A project is preferred over a template. If neither is stored, the transition to
				// SwitchingTemplateModel still happens but the model is not told.
				model.StateTransitionUserInitialized(project, startup);
				}
				// check if we are loading a template
			else if (transitionTemplate != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataTemplate template = transitionTemplate ;
				bool startup = transitionStartup ;

				transitionTemplate = null ;
				transitionStartup = false ;
				model.StateTransitionUserInitialized(template, startup);
				}
			}
			
		/// <summary> do the ViewProject transition action </summary>
		private void ViewProject()
			{
				// check if we are loading a new project
			if (transitionProject != null)
				{
					// tell the model to do the transition, but don't keep a back reference to the persistent data
				IPersistentDataProject project = transitionProject ;
				// The field is cleared before the model call, so the project is consumed even if
				// viewing fails.
				transitionProject = null ;
				transitionStartup = false ;
				model.StateTransitionViewProject(project);
				}
			else
				{
					// throw an error, because no project was specified
				throw new InvalidOperationException("ModelStateMachine.ViewProject - no project has been specified") ;
				}
			}

		/// <summary> this is called when there is no registered transition handler for the given state/transition combination </summary>
		private void ModelStateMachine_NullTransition(int transitionNumber)
			{
			}
		
		/// <summary> trace code execution </summary>
		private void Log(string text)
			{
			// The second argument is passed as false on every trace.
			PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace(text, false) ;
			}
			
		/// <summary> registers a state with the specified number of possible transitions </summary>
		private void RegisterState(ModelState state, int nbrTransitions)
			{
			// Casts the enum to the int the base class stores.
			base.RegisterState((int) state, nbrTransitions) ;
			}
			
		/// <summary> registers a transition for the given state with a handler</summary>
		private void RegisterTransition(ModelState state, ModelStateTransition transition, ModelState endState, OnTransitionHandler transitionHandler)	
			{
			// States and transitions are stored as ints, so the ModelState and
			// ModelStateTransition values must stay distinct within their own enums.
			base.RegisterTransition((int) state, (int) transition, (int) endState, transitionHandler) ;
			}
	
		#endregion


			#region A T T R I B U T E S

		/// <summary> remember whether the user is logging in </summary>
		private bool isLoggingIn ;

		/// <summary> remember the users are loaded </summary>
		private bool isModelUsersLoaded ;

		/// <summary> remember the model </summary>
		private Model model ;

		/// <summary> remember the state critical section </summary>
		private CriticalSection stateCriticalSection ;

		/// <summary> remember the flag for state transition(s) </summary>
		private bool transitionFlag ;

		/// <summary> remember the model mode for state transition(s) </summary>
		private ModelMode transitionModelMode ;

		/// <summary> remember the project for state transition(s) </summary>
		private IPersistentDataProject transitionProject ;

		/// <summary> remember the startup flag for state transition(s) </summary>
		private bool transitionStartup ;

		/// <summary> remember the template for state transition(s) </summary>
		private IPersistentDataTemplate transitionTemplate ;

		/// <summary> remember the string for state transition(s) </summary>
		private string transitionString ;

		#endregion		
	}	// end of ModelStateMachine
}	// end

//  end of file
