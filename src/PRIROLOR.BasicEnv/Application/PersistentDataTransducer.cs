/*
 * Holds one transducer's settings and keeps them in an XML storage file. The file-based
 * constructor parses that file into fields. Elements it does not recognise go first to the
 * ExtraReadTransducerData hook and otherwise into an XmlStorage bag. SaveTransducer rewrites the
 * file from the fields, then adds the hook's extra data and that bag. Several public setters share
 * one sequence: return if the value is unchanged, assign and save under the PersistentData lock,
 * then raise a change event through the owning PersistentData after the lock is released. The
 * calibration history is loaded lazily from a sibling file and cached through a weak reference.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Two instances are equal when they have the same exact type and the same filename. Sorting
	/// compares creation times.
	/// </summary>
	public class PersistentDataTransducer : IComparable, IPersistentDataTransducer
	{
		/// <summary>
		/// Written as the text of the Version element by SaveTransducer.
		/// </summary>
		internal const int version = 1;

		internal bool	isCCLDPowered;
		internal string	serialNo = "";
		internal string	name = "";
		/// <summary>
		/// Lets the calibration history be collected when no caller holds it. CalibrationHistory
		/// rebuilds it from its file on the next access after collection.
		/// </summary>
		private System.WeakReference calibrationHistory;
		/// <summary>
		/// Starts true and is cleared by any parse problem: wrong root element, unknown family or
		/// unit, unparsable sensitivity, or an I/O or malformed-XML error.
		/// </summary>
		private bool isValid = true;
		/// <summary>
		/// Passed through unchanged with every change event this class raises.
		/// </summary>
		private object userObject;
		internal string	description = "";
		private PersistentDataTransducerDatabase transducerDatabase;
		// The name of the storage file containing the transducer data
		internal string filename;
		// Where the transducer was created
		internal DateTimeZone creationTimeZone;
		/// <summary>
		/// Stays null until the reader meets an element that neither this class nor the
		/// ExtraReadTransducerData hook handles. When not null, its contents are appended at the
		/// end of each saved file.
		/// </summary>
		private XmlStorage xmlStorage;
		// Is the transducer automatically generated
		internal bool	isTemporary;
		internal double nominalSensitivity;
		internal SensitivityUnitEnum	sensitivityUnit;
		internal FamilyEnum	family;
		internal bool	isNoneTransducer;
		// Non temporary transducer id
		internal string notTemporaryTransducerId;

		internal XmlStorage XmlStorage
		{
			get { return this.xmlStorage; }
			set { this.xmlStorage = value; }
		}

		/// <summary>
		/// Builds an empty transducer for a file name without touching storage. The creation time
		/// zone comes from a fresh DateTimeZone.
		/// </summary>
		internal PersistentDataTransducer(PersistentDataTransducerDatabase transducerDatabase, string fileName)
		{
			this.transducerDatabase = transducerDatabase;
			this.filename = fileName;
			this.creationTimeZone = new DateTimeZone();
		}
		
		/// <summary>
		/// Reads the transducer from an existing storage file. Failures never throw out of here:
		/// they leave IsValid false and keep whatever fields were already read.
		/// </summary>
		internal PersistentDataTransducer(PersistentDataTransducerDatabase transducerDatabase, PRIROLOR.BasicEnv.Storage.IStorageFile file)
		{
			// Element nesting depth. It starts at 1 because the root Transducer element is
			// consumed before the loop, and the loop ends when it drops back to 0.
			int i = 1;
			this.Filename = file.Name;
			this.TransducerDatabase = transducerDatabase;
			this.XmlStorage = null;
			string fullFilename = file.BeginDiskAccess(FileAccess.ReadWrite);
			BKXmlTextReader reader = null;
			try
			{
				reader = new BKXmlTextReader(fullFilename);
				reader.Read();
				// On a foreign root element the object is marked invalid and parsing stops. The
				// return still runs the finally block, so the reader is closed and disk access
				// ended.
				if(reader.Name != "Transducer")
				{
					this.name = "????";
					this.IsValid = false;
					return;
				}
					
				// Loop through the transducer data
				while(i > 0 && reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element :
							// An empty element such as <Name/> has no end tag, so counting it
							// would leave the depth permanently too high.
							if(!reader.IsEmptyElement)
							{
								i++;
								string nodeName = reader.Name;
								switch(nodeName)
								{
									case "Version" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string v = reader.Value;
										}
										break;
									}
									case "IsNoneTransducer" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string s = reader.Value;
											// Only the exact text 1 means true; any other text,
											// including true, means false.
											this.IsNoneTransducer = (s == "1");
										}
										break;
									}
									case "DirectTransducer" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string d = reader.Value;
										}
										break;
									}
									case "SerialNo" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
											this.serialNo = reader.Value;
										break;
									}
									case "Name" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
											this.name = reader.Value;
										break;
									}
									case "Family" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string fam = reader.Value;
											// Only the three listed spellings are accepted.
											// Anything else sets the family to Unknown and marks
											// the transducer invalid.
											if(fam == "Accelerometer")
												this.family = FamilyEnum.Accelerometer;
											else if(fam == "Auxiliary")
													this.family = FamilyEnum.Auxiliary;
												else
												{
													if(fam == "Microphone")
														this.family = FamilyEnum.Microphone;
													else
													{
														this.family = FamilyEnum.Unknown;
														this.isValid = false;
													}
												}
										}
										break;
									}
									case "NominalSensitivity" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string s = reader.Value;
											try
											{
												// Invariant culture matches the round-trip format
												// used when saving, so a decimal point is read the
												// same on every locale. On failure the field keeps
												// its previous value, zero for a new object.
												this.nominalSensitivity = double.Parse(s, CultureInfo.InvariantCulture);
											}
											catch(Exception)
											{
												this.IsValid = false;
											}
										}
										break;
									}
									case "SensitivityUnit" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											// Each unit has a prefixed and an unprefixed spelling
											// that map to the same enum value, e.g. both mV_Pa and
											// V_Pa give V_Pa.
											switch(reader.Value)
											{
												case "mV_Pa":
												case "V_Pa":
													this.sensitivityUnit = SensitivityUnitEnum.V_Pa;
													break;
												case "mV_ms2":
												case "V_ms2":
													this.sensitivityUnit = SensitivityUnitEnum.V_ms2;
													break;
												case "pC_ms2":
												case "C_ms2":
													this.sensitivityUnit = SensitivityUnitEnum.C_ms2;
													break;
												case "V_V":
													this.sensitivityUnit = SensitivityUnitEnum.V_V;
													break;
												default:
													this.sensitivityUnit = SensitivityUnitEnum.Unknown;
													this.IsValid = false;
													break;
											}
										}
										break;
									}
									case "IsCCLDPowered" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string s = reader.Value;
											this.isCCLDPowered = (s == "1");
										}
										break;
									}
									case "Description" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
											this.description = reader.Value;
										break;
									}
									case "NotTemporaryTransducerId" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											this.notTemporaryTransducerId = reader.Value;
											// An empty element body is stored as null, not as an
											// empty string.
											if(this.notTemporaryTransducerId == "")
												this.notTemporaryTransducerId = null;
										}
										break;
									}
									case "CreationTimeZone" :
									{
										// DateTimeZone parses this element from the reader's
										// current position; the extra Read then advances past
										// where that parse stops.
										this.creationTimeZone = new DateTimeZone(reader);
										reader.Read();
										break;
									}
									case "IsTemporary" :
									{
										reader.Read();
										if(reader.NodeType == XmlNodeType.Text)
										{
											string v = reader.Value;
											this.isTemporary = (v == "1");
										}
										break;
									}
									default:
										// Subclasses claim their own elements by returning true.
										// Unclaimed ones are kept in XmlStorage so that
										// SaveTransducer writes them back.
										if(!this.ExtraReadTransducerData(reader, nodeName))
										{
											if(this.XmlStorage == null)
												this.XmlStorage = new XmlStorage();
											this.XmlStorage.Read(nodeName, reader);
										}
										break;
								}
								// A case that hit an empty body, as in <Name></Name>, leaves the
								// reader on the child's end tag. That tag is not revisited by the
								// loop, so the depth must be lowered here.
								if(reader.NodeType == XmlNodeType.EndElement)
								{
									i--;
								}
							}
							break;
						case XmlNodeType.EndElement :
							i--;
						break;
					}
				}
			}
			catch(IOException)
			{
				this.IsValid = false;
			}
			catch(InvalidOperationException)
			{
				// BKXmlTextReader reports malformed XML this way.
				this.IsValid = false;
			}
			finally
			{
				if(reader != null)
					reader.Close();
				// False is passed because reading does not modify the file.
				file.EndDiskAccess(false);
			}
			// A none-transducer drops the stored serial number and name in favour of the
			// database-wide noTransducerName.
			if(this.IsNoneTransducer)
			{
				this.serialNo = ((PersistentData)transducerDatabase.PersistentData).noTransducerName;
				this.name = "";
			}
		}

		/// <summary>
		/// Returns the cached history if its weak reference is still alive. Otherwise it opens or
		/// creates the calibration file and wraps it in a new history.
		/// </summary>
		public virtual IPersistentDataCalibrationHistory CalibrationHistory
		{
			get
			{
				lock(this.PersistentData.LockObject)
				{
					PersistentDataCalibrationHistory ch = (this.calibrationHistory == null) ? null :
						(PersistentDataCalibrationHistory) this.calibrationHistory.Target;
					if(ch == null)
					{
						// Get the calibration file
						string calibrationFile = this.filename.Replace("Trans", "Calib");
						IStorageFile file = this.transducerDatabase.StorageFolder.GetFile(calibrationFile);
						// If the file does not exist, create it!
						if(file == null &&
							(this.transducerDatabase.PersistentData.Flags != PersistentDataFlags.IgnoreWriteOnReadOnlyDevice ||
								!this.transducerDatabase.StorageFolder.Device.IsReadOnly))
							file = this.transducerDatabase.StorageFolder.CreateFile(calibrationFile);
						// Create a new calibration history
						ch = new PersistentDataCalibrationHistory(this, file);
						this.calibrationHistory = new WeakReference(ch);
					}
					// The strong local reference is returned, so the history cannot be collected
					// before the caller receives it.
					return ch;
				}
			}
		}

		public bool	IsCCLDPowered
		{
			get { return this.isCCLDPowered; }
			set {
				// An unchanged value causes no save and no event.
				if(this.isCCLDPowered == value)
						return;
				lock(this.PersistentData.LockObject)
				{
					this.isCCLDPowered = value;
					this.SaveTransducer();
					// Send a change event
				}
				// Raised after the lock is released, so handlers do not run while the shared lock
				// is held.
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed,
					null, this.UserObject);
			}
		}


		public virtual FamilyEnum Family
		{
			get { return this.family; }
			set
			{
				if(this.family == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.family = value;
					this.SaveTransducer();
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.userObject);
			}
		}

		public double	NominalSensitivity
		{
			get { return this.nominalSensitivity; }
			set
			{
				if(this.nominalSensitivity == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.nominalSensitivity = value;
					this.SaveTransducer();
				}
				// Sensitivity changes raise their own event type, unlike the plain Changed raised
				// by the other setters.
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.ChangedNominalSensitivity, null, this.userObject);
			}
		}

		public SensitivityUnitEnum SensitivityUnit
		{
			get { return this.sensitivityUnit; }
			set
			{
				if(this.sensitivityUnit == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.sensitivityUnit = value;
					this.SaveTransducer();
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.userObject);
			}
		}

		public string Description
		{
			get { return this.description; }
			set
			{
				if(this.description == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.description = value;
					this.SaveTransducer();
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.userObject);
			}
		}

		/// <summary>
		/// Overwrites the whole transducer file, creating it if missing. fullSerial is true only
		/// for the two instrument types listed and is only passed on to ExtraSaveTransducerData.
		/// </summary>
		public virtual void SaveTransducer()
		{
			bool fullSerial = false;
			if(this.PersistentData != null &&
				this.PersistentData.SystemInfo != null)
			{
				switch(this.PersistentData.SystemInfo.InstrumentType)
				{
					case "Type2250":
					case "Type2270":
						fullSerial = true;
						break;
				}
			}
			// Get the transducer file
			IStorageFile file = this.TransducerDatabase.StorageFolder.GetFile(this.filename);
			// If not found, create
			if(file == null)
				file = this.TransducerDatabase.StorageFolder.CreateFile(this.filename);

			string fullFilename = file.BeginDiskAccess(FileAccess.ReadWrite);
			// XmlTextWriter on a path creates or truncates that file, so every field must be
			// written on each save.
			XmlTextWriter writer = new XmlTextWriter(fullFilename, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;

			writer.WriteStartElement("Transducer");

			writer.WriteStartElement("Version");
			writer.WriteString(PersistentDataTransducer.version.ToString());
			writer.WriteEndElement();

			// Written as nested elements holding the tick count, time zone index and
			// daylight-saving flag. The reader consumes this element through DateTimeZone's reader
			// constructor.
			writer.WriteStartElement("CreationTimeZone");				
			writer.WriteStartElement("DateTime");				
			writer.WriteStartElement("Value");				
			writer.WriteStartElement("ticks");				
			BKXmlSerializationUtil.WriteElement(writer, "Int64", this.creationTimeZone.DateTime.Ticks);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			BKXmlSerializationUtil.WriteElement(writer, "TimeZoneIndex", this.creationTimeZone.TimeZone.Index);
			BKXmlSerializationUtil.WriteElement(writer, "UseDST", this.creationTimeZone.UseDaylightSaving);
			writer.WriteEndElement();

			writer.WriteStartElement("IsNoneTransducer");
			writer.WriteString(this.isNoneTransducer ? "1" : "0");
			writer.WriteEndElement();

			writer.WriteStartElement("SerialNo");
			writer.WriteString(this.serialNo);
			writer.WriteEndElement();

			writer.WriteStartElement("Name");
			writer.WriteString(this.name);
			writer.WriteEndElement();

			writer.WriteStartElement("Family");
			writer.WriteString(this.family.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("NominalSensitivity");
			// The R format round-trips, so parsing the text with the invariant culture gives back
			// the same double.
			writer.WriteString(this.nominalSensitivity.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("SensitivityUnit");
			// An enum value of 0 is written as the text mV_Pa instead of its name; every other
			// value is written by name.
			if(this.sensitivityUnit == 0)
				writer.WriteString("mV_Pa");
			else
				writer.WriteString(this.sensitivityUnit.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("IsCCLDPowered");
			writer.WriteString(this.isCCLDPowered ? "1" : "0");
			writer.WriteEndElement();

			writer.WriteStartElement("Description");
			writer.WriteString(this.description);
			writer.WriteEndElement();

			writer.WriteStartElement("IsTemporary");
			writer.WriteString(this.isTemporary ? "1" : "0");
			writer.WriteEndElement();

			writer.WriteStartElement("NotTemporaryTransducerId");
			writer.WriteString(this.notTemporaryTransducerId);
			writer.WriteEndElement();

			// Subclass data goes after the base fields and before the preserved unknown elements.
			this.ExtraSaveTransducerData(writer, fullSerial);

			// Time to store additional data if any
			if(this.XmlStorage != null)
				this.XmlStorage.Write(writer);
			writer.WriteEndElement();
			writer.Close();
			// True marks the file as modified.
			file.EndDiskAccess(true);
		}

		/// <summary>
		/// Hook for subclasses to write extra elements inside the root. The base class writes
		/// nothing.
		/// </summary>
		internal virtual void ExtraSaveTransducerData(XmlTextWriter writer, bool instrumentIsFull)
		{}

		/// <summary>
		/// Hook for subclasses to consume an element; returning false hands it to XmlStorage. The
		/// base class claims nothing.
		/// </summary>
		internal virtual bool ExtraReadTransducerData(BKXmlTextReader reader, string nodeName)
		{ return false;}


		public string	SerialNo
		{
			get
			{
				// A none-transducer always reports the shared noTransducerName, whatever is
				// stored.
				if(this.isNoneTransducer)
					return ((PersistentData)this.transducerDatabase.PersistentData).noTransducerName;
				return this.serialNo;
			}
			set
			{
				// A none-transducer ignores serial number and name assignments silently.
				if(this.isNoneTransducer)
					return;
				if(this.serialNo == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.serialNo = value;
					this.SaveTransducer();
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.userObject);
			}
		}

		public string	Name
		{
			get { return this.name; }
			set
			{
				if(this.isNoneTransducer)
					return;
				if(this.name == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.name = value;
					this.SaveTransducer();
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed, null, this.userObject);
			}
		}

		/// <summary>
		/// Example: name Mic and serial 123 give "Mic (123)". An empty name gives just "123".
		/// </summary>
		public static string CreateFriendlyName(string	name, string serialNo)
		{
			if(name == "")
				return serialNo;
			return name + " (" + serialNo + ")";
		}

		public string FriendlyName
		{
			get 
			{
				if(this.isNoneTransducer)
					return ((PersistentData)this.transducerDatabase.PersistentData).noTransducerName;
				return CreateFriendlyName(name, serialNo);
			}
		}

		public Platform.Utility.DateTimeZone CreationTimeZone
		{
			get 
			{ 
				return this.creationTimeZone;
			}
			set { this.creationTimeZone = value;}
		}

		public string Filename
		{
			get { return this.filename; }
			set { this.filename = value; }
		}
		/// <summary>
		/// The file name serves as the identity used by Equals and GetHashCode.
		/// </summary>
		public string Id { get { return this.filename;} }

		public bool IsNoneTransducer
		{
			get { return this.isNoneTransducer; }
			// Sets the flag only; nothing is saved and no event is raised.
			set { this.isNoneTransducer = value; }
		}

		public string NotTemporaryTransducerId
		{
			get { return this.notTemporaryTransducerId; }
			// Saves the new value but raises no change event.
			set
			{
				if(this.notTemporaryTransducerId == value)
					return;
				lock(this.PersistentData.LockObject)
				{
					this.notTemporaryTransducerId = value;
					this.SaveTransducer();
				}
			}
		}

		public PRIROLOR.BasicEnv.Application.IPersistentDataTransducerDatabase TransducerDatabase
		{
			get { return this.transducerDatabase; }
			set { this.transducerDatabase = (PersistentDataTransducerDatabase)value; }
		}

		/// <summary>
		/// Orders by creation time. A null creation time sorts before any non-null one, and two
		/// nulls compare equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			Platform.Utility.DateTimeZone cDTZ = 
				((PersistentDataTransducer)obj).CreationTimeZone;
			if (cDTZ == null)
			{
				if (this.creationTimeZone == null)
					return 0;
				else
					return 1;
			}
			if (this.creationTimeZone == null)
				return -1;
			DateTime cDTZdt = cDTZ.DateTime;
			if (this.creationTimeZone.DateTime > cDTZdt)
				return 1;
			if (this.creationTimeZone.DateTime < cDTZdt)
				return -1;
			return 0;
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;
			// Exact type comparison makes a subclass instance unequal to a base instance with the
			// same file.
			if(this.GetType() != obj.GetType())
				return false;
			PersistentDataTransducer other = (PersistentDataTransducer)obj;
			
			return other.Id == this.Id;
		}

		public override int GetHashCode()
		{
			return this.filename.GetHashCode();
		}

		public IPersistentData PersistentData { get { return this.transducerDatabase.PersistentData; } }

		public object UserObject { get { return this.userObject; } set { this.userObject = value; } }

		public bool IsValid
		{
			get { return this.isValid; }
			set { this.isValid = value; }
		}

		/// <summary>
		/// Indicate if the transducer is a auto transducer, i.e. linked with a
		/// database file.
		/// </summary>
		public bool IsTemporaryTransducer
		{
			get { return this.isTemporary; }
			// Follows the same sequence as the other setters: skip if unchanged, save under the
			// lock, raise Changed afterwards.
			set {
				if(this.isTemporary == value)
						return;
				lock(this.PersistentData.LockObject)
				{
					this.isTemporary = value;
					this.SaveTransducer();
					// Send a change event
				}
				this.OnChanged(PersistentDataObjectType.Transducer, this, PersistentDataTransducerEventType.Changed,
					null, this.userObject);
			}
		}
		/// <summary>
		/// Forwards the change to the owning PersistentData, which raises the event.
		/// </summary>
		protected void OnChanged(PersistentDataObjectType objectType, 
			object changedObject, object eventType, string oldFullPath,
			object userObject)
		{
			((PersistentData)this.transducerDatabase.PersistentData).OnChanged(objectType,
				changedObject, eventType, oldFullPath, userObject);
		}
	}
}
