/*
 * Acts as the process-wide broker for remote calls. One RemotingAdmin instance keeps a
 * RemoteChannelAdmin per named channel and one stub table shared by all of them, so a stub
 * registered once can be invoked from any connected peer. Outgoing calls, answers and exception
 * replies are routed by channel name through GetRemoteChannelAdmin to the matching
 * RemoteChannelAdmin, which does the encoding and the waiting. Channel admins report disconnection
 * back through DisconnectEventHandler, which drops the admin and recomputes whether any instrument
 * channel remains, raising the connected or disconnected event to match. ActiveCommunication holds
 * the time of the last send on an instrument channel, and LastActiveCommunication turns that time
 * into an age in seconds.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Communication
{
    /// <summary>
    /// Holds the time of the most recent send on a channel whose UpdateLastCommunicationTime flag
    /// is set; RemoteChannelAdmin.SendImmediate calls HappensRightNow after each such send.
    /// </summary>
    internal class ActiveCommunication
    {
        internal void HappensRightNow()
        {
            last = DateTime.Now;
        }

        internal DateTime Last
        {
            get { return last; }
        }


        /// <summary>
        /// Starts at construction time, so before any send the measured age is the time since the
        /// RemotingAdmin singleton was created.
        /// </summary>
        private DateTime last = DateTime.Now;
    }

    /// <summary>
    /// Process-wide singleton (private constructor, TheAdmin) that owns the channel list and the
    /// stub table; channel lookup, registration and disconnect handling all serialize on the
    /// instance lock.
    /// </summary>
    public class RemotingAdmin
    {
        // all remote peers, which are connected to me
        private ArrayList remoteChannelAdmins;

        // map between remote objects and their stubs
        private Hashtable objectStubMap;

        /// <summary>
        /// Created during type initialization; RemoteChannelAdmin refers back to this instance to
        /// record communication time.
        /// </summary>
        public static readonly RemotingAdmin TheAdmin = new RemotingAdmin();

        /// <summary>
        /// Internal so that RemoteChannelAdmin can update it on sends; read through
        /// LastActiveCommunication.
        /// </summary>
        internal ActiveCommunication activeCommunication =
            new ActiveCommunication();

        /// <summary>
        /// Resolves the channel through GetRemoteChannelAdmin, so an unknown name costs a
        /// one-second retry and then a NoConnectionException rather than a null.
        /// </summary>
        public IFormatter GetFormatter( string channelName )
        {
            return GetRemoteChannelAdmin( channelName ).GetFormatter();
        }

        private RemotingAdmin()
        {
            remoteChannelAdmins = new ArrayList();
            // The same Hashtable reference is handed to every RemoteChannelAdmin, so all channels
            // look up stubs in this one table.
            objectStubMap = new Hashtable();
        }
        ///<summary>
        ///Registriert einen weiteren Kommunikations-Kanal bei
        ///diesem Vermittler
        ///</summary>
        ///<param name="channel">Einzubindender Kommunikationskanal</param>
        public virtual void AddChannel(IChannel channel)
        {
            RemoteChannelAdmin channelAdmin;
            // Parameter pruefen
            if (channel == null)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                   "RemotingAdmin.AddChannel: No channel supplied" + "\r\n");
                throw new ArgumentNullException("channel", "No channel supplied");
            }

            // Lookup, replacement and registration of a same-named channel happen under the
            // instance lock, which lookups, sends and disconnect handling also take, so none of
            // them sees a half-replaced list.
            lock (this)
            {
                // existing channel with this name?
                try
                {
                    // For a new name this lookup finds nothing on either attempt, so adding a
                    // fresh channel always waits the one-second retry and then lands in the catch
                    // below via NoConnectionException; that catch also swallows any failure from
                    // Close.
                    channelAdmin = GetRemoteChannelAdmin(channel.Name);
                    if (channelAdmin != null)
                    {
                        // Unsubscribed before Close so the replaced admin is no longer routed to
                        // DisconnectEventHandler, which would otherwise remove it again and raise
                        // connected or disconnected events for it.
                        channelAdmin.DisconnectEvent -=
                            new EventHandler(DisconnectEventHandler);
                        remoteChannelAdmins.Remove(channelAdmin);
                        channelAdmin.Close();
                        channelAdmin = null;
                    }
                }
                catch
                {
                    // ignore an element's non existence
                }
                // Verwendung des Remoting-Vermittlers fuer den
                // Kommunikations-Kanal aufbauen
                channelAdmin = new RemoteChannelAdmin(channel, objectStubMap);
                // The new admin shares objectStubMap, so stubs registered earlier are immediately
                // callable over it.
                remoteChannelAdmins.Add(channelAdmin);
                channelAdmin.DisconnectEvent +=
                    new EventHandler(DisconnectEventHandler);
                // Only channels flagged as updating the communication time count as instruments;
                // for those the connected event is raised inside the lock, so its handlers run
                // while AddChannel still holds it.
                if (channelAdmin.InstrumentConnected())
                {
                    Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                        channelAdmin.channel.RemoteHostName + ":" +
                        channelAdmin.channel.LocalPort.ToString() +
                        " connected.\r\n");
                    OnInstrumentConnected();
                }
            }
        }

        ///<summary>
        ///Registriert einen Objekt-Stub fuer dieses lokale Objekt bei diesem
        ///Vermittler
        ///</summary>
        ///<param name="objectName">Objektname des lokalen Objektes</param>
        ///<param name="stub">Stub-Objekt fuer das lokale Objekt</param>
        ///<exception cref="ArgumentNullException">Parameter sind null</exception>
        public virtual void RegisterStub(String objectName, IRemotingStub stub)
        {
            // Parameter pruefen
            if (objectName == null)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin RegisterStub: No object name supplied" + "\r\n");
                throw new ArgumentNullException("objectName",
                    "No object name supplied");
            }
            if (objectName.Length == 0)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin RegisterStub: Object name must not be empy" + "\r\n");
                throw new ArgumentException("Object name must not be empy");
            }
            if (stub == null)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin RegisterStub: No stub supplied" + "\r\n");
                throw new ArgumentNullException("stub", "No stub supplied");
            }
            lock (this)
            {
                // Implementation
                lock (objectStubMap)
                {
                    // Hashtable.Add throws ArgumentException for a name that is already
                    // registered, so a stub must be unregistered before another one takes its
                    // name; RemoteChannelAdmin locks the same map when it looks up incoming calls,
                    // so registration cannot race that lookup.
                    objectStubMap.Add(objectName, stub);
                }
            }
        }

        ///<summary>
        ///Entfernt das Stub-Objekt fuer ein zuvor registiertes Objekt
        ///beim dem Vermittler, das Stub-Objekt und das Objektname muessen
        ///zuvor ueber RegisterStub registriert werden
        ///</summary>
        ///<param name="objectName">Objektname des lokalen Objektes</param>
        ///<exception cref="ArgumentNullException">Parameter sind null</exception>
        public virtual void UnregisterStub(String objectName)
        {
            // Parameter pruefen
            if (objectName == null)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin UnregisterStub: No object name supplied" + "\r\n");
                throw new ArgumentNullException("objectName",
                    "No object name supplied");
            }
            if (objectName.Length == 0)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin UnregisterStub: Object name must not be empy" + "\r\n");
                throw new ArgumentException("Object name must not be empy");
            }
            lock (this)
            {
                // Registration entfernen
                lock (objectStubMap)
                {
                    // Removing a name that was never registered does nothing; from then on
                    // incoming calls for the name are answered by RemoteChannelAdmin with an
                    // InvalidOperationException reply.
                    objectStubMap.Remove(objectName);
                }
            }
        }

        /// <summary>
        /// Seconds since the last send on an instrument channel, with fractions; for example, a
        /// last send at 12:00:00.000 read at 12:00:02.500 gives 2.5.
        /// </summary>
        public double LastActiveCommunication
        {
            get
            {
                return DateTime.Now.Subtract(activeCommunication.Last).TotalSeconds;
            }
        }


        /// <summary>
        /// Looks a channel admin up by exact name in up to two passes, sleeping one second before
        /// the second; the sleep happens while the instance lock is held, so other RemotingAdmin
        /// calls wait too. If both passes fail it throws NoConnectionException listing all known
        /// names and the try count, which is always 2 at that point.
        /// </summary>
        private RemoteChannelAdmin GetRemoteChannelAdmin(string channelName)
        {
            RemoteChannelAdmin channel = null;
            int retries = 0;
            lock (this)
            {
                // i can imagine, that this happens during device stop and channel dispose and
                // client thread wants to use channel
                do
                {
                    // Only the second pass sleeps; the first lookup is immediate.
                    if (retries > 0)
                        PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(1000);

                    foreach (RemoteChannelAdmin chtmp in remoteChannelAdmins)
                    {
                        // Takes the first match; AddChannel keeps names unique by replacing an
                        // existing admin of the same name.
                        if (chtmp.Name == channelName)
                        {
                            channel = chtmp;
                            break;
                        }
                    }
                    retries++;
                } while (retries < 2 && channel == null);


                if (channel == null)
                {
                    String existingTcps = "Specified channel does not exist: "
                         + channelName + ". Following exist: \n";
                    foreach (RemoteChannelAdmin ch in remoteChannelAdmins)
                    {
                        existingTcps = existingTcps + ch.Name + "\n";
                    }
                    existingTcps = existingTcps + "Tries: " + retries.ToString();

                    throw new NoConnectionException(existingTcps);
                }
                return channel;
            }
        }

        ///<summary>
        ///Client-Aufruf fuer entfernte Objekte, informiert das entfernte Objekt
        ///ueber den Aufruf dieser Methode eines entfernten Objektes
        ///</summary>
        ///<param name="channelName">Name fuer Channel, welcher die Nachricht 
        ///fuer den entfernten Vermittler ueber ihre Adressierung transportiert</param>
        ///<param name="objectName">Name des entfernten Objektes (muss beim
        ///anderen Vermittler mittels RegisterStub registriert worden sein</param>
        ///<param name="methodName">Name der aufzurufenden Methode am
        ///entfernten Objekt</param>
        ///<param name="argBuffer">Puffer fuer die Argumente und Rueckgabewert
        ///beim Aufruf bzw. der Antwort</param>
        ///<param name="argBufferLength">Laenge der gueltigen Argumente/des
        ///Rueckgabewert im Puffer</param>
        ///<returns>Puffer, die die Argumente/Rueckgaben beinhaltet
        ///(kann groesser sein als <code>argBuffer</code>, dann sind aber keine Argumente/Rueckgaben
        ///oder nach auszen gerichtete Referenzen auf dem gemappten Puffer vorhanden)</returns>
        public virtual byte[] SendCall(String channelName, string objectName,
            string methodName, byte[] argBuffer, int argBufferLength)
        {
            // Lookup and call are separate steps: the instance lock is released after the lookup,
            // and the blocking wait happens inside RemoteChannelAdmin.SendCall under that admin's
            // own lock, so calls on different channels do not block each other.
            RemoteChannelAdmin remoteChannel = GetRemoteChannelAdmin(channelName);
            return remoteChannel.SendCall(objectName, methodName, argBuffer, argBufferLength);
        }



        ///<summary>
        ///Server-Aufruf fuer entfernte Objekte, informiert den aufrufenden
        ///entfernten Vermittler ueber das Ende des Aufrufes des entfernten Objektes
        ///</summary>
        ///<param name="channelName">Name fuer Channel, welcher die Nachricht 
        ///fuer den entfernten Vermittler ueber ihre Adressierung transportiert</param>
        ///<param name="callId">Kennung des Methodenaufrufes</param>
        ///<param name="argBuffer">Puffer fuer die Argumente und Rueckgabewert
        ///beim Aufruf bzw. der Antwort</param>
        ///<param name="argBufferLength">Laenge der gueltigen Argumente/des
        ///Rueckgabewert im Puffer</param>
        protected virtual void SendAnswer(String channelName, int callId,
            byte[] argBuffer, int argBufferLength)
        {
            // Sends a Return message at once without waiting; callId must be the id taken from the
            // incoming Call.
            RemoteChannelAdmin remoteChannel = GetRemoteChannelAdmin(channelName);
            remoteChannel.SendAnswer(callId, argBuffer, argBufferLength);
        }

        ///<summary>
        ///Server-Aufruf fuer entfernte Objekte, informiert den aufrufenden
        ///entfernten Vermittler ueber einen Exception-Abbruch des Aufrufes
        ///des entfernten Objektes
        ///</summary>
        ///<param name="channelName">Name fuer Channel, welcher die Nachricht 
        ///fuer den entfernten Vermittler ueber ihre Adressierung transportiert</param>
        ///<param name="callId">Kennung des Methodenaufrufes</param>
        ///<param name="exc">Aufgetretene Ausnahme, die den Abbruch 
        ///des Methodenaufrufes beim entfernten Objekt verursacht hat</param>
        private void SendException(String channelName, int callId, Exception exc)
        {
            RemoteChannelAdmin remoteChannel = GetRemoteChannelAdmin(channelName);
            remoteChannel.SendException(callId, exc);
        }

        ///<summary>
        ///Handler fuer Beenden der Verbindung zum entfernten Vermittler
        ///</summary>
        ///<param name="sender">Auslesende Quelle</param>
        ///<param name="e">Ereignis</param>
        private void DisconnectEventHandler(object sender, EventArgs e)
        {

            // Wer klingelte denn?
            RemoteChannelAdmin remoteChannel = (RemoteChannelAdmin)sender;
            // Unsubscribing first means each channel admin is processed here only once, even if it
            // raises disconnect again.
            remoteChannel.DisconnectEvent -= new EventHandler(DisconnectEventHandler);
            // Falls ueberhaupt noch einer dieser FakingScl verbunden ist, liefert true
            bool connected = false;

            lock (this)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    remoteChannel.channel.RemoteHostName + ":" +
                    remoteChannel.channel.LocalPort.ToString() +
                    " disconnected.\r\n");


                // After the removal, connected becomes true if any remaining admin is an
                // instrument channel. For example, with two instrument channels, losing one raises
                // the connected event again and losing the last one raises the disconnected event.
                remoteChannelAdmins.Remove(remoteChannel);
                for (int i = remoteChannelAdmins.Count, j = 0; j < i; j++)
                {
                    if (((RemoteChannelAdmin)remoteChannelAdmins[j]).InstrumentConnected())
                        connected = true;
                }
                // raise event if appropriate
                if (connected)
                {
                    OnInstrumentConnected();
                }
                else
                {
                    OnInstrumentDisconnected();
                }
            }
        }


        ///<summary>
        ///Wenn sich die Vermittlungsstelle verbindet
        ///</summary>
        public event EventHandler InstrumentConnectedEvent
        {
            // Synchronized accessors lock on this instance, the same monitor that lock(this) uses
            // in the methods above.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _instrumentConnectedDelegates = (EventHandler)
                    Delegate.Combine(_instrumentConnectedDelegates, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _instrumentConnectedDelegates = (EventHandler)
                    Delegate.Remove(_instrumentConnectedDelegates, value);
            }
        }

        ///<summary>
        ///Wenn sich die Vermittlungsstelle trennt
        ///</summary>
        public event EventHandler InstrumentDisconnectedEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _instrumentDisconnectedDelegates = (EventHandler)
                    Delegate.Combine(_instrumentDisconnectedDelegates, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _instrumentDisconnectedDelegates = (EventHandler)
                    Delegate.Remove(_instrumentDisconnectedDelegates, value);
            }
        }
        /// <summary>
        /// Backing delegates for the two events; the On... methods read them without taking the
        /// lock.
        /// </summary>
        private EventHandler _instrumentConnectedDelegates;
        private EventHandler _instrumentDisconnectedDelegates;

        ///<summary>
        ///Old EventHandler, which is only extended in a derived class
        ///</summary>
        protected virtual void OnInstrumentDisconnected()
        {
            // Handlers run one at a time in invocation-list order on the caller's thread; an
            // exception from one skips the rest and propagates to the caller, for example out of
            // DisconnectEventHandler.
            if (_instrumentDisconnectedDelegates != null)
            {
                Delegate[] eventMethods =
                    _instrumentDisconnectedDelegates.GetInvocationList();
                if (eventMethods != null)
                {
                    foreach (EventHandler eventMethod in eventMethods)
                        eventMethod(this, EventArgs.Empty);
                }
            }
        }

        ///<summary>
        ///Old EventHandler, which is only extended in a derived class
        ///</summary>
        protected virtual void OnInstrumentConnected()
        {
            // Called from AddChannel and DisconnectEventHandler while the instance lock is held,
            // so a handler that calls into RemotingAdmin from another thread blocks until this
            // returns.
            if (_instrumentConnectedDelegates != null)
            {
                Delegate[] eventMethods =
                    _instrumentConnectedDelegates.GetInvocationList();
                if (eventMethods != null)
                {
                    foreach (EventHandler eventMethod in eventMethods)
                        eventMethod(this, EventArgs.Empty);
                }
            }
        }
    }
}
