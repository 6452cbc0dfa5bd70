namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Default values of the persistent data.
    /// </summary>
    public static class PersistentDataDefaults
    {
        /// <summary>
        /// Name of the user that is created when the instrument has none.
        /// </summary>
        public const string DefaultUserName = "User";
    }
}
