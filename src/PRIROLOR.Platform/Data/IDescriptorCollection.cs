/*
 * Declares a typed, event-raising collection of general descriptors. It adds lookups by type alone
 * and by name to the type-and-category lookups also found on IDataDescriptorCollection.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    [Guid("CE1D09FC-C270-44ee-9447-E98871561F57")]
    [Description("Descriptor collection")]
    public interface IDescriptorCollection: ICollection
    {
        #region Events
        event DescriptorCollectionEventHandler Added;
        event DescriptorCollectionEventHandler Removed;
        #endregion
        #region Methods
        int  Add(IDescriptor obj);
        void Remove(IDescriptor obj);
        IDescriptorEnumerator GetEnumerator();
        #endregion
        #region Properties
        IDescriptor this[int    index] { get; set; }
        IDescriptor this[long type] { get; }
        /// <summary>
        /// These keyed indexers return IDataDescriptor rather than IDescriptor, using the same keys
        /// as IDataDescriptorCollection.
        /// </summary>
        IDataDescriptor this[long type, DataDescriptorCategory category] { get;}
        IDataDescriptor this[long type, DataDescriptorCategory category, int index] { get; set; }
        IDataDescriptor this[long type, DataDescriptorCategory category, int groupIndex, int index] { get; set; }
		/// <summary>
		/// Unlike the lookup by type, the lookup by name also has a setter.
		/// </summary>
		IDescriptor this[string name] { get; set; }
        #endregion
    }
}
