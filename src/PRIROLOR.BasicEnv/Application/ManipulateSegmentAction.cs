namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Actions that can be performed on a measurement segment
    /// </summary>
    public enum ManipulateSegmentAction
    {
        /// <summary>
        /// Values are powers of two, so actions can be combined bitwise, though the enum has no
        /// Flags attribute.
        /// </summary>
        None = 0,
        Delete = 1,
        Copy = 2,
        Cut = 4,
        Paste = 8,
        ReloadData = 16
    }
}
