/*
 * Creates the simple, scan and TempVar state machines once, all bound to the same measurement
 * machine. It hands them out through read-only properties typed as the SIStateMachine base, so
 * callers drive each one through the shared base-class transitions.
 */
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Container class for the different state machines
    /// </summary>
    public class SIStateMachineContainer
    {
        private SIStateMachine siSimpleStateMachine;
        private SIStateMachine siScanStateMachine;
        private SIStateMachine siTempVarStateMachine;

        public SIStateMachineContainer(IMeasurementMachine measurementMachine)
        {
            siSimpleStateMachine = new SISimpleStateMachine(measurementMachine);
            siScanStateMachine = new SIScanStateMachine(measurementMachine);
            siTempVarStateMachine = new SITempVarStateMachine(measurementMachine);
        }
        public SIStateMachine SISimpleStateMachine
        {
            get { return siSimpleStateMachine; }
        }
        public SIStateMachine SIScanStateMachine
        {
            get { return siScanStateMachine; }
        }
        public SIStateMachine SITempVarStateMachine
        {
            get { return siTempVarStateMachine; }
        }
    }
}
