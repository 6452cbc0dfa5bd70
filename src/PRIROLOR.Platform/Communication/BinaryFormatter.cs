/*
 * Serializes primitives, strings, arrays and marshalable value types into a growable byte array
 * and reads them back, using a caller-held offset passed by ref that each call moves past whatever
 * it consumed or produced. Two layouts live side by side. The pre-release methods (ReadInt,
 * WriteString and the rest) pack values back to back with no padding. The virtual Read/Write
 * overloads round the offset up to a multiple of four before every multi-byte scalar and copy
 * values through pointers in host byte order. The compatibility overloads take a
 * BinaryFormatterVersion and send PreRelease to the packed family and any other value to the
 * aligned one, so a reader must use the writer's version and the same sequence of calls. Writers
 * take the buffer by ref because CheckAndExpand or CheckAndRedefine may swap it for a larger copy.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Communication
{
	/// <summary>
	/// The binary formatter used to serialize information to binary buffers.
	/// </summary>
	public class BinaryFormatter : IFormatter, IFormatterCompatibility
	{
		#region Pre-Release Binary Formatter methods

		#region Pre-Release read methods

		/// <summary>
		/// Read a boolean from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a boolean</returns>
		public bool ReadBool(byte[] buffer, ref int offset)
		{
			// Only a stored byte of exactly 1 reads as true; 0, 2 or 255 all read as false, which
			// agrees with WriteBool because it only ever emits 0 or 1. The offset moves by one,
			// and the array indexer throws if the offset is already past the end.
			return buffer[offset++] == 1;
		}


		/// <summary>
		/// Read a byte[] from the given buffer
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a byte[]</returns>
		public byte[] ReadBuffer(byte[] buffer, ref int offset)
		{
			// The layout read here is a 4-byte little-endian count from ReadInt followed by that
			// many raw bytes, the same layout WriteBuffer and WriteByteArray produce.
			int length = 0;

			// get the length of the buffer attached before the buffer
			length = ReadInt(buffer, ref offset);

			// A negative stored count makes this allocation throw, because array sizes cannot be
			// negative. A count of zero yields an empty array and leaves the offset just past the
			// count. WriteBuffer stores 0 for a null input, so a null buffer written there reads
			// back here as an empty array, not as null.
			byte[] temp = new byte[length];

			if (length > 0)
			{
				// Array.Copy throws if fewer than length bytes remain after the offset; in that
				// case the offset stays just after the count, because it is only advanced once the
				// copy has succeeded.
				Array.Copy(buffer, offset, temp, 0, length);
				offset += length;
			}

			return temp;
		}


		/// <summary>
		/// Read an integer from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to an integer</returns>
		public int ReadInt(byte[] buffer, ref int offset)
		{
			// Assembles the four bytes least significant first, so the result does not depend on
			// the host's byte order: bytes 0x01 0x02 0x00 0x00 give 0x0201, or 513. The top byte
			// shifted by 24 lands in the sign bit, so four 0xFF bytes read back as -1, matching
			// what WriteInt emits for -1. No alignment is applied, unlike the release Read(int).
			int retVal = (buffer[offset + 0] << 0) |
				(buffer[offset + 1] << 8) |
				(buffer[offset + 2] << 16) |
				(buffer[offset + 3] << 24);
			// The offset advances by exactly four from wherever it started, even in the middle of
			// a word, which is what lets the pre-release layout pack values with no padding
			// between them.
			offset += 4;

			return retVal;
		}


		/// <summary>
		/// Read a byte from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a byte</returns>
		public byte ReadByte(byte[] buffer, ref int offset)
		{
			// Takes one byte at the current offset and advances by one; there is no length prefix
			// and no alignment, in either layout.
			return (byte)(buffer[offset++] & 0xFF);
		}


		/// <summary>
		/// Read a short from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a short</returns>
		public short ReadShort(byte[] buffer, ref int offset)
		{
			// BitConverter decodes in the host's byte order, and WriteShort stores the low byte
			// first, so on a little-endian host the bytes 0x34 0x12 read back as 0x1234.
			// BitConverter throws if fewer than two bytes remain, and the offset then stays where
			// it was.
			short retVal = BitConverter.ToInt16(buffer, offset);
			offset += 2;
			return retVal;
		}


		/// <summary>
		/// Read a long from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a long</returns>
		public long ReadLong(byte[] buffer, ref int offset)
		{
			// Reads eight bytes in host order through BitConverter, the same order WriteLong
			// produced with BitConverter.GetBytes, then advances by eight. BitConverter throws
			// before the offset moves if fewer than eight bytes remain.
			long retVal = BitConverter.ToInt64(buffer, offset);
			offset += 8;
			return retVal;
		}


		/// <summary>
		/// Read a character from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a character</returns>
		public char ReadChar(byte[] buffer, ref int offset)
		{
			// A char is two bytes holding its UTF-16 code unit, the width WriteChar stores; the
			// offset moves by two with no alignment, so a char can start at any offset.
			char retVal = BitConverter.ToChar(buffer, offset);
			offset += 2;
			return retVal;
		}


		/// <summary>
		/// Read a float from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a float</returns>
		public float ReadFloat(byte[] buffer, ref int offset)
		{
			// Four bytes of IEEE single precision in host order, the same bytes WriteFloat copied
			// from BitConverter.GetBytes.
			float retVal = BitConverter.ToSingle(buffer, offset);
			offset += 4;
			return retVal;
		}


		/// <summary>
		/// Read a double from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a double</returns>
		public double ReadDouble(byte[] buffer, ref int offset)
		{
			// Eight bytes of IEEE double precision in host order, mirroring WriteDouble; the
			// decode and the offset step both use eight.
			double retVal = BitConverter.ToDouble(buffer, offset);
			offset += 8;
			return retVal;
		}


		/// <summary>
		/// Read a decimal from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a decimal</returns>
		public decimal ReadDecimal(byte[] buffer, ref int offset)
		{
			// The decimal is rebuilt from the four 32-bit words that decimal.GetBits produced in
			// WriteDecimal. They are read in the same order through ReadInt, so a decimal always
			// consumes 16 bytes in this layout.
			int[] bits = new int[4];
			for (int i = 0; i < 4; i++)
			{
				bits[i] = ReadInt(buffer, ref offset);
			}
			// The decimal constructor validates the fourth word, which carries the sign and scale,
			// and throws if it is malformed. By then the offset has already moved 16 bytes,
			// because each ReadInt advanced it.
			return new decimal(bits);
		}


		/// <summary>
		/// Read a string from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a string</returns>
		public string ReadString(byte[] buffer, ref int offset)
		{
			// make sure we're not at the end of the buffer
			if (offset >= buffer.Length)
			{
				// When the offset is already at or past the end, an empty string comes back
				// without reading a count or moving the offset. A trailing string that was never
				// written therefore reads as empty rather than failing.
				return "";
			}

			// The stored count is in characters, not bytes; WriteString stores -1 for null and 0
			// for an empty string.
			int length = ReadInt(buffer, ref offset);

			// a negative length marks a null string
			if (length < 0)
			{
				// A null string consumes only its four-byte count.
				return null;
			}

			// short-cut empty string
			if ( length == 0 )
			{
				return "" ;
			}

			// Unicode chars so length doubled
			if (length > (buffer.Length - offset) / 2)
			{
				// Each character needs two bytes, so the count is compared with half of the
				// remaining bytes. With 9 bytes left after the count, up to 4 characters are
				// accepted and a count of 5 throws. When this throws, the offset is left just past
				// the count.
				throw new Exception("BinaryFormatter.ReadString string length too long");
			}

			unsafe
			{
				string retVal;
				// Pinning the array gives PtrToStringUni a fixed address from which to copy length
				// UTF-16 units. The new string is built before the pin ends, so it holds its own
				// characters rather than a view into the buffer.
				fixed (byte* b = &(buffer[offset]))
				{
					retVal = Marshal.PtrToStringUni(new IntPtr(b), length);
				}

				// jump past the string
				offset += (2 * length);

				return retVal;
			}
		}


		/// <summary>
		/// Read a struct from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <param name="structType">The type of the structure we are trying to extract</param>
		/// <returns>The data converted to a custom structure</returns>
		public object ReadStruct(byte[] buffer, ref int offset, Type structType)
		{
			// The stored size prefix decides how far the offset moves afterward, while
			// Marshal.SizeOf(structType) decides how many bytes must be present for the unmarshal.
			int structSize = ReadInt(buffer, ref offset);
			object retVal;

			// CheckReadable throws IndexOutOfRangeException before the pointer is taken if fewer
			// than the marshaled size of the type remain. This keeps PtrToStructure from reading
			// past the end of the array.
			CheckReadable(buffer, offset, Marshal.SizeOf(structType));

			unsafe
			{
				fixed (byte* start = &(buffer[offset]))
				{
					// PtrToStructure builds a new boxed instance of structType from the pinned
					// bytes, following the type's marshaling layout.
					retVal = Marshal.PtrToStructure(new IntPtr(start), structType);
				}
			}

			// jump past the structure
			offset += structSize;

			return retVal;
		}

		#endregion

		#region Pre-Release write methods

		/// <summary>
		/// Convert a boolean into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="flag">A boolean</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteBool(bool flag, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 1);

			// store value
			buffer[offset++] = (byte)(flag ? 1 : 0);
		}


		/// <summary>
		/// Convert a byte[] into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		/// <param name="inBuffer">The byte[] to be stored</param>
		/// <param name="inBufferLength">The length of the byte[] to be stored</param>
		public void WriteBuffer(ref byte[] buffer, ref int offset, byte[] inBuffer, int inBufferLength)
		{
			// decide what to do based on what has been passed in
			if (inBuffer == null)
			{
				// store a null-length buffer
				this.WriteInt(0, ref buffer, ref offset);
			}
			else
			{
				// store the length of the buffer
				this.WriteInt(inBufferLength, ref buffer, ref offset);

				// make sure buffer is big enough
				CheckAndRedefine(ref buffer, offset, inBufferLength);

				// copy the buffer info
				Array.Copy(inBuffer, 0, buffer, offset, inBufferLength);

				// increment counter
				offset += inBufferLength;
			}
		}


		/// <summary>
		/// Convert an integer into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A integer</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteInt(int nbr, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 4);

			// store values
			buffer[offset++] = (byte)(nbr >> 0 & 0xFF);
			// Bytes go out least significant first, so 513 is stored as 0x01 0x02 0x00 0x00. For
			// negative values the arithmetic shift carries the sign bit down, so -1 becomes four
			// 0xFF bytes. CheckAndExpand ran before the first store, so all four indexes are in
			// range.
			buffer[offset++] = (byte)(nbr >> 8 & 0xFF);
			buffer[offset++] = (byte)(nbr >> 16 & 0xFF);
			buffer[offset++] = (byte)(nbr >> 24 & 0xFF);
		}


		/// <summary>
		/// Convert a byte into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="b">A byte</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteByte(byte b, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 1);

			// store values
			buffer[offset++] = b;
		}


		/// <summary>
		/// Convert a short into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="s">A short</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteShort(short s, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 2);

			// store values
			buffer[offset++] = (byte)s;
			// The high byte follows the low byte, and the cast keeps only the lowest eight bits of
			// the shifted value, so -2 (0xFFFE) is stored as 0xFE 0xFF.
			buffer[offset++] = (byte)(s >> 8);
		}


		/// <summary>
		/// Convert a long into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A long</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteLong(long nbr, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 8);

			// store values
			byte[] _long = BitConverter.GetBytes(nbr);
			// BitConverter.GetBytes returns the eight bytes in host order, and they are copied
			// straight in at the unaligned offset after the space check.
			Array.Copy(_long, 0, buffer, offset, 8);
			offset += 8;
		}


		/// <summary>
		/// Convert a character into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="c">A character</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteChar(char c, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 2);

			// store values
			byte[] _char = BitConverter.GetBytes(c);
			// GetBytes for a char yields the two bytes of its UTF-16 code unit in host order, the
			// width ReadChar consumes.
			Array.Copy(_char, 0, buffer, offset, 2);
			offset += 2;
		}


		/// <summary>
		/// Convert a float into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A float</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteFloat(float nbr, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 4);

			// store values
			byte[] _float = BitConverter.GetBytes(nbr);
			// The float's four bytes are stored in host order, the layout ReadFloat decodes.
			Array.Copy(_float, 0, buffer, offset, 4);
			offset += 4;
		}


		/// <summary>
		/// Convert a double into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A double</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteDouble(double nbr, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 8);

			// store values
			byte[] _double = BitConverter.GetBytes(nbr);
			// The double's eight bytes are stored in host order, matching ReadDouble.
			Array.Copy(_double, 0, buffer, offset, 8);
			offset += 8;
		}


		/// <summary>
		/// Convert a decimal into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A decimal</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteDecimal(decimal nbr, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, 16);

			// store values
			int[] bits = decimal.GetBits(nbr);
			// GetBits returns the low, middle and high words of the 96-bit integer, then the
			// sign-and-scale word. They are written in that order so ReadDecimal can hand them
			// straight to the decimal constructor. The 16-byte expansion above already covers all
			// four WriteInt calls, so their own checks find enough room.
			foreach (int i in bits)
			{
				WriteInt(i, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a string into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="text">A string</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteString(string text, ref byte[] buffer, ref int offset)
		{
			// decide what to do based on length of string
			if (text == null)
			{
				// store a null-length string
				WriteInt(-1, ref buffer, ref offset);
			}
			else
			{
				// store the length of the string
				this.WriteInt(text.Length, ref buffer, ref offset);

				// A zero-length string stores only its count of 0, which ReadString maps back to
				// an empty string without touching any character bytes.
				if (text.Length == 0)
				{
					return;
				}

				// convert the string to a byte array
				char[] letters = text.ToCharArray();

				// make sure buffer is big enough
				int bufferSize = 2 * letters.Length;
				// Each UTF-16 char needs two bytes, so a 3-character string reserves 6 bytes after
				// its 4-byte count.
				CheckAndExpand(ref buffer, offset, bufferSize);

				// store the string representation
				unsafe
				{
					// For a non-empty string at least two bytes exist past the offset after the
					// expansion, so taking the address of buffer[offset] is in range. Marshal.Copy
					// then writes letters.Length chars, that is 2 * length bytes, at the pinned
					// address in host order.
					fixed (byte* b = &(buffer[offset]))
					{
						Marshal.Copy(letters, 0, new IntPtr(b), letters.Length);
					}
				}
				offset += bufferSize;
			}
		}


		/// <summary>
		/// Convert a struct into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="structure">A structure</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteStruct(object structure, ref byte[] buffer, ref int offset)
		{
			// get the size of the structure
			int structSize = Marshal.SizeOf(structure);

			// store that size in the buffer
			WriteInt(structSize, ref buffer, ref offset);

			// make sure the buffer is the right size
			CheckAndExpand(ref buffer, offset, structSize);

			// store the structure
			unsafe
			{
				// Marshal.SizeOf(structure) bytes were reserved after the size prefix, so the
				// pinned address has room for the whole marshaled struct. StructureToPtr is passed
				// false, so it does not try to release anything already held at that memory before
				// writing.
				fixed (byte* start = &(buffer[offset]))
				{
					Marshal.StructureToPtr(structure, new IntPtr(start), false);
				}
			}
			// increment the offset appropriately
			offset += structSize;
		}

		#region Pre-Release array methods

		/// <summary>
		/// Read a boolean array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a Boolean[]</returns>
		public bool[] ReadBoolArray(byte[] buffer, ref int offset)
		{
			// Every pre-release array is a 4-byte element count from ReadInt followed by the
			// elements back to back, each read with the matching scalar reader; a 3-element bool
			// array takes 4 + 3 = 7 bytes. A negative count makes the allocation throw, and a
			// count of zero yields an empty array.
			int length = ReadInt(buffer, ref offset);
			bool[] retVal = new bool[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadBool(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read an integer array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to an integer[]</returns>
		public int[] ReadIntArray(byte[] buffer, ref int offset)
		{
			// Each element is another little-endian ReadInt, so n ints occupy 4 + 4n bytes with no
			// padding anywhere.
			int length = ReadInt(buffer, ref offset);
			int[] retVal = new int[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadInt(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a byte array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a byte[]</returns>
		public byte[] ReadByteArray(byte[] buffer, ref int offset)
		{
			// This is the same layout as ReadBuffer, a count then raw bytes, but copied one byte
			// at a time through ReadByte. A short buffer throws at the first missing index,
			// leaving the offset just after the last byte that was read.
			int length = ReadInt(buffer, ref offset);
			byte[] retVal = new byte[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadByte(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a short array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a short[]</returns>
		public short[] ReadShortArray(byte[] buffer, ref int offset)
		{
			// Elements are two bytes each, decoded by ReadShort, so a 2-element short array takes
			// 4 + 4 = 8 bytes.
			int length = ReadInt(buffer, ref offset);
			short[] retVal = new short[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadShort(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a long array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a long[]</returns>
		public long[] ReadLongArray(byte[] buffer, ref int offset)
		{
			// Each long takes eight bytes through BitConverter, so count times eight bytes follow
			// the 4-byte count.
			int length = ReadInt(buffer, ref offset);
			long[] retVal = new long[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadLong(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a character array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a character[]</returns>
		public char[] ReadCharArray(byte[] buffer, ref int offset)
		{
			// Each char takes two bytes, so a 5-char array uses 4 + 10 = 14 bytes.
			int length = ReadInt(buffer, ref offset);
			char[] retVal = new char[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadChar(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a float array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a float[]</returns>
		public float[] ReadFloatArray(byte[] buffer, ref int offset)
		{
			// Four bytes per float, read in sequence with no padding.
			int length = ReadInt(buffer, ref offset);
			float[] retVal = new float[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadFloat(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a double array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a double[]</returns>
		public double[] ReadDoubleArray(byte[] buffer, ref int offset)
		{
			// Eight bytes per double, read in sequence with no padding.
			int length = ReadInt(buffer, ref offset);
			double[] retVal = new double[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadDouble(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a decimal array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a decimal[]</returns>
		public decimal[] ReadDecimalArray(byte[] buffer, ref int offset)
		{
			// Each element consumes 16 bytes through ReadDecimal, and the constructor's validation
			// of the sign-and-scale word applies to every element.
			int length = ReadInt(buffer, ref offset);
			decimal[] retVal = new decimal[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadDecimal(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Read a string array from the given buffer starting at a given offset
		/// </summary>
		/// <param name="buffer">The byte array with the stored information</param>
		/// <param name="offset">Number of bytes to skip from the beginning of the buffer</param>
		/// <returns>The data converted to a string[]</returns>
		public string[] ReadStringArray(byte[] buffer, ref int offset)
		{
			// Each element carries its own count, so -1 entries come back as null and 0 entries as
			// empty strings within the same array. If a nested ReadString finds the offset at the
			// end, it returns an empty string without moving, so that slot and every later slot
			// read as empty.
			int length = ReadInt(buffer, ref offset);
			string[] retVal = new string[length];
			for (int i = 0; i < length; i++)
			{
				retVal[i] = ReadString(buffer, ref offset);
			}
			return retVal;
		}


		/// <summary>
		/// Convert a boolean array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="flag">A boolean</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteBoolArray(bool[] flag, ref byte[] buffer, ref int offset)
		{
			// GetLength(0) is the element count of the one-dimensional array, and a null array
			// throws before anything is written. The count goes first so the reader can size its
			// array before looping; 3 bools become 4 + 3 bytes.
			int length = flag.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteBool(flag[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert an integer array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A integer</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteIntArray(int[] nbr, ref byte[] buffer, ref int offset)
		{
			// Writes the count and then each int through WriteInt. Each call checks the space and
			// may grow the buffer on its own.
			int length = nbr.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteInt(nbr[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a byte array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="b">A byte</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteByteArray(byte[] b, ref byte[] buffer, ref int offset)
		{
			// Writing byte by byte produces the same bytes as WriteBuffer with the full length.
			// WriteByte grows the buffer through CheckAndExpand, which over-allocates, whereas
			// WriteBuffer uses CheckAndRedefine, which sizes to fit.
			int length = b.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteByte(b[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a short array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="s">A short</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteShortArray(short[] s, ref byte[] buffer, ref int offset)
		{
			// Each short is written low byte first by WriteShort, two bytes apiece after the
			// count.
			int length = s.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteShort(s[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a long array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A long</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteLongArray(long[] nbr, ref byte[] buffer, ref int offset)
		{
			// Each long goes out in host order through BitConverter, eight bytes apiece.
			int length = nbr.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteLong(nbr[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a character array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="c">A character</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteCharArray(char[] c, ref byte[] buffer, ref int offset)
		{
			// Two bytes per char, in host order from BitConverter.
			int length = c.GetLength(0) ;
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteChar(c[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a float array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A float</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteFloatArray(float[] nbr, ref byte[] buffer, ref int offset)
		{
			// Four bytes per float after the count.
			int length = nbr.GetLength(0);
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteFloat(nbr[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a double array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A double</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteDoubleArray(double[] nbr, ref byte[] buffer, ref int offset)
		{
			// Eight bytes per double after the count.
			int length = nbr.GetLength(0);
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteDouble(nbr[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a decimal array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="nbr">A decimal</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteDecimalArray(decimal[] nbr, ref byte[] buffer, ref int offset)
		{
			// Each decimal contributes its four GetBits words, 16 bytes per element.
			int length = nbr.GetLength(0);
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteDecimal(nbr[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Convert a string array into an array of bytes and add it to the buffer
		/// </summary>
		/// <param name="text">A string</param>
		/// <param name="buffer">The buffer to add the information to</param>
		/// <param name="offset">The offset to start writing at</param>
		public void WriteStringArray(string[] text, ref byte[] buffer, ref int offset)
		{
			// Each string writes its own count, with -1 for a null entry, so the array may contain
			// nulls even though the array itself must not be null.
			int length = text.GetLength(0);
			WriteInt(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				WriteString(text[i], ref buffer, ref offset);
			}
		}

		#endregion

		#endregion

		#endregion

		#region Release Binary Formatter methods:  IFormatter implementation

		/// <summary>
		/// Read a bool from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the bool from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting bool</param>
		public virtual void Read(byte[] buffer, ref int offset, out bool result)
		{
			// Bools and bytes are single bytes and are never aligned, so a bool written at offset
			// 5 is read from offset 5. Only an exact 1 is true.
			result = buffer[offset++] == 1;
		}


		/// <summary>
		/// Read a byte from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the byte from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting byte</param>
		public virtual void Read(byte[] buffer, ref int offset, out byte result)
		{
			// No alignment is applied to a byte, which keeps runs of bytes dense in the release
			// layout.
			result = (byte)(buffer[offset++] & 0xFF);
		}


		/// <summary>
		/// Read a char from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the char from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting char</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out char result)
		{
			// Rounds the offset up to the next multiple of four: adding 3 and clearing the two low
			// bits turns 5, 6 or 7 into 8 and leaves 8 as 8. The writer skipped the same padding,
			// so both sides land on the same start as long as they make the same sequence of
			// calls.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			// The check runs after the alignment, so it covers the padded position, and it throws
			// rather than letting the pointer read run past the array.
			CheckReadable(buffer, offset, sizeof(char));
			fixed (byte* pb = &buffer[offset])
			{
				// The two bytes are loaded as a ushort in host byte order and cast to char.
				// Afterwards the offset sits two past a multiple of four, so the next aligned read
				// skips two padding bytes.
				result = (char)*((ushort*)pb);
			}
			offset += sizeof(char);
		}


		/// <summary>
		/// Read a short from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the short from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting short</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out short result)
		{
			// Uses the same rounding as the char read, so a short always starts on a multiple of
			// four even though it is two bytes wide. Writing a short at 0 and then an int puts the
			// int at 4, not at 2.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(short));
			fixed (byte* pb = &buffer[offset])
			{
				// The dereference uses host byte order, matching the pointer store in
				// Write(short).
				result = *((short*)pb);
			}
			offset += sizeof(short);
		}


		/// <summary>
		/// Read an int from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the int from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting int</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out int result)
		{
			// The count prefixes of every release string and array come through this method, so
			// their positions follow this rounding.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(int));
			fixed (byte* pb = &buffer[offset])
			{
				// The aligned address lets the 4-byte load read the int directly, in host order.
				result = *((int*)pb);
			}
			offset += sizeof(int);
		}


		/// <summary>
		/// Read a long from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the long from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting long</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out long result)
		{
			// Longs are aligned only to four, not eight, so a long can start at 4 or 12; its eight
			// bytes are then loaded in host order.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(long));
			fixed (byte* pb = &buffer[offset])
			{
				result = *((long*)pb);
			}
			offset += sizeof(long);
		}


		/// <summary>
		/// Read a float from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the float from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting float</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out float result)
		{
			// Floats follow the same four-byte alignment and host-order load as ints.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(float));
			fixed (byte* pb = &buffer[offset])
			{
				result = *((float*)pb);
			}
				offset += sizeof(float);
		}


		/// <summary>
		/// Read a double from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the double from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting double</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out double result)
		{
			// Doubles are aligned to four like longs, and sizeof(double) is 8.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(double));
			fixed (byte* pb = &buffer[offset])
			{
				result = *((double*)pb);
			}
				offset += sizeof(double);
		}


		/// <summary>
		/// Read a decimal from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the decimal from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting decimal</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out decimal result)
		{
			// sizeof(decimal) is 16, and the whole decimal is copied as its raw memory image,
			// matching the raw store in Write(decimal), instead of going through the GetBits words
			// that the pre-release ReadDecimal expects.
			offset = (offset + 3) & ~3; // aligned on 4 boundary
			CheckReadable(buffer, offset, sizeof(decimal));
			fixed (byte* pb = &buffer[offset])
			{
				result = *((decimal*)pb);
			}
				offset += sizeof(decimal);
		}


		/// <summary>
		/// Read a string from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the string from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The resulting string</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out string result)
		{
			int length;
			// The character count is an aligned int, so up to three padding bytes may come before
			// it. -1 marks null and 0 marks empty, as written by Write(string).
			Read(buffer, ref offset, out length);

			if (length < 0)
			{
				// A null string consumes only the padding and the count.
				result = null;
				return;
			}
			else if (length == 0)
			{
				result = "";
				return;
			}

			// Unicode chars so length doubled
			if (length > (buffer.Length - offset) / 2)
			{
				// Throwing leaves the offset just past the count. With 10 bytes remaining, a count
				// of 5 passes the test above and a count of 6 reaches this line.
				throw new Exception("BinaryFormatter.Read string length too long");
			}

			// The characters follow the count with no further alignment, because the count already
			// ended on a multiple of four. PtrToStringUni copies exactly length UTF-16 units into
			// a new string.
			fixed (byte* b = &(buffer[offset]))
			{
				result = Marshal.PtrToStringUni(new IntPtr(b), length);
			}
				// After an odd number of characters the offset ends two past a multiple of four,
				// so the next aligned field skips two bytes.
				offset += (2 * length);	// Unicode chars so length doubled
		}


		/// <summary>
		/// Read a struct from the buffer.
		/// </summary>
		/// <param name="buffer">The buffer to extract the struct from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="type">The type of the structure</param>
		/// <param name="result">The resulting struct</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, Type type, out object result)
		{
			// Only value types are accepted. A class type is reported with a time-stamped message
			// through NKDbgPrintfW and then rejected with ArgumentException, before the offset
			// moves.
			if (!type.IsValueType)
			{
				// Error:  can only read a general object as a value type
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Read:  - cannot read a general object\r\n");
				throw new ArgumentException("BinaryFormatter.Read - cannot read a general object");
			}

			int length;
			// The stored size is aligned like any int, and it later decides how far the offset
			// advances past the struct.
			Read(buffer, ref offset, out length);	// size gets stored first

			// Marshal.SizeOf(type) bytes must fit at the offset. The marshaled image starts right
			// after the size, with no further alignment.
			CheckReadable(buffer, offset, Marshal.SizeOf(type));

			fixed (byte* b = &(buffer[offset]))
			{
				// Both the unmarshal and the offset step happen while the buffer is pinned. The
				// offset moves by the stored size, not by the size checked above.
				result = Marshal.PtrToStructure(new IntPtr(b), type);
				offset += length;
			}
		}


		/// <summary>
		/// Read a bool array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		public virtual void Read(byte[] buffer, ref int offset, out bool[] result)
		{
			int length;
			// The count is aligned. The bools that follow are packed one byte each, just as
			// Write(bool[]) emits them through the unaligned Write(bool).
			Read(buffer, ref offset, out length);
			result = new bool[length];

			for (int i = 0; i < length; i++)
			{
				// Applies the single-bool rule, so only an exact 1 is true. The indexer throws if
				// the array ends before length bytes have been read.
				result[i] = buffer[offset++] == 1;
			}
		}


		/// <summary>
		/// Read a byte array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		public virtual void Read(byte[] buffer, ref int offset, out byte[] result)
		{
			int length;
			// A release byte array is an aligned count followed by raw bytes, with no padding
			// after the count.
			Read(buffer, ref offset, out length);
			result = new byte[length];

			// The local Length is the byte count to copy, kept separate from the element count;
			// for bytes the two are equal.
			int Length = length;
			// BlockCopy throws if fewer than Length bytes remain past the offset, and the offset
			// only moves after a successful copy. A negative count has already made the allocation
			// above throw.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a char array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out char[] result)
		{
			int length;
			// The element count is aligned, and the chars follow it packed as UTF-16 units.
			Read(buffer, ref offset, out length);
			result = new char[length];

			int Length = 2 * length;	// Unicode so needs twice as much space as length
			// BlockCopy works on the raw bytes of a primitive array, so copying 2 * length bytes
			// fills all length chars in host order; 3 chars copy 6 bytes.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a short array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out short[] result)
		{
			int length;
			// The aligned count is followed by the packed shorts.
			Read(buffer, ref offset, out length);
			result = new short[length];

			int Length = 2 * length;	// 2 is the size of short
			// The elements are not aligned one by one, so a 3-short array occupies 6 bytes right
			// after its count, and the offset then ends two past a multiple of four.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read an integer array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out int[] result)
		{
			int length;
			// Because the count leaves the offset on a multiple of four, the ints that follow also
			// start aligned.
			Read(buffer, ref offset, out length);
			result = new int[length];

			int Length = 4 * length;	// 4 is the size of int
			// BlockCopy fills the int array from 4 * length bytes in host order; 3 ints copy 12
			// bytes.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a long array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out long[] result)
		{
			int length;
			// The count is aligned, and the longs follow it directly.
			Read(buffer, ref offset, out length);
			result = new long[length];

			int Length = 8 * length;	// 8 is the size of long
			// Copies 8 * length bytes, so 2 longs consume 16 bytes after the count.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a float array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out float[] result)
		{
			int length;
			Read(buffer, ref offset, out length);
			result = new float[length];

			int Length = 4 * length;	// 4 is the size of float
			// Copies 4 * length bytes into the float array, in host order.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a double array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out double[] result)
		{
			int length;
			Read(buffer, ref offset, out length);
			result = new double[length];

			int Length = 8 * length;	// 8 is the size of Double
			// Copies 8 * length bytes into the double array, in host order.
			Buffer.BlockCopy(buffer, offset, result, 0, Length);
			offset += Length;
		}


		/// <summary>
		/// Read a decimal array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, out decimal[] result)
		{
			int length;
			// The count is read first, and each decimal is then read on its own.
			Read(buffer, ref offset, out length);
			result = new decimal[length];

			// Unlike the other numeric arrays, decimals are read one at a time through
			// Read(decimal). Each call re-aligns, but after the count and after each 16-byte
			// element the offset is already a multiple of four, so no padding appears.
			for (int i = 0; i < length; i++)
			{
				Read(buffer, ref offset, out result[i]);
			}
		}


		/// <summary>
		/// Read a string array off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the array from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="result">The returned array off the buffer</param>
		public virtual void Read(byte[] buffer, ref int offset, out string[] result)
		{
			int length;
			Read(buffer, ref offset, out length);
			// Each element goes through Read(string) and so has its own aligned count, which lets
			// null and empty entries survive a round trip.
			result = new string[length];

			for (int i = 0; i < length; i++)
			{
				// After an odd-length string the next element's count starts after two padding
				// bytes. If the first count lands at 4, the string "a" fills bytes 4 to 9, bytes
				// 10 and 11 are padding, and the next count starts at 12.
				Read(buffer, ref offset, out result[i]);
			}
		}


		/// <summary>
		/// Read an array of custom structures off a buffer
		/// </summary>
		/// <param name="buffer">The buffer to extract the structures from</param>
		/// <param name="offset">The offset where the data starts</param>
		/// <param name="type">The type of the structure</param>
		/// <param name="result">The returned structures off the buffer</param>
		unsafe public virtual void Read(byte[] buffer, ref int offset, Type type, out object[] result)
		{
			// Class types are refused with a logged message and ArgumentException before the count
			// is read, so the offset is unchanged when that happens.
			if (!type.IsValueType)
			{
				// Error:  can only read a general object as a value type
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Read:  - cannot read a general object\r\n");
				throw new ArgumentException("BinaryFormatter.Read - cannot read a general object");
			}

			// dynamically determined
			int length;
			Read(buffer, ref offset, out length);
			// Elements come back boxed in an object array. Each one is read by Read(type, out
			// object) with its own aligned size prefix.
			result = new object[length];

			for (int i = 0; i < length; i++)
			{
				Read(buffer, ref offset, type, out result[i]);
			}
		}


		/// <summary>
		/// Write a bool to the buffer.
		/// </summary>
		/// <param name="value">The bool to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(bool value, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(bool));

			// store value
			buffer[offset++] = (byte)(value ? 1 : 0);
		}


		/// <summary>
		/// Write a byte to the buffer.
		/// </summary>
		/// <param name="value">The byte to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(byte value, ref byte[] buffer, ref int offset)
		{
			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(byte));

			// store values
			buffer[offset++] = value;
		}


		/// <summary>
		/// Write a char to the buffer.
		/// </summary>
		/// <param name="value">The char to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(char value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(char) + delta);
			// delta is the padding up to the next multiple of four (offset 5 gives 3, offset 8
			// gives 0), and it is reserved together with the value so one expansion covers both.
			// The padding bytes are never written: in a freshly grown buffer they are zero,
			// otherwise they keep what was already there.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((char*)pb) = value;
			}
			// The store used host byte order, and the aligned Read(char) loads it back the same
			// way.
			offset += sizeof(char);
		}


		/// <summary>
		/// Write a short to the buffer.
		/// </summary>
		/// <param name="value">The short to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(short value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(short) + delta);
			// Applies the same padding rule, so a short at offset 2 moves to 4 and leaves the
			// offset at 6.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((short*)pb) = value;
			}
			// The offset now ends two past a multiple of four, so the next multi-byte write pads
			// again.
			offset += sizeof(short);
		}


		/// <summary>
		/// Write an int to the buffer.
		/// </summary>
		/// <param name="value">The int to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(int value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(int) + delta);
			// An int written at offset 1 pads three bytes and lands at 4, while one written at 4
			// stays in place. Every release count prefix is written through here.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((int*)pb) = value;
			}
			offset += sizeof(int);
		}


		/// <summary>
		/// Write a long to the buffer.
		/// </summary>
		/// <param name="value">The long to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(long value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(long) + delta);
			// Longs are padded only to four, the same rule Read(long) applies when reading them
			// back.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((long*)pb) = value;
			}
			offset += sizeof(long);
		}


		/// <summary>
		/// Write a float to the buffer.
		/// </summary>
		/// <param name="value">The float to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(float value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(float) + delta);
			// Floats follow the int padding rule and are stored in host order.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((float*)pb) = value;
			}
			offset += sizeof(float);
		}


		/// <summary>
		/// Write a double to the buffer.
		/// </summary>
		/// <param name="value">The double to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(double value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(double) + delta);
			// Doubles are padded to four like longs.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((double*)pb) = value;
			}
			offset += sizeof(double);
		}


		/// <summary>
		/// Write a decimal to the buffer.
		/// </summary>
		/// <param name="value">The decimal to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(decimal value, ref byte[] buffer, ref int offset)
		{
			// aligned on 4 boundary
			int delta = ((offset + 3) & ~3) - offset;

			// make sure buffer is big enough
			CheckAndExpand(ref buffer, offset, sizeof(decimal) + delta);
			// The decimal's 16-byte memory image is stored directly rather than through GetBits,
			// so only the release Read(decimal) decodes it.
			offset += delta;

			fixed (byte* pb = &buffer[offset])
			{
				*((decimal*)pb) = value;
			}
			offset += sizeof(decimal);
		}


		/// <summary>
		/// Write a string to the buffer.
		/// </summary>
		/// <param name="value">The string to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(string value, ref byte[] buffer, ref int offset)
		{
			// store the different types of string based on whether it's null-length or not
			if (value == null)
			{
				// -1 is written as an aligned int, the marker that Read(string) turns back into
				// null.
				Write(-1, ref buffer, ref offset);		// null string
			}
			else
			{
				// The count is the number of UTF-16 chars, not bytes, and it goes through the
				// aligned Write(int).
				Write(value.Length, ref buffer, ref offset);	// length of string

				if (value.Length == 0)
				{
					return;		// we've already stored the zero-length string
				}

				// convert the string to a byte array
				char[] letters = value.ToCharArray();

				// make sure buffer is big enough
				int bufferSize = 2 * letters.Length;	// unicode uses twice the space
				// Only the character bytes are reserved here. They follow the count with no
				// padding, because the count already ended on a multiple of four.
				CheckAndExpand(ref buffer, offset, bufferSize);

				// store the string representation
				fixed (byte* b = &(buffer[offset]))
				{
					// Marshal.Copy writes letters.Length chars, that is bufferSize bytes, at the
					// pinned address in host order.
					Marshal.Copy(letters, 0, new IntPtr(b), letters.Length);
				}
				offset += bufferSize;
			}
		}


		/// <summary>
		/// Write a struct to the buffer.
		/// </summary>
		/// <param name="type">The type of the structure</param>
		/// <param name="value">The structure to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		unsafe public virtual void Write(Type type, object value, ref byte[] buffer, ref int offset)
		{
			// Class types are logged and rejected with ArgumentException before anything is
			// written. The check looks at type, while the size and the bytes come from value
			// itself.
			if (!type.IsValueType)
			{
				// Error:  can only write a general object as a value type
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Write:  - cannot write a general object\r\n");
				throw new ArgumentException("BinaryFormatter.Write - cannot write a general object");
			}

			// Marshal.SizeOf(value) is the marshaled size. It is stored first so a reader knows
			// how far to skip past the struct.
			int length = Marshal.SizeOf(value);

			// store structure length
			Write(length, ref buffer, ref offset);

			// make sure the buffer is the right size
			CheckAndExpand(ref buffer, offset, length);

			// store the structure
			fixed (byte* start = &(buffer[offset]))
			{
				// StructureToPtr writes the marshaled image at the pinned address, and false means
				// nothing already at that memory is released first. The image starts right after
				// the aligned size, with no padding of its own.
				Marshal.StructureToPtr(value, new IntPtr(start), false);
			}

			// increment the offset appropriately
			offset += length;
		}


		/// <summary>
		/// Write a bool array to the buffer.
		/// </summary>
		/// <param name="value">The array of bool to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(bool[] value, ref byte[] buffer, ref int offset)
		{
			// The count is aligned, and each bool then takes one unaligned byte through
			// Write(bool), so 3 bools after a count at 0 fill bytes 4 to 6.
			int length = value.GetLength(0) ;
			Write(length, ref buffer, ref offset);
			for (int i = 0; i < length; i++)
			{
				Write(value[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Write a byte array to the buffer.
		/// </summary>
		/// <param name="value">The array of byte to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(byte[] value, ref byte[] buffer, ref int offset)
		{
			// Writes the count first, then the bytes in a single block copy instead of element by
			// element.
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = length;
			// Room is reserved before the copy, because BlockCopy throws rather than growing the
			// destination.
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a char array to the buffer.
		/// </summary>
		/// <param name="value">The array of char to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(char[] value, ref byte[] buffer, ref int offset)
		{
			// Follows the same count-then-block pattern. A null array throws at GetLength before
			// anything is written.
			int length = value.GetLength(0) ;
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = 2 * length;	// Unicode so needs twice as much space as length
			CheckAndExpand(ref buffer, offset, Length);
			// BlockCopy copies the raw bytes of the char array, so 2 * length bytes carry every
			// UTF-16 unit in host order.
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a short array to the buffer.
		/// </summary>
		/// <param name="value">The array of short to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(short[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = 2 * length;	// 2 is the size of short
			// Copies 2 * length bytes, so 3 shorts need 6, placed right after the aligned count.
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write an int array to the buffer.
		/// </summary>
		/// <param name="value">The array of int to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(int[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = 4 * length;	// 4 is the size of int
			// Copies 4 * length bytes. The count left the offset aligned, so the ints start on a
			// multiple of four.
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a long array to the buffer.
		/// </summary>
		/// <param name="value">The array of long to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(long[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// Copies 8 * length bytes, so an array of 1000 longs reserves 8000 bytes in one
			// expansion.
			int Length = 8 * length;	// 8 is the size of long
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a float array to the buffer.
		/// </summary>
		/// <param name="value">The array of float to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(float[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = 4 * length;	// 4 is the size of float
			// Copies 4 * length bytes of floats in host order.
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a double array to the buffer.
		/// </summary>
		/// <param name="value">The array of double to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(double[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);

			// copy the buffer info
			int Length = 8 * length;	// 8 is the size of double
			// Copies 8 * length bytes of doubles in host order.
			CheckAndExpand(ref buffer, offset, Length);
			Buffer.BlockCopy(value, 0, buffer, offset, Length);
			offset += Length;
		}


		/// <summary>
		/// Write a decimal array to the buffer.
		/// </summary>
		/// <param name="value">The array of decimal to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(decimal[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);
			// Decimals are written one by one through Write(decimal). Each is 16 bytes, so no
			// padding appears between them after the aligned count.
			for (int i = 0; i < length; i++)
			{
				Write(value[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Write a string array to the buffer.
		/// </summary>
		/// <param name="value">The array of string to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(string[] value, ref byte[] buffer, ref int offset)
		{
			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);
			// Each string carries its own aligned count, so an odd-length string leaves two
			// padding bytes before the next one, and null entries are written as -1.
			for (int i = 0; i < length; i++)
			{
				Write(value[i], ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Write a struct array to the buffer.
		/// </summary>
		/// <param name="type">The type of the structures</param>
		/// <param name="value">The array of structs to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		 unsafe public virtual void Write(Type type, object[] value, ref byte[] buffer, ref int offset)
		{
			// Class types are rejected before the count is written, so on that failure both buffer
			// and offset are unchanged.
			if (!type.IsValueType)
			{
				// Error:  can only write a general object as a value type
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Write:  - cannot write a general object\r\n");
				throw new ArgumentException("BinaryFormatter.Write - cannot write a general object");
			}

			int length = value.GetLength(0);
			Write(length, ref buffer, ref offset);
			// Each element is checked again by Write(type, value) and gets its own aligned size
			// prefix before its marshaled bytes.
			for (int i = 0; i < length; i++)
			{
				Write(type, value[i], ref buffer, ref offset);
			}
		}

		#endregion

		#region IFormatterCompatibility methods

		/// <summary>
		/// Reads a bool from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The bool read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out bool result)
		{
			// PreRelease selects the packed reader, and any other BinaryFormatterVersion value
			// goes to the aligned reader.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadBool(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a byte from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The byte read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out byte result)
		{
			// A byte is laid out the same in both layouts, one byte with no prefix, but the
			// dispatch still follows the same rule.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadByte(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a char from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The char read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out char result)
		{
			// The pre-release char is two bytes at the current offset, while the release one may
			// first skip up to three padding bytes.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadChar(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}



		/// <summary>
		/// Reads a short from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The short read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out short result)
		{
			// Shorts split the same way: two packed bytes, or two bytes at a multiple of four.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadShort(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads an int from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The int read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out int result)
		{
			// Pre-release ints are assembled byte by byte in little-endian order, while release
			// ints are loaded in host order after alignment.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadInt(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a long from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The long read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out long result)
		{
			// Pre-release longs go through BitConverter with no padding; release longs are aligned
			// to four first.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadLong(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a float from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The float read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out float result)
		{
			// Floats use the same split between packed and aligned reads.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadFloat(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a double from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The double read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out double result)
		{
			// Doubles use the same split between packed and aligned reads.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadDouble(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a decimal from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The decimal read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out decimal result)
		{
			// The two decimal layouts differ in form: GetBits words through ReadDecimal, or a raw
			// memory image after alignment.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadDecimal(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a string from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The string read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out string result)
		{
			// The pre-release reader returns an empty string when the offset is already at the
			// end. The release reader instead throws when it tries to read the count there.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadString(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Reads a struct from the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="type">The type of structure</param>
		/// <param name="result">The struct read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, Type type, out object result)
		{
			// The pre-release ReadStruct has no value-type check, while the release reader rejects
			// class types with ArgumentException.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadStruct(buffer, ref offset, type);
			}
			else
			{
				Read(buffer, ref offset, type, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The bool array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out bool[] result)
		{
			// Pre-release arrays are read one element per call, while release bool arrays read
			// their packed bytes after an aligned count.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadBoolArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The byte array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out byte[] result)
		{
			// Both layouts store a count followed by raw bytes and differ only in the count's
			// alignment.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadByteArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The char array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out char[] result)
		{
			// The release path fills the char array in one block copy; the pre-release path
			// decodes one char at a time.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadCharArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The short array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out short[] result)
		{
			// The release path block-copies shorts after an aligned count; the pre-release path
			// calls ReadShort for each element.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadShortArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The int array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out int[] result)
		{
			// The release path block-copies ints after an aligned count; the pre-release path
			// assembles each one with ReadInt.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadIntArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The long array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out long[] result)
		{
			// Longs split the same way, by element or by block copy.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadLongArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The float array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out float[] result)
		{
			// Floats split the same way, by element or by block copy.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadFloatArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The double array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out double[] result)
		{
			// Doubles split the same way, by element or by block copy.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadDoubleArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The decimal array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out decimal[] result)
		{
			// Both paths read decimals one at a time, but the element bytes differ in form between
			// the two layouts.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadDecimalArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="result">The string array read from the buffer</param>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, out string[] result)
		{
			// Both paths give each string its own count. In the release layout each count is
			// aligned.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				result = ReadStringArray(buffer, ref offset);
			}
			else
			{
				Read(buffer, ref offset, out result);
			}
		}


		/// <summary>
		/// Read an array of custom structures off a buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="buffer">The buffer to read from</param>
		/// <param name="offset">The offset to begin reading at</param>
		/// <param name="type">The type of structure</param>
		/// <param name="result">The result read from the buffer as a general object</param>
		/// <exception cref="InvalidOperationException">If trying to read into an array of 'structs'</exception>
		public virtual void Read(BinaryFormatterVersion binaryFormatterVersion, byte[] buffer, ref int offset, Type type, out object[] result)
		{
			// Arrays of structs exist only in the release layout. Asking for them with PreRelease
			// logs a message and throws InvalidOperationException without moving the offset.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Error:  Do not add any code to the pre-release version
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Read:  - cannot read an array of 'struct's\r\n");
				throw new InvalidOperationException("BinaryFormatter.Read - cannot read an array of 'struct's");
			}
			else
			{
				Read(buffer, ref offset, type, out result);
			}
		}


		/// <summary>
		/// Writes a bool to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The bool to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, bool value, ref byte[] buffer, ref int offset)
		{
			// Writes mirror the reads: PreRelease goes to the packed writers and any other version
			// to the aligned overloads. The reader must be given the same version.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				WriteBool(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a byte to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The byte to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, byte value, ref byte[] buffer, ref int offset)
		{
			// A single byte is written the same way by both paths.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				WriteByte(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a char to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The char to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, char value, ref byte[] buffer, ref int offset)
		{
			// The release char write may insert up to three padding bytes first; the pre-release
			// one writes at the current offset.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				WriteChar(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a short to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The short to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, short value, ref byte[] buffer, ref int offset)
		{
			// Shorts follow the same split between packed and aligned writes.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				WriteShort(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an int to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The int to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion,int value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// The pre-release int is written byte by byte in little-endian order, while the
				// release int is stored in host order after padding.
				WriteInt(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a long to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The long to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, long value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Longs follow the same split between packed and aligned writes.
				WriteLong(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a float to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The float to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, float value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Floats follow the same split between packed and aligned writes.
				WriteFloat(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a double to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The double to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, double value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Doubles follow the same split between packed and aligned writes.
				WriteDouble(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a decimal to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The decimal to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, decimal value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// The pre-release decimal goes out as GetBits words, the release one as a raw
				// 16-byte image.
				WriteDecimal(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a string to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The string to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, string value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Both writers store -1 for null and a char count otherwise; only the count's
				// alignment differs.
				WriteString(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes a struct to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="type">The type of struct to write</param>
		/// <param name="value">The struct to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, Type type, object value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// The PreRelease path passes only value to WriteStruct, so type is not consulted
				// there, while the release path checks type.IsValueType first.
				WriteStruct(value, ref buffer, ref offset);
			}
			else
			{
				Write(type, value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The bool array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, bool[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Pre-release bools follow an unaligned count, release bools an aligned one; both
				// use one byte per element.
				WriteBoolArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The byte array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, byte[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// PreRelease writes the bytes one at a time through WriteByteArray, while the
				// release path uses one BlockCopy.
				WriteByteArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The char array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, char[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Chars go out per element in the pre-release path and as one block in the release
				// path.
				WriteCharArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The short array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, short[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Shorts go out per element in the pre-release path and as one block in the
				// release path.
				WriteShortArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The int array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, int[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Ints go out per element in the pre-release path and as one block in the release
				// path.
				WriteIntArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The long array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, long[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Longs go out per element in the pre-release path and as one block in the release
				// path.
				WriteLongArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The float array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, float[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Floats go out per element in the pre-release path and as one block in the
				// release path.
				WriteFloatArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The double array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, double[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Doubles go out per element in the pre-release path and as one block in the
				// release path.
				WriteDoubleArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The decimal array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, decimal[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Both paths write decimals per element, in their own byte forms.
				WriteDecimalArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="value">The string array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, string[] value, ref byte[] buffer, ref int offset)
		{
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Both paths give each string its own count, and the release path may pad between
				// strings.
				WriteStringArray(value, ref buffer, ref offset);
			}
			else
			{
				Write(value, ref buffer, ref offset);
			}
		}


		/// <summary>
		/// Writes an array to the buffer using the given Binary Formatter Version.
		/// </summary>
		/// <param name="binaryFormatterVersion">The type of Binary Formatter</param>
		/// <param name="type">The type of structure to write</param>
		/// <param name="value">The struct array to write</param>
		/// <param name="buffer">The buffer to write to</param>
		/// <param name="offset">The offset to begin writing at</param>
		/// <exception cref="InvalidOperationException">If trying to write an array of 'structs'</exception>
		public virtual void Write(BinaryFormatterVersion binaryFormatterVersion, Type type, object[] value, ref byte[] buffer, ref int offset)
		{
			// Struct arrays are refused for PreRelease with a logged message and
			// InvalidOperationException, before anything is written.
			if (binaryFormatterVersion == BinaryFormatterVersion.PreRelease)
			{
				// Error:  Do not add any code to the pre-release version
				Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "BinaryFormatter.Write:  - cannot write an array of 'struct's\r\n");
				throw new InvalidOperationException("BinaryFormatter.Write - cannot write an array of 'struct's");
			}
			else
			{
				Write(type, value, ref buffer, ref offset);
			}
		}

		#endregion

		#region Extra methods

		// Checks that the given number of bytes can be read at the offset
		private static void CheckReadable(byte[] buffer, int offset, int size)
		{
			// The test is written as size > Length - offset rather than offset + size > Length, so
			// large sizes cannot overflow the comparison, and a negative offset is refused too.
			// With a 10-byte buffer, reading 4 bytes at offset 6 passes and at offset 7 throws.
			if (offset < 0 || size > buffer.Length - offset)
			{
				throw new IndexOutOfRangeException("BinaryFormatter.Read - data extends past the end of the buffer");
			}
		}

		/// <summary>
		/// Grows the caller's buffer when usedLength + requiredSpace exceeds its length, to twice
		/// the needed total, with the total first raised to at least 50, so repeated small writes
		/// do not reallocate each time. A 100-byte buffer at offset 98 needing 8 becomes 212 bytes;
		/// an empty buffer needing 4 becomes 100 bytes. A null buffer throws at buffer.Length.
		/// </summary>
		private void CheckAndExpand(ref byte[] buffer, int usedLength, int requiredSpace)
		{
			int totalSpace = usedLength + requiredSpace;

			// if necessary, expand buffer
			if (totalSpace > buffer.Length)
			{
				// expand buffer to handle at least 50 bytes
				if (totalSpace < 50)
				{
					totalSpace = 50;
				}

				// move old data to bigger buffer
				byte[] newBuffer = new byte[2 * totalSpace];
				// Only the bytes before usedLength are copied, so anything the caller had stored
				// past the offset is not kept when the buffer grows. The caller sees the new array
				// through the ref parameter.
				Array.Copy(buffer, 0, newBuffer, 0, usedLength);

				// switch the buffers
				buffer = newBuffer;
			}
		}


		// Checks if the buffer is wide enough and resizes if not
		private void CheckAndRedefine(ref byte[] buffer, int usedLength, int requiredSpace)
		{
			// Unlike CheckAndExpand, the new size is the needed total itself, with a floor of 50
			// and no doubling. A 100-byte buffer at offset 98 needing 8 becomes exactly 106 bytes,
			// so the next write that needs space grows it again.
			int totalSpace = usedLength + requiredSpace;

			// if necessary, redefine the buffer size
			if (totalSpace > buffer.Length)
			{
				// resize buffer
				if (totalSpace < 50)
				{
					totalSpace = 50;
				}

				// move old data to bigger buffer
				byte[] newBuffer = new byte[totalSpace];
				// As in CheckAndExpand, bytes past usedLength are not carried over, and the
				// replacement array reaches the caller through the ref parameter.
				Array.Copy(buffer, 0, newBuffer, 0, usedLength);

				// switch the buffers
				buffer = newBuffer;
			}
		}

		#endregion
	}
}
