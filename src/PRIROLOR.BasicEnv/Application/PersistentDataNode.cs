/*
 * Represents one folder-backed node of a persistent data tree and maps it onto an IStorageFolder
 * plus two annotation groups read from that folder. The folder name is parsed into a node name, a
 * template type and a valid flag, and Path and FullPath are built from the parent job chain.
 * Annotations are loaded lazily from the external group, and every create, delete or rename
 * updates the in-memory collection, the storage group and the saved group together before raising
 * change events through persistentData. A null storageFolder marks a node that has been deleted or
 * disposed, and most members then throw through NodeDeleted.
 */
namespace PRIROLOR.BasicEnv.Application {
	using System;
	using System.Threading;
	using PRIROLOR.BasicEnv.Storage;

	/// <summary>
	/// Node locking, naming and annotation bookkeeping live here, while copy, move and rename are
	/// left to derived classes.
	/// </summary>
	abstract class PersistentDataNode : PersistentDataLockableObject, IDisposable, IPersistentDataNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject, IPersistentDataNodeAnnotationContainerSupport {

		#region [Members]

		/// <summary>
		/// A node name that starts with this prefix is hidden: IsHidden tests for it and Name
		/// strips it out.
		/// </summary>
		public const string					HiddenPrefix					= ".$@¤£";
		internal const string				JobFolderExtension				= ".Job";
		internal const string				ProjectFolderExtension			= ".Project";
		internal const string				FunctionFolderExtension			= ".F";
		
		/// <summary>
		/// Static, so it is shared by every node; while it is non-null, InternalDeleteAnnotation
		/// skips the "directly deleted" events.
		/// </summary>
		internal static object				topNodeDeleted;
		
		/// <summary>
		/// Stays null until the Annotations getter first builds it from externalAnnotationGroup.
		/// </summary>
		private PersistentDataAnnotationCollection	annotations;

		protected object					userObject;
		private bool						disposed							= false;

		protected string					templateTypeName;

		protected bool						isValid;
		protected string					nodeName;
		/// <summary>
		/// Cache filled by the first Path read and reused after that.
		/// </summary>
		protected string					nodePath;
		
		// guaranteed by PersistentDataDevice: is not null, and points to the folder that has already been opened
		protected IStorageFolder			storageFolder;
		
		// folder annotations: set by derived class
		protected IStorageAnnotationGroup	internalAnnotationGroup;

		// annotations of the job that owns the node or of the device if the node is a job: set by derived class
		protected IStorageAnnotationGroup	externalAnnotationGroup;

		protected PersistentDataDevice		device;
		protected PersistentDataJob			parentJob;
		#endregion

		#region [Methods] Declaration
		#region Abstract
		public abstract IPersistentDataNode	CopyTo(IPersistentDataJob newParentJob);
		public abstract IPersistentDataNode	CopyTo(IPersistentDataJob newParentJob, string newName);
		public abstract IPersistentDataNode	MoveTo(IPersistentDataJob newParentJob);
		public abstract IPersistentDataNode	MoveTo(IPersistentDataJob newParentJob, string newName);
		public abstract void				Rename(string newName);
		#endregion

		/// <summary>
		/// device is dereferenced in the base call before any check, so it must not be null; a null
		/// storageFolder throws ArgumentNullException.
		/// </summary>
		internal PersistentDataNode(PersistentDataObjectType objectType, IStorageFolder storageFolder, PersistentDataDevice device, PersistentDataJob parentJob)
			: base((PersistentData) device.PersistentData, objectType){

			if (storageFolder == null)
				throw new ArgumentNullException("storageFolder", "Storage folder must not be null in node constructor");

			this.storageFolder	= storageFolder;
			this.parentJob		= parentJob;
			this.device			= device;

			// Left null so that Annotations loads lazily on first access.
			annotations			= null;
			
			// internal annotations are expected in all cases
			internalAnnotationGroup = storageFolder.GetAnnotationGroup("IAnnotations");

			// external annotations are expected except for jobs (i.e. the storageFolder is a device): set by derived class
			externalAnnotationGroup = storageFolder.GetAnnotationGroup("EAnnotations");

			// An unknown folder suffix throws here, so no node can be built over such a folder.
			GetNodeNameAndTemplateType(storageFolder.Name, out this.nodeName, out this.templateTypeName, out this.isValid);
		}
		
