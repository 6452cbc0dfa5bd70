namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the model commands (see Model.ModelAddCommands) and of their arguments, as the
    /// user interface puts them to the command dispatcher.
    /// </summary>
    public static class Commands
    {
        public const string Logout = "Logout";
        public const string Shutdown = "Shutdown";
        public const string Exit = "Exit";
        public const string NewProjectFromTemplate = "NewProjectFromTemplate";
        public const string ResetTemplate = "ResetTemplate";
        public const string AddGpsNote = "AddGpsNote";
    }
}
