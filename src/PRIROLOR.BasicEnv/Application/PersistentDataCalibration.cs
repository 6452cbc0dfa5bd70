/*
 * Holds one calibration record (sensitivity, calibration and phase-calibration time stamps, serial
 * numbers, phase corrections and residual intensity index arrays) and converts it to and from XML.
 * The restoring constructor reads child elements until the enclosing element closes. It marks the
 * record invalid when a value cannot be parsed, and keeps unrecognised elements in an XmlStorage
 * so BKXmlSerialize can write them back. Several setters save the whole history through
 * calibrationHistory.LoadSaveCalibrationHistory and then raise a Changed notification through the
 * owning PersistentData. The constructor that creates a new record leaves calibrationHistory
 * unset, so those setters depend on it being assigned afterwards. The deviation properties compare
 * sensitivity in dB against other records of the same history.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Text;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataCalibration: IBKXmlSerializable, IPersistentDataCalibration
	{

		#region private fields
		/// <summary>
		/// Format number written as the text of the Version element.
		/// </summary>
		private const int version=1;

		/// <summary>
		/// Passed as the userObject argument of every Changed notification raised by the setters.
		/// </summary>
		private object userObject;

		/// <summary>
		/// Owning history. The saving setters, the deviation properties and OnChanged all go
		/// through it, so each of them throws if it is null.
		/// </summary>
		internal PersistentDataCalibrationHistory calibrationHistory;

		private DateTimeZone calibrationTimeZone;
		private double sensitivity;
		/// <summary>
		/// Starts true and is only ever cleared, by the reading constructor, when a value fails to
		/// parse or Input/CalibrationType text is not recognised.
		/// </summary>
		private bool isValid = true;
		private string preampSerialNo = "";
		private string user;
		private InputEnum  input;
		private PersistentDataCalibrationType calibrationType;
		private bool isCalibrated;
		private string calibratorSerialNo = "";
		private string comment = "";

		/// <summary>
		/// Collects elements the reading constructor does not recognise, so they are written back
		/// unchanged at the end of BKXmlSerialize. It stays null when there were none.
		/// </summary>
		private XmlStorage xmlStorage;

		private DateTimeZone phaseCalibrationTimeZone;
		private double acousticPhaseCorrectionLF;
		private double acousticPhaseCorrectionHF;
		/// <summary>
		/// Each array is stored in XML as a count followed by the values, separated by ';'. See
		/// ValuesToString.
		/// </summary>
		private short[] pressureResidualIntensityIndexOctaves;
		private short[] pressureResidualIntensityIndexThirdOctaves;

		#endregion

		#region constructors
		// This constructor shall be called by PersistentDataCalibrationHistory when creating a new Calibration.
		internal PersistentDataCalibration(DateTimeZone calibrationTimeZone, double sensitivity, DateTimeZone phaseCalibrationTimeZone, short[] pressureResidualIntensityIndexOctaves, short[] pressureResidualIntensityIndexThirdOctaves, double acousticPhaseCorrectionHF, double acousticPhaseCorrectionLF, 
			string preampSerialNo, string user, InputEnum input, 
			PersistentDataCalibrationType calibrationType, bool isCalibrated, string calibratorSerialNo, 
			string comment)
		{
			// no calibrationHistory is set here...

			this.calibrationTimeZone = (DateTimeZone)calibrationTimeZone.Clone(); 
			// The time zone argument was cloned above, so later changes the caller makes to its
			// object do not reach this record.
			this.sensitivity = sensitivity;
			this.preampSerialNo = preampSerialNo;
			this.user=user;
			this.input = input;
			this.calibrationType = calibrationType;
			this.isCalibrated = isCalibrated;
			this.calibratorSerialNo = calibratorSerialNo;
			this.comment = comment;

			this.phaseCalibrationTimeZone = (DateTimeZone)phaseCalibrationTimeZone.Clone();
			// The arrays are kept by reference, not copied, so the caller and this record share
			// the same short[] instances.
			this.pressureResidualIntensityIndexOctaves = pressureResidualIntensityIndexOctaves;
			this.pressureResidualIntensityIndexThirdOctaves = pressureResidualIntensityIndexThirdOctaves;
			this.acousticPhaseCorrectionHF = acousticPhaseCorrectionHF;
			this.acousticPhaseCorrectionLF = acousticPhaseCorrectionLF;
		}

		// This constructor shall only be used for dummy calibrations that are not used or added in the calibrationHistory!!
		internal PersistentDataCalibration(PersistentDataCalibrationHistory calibrationHistory)
		{
			// Sets the history so saving setters and OnChanged work, then fills every field with a
			// neutral default. The acoustic phase corrections keep their default of 0.
			this.calibrationHistory = calibrationHistory;

			this.calibrationTimeZone = new DateTimeZone();
			this.sensitivity = 0;
			this.preampSerialNo = "";
			this.user = "";
			this.input = InputEnum.Direct;
			this.calibrationType = PersistentDataCalibrationType.Internal;
			this.isCalibrated = false;
			this.calibratorSerialNo = "";
			this.comment = "";

			this.phaseCalibrationTimeZone = new DateTimeZone();
			// Default residual intensity tables are the 6 mm tables from
			// PersistentDataMicrophonePartTransducer, shared by reference.
			this.pressureResidualIntensityIndexOctaves = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexOctaves6mm;
			this.pressureResidualIntensityIndexThirdOctaves = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexThirdOctave6mm;
		}

		/// <summary>
		/// Forwards to the owning PersistentData with null as its fourth argument. The cast
		/// requires calibrationHistory.PersistentData to be a PersistentData instance.
		/// </summary>
		void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, object userObject)
		{
			((PersistentData)calibrationHistory.PersistentData).OnChanged(objectType, changedObject, eventType,null,userObject);
		}


		// this constructor shall be called by PersistentDataCalibrationHistory when restoring a Calibration from the calibrationHistory.xml file.
		internal PersistentDataCalibration(PersistentDataCalibrationHistory calibrationHistory, BKXmlTextReader reader)
		{
			// Defaults are set first, so any element missing from the XML leaves the corresponding
			// field at these values.
			this.calibrationHistory = calibrationHistory;
			this.calibrationTimeZone = new DateTimeZone();
			this.phaseCalibrationTimeZone = new DateTimeZone();
			this.pressureResidualIntensityIndexOctaves = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexOctaves6mm;
			this.pressureResidualIntensityIndexThirdOctaves = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexThirdOctave6mm;
			this.acousticPhaseCorrectionHF = 0.0;
			this.acousticPhaseCorrectionLF = 0.0;

			// Stays false unless an IsCalibrated element holds exactly "True". The check after the
			// loop can still change it.
			this.isCalibrated = false;

			string readString;
			// The reader is expected to sit inside the calibration's own element, hence depth
			// starts at 1. Each non-empty child start adds one and each end element subtracts one,
			// so the loop stops at the end tag of the enclosing element.
			int depth = 1;
			bool isCalibratedElementFound = false;

			xmlStorage = null;

			while (depth > 0 && reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Self-closing elements such as <Comment/> are skipped completely: no
						// depth change and no field change.
						if (!reader.IsEmptyElement)
						{
							depth++;

							string name = reader.Name;
							switch (name)
							{
								case "Version":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
										readString = reader.Value;
									break;
								case "CalibrationTimeZone":
									// A time zone element that fails to parse marks the record
									// invalid and leaves the field unchanged; here that means
									// calibrationTimeZone keeps its default.
									try
									{
										this.calibrationTimeZone = new DateTimeZone(reader);
										reader.Read();
									}
									catch (Exception)
									{
										isValid = false;
									}
									break;
								case "Sensitivity":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										try
										{
											// Invariant culture matches the "R" round-trip format
											// used by BKXmlSerialize, so the stored double reads
											// back exactly whatever the machine's locale.
											this.sensitivity =
												Double.Parse(readString,
												             CultureInfo.InvariantCulture);
										}
										catch (Exception)
										{
											isValid = false;
										}
									}
									break;
								case "PreampSerialNo":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
										this.preampSerialNo = reader.Value;
									break;
								case "User":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
										this.user = reader.Value;
									break;
								case "Input":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										// Matching is exact and case-sensitive. BKXmlSerialize
										// writes enum names, so "TopSocket" round-trips. Any other
										// text gives Unknown and an invalid record.
										if (readString == "Direct")
											this.input = InputEnum.Direct;
										else if (readString == "TopSocket")
											this.input = InputEnum.TopSocket;
										else
										{
											this.input = InputEnum.Unknown;
											this.isValid = false;
										}
									}
									break;
								case "CalibrationType":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										// The accepted strings equal the enum names written by
										// calibrationType.ToString(). Any other text, including
										// "Unknown" itself, sets Unknown and clears isValid.
										if (readString == "External")
											this.calibrationType = PersistentDataCalibrationType.External;
										else if (readString == "Internal")
											this.calibrationType = PersistentDataCalibrationType.Internal;
										else if (readString == "PhaseCalib")
											this.calibrationType = PersistentDataCalibrationType.PhaseCalib;
										else if (readString == "PhaseVerify")
											this.calibrationType = PersistentDataCalibrationType.PhaseVerify;
										else if (readString == "PhaseCheck")
											this.calibrationType = PersistentDataCalibrationType.PhaseCheck;
										else if (readString == "Check")
											this.calibrationType = PersistentDataCalibrationType.Check; 
										else
										{
											this.isValid = false;
											this.calibrationType = PersistentDataCalibrationType.Unknown;
										}
									}
									break;
								case "IsCalibrated":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										// bool.ToString writes "True" or "False". Any text other
										// than "True" leaves the flag false, but still counts as
										// the element being present.
										if (readString == "True")
											this.isCalibrated = true;
										isCalibratedElementFound = true;
									}
									break;
								case "CalibratorSerialNo":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
										this.calibratorSerialNo = reader.Value;
									break;
								case "Comment":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
										this.comment = reader.Value;
									break;
								case "PhaseCalibrationTimeZone":
									try
									{
										this.phaseCalibrationTimeZone = new DateTimeZone(reader);
										reader.Read();
									}
									catch (Exception)
									{
										isValid = false;
									}
									break;
								case "AcousticPhaseCorrectionHF":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										try
										{
											this.acousticPhaseCorrectionHF =
												Double.Parse(readString, CultureInfo.InvariantCulture);
										}
										catch (Exception)
										{
											isValid = false;
										}
									}
									break;
								case "AcousticPhaseCorrectionLF":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										try
										{
											this.acousticPhaseCorrectionLF =
												Double.Parse(readString,
												             CultureInfo.InvariantCulture);
										}
										catch (Exception)
										{
											isValid = false;
										}
									}
									break;
								case "PResidualIntensityIndex1_1":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										// Unlike the numeric fields there is no try/catch here, so
										// a malformed list throws out of the constructor.
										this.pressureResidualIntensityIndexOctaves = StringToValues(readString);
									}
									break;
								case "PResidualIntensityIndex1_3":
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										readString = reader.Value;
										this.pressureResidualIntensityIndexThirdOctaves = StringToValues(readString);
									}
									break;
								
								default:
									// The storage is created on the first unknown element. It
									// receives the element name with the reader positioned on that
									// start element.
									if (xmlStorage == null)
										xmlStorage = new XmlStorage();
									xmlStorage.Read(name, reader);
									break;
							}

							// When a case's Read lands on the end tag, for example for an empty
							// <User></User>, that end tag is consumed here. For a normal
							// <User>x</User> the case stops on the text, and the end tag is
							// counted by the outer EndElement case on the next Read.
							if (reader.NodeType == XmlNodeType.EndElement)
								depth--;
						}
						break;
				
					case XmlNodeType.EndElement:
						depth--;
						break;
				}
			}

			// Records with no IsCalibrated element count as calibrated only when their type is
			// External. Every other type stays uncalibrated.
			if (!isCalibratedElementFound)
			{
				if (this.calibrationType == PersistentDataCalibrationType.External)
				{
					this.isCalibrated = true;
				}
			}
	 
		}

		/// <summary>
		/// Writes only the child elements, in a fixed order. The caller writes the enclosing
		/// element. The reader accepts the children in any order.
		/// </summary>
		public void BKXmlSerialize(XmlTextWriter writer)
		{
			writer.WriteStartElement("Version");
			writer.WriteString(version.ToString()); 
			writer.WriteEndElement();

			// A time stamp is nested as DateTime/Value/ticks/Int64, followed by TimeZoneIndex and
			// UseDST inside the same CalibrationTimeZone element.
			writer.WriteStartElement("CalibrationTimeZone");
			writer.WriteStartElement("DateTime");
			writer.WriteStartElement("Value");
			writer.WriteStartElement("ticks");

			BKXmlSerializationUtil.WriteElement(writer, "Int64", calibrationTimeZone.DateTime.Ticks);

			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			BKXmlSerializationUtil.WriteElement(writer, "TimeZoneIndex", calibrationTimeZone.TimeZone.Index);
			BKXmlSerializationUtil.WriteElement(writer, "UseDST", calibrationTimeZone.UseDaylightSaving);
			writer.WriteEndElement();

			writer.WriteStartElement("Sensitivity");
			writer.WriteString(sensitivity.ToString("R", CultureInfo.InvariantCulture));             
			writer.WriteEndElement();

			writer.WriteStartElement("PreampSerialNo");
			writer.WriteString(preampSerialNo); 
			writer.WriteEndElement();

			writer.WriteStartElement("User");
			writer.WriteString(user); 
			writer.WriteEndElement();

			writer.WriteStartElement("Input");
			// Direct is written as a literal. Every other value uses its enum name, which the
			// reader accepts only for Direct and TopSocket.
			if (input == InputEnum.Direct)
				writer.WriteString("Direct"); 
			else
				writer.WriteString(input.ToString()); 
			writer.WriteEndElement();

			writer.WriteStartElement("CalibrationType");
			writer.WriteString(calibrationType.ToString()); 
			writer.WriteEndElement();

			writer.WriteStartElement("IsCalibrated");
			writer.WriteString(isCalibrated.ToString()); 
			writer.WriteEndElement();

			writer.WriteStartElement("CalibratorSerialNo");
			writer.WriteString(calibratorSerialNo); 
			writer.WriteEndElement();
          
			writer.WriteStartElement("Comment");
			writer.WriteString(comment); 
			writer.WriteEndElement();


			writer.WriteStartElement("PhaseCalibrationTimeZone");
			writer.WriteStartElement("DateTime");
			writer.WriteStartElement("Value");
			writer.WriteStartElement("ticks");

			BKXmlSerializationUtil.WriteElement(writer, "Int64", phaseCalibrationTimeZone.DateTime.Ticks);

			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			BKXmlSerializationUtil.WriteElement(writer, "TimeZoneIndex", phaseCalibrationTimeZone.TimeZone.Index);
			BKXmlSerializationUtil.WriteElement(writer, "UseDST", phaseCalibrationTimeZone.UseDaylightSaving);
			writer.WriteEndElement();

			writer.WriteStartElement("AcousticPhaseCorrectionHF");
			writer.WriteString(acousticPhaseCorrectionHF.ToString("R", CultureInfo.InvariantCulture));             
			writer.WriteEndElement();

			writer.WriteStartElement("AcousticPhaseCorrectionLF");
			writer.WriteString(acousticPhaseCorrectionLF.ToString("R", CultureInfo.InvariantCulture));             
			writer.WriteEndElement();

			// A null array writes no element, so reading that XML back yields the 6 mm default
			// table instead of null.
			if(this.pressureResidualIntensityIndexOctaves != null)
			{
				writer.WriteStartElement("PResidualIntensityIndex1_1");
				writer.WriteString(ValuesToString(this.pressureResidualIntensityIndexOctaves));
				writer.WriteEndElement();
			}
			if(this.pressureResidualIntensityIndexThirdOctaves != null)
			{
				writer.WriteStartElement("PResidualIntensityIndex1_3");
				writer.WriteString(ValuesToString(this.pressureResidualIntensityIndexThirdOctaves));
				writer.WriteEndElement();
			}
			// Preserved unknown elements are always written after all known ones.
			if (xmlStorage != null)
				xmlStorage.Write(writer);

		}

		/// <summary>
		/// Produces the count followed by each value, every one preceded by ';'. Example: {3, -2}
		/// gives "2;3;-2", and an empty array gives "0".
		/// </summary>
		private string ValuesToString(short[] values) 
		{
			int size = values.Length;
			StringBuilder sb = new StringBuilder("");
			sb.Append(size.ToString());

			for(int n = 0;n < size;n++)
			{
				sb.Append(";");
				sb.Append(values.GetValue(n).ToString());
			}
			return sb.ToString();
		}
		/// <summary>
		/// Inverse of ValuesToString: "2;3;-2" gives {3, -2}. The count is parsed as a short, so it
		/// must fit in -32768..32767; a negative count throws. Fields beyond the count are ignored,
		/// and too few fields throw IndexOutOfRangeException.
		/// </summary>
		private short[] StringToValues(string values) 
		{
			string[] splitValues = values.Split(new Char[] {';'});
			int size = (int)short.Parse(splitValues[0]);
			short[] arrValues = new short[size];

			for(int n = 0;n < size;n++)
			{
				arrValues[n] = short.Parse(splitValues[n+1]);
			}
			return arrValues;
		}

		#endregion

		#region public implementation



		public DateTimeZone CalibrationTimeZone
		{
			get { return calibrationTimeZone; }
			set 
			{
				// Copies the value through the DateTimeZone copy constructor. There is no equality
				// check, so every assignment saves the history and notifies.
				this.calibrationTimeZone = new DateTimeZone(value);
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
			}
		}

		public double Sensitivity 
		{
			get { return sensitivity; }
			set 
			{
				// Exact double comparison: assigning the same value does nothing, including no
				// save.
				if(sensitivity == value)
					return;
				sensitivity = value;
				// The value is also pushed to the history's current calibration, and that record's
				// time stamp is replaced with a fresh DateTimeZone. When this record is the
				// current one, the nested Sensitivity set stops at the equality check, but the
				// time stamp set still saves and notifies before the save below.
				calibrationHistory.CurrentCalibration.Sensitivity = sensitivity;
				calibrationHistory.CurrentCalibration.CalibrationTimeZone = new DateTimeZone();
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
			}
		}

		public string PreampSerialNo 
		{
			get { return preampSerialNo; }
			set 
			{
				if(preampSerialNo == value)
					return;
				preampSerialNo = value;
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
			}
		}

		/// <summary>
		/// No setter exists: the user is set only through the constructors or the XML.
		/// </summary>
		public string User 
		{
			get { return user; }
		}
  
		/// <summary>
		/// This setter, like those of CalibrationType, IsCalibrated, the phase corrections and the
		/// arrays, neither saves nor notifies. The change reaches the file only when something else
		/// saves the history.
		/// </summary>
		public InputEnum Input 
		{
			get { return input; }
			set 
			{ 
				input = value;
			}
		}

		public PersistentDataCalibrationType CalibrationType 
		{
			get { return calibrationType; }
			set { calibrationType = value; }
		}

		public bool IsCalibrated 
		{
			get { return isCalibrated; }
			set { isCalibrated = value; }
		}

		public string CalibratorSerialNo 
		{
			get { return calibratorSerialNo; }
			set 
			{ 
				if(calibratorSerialNo == value)
					return;
				calibratorSerialNo = value;
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
			}
		}

		public string Comment
		{
			get { return comment; }
			set 
			{ 
				if(comment == value)
					return;
				comment = value;
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
				
			}
		}

		/// <summary>
		/// Sensitivity is converted to dB relative to 0.001. Example: 0.05 gives 20*log10(50) ≈
		/// 33.98 dB, and an initial 0.045 gives ≈ 33.06 dB, so the result is ≈ 0.92 dB. Returns NaN
		/// when the history has no initial calibration; a sensitivity of 0 gives an infinite dB
		/// value.
		/// </summary>
		public double DeviationFromInitial 
		{
			get 
			{
				IPersistentDataCalibration initialCalibration = calibrationHistory.InitialCalibration;
				if(initialCalibration == null)
					return Double.NaN;

				double dB = 20*Math.Log10(this.sensitivity/0.001);
				double initialdB = 20*Math.Log10(initialCalibration.Sensitivity/0.001);
 
				return (dB - initialdB);
			}
		}

		/// <summary>
		/// Compares this record with the one that follows it in the history's collection, using the
		/// same dB conversion as DeviationFromInitial. Returns NaN when this record sits at the
		/// last position.
		/// </summary>
		public double DeviationFromLast 
		{
			get 
			{
				PersistentDataCalibrationCollection calibrations = (PersistentDataCalibrationCollection)this.calibrationHistory.Calibrations;
				int index = calibrations.IndexOf(this);
				int count = calibrations.Count;
				if(index >= count-1)
					return Double.NaN;

				double dB = 20*Math.Log10(this.sensitivity/0.001);
				double lastdB = 20*Math.Log10(calibrations[index+1].Sensitivity/0.001);
 
				return (dB - lastdB);
			}
		}

		public object UserObject
		{
			get {return userObject;}
			set { userObject = value;}
		}

		/// <summary>
		/// False when the reading constructor met an unparseable or unrecognised value. Read-only
		/// from outside.
		/// </summary>
		public bool IsValid
		{
			get { return isValid; }
		}


		public DateTimeZone PhaseCalibrationTimeZone
		{
			get { return phaseCalibrationTimeZone; }
			set 
			{
				// Same behaviour as CalibrationTimeZone: the value is copied, then the history is
				// saved and Changed is raised on every assignment.
				this.phaseCalibrationTimeZone = new DateTimeZone(value);
				calibrationHistory.LoadSaveCalibrationHistory();
				OnChanged(PersistentDataObjectType.Calibration, this, PersistentDataCalibrationEventType.Changed, userObject);
			}
		}

		public double AcousticPhaseCorrectionLF 
		{
			get { return acousticPhaseCorrectionLF; }
			set { acousticPhaseCorrectionLF = value; }
		}

		public double AcousticPhaseCorrectionHF 
		{
			get { return acousticPhaseCorrectionHF; }
			set { acousticPhaseCorrectionHF = value; }
		}

		public short[] PressureResidualIntensityIndexOctaves 
		{
			get { return this.pressureResidualIntensityIndexOctaves; }
			set { this.pressureResidualIntensityIndexOctaves = value; }
		}

		public short[] PressureResidualIntensityIndexThirdOctaves 
		{
			get { return this.pressureResidualIntensityIndexThirdOctaves; }
			set { this.pressureResidualIntensityIndexThirdOctaves = value; }
		}

		#endregion
	}
}
