/*
 * Defines the change events sent to the client and their binary layout, using one shared
 * formatter. Each event starts with ticks and a sequence number, followed by a kind byte that
 * Create uses to build the matching subclass. The static Serialize writes an item count and then
 * each event as its own length-prefixed buffer, and trims the result. The static Deserialize reads
 * that layout back, decoding each event from its own buffer.
 */
using System;
using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Base class for observed change events (current only PARAMETER changes and
  /// TEMPLATE_LOADED events are observed
  /// </summary>
  public abstract class ChangeBase
  {
    protected ChangeBase() { }

    /// <summary>
    /// The kind byte that Create reads after the header: 0 a parameter change, 1 a template name.
    /// </summary>
    protected enum Type : byte { Parameter = 0, TemplateName = 1 }

    /// <summary>
    /// One formatter instance is shared by every event type, so encoding and decoding go through
    /// the same object.
    /// </summary>
    protected static IFormatter formatter = new BinaryFormatter();

    public long ticks;
    public int sequenceNumber;

    public abstract void Deserialize(byte[] stream, ref int offset);
    public virtual void Serialize(ref byte[] stream, ref int offset)
    {
      // Replaces whatever array the caller passed with a new 128-byte one and restarts at offset
      // 0, so each event is encoded into its own buffer.
      stream = new byte[128];
      offset = 0;
      formatter.WriteLong(ticks, ref stream, ref offset);
      formatter.WriteInt(sequenceNumber, ref stream, ref offset);
    }

    public static ChangeBase Create(byte[] stream, ref int offset)
    {
      long ticks = formatter.ReadLong(stream, ref offset);
      int sequenceNumber = formatter.ReadInt(stream, ref offset);
      byte type = formatter.ReadByte(stream, ref offset);
      ChangeBase ret = null;
      switch (type)
      {
        case 0: /// Parameter change
          ret = ParameterChangeBase.Create(stream, ref offset);
          break;
        case 1: /// template name
          ret = new TemplateName();
          ret.Deserialize(stream, ref offset);
          break;
      }
      // The header values read before the kind byte are copied onto the object that the
      // kind-specific code built.
      ret.ticks = ticks;
      ret.sequenceNumber = sequenceNumber;
      return ret;
    }

    public static ChangeBase[] Deserialize(byte[] stream)
    {
      int offset = 0;
      int n = formatter.ReadInt(stream, ref offset);
      ChangeBase[] changes = new ChangeBase[n];
      for (int i = 0; i < n; ++i)
      {
        byte[] stm = formatter.ReadBuffer(stream, ref offset);
        int off = 0;
        // Each event is decoded from its own buffer starting at offset 0, matching the way
        // Serialize wrote them.
        changes[i] = Create(stm, ref off);
      }
      return changes;
    }

    public static byte[] Serialize(ChangeBase[] changes)
    {
      byte[] stream = new byte[128];
      int offset = 0;
      formatter.WriteInt(changes.Length, ref stream, ref offset);
      foreach (ChangeBase change in changes)
      {
        byte[] stm = new byte[128];
        int off = 0;
        change.Serialize(ref stm, ref off);
        formatter.WriteBuffer(ref stream, ref offset, stm, off);
      }
      // The working array can be longer than the data written, so only the first offset bytes are
      // returned.
      byte[] new_stream = new byte[offset];
      Array.Copy(stream, 0, new_stream, 0, offset);
      return new_stream;
    }
  }

  /// <summary>
  /// Change event for a template being loaded
  /// </summary>
  public class TemplateName : ChangeBase
  {
    public string name;
    public override void Serialize(ref byte[] stream, ref int offset)
    {
      base.Serialize(ref stream, ref offset);
      // Kind byte 1 goes after the base header and before the name, which is the position Create
      // reads it from.
      formatter.WriteByte(1, ref stream, ref offset);
      formatter.WriteString(name, ref stream, ref offset);
    }

    public override void Deserialize(byte[] stream, ref int offset)
    {
      name = formatter.ReadString(stream, ref offset);
    }
  }
}
