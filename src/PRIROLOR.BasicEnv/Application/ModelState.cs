namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Model States. The model states are driven by the enums of the ModelStateTransition enumerator.
    /// </summary>
    public enum ModelState
    {
        /// <summary>
        /// Model states. Count holds the number of states and must come after the last real state.
        /// </summary>
        Error,
        ConfirmingLogout,
        ConfirmingNewProject,
        ConfirmingNewTemplate,
        ConfirmingLoggingInTurnOff,
        ConfirmingRunningTurnOff,
        ConfirmingSafeModeTurnOff,
        Exiting,
        InitializingInstrument,
        InitializingUser,
        LoggingIn,
        LoadingTemplateOrProject,
        PowerOff,
        Running,
        SafeMode,
        SavingProject,
        SavingTemplate,
        SuspendedLoggingIn,
        SuspendedRunning,
        SuspendedSafeMode,
        SwitchingTask,
        SwitchingTemplateModel,
        UnloadingProjectOrTemplate,
        Count,
        /// <summary>
        /// Start is an alias of PowerOff, not a new state, so it shares PowerOff's value and is not
        /// counted.
        /// </summary>
        Start = PowerOff
    };
}
