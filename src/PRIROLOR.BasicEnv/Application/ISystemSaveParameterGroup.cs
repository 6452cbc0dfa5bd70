/*
 * Defines option enums for load logging mode, limited recording time on or off, white or pink
 * noise, and the loudness field type.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum LoadLoggingMode
    {
        None,
        Relative,
        RelativeLess,
        RelativeGreater,
        Absolute
    }

    public enum LimitedRecordingTimeType
    {
        Off,
        On
    }

    public enum NoiseType
    {
        White,
        Pink
    }

    public enum Loudness
    {
        FreeField,
        DifuseField,
        Auto
    }
}
