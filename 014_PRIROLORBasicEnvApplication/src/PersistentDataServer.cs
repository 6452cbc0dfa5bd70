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
	/// the licences and resources from its resource management, argument for argument. A name that
	/// names nothing is passed back to the client as an ArgumentException. The other operations are not
	/// served and throw NotSupportedException, which the remote channel passes back to the client.
	/// </summary>
	public class PersistentDataServer : IPersistentDataFacade, IDisposable
	{
		public PersistentDataServer(IModel model, ServerConnectionHandler serverConnectionHandler, Connection connection)
		{
			this.model = model;
			this.serverConnectionHandler = serverConnectionHandler;
			this.connection = connection;
		}

		private IPersistentData persistentData
		{
			get { return model.PersistentData; }
		}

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

		public string MainTopDirectoryPath
		{
			get { return persistentData.MainTopDirectoryPath; }
		}

		public string LocationID
		{
			get { return persistentData.LocationID; }
			set { persistentData.LocationID = value; }
		}

		public void SetAccelerometerCalibratorLevel(int transducerLevel)
		{
			persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer).ReferenceLevel = transducerLevel;
		}

		public string[] ProjectProjects(string executableFolder, Guid currentDeviceGuid, string permission, out bool[] includeSubProjects, out bool[] includeSnapShots, out string[] projectNames, out long[] projectDates, out long[] projectTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] projectSizes, out bool[] isValidProjects)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectProjects is not served");
		}

		public string[] JobJobs(string executableFolder, Guid currentDeviceGuid, string permission, out bool[] includeReports, out bool[] includeAnnotations, out long[] jobDates, out long[] jobTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] jobSizes, out bool[] isValidJobs)
		{
			throw new NotSupportedException("PersistentDataServer.JobJobs is not served");
		}

		public string[] JobProjectAnnotations(string executableFolder, Guid currentDeviceGuid, string permission, out long[] annotationDates, out long[] annotationTimes, out long[] lastWriteTimeUTC, out long[] creationTimeUTC, out long[] annotationSizes, out int[] annotationTypes)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotations is not served");
		}

		public int PreferencesGetVelocityUnit(string unitId)
		{
			return (int)PreferencesOf(unitId).VelocityUnit;
		}

		public void PreferencesSetVelocityUnit(string unitId, int unit)
		{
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

		public int TemplateInstrumentType(string templatePath, string applicationName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateInstrumentType is not served");
		}

		public string TemplateEnvVersion(string templatePath, string applicationName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateEnvVersion is not served");
		}

		public string TemplateApplicationDescription(string templatePath, string applicationName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateApplicationDescription is not served");
		}

		public string TemplateTitle(string templatePath, string applicationName, string defaultTitle)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateTitle is not served");
		}

		public string PreferencesGetUpgradeServer(string settingId)
		{
			return PreferencesOf(settingId).UpgradeServer;
		}

		public void PreferencesSetUpgradeServer(string settingId, string value)
		{
			PreferencesOf(settingId).UpgradeServer = value;
		}

		public bool PersistentDataEvent(out string[] externalDataShare, out string[] userName, out string[] fileName, out string[] path, out long[] creationTimeUTC, out long[] lastWriteTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.PersistentDataEvent is not served");
		}

		public int LicenseManagementCount()
		{
			return persistentData.ResourceManagement.Count;
		}

		public bool LicenseManagementInstallLicense(string licenseString)
		{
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
			ResourceManagementIndex(index, out description, out resourceType, out refFileName, out resourceExpirationDate, out valid, out flags, out requirement);
		}

		public void ResourceManagementIndex(int index, out string description, out int resourceType, out string refFileName, out long resourceExpirationDate, out bool valid, out int flags, out string alternativeRefFileName)
		{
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
			return (int)persistentData.ResourceManagement.ErrorCode;
		}

		public void ResourceManagementCleanUp()
		{
			persistentData.ResourceManagement.CleanUp();
		}

		public int ResourceManagementResourceState(string refFileName, int state)
		{
			return (int)persistentData.ResourceManagement.ResourceState(refFileName, state);
		}

		public string ServiceCode()
		{
			return persistentData.SystemInfo.ServiceCode;
		}

		public void HardwareVersion(out int hardwareId, out int build)
		{
			PRIROLOR.BasicEnv.Hardware.HardwareVersion version = persistentData.SystemInfo.HardwareVersion;
			hardwareId = version.MajorVersion;
			build = version.MinorVersion;
		}

		public void WindowsBuildVersion(out int major, out int minor, out int build)
		{
			Version version = Environment.OSVersion.Version;
			major = version.Major;
			minor = version.Minor;
			build = version.Build;
		}

		public string CreateMicrophone(int ID)
		{
			throw new NotSupportedException("PersistentDataServer.CreateMicrophone is not served");
		}

		public string CreateAccelerometer(int ID)
		{
			throw new NotSupportedException("PersistentDataServer.CreateAccelerometer is not served");
		}

		public string CreateDirect()
		{
			throw new NotSupportedException("PersistentDataServer.CreateDirect is not served");
		}

		public void DeleteTransducer(string transducerFolder, bool deleteCalibrator)
		{
			throw new NotSupportedException("PersistentDataServer.DeleteTransducer is not served");
		}

		public void SelectMicrophoneCalibrator(string path)
		{
			throw new NotSupportedException("PersistentDataServer.SelectMicrophoneCalibrator is not served");
		}

		public void SelectAccelerometerCalibrator(string path)
		{
			throw new NotSupportedException("PersistentDataServer.SelectAccelerometerCalibrator is not served");
		}

		public void SetMicrophoneCalibratorLevel(int transducerLevel)
		{
			persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone).ReferenceLevel = transducerLevel;
		}

		public bool JobProjectAnnotationMoveTo(string executableFolder, Guid originalJobGuid, string originalAnnotationName, string newJobName, string newAnnotationName, Guid performedOnDevice, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationMoveTo is not served");
		}

		public bool JobProjectAnnotationLock(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, PersistentDataLockType lockType, out Guid newLockObject)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationLock is not served");
		}

		public void JobProjectAnnotationCreationTimeUTC(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long creationTime)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationCreationTimeUTC is not served");
		}

		public void JobProjectAnnotationCreationTime(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long creationTime)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationCreationTime is not served");
		}

		public void JobProjectAnnotationLastWriteTimeUTC(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long lastWriteTime)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationLastWriteTimeUTC is not served");
		}

		public void JobProjectAnnotationLastWriteTime(string executableFolder, Guid lockObject, string annotationDirectoryPath, string name, long lastWriteTime)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationLastWriteTime is not served");
		}

		public string TemplatePath(string templatePath, string name)
		{
			throw new NotSupportedException("PersistentDataServer.TemplatePath is not served");
		}

		public string TemplateParentTemplateFolder(string templatePath, string folderName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateParentTemplateFolder is not served");
		}

		public void TemplateRename(string templatePath, string newTemplateName, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateRename is not served");
		}

		public void TemplateDelete(string templatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateDelete is not served");
		}

		public bool TemplateHasAnnotation(string templatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateHasAnnotation is not served");
		}

		public string[] TemplateCollection(string templatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCollection is not served");
		}

		public void TemplateInformation(string templatePath, string permission, out long creationTime, out long lastWriteTime, out long creationTimeUTC, out long lastWriteTimeUTC, out long size)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateInformation is not served");
		}

		public string TemplateCreateTemplateBegin(string executableFolder, string parentFolder, string newTemplateName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCreateTemplateBegin is not served");
		}

		public void TemplateCreateTemplateEnd(string executableFolder, string newTemplatePath)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCreateTemplateEnd is not served");
		}

		public string TemplateTemplateType(string templatePath, string applicationName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateTemplateType is not served");
		}

		public void TemplateTemplateType(string templatePath, string applicationName, string id)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateTemplateType is not served");
		}

		public bool TemplateLock(string dataPath, string name, PersistentDataLockType lockType, out Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateLock is not served");
		}

		public string TemplateBeginDiskAccess(string temporaryPath, string dataPath, System.IO.FileAccess access)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateBeginDiskAccess is not served");
		}

		public void TemplateEndDiskAccess(string temporaryPath, string dataPath, bool copyChanges)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateEndDiskAccess is not served");
		}

		public bool TemplateCopyTo(string destinationExecutableFolder, string destinationTemplateFolder, string sourceTemplatePath, string subtemplates, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCopyTo is not served");
		}

		public bool TemplateCopyTo(string destinationTemplatePath, string sourceExecutableFolder, string sourceTemplatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCopyTo is not served");
		}

		public bool TemplateMoveTo(string destinationExecutableFolder, string destinationTemplateFolder, string sourceTemplatePath, string permission, string newTemplateName)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateMoveTo is not served");
		}

		public bool TemplateMoveTo(string destinationTemplatePath, string sourceExecutableFolder, string sourceTemplatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateMoveTo is not served");
		}

		public string TemplateTemplateTypeName(string templatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateTemplateTypeName is not served");
		}

		public void TemplateTemplateTypeName(string templatePath, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateTemplateTypeName is not served");
		}

		public bool TemplateIsValid(string templatePath, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateIsValid is not served");
		}

		public void TemplateIsValid(string templatePath, string permission, bool isValid)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateIsValid is not served");
		}

		public void TemplateCreationTimeUTC(string templatePath, string permission, long creationTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCreationTimeUTC is not served");
		}

		public void TemplateCreationTime(string templatePath, string permission, long creationTime)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateCreationTime is not served");
		}

		public void TemplateLastWriteTimeUTC(string templatePath, string permission, long lastWriteTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateLastWriteTimeUTC is not served");
		}

		public void TemplateLastWriteTime(string templatePath, string permission, long lastWriteTime)
		{
			throw new NotSupportedException("PersistentDataServer.TemplateLastWriteTime is not served");
		}

		public bool ProjectCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCopyTo is not served");
		}

		public bool ProjectMoveTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName, string destinationPath)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectMoveTo is not served");
		}

		public bool ProjectMoveTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectMoveTo is not served");
		}

		public void ProjectCreateProjectEnd(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCreateProjectEnd is not served");
		}

		public bool ProjectIsValid(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectIsValid is not served");
		}

		public void ProjectIsValid(string executableFolder, Guid projectGuid, string permission, bool isValid)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectIsValid is not served");
		}

		public void JobProjectRename(string executableFolder, Guid projectGuid, string permission, string newProjectName)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectRename is not served");
		}

		public long JobProjectSize(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectSize is not served");
		}

		public void JobProjectParentJob(string executableFolder, Guid projectGuid, string permission, out string parentJobPath, out string name)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectParentJob is not served");
		}

		public void JobProjectDelete(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectDelete is not served");
		}

		public string[] JobProjectAnnotations(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotations is not served");
		}

		public bool JobProjectHasAnnotations(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectHasAnnotations is not served");
		}

		public void JobProjectInformation(string executableFolder, Guid projectGuid, string permission, out string projectName, out bool isHidden, out string templateName, out string[] annotations, out long creationTime, out long creationTimeUTC, out long lastWriteTime, out long lastWriteTimeUTC, out long projectSize, out bool isValid)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectInformation is not served");
		}

		public void JobProjectUpdateInformation(string executableFolder, Guid projectGuid, string permission, out long projectTime, out long projectDate, out long lastWriteTime, out long lastWriteTimeUTC, out long creationTime, out bool isValid)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectUpdateInformation is not served");
		}

		public bool JobProjectIsHidden(string executableFolder, Guid projectGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectIsHidden is not served");
		}

		public string JobProjectBeginDiskAccess(string temporaryPath, Guid projectGuid, string dataPath, System.IO.FileAccess access)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectBeginDiskAccess is not served");
		}

		public void JobProjectEndDiskAccess(string temporaryPath, Guid projectGuid, string permission, bool copyChanges)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectEndDiskAccess is not served");
		}

		public bool JobProjectLock(string executableFolder, Guid projectGuid, string permission, PersistentDataLockType lockType, out Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectLock is not served");
		}

		public void LockObjectFinalize(Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.LockObjectFinalize is not served");
		}

		public void LockObjectUnlock(Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.LockObjectUnlock is not served");
		}

		public void JobProjectCreationTime(string executableFolder, Guid projectGuid, string permission, long projectDate)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectCreationTime is not served");
		}

		public void JobProjectCreationTimeUTC(string executableFolder, Guid projectGuid, string permission, long lastProjectTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectCreationTimeUTC is not served");
		}

		public void JobProjectLastWriteTime(string executableFolder, Guid projectGuid, string permission, long lastProjectTime)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectLastWriteTime is not served");
		}

		public void JobProjectLastWriteTimeUTC(string executableFolder, Guid projectGuid, string permission, long lastProjectTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectLastWriteTimeUTC is not served");
		}

		public long JobProjectAnnotationType(string executableFolder, Guid projectGuid, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationType is not served");
		}

		public void JobProjectAnnotationRename(string executableFolder, Guid projectGuid, string permission, string name, string newName)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationRename is not served");
		}

		public long JobProjectAnnotationSize(string executableFolder, Guid projectGuid, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationSize is not served");
		}

		public void JobProjectAnnotationDelete(string executableFolder, Guid projectGuid, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationDelete is not served");
		}

		public void JobProjectAnnotationInformation(string executableFolder, Guid projectGuid, string permission, string name, out long creationTime, out long creationTimeUTC, out long lastWriteTime, out long lastWriteTimeUTC, out long annotationSize, out PersistentDataAnnotationType annotationType)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationInformation is not served");
		}

		public bool JobProjectAnnotationCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string sourceAnnotationName, string destinationPermission, Guid destinationProjectGuid, string destinationAnnotationName, string destinationFolder)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationCopyTo is not served");
		}

		public bool JobProjectAnnotationCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string sourceAnnotationName, string destinationPermission, Guid destinationProjectGuid, string destinationAnnotationName)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationCopyTo is not served");
		}

		public bool JobProjectAnnotationMoveTo(string executableFolder, Guid originalJobGuid, string originalAnnotationName, string originalPermission, string newPermission, Guid newJobGuid, string newAnnotationName, string newJobName)
		{
			throw new NotSupportedException("PersistentDataServer.JobProjectAnnotationMoveTo is not served");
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
			return PreferencesOf(preferences).CopyTo(UserOf(nonGuiFolder)) != null;
		}

		public string PreferencesBeginDiskAccess(string preferences, System.IO.FileAccess access)
		{
			return PreferencesOf(preferences).BeginDiskAccess(access);
		}

		public void PreferencesEndDiskAccess(string preferences, bool copyChanges)
		{
			PreferencesOf(preferences).EndDiskAccess(copyChanges);
		}

		public string ProjectLastProjectPath(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectLastProjectPath is not served");
		}

		public Guid ProjectLastProjectDeviceGuid(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectLastProjectDeviceGuid is not served");
		}

		public string ProjectGetProject(string executableFolder, Guid currentDeviceGuid, string permission, string projectDirectoryPath)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectGetProject is not served");
		}

		public string ProjectCreateProject(string executableFolder, Guid currentDeviceGuid, string permission, string functionProjectPath)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCreateProject is not served");
		}

		public string ProjectCreateFunctionProject(string executableFolder, Guid currentDeviceGuid, string permission, string referencePath)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCreateFunctionProject is not served");
		}

		public string ProjectCreateProjectHidden(string executableFolder, Guid currentDeviceGuid, string permission, string projectDirectoryPath, bool hidden)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCreateProjectHidden is not served");
		}

		public string[] ProjectProjects(string folder, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectProjects is not served");
		}

		public string ProjectTemplateTypeName(string projectPath, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateTypeName is not served");
		}

		public void ProjectTemplateTypeName(string currentProjectPath, Guid currentDeviceGuid, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateTypeName is not served");
		}

		public string ProjectTemplateName(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateName is not served");
		}

		public void ProjectTemplateName(string currentProjectPath, Guid currentDeviceGuid, string permission, string name)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateName is not served");
		}

		public string ProjectTemplateType(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateType is not served");
		}

		public void ProjectTemplateType(string projectDirectoryPath, Guid currentDeviceGuid, string permission, string id)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateType is not served");
		}

		public string ProjectTemplateTypeVersion(string projectDirectoryPath, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateTypeVersion is not served");
		}

		public void ProjectTemplateTypeVersion(string projectDirectoryPath, Guid currentDeviceGuid, string permission, string version)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplateTypeVersion is not served");
		}

		public string ProjectTemplatePath(string currentProjectPath, Guid currentDeviceGuid, string permission)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplatePath is not served");
		}

		public void ProjectTemplatePath(string currentProjectPath, Guid currentDeviceGuid, string permission, string path)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectTemplatePath is not served");
		}

		public bool ProjectCopyTo(string executableFolder, Guid sourceProjectGuid, string sourcePermission, string destinationPermission, Guid destinationProjectGuid, string newProjectName, string destinationPath)
		{
			throw new NotSupportedException("PersistentDataServer.ProjectCopyTo is not served");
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
			return UserOf(name).Name;
		}

		public long UserAvailableSpace(string name, Guid parent)
		{
			return (parent == Guid.Empty ? UserOf(name).MainDevice : DeviceOf(name, parent)).AvailableSpace;
		}

		public long UserTotalSpace(string name, Guid parent)
		{
			return (parent == Guid.Empty ? UserOf(name).MainDevice : DeviceOf(name, parent)).TotalSpace;
		}

		public bool UserLock(string dataPath, PersistentDataLockType lockType, out Guid lockObject)
		{
			return AddLock(UserOf(dataPath).Lock(lockType), out lockObject);
		}

		public bool UserDeviceLock(string dataPath, Guid deviceGuid, PersistentDataLockType lockType, out Guid lockObject)
		{
			return AddLock(DeviceOf(dataPath, deviceGuid).Lock(lockType), out lockObject);
		}

		public bool UserDeviceIsReadOnly(string executableFolder, Guid deviceGuid)
		{
			return DeviceOf(executableFolder, deviceGuid).IsReadOnly;
		}

		public bool UserDeviceIsValid(string executableFolder, Guid deviceGuid)
		{
			return DeviceOf(executableFolder, deviceGuid).IsValid;
		}

		public string JobCreateJob(string executableFolder, Guid deviceGuid, string jobName, string devicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobCreateJob is not served");
		}

		public string[] JobJobs(string executableFolder, Guid deviceGuid, string devicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobJobs is not served");
		}

		public string JobGetJob(string executableFolder, Guid deviceGuid, string originalJobPath, string originalRelativeDevicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobGetJob is not served");
		}

		public bool JobCopyTo(string executableFolder, Guid originalDeviceGuid, string originalJobPath, string originalRelativeDevicePath, Guid newDeviceGuid, string newJobName, string newRelativeDevicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobCopyTo is not served");
		}

		public bool JobCopyTo(string executableFolder, Guid originalDeviceGuid, string originalJobName, string originalRelativeDevicePath, Guid newDeviceGuid, string newRelativeDevicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobCopyTo is not served");
		}

		public bool JobMoveTo(string executableFolder, Guid originalDeviceGuid, string originalJobPath, string originalRelativeDevicePath, Guid newDeviceGuid, string newJobName, string newRelativeDevicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobMoveTo is not served");
		}

		public bool JobMoveTo(string executableFolder, Guid originalDeviceGuid, string originalJobName, string originalRelativeDevicePath, Guid newDeviceGuid, string newRelativeDevicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobMoveTo is not served");
		}

		public bool JobIsValid(string executableFolder, Guid deviceGuid, string jobPath)
		{
			throw new NotSupportedException("PersistentDataServer.JobIsValid is not served");
		}

		public void JobIsValid(string executableFolder, Guid deviceGuid, string jobPath, bool silent)
		{
			throw new NotSupportedException("PersistentDataServer.JobIsValid is not served");
		}

		public string JobCreateJobBegin(string executableFolder, Guid deviceGuid, string jobName, string devicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobCreateJobBegin is not served");
		}

		public void JobCreateJobEnd(string executableFolder, Guid deviceGuid, string devicePath)
		{
			throw new NotSupportedException("PersistentDataServer.JobCreateJobEnd is not served");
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
			throw new NotSupportedException("PersistentDataServer.PersistentDataRemoteVersion is not served");
		}

		public string GetPersistentDataVersion()
		{
			return persistentData.Version.ToString();
		}

		public string GetUser(string executableFolder)
		{
			IPersistentDataUser user = persistentData.GetUser(executableFolder);
			return user == null ? null : user.FullPath;
		}

		public bool IsValidName(string user)
		{
			return persistentData.IsValidName(user);
		}

		public string CreateUser(string user)
		{
			throw new NotSupportedException("PersistentDataServer.CreateUser is not served");
		}

		public string CreateUserBegin(string user)
		{
			throw new NotSupportedException("PersistentDataServer.CreateUserBegin is not served");
		}

		public void CreateUserEnd(string user)
		{
			throw new NotSupportedException("PersistentDataServer.CreateUserEnd is not served");
		}

		public string[] Users()
		{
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
			return UserOf(user).TopTemplateFolder.FullPath;
		}

		public string UserCreateTemplateFolderFromPath(string user, string path)
		{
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
			IPersistentDataTemplateFolderCollection folders = TemplateFolderOf(user, path).TemplateFolders;
			string[] paths = new string[folders.Count];
			for (int i = 0; i < paths.Length; i++)
				paths[i] = folders[i].FullPath;
			return paths;
		}

		public string[] UserDevices(string user)
		{
			IPersistentDataDeviceCollection devices = UserOf(user).Devices;
			string[] names = new string[devices.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = devices[i].Name;
			return names;
		}

		public Guid UserDeviceGuid(string user, string name)
		{
			IPersistentDataDevice device = UserOf(user).GetDeviceByName(name);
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
			return UserOf(settingId).Preferences;
		}

		private IPersistentDataDevice DeviceOf(string user, Guid guid)
		{
			IPersistentDataDevice device = UserOf(user).GetDevice(guid);
			if (device == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no device " + guid.ToString("B"), "guid");
			return device;
		}

		private IPersistentDataTemplateFolder TemplateFolderOf(string user, string path)
		{
			IPersistentDataTemplateFolder folder = UserOf(user).GetTemplateFolderFromPath(path);
			if (folder == null)
				throw new ArgumentException("PersistentDataServer: the user '" + user + "' has no template folder '" + path + "'", "path");
			return folder;
		}

		/// <summary>
		/// The path a template node is named by (user@Templates:\Folder\Name), or null for none.
		/// </summary>
		private static string FullPathOf(IPersistentDataTemplateNode node)
		{
			return node == null ? null : node.FullPath;
		}

		/// <summary>
		/// Keeps a granted lock under a new Guid, the lock object by which the client unlocks it; a
		/// refused lock (null) gives false and the empty Guid.
		/// </summary>
		private bool AddLock(IPersistentDataLock dataLock, out Guid lockObject)
		{
			lockObject = dataLock == null ? Guid.Empty : Guid.NewGuid();
			if (dataLock != null)
			{
				lock (locks)
				{
					locks[lockObject] = dataLock;
				}
			}
			return dataLock != null;
		}

		public void Dispose()
		{
			model = null;
			serverConnectionHandler = null;
			connection = null;
		}

		private IModel model;
		private ServerConnectionHandler serverConnectionHandler;
		private Connection connection;
		private readonly System.Collections.Hashtable locks = new System.Collections.Hashtable();
	}
}
