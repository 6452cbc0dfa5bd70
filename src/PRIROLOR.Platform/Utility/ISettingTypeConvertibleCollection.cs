/*
 * Indexed collection of setting type converters, reachable by position or by a source and target
 * Type pair, with a typed enumerator.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingTypeConvertibleCollection : ICollection
    {
        int Add(ISettingTypeConvertible obj);

        void Remove(ISettingTypeConvertible obj);

        /// <summary>
        /// Declared with new to hide ICollection's untyped enumerator, so callers iterate
        /// ISettingTypeConvertible without casts.
        /// </summary>
        new ISettingTypeConvertibleEnumerator GetEnumerator();

        ISettingTypeConvertible this[int index] 
        {
            get;
            set;
        }
        
        ISettingTypeConvertible this[Type from, Type to] 
        {
            get;
            set;
        }
    }
}
