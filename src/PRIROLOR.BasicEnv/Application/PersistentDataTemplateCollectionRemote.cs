using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Collection class to maintain a list of objects of type 
    /// <see cref="IPersistentDataTemplate"/>.
    /// </summary>
    public class PersistentDataTemplateCollectionRemote : PersistentDataTemplateCollection
    {
        /// <summary>
        /// Initializes a new instance of the PersistentDataTemplateCollectionRemote class.
        /// </summary>
        public PersistentDataTemplateCollectionRemote()
        {
        }

        internal int AddTemplate(IPersistentDataTemplate obj)
        {
            return base.Add(obj);
        }

        internal void RemoveTemplate(IPersistentDataTemplate obj)
        {
            base.Remove(obj);
        }

        /// <summary>
        /// Gets the template with the specified name.
        /// </summary>
        public override IPersistentDataTemplate this[string name]
        {
            get
            {
                // This is a linear search on Name, and the first match wins if names repeat. Count
                // is read once before the loop. An entry whose cast or Name getter throws is
                // skipped instead of ending the search. The result is null when nothing matches.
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
