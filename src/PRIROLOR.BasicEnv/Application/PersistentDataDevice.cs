/*
 * Represents one storage folder of a user as a device whose job tree can be reached by paths. The
 * constructor opens Device.xml and gives the device a Guid once; FullPath and every path lookup
 * depend on that Guid. TopJob and AnnotationJob create their job folders on first use, under the
 * shared lock of the PersistentData object, and GetNodeFromPath walks down from TopJob one path
 * part at a time. Space, read-only state and the default name come from the StorageDevice behind
 * the folder. The disk speed status stays Unknown until a measured speed reaches DiskSpeedResult,
 * either from outside or from MakeSpeedTest.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A data device of a user: a folder holding the job tree (Top.Job) and the annotation job
    /// (Annotations.Job). Its Guid and name are kept in Device.xml, so paths made from the Guid
    /// stay valid after a restart.
    /// </summary>
    public class PersistentDataDevice : PersistentDataLockableObject, IPersistentDataDevice
    {
        /// <summary>
        /// Each folder name is a base name plus PersistentDataNode.JobFolderExtension, and TopJob
        /// and AnnotationJob look up their folders by exactly these names.
        /// </summary>
        internal const string TopJobFolderName = "Top" + PersistentDataNode.JobFolderExtension;
        internal const string AnnotationJobFolderName = "Annotations" + PersistentDataNode.JobFolderExtension;
        internal const string SettingsFileName = "Device.xml";
        private const string speedTestFileName = "SpeedTest.tmp";
        /// <summary>
        /// MakeSpeedTest writes 8 * 1024 * 1024 = 8,388,608 bytes, which is 8192 kB, or 128 blocks
        /// of 64 kB.
        /// </summary>
        private const long diskSpeedFreeSpace = 8 * 1024 * 1024;
        /// <summary>
        /// DiskSpeedResult compares the measured speed with this threshold: 300 kB/s or more counts
        /// as Ok, anything lower as Fail.
        /// </summary>
        private const int diskSpeedRequired = 300; // kB/s

        private readonly PersistentDataUser user;
        private readonly IStorageFolder deviceFolder;
        private readonly bool isMainDevice;
        private readonly PersistentDataSettingsFile settings;
        /// <summary>
        /// Stays null until the first call to TopJob (or AnnotationJob, for the field below), then
        /// is reused for the life of this object.
        /// </summary>
        private PersistentDataJob topJob;
        private PersistentDataJob annotationJob;
        private DiskSpeedStatus diskSpeed = DiskSpeedStatus.Unknown;
        private object userObject;

        internal PersistentDataDevice(PersistentData persistentData, PersistentDataUser user, IStorageFolder deviceFolder, bool isMainDevice)
            : base(persistentData, PersistentDataObjectType.Device)
        {
            this.user = user;
            this.deviceFolder = deviceFolder;
            this.isMainDevice = isMainDevice;
            this.settings = new PersistentDataSettingsFile(System.IO.Path.Combine(FolderPath, SettingsFileName));
            // The Guid is written only when Device.xml has none, so an existing device keeps its
            // Guid and the Guid getter, which parses this value, finds it set.
            if (settings.GetString("Guid", null) == null)
                settings.SetString("Guid", Guid.NewGuid().ToString("B"));
        }

        private string FolderPath
        {
            get { return persistentData.GetFolderPath(deviceFolder); }
        }

        public string Name
        {
            get { return settings.GetString("Name", StorageDevice.Name); }
            set { settings.SetString("Name", value); }
        }

        public Guid Guid
        {
            get { return new Guid(settings.GetString("Guid", null)); }
        }

        public string FullPath
        {
            // The Guid is in "B" form (inside braces), for example "u@{...}:" for a user named u;
            // GetNodeFromPath treats the trailing colon as the separator.
            get { return user.Name + "@" + Guid.ToString("B") + ":"; }
        }

        /// <summary>
        /// Path form: "user@{guid}:\Job\Job\Project" (FullPath of a node), or the part after the
        /// colon alone. Each part names a job; the last may name a project.
        /// </summary>
        public IPersistentDataNode GetNodeFromPath(string nodePath)
        {
            // The whole walk runs while holding the shared lock, so it never interleaves with
            // other code that takes the same lock.
            lock (persistentData.lockObject)
            {
                // Only the first colon counts. The text before it must equal FullPath without its
                // colon, compared case-sensitively, so a path that names another user or device
                // returns null instead of being looked up in this tree.
                int colon = nodePath.IndexOf(':');
                if (colon >= 0)
                {
                    if (nodePath.Substring(0, colon) != FullPath.TrimEnd(':'))
                        return null;
                    nodePath = nodePath.Substring(colon + 1);
                }

                IPersistentDataNode node = TopJob;
                // Empty parts are dropped, so "", "\" and doubled backslashes all work, and an
                // empty path returns TopJob itself.
                foreach (string name in nodePath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    IPersistentDataJob job = node as IPersistentDataJob;
                    if (job == null)
                        return null;
                    // A job is tried before a project of the same name. A project ends the walk,
                    // because a further part finds no IPersistentDataJob and returns null: "\A\P"
                    // gives project P of job A, while "\A\P\B" gives null.
                    node = job.GetJob(name);
                    if (node == null)
                        node = job.GetProject(name);
                    if (node == null)
                        return null;
                }
                return node;
            }
        }

        public IPersistentDataJob GetJobFromPath(string jobPath)
        {
            return GetNodeFromPath(jobPath) as IPersistentDataJob;
        }

        public IPersistentDataProject GetProjectFromPath(string projectPath)
        {
            return GetNodeFromPath(projectPath) as IPersistentDataProject;
        }

        public IPersistentDataJob TopJob
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    // GetOrCreateFolder makes the folder the first time it is needed, so simply
                    // reading TopJob can create it on disk.
                    if (topJob == null)
                        topJob = new PersistentDataJob(PRIROLOR.BasicEnv.Application.PersistentData.GetOrCreateFolder(deviceFolder, TopJobFolderName), this, null);
                    return topJob;
                }
            }
        }

        public IPersistentDataJob AnnotationJob
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (annotationJob == null)
                        annotationJob = new PersistentDataJob(PRIROLOR.BasicEnv.Application.PersistentData.GetOrCreateFolder(deviceFolder, AnnotationJobFolderName), this, null);
                    return annotationJob;
                }
            }
        }

        public IPersistentDataUser User
        {
            get { return user; }
        }

        public bool IsMainDevice
        {
            get { return isMainDevice; }
        }

        public bool IsReadOnly
        {
            get { return StorageDevice.IsReadOnly; }
        }

        public bool IsValid
        {
            // Checks the disk on every call, so the value turns false as soon as the device folder
            // is removed.
            get { return Directory.Exists(FolderPath); }
        }

        public long AvailableSpace
        {
            get { return StorageDevice.AvailableSpace; }
        }

        public long TotalSpace
        {
            get { return StorageDevice.TotalSpace; }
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

        public IStorageDevice StorageDevice
        {
            get { return deviceFolder.Device; }
        }

        public DiskSpeedStatus DiskSpeed
        {
            get { return diskSpeed; }
        }

        /// <summary>
        /// Sets DiskSpeed from a measured write speed in kB/s.
        /// </summary>
        public void DiskSpeedResult(int measuredValue)
        {
            // Example: 350 gives Ok and 299 gives Fail. Once set, the status never goes back to
            // Unknown.
            diskSpeed = measuredValue >= diskSpeedRequired ? DiskSpeedStatus.Ok : DiskSpeedStatus.Fail;
        }

        /// <summary>
        /// Writes DiskSpeedFreeSpace bytes to a file on the device, times it and deletes it again.
        /// </summary>
        public void MakeSpeedTest(IPersistentDataDevice currentDevice)
        {
            string fileName = System.IO.Path.Combine(FolderPath, speedTestFileName);
            // The file buffer is the size of one block, and FileOptions.WriteThrough asks the
            // system to write through its cache, so the timing covers the device write and not
            // just a memory copy.
            byte[] block = new byte[64 * 1024];
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, block.Length, FileOptions.WriteThrough))
                {
                    // 8,388,608 / 65,536 = 128 full blocks, so exactly DiskSpeedFreeSpace bytes
                    // are written.
                    for (long written = 0; written < diskSpeedFreeSpace; written += block.Length)
                        stream.Write(block, 0, block.Length);
                }
                watch.Stop();
            }
            finally
            {
                // The file is removed whether the writes worked or threw. After an exception, the
                // result is never set and DiskSpeed keeps its old value.
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            // The floor of 1 ms avoids a division by zero. Example: 8192 kB written in 20 s gives
            // 409 kB/s (Ok); in 30 s it gives 273 kB/s (Fail).
            double seconds = Math.Max(watch.Elapsed.TotalSeconds, 0.001);
            DiskSpeedResult((int)(diskSpeedFreeSpace / 1024 / seconds));
        }

        public long DiskSpeedFreeSpace
        {
            get { return diskSpeedFreeSpace; }
        }
    }
}
