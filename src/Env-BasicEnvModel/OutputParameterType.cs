namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Names of the building acoustics output parameters, as the output parameter collection knows them.
    /// </summary>
    internal static class OutputParameterType
    {
        public const string FeedBack = "FeedBack";
        public const string MeasurementMachine = "MeasurementMachine";
    }
}
