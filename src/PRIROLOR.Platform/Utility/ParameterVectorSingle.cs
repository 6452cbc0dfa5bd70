using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	///  ParameterVectorSingle stores a vector (one-dimensional array) 
	///  of 32 bits floating point values which is an implementation of the
	///  <see cref="IParameterVectorSingle"/> interface. The interface provides 
	///  methods to read from and write to an instance of ParameterVectorSingle.
	///  </summary> 
	/// <remarks> The files stored in the config file are of form:
	/// "Value = 1.10000002 1e+038 0.2 21.456 3.5"
	/// </remarks>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid( "A5AEB6B0-C4D3-401d-9990-04B95A05F8B6" )]
	internal class ParameterVectorSingle : ParameterVector<float>, IParameterVectorSingle {
		//--- Constants ---

		private const string versionVectorSingle = "1";

		//--- Constructors ---

		//f1
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSingle"/> class.
		/// </summary>
		public ParameterVectorSingle() : base( )
		{
		}

		//f2
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSingle"/> class.
		/// </summary>
		/// <param name="name">Parameter name. Can not be 'null'.</param>
		/// <param name="valueDomain">Value domain.</param>
		public ParameterVectorSingle( string name, IValueDomain valueDomain )
			: base( name, valueDomain ) {}

		//f3
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSingle"/> class.
		/// </summary>
		/// <param name="info">The serialization'information in which to store parameter information.</param>
		/// <param name="context">The streaming context is used
		/// to determined who has serialize this parameter object.</param>
		public ParameterVectorSingle( SerializationInfo info, StreamingContext context ) : base( info, context ) {}
		
		//f4
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSingle"/> class.
		/// </summary>
		/// <param name="xmlReader">XML reader from with parameter description can be read.</param>
		public ParameterVectorSingle( BKXmlTextReader xmlReader ) : base( xmlReader ) {}
		
		//f5
		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterVectorSingle"/> class.
		/// </summary>
		/// <param name="par">The <see cref="ParameterVectorSingle"/> from which to copy.</param>
		public ParameterVectorSingle( ParameterVectorSingle par ) : base( par ) {}
		
		//--- Methods ---

		//f6
		/// <summary>
		/// Create a copy of instance of the ParameterVectorSingle.
		/// </summary> 
		public override object Clone() {
			return new ParameterVectorSingle( this );
		}
		//f7
		/// <summary>
		/// Serialize 
		/// </summary>
		public override byte[] ToBinary() {
			// Undefined ? val == null : val
			bool acquiredReadLock = false;

			if ( synchronized )
				acquiredReadLock = AcquireReadLock();
			
			try {
				// An undefined parameter is written as an empty vector, so it reads back as a
				// defined, empty value.
				float[] thisVal = Undefined ? null : ( (IParameterVector<float>)this ).Value;
				int valLength = thisVal != null ? thisVal.Length : 0;
				// The layout is a 4-byte count followed by 4-byte floats; for example, 3 values
				// give 4 + 3 * 4 = 16 bytes.
				int length = sizeLength + valLength * sizeValue;
			
				byte[] byteValue = new byte[ length ];
			
				// BitConverter uses machine byte order, so the bytes are only portable between
				// machines of the same endianness.
				Array.Copy( BitConverter.GetBytes( valLength ), 0, byteValue, 0, sizeLength );
			
				if ( thisVal != null ) {
					int offset = sizeLength;
					for ( int i = 0 ; i < valLength ; i++ ) {
						Array.Copy( BitConverter.GetBytes( thisVal[ i ] ), 0, byteValue, offset, sizeValue );
						offset += sizeValue;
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

		//f8
		/// <summary>
		/// Type-safe implementation of <see cref="IParameterVectorSingle.Value">IParameterVectorSingle.Value</see>. 
		/// </summary>
		/// <remarks>Internal use only.</remarks>
		float [] IParameterVectorSingle.Value {
			get { 
				return ( (IParameterVector<float>)this ).Value; 
			} 
			// Writes go through the generic base, which applies its validation and change events.
			set { 
				( (IParameterVector<float>)this ).Value = value; 
			} 
		}

		//f9
		/// <summary>
		/// Type-safe implementation of <see cref="IParameterVectorSingle.this">IParameterVectorSingle this[ index ]</see>. 
		/// </summary>
		/// <remarks>Internal use only.</remarks>
		float IParameterVectorSingle.this[ int index ] {
			get { 
				return ( (IParameterVector<float>)this )[ index ]; 
			} 
			set { 
				( (IParameterVector<float>)this )[ index ] = value; 
			} 
		}

		//f10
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
		public virtual bool Validate( float value ) {
			// This delegates to the generic single-element validation of the base.
			return ( (IParameterVector<float>)this ).Validate( value );
		}

		//--- internal ---

		/// <summary>
		/// Sets the value of the <c>ParameterVectorSingle</c> 
		/// from values read from an array.
		/// </summary>
		/// <param name="array">Array with saved instance values.</param>
		/// <param name="offset">Offset where reading will start from.</param>
		/// <remarks>offset will point to next byte to read from when method
		/// is done reading.</remarks>
		protected override void FromBinaryOverride( byte[] array, ref int offset ) {
			// This checks for sizeValue bytes while the count read takes sizeLength bytes; both
			// are 4 for float and Int32.
			if ( array.Length < offset + sizeValue )
				throw ErrorUtility.Argument( "array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorSingle.FromBinaryOverride", sizeValue, offset );

			int	length = BitConverter.ToInt32( array, offset );
			offset += sizeLength;

			// Comparing with the remaining bytes divided by element size rejects negative or
			// oversized counts before allocation and avoids overflow in length * sizeValue.
			if ( length < 0 || length > ( array.Length - offset ) / sizeValue )
				throw ErrorUtility.Argument( "array", "{0} - vector length {1} read at offset {2} does not fit in 'array'", "ParameterVectorSingle.FromBinaryOverride", length, offset - sizeLength );

			float[]	value = new float[ length ];

			for ( int i = 0 ; i < length ; i++ ) {
				// Each value is read in machine byte order, matching ToBinary.
				value[ i ] = BitConverter.ToSingle( array, offset );
				offset += sizeValue;
			}
			// SetValue applies the normal setter path, so validation and change events apply to
			// deserialized data.
			SetValue( value );
		}
	}
}
