/*
 * Wraps one relation folder in storage (a folder whose name ends in ".M") and exposes the
 * relation's settings and attached annotations. Scalar settings such as measurement name,
 * Excluded, Temporary and the annotation counters live in the folder's "IAnnotations" group, while
 * the "EAnnotations" group indexes the annotation files stored in the same folder. Most members
 * take persistentData.lockObject and check that storageFolder is non-null. Once Delete or MoveTo
 * has cleared that field, they throw through NodeDeleted. Changes are reported through
 * persistentData.OnChanged, and CreateRelationEnd must be called once a descendant has finished
 * construction, so that the Created events describe a complete node.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Storage;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Represents a persistent data relation
	/// </summary>
	internal class PersistentDataRelation : PersistentDataLockableObject, IDisposable, IPersistentDataRelation, IPersistentDataAnnotationContainer, IPersistentDataNodeAnnotationContainerSupport
	{
		#region Fields

		/// <summary>
		/// Suffix that marks a relation folder; GetNodeName strips it and MoveTo appends it to the
		/// new name.
		/// </summary>
		internal const string RelationFolderExtension = ".M";

		/// <summary>
		/// Filled lazily by the Annotations getter from the external group; it stays null until
		/// first access.
		/// </summary>
		private PersistentDataAnnotationCollection annotations;
		protected object userObject;
		/// <summary>
		/// Set once by Dispose(bool), so the annotation flush runs at most once.
		/// </summary>
		private	bool disposed;
		
		protected bool isValid;
		protected string nodeName;
		protected string nodePath;
		/// <summary>
		/// Guarded members test this field to detect a deleted node; MoveTo also clears it.
		/// </summary>
		protected IStorageFolder storageFolder; // set to null if node is deleted
		/// <summary>
		/// Holds scalar settings as named string annotations; they are written to storage
		/// immediately only while isBuffered is false.
		/// </summary>
		protected IStorageAnnotationGroup internalAnnotationGroup; // set to null if node is deleted
		/// <summary>
		/// Index of external annotations: one entry per annotation, holding its type name and, as
		/// value, its file name.
		/// </summary>
		protected IStorageAnnotationGroup externalAnnotationGroup;
		protected PersistentDataDevice device;
		protected PersistentDataFunctionProject parentProject;
		protected PersistentDataFunction parentFunction;
		/// <summary>
		/// When true, the MeasurementName, Excluded and Temporary setters change annotations in
		/// memory only; setting Buffered back to false, or Dispose(true), writes them.
		/// </summary>
		protected bool isBuffered;
		/// <summary>
		/// Shared by all instances; while it is non-null, InternalDeleteAnnotation skips the
		/// DirectlyDeleted events.
		/// </summary>
		internal static object topNodeDeleted;
		/// <summary>
		/// Set by PersistentDataRelationCollection.Add and cleared by its Remove.
		/// </summary>
		internal PersistentDataRelationCollection parentRelationCollection;
		#endregion

		#region Constructors

		/// <summary>
		/// The base call runs first, so device.PersistentData is evaluated before storageFolder is
		/// checked; a null device therefore fails before the ArgumentNullException can be thrown.
		/// </summary>
		internal PersistentDataRelation(IStorageFolder storageFolder, PersistentDataDevice device, PersistentDataFunctionProject parentProject, PersistentDataFunction parentFunction) : base((PersistentData)device.PersistentData, PersistentDataObjectType.Relation)
		{
			if (storageFolder == null)
				throw new ArgumentNullException("storageFolder", "Storage folder must not be null in node constructor");
			this.storageFolder = storageFolder;
			this.parentProject = parentProject;
			this.parentFunction = parentFunction;
			this.device = device;
			// Group names are fixed: "IAnnotations" holds settings and counters, "EAnnotations"
			// the annotation index; annotations stays null so the index is loaded only on demand.
			internalAnnotationGroup = storageFolder.GetAnnotationGroup("IAnnotations");
			annotations = null;
			externalAnnotationGroup = storageFolder.GetAnnotationGroup("EAnnotations");

			// Derives nodeName from the folder name; a folder without the ".M" suffix throws here,
			// so no relation object is created for it.
			GetNodeName(storageFolder.Name, out nodeName, out isValid);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// For example, "Run1.M" gives "Run1". Only the trailing ".M" is removed.
		/// </summary>
		protected void GetNodeName(string folderName, out string nodeName, out bool isValid)
		{
			// The suffix test is case-sensitive, so "Run1.m" does not match and falls through to
			// the exception.
			if (folderName.EndsWith(RelationFolderExtension))
			{
				nodeName = folderName.Substring(0, folderName.Length - RelationFolderExtension.Length);
				isValid = true;
				return;
			}
			throw new InvalidOperationException("PersistentDataRelation: Invalid object type: " + objectType.ToString());
		}

		internal virtual void Refresh()
		{
			// Reloads the settings group from storage; after Delete the group is null and nothing
			// happens.
			if (null != internalAnnotationGroup)
				internalAnnotationGroup.LoadAnnotations();
		}

        #endregion

        #region Internal Methods

        /// <summary>
        /// This method is called to finish create of the node, after descendant has been completely set up
        /// It is needed to assure that events are sent only after the node is complete
        /// </summary>
        public void CreateRelationEnd()
        {
            // The relation's Created event, which carries parentProject as its payload, is raised
            // first and is followed by the project's RelationAdded event.
            OnChanged(PersistentDataObjectType.Relation, this, PersistentDataRelationEventType.Created, FullPath, parentProject);
            OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.RelationAdded, FullPath, null);
        }

        #endregion

        #region Properties

        /// <summary>
		/// Gets node name
		/// </summary>
		public string Name
		{
			get
			{				
				// nodeName itself survives deletion; this check makes Name throw like the other
				// members.
				if (null == storageFolder)
					NodeDeleted();

				return nodeName;
			}
		}


        /// <summary>
		/// Gets or sets measurement name of the relation
		/// </summary>
		public string MeasurementName
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("MeasurementName");
					// Returns null when no "MeasurementName" annotation has ever been written.
					if (annotation == null)
						return null;
					return annotation.Value;
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (storageFolder == null)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("MeasurementName");
					if (annotation == null)
						annotation = internalAnnotationGroup.NewAnnotation("MeasurementName", null, null, value);
					else
					{
						// An unchanged value returns before saving, so no storage write happens;
						// this setter raises no change event in either case.
						if (annotation.Value == value)
							return;
						annotation.Value = value;
					}
					// While buffered, the change stays in memory until Buffered is set to false or
					// the object is disposed with disposing true.
					if (!isBuffered)
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				}
			}
		}

        /// <summary>
        /// Gets or sets whether the relation is excluded from analysis
        /// </summary>
		public bool Excluded
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("Excluded");
					if (null == annotation)
						return false;
					// A missing annotation reads as false; any stored value other than "0" reads
					// as true, and the setter only ever writes "1" or "0".
					return annotation.Value != "0";
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("Excluded");
					if (null == annotation)
						annotation = internalAnnotationGroup.NewAnnotation("Excluded", null, null, value ? "1" : "0");
					else
					{
						// Comparing against the encoded string lets an unchanged value return
						// early, which skips both the save and the Excluded event.
						if (annotation.Value == (value ? "1" : "0"))
							return;
						annotation.Value = value ? "1" : "0";
					}
					if (!isBuffered)
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);

					// Raised while the lock is still held, unlike the events of Delete and MoveTo.
					OnChanged(PersistentDataObjectType.Relation, this, PersistentDataRelationEventType.Excluded, FullPath, userObject);
				}
			}
		}

        /// <summary>
        /// Gets or sets whether the relation is temporary
        /// </summary>
        public bool Temporary
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("Temporary");
					if (null == annotation)
						return false;
					// Uses the same encoding as Excluded: a missing annotation or "0" is false,
					// and anything else is true.
					return annotation.Value != "0";
				}
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("Temporary");
					if (null == annotation)
						annotation = internalAnnotationGroup.NewAnnotation("Temporary", null, null, value ? "1" : "0");
					else
					{
						if (annotation.Value == (value ? "1" : "0"))
							return;
						annotation.Value = value ? "1" : "0";
					}
					if (!isBuffered)
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);

					// Raised only when the value actually changed, because equal values return
					// earlier.
					OnChanged(PersistentDataObjectType.Relation, this, PersistentDataRelationEventType.Temporary, FullPath, userObject);
				}
			}
		}

        /// <summary>
        /// Gets whether the relation has been recorded
        /// </summary>
        public bool HasData
		{
			get
			{
				// Goes through StorageFolder, so a deleted node throws; otherwise the result is
				// true only when a recording named "Data" exists. This read does not take the
				// lock.
				IStorageRecording recording = StorageFolder.GetRecording("Data");
				return recording != null;
			}
		}

		/// <summary>
		/// Gets storage folder
		/// </summary>
		public IStorageFolder StorageFolder
		{
			get
			{
				if (null == storageFolder)
					NodeDeleted();

				return storageFolder;
			}
			// Assigning null marks the node deleted for every guarded member; no check is made
			// here.
			set {storageFolder = value;}
		}

		#region IPersistentDataNode Members
        /// <summary>
        /// Gets the PersistentData object
        /// </summary>
        /// <value></value>
        public IPersistentData PersistentData
        {
            get
            {
                return persistentData; 
            }
        }
        #endregion
        #endregion

		#region Methods		
		/// <summary>
		/// Calls OnChanged method on the persistent data object.
		/// </summary>
		protected void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// Every event goes to the shared PersistentData object, which receives the object
			// type, the sender, the event kind, a path and an extra payload.
			persistentData.OnChanged(objectType, changedObject, eventType, oldFullPath, userObject);
		}
		
		/// <summary>
		/// This method is called to raise exception if the node has been deleted
		/// </summary>
		protected void NodeDeleted()
		{
			// Always throws; callers rely on this, so the code after the call never runs for a
			// deleted node.
			throw new Exception("PersistentDataNode: This node has been deleted");
		}
		#endregion

		#region IPersistentDataNode Members

		/// <summary>
		/// Gets path in form \Folder1\Folder2\Folder3
		/// </summary>
		public string Path
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					// The path is computed once and cached in nodePath; later calls return the
					// cached string.
					if (null == nodePath)
					{
						if (null == this.parentProject)
						{
							// Without a parent project, the relation reports the root path.
							nodePath = "\\";
						}
						else
						{
							string projectPath = this.parentProject.Path;
							// A root project path "\" yields "\Run1" rather than a doubled
							// separator; a project path "\P1" yields "\P1\Run1".
							if (projectPath == "\\")
								nodePath = "\\" + nodeName;
							else
								nodePath = projectPath + "\\" + nodeName;
						}
					}

					return nodePath;
				}
			}
		}

		/// <summary>
		/// Gets full path in form UserName@{Guid}:\Project1\Project2\Project3
		/// </summary>
		public string FullPath
		{
			get
			{
				lock (persistentData.lockObject)
				{
					IPersistentDataDevice device = this.Device;
					// Example: user "Op" gives "Op@{guid}:\P1\Run1", where the "B" format writes
					// the GUID with hyphens inside braces; because Path is called, a deleted node
					// throws.
					return device.User.Name + "@" + device.Guid.ToString("B") + ":" + this.Path;
				}
			}
		}

		/// <summary>
		/// Gets device where the node is placed
		/// </summary>
		public IPersistentDataDevice Device
		{
			get {return device;}
		}

        /// <summary>
        /// Gets object type
        /// </summary>
        public PersistentDataObjectType ObjectType
        {
            get {return objectType;}
        }

		/// <summary>
		/// Gets or sets whether node is buffered
		/// </summary>
		public bool Buffered
		{
			get
			{
				// Read without the lock and without the deleted check.
				return isBuffered;
			}
			set
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();

					// Switching to unbuffered flushes pending setting changes at once, even if the
					// flag was already false; switching to buffered saves nothing.
					isBuffered = value;
					if (!isBuffered)
						internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
				}
			}
		}

		/// <summary>
		/// Get the parent function name
		/// </summary>
		public string ParentFunctionName
		{
			get{ return this.parentFunction.Name;}
		}

		/// <summary>
		/// Deletes the node
		/// </summary>
		public void Delete()
		{
			string fullPath;
			string oldMeasNm;

			lock (persistentData.lockObject)
			{
				// The path and measurement name are read first, because both getters throw once
				// storageFolder is cleared below.
				fullPath = FullPath;
				oldMeasNm = this.MeasurementName;
				((PersistentDataRelationCollection)parentFunction.Relations).Remove(this);
				storageFolder.Delete(true);
				// Clearing both fields makes later calls throw through NodeDeleted and keeps
				// Dispose and Refresh away from the deleted group.
				storageFolder = null;
				internalAnnotationGroup = null;
			}
			// Raised after the lock is released; the old measurement name travels as the event
			// payload.
			OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.RelationDeleted, fullPath, oldMeasNm);
		}

		/// <summary>
		/// Moves node to a different name
		/// </summary>
		/// <param name="newName">New relation name</param>
		public IPersistentDataRelation MoveTo(string newName)
		{
			// The lookup goes through the collection and is case-insensitive. Another relation
			// already using newName is deleted first and raises its own events; a match on this
			// object itself is left alone.
			IPersistentDataRelation oldRelation = ((PersistentDataRelationCollection)parentFunction.Relations)[newName];
			if (oldRelation!=null && !object.ReferenceEquals(oldRelation, this))
				oldRelation.Delete();

			// Move relation
			PersistentDataRelation newRelation;
			string oldFullPath;
			string newFolderName;
			IStorageFolder parentStorageFolder;
			IStorageFolder newStorageFolder;

			lock (persistentData.lockObject)
			{
				oldFullPath = FullPath;
				// Example: newName "Run2" gives a folder "Run2.M" under the parent function's
				// folder.
				newFolderName = newName + RelationFolderExtension;
				((PersistentDataRelationCollection)parentFunction.Relations).Remove(this);
				parentStorageFolder = parentFunction.StorageFolder;
				storageFolder.MoveTo(parentStorageFolder, newFolderName);
				newStorageFolder = parentStorageFolder.GetFolder(newFolderName);
				// A fresh relation object is built for the moved folder and registered in the
				// parent function; callers continue with the returned object.
				newRelation = this.parentFunction.AddExistingRelation(newStorageFolder, newName);

				// Marks this object deleted, so further use throws through NodeDeleted.
				storageFolder = null;
			}
			// Events are raised outside the lock in this order: Created and RelationAdded for the
			// new path, then RelationDeleted for the old path.
			OnChanged(PersistentDataObjectType.Relation, newRelation, PersistentDataRelationEventType.Created, newRelation.FullPath, parentProject);
			OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.RelationAdded, newRelation.FullPath, null);
			OnChanged(PersistentDataObjectType.Project, parentProject, PersistentDataProjectEventType.RelationDeleted, oldFullPath, userObject);

			return newRelation;
		}
		#endregion

		#region Disposing

		~PersistentDataRelation()
		{
			// Dispose(false) only sets the disposed flag and does not save annotations, since
			// other objects may already be finalized.
			Dispose(false);
		}

		/// <summary>
		/// Implements IDispoable.Dispose
		/// </summary>
		public void Dispose()
		{
			// Suppressing finalization first keeps the finalizer from running a second Dispose
			// pass.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Private dispose method
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Locks on this object rather than on persistentData.lockObject; the disposed flag
			// makes repeated calls do nothing.
			lock (this)
			{
				if (!disposed)	
				{
					if (disposing)
					{
						// Flushes buffered setting changes; skipped after Delete, where the group
						// is null.
						if (internalAnnotationGroup != null)
							internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
					}
					this.disposed = true;
				}
			}
		}
		#endregion

		#region IPersistentDataAnnotationContainer Members
		/// <summary>
		/// The first method in two-phase annotation addition - initial
		/// </summary>
		/// <param name="name">Annotation file name. No extension</param>
		/// <returns>The annotation</returns>
		public IPersistentDataAnnotation CreateAnnotationBegin(string name, PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				// The name is validated by PersistentData before anything is added.
				if (!persistentData.IsValidName(name))
					throw new ArgumentOutOfRangeException("CreateAnnotationBegin: Invalid name: '" + name + "'");

				// The new object is added to Annotations, which loads the existing ones first if
				// needed, before its file is attached.
				PersistentDataAnnotation annotation = new PersistentDataAnnotation(name, annotationType, this);
				((PersistentDataAnnotationCollection)Annotations).Add(annotation);

				// The file name is the name plus the type's extension; an existing file with that
				// name is reused rather than replaced.
				string fileName = name + PersistentDataAnnotation.Extension(annotationType);
				IStorageFile storageFile = storageFolder.GetFile(fileName);
				if (null == storageFile)
					storageFile = storageFolder.CreateFile(fileName);
				annotation.StorageFile = storageFile;

				// The index entry stores the type name and the file name. It is saved at once,
				// whatever the Buffered setting.
				externalAnnotationGroup.NewAnnotation(name, annotationType.ToString(), null, fileName);
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);

				return annotation;
			}
		}

		/// <summary>
		/// Deletes the annotation
		/// </summary>
		/// <param name="annotation">Annotation to be deleted</param>
		public void InternalDeleteAnnotation(IPersistentDataAnnotation annotation)
		{
			string fullPath;
			lock (persistentData.lockObject)
			{
				// The path is captured before any change, so the events can carry it.
				fullPath = FullPath;

				((PersistentDataAnnotationCollection)Annotations).Remove(annotation);
				// delete entry in annotation file
				IStorageAnnotation storageAnnotation = externalAnnotationGroup.GetAnnotation(annotation.Name);
				// The index entry is removed and saved before the annotation's file is deleted.
				externalAnnotationGroup.Annotations.Remove(storageAnnotation);
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);

				// delete annotation file
				IStorageNode storageNode = annotation.StorageFile;
				// An annotation with no attached file skips the file deletion.
				if (storageNode != null)
					storageNode.Delete(false);
			}

			// A Source object raises source events, and any other object type takes the receiver
			// events. In both cases the second, DirectlyDeleted event fires only while
			// topNodeDeleted is null.
			if (objectType == PersistentDataObjectType.Source)
			{
				OnChanged(objectType, this, PersistentDataSourceEventType.AnnotationDeleted, fullPath, annotation.UserObject);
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

		/// <summary>
		/// Called from the annotation to rename it
		/// </summary>
		/// <param name="newName">New annotation name. Without extension</param>
		public void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName)
		{
			string fullPath;

			lock (persistentData.lockObject)
			{
				string newExtendedName = newName + PersistentDataAnnotation.Extension(annotation.Type);
				// The old path ends with "!" and the old annotation name, e.g.
				// "...:\P1\Run1!Text3".
				fullPath = FullPath + "!" + oldName;

				// Delete entry in annotation file
				IStorageAnnotation storageAnnotation = externalAnnotationGroup.GetAnnotation(oldName);
				// The index entry is replaced by a new one that carries the new name and the file
				// name newName plus the type's extension.
				externalAnnotationGroup.Annotations.Remove(storageAnnotation);
				externalAnnotationGroup.NewAnnotation(newName, annotation.Type.ToString(), null, newExtendedName);
				externalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);

				// Rename annotation in annotations collection
				annotation.Rename(newName);
			}
			// Raised after the lock is released, with the old path, when the annotation already
			// carries its new name.
			OnChanged(PersistentDataObjectType.Annotation, annotation, PersistentDataAnnotationEventType.Renamed, fullPath, annotation.UserObject);
		}

		/// <summary>
		/// Gets annotations pertinent to the file
		/// </summary>
		public IPersistentDataAnnotationCollection Annotations
		{
			get
			{
				lock (persistentData.lockObject)
				{
					// Built once from the index, where each entry's name, type and value (the file
					// name) create one annotation object; later additions and removals update this
					// cached collection.
					if (annotations == null)
					{
						annotations = new PersistentDataAnnotationCollection();
						IStorageAnnotationCollection storageAnnotations = externalAnnotationGroup.Annotations;
						for (int i = storageAnnotations.Count, j = 0; j < i; j ++)
						{
							IStorageAnnotation storageAnnotation = storageAnnotations[j];
							PersistentDataAnnotation annotation = new PersistentDataAnnotation(storageAnnotation.Name, storageAnnotation.Type, storageAnnotation.Value, this);
							annotations.Add(annotation);
						}
					}
					return annotations;
				}
			}
		}

        /// <summary>
        /// Gets if the node has any annotations placed directly or indirectly
        /// </summary>
        public bool HasAnnotations
		{
			// Reads the index group directly, without the lock or the deleted check.
			get {return externalAnnotationGroup.HasAnnotations;}
		}

        /// <summary>
        /// Gets counter for annotation name generation
        /// </summary>
        /// <param name="annotationType">Annotation type</param>
        public int GetAnnotationCounter(PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				if (null == storageFolder)
					NodeDeleted();

				// The key is the type name plus "AnnotationCounter", e.g. "TextAnnotationCounter";
				// a missing key means the counter starts at 1.
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation(annotationType.ToString() + "AnnotationCounter");
				if (null == annotation)
					return 1;
				// A stored value that is not an integer makes Int32.Parse throw FormatException.
				return Int32.Parse(annotation.Value);
			}
		}

        /// <summary>
        /// Sets counter for annotation name generation
        /// </summary>
        /// <param name="annotationType">Annotation type</param>
        /// <param name="newCounter">New counter</param>
        public void SetAnnotationCounter(PersistentDataAnnotationType annotationType, int newCounter)
		{
			lock (persistentData.lockObject)
			{
				if (null == storageFolder)
					NodeDeleted();

				string annotationName = annotationType.ToString() + "AnnotationCounter";
				string newValue = newCounter.ToString();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation(annotationName);
				if (null == annotation)
					annotation = internalAnnotationGroup.NewAnnotation(annotationName, null, null, newValue);
				else
				{
					// An unchanged counter returns without saving.
					if (annotation.Value == newValue)
						return;
					annotation.Value = newValue;
				}
				// Saved immediately, even while Buffered is true.
				internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			}
		}

		/// <summary>
		/// Generates next annotation name
		/// </summary>
		/// <param name="annotationType">Annotation type</param>
		/// <returns>A new unused annotation name</returns>
		public string GenerateAnnotationName(PersistentDataAnnotationType annotationType)
		{
			lock (persistentData.lockObject)
			{
				string name = null;
				string prefix = null;
				// Each supported type maps to a prefix held by PersistentData; any other type
				// throws.
				switch (annotationType)
				{
					case PersistentDataAnnotationType.Sound: prefix = persistentData.soundAnnotationPrefix; break;
					case PersistentDataAnnotationType.Text: prefix = persistentData.textAnnotationPrefix; break;
					case PersistentDataAnnotationType.Image: prefix = persistentData.imageAnnotationPrefix; break;
					case PersistentDataAnnotationType.SoundRec: prefix = persistentData.soundRecordingPrefix; break;
					default: throw new ArgumentOutOfRangeException("GenerateAnnotationName: Unknown type: " + annotationType.ToString());
				}
				int counter = this.GetAnnotationCounter(annotationType);
				bool first = true;
				// Tries at most 999 candidates. Example: with prefix P and stored counter 3, if P3
				// is taken and P4 is free, the result is "P4" and 4 is stored. The stored number
				// is the one returned, so a later call starts there and moves on once P4 exists.
				for (int i = 0; i < 999; i ++)
				{
					name = prefix + counter.ToString();
					if (this.Annotations[name] == null)
						break;
					// Past 999 the counter wraps to 1 once; a second overflow is not wrapped, so
					// numbers above 999 can then be tried.
					if (++counter > 999)
					{
						if (first)
						{
							first = false;
							counter = 1;
						}
					}
				}
				// Stores the number of the returned name.
				this.SetAnnotationCounter(annotationType, counter);
				return name;
			}
		}

		#endregion

		#region Calculating disk space
	
		/// <summary>
		/// Returns how much space is available on the device
		/// </summary>
		public virtual long AvailableSpace
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();
					// Reports the figure for the storage device behind the folder, not the space
					// used by this relation.
					return storageFolder.Device.AvailableSpace;
				}
			}
		}

		/// <summary>
		/// Returns the total space of the device
		/// </summary>
		public virtual long TotalSpace
		{
			get
			{
				lock (persistentData.lockObject)
				{
					if (null == storageFolder)
						NodeDeleted();
					// Comes from the same source as AvailableSpace: the device behind the storage
					// folder.
					return storageFolder.Device.TotalSpace;
				}
			}
		}

		#endregion

	}
}
