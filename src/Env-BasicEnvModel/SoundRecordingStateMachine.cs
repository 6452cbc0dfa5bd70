/*
 * Tracks the recording phase in a table-driven state machine and reports each transition's action
 * to subscribers. The constructor registers five states and, for each state and transition, a
 * target state and action method, then starts in NotRecording. DoTransition runs under
 * stateCriticalSection. Each action method wraps a RecordingOutputs value in
 * SoundRecordingTransitionArgs and raises RecordingControl, so subscribers do the real work. The
 * sound recording command worker drives this machine by reporting closeDone after each
 * closeRecording.
 */
using System;
using PRIROLOR.Platform.Utility.StateMachine;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// The main cycle runs NotRecording to Recording, Recording to WaitForRecordingDone,
	/// WaitForRecordingDone to PostRecording, and PostRecording to NotRecording. Transitions not
	/// listed for a state are not registered here.
	/// </summary>
	public 	class SoundRecordingStateMachine: StateMachine
	{
		public 	SoundRecordingStateMachine() : base( 5 )
		{
			stateCriticalSection = new CriticalSection();

			// Error gets DoNothing as its output, and the other four states get DoCloseOpen. No
			// transition registered below leads into or out of Error.
			RegisterState( (int)RecordingStates.Error, (int)RecordingOutputs.DoNothing );
			RegisterState( (int)RecordingStates.NotRecording, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.Recording, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.WaitForRecordingDone, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.PostRecording, (int)RecordingOutputs.DoCloseOpen );

			// Only startRecording leaves NotRecording, and it raises DoStart. Every other
			// transition keeps the state. closeDone is registered twice here, with DoNothing and
			// with DoSwapTemporaryProject.
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.startRecording, (int)RecordingStates.Recording, DoStart );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.stopRecording, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.writeRecording, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.postRecording, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.postExhausted, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.continueRecording, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.closeDone, (int)RecordingStates.NotRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.NotRecording, (int)RecordingTransitions.closeDone, (int)RecordingStates.NotRecording, DoSwapTemporaryProject );
			
			// While recording, writeRecording stays in Recording and raises DoWrite. postRecording
			// moves to WaitForRecordingDone and stopRecording moves to PostRecording.
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.writeRecording, (int)RecordingStates.Recording, DoWrite );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.postRecording, (int)RecordingStates.WaitForRecordingDone, DoStartPost );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.stopRecording, (int)RecordingStates.PostRecording, DoStop );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.startRecording, (int)RecordingStates.Recording, DoNothing );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.postExhausted, (int)RecordingStates.Recording, DoNothing );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.continueRecording, (int)RecordingStates.Recording, DoNothing );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.closeDone, (int)RecordingStates.Recording, DoNothing );
			RegisterTransition( (int)RecordingStates.Recording, (int)RecordingTransitions.closeDone, (int)RecordingStates.Recording, DoCloseOpen );

			// continueRecording returns to Recording with DoContinue. Writes in this state raise
			// DoWritePost instead of DoWrite. Both postExhausted and stopRecording end in
			// PostRecording with DoStop.
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.continueRecording, (int)RecordingStates.Recording, DoContinue );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.writeRecording, (int)RecordingStates.WaitForRecordingDone, DoWritePost );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.postExhausted, (int)RecordingStates.PostRecording, DoStop );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.stopRecording, (int)RecordingStates.PostRecording, DoStop );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.startRecording, (int)RecordingStates.WaitForRecordingDone, DoNothing );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.postRecording, (int)RecordingStates.WaitForRecordingDone, DoNothing );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.closeDone, (int)RecordingStates.WaitForRecordingDone, DoNothing );
			RegisterTransition( (int)RecordingStates.WaitForRecordingDone, (int)RecordingTransitions.closeDone, (int)RecordingStates.WaitForRecordingDone, DoCloseOpen );

			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.continueRecording, (int)RecordingStates.PostRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.writeRecording, (int)RecordingStates.PostRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.postExhausted, (int)RecordingStates.PostRecording, DoNothing );
			// startRecording resumes recording from PostRecording with DoStart. closeDone,
			// reported after the worker closes a file, leads back to NotRecording with
			// DoCloseDone.
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.startRecording, (int)RecordingStates.Recording, DoStart );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.stopRecording, (int)RecordingStates.PostRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.postRecording, (int)RecordingStates.PostRecording, DoNothing );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.closeDone, (int)RecordingStates.NotRecording, DoCloseDone );
			RegisterTransition( (int)RecordingStates.PostRecording, (int)RecordingTransitions.closeDone, (int)RecordingStates.PostRecording, DoSwapTemporaryProject );

			// Sets the initial state to NotRecording. RecordingControl has no subscriber yet at
			// this point.
			Start( (int)RecordingStates.NotRecording );
		}

		/// <summary>
		/// Holds stateCriticalSection across the transition, so actions and RecordingControl
		/// handlers run inside it, and transitions from different threads run one at a time.
		/// </summary>
		public  void DoTransition( RecordingTransitions transition )
		{
			stateCriticalSection.Enter();

			try
			{
				// count is not a real transition and is dropped without changing the state.
				if( transition == RecordingTransitions.count ) 
					return;
				this.DoTransition( (int)transition );
			}
			finally
			{
				stateCriticalSection.Leave();
			}
		}

		/// <summary>
		/// Each action raises recordingControl without a null check, so a handler must be attached
		/// before any transition that runs an action.
		/// </summary>
		private void DoNothing()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoNothing );
			recordingControl( this, args );
		}

		private void DoStart()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoStart );
			recordingControl( this, args );
		}

		private void DoStop()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoStop );
			recordingControl( this, args );
		}

		private void DoWrite()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoWrite );
			recordingControl( this, args );
		}

		private void DoStartPost()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoStartPost );
			recordingControl( this, args );
		}

		private void DoWritePost()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoWritePost );
			recordingControl( this, args );
		}

		private void DoContinue()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoContinue );
			recordingControl( this, args );
		}

		private void DoCloseDone()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoCloseDone );
			recordingControl( this, args );
		}

		private void DoCloseOpen()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoCloseOpen );
			recordingControl( this, args );
		}

		private void DoSwapTemporaryProject()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoSwapTemporaryProject );
			recordingControl( this, args );
		}

		/// <summary>
		/// Carries the output of the transition that raised the event.
		/// </summary>
		public 	class SoundRecordingTransitionArgs
		:	EventArgs
		{
			public	SoundRecordingTransitionArgs( RecordingOutputs stateOutputs )
			{
				this.stateOutputs = stateOutputs;
			}

			public	RecordingOutputs	stateOutputs;
		}

		/// <summary>
		/// Casts the base class's integer state back to RecordingStates.
		/// </summary>
		public		RecordingStates CurrentState
		{
			get
			{
				return (RecordingStates)base.CurrentState;
			}
		}

		/// <summary>
		/// Backing delegate for RecordingControl, invoked directly by the action methods.
		/// </summary>
		private		RecordingTransitionEventHandler recordingControl;

		public 	delegate void RecordingTransitionEventHandler( Object source, SoundRecordingTransitionArgs args );
		/// <summary>
		/// Add and remove are marked Synchronized, so subscribing and unsubscribing lock on this
		/// instance, separately from stateCriticalSection.
		/// </summary>
		public event RecordingTransitionEventHandler RecordingControl
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				recordingControl += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				recordingControl -= value;
			}
		}

		/// <summary>
		/// Serializes DoTransition calls. The event accessors do not use it.
		/// </summary>
		private CriticalSection stateCriticalSection;
	}
}
