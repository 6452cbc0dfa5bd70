/*
 * Holds a name, a format string and an IValueFormat, readable through INamedFormat and, with the
 * value format cast to IValueFormatCOM, through COM. There are no setters, so the fields change
 * only in constructors. The public three-argument constructor rejects a blank name or format and a
 * null value format; the parameterless and deserialization constructors skip these checks. Binary
 * and XML serialization write Version, ValueFormat, Name and Format, and the matching constructors
 * read them back in that order.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
	//  CLASS: NamedFormat
	// ------------------------------------------------------------------ 
    //  <summary>
    //      Contains a custom named string format and an IValueFormat object to produce the format.
    //  </summary>
	// ******************************************************************
	//
    [ProgId( "BKPlatform.NamedFormat" )]
    [ClassInterface( ClassInterfaceType.None )]
    [Guid( "5C07E512-8C4E-4498-BE78-2A66C1C3CFD0" )]
    [ComVisible( true )]
	public class NamedFormat :
        INamedFormat,
        INamedFormatCOM,
        ISerializable,
        IBKXmlSerializable
    {
        #region Private data

        /// <summary>
        /// Parsed with Int32.Parse by both readers. A value below 1 makes them return before any
        /// field is read.
        /// </summary>
        protected const string version = "1";

        private IValueFormat valueFormat;
        private string name;
        private string fmt;

        #endregion

        #region ISerializable implementation
        
        public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Version", version );
            // The value format is stored as an object graph, so whatever implementation is
            // assigned must itself be serializable by the formatter in use.
            info.AddValue( "ValueFormat", valueFormat );
            info.AddValue( "Name", name );
            info.AddValue( "Format", fmt );
        }

        #endregion

        #region BKXmlSerializable implementation
        //
        // ******************************************************************
        // FUNCTION: IBKXmlSerializable::BKXmlSerialize
        // ******************************************************************
        //

        public virtual void BKXmlSerialize( System.Xml.XmlTextWriter xmlTextWriter )
        {
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Version", version );
            BKXmlSerializationUtil.WriteElementWithType( xmlTextWriter, "ValueFormat", valueFormat );
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Name", name );
            // Element order must match the reads in the XML constructor, which takes ValueFormat,
            // Name and Format in sequence.
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Format", fmt );
        }

        #endregion

        #region INamedFormat implementation

        public IValueFormat ValueFormat
        {
            get { return valueFormat; }
        }
        
        public string Name
        {
            get { return name; }
        }

    	public string Format
        {
            get { return fmt; }
        }

        #endregion

        #region INamedFormatCOM implementation

        [DispId( 1610743808 )]
        IValueFormatCOM INamedFormatCOM.ValueFormat
        {
            // A direct cast: it returns null when no value format is set and throws
            // InvalidCastException if the stored object does not also implement IValueFormatCOM.
            get { return (IValueFormatCOM) ValueFormat; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves all three fields null, so Name, Format and ValueFormat return null until
        /// deserialization fills them.
        /// </summary>
        public NamedFormat()
        {
        }

        public NamedFormat( string name, string fmt, IValueFormat valueFormat )
        {
            // An empty string is rejected like null, and both cases raise ArgumentNullException.
            if( name == null || name.Length == 0 )
            {
                throw new ArgumentNullException( "name", "A named format must have a non-blank name" );
            }

            if( fmt == null || fmt.Length == 0 )
            {
                throw new ArgumentNullException( "fmt", "A named format must have a non-blank format specification" );
            }

            if( valueFormat == null )
            {
                throw new ArgumentNullException( "valueFormat", "A named format must have a non-null ValueFormat implemention" );
            }

            this.name = name;
            this.fmt = fmt;
            this.valueFormat = valueFormat;
        }

        public NamedFormat( SerializationInfo info, StreamingContext context )
        {
            // Unlike DateTimeZone, no default version is substituted here, so a missing Version
            // key surfaces as the SerializationException from GetString.
            string valueVersion = info.GetString( "Version" );
            int version = Int32.Parse( valueVersion );

            if( version < 1 )
            {
                return;
            }

            valueFormat = (IValueFormat) info.GetValue( "ValueFormat", typeof( IValueFormat ) );
            name = info.GetString( "Name" );
            fmt = info.GetString( "Format" );
        }

        public NamedFormat( BKXmlTextReader xmlReader )
        {
            // Version is read with ReadElementString, not the optional reader, so no default of
            // "1" applies here.
            string valueVersion = BKXmlSerializationUtil.ReadElementString( xmlReader, "Version" );
            int version = Int32.Parse( valueVersion );

            if( version < 1 )
            {
                return;
            }

            // 'name' and 'fmt' are private data and can only be changed internally
            valueFormat = (IValueFormat) BKXmlSerializationUtil.ReadElementWithType( xmlReader, "ValueFormat" );
            name = BKXmlSerializationUtil.ReadElementString( xmlReader, "Name" );
            fmt = BKXmlSerializationUtil.ReadElementString( xmlReader, "Format" );
        }

        #endregion
    }
}
