namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Mapping for the values of the metadata attribute "TellMateValue"
    /// </summary>
    public enum MetaDataValue
    {
        /// <summary>
        /// Value of the TellMateValue metadata attribute; Enabled is 0.
        /// </summary>
        Enabled,
        Disabled
    };
}
