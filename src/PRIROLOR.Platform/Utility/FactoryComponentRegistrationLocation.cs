/*
 * Names where a factory component is registered; LocalOrGlobal's 3 equals Local (1) OR Global (2).
 */
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    [ComVisible(false)]
    public enum FactoryComponentRegistrationLocation {
        None = 0,
        Local = 1,
        Global = 2,
        LocalOrGlobal = 3,
        Last = 2
    }
}
