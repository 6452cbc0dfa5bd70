using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	///  ParameterVectorString stores a vector (one-dimensional array) 
	///  of strings which is an implementation of the
	///  <see cref="IParameterVectorString"/>. The interface provides 
	///  methods to read from and write to an instance of ParameterVectorString.
	///  </summary> 
	/// <remarks> The files stored in the config file are of form:
	/// 
	///		"Value = alpha beta gamma"
	/// 
	/// The none-blank separated value is a .NET 'String' which must not be 'null'. 
	/// The values blank strings are not trimmed.
	/// <para>
	/// No checks are made wr.t maximum string size or if it contains blanks.
	/// </para>
	/// <para>
	/// A vector of strings of the length zero can be initialized with ""
	/// </para>
	/// <para>
	/// Different values may have a different size.
	/// 
	/// </para>
	/// 
	/// </remarks>
	[Serializable]
	[ClassInterface( ClassInterfaceType.None )]
	[Guid( "BD60E6AB-8806-4edd-82A1-C9E87E80F764" )]
	internal class ParameterVectorString : ParameterVector<string>, IParameterVectorString {
		//--- Constants ---

		private const string versionVectorString = "1";

		//--- Constructors ---

		//f1
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorString"/> class.
		/// </summary>
		public ParameterVectorString() : base( )
		{
		}

		//f2
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorString"/> class.
		/// </summary>
		/// <param name="name">Parameter name. Can not be 'null'.</param>
		/// <param name="valueDomain">Value domain.</param>
		public ParameterVectorString( string name, IValueDomain valueDomain )
			: base( name, valueDomain ) {}

		//f3
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorString"/> class.
		/// </summary>
		/// <param name="info">The serialization'information in which to store parameter information.</param>
		/// <param name="context">The streaming context is used
		/// to determined who has serialize this parameter object.</param>
		public ParameterVectorString( SerializationInfo info, StreamingContext context ) : base( info, context ) {}
		
		//f4
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorString"/> class.
		/// </summary>
		/// <param name="xmlReader">XML reader from with parameter description can be read.</param>
		public ParameterVectorString( BKXmlTextReader xmlReader ) : base( xmlReader ) {}
		
		//f5
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorString"/> class.
		/// </summary>
		/// <param name="par">The <see cref="ParameterVectorString"/> from which to copy.</param>
		public ParameterVectorString( ParameterVectorString par ) : base( par ) {}

		//--- Methods ---

		//f6
		/// <summary>
		/// Create a copy of the current value or parameter respectively.
		/// </summary> 
		public override object Clone() {
			return new ParameterVectorString( this );
		}

		/// <summary>
		/// Serialize the file. 
		/// </summary>
		public override unsafe byte[] ToBinary() {
			bool acquiredReadLock = false;

			// Undefined ? val == null : val
			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			try {
				// An undefined parameter is serialized as a zero-length vector.
				string[]	thisVal = Undefined ? null : ( (IParameterVector<string>)this ).Value;

				int			valLength = thisVal != null ? thisVal.Length : 0;
				int			stringLength = 0;
				if ( thisVal != null ) {
					for ( int i = 0 ; i < valLength ; i++ ) {
						// Every element carries a 4-byte length prefix, including null elements,
						// which store -1 and no characters.
						stringLength += sizeLength; // string size info. 
						if ( thisVal[ i ] != null )
							stringLength += thisVal[ i ].Length * sizeof(char);
					}
				}

				int			length = sizeLength + stringLength;		
				byte[]		byteValue = new byte[ length ];
				
				// vector's length
				Array.Copy( BitConverter.GetBytes( valLength ), 0, byteValue, 0, sizeLength );
			
				if ( thisVal != null ) {
					int offset = sizeLength;
					for ( int i = 0 ; i < valLength ; i++ ) {
						int	size = thisVal[ i ] != null ? thisVal[ i ].Length : 0;
						// A null element is written as -1 and an empty string as 0, so the reader
						// can tell null and "" apart.
						Array.Copy( BitConverter.GetBytes( thisVal[ i ] != null ? size : -1 ), 0, byteValue, offset, sizeLength );

						offset += sizeLength;
						// An empty string writes no characters, and &byteValue[offset] could point
						// past the end of the array if it were taken for it.
						if ( size > 0 ) {
							char[]	carr = thisVal[ i ].ToCharArray();
							// The target is pinned while Marshal.Copy writes the chars, so the
							// collector cannot move the array during the copy.
							fixed ( byte* arr = &byteValue[ offset ] ) {
								Marshal.Copy( carr, 0, new IntPtr(arr), size );
							}
							offset += size * sizeof(char);
						}
					}
				}
				return byteValue;
			}
			finally {
				if ( synchronized )
					ReleaseReadLock( acquiredReadLock );
			}
		}

		//--- Properties ---

		//f7
		/// <summary>
		/// Type-safe implementation of <see cref="IParameterVectorString.Value">IParameterVectorString.Value</see>. 
		/// </summary>
		/// <remarks>Internal use only.</remarks>
		string[] IParameterVectorString.Value {
			get { 
				return ( (IParameterVector<string>)this ).Value; 
			} 
			set { 
				( (IParameterVector<string>)this ).Value = value; 
			} 
		}

		//f8
		/// <summary>
		/// Type-safe implementation of <see cref="IParameterVectorString.this">IParameterVectorString this[ index ]</see>. 
		/// </summary>
		/// <remarks>Internal use only.</remarks>
		string IParameterVectorString.this[ int index ] {
			get { 
				return ( (IParameterVector<string>)this )[ index ]; 
			} 
			set { 
				( (IParameterVector<string>)this )[ index ] = value; 
			} 
		}

		//f9
		/// <summary>
		/// Checks value domain and constraint and reports if the <c>value</c> is acceptable.
		/// </summary>
		/// <remarks>If the parameter is <c>undefined</c> only valuedomain is checked.
		/// <para>
		/// This method is typically used before calling <see cref="O:PRIROLOR.Platform.Utility.ParameterVector`1.SetValue"/> 
		/// so one can report of e.g. an out-of-range values rather 
		/// than to raise an expection on a illegal value.
		/// </para>
		/// </remarks>
		/// <param name="value">Subject to validation.</param>
		/// <seealso cref="IValueDomain.Validate"/>
		/// <seealso cref="IParameterConstraint.Validate"/>
		public virtual bool Validate( string value ) {
			return ( (IParameterVector<string>)this ).Validate( value );
		}

		//--- internal ---

		/// <summary>
		/// Sets the value of the <c>ParameterVectorString</c> 
		/// from values read from an array.
		/// </summary>
		/// <param name="array">Array with saved instance values.</param>
		/// <param name="offset">Offset where reading will start from.</param>
		/// <remarks>offset will point to next byte to read from when method
		/// is done reading.
		///<para>
		/// A string length of zero gives an empty string, a negative length gives <b>null</b>.
		///</para>
		/// </remarks>
		/// <seealso cref="M:PRIROLOR.Platform.Utility.Parameter.FromBinary"/>
		protected override unsafe void FromBinaryOverride( byte[] array, ref int offset ) {
			if ( array.Length < offset + sizeLength )
				throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorString.FromBinaryOverride", sizeLength, offset );

			int	length = BitConverter.ToInt32( array, offset );
			offset += sizeLength;

			// Each element needs at least its 4-byte prefix, so a count above remaining bytes / 4
			// cannot fit and is rejected before allocation.
			if ( length < 0 || length > ( array.Length - offset ) / sizeLength )
				throw ErrorUtility.Argument( "array", "{0} - vector length {1} read at offset {2} does not fit in 'array'", "ParameterVectorString.FromBinaryOverride", length, offset - sizeLength );

			string[]	value = new string[ length ];

			for ( int i = 0 ; i < length ; i++ ) {
				// Each element's prefix is checked again, since earlier strings consume an unknown
				// number of bytes.
				if ( array.Length - offset < sizeLength )
					throw ErrorUtility.Argument( "array", "{0} - 'array' argument must at least be of length {1} from offset: {2}", "ParameterVectorString.FromBinaryOverride", sizeLength, offset );

				int strLen = BitConverter.ToInt32( array, offset );
				offset += sizeLength;

				if ( strLen == 0 )
					value[ i ] = "";
				else if ( strLen > 0 ) {
					// Division avoids overflow in strLen times char size when a corrupt length is
					// very large.
					if ( strLen > ( array.Length - offset ) / sizeof(char) )
						throw ErrorUtility.Argument( "array", "{0} - string length {1} read at offset {2} does not fit in 'array'", "ParameterVectorString.FromBinaryOverride", strLen, offset - sizeLength );

					fixed ( byte* arr = &array[ offset ] ) {
						// PtrToStringUni reads 2-byte characters and the offset advances by
						// sizeof(char), as the writer stores them.
						value[ i ] = Marshal.PtrToStringUni( new IntPtr(arr), strLen );
					}
					offset += ( strLen ) * sizeof(char);
				}
				else
					value[ i ] = null;
			}
			// The value is applied through SetValue, so validation and change events apply.
			SetValue( value );
		}
	}
}
