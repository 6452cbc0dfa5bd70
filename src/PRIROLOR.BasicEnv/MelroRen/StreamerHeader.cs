/*
 * Holds a session id and a protocol id and moves them to and from a stream as two 16-byte Guid
 * byte arrays, session first. Subclasses call Load and Save here before handling their own fields.
 */
using System;
using System.IO;

namespace MelroRen
{
    class StreamerHeader
    {
        private Guid m_SessionId;
        private Guid m_ProtocolId;

        public Guid SessionId
        {
            get { return m_SessionId; }
            set { m_SessionId = value; }
        }

        public Guid ProtocolId
        {
            get { return m_ProtocolId; }
            set { m_ProtocolId = value; }
        }

        /// <summary>
        /// Each id is overwritten as soon as it is read, so if the stream ends after the session
        /// id, EndOfStreamException leaves the new session id with the old protocol id.
        /// </summary>
        public virtual void Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Read the session id
            m_SessionId = new Guid(StreamUtility.ReadBytes(stream, 16));

            // Read the protocol id
            m_ProtocolId = new Guid(StreamUtility.ReadBytes(stream, 16));
        }

        public virtual void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Write the session id
            stream.Write(m_SessionId.ToByteArray(), 0, 16);

            // Write the protocol id
            stream.Write(m_ProtocolId.ToByteArray(), 0, 16);
        }
    }
}
