using System;
using System.IO;


using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// One device per logical drive. The drive list is read once and cached, and devices cannot be
	/// created or removed.
	/// </summary>
	[CapabilityAttribute("LocateDevices", true)]
	[CapabilityAttribute("CreateDevice", false)]	
	[CapabilityAttribute("RemoveDevice", false)]
	public class DiskMedia : IStorageMedia
	{
		private string mediaName;
		private DeviceCollection deviceCollection;
		
		/// <summary>
		/// Break up the folder path into the device and its path
		/// </summary>
		/// <param name="deviceName">The complete device name with root directory. e.g. C: for local drives and \\SHARE\for Network Drives</param>
		/// <param name="dirName">The Directory name relative to the root directory</param>
		static void GetTempDeviceAndDirectory(out string deviceName, out string dirName)
		{
			// Get the full directory
			string TempDir  = System.IO.Path.GetTempPath();

			// .NET GetTempPath returns the path with a trailing separator which complicates the algorithm
			// just remove it at this level
			if (TempDir.EndsWith("\\"))
			{
				// Example: "C:\Temp\" becomes "C:" and "\Temp". A UNC path "\\srv\share\Temp" has
				// no colon, so the device is "" and the whole path becomes the directory.
				TempDir = TempDir.Substring(0, TempDir.Length - 1);
			}

			// Local Volumes will have path with Volume i.e. C:
			int colon = TempDir.IndexOf(":");

			// Network Volume as no colon
			if (colon < 0)
			{	//Network Volume
				deviceName = "";
				dirName = TempDir;
			}
			else
			{	//Local Volume
				deviceName = TempDir.Substring(0, (colon + 1));
				dirName = TempDir.Substring(colon + 1);
			}
		}
				
		public DiskMedia()
		{
		    // empty
		}
		
		// --
		// IMedia implementation

		public IStorageDevice GetDevice(string name)
		{
			return Devices[name];
		}

		public IStorageDevice CreateDevice(string name, string deviceString)
		{
			throw new NotSupportedException("CreateDevice is not implemented for the disk media");
		}
		
		public void RemoveDevice(string name)
		{
			throw new NotSupportedException("RemoveDevice is not implemented for the disk media");
		}
		
		public IStorageDeviceCollection Devices
		{
			get
			{
				if (deviceCollection == null)
				{
					deviceCollection = new DeviceCollection();

					// Drives are enumerated only on first access, so drives mapped later are not
					// picked up.
					foreach(string drive in PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment.GetLogicalDrives())
					{
						try
						{
							IStorageDevice device = new DiskDevice(drive, this);
							if (device != null)
							{
								deviceCollection.Add(device);
							}
						}
						catch(ArgumentOutOfRangeException)
						{
							// Failure assume that this drive was a network drive that
							// couldnt be instantiated. This normally would be out of range
							// server name due to the network being down or it had bad mappings
						}
					}
				}

				return deviceCollection;
								
			}
		}
		
		public string Name
		{
			get { return mediaName; }
			
			set
			{
				// Only the first non-null assignment sticks. Assigning null leaves the name unset,
				// so it can still be set later.
				if (mediaName == null)
				{	
					mediaName = value;
				}
				else
				{
					throw new InvalidOperationException("The media name can only be set once");
				}
			}
		}

		public IStorageFolder TempTopFolder
		{
			get
			{
				string deviceName  = null,
					   folderName = null;
				
				// Get atomic Folder of the Temporary Directory in its two parts
				GetTempDeviceAndDirectory(out deviceName, out folderName);

				// Get the device in which the temp directory is located
				IStorageDevice device = Devices[deviceName];

				// If not found then return null
				if (device == null)
				{
					// Null when the drive holding the temp path is not among the cached devices.
					return null;
				}
				// Get the temporary node as we have the device
				IStorageNode folder = device.GetNodeFromPath(folderName);

				return (IStorageFolder)folder;
			}
		}

		public virtual bool IsCapableOf(string capability)
		{
			return Capability.IsCapableOf(typeof(DiskMedia), capability);
		}
	}

	/// <summary>
	/// Devices exist only through CreateDevice and RemoveDevice. Names are unique as far as the
	/// device collection lookup enforces it.
	/// </summary>
	[CapabilityAttribute("LocateDevices", false)]
	[CapabilityAttribute("CreateDevice", true)]
	[CapabilityAttribute("RemoveDevice", true)]
	public class DiskFolderMedia : IStorageMedia
	{
		private string mediaName;
		private DeviceCollection deviceCollection = new DeviceCollection();
		
		// --
		// IMedia implementation

		public IStorageDevice GetDevice(string name)
		{
			return Devices[name];
		}
		
		public IStorageDevice CreateDevice(string name, string deviceString)
		{
			// Check if device for key 'name' exists
			IStorageDevice device  = Devices[name];
			
			if(device != null)
			{
				throw new ArgumentOutOfRangeException("CreateDevice(" + name + "," + deviceString + "): device already exists");
			}

			device = new DiskDevice(name, deviceString, this);

			deviceCollection.Add(device);

			return device;
		}
		
		public void RemoveDevice(string name)
		{
			IStorageDevice device  = Devices[name];
			
			if(device == null)
			{
				throw new ArgumentOutOfRangeException("RemoveDevice: Unknown device: " + name);
			}

			deviceCollection.Remove(device);

		}
		
		public IStorageDeviceCollection Devices
		{
			get
			{
				return deviceCollection;
			}
		}
		
		public string Name
		{
			get { return mediaName; }
			
			set
			{
				if (mediaName == null)
				{	
					mediaName = value;
				}
				else
				{
					throw new InvalidOperationException("The media name can only be set once");
				}
			}
		}

		public IStorageFolder TempTopFolder
		{
			get
			{
			    throw new NotSupportedException("TempTopFolder is not supported on the DiskFolder media");
			}
		}

		public virtual bool IsCapableOf(string capability)
		{
			return Capability.IsCapableOf(typeof(DiskFolderMedia), capability);
		}
	}
}
