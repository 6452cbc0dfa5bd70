namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Status bits of the sound intensity CPB and broad band status words (short), the same bits
    /// as <see cref="SIStatusCodes"/>.
    /// </summary>
    public static class StatusBit
    {
        public const short Excluded = (short)SIStatusCodes.ExcludedBand;
        public const short DynamicCapability = (short)SIStatusCodes.DynamicCapability;
        public const short Repeatability = (short)SIStatusCodes.Repeatability;
        public const short ExtraneousNoise = (short)SIStatusCodes.ExtraneousNoise;
        public const short ScanTime = (short)SIStatusCodes.ScanTime;
        public const short Underrange = (short)SIStatusCodes.Underrange;
        public const short Convergence = (short)SIStatusCodes.Convergence;
        /// <summary>
        /// Latched overload of the instrument input.
        /// </summary>
        public const short HealthLatched = (short)SIStatusCodes.Overload;
        /// <summary>
        /// Copied (removed) data.
        /// </summary>
        public const short Removed = (short)SIStatusCodes.CopiedData;
        public const short HighlevelsOutside = (short)SIStatusCodes.HighLevelOutside;
        public const short TemporalVariability = (short)SIStatusCodes.TemporalVariability;
        public const short FieldNonUniformity = unchecked((short)SIStatusCodes.FieldNonUniformity);
    }
}
