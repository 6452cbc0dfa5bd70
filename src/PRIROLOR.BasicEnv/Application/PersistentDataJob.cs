/*
 * Represents one job folder in the persistent storage tree. It manages the job's child jobs and
 * projects, its stored naming counters and prefixes, and its create, copy, move, rename and delete
 * operations. Counters and prefixes are kept as string annotations in internalAnnotationGroup and
 * are written back through CheckSaveAnnotations when they change. The Jobs and Projects
 * collections are held through weak references, built from the folder's subfolders on first use by
 * LoadJobs and LoadProjects, and reconciled with storage again by Refresh. CreateJobBegin, CopyTo,
 * MoveTo, Rename and Delete do their storage and collection work under persistentData.lockObject
 * and raise OnChanged events only after leaving it. Job creation can be split into a Begin step
 * that writes and registers the folder and a CreateJobEnd step that announces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A node of type Job that can contain both child jobs and projects. The top job has a null
    /// parentJob, and DeleteNoEvent refuses to delete it.
    /// </summary>
    class PersistentDataJob : PersistentDataNode, IPersistentDataJob
    {
        internal PersistentDataJobCollection parentJobCollection = null;
        /// <summary>
        /// Weak cache of the child job collection. When nothing else holds the collection it can be
        /// garbage-collected, and the Jobs getter then rebuilds it from storage. It stays null
        /// until Jobs is first read.
        /// </summary>
        WeakReference jobs = null;
        /// <summary>
        /// Weak cache of the project collection, handled the same way by the Projects getter.
        /// </summary>
        WeakReference projects = null;

        /// <summary>
        /// Passes PersistentDataObjectType.Job to the base. parentJob is null only for the top job.
        /// </summary>
        internal PersistentDataJob(IStorageFolder jobFolder, PersistentDataDevice device, PersistentDataJob parentJob)
            : base(PersistentDataObjectType.Job, jobFolder, device, parentJob)
        {
        }

        /// <summary>
        /// The number that GenerateProjectName starts probing from, stored as a decimal string in
        /// the ProjectCounter annotation. It reads as 1 when the annotation has never been written.
        /// </summary>
        public int ProjectCounter
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    // Each accessor here calls NodeDeleted before touching annotations when the
                    // node has lost its storage folder, which is how MoveTo leaves the instance it
                    // moved away from.
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectCounter");
                    // A stored value that is not a valid integer makes int.Parse throw
                    // FormatException on the next line.
                    if (annotation == null)
                        return 1;
                    else
                        return int.Parse(annotation.Value);
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    // The comparison below is done on this string form, so assigning the number
                    // already stored returns without saving.
                    string ProjectCounterValue = value.ToString();
                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectCounter");
                    // A missing annotation is created with the new value and then saved below.
                    if (annotation == null)
                        internalAnnotationGroup.NewAnnotation("ProjectCounter", null, null, ProjectCounterValue);
                    else
                    {
                        // An unchanged value returns before CheckSaveAnnotations, so no save is
                        // issued.
                        if (annotation.Value == ProjectCounterValue)
                            return;
                        annotation.Value = ProjectCounterValue;
                    }
                    CheckSaveAnnotations(internalAnnotationGroup);
                }
            }
        }

        /// <summary>
        /// 3 possibilities: UserDefined, FromDate or FromProjectType
        /// </summary>
        public ProjectPrefixSelectorType ProjectPrefixSelector
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    // The enum is stored as its integer value and cast back. A missing annotation
                    // means UserDefined.
                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefixSelector");
                    if (annotation == null)
                        return ProjectPrefixSelectorType.UserDefined;
                    return (ProjectPrefixSelectorType)(int.Parse(annotation.Value));
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefixSelector");
                    // This setter has no equality check, so every assignment saves the annotation
                    // group, even when the value is unchanged.
                    if (annotation == null)
                        annotation = internalAnnotationGroup.NewAnnotation("ProjectPrefixSelector", null, null, ((int)value).ToString());
                    else
                        annotation.Value = ((int)value).ToString();
                    CheckSaveAnnotations(internalAnnotationGroup);
                }
            }
        }

        /// <summary>
        /// The prefix that GenerateProjectName last used for this job. It compares this with the
        /// user's current prefix to decide whether numbering restarts at 1. It reads as an empty
        /// string when never set.
        /// </summary>
        public string ProjectPrefix
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefix");
                    if (annotation == null)
                        return "";
                    return annotation.Value;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefix");
                    if (annotation == null)
                        annotation = internalAnnotationGroup.NewAnnotation("ProjectPrefix", null, null, value);
                    else
                    {
                        // Same early return as in ProjectCounter: an identical string skips the
                        // save.
                        if (annotation.Value == value)
                            return;
                        annotation.Value = value;
                    }
                    CheckSaveAnnotations(internalAnnotationGroup);
                }
            }
        }

        /// <summary>
        /// Kept in its own annotation, with the same empty-string default and unchanged-value check
        /// as ProjectPrefix. GenerateProjectName in this class reads the date prefix from the user
        /// preferences, not from this property.
        /// </summary>
        public string ProjectPrefixFromDate
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefixFromDate");
                    if (annotation == null)
                        return "";
                    return annotation.Value;
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("ProjectPrefixFromDate");
                    if (annotation == null)
                        annotation = internalAnnotationGroup.NewAnnotation("ProjectPrefixFromDate", null, null, value);
                    else
                    {
                        if (annotation.Value == value)
                            return;
                        annotation.Value = value;
                    }
                    CheckSaveAnnotations(internalAnnotationGroup);
                }
            }
        }

        /// <summary>
        /// Backed by the base isValid field, without the lock or NodeDeleted check used elsewhere.
        /// CreateJobBegin clears it on a child created without events, and CreateJobEnd sets it
        /// again when those events are raised.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        /// <summary>
        /// Builds the next free project name as a prefix plus a three-digit number and stores the
        /// number used in ProjectCounter. The prefix comes from the user preferences:
        /// ProjectPrefixFromDate when the selector is FromDate, otherwise ProjectPrefix, so
        /// FromProjectType also takes ProjectPrefix here.
        /// </summary>
        public string GenerateProjectName()
        {
            lock (persistentData.lockObject)
            {
                string projectName = null;
                ProjectPrefixSelectorType projectPrefixSelector = Device.User.Preferences.ProjectPrefixSelector;
                string newPrefix = Device.User.Preferences.ProjectPrefix;
                if (projectPrefixSelector == ProjectPrefixSelectorType.FromDate)
                    newPrefix = Device.User.Preferences.ProjectPrefixFromDate;
                string oldPrefix = this.ProjectPrefix;
                int param;
                // A changed prefix restarts numbering at 1 and records the new prefix. The same
                // prefix continues from the stored counter. For example, with stored prefix "A"
                // and counter 12, preference "A" gives param 12, while preference "B" gives param
                // 1 and stores "B".
                if (oldPrefix != newPrefix)
                {
                    param = 1;
                    this.ProjectPrefix = newPrefix;
                }
                else
                    param = this.ProjectCounter;

                // Wrap around if needed
                bool ReAssign = true;
                // Probes at most 999 names. With prefix "A" and param 12 it tries "A012", then
                // "A013", and so on while GetProject finds each one taken. D3 pads to three
                // digits, so 7 becomes "007".
                for (int i = 0; i < 999; i++)
                {
                    projectName = newPrefix + param.ToString("D3");
                    if (GetProject(projectName) == null)
                        break;
                    // Passing 999 wraps param back to 1. ReAssign allows this wrap only once per
                    // call.
                    if (++param > 999)
                        if (ReAssign)
                        {
                            ReAssign = false;
                            param = 1;
                        }
                }
                // Stores the number of the name being returned, not the one after it. The next
                // call therefore starts probing at that name and moves past it if a project with
                // that name now exists.
                ProjectCounter = param;
                return projectName;
            }
        }

        /// <summary>
        /// Counter for GenerateJobName. It uses the same string storage, default of 1 and
        /// unchanged-value check as ProjectCounter.
        /// </summary>
        public int JobCounter
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("JobCounter");
                    if (annotation == null)
                        return 1;
                    else
                        return int.Parse(annotation.Value);
                }
            }
            set
            {
                lock (persistentData.lockObject)
                {
                    if (storageFolder == null)
                        NodeDeleted();

                    string JobCounterValue = value.ToString();
                    IStorageAnnotation annotation = internalAnnotationGroup.GetAnnotation("JobCounter");
                    if (annotation == null)
                        internalAnnotationGroup.NewAnnotation("JobCounter", null, null, JobCounterValue);
                    else
                    {
                        if (annotation.Value == JobCounterValue)
                            return;
                        annotation.Value = JobCounterValue;
                    }
                    CheckSaveAnnotations(internalAnnotationGroup);
                }
            }
        }

        /// <summary>
        /// Same probe as GenerateProjectName, but with persistentData.jobPrefix, two-digit numbers
        /// and a limit of 99 names. The prefix is not compared with a stored one, so numbering
        /// continues from JobCounter. For example, prefix "J" and counter 5 try "J05" first.
        /// </summary>
        public string GenerateJobName()
        {
            lock (persistentData.lockObject)
            {
                string jobName = null;
                string newPrefix = persistentData.jobPrefix;
                int param = JobCounter;

                // Wrap around if needed
                bool ReAssign = true;
                for (int i = 0; i < 99; i++)
                {
                    jobName = newPrefix + param.ToString("D2");
                    if (GetJob(jobName) == null)
                        break;
                    // Passing 99 wraps to 1, again only once per call.
                    if (++param > 99)
                        if (ReAssign)
                        {
                            ReAssign = false;
                            param = 1;
                        }
                }
                JobCounter = param;
                return jobName;
            }
        }

        /// <summary>
        /// Registers a job folder that already exists on storage and returns its node. The folder
        /// name is parsed into job name, template type and hidden flag, and only the name is used.
        /// If a job of that name is already known, that node is refreshed and returned, so calling
        /// this twice for one folder leaves one entry.
        /// </summary>
        internal PersistentDataJob AddExistingJob(IStorageFolder folder)
        {
            string added_jobName;
            string added_templateTypeName;
            bool added_hidden;
            GetNodeNameAndTemplateType(folder.Name, out added_jobName, out added_templateTypeName, out added_hidden);

            // GetJob reads Jobs, which may rebuild the collection from storage and so already
            // contain this folder. In that case the loaded node is returned instead of adding a
            // duplicate.
            PersistentDataJob newChildJob = (PersistentDataJob)GetJob(added_jobName);
            if (newChildJob != null)
            {
                newChildJob.Refresh();
                return newChildJob;
            }

            // Only reached for an unknown name: a fresh node is built on the folder with this job
            // as parent and appended without any event.
            PersistentDataJobCollection jobs = (PersistentDataJobCollection)Jobs;
            newChildJob = new PersistentDataJob(folder, device, this);
            jobs.Add(newChildJob);
            return newChildJob;
        }

        /// <summary>
        /// CreateJobBegin... / CreateJobEnd
        ///            Allows to create a job in 2 stages. 
        ///            This is useful when we need to make sure the object is completely saved before
        ///            a change event attached to it is propagated.
        /// </summary>
        public IPersistentDataJob CreateJobBegin(string jobName, bool hidden, bool sendEvents)
        {
            // Validates the name, rejects a duplicate, creates the folder and registers it, all
            // under the lock. With sendEvents false the events are left for CreateJobEnd on the
            // returned child.
            PersistentDataJob newChildJob;
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(jobName))
                    throw new ArgumentOutOfRangeException("CreateJob: Invalid name: '" + jobName + "'");

                // Check if Job with the same name does not already exist
                IPersistentDataJobCollection existingJobs = Jobs;
                // The duplicate check uses the name before the hidden prefix is added below,
                // matching GetJob, which looks hidden names up without the prefix.
                if (existingJobs[jobName] != null)
                    throw new InvalidOperationException("CreateJob: Job already exists: " + jobName);

                jobName = (hidden ? HiddenPrefix : "") + jobName;

                // Create a folder for the new job
                string folderName = GetFolderName(PersistentDataObjectType.Job, jobName, null, true);
                // A folder already present under the computed name is rejected even when the
                // collection did not list a job for it.
                IStorageFolder jobStorageFolder = storageFolder.GetFolder(folderName);
                if (jobStorageFolder != null)
                    throw new ArgumentException("CreateJob: Job " + nodeName + " already exist");
                jobStorageFolder = storageFolder.CreateFolder(folderName);

                // Add the job to the Jobs collection
                newChildJob = AddExistingJob(jobStorageFolder);
            }
            // Events are raised after the lock is released: Created on the new child, then
            // JobAdded on this parent, both carrying the child's full path. Otherwise the child is
            // marked not valid until CreateJobEnd runs.
            if (sendEvents)
            {
                OnChanged(PersistentDataObjectType.Job, newChildJob, PersistentDataJobEventType.Created, newChildJob.FullPath, null);
                OnChanged(PersistentDataObjectType.Job, this, PersistentDataJobEventType.JobAdded, newChildJob.FullPath, null);
            }
            else
                newChildJob.IsValid = false;
            return newChildJob;
        }

        /// <summary>
        /// Second stage, called on the child that CreateJobBegin returned with sendEvents false. It
        /// refreshes the folder, marks the node valid, and raises the Created and JobAdded events
        /// that were held back, the latter on parentJob. It takes no lock.
        /// </summary>
        public void CreateJobEnd()
        {
            // Get Windows CE to figure out the file in the directory.
            storageFolder.Refresh();
            isValid = true;

            OnChanged(PersistentDataObjectType.Job, this, PersistentDataJobEventType.Created, FullPath, null);
            OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.JobAdded, FullPath, null);
        }

        /// <summary>
        /// Single-stage creation: not hidden, with events raised at once.
        /// </summary>
        public IPersistentDataJob CreateJob(string jobName)
        {
            return CreateJobBegin(jobName, false, true);
        }

        /// <summary>
        /// Single-stage creation with a choice of hidden, with events raised at once.
        /// </summary>
        public IPersistentDataJob CreateJob(string jobName, bool hidden)
        {
            return CreateJobBegin(jobName, hidden, true);
        }

        /// <summary>
        /// A name that starts with HiddenPrefix has the prefix removed before indexing Jobs, so the
        /// prefixed and bare forms find the same job. A null jobName fails on IndexOf.
        /// </summary>
        public IPersistentDataJob GetJob(string jobName)
        {
            lock (persistentData.lockObject)
            {
                if (jobName.IndexOf(HiddenPrefix) == 0)
                    return Jobs[jobName.Replace(HiddenPrefix, "")];
                return Jobs[jobName];
            }
        }

        /// <summary>
        /// Returns the cached collection while the weak reference still holds it. Otherwise it
        /// builds a new one, caches it weakly and fills it from storage, so nodes in a rebuilt
        /// collection are new objects. Callers that keep the returned collection also keep the
        /// cache alive.
        /// </summary>
        public IPersistentDataJobCollection Jobs
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IPersistentDataJobCollection jobsCollection = null;
                    if (jobs != null)
                        jobsCollection = jobs.Target as IPersistentDataJobCollection;
                    if (jobsCollection == null)
                    {
                        PersistentDataJobCollection newJobCollection = new PersistentDataJobCollection(this);
                        // The weak reference is set before LoadJobs runs, so any read of Jobs made
                        // during loading returns this collection instead of starting another load.
                        jobs = new WeakReference(newJobCollection);
                        LoadJobs(newJobCollection);
                        return newJobCollection;
                    }
                    else
                        return jobsCollection;
                }
            }
        }

        /// <summary>
        /// Reconciles jobCollection with the job folders now on storage, without raising events.
        /// Subfolders whose names end with JobFolderExtension are wrapped in fresh nodes in a
        /// scratch collection. Existing entries whose name is still present keep their node object,
        /// entries with no folder are dropped, and scratch nodes left over are appended. Called on
        /// the empty collection from Jobs, every scanned folder is simply added.
        /// </summary>
        void LoadJobs(PersistentDataJobCollection jobCollection)
        {
            PersistentDataJobCollection newJobCollection = new PersistentDataJobCollection(this);

            IStorageNodeCollection projectDirectories = storageFolder.Nodes;
            int Count = projectDirectories.Count;
            for (int i = 0; i < Count; i++)
            {
                IStorageNode node = projectDirectories[i];
                if (node.Type == StorageNodeType.Folder)
                {
                    IStorageFolder folder = (IStorageFolder)node;
                    if (folder.Name.EndsWith(JobFolderExtension))
                        newJobCollection.Add(new PersistentDataJob(folder, device, this));
                }
            }

            // Remove any low priority (local) object that does not exist in the new device.
            // No event is fired, this is to keep the devices collection synchronized.
            for (int i = 0, j = jobCollection.Count; i < j; i++)
            {
                // Example: jobCollection holds A and B, and storage holds B and C. A has no match,
                // so it is removed and i and j step back, so the entry shifted into slot i is not
                // skipped. B matches and its scratch twin is discarded. C remains and is appended,
                // giving B and C with the original B node.
                PersistentDataJob refreshedChild = (PersistentDataJob)jobCollection[i];
                PersistentDataJob newChild = (PersistentDataJob)newJobCollection[refreshedChild.Name];
                if (newChild != null)
                    newJobCollection.Remove(newChild);
                else
                {
                    string childFullPath = refreshedChild.FullPath;
                    jobCollection.Remove(refreshedChild);
                    i--;
                    j--;
                }
            }

            // Add the new Jobs to the device object collection
            // No event is fired, this is to keep the devices collection synchronized.
            int newJobCount = newJobCollection.Count;
            // Only scratch nodes with no existing counterpart reach this point, so no name is
            // added twice.
            for (int i = 0; i < newJobCount; i++)
                jobCollection.Add(newJobCollection[i]);
        }

        /// <summary>
        /// Project counterpart of AddExistingJob. It reuses and refreshes a known project of the
        /// parsed name, otherwise it constructs a PersistentDataProject on the folder and adds it.
        /// </summary>
        internal PersistentDataProject AddExistingProject(IStorageFolder folder)
        {
            string added_projectName;
            string added_templateTypeName;
            bool added_hidden;
            GetNodeNameAndTemplateType(folder.Name, out added_projectName, out added_templateTypeName, out added_hidden);

            PersistentDataProjectCollection projects = (PersistentDataProjectCollection)Projects;
            PersistentDataProject newChildProject = (PersistentDataProject)GetProject(added_projectName);
            if (newChildProject != null)
            {
                newChildProject.Refresh();
                return newChildProject;
            }

            newChildProject = new PersistentDataProject(folder, device, this);
            projects.Add(newChildProject);
            // The node's own Name must equal the name parsed from the folder. On a mismatch the
            // exception is thrown after the node has already been added to Projects.
            if (newChildProject.Name != added_projectName)
                throw new InvalidOperationException("Inconsistency in project name");
            return newChildProject;
        }

        /// <summary>
        /// Like AddExistingProject, but the returned node is always a
        /// PersistentDataFunctionProject.
        /// </summary>
        internal PersistentDataFunctionProject AddExistingFunctionProject(IStorageFolder folder)
        {
            string added_projectName;
            string added_templateTypeName;
            bool added_hidden;
            GetNodeNameAndTemplateType(folder.Name, out added_projectName, out added_templateTypeName, out added_hidden);

            PersistentDataProjectCollection projects = (PersistentDataProjectCollection)Projects;
            PersistentDataProject newChildProject = (PersistentDataProject)GetProject(added_projectName);
            // A known entry of another project type, as LoadProjects creates for folder names
            // without the RT, BA or DUALCHBA markers, is removed so that a function project node
            // replaces it for the same folder.
            if ((newChildProject != null) && !(newChildProject is PersistentDataFunctionProject))
            {
                projects.Remove(newChildProject);
                newChildProject = null;
            }

            if (newChildProject != null)
            {
                newChildProject.Refresh();
                return (PersistentDataFunctionProject)newChildProject;
            }
            newChildProject = new PersistentDataFunctionProject(folder, device, this);
            projects.Add(newChildProject);
            // Same name consistency check as AddExistingProject, again after the add.
            if (newChildProject.Name != added_projectName)
                throw new InvalidOperationException("Inconsistency in project name");
            return (PersistentDataFunctionProject)newChildProject;
        }

        /// <summary>
        /// CreateFunctionProjectBegin... / CreateProjectEnd
        ///            Allows to create a project in 2 stages. 
        ///            This is useful when we need to make sure the object is completely saved before
        ///            a change event attached to it is propagated.
        /// </summary>
        public IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName, string templateTypeName, string taskType, string functionType)
        {
            // Non-hidden overload.
            return CreateFunctionProjectBegin(projectName, templateTypeName, taskType, functionType, false);
        }

        /// <summary>
        /// Creates the project folder, registers it as a function project and, depending on
        /// templateTypeName, adds its first functions, all under the lock. No change events are
        /// raised here.
        /// </summary>
        public IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName, string templateTypeName, string taskType, string functionType, bool hidden)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(projectName))
                    throw new ArgumentOutOfRangeException("CreateProject: Invalid name: '" + projectName + "'");

                // Here the prefix is added before the duplicate check, unlike in CreateJobBegin.
                // The collection is keyed by the bare name, so the lookup goes through GetProject,
                // which removes the prefix.
                projectName = (hidden ? HiddenPrefix : "") + projectName;

                // Check if Project with the same name does not already exist
                if (GetProject(projectName) != null)
                    throw new ArgumentException("CreateProject: Project already exists: " + projectName);
                // Create a folder for the new project
                string folderName = GetFolderName(PersistentDataObjectType.Project, projectName, "", false);
                // A folder already on storage under the computed name is rejected even when no
                // registered project uses it.
                IStorageFolder projectStorageFolder = storageFolder.GetFolder(folderName);
                if (projectStorageFolder != null)
                    throw new ArgumentException("CreateProject: Project " + nodeName + " already exist");

                projectStorageFolder = storageFolder.CreateFolder(folderName);

                // Add the project to the Projects collection
                PersistentDataFunctionProject newChildProject = AddExistingFunctionProject(projectStorageFolder);

                // creating functions

                switch (templateTypeName)
                {
                    // RT creates a single function of functionType, or T2 when functionType is
                    // empty, and adds it to Functions explicitly. A templateTypeName other than
                    // RT, BA or DUALCHBA creates no functions.
                    case "RT":
                        {
                            if (functionType == "")
                                functionType = "T2";
                            PersistentDataFunction newFunction = newChildProject.CreateFunctionBegin(functionType, false) as PersistentDataFunction;
                            ((PersistentDataFunctionCollection)newChildProject.Functions).Add(newFunction);
                        }
                        break;
                    // BA and DUALCHBA create four functions in a fixed order, named from
                    // BACalculation.SuppFunc as B2, L1, L2 and T2. Each is created with the second
                    // argument true, where RT passes false, and each is added to Functions after
                    // it is created.
                    case "BA":
                    case "DUALCHBA":
                        {
                            if (functionType == "")
                                functionType = "L1";
                            PersistentDataFunctionCollection functions = (PersistentDataFunctionCollection)newChildProject.Functions;
                            PersistentDataFunction newFunction = newChildProject.CreateFunctionBegin(BACalculation.SuppFunc.B2.ToString(), true) as PersistentDataFunction;
                            functions.Add(newFunction);
                            newFunction = newChildProject.CreateFunctionBegin(BACalculation.SuppFunc.L1.ToString(), true) as PersistentDataFunction;
                            functions.Add(newFunction);
                            newFunction = newChildProject.CreateFunctionBegin(BACalculation.SuppFunc.L2.ToString(), true) as PersistentDataFunction;
                            functions.Add(newFunction);
                            newFunction = newChildProject.CreateFunctionBegin(BACalculation.SuppFunc.T2.ToString(), true) as PersistentDataFunction;
                            functions.Add(newFunction);
                        }
                        break;
                }
                return newChildProject;
            }
        }

        /// <summary>
        /// CreateProjectBegin... / CreateJobEnd
        ///            Allows to create a project in 2 stages. 
        ///            This is useful when we need to make sure the object is completely saved before
        ///            a change event attached to it is propagated.
        /// </summary>
        public IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName)
        {
            // Non-hidden overload.
            return CreateFunctionProjectBegin(projectName, false);
        }

        /// <summary>
        /// Same validation, duplicate check and folder creation as the templated overload, but the
        /// function project is registered with no functions added and no events raised.
        /// </summary>
        public IPersistentDataFunctionProject CreateFunctionProjectBegin(string projectName, bool hidden)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(projectName))
                    throw new ArgumentOutOfRangeException("CreateProject: Invalid name: '" + projectName + "'");

                // The hidden prefix is added before the duplicate check, and GetProject strips it
                // again for the lookup.
                projectName = (hidden ? HiddenPrefix : "") + projectName;

                // Check if Project with the same name does not already exist
                if (GetProject(projectName) != null)
                    throw new ArgumentException("CreateProject: Project already exists: " + projectName);
                // Create a folder for the new project
                string folderName = GetFolderName(PersistentDataObjectType.Project, projectName, "", false);
                IStorageFolder projectStorageFolder = storageFolder.GetFolder(folderName);
                if (projectStorageFolder != null)
                    throw new ArgumentException("CreateProject: Project " + nodeName + " already exist");

                projectStorageFolder = storageFolder.CreateFolder(folderName);

                // Add the project to the Projects collection
                PersistentDataProject newChildProject = AddExistingFunctionProject(projectStorageFolder);
                return (PersistentDataFunctionProject)newChildProject;
            }
        }

        public IPersistentDataProject CreateProjectBegin(string projectName)
        {
            // Non-hidden overload.
            return CreateProjectBegin(projectName, false);
        }

        /// <summary>
        /// Creates a plain project folder and registers it through AddExistingProject under the
        /// lock. No events are raised here.
        /// </summary>
        public IPersistentDataProject CreateProjectBegin(string projectName, bool hidden)
        {
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(projectName))
                    throw new ArgumentOutOfRangeException("CreateProject: Invalid name: '" + projectName + "'");

                projectName = (hidden ? HiddenPrefix : "") + projectName;

                // Check if Project with the same name does not already exist
                if (GetProject(projectName) != null)
                    throw new ArgumentException("CreateProject: Project already exists: " + projectName);

                // Create a folder for the new project
                string folderName = GetFolderName(PersistentDataObjectType.Project, projectName, "", false);
                // A folder already on storage under the computed name is rejected even when no
                // registered project uses it.
                IStorageFolder jobStorageFolder = storageFolder.GetFolder(folderName);
                if (jobStorageFolder != null)
                    throw new ArgumentException("CreateProject: Project " + nodeName + " already exist");

                jobStorageFolder = storageFolder.CreateFolder(folderName);

                // Add the project to the Projects collection
                PersistentDataProject newChildProject = AddExistingProject(jobStorageFolder);
                return newChildProject;
            }
        }

        /// <summary>
        /// Takes a project off this job and parks its folder on the file system. The project is
        /// removed from Projects and from this folder's storage nodes. The real directory, found by
        /// joining the device path and the folder's full path, is then moved to
        /// SuspendedProjectsDirectory, under the guid, keeping its last path segment. No lock is
        /// taken and no events are raised.
        /// </summary>
        public void SuspendCreateProject(IPersistentDataProject project, string guid)
        {
            ((PersistentDataProjectCollection)Projects).Remove(project);
            StorageFolder.Nodes.Remove(project.StorageFolder);
            string deviceFolder = project.StorageFolder.Device.DevicePath + project.StorageFolder.FullPath;
            string suspendFolder = System.IO.Path.Combine(SuspendedProjectsDirectory, guid + "\\" + System.IO.Path.GetFileName(deviceFolder));
            // Nothing is moved when the directory no longer exists. The guid directory is created
            // first when missing, because Directory.Move needs the destination's parent to exist.
            if (Directory.Exists(deviceFolder))
            {
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(suspendFolder)))
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(suspendFolder));
                Directory.Move(deviceFolder, suspendFolder);
            }
        }

        /// <summary>
        /// Reverses SuspendCreateProject for the same guid, rebuilding both paths the same way.
        /// Only the file system changes; the Projects collection is left as it is. Nothing happens
        /// when no suspended folder exists for that guid.
        /// </summary>
        public void ResumeCreateProject(IPersistentDataProject project, string guid)
        {
            string deviceFolder = project.StorageFolder.Device.DevicePath + project.StorageFolder.FullPath;
            string suspendFolder = System.IO.Path.Combine(SuspendedProjectsDirectory, guid + "\\" + System.IO.Path.GetFileName(deviceFolder));
            if (Directory.Exists(suspendFolder))
            {
                // Any directory at the original location is deleted recursively first, because
                // Directory.Move fails when the destination already exists.
                if (Directory.Exists(deviceFolder))
                    Directory.Delete(deviceFolder, true);
                // Forces a garbage collection, waits for pending finalizers and pumps pending
                // Windows Forms messages before the move.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.Windows.Forms.Application.DoEvents();
                // If working on NVFS or NAND device, move operation will fail.
                Directory.Move(suspendFolder, deviceFolder);
            }
        }

        /// <summary>
        /// Same hidden-prefix handling as GetJob, applied to Projects.
        /// </summary>
        public IPersistentDataProject GetProject(string projectName)
        {
            lock (persistentData.lockObject)
            {
                if (projectName.IndexOf(HiddenPrefix) == 0)
                    return Projects[projectName.Replace(HiddenPrefix, "")];
                return Projects[projectName];
            }
        }

        /// <summary>
        /// Same weak caching as Jobs. The new collection is cached before LoadProjects fills it.
        /// </summary>
        public IPersistentDataProjectCollection Projects
        {
            get
            {
                lock (persistentData.lockObject)
                {
                    IPersistentDataProjectCollection projectsCollection = null;
                    if (projects != null)
                        projectsCollection = projects.Target as IPersistentDataProjectCollection;
                    if (projectsCollection == null)
                    {
                        PersistentDataProjectCollection newProjectCollection = new PersistentDataProjectCollection(this);
                        projects = new WeakReference(newProjectCollection);
                        LoadProjects(newProjectCollection);
                        return newProjectCollection;
                    }
                    else
                        return projectsCollection;
                }
            }
        }
        /// <summary>
        /// Same reconciliation as LoadJobs for folders ending in ProjectFolderExtension, with two
        /// differences: each folder's node type is chosen from its name, and the collection is
        /// sorted at the end.
        /// </summary>
        void LoadProjects(PersistentDataProjectCollection projectCollection)
        {
            PersistentDataProjectCollection newProjectCollection = new PersistentDataProjectCollection(this);

            IStorageNodeCollection projectDirectories = storageFolder.Nodes;
            int Count = projectDirectories.Count;
            for (int i = 0; i < Count; i++)
            {
                IStorageNode node = projectDirectories[i];
                if (node.Type == StorageNodeType.Folder)
                {
                    IStorageFolder folder = (IStorageFolder)node;
                    if (folder.Name.EndsWith(ProjectFolderExtension))
                    {
                        string tmpName = folder.Name.ToUpper(); // this call IS required
                        // Because of the upper-casing, a folder name containing ".rt." also
                        // matches ".RT.". Folders without any of the three markers become plain
                        // PersistentDataProject nodes.
                        if (tmpName.IndexOf(".RT.") >= 0 || tmpName.IndexOf(".BA.") >= 0 || tmpName.IndexOf(".DUALCHBA.") >= 0)
                            newProjectCollection.Add(new PersistentDataFunctionProject(folder, device, this));
                        else
                            newProjectCollection.Add(new PersistentDataProject(folder, device, this));
                    }
                }
            }

            // Remove any low priority (local) object that does not exist in the new device.
            // No event is fired, this is to keep the devices collection synchronized.
            for (int i = 0, j = projectCollection.Count; i < j; i++)
            {
                // Matching by Name keeps existing project objects and drops those whose folder is
                // gone. The i and j step-back works as in LoadJobs.
                PersistentDataProject refreshedChild = (PersistentDataProject)projectCollection[i];
                PersistentDataProject newChild = (PersistentDataProject)newProjectCollection[refreshedChild.Name];
                if (newChild != null)
                    newProjectCollection.Remove(newChild);
                else
                {
                    string childFullPath = refreshedChild.FullPath;
                    projectCollection.Remove(refreshedChild);
                    i--;
                    j--;
                }
            }

            // Add the new Projects to the device object collection
            // No event is fired, this is to keep the devices collection synchronized.
            int newProjectCount = newProjectCollection.Count;
            // After appending, the whole collection is sorted case-insensitively with the current
            // thread's culture, so newly found projects take their ordered place instead of
            // staying at the end.
            for (int i = 0; i < newProjectCount; i++)
                projectCollection.Add(newProjectCollection[i]);

            // Sort the projects
            projectCollection.Sort(new PersistentDataProjectCaseInsensitiveComparer(PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture));
        }

        /// <summary>
        /// Deletes this job's subtree depth first without raising events: child jobs, then
        /// projects, then this job's entry in its parent, and its folder through base.Delete. Each
        /// child job's DeleteNoEvent removes it from this Jobs collection, which is what shrinks
        /// Count and ends the first loop. The project loop relies on the same shrinking of
        /// Projects.
        /// </summary>
        internal void DeleteNoEvent()
        {
            if (storageFolder == null)
                NodeDeleted();

            // The top job cannot be deleted.
            if (parentJob == null)
                throw new InvalidOperationException("Delete: Cannot delete the top job");

            // Only the first node in a delete chain records itself in topNodeDeleted. Nested child
            // calls find it set and leave it, which lets Delete tell the directly deleted job from
            // its descendants.
            if (topNodeDeleted == null)
                topNodeDeleted = this;
            // Delete the Jobs projects
            while (Jobs.Count > 0)
                ((PersistentDataJob)Jobs[0]).DeleteNoEvent();

            // Delete the project
            while (Projects.Count > 0)
                ((PersistentDataProject)Projects[0]).DeleteNoEvent();

            // Remove the project from the collection
            ((PersistentDataJobCollection)(parentJob.Jobs)).Remove(this);
            // And delete its folder
            base.Delete();
        }

        /// <summary>
        /// Runs DeleteNoEvent under the lock, then raises JobDeleted on the parent with the path
        /// captured before the folder was removed.
        /// </summary>
        public override void Delete()
        {
            try
            {
                string jobDirName;
                lock (persistentData.lockObject)
                {
                    jobDirName = FullPath;
                    DeleteNoEvent();
                }

                OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.JobDeleted, jobDirName, userObject);

                // JobDirectlyDeleted is raised only by the job whose deletion started the chain,
                // and that job also clears the marker for the next delete.
                if (topNodeDeleted == this)
                {
                    topNodeDeleted = null;
                    OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.JobDirectlyDeleted, jobDirName, userObject);
                }
            }
            catch
            {
                // On failure the marker is cleared before rethrowing, so a later delete starts a
                // fresh chain.
                topNodeDeleted = null;
                throw;
            }
        }

        /// <summary>
        /// Copies this job's folder tree under newParentJob with the same name, registers the copy
        /// there through AddExistingJob, and raises Created and JobAdded for the copy after the
        /// lock. This node and its folder are unchanged.
        /// </summary>
        public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob)
        {
            PersistentDataJob newChildJob;
            lock (persistentData.lockObject)
            {
                // Remove the child from the old parent list and add it to the new one
                if (newParentJob.Jobs[Name] != null)
                    throw new InvalidOperationException("CopyTo: Job with same name does already exist: " + Name);
                IStorageFolder newParentStorageFolder = newParentJob.StorageFolder;
                // The copy keeps the folder name, so it is looked up again by StorageFolder.Name.
                storageFolder.CopyTo(newParentStorageFolder);

                // Add the job to the parent job children
                IStorageFolder added_jobStorageFolder = newParentStorageFolder.GetFolder(StorageFolder.Name);
                newChildJob = ((PersistentDataJob)newParentJob).AddExistingJob(added_jobStorageFolder);
            }
            OnChanged(PersistentDataObjectType.Job, newChildJob, PersistentDataJobEventType.Created, newChildJob.FullPath, null);
            OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.JobAdded, newChildJob.FullPath, null);
            return newChildJob;
        }

        /// <summary>
        /// Copy under a new name: the name is validated and turned into a folder name, and the tree
        /// is copied under that folder name instead of the current one.
        /// </summary>
        public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob, string newName)
        {
            PersistentDataJob newChildJob;
            lock (persistentData.lockObject)
            {
                if (!persistentData.IsValidName(newName))
                    throw new ArgumentOutOfRangeException("CopyTo: Invalid name: '" + newName + "'");

                // Remove the child from the old parent list and add it to the new one
                if (newParentJob.Jobs[newName] != null)
                    throw new InvalidOperationException("CopyTo: Job with same name does already exist: " + newName);
                string folderName = GetFolderName(objectType, newName, null, true);
                IStorageFolder newParentStorageFolder = newParentJob.StorageFolder;
                storageFolder.CopyTo(newParentJob.StorageFolder, folderName);

                // Add the job to the parent job children
                IStorageFolder added_jobStorageFolder = newParentStorageFolder.GetFolder(folderName);
                newChildJob = ((PersistentDataJob)newParentJob).AddExistingJob(added_jobStorageFolder);
            }
            OnChanged(PersistentDataObjectType.Job, newChildJob, PersistentDataJobEventType.Created, newChildJob.FullPath, null);
            OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.JobAdded, newChildJob.FullPath, null);
            return newChildJob;
        }

        public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob)
        {
            // Moving with the current name.
            return MoveTo(newParentJob, Name);
        }
        /// <summary>
        /// Moves the folder tree under newParentJob, possibly renamed, and returns a new node for
        /// it. This instance is removed from its old parent and left without a storage folder, so
        /// later property access goes through NodeDeleted. Four events follow the lock: Created and
        /// JobAdded for the new node, then JobDeleted and JobDirectlyDeleted on the old parent with
        /// the old path.
        /// </summary>
        public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob, string newName)
        {
            PersistentDataJob newChildJob;
            string oldDirName;
            lock (persistentData.lockObject)
            {
                if (newParentJob.Jobs[newName] != null)
                    throw new InvalidOperationException("MoveTo: Job with same name does already exist: " + newName);
                string folderName = GetFolderName(objectType, newName, null, true);

                // FullPath is read while this node still has its old folder, since it is detached
                // below.
                oldDirName = FullPath;

                // Remove the child from the old parent list and add it to the new one
                ((PersistentDataJobCollection)(parentJob.Jobs)).Remove(this);

                IStorageFolder newParentStorageFolder = newParentJob.StorageFolder;
                storageFolder.MoveTo(newParentStorageFolder, folderName);
                IStorageFolder added_jobStorageFolder = newParentStorageFolder.GetFolder(folderName);
                newChildJob = ((PersistentDataJob)newParentJob).AddExistingJob(added_jobStorageFolder);

                // Detaches this instance; callers must continue with the returned node.
                storageFolder = null;
            }
            OnChanged(PersistentDataObjectType.Job, newChildJob, PersistentDataJobEventType.Created, newChildJob.FullPath, null);
            OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.JobAdded, newChildJob.FullPath, null);
            OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.JobDeleted, oldDirName, userObject);
            OnChanged(PersistentDataObjectType.Job, parentJob, PersistentDataJobEventType.JobDirectlyDeleted, oldDirName, userObject);
            return newChildJob;
        }

        /// <summary>
        /// Renames the folder and the entry in the parent collection, then resets nodePath. After
        /// that it reassigns each child's StorageFolder from the renamed folder, so that paths
        /// below this job are rebuilt. A call with the same name returns without an event;
        /// otherwise Renamed is raised after the lock with the old path.
        /// </summary>
        public override void Rename(string newName)
        {
            string oldPath;
            lock (persistentData.lockObject)
            {
                if (newName == Name)
                    return;
                if (!persistentData.IsValidName(newName))
                    throw new ArgumentOutOfRangeException("Rename: Invalid name: '" + newName + "'");

                string folderName = GetFolderName(objectType, newName, null, true);
                oldPath = FullPath;
                storageFolder.Rename(folderName);
                ((PersistentDataJobCollection)(parentJob.Jobs)).Rename(this, newName);
                nodeName = newName;
                nodePath = null; // does recompute the new nodePath for the whole hierarchy of job.
                // Reading Jobs and Projects here may load them from storage if their weak caches
                // were collected. Each child's folder is then looked up by its own folder name
                // under the renamed folder.
                IPersistentDataJobCollection jobs = Jobs;
                int count = jobs == null ? 0 : jobs.Count;
                // triggers recompute of node pathes
                for (int i = 0; i < count; i++)
                {
                    IPersistentDataJob node = jobs[i];
                    if (node != null)
                        node.StorageFolder = this.storageFolder.GetFolder(node.StorageFolder.Name);
                }
                IPersistentDataProjectCollection projects = Projects;
                count = projects == null ? 0 : projects.Count;
                // triggers recompute of node pathes
                for (int i = 0; i < count; i++)
                {
                    IPersistentDataProject node = projects[i];
                    if (node != null)
                        node.StorageFolder = this.storageFolder.GetFolder(node.StorageFolder.Name);
                }
            }
            OnChanged(PersistentDataObjectType.Job, this, PersistentDataJobEventType.Renamed, oldPath, userObject);
        }

        /// <summary>
        /// Reloads only collections whose weak targets are still alive. A collected collection is
        /// rebuilt from storage the next time Jobs or Projects is read, so it needs no refresh.
        /// </summary>
        internal override void Refresh()
        {
            base.Refresh();
            if (jobs != null && jobs.IsAlive)
            {
                PersistentDataJobCollection jobCollection = (PersistentDataJobCollection)jobs.Target;
                // Target is checked again because the collection can be collected between IsAlive
                // and Target.
                if (jobCollection != null)
                    LoadJobs(jobCollection);
            }
            if (projects != null && projects.IsAlive)
            {
                PersistentDataProjectCollection projectCollection = (PersistentDataProjectCollection)projects.Target;
                if (projectCollection != null)
                    LoadProjects(projectCollection);
            }
        }

        /// <summary>
        /// Saves the annotation group, passing true when persistentData.Flags has
        /// IgnoreWriteOnReadOnlyDevice set.
        /// </summary>
        private void CheckSaveAnnotations(IStorageAnnotationGroup annotationGroup)
        {
            annotationGroup.SaveAnnotations((persistentData.Flags & PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) != 0);
        }

        /// <summary>
        /// Return the Suspended Projects directory
        /// </summary>
        string SuspendedProjectsDirectory
        {
            // Forwards to persistentData, which both suspend and resume use to build the parking
            // path.
            get { return persistentData.SuspendedProjectsDirectory; }
        }
    }
}
