/*
 * Part of the central Model that carries the state-machine entry points, the storage-format and
 * project-save routines, and logging and dialog helpers. Each StateTransition method takes
 * lockObject, runs a model operation inside a try/catch, and turns any exception into a trace line
 * and an error popup through GetFullExceptionText, DebugPrint.Trace and QueryUser. Each then
 * reports the outcome to stateMachine as a ModelStateTransition. The helpers share the fields
 * currentUser, currentProject, templateModel, systemParameters and modelUsers. Long disk
 * operations run between StartGeneralWaitThread and StopGeneralWaitThread so that a wait message
 * shows while the caller blocks.
 */
namespace PRIROLOR.BasicEnv.Application
{
    #region using statements

    using System;
    using System.Configuration;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    using PRIROLOR.BasicEnv;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.Platform.Tools;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;
    using PRIROLOR.Platform.Utility.Win32;
    using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

    #endregion


    /// <summary>
    /// Central model for the client framework complying to the PRIROLOR Model concept.
    /// </summary>
    public partial class Model : 
        PRIROLOR.BasicEnv.Application.ITemplateModelSupport,
        IModel, IDisposable
    {
        /// <summary>
        /// Initiates a transition to power off the instrument due to user request.
        /// </summary>
        internal void StateTransitionTurnOffRunning()
        {
            // The lock keeps the confirm step and the start of power-off from interleaving with
            // other state transitions on this model.
            lock (lockObject)
            {
                // With no template model loaded, power-off starts without asking. Otherwise the
                // template model may refuse the change, and it may also update
                // templateModelNeedsRestart through the ref argument.
                if (templateModel == null || templateModel.ConfirmChange(ConfirmedChange.PowerOff, ref templateModelNeedsRestart))
                {
                    powerOffSuspend.PowerOffSuspendStart();
                }
                else
                {
                    // A refused power-off is reported to the state machine, so the model leaves
                    // the turn-off state instead of waiting in it.
                    stateMachine.DoTransition(ModelStateTransition.TurnOffNotConfirmed);
                }
            }
        }

        /// <summary>
        /// Initiates a transition to power off the instrument when power is low.
        /// </summary>
        internal void StateTransitionTurnOffSafeMode()
        {
            lock (lockObject)
            {
                // Unlike the running case, low power skips the template model's confirmation and
                // starts power-off at once.
                powerOffSuspend.PowerOffSuspendStart();
            }
        }

        /// <summary>
        /// Unloads the current project or template and always signals UnloadedProjectTemplate
        /// afterwards, even when unloading threw, so the state machine moves on in both cases.
        /// </summary>
        internal void StateTransitionUnloadProjectOrTemplate()
        {
            lock (lockObject)
            {
                // The failure is only recorded inside the catch and reported after it, so the
                // popup and trace happen outside the try block.
                bool exceptionThrown = false;
                string exceptionText = null;
                try
                {
                    ModelUnloadCurrentProjectOrTemplate();
                }
                catch (Exception exc)
                {
                    exceptionThrown = true;
                    exceptionText = GetFullExceptionText(exc, null);
                }

                if (exceptionThrown)
                {
                    // Example: an exception text "X" gives "Could not unload project/template\nX".
                    // A null text gives the bare first sentence.
                    string message = string.Format("Could not unload project/template{0}", (exceptionText != null) ? "\n" + exceptionText : "");
                    DebugPrint.Trace(message);
                    QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
                }
                stateMachine.DoTransition(ModelStateTransition.UnloadedProjectTemplate);
            }
        }

        /// <summary>
        /// Picks the template type to load for a newly initialized user from a project, unloads the
        /// current template model if needed, and hands the result to the state machine. The
        /// project's own TemplateType wins. Without it, the current user's last template is used,
        /// or a template resolved from the project's TemplatePath when the user has no last
        /// template.
        /// </summary>
        internal void StateTransitionUserInitialized(IPersistentDataProject project, bool startup)
        {
            lock (lockObject)
            {
                bool exceptionThrown = false;
                string exceptionText = null;
                try
                {
                    bool modelUnloaded = false;
                    // A project that names its template type directly is passed on to the state
                    // machine as the carrier of that template.
                    if (project.TemplateType != null)
                    {
                        modelUnloaded = ModelUnloadTemplateModel(project.TemplateType);
                        stateMachine.DoTransition(ModelStateTransition.TemplateModelUnloaded, modelUnloaded, project, startup);
                    }
                    else if (currentUser != null)
                    {
                        IPersistentDataTemplate lastTemplate = currentUser.LastTemplate;
                        // The path lookup runs only when the user has no remembered template, so
                        // LastTemplate takes priority over project.TemplatePath.
                        if (lastTemplate == null && project.TemplatePath != null) 
                        {
                            lastTemplate = currentUser.GetTemplateFromPath(project.TemplatePath);
                        }
                        if (lastTemplate.TemplateType != null)
                        {
                            modelUnloaded = ModelUnloadTemplateModel(lastTemplate.TemplateType);
                        }
                        // Here the template, not the project, goes to the state machine, because
                        // the template came from the user rather than from the project.
                        stateMachine.DoTransition(ModelStateTransition.TemplateModelUnloaded, modelUnloaded, lastTemplate, startup);
                    }
                    else
                    {
                        // No template type on the project and no current user means there is
                        // nothing to load, which is treated like an exception but without
                        // exception text.
                        exceptionThrown = true;
                    }
                }
                catch (Exception exc)
                {
                    exceptionThrown = true;
                    exceptionText = GetFullExceptionText(exc, null);
                }

                if (exceptionThrown)
                {
                    string message = string.Format("Could not initialize user: '{0}'{1}", currentUser != null ? currentUser.Name : "<Unknown>", (exceptionText != null) ? "\n" + exceptionText : "");
                    DebugPrint.Trace(message);
                    QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
                    // Every failure path ends in TemplateModelLoadFailed, so the state machine
                    // never waits for a TemplateModelUnloaded that will not come.
                    stateMachine.DoTransition(ModelStateTransition.TemplateModelLoadFailed);
                }
            }
        }

        /// <summary>
        /// Template variant of user initialization. It unloads the template model for the given
        /// template's type and signals either TemplateModelUnloaded, with the unload result, or
        /// TemplateModelLoadFailed.
        /// </summary>
        internal void StateTransitionUserInitialized(IPersistentDataTemplate template, bool startup)
        {
            lock (lockObject)
            {
                bool modelUnloaded = false;
                bool exceptionThrown = false;
                string exceptionText = null;
                try
                {
                    // The returned flag tells the state machine whether a template model was
                    // actually unloaded. It stays false if the call throws.
                    modelUnloaded = ModelUnloadTemplateModel(template.TemplateType);
                }
                catch (Exception exc)
                {
                    exceptionThrown = true;
                    exceptionText = GetFullExceptionText(exc, null);
                }

                if (exceptionThrown)
                {
                    // This message reads currentUser.Name directly, so the method relies on a
                    // current user being set when it is called.
                    string message = string.Format("Could not initialize user: '{0}'{1}", currentUser.Name, (exceptionText != null) ? "\n" + exceptionText : "");
                    DebugPrint.Trace(message);
                    QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
                    stateMachine.DoTransition(ModelStateTransition.TemplateModelLoadFailed);
                }
                else
                {
                    stateMachine.DoTransition(ModelStateTransition.TemplateModelUnloaded, modelUnloaded, template, startup);
                }
            }
        }

        /// <summary>
        /// Opens a project for viewing via ModelViewProject. A failure is reported to the user but,
        /// unlike the other transitions here, signals nothing to the state machine.
        /// </summary>
        internal void StateTransitionViewProject(IPersistentDataProject project)
        {
            lock (lockObject)
            {
                bool exceptionThrown = false;
                string exceptionText = null;
                try
                {
                    ModelViewProject(project);
                }
                catch (Exception exc)
                {
                    exceptionThrown = true;
                    exceptionText = GetFullExceptionText(exc, null);
                }

                if (exceptionThrown)
                {
                    VibrationUnitCustomConversion.vucs = (VibrationUnitConversionScaled)dataTable["VUCS_PRIMARY_KEY"];
                    string message = string.Format("Could not view project: '{0}'{1}", project != null ? project.Name : "<Unknown>", (exceptionText != null) ? "\n" + exceptionText : "");
                    DebugPrint.Trace(message);
                    QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
                }
            }
        }

        /// <summary>
        /// Must be called when entering modes where power off must not be performed.
        /// </summary>
        public void StateTransitionDisablePowerOff()
        {
            // No lock is taken here. A null modelUsers list simply means there is nobody to
            // notify.
            if (modelUsers != null)
            {
                // The count is read once, so users added during the loop are not notified in this
                // pass.
                int usersCount = modelUsers.Count;
                for (int i = 0; i < usersCount; ++i)
                {
                    modelUsers[i].DisablePowerOff();
                }
            }
        }

        /// <summary>
        /// Must be called when power off is allowed again.
        /// </summary>
        public void StateTransitionEnablePowerOff()
        {
            // Counterpart of StateTransitionDisablePowerOff. Each model user is told that
            // power-off is allowed again, in list order.
            if (modelUsers != null)
            {
                int usersCount = modelUsers.Count;
                for (int i = 0; i < usersCount; ++i)
                {
                    modelUsers[i].EnablePowerOff();
                }
            }
        }

        #region helper properties
        /// <summary>
        /// True only when the RestartProjectAutomatic app setting exists and equals "YES" ignoring
        /// case. Example: "yes" and "Yes" give true, "Y" or a missing key give false.
        /// </summary>
        private bool RestartProject
        {
            get
            {
                string restartAutoOnPowerUpText = ConfigurationManager.AppSettings["RestartProjectAutomatic"];
                if (restartAutoOnPowerUpText == null)
                {
                    return false;
                }
                else
                {
                    return String.Compare(restartAutoOnPowerUpText, "YES", StringComparison.OrdinalIgnoreCase) == 0;
                }
            }
        }
        #endregion helper properties

        #region helper methods
        // For long operations the GUI is not responding, this is fine for v1.0 and Windows 2000,
        // but needs to be reviewed when appying to v2.0 and Windows XP, where the user can close
        // down the progress windows by clicking it.
        private Thread StartGeneralWaitThread(WaitMessageType waitMessageType)
        {
            // The message type is stored in a field because the ThreadStart procedure takes no
            // arguments. PleaseWaitThreadProc reads it from there.
            this.waitMessageType = waitMessageType;
            ThreadStart ts = new ThreadStart(PleaseWaitThreadProc);
            Thread t = new Thread(ts);
            t.Name = "Please Wait";
            // The finished flag is cleared before Start so the new thread cannot see a true value
            // left over from the previous wait.
            pleaseWaitFinished = false;
            t.Start();
            return t;
        }

        private void StopGeneralWaitThread(Thread t)
        {
            // Setting the flag before Join signals the wait thread to end. Join then blocks the
            // caller until PleaseWaitThreadProc returns.
            pleaseWaitFinished = true;
            t.Join();
        }

        /// <summary>
        /// Formats the storage device at devicePath after the user confirms the warning. Returns
        /// true only when the low-level format reports success. A cancel, a busy state or any
        /// failure returns false.
        /// </summary>
        public bool Format(string devicePath)
        {
            bool res = false;
            PopUpAnswer answer = QueryUser(Localization.GetString("GUI.Explorer.FormatDiscWarning"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
            if (answer == PopUpAnswer.Ok)
            {
                int indicator = 0;
                IParameter measState = outputParameters["MeasState"];
                IParameter NMTStatus = outputParameters["NMTStatus"];
                // Formatting is allowed when MeasState is Stopped and no NMTStatus output exists,
                // or when NMTStatus exists and its value is 2.
                if (((States)measState.Value == States.Stopped && NMTStatus == null) || ((NMTStatus != null) && (NMTStatus.ValueInt32 == 2)))
                {
                    // FormatStorageDevice shows its own failure popup, so this path returns
                    // without a second message.
                    if (!FormatStorageDevice(devicePath))
                    {
                        return false;
                    }
                    Thread t = StartGeneralWaitThread(WaitMessageType.WaitMessageFormatting);
                    // A non-zero indicator means success, the reverse of a zero return code. The
                    // wait thread is stopped before the result popup so the message is not shown
                    // under the wait display.
                    indicator = DiskToolsWrapper.Format(devicePath);
                    StopGeneralWaitThread(t);
                    if (indicator != 0)
                    {
                        QueryUser(Localization.GetString("GUI.Explorer.FormatDiskCompleted"), PopUpButtons.Ok, PopUpSeverity.Information);
                        // Persistent data is refreshed once after formatting and again after
                        // Mount, so the view matches the disk in both the unmounted and the
                        // remounted state.
                        UpdatePersistentData();
                        DiskToolsWrapper.Mount(devicePath);
                        UpdatePersistentData();
                        res = true;
                    }
                    else
                    {
                        QueryUser(Localization.GetString("GUI.Explorer.FormatDiskFailed"), PopUpButtons.Ok, PopUpSeverity.Error);
                        res = false;
                    }
                }
                else
                {
                    // The refusal text depends on which check failed. Without NMTStatus the
                    // blocker is unsaved measurement data; with it, the streamer is running.
                    if (NMTStatus == null)
                    {
                        QueryUser(Localization.GetString("GUI.Explorer.CantDoThatWithUnsavedData"), PopUpButtons.Ok, PopUpSeverity.Information);
                    }
                    else
                    {
                        QueryUser(Localization.GetString("GUI.Explorer.CantDoThatWhileStreamerRunning"), PopUpButtons.Ok, PopUpSeverity.Information);
                    }
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Prepares the storage device for formatting and returns false, after an error popup, only
        /// when a second attempt also fails. Its own wait thread runs from start to finish, around
        /// any prompt.
        /// </summary>
        private bool FormatStorageDevice(string devicePath)
        {
            Thread t = StartGeneralWaitThread(WaitMessageType.WaitMessageFormatting);
            // Leading backslashes are stripped because the wrapper takes a bare device name.
            // Example: "\\Disk" becomes "Disk".
            string storageDeviceName = devicePath.TrimStart(new char[] { '\\' });
            int removeState = 0;
            int indicator = DiskToolsWrapper.FormatStorageDevice(storageDeviceName, out removeState);
            // An indicator of 0 is the failure case that triggers the reset-and-retry path below.
            if (indicator == 0)
            {
                // This would mean that file operations are in process.
                // Try to close all file handles and call this method again
                indicator = DiskToolsWrapper.ResetStorageDevice(storageDeviceName, out removeState);
                // A non-zero removeState after the reset means the user has to remove and reinsert
                // the device. The wait thread is stopped so the prompt can be answered, then
                // restarted while the code waits for the device, with 5 passed as the limit.
                if (removeState != 0)
                {
                    string msg = string.Format(Localization.GetString("GUI.Explorer.FormatDiskRemoveReinsert"), storageDeviceName);
                    StopGeneralWaitThread(t);
                    QueryUser(msg, PopUpButtons.Ok, PopUpSeverity.Warning);
                    t = StartGeneralWaitThread(WaitMessageType.WaitMessageFormatting);
                    DiskToolsWrapper.WaitForStorageDevice(storageDeviceName, 5);
                }
                // The format is retried exactly once. A second 0 is final.
                indicator = DiskToolsWrapper.FormatStorageDevice(storageDeviceName, out removeState);
                if (indicator == 0)
                {
                    StopGeneralWaitThread(t);
                    QueryUser(Localization.GetString("GUI.Explorer.FormatDiskFailed"), PopUpButtons.Ok, PopUpSeverity.Error);
                    return false;
                }
            }
            StopGeneralWaitThread(t);
            return true;
        }

        /// <summary>
        /// Builds the parameter groups that make up the system parameters, fills the read-only
        /// ModelVersion, resets the dirty flags and attaches the model's AfterChange handlers. Any
        /// failure is traced and rethrown as InvalidOperationException with the original as inner
        /// exception.
        /// </summary>
        private void CreateSystemParameters()
        {
            try
            {
                systemParameterGroup = new SystemParameterGroup(localizationManager);
                systemSaveParameterGroup = new SystemSaveParameterGroup(localizationManager);
                transducerParameterGroup = new TransducerParameterGroup(localizationManager, instrumentType, TChannels.Ch1);
                transducerParameterGroupCh2 = new TransducerParameterGroup(localizationManager, instrumentType, TChannels.Ch2);
                unitParametergroup = new UnitParameterGroup(localizationManager);
                // The groups are connected only after all five exist. The named lookups below
                // depend on these connections supplying entries such as "Device" and
                // "ModelVersion".
                systemParameterGroup.ConnectTo(systemParameters);
                systemSaveParameterGroup.ConnectTo(systemParameters);
                transducerParameterGroup.ConnectTo(systemParameters);
                transducerParameterGroupCh2.ConnectTo(systemParameters);
                unitParametergroup.ConnectTo(systemParameters);

                // Create self-dependent system parameters
                System.Version modelVersion = this.Version;
                int numberOfDigits = 4;
                if (modelVersion.Revision == 0)
                {
                    --numberOfDigits;
                    if (modelVersion.Build == 0)
                    {
                        --numberOfDigits;
                    }
                }
                IParameter modelVersionParameter = systemParameters["ModelVersion"];
                modelVersionParameter.ValueString = Version.ToString(numberOfDigits);
                // ModelVersion is set first and then made read-only, so the value assignment
                // happens while write access is still in place.
                modelVersionParameter.Access = ParameterAccess.Read;

                IParameter pDevice = systemParameters["Device"];
                pDevice.AfterChange += new ParameterEventHandler(this.deviceParam_AfterChange);

                IParameter pTemplate = systemParameters["Template"];
                pTemplate.AfterChange += new ParameterEventHandler(this.templateParam_AfterChange);

                IParameter pJob = systemParameters["Job"];
                pJob.AfterChange += new ParameterEventHandler(this.jobParam_AfterChange);

                IParameter pProject = systemParameters["Project"];
                pProject.AfterChange += new ParameterEventHandler(this.projectParam_AfterChange);

                IParameter pProjectName = systemParameters["ProjectName"];
                pProjectName.AfterChange += new ParameterEventHandler(this.projectNameParam_AfterChange);

                IParameter pProjectDirty = systemParameters["ProjectDirty"];
                // A fresh model starts with both the project and the template marked as not dirty.
                pProjectDirty.SetValue(false);

                IParameter pTemplateDirty = systemParameters["TemplateDirty"];
                pTemplateDirty.SetValue(false);

                IParameter pCalibrationState = systemParameters["CalibrationState"];
                // The handler is attached before Stopped is set, so the initial value goes through
                // calibrationStateParam_AfterChange if the parameter raises AfterChange on
                // SetValue.
                pCalibrationState.AfterChange += new ParameterEventHandler(this.calibrationStateParam_AfterChange);
                pCalibrationState.SetValue(CalibrationState.Stopped);

                IParameter pPhysicalUnit = systemParameters["PhysicalUnit"];
                pPhysicalUnit.AfterChange += new ParameterEventHandler(this.physicalUnitparameter_AfterChange);
            }
            catch (Exception exc)
            {
                DebugPrint.Trace("Model.CreateSystemParameters - Error creating system parameters");
                throw new InvalidOperationException("Model.CreateSystemParameters - Error creating system parameters", exc);
            }
        }

        private void physicalUnitparameter_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs e)
        {
            // A change to the physical unit's value, or the unit becoming undefined, refreshes the
            // transducer on both channels, Ch1 first. Other kinds of change are ignored.
            if (e.Part == ParameterChange.Value || e.Part == ParameterChange.Undefined)
            {
                UpdateCurrentTransducer(TChannels.Ch1);
                UpdateCurrentTransducer(TChannels.Ch2);
            }
        }

        /// <summary>
        /// Shows the messages stored in the current user's LastMessage and then clears them.
        /// Nothing is shown in Pulse mode or without a current user.
        /// </summary>
        private void DisplayLastMessage()
        {
            if (currentUser != null && (ModelMode)systemParameters["ModelMode"].Value != ModelMode.Pulse)
            {
                string message = currentUser.LastMessage;
                if (message != null && message.Length > 0)
                {
                    // LastMessage holds records separated by '¤'. Each record is a localization
                    // key followed by ';'-separated format arguments. Example:
                    // "¤GUI.Warning.AutoSaveOnPowerOff;P" gives an empty first record, which is
                    // skipped, and then the localized text formatted with "P" as {0}.
                    string[] messages = message.Split(new char[] { '¤' });
                    int messagesCount = messages.Length;
                    for (int i = 0; i < messagesCount; ++i)
                    {
                        if (messages[i].Length != 0)
                        {
                            string[] items = messages[i].Split(new char[] { ';' });
                            string text = localizationManager.GetString(items[0]);
                            int itemsCount = items.Length;
                            if (itemsCount > 1)
                            {
                                string[] parameters = new string[itemsCount - 1];
                                for (int j = 1; j < itemsCount; ++j)
                                {
                                    parameters[j - 1] = items[j];
                                }
                                text = string.Format(text, parameters);
                            }
                            // Each message is shown unless RestartingLoggingTemplate returns
                            // false, meaning a logging template was running and the project
                            // restarts automatically.
                            if (RestartingLoggingTemplate(currentUser.	initialLastMeasState))
                            {
                                QueryUser(text, PopUpButtons.Ok, PopUpSeverity.Information);
                            }
                        }
                    }
                    // The stored text is cleared even when some messages were suppressed, so each
                    // message is offered only once.
                    currentUser.LastMessage = "";
                }
            }
        }

        /// <summary>
        /// Returns false only when the given state was Running, the current user's last template is
        /// one of the listed logging template types, and RestartProject is true. Every other case
        /// returns true, so callers show their message.
        /// </summary>
        private bool RestartingLoggingTemplate(States lastMeasState)
        {
            if (lastMeasState == States.Running && currentUser.LastTemplate != null)
            {
                // The type names are compared exactly and case-sensitively, so a template type
                // missing from this list always counts as "show the message".
                if (currentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM" ||
                    currentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingSLM" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingCPB" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingSLMLight" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_1" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_3" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingSLM-M" ||
                    currentUser.LastTemplate.TemplateTypeName == "LoggingCPB-M1_3")
                {
                    return !RestartProject;
                }
            }
            return true;
        }

        /// <summary>
        /// Logs the current state, then either ends the process on development builds or logs
        /// RestartText and powers the device off.
        /// </summary>
        private void EmergencyShutdown()
        {
            LogMessage("Emergency Shutdown, state: '{0}'", stateMachine.CurrentState.ToString());
            string developmentBuildText = ConfigurationManager.AppSettings["DevelopmentBuild"];
            // "YES" in any letter case marks a development build, because the value is upper-cased
            // with the invariant culture before comparing.
            if (developmentBuildText != null && developmentBuildText.ToUpper(CultureInfo.InvariantCulture) == "YES")
            {
                LogMessage("Attempting to terminate application");
                // Exit and DoEvents give the forms a chance to close. After one second the process
                // is terminated with exit code 1 in case it is still running.
                Application.Exit();
                Application.DoEvents();
                Thread.Sleep(1000);
                Process.TerminateProcess(Process.GetCurrentProcess(), 1);
            }
            else
            {
                LogMessage(RestartText);
                if (BKOperatingSystem.IsType22x0)
                {
                    // Outside development builds, the power-off happens only on the 22x0 operating
                    // system type. Elsewhere the method only logs.
                    BKPowerManager.PowerOff();
                }
            }
        }

        /// <summary>
        /// Formats an optional headline and then the whole InnerException chain, one numbered line
        /// per exception. Example: no format, an exception A with inner B gives "Error: (1)
        /// A...\n(2) B...".
        /// </summary>
        internal static string GetFullExceptionText(Exception exc, string format, params object[] args)
        {
            string text = "";
            if (format != null)
            {
                text = string.Format(format, args);
            }
            Exception e = exc;
            int level = 1;
            while (e != null)
            {
                // A newline is inserted only when text already exists, so there is no leading
                // empty line when format is null.
                if (text.Length > 0)
                {
                    text += "\n";
                }
                // The "Error: " prefix is added once, before the outermost exception only.
                if (level == 1)
                {
                    text += "Error: ";
                }
                text += string.Format("({0}) {1}", level, e.ToString());
                e = e.InnerException;
                ++level;
            }
            return text;
        }

        /// <summary>
        /// Returns the given project name if it is not already used for the current job else
        /// a unique project name is generated for the current job.
        /// </summary>
        private string GetNextProjectName(string nextName)
        {
            // Requires a current job, because both the uniqueness check and the name generation go
            // through it.
            if (currentJob == null)
            {
                throw new InvalidOperationException("Model.GetNextProjectName - no current job");
            }
            // The requested name is kept only if it is non-empty and no project in the current job
            // already uses it. Otherwise the job generates a name.
            if (nextName != null && nextName.Length != 0 && currentJob.GetProject(nextName) == null)
            {
                return nextName;
            }
            return currentJob.GenerateProjectName();
        }

        /// <summary>
        /// Writes a formatted message to the trace, one DebugPrint line per "\r\n"-separated
        /// segment, and also to Debug when its TraceInfo is on. A null or empty format writes
        /// nothing.
        /// </summary>
        public static void LogMessage(string format, params object[] args)
        {
            if (format == null || format.Length == 0)
            {
                return;
            }
            string text = string.Format(format, args);
            if (text.Length >= 2)
            {
                // A trailing "\r\n" is added when missing, so the last line also goes through the
                // line-splitting branch. Example: "a\r\nb" becomes "a\r\nb\r\n" and traces "a" and
                // then "b".
                if (text.Substring(text.Length - 2) != "\r\n")
                {
                    text += "\r\n";
                }
            }
            while (text.Length > 0)
            {
                string tracetext;
                int nextLinePos = text.IndexOf("\r\n");
                if (nextLinePos >= 0)
                {
                    tracetext = text.Substring(0, nextLinePos);
                    // After the final line break the remainder is set to empty rather than taking
                    // a substring at the end, which ends the loop.
                    if (nextLinePos + 2 < text.Length)
                    {
                        text = text.Substring(nextLinePos + 2);
                    }
                    else
                    {
                        text = "";
                    }
                    DebugPrint.Trace(tracetext);
                    if (Debug.TraceInfo)
                    {
                        Debug.Trace(tracetext);
                    }
                }
                else
                {
                    tracetext = text;
                    text = "";
                }
            }
        }

        /// <summary>
        /// Saves current project.
        /// Template model prepares template for save and subsequently informs of changes.
        /// Depending on informed changes the calling routine may need to create metadata
        /// which is returned through the 'metaDataNeeded' parameter.
        /// </summary>
        public bool SaveProject(bool autoShutdown)
        {
            // Without a template model there is nothing to save, so false is returned without
            // touching the device.
            if (templateModel == null)
            {
                return false;
            }
            // Sound playback is stopped before saving begins.
            if (SoundPlayer != null)
            {
                SoundPlayer.StopPlaying();
            }
                        
            // Check whether there is any disk to save to
            long spaceLeft;
            try
            {
                // The usable space is the device's free space minus the configured reserve. Zero
                // or less counts as a full disk. Example: 10 MB free with an 8 MB reserve leaves 2
                // MB, so the save proceeds.
                spaceLeft = currentDevice.AvailableSpace - persistentData.MinFreeDeviceSpace;
                if (spaceLeft <= 0)
                {
                    ShowMessage(localizationManager.GetString("GUI.DiskFull"), PopUpSeverity.Warning);
                    LogMessage("SaveProject: Failed - Disk Full");
                    return false;
                }
            }
            catch (IOException)
            {
                ShowMessage(localizationManager.GetString("GUI.DeviceRemoved"), PopUpSeverity.Warning);
                LogMessage("SaveProject: Failed - Device removed");
                return false;
            }
            bool metaDataNeeded = false;

            // metaDataNeeded is set by the template model during its save and decides whether
            // annotations are moved and metadata is written below.
            if (templateModel.SaveToProject(autoShutdown, out metaDataNeeded))
            {
                if (currentProject != null)
                {
                    if (metaDataNeeded)
                    {
                        // Annotations are placed first with the device and then moved to the project
                        // The reason is that the annotations must be stored while we save - that means
                        // we need a location on the disk - the the device is a placeholder for that
                        IPersistentDataDevice device = currentProject.Device;
                        IPersistentDataAnnotationCollection annotations = device.AnnotationJob.Annotations;
                        // The loop always takes element 0, so it relies on each MoveTo removing
                        // that annotation from the device's collection. Names are made unique
                        // against the project before each move.
                        while (annotations.Count > 0)
                        {
                            IPersistentDataAnnotation annotation = annotations[0];
                            IPersistentDataAnnotationCollection tempAnnotations = currentProject.Annotations;
                            ChangeDuplicatedAnnotationName(annotation, tempAnnotations);
                            annotation.MoveTo(currentProject);
                        }
                        // With the device's annotations moved out, the device's counter for each
                        // of the four annotation types starts again at 1.
                        device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Sound, 1);
                        device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Text, 1);
                        device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.SoundRec, 1);
                        device.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Image, 1);
                        LogMessage("SaveProject: " + currentProject.StorageFolder.FullPath + " - " + currentProject.ApplicationDescription + ", EnvVersion: " + currentProject.EnvVersion);
                        if (templateModel.SaveMetadata())
                        {
                            SaveMetaData(null);
                        }
                    }
                }
                // The dirty flag and currentProjectIsSaved change only when the template model
                // reports a successful save.
                IParameter projectDirty = systemParameters["ProjectDirty"];
                projectDirty.SetValue(false);
                currentProjectIsSaved = true;
                if (autoShutdown && currentProject != null)
                {
                    // Adds a record in the '¤' key ';' argument format that DisplayLastMessage
                    // parses, so the project path is shown to the user later.
                    currentUser.LastMessage += string.Format("{0}GUI.Warning.AutoSaveOnPowerOff{1}{2}", '¤', ';', currentProject.Path);
                }
            }
            return true;
        }

        /// <summary>
        /// Renames the annotation, when needed, until no annotation in the target collection has
        /// the same name. The counter starts at 1 and rises by one per clash.
        /// </summary>
        private void ChangeDuplicatedAnnotationName(IPersistentDataAnnotation annotation, IPersistentDataAnnotationCollection annotations)
        {
            String name = annotation.Name;
            String newName = name;
            int duplicate = 1;
            while (DuplicatedAnnotationName(newName, annotations))
            {
                // A trailing "(...)" part is replaced rather than appended to. Example: "Rec (1)"
                // clashing becomes "Rec (1)" again, then "Rec (2)". A plain "Rec" becomes "Rec
                // (1)". A name ending in ")" with no "(" gets " (n)" appended.
                if (name.EndsWith(")"))
                {
                    int bracket = name.LastIndexOf("(");
                    if (bracket >= 0)
                    {
                        newName = name.Substring(0, bracket) + "(" + duplicate + ")";
                    }
                    else
                    {
                        newName = name + " (" + duplicate + ")";
                    }
                }
                else
                {
                    newName = name + " (" + duplicate + ")";
                }
                ++duplicate;
            }
            // Rename is called even when no clash was found, in which case the name stays the
            // same.
            annotation.Rename(newName);
        }

        /// <summary>
        /// Case-sensitive linear search of the collection by name.
        /// </summary>
        private bool DuplicatedAnnotationName(String name, IPersistentDataAnnotationCollection annotations)
        {
            foreach (IPersistentDataAnnotation p in annotations)
            {
                if (name == p.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the current project under the lock and marks ProjectName as undefined. With
        /// temporary set, it also points the WorkingProject setup parameter at TemporaryProject.
        /// </summary>
        public void ResetProject(bool temporary)
        {
            lock (lockObject)
            {
                systemParameters["ProjectName"].Undefined = true;
                CurrentProject = null;
                if (temporary)
                {
                    setupParameters["WorkingProject"].Value = TemporaryProject;
                }
            }
        }

        /// <summary>
        /// Saves the user interface settings for all users.
        /// </summary>
        protected void SaveUI(IStorageFile uiFile)
        {
            // A null file is rejected before disk access starts, so BeginDiskAccess and
            // EndDiskAccess stay paired.
            if (uiFile == null)
            {
                throw new InvalidOperationException("Model.SaveUI - no file to save to");
            }
            // BeginDiskAccess yields the path that every model user writes to in turn.
            // EndDiskAccess(true) closes the access after the last user.
            string fileName = uiFile.BeginDiskAccess(FileAccess.ReadWrite);
            int usersCount = modelUsers.Count;
            for (int index = 0; index < usersCount; ++index)
            {
                modelUsers[index].Save(fileName);
            }
            uiFile.EndDiskAccess(true);
        }

        /// <summary>
        /// Shows a standard Windows message box in place of the framework popup and maps the answer
        /// back. Yes and OK become Ok; No and Cancel become Cancel. Any other result stays None.
        /// </summary>
        private PopUpAnswer ShowWindowsMessageBox(string text, PopUpButtons buttons, PopUpSeverity severity)
        {
            MessageBoxButtons message_buttons = MessageBoxButtons.OK;
            String instruction = localizationManager.GetString("GUI.Warning.InstructionMessageBox");
            switch (buttons)
            {
                case PopUpButtons.Ok:
                    message_buttons = MessageBoxButtons.OK;
                    break;
                case PopUpButtons.OkAndCancel:
                    message_buttons = MessageBoxButtons.OKCancel;
                    break;
                // A Cancel-only request is shown with a single OK button, so clicking it returns
                // Ok.
                case PopUpButtons.Cancel:
                    message_buttons = MessageBoxButtons.OK;
                    break;
                case PopUpButtons.YesAndNo:
                    message_buttons = MessageBoxButtons.YesNo;
                    break;
            }

            MessageBoxIcon icon = MessageBoxIcon.None;
            String caption = "";
            switch (severity)
            {
                case PopUpSeverity.None:
                    caption = localizationManager.GetString("GUI.General.Information");
                    break;
                case PopUpSeverity.Information:
                    icon = MessageBoxIcon.Information;
                    caption = localizationManager.GetString("GUI.General.Information");
                    break;
                // Warnings use the question icon and errors the exclamation icon. None and
                // unlisted severities get the information caption and no icon.
                case PopUpSeverity.Warning:
                    icon = MessageBoxIcon.Question;
                    caption = localizationManager.GetString("GUI.General.Warning");
                    break;
                case PopUpSeverity.Error:
                    icon = MessageBoxIcon.Exclamation;
                    caption = localizationManager.GetString("GUI.General.Error");
                    break;
                default:
                    caption = localizationManager.GetString("GUI.General.Information");
                    break;
            }

            // The localized instruction text is appended to every message. "\n" is widened to
            // "\r\n" so line breaks show in the Windows dialog.
            text += instruction;
            DialogResult result = MessageBox.Show(text.Replace("\n", "\r\n"),
                caption, message_buttons, icon,
                MessageBoxDefaultButton.Button1);
            PopUpAnswer answer = PopUpAnswer.None;
            switch (result)
            {
                case DialogResult.Cancel: answer = PopUpAnswer.Cancel; break;
                case DialogResult.No: answer = PopUpAnswer.Cancel; break;
                case DialogResult.OK: answer = PopUpAnswer.Ok; break;
                case DialogResult.Yes: answer = PopUpAnswer.Ok; break;
                case DialogResult.None: break;
            }
            return answer;
        }

        /// <summary>
        /// Turns multi-user mode on when it is currently off, and warns the user afterwards.
        /// Returns false only if setting the parameter or showing the warning threw.
        /// </summary>
        private bool SwitchMultiUser(bool multiUser)
        {
            bool exceptionThrown = false;
            string exceptionText = null;
            try
            {
                IParameter multiUserParam = systemParameters["MultiUser"];
                // Only a false MultiUser is changed. When it is already true, the method does
                // nothing and returns true whatever the argument.
                if (!multiUserParam.ValueBoolean)
                {
                    multiUserParam.ValueBoolean = multiUser;
                    QueryUser(localizationManager.GetString("GUI.Warning.SwitchMultiUser"), PopUpButtons.Ok, PopUpSeverity.Warning);
                }
            }
            catch (Exception exc)
            {
                exceptionThrown = true;
                exceptionText = GetFullExceptionText(exc, null);
            }
            if (exceptionThrown)
            {
                string message = string.Format("Could not switch to Multi User={0}{1}", multiUser.ToString(), (exceptionText != null) ? "\n" + exceptionText : "");
                DebugPrint.Trace(message);
                QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
            }
            return !exceptionThrown;
        }

        /// <summary>
        /// Only when parameter-usage tracing is enabled, traces the system, setup and output
        /// collections, in that order, each under a label derived from text.
        /// </summary>
        protected void TraceAllParameterUsage(string text)
        {
            if (traceParameterUsage.TraceInfo)
            {
                Debug.Trace("ParameterUsage - {0}", text);
                TraceParameterUsage(systemParameters, text + " - System parameters");
                TraceParameterUsage(setupParameters, text + " - Setup parameters");
                TraceParameterUsage(outputParameters, text + " - Output parameters");
            }
        }

        protected void TraceParameterUsage(IParameterCollection parameters, string text)
        {
            // keep Debug.Trace to avoid showing result through DebugPrint
            Debug.Trace("ParameterUsage - {0}", text);
            if (parameters == null)
            {
                return;
            }
            int parametersCount = parameters.Count;
            for (int i = 0; i < parametersCount; ++i)
            {
                IParameter parameter = parameters[i];
                // Only parameters with at least one BeforeChange or AfterChange handler are
                // listed, together with the number of each kind.
                if (parameter.NumberAfterChangeEventHandlers > 0 || parameter.NumberBeforeChangeEventHandlers > 0)
                {
                    Debug.Trace("   Parameter: {0}, After Change: {1}, Before Change: {2}",
                        parameter.Name, parameter.NumberAfterChangeEventHandlers, parameter.NumberBeforeChangeEventHandlers);
                }
            }
        }
        #endregion helper methods
    }
}
