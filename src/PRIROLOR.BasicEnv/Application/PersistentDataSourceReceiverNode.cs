/*
 * Models the source and receiver nodes of a function project as storage folders whose names end in
 * ".S" or ".R". Small settings (activation, location, temporary flag, annotation counters, a
 * receiver's source) are kept as named values in an internal annotation group, and the list of
 * attached annotation files in an external one. Setters change those values under the shared
 * persistent-data lock, save them unless the node is buffered, and some raise change events.
 * Deletion goes through the parent function's collection and uses a static marker to tell nested
 * deletions from the one the caller started. Two collection classes index sources and receivers by
 * list position and by case-insensitive name.
 */
using System;
using System.Globalization;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Shared base for sources and receivers; once Delete has run, storageFolder is null and most
	/// members call NodeDeleted, which throws.
	/// </summary>
	internal abstract class PersistentDataSourceReceiverNode : PersistentDataLockableObject, IDisposable, IPersistentDataSourceReceiverNode, IPersistentDataNodeAnnotationContainerSupport
	{
		internal const string SourceFolderExtension   = ".S";
		internal const string ReceiverFolderExtension = ".R";

		/// <summary>
		/// Bounds of the grid used to place new nodes; maxCol also serves as the modulus, so
		/// default columns are 0, 3, 6, 9 or 12.
		/// </summary>
		internal const int minRow =   5;
		internal const int maxRow =  13;
		internal const int minCol =   0;
		internal const int maxCol =  15;

		/// <summary>
		/// Built lazily by the Annotations getter from the external group, then kept in step by
		/// CreateAnnotationBegin and InternalDeleteAnnotation.
		/// </summary>
		private PersistentDataAnnotationCollection annotations = null;

		protected object userObject = null;
		private   bool disposed;
		protected bool isValid;
		/// <summary>
		/// While true, the property setters change values in memory only; setting Buffered back to
		/// false writes them.
		/// </summary>
		protected bool isBuffered;
		protected string nodeName;
		protected string nodePath;
		protected IStorageFolder storageFolder;
		protected IStorageAnnotationGroup internalAnnotationGroup;
		protected IStorageAnnotationGroup externalAnnotationGroup;

		protected PersistentDataDevice        device;
		protected PersistentDataFunctionProject parentProject;
		protected string                      parentFunctionName;

		/// <summary>
		/// Static and shared by every node: holds the node whose Delete started the current
		/// deletion, so nested deletions can skip the "directly deleted" events.
		/// </summary>
		internal static object topNodeDeleted = null;

		/// <summary>
		/// device must not be null, because the base call reads device.PersistentData before the
		/// body runs.
		/// </summary>
		internal PersistentDataSourceReceiverNode(PersistentDataObjectType objectType, IStorageFolder storageFolder,
		                                          PersistentDataDevice device, PersistentDataFunctionProject parentProject, string functionName)
		    :
		    base((PersistentData)device.PersistentData, objectType)
		{
			if (storageFolder == null)
			{
				throw new ArgumentNullException("storageFolder", "Storage folder must not be null in node constructor");
			}
			this.storageFolder      = storageFolder;
			this.parentProject      = parentProject;
			this.parentFunctionName = functionName;
			this.device             = device;
			this.annotations        = null;

			// "IAnnotations" holds this node's own settings; "EAnnotations" holds one entry per
			// attached annotation file.
			internalAnnotationGroup = storageFolder.GetAnnotationGroup("IAnnotations");
			externalAnnotationGroup = storageFolder.GetAnnotationGroup("EAnnotations");

			// A folder name without either suffix makes the constructor throw, so every
			// constructed node has isValid set to true.
			GetNodeName(storageFolder.Name, out nodeName, out isValid);
		}

		/// <summary>
		/// Strips the suffix with a case-sensitive match: "Mic1.S" gives "Mic1" and "Out.R" gives
		/// "Out".
		/// </summary>
		protected void GetNodeName(string folderName, out string nodeName, out bool isValid)
		{
			if (folderName.EndsWith(SourceFolderExtension))
			{
				nodeName = folderName.Substring(0, folderName.Length - SourceFolderExtension.Length);
				isValid  = true;
			}
			else if (folderName.EndsWith(ReceiverFolderExtension))
			{
				nodeName = folderName.Substring(0, folderName.Length - ReceiverFolderExtension.Length);
				isValid  = true;
			}
			else
			{
				throw new InvalidOperationException("PersistentDataSourceReceiverNode: Invalid object type: " + objectType.ToString());
			}
		}

		/// <summary>
		/// Reloads both groups from storage; the cached Annotations collection is not rebuilt here.
		/// </summary>
		internal virtual void Refresh()
		{
			if (internalAnnotationGroup != null)
			{
				internalAnnotationGroup.LoadAnnotations();
			}
			if (externalAnnotationGroup != null)
			{
				externalAnnotationGroup.LoadAnnotations();
			}
		}

		public string Name
		{
			get
			{
				if (storageFolder == null)
				{
					// NodeDeleted always throws, so a deleted node never returns its name.
					NodeDeleted();
				}
				return nodeName;
			}
		}

		private void SetActive(bool active)
		{
			lock (persistentData.lockObject)
			{
				if (storageFolder == null)
				{
					NodeDeleted();
				}
				// The same pattern is used for every internal setting: create the value if it is
				// missing, return early if it is unchanged, otherwise overwrite it, then save
				// unless buffered.
				IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Activated");
				if (internalAnnotation == null)
				{
					internalAnnotation = internalAnnotationGroup.NewAnnotation("Activated", null, null, (active ? "1" : "0"));
				}
				else if (internalAnnotation.Value == (active ? "1" : "0"))
				{
					return;
				}
				else
				{
					internalAnnotation.Value = (active ? "1" : "0");
				}
				if (!isBuffered)
				{
					// The save call receives whether IgnoreWriteOnReadOnlyDevice is set in the
					// persistent-data flags.
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				}
			}
		}

		public string Location
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Location");
					if (internalAnnotation == null)
					{
						return null;
					}
					return internalAnnotation.Value;
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Location");
					if (internalAnnotation == null)
					{
						internalAnnotation = internalAnnotationGroup.NewAnnotation("Location", null, null, value);
					}
					else if (internalAnnotation.Value == value)
					{
						// Returning here also skips the LocationChanged event below, so the event
						// only fires on a real change.
						return;
					}
					else
					{
						internalAnnotation.Value = value;
					}
					if (!isBuffered)
					{
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
					}
				}
				// The event is raised after the lock is released, and it receives the current
				// FullPath.
				if (objectType == PersistentDataObjectType.Receiver)
				{
					OnChanged(PersistentDataObjectType.Receiver, this, PersistentDataReceiverEventType.LocationChanged, FullPath, userObject);
				}
				else
				{
					OnChanged(PersistentDataObjectType.Source, this, PersistentDataSourceEventType.LocationChanged, FullPath, userObject);
				}
			}
		}

		public bool Temporary
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Temporary");
					if (internalAnnotation == null)
					{
						return false;
					}
					// Any stored value other than "0" counts as true; a missing value counts as
					// false.
					return internalAnnotation.Value != "0";
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Temporary");
					if (internalAnnotation == null)
					{
						internalAnnotation = internalAnnotationGroup.NewAnnotation("Temporary", null, null, (value ? "1" : "0"));
					}
					else if (internalAnnotation.Value == (value ? "1" : "0"))
					{
						return;
					}
					else
					{
						internalAnnotation.Value = (value ? "1" : "0");
					}
					if (!isBuffered)
					{
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
					}
					// The source/receiver choice is made by interface type here, whereas Location
					// decides by objectType.
					if (this is IPersistentDataSource)
					{
						OnChanged(PersistentDataObjectType.Source, this, PersistentDataSourceEventType.Temporary, FullPath, userObject);
					}
					else
					{
						OnChanged(PersistentDataObjectType.Receiver, this, PersistentDataReceiverEventType.Temporary, FullPath, userObject);
					}
				}
			}
		}

		public virtual void Delete()
		{
			// The loop ends only once each annotation's Delete removes its entry from Annotations,
			// which InternalDeleteAnnotation does; the annotations must go before the folder.
			while (Annotations.Count > 0)
			{
				Annotations[0].Delete();
			}
			storageFolder.Delete(true);
			// Clearing these fields makes later calls go through NodeDeleted and makes Dispose
			// skip its saves.
			storageFolder = null;
			internalAnnotationGroup = null;
			externalAnnotationGroup = null;
		}

		public IStorageFolder StorageFolder
		{
			get
			{
				if (storageFolder == null)
				{
					NodeDeleted();
				}
				return storageFolder;
			}

			set
			{
				// No deleted check here, so a folder can be assigned even after Delete.
				storageFolder = value;
			}
		}

		public IPersistentData PersistentData
		{
			get
			{
				return persistentData;
			}
		}

		protected void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			persistentData.OnChanged(objectType, changedObject, eventType, oldFullPath, userObject);
		}

		protected void NodeDeleted()
		{
			throw new Exception("PersistentDataNode: This node has been deleted");
		}

		public string Path
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					// Computed once and cached; a later change to the parent path or to nodeName
					// does not update it.
					if (nodePath == null)
					{
						if (parentProject == null)
						{
							// With no parent the node sits at the root "\\". Otherwise a root
							// parent gives "\\Mic1", and a parent "\\Proj" gives "\\Proj\\Mic1".
							nodePath = "\\";
						}
						else
						{
							string parentPath = parentProject.Path;
							if (parentPath == "\\")
							{
								nodePath = "\\" + nodeName;
							}
							else
							{
								nodePath = parentPath + "\\" + nodeName;
							}
						}
					}
					return nodePath;
				}
			}
		}

		public string FullPath
		{
			get
			{
				lock (persistentData.lockObject)
				{
					IPersistentDataDevice device = Device;
					// Format is user name, "@", the device GUID in braces ("B" format), ":", then
					// Path.
					return device.User.Name + "@" + device.Guid.ToString("B") + ":" + Path;
				}
			}
		}

		public IPersistentDataDevice Device
		{
			get
			{
				return device;
			}
		}

		public PersistentDataObjectType ObjectType
		{
			get
			{
				return objectType;
			}
		}

		public bool Buffered
		{
			get
			{
				return isBuffered;
			}

			set
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					isBuffered = value;
					// Setting false saves the internal group even if nothing changed, which writes
					// out values held while buffered; setting true writes nothing.
					if (!isBuffered)
					{
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
					}
				}
			}
		}

		~PersistentDataSourceReceiverNode()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			// Finalization is suppressed before the work so that an explicit dispose is never
			// repeated by the finalizer.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					// Only an explicit Dispose saves the groups; the finalizer path just marks the
					// object disposed.
					if (disposing)
					{					
						if (internalAnnotationGroup != null)
						{
							internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
						}
						if (externalAnnotationGroup != null)
						{
							externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
						}
					}
					disposed = true;
				}
			}
		}

		public IPersistentDataAnnotation CreateAnnotationBegin(string name, PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				if (!persistentData.IsValidName(name))
				{
					throw new ArgumentOutOfRangeException("CreateAnnotationBegin: Invalid name: '" + name + "'");
				}
				PersistentDataAnnotation annotation = new PersistentDataAnnotation(name, annotationType, this);
				((PersistentDataAnnotationCollection)Annotations).Add(annotation);
				// The file name is the annotation name plus the type's extension; an existing file
				// of that name is reused rather than recreated.
				string fileName = name + PersistentDataAnnotation.Extension(annotationType);
				IStorageFile file = storageFolder.GetFile(fileName);
				if (file == null)
				{
					file = storageFolder.CreateFile(fileName);
				}
				annotation.StorageFile = file;
				externalAnnotationGroup.NewAnnotation(name, annotationType.ToString(), null, fileName);
				// External changes are saved at once, whatever the Buffered setting.
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				return annotation;
			}
		}

		public void InternalDeleteAnnotation(IPersistentDataAnnotation annotation)
		{
			string fullPath;
			lock (persistentData.lockObject)
			{
				// FullPath is read first, inside the lock; the events raised later receive this
				// node path, not a path for the annotation.
				fullPath = FullPath;
				((PersistentDataAnnotationCollection)Annotations).Remove(annotation);
				IStorageAnnotation storageAnnotation = externalAnnotationGroup.GetAnnotation(annotation.Name);
				externalAnnotationGroup.Annotations.Remove(storageAnnotation);
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				if (annotation.StorageFile != null)
				{
					annotation.StorageFile.Delete(false);
				}
			}
			if (objectType == PersistentDataObjectType.Source)
			{
				OnChanged(objectType, this, PersistentDataSourceEventType.AnnotationDeleted, fullPath, annotation.UserObject);
				// A null marker means the annotation was deleted on its own rather than as part of
				// a node deletion, so the extra "directly deleted" event is raised.
				if (topNodeDeleted == null)
				{
					OnChanged(objectType, this, PersistentDataSourceEventType.AnnotationDirectlyDeleted, fullPath, annotation.UserObject);
				}
			}
			else
			{
				OnChanged(objectType, this, PersistentDataReceiverEventType.AnnotationDeleted, fullPath, annotation.UserObject);
				if (topNodeDeleted == null)
				{
					OnChanged(objectType, this, PersistentDataReceiverEventType.AnnotationDirectlyDeleted, fullPath, annotation.UserObject);
				}
			}
		}

		public void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName)
		{
			string newFileName, oldFullPath;
			lock (persistentData.lockObject)
			{
				newFileName = newName + PersistentDataAnnotation.Extension(annotation.Type);
				// The old path is the node's FullPath, "!", and the old name, for example
				// "...:\\Mic1!Note1".
				oldFullPath = FullPath + "!" + oldName;
				IStorageAnnotation storageAnnotation = externalAnnotationGroup.GetAnnotation(oldName);
				// The storage entry is replaced rather than edited, so the new entry gets the new
				// name and a file name built from the new name.
				externalAnnotationGroup.Annotations.Remove(storageAnnotation);
				externalAnnotationGroup.NewAnnotation(newName, annotation.Type.ToString(), null, newFileName);
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				annotation.Rename(newName);
			}
			OnChanged(PersistentDataObjectType.Annotation, annotation, PersistentDataAnnotationEventType.Renamed, oldFullPath, annotation.UserObject);
		}

		public IPersistentDataAnnotationCollection Annotations
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (annotations == null)
					{
						annotations = new PersistentDataAnnotationCollection();
						// Each storage entry supplies the annotation's name, type and value (the
						// file name written by CreateAnnotationBegin).
						IStorageAnnotationCollection storageAnnotations = externalAnnotationGroup.Annotations;
						int count = storageAnnotations.Count;
						for (int i = 0; i < count; i++)
						{
							IStorageAnnotation storageAnnotation = storageAnnotations[i];
							PersistentDataAnnotation annotation = new PersistentDataAnnotation(storageAnnotation.Name, storageAnnotation.Type, storageAnnotation.Value, this);
							annotations.Add(annotation);
						}
					}
					return annotations;
				}
			}
		}

		public bool HasAnnotations
		{
			get
			{
				// Asks the storage group directly, without building the cached collection and
				// without taking the lock.
				return externalAnnotationGroup.HasAnnotations;
			}
		}

		public int GetAnnotationCounter(PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				if (storageFolder == null)
				{
					NodeDeleted();
				}
				// Key is the type name plus "AnnotationCounter", for example
				// "TextAnnotationCounter"; with no stored value, counting starts at 1.
				IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation(annotationType.ToString() + "AnnotationCounter");
				if (internalAnnotation == null)
				{
					return 1;
				}
				return Int32.Parse(internalAnnotation.Value);
			}
		}

		public void SetAnnotationCounter(PersistentDataAnnotationType annotationType, int newCounter)
		{
			lock (persistentData.lockObject)
			{
				if (storageFolder == null)
				{
					NodeDeleted();
				}
				string annotationName = annotationType.ToString() + "AnnotationCounter";
				string newCounterString = newCounter.ToString();
				IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation(annotationName);
				if (internalAnnotation == null)
				{
					internalAnnotation = internalAnnotationGroup.NewAnnotation(annotationName, null, null, newCounterString);
				}
				else if (internalAnnotation.Value == newCounterString)
				{
					return;
				}
				else
				{
					internalAnnotation.Value = newCounterString;
				}
				// Saved at once, whatever the Buffered setting.
				internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			}
		}

		public string GenerateAnnotationName(PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				string name = null, prefix = null;
				switch (annotationType)
				{
					// Only the Sound, Text and Image types have prefixes; any other type throws
					// before the counter is read.
					case PersistentDataAnnotationType.Sound:    prefix = persistentData.soundAnnotationPrefix;  break;
					case PersistentDataAnnotationType.Text:     prefix = persistentData.textAnnotationPrefix;   break;
					case PersistentDataAnnotationType.Image:    prefix = persistentData.imageAnnotationPrefix;  break;
					default:
						throw new ArgumentOutOfRangeException("GenerateAnnotationName: Unknown type: " + annotationType.ToString());
				}
				int counter = GetAnnotationCounter(annotationType);
				bool recursing = true;
				// Tries up to 999 names starting from the stored counter. With a stored 3 where
				// prefix3 is taken and prefix4 is free, it returns prefix4 and stores 4.
				for (int i = 0; i < 999; i++)
				{
					name = prefix + counter.ToString();
					if (Annotations[name] == null)
					{
						break;
					}
					++counter;
					// The first time the counter passes 999 it wraps back to 1 and the search
					// continues; the recursing flag stops a second wrap.
					if (counter > 999)
					{
						if (recursing)
						{
							recursing = false;
							counter   = 1;
						}
					}
				}
				// The stored counter is the number just used, so the next call first tries it
				// again and moves past it if an annotation of that name now exists.
				SetAnnotationCounter(annotationType, counter);
				return name;
			}
		}

		public virtual long AvailableSpace
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					// Reports the space of the storage device that holds this node's folder.
					return storageFolder.Device.AvailableSpace;
				}
			}
		}

		public virtual long TotalSpace
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					return storageFolder.Device.TotalSpace;
				}
			}
		}
	}

	/// <summary>
	/// A source node; its default location is placed on rows counting down the grid from minRow.
	/// </summary>
	internal class PersistentDataSource : PersistentDataSourceReceiverNode, IPersistentDataSource
	{
		internal PersistentDataSourceCollection parentSourceCollection;

		internal PersistentDataSource(IStorageFolder sourceFolder, PersistentDataDevice device, PersistentDataFunctionProject parentProject,
		                              PersistentDataFunction parentFunction)
		    :
		        base(PersistentDataObjectType.Source, sourceFolder, device, parentProject, parentFunction.Name)
		{

			// Default location from the number of sources already in the parent function. A count
			// of 0 gives "0,5", 4 gives "12,5" and 5 gives "0,6". The setter saves it, since the
			// node is not buffered yet, and raises LocationChanged.
			if (this.Location == null)
			{
				IPersistentDataSourceCollection sources = parentFunction.Sources;
				int count = (sources != null) ? sources.Count : 0;
				int col = ((count * 3) % maxCol) + minCol;
				int row = minRow + ((count * 3) / maxCol);
				string location = col.ToString() + "," + row.ToString();
				Location = location;
			}
		}

		internal void DeleteNoEvent()
		{
			if (storageFolder == null)
			{
				NodeDeleted();
			}
			// Only the outermost deletion claims the marker; a node deleted inside another node's
			// deletion leaves it alone.
			if (topNodeDeleted == null)
			{
				topNodeDeleted = this;
			}
			((PersistentDataSourceCollection)parentProject.Functions[parentFunctionName].Sources).Remove(this);
			base.Delete();
		}

		public override void Delete()
		{
			try
			{
				string oldFullPath;
				lock (persistentData.lockObject)
				{
					// FullPath is read before deletion, because afterwards Path would throw
					// through NodeDeleted.
					oldFullPath = FullPath;
					DeleteNoEvent();
				}
				OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.SourceDeleted, oldFullPath, userObject);
				// Only the node that set the marker clears it and raises SourceDirectlyDeleted;
				// SourceDeleted is raised in every case.
				if (topNodeDeleted == this)
				{
					topNodeDeleted = null;
					OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.SourceDirectlyDeleted, oldFullPath, userObject);
				}
			}
			catch
			{
				// The marker is cleared on any failure so that later deletions are not treated as
				// nested.
				topNodeDeleted = null;
				throw;
			}
		}
	}

	/// <summary>
	/// Keeps sources in the CollectionBase list plus a Hashtable keyed by the lower-case invariant
	/// name, so lookups by name ignore case.
	/// </summary>
	public class PersistentDataSourceCollection : System.Collections.CollectionBase, IPersistentDataSourceCollection
	{
		private IPersistentDataProject parentProject;
		protected System.Collections.Hashtable hashTableName;

		protected internal virtual int Add(IPersistentDataSource obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}
			((PersistentDataSource)obj).parentSourceCollection = this;
			hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture), obj);
			return InnerList.Add(obj);
		}

		protected internal virtual void Remove(IPersistentDataSource obj)
		{
			((PersistentDataSource)obj).parentSourceCollection = null;
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			// Both removals do nothing if the source is absent.
			InnerList.Remove(obj);
		}

		/// <summary>
		/// Call this while obj.Name still holds the old name, because that name is used to find the
		/// key to remove; the list entry and the object's own name are not changed here.
		/// </summary>
		protected internal virtual void Rename(IPersistentDataSource obj, string newName)
		{
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			hashTableName.Add(newName.ToLower(CultureInfo.InvariantCulture), obj);
		}

		public virtual IPersistentDataSourceEnumerator GetEnumerator()
		{
			return new PersistentDataSourceEnumerator(this);
		}

		public class PersistentDataSourceEnumerator : IPersistentDataSourceEnumerator
		{
			private PersistentDataSourceCollection m_Collection;
			/// <summary>
			/// Starts before the first element, so Current is only valid after MoveNext has
			/// returned true.
			/// </summary>
			private int m_Position = -1;

			object System.Collections.IEnumerator.Current {
				get {
					return m_Collection.InnerList[m_Position];
				}
			}

			public bool MoveNext () {
				// Advances while a further element exists. The list is read live, so changes made
				// during enumeration affect what is returned.
				if (m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				else
				{
					return false;
				}
			}

			public void Reset () {
				m_Position = -1;
			}

			public IPersistentDataSource Current
			{
				get
				{
					return (IPersistentDataSource)m_Collection.InnerList[m_Position];
				}
			}

			internal PersistentDataSourceEnumerator(PersistentDataSourceCollection Collection)
			{
				m_Collection = Collection;
			}
		}

		public virtual IPersistentDataSource this[int index]
		{
			get
			{
				return (IPersistentDataSource)InnerList[index];
			}

			set
			{
				// Replaces the old item's name key with the new item's name key before the list
				// slot is overwritten.
				hashTableName.Remove(((IPersistentDataSource)InnerList[index]).Name.ToLower(CultureInfo.InvariantCulture));
				hashTableName.Add(value.Name.ToLower(CultureInfo.InvariantCulture), value);
				InnerList[index] = value;
			}
		}

		public virtual IPersistentDataSource this[string name]
		{
			get
			{
				// A name that is not present returns null.
				string hashName = name.ToLower(CultureInfo.InvariantCulture);
				return (IPersistentDataSource)hashTableName[hashName];
			}
		}

		public PersistentDataSourceCollection(IPersistentDataProject parentProject)
		{
			this.parentProject = parentProject;
			hashTableName = new System.Collections.Hashtable();
		}

		public PersistentDataSourceCollection()
		{
			hashTableName = new System.Collections.Hashtable();
		}
	}

	/// <summary>
	/// A receiver node; its default location is placed on rows counting up from near maxRow.
	/// </summary>
	internal class PersistentDataReceiver : PersistentDataSourceReceiverNode, IPersistentDataReceiver
	{
		internal PersistentDataReceiverCollection parentReceiverCollection;

		internal PersistentDataReceiver(IStorageFolder receiverFolder, PersistentDataDevice device, PersistentDataFunctionProject parentProject,
		                                PersistentDataFunction parentFunction)
		    :
		        base(PersistentDataObjectType.Receiver, receiverFolder, device, parentProject, parentFunction.Name)
		{

			// A count of 0 gives "0,10" and a count of 5 gives "0,9", so receivers fill rows
			// upward from row 10 while sources fill downward from row 5.
			if (Location == null)
			{
				IPersistentDataReceiverCollection receivers = parentFunction.Receivers;
				int count = (receivers != null) ? receivers.Count : 0;
				int col = ((count * 3) % maxCol) + minCol;
				int row = maxRow - ((count * 3) / maxCol) - 3;
				string location = col.ToString() + "," + row.ToString();
				Location = location;
			}
		}

		/// <summary>
		/// The source setting is stored like Location, but changing it raises no event.
		/// </summary>
		public string Source
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Source");
					if (internalAnnotation == null)
					{
						return null;
					}
					return internalAnnotation.Value;
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
					{
						NodeDeleted();
					}
					IStorageAnnotation internalAnnotation = internalAnnotationGroup.GetAnnotation("Source");
					if (internalAnnotation == null)
					{
						internalAnnotation = internalAnnotationGroup.NewAnnotation("Source", null, null, value);
					}
					else if (internalAnnotation.Value == value)
					{
						return;
					}
					else
					{
						internalAnnotation.Value = value;
					}
					if (!isBuffered)
					{
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
					}
				}
			}
		}

		internal void DeleteNoEvent()
		{
			if (storageFolder == null)
			{
				NodeDeleted();
			}
			// Same marker rule as for sources: only the outermost deletion claims it.
			if (topNodeDeleted == null)
			{
				topNodeDeleted = this;
			}
			((PersistentDataReceiverCollection)parentProject.Functions[parentFunctionName].Receivers).Remove(this);
			base.Delete();
		}

		public override void Delete()
		{
			try
			{
				string oldFullPath;
				lock (persistentData.lockObject)
				{
					oldFullPath = FullPath;
					DeleteNoEvent();
				}
				OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.ReceiverDeleted, oldFullPath, userObject);
				// ReceiverDeleted is always raised; ReceiverDirectlyDeleted only when this
				// receiver started the deletion.
				if (topNodeDeleted == this)
				{
					topNodeDeleted = null;
					OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.ReceiverDirectlyDeleted, oldFullPath, userObject);
				}
			}
			catch
			{
				// Cleared on failure so that a later deletion is not treated as nested.
				topNodeDeleted = null;
				throw;
			}
		}
	}

	/// <summary>
	/// Same list-plus-name-table structure as the source collection, holding receivers.
	/// </summary>
	public class PersistentDataReceiverCollection : System.Collections.CollectionBase, IPersistentDataReceiverCollection
	{
		private IPersistentDataProject parentProject;
		protected System.Collections.Hashtable hashTableName;

		protected internal virtual int Add(IPersistentDataReceiver obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}
			((PersistentDataReceiver)obj).parentReceiverCollection = this;
			hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture), obj);
			return InnerList.Add(obj);
		}

		protected internal virtual void Remove(IPersistentDataReceiver obj)
		{
			((PersistentDataReceiver)obj).parentReceiverCollection = null;
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			InnerList.Remove(obj);
		}

		/// <summary>
		/// The old key comes from obj.Name, so this must run before the receiver's name changes.
		/// </summary>
		protected internal virtual void Rename(IPersistentDataReceiver obj, string newName)
		{
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			hashTableName.Add(newName.ToLower(CultureInfo.InvariantCulture), obj);
		}

		public virtual IPersistentDataReceiverEnumerator GetEnumerator()
		{
			return new PersistentDataReceiverEnumerator(this);
		}

		public class PersistentDataReceiverEnumerator : IPersistentDataReceiverEnumerator
		{
			private PersistentDataReceiverCollection m_Collection;
			private int m_Position = -1;

			object System.Collections.IEnumerator.Current {
				get {
					return m_Collection.InnerList[m_Position];
				}
			}

			/// <summary>
			/// Moves to the next receiver while one remains; the position never passes the last
			/// index.
			/// </summary>
			public bool MoveNext () {
				if (m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				else
				{
					return false;
				}
			}

			public void Reset () {
				m_Position = -1;
			}

			public IPersistentDataReceiver Current
			{
				get
				{
					return (IPersistentDataReceiver)m_Collection.InnerList[m_Position];
				}
			}

			internal PersistentDataReceiverEnumerator(PersistentDataReceiverCollection Collection)
			{
				m_Collection = Collection;
			}
		}

		public virtual IPersistentDataReceiver this[int index]
		{
			get
			{
				return (IPersistentDataReceiver)InnerList[index];
			}

			set
			{
				// Keeps the name table matching the list when a slot is replaced.
				hashTableName.Remove(((IPersistentDataReceiver)InnerList[index]).Name.ToLower(CultureInfo.InvariantCulture));
				hashTableName.Add(value.Name.ToLower(CultureInfo.InvariantCulture), value);
				InnerList[index] = value;
			}
		}

		public virtual IPersistentDataReceiver this[string name]
		{
			get
			{
				// Lookup ignores case; a missing name returns null.
				string hashName = name.ToLower(CultureInfo.InvariantCulture);
				return (IPersistentDataReceiver)hashTableName[hashName];
			}
		}

		public PersistentDataReceiverCollection(IPersistentDataProject parentProject)
		{
			this.parentProject = parentProject;
			hashTableName = new System.Collections.Hashtable();
		}

		public PersistentDataReceiverCollection()
		{
			hashTableName = new System.Collections.Hashtable();
		}
	}
}
