/*
 * Lists selectable level step sizes in dB from a tenth up to twenty, with None first.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum LevelStep
    {
        None,
        TenthDB, //1/10 No op
        FifthDB, //1/5
        HalfDB, //½
        OneDB, //1
        TwoDB, //2
        FourDB,
        FiveDB, //5
        SixDB, //6
        EightDB,
        TenDB,
        TwentyDB
    };
}
