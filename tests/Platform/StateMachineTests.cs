/*
 * Checks StateMachine with two states, Stopped and Running, whose entry, exit and transition
 * actions append to a shared log. Each test then asserts the exact order in which those actions
 * ran. States, transitions and flags are set up before Start, which checks the structure and the
 * initial state, and DoTransition then handles one event. Stop makes the flags changeable again
 * before the next Start.
 */
using System;
using System.Collections.Generic;
using PRIROLOR.Platform.Utility.StateMachine;
using Xunit;

namespace Tests.Platform
{
    /// <summary>The fixed-size state machine that the measurement machines run on.</summary>
    public class StateMachineTests
    {
        /// <summary>
        /// States and events are plain integers in separate ranges; 99 is used below as a state
        /// that was never registered.
        /// </summary>
        const int Stopped = 10, Running = 20, Start = 1, Stop = 2, Tick = 3;

        static StateMachine TwoStates(List<string> log)
        {
            var machine = new StateMachine(2);
            // The second argument matches the number of transitions the tests register from that
            // state: one for Stopped (Start), two for Running (Stop and Tick).
            machine.RegisterState(Stopped, 1, () => log.Add("enter stopped"), () => log.Add("exit stopped"));
            machine.RegisterState(Running, 2, () => log.Add("enter running"), () => log.Add("exit running"));
            machine.RegisterTransition(Stopped, Start, Running, () => log.Add("start"));
            // Stop has no action of its own, so only exit and entry actions run for it.
            machine.RegisterTransition(Running, Stop, Stopped);
            machine.RegisterTransition(Running, Tick, Running, () => log.Add("tick"));
            return machine;
        }

        [Fact]
        public void TransitionExitsRunsTheTransitionThenEntersTheTarget()
        {
            var log = new List<string>();
            var machine = TwoStates(log);
            machine.Start(Stopped);

            machine.DoTransition(Start);

            Assert.Equal(Running, machine.CurrentState);
            Assert.Equal(new[] { "exit stopped", "start", "enter running" }, log);
        }

        [Fact]
        public void SelfTransitionKeepsTheStateUnlessExitOnSelfTransitionIsSet()
        {
            var log = new List<string>();
            var machine = TwoStates(log);
            machine.Start(Running);
            machine.DoTransition(Tick);
            // By default a self-transition runs only its own action, neither exit nor entry.
            Assert.Equal(new[] { "tick" }, log);

            // The flag is changed only between Stop and Start, and the log is cleared after Start
            // so that only the Tick's actions are compared.
            machine.Stop();
            machine.ExitStateOnSelfTransition = true;
            machine.Start(Running);
            log.Clear();
            machine.DoTransition(Tick);
            Assert.Equal(new[] { "exit running", "tick", "enter running" }, log);
        }

        [Fact]
        public void UnknownTransitionThrowsUnlessNullTransitionsAreAllowed()
        {
            var machine = TwoStates(new List<string>());
            machine.Start(Stopped);
            // Stopped has no transition for Stop, so the event is unknown there.
            Assert.Throws<InvalidOperationException>(() => machine.DoTransition(Stop));

            machine.Stop();
            machine.AllowNullTransitions = true;
            int reported = 0;
            machine.NullTransition += n => reported = n;
            machine.Start(Stopped);
            // With null transitions allowed, the unknown event is passed to NullTransition by
            // number and the state stays Stopped.
            machine.DoTransition(Stop);

            Assert.Equal(Stop, reported);
            Assert.Equal(Stopped, machine.CurrentState);
        }

        [Fact]
        public void StartNeedsEveryStateAndEveryDeclaredTransition()
        {
            var machine = new StateMachine(2);
            machine.RegisterState(Stopped, 1);
            Assert.Throws<InvalidOperationException>(() => machine.Start(Stopped));

            machine.RegisterState(Running, 1);
            machine.RegisterTransition(Stopped, Start, Running);
            Assert.Throws<InvalidOperationException>(() => machine.Start(Stopped));

            machine.RegisterTransition(Running, Stop, Stopped);
            // Starting in 99, a state never registered, throws even though every state and
            // transition is in place.
            Assert.Throws<InvalidOperationException>(() => machine.Start(99));
            machine.Start(Stopped);
            Assert.Equal(Stopped, machine.CurrentState);
        }

        [Fact]
        public void StartedMachineRefusesChangesToItsStructureAndFlags()
        {
            var machine = TwoStates(new List<string>());
            machine.Start(Stopped);

            // Once started, registering a transition or changing a flag throws, and the flag keeps
            // its value.
            Assert.Throws<InvalidOperationException>(() => machine.RegisterTransition(Stopped, Tick, Stopped));
            Assert.Throws<InvalidOperationException>(() => machine.AllowNullTransitions = true);
            Assert.False(machine.AllowNullTransitions);
        }
    }
}
