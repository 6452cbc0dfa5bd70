using System;

namespace NMTStreamer
{
    /// <summary>
    /// This class provides an interface to set and get service point numbers,
    /// message enumerations, and payload sizes for client messages.  The values
    /// provided to this class are shifted to have a 4 byte (32 bit) stream header
    /// which is returned by method toByteArray().  In the Type and CVT files, these
    /// subfields are bit encoded by 'idl_long_integer' size fields as follows: <P>
    /// 
    ///   idl_long_integer ServicePointNumber(5);<BR>
    ///   idl_long_integer MessageEnumeration(7);<BR>
    ///   idl_long_integer PayloadSize(20);
    /// 
    /// <B>The meaning and allowable ranges for each field are:</B>
    /// 
    /// <UL>
    ///   <LI><I>Service Point Number</I><BR>
    ///       This 5-bit integer designates the number of the service point for which
    ///       the message is intended. This number must be between 0 and 31, inclusive. <P>
    /// 
    ///   <LI><I>Message Enumeration</I><BR>
    ///       This 7-bit integer uniquely identifies the individual message within the
    ///       range of messages defined for the service point specified above.  This
    ///       number must be between 0 and 127, inclusive. <P>
    /// 
    ///   <LI><I>Payload Size</I><BR>
    ///       This 20-bit integer specifies the size, in octets, of the payload data
    ///       supplied with the message.  This number must be between 0 and 1048575,
    ///       inclusive. (It may be 0 for messages that have no payload data.)
    /// </UL>
    /// </summary>
    public class BasicHeader
    {
        /// <summary>
        /// These values specify the sizes of the header fields in bits.  The fields
        /// are allocated from least to most significant in the 'ServicePoint', then
        /// the 'Message', and finally the 'PayloadSize' fields.
        /// </summary>
        public  static readonly int m_cServicePoint = 5; // Bit allocation for 'ServicePoint'
        /// <summary>
        /// The header packs 5 + 7 + 20 = 32 bits, exactly one uint. PayloadSize occupies bits 0-19,
        /// Message bits 20-26, and ServicePoint bits 27-31.
        /// </summary>
        public  static readonly int m_cMessage =      7; // Bit allocation for 'Message'
        public  static readonly int m_cPayload =     20; // Bit allocation for 'PayloadSize'

        /// <summary>
        /// These values specify the maximum decimal value for each of the header fields.
        /// These values are (2 ** bit_size) - 1.
        /// </summary>
        public  static readonly uint m_maxServicePoint = (1u << m_cServicePoint) - 1u;
        /// <summary>
        /// The maximums work out to ServicePoint 31, Message 127 and PayloadSize 1048575. Each also
        /// serves as the unshifted mask for its field.
        /// </summary>
        public  static readonly uint m_maxMessage =      (1u << m_cMessage     ) - 1u;
        public  static readonly uint m_maxPayload =      (1u << m_cPayload     ) - 1u;

        /// <summary>
        /// This is the value of the hexadecimal stream header where the subfields have been
        /// bit-packed.
        /// </summary>
        protected uint m_header;

        /// <summary>
        /// This method returns the size of the Basic Header
        /// </summary>
        public static uint Size
        {
            get
            {
                return (uint)(sizeof(uint));
            }
        }

        /// <summary>
        /// This method returns the value of the Header
        /// </summary>
        /// <returns>Value of the Header as an uint</returns>
        public uint Header
        {
            get
            {
                return(m_header);
            }
        }
        /// <summary>
        /// This constructor accepts the actual byte value of the header as an uint.
        /// </summary>
        public BasicHeader(uint value)
        {
            m_header = value;
        }

        /// <summary>
        /// This constructor accepts the actual byte value of the header as an array of bytes
        /// </summary>
        public BasicHeader(byte[] data)
        {
            // The bytes are read little-endian, and exactly 4 are needed. Fewer throws
            // IndexOutOfRangeException, and any bytes past the fourth are ignored.
            m_header = (uint) data[0] | ((uint)data[1] << 8) | ((uint)data[2] << 16) | ((uint)data[3] << 24);
        }

        /// <summary>
        /// This constructor builds a basic header with all zeros in the data fields.
        /// </summary>
        public BasicHeader()
        {
            m_header = 0;
        }

        /// <summary>
        /// Accessor methods for each of the subfields of the stream header.  Exceptions are
        /// thrown if the input value is outside the bounds of the value range for that field.
        /// </summary>
        public uint ServicePoint
        {
            get
            {
                // ServicePoint sits in the top 5 bits, shifted by 7 + 20 = 27. For example, header
                // 0x18500010 gives 0x18500010 >> 27 = 3.
                return((m_header & (m_maxServicePoint << (m_cMessage+m_cPayload))) >> (m_cMessage+m_cPayload));
            }

            set
            {
                if(value < 0 || value > m_maxServicePoint) // Throw if out of range.
                    throw new ArgumentOutOfRangeException("value");

                // The field is cleared before the new value is ORed in, so old bits are never
                // merged into it. The other two fields stay untouched.
                m_header &= ~(m_maxServicePoint << (m_cMessage+m_cPayload)); // Clear field value.
                m_header |=  (value << (m_cMessage+m_cPayload)); // Set field value.
            }
        }

        public uint Message
        {
            get
            {
                // Message is shifted by 20. For example, header 0x18500010 gives (0x18500010 &
                // 0x07F00000) >> 20 = 5.
                return((m_header & (m_maxMessage << m_cPayload)) >> m_cPayload);
            }

            set
            {
                if(value < 0 || value > m_maxMessage) // Throw if out of range.
                    throw new ArgumentOutOfRangeException("value");

                m_header &= ~(m_maxMessage << m_cPayload); // Clear field value.
                m_header |=  (value << m_cPayload); // Set field value.
            }
        }

        public uint PayloadSize
        {
            get
            {
                // PayloadSize is the low 20 bits with no shift. For example, header 0x18500010
                // gives 0x10 = 16.
                return((m_header & m_maxPayload));
            }

            set
            {
                if(value < 0 || value > m_maxPayload) // Throw if out of range.
                    throw new ArgumentOutOfRangeException("value");

                m_header &= ~m_maxPayload; // Clear field value.
                m_header |=  value; // Set field value.
            }
        }

        /// <summary>
        /// Return the current header as an array of bytes.
        /// </summary>
        public byte[] ToByteArray()
        {
            // This writes the same little-endian order the byte[] constructor reads, so the two
            // round-trip. For example, header 0x18500010 becomes bytes 10 00 50 18.
            byte[] baByteArray = new byte[sizeof(uint)];

            baByteArray[0] = (byte)(m_header);
            baByteArray[1] = (byte)(m_header >> 8);
            baByteArray[2] = (byte)(m_header >> 16);
            baByteArray[3] = (byte)(m_header >> 24);

            return (baByteArray);
        }

        public override string ToString()
        {
            return (string.Format("BasicHeader(ServicePoint={0}, Message={1}, PayloadSize={2})", 
                ServicePoint, Message, PayloadSize));
        }
    }
}
