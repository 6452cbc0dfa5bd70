namespace PRIROLOR.BasicEnv.Application
{
    // When changing the enumerates, remember to update the lookup table in BindHelper!
    public enum RTODropdownReason
    {
        /// <summary>
        /// NotActive is the first member, so it has value 0 and is what a default-initialized
        /// RTODropdownReason holds before any reason is set.
        /// </summary>
        NotActive,              // This is not a valid reason
        SourceReceiverNode,     // Opened from the model tree when clicking one of the "RT Statistics" nodes
        Relation,               // Opened from the "Relations" table (tab)
        FrequencySelector,      // Opened from the "Frequency selector" in the "Frequency Properties" control
        RTParameterSelection,   // Opened from the "Parameter select" button in the "RT Setups" control (tab)
        LevelParameterSelection,// Opened from the "Parameter select" button in the "Level setups" control
        ChannelParameterSelection,// Opened from the "Parameter select" button in the "Channel select" control
        /// <summary>
        /// Appended last instead of next to RTParameterSelection so earlier members keep their
        /// numeric values.
        /// </summary>
        RTDualParameterSelection,// Opened from the 2nd "Parameter select" button in the "RT Setups" control (tab)
    }
}
