using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The list of validations of a parameter creation information object.
    /// </summary>
    [ComVisible(false)]
    public class ParameterValidationList : List<IParameterValidation>, IListReadonly<IParameterValidation>
    {
        public void AddRange<T>(IList<IParameterValidation<T>> validations)
        {
            foreach (IParameterValidation<T> validation in validations)
            {
                Add(validation);
            }
        }

        #region IListReadonly and ICollectionReadonly Members

        object IListReadonly.this[int index]
        {
            get { return this[index]; }
        }

        bool IListReadonly.Contains(object item)
        {
            return Contains(item as IParameterValidation);
        }

        int IListReadonly.IndexOf(object item)
        {
            return IndexOf(item as IParameterValidation);
        }

        bool ICollectionReadonly.IsReadOnly
        {
            get { return false; }
        }

        void ICollectionReadonly.CopyTo(Array array, int arrayIndex)
        {
            ((System.Collections.ICollection)this).CopyTo(array, arrayIndex);
        }

        #endregion
    }
}
