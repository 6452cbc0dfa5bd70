/*
 * Each public call resolves its arguments through a chain of private lookups, then reads or writes
 * one member and hands the result back as full paths, names, ticks or ints. The device chain is
 * UserOf to DeviceOf to NodeOf, narrowed by JobOf, ProjectOf or AnnotationOf. The template chain
 * is UserOf to TemplateNodeOf, TemplateOf or TemplateFolderOf, and PreferencesOf also starts from
 * UserOf. Any lookup that finds nothing throws, so nothing is changed on bad input. Two pieces of
 * state are shared across calls: the changes list, filled by the Changed handler and drained by
 * PersistentDataEvent, and the locks table, filled by AddLock and emptied by LockObjectFinalize,
 * each guarded by locking on itself. The constructor subscribes to the model's changes and
 * Dispose, which must come last, unsubscribes and drops the model every call reads through.
 */
using System;

using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Serves the model's persistent data to a remote client (IPersistentDataFacade, published by
	/// Remote through StubIPersistentDataFacade). The instrument-level settings, the users with their
	/// devices, template folders and preferences, and the selected calibrators' levels come from the
	/// model's IPersistentData (a user named by its name, a device by its Guid or name, a template node
	/// by its FullPath; a setter writes through the 013 object, which saves and announces the change);
	/// the licences and resources from its resource management, argument for argument; the jobs,
	/// projects, annotations and templates as the PC client's classes address them (user, device Guid,
	/// path), and the changes since the client last asked. A name or path that names nothing is passed
	/// back to the client as an ArgumentException.
	/// </summary>
	public class PersistentDataServer : IPersistentDataFacade, IDisposable
	{
		/// <summary>
		/// The model must have its persistent data in place, since the constructor subscribes to it
		/// at once; from then on every change is queued until the client asks for it.
		/// </summary>
		public PersistentDataServer(IModel model, ServerConnectionHandler serverConnectionHandler, Connection connection)
		{
			this.model = model;
			this.serverConnectionHandler = serverConnectionHandler;
			this.connection = connection;
			// The subscription keeps this server reachable from the persistent data until Dispose
			// removes it.
			model.PersistentData.Changed += persistentData_Changed;
		}

		/// <summary>
		/// The job or project at the path. The calls name the user first (whatever the argument is
		/// called), then the device by its Guid, then the path: the full path that the persistent
		/// data gives (user@{device}:\Job\Project) or the path in the device (\Job\Project, \ for the
		/// top job). A path of nothing is passed back to the client as an ArgumentException.
		/// </summary>
		private IPersistentDataNode NodeOf(string user, Guid device, string path)
		{
			// DeviceOf resolves the user and then the device, and throws before the path is looked
			// at, so an unknown user is reported as the user rather than as the path.
			IPersistentDataNode node = DeviceOf(user, device).GetNodeFromPath(path);
			if (node == null)
				throw new ArgumentException("PersistentDataServer: there is no job or project '" + path + "'", "path");
			return node;
		}

		private IPersistentDataJob JobOf(string user, Guid device, string path)
		{
			// The as-cast gives null for a project, so a path naming a project is answered with
			// "is no job" instead of an InvalidCastException.
			IPersistentDataJob job = NodeOf(user, device, path) as IPersistentDataJob;
			if (job == null)
				throw new ArgumentException("PersistentDataServer: '" + path + "' is no job", "path");
			return job;
		}

		/// <summary>
		/// The job of that name in the job at the path.
		/// </summary>
		private IPersistentDataJob JobOf(string user, Guid device, string path, string name)
		{
			// The path is resolved first and must be a job; only then is the name looked up inside
			// it, and a miss is reported against the argument "name".
			IPersistentDataJob job = JobOf(user, device, path).GetJob(name);
			if (job == null)
				throw new ArgumentException("PersistentDataServer: there is no job '" + name + "' in '" + path + "'", "name");
			return job;
		}

		private IPersistentDataProject ProjectOf(string user, Guid device, string path)
		{
			// Like JobOf, a path naming a job gives null here and is answered with "is no
			// project".
			IPersistentDataProject project = NodeOf(user, device, path) as IPersistentDataProject;
			if (project == null)
				throw new ArgumentException("PersistentDataServer: '" + path + "' is no project", "path");
			return project;
		}

		/// <summary>
		/// The annotation of that name of the job or project at the path.
		/// </summary>
		private IPersistentDataAnnotation AnnotationOf(string user, Guid device, string path, string name)
		{
			// The node's annotation collection is indexed by name; a null answer becomes an
			// ArgumentException naming the annotation.
			IPersistentDataAnnotation annotation = NodeOf(user, device, path).Annotations[name];
			if (annotation == null)
				throw new ArgumentException("PersistentDataServer: '" + path + "' has no annotation '" + name + "'", "name");
			return annotation;
		}

		/// <summary>
		/// The template or template folder at the path in the user's templates: the full path
		/// (user@Templates:\Folder\Template) or the path in the templates (\Folder\Template, \ for
		/// the top folder). The client sends the user first, then the path.
		/// </summary>
		private IPersistentDataTemplateNode TemplateNodeOf(string user, string path)
		{
			// The lookup may give a template or a folder; callers that need one kind use
			// TemplateOf or TemplateFolderOf instead.
			IPersistentDataTemplateNode node = UserOf(user).GetTemplateNodeFromPath(path);
			if (node == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no template or template folder '" + path + "'", "path");
			return node;
		}

		private IPersistentDataTemplate TemplateOf(string user, string path)
		{
			// A path that names a folder gives null here and so is reported as no template.
			IPersistentDataTemplate template = UserOf(user).GetTemplateFromPath(path);
			if (template == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no template '" + path + "'", "path");
			return template;
		}

		/// <summary>
		/// The path a job, project or template node is named by (user@{device}:\Job\Project,
		/// user@Templates:\Folder\Name), or null for none.
		/// </summary>
		private static string FullPathOf(IPersistentDataAnnotationContainer node)
		{
			// Optional parents such as ParentJob, ParentTemplateFolder or LastProject can be
			// passed straight in; the client gets null for none.
			return node == null ? null : node.FullPath;
		}

		/// <summary>
		/// The full paths of the jobs, projects or templates of a collection, in its order.
		/// </summary>
		private static string[] FullPaths(System.Collections.ICollection containers)
		{
			// The array is sized from Count before the loop, and each element is enumerated as an
			// IPersistentDataAnnotationContainer; an empty collection gives an empty array, not
			// null.
			string[] paths = new string[containers.Count];
			int i = 0;
			foreach (IPersistentDataAnnotationContainer container in containers)
				paths[i++] = container.FullPath;
			return paths;
		}

		private static string[] NamesOf(IPersistentDataAnnotationCollection annotations)
		{
			// Names, not full paths, since an annotation is named within its job, project or
			// template; an empty collection gives an empty array.
			string[] names = new string[annotations.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = annotations[i].Name;
			return names;
		}

		/// <summary>
		/// The calibrator of the family whose type is named (e.g. 4231), as the calibration page
		/// chooses one by its type.
		/// </summary>
		private IPersistentDataCalibrator CalibratorOf(PRIROLOR.BasicEnv.Hardware.FamilyEnum family, string type)
		{
			// String == compares ordinally and case-sensitively, and the first calibrator whose
			// type string matches wins when several share it.
			foreach (IPersistentDataCalibrator calibrator in persistentData.TransducerDatabase.CalibrationSetup.GetCalibrators(family))
				if (calibrator.CalibratorTypeString == type)
					return calibrator;
			// Reached only when no calibrator of the family matches; nothing has been selected or
			// changed by then.
			throw new ArgumentException("PersistentDataServer: there is no " + family + " calibrator '" + type + "'", "type");
		}

		/// <summary>
		/// One change of the persistent data as PersistentDataEvent hands it to the client: the
		/// share of the changed object's full path (the device's Guid, Templates, or none), its
		/// user, name and path, and its times.
		/// </summary>
		private class PersistentDataChange
		{
			/// <summary>
			/// Whatever the handler could not fill stays null or 0; for a user change only User is
			/// set, and Share, Name, Path and both times stay empty.
			/// </summary>
			public string Share, User, Name, Path;
			public long CreationTimeUtc, LastWriteTimeUtc;
		}

		/// <summary>
		/// Shared between the Changed handler, on whichever thread raises the event, and
		/// PersistentDataEvent; both lock on the list itself.
		/// </summary>
		private readonly System.Collections.Generic.List<PersistentDataChange> changes = new System.Collections.Generic.List<PersistentDataChange>();

		/// <summary>
		/// Keeps each change of the model's persistent data until the client asks. For an annotation
		/// the job, project or template that holds it gives the share and path.
		/// </summary>
		private void persistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// For an annotation on a project, Share, User and Path come from the project node,
			// while Name and the times are replaced by the annotation's; for one on a template the
			// Share is "Templates".
			PersistentDataChange change = new PersistentDataChange();
			IPersistentDataAnnotation annotation = changedObject as IPersistentDataAnnotation;
			// An annotation is described through its container; any other changed object describes
			// itself.
			object holder = annotation != null ? annotation.ParentContainer : changedObject;
			// The handler runs inside the operation that made the change: what an object that the
			// change has taken away can no longer tell stays empty, and nothing is thrown back.
			try
			{
				// Nodes and template nodes are tested before devices and users, so an object of
				// several kinds is reported as the first kind that matches.
				if (holder is IPersistentDataNode)
				{
					IPersistentDataNode node = (IPersistentDataNode)holder;
					// The "B" format gives the Guid in braces, the same form DeviceOf uses in its
					// messages.
					change.Share = node.Device.Guid.ToString("B");
					change.User = node.Device.User.Name;
					change.Name = node.Name;
					change.Path = node.Path;
					change.CreationTimeUtc = node.CreationTimeUtc.Ticks;
					change.LastWriteTimeUtc = node.LastWriteTimeUtc.Ticks;
				}
				else if (holder is IPersistentDataTemplateNode)
				{
					IPersistentDataTemplateNode node = (IPersistentDataTemplateNode)holder;
					change.Share = "Templates";
					change.User = node.User.Name;
					change.Name = node.Name;
					change.Path = node.Path;
					change.CreationTimeUtc = node.CreationTimeUtc.Ticks;
					change.LastWriteTimeUtc = node.LastWriteTimeUtc.Ticks;
				}
				else if (holder is IPersistentDataDevice)
				{
					change.Share = ((IPersistentDataDevice)holder).Guid.ToString("B");
					change.User = ((IPersistentDataDevice)holder).User.Name;
				}
				else if (holder is IPersistentDataUser)
				{
					change.User = ((IPersistentDataUser)holder).Name;
				}
				// The annotation replaces only Name and the times; Path stays that of its
				// container, so the client gets the container's path plus the annotation's name.
				if (annotation != null)
				{
					change.Name = annotation.Name;
					change.CreationTimeUtc = annotation.CreationTimeUtc.Ticks;
					change.LastWriteTimeUtc = annotation.LastWriteTimeUtc.Ticks;
				}
			}
			catch (Exception)
			{
			}
			// The change is queued even if the try stopped partway; fields set before that keep
			// their values.
			lock (changes)
			{
				changes.Add(change);
			}
		}

		/// <summary>
		/// Read through the model on every use, so no member that uses it may be called after
		/// Dispose has cleared the model.
		/// </summary>
		private IPersistentData persistentData
		{
			get { return model.PersistentData; }
		}

		/// <summary>
		/// Instrument-wide values take no user argument; get and set pass straight through.
		/// </summary>
		public string InstrumentName
		{
			get { return persistentData.InstrumentName; }
			set { persistentData.InstrumentName = value; }
		}

		public bool MultiUser
		{
			get { return persistentData.MultiUser; }
			set { persistentData.MultiUser = value; }
		}

		public string LastUser
		{
			get { return persistentData.LastUser; }
			set { persistentData.LastUser = value; }
		}

		/// <summary>
		/// No setter here: the client can only read this path.
		/// </summary>
		public string MainTopDirectoryPath
		{
			get { return persistentData.MainTopDirectoryPath; }
		}

		public string LocationID
		{
			get { return persistentData.LocationID; }
			set { persistentData.LocationID = value; }
		}

		/// <summary>
		/// Sets the level of whichever accelerometer calibrator is selected at the time of the
		/// call; call SelectAccelerometerCalibrator first to set it for a particular one.
		/// </summary>
		public void SetAccelerometerCalibratorLevel(int transducerLevel)
		{
			persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer).ReferenceLevel = transducerLevel;
		}

		/// <summary>
		/// The first argument names the user, the Guid the device and permission the job's path;
		/// element i of every out array describes projects[i], and the returned paths come from
		/// FullPaths over the same collection.
		/// </summary>
		public string[] ProjectProjects(string executableFolder, Guid currentDeviceGuid, string permission, out bool[] includeSubProjects, out bool[] includeSnapShots, out string[] projectNames, out long[] projectDates, out long[] projectTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] projectSizes, out bool[] isValidProjects)
		{
			IPersistentDataProjectCollection projects = JobOf(executableFolder, currentDeviceGuid, permission).Projects;
			includeSubProjects = new bool[projects.Count];
			includeSnapShots = new bool[projects.Count];
			projectNames = new string[projects.Count];
			projectDates = new long[projects.Count];
			projectTimes = new long[projects.Count];
			lastWriteTimeUTC = new long[projects.Count];
			creationTimeUTC = new long[projects.Count];
			projectSizes = new long[projects.Count];
			isValidProjects = new bool[projects.Count];
			for (int i = 0; i < projects.Count; i++)
			{
				IPersistentDataProject project = projects[i];
				// True only for function projects; includeSnapShots below is true when the project
				// has annotations.
				includeSubProjects[i] = project is IPersistentDataFunctionProject;
				includeSnapShots[i] = project.HasAnnotations;
				projectNames[i] = project.Name;
				// The "dates" carry local creation ticks and the "times" local last-write ticks;
				// the UTC pair follows.
				projectDates[i] = project.CreationTime.Ticks;
				projectTimes[i] = project.LastWriteTime.Ticks;
				lastWriteTimeUTC[i] = project.LastWriteTimeUtc.Ticks;
				creationTimeUTC[i] = project.CreationTimeUtc.Ticks;
				projectSizes[i] = project.Size;
				isValidProjects[i] = project.IsValid;
			}
			return FullPaths(projects);
		}

		/// <summary>
		/// Lists the sub-jobs of the job at the path, with the same argument order as
		/// ProjectProjects; includeReports is true when a job holds at least one project.
		/// </summary>
		public string[] JobJobs(string executableFolder, Guid currentDeviceGuid, string permission, out bool[] includeReports, out bool[] includeAnnotations, out long[] jobDates, out long[] jobTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] jobSizes, out bool[] isValidJobs)
		{
			IPersistentDataJobCollection jobs = JobOf(executableFolder, currentDeviceGuid, permission).Jobs;
			includeReports = new bool[jobs.Count];
			includeAnnotations = new bool[jobs.Count];
			jobDates = new long[jobs.Count];
			jobTimes = new long[jobs.Count];
			lastWriteTimeUTC = new long[jobs.Count];
			creationTimeUTC = new long[jobs.Count];
			jobSizes = new long[jobs.Count];
			isValidJobs = new bool[jobs.Count];
			for (int i = 0; i < jobs.Count; i++)
			{
				IPersistentDataJob job = jobs[i];
				includeReports[i] = job.Projects.Count > 0;
				includeAnnotations[i] = job.HasAnnotations;
				jobDates[i] = job.CreationTime.Ticks;
				jobTimes[i] = job.LastWriteTime.Ticks;
				lastWriteTimeUTC[i] = job.LastWriteTimeUtc.Ticks;
				creationTimeUTC[i] = job.CreationTimeUtc.Ticks;
				jobSizes[i] = job.Size;
				isValidJobs[i] = job.IsValid;
			}
			return FullPaths(jobs);
		}

		/// <summary>
		/// Works on any node, job or project; the type goes out as the enum's int value and the
		/// names come back in collection order.
		/// </summary>
		public string[] JobProjectAnnotations(string executableFolder, Guid currentDeviceGuid, string permission, out long[] annotationDates, out long[] annotationTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] annotationSizes, out int[] annotationTypes)
		{
			IPersistentDataAnnotationCollection annotations = NodeOf(executableFolder, currentDeviceGuid, permission).Annotations;
			annotationDates = new long[annotations.Count];
			annotationTimes = new long[annotations.Count];
			lastWriteTimeUTC = new long[annotations.Count];
			creationTimeUTC = new long[annotations.Count];
			annotationSizes = new long[annotations.Count];
			annotationTypes = new int[annotations.Count];
			for (int i = 0; i < annotations.Count; i++)
			{
				IPersistentDataAnnotation annotation = annotations[i];
				annotationDates[i] = annotation.CreationTime.Ticks;
				annotationTimes[i] = annotation.LastWriteTime.Ticks;
				lastWriteTimeUTC[i] = annotation.LastWriteTimeUtc.Ticks;
				creationTimeUTC[i] = annotation.CreationTimeUtc.Ticks;
				annotationSizes[i] = annotation.Size;
				annotationTypes[i] = (int)annotation.Type;
			}
			return NamesOf(annotations);
		}

		/// <summary>
		/// Every preference call names the user by the first argument and looks the user up anew,
		/// so an unknown or renamed user gives an ArgumentException.
		/// </summary>
		public int PreferencesGetVelocityUnit(string unitId)
		{
			return (int)PreferencesOf(unitId).VelocityUnit;
		}

		public void PreferencesSetVelocityUnit(string unitId, int unit)
		{
			// The int from the client is cast back to PhysicalUnit; C# keeps an int that names no
			// member as it is.
			PreferencesOf(unitId).VelocityUnit = (PhysicalUnit)unit;
		}

		public int PreferencesGetTemperatureUnit(string unitId)
		{
			return (int)PreferencesOf(unitId).TemperatureUnit;
		}

		public void PreferencesSetTemperatureUnit(string unitId, int unit)
		{
			PreferencesOf(unitId).TemperatureUnit = (PhysicalUnit)unit;
		}

		public int PreferencesGetLengthUnit(string unitId)
		{
			return (int)PreferencesOf(unitId).LengthUnit;
		}

		public void PreferencesSetLengthUnit(string unitId, int unit)
		{
			PreferencesOf(unitId).LengthUnit = (PhysicalUnit)unit;
		}

		/// <summary>
		/// Unlike the units, this enum crosses the wire as its own type, not as an int.
		/// </summary>
		public ExternalPowerType PreferencesGetExternalPower(string settingId)
		{
			return PreferencesOf(settingId).ExternalPower;
		}

		public void PreferencesSetExternalPower(string settingId, ExternalPowerType value)
		{
			PreferencesOf(settingId).ExternalPower = value;
		}

		public string PreferencesGetServerName(string settingId)
		{
			return PreferencesOf(settingId).ServerName;
		}

		public void PreferencesSetServerName(string settingId, string value)
		{
			PreferencesOf(settingId).ServerName = value;
		}

		public int PreferencesGetPortNumber(string settingId)
		{
			return PreferencesOf(settingId).PortNumber;
		}

		public void PreferencesSetPortNumber(string settingId, int value)
		{
			PreferencesOf(settingId).PortNumber = value;
		}

		public string PreferencesGetInstanceName(string settingId)
		{
			return PreferencesOf(settingId).InstanceName;
		}

		public void PreferencesSetInstanceName(string settingId, string value)
		{
			PreferencesOf(settingId).InstanceName = value;
		}

		public int PreferencesGetAutoConnect(string settingId)
		{
			return (int)PreferencesOf(settingId).AutoConnect;
		}

		public void PreferencesSetAutoConnect(string settingId, int value)
		{
			// The int is cast to NMTAutoConnect as it comes.
			PreferencesOf(settingId).AutoConnect = (NMTAutoConnect)value;
		}

		public int PreferencesGetDatastoreRetention(string settingId)
		{
			return PreferencesOf(settingId).DatastoreRetention;
		}

		public void PreferencesSetDatastoreRetention(string settingId, int value)
		{
			PreferencesOf(settingId).DatastoreRetention = value;
		}

		/// <summary>
		/// The first argument names the user and the second the template's path, the order
		/// TemplateOf takes them.
		/// </summary>
		public int TemplateInstrumentType(string templatePath, string applicationName)
		{
			return (int)TemplateOf(templatePath, applicationName).InstrumentType;
		}

		public string TemplateEnvVersion(string templatePath, string applicationName)
		{
			return TemplateOf(templatePath, applicationName).EnvVersion;
		}

		public string TemplateApplicationDescription(string templatePath, string applicationName)
		{
			return TemplateOf(templatePath, applicationName).ApplicationDescription;
		}

		public string TemplateTitle(string templatePath, string applicationName, string defaultTitle)
		{
			string textID;
			// The title is read with the model's localization.
			string title = TemplateOf(templatePath, applicationName).GetTemplateTitle(out textID, model.Localization);
			// A template without a title gives the client's defaultTitle back.
			return title != null ? title : defaultTitle;
		}

		public string PreferencesGetUpgradeServer(string settingId)
		{
			return PreferencesOf(settingId).UpgradeServer;
		}

		public void PreferencesSetUpgradeServer(string settingId, string value)
		{
			PreferencesOf(settingId).UpgradeServer = value;
		}

		/// <summary>
		/// Drains the queue: every change raised since the last call is handed out once, in the
		/// order it was queued.
		/// </summary>
		public bool PersistentDataEvent(out string[] externalDataShare, out string[] userName, out string[] fileName, out string[] path, out long[] creationTimeUTC, out long[] lastWriteTimeUTC)
		{
			PersistentDataChange[] asked;
			lock (changes)
			{
				// Copy and clear happen under one lock, so a change raised meanwhile lands in this
				// batch or the next, never in both and never lost.
				asked = changes.ToArray();
				changes.Clear();
			}
			externalDataShare = new string[asked.Length];
			userName = new string[asked.Length];
			fileName = new string[asked.Length];
			path = new string[asked.Length];
			creationTimeUTC = new long[asked.Length];
			lastWriteTimeUTC = new long[asked.Length];
			for (int i = 0; i < asked.Length; i++)
			{
				externalDataShare[i] = asked[i].Share;
				userName[i] = asked[i].User;
				fileName[i] = asked[i].Name;
				path[i] = asked[i].Path;
				creationTimeUTC[i] = asked[i].CreationTimeUtc;
				lastWriteTimeUTC[i] = asked[i].LastWriteTimeUtc;
			}
			// Three pending changes give arrays of length 3 and true; a call with nothing pending
			// gives empty arrays and false.
			return asked.Length > 0;
		}

		public int LicenseManagementCount()
		{
			// Licences and resources share the one ResourceManagement, so this count equals
			// ResourceManagementCount.
			return persistentData.ResourceManagement.Count;
		}

		public bool LicenseManagementInstallLicense(string licenseString)
		{
			// The licence string goes to the same AddResource that ResourceManagementAddResource
			// calls with a file name.
			return persistentData.ResourceManagement.AddResource(licenseString);
		}

		public bool LicenseManagementRemoveLicense(string licenseString, int isHardDrive)
		{
			return persistentData.ResourceManagement.RemoveResource(licenseString, isHardDrive);
		}

		public bool LicenseManagementValid(string licenseString, int silent)
		{
			return persistentData.ResourceManagement.Valid(licenseString, silent);
		}

		public void LicenseManagementRefresh()
		{
			persistentData.ResourceManagement.Refresh();
		}

		/// <summary>
		/// Fills the out arguments from the RESOURCE_INFO at the index: Feature, Version, Host,
		/// ExpireDate as ticks and Permanent, in that order.
		/// </summary>
		public void LicenseManagementIndex(int index, out string description, out int licenseType, out string id, out long licenseExpirationDate, out bool isHardDrive)
		{
			PRIROLOR.BasicEnv.Utility.ResourceManagementClass.RESOURCE_INFO info = persistentData.ResourceManagement[index];
			description = info.Feature;
			licenseType = info.Version;
			id = info.Host;
			licenseExpirationDate = info.ExpireDate.Ticks;
			isHardDrive = info.Permanent;
		}

		public int ResourceManagementCount()
		{
			return persistentData.ResourceManagement.Count;
		}

		public bool ResourceManagementAddResource(string fileName)
		{
			return persistentData.ResourceManagement.AddResource(fileName);
		}

		public bool ResourceManagementRemoveResource(string fileName, int resourceType)
		{
			return persistentData.ResourceManagement.RemoveResource(fileName, resourceType);
		}

		public bool ResourceManagementValid(string resourceFileName, int silent)
		{
			return persistentData.ResourceManagement.Valid(resourceFileName, silent);
		}

		public void ResourceManagementRefresh()
		{
			persistentData.ResourceManagement.Refresh();
		}

		public void ResourceManagementIndex(int index, out string description, out int resourceType, out string refFileName, out long resourceExpirationDate, out bool valid, out int flags)
		{
			string requirement;
			// Delegates to the full overload and leaves out its last value, the Requirement.
			ResourceManagementIndex(index, out description, out resourceType, out refFileName, out resourceExpirationDate, out valid, out flags, out requirement);
		}

		public void ResourceManagementIndex(int index, out string description, out int resourceType, out string refFileName, out long resourceExpirationDate, out bool valid, out int flags, out string alternativeRefFileName)
		{
			// The same fields as LicenseManagementIndex, plus State as an int and Requirement as
			// alternativeRefFileName.
			PRIROLOR.BasicEnv.Utility.ResourceManagementClass.RESOURCE_INFO info = persistentData.ResourceManagement[index];
			description = info.Feature;
			resourceType = info.Version;
			refFileName = info.Host;
			resourceExpirationDate = info.ExpireDate.Ticks;
			valid = info.Permanent;
			flags = (int)info.State;
			alternativeRefFileName = info.Requirement;
		}

		public bool ResourceManagementMoveResourceIn(string refFileName, string alternativeRefFileName, int resourceType)
		{
			return persistentData.ResourceManagement.MoveResourceIn(refFileName, alternativeRefFileName, resourceType);
		}

		public bool ResourceManagementMoveResourceOut(string refFileName, int resourceType)
		{
			return persistentData.ResourceManagement.MoveResourceOut(refFileName, resourceType);
		}

		public int ResourceManagementErrorCode()
		{
			// The error code's enum value is passed back as an int.
			return (int)persistentData.ResourceManagement.ErrorCode;
		}

		public void ResourceManagementCleanUp()
		{
			persistentData.ResourceManagement.CleanUp();
		}

		public int ResourceManagementResourceState(string refFileName, int state)
		{
			// The state comes back as its enum's int value.
			return (int)persistentData.ResourceManagement.ResourceState(refFileName, state);
		}

		public string ServiceCode()
		{
			return persistentData.SystemInfo.ServiceCode;
		}

		public void HardwareVersion(out int hardwareId, out int build)
		{
			// MajorVersion goes out as hardwareId and MinorVersion as build.
			PRIROLOR.BasicEnv.Hardware.HardwareVersion version = persistentData.SystemInfo.HardwareVersion;
			hardwareId = version.MajorVersion;
			build = version.MinorVersion;
		}

		public void WindowsBuildVersion(out int major, out int minor, out int build)
		{
			// Environment.OSVersion describes the system this server runs on, not the client's.
			Version version = Environment.OSVersion.Version;
			major = version.Major;
			minor = version.Minor;
			build = version.Build;
		}

		/// <summary>
		/// ID is the MicrophoneType's int value.
		/// </summary>
		public string CreateMicrophone(int ID)
		{
			// A microphone as the transducers page creates it (no part of a pair); the answer is its Id.
			return persistentData.TransducerDatabase.CreateTransducer((MicrophoneType)ID, MicrophonePartType.NonePart).Id;
		}

		public string CreateAccelerometer(int ID)
		{
			// ID is the AccelerometerType's int value; the transducer's Id string is the answer.
			return persistentData.TransducerDatabase.CreateTransducer((AccelerometerType)ID).Id;
		}

		public string CreateDirect()
		{
			// A transducer made with no type argument; its Id is the answer.
			return persistentData.TransducerDatabase.CreateTransducer().Id;
		}

		public void DeleteTransducer(string transducerFolder, bool deleteCalibrator)
		{
			// Through the model's command, as the transducers page deletes one by its Id: the
			// transducer's files (its calibrations with it) go, its sockets get the none transducer.
			model.Commands["DeleteTransducer"].Execute(transducerFolder);
		}

		public void SelectMicrophoneCalibrator(string path)
		{
			// The string is a calibrator type, matched by CalibratorOf; an unknown type throws
			// before anything is selected.
			persistentData.TransducerDatabase.CalibrationSetup.SelectCalibrator(CalibratorOf(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone, path));
		}

		public void SelectAccelerometerCalibrator(string path)
		{
			persistentData.TransducerDatabase.CalibrationSetup.SelectCalibrator(CalibratorOf(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer, path));
		}

		public void SetMicrophoneCalibratorLevel(int transducerLevel)
		{
			// Like the accelerometer case, this applies to whichever microphone calibrator is
			// selected at the call.
			persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone).ReferenceLevel = transducerLevel;
		}

		public bool JobProjectAnnotationMoveTo(string executableFolder, Guid originalJobGuid, string originalAnnotationName, string newJobName, string newAnnotationName, Guid performedOnDevice, string permission)
		{
			// The same order as JobProjectAnnotationCopyTo: the source's path and name, the destination's path, device and name.
			return AnnotationOf(executableFolder, originalJobGuid, originalAnnotationName, newJobName).MoveTo(NodeOf(executableFolder, performedOnDevice, newAnnotationName), permission) != null;
		}

		public bool JobProjectAnnotationLock(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, PersistentDataLockType lockType, out Guid newLockObject)
		{
			// The Guid names the device and the path and name the annotation; a granted lock comes
			// back under a new Guid in newLockObject.
			return AddLock(AnnotationOf(executableFolder, lockObject, annotationDirectoryPath, name).Lock(lockType), out newLockObject);
		}

		public void JobProjectAnnotationCreationTimeUTC(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long creationTime)
		{
			// The ticks become a UTC DateTime; 10,000,000 ticks are one second.
			AnnotationOf(executableFolder, lockObject, annotationDirectoryPath, name).CreationTimeUtc = new DateTime(creationTime, DateTimeKind.Utc);
		}

		public void JobProjectAnnotationCreationTime(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long creationTime)
		{
			// The local setters build the DateTime with kind Unspecified.
			AnnotationOf(executableFolder, lockObject, annotationDirectoryPath, name).CreationTime = new DateTime(creationTime);
		}

		public void JobProjectAnnotationLastWriteTimeUTC(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long lastWriteTime)
		{
			AnnotationOf(executableFolder, lockObject, annotationDirectoryPath, name).LastWriteTimeUtc = new DateTime(lastWriteTime, DateTimeKind.Utc);
		}

		public void JobProjectAnnotationLastWriteTime(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long lastWriteTime)
		{
			AnnotationOf(executableFolder, lockObject, annotationDirectoryPath, name).LastWriteTime = new DateTime(lastWriteTime);
		}

		public string TemplatePath(string templatePath, string name)
		{
			// The first argument names the user and the second the template's path.
			return TemplateOf(templatePath, name).TemplatePath;
		}

		public string TemplateParentTemplateFolder(string templatePath, string folderName)
		{
			// Works for a template or a folder; a null ParentTemplateFolder gives null.
			return FullPathOf(TemplateNodeOf(templatePath, folderName).ParentTemplateFolder);
		}

		public void TemplateRename(string templatePath, string newTemplateName, string permission)
		{
			// The client sends the user, the template's path and the new name. A template is renamed
			// as the template explorer does it, by its title (UI.xml and folder); a folder by its name.
			IPersistentDataTemplateNode node = TemplateNodeOf(templatePath, newTemplateName);
			// The third argument carries the new name: a template gets it as its Title, a folder
			// through Rename.
			if (node is IPersistentDataTemplate)
				((IPersistentDataTemplate)node).Title = permission;
			else
				node.Rename(permission);
		}

		public void TemplateDelete(string templatePath, string permission)
		{
			// The second argument is the path of the template or folder to delete.
			TemplateNodeOf(templatePath, permission).Delete();
		}

		public bool TemplateHasAnnotation(string templatePath, string permission)
		{
			return TemplateNodeOf(templatePath, permission).HasAnnotations;
		}

		public string[] TemplateCollection(string templatePath, string permission)
		{
			// Only the templates directly in the folder; its sub-folders come from
			// UserTemplateFolderCollection.
			return FullPaths(TemplateFolderOf(templatePath, permission).Templates);
		}

		public void TemplateInformation(string templatePath, string permission, out long creationTime, out long lastWriteTime, out long creationTimeUTC, out long lastWriteTimeUTC, out long size)
		{
			IPersistentDataTemplateNode node = TemplateNodeOf(templatePath, permission);
			creationTime = node.CreationTime.Ticks;
			lastWriteTime = node.LastWriteTime.Ticks;
			creationTimeUTC = node.CreationTimeUtc.Ticks;
			lastWriteTimeUTC = node.LastWriteTimeUtc.Ticks;
			size = node.Size;
		}

		public string TemplateCreateTemplateBegin(string executableFolder, string parentFolder, string newTemplateName)
		{
			// Returns the new template's full path; pass it to TemplateCreateTemplateEnd, as
			// TemplateOf accepts full paths, to finish the creation.
			return TemplateFolderOf(executableFolder, parentFolder).CreateTemplateBegin(newTemplateName).FullPath;
		}

		public void TemplateCreateTemplateEnd(string executableFolder, string newTemplatePath)
		{
			// Ends what TemplateCreateTemplateBegin started; the path must name the template it
			// made.
			TemplateOf(executableFolder, newTemplatePath).CreateTemplateEnd();
		}

		public string TemplateTemplateType(string templatePath, string applicationName)
		{
			return TemplateOf(templatePath, applicationName).TemplateType;
		}

		public void TemplateTemplateType(string templatePath, string applicationName, string id)
		{
			TemplateOf(templatePath, applicationName).TemplateType = id;
		}

		public bool TemplateLock(string dataPath, string name, PersistentDataLockType lockType, out Guid lockObject)
		{
			// A granted lock is kept under a new Guid that the client later passes to
			// LockObjectUnlock or LockObjectFinalize.
			return AddLock(TemplateNodeOf(dataPath, name).Lock(lockType), out lockObject);
		}

		public string TemplateBeginDiskAccess(string temporaryPath, string dataPath, System.IO.FileAccess access)
		{
			// Returns the string that BeginDiskAccess gives for the node; the matching
			// TemplateEndDiskAccess must name the same node.
			return TemplateNodeOf(temporaryPath, dataPath).BeginDiskAccess(access);
		}

		public void TemplateEndDiskAccess(string temporaryPath, string dataPath, bool copyChanges)
		{
			// copyChanges is passed straight to EndDiskAccess.
			TemplateNodeOf(temporaryPath, dataPath).EndDiskAccess(copyChanges);
		}

		public bool TemplateCopyTo(string destinationExecutableFolder, string destinationTemplateFolder, string sourceTemplatePath, string subtemplates, string permission)
		{
			// The client sends the source's user and path, the destination's user and folder, and the new name.
			return TemplateNodeOf(destinationExecutableFolder, destinationTemplateFolder).CopyTo(TemplateFolderOf(sourceTemplatePath, subtemplates), permission) != null;
		}

		public bool TemplateCopyTo(string destinationTemplatePath, string sourceExecutableFolder, string sourceTemplatePath, string permission)
		{
			// The client sends the source's user and path, and the destination's user and folder.
			return TemplateNodeOf(destinationTemplatePath, sourceExecutableFolder).CopyTo(TemplateFolderOf(sourceTemplatePath, permission)) != null;
		}

		public bool TemplateMoveTo(string destinationExecutableFolder, string destinationTemplateFolder, string sourceTemplatePath, string permission, string newTemplateName)
		{
			// The client sends the source's user and path, the destination's user and folder, and the new name.
			return TemplateNodeOf(destinationExecutableFolder, destinationTemplateFolder).MoveTo(TemplateFolderOf(sourceTemplatePath, permission), newTemplateName) != null;
		}

		public bool TemplateMoveTo(string destinationTemplatePath, string sourceExecutableFolder, string sourceTemplatePath, string permission)
		{
			// The client sends the source's user and path, and the destination's user and folder.
			return TemplateNodeOf(destinationTemplatePath, sourceExecutableFolder).MoveTo(TemplateFolderOf(sourceTemplatePath, permission)) != null;
		}

		public string TemplateTemplateTypeName(string templatePath, string permission)
		{
			// The first argument names the user and the second the template's path, as for every
			// template call here.
			return TemplateOf(templatePath, permission).TemplateTypeName;
		}

		public void TemplateTemplateTypeName(string templatePath, string permission, string name)
		{
			TemplateOf(templatePath, permission).TemplateTypeName = name;
		}

		public bool TemplateIsValid(string templatePath, string permission)
		{
			return TemplateOf(templatePath, permission).IsValid;
		}

		public void TemplateIsValid(string templatePath, string permission, bool isValid)
		{
			// The last argument becomes the template's IsValid.
			TemplateOf(templatePath, permission).IsValid = isValid;
		}

		public void TemplateCreationTimeUTC(string templatePath, string permission, long creationTimeUTC)
		{
			// Works on any template node, folder or template, unlike the type and validity calls,
			// which need a template.
			TemplateNodeOf(templatePath, permission).CreationTimeUtc = new DateTime(creationTimeUTC, DateTimeKind.Utc);
		}

		public void TemplateCreationTime(string templatePath, string permission, long creationTime)
		{
			TemplateNodeOf(templatePath, permission).CreationTime = new DateTime(creationTime);
		}

		public void TemplateLastWriteTimeUTC(string templatePath, string permission, long lastWriteTimeUTC)
		{
			TemplateNodeOf(templatePath, permission).LastWriteTimeUtc = new DateTime(lastWriteTimeUTC, DateTimeKind.Utc);
		}

		public void TemplateLastWriteTime(string templatePath, string permission, long lastWriteTime)
		{
			TemplateNodeOf(templatePath, permission).LastWriteTime = new DateTime(lastWriteTime);
		}

		public bool ProjectCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName)
		{
			// Both ends are looked up under the first argument's user; the source is a project on
			// the first device, the destination a job on the second.
			return ProjectOf(executableFolder, sourceProjectGuid, sourcePermission).CopyTo(JobOf(executableFolder, destinationProjectGuid, destinationPermission), newProjectName) != null;
		}

		public bool ProjectMoveTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName, string destinationPath)
		{
			// The last argument names the user of the destination.
			return ProjectOf(executableFolder, sourceProjectGuid, sourcePermission).MoveTo(JobOf(destinationPath, destinationProjectGuid, destinationPermission), newProjectName) != null;
		}

		public bool ProjectMoveTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName)
		{
			// Like the overload with a destination user, except both ends use the first argument's
			// user.
			return ProjectOf(executableFolder, sourceProjectGuid, sourcePermission).MoveTo(JobOf(executableFolder, destinationProjectGuid, destinationPermission), newProjectName) != null;
		}

		public void ProjectCreateProjectEnd(string executableFolder, Guid projectGuid, string permission)
		{
			// Finishes a project begun by ProjectCreateProject, ProjectCreateFunctionProject or
			// ProjectCreateProjectHidden, at the path each of them returns.
			ProjectOf(executableFolder, projectGuid, permission).CreateProjectEnd();
		}

		public bool ProjectIsValid(string executableFolder, Guid projectGuid, string permission)
		{
			return ProjectOf(executableFolder, projectGuid, permission).IsValid;
		}

		public void ProjectIsValid(string executableFolder, Guid projectGuid, string permission, bool isValid)
		{
			// The last argument becomes the project's IsValid.
			ProjectOf(executableFolder, projectGuid, permission).IsValid = isValid;
		}

		public void JobProjectRename(string executableFolder, Guid projectGuid, string permission, string newProjectName)
		{
			// Works on a job or a project alike.
			NodeOf(executableFolder, projectGuid, permission).Rename(newProjectName);
		}

		public long JobProjectSize(string executableFolder, Guid projectGuid, string permission)
		{
			return NodeOf(executableFolder, projectGuid, permission).Size;
		}

		public void JobProjectParentJob(string executableFolder, Guid projectGuid, string permission, out string parentJobPath, out string name)
		{
			IPersistentDataJob parentJob = NodeOf(executableFolder, projectGuid, permission).ParentJob;
			parentJobPath = FullPathOf(parentJob);
			// A node without a parent job gives null for both the path and the name.
			name = parentJob == null ? null : parentJob.Name;
		}

		public void JobProjectDelete(string executableFolder, Guid projectGuid, string permission)
		{
			NodeOf(executableFolder, projectGuid, permission).Delete();
		}

		public string[] JobProjectAnnotations(string executableFolder, Guid projectGuid, string permission)
		{
			return NamesOf(NodeOf(executableFolder, projectGuid, permission).Annotations);
		}

		public bool JobProjectHasAnnotations(string executableFolder, Guid projectGuid, string permission)
		{
			return NodeOf(executableFolder, projectGuid, permission).HasAnnotations;
		}

		public void JobProjectInformation(string executableFolder, Guid projectGuid, string permission, out string projectName, out bool isHidden, out string templateName, out string[] annotations, out long creationTime, out long creationTimeUTC, out long lastWriteTime, out long lastWriteTimeUTC, out long projectSize, out bool isValid)
		{
			IPersistentDataNode node = NodeOf(executableFolder, projectGuid, permission);
			// The node may be a job or a project; templateName is null for a job.
			IPersistentDataProject project = node as IPersistentDataProject;
			projectName = node.Name;
			isHidden = node.IsHidden;
			templateName = project == null ? null : project.TemplateName;
			annotations = NamesOf(node.Annotations);
			creationTime = node.CreationTime.Ticks;
			creationTimeUTC = node.CreationTimeUtc.Ticks;
			lastWriteTime = node.LastWriteTime.Ticks;
			lastWriteTimeUTC = node.LastWriteTimeUtc.Ticks;
			projectSize = node.Size;
			// Validity is read through IPersistentDataJob when the node is no project.
			isValid = project == null ? ((IPersistentDataJob)node).IsValid : project.IsValid;
		}

		public void JobProjectUpdateInformation(string executableFolder, Guid projectGuid, string permission, out long projectTime, out long projectDate, out long lastWriteTime, out long lastWriteTimeUTC, out long creationTime, out bool isValid)
		{
			IPersistentDataNode node = NodeOf(executableFolder, projectGuid, permission);
			IPersistentDataProject project = node as IPersistentDataProject;
			// projectTime and lastWriteTime both carry the local last-write ticks, and projectDate
			// and creationTime both carry the local creation ticks.
			projectTime = node.LastWriteTime.Ticks;
			projectDate = node.CreationTime.Ticks;
			lastWriteTime = node.LastWriteTime.Ticks;
			lastWriteTimeUTC = node.LastWriteTimeUtc.Ticks;
			creationTime = node.CreationTime.Ticks;
			isValid = project == null ? ((IPersistentDataJob)node).IsValid : project.IsValid;
		}

		public bool JobProjectIsHidden(string executableFolder, Guid projectGuid, string permission)
		{
			return NodeOf(executableFolder, projectGuid, permission).IsHidden;
		}

		public string JobProjectBeginDiskAccess(string temporaryPath, Guid projectGuid, string dataPath, System.IO.FileAccess access)
		{
			// The first argument names the user and the third the node's path; pair it with
			// JobProjectEndDiskAccess on the same node.
			return NodeOf(temporaryPath, projectGuid, dataPath).BeginDiskAccess(access);
		}

		public void JobProjectEndDiskAccess(string temporaryPath, Guid projectGuid, string permission, bool copyChanges)
		{
			NodeOf(temporaryPath, projectGuid, permission).EndDiskAccess(copyChanges);
		}

		public bool JobProjectLock(string executableFolder, Guid projectGuid, string permission, PersistentDataLockType lockType, out Guid lockObject)
		{
			return AddLock(NodeOf(executableFolder, projectGuid, permission).Lock(lockType), out lockObject);
		}

		public void LockObjectFinalize(Guid lockObject)
		{
			// The client's lock object is gone: its lock is released (if still held) and forgotten.
			IPersistentDataLock dataLock;
			lock (locks)
			{
				// The Hashtable indexer gives null for an unknown key, so an unknown Guid or a
				// second finalize does nothing.
				dataLock = (IPersistentDataLock)locks[lockObject];
				locks.Remove(lockObject);
			}
			// Disposed outside the table's lock, so releasing one lock does not hold up other lock
			// calls.
			if (dataLock != null)
				dataLock.Dispose();
		}

		public void LockObjectUnlock(Guid lockObject)
		{
			IPersistentDataLock dataLock;
			lock (locks)
			{
				// The entry stays in the table after Unlock; only LockObjectFinalize removes it.
				dataLock = (IPersistentDataLock)locks[lockObject];
			}
			// Unlike LockObjectFinalize, an unknown Guid here is an error passed back to the
			// client.
			if (dataLock == null)
				throw new ArgumentException("PersistentDataServer: there is no lock " + lockObject.ToString("B"), "lockObject");
			dataLock.Unlock();
		}

		public void JobProjectCreationTime(string executableFolder, Guid projectGuid, string permission, long projectDate)
		{
			NodeOf(executableFolder, projectGuid, permission).CreationTime = new DateTime(projectDate);
		}

		public void JobProjectCreationTimeUTC(string executableFolder, Guid projectGuid, string permission, long lastProjectTimeUTC)
		{
			NodeOf(executableFolder, projectGuid, permission).CreationTimeUtc = new DateTime(lastProjectTimeUTC, DateTimeKind.Utc);
		}

		public void JobProjectLastWriteTime(string executableFolder, Guid projectGuid, string permission, long lastProjectTime)
		{
			NodeOf(executableFolder, projectGuid, permission).LastWriteTime = new DateTime(lastProjectTime);
		}

		public void JobProjectLastWriteTimeUTC(string executableFolder, Guid projectGuid, string permission, long lastProjectTimeUTC)
		{
			NodeOf(executableFolder, projectGuid, permission).LastWriteTimeUtc = new DateTime(lastProjectTimeUTC, DateTimeKind.Utc);
		}

		public long JobProjectAnnotationType(string executableFolder, Guid projectGuid, string permission, string name)
		{
			// The annotation's type goes out as its enum value widened to long.
			return (long)AnnotationOf(executableFolder, projectGuid, permission, name).Type;
		}

		public void JobProjectAnnotationRename(string executableFolder, Guid projectGuid, string permission, string name, string newName)
		{
			// The third argument is the node's path and the fourth the current annotation name.
			AnnotationOf(executableFolder, projectGuid, permission, name).Rename(newName);
		}

		public long JobProjectAnnotationSize(string executableFolder, Guid projectGuid, string permission, string name)
		{
			return AnnotationOf(executableFolder, projectGuid, permission, name).Size;
		}

		public void JobProjectAnnotationDelete(string executableFolder, Guid projectGuid, string permission, string name)
		{
			AnnotationOf(executableFolder, projectGuid, permission, name).Delete();
		}

		public void JobProjectAnnotationInformation(string executableFolder, Guid projectGuid, string permission, string name, out long creationTime, out long creationTimeUTC, out long lastWriteTime, out long lastWriteTimeUTC, out long annotationSize, out PersistentDataAnnotationType annotationType)
		{
			// Unlike the other overloads here, the type goes out as PersistentDataAnnotationType
			// itself.
			IPersistentDataAnnotation annotation = AnnotationOf(executableFolder, projectGuid, permission, name);
			creationTime = annotation.CreationTime.Ticks;
			creationTimeUTC = annotation.CreationTimeUtc.Ticks;
			lastWriteTime = annotation.LastWriteTime.Ticks;
			lastWriteTimeUTC = annotation.LastWriteTimeUtc.Ticks;
			annotationSize = annotation.Size;
			annotationType = annotation.Type;
		}

		public bool JobProjectAnnotationCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string sourceAnnotationName, string destinationPermission, Guid destinationProjectGuid, string destinationAnnotationName, string destinationFolder)
		{
			// The last argument names the user of the destination.
			return AnnotationOf(executableFolder, sourceProjectGuid, sourcePermission, sourceAnnotationName).CopyTo(NodeOf(destinationFolder, destinationProjectGuid, destinationPermission), destinationAnnotationName) != null;
		}

		public bool JobProjectAnnotationCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string sourceAnnotationName, string destinationPermission, Guid destinationProjectGuid, string destinationAnnotationName)
		{
			// Both ends are looked up under the first argument's user; a null answer from CopyTo
			// gives false.
			return AnnotationOf(executableFolder, sourceProjectGuid, sourcePermission, sourceAnnotationName).CopyTo(NodeOf(executableFolder, destinationProjectGuid, destinationPermission), destinationAnnotationName) != null;
		}

		public bool JobProjectAnnotationMoveTo(string executableFolder, Guid originalJobGuid, string originalAnnotationName, string originalPermission, string newPermission, Guid newJobGuid, string newAnnotationName, string newJobName)
		{
			// The same order as JobProjectAnnotationCopyTo: the source's path and name, the destination's path, device, name and user.
			return AnnotationOf(executableFolder, originalJobGuid, originalAnnotationName, originalPermission).MoveTo(NodeOf(newJobName, newJobGuid, newPermission), newAnnotationName) != null;
		}

		public void PreferencesSetTimeZoneIndex(string settingId, int value)
		{
			PreferencesOf(settingId).TimeZoneIndex = value;
		}

		public int PreferencesGetKeyboard(string settingId)
		{
			return PreferencesOf(settingId).Keyboard;
		}

		public void PreferencesSetKeyboard(string settingId, int value)
		{
			PreferencesOf(settingId).Keyboard = value;
		}

		public int PreferencesGetHeadphoneOutput(string settingId)
		{
			// The int crosses the wire; HeadphoneOutputType is cast to and from it.
			return (int)PreferencesOf(settingId).HeadphoneOutput;
		}

		public void PreferencesSetHeadphoneOutput(string settingId, int value)
		{
			PreferencesOf(settingId).HeadphoneOutput = (HeadphoneOutputType)value;
		}

		public int PreferencesGetHeadphoneAutomaticGainControl(string settingId)
		{
			return (int)PreferencesOf(settingId).HeadphoneAutomaticGainControl;
		}

		public void PreferencesSetHeadphoneAutomaticGainControl(string settingId, int value)
		{
			PreferencesOf(settingId).HeadphoneAutomaticGainControl = (AutomaticGainControlType)value;
		}

		public float PreferencesGetHeadphoneGainAnnotation(string settingId)
		{
			return PreferencesOf(settingId).HeadphoneGainAnnotation;
		}

		public void PreferencesSetHeadphoneGainAnnotation(string settingId, float value)
		{
			PreferencesOf(settingId).HeadphoneGainAnnotation = value;
		}

		public float PreferencesGetHeadphoneGainInput(string settingId)
		{
			return PreferencesOf(settingId).HeadphoneGainInput;
		}

		public void PreferencesSetHeadphoneGainInput(string settingId, float value)
		{
			PreferencesOf(settingId).HeadphoneGainInput = value;
		}

		public bool PreferencesCopyTo(string nonGuiFolder, string preferences)
		{
			// Copies the second argument's user's preferences to the user the first argument
			// names; true when CopyTo gives an object back.
			return PreferencesOf(preferences).CopyTo(UserOf(nonGuiFolder)) != null;
		}

		public string PreferencesBeginDiskAccess(string preferences, System.IO.FileAccess access)
		{
			// Pair with PreferencesEndDiskAccess for the same user.
			return PreferencesOf(preferences).BeginDiskAccess(access);
		}

		public void PreferencesEndDiskAccess(string preferences, bool copyChanges)
		{
			PreferencesOf(preferences).EndDiskAccess(copyChanges);
		}

		public string ProjectLastProjectPath(string settingId)
		{
			// A user with no last project gives null.
			return FullPathOf(UserOf(settingId).LastProject);
		}

		public Guid ProjectLastProjectDeviceGuid(string settingId)
		{
			IPersistentDataProject project = UserOf(settingId).LastProject;
			// Guid.Empty stands for no last project, since a Guid cannot be null.
			return project == null ? Guid.Empty : project.Device.Guid;
		}

		public string ProjectGetProject(string executableFolder, Guid currentDeviceGuid, string permission, string projectDirectoryPath)
		{
			// Unlike the lookups that throw, a name with no project in the job gives null through
			// FullPathOf.
			return FullPathOf(JobOf(executableFolder, currentDeviceGuid, permission).GetProject(projectDirectoryPath));
		}

		public string ProjectCreateProject(string executableFolder, Guid currentDeviceGuid, string permission, string functionProjectPath)
		{
			// The fourth argument goes to CreateProjectBegin; the returned full path is what
			// ProjectCreateProjectEnd needs.
			return JobOf(executableFolder, currentDeviceGuid, permission).CreateProjectBegin(functionProjectPath).FullPath;
		}

		public string ProjectCreateFunctionProject(string executableFolder, Guid currentDeviceGuid, string permission, string referencePath)
		{
			return JobOf(executableFolder, currentDeviceGuid, permission).CreateFunctionProjectBegin(referencePath).FullPath;
		}

		public string ProjectCreateProjectHidden(string executableFolder, Guid currentDeviceGuid, string permission, string projectDirectoryPath, bool hidden)
		{
			// As ProjectCreateProject, with the hidden flag passed on.
			return JobOf(executableFolder, currentDeviceGuid, permission).CreateProjectBegin(projectDirectoryPath, hidden).FullPath;
		}

		public string[] ProjectProjects(string folder, Guid currentDeviceGuid, string permission)
		{
			// Paths only; the ProjectProjects overload with out arrays also gives each project's
			// details.
			return FullPaths(JobOf(folder, currentDeviceGuid, permission).Projects);
		}

		public string ProjectTemplateTypeName(string projectPath, Guid currentDeviceGuid, string permission)
		{
			// The first argument names the user, the Guid the device and the third argument the
			// project's path, the same for every project template call below.
			return ProjectOf(projectPath, currentDeviceGuid, permission).TemplateTypeName;
		}

		public void ProjectTemplateTypeName(string currentProjectPath, Guid currentDeviceGuid, string permission, string name)
		{
			ProjectOf(currentProjectPath, currentDeviceGuid, permission).TemplateTypeName = name;
		}

		public string ProjectTemplateName(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			return ProjectOf(projectDirectoryPath, currentDeviceGuid, permission).TemplateName;
		}

		public void ProjectTemplateName(string currentProjectPath, Guid currentDeviceGuid, string permission, string name)
		{
			ProjectOf(currentProjectPath, currentDeviceGuid, permission).TemplateName = name;
		}

		public string ProjectTemplateType(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			return ProjectOf(projectDirectoryPath, currentDeviceGuid, permission).TemplateType;
		}

		public void ProjectTemplateType(string projectDirectoryPath, Guid currentDeviceGuid, string permission, string id)
		{
			ProjectOf(projectDirectoryPath, currentDeviceGuid, permission).TemplateType = id;
		}

		public string ProjectTemplateTypeVersion(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			return ProjectOf(projectDirectoryPath, currentDeviceGuid, permission).TemplateTypeVersion;
		}

		public void ProjectTemplateTypeVersion(string projectDirectoryPath, Guid currentDeviceGuid, string permission, string version)
		{
			ProjectOf(projectDirectoryPath, currentDeviceGuid, permission).TemplateTypeVersion = version;
		}

		public string ProjectTemplatePath(string currentProjectPath, Guid currentDeviceGuid, string permission)
		{
			return ProjectOf(currentProjectPath, currentDeviceGuid, permission).TemplatePath;
		}

		public void ProjectTemplatePath(string currentProjectPath, Guid currentDeviceGuid, string permission, string path)
		{
			ProjectOf(currentProjectPath, currentDeviceGuid, permission).TemplatePath = path;
		}

		public bool ProjectCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName, string destinationPath)
		{
			// The last argument names the user of the destination.
			return ProjectOf(executableFolder, sourceProjectGuid, sourcePermission).CopyTo(JobOf(destinationPath, destinationProjectGuid, destinationPermission), newProjectName) != null;
		}

		public float PreferencesGetHeadphoneCompressedGain(string settingId)
		{
			return PreferencesOf(settingId).HeadphoneCompressedGain;
		}

		public void PreferencesSetHeadphoneCompressedGain(string settingId, float value)
		{
			PreferencesOf(settingId).HeadphoneCompressedGain = value;
		}

		public int PreferencesGetModemEnable(string settingId)
		{
			return PreferencesOf(settingId).ModemEnable;
		}

		public void PreferencesSetModemEnable(string settingId, int value)
		{
			PreferencesOf(settingId).ModemEnable = value;
		}

		public string PreferencesGetModemInit(string settingId)
		{
			return PreferencesOf(settingId).ModemInit;
		}

		public void PreferencesSetModemInit(string settingId, string value)
		{
			PreferencesOf(settingId).ModemInit = value;
		}

		public int PreferencesGetNoOfDecimals(string settingId)
		{
			return PreferencesOf(settingId).NoOfDecimals;
		}

		public void PreferencesSetNoOfDecimals(string settingId, int value)
		{
			PreferencesOf(settingId).NoOfDecimals = value;
		}

		public int PreferencesGetPrinterUsed(string settingId)
		{
			return PreferencesOf(settingId).PrinterUsed;
		}

		public void PreferencesSetPrinterUsed(string settingId, int value)
		{
			PreferencesOf(settingId).PrinterUsed = value;
		}

		public float PreferencesGetPrintHeight(string settingId)
		{
			return PreferencesOf(settingId).PrintHeight;
		}

		public void PreferencesSetPrintHeight(string settingId, float value)
		{
			PreferencesOf(settingId).PrintHeight = value;
		}

		public float PreferencesGetPrintLeftMargin(string settingId)
		{
			return PreferencesOf(settingId).PrintLeftMargin;
		}

		public void PreferencesSetPrintLeftMargin(string settingId, float value)
		{
			PreferencesOf(settingId).PrintLeftMargin = value;
		}

		public float PreferencesGetPrintTopMargin(string settingId)
		{
			return PreferencesOf(settingId).PrintTopMargin;
		}

		public void PreferencesSetPrintTopMargin(string settingId, float value)
		{
			PreferencesOf(settingId).PrintTopMargin = value;
		}

		public float PreferencesGetPrintWidth(string settingId)
		{
			return PreferencesOf(settingId).PrintWidth;
		}

		public void PreferencesSetPrintWidth(string settingId, float value)
		{
			PreferencesOf(settingId).PrintWidth = value;
		}

		public int PreferencesGetColorScheme(string settingId)
		{
			return PreferencesOf(settingId).ColorScheme;
		}

		public void PreferencesSetColorScheme(string settingId, int value)
		{
			PreferencesOf(settingId).ColorScheme = value;
		}

		public string PreferencesGetUILanguage(string settingId)
		{
			return PreferencesOf(settingId).UILanguage;
		}

		public void PreferencesSetUILanguage(string settingId, string value)
		{
			PreferencesOf(settingId).UILanguage = value;
		}

		public int PreferencesGetBackLightOnIntensity(string settingId)
		{
			return PreferencesOf(settingId).BackLightOnIntensity;
		}

		public void PreferencesSetBackLightOnIntensity(string settingId, int value)
		{
			PreferencesOf(settingId).BackLightOnIntensity = value;
		}

		public int PreferencesGetIntensitiesKeysBackLight(string settingId, string name)
		{
			Intensity intensity;
			// Each intensity getter fetches the whole Intensity and returns one field; the two
			// getters make separate calls.
			PreferencesOf(settingId).GetIntensities(name, out intensity);
			return intensity.KeysBackLight;
		}

		public int PreferencesGetIntensitiesTrafficLight(string settingId, string name)
		{
			Intensity intensity;
			PreferencesOf(settingId).GetIntensities(name, out intensity);
			return intensity.TrafficLight;
		}

		public string PreferencesGetDecimalPoint(string settingId)
		{
			return PreferencesOf(settingId).DecimalPoint;
		}

		public void PreferencesSetDecimalPoint(string settingId, string value)
		{
			PreferencesOf(settingId).DecimalPoint = value;
		}

		public void PreferencesSetIntensities(string settingId, string name, int keysBackLight, int trafficLight)
		{
			Intensity intensity;
			// Intensity is filled field by field; C# requires every field of an unassigned struct
			// local to be set before it can be passed.
			intensity.KeysBackLight = keysBackLight;
			intensity.TrafficLight = trafficLight;
			PreferencesOf(settingId).SetIntensities(name, intensity);
		}

		public string PreferencesGetDateSeparator(string settingId)
		{
			return PreferencesOf(settingId).DateSeparator;
		}

		public void PreferencesSetDateSeparator(string settingId, string value)
		{
			PreferencesOf(settingId).DateSeparator = value;
		}

		public int PreferencesGetTimeZoneIndex(string settingId)
		{
			return PreferencesOf(settingId).TimeZoneIndex;
		}

		public string UserName(string name)
		{
			// Gives the stored name back, or an ArgumentException when no user has it.
			return UserOf(name).Name;
		}

		public long UserAvailableSpace(string name, Guid parent)
		{
			// Guid.Empty means the user's main device; any other Guid must name one of the user's
			// devices.
			return (parent == Guid.Empty ? UserOf(name).MainDevice : DeviceOf(name, parent)).AvailableSpace;
		}

		public long UserTotalSpace(string name, Guid parent)
		{
			return (parent == Guid.Empty ? UserOf(name).MainDevice : DeviceOf(name, parent)).TotalSpace;
		}

		public bool UserLock(string dataPath, PersistentDataLockType lockType, out Guid lockObject)
		{
			// The first argument names the user to lock; the granted lock is kept under the
			// returned Guid.
			return AddLock(UserOf(dataPath).Lock(lockType), out lockObject);
		}

		public bool UserDeviceLock(string dataPath, Guid deviceGuid, PersistentDataLockType lockType, out Guid lockObject)
		{
			return AddLock(DeviceOf(dataPath, deviceGuid).Lock(lockType), out lockObject);
		}

		public bool UserDeviceIsReadOnly(string executableFolder, Guid deviceGuid)
		{
			// The first argument names the user and the Guid the device.
			return DeviceOf(executableFolder, deviceGuid).IsReadOnly;
		}

		public bool UserDeviceIsValid(string executableFolder, Guid deviceGuid)
		{
			return DeviceOf(executableFolder, deviceGuid).IsValid;
		}

		public string JobCreateJob(string executableFolder, Guid deviceGuid, string jobName, string devicePath)
		{
			// Creates the job named by the third argument inside the job at the fourth argument's
			// path, and returns the new job's full path.
			return JobOf(executableFolder, deviceGuid, devicePath).CreateJob(jobName).FullPath;
		}

		public string[] JobJobs(string executableFolder, Guid deviceGuid, string devicePath)
		{
			// Paths only; the JobJobs overload with out arrays also gives each job's details.
			return FullPaths(JobOf(executableFolder, deviceGuid, devicePath).Jobs);
		}

		public string JobGetJob(string executableFolder, Guid deviceGuid, string originalJobPath, string originalRelativeDevicePath)
		{
			// The job of that name in the job at the path; null when there is none.
			return FullPathOf(JobOf(executableFolder, deviceGuid, originalRelativeDevicePath).GetJob(originalJobPath));
		}

		public bool JobCopyTo(string executableFolder, Guid originalDeviceGuid, string originalJobPath, string originalRelativeDevicePath, Guid newDeviceGuid, string newJobName, string newRelativeDevicePath)
		{
			// The source is the job named by the third argument inside the job at the fourth; the
			// destination is the job at the last path on the second device, and the copy gets
			// newJobName.
			return JobOf(executableFolder, originalDeviceGuid, originalRelativeDevicePath, originalJobPath).CopyTo(JobOf(executableFolder, newDeviceGuid, newRelativeDevicePath), newJobName) != null;
		}

		public bool JobCopyTo(string executableFolder, Guid originalDeviceGuid, string originalJobName, string originalRelativeDevicePath, Guid newDeviceGuid, string newRelativeDevicePath)
		{
			// Like the overload above, but the copy gets no new name.
			return JobOf(executableFolder, originalDeviceGuid, originalRelativeDevicePath, originalJobName).CopyTo(JobOf(executableFolder, newDeviceGuid, newRelativeDevicePath)) != null;
		}

		public bool JobMoveTo(string executableFolder, Guid originalDeviceGuid, string originalJobPath, string originalRelativeDevicePath, Guid newDeviceGuid, string newJobName, string newRelativeDevicePath)
		{
			// Same argument order as JobCopyTo; a null answer from MoveTo gives false.
			return JobOf(executableFolder, originalDeviceGuid, originalRelativeDevicePath, originalJobPath).MoveTo(JobOf(executableFolder, newDeviceGuid, newRelativeDevicePath), newJobName) != null;
		}

		public bool JobMoveTo(string executableFolder, Guid originalDeviceGuid, string originalJobName, string originalRelativeDevicePath, Guid newDeviceGuid, string newRelativeDevicePath)
		{
			return JobOf(executableFolder, originalDeviceGuid, originalRelativeDevicePath, originalJobName).MoveTo(JobOf(executableFolder, newDeviceGuid, newRelativeDevicePath)) != null;
		}

		public bool JobIsValid(string executableFolder, Guid deviceGuid, string jobPath)
		{
			return JobOf(executableFolder, deviceGuid, jobPath).IsValid;
		}

		public void JobIsValid(string executableFolder, Guid deviceGuid, string jobPath, bool silent)
		{
			// The last argument becomes the job's IsValid.
			JobOf(executableFolder, deviceGuid, jobPath).IsValid = silent;
		}

		public string JobCreateJobBegin(string executableFolder, Guid deviceGuid, string jobName, string devicePath)
		{
			// Both flags are passed as false; the returned full path is what JobCreateJobEnd
			// needs.
			return JobOf(executableFolder, deviceGuid, devicePath).CreateJobBegin(jobName, false, false).FullPath;
		}

		public void JobCreateJobEnd(string executableFolder, Guid deviceGuid, string devicePath)
		{
			// The path must name the job JobCreateJobBegin made.
			JobOf(executableFolder, deviceGuid, devicePath).CreateJobEnd();
		}

		public int PreferencesGetTurnOffAfter(string settingId)
		{
			return PreferencesOf(settingId).TurnOffAfter;
		}

		public void PreferencesSetTurnOffAfter(string settingId, int value)
		{
			PreferencesOf(settingId).TurnOffAfter = value;
		}

		public int PreferencesGetBackLightDim(string settingId)
		{
			return PreferencesOf(settingId).BackLightDim;
		}

		public void PreferencesSetBackLightDim(string settingId, int value)
		{
			PreferencesOf(settingId).BackLightDim = value;
		}

		public int PreferencesGetBackLightDimPeriod(string settingId)
		{
			return PreferencesOf(settingId).BackLightDimPeriod;
		}

		public void PreferencesSetBackLightDimPeriod(string settingId, int value)
		{
			PreferencesOf(settingId).BackLightDimPeriod = value;
		}

		public string PreferencesGetDateTimeFormat(string settingId)
		{
			return PreferencesOf(settingId).DateTimeFormat;
		}

		public void PreferencesSetDateTimeFormat(string settingId, string value)
		{
			PreferencesOf(settingId).DateTimeFormat = value;
		}

		public string PreferencesGetProjectPrefix(string settingId)
		{
			return PreferencesOf(settingId).ProjectPrefix;
		}

		public void PreferencesSetProjectPrefix(string settingId, string value)
		{
			PreferencesOf(settingId).ProjectPrefix = value;
		}

		public string PreferencesGetProjectPrefixFromDate(string settingId)
		{
			return PreferencesOf(settingId).ProjectPrefixFromDate;
		}

		public void PreferencesSetProjectPrefixFromDate(string settingId, string value)
		{
			PreferencesOf(settingId).ProjectPrefixFromDate = value;
		}

		public ProjectPrefixSelectorType PreferencesGetProjectPrefixSelector(string settingId)
		{
			return PreferencesOf(settingId).ProjectPrefixSelector;
		}

		public void PreferencesSetProjectPrefixSelector(string settingId, ProjectPrefixSelectorType value)
		{
			PreferencesOf(settingId).ProjectPrefixSelector = value;
		}

		public int PersistentDataRemoteVersion()
		{
			// Only the major number of the persistent data's Version; GetPersistentDataVersion
			// gives the whole version as a string.
			return persistentData.Version.Major;
		}

		public string GetPersistentDataVersion()
		{
			return persistentData.Version.ToString();
		}

		public string GetUser(string executableFolder)
		{
			// Unlike UserOf, an unknown name gives null here instead of an exception.
			IPersistentDataUser user = persistentData.GetUser(executableFolder);
			return user == null ? null : user.FullPath;
		}

		public bool IsValidName(string user)
		{
			return persistentData.IsValidName(user);
		}

		public string CreateUser(string user)
		{
			// Creates the user in one call; CreateUserBegin and CreateUserEnd split the same work
			// in two.
			return persistentData.CreateUser(user).FullPath;
		}

		public string CreateUserBegin(string user)
		{
			return persistentData.CreateUserBegin(user).FullPath;
		}

		public void CreateUserEnd(string user)
		{
			// The name must be that of a user begun by CreateUserBegin.
			UserOf(user).CreateUserEnd();
		}

		public string[] Users()
		{
			// Names in the order of the Users collection.
			string[] names = new string[persistentData.Users.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = persistentData.Users[i].Name;
			return names;
		}

		public void UserDeleteUser(string user)
		{
			UserOf(user).Delete();
		}

		public void UserRename(string user, string name)
		{
			UserOf(user).Rename(name);
		}

		public void UserSetPassword(string user, string password)
		{
			UserOf(user).Password = password;
		}

		public string UserGetPassword(string user)
		{
			// The password passes straight through as a string.
			return UserOf(user).Password;
		}

		public string UserGetTemplateFromPath(string user, string path)
		{
			return FullPathOf(UserOf(user).GetTemplateFromPath(path));
		}

		public string UserLastTemplateFolder(string user)
		{
			return FullPathOf(UserOf(user).LastTemplateFolder);
		}

		public string UserTopTemplateFolder(string user)
		{
			// The full path is read directly, with no null check.
			return UserOf(user).TopTemplateFolder.FullPath;
		}

		public string UserCreateTemplateFolderFromPath(string user, string path)
		{
			// A null answer from CreateTemplateFolderFromPath gives null.
			return FullPathOf(UserOf(user).CreateTemplateFolderFromPath(path));
		}

		public string UserGetTemplateFolderFromPath(string user, string path)
		{
			return FullPathOf(UserOf(user).GetTemplateFolderFromPath(path));
		}

		public bool UserTemplateFolderHasAnnotations(string user, string path)
		{
			return TemplateFolderOf(user, path).HasAnnotations;
		}

		public string[] UserTemplateFolderCollection(string user, string path)
		{
			// Only the folders directly in the folder; its templates come from TemplateCollection.
			return FullPaths(TemplateFolderOf(user, path).TemplateFolders);
		}

		public string[] UserDevices(string user)
		{
			IPersistentDataDeviceCollection devices = UserOf(user).Devices;
			// Device names, not Guids; UserDeviceGuid turns a name back into the Guid the other
			// calls need.
			string[] names = new string[devices.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = devices[i].Name;
			return names;
		}

		public Guid UserDeviceGuid(string user, string name)
		{
			IPersistentDataDevice device = UserOf(user).GetDeviceByName(name);
			// Guid.Empty when the user has no device of that name.
			return device == null ? Guid.Empty : device.Guid;
		}

		public string UserDeviceName(string user, Guid guid)
		{
			return DeviceOf(user, guid).Name;
		}

		public bool UserIsMainDevice(string user, Guid guid)
		{
			return DeviceOf(user, guid).IsMainDevice;
		}

		public void UserSetDeviceName(string user, Guid guid, string name)
		{
			// The rename goes through the device's Name setter.
			DeviceOf(user, guid).Name = name;
		}

		public Guid UserMainDevice(string user)
		{
			return UserOf(user).MainDevice.Guid;
		}

		/// <summary>
		/// The user of that name (a user is named by its name, its FullPath); a name of no user is
		/// passed back to the client as an ArgumentException.
		/// </summary>
		private IPersistentDataUser UserOf(string name)
		{
			// Every user-based call passes through here, so an unknown name always fails before
			// any change is made.
			IPersistentDataUser user = persistentData.GetUser(name);
			if (user == null)
				throw new ArgumentException("PersistentDataServer: there is no user '" + name + "'", "name");
			return user;
		}

		/// <summary>
		/// The preferences of the user that the setting id names.
		/// </summary>
		private IPersistentDataPreferences PreferencesOf(string settingId)
		{
			// The setting id is a user name; there is one preferences object per user.
			return UserOf(settingId).Preferences;
		}

		private IPersistentDataDevice DeviceOf(string user, Guid guid)
		{
			// The message shows the Guid in braces ("B" format).
			IPersistentDataDevice device = UserOf(user).GetDevice(guid);
			if (device == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no device " + guid.ToString("B"), "guid");
			return device;
		}

		private IPersistentDataTemplateFolder TemplateFolderOf(string user, string path)
		{
			// A path that names a template, not a folder, gives null and so an ArgumentException.
			IPersistentDataTemplateFolder folder = UserOf(user).GetTemplateFolderFromPath(path);
			if (folder == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no template folder '" + path + "'", "path");
			return folder;
		}

		/// <summary>
		/// Keeps a granted lock under a new Guid, the lock object by which the client unlocks it; a
		/// refused lock (null) gives false and the empty Guid.
		/// </summary>
		private bool AddLock(IPersistentDataLock dataLock, out Guid lockObject)
		{
			// A granted lock gets a fresh Guid, for example one the client will later hand to
			// LockObjectUnlock; a refused lock gives Guid.Empty and nothing is stored.
			lockObject = dataLock == null ? Guid.Empty : Guid.NewGuid();
			if (dataLock != null)
			{
				lock (locks)
				{
					// Guid keys compare by value, so the client's copy of the Guid finds the same
					// entry.
					locks[lockObject] = dataLock;
				}
			}
			return dataLock != null;
		}

		public void Dispose()
		{
			// Unsubscribed first, while model still holds the persistent data; after this no more
			// changes are queued.
			model.PersistentData.Changed -= persistentData_Changed;
			model = null;
			serverConnectionHandler = null;
			connection = null;
		}

		private IModel model;
		private ServerConnectionHandler serverConnectionHandler;
		private Connection connection;
		/// <summary>
		/// Maps each lock Guid handed to the client to its IPersistentDataLock; every access locks
		/// on the table itself.
		/// </summary>
		private readonly System.Collections.Hashtable locks = new System.Collections.Hashtable();
	}
}
