using System;
using PRIROLOR.Platform.Utility.StateMachine;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Tracks the sound recording lifecycle; each transition raises RecordingControl with the
	/// output that tells the listener which action to take.
	/// </summary>
	public 	class SoundRecordingStateMachine: StateMachine
	{
		/// <summary>
		/// The base is sized for five states, matching the five RegisterState calls below; adding a
		/// state needs this count raised.
		/// </summary>
		public 	SoundRecordingStateMachine() : base( 5 )
		{
			stateCriticalSection = new CriticalSection();

			// Every state except readyToOpen is registered with DoCloseOpen as its output;
			// readyToOpen gets no transitions here, so it cannot be reached from closed.
			RegisterState( (int)RecordingStates.readyToOpen, (int)RecordingOutputs.DoNothing );
			RegisterState( (int)RecordingStates.closed, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.openWriting, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.closeWriting, (int)RecordingOutputs.DoCloseOpen );
			RegisterState( (int)RecordingStates.openOnHold, (int)RecordingOutputs.DoCloseOpen );

			// Each state registers a transition for every input so no input is left unhandled;
			// inputs that do not apply map back to the same state with DoNothing.
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.start, (int)RecordingStates.openWriting, DoStart );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.stop, (int)RecordingStates.closed, DoNothing );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.write, (int)RecordingStates.closed, DoNothing );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.startPost, (int)RecordingStates.closed, DoNothing );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.stopPost, (int)RecordingStates.closed, DoNothing );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.doContinue, (int)RecordingStates.closed, DoNothing );
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.closeDone, (int)RecordingStates.closed, DoNothing );
			// In closed and openOnHold a closeOpen request swaps the temporary project instead of
			// closing and reopening a file, because no file is being written.
			RegisterTransition( (int)RecordingStates.closed, (int)RecordingTransitions.closeOpen, (int)RecordingStates.closed, DoSwapTemporaryProject );
			
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.write, (int)RecordingStates.openWriting, DoWrite );
			// startPost moves to closeWriting; later writes there are routed to DoWritePost rather
			// than DoWrite.
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.startPost, (int)RecordingStates.closeWriting, DoStartPost );
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.stop, (int)RecordingStates.openOnHold, DoStop );
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.start, (int)RecordingStates.openWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.stopPost, (int)RecordingStates.openWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.doContinue, (int)RecordingStates.openWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.closeDone, (int)RecordingStates.openWriting, DoNothing );
			// closeOpen while writing keeps the state but asks the listener to close the current
			// file and open a new one.
			RegisterTransition( (int)RecordingStates.openWriting, (int)RecordingTransitions.closeOpen, (int)RecordingStates.openWriting, DoCloseOpen );

			// doContinue returns from post writing to normal writing.
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.doContinue, (int)RecordingStates.openWriting, DoContinue );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.write, (int)RecordingStates.closeWriting, DoWritePost );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.stopPost, (int)RecordingStates.openOnHold, DoStop );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.stop, (int)RecordingStates.openOnHold, DoStop );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.start, (int)RecordingStates.closeWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.startPost, (int)RecordingStates.closeWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.closeDone, (int)RecordingStates.closeWriting, DoNothing );
			RegisterTransition( (int)RecordingStates.closeWriting, (int)RecordingTransitions.closeOpen, (int)RecordingStates.closeWriting, DoCloseOpen );

			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.doContinue, (int)RecordingStates.openOnHold, DoNothing );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.write, (int)RecordingStates.openOnHold, DoNothing );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.stopPost, (int)RecordingStates.openOnHold, DoNothing );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.start, (int)RecordingStates.openWriting, DoStart );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.stop, (int)RecordingStates.openOnHold, DoNothing );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.startPost, (int)RecordingStates.openOnHold, DoNothing );
			// Only openOnHold leaves to closed, and only on closeDone, so a stop must come before
			// the file is reported closed.
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.closeDone, (int)RecordingStates.closed, DoCloseDone );
			RegisterTransition( (int)RecordingStates.openOnHold, (int)RecordingTransitions.closeOpen, (int)RecordingStates.openOnHold, DoSwapTemporaryProject );

			// The machine starts in closed, waiting for a start.
			Start( (int)RecordingStates.closed );
		}

		/// <summary>
		/// Serialises transitions from several threads so the state and the raised output always
		/// match.
		/// </summary>
		public  void DoTransition( RecordingTransitions transition )
		{
			stateCriticalSection.Enter();

			try
			{
				// count is the enum size, not a transition, and is ignored.
				if( transition == RecordingTransitions.count ) 
					return;
				this.DoTransition( (int)transition );
			}
			finally
			{
				stateCriticalSection.Leave();
			}
		}

		private void DoNothing()
		{
			SoundRecordingTransitionArgs args = new SoundRecordingTransitionArgs( RecordingOutputs.DoNothing );
			// Every handler raises the event directly, so at least one RecordingControl subscriber
			// must be attached before the first transition that fires.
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

		public 	class SoundRecordingTransitionArgs
		:	EventArgs
		{
			public	SoundRecordingTransitionArgs( RecordingOutputs stateOutputs )
			{
				this.stateOutputs = stateOutputs;
			}

			public	RecordingOutputs	stateOutputs;
		}

		public		RecordingStates CurrentState
		{
			get
			{
				return (RecordingStates)base.CurrentState;
			}
		}

		private		RecordingTransitionEventHandler recordingControl;

		public 	delegate void RecordingTransitionEventHandler( Object source, SoundRecordingTransitionArgs args );
		public event RecordingTransitionEventHandler RecordingControl
		{
			// Synchronized accessors keep subscribe and unsubscribe from racing on the delegate
			// field.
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

		private CriticalSection stateCriticalSection;
	}
}
