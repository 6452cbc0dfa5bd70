using System;
using System.Collections;
using System.Globalization;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using Directory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// A class representing a folder on disk, 
	/// with methods to: create a sub-folder, recording, file, enum. sub-folders, 
	/// get annotation groups, etc...
	///</summary>
	public class DiskFolder : DiskDirectoryNode, IStorageFolder
	{
		#region Local variables

		///<summary>The hashtable containing all the AnnotationGroups for this folder</summary>
		private Hashtable diskAnnotationGroupCollection = new Hashtable();

		///<summary>The collection of nodes in the folder</summary>
		private IStorageNodeCollection nodes = null;

		/// <summary>
		/// Annotation flags passed on to each DiskAnnotationGroup. They are 1 or 0 when a directory
		/// scan reported whether annotations exist, and -1 when this was not determined, as for
		/// folders created through the single-name path.
		/// </summary>
		private int hasIAnnotations = -1;
		private int hasEAnnotations = -1;

		#endregion // Local variables

		#region Local methods

		///<summary>
		/// Checks if a folder or recording name is valid.
		///</summary>
		///
		///<param name="name">The name to validate</param>
		///
		private void ValidateName( string name )
		{
			// This runs after trimming, so a whitespace-only name counts as empty. Slashes, colon
			// and ".." are rejected because the name is combined straight onto this folder's path,
			// where they would resolve outside this folder.
			if (name.Length == 0 || name.IndexOf("\\") >= 0 || name.IndexOf("/") >= 0 || name.IndexOf(":") >= 0 || name == "..")
				throw new ArgumentException( "A folder or recording name must not be empty, be '..' or contain a slash, backslash or colon",name);
		}
		#endregion // Local methods

		#region Constructor
		///<summary>
		/// Constructor
		///</summary>
		///
		/// <param name="parentFolder">The parent folder</param>
		/// <param name="fileName">The file name</param>
		///
		/// <exception cref="System.IO.DirectoryNotFoundException">In case the specified directory cannot be found</exception>
		///
		public DiskFolder( IStorageDevice device, IStorageFolder parentFolder, string fileName, DateTime creationTimeUtc, DateTime lastWriteTimeUtc, int hasIAnnotations, int hasEAnnotations )
			: base( device, parentFolder, fileName, StorageNodeType.Folder, creationTimeUtc, lastWriteTimeUtc )
		{
			this.hasEAnnotations = hasEAnnotations;
			this.hasIAnnotations = hasIAnnotations;
		}
		#endregion // Constructor

		#region Inherited from DiskDirectoryNode
		///<summary>
		/// Disposes the AnnotationGroups and itself
		///</summary>
		///
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					// Saving happens under the folder's lock. It is skipped once the folder is
					// marked deleted.
					lock (this)
					{
						if (!isDeleted)
						{
							// Each group handed out by GetAnnotationGroup is saved here, at
							// disposal.
							foreach (DictionaryEntry diskAG in this.diskAnnotationGroupCollection)
							{
								((DiskAnnotationGroup)diskAG.Value).SaveAnnotations(true);
							}
						}
					}
				}
				finally
				{
					// This is in finally so the base disposal still runs when a save throws.
					base.Dispose(disposing);
				}
			}
		}

		///<summary>
		/// Find the type of node for a file name
		///</summary>
		///
		/// <param name="fileName">The file name to find the corresponding node type for</param>
		/// <param name="nodeType">The type of node that registered the file-change</param>
		///
		/// <returns>The StorageNodeType on this file</returns>
		///
		private StorageNodeType GetNodeTypeFromFile(string fileName, StorageNodeType nodeType)
		{
			// The absolute path is device path + folder path + name. It is used only for the
			// marker-file check below.
			string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, fileName);

			switch (nodeType)
			{
				case StorageNodeType.Folder:
					// A folder holding a Recording.recdesc marker file is reported as a recording.
					// CreateRecording relies on this.
					if (File.Exists(Path.Combine(path, "Recording.recdesc")))
						return StorageNodeType.Recording;
					else 
						return StorageNodeType.Folder;
				// The timestamp file and Annotations.xml never become nodes. A name ending in
				// .setup in any case, e.g. "Cfg.SETUP", becomes a setup.
				case StorageNodeType.File:
					if (fileName == timestampFilename) // Special handling for the Timestamp infrastructure, don't add the timestamp-file as a legal file
						return StorageNodeType.Unknown;
					else if (Path.GetFileName(path) == "Annotations.xml")
						return StorageNodeType.Unknown;
					else if (fileName.ToLower(CultureInfo.InvariantCulture).EndsWith(".setup"))
						return StorageNodeType.Setup;
					else
						return StorageNodeType.File;
			}

			// Any other requested type, including Setup and Recording, yields Unknown, so no node is
			// created.
			return StorageNodeType.Unknown;
		}

		///<summary>
		/// Converts file names to actual IStorageNode-objects, based on the file extension and / or the parameter specified
		///</summary>
		///
		/// <param name="fileName">The file name to create a node object for</param>
		/// <param name="nodeType">The type of node that registered the file-change</param>
		///
		/// <returns>An appropriate IStorageNode-instance, or null</returns>
		///
		internal IStorageNode InstantiateNodeFromFileName(string fileName, StorageNodeType node)
		{
			// An empty name yields no node. Callers treat null as nothing to add.
			if (fileName == "")
				return null;

			StorageNodeType nodeType = GetNodeTypeFromFile(fileName, node);

			switch (nodeType)
			{
				case StorageNodeType.File:
					return new DiskFile(this, fileName);
				case StorageNodeType.Folder:
					// Times are unknown on this path, so they are MinValue, and -1 leaves
					// annotation presence undetermined.
					return new DiskFolder(Device, this, fileName, DateTime.MinValue, DateTime.MinValue, -1, -1);
				case StorageNodeType.Recording:
					return new DiskRecording(this, fileName, DateTime.MinValue, DateTime.MinValue);
				case StorageNodeType.Setup:
					return new DiskSetup(this, fileName);
			}

			return null;
		}

		///<summary>
		/// Finds a node with the specified name in the node collection and adds it if it
		/// can be found in the folder
		///</summary>
		///
		/// <param name="nodeCollection">The node collection to search in</param>
		/// <param name="fileName">The node name to find</param>
		/// <param name="nodeType">The type of node that registered the file-change</param>
		///
		/// <returns>The newly added node, or an already existing node in the collection, or null</returns>
		///
		private IStorageNode AddExistingNode(IStorageNodeCollection nodeCollection, string fileName, StorageNodeType nodeType)
		{
			// Lookup is case-insensitive, so an already loaded node is returned as is and no
			// second instance is made for the same name.
			IStorageNode obj = nodeCollection[fileName];
			if (obj != null)
				return obj;

			obj = InstantiateNodeFromFileName(fileName, nodeType);

			// Names mapped to None (timestamp file, Annotations.xml, other types) are left out of
			// the collection.
			if (obj != null)
				nodeCollection.Add(obj);

			return obj;
		}

		///<summary>
		/// Finds a node with the specified name in the node collection (if already loaded) and adds it if it 
		/// can be found in the folder.
		/// If the node collection has not been loaded, the specified node name is just searched for
		/// in the folders corresponding folder on disk (determined by this folders path plus the specified node name)
		///</summary>
		///
		/// <param name="fileName">The node name to find</param>
		/// <param name="nodeType">The type of node that registered the file-change</param>
		///
		/// <returns>The newly added node, or an already existing node in the collection, or null</returns>
		///
		internal IStorageNode AddExistingNode(string fileName, StorageNodeType nodeType)
		{
			// If the children are not loaded yet, reading Nodes loads the whole folder from disk,
			// which already picks up this name if it exists. The indexer then returns it, or null.
			if (nodes != null)
				return AddExistingNode(nodes, fileName, nodeType);
			else
				return Nodes[fileName];
		}

		/// <summary>
		/// Return the information about the specified folder: its times (from the timestamp file,
		/// or from the directory itself on a UTC volume), whether it is a recording folder and
		/// whether it has internal or external annotations.
		/// </summary>
		/// <returns>true</returns>
		private bool GetFolderInfo(string path, bool isUTCVolume, out DateTime creationTimeUtc,
			out DateTime lastWriteTimeUtc, out bool recordingFolder, out bool hasIAnnotations, out bool hasEAnnotations)
		{
			lastWriteTimeUtc = DateTime.MinValue;
			creationTimeUtc = DateTime.MinValue;
			recordingFolder = false;
			hasIAnnotations = false;
			hasEAnnotations = false;

			if (isUTCVolume)
			{
				lastWriteTimeUtc = System.IO.Directory.GetLastWriteTimeUtc(path);
				creationTimeUtc = System.IO.Directory.GetCreationTimeUtc(path);
			}

			if (!System.IO.Directory.Exists(path))
				return true;

			foreach (string filePath in System.IO.Directory.GetFiles(path))
			{
				string fileName = Path.GetFileName(filePath);

				// On a UTC volume the timestamp file is not relevant
				if (fileName == timestampFilename && isUTCVolume == false)
				{
					lastWriteTimeUtc = System.IO.File.GetLastWriteTimeUtc(filePath);
					creationTimeUtc = System.IO.File.GetCreationTimeUtc(filePath);
				}

				if (fileName == "Recording.recdesc")
					recordingFolder = true;
				else if (fileName == "EAnnotations.xml")
					hasEAnnotations = true;
				else if (fileName == "IAnnotations.xml")
					hasIAnnotations = true;
			}
			return true;
		}

		/// <summary>
		/// This variant is used while scanning a directory. For folders it fills times and
		/// annotation flags from GetFolderInfo; otherwise the out values stay MinValue and false.
		/// </summary>
		private StorageNodeType GetNodeTypeFromFile(string fileName, string path, StorageNodeType nodeType, out DateTime creationTimeUtc, out DateTime lastWriteTimeUtc, bool isUTCVolume, out bool hasIAnnotations, out bool hasEAnnotations)
		{
			bool isRecording = false;
			creationTimeUtc = DateTime.MinValue;
			lastWriteTimeUtc = DateTime.MinValue;
			hasEAnnotations = false;
			hasIAnnotations = false;

			switch (nodeType)
			{
				case StorageNodeType.Folder:
					// A folder GetFolderInfo cannot read is skipped by returning Unknown.
					if (!GetFolderInfo(path, isUTCVolume, out creationTimeUtc, out lastWriteTimeUtc, out isRecording, out hasIAnnotations, out hasEAnnotations))
						return StorageNodeType.Unknown;

					if (isRecording)
						return StorageNodeType.Recording;
					else 
						return StorageNodeType.Folder;
	
				case StorageNodeType.File:
					if (fileName == timestampFilename) // Special handling for the Timestamp infrastructure, don't add the timestamp-file as a legal file
						return StorageNodeType.Unknown;
					else if (fileName == "Annotations.xml")
						return StorageNodeType.Unknown;
					else if (fileName.ToLower(CultureInfo.InvariantCulture).EndsWith(".setup"))
						return StorageNodeType.Setup;
					else
						return StorageNodeType.File;

				// Setup and Recording requests are taken as already classified.
				case StorageNodeType.Setup:
					return nodeType;
 
				case StorageNodeType.Recording:
					return nodeType;
			}

			return StorageNodeType.Unknown;
		}

		internal IStorageNode InstantiateNodeFromFileName(string fileName, string path, StorageNodeType NodeType, bool isUTCVolume)
		{
			if (fileName == "")
				return null;

			DateTime creationTimeUtc, lastWriteTimeUtc;
			bool hasIAnnotations, hasEAnnotations;

			StorageNodeType nodeType = GetNodeTypeFromFile(fileName, path, NodeType, out creationTimeUtc, out lastWriteTimeUtc, isUTCVolume, out hasIAnnotations, out hasEAnnotations);

			switch (nodeType)
			{
				case StorageNodeType.File:
					return new DiskFile(this, fileName);
				case StorageNodeType.Folder:
					// The bools are stored as 1 or 0, marking the annotation flags as determined.
					return new DiskFolder(Device, this, fileName, creationTimeUtc, lastWriteTimeUtc, 
										  (hasIAnnotations ? 1 : 0), (hasEAnnotations ? 1 : 0));
				case StorageNodeType.Recording:
					return new DiskRecording(this, fileName, creationTimeUtc, lastWriteTimeUtc);
				case StorageNodeType.Setup:
					return new DiskSetup(this, fileName);
			}

			return null;
		}

		private IStorageNode AddExistingNode(IStorageNodeCollection nodeCollection, string fileName, string path, StorageNodeType nodeType, bool isUTCVolume)
		{
			IStorageNode obj = nodeCollection[fileName];
			if (obj != null)
				return obj;

			obj = InstantiateNodeFromFileName(fileName, path, nodeType, isUTCVolume);

			if (obj != null)
				nodeCollection.Add(obj);

			return obj;
		}

		internal IStorageNode AddExistingNode(string fileName, string path, StorageNodeType nodeType)
		{
			// The volume's UTC setting is checked on every call, whereas LoadNodeCollection checks
			// it once per folder.
			if (nodes != null)
				return AddExistingNode(nodes, fileName, path, nodeType, Volume.IsUTCVolume(path));
			else
				return Nodes[fileName];
		}

		/// <summary>
		/// Nothing happens until the children have been loaded once. After that each child
		/// refreshes itself, then a rescan adds entries new on disk. Existing entries are kept
		/// because AddExistingNode returns them by name.
		/// </summary>
		public override void Refresh()
		{
			if (nodes == null)
				return;

			IStorageNodeCollection oldNodes = Nodes;
			int length = oldNodes.Count;

			for (int i = 0; i < length; i++)
			{
				IStorageNode nodeToRemove = oldNodes[i];
				// Call refresh on all nodes. It will check if the stored item names still exist and
				// if not remove them from the collection
				switch (nodeToRemove.Type)
				{
					case StorageNodeType.File:
						((DiskFile)nodeToRemove).Refresh();
						break;
					case StorageNodeType.Folder:
						((DiskFolder)nodeToRemove).Refresh();
						break;
					case StorageNodeType.Recording:
						((DiskRecording)nodeToRemove).Refresh();
						break;
					case StorageNodeType.Setup:
						((DiskSetup)nodeToRemove).Refresh();
						break;
					default:
						throw new InvalidOperationException("ResetFullPath: Unknown node type: " + nodeToRemove.Type);
				}
			}
			// Load all the new nodes
			LoadNodeCollection(nodes);
		}

		#endregion // Inherited from DiskDirectoryNode

		#region IStorageFolder methods

		///<summary>
		/// Creates the folder and returns a new instance for it
		///</summary>
		///
		/// <param name="name">The name of the folder to create</param>
		///
		/// <returns>The created folder</returns>
		///
		/// <exception cref="ArgumentOutOfRangeException">In case the folder already exists</exception>
		///
		public IStorageFolder CreateFolder(string name)
		{
			// Nodes is read first so the collection is loaded before the duplicate check and the
			// insert.
			IStorageNodeCollection nodes = Nodes;
			// " a " becomes "a" before validation and use.
			name = name.Trim();

			ValidateName(name);

			string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// The duplicate check runs against loaded nodes, case-insensitive and across all node
			// types, so a file "x" blocks a folder "X".
			if (nodes[name] != null)
				throw new ArgumentOutOfRangeException("CreateFolder: The folder '" + name + "' already exists");

			Directory.CreateDirectory(path);

			// The node is read back through AddExistingNode so it joins the collection like a
			// scanned one. Its creation time and this folder's last write time are then set to
			// now.
			IStorageNode folder = AddExistingNode(nodes, name, StorageNodeType.Folder);
			DateTime now = Time.GetSystemDateTime();
			folder.CreationTimeUtc = now;
			LastWriteTimeUtc = now;

			return (IStorageFolder)folder;
		}

		///<summary>
		/// Creates the recording and returns a new instance for it
		///</summary>
		///
		/// <param name="name">The name of the recording to create</param>
		///
		/// <returns>The created recording</returns>
		///
		/// <exception cref="ArgumentOutOfRangeException">In case the recording already exists</exception>
		///
		public IStorageRecording CreateRecording(string name)
		{
			IStorageNodeCollection nodes = Nodes;
			name = name.Trim();

			ValidateName(name);

			string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// Unlike CreateFolder, this checks the disk rather than the loaded collection.
			if (Directory.Exists(path))
				throw new ArgumentOutOfRangeException("CreateRecording: The recording '" + name + "' already exists");

			Directory.CreateDirectory(path);

			string recordingFileName = Path.Combine(path, "Recording.recdesc");
			// The marker must exist before AddExistingNode below, which classifies by it. Without
			// it the node would be a plain folder and the cast at the end would fail.
			File.Create(recordingFileName).Close();

			// Folder is the requested type here; the marker file turns it into a Recording.
			IStorageNode recording = AddExistingNode(nodes, name, StorageNodeType.Folder);
			DateTime now = Time.GetSystemDateTime();
			recording.CreationTimeUtc = now;
			LastWriteTimeUtc = now;

			return (IStorageRecording)recording;
		}


		///<summary>
		/// Creates the file and returns a new instance for it
		///</summary>
		///
		/// <param name="name">The name of the file to create</param>
		///
		/// <returns>The created file</returns>
		///
		/// <exception cref="ArgumentOutOfRangeException">In case the file already exists</exception>
		///
		public IStorageFile CreateFile(string name)
		{
			IStorageNodeCollection nodes = Nodes;
			name = name.Trim();
			ValidateName(name);

			string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			if (nodes[name] != null)
				throw new ArgumentOutOfRangeException("CreateFile: The file '" + name + "' already exists");

			File.Create(path).Close();

			IStorageNode file = AddExistingNode(nodes, name, StorageNodeType.File);
			DateTime now = Time.GetSystemDateTime();
			file.CreationTimeUtc = now;
			LastWriteTimeUtc = now;

			return (IStorageFile)file;
		}

		public IStorageSetup CreateSetup(string name)
		{
			IStorageNodeCollection nodes = Nodes;

			name = name.Trim();

			// The extension check ignores case: "a.SETUP" passes.
			if (!name.ToLower(CultureInfo.InvariantCulture).EndsWith(".setup"))
				throw new ArgumentOutOfRangeException("CreateSetup: The setup name must include the .setup extension");

			ValidateName(name);

			string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			if (nodes[name] != null)
				throw new ArgumentOutOfRangeException("CreateSetup: The setup '" + path + "' already exists");

			File.Create(path).Close();

			// The node is requested as File, but the .setup extension makes it a Setup, which the
			// cast below needs.
			IStorageNode setup = AddExistingNode(nodes, name, StorageNodeType.File);
			DateTime now = Time.GetSystemDateTime();
			setup.CreationTimeUtc = now;
			LastWriteTimeUtc = now;

			return (IStorageSetup)setup;
		}

		///<summary>
		/// Returns the specified folder
		///</summary>
		///
		/// <param name="name">The name of the folder to find</param>
		///
		/// <returns>The found folder, or null if it was not found</returns>
		///
		public IStorageFolder GetFolder(string name)
		{
			// Returns null also when the name exists with another type.
			return (IStorageFolder)Nodes[StorageNodeType.Folder, name];
		}

		///<summary>
		/// Returns the specified recording
		///</summary>
		///
		/// <param name="name">The name of the recording to find</param>
		///
		/// <returns>The found recording, or null if it was not found</returns>
		///
		public IStorageRecording GetRecording(string name)
		{
			return (IStorageRecording)Nodes[StorageNodeType.Recording, name];
		}

		///<summary>
		/// Returns the specified file
		///</summary>
		///
		/// <param name="name">The name of the file to find</param>
		///
		/// <returns>The found file, or null if it was not found</returns>
		///
		public IStorageFile GetFile(string name)
		{
			return (IStorageFile)Nodes[StorageNodeType.File, name];
		}

		public IStorageSetup GetSetup(string name)
		{
			return (IStorageSetup)Nodes[StorageNodeType.Setup, name];
		}

		///<summary>
		/// Indicates whether the folder has children or not
		///</summary>
		///
		public bool HasChildren
		{
			get
			{
				// Reading Nodes loads the folder on first use.
				return Nodes.Count > 0;
			}
		}

		///<summary>
		/// Loads the nodes in a folder
		///</summary>
		///
		/// <param name="nodeCollection">The collection to add the loaded nodes to</param>
		///
		private void LoadNodeCollection(IStorageNodeCollection nodeCollection)
		{
			// An UnauthorizedAccessException ends the scan silently. Entries added before it stay,
			// so the collection may be partial.
			try
			{
				int length;
				// Combining with "" leaves the base path unchanged.
				string path = System.IO.Path.Combine(((DiskDevice)Device).DevicePath + FullPath, "");
				
				string[] dirs = Directory.GetDirectories(path);
				length = dirs.Length;

				bool isUTCVolume = false;

				if (length > 0)// (Assumption) If no directories are found, all dirs are
							   // equal. Only if one dir is found, does it matter if the volume is an UTC volume
				{
					if (Volume.IsUTCVolume(path))
						isUTCVolume = true;
				}

				for (int i = 0; i < length; i++)
				{
					string name = dirs[i];
					// A folder entry that raises ArgumentOutOfRangeException is skipped; the
					// remaining entries still load.
					try
					{
						AddExistingNode(nodeCollection,
										System.IO.Path.GetFileName(name),
										name, StorageNodeType.Folder, isUTCVolume);
					}
					catch (ArgumentOutOfRangeException)
					{
						// Ignore exceptions
					}
				}
				

				// Instantiate all the files
				string[] files = Directory.GetFiles(path);

				bool isDevicePathEmpty = false;
				// When DevicePath is non-empty, it is removed from each file path before the path
				// is used.
				if (((DiskDevice)Device).DevicePath != "") 
					isDevicePathEmpty = true;

				length = files.Length;
				for (int i = 0; i < length; i++)
				{
					string name = files[i];

					if (isDevicePathEmpty)
						name = name.Replace(((DiskDevice)Device).DevicePath, "");

					AddExistingNode(nodeCollection,
									System.IO.Path.GetFileName(name),
									name, 
									StorageNodeType.File, isUTCVolume);
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Ignore exceptions
			}
		}

		///<summary>
		/// Returns an enumerator for all of the nodes inside the folder
		///</summary>
		///
		/// Only those nodes that have been pre-loaded inside this object
		/// can be returned in the enumerator.
		/// This is not equal to listing the directory inside the device, or simmilar
		/// operations. In other words it is a view into the actual folder, not a full representation...
		///
		public IStorageNodeCollection Nodes
		{
			get
			{
				// Children are loaded once, on first access. After that, disk changes appear only
				// through AddExistingNode or Refresh.
				if (nodes == null)
				{
					nodes = new NodeCollection(this);
					LoadNodeCollection(nodes);
					return nodes;
				}
				else
					return nodes;
			}
		}

		///<summary>
		/// Returns the annotation group with the specified name, creating it if needed
		///</summary>
		///
		public IStorageAnnotationGroup GetAnnotationGroup(string groupName)
		{
			DiskAnnotationGroup da;
			// Keys are compared exactly, so group names differing in case get separate groups.
			da = (DiskAnnotationGroup)diskAnnotationGroupCollection[groupName];
			// There is one instance per name per folder, kept until Dispose saves it.
			if (da == null)
			{
				// Create the object
				da = new DiskAnnotationGroup(this, groupName, hasIAnnotations, hasEAnnotations);
				// Insert it
				diskAnnotationGroupCollection.Add(groupName, da);
			}
		
			return da;
		}

		#endregion // IStorageFolder methods

		#region Overrides

		internal override void ResetFullPath()
		{
			// This folder's path is reset before its children's. Reading Nodes loads the children
			// if they are not loaded yet.
			base.ResetFullPath ();
			IStorageNodeCollection oldNodes = Nodes;
			int length = oldNodes.Count;

			for (int i = 0; i < length; i++)
			{
				IStorageNode node = oldNodes[i];
				// Reset path on all the nodes (This includes adding to the new annotation manager, if 
				// the AnnotationManager has changed at some point)
				switch (node.Type)
				{
					case StorageNodeType.File:
						((DiskFile)node).ResetFullPath();
						break;
					case StorageNodeType.Folder:
						((DiskFolder)node).ResetFullPath();
						break;
					case StorageNodeType.Recording:
						((DiskRecording)node).ResetFullPath();
						break;
					case StorageNodeType.Setup:
						((DiskSetup)node).ResetFullPath();
						break;
					default:
						throw new InvalidOperationException("ResetFullPath: Unknown node type: " + node.Type);
				}
			}
		}

		public override IStorageOpenNode Open(FileAccess access)
		{
			// Folders cannot be opened; callers work through the node methods.
			throw new NotImplementedException("DIskFolder.Open is not implemented (nor needed)");
		}

		#endregion // Overrides
	}
}
