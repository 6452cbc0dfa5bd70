/*
 * Contract for a surface graph view: its surface, segments, color scale and axis labels are
 * read-only. Image selection, image path, view and color-scale visibility can be set, and label
 * active colors are write-only. It also offers Zoom and Scale operations and the IColors and
 * ISettings groups.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    public interface ISurfaceGraph
    {
        ISurface Surface { get;}
        ISegments Segments { get; }
        IColorScale ColorScale { get; }
        IMultiLabel LabelHorizontal { get; }
        IMultiLabel LabelVertical { get; }
        Color BackColor { get; }
        Color LabelActiveTextColor { set; }
        Color LabelActiveBackColor { set; }

        bool ImageSelected { get; set; }
        Rectangle ImageSelection { get; set; }
        string ImagePath { get; set; }
        SurfaceView View { get; set; }
        bool ShowColorScale { get; set; }

        DynamicRange Zoom(Zoom zoom);
        float Scale(Scale scale);
        IColors Colors { get;}
        ISettings Settings { get;}
        ColorScaleScheme ColorScaleScheme { get; set; }
    }
}
