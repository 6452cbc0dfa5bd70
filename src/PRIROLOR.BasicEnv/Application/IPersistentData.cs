/*
 * Declares the contracts for the instrument's persistent storage, rooted at IPersistentData, which
 * carries users, the transducer database, storage-device state, web-server and ambient settings.
 * Annotations live in annotation containers, which create them, keep per-type counters and
 * generate their names. Calibration records, CIC check records and calibrator selection sit in
 * separate interfaces. Most of these types expose a PersistentData back-reference to the root, and
 * several carry a UserObject slot for caller-specific data. The DeviceChange enum is the value
 * type of the root's DeviceChanged property.
 */
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv;
using PRIROLOR.Platform.Hardware;
using System;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A lockable annotation that owns a main storage file and may also have a thumbnail file. It
    /// can be copied, moved, renamed or deleted and knows both its container and the root store.
    /// </summary>
    public interface IPersistentDataAnnotation : IPersistentDataLockableObject
    {
        /// <summary>
        /// Counterpart of IPersistentDataAnnotationContainer.CreateAnnotationBegin, which returns
        /// the annotation instance this method is called on.
        /// </summary>
        void CreateAnnotationEnd();

        string FullPath { get; }

        String Name { get; }

        PersistentDataAnnotationType Type { get; }

        IStorageFile StorageFile { get; }
        IStorageFile StorageFileThumbnail { get; }
        bool HasThumbnail { get; }
        
        void Delete();
        /// <summary>
        /// CopyTo and MoveTo both return the annotation as it exists in the target container; the
        /// overloads taking newName let the result get a different name than the source.
        /// </summary>
        IPersistentDataAnnotation CopyTo(IPersistentDataAnnotationContainer newParent);
        IPersistentDataAnnotation CopyTo(IPersistentDataAnnotationContainer newParent, string newName);
        IPersistentDataAnnotation MoveTo(IPersistentDataAnnotationContainer newParent);
        IPersistentDataAnnotation MoveTo(IPersistentDataAnnotationContainer newParent, string newName);
        void Rename(String newName);

        /// <summary>
        /// Creation and last-write times are offered both as UTC and as local time, and all four
        /// are settable.
        /// </summary>
        DateTime CreationTimeUtc { get; set; }
        DateTime CreationTime { get; set; }
        DateTime LastWriteTimeUtc { get; set; }
        DateTime LastWriteTime { get; set; }

        Int64 Size { get; }

        IPersistentData PersistentData { get; }
        IPersistentDataAnnotationContainer ParentContainer { get; }

        /// <summary>
        /// This property allows to attach a user specific object to the 
        /// annotation.
        /// </summary>
        Object UserObject { get; set; }
    }

    /// <summary>
    /// Annotations can be reached by position, which can also be assigned, or by name, which is
    /// read-only.
    /// </summary>
    public interface IPersistentDataAnnotationCollection : System.Collections.ICollection
    {
        IPersistentDataAnnotationEnumerator GetEnumerator();

        IPersistentDataAnnotation this[Int32 index] { get; set; }
        IPersistentDataAnnotation this[String name] { get; }
    }

    public interface IPersistentDataAnnotationEnumerator : System.Collections.IEnumerator
    {
        IPersistentDataAnnotation Current { get; }
    }

    /// <summary>
    /// Root of all stored data; it is IDisposable, so its owner must dispose it.
    /// </summary>
    public interface IPersistentData : IDisposable
    {
        #region
        /// <summary>
        /// Together with LastAddedDevice, this reports the most recent storage-device change, using
        /// the DeviceChange values declared below.
        /// </summary>
        DeviceChange DeviceChanged { get; }
        IStorageDevice LastAddedDevice { get; }
        #endregion
        Version Version { get; }
        int MinFreeDeviceSpace { get; }
        bool IsStorageCard { get; }
        bool IsMainDeviceReadOnly { get; }
        PersistentDataFlags Flags { get; set; }
        /// <summary>
        /// Tests whether a given storage device is the one treated as main, which
        /// IsMainDeviceReadOnly and MinFreeDeviceSpace also describe.
        /// </summary>
        bool IsMainStorageDevice(IStorageDevice storageDevice);

        event PersistentDataChangedEventHandler Changed;

        String InstrumentName { get; set; }
        ISystemInfo SystemInfo { get; }
        IPersistentDataTransducerDatabase TransducerDatabase { get; }

        String LastUser { get; set; }
        bool MultiUser { get; set; }

        /// <summary>
        /// Users can be created directly, created through a begin step, or looked up by name in the
        /// Users collection.
        /// </summary>
        IPersistentDataUser CreateUser(String name);
        IPersistentDataUser CreateUserBegin(String name);
        IPersistentDataUser GetUser(String name);

        IPersistentDataUserCollection Users { get; }

        IStorageFolder StorageFolder { get; }

        /// <summary>
        /// Callers can check a candidate name here before passing it to CreateUser or other naming
        /// methods.
        /// </summary>
        bool IsValidName(String name);

        Object UserObject { get; } // user specific
        Object LockObject { get; } // for persistent data internal use only (e.g., locking/unlocking persistent data objects).

        string MainTopDirectoryPath { get; }

        IPersistentDataLicenseManagement LicenseManagement { get; }
        IPersistentDataResourceManagement ResourceManagement { get; }

        /// <summary>
        /// Suspend and UnSuspend are a pair that brackets a suspended period of the store.
        /// </summary>
        void Suspend();
        void UnSuspend();
        
        /// <summary>
        /// Network location and web-server credential settings are stored as plain properties on
        /// the root, with separate user and guest credentials.
        /// </summary>
        string LocationID { get; set; }
        string WANIP { get; set; }
        bool PasswordProtectBZ5503 { get; set; }
        bool WebServerEnabled { get; set; }
        string WebServerUserName { get; set; }
        string WebServerPassword { get; set; }
        bool WebServerGuestProtectionEnabled { get; set; }
        string WebServerGuestUserName { get; set; }
        string WebServerGuestPassword { get; set; }

        /// <summary>
        /// Temperature is a double, while pressure is held as an int.
        /// </summary>
        double AmbientTemperature { get; set; }
        int AmbientPressure { get; set; }

        /// <summary>
        /// Suspended projects are kept in SuspendedProjectsDirectory and are removed individually
        /// by a guid string.
        /// </summary>
        void RemoveSuspendedProject(string guid);
        string SuspendedProjectsDirectory { get; }
    }

    /// <summary>
    /// This enum indicates if and how one or more pre-amp devices have changed.
    /// </summary>
    /// Several devices might be removed and added in the time that the device WMI monitor
    /// requires to detect the change. If the removed devices are found again in the time between
    /// they were removed and the monitor notified us, they are considered to be still in the
    /// database and updated. New devices are added.
    public enum DeviceChange
    {
        Nothing,                        // no device changes or free disk space changed.
        Add,                            // one or more devices were added.
        Remove,                         // one or more devices were removed.
        AddRemove,                      // one or more devices were added and removed.
        AddStore,                       // store addition to the device database
        /// <summary>
        /// StartCheckForFolder and EndCheckForFolder are the opening and closing values of one
        /// pair.
        /// </summary>
        StartCheckForFolder,
        EndCheckForFolder
    };

    /// <summary>
    /// Any lockable object that holds annotations; it starts annotation creation and reports free
    /// and total space of its storage folder.
    /// </summary>
    public interface IPersistentDataAnnotationContainer : IPersistentDataLockableObject
    {
        IPersistentDataAnnotation CreateAnnotationBegin(string name, PersistentDataAnnotationType annotationType);
        IPersistentDataAnnotationCollection Annotations { get; }
        bool HasAnnotations { get; }

        /// <summary>
        /// Each annotation type has its own counter, which can be read or reset, and
        /// GenerateAnnotationName produces a name for that type.
        /// </summary>
        int GetAnnotationCounter(PersistentDataAnnotationType annotationType);
        void SetAnnotationCounter(PersistentDataAnnotationType annotationType, int newCounter);
        String GenerateAnnotationName(PersistentDataAnnotationType annotationType);

        /// <summary>
        /// Space figures are long values; StorageFolder is settable, so the container can be
        /// pointed at another folder.
        /// </summary>
        long AvailableSpace { get; }
        long TotalSpace { get; }
        IStorageFolder StorageFolder { get; set; }

        IPersistentData PersistentData { get; }
        string Path { get; }
        string FullPath { get; }

        /// <summary>
        /// ObjectType tells which kind of persistent object this container is.
        /// </summary>
        PersistentDataObjectType ObjectType { get; }
    }

    /// <summary>
    /// One calibration entry: sensitivity with its time zone stamp, serial numbers, input, type and
    /// comment, plus the phase calibration data.
    /// </summary>
    public interface IPersistentDataCalibration
    {
        PRIROLOR.Platform.Utility.DateTimeZone CalibrationTimeZone { get; set; }
        Double Sensitivity { get; set; }
        
        String PreampSerialNo { get; set; }
        String User { get; }
        InputEnum Input { get; set; }
        PersistentDataCalibrationType CalibrationType { get; set; }
        Boolean IsCalibrated { get; set; }
        String CalibratorSerialNo { get; set; }
        String Comment { get; set; }

        /// <summary>
        /// Both deviations are read-only, unlike the stored values around them.
        /// </summary>
        double DeviationFromInitial { get; }
        double DeviationFromLast { get; }

        bool IsValid { get; }

        object UserObject { get; set; }

        /// <summary>
        /// Phase calibration carries its own time stamp, separate from CalibrationTimeZone, with
        /// low- and high-frequency acoustic corrections.
        /// </summary>
        PRIROLOR.Platform.Utility.DateTimeZone PhaseCalibrationTimeZone { get; set; }
        double AcousticPhaseCorrectionLF { get; set; }
        double AcousticPhaseCorrectionHF { get; set; }

        // in dB
        Int16[] PressureResidualIntensityIndexOctaves { get; set; }
        /// <summary>
        /// The octave and third-octave index arrays are replaced as whole arrays through their
        /// setters.
        /// </summary>
        Int16[] PressureResidualIntensityIndexThirdOctaves { get; set; }
    }

    /// <summary>
    /// Calibrations are read-only here and can be found by position or by calibration time.
    /// </summary>
    public interface IPersistentDataCalibrationCollection : System.Collections.ICollection
    {
        IPersistentDataCalibration this[System.Int32 index] { get; }
        IPersistentDataCalibration this[System.DateTime calibrationTime] { get; } 
    }

    /// <summary>
    /// One CIC check: the reference level and time, plus the measured, background, generator and
    /// deviation values with a status.
    /// </summary>
    public interface IPersistentDataCICCalibration
    {
        PRIROLOR.Platform.Utility.DateTimeZone CICReferenceTimeZone { get; set; }
        Double CICReferenceLevel { get; set; }

        PRIROLOR.Platform.Utility.DateTimeZone CICTimeZone { get; set; }
        double CICMeasLevel { get; set; }
        double BackgroundLevelBefore { get; set; }
        double BackgroundLevelAfter { get; set; }
        double CICLevel { get; set; }
        double GeneratorLevel { get; set; }
        double DeviationFromReference { get; set; }
        CICStatusInformation CICStatus { get; set; }
        object UserObject { get; set; }

        bool IsValid { get; }
    }

    /// <summary>
    /// Factory and access point for a transducer's calibration records: the full list, the initial
    /// and current calibration, and the CIC record.
    /// </summary>
    public interface IPersistentDataCalibrationHistory
    {
        /// <summary>
        /// In this full overload the acoustic phase corrections come HF first, then LF, which is
        /// the reverse of the property order on IPersistentDataCalibration.
        /// </summary>
        IPersistentDataCalibration CreateCalibration( DateTimeZone calibrationTimeZone,
                                                Double sensitivity,
                                                DateTimeZone phaseCalibrationTimeZone,
                                                Int16[] pressureResidualIntensityIndexOctaves,
                                                Int16[] pressureResidualIntensityIndexThirdOctaves,
                                                double acousticPhaseCorrectionHF,
                                                double acousticPhaseCorrectionLF,
                                                String preampSerialNo,
                                                String user,
                                                InputEnum input,
                                                PersistentDataCalibrationType calibrationType,
                                                String calibratorSerialNo,
                                                String comment );

        /// <summary>
        /// This shorter overload keeps the phase calibration time but takes no residual-intensity
        /// arrays and no acoustic phase corrections.
        /// </summary>
        IPersistentDataCalibration CreateCalibration( DateTimeZone calibrationTimeZone,
                                                Double sensitivity,
                                                DateTimeZone phaseCalibrationTimeZone,
                                                String preampSerialNo,
                                                String user,
                                                InputEnum input,
                                                PersistentDataCalibrationType calibrationType,
                                                String calibratorSerialNo,
                                                String comment );

        /// <summary>
        /// All levels are doubles passed by position, and their order here (CIC level, background
        /// before, measured, generator, background after, deviation) differs from the property
        /// order in IPersistentDataCICCalibration, so arguments must be matched carefully.
        /// </summary>
        IPersistentDataCICCalibration CreateCIC( DateTimeZone cicTimeZone,
                                                double cicLevel,
                                                double backgroundLevelBefore,
                                                double cicMeasLevel,
                                                double generatorLevel,
                                                double backgroundLevelAfter,
                                                double deviationFromRef,
                                                CICStatusInformation cicStatus );

        IPersistentDataCalibrationCollection Calibrations { get; }
        IPersistentDataCICCalibration CICCalibration { get; }
        IPersistentDataCalibration InitialCalibration { get; }
        IPersistentDataCalibration CurrentCalibration { get; }
        IPersistentData PersistentData { get; }
        object UserObject { get; set; } // user specific
    }

    /// <summary>
    /// Calibrator setup: lists of calibrators, as a whole or filtered by family or by transducer,
    /// and the selected calibrator for each.
    /// </summary>
    public interface IPersistentDataCalibrationSetup
    {
        IPersistentDataCalibratorCollection Calibrators { get; }
        IPersistentDataCalibratorCollection TransducerCalibrators( IPersistentDataTransducer transducer );

        /// <summary>
        /// A single SelectCalibrator call sets the choice, while the selected calibrator is read
        /// back per family or per transducer.
        /// </summary>
        void SelectCalibrator( IPersistentDataCalibrator calibrator );
        IPersistentDataCalibrator SelectedCalibrator( FamilyEnum family );
        IPersistentDataCalibrator SelectedCalibrator( IPersistentDataTransducer transducer );

        IPersistentDataCalibratorCollection GetCalibrators( FamilyEnum family );
        IPersistentDataCalibratorCollection GetCalibrators( IPersistentDataTransducer transducer );

        /// <summary>
        /// Returns the type names that belong to one calibrator family.
        /// </summary>
        string[] GetTypesInFamily(FamilyEnum family);

        IPersistentData PersistentData { get; }
        object UserObject { get; set; } // user specific

        /// <summary>
        /// Reminder settings for regular calibration; CalibrationInterval is either 12 or 24 months
        /// by the enum in AppDefinitions.
        /// </summary>
        AutomaticCalibrationReminder AutomaticCalibrationReminder { get; set; }
        CalibrationInterval CalibrationInterval { get; set; }
        DateTime LastCalibration { get; set; }
        DateTime NextCalibration { get; set; }

        /// <summary>
        /// The accredited reminder has a read-only default date and a settable next date.
        /// </summary>
        AutomaticCalibrationReminder AccreditedReminder { get; set; }
        DateTime DefaultAccreditedCalibrationDateTime { get; }
        DateTime NextAccreditedCalibrationDateTime { get; set; }
    }

    /// <summary>
    /// Extra data for accelerometer transducers: the accelerometer type and a weight.
    /// </summary>
    public interface IPersistentDataAccelerometerTransducer
    {
        AccelerometerType AccelerometerType { get; set; }

        double Weight { get; set; }
    }
}
