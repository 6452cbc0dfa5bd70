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
	/// A parameter of a TimeSpan value
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid("B393108F-F3FA-46a1-9CA9-8134B896B99A")]
	[Serializable()]
	internal class ParameterTimeSpan :
		Parameter<TimeSpan>, IParameterTimeSpan
	{
		#region Private Members
		/// <summary>
		/// Version
		/// </summary>
		private const string			versionTimeSpan = "1";
		#endregion
		#region Public Members

		#region ICloneable

		/// <summary>
		/// Clone
		/// </summary>
		public override object Clone()
		{
			// Delegates to the copy constructor so the clone takes on the state copied by the
			// generic base.
			return new ParameterTimeSpan((ParameterTimeSpan)this);
		}

		#endregion

		/// <summary>
		/// Unit of the parameter values
		/// </summary>
        [Category("Value")]
        [Description("The unit of the parameter values")]
        public override IUnit Unit
        {
            // The unit is fixed at 100 ns by the constructor; the setter only allows assigning
            // that same unit again.
            get { return base.Unit; }
            set
            {
				// Has the object been disposed?
				if (disposed)
				{
					// Yes
					ObjectDisposed("ParameterTimeSpan.Unit (set)");
				}

				// A read lock is enough because this setter never writes the unit.
				bool lockAcquired = false;

				// Is synchronization enabled?
				if (synchronized)
				{
					// A read lock suffices
					lockAcquired = AcquireReadLock();
				}

				try
				{
                    // This parameter may be written to?
                    if ((this.access & ParameterAccess.Write) == 0)
                    {
                        // Access is checked before the unit comparison, so a read-only parameter
                        // is refused even when the unit would not change.
                        ObjectNoChange("ParameterTimeSpan.Unit (set)");
                    }

                    // A reassignment of the current unit is a no-op only when alwaysUpdate is off;
                    // every other case throws.
                    if (!alwaysUpdate && Object.ReferenceEquals(valueDomain.Unit, value))
                    {
                        // We already hold the unit
                        return;
                    }
                    else
                    {
                        throw ErrorUtility.InvalidOperation("{0} - unit cannot be changed for a TimeSpan", "ParameterTimeSpan.Unit (set)");
                    }
                }
                finally
                {
                    if (synchronized)
					{
                        ReleaseReadLock( lockAcquired );
					}
				}
			}
		}

		/// <summary>
		/// Returns the value of the parameter as a TimeSpan value
		/// </summary>
		public override TimeSpan ValueTimeSpan
		{
			// Routes through the generic interface so reads and writes follow the same path as the
			// typed Value property.
			get { return ((IParameter<TimeSpan>)this).Value; }
			set { ((IParameter<TimeSpan>)this).Value = value; }
		}

		/// <summary>
		/// Formats parameter as a byte array
		/// </summary>
		/// <returns>Array</returns>
		public override byte[] ToBinary()
		{
			// Records whether a read lock was really taken, so the finally block releases only
			// what was acquired.
			bool lockAcquired = false;

			if (synchronized)
			{
				// A read lock suffices
				lockAcquired = AcquireReadLock();
			}

			// Serialises ticks as an 8-byte Int64, which FromBinaryOverride rebuilds with new
			// TimeSpan(ticks).
			try
			{
				// Side effect is getting the most recent value
				TimeSpan ts = (this.Undefined ? m_val : this.ValueTimeSpan);

				// Convert to a 64 bit ticks value
				return BitConverter.GetBytes( ts.Ticks );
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
		#region IParameterTimeSpan Members

		/// <summary>
		/// Explicit implementations forward to the generic interface so that both views share one
		/// backing value.
		/// </summary>
		TimeSpan IParameterTimeSpan.UndefinedValue
		{
			get	{ return ((IParameter<TimeSpan>)this).UndefinedValue; }
			set	{ ((IParameter<TimeSpan>)this).UndefinedValue = value; }
		}

		TimeSpan IParameterTimeSpan.Value
		{
			get { return ((IParameter<TimeSpan>)this).Value; }
			set { ((IParameter<TimeSpan>)this).Value = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ParameterTimeSpan() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of parameter</param>
		/// <param name="valueDomain">Value domain giving the range for value</param>
		public ParameterTimeSpan(string name, IValueDomain valueDomain) : 
			this( name, valueDomain, TimeSpan.MinValue)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of parameter</param>
		/// <param name="valueDomain">Value domain giving the range for value</param>
		/// <param name="defaultValue">Default value</param>
		public ParameterTimeSpan(string name, IValueDomain valueDomain, TimeSpan defaultValue ) : 
			base( name, valueDomain )
		{
			// Set unit to a 100ns
			valueDomain.Unit = ParameterUtil.Unit100ns;
			// Set default value
			this.DefaultValue = defaultValue;
			// Assure that the two values bear the same meaning
			this.m_val = defaultValue;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Copy to use</param>
		public ParameterTimeSpan( ParameterTimeSpan par ) :
			base((Parameter<TimeSpan>)par)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">Info object</param>
		/// <param name="context">Streaming context</param>
		public ParameterTimeSpan(SerializationInfo info, StreamingContext context) :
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
		public ParameterTimeSpan(BKXmlTextReader xmlReader) :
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
			// ArgumentException.
			if ((array.Length < offset + Parameter<TimeSpan>.sizeValue))
			{
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterTimeSpan.FromBinaryOverride", Parameter<TimeSpan>.sizeValue, offset);
			}

			// Any Int64 is a valid tick count, so decoding cannot fail once the length check has
			// passed.
			SetValueT( new TimeSpan( BitConverter.ToInt64( array, offset ) ) );
			// Adjust offset to reflect the number of bytes obtained
            offset = offset + Parameter<TimeSpan>.sizeValue;
		}

		#endregion
	}
}
