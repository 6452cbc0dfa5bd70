/*
 * Declares a settable ISetting collection, hidden from COM, that is also localizable; its indexers
 * by position, name or Guid and its Exist, Add, Remove and GetEnumerator redeclare the
 * IParameterCollection shapes with ISetting types, and one Add merges another collection.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>ISettingCollection</B>.    
    /// </summary>
    [ComVisible(false)]
    public interface ISettingCollection : IParameterCollection, ILocalizable
    {
        ISetting this[int index] { get; set; }
        ISetting this[string name] { get; set; }
        ISetting this[Guid id] { get; set; }

        bool Exist(ISetting par);
        int Add(ISetting par);
        void Add(ISettingCollection collection);
        void Remove(ISetting par);
        ISettingEnumerator GetEnumerator();
    }
}
