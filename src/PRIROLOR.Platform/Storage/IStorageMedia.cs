/*
One instance of this class exist pr. storage media type, e.g CF card, USB, Diskette etc
*/
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageMedia.
	/// </summary>
	
	[Capability("LocateDevices", false)]
	[Capability("CreateDevice", false)]
	[Capability("RemoveDevice", false)]
	public interface IStorageMedia : PRIROLOR.Platform.Utility.ICapability
	{
		/// <summary>
		/// CreateDevice binds a new device name to a device path. GetDevice and RemoveDevice take
		/// that same name.
		/// </summary>
		IStorageDevice GetDevice(string name);
		IStorageDevice CreateDevice(string name, string devicePath);
		void RemoveDevice(string name);

		IStorageDeviceCollection Devices{get;}

		string Name{get; set;}
		IStorageFolder TempTopFolder {get;} // This is a folder that is not part of standard infrastructure, but a top folder meant for temporary storage.
	}
}
