/*
 * Narrows IEnumerator so that Current yields an IPersistentDataSource instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataSourceEnumerator : IEnumerator
    {
        IPersistentDataSource Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
