using System;

namespace MelroRen
{
    /// <summary>
    /// Bytes read from the stream: Buffer receives one read, Append adds it to TotalBuffer, and
    /// Remove takes complete messages off the front of TotalBuffer.
    /// </summary>
    internal class ReadBuffer
    {
        private byte[] m_buffer = new byte[8192];
        private byte[] m_totalBuffer = new byte[0];

        public byte[] Buffer
        {
            get { return m_buffer; }
        }

        public byte[] TotalBuffer
        {
            get { return m_totalBuffer; }
        }

        public void Append(byte[] data, uint count)
        {
            byte[] total = new byte[m_totalBuffer.Length + count];
            Array.Copy(m_totalBuffer, 0, total, 0, m_totalBuffer.Length);
            Array.Copy(data, 0, total, m_totalBuffer.Length, (int)count);
            m_totalBuffer = total;
        }

        /// <summary>
        /// Returns the first count bytes and keeps the rest.
        /// </summary>
        public byte[] Remove(uint count)
        {
            byte[] removed = new byte[count];
            Array.Copy(m_totalBuffer, 0, removed, 0, (int)count);
            byte[] rest = new byte[m_totalBuffer.Length - count];
            Array.Copy(m_totalBuffer, (int)count, rest, 0, rest.Length);
            m_totalBuffer = rest;
            return removed;
        }
    }
}
