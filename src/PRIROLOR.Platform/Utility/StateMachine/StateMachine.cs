/*
 * Implements a table-driven finite state machine whose states and transitions are named by
 * caller-chosen integers. Use runs in two phases. First, the number of states given to the
 * constructor is filled with RegisterState, and each state's fixed count of outgoing transitions
 * is filled with RegisterTransition. Start then checks that every slot is filled and selects the
 * initial state. After Start, DoTransition looks up a transition number in the current state,
 * moves to its target and runs the exit, transition and entry handlers, while registration and the
 * behavioral settings stay locked until Stop.
 */
using System;

namespace PRIROLOR.Platform.Utility.StateMachine {
    public class StateMachine {
        #region OnEntry/Exit/Transition Delegates

        public delegate void OnEntryHandler();

        public delegate void OnExitHandler();

        public delegate void OnTransitionHandler();

        public delegate void NullTransitionHandler(int transitionNumber);

        #endregion

        #region Private Member Variables

        /// <summary>
        /// One outgoing edge; NextStateIndex is a position in the States array, not a state number,
        /// so lookups after Start need no search.
        /// </summary>
        private class Transition {
            public Transition(int inTransitionsNumber, int inNextStateIndex, OnTransitionHandler inOnTransition) {
                this.TransitionNumber = inTransitionsNumber;
                this.NextStateIndex = inNextStateIndex;
                this.OnTransition = inOnTransition;
            }

            public int TransitionNumber;
            public int NextStateIndex;
            public OnTransitionHandler OnTransition;
        }

        /// <summary>
        /// Transitions is sized up front to maxTransitions and filled in order, with
        /// nofRegisteredTransitions counting the used slots.
        /// </summary>
        private class State {
            public State(int inStateNumber, int maxTransitions, OnEntryHandler inOnEntry, OnExitHandler inOnExit) {
                this.StateNumber = inStateNumber;
                this.Transitions = new Transition[maxTransitions];
                this.nofRegisteredTransitions = 0;
                this.OnEntry = inOnEntry;
                this.OnExit = inOnExit;
            }

            public int StateNumber;
            public int nofRegisteredTransitions;
            public Transition[] Transitions;
            public OnEntryHandler OnEntry;
            public OnExitHandler OnExit;
        }

        /// <summary>
        /// Raised only when AllowNullTransitions is true and DoTransition receives a number the
        /// current state does not define.
        /// </summary>
        public event NullTransitionHandler NullTransition;

        /// <summary>
        /// Filled in registration order, so a state's index is the order of its RegisterState call,
        /// not its StateNumber.
        /// </summary>
        private State[] States;
        private int nofRegisteredStates;
        private bool started;
        /// <summary>
        /// Set by Start and replaced by DoTransition; only meaningful while started.
        /// </summary>
        private State myCurrentState;

        private bool allowNullTransitions;
        /// <summary>
        /// When false, a transition back to the same state runs only its OnTransition handler and
        /// skips OnExit and OnEntry.
        /// </summary>
        private bool exitStateOnSelfTransition;
        #endregion

        /// <summary>
        /// nofStates fixes the array size, and Start later requires exactly this many registered
        /// states.
        /// </summary>
        public StateMachine(int nofStates) {
            this.States = new State[nofStates];
        }

        public void RegisterState(int StateNumber, int nofTransitions) { RegisterState(StateNumber, nofTransitions, null, null); }
        public void RegisterState(int StateNumber, int nofTransitions, OnEntryHandler OnEntry) { RegisterState(StateNumber, nofTransitions, OnEntry, null); }
        public void RegisterState(int StateNumber, int nofTransitions, OnExitHandler OnExit) { RegisterState(StateNumber, nofTransitions, null, OnExit); }

