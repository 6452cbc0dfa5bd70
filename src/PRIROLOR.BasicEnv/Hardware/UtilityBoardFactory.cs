/*
 * Always returns a new native-backed UtilityBoard, which callers must Open.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
    public class UtilityBoardFactory
    {
        public static IUtilityBoard CreateUtilityBoard()
        {
            return new UtilityBoard();
        }
    }
}
