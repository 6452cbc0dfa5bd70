/// <summary>
/// Returned lut-value in case of index outside range
/// </summary>
public enum ValueOutsideLUTForParameter
{
    /// <summary>
    /// Value outside ncLUT
    /// </summary>
    NC = 1,
    /// <summary>
    /// Value outside nrLUT
    /// </summary>
    NR = 2,
    /// <summary>
    /// Value outside ncbLUT
    /// </summary>
    NCB = 4,
    /// <summary>
    /// Value outside rcLUT
    /// </summary>
    RC = 8
}

/// <summary>
/// Grading result of Noise Classification
/// </summary>
public enum NoiseClassificationSelector
{
    /// <summary>
    /// The result of the noise evaluation means that the spectrum has been classified to be Rumbly
    /// </summary>
    ClassificationisRumbly = 1,
    /// <summary>
    /// The result of the noise evaluation means that the spectrum has been classified to be Hissy
    /// </summary>
    ClassificationisHissy = 2,
    /// <summary>
    /// The result of the noise evaluation means that the spectrum has been classified to be Road Vehicle
    /// </summary>
    ClassificationisRV = 4,
    /// <summary>
    /// The result of the noise evaluation means that the spectrum has been classified to be Noise Neutral
    /// </summary>
    ClassificationisNeutral = 8,
}
