/*
 * Narrows IEnumerator so that Current yields an IPersistentDataTemplateFolder instead of object.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataTemplateFolderEnumerator : IEnumerator
    {
        IPersistentDataTemplateFolder Current { get; }
    }
} // PRIROLOR.BasicEnv.Application
