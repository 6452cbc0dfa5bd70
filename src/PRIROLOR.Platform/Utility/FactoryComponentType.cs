/*
 * Represents one registered component type: its category, owning assembly, version, short and full
 * type names, and optional persisted text with the name of the persistence support that can read
 * it back. One constructor takes a loaded Type and derives both names from it. The other takes the
 * names only and leaves the Type unresolved until the Type getter loads it from the type name and
 * the assembly's AssemblyName. ExtraInformations is also built on first read, and both lazy
 * getters share one lock. GetInformation passes the stored text to the persistence support
 * registered under the persist name, which fills a caller-supplied object.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    internal class FactoryComponentType : IFactoryComponentType
    {
        /// <summary>
        /// Set by both constructors and never null afterwards, because each constructor rejects a
        /// null category.
        /// </summary>
        private IFactoryComponentCategory               m_category              ;
        private IFactoryComponentAssembly               m_assembly              ;
        /// <summary>
        /// Stays null until ExtraInformations is first read; it is then created once under m_lock
        /// with this instance as its owner.
        /// </summary>
        private IFactoryComponentTypeExtraInformationCollection
                                                        m_extraInformations     ;
        private Version                                 m_version               ;
        /// <summary>
        /// With the name-based constructor this starts null and is filled by the Type getter. After
        /// a failed resolution it is left null, so the next read tries again.
        /// </summary>
        private Type                                    m_type                  ;
        /// <summary>
        /// Short name, compared with a requested simple type name during lookup; the Type-based
        /// constructor copies it from Type.Name.
        /// </summary>
        private string                                  m_name                  ;
        /// <summary>
        /// Full type name, used as the key when versions are grouped and as the first part of the
        /// string passed to Type.GetType.
        /// </summary>
        private string                                  m_typeName              ;
        /// <summary>
        /// Names the persistence support that can read m_persistText; the Type-based constructor
        /// requires it whenever m_persistText is non-null.
        /// </summary>
        private string                                  m_persistName           ;
        /// <summary>
        /// Serialized content read by GetInformation. When it is null, GetInformation returns
        /// without touching the target object.
        /// </summary>
        private string                                  m_persistText           ;

        /// <summary>
        /// Per-instance lock shared by the ExtraInformations and Type getters, so two threads
        /// cannot both initialise either field.
        /// </summary>
        private object                                  m_lock                  = new object();
        /// <summary>
        /// Static, so all instances share one logger; it is used only to report Type resolution
        /// failures.
        /// </summary>
        private static Logger                           m_logger                = Logger.Create(typeof(FactoryComponentType));

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryComponentType"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="type">The type.</param>
        /// <param name="persistName">Name of the persist.</param>
        /// <param name="persistText">The persist text.</param>
        public FactoryComponentType(IFactoryComponentCategory category, IFactoryComponentAssembly assembly, Version version, Type type, string persistName, string persistText)
        {
            if (category == null)
                throw new ArgumentNullException("category", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The category must not be 'null'", "FactoryComponentType constructor"));

            if (assembly == null)
                throw new ArgumentNullException("assembly", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The assembly must not be 'null'", "FactoryComponentType constructor"));

            if (version == null)
                throw new ArgumentNullException("version", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The version must not be 'null'", "FactoryComponentType constructor"));

            if (type == null)
                throw new ArgumentNullException("type", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The type must not be 'null'", "FactoryComponentType constructor"));

            // GetInformation finds the reader by persist name, so text without a name could never
            // be read back. A name with null text is allowed.
            if ( persistText  != null && String.IsNullOrEmpty(persistName) )
                throw ErrorUtility.Argument("persistName", "{0} - when 'persistInfo' is not 'null', an 'persistName' must be specified", "FactoryComponentType constructor");

            m_category      = category                  ;
            m_assembly      = assembly                  ;
            m_version       = version                   ;
            m_type          = type                      ;
            // Name and TypeName come from the Type itself: a class Circle in namespace Shapes
            // gives Name "Circle" and TypeName "Shapes.Circle".
            m_name          = type.Name                 ;
            m_typeName      = type.FullName             ;
            m_persistName   = persistName               ;
            m_persistText   = persistText               ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryComponentType"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="persistName">Name of the persist.</param>
        /// <param name="persistText">The persist text.</param>
        public FactoryComponentType(IFactoryComponentCategory category, IFactoryComponentAssembly assembly, Version version, string name, string typeName, string persistName, string persistText)
        {
            if (category == null)
                throw new ArgumentNullException("category", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The category must not be 'null'", "FactoryComponentType constructor"));

            if (assembly == null)
                throw new ArgumentNullException("assembly", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The assembly must not be 'null'", "FactoryComponentType constructor"));

            if (version == null)
                throw new ArgumentNullException("version", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "{0} - The version must not be 'null'", "FactoryComponentType constructor"));

            // typeName must be non-empty because the Type getter builds the string it loads from
            // on this value.
            if (String.IsNullOrEmpty(typeName))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The typeName must not be 'null' or blank", "FactoryComponentType constructor"), "typeName");

            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The name must not be 'null' or blank", "FactoryComponentType constructor"), "name");

            m_category      = category                  ;
            m_assembly      = assembly                  ;
            m_version       = version                   ;
            m_typeName      = typeName                  ;
            m_name          = name                      ;
            m_persistName   = persistName               ;
            m_persistText   = persistText               ;
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public virtual IFactoryComponentCategory Category
        {
            get { return m_category; }
        }

        /// <summary>
        /// Gets the component assembly.
        /// </summary>
        /// <value>The component assembly.</value>
        public virtual IFactoryComponentAssembly ComponentAssembly
        {
            get { return m_assembly; }
        }

        public virtual IFactoryComponentTypeExtraInformationCollection ExtraInformations
        {
            get {
                // Double-checked creation: the outer test avoids taking the lock on every read,
                // and the inner test stops a second waiting thread from replacing a collection
                // that another thread has just built.
                if ( m_extraInformations == null)
                {
                    lock (m_lock)
                    {
                        if (m_extraInformations == null)
                            m_extraInformations = new FactoryComponentTypeExtraInformationCollection(this);
                    }
                }
                return m_extraInformations; 
            }
        }

        /// <summary>
        /// Gets the component name.
        /// </summary>
        /// <value>The component name.</value>
        public virtual string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the Type name.
        /// </summary>
        /// <value>Name of the type.</value>
        public virtual string TypeName
        {
            get { return m_typeName; }
        }

        /// <summary>
        /// Gets the Type
        /// </summary>
        /// <value>Type.</value>
        public virtual Type Type
        {
            get
            {
                string TypeStr;

                // Same double-checked pattern as ExtraInformations: the lock is taken only while
                // the type is still unresolved.
                if ( m_type == null )
                {
                    lock ( m_lock )
                    {
                        if ( m_type == null )
                        {
                            // Builds an assembly-qualified name, for example TypeName
                            // "Shapes.Circle" with AssemblyName "Shapes" gives "Shapes.Circle,
                            // Shapes".
                            TypeStr = m_typeName + ", " + m_assembly.AssemblyName;

                            try
                            {
                                // throwOnError is true, so a missing type raises an exception and
                                // is logged in the catch block instead of silently yielding null.
                                m_type = Type.GetType(TypeStr, true);
                            }
                            catch ( Exception exc )
                            {
                                m_logger.LogIf(System.Diagnostics.TraceLevel.Error,
                                    "{0} - Error retrieving type: '{1}' - \r\nerror: {2}", 
                                                "FactoryComponentType.Type (get)",
                                                TypeStr,
                                                    ErrorUtility.GetCompleteExceptionAndStackTraceMessage(exc, "    "));
                                // The failure is not cached: callers get null, and every later
                                // read retries the load and logs again. Returning here also
                                // releases the lock.
                                m_type = null;
                                return null ;

                            }
                        }
                    }
                }
                return m_type;
            }
        }

        public virtual Version Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Fills info from the stored text. It throws InvalidOperation when there is no persist
        /// name or no support is registered under it, and does nothing when the text is null.
        /// </summary>
        public virtual void GetInformation(object info)
        {
            IFactoryComponentPersistSupport PersistSupport;

            if ( String.IsNullOrEmpty(m_persistName) )
                throw ErrorUtility.InvalidOperation("{0} - Cannot get extra persisted information, as the current Component Type: '{1}' has no extra information", 
                                                        "FactoryComponentType.GetInformation",
                                                        m_name);

            if ( m_persistText == null)
                return;

            PersistSupport = FactoryPlatform.GetPersistenceSupport(m_persistName);
            if (PersistSupport == null )
                throw ErrorUtility.InvalidOperation("{0} - No persistence support has been registered for Persistence identification: '{1}'", 
                                                        "FactoryComponentType.GetInformation", 
                                                        m_persistName);

            PersistSupport.LoadFromText(info, m_persistText);
        }

        /// <summary>
        /// This setter writes the field directly and skips the constructor check that a name must
        /// exist whenever text is present.
        /// </summary>
        internal string PersistName
        {
            get { return m_persistName; }
            set
            {
                m_persistName   = value     ;

            }
        }

        internal string PersistText
        {
            get { return m_persistText; }
            set
            {
                m_persistText   = value     ;

            }
        }
    }
}
