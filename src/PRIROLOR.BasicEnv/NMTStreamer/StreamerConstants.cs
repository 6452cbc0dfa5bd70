/*
 * Holds the fixed identifiers of the streamer protocol as static read-only fields. These are GUIDs
 * for the main server, the supported protocol variants and the setting types; numbers for each
 * service endpoint and its messages; and blocks of segment message IDs for data transfer.
 * MessageIdResend derives a resend message ID from a base message ID or from a noise type.
 */
using System;

namespace NMTStreamer
{
    internal class StreamerConstants
    {
        // Main server ID
        public static readonly Guid MAIN_SERVER_ID = new Guid("51809432-b211-4ba7-b010-178a9856660a");

        // Supported protocols
        public static readonly Guid STREAMER_PROTOCOL_BASIC = new Guid("d1ff255f-68e8-450b-83a9-f1bb08bebf58");
        public static readonly Guid STREAMER_PROTOCOL_1 = new Guid("d688a9af-85f1-4075-8440-e3b99a6fc147");
        public static readonly Guid STREAMER_PROTOCOL_2 = new Guid("42398f31-d05c-4ee9-9687-2f99ad99391e");

        // Control service endpoint
        public static readonly UInt32 CONTROL_SERVICE_POINT = 0;

        // Control service messages
        public static readonly UInt32 TIME_SYNC_O_REQUEST_MESSAGE_ID = 2;
        public static readonly UInt32 TIME_SYNC_I_REPONSE_MESSAGE_ID = 3;
        public static readonly UInt32 KEEP_ALIVE_O_REQUEST_MESSAGE_ID = 4;
        public static readonly UInt32 KEEP_ALIVE_I_RESPONSE_MESSAGE_ID = 5;
        public static readonly UInt32 DISCONNECT_MESSAGE_ID = 6;
        public static readonly UInt32 VERSION_INFO_MESSAGE_ID = 7;
        public static readonly UInt32 TIME_INFO_MESSAGE_ID = 8;

        // Real time service endpoint
        public static readonly UInt32 REALTIME_SERVICE_POINT = 1;

        // Data service endpoints
        public static readonly UInt32 DATA_SERVICE_POINT = 2;

        // Setup service endpoint
        public static readonly UInt32 SETUP_SERVICE_POINT = 3;

        // Setup service messages
        public static readonly UInt32 SETUP_I_SETUP_MESSAGE_ID = 100;
        /// <summary>
        /// Message numbers repeat across endpoints: 100 is used by both the setup message and the
        /// on-demand command, and 120 and 121 appear under both on-demand and audio on-demand.
        /// </summary>
        public static readonly UInt32 SETUP_O_INVENTORY_MESSAGE_ID = 102;
        public static readonly Guid SETUP_SETTING_TYPE = new Guid("8f383ad6-4cc9-44da-a533-742b44d36ed0");
        public static readonly UInt32 RESOURCE_INFO_MESSAGE_ID = 103;
        public static readonly Guid RESOURCE_SETTING_TYPE = new Guid("dab83f53-30c7-420d-91a9-35917565ddca");

        /// <summary>
        /// Adds a fixed offset of 30, so setup message 100 maps to 130 and inventory message 102
        /// maps to 132.
        /// </summary>
        public static UInt32 MessageIdResend(UInt32 MessageId)
        {
            return MessageId + 30;
        }

        /// <summary>
        /// Uses the numeric value of the EnmNoiseTypes member plus 30, so a member with value 5
        /// yields 35.
        /// </summary>
        public static UInt32 MessageIdResend(EnmNoiseTypes ent)
        {
            return (UInt32)ent + 30;
        }

        // On demand service endpoint
        public static readonly UInt32 ON_DEMAND_SERVICE_POINT = 5;

        // On demand service messages
        public static readonly UInt32 ON_DEMAND_O_COMPLETE_MESSAGE_ID = 120;
        public static readonly UInt32 ON_DEMAND_O_INVENTORY_MESSAGE_ID = 121;
        public static readonly UInt32 ON_DEMAND_I_COMMAND_MESSAGE_ID = 100;
        public static readonly Guid ON_DEMAND_SETTING_TYPE = new Guid("ad51f39b-f5d6-4277-95a9-cf44e6107458");

        // Data transfer service
        public static readonly ushort RESEND_SEGMENT_MESSAGE_ID_MIN = 0;
        /// <summary>
        /// Four consecutive, non-overlapping blocks of 3750 IDs each cover 0 to 14999: resend
        /// 0–3749, on-demand 3750–7499, send-file 7500–11249 and noise acquisition 11250–14999. Any
        /// value in that span falls in exactly one block.
        /// </summary>
        public static readonly ushort RESEND_SEGMENT_MESSAGE_ID_MAX = 3749;
        public static readonly ushort ON_DEMAND_SEGMENT_MESSAGE_ID_MIN = 3750;
        public static readonly ushort ON_DEMAND_SEGMENT_MESSAGE_ID_MAX = 7499;
        public static readonly ushort SEND_FILE_SEGMENT_MESSAGE_ID_MIN = 7500;
        public static readonly ushort SEND_FILE_SEGMENT_MESSAGE_ID_MAX = 11249;
        public static readonly ushort NOISE_ACQUISITION_SEGMENT_MESSAGE_ID_MIN = 11250;
        public static readonly ushort NOISE_ACQUISITION_SEGMENT_MESSAGE_ID_MAX = 14999;


        // Audio on demand service endpoint
        public static readonly UInt32 AUDIO_ON_DEMAND_SERVICE_POINT = 7;

        // Audio on demand service messages
        public static readonly UInt32 AUDIO_ON_DEMAND_REQUEST_MESSAGE_ID = 120;
        public static readonly UInt32 AUDIO_ON_DEMAND_ERROR_REPONSE_MESSAGE_ID = 121;
        public static readonly UInt32 AUDIO_ON_DEMAND_READY_MESSAGE_ID = 122;

        // NMTData2 service endpoint
        public static readonly UInt32 NMT_DATA2_SERVICE_POINT = 9;
    }
}
