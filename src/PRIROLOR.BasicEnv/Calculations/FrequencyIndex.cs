namespace PRIROLOR.BasicEnv.Calculations
{
    /// <summary>
    /// Frequency indices of slot 0 of the CPB filter delay tables in <see cref="CalculationSupport"/>.
    /// Those tables run parallel to BandWidth_3oct and BandWidth_1oct (same lengths), whose slot 0
    /// is frequency index 17 for 1/3 octaves and 6 for octaves (see BW_of_Filter).
    /// </summary>
    public enum FrequencyIndex
    {
        Frqi1000 = 6,
        Frqi31_5 = 17
    }
}
