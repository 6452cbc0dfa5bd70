using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <c>Parameter</c> of type <c>long</c>. The normal use case
    /// for this class is to use it directly from code as a simple <c>long</c> value.
    /// It can also be created from an Excel spreadsheet as a settings parameter,
    /// or from a user defined outline form.
    /// </summary>
    /// <remarks>Value domain and constraints may be used to control the value
    /// of this parameter.
    /// When the <c>value domain</c> and <c>constraint objects</c> have been set, they
    /// cannot be changed from the outside (accessed by a normal user).
    /// <para/>Only specifications of type <c>long</c> is accepted for value domain
    /// and constraint.
    /// <para/> Unit is accepted if a <see cref="UnitInt64"/> unit is registered.
    /// </remarks>
    /// <design>Private type - created by <see cref="ParameterBuilder"/>;
    /// accessed by interface <see cref="IParameter"/> only.
    /// </design>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("528CED7F-A8F8-4ba8-98E2-126428CAA620")]
    internal class ParameterInt64 : Parameter<long>, IParameterInt64
    {
        #region Version

        /// <summary>
        /// In case the <see cref="BKXmlSerialize(System.Xml.XmlTextWriter)"/> method version must
        /// be upgraded to read old files.
        /// </summary>
        private const string versionInt64 = "1";
       
        #endregion


        #region Public Definitions


        #region Method

        /// <summary>
        /// Creates a copy of the parameter (no custom methods supported).
        /// </summary>
        /// <returns>A copy of the parameter.</returns>
        public override object Clone()
        {
            // Values only.
            return new ParameterInt64(this);
        }

        #endregion


        #region Access

        /// <summary>
        /// Accesses the value of the parameter.
        /// </summary>
        /// <value>The new value for the parameter.</value>
        /// <exception cref="System.ArgumentException">
        /// (<b>validating</b>) - the specified value is not accepted for this parameter. 
        /// For example, a value given by the <see cref="IParameter.ValueDomain"/> or 
        /// <see cref="IParameter.Constraints"/> properties. <see cref="IParameter.Validate"/>.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// <c>Value</c> property is set and <see cref="IParameter.Access"/> is set to 
        /// <see cref="ParameterAccessRight.ReadOnly"/>.
        /// </exception>
        public override long ValueInt64
        {
            get
            {
                // Same path as the generic Value.
                return ((IParameter<long>)this).Value;
            }
            // Validated, access-checked set.
            set
            {
                ((IParameter<long>)this).Value = value;
            }
        }
        #endregion



        #region Convert value

        /// <summary>
        /// Converts the parameter value to a binary array that can be converted by IParameter.FromBinary
        /// to a parameter of the same type.
        /// </summary>
        /// <returns></returns>
        public override byte[] ToBinary()
        {
            // Eight-byte binary form.
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // Raw stored value when undefined.
                long value = Undefined ? m_val : ValueInt64;

                // Machine byte order.
                return BitConverter.GetBytes(value);
            }
            finally
            {
                if (synchronized)
                    ReleaseReadLock(restoreLock);
            }
        }

        #endregion


        #endregion


        #region Explicit Interface Members

        #region IParameterInt64 Members

        /// <summary>
        /// Typed long access forwarding to the generic property.
        /// </summary>
        long IParameterInt64.UndefinedValue
        {
            get
            {
                return ((IParameter<long>)this).UndefinedValue;
            }
            set
            {
                ((IParameter<long>)this).UndefinedValue = value;
            }
        }

        /// <summary>
        /// Shares the validating path.
        /// </summary>
        long IParameterInt64.Value
        {
            get
            {
                return ((IParameter<long>)this).Value;
            }
            set
            {
                ((IParameter<long>)this).Value = value;
            }
        }

        #endregion

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64</c> class.
        /// </summary>
        /// <design>Private constructor - created by <see cref="ParameterBuilder"/>.</design>
        public ParameterInt64()
            : base()
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64</c> class.
        /// </summary>
        /// <param name="name">The name of the parameter. Note that a name
        /// cannot be changed after it has been assigned. If <c>null</c> is given
        /// it will become string.Empty.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <exception cref="ArgumentException"><c>valueDomain</c> or <c>unit</c> is of wrong type for this class.</exception>
        /// <remarks>Too conveniently use for most cases.
        /// The default value of the parameter will be 0.</remarks>
        public ParameterInt64(string name, IValueDomain valueDomain)
            : this(name, valueDomain, 0)
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64</c> class.
        /// </summary>
        /// <param name="name">The name of the parameter. Note that a name
        /// cannot be changed after it has been assigned. If <c>null</c> is given
        /// it will become string.Empty.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <param name="defaultValue">The default value of the parameter.</param>
        /// <exception cref="ArgumentException"><c>valueDomain</c> or <c>unit</c> is of wrong type for this class.</exception>
        /// <exception cref="ArgumentOutOfRangeException">(<b>Validating</b>) <c>defaultValue</c> is outside the range of the value domain.</exception>
        /// <exception cref="ArgumentException">(<b>Validating</b>) The value domain is <c>null</c>, or the default value
        /// is not accepted by any constraint.</exception>
        public ParameterInt64(string name, IValueDomain valueDomain, long defaultValue)
            : base(name, valueDomain)
        {
            // if you want to in some way ignore the validating
            // then you have to too override the Value method and also set the
            // change events
            //
            DefaultValue = (object)defaultValue;
			// Matches the validated default.
			m_val = defaultValue;
		}

        #endregion
        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64</c> class,
        /// from another instance of a <c>ParameterInt64</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The parameter to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterInt64'.</exception>
        public ParameterInt64(ParameterInt64 par)
            : base(par)
        {
        }

        /// <summary>
        /// The base class restores state.
        /// </summary>
        public ParameterInt64(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// The base class reads the XML.
        /// </summary>
        public ParameterInt64(BKXmlTextReader xmlReader)
            : base(xmlReader)
        { }



        #region FromBinary

        /// <summary>
        /// Modifies the <c>ParameterInt64</c> object to a state
        /// that corresponds to the data given in a state previously placed by
        /// a call to parameters version of <see cref="IParameter.ToBinary"/>. 
        /// </summary>
        /// <param name="array">Binary array containing state that no longer is needed by
        /// the remaining <c>ToBinary</c> methods of the sending parameter.</param>
        /// <param name="offset">In parameter position where to start reading information from
        /// <c>array</c>. Out parameter will be set to first after this <c>IParameter</c>
        /// in the array.</param>
        /// <exception cref="System.ArgumentNullException">If 'array' parameter is 'null'.</exception>
        /// <exception cref="System.ArgumentException">
        /// If the binary array is not of at least the correct length from <c>offset</c> or
        /// length in binary array for a <c>IParameter</c> of this type is not the expected.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// If this parameter is read only or read write.
        /// </exception>
        /// <exception cref="System.ArgumentException">The value is not accepted for this parameter.</exception>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Needs eight bytes from offset; a very large offset can overflow the sum.
            if (array.Length < offset + sizeValue)
            {
                // A null array throws before this check.
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterInt64.FromBinaryOverride", sizeValue, offset);
            }
            // Validated set of the decoded long.
            SetValueT(BitConverter.ToInt64(array, offset));
            // Advanced only on success.
            offset += sizeValue;
        }

        #endregion

    }
}
