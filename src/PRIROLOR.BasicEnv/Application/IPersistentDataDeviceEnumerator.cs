/*
 * Narrows IEnumerator so that Current yields an IPersistentDataDevice instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataDeviceEnumerator : IEnumerator
    {
        IPersistentDataDevice Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
