/*
 * A named category grouping registered component assemblies and types and listing the versions
 * registered under it; only Description can be changed through this interface.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentCategory {
        IFactoryComponentAssemblyCollection ComponentAssemblies { get; }
        IFactoryComponentTypeCollection ComponentTypes { get; }

        string Description { get; set; }

        string Name { get; }
        IListReadonly<Version> Versions { get; }
    }
}
