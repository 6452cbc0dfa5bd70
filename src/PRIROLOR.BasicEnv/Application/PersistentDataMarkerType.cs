/*
 * Obsolete struct holding a marker id, name and type; the compiler warns at every place where it
 * is still used.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    [Obsolete("This struct has been renamed, Please use MarkerDescriptor instead")]
    public struct PersistentDataMarkerType
    {
        public Int16 id;
        public string name;
        public Int16 type;
    };
}
