/*
 * Implements a value format for string parameters that offers one named format, "CT", which
 * renders the current clock time rather than the supplied value. Format uses the value, cast to
 * string, as the DateTime pattern and applies the current thread's culture, while input parsing is
 * refused. Both .NET serialization and the XML writer write the version, data type and name in
 * that order. The matching constructors read them back in the same order, reject any other version
 * and then run Initialize to validate the type and rebuild the named-format list, which is never
 * stored.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Globalization;
using System.Threading;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
   public class DateTimeValueFormat : IValueFormat, ISerializable, IBKXmlSerializable
   {
      #region Constants

      /// <summary>
      /// Both deserializing constructors compare this for exact string equality, so data written
      /// with any other value is refused.
      /// </summary>
      protected const string version = "1";

      #endregion  // class constants

      #region Data

      private ParameterDataType dataType;
      private INamedFormatCollection namedFormats;
      private string name;
      private object parent;

      #endregion  // data


      #region ISerializable implementation and .NET deserialization constructor

      /// <summary>
      /// Parent and the named-format collection are not written; after deserialization Parent is
      /// null and Initialize rebuilds the collection.
      /// </summary>
      public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("Version", version);
         info.AddValue("DataType", (int)dataType);
         info.AddValue("Name", name);
      }

      #endregion // ISerializable implementation


      #region IBKXmlSerializable implementation

      public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DataType", (int)dataType);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Name", name);
      }

      #endregion  // IBKXmlSerializable implementation

      #region IValueFormat implementation

      #region IPropertyInfo implementation

      public virtual string Name
      {
         get
         {
            return name;
         }
         set
         {
            // Only this setter enforces a non-empty name; the constructors assign the field
            // directly, so the (dataType) constructor leaves it null.
            if ((value == null) || (value.Length == 0))
               throw new ArgumentException("DateTimeValueFormat.Name - The name of the must not be 'null' or blank");
            name = value;
         }
      }

      #endregion  // IPropertyInfo implementation


      #region Class properties

      public virtual INamedFormatCollection NamedFormats
      {
         get
         {
            return namedFormats;
         }
      }

      public virtual object Parent
      {
         get
         {
            return parent;
         }
         set
         {
            parent = value;
         }
      }

      #endregion  // class properties


      #region Class methods

      public virtual object FormatInput(string text, string fmt, ParameterAdjust adjust, out string formattedText, out string formattedValue)
      {
         throw new NotSupportedException("DateTimeValueFormat.FormatInput - method is not supported");
      }

      public virtual string Format(object value, string fmt)
      {
         switch (fmt)
         {
            case "CT":
               // The value argument is the pattern, not the date: with value "HH:mm" at 14:05 this
               // returns "14:05", and a non-string value raises InvalidCastException.
               return System.DateTime.Now.ToString((string)value, Thread.CurrentThread.CurrentCulture);
            default:
               // A null fmt also lands here, because no case matches null.
               throw new ArgumentException(string.Format("DateTimeValueFormat.Format - specified format: '{0}' is not supported", fmt));
         }
      }

      public virtual bool SupportsFormatString(string fmt)
      {
         // The match is case-sensitive, so "ct" is rejected, and a null fmt compares unequal and
         // returns false.
         return string.Compare(fmt, "CT", false, CultureInfo.InvariantCulture) == 0;
      }

      #endregion  // class methods

      #endregion  // IValueFormat implementation

      #region Constructors

      public DateTimeValueFormat(ParameterDataType dataType)
      {
         Initialize(dataType);
      }

      #region .NET deserialization constructor

      public DateTimeValueFormat(SerializationInfo info, StreamingContext context)
      {
         if (info.GetString("Version") == version)
         {
            // The data type is assigned here and then rechecked in Initialize, so a stored type
            // other than String makes Initialize throw ArgumentException.
            dataType = (ParameterDataType)info.GetInt32("DataType");
            name = info.GetString("Name");
            Initialize(dataType);
         }
         else
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
                string.Format("DateTimeValueFormat constructor - Cannot .NET de-serialize 'DateTimeValueFormat' object - expected version: {0}, serialized data has version: {1}",
                version, info.GetString("Version")));
      }

      #endregion  // .NET deserialization constructor

      #region IBKXmlSerializable deserialization constructor

      public DateTimeValueFormat(BKXmlTextReader xmlReader)
      {
         // Elements are read one after another, so they must appear in the written order Version,
         // DataType, Name.
         string vers = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
         if (vers == version)
         {
            dataType = (ParameterDataType)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "DataType");
            name = BKXmlSerializationUtil.ReadElementString(xmlReader, "Name");
            Initialize(dataType);
         }
         else
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
                string.Format("DateTimeValueFormat constructor - Cannot IBKXmlSerializable de-serialize 'DateTimeValueFormat' object - expected version: {0}, serialized data has version: {1}",
                version, vers));
      }

      #endregion  // IBKXmlSerializable desrialization constructor


      #region Private helper methods

      private void Initialize(ParameterDataType dataType)
      {
         // Enforces the one data type this format handles before any state is touched.
         if (dataType != ParameterDataType.String)
            throw new ArgumentException("DateTimeValueFormat.Initialize - the datatype must be 'String'");

         this.dataType = dataType;

         namedFormats = new NamedFormatCollection();
         // Registers the format under the name "CT" with this instance as owner, matching the one
         // case Format accepts.
         namedFormats.Add(new NamedFormat("CT", "CT", this));
      }

      #endregion  // private helper methods
      #endregion  // constructors
   }
}
