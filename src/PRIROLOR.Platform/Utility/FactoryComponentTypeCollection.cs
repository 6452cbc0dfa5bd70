/*
 * Holds the component types of one category in an observable collection. Each query returns a new
 * collection of the same category and leaves this one unchanged. Equal keeps exact version
 * matches. LessEqual and Max group by full type name and keep the highest version per name, with
 * LessEqual first dropping versions above the limit. The indexer finds one entry by version and
 * type name, and the internal Create overloads build a FactoryComponentType with this collection's
 * category and add it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    internal class FactoryComponentTypeCollection : CollectionEvents<IFactoryComponentType> ,
                                                        IFactoryComponentTypeCollection
    {
        /// <summary>
        /// Owning category; it is passed to every collection this one builds and to every type
        /// created through Create.
        /// </summary>
        private IFactoryComponentCategory   m_category;

        public FactoryComponentTypeCollection( IFactoryComponentCategory category)
        {
            if ( category == null)
                throw new ArgumentNullException("category", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "{0} - The category must not be 'null'", "FactoryComponentTypeCollection constructor"));
            m_category  = category;
        }

        #region IFactoryComponentTypeCollection    Members

        public virtual IFactoryComponentCategory Category
        {
            get { return m_category; }
        }

        /// <summary>
        /// Version == compares values, not references, so separately created Version objects with
        /// the same numbers match. Entries keep their original order.
        /// </summary>
        public virtual IFactoryComponentTypeCollection Equal(Version version)
        {
            FactoryComponentTypeCollection  RetValue    = new FactoryComponentTypeCollection(Category);

            foreach ( IFactoryComponentType TypeInfoLoop in this )
            {
                if ( TypeInfoLoop.Version == version )
                    RetValue.Add(TypeInfoLoop);
            }
            return RetValue;
        }

        /// <summary>
        /// Example: Circle 1.0, 2.0 and 3.0 with a limit of 2.5. Version 3.0 is skipped, 1.0 is
        /// stored first, then 2.0 replaces it, so only Circle 2.0 is returned. Result order follows
        /// Dictionary.Values, not this collection.
        /// </summary>
        public virtual IFactoryComponentTypeCollection LessEqual(Version version)
        {
            Dictionary<string, IFactoryComponentType>   Items   = new  Dictionary<string, IFactoryComponentType>() ;
            IFactoryComponentType                       ItemInDict ;
            FactoryComponentTypeCollection              RetValue;

            foreach ( IFactoryComponentType TypeInfo in this )
            {
                // Version filter
                if ( TypeInfo.Version > version )
                    continue;

                if (Items.TryGetValue(TypeInfo.TypeName, out ItemInDict))
                {
                    // Strictly less-than, so when two entries have the same name and version, the
                    // one met first is kept.
                    if (ItemInDict.Version < TypeInfo.Version)
                        Items[TypeInfo.TypeName] = TypeInfo;
                }
                else
                {
                    Items.Add(TypeInfo.TypeName, TypeInfo);
                }
            }

            RetValue = new FactoryComponentTypeCollection(Category);

            foreach ( IFactoryComponentType TypeInfo in Items.Values )
            {
                RetValue.Add(TypeInfo);
            }
            return RetValue;
        }

        /// <summary>
        /// Same grouping as LessEqual without a version limit: one entry per full type name, the
        /// highest version, e.g. Circle 1.0 and 3.0 gives Circle 3.0.
        /// </summary>
        public virtual IFactoryComponentTypeCollection Max()
        {
            Dictionary<string, IFactoryComponentType>   Items   = new  Dictionary<string, IFactoryComponentType>() ;
            IFactoryComponentType                       ItemInDict ;
            FactoryComponentTypeCollection              RetValue;

            foreach ( IFactoryComponentType TypeInfo in this )
            {
                if (Items.TryGetValue(TypeInfo.TypeName, out ItemInDict))
                {
                    if (ItemInDict.Version < TypeInfo.Version)
                        Items[TypeInfo.TypeName] = TypeInfo;
                }
                else
                {
                    Items.Add(TypeInfo.TypeName, TypeInfo);
                }
            }

            RetValue = new FactoryComponentTypeCollection(Category);
            foreach ( IFactoryComponentType TypeInfo in Items.Values )
            {
                RetValue.Add(TypeInfo);
            }
            return RetValue;
        }
        #endregion  IFactoryComponentTypeCollection

        /// <summary>
        /// Linear search that returns the first entry whose version and full type name both match;
        /// a null argument returns null instead of throwing.
        /// </summary>
        public virtual IFactoryComponentType    this[Version version, string typeName]
        {
            get
            {
                if ( version == null || typeName == null )
                    return null;

                foreach ( IFactoryComponentType TypeInfoLoop in this )
                {
                    if ( TypeInfoLoop.Version == version && String.Compare(TypeInfoLoop.TypeName, typeName, StringComparison.InvariantCulture) == 0)
                    {
                        return TypeInfoLoop;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the new type to this collection before returning it, so the indexer and the queries
        /// see it at once.
        /// </summary>
        internal virtual IFactoryComponentType Create(IFactoryComponentAssembly assembly, Version version, Type type, string persistName, string persistText)
        {
            IFactoryComponentType   RetValue    = new FactoryComponentType(this.Category, assembly, version, type, persistName, persistText);

            this.Add(RetValue);
            return RetValue;
        }

        internal virtual IFactoryComponentType Create(IFactoryComponentAssembly assembly, Version version, string name, string typeName, string persistName, string persistText)
        {
            IFactoryComponentType   RetValue    = new FactoryComponentType(this.Category, assembly, version, name, typeName, persistName, persistText);

            this.Add(RetValue);
            return RetValue;
        }
    }
}
