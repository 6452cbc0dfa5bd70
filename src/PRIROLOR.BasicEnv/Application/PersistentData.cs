/*
 * Keeps the instrument's stored data rooted at one disk folder. The constructor checks the folder,
 * wraps it as a storage device, opens the settings file in it and loads every user folder found
 * under Users. Settings are read on demand from the settings file, and every setter goes through
 * SetSetting, which writes under lockObject and then raises Changed. The transducer database,
 * system info, license management and resource management are created on first use, and Dispose
 * releases the last three when they are disposable. Users are added by rescanning the Users folder
 * or through CreateUserBegin, both under the same lock.
 */
using System;
using System.IO;
using System.Reflection;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Root of the stored instrument data: a folder on disk that holds the users
    /// (Users\&lt;name&gt;, each with its Top.TemplateFolder and its Top.Job), the transducer
    /// database (Transducers), the suspended projects and the instrument settings
    /// (PersistentData.xml).
    /// </summary>
    public class PersistentData : IPersistentData, ILocalizable
    {
        #region Constants
        internal const string UsersFolderName = "Users";
        internal const string TransducersFolderName = "Transducers";
        internal const string SuspendedProjectsFolderName = "SuspendedProjects";
        internal const string SettingsFileName = "PersistentData.xml";
        internal const string ResourceFileName = "Resources.txt";
        internal const string LicenseFileName = "Licenses.txt";
        /// <summary>
        /// Returned by MinFreeDeviceSpace: 1024 * 1024 = 1048576.
        /// </summary>
        private const int minFreeDeviceSpace = 1024 * 1024;
        /// <summary>
        /// Used by IsValidName together with Path.GetInvalidFileNameChars; a name holding any one
        /// of these characters is rejected, such as "Job.1" for its '.'.
        /// </summary>
        private static readonly char[] invalidNameChars = new char[] { '*', '<', '>', '[', ']', '=', '+', '"', '/', '\\', ',', '.', ';', ':', '$', '@', '¤', '£', '!', '?', '|' };
        #endregion

        #region Fields
        /// <summary>Lock taken around every change of the persistent data objects.</summary>
        internal readonly object lockObject = new object();

        // Prefixes of the generated names; Localize replaces them with the local texts.
        internal string soundAnnotationPrefix = "Sound";
        internal string textAnnotationPrefix = "Text";
        internal string imageAnnotationPrefix = "Image";
        internal string soundRecordingPrefix = "Recording";
        internal string jobPrefix = "Job";
        internal string sourcePrefix = "Source";
        internal string receiverPrefix = "Receiver";
        internal string noTransducerName = "None";

        /// <summary>
        /// Full path of the data folder, fixed in the constructor; GetFolderPath,
        /// MainTopDirectoryPath and the license, resource and suspended project paths all build on
        /// it.
        /// </summary>
        private readonly string path;
        /// <summary>
        /// Only IsStorageCard reads a bit of it, and the Flags setter can replace it after
        /// construction.
        /// </summary>
        private PersistentDataFlags flags;
        private readonly DiskFolderMedia media = new DiskFolderMedia();
        /// <summary>
        /// Device made by media over path; its TopFolder is StorageFolder, the parent of the Users
        /// and Transducers folders.
        /// </summary>
        private readonly IStorageDevice storageDevice;
        private readonly PersistentDataSettingsFile settings;
        /// <summary>
        /// Users loaded so far, looked up by name through its indexer; this class only adds entries
        /// and never removes them.
        /// </summary>
        private readonly PersistentDataUserCollection users = new PersistentDataUserCollection();
        /// <summary>
        /// Null until TransducerDatabase is first read.
        /// </summary>
        private PersistentDataTransducerDatabase transducerDatabase;
        private ISystemInfo systemInfo;
        private IPersistentDataResourceManagement resourceManagement;
        private IPersistentDataLicenseManagement licenseManagement;
        private ILocalizationManager localizationManager;
        /// <summary>
        /// Passed as the last argument of every Changed event raised by SetSetting.
        /// </summary>
        private object userObject;
        /// <summary>
        /// Counted up by Suspend and down by UnSuspend, never below zero.
        /// </summary>
        private int suspendCount;
        /// <summary>
        /// Set on the first Dispose call so that later calls, including the finalizer's, do
        /// nothing.
        /// </summary>
        private bool disposed;
        #endregion

        #region Construction
        /// <summary>
        /// Opens the data folder and reads the users found in it.
        /// </summary>
        /// <param name="path">Existing folder of the persistent data.</param>
        /// <param name="flags">Flags of the persistent data.</param>
        public PersistentData(string path, PersistentDataFlags flags)
        {
            // Checked on the path as given, before it is made absolute.
            if (!Directory.Exists(path))
                throw new ArgumentException("PersistentData: the folder '" + path + "' does not exist", "path");

            // Made absolute so that GetFolderPath and the file paths built on it do not depend on
            // the current directory.
            this.path = Path.GetFullPath(path);
            this.flags = flags;
            this.storageDevice = media.CreateDevice("PersistentData", this.path);
            this.settings = new PersistentDataSettingsFile(Path.Combine(this.path, SettingsFileName));

            // Loads the users that already have folders on disk, and creates the Users folder when
            // it is missing.
            UpdateRemovableDevices();
        }

        ~PersistentData()
        {
            // On the finalizer path other managed objects may already be finalized, so only the
            // flag is set.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already done what the finalizer would do, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            // Set before anything is released, so a second call returns at once even if releasing
            // a member throws.
            disposed = true;
            if (disposing)
            {
                // The lazily made members are released only if they were created and implement
                // IDisposable; members that were never read are still null and are skipped.
                IDisposable disposable = resourceManagement as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
                disposable = licenseManagement as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
                disposable = systemInfo as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
        #endregion

        #region Internal members
        internal ILocalizationManager LocalizationManager
        {
            get { return localizationManager; }
        }

        internal void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
        {
            // Copied to a local so that a handler removed on another thread between the null check
            // and the call cannot make the call fail.
            PersistentDataChangedEventHandler handler = Changed;
            if (handler != null)
                handler(objectType, changedObject, eventType, oldFullPath, userObject);
        }

        /// <summary>
        /// Name of the user device that lies on the given storage device.
        /// </summary>
        internal string StorageNameToDeviceName(IStorageDevice device)
        {
            return device.Name;
        }

        /// <summary>
        /// Reads the user folders again and adds the users that are new on the disk.
        /// </summary>
        internal void UpdateRemovableDevices()
        {
            lock (lockObject)
            {
                // Creates Users on first run, so the loop sees an empty folder rather than a
                // missing one.
                IStorageFolder usersFolder = GetOrCreateFolder(StorageFolder, UsersFolderName);
                foreach (IStorageNode node in usersFolder.Nodes)
                {
                    // Only folders become users, and a name already listed is skipped, so repeated
                    // calls add each folder once; a user whose folder has gone stays listed.
                    if (node.Type == StorageNodeType.Folder && users[node.Name] == null)
                        users.Add(new PersistentDataUser(this, (IStorageFolder)node));
                }
            }
        }

        internal IPersistentDataUser AddExistingUser(IStorageFolder userFolder)
        {
            lock (lockObject)
            {
                // Unlike CreateUserBegin, this neither validates the name nor checks it against
                // the existing users.
                PersistentDataUser user = new PersistentDataUser(this, userFolder);
                users.Add(user);
                return user;
            }
        }

        /// <summary>
        /// Path on the disk of a folder of the persistent data.
        /// </summary>
        internal string GetFolderPath(IStorageFolder folder)
        {
            // Leading separators are trimmed because Path.Combine returns a rooted second argument
            // on its own; for example, path C:\Data and FullPath \Users\U1 give C:\Data\Users\U1
            // on Windows.
            return Path.Combine(path, folder.FullPath.TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar));
        }

        internal static IStorageFolder GetOrCreateFolder(IStorageFolder parent, string name)
        {
            // A null from GetFolder means the folder is missing, so it is created; either way the
            // caller gets a folder.
            IStorageFolder folder = parent.GetFolder(name);
            if (folder == null)
                folder = parent.CreateFolder(name);
            return folder;
        }

        private void SetSetting(string name, string value, PersistentDataEventType eventType)
        {
            // Only the write is locked; Changed is raised after the lock is released, so handlers
            // run without holding lockObject.
            lock (lockObject)
            {
                settings.SetString(name, value);
            }
            OnChanged(PersistentDataObjectType.PersistentData, this, eventType, null, userObject);
        }
        #endregion

        #region IPersistentData
        public event PersistentDataChangedEventHandler Changed;

        public DeviceChange DeviceChanged
        {
            // The data folder is the only device; no removable media are watched.
            get { return DeviceChange.Nothing; }
        }

        public IStorageDevice LastAddedDevice
        {
            get { return null; }
        }

        public Version Version
        {
            // This is the version of the assembly holding this class, not of the calling
            // application.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public int MinFreeDeviceSpace
        {
            get { return minFreeDeviceSpace; }
        }

        public bool IsStorageCard
        {
            get { return (flags & PersistentDataFlags.IsStorageCard) != 0; }
        }

        public bool IsMainDeviceReadOnly
        {
            get { return storageDevice.IsReadOnly; }
        }

        public PersistentDataFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public bool IsMainStorageDevice(IStorageDevice device)
        {
            // Devices are matched by name, and a null device is never the main one.
            return device != null && device.Name == storageDevice.Name;
        }

        public string InstrumentName
        {
            // A missing key gives an empty name.
            get { return settings.GetString("InstrumentName", ""); }
            set { SetSetting("InstrumentName", value, PersistentDataEventType.InstrumentNameChanged); }
        }

        public ISystemInfo SystemInfo
        {
            get
            {
                // Created on first read and kept; LicenseManagement and ResourceManagement read it
                // for the serial number.
                if (systemInfo == null)
                    systemInfo = SystemInfoFactory.CreateSystemInfo();
                return systemInfo;
            }
        }

        public IPersistentDataTransducerDatabase TransducerDatabase
        {
            get
            {
                lock (lockObject)
                {
                    // Made inside the lock so that concurrent first reads share one database; its
                    // Transducers folder is created if missing.
                    if (transducerDatabase == null)
                        transducerDatabase = new PersistentDataTransducerDatabase(this, GetOrCreateFolder(StorageFolder, TransducersFolderName));
                    return transducerDatabase;
                }
            }
        }

        public string LastUser
        {
            // Null rather than empty when no user has been stored.
            get { return settings.GetString("LastUser", null); }
            set { SetSetting("LastUser", value, PersistentDataEventType.LastUserChanged); }
        }

        public bool MultiUser
        {
            get { return settings.GetBool("MultiUser", false); }
            // Stored as the bool's text, True or False.
            set { SetSetting("MultiUser", value.ToString(), PersistentDataEventType.MultiUserChanged); }
        }

        public IPersistentDataUser CreateUser(string name)
        {
            // Runs both phases in one call: CreateUserBegin lists the user, then CreateUserEnd
            // completes it.
            IPersistentDataUser user = CreateUserBegin(name);
            user.CreateUserEnd();
            return user;
        }

        /// <summary>
        /// Makes the folder of a new user; CreateUserEnd on the returned user announces it.
        /// </summary>
        public IPersistentDataUser CreateUserBegin(string name)
        {
            // Validated before the lock, since the check reads no shared state.
            if (!IsValidName(name))
                throw new ArgumentException("PersistentData: invalid user name: " + name, "name");

            lock (lockObject)
            {
                // The duplicate check and the Add share one lock, so two callers cannot both
                // create the same name; the folder is made only after the check passes.
                if (users[name] != null)
                    throw new ArgumentException("PersistentData: the user '" + name + "' exists already", "name");

                // The Users folder is made if it is missing before the user's folder is created in
                // it.
                IStorageFolder usersFolder = GetOrCreateFolder(StorageFolder, UsersFolderName);
                PersistentDataUser user = new PersistentDataUser(this, usersFolder.CreateFolder(name));
                users.Add(user);
                return user;
            }
        }

        public IPersistentDataUser GetUser(string name)
        {
            lock (lockObject)
            {
                // Null when no user of that name is listed; folders added on disk since the last
                // UpdateRemovableDevices are not seen.
                return users[name];
            }
        }

        public IPersistentDataUserCollection Users
        {
            get { return users; }
        }

        public IStorageFolder StorageFolder
        {
            get { return storageDevice.TopFolder; }
        }

        /// <summary>
        /// A name is valid when it has other characters than white space and none of the
        /// characters that the file system or the folder names of the data reserve.
        /// </summary>
        public bool IsValidName(string name)
        {
            // Null, empty and all-white-space names are invalid; for example, "  " trims to length
            // 0.
            if (name == null || name.Trim().Length == 0)
                return false;
            // Both the class's own list and the platform's invalid file name characters are
            // checked, so a valid name holds none of the characters the platform forbids in file
            // names.
            if (name.IndexOfAny(invalidNameChars) >= 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            return true;
        }

        public object UserObject
        {
            get { return userObject; }
        }

        public object LockObject
        {
            get { return lockObject; }
        }

        public string MainTopDirectoryPath
        {
            get { return path; }
        }

        public IPersistentDataLicenseManagement LicenseManagement
        {
            get
            {
                // Made on first read from the license file in the data folder and the instrument
                // serial number; reading the serial number creates SystemInfo if needed.
                if (licenseManagement == null)
                    licenseManagement = new PersistentDataLicenseManagement(Path.Combine(path, LicenseFileName), SystemInfo.InstrumentSerialNumber.ToString(), LicenseManagementClass.StartupState.OnlyValidation);
                return licenseManagement;
            }
        }

        public IPersistentDataResourceManagement ResourceManagement
        {
            get
            {
                // Built the same way as LicenseManagement, but over the resource file.
                if (resourceManagement == null)
                    resourceManagement = new PersistentDataResourceManagement(Path.Combine(path, ResourceFileName), SystemInfo.InstrumentSerialNumber.ToString(), ResourceManagementClass.StartupState.OnlyValidation);
                return resourceManagement;
            }
        }

        public void Suspend()
        {
            lock (lockObject)
            {
                suspendCount++;
            }
        }

        public void UnSuspend()
        {
            lock (lockObject)
            {
                // Unmatched UnSuspend calls leave the count at zero instead of making it negative.
                if (suspendCount > 0)
                    suspendCount--;
            }
        }

        public string LocationID
        {
            get { return settings.GetString("LocationID", ""); }
            set { SetSetting("LocationID", value, PersistentDataEventType.LocationIDChanged); }
        }

        public string WANIP
        {
            get { return settings.GetString("WANIP", ""); }
            set { SetSetting("WANIP", value, PersistentDataEventType.WANIPChanged); }
        }

        public bool PasswordProtectBZ5503
        {
            get { return settings.GetBool("PasswordProtectBZ5503", false); }
            set { SetSetting("PasswordProtectBZ5503", value.ToString(), PersistentDataEventType.PasswordProtectBZ5503Changed); }
        }

        public bool WebServerEnabled
        {
            get { return settings.GetBool("WebServerEnabled", false); }
            set { SetSetting("WebServerEnabled", value.ToString(), PersistentDataEventType.WebServerEnabledChanged); }
        }

        public string WebServerUserName
        {
            get { return settings.GetString("WebServerUserName", ""); }
            set { SetSetting("WebServerUserName", value, PersistentDataEventType.WebServerUserNameChanged); }
        }

        public string WebServerPassword
        {
            get { return settings.GetString("WebServerPassword", ""); }
            set { SetSetting("WebServerPassword", value, PersistentDataEventType.WebServerPasswordChanged); }
        }

        public bool WebServerGuestProtectionEnabled
        {
            get { return settings.GetBool("WebServerGuestProtectionEnabled", false); }
            set { SetSetting("WebServerGuestProtectionEnabled", value.ToString(), PersistentDataEventType.WebServerGuestProtectionEnabledChanged); }
        }

        public string WebServerGuestUserName
        {
            get { return settings.GetString("WebServerGuestUserName", ""); }
            set { SetSetting("WebServerGuestUserName", value, PersistentDataEventType.WebServerGuestUserNameChanged); }
        }

        public string WebServerGuestPassword
        {
            get { return settings.GetString("WebServerGuestPassword", ""); }
            set { SetSetting("WebServerGuestPassword", value, PersistentDataEventType.WebServerGuestPasswordChanged); }
        }

        public double AmbientTemperature
        {
            // The default is used when the key is missing.
            get { return settings.GetDouble("AmbientTemperature", 293.15); }
            // Written with the invariant culture so the stored text is the same whatever the
            // current culture, for example 293.15 rather than 293,15.
            set { SetSetting("AmbientTemperature", value.ToString(System.Globalization.CultureInfo.InvariantCulture), PersistentDataEventType.AmbientTemperatureChanged); }
        }

        public int AmbientPressure
        {
            // The default is used when the key is missing, and the value is written in the
            // invariant culture like AmbientTemperature.
            get { return settings.GetInt("AmbientPressure", 101325); }
            set { SetSetting("AmbientPressure", value.ToString(System.Globalization.CultureInfo.InvariantCulture), PersistentDataEventType.AmbientPressureChanged); }
        }

        public void RemoveSuspendedProject(string guid)
        {
            // The project's folder, named by its guid, is deleted with all its contents; a missing
            // folder is not an error.
            string folder = Path.Combine(SuspendedProjectsDirectory, guid);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public string SuspendedProjectsDirectory
        {
            get { return Path.Combine(path, SuspendedProjectsFolderName); }
        }
        #endregion

        #region ILocalizable
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            // Only the manager is kept, for LocalizationManager, and the call always reports
            // success.
            localizationManager = lm;
            return true;
        }
        #endregion
    }
}
