using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Definition to be used for any solid item, for example boxes, cylinders or spheres.
    /// </summary>
    public interface ISolidBaseItem : IBaseItem
    {
    }
}
