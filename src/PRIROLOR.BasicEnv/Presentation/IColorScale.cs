/*
 * IColors sets the scale's color count and writes positive and negative color entries by index.
 * ISettings holds maximum level, dynamic range, field type and autoscale, with update calls for
 * values and level curves.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
    public interface IColors
    {
        short NumberOfColors { set; }
        void SetPositiveColor(short index, Color color);
        void SetNegativeColor(short index, Color color);
        void UpdateColorScaleScheme();
    }

    public interface ISettings
    {
        float MaximumLevel { get; set; }
        DynamicRange DynamicRange { get; set; }
        FieldType FieldType { get; set; }
        AutoScale AutoScale { get; set; }
        void UpdateValuesFromSegments();
        void UpdateLevelCurves();
    }
}
