namespace NMTStreamer
{
    /// <summary>
    /// First message of a payload sent in segments: the PartialPayload_Header layout (segment
    /// message id with the high bit set, segment count, time begin, time end, total payload size;
    /// 24 bytes). The segments that follow carry the same segment message id.
    /// </summary>
    public class SegmentHeaderMessage : StreamerMessage
    {
        private ushort m_segmentCount;

        /// <summary>
        /// Bytes of payload carried by one segment.
        /// </summary>
        public static int SegmentDataSize
        {
            get { return PartialPayload_Header.MaxSegmentSize; }
        }

        public SegmentHeaderMessage(uint servicePoint, uint idMessage, MessagePriority priority, ushort segmentMessageId,
            long timeBegin, long timeEnd, uint payloadLength)
            : this(servicePoint, idMessage, priority, new PartialPayload_Header(segmentMessageId, timeBegin, timeEnd, payloadLength))
        {
        }

        private SegmentHeaderMessage(uint servicePoint, uint idMessage, MessagePriority priority, PartialPayload_Header header)
            : base(servicePoint, idMessage, header.ToByteArray(), priority)
        {
            m_segmentCount = header.Segments;
        }

        public ushort SegmentCount
        {
            get { return m_segmentCount; }
        }
    }
}
