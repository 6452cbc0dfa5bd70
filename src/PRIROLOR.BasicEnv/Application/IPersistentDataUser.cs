/*
 * Declares a user account kept in persistent data, which is also a lockable object through
 * IPersistentDataLockableObject. An account has a path, name and password, preferences and
 * metadata, and remembers its most recent device, job, project, template, template folder, message
 * and measurement state. It looks up template nodes, folders and devices by path, name or Guid.
 * CopyTo and MoveTo take a target IPersistentData, and optionally a new name, and return the
 * account object that belongs to that target.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Persistent Data User (Account) interface
    /// </summary>
    public interface IPersistentDataUser : IPersistentDataLockableObject
    {
        string FullPath { get; }

        string Name { get; }

        string Password { get; set; }

        void CreateUserEnd();

        void Delete();

        IPersistentDataDevice LastDevice { get; set; }

        IPersistentDataJob LastJob { get; set; }

        States LastMeasState { get; set; }

        /// <summary>
        /// Returns the meas state when the user was opened last time.
        /// This property shall be used by the users that can restore.
        /// </summary>
        States initialLastMeasState { get; set; }

        IPersistentDataProject LastProject { get; set; }

        IPersistentDataTemplate LastTemplate { get; set; }

        IPersistentDataTemplateFolder LastTemplateFolder { get; set; }

        string LastMessage { get; set; }

        IPersistentDataPreferences Preferences { get; }

        IPersistentDataTemplateFolder TopTemplateFolder { get; }

        /// <summary>
        /// Returns the general node type; the folder and template lookups below return the more
        /// specific types for the same kind of path argument.
        /// </summary>
        IPersistentDataTemplateNode GetTemplateNodeFromPath(string nodePath);

        IPersistentDataTemplateFolder CreateTemplateFolderFromPath(string templateFolderPath);

        IPersistentDataTemplateFolder GetTemplateFolderFromPath(string templateFolderPath);

        IPersistentDataTemplate GetTemplateFromPath(string templatePath);

        IPersistentDataDevice MainDevice { get; }

        IPersistentDataDevice GetDevice(System.Guid guid);

        IPersistentDataDevice GetDeviceByName(string deviceName);

        IPersistentDataDeviceCollection Devices { get; }

        IPersistentData PersistentData { get; }

        /// <summary>
        /// Each overload returns an IPersistentDataUser, so callers use the returned object when
        /// working with the target store.
        /// </summary>
        IPersistentDataUser CopyTo(IPersistentData newPersistentData);

        IPersistentDataUser CopyTo(IPersistentData newPersistentData, string newName);

        IPersistentDataUser MoveTo(IPersistentData newPersistentData);

        IPersistentDataUser MoveTo(IPersistentData newPersistentData, string newName);

        void Rename(string newName);

        object UserObject { get; set; }

        /// <summary>
        /// Sets the last template from a path string, whereas the LastTemplate setter takes an
        /// IPersistentDataTemplate object.
        /// </summary>
        void SetLastTemplate(string newPath);

        IPersistentDataMetadata Metadata { get; }
    }
}
