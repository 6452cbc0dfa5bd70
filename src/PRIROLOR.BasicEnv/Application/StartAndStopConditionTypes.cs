/*
 * Declares start and stop durations and the stop mode. Both duration enums begin at D1s = 1 and
 * count up, so each value equals the seconds in its name; for example, D15s is 15. No member has
 * the value zero.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application {
        public enum StartDuration { 
            D1s=1, 
            D2s, 
            D3s,
            D4s,
            D5s,
            D6s,
            D7s,
            D8s,
            D9s,
            D10s,
            D11s,
            D12s,
            D13s,
            D14s,
            D15s
        }
        public enum StopDuration {
            D1s=1,
            D2s,
            D3s,
            D4s,
            D5s,
            D6s,
            D7s,
            D8s,
            D9s,
            D10s,
            D11s,
            D12s,
            D13s,
            D14s,
            D15s
        }

        /// <summary>
        /// Stop mode, where Manual is 0 and Preset is 1.
        /// </summary>
        public enum StopMode { Manual = 0, Preset }
}
