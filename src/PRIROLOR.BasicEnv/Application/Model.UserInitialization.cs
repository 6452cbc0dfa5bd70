/*
 * Runs the model's startup steps and related helpers. At power-up it picks the user to log in: the
 * user tied to a timer start, otherwise the last user, otherwise the default user, created if
 * needed. It may show a login screen on every GUI at once and then moves the state machine to
 * LoggedIn, InvalidLogin or EmergencyShutdown. After a successful login it marks quick templates
 * from a license check that finds each template's model type by reflection. It also hooks up
 * transducer parameter handlers, registers the model commands, and recovers a temporary project
 * left behind by a power-off by moving its annotations and recording into a named project.
 */
using System;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// A Document view implementation.
	/// </summary>
    public partial class Model : ITemplateModelSupport, IModel, IDisposable
    {
		#region Private Methods

        /// <summary>
        /// Initialize the user.
        /// </summary>
        private void InitializeUser()
        {
            // Timing is bracketed with Start here and End in the finally block, so the interval is
            // closed even when an exception or an early return leaves the try block.
            ModelPerformance.Start(ModelPerformanceType.ModelInitializeUser);

            // A failure is only recorded inside the try block; the error popup and emergency
            // shutdown run after the finally block, once timing has ended.
            bool fatalError = false;
            string fatalErrorText = null;


            try
            {
                // Read once up front; in multi-user mode the login screen is shown even when the
                // chosen user has no password.
                bool multiUser = PersistentData.MultiUser;
                bool useTimer = false;
                // A timer start counts only when Timers exists, the model is in Instrument mode,
                // Timers.TimerStart is set, and the power-up was caused by the external RTC; any
                // other power-up cause clears useTimer and resets ActiveTimer.
                if (Timers != null)
                {
                    useTimer = (modelMode == ModelMode.Instrument) && Timers.TimerStart;

                    PRIROLOR.BasicEnv.Hardware.BKPowerManager.PowerUpCause powerUpCause;
                    PRIROLOR.BasicEnv.Hardware.BKPowerManager.GetPowerUpCause(out powerUpCause);
                    if (powerUpCause == PRIROLOR.BasicEnv.Hardware.BKPowerManager.PowerUpCause.PowerUpCauseExternalRTC)
                    {
                        PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("Timer Start");
                    }
                    else
                    {
                        useTimer = false;
                        Timers.ActiveTimer = -1; // continue
                    }
                }
                // The last user from the instrument setup is the default choice; a timer start
                // replaces it below.
                IPersistentDataUser user = instrumentSetup.GetLastUser(true);
                // On a timer start the timer's user replaces the last user. If no user has that
                // name, user becomes null and the default-user fallback further down takes over.
                if (useTimer)
                {
                    string activeTimerUser = Timers.ActiveTimerUser;
                    user = PersistentData.GetUser(activeTimerUser);
                    if (user != null)
                    {
                        String timerTemplate = Timers.ActiveTimerTemplate;
                        // Only a non-null, non-empty timer template path replaces the user's
                        // LastTemplate.
                        if (timerTemplate != null && timerTemplate != "")
                            user.LastTemplate = user.GetTemplateFromPath(timerTemplate);
                    }
                }
                // The flag starts true for every mode except Pulse. It is read from the ModelMode
                // system parameter, not from the modelMode field. Although it is named autoLogin,
                // true leads into the branch that may show the login screen and traces "Manual
                // Login"; false traces "Auto Login".
                PRIROLOR.Platform.Utility.IParameter parameter = systemParameters["ModelMode"];
                bool autoLogin = ((ModelMode)parameter.Value) != ModelMode.Pulse;


                if (user == null) // this should never happen but we must protect against it
                {
                    // Fallback: look up the default user by name and create it only if that fails;
                    // CreateUserBegin must be followed by CreateUserEnd to finish the new user.
                    user = PersistentData.GetUser(PersistentDataDefaults.DefaultUserName);
                    if (user == null)
                    {
                        user = PersistentData.CreateUserBegin(PersistentDataDefaults.DefaultUserName);
                        user.CreateUserEnd();
                    }
                }

                // Set before the login decision so the chosen user is current even when no login
                // screen appears; ShowLogin also passes currentUser to the GUIs as the default
                // user.
                CurrentUser = user;

                // The login branch stays enabled only if RestartingLoggingTemplate returns true
                // for the user's last measurement state.
                autoLogin = (autoLogin && RestartingLoggingTemplate(currentUser.LastMeasState));

                // Project(Template) name edition should not restored
                if (currentUser.LastTemplate != null
                               && currentUser.LastTemplate.TemplateTypeName == "NMT")
                {
                    // A last template of type NMT always skips the login branch.
                    autoLogin = false;
                }

                // The instrument type settles the final flag. For TypeUnknown, Type2250 and
                // Type2270 a timer start also skips login, and showAccreditedCalibration copies
                // the result. For the two Light types showAccreditedCalibration takes the flag as
                // it stands, then login is disabled. For example, Type2250Light with the flag true
                // gives showAccreditedCalibration true and no login screen. Any other type leaves
                // the flag as is, and showAccreditedCalibration stays false.
                InstrumentTypes instrumentTypePulse = GetInstrumentTypePulse();
                showAccreditedCalibration = false;
                switch (instrumentTypePulse)
                {
                    case InstrumentTypes.TypeUnknown:
                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:
                        autoLogin = (autoLogin && !useTimer);
                        showAccreditedCalibration = autoLogin;
                        break;
                    case InstrumentTypes.Type2250Light:
                    case InstrumentTypes.Type2250MatronLight:
                        showAccreditedCalibration = autoLogin;
                        autoLogin = false;
                        break;
                }

                if (autoLogin)
                {
                    IPersistentDataLock lockedUsers = null;
                    // The screen appears when multi-user mode is on or the user has a password;
                    // otherwise the current user is kept without asking.
                    if (multiUser || user == null || (user != null && user.Password != null))
                    {
                        user = ShowLogin();
                        // The login dialog can end with the instrument powering off or exiting. In
                        // that case the method returns without any transition, and the users are
                        // not told that initialization finished.
                        if (stateMachine.CurrentState == ModelState.PowerOff || stateMachine.CurrentState == ModelState.Exiting)
                        {
                            return;
                        }
                        if (user != null)
						{
							// The chosen user must accept a shared lock; a null lock means it
							// cannot be taken, which ends in a warning and InvalidLogin. A lock
							// that is taken is released once CurrentUser has been set.
							lockedUsers = user.Lock(PersistentDataLockType.Shared);
							if (lockedUsers == null)
							{
                                QueryUser(localizationManager.GetString("GUI.Warning.SelectedUserLocked"), PopUpButtons.Ok, PopUpSeverity.Warning);
								stateMachine.DoTransition(ModelStateTransition.InvalidLogin);
								return;
							}
						}
						else
						{
                            // A null result from ShowLogin means no user was chosen; the state
                            // machine gets InvalidLogin, and LoggedIn is never reached.
                            QueryUser(localizationManager.GetString("GUI.Warning.MustSelectUser"), PopUpButtons.Ok, PopUpSeverity.Warning);
							stateMachine.DoTransition(ModelStateTransition.InvalidLogin);
							return;
						}					
					}
                    CurrentUser = user;

                    DebugPrint.Trace("Manual Login of User: " + user.Name);
                    if (lockedUsers != null)
                    {
                        lockedUsers.Unlock();
                        lockedUsers = null;
                    }
                }
                else
                {
                    if (modelMode != ModelMode.Pulse)
                        DebugPrint.Trace("Auto Login of User: " + user.Name);
                }
                // Reached only on the success paths; each early return above skips LoggedIn.
                stateMachine.DoTransition(ModelStateTransition.LoggedIn);
            }
            catch (Exception ex)
            {
                fatalError = true;
                // Any exception in the sequence is treated as fatal and keeps the full exception
                // text for the popup.
                fatalErrorText = GetFullExceptionText(ex, null);
            }
            finally
            {
                ModelPerformance.End(ModelPerformanceType.ModelInitializeUser);
            }

            if (fatalError)
            {
				// With text "X" the message reads "Could not initialize instrument", a new line,
				// "X", a blank line, then RestartText; with null text the extra line is left out.
				string text = string.Format("Could not initialize instrument{0}\n\n{1}", (fatalErrorText != null ? "\n" + fatalErrorText : ""), RestartText);
				QueryUser(text, PopUpButtons.Ok, PopUpSeverity.Error);
				stateMachine.DoTransition(ModelStateTransition.EmergencyShutdown);
			}
            else //Update quick templates
            {
                // Quick-template flags are refreshed only after a successful login, and without
                // forcing, so templates already initialized keep their flags.
                InitializeUserAfterInstallation(false);
            }

            // Every model user is told that initialization finished, whether it succeeded or
            // failed fatally, but not after the early returns for power-off, exiting or invalid
            // login.
            int cnt = modelUsers.Count;
			for (int i = 0; i < cnt; i++)
			{
				modelUsers[i].InitializeUserFinished();
			}
		}

		#endregion

        #region Interface to Metadata

        /// <summary>
        /// Returns projectMetadata, which only InitializeMetaDataSettings creates; it stays null
        /// until that runs on a Type2250 or Type2270 instrument.
        /// </summary>
        public Metadata Metadata
        {
            get { return projectMetadata; }
        }

        /// <summary>
        /// Applies only to Type2250 and Type2270. It creates the Metadata object once, then loads
        /// metadata preferences from the project's annotation group, or from the current user with
        /// no group when project is null, passing the localized local name. With neither a project
        /// nor a user it reads nothing.
        /// </summary>
        public void InitializeMetaDataSettings(IPersistentDataProject project)
        {
            if ((InstrumentType == InstrumentTypes.Type2250) || (InstrumentType == InstrumentTypes.Type2270))
            {
                if (projectMetadata == null)
                    projectMetadata = new Metadata(this, true);

                string localName = Localization.GetString("GUI.MetaData.LocalName");

                if (project != null)
                {
                    IStorageAnnotationGroup annotationGroup = project.MetaDataAnnotationGroup;

                    project.Metadata.GetMetaData(annotationGroup, projectMetadata.MetadataPreferences, localName);
                }
                else
                    if (currentUser != null)
                    {
                        currentUser.Metadata.GetMetaData(null, projectMetadata.MetadataPreferences, localName);
                    }
            }
        }


        #endregion 


        #region Template refresh

        /// <summary>
        /// Forces every template to be rechecked and the template view to be reset, whether or not
        /// a template was already initialized.
        /// </summary>
        public void RefreshTemplatesOnQuickView()
        {
            InitializeUserAfterInstallation(true);
        }


        /// <summary>
        /// Acts only for the primary model in Instrument mode on Type2250 or Type2270. Each
        /// top-level template not yet initialized after installation, or every one when forced,
        /// gets IsQuickTemplate from its license check and is marked initialized, so unforced calls
        /// check each template once. If anything changed, or the call was forced, the display
        /// setting templateView is set to 0. Any exception ends the pass silently; templates
        /// already updated keep their new flags.
        /// </summary>
        private void InitializeUserAfterInstallation(bool forceRefresh)
        {
            try
            {
                if (IsPrimaryModel && (ModelMode == ModelMode.Instrument))
                {
                    if ((instrumentType == InstrumentTypes.Type2250) || (instrumentType == InstrumentTypes.Type2270))
                    {
                        IPersistentDataTemplateFolder TopTemplateFolder = CurrentUser.TopTemplateFolder;
                        IPersistentDataTemplateCollection TemplateFolder = TopTemplateFolder.Templates;
                        int numberOfTemplates = TemplateFolder.Count;
                        bool needRefresh = false;
                        for (int i = 0; i < numberOfTemplates; i++)
                        {
                            if (!TemplateFolder[i].IsTemplateInitializedAfterInstallation || forceRefresh)
                            {
                                TemplateFolder[i].IsQuickTemplate = LicenseValid(TemplateFolder[i].TemplateTypeName);
                                TemplateFolder[i].IsTemplateInitializedAfterInstallation = true;
                                needRefresh = true;
                            }
                        }
                        if (needRefresh || forceRefresh)
                        {
                            DisplaySettings displaySettings;
                            // Read, change one field, write back, so the other display settings
                            // keep their values.
                            CurrentUser.Preferences.GetDisplaySettings(out displaySettings);
                            displaySettings.templateView = 0;
                            CurrentUser.Preferences.SetDisplaySettings(displaySettings);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Finds the required licenses for a template type by reflection. For example, " loggingSlm
        /// " is trimmed and upper-cased with the invariant culture to "LOGGINGSLM", mapped to an
        /// assembly-qualified model type name, and that type's DefaultRequiredLicense method is
        /// invoked with a null target, so it must be static. The only argument is this instrument's
        /// type, and the string array it returns goes to ValidCheck.
        /// </summary>
        private bool LicenseValid(string templateTypeName)
        {
            object[] arglist = null;
            string templatePath = "";

            templateTypeName = templateTypeName.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            templatePath = getTemplateType(templateTypeName);
            
            Type objType = Type.GetType(templatePath);
            System.Reflection.MethodInfo myMethod = objType.GetMethod("DefaultRequiredLicense");

            arglist = new object[1];
            arglist[0] = InstrumentType;

            string[] licenses = (string[])myMethod.Invoke(null, arglist);

            return (ValidCheck(licenses));
        }

        
        /// <summary>
        /// Each entry is either one module name, which must be valid, or '|'-separated
        /// alternatives. All alternatives from all such entries go into one pool, and at least one
        /// in the pool must be valid. For example, {"A", "B|C"} gives A and (B or C), while {"A|B",
        /// "C|D"} gives A or B or C or D. The arrays are sized to the entry count, so no more
        /// alternatives are collected than there are entries: {"A|B|C"} checks only A.
        /// </summary>
        public bool ValidCheck(string[] requiredLicense)
        {
            bool valid = true;

            string[] AndLicence, AndLicenceVersion, OrLicence, OrLicenceVersion;
            string licCheck = "";

            AndLicence = new string[requiredLicense.Length];
            AndLicenceVersion = new string[requiredLicense.Length];
            OrLicence = new string[requiredLicense.Length];
            OrLicenceVersion = new string[requiredLicense.Length];

            int andInc = 0, orInc = 0;
            for (int i = 0; i < requiredLicense.Length; i++)
            {
                licCheck = requiredLicense[i];
                string[] splitLic = licCheck.Split(new char[] { '|' });
                if (splitLic.Length == 1)
                {
                    AndLicence[andInc] = licCheck;
                    // Module versions come from VersionInformation, keyed by module name and cast
                    // to string.
                    AndLicenceVersion[andInc++] = (string)VersionInformation[licCheck];
                }
                else
                {
                    for (int j = 0; j < splitLic.Length && (orInc < OrLicence.Length); j++)
                    {
                        OrLicence[orInc] = splitLic[j];
                        OrLicenceVersion[orInc++] = (string)VersionInformation[splitLic[j]];
                    }
                }
            }

            // An empty license list leaves valid true, and no AND entries leaves the result to the
            // OR pool alone.
            for (int i = 0; i < andInc; i++)
            {
                // Only the major version is passed, meaning the text before the first dot. For
                // example, "3.1" gives 3.
                // A module this instrument does not know (no version) is not licensed.
                valid &= AndLicenceVersion[i] != null && PersistentData.ResourceManagement.Valid(AndLicence[i], int.Parse(AndLicenceVersion[i].Substring(0, AndLicenceVersion[i].IndexOf("."))));
            }

            // The OR pool is checked only when it is not empty, with versions cut to the major
            // number in the same way as the AND entries.
            if (orInc > 0)
            {
                bool valOR = false;
                for (int i = 0; i < orInc; i++)
                {
                    valOR |= PersistentData.ResourceManagement.Valid(OrLicence[i], int.Parse(OrLicenceVersion[i].Substring(0, OrLicenceVersion[i].IndexOf("."))));
                }
                valid &= valOR;
            }

            return valid;
        }

        /// <summary>
        /// Expects the upper-case name that LicenseValid produces. It returns an assembly-qualified
        /// type name in the Env-BasicEnvModel assembly, for Type.GetType, only when
        /// IsTemplateTypeValidForInstrument accepts the name; any other or unlisted name returns an
        /// empty string.
        /// </summary>
        private string getTemplateType(string templateTypeName)
        {           
            if (IsTemplateTypeValidForInstrument(templateTypeName))
            {
                switch (templateTypeName)
                {
                    case "SLM": return ("PRIROLOR.BasicEnv.Application.BasicEnv.SLMModel, Env-BasicEnvModel"); 
                    case "CPB": return ("PRIROLOR.BasicEnv.Application.BasicEnv.CPBModel, Env-BasicEnvModel"); 
                    case "LOGGINGCPB": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBModel, Env-BasicEnvModel");
                    case "LOGGINGSLM": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingSLMModel, Env-BasicEnvModel");
                    case "ENHANCEDLOGGINGCPB": return ("PRIROLOR.BasicEnv.Application.BasicEnv.EnhancedLoggingCPBModel, Env-BasicEnvModel"); 
                    case "ENHANCEDLOGGINGSLM": return ("PRIROLOR.BasicEnv.Application.BasicEnv.EnhancedLoggingSLMModel, Env-BasicEnvModel"); 
                    case "RT": return ("PRIROLOR.BasicEnv.Application.BasicEnv.ReverberationTimeModel, Env-BasicEnvModel");
                    case "SLMLIGHT": return ("PRIROLOR.BasicEnv.Application.BasicEnv.SLMLightModel, Env-BasicEnvModel");
                    case "CPBLIGHT1_1": return ("PRIROLOR.BasicEnv.Application.BasicEnv.CPBLightWholeOctavesModel, Env-BasicEnvModel"); 
                    case "CPBLIGHT1_3": return ("PRIROLOR.BasicEnv.Application.BasicEnv.CPBLightThirdOctavesModel, Env-BasicEnvModel"); 
                    case "LOGGINGSLMLIGHT": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingSLMLightModel, Env-BasicEnvModel"); 
                    case "LOGGINGCPBLIGHT1_1": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBLightWholeOctavesModel, Env-BasicEnvModel"); 
                    case "LOGGINGCPBLIGHT1_3": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBLightThirdOctavesModel, Env-BasicEnvModel");
                    case "FFT": return ("PRIROLOR.BasicEnv.Application.BasicEnv.FFTModel, Env-BasicEnvModel");
                    case "LOGGINGCPB-M1_3": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBMatronLightThirdOctavesModel, Env-BasicEnvModel");
                    case "LOGGINGSLM-M": return ("PRIROLOR.BasicEnv.Application.BasicEnv.LoggingSLMMatronLightModel, Env-BasicEnvModel"); 
                    case "BA": return ("PRIROLOR.BasicEnv.Application.BasicEnv.BAModel, Env-BasicEnvModel"); 
                    case "DUALCHBA": return ("PRIROLOR.BasicEnv.Application.BasicEnv.DualChBAModel, Env-BasicEnvModel"); 
                    case "NMT": return ("PRIROLOR.BasicEnv.Application.BasicEnv.NMTModel, Env-BasicEnvModel"); 
                    case "SI": return ("PRIROLOR.BasicEnv.Application.BasicEnv.SIModel, Env-BasicEnvModel");
                }
            }

            return "";
        }

        #endregion  

        /// <summary>
		/// Initialize the transducer - layout updates, parameter callbacks and check uning che exisiting data in NGP.
		/// </summary>
		private void InitializeTransducer()
		{
			// Channel 1 uses the bare parameter names and channel 2 the same names with
			// ChannelName(Ch2) appended, so every subscription here is made once per channel.
			ModelPerformance.Start(ModelPerformanceType.ModelInitializeTransducer);

			PRIROLOR.Platform.Utility.IParameter transducerIdParameter = systemParameters["TransducerId"];
			// The transducer ID is the only parameter watched both before and after a change.
			transducerIdParameter.BeforeChange += transducerId_BeforeChange;
			transducerIdParameter.AfterChange += transducerId_AfterChange;
			transducerIdParameter = systemParameters["TransducerId" + ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)];
			transducerIdParameter.BeforeChange += transducerId_BeforeChange;
			transducerIdParameter.AfterChange += transducerId_AfterChange;

			PRIROLOR.Platform.Utility.IParameter transducerFamilyParameter = systemParameters["TransducerFamily"];
			transducerFamilyParameter.AfterChange += transducerFamilyParam_AfterChange;
     		transducerFamilyParameter = systemParameters["TransducerFamily" + ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)];
			transducerFamilyParameter.AfterChange += transducerFamilyParam_AfterChange;

			PRIROLOR.Platform.Utility.IParameter calibrationParam = SystemParameters["CalibrationSensitivity"];
			calibrationParam.AfterChange += calibrationSensitivityParam_AfterChange;
     		calibrationParam = SystemParameters["CalibrationSensitivity" + ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)];
			calibrationParam.AfterChange += calibrationSensitivityParam_AfterChange;

			// The channel-2 suffix used for the long list below. The channel-1 and channel-2 lists
			// must stay in step, or one channel would miss a change.
			string ch = ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);

			// TransducerFamily is subscribed to twice per channel, to
			// transducerFamilyParam_AfterChange above and to Transducer_AfterChange here.
			systemParameters["TransducerSerialNo"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerName"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerDescription"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerPreampSerialNo"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerFamily"].AfterChange += Transducer_AfterChange;
			systemParameters["MicrophoneType"].AfterChange += Transducer_AfterChange;
			systemParameters["AccelerometerType"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerNominalSensitivity"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerUsePolarizationVoltage"].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerIsFreeField"].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerCapacitance"].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerIsCCLDPowered"].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerWeight"].AfterChange += Transducer_AfterChange;

			systemParameters["TransducerSerialNo" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerName" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerDescription" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerPreampSerialNo" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerFamily" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["MicrophoneType" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["AccelerometerType" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerNominalSensitivity" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerUsePolarizationVoltage" + ch].AfterChange += Transducer_AfterChange;
			systemParameters["TransducerIsFreeField" + ch].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerCapacitance" + ch].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerIsCCLDPowered" + ch].AfterChange += Transducer_AfterChange;
            systemParameters["TransducerWeight" + ch].AfterChange += Transducer_AfterChange;

            // Update the transducers
            try
            {
                // Failing to load the known transducers is reported to the user and traced but is
                // not fatal; the current transducer is still updated for both channels afterwards.
                UpdateTransducers ();
            }
            catch (Exception ex)
            {
                string fatalErrorText = GetFullExceptionText (ex, null);
                string text = string.Format ("Could not get known transducers{0}", (fatalErrorText != null ? "\n" + fatalErrorText : ""));
                DebugPrint.Trace (text);
                QueryUser (text, PopUpButtons.Ok, PopUpSeverity.Error);
            }

            // Update the current transducer
			UpdateCurrentTransducer (PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
			UpdateCurrentTransducer (PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);

			ModelPerformance.End(ModelPerformanceType.ModelInitializeTransducer);
		}

        /// <summary>
		/// Add internal (model) commands.
		/// </summary>
		private void ModelAddCommands()
		{            
            // Each command gets this model as its target; together they make up the commands this
            // model handles internally.
            commands.Add(new CloseViewProjectCommand(this));
			commands.Add(new LogoutCommand(this));
			commands.Add(new NewProjectFromTemplateCommand(this));
			commands.Add(new LoadProjectCommand(this));
			commands.Add(new LoadTemplateCommand(this));
			commands.Add(new PowerOffSuspendEndCommand(this));
			commands.Add(new PowerOffSuspendStartCommand(this));
			commands.Add(new ResetTemplateCommand(this));
			commands.Add(new SaveCommand(this));
			commands.Add(new SaveTemplateCommand(this));
			commands.Add(new SetCurrentJobCommand(this));
			commands.Add(new SetLocalDateTimeCommand(this));
			commands.Add(new ShutdownCommand(this));
			commands.Add(new StartCalibrationCommand(this));
            commands.Add(new StartSoundAnnotationCommand(this));
			commands.Add(new StopCalibrationCommand(this));     
            commands.Add(new StopSoundAnnotationCommand(this));            
            commands.Add(new ViewProjectCommand(this));            
            commands.Add(new SaveTemplateAsCommand(this));
            commands.Add(new FreezeImageStreamingCommand(this));
            commands.Add(new StartImageStreamingCommand(this));
            commands.Add(new CaptureImageCommand(this));
            commands.Add(new InitializeCameraCommand(this));
            commands.Add(new AssignBitmapToCameraCommand(this));
            commands.Add(new DeleteTransducerCommand(this));
            commands.Add(new StartCICCalibrationCommand(this));
            commands.Add(new StopCICCalibrationCommand(this));
            commands.Add(new UpgradeStartCommand(this));
            commands.Add(new UpgradeStopCommand(this));
            commands.Add(new SaveLastCalibrationDateCommand(this));
            commands.Add(new SaveMetaDataCommand(this));
            commands.Add(new AddGpsNoteCommand(this));
            commands.Add(new SetUtcDateTimeCommand(this));
        }


		/// <summary>
		/// Cleanup on shutdown.
		/// </summary>
		private void ModelCleanupOnShutdown()
		{
			// Only the primary model unloads its template model on shutdown; other models do
			// nothing here.
			if (!isPrimaryModel)
				return;
			TemplateModelUnload(true);
		}


		/// <summary>
		/// Close the viewed project.
		/// </summary>
		private void ModelCloseViewProject()
		{
			// Runs under lockObject. It does nothing without a view model and template model;
			// otherwise it closes the project, deactivates the template, disposes the view model
			// and clears the field, in that order.
			lock (lockObject)
			{
                if ((viewModel == null) || (null == viewModel.TemplateModel))
                    return;

                viewModel.TemplateModel.CloseProject();
				viewModel.TemplateModel.Active = false;
				viewModel.Dispose();
				viewModel = null;
			}
		}


		/// <summary>
		/// Update the wait page for all GUIS.
		/// </summary>
		/// <param name="start">Pass true to start, false to end.</param>
		private void ModelUserShowPage(bool start)
		{
			// Starts or ends the wait page on every model user in the list.
			int cnt = modelUsers.Count;
			for (int i = 0; i < cnt; i++)
			{
				modelUsers[i].WaitPage(start);
			}
		}


		/// <summary>
		/// Rename a temporary project as we power on.
		/// </summary>
		/// <param name="resultProjectPath">The result described by the project's path in the data manager.</param>
		/// <returns>True if we handled a temporary project</returns>
		private bool RenameAndMoveTemporaryProject(out string resultProjectPath)
		{
			// Both outputs are cleared first, so the early false returns leave them null.
			resultProjectPath = null;
			recoveredProject = null;
			lock (lockObject)
			{
				try
				{
					// No recovery without a user or a last template, or when the last template's
					// type is one of the six listed; the names are compared with exact case.
					if ((currentUser == null) || (currentUser.LastTemplate == null) ||
                        (currentUser.LastTemplate.TemplateTypeName == "SLM") || (currentUser.LastTemplate.TemplateTypeName == "SLMLight") ||
                        (currentUser.LastTemplate.TemplateTypeName == "CPBLight1_1") || (currentUser.LastTemplate.TemplateTypeName == "CPB") || (currentUser.LastTemplate.TemplateTypeName == "FFT") || (currentUser.LastTemplate.TemplateTypeName == "CPBLight1_3"))
                    {
						return false;
					}

					// Temporary projects are looked for only in the device's annotation job, under
					// the names Temporary0 and Temporary1.
					IPersistentDataJob job = currentDevice.AnnotationJob;
					if (job == null)
					{
						return false;
					}

					IPersistentDataProject[] project = new IPersistentDataProject[2];
					project[0] = job.GetProject("Temporary0");
					project[1] = job.GetProject("Temporary1");

					bool Temporary0 = (project[0] != null);
					bool Temporary1 = (project[1] != null);

                    if (Temporary0)
                    {
                        // A temporary project of type RT, BA, SI or DUALCHBA is never recovered.
                        // It is deleted only when the last template is not one of those four
                        // types, and is left in place otherwise; either way it is dropped from the
                        // candidates.
                        if ((project[0].TemplateTypeName == "RT") || (project[0].TemplateTypeName == "BA") || (project[0].TemplateTypeName == "SI") || (project[0].TemplateTypeName == "DUALCHBA"))
					    {
                            if ((currentUser.LastTemplate.TemplateTypeName != "RT") && (currentUser.LastTemplate.TemplateTypeName != "BA") && (currentUser.LastTemplate.TemplateTypeName != "SI") && (currentUser.LastTemplate.TemplateTypeName != "DUALCHBA"))
                            {
                                this.temporaryProject = null;
                                project[0].Delete();									
						    }
                            project[0] = null;
						    Temporary0 = false;
					    }                                
                    }

                    if (Temporary1)
                    {
                        if ((project[1].TemplateTypeName == "RT") || (project[1].TemplateTypeName == "BA") || (project[1].TemplateTypeName == "SI") || (project[1].TemplateTypeName == "DUALCHBA"))
					    {
                            if ((currentUser.LastTemplate.TemplateTypeName != "RT") && (currentUser.LastTemplate.TemplateTypeName != "BA") && (currentUser.LastTemplate.TemplateTypeName != "SI") && (currentUser.LastTemplate.TemplateTypeName != "DUALCHBA"))
                            {
                                project[1].Delete();                                        
                                this.temporaryProject = null;
						    }
                            project[1] = null;
						    Temporary1 = false;
					    }                                
                    }

					IPersistentDataProject temporaryProject;

					if (Temporary0 && Temporary1)
					{
                        // When both remain, the one with the smaller CreationTime tick count, the
                        // older one, is recovered.
                        temporaryProject = project[0].CreationTime.Ticks < project[1].CreationTime.Ticks ? project[0] : project[1];                                  
					}
					else
					{
						if (Temporary0)
						{
							temporaryProject = project[0];
						}
						else if (Temporary1)
						{
							temporaryProject = project[1];
  
						}
						else
						{
							return false;
						}
					}

					// if data has been annotated but not saved,
					// then the data has become annotated automatically
					// by quitting the characterization or warmup templates
					// to powering off
					IPersistentDataJob currentJob = currentDevice.AnnotationJob;
    
					// Move the sound data and event annotations to the project
					IPersistentDataAnnotationCollection annotations = currentJob.Annotations;
					// Always takes index 0, which relies on MoveTo removing the annotation from
					// the job's collection until the collection is empty.
					while (annotations.Count > 0)
					{
						annotations[0].MoveTo(temporaryProject);
					}

					// Annotations in the project should now be numbered starting from one
					currentJob.SetAnnotationCounter(PersistentDataAnnotationType.Sound, 1);
					// Counters for all four annotation types are reset to 1 once the job's
					// annotations have moved into the project.
					currentJob.SetAnnotationCounter(PersistentDataAnnotationType.Text, 1);

					currentJob.SetAnnotationCounter(PersistentDataAnnotationType.SoundRec, 1);
					currentJob.SetAnnotationCounter(PersistentDataAnnotationType.Image, 1);

					// Move the the template to the user
					string sourceTemplate = temporaryProject.TemplateName;
                    // A missing template name is only traced.
                    if (sourceTemplate == null)
                    {
                        PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("RenameAndMoveTemporaryProject: No templateName");
                    }
                    IPersistentDataTemplate sourceTemplateNode = currentUser.TopTemplateFolder.GetTemplate(sourceTemplate);
					// The project must hold a file named after the template's UI name; if it is
					// missing, the template's UI files are copied into the project folder.
					string destinationTemplate = sourceTemplateNode.UI.Name;
					IStorageFolder projectStorage = temporaryProject.StorageFolder;
					IStorageFile projectTemplateFile = projectStorage.GetFile(destinationTemplate);

					if (null == projectTemplateFile)
					{
						// The template was setup from import, and because we are not saving with true templates, the files must be copied to the project.
						sourceTemplateNode.UI.CopyTo(projectStorage);
					}

					// Delete the old data stream
					IStorageRecording tempRecording = projectStorage.GetRecording("TempData");
					// TempData replaces Data: an existing Data recording is deleted and disposed
					// first, so the rename does not clash. Without TempData, Data is left
					// untouched.
					if (tempRecording != null)
					{
						IStorageRecording discardRecording = projectStorage.GetRecording("Data");
						if (discardRecording != null)
						{
							discardRecording.Delete(true);
							discardRecording.Dispose();
							discardRecording = null;
						}

						// Rename the temp recording now that the old discard recording has been moved away
						tempRecording.Rename("Data");
						tempRecording.Dispose();
						tempRecording = null; 
					}
                    
					// CurrentJob, or TopJob when there is none, is used only to check whether
					// ProjectName is taken; if it is, the project name is updated before the move.
					IPersistentDataJob targetJob = CurrentJob == null ? CurrentDevice.TopJob : CurrentJob;
                    IPersistentDataProject existingProject = targetJob.GetProject(SystemParameters["ProjectName"].ValueString);
                    if (existingProject != null)
                    {
                        UpdateProjectName(false); //Doesn't matter
                    }
					// The project moves into CurrentJob under the ProjectName value. Its metadata
					// is saved and its path returned, and the project name is updated again after
					// the move.
					IPersistentDataProject movedProject = (IPersistentDataProject)temporaryProject.MoveTo(CurrentJob, SystemParameters["ProjectName"].ValueString);
                    SaveMetaData(movedProject);
                    resultProjectPath = movedProject.Path;
                    recoveredProject = movedProject;
                    UpdateProjectName(false); //Doesn't matter
                    DebugPrint.Trace("RenameAndMoveTemporaryProject: " + recoveredProject.StorageFolder.FullPath);

					// Both temporaries are looked up again and any that remain, such as the one
					// not chosen, are deleted.
					project[0] = job.GetProject("Temporary0");
					project[1] = job.GetProject("Temporary1");
					if (project[0] != null)
					{
						project[0].Delete();
					}
					if (project[1] != null)
					{
						project[1].Delete();
					}

                    this.temporaryProject = null;
				}
				catch (Exception)
				{
                    PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("RenameAndMoveTemporaryProject: Exception - failed to rename temporary project.");
                    // Any exception traces the failure and returns false; steps already done, such
                    // as moved annotations, stay done, and recoveredProject may already be set.
                    return false;
                }
			}
			return true;
		}


		/// <summary>
		/// Show login screen and return a user.
		/// </summary>
		/// <returns>User object or null if cancelled.</returns>
		private IPersistentDataUser ShowLogin()
		{
			// Shows the login screen on all GUIs at once. CallObject holds the current user as
			// default and the last user, in the order ShowLoginThread reads them. The chosen user
			// is read from AnswerObject after DoCall. Unless the call was aborted, the GUIs still
			// showing the screen are cancelled, then the shared call slot is cleared. The result
			// is null when the login was cancelled.
			ModelPerformance.Start(ModelPerformanceType.ModelShowLogin);

			IPersistentDataUser user = instrumentSetup.GetLastUser(false);                
            IPersistentDataUser result = null;
 
            ModelUserSimultaneousCall.Create(this, ShowLoginCancel, ShowLoginThread);
		    ModelUserSimultaneousCall.SimultaneousCall.CallObject = new object[] { currentUser, user };
            ModelUserSimultaneousCall.SimultaneousCall.DoCall();
            result = (IPersistentDataUser)ModelUserSimultaneousCall.SimultaneousCall.AnswerObject;
             
            // If the call has been aborted by the object discovery, the user is already out - Don't call CancelLogin
            if (!ModelUserSimultaneousCall.SimultaneousCall.Aborted)
            {
                int cnt = modelUsers.Count;
                for (int i = 0; i < cnt; i++)
                {
                    if (ModelUserSimultaneousCall.SimultaneousCall.IsCallActive(i))
                    {
                        modelUsers[i].CancelLogin();
                    }
                }
            }

            ModelUserSimultaneousCall.SimultaneousCall = null;

			ModelPerformance.End(ModelPerformanceType.ModelShowLogin);
            return result;
		}

        /// <summary>
        /// Cancel callback given to Create: cancels the login on each GUI whose call is still
        /// active.
        /// </summary>
        private void ShowLoginCancel()
        {
            int cnt = modelUsers.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (ModelUserSimultaneousCall.SimultaneousCall.IsCallActive(i))
                {
                    modelUsers[i].CancelLogin();
                }
            }
        }


        /// <summary>
        /// Thread to show the login screen and return a user.
        /// </summary>
        private void ShowLoginThread()
        {
            // Runs once for each GUI. Index 0 of the argument array is the default user and index
            // 1 the last used user, as ShowLogin packs them; the thread's index picks which model
            // user shows the screen.
            object[] argument = (object[])ModelUserSimultaneousCall.SimultaneousCall.CallObject;
            IPersistentDataUser defaultUser = (IPersistentDataUser) argument[0];
            IPersistentDataUser lastUsedUser = (IPersistentDataUser)argument[1];
            IPersistentDataUser result = null;

            int index = ModelUserSimultaneousCall.SimultaneousCall.GetIndexOfCurrentThread();
            modelUsers[index].ShowLogin(defaultUser, lastUsedUser, out result);

			// Counts as success only when a user was chosen, and passes that user on as the
			// answer.
			ModelUserSimultaneousCall.SimultaneousCall.CallTerminated(result != null, result);
        }
    }
}
