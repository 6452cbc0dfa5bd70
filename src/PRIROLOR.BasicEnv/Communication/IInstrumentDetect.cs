namespace PRIROLOR.BasicEnv.Communication
{
    /// <summary>
    /// Marked remotable so a client can call GetInstrumentInfo across the network; the single
    /// method returns every value through out parameters, so adding or reordering parameters
    /// changes the remote call shape.
    /// </summary>
    [PRIROLOR.Platform.Communication.BKRemotable]
    public interface IInstrumentDetect
    {
        /// <summary>
        /// Obtain the instrument information
        /// </summary>
        /// <param name="typeNo">Instrument type number</param>
        /// <param name="CE">The system running on the instrument is CE.</param>
        /// <param name="name">The instrument name</param>
        /// <param name="remoteControlInUse">True if remote control is in use</param>
        /// <param name="remoteDisplayInUse">True if remote display is in use</param>
        /// <param name="locationID">Location ID</param>
        void GetInstrumentInfo(out int typeNo, out bool CE, out string name, out bool remoteControlInUse, out bool remoteDisplayInUse, out string locationID);
    }
}
