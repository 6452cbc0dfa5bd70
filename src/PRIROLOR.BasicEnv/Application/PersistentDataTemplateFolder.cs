/*
 * Represents one folder in a tree of templates whose content lives in an IStorageFolder, and keeps
 * in-memory collections of child template folders and templates in step with the storage folders
 * beneath it. Both collections are filled lazily on first access by scanning storage, and Refresh
 * reconciles them again, keeping objects whose names still exist. Create, copy, move and rename
 * first change storage, then register the resulting storage folder through
 * AddExistingTemplateFolder or AddExistingTemplate. Most public operations work under
 * persistentData.lockObject and raise OnChanged only after the lock is released, while the NoEvent
 * variants do the work with no event and no lock of their own.
 */
using System;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Summary description for PersistentDataTemplateFolder.
    /// </summary>
    internal class PersistentDataTemplateFolder :
      PersistentDataTemplateNode, IPersistentDataTemplateFolder
    {
        #region Fields

        /// <summary>
        /// Child template folders, null until TemplateFolders first loads them; Refresh reloads
        /// them only once this is non-null.
        /// </summary>
        private PersistentDataTemplateFolderCollection templateFolders;
        /// <summary>
        /// Child templates, null until Templates first loads them; Refresh reloads them only once
        /// this is non-null.
        /// </summary>
        private PersistentDataTemplateCollection templates;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes TemplateFolder as the object type to the base node; parentTemplateFolder is null
        /// for the top folder, which DeleteNoEvent refuses to delete.
        /// </summary>
        internal PersistentDataTemplateFolder(PersistentData persistentData,
          PersistentDataUser user, IStorageFolder templateFolderFolder,
          PersistentDataTemplateFolder parentTemplateFolder) :
          base(PersistentDataObjectType.TemplateFolder, persistentData,
          user, templateFolderFolder,
          parentTemplateFolder)
        {
        }

        #endregion

        #region Add/Create

        /// <summary>
        /// Turns a storage folder that already exists under this folder's storage into a child
        /// object, reusing any child with the same parsed name. The lookup goes through
        /// TemplateFolders, so if the collection was not loaded yet, the lazy load already picks up
        /// the new storage folder, the lookup finds it and only Refresh runs, with no second entry
        /// added.
        /// </summary>
        internal PersistentDataTemplateFolder AddExistingTemplateFolder(
          IStorageFolder folder)
        {
            PersistentDataTemplateFolder templateFolder;
            string     realName;
            string     realType;
            bool       isValid;

            // The lookup uses the node name parsed out of the storage name, not the storage name
            // itself; realType and isValid are not used here.
            GetNodeNameAndTemplateType(folder.Name, out realName,
              out realType, out isValid);

            templateFolder =
              (PersistentDataTemplateFolder)GetTemplateFolder(realName);

            if (templateFolder != null)
            {
                // An existing child keeps its identity: it is re-read, not replaced.
                templateFolder.Refresh();
            }
            else
            {
                templateFolder = new PersistentDataTemplateFolder(persistentData,
                    user, folder, this);
                ((PersistentDataTemplateFolderCollection)TemplateFolders).Add(templateFolder);
            }
            return(templateFolder);
        }

        /// <summary>
        /// Creates the storage folder for a new child and registers it, without taking the lock or
        /// raising an event; CreateTemplateFolder supplies both. Duplicates are detected only on
        /// the storage side, by the computed storage folder name.
        /// </summary>
        internal IPersistentDataTemplateFolder CreateTemplateFolderNoEvent(
          string templateFolderName)
        {
            PersistentDataTemplateFolder templateFolder;

            if (!persistentData.IsValidName(templateFolderName))
            {
                throw new ArgumentOutOfRangeException(
                    "CreateTemplateFolder: Invalid name: '" +
                    templateFolderName + "'");
            }

            // Maps the node name to the storage name for a template folder, with no template type
            // and the valid flag set.
            string stateFolderName = GetFolderName(
              PersistentDataObjectType.TemplateFolder,
              templateFolderName, null, true);

            IStorageFolder folder = storageFolder.GetFolder(stateFolderName);

            // A storage folder with that name already present means the child exists, so nothing
            // is created.
            if (folder != null)
            {
                throw new ArgumentException(
                  "CreateTemplateFolder: TemplateFolder " +
                  templateNodeName + " already exist");
            }
            else
            {
                folder = storageFolder.CreateFolder(stateFolderName);

                templateFolder = AddExistingTemplateFolder(folder);
            }

            return(templateFolder);
        }

        /// <summary>
        /// The work is done under the lock, and the Created event is raised after the lock is
        /// released, so handlers run outside it.
        /// </summary>
        public IPersistentDataTemplateFolder CreateTemplateFolder(
          string templateFolderName)
        {
            IPersistentDataTemplateFolder templateFolder;

            lock (persistentData.lockObject)
            {
                templateFolder = CreateTemplateFolderNoEvent(templateFolderName);
            }

            OnChanged(PersistentDataObjectType.TemplateFolder,
              templateFolder,
              PersistentDataTemplateFolderEventType.Created, null, null);

            return(templateFolder);
        }

        /// <summary>
        /// Case-insensitive lookup among the children; returns null when no child has that name.
        /// Reading TemplateFolders may first load the children from storage.
        /// </summary>
        public IPersistentDataTemplateFolder GetTemplateFolder(
          string templateFolderName)
        {
            IPersistentDataTemplateFolder templateFolder;

            lock (persistentData.lockObject)
            {
                templateFolder = TemplateFolders[templateFolderName];
            }

            return (templateFolder);
        }

        /// <summary>
        /// Created and loaded on first read. The field is assigned before LoadTemplateFolders runs
        /// because that method reads templateFolders; since the field starts empty, the load simply
        /// adds every matching storage folder. A C# lock is reentrant, so callers already holding
        /// persistentData.lockObject do not block here.
        /// </summary>
        public IPersistentDataTemplateFolderCollection TemplateFolders
        {
            get
            {
                IPersistentDataTemplateFolderCollection collection;

                lock (persistentData.lockObject)
                {
                    if (templateFolders == null)
                    {
                        templateFolders =
                            new PersistentDataTemplateFolderCollection();
                        LoadTemplateFolders();
                    }

                    collection = templateFolders;
                }

                return(collection);
            }
        }

        /// <summary>
        /// Reconciles templateFolders with the storage folders under this folder whose names end
        /// with TemplateFolderFolderExtension; templateFolders must be non-null. Existing objects
        /// whose name still has a storage folder are kept as they are, without a refresh. Those
        /// with no storage folder are dropped, and storage folders with no object become new
        /// children. Example: memory {A, B} and storage {B, C} give A removed, B kept as the same
        /// object and C appended, so the result is {B, C}.
        /// </summary>
        internal void LoadTemplateFolders()
        {
            int nPos;
            int nCntInStorage;
            IStorageNode node;
            IStorageFolder folder;
            PersistentDataTemplateFolder newTemplateFolder;
            PersistentDataTemplateFolder oldTemplateFolder;

            // Fresh objects for every matching storage folder; those that match an existing child
            // are discarded below.
            PersistentDataTemplateFolderCollection nodesInStorage =
                new PersistentDataTemplateFolderCollection();

            IStorageNodeCollection nodeColl = storageFolder.Nodes;
            int nCount = nodeColl.Count;
            for (nPos = 0; nPos < nCount; nPos++)
            {
                node = nodeColl[nPos];
                // Non-folder nodes and folders without the template-folder extension are skipped.
                if (node.Type == StorageNodeType.Folder)
                {
                    folder = (IStorageFolder)node;
                    if (folder.Name.EndsWith(TemplateFolderFolderExtension))
                    {
                        nodesInStorage.Add(new PersistentDataTemplateFolder(
                          persistentData, user, folder, this));
                    }
                }
            }

            int nNoNodesInMemory = templateFolders.Count;
            for (int nPosMem = 0; 
              nPosMem < nNoNodesInMemory; nPosMem++)
            {
                oldTemplateFolder =
                  (PersistentDataTemplateFolder) templateFolders[nPosMem];

                // Matched by Name through the collection's case-insensitive string indexer.
                newTemplateFolder = (PersistentDataTemplateFolder)
                    nodesInStorage[oldTemplateFolder.Name];

                if (newTemplateFolder != null)
                {
                    nodesInStorage.Remove(newTemplateFolder);
                }
                else
                {
                    templateFolders.Remove(oldTemplateFolder);
                    // Remove shifts later items down one place, so the index and the bound both
                    // step back to visit the item that moved into this slot.
                    nPosMem--; nNoNodesInMemory--;
                }
            }
            // What is left has no in-memory counterpart and is appended; child folders are not
            // sorted, unlike templates.
            nCntInStorage = nodesInStorage.Count;
            for (nPos = 0; nPos < nCntInStorage; nPos++)
            {
                templateFolders.Add(nodesInStorage[nPos]);
            }
        }
        #endregion

        #region Templates

        /// <summary>
        /// Works like AddExistingTemplateFolder, but for templates: an existing template with the
        /// parsed name is refreshed, otherwise a new one is appended to Templates, whose lazy load
        /// may already include this storage folder.
        /// </summary>
        internal PersistentDataTemplate AddExistingTemplate(
          IStorageFolder folder)
        {
            PersistentDataTemplate template;
            string realName;
            string     realType;
            bool       isValid;

            GetNodeNameAndTemplateType(folder.Name, out realName,
              out realType, out isValid);

            template = (PersistentDataTemplate)GetTemplate(realName);

            if (template != null)
            {
                template.Refresh();
            }
            else
            {
                template = new PersistentDataTemplate(persistentData,
                    user, folder, this);
                ((PersistentDataTemplateCollection) Templates).Add(template);
            }

            return(template);
        }

        /// <summary>
        /// Creates the storage folder for a new template and registers it, all under the lock; no
        /// event is raised here. A name is rejected when its storage folder exists or when
        /// Templates already holds a template of that name.
        /// </summary>
        public IPersistentDataTemplate CreateTemplateBegin(
          string templateName)
        {
            PersistentDataTemplate template;
            IStorageFolder folder;

            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(templateName))
                {
                    throw new ArgumentOutOfRangeException(
                        "CreateTemplate: Invalid name: '" + templateName + "'");
                }

                // Template storage names are built with an empty type and the valid flag cleared.
                string templateFolderName = GetFolderName(
                  PersistentDataObjectType.Template, templateName, "",
                  false);

                folder = storageFolder.GetFolder(templateFolderName);

                if (folder != null || Templates[templateName] != null)
                {
                    throw new ArgumentException("CreateTemplate: Template " +
                        templateName + " already exist");
                }

                folder = storageFolder.CreateFolder(templateFolderName);

                template = AddExistingTemplate(folder);
            }

            return(template);
        }

        /// <summary>
        /// Returns the template of that name, or null; loads the templates first if they are not
        /// loaded yet.
        /// </summary>
        public IPersistentDataTemplate GetTemplate(string templateName)
        {
            IPersistentDataTemplate template;

            lock (persistentData.lockObject)
            {
                template = Templates[templateName];
            }

            return(template);
        }

        /// <summary>
        /// Lazy like TemplateFolders: the empty collection is assigned before LoadTemplates, which
        /// reads the field.
        /// </summary>
        public IPersistentDataTemplateCollection Templates
        {
            get
            {
                IPersistentDataTemplateCollection collection;

                lock (persistentData.lockObject)
                {
                    if (templates == null)
                    {
                        templates = new PersistentDataTemplateCollection();
                        LoadTemplates();
                    }

                    collection = templates;
                }

                return(collection);
            }
        }

        /// <summary>
        /// Uses the same reconciliation as LoadTemplateFolders, applied to storage folders ending
        /// with TemplateFolderExtension, and then sorts the result.
        /// </summary>
        internal void LoadTemplates()
        {
            int nPos;
            int nCntInStorage;
            IStorageNode node;
            IStorageFolder folder;
            PersistentDataTemplate newTemplate;
            PersistentDataTemplate oldTemplate;

            PersistentDataTemplateCollection nodesInStorage =
                new PersistentDataTemplateCollection();

            IStorageNodeCollection nodeColl = storageFolder.Nodes;
            int nCount = nodeColl.Count;
            for (nPos = 0; nPos < nCount; nPos++)
            {
                node = nodeColl[nPos];
                if (node.Type == StorageNodeType.Folder)
                {
                    folder = (IStorageFolder)node;
                    if (folder.Name.EndsWith(TemplateFolderExtension))
                    {
                        nodesInStorage.Add(new PersistentDataTemplate(
                          persistentData, user, folder, this));
                    }
                }
            }

            int nNoNodesInMemory = templates.Count;
            for (int nPosMem = 0;
              nPosMem < nNoNodesInMemory; nPosMem++)
            {
                oldTemplate = (PersistentDataTemplate) templates[nPosMem];

                newTemplate = (PersistentDataTemplate)
                    nodesInStorage[oldTemplate.Name];

                if (newTemplate != null)
                {
                    nodesInStorage.Remove(newTemplate);
                }
                else
                {
                    templates.Remove(oldTemplate);
                    // Step back after Remove, as in LoadTemplateFolders.
                    nPosMem--; nNoNodesInMemory--;
                }
            }
            nCntInStorage = nodesInStorage.Count;
            for (nPos = 0; nPos < nCntInStorage; nPos++)
            {
                templates.Add(nodesInStorage[nPos]);
            }
            // Sorting after the append puts templates newly found in storage in order,
            // case-insensitively under the current thread's culture. Templates added later by
            // AddExistingTemplate are appended unsorted until the next load.
            this.templates.Sort(
              new PersistentDataTemplateCaseInsensitiveComparer(
                Thread.CurrentThread.CurrentCulture));
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the whole subtree without taking the lock or raising events; Delete adds both.
        /// Child folders and templates are removed depth-first before this folder leaves its
        /// parent's collection and base.Delete runs.
        /// </summary>
        internal void DeleteNoEvent()
        {
            // A null storageFolder, as MoveTo leaves behind, makes this call NodeDeleted first;
            // the method then goes on.
            if (storageFolder == null)
            {
                NodeDeleted();
            }

            // The top folder has no parent and cannot be deleted.
            if (parentTemplateFolder == null)
            {
                throw new InvalidOperationException(
                  "Delete: Cannot delete the top templateFolder");
            }

            // Set only when not already set, so the first folder recorded stays; Delete compares
            // it with this to decide on the DirectlyDeleted event.
            if (topNodeDeleted == null)
            {
                topNodeDeleted = this;
            }

            // Reading TemplateFolders loads children not yet in memory, so storage-only children
            // are deleted too. Each child's DeleteNoEvent removes it from this collection, which
            // shrinks Count and ends the loop; index 0 is used because the list shifts down.
            while (((PersistentDataTemplateFolderCollection)
              TemplateFolders).Count > 0)
            {
                ((PersistentDataTemplateFolder)
                  TemplateFolders[0]).DeleteNoEvent();
            }

            // Drains templates the same way; the loop ends only if each template deletion takes
            // that template out of Templates.
            while (((PersistentDataTemplateCollection)
              Templates).Count > 0)
            {
                ((PersistentDataTemplate)
                  Templates[0]).DeleteNoEvent();
            }

            ((PersistentDataTemplateFolderCollection)
              parentTemplateFolder.TemplateFolders).
              Remove(this);

            base.Delete();
        }

        /// <summary>
        /// Runs DeleteNoEvent under the lock, then raises TemplateFolderDeleted with the parent as
        /// the changed object. It also raises TemplateFolderDirectlyDeleted when topNodeDeleted is
        /// this folder.
        /// </summary>
        public override void Delete()
        {
            try
            {
                lock (persistentData.lockObject)
                {
                    DeleteNoEvent();
                }

                OnChanged(PersistentDataObjectType.TemplateFolder,
                  parentTemplateFolder,
                  PersistentDataTemplateFolderEventType.
                  TemplateFolderDeleted, null, userObject);

                if (topNodeDeleted == this)
                {
                    // Cleared before the second event, so the marker is not left set.
                    topNodeDeleted = null;

                    OnChanged(PersistentDataObjectType.TemplateFolder,
                      parentTemplateFolder,
                      PersistentDataTemplateFolderEventType.
                      TemplateFolderDirectlyDeleted, null, userObject);
                }
            }
            catch
            {
                // On any failure, whether in the lock or in an event handler, the marker is
                // cleared so a later delete starts fresh, and the exception passes on unchanged.
                topNodeDeleted = null;
                throw;
            }
        }
        #endregion

        #region CopyTo

        /// <summary>
        /// Copies this folder's storage folder into the new parent's storage under the same storage
        /// name, then registers the copy as a child there and raises Created for it. The name check
        /// uses the parent's case-insensitive lookup, and the cast requires the parent to be a
        /// PersistentDataTemplateFolder.
        /// </summary>
        public override IPersistentDataTemplateNode CopyTo(
          IPersistentDataTemplateFolder newParentTemplateFolder)
        {
            PersistentDataTemplateFolder templateFolder;
            IStorageFolder destFolder;
            IStorageFolder destTemplateFolder;

            lock (persistentData.lockObject)
            {
                if (newParentTemplateFolder.TemplateFolders[Name] != null)
                {
                    throw new InvalidOperationException(
                      "CopyTo: TemplateFolder with same name does already" +
                      " exist: " +
                      Name);
                }

                destFolder = newParentTemplateFolder.StorageFolder;

                storageFolder.CopyTo(destFolder);

                // The copy is looked up under this folder's own storage name.
                destTemplateFolder = destFolder.GetFolder(
                  StorageFolder.Name);

                templateFolder = 
                  ((PersistentDataTemplateFolder) newParentTemplateFolder).
                  AddExistingTemplateFolder(destTemplateFolder);
            }

            OnChanged(PersistentDataObjectType.TemplateFolder,
              templateFolder,
              PersistentDataTemplateFolderEventType.Created, null, null);

            return(templateFolder);
        }

        /// <summary>
        /// Same as the three-argument overload, with the Created event raised.
        /// </summary>
        public override IPersistentDataTemplateNode CopyTo(
          IPersistentDataTemplateFolder newParentTemplateFolder,
          string newName)
        {
            return(CopyTo(newParentTemplateFolder, newName, true));
        }

        /// <summary>
        /// Copies under a new name. The name must pass IsValidName and be free in the destination.
        /// The storage name is built from newName with this folder's templateTypeName and isValid,
        /// so only the node name part changes. With sendEvent false, no Created event is raised.
        /// </summary>
        public override IPersistentDataTemplateNode CopyTo(
          IPersistentDataTemplateFolder newParentTemplateFolder,
          string newName, bool sendEvent)
        {
            PersistentDataTemplateFolder templateFolder;
            IStorageFolder destFolder;
            IStorageFolder destTemplateFolder;
            string destTemplateFolderName;

            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(newName))
                {
                    throw new ArgumentOutOfRangeException(
                        "CopyTo: Invalid name: '" +
                        newName + "'");
                }

                if (newParentTemplateFolder.TemplateFolders[newName] != null)
                {
                    throw new InvalidOperationException(
                      "CopyTo: TemplateFolder with same name does already" +
                      " exist: " +
                      newName);
                }

                destTemplateFolderName = GetFolderName(
                  this.objectType, newName, templateTypeName, isValid);

                destFolder = newParentTemplateFolder.StorageFolder;

                storageFolder.CopyTo(newParentTemplateFolder.StorageFolder,
                  destTemplateFolderName);

                destTemplateFolder = destFolder.GetFolder(
                  destTemplateFolderName);

                templateFolder = 
                  ((PersistentDataTemplateFolder) newParentTemplateFolder).
                  AddExistingTemplateFolder(destTemplateFolder);
            }

            if (sendEvent)
            {
                OnChanged(PersistentDataObjectType.TemplateFolder,
                  templateFolder,
                  PersistentDataTemplateFolderEventType.Created, null, null);
            }
            return(templateFolder);
        }

        #endregion

        #region Move

        /// <summary>
        /// Moves the folder and keeps its current name.
        /// </summary>
        public override IPersistentDataTemplateNode MoveTo(
          IPersistentDataTemplateFolder newParentTemplateFolder)
        {
            return(MoveTo(newParentTemplateFolder, Name));
        }

        /// <summary>
        /// Moves this folder's storage under the new parent, possibly renamed, and registers it
        /// there as a child object. The returned object is that child, and this instance is left
        /// detached with a null storageFolder. Because the name check looks in the new parent, a
        /// move within the same parent needs a name that differs from the current one by more than
        /// letter case; otherwise the folder finds itself and the move throws.
        /// </summary>
        public override IPersistentDataTemplateNode MoveTo(
          IPersistentDataTemplateFolder newParentTemplateFolder,
          string newName)
        {
            PersistentDataTemplateFolder templateFolder;
            IStorageFolder destFolder;
            IStorageFolder newTemplateFolder;
            string newTemplateFolderName;

            lock (persistentData.lockObject)
            {
                if (newParentTemplateFolder.TemplateFolders[newName] != null)
                {
                    throw new InvalidOperationException(
                      "MoveTo: TemplateFolder with same name does already" +
                      " exist: " +
                      newName);
                }

                // The storage name keeps this folder's template type and valid flag; the folder
                // then leaves its old parent's collection before storage is moved.
                newTemplateFolderName = GetFolderName(
                  objectType, newName, templateTypeName, isValid);

                ((PersistentDataTemplateFolderCollection)
                  parentTemplateFolder.TemplateFolders).Remove(this);

                destFolder = newParentTemplateFolder.StorageFolder;

                storageFolder.MoveTo(destFolder,
                  newTemplateFolderName);

                newTemplateFolder = destFolder.GetFolder(
                  newTemplateFolderName);

                templateFolder = ((PersistentDataTemplateFolder)
                  newParentTemplateFolder).AddExistingTemplateFolder(
                    newTemplateFolder);

                // This object no longer stands for any storage; DeleteNoEvent on it goes through
                // NodeDeleted.
                storageFolder = null;
            }

            // The events mirror a create in the new parent followed by a direct delete from the
            // old one; parentTemplateFolder still names the old parent here.
            OnChanged(PersistentDataObjectType.TemplateFolder,
              templateFolder,
              PersistentDataTemplateFolderEventType.Created, null, null);

            OnChanged(PersistentDataObjectType.TemplateFolder,
              parentTemplateFolder,
              PersistentDataTemplateFolderEventType.
              TemplateFolderDeleted, null, userObject);

            OnChanged(PersistentDataObjectType.TemplateFolder,
              parentTemplateFolder,
              PersistentDataTemplateFolderEventType.
              TemplateFolderDirectlyDeleted, null, userObject);
            return(templateFolder);
        }

        #endregion

        #region Rename

        /// <summary>
        /// Renames the storage folder and the node name in place, then rebinds each child's
        /// StorageFolder and raises Renamed with the old path.
        /// </summary>
        public override void Rename(string newName)
        {
            string oldPath;
            string newTemplateFolderName;

            lock (persistentData.lockObject)
            {
                // This is an ordinal comparison: the same name returns with no event, while a
                // change of letter case alone goes ahead.
                if (newName == Name)
                {
                    return;
                }

                if (!persistentData.IsValidName(newName))
                {
                    throw new ArgumentOutOfRangeException(
                        "Rename: Invalid name: '" + newName + "'");
                }

                string oldTemplateFolderName = storageFolder.Name;

                // Read before the name changes, so the event can report the old path.
                oldPath = FullPath;

                newTemplateFolderName = GetFolderName(
                  objectType, newName, templateTypeName, isValid);

                storageFolder.Rename(newTemplateFolderName);

                // Node name and stored path change only after the storage rename succeeded, so a
                // failing storage rename leaves both as they were.
                templateNodeName = newName;
                templateNodePath = null;

                // Reading TemplateFolders may load the children now, from the already renamed
                // storage. Each child then re-fetches its StorageFolder by storage name from the
                // renamed folder, so it refers to a folder under the new name.
                IPersistentDataTemplateFolderCollection templateFolders =
                  TemplateFolders;
                int nCount = templateFolders == null ? 0 : templateFolders.Count;
                for (int nPos = 0; nPos < nCount; nPos++)
                {
                    IPersistentDataTemplateFolder templFolder =
                      templateFolders[nPos];
                    if (templFolder != null)
                    {
                        templFolder.StorageFolder =
                          storageFolder.GetFolder(
                          templFolder.StorageFolder.Name);
                    }
                }

                // Templates are rebound the same way.
                IPersistentDataTemplateCollection templates = Templates;
                nCount = templates == null ? 0 : templates.Count;
                for (int nPos = 0; nPos < nCount; nPos++)
                {
                    IPersistentDataTemplate templ = templates[nPos];
                    if (templ != null)
                    {
                        templ.StorageFolder =
                          storageFolder.GetFolder(templ.StorageFolder.Name);
                    }
                }
            }

            OnChanged(PersistentDataObjectType.TemplateFolder, this,
              PersistentDataTemplateFolderEventType.Renamed, oldPath,
              userObject);
        }
        #endregion

        #region Refresh

        /// <summary>
        /// Refreshes the base node, then reloads only the collections already loaded; unloaded ones
        /// stay null and load on first access. No lock is taken here.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (templateFolders != null)
            {
                LoadTemplateFolders();
            }

            if (templates != null)
            {
                LoadTemplates();
            }
        }
        #endregion
    }
}