		/// <summary>
		/// Same as the first constructor, except that the given name replaces the parsed node name;
		/// templateTypeName and isValid still come from the folder name.
		/// </summary>
		internal PersistentDataNode(PersistentDataObjectType objectType, IStorageFolder storageFolder, PersistentDataDevice device, PersistentDataJob parentJob, string name)
			: base((PersistentData) device.PersistentData, objectType) {

			if (storageFolder == null)
				throw new ArgumentNullException("storageFolder", "Storage folder must not be null in node constructor");

			this.storageFolder				= storageFolder;
			this.parentJob					= parentJob;
			this.device						= device;

			annotations						= null;
			// internal annotations are expected in all cases
			internalAnnotationGroup					= storageFolder.GetAnnotationGroup("IAnnotations");

			// external annotations are expected except for jobs (i.e. the storageFolder is a device): set by derived class
			externalAnnotationGroup					= storageFolder.GetAnnotationGroup("EAnnotations");

			GetNodeNameAndTemplateType(storageFolder.Name, out this.nodeName, out this.templateTypeName, out this.isValid);
			
			this.nodeName					= name;
		}

		/// <summary>
		/// "Survey.Job" gives name "Survey" and no template. "Plan.Road.Project" gives name "Plan"
		/// and template "Road", valid. "Plan.!Road.Project" gives the same name and template but
		/// not valid. "Area.F" gives name "Area". Any other suffix throws
		/// InvalidOperationException.
		/// </summary>
		protected void GetNodeNameAndTemplateType(string folderName, out string nodeName, out string templateTypeName, out bool isValid) {
			if (folderName.EndsWith(JobFolderExtension)) {
				// Only the trailing extension is removed.
				nodeName			= folderName.Substring(0, folderName.Length - JobFolderExtension.Length);
				templateTypeName	= null;
				isValid				= true;
			}
			else if (folderName.EndsWith(ProjectFolderExtension)) {
				string s			= folderName.Substring(0, folderName.Length - ProjectFolderExtension.Length);
				// The last dot splits the name, so "A.B.C.Project" gives name "A.B" and template
				// "C".
				int dotIndex		= s.LastIndexOf('.');

				// "Road.Project" (no dot, -1) and ".Road.Project" (dot at 0) both throw, because
				// no name would be left before the template.
				if (dotIndex <= 0)
					throw new ArgumentOutOfRangeException("PersistentDataNode: Malformed folder name: " + folderName);

				nodeName			= s.Substring(0, dotIndex);
				templateTypeName	= s.Substring(dotIndex + 1);

				// A leading "!" on the template marks the project as not valid, and it is removed
				// from the stored template name.
				if (templateTypeName.StartsWith("!")) {
					isValid					= false;
					templateTypeName		= templateTypeName.Substring(1);
				}
				else {
					isValid					= true;
				}
			}
			else if (folderName.EndsWith(FunctionFolderExtension)) {
				nodeName				= folderName.Substring(0, folderName.Length - FunctionFolderExtension.Length);
				templateTypeName		= null;
				isValid					= true;
			}

			else
				throw new InvalidOperationException("PersistentDataNode: Invalid object type: " + objectType);
		}

		/// <summary>
		/// Builds a folder name from its parts; for a Project it reverses the parsing above, so
		/// ("Plan", "Road", false) gives "Plan.!Road.Project". Source, Receiver and Relation use
		/// the ".S", ".R" and ".M" suffixes.
		/// </summary>
		protected string GetFolderName(PersistentDataObjectType objectType, string nodeName, string templateTypeName, bool isValid) {

			switch (objectType) {
				case PersistentDataObjectType.Job:		return nodeName + JobFolderExtension;

				case PersistentDataObjectType.Project:	if (isValid)
															return nodeName + "." + templateTypeName + ProjectFolderExtension;
														return nodeName + ".!" + templateTypeName + ProjectFolderExtension;
				
				case PersistentDataObjectType.Source:	return nodeName + ".S";
				
				case PersistentDataObjectType.Receiver:	return nodeName + ".R";
				
				case PersistentDataObjectType.Relation:	return nodeName + ".M";
				
				default:				throw new InvalidOperationException("PersistentDataNode: Invalid object type: " + objectType);
			}
		}
		#endregion

