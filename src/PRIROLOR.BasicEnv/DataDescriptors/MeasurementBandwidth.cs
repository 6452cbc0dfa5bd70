namespace PRIROLOR.BasicEnv.DataDescriptors
{
    /// <summary>
    /// Bandwidth of a measured CPB spectrum; the noise ratings compare its name with the bandwidth
    /// string they are given.
    /// </summary>
    public enum MeasurementBandwidth
    {
        ThirdOctaves
    }
}
