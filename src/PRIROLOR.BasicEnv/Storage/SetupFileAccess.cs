using System;
using System.IO;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Base class for file access.
  /// </summary>
  class SetupFileAccessBase
  {
    #region Public Methods 

    /// ********************************************************************************
    /// <summary>
    /// SetupFileAccessBase constructor.
    /// </summary>
    /// ********************************************************************************
   public SetupFileAccessBase()
    {
      // Every value passing through is added to a running 16-bit checksum and a byte count, until
      // Reset.
      checkSum16 = new CheckSum16();
      // Scratch buffers are shared per instance, so one reader or writer must not be used from
      // several threads.
      tempByte = new byte[ 1];
      tempUInt16 = new byte[ 2];
    }
    #endregion 
    #region Protected Methods 

    /// ********************************************************************************
    /// <summary>
    /// Gets the CheckSum property.
    /// </summary>
    /// ********************************************************************************
    public UInt16 CheckSum
    {
      get
      {
        // The checksum bytes are interpreted in the machine's byte order.
        return BitConverter.ToUInt16(checkSum16.CheckSum, 0);
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the Length property.
    /// </summary>
    /// ********************************************************************************
    public int Length
    {
      get
      {
        return length;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Reset the accessbase object.
    /// </summary>
    /// ********************************************************************************
    public void Reset()
    {
      checkSum16.Reset();
      // Only the checksum and count are cleared; the stream position is unchanged. Call this at
      // the start of each checksummed section.
      length = 0;
    }

    protected int length;
    protected byte[] tempByte;
    protected byte[] tempUInt16;
    protected CheckSum16 checkSum16;
    #endregion 
  }

  /// <summary>
  /// Setup file reader.
  /// </summary>
  class SetupFileReader : SetupFileAccessBase
  {
    #region Public Methods 

    /// ********************************************************************************
    /// <summary>
    /// SetupFileReader constructor.
    /// </summary>
    /// <param name="fileStream"> The file stream. </param>
    /// ********************************************************************************
    public SetupFileReader(FileStreamWin32 fileStream)
    {
      binaryReader = new BinaryReader( fileStream);
    }

    /// ********************************************************************************
    /// <summary>
    /// Close the SetupFileReader object.
    /// </summary>
    /// ********************************************************************************
    public void Close()
    {
      // Closing the BinaryReader also closes the file stream passed in.
      binaryReader.Close();
    }
    #endregion 
    #region Protected Methods 

    /// ********************************************************************************
    /// <summary>
    /// Reads a byte.
    /// </summary>
    /// <param name="v"> The read byte. </param>
    /// ********************************************************************************
    public void Read( out byte v)
    {
      // tempByte is replaced by the array ReadBytes returns. At end of stream that array is empty,
      // and indexing it throws IndexOutOfRangeException.
      Read( out tempByte, 1);
      v = tempByte[ 0];
    }

    /// ********************************************************************************
    /// <summary>
    ///  Reads a ushort.
    /// </summary>
    /// <param name="v"> The read ushort. </param>
    /// ********************************************************************************
    public void Read( out UInt16 v)
    {
      Read( out tempUInt16, 2);
      // Machine byte order is used, matching the writer, so files read back correctly on hosts
      // with the same endianness.
      v = BitConverter.ToUInt16( tempUInt16, 0);
    }

    /// ********************************************************************************
    /// <summary>
    /// Reads a byte array.
    /// </summary>
    /// <param name="v"> Read byte array. </param>
    /// <param name="arrayLength"> Length of the array. </param>
    /// ********************************************************************************
    public void Read( out byte[] v, int arrayLength)
    {
      v = binaryReader.ReadBytes( arrayLength); 
      checkSum16.Add( v);
      // Length grows by the requested count even when ReadBytes returns fewer bytes at end of
      // stream.
      length += arrayLength;
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the EndOfFile property.
    /// </summary>
    /// ********************************************************************************
    public bool EndOfFile
    {
      get
      {
        // Length and Position require a seekable stream.
        long lengthOfStream = binaryReader.BaseStream.Length;
        long streamPosition = binaryReader.BaseStream.Position;
        return streamPosition >= lengthOfStream;
      }
    }

    private BinaryReader binaryReader;
    #endregion
  }

  /// <summary>
  /// Setup file writer.
  /// </summary>
  class SetupFileWriter : SetupFileAccessBase
  {
    #region Public Methods 

    /// ********************************************************************************
    /// <summary>
    /// SetupFileWriter constructor.
    /// </summary>
    /// <param name="fileStream"> The file stream. </param>
    /// ********************************************************************************
    public SetupFileWriter(FileStreamWin32 fileStream)
    {
      binaryWriter = new BinaryWriter( fileStream);
    }

    /// ********************************************************************************
    /// <summary>
    /// Closes the setup file writer.
    /// </summary>
    /// ********************************************************************************
    public void Close()
    {
      // Closing the BinaryWriter also closes the file stream passed in.
      binaryWriter.Close();
    }
    #endregion 
    #region Protected Methods 

    /// ********************************************************************************
    /// <summary>
    /// Writes a byte.
    /// </summary>
    /// <param name="v"> Written byte. </param>
    /// ********************************************************************************
    public void Write( byte v)
    {
      tempByte[ 0] = v;
      Write( tempByte);
    }

    /// ********************************************************************************
    /// <summary>
    /// Writes a ushort.
    /// </summary>
    /// <param name="v"> Written ushort. </param>
    /// ********************************************************************************
    public void Write( UInt16 v)
    {
      // GetBytes returns a new two-byte array each call, replacing the scratch buffer.
      tempUInt16 = BitConverter.GetBytes( v);
      Write( tempUInt16);
    }

    /// ********************************************************************************
    /// <summary>
    /// Writes a byte array.
    /// </summary>
    /// <param name="v"> Written byte array. </param>
    /// ********************************************************************************
    public void Write( byte[] v)
    {
      int n = v.GetLength( 0);
      // Count and checksum cover exactly the bytes handed to the writer, in the same order as the
      // reader adds them.
      length += n;
      checkSum16.Add( v);
      binaryWriter.Write( v);
    }

    BinaryWriter binaryWriter;
    #endregion
  }
}