        public void RegisterState(int StateNumber, int nofTransitions, OnEntryHandler OnEntry, OnExitHandler OnExit) {
            if(this.started) {
                throw new InvalidOperationException("RegisterState called for started StateMachine");
            }

            // Once nofStates states are registered, further calls fail rather than grow the array.
            if(this.nofRegisteredStates >= this.States.Length) {
                throw new InvalidOperationException("RegisterState exceeded maximum number of states");
            }

            // No check for an already used StateNumber is made here.
            this.States[this.nofRegisteredStates] = new State(StateNumber, nofTransitions, OnEntry, OnExit);
            this.nofRegisteredStates++;
        }

        public void RegisterTransition(int StateNumber, int TransitionNumber, int NextState) { RegisterTransition(StateNumber, TransitionNumber, NextState, null); }

        /// <summary>
        /// Both endpoints must already be registered. For example, with states 10, 20 and 30
        /// registered in that order, RegisterTransition(10, 1, 30) adds to state 10 a transition
        /// numbered 1 whose NextStateIndex is 2.
        /// </summary>
        public void RegisterTransition(int StateNumber, int TransitionNumber, int NextState, OnTransitionHandler OnTransition) {
            int stateIndex = 0;
            int stateFromIndex = 0;
            int stateToIndex = 0;
            bool foundStateFrom = false;
            bool foundStateTo = false;

            if(this.started) {
                throw new InvalidOperationException("RegisterTransition called for started StateMachine");
            }

            //Check state Index bounds
            foreach(State myState in States) {
                if(myState != null && myState.StateNumber == StateNumber) {
                    foundStateFrom = true;
                    // The scan records array positions rather than state numbers and stops once
                    // both ends are located; the two may be the same state for a self transition.
                    stateFromIndex = stateIndex;
                }

                if(myState != null && myState.StateNumber == NextState) {
                    foundStateTo = true;
                    stateToIndex = stateIndex;
                }

                if(foundStateFrom && foundStateTo) {
                    break;
                }

                stateIndex++;
            }

            if(!foundStateFrom) {
                throw new InvalidOperationException("RegisterTransition called with invalid StateNumber");
            }

            if(!foundStateTo) {
                throw new InvalidOperationException("RegisterTransition called with invalid NextState");
            }
            //End check state index bounds

            if(this.States[stateFromIndex].nofRegisteredTransitions >= this.States[stateFromIndex].Transitions.Length) {
                throw new InvalidOperationException("RegisterTransition exceeded maximum number of transitions");
            }

            // Slots are filled in call order, and no check is made for an already used
            // TransitionNumber.
            this.States[stateFromIndex].Transitions[this.States[stateFromIndex].nofRegisteredTransitions] = new Transition(TransitionNumber, stateToIndex, OnTransition);
            this.States[stateFromIndex].nofRegisteredTransitions++;
        }

        /// <summary>
        /// Unlike registration, this requires a started machine.
        /// </summary>
        public void DoTransition(int TransitionNumber) {
            bool foundTransition = false;
            int foundTransitionIndex = 0;
            if(!this.started) {
                throw new InvalidOperationException("DoTransitions called for non-started StateMachine");
            }
            // Start has ensured every slot is filled, so scanning the full array length never
            // meets a null entry; the first matching TransitionNumber wins.
            for (int i = 0, nofTransitions = this.myCurrentState.Transitions.Length; i < nofTransitions; i++) {
                if(this.myCurrentState.Transitions[i].TransitionNumber == TransitionNumber) {
                    foundTransition = true;
                    foundTransitionIndex = i;
                    break;
                }
            }

            // With null transitions allowed, the state stays unchanged and only the event is
            // raised.
            if(!foundTransition) {
                if(this.allowNullTransitions) {
                    this.OnNullTransition(TransitionNumber);
                    return;
                } else {
                    throw new InvalidOperationException(string.Format("DoTransition called with invalid TransitionNumber: {0}", TransitionNumber));
                }
            }
            // The current state is replaced before any handler runs, so OnExit, OnTransition and
            // OnEntry all see CurrentState as the target state.
            var oldState = this.myCurrentState;
            var foundTransitionObj = this.myCurrentState.Transitions[foundTransitionIndex];
            //Move to the next state
            this.myCurrentState = this.States[foundTransitionObj.NextStateIndex];

            //Exit the current state
            if(oldState != this.myCurrentState || this.exitStateOnSelfTransition) {
                // Handler order is old state's OnExit, then OnTransition, then new state's
                // OnEntry; each runs only if set.
                if(oldState.OnExit != null) {
                    oldState.OnExit();
                }
            }
            //Do the transition
            if(foundTransitionObj.OnTransition != null) {
                foundTransitionObj.OnTransition();
            }
            //Enter the new state
            if(oldState != this.myCurrentState || this.exitStateOnSelfTransition) {
                // Uses the same condition as the exit step, so entry and exit handlers always run
                // as a pair.
                if(this.myCurrentState.OnEntry != null) {
                    this.myCurrentState.OnEntry();
                }
            }
        }

