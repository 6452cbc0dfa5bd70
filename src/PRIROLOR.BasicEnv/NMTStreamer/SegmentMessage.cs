using System;

namespace NMTStreamer
{
    /// <summary>
    /// One segment of a payload announced by a SegmentHeaderMessage: segment message id, segment
    /// number (both UInt16, little-endian), then length bytes of the payload from offset.
    /// </summary>
    public class SegmentMessage : StreamerMessage
    {
        public SegmentMessage(uint servicePoint, uint idMessage, MessagePriority priority, ushort segmentMessageId,
            ushort segmentNumber, byte[] buffer, int offset, int length)
            : base(servicePoint, idMessage, BuildPayload(segmentMessageId, segmentNumber, buffer, offset, length), priority)
        {
        }

        private static byte[] BuildPayload(ushort segmentMessageId, ushort segmentNumber, byte[] buffer, int offset, int length)
        {
            byte[] payload = new byte[4 + length];
            Array.Copy(BitConverter.GetBytes(segmentMessageId), 0, payload, 0, 2);
            Array.Copy(BitConverter.GetBytes(segmentNumber), 0, payload, 2, 2);
            Array.Copy(buffer, offset, payload, 4, length);
            return payload;
        }
    }
}
