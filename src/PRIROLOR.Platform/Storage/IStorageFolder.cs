using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;


namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// This interface provides a representation a node in a storage device. Secifically
	/// deriving from this are recordings, setups, ordinary files and annotations
	/// </summary>
	public interface IStorageFolder : IStorageNode
	{
		/// <summary>
		/// Each create method adds a new child of one StorageNodeType. The matching get method
		/// looks up an existing child by name.
		/// </summary>
		IStorageFolder CreateFolder(string name);
		IStorageRecording CreateRecording(string name);
		IStorageFile CreateFile(string name);
		IStorageSetup CreateSetup(string name);

		/// <summary>
		/// The getters mirror the create methods above: folder, recording, file and setup.
		/// </summary>
		IStorageFolder GetFolder(string name);
		IStorageRecording GetRecording(string name);
		IStorageFile GetFile(string name);
		IStorageSetup GetSetup(string name);

		bool HasChildren {get;}

		/// <summary>
		/// Returns a collection of all child nodes in the folder
		/// </summary>
		IStorageNodeCollection Nodes {get;}

		/// <summary>
		/// Open, load and parse an annotation group
		/// </summary>
		/// <param name="groupName"></param>
		/// <returns></returns>
		IStorageAnnotationGroup GetAnnotationGroup(string groupName);
	}
}
