using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;

using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Helper version of XmlSerializer that allows serialization and deserialization 
    /// of objects that implement IBKXmlSerializable, as well as other "non-existent" types
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
	[Description("Helper class for implementing serialization using IBKXmlSerializable")]
    [Guid("2174FB6E-54CA-4fb1-8D7F-FB5E116453A9")]
    [ProgId("BKPlatform.BKXmlSerializationUtil")]
    public class BKXmlSerializationUtil
    {
        /// <summary>
		/// Helper to format <see langword="int"/> or <see langword="double"/> entities
		/// for de-serialization.
		/// </summary>
		public static readonly NumberFormatInfo invariantNumberFormat = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Helper reference to the Type object for BKXmlTextReader
        /// </summary>
        public static readonly Type typeBKXmlTextReader = typeof(BKXmlTextReader);

        /// <summary>
        /// Helper reference to the Type object for IBKXmlSerializable
        /// </summary>
        public static readonly Type typeIBKXmlSerializable = typeof(IBKXmlSerializable);

        /// <summary>
        /// Helper reference to the Type object for System.Object
        /// </summary>
        public static readonly Type typeObject = typeof(object);

        /// <summary>
        /// Helper reference to the Type object for System.Boolean
        /// </summary>
        public static readonly Type typeBoolean = typeof(bool);

        /// <summary>
        /// Helper reference to the Type object for System.Byte
        /// </summary>
        public static readonly Type typeByte = typeof(byte);

        /// <summary>
        /// Helper reference to the Type object for System.Char
        /// </summary>
        public static readonly Type typeChar = typeof(char);

        /// <summary>
        /// Helper reference to the Type object for System.Int16
        /// </summary>
        public static readonly Type typeInt16 = typeof(short);

        /// <summary>
        /// Helper reference to the Type object for System.UInt16
        /// </summary>
        public static readonly Type typeUInt16 = typeof(ushort);

        /// <summary>
        /// Helper reference to the Type object for System.Int32
        /// </summary>
        public static readonly Type typeInt32 = typeof(int);

        /// <summary>
        /// Helper reference to the Type object for System.UInt32
        /// </summary>
        public static readonly Type typeUInt32 = typeof(uint);

        /// <summary>
        /// Helper reference to the Type object for System.Int64
        /// </summary>
        public static readonly Type typeInt64 = typeof(long);

        /// <summary>
        /// Helper reference to the Type object for System.UInt64
        /// </summary>
        public static readonly Type typeUInt64 = typeof(ulong);

        /// <summary>
        /// Helper reference to the Type object for System.Single
        /// </summary>
        public static readonly Type typeSingle = typeof(float);

        /// <summary>
        /// Helper reference to the Type object for System.Double
        /// </summary>
        public static readonly Type typeDouble = typeof(double);

        /// <summary>
        /// Helper reference to the Type object for System.String
        /// </summary>
        public static readonly Type typeString = typeof(string);

        /// <summary>
        /// Helper reference to the Type object for System.Decimal
        /// </summary>
        public static readonly Type typeDecimal = typeof(decimal);

        /// <summary>
        /// Helper reference to the Type object for System.DateTime
        /// </summary>
        public static readonly Type typeDateTime = typeof(System.DateTime);

        /// <summary>
        /// Helper reference to the Type object for System.TimeSpan
        /// </summary>
        public static readonly Type typeTimeSpan = typeof(System.TimeSpan);

        /// <summary>
        /// Helper reference to the Type object for System.Globalization.CultureInfo
        /// </summary>
        public static readonly Type typeCultureInfo = typeof(System.Globalization.CultureInfo);

        /// <summary>
        /// Helper reference to the Type object for System.Type
        /// </summary>
        public static readonly Type typeType = typeof(System.Type);

        /// <summary>
        /// Helper reference to the Type object for System.Boolean vector
        /// </summary>
        public static readonly Type typeVectorBoolean = typeof(bool[]);

        /// <summary>
        /// Helper reference to the Type object for System.Int16 vector
        /// </summary>
        public static readonly Type typeVectorInt16 = typeof(short[]);

        /// <summary>
        /// Helper reference to the Type object for System.Int32 vector
        /// </summary>
        public static readonly Type typeVectorInt32 = typeof(int[]);

        /// <summary>
        /// Helper reference to the Type object for System.Int64 vector
        /// </summary>
        public static readonly Type typeVectorInt64 = typeof(long[]);

        /// <summary>
        /// Helper reference to the Type object for System.String vector
        /// </summary>
        public static readonly Type typeVectorString = typeof(string[]);

        /// <summary>
        /// Helper type that specifies serialization type information.
        /// </summary>
        private class SerializationTypeInfo
        {
            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>The type.</value>
            public Type Type { get; set; }

            /// <summary>
            /// Gets or sets the name of the element type.
            /// </summary>
            /// <value>The name of the element type.</value>
            public string TypeName { get; set; }

            /// <summary>
            /// Gets or sets the serialize method.
            /// </summary>
            /// <value>The serialize method.</value>
            public BKXmlSerializeTypeDelegate Serialize { get; set; }

            /// <summary>
            /// Gets or sets the deserialize method.
            /// </summary>
            /// <value>The deserialize method.</value>
            public BKXmlDeserializeTypeDelegate Deserialize { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SerializationTypeInfo"/> class.
            /// </summary>
            /// <param name="typeName">Name of the type.</param>
            /// <param name="type">The type.</param>
            /// <param name="serialize">The serialize method.</param>
            /// <param name="deserialize">The deserialize method.</param>
            public SerializationTypeInfo(string typeName, Type type, BKXmlSerializeTypeDelegate serialize, BKXmlDeserializeTypeDelegate deserialize)
            {
                if (String.IsNullOrEmpty(typeName))
                {
                    throw ErrorUtility.NullBlankString("typeName", "SerializationTypeInfo constructor");
                }

                if (type == null)
                {
                    throw ErrorUtility.NullArgument("type", "SerializationTypeInfo constructor");
                }

                if (serialize == null)
                {
                    throw ErrorUtility.NullArgument("serialize", "SerializationTypeInfo constructor");
                }

                if (deserialize == null)
                {
                    throw ErrorUtility.NullArgument("deserialize", "SerializationTypeInfo constructor");
                }

                this.TypeName = typeName;
                this.Type = type;
                this.Serialize = serialize;
                this.Deserialize = deserialize;
            }
        }

        /// <summary>
        /// The logger instance for this class
        /// </summary>
        private static Logger m_logger = Logger.Create(typeof(BKXmlSerializationUtil));

        /// <summary>
        /// Map to hold the registered types
        /// </summary>
        private static Dictionary<Type, SerializationTypeInfo> m_registeredTypes = new Dictionary<Type, SerializationTypeInfo>();

        /// <summary>
        /// Map to hold the registered types mappings
        /// </summary>
        private static Dictionary<Type, Type> m_registeredTypeMappings = new Dictionary<Type, Type>();

        /// <summary>
        /// Map to hold the registered type names mapping to their implementation types
        /// </summary>
        private static Dictionary<string, Type> m_typeName2Type = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Register a type for type name for serialization/de-serialization
        /// </summary>
        /// <param name="typeName">The type name to be used during serialization/de-serialization.</param>
        /// <param name="type">The type being registered.</param>
        /// <param name="serialize">Method to serialize an instance of this type</param>
        /// <param name="deserialize">Method to de-serialize an instance of the type</param>
        public static void RegisterType(string typeName, Type type, BKXmlSerializeTypeDelegate serialize, BKXmlDeserializeTypeDelegate deserialize)
        {
            if (String.IsNullOrEmpty(typeName))
            {
                throw ErrorUtility.NullBlankString("typeName", "BKXmlSerializationUtil.RegisterType");
            }

            if (type == null)
            {
                throw ErrorUtility.NullArgument("type", "BKXmlSerializationUtil.RegisterType");
            }

            if (serialize == null)
            {
                throw ErrorUtility.NullArgument("serialize", "BKXmlSerializationUtil.RegisterType");
            }

            if (deserialize == null)
            {
                throw ErrorUtility.NullArgument("deserialize", "BKXmlSerializationUtil.RegisterType");
            }

            Type existingType;

            if (!m_typeName2Type.TryGetValue(typeName, out existingType))
            {
                m_typeName2Type.Add(typeName, type);
            }
            else if (type != existingType)
            {
                throw ErrorUtility.Argument("type", "{0} - The type: '{1}' has already been registered with type name: '{2}' (specified type: '{3}')", "BKXmlSerializationUtil.RegisterType", existingType.Name, typeName, type.FullName);
            }
            
            SerializationTypeInfo serializationTypeInfo;

            if (!m_registeredTypes.TryGetValue(type, out serializationTypeInfo))
            {
                serializationTypeInfo = new SerializationTypeInfo(typeName, type, serialize, deserialize);

                m_registeredTypes.Add(type, serializationTypeInfo);
            }
            else
            {
                if (String.Compare(serializationTypeInfo.TypeName, typeName, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    throw ErrorUtility.Argument("type", "{0} - The type: '{1}' has already been registered with type name: '{2}' (specified type name: '{3}')", "BKXmlSerializationUtil.RegisterType", type.FullName, serializationTypeInfo.TypeName, typeName);
                }

                if (serializationTypeInfo.Serialize != serialize)
                {
                    throw ErrorUtility.Argument("type", "{0} - The type: '{1}' has already been registered with a different Serialize method", "BKXmlSerializationUtil.RegisterType", type.FullName);
                }

                if (serializationTypeInfo.Deserialize != deserialize)
                {
                    throw ErrorUtility.Argument("type", "{0} - The type: '{1}' has already been registered with a different Deserialize method", "BKXmlSerializationUtil.RegisterType", type.FullName);
                }
            }
        }

        /// <summary>
        /// Register a type mapping for a specified type for serialization/de-serialization
        /// </summary>
        /// <param name="type">The type being registered.</param>
        /// <param name="typeImplementation">The implementation type to be used during serialization/de-serialization.</param>
        public static void RegisterTypeMapping(Type type, Type typeImplementation)
        {
            if (type == null)
            {
                throw ErrorUtility.NullArgument("type", "BKXmlSerializationUtil.RegisterType");
            }

            if (typeImplementation == null)
            {
                throw ErrorUtility.NullArgument("typeImplementation", "BKXmlSerializationUtil.RegisterType");
            }

            Type existingType;

            if (!m_registeredTypeMappings.TryGetValue(type, out existingType))
            {
                m_registeredTypeMappings.Add(type, typeImplementation);
            }
            else if (typeImplementation != existingType)
            {
                throw ErrorUtility.Argument("type", "{0} - The type: '{1}' has already been registered with implementation type: '{2}' (specified implementation type: '{3}')", "BKXmlSerializationUtil.RegisterType", type.Name, existingType.Name, typeImplementation.Name);
            }
        }

        /// <summary>
        /// Generate a escaped text xml element name - replace any 
        /// chars that aren't valid xml characters, escape char is '_'
        /// </summary>
        /// <param name="name">The name of the xml element to write</param>
        /// <returns>returns string containting the escaped characters for the element name</returns>
        private static string EscapeXmlElementName(string name)
        {
            StringBuilder sb = new StringBuilder();

            int nameLength = name.Length;

            for (int i = 0; i < nameLength; ++i)
            {
                char ch = name[i];

                if (ch == m_escapeCh)
                {
                    sb.Append(ch);

                    sb.Append(m_escapeTermCh);
                }
                else if (Char.IsLetterOrDigit(ch) ||
                         Char.IsNumber(ch) ||
                         ch == m_escapeTermCh)
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append(m_escapeCh);

                    sb.AppendFormat("{0:X}", (int)ch);

                    sb.Append(m_escapeTermCh);
                }
            }

            return sb.ToString();
        }

        private const char m_escapeCh = '_';
        private const char m_escapeTermCh = '.';

        private static Type GetTypeOptionallyWithoutVersion(ref string fullTypeName)
        {
            Type type = null;

            try
            {
                type = Type.GetType(fullTypeName);
            }
            catch (Exception ex)
            {
                m_logger.LogIf(TraceLevel.Warning, "{0} - Could not resolve type specification: '{1}' - \r\nerror: {2}", "BKXmlSerializationUtil.GetTypeOptionallyWithoutVersion", fullTypeName, ErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex, "    "));

                string newFullTypeName = StripPartOfFullType(fullTypeName, "Version=", null);

                if (String.Compare(fullTypeName, newFullTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    throw;
                }

                fullTypeName = newFullTypeName;

                try
                {
                    type = Type.GetType(fullTypeName);
                }
                catch (Exception ex2)
                {
                    m_logger.LogIf(TraceLevel.Warning, "{0} - Could not resolve type specification: '{1}' - \r\nerror: {2}", "BKXmlSerializationUtil.GetTypeOptionallyWithoutVersion", fullTypeName, ErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex2, "    "));

                    fullTypeName = StripPartOfFullType(fullTypeName, "PublicKeyToken=", "Culture=");

                    try
                    {
                        type = Type.GetType(fullTypeName);
                    }
                    catch (Exception ex3)
                    {
                        m_logger.LogIf(TraceLevel.Warning, "{0} - Could not resolve type specification: '{1}' - \r\nerror: {2}", "BKXmlSerializationUtil.GetTypeOptionallyWithoutVersion", fullTypeName, ErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex3, "    "));
                    }
                }
            }

            return type;
        }

        private static string StripPartOfFullType(string fullTypeName, string part1, string part2)
        {
            bool ignorePart2 = part2 == null || part2.Length == 0;

            string ret = String.Empty;

            foreach (string part in fullTypeName.Split(','))
            {
                if (part.Trim().IndexOf(part1, StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    if (ignorePart2 || part.Trim().IndexOf(part2, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        if (ret.Length != 0)
                        {
                            ret += ", ";
                        }

                        ret += part;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Generate an unescaped text escaped xml element name - put the 
        /// original chars back instead of the escapes.
        /// </summary>
        /// <param name="escapedName">The escaped name of the xml element to read</param>
        /// <returns>returns string containting the unescaped characters for the element name</returns>
        private static string UnescapeXmlElementName(string escapedName)
        {
            if (escapedName.IndexOf(m_escapeCh) < 0)
            {
                return escapedName;
            }

            StringBuilder sb = new StringBuilder();

            int nameLength = escapedName.Length;

            int i = 0;

            while (i < nameLength)
            {
                char ch = escapedName[i++];
                
                if (ch == m_escapeCh)
                {
                    string escSeq = String.Empty;

                    int ii = i;

                    do
                    {
                        ch = escapedName[ii++];

                        if ("0123456789ABCDEFabcdef".IndexOf(ch) >= 0)
                        {
                            escSeq = escSeq + ch;
                        }
                        else if (ch == m_escapeTermCh)
                        {
                            i = ii;

                            break;
                        }
                        else
                        {
                            escSeq = String.Empty;

                            break;
                        }
                    } while (ch != m_escapeTermCh);

                    if (escSeq.Length == 0)
                    {
                        sb.Append(m_escapeCh);

                        continue;
                    }

                    try
                    {
                        sb.Append((char)int.Parse(escSeq, NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogIf(TraceLevel.Warning, "{0} - Unexpected escape character sequence found: '{1}' - error: {2}", "BKXmlSerializationUtil.UnescapeXmlElementName", "_" + escSeq + ".", ErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex, "   "));
                        
                        continue;
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        #region Deserialization APIs

        /// <summary>
        /// Read the current XML element - must be of type: Boolean
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Boolean element</returns>
        public static bool ReadElementBoolean(BKXmlTextReader reader, string name, bool readStartElement)
        {
            string s = ReadElementString(reader, name, readStartElement);

            if (s.Length != 1)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementBoolean - the value read: '{0}' for element: '{1}' does not represent a boolean value", s, name));
            }

            return s[0] == '0' ? false : true;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Boolean
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Boolean element</returns>
        public static bool ReadElementBoolean(BKXmlTextReader reader, string name)
        {
            return ReadElementBoolean(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Byte
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Byte element</returns>
        public static byte ReadElementByte(BKXmlTextReader reader, string name, bool readStartElement)
        {
            byte val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = byte.Parse(s, NumberStyles.Integer, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementByte - the value read: '{0}' for element: '{1} - error: {2}' does not represent a Byte value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Byte
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Byte element</returns>
        public static byte ReadElementByte(BKXmlTextReader reader, string name)
        {
            return ReadElementByte(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int16
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Int16 (short) element</returns>
        public static short ReadElementInt16(BKXmlTextReader reader, string name, bool readStartElement)
        {
            short val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = short.Parse(s, NumberStyles.Integer, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementInt16 - the value read: '{0}' for element: '{1} - error: {2}' does not represent an Int16 value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int16
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Int16 (short) element</returns>
        public static short ReadElementInt16(BKXmlTextReader reader, string name)
        {
            return ReadElementInt16(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int32
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Int32 (int) element</returns>
        public static int ReadElementInt32(BKXmlTextReader reader, string name, bool readStartElement)
        {
            int val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = int.Parse(s, NumberStyles.Integer, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementInt32 - the value read: '{0}' for element: '{1} - error: {2}' does not represent an Int32 value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int32
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Int32 (int) element</returns>
        public static int ReadElementInt32(BKXmlTextReader reader, string name)
        {
            return ReadElementInt32(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int64
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Int64 (long) element</returns>
        public static long ReadElementInt64(BKXmlTextReader reader, string name, bool readStartElement)
        {
            long val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = long.Parse(s, NumberStyles.Integer, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementInt64 - the value read: '{0}' for element: '{1} - error: {2}' does not represent an Int64 value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Int64
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Int64 (long) element</returns>
        public static long ReadElementInt64(BKXmlTextReader reader, string name)
        {
            return ReadElementInt64(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Single
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Single (float) element</returns>
        public static float ReadElementSingle(BKXmlTextReader reader, string name, bool readStartElement)
        {
            float val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = float.Parse(s, NumberStyles.Float, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementSingle - the value read: '{0}' for element: '{1} - error: {2}' does not represent an Single value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Single
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Single (float) element</returns>
        public static float ReadElementSingle(BKXmlTextReader reader, string name)
        {
            return ReadElementSingle(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: Double
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current Double (double) element</returns>
        public static double ReadElementDouble(BKXmlTextReader reader, string name, bool readStartElement)
        {
            double val = 0;

            string s = ReadElementString(reader, name, readStartElement);

            try
            {
                val = double.Parse(s, NumberStyles.Float, invariantNumberFormat);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementDouble - the value read: '{0}' for element: '{1} - error: {2}' does not represent an Double value", s, name, ex.Message));
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: Double
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current Double (double) element</returns>
        public static double ReadElementDouble(BKXmlTextReader reader, string name)
        {
            return ReadElementDouble(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can be empty
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current String element</returns>
        public static string ReadElementString(BKXmlTextReader reader, string name, bool readStartElement)
        {
            string val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementString - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementString - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            if (!reader.IsEmptyElement)
            {
                reader.Read();

                val = reader.Value;

                reader.Read();
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can be empty
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current String element</returns>
        public static string ReadElementString(BKXmlTextReader reader, string name)
        {
            return ReadElementString(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of the specified type
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current element</returns>
        public static T ReadElement<T>(BKXmlTextReader reader, string name)
        {
            return ReadElement<T>(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of the specified type
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current element</returns>
        public static T ReadElement<T>(BKXmlTextReader reader, string name, bool readStartElement)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} - The XML element name must not be 'null' or blank", "BKXmlSerializationUtil.ReadElement"), "name");
            }

            Type type = typeof(T);

            if (type == typeBoolean)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementBoolean(reader, name, readStartElement);
            }

            if (type == typeByte)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementByte(reader, name, readStartElement);
            }

            if (type == typeDouble)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementDouble(reader, name, readStartElement);
            }

            if (type == typeInt16)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementInt16(reader, name, readStartElement);
            }

            if (type == typeInt32)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementInt32(reader, name, readStartElement);
            }

            if (type == typeInt64)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementInt64(reader, name, readStartElement);
            }

            if (type == typeSingle)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementSingle(reader, name, readStartElement);
            }

            if (type == typeString)
            {
                return (T)(object)BKXmlSerializationUtil.ReadElementString(reader, name, readStartElement);
            }

            if (type == typeType)
            {
                return (T)(object)Type.GetType(BKXmlSerializationUtil.ReadElementString(reader, name, readStartElement));
            }

            if (type == typeCultureInfo)
            {
                return (T)(object)System.Globalization.CultureInfo.GetCultureInfo(BKXmlSerializationUtil.ReadElementString(reader, name, readStartElement));
            }

            if (type == typeObject)
            {
                return (T)BKXmlSerializationUtil.ReadElementWithType(reader, name, readStartElement);
            }

            SerializationTypeInfo serializationTypeInfo;

            if (m_registeredTypes.TryGetValue(type, out serializationTypeInfo))
            {
                return (T)serializationTypeInfo.Deserialize(reader, name, null);
            }

            return (T)BKXmlSerializationUtil.ReadElementWithKnownType(reader, name, type, readStartElement);
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can't be empty - can be 'null
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>Returns string read - which could be null</returns>
        public static string ReadElementStringWithNull(BKXmlTextReader reader, string name, bool readStartElement)
        {
            string s = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementStringWithNull - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementStringWithNull - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            if (!reader.IsEmptyElement)
            {
                reader.Read();

                if (!reader.IsEmptyElement)
                {
                    reader.Read();

                    s = reader.Value;

                    reader.Read();
                }
                else
                {
                    s = "";
                }

                reader.Read();
            }

            return s;
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can't be empty - can be 'null'
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>Returns string read - which could be null</returns>
        public static string ReadElementStringWithNull(BKXmlTextReader reader, string name)
        {
            return ReadElementStringWithNull(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - type is known
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="type">The .net type of element expected</param>
        /// <param name="alternateNames">Alternate element names to be looked for and processed</param>
        /// <param name="alternateTypes">Types corresponding to alternate element names to be processed</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>returns the element</returns>
        public static object ReadElementWithKnownType(BKXmlTextReader reader, string name, Type type, string[] alternateNames, Type[] alternateTypes, bool readStartElement)
        {
            object val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementWithKnownType - The XML element name must not be 'null' or blank");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type", "BKXmlSerializationUtil.ReadElementWithKnownType - The Type information must not be 'null'");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                bool bFound = false;

                if (alternateNames != null)
                {
                    if (alternateTypes == null || alternateNames.Length != alternateTypes.Length)
                    {
                        throw new ArgumentException(String.Format("BKXmlSerializationUtil.ReadElementPrimitive - The 'alternateNames' (length: '{0}') and 'alternateTypes' (length: '{1}') arrays must be of same length for XML element: '{2}'", alternateNames.Length, alternateTypes != null ? alternateTypes.Length.ToString() : "<null>", name));
                    }

                    for (int i = 0; i < alternateNames.Length; i++)
                    {
                        if (reader.Name == alternateNames[i])
                        {
                            bFound = true;

                            if (alternateTypes[i] == null)
                            {
                                break; // well known type - that matches alternate name, don't change type
                            }

                            type = alternateTypes[i];

                            break;
                        }
                    }
                }

                if (!bFound)
                {
                    string altNames = String.Empty;

                    if (alternateNames != null && alternateNames.Length > 0)
                    {
                        foreach (string alternateName in alternateNames)
                        {
                            if (altNames.Length > 0)
                            {
                                altNames += ", ";
                            }

                            altNames += alternateName;
                        }

                        altNames = " (or one of the alternate names: " + altNames + ")";
                    }

                    throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithKnownType - the current xml element: '{0}' is not the expected xml element: '{1}'{2}", reader.Name, name, altNames));
                }
            }

            if (!reader.IsEmptyElement)
            {
                Type typeMapping;

                if (m_registeredTypeMappings.TryGetValue(type, out typeMapping))
                {
                    type = typeMapping;
                }

                string typeName = GetTypeName(type);

                if (type.IsPrimitive)
                {
                    val = ReadElementPrimitive(reader, typeName, type, alternateNames, alternateTypes, true);
                }
                else if (type.IsEnum)
                {
                    reader.Read();

                    if (reader.Name != "Value")
                    {
                        throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithKnownType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                    }

                    reader.Read();

                    val = Enum.ToObject(type, Int32.Parse(reader.Value, NumberStyles.Integer, invariantNumberFormat));

                    reader.Read();
                }
                else if (type.IsValueType)
                {
                    reader.Read();

                    if (reader.Name != "Value")
                    {
                        throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithKnownType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                    }

                    val = ReadElementStruct(reader, "Value", type, false);
                }
                else if (type.IsArray)
                {
                    reader.Read();

                    if (reader.Name != "Value")
                    {
                        throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithKnownType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                    }

                    val = ReadElementArray(reader, "Value", false);
                }
                else if (type.IsClass || type.IsInterface)
                {
                    if (type == typeString)
                    {
                        val = ReadElementStringWithNull(reader, typeName);
                    }
                    else if (typeIBKXmlSerializable.IsAssignableFrom(type))
                    {
                        reader.Read();

                        if (reader.Name != "Value")
                        {
                            throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithKnownType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                        }

                        ConstructorInfo ctor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeBKXmlTextReader }, null);
                        
                        if (ctor == null)
                        {
                            throw new InvalidOperationException(String.Format("The type: '{0}' does not support the IBKXmlSerializable constructor", type.FullName));
                        }
                        
                        val = ctor.Invoke(new object[] { reader });

                        reader.Read();
                    }
                    else if (type == typeType || type.IsSubclassOf(typeType))
                    {
                        val = BKXmlSerializationUtil.ReadElement<Type>(reader, "Value");
                    }
                    else if (type == typeCultureInfo)
                    {
                        val = BKXmlSerializationUtil.ReadElement<CultureInfo>(reader, "Value");
                    }
                    else if (m_registeredTypes.ContainsKey(type))
                    {
                        val = m_registeredTypes[type].Deserialize(reader, "Value", null);
                    }
                    else
                    {
                        throw new ArgumentException(String.Format("BKXmlSerializationUtil.ReadElementWithType - Cannot de-serialize object of type: '{0}'", type.FullName));
                    }
                }
                else
                {
                    throw new ArgumentException(String.Format("BKXmlSerializationUtil.ReadElementWithType - Cannot de-serialize value of type: '{0}'", type.FullName));
                }

                reader.Read();
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - type is known
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="type">The .net type expected</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        public static object ReadElementWithKnownType(BKXmlTextReader reader, string name, Type type, bool readStartElement)
        {
            return ReadElementWithKnownType(reader, name, type, null, null, readStartElement);
        }

        /// <summary>
        /// Read the current XML element - type is known
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="type">The .net type expected</param>
        public static object ReadElementWithKnownType(BKXmlTextReader reader, string name, Type type)
        {
            return ReadElementWithKnownType(reader, name, type, null, null, true);
        }

        /// <summary>
        /// Read the current XML element - which may be any of the supported or registered built-in types
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>returns the read element</returns>
        public static object ReadElementWithType(BKXmlTextReader reader, string name, bool readStartElement)
        {
            object val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementWithType - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithType - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            if (!reader.IsEmptyElement)
            {
                string typeName = null;

                Type type = ReadElementType(reader, ref typeName, true);

                if (type != null)
                {
                    if (type.IsPrimitive)
                    {
                        val = ReadElementPrimitive(reader, typeName, type, false);
                    }
                    else if (type.IsEnum)
                    {
                        reader.Read();

                        if (reader.Name != "Value")
                        {
                            throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                        }

                        reader.Read();

                        val = Enum.ToObject(type, Int32.Parse(reader.Value, NumberStyles.Integer, invariantNumberFormat));

                        reader.Read();
                    }
                    else if (type.IsValueType)
                    {
                        val = ReadElementStruct(reader, "Value", type, true);
                    }
                    else if (type.IsArray)
                    {
                        val = ReadElementArray(reader, "Value", true);
                    }
                    else if (type.IsClass || type.IsInterface)
                    {
                        if (type == typeString)
                        {
                            val = ReadElementStringWithNull(reader, typeName, false);
                        }
                        else if (typeIBKXmlSerializable.IsAssignableFrom(type))
                        {
                            reader.Read();

                            if (reader.Name != "Value")
                            {
                                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithType - unexpected element: '{0}' - expected: 'Value'", reader.Name));
                            }

                            ConstructorInfo ctor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeBKXmlTextReader }, null);
                            
                            if (ctor == null)
                            {
                                throw new InvalidOperationException(String.Format("The type: '{0}' does not support the IBKXmlSerializable constructor", typeName));
                            }

                            val = ctor.Invoke(new object[] { reader });

                            string endName = reader.Name;

                            reader.Read();

                            string nextName = reader.Name;

                            if (!(endName == "Value" && nextName == typeName))
                            {
                                reader.Read();
                            }
                        }
                        else if (type == typeType || type.IsSubclassOf(typeType))
                        {
                            val = BKXmlSerializationUtil.ReadElement<Type>(reader, "Value");
                        }
                        else if (type == typeCultureInfo)
                        {
                            val = BKXmlSerializationUtil.ReadElement<CultureInfo>(reader, "Value");
                        }
                        else if (m_registeredTypes.ContainsKey(type))
                        {
                            val = m_registeredTypes[type].Deserialize(reader, "Value", null);
                        }
                        else
                        {
                            throw new ArgumentException(String.Format("BKXmlSerializationUtil.ReadElementWithType - Cannot de-serialize object of type: '{0}'", type.FullName));
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementWithType - Unexpected type: '{0}' found in XML stream", typeName));
                }

                reader.Read();
            }

            return val;
        }

        /// <summary>
        /// Read the current XML element - which may be any of the supported or registered built-in types
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>returns the read element</returns>
        public static object ReadElementWithType(BKXmlTextReader reader, string name)
        {
            return ReadElementWithType(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element, if expect element name is read
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <returns>The current element</returns>
        public static bool ReadOptionalElement(BKXmlTextReader reader, string name, bool readStartElement)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadOptionalElement - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            return reader.Name == name;
        }

        /// <summary>
        /// Read the current XML element, if expect element name is read
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <returns>The current element</returns>
        public static bool ReadOptionalElement(BKXmlTextReader reader, string name)
        {
            return ReadOptionalElement(reader, name, true);
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can be empty
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="readStartElement">Flag to indicate if first element - name - is still to be read from the reader</param>
        /// <param name="elementPresent">flag to indicate if optional element is present in the data stream and has been read for us</param>
        /// <returns>The current String element</returns>
        public static string ReadOptionalElementString(BKXmlTextReader reader, string name, bool readStartElement, out bool elementPresent)
        {
            string val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadOptionalElementString - The XML element name must not be 'null' or blank");
            }

            elementPresent = ReadOptionalElement(reader, name, readStartElement);

            if (!elementPresent)
            {
                return val;
            }

            return ReadElementString(reader, name, false);
        }

        /// <summary>
        /// Read the current XML element - must be of type: 
        /// String, which can be empty
        /// </summary>
        /// <param name="reader">The XML text reader</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="elementPresent">flag to indicate if optional element is present in the data stream and has been read for us</param>
        /// <returns>The current String element</returns>
        public static string ReadOptionalElementString(BKXmlTextReader reader, string name, out bool elementPresent)
        {
            return ReadOptionalElementString(reader, name, true, out elementPresent);
        }

        #endregion

        #region Serialization APIs

        /// <summary>
        /// Write the current XML element - must be of type: Boolean
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The boolean content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, bool content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content ? "1" : "0");

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Byte
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, byte content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString(invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Int16
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, short content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString(invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Int32
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, int content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString(invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Int64
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, long content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString(invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Single
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, float content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString("R", invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: Double
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, double content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            writer.WriteString(content.ToString("R", invariantNumberFormat));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - must be of type: String
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement(XmlTextWriter writer, string name, string content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElement - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            if (content != null)
            {
                writer.WriteString(content);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element, using the specified type
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElement<T>(XmlTextWriter writer, string name, T content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} - The XML element name must not be 'null' or blank", "BKXmlSerializationUtil.WriteElement"), "name");
            }

            if (content == null)
            {
                writer.WriteStartElement(name);

                writer.WriteEndElement();
                
                return;
            }

            Type type = typeof(T);

            if (type == typeBoolean)
            {
                BKXmlSerializationUtil.WriteElement(writer, name, (bool)(object)content);
                return;
            }

            if (type == typeByte)
            {
                WriteElement(writer, name, (byte)(object)content);
                return;
            }

            if (type == typeDouble)
            {
                WriteElement(writer, name, (double)(object)content);
                return;
            }

            if (type == typeInt16)
            {
                WriteElement(writer, name, (short)(object)content);
                return;
            }

            if (type == typeInt32)
            {
                WriteElement(writer, name, (int)(object)content);
                return;
            }

            if (type == typeInt64)
            {
                WriteElement(writer, name, (long)(object)content);
                return;
            }

            if (type == typeSingle)
            {
                WriteElement(writer, name, (float)(object)content);
                return;
            }

            if (type == typeString)
            {
                WriteElement(writer, name, (string)(object)content);
                return;
            }

            if (content is Type)
            {
                WriteElement(writer, name, ((Type)(object)content).AssemblyQualifiedName);
                return;
            }

            if (content is CultureInfo)
            {
                WriteElement(writer, name, ((CultureInfo)(object)content).Name);
                return;
            }

            if (type == typeObject)
            {
                WriteElementWithType(writer, name, content);
                return;
            }

            SerializationTypeInfo serializationTypeInfo;

            if (m_registeredTypes.TryGetValue(type, out serializationTypeInfo))
            {
                serializationTypeInfo.Serialize(writer, name, content);

                return;
            }

            WriteElementWithKnownType(writer, name, type, content);
        }

        /// <summary>
        /// Write the current XML element - must be of type: 
        /// String, which can be empty - can be 'null
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElementWithNull(XmlTextWriter writer, string name, string content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElementWithNull - The XML element name must not be 'null' or blank");
            }

            writer.WriteStartElement(name);

            if (content != null)
            {
                writer.WriteStartElement("String");

                writer.WriteString(content);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - type is known
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="type">The .net type expected</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElementWithKnownType(XmlTextWriter writer, string name, Type type, object content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElementWithKnownType - The XML element name must not be 'null' or blank");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type", "BKXmlSerializationUtil.WriteElementWithKnownType - The Type information must not be 'null'");
            }

            if (content == null)
            {
                WriteElement(writer, name, (string)null);

                return;
            }

            writer.WriteStartElement(name);

            Type contentType = content.GetType();

            string typeName = GetTypeName(type);

            if (type != contentType)
            {
                if (type.IsAssignableFrom(contentType))
                {
                    if (type != typeType)
                    {
                        type = contentType;
                    }
                }
                else
                {
                    throw new ArgumentException(String.Format("The type specified: '{0}' is compatible with type of the value: '{1}'", type.FullName, contentType.FullName));
                }
            }

            if (type.IsPrimitive)
            {
                WriteElementType(writer, type);

                WriteElementPrimitive(writer, type, content);

                writer.WriteEndElement();
            }
            else if (type.IsEnum)
            {
                WriteElement(writer, "Value", Convert.ToInt32(content, invariantNumberFormat).ToString(invariantNumberFormat));
            }
            else if (type.IsValueType)
            {
                WriteElementStruct(writer, "Value", type, content);
            }
            else if (type.IsArray)
            {
                WriteElementArray(writer, "Value", type, content);
            }
            else if (type.IsClass || type.IsInterface)
            {
                if (type.IsAssignableFrom(typeof(String)))
                {
                    WriteElementWithNull(writer, typeName, (string)content);
                }
                else if (content is IBKXmlSerializable)
                {
                    writer.WriteStartElement("Value");

                    ((IBKXmlSerializable)content).BKXmlSerialize(writer);

                    writer.WriteEndElement();
                }
                else if (content is Type)
                {
                    Type contentType2 = (System.Type)content;

                    WriteElement<Type>(writer, "Value", contentType2);
                }
                else if (content is CultureInfo)
                {
                    CultureInfo cultureInfo = (System.Globalization.CultureInfo)content;

                    WriteElement<CultureInfo>(writer, "Value", cultureInfo);
                }
                else if (m_registeredTypes.ContainsKey(type))
                {
                    SerializationTypeInfo serializationTypeInfo = m_registeredTypes[type];

                    serializationTypeInfo.Serialize(writer, "Value", content);
                }
                else
                {
                    throw new ArgumentException(String.Format("BKXmlSerializationUtil.WriteElementWithKnownType - Cannot serialize object of type: '{0}'", type.FullName));
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Write the current XML element - type is known
        /// </summary>
        /// <param name="writer">The XML text writer</param>
        /// <param name="name">The name of the XML element</param>
        /// <param name="content">The content to be written</param>
        public static void WriteElementWithType(XmlTextWriter writer, string name, object content)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.WriteElementWithType - The XML element name must not be 'null' or blank");
            }

            if (content == null)
            {
                WriteElement(writer, name, (string)null);
                
                return;
            }

            writer.WriteStartElement(name);

            Type type = content.GetType();

            string typeName = GetTypeName(type);

            if (type.IsPrimitive)
            {
                WriteElementType(writer, type);

                WriteElementPrimitive(writer, type, content);

                writer.WriteEndElement();
            }
            else if (type.IsEnum)
            {
                WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);

                WriteElement(writer, "Value", Convert.ToInt32(content, invariantNumberFormat).ToString(invariantNumberFormat));
            }
            else if (type.IsValueType)
            {
                WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);

                WriteElementStruct(writer, "Value", type, content);
            }
            else if (type.IsArray)
            {
                WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);

                WriteElementArray(writer, "Value", type, content);
            }
            else if (type.IsClass || type.IsInterface)
            {
                if (type.IsAssignableFrom(typeof(String)))
                {
                    WriteElementWithNull(writer, typeName, (string)content);
                }
                else if (content is IBKXmlSerializable)
                {
                    WriteElementType(writer, type);
                    
                    WriteElement(writer, "Assembly", type.Assembly.FullName);

                    writer.WriteStartElement("Value");

                    ((IBKXmlSerializable)content).BKXmlSerialize(writer);

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                else if (content is Type)
                {
                    WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);
                    
                    WriteElement<Type>(writer, "Value", (Type)content);
                }
                else if (type == typeCultureInfo)
                {
                    WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);

                    WriteElement<CultureInfo>(writer, "Value", (CultureInfo)content);
                }
                else if (m_registeredTypes.ContainsKey(type))
                {
                    WriteElement(writer, "Type", type.FullName + ", " + type.Assembly.FullName);

                    SerializationTypeInfo serializationTypeInfo = m_registeredTypes[type];

                    serializationTypeInfo.Serialize(writer, "Value", content);
                }
                else
                {
                    throw new ArgumentException(String.Format("BKXmlSerializationUtil.WriteElementWithType - Cannot serialize object of type: '{0}'", type.FullName));
                }
            }

            writer.WriteEndElement();
        }

        #region Support for other element types

        /// <summary>
        /// Get a type name to be used for serialization
        /// </summary>
        /// <param name="type">The .net type whose type name is to be obtained</param>
        /// <returns>returns type name to be used during serialization</returns>
        private static string GetTypeName(Type type)
        {
            string typeName = null;

            if (type == typeBoolean)
            {
                typeName = "Boolean";
            }
            else if (type == typeChar)
            {
                typeName = "Char";
            }
            else if (type == typeByte)
            {
                typeName = "Byte";
            }
            else if (type == typeInt16)
            {
                typeName = "Int16";
            }
            else if (type == typeUInt16)
            {
                typeName = "UInt16";
            }
            else if (type == typeInt32)
            {
                typeName = "Int32";
            }
            else if (type == typeUInt32)
            {
                typeName = "UInt32";
            }
            else if (type == typeInt64)
            {
                typeName = "Int64";
            }
            else if (type == typeUInt64)
            {
                typeName = "UInt64";
            }
            else if (type == typeDecimal)
            {
                typeName = "Decimal";
            }
            else if (type == typeSingle)
            {
                typeName = "Single";
            }
            else if (type == typeDouble)
            {
                typeName = "Double";
            }
            else if (type == typeString)
            {
                typeName = "String";
            }
            else if (type == typeType)
            {
                typeName = "Type";
            }
            else if (type == typeCultureInfo)
            {
                typeName = "CultureInfo";
            }
            else if (m_registeredTypes.ContainsKey(type))
            {
                typeName = m_registeredTypes[type].TypeName;
            }
            else
            {
                typeName = type.FullName;
            }

            return typeName;
        }

        /// <summary>
        /// Helper to process an array XML element
        /// </summary>
        /// <param name="reader">The reader from which to read in the data</param>
        /// <param name="name">The name of element being read</param>
        /// <param name="readStartElement">flag to indicate if the element being read is yet to be read - <paramref name="name"/> element</param>
        /// <returns>returns the array that is read in</returns>
        private static object ReadElementArray(BKXmlTextReader reader, string name, bool readStartElement)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementArray - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementArray - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            string typeName = ReadElementString(reader, "ElementType");

            Type elementType = GetTypeOptionallyWithoutVersion(ref typeName);

            int rank = ReadElementInt32(reader, "Rank");

            int[] dimensions = new int[rank];

            for (int i = 0; i < rank; i++)
            {
                dimensions[i] = ReadElementInt32(reader, "Dimension" + i.ToString());
            }

            Array arrayContents = Array.CreateInstance(elementType, dimensions);

            int[] indexes = new int[rank];

            for (int i = 0; i < rank; i++)
            {
                indexes[i] = 0;
            }

            while (indexes[0] < dimensions[0])
            {
                string escName = "Element";

                for (int i = 0; i < rank; i++)
                {
                    escName += "." + indexes[i].ToString();
                }

                arrayContents.SetValue(ReadElementWithType(reader, escName), indexes);

                for (int i = rank - 1; i >= 0; i--)
                {
                    if (++indexes[i] < dimensions[i] || i == 0)
                    {
                        break;
                    }

                    indexes[i] = 0;
                }
            }

            reader.Read();

            return arrayContents;
        }

        /// <summary>
        /// Helper to process a primitive XML element
        /// </summary>
        /// <param name="reader">The reader from which to read in the data</param>
        /// <param name="name">The name of element being read</param>
        /// <param name="type">The .net type of element expected in the reader</param>
        /// <param name="alternateNames">Array of alternate names by which the element might be specified in the XML</param>
        /// <param name="alternateTypes">Array of types of alternate element names that might be specified in the XML if different from the default</param>
        /// <param name="readStartElement">flag to indicate if the element being read is yet to be read</param>
        /// <returns>returns the primitive object in the current state of the reader</returns>
        private static object ReadElementPrimitive(BKXmlTextReader reader, string name, Type type, string[] alternateNames, Type[] alternateTypes, bool readStartElement)
        {
            object val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementPrimitive - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                bool bFound = false;

                if (alternateNames != null)
                {
                    if (alternateTypes == null || alternateNames.Length != alternateTypes.Length)
                    {
                        throw new ArgumentException(String.Format("BKXmlSerializationUtil.ReadElementPrimitive - The 'alternateNames' (length: '{0}') and 'alternateTypes' (length: '{1}') arrays must be of same length for XML element: '{2}'", alternateNames.Length, alternateTypes != null ? alternateTypes.Length.ToString() : "<null>", name));
                    }

                    for (int i = 0; i < alternateNames.Length; i++)
                    {
                        if (reader.Name == alternateNames[i])
                        {
                            bFound = true;

                            if (alternateTypes[i] == null)
                            {
                                break; // well known type - that matches alternate name, don't change type
                            }

                            type = alternateTypes[i];

                            break;
                        }
                    }
                }

                if (!bFound)
                {
                    string altNames = String.Empty;

                    if (alternateNames != null && alternateNames.Length > 0)
                    {
                        foreach (string alternateName in alternateNames)
                        {
                            if (altNames.Length > 0)
                            {
                                altNames += ", ";
                            }

                            altNames += alternateName;
                        }

                        altNames = " (or one of the alternate names: " + altNames + ")";
                    }

                    throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementPrimitive - the current xml element: '{0}' is not the expected xml element: '{1}'{2}", reader.Name, name, altNames));
                }
            }

            reader.Read();

            string valString = reader.Value;

            if (type == typeBoolean)
            {
                val = valString[0] == '0' ? false : true;
            }
            else if (type == typeChar)
            {
                val = valString[0];
            }
            else if (type == typeByte)
            {
                val = Byte.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeInt16)
            {
                val = Int16.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeUInt16)
            {
                val = UInt16.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeInt32)
            {
                val = Int32.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeUInt32)
            {
                val = UInt32.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeInt64)
            {
                val = Int64.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeUInt64)
            {
                val = UInt64.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeDecimal)
            {
                val = Decimal.Parse(valString, NumberStyles.Integer, invariantNumberFormat);
            }
            else if (type == typeSingle)
            {
                val = Single.Parse(valString, NumberStyles.Float, invariantNumberFormat);
            }
            else if (type == typeDouble)
            {
                val = Double.Parse(valString, NumberStyles.Float, invariantNumberFormat);
            }
            else
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementPrimitive - the primitive type: '{0}' is not supported for xml element: '{1}'", type.FullName, name));
            }

            reader.Read();

            return val;
        }

        /// <summary>
        /// Helper to process a primitive XML element
        /// </summary>
        /// <param name="reader">The reader from which to read in the data</param>
        /// <param name="name">The name of element being read</param>
        /// <param name="type">The .net type of element expected in the reader</param>
        /// <param name="readStartElement">flag to indicate if the element being read is yet to be read</param>
        /// <returns>returns the primitive object in the current state of the reader</returns>
        private static object ReadElementPrimitive(BKXmlTextReader reader, string name, Type type, bool readStartElement)
        {
            return ReadElementPrimitive(reader, name, type, null, null, readStartElement);
        }
        
        /// <summary>
        /// Helper to process a struct XML element
        /// </summary>
        /// <param name="reader">The reader from which to read in the data</param>
        /// <param name="name">The name of element being read</param>
        /// <param name="type">The .net type of element expected in the reader</param>
        /// <param name="readStartElement">flag to indicate if the element being read is yet to be read</param>
        /// <returns>returns the struct object in the current state of the reader</returns>
        private static object ReadElementStruct(BKXmlTextReader reader, string name, Type type, bool readStartElement)
        {
            object val = null;

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementStruct - The XML element name must not be 'null' or blank");
            }

            if (type == typeDateTime)
            {
                return ReadElementStructDateTime(reader, name, readStartElement);
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementStruct - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            val = Activator.CreateInstance(type);

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for (int i = 0, n = fields.Length; i < n; i++)
            {
                FieldInfo field = fields[i];

                field.SetValue(val, ReadElementWithKnownType(reader, field.Name, field.FieldType));
            }

            reader.Read();

            return val;
        }

        private static object ReadElementStructDateTime(BKXmlTextReader reader, string name, bool readStartElement)
        {
            Type type = typeDateTime;

            object val = new DateTime();

            if (name == null || name.Length == 0)
            {
                throw new ArgumentException("BKXmlSerializationUtil.ReadElementStructDateTime - The XML element name must not be 'null' or blank");
            }

            if (readStartElement)
            {
                reader.Read();
            }

            if (reader.Name != name)
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.ReadElementStructDateTime - the current xml element: '{0}' is not the expected xml element: '{1}'", reader.Name, name));
            }

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for (int i = 0, n = fields.Length; i < n; i++)
            {
                FieldInfo field = fields[i];

                switch (field.Name)
                {
                    // The tick data may also have been written under the element name "ticks"
                    case "dateData":
                    case "_dateData": // the field's name on Mono
                        object elementValue = ReadElementWithKnownType(reader, field.Name, field.FieldType, new string[] { "ticks" }, new Type[] { typeInt64 }, true);

                        if (elementValue.GetType() != field.FieldType)
                        {
                            elementValue = Convert.ChangeType(elementValue, field.FieldType, CultureInfo.InvariantCulture);
                        }
                        
                        field.SetValue(val, elementValue);
                        
                        break;
                    default:
                        field.SetValue(val, ReadElementWithKnownType(reader, field.Name, field.FieldType));
                        break;
                }
            }

            reader.Read();

            return val;
        }
        /// <summary>
        /// Helper to process element type of .NET type
        /// </summary>
        /// <param name="reader">The reader from which to read in the data</param>
        /// <param name="typeName">Name of the .NET type to be returned</param>
        /// <param name="readStartElement">flag to indicate if the element being read is yet to be read</param>
        /// <returns>returns the .NET type for the current element of the reader</returns>
        private static Type ReadElementType(BKXmlTextReader reader, ref string typeName, bool readStartElement)
        {
            Type elemType = null;

            typeName = null;

            if (readStartElement)
            {
                reader.Read();
            }

            typeName = UnescapeXmlElementName(reader.Name);

            switch (typeName)
            {
                case "Boolean":
                    elemType = typeBoolean;
                    break;
                case "Char":
                    elemType = typeChar;
                    break;
                case "Byte":
                    elemType = typeByte;
                    break;
                case "Int16":
                    elemType = typeInt16;
                    break;
                case "UInt16":
                    elemType = typeUInt16;
                    break;
                case "Int32":
                    elemType = typeInt32;
                    break;
                case "UInt32":
                    elemType = typeUInt32;
                    break;
                case "Int64":
                    elemType = typeInt64;
                    break;
                case "UInt64":
                    elemType = typeUInt64;
                    break;
                case "Decimal":
                    elemType = typeDecimal;
                    break;
                case "Single":
                    elemType = typeSingle;
                    break;
                case "Double":
                    elemType = typeDouble;
                    break;
                case "DateTime":
                    elemType = typeDateTime;
                    break;
                case "TimeSpan":
                    elemType = typeTimeSpan;
                    break;
                case "String":
                    elemType = typeString;
                    break;
                case "CultureInfo":
                    elemType = typeCultureInfo;
                    break;
                case "Type":
                    string fullTypeName = ReadElementString(reader, "Type", false);
                    
                    elemType = GetTypeOptionallyWithoutVersion(ref fullTypeName);

                    int index = fullTypeName.IndexOf(',');

                    typeName = fullTypeName.Substring(0, index);
                    break;
                default:
                    string typeAssembly = ReadElementString(reader, "Assembly");

                    if (!m_typeName2Type.TryGetValue(typeName, out elemType))
                    {
                        elemType = null;
                    }

                    if (elemType == null)
                    {
                        string fullTypeName2 = typeName + ", " + typeAssembly;
                        
                        elemType = GetTypeOptionallyWithoutVersion(ref fullTypeName2);
                    }

                    break;
            }

            return elemType;
        }

        /// <summary>
        /// Helper to write an array XML element
        /// </summary>
        /// <param name="writer">The writer to which to write the data</param>
        /// <param name="name">The name of element being written</param>
        /// <param name="type">The .net type of the element being written</param>
        /// <param name="content">The .net object corresponding to the element being written</param>
        private static void WriteElementArray(XmlTextWriter writer, string name, Type type, object content)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "BKXmlSerializationUtil.WriteElementArray - The type must not be 'null'");
            }

            writer.WriteStartElement(name);

            Array arrayContent = (Array)content;

            Type elementType = type.GetElementType();

            WriteElement(writer, "ElementType", elementType.FullName + ", " + elementType.Assembly.FullName);

            int rank = arrayContent.Rank;

            WriteElement(writer, "Rank", rank);

            int[] dimensions = new int[rank];
            
            for (int i = 0; i < rank; i++)
            {
                dimensions[i] = arrayContent.GetLength(i);

                WriteElement(writer, "Dimension" + i.ToString(), dimensions[i]);
            }

            for (int i = 0; i < rank; i++)
            {
                if (arrayContent.GetLowerBound(i) != 0)
                {
                    throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.WriteElementWithType - cannot serialize variable of type: '{0}' - contains dimensions with non-zero lower bounds", type.FullName));
                }
            }

            int[] indexes = new int[rank];

            for (int i = 0; i < rank; i++)
            {
                indexes[i] = 0;
            }

            while (indexes[0] < dimensions[0])
            {
                string escName = "Element";

                for (int i = 0; i < rank; i++)
                {
                    escName += "." + indexes[i].ToString();
                }

                WriteElementWithType(writer, escName, arrayContent.GetValue(indexes));

                for (int i = rank - 1; i >= 0; i--)
                {
                    if (++indexes[i] < dimensions[i] || i == 0)
                    {
                        break;
                    }

                    indexes[i] = 0;
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Helper to write an primitive XML element
        /// </summary>
        /// <param name="writer">The writer to which to write the data</param>
        /// <param name="type">The .net type of the element being written</param>
        /// <param name="content">The .net object corresponding to the element being written</param>
        private static void WriteElementPrimitive(XmlTextWriter writer, Type type, object content)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "BKXmlSerializationUtil.WriteElementPrimitive - The type must not be 'null'");
            }

            if (type == typeBoolean)
            {
                writer.WriteString((bool)content ? "1" : "0");
            }
            else if (type == typeChar)
            {
                writer.WriteString(content.ToString());
            }
            else if (type == typeByte)
            {
                writer.WriteString(((byte)content).ToString(invariantNumberFormat));
            }
            else if (type == typeInt16)
            {
                writer.WriteString(((Int16)content).ToString(invariantNumberFormat));
            }
            else if (type == typeUInt16)
            {
                writer.WriteString(((UInt16)content).ToString(invariantNumberFormat));
            }
            else if (type == typeInt32)
            {
                writer.WriteString(((Int32)content).ToString(invariantNumberFormat));
            }
            else if (type == typeUInt32)
            {
                writer.WriteString(((UInt32)content).ToString(invariantNumberFormat));
            }
            else if (type == typeInt64)
            {
                writer.WriteString(((Int64)content).ToString(invariantNumberFormat));
            }
            else if (type == typeUInt64)
            {
                writer.WriteString(((UInt64)content).ToString(invariantNumberFormat));
            }
            else if (type == typeDecimal)
            {
                writer.WriteString(((Decimal)content).ToString(invariantNumberFormat));
            }
            else if (type == typeSingle)
            {
                writer.WriteString(((Single)content).ToString("R", invariantNumberFormat));
            }
            else if (type == typeDouble)
            {
                writer.WriteString(((Double)content).ToString("R", invariantNumberFormat));
            }
            else
            {
                throw new InvalidOperationException(String.Format("BKXmlSerializationUtil.WriteElementPrimitive - Cannot serialize primitive type: '{0}'", type.FullName));
            }
        }

        /// <summary>
        /// Helper to write a struct XML element
        /// </summary>
        /// <param name="writer">The writer to which to write the data</param>
        /// <param name="name">The name of element being written</param>
        /// <param name="type">The .net type of the element being written</param>
        /// <param name="content">The .net object corresponding to the element being written</param>
        private static void WriteElementStruct(XmlTextWriter writer, string name, Type type, object content)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "BKXmlSerializationUtil.WriteElementStruct - The type must not be 'null'");
            }

            writer.WriteStartElement(name);

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for (int i = 0, n = fields.Length; i < n; i++)
            {
                FieldInfo field = fields[i];

                WriteElementWithKnownType(writer, field.Name, field.FieldType, field.GetValue(content));
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Helper to write element type of .NET type
        /// </summary>
        /// <param name="writer">The writer to which to write the data</param>
        /// <param name="type">The .net type whose element is being started</param>
        private static void WriteElementType(XmlTextWriter writer, Type type)
        {
            string typeName = GetTypeName(type);
 
            writer.WriteStartElement(EscapeXmlElementName(typeName));
        }
        #endregion
        #endregion
    }
}
