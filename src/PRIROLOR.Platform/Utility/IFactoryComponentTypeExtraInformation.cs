/*
 * An extra information entry attached to a component type, identified by Id and linking back to
 * that type; GetInformation receives an untyped object.
 */
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface IFactoryComponentTypeExtraInformation {
        string Id { get; }
        IFactoryComponentType ComponentType { get; }

        void GetInformation(object info);
    }
}
