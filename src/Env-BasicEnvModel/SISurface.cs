/*
 * Stores the settings of one box surface: its type and name, its size, a row and column count, and
 * an image with a selection plus separate blend modes and visibility flags for measurement and
 * result. Every member is an explicit ISISurface implementation, so it can be reached only through
 * that interface. The constructors set nothing, the type, or the type and size; all other fields
 * keep their defaults of zero, false or null until they are set.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class SISurface : ISISurface
    {
        private SISurfaceType type;
        private string name;
        private float width;
        private float height;
        private int rows;
        private int columns;
        private string imageName;
        private string imagePath;
        private int[] imageSelection;
        private int imageMeasurementBlendmode;
        private int imageResultBlendmode;
        private bool imageMeasurementVisible;
        private bool imageResultVisible;

        /// <summary>
        /// Leaves the type at its enum default, the member whose underlying value is 0.
        /// </summary>
        public SISurface()
        {
        }
        public SISurface(SISurfaceType type)
        {
            this.type = type;
        }
        public SISurface(SISurfaceType type, float width, float height)
        {
            this.type = type;
            this.width = width;
            this.height = height;
        }

        SISurfaceType ISISurface.Type
        {
            get { return type; }
            set { type = value; }
        }
        string ISISurface.Name
        {
            get { return name; }
            set { name = value; }
        }
        float ISISurface.Width
        {
            get { return width; }
            set { width = value; }
        }
        float ISISurface.Height
        {
            get { return height; }
            set { height = value; }
        }
        int ISISurface.Rows
        {
            get { return rows; }
            set { rows = value; }
        }
        int ISISurface.Columns
        {
            get { return columns; }
            set { columns = value; }
        }
        string ISISurface.ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }
        string ISISurface.ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; }
        }
        /// <summary>
        /// The array reference is stored and returned as given, so a caller who changes its
        /// elements changes this surface's selection.
        /// </summary>
        int[] ISISurface.ImageSelection
        {
            get { return imageSelection; }
            set { imageSelection = value; }
        }
        int ISISurface.ImageMeasurementBlendmode
        {
            get { return imageMeasurementBlendmode; }
            set { imageMeasurementBlendmode = value; }
        }
        int ISISurface.ImageResultBlendmode
        {
            get { return imageResultBlendmode; }
            set { imageResultBlendmode = value; }
        }
        bool ISISurface.ImageMeasurementVisible
        {
            get { return imageMeasurementVisible; }
            set { imageMeasurementVisible = value; }
        }
        bool ISISurface.ImageResultVisible
        {
            get { return imageResultVisible; }
            set { imageResultVisible = value; }
        }
   }

}
