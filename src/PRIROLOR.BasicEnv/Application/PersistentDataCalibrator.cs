/*
 * Holds one calibrator's stored settings, built either from explicit values or by reading the
 * child elements of a Calibrator element from an XML reader, and writes the same elements back
 * out. Child elements the reader does not recognise are kept in an XmlStorage and written again
 * after the known ones, so they survive a load and save. The SerialNo and ReferenceLevel setters
 * take the shared persistent data lock, store the value, save the owning calibration setup and
 * then raise a change event through the owning PersistentData.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Persistent information about a single calibrator.
	/// </summary>
	public class PersistentDataCalibrator : IPersistentDataCalibrator, IBKXmlSerializable
	{
		// Version identifier for serialization
		private const int version = 1;

		// User object for PersistentDataCalibrator change event handling
		private Object userObject = null;

		/// <summary>
		/// Owning setup; the setters save through it and reach the shared lock and change events
		/// through its PersistentData, so it must be set before any setter runs.
		/// </summary>
		private PersistentDataCalibrationSetup calibrationSetup;

		// Family
		private FamilyEnum family;
		
		// Calibrator information
		private PersistentDataCalibratorType calibratorType;
		private string calibratorTypeString;
		private bool useAutoDetect;
		private string serialNo = "";
		private double referenceLevel;

		/// <summary>
		/// Starts true and is cleared only while loading, when the family text is unrecognised or
		/// the reference level cannot be parsed.
		/// </summary>
		private bool isValid = true;

		private bool isPart;

		// Calibrator selection
		internal bool isSelected;

		// For unknown future serialization
		private XmlStorage	xmlStorage;
	
		/// <summary>
		/// Constructor (for new persistent data).
		/// </summary>
		/// <param name="family"></param>
		/// <param name="calibratorType"></param>
		/// <param name="useAutoDetect"></param>
		/// <param name="serialNo"></param>
		/// <param name="referenceLevel"></param>
		internal PersistentDataCalibrator(PersistentDataCalibrationSetup calibrationSetup, FamilyEnum family, PersistentDataCalibratorType calibratorType, string calibratorTypeString, bool useAutoDetect, string serialNo, double referenceLevel, bool isPart, bool isSelected)
		{
			// Values are stored as given; calibratorType is not derived from calibratorTypeString
			// here, so callers must pass a matching pair.
			this.calibrationSetup = calibrationSetup;
			this.family = family;
			this.calibratorType = calibratorType;
			this.calibratorTypeString = calibratorTypeString;
			this.useAutoDetect = useAutoDetect;
			this.serialNo = serialNo;
			this.referenceLevel = referenceLevel;
			this.isSelected = isSelected;
			this.isPart = isPart;
		}

		/// <summary>
		/// Forwards to the concrete PersistentData owned by the setup, passing null for its fourth
		/// argument.
		/// </summary>
		private void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, object userObject)
		{
			PersistentData pd = (PersistentData)calibrationSetup.PersistentData;
			pd.OnChanged(objectType, changedObject, eventType, null, userObject);
		}

		/// <summary>
		/// Only the four listed strings map to named types; anything else, for example "ABC", gives
		/// Custom while the raw string stays in calibratorTypeString and is what gets saved.
		/// </summary>
		private PersistentDataCalibratorType CalibratorTypeStringToEnum(string type)
		{
			switch(type)
			{
				case "4231": return PersistentDataCalibratorType.Type4231;
				case "4294": return PersistentDataCalibratorType.Type4294;
				case "3541": return PersistentDataCalibratorType.Type3541;
				case "4297": return PersistentDataCalibratorType.Type4297;
				default: break;
			}
			return PersistentDataCalibratorType.Custom;
		}

		#region Loading of PersistentData

		/// <summary>
		/// Deserialize calibrator information in the form: <Calibrator> ... </Calibrator>
		/// </summary>
		/// <param name="reader"></param>
		internal PersistentDataCalibrator(PersistentDataCalibrationSetup calibrationSetup, BKXmlTextReader reader)
		{
			this.calibrationSetup = calibrationSetup;
			this.xmlStorage = null;

			#region Deserialize calibrator
			// Counts open elements, starting at 1 for the enclosing Calibrator element, so the
			// loop ends on its matching end tag. For <Family>Microphone</Family> the start tag
			// raises the count to 2, the value is read, and the next Read returns the end tag,
			// dropping it back to 1.
			int tagCount = 1;
			while(tagCount > 0 && reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.EndElement:{
						if(--tagCount == 0)
						{
							// Done reading calibrator.
						}
						break;}
					case XmlNodeType.Element:{
						// Empty elements have no end tag, so they are skipped without changing the
						// count.
						if(reader.IsEmptyElement)
							break;
						
						tagCount++;
						
						// Read element name
						string elementName = reader.Name;

						switch(elementName)
						{
							case "Version": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
								}
								break;}
							case "Family": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									string tmp = reader.Value;
									// Compared against the same names that Family.ToString()
									// writes on save.
									if(tmp == "Accelerometer")
										this.family = FamilyEnum.Accelerometer;
									else if(tmp == "Auxiliary")
										this.family = FamilyEnum.Auxiliary;
									else if(tmp == "Microphone")
										this.family = FamilyEnum.Microphone;
									else
									{
										// A saved FamilyEnum.Unknown is written as "Unknown" and
										// so also lands here on reload.
										this.family = FamilyEnum.Unknown;
										this.isValid = false;
									}
								}
								break;}
							case "CalibratorType": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									this.calibratorTypeString = reader.Value;
									this.calibratorType = CalibratorTypeStringToEnum(this.calibratorTypeString);
								}
								break;}
							case "UseAutoDetect": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									this.useAutoDetect = (reader.Value == "1");
								}
								break;}
							case "SerialNo": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									this.serialNo = reader.Value;
								}
								break;}
							case "ReferenceLevel": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									string tmp = reader.Value;
									// A failed parse leaves referenceLevel at its default of 0 and
									// marks the calibrator invalid.
									try
									{
										this.referenceLevel = Double.Parse(tmp, CultureInfo.InvariantCulture);
									}
									catch(Exception)
									{
										this.isValid = false;
									}
								}
								break;}
							case "IsSelected": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									this.isSelected = (reader.Value == "1");
								}
								break;}
							case "IsPart": {
								reader.Read();
								if(reader.NodeType == XmlNodeType.Text)
								{
									// Read value
									this.isPart = (reader.Value == "1");
								}
								break;}
							// Unrecognised elements are handed to XmlStorage so they can be
							// written back unchanged by BKXmlSerialize.
							default: {
								if(this.xmlStorage == null)
									this.xmlStorage = new XmlStorage();
								this.xmlStorage.Read(elementName, reader);
								break;}
						}
						// When an element has no text, the Read above already moved onto its end
						// tag, which the loop will not see, so it is counted here.
						if(reader.NodeType == XmlNodeType.EndElement)
							tagCount--;
						
						break;}
				}
			}

			#endregion
		}

		#endregion

		#region Saving of PersistentData

		public void BKXmlSerialize(XmlTextWriter writer)
		{			
			// Version
			writer.WriteStartElement("Version");
			// The reader steps past the Version value without using it.
			writer.WriteString(version.ToString());
			writer.WriteEndElement();

			// Family
			writer.WriteStartElement("Family");
			writer.WriteString(this.family.ToString());
			writer.WriteEndElement();

			// CalibratorType
			writer.WriteStartElement("CalibratorType");
			writer.WriteString(this.calibratorTypeString);
			writer.WriteEndElement();

			// UseAutoDetect
			writer.WriteStartElement("UseAutoDetect");
			writer.WriteString(this.useAutoDetect ? "1" : "0");
			writer.WriteEndElement();

			// SerialNo
			writer.WriteStartElement("SerialNo");
			writer.WriteString(this.serialNo);
			writer.WriteEndElement();

			// ReferenceLevel
			writer.WriteStartElement("ReferenceLevel");
			// The "R" format with the invariant culture gives text that Double.Parse in the
			// loading constructor turns back into the same double.
			writer.WriteString(this.referenceLevel.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			// IsSelected
			writer.WriteStartElement("IsSelected");
			writer.WriteString(isSelected ? "1" : "0");
			writer.WriteEndElement();

			// IsPart
			writer.WriteStartElement("IsPart");
			writer.WriteString(this.isPart ? "1" : "0");
			writer.WriteEndElement();

			// Unknown tags are written
			if(this.xmlStorage != null)
				this.xmlStorage.Write(writer);
		}

		#endregion

		#region IPersistentDataCalibrator implementation
		public FamilyEnum Family
		{
			get
			{
				return this.family;
			}
		}

		public PersistentDataCalibratorType CalibratorType
		{
			get
			{
				return this.calibratorType;
			}
		}

		public string CalibratorTypeString
		{
			get
			{
				return this.calibratorTypeString;
			}
		}

		public bool UseAutoDetect
		{
			get
			{
				return this.useAutoDetect;
			}
		}

		public string SerialNo
		{
			get
			{
				return this.serialNo;
			}
			set
			{
				// The comparison makes an unchanged value return without saving or raising an
				// event; the event is raised only after the lock is released.
				lock(this.PersistentData.LockObject)
				{
					if (this.serialNo == value)
						return;

					this.serialNo = value;
					this.calibrationSetup.SaveCalibrationSetup();
				}

				this.OnChanged(PersistentDataObjectType.Calibrator, this, PersistentDataCalibratorEventType.Changed, this.userObject);
			}
		}
		
		public double ReferenceLevel
		{
			get
			{
				return this.referenceLevel;
			}
			set
			{
				lock(this.PersistentData.LockObject)
				{
					// Exact double comparison, so any difference at all triggers a save and an
					// event.
					if (this.referenceLevel == value)
						return;

					this.referenceLevel = value;
					this.calibrationSetup.SaveCalibrationSetup();
				}

				this.OnChanged(PersistentDataObjectType.Calibrator, this, PersistentDataCalibratorEventType.Changed, this.userObject);
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}
		}

		public bool IsValid
		{
			get
			{
				return this.isValid;
			}
		}

		public bool IsPart
		{
			get
			{
				return this.isPart;
			}
		}

		/// <summary>
		/// Comes from the owning setup, which supplies the lock object used by the setters.
		/// </summary>
		public IPersistentData PersistentData
		{
			get
			{
				return this.calibrationSetup.PersistentData;
			}
		}

		/// <summary>
		/// Passed along with each change event this object raises; it is not written by
		/// BKXmlSerialize.
		/// </summary>
		public Object UserObject
		{
			get 
			{ 
				return this.userObject; 
			}
			set 
			{
				this.userObject = value;
			}
		}
		#endregion
	}

	/// <summary>
	/// An IOException subtype that carries only a message.
	/// </summary>
	public class PersistentDataInvalidDeviceException : System.IO.IOException
	{
		public PersistentDataInvalidDeviceException(string message) : base(message) {}
	}
}
