/*
 * Read-only view over settings, with lookup by position, name or Guid id and a membership test. It
 * narrows the enumerator and indexers to ISetting and offers no way to add or remove.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingReadonlyCollection : ISettingCollection
    {
        bool Exist(ISetting par);

        /// <summary>
        /// The new modifier makes this typed member take precedence over the inherited member of
        /// the same signature when called through this interface.
        /// </summary>
        new ISettingEnumerator GetEnumerator();

        ISetting this[int index] 
        {
            get;
        }
        
        new ISetting this[string name] 
        {
            get;
        }      
        
        new ISetting this[Guid id] 
        {
            get;
        }  
    }

}
