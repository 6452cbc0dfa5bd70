using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Definition of a segment of a measurement surface; the segment kinds (rectangle, cylinder,
    /// sphere) add their own dimensions.
    /// </summary>
    public interface ISegment : IBaseItem
    {
    }
}
