/*
 * Runs one call per model user of a Model at the same time, each on its own thread, and lets the
 * caller wait for the first answer. Create registers a single static instance. Its constructor
 * builds one unstarted thread per user, all running the same ThreadStart. DoCall starts them and
 * blocks until a thread reports an answer through CallTerminated, or until every call has ended
 * unanswered. Each thread finds its user index with GetIndexOfCurrentThread. AbortCall ends every
 * call and then blocks until null is assigned to SimultaneousCall.
 */
using System;
using System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Simultaneously call all the model users in an APP.Model
	/// </summary>
	internal class ModelUserSimultaneousCall
	{
		/// <summary>
		/// prototype for cancel function delegate
		/// </summary>
		public delegate void CancelCall();
		#region Fields

		/// <summary>
		/// The one registered call, set by Create and cleared only by assigning null to
		/// SimultaneousCall; while it is non-null, Create throws.
		/// </summary>
		private static ModelUserSimultaneousCall modelUserSimultaneousCall;
		
		private Model model;

		private int nbrModelUsers;
		private Thread[] threads;
		/// <summary>
		/// calling[i] stays true while user i's call is outstanding; nbrCallers counts the true
		/// entries, so it is decremented at most once per index.
		/// </summary>
		private bool[] calling;
		private int nbrCallers;
		private CancelCall cancelCall;

		private AutoResetEvent waitCall;
		/// <summary>
		/// Created by AbortCall only while a call is registered; being non-null makes Aborted true
		/// and is what AbortCall blocks on until the SimultaneousCall setter signals it.
		/// </summary>
		private AutoResetEvent waitAbortCall;
		/// <summary>
		/// Stays -1 until the first thread that answers, and keeps that index afterwards, so DoCall
		/// returns -1 when no user answered.
		/// </summary>
		private int indexAnsweredCall;

		private object answerObject;
		private object callObject;

		#endregion

		#region Constructors
		static ModelUserSimultaneousCall()
		{
		}

        private ModelUserSimultaneousCall(Model model, ThreadStart method)
            : this(model, null, method)
        {
        }
		
        /// <summary>
        /// Threads are only created here, one per model user in the same order as model.ModelUsers,
        /// so thread index i always maps to user i; DoCall starts them.
        /// </summary>
        private ModelUserSimultaneousCall(Model model, CancelCall cancel, ThreadStart method)
		{
			this.model = model;

			this.cancelCall = cancel;

			this.nbrModelUsers = this.model.ModelUsers.Count;

			this.threads = new Thread[this.nbrModelUsers];
			this.calling = new bool[this.nbrModelUsers];
			
			for (int i = 0; i < this.nbrModelUsers; i++)
			{
				this.threads[i] = new Thread(method);
				this.threads[i].Name = "Call " + model.ModelUsers[i].Name;
				
				this.calling[i] = true;
			}
			this.nbrCallers = this.nbrModelUsers;

			this.waitCall = new AutoResetEvent(false);
			this.indexAnsweredCall = -1;

			this.answerObject = null;
			this.callObject = null;
		}
		#endregion

		#region Properties
		
		public static ModelUserSimultaneousCall SimultaneousCall
		{
			get
			{
				return ModelUserSimultaneousCall.modelUserSimultaneousCall;
			}
			// Only null is accepted; clearing the instance also signals waitAbortCall, which
			// releases an AbortCall blocked on it.
			set
			{
				if (value != null)
				{
					throw new ArgumentException("ModelUserSimultaneousCall.SimultaneousCall - static property can be set to 'null' only");
				}
				if (ModelUserSimultaneousCall.modelUserSimultaneousCall == null)
				{
					return;
				}

				// Locks the same instance that AbortCall locks with lock(this), so the check of
				// waitAbortCall cannot interleave with AbortCall creating it.
				lock (ModelUserSimultaneousCall.modelUserSimultaneousCall)
				{
					if (ModelUserSimultaneousCall.modelUserSimultaneousCall.waitAbortCall != null)
					{
						ModelUserSimultaneousCall.modelUserSimultaneousCall.waitAbortCall.Set();
					}

					ModelUserSimultaneousCall.modelUserSimultaneousCall = null;
				}
			}
		}

		public bool Aborted
		{
			get
			{
				return (this.waitAbortCall != null);
			}
		}

		public object AnswerObject
		{
			get
			{
				return this.answerObject;
			}
			set
			{
				this.answerObject = value;
			}
		}

		public object CallObject
		{
			get
			{
				return this.callObject;
			}
			set
			{
				this.callObject = value;
			}
		}
		#endregion

		#region Methods

		public static void Create(Model model, ThreadStart method)
		{
            Create(model, null, method);
        }

        public static void Create(Model model, CancelCall cancel, ThreadStart method)
        {
			if (ModelUserSimultaneousCall.modelUserSimultaneousCall != null)
			{
				throw new InvalidOperationException("ModelUserSimultaneousCall.Create - cannot create new 'simultaneous' call - a call is already in progress");
			}

			ModelUserSimultaneousCall.modelUserSimultaneousCall = new ModelUserSimultaneousCall(model, cancel, method);
		}

		/// <summary>
		/// Invokes the optional cancel delegate, marks every call terminated without answer, and,
		/// if a call is still registered, waits until SimultaneousCall is set to null.
		/// </summary>
		public void AbortCall()
		{
			bool wait = false;

			if (this.cancelCall != null)
			{
				this.cancelCall.Invoke();
			}
				
			lock(this)
			{
				// Decided under the lock, so the setter either clears the instance first and no
				// wait happens, or sees the new waitAbortCall and signals it.
				wait = (ModelUserSimultaneousCall.modelUserSimultaneousCall != null);

				if (wait)
				{
					this.waitAbortCall = new AutoResetEvent(false);
				}

				// Marking all indexes brings nbrCallers to 0, which releases DoCall with -1 unless
				// an answer was already recorded.
				for (int i = 0; i < this.nbrModelUsers; i++)
				{
					this.CallTerminated(i, false, null);
				}
			}
			if (wait)
			{
				this.waitAbortCall.WaitOne();
			}
		}

		/// <summary>
		/// Must be called from one of the call threads, since the index found is used directly as
		/// an array index.
		/// </summary>
		public void CallTerminated(bool answered, object answerObject)
		{
			CallTerminated(GetIndexOfCurrentThread(), answered, answerObject);
		}

		public int DoCall()
		{
			// Starting under the lock makes a CallTerminated from an early-started thread wait
			// until every thread has been started.
			lock (this)
			{
				for (int i = 0; i < this.nbrModelUsers; i++)
				{
					this.threads[i].Start();
				}
			}

			// With zero model users no thread could ever set waitCall, so the wait is skipped and
			// the initial -1 is returned.
			if (this.nbrModelUsers > 0)
			{
				this.waitCall.WaitOne();
			}
			
			return this.indexAnsweredCall;
		}

		/// <summary>
		/// Matches the current thread against the stored thread wrappers by reference; returns -1
		/// for any other thread.
		/// </summary>
		public int GetIndexOfCurrentThread()
		{
			Thread thread = Thread.CurrentThread;
			for (int index = 0; index < this.nbrModelUsers; index++)
			{
				if (this.threads[index] == thread)
				{
					return index;
				}
			}

			return -1;
		}

		public bool IsCallActive(int index)
		{
			bool isActive;

			lock (this)
			{
				isActive = this.calling[index];
			}

			return isActive;
		}
			
		/// <summary>
		/// Shared by thread completion and AbortCall; repeated calls for the same index do not
		/// decrement nbrCallers again.
		/// </summary>
		private void CallTerminated(int index, bool answered, object answerObject)
		{
			lock (this)
			{
				if (this.calling[index])
				{
					this.calling[index] = false;
					this.nbrCallers--;
				}
				
				// The first answer wins: for example, if threads 2 and 0 both answer, only index 2
				// and its answer object are kept and waitCall is set once.
				if (answered && (this.indexAnsweredCall < 0))
				{
					this.indexAnsweredCall = index;
					
					this.AnswerObject = answerObject;

					this.waitCall.Set();
				}

				// The last caller ending with no answer also releases DoCall, which then returns
				// -1.
				if ((this.nbrCallers == 0) && (indexAnsweredCall < 0))
				{					
					this.waitCall.Set();
				}
			}
		}
		#endregion
	}
}
