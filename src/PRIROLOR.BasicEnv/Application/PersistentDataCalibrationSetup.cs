/*
 * Keeps the calibration setup in an XML file in the transducer database's storage folder: a list
 * of calibrators plus reminder, interval and date settings. The constructor sets default values,
 * finds or creates the file, loads it, and then merges in any built-in calibrators the file lacks.
 * Property setters and SelectCalibrator each rewrite the whole file through SaveCalibrationSetup.
 * Unrecognised top-level elements found while loading are kept in an XmlStorage and written back,
 * so they survive each rewrite. Lookups lock the shared PersistentData lock object and filter the
 * list by family and by whether a transducer is a microphone part.
 */
using System;
using System.Globalization;
using System.IO;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using System.Text;

namespace PRIROLOR.BasicEnv.Application
{
    public class PersistentDataCalibrationSetup : IPersistentDataCalibrationSetup
    {
        /// <summary>
        /// Looked up in the storage folder by the constructor, which creates the file when GetFile
        /// returns null.
        /// </summary>
        private const string calibrationSetupFilename = "CalibrationSetup.xml";
        /// <summary>
        /// Written as the Version element on every save; loading reads that element's text into a
        /// local and does not act on it.
        /// </summary>
        private const int version = 1;

        /// <summary>
        /// Opaque value passed through as the last argument of the change notification that
        /// SelectCalibrator raises.
        /// </summary>
        private object userObject;
        private IStorageFolder storageFolder;
        private IStorageFile calibrationSetupFile;
        /// <summary>
        /// Null until the constructor loads. Calibrators and TransducerCalibrators reload the file
        /// and merge defaults whenever they find it null. LoadCalibrationSetup and
        /// CreateCalibrationSetup replace it wholesale rather than editing it.
        /// </summary>
        private PersistentDataCalibratorCollection calibrators;

        private PersistentData persistentData;
        /// <summary>
        /// Holds elements under the root that LoadCalibrationSetup does not recognise. It is reset
        /// to null at the start of every load and written back just before the root element closes.
        /// </summary>
        private XmlStorage xmlStorage;

        /// <summary>
        /// Stored as the enum name; on load, any text other than "On" becomes Off.
        /// </summary>
        private AutomaticCalibrationReminder automaticCalibrationReminder, accreditedReminder;
        private CalibrationInterval calibrationInterval;
        /// <summary>
        /// All three start at DefaultAccreditedCalibrationDateTime and are written and parsed with
        /// the invariant culture, so the text round-trips regardless of the machine's locale.
        /// </summary>
        private DateTime lastCalibration, nextCalibration, nextAccreditedCalibrationDateTime;

        private void OnChanged(
            PersistentDataObjectType objectType,
            object changedObject,
            object eventType,
            string oldFullPath,
            object userObject)
        {
            // Change handling is routed through the owning PersistentData rather than raised from
            // this object.
            persistentData.OnChanged(
            objectType,
            changedObject,
            eventType,
            oldFullPath,
            userObject);
        }

