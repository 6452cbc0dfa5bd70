/*
 * Describes one surface of a sound intensity box: its type, name and size, a grid of Rows by
 * Columns, and a background image with a selection array, blend modes and visibility flags kept
 * separately for measurement and result.
 */
using System;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Sound Intensity box surface segement defninition.
    /// </summary>
    public interface ISISurface
    {
        SISurfaceType Type { get; set; }

        string Name { get; set; }

        float Width { get; set; }

        float Height { get; set; }

        int Rows { get; set; }

        int Columns { get; set; }

        string ImageName { get; set; }

        string ImagePath { get; set; }

        int[] ImageSelection { get; set; }

        int ImageMeasurementBlendmode { get; set; }

        int ImageResultBlendmode { get; set; }

        bool ImageMeasurementVisible { get; set; }

        bool ImageResultVisible { get; set; }
    }
}
