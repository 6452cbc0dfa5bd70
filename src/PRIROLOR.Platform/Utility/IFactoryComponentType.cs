/*
 * A registered component type within a category, giving the concrete Type and its name, the owning
 * assembly, a version and extra information entries. GetInformation takes an untyped object whose
 * handling is left to implementations.
 */
using System;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentType {
        IFactoryComponentCategory Category { get; }

        IFactoryComponentAssembly ComponentAssembly { get; }
        IFactoryComponentTypeExtraInformationCollection ExtraInformations { get; }

        string Name { get; }
        string TypeName { get; }
        Type Type { get; }
        Version Version { get; }

        void GetInformation(object info);
    }
}
