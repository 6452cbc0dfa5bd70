/*
 * Serializes parameter changes as a header followed by a value-type byte and a bool, string or
 * byte-array value. The header holds the change kind, collection, name index and part. Each
 * subclass's Serialize calls the base first, so the header always precedes its type byte. Create
 * reads the fields in that same order and picks the subclass from the type byte. It then lets that
 * subclass read only the value, and assigns the header fields itself.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
	#region ParameterChangeBase
    public abstract class ParameterChangeBase : ChangeBase
    {
		public int collection;
		public int nameIndex;
		public int part;

		/// <summary>
		/// The value-type byte that Create reads after the header fields.
		/// </summary>
		protected enum ParameterType : byte { Bool = 0, String = 1, ByteArray = 2 }

		public override void Serialize(ref byte[] stream, ref int offset)
		{
			base.Serialize(ref stream, ref offset);

			formatter.WriteByte((byte)Type.Parameter, ref stream, ref offset);
			// The collection is stored in a single byte, so only 0 to 255 round-trip; for example,
			// 300 is written as 44.
			formatter.WriteByte((byte)collection, ref stream, ref offset);
			formatter.WriteInt(nameIndex, ref stream, ref offset);
			formatter.WriteInt(part, ref stream, ref offset);
		}

		/// <summary>
		/// Create expects offset to sit just past the change-kind byte, because its first read is
		/// the collection byte.
		/// </summary>
		public static ParameterChangeBase Create(byte[] stream, ref int offset)
		{
			int c = formatter.ReadByte(stream, ref offset);
			int n = formatter.ReadInt(stream, ref offset);
			int p = formatter.ReadInt(stream, ref offset);

			byte valType = formatter.ReadByte(stream, ref offset);
			ParameterChangeBase item = null;

			// A type byte other than 0, 1 or 2 leaves item null, so the Deserialize call below
			// throws.
			switch(valType)
			{
				case 0:
				item = new BoolParameterChange();
					break;

				case 1:
					item = new StringParameterChange();
					break;

				case 2:
					item = new ByteArrayParameterChange();
					break;
			}

			// Deserialize reads only the value, so the header fields read above are assigned
			// afterwards.
			item.Deserialize(stream, ref offset);
			item.collection = c;
			item.nameIndex = n;
			item.part = p;

			return item;
		}
	}
	#endregion

	#region BoolParameterChange
	public class BoolParameterChange : ParameterChangeBase
	{
		public bool val;

		public override void Serialize(ref byte[] stream, ref int offset)
		{
			// The base header is written before the type byte, matching the order in which Create
			// reads them back.
			base.Serialize(ref stream, ref offset);
			formatter.WriteByte((byte)ParameterType.Bool, ref stream, ref offset);
			formatter.WriteBool(val, ref stream, ref offset);
		}

		public override void Deserialize(byte[] stream, ref int offset)
		{
			val = formatter.ReadBool(stream, ref offset);
		}
	}
    #endregion

	#region StringParameterChange
	public class StringParameterChange : ParameterChangeBase
	{
		public string val;

		public override void Serialize(ref byte[] stream, ref int offset)
		{
			base.Serialize(ref stream, ref offset);
			formatter.WriteByte((byte)ParameterType.String, ref stream, ref offset);
			formatter.WriteString(val, ref stream, ref offset);
		}

		public override void Deserialize(byte[] stream, ref int offset)
		{
			val = formatter.ReadString(stream, ref offset);
		}
	}
	#endregion

    #region ByteArrayParameterChange
    public class ByteArrayParameterChange : ParameterChangeBase
	{
		public byte[] val;

		public override void Serialize(ref byte[] stream, ref int offset)
		{
			base.Serialize(ref stream, ref offset);
			formatter.WriteByte((byte)ParameterType.ByteArray, ref stream, ref offset);
			formatter.WriteByteArray(val, ref stream, ref offset);
		}

		public override void Deserialize(byte[] stream, ref int offset)
		{
			val = formatter.ReadByteArray(stream, ref offset);
		}
    }
    #endregion
}
