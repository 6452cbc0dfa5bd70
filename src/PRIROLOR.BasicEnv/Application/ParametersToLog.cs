/*
 * Chooses which parameters are logged: All (0), Selected (1) or None (2).
 */
using System;


namespace PRIROLOR.BasicEnv.Application
{
    [Flags]
    public enum ParametersToLog : int
    {
            All,
            Selected,
            None,
    }
}