		/// <summary>
		/// The finalizer passes false, so it only sets the disposed flag and never touches the
		/// storage objects.
		/// </summary>
		~PersistentDataNode() {
			Dispose(false);
		}

		#region IDisposable Member

		public void Dispose(){
			// Finalization is suppressed before cleanup runs, so the finalizer does not repeat it.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		#endregion

		#region [Methods] 

		/// <summary>
		/// Locks on the instance so that a second call, or a call racing with another thread, does
		/// its work once. Once storageFolder is null, members that check it throw through
		/// NodeDeleted.
		/// </summary>
		protected internal virtual void Dispose(bool disposing) {

			lock(this){
				if (!this.disposed){
					if (disposing){
						// the PersistentData and the PersistentDataDevice are disposed elsewhere
						
						if (this.storageFolder != null){
							// make sure that StorageFolder.Device.Dispose is not called
							this.storageFolder	= null;
						}
						
						// Annotation groups are saved on dispose; after Delete they are null, so
						// this step is skipped.
						if (this.internalAnnotationGroup != null)
							CheckSaveAnnotations(this.internalAnnotationGroup);

						if (this.externalAnnotationGroup != null)
							CheckSaveAnnotations(this.externalAnnotationGroup);
					}
					
					this.disposed = true;
				}
			}
		}
		#endregion

		#region [Methods] Overriden

		/// <summary>
		/// Two nodes are equal only when they have the same runtime type, the same storage folder
		/// full path and the same device Guid.
		/// </summary>
		public override bool Equals(object obj){
			if (obj == null)
				return false;

			if (obj.GetType() != GetType())
				return false;

			PersistentDataNode node = (PersistentDataNode) obj;

			if (this.storageFolder.FullPath != node.storageFolder.FullPath)
				return false;

			if (device.Guid != node.device.Guid)
				return false;

			return true;
		}

		public override int GetHashCode(){
			return base.GetHashCode();
		}
		#endregion

		#region [Methods] Events
		
		/// <summary>
		/// All node events go to the shared persistentData, which delivers them to listeners.
		/// </summary>
		protected void OnChanged(												
					PersistentDataObjectType	objectType,
					object						changedObject,		// for each object type this is an instance of a class as given in the event sink (Job, IPersistentDataNode, or IPersistentDataAnnotation)
					object						eventType,			// PersistentDataJobEventType, PersistentDataProjectEventType, or PersistentDataAnnotationEventType
					string						oldFullPath,		// may be null
					object						userObject			// user object of this job, project or annotation
			) {

			persistentData.OnChanged(objectType, changedObject, eventType, oldFullPath, userObject);
		}
		#endregion

		#region [Methods] Error

		/// <summary>
		/// Called by the guards that find storageFolder null; it always throws.
		/// </summary>
		protected void NodeDeleted() {
			throw new Exception("PersistentDataNode: This node has been deleted");
		}		
		#endregion

		#region [Properties] 
		
		public PersistentDataObjectType ObjectType {
			get {
				// No lock required: objectType is a constant here
				return objectType;
			}
		}

		/// <summary>
		/// Built recursively from the parent chain and cached. The root (no parent job) is "\", a
		/// child of the root is "\Site", and a child of "\Site" is "\Site\Zone".
		/// </summary>
		public virtual string Path {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					if (this.nodePath == null) {
						if (this.parentJob == null)
							this.nodePath = @"\";
						else {
							string parentPath	= this.parentJob.Path;
							if (parentPath == @"\")
								this.nodePath	= @"\" + this.nodeName;
							else
								this.nodePath	= parentPath + @"\" + this.nodeName;
						}
					}

					return this.nodePath;
				}
			}
		}

