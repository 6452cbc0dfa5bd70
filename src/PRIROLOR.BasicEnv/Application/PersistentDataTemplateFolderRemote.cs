using System;
using System.IO;

namespace PRIROLOR.BasicEnv.Application
{
    public partial class PersistentDataTemplateFolderRemote : IPersistentDataTemplateFolder, IPersistentDataTemplateNode, IPersistentDataAnnotationContainer, IPersistentDataLockableObject, IParentRemote, IDisposable
    {
        /// <summary>
        /// The persistent data facade instance, which is connected to this object.
        /// </summary>
        private PersistentDataFacade persistentDataFacade;

        /// <summary>
        /// The parent object of this object.
        /// </summary>
        private IParentRemote parent;

        /// <summary>
        /// The name of the folder.
        /// </summary>
        private string name;

        /// <summary>
        /// Persistent data object, to which this object is linked.
        /// </summary>
        private PersistentDataRemote persistentData;

        /// <summary>
        /// The collection of template folders.
        /// </summary>
        private PersistentDataTemplateFolderCollectionRemote templateFolders;

        /// <summary>
        /// The collection of templates.
        /// </summary>
        private PersistentDataTemplateCollectionRemote templates;

        /// <summary>
        /// LastWriteTimeUTC of this folder.
        /// </summary>
        private DateTime lastWriteTimeUTC;

        /// <summary>
        /// CreationTimeUTC of this folder.
        /// </summary>
        private DateTime creationTimeUTC;
        
        /// <summary>
        /// LastWriteTime of this folder.
        /// </summary>
        private DateTime lastWriteTime;
        
        /// <summary>
        /// CreationTime of this folder.
        /// </summary>
        private DateTime creationTime;

        /// <summary>
        /// The size of the folder.
        /// </summary>
        private long size;

        /// <summary>
        /// The parent template folder object of this template folder.
        /// </summary>
        private IPersistentDataTemplateFolder parentTemplateFolder;

        /// <summary>
        /// Is the object deleted.
        /// </summary>
        private bool isDeleted;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the PersistentDataTemplateFolderRemote class.
        /// </summary>
        /// <param name="persistentDataFacade">
        /// The persistent data facade instance, which is connected to the PersistentData object.
        /// </param>
        /// <param name="persistentData">
        /// The persistent data object, to which this object is linked.
        /// </param>
        /// <param name="parent">
        /// The parent object of this object
        /// </param>
        /// <param name="name">
        /// The name of the folder.
        /// </param>
        /// <param name="parentTemplateFolder">
        /// The parent template folder object of this template folder.
        /// </param>
        public PersistentDataTemplateFolderRemote(PersistentDataFacade persistentDataFacade, PersistentDataRemote persistentData, IParentRemote parent, string name, IPersistentDataTemplateFolder parentTemplateFolder)
        {
            this.persistentDataFacade = persistentDataFacade;
            this.parent = parent;
            this.name = name;
            this.persistentData = persistentData;
            this.parentTemplateFolder = parentTemplateFolder;
            long creationTimeUTC;
            long lastWriteTimeUTC;
            long creationTime;
            long lastWriteTime;
            // The order matters: ParentPath resolves through Path, which takes
            // persistentData.lockObject and reads parent and name. All three fields must therefore
            // be assigned before this call.
            persistentDataFacade.TemplateInformation(ParentUserName,
                                                     ParentPath,
                                                     out creationTimeUTC,
                                                     out lastWriteTimeUTC,
                                                     out creationTime,
                                                     out lastWriteTime,
                                                     out size);
            // The facade supplies raw ticks, and the DateTime values built here have Kind
            // Unspecified. A tick count of 0 gives DateTime.MinValue. A negative count, or one
            // above DateTime.MaxValue, throws ArgumentOutOfRangeException and aborts construction.
            this.lastWriteTimeUTC = new DateTime(lastWriteTimeUTC);
            this.creationTimeUTC = new DateTime(creationTimeUTC);
            this.lastWriteTime = new DateTime(lastWriteTime);
            this.creationTime = new DateTime(creationTime);
            // While subscribed, the facade event holds a reference to this node, which keeps it
            // alive. Only DeleteNode and Dispose(true) remove the handler.
            persistentDataFacade.Changed += ChangeHandler;
        }

