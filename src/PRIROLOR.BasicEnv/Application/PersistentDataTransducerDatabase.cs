/*
 * Loads every transducer file of a storage folder at construction and makes sure one "none"
 * transducer exists. It then handles lookups, creation and deletion of transducers, and maps each
 * socket, channel and probe flag to a transducer id. That mapping and the current physical unit
 * live in a PersistentDataSettingsFile, which is saved on every change. Methods do their
 * collection and settings work under persistentData.lockObject and raise persistentData.OnChanged
 * after releasing it, except where a public Create method holds the lock around Add. Creation
 * always goes through NewFileName, then the transducer class, then Add, which stamps the creation
 * time, saves the transducer and registers it.
 */
using System;
using System.IO;
using System.Xml;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The transducers known to the instrument: one file TransNNNN.xml per transducer (its
    /// calibration history in CalibNNNN.xml) in the Transducers folder, the calibration setup
    /// (CalibrationSetup.xml) and the transducer chosen for each socket and channel
    /// (TransducerDatabase.xml). There is always a "none" transducer, the choice of a socket
    /// that has no transducer.
    /// </summary>
    public class PersistentDataTransducerDatabase : IPersistentDataTransducerDatabase
    {
        internal const string TransducerFilePrefix = "Trans";
        internal const string TransducerFileExtension = ".xml";
        internal const string SettingsFileName = "TransducerDatabase.xml";

        private readonly PersistentData persistentData;
        private readonly IStorageFolder storageFolder;
        private readonly PersistentDataSettingsFile settings;
        private readonly PersistentDataTransducerCollection transducers = new PersistentDataTransducerCollection();
        /// <summary>
        /// Set once in the constructor, either to a loaded transducer flagged as none or to a new
        /// one. DeleteTransducer refuses it, and socket lookups fall back to it.
        /// </summary>
        private PersistentDataTransducer noneTransducer;
        /// <summary>
        /// Made on first use of CalibrationSetup.
        /// </summary>
        private PersistentDataCalibrationSetup calibrationSetup;
        private object userObject;

        internal PersistentDataTransducerDatabase(PersistentData persistentData, IStorageFolder storageFolder)
        {
            this.persistentData = persistentData;
            this.storageFolder = storageFolder;
            // The socket mapping is read before any transducer is loaded, from the file system
            // path of the storage folder.
            this.settings = new PersistentDataSettingsFile(Path.Combine(persistentData.GetFolderPath(storageFolder), SettingsFileName));

            foreach (IStorageNode node in storageFolder.Nodes)
            {
                // Only names of the form Trans*.xml are loaded; calibration files named Calib*.xml
                // fail the prefix test.
                if (node.Type == StorageNodeType.File && node.Name.StartsWith(TransducerFilePrefix) && node.Name.EndsWith(TransducerFileExtension))
                {
                    PersistentDataTransducer transducer = Load((IStorageFile)node);
                    transducers.Add(transducer);
                    // If more than one loaded file is flagged as none, the last one enumerated is
                    // kept.
                    if (transducer.IsNoneTransducer)
                        noneTransducer = transducer;
                }
            }

            // Runs only when no loaded file is flagged as none. The new none transducer takes the
            // next free file name and is saved and added before its first calibration is made.
            if (noneTransducer == null)
            {
                noneTransducer = new PersistentDataTransducer(this, NewFileName());
                noneTransducer.IsNoneTransducer = true;
                noneTransducer.CreationTimeZone = new PRIROLOR.Platform.Utility.DateTimeZone();
                noneTransducer.nominalSensitivity = 0.05;   // the 50 mV/Pa that the machines set up a channel with
                noneTransducer.SaveTransducer();
                transducers.Add(noneTransducer);
                // Its first calibration, as the model gives each transducer created later on its Created event;
                // that event is not sent from here, while the database is still being built.
                noneTransducer.CalibrationHistory.CreateCalibration(noneTransducer.CreationTimeZone, noneTransducer.NominalSensitivity, noneTransducer.CreationTimeZone, "", PersistentDataDefaults.DefaultUserName, InputEnum.TopSocket, PersistentDataCalibrationType.Internal, "", "");
            }
            // Sorting comes after the none transducer is added, so it takes its sorted place among
            // the rest.
            transducers.Sort();
        }

        /// <summary>
        /// Reads a transducer file into the class its content names: a direct transducer, a
        /// microphone part, a microphone or an accelerometer.
        /// </summary>
        private PersistentDataTransducer Load(IStorageFile file)
        {
            XmlDocument document = new XmlDocument();
            // Disk access is held only around the XML load; the finally block ends it even when
            // the load throws.
            string fileName = file.BeginDiskAccess(FileAccess.Read);
            try
            {
                document.Load(fileName);
            }
            catch (XmlException)
            {
                // A file that is not well-formed XML is still loaded, as a plain
                // PersistentDataTransducer. Other exceptions, such as I/O errors, leave the
                // constructor.
                document = null;
            }
            finally
            {
                file.EndDiskAccess(false);
            }

            XmlElement root = document == null ? null : document.DocumentElement;
            // A DirectTransducer element of "1" wins over any Family element. A Microphone family
            // with a Part element becomes a part transducer, and an unknown family or a missing
            // root falls through to the base class.
            if (root != null && root["DirectTransducer"] != null && root["DirectTransducer"].InnerText == "1")
                return new PersistentDataDirectTransducer(this, file);
            if (root != null && root["Family"] != null)
            {
                switch (root["Family"].InnerText)
                {
                    case "Microphone":
                        if (root["Part"] != null)
                            return new PersistentDataMicrophonePartTransducer(this, file);
                        return new PersistentDataMicrophoneTransducer(this, file);
                    case "Accelerometer":
                        return new PersistentDataAccelerometerTransducer(this, file);
                }
            }
            return new PersistentDataTransducer(this, file);
        }

        /// <summary>
        /// The next free file name TransNNNN.xml.
        /// </summary>
        private string NewFileName()
        {
            int number = 0;
            foreach (IPersistentDataTransducer transducer in transducers)
            {
                // Strips the five-character prefix and the four-character extension:
                // "Trans0003.xml" gives "0003".
                string digits = transducer.Filename.Substring(TransducerFilePrefix.Length, transducer.Filename.Length - TransducerFilePrefix.Length - TransducerFileExtension.Length);
                int n;
                // number ends one above the highest number parsed. With Trans0000.xml and
                // Trans0003.xml it is 4, giving Trans0004.xml, so numbers freed by deletions are
                // not reused. Names whose middle is not a number are ignored.
                if (int.TryParse(digits, out n) && n >= number)
                    number = n + 1;
            }
            // D4 pads to at least four digits; numbers above 9999 simply get longer.
            return TransducerFilePrefix + number.ToString("D4") + TransducerFileExtension;
        }

        private PersistentDataTransducer Add(PersistentDataTransducer transducer)
        {
            lock (persistentData.lockObject)
            {
                // The creation time is set and the file saved before the transducer enters the
                // collection.
                transducer.CreationTimeZone = new PRIROLOR.Platform.Utility.DateTimeZone();
                transducer.SaveTransducer();
                transducers.Add(transducer);
            }
            // Raised after Add's own lock is released. The public Create methods call Add while
            // already holding the same lock, which Monitor lets the same thread re-enter, so for
            // them the event runs under the lock.
            persistentData.OnChanged(PersistentDataObjectType.Transducer, transducer, PersistentDataTransducerEventType.Created, null, transducer.UserObject);
            return transducer;
        }

        private static string SocketKey(string socket, TChannels channel, bool probe)
        {
            // On the top socket, a channel whose integer value is 1 gives "TopSocket1", or
            // "TopSocket1Probe" for the probe setting. Probe and non-probe assignments are
            // therefore separate keys.
            return socket + (int)channel + (probe ? "Probe" : "");
        }

        private IPersistentDataTransducer GetSocketTransducer(string socket, TChannels channel, bool probe)
        {
            lock (persistentData.lockObject)
            {
                string id = settings.GetString(SocketKey(socket, channel, probe), null);
                // An unassigned key, or an id for which the collection indexer gives null, yields
                // the none transducer, so callers get no null here.
                IPersistentDataTransducer transducer = id == null ? null : transducers[id];
                return transducer ?? noneTransducer;
            }
        }

        private void SetSocketTransducer(string socket, TChannels channel, IPersistentDataTransducer transducer, bool probe, PersistentDataTransducerDatabaseEventType eventType)
        {
            lock (persistentData.lockObject)
            {
                // Passing null removes the key, which the getter then reads as the none
                // transducer. The settings file is rewritten inside the lock.
                settings.SetString(SocketKey(socket, channel, probe), transducer == null ? null : transducer.Id);
            }
            // Raised outside the lock, carrying the database's own user object.
            persistentData.OnChanged(PersistentDataObjectType.TransducerDatabase, this, eventType, null, userObject);
        }

        public IPersistentDataTransducer GetTopSocketTransducer(TChannels channel, bool probe)
        {
            return GetSocketTransducer("TopSocket", channel, probe);
        }

        public void SetTopSocketTransducer(TChannels channel, IPersistentDataTransducer transducer, bool probe)
        {
            SetSocketTransducer("TopSocket", channel, transducer, probe, PersistentDataTransducerDatabaseEventType.TopSocketTransducerChanged);
        }

        public IPersistentDataTransducer GetRearSocketTransducer(TChannels channel, bool probe)
        {
            return GetSocketTransducer("RearSocket", channel, probe);
        }

        public void SetRearSocketTransducer(TChannels channel, IPersistentDataTransducer transducer, bool probe)
        {
            SetSocketTransducer("RearSocket", channel, transducer, probe, PersistentDataTransducerDatabaseEventType.RearSocketTransducerChanged);
        }

        public IStorageFolder StorageFolder
        {
            get { return storageFolder; }
        }

        public IPersistentDataTransducerCollection Transducers
        {
            get { return transducers; }
        }

        public IPersistentDataTransducer GetTransducerById(string id)
        {
            lock (persistentData.lockObject)
            {
                return transducers[id];
            }
        }

        /// <summary>
        /// A microphone; a part of a sound intensity pair when a part is given.
        /// </summary>
        public IPersistentDataTransducer CreateTransducer(MicrophoneType microphoneType, MicrophonePartType part)
        {
            PersistentDataMicrophoneTransducer microphone;
            lock (persistentData.lockObject)
            {
                // Only Part1 and Part2 make a part transducer; any other part value makes a plain
                // microphone.
                if (part == MicrophonePartType.Part1 || part == MicrophonePartType.Part2)
                    microphone = new PersistentDataMicrophonePartTransducer(this, NewFileName());
                else
                    microphone = new PersistentDataMicrophoneTransducer(this, NewFileName());
                Add(microphone);
            }
            // The type, and the part below, are set after Add has saved the file and raised
            // Created.
            microphone.MicrophoneType = microphoneType;
            if (microphone is PersistentDataMicrophonePartTransducer)
                ((PersistentDataMicrophonePartTransducer)microphone).Part = part;
            return microphone;
        }

        public void CreateTransducerPair(MicrophoneType microphoneType, out IPersistentDataTransducer transducer1, out IPersistentDataTransducer transducer2)
        {
            PersistentDataMicrophonePartTransducer part1 = (PersistentDataMicrophonePartTransducer)CreateTransducer(microphoneType, MicrophonePartType.Part1);
            PersistentDataMicrophonePartTransducer part2 = (PersistentDataMicrophonePartTransducer)CreateTransducer(microphoneType, MicrophonePartType.Part2);
            // The two parts are linked to each other only after both exist, each having been
            // created under its own lock.
            part1.OtherPart = part2;
            part2.OtherPart = part1;
            transducer1 = part1;
            transducer2 = part2;
        }

        public IPersistentDataTransducer CreateTransducer(AccelerometerType accelerometerType)
        {
            PersistentDataAccelerometerTransducer accelerometer;
            lock (persistentData.lockObject)
            {
                accelerometer = new PersistentDataAccelerometerTransducer(this, NewFileName());
                Add(accelerometer);
            }
            accelerometer.AccelerometerType = accelerometerType;
            return accelerometer;
        }

        /// <summary>
        /// A direct transducer.
        /// </summary>
        public IPersistentDataTransducer CreateTransducer()
        {
            lock (persistentData.lockObject)
            {
                return Add(new PersistentDataDirectTransducer(this, NewFileName()));
            }
        }

        /// <summary>
        /// Deletes the files of the transducer; the sockets that used it get the none transducer.
        /// The none transducer itself is never deleted.
        /// </summary>
        public void DeleteTransducer(IPersistentDataTransducer transducer, bool probe)
        {
            // A null transducer or the none transducer returns at once, with no event.
            if (transducer == null || transducer == noneTransducer)
                return;

            lock (persistentData.lockObject)
            {
                foreach (string socket in new string[] { "TopSocket", "RearSocket" })
                {
                    // Covers every channel value from Ch1 up to, but not including, NoOfChannels.
                    // Only keys with the given probe flag are cleared, and each cleared key
                    // rewrites the settings file.
                    for (TChannels channel = TChannels.Ch1; channel < TChannels.NoOfChannels; channel++)
                    {
                        if (settings.GetString(SocketKey(socket, channel, probe), null) == transducer.Id)
                            settings.SetString(SocketKey(socket, channel, probe), null);
                    }
                }

                IStorageFile file = storageFolder.GetFile(transducer.Filename);
                if (file != null)
                    file.Delete(false);
                // The calibration history file is found by swapping the prefix, so Trans0004.xml
                // gives Calib0004.xml. Either file may already be missing.
                file = storageFolder.GetFile(transducer.Filename.Replace("Trans", "Calib"));
                if (file != null)
                    file.Delete(false);
                transducers.Remove(transducer);
            }
            // Carries the deleted transducer's user object, not the database's.
            persistentData.OnChanged(PersistentDataObjectType.TransducerDatabase, this, PersistentDataTransducerDatabaseEventType.TransducerDeleted, null, transducer.UserObject);
        }

        public IPersistentDataCalibrationSetup CalibrationSetup
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    // Created lazily under the lock, so concurrent callers share one instance.
                    if (calibrationSetup == null)
                        calibrationSetup = new PersistentDataCalibrationSetup(this);
                    return calibrationSetup;
                }
            }
        }

        public IPersistentData PersistentData
        {
            get { return persistentData; }
        }

        public object UserObject
        {
            get { return userObject; }
            set { userObject = value; }
        }

        public PhysicalUnit CurrentPhysicalUnit
        {
            // With nothing stored, the unit is SI. A stored name that is not a PhysicalUnit member
            // makes Enum.Parse throw.
            get { return (PhysicalUnit)Enum.Parse(typeof(PhysicalUnit), settings.GetString("CurrentPhysicalUnit", PhysicalUnit.SI.ToString())); }
            // Stored by enum name and saved at once.
            set { settings.SetString("CurrentPhysicalUnit", value.ToString()); }
        }
    }
}
