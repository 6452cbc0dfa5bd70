using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Definition to be used for any surface item, for example planes or the surfaces of cylinders
    /// and spheres.
    /// </summary>
    public interface ISurfaceBaseItem : IBaseItem
    {
    }
}
