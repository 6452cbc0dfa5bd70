using System;

namespace NMTStreamer
{
    /// <summary>
    /// One outgoing message: a BasicHeader (service point, message id, payload size) followed by
    /// the payload. Complete, if set, is called once the message has been written to the stream.
    /// </summary>
    public class StreamerMessage
    {
        private uint m_servicePoint;
        private uint m_idMessage;
        private byte[] m_payload;
        private MessagePriority m_priority;
        private SendMessageComplete m_complete;

        public StreamerMessage(uint servicePoint, uint idMessage, byte[] payload, MessagePriority priority)
        {
            m_servicePoint = servicePoint;
            m_idMessage = idMessage;
            m_payload = payload;
            m_priority = priority;
        }

        public uint ServicePoint
        {
            get { return m_servicePoint; }
        }

        public uint IdMessage
        {
            get { return m_idMessage; }
        }

        public MessagePriority Priority
        {
            get { return m_priority; }
        }

        public SendMessageComplete Complete
        {
            get { return m_complete; }
            set { m_complete = value; }
        }

        /// <summary>
        /// Header and payload as they go on the wire. A null payload sends the header alone.
        /// </summary>
        public byte[] ToByteArray()
        {
            int length = (m_payload == null) ? 0 : m_payload.Length;
            BasicHeader header = new BasicHeader();
            header.ServicePoint = m_servicePoint;
            header.Message = m_idMessage;
            header.PayloadSize = (uint)length;

            byte[] buffer = new byte[BasicHeader.Size + length];
            Array.Copy(header.ToByteArray(), 0, buffer, 0, (int)BasicHeader.Size);
            if (length > 0)
                Array.Copy(m_payload, 0, buffer, (int)BasicHeader.Size, length);
            return buffer;
        }
    }
}
