using System;
using System.Data.SqlTypes;
using System.IO;

namespace NMTStreamer
{
    /// <summary>
    /// Container to hold information about a particular setting
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Size of the header structure preceding the document payload,
        /// with no byte padding, in the order provided by the device
        ///    Int64 <= TimeBegin
        ///    Int64 <= TimeEnd
        ///    GUID  <= Type
        ///    GUID  <= ID
        /// </summary>
        public static readonly int PayloadSize = 2 * sizeof( Int64 ) + 2 * 16 * sizeof( byte );

        /// <summary>
        /// The UID that identifies the settings, reported by the device.
        /// Because this is intended for long-term storage, and may cross time synchronizations,
        /// it is not possible for the device manager to predict this value.
        /// </summary>
        protected Guid m_id;

        /// <summary>
        /// Guid identifying the type of Document
        /// </summary>
        protected Guid   m_type;

        /// <summary>
        /// local .NET DateTime Ticks value for the beginning of time for these settings
        /// </summary>
        protected Int64  m_timeBegin;

        /// <summary>
        /// local .NET DateTime Ticks value for the end of time for these settings
        /// </summary>
        protected Int64  m_timeEnd;

        /// <summary>
        /// The XML document provided by the device
        /// </summary>
        protected byte[] m_doc;

        public Setting( Guid id, Guid type, Int64 timeBegin, Int64 timeEnd, byte[] doc )
		{
            m_id = id;
            m_type = type;
            m_timeBegin = timeBegin;
            m_timeEnd = timeEnd;
            m_doc = doc;
        }

        /// <summary>
        /// The buffer layout is two Int64 times, the type GUID, the ID GUID, then the XML document,
        /// 48 bytes of header in all.
        /// </summary>
        public Setting( byte[] setupPayload )
        {
            // A buffer shorter than the header leaves every field at its default: empty GUIDs,
            // zero times and a null document.
            if( PayloadSize <= setupPayload.Length )
            {
                using( MemoryStream ms = new MemoryStream( setupPayload ) )
                {
                    using( BinaryReader reader = new BinaryReader( ms ) )
                    {
                        m_timeBegin = reader.ReadInt64();
                        m_timeEnd = reader.ReadInt64();
                        // Guid(byte[]) reads the bytes in the platform's mixed-endian GUID order,
                        // so the device must send them in that order.
                        m_type = new Guid( reader.ReadBytes( 16 ) );
                        m_id = new Guid( reader.ReadBytes( 16 ) );
                        // A buffer of exactly 48 bytes has no document and leaves m_doc null.
                        if( PayloadSize < setupPayload.Length )
                        {
                            // For example, a 300-byte payload gives a 252-byte document.
                            int documentLength = setupPayload.Length - PayloadSize;
                            m_doc = new byte[documentLength];
                            Array.Copy( setupPayload, PayloadSize, m_doc, 0, documentLength );
                        }
                    }
                }
            }
        }

        public Guid Id
        {
            get { return m_id; }
        }

        public Guid Type
        {
            get { return m_type; }
        }

        public Int64 TimeBegin
        {
            get { return m_timeBegin; }
        }

        public Int64 TimeEnd
        {
            get { return m_timeEnd; }
        }

        public byte[] Document
        {
            get { return m_doc; }
        }
    }
}
