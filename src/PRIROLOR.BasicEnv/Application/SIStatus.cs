namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Error Conditions
    /// </summary>
    /// <remarks>
    /// For testing purposes only - note, error conditions are trivially
    /// redundant on ANSI and 2451 standards since everything is scan 1
    /// </remarks>
    public enum SIStatus
        {
        /// <summary>
        /// Values are single bits, so several conditions can be OR-ed into one status.
        /// </summary>
        status_None               = 0,      // ANSI/IEC (scan 1)
        status_ExcludedBand       = 0x0001, // 2451 only
        status_DynamicCapability  = 0x0002, // ANSI/IEC (scan 2)   
        status_Repeatability      = 0x0004, // ANSI
        status_ExtraneousNoise    = 0x0008, // ANSI, 2451
        status_ScanTime           = 0x0010, // ANSI
        status_AreaUndef          = 0x0020, // ANSI
        status_MissingData        = 0x0040, // ANSI
        status_ThisSegmentExcluded = 0x0080, // ANSI
        status_SubSegmentExcluded = 0x0100, // ANSI
        status_Overload           = 0x0200, // ANSI
        status_CopiedData         = 0x0400, // ANSI
        status_ISO_HighAOutside   = 0x0800, // ISO
        status_NegativeDirection  = 0x1000, // ISO/ANSI
        /// <summary>
        /// 0x2000 is shared by three names: the ISO repeatability failure and two ANSI
        /// negative-direction cases, so the value alone does not tell them apart.
        /// </summary>
        status_ISO_NegativeDirectionRpbltFailed = 0x2000, // ISO
        status_ANSI_NegativeDirection2N      = 0x2000, // ANSI
        status_ANSI_NegativeDirectionScan2   = 0x2000, // ANSI
        /// <summary>
        /// Same bit as status_ISO_HighAOutside; the standard in use decides which meaning applies.
        /// </summary>
        status_ANSI_NegativeDirectionScan3   = 0x0800, // ANSI
        status_AnyMeasData = 0x4000, // any measured data
        status_Reserved           = 0x8000
        };
}
