/*
 * A non-generic vector parameter over ParameterVector<object>, exposed through
 * IParameterVectorObject. Because the element type is already object, Value passes arrays straight
 * through with no boxing or conversion. SetValue(Array) copies an untyped array into a new
 * object[] after access, rank and validation checks made under the write lock. The class has no
 * binary form of its own, and ParameterVectorEnum derives from it to add an Int32-based one.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
  [ Serializable( ), ClassInterface( ClassInterfaceType.None ), Guid( "7C728D24-CB77-4e06-AB01-23A945BF070B" ) ]
  internal class ParameterVectorObject : ParameterVector<object>, IParameterVectorObject
  {

    #region Constants
    private const string versionVectorObject = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorObject( this );
    }
    #endregion

    #region Binary members
    /// <summary>
    /// ParameterVectorEnum overrides this and FromBinaryOverride with an Int32-based layout.
    /// </summary>
    public override byte[ ] ToBinary( )
    {
      if ( disposed ) ObjectDisposed( "ToBinary" );
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        throw new NotSupportedException( string.Format( CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterVectorObject.ToBinary" ) );
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region IParameterVectorObject members
    object[ ] IParameterVectorObject.Value
    {
      // The getter returns the generic value as it stands and makes no copy.
      get { return ( ( IParameterVector<object> )this ).Value; }
      set { ( ( IParameterVector<object> )this ).Value = value; }
    }
    /// <summary>
    /// Follows the same check order as the generic ParameterVectorObject&lt;T&gt;.SetValue: null,
    /// write access, rank, then validation. All four run under the write lock before any change.
    /// </summary>
    void IParameterVectorObject.SetValue( Array value )
    {
      if ( disposed ) ObjectDisposed( "SetValue" );
      bool locked = false;
      LockCookie lockToken = new LockCookie( );
      if ( synchronized ) locked = AcquireWriteLock( ref lockToken );
      try
      {
        if ( value == null ) throw new ArgumentNullException( "SetValue", "ParameterVectorObject.Value - value must not be 'null'" );
        if ( ( access & ParameterAccess.Write ) == 0 )
          throw new InvalidOperationException( "ParameterVectorObject.SetValue - property cannot be changed" );
        // The parameter itself must be one-dimensional. Array.CopyTo below separately rejects a
        // multidimensional argument with RankException.
        if ( Rank != 1 ) throw ErrorUtility.Argument( "value", "{0} - parameter: '{1}' is not a vector, this is required when using 'Array' argument", "ParameterVectorObject.SetValue(Array)", name );
        // The validation is skipped entirely when validating is false, so any element reaches
        // storage unchecked.
        if ( validating && !( ( Parameter )this ).Validate( value ) ) throw new ArgumentOutOfRangeException( "New value: " + value + " for parameter: " + this.Name + " is not valid" );

        int length = value.Length;
        // Copying into a new object[] stops later changes to the caller's array from reaching the
        // stored value, and turns arrays of value types into boxed elements.
        object[] setValue = new object[length];
        value.CopyTo( setValue, 0 );
        ( ( IParameterVector<object> )this ).Value = setValue;
      }
      finally { if ( synchronized ) ReleaseWriteLock( locked, ref lockToken ); }
    }
    #endregion

    #region Constructors
    #region Constructor ParameterVectorObject
    public ParameterVectorObject( )
    { }
    #endregion
    #region Constructor ParameterVectorObject
    public ParameterVectorObject( string name, IValueDomain valueDomain )
      : base( name, valueDomain )
    { }
    #endregion
    #region Constructor ParameterVectorObject
    public ParameterVectorObject( SerializationInfo info, StreamingContext context )
      : base( info, context )
    { }
    #endregion
    #region Constructor ParameterVectorObject
    public ParameterVectorObject( BKXmlTextReader xmlReader )
      : base( xmlReader )
    { }
    #endregion
    #region Constructor ParameterVectorObject ( Copy constructor )
    public ParameterVectorObject( ParameterVectorObject par )
      : base( par )
    { }
    #endregion
    #endregion

    #region FromBinaryOverride
    /// <summary>
    /// A buffer shorter than offset + sizeValue gives an argument error; any other buffer gives
    /// NotSupportedException.
    /// </summary>
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      if ( array.Length < offset + sizeValue )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorObject.FromBinaryOverride", sizeValue, offset ); }
      throw new NotSupportedException( string.Format( CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterVectorObject.FromBinaryOverride" ) );
    }
    #endregion
  }
}
