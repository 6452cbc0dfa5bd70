/*
 * Keeps a transducer's calibration history in an XML file, reading it lazily and to different
 * depths and rewriting it whole on each change. The getters read only as many past calibrations as
 * they need: 2 for the initial and current calibration, 20 for the Calibrations list and 100
 * before any write. numberOfCalibrationsToLoad records the depth reached so far. The Create
 * methods run under the persistent data lock, load the full history, update it in memory and save
 * it, then raise change notifications after the lock is released. The collection class is an
 * ArrayList-backed list that keeps the newest calibration at index 0 and also looks calibrations
 * up by time.
 */
using System;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using System.Collections;
using System.Text;
using System.Xml;
using System.IO;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Provides access and functionality to the calibration history.
	/// </summary>
	public class PersistentDataCalibrationHistory : IPersistentDataCalibrationHistory
	{
		#region Constants

		/// <summary>
		/// The calibration history version
		/// </summary>
		private const int version = 1;
		/// <summary>
		/// Read depths used by the getters: 2 is enough for the initial and current calibration,
		/// which have their own elements, and 20 serves the Calibrations list; 26 is both the depth
		/// required before saving and the cap on stored calibrations.
		/// </summary>
		private const int maxNumberOfCalibrationsInitial = 2;
		private const int maxNumberOfCalibrationsLoaded = 20;
		private const int maxNumberOfCalibrationsSaved = 100;

		#endregion // Constants

		#region Data members

		private object userObject = null;
		/// <summary>
		/// Depth of the last load. SaveCalibrationHistory refuses to run while this is below
		/// maxNumberOfCalibrationsSaved, because the file is rebuilt from memory and any entries
		/// not yet read would be lost.
		/// </summary>
		private int numberOfCalibrationsToLoad;
		private PersistentDataTransducer transducer;
		private IStorageFile calibrationHistoryFile;
		/// <summary>
		/// Null until the first load. It holds calibrations newest first, the same order in which
		/// they are written to the file.
		/// </summary>
		private PersistentDataCalibrationCollection calibrations;
		private PersistentDataCalibration initialCalibration = null;
		private PersistentDataCalibration currentCalibration = null;
		private PersistentDataCICCalibration cicCalibration;
		/// <summary>
		/// Collects unrecognised top-level elements during a load so that the next save can write
		/// them back.
		/// </summary>
		private XmlStorage xmlStorage = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Initialize a new instance of the <see cref="PersistentDataCalibrationHistory"/> class.
		/// </summary>
		/// <param name="transducer">The transducer that this object belongs to.</param>
		/// <param name="calibrationHistoryFile">The file with calibration history.</param>
		public PersistentDataCalibrationHistory(PersistentDataTransducer transducer, IStorageFile calibrationHistoryFile)
		{
			this.transducer = transducer;
			this.calibrationHistoryFile = calibrationHistoryFile;
			this.calibrations = null;
			this.cicCalibration = null;
			// Only the smallest depth is set here; nothing is read from disk until a getter or
			// Create method needs it.
			numberOfCalibrationsToLoad = maxNumberOfCalibrationsInitial;
		}

		#endregion

		/// <summary>
		/// Notify the observers that something has happened to the object.
		/// </summary>
		/// <param name="objectType">Type of the object that was changed.</param>
		/// <param name="changedObject">The object that was changed.</param>
		/// <param name="eventType">Type of the event.</param>
		/// <param name="userObject">Object holding user information</param>
		private void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, object userObject)
		{
			((PersistentData)transducer.PersistentData).OnChanged(objectType, changedObject, eventType, null, userObject);
		}


		#region Calibration history reading and writing

		/// <summary>
		/// Reads the Calibration children of a Calibrations element, with the reader positioned on
		/// that element. It counts valid entries from the start of the file and appends only those
		/// beyond the ones already in the collection. For example, if 2 calibrations are already
		/// held and 20 are requested, entries 1 and 2 are counted but skipped, and entries 3 to 20
		/// are added. Reading stops after numberOfCalibrationsToLoad valid entries or at the end of
		/// Calibrations.
		/// </summary>
		private void ReadCalibrationCollection(PersistentDataCalibrationCollection calibrationCollection, int numberOfCalibrationsToLoad, BKXmlTextReader reader)
		{
			int subElementLevel = 1;

			// The skip count makes a deeper reload append without duplicates, relying on the file
			// order matching the order of the list.
			int totalloadedCalibrationsAlreadyLoad = calibrationCollection.Count;
			int numberOfLoadedCalibration = 0;

			// Read the calibrations
			while (numberOfLoadedCalibration < numberOfCalibrationsToLoad && subElementLevel > 0 && reader.Read())
			{
				// If element, start recursively loading sub elements
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (!reader.IsEmptyElement)
						{
							subElementLevel++;
							string name = reader.Name;

							switch (name)
							{
								case "Calibration":
									{
										try
										{
											// The constructor consumes the element from the
											// reader. An entry that throws or is not valid is
											// skipped and not counted, so it does not use up any
											// of the requested depth.
											PersistentDataCalibration calibration = new PersistentDataCalibration(this, reader);
											if (calibration.IsValid)
											{
												numberOfLoadedCalibration++;
												if (numberOfLoadedCalibration > totalloadedCalibrationsAlreadyLoad)
													calibrationCollection.Add(calibration);
											}
										}
										catch (Exception)
										{
											// Do nothing
										}
										break;
									}
							}

							// If the calibration constructor left the reader on an end element,
							// the level raised above is dropped here, because the loop's next Read
							// moves past that end element without seeing it.
							if (reader.NodeType == XmlNodeType.EndElement)
							{
								subElementLevel--;
							}
						}
						break;

					case XmlNodeType.EndElement:
						subElementLevel--;
						break;
				}
			}
		}

		/// <summary>
		/// Rereads the file from its start on every call. It adds calibrations beyond those already
		/// held, but it keeps any initial and current calibration already in memory. A CIC element
		/// found in the file replaces the CIC calibration in memory.
		/// </summary>
		private void LoadCalibrationHistory(int numberOfCalibrationsToLoad)
		{
			if (calibrationHistoryFile == null)
			{
				// Without a file nothing is read, and the collection and depth stay as they were.
				return;
			}
			if (calibrations == null)
			{
				calibrations = new PersistentDataCalibrationCollection();
			}

			// The depth is recorded before reading, so it counts as reached even when the file has
			// no CalibrationHistory root or ends early.
			this.numberOfCalibrationsToLoad = numberOfCalibrationsToLoad;

			// BeginDiskAccess supplies the path. It is paired with EndDiskAccess in the finally
			// block, which passes false here, while SaveCalibrationHistory passes true.
			string filePath = calibrationHistoryFile.BeginDiskAccess(FileAccess.ReadWrite);
			// Cleared before each read so that the unknown elements come only from the current
			// file content.
			xmlStorage = null;
			BKXmlTextReader reader = null;
			try
			{
				reader = new BKXmlTextReader(filePath);

				reader.Read();

				// Reader points to the first element
				if (reader.Name != "CalibrationHistory")
				{
					// A file whose first node is not the CalibrationHistory element yields no
					// data, and the finally block still closes the file.
					return;
				}

				// Starts at 1 for the root element, so the loop ends at the root's end element.
				int subElementLevel = 1;

				while (subElementLevel > 0 && reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (!reader.IsEmptyElement)
							{
								subElementLevel++;
								string name = reader.Name;

								switch (name)
								{
									case "Version":
										reader.Read();
										if (reader.NodeType == XmlNodeType.Text)
										{
											string value = reader.Value;
											int.Parse(value);
										}
										break;

									case "InitialCalibration":
										try
										{
											PersistentDataCalibration calibration = new PersistentDataCalibration(this, reader);
											// Only the first valid entry is kept, and a value
											// already in memory survives the reload.
											if (initialCalibration == null && calibration.IsValid)
												initialCalibration = calibration;
										}
										catch (Exception)
										{
											// Do nothing
										}
										break;

									case "CurrentCalibration":
										try
										{
											PersistentDataCalibration calibration = new PersistentDataCalibration(this, reader);
											if (currentCalibration == null && calibration.IsValid)
												currentCalibration = calibration;
										}
										catch (Exception)
										{
											// Do nothing
										}
										break;


									case "CICCalibration":
										try
										{
											// A parse failure leaves the previous CIC calibration
											// in place.
											cicCalibration = new PersistentDataCICCalibration(this, reader);											
										}
										catch (Exception)
										{
											// Do nothing
										}
										break;


									case "Calibrations":
										this.ReadCalibrationCollection(calibrations, numberOfCalibrationsToLoad, reader);
										// Setting the level to 0 ends the outer loop right after
										// the collection, so nothing that follows Calibrations is
										// read or preserved.
										subElementLevel = 0;
										break;

									default:
										if (xmlStorage == null)
											xmlStorage = new XmlStorage();
										// An unknown element is stored whole under its name, to be
										// reproduced by the next save.
										xmlStorage.Read(name, reader);
										break;
								}

								if (reader.NodeType == XmlNodeType.EndElement)
								{
									subElementLevel--;
								}
							}
							break;

						case XmlNodeType.EndElement:
							subElementLevel--;
							break;
					}
				}
			}
			catch (EndOfStreamException)
			{
				// Do nothing
			}
			finally
			{
				if (calibrations == null)
				{
					calibrations = new PersistentDataCalibrationCollection();
				}
				if (reader != null)
				{
					reader.Close();
				}
				calibrationHistoryFile.EndDiskAccess(false);
			}
		}

		/// <summary>
		/// Rebuilds the file from memory in a fixed order: Version, then initial, current and CIC
		/// calibrations, then the preserved unknown elements, then all held calibrations. Absent
		/// optional parts are simply omitted.
		/// </summary>
		internal void SaveCalibrationHistory()
		{
			string filePath = calibrationHistoryFile.BeginDiskAccess(FileAccess.ReadWrite);
			if (numberOfCalibrationsToLoad < maxNumberOfCalibrationsSaved)
			{
				throw new InvalidOperationException("Cannot save calibrations if not all old calibrations has been loaded");
			}
			// Opening the writer on the path creates or truncates the file, which is why a full
			// load must come first.
			XmlTextWriter writer = new XmlTextWriter(filePath, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartElement("CalibrationHistory");

			// Version
			writer.WriteStartElement("Version");
			writer.WriteString(version.ToString());
			writer.WriteEndElement();

			// Initial calibration
			if (initialCalibration != null)
			{
				writer.WriteStartElement("InitialCalibration");
				initialCalibration.BKXmlSerialize(writer);
				writer.WriteEndElement();
			}

			// Current calibration
			if (currentCalibration != null)
			{
				writer.WriteStartElement("CurrentCalibration");
				currentCalibration.BKXmlSerialize(writer);
				writer.WriteEndElement();
			}

			//Current CIC calibration
			if (cicCalibration != null)
			{
				writer.WriteStartElement("CICCalibration");
				cicCalibration.BKXmlSerialize(writer);
				writer.WriteEndElement();
			}

			if (xmlStorage != null)
			{
				// Writes back the unknown top-level elements from the last load, before
				// Calibrations, where the load stops reading.
				xmlStorage.Write(writer);
			}

            
            //CalibrationCollection
            writer.WriteStartElement("Calibrations");

            // Entries are written newest first, matching the list order that the skip count in
            // ReadCalibrationCollection depends on.
            int count = calibrations.Count;
            for (int i = 0; i < count; i++)
            {
                PersistentDataCalibration calibration = (PersistentDataCalibration)calibrations[i];
                writer.WriteStartElement("Calibration");
                calibration.BKXmlSerialize(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

			writer.WriteEndElement();

			writer.Close();

			calibrationHistoryFile.EndDiskAccess(true);
		}

		/// <summary>
		/// Makes sure the full history is in memory before rewriting the file, and loads it only if
		/// that has not happened yet.
		/// </summary>
		internal void LoadSaveCalibrationHistory()
		{
			if (calibrations == null || numberOfCalibrationsToLoad < maxNumberOfCalibrationsSaved)
			{
				LoadCalibrationHistory(maxNumberOfCalibrationsSaved);
			}
			SaveCalibrationHistory();
		}
		#endregion

		#region IPersistentDataCalibrationHistory Members

        /// <summary>
        /// Records a new CIC result and chooses its reference. If there is no stored CIC, or its
        /// reference level equals the default, a Success status makes this measurement its own
        /// reference (its time and level), and any other status uses the default reference. An
        /// established non-default reference is carried forward whatever the status. The result
        /// replaces the stored CIC, the file is saved, and a Created notification follows outside
        /// the lock.
        /// </summary>
        public IPersistentDataCICCalibration CreateCIC(DateTimeZone cicTimeZone,
                                                    double cicLevel,
                                                    double backgroundLevelBefore,
                                                    double cicMeasLevel,
                                                    double generatorLevel,
                                                    double backgroundLevelAfter,
                                                    double deviationFromRef,
                                                    CICStatusInformation cicStatus
            )
		{
			PersistentDataCICCalibration cic;
			lock (this.PersistentData.LockObject)
			{
				// The full depth is needed anyway for the save below. Loading here also picks up a
				// CIC calibration stored in the file before the choice is made.
				if (cicCalibration == null || numberOfCalibrationsToLoad < maxNumberOfCalibrationsSaved)
				{
					LoadCalibrationHistory(maxNumberOfCalibrationsSaved);
				}

				if (cicCalibration == null)
				{
				    if (cicStatus == CICStatusInformation.Success)
                    {
                            cic = new PersistentDataCICCalibration(
                                    cicTimeZone, 
                                    cicLevel, 
                                    backgroundLevelBefore, 
                                    cicMeasLevel,
                                    backgroundLevelAfter,
                                    generatorLevel,
                                    cicTimeZone,
                                    cicLevel,
                                    deviationFromRef,
                                    cicStatus);
                    }
                    else
                    {
                        cic = new PersistentDataCICCalibration(
                                PersistentDataCICCalibration.CICDefaultReferenceTimeZone, 
                                PersistentDataCICCalibration.CICDefaultReferenceLevel, 
                                backgroundLevelBefore, 
                                cicMeasLevel, 
                                backgroundLevelAfter, 
                                generatorLevel, 
                                cicTimeZone, 
                                cicLevel,
                                deviationFromRef,
                                cicStatus);                        
                    }
				}
				else
				{
                    // A stored reference level exactly equal to the default counts as not yet
                    // established, so a successful measurement may set the reference.
                    if(cicCalibration.CICReferenceLevel == PersistentDataCICCalibration.CICDefaultReferenceLevel)
                    {
                        if (cicStatus == CICStatusInformation.Success)
                        {
                            cic = new PersistentDataCICCalibration(
                                    cicTimeZone, 
                                    cicLevel, 
                                    backgroundLevelBefore, 
                                    cicMeasLevel,
                                    backgroundLevelAfter,
                                    generatorLevel, 
                                    cicTimeZone, 
                                    cicLevel, 
                                    deviationFromRef,
                                    cicStatus);                            
                        }
                        else
                        {
                            cic = new PersistentDataCICCalibration(
                                    PersistentDataCICCalibration.CICDefaultReferenceTimeZone, 
                                    PersistentDataCICCalibration.CICDefaultReferenceLevel, 
                                    backgroundLevelBefore, 
                                    cicMeasLevel,
                                    backgroundLevelAfter,
                                    generatorLevel, 
                                    cicTimeZone, 
                                    cicLevel,
                                    deviationFromRef,
                                    cicStatus);
                        }
                    }
                    else
                    {
                        cic = new PersistentDataCICCalibration(
                                cicCalibration.CICReferenceTimeZone, 
                                cicCalibration.CICReferenceLevel, 
                                backgroundLevelBefore, 
                                cicMeasLevel,
                                backgroundLevelAfter, 
                                generatorLevel, 
                                cicTimeZone, 
                                cicLevel,
                                deviationFromRef,
                                cicStatus);
                    }
                    
                }
				// The back-link is set before the save so the new object is attached to this
				// history when it is written.
				cic.calibrationHistory = this;
				cicCalibration = cic;
				SaveCalibrationHistory();
			}
			// Raised after the lock is released, so observers run outside it.
			OnChanged(PersistentDataObjectType.CICCalibration, cic, PersistentDataCICEventType.Created, null);
			return cic;
		}

		/// <summary>
		/// Adds a new calibration at the front of the history. It loads the full history, drops the
		/// oldest entry when the cap is reached, derives IsCalibrated, updates the initial and
		/// current calibration, saves the file, then sends notifications after the lock is
		/// released.
		/// </summary>
		public IPersistentDataCalibration CreateCalibration(
			DateTimeZone calibrationTimeZone, 
			double sensitivity,
			DateTimeZone phaseCalibrationTimeZone, 
			short[] pressureResidualIntensityIndexOctaves, 
			short[] pressureResidualIntensityIndexThirdOctaves,
			double acousticPhaseCorrectionHF, 
			double acousticPhaseCorrectionLF, 
			string preampSerialNo, 
			string user,
			InputEnum input,
			PersistentDataCalibrationType calibrationType,
			string calibratorSerialNo,
            string comment)
		{
			PersistentDataCalibration calibration;
			bool removed = false;
			object userObject = null;
			const bool calibrationPending = false;
		    
		    lock (this.PersistentData.LockObject)
			{
				calibration = new PersistentDataCalibration(
					calibrationTimeZone,
					sensitivity,
					phaseCalibrationTimeZone,
					pressureResidualIntensityIndexOctaves,
					pressureResidualIntensityIndexThirdOctaves,
					acousticPhaseCorrectionHF, 
					acousticPhaseCorrectionLF, 
					preampSerialNo, 
					user,
					input,
					calibrationType,
					calibrationPending,
					calibratorSerialNo,
					comment);

				calibration.calibrationHistory = this;

				if (calibrations == null || numberOfCalibrationsToLoad < maxNumberOfCalibrationsSaved)
				{
					LoadCalibrationHistory(maxNumberOfCalibrationsSaved);
				}

				int count = calibrations.Count;
				// Keeps the stored count at or below the cap: with 100 held, the oldest (last)
				// entry is removed, leaving 99, and the insert below brings the count back to 100.
				if (count >= maxNumberOfCalibrationsSaved)
				{
					// The removed entry's UserObject is saved so observers receive it with the
					// deletion event.
					userObject = calibrations[count - 1].UserObject;
					calibrations.RemoveAt(count - 1);
					removed = true;
				}

				// External calibrations are marked calibrated and Check entries are not. Any other
				// type inherits the flag from the current calibration, or keeps the constructor's
				// value when there is no current calibration.
				if (calibrationType == PersistentDataCalibrationType.External)
				{
					calibration.IsCalibrated = true;
				}
				else
				{
					if (calibrationType == PersistentDataCalibrationType.Check)
					{
						calibration.IsCalibrated = false;
					}
					else
					{
						if (currentCalibration != null)
						{
							calibration.IsCalibrated = currentCalibration.IsCalibrated;
						}
					}
				}

				// The initial calibration is set only once, by the first External calibration
				// while none is held.
				if (this.initialCalibration == null && calibration.CalibrationType == PersistentDataCalibrationType.External)
				{
					this.initialCalibration = calibration;
				}
				// Check entries go into the list but never become the current calibration.
				if (calibration.CalibrationType != PersistentDataCalibrationType.Check)
				{
					currentCalibration = calibration;
				}

				calibrations.InsertAt(0, calibration);
				SaveCalibrationHistory();
			}

			// The deletion is reported before the creation, and both after the lock is released.
			if (removed)
			{
				OnChanged(PersistentDataObjectType.CalibrationHistory, this, PersistentDataCalibrationHistoryEventType.CalibrationDeleted, userObject);
			}
			OnChanged(PersistentDataObjectType.Calibration, calibration, PersistentDataCalibrationEventType.Created, null);
			return calibration;
		}

		/// <summary>
		/// Follows the same steps as the overload above, but passes the 6 mm pressure-residual
		/// intensity index tables and zero for both acoustic phase corrections.
		/// </summary>
		public IPersistentDataCalibration CreateCalibration(
			DateTimeZone calibrationTimeZone, 
			double sensitivity,
			DateTimeZone phaseCalibrationTimeZone, 
			string preampSerialNo, 
			string user,
			InputEnum input,
			PersistentDataCalibrationType calibrationType,
			string calibratorSerialNo,
            string comment)
		{
			PersistentDataCalibration calibration;
			bool removed = false;
			object userObject = null;
			const bool calibrationPending = false;

			lock (this.PersistentData.LockObject)
			{
				calibration = new PersistentDataCalibration(
					calibrationTimeZone,
					sensitivity,
					phaseCalibrationTimeZone,
					PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexOctaves6mm,
					PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexThirdOctave6mm,
					0, 
					0, 
					preampSerialNo, 
					user,
					input,
					calibrationType,
					calibrationPending,
					calibratorSerialNo,
					comment);

				calibration.calibrationHistory = this;

				if (calibrations == null || numberOfCalibrationsToLoad < maxNumberOfCalibrationsSaved)
				{
					LoadCalibrationHistory(maxNumberOfCalibrationsSaved);
				}

				int count = calibrations.Count;
				if (count >= maxNumberOfCalibrationsSaved)
				{
					userObject = calibrations[count - 1].UserObject;
					calibrations.RemoveAt(count - 1);
					removed = true;
				}

				if (calibrationType == PersistentDataCalibrationType.External)
				{
					calibration.IsCalibrated = true;
				}
				else
				{
					if (calibrationType == PersistentDataCalibrationType.Check)
					{
						calibration.IsCalibrated = false;
					}
					else
					{
						if (currentCalibration != null)
						{
							calibration.IsCalibrated = currentCalibration.IsCalibrated;
						}
					}
				}

				if (this.initialCalibration == null && calibration.CalibrationType == PersistentDataCalibrationType.External)
				{
					this.initialCalibration = calibration;
				}
				if (calibration.CalibrationType != PersistentDataCalibrationType.Check)
				{
					currentCalibration = calibration;
				}

				calibrations.InsertAt(0, calibration);
				SaveCalibrationHistory();
			}

			if (removed)
			{
				OnChanged(PersistentDataObjectType.CalibrationHistory, this, PersistentDataCalibrationHistoryEventType.CalibrationDeleted, userObject);
			}
			OnChanged(PersistentDataObjectType.Calibration, calibration, PersistentDataCalibrationEventType.Created, null);
			return calibration;
		}


		/// <summary>
		/// Loads to depth 20 if the last load was shallower. The getter returns the held collection
		/// itself, so entries that Create methods insert later also appear in it.
		/// </summary>
		public IPersistentDataCalibrationCollection Calibrations
		{
			get
			{
				IPersistentDataCalibrationCollection c;
				lock (this.PersistentData.LockObject)
				{
					if (calibrations == null || numberOfCalibrationsToLoad < maxNumberOfCalibrationsLoaded)
					{
						LoadCalibrationHistory(maxNumberOfCalibrationsLoaded);
					}
					c = calibrations;
				}
				return c;
			}
		}


		/// <summary>
		/// Loads at the smallest depth only when nothing has been loaded yet; a deeper earlier load
		/// already contains the initial calibration.
		/// </summary>
		public IPersistentDataCalibration InitialCalibration
		{
			get 
            {
                IPersistentDataCalibration calibration;
                lock (this.PersistentData.LockObject)
                {
                    if (calibrations == null)
                    {
                        LoadCalibrationHistory(maxNumberOfCalibrationsInitial);
                    }
                    calibration = initialCalibration;
                }
                return calibration;
            }
		}

		/// <summary>
		/// Reloads at full depth on every call while no CIC calibration is held, so a file without
		/// a CIC element is reread each time.
		/// </summary>
		public IPersistentDataCICCalibration CICCalibration
		{
			get
			{
				IPersistentDataCICCalibration cic;
				lock (this.PersistentData.LockObject)
				{
					if (cicCalibration == null)
					{
						LoadCalibrationHistory(maxNumberOfCalibrationsSaved);
					}
					cic = cicCalibration as IPersistentDataCICCalibration;
				}
				return cic;
			}
		}


		/// <summary>
		/// The current <see cref="IPersistentDataCalibration"> calibration</see>. 
		/// <remarks>
		/// <para>This is the last calibration or check of the microphone.</para>
		/// </remarks>
		/// </summary>
		public IPersistentDataCalibration CurrentCalibration
		{
			// Uses the same lazy load as InitialCalibration.
			get
			{
				IPersistentDataCalibration calibration;
				lock (this.PersistentData.LockObject)
				{
					if (calibrations == null)
					{
						LoadCalibrationHistory(maxNumberOfCalibrationsInitial);
					}					
					calibration = currentCalibration;
				}
				return calibration;
			}
		}

		/// <summary>
		/// The <see cref="IPersistentData">persistent data</see> the calibrationHistory use to store data in.
		/// </summary>
		public IPersistentData PersistentData
		{
			// The lock object used throughout comes from this persistent data.
			get
			{
				return transducer.PersistentData;
			}
		}
		#endregion

		#region IUserObject implementation

		/// <summary>
		///  Gets or sets the <see cref="Object"/> associated with the calibrationHistory.
		/// </summary>
		public object UserObject
		{
			get
			{
				return userObject;
			}
			set
			{
				userObject = value;
			}
		}
		#endregion

	}

	/// <summary>
	/// Provides for functionality to have a collection of calibrations.
	/// </summary>
	public class PersistentDataCalibrationCollection : CollectionBase, IPersistentDataCalibrationCollection
	{
		#region Inner types

		/// <summary>
		/// Calibration enumerator
		/// </summary>
		public class PersistentDataCalibrationEnumerator : IEnumerator
		{
			#region Data members

			/// <summary>
			/// The collection
			/// </summary>
			private PersistentDataCalibrationCollection m_Collection;

			// Start with enumeration positioned at -1, ie. not available.
			private int m_Position = -1;

			#endregion // Data members

			#region Constructor

			/// <summary>
			/// Constructor with collection as the only parameter. 
			/// </summary>
			/// <param name="Collection">The collection to enumerate</param>
			internal PersistentDataCalibrationEnumerator(PersistentDataCalibrationCollection Collection)
			{
				// Keeps a reference to the collection rather than a copy, so the enumeration sees
				// its live contents.
				m_Collection = Collection;
			}

			#endregion // Constructor

			#region IEnumerator Members

			/// <summary>
			/// The current item in the enumeration
			/// </summary>
			public object Current
			{
				get
				{
					// Reads the collection at the current position, so calling this before
					// MoveNext (at -1) or after the last item makes the list indexer throw.
					return m_Collection.InnerList[m_Position];
				}
			}

			/// <summary>
			/// Move to the next item in the enumeration
			/// </summary>
			/// <returns></returns>
			public bool MoveNext()
			{
				// Advances only while another item exists. The count is reread on each call, so
				// changes made to the collection during enumeration are not detected.
				if (m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				else
					return false;
			}

			/// <summary>
			/// Reset to the state before the enumeration starts
			/// </summary>
			public void Reset()
			{
				m_Position = -1;
			}

			#endregion
		}

		#endregion // Inner types

		#region Constructor

		public PersistentDataCalibrationCollection() { }
		#endregion // Constructor

		#region Methods

		/// <summary>
		/// Returns the index at which the item was added, and rejects null.
		/// </summary>
		internal virtual int Add(IPersistentDataCalibration obj)
		{
			if (obj == null)
				throw (new ArgumentNullException("obj", "Object added must not be null"));

			return InnerList.Add(obj);
		}


		/// <summary>
		/// Inserting at index 0 is how new calibrations become newest first.
		/// </summary>
		internal virtual void InsertAt(int index, IPersistentDataCalibration obj)
		{
			if (obj == null)
				throw (new ArgumentNullException("obj", "Object added must not be null"));

			InnerList.Insert(index, obj);
		}


		/// <summary>
		/// Unlike Add and InsertAt there is no null check; removing an item that is not in the list
		/// does nothing.
		/// </summary>
		internal virtual void Remove(IPersistentDataCalibration obj)
		{
			InnerList.Remove(obj);
		}


		internal virtual int IndexOf(PersistentDataCalibration obj)
		{
			return (InnerList.IndexOf(obj));
		}

		#endregion // Methods

		#region Public members

		/// <summary>
		/// Returns a specified calibration in the collection.
		/// </summary>
		/// <param name="index">Index of calibraton.</param>
		public virtual IPersistentDataCalibration this[int index]
		{
			get
			{
				// Casts each entry to PersistentDataCalibration, so items stored through the
				// interface must be of that class.
				return (PersistentDataCalibration)InnerList[index];
			}
		}

		/// <summary>
		/// The calibration member for the calibration with calibration time equal to calibrationTime.
		/// Returns a null reference if no such calibration has been found.
		/// </summary>
		/// <param name="calibrationTime">Calibration time of the calibration to look for.</param>
		public virtual IPersistentDataCalibration this[DateTime calibrationTime]
		{
			// Scans linearly with exact DateTime equality. Because the list is newest first, the
			// newest matching calibration is returned.
			get
			{
				int count = this.Count;


				for (int i = 0; i < count; i++)
				{
					if (this[i].CalibrationTimeZone.DateTime == calibrationTime)
					{
						return this[i];
					}
				}
				return null;
			}
		}

		#endregion // Public members
	}
}
