#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A text string parameter
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid("86185895-683B-4f74-88DC-40805ABA4ED9")]
	[Serializable()]
	internal class ParameterString :
		Parameter<string>, IParameterString
	{
		#region Private Members
		/// <summary>
		/// Version
		/// </summary>
		private const string			versionString = "1";
		#endregion
		#region Public Members
		/// <summary>
		/// Clone
		/// </summary>
		public override object Clone()
		{
			// Delegates to the copy constructor so the clone takes on the state copied by the
			// generic base.
			return new ParameterString((ParameterString)this);
		}

		/// <summary>
		/// Value string of the parameter expressed as a string
		/// </summary>
		public override string ValueString
		{
			// Routes through the generic interface so reads and writes follow the same path as the
			// typed Value property.
			get { return ((IParameter<string>)this).Value; }
			set { ((IParameter<string>)this).Value = value; }
		}

		/// <summary>
		/// Formats parameter as a byte array
		/// </summary>
		/// <returns>Array</returns>
		public override unsafe byte[] ToBinary()
		{
			// Records whether a read lock was really taken, so the finally block releases only
			// what was acquired.
			bool lockAcquired = false;

			if (synchronized)
			{
				// A read lock suffices
				lockAcquired = AcquireReadLock();
			}

			try
			{
				// Side effect is getting the most recent value
				string s = (this.Undefined ? m_val : this.ValueString);

				// Convert from string to a byte array
				int value = (s != null ? s.Length : 0);
				// Note: Length is stored in addition to characters to distinguish between 0 and null
				int length = Parameter<string>.sizeValue + value * sizeof(char);
				// Layout is a length prefix followed by the characters; "ab" with 2-byte chars
				// takes sizeValue + 4 bytes.
				byte[] array = new byte[length];

				// Store length - or -1 for null
				Array.Copy(BitConverter.GetBytes( s != null ? value : -1 ), 0, array, 0, Parameter<string>.sizeValue);

				// An empty or null string writes only the prefix: 0 marks empty and -1 marks null.
				if (value > 0)
				{
					// Convert string into an array of chars
					char[] chars = s.ToCharArray();
					
                    // Convert char array to byte array
                    fixed (byte* pb = &array[Parameter<string>.sizeValue])
                    {
                        // Copies value chars, meaning value * sizeof(char) bytes, which
                        // fits the space allocated above.
                        Marshal.Copy(chars, 0, new IntPtr(pb), value);
                    }
				}

				// Done converting
				return array;
			}
			finally
			{
				// Releases in finally so a failed conversion never leaves the read lock held.
				if (synchronized)
				{
					ReleaseReadLock( lockAcquired );
				}
			}
		}
		#endregion

		#region IParameterString Members

		string IParameterString.UndefinedValue
		{
			get { return ((IParameter<string>)this).UndefinedValue; }
			set { ((IParameter<string>)this).UndefinedValue = value; }
		}

		string IParameterString.Value
		{
			get { return ((IParameter<string>)this).Value; }
			set { ((IParameter<string>)this).Value = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ParameterString() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Unique name</param>
		/// <param name="valueDomain">Value domain giving the range for value</param>
		public ParameterString(string name, IValueDomain valueDomain) : 
			this( name, valueDomain, "" )
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Unique name</param>
		/// <param name="valueDomain">Value domain giving the range for value</param>
		/// <param name="defaultValue">Default value</param>
		public ParameterString(string name, IValueDomain valueDomain, string defaultValue ) : 
			base( name, valueDomain )
		{
			// Set default value
			this.DefaultValue = defaultValue;
			// Assure that the two values bear the same meaning
			this.m_val = defaultValue;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Copy to use</param>
		public ParameterString( ParameterString par ) :
			base((Parameter<string>)par)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">Info object</param>
		/// <param name="context">Streaming context</param>
		public ParameterString(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

        ///<summary>
        /// Constructor.
        /// Constructs parameter from an XmlReader which
        /// at entry is positioned *at* a Parameter element.
        ///</summary>
        /// <param name="xmlReader">XML reader</param>
        ///<exception cref="ArgumentNullException">The xmlReader argument is null.</exception>
        ///<exception cref="ArgumentException">The xmlReader argument is not positioned at a Parameter element.</exception>
        ///<exception cref="InvalidOperationException">The format of the Parameter element is not valid.</exception>
        ///<exception cref="InvalidOperationException">Conversion error when parsing Parameter element attributes.</exception>
		public ParameterString(BKXmlTextReader xmlReader) :
            base(xmlReader)
		{
		}

		#endregion

		#region Protected Members

		/// <summary>
		/// Performs conversion from binary form
		/// </summary>
		/// <param name="array">Array with binary parameter data</param>
		/// <param name="offset">Offset into the array</param>
        /// <exception cref="ArgumentNullException">The array argument is null.</exception>
        /// <exception cref="ArgumentException">The byte array does not contain enough data.</exception>
		protected override unsafe void FromBinaryOverride( byte[] array, ref int offset )
		{
			// Checks only that the length prefix fits; the character data is checked after the
			// length is known.
			if ((array.Length < offset + Parameter<string>.sizeValue))
			{
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterString.FromBinaryOverride", Parameter<string>.sizeValue, offset);
			}

			// First four bytes represent length of string
			int value = BitConverter.ToInt32( array, offset );
			// Adjust offset to reflect the number of bytes obtained for length
			offset = offset + Parameter<string>.sizeValue;

			// Zero, positive and negative lengths decode to empty, text and null, mirroring
			// ToBinary.
			if (value == 0)
			{
				// An empty string is represented
				SetValueT(String.Empty);
			}
			else if (value > 0)
			{
				// Dividing the remaining bytes avoids the overflow that value *
				// sizeof(char) could reach with a large length.
				if (value > (array.Length - offset) / sizeof(char))
				{
					throw ErrorUtility.Argument("array", "{0} - 'array' argument must at least be of length {1} from offset: {2}",
						"ParameterString.FromBinaryOverride", (long)value * sizeof(char), offset);
				}

                // Convert byte array to string
                fixed (byte* pb = &array[offset])
                {
                    // Get string
                    SetValueT(Marshal.PtrToStringUni(new IntPtr(pb), value));
                }
				// Adjust offset to reflect the number of bytes obtained for string
				offset = offset + value * sizeof(char);
			}
			else
			{
				// Null - no string is represented
				SetValueT(null);
			}
		}

		#endregion
	}
}
