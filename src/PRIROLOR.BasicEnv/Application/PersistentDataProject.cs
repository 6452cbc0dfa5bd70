/*
 * Represents one project in a tree of persistent data nodes, stored as a storage folder under a
 * parent job. Most project properties live as named annotations in the internal annotation group
 * and are read and written under the shared persistentData.lockObject. Each change is written
 * immediately unless Buffered is on; turning Buffered off writes everything at once. The folder
 * name comes from GetFolderName over the node name, the template type name and the validity flag,
 * so changing any of these renames the folder. Copy, move, rename and delete update the parent
 * job's project collection, then raise change events after the lock is released.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.IO;
	using System.Collections;
	using PRIROLOR.BasicEnv.Storage;
	
	/// <summary>
	/// Nearly every member first checks storageFolder and calls NodeDeleted when it is null,
	/// because MoveTo and deletion leave this instance without a folder.
	/// </summary>
	internal class PersistentDataProject : PersistentDataNode, IPersistentDataProject
	{
		#region Project specific constants
		/// <summary>
		/// The metadata file is looked up by its lowercased name, so GetFile receives
		/// "metadata.xml".
		/// </summary>
		private string mdFileName = "MetaData.xml".ToLower(); // File name of the metadata file
		#endregion

		#region Internal variables
		/// <summary>
		/// When true, the annotation setters only change values in memory, and nothing is saved
		/// until Buffered is set back to false.
		/// </summary>
		protected bool isBuffered;
		internal PersistentDataProjectCollection parentProjectCollection;
		/// <summary>
		/// Created on first access to Metadata and bound to the storage folder this project had at
		/// that moment.
		/// </summary>
		private IPersistentDataMetadata metadata;
		#endregion


		#region Internal - Constructor
		internal PersistentDataProject(IStorageFolder projectFolder, PersistentDataDevice device, PersistentDataJob parentJob)
			: base(PersistentDataObjectType.Project, projectFolder, device, parentJob)
		{
		}
		#endregion

		#region Project Information
		/// <summary>
		/// A missing, null or empty annotation reads as 0. Any other stored text goes to int.Parse,
		/// so a non-numeric value throws.
		/// </summary>
		public int CompatibilityVersion {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation;
			annotation = internalAnnotationGroup.GetAnnotation ("CompatibilityVersion");
				return (annotation == null || annotation.Value == null || annotation.Value == "" ? 0 : int.Parse(annotation.Value));
			} }
			set { lock(persistentData.lockObject) { 
				// The number is stored and compared as its decimal text: setting 3 when "3" is
				// already stored returns early without saving.
				string strValue = value.ToString();
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("CompatibilityVersion");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("CompatibilityVersion", null, null, strValue);
				else {
					// An unchanged value returns before the save, so repeated sets do not touch
					// storage.
					if (annotation.Value == strValue) return;
					annotation.Value = strValue;
				}
				// The argument to SaveAnnotations is true only when the
				// IgnoreWriteOnReadOnlyDevice flag is set in persistentData.Flags.
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// Reads as null when the annotation is missing. TemplateType is different and reads as ""
		/// in that case.
		/// </summary>
		public string EnvVersion {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("EnvVersion");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("EnvVersion");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("EnvVersion", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// Setting IsValid renames the folder, because validity is part of the folder name. Only
		/// after that are the project Created and job ProjectAdded events raised, so listeners see
		/// the final path. This method takes no lock itself; the IsValid setter takes one.
		/// </summary>
		public void CreateProjectEnd()
		{
			storageFolder.Refresh();
			IsValid = true;
			OnChanged (PersistentDataObjectType.Project, this, PersistentDataProjectEventType.Created, FullPath, null);
			OnChanged (PersistentDataObjectType.Job, ParentJob, PersistentDataJobEventType.ProjectAdded, FullPath, null);
		}
		/// <summary>
		/// A missing annotation reads as "" here, not null.
		/// </summary>
		public string TemplateType {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplateType");
				return (annotation == null ? "" : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplateType");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("TemplateType", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// This value is not an annotation: it is part of the folder name, so a change renames the
		/// folder through GetFolderName. The getter takes no lock.
		/// </summary>
		public string TemplateTypeName {
			get { 
				if (storageFolder == null) NodeDeleted ();
				return templateTypeName; 
			}
			set { lock (persistentData.lockObject) {
				string folderName;
				if (storageFolder == null) NodeDeleted ();
				if (value == templateTypeName) return;
				templateTypeName = value;
				folderName = GetFolderName (objectType, nodeName, templateTypeName, isValid);
				storageFolder.Rename (folderName);
			} }
	}
		/// <summary>
		/// Like TemplateTypeName, validity is encoded in the folder name, so only a real change
		/// triggers a folder rename.
		/// </summary>
		public bool IsValid {
			get { 
				if (storageFolder == null) NodeDeleted();
				return isValid;
			}
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				if (value == isValid) return;
				isValid = value;
				string folderName = GetFolderName(objectType, nodeName, templateTypeName, isValid);
				storageFolder.Rename(folderName);
			} }
		}
		public string TemplateTypeVersion {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation;
				annotation = internalAnnotationGroup.GetAnnotation("TemplateTypeVersion");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation;
				annotation = internalAnnotationGroup.GetAnnotation("TemplateTypeVersion");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("TemplateTypeVersion", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// Same annotation pattern as the other string properties, but the setter also raises
		/// TemplatePathChanged.
		/// </summary>
		public string TemplatePath {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplatePath");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplatePath");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("TemplatePath", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} 
			// The event is raised after the lock is released. An unchanged value has already
			// returned inside the lock, so it raises no event. A buffered change still raises one.
			OnChanged (PersistentDataObjectType.Project, this, PersistentDataProjectEventType.TemplatePathChanged, FullPath, userObject);
		} }
		public string TemplateName {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplateName");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("TemplateName");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("TemplateName", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		public string InstrumentType {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("InstrumentType");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("InstrumentType");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("InstrumentType", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// Only a missing annotation maps to 0; any stored value, empty included, is handed to
		/// int.Parse.
		/// </summary>
		public int InstrumentSerialNumber {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("InstrumentSerialNumber");
				return (annotation == null ? 0 : int.Parse(annotation.Value));
			} }
			set { lock(persistentData.lockObject) { 
				string strValue = value.ToString();
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("InstrumentSerialNumber");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("InstrumentSerialNumber", null, null, strValue);
				else {
					if (annotation.Value == strValue) return;
					annotation.Value = strValue;
				}
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		public string ApplicationDescription {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ApplicationDescription");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ApplicationDescription");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("ApplicationDescription", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		/// <summary>
		/// As with TemplatePath, LastTaskChanged is raised outside the lock, and only when the
		/// stored value actually changed.
		/// </summary>
		public string LastTask {
			get { lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("LastTask");
				return (annotation == null ? null : annotation.Value);
			} }
			set { lock(persistentData.lockObject) { 
				if (storageFolder == null)
					NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("LastTask");
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation("LastTask", null, null, value);
				else {
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered) 
					internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			}
			OnChanged (PersistentDataObjectType.Project, this, PersistentDataProjectEventType.LastTaskChanged, FullPath, userObject);
		} }
		/// <summary>
		/// Reading this property creates UI.xml in the project folder when it does not exist yet,
		/// so even a read can write to storage.
		/// </summary>
		public IStorageFile UI { get { lock(persistentData.lockObject) { 
			IStorageFile file;
			if (storageFolder == null) NodeDeleted ();
			file = storageFolder.GetFile ("UI.xml");
			if (file == null) file = storageFolder.CreateFile ("UI.xml");
			return file;
		} } }
		#endregion

		#region Delete
		/// <summary>
		/// Marks this project as the start of the delete chain unless an outer delete has already
		/// set topNodeDeleted. It then removes the project from the parent job's collection before
		/// base.Delete runs. Throws InvalidOperationException when there is no parent job.
		/// </summary>
		internal void DeleteNoEvent()
		{
			if (storageFolder == null) NodeDeleted();
			if (parentJob == null) throw new InvalidOperationException("Delete: Cannot delete the project");
			if (topNodeDeleted == null) topNodeDeleted = this;
			((PersistentDataProjectCollection)(parentJob.Projects)).Remove(this);
			base.Delete();
		}
		/// <summary>
		/// FullPath is captured inside the lock before deletion and used for the events afterwards.
		/// ProjectDeleted is always raised. ProjectDirectlyDeleted is raised only when this project
		/// started the chain. On any exception topNodeDeleted is cleared and the exception is
		/// rethrown, so a later delete can start a new chain.
		/// </summary>
		public override void Delete() { try {
				string oldPath; 
				lock (persistentData.lockObject) {
					oldPath = FullPath;
					DeleteNoEvent();
				}
				OnChanged (PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDeleted, oldPath, userObject);
				if (topNodeDeleted == this) {
					topNodeDeleted = null;
					OnChanged (PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDirectlyDeleted, oldPath, userObject);
				}
			} catch { topNodeDeleted = null; throw; }
		}
		#endregion

		#region Copy and Move
		/// <summary>
		/// Copies the folder under its current name into the target job's folder. It then finds the
		/// copy by StorageFolder.Name and wraps it with AddExistingProject. The source project is
		/// left unchanged, and the duplicate check uses Name, not the folder name.
		/// </summary>
		public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob) { 
			PersistentDataProject newProject; IStorageFolder jobFolder, projFolder;
			lock (persistentData.lockObject) {
				if (newParentJob.Projects[Name] != null)
					throw new InvalidOperationException ("CopyTo: Project with name does already exist: " + Name);
				// Copy the project folder
				jobFolder = newParentJob.StorageFolder;
				storageFolder.CopyTo (jobFolder);
				// Then make a new project object
				projFolder = jobFolder.GetFolder (StorageFolder.Name);
				newProject = ((PersistentDataJob)newParentJob).AddExistingProject (projFolder);
			}
			OnChanged (PersistentDataObjectType.Project, newProject, PersistentDataProjectEventType.Created, newProject.FullPath, null);
			OnChanged (PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, newProject.FullPath, null);
			return newProject;
		}
		/// <summary>
		/// The new folder name combines newName with this project's template type name and
		/// validity. The copy therefore keeps both, and only its node name differs. The name is
		/// checked with IsValidName before any storage work.
		/// </summary>
		public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob, string newName) { 
			PersistentDataProject newProject;
			string folderName; IStorageFolder jobFolder, projFolder;
			lock (persistentData.lockObject) { 
				if (!persistentData.IsValidName(newName))
					throw new ArgumentOutOfRangeException ("CopyTo: Invalid name: '" + newName + "'");
				if (newParentJob.Projects[newName] != null)
					throw new InvalidOperationException ("CopyTo: Project with name does already exist: " + newName);
				folderName = GetFolderName (objectType, newName, templateTypeName, isValid);
				// Copy the project folder
				jobFolder = newParentJob.StorageFolder;
				storageFolder.CopyTo (jobFolder, folderName);
				// Then make a new project object
				projFolder = jobFolder.GetFolder (folderName);
				newProject = ((PersistentDataJob)newParentJob).AddExistingProject(projFolder);
			}
			OnChanged (PersistentDataObjectType.Project, newProject, PersistentDataProjectEventType.Created, newProject.FullPath, null);
			OnChanged (PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, newProject.FullPath, null);
			return newProject;
		}
		/// <summary>
		/// Moves under the current name; see the two-argument overload.
		/// </summary>
		public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob) { return MoveTo (newParentJob, Name); }
		/// <summary>
		/// Returns a new project object for the moved folder. This instance loses its folder and
		/// afterwards behaves as deleted. Creation events for the new job are raised first, then
		/// ProjectDeleted and ProjectDirectlyDeleted for the old one. parentJob still refers to the
		/// old job when those events are raised.
		/// </summary>
		public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob, string newName)
		{
			PersistentDataProject newProject;
			string oldFullPath, folderName; 
			IStorageFolder jobFolder, projFolder;
			lock (persistentData.lockObject) {
				if (newParentJob.Projects[newName] != null)
					throw new InvalidOperationException ("MoveTo: Project with name does already exist: " + newName);
				// Save arguments
				folderName = GetFolderName (objectType, newName, templateTypeName, isValid);
				oldFullPath = FullPath;
				// Execute the move
				((PersistentDataProjectCollection)(parentJob.Projects)).Remove(this);
				jobFolder = newParentJob.StorageFolder;
				storageFolder.MoveTo (jobFolder, folderName);
				projFolder = jobFolder.GetFolder (folderName);
				newProject = ((PersistentDataJob)newParentJob).AddExistingProject (projFolder);
				// After this, every accessor on this instance calls NodeDeleted; callers must
				// continue with the returned newProject.
				storageFolder = null;
			}
			// Change events
			OnChanged (PersistentDataObjectType.Project, newProject, PersistentDataProjectEventType.Created, newProject.FullPath, null);
			OnChanged (PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, newProject.FullPath, null);
			OnChanged (PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDeleted, oldFullPath, userObject);
			OnChanged (PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDirectlyDeleted, oldFullPath, userObject);
			return newProject;
		}
		/// <summary>
		/// The folder is renamed first, then the collection entry, then nodeName. nodePath is
		/// cleared so it no longer holds the old path. The Renamed event carries the old full path,
		/// and the instance itself now has the new name.
		/// </summary>
		public override void Rename(string newName)
		{
			// Save old values
			string oldFullPath;
			string newFolderName;
			lock (persistentData.lockObject) { 
				// Renaming to the same name returns early and raises no Renamed event.
				if (newName == Name)
					return;  // No change => no Renamed event
				if (!persistentData.IsValidName(newName))
					throw new ArgumentOutOfRangeException ("Rename: Invalid name: '" + newName + "'");
				oldFullPath = FullPath;
				// Construct new folder name
				newFolderName = GetFolderName (objectType, newName, templateTypeName, isValid);
				storageFolder.Rename (newFolderName);
				// Finalize the rename
				((PersistentDataProjectCollection)(parentJob.Projects)).Rename(this, newName);
				nodeName = newName;
				nodePath = null;
			}
			OnChanged (PersistentDataObjectType.Project, this, PersistentDataProjectEventType.Renamed, oldFullPath, userObject);
		}
		#endregion

		#region Buffered
		/// <summary>
		/// Setting false saves the annotation group, even if buffering was already off. Setting
		/// true saves nothing. The getter takes no lock and does no deleted check.
		/// </summary>
		public bool Buffered
		{
			get { return isBuffered; }
			set { lock(persistentData.lockObject) {
				if (storageFolder == null) NodeDeleted();
				isBuffered = value;
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations ( (persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
			} }
		}
		#endregion

		#region Application values
		/// <summary>
		/// The annotation name is "Application" plus name; for example, "Mode" is stored as
		/// "ApplicationMode". So SaveApplicationValue("Description", ...) writes the same
		/// annotation as the ApplicationDescription property.
		/// </summary>
		public void SaveApplicationValue(string name, string value)
		{
			string annotationName = "Application" + name;
			lock(persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation(annotationName);
				if (annotation == null) 
					annotation = internalAnnotationGroup.NewAnnotation (annotationName, null, null, value);
				else { 
					if (annotation.Value == value) return;
					annotation.Value = value;
				}
				if (!isBuffered)
					internalAnnotationGroup.SaveAnnotations(((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0));
			}
		}
		/// <summary>
		/// Missing, null and empty values all read as "", never null.
		/// </summary>
		public string GetApplicationValue(string name)
		{
			lock (persistentData.lockObject) { 
				if (storageFolder == null) NodeDeleted();
				IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("Application"+name);
				return (annotation == null || annotation.Value == null || annotation.Value == "" ? "" : annotation.Value);
			}
		}
		#endregion

		#region Metadata

		/// <summary>
		/// True when metadata.xml exists in the project folder; GetMetaDataFile takes the lock
		/// itself.
		/// </summary>
		public bool HasMetadata {
			get {return(null != GetMetaDataFile);}
		}
		/// <summary>
		/// Created once and then reused, so later reads return the same instance.
		/// </summary>
		public IPersistentDataMetadata Metadata { get { lock(persistentData.lockObject) {
			if (storageFolder == null) NodeDeleted();
			if (metadata == null)
				metadata = new PersistentDataMetadata(persistentData, storageFolder);
			return metadata; } }
		}

		/// <summary>
		/// Returns the folder's "MetaData" annotation group as the storage layer provides it,
		/// without creating one.
		/// </summary>
		public IStorageAnnotationGroup MetaDataAnnotationGroup { get { lock(persistentData.lockObject) {
			IStorageAnnotationGroup res;
			if (storageFolder == null) NodeDeleted();
			res = storageFolder.GetAnnotationGroup("MetaData");
			return (res);  } }
		}

		public IStorageFile GetMetaDataFile { get { lock(persistentData.lockObject) {
			IStorageFile metaDataFile;
			if (storageFolder == null) NodeDeleted();
			metaDataFile = storageFolder.GetFile(mdFileName);
			return (metaDataFile);  } }
		}

		/// <summary>
		/// Returns null when the metadata file or the "MetaData" annotation group is absent.
		/// Otherwise it returns one three-element string array per entry that is both defined and
		/// enabled. For example, an enabled picklist entry with mdNumber 4 and mdEntryNo 2 yields
		/// "MetaData4", its header and mdEntryValues[1].
		/// </summary>
		public  ArrayList MetaDataExport()
		// Backup of MetaData. Returns a ArrayList with entries for MetaData with values
		//  i.e 'key', 'header', 'value'
		{
			// This check runs before the lock below is taken, because GetMetaDataFile takes the
			// lock itself.
			if (null == GetMetaDataFile) 
				return (null);
			// GetMetaData fills these ten slots. The loop below reads all ten.
			MetaDataPreferences[] md = new MetaDataPreferences[10]; // MetaData Parameters

			lock(persistentData.lockObject) {
			IStorageAnnotationGroup metaDataGroup = storageFolder.GetAnnotationGroup("MetaData");
			if (metaDataGroup == null) 
				return null;
			Metadata.GetMetaData(metaDataGroup, md, "");
			}
			// The list is built outside the lock, from the array that was filled while the lock
			// was held.
			ArrayList list = new ArrayList(10);
			for (int mdIndex = 0; mdIndex < 10; mdIndex++) {
				MetaDataPreferences m = md[mdIndex];
				if (m.mdType != MetaDataType.Undefined &&
					m.mdValue == MetaDataValue.Enabled) {
					string[] keyvalue = new string[3];
					keyvalue[0] = "MetaData" + m.mdNumber.ToString();
					keyvalue[1] = m.mdHeader;
						switch (m.mdType) {
							case MetaDataType.Text:
								keyvalue[2] = m.mdEntryText;	
								break;
							case MetaDataType.PickList:
								// mdEntryNo is one-based, so 1 selects mdEntryValues[0].
								keyvalue[2] = m.mdEntryValues[m.mdEntryNo - 1];
								break;
							case MetaDataType.Number:
								keyvalue[2] = m.mdCurrentNo.ToString();
								break;
							case MetaDataType.Index:
								keyvalue[2] = m.mdCurrentIndex.ToString();
								break;
							default:
								// A type not covered above exports an empty value, but the entry
								// is still added.
								keyvalue[2] = "";
								break;
						}
					list.Add(keyvalue);
				}
			}
			return (list);
		}
		#endregion
	}
}
