namespace NMTStreamer
{
  /*  Header fields for partial payload assembly. A large raw payload, say a live image, might have 11000 bytes. A single relay can only carry MaxSegmentSize bytes of payload, so this has to be broken up, and each
   *  segment sent individually.
   *  
   *  So each relay begins with a header. We want to be able to process the header in a stream, that is, when we block read from the stream, we can read only the header, to find which message needs reassembling.
   *  
   *  Each header has a message index, the number of segments, the time range of the message and the total payload size. Retrieving a segment from
   *  the original message payload is implemented in PartialPayload_Segment.
   */
  internal class PartialPayload_Header
  {
    ushort m_messageIndex;
    ushort m_segments;
    long m_timeBegin;
    long m_timeEnd;
    uint m_payloadSize;

    /// <summary>
    /// Both the header's segment count and the slicing in PartialPayload_Segment derive from this
    /// value, so changing it changes how many segments a payload needs.
    /// </summary>
    public static ushort MaxSegmentSize = 256;
    public static ushort MaxMessageIndex = 32768; // We can only use 15 bits for messageIndex

    public PartialPayload_Header(ushort messageIndex, long timeBegin, long timeEnd, uint payloadSize)
    {
      m_messageIndex = messageIndex;
      m_timeBegin = timeBegin;
      m_timeEnd = timeEnd;
      m_payloadSize = payloadSize;
      // Rounds up so a partial tail still gets a segment, e.g. 11000 / 256 = 42.97, giving 43
      // segments. A payload size of zero gives zero segments.
      m_segments = (ushort)System.Math.Ceiling((double)payloadSize / (double)MaxSegmentSize);
    }

    /// <summary>
    /// Since this is the first part of an streaming in-relay payload, we set the high-order bit of messageIndex to indicate
    /// that this is the initial relay.
    /// </summary>
    public byte[] ToByteArray()
    {
      using (System.IO.MemoryStream mo = new System.IO.MemoryStream())
      using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(mo))
      {
        // 32768 is bit 15, so OR-ing it in sets the high-order bit that marks the initial relay.
        // The message index itself must therefore fit in 15 bits.
        ushort messageIndex = (ushort)(m_messageIndex | MaxMessageIndex);
        // The layout is fixed at 2+2+8+8+4 = 24 bytes, written little-endian by BinaryWriter, so
        // it can be block-read from a stream.
        bw.Write(messageIndex);
        bw.Write(m_segments);
        bw.Write(m_timeBegin);
        bw.Write(m_timeEnd);
        bw.Write(m_payloadSize);
        return mo.ToArray();
      }
    }

    public ushort Segments
    {
      get
      {
        return m_segments;
      }
    }

    public long TimeBegin
    {
      get
      {
        return m_timeBegin;
      }
    }

    public long TimeEnd
    {
      get
      {
        return m_timeEnd;
      }
    }

    public uint PayloadSize
    {
      get
      {
        return m_payloadSize;
      }
    }

    public ushort MessageIndex
    {
      get
      {
        return m_messageIndex;
      }
    }
  }
}
