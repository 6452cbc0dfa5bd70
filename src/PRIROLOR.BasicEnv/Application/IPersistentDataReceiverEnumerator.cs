/*
 * Narrows IEnumerator so that Current yields an IPersistentDataReceiver instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataReceiverEnumerator : IEnumerator
    {
        IPersistentDataReceiver Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
