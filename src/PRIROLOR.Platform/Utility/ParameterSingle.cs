#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;


#endregion

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A 32 bit IEEE floating point value parameter
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid("2D097A68-8277-46f0-8CFE-300E835A93A1")]
	[Serializable()]
	internal class ParameterSingle :
		Parameter<float>, IParameterSingle
	{
		#region Public Members

		#region Private Members
		/// <summary>
		/// Version
		/// </summary>
		private const string			versionSingle = "1";
		#endregion

		/// <summary>
		/// Clone
		/// </summary>
		public override object Clone()
		{
			// Delegates to the copy constructor so the clone takes on the state copied by the
			// generic base.
			return new ParameterSingle((ParameterSingle)this);
		}

		/// <summary>
		/// Returns the value of the parameter as a 32 bit IEEE floating point value with the variants unit
		/// </summary>
		public override float ValueSingle
		{
			// Routes through the generic interface so reads and writes follow the same path as the
			// typed Value property.
			get { return ((IParameter<float>)this).Value; }
			set { ((IParameter<float>)this).Value = value; }
		}

		/// <summary>
		/// Converts value to unit
		/// </summary>
		/// <param name="unit">Unit</param>
		/// <param name="reduceScale">Indicates if the size of the value should be reduced to fit the unit</param>
		[SuppressMessage("Microsoft.Naming", "CA1725:ParametersShouldHaveCorrectNames", MessageId = "unit", Justification = "Unit identifier used for interface is consistent.")]
		public override void ConvertToUnit(IUnit unit, bool reduceScale)
		{
			// Has the object been disposed?
			if (disposed)
			{
				// Yes
				ObjectDisposed("ConvertToUnit");
			}

			// Records whether a write lock was really taken, so the finally block releases only
			// what was acquired.
			bool lockAcquired = false;
			LockCookie writeCookie = new LockCookie();

			// Without synchronization, no lock is taken and the caller must keep the conversion
			// free of races.
			if (synchronized)
			{
				// Note: not only does read need to be locked, write needs to be locked since a conversion is made
				lockAcquired = AcquireWriteLock( ref writeCookie );
			}

			// The lock is released in finally, so a conversion that throws still leaves the
			// parameter unlocked.
			try
			{
				// CalculateConvertToUnit may pick a different unit when reduceScale is set, so the
				// result unit is read back rather than assumed to equal the argument.
				IUnit newUnit = null;
				double converted;

				// Calculate conversion
				CalculateConvertToUnit(m_val, unit, reduceScale, out converted, out newUnit);

				// Assure that the value domain has the correct unit
				if (!Object.ReferenceEquals(valueDomain.Unit, newUnit))
				{
					// The unit is assigned before the value so that the new number is stored under
					// its matching unit.
					this.Unit = newUnit;
				}

				// Assure that the value has the correct number
				if (m_val != (float)converted)
				{
					// The number is written only when the float result differs, so a conversion
					// that leaves the value unchanged raises no value change.
					ValueSingle = (float)converted;
				}
			}
			finally
			{
				if (synchronized)
				{
					ReleaseWriteLock( lockAcquired, ref writeCookie );
				}
			}
		}

		/// <summary>
		/// Uses value and unit of parameter to calculate a number and a unit text and returns them
		/// </summary>
		/// <param name="number">Number</param>
		/// <param name="unitText">Unit text</param>
		public override void GetNumberAndUnit(out double number, out string unitText)
		{
			// Has the object been disposed?
			if (disposed)
			{
				// Yes
				ObjectDisposed("GetNumberAndUnit");
			}

			// A read lock is enough here because this method reads the value and unit and assigns
			// nothing.
			bool lockAcquired = false;

			if (synchronized)
			{
				// A read lock suffices
				lockAcquired = AcquireReadLock();
			}

			try
			{
				// Get unit
				IUnit unit = valueDomain.Unit;

				// A number scaled by a unit has no meaning without one, so a missing unit is an
				// error rather than a default scale of one.
				if (unit == null)
				{
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "ParameterSingle.GetNumberAndUnit - operation not possible; no unit registered for parameter: '{0}'", name));
				}

				// The product is cast back to float, so the reported number keeps single
				// precision; a value of 2.5 with a unit number of 1000 gives 2500.
				number = (float)(m_val * unit.Number);
				unitText = unit.UnitText;
			}
			finally
			{
				if (synchronized)
				{
					ReleaseReadLock( lockAcquired );
				}
			}
		}

		/// <summary>
		/// Formats parameter as a byte array
		/// </summary>
		/// <returns>Array</returns>
		public override byte[] ToBinary()
		{
			// A read lock is enough because serialising only reads the value.
			bool lockAcquired = false;

			if (synchronized)
			{
				// A read lock suffices
				lockAcquired = AcquireReadLock();
			}

			try
			{
                // Neither branch changes m_val; the bytes below always come from m_val.
                if (!this.Undefined)
                {
                    // Note: if parameter is undefined value is 'undefined value'
                    float iv = this.ValueSingle;
                }
                else
                {
                    float iv = m_val;
                }

				// Gives 4 bytes in the machine's byte order, which FromBinaryOverride reads back
				// with BitConverter.ToSingle.
				return BitConverter.GetBytes( m_val );
			}
			finally
			{
				if (synchronized)
				{
					ReleaseReadLock( lockAcquired );
				}
			}
		}
		#endregion
		#region IParameterSingle Members

		/// <summary>
		/// Explicit implementations forward to the generic interface so that both views share one
		/// backing value.
		/// </summary>
		float IParameterSingle.UndefinedValue
		{
			get { return ((IParameter<float>)this).UndefinedValue; }
			set { ((IParameter<float>)this).UndefinedValue = value; }
		}

		float IParameterSingle.Value
		{
			get { return ((IParameter<float>)this).Value; }
			set { ((IParameter<float>)this).Value = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ParameterSingle() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of parameter</param>
		/// <param name="valueDomain">The value domain of the value</param>
		public ParameterSingle(string name, IValueDomain valueDomain) :
			this( name, valueDomain, 0f)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of parameter</param>
		/// <param name="valueDomain">The value domain of the value</param>
		/// <param name="defaultValue">Default value</param>
		public ParameterSingle(string name, IValueDomain valueDomain, float defaultValue) :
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
		public ParameterSingle(ParameterSingle par) :
			base((Parameter<float>)par)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">Info object</param>
		/// <param name="context">Streaming context</param>
		public ParameterSingle(SerializationInfo info, StreamingContext context) :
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
		public ParameterSingle(BKXmlTextReader xmlReader) :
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
		protected override void FromBinaryOverride( byte[] array, ref int offset )
		{
			// A null array throws on Length before this check runs; a short array raises an
			// ArgumentException that names the offset.
			if ((array.Length < offset + Parameter<float>.sizeValue))
			{
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterSingle.FromBinaryOverride", Parameter<float>.sizeValue, offset);
        	}

			// The offset moves forward only after a successful read, so callers can chain several
			// parameters through one buffer.
			SetValueT( BitConverter.ToSingle( array, offset ) );
			// Adjust offset to reflect the number of bytes obtained
            offset = offset + Parameter<float>.sizeValue;
		}

		/// <summary>
		/// Determines if two values of the same type are equal
		/// </summary>
		/// <param name="val1">First value</param>
		/// <param name="val2">Second value</param>
		/// <returns>True in case values are equal, false otherwise</returns>
		protected override bool ValueEqualsOverride(float val1, float val2)
		{
			// Infinities and NaN are handled first because NaN == NaN is false, and this keeps an
			// unchanged NaN from counting as a change.
			if (Single.IsNegativeInfinity( val1 ))
			{
				return Single.IsNegativeInfinity( val2 );
			}

			if (Single.IsPositiveInfinity( val1 ))
			{
				return Single.IsPositiveInfinity( val2 );
			}

			if (Single.IsNaN( val1 ))
			{
				return Single.IsNaN( val2 );
			}

			// Under ==, +0 and -0 compare equal.
			return val1 == val2;
		}

		/// <summary>
		/// Validates the current value
		/// </summary>
		/// <returns>True valid; false otherwise</returns>
		protected override bool Validate()
		{
			// In setting mode?
			if (IsSetting)
			{
				// Is the setting not loaded?
				if (!this.settingIsLoaded)
				{
					// Load setting
					((ISetting)this).Load();
				}
			}

			// Undefined?
			if (undefined)
			{
				// It is always valid to be undefined - no undefined	 value needs to apply
				return true;
			}

			// Validate current value
			return Validate( m_val );
		}

		#endregion
	}
}
