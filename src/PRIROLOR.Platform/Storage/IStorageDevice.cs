/*
Any application deriving from the Data Storage API implements this interface to
connect to the devices available on a given media.
*/
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Device for Data Storage API. Provides standard control of storage units. 
	/// Methods in this interface is either implemented by the IStorageMedia
	/// implementation, for example formatting a device, or methods of navigating in
	/// the filesystem of the storage units.
	/// </summary>
	[Capability("Removable", false)]
	[Capability("AuthString", false)]
	public interface IStorageDevice : PRIROLOR.Platform.Utility.ICapability
	{
		/// <summary>
		/// Opens the device, i.e. make it accessible for I/O and
		/// mounts the file system
		/// </summary>
		/// <param name="doPrompt"></param>
		/// <param name="authString"></param>
		void Open(bool doPrompt, string authString);
		/// <summary>
		/// Close the storage unit, make it not available for disk I/O for other applications.
		/// </summary>
		void Close();
		/// <summary>
		/// Get a node from this device by absolute device path
		/// </summary>
		/// <param name="nodePath"></param>
		/// <returns></returns>
		IStorageNode GetNodeFromPath(string nodePath);

		/// <summary>
		/// The entry folder for navigating this device's file system.
		/// </summary>
		IStorageFolder TopFolder {get;}

		/// <summary>
		/// The media type this device belongs to. IStorageMedia creates and removes devices by
		/// name.
		/// </summary>
		IStorageMedia Media {get;}
		string Name {get;}

		string DevicePath {get;}

		// Memory stats. No notification of device change if value changes
		long AvailableSpace {get;}
		/// <summary>
		/// Like AvailableSpace, this is read on demand. A change sends no notification, so read it
		/// again when a current value is needed.
		/// </summary>
		long TotalSpace {get;}

		/// <summary>
		/// IsReadOnly is separate from IsReady and IsAvailable, which describe inserted media and
		/// open state.
		/// </summary>
		bool IsReadOnly {get;} 
		// IsReady is true when media is inserted OK
		bool IsReady {get;}

		/// <summary>
		/// Returns true if the device is open (dismounted) and available for disk access
		/// </summary>
		bool IsAvailable {get;}

	}
}
