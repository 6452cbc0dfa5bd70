using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// Folder node on a disk device. Child nodes are read from disk only on first access to Nodes.
	/// Annotation groups are cached per name and saved when the folder is disposed.
	/// </summary>
	public class DiskFolder : DiskDirectoryNode, IStorageFolder
	{
		/// <summary>
		/// Stays null until Nodes is first read. Refresh and AddExistingNode test it so they do not
		/// force a full directory load.
		/// </summary>
		private IStorageNodeCollection nodes;
		
		public override IStorageOpenNode Open(FileAccess access)
		{
			throw new NotImplementedException("DIskFolder.Open is not implemented (nor needed)"); 		
		}
		
		/// <summary>
		/// Validate a folder or recording name
		/// </summary>
		/// <param name="name">The name to validate</param>
		/// <exception cref="ArgumentException">If name is empty, is '..' or contains a slash, back slash or colon</exception>
		private void ValidateName(string name)
		{
			// Callers trim the name first, so a name of only spaces arrives here empty and is
			// rejected.
			if(name.Length == 0 || name.IndexOf("\\") >= 0 || name.IndexOf("/") >= 0 || name.IndexOf(":") >= 0 || name == "..")
				throw new ArgumentException("A folder or recording name must not be empty, be '..' or contain a slash, backslash or colon", name);
		}

        /// <summary>
        /// One DiskAnnotationGroup per group name. The key is case-sensitive, unlike the node
        /// collection. Every entry is saved in Dispose.
        /// </summary>
        Hashtable diskAnnotationGroupCollection = new Hashtable();
        /// <summary>
        /// -1 means not yet known, for a folder created by name only. 0 and 1 come from a directory
        /// scan. The value is handed unchanged to each annotation group.
        /// </summary>
        int hasIAnnotations = -1; 
        int hasEAnnotations = -1;
		
		public DiskFolder(IStorageDevice device, IStorageFolder parentFolder, 
			string fileName, DateTime creationTimeUtc, DateTime lastWriteTimeUtc, int hasIAnnotations, int hasEAnnotations) :
			base(device, parentFolder, fileName, StorageNodeType.Folder, creationTimeUtc, lastWriteTimeUtc)			
		{
            this.hasEAnnotations = hasEAnnotations;
            this.hasIAnnotations = hasIAnnotations;
		}

		protected override void Dispose(bool disposing)
		{
			// Saving happens only for a managed dispose of a folder that has not been deleted.
			// base.Dispose sits in finally, so it still runs if saving a group throws.
			if(disposed == false){
				try
				{
					lock(this){
						if (disposing && !isDeleted)
						{
                            // dispose all annotation groups
                            foreach (DictionaryEntry groups in diskAnnotationGroupCollection)
                            {
                                // Save Annotation Groups if annotations exist in the original file
                                if (((DiskAnnotationGroup)groups.Value).IsAnnotationsGroups)
                                {
                                    ((DiskAnnotationGroup)groups.Value).SaveAnnotationsGroups(true);
                                }   
                                // Otherwise always save them in EAnnotations
                                else
                                {
                                    ((DiskAnnotationGroup)groups.Value).SaveAnnotations(true);
                                }
                            }
                        }
                    }
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		/// Return the information about the specified folder
		/// </summary>
		/// <param name="path">Full path of the folder</param>
		/// <param name="isUTCVolume">True if path for a UTC volume, false otherwise.
		/// Only required if the Node file for the directory is not present</param>
		/// <param name="creationTimeUtc">[out] The creation time of the folder</param>
		/// <param name="lastWriteTimeUtc">[out] The last write time (modified) of the folder</param>
		/// <param name="recordingFolder">[out] True if the folder is a recording folder</param>
        /// <param name="hasIAnnotations">[out] True if the folder has internal annotations</param>
        /// <param name="hasEAnnotations">[out] True if the folder has external annotations</param>
		/// <returns>true</returns>
        private bool GetFolderInfo(string path, bool isUTCVolume, out DateTime creationTimeUtc,
            out DateTime lastWriteTimeUtc, out bool recordingFolder, out bool hasIAnnotations, out bool hasEAnnotations)
		{
			// These defaults are what the caller gets when the directory cannot be listed or holds
			// none of the marker files.
			lastWriteTimeUtc = DateTime.MinValue;
			creationTimeUtc = DateTime.MinValue;
			recordingFolder = false;
            hasIAnnotations = false;
            hasEAnnotations = false;

            // On a UTC volume the times come from the directory itself, and the timestamp file is
            // ignored by the check further down.
            if (isUTCVolume)
			{
				// Use Directory derived DateTime which are native UTC so take precedence over
				// the 'Node' file which may have been copied or backed up from another volume
				// and have an incorrect datetime
				lastWriteTimeUtc = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.GetLastWriteTimeUtc(path);
				creationTimeUtc = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.GetCreationTimeUtc(path);
			}

			// Tidy up path name as FindFirstFile will not accept the full path as ../.. so ensure path is valid
		    path = System.IO.Path.GetFullPath(path);
		    
		    // Create structure for return results of find file
		    PRIROLOR.Platform.Utility.Win32.File.WIN32_FIND_DATA	findFileData = new PRIROLOR.Platform.Utility.Win32.File.WIN32_FIND_DATA();
		    
			// The pattern matches every entry, including "." and "..". Only exact name matches
			// below have any effect.
			System.IntPtr FindHandle = PRIROLOR.Platform.Utility.Win32.File.FindFirstFile(path + @"\*.*", ref findFileData);

			// do-while because FindFirstFile has already filled in the first entry. An invalid
			// handle returns before FindClose, so there is nothing to close.
			do 
			{
				// If the find has failed then return
				if (FindHandle == PRIROLOR.Platform.Utility.Win32.General.INVALID_HANDLE_VALUE)
				{
					return true;
				}
				
				// Have some filenames so process them
				string fileName = findFileData.cFileName;
				
				// If the filename is the timestamp one and isUTCVolume is false then note
				// the timestamp.  If true then the timestamp is not relevant
				if (fileName.CompareTo(DiskFolder.timestampFilename) == 0 && isUTCVolume == false)
				{
					// A zero write time would convert to the file-time epoch. The creation time is
					// used for both values instead.
					if ((long)findFileData.ftLastWriteTime == 0) // Vista: left empty as directory already exists
					{
						lastWriteTimeUtc = System.DateTime.FromFileTimeUtc((long)findFileData.ftCreationTime);
						creationTimeUtc = lastWriteTimeUtc;
					}
					else
					{
						lastWriteTimeUtc = System.DateTime.FromFileTimeUtc((long)findFileData.ftLastWriteTime);
						creationTimeUtc = System.DateTime.FromFileTimeUtc((long)findFileData.ftCreationTime);
					}
				}
				
				// Note if a recording folder was found
				if (fileName.CompareTo("Recording.recdesc") == 0)
				{
					recordingFolder = true;
				}
				// Note if there are external annotations 
				else if (fileName.CompareTo("EAnnotations.xml") == 0)
				{
					hasEAnnotations = true;
				}
                // Note if there are internal annotations 
                else if (fileName.CompareTo("IAnnotations.xml") == 0)
                {
                    hasIAnnotations = true;
                }
            }
			while(PRIROLOR.Platform.Utility.Win32.File.FindNextFile(FindHandle, ref findFileData) != 0);

			PRIROLOR.Platform.Utility.Win32.File.FindClose(FindHandle);
		
			return true;
		}

		/// <summary>
		/// Determine if the specified file is using the the file loader to find the type of the file as
		/// using returning the Recording Description file and not a file system node is preferable
		/// </summary>
		/// <param name="fileName">Name of node to instantiate</param>
		/// <param name="nodeType">Auto detect the type of node from the name</param>
		/// <returns>StorageNodeType of fileName</returns>
		private StorageNodeType GetNodeTypeFromFile(string fileName, StorageNodeType nodeType)
		{
			// Determine the full path of the file
			string path = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, fileName);

			// If its a folder or directory then determine if it is a recording
			if (nodeType == StorageNodeType.Folder)
			{
				// A folder counts as a recording only if it directly contains Recording.recdesc.
				if (PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.Exists(Path.Combine(path, "Recording.recdesc")))
				{
					return StorageNodeType.Recording;
				}
				
				return StorageNodeType.Folder;
			}
			
			// If it is a file then determine if a timestamp or a setup file
			if (nodeType == StorageNodeType.File)
			{
				// The timestamp file and Annotations.xml return Unknown, which makes
				// InstantiateNodeFromFileName return null. They never appear as child nodes.
				if (fileName == DiskFolder.timestampFilename)
				{
					return StorageNodeType.Unknown;
				}
				
				if(Path.GetFileName(path) == "Annotations.xml")
				{
					return StorageNodeType.Unknown;
				}
				
				// If the file has a .setup extension then it is a setup
				if (fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".setup"))
				{
					// The extension test is case-insensitive: "Run.SETUP" becomes a Setup node.
					return StorageNodeType.Setup;
				}

				return StorageNodeType.File;
			}
						
			// Any other requested type, including Setup and Recording, yields Unknown and so no
			// node.
			return StorageNodeType.Unknown;
		}
		
		 /// <summary>
        ///  Create a new node with the specified parent and name.
		/// </summary>
		/// <param name="fileName">Node name to instantiate</param>
		internal IStorageNode InstantiateNodeFromFileName(string fileName, StorageNodeType node)
		{
			// An empty name produces no node, and callers must accept null.
			if (fileName == "")
			{
				return null;
			}
			
			StorageNodeType nodeType = GetNodeTypeFromFile(fileName, node);

			switch (nodeType)
			{
				// file
				case StorageNodeType.File:
					return new DiskFile(this, fileName);
				// folder
				case StorageNodeType.Folder:
					// Times are MinValue and the annotation flags are -1 because this path does
					// not scan the folder.
					return new DiskFolder(Device, this, fileName, DateTime.MinValue, DateTime.MinValue, -1, -1);
				// recording
				case StorageNodeType.Recording:
					return new DiskRecording(this, fileName, DateTime.MinValue, DateTime.MinValue);
				// Setup
				case StorageNodeType.Setup:
					return new DiskSetup(this, fileName);
			}
						
			return null;
		}
		
		private IStorageNode AddExistingNode(IStorageNodeCollection nodeCollection, string fileName, StorageNodeType nodeType)
		{
			// An existing entry with the same name is returned as is. The collection lookup
			// ignores case, so "Data" and "data" share one node.
			IStorageNode node = nodeCollection[fileName];

			if (node != null)
			{
				return node;
			}

			node = InstantiateNodeFromFileName(fileName, nodeType);
			
			// Names classified as Unknown are not added, and null is returned to the caller.
			if (node != null)
			{
				nodeCollection.Add(node);
			}

			return node;
		}
		
		/// <summary>
        ///  Instantiate a new node with the specified parent and name.
		/// </summary>
		/// <param name="fileName">Node name to instantiate</param>
		internal IStorageNode AddExistingNode(string fileName, StorageNodeType nodeType)
		{
			// If the children are not loaded yet, nothing is instantiated here. Reading Nodes
			// loads the whole directory, which already includes the new entry on disk, and then
			// looks it up.
			if(nodes != null)
			{
				return AddExistingNode(nodes, fileName, nodeType);
			}
			
			return this.Nodes[fileName];
		}

		/// <summary>
		/// Determine if the specified file is using the the file loader to find the type of the file as
		/// using returning the Recording Description file, Setup file and not a file system node is
		/// preferable and filter out unsupported types
		/// </summary>
		/// <param name="fileName">Name of node to instantiate</param>
		/// <param name="hasIAnnotations">[out] True if folder has internal annotations</param>
        /// <param name="hasEAnnotations">[out] True if folder has external annotations</param>
		/// <param name="creationTimeUtc">[out] The creation time of the folder. Is set to DateTime.MinValue if the file is not
		/// located on a UTC compliant volume </param>
		/// <param name="lastWriteTimeUtc">[out] The last write time (modified) of the folder. Is set to DateTime.MinValue if the file is not
		/// located on a UTC compliant volume</param>
		/// <param name="isUTCVolume"><c>true</c>If the file is located on a UTC timestamp compliant volume</param>
		/// <returns>StorageNodeType of fileName</returns>
		private StorageNodeType GetNodeTypeFromFile(string fileName, string path,
			StorageNodeType nodeType, out DateTime creationTimeUtc, out DateTime lastWriteTimeUtc,
            bool isUTCVolume, out bool hasIAnnotations, out bool hasEAnnotations)
		{			
			// Unlike the name-only overload, a folder is scanned once with GetFolderInfo to get
			// its type, times and annotation flags together.
			bool recording = false;
			creationTimeUtc = DateTime.MinValue;
			lastWriteTimeUtc = DateTime.MinValue;
            hasEAnnotations = false;
            hasIAnnotations = false;

			// If its a folder or directory then determine if it is a recording
			if (nodeType == StorageNodeType.Folder)
			{
				// Determine if folder is a recording and its creationTime and lastWriteTimeUtc
				if(GetFolderInfo(path, isUTCVolume, out creationTimeUtc, out lastWriteTimeUtc, out recording,
                    out hasIAnnotations, out hasEAnnotations) == false)
				{
					return StorageNodeType.Unknown;
				}

				if (recording == true)
				{
					return StorageNodeType.Recording;
				}

				return StorageNodeType.Folder;
			}

			// If it is a file then determine if a timestamp or a setup file
			if (nodeType == StorageNodeType.File)
			{
				if (fileName == timestampFilename)
				{
					return StorageNodeType.Unknown;
				}

				// This compares the bare name. The other overload compares the last segment of the
				// combined path.
				if(fileName == "Annotations.xml")
				{
					return StorageNodeType.Unknown;
				}

				// If the file has a .setup extension then it is a setup
				if (fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".setup"))
				{
					return StorageNodeType.Setup;
				}

				return StorageNodeType.File;
			}
						
			// Already Setup node as Disk Setup requires the setup file to exist 
			// so no need to check explicitly
			if(nodeType == StorageNodeType.Setup)
			{
				// Setup and Recording are passed through without touching the disk.
				return nodeType;
			}
			
			if(nodeType == StorageNodeType.Recording)
			{
				return nodeType;
			}
						
			return StorageNodeType.Unknown;
		}

		/// <summary>
        ///  Create a new node with the specified parent and name.
		/// </summary>
		/// <param name="fileName">Node name to instantiate</param>
		/// <param name="path">[Optional] The full path and filename. If not provided then the path
		/// is constructed from the passed name and parent folder</param>
		/// <param name="NodeType">[Optional] The node type or StorageNodeType.Unknown to determine automatically</param>
		/// <param name="isUTCVolume">True if the node is a UTC timestamp compliant volume</param>
		/// <remarks>path is provided for optimisation only, and is not validated</remarks>
		internal IStorageNode InstantiateNodeFromFileName(string fileName, string path,
			StorageNodeType NodeType, bool isUTCVolume)
		{
			if (fileName == "")
			{
				return null;
			}
			
			// Use fast method to get the type of the node
			DateTime creationTimeUtc;
			DateTime lastWriteTimeUtc;
            bool hasIAnnotations;
            bool hasEAnnotations;

            StorageNodeType nodeType = GetNodeTypeFromFile(fileName, path, NodeType, out creationTimeUtc, out lastWriteTimeUtc,
                isUTCVolume, out hasIAnnotations, out hasEAnnotations);

			switch (nodeType)
			{
				// file
				case StorageNodeType.File:
					return new DiskFile(this, fileName);
				// folder
				case StorageNodeType.Folder:
					// The scan results become known values 1 or 0, replacing the -1 "unknown" used
					// for folders created by name.
					return new DiskFolder(Device, this, fileName, creationTimeUtc, lastWriteTimeUtc,
                        (hasIAnnotations == true) ? 1 : 0, (hasEAnnotations == true) ? 1 : 0);
				// recording
				case StorageNodeType.Recording:
					// Recordings keep the scanned times but do not receive the annotation flags.
					return new DiskRecording(this, fileName, creationTimeUtc, lastWriteTimeUtc);
				// Setup
				case StorageNodeType.Setup:
					return new DiskSetup(this, fileName);
			}

			return null;
		}

		private IStorageNode AddExistingNode(IStorageNodeCollection nodeCollection, string fileName,
			string path, StorageNodeType nodeType, bool isUTCVolume)
		{
			IStorageNode node = nodeCollection[fileName];

			if (node != null)
			{
				return node;
			}

			node = InstantiateNodeFromFileName(fileName, path, nodeType, isUTCVolume);

			if (node != null)
			{
				nodeCollection.Add(node);
			}

			return node;
		}

		/// <summary>
        ///  Instantiate a new node with the specified parent and name.
		/// </summary>
		/// <param name="fileName">Node name to instantiate</param>
		/// <param name="path">[Optional] The full path and filename. If not provided then the path
		/// is constructed from the passed name and parent folder</param>
		/// <param name="nodeType">[Optional] The node type or StorageNodeType.Unknown to determine automatically</param>
		/// <remarks>path is provided for optimisation only, and is not validated</remarks>
		internal IStorageNode AddExistingNode(string fileName, string path, StorageNodeType nodeType)
		{
			if(nodes != null)
			{
				// The UTC-volume check runs on every call and is made on the given path.
				return AddExistingNode(nodes,fileName, path, nodeType,	
					PRIROLOR.Platform.Utility.Win32.Volume.IsUTCVolume(path));
			}
			return this.Nodes[fileName];
		}

		public override void Refresh()
		{
			// An unloaded folder has nothing to refresh. The next read of Nodes loads fresh
			// contents.
			if(this.nodes == null)
				return;

			// Refresh all items
			IStorageNodeCollection nodes = this.Nodes;
			// Each existing child is refreshed first. LoadNodeCollection then adds entries that
			// are new on disk, and existing entries are kept because AddExistingNode returns them
			// unchanged.
			int m_Count = nodes.Count;
			for(int i = 0; i <m_Count; i++)
			{
				IStorageNode entry = nodes[i];

				switch (entry.Type)
				{
					case StorageNodeType.File:
						((DiskFile)entry).Refresh();
						break;
				
					case StorageNodeType.Folder:
						((DiskFolder)entry).Refresh();
						break;
				
					case StorageNodeType.Recording:
						((DiskRecording)entry).Refresh();
						break;
				
					case StorageNodeType.Setup:
						((DiskSetup)entry).Refresh();
						break;
				
					default:
						throw new System.InvalidOperationException("ResetFullPath: Unknown node type: " + entry.Type);
				}
			}
								
			// Reload the node collection
			LoadNodeCollection(nodes);
		}
		
		/// <summary>
		/// Base class overridden method
		/// </summary>
		/// <param name="name">Folder name to create</param>
		/// <returns>A new folder with the specified name</returns>
		public IStorageFolder CreateFolder(string name)
		{			
			// Reading Nodes first forces the load, so the duplicate check below sees what is
			// already on disk.
			IStorageNodeCollection nodes = this.Nodes;

			// Trim the name of whitespace and validate
			name = name.Trim();
			ValidateName(name);
			
			// Combine the directory path
			string path = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// If the node already exists then do nothing
			if (this.Nodes[name] != null)
			{
				// The check ignores case because the collection keys are lower-cased. A duplicate
				// throws rather than returning the existing folder.
				throw new ArgumentOutOfRangeException("CreateFolder: The folder '" + name + "' already exists");
			}

			// Create the folder
			PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.CreateDirectory(path);

			// Add the folder
			IStorageNode node = AddExistingNode(nodes, name, StorageNodeType.Folder);
			
			// Set the last write time to the current timestamp and mark the
			// parent folder as having changed
			DateTime timestampUtc = PRIROLOR.Platform.Utility.Win32.Time.GetSystemDateTime();
			// The new node and this parent folder receive the same timestamp.
			node.CreationTimeUtc = timestampUtc;
			LastWriteTimeUtc = timestampUtc;

			return (IStorageFolder)node;
		}
		
		/// <summary>
		/// Base class overriden method
		/// </summary>
		/// <param name="name">Recording name to create</param>
		/// <returns>A Current recording object which is closed</returns>
		public IStorageRecording CreateRecording(string name)
		{
			IStorageNodeCollection nodes = this.Nodes;

			// Trim the name of whitespace and validate
			name = name.Trim();
			ValidateName(name);

			// Combine the directory path
			string path = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// If the node already exists then do nothing
			if (PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.Exists(path))
			{
				throw new ArgumentOutOfRangeException("CreateRecording: The recording '" + name + "' already exists");
			}

			// Create the folder
			PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.CreateDirectory(path);

			// Also create a file which does not exist - we need that entry to be able to store the recording description
			// If the file exists already it is overwritten, otherwise it will be created
			// The disk recording must use this file name, while the DiskRecordingDescription must not know anything about disk!
			string excludeFromFoldersFullPath = Path.Combine(path, "Recording.recdesc");
			{
				// The empty Recording.recdesc file is what makes the new directory classify as a
				// Recording when it is added below.
				FileStream fs = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.Create(excludeFromFoldersFullPath);
				fs.Close();
			}
			
			// Add the recording
			IStorageNode node = AddExistingNode(nodes, name, StorageNodeType.Folder);
			
			// Set the last write time to the current timestamp and mark the
			// parent folder as having changed
			DateTime timestampUtc = PRIROLOR.Platform.Utility.Win32.Time.GetSystemDateTime();
			node.CreationTimeUtc = timestampUtc;
			LastWriteTimeUtc = timestampUtc;

			// The node was requested as Folder, but the name-only classifier finds
			// Recording.recdesc and builds a DiskRecording, so this cast holds.
			return (IStorageRecording)node;
		}

		/// <summary>
		/// Base class overriden method
		/// </summary>
		/// <param name="name">File name to create</param>
		/// <returns>A new file with the specified name</returns>
		public IStorageFile CreateFile(string name)
		{
			IStorageNodeCollection nodes = this.Nodes;

			// Trim the name of whitespace and validate
			name = name.Trim();
			
			ValidateName(name);

			// Combine the directory path
			string path = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// If the node already exists then do nothing
			if (nodes[name] != null)
			{
				throw new ArgumentOutOfRangeException("CreateFile: The file '" + name + "' already exists");
			}

			// Create the file
			PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.Create(path).Close();

			// Add the file
			IStorageNode node = AddExistingNode(nodes, name, StorageNodeType.File);
			
			// Set the last write time to the current timestamp and mark the
			// parent folder as having changed
			DateTime timestampUtc = PRIROLOR.Platform.Utility.Win32.Time.GetSystemDateTime();
			node.CreationTimeUtc = timestampUtc;
			LastWriteTimeUtc = timestampUtc;

			// Names ending in .setup classify as Setup, not File. For such a name this cast to
			// IStorageFile depends on DiskSetup implementing it.
			return (IStorageFile)node;
		}

		/// <summary>
		/// Base class overriden method
		/// </summary>
		/// <param name="name">File name to create</param>
		/// <returns>A new file with the specified name</returns>
		public IStorageSetup CreateSetup(string name)
		{
			IStorageNodeCollection nodes = this.Nodes;

			// Trim the name of whitespace and validate
			name = name.Trim();

			// Setup files must have extension .setup
			if (!name.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".setup"))
			{
				// The extension check runs before ValidateName. A bare ".setup" passes both
				// checks.
				throw new ArgumentOutOfRangeException("CreateSetup: The setup name must include the .setup extension");
			}

			ValidateName(name);

			// Full path to file
			string setupFilePath = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, name);

			// If the node already exists then do nothing
			if (nodes[name] != null)
			{
				throw new ArgumentOutOfRangeException("CreateSetup: The setup '" + setupFilePath + "' already exists");
			}

			// Create the setup file
			PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File.Create(setupFilePath).Close();

			// Add the setup
			IStorageNode node = AddExistingNode(nodes, name, StorageNodeType.File);

			// Set the last write time to the current timestamp and mark the
			// parent folder as having changed
			DateTime timestampUtc = PRIROLOR.Platform.Utility.Win32.Time.GetSystemDateTime();
			node.CreationTimeUtc = timestampUtc;
			LastWriteTimeUtc = timestampUtc;

			// The node is added as File, but the .setup extension makes the classifier build a
			// DiskSetup, which this cast relies on.
			return (IStorageSetup)node;
		}

		/// <summary>
		/// Returns the specified folder or null - base class overriden method
		/// </summary>
		/// <param name="name">Folder name the caller requires</param>
		/// <returns>The folder corresponding to the name, or null if the folder's name does not exist</returns>
		public IStorageFolder GetFolder(string name)
		{
			// This returns null when the name exists as a different node type, for example a
			// recording.
			return (IStorageFolder)this.Nodes[StorageNodeType.Folder, name];
		}


		/// <summary>
		/// Returns the specified recording or null - base class overriden method
		/// </summary>
		/// <param name="name">Recording name the caller requires</param>
		/// <returns>The recording corresponding to the name, or null if the recording's name does not exist</returns>
		public IStorageRecording GetRecording(string name)
		{			
			return (IStorageRecording)this.Nodes[StorageNodeType.Recording, name];
		}

		/// <summary>
		/// Returns the specified file or null - base class overriden method
		/// </summary>
		/// <param name="name">File name the caller requires</param>
		/// <returns>The file correcsponding to the name, or null if the file's name does not exist</returns>
		public IStorageFile GetFile(string name)
		{
			return (IStorageFile)this.Nodes[StorageNodeType.File, name];
		}

		/// <summary>
		/// Returns the specified file name or null - base class overriden method
		/// (extensions are discarded)
		/// </summary>
		/// <param name="name">File name the caller requires, without extension</param>
		/// <returns>The file correcsponding to the name, or null if the file's name does not exist</returns>
		public IStorageFile GetFileIgnoreExtension(string name)
		{
			foreach (IStorageNode node in this.Nodes)
			{
				IStorageFile file = node as IStorageFile;
				// The base name is everything before the first dot, so "run.1.dat" matches "run".
				// The comparison is case-sensitive, and the first match in collection order wins.
				if(file != null && node.Name.Split('.')[0] == name)
				{
					return file;
				}
			}
			
			return null;
		}


		/// <summary>
		/// Returns the specified setup or null - base class overriden method
		/// </summary>
		/// <param name="name">Setup name the caller requires</param>
		/// <returns>The setup correcsponding to the name, or null if the recording's name does not exist</returns>
		public IStorageSetup GetSetup(string name)
		{
			return (IStorageSetup)this.Nodes[StorageNodeType.Setup, name];
		}

		/// <summary>
		/// Returns true if the folder has children - base class overriden method
		/// </summary>
		public bool HasChildren
		{
			get
			{
				// Reading this loads the folder's children if they are not loaded yet.
				return this.Nodes.Count > 0;
			}
		}


		/// <summary>
		/// Fills the specified node collection with the nodes in this directory - provides lazy loading of nodes
		/// </summary>
		/// <param name="nodeCollection">Collection to fill</param>
		private void LoadNodeCollection(IStorageNodeCollection nodeCollection)
		{
			// An UnauthorizedAccessException anywhere stops the listing and leaves the collection
			// holding whatever was added so far.
			try
			{
				// Retrieve the contents relative to this devices root directory
				string path = Path.Combine(((DiskDevice)Device).DevicePath + FullPath, "");

				// Determine if the volume is a UTC volume so that only volumes which require the
				// timestamp file factor this operation. This will prevent much file system overhead
				string[] Directories = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.GetDirectories(path);

				// Precache to make loop faster
				int itemCount = Directories.Length;
				
				// Default non local UTC volume
				bool isUTCVolumePrivate = false;
				
				// The volume is queried only when subfolders exist, because only folder
				// classification uses the flag.
				if (itemCount > 0 && PRIROLOR.Platform.Utility.Win32.Volume.IsUTCVolume(path))
				{
					// Is a UTC volume
					isUTCVolumePrivate = true;
				}
				    
				// Add the sub folders
				for (int i = 0; i < itemCount; i++)
				{
					string entry = Directories[i];

					try
					{
						string name = Path.GetFileName(entry);
						
						// If we find a folder generated by our recycler, delete it.
						if (name.Contains(".!"))
						{
							try 
							{
								// A read-only tree makes the delete throw
								// UnauthorizedAccessException. The retry clears the flags first,
								// and a second failure reaches the outer catch.
								PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.Delete(Path.GetFullPath(entry), true);
							}
							catch (UnauthorizedAccessException)
							{
								// We want to delete a read only folder: remove the ReadOnly flag recursively.
								DiskDirectoryNode.MakeDirectoryWriteable(entry);
	
								// and retry deletion
								PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.Delete(entry, true);
							}
						}
						else
						{
							AddExistingNode(nodeCollection, Path.GetFileName(entry), entry,
								StorageNodeType.Folder, isUTCVolumePrivate);
						}
					}
					catch(ArgumentOutOfRangeException)
					{
					}
				}

				// Get the files and add them
				string[] Files = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory.GetFiles(path);

				Boolean stringReplace = false;
				
				// String.Replace throws on an empty search string, so stripping is skipped when
				// DevicePath is empty.
				if (((DiskDevice)Device).DevicePath != "")
					stringReplace = true;

				// Precache to make loop faster
				itemCount = Files.Length;

				// Load these
				for (int i = 0; i < itemCount; i++)
				{
					string entry = Files[i];
					
					// Strip the device path so that the path is relative to the device
					if (stringReplace == true)
					{
						// Every occurrence of the device path in the string is removed, not only
						// the leading one.
						entry = entry.Replace(((DiskDevice)Device).DevicePath, "");
					}
					// Need to provide a filename and the full name
					AddExistingNode(nodeCollection, Path.GetFileName(entry), entry,
						StorageNodeType.File, isUTCVolumePrivate);
				}
			}
			catch (System.UnauthorizedAccessException)
			{
				// most of the times, this is not an error, but means the file/path
				// does not exist or we do not have access
			}
		}


		/// <summary>
		/// Returns the specified node collection (for lists, viewing etc)
		/// </summary>
		public IStorageNodeCollection Nodes
		{
			get
			{
				// The field is assigned before loading, so any access to Nodes during the load
				// sees the partial collection instead of starting a second load.
				if(nodes == null)
				{
					// Create an empty collection
					nodes = new NodeCollection(this);

					// Fill the node collection
					LoadNodeCollection(nodes);

					return nodes;
				}
				else
					return nodes;
			}
		}

        /// <summary>
        /// Get the named annotation group which is read and stored in the specified folder excluding the given filter
        /// </summary>
        /// <param name="groupName">The name of the group to get</param>
        /// <returns>An annotation object that can be used to read and write annotations.</returns>
        public IStorageAnnotationGroup GetAnnotationGroup(string groupName)
        {
            // Each group name maps to one cached instance for the lifetime of the folder.
            DiskAnnotationGroup diskAnnotationGroup = (DiskAnnotationGroup)diskAnnotationGroupCollection[groupName];

            if (diskAnnotationGroup == null)
            {
                diskAnnotationGroup = new DiskAnnotationGroup(this, groupName, 
                    hasIAnnotations, hasEAnnotations);

                diskAnnotationGroupCollection.Add(groupName, diskAnnotationGroup);
            }

            return diskAnnotationGroup;
        }

        /// <summary>
		/// This method iterates through the node collection and issues a Refreshes on the child nodes. This
		/// should be called if the parent folder has been renamed so that all paths are correct to the child
		/// nodes.
		/// </summary>
		internal override void ResetFullPath()
		{
			// Refresh the fullpath
			base.ResetFullPath();

			// Reset the fullpath for all items
			IStorageNodeCollection nodes = this.Nodes;
			// base.ResetFullPath runs first so the children rebuild their paths from the updated
			// parent path. Reading Nodes also loads the children if needed.
			int m_Count = nodes.Count;
			for(int i = 0; i <m_Count; i++)
			{
				IStorageNode entry = nodes[i];

				switch (entry.Type)
				{
					case StorageNodeType.File:
						((DiskFile)entry).ResetFullPath();
						break;
				
					case StorageNodeType.Folder:
						((DiskFolder)entry).ResetFullPath();
						break;
				
					case StorageNodeType.Recording:
						((DiskRecording)entry).ResetFullPath();
						break;
				
					case StorageNodeType.Setup:
						((DiskSetup)entry).ResetFullPath();
						break;
				
					default:
						throw new System.InvalidOperationException("ResetFullPath: Unknown node type: " + entry.Type);
				}
			}
		}
		
    }
}