        /// <summary>
        /// Expects the reader to sit on a non-empty Calibrators start tag, so depth starts at 1 for
        /// that open element. The loop stops once its end tag brings depth back to 0, leaving the
        /// reader on that end tag for the caller. For example, in
        /// &lt;Calibrators&gt;&lt;Calibrator&gt;…&lt;/Calibrator&gt;&lt;/Calibrators&gt; depth goes
        /// 1, 2, back to 1 after the Calibrator end tag, and 0 at the Calibrators end tag. An
        /// element with no Calibrator children yields an empty collection and isValid stays true.
        /// </summary>
        private PersistentDataCalibratorCollection ReadCalibratorCollection(
            PersistentDataCalibrationSetup calibrationSetup,
            BKXmlTextReader reader,
            out bool isValid)
        {
            int depth = 1;
            isValid = true;

            PersistentDataCalibratorCollection calibrators = new PersistentDataCalibratorCollection();

            // Depth is tested before Read, so once the closing tag is reached the reader does not
            // advance further and swallow the next sibling element that the caller's loop still
            // has to see.
            while ((depth > 0) && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case (XmlNodeType.Element):
                        // Self-closing elements produce no end tag, so counting them would leave
                        // depth permanently unbalanced.
                        if (!reader.IsEmptyElement)
                        {
                            // Child elements other than Calibrator still raise depth and are then
                            // walked through node by node until their end tag lowers it again.
                            depth++;

                            string name = reader.Name;

                            switch (name)
                            {
                                case ("Calibrator"):
                                    {
                                        // The calibrator constructor reads its own content from
                                        // the reader. When that constructor stops on the
                                        // Calibrator end tag, the read loop would skip past it,
                                        // so it is counted here.
                                        PersistentDataCalibrator calibrator = new PersistentDataCalibrator(calibrationSetup, reader);
                                        calibrators.Add(calibrator);
                                        // One invalid calibrator marks the whole collection
                                        // invalid, which makes LoadCalibrationSetup discard it and
                                        // rebuild the default list.
                                        isValid &= calibrator.IsValid;
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            depth--;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case (XmlNodeType.EndElement):
                        depth--;
                        break;
                }
            }

            return calibrators;
        }

        #region IPersistentDataCalibrationSetup Members


        public AutomaticCalibrationReminder AccreditedReminder
        {
            get
            {
                return accreditedReminder;
            }
            set
            {
                accreditedReminder = value;

                // Every setter writes the whole file immediately, so setting several values in a
                // row writes the file once per value; no change notification is raised here.
                SaveCalibrationSetup();
            }
        }

        public AutomaticCalibrationReminder AutomaticCalibrationReminder
        {
            get
            {
                return automaticCalibrationReminder;
            }
            set
            {
                automaticCalibrationReminder = value;

                SaveCalibrationSetup();
            }
        }

        public CalibrationInterval CalibrationInterval
        {
            get
            {
                return calibrationInterval;
            }
            set
            {
                calibrationInterval = value;

                SaveCalibrationSetup();
            }
        }

        public DateTime LastCalibration
        {
            get
            {
                return lastCalibration;
            }
            set
            {
                lastCalibration = value;

                SaveCalibrationSetup();
            }
        }

        public DateTime NextCalibration
        {
            get
            {
                return nextCalibration;
            }
            set
            {
                nextCalibration = value;

                SaveCalibrationSetup();
            }
        }

        public DateTime DefaultAccreditedCalibrationDateTime
        {
            get
            {
                // Fixed date that the constructor uses as the starting value for LastCalibration,
                // NextCalibration and NextAccreditedCalibrationDateTime until the file supplies
                // values.
                return new DateTime(2000, 1, 1, 0, 0, 0);
            }
        }

        public DateTime NextAccreditedCalibrationDateTime
        {
            get
            {
                return nextAccreditedCalibrationDateTime;
            }
            set
            {
                nextAccreditedCalibrationDateTime = value;

                SaveCalibrationSetup();
            }
        }        

        /// <summary>
        /// Linear scan matching family, part flag and type together. It does not stop at the first
        /// hit; the result is true if any entry matches. AddNewCalibrators uses it so that a
        /// default is not added twice.
        /// </summary>
        private bool CalibratorCollectionContains(FamilyEnum family, bool isPart, PersistentDataCalibratorType calibratorType)
        {
            bool contains = false;
            for (int i = 0; i < calibrators.Count; i++)
            {
                if (calibrators[i].Family == family && calibrators[i].IsPart == isPart && calibrators[i].CalibratorType == calibratorType)
                {
                    contains = true;
                }
            }
            return contains;
        }

        /// <summary>
        /// Makes sure a family/part group has a selection. If any entry in the group is already
        /// selected, nothing changes. Otherwise the first entry of the default type is selected.
        /// For example, a loaded file with non-part Microphone 4231 and Custom both unselected ends
        /// with 4231 selected. If no entry of the default type exists, the group stays unselected
        /// and SelectedCalibrator(transducer) throws for it.
        /// </summary>
        private void SetDefaultCalibratorSelected(FamilyEnum family, bool isPart, PersistentDataCalibratorType defaultCalibratorType)
        {
            for (int i = 0; i < calibrators.Count; i++)
            {
                if (calibrators[i].Family == family && calibrators[i].IsPart == isPart && calibrators[i].IsSelected)
                {
                    return;
                }
            }
            for (int i = 0; i < calibrators.Count; i++)
            {
                if (calibrators[i].Family == family && calibrators[i].IsPart == isPart && calibrators[i].CalibratorType == defaultCalibratorType)
                {
                    ((PersistentDataCalibrator)calibrators[i]).isSelected = true;
                    return;
                }
            }
        }

        // If an existing calibration setup was loaded we need to add the new ones if they don't already exist
        private void AddNewCalibrators()
        {
            // Covers the same nine family/part/type combinations that CreateCalibrationSetup
            // builds, so afterwards each of them exists alongside whatever extra entries the file
            // held. Entries added here pass false as the last constructor argument, where
            // CreateCalibrationSetup passes true for the group default. The group's selection is
            // then settled by the SetDefaultCalibratorSelected call that follows each block.
            if (!CalibratorCollectionContains(FamilyEnum.Microphone, false, PersistentDataCalibratorType.Type4231))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4231, "4231", true, "", 94, false, false));
            }
            if (!CalibratorCollectionContains(FamilyEnum.Microphone, false, PersistentDataCalibratorType.Custom))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Custom, "Custom", false, "", 124, false, false));
            }
            SetDefaultCalibratorSelected(FamilyEnum.Microphone, false, PersistentDataCalibratorType.Type4231);

            if (!CalibratorCollectionContains(FamilyEnum.Accelerometer, false, PersistentDataCalibratorType.Type4294))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Accelerometer, PersistentDataCalibratorType.Type4294, "4294", true, "", 10, false, false));
            }
            if (!CalibratorCollectionContains(FamilyEnum.Accelerometer, false, PersistentDataCalibratorType.Custom))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Accelerometer, PersistentDataCalibratorType.Custom, "Custom", false, "", 10, false, false));
            }
            SetDefaultCalibratorSelected(FamilyEnum.Accelerometer, false, PersistentDataCalibratorType.Type4294);
            
            if (!CalibratorCollectionContains(FamilyEnum.Auxiliary, false, PersistentDataCalibratorType.Custom))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Auxiliary, PersistentDataCalibratorType.Custom, "Custom", false, "", 1, false, false));
            }
            SetDefaultCalibratorSelected(FamilyEnum.Auxiliary, false, PersistentDataCalibratorType.Custom);

            if (!CalibratorCollectionContains(FamilyEnum.Microphone, true, PersistentDataCalibratorType.Type3541))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type3541, "3541", false, "", 118, true, false));
            }
            if (!CalibratorCollectionContains(FamilyEnum.Microphone, true, PersistentDataCalibratorType.Type4231))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4231, "4231", true, "", 94, true, false));
            }
            if (!CalibratorCollectionContains(FamilyEnum.Microphone, true, PersistentDataCalibratorType.Type4297))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4297, "4297", false, "", 94, true, false));
            }
            if (!CalibratorCollectionContains(FamilyEnum.Microphone, true, PersistentDataCalibratorType.Custom))
            {
                calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Custom, "Custom", false, "", 124, true, false));
            }
            SetDefaultCalibratorSelected(FamilyEnum.Microphone, true, PersistentDataCalibratorType.Type4297);

            // Runs even when nothing was added, so every construction or lazy reload rewrites the
            // file with the current version and values.
            SaveCalibrationSetup();
        }

        /// <summary>
        /// Reads the file into the fields. If anything goes wrong, or no usable calibrators result,
        /// it falls back to the default list and saves it. Scalar settings missing from the file
        /// keep whatever value they held before the call.
        /// </summary>
        private void LoadCalibrationSetup()
        {
            bool isValid = true;
            string stringValue;

            int depth = 1;

            // Cleared so that unknown elements from an earlier load are not kept twice.
            xmlStorage = null;

            // The returned path is used for reading. The finally block below pairs this call with
            // EndDiskAccess even when parsing throws.
            string path = calibrationSetupFile.BeginDiskAccess(FileAccess.ReadWrite);
            BKXmlTextReader reader = null;

            try
            {
                reader = new BKXmlTextReader(path);

                // The first node must be the CalibrationSetup root. SaveCalibrationSetup writes no
                // XML declaration, so its files begin directly with that element.
                if (reader.Read())
                {
                    if (reader.Name == "CalibrationSetup")
                    {
                        // Same depth counting as ReadCalibratorCollection, one level deeper. The
                        // loop stops when the root's end tag returns depth to 0.
                        while ((depth > 0) && reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case (XmlNodeType.Element):
                                    if (!reader.IsEmptyElement)
                                    {
                                        depth++;

                                        string name = reader.Name;

                                        switch (name)
                                        {
                                            case ("Version"):
                                                // Moves to the element's text. The loop's next Read
                                                // then meets the end tag and lowers depth in the
                                                // EndElement case. For example, <Version>1</Version>
                                                // takes depth from 1 to 2 and back to 1.
                                                reader.Read();

                                                // If the element holds no text node, the field stays
                                                // unchanged. The same pattern applies to every
                                                // scalar element below.
                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                }

                                                break;
                                            case ("Calibrators"):
                                                // On return the reader is on the Calibrators end
                                                // tag, so the check after this switch lowers depth
                                                // for it. isValid is overwritten by this call, so
                                                // only the last Calibrators element read counts.
                                                calibrators = ReadCalibratorCollection(this, reader, out isValid);
                                                break;
                                            case ("AutomaticCalibrationReminder"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    if (stringValue == "On")
                                                    {
                                                        automaticCalibrationReminder = AutomaticCalibrationReminder.On;
                                                    }
                                                    else
                                                    {
                                                        automaticCalibrationReminder = AutomaticCalibrationReminder.Off;
                                                    }
                                                }
                                                break;
                                            case ("CalibrationInterval"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    // Any text other than "Months12" is taken as
                                                    // Months24.
                                                    if (stringValue == "Months12")
                                                    {
                                                        calibrationInterval = CalibrationInterval.Months12;
                                                    }
                                                    else
                                                    {
                                                        calibrationInterval = CalibrationInterval.Months24;
                                                    }
                                                }
                                                break;
                                            case ("LastCalibration"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    // Malformed text makes DateTime.Parse throw. The
                                                    // catch below then rebuilds the calibrator list,
                                                    // while settings already read in this pass keep
                                                    // their new values.
                                                    lastCalibration = DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case ("NextCalibration"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    nextCalibration = DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case ("NextAccreditedCalibrationDateTime"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    nextAccreditedCalibrationDateTime = DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                break;
                                            case ("AccreditedReminder"):
                                                reader.Read();

                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    stringValue = reader.Value;
                                                    if (stringValue == "On")
                                                    {
                                                        accreditedReminder = AutomaticCalibrationReminder.On;
                                                    }
                                                    else
                                                    {
                                                        accreditedReminder = AutomaticCalibrationReminder.Off;
                                                    }
                                                }
                                                break;
                                            default:
                                                if (xmlStorage == null)
                                                {
                                                    xmlStorage = new XmlStorage();
                                                }
                                                // The element's content is handed to XmlStorage so
                                                // SaveCalibrationSetup can write it back. If the
                                                // reader is left on the closing tag, the check below
                                                // balances depth.
                                                xmlStorage.Read(name, reader);
                                                break;
                                        }

                                        // Covers readers that finish on the element's own end tag,
                                        // where the loop's next Read would move past that tag
                                        // without decrementing.
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            depth--;
                                        }
                                    }
                                    break;
                                case (XmlNodeType.EndElement):
                                    depth--;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Any other first node ends the read with nothing loaded, which leaves
                        // calibrators as it was before the call.
                        depth = 0;
                    }
                }
            }
            catch (Exception)
            {
                if (calibrators != null)
                {
                    // Partially read calibrators are dropped. The list is cleared rather than
                    // nulled, and the count test below then triggers the rebuild.
                    calibrators.Clear();
                }
                isValid = false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                calibrationSetupFile.EndDiskAccess(false);
            }

            // The rebuild happens when a calibrator was invalid, no Calibrators element was read,
            // or it held none. Only the calibrator list is replaced; scalar settings already read
            // are saved as they are.
            if (!isValid || calibrators == null || calibrators.Count == 0)
            {
                CreateCalibrationSetup();
                SaveCalibrationSetup();
            }           

        }

        #endregion

        #region PersistentDataCalibrationSetup Members

        /// <summary>
        /// Order matters. Defaults are set first so elements missing from the file leave them in
        /// place. A new file is filled with the default setup and saved, then read back by
        /// LoadCalibrationSetup. AddNewCalibrators runs last because it needs the loaded list.
        /// </summary>
        internal PersistentDataCalibrationSetup(PersistentDataTransducerDatabase transducerDatabase)
        {
            // The concrete type is needed for OnChanged and for LockObject, which guards the
            // calibrator list.
            persistentData = (PersistentData)transducerDatabase.PersistentData;

            storageFolder = transducerDatabase.StorageFolder;
            calibrators = null;

            automaticCalibrationReminder = AutomaticCalibrationReminder.On;
            accreditedReminder = AutomaticCalibrationReminder.On;
            calibrationInterval = CalibrationInterval.Months12;
            lastCalibration = DefaultAccreditedCalibrationDateTime;
            nextCalibration = DefaultAccreditedCalibrationDateTime;
            nextAccreditedCalibrationDateTime = DefaultAccreditedCalibrationDateTime;

            calibrationSetupFile = storageFolder.GetFile(calibrationSetupFilename);
            if (calibrationSetupFile == null)
            {
                calibrationSetupFile = storageFolder.CreateFile(calibrationSetupFilename);

                CreateCalibrationSetup();
                SaveCalibrationSetup();
            }
            LoadCalibrationSetup();

            AddNewCalibrators();
        }

        /// <summary>
        /// Replaces the list with nine defaults, one per family/part/type combination. In each
        /// family/part group exactly one entry passes true as the last argument, and that entry is
        /// the same type SetDefaultCalibratorSelected uses as the group default. It neither saves
        /// nor resets the reminder, interval or date fields; callers save afterwards.
        /// </summary>
        private void CreateCalibrationSetup()
        {
            calibrators = new PersistentDataCalibratorCollection();
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4231, "4231", true, "", 94, false, true));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Custom, "Custom", false, "", 124, false, false));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Accelerometer, PersistentDataCalibratorType.Type4294, "4294", true, "", 10, false, true));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Accelerometer, PersistentDataCalibratorType.Custom, "Custom", false, "", 10, false, false));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Auxiliary, PersistentDataCalibratorType.Custom, "Custom", false, "", 1, false, true));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type3541, "3541", false, "", 118, true, false));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4231, "4231", true, "", 94, true, false));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Type4297, "4297", false, "", 94, true, true));
            calibrators.Add(new PersistentDataCalibrator(this, FamilyEnum.Microphone, PersistentDataCalibratorType.Custom, "Custom", false, "", 124, true, false));
        }

        /// <summary>
        /// Rewrites the whole document from memory: the version, each calibrator, the scalar
        /// settings, then any retained unknown elements, all inside the root. Loading matches
        /// elements by name, so this order is not required by the reader. Any exception is caught
        /// here, so setters and SelectCalibrator return normally whether or not the write
        /// succeeded.
        /// </summary>
        internal void SaveCalibrationSetup()
        {
            try
            {
                string path = calibrationSetupFile.BeginDiskAccess(FileAccess.ReadWrite);
                XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8);

                writer.Formatting = Formatting.Indented;
                writer.WriteStartElement("CalibrationSetup");
                writer.WriteStartElement("Version");
                writer.WriteString(version.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Calibrators");
                // The count is captured once before the loop writes each entry.
                for (int i = 0, count = calibrators.Count; i < count; i++)
                {
                    writer.WriteStartElement("Calibrator");
                    // Each calibrator writes only its inner content. The Calibrator wrapper
                    // written here is what ReadCalibratorCollection looks for before handing the
                    // reader to the calibrator constructor.
                    calibrators[i].BKXmlSerialize(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("AutomaticCalibrationReminder");
                writer.WriteString(automaticCalibrationReminder.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("CalibrationInterval");
                writer.WriteString(calibrationInterval.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("LastCalibration");
                writer.WriteString(lastCalibration.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("NextCalibration");
                writer.WriteString(nextCalibration.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("AccreditedReminder");
                // Goes through the property getter, which returns the field without saving.
                writer.WriteString(AccreditedReminder.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("NextAccreditedCalibrationDateTime");
                writer.WriteString(nextAccreditedCalibrationDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                if (xmlStorage != null)
                {
                    // Elements kept from the last load are emitted after the known ones, still
                    // inside the root element.
                    xmlStorage.Write(writer);
                }

                writer.WriteEndElement();

                writer.Close();

                calibrationSetupFile.EndDiskAccess(true);
            }
            catch
            {
            }
        }

        public IPersistentDataCalibratorCollection Calibrators
        {
            get
            {
                // When the list is null, it is reloaded and merged under the lock, so concurrent
                // callers do not load twice.
                lock (persistentData.LockObject)
                {
                    if (calibrators == null)
                    {
                        LoadCalibrationSetup();
                        AddNewCalibrators();
                    }
                    return calibrators;
                }
            }
        }

        /// <summary>
        /// Returns a new collection that holds the same calibrator objects as the setup, so
        /// selection flags seen through it are the setup's own. A transducer implementing
        /// IPersistentDataMicrophonePartTransducer matches only part entries. With the defaults,
        /// such a Microphone transducer gets four entries: 3541, 4231, 4297 and Custom.
        /// </summary>
        public IPersistentDataCalibratorCollection TransducerCalibrators(IPersistentDataTransducer transducer)
        {
            lock (persistentData.LockObject)
            {
                if (calibrators == null)
                {
                    LoadCalibrationSetup();
                    AddNewCalibrators();
                }

                PersistentDataCalibratorCollection transducerCalibrators = new PersistentDataCalibratorCollection();

                bool isPart = false;

                if (transducer is IPersistentDataMicrophonePartTransducer)
                {
                    isPart = true;
                }

                for (int i = 0; i < calibrators.Count; i++)
                {
                    if (calibrators[i].IsPart == isPart && calibrators[i].Family == transducer.Family)
                    {
                        transducerCalibrators.Add(calibrators[i]);
                    }
                }

                return transducerCalibrators;
            }
        }

        /// <summary>
        /// Clears the selection across the calibrator's family/part group, then marks the passed
        /// object itself as selected. The argument is cast to PersistentDataCalibrator, so another
        /// implementation throws InvalidCastException.
        /// </summary>
        public void SelectCalibrator(IPersistentDataCalibrator calibrator)
        {
            lock (persistentData.LockObject)
            {
                // Reading Count through the property triggers the lazy load before the loop
                // indexes the field. The getter takes the same lock again, which Monitor allows on
                // one thread.
                int count = Calibrators.Count;
                FamilyEnum family = calibrator.Family;
                bool isPart = calibrator.IsPart;

                for (int i = 0; i < count; i++)
                {
                    PersistentDataCalibrator c = (PersistentDataCalibrator)calibrators[i];
                    if (c.Family == family && c.IsPart == isPart)
                    {
                        c.isSelected = false;
                    }
                }

                ((PersistentDataCalibrator)calibrator).isSelected = true;
                SaveCalibrationSetup();
            }

            // Raised after the lock is released, so handlers run without holding it.
            OnChanged(PersistentDataObjectType.CalibrationSetup, this, PersistentDataCalibrationSetupEventType.SelectionChanged, null, userObject);
        }

        /// <summary>
        /// Ignores the part flag and returns the first selected entry of the family in list order.
        /// With the default order, Microphone returns the non-part selection. Throws
        /// InvalidOperationException when no entry of the family is selected.
        /// </summary>
        public IPersistentDataCalibrator SelectedCalibrator(FamilyEnum family)
        {
            lock (persistentData.LockObject)
            {
                int count = Calibrators.Count;

                for (int i = 0; i < count; i++)
                {
                    IPersistentDataCalibrator calibrator = calibrators[i];
                    if (calibrator.Family == family && calibrator.IsSelected)
                    {
                        return calibrator;
                    }
                }

                throw new InvalidOperationException(string.Format("No calibrator of family '{0}' was selected", family.ToString()));
            }
        }

        /// <summary>
        /// Matches family and part flag, so each family/part group is answered separately. Throws
        /// InvalidOperationException when that group has no selection.
        /// </summary>
        public IPersistentDataCalibrator SelectedCalibrator(IPersistentDataTransducer transducer)
        {
            lock (persistentData.LockObject)
            {
                int count = Calibrators.Count;

                bool isPart = false;

                if (transducer is IPersistentDataMicrophonePartTransducer)
                {
                    isPart = true;
                }

                for (int i = 0; i < count; i++)
                {
                    IPersistentDataCalibrator calibrator = calibrators[i];
                    if (calibrator.Family == transducer.Family && calibrator.IsPart == isPart && calibrator.IsSelected)
                    {
                        return calibrator;
                    }
                }

                throw new InvalidOperationException(string.Format("No calibrator of family '{0}' was selected", transducer.Family.ToString()));
            }
        }

        /// <summary>
        /// Includes both part and non-part entries; with the defaults, Microphone yields six. It
        /// reads the field directly and does not go through the Calibrators lazy load.
        /// </summary>
        public IPersistentDataCalibratorCollection GetCalibrators(FamilyEnum family)
        {
            lock (persistentData.LockObject)
            {
                PersistentDataCalibratorCollection calibratorsToReturn = new PersistentDataCalibratorCollection();
                int count = calibrators.Count;

                for (int i = 0; i < count; i++)
                {
                    IPersistentDataCalibrator calibrator = calibrators[i];
                    if (calibrator.Family == family)
                    {
                        calibratorsToReturn.Add(calibrator);
                    }
                }

                return calibratorsToReturn;
            }
        }

        /// <summary>
        /// Uses the same family and part filter as TransducerCalibrators.
        /// </summary>
        public IPersistentDataCalibratorCollection GetCalibrators(IPersistentDataTransducer transducer)
        {
            lock (persistentData.LockObject)
            {
                PersistentDataCalibratorCollection calibratorsToReturn = new PersistentDataCalibratorCollection();
                bool isPart = false;

                if (transducer is IPersistentDataMicrophonePartTransducer)
                {
                    isPart = true;
                }

                int count = calibrators.Count;

                for (int i = 0; i < count; i++)
                {
                    IPersistentDataCalibrator calibrator = calibrators[i];
                    if (calibrator.Family == transducer.Family && calibrator.IsPart == isPart)
                    {
                        calibratorsToReturn.Add(calibrator);
                    }
                }

                return calibratorsToReturn;
            }
        }

        /// <summary>
        /// Any type without its own case, Custom included, maps to "Custom". The four numeric
        /// strings are the same names the default calibrators are created with.
        /// </summary>
        public string CalibratorTypeEnumToString(PersistentDataCalibratorType calibratorType)
        {
            switch (calibratorType)
            {
                case (PersistentDataCalibratorType.Type4231):
                    return "4231";
                case (PersistentDataCalibratorType.Type4294):
                    return "4294";
                case (PersistentDataCalibratorType.Type3541):
                    return "3541";
                case (PersistentDataCalibratorType.Type4297):
                    return "4297";
                default:
                    return "Custom";
            }
        }

        /// <summary>
        /// Works in two passes: the first counts matches so the array can be sized exactly, and the
        /// second fills it in list order. Part and non-part entries are both included, so names can
        /// repeat. With the defaults, Microphone gives "4231", "Custom", "3541", "4231", "4297",
        /// "Custom".
        /// </summary>
        public string[] GetTypesInFamily(FamilyEnum family)
        {
            lock (persistentData.LockObject)
            {
                int count = calibrators.Count;

                int i, num = 0;
                for (i = 0; i < count; i++)
                {
                    if (calibrators[i].Family == family)
                    {
                        num++;
                    }
                }

                string[] typesInFamily = new string[num];

                int j, index = 0;

                for (j = 0; j < count; j++)
                {
                    IPersistentDataCalibrator calibrator = calibrators[j];
                    if (calibrator.Family == family)
                    {
                        typesInFamily[index++] = CalibratorTypeEnumToString(calibrator.CalibratorType);
                    }
                }

                return typesInFamily;
            }
        }

        #endregion

        #region IPersistentDataCalibrationSetup Members


        public IPersistentData PersistentData
        {
            get
            {
                return persistentData;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed as the last argument of the SelectionChanged notification that SelectCalibrator
        /// raises.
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
}
