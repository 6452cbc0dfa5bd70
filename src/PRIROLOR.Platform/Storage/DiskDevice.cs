namespace PRIROLOR.Platform.Storage
{
	using System;
	using System.IO;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.Win32;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System;
	using File = System.IO.File;
	using Directory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;

	/// <summary>
	/// IsCapableOf answers from these attributes.
	/// </summary>
	[Capability("AuthString", false)]
	[Capability("Removable",  true)]
	public class DiskDevice : IStorageDevice, ICapability
	{
		/// <summary>
		/// Defines the filename for data description files.
		/// </summary>
		public const string RecordingDescFile = "Recording.recdesc";

		/// <summary>
		/// Defines the filename for actual data files.
		/// </summary>
		public const string RecordingDataFile = "Recording.recdata";

		/// <summary>
		/// Defines the filename for the annotations file.
		/// </summary>
		public const string AnnotationFile = "Annotations.xml";

		/// <summary>
		/// Defines an abstract extension for setup files.
		/// </summary>
		public const string SetupFileExtension = ".setup";

		// ***************************************************************************
		// Private variables
		// ***************************************************************************
		/// <summary>
		/// The name of the device.
		/// </summary>
		private string deviceName;

		/// <summary>
		/// The local path of the device.
		/// </summary>
		private string devicePath;

		/// <summary>
		/// The media for the device.
		/// </summary>
		private IStorageMedia media;

		/// <summary>
		/// The top folder for this device.
		/// </summary>
		private IStorageFolder topFolder;

		/// <summary>
		/// Whether the device is read only or not.
		/// </summary>
		private bool isReadOnly;

		private string lastDevicePathUsed = "";
	
		/// <summary>
		/// Determine if the underlying disk is writable.
		/// </summary>
		/// <returns>Whether the underlying disk is writable.</returns>
		private bool CheckReadOnly(string directoryPath)
		{
			// Probes by actually creating and deleting a file; any failure to create counts as
			// read-only. This runs only at construction and the result is cached.
			bool isReadOnly = false;

			string testfile;

			// Constructors trim the trailing separator, so "E:" gives the prefix "E:\bkstgtst."
			// and a probe name such as "E:\bkstgtst.0".
			if (directoryPath.EndsWith(@"\")) {
				testfile = directoryPath + "bkstgtst." ;
			}
			else {
				testfile = directoryPath + @"\bkstgtst." ;
			}

			int index = 0;
			string path = testfile + index.ToString();

			// The first unused suffix is taken so an existing file is never reused as the probe.
			while (File.Exists(path)) {
				index++;
				path = testfile + index.ToString();
			}	

			try {
				File.Create(path).Close();
			}
			catch (Exception) {
				isReadOnly = true;
			}

			// A failed delete leaves the probe file behind but does not change the result.
			try {
				if (File.Exists(path))
					File.Delete(path);
			}
			catch (Exception) {
				// by default, try to leave it there
			}

			return isReadOnly;
		}

		// ***************************************************************************
		// Public methods
		// ***************************************************************************
		public DiskDevice(string drive, IStorageMedia media)
		{
			if (media == null)
				throw new ArgumentNullException("media", "Media may not be null");

			// don't include a directory suffix
			if (drive.EndsWith(@"\"))
				drive = drive.TrimEnd(new char[] { '\\' });

			this.deviceName = drive;

			// remember the device path
			this.devicePath = drive;

			this.lastDevicePathUsed = "";

			// remember the media
			this.media = media;

			// check general validity and stat various things
			if (!Directory.Exists(drive + "\\")) {
				throw new ArgumentOutOfRangeException("drive", drive, "Unknown device name: " + drive);
			}

			this.topFolder = new DiskFolder(this, null, @"\", DateTime.MinValue, DateTime.MinValue, -1, -1);

			// stat it somehow to figure out if it it's read only or not
			this.isReadOnly = CheckReadOnly(drive);
		}

		public DiskDevice(string name, string devicePath, IStorageMedia media)
		{
			if (media == null)
				throw new ArgumentNullException("media", "Media may not be null");

			// don't include a directory suffix
			if (devicePath.EndsWith(@"\"))
				devicePath = devicePath.TrimEnd(new char[] { '\\' });

			this.deviceName = name;

			// remember the device path
			this.devicePath = devicePath;

			this.lastDevicePathUsed = "";

			// remember the media
			this.media = media;

			// the device path must be rooted
			if (!Path.IsPathRooted(devicePath)) {
				throw new ArgumentOutOfRangeException("DiskDevice: Path isnt rooted: " + devicePath);
			}

			// check general validity and stat various things
			if (!Directory.Exists(devicePath + "\\")) {
				// create it.
				Directory.CreateDirectory(devicePath);
			}

			this.topFolder = new DiskFolder(this, null, @"\", DateTime.MinValue, DateTime.MinValue, -1, -1);

			// stat it somehow to figure out if it it's read only or not
			this.isReadOnly = CheckReadOnly(devicePath);
		}

		/// <summary>
		/// Opens the file system for operations.
		/// </summary>
		public void Open(bool doPrompt, string authString)
		{
			// noop
		}

		/// <summary>
		/// Closes the file system for operations.
		/// </summary>
		public void Close()
		{
			// noop
		}

		// ***************************************************************************
		// Disk-specific methods
		// ***************************************************************************
		/// <summary>
		/// Recover a node from its full path name.
		/// </summary>
		public IStorageNode GetNodeFromPath(string nodePath)
		{
			// are we rooted?  Otherwise, it's an invalid operation
			if (!nodePath.StartsWith(@"\"))
				return null;

			// break it apart and walk the tree
			char[] delims = new char[] {'\\' };
			// "\A\B\f" splits into "", "A", "B", "f". The leading empty segment is skipped, A and
			// B are walked as folders, and f is looked up among B's nodes. "\" splits into two
			// empty segments and returns the top folder.
			string[] segs = nodePath.Split(delims);
			// don't use the trailing zero, it should be a blank (normalized)
			int count = segs.Length;

			// did we ask for just pure top level folder without any name at all?
			if (count < 2)
				throw new ArgumentOutOfRangeException("GetNodeFromPath: A persistentData path must contain at least one folder: " + nodePath);

			IStorageFolder folder = this.TopFolder;

			if (folder == null)
				return null;

			// short-circuit the top folder spec
			if (count == 2 && segs[1] == "")
				return folder;

			// walk through our folders using all but the first node and last nodes
			for (int i=1; i<count - 1; i++) {
				// A missing intermediate folder returns null rather than throwing.
				folder = folder.GetFolder(segs[i]);
				if (folder == null) {
					return null;
				}
			}

			// get the node by its always valid name
			return folder.Nodes[segs[count-1]];
		}

		/// <summary>
		/// Escapes a filename to our representation.
		/// </summary>
		public string EscapeName(string name)
		{
			// maximum expansion is each char becomes two chars.  this
			// is faster than adding a StringBuilder
			int userCharLength = 0;
			// Each reserved character expands to two, so the output length is the input length
			// plus the count of %, /, \ and :.
			int nameLength = name.Length;
			for (int i=0; i<nameLength; i++) {
				switch (name[i]) {

				// reserved file sep characters
				case '/':
				case '\\':
				case ':':

				// our escape mechanism
				case '%':
					userCharLength++;
					break;
				}
			}

			// don't make a copy unless you have to
			if (userCharLength == 0)
				return name;

			// convert to the fixed filename space
			char[] newName = new char[nameLength + userCharLength];

			// "a/b%" becomes "a%sb%%": % doubles, and / \ : become %s %b %c.
			int j=0;
			for (int i=0; i<nameLength; i++) {
				char c = name[i];
				switch(c) {
				case '%':
					newName[j++] = '%';
					newName[j++] = '%';
					break;

				case '/':
					newName[j++] = '%';
					newName[j++] = 's';
					break;

				case '\\':
					newName[j++] = '%';
					newName[j++] = 'b';
					break;

				case ':':
					newName[j++] = '%';
					newName[j++] = 'c';
					break;

				default:
					newName[j++] = c;
					break;
				}
			}

			return new string(newName, 0, j);
		}

		/// <summary>
		/// Unescapes a name from our filename representation to our external client representation.
		/// </summary>
		public string UnescapeName(string name)
		{
			int i;
			int nameLength = name.Length ;

			// Names with no % come back as the same instance.
			for (i=0; i<nameLength; i++) {
				if (name[i] == '%')
					break;
			}

			// don't make a copy unless you have to
			if (i == nameLength)
				return name;

			int j=0;
			// Unescaping never lengthens a name, so the input length bounds the buffer.
			char[] nameData = new char[nameLength];
			for (i=0; i<nameLength; i++) {
				char c = name[i];
				if (c == '%') {
					// A trailing lone % reads past the end and throws IndexOutOfRangeException. An
					// unknown escape throws NotSupportedException.
					c = name[++i];
					switch(c) {
					case '%':
						nameData[j++] = '%';
						break;

					case 's':
						nameData[j++] = '/';
						break;

					case 'b':
						nameData[j++] = '\\';
						break;

					case 'c':
						nameData[j++] = ':';
						break;

					default:
						throw new NotSupportedException("Unknown name escape: '%" + c + "'");
					}
				}
				else {
					nameData[j++] =  c;
				}
			}

			return new string(nameData, 0, j);
		}

		// ***************************************************************************
		// Public properties
		// ***************************************************************************
		/// <summary>
		/// The root folder in this system.
		/// </summary>
		public IStorageFolder TopFolder {
			get {
				return topFolder;
			}
		}

		/// <summary>
		/// The media for the device.
		/// </summary>
		public IStorageMedia Media {
			get {
				return media;
			}
		}

		/// <summary>
		/// The name of the device.  Does not contain trailing slashes.
		/// </summary>
		public string Name {
			get {
				return deviceName;
			}
		}

		/// <summary>
		/// The local path of the device  Does not contain trailing slashes.
		/// </summary>
		public string DevicePath {
			get {
				return devicePath;
			}
		}

		/// <summary>
		/// Available space for files.
		/// </summary>
		public long AvailableSpace {
			get {
				long totalNumberOfBytes = 0;
				long totalNumberOfFreeBytes = 0;
				long freeBytesAvailableToCaller = 0;
				if (!SystemInfo.GetDiskFreeSpaceEx(this.devicePath, ref freeBytesAvailableToCaller, ref totalNumberOfBytes, ref totalNumberOfFreeBytes)) {
					throw new IOException("AvailableSpace: Invalid DevicePath: " + devicePath);
				}

				// Returns total free bytes on the volume, not freeBytesAvailableToCaller, which
				// per-user quotas can make smaller.
				return totalNumberOfFreeBytes;
			}
		}

		/// <summary>
		/// Total capacity of the device.
		/// </summary>
		public long TotalSpace {
			get {
				long totalNumberOfBytes = 0;
				long totalNumberOfFreeBytes = 0;
				long freeBytesAvailableToCaller = 0;
				if (!SystemInfo.GetDiskFreeSpaceEx(this.DevicePath, ref freeBytesAvailableToCaller, ref totalNumberOfBytes, ref totalNumberOfFreeBytes)) {
					throw new IOException("TotalSpace: Invalid DevicePath: " + DevicePath);
				}

				return totalNumberOfBytes;
			}
		}

		/// <summary>
		/// Whether the device is read only or not.
		/// </summary>
		public bool IsReadOnly {
			get {
				// This is the construction-time probe result and is not rechecked.
				return isReadOnly;
			}
		}

		/// <summary>
		/// Whether the device is ready for use.
		/// </summary>
		public bool IsReady {
			get {
				return IsAvailable;
			}
		}

		public bool IsAvailable {
			get {
				long totalNumberOfBytes = 0;
				long totalNumberOfFreeBytes = 0;
				long freeBytesAvailableToCaller = 0;
				// Reports false instead of throwing when the path cannot be queried.
				return SystemInfo.GetDiskFreeSpaceEx(DevicePath, ref freeBytesAvailableToCaller, ref totalNumberOfBytes, ref totalNumberOfFreeBytes);
			}
		}

		public string LastDevicePathUsed {
			get { return lastDevicePathUsed; }
		}

		/// <summary>
		/// Determines if the object has the named capability.
		/// </summary>
		/// <param name="capability">The name of the capability.</param>
		/// <returns>True if capable.</returns>
		public bool IsCapableOf(string capability)
		{
			return PRIROLOR.Platform.Utility.Capability.IsCapableOf(typeof(DiskDevice), capability);
		}
	}
}
