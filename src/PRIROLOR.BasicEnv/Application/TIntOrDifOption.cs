
namespace PRIROLOR.BasicEnv.Application {
        // Option for integrator and differentiator
        public enum TIntOrDifOption {
            /// <summary>
            /// The default 0 is DispToAcc, not the pass-through. NoIntOrDif is 3.
            /// </summary>
            DispToAcc = 0,
            DispToVel ,
            VelToAcc ,
            NoIntOrDif , // Input to output
            AccToVel ,
            VelToDisp ,
            AccToDisp
        }
}
