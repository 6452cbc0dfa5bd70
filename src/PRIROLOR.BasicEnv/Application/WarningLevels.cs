/*
 * Bit flags for warning areas. All is 31, which sets all five bits from UI through Remote.
 */
using System;

namespace PRIROLOR.BasicEnv.Application {
        [Flags]
        public enum WarningLevels {
            None = 0x00,
            UI = 0x01,
            Setup = 0x02,
            Measurement = 0x04,
            Data = 0x08,
            Remote = 0x10,
            All = 31
        }
}
