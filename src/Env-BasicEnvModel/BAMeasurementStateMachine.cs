/*
 * Holds three separate measurement state machines and forwards each transition and each state
 * query to exactly one of them, chosen by two flags. The Leq flag wins over the impulse flag; the
 * impulse flag is consulted only when Leq is off. All three machines are created up front and keep
 * their own state, so changing the flags switches which machine's state is reported rather than
 * moving state between them.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class BAMeasurementStateMachine
    {
        /// <summary>
        /// These values are passed unchanged to whichever machine is active; this class does not
        /// interpret them.
        /// </summary>
        public enum StateTransitions
        {
            Initialize,
            Stop,
            PauseContinue,
            PauseFromPresetTime,
            StartAfterInternalCalib,
            Trigged,
            Reset,
            MeasurementDone,
            MeasurementDoneStore,
            Store,
            HasStoredData,
            HasNotStoredData,
            EscapeTimeReached,
            BuildupTimeReached,
            BuildupTimeReachedRunning,
            PresetTimeReached,
            PresetTimeReachedStore,
            DiskRemoved,
            AutorangeDone,
            AutorangeSkipped,
            NextSerialFrequencyBand,
        }

        /// <summary>
        /// Created once in the constructor and never replaced, so an inactive machine keeps its
        /// state until it is selected again.
        /// </summary>
        private BALeqMeasurementStateMachine baleqMeasurementStateMachine;
        private BARTImpulseMeasurementStateMachine bartImpulseMeasurementStateMachine;
        private BARTInterruptedMeasurementStateMachine bartInterruptedMeasurementStateMachine;

        /// <summary>
        /// Both flags start false, which routes everything to the interrupted machine until a
        /// caller sets one of them.
        /// </summary>
        private bool leqStateMachine;
        private bool impulseStateMachine;

        public BAMeasurementStateMachine()
        {
            baleqMeasurementStateMachine = new BALeqMeasurementStateMachine();
            bartImpulseMeasurementStateMachine = new BARTImpulseMeasurementStateMachine();
            bartInterruptedMeasurementStateMachine = new BARTInterruptedMeasurementStateMachine();
        }

        public BALeqMeasurementStateMachine BALeqMeasurementStateMachine
        {
            get { return baleqMeasurementStateMachine; }
        }

        public BARTImpulseMeasurementStateMachine BARTImpulseMeasurementStateMachine
        {
            get { return bartImpulseMeasurementStateMachine; }
        }

        public BARTInterruptedMeasurementStateMachine BARTInterruptedMeasurementStateMachine
        {
            get { return bartInterruptedMeasurementStateMachine; }
        }

        /// <summary>
        /// When true, UseImpulseStateMachine is ignored by both routing members.
        /// </summary>
        public bool UseLeqStateMachine
        {
            get { return leqStateMachine; }
            set { leqStateMachine = value; }

        }

        public bool UseImpulseStateMachine
        {
            get { return impulseStateMachine; }
            set { impulseStateMachine = value; }

        }

        /// <summary>
        /// Example: with UseLeqStateMachine false and UseImpulseStateMachine true, the transition
        /// goes only to the impulse machine and the other two are untouched.
        /// </summary>
        public void DoTransition(StateTransitions transition)
        {
            if (!leqStateMachine)
            {
                if (impulseStateMachine)
                {
                    bartImpulseMeasurementStateMachine.DoTransition(transition);
                }
                else
                {
                    bartInterruptedMeasurementStateMachine.DoTransition(transition);
                }
            }
            else
            {
                baleqMeasurementStateMachine.DoTransition(transition);
            }
        }

        /// <summary>
        /// Uses the same selection as DoTransition, so it reports the machine that received
        /// transitions as long as the flags were not changed in between.
        /// </summary>
        public PRIROLOR.BasicEnv.Application.States CurrentState
        {
            get
            {
                if (!leqStateMachine)
                {
                    if (impulseStateMachine)
                    {
                        return bartImpulseMeasurementStateMachine.CurrentState;
                    }
                    else
                    {
                        return bartInterruptedMeasurementStateMachine.CurrentState;
                    }
                }
                else
                {
                    return baleqMeasurementStateMachine.CurrentState;
                }
            }
        }
    }
}