        /// <summary>
        /// Event handler for a change event for a template folder in the persistent data object.
        /// </summary>
        /// <param name="name">
        /// The new name of the template object (optional).
        /// </param>
        /// <param name="fullPath">
        /// Full path of the changed object.
        /// </param>
        /// <param name="oldFullPath">
        /// Old full path of the changed object.
        /// </param>
        /// <param name="guid">
        /// The GUID of the changed object.
        /// </param>
        /// <param name="objectType">
        /// The type of the changed object.
        /// </param>
        /// <param name="eventType">
        /// The type of event (deleted, moved, or renamed).
        /// </param>
        /// <param name="persistentDataObject">
        /// The new object of this event.
        /// </param>
        public void ChangeHandler(string name, string fullPath, string oldFullPath, Guid guid, long objectType, long eventType, ref object persistentDataObject)
        {
            // This is the same lock that every public member takes, so a reload cannot interleave
            // with a caller reading the caches.
            lock (persistentData.lockObject)
            {
                if (!isDeleted && objectType == (int)PersistentDataObjectType.TemplateFolder)
                {
                    // A Renamed event is matched on the old path, because FullPath still uses the
                    // old name until the Renamed case below replaces it. The && binds tighter than
                    // ||, so any event whose new path equals FullPath also matches.
                    if ((eventType == (long)PersistentDataTemplateFolderEventType.Renamed && oldFullPath == FullPath) || fullPath == FullPath)
                    {
                        // The matching node is handed back to whoever raised the event through the
                        // ref argument.
                        persistentDataObject = this;
                        // Deleted and Moved rebuild the child-folder cache. TemplateCreated,
                        // TemplateDeleted, TemplateMoved and TemplateRenamed rebuild the template
                        // cache.
                        switch ((PersistentDataTemplateFolderEventType)eventType)
                        {
                            case PersistentDataTemplateFolderEventType.Deleted:
                                ReloadTemplateFolders();
                                break;
                            case PersistentDataTemplateFolderEventType.Renamed:
                                // After this point, Path and FullPath are built from the new name,
                                // so the timestamp query below uses the new path.
                                this.name = name;
                                break;
                            case PersistentDataTemplateFolderEventType.Moved:
                                ReloadTemplateFolders();
                                break;
                            case PersistentDataTemplateFolderEventType.TemplateCreated:
                                ReloadTemplates();
                                break;
                            case PersistentDataTemplateFolderEventType.TemplateDeleted:
                                ReloadTemplates();
                                break;
                            case PersistentDataTemplateFolderEventType.TemplateMoved:
                                ReloadTemplates();
                                break;
                            case PersistentDataTemplateFolderEventType.TemplateRenamed:
                                ReloadTemplates();
                                break;
                        }
                        long creationTimeUTC;
                        long lastWriteTimeUTC;
                        long creationTime;
                        long lastWriteTime;
                        // Timestamps and size are refreshed after every matched event, and only
                        // here and in the constructor. The cached getters return these values
                        // without asking the facade.
                        persistentDataFacade.TemplateInformation(ParentUserName, ParentPath,
                                                                 out creationTimeUTC,
                                                                 out lastWriteTimeUTC,
                                                                 out creationTime,
                                                                 out lastWriteTime,
                                                                 out size);
                        this.lastWriteTimeUTC = new DateTime(lastWriteTimeUTC);
                        this.creationTimeUTC = new DateTime(creationTimeUTC);
                        this.lastWriteTime = new DateTime(lastWriteTime);
                        this.creationTime = new DateTime(creationTime);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a template folder with the specified name.
        /// </summary>
        /// <param name="templateFolderName">
        /// The name of the template folder.
        /// </param>
        /// <returns>
        /// The template folder.
        /// </returns>
        public IPersistentDataTemplateFolder GetTemplateFolder(string templateFolderName)
        {
            lock (persistentData.lockObject)
            {
                // This throws once DeleteNode has marked the node.
                IsNodeDeleted();
                // The cache must exist before the Name lookup. A missing name yields null.
                LoadTemplateFolders();
                return templateFolders[templateFolderName];
            }
        }

        /// <summary>
        /// Gets the templates of this template folder.
        /// </summary>
        public IPersistentDataTemplateCollection Templates
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    LoadTemplates();
                    // The same collection instance is returned on every call. The reload methods
                    // clear and refill it in place, so a caller holding it sees later changes.
                    return templates;
                }
            }
        }

        /// <summary>
        /// Create a template folder. The new template folder is located in this template
        /// folder.
        /// </summary>
        /// <param name="templateFolderName">
        /// The name of the template folder to be created.
        /// </param>
        /// <returns>
        /// Returns the newly created template folder if it was successfully created and null
        /// otherwise.
        /// </returns>
        public IPersistentDataTemplateFolder CreateTemplateFolder(string templateFolderName)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // The cache is loaded first so the new node is added to an existing collection.
                // Adding to a null cache would throw, and a later lazy load would build the list
                // only once.
                LoadTemplateFolders();
                string templateFolderPath = persistentDataFacade.UserCreateTemplateFolderFromPath(ParentUserName, templateFolderName);
                // A null path from the facade means creation failed, and null is returned with the
                // cache unchanged.
                if (templateFolderPath != null)
                {
                    // The returned path string becomes the new node's name. The node gets this
                    // node's own parent and has this folder as its parent template folder.
                    PersistentDataTemplateFolderRemote templateFolder = new PersistentDataTemplateFolderRemote(persistentDataFacade, persistentData, this.parent, templateFolderPath, this);
                    templateFolders.AddTemplateFolder(templateFolder);
                    return templateFolder;
                }
                return null;
            }
        }

