/*
 * Data describing a category being created: its name and version, the resulting category and its
 * component types; IFactoryComponentTypeCreateInformation extends it with assembly and type
 * details.
 */
using System;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "This the way to name it.")]
    public interface IFactoryComponentCategoryCreateInformation {
        string CategoryName { get; }
        Version Version { get; }
        IFactoryComponentCategory Category { get; }
        IFactoryComponentTypeCollection ComponentTypes { get; }
    }
}
