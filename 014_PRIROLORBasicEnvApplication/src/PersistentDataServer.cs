using System;

using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Serves the model's persistent data to a remote client (IPersistentDataFacade, published by
	/// Remote through StubIPersistentDataFacade). The instrument-level settings, the user list, the
	/// licence and resource counts and refreshes come from the model's IPersistentData; the user,
	/// device, job, project, template, annotation, preference and transducer operations are not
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
			throw new NotSupportedException("PersistentDataServer.SetAccelerometerCalibratorLevel is not served");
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
			throw new NotSupportedException("PersistentDataServer.PreferencesGetVelocityUnit is not served");
		}

		public void PreferencesSetVelocityUnit(string unitId, int unit)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetVelocityUnit is not served");
		}

		public int PreferencesGetTemperatureUnit(string unitId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetTemperatureUnit is not served");
		}

		public void PreferencesSetTemperatureUnit(string unitId, int unit)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetTemperatureUnit is not served");
		}

		public int PreferencesGetLengthUnit(string unitId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetLengthUnit is not served");
		}

		public void PreferencesSetLengthUnit(string unitId, int unit)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetLengthUnit is not served");
		}

		public ExternalPowerType PreferencesGetExternalPower(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetExternalPower is not served");
		}

		public void PreferencesSetExternalPower(string settingId, ExternalPowerType value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetExternalPower is not served");
		}

		public string PreferencesGetServerName(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetServerName is not served");
		}

		public void PreferencesSetServerName(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetServerName is not served");
		}

		public int PreferencesGetPortNumber(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPortNumber is not served");
		}

		public void PreferencesSetPortNumber(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPortNumber is not served");
		}

		public string PreferencesGetInstanceName(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetInstanceName is not served");
		}

		public void PreferencesSetInstanceName(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetInstanceName is not served");
		}

		public int PreferencesGetAutoConnect(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetAutoConnect is not served");
		}

		public void PreferencesSetAutoConnect(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetAutoConnect is not served");
		}

		public int PreferencesGetDatastoreRetention(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetDatastoreRetention is not served");
		}

		public void PreferencesSetDatastoreRetention(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetDatastoreRetention is not served");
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
			throw new NotSupportedException("PersistentDataServer.PreferencesGetUpgradeServer is not served");
		}

		public void PreferencesSetUpgradeServer(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetUpgradeServer is not served");
		}

		public bool PersistentDataEvent(out string[] externalDataShare, out string[] userName, out string[] fileName, out string[] path, out long[] creationTimeUTC, out long[] lastWriteTimeUTC)
		{
			throw new NotSupportedException("PersistentDataServer.PersistentDataEvent is not served");
		}

		public int LicenseManagementCount()
		{
			return persistentData.LicenseManagement.Count;
		}

		public bool LicenseManagementInstallLicense(string licenseString)
		{
			return persistentData.LicenseManagement.InstallLicense(licenseString);
		}

		public bool LicenseManagementRemoveLicense(string licenseString, int isHardDrive)
		{
			throw new NotSupportedException("PersistentDataServer.LicenseManagementRemoveLicense is not served");
		}

		public bool LicenseManagementValid(string licenseString, int silent)
		{
			throw new NotSupportedException("PersistentDataServer.LicenseManagementValid is not served");
		}

		public void LicenseManagementRefresh()
		{
			persistentData.LicenseManagement.Refresh();
		}

		public void LicenseManagementIndex(int index, out string description, out int licenseType, out string id, out long licenseExpirationDate, out bool isHardDrive)
		{
			throw new NotSupportedException("PersistentDataServer.LicenseManagementIndex is not served");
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
			throw new NotSupportedException("PersistentDataServer.ResourceManagementRemoveResource is not served");
		}

		public bool ResourceManagementValid(string resourceFileName, int silent)
		{
			throw new NotSupportedException("PersistentDataServer.ResourceManagementValid is not served");
		}

		public void ResourceManagementRefresh()
		{
			persistentData.ResourceManagement.Refresh();
		}

		public void ResourceManagementIndex(int index, out string description, out int resourceType, out string refFileName, out long resourceExpirationDate, out bool valid, out int flags)
		{
			throw new NotSupportedException("PersistentDataServer.ResourceManagementIndex is not served");
		}

		public void ResourceManagementIndex(int index, out string description, out int resourceType, out string refFileName, out long resourceExpirationDate, out bool valid, out int flags, out string alternativeRefFileName)
		{
			throw new NotSupportedException("PersistentDataServer.ResourceManagementIndex is not served");
		}

		public bool ResourceManagementMoveResourceIn(string refFileName, string alternativeRefFileName, int resourceType)
		{
			throw new NotSupportedException("PersistentDataServer.ResourceManagementMoveResourceIn is not served");
		}

		public bool ResourceManagementMoveResourceOut(string refFileName, int resourceType)
		{
			throw new NotSupportedException("PersistentDataServer.ResourceManagementMoveResourceOut is not served");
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
			throw new NotSupportedException("PersistentDataServer.ResourceManagementResourceState is not served");
		}

		public string ServiceCode()
		{
			throw new NotSupportedException("PersistentDataServer.ServiceCode is not served");
		}

		public void HardwareVersion(out int hardwareId, out int build)
		{
			throw new NotSupportedException("PersistentDataServer.HardwareVersion is not served");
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
			throw new NotSupportedException("PersistentDataServer.SetMicrophoneCalibratorLevel is not served");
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
			throw new NotSupportedException("PersistentDataServer.PreferencesSetTimeZoneIndex is not served");
		}

		public int PreferencesGetKeyboard(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetKeyboard is not served");
		}

		public void PreferencesSetKeyboard(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetKeyboard is not served");
		}

		public int PreferencesGetHeadphoneOutput(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetHeadphoneOutput is not served");
		}

		public void PreferencesSetHeadphoneOutput(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetHeadphoneOutput is not served");
		}

		public int PreferencesGetHeadphoneAutomaticGainControl(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetHeadphoneAutomaticGainControl is not served");
		}

		public void PreferencesSetHeadphoneAutomaticGainControl(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetHeadphoneAutomaticGainControl is not served");
		}

		public float PreferencesGetHeadphoneGainAnnotation(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetHeadphoneGainAnnotation is not served");
		}

		public void PreferencesSetHeadphoneGainAnnotation(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetHeadphoneGainAnnotation is not served");
		}

		public float PreferencesGetHeadphoneGainInput(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetHeadphoneGainInput is not served");
		}

		public void PreferencesSetHeadphoneGainInput(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetHeadphoneGainInput is not served");
		}

		public bool PreferencesCopyTo(string nonGuiFolder, string preferences)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesCopyTo is not served");
		}

		public string PreferencesBeginDiskAccess(string preferences, System.IO.FileAccess access)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesBeginDiskAccess is not served");
		}

		public void PreferencesEndDiskAccess(string preferences, bool copyChanges)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesEndDiskAccess is not served");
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
			throw new NotSupportedException("PersistentDataServer.PreferencesGetHeadphoneCompressedGain is not served");
		}

		public void PreferencesSetHeadphoneCompressedGain(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetHeadphoneCompressedGain is not served");
		}

		public int PreferencesGetModemEnable(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetModemEnable is not served");
		}

		public void PreferencesSetModemEnable(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetModemEnable is not served");
		}

		public string PreferencesGetModemInit(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetModemInit is not served");
		}

		public void PreferencesSetModemInit(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetModemInit is not served");
		}

		public int PreferencesGetNoOfDecimals(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetNoOfDecimals is not served");
		}

		public void PreferencesSetNoOfDecimals(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetNoOfDecimals is not served");
		}

		public int PreferencesGetPrinterUsed(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPrinterUsed is not served");
		}

		public void PreferencesSetPrinterUsed(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPrinterUsed is not served");
		}

		public float PreferencesGetPrintHeight(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPrintHeight is not served");
		}

		public void PreferencesSetPrintHeight(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPrintHeight is not served");
		}

		public float PreferencesGetPrintLeftMargin(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPrintLeftMargin is not served");
		}

		public void PreferencesSetPrintLeftMargin(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPrintLeftMargin is not served");
		}

		public float PreferencesGetPrintTopMargin(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPrintTopMargin is not served");
		}

		public void PreferencesSetPrintTopMargin(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPrintTopMargin is not served");
		}

		public float PreferencesGetPrintWidth(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetPrintWidth is not served");
		}

		public void PreferencesSetPrintWidth(string settingId, float value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetPrintWidth is not served");
		}

		public int PreferencesGetColorScheme(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetColorScheme is not served");
		}

		public void PreferencesSetColorScheme(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetColorScheme is not served");
		}

		public string PreferencesGetUILanguage(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetUILanguage is not served");
		}

		public void PreferencesSetUILanguage(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetUILanguage is not served");
		}

		public int PreferencesGetBackLightOnIntensity(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetBackLightOnIntensity is not served");
		}

		public void PreferencesSetBackLightOnIntensity(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetBackLightOnIntensity is not served");
		}

		public int PreferencesGetIntensitiesKeysBackLight(string settingId, string name)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetIntensitiesKeysBackLight is not served");
		}

		public int PreferencesGetIntensitiesTrafficLight(string settingId, string name)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetIntensitiesTrafficLight is not served");
		}

		public string PreferencesGetDecimalPoint(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetDecimalPoint is not served");
		}

		public void PreferencesSetDecimalPoint(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetDecimalPoint is not served");
		}

		public void PreferencesSetIntensities(string settingId, string name, int keysBackLight, int trafficLight)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetIntensities is not served");
		}

		public string PreferencesGetDateSeparator(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetDateSeparator is not served");
		}

		public void PreferencesSetDateSeparator(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetDateSeparator is not served");
		}

		public int PreferencesGetTimeZoneIndex(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetTimeZoneIndex is not served");
		}

		public string UserName(string name)
		{
			throw new NotSupportedException("PersistentDataServer.UserName is not served");
		}

		public long UserAvailableSpace(string name, Guid parent)
		{
			throw new NotSupportedException("PersistentDataServer.UserAvailableSpace is not served");
		}

		public long UserTotalSpace(string name, Guid parent)
		{
			throw new NotSupportedException("PersistentDataServer.UserTotalSpace is not served");
		}

		public bool UserLock(string dataPath, PersistentDataLockType lockType, out Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.UserLock is not served");
		}

		public bool UserDeviceLock(string dataPath, Guid deviceGuid, PersistentDataLockType lockType, out Guid lockObject)
		{
			throw new NotSupportedException("PersistentDataServer.UserDeviceLock is not served");
		}

		public bool UserDeviceIsReadOnly(string executableFolder, Guid deviceGuid)
		{
			throw new NotSupportedException("PersistentDataServer.UserDeviceIsReadOnly is not served");
		}

		public bool UserDeviceIsValid(string executableFolder, Guid deviceGuid)
		{
			throw new NotSupportedException("PersistentDataServer.UserDeviceIsValid is not served");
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
			throw new NotSupportedException("PersistentDataServer.PreferencesGetTurnOffAfter is not served");
		}

		public void PreferencesSetTurnOffAfter(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetTurnOffAfter is not served");
		}

		public int PreferencesGetBackLightDim(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetBackLightDim is not served");
		}

		public void PreferencesSetBackLightDim(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetBackLightDim is not served");
		}

		public int PreferencesGetBackLightDimPeriod(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetBackLightDimPeriod is not served");
		}

		public void PreferencesSetBackLightDimPeriod(string settingId, int value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetBackLightDimPeriod is not served");
		}

		public string PreferencesGetDateTimeFormat(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetDateTimeFormat is not served");
		}

		public void PreferencesSetDateTimeFormat(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetDateTimeFormat is not served");
		}

		public string PreferencesGetProjectPrefix(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetProjectPrefix is not served");
		}

		public void PreferencesSetProjectPrefix(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetProjectPrefix is not served");
		}

		public string PreferencesGetProjectPrefixFromDate(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetProjectPrefixFromDate is not served");
		}

		public void PreferencesSetProjectPrefixFromDate(string settingId, string value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetProjectPrefixFromDate is not served");
		}

		public ProjectPrefixSelectorType PreferencesGetProjectPrefixSelector(string settingId)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesGetProjectPrefixSelector is not served");
		}

		public void PreferencesSetProjectPrefixSelector(string settingId, ProjectPrefixSelectorType value)
		{
			throw new NotSupportedException("PersistentDataServer.PreferencesSetProjectPrefixSelector is not served");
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
			throw new NotSupportedException("PersistentDataServer.GetUser is not served");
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
			throw new NotSupportedException("PersistentDataServer.UserDeleteUser is not served");
		}

		public void UserRename(string user, string name)
		{
			throw new NotSupportedException("PersistentDataServer.UserRename is not served");
		}

		public void UserSetPassword(string user, string password)
		{
			throw new NotSupportedException("PersistentDataServer.UserSetPassword is not served");
		}

		public string UserGetPassword(string user)
		{
			throw new NotSupportedException("PersistentDataServer.UserGetPassword is not served");
		}

		public string UserGetTemplateFromPath(string user, string path)
		{
			throw new NotSupportedException("PersistentDataServer.UserGetTemplateFromPath is not served");
		}

		public string UserLastTemplateFolder(string user)
		{
			throw new NotSupportedException("PersistentDataServer.UserLastTemplateFolder is not served");
		}

		public string UserTopTemplateFolder(string user)
		{
			throw new NotSupportedException("PersistentDataServer.UserTopTemplateFolder is not served");
		}

		public string UserCreateTemplateFolderFromPath(string user, string path)
		{
			throw new NotSupportedException("PersistentDataServer.UserCreateTemplateFolderFromPath is not served");
		}

		public string UserGetTemplateFolderFromPath(string user, string path)
		{
			throw new NotSupportedException("PersistentDataServer.UserGetTemplateFolderFromPath is not served");
		}

		public bool UserTemplateFolderHasAnnotations(string user, string path)
		{
			throw new NotSupportedException("PersistentDataServer.UserTemplateFolderHasAnnotations is not served");
		}

		public string[] UserTemplateFolderCollection(string user, string path)
		{
			throw new NotSupportedException("PersistentDataServer.UserTemplateFolderCollection is not served");
		}

		public string[] UserDevices(string user)
		{
			throw new NotSupportedException("PersistentDataServer.UserDevices is not served");
		}

		public Guid UserDeviceGuid(string user, string name)
		{
			throw new NotSupportedException("PersistentDataServer.UserDeviceGuid is not served");
		}

		public string UserDeviceName(string user, Guid guid)
		{
			throw new NotSupportedException("PersistentDataServer.UserDeviceName is not served");
		}

		public bool UserIsMainDevice(string user, Guid guid)
		{
			throw new NotSupportedException("PersistentDataServer.UserIsMainDevice is not served");
		}

		public void UserSetDeviceName(string user, Guid guid, string name)
		{
			throw new NotSupportedException("PersistentDataServer.UserSetDeviceName is not served");
		}

		public Guid UserMainDevice(string user)
		{
			throw new NotSupportedException("PersistentDataServer.UserMainDevice is not served");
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
	}
}
