/*
 * Read-only list of categories looked up by name, with methods that register or unregister
 * assemblies and types under a category name and version. Each Register call returns the resulting
 * assembly or type entry. The generic overloads take the type from T, and the overloads with info
 * pass an extra object along with the registration.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentCategoryCollection : IListReadonly<IFactoryComponentCategory> {
        IFactoryComponentCategory this[string name] { get; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is the meaning of this assembly...")]
        IFactoryComponentAssembly Register(string name, Version version, Assembly assembly);

        IFactoryComponentType Register(string name, Version version, Type type);
        IFactoryComponentType Register(string name, Version version, Type type, object info);
        IFactoryComponentType Register<T>(string name, Version version);
        IFactoryComponentType Register<T>(string name, Version version, object info);

        /// <summary>
        /// The only Unregister overload that takes just a name, with no version, assembly or type.
        /// </summary>
        void Unregister(string name);
        void Unregister(string name, Version version, Assembly assembly);
        void Unregister(string name, Version version, Type type);
        void Unregister<T>(string name, Version version);
    }
}
