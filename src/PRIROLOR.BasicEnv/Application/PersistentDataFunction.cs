/*
 * Represents one measurement function in storage and loads and saves its parts. Sources, receivers
 * and relations are kept as subfolders of the function folder, told apart by the name suffixes .S,
 * .R and .M. The measurement counter and last saved relation are kept as annotations. Each
 * collection is built lazily on first read by scanning that folder. The Create methods check the
 * name, add a subfolder and register it through the matching AddExisting method; for sources and
 * receivers they also raise change events. Public members that touch storage run under
 * persistentData.lockObject. The internal helpers DeleteNoEvent and AddExisting take no lock
 * themselves, and are called here only while the lock is held.
 */
using System;
using System.IO;

using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Storage;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The PersistentDataFunction class provides means to load and save an existing function or
    /// create a new function. 
    /// </summary>
    class PersistentDataFunction : PersistentDataNode, IPersistentDataFunction
    {
        /// <summary>
        /// Lazy caches for relations, sources and receivers. Each stays null until its property is
        /// first read, and then holds the objects loaded from the .M, .S or .R subfolders.
        /// </summary>
        private PersistentDataRelationCollection relations;
        private PersistentDataSourceCollection sources;
        private PersistentDataReceiverCollection receivers;
        /// <summary>
        /// Owning project. It is handed to every child object and collection, and its Path is the
        /// prefix of this function's Path. When it is null, Path throws.
        /// </summary>
        private PersistentDataFunctionProject parentFunctionProject;
        /// <summary>
        /// While true, the LastSavedRelation setter skips its save. Those changes are written out
        /// when Buffered is set back to false.
        /// </summary>
        protected bool isBuffered = false;

        /// <summary>
        /// The folder that is scanned for child subfolders and in which new ones are created. It is
        /// either the project folder itself or a folder of the function's own, depending on the
        /// constructor.
        /// </summary>
        private IStorageFolder functionFolder;
        /// <summary>
        /// True when the function shares the project folder. Path then uses the given function name
        /// instead of the folder name.
        /// </summary>
        private bool usesProjectFolder = false;

        /// <summary>
        /// Back-reference that the collection's Add sets and its Remove clears.
        /// </summary>
        internal PersistentDataFunctionCollection parentFunctionCollection;

        /// <summary>
        /// Builds a function stored directly in the project folder, named by functionName. Its
        /// child subfolders are therefore created inside the project folder.
        /// </summary>
        internal PersistentDataFunction(IStorageFolder projectFolder,
            PersistentDataDevice device, PersistentDataJob parentJob,
            PersistentDataFunctionProject parentFunctionProject, string functionName) :
            base(PersistentDataObjectType.Function, projectFolder, device, parentJob,
            functionName)
        {
            this.parentFunctionProject = parentFunctionProject;

            this.functionFolder = projectFolder;
            this.usesProjectFolder = true;

            // storageFolder is what the deletion checks in Path, MeasurementCounter and
            // DeleteNoEvent test, and what CopyTo enumerates. Here it is the same folder as
            // functionFolder.
            this.storageFolder = projectFolder;
        }

        /// <summary>
        /// Builds a function with a folder of its own. The base gets no name argument, and Path
        /// later takes the last segment from this folder's name.
        /// </summary>
        internal PersistentDataFunction(IStorageFolder projectFolder,
            PersistentDataDevice device, PersistentDataJob parentJob,
            PersistentDataFunctionProject parentFunctionProject, IStorageFolder functionFolder) :
            base(PersistentDataObjectType.Function, functionFolder, device, parentJob)
        {
            this.parentFunctionProject = parentFunctionProject;
            this.functionFolder = functionFolder;

            this.storageFolder = functionFolder;
        }

        /// <summary>
        /// Only refreshes functionFolder; it takes no lock and raises no event.
        /// </summary>
        public void CreateFunctionEnd()
        {
            functionFolder.Refresh();
        }

        #region Buffered
        public bool Buffered
        {
            get
            {
                return isBuffered;
            }
            // Setting false saves the annotation group every time, even when the flag was already
            // false. This writes out any LastSavedRelation change held back while buffered.
            // Setting true only changes the flag.
            set
            {
                lock (persistentData.lockObject)
                {
                    if (functionFolder == null)
                        NodeDeleted();

                    isBuffered = value;
                    if (!isBuffered)
                        internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                }
            }
        }
        #endregion

        #region Meausurementcounter
        public int MeasurementCounter
        {
            get 
            {
                lock (persistentData.lockObject)
                {
                    // With no annotation stored yet the counter reads as 1. A stored value that is
                    // not a valid integer makes int.Parse throw FormatException.
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation mAnnotation;
                    mAnnotation = internalAnnotationGroup.GetAnnotation("MeasurementCounter");
                    if (mAnnotation == null)
                        return 1;

                    return int.Parse(mAnnotation.Value);
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    // The number is stored as its string form, so 42 becomes "42". Writing the
                    // same number again returns before any save.
                    string aValue = value.ToString();
                    IStorageAnnotation mAnnotation;

                    mAnnotation = internalAnnotationGroup.GetAnnotation("MeasurementCounter");
                    if (mAnnotation == null)
                        mAnnotation = internalAnnotationGroup.NewAnnotation("MeasurementCounter", null, null, aValue);
                    else
                    {
                        if (mAnnotation.Value == aValue)
                            return;
                        mAnnotation.Value = aValue;
                    }

                    // This save runs whatever value isBuffered holds.
                    internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                }
            }
        }
        #endregion

        #region Path
        /// <summary>
        /// The path is built once from the parent project path and the folder name, or the given
        /// name for a function without a folder of its own, and then cached in nodePath. A function
        /// without a parent project has no path and throws.
        /// </summary>
        public override string Path
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    if (nodePath == null)
                    {
                        if (parentFunctionProject == null)
                            throw new InvalidOperationException("PersitentDataFunction Path");

                        // Example: parent project path X\Proj and folder name F give X\Proj\F.
                        // With a shared project folder, the function name takes the place of F.
                        // The cached value is not rebuilt on later reads.
                        nodePath = parentFunctionProject.Path + @"\" + (usesProjectFolder ? Name : storageFolder.Name);
                    }
                    return nodePath;
                }
            }
        }
        #endregion

        #region CopyTo
        /// <summary>
        /// Copies this function's stored content into the function of the same name in project.
        /// That function must already exist in project.Functions, because every step looks it up by
        /// Name. All storage nodes except the one named IAnnotations.xml are copied. The
        /// measurement counter is then set through the target's property, which writes it into the
        /// target's own annotations and saves them. Finally the target's relation collection is
        /// reconciled with the copied .M folders, and a Changed event is raised for the target.
        /// </summary>
        public IPersistentDataFunction CopyTo(IPersistentDataFunctionProject project)
        {
            lock (persistentData.lockObject)
            {
                foreach (IStorageNode oStorageNode in StorageFolder.Nodes)
                {
                    if (oStorageNode.Name != "IAnnotations.xml")
                        oStorageNode.CopyTo(project.Functions[this.Name].StorageFolder);
                }

                project.Functions[Name].MeasurementCounter = MeasurementCounter;

                ((PersistentDataFunction)project.Functions[Name]).LoadRelations((PersistentDataRelationCollection)project.Functions[Name].Relations);

                ((PersistentDataFunction)project.Functions[Name]).OnChanged(PersistentDataObjectType.Function, project.Functions[Name], PersistentDataFunctionEventType.Changed, project.Functions[Name].FullPath, null);

                return project.Functions[Name];
            }
        }

        public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob)
        {
            // not applicable
            return null;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Removes the function from its project's collection and deletes it through the base
        /// class, raising no events. If no delete is in progress, this function records itself in
        /// topNodeDeleted. If topNodeDeleted is already set, the earlier node stays recorded.
        /// </summary>
        internal void DeleteNoEvent()
        {
            if (storageFolder == null)
                NodeDeleted();

            // The check is on parentJob, while the removal below goes through
            // parentFunctionProject.
            if (parentJob == null)
                throw new InvalidOperationException("Delete: Cannot delete the function");

            if (topNodeDeleted == null)
                topNodeDeleted = this;

            ((PersistentDataFunctionCollection)parentFunctionProject.Functions).Remove(this);

            base.Delete();
        }

        /// <summary>
        /// FullPath is captured under the lock before deletion, so both events report the removed
        /// function's path. ProjectDeleted is raised for every delete. ProjectDirectlyDeleted is
        /// raised only when this function was recorded as the top of the delete, and topNodeDeleted
        /// is cleared first. Any exception clears topNodeDeleted before it is rethrown, so a later
        /// delete starts fresh.
        /// </summary>
        public override void Delete()
        {
            try
            {
                string functionFullPath;
                lock (persistentData.lockObject)
                {
                    functionFullPath = this.FullPath;

                    DeleteNoEvent();
                }

                // The events are raised after the lock is released, with parentJob as the sender.
                OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDeleted, functionFullPath, userObject);
                if (topNodeDeleted == this)
                {
                    topNodeDeleted = null;

                    OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.ProjectDirectlyDeleted, functionFullPath, userObject);
                }
            }
            catch
            {
                topNodeDeleted = null;
                throw;
            }
        }
        #endregion

        #region Rename
        public override void Rename(string newName)
        {
            // not applicable
        }
        #endregion

        #region Copy/move to new parentJob
        public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob, string newName)
        {
            // not applicable
            return null;
        }

        public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob)
        {
            // not applicable
            return null;
        }
        public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob, string newName)
        {
            // not applicable
            return null;
        }
        #endregion

        #region Source

        /// <summary>
        /// Returns the first name made of persistentData.sourcePrefix plus a number from 1 to 998
        /// that no loaded source of this function uses. Example: with prefix P and sources P1 and
        /// P2 present, it returns P3. Reading Sources loads the collection if needed. Names are
        /// checked against the collection only, not against folders in storage.
        /// </summary>
        public string GenerateSourceName()
        {
            lock (persistentData.lockObject)
            {
                string aRet = null;
                string prefix = persistentData.sourcePrefix;

                for (int i = 1; i < 999; i++)
                {
                    aRet = prefix + i.ToString();
                    if (Sources[aRet] == null)
                        break;
                }
                return aRet;
            }
        }

        /// <summary>
        /// Same search as GenerateSourceName, over Receivers with persistentData.receiverPrefix.
        /// </summary>
        public string GenerateReceiverName()
        {
            lock (persistentData.lockObject)
            {
                string aRet = null;
                string prefix = persistentData.receiverPrefix;

                for (int i = 1; i < 999; i++)
                {
                    aRet = prefix + i.ToString();
                    if (Receivers[aRet] == null)
                        break;
                }
                return aRet;
            }
        }

        /// <summary>
        /// Validates the name and rejects it if the loaded collection already holds it. It
        /// separately rejects it when the target folder already exists in storage, which covers a
        /// folder that is not in the collection. Only then is the folder created and the source
        /// registered through AddExistingSource. A Created event for the source and a SourceAdded
        /// event for the project follow, both raised while the lock is still held.
        /// </summary>
        public IPersistentDataSource CreateSource(string sourceName)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(sourceName))
                    throw new ArgumentOutOfRangeException("CreateSource: Invalid name: '" + sourceName + "'");

                IPersistentDataSourceCollection mSources = Sources;

                if (mSources[sourceName] != null)
                    throw new ArgumentException("CreateSource: Source already exists: " + sourceName);

                string folderName = GetFolderName(PersistentDataObjectType.Source, sourceName, "", false);

                // This check catches a folder that exists in storage but was not loaded into the
                // collection.
                IStorageFolder sourceFolder = functionFolder.GetFolder(folderName);
                if (sourceFolder != null)
                    throw new ArgumentException("CreateSource: Source " + nodeName + " already exist");

                sourceFolder = functionFolder.CreateFolder(folderName);

                PersistentDataSource source = AddExistingSource(sourceFolder, sourceName);

                this.OnChanged(PersistentDataObjectType.Source, source, PersistentDataSourceEventType.Created, FullPath, null);
                this.OnChanged(PersistentDataObjectType.Project, parentFunctionProject, PersistentDataProjectEventType.SourceAdded, FullPath, null);

                return source;
            }
        }

        /// <summary>
        /// Same steps as CreateSource, for a receiver. Its Source is set to sourceName before the
        /// events are raised, so listeners already see the link.
        /// </summary>
        public IPersistentDataReceiver CreateReceiver(string receiverName, string sourceName)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(receiverName))
                    throw new ArgumentOutOfRangeException("CreateReceiver: Invalid name: '" + receiverName + "'");

                IPersistentDataReceiverCollection mReceivers = Receivers;

                if (mReceivers[receiverName] != null)
                    throw new ArgumentException("CreateReceiver: Receiver already exists: " + receiverName);

                string folderName = GetFolderName(PersistentDataObjectType.Receiver, receiverName, "", false);

                IStorageFolder receiverFolder = functionFolder.GetFolder(folderName);
                if (receiverFolder != null)
                    throw new ArgumentException("CreateReceiver: Receiver " + nodeName + " already exist");

                receiverFolder = functionFolder.CreateFolder(folderName);

                PersistentDataReceiver receiver = AddExistingReceiver(receiverFolder, receiverName);
                receiver.Source = sourceName;

                this.OnChanged(PersistentDataObjectType.Receiver, receiver, PersistentDataReceiverEventType.Created, FullPath, null);
                this.OnChanged(PersistentDataObjectType.Project, parentFunctionProject, PersistentDataProjectEventType.ReceiverAdded, FullPath, null);

                return receiver;
            }
        }

        public IPersistentDataReceiver CreateReceiver(string receiverName)
        {
            return CreateReceiver(receiverName, "All");
        }


        /// <summary>
        /// Registers the source stored in folder under tmpSourceName. If a source of that name is
        /// already loaded, it is refreshed and returned, and folder is ignored. Otherwise a new
        /// source is built from folder and added. The name check compares the name the new object
        /// reports with tmpSourceName and throws InvalidOperationException if they differ.
        /// </summary>
        internal PersistentDataSource AddExistingSource(IStorageFolder folder, string tmpSourceName)
        {
            PersistentDataSource mSource;

            mSource = (PersistentDataSource)Sources[tmpSourceName];
            if (mSource != null)
            {
                mSource.Refresh();
                return mSource;
            }

            mSource = new PersistentDataSource(folder, device, parentFunctionProject, this);
            ((PersistentDataSourceCollection)Sources).Add(mSource);

            if (mSource.Name != tmpSourceName)
                throw new InvalidOperationException("Inconsistency in source name");

            return mSource;
        }

        /// <summary>
        /// Receiver counterpart of AddExistingSource, with the same lookup, refresh, add and name
        /// check.
        /// </summary>
        internal PersistentDataReceiver AddExistingReceiver(IStorageFolder folder, string tmpReceiverName)
        {
            PersistentDataReceiver mReceiver;

            mReceiver = (PersistentDataReceiver)Receivers[tmpReceiverName];
            if (mReceiver != null)
            {
                mReceiver.Refresh();
                return mReceiver;
            }

            mReceiver = new PersistentDataReceiver(folder, device, parentFunctionProject, this);
            ((PersistentDataReceiverCollection)Receivers).Add(mReceiver);

            if (mReceiver.Name != tmpReceiverName)
                throw new InvalidOperationException("Inconsistency in Receiver name");

            return mReceiver;
        }

        /// <summary>
        /// The sources that belongs to the measurement function.
        /// OBS Each function has its own sources collection.
        /// </summary>
        public IPersistentDataSourceCollection Sources
        {
            // Loaded once per function. Later changes in storage reach the collection only through
            // the Create and AddExisting methods.
            get
            {
                lock (persistentData.lockObject)
                {
                    if (sources == null)
                    {
                        sources = new PersistentDataSourceCollection(parentFunctionProject);
                        LoadSources(sources);
                    }
                    return sources;
                }
            }
        }

        /// <summary>
        /// The receivers that belongs to the measurement function.
        /// OBS Each function has its own receivers collection.
        /// </summary>
        public IPersistentDataReceiverCollection Receivers
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (receivers == null)
                    {
                        receivers = new PersistentDataReceiverCollection(parentFunctionProject);
                        LoadReceivers(receivers);
                    }
                    return receivers;
                }
            }
        }

        /// <summary>
        /// Brings sourceCollection in line with the .S subfolders of functionFolder. A temporary
        /// collection first gets one new source for each such folder. Each existing entry whose
        /// name is still found keeps its object, and its fresh duplicate is dropped. Entries with
        /// no matching folder are removed, and whatever is left in the temporary collection is
        /// appended. Example: the collection holds A and B and the folders yield A and C; A is
        /// kept, B is removed and C is added. When called from Sources the collection starts empty,
        /// so every source found is simply added.
        /// </summary>
        private void LoadSources(PersistentDataSourceCollection sourceCollection)
        {
            // Only load the new sources.
            int i;
            PersistentDataSourceCollection tmpSources = new PersistentDataSourceCollection(parentFunctionProject);

            IStorageNodeCollection nodeCollection = functionFolder.Nodes;
            for (int nodeCount = nodeCollection.Count, j = 0; j < nodeCount; j++)
            {
                IStorageNode tmpNode = nodeCollection[j];
                if (tmpNode.Type == StorageNodeType.Folder)
                {
                    IStorageFolder tmpFolder = (IStorageFolder)tmpNode;
                    if (tmpFolder.Name.EndsWith(".S"))
                    {
                        tmpSources.Add(new PersistentDataSource(tmpFolder, device, parentFunctionProject, this));
                    }
                }
            }


            // remove all sources in sourceCollection that are in tmpSources, and remove the sources in sourceCollection
            // which aren't in tmpSources
            for (int count = sourceCollection.Count, j = 0; j < count; j++)
            {
                PersistentDataSource oldSourceData = (PersistentDataSource)sourceCollection[j];
                PersistentDataSource newSourceData = (PersistentDataSource)tmpSources[oldSourceData.Name];
                if (newSourceData != null)
                {
                    tmpSources.Remove(newSourceData);
                }
                else
                {
                    string xPath = oldSourceData.FullPath;
                    sourceCollection.Remove(oldSourceData);
                    // After a removal the next entry shifts into slot j. Stepping j and count back
                    // tests that entry instead of skipping it.
                    j--;
                    count--;
                }
            }

            // Add all remaining sources
            {
                int count = tmpSources.Count;
                for (i = 0; i < count; i++)
                {
                    sourceCollection.Add(tmpSources[i]);
                }
            }
        }


        /// <summary>
        /// Same reconcile as LoadSources, over the .R subfolders.
        /// </summary>
        private void LoadReceivers(PersistentDataReceiverCollection receiverCollection)
        {
            // Only load the new receivers.
            int i;
            PersistentDataReceiverCollection tmpReceivers = new PersistentDataReceiverCollection(parentFunctionProject);

            IStorageNodeCollection nodeCollection = functionFolder.Nodes;
            for (int nodeCount = nodeCollection.Count, j = 0; j < nodeCount; j++)
            {
                IStorageNode tmpNode = nodeCollection[j];
                if (tmpNode.Type == StorageNodeType.Folder)
                {
                    IStorageFolder tmpFolder = (IStorageFolder)tmpNode;
                    if (tmpFolder.Name.EndsWith(".R"))
                    {
                        tmpReceivers.Add(new PersistentDataReceiver(tmpFolder, device, parentFunctionProject, this));
                    }
                }
            }


            // remove all receivers in receiverCollection that are in tmpReceivers, and remove the receivers in
            // receiverCollection which aren't in tmpReceivers
            for (int count = receiverCollection.Count, j = 0; j < count; j++)
            {
                PersistentDataReceiver oldReceiverData = (PersistentDataReceiver)receiverCollection[j];
                PersistentDataReceiver newReceiverData = (PersistentDataReceiver)tmpReceivers[oldReceiverData.Name];
                if (newReceiverData != null)
                {
                    tmpReceivers.Remove(newReceiverData);
                }
                else
                {
                    string xPath = oldReceiverData.FullPath;
                    receiverCollection.Remove(oldReceiverData);
                    j--;
                    count--;
                }
            }

            // Add all remaining receivers.
            {
                int count = tmpReceivers.Count;
                for (i = 0; i < count; i++)
                {
                    receiverCollection.Add(tmpReceivers[i]);
                }
            }
        }
        #endregion

        #region Relation

        public IPersistentDataRelationCollection Relations
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (relations == null)
                    {
                        // OBS This will always be new
                        relations = new PersistentDataRelationCollection(parentFunctionProject);
                        // After this first load, only CopyTo calls LoadRelations again, directly
                        // on the cached collection.
                        LoadRelations(relations);
                    }
                    return relations;
                }
            }
        }

        /// <summary>
        /// Same reconcile as LoadSources, over the .M subfolders. Existing objects are kept, so
        /// relation objects already handed out stay in the collection when CopyTo reloads it.
        /// </summary>
        private void LoadRelations(PersistentDataRelationCollection relationCollection)
        {
            // Only load new relations
            int i;
            PersistentDataRelationCollection tmpRelations = new PersistentDataRelationCollection(parentFunctionProject);

            IStorageNodeCollection nodeCollection = functionFolder.Nodes;
            for (int nodeCount = nodeCollection.Count, j = 0; j < nodeCount; j++)
            {
                IStorageNode tmpNode = nodeCollection[j];
                if (tmpNode.Type == StorageNodeType.Folder)
                {
                    IStorageFolder tmpFolder = (IStorageFolder)tmpNode;
                    if (tmpFolder.Name.EndsWith(".M"))
                    {
                        tmpRelations.Add(new PersistentDataRelation(tmpFolder, device, parentFunctionProject, this));
                    }
                }
            }


            // remove all relations in relationCollection that are in tmpRelations, and remove the relations in
            // relationCollection which aren't in tmpRelations
            for (int count = relationCollection.Count, j = 0; j < count; j++)
            {
                PersistentDataRelation oldRelationData = (PersistentDataRelation)relationCollection[j];
                PersistentDataRelation newRelationData = (PersistentDataRelation)tmpRelations[oldRelationData.Name];
                if (newRelationData != null)
                {
                    tmpRelations.Remove(newRelationData);
                }
                else
                {
                    string xPath = oldRelationData.FullPath;
                    relationCollection.Remove(oldRelationData);
                    j--;
                    count--;
                }
            }

            // Add all remaining relations.
            {
                int count = tmpRelations.Count;
                for (i = 0; i < count; i++)
                {
                    relationCollection.Add(tmpRelations[i]);
                }
            }
        }
        #endregion

        #region CreateRelation
        /// <summary>
        /// Same checks and folder creation as CreateSource, but it raises no change events.
        /// </summary>
        public IPersistentDataRelation CreateRelationBegin(string relationName)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(relationName))
                    throw new ArgumentOutOfRangeException("CreateRelation: Invalid name: '" + relationName + "'");

                IPersistentDataRelationCollection tmpRelations = Relations;

                if (tmpRelations[relationName] != null)
                    throw new ArgumentException("CreateRelation: Relation already exists: " + relationName);

                string folderName = GetFolderName(PersistentDataObjectType.Relation, relationName, "", false);

                IStorageFolder relationFolder = functionFolder.GetFolder(folderName);
                if (relationFolder != null)
                    throw new ArgumentException("CreateRelation: Relation " + nodeName + " already exist");

                relationFolder = functionFolder.CreateFolder(folderName);

                PersistentDataRelation relation = AddExistingRelation(relationFolder, relationName);

                return relation;
            }
        }


        /// <summary>
        /// Relation counterpart of AddExistingSource. The lookup goes through Relations, so the
        /// collection is loaded first if needed.
        /// </summary>
        internal PersistentDataRelation AddExistingRelation(IStorageFolder folder, string tmpRelationName)
        {
            PersistentDataRelation mRelation;

            PersistentDataRelationCollection tmpRelations = (PersistentDataRelationCollection)Relations;

            mRelation = (PersistentDataRelation)tmpRelations[tmpRelationName];
            if (mRelation != null)
            {
                mRelation.Refresh();
                return mRelation;
            }

            mRelation = new PersistentDataRelation(folder, device, parentFunctionProject, this);
            tmpRelations.Add(mRelation);

            if (mRelation.Name != tmpRelationName)
                throw new InvalidOperationException("Inconsistency in relation name");

            return mRelation;
        }

        #endregion

        #region LastSavedRelation

        /// <summary>
        /// Gets or sets the name of last saved relation.
        /// </summary>
        public string LastSavedRelation
        {
            // Returns null when the annotation has never been written.
            get
            {
                lock (persistentData.lockObject)
                {
                    if (functionFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation;
                    annotation = internalAnnotationGroup.GetAnnotation("LastSavedRelation");
                    if (annotation == null)
                        return null;

                    return annotation.Value;
                }
            }
            // Creates the annotation on the first write and returns without saving when the value
            // is unchanged. Otherwise it saves only while not buffered.
            set
            {
                lock (persistentData.lockObject)
                {
                    if (functionFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation;
                    annotation = internalAnnotationGroup.GetAnnotation("LastSavedRelation");
                    if (annotation == null)
                        annotation = internalAnnotationGroup.NewAnnotation("LastSavedRelation", null, null, value);
                    else
                    {
                        if (annotation.Value == value)
                            return;
                        annotation.Value = value;
                    }

                    if (!isBuffered)
                        internalAnnotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
                }
            }
        }
        #endregion

    }
}
