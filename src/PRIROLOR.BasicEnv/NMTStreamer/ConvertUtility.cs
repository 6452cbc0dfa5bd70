using System;

namespace NMTStreamer
{
    internal static class ConvertUtility
    {
        /// <summary>
        /// Little-endian bytes of the value, as BinaryReader.ReadUInt32 reads them back.
        /// </summary>
        public static byte[] ToByteArray(uint value)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)value;
            bytes[1] = (byte)(value >> 8);
            bytes[2] = (byte)(value >> 16);
            bytes[3] = (byte)(value >> 24);
            return bytes;
        }
    }
}
