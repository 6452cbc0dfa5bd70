/*
 * Presents a directory tree, rooted at a drive or at a rooted path, as a storage device.
 * Construction normalises the path, requires or creates the directory, creates the root DiskFolder
 * and probes writability once with a throwaway file. Node lookup walks backslash-separated paths
 * down from that root folder. A pair of escape methods maps the four characters %, /, \ and : to
 * two-character %-sequences and back. Space and availability are queried from the disk on every
 * access.
 */
using System;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using ExtDirectory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// DiskDevice
	/// </summary>
	[Capability("Removable",true)]
	[Capability("AuthString",false)]
	public class DiskDevice : IStorageDevice, ICapability
	{
		// Name of storage recording description file
		public const string RecordingDescFile = "Recording.recdesc";

		public const string RecordingDataFile = "Recording.recdata";

		// Name of annotations file
		public const string AnnotationFile = "Annotations.xml";

		// Extension used for setup description files
		public const string SetupFileExtension = ".setup";
		#region Check Read Only
		/// <summary>
		/// Creates an empty file bkstgtst.N, with N the lowest unused number from 0 up; for
		/// example, if bkstgtst.0 exists it tries bkstgtst.1. A failure to create marks the device
		/// read-only, and deleting the test file afterwards ignores errors.
		/// </summary>
		private bool CheckReadOnly(string directoryPath)
		{
			bool isReadOnly = false;
			String testFilePrefix;
			if (directoryPath.EndsWith("\\"))
				testFilePrefix = directoryPath + "bkstgtst.";
			else
				testFilePrefix = directoryPath + "\\bkstgtst.";

			int guid = 0;
			String testFileName = testFilePrefix + guid.ToString();

			// Find a test file name that is not in use yet
			while (System.IO.File.Exists(testFileName))
			{
				guid++;
				testFileName = testFilePrefix + guid.ToString();
			}

			try
			{
				// If the test file cannot be created, the device is read only
				System.IO.File.Create(testFileName).Close();
			}
			catch (Exception)
			{
				isReadOnly=true;
			}
			
			try
			{
				if (System.IO.File.Exists(testFileName))
					System.IO.File.Delete(testFileName);
			}
			catch (Exception)
			{
			}

			return isReadOnly;
		}
		
		#endregion


		#region Construction

		string lastDevicePathUsed = "";
		
		/// <summary>
		/// Create a storage device for a drive
		/// </summary>
		/// <param name="drive"></param>
		/// <param name="media"></param>
		public DiskDevice(string drive,IStorageMedia media)
		{
			if (media==null)
				throw new System.ArgumentNullException("media","Media may not be null");

			// TrimEnd removes every trailing backslash, so C:\ becomes C:, and one is added back
			// for the existence check. An unknown drive throws ArgumentOutOfRangeException.
			if (drive.EndsWith("\\"))
				drive = drive.TrimEnd('\\');

			this.deviceName = drive;
			this.devicePath = drive;
			this.lastDevicePathUsed = "";
			this.media = media;

			if (!ExtDirectory.Exists(drive+"\\"))
				throw new System.ArgumentOutOfRangeException("drive","Unknown device name: " + drive);

			topFolder = new DiskFolder(this,null,"\\",DateTime.MinValue,DateTime.MinValue,-1,-1);

			isReadOnly = CheckReadOnly(drive);
		}

		/// <summary>
		/// Construct a fully derived storage device object
		/// </summary>
		/// <param name="name"></param>
		/// <param name="devicePath"></param>
		/// <param name="media"></param>
		public DiskDevice(string name,string devicePath,IStorageMedia media)
		{
			if (media == null)
				throw new System.ArgumentNullException("media","Media may not be null");

			if (devicePath.EndsWith("\\"))
				devicePath = devicePath.TrimEnd('\\');

			this.deviceName = name;
			this.devicePath = devicePath;
			this.media = media;
			this.lastDevicePathUsed = "";
			// The path must be rooted. Unlike the drive constructor, a missing directory is
			// created rather than rejected.
			if (!Path.IsPathRooted(devicePath))
				throw new System.ArgumentOutOfRangeException("DiskDevice: Path isnt rooted: "+devicePath);

			if (!ExtDirectory.Exists(devicePath+"\\"))
				ExtDirectory.CreateDirectory(devicePath);

			topFolder = new DiskFolder(this,null,"\\",DateTime.MinValue,DateTime.MinValue,-1,-1);

			isReadOnly = CheckReadOnly(devicePath);
		}

		#endregion


		#region Unimplemented Methods

		public void Open(bool doPrompt, string authString) { }

		public void Close() { }
		#endregion

		public IStorageNode GetNodeFromPath(string nodePath)
		{
			// A path not starting with a backslash gives null rather than an error.
			if (nodePath.StartsWith("\\") == false)
				return null;

			string[] paths = nodePath.Split('\\');
			int length = paths.Length;
			if (length < 2)
				throw new System.ArgumentOutOfRangeException("GetNodeFromPath: " +
					"A persistentData path must contain at least one folder: " + nodePath);
			IStorageFolder folder = TopFolder;
			if (folder == null) // ie node doesnt exist
				return null;

			// A lone backslash splits into two empty strings and returns the top folder.
			if (length == 2 && paths[1] == "") // just want the topmost folder
				return folder;

			// Walks every element except the first and last as folders, then looks the last up in
			// that folder's Nodes. For example, \a\b\c.dat splits into "", a, b, c.dat, so a and b
			// are walked and c.dat is looked up in b.
			for (int i=1;i<length-1;i++)
			{
				folder = folder.GetFolder(paths[i]);
				if (folder == null)
					return null;
			}
			// now folder is the node of paths[length-2]
			return folder.Nodes[paths[length-1]];
		}

		public string EscapeName(string name)
		{
			// The first pass counts the characters to escape so the output array can be sized
			// exactly, each adding one char. With none, the original string is returned.
			int characterChange = 0;
			int length = name.Length;
			for (int i=0;i<length;i++)
			{
				switch(name[i])
				{
					case '%':
					case '/':
					case '\\':
					case ':':
					characterChange ++;
					break;
				}
			}
			if (characterChange == 0)
				return name;

			int usedChars = 0;
			// For example, a:b%c becomes a%cb%%c, growing from 5 chars to 7.
			char[] chars = new char[length + characterChange];
			for (int i=0;i<length;i++)
			{
				char c = name[i];
				switch (c)
				{
					case '%':
						chars[usedChars++]='%';
						chars[usedChars++]='%';
						break;

					case '/':
						chars[usedChars++]='%';
						chars[usedChars++]='s';
						break;

					case '\\':
						chars[usedChars++]='%';
						chars[usedChars++]='b';
						break;

					case ':':
						chars[usedChars++]='%';
						chars[usedChars++]='c';
						break;

					default :
						chars[usedChars++]=c;
						break;
				}
			}
			return new string(chars,0,usedChars);
		}

		public string UnescapeName(string name)
		{
			// Return the name unchanged if nothing is escaped
			int length = name.Length;
			int i;
			for (i=0;i<length;i++)
				if (name[i] == '%')
					break;
			if (i == length)
				return name;

			int usedChars = 0;
			// The output never exceeds the input length, since each two-char escape becomes one
			// char.
			char[] chars = new char[length];
			for (i=0;i<length;i++)
			{
				char c = name[i];
				if (c =='%')
				{
					// A % followed by anything other than %, s, b or c throws
					// NotSupportedException. A % as the last char makes this index throw
					// IndexOutOfRangeException.
					c= name[++i];
					switch (c)
					{
						case '%':
							chars[usedChars++]='%';
							break;

						case 's':
							chars[usedChars++]='/';
							break;

						case 'b':
							chars[usedChars++]='\\';
							break;

						case 'c':
							chars[usedChars++]=':';
							break;

						default:
							throw new System.NotSupportedException("Unknown name escape: '%"+c+"'");
					}
				}
				else
					chars[usedChars++]=c;
			}
			return new string(chars,0,usedChars);
		}

		#region Public properties

		public IStorageFolder TopFolder
		{
			get
			{ return topFolder; }
		}

		public IStorageMedia Media
		{
			get
			{ return media; }
		}

		public string Name
		{
			get
			{ return deviceName; }
		}

		public string DevicePath
		{
			get
			{ return devicePath; }
		}

		public long AvailableSpace
		{
			get
			{
				long ulFreeBytesAvail = 0, ulTotalNumOfBytes = 0, ulTotalNumOfFreeBytes = 0;
				if (!SystemInfo.GetDiskFreeSpaceEx(devicePath, ref ulFreeBytesAvail,
					ref ulTotalNumOfBytes, ref ulTotalNumOfFreeBytes))
					throw new IOException("AvailableSpace: Invalid DevicePath: " + devicePath);
				// Of the three values filled in, only ulTotalNumOfFreeBytes is returned. A failed
				// query throws IOException here, while IsAvailable returns false.
				return ulTotalNumOfFreeBytes;
			}
		}

		public long TotalSpace
		{
			get
			{
				long ulFreeBytesAvail = 0, ulTotalNumOfBytes = 0, ulTotalNumOfFreeBytes = 0;
				if (!SystemInfo.GetDiskFreeSpaceEx(devicePath, ref ulFreeBytesAvail,
					ref ulTotalNumOfBytes, ref ulTotalNumOfFreeBytes))
					throw new IOException("TotalSpace: Invalid DevicePath: " + devicePath);
				return ulTotalNumOfBytes;
			}
		}

		public bool IsReadOnly
		{
			// Fixed by the probe at construction; later changes to the medium are not seen.
			get
			{ return isReadOnly; }
		}

		public bool IsReady
		{
			get
			{ return IsAvailable; }
		}

		public bool IsAvailable
		{
			get
			{
				// Available just means the free-space query succeeded. For example, a removed
				// drive or a missing path gives false.
				long ulFreeBytesAvail = 0, ulTotalNumOfBytes = 0, ulTotalNumOfFreeBytes = 0;
				if (!SystemInfo.GetDiskFreeSpaceEx(devicePath, ref ulFreeBytesAvail,
					ref ulTotalNumOfBytes, ref ulTotalNumOfFreeBytes))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Contains the device path the last time it was defined
		/// </summary>
		public string LastDevicePathUsed
		{
			get
			{ return this.lastDevicePathUsed; }
		}

		#endregion
		
		#region Protected private fields

		private string deviceName;
		private string devicePath;
		private IStorageMedia media;
		private IStorageFolder topFolder;
		private bool isReadOnly;
		#endregion

		#region Capabilties

		public bool IsCapableOf(string capability)
		{
			// Passes typeof(DiskDevice) rather than the object's runtime type, so a subclass
			// answers as DiskDevice does.
			return Capability.IsCapableOf(typeof(DiskDevice), capability);
		}

		#endregion
		}
}
