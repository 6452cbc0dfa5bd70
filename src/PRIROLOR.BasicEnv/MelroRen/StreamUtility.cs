/*
 * Reads and writes raw bytes and 32-bit unsigned integers on a stream, with integers laid out
 * least significant byte first. The streamer header classes build their wire formats from these
 * calls.
 */
using System;
using System.IO;

namespace MelroRen
{
    internal static class StreamUtility
    {
        public static byte[] ReadBytes(Stream stream, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            byte[] data = new byte[count];
            int totalRead = 0;

            // Stream.Read may return fewer bytes than asked, so the loop keeps filling the unread
            // tail until count bytes arrive. A count of 0 returns an empty array without reading.
            while (totalRead < count)
            {
                // Returns 0 when the stream is closed.
                int currentRead = stream.Read(data, totalRead, count - totalRead);
                if (currentRead == 0)
                    throw new EndOfStreamException();
                totalRead += currentRead;
            }
            return data;
        }

        public static uint ReadUInt32(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            byte[] bytes = ReadBytes(stream, 4);
            // Bytes 01 02 00 00 give 0x0201, which is 513.
            return bytes[0] | (((uint)bytes[1]) << 8) |
                (((uint)bytes[2]) << 16) | (((uint)bytes[3]) << 24);
        }

        public static void WriteUInt32(Stream stream, uint value)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            byte[] bytes = new byte[4];
            // The unchecked casts keep only the low 8 bits of each shifted value, so 513 is
            // written as 01 02 00 00.
            bytes[0] = unchecked((byte)(value));
            bytes[1] = unchecked((byte)(value >> 8));
            bytes[2] = unchecked((byte)(value >> 16));
            bytes[3] = unchecked((byte)(value >> 24));
            stream.Write(bytes, 0, 4);
        }
    }
}
