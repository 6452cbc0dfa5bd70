using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Interface to be implemented on the "central" class of the component.
	/// That is, the class that holds all the other objects maintained by
	/// the component.
	/// </summary>
	public interface IStorageManager
	{
		IStorageMedia GetMedia(string name);
		/// <summary>
		/// Media are registered as a name plus a qualified type name, not as an instance. GetMedia
		/// and UnregisterMedia use the same name.
		/// </summary>
		void RegisterMedia(string name, string qualifiedTypeName);
		void UnregisterMedia(string name);

		IStorageMediaCollection Medias {get;}
	}
}
