/*
 * Represents a project whose children are calculation functions, limited to the names L1, T2, L2
 * and B2, most of them backed by a subfolder of the project folder. The Functions property builds
 * the function list on first use by scanning the project folder in LoadFunctions, and rebuilds it
 * whenever the weakly held list has been collected. AddNewFunction goes through
 * CreateFunctionBegin, which checks the name, creates the function and its folder, and returns it;
 * AddNewFunction then adds it to that list. CopyTo, MoveTo and Rename change the storage folder
 * under persistentData.lockObject, register the result with the target job, and raise change
 * events only after the lock is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for PersistentDataProject.
	/// </summary>
	internal class PersistentDataFunctionProject : PersistentDataProject, IPersistentDataFunctionProject
	{
		/// <summary>
		/// Held weakly so the loaded function list can be garbage-collected when no caller holds
		/// it; Functions then rebuilds it from the folder, so entries that exist only in memory are
		/// not kept.
		/// </summary>
		private WeakReference functions;
		/// <summary>
		/// This is the same folder that is handed to the base constructor; function folders are
		/// looked up, created and listed under it.
		/// </summary>
		private IStorageFolder projectFolder=null;

		internal PersistentDataFunctionProject(IStorageFolder projectFolder, PersistentDataDevice device, PersistentDataJob parentJob) : base (projectFolder, device, parentJob)
		{
			this.projectFolder = projectFolder;
		}

		/// <summary>
		/// The storage folder is refreshed and the project marked valid before the Created and
		/// ProjectAdded events are raised, so handlers see a valid project.
		/// </summary>
		public void CreateFunctionProjectEnd()
		{
			this.storageFolder.Refresh();
			this.IsValid = true;

			// Raise some events:
			OnChanged(PersistentDataObjectType.Project, this, PersistentDataProjectEventType.Created, this.FullPath, null);
			OnChanged(PersistentDataObjectType.Job, this.ParentJob, PersistentDataJobEventType.ProjectAdded, this.FullPath, null);
		}

		public void AddNewFunction(PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc function)
		{
			IPersistentDataFunction newFunction = null;
			// Each known enum value is passed by its name and created with a folder;
			// CreateFunctionBegin enforces the name and duplicate rules but does not add to
			// Functions itself, which is why the Add below is needed.
			switch(function)
			{
				case PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.L1:
					newFunction= CreateFunctionBegin(PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.L1.ToString(),true) as PersistentDataFunction;
					break;
				case PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.T2:
					newFunction= CreateFunctionBegin(PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.T2.ToString(),true) as PersistentDataFunction;
					break;
				case PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.L2:
					newFunction= CreateFunctionBegin(PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.L2.ToString(),true) as PersistentDataFunction;
					break;
				case PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.B2:
					newFunction= CreateFunctionBegin(PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc.B2.ToString(),true) as PersistentDataFunction;
					break;
			}
			((PersistentDataFunctionCollection) Functions).Add(newFunction);
		}

		/// <summary>
		/// Checks, creates and finishes a function but leaves adding it to Functions to the caller.
		/// Reading Functions inside the lock works because the getter takes the same lock and
		/// Monitor locks are reentrant on one thread.
		/// </summary>
		public IPersistentDataFunction CreateFunctionBegin(string functionName, bool withFolder)
		{
			PersistentDataFunction function = null;

			lock(persistentData.lockObject)
			{
				if(IsValidFunctionName(functionName) == false)
				{
					throw new System.ArgumentOutOfRangeException("CreateFunctionBegin: Invalid name: '" + functionName + "'");
				}

				ICollection functionCollection = this.Functions;
				// The duplicate check compares names with ==, so it is exact and case-sensitive; a
				// match throws ArgumentException before anything is created on disk.
				foreach(IPersistentDataFunction pdf in functionCollection)
				{
					if(pdf.Name == functionName)
					{
						throw new System.ArgumentException("CreateFunctionBegin: Function already exists: " + functionName);
					}
				}

				if(withFolder == true)
				{
					// The folder name is the function name plus FunctionFolderExtension; a folder
					// of that name that already exists is rejected even if no loaded function uses
					// it.
					string foldername = functionName + FunctionFolderExtension;

					//Check if folder already exist?
					IStorageFolder functionStorageFolder = projectFolder.GetFolder  (foldername);

					if (functionStorageFolder != null)
					{
						 throw new ArgumentException ("CreateFunctionBegin: Function " + foldername + " already exist");
					}

					functionStorageFolder = projectFolder.CreateFolder (foldername);

					function = new PersistentDataFunction(projectFolder,device,parentJob,this,functionStorageFolder);

				}
				else
				{
					// No storage folder is created on this path; the function is built from its
					// name only.
					function = new PersistentDataFunction(projectFolder,device,parentJob,this,functionName);
				}

				// CreateFunctionEnd runs on both paths, still inside the lock.
				function.CreateFunctionEnd();
				return function;
			}
		}
		
		/// <summary>
		/// Only these four exact, case-sensitive strings pass; for example "t2" or "T2.F" returns
		/// false.
		/// </summary>
		private bool IsValidFunctionName(string fname)
		{
			switch(fname)
			{
				case "L1":
					return true;
				case "T2":
					return true;
				case "L2":
					return true;
				case "B2":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Builds a fresh list from the project folder and then reconciles functionCollection with
		/// it. Existing entries with a matching name are kept and their fresh copies dropped,
		/// existing entries without a match are removed, the remaining fresh entries are appended,
		/// and the result is sorted. When called from Functions with a new, empty collection, the
		/// reconcile loop does nothing and every fresh entry is appended.
		/// </summary>
		private void LoadFunctions(PersistentDataFunctionCollection functionCollection)
		{
			PersistentDataFunctionCollection oldProjectFunctions = new PersistentDataFunctionCollection(this);

			// Create the new function list:
			string projectName = this.projectFolder.Name.ToUpper();
			// The project folder name is upper-cased, so ".rt." also matches. Such projects get
			// only T2: from its folder if a function folder whose name contains T2 exists,
			// otherwise a T2 without a folder.
			if(projectName.IndexOf(".RT.") >= 0)
			{
				bool load = false;
				int cnt = this.projectFolder.Nodes.Count;
				for(int i=0; i<cnt; i++)
				{
					if(projectFolder.Nodes[i].Name.EndsWith(FunctionFolderExtension) && projectFolder.Nodes[i].Name.ToUpper().IndexOf("T2") >= 0)
					{

						IStorageFolder functionStorageFolder = projectFolder.GetFolder  ("T2.F");
						oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, functionStorageFolder));
						load = true;
					}
				}
				if(!load)
				{
					oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, "T2"));
				}
			}
			else if(projectName.IndexOf(".BA.") >= 0 || projectName.IndexOf(".DUALCHBA.") >= 0)
			{
				// BA and DUALCHBA projects get one entry per function folder. The name tests run
				// in the order T2, L1, L2, B2 and the first hit wins, and the entry is loaded from
				// the fixed folder name for that function rather than from the node that matched.
				// Project names that match neither branch leave the fresh list empty, so the loop
				// below removes every existing entry.
				int cnt = this.projectFolder.Nodes.Count;
				for(int i=0; i<cnt; i++)
				{
					if(projectFolder.Nodes[i].Name.EndsWith(FunctionFolderExtension))
					{
						if(projectFolder.Nodes[i].Name.ToUpper().IndexOf("T2") >= 0)
						{
							IStorageFolder functionStorageFolder = projectFolder.GetFolder  ("T2.F");
							oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, functionStorageFolder));
						}
						else if(projectFolder.Nodes[i].Name.ToUpper().IndexOf("L1") >= 0)
						{
							IStorageFolder functionStorageFolder = projectFolder.GetFolder  ("L1.F");
							oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, functionStorageFolder));
						}
						else if(projectFolder.Nodes[i].Name.ToUpper().IndexOf("L2") >= 0)
						{
							IStorageFolder functionStorageFolder = projectFolder.GetFolder  ("L2.F");
							oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, functionStorageFolder));
						}
						else if(projectFolder.Nodes[i].Name.ToUpper().IndexOf("B2") >= 0)
						{
							IStorageFolder functionStorageFolder = projectFolder.GetFolder  ("B2.F");
							oldProjectFunctions.Add(new PersistentDataFunction(projectFolder, this.device, this.parentJob, this, functionStorageFolder));
						}
					}
				}
			}

			// Walks the existing entries by index, because removing an entry shifts the later
			// items down.
			for(int i = 0; i < functionCollection.Count; i++)
			{
				PersistentDataFunction function = (PersistentDataFunction) functionCollection[i];
				PersistentDataFunction functionOld = (PersistentDataFunction) oldProjectFunctions[function.Name];

				if(functionOld != null)
				{
					// The current project file is already loaded in the Functions list, so remove it from
					// the new Functions list:
					oldProjectFunctions.Remove(functionOld);
				}
				else
				{
					string fullPath = function.FullPath;
					functionCollection.Remove(function);
					// Steps back so the item that moved into slot i is not skipped; for example,
					// removing index 2 of 5 moves the old index 3 to index 2.
					i--;
				}
			}

			// Finally add the new Functions to the original Functions list:
			int cnt2 = oldProjectFunctions.Count;
			for(int i=0; i<cnt2; i++)
			{
				functionCollection.Add(oldProjectFunctions[i]);
			}
			// Sorts case-insensitively under the current thread's culture.
			functionCollection.Sort(new PersistentDataProjectCaseInsensitiveComparer(Thread.CurrentThread.CurrentCulture));
		}

		/// <summary>
		/// Copies the whole project folder under the target job's folder, keeping the folder name,
		/// and registers the copy as a new function project; this project stays where it is.
		/// </summary>
		public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob)
		{
			PersistentDataFunctionProject project;

			lock(persistentData.lockObject)
			{
				// Check for a valid name:
				if(newParentJob.Projects[this.Name] != null)
				{
					throw new System.InvalidOperationException("CopyTo: Project with name does already exist: " + this.Name);
				}

				// The copy keeps this folder's name, so it is looked up again under that name
				// after copying.
				IStorageFolder newParentFolder = newParentJob.StorageFolder;
				this.storageFolder.CopyTo(newParentFolder);
				IStorageFolder newStorageFolder = newParentFolder.GetFolder(this.StorageFolder.Name);

				project = ((PersistentDataJob) newParentJob).AddExistingFunctionProject(newStorageFolder);
			}

			// Raise some events:
			OnChanged(PersistentDataObjectType.Project, project, PersistentDataProjectEventType.Created, project.FullPath, null);
			// Events are raised after the lock is released, for the new project and for the job it
			// joined.
			OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, project.FullPath, null);

			return project;
		}

		/// <summary>
		/// Works like the copy above but under newName, which is checked with IsValidName before
		/// the duplicate check.
		/// </summary>
		public override IPersistentDataNode CopyTo(IPersistentDataJob newParentJob, string newName)
		{
			PersistentDataProject project;

			lock(persistentData.lockObject)
			{
				// Check for a valid name:
				if(this.persistentData.IsValidName(newName) == false)
				{
					throw new System.ArgumentOutOfRangeException("CopyTo: Invalid name: '" + newName + "'");
				}
				if(newParentJob.Projects[newName] != null)
				{
					throw new System.InvalidOperationException("CopyTo: Project with name does already exist: " + newName);
				}

				// The folder name comes from GetFolderName using the object type, template type
				// name and validity, not from newName alone; the copied folder is then looked up
				// under this derived name.
				string newStorageFolderName = this.GetFolderName(this.objectType, newName, this.templateTypeName, this.isValid);

				IStorageFolder newParentFolder = newParentJob.StorageFolder;
				this.storageFolder.CopyTo(newParentFolder, newStorageFolderName);
				IStorageFolder newStorageFolder = newParentFolder.GetFolder(newStorageFolderName);

				project = ((PersistentDataJob) newParentJob).AddExistingFunctionProject(newStorageFolder);
			}

			// Raise some events:
			OnChanged(PersistentDataObjectType.Project, project, PersistentDataProjectEventType.Created, project.FullPath, null);
			OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, project.FullPath, null);

			return project;
		}

		/// <summary>
		/// Keeps the current name, so the target job must not already hold a project of that name.
		/// </summary>
		public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob)
		{
			return this.MoveTo(newParentJob, this.Name);
		}

		/// <summary>
		/// Removes this project from its old job's Projects, moves its folder, and registers a new
		/// project object in the target job. this.storageFolder is set to null afterwards, so
		/// callers must go on with the returned object.
		/// </summary>
		public override IPersistentDataNode MoveTo(IPersistentDataJob newParentJob, string newName)
		{
			PersistentDataProject project;
			string oldFullPath;

			lock(persistentData.lockObject)
			{
				// Check for a valid name:
				if(newParentJob.Projects[newName] != null)
				{
					throw new System.InvalidOperationException("MoveTo: Project with name does already exist: " + newName);
				}

				// The old path is captured before the move so the deletion events can report it.
				oldFullPath = this.FullPath;
				string newStorageFolderName = this.GetFolderName(this.objectType, newName, this.templateTypeName, this.isValid);

				((PersistentDataProjectCollection) this.parentJob.Projects).Remove(this);

				IStorageFolder newParentFolder = newParentJob.StorageFolder;
				this.storageFolder.MoveTo(newParentFolder, newStorageFolderName);
				IStorageFolder newStorageFolder = newParentFolder.GetFolder(newStorageFolderName);

				project = ((PersistentDataJob) newParentJob).AddExistingFunctionProject(newStorageFolder);

				this.storageFolder = null;
			}

			// Raise some events:
			OnChanged(PersistentDataObjectType.Project, project, PersistentDataProjectEventType.Created, project.FullPath, null);
			OnChanged(PersistentDataObjectType.Job, newParentJob, PersistentDataJobEventType.ProjectAdded, project.FullPath, null);
			// The old job is notified twice, with ProjectDeleted and ProjectDirectlyDeleted, each
			// carrying the old path and this project's userObject.
			OnChanged(PersistentDataObjectType.Job, this.parentJob, PersistentDataJobEventType.ProjectDeleted, oldFullPath, this.userObject);
			OnChanged(PersistentDataObjectType.Job, this.parentJob, PersistentDataJobEventType.ProjectDirectlyDeleted, oldFullPath, this.userObject);

			return project;
		}

		/// <summary>
		/// Renaming to the current name returns early without an event; the comparison is exact, so
		/// a change of case alone is a real rename.
		/// </summary>
		public override void Rename(string newName)
		{
			string oldName;
			string oldFullPath;

			lock(persistentData.lockObject)
			{
				// Check for a valid name:
				if(newName == this.Name)
				{
					return;
				}
				if(this.persistentData.IsValidName(newName) == false)
				{
					throw new System.ArgumentOutOfRangeException("Rename: Invalid name: '" + newName + "'");
				}

				oldName = this.storageFolder.Name;
				// The old path is kept because the Renamed event reports the former path.
				oldFullPath = this.FullPath;

				// The folder is renamed first, then the parent job's name index, then the
				// in-memory name; nodePath is set to null once nodeName has changed.
				string newStorageFolderName = this.GetFolderName(this.objectType, newName, this.templateTypeName, this.isValid);
				this.storageFolder.Rename(newStorageFolderName);

				((PersistentDataProjectCollection) this.parentJob.Projects).Rename(this, newName);

				this.nodeName = newName;
				this.nodePath = null;
			}

			// Raise some events:
			OnChanged(PersistentDataObjectType.Project, this, PersistentDataProjectEventType.Renamed, oldFullPath, this.userObject);
		}

		public IPersistentDataFunctionCollection Functions
		{
			// Returns the weakly cached list if it is still alive. Otherwise it creates an empty
			// list, stores a new weak reference to it, and fills it with LoadFunctions. Only a
			// caller's strong reference keeps the list alive, so after collection it holds only
			// what LoadFunctions builds from the project folder.
			get
			{
				lock(persistentData.lockObject)
				{
					// Try to retrieve the function collection cached by the weak reference:

					IPersistentDataFunctionCollection functionCollection = null;
					if(this.functions != null)
					{
						functionCollection = this.functions.Target as IPersistentDataFunctionCollection;
					}

					if(functionCollection == null)
					{
						functionCollection = new PersistentDataFunctionCollection(this);

						// Set the functions weak reference to the new collection:
                        this.functions = new WeakReference(functionCollection);

						this.LoadFunctions((PersistentDataFunctionCollection) functionCollection);
						return functionCollection;
					}

					return functionCollection;
				}
			}
		}
	}
}
