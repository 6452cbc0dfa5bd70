using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <see cref="Parameter"/> with a value set from a value domain that is
    /// from an <c>enum</c> type. <para/>
    /// For example the enum type <c>'System.DayOfWeek'</c>, gives
    /// 'Sunday' = 0 ... 'Saturday' = 6 as the value domain, if a parameter of
    /// type <c>ParameterEnum</c> is initialized 
    /// {<c>ParameterBuilder.EnumDoW(name, defaultValue)</c>}
    /// with this type.
    /// </summary>
    /// <seealso cref="ParameterBuilder.EnumDoW"/>
    [Serializable()]
    [ComVisible(true)]
    [Guid("97DBF68D-3E4B-429f-9969-C981AAB4DC5C")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class ParameterEnum : Parameter, IParameterEnum
    {
        /// <summary>
        /// Boxed enum value; kept as object so the exact enum type is preserved instead of the
        /// underlying integer.
        /// </summary>
        private object val;

        #region Version

        /// <summary>
        /// Version tag for the enum XML format, kept for reading older files.
        /// </summary>
        private const string versionEnum = "1";


        #endregion


        #region Public Definitions


        #region Clone

        /// <summary>
        /// Creates a copy of the parameter (no custom methods supported).
        /// </summary>
        /// <returns>A copy of the parameter.</returns>
        public override object Clone()
        {
            // The copy constructor copies val and refreshes the setting dirty state.
            return new ParameterEnum(this);
        }
        #endregion

        #region Serialization
        #region BKXmlSerialize



        #region GetObjectData

        /// <summary>
        /// For .Net Serialization. Populates a <c>SerializationInfo</c> with the data needed to serialize the requests
        /// called method (or the request after the method has been completed) 
        /// on the current request.
        /// </summary>
        /// 		<param name="info">The <c>SerializationInfo</c> to populate with data from this <c>Parameter</c>.</param>
        /// 		<param name="context">The destination (see <c>StreamingContext</c>) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Read lock so the base data and Value are serialized from the same state.
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // Base data goes first; the deserializing constructor reads "Value" and
                // "DefaultValue" by name.
                base.GetObjectData(info, context);

                // Stored as an object, so the enum type travels with the serialized value.
                info.AddValue("Value", val);
            }
            finally
            {
                if (synchronized)
                    ReleaseReadLock(restoreLock);
            }
        }

        #endregion

        #region BKXmlSerialize


        /// <summary>
        /// The enum value is written after the base elements; the XML constructor reads it in this
        /// same order.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // just call the basic parameter 
                base.BKXmlSerialize(xmlTextWriter);

                // Written with its type so ReadElementWithType can recreate the enum value rather
                // than a bare integer.
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Value", val);
            }
            finally
            {
                if (synchronized)
                    ReleaseReadLock(restoreLock);
            }

        }

        #endregion

        #endregion
        #endregion


        #region Equals, GetHashCode
        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="System.Object"/>.</param>
        /// <returns>Boolean. True if the specified <c>Object</c> is equal to the current <c>Object</c>; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Read lock held across base and enum comparisons so the result reflects one state.
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // is the general parameters are not equal
                // then return false directly
                if (base.Equals(obj) == false) return false;

                // check the obj, it must be of type IParameterEnum
                IParameterEnum par = obj as IParameterEnum;
                // Base equality passed but the object is not an enum parameter, so they differ.
                if (par == null) return false;

                // also check the enum value of the parameter
                IParameter _par = par;
                // object.Equals handles null on either side and compares boxed enums by type and
                // value.
                if (!object.Equals(defaultValue, _par.DefaultValue)) return false;
                // Two undefined values of different enum types are treated as unequal.
                if (!object.Equals(undefinedValue, _par.UndefinedValue)) return false;
                // While undefined the current value is ignored, because only the undefined value
                // is observable.
                if (!this.undefined)
                {
                    // don't want to fulfill std parameter interface property
                    // want the object value, not the conversion to base enum type object
                    if (!object.Equals(val, _par.Value)) return false;
                }

                // Every field checked above matched.
                return true; // it must be, then
            }
            finally
            {
                if (synchronized)
                    ReleaseReadLock(restoreLock);
            }

        }
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>A hash code for the current <see cref="System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // Uses the base hash only; that stays consistent with Equals because objects equal
            // here are also equal in the base.
            return base.GetHashCode();
        }
        #endregion


        #region IParameter Members

        /// <summary>
        /// Gets the rank of the parameter, i.e. the dimensions of the parameters
        /// value and its value domain.
        /// </summary>
        /// <value>0 for this class.</value>
        /// <overrides><see cref="IParameter.Rank"/></overrides>
        public override int Rank
        {
            // Enum parameters are scalars.
            get { return 0; }
        }
        /// <summary>
        /// Gets or sets the undefined value of the parameter. This value will be
        /// returned as the value of the parameter if the parameter is not defined, i.e.
        /// <see cref="IParameter.Undefined"/> returns <c>true</c>.
        /// </summary>
        /// <value>The specification of an undefined parameter. 
        /// If <c>null</c> is specified no undefined value is set for <c>this</c>
        /// and <c>Value</c> will return <c>null</c> when parameter is undefined.</value>
        /// <exception cref="System.ArgumentException">
        /// If the value is not accepted as valid value for this parameter. If a <see cref="IParameter.ValueDomain"/>
        /// is set, an object of the base type of that domain is accepted and so on, for constraints.
        /// </exception>
        /// <remarks>The alowed types depends on the implementation class. Normally it will be the
        /// class default value domain or a constraint object.</remarks>
        /// <overrides><see cref="IParameter.UndefinedValue"/></overrides>
        public override object UndefinedValue
        {
            get
            {
                // Every accessor rejects use after disposal first.
                if (disposed) ObjectDisposed("UndefinedValue");

                bool restoreLock = false;
                if (synchronized)
                    restoreLock = AcquireReadLock();
                try
                {
                    // Null means no undefined value is set, so it is returned as null rather than
                    // converted.
                    if (undefinedValue == null) return undefinedValue;
                    // Converted on read as well, so callers always get the enum form.
                    return ParameterUtil.ValueToEnum(undefinedValue);
                }
                finally
                {
                    if (synchronized)
                        ReleaseReadLock(restoreLock);
                }
            }

            set
            {
                // Checked before locking, as in every member.
                if (disposed) ObjectDisposed("UndefinedValue");

                bool restoreLock = false;
                LockCookie cookie = new LockCookie();
                if (synchronized)
                    restoreLock = AcquireWriteLock(ref cookie);

                try
                {
                    // need to set undefined value also if not validatingValue
                    if ((access & ParameterAccess.Write) == 0)
                    {
                        throw new InvalidOperationException("ParameterDouble.UndefinedValue - property cannot be changed");
                    }
                    // With alwaysUpdate off, an identical value returns early and raises no
                    // events.
                    if (!alwaysUpdate && object.Equals(undefinedValue, value))
                    {
                        // no change
                        return;
                    }
                    // see if the value can change
                    if (OnBeforeChange(ParameterChange.UndefinedValue, value))
                        return;	// change denied

                    // Null clears the undefined value; anything else is normalised to the enum
                    // form.
                    if (value != null)
                    {
                        undefinedValue = ParameterUtil.ValueToEnum(value);
                    }
                    else
                        undefinedValue = null;
                }
                finally
                {
                    // The lock is released before OnAfterChange, so handlers can read the
                    // parameter without deadlock.
                    if (synchronized)
                        ReleaseWriteLock(restoreLock, ref cookie);
                }
                // notify changes
                OnAfterChange(ParameterChange.UndefinedValue);
            }
        }
        /// <summary>
        /// Gets or sets the value of a parameter, that in this implementation is a actual 
        /// containing <see cref="IParameter.ValueDomain"/>.
        /// </summary>
        /// <value>The new value for the parameter. Derived classes can assert that the object is
        /// of the correct type.
        /// <para/>If a value domain is specified, only the type defined by the 
        /// value domain is accepted as a valid value.</value>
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
        public override object Value
        {
            get
            {
                // The getter message names the class and accessor so failures can be traced.
                if (disposed) ObjectDisposed("ParameterEnum.Value (get)");

                bool restoreLock = false;
                if (synchronized)
                    restoreLock = AcquireReadLock();
                try
                {
                    // Settings load lazily on first access, so the value is fresh before it is
                    // returned.
                    if (IsSetting && !settingIsLoaded)
                    {
                        ((ISetting)this).Load();
                    }
                    // When undefined, the undefined value (possibly null) is returned instead of
                    // val.
                    if (!undefined) return val;
                    // do the following to keep the undefined valuetype
                    return undefinedValue;
                }
                finally
                {
                    if (synchronized)
                        ReleaseReadLock(restoreLock);
                }
            }

            // Order matters: access, validation, lookup, no-change test, veto, store, then notify
            // after unlock.
            set
            {
                if (disposed) ObjectDisposed("Value");

                bool restoreLock = false;
                LockCookie cookie = new LockCookie();
                if (synchronized)
                    restoreLock = AcquireWriteLock(ref cookie);
                try
                {
                    // A read-only parameter throws here even if the value would be unchanged.
                    if ((access & ParameterAccess.Write) == 0)
                    {
                        throw new InvalidOperationException("ParameterEnum.Value - property cannot be changed");
                    }
                    // Skipped when validating is false; the value must still be found by the
                    // domain lookup below.
                    if ((validating) && (!Validate(value)))
                    {
                        throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid",
                            value, Name));
                    }

                    // Maps the incoming value to the domain's own object, so an integer or another
                    // form is stored as the canonical enum item.
                    object newValue = valueDomain.Find(value);
                    // Loaded before comparing, so the no-change test does not compare against a
                    // stale unloaded value.
                    if (IsSetting && !settingIsLoaded)
                    {
                        ((ISetting)this).Load();
                    }
                    // The test requires the parameter to be defined; setting the same value on an
                    // undefined parameter still goes on to clear undefined.
                    if ((!alwaysUpdate) && (!undefined) && object.Equals(val, newValue))
                    {
                        // no change
                        return;
                    }

                    // The veto is only consulted while validating.
                    if ((validating) && (OnBeforeChange(ParameterChange.Value, newValue)))
                        return;	// setting the value is denied

                    // changed:
                    val = newValue;

                    // Any accepted set leaves the default state, even if the new value equals the
                    // default.
                    defaulted = false;	// can no longer be in default state, the value is changed

                    // Setting a value makes the parameter defined.
                    ClearUndefined();				// not undefined when value has changed

                    // if it is a setting maintain IsDirty
                    if (IsSetting)
                    {
                        // Passes the value as given, not newValue, when updating the setting dirty
                        // flag.
                        InternalUpdateIsDirty(false, value);
                    }


                }
                finally
                {
                    // Released before notification so handlers run without the write lock.
                    if (synchronized)
                        ReleaseWriteLock(restoreLock, ref cookie);
                }
                // notify changes
                OnAfterChange(ParameterChange.Value, value);
            }
        }
        /// <summary>
        /// Returns just a text that names or describes the value of the parameter
        /// in a way that can be used for file names etc.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        ///		Attempt to call <see cref="IParameter.Text"/> after <c>this</c> 
        /// instance.
        /// </exception>
        /// <returns> a text string describing the value of the parameter.</returns>
        /// <overrides><see cref="IParameter.Text"/></overrides>
        public override string Text()
        {
            // Text takes the reader lock directly so it can be called while this thread holds the
            // writer lock.
            if (disposed) ObjectDisposed("Text");

            bool restoreLock = false;
            if (synchronized)
            {
                // If the writer lock is held, no reader lock is taken, and the finally block then
                // skips the release.
                restoreLock = readerWriterLock.IsWriterLockHeld;
                if (!restoreLock)
                    readerWriterLock.AcquireReaderLock(-1);
            }
            try
            {
                if (IsSetting && !settingIsLoaded)
                {
                    ((ISetting)this).Load();
                }
                // An undefined parameter with no undefined value gives an empty string rather than
                // a null or a text for val.
                if (undefined)
                {
                    if (undefinedValue != null)
                        return valueDomain.Text(undefinedValue);
                    else
                        return "";
                }
                // The domain does the formatting, so the text matches the domain's item names.
                return valueDomain.Text(val);
            }
            finally
            {
                if (synchronized && !restoreLock)
                    readerWriterLock.ReleaseReaderLock();
            }

        }

        /// <summary>
        /// Validates a given value against the criterias set by <see cref="ValueDomain"/> and <see cref="Constraints"/>.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <returns> True if the value validates, otherwise false.</returns>
        /// <overrides><see cref="IParameter.Validate(object)"/></overrides>
        public override bool Validate(object value)
        {
            // Validate may run under an existing writer lock, such as from the Value setter.
            if (disposed) ObjectDisposed("Validate");

            bool restoreLock = false;
            if (synchronized)
            {
                restoreLock = readerWriterLock.IsWriterLockHeld;
                if (!restoreLock)
                    readerWriterLock.AcquireReaderLock(-1);
            }
            try
            {

                // Without a domain, any value passes this step.
                if (valueDomain != null && valueDomain.Validate(value) == false) return false;

                // Every immediate constraint has to accept the value.
                if (constraints != null && constraints.Validate(ParameterConstraintMode.Immediate, this, value) == false)
                    return false;

                return true;
            }
            catch (System.InvalidCastException)
            {
                // A value of an unexpected type makes a domain or constraint cast fail; this is
                // reported as invalid, not thrown.
                return false;
            }
            finally
            {
                // Releases only a reader lock this call took.
                if (synchronized && !restoreLock)
                    readerWriterLock.ReleaseReaderLock();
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
            // Written as four bytes, matching sizeValue and FromBinaryOverride.
            bool restoreLock = false;
            if (synchronized)
                restoreLock = AcquireReadLock();
            try
            {
                // convert the value to the value that the language in general defines in enumerations
                int value = Undefined ? (int)val : (int)Value;

                // Little- or big-endian per machine through BitConverter.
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


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnum</c> class.
        /// </summary>
        /// <design>Private constructor - created by <see cref="ParameterBuilder"/>.</design>
        public ParameterEnum()
            : base()
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnum</c> class.
        /// </summary>
        /// <param name="name">The name of the parameter. Note that a name
        /// cannot be changed after it has been assigned. If <c>null</c> is given
        /// it will become string.Empty.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <exception cref="ArgumentException"><c>valueDomain</c> or <c>unit</c> is of wrong type for this class.</exception>
        /// <remarks>Too conveniently use for most cases.
        /// The default value of the parameter will be <b>0</b>.</remarks>
        public ParameterEnum(string name, IValueDomain valueDomain)
            : this(name, valueDomain, 0)
		{
		}
        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnum</c> class.
        /// </summary>
        /// <param name="name">The name of the parameter. Note that a name
        /// cannot be changed after it has been assigned. If <c>null</c> is given
        /// it will become string.Empty.</param>
        /// <param name="valueDomain">The value domain for the parameter. This value domain that
        /// can only be an enum valued <c>ValueDomainObject</c> shall contain the <c>Object</c>
        /// item that corresponds to the default value.</param>
        /// <param name="defaultValue">The default value of the parameter. This value object
        /// must be found in the <c>IValueDomain.ObjectList</c> of the <c>valueDomain</c>. </param>
        /// <exception cref="ArgumentException"><c>valueDomain</c> is of wrong type for this class.</exception>
        /// <exception cref="ArgumentOutOfRangeException">(<b>Validating</b>) <c>defaultValue</c> is not found in the 
        /// object list of the value domain that must be of <c>ValueDomainObject</c>.</exception>
        /// <exception cref="ArgumentException">(<b>Validating</b>) The value domain is <c>null</c>, or the default value
        /// is not accepted by any constraint.</exception>
        public ParameterEnum(string name, IValueDomain valueDomain, object defaultValue)
            : base(name, valueDomain)
        {
            // Set first so the default is checked against the domain before the value is stored.
            DefaultValue = defaultValue;
            // val takes the default object as given, not the domain's canonical form.
            val = defaultValue;
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnum</c> class,
        /// from another instance of a <c>ParameterEnum</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The <c>ParameterEnum</c> to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterEnum'.</exception>
        public ParameterEnum(ParameterEnum par)
            : base(par)
        {
            // Boxed enum values do not change, so sharing the reference is enough.
            val = par.val;

            // if it is a setting maintain IsDirty
            if (IsSetting)
            {
                // Keeps the setting dirty flag consistent with the copied value and undefined
                // state.
                InternalUpdateIsDirty(undefined, val);
            }
        }

        /// <summary>
        /// Reads the names written by GetObjectData and by the base class.
        /// </summary>
        public ParameterEnum(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read again here so the default keeps its enum type, not whatever the base class
            // restored.
            defaultValue = info.GetValue("DefaultValue", ParameterUtil.typeObject);
            val = info.GetValue("Value", ParameterUtil.typeObject);
        }
        /// <summary>
        /// If this constructor is called the postion in the xml stream is the first element
        /// of this parameters.
        /// </summary>
        /// <param name="xmlReader"></param>
        public ParameterEnum(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Must come right after the base elements, in the order BKXmlSerialize wrote them.
            val = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Value");
        }

        /// <summary>
        /// Four bytes, the size of Int32, matching ToBinary.
        /// </summary>
        private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt32);

        #region FromBinary

        /// <summary>
        /// Modifies the <c>ParameterEnum</c> object to a state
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
            // Ensures four bytes remain from offset before decoding.
            if (array.Length < offset + sizeValue)
            {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                    "ParameterEnum.FromBinaryOverride", sizeValue, offset);
            }
            // Goes through SetValue with a bare int; the setter's domain lookup turns it into the
            // enum item and rejects unknown values.
            this.SetValue(BitConverter.ToInt32(array, offset));
            // Moves to the next parameter only after a successful set.
            offset += sizeValue;
        }

        #endregion

        #region Validate
        /// <summary>
        /// Validates given the undefined value, or the value domain of the parameter versus the <i>actual</i>
        /// value of the parameter, also considering the constraints set for this parameter by <see cref="IParameter.Constraints" />.
        /// </summary>
        /// <remarks>
        /// Calls the <see cref="ValueDomain" /> property and the <see cref="Constraints" /> property to validate the present value.
        /// </remarks>
        /// <returns>
        /// Boolean. True if the value validates, otherwise false.
        /// </returns>
        protected override bool Validate()
        {
            // Loads settings first so validation checks the current value.
            if (IsSetting && !settingIsLoaded)
            {
                ((ISetting) this).Load();
            }
            // An undefined parameter always validates.
            if (undefined)
            {
                // no constraints of undefined values
                return true;
            }
            // Checks the stored value with the same rules as a new value.
            return Validate(val);

        }

        #endregion

    }
}
