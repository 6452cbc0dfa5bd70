/*
 * Runs queued transfer adapters one at a time on a background thread. Each adapter comes off the
 * head of the queue, its header is sent through the communicator, and the worker waits up to five
 * seconds for an INIT reply. If the reply is accepted, the worker writes fragments while data
 * remains and the link is up, raising the started and completed events. Refused headers get a
 * CANCEL reply. Timeouts put the adapter back at the tail, and other failures do so only while it
 * still has data. Pause and Cancel stop a running transfer between fragments and return it to the
 * queue head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public class TransferWorker
    {
        #region Fields

        private List<IENVDataAdapter> adapters = new List<IENVDataAdapter> ();
        private Action<IENVDataAdapter> transferCompleted;
        private Action<IENVDataAdapter> transferStarted;
        private Thread worker;
        private ICommunicator communicator;
        /// <summary>
        /// Set by Pause and Cancel and cleared by Start; it stops new adapters being taken and ends
        /// a running transfer between fragments.
        /// </summary>
        private bool paused;
        private bool exit;
        /// <summary>
        /// True while a worker thread exists, so Start never spawns a second one.
        /// </summary>
        private bool running;
        /// <summary>
        /// True only while Transfer is writing fragments; Cancel waits for it to clear.
        /// </summary>
        private bool active;
        private IENVDataAdapter currentAdapter;

        #endregion

        #region Events

        public event Action<IENVDataAdapter> TransferCompleted
        {
            add { transferCompleted += value; }
            remove { transferCompleted -= value; }
        }

        public event Action<IENVDataAdapter> TransferStarted
        {
            add { transferStarted += value; }
            remove { transferStarted -= value; }
        }

        #endregion

        #region Methods

        public TransferWorker (ICommunicator communicator)
        {
            this.communicator = communicator;
        }

        public void AddAdapter (IENVDataAdapter adapter) 
        {
            if (adapter == null) {
                throw new ArgumentNullException("adapter");
            }

            lock (adapters) {
                adapters.Add(adapter);
            }
        }

        public void Pause ()
        {
            paused = true;
        }

        public bool Active {
            get { return active; }
        }

		public void Stop()
		{
			exit = true;
			// Gives the thread 350 ms to leave its loop before aborting it; DoWork's finally then
			// closes any adapter still in hand.
			if (worker != null && !worker.Join(350))
				worker.Abort();
		}

        internal List<IENVDataAdapter> Adapters {
            get { return adapters; }
        }

        /// <summary>
        /// Also serves as resume: it clears the pause flag even when the thread is already running.
        /// </summary>
        public void Start ()
        {
            paused = false;

            if (!running) {
                running = true;
                worker = new Thread(DoWork);
                worker.Name = "TransferWorker Thread";
                worker.Start();
            }
        }

        private void DoWork ()
        {
            try {
                Work();
            }
            catch (ThreadAbortException) {
            }
            catch (Exception) {
            }
            finally {
                if (currentAdapter != null)
                    currentAdapter.Close();
                currentAdapter = null;
                // Cleared on every exit, so a later Start spawns a new thread.
                running = false;
            }
        }

        private void Work ()
        {
            running = true;

            while (!exit) {
                // Checked without the lock so an idle worker sleeps cheaply, then checked again
                // under the lock because Pause or Clear may act in between.
                if (paused || adapters.Count < 1) {
                    Thread.Sleep(250);
                    continue;
                }

                lock (adapters) {
                    if (paused || adapters.Count < 1)
                        continue;
                    currentAdapter = adapters.First();
                    adapters.RemoveAt(0);
                }

                try {
                    // The header is sent and the reply awaited up to 5000 ms; only an INIT reply
                    // that OnInit accepts starts the transfer.
                    Message m = communicator.GetResponse(currentAdapter.GetHeader(), 5000);
                    bool tres = false;
                    if (m.MessageType == MessageTypes.INIT) {
                        tres = currentAdapter.OnInit(m.DeserializeData<InitTransferMessage>());

                        if (tres) {
                            Transfer(currentAdapter);
                            currentAdapter = null;
                            continue;
                        }
                    }

                    // Any other reply, or a refusal by OnInit, is answered with CANCEL carrying
                    // the adapter ID, and the adapter is then closed.
                    if (!tres) {
                        Message cancelRes = Message.GenerateResponse(m, MessageTypes.CANCEL, currentAdapter.AdapterID.ToByteArray());

                        if (communicator.IsConnected)
                            communicator.WriteMessage(cancelRes);
                    }

                    try {
                        currentAdapter.Close();
                    }
                    catch {
                    }
                }
                catch (TimeoutException) {
                    // A timed-out adapter goes to the tail, so other adapters get a turn before it
                    // is offered again.
                    lock (adapters) {
                        adapters.Add(currentAdapter); // re-queue if it timed out
                    }
                }
                catch (Exception) {
                    // Other failures requeue the adapter only if it still has data; otherwise it
                    // is dropped.
                    if (currentAdapter != null && currentAdapter.HasData) {
                        lock (adapters) {
                            adapters.Add(currentAdapter);
                        }
                    }
                }
                active = false;
                currentAdapter = null;
            }

            running = false;
        }

        /// <summary>
        /// Closes and drops every queued adapter; the one being transferred is not in the list and
        /// is left alone.
        /// </summary>
        public void Clear ()
        {
            lock (adapters) {
                foreach (IENVDataAdapter adapter in adapters) {
                    try {
                        adapter.Close();
                    }
                    catch {
                    }
                }

                adapters.Clear();
            }
        }

        private bool IsCurrent (Guid adapterID)
        {
            lock (adapters) {
                return currentAdapter != null && currentAdapter.AdapterID == adapterID;
            }
        }

        /// <summary>
        /// Removes a queued adapter by ID. It pauses the worker and waits until no transfer is
        /// active and the adapter is not current. A transfer it interrupts ends on the pause path
        /// and sits at the queue head, where the search below finds it. Start then resumes the
        /// worker, even if it was paused beforehand.
        /// </summary>
        public void Cancel (Guid adapterID)
        {
            paused = true;

            while (active || IsCurrent(adapterID))
                Thread.Sleep(10);

            int remIndex = -1;

            lock (adapters) {
                for (int i = 0; i < adapters.Count; i++) {
                    if (adapters[i].AdapterID == adapterID) {
                        remIndex = i;
                        break;
                    }
                }

                if (remIndex != -1)
                    adapters.RemoveAt(remIndex);
            }

            Start();
        }

        /// <summary>
        /// Writes fragments until paused, stopped, out of data or disconnected.
        /// </summary>
        private void Transfer (IENVDataAdapter adapter)
        {
            active = true;
            OnTransferStarted(adapter);

            while (
                !paused &&
                !exit &&
                 adapter.HasData &&
                communicator.IsConnected) {
                communicator.WriteMessage(
                    adapter.GetFragment(adapter.NextFragmentID)
                );
            }

            // A pause with data left closes the adapter and puts it back at the head, so its
            // header is offered first when work resumes. Any other ending, including a disconnect
            // or Stop, counts as completed.
            if (paused && adapter.HasData) {
                lock (adapters) {
                    adapter.Close();
                    adapters.Insert(0, adapter);
                }
            }
            else {
                OnTransferCompleted(adapter);
                try { adapter.Close(); }
                catch { }
            }

            active = false;
        }

        private void OnTransferStarted (IENVDataAdapter adapter)
        {
            if (transferStarted != null)
                transferStarted(adapter);
        }

        private void OnTransferCompleted (IENVDataAdapter adapter)
        {
            if (transferCompleted != null)
                transferCompleted(adapter);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Counts only queued adapters, not the one in transfer, and reads without the lock.
        /// </summary>
        public int QueueSize {
            get { return adapters.Count; }
        }

        #endregion
    }
}
