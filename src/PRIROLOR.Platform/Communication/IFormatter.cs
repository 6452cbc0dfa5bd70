/*
 * Declares the codec that turns native values into bytes and back at a position the caller holds.
 * Each read takes the buffer and an offset passed by reference, so successive calls walk through a
 * message. Each write also takes the buffer by reference, so an implementation may hand back a
 * different array. Two call styles are offered: named methods such as ReadInt or WriteString, and
 * overloaded Read and Write methods whose out or value parameter type selects the encoding at
 * compile time.
 */
using System;

namespace PRIROLOR.Platform.Communication
{
	public interface IFormatter
	{
		#region Buffer handling from/to native types

        #region Non-array data

        #region Read

        /// <summary>
        /// Fields carry no names in these signatures, so a reader must call reads in the order and
        /// with the types the writer used; one mismatch shifts every later offset.
        /// </summary>
        bool ReadBool(byte[] buffer, ref int offset);
        /// <summary>
        /// There is no length parameter here, so the number of bytes returned has to come from the
        /// encoded data at offset.
        /// </summary>
        byte[] ReadBuffer(byte[] buffer, ref int offset);
        int ReadInt(byte[] buffer, ref int offset);
        byte ReadByte(byte[] buffer, ref int offset);
        short ReadShort(byte[] buffer, ref int offset);
        long ReadLong(byte[] buffer, ref int offset);
        char ReadChar(byte[] buffer, ref int offset);
        float ReadFloat(byte[] buffer, ref int offset);
        double ReadDouble(byte[] buffer, ref int offset);
        decimal ReadDecimal(byte[] buffer, ref int offset);
        string ReadString(byte[] buffer, ref int offset);
        /// <summary>
        /// The bytes alone do not say which struct was written, so the caller passes structType and
        /// casts the returned object.
        /// </summary>
        object ReadStruct(byte[] buffer, ref int offset, Type structType);

        #endregion

        #region Write

        /// <summary>
        /// After any write, keep using the buffer variable as passed back; an older reference to
        /// the array can miss the bytes just written if the implementation replaced it.
        /// </summary>
        void WriteBool(bool flag, ref byte[] buffer, ref int offset);
        /// <summary>
        /// The argument order differs from the other writes: the destination comes first, then the
        /// source and its length.
        /// </summary>
        void WriteBuffer(ref byte[] buffer, ref int offset, byte[] inBuffer, int inBufferLength);
        void WriteInt(int nbr, ref byte[] buffer, ref int offset);
        void WriteByte(byte b, ref byte[] buffer, ref int offset);
        void WriteShort(short s, ref byte[] buffer, ref int offset);
        void WriteLong(long nbr, ref byte[] buffer, ref int offset);
        void WriteChar(char c, ref byte[] buffer, ref int offset);
        void WriteFloat(float nbr, ref byte[] buffer, ref int offset);
        void WriteDouble(double nbr, ref byte[] buffer, ref int offset);
        void WriteDecimal(decimal nbr, ref byte[] buffer, ref int offset);
        void WriteString(string text, ref byte[] buffer, ref int offset);
        /// <summary>
        /// WriteStruct receives only the object, so the matching ReadStruct call must be given the
        /// same Type to decode it.
        /// </summary>
        void WriteStruct(object structure, ref byte[] buffer, ref int offset);

        #endregion

        #endregion

        #region Array data

        #region Read

        /// <summary>
        /// Array reads take no count, so each array's element count must be recoverable from the
        /// buffer written by the matching array write.
        /// </summary>
        bool[] ReadBoolArray(byte[] buffer, ref int offset);
        int[] ReadIntArray(byte[] buffer, ref int offset);
        byte[] ReadByteArray(byte[] buffer, ref int offset);
        short[] ReadShortArray(byte[] buffer, ref int offset);
        long[] ReadLongArray(byte[] buffer, ref int offset);
        char[] ReadCharArray(byte[] buffer, ref int offset);
        float[] ReadFloatArray(byte[] buffer, ref int offset);
        double[] ReadDoubleArray(byte[] buffer, ref int offset);
        decimal[] ReadDecimalArray(byte[] buffer, ref int offset);
        string[] ReadStringArray(byte[] buffer, ref int offset);

        #endregion

        #region Write

