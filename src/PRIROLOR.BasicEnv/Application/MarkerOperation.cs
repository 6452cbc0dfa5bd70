namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The performed operation to a mark
    /// </summary>
    /// <remarks>It is recommended to preserve the numbers in this fundemantal enumeration
    /// since is is used in the filemarkers file. Everything can however change except for
    /// the three first.</remarks>
    public enum MarkerOperation : int
    {
        /// <summary>
        /// Mark added
        /// </summary>
        Add = 0,
        /// <summary>
        /// Mark deleted
        /// </summary>
        Delete = 1,
        /// <summary>
        /// Mark updated, it is perhaps moved or any associated data has changed
        /// </summary>
        Update = 2,

        /// <summary>
        /// The marker has not been changed. This operation is for internal use only and should not appear in the filemarkers file. 
        /// </summary>
        None = 3
    };
}
