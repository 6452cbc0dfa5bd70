using System;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;


using System.IO;


using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application {
	/// <summary>
	///		Represents and defines the interface to an application model.
	/// </summary>
	public partial class Model : ITemplateModelSupport, IModel, IDisposable {

		#region Properties
		/// <summary>
		///		Updates the options for the current job.
		/// </summary>
		public virtual IPersistentDataJob CurrentJob {
			get {
				return currentJob;
			}
			set {
				if (currentUser == null) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentJob - no current user is set"));
				}
				if (!isPrimaryModel) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentJob - cannot change job for 'ViewModel'"));
				}
				lock (lockObject) {
					if (currentJob == value) {
						return;
					}
					if (currentJob != null && value != null && currentJob.Equals(value)) {
						return;
					}
					if (value != null) {
						bool canUseCurrentJob = false;
						string exceptionText = null;
						try {
							// Reading CreationTime probes whether the job's storage can be
							// reached. Only an IOException refuses the change, with a trace and an
							// error pop-up. Any other exception propagates out of the lock.
							DateTime dummy = value.CreationTime;
						} catch (IOException internalEx) {
							canUseCurrentJob = true;
							exceptionText = GetFullExceptionText(internalEx, null);
						}
						if (canUseCurrentJob) {
							string message = string.Format("Cannot use job: '{0}'{1}", value.Name, (exceptionText != null) ? "\n" + exceptionText : "");
							PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace(message);
							QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
							return;
						}
					}

					IParameter parameterJob = systemParameters["Job"];
					if(templateModel != null) {
						// The template model may refuse the change and may set
						// templateModelNeedsRestart through the ref argument.
						if (!templateModel.ConfirmChange(ConfirmedChange.CurrentJob, ref templateModelNeedsRestart)) {
							return;
						}
					}
					if(templateModel != null && value != null) {
						// This second check compares the current device with the device of the new
						// job. It runs only for a non-null job.
						if (!templateModel.ConfirmChange2(this.CurrentDevice, value.Device)) {
							return;
						}
					}
					bool newDevice = false;
					// Assigning CurrentDevice can be refused. The comparison after the assignment
					// detects that, and the return happens before the job is locked, so nothing
					// needs releasing.
					if (value != null && currentDevice != value.Device) {
						CurrentDevice = value.Device;
						if (currentDevice != value.Device) {
							return;
						}
						newDevice = true;
					}

					// Try locking the new job.
					IPersistentDataLock pd = null;
					if (value != null) {
						// A null lock means the job could not be locked shared. The change is
						// abandoned and the current job stays as it is.
						pd = value.Lock(PersistentDataLockType.Shared);
						if (pd == null) {
							return;
						}
					}

					// This veto is asked only when both the old and the new job exist. On refusal,
					// the "Job" parameter is set back to the old path and the new shared lock is
					// released, so no state is left half switched.
					if (currentJob != null && value != null && templateModel != null) {
						if(!templateModel.CurrentJobChanged(currentJob, value)) {
							if (currentJob != null) {
								parameterJob.ValueString = currentJob.Path;
							} else {
								parameterJob.Undefined = true;
							}
							if (pd != null) {
								pd.Unlock();
							}
							return;
						}
					}

					// Get rid of old
					if (currentJob != null) {
						// The old lock is released only after the new job is locked and every veto
						// has passed. A refused change therefore leaves the previous job installed
						// and still locked.
						currentJobLock.Unlock();
						currentJobLock = null;
					}

					// Install new
					currentJob = value;
					currentJobLock = pd;

					// LastJob is updated even when the new job is null.
					currentUser.LastJob = value;
					if (currentJob != null) {
						parameterJob.ValueString = currentJob.Path;
					} else {
						parameterJob.Undefined = true;
					}
					UpdateProjectName(true);

					// Sent only when the device did not change. Its return value is ignored
					// because the job is already installed.
					if (templateModel != null && !newDevice) {
						templateModel.ConfirmChange(ConfirmedChange.CurrentJobSameDevice, ref templateModelNeedsRestart);
					}

					// Rename + move combined with an optional restart of the model if within 
					// the loggingtemplate/enhanced and we've logged something or if
					// the device was changed
					if (stateMachine.IsLoggingIn || newDevice) {
					    string temporaryProjectPath;
					    if (RenameAndMoveTemporaryProject(out temporaryProjectPath)) {
						    if (stateMachine.IsLoggingIn) {
							    if (RestartingLoggingTemplate(currentUser.initialLastMeasState)) {
								    // This appends a key and a path behind the '¤' separator, for
								    // example "¤GUI.Warning.TemporaryProjectNotSaved;<path>".
								    currentUser.LastMessage += string.Format("{0}GUI.Warning.TemporaryProjectNotSaved{1}{2}", '¤', ';', temporaryProjectPath);
							    }
						    } else {
							    string message = string.Format(localizationManager.GetString("GUI.Warning.TemporaryProjectNotSaved2"), temporaryProjectPath);
							    QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Information);

							    // We have to restart the measurement in the new file.
							    if (stateMachine.CurrentState == ModelState.Running) {
								    // Every model user is held busy around the transition and
								    // released afterwards in the same order. No user acts while
								    // the measurement restarts in the new file.
								    for (int i = 0; i < ModelUsers.Count; i++) {
									    ModelUsers[i].WaitBusy( true );
								    }
								    stateMachine.DoTransition( ModelStateTransition.NewProjectSelected, recoveredProject );
								    for (int i = 0; i < ModelUsers.Count; i++) {
									    ModelUsers[i].WaitBusy( false );
								    }
							    }
						    }				
					    }
					}
				}
			}
		}

		/// <summary>
		///		Returns the current function project.
		/// </summary>
		/// <remarks>
		///		Use this property to get access to the 'InsertFunctionProject'
		///		property of the current project.
		/// </remarks>
		public virtual IPersistentDataFunctionProject CurrentFunctionProject {
			get {
				return currentProject as IPersistentDataFunctionProject;
			}
			set {
				CurrentProject = value;
			}
		}

		/// <summary>
		///		Returns the current project.
		/// </summary>
		/// <remarks>
		///		Use this property to update/query the current project.
		///		When setting the project the parent job and project lock are
		///		also updated in the most recently used lists.
		/// </remarks>
		public virtual IPersistentDataProject CurrentProject {
			get {
				return currentProject;
			}
			set {
				if (currentUser == null) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentProject - no current user is set"));
				}
				if (!isPrimaryModel) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentProject - cannot change project for 'ViewModel'"));
				}
				lock (lockObject) {
					try {
						if (currentProject == value) {
							return;
						}
						if (currentProject != null && value != null && currentProject.Equals(value)) {
							return;
						}

						if (value != null) {
							bool canUseCurrentProject = false;
							string exceptionText = null;
							try {
								// Same storage probe as for jobs. Only an IOException refuses the
								// project, and other exceptions propagate.
								DateTime dummy = value.CreationTime;
							} catch (IOException internalEx) {
								canUseCurrentProject = true;
								exceptionText = GetFullExceptionText(internalEx, null);
							}
							if (canUseCurrentProject) {
								string message = string.Format("Cannot use project: '{0}'{1}", value.Name, (exceptionText != null) ? "\n" + exceptionText : "");
								PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace(message);
								QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
								return;
							}
						}

						// Try locking the new project.
						IPersistentDataLock pd = null;
						if (value != null) {
							pd = value.Lock(PersistentDataLockType.Shared);
							if (pd == null) {
								return;
							}
						}

						// If the selected project has a different job/system/user.. then set those
						if (value != null && currentJob != value.ParentJob) {
							this.CurrentJob = value.ParentJob;
							if (currentJob != value.ParentJob) {
								if (pd != null) {
									pd.Unlock();
								}
								return;
							}
						}

						if (value != null) {
							IPersistentDataTemplate newTemplate = currentUser.GetTemplateFromPath(value.TemplatePath);
							// The template is derived from the project's TemplatePath. A refused
							// template change also releases the project lock.
							if (currentTemplate != newTemplate) {
								this.CurrentTemplate = newTemplate;
								if (currentTemplate != newTemplate) {
									if (pd != null) {
										pd.Unlock();
									}
									return;
								}
							}
						}

						// Get rid of old
						if (currentProject != null) {
							// The old project lock is released only after the new lock is held and
							// the job and template have been switched. Any earlier return keeps
							// the previous project locked.
							currentProjectLock.Unlock();
							currentProjectLock = null;
						}


						// Install new
						currentProject = value;
						currentProjectLock = pd;

						currentUser.LastProject = value;
						IParameter parameter = systemParameters["Project"];
						parameter.SetValue((value != null) ? value.Name :  "");
					}
					finally {
						// This block runs on every exit from the setter, including the early
						// returns and any exception. Whenever a job is set, it rewrites
						// "ProjectName" and the saved flag, so a non-null value marks the project
						// as saved even if the change was refused above.
						if (currentJob != null) {
							IParameter par = systemParameters["ProjectName"];
							if (value != null) {
								par.ValueString		= value.Name;
								currentProjectIsSaved = true;
							} else {
								// Clearing the project regenerates the project name and marks it
								// dirty and unsaved.
								UpdateProjectName(par.Undefined);
								systemParameters["ProjectDirty"].ValueBoolean = true; 
								currentProjectIsSaved = false;
							}
						}
					}
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		///		Gets a reference to the current transducer.
		/// </summary>
		/// <param name="channel"> The channel number of the transducer to get, i,e, channel 1 or 2.</param>
		/// <returns>
		///		The current transducer may be used with the persistent data models.
		///		The transducer is null, if no transducer has been set.</returns>
		public virtual IPersistentDataTransducer GetCurrentTransducer(TChannels channel) {
			if (!isPrimaryModel) {
				throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - cannot return the current transducer instance when viewing a project"));
			}
			IParameter parameterInput = setupParameters["Input"];
			// Channel CH0 reads "Input" and CH1 reads "Input" plus the channel name. The two
			// sockets are selected per channel.
			IParameter parameterInput1 = setupParameters["Input" + ChannelName(TChannels.Ch2)];
 			IParameter parameterChannelUsed = setupParameters["ChannelUsed"];
			// Missing set-up parameters are an error only when a template model is loaded. Without
			// one, the method returns null.
			if (parameterInput == null || parameterInput1 == null || parameterChannelUsed == null) {
				if (templateModel != null) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer (get) - set-up parameter: '{0}' does not exist", "Input"));
				}
				return null;
			}
			InputEnum input;
			switch (channel) {
			  case TChannels.Ch1:
				input = (InputEnum)parameterInput.Value;
				switch (input) {
				  case InputEnum.TopSocket:{
						return persistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch1, UseProbe());
					}
				  case InputEnum.Direct:{
						return persistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch1, UseProbe());
					}
				  default:
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
				}

			  case TChannels.Ch2:
				input = (InputEnum)parameterInput1.Value;
				switch (input) {
				  case InputEnum.TopSocket:{
						return persistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch2, UseProbe());
					}
				  case InputEnum.Direct:{
						return persistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch2, UseProbe());
					}
				  default:
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
				}

  			  // Channels other than CH0 and CH1 have no transducer and yield null.
  			  default:
				return null;
			}
		}

		/// <summary>
		///		Gets a reference to the transducer based on the specified input. </summary>
		/// <param name="channel"> The channel number of the transducer to get, i,e, channel 1 or 2. </param>
		/// <param name="input"> The input source that the transducer is connected to. </param>
		/// <returns>
		///		The sensor is null, if no sensor has been selected.</returns>
		public virtual IPersistentDataTransducer GetCurrentTransducer(TChannels channel, InputEnum input) {
			if (!isPrimaryModel) {
				throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - cannot return the current transducer instance when viewing a project"));
			}
			switch (channel) {
			  case TChannels.Ch1:
				switch (input) {
				  case InputEnum.TopSocket:{
						return persistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch1, UseProbe());
					}
				  case InputEnum.Direct:{
						return persistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch1, UseProbe());
					}
				  default:
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
				}

			  case TChannels.Ch2:
				switch (input) {
				  case InputEnum.TopSocket:{
						return persistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch2, UseProbe());
					}
				  case InputEnum.Direct:{
						return persistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch2, UseProbe());
					}
				  default:
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
				}

			  // Channels other than CH0 and CH1 yield null whatever the input.
			  default:
				return null;
			}

		}

		/// <summary>
		///		Sets a reference to the current transducer.
		/// </summary>
		/// <param name="channel"> The channel number of the transducer to get, i,e, channel 1 or 2. </param>
		/// <param name="transducer">
		///		The transducer is interpreted by the general model
		///		used with the persistent data models, which is limited to serial number. 
		///	</param>
		public virtual void SetCurrentTransducer(TChannels channel, IPersistentDataTransducer transducer) {
			try {
				if (transducer == null) {
					throw new System.ArgumentNullException("CurrentTransducer", "Model.CurrentTransducer - the current transducer must not be 'null'");
				}
				if (!isPrimaryModel) {
					throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - cannot change the current transducer when viewing a project"));
				}
				IParameter parameterInput = setupParameters["Input"];
				IParameter parameterInput1 = setupParameters["Input" + ChannelName(TChannels.Ch2)];
				if (parameterInput == null || parameterInput1 == null) {
					if (templateModel != null) {
						throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer (set) - set-up parameter: '{0}' does not exist", "Input"));
					}
					return;
				}
				// Placeholder until the channel's "Input" parameter is read. Channels other than
				// CH0 and CH1 change nothing.
				InputEnum input = (InputEnum)unchecked(-1);
				switch (channel) {
				  case TChannels.Ch1:
					input = (InputEnum)parameterInput.Value;
					switch (input) {
					  case InputEnum.TopSocket: {
							persistentData.TransducerDatabase.SetTopSocketTransducer(channel, transducer, UseProbe());
							break;
						}
					  case InputEnum.Direct: {
							persistentData.TransducerDatabase.SetRearSocketTransducer(channel, transducer, UseProbe());
							break;
						}
					  default:
						throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
					}
					break;

				  case TChannels.Ch2:
					input = (InputEnum)parameterInput1.Value;
					switch (input) {
					  case InputEnum.TopSocket: {
							persistentData.TransducerDatabase.SetTopSocketTransducer(channel, transducer, UseProbe());
							break;
						}
					  case InputEnum.Direct: {
							persistentData.TransducerDatabase.SetRearSocketTransducer(channel, transducer, UseProbe());
							break;
						}
					  default:
						throw new System.InvalidOperationException(string.Format("Model.CurrentTransducer - unknown value for 'Input' parameter: '{0}'", input.ToString()));
					}
					break;

				}
			} catch (System.InvalidOperationException) {
				throw;
			} catch {
			}
		}

		/// <summary>
		///		Gets a reference to the current annotation container.
		/// </summary>
		/// <remarks>
		///		The current annotation container may be used with the persistent data models.
		///		It is the current project or, when no project is set, the annotation job of the
		///		current device (except in pulse mode). Otherwise it is null.
		/// </remarks>
		public virtual IPersistentDataAnnotationContainer CurrentAnnotationContainer {
			get {
				if (templateModel != null) {
					if (currentProject != null) {
						return currentProject;
					} else {
						// The device's annotation job is offered only without a project, with a
						// valid device and a current user, and never in pulse mode.
						if (currentUser != null && currentDevice != null && currentDevice.IsValid && (ModelMode)systemParameters["ModelMode"].Value != ModelMode.Pulse) {
							return currentDevice.AnnotationJob;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		///		Returns the instance of a new annotation.
		/// </summary>
		/// <remarks>
		///		Annotations for a container other than the current annotation container are created
		///		directly in that container; otherwise the template model creates the annotation.
		/// </remarks>
		/// <param name="type"> Defines the type of annotation to be generated. </param>
		/// <param name="container">The annotation container for the new annotation.</param>
		/// <param name="dateTimeZone">The local time and time zone to be used for the timestamp.</param>
		public IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, DateTimeZone dateTimeZone) {
			if (templateModel != null) {
				// This compares references. Annotations for a foreign container are created there
				// directly with a generated name and no time stamp. A null container while there
				// is no current container goes to the template model.
				if (container != CurrentAnnotationContainer) {
					return container.CreateAnnotationBegin(container.GenerateAnnotationName(type), type);
				} else {
					return templateModel.CreateAnnotation(type, container, dateTimeZone);
				}
			}
			// Without a template model, no annotation is created.
			return null;
		}

		public void StartSoundRecordingIcon() {
			if (StartingSoundRecordingIcon != null) {
				StartingSoundRecordingIcon(this, null);
			}
		}

		public void StopSoundRecordingIcon() {
			if (StoppingSoundRecordingIcon != null) {
				StoppingSoundRecordingIcon(this, null);
			}
		}

		/// <summary>
		///		Returns the project data set
		/// </summary>
		/// <value>
		///		Collection of IProjectData objects, each containing information about projects
		///		- Never returns 'null'.
		///	</value>
		/// <see cref="IProjectData"/>
		public virtual IProjectData[] ProjectData {
			get {
				if (templateModel != null && currentProject != null) {
					return templateModel.ProjectData;
				} else {
					// An empty array is returned instead of null whenever there is no template
					// model or no project.
					return new IProjectData[0];
				}
			}
		}

        /// <summary>
        ///		Exports specific project parameters from the model.
        /// </summary>
        /// <param name="projectData">
        ///		The project data indicates the name and path of the project and may be used
        ///		to group and locate the project parameters within the model.
        ///	</param>
        /// <param name="systemParameters">
        ///		Output paramter set containing the updated set of parameters and their values.
        ///	</param>
        /// <param name="setupParameters">
        ///		Output paramter set containing the updated set of parameters and their values.
        ///	</param>
        /// <param name="outputParameters">
        ///		Output paramter set containing the updated set of parameters and their values.
        ///	</param>
        /// <param name="recordingDescriptors">
        ///		Output paramter set containing the updated set of saved measurement data.
        ///	</param>
        public virtual void Export(IProjectData projectData,
                                out IParameterCollection systemParameters,
                                out IParameterCollection setupParameters,
                                out IParameterCollection outputParameters,
                                out IDataDescriptorCollection recordingDescriptors) {
            if (projectData == null) {
                throw new System.ArgumentNullException("projectData", "Model.Export - the 'projectData' description must not be 'null'");
            }
            // Every out parameter is assigned on each path. Without a template model, the caller
            // gets empty collections.
            if (templateModel != null) {
                templateModel.Export(projectData, out systemParameters, out setupParameters, out outputParameters, out recordingDescriptors);
            } else {
                systemParameters = new ParameterCollection();
                setupParameters = new ParameterCollection();
                outputParameters = new ParameterCollection();
                recordingDescriptors = new DataDescriptorCollection();
            }
        }

		/// <summary>
		///		Creates a entry in a directory of key - value pairs.
		/// </summary>
		public void CreateEntry(object key, object value) {
			dataTable.Add(key, value);
		}

		/// <summary>
		///		Retrieves an entry from the directory of key - value pairs.
		/// </summary>
		public object RetriveValue(object key) {
			return dataTable[key];
		}

		#region IModel Members

		/// <summary> Gets the current view model.</summary>
		public IModel CurrentViewModel {
			get { return viewModel; }
		}

		/// <summary> Specifies the complete installation path.</summary>
		public virtual String InstallPath {
			get {
				IParameter param = systemParameters["ModelMode"];
				// In pulse mode, the path comes from the assembly CodeBase URI. LocalPath turns
				// the file URI into a file path and GetDirectoryName strips the assembly file
				// name, leaving its folder.
				if (((ModelMode) param.Value) == ModelMode.Pulse) {
					string p = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
					Uri uri = new Uri(p);
					return System.IO.Path.GetDirectoryName(uri.LocalPath);
				} else {
					return PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				}
			}
		}


		/// <summary>
		///		Returns the parent model.
		///		This is null for root models.
		///	</summary>
		public virtual IModel Parent {
			get {
				return parentModel;
			}
		}

		/// <summary>
		///		Returns the model version.
		///	</summary>
		public virtual Version Version {
			get {
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		/// <summary>
		///		Returns the model file version.
		///	</summary>
		public virtual Version FileVersion {
			get {
				// Index 0 requires the assembly to carry an AssemblyFileVersionAttribute. Without
				// one, this throws.
				return new Version(((System.Reflection.AssemblyFileVersionAttribute)(
					System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false)[0])).Version);
			}
		}

		/// <summary>
		///		Returns the model version information.
		///	</summary>
		public virtual Hashtable VersionInformation {
			get {
				return versionInformation;
			}
		}

		/// <summary> Gets the busy state.
		/// </summary>
		public virtual bool MeasurementBusy {
			get {
				// Always false in this class.
				return false;
			}
		}

		/// <summary> The property returns the watchdog object.
		/// </summary>
		public virtual WatchdogWrapper WatchDog {
			get {
				return watchdog;
			}
		}

		/// <summary>	Determines whether the template type is valid for the instrument.
		/// </summary>
		/// <param name="templateTypeName"> Name of the template type. </param>
		public bool IsTemplateTypeValidForInstrument(string templateTypeName) {
			// Outside instrument mode, every template type is accepted.
			if (ModelMode != ModelMode.Instrument) {
				return true;
			} else {
				bool result = false;
				switch (instrumentType) {
				case InstrumentTypes.Type2250MatronLight:
					// Names are trimmed and upper-cased with the invariant culture, so " slm "
					// matches "SLM". A null name throws in instrument mode.
					switch (templateTypeName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture)) {
					case "LOGGINGSLM-M":
					case "LOGGINGCPB-M1_3":
						result = true;
						break;
					}
					break;
				case InstrumentTypes.Type2250Light:
					switch (templateTypeName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture)) {
					case "SLMLIGHT":
					case "CPBLIGHT1_1":
					case "CPBLIGHT1_3":
					case "LOGGINGSLMLIGHT":
					case "LOGGINGCPBLIGHT1_1":
					case "LOGGINGCPBLIGHT1_3":
						result = true;
						break;
					// NMT on this type requires SLM generation G3 or later. On Type2250 it is
					// accepted unconditionally.
					case "NMT":
						if (SlmGeneration >= SlmGeneration.G3) {
							result = true;
						}
						break;
					}
					break;
				case InstrumentTypes.Type2250:
					switch (templateTypeName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture)) {
					case "SLM":
					case "CPB":
					case "LOGGINGCPB":
					case "LOGGINGSLM":
					case "ENHANCEDLOGGINGCPB":
					case "ENHANCEDLOGGINGSLM":
					case "RT":
					case "FFT":
					case "BA":
					case "NMT":
						result = true;
						break;
					}
					break;
				case InstrumentTypes.Type2270:
					switch (templateTypeName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture)) {
					case "SLM":
					case "CPB":
					case "LOGGINGCPB":
					case "LOGGINGSLM":
					case "ENHANCEDLOGGINGCPB":
					case "ENHANCEDLOGGINGSLM":
					case "RT":
					case "FFT":
					case "BA":
					case "DUALCHBA":
					case "SI":
						result = true;
						break;
					case "NMT":
						if (SlmGeneration >= SlmGeneration.G3) {
							result = true;
						}
						break;
					}
					break;
				}
				// Instrument types not listed, and unknown template names, give false.
				return result;
			}
		}


		/// <summary>	Gets or sets the instrument type. </summary>
		public InstrumentTypes InstrumentType {
			get {
				if (modelMode == ModelMode.Pulse) {
					return instrumentTypePulse;
				} else {
					return instrumentType;
				}
			}
			// Writes take effect only in pulse mode. Otherwise the value is ignored and the getter
			// keeps returning instrumentType.
			set {
				if (modelMode == ModelMode.Pulse) {
					instrumentTypePulse = value;
				}
			}
		}

		/// <summary>	Gets the SLM generation. </summary>
		public SlmGeneration SlmGeneration {
			get {
				return slmGeneration;
			}
		}


		/// <summary>
		///		Returns the system parameter groups for the current instrument type.
		/// </summary>
		public string SystemParameterGroups() {
			return SystemParameterGroups(GetInstrumentTypePulse());
		}

		/// <summary>
		///		Returns the system parameter view nodes for the current instrument type.
		/// </summary>
		public string SystemParameterNodes() {
			return SystemParameterNodes(GetInstrumentTypePulse());
		}

		/// <summary>
		///		Returns the system parameter groups for the specified instrument type.
		/// </summary>
		public static string SystemParameterGroups(InstrumentTypes instrumentType) {
			// Group names, including the space after "_INTERNAL_", must match the ParameterGroup
			// entries in SystemParameterNodes exactly. Channel 2 parameters carry the "-Ch2"
			// suffix.
			if (instrumentType == InstrumentTypes.Type2270) {
				//  Configuration classes are
				//  _INTERNAL_TransducerCh1
				//  _INTERNAL_TransducerCh2
				//  _INTERNAL_CalibrationCh1
				//  _INTERNAL_CalibrationCh2
				//  _INTERNAL_System
				return @"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ System</Name>
                <Parameter>SerialNo</Parameter>
                <Parameter>User</Parameter>
                <Parameter>InstrumentType</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Transducer Ch.1</Name>
                <Parameter>TransducerFriendlyName</Parameter>
                <Parameter>TransducerSerialNo</Parameter>
                <Parameter>TransducerName</Parameter>
                <Parameter>TransducerFamily</Parameter>
                <Parameter>MicrophoneType</Parameter>
                <Parameter>AccelerometerType</Parameter>
                <Parameter>TransducerNominalSensitivity</Parameter>
                <Parameter>TransducerSensitivityUnit</Parameter>
                <Parameter>TransducerCapacitance</Parameter>
                <Parameter>TransducerWeight</Parameter>
                <Parameter>TransducerUsePolarizationVoltage</Parameter>
                <Parameter>TransducerIsFreeField</Parameter>
                <Parameter>TransducerIsCCLDPowered</Parameter>
                <Parameter>TransducerPreampSerialNo</Parameter>
                <Parameter>TransducerDescription</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Transducer Ch.2</Name>
                <Parameter>TransducerFriendlyName-Ch2</Parameter>
                <Parameter>TransducerSerialNo-Ch2</Parameter>
                <Parameter>TransducerName-Ch2</Parameter>
                <Parameter>TransducerFamily-Ch2</Parameter>
                <Parameter>MicrophoneType-Ch2</Parameter>
                <Parameter>AccelerometerType-Ch2</Parameter>
                <Parameter>TransducerNominalSensitivity-Ch2</Parameter>
                <Parameter>TransducerSensitivityUnit-Ch2</Parameter>
                <Parameter>TransducerCapacitance-Ch2</Parameter>
                <Parameter>TransducerWeight-Ch2</Parameter>
                <Parameter>TransducerUsePolarizationVoltage-Ch2</Parameter>
                <Parameter>TransducerIsFreeField-Ch2</Parameter>
                <Parameter>TransducerIsCCLDPowered-Ch2</Parameter>
                <Parameter>TransducerPreampSerialNo-Ch2</Parameter>
                <Parameter>TransducerDescription-Ch2</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Calibration Ch.1</Name>
                <Parameter>CalibrationTime</Parameter>
                <Parameter>CalibrationSensitivity</Parameter>
                <Parameter>CalibrationPreampSerialNo</Parameter>
                <Parameter>CalibrationUser</Parameter>
                <Parameter>CalibrationInput</Parameter>
                <Parameter>CalibrationType</Parameter>
                <Parameter>CalibrationCalibratorSerialNoName</Parameter>
                <Parameter>CalibrationComment</Parameter>
                <Parameter>CalibrationDeviationFromInitial</Parameter>
                <Parameter>CalibrationDeviationFromLast</Parameter>
                <Parameter>CICReferenceLevel</Parameter>
                <Parameter>CICReferenceTimeZone</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Calibration Ch.2</Name>
                <Parameter>CalibrationTime-Ch2</Parameter>
                <Parameter>CalibrationSensitivity-Ch2</Parameter>
                <Parameter>CalibrationPreampSerialNo-Ch2</Parameter>
                <Parameter>CalibrationUser-Ch2</Parameter>
                <Parameter>CalibrationInput-Ch2</Parameter>
                <Parameter>CalibrationType-Ch2</Parameter>
                <Parameter>CalibrationCalibratorSerialNoName-Ch2</Parameter>
                <Parameter>CalibrationComment-Ch2</Parameter>
                <Parameter>CalibrationDeviationFromInitial-Ch2</Parameter>
                <Parameter>CalibrationDeviationFromLast-Ch2</Parameter>
                <Parameter>CICReferenceLevel-Ch2</Parameter>
                <Parameter>CICReferenceTimeZone-Ch2</Parameter>
            </ParameterGroup>
            </groups>";
			} else {
				//  Configuration classes are
				//  _INTERNAL_Transducer
				//  _INTERNAL_Calibration
				//  _INTERNAL_System
				return @"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ System</Name>
                <Parameter>SerialNo</Parameter>
                <Parameter>User</Parameter>
                <Parameter>InstrumentType</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Transducer</Name>
                <Parameter>TransducerFriendlyName</Parameter>
                <Parameter>TransducerSerialNo</Parameter>
                <Parameter>TransducerName</Parameter>
                <Parameter>TransducerFamily</Parameter>
                <Parameter>MicrophoneType</Parameter>
                <Parameter>AccelerometerType</Parameter>
                <Parameter>TransducerNominalSensitivity</Parameter>
                <Parameter>TransducerSensitivityUnit</Parameter>
                <Parameter>TransducerCapacitance</Parameter>
                <Parameter>TransducerWeight</Parameter>
                <Parameter>TransducerUsePolarizationVoltage</Parameter>
                <Parameter>TransducerIsFreeField</Parameter>
                <Parameter>TransducerIsCCLDPowered</Parameter>
                <Parameter>TransducerPreampSerialNo</Parameter>
                <Parameter>TransducerDescription</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Calibration</Name>
                <Parameter>CalibrationTime</Parameter>
                <Parameter>CalibrationSensitivity</Parameter>
                <Parameter>CalibrationPreampSerialNo</Parameter>
                <Parameter>CalibrationUser</Parameter>
                <Parameter>CalibrationInput</Parameter>
                <Parameter>CalibrationType</Parameter>
                <Parameter>CalibrationCalibratorSerialNoName</Parameter>
                <Parameter>CalibrationComment</Parameter>
                <Parameter>CalibrationDeviationFromInitial</Parameter>
                <Parameter>CalibrationDeviationFromLast</Parameter>
                <Parameter>CICReferenceLevel</Parameter>
                <Parameter>CICReferenceTimeZone</Parameter>
            </ParameterGroup>
            </groups>";
			}
		}

		/// <summary>
		///		Returns the system parameter view nodes for the specified instrument type.
		/// </summary>
		public static string SystemParameterNodes(InstrumentTypes instrumentType) {
			// The node ParameterGroup names must equal the group names in SystemParameterGroups
			// for the same instrument type. Type2270 has per-channel groups, and all other types
			// have one transducer group and one calibration group.
			if (instrumentType == InstrumentTypes.Type2270) {
				return @"<View>
                <Name>Not visible in 2250 GUI - export only</Name>
                <Node>
                    <LocalName>Export.Tags.System</LocalName>
                    <ParameterGroup>_INTERNAL_ System</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Transducer_Ch1</LocalName>
                    <ParameterGroup>_INTERNAL_ Transducer Ch.1</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Transducer_Ch2</LocalName>
                    <ParameterGroup>_INTERNAL_ Transducer Ch.2</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Calibration_Ch1</LocalName>
                    <ParameterGroup>_INTERNAL_ Calibration Ch.1</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Calibration_Ch2</LocalName>
                    <ParameterGroup>_INTERNAL_ Calibration Ch.2</ParameterGroup>
                </Node>
            </View>";
			} else {
				return @"<View>
                <Name>Not visible in 2250 GUI - export only</Name>
                <Node>
                    <LocalName>Export.Tags.System</LocalName>
                    <ParameterGroup>_INTERNAL_ System</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Transducer</LocalName>
                    <ParameterGroup>_INTERNAL_ Transducer</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>Export.Tags.Calibration</LocalName>
                    <ParameterGroup>_INTERNAL_ Calibration</ParameterGroup>
                </Node>
            </View>";
			}
		}
		#endregion


		/// <summary>
		///		Gets reference to object that specifies the timer control instance.
		/// </summary>
		///	<remarks>
		///		All timers should be requested through this property when available. 
		///	</remarks>
		public TimerControl Timers {
			get {
				return timerControl;
			}
		}

		public void StartThreads() {
		}

		public IPersistentDataTemplate PreviousTemplate {
			get {
				return previousTemplate;
			}
		}

		public virtual IPersistentDataProject TemporaryProject {
			get {
				return TemporaryProjects(currentTemporaryProject);
			}
		}

		public virtual bool AnyTemporaryProjects {
			get {
				// False when the array is null or when every entry is null.
				if (temporaryProject == null) {
					return false;
				} else {
					for (int i = 0; i < temporaryProject.Length;i++) {
						if (temporaryProject[i] != null) {
							return true;
						}
					}
					return false;
				}
			}
		}
		#endregion

	}
}
