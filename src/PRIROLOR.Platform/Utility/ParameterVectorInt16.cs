/*
 * Stores a vector of Int16 values on top of ParameterVector<Int16> and gives it a compact binary
 * form: an Int32 count followed by each value's BitConverter bytes in machine byte order. The
 * IParameterVectorInt16 members only forward to the generic IParameterVector<Int16> members, so
 * storage, indexing and validation come from the base class. ToBinary and FromBinaryOverride
 * mirror each other and must change together.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
  [ Serializable( ), ClassInterface( ClassInterfaceType.None ), Guid( "6BE3B918-CDA2-48d9-9A1B-29229CF5193D" ) ]
  internal class ParameterVectorInt16 : ParameterVector<Int16>, IParameterVectorInt16
  {
    #region Constants
    private const string versionVectorInt16 = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorInt16( this );
    }
    #endregion

    #region Binary members
    public override byte[ ] ToBinary( )
    {
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        // When Undefined is true the count is written as zero, so reading the buffer back hands
        // SetValue an empty array.
        Int16[ ] value = Undefined ? null : ( ( IParameterVectorInt16 )this ).Value;
        int valueCount = value == null ? 0 : value.Length;
        int binaryLength = sizeLength + valueCount * sizeValue;
        byte[ ] binaryBuffer = new byte[ binaryLength ];

        Array.Copy( BitConverter.GetBytes( valueCount ), 0, binaryBuffer, 0, sizeLength );
        if ( value != null )
        {
          int offset = sizeLength;
          for ( int i = 0; i < valueCount; i++ )
          {
            // GetBytes on an Int16 gives two bytes. sizeValue bytes are copied per element and
            // offset advances by the same amount, so element i sits at sizeLength + i * sizeValue.
            Array.Copy( BitConverter.GetBytes( value[i] ), 0, binaryBuffer, offset, sizeValue );
            offset += sizeValue;
          }
        }
        return binaryBuffer;
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region IParameterVectorInt16 members
    /// <summary>
    /// The explicit members pass reads and writes straight to the generic property and indexer, so
    /// any checks those perform apply here too.
    /// </summary>
    Int16[ ] IParameterVectorInt16.Value { get { return ( ( IParameterVector<Int16> )this ).Value; } set { ( ( IParameterVector<Int16> )this ).Value = value; } }
    Int16 IParameterVectorInt16.this[ int index ] { get { return ( ( IParameterVector<Int16> )this )[index]; } set { ( ( IParameterVector<Int16> )this )[index] = value; } }
    public virtual bool Validate( Int16 value )
    { return ( ( IParameterVector<Int16> )this ).Validate( value ); }
    #endregion

    #region Constructors
    #region Constructor ParameterVectorInt16
    public ParameterVectorInt16( ) { }
    #endregion
    #region Constructor ParameterVectorInt16
    public ParameterVectorInt16( string name, IValueDomain valueDomain ) : base( name, valueDomain ) { }
    #endregion
    #region Constructor ParameterVectorInt16
    public ParameterVectorInt16( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
    #endregion
    #region Constructor ParameterVectorInt16
    public ParameterVectorInt16( BKXmlTextReader xmlReader ) : base( xmlReader ) { }
    #endregion
    #region Constructor ParameterVectorInt16 ( Copy constructor )
    public ParameterVectorInt16( ParameterVectorInt16 par ) : base( par ) { }
    #endregion
    #endregion

    #region FromBinaryOverride
    /// <summary>
    /// Reads the count at offset, then that many Int16 values, and leaves offset just past the last
    /// element so the caller can go on reading. For example, a count of 2 read at offset 0 leaves
    /// offset at sizeLength + 2 * sizeValue.
    /// </summary>
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      if ( array.Length < offset + sizeValue )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorInt16.FromBinaryOverride", sizeValue, offset ); }
      int length = BitConverter.ToInt32( array, offset );
      offset += sizeLength;
      Int16[ ] setValue = new Int16[ length ];
      for ( int i = 0; i < length; i++ )
      {
        setValue[ i ] = BitConverter.ToInt16( array, offset );
        offset += sizeValue;
      }
      SetValue( setValue );
    }
    #endregion
  }
}
