using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Xml;



namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <c>Parameter</c> of type <c>double</c>. The normal use case
    /// for this class is to use it directly from code as a simple <c>double</c> value.
    /// It can also be created from an Excel spreadsheet as a settings parameter,
    /// or from a user defined outline form.
    /// </summary>
    /// <remarks>Value domain and constraints may be used to control the value
    /// of this parameter.
    /// When the <c>value domain</c> and <c>constraint objects</c> have been set, they
    /// cannot be changed from the outside (accessed by a normal user).
    /// <para/>Only specifications of type <c>double</c> is accepted for value domain
    /// and constraint. 
    /// <para/> Attempting to set the value to the value <c>double.NaN</c>, 
    /// a constraint must be used that accepts this value. A constraint is abstract; following
    /// constraint classes are accepted for this parameter:
    /// <para/>
    /// <list>
    /// <listheader>
    /// <description><b>Constraint classes</b>:</description>
    /// </listheader>
    /// <item><description><see cref="ContinuesConstraint"/></description></item>
    /// </list>
    /// <para/>
    /// Also not as a unit registered. We have the same limitations
    /// as in the case of how to set the value to the value double.NaN
    /// Units are abstract, following unit classes are accepted for this parameter:
    /// <para/>
    /// <list>
    /// <listheader>
    /// <description><b>Unit classes</b>:</description>
    /// </listheader>
    /// <item><description><see cref="UnitDouble"/></description></item>
    /// </list>
    /// </remarks>
    /// <design>Private type - created by <see cref="ParameterBuilder"/>;
    /// accessed by interface <see cref="IParameter"/> only.
    /// </design>
    [Serializable()]
    [ComVisible(true)]
    [Guid("120CAB03-604B-4164-8F1C-76CFDC0C3C0A")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class ParameterDouble : Parameter<double>, IParameterDouble

    {
        #region Version

        /// <summary>
        /// In case the <see cref="BKXmlSerialize(System.Xml.XmlTextWriter)"/> method version must
        /// be upgraded to read old files.
        /// </summary>
        private const string versionDouble = "1";
       
        #endregion


        #region Public Definitions


        #region Method

        /// <summary>
        /// Creates a copy of the parameter (no custom methods supported).
        /// </summary>
        /// <returns>A copy of the parameter.</returns>
        public override object Clone()
        {
            // Copies through the copy constructor, so the clone gets parameter values but not
            // event handlers, method delegates or setting objects.
            return new ParameterDouble(this);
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
        /// <overrides><see cref="IParameter.Value"/></overrides>
        public override double ValueDouble
        {
            get
            {
                // Routes through the generic interface so reads get the same lock, setting-load
                // and undefined handling as IParameter<double>.Value.
                return ((IParameter<double>)this).Value;
            }
            // Writes go through the generic Value setter, so access rights, validation, change
            // events and undefined clearing all apply here too.
            set
            {
                ((IParameter<double>)this).Value = value;
            }
        }
        #endregion


        #region Unit,ConvertToUnit, GetNumberAndUnit


        /// <summary>
        /// Converts the parameter from the present unit to a new specified unit.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// (<b>validating</b>) - this method would result in that <see cref="IParameter.Value"/>
        /// would not have been valid for this parameter.
        /// </exception>
        /// <param name="unit">The new <see cref="IUnit"/> unit specification that 
        /// <c>this</c> parameter would have after the unit conversion.
        /// Passing <c>null</c> in this parameter is allowed if the parameter currently has no unit,
        /// this call would replace the value with the same value (the parameter is not defined or <c>Value</c>
        /// would not be valid) or 
        /// <c>Undefined </c> is <c>true</c></param>
        /// <param name="reduceScale">If <c>true</c> the unit conversion will pick a scale 
        /// (for example millimeter) that will look best for the human user, otherwise 
        /// only the unit will be used, for example meter if the value domain was meter.</param>
        /// <exception cref="ArgumentException">(<b>validating</b>) - The new unit must have
        /// the same unit type as the current <see cref="Unit"/> (or that <c>unit</c> must be null).</exception>
        /// <exception cref="System.InvalidOperationException">
        /// If this parameter is not defined, i.e. <see cref="IParameter.Value"/> would return
        /// <see cref="IParameter.UndefinedValue"/>, or parameter is read only and the unit not is <c>null</c>.
        /// </exception>
        /// <seealso cref="System.ArgumentException"/>
        /// <seealso cref="IUnit"/>
        public override void ConvertToUnit(IUnit unit, bool reduceScale)
        {
            // A disposed parameter is rejected before any lock is taken.
            if (disposed) ObjectDisposed("ConvertToUnit");

            // restoreLock records whether the caller already held a lock, so the finally block
            // releases only what this call took.
            bool restoreLock = false;
            LockCookie cookie = new LockCookie();
            // The write lock covers both the unit change and the value change, so no reader sees
            // the new unit with the old number.
            if (synchronized)
                restoreLock = AcquireWriteLock(ref cookie);
            try
            {
                double convertedValue;
                IUnit newUnit;
                // The conversion is computed first into locals, so nothing is changed if the
                // calculation throws.
                CalculateConvertToUnit(m_val, unit, reduceScale, out convertedValue, out newUnit);

                // The unit is set before the value so the converted number is validated and
                // reported against the new unit.
                if (valueDomain.Unit != newUnit)
                {
                    this.Unit = newUnit;
                }
                // Skips the value write when conversion leaves the number unchanged, which avoids
                // a redundant change notification.
                if (m_val != convertedValue)
                {
                    // Goes through the validating setter, so a converted value outside the domain
                    // or constraints throws after the unit has already been replaced.
                    ValueDouble = convertedValue;
                }
            }
            finally
            {
                // Released in finally so an exception from validation or the unit setter never
                // leaves the write lock held.
                if (synchronized)
                    ReleaseWriteLock(restoreLock, ref cookie);
            }
        }

        #endregion

        #region GetNumberAndUnit

        /// <summary>
        /// Gets a number and a string describing the unit of the current value
        /// of the parameter.
        /// </summary>
        /// <param name="number">Number value of the <c>double</c> parameter.</param>
        /// <param name="unitText">Text describing the unit.</param>
        /// <see cref="IUnit.UnitText"/>
        /// <exception cref="System.InvalidOperationException">
        /// This method only works for a <c>double</c> parameters with a <see cref="ValueDomainDouble"/> 
        /// value domain and a <see cref="UnitDouble"/> unit, and that <see cref="IParameter.Undefined"/> 
        /// is not <c>true</c>.
        /// </exception>
        public override void GetNumberAndUnit(out double number, out string unitText)
        {
            // Reads under a read lock so the unit and value come from the same state.
            if (disposed) ObjectDisposed("GetNumberAndUnit");

            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                IUnit unit = valueDomain.Unit;
                // A parameter without a unit cannot give a scaled number, so this is an error
                // rather than returning the raw value.
                if (unit == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "ParameterDouble.GetNumberAndUnit - operation not possible; no unit registered for parameter: '{0}'",
                        name));
                }
                if (Undefined)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "ParameterDouble.GetNumberAndUnit - operation not possible; parameter is undefined: '{0}'",
                        name));
                }
                // The stored value is multiplied by the unit's scale; for example a stored 0.25
                // with a unit number of 1000 gives 250.
                number = (double)(m_val * unit.Number);
                unitText = unit.UnitText;
            }
            finally
            {
                if (synchronized)
                    ReleaseReadLock(restoreLock);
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
            // Only one value is written, so the binary form is exactly eight bytes from
            // BitConverter.GetBytes(double).
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // When undefined the raw stored value is written instead of the undefined value
                // the getter would return, so the stored number survives a round trip.
                double value = Undefined ? m_val : ValueDouble;

                // BitConverter uses the machine byte order, so the reader must use the same order.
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

        #region IParameterDouble Members



        /// <summary>
        /// Explicit implementation so IParameterDouble callers get a typed double without boxing;
        /// it forwards to the generic property.
        /// </summary>
        double IParameterDouble.UndefinedValue
        {
            get
            {
                return ((IParameter<double>)this).UndefinedValue;
            }
            set
            {
                ((IParameter<double>)this).UndefinedValue = value;
            }
        }

        /// <summary>
        /// Forwards to the generic Value so both interfaces share one validating path.
        /// </summary>
        double IParameterDouble.Value
        {
            get
            {
                return ((IParameter<double>)this).Value;
            }
            set
            {
                ((IParameter<double>)this).Value = value;
            }
        }

        #endregion

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterDouble</c> class.
        /// </summary>
        /// <design>Private constructor - created by <see cref="ParameterBuilder"/>.</design>
        public ParameterDouble()
            : base()
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterDouble</c> class.
        /// </summary>
        /// <param name="name">The name of the parameter. Note that a name
        /// cannot be changed after it has been assigned. If <c>null</c> is given
        /// it will become string.Empty.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <exception cref="ArgumentException"><c>valueDomain</c> or <c>unit</c> is of wrong type for this class.</exception>
        /// <remarks>Too conveniently use for most cases.
        /// The default value of the parameter will be 0.0.</remarks>
        public ParameterDouble(string name, IValueDomain valueDomain)
            : this(name, valueDomain, 0.0)
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterDouble</c> class.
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
        public ParameterDouble(string name, IValueDomain valueDomain, double defaultValue)
            : base(name, valueDomain)
        {
            // if you want to in some way ignore the validating
            // then you have to too override the Value method and also set the
            // change events
            //
            DefaultValue = defaultValue;
			// Set after DefaultValue so the stored value starts equal to the default that was just
			// checked.
			m_val = defaultValue;
		}
        #endregion
        /// <summary>
        /// Initializes a new instance of the <c>ParameterDouble</c> class,
        /// from another instance of a <c>ParameterDouble</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The parameter to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterDouble'.</exception>
        public ParameterDouble(ParameterDouble par)
            : base(par)
        {
        }

        /// <summary>
        /// Deserialization constructor; the base class restores the value, so nothing is added
        /// here.
        /// </summary>
        public ParameterDouble(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        /// <summary>
        /// The base constructor reads all stored elements from the XML reader, including the value.
        /// </summary>
        public ParameterDouble(BKXmlTextReader xmlReader)
            : base(xmlReader)
        { }

        #region FromBinary

        /// <summary>
        /// Modifies the <c>ParameterDouble</c> object to a state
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
            // Checks that sizeValue bytes remain after offset; written as Length < offset +
            // sizeValue, so a very large offset can overflow the sum.
            if (array.Length < offset + sizeValue)
            {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterDouble.FromBinaryOverride", sizeValue, offset);
            }
            // SetValueT applies the normal set path, so a decoded value rejected by the domain or
            // constraints throws here.
            SetValueT(BitConverter.ToDouble(array, offset));
            // Advanced only after a successful set, so on failure the caller's offset still points
            // at this parameter.
            offset += sizeValue;
        }

        #endregion

        #region ValueEquals

        /// <summary>
        /// Compares two <c>double</c> values for equality, including <c>Double.NaN</c>.
        /// </summary>
        protected override bool ValueEqualsOverride(double val1, double val2)
        {
            // if val1 is negative infinity also val2 must be
            if (Double.IsNegativeInfinity(val1))
            {
                // Infinities compare by sign alone.
                return Double.IsNegativeInfinity(val2);
            }
            // if val1 is position infinity also val2 must be
            if (Double.IsPositiveInfinity(val1))
            {
                // Positive infinity matches only positive infinity.
                return Double.IsPositiveInfinity(val2);
            }
            // if val1 is Not-A-Number also val2 must be
            if (Double.IsNaN(val1))
            {
                // Needed because NaN == NaN is false; without it, setting NaN again would always
                // count as a change.
                return Double.IsNaN(val2);
            }
            // Plain equality, so 0.0 and -0.0 count as equal.
            return (val1 == val2);
        }

        #endregion

    }
}