        void WriteBoolArray(bool[] flag, ref byte[] buffer, ref int offset);
        void WriteIntArray(int[] nbr, ref byte[] buffer, ref int offset);
        void WriteByteArray(byte[] b, ref byte[] buffer, ref int offset);
        void WriteShortArray(short[] s, ref byte[] buffer, ref int offset);
        void WriteLongArray(long[] nbr, ref byte[] buffer, ref int offset);
        void WriteCharArray(char[] c, ref byte[] buffer, ref int offset);
        void WriteFloatArray(float[] nbr, ref byte[] buffer, ref int offset);
        void WriteDoubleArray(double[] nbr, ref byte[] buffer, ref int offset);
        void WriteDecimalArray(decimal[] nbr, ref byte[] buffer, ref int offset);
        void WriteStringArray(string[] text, ref byte[] buffer, ref int offset);

        #endregion

        #endregion

        #region Generic Read/Write, Serialize/Deserialize

        #region Non-array data

        #region Read

        /// <summary>
        /// These overloads differ only by their out type, so the declared type of the receiving
        /// variable picks the encoding; reading into an int a value written as a short throws off
        /// every later offset.
        /// </summary>
        void Read(byte[] buffer, ref int offset, out bool result);
		void Read(byte[] buffer, ref int offset, out byte result);
		void Read(byte[] buffer, ref int offset, out char result);
		void Read(byte[] buffer, ref int offset, out short result);
		void Read(byte[] buffer, ref int offset, out int result);
		void Read(byte[] buffer, ref int offset, out long result);
		void Read(byte[] buffer, ref int offset, out float result);
		void Read(byte[] buffer, ref int offset, out double result);
		void Read(byte[] buffer, ref int offset, out decimal result);
		void Read(byte[] buffer, ref int offset, out string result);
		/// <summary>
		/// For a type outside the fixed list, the caller names the type and gets an object back,
		/// which mirrors Write(Type, object, ...).
		/// </summary>
		void Read(byte[] buffer, ref int offset, Type type, out object result);
		
		#endregion

		#region Write

		/// <summary>
		/// Overload resolution uses the static type of value: a literal 5 selects the int writer,
		/// and a cast is needed to reach Write(byte).
		/// </summary>
		void Write(bool value, ref byte[] buffer, ref int offset);
		void Write(byte value, ref byte[] buffer, ref int offset);
		void Write(char value, ref byte[] buffer, ref int offset);
		void Write(short value, ref byte[] buffer, ref int offset);
		void Write(int value, ref byte[] buffer, ref int offset);
		void Write(long value, ref byte[] buffer, ref int offset);
		void Write(float value, ref byte[] buffer, ref int offset);
		void Write(double value, ref byte[] buffer, ref int offset);
		void Write(decimal value, ref byte[] buffer, ref int offset);
		void Write(string value, ref byte[] buffer, ref int offset);
		/// <summary>
		/// The Type is passed apart from value, and the reader has to pass the same Type to the
		/// matching Read overload.
		/// </summary>
		void Write(Type type, object value, ref byte[] buffer, ref int offset);
		
		#endregion

        #endregion

        #region Array data

        #region Read

        /// <summary>
        /// Array overloads are also chosen by element type: out int[] and out long[] are distinct
        /// encodings, so the reader's array type must match the writer's.
        /// </summary>
        void Read(byte[] buffer, ref int offset, out bool[] result);
		void Read(byte[] buffer, ref int offset, out byte[] result);
		void Read(byte[] buffer, ref int offset, out char[] result);
		void Read(byte[] buffer, ref int offset, out short[] result);
		void Read(byte[] buffer, ref int offset, out int[] result);
		void Read(byte[] buffer, ref int offset, out long[] result);
		void Read(byte[] buffer, ref int offset, out float[] result);
		void Read(byte[] buffer, ref int offset, out double[] result);
		void Read(byte[] buffer, ref int offset, out decimal[] result);
		void Read(byte[] buffer, ref int offset, out string[] result);
		/// <summary>
		/// The elements come back as object[], and each one needs a cast to type.
		/// </summary>
		void Read(byte[] buffer, ref int offset, Type type, out object[] result);
		
		#endregion

		#region Write

		void Write(bool[] value, ref byte[] buffer, ref int offset);
		void Write(byte[] value, ref byte[] buffer, ref int offset);
		void Write(char[] value, ref byte[] buffer, ref int offset);
		void Write(short[] value, ref byte[] buffer, ref int offset);
		void Write(int[] value, ref byte[] buffer, ref int offset);
		void Write(long[] value, ref byte[] buffer, ref int offset);
		void Write(float[] value, ref byte[] buffer, ref int offset);
		void Write(double[] value, ref byte[] buffer, ref int offset);
		void Write(decimal[] value, ref byte[] buffer, ref int offset);
		void Write(string[] value, ref byte[] buffer, ref int offset);
		void Write(Type type, object[] value, ref byte[] buffer, ref int offset);

		#endregion

        #endregion

        #endregion

        #endregion
    }
}
