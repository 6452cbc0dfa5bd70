/*
 * Names the events that move the model between ModelState values. The events include requests such
 * as Login, Save and Suspend, outcomes such as LoggedIn, ProjectLoaded and TemplateLoadFailed, and
 * user answers such as LogoutConfirmed and NewProjectNotConfirmed.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Model States Transition. The Model State Transition enumerators are used in our statement model to execute transition betweene states. 
    /// </summary>
    public enum ModelStateTransition
    {
        /// <summary>
        /// Error has the value 0, so it is the default of an uninitialized ModelStateTransition
        /// variable.
        /// </summary>
        Error,
        CloseViewProject,
        EmergencyShutdown,
        Exit,
        Initialize,
        InstrumentInitialized,
        InvalidLogin,
        InvalidUser,
        Login,
        LoggedIn,
        Logout,
        LogoutConfirmed,
        LogoutNotConfirmed,
        NewProjectConfirmed,
        NewProjectNotConfirmed,
        NewProjectSelected,
        NewTemplateConfirmed,
        NewTemplateNotConfirmed,
        NewTemplateSelected,
        PowerOff,
        PowerOffEmergency,
        PowerOn,
        ProjectLoaded,
        ProjectLoadFailed,
        Save,
        SavedProject,
        SavedTemplate,
        SaveTemplate,
        Suspend,
        TaskSwitchConfirmed,
        TaskStopped,
        TaskStarted,
        TemplateModelUnloaded,
        TurnOff,
        TurnOffNotConfirmed,
        UserInitialized,
        TemplateLoaded,
        TemplateLoadFailed,
        TemplateModelLoadFailed,
        TemplateModelLoaded,
        UnloadedProjectTemplate,
        Unsuspend,
        /// <summary>
        /// Unlike ModelState, this enum ends without a Count member.
        /// </summary>
        ViewProject
    };
}
