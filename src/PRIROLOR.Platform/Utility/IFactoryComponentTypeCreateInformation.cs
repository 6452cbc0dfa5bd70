/*
 * Extends the category creation data with the assembly and type being created, each given as both
 * a simple and a full name, plus the resulting component type.
 */
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "This the way to name it.")]
    public interface IFactoryComponentTypeCreateInformation : IFactoryComponentCategoryCreateInformation {
        string AssemblySimpleName { get; }
        string AssemblyName { get; }

        string TypeSimpleName { get; }
        string TypeName { get; }

        IFactoryComponentType ComponentType { get; }
    }
}
