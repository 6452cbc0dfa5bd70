/*
 * Read-only list of the component assemblies in one category, with a lookup by version and
 * assembly name, and filters that return sub-collections for an exact version or for versions up
 * to a given one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentAssemblyCollection : IListReadonly<IFactoryComponentAssembly> {
        IFactoryComponentCategory Category { get; }

        IFactoryComponentAssembly this[Version version, string assemblyName] { get; }

        IFactoryComponentAssemblyCollection Equal(Version version);
        IFactoryComponentAssemblyCollection LessEqual(Version version);
    }
}
