using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Globalization;
using System.ComponentModel;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
   /// <summary>
   /// Describes the type of factories implemented
   /// </summary>
    [Description("Describes the type of factories implemented")]
    [ComVisibleAttribute(true)]
    [Guid("B6DA3BA9-A3E7-3DA1-BBB9-043DF2F5B6FF")]
    public enum FactoryType
    {
        /// <summary>
        /// Nothing is defined - invalid for an actual factory
        /// </summary>
        None = 0,
        /// <summary>
        /// Defines factory based on application configuration file
        /// </summary>
        ConfigurationFile = 1,
        /// <summary>
        /// Defines factory based on Microsoft Registry  
        /// </summary>
        Registry = 2,
        /// <summary>
        /// Defines last entry - used to define number entries in enumeration
        /// </summary>
        Last = Registry
    };

    /// <summary>
    /// Creates objects by looking up class definition from a sequence
    /// of other factories (by default the configuration file) using a simple
    /// 'class name' as key (for COM - use latest interface IFactoryCOM2)
    /// </summary>
    [ComVisibleAttribute(true)]
    [Guid("8FC2B920-64B3-4f4e-B5AF-D2992D119665")]
    [ProgId("BKPlatform.FactoryGeneral")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFactoryCOM))]
    [Description("Creates objects by looking up class definition from a sequence of other factories (by default the configuration file) using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)")]
    public class FactoryGeneral : IFactory, IFactoryCOM, IFactoryCOM2
    {
        /// <summary>
        /// Used when the AppSettings entry is missing or blank. The value is a comma separated list
        /// of FactoryType names giving lookup order, so "Registry,ConfigurationFile" asks the
        /// registry first.
        /// </summary>
        public const string DefaultFactoryList = "ConfigurationFile";
        /// <summary>
        /// Read once, by the static constructor. Changing the setting after the class is loaded has
        /// no effect on lookup order.
        /// </summary>
        public const string AppSettingsKey = "PlatformFactoryGeneral";
        private const string DummyDefaultTypeSpecification = "DummyPlatform, DummyPlatform";

        /// <summary>
        /// Set only by the static constructor, when the factory list cannot be read or parsed. The
        /// constructor then falls back instead of throwing.
        /// </summary>
        private static string m_factoryConfigErrorMessage;
        /// <summary>
        /// Lookup order shared by all instances and never null once the static constructor has run.
        /// A None entry parsed from configuration makes every lookup and the TypeSpecifications
        /// getter throw from the switch default.
        /// </summary>
        private static FactoryType[] m_factoryTypes;
        /// <summary>
        /// Shared by all instances, but each new FactoryGeneral replaces it with an empty
        /// dictionary, so usage counts restart at that point.
        /// </summary>
        private static IDictionary<string, IFactoryTypeSpecification> m_typeSpecifications;

        #region IFactory Members

        /// <summary>
        /// A descriptive name for this factory
        /// </summary>
        public virtual string Name
        {
            get
            {
                return "General factory";
            }
        }

        /// <summary>
        /// Retrieve data for factory entry for each known class defined in this factory
        /// </summary>
        /// <remarks>
        /// If maintaining information at factory level, clear this after retrieving it
        /// </remarks>
        public virtual IDictionary<string, IFactoryTypeSpecification> TypeSpecifications
        {
            // Merges the sub-factories in lookup order, then this factory's own counters. For a
            // class reported more than once, uses and creations add up, and IsDefault stays true
            // only if every source marked it default. For example, 3 uses from the configuration
            // file plus 2 here gives 5.
            get
            {
                IDictionary<string, IFactoryTypeSpecification> retSpecifications = new Dictionary<string, IFactoryTypeSpecification>();

                for (int i = 0, n = m_factoryTypes.Length; i < n; i++)
                {
                    FactoryType factoryType = m_factoryTypes[i];

                    IDictionary<string, IFactoryTypeSpecification> subSpecifications;

                    switch (factoryType)
                    {
                        case FactoryType.ConfigurationFile:
                            subSpecifications = FactoryPlatform.FactoryConfigurationFile.TypeSpecifications;
                            break;
                        case FactoryType.Registry:
                            subSpecifications = FactoryPlatform.FactoryRegistry.TypeSpecifications;
                            break;
                        default:
                            // Reached for FactoryType.None or any value outside the enumeration.
                            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryGeneral.TypeSpecifications - unknown Factory type: '{0}'", m_factoryTypes[i]));
                    }
                    foreach (KeyValuePair<string, IFactoryTypeSpecification> pair in subSpecifications)
                    {
                        if (retSpecifications.ContainsKey(pair.Key))
                        {
                            IFactoryTypeSpecification addSpecification = pair.Value;
                            // The record kept is the object the first source returned, so the sums
                            // are written into that object. Every entry must be a
                            // FactoryTypeSpecification or this cast throws InvalidCastException.
                            FactoryTypeSpecification retSpecification = (FactoryTypeSpecification)retSpecifications[pair.Key];
                            retSpecification.NumberUses += addSpecification.NumberUses;
                            retSpecification.NumberCreated += addSpecification.NumberCreated;
                            retSpecification.IsDefault = retSpecification.IsDefault && addSpecification.IsDefault;
                        }
                        else
                        {
                            retSpecifications.Add(pair.Key, pair.Value);
                        }
                    }
                }

                // Own counters are merged last, so they add onto whatever the sub-factories
                // reported for the same class.
                foreach (KeyValuePair<string, IFactoryTypeSpecification> pair in m_typeSpecifications)
                {
                    if (retSpecifications.ContainsKey(pair.Key))
                    {
                        IFactoryTypeSpecification addSpecification = pair.Value;
                        FactoryTypeSpecification retSpecification = (FactoryTypeSpecification)retSpecifications[pair.Key];
                        retSpecification.NumberUses += addSpecification.NumberUses;
                        retSpecification.NumberCreated += addSpecification.NumberCreated;
                        retSpecification.IsDefault = retSpecification.IsDefault && addSpecification.IsDefault;

                    }
                    else
                    {
                        retSpecifications.Add(pair.Key, pair.Value);
                    }
                }

                return retSpecifications;
            }
        }

        /// <summary>
        /// Retrieve the class specification - use the default factory if no other specification present
        /// </summary>
        /// <param name="className">The "class name" for the objects to retrieve</param>
        /// <returns>The full class name specification - colon separated description of the objects to create</returns>
        public virtual string this[string className]
        {
            get
            {
                if (string.IsNullOrEmpty(className))
                {
                    throw new ArgumentException("FactoryGeneral.this[string]: The 'className' must not be blank or 'null'");
                }
                string retTypeClass = null;
                bool isDefault = false;
                try
                {
                    // A value found here is already counted as a non-default use inside
                    // GetTypeSpecificationNoDefault. The finally block therefore counts only the
                    // default case, so nothing is counted twice. Unlike GetTypeSpecification, this
                    // indexer never throws for a missing entry and may return null.
                    retTypeClass = this.GetTypeSpecificationNoDefault(className);
                    if (string.IsNullOrEmpty(retTypeClass))
                    {
                        retTypeClass = FactoryPlatform.GetDefaultTypeSpecification(className);
                        isDefault = true;
                    }
                }
                finally
                {
                    if (isDefault && (!string.IsNullOrEmpty(retTypeClass)))
                    {
                        RegisterUse(className, retTypeClass, isDefault);
                    }
                }
                return retTypeClass;
            }
        }

        /// <summary>
        /// Create an instance of the given class
        /// </summary>
        /// <param name="className">The class for which to create an instance</param>
        /// <returns>A new instance of an object for the given instance</returns>
        public virtual object CreateInstance(string className)
        {
            // The platform default is only the fallback; it is used when no factory in the lookup
            // order has an entry.
            return CreateInstance(className, FactoryPlatform.GetDefaultTypeSpecification(className));
        }

        /// <summary>
        /// Create an instance of the given class, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The class for which to create an instance</param>
        /// <param name="defaultClassSpecification">Default class specification to use</param>
        /// <returns>A new instance of an object for the given instance</returns>
        public virtual object CreateInstance(string className, string defaultTypeSpecification)
        {
            // Lookup failures throw here, before anything is constructed, so no creation is
            // counted for them.
            Type type = GetType(className, defaultTypeSpecification);
            object retObject = null;
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor. Any failure,
                // including an exception from that constructor, is wrapped in
                // InvalidOperationException.
                retObject = Activator.CreateInstance(type);
                // Creation is counted only after construction succeeds. The use was already
                // counted during the type lookup.
                RegisterCreate(className);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("FactoryGeneral.CreateInstance: Could not create an instance of type: '" + type.ToString(), ex);
            }
            return retObject;
        }

        /// <summary>
        /// Get the Type class for a class name
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The class instance for the class of a given name</returns>
        public virtual Type GetType(string className)
        {
            return GetType(className, FactoryPlatform.GetDefaultTypeSpecification(className));
        }

        /// <summary>
        /// Get the Type class for a class name if no definition in configuration file
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultClassSpecification">Used if no class definition is found in the configuration file</param>
        /// <returns>The class instance for the class of a given name</returns>
        public virtual Type GetType(string className, string defaultTypeSpecification)
        {
            string fullTypeSpecification = GetTypeSpecification(className, defaultTypeSpecification);
            Type retType = null;
            try
            {
                // With throwOnError true, Type.GetType throws instead of returning null. Only
                // TypeLoadException is wrapped; other failures, such as FileNotFoundException for
                // a missing assembly, propagate unchanged.
                retType = Type.GetType(fullTypeSpecification, true);
            }
            catch (TypeLoadException ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryRegistry.GetType: Could not get type from the qualified name: '{0}'", fullTypeSpecification), ex);
            }
            if (retType == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryRegistry.GetType: Could not get type from the qualified name: '{0}'", fullTypeSpecification));
            }

            return retType;
        }

        /// <summary>
        /// Retrieve the class specification, without any default info 
        /// </summary>
        /// <param name="className">The "class name" for the objects to retrieve</param>
        /// <returns>The full class name specification - colon separated description of the objects to create</returns>
        public virtual string GetTypeSpecification(string className)
        {
            // Passes the platform default as the fallback. This throws
            // ConfigurationErrorsException only when that default is null.
            return GetTypeSpecification(className, FactoryPlatform.GetDefaultTypeSpecification(className));
        }

        /// <summary>
        /// Retrieve the class specification, without any default info (used for chaining factories)
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The class instance for the class of a given name</returns>
        public virtual string GetTypeSpecificationNoDefault(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("FactoryGeneral.GetTypeSpecification: The 'className' must not be blank or 'null'");
            }
            string typeSpecification = null;
            // Sub-factories are asked in configured order, and the first non-empty answer wins;
            // later factories are not consulted. An empty string counts as no entry and moves on
            // to the next factory.
            for (int i = 0, n = m_factoryTypes.Length; i < n; i++)
            {
                FactoryType factoryType = m_factoryTypes[i];

                switch (factoryType)
                {
                    case FactoryType.ConfigurationFile:
                        typeSpecification = FactoryPlatform.FactoryConfigurationFile.GetTypeSpecificationNoDefault(className);
                        break;
                    case FactoryType.Registry:
                        typeSpecification = FactoryPlatform.FactoryRegistry.GetTypeSpecificationNoDefault(className);
                        break;
                    default:
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryGeneral.GetTypeSpecification - unknown Factory type: '{0}'", m_factoryTypes[i]));
                }
                if ((typeSpecification != null) && (typeSpecification.Length > 0))
                {
                    break;
                }
            }
            // Only a found value is counted, as a non-default use. That also clears an earlier
            // default mark for the class and replaces its recorded type string.
            if ((typeSpecification != null) && (typeSpecification.Length != 0))
            {
                RegisterUse(className, typeSpecification, false);
            }

            return typeSpecification;
        }

        /// <summary>
        /// Retrieve the class specification, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultClassSpecification">Default class specification to use</param>
        /// <returns>The full colon separated class specification for the class of a given name</returns>
        public virtual string GetTypeSpecification(string className, string defaultTypeSpecification)
        {
            // Any non-null result from the chain is returned at once, without the fallback and
            // without a second count. This includes an empty string left by the last factory.
            string typeSpecification = GetTypeSpecificationNoDefault(className);
            if (typeSpecification != null)
            {
                return typeSpecification;
            }

            // Fallback order is the caller's default, then the platform default.
            // ConfigurationErrorsException is thrown only when the caller's default is empty and
            // the platform default is null. An empty platform default is returned as is,
            // uncounted.
            bool isDefaultUse = true;

            if (string.IsNullOrEmpty(typeSpecification))
            {
                typeSpecification = defaultTypeSpecification;
            }
            if (string.IsNullOrEmpty(typeSpecification))
            {
                typeSpecification = FactoryPlatform.GetDefaultTypeSpecification(className);
                if (typeSpecification == null)
                {
                    isDefaultUse = false;
                }
            }
            if ((!isDefaultUse) && string.IsNullOrEmpty(typeSpecification))
            {
                throw new ConfigurationErrorsException("FactoryConfigurationFile.GetTypeSpecification: No information in application configuration file for class '" + className + "'");
            }
            if ((typeSpecification != null) && (typeSpecification.Length != 0))
            {
                // Counted as a default use. A later configured lookup of the same class overwrites
                // the type string and clears IsDefault.
                RegisterUse(className, typeSpecification, isDefaultUse);
            }
            return typeSpecification;
        }

      
        /// <summary>
        /// Check if the specified class has been registered in this factory
        /// (that is - type would have been found w/o use of DummyPlatform - for use by IFactory clients)
        /// </summary>
        /// <param name="className">The class to check for</param>
        /// <returns>true if this class would be found by the factory - false otherwise</returns>
        public virtual bool IsPermanentlyRegistered(string className)
        {
            // Ignores every default. A successful check is itself counted as a use.
            string retType = GetTypeSpecificationNoDefault(className);
            return !string.IsNullOrEmpty(retType);
        }

        #endregion

        #region IFactoryCOM2 Members

        /// <summary>
        /// Create an instance of the given class
        /// </summary>
        /// <param name="className">The class for which to create an instance</param>
        /// <returns>The type</returns>
        object IFactoryCOM2.CreateInstanceWithDefault(string className, string defaultTypeSpecification)
        {
            return this.CreateInstance(className, defaultTypeSpecification);
        }

        /// <summary>
        /// Get the Type class for a class name if no definition in configuration file
        /// </summary>
        /// <param name="className">The class for which to create an instance</param>
        /// <param name="defaultTypeSpecification">Default class specification to use</param>
        /// <returns>The Type instance - use for COM interop</returns>
        Type IFactoryCOM2.GetTypeWithDefault(string className, string defaultTypeSpecification)
        {
            return this.GetType(className, defaultTypeSpecification);
        }

        /// <summary>
        /// Retrieve the class specification, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultClassSpecification">Default class specification to use</param>
        /// <returns>The full colon separated class specification for the class of a given name</returns>
        string IFactoryCOM2.GetTypeSpecificationWithDefault(string className, string defaultTypeSpecification)
        {
            return this.GetTypeSpecification(className, defaultTypeSpecification);
        }

        #endregion

        #region Constructor(s)/Destructor

        /// <summary>
        /// Static constructor - initialize from application settings
        /// </summary>
        static FactoryGeneral()
        {
            try
            {
                // Runs once per AppDomain. Every failure is caught, so the type initializer never
                // throws; if it did, the class would be unusable for the rest of the process.
                string factoryList = ConfigurationManager.AppSettings[AppSettingsKey];
                if ((factoryList == null) || (factoryList.Trim().Length == 0))
                {
                    factoryList = DefaultFactoryList;
                }

                // Split on commas without trimming. "ConfigurationFile,Registry" gives two
                // entries; an empty segment, such as one from a trailing comma, goes to the parser
                // like any other.
                string[] factoryNames = factoryList.Split(',');
                int numberFactories = factoryNames.Length;

                m_factoryTypes = new FactoryType[numberFactories];
                for (int i = 0; i < numberFactories; i++)
                {
                    try
                    {
                        // The first entry that fails to parse discards the whole list, not just
                        // that entry. The fallback below then applies.
                        m_factoryTypes[i] = (FactoryType)(PRIROLOR.Platform.Utility.DotNETExtensions.System.BKEnum.Parse(typeof(FactoryType), factoryNames[i], true));
                    }
                    catch (Exception)
                    {
                        m_factoryConfigErrorMessage = string.Format(CultureInfo.InvariantCulture , "FactoryGeneral: Invalid factory specification for in application configuration file AppSettings key: '{0}'; value: '{1}' is illegal", AppSettingsKey, factoryNames[i]);
                        m_factoryTypes = null;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_factoryConfigErrorMessage = string.Format(CultureInfo.InvariantCulture, "FactoryGeneral: Could not retrieve factory specifications from application configuration file AppSettings section (key: '{0}') - error: {1}", AppSettingsKey, ex.Message);
                m_factoryTypes = null;
            }
            if (m_factoryTypes == null)
            {
                // Fallback for an unreadable or invalid setting: configuration file only, the same
                // as DefaultFactoryList.
                m_factoryTypes = new FactoryType[] { FactoryType.ConfigurationFile };
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public FactoryGeneral()
        {
            // Replaces the static table shared by all instances, so a second factory discards the
            // counts gathered by the first.
            m_typeSpecifications = new Dictionary<string, IFactoryTypeSpecification>();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Retrieve a factory entry for the current factory (create if className not already defined)
        /// </summary>
        /// <param name="className">The name of the class to retrieve the entry for</param>
        /// <param name="typeSpecification">The activation type string (may be 'null' if not known)</param>
        /// <param name="isDefault">True if using default(may be 'null' if not known)</param>
        /// <returns>The factory entry</returns>
        private FactoryTypeSpecification RegisterGet(string className, string typeSpecification, bool? isDefault)
        {
            // isDefault null is used when counting creations and never changes the record. True
            // leaves an existing record alone. False clears IsDefault and overwrites the type
            // string, so a configured entry always replaces a recorded default and never the
            // reverse. For example, a default use of "Foo.A, Foo" followed by a configured "Foo.B,
            // Foo" leaves "Foo.B, Foo" with IsDefault false.
            FactoryTypeSpecification retTypeSpecification;
            if (!m_typeSpecifications.ContainsKey(className))
            {
                // A record first made by RegisterCreate is built from a null type string and
                // false.
                retTypeSpecification = new FactoryTypeSpecification(className, typeSpecification, ((isDefault == null) ? false : (bool)isDefault));
                m_typeSpecifications.Add(className, retTypeSpecification);
            }
            else
            {
                retTypeSpecification = (FactoryTypeSpecification)m_typeSpecifications[className];
            }
            if (isDefault != null)
            {
                if ((!((bool)isDefault)) && retTypeSpecification.IsDefault)
                {
                    retTypeSpecification.IsDefault = false;
                }
                if ((!((bool)isDefault)) && (retTypeSpecification.TypeSpecification != typeSpecification))
                {
                    retTypeSpecification.TypeSpecification = typeSpecification;
                }
            }

            return retTypeSpecification;
        }

        /// <summary>
        /// Register the creation of a new instance in the factory's type specifications
        /// </summary>
        /// <param name="className">The class for which an instance was created</param>
        private void RegisterCreate(string className)
        {
            FactoryTypeSpecification specification = RegisterGet(className, null, null);
            specification.NumberCreated += 1;
        }

        /// <summary>
        /// Register the "use" of a type class in the factory's type specifications
        /// </summary>
        /// <param name="className">The class for which an instance was created</param>
        /// <param name="typeSpecification">The qualified name used</param>
        private void RegisterUse(string className, string typeSpecification, bool isDefault)
        {
            FactoryTypeSpecification specification = RegisterGet(className, typeSpecification, isDefault);
            specification.NumberUses += 1;
        }

        #endregion
    }
}
