/*
 * Single flag, set through SetupData.SetupAvailable and read via SetupData.Outputs.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// SetupDataInOut
    /// </summary>
    public class SetupDataInOut
	{
		public bool endOfData;
    }
}
