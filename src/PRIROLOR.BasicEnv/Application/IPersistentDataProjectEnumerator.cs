/*
 * Narrows IEnumerator so that Current yields an IPersistentDataProject instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataProjectEnumerator : IEnumerator
    {
        IPersistentDataProject Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
