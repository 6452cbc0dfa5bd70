/*
 * Declares a read-only COM-dual parameter collection that can be looked up by position, name or
 * Guid, with Exist as the membership test.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterReadonlyCollection.
    /// </summary>
    [Guid("D025534D-7753-49d2-8BF9-EE5C855BDCC3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterReadonlyCollection : ICollection, IEnumerable
    {
        IParameter this[int index] { get; }
        IParameter this[string name] { get; }
        IParameter this[Guid id] { get; }

        bool Exist(IParameter par);
        /// <summary>
        /// This hides IEnumerable.GetEnumerator, so a foreach over this interface type gets an
        /// IParameterEnumerator, while an implementer must still supply the untyped version.
        /// </summary>
        IParameterEnumerator GetEnumerator();
    }
}
