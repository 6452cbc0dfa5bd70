/*
 * Describes an assembly registered under a factory component category, exposing its file name,
 * assembly name and version, the loaded Assembly, and the registration's own name and version.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using PRIROLOR;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    public interface IFactoryComponentAssembly {
        IFactoryComponentCategory Category { get; }

        string AssemblyFileName { get; }
        string AssemblyName { get; }
        Version AssemblyVersion { get; }
        Assembly Assembly { get; }

        string Name { get; }
        Version Version { get; }
    }
}