		public string FullPath {
			get {
				lock(persistentData.lockObject) {
					// Gives "user@{guid}:\Site", where the "B" format puts the Guid in braces with
					// hyphens.
					return Device.User.Name + "@" + Device.Guid.ToString("B") + ":" + Path;
				}
			}
		}
		
		public string Name {
			get {
				if (this.storageFolder == null)
					NodeDeleted();

				if (IsHidden)
					return nodeName.Replace(HiddenPrefix, "");
				return this.nodeName;
			}
		}

		public IPersistentDataJob ParentJob {
			get {
				// guaranteed by the constructor: is not null
				return this.parentJob;
			}
		}
		
		/// <summary>
		/// Reads the device's space without taking persistentData.lockObject.
		/// </summary>
		public virtual long AvailableSpace {
			get {
				if (this.storageFolder == null)
					NodeDeleted();

				return this.storageFolder.Device.AvailableSpace;
			}
		}

		public virtual long TotalSpace {
			get {
				if (this.storageFolder == null)
					NodeDeleted();

				return this.storageFolder.Device.TotalSpace;
			}
		}

		public IPersistentDataDevice Device {
			get {
				// guaranteed by PersistentDataDevice and by the constructor: is not null
				return this.device;
			}
		}

		public IStorageFolder StorageFolder	{
			get {
				if (this.storageFolder == null)
					NodeDeleted();

				// guaranteed by PersistentDataDevice and by the constructor: is not null
				return this.storageFolder; 
			}

			set	{ 
				this.storageFolder = value; 
			}
		}
		#endregion

		#region [Methods] Annotations

		/// <summary>
		/// Runs under the data lock and throws ArgumentOutOfRangeException for a name
		/// persistentData rejects. The new annotation is added to the collection before the storage
		/// group entry is created. If the collection is still unloaded, that first access loads it
		/// from the group, so the entry must not exist yet or it would be loaded and then added a
		/// second time.
		/// </summary>
		public IPersistentDataAnnotation CreateAnnotationBegin(string name, PersistentDataAnnotationType annotationType) {
			lock(persistentData.lockObject) {
				if (!persistentData.IsValidName(name))
					throw new ArgumentOutOfRangeException("CreateAnnotationBegin: Invalid name: '" + name + "'");

				PersistentDataAnnotation annotation = new PersistentDataAnnotation(name, annotationType, this);
				((PersistentDataAnnotationCollection) this.Annotations).Add(annotation);

				string fileName					= name + PersistentDataAnnotation.Extension(annotationType);
				// An existing file with the same name is reused, not replaced.
				IStorageFile file				= storageFolder.GetFile(fileName);
				if (file == null) {
					file						= storageFolder.CreateFile(fileName);
				}
				annotation.StorageFile			= file;
				
				string fileNameThumbnail		= name + PersistentDataAnnotation.Extension(PersistentDataAnnotationType.Thumbnail);
				// The thumbnail file is only looked up, never created, so StorageFileThumbnail may
				// be null.
				file							= storageFolder.GetFile(fileNameThumbnail);
				annotation.StorageFileThumbnail	= file;
				
				externalAnnotationGroup.NewAnnotation(
					name, 
					annotationType.ToString(), 
					null,
					fileName
				);

				// Saved at once so that the storage group matches the in-memory collection.
				CheckSaveAnnotations(externalAnnotationGroup);
				
				return annotation;
			}
		}

