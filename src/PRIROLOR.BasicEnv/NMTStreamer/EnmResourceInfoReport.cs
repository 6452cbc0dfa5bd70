/*
 * Holds the device's resource description and writes it to a fixed 41-byte binary payload. The
 * description is the measurement setup id, four-part hardware and software versions, transducer
 * type and input, correction filter, microphone sensitivity, weather station and GPS kind. The
 * constructor accepts only the resource information type, and only non-null version arrays of
 * exactly VersionLength entries. The report marks a single instant, so TimeEnd returns TimeBegin,
 * and neither time is written to the payload.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace NMTStreamer
{
	/// <summary>
	/// Represents the resource information to be streamed between the device and the
	/// server.
	/// </summary>
	public class EnmResourceInfoReport : EnmReportBase
	{
		/// <summary>
		/// Each enum in this class is written as one byte of its underlying value. Reordering or
		/// inserting members without explicit values therefore changes the payload bytes.
		/// </summary>
		public enum CorrectionFilterType
		{
			Uncompensated,
			Type4184,
			Type4189,
			Type4189_Frontal,
			Type4189_Frontal_Windscreen_UA_0459,
			Type4189_Frontal_Windscreen_UA_0237,
			Type4189_Random,
			Type4189_Random_Windscreen_UA_0459,
			Type4189_Random_Windscreen_UA_0237,
			Type4952_Incidence_0,
			Type4952_Incidence_90,
			Type4952_Random,
			Type4184A_Incidence_0,
			Type4184A_Incidence_90
		}

		public enum GPSType
		{
			Unknown,
			None,
			ZZ0229
		}

		public enum TransducerInputType
		{
			Unspecified,
			TopSocket,
			RearSocket
		}

		public enum TransducerType
		{
			Microphone = 0,
			Accelerometer = 1,			
			Direct = 2,
			/// <summary>
			/// 255 is the largest value that passes unchanged through the byte cast in ToByteArray.
			/// </summary>
			Unknown = 255 // used to indicate when the transducer is unknown, unspecified... etc.
		}

		public enum WeatherStationType
		{
			Unknown,
			None,
			WXT510,
			WMT50,
			WMT520
		}

		/// <summary>
		/// sizeof hardware and software version.
		/// </summary>
		public static readonly int VersionLength = 4;

		protected Int64								m_TimeBegin;
		protected Guid								m_measurementSetupId;
		protected UInt16[]							m_hardwareVersion;
		protected UInt16[]							m_softwareVersion;
		protected TransducerType					m_transducerType;
		protected TransducerInputType				m_transducerInput;
		protected CorrectionFilterType				m_correctionFilter;
		protected float								m_microphoneSensitivity;
		protected WeatherStationType				m_weatherStation;
		protected GPSType							m_GPS;

		/// <summary>
		/// The only field that can be changed after construction; a new id changes the first 16
		/// bytes of the next ToByteArray result.
		/// </summary>
		public Guid MeasurementSetupId
		{
			set { m_measurementSetupId = value; }
			get { return m_measurementSetupId; }
		}

		/// <summary>
		/// Returns the stored array itself, which is the array the caller passed to the
		/// constructor. A change made through either reference therefore shows in later payloads.
		/// </summary>
		public UInt16[] HardwareVersion
		{
			get { return m_hardwareVersion; }
		}

		public UInt16[] SoftwareVersion
		{
			get { return m_softwareVersion; }
		}

		public TransducerType GetTransducerType
		{
			get { return m_transducerType; }
		}

		public TransducerInputType GetTransducerInputType
		{
			get { return m_transducerInput; }
		}

		public CorrectionFilterType GetCorrectionFilter
		{
			get { return m_correctionFilter; }
		}

		public float MicrophoneSensitivity
		{
			get { return m_microphoneSensitivity; }
		}

		public WeatherStationType GetWeatherStation
		{
			get { return m_weatherStation; }
		}

		public GPSType GPS
		{
			get { return m_GPS; }
		}

		public EnmResourceInfoReport(EnmNoiseTypes ent,
								Int64 TimeBegin,
								Guid MeasurementSetupId,
								UInt16[] HardwareVersion,
								UInt16[] SoftwareVersion,
								TransducerType Transducer,
								TransducerInputType TransducerInput,
								CorrectionFilterType CorrectionFilter,
								float MicrophoneSensitivity,
								WeatherStationType WeatherStation,
								GPSType GPS
								) : base(ent)
		{
			if (ent != EnmNoiseTypes.RESOURCE_INFORMATION_TYPE)
				throw (new ArgumentException(ToString() + " " + ent));

			m_TimeBegin = TimeBegin;
			m_measurementSetupId = MeasurementSetupId;

			if (HardwareVersion == null)
				throw (new ArgumentNullException(ToString() + " HardwareVersion"));
			// Each version must hold exactly 4 entries, which fixes its share of the payload at 8
			// bytes.
			if (VersionLength != HardwareVersion.Length)
				throw (new RankException(ToString() + " HardwareVersion"));
			m_hardwareVersion = HardwareVersion;

			if (SoftwareVersion == null)
				throw (new ArgumentNullException(ToString() + " SoftwareVersion"));
			if (VersionLength != SoftwareVersion.Length)
				throw (new RankException(ToString() + " SoftwareVersion"));
			m_softwareVersion = SoftwareVersion;

			m_transducerType = Transducer;
			m_transducerInput = TransducerInput;
			m_correctionFilter = CorrectionFilter;
			m_microphoneSensitivity = MicrophoneSensitivity;
			m_weatherStation = WeatherStation;
			m_GPS = GPS;
		}

		/// <summary>
		/// Stream the object into an array.
		/// </summary>
		/// <returns>Byte array representing the object.</returns>
		public override byte[] ToByteArray()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					// Layout: the 16-byte Guid, 4 + 4 UInt16 version parts (16 bytes), three enum
					// bytes, the float sensitivity (4), then two enum bytes. That gives 16 + 16 +
					// 3 + 4 + 2 = 41 bytes.
					bw.Write(m_measurementSetupId.ToByteArray());

					foreach (UInt16 h in m_hardwareVersion)
						bw.Write(h);
					foreach (UInt16 s in m_softwareVersion)
						bw.Write(s);

					bw.Write((byte)m_transducerType);
					bw.Write((byte)m_transducerInput);
					bw.Write((byte)m_correctionFilter);
					bw.Write(m_microphoneSensitivity);
					bw.Write((byte)m_weatherStation);
					bw.Write((byte)m_GPS);

					// ToArray copies the written bytes before the writer and the stream are
					// disposed.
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
			return m_TimeBegin;
		}
	}
}
