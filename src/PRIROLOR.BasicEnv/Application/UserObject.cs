/*
 * Defines two settings holders that can each be saved in two formats: the .NET ISerializable
 * format and an XML format through IBKXmlSerializable. Each class writes a Version string first
 * and then its fields, and its matching constructor reads the Version back before anything else.
 * That constructor throws SerializationException unless the Version equals the class's version
 * constant, then reads the fields in the order they were written. UserObject saves only some of
 * its fields, and saves its nested SpecificUserObject only when that object supports the same
 * format.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.BasicEnv.Application
{
    [Serializable]
    public class UserObject : ISerializable, IBKXmlSerializable
    {
        #region Serialization

        /// <summary>
        /// Both reading constructors accept only data whose Version string equals this value; data
        /// carrying any other value is rejected with an exception.
        /// </summary>
        protected const string version = "1";

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            // Enums are stored as their int values and cast back on read, so renumbering
            // EParameterGroup or EDisplayType members changes how existing data is read.
            info.AddValue("ParameterGroup", (int)ParameterGroup);
            info.AddValue("DisplayType", (int)DisplayType);
            info.AddValue("CursorParameter", CursorParameter);
            info.AddValue("BroadBandParameterAC", BroadBandParameterAC);
            info.AddValue("BroadBandParameterCZ", BroadBandParameterCZ);
            // A nested object without ISerializable is replaced by null, but the key is still
            // written, so GetValue in the reading constructor finds it instead of throwing for a
            // missing entry.
            if (SpecificUserObject is ISerializable)
            {
                info.AddValue("SpecificUserObject", SpecificUserObject);
            }
            else
            {
                info.AddValue("SpecificUserObject", null);
            }
        }

        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ParameterGroup", (int)ParameterGroup);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DisplayType", (int)DisplayType);
            // These strings may be null, so the WithNull writers are used; the reading constructor
            // pairs them with ReadElementStringWithNull.
            BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "CursorParameter", CursorParameter);
            BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "BroadBandParameterAC", BroadBandParameterAC);
            BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "BroadBandParameterCZ", BroadBandParameterCZ);
            if (SpecificUserObject is IBKXmlSerializable)
            {
                // Written with its type so that ReadElementWithType can rebuild it without the
                // caller naming a type; non-IBKXmlSerializable objects are written as null.
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "SpecificUserObject", SpecificUserObject);
            }
            else
            {
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "SpecificUserObject", null);
            }
        }

        /// <summary>
        /// Defaults apply only to new objects; ParameterGroup, DisplayType and the three strings
        /// are left at their CLR defaults.
        /// </summary>
        public UserObject()
        {
            ParameterType = 0;
            DigitsAfterDecimal = 1;
            ResultParameter = null;
            GroupParameter = null;
            MeasurementOutput = null;
            SpecificUserObject = null;
            IsTriggerCheckRequired = false;
            IsInternalFlagRequired = false;
            IsExternalFlagRequired = false;
            IsCalibrationSensitivity = false;
            AffixDDNotRequired = false;
        }
        /// <summary>
        /// .NET serialization constructor
        /// </summary>
        public UserObject(SerializationInfo info, StreamingContext context)
        {
            // The parameterless constructor does not run on this path, so unsaved fields such as
            // DigitsAfterDecimal, ParameterType and the flags keep CLR defaults, for example
            // DigitsAfterDecimal is 0 here rather than 1.
            string ver = info.GetString("Version");
            if (ver == version)
            {
                this.ParameterGroup = (EParameterGroup)info.GetInt32("ParameterGroup");
                this.DisplayType = (EDisplayType)info.GetInt32("DisplayType");
                this.CursorParameter = info.GetString("CursorParameter");
                this.BroadBandParameterAC = info.GetString("BroadBandParameterAC");
                this.BroadBandParameterCZ = info.GetString("BroadBandParameterCZ");
                // Asking for typeof(object) returns whatever type was stored, including null.
                this.SpecificUserObject = info.GetValue("SpecificUserObject", typeof(object));
                // ResultParameter is never saved, so it always starts out null after reading.
                this.ResultParameter = null;
            }
            else
            {
                // The version is read a second time only to build the error text.
                throw new SerializationException(String.Format("Cannot .NET de-serialize 'UserObject' object - expected version: {0}, serialized data has version: {1}", version, info.GetString("Version")));
            }
        }

        public UserObject(BKXmlTextReader xmlReader)
        {
            // On a mismatch the constructor throws after reading only the Version element.
            string ver = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            if (ver == version)
            {
                this.ParameterGroup = (EParameterGroup)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "ParameterGroup");
                this.DisplayType = (EDisplayType)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "DisplayType");
                CursorParameter = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "CursorParameter");
                BroadBandParameterAC = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "BroadBandParameterAC");
                BroadBandParameterCZ = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "BroadBandParameterCZ");
                SpecificUserObject = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "SpecificUserObject");
                this.ResultParameter = null;
            }
            else
            {
                throw new SerializationException(String.Format("Cannot IBKXmlSerializable de-serialize 'UserObject' object - expected version: {0}, serialized data has version: {1}", version, ver));
            }
        }
        #endregion

        /// <summary>
        /// Only ParameterGroup, DisplayType, the three strings and SpecificUserObject are
        /// persisted; the remaining fields live only in memory.
        /// </summary>
        public EParameterGroup ParameterGroup;
        public int ParameterType;
        public EDisplayType DisplayType;
        public String CursorParameter;
        public String BroadBandParameterAC;
        public String BroadBandParameterCZ;
        /// <summary>
        /// Reset to null by both reading constructors.
        /// </summary>
        public IParameter ResultParameter;
        public IParameterArray GroupParameter;
        public object MeasurementOutput;
        public object SpecificUserObject;
        /// <summary>
        /// Set to 1 only by the parameterless constructor.
        /// </summary>
        public int DigitsAfterDecimal;
        public bool IsTriggerCheckRequired;
        public bool IsInternalFlagRequired;
        public bool IsExternalFlagRequired;
        public bool IsCalibrationSensitivity;
        public bool AffixDDNotRequired;
    }
    /// <summary>
    /// Holds a Precision and a Step value and persists them with the same version check as
    /// UserObject.
    /// </summary>
    [Serializable]
    public class NumberUserObject : ISerializable, IBKXmlSerializable
    {
        #region Serialization

        protected const string version = "1";

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            // Stored as float; the reading constructor uses GetSingle to match that type.
            info.AddValue("Precision", Precision);
            info.AddValue("Step", Step);
        }

        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Precision", Precision);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Step", Step);
        }

        /// <summary>
        /// Precision and Step remain 0 until they are assigned.
        /// </summary>
        public NumberUserObject()
        {
        }
        /// <summary>
        /// .NET serialization constructor
        /// </summary>
        public NumberUserObject(SerializationInfo info, StreamingContext context)
        {
            string ver = info.GetString("Version");
            if (ver == version)
            {
                this.Precision = info.GetSingle("Precision");
                this.Step = info.GetSingle("Step");
            }
            else
            {
                // The version is read a second time only to build the error text.
                throw new SerializationException(String.Format("Cannot .NET de-serialize 'NumberUserObject' object - expected version: {0}, serialized data has version: {1}", version, info.GetString("Version")));
            }
        }

        public NumberUserObject(BKXmlTextReader xmlReader)
        {
            string ver = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            if (ver == version)
            {
                // Fields are read in the order BKXmlSerialize writes them: Precision, then Step.
                this.Precision = BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Precision");
                this.Step = BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Step");
            }
            else
            {
                throw new SerializationException(String.Format("Cannot IBKXmlSerializable de-serialize 'NumberUserObject' object - expected version: {0}, serialized data has version: {1}", version, ver));
            }
        }
        #endregion

        public float Precision;
        public float Step;
    }
}