		/// <summary>
		/// Removes the annotation from the collection, the storage group and disk under the lock,
		/// then raises events outside it. The annotation's full path is read first, while it still
		/// resolves.
		/// </summary>
		public void InternalDeleteAnnotation(IPersistentDataAnnotation annotation) {

			string fullPath;
			lock(persistentData.lockObject) {
				fullPath = annotation.FullPath;
			
				((PersistentDataAnnotationCollection) this.Annotations).Remove(annotation);

				// get the storage representation
				IStorageAnnotation storageAnnotation = this.externalAnnotationGroup.GetAnnotation(annotation.Name);

				// and remove the annotation itself
				this.externalAnnotationGroup.Annotations.Remove(storageAnnotation);

				CheckSaveAnnotations(externalAnnotationGroup);

				// File deletion follows the saved group update, and the thumbnail is deleted only
				// when HasThumbnail says it exists.
				if (annotation.StorageFile != null)
					annotation.StorageFile.Delete(false);

				if (annotation.HasThumbnail && annotation.StorageFileThumbnail != null)
					annotation.StorageFileThumbnail.Delete(false);
			}

			// A job raises job event types and any other node raises project event types. The
			// job's AnnotationDeleted event carries this node's FullPath, while the other events
			// carry the annotation path read earlier.
			if (objectType == PersistentDataObjectType.Job) {
				OnChanged(
					objectType,
					this,
					PersistentDataJobEventType.AnnotationDeleted,
					this.FullPath,
					annotation.UserObject
				);

				if (topNodeDeleted == null) {
					OnChanged(
						objectType,
						this,
						PersistentDataJobEventType.AnnotationDirectlyDeleted,
						fullPath,
						annotation.UserObject
					);
				}
			}
			else {
				OnChanged(
					objectType,
					this,
					PersistentDataProjectEventType.AnnotationDeleted,
					fullPath,
					annotation.UserObject
				);
				
				if (topNodeDeleted == null) {
					OnChanged(
						objectType,
						this,
						PersistentDataProjectEventType.AnnotationDirectlyDeleted,
						fullPath,
						annotation.UserObject
					);
				}
			}
		}
		
		/// <summary>
		/// Updates only the storage group and the annotation's name, by replacing the old group
		/// entry with a new one under newName.
		/// </summary>
		public void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName) {

			string newFileName, oldFileName;	// entire file name including extensions

			lock(persistentData.lockObject) {
				newFileName = newName + PersistentDataAnnotation.Extension(annotation.Type);
				// This string, the node's full path plus "!" and the old name, is passed as the
				// old full path of the Renamed event.
				oldFileName = this.FullPath + "!" + oldName;

				// get the storage representation
				IStorageAnnotation storageAnnotation = this.externalAnnotationGroup.GetAnnotation(oldName);

				this.externalAnnotationGroup.Annotations.Remove(storageAnnotation);

				this.externalAnnotationGroup.NewAnnotation(
					newName, 
					annotation.Type.ToString(), 
					null,
					newFileName
				);

				CheckSaveAnnotations(externalAnnotationGroup);

				// finally rename the annotation
				annotation.Rename(newName);
			}

			// Raised after the lock is released, with the annotation rather than the node as
			// sender.
			OnChanged(
				PersistentDataObjectType.Annotation,
				annotation,						// sender = annotation !!!
				PersistentDataAnnotationEventType.Renamed,
				oldFileName,
				annotation.UserObject
			);
		}
		
		/// <summary>
		/// Built once from the external group's entries and cached. Later changes stay in sync only
		/// because they go through Add or Remove here as well as the group.
		/// </summary>
		public IPersistentDataAnnotationCollection Annotations	{
			get {
				lock(persistentData.lockObject) {
					if (this.annotations == null) {
						// initialize annotations
						annotations					= new PersistentDataAnnotationCollection();
						IStorageAnnotationCollection storageAnnotations	= externalAnnotationGroup.Annotations;
						int count					= storageAnnotations.Count;
						for (int i = 0; i < count; i++) {
							IStorageAnnotation storageAnnotation = storageAnnotations[i];

							PersistentDataAnnotation annotation = new PersistentDataAnnotation(
								storageAnnotation.Name, 
								storageAnnotation.Type, 
								storageAnnotation.Value, 
								this
							);

							annotations.Add(annotation);
						}
					}

					return this.annotations;
				}
			}
		}

		/// <summary>
		/// Asks the storage group directly, without the lock and without loading the collection.
		/// </summary>
		public bool HasAnnotations {
			get { 
				return (this.externalAnnotationGroup != null && this.externalAnnotationGroup.HasAnnotations);
			}
		}
		
