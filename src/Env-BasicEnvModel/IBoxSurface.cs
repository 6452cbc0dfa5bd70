using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Definition of one face of a box: a plane whose width and height the box sets.
    /// </summary>
    public interface IBoxSurface : IPlane, ISurface, ISurfaceGrid, IBaseItem
    {
    }
}
