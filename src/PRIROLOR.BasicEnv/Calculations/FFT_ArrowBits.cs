namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Bits the tone assessment ORs into its StatusCode, which the caller ORs into the tone status
    /// indicator; they are the matching <see cref="StatusCodeIndicators"/> bits.
    /// </summary>
    public enum FFT_ArrowBits
    {
        /// <summary>1.5 lines reach 5% of the smallest critical band: zoom in.</summary>
        AB_LOWFREQUENCYRESOLUTION = (int)StatusCodeIndicators.ZoomInNeeded,
        /// <summary>Twin peaks within a tone.</summary>
        AB_SPECIALPROBLEMWITHRESULTS = (int)StatusCodeIndicators.TwinPeaks,
        /// <summary>The critical band was clipped at a spectrum edge.</summary>
        AB_FREQUENCYSPANTOOLOW = (int)StatusCodeIndicators.ToneTooCloseToBorder,
        /// <summary>The tone's own noise pause is wider than its critical band.</summary>
        AB_PUTBANDINLOWFREQUENCIES = (int)StatusCodeIndicators.NPWiderThanCB
    }
}
