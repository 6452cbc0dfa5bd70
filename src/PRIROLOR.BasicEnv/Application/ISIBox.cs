/*
 * Describes a sound intensity box by its width, height and length, with its surfaces given both as
 * an array and as five named surfaces; every member is settable.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Sound Intensity Box definition interface
    /// </summary>
    public interface ISIBox
    {
        float Width { get; set; }

        float Height { get; set; }

        float Length { get; set; }

        ISISurface[] Surfaces { get; set; }

        ISISurface FrontSurface { get; set; }

        ISISurface LeftSurface { get; set; }

        ISISurface BackSurface { get; set; }

        ISISurface RightSurface { get; set; }

        ISISurface TopSurface { get; set; }
    }
}
