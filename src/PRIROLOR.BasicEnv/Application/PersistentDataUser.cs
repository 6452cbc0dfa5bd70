/*
 * Represents one user of the persistent data as a storage folder that holds a settings file, the
 * user's template tree and the user's device list, whose first device is built from the user
 * folder itself. Each setting property stores one string key in the settings file while holding
 * persistentData.lockObject. It then raises OnChanged after the lock is released, passing
 * userObject along. Getters turn stored names and paths back into objects by asking the devices or
 * by walking the template tree from TopTemplateFolder. Rename, copy, move and delete act on the
 * folder first, then bring the in-memory state and the user collection in line with it.
 */
using System;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A user of the persistent data: the folder Users\&lt;name&gt; with the user's templates
    /// (Top.TemplateFolder), the user's main device (the job tree), the preferences and the
    /// user settings (User.xml: password and the last used device, job, project and template).
    /// </summary>
    public class PersistentDataUser : PersistentDataLockableObject, IPersistentDataUser
    {
        /// <summary>
        /// The top of the template tree is a folder named "Top" followed by
        /// PersistentDataTemplateNode.TemplateFolderFolderExtension; TopTemplateFolder creates it
        /// in the user folder on first access if it is missing.
        /// </summary>
        internal const string TopTemplateFolderName = "Top" + PersistentDataTemplateNode.TemplateFolderFolderExtension;
        internal const string SettingsFileName = "User.xml";
        /// <summary>
        /// Marks where the user name ends in a template FullPath. In "U1@Templates:\A\B" the part
        /// before it is "U1" and the part after it is "\A\B". SplitTemplatePath compares the first
        /// part with FullPath, ignoring case.
        /// </summary>
        private const string templatesPathSeparator = "@Templates:";

        private IStorageFolder userFolder;
        /// <summary>
        /// Bound to the User.xml path at the time ReadSettings ran, so Rename builds it again after
        /// the folder has been renamed.
        /// </summary>
        private PersistentDataSettingsFile settings;
        /// <summary>
        /// Index 0 is the main device, the one built from userFolder; MainDevice and the LastDevice
        /// fallback both rely on that position.
        /// </summary>
        private readonly PersistentDataDeviceCollection devices = new PersistentDataDeviceCollection();
        /// <summary>
        /// Created on first access to TopTemplateFolder and set back to null by Rename, so the next
        /// access builds it from the renamed folder.
        /// </summary>
        private PersistentDataTemplateFolder topTemplateFolder;
        private IPersistentDataPreferences preferences;
        private IPersistentDataMetadata metadata;
        /// <summary>
        /// An opaque value set through UserObject. It is passed as the last argument of every
        /// OnChanged this class raises and is not otherwise used here.
        /// </summary>
        private object userObject;

        internal PersistentDataUser(PersistentData persistentData, IStorageFolder userFolder)
            : base(persistentData, PersistentDataObjectType.User)
        {
            // Must be assigned first, because ReadSettings reads FolderPath and RefreshDevices
            // builds the main device, and both go through userFolder.
            this.userFolder = userFolder;
            ReadSettings();
            RefreshDevices();
        }

        private void ReadSettings()
        {
            settings = new PersistentDataSettingsFile(System.IO.Path.Combine(FolderPath, SettingsFileName));
        }

        internal string FolderPath
        {
            get { return persistentData.GetFolderPath(userFolder); }
        }

        internal IStorageFolder StorageFolder
        {
            get { return userFolder; }
        }

        /// <summary>
        /// Reads the devices of the user again; the user folder is the main device.
        /// </summary>
        internal void RefreshDevices()
        {
            lock (persistentData.lockObject)
            {
                // Adds a device only when the list is empty, so a repeat call keeps the existing
                // device; Rename clears the list first to force a new main device for the renamed
                // folder.
                if (devices.Count == 0)
                    devices.Add(new PersistentDataDevice(persistentData, this, userFolder, true));
            }
        }

        private void SetSetting(string name, string value, PersistentDataUserEventType eventType)
        {
            lock (persistentData.lockObject)
            {
                // Only the write to the settings file is done under the lock.
                settings.SetString(name, value);
            }
            // Raised after the lock is released, so event handlers run without holding
            // persistentData.lockObject.
            persistentData.OnChanged(PersistentDataObjectType.User, this, eventType, null, userObject);
        }

        public string FullPath
        {
            // A user's full path is just its name; SplitTemplatePath matches the part before
            // "@Templates:" against this value.
            get { return Name; }
        }

        public string Name
        {
            get { return userFolder.Name; }
        }

        public string Password
        {
            // Returns null when no Password setting exists.
            get { return settings.GetString("Password", null); }
            set { SetSetting("Password", value, PersistentDataUserEventType.PasswordChanged); }
        }

        public void CreateUserEnd()
        {
            // Raises UserCreated on the persistent data rather than on this user, with this user's
            // userObject; the method only raises the event.
            persistentData.OnChanged(PersistentDataObjectType.PersistentData, persistentData, PersistentDataEventType.UserCreated, null, userObject);
        }

        public void Delete()
        {
            lock (persistentData.lockObject)
            {
                // The in-use check and the folder deletion run under one hold of the lock, so no
                // other code that takes the same lock can lock the user between them. When an
                // exclusive lock is not possible, the method throws and nothing is deleted.
                if (!LockPossible(PersistentDataLockType.Exclusive))
                    throw new InvalidOperationException("PersistentDataUser: the user '" + Name + "' is in use");
                // The folder is deleted before the user leaves the collection; if the delete
                // throws, the user stays in persistentData.Users.
                userFolder.Delete(true);
                ((PersistentDataUserCollection)persistentData.Users).Remove(this);
            }
            // The user's name is sent as the path argument of UserDeleted, outside the lock.
            persistentData.OnChanged(PersistentDataObjectType.PersistentData, persistentData, PersistentDataEventType.UserDeleted, FullPath, userObject);
        }

        public IPersistentDataDevice LastDevice
        {
            get
            {
                string name = settings.GetString("LastDevice", null);
                // Falls back to MainDevice both when no LastDevice is stored and when the stored
                // name matches no device. For a stored "Dev2" with only the main device present,
                // the result is the main device.
                return name == null ? MainDevice : (GetDeviceByName(name) ?? MainDevice);
            }
            // Stores the device Name rather than its Guid, so the getter finds the device again by
            // name.
            set { SetSetting("LastDevice", value == null ? null : value.Name, PersistentDataUserEventType.LastDeviceChanged); }
        }

        public IPersistentDataJob LastJob
        {
            // The stored full path is resolved through the devices; when it names no node, or a
            // node that is not a job, the result is null.
            get { return GetNodeFromFullPath(settings.GetString("LastJob", null)) as IPersistentDataJob; }
            set { SetSetting("LastJob", value == null ? null : value.FullPath, PersistentDataUserEventType.LastJobChanged); }
        }

        public States LastMeasState
        {
            // Enum.Parse compares case-sensitively and throws ArgumentException when the stored
            // text is not a States name; a missing setting reads as States.Stopped.
            get { return (States)Enum.Parse(typeof(States), settings.GetString("LastMeasState", States.Stopped.ToString())); }
            set { SetSetting("LastMeasState", value.ToString(), PersistentDataUserEventType.LastMeasStateChanged); }
        }

        public States initialLastMeasState
        {
            get { return (States)Enum.Parse(typeof(States), settings.GetString("InitialLastMeasState", States.Stopped.ToString())); }
            set { SetSetting("InitialLastMeasState", value.ToString(), PersistentDataUserEventType.InitialLastMeasStateChanged); }
        }

        public IPersistentDataProject LastProject
        {
            // Uses the same device lookup as LastJob and keeps the node only when it is a project.
            get { return GetNodeFromFullPath(settings.GetString("LastProject", null)) as IPersistentDataProject; }
            set { SetSetting("LastProject", value == null ? null : value.FullPath, PersistentDataUserEventType.LastProjectChanged); }
        }

        public IPersistentDataTemplate LastTemplate
        {
            get
            {
                string path = settings.GetString("LastTemplate", null);
                // A path stored for another user makes SplitTemplatePath return null, so this
                // getter returns null too; so does a path that names a template folder rather than
                // a template.
                return path == null ? null : GetTemplateFromPath(path);
            }
            // Stores the template's FullPath, the "user@Templates:\..." form that
            // GetTemplateFromPath reads back.
            set { SetSetting("LastTemplate", value == null ? null : value.FullPath, PersistentDataUserEventType.LastTemplateChanged); }
        }

        public IPersistentDataTemplateFolder LastTemplateFolder
        {
            get
            {
                string path = settings.GetString("LastTemplateFolder", null);
                return path == null ? null : GetTemplateFolderFromPath(path);
            }
            set { SetSetting("LastTemplateFolder", value == null ? null : value.FullPath, PersistentDataUserEventType.LastTemplateFolderChanged); }
        }

        public string LastMessage
        {
            get { return settings.GetString("LastMessage", null); }
            set { SetSetting("LastMessage", value, PersistentDataUserEventType.LastMessageChanged); }
        }

        public IPersistentDataPreferences Preferences
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    // Built once; every later call returns the same instance, and Rename does not
                    // reset it.
                    if (preferences == null)
                        preferences = new PersistentDataPreferences(persistentData, this);
                    return preferences;
                }
            }
        }

        public IPersistentDataTemplateFolder TopTemplateFolder
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    // GetOrCreateFolder makes the Top folder on disk when it is missing, so the
                    // first access can create a folder.
                    if (topTemplateFolder == null)
                        topTemplateFolder = new PersistentDataTemplateFolder(persistentData, this, PRIROLOR.BasicEnv.Application.PersistentData.GetOrCreateFolder(userFolder, TopTemplateFolderName), null);
                    return topTemplateFolder;
                }
            }
        }

        /// <summary>
        /// Path form: "user@Templates:\Folder\Folder\Name" (FullPath of a template node), or the
        /// part after the colon alone. All parts but the last name template folders; the last
        /// names a template folder or a template.
        /// </summary>
        public IPersistentDataTemplateNode GetTemplateNodeFromPath(string nodePath)
        {
            // Names are looked up from TopTemplateFolder down. For "U1@Templates:\A\B" the names
            // are "A" and "B": A must be a folder, and B is tried first as a folder and then,
            // because it is last, as a template. A missing folder in the middle of the path gives
            // null.
            string[] names = SplitTemplatePath(nodePath);
            if (names == null)
                return null;

            lock (persistentData.lockObject)
            {
                IPersistentDataTemplateFolder folder = TopTemplateFolder;
                for (int i = 0; i < names.Length; i++)
                {
                    IPersistentDataTemplateFolder next = folder.GetTemplateFolder(names[i]);
                    // When a folder and a template share the last name, the folder is returned,
                    // because the folder lookup comes first.
                    if (next == null)
                        return i == names.Length - 1 ? (IPersistentDataTemplateNode)folder.GetTemplate(names[i]) : null;
                    folder = next;
                }
                // An empty name list, as for "" or "\", skips the loop and returns
                // TopTemplateFolder itself.
                return folder;
            }
        }

        /// <summary>
        /// Walks the same names as GetTemplateNodeFromPath but creates each missing folder on the
        /// way, so "\A\B" with neither folder present makes A and then B inside it. A path
        /// belonging to another user returns null and creates nothing; an empty path returns
        /// TopTemplateFolder.
        /// </summary>
        public IPersistentDataTemplateFolder CreateTemplateFolderFromPath(string templateFolderPath)
        {
            string[] names = SplitTemplatePath(templateFolderPath);
            if (names == null)
                return null;

            lock (persistentData.lockObject)
            {
                IPersistentDataTemplateFolder folder = TopTemplateFolder;
                foreach (string name in names)
                {
                    IPersistentDataTemplateFolder next = folder.GetTemplateFolder(name);
                    if (next == null)
                        next = folder.CreateTemplateFolder(name);
                    folder = next;
                }
                return folder;
            }
        }

        public IPersistentDataTemplateFolder GetTemplateFolderFromPath(string templateFolderPath)
        {
            return GetTemplateNodeFromPath(templateFolderPath) as IPersistentDataTemplateFolder;
        }

        public IPersistentDataTemplate GetTemplateFromPath(string templatePath)
        {
            return GetTemplateNodeFromPath(templatePath) as IPersistentDataTemplate;
        }

        /// <summary>
        /// The names of a template path, or null when the path belongs to another user.
        /// </summary>
        private string[] SplitTemplatePath(string path)
        {
            if (path == null)
                return null;
            int separator = path.IndexOf(templatesPathSeparator);
            if (separator >= 0)
            {
                // A user part that differs from FullPath, ignoring case, means the path belongs to
                // another user, and both lookup and creation then return null.
                if (string.Compare(path.Substring(0, separator), FullPath, StringComparison.OrdinalIgnoreCase) != 0)
                    return null;
                path = path.Substring(separator + templatesPathSeparator.Length);
            }
            // Only backslash separates names, and empty pieces are dropped, so "\A\\B\" gives "A"
            // and "B". A path with no "@Templates:" part is taken as relative to this user's
            // template root.
            return path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private IPersistentDataNode GetNodeFromFullPath(string fullPath)
        {
            if (fullPath == null)
                return null;
            // Devices are asked in list order, main device first, and the first node found wins.
            foreach (IPersistentDataDevice device in devices)
            {
                IPersistentDataNode node = device.GetNodeFromPath(fullPath);
                if (node != null)
                    return node;
            }
            return null;
        }

        public IPersistentDataDevice MainDevice
        {
            // Null only while the list is empty, which within this class happens only inside
            // Rename, between Clear and RefreshDevices, while the lock is held.
            get { return devices.Count > 0 ? devices[0] : null; }
        }

        public IPersistentDataDevice GetDevice(Guid guid)
        {
            return devices[guid];
        }

        public IPersistentDataDevice GetDeviceByName(string deviceName)
        {
            return devices[deviceName];
        }

        public IPersistentDataDeviceCollection Devices
        {
            get { return devices; }
        }

        public IPersistentData PersistentData
        {
            get { return persistentData; }
        }

        public IPersistentDataUser CopyTo(IPersistentData newPersistentData)
        {
            return CopyTo(newPersistentData, Name);
        }

        /// <summary>
        /// Copies the user folder with everything in it into the Users folder of the other
        /// persistent data, under the new name.
        /// </summary>
        public IPersistentDataUser CopyTo(IPersistentData newPersistentData, string newName)
        {
            // Both checks run against the target persistent data, so a name that is valid here may
            // still be refused there.
            if (!newPersistentData.IsValidName(newName))
                throw new ArgumentException("PersistentDataUser: invalid user name: " + newName, "newName");
            if (newPersistentData.GetUser(newName) != null)
                throw new ArgumentException("PersistentDataUser: the user '" + newName + "' exists already", "newName");

            PersistentData target = (PersistentData)newPersistentData;
            // The target's Users folder is created if it does not exist yet.
            IStorageFolder usersFolder = PRIROLOR.BasicEnv.Application.PersistentData.GetOrCreateFolder(target.StorageFolder, PRIROLOR.BasicEnv.Application.PersistentData.UsersFolderName);
            // Only this user's persistent data lock is held during the copy; the target's lock is
            // not taken here.
            lock (persistentData.lockObject)
            {
                userFolder.CopyTo(usersFolder, newName);
            }
            return target.AddExistingUser(usersFolder.GetFolder(newName));
        }

        public IPersistentDataUser MoveTo(IPersistentData newPersistentData)
        {
            return MoveTo(newPersistentData, Name);
        }

        public IPersistentDataUser MoveTo(IPersistentData newPersistentData, string newName)
        {
            // The copy comes first. If Delete then throws because the user is in use, the copy in
            // the target stays alongside the original.
            IPersistentDataUser user = CopyTo(newPersistentData, newName);
            Delete();
            return user;
        }

        public void Rename(string newName)
        {
            if (!persistentData.IsValidName(newName))
                throw new ArgumentException("PersistentDataUser: invalid user name: " + newName, "newName");

            // Captured before the rename so the Renamed event can report the old path.
            string oldFullPath = FullPath;
            lock (persistentData.lockObject)
            {
                // Unlike in CopyTo, the duplicate check here runs inside the lock, together with
                // the rename.
                if (persistentData.GetUser(newName) != null)
                    throw new ArgumentException("PersistentDataUser: the user '" + newName + "' exists already", "newName");
                userFolder.Rename(newName);
                // The settings file path is built from the folder path, so the settings are read
                // again from the renamed folder.
                ReadSettings();
                // Dropped so the next TopTemplateFolder access rebuilds it under the renamed
                // folder; Preferences and Metadata are kept.
                topTemplateFolder = null;
                // Clear empties the list, so RefreshDevices, which only adds to an empty list,
                // builds the main device again.
                devices.Clear();
                RefreshDevices();
            }
            persistentData.OnChanged(PersistentDataObjectType.User, this, PersistentDataUserEventType.Renamed, oldFullPath, userObject);
        }

        public object UserObject
        {
            get { return userObject; }
            // Setting UserObject raises no event; the new value goes out with the next OnChanged.
            set { userObject = value; }
        }

        public void SetLastTemplate(string newPath)
        {
            // Stores newPath as given, without resolving it; LastTemplate later reads it back
            // through GetTemplateFromPath and gets null if it names nothing.
            SetSetting("LastTemplate", newPath, PersistentDataUserEventType.LastTemplateChanged);
        }

        public IPersistentDataMetadata Metadata
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (metadata == null)
                        metadata = new PersistentDataMetadata(persistentData, userFolder);
                    return metadata;
                }
            }
        }
    }
}
