/*
 * Serializes the current UTC time as eight little-endian UInt16 fields, 16 bytes in all, in the
 * same field order that TimeSyncResponse reads and that the SYSTEMTIME structure uses.
 */
using System;
using System.IO;

namespace NMTStreamer
{
	internal class SystemTime
	{
		public SystemTime()
		{
		}

		public byte[] ToByteArray()
		{
			DateTime now = DateTime.UtcNow;
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write((UInt16)now.Year);
					bw.Write((UInt16)now.Month);
					// DayOfWeek casts to 0 for Sunday through 6 for Saturday.
					bw.Write((UInt16)now.DayOfWeek);
					bw.Write((UInt16)now.Day);
					bw.Write((UInt16)now.Hour);
					bw.Write((UInt16)now.Minute);
					bw.Write((UInt16)now.Second);
					bw.Write((UInt16)now.Millisecond);

					return ms.ToArray();
				}
			}
		}
	}
}
