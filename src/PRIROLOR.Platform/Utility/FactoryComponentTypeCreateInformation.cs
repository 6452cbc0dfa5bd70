/*
 * Describes a requested component type by category and version (held by the base class), plus full
 * and simple assembly names and full and simple type names. All four names must be non-empty.
 * ComponentType resolves the request against the inherited ComponentTypes collection in three
 * passes, each looser than the one before, and returns the first match of the earliest pass that
 * finds one, or null.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public class FactoryComponentTypeCreateInformation : FactoryComponentCategoryCreateInformation,
                                                                IFactoryComponentTypeCreateInformation
    {
        /// <summary>
        /// Compared with the registered assembly's Name in the third, loosest pass.
        /// </summary>
        private string m_assemblySimpleName;
        /// <summary>
        /// Compared with the registered assembly's AssemblyName in the first two passes.
        /// </summary>
        private string m_assemblyName;
        /// <summary>
        /// Matched against the registered type's short Name in the second and third passes.
        /// </summary>
        private string m_typeSimpleName;
        /// <summary>
        /// Matched against the registered type's full TypeName in the first pass only.
        /// </summary>
        private string m_typeName;

        public FactoryComponentTypeCreateInformation(string categoryName, string assemblySimpleName, string assemblyName, string typeSimpleName, string typeName, Version version) : base(categoryName, version)
        {
            if (String.IsNullOrEmpty(assemblySimpleName))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The assemblySimpleName must not be 'null'", "FactoryComponentTypeCreateInformation constructor"), "name");

            if (String.IsNullOrEmpty(assemblyName))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The assemblyName must not be 'null'", "FactoryComponentTypeCreateInformation constructor"), "name");

            if (String.IsNullOrEmpty(typeSimpleName))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The typeSimpleName must not be 'null'", "FactoryComponentTypeCreateInformation constructor"), "name");

            if (String.IsNullOrEmpty(typeName))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The typeName must not be 'null'", "FactoryComponentTypeCreateInformation constructor"), "name");

            m_assemblySimpleName = assemblySimpleName;
            m_assemblyName = assemblyName;
            m_typeSimpleName = typeSimpleName;
            m_typeName = typeName;
        }

        #region IFactoryComponentTypeCreateInformation    Members

        public virtual string AssemblySimpleName
        {
            get { return m_assemblySimpleName; }
        }

        public virtual string AssemblyName
        {
            get { return m_assemblyName; }
        }

        /// <summary>
        /// Example for a request from assembly "Shapes, V2" for type "Shapes.Circle" with simple
        /// name "Circle". Pass one needs both full names to match. Pass two accepts any type named
        /// "Circle" in that assembly. Pass three accepts any "Circle" whose assembly's simple name
        /// matches, even one registered under a different full assembly name.
        /// </summary>
        public virtual IFactoryComponentType    ComponentType
        {
            get
            {
                // Read once, so all three passes scan the same collection. String comparisons use
                // ==, which is ordinal and case-sensitive.
                IFactoryComponentTypeCollection Source = ComponentTypes;

                // Try for type with on full match
                foreach ( IFactoryComponentType CompTypeLoop in Source )
                {
                    // The first pass asks for the full assembly name plus the full type name.
                    if ( CompTypeLoop.ComponentAssembly.AssemblyName != m_assemblyName)
                        continue;
                    if ( CompTypeLoop.TypeName == m_typeName )
                        return CompTypeLoop;
                }

                // Try for type with on full name for assembly AND simple type name
                foreach ( IFactoryComponentType CompTypeLoop in Source )
                {
                    if ( CompTypeLoop.ComponentAssembly.AssemblyName != m_assemblyName)
                        continue;
                    if ( CompTypeLoop.Name == m_typeSimpleName )
                        return CompTypeLoop;
                }

                // Try for type with on simple name for assembly AND type name
                foreach ( IFactoryComponentType CompTypeLoop in Source )
                {
                    // The third pass is the only one that compares assembly simple names, so it
                    // can match a type from another build of the assembly.
                    if ( CompTypeLoop.ComponentAssembly.Name != m_assemblySimpleName)
                        continue;
                    if ( CompTypeLoop.Name == m_typeSimpleName )
                        return CompTypeLoop;
                }

                return null;
            }

        }

        public virtual string TypeName
        {
            get { return m_typeName; }
        }

        public virtual string TypeSimpleName
        {
            get { return m_typeSimpleName; }
        }

        #endregion  IFactoryComponentTypeCreateInformation
    }
}
