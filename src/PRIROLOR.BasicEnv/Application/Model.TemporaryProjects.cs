/*
 * Manages recording projects named "Temporary" plus an index in the current device's annotation
 * job, and caches them in the temporaryProject array. The same part of Model also saves the model
 * and templates, relays messages and questions to registered model users, creates temporary
 * transducers, confirms logout and project or template switches, and builds the model at start-up.
 * Temporary project creation and deletion, the confirmation flows and the calibration
 * pass-throughs all take lockObject, so they do not interleave. Each confirmation flow resets
 * templateModelNeedsRestart, asks templateModel.ConfirmChange first about the change and then
 * about saving a dirty project, and finally offers to save a dirty template when no project is
 * open. CreateModel builds the state machine and, for the primary model, localization before the
 * PowerOn transition; InitializeModel requires that localization manager to exist.
 */
#define MODEL_PERFORMANCE

using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
    public partial class Model : ITemplateModelSupport, IModel, IDisposable
    {
        #region Temporary Project
        /// <summary>
        /// Returns the cached project for the slot, or builds a new one in the annotation job and
        /// stores it in the slot. The array grows by at most one slot per call, so the first call
        /// must use index 0 and later calls may reach only one past the current end. For example,
        /// with length 2, index 2 grows the array to length 3. With no current template the method
        /// returns null and the slot stays empty, so the next call tries again.
        /// </summary>
        public virtual IPersistentDataProject TemporaryProjects(int index)
        {
            IPersistentDataProject[] tempArray;
            IPersistentDataJob annotationJob;
            IPersistentDataProject myProject;

            string bafunc;
            string batask;

            // The same lock guards both delete methods, so a project cannot be deleted while it is
            // being built.
            lock (lockObject)
            {
                try
                {
                    //expended temporary project array with one slot at runtime if index greather than it
                    if (temporaryProject == null)
                    {
                        // A null array is replaced by a single empty slot whatever the index, so
                        // only index 0 is valid on the first call.
                        temporaryProject = new IPersistentDataProject[1];
                        temporaryProject[0] = null;
                    }
                    else if (index > temporaryProject.Length - 1)
                    {
                        // Copies the old references into an array one element longer and leaves
                        // the new last slot empty.
                        tempArray = new IPersistentDataProject[temporaryProject.Length + 1];
                        for (int j = 0; j < temporaryProject.Length; j++)
                        {
                            tempArray[j] = temporaryProject[j];
                        }
                        temporaryProject = tempArray;
                        temporaryProject[index] = null;
                    }

                    // A cached project is returned without touching the device.
                    if (temporaryProject[index] != null)
                    {
                        return temporaryProject[index];
                    }
                    annotationJob = currentDevice.AnnotationJob;
                    if (annotationJob == null)
                    {
                        throw new InvalidOperationException("Model.TemporaryProject - Temporary job does not exist");
                    }

                    // A leftover project with the same name is deleted first. The second lookup
                    // then detects a delete that did not take effect, which is reported as a
                    // device that is probably not writable.
                    myProject = annotationJob.GetProject("Temporary" + index.ToString());
                    if (myProject != null)
                    {
                        myProject.Delete();
                        if (annotationJob.GetProject("Temporary" + index.ToString()) != null)
                        {
                            throw new InvalidOperationException("Model.TemporaryProject - Could not delete temporary project; device probably not writable");
                        }
                    }

                    //***** Recording *****
                    if (currentTemplate != null)
                    {
                        // The template type name chooses how the project is created. RT, BA and
                        // DUALCHBA get a function project that carries the BA task and function,
                        // and all other types get a plain project.
                        switch (currentTemplate.TemplateTypeName)
                        {
                            case "RT":
                            case "BA":
                            case "DUALCHBA":
                                {
                                    bafunc = null;
                                    batask = null;

                                    //new temp project have to know BAFunction and BATask
                                    if (setupParameters["BAFunction"] != null)
                                    {
                                        bafunc = setupParameters["BAFunction"].Value.ToString();
                                    }
                                    else
                                    {
                                        bafunc = "";
                                    }
                                    if (setupParameters["BATask"] != null)
                                    {
                                        batask = setupParameters["BATask"].Value.ToString();
                                    }
                                    else
                                    {
                                        batask = "";
                                    }
                                    // The task is passed before the function, the reverse of the
                                    // order in which they were read.
                                    temporaryProject[index] = annotationJob.CreateFunctionProjectBegin("Temporary" + index.ToString(), currentTemplate.TemplateTypeName, batask, bafunc);
                                    break;
                                }
                            default:
                                temporaryProject[index] = annotationJob.CreateProjectBegin("Temporary" + index.ToString());
                                break;
                        }
                    }
                    else
                    {
                        // The lock is released on return, and the slot is left null for a later
                        // retry.
                        return null;
                    }
                    // The metadata writes are bracketed by Buffered true and false, the same
                    // bracket that SaveModelToProject uses.
                    temporaryProject[index].Buffered = true;
                    temporaryProject[index].LastTask = null;
                    if (currentTemplate != null)
                    {
                        temporaryProject[index].TemplateName = currentTemplate.Name;
                        temporaryProject[index].TemplatePath = currentTemplate.Path;
                    }
                    else
                    {
                        temporaryProject[index].TemplateName = null;
                        temporaryProject[index].TemplatePath = null;
                    }
                    // Template type data comes from templateModel, instrument identity from
                    // SystemInfo, and EnvVersion from the application settings, where a missing
                    // key yields null.
                    temporaryProject[index].TemplateType = templateModel.TemplateType;
                    temporaryProject[index].TemplateTypeName = templateModel.TemplateTypeName;
                    temporaryProject[index].TemplateTypeVersion = templateModel.TemplateTypeVersion;
                    temporaryProject[index].ApplicationDescription = templateModel.ApplicationDescription;
                    temporaryProject[index].InstrumentType = persistentData.SystemInfo.InstrumentType;
                    temporaryProject[index].InstrumentSerialNumber = persistentData.SystemInfo.InstrumentSerialNumber;
                    temporaryProject[index].EnvVersion = ConfigurationManager.AppSettings["EnvVersion"];
                    temporaryProject[index].Buffered = false;

                    //***** Recording *****
                    switch (currentTemplate.TemplateTypeName)
                    {
                        case "RT":
                        case "BA":
                        case "DUALCHBA":
                            ((PersistentDataFunctionProject)temporaryProject[index]).CreateFunctionProjectEnd();
                            break;
                        default:
                            temporaryProject[index].CreateProjectEnd();
                            break;
                    }
                }
                catch (IOException)
                {
                    // An IOException at any step clears the slot, so the method returns null and
                    // the next call starts over.
                    temporaryProject[index] = null;
                }
            }
            return temporaryProject[index];
        }

        /// <summary>
        /// For every slot index, deletes the device project named "Temporary" plus that index and
        /// clears the slot, keeping the array length. The finally block clears every slot even when
        /// a lookup or delete throws, and the exception still propagates to the caller.
        /// </summary>
        public virtual void DeleteTemporaryProjects()
        {
            IPersistentDataJob annotationJob;
            IPersistentDataProject myProject;

            lock (lockObject)
            {
                try
                {
                    // If no temporary project was ever requested, nothing on the device is
                    // touched.
                    if (temporaryProject != null)
                    {
                        annotationJob = currentDevice.AnnotationJob;

                        for (int i = 0; i < temporaryProject.Length; i++)
                        {
                            // The lookup goes by name rather than by cached object, so a project
                            // left on the device is also deleted when its slot is empty. Only
                            // indexes below the array length are covered.
                            myProject = annotationJob.GetProject("Temporary" + i.ToString());
                            if (myProject != null)
                            {
                                myProject.Delete();
                            }
                            if (temporaryProject != null)
                            {
                                temporaryProject[i] = null;
                            }
                        }
                    }
                }
                finally
                {
                    if (temporaryProject != null)
                    {
                        for (int i = 0; i < temporaryProject.Length; i++)
                        {
                            temporaryProject[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one temporary project by name and clears its slot; the index must lie within the
        /// array. The finally block clears the slot even if the delete throws.
        /// </summary>
        public virtual void DeleteTemporaryProject(int index)
        {
            IPersistentDataJob annotationJob;
            IPersistentDataProject myProject;

            lock (lockObject)
            {
                try
                {
                    if (temporaryProject != null)
                    {
                        annotationJob = currentDevice.AnnotationJob;

                        myProject = annotationJob.GetProject("Temporary" + index.ToString());
                        if (myProject != null)
                        {
                            myProject.Delete();
                        }
                        if (temporaryProject != null)
                        {
                            temporaryProject[index] = null;
                        }
                    }
                }
                finally
                {
                    if (temporaryProject != null)
                    {
                        temporaryProject[index] = null;
                    }
                }
            }
        }
        #endregion Temporary Project

        #region Save (Template and ProjectUI)
        /// <summary>
        /// Requires an open project and throws before taking the lock when there is none. It stamps
        /// the same template and instrument metadata that TemporaryProjects writes, except template
        /// name and path. SaveUI then stores the UI state, and only then is the project marked as
        /// saved.
        /// </summary>
        public virtual void SaveModelToProject()
        {
            if (currentProject == null)
            {
                throw new InvalidOperationException("Model.SaveModelToProject - no project set; cannot save");
            }
            lock (lockObject)
            {
                ModelPerformance.Start(ModelPerformanceType.ModelSaveModelToProject);
                currentProject.Buffered = true;
                currentProject.TemplateType = templateModel.TemplateType;
                currentProject.TemplateTypeName = templateModel.TemplateTypeName;
                currentProject.TemplateTypeVersion = templateModel.TemplateTypeVersion;
                currentProject.ApplicationDescription = templateModel.ApplicationDescription;
                currentProject.InstrumentType = persistentData.SystemInfo.InstrumentType;
                currentProject.InstrumentSerialNumber = persistentData.SystemInfo.InstrumentSerialNumber;
                currentProject.EnvVersion = ConfigurationManager.AppSettings["EnvVersion"];

                currentProject.Buffered = false;
                SaveUI(currentProject.UI);

                currentProjectIsSaved = true;

                ModelPerformance.End(ModelPerformanceType.ModelSaveModelToProject);
            }
        }

        /// <summary>
        /// Appends " (n)" with n counting from 0 until the folder has no template of that name. For
        /// example, if "TEMP (0)" and "TEMP (1)" exist, the result is "TEMP (2)".
        /// </summary>
        string GetTempTemplateName(string inName, IPersistentDataTemplateFolder container)
        {
            string name = inName;
            int i = 0;
            do
            {
                name = inName + " (" + i.ToString() + ")";
                i++;
            } while (container.GetTemplate(name) != null);
            return name;
        }

        /// <summary>
        /// Copies the current template under a free TEMP name before the SaveTemplate transition.
        /// If the transition throws, the user is warned, the copy is deleted and nothing else
        /// changes. On success the title, the project and the temporary project references are
        /// updated, and the copy is then renamed to the template's original name and completed with
        /// CreateTemplateEnd.
        /// </summary>
        public void SaveTemplateAs(string newTitle)
        {
            if (currentTemplate != null)
            {
                string tempName = currentTemplate.Name;
                string tempName2 = GetTempTemplateName("TEMP", currentTemplate.ParentTemplateFolder);
                // The copy is made before the transition so that it can be discarded cleanly when
                // the transition is refused.
                IPersistentDataTemplate myTemplate = (IPersistentDataTemplate)((IPersistentDataTemplateNode)currentTemplate).CopyTo(currentTemplate.ParentTemplateFolder, tempName2, false);
                try
                {
                    stateMachine.DoTransition(ModelStateTransition.SaveTemplate);
                }
                catch (InvalidOperationException)
                {
                    QueryUser(localizationManager.GetString("GUI.Warning.SuspendUpdate"), PopUpButtons.Ok, PopUpSeverity.Error);
                    myTemplate.Delete();
                    return;
                }
                // The title changes only after the transition has succeeded.
                currentTemplate.Title = newTitle;

                // Only for these four type names is the open project pointed at the template path
                // and new title, with its UI saved again.
                switch (templateModel.TemplateTypeName)
                {
                    case "SI":
                    case "RT":
                    case "BA":
                    case "DUALCHBA":
                        if (currentProject != null)
                        {
                            currentProject.TemplatePath = currentTemplate.Path;
                            currentProject.TemplateName = newTitle;
                            SaveUI(currentProject.UI);
                        }
                        break;
                }
                // The temporary project gets the same path and title so that it stays consistent
                // with the renamed template.
                if (AnyTemporaryProjects)
                {
                    if (TemporaryProject != null)
                    {
                        TemporaryProject.TemplatePath = currentTemplate.Path;
                        TemporaryProject.TemplateName = newTitle;
                    }
                }
                //replace the real template
                myTemplate.Rename(tempName, false);
                myTemplate.CreateTemplateEnd();
            }
            else
            {
                // Without a current template, only the state transition and its warning on failure
                // apply.
                try
                {
                    stateMachine.DoTransition(ModelStateTransition.SaveTemplate);
                }
                catch (InvalidOperationException)
                {
                    QueryUser(localizationManager.GetString("GUI.Warning.SuspendUpdate"), PopUpButtons.Ok, PopUpSeverity.Error);
                    return;
                }
                if (currentTemplate != null)
                {
                    currentTemplate.Title = newTitle;
                }
            }
        }
        #endregion Save (Template and ProjectUI)

        #region Messages to User
        /// <summary>
        /// Shows the message through every model user in list order, with the count taken once at
        /// loop start. A user that throws is logged with its name, and the loop continues. For
        /// example, with three users where the second throws, the first and third still show the
        /// message and one log entry is written.
        /// </summary>
        public virtual void ShowMessage(string text, PopUpSeverity severity)
        {
            for (int i = modelUsers.Count, j = 0; j < i; j++)
            {
                IModelUser user = null;
                try
                {
                    // The user is fetched inside the try, so a failing index access is logged with
                    // "<None>" as the name.
                    user = modelUsers[j];
                    user.ShowMessage(text, severity);
                }
                catch (Exception ex)
                {
                    string exText = GetFullExceptionText(ex, null);
                    LogMessage(
                        "Could not call IModelUser.ShowMessage for: '{0}' with message: '{1}'{2}",
                        (user != null) ? user.Name : "<None>", text,
                        (exText != null) ? exText : ""
                        );
                }
            }
        }

        /// <summary>
        /// Same fan-out and error logging as the two-argument overload, but also passes a display
        /// time in seconds.
        /// </summary>
        public virtual void ShowMessage(string text, PopUpSeverity severity, int seconds)
        {
            for (int i = modelUsers.Count, j = 0; j < i; j++)
            {
                IModelUser user = null;
                try
                {
                    user = modelUsers[j];
                    user.ShowMessage(text, severity, seconds);
                }
                catch (Exception ex)
                {
                    string exText = GetFullExceptionText(ex, null);
                    LogMessage(
                        "Could not call IModelUser.ShowMessage for: '{0}' with message: '{1}'{2}",
                        (user != null) ? user.Name : "<None>", text,
                        (exText != null) ? exText : ""
                        );
                }
            }
        }

        /// <summary>
        /// Delegates to the full overload without checkbox text.
        /// </summary>
        public virtual PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity)
        {
            return QueryUser(text, buttons, severity, null);
        }

        /// <summary>
        /// When QueryStatusIsOn is false, returns Ok without asking anyone; an unreadable parameter
        /// counts as on. Otherwise the model users are asked in order, and the first answer other
        /// than None wins. If every user answers None, None is returned and no message box appears.
        /// The standalone message box is used instead in Pulse mode, before model users are loaded,
        /// or after any exception in this path.
        /// </summary>
        public virtual PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity, string checkBoxText)
        {
            PopUpAnswer answer = PopUpAnswer.None;
            bool isStatusOn = true;
            bool bUseWindowsMsgBox = false;

            try
            {
                // A missing parameter or a bad value falls into the catch, which keeps queries
                // switched on.
                isStatusOn = systemParameters["QueryStatusIsOn"].ValueBoolean;
            }
            catch (Exception)
            {
                isStatusOn = true;
            }
            if (!isStatusOn)
            {
                return PopUpAnswer.Ok;
            }

            try
            {
                if ((ModelMode)(systemParameters["ModelMode"].Value) == ModelMode.Pulse)
                    bUseWindowsMsgBox = true;

                if (!stateMachine.IsModelUsersLoaded)
                    bUseWindowsMsgBox = true;

                if (!bUseWindowsMsgBox)
                {
                    // Stops at the first user that actually answers, so later users are not asked.
                    for (int i = modelUsers.Count, j = 0; j < i; j++)
                    {
                        answer = modelUsers[j].QueryUser(text, buttons, severity, checkBoxText);
                        if (answer != PopUpAnswer.None)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception thrown by a model user also leads to the message box, so the
                // question is still put to the user.
                bUseWindowsMsgBox = true;
            }
            if (bUseWindowsMsgBox)
            {
                answer = ShowWindowsMessageBox(text, buttons, severity);
            }

            return answer;
        }
        #endregion Messages to User

        #region Internal Parameters
        public virtual SystemSaveParameterGroup SystemSaveParameterGroup
        {
            get
            {
                return systemSaveParameterGroup;
            }
        }
        public virtual TransducerParameterGroup TransducerParameterGroup
        {
            get
            {
                return transducerParameterGroup;
            }
        }
        public virtual TransducerParameterGroup TransducerParameterGroupCh2
        {
            get
            {
                return transducerParameterGroupCh2;
            }
        }

        /// <summary>
        /// This method "bridges" the temporary transducers's parameters with transducer-related setup parameters
        /// </summary>
        /// <param name="transducerParameterGroup">The group of temporary transducer parameters to use for creating a
        /// new persistent transducer object (this is the result of using "Temporary transducer" wizard</param>
        /// <param name="input">This parameter determines which transducer-related setup parameters that will be
        /// updated</param>
        /// <param name="sensitivity">This parameter is needed to update the temporary transducer's sensitivity (stored
        /// in the "Master microphone" setup parameter)</param>
        public virtual void CreateTemporaryTransducer(TransducerParameterGroup transducerParameterGroup, InputEnum input, float sensitivity)
        {
            // The channel suffix stays empty and the channel stays 0 unless the group id is 30,
            // which selects channel 2. Every parameter name below is the base name plus this
            // suffix, so one method serves both channels.
            string channelName = "";
            TChannels channel = 0;

            if (30 == transducerParameterGroup.GroupId)
            {
                channelName = ChannelName(TChannels.Ch2);
                channel = TChannels.Ch2;
            }

            IPersistentDataTransducer transducer = null;

            // The family chooses the factory overload: an accelerometer needs its type, a
            // microphone needs type and part, and an auxiliary transducer needs neither.
            switch ((FamilyEnum)transducerParameterGroup.Parameters["TransducerFamily" + channelName].Value)
            {
                case FamilyEnum.Accelerometer:
                    transducer = PersistentData.TransducerDatabase.CreateTransducer(
                        (AccelerometerType)transducerParameterGroup.Parameters["AccelerometerType" + channelName].Value);
                    break;
                case FamilyEnum.Auxiliary:
                    transducer = PersistentData.TransducerDatabase.CreateTransducer();
                    break;
                case FamilyEnum.Microphone:
                    transducer = PersistentData.TransducerDatabase.CreateTransducer(
                        (MicrophoneType)transducerParameterGroup.Parameters["MicrophoneType" + channelName].Value,
                        (MicrophonePartType)transducerParameterGroup.Parameters["MicrophonePart" + channelName].Value);
                    break;
            }

            // The new transducer is marked temporary and keeps the id of the transducer currently
            // selected for this channel and input, so it refers back to that regular transducer.
            transducer.IsTemporaryTransducer = true;
            transducer.NotTemporaryTransducerId = GetCurrentTransducer(channel, input).Id;
            transducer.NominalSensitivity = sensitivity;
            transducer.Name = transducerParameterGroup.Parameters["TransducerName" + channelName].ValueString;
            transducer.SerialNo = transducerParameterGroup.Parameters["TransducerSerialNo" + channelName].ValueString;

            // The calibration record is built from the group's calibration parameters, the current
            // user's name and the input. The last two text arguments are empty.
            transducer.CalibrationHistory.CreateCalibration(
                (DateTimeZone)transducerParameterGroup.Parameters["CalibrationTime" + channelName].Value,
                (double)transducerParameterGroup.Parameters["CalibrationSensitivity" + channelName].Value,
                (DateTimeZone)transducerParameterGroup.Parameters["PhaseCalibrationTime" + channelName].Value,
                (short[])transducerParameterGroup.Parameters["PressureResidualIntensityIndexOctaves" + channelName].Value,
                (short[])transducerParameterGroup.Parameters["PressureResidualIntensityIndexThirdOctave" + channelName].Value,
                (double)transducerParameterGroup.Parameters["AcousticPhaseCorrectionHF" + channelName].Value,
                (double)transducerParameterGroup.Parameters["AcousticPhaseCorrectionLF" + channelName].Value,
                transducerParameterGroup.Parameters["CalibrationPreampSerialNo" + channelName].ValueString,
                currentUser.Name,
                input,
                (PersistentDataCalibrationType)transducerParameterGroup.Parameters["CalibrationType" + channelName].Value,
                "",
                "");

            // Makes the new transducer current by writing the input to the setup parameter and the
            // id to the system parameter of the same channel.
            SetupParameters["Input" + channelName].Value = input;
            SystemParameters["TransducerId" + channelName].Value = transducer.Id;
        }
        #endregion Internal Parameters

        /// <summary>
        /// Plain index with no bounds check and no lock.
        /// </summary>
        public int CurrentTemporaryProject
        {
            get
            {
                return currentTemporaryProject;
            }
            set
            {
                currentTemporaryProject = value;
            }
        }

        /// <summary>
        /// Read-once value: the getter hands out the stored project and clears it under the lock. A
        /// second read returns null until a project is stored again.
        /// </summary>
        public virtual IPersistentDataProject RecoveredProject
        {
            get
            {
                IPersistentDataProject project;
                lock (lockObject)
                {
                    project = recoveredProject;
                    recoveredProject = null;
                }
                return project;
            }
        }

        public IFrontendBase FrontendBase
        {
            get
            {
                return frontendBase;
            }
            set
            {
                frontendBase = value;
            }
        }

        internal InstrumentSetup InstrumentSetup
        {
            get
            {
                return instrumentSetup;
            }
        }

        public bool IsRemoteModel
        {
            get
            {
                return isRemoteModel;
            }
            set
            {
                isRemoteModel = value;
            }
        }

        internal bool IsPrimaryModel
        {
            get
            {
                return isPrimaryModel;
            }
        }

        internal ModelMode ModelMode
        {
            get
            {
                return modelMode;
            }
        }

        internal Model ParentModel
        {
            get
            {
                return parentModel;
            }
        }

        internal ModelStateMachine StateMachine
        {
            get
            {
                return stateMachine;
            }
        }

        internal UserSetup UserSetup
        {
            get
            {
                return userSetup;
            }
        }

        /// <summary>
        /// Requires a current user. It asks templateModel to confirm a project change when a
        /// project is open, or a template change when only a template is open. If the project is
        /// dirty, it also asks to confirm saving and then saves. Any refusal returns false before
        /// anything is saved. Afterwards it offers to save a dirty template, logs the logout and
        /// returns true.
        /// </summary>
        private bool ModelConfirmLogout()
        {
            if (currentUser == null)
            {
                throw new InvalidOperationException("Model.ModelConfirmLogout - Current user has not been set");
            }

            lock (lockObject)
            {
                // The restart flag is reset so that it reflects only the ConfirmChange calls of
                // this round, each of which may set it.
                templateModelNeedsRestart = false;

                if (currentProject != null)
                {
                    if (templateModel != null)
                    {
                        if (!templateModel.ConfirmChange(ConfirmedChange.Project, ref templateModelNeedsRestart))
                        {
                            return false;
                        }
                    }
                }
                else if (currentTemplate != null)
                {
                    if (templateModel != null)
                    {
                        if (!templateModel.ConfirmChange(ConfirmedChange.Template, ref templateModelNeedsRestart))
                        {
                            return false;
                        }
                    }
                }

                if (currentProject != null)
                {
                    if (systemParameters["ProjectDirty"].ValueBoolean)
                    {
                        if (!templateModel.ConfirmChange(ConfirmedChange.Save, ref templateModelNeedsRestart))
                        {
                            return false;
                        }
                        ModelSaveToProject();
                    }
                }
                // Acts only when no project is open, so it does nothing after a project save
                // above.
                ModelSaveTemplateIfNoCurrentProjectAndDirty();

                LogMessage("ModelConfirmLogout: " + currentUser.Name);
                return true;
            }
        }

        /// <summary>
        /// Unlike logout, it always confirms a project change when a template model exists. On
        /// refusal it calls ModelUserShowPage(false) before returning false, and it writes no log
        /// entry.
        /// </summary>
        private bool ModelConfirmSwitchProject(IPersistentDataProject newProject)
        {
            if (newProject == null)
            {
                throw new ArgumentNullException("newProject", "Model.ModelConfirmSwitchProject must be given a non-null 'newProject' argument");
            }
            if (currentUser == null)
            {
                throw new InvalidOperationException("Model.ModelConfirmSwitchProject - Current user has not been set");
            }

            lock (lockObject)
            {
                templateModelNeedsRestart = false;

                if (templateModel != null)
                {
                    if (!templateModel.ConfirmChange(ConfirmedChange.Project, ref templateModelNeedsRestart))
                    {
                        ModelUserShowPage(false);
                        return false;
                    }
                }

                if (currentProject != null)
                {
                    if (systemParameters["ProjectDirty"].ValueBoolean)
                    {
                        if (!templateModel.ConfirmChange(ConfirmedChange.Save, ref templateModelNeedsRestart))
                        {
                            ModelUserShowPage(false);
                            return false;
                        }
                        ModelSaveToProject();
                    }
                }
                ModelSaveTemplateIfNoCurrentProjectAndDirty();

                return true;
            }
        }

        /// <summary>
        /// Expects "user@deviceGuid:jobPath", split on both '@' and ':'. For example,
        /// "u@&lt;guid&gt;:A/B" gives user "u", the device guid and job path "A/B". A user other
        /// than the current one throws, and a malformed guid throws FormatException. No current
        /// user, an unknown device or an unknown job returns false.
        /// </summary>
        public bool SetCurrentJob(string jobFullPath)
        {
            if (jobFullPath == null || jobFullPath.Length == 0)
            {
                throw new ArgumentException(
                    "SetCurrentJobCommand.Execute - the 'full path' argument cannot be 'null' or a blank text");
            }

            IPersistentDataUser tempUser = CurrentUser;

            //First user can only exist in this case.
            if (tempUser == null)
            {
                return false;
            }

            // Only element 2 is used as the job path, so any further '@' or ':' cuts the path at
            // that character.
            string[] jobPath = jobFullPath.Split('@', ':');

            if (tempUser.Name != jobPath[0])
            {
                throw new ArgumentException(string.Format(
                    "SetCurrentJobCommand.Execute - the 'full path' argument specifies another user: '{0}' than the " +
                    "current user: '{1}' - this is not allowed", jobPath[0], tempUser.Name));
            }
            IPersistentDataDevice tempDevice = tempUser.Devices[new Guid(jobPath[1])];
            if (tempDevice == null)
            {
                return false;
            }
            IPersistentDataJob tempJob = tempDevice.GetJobFromPath(jobPath[2]);
            if (tempJob == null)
            {
                return false;
            }

            // The job is assigned only after the user, device and job have all been resolved.
            CurrentJob = tempJob;

            return true;
        }

        /// <summary>
        /// Same sequence as switching projects, but confirms a template change, and it returns
        /// false with the page shown on any refusal.
        /// </summary>
        private bool ModelConfirmSwitchTemplate(IPersistentDataTemplate newTemplate)
        {
            if (newTemplate == null)
            {
                throw new ArgumentNullException("newTemplate", "Model.ModelConfirmSwitchTemplate must be given a non-null 'newTemplate' argument");
            }
            if (currentUser == null)
            {
                throw new InvalidOperationException("Model.ModelConfirmSwitchTemplate - Current user has not been set");
            }

            lock (lockObject)
            {
                templateModelNeedsRestart = false;

                if (templateModel != null)
                {
                    if (!templateModel.ConfirmChange(ConfirmedChange.Template, ref templateModelNeedsRestart))
                    {
                        ModelUserShowPage(false);
                        return false;
                    }
                }

                if (currentProject != null)
                {
                    if (systemParameters["ProjectDirty"].ValueBoolean)
                    {
                        if (!templateModel.ConfirmChange(ConfirmedChange.Save, ref templateModelNeedsRestart))
                        {
                            ModelUserShowPage(false);
                            return false;
                        }
                        ModelSaveToProject();
                    }
                }
                ModelSaveTemplateIfNoCurrentProjectAndDirty();

                return true;
            }
        }

        public void ModelSaveTemplateIfNoCurrentProjectAndDirty()
        {


            // Acts only when no project is open, a template is open and dirty, and SetupLockedMode
            // exists and is false.
            if (currentProject == null && currentTemplate != null && SystemParameters["TemplateDirty"].ValueBoolean
                && setupParameters["SetupLockedMode"] != null && setupParameters["SetupLockedMode"].ValueBoolean == false)
            {
                string text = Localization.GetString("GUI.Warning.ResetCurrentTemplate");
                PopUpAnswer answer = QueryUser(text, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                // The template is saved only when the answer equals Ok. When QueryStatusIsOn is
                // off, QueryUser returns Ok without asking, so the template is saved silently.
                if (answer == PopUpAnswer.Ok)
                {
                    ModelSaveTemplate();
                }
            }
            return;
        }

        #region Model Environment methods

        /// <summary>
        /// These calibration and transducer methods pass straight through to templateModel under
        /// lockObject, which serialises them with project handling.
        /// </summary>
        internal void StartCalibration()
        {
            lock (lockObject)
            {
                DebugPrint.Trace("StartCalibration");
                templateModel.StartCalibration();
            }
        }

        internal void ContinueCalibration()
        {
            lock (lockObject)
            {
                DebugPrint.Trace("ContinueCalibration");
                templateModel.ContinueCalibration();
            }
        }

        internal void StartCICCalibration(object typeOfCIC)
        {
            lock (lockObject)
            {
                // A manual CIC request is ignored unless it comes from the thread named
                // "Dispatcher" or MeasState is Stopped. typeOfCIC must be a boxed CICType, or the
                // cast throws.
                if (CICType.ManualCIC == (CICType)typeOfCIC && Thread.CurrentThread.Name != "Dispatcher" && States.Stopped != (States)outputParameters["MeasState"].Value)
                {
                    return;
                }

                DebugPrint.Trace("StartCICCalibration");
                templateModel.StartCICCalibration(typeOfCIC);
            }
        }

        internal void StopCICCalibration()
        {
            lock (lockObject)
            {
                templateModel.StopCICCalibration();
            }
        }

        internal void StopCalibration()
        {
            lock (lockObject)
            {
                templateModel.StopCalibration();
            }
        }

        internal void DeleteTransducer(string transducerId)
        {
            lock (lockObject)
            {
                templateModel.DeleteTransducer(transducerId);
            }
        }
        #endregion Model Environment methods

        #region Model Initialization / DeInitialization

        private void CreateModel(string resourceContext, string initialUserName, ModelMode modelMode)
        {
            // The state machine is built first because PowerOn at the end runs through it.
            stateMachine = new ModelStateMachine(this);

            if (isPrimaryModel)
            {
                //To make sure everythign is loaded with BasicEnv as starting point.
                //other controls may not be localized to corrent lang at that point.
                adjustResourceFiles();

                //Load the localization file for this Model
                localizationManager = new LocalizationManager("Env-Model");

                // force england localization when pulse
                if (modelMode == ModelMode.Pulse)
                {
                    LocalizationFactory.LocalizationManagers.Remove(localizationManager);
                }

                //Localization manager should now be ready to localize objects automatically
                localizationManager.AutoLocalizeObjects = true;

                // A resource assembly adds a standard provider under the given context name.
                // Without one, the manager keeps only its own setup.
                if (resourceAssembly != null)
                {
                    localizationManager.Assembly = resourceAssembly;
                    localizationManager.ContextName = resourceContext;
                    localizationManager.LocalizationProviders.Add(new DotNETStandardLocalizationProvider(localizationManager));
                }

                //Create clock when in Envrionment Mode (independent of synchronization - server or client)
                if (modelMode != ModelMode.Pulse && timerControl == null)
                {
                    // The clock is created once and kept if it already exists.
                    timerControl = new TimerControl(persistentDataPath);
                }
            }

            // PowerOn comes last, after localization and the clock are ready.
            stateMachine.DoTransition(ModelStateTransition.PowerOn, modelMode, initialUserName);
        }

        /// <summary>
        /// This method uses the knowledge of app folders (structure) to
        /// adjust the resources for the 2270 apps. (swap the deps).
        /// </summary>
        private void adjustResourceFiles()
        {
            // Every subfolder of this folder under AppsPath is processed. GetDirectories throws if
            // the folder is missing.
            string dirPath = ConfigurationManager.AppSettings["AppsPath"] + "\\BKAPPS\\BasicEnv";
            string[] appDir = Directory.GetDirectories(dirPath);

            //When the 22x0 models are the user interface (based on Env-Model, it is needed to rename the
            //resource dll file (which is currently named 2250.dll) to BasicEnv.resources.dll.
            //And when the PreApp is the user interface, all three 22x0 resource dll files (2250-Light, for example)
            //have to be deleted

            //Folders
            foreach (string dir in appDir)
            {
                //The resource dll is stored in the same folder as the main dll
                string resFile = Path.Combine(dir, instrumentType.ToString() + ".dll");
                // If a file named after instrumentType with ".dll" exists, it replaces
                // BasicEnv.resources.dll in that folder.
                if (File.Exists(resFile))
                {
                    string defaultResFile = Path.Combine(dir, "BasicEnv.resources.dll");
                    if (File.Exists(defaultResFile))
                    {
                        FileInfo file =  new FileInfo(defaultResFile);
                        // The attributes are set to Normal because File.Delete refuses a read-only
                        // file.
                        file.Attributes = FileAttributes.Normal;
                        File.Delete(defaultResFile);
                    }
                    File.Move(resFile, defaultResFile);
                }

                //And here the dlls for the 22x0 models are deleted
                for (InstrumentTypes i = InstrumentTypes.Type2250Light; i < InstrumentTypes.NoOfValues; i++)
                {
                    // Every InstrumentTypes value from Type2250Light up to NoOfValues is covered,
                    // which relies on the enum's declared order. A file already moved above no
                    // longer exists here.
                    string fileToDelete = Path.Combine(dir, (i).ToString() + ".dll");
                    if (File.Exists(fileToDelete))
                    {
                        FileInfo file =  new FileInfo(fileToDelete);
                        file.Attributes = FileAttributes.Normal;
                        File.Delete(fileToDelete);
                    }
                }
            }

        }

        /// <summary>
        /// Create and initialize state variables
        /// </summary>
        private void InitializeModel(ModelMode modelMode, string initialUserName)
        {
            // Only the primary model in Instrument mode creates the watchdog, once, and disables
            // it globally at the start of initialization.
            if (IsPrimaryModel && modelMode == ModelMode.Instrument)
            {
                if (watchdog == null)
                {
                    watchdog = new WatchdogWrapper();
                }
                if (watchdog != null)
                {
                    watchdog.GlobalDisableWatchdog();
                }
            }

            ModelPerformance.Start("Model InitializeModel");

            // CreateModel sets the localization manager only for the primary model, so any other
            // model must have one assigned before this point.
            if (localizationManager == null)
            {
                throw new InvalidOperationException("Model.InitializeModel - the Localization manager must be initialized");
            }

            // Create persistent data

            if (persistentData == null)
            {
                // Persistent data is created here only when none was supplied. It then needs an
                // existing directory path.
                if (persistentDataPath == null)
                {
                    throw new InvalidOperationException("Model.InitializeModel - 'PersistentData' or 'PersistentDataPath' must be initialized");
                }
                if (!Directory.Exists(persistentDataPath))
                {
                    throw new ArgumentException(string.Format("Model.InitializeModel - the specified 'persistentDataPath': '{0}' does not exist", persistentDataPath));
                }

                ModelPerformance.Start("PersistentData Create");

                // Instrument mode sets IsInstrument, and the model's IgnoreWriteOnReadOnlyDevice
                // flag is passed through as well.
                PersistentDataFlags flags = (modelMode == ModelMode.Instrument) ?
                    PersistentDataFlags.IsInstrument : 0;

                if ((modelFlags & ModelFlags.IgnoreWriteOnReadOnlyDevice) != 0)
                {
                    flags |= PersistentDataFlags.IgnoreWriteOnReadOnlyDevice;
                }
                persistentData = new PersistentData(persistentDataPath, flags);
                ModelPerformance.End("PersistentData Create");

                localizationManager.Localize(persistentData, "PersistentData");
            }

            // Make sure LastUser is set when Model object performs PowerOn

            if (initialUserName != null)
            {
                // LastUser is set here so that it is available when PowerOn continues.
                persistentData.LastUser = initialUserName;
            }

            // Monitor for changes in PersistentData

            if (isPrimaryModel)
            {
                // Only the primary model listens for persistent data changes.
                persistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
            }

            // Create initial Model values

            templateModel = null;
            // All current selections are cleared. A null temporaryProject makes the next
            // TemporaryProjects call start again from one slot.
            currentUser = null;
            currentDevice = null;
            currentTemplate = null;
            currentJob = null;
            currentProject = null;
            viewModel = null;
            temporaryProject = null;

            // Create model users

            modelUsers = new ModelUserCollection();
            // The handlers are attached before any user is added, so every addition and removal is
            // seen.
            modelUsers.Added += new ModelUserCollection.AddDelegate(modelUsers_Added);
            modelUsers.Removed += new ModelUserCollection.RemoveDelegate(modelUsers_Removed);

            // Create system, setup and output parameters

            setupParameters = new ParameterCollection();
            outputParameters = new ParameterCollection();
            systemParameters = new ParameterCollection();

            if (modelMode == ModelMode.Instrument)
            {
                wServer = new WebServer(this);
            }

            ModelPerformance.Start("Model InitializeUnits");
            ModelUnits.InitializeUnits();
            ModelPerformance.End("Model InitializeUnits");

            ModelPerformance.Start("Model Create System Parameters");
            // The system parameters must exist before ModelMode is read. ModelMode is then set and
            // made read-only.
            CreateSystemParameters();

            IParameter parameter = systemParameters["ModelMode"];
            parameter.SetValue(modelMode);
            parameter.Access = ParameterAccess.Read;
            ModelPerformance.End("Model Create System Parameters");

            // Create setup objects

            ModelPerformance.Start("Model Create PowerOffSuspend/InstrumentSetup/UserSetup");
            powerOffSuspend = new PowerOffSuspend(this);
            instrumentSetup = new InstrumentSetup(this);
            userSetup = new UserSetup(this);
            ModelPerformance.End("Model Create PowerOffSuspend/InstrumentSetup/UserSetup");

            ModelPerformance.Start("Model Initialize PowerOffSuspend/InstrumentSetup/UserSetup");
            // All three objects are constructed before any of them is initialized.
            powerOffSuspend.Initialize();
            instrumentSetup.Initialize();
            userSetup.Initialize();
            ModelPerformance.End("Model Initialize PowerOffSuspend/InstrumentSetup/UserSetup");

            // Changes made while the setups were initialized happen before this handler is
            // attached, so they do not trigger it.
            parameter = systemParameters["UILanguage"];
            parameter.AfterChange += new ParameterEventHandler(UILanguageParameter_AfterChange);

            // Non-primary models remove the first value-domain element from TransducerId and from
            // its channel 2 counterpart. The cast throws if that element is not an explicit list.
            if (!isPrimaryModel)
            {
                parameter = systemParameters["TransducerId"];
                IValueDomainExplicitList transducerGroup = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                parameter.ValueDomain.Elements.Remove(transducerGroup);

                parameter = systemParameters["TransducerId" + ChannelName(TChannels.Ch2)];
                transducerGroup = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                parameter.ValueDomain.Elements.Remove(transducerGroup);
            }
            // The command list must exist before ModelAddCommands fills it.
            commands = new CommandsList();
            ModelAddCommands();

            // Create PowerManager, Battery Monitor and Sound Player

            if (isPrimaryModel && BKOperatingSystem.IsType22x0)
            {
                BKPowerManager.SimulateSystemActivity();
            }
            if (isPrimaryModel && modelMode == ModelMode.Instrument)
            {
                batteryMonitor = new BatteryMonitor(1000, this);
            }
            if (modelMode == ModelMode.Instrument)
            {
                soundPlayer = new SoundAnnotationPlayer();
            }
            // The camera is created only for the primary instrument model below generation G4.
            if (isPrimaryModel && modelMode == ModelMode.Instrument && slmGeneration < SlmGeneration.G4)
            {
                imageRecorder = new CameraWrapper();
            }

            if (modelMode == ModelMode.Instrument)
            {
                messageHandler = new MessageSystem.MessageHandler(this);
                wServer = new WebServer(this);
            }

            Localization.Localize(soundPlayer, "GUI");

            parameter = systemParameters["UpgradeServer"];
            // The upgrade server handler is attached before Upgrade is constructed.
            parameter.AfterChange += new ParameterEventHandler(UpgradeServer_AfterChange);

            upgrade = new Upgrade(this);

            ModelPerformance.End("Model InitializeModel");
        }

        /// <summary>
        /// Allow modelUser to prepare for running
        /// </summary>
        private void InitializeModelEnvironment()
        {
            InitializeTransducer();
        }
        #endregion Model Initialization / DeInitialization
    }
}
