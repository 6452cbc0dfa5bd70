/*
 * Stores a vector of Int32 values on top of ParameterVector<Int32> and adds a binary form: an
 * Int32 count, then each element's four BitConverter bytes in machine byte order. ToBinary holds
 * the read lock while it builds the buffer when synchronized is set. FromBinaryOverride reads the
 * same layout back from a shared buffer, advancing the caller's offset, and stores the result
 * through SetValue. The IParameterVectorInt32 members are thin forwards to the generic interface.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
  [ Serializable( ), ClassInterface( ClassInterfaceType.None ), Guid( "8E5A0945-818C-4cae-B644-9315D0B2B34D" ) ]
  internal class ParameterVectorInt32 : ParameterVector<Int32>, IParameterVectorInt32
  {
    #region Constants
    private const string versionVectorInt32 = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorInt32( this );
    }
    #endregion

    #region Binary members
    public override byte[ ] ToBinary( )
    {
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        // This reads through the explicit IParameterVectorInt32 property, which forwards to the
        // generic Value.
        int[ ] value     = Undefined ? null : ( ( IParameterVectorInt32 )this ).Value;
        int valueCount   = value == null ? 0 : value.Length;
        // For three values the buffer is sizeLength + 3 * sizeValue bytes long. A count of zero
        // leaves only the count field.
        int binaryLength = sizeLength + valueCount * sizeValue;
        byte[ ] binaryBuffer = new byte[ binaryLength ];

        Array.Copy( BitConverter.GetBytes( valueCount ), 0, binaryBuffer, 0, sizeLength );
        if ( value != null )
        {
          int offset = sizeLength;
          for ( int i = 0; i < valueCount; i++ )
          {
            Array.Copy( BitConverter.GetBytes( value[i] ), 0, binaryBuffer, offset, sizeValue );
            offset += sizeValue;
          }
        }
        return binaryBuffer;
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region IParameterInt32
    /// <summary>
    /// Explicit implementation, so these members are visible only through an IParameterVectorInt32
    /// reference.
    /// </summary>
    int[ ] IParameterVectorInt32.Value
    { get { return ( ( IParameterVector<Int32> )this ).Value; }
      set { ( ( IParameterVector<Int32> )this ).Value = value; } }

    int IParameterVectorInt32.this[ int index ]
    { get { return ( ( IParameterVector<Int32> )this )[index]; }
      set { ( ( IParameterVector<Int32> )this )[index] = value; } }
      
    /// <summary>
    /// A public overload lets code holding the concrete type validate one Int32 without casting to
    /// the generic interface.
    /// </summary>
    public virtual bool Validate( Int32 value )
    {
      return ( ( IParameterVector<Int32> )this ).Validate( value ); 
    }
    #endregion

    #region Constructors
    #region Constructor ParameterVectorInt32
    public ParameterVectorInt32( )
    { }
    #endregion
    #region Constructor ParameterVectorInt32
    public ParameterVectorInt32( string name, IValueDomain valueDomain )
      : base( name, valueDomain )
    { }
    #endregion
    #region Constructor ParameterVectorInt32
    public ParameterVectorInt32( SerializationInfo info, StreamingContext context )
      : base( info, context )
    { }
    #endregion
    #region Constructor ParameterVectorInt32
    public ParameterVectorInt32( BKXmlTextReader xmlReader )
      : base( xmlReader )
    { }
    #endregion
    #region Constructor ParameterVectorInt32 ( Copy constructor )
    public ParameterVectorInt32( ParameterVectorInt32 par )
      : base( par )
    { }
    #endregion
    #endregion

    #region FromBinaryOverride
    /// <summary>
    /// The guard covers only the first bytes. If the count exceeds what remains, a
    /// BitConverter.ToInt32 call inside the loop throws, and a negative count makes the array
    /// allocation throw. In both cases SetValue is never reached.
    /// </summary>
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      if ( array.Length < offset + sizeValue )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorInt32.FromBinaryOverride", sizeValue, offset ); }
      int length         = BitConverter.ToInt32( array, offset );
      offset            += sizeLength;
      int[] setValue    = new int[ length ];
      for ( int i = 0; i < length; i++ )
      {
        setValue[ i ] = BitConverter.ToInt32( array, offset );
        offset       += sizeValue;
      }
      SetValue( setValue );
    }
    #endregion
  }
}
