/*
 * Declares the same generic Read and Write overload set as IFormatter, each with a leading
 * BinaryFormatterVersion that tells the implementation which wire layout to use. The caller still
 * holds the position through the ref offset, and writes may replace the buffer through the ref
 * array. This interface stands apart from IFormatter: nothing here makes an implementation of one
 * implement the other.
 */
using System;

namespace PRIROLOR.Platform.Communication
{
    // All read and write methods explicitly require the packet version i.e. BinaryFormatterVersion.ReleaseV1
	public interface IFormatterCompatibility
    {
        #region Generic Read/Write, Serialize/Deserialize

        #region Non-array data

        #region Read

        /// <summary>
        /// The version comes first so the remaining parameters line up with the IFormatter
        /// overloads; pass the version the packet was written with, or a value is decoded with the
        /// wrong layout and later offsets drift.
        /// </summary>
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out bool result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out byte result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out char result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out short result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out int result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out long result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out float result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out double result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out decimal result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out string result);
        /// <summary>
        /// Named types go through this overload, which needs both the version and the Type the
        /// writer used.
        /// </summary>
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, Type type, out object result);

        #endregion

        #region Write

        /// <summary>
        /// Writer and reader must agree on the version: bytes written with ReleaseV1 are to be read
        /// with ReleaseV1, not PreRelease.
        /// </summary>
        void Write(BinaryFormatterVersion binaryFormatterVersion, bool value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, byte value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, char value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, short value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, int value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, long value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, float value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, double value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, decimal value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, string value, ref byte[] buffer, ref int offset);
        /// <summary>
        /// Type and value both follow the version, and the same Type must be supplied when reading.
        /// </summary>
        void Write(BinaryFormatterVersion binaryFormatterVersion, Type type, object value, ref byte[] buffer, ref int offset);

        #endregion

        #endregion

        #region Array data

        #region Read

        /// <summary>
        /// Array reads take no count, so each array's length must be recoverable from the data at
        /// offset under the given version.
        /// </summary>
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out bool[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out byte[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out char[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out short[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out int[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out long[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out float[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out double[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out decimal[] result);
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out string[] result);
        /// <summary>
        /// This returns object[], and each element needs a cast to type.
        /// </summary>
        void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, Type type, out object[] result);

        #endregion

        #region Write

        /// <summary>
        /// The overload is chosen by the static array type, so a string[] and an object[] holding
        /// strings go to different writers.
        /// </summary>
        void Write(BinaryFormatterVersion binaryFormatterVersion, bool[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, byte[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, char[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, short[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, int[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, long[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, float[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, double[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, decimal[] value, ref byte[] buffer, ref int offset);
        void Write(BinaryFormatterVersion binaryFormatterVersion, string[] value, ref byte[] buffer, ref int offset);
        /// <summary>
        /// The caller passes the element Type explicitly for arrays whose elements are not one of
        /// the listed primitives.
        /// </summary>
        void Write(BinaryFormatterVersion binaryFormatterVersion, Type type, object[] value, ref byte[] buffer, ref int offset);

        #endregion

        #endregion

        #endregion
    }
}
