/*
 * Contract for one message connection to a remote endpoint. It is started on a socket, writes
 * messages, and passes incoming ones to subscribed receivers. It also runs queued transfer
 * adapters and reports disconnects and transfer starts and ends through events. GetResponse gives
 * request and reply exchanges with a timeout, and the counters and pause/resume calls expose and
 * control the transfer workers.
 */
using System;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public enum DisconnectReason
    {
        ReadError = 0,
        WriteError = 1,
        Disconnected = 2,
        Unknown = 3
    }

    /// <summary>
    /// Raised with the communicator that lost its link and a DisconnectReason.
    /// </summary>
    public delegate void DisconnectedHandler (ICommunicator communicator, DisconnectReason reason);

    public interface ICommunicator
    {
        event DisconnectedHandler               Disconnected;
        event TransferStartedHandler            TransferStarted;
        event TransferCompleteHandler           TransferComplete;

        void                                    Disconnect              ();
        bool                                    IsConnected             { get; }
        void                                    ClearTransfers          ();
        void                                    WriteMessage            (Message m);
        void                                    Subscribe               (ushort messageType, IDataReceiver receiver);
        void                                    Subscribe               (IDataReceiver receiver);
        void                                    QueueAdapter            (IENVDataAdapter adapter);
        /// <summary>
        /// TransferWorker calls this with a transfer header and requeues the adapter when it throws
        /// TimeoutException.
        /// </summary>
        Message                                 GetResponse             (Message to, int millisecondTimeout);
        System.Net.IPEndPoint                   RemoteEndpoint          { get; }
        Guid                                    LocalEndpointID         { get; set; }
        Guid                                    RemoteEndpointID        { get; }
        void                                    Start                   (System.Net.Sockets.Socket sock);

        int                                     QueueLength             { get; }
        int                                     RunningTransfers        { get; }
        int                                     MaxRunningTransfers     { get; }

        void                                    PauseWorkers            ();
        void                                    ResumeWorkers           ();

        DebugInfo                               Info                    { get; }
    }
}
