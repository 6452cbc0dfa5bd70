/*
 * Defines the abstract base for one element of a value domain. It holds a name, an owning
 * IValueDomain, a continuous flag, a size and a localization switch, and leaves text/value
 * conversion and validation to subclasses. An instance is built directly, by copying, or by
 * reading back the versioned data written by GetObjectData (.NET serialization) or BKXmlSerialize
 * (XML). Setting ValueDomain also copies the domain's EnableLocalization flag, so the order in
 * which a constructor assigns properties decides which flag wins. The typed Validate overloads box
 * their argument and pass it to the abstract object overloads, while Exist, Find and Localize have
 * fixed defaults for subclasses to override.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Xml;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Utility
{

    /// <summary>
    /// Abstract, so only subclasses are ever created; the public constructors here run only through
    /// a subclass's base call.
    /// </summary>
    [Serializable, Guid("330BC419-BAFF-47fb-99B6-D72F4E6DF99C"), ClassInterface(ClassInterfaceType.None), ProgId("BKPlatform.ValueDomainElement")]
    public abstract class ValueDomainElement : IValueDomainElement, ISerializable, IBKXmlSerializable, ILocalizable
    {
        #region Trace switches

        /// <summary>
        /// Static and protected, so one switch instance is shared by every subclass and instance.
        /// </summary>
        protected static TraceSwitch parameterLocalizeTrace = new TraceSwitch("ParameterLocalize", "Parameter localization");

        #endregion

        #region Constructors

        // Restrict the use of the empty constructor to derived classes! This is done because ValueDomain instances must not
        // exist without a IValueDomain.

        protected ValueDomainElement()
        {
            // Blank name, size -1 and no domain mark an element that has no values yet; the fields
            // are written directly because the Name and ValueDomain setters reject these values.
            name = "";
            size = -1;
            valueDomain = null;
            continuous = false;
            EnableLocalization = true;
        }

        /// <summary>
        /// Chains to the default constructor first and then assigns through the properties. A null
        /// or empty name or a null domain therefore throws, and EnableLocalization ends up as
        /// valueDomain.EnableLocalization rather than the default true.
        /// </summary>
        public ValueDomainElement(IValueDomain valueDomain, string name, bool continuous) : this()
        {
            Name = name;
            ValueDomain = valueDomain;
            Continuous = continuous;
        }

        /// <summary>
        /// The domain reference is shared with the source element, not copied.
        /// </summary>
        protected ValueDomainElement(ValueDomainElement element)
        {
            name = element.Name;
            ValueDomain = element.ValueDomain;
            Continuous = element.Continuous;
            // Must come after ValueDomain is assigned: the ValueDomain setter overwrites
            // EnableLocalization with the domain's flag, and this line restores the source
            // element's own setting.
            EnableLocalization = element.EnableLocalization;
            size = element.Size;
        }

        /// <summary>
        /// Reads the entries written by GetObjectData. Version arrives as a string and is parsed,
        /// so non-numeric data throws from int.Parse. This constructor does not chain to this(), so
        /// version 1 data, which has no EnableLocalization entry, leaves that property false
        /// instead of the default true. Example: a stream with Version "1" restores name, domain,
        /// continuous and size, with EnableLocalization false.
        /// </summary>
        public ValueDomainElement(SerializationInfo info, StreamingContext context)
        {
            int version = int.Parse(info.GetString("Version"));
            if (version >= 1)
            {
                name = info.GetString("Name");
                valueDomain = (IValueDomain)info.GetValue("ValueDomain", typeof(IValueDomain));
                continuous = info.GetBoolean("Continuous");
                size = info.GetInt32("Size");
            }
            if (version >= 2)
            {
                EnableLocalization = info.GetBoolean("EnableLocalization");
            }
            // Checked last, so for version 0 or a negative version nothing has been read when the
            // exception is thrown.
            if (version < 1)
            {
                throw new SerializationException(String.Format("Cannot .NET de-serialize 'ValueDomainElement' object - expected version: {0}, serialized data has version: {1}", ValueDomainElement.version, version));
            }
        }

        /// <summary>
        /// Reads the XML elements written by BKXmlSerialize, in the same order. The XML form
        /// carries no ValueDomain, so valueDomain stays null here. With version 1 data,
        /// EnableLocalization stays false.
        /// </summary>
        public ValueDomainElement(BKXmlTextReader xmlReader)
        {
            string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            int x = int.Parse(version);
            if (x >= 1)
            {
                name = BKXmlSerializationUtil.ReadElementString(xmlReader, "Name");
                continuous = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Continuous");
                size = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Size");
            }
            if (x >= 2)
            {
                EnableLocalization = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "EnableLocalization");
            }

            if (x < 1)
            {
                throw new SerializationException(string.Format("Cannot IBKXmlSerializable de-serialize 'ValueDomainElement' object - expected version: {0}, serialized data has version: {1}", ValueDomainElement.version, version));
            }
        }

        #endregion

        #region Clone, GetObjectData, BKXmlSerialize, Localize etc. 

        /// <summary>
        /// Subclasses that support copying must override this; the base throws
        /// NotSupportedException naming the runtime type.
        /// </summary>
        public virtual object Clone()
        {
            throw new NotSupportedException("Clone not implemented for class: " + GetType().FullName);
        }

        /// <summary>
        /// Writes every field, including the version constant "2", under the keys the serialization
        /// constructor reads back.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Name", name);
            info.AddValue("ValueDomain", valueDomain);
            info.AddValue("Continuous", continuous);
            info.AddValue("Size", size);
            info.AddValue("EnableLocalization", EnableLocalization);
        }

        /// <summary>
        /// Unlike GetObjectData, this writes no ValueDomain entry, which matches the XML
        /// constructor reading none.
        /// </summary>
        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Name", name);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Continuous", continuous);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Size", size);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "EnableLocalization", EnableLocalization);
        }

        #region ILocalizable Members

        /// <summary>
        /// The base implementation does no localization and always reports success.
        /// </summary>
        public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            return true;
        }

        #endregion

        #endregion

        #region Equals, GetHashCode

        /// <summary>
        /// Two elements are equal only when they have the same runtime type, name and continuous
        /// flag; domain, size and EnableLocalization are ignored. Example: two instances of one
        /// subclass, both named "A" and both continuous, are equal even when they belong to
        /// different domains.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            ValueDomainElement element = (ValueDomainElement)obj;
            if (name != element.name)
            {
                return false;
            }
            if (continuous != element.continuous)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields Equals compares, so equal elements get equal hashes; a null
            // name contributes 0.
            return (name == null ? 0 : name.GetHashCode()) ^ continuous.GetHashCode();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Written by both serializers. The readers accept any version of 1 or higher and read
        /// EnableLocalization only from version 2 upward.
        /// </summary>
        protected const string version = "2";
        [CLSCompliant(false)]
        protected string name;
        [CLSCompliant(false)]
        protected IValueDomain valueDomain;
        [CLSCompliant(false)]
        protected bool continuous;
        /// <summary>
        /// This class has no setter for size, so it changes only in the constructors or in subclass
        /// code; the default constructor sets -1.
        /// </summary>
        [CLSCompliant(false)]
        protected int size;

        public virtual bool EnableLocalization
        {
            get;
            set;
        }

        /// <summary>
        /// Both null and empty names throw ArgumentNullException; whitespace-only names are
        /// accepted.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Name", "The Name of the IValueDomainElement must not be 'null' or blank");
                }
                if (value.Length == 0)
                {
                    throw new ArgumentNullException("Name", "The Name of the IValueDomainElement must not be 'null' or blank");
                }

                name = value;
            }
        }

        public virtual IValueDomain ValueDomain
        {
            get { return valueDomain; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("ValueDomainElement.ValueDomain cannot be 'null'");
                }
                valueDomain = value;
                // Every assignment of a domain resets EnableLocalization to the domain's flag,
                // discarding any value set earlier on this element.
                EnableLocalization = valueDomain.EnableLocalization;
            }
        }

        public virtual bool Continuous
        {
            get { return continuous; }
            set { continuous = value; }
        }

        public virtual IValueDomainListCollection List
        {
            get
            {
                // The base throws on every access; only subclasses that override List return a
                // collection.
                throw new NotSupportedException("List not implemented for class: " + GetType().FullName);
            }
        }

        public virtual int Size
        {
            get
            {
                return size;
            }
        }

        #endregion

        #region Virtual methods

        // The standard implementations of Exist(), Find() and Validate() does nothing depending on semantics. This means that
        // subclasses can mask these, so that any subclass value domain working with singular domains will always succeed. This makes
        // definitions allowing a domain ONLY consisting of a fixed size value. And to make sure that any object parameters can be constructed
        // even when NamedValues is empty.

        /// <summary>
        /// Tests if a value exists in the element
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <returns><c>true</c> if the value exists in the element, otherwise <c>false</c></returns>
        /// <remarks>If a value implementer wishes to always return true when the elements
        /// contains no value or can contain any value, it can override this method to always return 
        /// <c>true</c>. If the class already override <see cref="ValueDomainElement.Validate(object)"/>
        /// simply call that method from here and return <c>true</c> if it returns <c>true</c>
        /// and <c>false</c> otherwise.</remarks>
        public virtual bool Exist(object value)
        {
            return false;
        }

        public virtual bool Exist(string text)
        {
            return false;
        }

        /// <summary>
        /// The base Find returns null for every input. The overload taking a ParameterAdjust falls
        /// back to this one, so overriding this also changes that overload's result.
        /// </summary>
        public virtual object Find(object value)
        {
            return null;
        }

        public virtual object Find(object value, ParameterAdjust adjust)
        {
            // Default implementation: Just call Find(value). ParameterAdjust can be ignored if we do not have a numeric
            // ValueDomain. NamedValues and *WithNamedValues does not support a ParameterAdjust and will inherit this
            // default implementation.
            return Find(value);
        }


        public virtual object Find(string text)
        {
            return null;
        }

        public virtual void SetupElement()
        {
        }

        /// <summary>
        /// Each typed Validate overload boxes its argument and calls the matching abstract object
        /// overload, so a subclass covers every type by implementing Validate(object) and
        /// Validate(object, out string).
        /// </summary>
        public virtual bool Validate(bool value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(bool value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(short value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(short value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(int value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(int value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(long value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(long value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(float value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(float value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(double value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(double value, out string message)
        {
            return Validate((object)value, out message);
        }

        public virtual bool Validate(string value)
        {
            return Validate((object)value);
        }

        public virtual bool Validate(string value, out string message)
        {
            return Validate((object)value, out message);
        }

        /// <summary>
        /// Text and Value convert between a value and its string form; subclasses must supply both.
        /// </summary>
        public abstract string Text(object value);
        public abstract object Value(string text);
        public abstract bool Validate(object value);
        public abstract bool Validate(object value, out string message);

        #endregion
        #region Helper methods

        protected virtual bool IsObjectInitialised()
        {
            // True only when a domain is set, its DataType is not ParameterDataType.None and its
            // Type is not null. A missing domain short-circuits before either property is read.
            return !(valueDomain == null || valueDomain.DataType == ParameterDataType.None || valueDomain.Type == null);
        }

        #endregion
    }
}
