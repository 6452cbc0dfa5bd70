/*
 * The template folder collection: a settable positional indexer, a read-only name indexer and a
 * typed enumerator.
 */
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataTemplateFolderCollection : ICollection
	{
        IPersistentDataTemplateFolderEnumerator GetEnumerator();
        IPersistentDataTemplateFolder this[int index] { get; set; }
        IPersistentDataTemplateFolder this[string name] { get; }
    }
} // PRIROLOR.BasicEnv.Application
