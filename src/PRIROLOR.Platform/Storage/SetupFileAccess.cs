using System;
using System.IO;
using System.Text;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Access class to be used for both read and write to and from external Setup files.
	/// </summary>
	internal class SetupFileAccessBase
	{
		/// <summary>Temporary storage for buffered single byte <-> byte[1] bit-level operations</summary>
		protected byte[] tempByte;
		
		/// <summary>Temporary storage for buffered single ushort <-> byte[2] bit-level operations</summary>
		protected byte[] tempUInt16;

		/// <summary>Length of processed data in bytes</summary>
		protected int length =0;
		
		/// <summary>CheckSum16 object that accumulates checksum byte sums</summary>
		protected CheckSum16 checkSum16 = null;

		/// <summary>
		/// Constructor
		///		This access class is only used for setup file access.		 
		/// </summary>
		public SetupFileAccessBase()
		{
			// One checksum and length state is kept per instance, so a reader and a writer on the
			// same stream track their records separately.
			checkSum16 = new CheckSum16();
			tempByte = new Byte[1];
			tempUInt16 = new Byte[2];
		}//Constructor
		
		/// <summary>
		/// Reset internal fields that indicate data processing progress
		/// </summary>
		///
		/// <returns>none</returns>
		public void Reset()
		{
			//Reset number of processed bytes
			length = 0;
			
			//Reset checksum			
			checkSum16.Reset();
		}//Reset
				
		/// <summary>
		/// Return the checksum maintained by the checksum object.
		/// </summary>
		///
		/// <returns>the two byte checksum</returns>
		public ushort CheckSum { get { return BitConverter.ToUInt16(checkSum16.CheckSum, 0);} }		

		/// <summary>
		/// Return the length in bytes of the record processed so far.  Reset after each
		/// new record read / write.
		/// </summary>
		///
		/// <returns>the length of the record so far</returns>
		public int Length { get { return length;} }		
	}//SetupFileAccessBase

	/// <summary>
	/// Access class to be used for read only access to external setup files.
	/// </summary>
	internal class SetupFileReader : SetupFileAccessBase
	{
		
		/// <summary>The .NET BinaryReader from which read operation are initiated</summary>
		private BinaryReader binaryReader =null;

		/// <summary>
		/// Constructor for this storage read setup access class.
		/// </summary>
		///
		/// <param name="fileStream">The stream object provided by the OpenStorageSetupDisk object.</param>
		/// <return>none</return>
		public SetupFileReader(FileStream fileStream) : base()
		{
			binaryReader = new BinaryReader(fileStream);
		}//SetupFileReader
		
		/// <summary>
		/// Close the open bin reader back / stream back
		/// </summary>
		public void Close()
		{
			binaryReader.Close();			
		}
		
		/// <summary>
		/// Read a single byte from the StreamReader.  Uses the buffered byte location 'tempByte'.
		/// </summary>
		///
		/// <param name="v">the byte that's read is stored in this byte *reference*.</param>
		/// <return>none</return>
		public void Read(out byte v)
		{
			// Every read goes through the array overload so each byte adds to the length and the
			// checksum.
			Read(out tempByte, 1);	
			v = tempByte[0];
		}//Read(byte)
			
		/// <summary>
		/// Read a single 16-bit ushort from the BinaryReader.  Uses the buffered ushort location 'tempUInt16'.
		/// </summary>
		///
		/// <param name="v">Destination for the read short value</param>
		/// <return>none</return>
		public void Read(out ushort v)
		{
			Read(out tempUInt16, 2);
			// BitConverter uses the machine's byte order, which matches the writer only on hosts
			// with the same endianness.
			v = BitConverter.ToUInt16(tempUInt16, 0);			
		}//Read(ushort)
			
			
		/// <summary>
		/// Read a arbitrary length array of bytes from the BinaryReader
		/// </summary>
		///
		/// <param name="v">Destination byte array for the data</param>
		/// <param name="arrayLength">Explicit definition of number of bytes to read,
		///    as the calling function may have a larger buffer than needed.</param>
		/// <return>none</return>
		public void Read(out byte[] v, int arrayLength)
		{			
			v = binaryReader.ReadBytes(arrayLength);
			//Compute checksum
			checkSum16.Add(v);
			// The requested count is added, not the count actually returned, so a short read at
			// end of stream still raises Length; ReadGroup notices this only through the checksum
			// and other fields.
			length += arrayLength;
		}//Read(byte[],int)
		
		/// <summary>Return true if we are at the stream end</summary>
		public bool EndOfFile
		{
			get
			{
				// The stream length is read on each call, so this tracks the current file size.
				long length = binaryReader.BaseStream.Length;			
				long position = binaryReader.BaseStream.Position;
				return (position >= length); 
			}
		}

	}//class SetupFileReader
	
	/// <summary>
	/// Access class to be used for write only access to external Setup files.
	/// </summary>
	internal class SetupFileWriter : SetupFileAccessBase
	{
		/// <summary>
		/// .NET's bineary writer object that receives all write operations
		/// </summary>
		private BinaryWriter binaryWriter =null;
		
		/// <summary>
		/// Setup file writer constructor
		/// </summary>		
		public SetupFileWriter(FileStream fileStream) : base()
		{
			binaryWriter = new BinaryWriter(fileStream);
		}
		
		/// <summary>
		/// CLose the binary writer here to flush internal buffers.
		/// </summary>
		public void Close()
		{
			binaryWriter.Close();			
		}
		
		/// <summary>
		/// Low-level write of single byte.  Uses the buffered byte location 'tempByte'.
		/// </summary>
		/// <param name="v">Write the byte out to the data stream object.</param>
		public void Write(Byte v)
		{
			tempByte[0] = v;
			Write(tempByte);
		}//Write(byte)
		
		/// <summary>
		/// Low-level write of SHORT.  Uses the buffered ushort location 'tempUInt16'.
		/// </summary>
		/// <param name="v">Write the ushort to the data stream object.</param>
		public void Write(ushort v)
		{
			// GetBytes allocates a new array, replacing the buffer rather than reusing it.
			tempUInt16 = BitConverter.GetBytes(v);
			Write(tempUInt16);
		}//Write(ushort)
		
		/// <summary>
		/// Low-level write of byte array.  Uses the class method defined.
		/// </summary>
		/// <param name="v">Write the byte to the data stream object.</param>
		public void Write(byte[] v)
		{		  	  
			int nbytes = v.GetLength(0);
			length += nbytes;
			// The checksum and length change before the bytes reach the stream, so a write that
			// fails still counts them.
			checkSum16.Add(v);
		    binaryWriter.Write(v);		
		}//Write(byte[])
	}//class SetupFileWriter
}//namespace
