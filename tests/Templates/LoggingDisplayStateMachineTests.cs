/*
 * Drives the logging display state machine through its transitions and checks the state after each
 * one and the single output it raises. The constructor subscribes to LoggingDisplayControl. Do
 * clears the collected outputs, makes one transition and insists on exactly one event, so a
 * transition that raises none, or two, fails the test.
 */
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using Xunit;

namespace Tests.Templates
{
	/// <summary>
	/// The logging display state machine (LoggingDisplayStateMachine): it decides what happens
	/// to a logging interval that ends while the measurement is paused.
	/// </summary>
	public class LoggingDisplayStateMachineTests
	{
		private readonly LoggingDisplayStateMachine machine = new LoggingDisplayStateMachine();
		/// <summary>
		/// Outputs raised by the machine, one per event, cleared before each transition.
		/// </summary>
		private readonly List<LoggingDisplayStateOutputs> outputs = new List<LoggingDisplayStateOutputs>();

		public LoggingDisplayStateMachineTests()
		{
			machine.LoggingDisplayControl += (source, args) => outputs.Add(args.stateOutputs);
		}

		private LoggingDisplayStateOutputs Do(LoggingDisplayStateTransitions transition)
		{
			outputs.Clear();
			machine.DoTransition(transition);
			// Even a transition that changes nothing must raise one event, carrying Nothing.
			Assert.Single(outputs);
			return outputs[0];
		}

		[Fact]
		public void AnIntervalEndingInAPauseLeavesThePauseWithoutData()
		{
			// A new machine starts in Stopped.
			Assert.Equal(LoggingDisplayStates.Stopped, machine.CurrentState);
			Assert.Equal(LoggingDisplayStateOutputs.Start, Do(LoggingDisplayStateTransitions.Start));
			Assert.Equal(LoggingDisplayStateOutputs.RunningResetLogging, Do(LoggingDisplayStateTransitions.ResetLogging));
			Assert.Equal(LoggingDisplayStates.Running, machine.CurrentState);

			// Pausing inside an interval raises Nothing.
			Assert.Equal(LoggingDisplayStateOutputs.Nothing, Do(LoggingDisplayStateTransitions.Pause));
			Assert.Equal(LoggingDisplayStates.Paused, machine.CurrentState);

			// The interval ends during the pause: the pause no longer holds data of its own.
			Assert.Equal(LoggingDisplayStateOutputs.PauseResetLogging, Do(LoggingDisplayStateTransitions.ResetLogging));
			Assert.Equal(LoggingDisplayStates.PausedWhitoutData, machine.CurrentState);
			// Further interval ends in the same pause change nothing.
			Assert.Equal(LoggingDisplayStateOutputs.Nothing, Do(LoggingDisplayStateTransitions.ResetLogging));
			Assert.Equal(LoggingDisplayStates.PausedWhitoutData, machine.CurrentState);

			Assert.Equal(LoggingDisplayStateOutputs.PauseWithoutDataContinue, Do(LoggingDisplayStateTransitions.Continue));
			Assert.Equal(LoggingDisplayStates.Running, machine.CurrentState);
		}

		[Fact]
		public void APauseInsideOneIntervalContinuesSilentlyAndSavingStopsTheLogging()
		{
			Do(LoggingDisplayStateTransitions.Start);
			Do(LoggingDisplayStateTransitions.Pause);
			// A pause that still holds data continues with Nothing, unlike the
			// PauseWithoutDataContinue raised after an interval has ended during the pause.
			Assert.Equal(LoggingDisplayStateOutputs.Nothing, Do(LoggingDisplayStateTransitions.Continue));
			Assert.Equal(LoggingDisplayStates.Running, machine.CurrentState);

			Do(LoggingDisplayStateTransitions.Pause);
			// Saving from a pause with data raises PauseSave and stops the machine.
			Assert.Equal(LoggingDisplayStateOutputs.PauseSave, Do(LoggingDisplayStateTransitions.Save));
			Assert.Equal(LoggingDisplayStates.Stopped, machine.CurrentState);

			Do(LoggingDisplayStateTransitions.Start);
			Do(LoggingDisplayStateTransitions.Pause);
			// The interval ends during this pause, so the save that follows takes the without-data
			// path.
			Do(LoggingDisplayStateTransitions.ResetLogging);
			Assert.Equal(LoggingDisplayStateOutputs.PauseWithoutDataSave, Do(LoggingDisplayStateTransitions.Save));
			Assert.Equal(LoggingDisplayStates.Stopped, machine.CurrentState);
		}

		[Fact]
		public void ResetAndIntervalEndsAreIgnoredBeforeTheStart()
		{
			// Reset from Stopped still raises Reset, while ResetLogging there raises Nothing, and
			// the machine stays stopped.
			Assert.Equal(LoggingDisplayStateOutputs.Reset, Do(LoggingDisplayStateTransitions.Reset));
			Assert.Equal(LoggingDisplayStateOutputs.Nothing, Do(LoggingDisplayStateTransitions.ResetLogging));
			Assert.Equal(LoggingDisplayStates.Stopped, machine.CurrentState);
		}
	}
}