        /// <summary>
        /// Validates the whole registration before the machine can run: every state and every
        /// declared transition slot must be filled.
        /// </summary>
        public void Start(int InitialState) {
            int myIndex = 0;
            bool foundInitialState = false;
            if(this.started) {
                throw new InvalidOperationException("Start called for started StateMachine");
            }

            if(this.nofRegisteredStates != this.States.Length) {
                throw new InvalidOperationException("Start called without all states registered");
            }

            foreach(State state in this.States) {
                // A state declared with more transitions than were registered blocks startup,
                // which is what lets DoTransition scan without null checks.
                if(state.nofRegisteredTransitions != state.Transitions.Length) {
                    throw new InvalidOperationException("Start called without all transitions registered");
                }
            }

            foreach(State state in this.States) {
                // The first registered state with a matching number becomes current; no OnEntry
                // handler is called for it.
                if(state.StateNumber == InitialState) {
                    foundInitialState = true;
                    break;
                }

                myIndex++;
            }

            if(!foundInitialState) {
                throw new InvalidOperationException("Start called with invalid InitialState");
            }

            // myIndex counts positions until the match, so it is the array index of the initial
            // state.
            this.myCurrentState = this.States[myIndex];
            this.started = true;
        }

        /// <summary>
        /// Only clears the flag. Registrations and the current state are kept, so registration
        /// calls and setting changes become possible again, and a later Start reruns its checks and
        /// picks a fresh initial state.
        /// </summary>
        public void Stop() {
            this.started = false;
        }

        #region Exposed Member Properties

        /// <summary>
        /// Returns the caller's state number, not the internal index.
        /// </summary>
        public int CurrentState {
            get {
                if(!this.started) {
                    throw new InvalidOperationException("CurrentState requested for non-started state machine");
                }
                return this.myCurrentState.StateNumber;
            }
        }

        /// <summary>
        /// Can only change before Start or after Stop, so behavior cannot switch in the middle of a
        /// run.
        /// </summary>
        public bool AllowNullTransitions {
            get {
                return this.allowNullTransitions;
            }
            set {
                if(started) {
                    throw new InvalidOperationException("Cannot modify behavioral properties of a started state machine");
                }

                allowNullTransitions = value;
            }
        }

        /// <summary>
        /// Locked like AllowNullTransitions so the self-transition rule cannot change while
        /// running.
        /// </summary>
        public bool ExitStateOnSelfTransition {
            get {
                return this.exitStateOnSelfTransition;
            }
            set {
                if(started) {
                    throw new InvalidOperationException("Cannot modify behavioral properties of a started state machine");
                }

                exitStateOnSelfTransition = value;
            }
        }

        #endregion
        #region Event Invokers

        //Event Invokers
        #region OnNullTransition Event
        protected virtual void OnNullTransition(int transitionNumber) {
            // With no subscribers, an allowed null transition does nothing at all.
            if(this.NullTransition != null) {
                NullTransition(transitionNumber);
            }
        }
        #endregion

        #endregion

    }
}
