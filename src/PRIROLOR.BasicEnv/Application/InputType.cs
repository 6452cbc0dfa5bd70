/*
 * Input kinds with implicit values 0 to 2; noOfInputTypes is 3, their count.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum InputType
    {
        Sound,
        Vibration,
        Voltage,
        noOfInputTypes
    }
}


/* end of file */
