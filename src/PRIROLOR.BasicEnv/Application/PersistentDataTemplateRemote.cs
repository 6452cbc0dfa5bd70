using System;
using System.IO;
using System.Threading;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataTemplateRemote : IPersistentDataTemplate, IParentRemote
	{
		private PersistentDataFacade persistentDataFacade;
		private IParentRemote parent;
		private string name;

		private PersistentDataRemote persistentData;
		private DateTime creationTime;
		private DateTime creationTimeUTC;
		private DateTime lastWriteTime;
		private DateTime lastWriteTimeUTC;
		private long	 size;
		private IPersistentDataTemplateFolder parentTemplateFolder;
		private bool isDeleted;

		private bool disposed;
		
		public PersistentDataTemplateRemote(PersistentDataFacade persistentDataFacade, PersistentDataRemote persistentData, IParentRemote parent, string name, IPersistentDataTemplateFolder parentTemplateFolder)
		{
			this.persistentDataFacade = persistentDataFacade;
			this.parent = parent;
			this.name = name;
			this.persistentData = persistentData;
			this.parentTemplateFolder = parentTemplateFolder;

			long ctime, ctimeUTC, ltime, ltimeUTC;
			persistentDataFacade.TemplateInformation(ParentUserName, ParentPath, out ctimeUTC, out ltimeUTC, out ctime, out ltime, out size);
			creationTime = new DateTime(ctime);
			creationTimeUTC = new DateTime(ctimeUTC);
			lastWriteTime = new DateTime(ltime);
			lastWriteTimeUTC = new DateTime(ltimeUTC);

			persistentDataFacade.Changed += new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
		}

		public void ChangeHandler(string name, string fullPath, string oldFullPath, Guid guid, long objectType, long eventType, ref object persistentDataObject)
		{
			lock(persistentData.lockObject)
			{
				if(objectType == (long)PersistentDataChangedObjectType.Template)
				{
					if((((PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.Renamed) && (oldFullPath == FullPath)) || (fullPath == FullPath))
					{
						persistentDataObject = this;
						switch((PersistentDataTemplateEventType)eventType)
						{
							case PersistentDataTemplateEventType.Renamed :
								this.name = name;
								break;
							case PersistentDataTemplateEventType.Created :
								break;
							case PersistentDataTemplateEventType.Deleted :
								break;
							case PersistentDataTemplateEventType.AccessBegin :
								break;
							case PersistentDataTemplateEventType.AccessEnd :
								break;
							case PersistentDataTemplateEventType.Modified :
								break;
							case PersistentDataTemplateEventType.Loaded :
								break;
							case PersistentDataTemplateEventType.Saved :
								break;
							case PersistentDataTemplateEventType.Moved :
								break;
						}

						long ctime, ctimeUTC, ltime, ltimeUTC;
						persistentDataFacade.TemplateInformation(ParentUserName, ParentPath, out ctimeUTC, out ltimeUTC, out ctime, out ltime, out size);
						creationTime = new DateTime(ctime);
						creationTimeUTC = new DateTime(ctimeUTC);
						lastWriteTime = new DateTime(ltime);
						lastWriteTimeUTC = new DateTime(ltimeUTC);
					}
				}
			}
		}

		#region IPersistentDataTemplate Members

		public void CreateTemplateEnd()
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				persistentDataFacade.TemplateCreateTemplateEnd(ParentUserName, ParentPath);
			}
		}

		public string TemplateTypeName
		{
			get
			{
				string templateTypeName;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					templateTypeName = persistentDataFacade.TemplateTemplateTypeName(ParentUserName, ParentPath);
				}
				return templateTypeName;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateTemplateTypeName(ParentUserName, ParentPath, value);
				}
			}
		}

		public bool IsValid
		{
			get
			{
				bool isValid;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					isValid = persistentDataFacade.TemplateIsValid(ParentUserName, ParentPath);
				}
				return isValid;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateIsValid(ParentUserName, ParentPath, value);
				}
			}
		}

		public string TemplateType
		{
			get
			{
				string templateType;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					templateType = persistentDataFacade.TemplateTemplateType(ParentUserName, ParentPath);
				}
				return templateType;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateTemplateType(ParentUserName, ParentPath, value);
				}
			}
		}

		public InstrumentTypes InstrumentType
		{
			get
			{
				InstrumentTypes instrumentType;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					instrumentType = (InstrumentTypes)persistentDataFacade.TemplateInstrumentType(ParentUserName, ParentPath);
				}
				return instrumentType;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
				}
			}
		}

		public string EnvVersion
		{
			get
			{
				string envVersion;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					envVersion = persistentDataFacade.TemplateEnvVersion(ParentUserName, ParentPath);
				}
				return envVersion;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
				}
			}
		}

		public string ApplicationDescription
		{
			get
			{
				string description;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					description = persistentDataFacade.TemplateApplicationDescription(ParentUserName, ParentPath);
				}
				return description;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
				}
			}
		}

		public string GetTemplateTitle(out string textID)
		{
			return GetTemplateTitle(out textID, null);
		}

		public string GetTemplateTitle(out string textID, ILocalizationManager lm)
		{
			textID = null; // textID is ignored to return a consistent result
			string title;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentData.Version < new Version(4,1,0, 0))
					title = name; // never localize titles of old files
				else
					title = persistentDataFacade.TemplateTitle(this.User.Name, this.Path, textID);
			}
			return title;
		}

		public string LocalizeTitle(ILocalizationManager lm)
		{
			// plays no role in remote app
			return null;
		}

        public DateTime CreationTimeUtc
		{
			get
			{
				DateTime creationTimeUTC;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					creationTimeUTC = this.creationTimeUTC;
				}
				return creationTimeUTC;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateCreationTimeUTC(ParentUserName, Path, value.Ticks);
					this.creationTimeUTC = value;
				}
			}
		}

        public DateTime CreationTime
		{
			get
			{
				DateTime creationTime;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					creationTime = this.creationTime;
				}
				return creationTime;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateCreationTime(ParentUserName, Path, value.Ticks);
					this.creationTime = value;
				}
			}
		}

		public IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName)
		{
			IPersistentDataTemplateNode newTemplate;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateCopyTo(ParentUserName, ParentPath, ((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ParentUserName, ((IPersistentDataAnnotationContainer)newParentTemplateFolder).Path, newName))
				{
					((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ReloadTemplates();
					newTemplate = newParentTemplateFolder.Templates[newName];
				}
				else
					newTemplate = null;
			}
			return newTemplate;
		}

		public IPersistentDataTemplateNode CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName, bool sendEvent)
		{
			IPersistentDataTemplateNode newTemplate;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateCopyTo(ParentUserName, ParentPath, ((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ParentUserName, ((IPersistentDataAnnotationContainer)newParentTemplateFolder).Path, newName))
				{
					((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ReloadTemplates();
					newTemplate = newParentTemplateFolder.Templates[newName];
				}
				else
					newTemplate = null;
			}
			return newTemplate;
		}

		IPersistentDataTemplateNode IPersistentDataTemplateNode.CopyTo(IPersistentDataTemplateFolder newParentTemplateFolder)
		{
			IPersistentDataTemplateNode newTemplate;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateCopyTo(ParentUserName, ParentPath, ((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ParentUserName, ((IPersistentDataAnnotationContainer)newParentTemplateFolder).Path))
				{
					((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ReloadTemplates();
					newTemplate = newParentTemplateFolder.Templates[name];
				}
				else
					newTemplate = null;
			}
			return newTemplate;
		}

		public string Path
		{
			get
			{
				string path;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					if(parent == null)
					{
						path = "\\";
					}
					else
					{
						string parentPath = parent.ParentPath;
						if(parentPath == "\\")
						{
							path = "\\" + name;
						}
						else
						{
							path = parentPath + "\\" + name;
						}
					}
				}
				return path;
			}
		}

		public string FullPath
		{
			get
			{
				return ParentUserName + "@Templates:" + Path;
			}
		}

		public IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder)
		{
			IPersistentDataTemplateNode newTemplate;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateMoveTo(ParentUserName, ParentPath, ((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ParentUserName, ((IPersistentDataAnnotationContainer)newParentTemplateFolder).Path, name))
				{
					((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ReloadTemplates();
					newTemplate = newParentTemplateFolder.Templates[name];
				}
				else
					newTemplate = null;
			}
			return newTemplate;
		}

		public IPersistentDataTemplateNode MoveTo(IPersistentDataTemplateFolder newParentTemplateFolder, string newName)
		{
			IPersistentDataTemplateNode newTemplate;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateMoveTo(ParentUserName, ParentPath, ((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ParentUserName, ((IPersistentDataAnnotationContainer)newParentTemplateFolder).Path, newName))
				{
					((PersistentDataTemplateFolderRemote)newParentTemplateFolder).ReloadTemplates();
					newTemplate = newParentTemplateFolder.Templates[newName];
				}
				else
					newTemplate = null;
			}
			return newTemplate;
		}

        public DateTime LastWriteTimeUtc
		{
			get
			{
				DateTime lastWriteTimeUTC;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					lastWriteTimeUTC = this.lastWriteTimeUTC;
				}
				return lastWriteTimeUTC;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateLastWriteTimeUTC(ParentUserName, Path, value.Ticks);
					this.lastWriteTimeUTC = value;
				}
			}
		}

        public DateTime LastWriteTime
		{
			get
			{
				DateTime lastWriteTime;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					lastWriteTime = this.lastWriteTime;
				}
				return lastWriteTime;
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					persistentDataFacade.TemplateLastWriteTime(ParentUserName, Path, value.Ticks);
					this.lastWriteTime = value;
				}
			}
		}

		public IPersistentDataTemplateFolder ParentTemplateFolder
		{
			get
			{
				IPersistentDataTemplateFolder parentTemplateFolder;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					parentTemplateFolder = this.parentTemplateFolder;
				}
				return parentTemplateFolder;
			}
		}

		public IPersistentDataUser User
		{
			get
			{
				IPersistentDataUser user;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					user = (IPersistentDataUser)parent;
				}
				return user;
			}
		}

		public long Size
		{
			get
			{
				long size;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					size = this.size;
				}
				return size;
			}
		}

		public string Name
		{
			get
			{
				string name;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					name = this.name;
				}
				return name;
			}
		}

		public void Rename(string newName)
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				persistentDataFacade.TemplateRename(ParentUserName, ParentPath, newName);
			}
		}

		public void Delete()
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				persistentDataFacade.TemplateDelete(ParentUserName, ParentPath);
				((PersistentDataTemplateFolderRemote)parentTemplateFolder).ReloadTemplates();
				isDeleted = true;
			}
		}

		public string BeginDiskAccess(FileAccess access)
		{
			string tmpFilePath;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				tmpFilePath = persistentDataFacade.TemplateBeginDiskAccess(ParentUserName, ParentPath, access);
			}
			return tmpFilePath;
		}

		public void EndDiskAccess(bool wasModified)
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				persistentDataFacade.TemplateEndDiskAccess(ParentUserName, ParentPath, wasModified);
			}
		}

		public void InternalDeleteAnnotation(IPersistentDataAnnotation annotation)
		{
		}

		public void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName)
		{
		}

		public IPersistentData PersistentData
		{
			get
			{
				IPersistentData data;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					data = this.persistentData;
				}
				return data;
			}
		}

		public bool HasAnnotations
		{
			get
			{
				bool retVal;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					retVal = persistentDataFacade.TemplateHasAnnotation(ParentUserName, Path);
				}
				return retVal;
			}
		}

		public virtual long AvailableSpace
		{
			get
			{
				long availableSpace;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					availableSpace = persistentDataFacade.UserAvailableSpace(ParentUserName, ParentDevice);
				}
				return availableSpace;
			}
		}

		public virtual long TotalSpace
		{
			get
			{
				long totalSpace;
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					totalSpace = persistentDataFacade.UserTotalSpace(ParentUserName, ParentDevice);
				}
				return totalSpace;
			}
		}

		public IPersistentDataLock Lock(PersistentDataLockType lockType)
		{
			Guid guid;
			IPersistentDataLock pdLock;
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();
				if(persistentDataFacade.TemplateLock(ParentUserName, Path, lockType, out guid))
					pdLock = new PersistentDataLockRemote(persistentDataFacade, persistentData, guid, lockType, this);
				else
					pdLock = null;
			}
			return pdLock;
		}

		#endregion
		#region IParentRemote Members

		public string ParentPath
		{
			get
			{
				return Path;
			}
		}

		public Guid ParentDevice
		{
			get
			{
				return Guid.Empty;
			}
		}

		public string ParentUserName
		{
			get
			{
				return parent.ParentUserName;
			}
		}

		public void IsNodeDeleted()
		{
			if(isDeleted)
				throw new Exception("PersistentDataNode: This node has been deleted");
		}

		public void DeleteNode()
		{
			isDeleted = true;
			persistentDataFacade.Changed -= new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
		}

		#endregion
		#region IDisposable Members

		~PersistentDataTemplateRemote()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			try
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			}
			finally
			{
			}
		}

		protected internal virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				try
				{
					if(!disposed)
					{
						if(disposing)
						{
							persistentDataFacade.Changed -= new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
						}
						disposed = true;
					}
				}
#if __MonoCS__
				catch
				{
					throw;
				}
#endif
				finally
				{
				}
			}
		}
		#endregion
	}
}
