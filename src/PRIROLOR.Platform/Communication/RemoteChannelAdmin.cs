/*
 * Runs the remote-call protocol over one IChannel: every message starts with a one-byte
 * RemotingMessageType, followed by fields written with the channel's formatter. SendCall encodes a
 * Call with a fresh call id, sends it and blocks on answerEvent until the receive handler stores
 * the matching Return or Exception in answerMessage, or until a disconnect sets connectionClosed.
 * Incoming Calls are dispatched to the stub found in the shared stub table and answered with
 * SendAnswer or SendException. The instance lock serializes outgoing calls, while replies take
 * only sendLock, so they can still go out while a call on this admin is waiting.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.Win32;
using System.Runtime.Serialization;
using System.IO;

namespace PRIROLOR.Platform.Communication
{
    ///<summary>
    ///Verwaltet eine einzelne entfernte Verbindung
    ///</summary>
    public class RemoteChannelAdmin
    {
        // tats. verw Kanal
        // Map der entfernten Objektstubs fuer lokale Objekte (von aussen registriert) 
        private String name;
        /// <summary>
        /// Counter of outgoing calls, pre-incremented in SendCall so the first id is 1; the receive
        /// handler asserts that replies carry the current value.
        /// </summary>
        private int callId;
        public IChannel channel;
        /// <summary>
        /// The same Hashtable instance as RemotingAdmin's, so registrations made there are seen
        /// here.
        /// </summary>
        private Hashtable objectStubMap;
        /// <summary>
        /// Auto-reset: one Set releases exactly one waiting SendWait and then clears; a Set with no
        /// waiter stays pending until the next WaitOne.
        /// </summary>
        private AutoResetEvent answerEvent;
        /// <summary>
        /// The last Return or Exception message received; it is written on the receive thread and
        /// read by SendWait after the event is signaled.
        /// </summary>
        private byte[] answerMessage;
        /// <summary>
        /// Set once by the disconnect handler and never cleared, so every later SendWait fails with
        /// NoConnectionException.
        /// </summary>
        private bool connectionClosed;
        /// <summary>
        /// Guards the socket write and the encoding of replies; it is separate from the instance
        /// lock, which is held across a whole call and its wait.
        /// </summary>
        private readonly object sendLock = new object();

        ///<summary>Favtory</summary>
        public IFormatter GetFormatter()
        {
            // All encoding and decoding in this class goes through this same formatter.
            return channel.Formatter;
        }

        ///<summary>
        ///Initialisiert den remoteChannelAdmin mit dem aktuellen Kanal und Namen des
        ///des verknuepften Channelverwalters.
        ///</summary>
        ///<param name="channel">Verknuepfter Channelverwalter</param>
        ///<param name="objectStubMap">Map fuer zu aufrufende lokale Objekte</param>
        public RemoteChannelAdmin(IChannel channel, Hashtable objectStubMap)
        {
            this.channel = channel;
            this.name = channel.Name;
            this.objectStubMap = objectStubMap;

            // fehlende Loeschung nachholen. 
            connectionClosed = false;
            // Subscribes to both channel events; the handlers are removed again only when the
            // channel disconnects.
            channel.MessageReceivedEvent +=
                new ChannelMessageDelegate(MessageReceivedEventHandler);
            channel.DisconnectEvent +=
                new EventHandler(DisconnectEventHandler);
            answerEvent = new AutoResetEvent(false);
        }


        /// <summary>
        /// Invokes subscribers one at a time; RemotingAdmin subscribes here to drop this admin and
        /// recompute its instrument state.
        /// </summary>
        protected virtual void OnDisconnect()
        {
            if (_disconnectDelegates != null)
            {
                Delegate[] eventMethods =
                    _disconnectDelegates.GetInvocationList();
                if (eventMethods != null)
                {
                    foreach (EventHandler eventMethod in eventMethods)
                        eventMethod(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler DisconnectEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _disconnectDelegates = (EventHandler)
                    Delegate.Combine(_disconnectDelegates, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _disconnectDelegates = (EventHandler)
                    Delegate.Remove(_disconnectDelegates, value);
            }
        }

        private EventHandler _disconnectDelegates;


        /// <summary>
        /// Order matters: connectionClosed is set before answerEvent is signaled, so a SendWait
        /// woken by this Set sees the flag and throws NoConnectionException instead of reading
        /// answerMessage.
        /// </summary>
        private void DisconnectEventHandler(object sender, EventArgs e)
        {
            // notify all waiting 
            connectionClosed = true;
            answerEvent.Set();

            // Detaching from the channel stops further messages from being dispatched to this
            // admin once it counts as closed.
            channel.MessageReceivedEvent -= new ChannelMessageDelegate(MessageReceivedEventHandler);
            channel.DisconnectEvent -= new EventHandler(DisconnectEventHandler);

            OnDisconnect();
        }


        ///<summary>
        ///Ankunfts-Handler der Netzwerk-Pakete
        ///</summary>
        ///<param name="sender">Empfangender Netzwerk-Kanal</param>
        ///<param name="e">Ereignis</param>
        private void MessageReceivedEventHandler(object sender,
            ChannelMessageEventArgs e)
        {
            // Runs on whatever thread the channel raises messages on; an empty buffer has no type
            // byte and makes this handler throw back into that channel.
            byte[] buffer = e.Message;
            if (buffer.Length == 0)
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin.MessageReceivedEventHandler: Incomplete message received - no message type found" + "\r\n");
                throw new InvalidOperationException(
                    "Incomplete message received - no message type found");
            }
            int bufferIndex = 0;
            // The first byte selects the layout of the rest; each Read advances bufferIndex, so
            // fields must be read in the order they were written.
            RemotingMessageType messageType =
                (RemotingMessageType)buffer[bufferIndex++];
            IFormatter formatter = channel.Formatter;
            switch (messageType)
            {
                case RemotingMessageType.Call:
                    // Call layout, as written by SendCall: call id, object name, method name,
                    // argument buffer.
                    int callId = formatter.ReadInt(buffer, ref bufferIndex);
                    String objectName = formatter.ReadString(buffer,
                        ref bufferIndex);
                    String methodName = formatter.ReadString(buffer,
                        ref bufferIndex);
                    byte[] argBuffer = formatter.ReadBuffer(buffer, ref bufferIndex);
                    IRemotingStub objStub;
                    // Schreibzugriff auf Map mit entfernten Objekten von
                    // anderem Thread waehrend Zugriff ist unwahrscheinlich
                    lock (objectStubMap)
                    {
                        // For a missing name the Hashtable indexer yields null, which becomes an
                        // exception reply rather than a local throw.
                        objStub = (IRemotingStub)objectStubMap[objectName];
                    }
                    if (objStub == null)
                    {
                        SendException(callId, new InvalidOperationException(
                            "Stub object: " + objectName + " not found for incoming call"));
                        // Fehlerrueckmeldung fertig
                        return;
                    }
                    // Aufruf einschliesslich Rueckgabe abwickeln
                    byte[] answerBuffer = null;
                    // The stub fills answerBuffer and answerLength by ref; SendAnswer replaces a
                    // null answerBuffer with an empty one.
                    int answerLength = 0;
                    try
                    {
                        objStub.Invoke(methodName, argBuffer, formatter, ref answerBuffer,
                            ref answerLength);
                    }
                    catch (Exception exc)
                    {
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                                "RemotingAdmin.MessageReceivedEventHandler: objStub.Invoke failed " +
                                methodName.ToString() + answerLength.ToString() + "\r\n");
                        // A failing stub is reported to the caller as an Exception message with
                        // the same call id; the caller's SendWait rebuilds the exception by type
                        // name.
                        SendException(callId, exc);
                        break;
                    }
                    // Aufruf hat geklappt
                    SendAnswer(callId, answerBuffer, answerLength);
                    break;
                case RemotingMessageType.Return:
                    // Die Methode des ChannelTcp dispatcht den Aufruf und kehrt
                    // als Thread zurueck !
                    int answerCallId = formatter.ReadInt(buffer, ref bufferIndex);
                    // A reply is checked against the single current id rather than looked up,
                    // because SendCall holds the instance lock through its wait, so at most one
                    // call per admin is outstanding.
                    Debug.Assert(answerCallId == this.callId,
                        "Call id: " + answerCallId + " of answer message does not match expected call id: "
                                       + this.callId + " (#1)");
                    // The whole buffer, type byte included, is handed to SendWait, which decodes
                    // it again from index 0.
                    answerMessage = buffer;
                    answerEvent.Set();
                    break;
                case RemotingMessageType.Exception:
                    // Die Methode des ChannelTcp dispatcht den Aufruf und kehrt
                    // als Thread zurueck !
                    int exceptionCallId = formatter.ReadInt(buffer, ref bufferIndex);
                    Debug.Assert(exceptionCallId == this.callId,
                        "Call id: " + exceptionCallId + " of answer message does not match expected call id: "
                                       + this.callId + " (#2)");
                    answerMessage = buffer;
                    answerEvent.Set();
                    break;
                default:
                    // Any other type byte is logged and thrown on the receiving thread; no reply
                    // is sent.
                    Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                        "RemotingAdmin internal error - unexpected message type: " + messageType +
                        " received in SendCall" + "\r\n");
                    throw new InvalidOperationException("Internal error - unexpected message type: "
                        + messageType + " received in SendCall");
            }
        }


        ///<summary>
        ///Client-Aufruf fuer entfernte Objekte, informiert das entfernte Objekt
        ///ueber den Aufruf dieser Methode eines entfernten Objektes
        ///</summary>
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
        public virtual byte[] SendCall(String objectName, string methodName,
            byte[] argBuffer, int argBufferLength)
        {
            byte[] buffer;
            //don't know a serialized object has a fixed length, we allocate
            //here a maximum amount of bytes for the request message 
            lock (this)
            {
                // Starts with 128 bytes; the buffer is passed by ref, so the formatter writes can
                // swap in a different array, and bufferIndex ends at the encoded length.
                buffer = new byte[128];
                int bufferIndex = 0;
                // zum Zwecke der Verifikation der
                // Antwort interner Aufruf-Zaehlwert mitfuehren
                buffer[bufferIndex++] = (byte)RemotingMessageType.Call;
                IFormatter formatter = channel.Formatter;
                // Pre-increment: the first call on an admin sends id 1, the next sends 2; the
                // receive handler compares replies against this value.
                formatter.WriteInt(++callId, ref buffer, ref bufferIndex);
                formatter.WriteString(objectName, ref buffer, ref bufferIndex);
                formatter.WriteString(methodName, ref buffer, ref bufferIndex);
                // A null argument array is sent as an empty buffer of length 0.
                if (argBuffer == null)
                {
                    argBuffer = new byte[0];
                    argBufferLength = 0;
                }
                formatter.WriteBuffer(ref buffer, ref bufferIndex, argBuffer, argBufferLength);
                // man muss auf ein answer-Objekt warten
                
                buffer = SendWait(buffer, bufferIndex);
                // Antwort des entfernten Partners auspacken
                byte[] returnBuffer = null;
                bufferIndex = 0;
                // SendWait has already thrown for Exception replies, disconnects and empty
                // answers, so what arrives here is normally a Return message.
                if (buffer.Length == 0)
                {
                    Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                        "RemotingAdmin.SendCall: Incomplete message received - no message type found" + "\r\n");
                    throw new InvalidOperationException(
                        "Incomplete message received - no message type found");
                }
                RemotingMessageType messageType =
                    (RemotingMessageType)buffer[bufferIndex++];
                switch (messageType)
                {
                    case RemotingMessageType.Return:
                        // Return layout, as written by SendAnswer: call id, then the result
                        // buffer, which becomes SendCall's return value.
                        int returnCallId = formatter.ReadInt(buffer, ref bufferIndex);
                        //fehlende Puffer-Rueckschreibung nachholen
                        returnBuffer = formatter.ReadBuffer(buffer, ref bufferIndex);
                        break;
                    case RemotingMessageType.Exception:
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                                                "RemotingAdmin.SendCall: Exception answer message not implemented - yet !?" + "\r\n");

                        throw new NotImplementedException(
                            "Exception answer message not implemented - yet !?");
                    default:
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                            "RemotingAdmin.SendCall: Internal error - unexpected message type received in SendCal" + "\r\n");
                        throw new InvalidOperationException("Internal error - unexpected message type received in SendCall");
                }
                return returnBuffer;
            }
        }



        ///<summary>
        ///Server-Aufruf fuer entfernte Objekte, informiert den entfernten Vermittler
        ///ueber das Ende des Aufrufes des eines Objektes (Kommt asynchron im
        ///anderen Vermittler an, v.a. weil ein anderer Kanal fuer dieses Mitteilung
        ///verwendet werden kann
        ///</summary>
        ///<param name="callId">Kennung des aufgerufenen Aufrufes, muss aus Aufruf
        ///uebernommen worden sein!</param>
        ///<param name="argBuffer">Puffer fuer die Rueckgabewert als Antwort</param>
        ///<param name="argBufferLength">Laenge des gueltigen Rueckgabewert im Puffer</param>
        public virtual void SendAnswer(int callId, byte[] argBuffer, int argBufferLength)
        {
            byte[] buffer;
            //for the Answer its better to attempt to try to allocate a fixed size 
            //of bytes, we never know how long a serialized object will be. 
            lock (sendLock)
            {
                // Return layout: type byte, the caller's call id, result buffer; a null result is
                // sent as an empty buffer.
                buffer = new byte[128];
                int bufferIndex = 0;
                buffer[bufferIndex++] = (byte)RemotingMessageType.Return;
                IFormatter formatter = channel.Formatter;
                formatter.WriteInt(callId, ref buffer, ref bufferIndex);
                if (argBuffer == null)
                {
                    argBuffer = new byte[0];
                    argBufferLength = 0;
                }
                formatter.WriteBuffer(ref buffer, ref bufferIndex, argBuffer, argBufferLength);
                // Sent without waiting; holding sendLock keeps this reply from interleaving with
                // another write on the channel.
                SendImmediate(buffer, bufferIndex);
            }
        }

        ///<summary>
        ///Server-Aufruf fuer entfernte Objekte, informiert den entfernten Vermittler
        ///ueber den Exception-Abbruch des Aufrufes des eines Objektes (Kommt
        ///asynchron im anderen Vermittler an, v.a. weil ein anderer Kanal fuer dieses
        ///Mitteilung verwendet werden kann
        ///</summary>
        ///<param name="callId">Kennung des aufgerufenen Aufrufes, muss aus Aufruf
        ///uebernommen worden sein!</param>
        ///<param name="exc">Aufgetretene Ausnahme, die den Abbruch des Methodenaufrufes
        ///beim entfernten Objekt verursacht hat</param>
        public virtual void SendException(int callId, Exception exc)
        {
            lock (sendLock)
            {
                if (exc == null)
                {
                    Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                        "RemotingAdmin.SendException: Exception cannot be null" + "\r\n");
                    throw new ArgumentNullException("exc",
                        "Exception cannot be null");
                }
                byte[] buffer = new byte[128];
                IFormatter formatter = channel.Formatter;
                int bufferIndex = 0;
                buffer[bufferIndex++] = (byte)RemotingMessageType.Exception;
                formatter.WriteInt(callId, ref buffer, ref bufferIndex);
                // Exception layout: type byte, call id, full type name, message, then, for
                // ArgumentNullException and ArgumentOutOfRangeException, one extra empty string
                // that SendWait reads as the parameter name. Both checks use is, so exception
                // types derived from either also get the extra string.
                formatter.WriteString(exc.GetType().FullName, ref buffer, ref bufferIndex);
                formatter.WriteString(exc.Message, ref buffer, ref bufferIndex);
                if (exc is ArgumentNullException)
                {
                    formatter.WriteString("", ref buffer, ref bufferIndex);
                }
                if (exc is ArgumentOutOfRangeException)
                {
                    // ges-ex-argname fehlt
                    formatter.WriteString("", ref buffer, ref bufferIndex);
                }
                SendImmediate(buffer, bufferIndex);
            }
        }

        ///<summary>
        ///Sendet synchron ein Datenpaket an den entfernten Vermittler und beendet
        ///ohne auf eine Antwort zu warten
        ///</summary>
        ///<param name="buffer">Sendepuffer fuer zu uebertragenen Daten, Inhalt wird verwendet!</param>
        ///<param name="bufferLength">Gueltige Laenge des Sendepuffers zur Uebertragung</param>
        private void SendImmediate(byte[] buffer, int bufferLength)
        {
            try
            {
                // When called from SendAnswer or SendException, which already hold sendLock, this
                // lock is simply re-entered.
                lock (sendLock)
                {
                    channel.Send(buffer, bufferLength);
                    // Only instrument-flagged channels advance the process-wide communication time
                    // read by RemotingAdmin.LastActiveCommunication.
                    if (channel.UpdateLastCommunicationTime)
                        RemotingAdmin.TheAdmin.activeCommunication.HappensRightNow();
                }
            }                
            catch (NullReferenceException nex)
            {
                // Only a NullReferenceException from the send becomes NoConnectionException; other
                // exceptions from channel.Send propagate unchanged.
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                    "RemotingAdmin " +
                    "Communication error in SendImmediate()" +
                    nex + "\r\n");
                throw new NoConnectionException("Communication error in SendImmediate()",
                    nex);
            }

        }

        ///<summary>
        ///Sendet synchron ein Datenpaket an den entfernten Vermittler und wartet
        ///auf eine Antwort. 
        ///</summary>
        ///<param name="buffer">Sendepuffer fuer zu uebertragenen Daten, Inhalt wird verwendet!</param>
        ///<param name="bufferLength">Gueltige Laenge des Sendepuffers zur Uebertragung</param>
        private byte[] SendWait(byte[] buffer, int bufferLength)
        {
                //answer is calculated with same rule
                int answerIndex = 0;
                // Re-enters the instance lock already taken by SendCall; holding it through
                // WaitOne allows only one outstanding call per admin.
                lock (this)
                {
                    // If the channel closed before or during the send, the flag check below throws
                    // instead of waiting.
                    SendImmediate(buffer, bufferLength);
                    // on error, the connection closed event handler signalizes answerEvent
                    // => don't wait till max. timeout
                    if (connectionClosed)
                    {
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                            "RemotingAdmin.SendWait: No connection" + "\r\n");
                        throw new NoConnectionException("No connection");
                    }

                    // Waits without a timeout; it returns only when the receive handler stores a
                    // reply or the disconnect handler signals.
                    answerEvent.WaitOne();
                    // on error, the connection closed event handler signalizes answerEvent
                    // => don't wait till max. timeout
                    if (connectionClosed)
                    {
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                            "RemotingAdmin.SendWait: No connection" + "\r\n");
                        throw new NoConnectionException("No connection");
                    }

                    if (answerMessage == null || answerMessage.Length == 0)
                    {
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                            "RemotingAdmin.SendWait: No message returned for SendCall" + "\r\n");
                        throw new InvalidOperationException(
                            "No message returned for SendCall");
                    }

                    // Only Exception replies are decoded here; a Return is passed back whole for
                    // SendCall to unpack.
                    RemotingMessageType messageType =
                        (RemotingMessageType)answerMessage[answerIndex++];

                    if (messageType == RemotingMessageType.Exception)
                    {
                        IFormatter formatter = channel.Formatter;
                        // The call id is read only to move answerIndex past it.
                        formatter.ReadInt(answerMessage, ref answerIndex);
                        string exceptionname = formatter.ReadString(answerMessage, ref answerIndex);
                        string exceptionMessage = formatter.ReadString(answerMessage, ref answerIndex);
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") +
                            "RemotingAdmin.SendWait: Exception: " + exceptionname.ToString() + "\r\n");
                        // Rebuilds a local exception by exact type name, carrying the remote
                        // message; types not listed, including subclasses of listed ones, become a
                        // plain Exception whose message holds the type name. For example, a remote
                        // System.IO.FileNotFoundException with message x is thrown here as a
                        // FileNotFoundException with message x.
                        switch (exceptionname)
                        {
                            case "System.ArgumentException":
                                throw new ArgumentException(exceptionMessage);
                            case "System.ArgumentNullException":
                                // Reads the extra string that SendException writes for this type,
                                // which is empty as sent there.
                                string paramName = formatter.ReadString(answerMessage, ref answerIndex);
                                throw new ArgumentNullException(paramName, exceptionMessage);
                            case "System.ArgumentOutOfRangeException":
                                // Reads the extra string that SendException appends for this type.
                                string argName = formatter.ReadString(answerMessage, ref answerIndex);
                                throw new ArgumentOutOfRangeException(argName + ": " + exceptionMessage);
                            case "System.ArithmeticException":
                                throw new ArithmeticException(exceptionMessage);
                            case "System.OverflowException":
                                throw new OverflowException(exceptionMessage);
                            case "System.DivideByZeroException":
                                throw new DivideByZeroException(exceptionMessage);
                            case "System.Configuration.ConfigurationException":
                                throw new System.Configuration.ConfigurationException(exceptionMessage);
                            case "System.Data.DataException":
                                throw new System.Data.DataException(exceptionMessage);
                            case "System.IndexOutOfRangeException":
                                throw new IndexOutOfRangeException(exceptionMessage);
                            case "System.InvalidOperationException":
                                throw new InvalidOperationException(exceptionMessage);
                            case "System.InvalidProgramException":
                                throw new InvalidProgramException(exceptionMessage);
                            case "System.IO.IOException":
                                throw new IOException(exceptionMessage);
                            case "System.IO.DirectoryNotFoundException":
                                throw new DirectoryNotFoundException(exceptionMessage);
                            case "System.IO.EndOfStreamException":
                                throw new EndOfStreamException(exceptionMessage);
                            case "System.IO.FileNotFoundException":
                                throw new FileNotFoundException(exceptionMessage);
                            case "System.IO.PathTooLongException":
                                throw new PathTooLongException(exceptionMessage);
                            case "System.MissingMethodException":
                                throw new MissingMethodException(exceptionMessage);
                            case "System.NotImplementedException":
                                throw new NotImplementedException(exceptionMessage);
                            case "System.NotSupportedException":
                                throw new NotSupportedException(exceptionMessage);
                            case "System.NullReferenceException":
                                throw new NullReferenceException(exceptionMessage);
                            case "System.OutOfMemoryException":
                                throw new OutOfMemoryException(exceptionMessage);
                            case "System.Security.SecurityException":
                                throw new System.Security.SecurityException(exceptionMessage);
                            case "System.ServiceProcess.TimeoutException":
                                throw new System.ServiceProcess.TimeoutException(exceptionMessage);
                            case "System.UnauthorizedAccessException":
                                throw new UnauthorizedAccessException(exceptionMessage);
                            default:
                                throw new Exception("Type: " + exceptionname +
                                    ", message: " + exceptionMessage);
                        }
                    }
                }
            // Returns the raw reply including its type byte; SendCall restarts decoding at index
            // 0.
            return answerMessage;
        }


        ///<summary>
        ///Liefert den Namen des Kanals am Vermittler zurueck
        ///</summary>
        ///<value><c>String</c>der den Kanalnamen anzeigt</value>
        public string Name
        {
            get { return name; }
        }

        public void Close()
        {
            // Takes the instance lock, so closing waits for any call in progress on this admin to
            // return first.
            lock (this)
            {
                channel.Close();
            }
        }

        ///<summary>
        ///Letzte umstrittene eingegangene oder gesendete Information vom Instrument
        ///</summary>
        ///<returns>Eingehende Kommunikation</returns>
        public bool InstrumentConnected()
        {
            // Uses the channel's UpdateLastCommunicationTime flag as the instrument marker;
            // RemotingAdmin counts only such channels when it raises its connected and
            // disconnected events.
            return channel.UpdateLastCommunicationTime;
        }
    }
}
