/*
 * One named storage back end held by a settings provider. It reports its identity and two
 * versions, lets reading and writing be switched through CanRead and CanWrite, and offers the same
 * GetValue, Load and Save signatures as ISettingsProvider.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsStorageProvider
    {
        bool CanRead 
        {
            get;
            set;
        }

        bool CanWrite 
        {
            get;
            set;
        }

        string Name 
        {
            get;
        }
            
        string StorageIdentification 
        {
            get;
        }

        Version StorageVersion 
        {
            get;
        }

        Version Version 
        {
            get;
        }

        bool GetValue(string fullName, Type type, out object value, out bool undefined, out string unitText);

        bool Load(ISetting setting);

        void Save(ISetting setting);
    }
}
