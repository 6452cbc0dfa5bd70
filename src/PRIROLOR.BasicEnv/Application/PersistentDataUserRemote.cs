/*
 * Represents one named user of a persistent data store whose data sits behind a
 * PersistentDataFacade, turning password, rename, delete, lock and device queries into facade
 * calls keyed by the user name. Most public members serialize on the owning PersistentDataRemote's
 * shared lockObject and first call IsNodeDeleted, so a deleted user throws instead of reaching the
 * facade. Devices, preferences and the top template folder are built lazily and cached.
 * ChangeHandler, subscribed at construction, keeps userName in step with facade rename events.
 * DeleteNode marks the node and cascades to the cached children, while Dispose only unsubscribes.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using PRIROLOR.BasicEnv.Light;
	using System.Collections.Generic;
	using System.Runtime.Serialization.Formatters;
	using PRIROLOR.CommunicationEngine.Client;

	using PRIROLOR.CommunicationEngine.Remoting.Serialization;
	using PRIROLOR.CommunicationEngine.Remoting.Parameter;

	using PRIROLOR.CommunicationEngine.Remoting.Environment;
	using PRIROLOR.CommunicationEngine.Remoting.Environment.Ce.Transparent;

	using PRIROLOR.CommunicationEngine.Remoting.Parameter.PersistentData;	
	using PRIROLOR.CommunicationEngine.Remoting.Parameter.PersistentData.Data;
	using PRIROLOR.CommunicationEngine.Remoting.Parameter.PersistentData.Data.Tree;

	using PRIROLOR.CommunicationEngine.Remoting.Environment.Remote
	 ;


	/// <summary>
	/// Passes itself to the device, preference, template folder and lock objects it creates, so
	/// they reach the facade through this user.
	/// </summary>
	public class PersistentDataUserRemote : IPersistentDataUser, IPersistentDataLockableObject, IParentRemote, IDisposable
	{
		/// <summary>
		/// Doubles as FullPath and ParentUserName, so it is the key of every facade call; only
		/// ChangeHandler's ModifyUser case replaces it.
		/// </summary>
		private string userName;
		/// <summary>
		/// Null until LoadDevices first runs; UpdateDevices and DeleteNode empty and refill this
		/// same instance rather than replacing it.
		/// </summary>
		private PersistentDataDeviceCollectionRemote devices;
		private IPersistentDataPreferences preferences;
		private PersistentDataTemplateFolderRemote topTemplateFolder;

		private PersistentDataFacade persistentDataFacade;
		private PersistentDataRemote persistentData;
		/// <summary>
		/// Set once by Dispose(bool) so a repeated dispose does nothing.
		/// </summary>
		private bool disposed = false;
		/// <summary>
		/// Set only by DeleteNode and read by IsNodeDeleted.
		/// </summary>
		private bool isDeleted = false;

		#region "Constructor"

		public PersistentDataUserRemote(PersistentDataFacade persistentDataFacade, PersistentDataRemote persistentData, string userName)
		{
			this.persistentDataFacade = persistentDataFacade;
			this.userName = userName;
			// The handler stays subscribed until DeleteNode or Dispose(true) removes it.
			this.persistentData = persistentData;

			// Komunikacia CE
			persistentDataFacade.Changed += new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
		}
		#endregion

		#region "Event"

		/// <summary>
		/// Claims user events whose path is this user's. A ModifyUser event matches on oldFullPath
		/// too, the path under which this instance still knows the user; any user event matches on
		/// fullPath. On a match this instance goes back to the raiser through the ref argument. For
		/// ModifyUser the cached name becomes the new one. Example: renaming userA to userB arrives
		/// with oldFullPath "userA" and name "userB"; afterwards FullPath and every facade key are
		/// "userB".
		/// </summary>
		public void ChangeHandler(string name, string fullPath, string oldFullPath, Guid guid, long objectType, long eventType, ref object persistentDataObject)
		{
			lock (persistentData.lockObject)
			{
				if(objectType == (long)PersistentDataRemoteObjectType.User)
				{
					if((eventType == (long)PersistentDataUserEventType.ModifyUser && oldFullPath == this.FullPath) || fullPath == this.FullPath)
					{
						persistentDataObject = this;
						switch((PersistentDataUserEventType)eventType)
						{
							case PersistentDataUserEventType.ModifyUser :
								userName = name;
								break;
						}
					}
				}
			}
		}

		#endregion

		#region "IPersistentData"

        /// <summary>
        /// Loads the device list on first use, then indexes the cached collection by name; the
        /// collection's indexer decides the result for an unknown name.
        /// </summary>
        public PRIROLOR.BasicEnv.Light.IPersistentDataDevice GetDeviceByName(string deviceName)
        {
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                LoadDevices();

                return devices[deviceName];
            }
        }

		public IPersistentDataPreferences Preferences
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					// Created once and cached; DeleteNode later cascades to this instance.
					if(preferences == null)
					{
						preferences = new PersistentDataPreferencesRemote(persistentDataFacade, persistentData, this);
					}

					return preferences;
				}
			}
		}

		public IPersistentDataMetadata Metadata
		{
			get
			{
				throw new NotImplementedException("IPersistentDataMetadata Metadata");
			}
		}

		// 1
		#region "LastTemplateFolder"

		public IPersistentDataTemplateFolder LastTemplateFolder
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();
					// The facade stores only a path string; it is resolved from the top folder,
					// which is loaded first if needed.
					String templateFolder = persistentDataFacade.UserLastTemplateFolder(ParentUserName);

					return TopTemplateFolder.GetTemplateFolder(templateFolder);
				}
			}
			set
			{
			}
		}
		#endregion

		// 2
		#region "LastTemplate"
		public virtual string LastMessage
		{
			get
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMessage not implemented");
			}
			set
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMessage not implemented");
			}
		}
		#endregion

		// 3
		#region "LastDevice"
		public IPersistentDataDevice LastDevice
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}

		public virtual PRIROLOR.BasicEnv.Light.States LastMeasState
		{
			get
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMeasState not implemented");
			}
			set
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMeasState not implemented");
			}
		}
		#region "InitialLastMeasState "
		public virtual PRIROLOR.BasicEnv.Light.States initialLastMeasState
		{
			get
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMeasState not implemented");
			}
			set
			{
				throw new System.NotImplementedException("PersistentDataUserRemote.LastMeasState not implemented");
			}
		}
		#endregion

		#endregion

		// 4
		#region "LastTemplate"

		public IPersistentDataTemplate LastTemplate
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
		#endregion

		// 5
		#region "LastProject"

		public IPersistentDataProject LastProject
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
		#endregion

		// 6
		#region "LastJob"

		public IPersistentDataJob LastJob
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
		#endregion


		// 1
		#region "CopyTo"

		public IPersistentDataUser CopyTo(IPersistentData newPersistentData, string newName)
		{
			throw new System.NotImplementedException();
		}

		IPersistentDataUser IPersistentDataUser.CopyTo(IPersistentData newPersistentData)
		{
			throw new System.NotImplementedException();
		}

		#endregion

		// 2
		#region "GetTemplateFromPath"

		public IPersistentDataTemplate GetTemplateFromPath(String templatePath)
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();

				// A null path yields null here, because GetTemplateNodeFromPath would fail calling
				// StartsWith on it.
				if(templatePath == null)
				{
					return null;
				}
				IPersistentDataTemplateNode node = GetTemplateNodeFromPath(templatePath);
				// Only a template is accepted: an unresolved path gives null, and a path that
				// resolves to a folder throws ArgumentOutOfRangeException.
				if(node is PersistentDataTemplateRemote)
				{
					return (PersistentDataTemplateRemote)node;
				}
				else
				{
					if(node == null)
					{
						return null;
					}
					else
					{
						throw new ArgumentOutOfRangeException("GetTemplateFromPath: '" + templatePath + "' isn't a template.");
					}
				}
			}
		}

		#endregion

		#region "MoveTo"

		public IPersistentDataUser MoveTo(IPersistentData newPersistentData)
		{
			throw new System.NotImplementedException();
		}

		public IPersistentDataUser MoveTo(IPersistentData newPersistentData, string newName)
		{
			throw new System.NotImplementedException();
		}

		#endregion

		#region "GetTemplateFolderFromPath"
		public IPersistentDataTemplateFolder GetTemplateFolderFromPath(String templateFolderPath)
		{
			throw new System.NotImplementedException();
		}
		#endregion



		// 3
		#region "CreateUserEnd"

		public void CreateUserEnd()
		{
			lock(persistentData.lockObject)
			{
				persistentDataFacade.CreateUserEnd(ParentUserName);
			}
		}

		#endregion

		// 4
		#region "Password"
		public String Password
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					// Not cached: each get and set goes to the facade under the current user name.
					return persistentDataFacade.UserGetPassword(ParentUserName);
				}
			}
			set
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					persistentDataFacade.UserSetPassword(ParentUserName, value);
				}
			}
		}
		#endregion

		// 5
		#region "UserObject"

		public object UserObject
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
		#endregion

		public void SetLastTemplate(String newPath)
		{
			throw new System.NotImplementedException();
		}

		public IPersistentDataDeviceCollection Devices
		{
			get
			{
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();
                    LoadDevices();

                    return devices;
                }
			}
		}

		public String Name
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					return userName;
				}
			}
		}

		public void Rename(String newName)
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();

				// This method does not touch userName; the new name arrives only through
				// ChangeHandler's ModifyUser case.
				persistentDataFacade.UserRename(ParentUserName, newName);
			}
		}

		public void Delete()
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();

				// Does not set isDeleted; that happens only when DeleteNode is called.
				persistentDataFacade.UserDeleteUser(ParentUserName);
			}
		}

		public IPersistentDataTemplateNode GetTemplateNodeFromPath(String nodePath)
		{
			lock(persistentData.lockObject)
			{
				IsNodeDeleted();

				// Only paths rooted with a backslash are resolved; any other path returns null.
				// Splitting "\A\B\T" gives "", "A", "B", "T": A and B are walked as folders from
				// the top folder, then T is tried as a template and, failing that, as a folder.
				if(nodePath.StartsWith("\\"))
				{
					char[] delimiter = {'\\'};
					String[] path = nodePath.Split(delimiter);
					int pathLength = path.Length;

					if(pathLength < 2)
					{
						throw new ArgumentOutOfRangeException("GetTemplateNodeFromPath: A template path must contain at least one template folder or template: " + nodePath);
					}
					IPersistentDataTemplateFolder childFolder = TopTemplateFolder;
					if(childFolder == null)
					{
						return null;
					}
					else if(pathLength == 2 && path[1] == "")
					{
						// The bare path "\" splits into two empty strings and resolves to the top
						// folder itself.
						return childFolder;
					}
					else
					{
						// Every segment but the last must be an existing folder; a missing one
						// ends the walk with null.
						for(int i = 1; i < pathLength - 1; i++)
						{
							childFolder = childFolder.GetTemplateFolder(path[i]);
							if(childFolder == null)
							{
								return null;
							}
						}
						// In the last segment, a template wins over a folder of the same name.
						IPersistentDataTemplate template = childFolder.GetTemplate(path[pathLength - 1]);
						if(template != null)
						{
							return template;
						}
						else
						{
							childFolder = childFolder.GetTemplateFolder(path[pathLength - 1]);
							return childFolder;
						}
					}
				}
				else
				{
					return null;
				}
			}
		}

		public IPersistentData PersistentData
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					return persistentData;
				}
			}
		}

		public IPersistentDataTemplateFolder CreateTemplateFolderFromPath(String templateFolderPath)
		{
			lock(persistentData.lockObject)
			{
				IPersistentDataTemplateFolder rootFolder = TopTemplateFolder;
                // The whole path goes to the top folder, which does the creation.
                return rootFolder.CreateTemplateFolder(templateFolderPath);
			}
		}

		public IPersistentDataDevice MainDevice
		{
			get
			{
                lock (persistentData.lockObject)
                {
                    IsNodeDeleted();

                    // The facade returns the main device's Guid, which is then looked up by id in
                    // the cached collection.
                    Guid mainDeviceId = persistentDataFacade.UserMainDevice(ParentUserName);

                    LoadDevices();

                    return (IPersistentDataDevice)devices[mainDeviceId];
                }
			}
		}

		public IPersistentDataTemplateFolder TopTemplateFolder
		{
			get
			{
				lock(persistentData.lockObject)
				{
					IsNodeDeleted();

					if(topTemplateFolder == null)
					{
						// Built once from the facade's top folder path and cached until
						// DeleteNode; this user is passed as owner and the last argument is null.
						String templateFolder = persistentDataFacade.UserTopTemplateFolder(ParentUserName);
						topTemplateFolder = new PersistentDataTemplateFolderRemote(persistentDataFacade, persistentData, this, templateFolder, null);
					}

					return topTemplateFolder;
				}
			}
		}

		public IPersistentDataDevice GetDevice(Guid guid)
		{
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();
                LoadDevices();

                return devices[guid];
            }
        }

        /// <summary>
        /// Runs only while devices is null, so later changes come in through UpdateDevices. A null
        /// path array from the facade leaves an empty collection. Callers hold the shared lock.
        /// </summary>
        private void LoadDevices()
        {
            if (devices == null)
            {
                String[] userDevicesPath = persistentDataFacade.UserDevices(ParentUserName);

                devices = new PersistentDataDeviceCollectionRemote();

                for (int i = 0; userDevicesPath != null && i < userDevicesPath.Length; i++)
                {
                    devices.AddDevice(new PersistentDataDeviceRemote(persistentDataFacade, this, persistentData, this, userDevicesPath[i]));
                }
            }
        }

		/// <summary>
		/// Reconciles the cache with the facade's current device paths while keeping existing
		/// device objects. Each listed path already in the cache moves its object into newDevices,
		/// and new paths get fresh objects. Whatever stays in the cache is no longer listed, so it
		/// is DeleteNode-ed before the cache is cleared and refilled. Example: cache D1, D2 and
		/// facade D2, D3 keep the D2 object, create D3 and delete D1. Takes no lock itself.
		/// </summary>
		internal void UpdateDevices()
		{
            if (devices == null)
            {
                LoadDevices();
                return;
            }
			String[] userDevicesPath = persistentDataFacade.UserDevices(ParentUserName);
			if(userDevicesPath != null)
			{
				// 1. Vytvor
				PersistentDataDeviceCollectionRemote newDevices = new PersistentDataDeviceCollectionRemote();

				for(int i = 0; i < userDevicesPath.Length; i++)
				{
					PersistentDataDeviceRemote persistentDataDevice = (PersistentDataDeviceRemote)devices[userDevicesPath[i]];
					if(persistentDataDevice != null)
					{
						newDevices.AddDevice(persistentDataDevice);
						// Removing the match from the old cache is what leaves only the vanished
						// devices for the deletion loop below.
						devices.RemoveDevice(persistentDataDevice);
					}
					else
					{
						newDevices.AddDevice(new PersistentDataDeviceRemote(persistentDataFacade, this, persistentData, this, userDevicesPath[i]));
					}
				}

				for(int i = 0; i < devices.Count; i++)
				{
					((PersistentDataDeviceRemote)devices[i]).DeleteNode();
				}
				// The same collection object is emptied and refilled, so a collection earlier
				// returned by Devices shows the new set.
				devices.Clear2();

				for(int i = 0; i < newDevices.Count; i++)
				{
					PersistentDataDeviceRemote persistentDataDevice = (PersistentDataDeviceRemote)newDevices[i];
					devices.AddDevice(persistentDataDevice);
				}
			}
			else
			{
				// A null list from the facade is handled like an empty one: every cached device is
				// deleted.
				for(int i = 0; i < devices.Count; i++)
				{
					((PersistentDataDeviceRemote)devices[i]).DeleteNode();
				}
				devices.Clear2();
			}
		}

		#endregion

		#region "IPersistentDataLockableObject"

		public virtual bool InternalLock(PersistentDataLockType lockType)
		{
			throw new System.NotImplementedException();
		}

		public virtual void InternalUnlock(PersistentDataLockType lockType)
		{
			throw new System.NotImplementedException();
		}

		#region IPersistentDataLockableObject Members

		public IPersistentDataLock Lock(PersistentDataLockType lockType)
		{
            lock (persistentData.lockObject)
            {
                IsNodeDeleted();

                Guid lockID;
                // When the facade grants the lock, the returned object carries the Guid it
                // assigned; a refusal gives null.
                if(persistentDataFacade.UserLock(ParentUserName, lockType, out lockID))
                {
                    return new PersistentDataLockRemote(persistentDataFacade, persistentData, lockID, lockType, this);
                }
                else
                {
                    return null;
                }
            }
		}

		#endregion

		#endregion

		#region "IPersistentDataNode"
		public String FullPath
		{
            get
            {
                lock (persistentData.lockObject)
                {
                    // A user's full path is just its name, which is what ChangeHandler compares
                    // against.
                    return userName;
                }
            }
		}

		public String ParentPath
		{
			get
			{
				// Users are roots, with no parent path or parent device.
				return null;
			}
		}

		public Guid ParentDevice
		{
			get
			{
				return default(Guid);
			}
		}

		public String ParentUserName
		{
			get
			{
				// A user is its own parent user. Unlike FullPath, this getter takes no lock.
				return userName;
			}
		}

		/// <summary>
		/// Guard at the start of most members; throws a plain Exception once DeleteNode has run.
		/// </summary>
		public void IsNodeDeleted()
		{
			if(isDeleted)
			{
				throw new Exception("PersistentDataNode: This node has been deleted");
			}
		}

		/// <summary>
		/// Marks the node deleted first, then unsubscribes so later facade events miss this
		/// instance, then cascades to the cached preferences, devices and top folder; children
		/// never loaded are untouched. Removing a newly created delegate works because delegate
		/// equality compares target and method. Takes no lock itself.
		/// </summary>
		public void DeleteNode()
		{
			isDeleted = true;

			// Komunikacia CE
			persistentDataFacade.Changed -= new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);

			if(preferences != null)
			{
				((PersistentDataPreferencesRemote)preferences).DeleteNode();
			}

			if(devices != null)
			{
				for(int i = 0; i < devices.Count; i++)
				{
					PersistentDataDeviceRemote persistentDataDevice = (PersistentDataDeviceRemote)devices[i];
					persistentDataDevice.DeleteNode();
				}
				devices.Clear2();
			}

			if(topTemplateFolder != null)
			{
				topTemplateFolder.DeleteNode();
			}
		}

		#endregion

		#region "IDispose"

		~PersistentDataUserRemote()
		{
			// Finalizer path: disposing is false, so the facade is not touched.
			Dispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected internal virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				// Only an explicit Dispose unsubscribes from Changed, and disposing does not mark
				// the node deleted, so its members stay usable.
				if(!disposed)
				{
					if(disposing)
					{
						persistentDataFacade.Changed -= new PersistentDataFacade.PersistentDataChangedEventHandlerRemote(ChangeHandler);
					}

					disposed = true;
				}
			}
		}

		#endregion
		
	}
}
