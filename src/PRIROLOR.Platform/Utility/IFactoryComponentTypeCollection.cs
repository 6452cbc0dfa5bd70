/*
 * Read-only list of the component types in one category, indexed by version and type name. Equal
 * and LessEqual return new collections of the same interface, so the filters can be chained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentTypeCollection : IListReadonly<IFactoryComponentType> {
        IFactoryComponentCategory Category { get; }

        IFactoryComponentType this[Version version, string typeName] { get; }

        IFactoryComponentTypeCollection Equal(Version version);
        IFactoryComponentTypeCollection LessEqual(Version version);

        /// <summary>
        /// Like the filters, Max returns a collection rather than a single type.
        /// </summary>
        IFactoryComponentTypeCollection Max();
    }
}