		/// <summary>
		/// Counters are kept in the internal group under names such as "SoundAnnotationCounter". A
		/// missing entry counts as 1, and a stored value that is not an integer makes int.Parse
		/// throw.
		/// </summary>
		public int GetAnnotationCounter(PersistentDataAnnotationType annotationType) {
			lock(persistentData.lockObject) {
				if (this.storageFolder == null)
					NodeDeleted();

				IStorageAnnotation annotation	= internalAnnotationGroup.GetAnnotation(annotationType.ToString() + "AnnotationCounter");				
				if (annotation == null)
					return 1;

				return int.Parse(annotation.Value);
			}
		}

		/// <summary>
		/// Nothing is saved when the stored value already equals the new one. A missing entry is
		/// created and then saved.
		/// </summary>
		public void SetAnnotationCounter(PersistentDataAnnotationType annotationType, int newCounter) {
			lock(persistentData.lockObject) {
				if (this.storageFolder == null)
					NodeDeleted();

				string name		= annotationType.ToString() + "AnnotationCounter";
				string value	= newCounter.ToString();
				IStorageAnnotation annotation	= internalAnnotationGroup.GetAnnotation(name);				
				if (annotation == null)
					annotation	= internalAnnotationGroup.NewAnnotation(name, null, null, value);
				else {
					if (annotation.Value == value)
						return;

					annotation.Value		= value;
				}

				CheckSaveAnnotations(internalAnnotationGroup);
			}
		}

		/// <summary>
		/// Starts at the stored counter and tries prefix+counter until a name is free, for at most
		/// 999 tries, wrapping from 999 back to 1. With prefix "T" and counter 5, if "T5" is taken
		/// and "T6" is free, the method returns "T6" and stores 6. If all 999 tries find a taken
		/// name, the last name tried is returned.
		/// </summary>
		public string GenerateAnnotationName(PersistentDataAnnotationType annotationType) {
			lock(persistentData.lockObject) {

				string generatedName				= null;
				string prefix						= null;

				switch (annotationType) {
					case PersistentDataAnnotationType.Sound:		prefix = persistentData.soundAnnotationPrefix;		break;
					case PersistentDataAnnotationType.Text:			prefix = persistentData.textAnnotationPrefix;		break;
					case PersistentDataAnnotationType.SoundRec:		prefix = persistentData.soundRecordingPrefix;		break;
					case PersistentDataAnnotationType.Image:			prefix = persistentData.imageAnnotationPrefix;		break;
					default:										throw new ArgumentOutOfRangeException("GenerateAnnotationName: Unknown type: " + annotationType);
				}

				// The lock is re-entrant, so these nested calls that take
				// persistentData.lockObject again do not block.
				int counter							= GetAnnotationCounter(annotationType);

				for (int i = 0; i < 999; i++) {
					generatedName					= prefix + counter;

					if (Annotations[generatedName] == null)
						break;

					counter++;
					if (counter > 999)
						counter						= 1;
				}

				// The stored counter is the name just returned, not the next one, so the next call
				// tries it first and moves on if it is taken.
				SetAnnotationCounter(annotationType, counter);

				return generatedName;
			}
		}
		#endregion

