namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Indexes into MeasurementMachineBase.utilityBoardHandles. The detect thread waits on all of
    /// them; index 4 is the unnamed event that ends that wait.
    /// </summary>
    public enum UtilityBoardEventIndexes
    {
        UtilityBoardEventIndexStop = 4
    }
}
