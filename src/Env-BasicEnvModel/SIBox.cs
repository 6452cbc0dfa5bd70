/*
 * Models a box as five surfaces plus a width, height and length, all reached only through explicit
 * ISIBox members, so callers must hold the object as ISIBox. The surfaces array is the one store
 * behind both Surfaces and the named surface properties, so setting a named surface replaces its
 * slot, and replacing the array changes what every named property returns.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class SIBox : ISIBox
    {
        private float width;
        private float height;
        private float length;
        /// <summary>
        /// Fixed slot order: 0 front, 1 left, 2 back, 3 right, 4 top; the named properties index
        /// these positions, and there is no bottom slot.
        /// </summary>
        private ISISurface[] surfaces = new ISISurface[5];

        /// <summary>
        /// Each surface is given only its type, so surface sizes stay zero and are not derived from
        /// the box dimensions.
        /// </summary>
        public SIBox()
        {
            surfaces[0] = new SISurface(SISurfaceType.Front);
            surfaces[1] = new SISurface(SISurfaceType.Left);
            surfaces[2] = new SISurface(SISurfaceType.Back);
            surfaces[3] = new SISurface(SISurfaceType.Right);
            surfaces[4] = new SISurface(SISurfaceType.Top);
        }

        float ISIBox.Width
        {
            get { return width; }
            set { width = value; }
        }
        float ISIBox.Height
        {
            get { return height; }
            set { height = value; }
        }
        float ISIBox.Length
        {
            get { return length; }
            set { length = value; }
        }
        ISISurface[] ISIBox.Surfaces
        {
            get { return surfaces; }
            set { surfaces = value; }
        }
        ISISurface ISIBox.FrontSurface
        {
            get { return surfaces[0]; }
            set { surfaces[0] = value; }
        }
        ISISurface ISIBox.LeftSurface
        {
            get { return surfaces[1]; }
            set { surfaces[1] = value; }
        }
        ISISurface ISIBox.BackSurface
        {
            get { return surfaces[2]; }
            set { surfaces[2] = value; }
        }
        ISISurface ISIBox.RightSurface
        {
            get { return surfaces[3]; }
            set { surfaces[3] = value; }
        }
        ISISurface ISIBox.TopSurface
        {
            get { return surfaces[4]; }
            set { surfaces[4] = value; }
        }
    }
}
