
/*
 * Graph contract exposing a box, its color scale and a settable scheme.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
    public interface IBoxGraph
    {
        IBox Box { get; }
        IColorScale ColorScale { get; }
        ColorScaleScheme ColorScaleScheme { get; set; }
    }
}
