/*
 * Adapts a ParameterVector<T> to IParameterVectorObject, so callers can read and write any element
 * type as object[] or as an untyped Array. The Value getter hands back the stored array as
 * object[] or a boxed copy, and the setter converts through
 * ParameterUtil.ValueVectorToDataType<T>. SetValue(Array) checks access, rank and validity under
 * the write lock before copying into a fresh T[]. Validate checks elements against the value
 * domain and then the constraints. Binary serialization is not supported: ToBinary and
 * FromBinaryOverride throw NotSupportedException.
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
  /// <summary>
  /// Unlike the concrete vector classes, this generic class carries no Guid and is hidden from COM.
  /// </summary>
  [ Serializable( ), ComVisible( false ) ]
  internal class ParameterVectorObject<T> : ParameterVector<T>, IParameterVectorObject
  {
    #region Constants
    private const string versionVectorEnumGeneric = "1";
    #endregion

    #region Cloneable members
    public override object Clone( )
    {
      return new ParameterVectorObject<T>( this );
    }
    #endregion

    #region Binary members
    public override byte[ ] ToBinary( )
    {
      if ( disposed ) ObjectDisposed( "ToBinary" );
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        // The disposed check comes first, and the lock is taken and released around the throw, so
        // callers get NotSupportedException only on a live instance.
        throw new NotSupportedException( string.Format( CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterVectorObject<T>.ToBinary" ) );
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
    }
    #endregion

    #region IParameterVectorObject members
    object[ ] IParameterVectorObject.Value
    {
      // For a reference type T the stored array is returned as object[] directly; for a value type T
      // the elements are boxed into a new object[].
      get
      {
        T[ ] data = ( ( IParameterVector<T> )this ).Value;
        // The as-cast succeeds only when T[] is itself an object[], as for T = object or another
        // reference type.
        object[ ] boxed = ( object )data as object[ ];
        if ( boxed != null || data == null ) return boxed;
        boxed = new object[ data.Length ];
        Array.Copy( data, boxed, data.Length );
        return boxed;
      }
      // The incoming object[] is turned into a T[] by ParameterUtil.ValueVectorToDataType<T>
      // before it reaches the generic setter.
      set { ( ( IParameterVector<T> )this ).Value = ParameterUtil.ValueVectorToDataType<T>( ( object )value ); }
    }

    /// <summary>
    /// Every check below runs before the stored value is touched, so a rejected call leaves the
    /// parameter unchanged.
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
        // Write access is read from the access flags. A parameter without ParameterAccess.Write
        // rejects the call even when the value is valid.
        if ( ( access & ParameterAccess.Write ) == 0 )
          throw new InvalidOperationException( "ParameterVectorObject.SetValue - property cannot be changed" );
        // Rank here belongs to the parameter, not to the argument. Only a one-dimensional
        // parameter accepts an Array.
        if ( Rank != 1 ) throw ErrorUtility.Argument( "value", "{0} - parameter: '{1}' is not a vector, this is required when using 'Array' argument", "ParameterVectorObject.SetValue(Array)", name );
        // The validation runs only when validating is set and goes through Parameter.Validate on
        // the whole Array.
        if ( validating && !( ( Parameter )this ).Validate( value ) ) throw new ArgumentOutOfRangeException( "New value: " + value + " for parameter: " + this.Name + " is not valid" );

        int length = value.Length;
        T[ ] setValue = new T[ length ];
        // CopyTo copies into a new T[], so the stored data is independent of the caller's array. A
        // multidimensional source throws RankException, and elements that cannot be stored as T
        // make CopyTo throw.
        value.CopyTo( setValue, 0 );
        ( ( IParameterVector<T> )this ).Value = setValue;
      }
      finally { if ( synchronized ) ReleaseWriteLock( locked, ref lockToken ); }
    }

    /// <summary>
    /// Returns false at the first element the value domain rejects, and only then moves on to the
    /// constraints, checked in Immediate mode. With neither a domain nor constraints the result is
    /// true, as it is for an empty array.
    /// </summary>
    public virtual bool Validate( object[] value )
    {
      if ( disposed ) ObjectDisposed( "Validate" );
      bool locked = false;
      if ( synchronized ) locked = AcquireReadLock( );
      try
      {
        if ( valueDomain != null )
        {
          for ( int i = 0; i < value.Length; i++ )
          {
            if ( !valueDomain.Validate( value[ i ] ) ) return false;
          }
        }
        if ( constraints != null )
        {
          for ( int i = 0; i < value.Length; i++ )
          {
            if ( !constraints.Validate( ParameterConstraintMode.Immediate, this, value[ i ] ) ) return false;
          }
        }
        return true;
      }
      finally { if ( synchronized ) ReleaseReadLock( locked ); }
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
    public ParameterVectorObject( ParameterVectorObject<T> par )
      : base( par )
    { }
    #endregion
    #endregion

    #region FromBinaryOverride
    /// <summary>
    /// The length check runs before the NotSupportedException, so a too-short buffer reports an
    /// argument error instead.
    /// </summary>
    protected override void FromBinaryOverride( byte[ ] array, ref int offset )
    {
      if ( array.Length < offset + sizeValue )
      { throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorObject<T>.FromBinaryOverride", sizeValue, offset ); }
      throw new NotSupportedException( string.Format( CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterVectorObject<T>.FromBinaryOverride" ) );
    }
    #endregion
  }
}
