/*
 * Uses the handshake layout without the host id: the base header's two ids, then payload size and
 * signature size as little-endian 32-bit values, 40 bytes in all.
 */
using System;
using System.IO;

namespace MelroRen
{
    class StreamerHandshakeChallenge : StreamerHeader
    {
        private uint m_PayloadSize;
        private uint m_SignatureSize;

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

            // The base header must be read first because Save writes it before the two sizes;
            // swapping either order would misread the fields.
            base.Load(stream);
            m_PayloadSize = StreamUtility.ReadUInt32(stream);
            m_SignatureSize = StreamUtility.ReadUInt32(stream);
        }

        public override void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            base.Save(stream);
            StreamUtility.WriteUInt32(stream, m_PayloadSize);
            StreamUtility.WriteUInt32(stream, m_SignatureSize);
        }
    }
}
