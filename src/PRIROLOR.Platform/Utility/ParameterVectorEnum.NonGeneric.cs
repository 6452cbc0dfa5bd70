/*
 * Turns an enum-valued parameter vector, kept as boxed objects by ParameterVectorObject, into a
 * flat byte layout and back. The layout is an Int32 element count followed by one Int32 per
 * element. ToBinary takes the read lock when the instance is synchronized and reads the values
 * through the object[] interface. FromBinaryOverride moves the caller's offset past what it read,
 * then hands an int[] to SetValue. Bytes follow the machine's byte order through BitConverter, so
 * writer and reader must share it.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// With ClassInterfaceType.None, COM clients reach the class only through the interfaces it
  /// implements, and this Guid identifies the class.
  /// </summary>
  [ Serializable( ), ClassInterface( ClassInterfaceType.None ), Guid( "8E198EA3-9083-4e93-BB08-B54FDB3237B0" ) ]
  internal class ParameterVectorEnum : ParameterVectorObject, IParameterVectorEnum
  {
    #region Constants
    private const string versionVectorEnum = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorEnum( this );
    }
    #endregion

    #region Binary members
    public override byte[ ] ToBinary( )
    {
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        // An undefined parameter is written as a count of zero with no element bytes, so the
        // buffer is just sizeLength long.
        object[ ] value      = Undefined ? null : ( ( IParameterVectorObject )this ).Value;
        int valueCount       = value == null ? 0 : value.Length;
        int binaryLength     = sizeLength + valueCount * sizeValue;
        byte[ ] binaryBuffer = new byte[ binaryLength ];

        Array.Copy( BitConverter.GetBytes( valueCount ), 0, binaryBuffer, 0, sizeLength );
        if ( value != null )
        {
          int offset = sizeLength;
          for ( int i = 0; i < valueCount; i++ )
          {
            // Each element must unbox to int. An element that does not, such as a null or a boxed
            // long, throws here, inside the try, so the read lock is still released.
            int iValue = ( int )value[i];
            Array.Copy( BitConverter.GetBytes( iValue ), 0, binaryBuffer, offset, sizeValue );
            offset += sizeValue;
          }
        }
        return binaryBuffer;
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region Constructors
    #region Constructor ParameterVectorEnum
    public ParameterVectorEnum( )
    { }
    #endregion
    #region Constructor ParameterVectorEnum
    public ParameterVectorEnum( string name, IValueDomain valueDomain )
      : base( name, valueDomain )
    { }
    #endregion
    #region Constructor ParameterVectorEnum
    public ParameterVectorEnum( SerializationInfo info, StreamingContext context )
      : base( info, context )
    { }
    #endregion
    #region Constructor ParameterVectorEnum
    public ParameterVectorEnum( BKXmlTextReader xmlReader )
      : base( xmlReader )
    { }
    #endregion
    #region Constructor ParameterVectorEnum ( Copy constructor )
    public ParameterVectorEnum( ParameterVectorEnum par )
      : base( par )
    { }
    #endregion
    #endregion

    #region FromBinaryOverride
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      if ( array.Length < offset + sizeValue )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorBoolean.FromBinaryOverride", sizeValue, offset ); }

      int length = BitConverter.ToInt32( array, offset );
      offset += sizeLength;
      int[ ] setValue = new int[ length ];
      for ( int i = 0; i < length; i++ )
      {
        setValue[ i ] = BitConverter.ToInt32( array, offset );
        offset += sizeValue;
      }
      SetValue( setValue );
    }
    #endregion
  }
}
