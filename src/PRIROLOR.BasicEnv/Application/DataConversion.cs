using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// This class handles conversion of simple .Net types to and from binary
    /// </summary>
    public class DataConversion
    {
        #region Conversion methods
        /// <summary>
        /// Convert a string to binary data in a buffer
        /// </summary>
        /// <param name="val">Value to convert to binary</param>
        /// <param name="buffer">Buffer to store value</param>
        /// <param name="offset">Starting offset in buffer</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int ToBinary(string val, byte[] buffer, int offset)
        {
            //Null values are represented by len -1
            if (val == null)
            {
                // A null string is written as length -1, taking 4 bytes. This path has no explicit
                // size check, so a short buffer is left to Array.Copy to reject.
                Array.Copy(BitConverter.GetBytes(-1), 0, buffer, offset, 4);
                return offset + 4;
            }
            
            // This is a count of UTF-16 code units, so a surrogate pair counts as two.
            int l = val.Length; //As character count in .Net framework should be same as the character in the string
            // The layout is a 4-byte length prefix in machine byte order, then the chars with no
            // terminator. For example, "AB" at offset 10 with a 2-byte char size returns
            // 10+4+4=18.
            int retVal = 4 + (l * sizeof(char)) + offset;
            // The size check runs before any write, so a string that is too long leaves the buffer
            // untouched.
            if (retVal > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("ToBinary(string): String is too long to fit into the array");
            }
            //The defined standard is 4 bytes representing the string length, and then the string unicode data itself (non-terminating)
            Array.Copy(BitConverter.GetBytes(l), 0, buffer, offset, 4);
            // An empty string writes only the prefix. Taking the address of buffer[offset+4] could
            // index past the end when the prefix fills the buffer exactly.
            if (l > 0)
            {
                unsafe
                {
                    char[] c = val.ToCharArray();
                    fixed(byte* b = &(buffer[offset + 4]))
                    {
                        // Marshal.Copy writes l chars of two bytes each, the size reserved above.
                        Marshal.Copy(c, 0, (IntPtr)b, l);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Convert binary data to a string
        /// </summary>
        /// <param name="buffer">Buffer to convert into a string value</param>
        /// <param name="offset">Offset in buffer where string is</param>
        /// <param name="val">The out string value</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int FromBinary(byte[] buffer, int offset, out string val)
        {
            // Only the length prefix is checked here. The char data is checked once the length is
            // known.
            if (buffer == null || buffer.Length < offset + 4)
            {
                throw new ArgumentException("FromBinary(string)- 'buffer' argument must not be 'null', and must at least be of length " + 4 + " from start index: " + offset);
            }
            int l = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            // A zero length gives an empty string, which stays distinct from null.
            if (l == 0)
            {
                val = "";
            }
            else if (l > 0)
            {
                // The sum is done in long so that a huge length read from corrupt data cannot
                // overflow into a passing check.
                if ((long)offset + (long)l * sizeof(char) > buffer.Length)
                {
                    throw new ArgumentOutOfRangeException("FromBinary(string): String length exceeds the bounds of the 'buffer' array");
                }
                unsafe
                {
                    fixed (byte*b = &(buffer[offset]))
                    {
                        // Exactly l UTF-16 chars are read, so embedded zero chars are kept.
                        val = Marshal.PtrToStringUni((IntPtr)b, l);
                    }
                }
                offset += (l * sizeof(char));
            }
            else
            {
                // Any negative length reads back as null, and only the 4 prefix bytes are
                // consumed.
                val = null;
            }
            return offset;
        }
        /// <summary>
        /// Convert int16 to binary data in a buffer
        /// </summary>
        /// <param name="val">Value to convert to binary</param>
        /// <param name="buffer">Buffer to store value</param>
        /// <param name="offset">Starting offset in buffer</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int ToBinary(Int16 val, byte[] buffer, int offset)
        {
            // BitConverter uses the machine byte order, so the data is read back correctly only on
            // a machine with the same order.
            byte[] b = BitConverter.GetBytes(val);
            int l = b.Length;
            Array.Copy(b, 0, buffer, offset, l);
            return offset + l;
        }
        /// <summary>
        /// Convert binary data to a int16 value
        /// </summary>
        /// <param name="buffer">Buffer to convert into an Int16 value</param>
        /// <param name="offset">Offset in buffer where Int16 is</param>
        /// <param name="val">The out Int16 value</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int FromBinary(byte[] buffer, int offset, out Int16 val)
        {
            val = BitConverter.ToInt16(buffer, offset);
            // This must match the 2 bytes written by ToBinary(Int16). BitConverter throws if fewer
            // than 2 bytes remain at offset.
            return offset + 2;//The fixed binary length of an Int16
        }
        /// <summary>
        /// Convert int32 to binary data in a buffer
        /// </summary>
        /// <param name="val">Value to convert to binary</param>
        /// <param name="buffer">Buffer to store value</param>
        /// <param name="offset">Starting offset in buffer</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int ToBinary(Int32 val, byte[] buffer, int offset)
        {
            byte[] b = BitConverter.GetBytes(val);
            int l = b.Length;
            Array.Copy(b, 0, buffer, offset, l);
            return offset + l;
        }
        /// <summary>
        /// Convert binary data to a int32 value
        /// </summary>
        /// <param name="buffer">Buffer to convert into an Int32 value</param>
        /// <param name="offset">Offset in buffer where Int32 is</param>
        /// <param name="val">The out Int32 value</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int FromBinary(byte[] buffer, int offset, out Int32 val)
        {
            val = BitConverter.ToInt32(buffer, offset);
            // This must match the 4 bytes written by ToBinary(Int32).
            return offset + 4;//The fixed binary length of an Int32
        }
        /// <summary>
        /// Convert int64 to binary data in a buffer
        /// </summary>
        /// <param name="val">Value to convert to binary</param>
        /// <param name="buffer">Buffer to store value</param>
        /// <param name="offset">Starting offset in buffer</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int ToBinary(Int64 val, byte[] buffer, int offset)
        {
            byte[] b = BitConverter.GetBytes(val);
            int l = b.Length;
            Array.Copy(b, 0, buffer, offset, l);
            return offset + l;
        }
        /// <summary>
        /// Convert binary data to a int64 value
        /// </summary>
        /// <param name="buffer">Buffer to convert into an Int64 value</param>
        /// <param name="offset">Offset in buffer where Int64 is</param>
        /// <param name="val">The out Int64 value</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int FromBinary(byte[] buffer, int offset, out Int64 val)
        {
            val = BitConverter.ToInt64(buffer, offset);
            // This must match the 8 bytes written by ToBinary(Int64).
            return offset + 8;//The fixed binary length of an Int64
        }
        /// <summary>
        /// Convert DateTime to binary data in a buffer
        /// </summary>
        /// <param name="val">Value to convert to binary</param>
        /// <param name="buffer">Buffer to store value</param>
        /// <param name="offset">Starting offset in buffer</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int ToBinary(DateTime val, byte[] buffer, int offset)
        {
            // Only Ticks are stored, as 8 bytes. Any other property of the value is not kept. For
            // example, offset 0 returns 8.
            byte[] b = BitConverter.GetBytes(val.Ticks);
            int l = b.Length;
            Array.Copy(b, 0, buffer, offset, l);
            return offset + l;
        }
        /// <summary>
        /// Convert binary data to a DateTime value
        /// </summary>
        /// <param name="buffer">Buffer to convert into a DateTime value</param>
        /// <param name="offset">Offset in buffer where DateTime is</param>
        /// <param name="val">The out DateTime value</param>
        /// <returns>The offset at the end of the conversion</returns>
        /// <exception cref="ArgumentOutOfRangeException">The 'offset' parameter is out of bounds of the 'buffer' array</exception>
        public static int FromBinary(byte[] buffer, int offset, out DateTime val)
        {
            // The ticks constructor throws ArgumentOutOfRangeException if the stored value is
            // outside the DateTime range.
            val = new DateTime(BitConverter.ToInt64(buffer, offset));
            return offset + 8;//The fixed binary length of a DateTime
        }

        #endregion
    }
}
