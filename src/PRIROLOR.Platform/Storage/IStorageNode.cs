using System;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// One added value that the Data Storage API implemented in Platform provides pr. default
	/// is that a change operation on a node, e.g modify, will result in a change
	/// notification event being sent. For example, if a signal is added to a recording
	/// multiple parts of the system can be notified of the change. The StorageExplorerNodeTree
	/// uses this to keep the explorer updated as the data is changed.
	/// </summary>
	[Capability("Delete", false)]
	[Capability("Rename", false)]
	[Capability("Modify", false)]
	[Capability("Move", false)]
	[Capability("Copy", false)]
	public interface IStorageNode : PRIROLOR.Platform.Utility.ICapability, IDisposable
	{
		/// <summary>
		/// Returns a handle limited to the requested access. Release it with
		/// IStorageOpenNode.Close.
		/// </summary>
		IStorageOpenNode Open(FileAccess access);

		/// <summary>
		/// The recursive flag decides whether a folder's children are deleted along with it.
		/// </summary>
		void Delete(bool recursive);
		void MoveTo(IStorageFolder destFolder, string newName);
		void MoveTo(IStorageFolder destFolder);
		void CopyTo(IStorageFolder destFolder, string newName);
		void CopyTo(IStorageFolder destFolder);
		void Rename(string newName);

		IStorageFolder ParentFolder {get;}
		IStorageNodeCollection ParentNodeCollection {get; set;}
		IStorageDevice Device {get;}
		StorageNodeType Type {get;}
		string Name {get;}
		string FullPath {get;}

		/// <summary>
		/// The UTC and local properties are two views of the same creation and last-write times.
		/// </summary>
		DateTime CreationTimeUtc {get; set;}
		DateTime LastWriteTimeUtc {get; set;}

		DateTime CreationTime {get; set;}
		DateTime LastWriteTime {get; set;}

		void Touch();

		long Size {get;}

		// BeginDiskAccess/EndDiskAccess should be used if this node goes through multiple open/close
		// cycles. A timer is stared to count down to zero before actual dismount of the media
		// Note that wasModified should be checked against what it would do for this node definition!!
		string BeginDiskAccess(FileAccess access);
		/// <summary>
		/// Pairs with BeginDiskAccess above. Pass the wasModified value that fits this node type.
		/// </summary>
		void EndDiskAccess(bool wasModified);

		void Refresh();
	}
}
