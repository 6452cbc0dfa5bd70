using System;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	/// Represents vector of parameters that is internal to a group of paramters.
	/// </summary>
	/// <remarks>This class is typically used to defined a vector paramters in parameter group's that cannot be updated directly.</remarks>
	[ComVisible(false)]
	internal class ParameterVectorSetting : Parameter, IParameterVectorSetting {
		//--- Constructors ---

		//f1
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSetting"/> class.
		/// </summary>
		/// <param name="name">Parameter name. Can not be 'null'.</param>
		/// <param name="valueDomain">Value domain</param>
		public ParameterVectorSetting( string name, IValueDomain valueDomain ) : base( name, valueDomain ) {
			// The default and current value start as empty arrays rather than null, so Equals,
			// Text and Validate can read Length without a null check.
			defaultValue = new ISetting[ 0 ];
			val = new ISetting[ 0 ];
		}

		//f2
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSetting"/> class.
		/// </summary>
		/// <param name="par">The <see cref="ParameterVectorSetting"/> from which to copy.</param>
		public ParameterVectorSetting( ParameterVectorSetting par )
			: base( par ) {
			// The copy gets its own array of references; the ISetting elements themselves are
			// shared with the source parameter.
			val = (ISetting[])par.val.Clone();

			// Synchronized with setting.
			if ( IsSetting )
				InternalUpdateIsDirty( undefined, val );
		}

		//f3
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSetting"/> class.
		/// </summary>
		/// <param name="info">The serialization'information in which to store parameter information.</param>
		/// <param name="context">The streaming context is used
		/// to determined who has serialize this parameter object.</param>
		public ParameterVectorSetting( SerializationInfo info, StreamingContext context ) {
			// Constructing from serialization data always throws, matching GetObjectData, so this
			// type never round-trips through runtime serialization.
			throw new NotSupportedException( "ParameterVectorSetting constructor - de-serialization is not supported" );
		}

		//f4
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSetting"/> class.
		/// </summary>
		/// <param name="xmlReader">XML reader from with parameter description can be read.</param>
		public ParameterVectorSetting( BKXmlTextReader xmlReader ) {
			// XML construction always throws, matching BKXmlSerialize.
			throw new NotSupportedException( "ParameterVectorSetting constructor - de-serialization is not supported" );
		}


		//--- Methods ---

		//f5
		/// <summary>
		/// Create an independant copy of the parameter. 
		/// </summary>
		/// <returns>The copy of the original parameter.</returns>
		/// <remarks>
		/// 	<para>
		/// A copy means that equal members (ie. 'val' and 'defaultValue') must be constructed using <c>Clone()</c>. 
		/// For reference to immutable structures (ie. <see cref="IChildParameterCollection">collections</see> and <see cref="IValueDomain">Value domains</see>) 
		/// reference counting are typical used when a client request such a reference.
		/// </para>
		/// <para>
		/// The copy's <see cref="IParameter.Undefined">Undefined</see> property is <b>false</b> and it is wrtable 
		/// (but not locked - see below). If the parameter being copied is bound to a <see cref="ISetting">IAppSetting</see> the copy won't be.
		/// </para>
		/// <para>
		/// <u>Lock</u>: The copy is not locked, regardsless of whether the parameter being copied is or not. If the parameter is locked
		/// the current owner of the parameter is set as original lock owner.
		/// </para>
		/// </remarks>
		public override object Clone() {
			// The copy constructor copies only 'val' here; everything else comes from the base
			// copy constructor.
			return new ParameterVectorSetting( this );
		}

		//f6
		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">Serialzation context.</param>
		/// <remarks>This method is not implemented.</remarks>
		public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
			throw new NotSupportedException( "ParameterVectorSetting.GetObjectData - serialization is not supported" );
		}

		//f7
		/// <summary>
		/// Serializes the object to an XML stream.
		/// </summary>
		/// <param name="xmlTextWriter">The text writer in which to store parameter in.</param>
		/// <remarks>This method is not implemented.</remarks>
		public override void BKXmlSerialize( System.Xml.XmlTextWriter xmlTextWriter ) {
			throw new NotSupportedException( "ParameterVectorSetting.BKXmlSerialize - serialization is not supported" );
		}

		//f8
		/// <summary>
		/// Serialize the object to a byte array.
		/// </summary>
		/// <remarks>This method is not implemented.</remarks>
		public override byte[] ToBinary() {
			// The disposed check comes first, so a disposed instance reports disposal rather than
			// the unsupported conversion.
			if ( disposed )
				ObjectDisposed( "ToBinary" );

			throw new NotSupportedException( "ParameterVectorSetting.ToBinary - conversion to/from binary representation is not supported" );
		}

		//f9
		/// <summary>
		/// Compares 'this' with 'obj'.
		/// </summary>
		/// <param name="obj">Object to compare 'this' to.</param>
		/// <returns><c>true</c> if objects are 'equal'.</returns>
		/// <seealso cref="M:PRIROLOR.Platform.Utility.ParameterVectorSetting.GetHashCode"/>
		public override bool Equals( Object obj ) {
			bool	acquiredReadLock = false;

			// The read lock is taken only when the parameter is synchronized; acquiredReadLock
			// records whether this call took it, so the release in finally stays balanced.
			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			try {
				// Null, a different type and differing base state are rejected by the base
				// comparison, so the cast below is assumed to succeed.
				if ( !base.Equals( obj ) )
					return false;

				ParameterVectorSetting par = (ParameterVectorSetting)obj;

				// Default values are compared element by element with Object.Equals, so equality
				// depends on each ISetting's own Equals, and order matters.
				ISetting[] thisDefaultVal = (ISetting[])defaultValue;
				ISetting[] parDefaultVal = (ISetting[])par.defaultValue;
				if ( thisDefaultVal.Length != parDefaultVal.Length )
					return false;

				for ( int i = 0 ; i < thisDefaultVal.Length ; i++ )
					if ( !Object.Equals( thisDefaultVal[ i ], parDefaultVal[ i ] ) )
						return false;

				// Compare 'undefinedValue'
				if ( ( undefinedValue == null ) != ( par.undefinedValue == null ) )
					return false;

				// Both undefined values are non-null here; for example, lengths 2 and 3 differ and
				// return false before any element is compared.
				if ( undefinedValue != null && par.undefinedValue != null ) {
					ISetting[]	thisUndefVal = (ISetting[])undefinedValue;
					ISetting[]	parUndefVal = (ISetting[])par.undefinedValue;
					
					if ( thisUndefVal.Length != parUndefVal.Length )
						return false;
					
					for ( int i = 0 ; i < thisUndefVal.Length ; i++ )
						if ( !Object.Equals( thisUndefVal[ i ], parUndefVal[ i ] ) )
							return false;
				}

				// Current values are compared last; two vectors with the same elements in a
				// different order are not equal.
				if ( val.Length != par.val.Length )
					return false;

				for ( int i = 0 ; i < val.Length ; i++ )
					if ( !Object.Equals( val[ i ], par.val[ i ] ) )
						return false;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}

			return true;
		}

		//f10
		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>A hash code for the current Object.</returns>
		/// <seealso cref="M:PRIROLOR.Platform.Utility.ParameterVectorSetting.Equals(System.Object)"/>
		public override int GetHashCode() {
			// The hash comes from the base only, so it ignores the vector contents that Equals
			// compares; equal objects still produce equal hashes.
			return base.GetHashCode();
		}

		//f11
		/// <summary>
		/// Checks whether <paramref name="value"/> is acceptable for the parameter.
		/// </summary>
		public override bool Validate( object value ) {
			if ( disposed )
				ObjectDisposed( "Validate" );

			bool acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			try {
				// An ISetting[] is checked before the general Array branch, because ISetting[] is
				// also an Array and would otherwise take the base overload.
				if ( value is ISetting[] )
					return ( ( (IParameterVectorSetting)this ).Validate( (ISetting[])value ) );
				else if ( value is System.Array )
					return ( ( (IParameter)this ).Validate( (Array)value ) );
				else
					return ( ( (IParameterVectorSetting)this ).Validate( (ISetting)value ) );
			}
			catch ( InvalidCastException ) {
				// A value that is neither an array nor an ISetting fails the cast in the last
				// branch and is reported as invalid rather than thrown.
				return false;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}

		//--- Properties ---

		//f12
		/// <summary>
		/// Value as an object. See <see cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.Value">Value</see> for details
		/// on what is returned by the property.
		/// </summary>
		/// <remarks>For parameter, <c>ParameterVectorSetting</c>, this value cannot be changed once an instance of the 
		/// <c>ParmeterVectorSetting</c> class has been instanciated.
		/// </remarks>
		/// <seealso cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.Value"/>
		public override Object Value {
			get {
				if ( disposed )
					ObjectDisposed( "Value" );

				bool acquiredReadLock = false;

				if ( synchronized )
					acquiredReadLock = AcquireReadLock();
				try {
					// Reading goes through the typed Value, so an undefined parameter with no
					// undefined value raises InvalidOperationException here too.
					return ( (IParameterVectorSetting)this ).Value;
				}
				finally {
					if ( synchronized )
						ReleaseReadLock( acquiredReadLock );
				}
			}
			set {
				if ( disposed )
					ObjectDisposed( "Value" );
			
				// Writing through the object-typed Value always throws once past the disposed
				// check; changes go through InternalSetValue only.
				throw new NotSupportedException( "ParameterVectorSetting.Value - value cannot be changed" );
			}
		}

		//f13
		/// <summary>
		/// Indexer for <c>this[]</c>. No specific decoration on the property.
		/// </summary>
		/// <seealso cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.this[]"/>
		public override Object this[ int index ] {
			get	{
				// This indexer reads the current vector even when the parameter is undefined.
				return ( (IParameterVectorSetting)this )[ index ];
			}
			set	{
				// Element writes through the indexer are never supported.
				throw new NotSupportedException( "ParameterVectorSetting.this[int] - value cannot be changed" );
			}
		}


		//--- Members ---

		//f14
		/// <summary>
		/// See <see cref="P:PRIROLOR.Platform.Utility.IParameter.Rank">Rank</see> for details.
		/// </summary>
		/// <seealso cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.Rank"/>
		public override int Rank { 
			get { 
				// The vector is always one-dimensional.
				return 1; 
			} 
		}

		//f15
		/// <summary>
		/// See <see cref="M:PRIROLOR.Platform.Utility.IParameter.Text">IParameter.Text()</see> for details.
		/// </summary>
		/// <seealso cref="M:PRIROLOR.Platform.Utility.ParameterVectorSetting.Text"/>
		public override string Text() {
			if ( disposed )
				ObjectDisposed( "Text" );

			bool	acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			try {
				// A bound setting is loaded lazily on first read, so the text reflects stored
				// values.
				if ( IsSetting && !settingIsLoaded )
					( (ISetting)this ).Load();
				
				ISetting[] parSet = null;
				// When undefined, the undefined value is used if present; otherwise an empty
				// string is returned.
				if ( undefined ) {
					if ( undefinedValue != null )
						parSet = (ISetting[])undefinedValue;
				}
				else
					parSet = val;

				if ( parSet != null ) {
					StringBuilder sb = new StringBuilder();
					// Element names are joined with ';', for example names A, B and C give
					// "A;B;C"; an empty vector gives "".
					string separator = ";";
					int length = parSet.Length;
					for ( int i = 0 ; i < length ; i++ ) {
						if ( i != 0 )
							sb.Append( separator );
						sb.Append( ( (IParameter)parSet[ i ] ).Name );
					}
					return sb.ToString();
				}
				else
					return "";
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}

		/// <summary>
		/// See <see cref="M:PRIROLOR.Platform.Utility.IParameter.Text">IParameter.Text()</see> for details.
		/// </summary>
		public override string Text( int index ) {
			if ( disposed )
				ObjectDisposed( "Text" );

			bool acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			try {
				// The index is not range-checked here; an out-of-range index throws
				// IndexOutOfRangeException from the array access.
				if ( IsSetting && !settingIsLoaded )
					( (ISetting)this ).Load();
				return ( (IParameter)val[ index ] ).Name;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}


		//--- internal ---
		//f16
		/// <summary>
		/// Value as an object in a type-safe manner.
		/// </summary>
		/// <remarks>
		/// If the parameter is undefined and an <see cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.undefinedValue">'undefined'</see> 
		/// was supplied this value is returned - if one was not supplied an 'InvalidOperationException' is thrown. The parameter is 
		/// undefined if the Parameter's 'Undefined'-property is <c>true</c> or the parameter has been created, but 
		/// no one has had reason to initialize it.
		/// </remarks>
		ISetting[] IParameterVectorSetting.Value {
			get	{
				if ( disposed )
					ObjectDisposed( "Value" );

				bool acquiredReadLock = false;

				if ( synchronized )
					acquiredReadLock = AcquireReadLock();
				try {
					// The setting is loaded before the undefined flag is read, since loading can
					// change it.
					if ( IsSetting && !settingIsLoaded )
						( (ISetting)this ).Load();
					
					if ( !undefined )
						return val;
					
					// The 'is' test also rejects a null undefined value, which then falls through
					// to the exception.
					if ( undefinedValue is ISetting[] )
						return (ISetting[])undefinedValue;
					
					throw new InvalidOperationException( "Parameter is undefined - cannot return value (no undefined value has been defined)" );
				}
				finally {
					if ( synchronized )
						ReleaseReadLock( acquiredReadLock );
				}
			}
		}

		//f19
		/// <summary>
		/// Indexer for <c>this[]</c>. Reflects the value of the object's (in the object's type) value.
		/// </summary>
		/// <remarks>
		/// <see cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.undefinedValue">'undefined'</see> value is not
		/// taken into account when 'IsUndefined' is true.
		/// </remarks>
		/// <seealso cref="P:PRIROLOR.Platform.Utility.ParameterVectorSetting.this[]"/>
		ISetting IParameterVectorSetting.this[ int index ] {
			get	{
				if ( disposed )
					ObjectDisposed( "this[int]" );

				bool acquiredReadLock = false;

				if ( synchronized )
					acquiredReadLock = AcquireReadLock();
				
				try {
					if ( IsSetting && !settingIsLoaded )
						( (ISetting)this ).Load();

					// Unlike Value, the undefined state is ignored and the current vector is
					// indexed directly.
					return val[ index ];
				}
				finally {
					if ( synchronized )
						ReleaseReadLock( acquiredReadLock );
				}
			}
		}

		//f17
		/// <summary>
		/// Checks value domain and constraint and reports if the <c>value</c> is acceptable.
		/// </summary>
		/// <param name="value">Subject to validation.</param>
		/// <returns>True if value is acceptable, false otherwise.</returns>
		bool IParameterVectorSetting.Validate( ISetting value ) {
			if ( disposed )
				ObjectDisposed( "Validate" );

			bool acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			
			try {
				// Element in the value-domain?
				if ( valueDomain != null && !valueDomain.Validate( value ) )
					return false;
				
				// The constraint check runs only after the value domain accepts the element.
				if ( constraints != null && !constraints.Validate( ParameterConstraintMode.Immediate, this, value ) )
					return false;
				
				return true;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}

		//f18
		bool IParameterVectorSetting.Validate( ISetting[] value ) {
			if ( disposed )
				ObjectDisposed( "Validate" );

			bool acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			
			try {

				if ( valueDomain != null ) {
					// Every element must pass the value domain before any constraint is checked;
					// an empty array is always valid, and a null array throws
					// NullReferenceException.
					for ( int i = 0; i < value.Length; i++ ) {
						// Element in the value-domain?
						if ( !valueDomain.Validate( value[ i ] ) )
							return false;
					}
				}

				if ( constraints != null ) {
					for ( int i = 0; i < value.Length ; i++ )
						if ( !constraints.Validate( ParameterConstraintMode.Immediate, this, value[ i ] ) )
							return false;
				}
				return true;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}

		/// <summary>
		/// Read the value from a byte array.
		/// </summary>
		/// <remarks>This method is not implemented.</remarks>
		protected override void FromBinaryOverride( byte[] array, ref int offset ) {
			// Only the length prefix is checked before the method always throws, so a short array
			// reports an argument error first.
			if ( array.Length < offset + sizeLength )
				throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
					"ParameterVectorSetting.FromBinaryOverride", sizeLength, offset );

			throw new NotSupportedException( string.Format( CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterVectorSetting.FromBinaryOverride" ) );
		}

		/// <summary>
		/// Set parameter's value to <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The new value. Must not be <b>null</b>.</param>
		/// <remarks>This method will set <see cref="P:PRIROLOR.Platform.Utility.Parameter.IsUndefined">'undefined'</see> false.</remarks>
		protected override void InternalSetValue( Object value ) {
			if ( disposed )
				ObjectDisposed( "ParameterVectorSetting.InternalSetValue" );

			if ( value == null )
				throw new ArgumentNullException( "value", "ParameterVectorSetting.InternalSetValue - 'value' must not be 'null'" );

			// A non-array value is reported with ArgumentNullException, not an argument-type
			// exception.
			if ( !( value is ISetting[] ) )
				throw new ArgumentNullException( "value", string.Format( CultureInfo.InvariantCulture,
					"ParameterVectorSetting.InternalSetValue - 'value' must be an array of 'ISetting', 'value' has type: '{0}'", value.GetType().ToString() ) );
			InternalSetValue( (ISetting[])value );
		}

		/// <summary>
		/// Set parameter's value to <paramref name="value"/>;
		/// </summary> 
		/// <param name="value">The new value. Must not be <b>null</b>.</param>
		/// <remarks>This method will set <see cref="P:PRIROLOR.Platform.Utility.Parameter.IsUndefined">'undefined'</see> false.</remarks>
		protected virtual void InternalSetValue( ISetting[] value ) {
			if ( disposed )
				ObjectDisposed( "ParameterVectorSetting.InternalSetValue" );

			if ( value == null )
				throw new ArgumentNullException( "value", "ParameterVectorSetting.InternalSetValue - 'value' must not be 'null'" );

			bool acquiredWriteLock = false;
			LockCookie lck = new LockCookie();

			
			if ( synchronized )
				acquiredWriteLock = AcquireWriteLock( ref lck );
			
			try {
				// The write-access check runs under the write lock, before validation or loading.
				if ( ( access & ParameterAccess.Write ) == 0 )
					throw new InvalidOperationException( "ParameterBoolean.Value - property cannot be changed" );

				// This calls Validate(object), which takes the read lock while the write lock is
				// held; ISetting[] routes to the element-wise check.
				if ( validating && !Validate( value ) )
					throw new ArgumentOutOfRangeException( string.Format( "New value: {0} for parameter: {1} is not valid", value, this.Name ) );


				// Loading must happen before the unchanged test, so the comparison runs against
				// stored values.
				if ( IsSetting && !settingIsLoaded )
					( (ISetting)this ).Load();
				
				// !alwaysUpdate: Treat a value as unchanged and return anyway if a change in 
				// 'value' doesn't change the parameter.
				if ( !alwaysUpdate && !undefined && this.val != value ) {
					if ( this.val != null && value != null && this.val.Length == value.Length ) {
						bool equal = true;
						for ( int i = 0 ; i < this.val.Length ; i++ )
							if ( !Object.Equals( this.val[ i ], value[ i ] ) ) {
								equal = false;
								break;
							}
						if ( equal )
							return;
					}
				}

				// Recommended but not mandatory: Always call default BeforeChange.
				if ( validating && OnBeforeChange( ParameterChange.Value, value ) )
					return;

				// The array is stored by reference, not copied; later changes by the caller to the
				// array alter this parameter.
				this.val = value;
				this.defaulted = false;
				ClearUndefined();

				// The dirty state is updated only for parameters bound to a setting.
				if ( IsSetting )
					InternalUpdateIsDirty( false, value );
			}
			finally {
				if ( synchronized )
					ReleaseWriteLock( acquiredWriteLock, ref lck );
			}

			// AfterChange is raised after the write lock is released, so handlers may read the
			// parameter without deadlocking; it is skipped on the early returns above.
			OnAfterChange( ParameterChange.Value, value );
		}

		/// <summary>
		///  Check against constraint and value elements.
		///  </summary>
		/// <remarks>If the parameter is undefined it is accepted.</remarks>
		protected override bool Validate() {
			if ( IsSetting && !settingIsLoaded )
				( (ISetting)this ).Load();
			
			// An undefined parameter is always accepted.
			if ( undefined )
				return true;
			
			return Validate( val );
		}

		//--- internal ---

		/// <summary>
		/// Value as a <c>ISetting[]</c> type. 
		/// </summary>
		/// <remarks>Is accessed directly by subclasses and and must be maintained there as well.</remarks>
		protected ISetting[]		val;

		/// <summary>
		/// The size of an <c>string</c> length (used in binary perspective). 
		/// </summary>
		static readonly int			sizeLength = Marshal.SizeOf( ParameterUtil.typeInt32 );


	}
}
