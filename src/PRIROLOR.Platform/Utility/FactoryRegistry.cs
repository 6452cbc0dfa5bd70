using System;
using System.Collections.Generic;
using System.Globalization;
using System.Configuration;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Creates objects by looking up class definition from the registry using a simple
    /// 'class name' as key (for COM - use latest interface IFactoryCOM2)
    /// </summary>
    [ComVisibleAttribute(true)]
    [Guid("C1BC6652-A49A-42be-97CC-2019ABE6768C")]
    [ProgId("BKPlatform.FactoryRegistry")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFactoryCOM))]
    [Description("Creates objects by looking up class definition from the registry using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)")]
    public class FactoryRegistry : IFactory, IFactoryRegistry, IDisposable, IFactoryCOM, IFactoryCOM2, IFactoryRegistryCOM
    {
        /// <summary>
        /// Subkey path opened read-only under both HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE. Either
        /// may be absent, which leaves its handle null.
        /// </summary>
        public const string DefaultRegistryKeyName = @"Software\ExampleMaker\Platform\Factory";
        
        private string m_keyRegistryName;
        // Note - we have registry entries that apply to different parts of the process - and occasionally
        //        we want to check - first for 'user specific' entries and, if not found, default to 'machine' entries
        private RegistryKey m_keyRegistryUser;
        private RegistryKey m_keyRegistryMachine;
        /// <summary>
        /// Shared by all instances, but each constructor replaces it with an empty dictionary, so
        /// counts restart whenever a FactoryRegistry is created.
        /// </summary>
        private static IDictionary<string, IFactoryTypeSpecification> m_typeSpecifications;

        #region IDisposable Members

        /// <summary>
        /// Release the registry keys
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IFactory Members

        /// <summary>
        /// A descriptive name for this factory
        /// </summary>
        public virtual string Name
        {
            get
            {
                return "Registry-based factory";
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
            get
            {
                // Starts from a copy of the tracked table. Classes already looked up keep their
                // counters and hide registry values of the same name, and user values hide machine
                // values. Unlike lookups, this getter does not retry opening a missing key.
                IDictionary<string, IFactoryTypeSpecification> retSpecifications = new Dictionary<string, IFactoryTypeSpecification>(m_typeSpecifications);
                if (m_keyRegistryUser != null)
                {
                    foreach (string name in m_keyRegistryUser.GetValueNames())
                    {
                        if (retSpecifications.ContainsKey(name))
                        {
                            continue; // Already taken care of with higher priority specification
                        }
                        // The "as" cast skips non-string values such as DWORDs, where the lookup
                        // path would throw on the same value.
                        string value = m_keyRegistryUser.GetValue(name) as string;
                        if (value == null)
                        {
                            // Not a specification
                            continue;
                        }
                        // Adds the value to the shared table as a non-default entry, so calling
                        // this getter changes what later lookups and calls record. The dictionary
                        // returned holds the same record objects as the table.
                        IFactoryTypeSpecification typeSpecification = this.RegisterGet(name, value, false);
                        retSpecifications.Add(name, typeSpecification);
                    }
                }
                if (m_keyRegistryMachine != null)
                {
                    foreach (string name in m_keyRegistryMachine.GetValueNames())
                    {
                        if (retSpecifications.ContainsKey(name))
                        {
                            continue; // Already taken care of with higher priority specification
                        }
                        string value = m_keyRegistryMachine.GetValue(name) as string;
                        if (value == null)
                        {
                            // Not a specification
                            continue;
                        }
                        IFactoryTypeSpecification typeSpecification = this.RegisterGet(name, value, false);
                        retSpecifications.Add(name, typeSpecification);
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
                    throw new ArgumentException("FactoryRegistry.this[string]: The 'className' must not be blank or 'null'");
                }
                string retTypeClass = null;
                bool isDefault = false;
                try
                {
                    // A value found here is already counted inside GetTypeSpecificationNoDefault,
                    // so the finally block counts only the default case. This may return null and
                    // never throws for a missing entry.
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
            // The platform default is only the fallback, used when neither hive has a value for
            // the class.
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
            Type type = GetType(className, defaultTypeSpecification);
            object retObject = null;
            try
            {
                retObject = Activator.CreateInstance(type);
                // Counted only after construction succeeds. Failures below are wrapped in
                // InvalidOperationException, with the type's full name in the message.
                RegisterCreate(className);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryRegistry.CreateInstance: Could not create an instance of type: '{0}'", type.FullName), ex);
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
            return (GetType(className, (FactoryPlatform.GetDefaultTypeSpecification(className))));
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
                // Only TypeLoadException is wrapped. Other failures from Type.GetType, such as a
                // missing assembly, propagate unchanged.
                retType = Type.GetType(fullTypeSpecification, true);
            }
            catch (TypeLoadException ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryRegistry.GetType: Could not get type from the qualified type name: '{0}'", fullTypeSpecification), ex);
            }
            if (retType == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "FactoryRegistry.GetType: Could not get type from the qualified type name: '{0}'", fullTypeSpecification));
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
            // Passes the platform default as the fallback. This throws only when that default is
            // null.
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
                throw new ArgumentException("FactoryRegistry.GetTypeSpecification: The 'className' must not be blank or 'null'");
            }
            // Reopens any handle that is still null, so a key created after construction is picked
            // up on the next lookup. Open handles are reused.
            OpenRegistryKeys();
            string typeSpecification = null;
            if (m_keyRegistryUser != null)
            {
                // The user hive wins. The machine hive is asked only when the user value is absent
                // (null), not when it is an empty string. Values must be strings, or this cast
                // throws InvalidCastException.
                typeSpecification = (string)m_keyRegistryUser.GetValue(className);
            }
            if (typeSpecification == null)
            {
                if (m_keyRegistryMachine != null)
                {
                    typeSpecification = (string)m_keyRegistryMachine.GetValue(className);
                }
            }
            // Only a non-empty value is counted, as a non-default use, replacing any recorded
            // default for the class.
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
            // Any non-null registry value, including an empty string, is returned at once without
            // the fallback.
            string typeSpecification = GetTypeSpecificationNoDefault(className);
            if (typeSpecification != null)
            {
                return typeSpecification;
            }
            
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
            // Thrown only when the caller's default is empty and the platform default is null. An
            // empty platform default is returned uncounted.
            if ((!isDefaultUse) && string.IsNullOrEmpty(typeSpecification))
            {
                throw new ConfigurationErrorsException("FactoryRegistry.GetTypeSpecification: No information in registry for class '" + className + "'");
            }
            if ((typeSpecification != null) && (typeSpecification.Length != 0))
            {
                RegisterUse(className, typeSpecification, isDefaultUse );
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

        #region IFactoryRegistry Members

        /// <summary>
        /// The name of the registry key to look for the data
        /// </summary>
        public virtual string KeyRegistryName
        {
            get
            {
                return m_keyRegistryName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("FactoryRegistry.KeyRegistryName - the registry key name must not be blank or 'null'", "KeyRegistryName");
                }
                if (m_keyRegistryName == value)
                {
                    // Nothing to do - avoid re-opening key to the same value
                    return;
                }
                // Both handles must be closed first: OpenRegistryKeys opens only handles that are
                // null, so without closing, the old key would stay in use.
                CloseRegistryKeys();
                m_keyRegistryName = value;
                // A key missing under the new name leaves that handle null without raising an
                // error.
                OpenRegistryKeys();
            }
        }

        #endregion

        #region Constructor(s)/Destructor

        /// <summary>
        /// Default constructor using default registry key
        /// </summary>
        public FactoryRegistry()
            : this(DefaultRegistryKeyName)
        {
        }

        /// <summary>
        /// Constructor with explicit key name
        /// </summary>
        /// <param name="keyRegistryName">The name of the registry key</param>
        public FactoryRegistry(string keyRegistryName)
        {
            // Not validated the way the setter is. A null name reaches OpenSubKey, which throws
            // ArgumentNullException.
            m_keyRegistryName = keyRegistryName;
            m_typeSpecifications = new Dictionary<string, IFactoryTypeSpecification>();
            OpenRegistryKeys();
        }

        /// <summary>
        /// Destructor ("Disposes" registry keys)
        /// </summary>
        ~FactoryRegistry()
        {
            // Passes false, so the keys are not closed from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Dispose resources (registry keys) if explicitly invoked
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Keys are closed only on the explicit Dispose path.
            if (disposing)
            {
                CloseRegistryKeys();
            }
        }

        /// <summary>
        /// Close the keys that may be open to the registry
        /// </summary>
        private void CloseRegistryKeys()
        {
            if (m_keyRegistryUser != null)
            {
                // Nulling each handle after closing lets OpenRegistryKeys reopen it and keeps a
                // second Dispose from closing it twice.
                m_keyRegistryUser.Close();
                m_keyRegistryUser = null;
            }
            if (m_keyRegistryMachine != null)
            {
                m_keyRegistryMachine.Close();
                m_keyRegistryMachine = null;
            }
        }

        /// <summary>
        /// Open the registry keys  - base on current registry key name
        /// (normally used when key name is changed)
        /// </summary>
        private void OpenRegistryKeys()
        {
            if (m_keyRegistryUser == null)
            {
                // Opened read-only. Shown code reads the registry and never writes it.
                m_keyRegistryUser = Registry.CurrentUser.OpenSubKey(m_keyRegistryName, false);
            }
            if (m_keyRegistryMachine == null)
            {
                m_keyRegistryMachine = Registry.LocalMachine.OpenSubKey(m_keyRegistryName, false);
            }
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
            // The rules match FactoryGeneral.RegisterGet. Null never changes the record, true
            // keeps existing values, and false clears IsDefault and replaces the type string.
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
                    retTypeSpecification.TypeSpecification = typeSpecification; // registry overrides everything!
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
        /// <param name="className">The class for which a usage was made</param>
        /// <param name="typeSpecification">The qualified name used</param>
        private void RegisterUse(string className, string typeSpecification, bool isDefault)
        {
            FactoryTypeSpecification specification = RegisterGet(className, typeSpecification, isDefault);
            specification.NumberUses += 1;
        }

        #endregion
    }
}
