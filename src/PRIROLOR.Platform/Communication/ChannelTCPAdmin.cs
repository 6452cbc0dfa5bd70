using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.Platform.Communication
{
    ///<summary>
    ///Abhoeren der Schnittstelle nach eintreffenden Verbindungen
    ///</summary>
    public class ChannelTcpAdmin
    {
        ///<summary>Delegatentyp</summary>
        public delegate void AcceptDelegate(object sender, ChannelAdminAcceptEventArgs e);

        private AcceptDelegate _acceptDelegates;

        private EventHandler _startListenDelegates;
        private EventHandler _stopListenDelegates;
        ///<summary>
        ///Listener für eintreffende Verbindungen
        ///</summary>
        private TcpListener listener;
        ///<summary>
        ///Thread für Listen als Background-Thread
        ///</summary>
        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread listenThread;
        ///<summary>
        ///Anzuhörender Port
        ///</summary>
        private int listenPort;
        ///<summary>
        ///Wer darf sich mit IP verbinden?
        ///</summary>
        private bool fixedIP;

        public event AcceptDelegate AcceptEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _acceptDelegates += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _acceptDelegates -= value;
            }
        }

        public event EventHandler StartListenEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _startListenDelegates += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _startListenDelegates -= value;
            }
        }

        public event EventHandler StopListenEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _stopListenDelegates += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _stopListenDelegates -= value;
            }
        }

        ///<summary>
        ///Venvaltungsinformation
        ///</summary>
        /// <returns>true, when Listen is started</returns>
        public virtual bool Listening
        {
            get { return listenThread != null; }
        }

        ///<summary>
        ///Anzuhörender Port 
        ///</summary>
        /// <value>Port to listen the RemotingAdmin</value>
        /// <returns>Port, which is wait for communicatoin</returns>
        public virtual int ListenPort
        {
            get { return listenPort; }
        }

        ///<summary>
        ///Startet den Hintergrund-Thread zum Abhoeren von Verbindungen
        ///</summary>
        ///<exception cref="InvalidOperationException">ListenThread-Prozedur
        ///schon einmal gestartet</exception>
        public virtual void StartListen()
        {
            // Listemn can be disabled
            string listener = System.Configuration.ConfigurationManager.AppSettings["CERemotingListener"];
            if( listener != null && listener.ToLower() == "no" )
                return;
            if (listenThread != null)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "ChannelTcpAdmin: Listening for TCP/IP connects can only be started once"
                    + "\r\n");
                throw new InvalidOperationException(
                    "Listening for TCP/IP connects can only be started once");
            }
            listenThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(
                new System.Threading.ThreadStart(ListenThreadProcedure));
            listenThread.Name = "CERemoting.ChannelTCPAdmin.ListenThreadProcedure port: " + listenPort;
            // bei Failure sollte die Anwendung hochfahren können,
            // IsBackground senden Notify in 2.0 nur bei Failure 
            //   > 1.1 wird versucht weiterzulaufen, um zu senden...
            // 2.0 Failures in Worker senden Failure, Worker dürfen aber nicht Background sein
            //       (die werden eh als Background vom CLI deklariert)
            listenThread.Start();
            OnStartListen();
            // es geht sofort ohne Warten auf die Verbindungen weiter
        }

        ///<summary>
        ///Beendet den Hintergrund-Thread zum Abhoeren von Verbindungen
        ///</summary>
        public virtual void StopListen()
        {
            if (listenThread == null)
                return;

            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            listenThread = null;
            OnStopListen();
            ChannelTcp[] channels;
            lock (channelTcps)
            {
                channels = channelTcps.ToArray();
                channelTcps.Clear();
            }
            foreach (ChannelTcp ch in channels)
            {
                if (ch != null)
                    ch.Dispose();
            }
        }

        private List<ChannelTcp> channelTcps = new List<ChannelTcp>();
        ///<summary>
        ///Konstruktor, der den TCP-Port angibt, auf dem Verbindungsanfragen
        ///entgegengenommen werden sollen
        ///</summary>
        public ChannelTcpAdmin(int port, bool fixedIP)
        {
            this.listenPort = port;
            this.fixedIP = fixedIP;
        }

        ///<summary>
        ///Hintergrund-Thread zum Abhoeren von Verbindungen
        ///</summary>
        private void ListenThreadProcedure()
        {
            // Verwendung des Listeners
            listener = new TcpListener(IPAddress.Any, listenPort);
            listener.Start();
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    IFormatter formatter = new BinaryFormatter();
                    ChannelTcp chTcp = new ChannelTcp(this, socket, formatter, fixedIP);
                    lock (channelTcps)
                        channelTcps.Add(chTcp);
                    chTcp.DisconnectEvent += new EventHandler(ch_DisconnectEvent);
                }
            }
            catch (Exception e)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "ListenThreadProcedure: " + e.Message + "\r\n");
            }
        }

        private void ch_DisconnectEvent(object sender, EventArgs e)
        {
            try
            {
                ChannelTcp ch = (ChannelTcp)sender;
                bool removed;
                lock (channelTcps)
                    removed = channelTcps.Remove(ch);
                if (removed)
                    ch.Dispose ();
            }
            catch
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "ChannelTcp ch_DisconnectEvent" + "\r\n");
            }
        }

        ///<summary>
        ///Interne Funktion fuer Delegierung der Accept-Notification
        ///</summary>
        protected internal virtual void OnAccept(ChannelTcp channel)
        {
            if (_acceptDelegates != null)
                _acceptDelegates(this, new ChannelAdminAcceptEventArgs(channel));
        }

        ///<summary>
        ///Interne Funktion fuer Delegierung der StartListen-Notification
        ///</summary>
        protected virtual void OnStartListen()
        {
            if (_startListenDelegates != null)
                _startListenDelegates(this, EventArgs.Empty);
        }

        ///<summary>
        ///Interne Funktion fuer Delegierung der StopListen-Notification
        ///</summary>
        protected virtual void OnStopListen()
        {
            if (_stopListenDelegates != null)
                _stopListenDelegates(this, EventArgs.Empty);
        }
    }

    public class ChannelMessageEventArgs : EventArgs
    {
        private byte[] message;
        public byte[] Message
        {
            get { return message; }
        }

        public ChannelMessageEventArgs(byte[] message)
        {
            this.message = message;
        }
    }

    [Serializable]
    ///<summary>
    ///Thrown, when there is no communication between the remote
    ///objects
    ///</summary>
    public class NoConnectionException : Exception
    {
        ///<summary>Simple Ctor</summary>
        public NoConnectionException() : base() { }

        ///<summary>Ctor</summary>
        ///<param name="message">Message</param>
        public NoConnectionException(string message) : base(message) { }
        ///<summary>Ctor</summary>
        ///<param name="message">Message</param>
        ///<param name="innerException">Inner exception</param>
        public NoConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

}