        /// <summary>
        /// Create a template. The new templates is located in this template folder.
        /// </summary>
        /// <param name="templateName">
        /// The name of the template to be created.
        /// </param>
        /// <returns>
        /// Returns the newly created template if it was successfully created and null otherwise.
        /// </returns>
        public IPersistentDataTemplate CreateTemplateBegin(string templateName)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // The cache is loaded first so that the template added below lands in an existing
                // collection.
                LoadTemplates();
                string templatePath = persistentDataFacade.TemplateCreateTemplateBegin(ParentUserName, Path, templateName);
                // A null path from the facade means creation failed, and null is returned.
                if (templatePath != null)
                {
                    PersistentDataTemplateRemote template = new PersistentDataTemplateRemote(persistentDataFacade, persistentData, this.parent, templatePath, this);
                    templates.AddTemplate(template);
                    return template;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a template with the specified name.
        /// </summary>
        /// <param name="templateName">
        /// The name of the template.
        /// </param>
        /// <returns>
        /// The template.
        /// </returns>
        public IPersistentDataTemplate GetTemplate(string templateName)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                LoadTemplates();
                return templates[templateName];
            }
        }

        /// <summary>
        /// Gets the template folders of this template folder.
        /// </summary>
        public IPersistentDataTemplateFolderCollection TemplateFolders
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    LoadTemplateFolders();
                    return templateFolders;
                }
            }
        }

        /// <summary>
        /// This method loads the data of the templates objects of this object.
        /// </summary>
        private void LoadTemplates()
        {
            // The list is built only once. After that, changes arrive only through
            // ReloadTemplates.
            if (templates == null)
            {
                string[] templatePathes = persistentDataFacade.TemplateCollection(ParentUserName, ParentPath);
                templates = new PersistentDataTemplateCollectionRemote();
                for (int index = 0; templatePathes != null && index < templatePathes.Length; index++)
                {
                    templates.AddTemplate(new PersistentDataTemplateRemote(this.persistentDataFacade, persistentData, parent, templatePathes[index], this));
                }
            }
        }

        /// <summary>
        /// This method reloads the data of the templates objects of this object.
        /// </summary>
        internal void ReloadTemplates()
        {
            // The merge keeps existing node instances for paths that are still reported, so
            // references held by callers stay valid. It creates nodes for new paths and marks the
            // rest deleted. Example: cache {A,B} with a reported list {B,C} reuses B, creates C,
            // deletes A, and ends as {B,C}.
            if (templates == null)
            {
                LoadTemplates();
            }
            else
            {
                string[] templatePathes = persistentDataFacade.TemplateCollection(ParentUserName, ParentPath);
                if (templatePathes != null)
                {
                    PersistentDataTemplateCollectionRemote newTemplates = new PersistentDataTemplateCollectionRemote();
                    for (int index = 0; index < templatePathes.Length; index++)
                    {
                        // The lookup compares the reported path with each node's Name. This
                        // matches because nodes are created with the path string as their name.
                        PersistentDataTemplateRemote template = (PersistentDataTemplateRemote)templates[templatePathes[index]];
                        if (template != null)
                        {
                            newTemplates.AddTemplate(template);
                            // Taking a matched node out of the old list leaves only the vanished
                            // nodes behind for deletion below.
                            templates.RemoveTemplate(template);
                        }
                        else
                        {
                            newTemplates.AddTemplate(new PersistentDataTemplateRemote(this.persistentDataFacade, persistentData, parent, templatePathes[index], this));
                        }
                    }

                    // The nodes left over are no longer reported. DeleteNode makes them throw on
                    // use and stops their change handling.
                    for (int index = 0; index < templates.Count; index++)
                    {
                        ((PersistentDataTemplateRemote)templates[index]).DeleteNode();
                    }
                    // The collection is cleared and refilled rather than replaced, so the instance
                    // handed out by Templates stays current.
                    templates.Clear();

                    for (int index = 0; index < newTemplates.Count; index++)
                    {
                        templates.AddTemplate(newTemplates[index]);
                    }
                }
                else
                {
                    // A null list from the facade is treated as empty, so every cached template is
                    // marked deleted.
                    for (int index = 0; index < templates.Count; index++)
                    {
                        ((PersistentDataTemplateRemote)templates[index]).DeleteNode();
                    }
                    templates.Clear();
                }
            }
        }

        /// <summary>
        /// This method reloads the data of the template folders objects of this object.
        /// </summary>
        internal void ReloadTemplateFolders()
        {
            // This is the same merge as ReloadTemplates, applied to the child-folder cache.
            if (templateFolders == null)
            {
                LoadTemplateFolders();
            }
            else
            {
                string[] templateFolderPathes = persistentDataFacade.UserTemplateFolderCollection(ParentUserName, ParentPath);
                if (templateFolderPathes != null)
                {
                    PersistentDataTemplateFolderCollectionRemote newTemplateFolders = new PersistentDataTemplateFolderCollectionRemote();
                    for (int index = 0; index < templateFolderPathes.Length; index++)
                    {
                        PersistentDataTemplateFolderRemote templateFolder = (PersistentDataTemplateFolderRemote)templateFolders[templateFolderPathes[index]];
                        if (templateFolder != null)
                        {
                            newTemplateFolders.AddTemplateFolder(templateFolder);
                            templateFolders.RemoveTemplateFolder(templateFolder);
                        }
                        else
                        {
                            newTemplateFolders.AddTemplateFolder(new PersistentDataTemplateFolderRemote(this.persistentDataFacade, persistentData, parent, templateFolderPathes[index], this));
                        }
                    }

                    for (int index = 0; index < templateFolders.Count; index++)
                    {
                        ((PersistentDataTemplateFolderRemote)templateFolders[index]).DeleteNode();
                    }
                    templateFolders.Clear();

                    for (int index = 0; index < newTemplateFolders.Count; index++)
                    {
                        templateFolders.AddTemplateFolder(newTemplateFolders[index]);
                    }
                }
                else
                {
                    // A null list from the facade is treated as empty, so every cached child
                    // folder is marked deleted.
                    for (int index = 0; index < templateFolders.Count; index++)
                    {
                        ((PersistentDataTemplateFolderRemote)templateFolders[index]).DeleteNode();
                    }
                    templateFolders.Clear();
                }
            }
        }

        /// <summary>
        /// This method loads the data of the template folder objects of this object.
        /// </summary>
        private void LoadTemplateFolders()
        {
            // The list is built only once. After that, changes arrive only through
            // ReloadTemplateFolders.
            if (templateFolders == null)
            {
                string[] templateFolderPathes = persistentDataFacade.UserTemplateFolderCollection(ParentUserName, ParentPath);
                templateFolders = new PersistentDataTemplateFolderCollectionRemote();
                for (int index = 0; templateFolderPathes != null && index < templateFolderPathes.Length; index++)
                {
                    templateFolders.AddTemplateFolder(new PersistentDataTemplateFolderRemote(this.persistentDataFacade, persistentData, parent, templateFolderPathes[index], this));
                }
            }
        }

        /// <summary>
        /// Gets or sets the time of the creation of the template folder, expressed as the Coordinated Universal Time (UTC).
        /// </summary>
        /// <exception cref="PersistentDataException">
        /// Thrown if the CreationTimeUtc could not be determined (e.g., if the folder was deleted).
        /// </exception>
        public virtual DateTime CreationTimeUtc
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return creationTimeUTC;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    // The facade is written before the cached field, so if the facade throws the
                    // cache keeps its old value. Only Ticks are sent, so the Kind of the value is
                    // not stored. The other time setters follow the same order.
                    persistentDataFacade.TemplateCreationTimeUTC(ParentUserName, Path, value.Ticks);
                    this.creationTimeUTC = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time of the creation of the template folder.
        /// </summary>
        /// <exception cref="PersistentDataException">
        /// Thrown if the CreationTime could not be determined (e.g., if the folder was deleted).
        /// </exception>
        public DateTime CreationTime
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return creationTime;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    persistentDataFacade.TemplateCreationTime(ParentUserName, Path, value.Ticks);
                    this.creationTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the path of this object, including the full path of the drive, where it resides.
        /// Example: if the Template Folder "Measurements" is created in persistent data root
        /// directory (device:\User\User1\Templates), then the path is "\Measurements".
        /// If another template folder "Prefabs" is contained in Measurements, the path of
        /// Prefabs is "\Measurements\Prefabs"
        /// </summary>
        public string Path
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    // A parent without a path makes this node the root, "\".
                    if (parent.ParentPath == null)
                    {
                        return @"\";
                    }
                    // The path is built from parent, not from parentTemplateFolder. For example, a
                    // parent path "\" with name "A" gives "\A", and a parent path "\A" with name
                    // "B" gives "\A\B".
                    string parentPath = parent.ParentPath;
                    if (parentPath == @"\")
                    {
                        return @"\" + name;
                    }
                    else
                    {
                        return parentPath + @"\" + name;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the full path of this template folder including the device and the user directory.
        /// Example: if the Template Folder "Measurements" is created in device:\User\User1\Templates,
        /// then the full path is "device:\User\User1\Templates\Measurements".
        /// </summary>
        public string FullPath
        {
            get
            {
                // For example, user "U1" with Path "\A" gives "U1@Templates:\A". This value is
                // what ChangeHandler compares against. It throws on a deleted node, because Path
                // calls IsNodeDeleted.
                return ParentUserName + @"@Templates:" + Path;
            }
        }

        /// <summary>
        /// Gets or sets the time when this template folder was last written to expressed as the Coordinated Universal Time (UTC).
        /// </summary>
        /// <exception cref="PersistentDataException">
        /// Thrown if the LastWriteTimeUtc could not be determined (e.g., if the folder was deleted).
        /// </exception>
        public DateTime LastWriteTimeUtc
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return lastWriteTimeUTC;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    persistentDataFacade.TemplateLastWriteTimeUTC(ParentUserName, Path, value.Ticks);
                    this.lastWriteTimeUTC = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time when this template folder was last written to.
        /// </summary>
        /// <exception cref="PersistentDataException">
        /// Thrown if the LastWriteTime could not be determined (e.g., if the folder was deleted).
        /// </exception>
        public DateTime LastWriteTime
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return lastWriteTime;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    persistentDataFacade.TemplateLastWriteTime(ParentUserName, Path, value.Ticks);
                    this.lastWriteTime = value;
                }
            }
        }

        /// <summary>
        /// Gets the parent template folder object of this template folder, null if there's none.
        /// </summary>
        public IPersistentDataTemplateFolder ParentTemplateFolder
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return parentTemplateFolder;
                }
            }
        }

        /// <summary>
        /// Gets the user to which this template folder belongs to.
        /// </summary>
        public IPersistentDataUser User
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    // The cast throws InvalidCastException if the parent does not implement
                    // IPersistentDataUser.
                    return (IPersistentDataUser)parent;
                }
            }
        }

        /// <summary>
        /// Gets the size of the template folder in bytes.
        /// </summary>
        public long Size
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    // This is the value from construction or the last matched change event, not a
                    // live query.
                    return size;
                }
            }
        }

        /// <summary>
        /// Gets the name of the template folder.
        /// </summary>
        /// <exception cref="PersistentDataException">
        /// Thrown if the Name could not be determined (e.g., if the folder was deleted).
        /// </exception>
        public string Name
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return name;
                }
            }
        }

        /// <summary>
        /// Renames a template folder creating a new template folder with the specified name.
        /// </summary>
        /// <param name="newName">
        /// An unique name for the new template folder.
        /// </param>
        public void Rename(string newName)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // Only the facade is called here. The cached name changes later, when the Renamed
                // change event arrives.
                persistentDataFacade.TemplateRename(ParentUserName, ParentPath, newName);
            }
        }

        /// <summary>
        /// Deletes the template folder.
        /// </summary>
        public void Delete()
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // The node itself is not marked deleted here. That happens only through DeleteNode
                // on this node.
                persistentDataFacade.TemplateDelete(ParentUserName, ParentPath);
            }
        }

        /// <summary>
        /// Escalates the user accessibility to the template folder. If the exclusive lock cannot be 
        /// granted, an exception will occur.
        /// </summary>
        /// <param name="access">
        /// The type of requested exclusiveness.
        /// </param>
        /// <returns>
        /// Returns the path of the file on the storage device. This file may be copied 
        /// or moved by other functions.
        /// </returns>
        public String BeginDiskAccess(FileAccess access)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // Nothing here records that disk access began, so pairing it with EndDiskAccess is
                // left to the caller.
                return persistentDataFacade.TemplateBeginDiskAccess(ParentUserName, ParentPath, access);
            }
        }

        /// <summary>
        /// End the access of the template folder object, which has been beginned by BeginDiskAccess.
        /// </summary>
        /// <param name="wasModified">
        /// States how the template folder was accessed.
        /// </param>
        public void EndDiskAccess(bool wasModified)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                persistentDataFacade.TemplateEndDiskAccess(ParentUserName, ParentPath, wasModified);
            }
        }

        /// <summary>
        /// Gets the persistent data object of this node.
        /// </summary>
        public IPersistentData PersistentData
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return persistentData;
                }
            }
        }

        /// <summary>
        /// Gets whether this template folder has any annotations.
        /// </summary>
        public bool HasAnnotations
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return persistentDataFacade.UserTemplateFolderHasAnnotations(ParentUserName, Path);
                }
            }
        }

        /// <summary>
        /// Returns the available space in bytes.
        /// </summary>
        public virtual long AvailableSpace
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return persistentDataFacade.UserAvailableSpace(ParentUserName, ParentDevice);
                }
            }
        }

        /// <summary>
        /// Returns the total space in bytes.
        /// </summary>
        public virtual long TotalSpace
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    return persistentDataFacade.UserTotalSpace(ParentUserName, ParentDevice);
                }
            }
        }

        /// <summary>
        /// Locks the persistent data template folder. A persistent data object has to be locked,
        /// when an additional direct disk access is nedded, e.g. for reading or writing an
        /// additional file of the folder "Parameter" of the template folder.
        /// </summary>
        /// <param name="lockType">
        /// The type of the requested lock.
        /// </param>
        /// <returns>
        /// Returns the lock object, if the lock operation succeeded, or null, if it was denied.
        /// </returns>
        public IPersistentDataLock Lock(PersistentDataLockType lockType)
        {
            Guid lockGuid;
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                // lockGuid is used only when the facade grants the lock. A denied lock returns
                // null.
                if (persistentDataFacade.TemplateLock(ParentUserName, Path, lockType, out lockGuid) == true)
                {
                    return new PersistentDataLockRemote(persistentDataFacade, persistentData, lockGuid, lockType, this);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the parent path of this object.
        /// </summary>
        public string ParentPath
        {
            get
            {
                // A child node resolving its path through this node gets this folder's own Path.
                // Facade calls that pass ParentPath therefore address this folder.
                return Path;
            }
        }

        /// <summary>
        /// Gets the parent device of this object.
        /// </summary>
        public Guid ParentDevice
        {
            get
            {
                return parent.ParentDevice;
            }
        }

        /// <summary>
        /// Gets the user name of the persistent data user.
        /// </summary>
        public string ParentUserName
        {
            get
            {
                return ((IParentRemote)parent).ParentUserName;
            }
        }

        /// <summary>
        /// Is the node deleted.
        /// </summary>
        public void IsNodeDeleted()
        {
            if (isDeleted == true)
            {
                // This throws a plain Exception, so callers cannot catch it by a narrower type.
                throw new Exception("PersistentDataNode: This node has been deleted");
            }
        }

        /// <summary>
        /// Deletes the object from memory.
        /// </summary>
        public void DeleteNode()
        {
            // This only affects memory and does not call the facade to remove anything from
            // storage. It takes no lock itself. The flag is set first, then the handler is
            // removed, then the delete recurses through both child caches.
            isDeleted = true;
            persistentDataFacade.Changed -= ChangeHandler;

            if (templateFolders != null)
            {
                for (int index = 0; index < templateFolders.Count; index++)
                {
                    PersistentDataTemplateFolderRemote templateFolder = (PersistentDataTemplateFolderRemote)templateFolders[index];
                    templateFolder.DeleteNode();
                }
                templateFolders.Clear();
            }
            if (templates != null)
            {
                for (int index = 0; index < templates.Count; index++)
                {
                    PersistentDataTemplateRemote template = (PersistentDataTemplateRemote)templates[index];
                    template.DeleteNode();
                }
                templates.Clear();
            }
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~PersistentDataTemplateFolderRemote()
        {
            // This can run only after the facade event no longer references the node.
            // Dispose(false) only sets the flag.
            this.Dispose(false);
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose() calls Dispose(true).
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly or indirectly by a user's
        /// code. Managed and unmanaged resources can be disposed. If disposing equals false, the
        /// method has been called by the runtime from inside the finalizer and you should not
        /// reference other objects.
        /// </param>
        protected internal virtual void Dispose(bool disposing)
        {
            // This lock is separate from persistentData.lockObject and guards only the disposed
            // flag.
            lock (this)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        // This removes the change subscription but does not set isDeleted. Members
                        // keep working after Dispose, but change events are no longer applied.
                        persistentDataFacade.Changed -= new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
                    }
                    this.disposed = true;
                }
            }
        }
    }
}
