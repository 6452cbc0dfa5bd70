using System;
using System.Collections.Generic;
using System.Globalization;
using System.Configuration;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Creates objects by looking up class definition from the application configuration file
    /// (AppSettings, key = class name) using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)
    /// </summary>
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFactoryCOM))]
    [Description("Creates objects by looking up class definition from the application configuration file using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)")]
    public class FactoryConfigurationFile : IFactory, IFactoryCOM, IFactoryCOM2
    {
        private IDictionary<string, IFactoryTypeSpecification> m_typeSpecifications;

        #region IFactory Members

        /// <summary>
        /// A descriptive name for this factory
        /// </summary>
        public virtual string Name
        {
            get
            {
                return "Configuration file based factory";
            }
        }

        /// <summary>
        /// Retrieve data for factory entry for each class used through this factory
        /// </summary>
        public virtual IDictionary<string, IFactoryTypeSpecification> TypeSpecifications
        {
            get
            {
                return new Dictionary<string, IFactoryTypeSpecification>(m_typeSpecifications);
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
                    throw new ArgumentException("FactoryConfigurationFile.this[string]: The 'className' must not be blank or 'null'");
                }
                string retTypeClass = null;
                bool isDefault = false;
                try
                {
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
            return CreateInstance(className, FactoryPlatform.GetDefaultTypeSpecification(className));
        }

        /// <summary>
        /// Create an instance of the given class, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The class for which to create an instance</param>
        /// <param name="defaultTypeSpecification">Default class specification to use</param>
        /// <returns>A new instance of an object for the given instance</returns>
        public virtual object CreateInstance(string className, string defaultTypeSpecification)
        {
            Type type = GetType(className, defaultTypeSpecification);
            object retObject = null;
            try
            {
                retObject = Activator.CreateInstance(type);
                RegisterCreate(className);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryConfigurationFile.CreateInstance: Could not create an instance of type: '{0}'", type.FullName), ex);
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
        /// <param name="defaultTypeSpecification">Used if no class definition is found in the configuration file</param>
        /// <returns>The class instance for the class of a given name</returns>
        public virtual Type GetType(string className, string defaultTypeSpecification)
        {
            string fullTypeSpecification = GetTypeSpecification(className, defaultTypeSpecification);
            Type retType = null;
            try
            {
                retType = Type.GetType(fullTypeSpecification, true);
            }
            catch (TypeLoadException ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryConfigurationFile.GetType: Could not get type from the qualified type name: '{0}'", fullTypeSpecification), ex);
            }
            if (retType == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryConfigurationFile.GetType: Could not get type from the qualified type name: '{0}'", fullTypeSpecification));
            }

            return retType;
        }

        /// <summary>
        /// Retrieve the class specification, using the platform default if not in the configuration file
        /// </summary>
        /// <param name="className">The "class name" for the objects to retrieve</param>
        /// <returns>The full class name specification - colon separated description of the objects to create</returns>
        public virtual string GetTypeSpecification(string className)
        {
            return GetTypeSpecification(className, FactoryPlatform.GetDefaultTypeSpecification(className));
        }

        /// <summary>
        /// Retrieve the class specification, without any default info (used for chaining factories)
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The class specification in the AppSettings section ('null' if none)</returns>
        public virtual string GetTypeSpecificationNoDefault(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("FactoryConfigurationFile.GetTypeSpecification: The 'className' must not be blank or 'null'");
            }
            string typeSpecification = ConfigurationManager.AppSettings[className];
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
        /// <param name="defaultTypeSpecification">Default class specification to use</param>
        /// <returns>The full colon separated class specification for the class of a given name</returns>
        public virtual string GetTypeSpecification(string className, string defaultTypeSpecification)
        {
            string typeSpecification = GetTypeSpecificationNoDefault(className);
            if (!string.IsNullOrEmpty(typeSpecification))
            {
                return typeSpecification;
            }

            bool isDefaultUse = true;

            typeSpecification = defaultTypeSpecification;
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
            string retType = GetTypeSpecificationNoDefault(className);
            return !string.IsNullOrEmpty(retType);
        }

        #endregion

        #region IFactoryCOM2 Members

        object IFactoryCOM2.CreateInstanceWithDefault(string className, string defaultTypeSpecification)
        {
            return this.CreateInstance(className, defaultTypeSpecification);
        }

        Type IFactoryCOM2.GetTypeWithDefault(string className, string defaultTypeSpecification)
        {
            return this.GetType(className, defaultTypeSpecification);
        }

        string IFactoryCOM2.GetTypeSpecificationWithDefault(string className, string defaultTypeSpecification)
        {
            return this.GetTypeSpecification(className, defaultTypeSpecification);
        }

        #endregion

        #region Constructor(s)/Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public FactoryConfigurationFile()
        {
            m_typeSpecifications = new Dictionary<string, IFactoryTypeSpecification>();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Retrieve a factory entry for the current factory (create if className not already defined)
        /// </summary>
        private FactoryTypeSpecification RegisterGet(string className, string typeSpecification, bool? isDefault)
        {
            lock (m_typeSpecifications)
            {
                FactoryTypeSpecification retTypeSpecification;
                if (!m_typeSpecifications.ContainsKey(className))
                {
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
        }

        /// <summary>
        /// Register the creation of a new instance in the factory's type specifications
        /// </summary>
        private void RegisterCreate(string className)
        {
            FactoryTypeSpecification specification = RegisterGet(className, null, null);
            specification.NumberCreated += 1;
        }

        /// <summary>
        /// Register the "use" of a type class in the factory's type specifications
        /// </summary>
        private void RegisterUse(string className, string typeSpecification, bool isDefault)
        {
            FactoryTypeSpecification specification = RegisterGet(className, typeSpecification, isDefault);
            specification.NumberUses += 1;
        }

        #endregion
    }
}
