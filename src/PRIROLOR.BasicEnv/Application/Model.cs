/*
 * Holds the application-wide model state and the rules for changing it. The static constructor
 * reads the hardware generation and instrument type once. It picks a default data path from
 * configuration and fills a table of option codes for that instrument. Each instance constructor
 * records the instrument type and persistent-data source, then calls CreateModel. The CurrentUser,
 * CurrentDevice and CurrentTemplate setters serialize on lockObject, lock the new item before
 * releasing the old one, and mirror each choice into a system parameter. Dispose tears down
 * sub-objects, locks, users, child models, persistent data, power state and parameter groups, then
 * timers and alarms.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Timers;
	using System.Threading;

	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.StateMachine;
	using PRIROLOR.Platform.Utility.DotNETExtensions;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
	
	using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.Application.MessageSystem;

	using Math = System.Math;

	/// <summary>Application layer.All other layers must derive from this class.
	/// Taking care of common and non-dependent layer issues like current user, current project,...</summary>
	public partial class Model : ITemplateModelSupport, IModel, IDisposable
	{
		public const int DefaultTimeHistoryCapacity = 100;		// Used for real-time
		
        // Constants
		private const string DateTimeFormatTrace = "dd-MM-yyyy HH:mm:ss.ff";

		private const string RestartText = "Powering instrument off";

		// Model internal events		
		/// <summary>
		/// Notification that Culture has changed
		/// The CultureEventHandler event handler is called when the current culture is changed.
		/// </summary>
		public virtual event CultureEventHandler CultureChanged = null;

		public virtual event System.EventHandler StartingSoundRecordingIcon = null;
		public virtual event System.EventHandler StoppingSoundRecordingIcon = null;

		// Fields
		internal static readonly TimeSpan oneSecondTimeSpan = new TimeSpan(0, 0, 1);
		private IPersistentDataTemplate previousTemplate;
		private Metadata projectMetadata;
		/// <summary>
		/// Shared by all instances: the static constructor sets it from GetInstrumentType, and
		/// every instance constructor overwrites it again, so it holds the type of the most
		/// recently constructed model. The shorter constructor overloads pass this current value
		/// on.
		/// </summary>
		private static InstrumentTypes instrumentType = InstrumentTypes.Type2250Light;
		private IPersistentDataTemplate pulseTemplateEdit;
		/// <summary>
		/// Assigned only in the static constructor and read by the three-argument constructor as
		/// the persistent data path.
		/// </summary>
		private static readonly string defaultPersistentDataPath = null;
		/// <summary>
		/// Read once in the static constructor. Later entries of the version table depend on it, so
		/// it must be set before that table is filled.
		/// </summary>
		private static SlmGeneration slmGeneration;
		/// <summary>
		/// Keyed by option code string. It is filled once per process in the static constructor,
		/// and Hashtable.Add would throw on a repeated key.
		/// </summary>
		private static Hashtable versionInformation = null;
		private static System.Diagnostics.TraceSwitch traceParameterUsage;
		/// <summary>
		/// Guards Dispose(bool) so a second call does nothing. It is set only after the whole
		/// teardown has finished.
		/// </summary>
		protected bool disposed;
		private bool templateModelNeedsRestart;
		private bool templateModelRestartEnabled;
		private ModelFlags modelFlags;
		protected int loadedCount;
		private ShutdownReason shutdownReason;
		protected ModelStateMachine stateMachine;
		private ITemplateModel templateModel;
		private CommandsList commands;
		private IParameterCollection setupParameters;
		private IParameterCollection outputParameters;
		private IParameterCollection systemParameters;
		private InstrumentSetup instrumentSetup;
		private PowerOffSuspend powerOffSuspend;
		private UserSetup userSetup;
		private System.Reflection.Assembly resourceAssembly;
		private ILocalizationManager localizationManager;
		private ModelUserCollection modelUsers;
		private IPersistentData persistentData;
		private SystemParameterGroup systemParameterGroup;
		private UnitParameterGroup unitParametergroup;
		private SystemSaveParameterGroup systemSaveParameterGroup;
		private TransducerParameterGroup transducerParameterGroup;
		private TransducerParameterGroup transducerParameterGroupCh2;
		private IPersistentDataUser currentUser;
		protected IPersistentDataLock currentUserLock;
		private IPersistentDataDevice currentDevice;
		private IPersistentDataLock currentDeviceLock;
		private IPersistentDataTemplate currentTemplate;
		private IPersistentDataLock currentTemplateLock;
		private IPersistentDataJob currentJob;
		private IPersistentDataJob removedCurrentJob;
		private IPersistentDataLock currentJobLock;
		private IPersistentDataProject currentProject;
		private IPersistentDataLock currentProjectLock;
		private IPersistentDataProject[] temporaryProject;
		public bool currentProjectIsSaved;
		/// <summary>
		/// Disposed from this model's Dispose. Being a Model itself, it runs the same teardown, but
		/// with a non-null parentModel, so it leaves the shared persistent data alone.
		/// </summary>
		protected Model viewModel;
		/// <summary>
		/// Null for every public constructor. Only the view constructor sets it, and Dispose uses a
		/// null parent plus persistentDataOwned to decide whether this model disposes
		/// persistentData.
		/// </summary>
		protected Model parentModel;
		protected ModelMode modelMode;
		private BatteryMonitor batteryMonitor;
		private bool loadingProject;
		private string persistentDataPath;
		private SoundAnnotationPlayer soundPlayer;
		private WatchdogWrapper watchdog;
		private IPersistentDataProject recoveredProject;
		private WaitMessageType waitMessageType;
		private string waitMessageParam;
		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread pleaseWaitThread;
		private bool pleaseWaitFinished;
		private int currentTemporaryProject;
		private IPersistentDataJob suspendCurrentJob;
		private IFrontendBase frontendBase;
		private string loadedProjectTemplatePath;
		private TimerControl timerControl;
		private static Hashtable dataTable = new Hashtable();
		private bool isRemoteModel;
		private PRIROLOR.BasicEnv.Hardware.CameraWrapper imageRecorder;
		private MessageHandler messageHandler;
		private InternalBatteryLowAlarm internalBatteryLowAlarm;
		private TriggerInputVoltageLowAlarm triggerInputVoltageLowAlarm;
		private LevelTriggerEventsAlarm LevelTriggerEventsAlarm;
		private DiskSpaceAlarm diskSpaceAlarm;
		private SMSReceive smsReceive;
		private DynDNS dynDNS;
		private WebServer wServer;
		private bool showAccreditedCalibration;
		private IUpgrade upgrade;
		private bool isConnectedUsingSerialModem;

		/// <summary>
		/// Serializes the CurrentUser, CurrentDevice and CurrentTemplate setters. The CurrentUser
		/// setter calls the other setters while holding it, which works because a C# lock is
		/// re-entrant on the same thread.
		/// </summary>
		private object lockObject = new object();
		/// <summary>
		/// Set to false when an existing IPersistentData is passed in or shared from a parent. The
		/// path-based constructor leaves it true.
		/// </summary>
		private bool persistentDataOwned = true;
		/// <summary>
		/// Only a primary model may change user, device or template. It also decides whether
		/// Dispose unhooks PersistentData.Changed, disposes the localization manager, prints
		/// statistics and powers off or terminates the power manager.
		/// </summary>
		protected bool isPrimaryModel = true;
		private DateTime resumeDateTime = DateTime.MinValue;
		private ModemModeType oldModemMode = ModemModeType.Undefined;
		private string modemCOMPort = "";

    /// <summary>
    /// Gets the channel from parameter's name.
    /// </summary>
    /// <param name="parameterName">The parameter name.</param>
    /// <returns>TChannels - Channel1, Channel2, ...</returns>
    public static TChannels GetChannel(string parameterName)
    {
      // Only a "-Ch2" suffix gives channel 2. A "-Ch1" suffix, no suffix, or a lower-case "-ch2"
      // all give Ch1, because EndsWith is case-sensitive here.
      if (parameterName.EndsWith("-Ch2"))
      {
        return TChannels.Ch2;
      }
      else
      {
        return TChannels.Ch1;
      }
    }

    /// <summary>
    /// Argument order matters. The result is true only when both transducers are microphone parts,
    /// the first is Part1 and the second is Part2, both have an OtherPart, and the first one's Id
    /// equals the second one's OtherPart.Id. Swapping the two arguments gives false.
    /// </summary>
    public static bool IsProbe(IPersistentDataTransducer transducer1, IPersistentDataTransducer transducer2)
    {
      // Any null argument or non-part transducer short-circuits the condition, so the default
      // false is returned.
      bool result = false;
      if (transducer1 != null &&
          transducer2 != null &&
          transducer1 is IPersistentDataMicrophonePartTransducer &&
          transducer2 is IPersistentDataMicrophonePartTransducer &&
          ((PersistentDataMicrophonePartTransducer)transducer1).Part == MicrophonePartType.Part1 &&
          ((PersistentDataMicrophonePartTransducer)transducer2).Part == MicrophonePartType.Part2 &&
          ((PersistentDataMicrophonePartTransducer)transducer1).OtherPart != null &&
          ((PersistentDataMicrophonePartTransducer)transducer2).OtherPart != null &&
          ((PersistentDataMicrophonePartTransducer)transducer1).Id == ((PersistentDataMicrophonePartTransducer)transducer2).OtherPart.Id)
      {
        result = true;
      }
      return result;
    }

    /// <summary>Gets the channel name</summary>
		/// <returns>Global name</returns>
		public static string ChannelName(TChannels channel)
		{
			// Returns a suffix to append to a base parameter name. For "Level", Ch1 gives "Level"
			// and Ch2 gives "Level-Ch2". Unlike the string overload, this never yields "-Ch1".
			switch(channel)
			{
				case TChannels.Ch1:
					return "";			// historical "feature", Ch1 is not specified in Ch1 parameters
				case TChannels.Ch2:
					return "-Ch2";		// renamed from "-ch2" to make one keyboard "exception". Other parameters already had the "-Ch2" ending
				default:
					return "";
			}
		}

    /// <summary>Gets the channel from parameter's name </summary>
    /// <param name="parameterName">Parameter's name</param>
    /// <returns>Channel number</returns>
    public static TChannels ChannelNumber(string parameterName)
    {
      // Checks "-Ch1" before "-Ch2". A name with neither suffix falls back to Ch1, the same as a
      // Ch1 name.
      if (parameterName.EndsWith("-Ch1"))
      {
        return TChannels.Ch1;
      }
      else if (parameterName.EndsWith("-Ch2"))
      {
        return TChannels.Ch2;
      }
      else
      {
        // This should never happen!
				return TChannels.Ch1;
      }
    }

    /// <summary>Gets the channel name from parameter's name </summary>
		/// <param name="parameterName">Parameter's name</param>
    /// <returns>Channel name</returns>
		public static string ChannelName(string parameterName)
		{
			// Echoes the suffix actually present in the name. So "X-Ch1" gives "-Ch1", while
			// ChannelName(TChannels.Ch1) gives an empty string.
			if (parameterName.EndsWith("-Ch1"))
			{
				return "-Ch1";
			}
			else if (parameterName.EndsWith("-Ch2"))
			{
				return "-Ch2";
			}
			else
			{
				return "";
			}
		}

    /// <summary>Removes the channel name from the parameter </summary>
    /// <param name="parameterName">Parameter's name</param>
    /// <returns>Parameter's Name</returns>
    public static string RemoveChannelName(string parameterName)
    {
			// Both suffixes are 4 characters long, so "Level-Ch2" becomes "Level". Names without a
			// suffix, including a lower-case "-ch2", are returned unchanged.
			if (parameterName.EndsWith("-Ch1") || parameterName.EndsWith("-Ch2"))
			{
				return parameterName.Substring(0, parameterName.Length - 4);
			}
			else
			{
				return parameterName;
			}
    }

    #region Constructors

    //-- Real constructor ----------------//
    InstrumentTypes instrumentTypePulse = InstrumentTypes.Type2250;
    /// <summary>
    /// Uses an existing persistent data object that this model does not own. All fields, including
    /// the hierarchy info, are set before CreateModel runs, since CreateModel is the last step.
    /// </summary>
    public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, IPersistentData persistentData, string initialUserName, ModelMode modelMode, ModelFlags modelFlags, InstrumentTypes instrumentType)
		{
      instrumentTypePulse = instrumentType;
      Model.instrumentType = instrumentType;
			// Bitwise flag test. When it is set, the flag is added to the caller's persistentData
			// object itself, before this model stores the reference.
			if ((modelFlags & ModelFlags.IgnoreWriteOnReadOnlyDevice) != 0)
			{
				persistentData.Flags |= PersistentDataFlags.IgnoreWriteOnReadOnlyDevice;
			}
			
			// save args
			this.resourceAssembly = resourceAssembly;
			this.persistentData = persistentData;			// pointer to existing object
			// Marks the object as not owned, so Dispose will not dispose the caller's persistent
			// data.
			persistentDataOwned = false;
			
			// model hierarchy info
			this.parentModel = null;
			this.modelFlags = modelFlags;
			this.isPrimaryModel = true;
			this.modelMode = modelMode;
			
			// create the model
			CreateModel(resourceContext, initialUserName, modelMode);
		}

		
		//-- Model constructor ---------------//
		public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, string persistentDataPath, string initialUserName, ModelMode modelMode, ModelFlags modelFlags, InstrumentTypes instrumentType)
		{
      // Here persistentData is not yet set and persistentDataOwned keeps its default true. Only
      // the path is stored before CreateModel.
      instrumentTypePulse = instrumentType;
      Model.instrumentType = instrumentType;
			this.resourceAssembly = resourceAssembly;
      instrumentTypePulse = instrumentType;
			this.persistentDataPath = persistentDataPath;
			this.parentModel = null;
			this.modelFlags = modelFlags;
			this.isPrimaryModel = true;		// even if the name indicates otherwise
			this.modelMode = modelMode;
			
			CreateModel(resourceContext, initialUserName, modelMode);
		}

        //-- Model constructor ---------------//
        public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, string persistentDataPath, string initialUserName, ModelMode modelMode, ModelFlags modelFlags, InstrumentTypes instrumentType, IPersistentDataTemplate template)
			: this(resourceAssembly, resourceContext, persistentDataPath, initialUserName, modelMode, modelFlags, instrumentType)
        {
            // Runs after the chained constructor, which has already called CreateModel. So
            // pulseTemplateEdit is still null while CreateModel runs.
            this.pulseTemplateEdit = template;
        }

		//-- Overloaded model constructor ---------------//
		public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, string persistentDataPath, string initialUserName, ModelMode modelMode)
			: this(resourceAssembly, resourceContext, persistentDataPath, initialUserName, modelMode, ModelFlags.None, Model.instrumentType)
		{
		}


		//-- Overloaded model constructor
		public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, string persistentDataPath, ModelMode modelMode, ModelFlags modelFlags)
			: this(resourceAssembly, resourceContext, persistentDataPath, null, modelMode, modelFlags, Model.instrumentType)
		{
		}

		//-- Overloaded model constructor ---------------//
		public Model(System.Reflection.Assembly resourceAssembly, string resourceContext, ModelMode modelMode)
			: this(resourceAssembly, resourceContext, defaultPersistentDataPath, modelMode, ModelFlags.None)
		{
		}

		//-- View constructor -------------------
		internal Model(Model parentModel, ModelMode modelMode, bool isPrimaryModel, ModelFlags modelFlags, InstrumentTypes instrumentType)
		{
			// A view model needs a parent to share resources from, so null is rejected before any
			// field is touched.
			if (parentModel == null)
			{
				throw new ArgumentNullException("parentModel", "Model constructor - the 'parentModel' must not be 'null'");
			}
      this.instrumentTypePulse = instrumentType;
      Model.instrumentType = instrumentType;
			// copy/share basic data from existing model
			resourceAssembly = parentModel.resourceAssembly;
			// The view shares its parent's localization manager and persistent data by reference.
			// It marks the data as not owned, so disposing the view leaves them alive.
			localizationManager = parentModel.localizationManager;
			persistentData = parentModel.persistentData;			// pointer to existing object
			persistentDataOwned = false;
			
			// model hierarchy info
			this.parentModel = parentModel;
			this.isPrimaryModel = isPrimaryModel;
			this.modelMode = modelMode;
			this.modelFlags = modelFlags;
			
			// create model internal data without touching 'persistentData'
			CreateModel(null, null, modelMode);
		}


		//-- Dummy old style constructor - just for C++ tools,etc ---------
		public Model(bool measurementsSupported)
    : this(null, null, measurementsSupported ? ModelMode.Instrument : ModelMode.NoMeasurement)
		{
		}
    #endregion Constructors

		// Static constructor
		static Model()
		{
			// Runs once, before the first use of Model. The generation is read before the version
			// table, because the table's BZ7232 entries depend on it.
			slmGeneration = SystemInfoFactory.CreateSystemInfo().SlmGeneration;
			instrumentType = GetInstrumentType();
			/////-- Constants initialization --///////
			switch(instrumentType)
			{
				// Each instrument type reads its own appSettings key. A missing key yields null,
				// as does any unlisted instrument type.
				case InstrumentTypes.Type2250:
					defaultPersistentDataPath = System.Configuration.ConfigurationManager.AppSettings["PersistentDataPath"];
					break;
        case InstrumentTypes.Type2250Light:
					defaultPersistentDataPath = System.Configuration.ConfigurationManager.AppSettings["PersistentDataPathLight"];
					break;
        case InstrumentTypes.Type2250MatronLight:
					defaultPersistentDataPath = System.Configuration.ConfigurationManager.AppSettings["PersistentDataPath-M"];
					break;
				case InstrumentTypes.Type2270:
					defaultPersistentDataPath = System.Configuration.ConfigurationManager.AppSettings["PersistentDataPath2270"];
					break;
				default:
					defaultPersistentDataPath = null;
					break;
			}

			// A null path falls back to the fixed default. A configured value is kept as given,
			// whether rooted or relative, since the rooted branch does nothing.
			if (defaultPersistentDataPath == null)
			{
				defaultPersistentDataPath = @"\2250Data";
			}
			else if (Path.IsPathRooted(defaultPersistentDataPath))
			{
				// use configured default persistent data directory
			}
			
			// Each instrument type gets its own set of distinct codes. Any type not listed in the
			// switch leaves the table empty.
			versionInformation = new Hashtable();
			switch(instrumentType)
			{
				case InstrumentTypes.Type2250:
					versionInformation.Add("BZ7222", "4.1.1");
					versionInformation.Add("BZ7223", "4.1.1");
					versionInformation.Add("BZ7224", "4.1.1");
					versionInformation.Add("BZ7225", "4.1.1");
					versionInformation.Add("BZ7226", "4.1.1");
					versionInformation.Add("BZ7227", "4.1.1");
					versionInformation.Add("BZ7228", "4.1.1");
					versionInformation.Add("BZ7230", "4.1.1");
					versionInformation.Add("BZ7231", "4.1.1");
					versionInformation.Add("BZ7232", "4.1.1");
					break;
				case InstrumentTypes.Type2270:
					versionInformation.Add("BZ7222", "4.1.1");
					versionInformation.Add("BZ7223", "4.1.1");
					versionInformation.Add("BZ7224", "4.1.1");
					versionInformation.Add("BZ7225", "4.1.1");
					versionInformation.Add("BZ7226", "4.1.1");
					versionInformation.Add("BZ7227", "4.1.1");
					versionInformation.Add("BZ7228", "4.1.1");
					versionInformation.Add("BZ7229", "4.1.1");	// "FFT Analyser" is not supported in the 2270, but _is_ needed for UI text elements
					versionInformation.Add("BZ7230", "4.1.1");
					versionInformation.Add("BZ7231", "4.1.1");
					// On 2270 the BZ7232 entry exists only for SlmGeneration G4 or later. For
					// example, an earlier generation gets ten entries here instead of eleven.
					if (slmGeneration >= SlmGeneration.G4)
					{
						versionInformation.Add("BZ7232", "4.1.1");
					}
					versionInformation.Add("BZ7233", "4.1.1");
					break;
        case InstrumentTypes.Type2250Light:
					versionInformation.Add("BZ7130", "4.1.1");
					versionInformation.Add("BZ7131", "4.1.1");
					versionInformation.Add("BZ7132", "4.1.1");
					versionInformation.Add("BZ7133", "4.1.1");
					versionInformation.Add("BZ7226", "4.1.1");
					versionInformation.Add("BZ7231", "4.1.1");
					// The same G4-or-later gate applies on Type2250Light.
					if (slmGeneration >= SlmGeneration.G4)
					{
						versionInformation.Add("BZ7232", "4.1.1");	// New octave analysers on 2250L
					}
          break;
        case InstrumentTypes.Type2250MatronLight:
          versionInformation.Add("BZ7140", "4.1.1");
          versionInformation.Add("BZ7141", "4.1.1");
          versionInformation.Add("BZ7231", "4.1.1");
          break;
			}

			// Debugging
			traceParameterUsage = new System.Diagnostics.TraceSwitch("ModelParameterUsage", "Parameter use");
		}

		// Clean-up
		public virtual void Dispose()
		{
			// Suppressing finalization first means the finalizer, and so Dispose(false), never
			// runs for an explicitly disposed model.
			GC.SuppressFinalize(this);
			// Cleanups are identical for the destructor.
			Dispose(true);
		}

		/// <summary>
		/// Public and callable more than once. The disposed flag is set only at the very end, so an
		/// exception midway leaves it false and a later call restarts the sequence.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if( !disposed )
			{
				// Only managed objects are torn down inside this branch. The timer, message
				// handler, alarms and network services after it are disposed on both the explicit
				// and the finalizer path.
				if( disposing )
				{
					// shutdown resourses which might be using all other resources
					ModelCleanupOnShutdown();

					// Cleanup managed resources
					if (upgrade!=null)
					{
						upgrade.Dispose();
						upgrade = null;
					}

					if(frontendBase!=null)
					{
						frontendBase.Dispose();
					}
					if (batteryMonitor != null)
					{
						batteryMonitor.Dispose();
						batteryMonitor = null;
					}
					if (soundPlayer != null)
					{
						soundPlayer.Dispose();
						soundPlayer = null;
					}
					if (imageRecorder != null)
					{
						imageRecorder.Dispose();
						imageRecorder = null;
					}

					IDisposable disp = null;
					if (projectMetadata != null)
					{
						projectMetadata.Dispose();
					}
					
					// locks
					if (currentProjectLock != null)
					{
						// Locks are released in the order project, job, template, device, user.
						// Each reference is nulled so the lock cannot be unlocked twice.
						currentProjectLock.Unlock();
						currentProjectLock = null;
					}
					if(currentJobLock != null)
					{
						currentJobLock.Unlock();
						currentJobLock = null;
					}
					if(currentTemplateLock != null)
					{
						currentTemplateLock.Unlock();
						currentTemplateLock = null;
					}
					if (currentDeviceLock != null)
					{
						currentDeviceLock.Unlock();
						currentDeviceLock = null;
					}
					if (currentUserLock != null)
					{
						currentUserLock.Unlock();
						currentUserLock = null;
					}

					// Abort any currently ongoing measurement.
					ModelUserSimultaneousCall smCall = ModelUserSimultaneousCall.SimultaneousCall;
					// Any ongoing simultaneous call is aborted before the users are disposed.
					if (smCall != null)
					{
						smCall.AbortCall();
					}

					// first stop delegates so no delete operations are propagated
					modelUsers.Added -= new ModelUserCollection.AddDelegate(modelUsers_Added);
					modelUsers.Removed -= new ModelUserCollection.RemoveDelegate(modelUsers_Removed);
					// The count is captured once, and users are disposed without being removed
					// from the collection. Then the reference is dropped.
					int nCount = modelUsers.Count;
					for (int i = 0; i < nCount; i++)
					{
						// remove legacy measurement and store event handling from old measurements
						disp = modelUsers[i] as IDisposable;
						if (disp != null)
						{
							disp.Dispose();
						}
					}
					// remove all users
					modelUsers = null;
					
					if (watchdog != null)
					{
						watchdog.Dispose();
						watchdog = null;
					}
					
					if (templateModel != null)
					{
						disp = templateModel as IDisposable;
						if (disp != null)
						{
							disp.Dispose();
						}
						templateModel = null;
					}

					// Disposing the view model recurses through this same method for the child.
					if (viewModel != null)
					{
						disp = viewModel;
						if (disp != null)
						{
							disp.Dispose();
						}
						viewModel = null;
					}

					// Only a primary model subscribed to Changed, so only it unsubscribes. The
					// data itself is disposed only by a top-level model that owns it, but the
					// reference is cleared in every case.
					if (persistentData != null)
					{
						if (isPrimaryModel)
						{
							persistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
						}

						if (parentModel == null && persistentDataOwned)
						{
							// This model created the 'persistentData', therefore delete it.
							// Remove it from Localization before disposing
							if (localizationManager != null)
							{
								// The auto-localization registration is removed before the object
								// is disposed.
								localizationManager.RemoveAutoLocalization(persistentData, "PersistentData");
							}

							persistentData.Dispose();
						}
						persistentData = null;

						// dispose localization manager
						if (isPrimaryModel && localizationManager is System.IDisposable)
						{
							(localizationManager as System.IDisposable).Dispose();
						}
					}

					if (instrumentSetup != null)
					{
						instrumentSetup.Dispose();
						instrumentSetup = null;
					}
					if (userSetup != null)
					{
						userSetup.Dispose();
						userSetup = null;
					}
					if (powerOffSuspend != null)
					{
						powerOffSuspend.Dispose();
						powerOffSuspend = null;
					}

					// shutdown device
					if (isPrimaryModel)
					{
						// A PowerOff state triggers a real power-off on 22x0 hardware. Any other
						// state only terminates the power manager, so the device stays on.
						ModelState state = stateMachine.CurrentState;
						if (state == ModelState.PowerOff)
						{
							// if shutting down because the power was removed do not power off
							if (BKOperatingSystem.IsType22x0)
							{
								// real power off
								BKPowerManager.PowerOff();
							}
						}
						else if (BKOperatingSystem.IsType22x0)
						{
							// only shut down the PowerManager because no power off had been requested
							BKPowerManager.Terminate();
						}
					}

					// parameters
					disp = setupParameters as System.IDisposable;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}
					
					disp = outputParameters as System.IDisposable;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}

					// Each parameter group is disconnected from systemParameters before it is
					// disposed. systemParameters itself is disposed last, after the UpgradeServer
					// handler has been removed.
					transducerParameterGroup.DisconnectFrom(systemParameters);
					disp = transducerParameterGroup;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}

					transducerParameterGroupCh2.DisconnectFrom(systemParameters);
					disp = transducerParameterGroupCh2;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}
					
					systemParameters["UpgradeServer"].AfterChange -= new ParameterEventHandler(UpgradeServer_AfterChange);

					systemSaveParameterGroup.DisconnectFrom(systemParameters);
					disp = systemSaveParameterGroup;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}
					
					systemParameterGroup.DisconnectFrom(systemParameters);
					disp = systemParameterGroup;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}
					
					disp = systemParameters as System.IDisposable;
					if (disp != null)
					{
						disp.Dispose();
						disp = null;
					}

					// show performance?
					if (isPrimaryModel)
					{
						ModelPerformance.DisplayStatistics();
					}

					// Runs last in the managed branch, after every object that might still issue
					// commands has been disposed.
					commands.Clear();
				}
				
				// timerControl is disposed but not nulled.
				if (timerControl != null)
				{
					// dispose anyway as we must take care of events
					timerControl.Dispose();
				}

				if (messageHandler != null)
				{
					messageHandler.Dispose();
					messageHandler = null;
				}
	
				if (internalBatteryLowAlarm != null)
				{
					internalBatteryLowAlarm.Dispose();
					internalBatteryLowAlarm = null;
				}

				if (triggerInputVoltageLowAlarm != null)
				{
					triggerInputVoltageLowAlarm.Dispose();
					triggerInputVoltageLowAlarm = null;
				}

				if( this.LevelTriggerEventsAlarm != null )
				{
					this.LevelTriggerEventsAlarm.Dispose();
					this.LevelTriggerEventsAlarm = null;
				}

				if (diskSpaceAlarm != null)
				{
					diskSpaceAlarm.Dispose();
					diskSpaceAlarm = null;
				}

				if (smsReceive!= null)
				{
					smsReceive.Dispose();
					smsReceive = null;
				}

				if (dynDNS!= null)
				{
					dynDNS.Dispose();
					dynDNS = null;
				}

				
				if (this.wServer != null)
				{
					this.wServer.Dispose();
					this.wServer = null;
				}
				
				disposed = true;
			}
		}
		
		//-- Destructor -----------------
		~Model()
		{
			// Passing false skips the managed branch, so only the timer, message handler, alarms
			// and network services are disposed here.
			Dispose(false);
		}

        #region Properties
    		
		/// <summary>Gets or sets the current template model</summary>
		/// <value>Selected template model</value>
		public virtual ITemplateModel TemplateModel
		{
			get
			{
				return this.templateModel;
			}
			set
			{
				this.templateModel = value;
			}
		}
	
		/// <summary>Gets commands list</summary>
		/// <value>Commands list</value>
		public virtual CommandsList Commands
		{
			get
			{
				return this.commands;
			}
		}
			
		/// <summary>Gets localization manager</summary>
		/// <value>Localization manager</value>
		public virtual ILocalizationManager Localization
		{
			get
			{
				return this.localizationManager;
			}
		}

		/// <summary>Gets user managers</summary>
		/// <value>User managers</value>
		public virtual IModelUserCollection ModelUsers
		{
			get
			{
				return this.modelUsers;
			}
		}
		
		/// <summary>Gets setup parameters reflecting the UserSetup.xml</summary>
		/// <value>Collection of parameters</value>
		public virtual IParameterCollection SetupParameters
		{
			get
			{
				return this.setupParameters;
			}
		}

		/// <summary>Gets output parameters</summary>
		/// <value>Collection of parameters</value>
		public virtual IParameterCollection OutputParameters
		{
			get
			{
				return this.outputParameters;
			}
		}

		/// <summary>Gets global system parameters</summary>
		/// <value>Collection of parameters</value>
		public virtual IParameterCollection SystemParameters
		{
			get
			{
				return this.systemParameters;
			}
		}		

		/// <summary>Gets current persistent data</summary>
		/// <value>Persistent data</value>
		public virtual IPersistentData PersistentData
		{
			get
			{
				return this.persistentData;
			}
		}

		/// <summary>Gets or sets the current user</summary>
		/// <value>Current user</value>
		/// <remarks>Changing the user will lock new user and release the lock on the previous user. If the new user cannot be locked, the old one is kept.</remarks>
		public virtual IPersistentDataUser CurrentUser
		{
			get
			{
				return this.currentUser;
			}
			set
			{
				// Only a primary model may change the user. A view model throws instead.
				if (!isPrimaryModel)
				{
					throw new InvalidOperationException("Model.CurrentUser - cannot change user for 'ViewModel'");
				}

				lock (lockObject)
				{
					// The same reference or the same name counts as no change. Names are compared
					// case-sensitively, and no locks or parameters are touched.
					if (this.currentUser == value)
					{
						// same user
						return;
					}
					if (this.currentUser != null && value != null && this.currentUser.Name == value.Name)
					{
						// same user name
						return;
					}

					// check access
					IPersistentDataLock lockUser = null;
					if (value != null)
					{
						// A shared lock is taken on the new user first. If it fails, the setter
						// returns silently and the old user and its lock stay in place.
						lockUser = value.Lock(PersistentDataLockType.Shared);
						if (lockUser == null)
						{
							return;
						}
					}

					// The old lock is released only after the new one has been obtained. This
					// relies on currentUserLock being non-null whenever currentUser is, which this
					// setter maintains.
					if (this.currentUser != null)
					{
						this.currentUserLock.Unlock();
						this.currentUserLock = null;
					}

					this.currentUser = value;
					this.currentUserLock = lockUser;

					// Both "User" and "ProjectName" must exist in systemParameters, since they are
					// read through its indexer.
					IParameter user = systemParameters["User"];
					IParameter project = systemParameters["ProjectName"];

					if (this.currentUser != null)
					{
						string userName = value.Name;

						// save last user
						this.PersistentData.LastUser = userName;
						user.SetValue(userName);
					}
					else
					{
						// A null user marks the parameter as undefined, and LastUser is left
						// unchanged.
						user.Undefined = true;
					}

					// Template names are refreshed for the new user before the dependent
					// selections are cleared.
					UpdateTemplateNames();

					project.Undefined = true;
					// The project is cleared first, then the job, template and device.
					// With a null user, the template and device are still cleared, and no last
					// template or device is recorded.
					this.CurrentProject = null;		// reset project
					// These nested setters re-enter lockObject on the same thread. Clearing the
					// template with null passes the CurrentTemplate no-user check, which rejects
					// only non-null templates.
					this.CurrentJob = null;			// reset job()
					this.CurrentTemplate = null;	// reset template
					this.CurrentDevice = null;		// reset device
				}
			}
		}		

		/// <summary>Gets or sets the current device</summary>
		/// <value>Device is valid</value>
		/// <remarks>Changing the device will get template model permission and lock new device and release the lock on the previous device.</remarks>
		public virtual IPersistentDataDevice CurrentDevice
		{
			get
			{
				return this.currentDevice;
			}
			set
			{
				// Only a primary model may change the device, mirroring the user setter.
				if (!isPrimaryModel)
				{
					throw new InvalidOperationException("Model.CurrentDevice - cannot change device for 'ViewModel'");
				}

	
				lock (lockObject)
				{
					if (this.currentDevice == value)
					{
						// same device
						return;
					}
					// Equals decides whether value is the current device. If so, nothing changes
					// and no lock is taken.
					if (this.currentDevice != null && this.currentDevice.Equals(value))
					{
						// same device name
						return;
					}
					// An invalid device is rejected with a localized error popup, and the current
					// device is kept.
					if (value != null && !value.IsValid)
					{
						// do not select invalid device
						string message = localizationManager.GetString("GUI.DeviceRemoved");
						QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);

						return;
					}

					// The template model can veto the change. It receives
					// templateModelNeedsRestart by ref, so it can set that flag even when it
					// allows the change.
					if (templateModel != null)
					{
						// check template model permission
						if (! templateModel.ConfirmChange(ConfirmedChange.CurrentDevice, ref this.templateModelNeedsRestart))
						{
							// permission not granted
							return;
						}
					}

					IParameter device = systemParameters["Device"];
					IPersistentDataLock lockDevice = null;
					if (value != null)
					{
						// check access
						lockDevice = value.Lock(PersistentDataLockType.Shared);
						if (lockDevice == null)
						{
							return;
						}
					}
					if (templateModel != null)
					{
						// On failure the "Device" parameter is restored to the old device's GUID,
						// or made undefined when there was none. The new lock is released and the
						// old lock is kept.
						if (!templateModel.CurrentDeviceChanged(currentDevice, value))
						{
							// restore device on error and return
							if (currentDevice != null)
							{
								device.ValueString = currentDevice.Guid.ToString();
							}
							else
							{
								device.Undefined = true;
							}
							if (lockDevice != null)
							{
								lockDevice.Unlock();
							}
							return;
						}
					}

					// The old lock is released only after every check has passed and the template
					// model has accepted the switch.
					if (this.currentDevice != null)
					{
						this.currentDeviceLock.Unlock();
						this.currentDeviceLock = null;
					}

					this.currentDevice = value;
					this.currentDeviceLock = lockDevice;

					if (this.currentUser != null)
					{
						// The user's last device is recorded, including null, whenever a user is
						// set.
						this.currentUser.LastDevice = value;
					}
					if (value != null)
					{
						// The parameter stores the device GUID as a string, the same form used
						// when restoring after a refused switch.
						device.SetValue(value.Guid.ToString());
					}
					else
					{
						device.Undefined = true;
					}
				}
			}
		}
		
		/// <summary>Gets or sets the current template</summary>
		/// <value>Selected template</value>
		/// <remarks>Changing the template will lock new template and release the lock on the previous template.</remarks>
		public virtual IPersistentDataTemplate CurrentTemplate
		{
			get
			{
				return this.currentTemplate;
			}
			set
			{
				// A non-null template needs a current user. This is checked before the
				// primary-model check, so a view model with no user gets this error first.
				if (currentUser == null && value != null)
				{
					throw new InvalidOperationException("Model.CurrentTemplate - no current user is set");
				}

				if (!isPrimaryModel)
				{
					throw new InvalidOperationException("Model.CurrentTemplate - cannot change template for 'ViewModel'");
				}

				lock (lockObject)
				{
					if (this.currentTemplate == value)
					{
						// same template
						return;
					}
					// Templates are matched by path. A different object with the same path is
					// treated as the current one.
					if (this.currentTemplate != null && value != null && this.currentTemplate.Path == value.Path)
					{
						// same template path
						return;
					}

					// check access
					IPersistentDataLock lockTemplate = null;
					if (value != null)
					{
						// A failed shared lock leaves the previous template and its lock
						// unchanged.
						lockTemplate = value.Lock(PersistentDataLockType.Shared);
						if (lockTemplate == null)
						{
							return;
						}
					}

					if (this.currentTemplate != null)
					{
						this.currentTemplateLock.Unlock();
						this.currentTemplateLock = null;
					}

					this.currentTemplate = value;
					this.currentTemplateLock = lockTemplate;

					if (value != null)
					{
						// currentUser is non-null here because of the check at the top of the
						// setter, which throws on a non-null value without a user.
						currentUser.LastTemplate = value;
					}

					IParameter template = systemParameters["Template"];

					if (value != null)
					{
						// save last template
						template.SetValue(value.Path);
					}
					else
					{
						// A null template marks the parameter undefined, and LastTemplate is not
						// changed.
						template.Undefined = true;
					}

					// Pulse 17: Update the currentTransducer based on the new template
					UpdateCurrentTransducer(TChannels.Ch1);
					// Both channels are refreshed after every accepted change, including a change
					// to null.
					UpdateCurrentTransducer(TChannels.Ch2);
				}
			}
		}

		#endregion
    /// <summary>
    /// Transducer ValueDomain.
    /// </summary>
    public virtual IValueDomainListCollection TransducerValueDomain()
    {
      // Builds an id/friendly-name list from the transducer database. An empty database gives an
      // empty collection.
      IPersistentDataTransducerCollection transducers = persistentData.TransducerDatabase.Transducers;
      IValueDomainListCollection valueDomain = new ValueDomainListCollection();
      int nCount = transducers.Count;
      for (int i = 0; i < nCount; i++)
      {
        IPersistentDataTransducer transducer = transducers[i];
        // UseProbe is called once per transducer. When true, only microphone-part and direct
        // transducers are listed; otherwise every transducer except microphone parts is listed.
        if (UseProbe())
        {
          ValueDomainListRecord vdRecord = new ValueDomainListRecord();
          vdRecord.Value = transducer.Id;
          vdRecord.Text = transducer.FriendlyName;
          if (transducer is PersistentDataMicrophonePartTransducer ||
            transducer is PersistentDataDirectTransducer)
          {
            valueDomain.Add(vdRecord);
          }
        }
        else
        {
          ValueDomainListRecord vdRecord = new ValueDomainListRecord();
          vdRecord.Value = transducer.Id;
          vdRecord.Text = transducer.FriendlyName;
          // Without a probe, microphone parts are left out, and every other type is added,
          // including direct transducers.
          if (!(transducer is PersistentDataMicrophonePartTransducer))
          {
            valueDomain.Add(vdRecord);
          }
        }
      }
      return valueDomain;
    }
		
	}
}
