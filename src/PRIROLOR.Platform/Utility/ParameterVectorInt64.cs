/*
 * Stores a vector of Int64 values on top of ParameterVector<Int64> and serializes it as an Int32
 * count followed by each element's eight BitConverter bytes in machine byte order. ToBinary takes
 * the read lock only when synchronized is set, and always releases it in finally.
 * FromBinaryOverride consumes the same layout from a shared buffer, leaves the caller's offset
 * after it, and passes the array to SetValue. The count is an Int32 even though the elements are
 * Int64, so both methods use sizeLength for the count and sizeValue for the elements.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
  [ Serializable( ), Guid( "6A542EB9-D757-42a7-BD7E-0B71BA2BE4F0" ), ClassInterface( ClassInterfaceType.None ) ]
  internal class ParameterVectorInt64 : ParameterVector<Int64>, IParameterVectorInt64
  {
    #region Constants
    private const string versionVectorInt64 = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorInt64( this );
    }
    #endregion

    #region Binary members
    public override byte[ ] ToBinary( )
    {
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        // An undefined parameter yields a null array, which is written as a count of zero.
        Int64[ ] value       = Undefined ? null : ( ( IParameterVectorInt64 )this ).Value;
        int valueCount       = value == null ? 0 : value.Length;
        // For two elements this is sizeLength + 2 * sizeValue bytes, and it depends on valueCount
        // alone.
        int binaryLength     = sizeLength + valueCount * sizeValue;
        byte[ ] binaryBuffer = new byte[ binaryLength ];

        Array.Copy( BitConverter.GetBytes( valueCount ), 0, binaryBuffer, 0, sizeLength );
        if ( value != null )
        {
          int offset = sizeLength;
          for ( int i = 0; i < valueCount; i++ )
          {
            // GetBytes on an Int64 gives eight bytes, of which sizeValue are copied at the running
            // offset.
            Array.Copy( BitConverter.GetBytes( value[i] ), 0, binaryBuffer, offset, sizeValue );
            offset += sizeValue;
          }
        }
        return binaryBuffer;
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region IParameterInt64
    /// <summary>
    /// Explicit forwards to IParameterVector&lt;Int64&gt;, reachable only through an
    /// IParameterVectorInt64 reference.
    /// </summary>
    Int64[ ] IParameterVectorInt64.Value
    { get { return ( ( IParameterVector<Int64> )this ).Value; }
      set { ( ( IParameterVector<Int64> )this ).Value = value; } }

    Int64 IParameterVectorInt64.this[ int index ]
    { get { return ( ( IParameterVector<Int64> )this )[index]; }
      set { ( ( IParameterVector<Int64> )this )[index] = value; } }

    /// <summary>
    /// Public so code that holds the concrete class can check one Int64 without casting to the
    /// generic interface.
    /// </summary>
    public virtual bool Validate( Int64 value )
    {
      return ( ( IParameterVector<Int64> )this ).Validate( value );
    }
    #endregion

    #region Constructors
    #region Constructor ParameterVectorInt64
    public ParameterVectorInt64( )
    { }
    #endregion
    #region Constructor ParameterVectorInt64
    public ParameterVectorInt64( string name, IValueDomain valueDomain )
      : base( name, valueDomain )
    { }
    #endregion
    #region Constructor ParameterVectorInt64
    public ParameterVectorInt64( SerializationInfo info, StreamingContext context )
      : base( info, context )
    { }
    #endregion
    #region Constructor ParameterVectorInt64
    public ParameterVectorInt64( BKXmlTextReader xmlReader )
      : base( xmlReader )
    { }
    #endregion
    #region Constructor ParameterVectorInt64 ( Copy constructor )
    public ParameterVectorInt64( ParameterVectorInt64 par )
      : base( par )
    { }
    #endregion
    #endregion

    #region FromBinaryOverride
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      // Only the count field is checked; a count beyond the available bytes makes a later ToInt64
      // read throw.
      if ( array.Length < offset + sizeLength )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorInt64.FromBinaryOverride", sizeLength, offset ); }
      int length        = BitConverter.ToInt32( array, offset );
      offset           += sizeLength;
      // A negative count throws when the array is allocated, before any element is read.
      Int64[] setValue = new Int64[ length ];
      for ( int i = 0; i < length; i++ )
      {
        // Each read starts sizeValue bytes after the previous one. After the loop, offset marks
        // the first byte after this parameter's data.
        setValue[ i ] = BitConverter.ToInt64( array, offset );
        offset       += sizeValue;
      }
      SetValue( setValue );
    }
    #endregion
  }
}
