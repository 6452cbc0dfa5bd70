using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Not exposed to COM; the implementations shown offer IFactoryCOM and IFactoryCOM2 for that.
    /// GetTypeSpecificationNoDefault must return null or an empty string when there is no entry.
    /// FactoryGeneral relies on this to fall through to the next factory in its lookup order.
    /// </summary>
    [ComVisibleAttribute(false)]
    public interface IFactory
    {
        /// <summary>
        /// A descriptive name for this factory
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Retrieve data for factory type specification for each predefined class available in this factory
        /// </summary>
        IDictionary<string, IFactoryTypeSpecification> TypeSpecifications
        {
            // In the implementations shown, the values are the factory's live records, so changing
            // their counters changes the factory's own counts.
            get;
        }

        /// <summary>
        /// Retrieve the class specification - use the default factory if no other specification present
        /// </summary>
        /// <param name="className">The "class name" for the objects to retrieve</param>
        /// <returns>The full class name specification - colon separated description of the objects to create</returns>
        string this[string className]
        {
            // The implementations shown fall back to the platform default instead of throwing, may
            // return null, and throw ArgumentException for a null or empty name.
            get;
        }

        /// <summary>
        /// Create an instance of the given class
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        object CreateInstance(string className);

        /// <summary>
        /// Create an instance of the given class, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultTypeSpecification">Default class specification to use</param>
        object CreateInstance(string className, string defaultTypeSpecification);
 
        /// <summary>
        /// Get the Type class for a class name
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The Type instance (to support things like COM interop)</returns>
        System.Type GetType(string className);

        /// <summary>
        /// Get the Type class for a class name if no definition in configuration file
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultTypeSpecification">Used if no class definition is found in the configuration file</param>
        /// <returns>The Type instance (to support things like COM interop)</returns>
        System.Type GetType(string className, string defaultTypeSpecification);

        /// <summary>
        /// Retrieve the type specification
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The class instance for the class of a given name</returns>
        string GetTypeSpecification(string className);

        /// <summary>
        /// Retrieve the class specification, without any default info (used for factory chaining)
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <returns>The class instance for the class of a given name</returns>
        string GetTypeSpecificationNoDefault(string className);

        /// <summary>
        /// Retrieve the class specification, using a default class specification
        /// if no other information is available
        /// </summary>
        /// <param name="className">The "short" name for a class for which to create an instance</param>
        /// <param name="defaultClassSpecification">Default class specification to use</param>
        /// <returns>The full name for the class of a given name</returns>
        string GetTypeSpecification(string className, string defaultTypeSpecification);

        /// <summary>
        /// Check if the specified class has been registered in this factory
        /// (that is - type would have been found w/o use of DummyPlatform)
        /// </summary>
        /// <param name="className">The class to check for</param>
        /// <returns>true if this class would be found by the factory - false otherwise</returns>
        bool IsPermanentlyRegistered(string className);
    }
}
