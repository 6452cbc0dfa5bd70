/*
 * Wraps an arbitrary object as a parameter value on top of the shared Parameter base, which
 * supplies the lock, access flags, validation hooks, setting load state and change events. Every
 * read takes a reader lock and first loads a setting that has not been loaded yet. Every write
 * goes through SetValue, which checks access and validation, can be cancelled by the before-change
 * event, and raises the after-change event after its own lock is released. The value travels in
 * three forms. The first two are a SerializationInfo entry and an XML element, each named "Value"
 * and written after the base data. The third is a binary form: an Int32 length prefix followed by
 * BinaryFormatter output, which FromBinaryOverride reads back.
 */
using System;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace PRIROLOR.Platform.Utility
{

    /// <summary>
    /// The value is typed only as object, so any object may be stored; only the binary form
    /// requires it to be serializable.
    /// </summary>
    [
    Serializable,
    ClassInterface(ClassInterfaceType.None),
    Guid("B32FE009-15AC-45b7-9288-AB90657FD607")
    ]
    internal class ParameterObject : Parameter, IParameterObject
    {
        #region parameter object specific constants

        /// <summary>Size in bytes, used for serialization.
        /// </summary>
        private static readonly int sizeLength = Marshal.SizeOf(ParameterUtil.typeInt32);

        /// <summary>Parameter object version.
        /// For future serialization / deserialization expansions.
        /// </summary>
        private const string versionObject = "1";

        #endregion

        /// <summary>
        /// The current value. It is read under a reader lock and written only by SetValue and the
        /// constructors. In the binary form, null stands for both an empty and an undefined value.
        /// </summary>
        private object val;

        #region IClonable

        /// <summary>
        /// Delegates to the copy constructor, so the clone holds the same val reference, not a copy
        /// of the object it points to.
        /// </summary>
        public override object Clone()
        {
            return new ParameterObject(this);
        }

        #endregion
      
        #region ISerializable

        /// <summary>
        /// Writes the base data first and then the value under "Value", which is the order and name
        /// the serialization constructor reads back. The reader lock is taken, and released in
        /// finally, only when this thread does not already hold the writer lock, so the release
        /// always matches an acquire.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            bool synchronizedEntered = false;
            if (this.synchronized) {
                // Only require a reader lock if we don't currently hold a lock:
                synchronizedEntered = this.readerWriterLock.IsWriterLockHeld;
                if (!synchronizedEntered) {
                    this.readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try {
                base.GetObjectData(info, context);
                info.AddValue("Value", val);
            }
            finally {
                if (this.synchronized && !synchronizedEntered) {
                    this.readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        #endregion

        #region IBKXmlSerializable
        /// <summary>
        /// Emits the base XML and then a typed "Value" element, mirrored by the BKXmlTextReader
        /// constructor. Locking follows the same rule as GetObjectData.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool synchronizedEntered = false;
            if (this.synchronized) {
                // Only require a reader lock if we don't currently hold a lock:
                synchronizedEntered = this.readerWriterLock.IsWriterLockHeld;
                if (!synchronizedEntered) {
                    this.readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try {
                base.BKXmlSerialize(xmlTextWriter);
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Value", val);
            }
            finally {
                if (this.synchronized && !synchronizedEntered) {
                    this.readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        #endregion

        #region object overrides

        /// <summary>
        /// Equality needs, in order: base equality, an IParameterObject on the other side, equal
        /// default values, equal undefined values and, unless this parameter is undefined, an equal
        /// value. object.Equals is used, so two nulls compare equal and boxed numbers compare by
        /// content.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool synchronizedEntered = false;
            if (this.synchronized) {
                // Only require a reader lock if we don't currently hold a lock:
                synchronizedEntered = this.readerWriterLock.IsWriterLockHeld;
                if (!synchronizedEntered) {
                    this.readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try {
                if (!base.Equals(obj)) {
                    return false;
                }
                IParameterObject p = obj as IParameterObject;
                if (p == null) {
                    return false;
                }
                // Test attributes:
                IParameter pp = p;
                if (!object.Equals(this.defaultValue, pp.DefaultValue)) {
                    return false;
                }
                if (!object.Equals(this.undefinedValue, pp.UndefinedValue)) {
                    return false;
                }
                // Test Values
                if (!this.undefined && !object.Equals(this.val, pp.Value)) {
                    return false;
                }
                // Equal
                return true;
            }
            finally {
                if (this.synchronized && !synchronizedEntered) {
                    this.readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        /// <summary>
        /// Uses the base hash alone; val and the default and undefined values do not affect it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IParameter

        #region accessors parameter specific

        /// <summary>
        /// Always 0 for this parameter type.
        /// </summary>
        public override int Rank
        {
            get {
                return 0;
            }
        }

        #endregion
 
        #region member functions specific for parameter object

        /// <summary>
        /// Runs the full write path in this order: disposed check, write lock, access check,
        /// validation when validating is on, lazy load of a setting, a no-change shortcut, and the
        /// cancellable before-change event. Then comes the assignment, which clears the defaulted
        /// and undefined state and updates the dirty flag of a setting. The access check requires
        /// both bits of ParameterAccess.ReadWrite to be set.
        /// </summary>
        public override void SetValue(object value)
        {
            if (this.disposed) this.ObjectDisposed("SetValue");
            bool synchronizedEntered = false;
            LockCookie synchronizationLockCookie = new LockCookie();
            if (this.synchronized) {
                synchronizedEntered = this.AcquireWriteLock(ref synchronizationLockCookie);
            }
            try {
                // Do we have access ?
                if ((this.access & ParameterAccess.ReadWrite) != ParameterAccess.ReadWrite) {
                    throw new System.InvalidOperationException("ParameterObject.Value - property cannot be changed");
                }
                // Do we need to validate ?
                if (this.validating && !this.Validate(value)) {
                    throw new System.ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value.ToString(), this.Name));
                }
                if(this.IsSetting && !this.settingIsLoaded) {
                    ((ISetting)this).Load();
                }

                // Do we actually need to change the value ?
                if (!this.alwaysUpdate && !this.undefined && this.val == value) {
                    // The shortcut compares with == on object, which is reference equality, so a
                    // freshly boxed number equal in content still counts as a change. It is
                    // skipped when alwaysUpdate is set or the parameter is undefined, so setting
                    // an undefined parameter always makes it defined.
                    return;
                }

                // Trigger before change event if validating:
                if (this.validating && this.OnBeforeChange(ParameterChange.Value, value)) {
                    // Returning here skips the after-change event below, as does every other early
                    // return or exception inside the try; only a completed assignment raises it.
                    return; // Change cancelled
                }

                // Change the value:
                this.val = value;
                this.defaulted = false;
                this.ClearUndefined();
                if(this.IsSetting) {
                    this.InternalUpdateIsDirty(false, value);
                }
            }
            finally {
                // SetValue releases its own lock before the after-change event fires. When called
                // through the Value setter, the setter's lock is released only after SetValue
                // returns, so the event then still runs inside that outer lock.
                if (this.synchronized) {
                    this.ReleaseWriteLock(synchronizedEntered, ref synchronizationLockCookie);
                }
            }

            // Trigger after change event:
            this.OnAfterChange(ParameterChange.Value, value);
        }

        #endregion
        #endregion

        #region IParameterObject

        #region IParameter

        #region accessors parameter specific

        public override object Value
        {
            get {
                // Returns val as is, even when the parameter is undefined; Text is the member that
                // substitutes undefinedValue.
                if (this.disposed) this.ObjectDisposed("Value");
                bool synchronizedEntered = false;
                if (this.synchronized) {
                    synchronizedEntered = this.AcquireReadLock();
                }
                try {
                    if(this.IsSetting && !this.settingIsLoaded) {
                        ((ISetting)this).Load();
                    }
                    return this.val;
                }
                finally {
                    if (this.synchronized) {
                        this.ReleaseReadLock(synchronizedEntered);
                    }
                }
            }
            set {
                if (this.disposed) this.ObjectDisposed("Value");
                bool synchronizedEntered = false;
                LockCookie synchronizationLockCookie = new LockCookie();
                if (this.synchronized) {
                    // Takes the write lock and then calls SetValue, which asks for it again. The
                    // whole write, including both change events, therefore runs inside this outer
                    // lock.
                    synchronizedEntered = this.AcquireWriteLock(ref synchronizationLockCookie); 
                }
                try {
                    this.SetValue(value);
                }
                finally {
                    if (this.synchronized) {
                        this.ReleaseWriteLock(synchronizedEntered, ref synchronizationLockCookie);
                    }
                }
            }
        }
        #endregion

        #region member functions parameter-specific

        /// <summary>
        /// An undefined parameter shows the value domain's text for undefinedValue, or an empty
        /// string when undefinedValue is null. Otherwise the value domain formats val. The setting
        /// is loaded first so the undefined flag and val reflect the loaded state.
        /// </summary>
        public override string Text()
        {
            if (this.disposed) this.ObjectDisposed("Text");
            bool synchronizedEntered = false;
            if (this.synchronized) {
                synchronizedEntered = this.AcquireReadLock();
            }
            try {
                if(this.IsSetting && !this.settingIsLoaded) {
                    ((ISetting)this).Load();
                }
                if (this.undefined) {
                    if(this.undefinedValue != null) {
                        return this.valueDomain.Text(this.undefinedValue);
                    } else {
                        return "";
                    }
                }
                return this.valueDomain.Text(this.val);
            }
            finally {
                if (this.synchronized) {
                    this.ReleaseReadLock(synchronizedEntered);
                }
            }
        }
        /// <summary>
        /// Accepts a value only if the value domain and the constraints (checked in Immediate mode)
        /// both accept it, each check being skipped when that member is null. With neither present,
        /// every value, null included, is valid. SetValue calls this while holding its write lock.
        /// </summary>
        public override bool Validate(object value)
        {
            if (this.disposed) this.ObjectDisposed("Validate");
            bool synchronizedEntered = false;
            if (this.synchronized) {
                synchronizedEntered = this.AcquireReadLock();
            }
            try {
                if (this.valueDomain != null && !this.valueDomain.Validate(value)) {
                    return false;
                }
                if (this.constraints != null && !this.constraints.Validate(ParameterConstraintMode.Immediate, this, value)) {
                    return false;
                }
                return true;
            }
            finally {
                if (this.synchronized) {
                    this.ReleaseReadLock(synchronizedEntered);
                }
            }
        }
        /// <summary>
        /// Produces a length-prefixed blob: sizeLength bytes holding the BinaryFormatter output
        /// length as an Int32, then the output itself. A null value yields only the prefix, holding
        /// -1, because Math.Max turns size -1 into no payload. For example, a value whose formatted
        /// form is 120 bytes gives an array of sizeLength + 120 bytes with 120 in the prefix.
        /// </summary>
        public override byte[] ToBinary()
        {
            if (this.disposed) this.ObjectDisposed("ToBinary");
            bool synchronizedEntered = false;
            if (this.synchronized) {
                synchronizedEntered = this.AcquireReadLock();
            }
            try {
                if(this.IsSetting && !this.settingIsLoaded) {
                    ((ISetting)this).Load();
                }
                // Checks the runtime type up front, so an unserializable value fails with a
                // message naming its type rather than a formatter error.
                if(val != null && !val.GetType().IsSerializable && !(val is ISerializable)) {
                    throw new InvalidOperationException(String.Format("ParameterObject.ToBinary - Cannot construct binary format for Object parameter - the value contained (type: '{0}') is not serializable", val.GetType().FullName));
                }
                MemoryStream memoryStream = null;
                byte[] bytes = null;
                try {
                    int size = -1;
                    byte[] blob = null;
                    if (val != null) {
                        IFormatter formatter = new BinaryFormatter();
                        memoryStream = new MemoryStream();
                        formatter.Serialize(memoryStream, val);
                        blob = memoryStream.ToArray();
                        size = blob.Length;
                    }
                    // Convert blob length to 32-bit integer: 
                    bytes = new byte[sizeLength + Math.Max(size, 0)];
                    // Copies sizeLength bytes of the Int32 in BitConverter's machine byte order;
                    // FromBinaryOverride reads them back with BitConverter.ToInt32.
                    Array.Copy(BitConverter.GetBytes(val != null ? size : -1), 0, bytes, 0, sizeLength);
                    // Put blob content on the array:
                    if (size > 0) {
                        unsafe {
                            // Pins the array at the first payload byte and copies the blob there;
                            // size > 0 guarantees that index exists.
                            fixed (byte* byteArrayPointer = &bytes[sizeLength]) {
                                System.Runtime.InteropServices.Marshal.Copy(blob, 0, new IntPtr(byteArrayPointer), size);
                            }
                        }
                    }
                }
                catch (Exception exception) {
                    bytes = null;
                    // Any formatter or copy failure surfaces as an InvalidOperationException with
                    // the original as the inner exception. The MemoryStream is closed either way
                    // by the finally below.
                    throw new InvalidOperationException("ParameterObject.ToBinary - Could not serialize current parameter object value", exception);
                }
                finally {
                    if (memoryStream != null) {
                        memoryStream.Close();
                        memoryStream = null;
                    }
                }
                return bytes;
            }
            finally {
                if (this.synchronized) {
                    this.ReleaseReadLock(synchronizedEntered);
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region public constructor

        /// <summary>Default constructor for the ParameterObject class.
        /// </summary>
        public ParameterObject()
            : base()
        {
        }
        /// <summary>Initalizes a new instance of the ParameterObject class.
        /// </summary>
        public ParameterObject(string name, IValueDomain valueDomain)
            : this(name, valueDomain, null)
        {
        }
        /// <summary>Initalizes a new instance of the ParameterObject class.
        /// </summary>
        public ParameterObject(string name, IValueDomain valueDomain, object defaultValue)
            : base(name, valueDomain)
        {
            // Sets both the DefaultValue property and val, so a new parameter starts out holding
            // its default. The two-argument constructor passes null.
            this.DefaultValue = defaultValue;
            this.val = defaultValue;
        }
        public ParameterObject(ParameterObject par)
            : base(par)
        {
            // Copy Values:
            this.val = par.val;
            // After copying the val reference, a setting recomputes its dirty state from the
            // copied undefined flag and value.
            if(this.IsSetting) {
                this.InternalUpdateIsDirty(this.undefined, this.val);
            }
        }

        #endregion

        #region ISerializable Constructor
        public ParameterObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the "Value" entry written by GetObjectData, after the base constructor has
            // consumed the base entries.
            this.val = info.GetValue("Value", typeof(object));
        }
        #endregion

        #region IBKXmlSerializable
        public ParameterObject(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Reads the typed "Value" element that BKXmlSerialize writes right after the base XML,
            // which the base constructor has already consumed.
            this.val = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Value");
        }
        #endregion

        #region to & from binary

        #region from binary

        /// <summary>
        /// Reads the format ToBinary writes, starting at offset and advancing offset past
        /// everything consumed so the caller can read the next field. A length of 0 or below sets
        /// null. A positive length needs that many bytes after the prefix, which are deserialized
        /// with BinaryFormatter. Every outcome goes through SetValue, so access checks, validation
        /// and change events apply. For example, offset 10 with prefix 120 reads the payload from
        /// 10 + sizeLength and leaves offset at 10 + sizeLength + 120.
        /// </summary>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            unsafe {
                if (array.Length < offset + sizeLength) {
                    throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterBoolean.FromBinaryOverride", sizeLength, offset);
                }
                Int32 length = BitConverter.ToInt32(array, offset);
                offset += sizeLength;
                if(length == 0) {
                    // Blank (Empty):
                    this.SetValue(null);
                }
                else if(length > 0) {
                    // Checked before copying, so a truncated array fails with an argument error
                    // rather than an out-of-range copy.
                    if (array.Length - offset < length) {
                        throw ErrorUtility.Argument("array", "{0} - 'array' argument must at least be of length {1} from offset: {2}", "ParameterObject.FromBinaryOverride", length, offset);
                    }
                    // Copy buffer into byte array:
                    byte[] newArray = new byte[length];
                    fixed(byte* byteArrayPointer = &array[offset]) {
                        System.Runtime.InteropServices.Marshal.Copy(new IntPtr(byteArrayPointer), newArray, 0, length);
                    }
                    offset += length;
                    // Construct the object from binary stream: (Use the binary formatter for object serialization, deserialization)
                    MemoryStream memoryStream = null;
                    {
                        IFormatter formatter = new BinaryFormatter();
                        memoryStream = new MemoryStream(newArray);
                        try {
                            // Deserialization errors and errors thrown by SetValue, such as a
                            // refused access or a failed validation, are both wrapped as
                            // InvalidOperationException.
                            this.SetValue(formatter.Deserialize(memoryStream));
                        }
                        catch(Exception exception) {
                            array = null;
                            throw new InvalidOperationException("ParameterObject.FromBinary - Could not de-serialize parameter object value", exception);
                        }
                        finally {
                            if(memoryStream != null) {
                                memoryStream.Close();
                                memoryStream = null;
                            }
                        }
                    }
                }
                else {
                    // Undefined:
                    this.SetValue(null);
                }
            }
        }
        #endregion from binary

        /// <summary>
        /// Checks the current state: an undefined parameter always passes, otherwise val goes
        /// through the same domain and constraint checks as Validate(object).
        /// </summary>
        protected override bool Validate()
        {
            if(this.IsSetting && !this.settingIsLoaded) {
                ((ISetting)this).Load();
            }
            if(this.undefined) {
                return true;
            }
            return this.Validate(val);
        }
        #endregion
    }
}
