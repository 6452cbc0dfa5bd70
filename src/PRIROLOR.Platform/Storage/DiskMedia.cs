#region Using directives

using System;
using Microsoft.Win32;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using Environment = PRIROLOR.Platform.Utility.DotNETExtensions.System.Environment;

#endregion

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// Implementation of a storage media to represent hard drives and other storage devices
	/// that leverage the "normal" file system approach.
	///</summary>
	///
	[Capability("CreateDevice", false)]
	[Capability("RemoveDevice", false)]
	[Capability("LocateDevices", true)]
	public class DiskMedia : IStorageMedia
	{
		#region Local variables

		///<summary>The name of the media</summary>
		private string mediaName = null;

		///<summary>Contains the IStorageDevice-objects, representing the logical volumes located 
		///         on this computer</summary>
		private DeviceCollection deviceCollection = null;

		#endregion
		#region Local methods
		///<summary>
		///<para><b>NOT YET DEPRECATED - BUT WILL BE</b></para>
		///
		///Retrieve the drive letter of the root temp dir
		///</summary>
		/// 
		/// <param name="deviceName">A root-path to a volume, e.g. "c:"</param>
		/// <param name="dirName">The part of the string after the device name</param>
		private static void GetTempDeviceAndDirectory(out string deviceName, out string dirName)
		{
			// Example input:   C:\Documents and Settings\User\Local Settings\Temp\
			// Example output: "C:"
			// Example input:   \Documents and Settings\User\Local Settings\Temp
			// Example output: ""
			// In all cases: no trailing slash

			// Get tempdir, remove any trailing slash
			string tempPath = System.IO.Path.GetTempPath();
			// One trailing backslash is stripped so the directory part has none, e.g. "C:\Temp\"
			// becomes "C:\Temp".
			if (tempPath.EndsWith("\\"))
				tempPath = tempPath.Substring(0, tempPath.Length - 1);

			// The path splits at the first colon: "C:\Temp" gives device "C:" and directory
			// "\Temp".
			int pos = tempPath.IndexOf(":");

			//Ensure local devive path
			if (pos < 0)
			{
				// With no colon, the device name is empty and the whole path is the directory.
				deviceName = "";
				dirName = tempPath;
				return;
			}

			//Save result
			deviceName = tempPath.Substring(0, pos + 1);
			dirName = tempPath.Substring(pos + 1);
		}
		#endregion // Local Methods

		#region Constructor and dtor
		///<summary>
		/// Constructor
		///</summary>
		///
		public DiskMedia()
		{
		}

		#endregion // Constructor and dtor

		#region IStorageMedia interface implementation

		///<summary>
		/// Gets the device with the specified name
		///</summary>
		/// 
		/// <param name="name">The name of the device to find</param>
		/// 
		/// <returns>The found node, or null if none was found</returns>
		/// 
		public IStorageDevice GetDevice(string name)
		{
			return Devices[name];
		}

		///<summary>
		/// Creates a storage device with the specified name
		///</summary>
		/// 
		/// <param name="name">The name of the new device</param>
		/// <param name="deviceString">The device string of the new device</param>
		/// 
		/// <returns>The newly created device</returns>
		/// 
		public IStorageDevice CreateDevice(string name, string deviceString)
		{
			throw new NotSupportedException("CreateDevice is not implemented for the disk media");
		}

		///<summary>
		/// Removes the device with the specified name
		///</summary>
		/// 
		/// <param name="name">The name of the device to remove</param>
		/// 
		public void RemoveDevice(string name)
		{
			throw new NotSupportedException("RemoveDevice is not implemented for the disk media");
		}

		///<summary>
		/// Returns an object that allows enumeration of all devices in the media
		///</summary>
		/// 
		public IStorageDeviceCollection Devices
		{
			get
			{
				// The list is built once, on first access. Drives added later are not listed by
				// this instance.
				if (deviceCollection == null)
				{
					deviceCollection = new DeviceCollection();

					IStorageDevice dev;
					foreach (string drive in Environment.GetLogicalDrives())
					{
						// Instantiate the device
						try
						{
							// A drive whose device raises ArgumentOutOfRangeException is left out,
							// and the others still load.
							dev = new DiskDevice(drive, (IStorageMedia)this);

							// Add the device to the internal collection
							if (dev != null)
							{
								deviceCollection.Add(dev);
							}
						}
						catch (ArgumentOutOfRangeException)
						{
							// This specific device could not be opened - continue enumerating the rest
							continue;
						}
					}
				}
				
					// Return the enumerator
				return deviceCollection;
			}
		}

		/// <summary>
		/// The name of the media
		/// 
		/// The name can only be set once
		/// </summary>
		public string Name
		{
			get
			{
				return mediaName;
			}
			set
			{
				// Only the first non-null value sticks; setting null leaves the name settable.
				if (mediaName == null)
				{
					mediaName = value;
					return;
				}
				else
				{
					throw new InvalidOperationException("The media name can only be set once");
				}
			}
		}

		/// <summary>
		/// Returns the topfolder from the TEMP-dir, as reported by the System.IO.Path.GetTempPath()-method
		/// </summary>
		/// <remarks>The TempTopFolder is in no way guaranteed to be "C:\Docs.." etc... Can be ANY file system.</remarks>
		/// <remarks>Returns null if no valid temp. dir is located</remarks>
		public IStorageFolder TempTopFolder
		{
			get
			{
				string device, dir;
				GetTempDeviceAndDirectory(out device, out dir);
				
				// Find device
				IStorageDevice dev = Devices[device];
				// Null when the temp path has no drive part or the drive is not listed.
				if (dev == null)
					return null;

				// Find dir -- this will validate that this is in fact a folder
				IStorageNode folder = dev.GetNodeFromPath(dir);
				// The cast throws InvalidCastException if the path names a node that is not a
				// folder.
				return (IStorageFolder)folder;
			}
		}

		public virtual bool IsCapableOf(string capability)
		{
			// This reads the Capability attributes of DiskMedia itself, so a subclass reports
			// these values unless it overrides.
			return Capability.IsCapableOf(typeof(DiskMedia), capability);
		}

		#endregion // IStorageMedia interface implementation
	}
}
