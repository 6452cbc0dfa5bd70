/*
 * Defines the payloads the streamer exchanges and the frame that carries them. MessageSerializer
 * turns the protobuf contracts into the Data of a Message. Message itself is framed by hand as a
 * 6-byte prefix of type, ID and response ID, followed by Data. FileHeader travels from FileAdapter
 * to FileWriter, and InitTransferMessage travels back to tell the sender which fragment to resume
 * from.
 */
using System;
using System.IO;
using ProtoBuf;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    #region Messages

    [ProtoContract(Name = "SetMessage")]
    public class SetMessage
    {
        /// <summary>
        /// ProtoMember numbers are the field tags on the wire. Changing one breaks peers that use
        /// the old numbers, while renaming the property does not.
        /// </summary>
        [ProtoMember(1)]
        public int MaxConcurrentTransfers { get; set; }
        [ProtoMember(2)]
        public int ReadChunkSize { get; set; }

        [ProtoMember(3)]
        public int QueueChokeCount { get; set; }
    }

    [ProtoContract]
    public class GetMessage
    {
        [ProtoMember(1)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Built by FileAdapter.GetHeader. FileWriter derives the destination path from Filename and
    /// keys the transfer by AdapterID.
    /// </summary>
    [ProtoContract]
    public class FileHeader
    {
        [ProtoMember(1)]
        public string Filename { get; set; }

        [ProtoMember(2)]
        public System.Guid AdapterID { get; set; }

        [ProtoMember(3)]
        public uint FragmentCount { get; set; }

        [ProtoMember(4)]
        public int FragmentSize { get; set; }
    }

    /// <summary>
    /// Sent by FileWriter in reply to a header. FragmentOffset is the first fragment the receiver
    /// still needs, and FileAdapter.OnInit accepts the message only if AdapterID and FragmentCount
    /// match.
    /// </summary>
    [ProtoContract]
    public class InitTransferMessage
    {
        [ProtoMember(1)]
        public uint FragmentCount { get; set; }
        [ProtoMember(2)]
        public uint FragmentOffset { get; set; }
        [ProtoMember(3)]
        public int FragmentSize { get; set; }
        [ProtoMember(4)]
        public System.Guid AdapterID { get; set; }
    }

    [ProtoContract]
    public class ListRequest
    {
        [ProtoMember(1)]
        public string Path { get; set; }

        [ProtoMember(2)]
        public bool Recurse { get; set; }

        [ProtoMember(3)]
        public int MaxDepth { get; set; }
    }

    [ProtoContract]
    public class ListResponse
    {
        /// <summary>
        /// Only the tags define the wire form, so declaring Root (tag 2) before RootPath (tag 1)
        /// has no effect.
        /// </summary>
        [ProtoMember(2)]
        public ListItem Root { get; set; }

        [ProtoMember(1)]
        public string RootPath { get; set; }
    }

    [ProtoContract]
    public class ListItem
    {
        [ProtoMember(1)]
        public string FullPath { get; set; }

        [ProtoMember(2)]
        public ItemTypes Type { get; set; }

        /// <summary>
        /// Recursive: each item can carry child items of its own.
        /// </summary>
        [ProtoMember(3)]
        public ListItem[] SubItems { get; set; }
    }

    [ProtoContract]
    public class DebugInfo
    {
        [ProtoMember(1)]
        public Guid LocalID { get; set; }

        [ProtoMember(2)]
        public Guid RemoteID { get; set; }

        [ProtoMember(3)]
        public string RemoteEndpoint { get; set; }

        [ProtoMember(4)]
        public string LocalEndpoint { get; set; }

        [ProtoMember(5)]
        public int AdapterQueueSize { get; set; }

        [ProtoMember(6)]
        public int PendingTransfers { get; set; }

        [ProtoMember(7)]
        public int RunningTransfers { get; set; }

        [ProtoMember(8)]
        public int WriteQueueSize { get; set; }

        [ProtoMember(9)]
        public bool ResponsePending { get; set; }

        [ProtoMember(10)]
        public int ReadChunkSize { get; set; }

        [ProtoMember(11)]
        public string InternalOnMessage { get; set; }

        [ProtoMember(12)]
        public bool RemoteIDSet { get; set; }

        [ProtoMember(13)]
        public int QueueChokeCount { get; set; }

        [ProtoMember(14)]
        public DateTime SystemTime { get; set; }

        [ProtoMember(15)]
        public ulong TotalBytesSent { get; set; }

        [ProtoMember(16)]
        public ulong TotalBytesReceived { get; set; }

        /// <summary>
        /// A message without this field still deserializes, and the property is left null.
        /// </summary>
        [ProtoMember(17, IsRequired = false)]
        public string Additional { get; set; }

        /// <summary>
        /// Writes one line per field, with fixed-width labels that keep the values aligned.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(string.Format("System Time          : {0}", this.SystemTime));
            sb.AppendLine(string.Format("Adapter Queue Size   : {0}", this.AdapterQueueSize));
            sb.AppendLine(string.Format("Internal OnMessage   : {0}", this.InternalOnMessage));
            sb.AppendLine(string.Format("Local Endpoint       : {0}", this.LocalEndpoint));
            sb.AppendLine(string.Format("Local ID             : {0}", this.LocalID));
            sb.AppendLine(string.Format("Pending Transfers    : {0}", this.PendingTransfers));
            sb.AppendLine(string.Format("Queue Choke Count    : {0}", this.QueueChokeCount));
            sb.AppendLine(string.Format("Read Chunk Size      : {0}", this.ReadChunkSize));
            sb.AppendLine(string.Format("Remote Endpoint      : {0}", this.RemoteEndpoint));
            sb.AppendLine(string.Format("Remote ID            : {0}", this.RemoteID));
            sb.AppendLine(string.Format("Remote ID Set        : {0}", this.RemoteIDSet));
            sb.AppendLine(string.Format("Response Pending     : {0}", this.ResponsePending));
            sb.AppendLine(string.Format("Running Transfers    : {0}", this.RunningTransfers));
            sb.AppendLine(string.Format("Total Bytes Received : {0}", this.TotalBytesReceived));
            sb.AppendLine(string.Format("Total Bytes Sent     : {0}", this.TotalBytesSent));
            sb.AppendLine(string.Format("write Queue Size     : {0}", this.WriteQueueSize));
            sb.AppendLine(string.Format("Additional Info      : {0}", this.Additional));
            return sb.ToString();
        }
    }

    #endregion

    /// <summary>
    /// Hand-framed envelope for every message: 2-byte type, 2-byte ID, 2-byte response ID, then
    /// Data.
    /// </summary>
    public class Message
    {
        #region Private Fields

        private ushort messageType;
        private short messageID;
        private short responseID;
        private byte[] data;

        #endregion

        #region Public Properties

        public ushort MessageType 
        {
            get
            {
                return messageType;
            }
            set
            {
                messageType = value;
            }
        }

        public short MessageID
        {
            get
            {
                return messageID;
            }
            set
            {
                messageID = value;
            }
        }

        public short ResponseID
        {
            get
            {
                return responseID;
            }
            set
            {
                responseID = value;
            }
        }

        public byte[] Data 
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        #endregion

        #region Constructors

        public Message()
        {
            messageType = 0;

            data = new byte[0] {};

            messageID = 0;

            // Starts at -1; GenerateResponse replaces it with the ID of the message being
            // answered.
            responseID = -1;
        }

        public Message(byte[] data)
        {
            FromBytes(data);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Packages the message and performs all memory copies necessary to create 
        /// a message identical to the one the local instance may exist as.
        /// </summary>
        /// <returns>A deep copy of the local message, formatted in bytes for immediate
        /// conversion to a Stream.</returns>
        public byte[] ToBytes()
        {
            // A null Data is replaced by an empty array, which callers then see through Data as
            // well.
            if (data == null)
            {
                data = new byte[0];
            }

            // The header is 6 bytes, so 10 bytes of data make a 16-byte frame; BitConverter writes
            // in platform byte order.
            byte[] returnData = new byte[6 + data.Length];
            byte[] typeData = BitConverter.GetBytes(messageType);
            byte[] idData = BitConverter.GetBytes(messageID);
            byte[] responseData = BitConverter.GetBytes(responseID);

            int copyIndex = 0;

            Array.Copy(typeData, returnData, typeData.Length);
            copyIndex += typeData.Length;

            Array.Copy(idData, 0, returnData, copyIndex, idData.Length);
            copyIndex += idData.Length;

            Array.Copy(responseData, 0, returnData, copyIndex, responseData.Length);
            copyIndex += responseData.Length;

            Array.Copy(data, 0, returnData, copyIndex, data.Length);
            
            return returnData;
        }

        public void FromBytes(byte[] data)
        {
            int readIndex = 0;

            messageType = BitConverter.ToUInt16(data, readIndex);
            readIndex += 2;

            messageID = BitConverter.ToInt16(data, readIndex);
            readIndex += 2;

            responseID = BitConverter.ToInt16(data, readIndex);
            readIndex += 2;

            // Everything after the 6-byte prefix becomes Data, and input shorter than 6 bytes
            // throws.
            this.data = new byte[data.Length - readIndex];

            Array.Copy(data, readIndex, this.data, 0, this.data.Length);
        }

        /// <summary>
        /// Returns false and leaves Data untouched if serialization throws or produces an empty
        /// array.
        /// </summary>
        public bool SerializeData<T>(T data)
        {
            try
            {
                byte[] ser = MessageSerializer.Serialize<T>(data);
                if (ser != null && ser.Length > 0)
                {
                    this.data = ser;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public T DeserializeData<T>()
        {
            // Null or empty Data returns default(T), which is null for classes, without calling
            // the deserializer.
            if (this.data != null && this.data.Length > 0)
            {
                return MessageSerializer.Deserialize<T>(this.data);
            }

            return default(T);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// The response takes the next ID and points back at the request: answering ID 5 gives
        /// MessageID 6 and ResponseID 5. The data array is stored as passed, not copied.
        /// </summary>
        public static Message GenerateResponse(Message to, ushort type, byte[] data)
        {
            return new Message()
            {
                messageID = (short)(to.messageID + 1),
                responseID = to.messageID,
                messageType = type,
                data = data
            };
        }

        public static Message GenerateResponse(Message to, ushort type)
        {
            return GenerateResponse(to, type, new byte[0]);
        }

        /// <summary>
        /// Reuses the request's type and sends an empty payload.
        /// </summary>
        public static Message GenerateResponse(Message to)
        {
            return GenerateResponse(to, to.messageType);
        }

        #endregion
    }

    public static class MessageSerializer
    {
        /// <summary>
        /// A single lock shared by every serialize and deserialize call, so only one protobuf call
        /// runs at a time across all threads.
        /// </summary>
        private static object SerializerLock = new object();

        public static byte[] Serialize<T>(T message)
        {
            lock (SerializerLock)
            {
                MemoryStream stream = new MemoryStream();

                ProtoBuf.Serializer.Serialize<T>(stream, message);

                stream.Flush();

                // GetBuffer returns the stream's internal array, which can be longer than what was
                // written, so only Length bytes are copied out.
                byte[] buffer = stream.GetBuffer();

                byte[] ser = new byte[stream.Length];

                Array.Copy(buffer, ser, ser.Length);

                return ser;
            }
        }

        public static T Deserialize<T>(byte[] data)
        {
            lock (SerializerLock)
            {
                MemoryStream stream = new MemoryStream(data);

                return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// These two use the hand-made frame of Message rather than protobuf.
        /// </summary>
        public static Message DeserializeBase(byte[] data)
        {
            return new Message(data);
        }

        public static byte[] SerializeBase(Message message)
        {
            return message.ToBytes();
        }
    }
}
