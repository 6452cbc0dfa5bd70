using System;
using ProtoBuf;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    /// <summary>
    /// Values are fixed in the protobuf contract. Renaming members keeps the wire format, but
    /// changing values does not.
    /// </summary>
    [ProtoContract]
    public enum ItemTypes {
        [ProtoEnum(Name = "File", Value = 0)]
        File,
        [ProtoEnum(Name = "Directory", Value = 1)]
        Directory
    }

    /// <summary>
    /// Codes carried in Message.MessageType, grouped by range: below 64 link control, 64 to 67
    /// transfer control, 128 up content. Both peers must use the same values.
    /// </summary>
    public static class MessageTypes
    {
        // Link Negotiation
        public const UInt16 LINK_NEGOTIATE   = 0;
        public const UInt16 DEBUG_INFO       = 1;
        public const UInt16 SET              = 2;
        public const UInt16 ALL              = 10;
        public const UInt16 DISCONNECT       = 11;
        public const UInt16 HELLO            = 12;

        // Init
        public const UInt16 INIT             = 64;
        public const UInt16 CANCEL           = 65;
        public const UInt16 PAUSE            = 66;
        public const UInt16 RESUME           = 67;

        // File transfer specifics
        public const UInt16 FILE_HEADER      = 128;
        public const UInt16 FILE_FRAGMENT    = 129;

        // Names the file transfer code uses for the codes above: the header starts a transfer,
        // the fragments carry its data, the receiver answers the header with INIT and ends an
        // unfinished transfer with CANCEL (both carry the adapter ID).
        public const UInt16 FILE_TRANSFER_MESSAGE       = FILE_HEADER;
        public const UInt16 FILE_DATA_MESSAGE           = FILE_FRAGMENT;
        public const UInt16 FILE_REQUEST_MORE_FRAGMENTS = INIT;
        public const UInt16 FILE_END_TRANSFER           = CANCEL;

        // Dir transfer specifics
        public const UInt16 LIST_DIR         = 130;
        public const UInt16 LIST_RESPONSE    = 131;
        public const UInt16 GET_REQUEST      = 132;
    }
}
