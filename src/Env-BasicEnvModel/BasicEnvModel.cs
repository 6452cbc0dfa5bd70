namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
using System;
using System.Collections;
using System.Globalization;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

/// <summary>
/// Summary description for BasicEnvModel.
/// </summary>
public class BasicEnvModel : IBasicEnvTemplateModel, IDisposable
	{
	public const string SetupName = "Setup.setup";
	public const int DefaultTimeHistoryCapacity = 100;

	public const string GroupNameSuffix = "-Group";
	public const string ProfileNameSuffix = "-Profile";
	public const string ProfileFastNameSuffix = "-ProfileFast";
	public const string ReportNameSuffix = "-Report";
	public const string ResultNameSuffix = "-Result";

	public const string MicrophoneName = "Microphone";
	public const string AccelerometerName = "Accelerometer";
	public const string NoneName = "None";
	public const string DirectName = "Direct";
	
	private bool watchDogInUse = false;			// if true the WatchDog bit in the power off sequens on 2270, 2231 and 2250-L should be removed
	protected string[] lockParamNames;
	protected bool newProject;
	protected bool disposed = false;
	public static readonly ParameterDataType[] dataTypeToParameterDataType = {ParameterDataType.None, ParameterDataType.Object, 
																			  ParameterDataType.Int16, ParameterDataType.Int32,
																			  ParameterDataType.Int64, ParameterDataType.Single, 
																			  ParameterDataType.Double, ParameterDataType.None,
																			  ParameterDataType.None, ParameterDataType.None,
																			  ParameterDataType.None, ParameterDataType.TimeSpan,
																			  ParameterDataType.Boolean, ParameterDataType.DateTime,
																			  ParameterDataType.DateTimeZone, ParameterDataType.Byte, ParameterDataType.String};

	public static readonly PRIROLOR.Platform.Data.DataType[] parameterDataTypeToDataType = {	DataType.Undefined, DataType.Object, DataType.Boolean, 
																						DataType.Undefined, DataType.Byte, DataType.Short,
																						DataType.Undefined, DataType.Int, DataType.Long, 
																						DataType.Undefined, DataType.Undefined, DataType.Float,
																						DataType.Double, DataType.DateTime, DataType.TimeSpan,
																						DataType.String, DataType.DateTimeZone, 
																						DataType.Undefined, DataType.Undefined, DataType.Undefined,
																						DataType.Undefined, DataType.Undefined, DataType.Undefined
																					  };

	internal static readonly TimeSpan oneSecondTimeSpan = new TimeSpan(0, 0, 1);

	#region Protected fields

	protected bool currentProjectIsSaved;
	protected bool measurementsSupported;

	protected string templateType;
	protected string templateTypeName;
	protected string templateTypeVersion;
	protected string applicationDescription;
	protected BasicEnvTemplateModel templateModelType;

    protected ITemplateModelSupport model;

    protected IMeasurementMachine measurementMachine = null;
	
	protected PostProcessing postProcessing;
	protected PostProcessingNoise postProcessingNoise;
	protected PostProcessingOccHealth postProcessingOccHealth;
	protected SetupParameterGroup setupParameterGroup;
	protected SLMParameterGroup slmParameterGroup;
	protected MeasurementControlParameterGroup measurementControlParameterGroup;
	protected TriggerParameterGroup triggerParameterGroup;
	protected SoundRecordingSetupParameterGroup soundRecordingParameterGroup;
	protected TriggerInputSetupParameterGroup triggerInputSetupParameterGroup;
	protected OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup;
	protected GeneratorSetupParameterGroup generatorSetupParameterGroup;
	protected CPBParameterGroup cpbParameterGroup;
	protected NoiseParameterGroup noiseParameterGroup;
	protected InputParameterGroup inputParameterGroup;
	protected InputParameterGroup inputParameterGroupCh2;
	protected OutputParameterGroup outputParameterGroup;
	protected StatisticsParameterGroup statisticsParameterGroup;
	protected IParameterCollection saveParameters;
	protected IParameterCollection noSaveParameters;

	protected PersistentDataProfileAnnotationContainer[] profileContainerAnnotations = new PersistentDataProfileAnnotationContainer[1] { null };
	protected int currentProfileAnnotationContainer;

	protected bool suspendUpdate = false;

	protected CPBTAParameterGroup cpbTAParameterGroup;

	protected bool loadingSetup;
	protected bool ignoreSetupLocked;

    #endregion Protected fields

	#region Private fields

	private bool active = true;

	#endregion Private fields

	#region Constructor and destructor

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="model">	representing the application </param>
	/// <param name="templateModelType">requesting the model instance </param>
	public BasicEnvModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported)	
		{
		ModelPerformance.Start(ModelPerformanceType.BasicEnvModelCreate);

		if (model == null)	
			{
			throw new System.ArgumentNullException("model", "A non-null 'model' argument must be supplied to the BasicEnvModel constructor");
			}

		if (templateModelType == BasicEnvTemplateModel.None)	
			{
			throw new System.ArgumentException("A 'BasicEnvTemplateModel' enum value must be supplied when constructing the Template Model based on BasicEnvModel");
			}

		this.measurementsSupported = measurementsSupported;
        this.model = model;
		// This is a virtual call made from the constructor, so the derived override runs before
		// the derived constructor body. The override must therefore not depend on derived fields
		// that are set in that constructor.
		RegisterTemplateType();

		// Strip off any version number from the PublicKeyToken part of the TemplateType
		string publicKeyTokenHeader = "PublicKeyToken=";
		// RegisterTemplateType must have set templateType before this point. If it is still null,
		// IndexOf throws a NullReferenceException.
		int tokenHeaderIndex = templateType.IndexOf(publicKeyTokenHeader);
		if (tokenHeaderIndex >= 0)	
			{
			// Keeps everything up to and including "PublicKeyToken=" and replaces the rest with
			// "null", so any token value becomes "PublicKeyToken=null". The registered template
			// type then compares equal no matter which token the derived template carried.
			templateType = templateType.Substring(0, tokenHeaderIndex + publicKeyTokenHeader.Length) + "null";
			}

		this.templateModelType = templateModelType;

		// The handlers are only attached when a player exists. Dispose makes the same null check
		// before detaching them, so the two places must stay in step.
		if (model.SoundPlayer != null)
			{
			model.SoundPlayer.Finished += new PRIROLOR.BasicEnv.SoundAnnotationPlayer.FinishedEventHandler(this.SoundRecordingPlayer_Finished);
			model.SoundPlayer.StartPlayingEvent	+= new PRIROLOR.BasicEnv.SoundAnnotationPlayer.StartPlayingEventHandler(this.SoundRecordingPlayer_StartPlaying);
			}

		// The model registers itself only after both argument checks and the event subscriptions
		// have succeeded. If the constructor throws earlier, model.TemplateModel is never set to a
		// half-built instance.
		model.TemplateModel = this;
		ModelPerformance.End(ModelPerformanceType.BasicEnvModelCreate);
		}

	/// <summary>
	/// Destructor.
	/// </summary>
	~BasicEnvModel()
		{
		Dispose(false);
		}

    #endregion

	#region Dispose functions

	/// <summary>
	/// ITemplateModel Dispose();
	/// </summary>
	public virtual void Dispose()
		{
		// Finalization is suppressed before Dispose(true) runs. The finalizer therefore never runs
		// again, even if Dispose(true) throws partway through.
		GC.SuppressFinalize(this); // We don't want to dispose twice
		Dispose(true);
		}

	protected virtual void Dispose(bool disposing)
		{
		// The disposed flag makes a second Dispose call do nothing. When called from the
		// finalizer, disposing is false, so only the flag is set and no managed objects are
		// touched.
		if (!disposed)
			{
			if (disposing)
				{
				// Removing a handler works here because a newly created delegate for the same
				// method and target compares equal to the one that was added.
				if (model.SoundPlayer != null)
					{
					model.SoundPlayer.Finished -= new PRIROLOR.BasicEnv.SoundAnnotationPlayer.FinishedEventHandler(this.SoundRecordingPlayer_Finished);
					model.SoundPlayer.StartPlayingEvent	-= new PRIROLOR.BasicEnv.SoundAnnotationPlayer.StartPlayingEventHandler(this.SoundRecordingPlayer_StartPlaying);
					}               
				
				if (postProcessing != null)
					{
					postProcessing.Dispose();
					postProcessing = null;
					}

                // The measurement machine is only disposed if it implements IDisposable. The
                // reference is cleared in both cases.
                IDisposable disposableMeasurementMachine = measurementMachine as IDisposable;
				if (disposableMeasurementMachine != null)
					{
					disposableMeasurementMachine.Dispose();
					disposableMeasurementMachine = null;
					}

				measurementMachine = null;
				
				DisposeParameterGroup(setupParameterGroup);
				DisposeParameterGroup(slmParameterGroup);
				DisposeParameterGroup(occHealthSetupParameterGroup);
				DisposeParameterGroup(cpbParameterGroup);
				DisposeParameterGroup(inputParameterGroup);
				DisposeParameterGroup(inputParameterGroupCh2);
				DisposeParameterGroup(outputParameterGroup);
				DisposeParameterGroup(statisticsParameterGroup);

				DisposeParameterGroup(soundRecordingParameterGroup);
				DisposeParameterGroup(triggerInputSetupParameterGroup);
				DisposeParameterGroup(noiseParameterGroup);

				// Derived groups are disposed after the base groups. They still run before the
				// base fields below are set to null, so an override can still read those fields.
				DisposeTemplateSpecificParameterGroups();

				setupParameterGroup = null;
				slmParameterGroup = null;
				occHealthSetupParameterGroup = null;
				cpbParameterGroup = null;
				inputParameterGroup = null;
				inputParameterGroupCh2 = null;
				outputParameterGroup = null;
				statisticsParameterGroup = null;
				soundRecordingParameterGroup = null;
				triggerInputSetupParameterGroup = null;
				noiseParameterGroup = null;

				saveParameters = null;
				noSaveParameters = null;

				// uninstall localizations
				int n = ((ICollection)model.OutputParameters).Count;
                for (int i = 0; i < n; i++)
					{
					IParameter parameter = model.OutputParameters[i];
					// we do not have to remove the "Name-Group" localization in output because they are removed automatically in Parameterarray.Dispose()
					model.Localization.RemoveAutoLocalization(parameter, parameter.Name);
					model.Localization.RemoveAutoLocalization(parameter, parameter.LocalName);

					// Only parameters whose UserObject is a BasicEnvUserObject have a
					// BaseLocalName localization to remove.
					if (parameter.UserObject != null && parameter.UserObject is BasicEnvUserObject)
						{
						model.Localization.RemoveAutoLocalization(parameter, ((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName);
						}
					}

				if (profileContainerAnnotations != null)
					{
					for (int i = 0; i < profileContainerAnnotations.Length; i++)
						{
						if (profileContainerAnnotations[i] != null)
							{
							profileContainerAnnotations[i].Dispose();
							profileContainerAnnotations[i] = null;
							}
						}
					profileContainerAnnotations = null;
					}
				}

			disposed = true;
			}
		}

	protected virtual void DisposeTemplateSpecificParameterGroups()	
		{
		// do nothing in base class, must be overwritten in derived classes
		}

	/// <summary>
	/// The group is always disconnected from the setup parameters first. It is fully disposed only
	/// when measurements are supported; otherwise only its auto-localization is removed.
	/// </summary>
	protected void DisposeParameterGroup(ModelParameterGroup parameterGroup)	
		{
		if (parameterGroup != null)
			{
			parameterGroup.DisconnectFrom(model.SetupParameters);
			if (measurementsSupported)
				{
				parameterGroup.Dispose();
				}
			else
				{
				parameterGroup.RemoveAutoLocalization();
				}
			// This clears only the local parameter copy. The callers clear their own fields
			// separately.
			parameterGroup = null;
			}
		}

    #endregion

	#region ITemplateModel

	/// <summary>
	/// see ITemplateModel.AlarmInformation
	/// </summary>
	public virtual string AlarmInformation(string messageTag, Alarm alarm)
		{
		string info = "";

		// If there is no MeasState parameter, the method returns an empty string. A state missing
		// from every case also produces an empty string through the default branch.
		if (model.OutputParameters["MeasState"] != null)
			{
            States state = (States)model.OutputParameters["MeasState"].Value;
			switch (state)
				{
				case States.wfstore :
					{
					info += model.Localization.GetString("NotificationMsg." + messageTag + ".MeasurementStatusStopped");
					break;
                    }

                case States.Stored:
                case States.Stopped:
                case States.Paused:
				case States.Halted :
					{
					info += model.Localization.GetString("NotificationMsg." + messageTag + ".MeasurementStatusPaused");
					break;
					}

				case States.Running :
					{
					info += model.Localization.GetString("NotificationMsg." + messageTag + ".MeasurementStatusRunning");
					break;
					}

                default:
					{
					break;
					}
				}
			}

		return info;
		}

	/// <summary>
	/// see ITemplateModel.DeleteTransducer
	/// </summary>
	public virtual void DeleteTransducer(string transducerId)
		{
		measurementMachine.DeleteTransducer(transducerId);
		}

	#region IDisk

	/// <summary>
	/// see ITemplateModel.ConfirmChange
	/// </summary>
	public virtual bool CurrentJobChanged(IPersistentDataJob job, IPersistentDataJob newJob)
		{
		return CurrentDeviceChanged(job.Device, newJob.Device);
		}

	/// <summary>
	/// see ITemplateModel.ConfirmChange
	/// </summary>
    public virtual bool CurrentDeviceChanged(IPersistentDataDevice device, IPersistentDataDevice newDevice)
	    {
		// Returning true lets the change go ahead when it cannot be judged. This covers a missing
		// device, the same device, or an old device that is no longer valid.
		if (device == null || newDevice == null)
			{
			return true;		// we cannot analyse so we give credit
			}
		if (device == newDevice)
			{
			return true;		// no need to continue, disk is not changed
			}
		// important check
		if (!device.IsValid) 
			{
			return true;
			}

		// check if free space is sufficient on the new device.
		// is there any annotations on the current device, which is too large to fit on the new device?
		IPersistentDataAnnotationContainer oldJob = device.AnnotationJob;
		IPersistentDataAnnotationCollection movedAnnotations = oldJob.Annotations;
		long freeSpace;
        try
            {
            // Reading AvailableSpace throws IOException if the new device has been removed. The
            // user is told, and the change is refused.
            freeSpace = newDevice.AvailableSpace;
            }
        catch (System.IO.IOException)
            {
			// The new device has been removed. Terminate calling function.
            model.ShowMessage(model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Error);
            return false;
            }

		long sizeCount = 0;
		// The device's minimum free space is held back. For example, with 500 MB free and a 20 MB
		// minimum, the annotations may use at most 480 MB.
		long availableOnNewDevice = freeSpace - model.PersistentData.MinFreeDeviceSpace;
		int nMovedAnnotations = movedAnnotations.Count;
		int annotationsAboveLimit = 0;
		for (int i = 0; i < nMovedAnnotations; i++)
			{
			sizeCount += movedAnnotations[i].Size;
			// This counts how many annotations, taken in order, fit while the running total stays
			// below the limit. The count is shown in the message when the total does not fit.
			if (sizeCount < availableOnNewDevice)
				{
				annotationsAboveLimit ++;
				}
			}
		
		// The whole set is moved or nothing is. One annotation pushing the sum to the limit or
		// beyond blocks the entire move.
		if (sizeCount >= availableOnNewDevice)
			{
			model.ShowMessage(
				string.Format(model.Localization.GetString("GUI.Warning.MoveAnnotationNoSpace"), 
				annotationsAboveLimit, 
				nMovedAnnotations), 
				PopUpSeverity.Error);

			return false;
			}

		// now move the annotations to the new device
		if (annotationsAboveLimit > 0)
			{
			// delete any existing annotations in the new job
			IPersistentDataAnnotationContainer newAnnotationJob = newDevice.AnnotationJob;
			// Any annotations already in the target job are deleted first, so the job ends up
			// holding only the moved set.
			while (newAnnotationJob.Annotations.Count > 0) 
				{
				newAnnotationJob.Annotations[0].Delete();
				}

			// The loop always takes element zero. It ends only if MoveTo removes that annotation
			// from the source collection; if it does not, the loop never ends.
			while (movedAnnotations.Count > 0)
				{
				model.ShowMessage(model.Localization.GetString("GUI.Warning.MoveAnnotationSingle"), PopUpSeverity.Information);
				movedAnnotations[0].MoveTo(newAnnotationJob);
				}

			model.ShowMessage(model.Localization.GetString("GUI.Warning.MoveAnnotationFinished"), PopUpSeverity.Information);

			// reset the counter for new annotations in the job
            device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Sound, 1);
            device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Text, 1);
			device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Image, 1);
			}

		return true;
		}

	#endregion IDisk

	#region Template handling

	/// <summary>
	/// see ITemplateModel.Project
	/// </summary>
	public virtual IProjectData[] ProjectData
		{
		get
			{
			IPersistentDataProject project = model.CurrentProject;

			// This throws when no project is open instead of returning an empty array.
			if (project == null)	
				{
				throw new System.InvalidOperationException("BasicEnvModel.Project - cannot retrieve data sets - no current project");
				}

			IStorageFolder projectFolder = project.StorageFolder;
			IStorageSetup setupFile = projectFolder.GetSetup(SetupName);
			IStorageRecording dataRecording = projectFolder.GetRecording("Data");

			// The result always holds exactly one entry. Its recording or setup may be null if
			// that file does not exist in the project folder.
			IProjectData[] projectDatas = new IProjectData[1];
			projectDatas[0] = new PRIROLOR.BasicEnv.Application.ProjectData(project.TemplateTypeName, dataRecording, setupFile);
			return projectDatas;
			}
		}

	/// <summary>
	/// see ITemplateModel.TemplateType
	/// </summary>
	public virtual string TemplateType
		{
		get
			{
			return templateType;
			}
		}

	/// <summary>
	/// see ITemplateModel.TemplateTypeName
	/// </summary>
	public virtual string TemplateTypeName
		{
		get
			{
			return templateTypeName;
			}
		}

	/// <summary>
	/// see ITemplateModel.VersionInformation
	/// </summary>
	public virtual string TemplateTypeVersion
		{
		get
			{
			return templateTypeVersion;
			}
		}

	/// <summary>
	/// see ITemplateModel.VersionInformation
	/// </summary>
	public virtual string ApplicationDescription
		{
		get
			{
			return applicationDescription;
			}
		}

	/// <summary>
	/// see ITemplateModel.CloseProject
	/// </summary>
	public virtual void CloseProject()
		{
		}

	/// <summary>
	/// see ITemplateModel.ConfirmChange
	/// </summary>
	public virtual bool ConfirmChange(ConfirmedChange change, ref bool needsRestart)
		{
		switch (change)
			{
			case ConfirmedChange.Template :
			case ConfirmedChange.Project :
				        {
						// Unlike the cases below, this case does not check measurementMachine for
						// null.
						bool ok = measurementMachine.ConfirmChange(change);
						if (ok)
							{
							needsRestart = true;
							}
						return ok;
				        }

			case ConfirmedChange.CurrentDeviceRemoved :
					    {
						return true;
					    }

			case ConfirmedChange.PowerOff:
			case ConfirmedChange.DateTime:
			case ConfirmedChange.TimeZone:
						{
						if (measurementMachine == null)
							{
							return false;
							}

						return measurementMachine.ConfirmChange(change);
						}

			case ConfirmedChange.Save:
					    {
						// When the project is already saved and the machine cannot store, the
						// measurements are reset before the setup is saved.
						if (currentProjectIsSaved && measurementMachine.CantStore)
							{
							model.Commands["Reset"].Execute();		// is currently recording, so reset measurements
							}
						return true;
					    }

			case ConfirmedChange.CurrentTransducer:
					    {
						bool okOutput = measurementMachine.ConfirmChange(change);
						if (okOutput)
							{
							needsRestart = true;
							// The machine is stopped before it is reinitialized.
							// ReInitialize(false) restarts it without reading from disk.
							Stop();
							measurementMachine.ReInitialize(false);		// we have to restart it, but not read from disk
							}
						return okOutput;
					    }

			case ConfirmedChange.CurrentDevice:
			case ConfirmedChange.CurrentJob:
			case ConfirmedChange.AutoSuspend:
						{
						if (measurementMachine == null)
							{
							return false;
							}

						return measurementMachine.ConfirmChange(change);
						}

			case ConfirmedChange.Setup:
					    {
						return true;
					    }

			default:
					    {
						return false;
					    }
			}
		}

	/// <summary>
	/// see ITemplateModel.ConfirmChange
	/// </summary>
	public virtual bool ConfirmChange2(IPersistentDataDevice currentDevice, IPersistentDataDevice newDevice)
		{
		return true;
		}

	/// <summary>
	/// see ITemplateModel.SystemRestart
	/// </summary>
	public virtual void SystemRestart(string message)
		{
		// empty - implement in derived class
		}

	/// <summary>
	/// see ITemplateModel.ConfirmSystemRestart   
	/// </summary>
	public virtual bool ConfirmSystemRestart()
		{
		return false;
		}

	/// <summary>
	/// see ITemplateModel.Export
	/// </summary>
	public virtual void Export(	IProjectData projectData, 
								out IParameterCollection systemParameters, out IParameterCollection setupParameters,
								out IParameterCollection outputParameters, out PRIROLOR.Platform.Data.IDataDescriptorCollection recordingDescriptors)
		{		
		if (projectData == null)
			{
			throw new System.ArgumentNullException("projectData", "BasicEnvModel.Export - the 'projectData' description must not be 'null'");
			}

		// These local collections hide the fields of the same names. Export builds everything
		// fresh and leaves the model's own state untouched.
		IParameterCollection saveParameters = new PRIROLOR.Platform.Utility.ParameterCollection();
		IParameterCollection noSaveParameters = new PRIROLOR.Platform.Utility.ParameterCollection();
		systemParameters = new ParameterCollection();
		setupParameters = new ParameterCollection();
		outputParameters = new ParameterCollection();
		recordingDescriptors = new DataDescriptorCollection();
			
		if (projectData.Setup != null)
			{
			LoadSetup(projectData.Setup, systemParameters, setupParameters);
			}

		if (projectData.Recording != null)
			{
			// The template type name picks which static CreateSaveParameters builds the layout.
			// The Light variants reuse the layouts of their full models, and a name not listed
			// here leaves outputParameters empty.
			if (projectData.TemplateTypeName == SLMModel.TemplateModelTemplateTypeName)
				{
				SLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == CPBModel.TemplateModelTemplateTypeName)
				{
				CPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingSLMModel.TemplateModelTemplateTypeName)
				{
				LoggingSLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingCPBModel.TemplateModelTemplateTypeName)
				{
				LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == EnhancedLoggingCPBModel.TemplateModelTemplateTypeName)
				{
				EnhancedLoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == EnhancedLoggingSLMModel.TemplateModelTemplateTypeName)
				{
				EnhancedLoggingSLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == ReverberationTimeModel.TemplateModelTemplateTypeName)
				{
				// The reverberation-time parameters are created only to meet the call's signature
				// and are then dropped.
				IParameterCollection raParameters = new ParameterCollection();
				ReverberationTimeModel.CreateSaveParameters(model, saveParameters, outputParameters, raParameters);
				}
			else if (projectData.TemplateTypeName == SLMLightModel.TemplateModelTemplateTypeName)
				{
				SLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == CPBLightWholeOctavesModel.TemplateModelTemplateTypeName)
				{
				CPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == CPBLightThirdOctavesModel.TemplateModelTemplateTypeName)
				{
				CPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingCPBLightWholeOctavesModel.TemplateModelTemplateTypeName)
				{
				LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingCPBLightThirdOctavesModel.TemplateModelTemplateTypeName)
				{
				LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingSLMLightModel.TemplateModelTemplateTypeName)
				{
				LoggingSLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingSLMMatronLightModel.TemplateModelTemplateTypeName)
				{
				LoggingSLMModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == LoggingCPBMatronLightThirdOctavesModel.TemplateModelTemplateTypeName)
				{
				LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}
			else if (projectData.TemplateTypeName == FFTModel.TemplateModelTemplateTypeName)
				{
				FFTModel.CreateSaveParameters(model, saveParameters, outputParameters);
				}

			// Remove all IParameterArray from output parameters - unpack to save
			ArrayList removeList = new ArrayList();
			int n = outputParameters.Count;
			for (int i = 0; i < n; i++)
				{
				IParameter parameter = outputParameters[i];
				if (parameter is IParameterArray)
					{
					removeList.Add(parameter.Name);
					}
				}
			n = removeList.Count;
			for (int i = 0; i < n; i++)
				{
				outputParameters.Remove(outputParameters[(string)removeList[i]]);
				}

			IParameter fullScaleLevel1 = outputParameters["FullScaleLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)];
			IParameter fullScaleLevel2 = outputParameters["FullScaleLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)];
			IParameter maxInputLevel1 = outputParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)];
			IParameter maxInputLevel2 = outputParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)];
			// Both channel-2 values are marked undefined before the read. If they are still
			// undefined afterwards, the recording held nothing for channel 2.
			if ((fullScaleLevel2 != null) && (maxInputLevel2 != null))
				{
				fullScaleLevel2.Undefined = true;
				maxInputLevel2.Undefined = true;
				}

			using (ParameterRecording parameterRecording = new ParameterRecording(model, true, projectData.Recording, outputParameters))
				{
				parameterRecording.Read(recordingDescriptors);
				LocalizePeaksLimit(setupParameters, outputParameters);
				}

			// If the recording holds no values for channel 2, use the channel 1 values
			if ((fullScaleLevel2 != null) && (maxInputLevel2 != null))
				{
				if (fullScaleLevel2.Undefined)
					{
					// fullScaleLevel1 and maxInputLevel1 are assumed to exist whenever the
					// channel-2 parameters do.
					fullScaleLevel2.Value = fullScaleLevel1.Value;
					}
				if (maxInputLevel2.Undefined)
					{
					maxInputLevel2.Value = maxInputLevel1.Value;
					}
				}
			}
		}

	/// <summary>
	/// Calculates the Ln values.
	/// </summary>
	/// <param name="levelCounters">Array of counters.</param>
	/// <param name="totalCounter">Sum of counters.</param>
	/// <param name="overRangeCounter">Number of samples that are above the maximum level.</param>
	/// <param name="fullScaleLevel">The full scale level in 0.01 dB.</param>
	/// <returns>Ln in 0.01 dB.</returns>
	public short[] CalculateLNValuesFullScaleLevel(int[] levelCounters, int nbrLevelCounters, 
		int totalCounter, int underRangeCounter, int overRangeCounter, short fullScaleLevel, out short stdDev)
		{
		short[] percentages = postProcessing.LnPercentages;
		// The "underRangeLimit" here starts from OverRangeLimit and adds the full scale level, so
		// it is an upper bound. For example, an offset of -100 with a full scale of 14000 gives
		// 13900 (in 0.01 dB).
		short underRangeLimit = postProcessing.OverRangeLimit;
		underRangeLimit += fullScaleLevel;
		short classWidth = Statistics.classWidth;
		
		// This is the number of counter classes below that bound. For example, with 130 counters,
		// 10 extra counters and a class width of 10, the count is 122 classes and minLevel is
		// 13900 − 1220 = 12680.
		int noLevelCounters = levelCounters.Length - Statistics.noExtraLevelCounters + 2;
		// The cast to Int16 wraps around without any error if the product goes past the short
		// range.
		Int16 minLevel = (Int16)(underRangeLimit - (noLevelCounters * classWidth));

		stdDev = PRIROLOR.BasicEnv.Calculations.Statistics.StdDev(levelCounters, 0, nbrLevelCounters, minLevel, classWidth);
		return PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(percentages, levelCounters, 0, nbrLevelCounters, totalCounter, underRangeCounter, overRangeCounter, minLevel, underRangeLimit, classWidth);
		}

	public short[] CalculateLNValues(int[] levelCounters, int nbrLevelCounters, int totalCounter, int underRangeCounter, int overRangeCounter, out short stdDev)
		{
		short[] percentages = postProcessing.LnPercentages;
		short underRangeLimit = postProcessing.UnderRangeLimit;
		short overRangeLimit = postProcessing.OverRangeLimit;
		short classWidth = Statistics.classWidth;

		stdDev = PRIROLOR.BasicEnv.Calculations.Statistics.StdDev(levelCounters, 0, nbrLevelCounters, underRangeLimit, classWidth);
		return PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(percentages, levelCounters, 0, nbrLevelCounters, totalCounter, underRangeCounter, overRangeCounter, underRangeLimit, overRangeLimit, classWidth);
		}

	/// <summary>
	/// Calculates the Ln values.
	/// </summary>
	/// <param name="levelCounters">Array of counters.</param>
	/// <param name="totalCounter">Sum of counters.</param>
	/// <param name="overRangeCounter">Number of samples that are above the maximum level.</param>
	/// <returns>Ln in 0.01 dB.</returns>
	public short[][] CalculateLNValuesCpb(
		int[] levelCounters, int nbrLevelCounters, int noOfSpectralLines,
		int[] totalCounter, int[] underRangeCounter, int[] overRangeCounter)
		{
		short[] percentages = postProcessing.LnPercentages;
		// This cast throws InvalidCastException unless postProcessing is a PostProcessingCpb.
		short underRangeLimit = ((PostProcessingCpb)postProcessing).UnderRangeLimit;
		short overRangeLimit = ((PostProcessingCpb)postProcessing).OverRangeLimit;
		short classWidth = StatisticsCpb.classWidth;

		return PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(
			noOfSpectralLines, 
			percentages, 
			levelCounters, 0, nbrLevelCounters, 
			totalCounter, underRangeCounter, overRangeCounter, 
			underRangeLimit, overRangeLimit, classWidth);
		}
	/// <summary>
	/// see ITemplateModel.SetupParameterEditor
	/// </summary>
	public virtual string SetupParameterGroups()	
		{
		return "";
		}

	/// <summary>
	/// see ITemplateModel.SetupParameterNodes
	/// </summary>
	public virtual string SetupParameterNodes()	
		{
		return "";
		}

	/// <summary>
	/// see ITemplateModel.ReusePossible
	/// </summary>
	/// <param name="project"></param>
	/// <param name="functions"></param>
	/// <param name="names"></param>
	/// <returns></returns>
	public virtual bool ReusePossible(IPersistentDataProject project, out object[] functions, out string[] names)	
		{
		functions = null;
		names = null;
		return false;
		}

	/// <summary>
	/// see ITemplateModel.ReusePossible
	/// </summary>
	public virtual bool ReusePossible(IPersistentDataProject project)	
		{
		return false;
		}

	/// <summary>
	/// see ITemplateModel.Reuse
	/// </summary>
	public virtual bool Reuse(IPersistentDataProject sourceProject, object function)	
		{
		return false;
		}

	/// <summary>
	/// Loading a project from storage.
	/// </summary>
	/// <param name="project">The project from which to load from.</param>
	/// <param name="loadTransducer">if true load the latest used Transducers from database</param>
	/// <returns>true if restart g2 is needed, otherwise false.</returns>
	public virtual bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)	
		{
		if (project == null)	
			{
			throw new ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
			}

		ModelPerformance.Start(ModelPerformanceType.ModelLoadProject);
		bool needsRestart = false;

		// Updates are resumed while the recording is read in and suspended again at the end. An
		// early return when there is no data recording also suspends them.
		PostProcessingResumeUpdate(true);

		IStorageFolder projectFolder = project.StorageFolder;
		IStorageSetup setupFile = projectFolder.GetSetup(SetupName);
		if (setupFile != null)
			{
			LoadSetup(setupFile, true, loadTransducer);
			setupFile = null;
			// A restart is requested whenever a setup file was loaded, even if no data recording
			// follows.
			needsRestart = true;
			}

		IStorageRecording dataRecording = projectFolder.GetRecording("Data");
		if (dataRecording != null)
			{
			PRIROLOR.Platform.Data.IDataDescriptorCollection dataDescriptors = new DataDescriptorCollection();
			// The read fills the saveParameters field. Derived classes must have created it before
			// this point.
			using (ParameterRecording parameterRecording = new ParameterRecording(model, true, dataRecording, saveParameters))
				{
				parameterRecording.Read(dataDescriptors);
				LocalizePeaksLimit(model.SetupParameters, model.OutputParameters);
				}
			}
		else
			{
			PostProcessingSuspendUpdate();
			ModelPerformance.End(ModelPerformanceType.ModelLoadProject);
			return false;
			}

		currentProjectIsSaved = true;

		PostProcessingSuspendUpdate();
		// The momentary overload flag read from the saved project is cleared, so it is not carried
		// into the live state.
		model.OutputParameters["MomentaryOverload"].ValueBoolean = false;

		ModelPerformance.End(ModelPerformanceType.ModelLoadProject);
		return needsRestart;
		}

	/// <summary>
	/// Localize the ACZ Peaks Over limit with PeakOvelLevel set on setup
	/// Since the model empty/parameter owns the same localization generated on load/startup
	/// we must reset this locatization.
	/// </summary>
	private void LocalizePeaksLimit(IParameterCollection setupParams, IParameterCollection outputParams)
		{
		try
			{
			if ((setupParams["PeaksOverLevel"] != null) && (outputParams["ACZPeaksLimit"] != null))
				{
				// The level is truncated to whole units, and the "140" in the local name is
				// swapped for that value. An exception thrown while doing this is ignored.
				Int16 peakOverLevel = (Int16)setupParams["PeaksOverLevel"].ValueDouble;
				string localizePeaksOverLimit = outputParams["ACZPeaksLimit"].LocalName;
				if (peakOverLevel != 140)
					{
					localizePeaksOverLimit = localizePeaksOverLimit.Replace("140", peakOverLevel.ToString());
					outputParams["ACZPeaksLimit"].LocalName = localizePeaksOverLimit;
					}
				}
			}
		catch
			{
			}
		}

	public void RepairMarkers()
		{
		}

	/// <summary>
	/// Loading a project from template.
	/// </summary>
	public virtual bool LoadFromTemplate(IPersistentDataTemplate template)	
		{
		ModelPerformance.Start(ModelPerformanceType.ModelLoadTemplateModel);
		if (template == null)	
			{
			throw new ArgumentNullException("template", "BasicEnvModel.LoadFromTemplate - a template must be specified");
			}

		bool needsRestart = false;

		IStorageFolder templateFolder = template.StorageFolder;
		IStorageSetup setupFile = templateFolder.GetSetup(SetupName);
		if (setupFile != null)
			{
			LoadSetup(setupFile, false, false);
			setupFile = null;
			needsRestart = true;
			}

		ModelPerformance.End(ModelPerformanceType.ModelLoadTemplateModel);
		return needsRestart;
		}

	/// <summary>
	/// Replaces the temporary transducer used for preview with the just loaded project data
	/// </summary>
	public void ReplaceTemporaryTransducers()
		{
			// Only temporary transducers are replaced, each by the permanent id it stands for.
			// Channel 2 uses the parameter name with the channel suffix added.
			if (model.GetCurrentTransducer(TChannels.Ch1).IsTemporaryTransducer)
				{
				model.SystemParameters["TransducerId"].Value = model.GetCurrentTransducer(TChannels.Ch1).NotTemporaryTransducerId;
				}
			if (model.GetCurrentTransducer(TChannels.Ch2).IsTemporaryTransducer)
				{
				model.SystemParameters["TransducerId" +  PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value = model.GetCurrentTransducer(TChannels.Ch2).NotTemporaryTransducerId;
				}
		}

	/// <summary>
	/// Loads the transducer setup only.
	/// </summary>
	protected virtual void LoadTransducerSetup(IStorageSetup setupFile)
		{
		IStorageOpenSetup setup = null;
		bool setupOpen = false;

		if (setupFile == null)	
			{
			throw new System.ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

		// Open the setup in read mode

		try
			{
			setup = (IStorageOpenSetup)setupFile.Open(System.IO.FileAccess.Read);
			setupOpen = true;
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not open setup file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}

		TransducerParameterGroup channel1TransducerParameterGroup = null;
		TransducerParameterGroup channel2TransducerParameterGroup = null;	
		InputParameterGroup channel1InputParameterGroup = null;
		InputParameterGroup channel2InputParameterGroup = null;	
		
		// IF USING TEMPORARY TRANSDUCERS (TRANSDUCER JUST SELCTED IN THE PROMPT-SETUP SETUP)
		// REPLACE THEM WITH THEIR REAL COUNTER PARTS
		ReplaceTemporaryTransducers();

		// One group of parameters is prepared for each channel - they are treated as belonging together
		channel1TransducerParameterGroup = new TransducerParameterGroup(model.Localization, false, 
			model.InstrumentType, TChannels.Ch1);
		channel2TransducerParameterGroup = new TransducerParameterGroup(model.Localization, false, 
			model.InstrumentType, TChannels.Ch2);

		channel1InputParameterGroup = new InputParameterGroup(model.Localization, false, 
			model.InstrumentType, TChannels.Ch1);
		channel2InputParameterGroup = new InputParameterGroup(model.Localization, false, 
			model.InstrumentType, TChannels.Ch2);

		setup.AddGroup(channel1TransducerParameterGroup);
		setup.AddGroup(channel2TransducerParameterGroup);

		setup.AddGroup(channel1InputParameterGroup);
		setup.AddGroup(channel2InputParameterGroup);

        // Load the parameters from the disk into the collection
			
		try
			{
			// Only the groups added above are read. The cases after it create temporary
			// transducers only for the channels the setup marks as used.
			setup.ReadFromStorageSetupReadOnlyAddedGroups();
        //
		// Insert the transducer sensitivities, correction filters and physical units in the model

        // Only for the channels used
        switch ((ChannelUsed)channel1InputParameterGroup.Parameters["ChannelUsed"].Value)
        {
            case ChannelUsed.Channel1:
                model.CreateTemporaryTransducer(channel1TransducerParameterGroup,
                    (PRIROLOR.BasicEnv.Application.InputEnum)channel1InputParameterGroup.Parameters["Input"].Value,
                    channel1InputParameterGroup.Parameters["Sensitivity"].ValueSingle); break;
            case ChannelUsed.Channel2:
                model.CreateTemporaryTransducer(channel2TransducerParameterGroup,
                    (PRIROLOR.BasicEnv.Application.InputEnum)channel2InputParameterGroup.Parameters["Input" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value,
                    channel2InputParameterGroup.Parameters["Sensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].ValueSingle); break;
            case ChannelUsed.BothChannels:
                model.CreateTemporaryTransducer(channel1TransducerParameterGroup,
        (PRIROLOR.BasicEnv.Application.InputEnum)channel1InputParameterGroup.Parameters["Input"].Value,
        channel1InputParameterGroup.Parameters["Sensitivity"].ValueSingle);
                model.CreateTemporaryTransducer(channel2TransducerParameterGroup,
        (PRIROLOR.BasicEnv.Application.InputEnum)channel2InputParameterGroup.Parameters["Input" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value,
        channel2InputParameterGroup.Parameters["Sensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].ValueSingle); break;
            }
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}
		finally
			{
			// Close the setup file
			if (setupOpen)	
				{
				// The file is closed on both success and failure, but only if it was actually
				// opened.
				setup.Close();
				}
			}
		}

	/// <summary>
	/// see ITemplateModel.Suspend
	/// </summary>
	public virtual void Pause()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelPause);
		measurementMachine.Stop();
		ModelPerformance.End(ModelPerformanceType.TemplateModelPause);
		}

	/// <summary>
    /// Checks if the device is busy with Recording, Calibrating or Verifying. Indicates for example to opens about disk, should the icon be shown an hour-glass...
	/// </summary>
	public virtual bool MeasurementBusy
		{
		get
			{
			return measurementMachine.MeasurementBusy;
			}
		}

	/// <summary>
	/// see ITemplateModel.SaveToProject
	/// </summary>
	public virtual bool SaveToProject(bool shutdown, out bool moveAnnotations)	
		{
		throw new Exception("SaveToProject missing override");
		}

	/// <summary>
	/// see ITemplateModel.SaveToTemplate
	/// </summary>
	public virtual bool SaveToTemplate(IPersistentDataTemplate template)	
		{
		throw new Exception("SaveToTemplate missing override");
		}

	/// <summary>
	/// Save the GPS information by "SaveAs" to another device, report or another appliation in PRIROLOR Connect (Database annotation) 
	/// </summary>
	/// <param name="project"></param>
	public void SaveGpsAnnotation(IPersistentDataProject project)
		{
		GpsData gpsdata = this.measurementMachine.GpsDataFunctionBlock;
		IPersistentDataAnnotation gpsAnnotation = project.Device.AnnotationJob.Annotations["GPS"];

		// double.MinValue means there is no position fix. Without a fix nothing is written and any
		// existing GPS annotations are kept.
		if ((gpsdata != null) && (gpsdata.Outputs.latitude != double.MinValue))
			{
			if (gpsAnnotation != null)
				{
				gpsAnnotation.Delete();
				}

			// Both the device-level and the project-level GPS annotation are deleted, so only the
			// new one remains.
			gpsAnnotation = project.Annotations["GPS"];
			if (gpsAnnotation != null)
				{
				gpsAnnotation.Delete();
				}

			// Always save position since it could have changed since SaveGpsAnnotation(container) was last called
			SaveGpsAnnotation(project, true);
			}
		}

	/// <summary>
	/// Save the GPS information to the given annotation container
	/// </summary>
	/// <param name="container"></param>
	public void SaveGpsAnnotation(IPersistentDataAnnotationContainer container)
		{
		GpsData gpsdata = this.measurementMachine.GpsDataFunctionBlock;
		IPersistentDataAnnotation gpsAnnotation = container.Annotations["GPS"];

		// Without a position fix, an existing annotation is kept instead of being replaced by an
		// empty one.
		if ((gpsdata == null) || (gpsdata.Outputs.latitude == double.MinValue))
			{
			// Without a position only an empty GPS annotation is created, and only if none exists
			if (gpsAnnotation == null)
				{
				SaveGpsAnnotation(container, false);
				}
			}
		else
			{
			if (gpsAnnotation != null)
				{
				gpsAnnotation.Delete();
				}

			SaveGpsAnnotation(container, true);
			}
		}

	/// <summary>
	/// Save the GPS information as a text annotation in the given container
	/// </summary>
	/// <param name="container"></param>
	/// <param name="saveData"></param>
	public void SaveGpsAnnotation(IPersistentDataAnnotationContainer container, bool saveData)
		{
		GpsData gpsdata = this.measurementMachine.GpsDataFunctionBlock;
		IPersistentDataAnnotation gpsAnnotation = container.CreateAnnotationBegin(
			"GPS",
			PersistentDataAnnotationType.Text);

		IStorageFile textDataFile = gpsAnnotation.StorageFile;
		string path = textDataFile.BeginDiskAccess(System.IO.FileAccess.Write);
		// The file is written as UTF-16, and any existing content is overwritten.
		System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false, System.Text.Encoding.Unicode);

		if (saveData)
			{
			double latitude = gpsdata.Outputs.latitude;
			double longitude = gpsdata.Outputs.longitude;

			string longLatStr;
			// Six decimals are used, with the sign replaced by a hemisphere letter. For example,
			// -12.5 becomes "12.500000S".
			string format = "f6";
			if (latitude >= 0)
				{
				longLatStr = latitude.ToString(format) + "N";
				}
			else
				{
				longLatStr = Math.Abs(latitude).ToString(format) + "S";
				}

			if (longitude >= 0)
				{
				longLatStr += " " + longitude.ToString(format) + "E";
				}
			else
				{
				longLatStr += " " + Math.Abs(longitude).ToString(format) + "W";
				}

			sw.WriteLine(model.Localization.GetString("GUI.GPS.Position") + ": " + longLatStr);
			sw.WriteLine(model.Localization.GetString("GUI.GPS.Altitude") + ": " + gpsdata.Outputs.altitude.ToString("f1"));
			// An error above 999 is written as an empty value.
			if (gpsdata.Outputs.positionError <= 999)
				{
				sw.WriteLine(model.Localization.GetString("GUI.GPS.PositionError") + ": " + gpsdata.Outputs.positionError.ToString("f1"));
				}
			else
				{
				sw.WriteLine(model.Localization.GetString("GUI.GPS.PositionError") + ": ");
				}
			}
		else
			{
			sw.WriteLine(model.Localization.GetString("GUI.GPS.Position") + ": ");
			sw.WriteLine(model.Localization.GetString("GUI.GPS.Altitude") + ": ");
			sw.WriteLine(model.Localization.GetString("GUI.GPS.PositionError") + ": ");
			}

		// If an exception is thrown between opening and this line, the writer is not closed and
		// the annotation is never ended.
		sw.Close();
		textDataFile.EndDiskAccess(true);
		
		gpsAnnotation.CreateAnnotationEnd();
		}

	/// <summary>
	/// see ITemplateModel.ClipboardState
	/// </summary>
	public virtual ClipBoardState ClipboardState
		{
		get
			{
			return ClipBoardState.Empty;
			}
		}

	/// <summary>
	/// ITemplateModel.ShouldLoadLastProject
	/// </summary>
	public virtual bool ShouldLoadLastProject(IPersistentDataProject lastProject)
		{
		if (lastProject != null)
			{
			return true;
			}

		return false;
		}

	/// <summary>
	/// see ITemplateModel.Start
	/// </summary>
	public virtual void Start()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStart);
		
		// Start up the measurement machine. It will control the frontend and start asynchronous collection of data
		// Needed for level meter display
		measurementMachine.StartUp();

		ModelPerformance.End(ModelPerformanceType.TemplateModelStart);
		}

	/// <summary>
	/// see ITemplateModel.Stop
	/// </summary>
	public virtual void Stop()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStop);
		measurementMachine.Stop();
		ModelPerformance.End(ModelPerformanceType.TemplateModelStop);
		}

	/// <summary>
	/// Starts calibration.
	/// </summary>
	public virtual void StartCalibration()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStartCalibration);
		measurementMachine.StartCalibration();
		ModelPerformance.End(ModelPerformanceType.TemplateModelStartCalibration);
		}

	/// <summary>
	/// Continues a calibration after an Exposure Time had to be changed.
	/// </summary>
	public virtual void ContinueCalibration()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStartCalibration);
		measurementMachine.ContinueCalibration();
		ModelPerformance.End(ModelPerformanceType.TemplateModelStartCalibration);
		}

	/// <summary>
	/// Starts conditioning signal calibration.
	/// </summary>
	public virtual void StartCICCalibration(object typeOfCIC)
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStartCalibration);
		measurementMachine.StartCICCalibration((CICType)typeOfCIC);
		ModelPerformance.End(ModelPerformanceType.TemplateModelStartCalibration);
		}
	/// <summary>
	/// Stops conditioning signal calibration.
	/// </summary>
	public virtual void StopCICCalibration()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStopCalibration);
		measurementMachine.StopCICCalibration();
		ModelPerformance.End(ModelPerformanceType.TemplateModelStopCalibration);
		}

	/// <summary>
	/// Stops calibration, due to timeout
	/// </summary>
	public virtual void StopCalibration()
		{
		ModelPerformance.Start(ModelPerformanceType.TemplateModelStopCalibration);
		measurementMachine.StopCalibration();
		ModelPerformance.End(ModelPerformanceType.TemplateModelStopCalibration);
		}

	/// <summary>
	/// see ITemplateModel.Suspend
	/// </summary>
	public virtual void Suspend()
		{
		measurementMachine.Suspend();
		}

	/// <summary>
	/// see ITemplateModel.UnSuspend
	/// </summary>
	public virtual void UnSuspend()
		{
		measurementMachine.UnSuspend();
		}

	/// <summary>
	/// see ITemplateModel.CpuInstanteniousLoad
	/// </summary>
	/// <returns></returns>
	public virtual float[] CpuInstantaneousLoad()
		{
		float[] instantaneousCpuLoad = new float[3];

		instantaneousCpuLoad[0] = measurementMachine.DisplayBufferCpuInstantaneousLoad;
		instantaneousCpuLoad[1] = measurementMachine.SoundCpuInstantaneousLoad;
		instantaneousCpuLoad[2] = measurementMachine.FrontendCpuInstantaneousLoad;
		
		return instantaneousCpuLoad;
		}

	/// <summary>
	/// see ITemplateModel.CreateAnnotation
	/// </summary>
	public virtual IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type,
        IPersistentDataAnnotationContainer container, DateTimeZone dateTimeZone)
		{
		// CurrentProfileAnnotationContainer must be a valid index into the array, which starts
		// with a single null entry.
		return measurementMachine.CreateAnnotation(type, container, profileContainerAnnotations[CurrentProfileAnnotationContainer], dateTimeZone);
		}

	/// <summary>
	/// see ITemplateModel.CreateSoundAnnotation
	/// </summary>
	public virtual IPersistentDataAnnotation CreateSoundAnnotation(DateTimeZone dateTimeZone)
		{
		return measurementMachine.CreateSoundAnnotation(profileContainerAnnotations[CurrentProfileAnnotationContainer], dateTimeZone);
		}

	/// <summary>
	/// see ITemplateModel.SoundMarker
	/// </summary>
	public virtual void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
		{
		measurementMachine.SoundMarker(annotation, dateTimeZone);
		}

	public virtual void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, DateTimeZone startTime, DateTimeZone stopTime)
		{
		measurementMachine.SoundMarkerDragSelect(annotation, startTime, stopTime);
		}

    #endregion

        #region MarkerCointainters & profilecontainers

    /// <summary>
    /// see ITemplateModel.CurrentProfile
    /// </summary>
    public virtual int CurrentProfileAnnotationContainer
        {
        get
            {
            return currentProfileAnnotationContainer;
            }
        set
            {
            currentProfileAnnotationContainer = value;
            }
        }
    
    /// <summary>
    /// see ITemplateModel.Profiles
    /// </summary>
    public virtual PersistentDataProfileAnnotationContainer[] ProfileAnnotationContainers
        {
        get
            {
            return profileContainerAnnotations;
            }
        }
    #endregion

	#region Project, template and setup

	/// <summary>
	/// see ITemplateModel.CompletedLoadFromProject()
	/// </summary>
	public virtual void CompletedLoadFromProject(IPersistentDataProject project)
		{
		currentProjectIsSaved = true;
		}

	#endregion

	#region Misc

	public bool SuspendUpdate
		{
		get
			{
			return suspendUpdate;
			}
		}

	public bool Active
		{
		get
			{
			return active;
			}

		set
			{
			active = value;
			}
		}

	public virtual bool SaveMetadata()
		{
		return true;
		}

	public bool IgnoreSetupLocked
		{
		get
			{
			return ignoreSetupLocked;
			}

		set
			{
			ignoreSetupLocked = value;
			}
		}

	public bool LoadingSetup
		{
		get
			{
			return loadingSetup;
			}
		set
			{
			loadingSetup = value;
			}
		}

	#endregion

	#region Derived class properties

	public virtual string UsingFrontend
		{
		get
			{
			throw new Exception("UsingFrontend missing override");
			}
		}

	public virtual bool CurrentProjectIsSaved
		{
		get
			{
			return currentProjectIsSaved;
			}
		set
			{
			currentProjectIsSaved = value;
			}
		}

	public virtual BasicEnvTemplateModel TemplateModelType
		{
		get
			{
			return templateModelType;
			}
		set
			{
			templateModelType = value;
			}
		}

	#endregion

	#region Functions that must be overwritten in descendant classes
	/// <summary>
	/// Adds the User Interface template (a Supervisor project) before saving 
	/// the templates as templates (not project).
	/// </summary>
	/// <returns>"true" if successful, otherwise "false".</returns>
	public virtual bool AddUITemplateToTemporaryProject()
		{
		throw new NotSupportedException("BasicEnvModel.AddUITemplateToTemporaryProject - method must be implemented by derived class (not generally applicable)");
		}
		
	/// <summary>
	/// Save the template setup - call the model specific "DoSaveSetup" method ...
	/// </summary>
	public virtual void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
		{
		throw new NotSupportedException("BasicEnvModel.SaveSetup - method must be implemented by derived class (not generally applicable)");
		}

	/// <summary>
	/// Save useful output results to the setup file.
	/// </summary>
	public virtual void SaveTotalParameterRecording()
		{
		throw new NotSupportedException("BasicEnvModel.SaveTotalParameterRecording - method must be implemented by derived class (not generally applicable)");
		}


	/// <summary>
	/// Resumes the update of output parameters
	/// </summary>
	/// <returns>"true" if storing the output parameters to setup file, otherwise "false".</returns>
	public virtual void PostProcessingResumeUpdate(bool save)
		{
		suspendUpdate = false;
		}

	/// <summary>
	/// Suspends the update of parameter collection.
	/// </summary>
	public virtual void PostProcessingSuspendUpdate()
		{
		suspendUpdate = true;
		}

	#endregion


    /// <summary>
    /// Send ON or OFF to the AnalogSignalOutputIndex 2
    /// If it is not available we should return false
    /// </summary>
    /// <value>true of false</value>
    public virtual bool TestSignal
        {
        get { return measurementMachine.TestSignal; }
        set { measurementMachine.TestSignal = value; }
        }

	public virtual string[] RequiredLicense
		{
		get
			{
			throw new Exception("RequiredLicense override missing");
			}
		}

	#region Protected and Private functions

	protected string[] AddSoundRecording(string[] inValue)
		{
		int length;
		if (inValue == null)
			{
			length = 1;
			}
		else
			{
			length = inValue.Length + 1;
			}

		string[] licenses = new string[length];

		for (int i = 0; i < length - 1; i++)
			{
			licenses[i] = inValue[i];
			}

		// The licence string is always appended after a copy of the incoming entries. A null input
		// gives an array of length one.
		licenses[length - 1] = "BZ7226";

		return licenses;
		}

	protected string[] AddToneAssessment(string[] inValue)
		{
		int length;
		if (inValue == null)
			{
			length = 1;
			}
		else
			{
			length = inValue.Length + 1;
			}

		string[] licenses = new string[length];

		for (int i = 0; i < length - 1; i++)
			{
			licenses[i] = inValue[i];
			}

		licenses[length - 1] = "BZ7231";

		return licenses;
		}

    /// <summary>
    /// Feed output parameters to a Parameter Array group and add the Parameter Array group to the IParameterCollection
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
	/// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddResultOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName, string name, 
		int count, PRIROLOR.Platform.Utility.ParameterDataType dataType, PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput)
		{
		IParameter newParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, name, count, dataType, unit, unitOutput, false);

		// The group array must already exist. The new parameter is still left added to both
		// collections when this throws.
		IParameterArray groupParameter = outputParameters[groupName] as IParameterArray;

		if (groupParameter == null)
			{
			throw new ArgumentException(string.Format("CreateAddResultOutputParameter - 'group' parameter: '{0}' does not exist", groupName));
			}

		((UserObject)newParameter.UserObject).GroupParameter = groupParameter;

		return newParameter;
		}

    /// <summary>
    /// Feed output parameters to a Parameter Array group and add the Parameter Array group to the IParameterCollection
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
	/// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="type">the enum parameter type  or null if no enum</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddResultOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName, string name, 
		int count, PRIROLOR.Platform.Utility.ParameterDataType dataType, PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, System.Type type)
		{
		IParameter newParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, name, count, dataType, unit, unitOutput, false, type);

		IParameterArray groupParameter = outputParameters[groupName] as IParameterArray;

		if (groupParameter == null)
			{
			throw new ArgumentException(string.Format("CreateAddResultOutputParameter - 'group' parameter: '{0}' does not exist", groupName));
			}

		((UserObject)newParameter.UserObject).GroupParameter = groupParameter;

		return newParameter;
		}

	// Create a new parameter and add it to the IParameterCollection
    /// <summary>
    /// 
    /// </summary>
    /// <param name="name">name of the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
    /// <param name="outputParameters">IParameterCollection containing new parameters to record</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddSimpleOutputParameter(
		PRIROLOR.Platform.Utility.ILocalizationManager localiztionManager,
        PRIROLOR.Platform.Utility.IParameterCollection parameters,
		PRIROLOR.Platform.Utility.IParameterCollection outputParameters,
		string name,
		int count,
		PRIROLOR.Platform.Utility.ParameterDataType dataType,
		PRIROLOR.Platform.Utility.IUnit unit,
		PRIROLOR.Platform.Utility.IUnit unitOutput)
		{
		return CreateAddSimpleOutputParameter(localiztionManager, parameters, outputParameters, name, count, dataType, unit, unitOutput, false);
        }

    /// <summary>
    /// Create a new parameter without a unit and add it to the IParameterCollection
    /// </summary>
    /// <param name="name">name of the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddSimpleOutputParameter(
		PRIROLOR.Platform.Utility.ILocalizationManager localiztionManager,
        PRIROLOR.Platform.Utility.IParameterCollection parameters,
		PRIROLOR.Platform.Utility.IParameterCollection outputParameters,
		string name,
		int count,
		PRIROLOR.Platform.Utility.ParameterDataType dataType)
		{
		return CreateAddSimpleOutputParameter(localiztionManager, parameters, outputParameters, name, count, dataType, null, null, false);
        }

    /// <summary>
    /// Create a new parameter and add it to the IParameterCollection
    /// </summary>
    /// <param name="name">name of the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
	/// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="outputParameters">IParameterCollection containing new parameters to record</param>
	/// <param name="isTimeHistory">should parameter be time history</param>
	/// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddSimpleOutputParameter(
		PRIROLOR.Platform.Utility.ILocalizationManager localizationManager,
		PRIROLOR.Platform.Utility.IParameterCollection parameters,
		PRIROLOR.Platform.Utility.IParameterCollection outputParameters,
        string name,
        int count,
        PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit,
        PRIROLOR.Platform.Utility.IUnit unitOutput,
		bool isTimeHistory)
		{
		IParameter newParameter = CreateOutputParameter(localizationManager, name, count, dataType, unit, unitOutput, isTimeHistory);

		parameters.Add(newParameter);
		outputParameters.Add(newParameter);
		return newParameter;
		}

	// Create a new parameter and add it to the IParameterCollection
    /// <summary>
	/// Create a new parameter and add it to the IParameterCollection
    /// </summary>
    /// <param name="name">name of the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
	/// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="outputParameters">IParameterCollection containing new parameters to record</param>
	/// <param name="isTimeHistory">should parameter be time history</param>
	/// <param name="type">the enum parameter type  or null if no enum</param>
	/// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddSimpleOutputParameter(
		PRIROLOR.Platform.Utility.ILocalizationManager localizationManager,
		PRIROLOR.Platform.Utility.IParameterCollection parameters,
		PRIROLOR.Platform.Utility.IParameterCollection outputParameters,
        string name,
        int count,
        PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit,
        PRIROLOR.Platform.Utility.IUnit unitOutput,
		bool isTimeHistory,
		System.Type type)
		{
		IParameter newParameter = CreateOutputParameter(localizationManager, name, count, dataType, unit, unitOutput, isTimeHistory, BasicEnvModel.DefaultTimeHistoryCapacity, type);

		parameters.Add(newParameter);
		outputParameters.Add(newParameter);
		return newParameter;
		}

	// Create a new parameter and feed to a ParameterArray and add the Parameter array to the IParameterCollection
    /// <summary>
    /// 
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="groupIndex">index in the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddToGroupOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName,
		string name, OutputParameterGroupIndex groupIndex, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput)
		{
		return CreateAddToGroupOutputParameter(model, parameters, outputParameters, groupName, name, groupIndex, count, dataType, unit, unitOutput, false);
		}

	// Create a new parameter and feed to a ParameterArray and add the Parameter array to the IParameterCollection
    /// <summary>
    /// 
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="groupIndex">index in the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="isTimeHistory">should parameter be time history</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddToGroupOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName,
		string name, OutputParameterGroupIndex groupIndex, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory)
		{
		return CreateAddToGroupOutputParameter(model, parameters, outputParameters, groupName, name, groupIndex, count, dataType, unit, unitOutput, isTimeHistory, DefaultTimeHistoryCapacity, null);
		}

	// Create a new parameter and feed to a ParameterArray and add the Parameter array to the IParameterCollection
    /// <summary>
    /// 
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="groupIndex">index in the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="isTimeHistory">should parameter be time history</param>
	/// <param name="capacity">size of time history</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddToGroupOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName,
		string name, OutputParameterGroupIndex groupIndex, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory, int capacity)
		{
		return CreateAddToGroupOutputParameter(model, parameters, outputParameters, groupName, name, groupIndex, count, dataType, unit, unitOutput, isTimeHistory, capacity, null);
		}

	// Create a new parameter and feed to a ParameterArray and add the Parameter array to the IParameterCollection
    /// <summary>
    /// 
    /// </summary>
	/// <param name="model"></param>
	/// <param name="parameters"></param>
    /// <param name="outputParameters">IParemterCollection containing parameters to reuse and new parameters to record</param>
    /// <param name="groupName">name of the array</param>
    /// <param name="name">name of the parameter</param>
    /// <param name="groupIndex">index in the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="isTimeHistory">should parameter be time history</param>
	/// <param name="capacity">size of time history</param>
	/// <param name="type">the enum parameter type  or null if no enum</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddToGroupOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, string groupName,
		string name, OutputParameterGroupIndex groupIndex, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory, int capacity, System.Type type)
		{
		IParameter newParameter = CreateOutputParameter(model.Localization, name, count, dataType, unit, unitOutput, isTimeHistory, capacity, type);

		IParameterArray groupParameter = outputParameters[groupName] as IParameterArray;

		// This throws NullReferenceException if the group has not been created first, or if it is
		// not an IParameterArray.
		groupParameter[(int)groupIndex] = newParameter;
		parameters.Add(newParameter);
		outputParameters.Add(newParameter);
		((UserObject)newParameter.UserObject).GroupParameter = groupParameter;

		return newParameter;
		}

	// Create a new parameter of type nan - used as container for groups
    /// <summary>
    /// 
    /// </summary>
	/// <param name="model"></param>
    /// <param name="parameters">IParemterCollection to contain the new parameter</param>
    /// <param name="name">name of the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateAddGroupOutputParameter(ITemplateModelSupport model, IParameterCollection parameters, string name, PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput)
		{
		IParameter newParameter = CreateOutputParameter(model.Localization, name, 1, ParameterDataType.Array, unit, unitOutput, false);

		parameters.Add(newParameter);
		return newParameter;
		}

    /// <summary>
    /// 
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="type"></param>
    /// <param name="group"></param>
    /// <param name="displayType"></param>
	internal static void AddBasicEnvUserObjectInfo(IParameter parameter, EParameterType type, EParameterGroup group, EDisplayType displayType)
		{
		UserObject userObject = (UserObject)parameter.UserObject;
		userObject.ParameterType = (int)type;
		userObject.ParameterGroup = group;
		userObject.DisplayType = displayType;

        BasicEnvUserObject specificUserObject = (BasicEnvUserObject)userObject.SpecificUserObject;
        specificUserObject.BaseLocalName = parameter.Name;
		}

    /// <summary>
    /// 
    /// </summary>
    /// <param name="parameter"></param>
	/// <param name="CursorParameter"></param>
    /// <param name="BroadBandParameterAC"></param>
    /// <param name="BroadBandParameterCZ"></param>
	internal static void AddUserObjectInfo(IParameter parameter, string CursorParameter, string BroadBandParameterAC, string BroadBandParameterCZ)
        {
        UserObject userObject = (UserObject)parameter.UserObject;
		userObject.CursorParameter = CursorParameter;
		userObject.BroadBandParameterAC = BroadBandParameterAC;
		userObject.BroadBandParameterCZ = BroadBandParameterCZ;
        }

	/// <summary>
	/// 
	/// </summary>
	/// <param name="parameter"></param>
	/// <param name="CursorParameter"></param>
	/// <param name="NoOfDecimals"></param>
	internal static void AddUserObjectInfo(IParameter parameter, string CursorParameter, int NoOfDecimals)
		{
		UserObject userObject = (UserObject)parameter.UserObject;
		userObject.CursorParameter = CursorParameter;
		userObject.DigitsAfterDecimal = NoOfDecimals;
		userObject.BroadBandParameterAC = null;
		userObject.BroadBandParameterCZ = null;	
		}

    /// <summary>
    /// Create a new parameter - will not be saved
    /// </summary>
    /// <param name="name">name of the array</param>
    /// <param name="count">size of the array</param>
    /// <param name="dataType">type of data in the array</param>
    /// <param name="unit">the unit for the object</param>
    /// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
    /// <returns>the newly created Parameter</returns>
	internal static IParameter CreateOutputParameter(PRIROLOR.Platform.Utility.ILocalizationManager localizationManager, string name, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
        PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory)
		{
		return CreateOutputParameter(localizationManager, name, count, dataType, unit, unitOutput, isTimeHistory, DefaultTimeHistoryCapacity);
		}

	/// <summary>
	/// Create a new parameter - will not be saved
	/// </summary>
	/// <param name="name">name of the array</param>
	/// <param name="count">size of the array</param>
	/// <param name="dataType">type of data in the array</param>
	/// <param name="unit">the unit for the object</param>
	/// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="capacity">size of time history</param>
	/// <returns>the newly created Parameter</returns>
	internal static IParameter CreateOutputParameter(
		PRIROLOR.Platform.Utility.ILocalizationManager localizationManager, 
		string name, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
		PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory, int capacity)
		{
		return CreateOutputParameter(localizationManager, name, count, dataType, unit, unitOutput, isTimeHistory, capacity, null);
		}

	/// <summary>
	/// Create a new parameter - will not be saved
	/// </summary>
	/// <param name="name">name of the array</param>
	/// <param name="count">size of the array</param>
	/// <param name="dataType">type of data in the array</param>
	/// <param name="unit">the unit for the object</param>
	/// <param name="unitOutput">the output unit - the unit that will be used for display purpose</param>
	/// <param name="capacity">size of time history</param>
	/// <param name="type">the enum parameter type  or null if no enum</param>
	/// <returns>the newly created Parameter</returns>
	internal static IParameter CreateOutputParameter (
		PRIROLOR.Platform.Utility.ILocalizationManager localizationManager, 
		string name, int count, PRIROLOR.Platform.Utility.ParameterDataType dataType,
		PRIROLOR.Platform.Utility.IUnit unit, PRIROLOR.Platform.Utility.IUnit unitOutput, bool isTimeHistory, int capacity, System.Type type)
		{
		IParameter newParameter;
		if (isTimeHistory)
			{
			PRIROLOR.Platform.Utility.IParameterTimeHistory newTimeHistoryParameter = ParameterFactory.CreateTimeHistoryParameter(
				name, dataType, count > 0 ? 1 : 0, capacity);
			newTimeHistoryParameter.Synchronized = true;
			newTimeHistoryParameter.Period = oneSecondTimeSpan;
			newParameter = newTimeHistoryParameter;
			}
		else if (dataType == PRIROLOR.Platform.Utility.ParameterDataType.Enum)
			{
			newParameter = ParameterFactory.CreateEnumParameter(name, 0, type);
			}
		else
			{
			newParameter = ParameterFactory.CreateParameter(name, dataType, count > 0 ? 1 : 0, true);
			}

        newParameter.UserObject = new UserObject();

		switch(dataType)
			{
			case PRIROLOR.Platform.Utility.ParameterDataType.TimeSpan :
			case PRIROLOR.Platform.Utility.ParameterDataType.DateTimeZone :
					{
					break;
					}

			default : 
					{
					// Time, DateTimeZone and DateTime parameters get no units.
					if (dataType != ParameterDataType.DateTime)
						{
						newParameter.UnitOutput = unitOutput;
						newParameter.Unit = unit;
						}
					break;
					}
			}

		// do the localization
		if (localizationManager != null)
			{
			// The suffixes are stripped, so for example "Lx-Profile" is localized as "Lx". The
			// BasicEnvUserObject below also receives the stripped name.
			name = name.Replace(ProfileNameSuffix, "");
			name = name.Replace(GroupNameSuffix, "");
			name = name.Replace(ResultNameSuffix, "");
			localizationManager.Localize(newParameter, name);
			}

		if (count == 0)
			{
			if (ParameterUtil.IsIntegralDataType(dataType))
				{
				// A scalar integral parameter is marked undefined with Int16.MinValue. Other
				// scalar types keep whatever undefined value the factory gave them.
				newParameter.UndefinedValue = Int16.MinValue;
				}
			}
		else
			{
			// Redefining arrays has been flattened to a single instance
			newParameter.AlwaysUpdate = true;

			count = 1;
			object undefValue = null;
			switch (dataType)
				{
				case ParameterDataType.Int16 :
					// Types other than Half, Int32 and Double are left with a null undefined
					// value.
					undefValue = new Int16[count];
					break;
				case ParameterDataType.Int32 :
					undefValue = new Int32[count];
					break;
				case ParameterDataType.Double :
					undefValue = new Double[count];
					break;
				}
			newParameter.UndefinedValue = undefValue;
			}

		newParameter.Undefined = true;

		// init Parameter for validation
		newParameter.Validating = false;
		newParameter.Enabled = true;

		UserObject userObject = (UserObject)newParameter.UserObject;
        userObject.SpecificUserObject = new BasicEnvUserObject(name);

		return newParameter;
		}

	/// <summary>
	/// Create a collection of the model output parameters
	/// </summary>
	public static void CreateSaveParameters(
		ITemplateModelSupport model, 
		IParameterCollection parameters, 
		IParameterCollection outputParameters)
		{
		// Parameters group holding the elapsed time
		CreateAddGroupOutputParameter(model, outputParameters, "ElapsedTime-Group", null, null);

		IParameter newParameter = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ElapsedTime-Group", "ElapsedTime", OutputParameterGroupIndex.Total,
			0, ParameterDataType.TimeSpan,
			ModelUnits.UnitSecond, null);
		// Localization and the user object are set again after creation, using the full name
		// without suffix stripping, because these names carry no suffix.
		newParameter.UndefinedValue = TimeSpan.Zero;
		model.Localization.Localize(newParameter, newParameter.Name);
		((UserObject)newParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(newParameter.Name);

		// Parameters group holding the start time

		DateTimeZone undefinedValue = new DateTimeZone(DateTime.MinValue, PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.GetTimeZoneByIndex(1), false);
		CreateAddGroupOutputParameter(model, outputParameters, "StartDateTime-Group", null, null);

		// Start of measurement (profile) period 
		newParameter = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StartDateTime-Group", "StartDateTime", OutputParameterGroupIndex.Total,
			0, ParameterDataType.DateTimeZone,
			null, null);
		((UserObject)newParameter.UserObject).ParameterGroup = EParameterGroup.HouseKeeping;

		newParameter.UndefinedValue = undefinedValue;
		model.Localization.Localize(newParameter, newParameter.Name);
		((UserObject)newParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(newParameter.Name);

		// Parameters group holding the stop time
		CreateAddGroupOutputParameter(model, outputParameters, "StopDateTime-Group", null, null);

		// Stop of measurement (profile) period 
		newParameter = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StopDateTime-Group", "StopDateTime", OutputParameterGroupIndex.Total,
			0, ParameterDataType.DateTimeZone,
			null, null);
		((UserObject)newParameter.UserObject).ParameterGroup = EParameterGroup.HouseKeeping;

		newParameter.UndefinedValue = undefinedValue;
		model.Localization.Localize(newParameter, newParameter.Name);
		((UserObject)newParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(newParameter.Name);

		// Create Overload parameter.
		string momentaryOverload = "MomentaryOverload";
		IParameter OverloadPar;
		OverloadPar = ParameterFactory.CreateScalarParameter(momentaryOverload, PRIROLOR.Platform.Utility.ParameterDataType.Boolean, false, true);
		OverloadPar.UserObject = new UserObject();
		OverloadPar.UndefinedValue = false;
		OverloadPar.Value = false;
		OverloadPar.Validating = false;
		OverloadPar.Undefined = true;
		((UserObject)OverloadPar.UserObject).SpecificUserObject = new BasicEnvUserObject(OverloadPar.Name);
		parameters.Add(OverloadPar);
		outputParameters.Add(OverloadPar);

		// Parameters group for persistent overload
		CreateAddGroupOutputParameter(model, outputParameters, "PersistentOverload-Group", null, null);

		IParameter persistentOverload = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PersistentOverload-Group", "PersistentOverload", OutputParameterGroupIndex.Total,
			0, ParameterDataType.Boolean,
			null, null);
		persistentOverload.UndefinedValue = false;
		persistentOverload.Value = false;
		persistentOverload.Validating = false;
		persistentOverload.Undefined = true;
		((UserObject)persistentOverload.UserObject).SpecificUserObject = new BasicEnvUserObject(persistentOverload.Name);

		// Create Default value for Tone assessmens - only 2270
		newParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ToneAssessmentLicense",
			0, ParameterDataType.Boolean,
			null, null);
		newParameter.UndefinedValue = false;
		newParameter.Value = false;
		}

	/// <summary>
	/// Create a collection of the model output parameters
	/// </summary>
	public static void CreateNoSaveNoiseParameters(
			PRIROLOR.Platform.Utility.ILocalizationManager localizationManager,
		PRIROLOR.Platform.Utility.IParameterCollection parameters, 
		PRIROLOR.Platform.Utility.IParameterCollection outputParameters)
		{
		IParameter NC_CurveParameter = CreateAddSimpleOutputParameter(localizationManager, 
			parameters, outputParameters, "NC_Curve", 
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNumber100, ModelUnits.UnitNoUnit);

		// DSP will not calculate the NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NC_CurveValue = new short[36];
		// All 36 bands are filled with short.MinValue. A band the DSP leaves unset then shows as
		// undefined.
		for (int i = 0; i < 36; i++)
			{
			NC_CurveValue[i] = short.MinValue;
			}

		NC_CurveParameter.SetValue(NC_CurveValue);

		IParameter NC_Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NC",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
		NC_Parameter.UndefinedValue = Int16.MinValue;
		localizationManager.Localize(NC_Parameter, NC_Parameter.Name);

		IParameter NCDecisiveBandParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCDecisiveBand",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Double,
			ModelUnits.UnitHz, ModelUnits.UnitHz);
		NCDecisiveBandParameter.UndefinedValue = Double.MinValue;
		localizationManager.Localize(NCDecisiveBandParameter, NCDecisiveBandParameter.Name);

		IParameter NR_CurveParameter = CreateAddSimpleOutputParameter(localizationManager,
			 parameters, outputParameters, "NR_Curve",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NR_CurveValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NR_CurveValue[i] = short.MinValue;
			}

		NR_CurveParameter.SetValue(NR_CurveValue);

		IParameter NR_Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NR",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
		NR_Parameter.UndefinedValue = Int16.MinValue;
		localizationManager.Localize(NR_Parameter, NR_Parameter.Name);

		IParameter NRDecisiveBandParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NRDecisiveBand",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Double,
			ModelUnits.UnitHz, ModelUnits.UnitHz);
		NRDecisiveBandParameter.UndefinedValue = Double.MinValue;
		localizationManager.Localize(NRDecisiveBandParameter, NRDecisiveBandParameter.Name);

		// RC
		IParameter RC_ReferenceParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC_Reference",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the RC/NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] RC_ReferenceValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			RC_ReferenceValue[i] = short.MinValue;
			}

		RC_ReferenceParameter.SetValue(RC_ReferenceValue);

		IParameter RC_RumblyParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC_Rumbly",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the RC/NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] RC_RumblyValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			RC_RumblyValue[i] = short.MinValue;
			}

		RC_RumblyParameter.SetValue(RC_RumblyValue);

		IParameter RC_HissyParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC_Hissy",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the RC/NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] RC_HissyValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			RC_HissyValue[i] = short.MinValue;
			}

		RC_HissyParameter.SetValue(RC_HissyValue);

		IParameter RC_RV1Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC_RV1",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the RC/NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] RC_RV1Value = new short[36];
		for (int i = 0; i < 36; i++)
			{
			RC_RV1Value[i] = short.MinValue;
			}

		RC_RV1Parameter.SetValue(RC_RV1Value);

		IParameter RC_RV2Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC_RV2",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the RC/NR/NC if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] RC_RV2Value = new short[36];
		for (int i = 0; i < 36; i++)
			{
			RC_RV2Value[i] = short.MinValue;
			}

		RC_RV2Parameter.SetValue(RC_RV2Value);

		IParameter RCParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RC",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
		RCParameter.UndefinedValue = Int16.MinValue;

		IParameter RCCriteriaParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "RCCriteria",
			0, PRIROLOR.Platform.Utility.ParameterDataType.String,
			null, null);
		RCCriteriaParameter.UndefinedValue = "---";

		// NCB
		IParameter NCB_ReferenceParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB_Reference",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NCB if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NCB_ReferenceValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NCB_ReferenceValue[i] = short.MinValue;
			}

		NCB_ReferenceParameter.SetValue(NCB_ReferenceValue);

		IParameter NCB_RumblyParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB_Rumbly",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NCB if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NCB_RumblyValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NCB_RumblyValue[i] = short.MinValue;
			}

		NCB_RumblyParameter.SetValue(NCB_RumblyValue);

		IParameter NCB_HissyParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB_Hissy",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NCB if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NCB_HissyValue = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NCB_HissyValue[i] = short.MinValue;
			}

		NCB_HissyParameter.SetValue(NCB_HissyValue);

		IParameter NCB_RV1Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB_RV1",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NCB if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NCB_RV1Value = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NCB_RV1Value[i] = short.MinValue;
			}

		NCB_RV1Parameter.SetValue(NCB_RV1Value);

		IParameter NCB_RV2Parameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB_RV2",
			36, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);

		// DSP will not calculate the NCB if the settings is LIN.
		// Since the DSP wants to use int16[] we cant set it undefined so lets
		// handle it in G2 ourselfs
		short[] NCB_RV2Value = new short[36];
		for (int i = 0; i < 36; i++)
			{
			NCB_RV2Value[i] = short.MinValue;
			}

		NCB_RV2Parameter.SetValue(NCB_RV2Value);

		IParameter NCBParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCB",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitNoUnit, ModelUnits.UnitNumber100);
		NCBParameter.UndefinedValue = Int16.MinValue;

		IParameter NCBCiteriaParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "NCBCriteria",
			0, PRIROLOR.Platform.Utility.ParameterDataType.String,
			null, null);
		NCBCiteriaParameter.UndefinedValue = "---";

		IParameter loudnessParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "Loudness",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Double,
			ModelUnits.UnitSone, ModelUnits.UnitSone);
		loudnessParameter.UndefinedValue = Double.MinValue;
		localizationManager.Localize(loudnessParameter, loudnessParameter.Name);

		IParameter loudnessLevelParameter = CreateAddSimpleOutputParameter(localizationManager, parameters, outputParameters, "Loudness_Level",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Double,
			ModelUnits.UnitPhon, ModelUnits.UnitPhon);
		loudnessLevelParameter.UndefinedValue = Double.MinValue;
		localizationManager.Localize(loudnessLevelParameter, loudnessLevelParameter.Name);

		}

	/// <summary>
	/// Create nosave parameters
	/// </summary>
	public static void CreateNoSaveParameters(
		ITemplateModelSupport model, 
		IParameterCollection parameters,
		IParameterCollection outputParameters)
		{
		IParameter curveVOMMParameter = ParameterFactory.CreateScalarParameter("MeasState", PRIROLOR.Platform.Utility.ParameterDataType.Enum,
			States.Paused, States.Running, States.Stopped, States.WaitForTrigger, States.BuildUp, States.Escape,
			States.Stored, States.Halted, States.wfstore, States.wfpause, States.ptReached, States.Autorange,
			States.Error, States.RunningCalib, States.wfpauseStore, States.NextFrequency, States.PausedBeforeStore,
			States.RunningScan2, States.ptReachedScan2, States.Scan1Done, States.Scan2Done, States.AutorangeEnding);
		curveVOMMParameter.UserObject = new UserObject();
		// Later calls such as those on model.Localization and model.PersistentData use model
		// without a check, so a null model still throws.
		if (model != null)
			{
			model.Localization.Localize(curveVOMMParameter, curveVOMMParameter.Name);
			}
		curveVOMMParameter.Undefined = true;
		((UserObject)curveVOMMParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
		parameters.Add(curveVOMMParameter);
		outputParameters.Add(curveVOMMParameter);

		// Create a FeedBack parameter  - info to FrontPanel
		IParameter feedBackParameter = ParameterFactory.CreateScalarParameter("FeedBack", PRIROLOR.Platform.Utility.ParameterDataType.Enum,
			FeedBack.NoFunction,
			FeedBack.Recording,
			FeedBack.Pause,
			FeedBack.BackErase,
			FeedBack.Reset,
			FeedBack.Start,
			FeedBack.Continue,
			FeedBack.Store,
			FeedBack.PauseBackErase,
			FeedBack.PresetPause,
			FeedBack.ResetStart,
			FeedBack.PauseStore,
			FeedBack.BackEraseSI,
			FeedBack.PauseBackEraseSI,
			FeedBack.NoFeedBack);
		feedBackParameter.UserObject = new UserObject();
		if (model != null)
			{
			model.Localization.Localize(feedBackParameter, feedBackParameter.Name);
			}
		feedBackParameter.Undefined = true;
		((UserObject)feedBackParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
		parameters.Add(feedBackParameter);
		outputParameters.Add(feedBackParameter);

		// Create the remaining measurement time parameter
		IParameter timeRemaining = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "TimeRemaining",
			0, PRIROLOR.Platform.Utility.ParameterDataType.TimeSpan,
			ModelUnits.UnitSecond, null);

		((UserObject)timeRemaining.UserObject).ParameterGroup = EParameterGroup.HouseKeeping;

		AddUserObjectInfo(timeRemaining, timeRemaining.Name, null, null);

		IParameter soundBufferStartTime = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SoundBufferStartTime",
			0, PRIROLOR.Platform.Utility.ParameterDataType.DateTimeZone,
			null, null);

		((UserObject)soundBufferStartTime.UserObject).ParameterGroup = EParameterGroup.None;

		AddUserObjectInfo(soundBufferStartTime, soundBufferStartTime.Name, null, null);
		// Force it to be updated every batch
		soundBufferStartTime.AlwaysUpdate = true;

		// Parameters group holding results for SLM profile period
		CreateAddGroupOutputParameter(model, outputParameters, "UpdateFinished-Group", null, null);

		// 0-SLM update finished
		IParameter currentProfileParameter = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "UpdateFinished-Group",
			"UpdateFinished-Total", OutputParameterGroupIndex.Total,
			0, PRIROLOR.Platform.Utility.ParameterDataType.Boolean,
			null, null);

		currentProfileParameter.UndefinedValue = false;
		currentProfileParameter.Value = false;
		currentProfileParameter.Undefined = true;
		// Send ul every batch
		currentProfileParameter.AlwaysUpdate = true;

		// Create the view finder mode output
		string viewFinderMode = "ViewFinderMode";
		IParameter viewFinder;
		viewFinder = ParameterFactory.CreateScalarParameter(viewFinderMode, PRIROLOR.Platform.Utility.ParameterDataType.Boolean, false, true);
		viewFinder.UserObject = new UserObject();
		viewFinder.UndefinedValue = false;
		viewFinder.Value = false;
		viewFinder.Validating = false;
		viewFinder.Undefined = true;

		((UserObject)viewFinder.UserObject).SpecificUserObject = new BasicEnvUserObject(viewFinder.Name);

		parameters.Add(viewFinder);
		outputParameters.Add(viewFinder);

		// Create the NoiseGenerator output
        IParameter noiseGenerator = CreateAddSimpleOutputParameter(
            model.Localization, parameters, outputParameters, "NoiseGenerator",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Boolean,
			null, null);
		noiseGenerator.Value = false;

		// Full scale level shown in the GUI
		IParameter guiFullScale = CreateAddSimpleOutputParameter(
			model.Localization, parameters, outputParameters, "GuiFullScale",
			0, PRIROLOR.Platform.Utility.ParameterDataType.Int16,
			ModelUnits.UnitdB100, ModelUnits.UnitdB);
		guiFullScale.Undefined = true;

		// Insert the transducer icons to be presented for the measurement event in G2UI
		// ... we are only connecting to the view - equivalent to the Model in the MVP 
		// design pattern layers
		// Calibration results - apply to all measurement types
		IParameter transducerIconParameter1 = ParameterFactory.CreateScalarParameter(
			"TransducerIcon" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1), 
			ParameterDataType.Enum,
			TransducerIcon.Direct,
			TransducerIcon.MicrophoneFreeField,
			TransducerIcon.MicrophoneDiffuseField,
			TransducerIcon.MicrophoneWindscreenFreeField,
			TransducerIcon.MicrophoneWindscreenDiffuseField,
			TransducerIcon.Accelerometer,
			TransducerIcon.NotActive,
			TransducerIcon.UnknownMic,
			TransducerIcon.MicrophonePart1,
			TransducerIcon.MicrophonePart2,
			TransducerIcon.MicrophoneWindscreenPart1,
			TransducerIcon.MicrophoneWindscreenPart2,
			TransducerIcon.MicrophoneOutdoorFreeField,
			TransducerIcon.MicrophoneOutdoorDiffuseField,
			TransducerIcon.MicrophonePart1LongSpacer,
			TransducerIcon.MicrophonePart2LongSpacer,
			TransducerIcon.MicrophoneWindscreenPart1LongSpacer,
			TransducerIcon.MicrophoneWindscreenPart2LongSpacer);
		transducerIconParameter1.Value = TransducerIcon.NotActive;
		parameters.Add(transducerIconParameter1);
		outputParameters.Add(transducerIconParameter1);

		IParameter transducerIconParameter2 = ParameterFactory.CreateScalarParameter(
			"TransducerIcon" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2), 
			ParameterDataType.Enum,
			TransducerIcon.Direct,
			TransducerIcon.MicrophoneFreeField,
			TransducerIcon.MicrophoneDiffuseField,
			TransducerIcon.MicrophoneWindscreenFreeField,
			TransducerIcon.MicrophoneWindscreenDiffuseField,
			TransducerIcon.Accelerometer,
			TransducerIcon.NotActive,
			TransducerIcon.UnknownMic,
			TransducerIcon.MicrophonePart1,
			TransducerIcon.MicrophonePart2,
			TransducerIcon.MicrophoneWindscreenPart1,
			TransducerIcon.MicrophoneWindscreenPart2,
			TransducerIcon.MicrophoneOutdoorFreeField,
			TransducerIcon.MicrophoneOutdoorDiffuseField,
			TransducerIcon.MicrophonePart1LongSpacer,
			TransducerIcon.MicrophonePart2LongSpacer,
			TransducerIcon.MicrophoneWindscreenPart1LongSpacer,
			TransducerIcon.MicrophoneWindscreenPart2LongSpacer);
		transducerIconParameter2.Value = TransducerIcon.NotActive;
		parameters.Add(transducerIconParameter2);
		outputParameters.Add(transducerIconParameter2);

        // Calibration channel - for both channels
		IParameter calibrationChannel = ParameterFactory.CreateScalarParameter("CalibrationChannel", PRIROLOR.Platform.Utility.ParameterDataType.Enum, ChannelUsed.Channel1, ChannelUsed.Channel2);

        // Calibration results

		IParameter C_Parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "AdjustmentKt", 0, PRIROLOR.Platform.Utility.ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
		// The undefined value is set, but the parameter is then marked defined.
		C_Parameter.UndefinedValue = -32678;
		C_Parameter.Undefined = true;
		C_Parameter.Undefined = false;

		IParameter cpbTAStatus = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBStatusIndication", 0, PRIROLOR.Platform.Utility.ParameterDataType.Int32, null, null);
		cpbTAStatus.Undefined = false;

		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "NumberOfTones", 0, PRIROLOR.Platform.Utility.ParameterDataType.Int32, null, null);
		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ToneSelectedStatus", 0, PRIROLOR.Platform.Utility.ParameterDataType.Int32, null, null);

		IParameter isToneOptionSelected = ParameterFactory.CreateScalarParameter("IsToneOptionSelected", PRIROLOR.Platform.Utility.ParameterDataType.Boolean, false);
		isToneOptionSelected.Value = false;
		parameters.Add(isToneOptionSelected);
		outputParameters.Add(isToneOptionSelected);

		IParameter isRestoreDefaultAccepted = ParameterFactory.CreateScalarParameter("IsRestoreDefaultAccepted", PRIROLOR.Platform.Utility.ParameterDataType.Boolean, false);
		isRestoreDefaultAccepted.Value = false;
		parameters.Add(isRestoreDefaultAccepted);
		outputParameters.Add(isRestoreDefaultAccepted);

		// Graph 1 initial mutual exclusion
		IParameter graphOneParameter = ParameterFactory.CreateScalarParameter("GraphOneParameter", PRIROLOR.Platform.Utility.ParameterDataType.String, false);
		graphOneParameter.Value = BasicEnvModel.NoneName;
		parameters.Add(graphOneParameter);
		outputParameters.Add(graphOneParameter);

		IParameter noiseSelection = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "NoiseSelection", 0, PRIROLOR.Platform.Utility.ParameterDataType.Int32, null, null);
		noiseSelection.Undefined = false;

		// The calibration channel is added after the other parameters. The order in which the
		// collection is built matters to anything that reads it by index.
		parameters.Add(calibrationChannel);
		outputParameters.Add(calibrationChannel);
		if (model != null)
			{
			model.Localization.Localize(calibrationChannel, calibrationChannel.Name);
			}

		IParameter AutomaticCalibrationReminderParameter = ParameterFactory.CreateScalarParameter(
			"AutomaticCalibrationReminder",
			ParameterDataType.Enum,
			AutomaticCalibrationReminder.On,
			AutomaticCalibrationReminder.Off
			);
		AutomaticCalibrationReminderParameter.Value = model.PersistentData.TransducerDatabase.CalibrationSetup.AutomaticCalibrationReminder;

		if (model != null)
			{
			model.Localization.Localize(AutomaticCalibrationReminderParameter, AutomaticCalibrationReminderParameter.Name);
			}
		outputParameters.Add(AutomaticCalibrationReminderParameter);
		parameters.Add(AutomaticCalibrationReminderParameter);

		IParameter CalibrationIntervalParameter = ParameterFactory.CreateScalarParameter("CalibrationInterval",
			ParameterDataType.Enum,
			CalibrationInterval.Months12,
			CalibrationInterval.Months24
			);
		CalibrationIntervalParameter.Value = model.PersistentData.TransducerDatabase.CalibrationSetup.CalibrationInterval;

		if (model != null)
			{
			model.Localization.Localize(CalibrationIntervalParameter, CalibrationIntervalParameter.Name);
			}
		outputParameters.Add(CalibrationIntervalParameter);
		parameters.Add(CalibrationIntervalParameter);

		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "NextCalibration", 0, PRIROLOR.Platform.Utility.ParameterDataType.DateTime, null, null);
		outputParameters["NextCalibration"].Value = model.PersistentData.TransducerDatabase.CalibrationSetup.NextCalibration;

		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LastCalibration", 0, PRIROLOR.Platform.Utility.ParameterDataType.DateTime, null, null);
		outputParameters["LastCalibration"].Value = model.PersistentData.TransducerDatabase.CalibrationSetup.LastCalibration;

		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "GPSLatitudeInst", 0, PRIROLOR.Platform.Utility.ParameterDataType.String, null, null);	 	
		CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "GPSLongitudeInst", 0, PRIROLOR.Platform.Utility.ParameterDataType.String, null, null);		
		}

	/// <summary>
	/// Insert the parameters for a measurement session specified by the recording
	/// </summary>
	public static void CreateParameters(IStorageOpenRecording openRecording, IParameterCollection parameterCollection)
		{
		IStorageSignalGroupCollection signalGroups = openRecording.SignalGroups;
		foreach (ISignalGroup signalGroup in signalGroups)
			{
			CreateParameter(signalGroup.Name, dataTypeToParameterDataType[(int)signalGroup.DataType],
				signalGroup.Dimensions.Length, parameterCollection);
			}
		}
	
	public static void CreateParameter(string name, PRIROLOR.Platform.Utility.ParameterDataType parameterDataType, 
        int size, PRIROLOR.Platform.Utility.IParameterCollection parameterCollection)
		{
		PRIROLOR.Platform.Utility.IParameter parameter = PRIROLOR.Platform.Utility.ParameterFactory.CreateParameter(name, parameterDataType, size, true);
		parameter.UserObject = new UserObject();
		((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(name);
		parameterCollection.Add(parameter);
		}

    /// <summary>
    /// Loads the setup and the model parameters.
    /// </summary>
	protected virtual void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)	
		{
		throw new Exception("LoadSetup missing override");
		}

    /// <summary>
    /// Loads the setup and the model parameters.
    /// </summary>
	protected virtual void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)	
		{
		throw new Exception("LoadSetup missing override");
		}

	internal static InstrumentTypes LoadSetup(IStorageSetup setupFile, ILocalizationManager lm, out SlmGeneration slmGeneration)
		{
		IStorageOpenSetup setup = null;
		if (setupFile == null)	
			{
			throw new System.ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

		bool setupOpen = false;
		try
			{
			setup = (IStorageOpenSetup)setupFile.Open(System.IO.FileAccess.Read);
			setupOpen = true;
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not open setup file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}

		SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
		setup.AddGroup(systemSaveParameterGroup);

		try
			{
			setup.ReadFromStorageSetupReadOnlyAddedGroups();
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}
		finally
			{
			// Close the setup file
			if (setupOpen)
				{
				setup.Close();
				}
			}

		slmGeneration = (SlmGeneration)systemSaveParameterGroup.Parameters["SlmGeneration"].Value;

		// Instrument names not listed here return NotSet. slmGeneration is still read.
		switch (systemSaveParameterGroup.Parameters["InstrumentType"].ValueString)
			{
			case "Type2250"				: return InstrumentTypes.Type2250;
			case "Type2250-L" 			: return InstrumentTypes.Type2250Light;
			case "Type2250-M" 			: return InstrumentTypes.Type2250MatronLight;
			case "Type2270" 			: return InstrumentTypes.Type2270;
			}

		return InstrumentTypes.TypeUnknown;
		}

	public static void LoadSetup(
		PRIROLOR.Platform.Utility.ILocalizationManager lm, 
		IStorageFolder projectFolder, 
		IParameterCollection systemParameters, 
		IParameterCollection setupParameters)
		{
		System.Collections.ArrayList parameterGroups;
		LoadSetup(lm, projectFolder, systemParameters, setupParameters, "", "", out parameterGroups);
		}

	public static void LoadSetup(
		PRIROLOR.Platform.Utility.ILocalizationManager lm,
		IStorageFolder projectFolder, 
		IParameterCollection systemParameters, 
		IParameterCollection setupParameters,
		out System.Collections.ArrayList parameterGroups)
		{
		LoadSetup(lm, projectFolder, systemParameters, setupParameters, "", "", out parameterGroups);
		}

	public static void LoadSetup(
		PRIROLOR.Platform.Utility.ILocalizationManager lm,
		IStorageFolder projectFolder,
		IParameterCollection systemParameters,
		IParameterCollection setupParameters,
		string templateTypeName, string setupFileName)
		{
		System.Collections.ArrayList parameterGroups;
		LoadSetup(lm, projectFolder, systemParameters, setupParameters, templateTypeName, setupFileName, out parameterGroups);
		}

	public static void LoadSetup(
        PRIROLOR.Platform.Utility.ILocalizationManager lm, 
        IStorageFolder projectFolder,
        IParameterCollection systemParameters, 
        IParameterCollection setupParameters, 
        string templateTypeName, string setupFileName, out System.Collections.ArrayList parameterGroups)
		{
		IStorageSetup setupFile = null;

		if (setupFileName == "")
			{
			// The default name here is lower-case "setup.setup", while SetupName is "Setup.setup".
			setupFile = projectFolder.GetSetup("setup.setup");
			}
		else
			{
			setupFile = projectFolder.GetSetup(setupFileName);
			}
		string filePath = projectFolder.FullPath;
		string fileName = System.IO.Path.GetFileName(filePath);
		string tmpName = fileName.Replace(".Project", ""); //remove project extension
		tmpName  = tmpName.Replace(".Template", ""); //remove template extension
		int extIndex = tmpName.LastIndexOf('.');

		if (templateTypeName == "")
			{
			// The template type is the last dot-separated part of the folder name once the
			// extension is removed, in upper case. For example, "Job1.SLM.Project" gives "SLM".
			templateTypeName = tmpName.Substring(extIndex + 1).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}

		// Need to read what HW version the setup file was sat in
		SlmGeneration slmGeneration;
		InstrumentTypes instrumentType = LoadSetup(setupFile, lm, out slmGeneration);

		//Load setup according to the type that was loaded 
		switch (templateTypeName)
			{
			// Final
			case "SLM":
				SLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "CPB":
				CPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGCPB":
				LoggingCPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGSLM":
				LoggingSLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "ENHANCEDLOGGINGCPB":
				EnhancedLoggingCPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "ENHANCEDLOGGINGSLM":
				EnhancedLoggingSLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "RT":
				ReverberationTimeModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "SLMLIGHT":
				SLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "CPBLIGHT1_1":
				CPBLightWholeOctavesModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "CPBLIGHT1_3":
				CPBLightThirdOctavesModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGSLMLIGHT":
				LoggingSLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGCPBLIGHT1_1":
				LoggingCPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGCPBLIGHT1_3":
				LoggingCPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "FFT":
				FFTModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
				//  Add 2270 templates
			case "LOGGINGCPB-M1_3":
				LoggingCPBModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "LOGGINGSLM-M":
				LoggingSLMModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;

			case "BA":
				BAModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "DUALCHBA":
				DualChBAModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "NMT":
				NMTModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;
			case "SI":
				SIModel.LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
				break;

				// never reach. If so we are sloppy with template types
			default:
				// Unknown template names throw. Every name that callers pass must appear here.
				throw new System.InvalidOperationException("Non excistent template");
			}
		}

	public static void LoadPostProcessingSetup(
			PRIROLOR.Platform.Utility.ILocalizationManager lm,
			IStorageFolder projectFolder,
			IParameterCollection setupParameters,
			string setupFileName, out System.Collections.ArrayList parameterGroups,
			InstrumentTypes instrumentType)
		{
		IStorageSetup setupFile = null;

		if (setupFileName == "")
			{
			setupFile = projectFolder.GetSetup("setupPostProcessing.setup");
			}
		else
			{
			setupFile = projectFolder.GetSetup(setupFileName);
			}

		IStorageOpenSetup setup = null;
		if (setupFile == null)	
			{
			throw new System.ArgumentNullException("setupFile", "BasicEnvModel.LoadPostProcessingSetup - a setup file must be specified");
			}

		bool setupOpen = false;
		try
			{
			setup = (IStorageOpenSetup)setupFile.Open(System.IO.FileAccess.Read);
			setupOpen = true;
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not open setup file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}

		BZ5503PostProcessingParameterGroup bz5503PostProcessingParameterGroup = new BZ5503PostProcessingParameterGroup(lm, false);
		bz5503PostProcessingParameterGroup.ConnectTo(setupParameters);
		setup.AddGroup(bz5503PostProcessingParameterGroup);
		CPBTAParameterGroup cpbTAParameterGroup = new CPBTAParameterGroup(lm, instrumentType);
		cpbTAParameterGroup.ConnectTo(setupParameters);
		setup.AddGroup(cpbTAParameterGroup);
		ToneAssessmentParameterGroup toneAssessmentParameterGroup = new ToneAssessmentParameterGroup(lm);
		toneAssessmentParameterGroup.ConnectTo(setupParameters);
		setup.AddGroup(toneAssessmentParameterGroup);
		// The groups are passed back before the read, so the caller receives them whether or not
		// the read succeeds.
		parameterGroups = setup.Groups;
		try
			{
			setup.ReadFromStorageSetup();
			}
		catch (Exception underlyingException)
			{
			string message = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
			DebugPrint.Trace(message);
			throw new System.InvalidOperationException(message, underlyingException);
			}
		finally
			{
			// Close the setup file
			if (setupOpen)	
				{
				setup.Close();
				}
			}
		}

	protected static void DisableFrequencyLimitsParameters(IParameterCollection setupParameters)
		{
		if (setupParameters["LACZeqLowerFrequency"] != null)
			{
			setupParameters["LACZeqLowerFrequency"].Validating = false;
			}
		
		if (setupParameters["LACZeqHigherFrequency"] != null)
			{
			setupParameters["LACZeqHigherFrequency"].Validating = false;
			}
		}

	protected static void EnableFrequencyLimitsParameters(IParameterCollection setupParameters)
		{
		if (setupParameters["LACZeqLowerFrequency"] != null)
			{
			setupParameters["LACZeqLowerFrequency"].Validating = true;
			}

		if (setupParameters["LACZeqHigherFrequency"] != null)
			{
			setupParameters["LACZeqHigherFrequency"].Validating = true;
			}
		}

	protected static void AdjustSesitivityUnitOutput(
		PRIROLOR.Platform.Utility.IParameter physicalUnitParameter,
		PRIROLOR.Platform.Utility.IParameter nominalSensitivityParameter,
		PRIROLOR.Platform.Utility.IParameter calibrationSensitivityParameter)
		{
		if (physicalUnitParameter != null && nominalSensitivityParameter != null && calibrationSensitivityParameter != null)
			{
			// The output unit is only changed when the base unit is V per m/s².
			if (nominalSensitivityParameter.Unit == ModelUnits.UnitVPermPers2)
				{
				if ((PhysicalUnit)physicalUnitParameter.Value == PhysicalUnit.USUK)
					{
					nominalSensitivityParameter.UnitOutput = ModelUnits.UnitmVPermPers2;
					}
				else
					{
					nominalSensitivityParameter.UnitOutput = ModelUnits.UnitmVPerg;
					}
				}
				 
			if (calibrationSensitivityParameter.Unit == ModelUnits.UnitVPermPers2)
				{
				if ((PhysicalUnit)physicalUnitParameter.Value == PhysicalUnit.USUK)
					{
					calibrationSensitivityParameter.UnitOutput = ModelUnits.UnitmVPermPers2;
					}
				else
					{
					calibrationSensitivityParameter.UnitOutput = ModelUnits.UnitmVPerg;
					}
				}
			}
		}

    /// <summary>
    /// Registers the template in the ApplicationManager
    /// </summary>
	protected virtual void RegisterTemplateType()	
		{
		throw new Exception("RegisterTemplateType missing override");
		}

    #endregion

	private void SoundRecordingPlayer_Finished(object sender, EventArgs args)
		{
		measurementMachine.MuteDirectInputToHeadphones = false;
		}
	private void SoundRecordingPlayer_StartPlaying(object sender, EventArgs args)
		{
		measurementMachine.MuteDirectInputToHeadphones = true;
		}

	protected virtual void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		IParameter parameter = sender as IParameter;
		if (parameter == null)
			{
			return;
			}

		if (measurementMachine != null)
			{
			((MeasurementMachineBase)measurementMachine).SetGuiFullScale();
			}
		}

	/// <summary>
	/// This method checks if setup is locked.
	/// If it is locked and setup parameter is changed, message is shown and 
	/// the change is rejected
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="eventArgs"></param>
	protected virtual void LockSetupParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
		IParameter parameter = sender as PRIROLOR.Platform.Utility.IParameter;
		if (parameter == null) return;

		// only execute BeforeChange logic
		if (eventArgs.Part != ParameterChange.Value) return;

		// A change is refused only when all of these hold: measurements are supported, the setup
		// is locked, no template or project is loading, and the lock is not being ignored.
		if (measurementsSupported && model.SetupParameters["SetupLockedMode"].ValueBoolean && !model.IsLoadingTemplateOrProject && !ignoreSetupLocked) 
			{
				model.QueryUser(model.Localization.GetString("GUI.General.LockSetupInfo"), PopUpButtons.Ok, PopUpSeverity.Information);
				eventArgs.Fail = true;
			}
		}
		protected virtual void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
			{
			IParameter exposureTimePar = sender as IParameter;
			if (exposureTimePar == null) return;
			}
		protected virtual void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
			{
			IParameter referenceTimePar = sender as IParameter;
			if (referenceTimePar == null) return;
			}
	#endregion


    public virtual PostProcessing LoggingPostProcessing { get { return null; } }

	public virtual PostProcessing PostProcessing
        {
		get { return null; }
        }

	public virtual PostProcessingNoise PostProcessingNoise
		{
		get { return null; }
		}

	public virtual PostProcessing EnhancedLoggingPostProcessing { get { return null; } }

	public virtual PostProcessingOccHealth EnhancedLoggingPostProcessingOccHealth { get { return null; } }

	public bool UseWatchDog
		{
		get { return watchDogInUse; }
		set { watchDogInUse = value; }
		}
		
	public virtual bool CommandAllowed(string cmdName)
		{
		return true;
		}
	}
}
