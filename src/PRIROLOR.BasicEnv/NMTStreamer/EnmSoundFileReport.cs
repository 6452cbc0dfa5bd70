/*
 * Carries a sound file's status code, type byte and path for a time span. These round-trip through
 * a payload of the status byte, the type byte and the path as UTF-16 little-endian text. One
 * constructor takes the fields and accepts only the event and short file report types. The other
 * rebuilds the fields from such a payload, with the times passed separately.
 */
using System;
using System.IO;
using System.Text;

namespace NMTStreamer
{
	public class EnmSoundFileReport: EnmReportBase
	{
		protected long m_TimeBegin;
		protected long m_TimeEnd;
		protected byte m_StatusCode;
		protected byte m_Type;
		protected string m_SoundFilePath;

		public EnmSoundFileReport(EnmNoiseTypes ent,
									long timeBegin, 
									long timeEnd, 
									byte statusCode,
									byte type, 
									string soundFilePath
									) : base(ent)
		{
			if (ent != EnmNoiseTypes.EVENT_FILE_REPORT_TYPE
				&& ent != EnmNoiseTypes.SHORT_FILE_REPORT_TYPE)
			{
				throw (new ArgumentException(ToString() + " " + ent));
			}
			m_TimeBegin = timeBegin;
			m_TimeEnd = timeEnd;
			m_StatusCode = statusCode;
			m_Type = type;			
			m_SoundFilePath = soundFilePath;
		}
		
		public EnmSoundFileReport(
			EnmNoiseTypes ent,
			long timeBegin,
			long timeEnd,
			byte[] payload
			) : base(ent)
		{
			m_TimeBegin = timeBegin;
			m_TimeEnd = timeEnd;

			using (MemoryStream ms = new MemoryStream(payload))
			{
				using (BinaryReader reader = new BinaryReader(ms))
				{
					m_StatusCode = reader.ReadByte();
					m_Type = reader.ReadByte();
					// Every byte after the two header bytes belongs to the path, so a 2-byte
					// payload gives an empty path. For example, a 12-byte payload gives a
					// 5-character path.
					byte[] stringArray = reader.ReadBytes((int)(ms.Length - 2));
					m_SoundFilePath = Encoding.Unicode.GetString(stringArray, 0, stringArray.Length);
				}
			}
		}

		public override byte[] ToByteArray()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write(m_StatusCode);
					bw.Write(m_Type);
					bw.Write(Encoding.Unicode.GetBytes(m_SoundFilePath));

					return ms.ToArray();
				}
			}
		}

		public override long TimeBegin()
		{
			return m_TimeBegin;
		}
		
		public override long TimeEnd()
		{
			return m_TimeEnd;
		}

		public string SoundFilePath
		{
			get	{ return m_SoundFilePath; }
		}

		public byte StatusCode
		{
			get { return m_StatusCode; }
		}

		public byte Type
		{
			get { return m_Type; }
		}

	}
}
