using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// A plain file node of a storage folder (see IStorageFolder.CreateFile/GetFile).
	/// </summary>
	public interface IStorageFile : IStorageNode
	{
	}
}
