/*
 * Narrows IEnumerator so that Current yields an IPersistentDataTemplate instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTemplateEnumerator : IEnumerator
	{
        IPersistentDataTemplate Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
