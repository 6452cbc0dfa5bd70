namespace NMTStreamer
{
  /*  This class encapsulates segment retrieval from a partial message payload.
   *  
   *  Each segment so extracted carries the message index, the segment number and a slice of the raw payload itself.
   */
  internal class PartialPayload_Segment
  {
    ushort m_segments;
    ushort m_messageIndex;
    uint m_payloadOffset;
    ushort m_segment;

    byte[] m_payload;
    public PartialPayload_Segment(ushort segments, ushort messageIndex, byte[] payload)
    {
      m_segments = segments;
      m_messageIndex = messageIndex;
      m_payload = payload;

      m_payloadOffset = 0;
      m_segment = 0;
    }

    /// <summary>
    /// Segment numbers start at 0 and rise by one per call. Each result is a 2-byte index, a 2-byte
    /// segment number, then payload bytes.
    /// </summary>
    public byte[] GetNextSegment()
    {
      byte[] segment = null;

      using (System.IO.MemoryStream mo = new System.IO.MemoryStream())
      using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(mo))
      {
        bw.Write(m_messageIndex);
        bw.Write(m_segment);
        // Only the final segment can be short, e.g. 11000 bytes gives 42 full segments and a last
        // one of 248 bytes.
        if ((m_payloadOffset + PartialPayload_Header.MaxSegmentSize)  <= m_payload.Length)
          bw.Write(m_payload, (int)m_payloadOffset, (int)PartialPayload_Header.MaxSegmentSize);
        else
          bw.Write(m_payload, (int)m_payloadOffset, (int)(m_payload.Length - m_payloadOffset));

        m_payloadOffset += PartialPayload_Header.MaxSegmentSize;
        ++m_segment;

        segment = mo.ToArray();
      }

      return segment;
    }
  }
}
