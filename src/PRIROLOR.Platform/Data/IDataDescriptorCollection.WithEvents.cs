/*
 * Declares a typed collection contract for data descriptors on top of ICollection. Callers can
 * add, replace, remove and clear entries, and can subscribe to Added and Removed events. Entries
 * can be looked up by position, or by a type and category key that can be narrowed further by
 * index and group index.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    [Guid("F36C03B3-C9C3-418a-A2E5-7AAAB4181327")]
    [Description("Data Descriptor collection")]
    public interface IDataDescriptorCollection : ICollection
    {
        #region Events
        event DataDescriptorCollectionEventHandler Added;
        event DataDescriptorCollectionEventHandler Removed;
        #endregion
        #region Methods
        void Clear();
        int  Add(IDataDescriptor obj);
        void AddReplace(IDataDescriptor obj);
        void Remove(IDataDescriptor obj);
        /// <summary>
        /// Hides the untyped IEnumerable.GetEnumerator, so foreach over this interface yields
        /// IDataDescriptor values.
        /// </summary>
        IDataDescriptorEnumerator GetEnumerator();
        #endregion
        #region Properties
        [Browsable(false)]
        IDataDescriptor this[int    index] { get; set; }
        IDataDescriptor this[long type, DataDescriptorCategory category] { get;}
        IDataDescriptor this[long type, DataDescriptorCategory category, int index] { get; set; }
        IDataDescriptor this[long type, DataDescriptorCategory category, int groupIndex, int index] { get; set; }
        #endregion
    }
}
