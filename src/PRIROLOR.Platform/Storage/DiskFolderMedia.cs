#region Using directives

using System;
using Microsoft.Win32;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;

#endregion

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// Implementation of a storage media to represent an existing folder
	/// that leverage the "normal" file system approach.
	///</summary>
	///
	[Capability("LocateDevices", false)]
	[Capability("CreateDevice", true)]
	[Capability("RemoveDevice", true)]
	public class DiskFolderMedia : IStorageMedia
	{

		#region Local variables

		///<summary>The name of the media</summary>
		private string mediaName = null;

		///<summary>Contains the IStorageDevice-objects, representing the logical volumes located 
		///         on this computer</summary>
		private DeviceCollection deviceCollection = new DeviceCollection();

		#endregion

		#region Constructor
		///<summary>
		/// Constructor
		///</summary>
		///
		public DiskFolderMedia()
		{
		}
		#endregion // Constructor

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
			// Validate the existence
			IStorageDevice existingDevice = Devices[name];
			// Device names are unique within this media; creating the same name again throws.
			if (existingDevice != null)
				throw new ArgumentOutOfRangeException("CreateDevice(" + name + "," + deviceString + "): device already exists");

			existingDevice = new DiskDevice(name, deviceString, (IStorageMedia)this);
			// The device is stored in the same call, so GetDevice finds it right away.
			deviceCollection.Add(existingDevice);

			return existingDevice;
		}

		///<summary>
		/// Removes the device with the specified name
		///</summary>
		/// 
		/// <param name="name">The name of the device to remove</param>
		/// 
		public void RemoveDevice(string name)
		{
			IStorageDevice existingDevice = Devices[name];

			// Removing an unknown name throws rather than being ignored.
			if (existingDevice != null)
				deviceCollection.Remove(existingDevice);
			else
				throw new ArgumentOutOfRangeException("RemoveDevice: Unknown device: " + name);
		}


		///<summary>
		/// Returns an object that allows enumeration of all devices in the media
		///</summary>
		/// 
		public IStorageDeviceCollection Devices
		{
			get
			{
					// Starts empty; only CreateDevice adds devices.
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
		/// <remarks>Not supported on this media.</remarks>
		public IStorageFolder TempTopFolder
		{
			get
			{
				// Unlike DiskMedia, this media never resolves a temp folder and always throws.
				throw new NotSupportedException("TempTopFolder is not supported on the DiskFolder media");
			}
		}

		public virtual bool IsCapableOf(string capability)
		{
			// This reads the attributes of DiskFolderMedia itself, so a subclass reports these
			// values unless it overrides.
			return Capability.IsCapableOf(typeof(DiskFolderMedia), capability);
		}

		#endregion // IStorageMedia interface implementation
	}
}