		#region [Methods] FileSystem
		/// <summary>
		/// This property and the three time properties below pass straight through to the storage
		/// folder under the data lock, after the deleted check.
		/// </summary>
		public virtual DateTime CreationTimeUtc {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					return this.storageFolder.CreationTimeUtc;
				}
			}

			set	{
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					this.storageFolder.CreationTimeUtc = value;
				}
			}
		}

		public virtual DateTime CreationTime {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					return this.storageFolder.CreationTime;
				}
			}

			set	{
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					this.storageFolder.CreationTime = value;
				}
			}
		}

		public virtual DateTime LastWriteTimeUtc {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					return this.storageFolder.LastWriteTimeUtc;
				}
			}

			set {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					this.storageFolder.LastWriteTimeUtc = value;
				}
			}
		}

		public virtual DateTime LastWriteTime {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					return this.storageFolder.LastWriteTime;
				}
			}

			set {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					this.storageFolder.LastWriteTime = value;
				}
			}
		}

		public virtual long Size {
			get {
				lock(persistentData.lockObject) {
					if (this.storageFolder == null)
						NodeDeleted();

					return this.storageFolder.Size;
				}
			}
		}

		public bool IsHidden {
			get {
				return nodeName.IndexOf(HiddenPrefix) == 0;
			}
		}

		/// <summary>
		/// Deletes the annotations, then the folder, then clears the storage references so that
		/// later access throws through NodeDeleted and Dispose has nothing to save.
		/// </summary>
		public virtual void Delete() {

			// delete annotations
			while (this.Annotations.Count > 0){
				// The loop ends only because each annotation's Delete removes it from this
				// collection; if an entry stayed, index 0 would never change.
				this.Annotations[0].Delete();
			}

			// delete the actual object
			this.storageFolder.Delete(true);

			// dont call dispose to trigger events since this is a planned delete operation
			this.storageFolder					= null;
			this.internalAnnotationGroup		= null;
			this.externalAnnotationGroup		= null;
		}
		#endregion

		#region [Methods] Storage

		/// <summary>
		/// Returns whatever string the storage folder gives for the access. Each call must be
		/// paired with EndDiskAccess.
		/// </summary>
		public string BeginDiskAccess(System.IO.FileAccess access) {
			string toReturn;
			lock(persistentData.lockObject) {
				toReturn = this.storageFolder.BeginDiskAccess(access);
			}
			return toReturn;
		}
		
		public void EndDiskAccess(bool wasModified) {
			lock(persistentData.lockObject) {
				this.storageFolder.EndDiskAccess(wasModified);
				// After a modifying access the annotation groups are reloaded, since their files
				// may have changed on disk.
				if (wasModified)
					Refresh();
			}
		}
		
		/// <summary>
		/// Null checks are needed because Delete clears both groups.
		/// </summary>
		internal virtual void Refresh() {
			if (internalAnnotationGroup != null)
				internalAnnotationGroup.LoadAnnotations();

			if (externalAnnotationGroup != null)
				externalAnnotationGroup.LoadAnnotations();
		}
		#endregion
		#region [] PersistentData
		public IPersistentData PersistentData {
			get { 
				return this.persistentData; 
			}
		}
		#endregion

		#region [Methods] UserObject

		public object UserObject {
			get {
				return this.userObject;
			}

			set {
				this.userObject = value;
			}
		}
		#endregion

		#region [Overriden] Lock

		/// <summary>
		/// Takes a shared lock on the parent job, or on the device for a top node, before this
		/// node's own lock, so the parent cannot be deleted while a child is locked. Each
		/// successful call must be matched by one InternalUnlock.
		/// </summary>
		public override bool InternalLock(PersistentDataLockType lockType) {

			if (!LockPossible(lockType))
				return false;

			// optionally lock the parent first
			if (parentJob != null) {
				if (!parentJob.InternalLock(PersistentDataLockType.Shared))
					return false;
			}
			else if (!device.InternalLock(PersistentDataLockType.Shared))
				return false;
			
			// this lock prevents the node from being deleted
			return base.InternalLock(lockType);
		}

		/// <summary>
		/// Releases the parent's shared lock and then this node's lock, matching what InternalLock
		/// took.
		/// </summary>
		public override void InternalUnlock(PersistentDataLockType lockType) {

			if (parentJob != null)
				parentJob.InternalUnlock(PersistentDataLockType.Shared);
			else
				device.InternalUnlock(PersistentDataLockType.Shared);

			base.InternalUnlock(lockType);
		}
		#endregion

		#region [Methods] protected Tools

		private void CheckSaveAnnotations(IStorageAnnotationGroup annotationGroup) {
			// Passes true to the save only when the IgnoreWriteOnReadOnlyDevice flag is set on
			// persistentData.
			annotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
		}
		#endregion
	}
}
