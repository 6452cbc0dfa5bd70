using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Collection class to maintain a list of objects of type 
    /// <see cref="IPersistentDataTemplateFolder"/>.
    /// </summary>
    public class PersistentDataTemplateFolderCollectionRemote : PersistentDataTemplateFolderCollection
    {
        /// <summary>
        /// Initializes a new instance of the PersistentDataTemplateFolderCollectionRemote class.
        /// </summary>
        public PersistentDataTemplateFolderCollectionRemote()
        {
        }

        internal int AddTemplateFolder(IPersistentDataTemplateFolder obj)
        {
            return Add(obj);
        }

        internal void RemoveTemplateFolder(IPersistentDataTemplateFolder obj)
        {
            Remove(obj);
        }

        /// <summary>
        /// Gets the template folder with the specified name.
        /// </summary>
        public override IPersistentDataTemplateFolder this[string name]
        {
            get
            {
                // This is a linear search on Name, and the first match wins if names repeat. A
                // folder node throws from Name once DeleteNode has run, so deleted entries are
                // skipped here. The result is null when nothing matches.
                for (int i = base.Count, index = 0; index < i; index++)
                {
                    try
                    {
                        if (((IPersistentDataTemplateNode)this[index]).Name == name)
                        {
                            return this[index];
                        }
                    }
                    catch
                    {
                    }
                }
                return null;
            }
        }
    }
}
