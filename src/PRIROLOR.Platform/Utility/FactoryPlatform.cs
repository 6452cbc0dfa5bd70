using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Holds the platform factories (configuration file, registry, general), the default type
    /// specifications and the registered factory components
    /// </summary>
    [ComVisibleAttribute(false)]
    public static class FactoryPlatform
    {
        private static readonly object m_lock = new object();
        private static FactoryConfigurationFile m_factoryConfigurationFile;
        private static FactoryRegistry m_factoryRegistry;
        private static FactoryGeneral m_factoryGeneral;
        private static FactoryComponentXml m_registrationXml;
        private static FactoryComponentCategoryCollection m_componentCategories;
        private static IDictionary<string, string> m_defaultTypeSpecifications = new Dictionary<string, string>();
        private static List<IFactoryComponentPersistSupport> m_persistenceSupports = new List<IFactoryComponentPersistSupport>();

        /// <summary>
        /// A factory implementation using the 'configuration' file as the class map
        /// </summary>
        public static FactoryConfigurationFile FactoryConfigurationFile
        {
            get
            {
                lock (m_lock)
                {
                    if (m_factoryConfigurationFile == null)
                    {
                        m_factoryConfigurationFile = new FactoryConfigurationFile();
                    }
                    return m_factoryConfigurationFile;
                }
            }
        }

        /// <summary>
        /// A factory implementation using the default 'registry' key as the class map
        /// </summary>
        public static FactoryRegistry FactoryRegistry
        {
            get
            {
                lock (m_lock)
                {
                    if (m_factoryRegistry == null)
                    {
                        m_factoryRegistry = new FactoryRegistry();
                    }
                    return m_factoryRegistry;
                }
            }
        }

        /// <summary>
        /// A general factory implementation
        /// </summary>
        public static FactoryGeneral FactoryGeneral
        {
            get
            {
                lock (m_lock)
                {
                    if (m_factoryGeneral == null)
                    {
                        m_factoryGeneral = new FactoryGeneral();
                    }
                    return m_factoryGeneral;
                }
            }
        }

        /// <summary>
        /// The XML document of the component registrations (PlatformComponentsV2.xml)
        /// </summary>
        internal static FactoryComponentXml RegistrationXml
        {
            get
            {
                lock (m_lock)
                {
                    if (m_registrationXml == null)
                    {
                        m_registrationXml = new FactoryComponentXml();
                    }
                    return m_registrationXml;
                }
            }
        }

        /// <summary>
        /// The registered component categories - loaded from the registration file on first use
        /// </summary>
        internal static FactoryComponentCategoryCollection ComponentCategories
        {
            get
            {
                lock (m_lock)
                {
                    if (m_componentCategories == null)
                    {
                        FactoryComponentCategoryCollection categories = new FactoryComponentCategoryCollection();
                        RegistrationXml.LoadComponentRegistrations(categories);
                        m_componentCategories = categories;
                    }
                    return m_componentCategories;
                }
            }
        }

        /// <summary>
        /// Sets the default type specification for the requested class. This overrides the base configurations type specifications.
        /// </summary>
        public static void AddDefaultTypeSpecification(string className, string defaultTypeSpecification)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw ErrorUtility.NullBlankString("className", "FactoryPlatform.AddDefaultTypeSpecification");
            }
            lock (m_lock)
            {
                m_defaultTypeSpecifications[className] = defaultTypeSpecification;
            }
        }

        /// <summary>
        /// Returns the default type specification for the requested class ('null' if none is known)
        /// </summary>
        public static string GetDefaultTypeSpecification(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            lock (m_lock)
            {
                string typeSpecification;
                m_defaultTypeSpecifications.TryGetValue(className, out typeSpecification);
                return typeSpecification;
            }
        }

        /// <summary>
        /// The persistence support of the given name ('null' if none is registered)
        /// </summary>
        internal static IFactoryComponentPersistSupport GetPersistenceSupport(string persistName)
        {
            if (string.IsNullOrEmpty(persistName))
            {
                return null;
            }
            lock (m_lock)
            {
                foreach (IFactoryComponentPersistSupport persistSupport in m_persistenceSupports)
                {
                    if (string.Compare(persistName, persistSupport.Name, StringComparison.InvariantCulture) == 0)
                    {
                        return persistSupport;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The persistence support that supports saving the given object ('null' if none does)
        /// </summary>
        internal static IFactoryComponentPersistSupport GetPersistenceSupportToUse(object info)
        {
            lock (m_lock)
            {
                foreach (IFactoryComponentPersistSupport persistSupport in m_persistenceSupports)
                {
                    if (persistSupport.Supports(info))
                    {
                        return persistSupport;
                    }
                }
            }
            return null;
        }
    }
}
