/*
 * Extends the streamer header with a host id and two 32-bit sizes. Load and Save handle the fields
 * in the same order, so Save's output can be parsed back by Load. On the stream, the base class's
 * session and protocol ids come first, then the 16-byte host id, the payload size and the
 * signature size.
 */
using System;
using System.IO;

namespace MelroRen
{
    class StreamerHandshake : StreamerHeader
    {
        private Guid m_HostId;
        private uint m_PayloadSize;
        private uint m_SignatureSize;

        public Guid HostId
        {
            get { return m_HostId; }
            set { m_HostId = value; }
        }

        public uint PayloadSize
        {
            get { return m_PayloadSize; }
            set { m_PayloadSize = value; }
        }

        public uint SignatureSize
        {
            get { return m_SignatureSize; }
            set { m_SignatureSize = value; }
        }

        public override void Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            base.Load(stream);

            // Read the host id
            m_HostId = new Guid(StreamUtility.ReadBytes(stream, 16));

            // Read payload size
            m_PayloadSize = StreamUtility.ReadUInt32(stream);

            // Read signature size
            m_SignatureSize = StreamUtility.ReadUInt32(stream);
        }

        public override void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            base.Save(stream);

            // Write the host id
            stream.Write(m_HostId.ToByteArray(), 0, 16);

            // Write the payload size
            StreamUtility.WriteUInt32(stream, m_PayloadSize);

            // Write the signature size
            StreamUtility.WriteUInt32(stream, m_SignatureSize);
        }

        /// <summary>
        /// The 56 bytes are the header's two 16-byte ids, plus the 16-byte host id and the two
        /// 4-byte sizes written here.
        /// </summary>
        public static readonly int ByteSize = 56;
    }
}
