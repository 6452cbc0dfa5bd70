/*
 * Reacts to change notifications from the persistent data layer and keeps the model's live state
 * in step with them. The central handler first switches on the kind of object that changed, then
 * on an event enum specific to that kind. Device notifications drive a wait indicator, disk
 * checks, formatting prompts, a speed test and the choice of the current job. Transducer and
 * calibration notifications add calibration records and refresh each channel's current transducer.
 * Template, project, job and user notifications refresh the names the system parameters hold. The
 * rest of the file covers model-user load counting, the message queue and notifications, the alarm
 * text, size formatting and the upgrade component.
 */
using System;
using System.Diagnostics;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application.MessageSystem;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// The model class; controlling most of the functions in the environment.<br/>
  /// Handles a persistent data, parameters, user, calibration information and transducers.
  /// </summary>
  public partial class Model : ITemplateModelSupport, IModel, IDisposable
  {
    #region Public Properties
    /// <summary>
    /// Gets the sound player
    /// </summary>
    public SoundAnnotationPlayer SoundPlayer
    {
      get { return soundPlayer; }
    }

    /// <summary>
    /// The ValidChannelUsed determines if input is in use by the user<br/>
    /// (acts as a kind of a mask)
    /// </summary>
    /// <param name="channel">The channel in question</param>
    public bool ValidChannelUsed(TChannels channel)
    {
      // Treats the "ChannelUsed" setup parameter as a mask: Channel1 admits only Ch1, Channel2
      // admits only Ch2, and BothChannels admits either. Any other parameter value falls through
      // the switch and returns false.
      switch ((ChannelUsed)SetupParameters["ChannelUsed"].Value)
      {
          case ChannelUsed.Channel1:
            {
              if (channel == TChannels.Ch1)
              {
                return true;
              }
              else
              {
                return false;
              }
            }
          case ChannelUsed.Channel2:
            {
              if (channel == TChannels.Ch2)
              {
                return true;
              }
              else
              {
                return false;
              }
            }
          case ChannelUsed.BothChannels:
            {
              return true;
            }
      }
      return false;
    }

    /// <summary>
    /// Used to get image recorder
    /// </summary>
    public CameraWrapper ImageRecorder
    {
      get
      {
        return imageRecorder;
      }
    }

    /// <summary>
    /// Helper property is true if a template or a project is loading i.e. when
    /// front-end is set up
    /// </summary>
    public bool IsLoadingTemplateOrProject
    {
      get
      {
        // Delegates to the state machine, so this reflects whatever loading phase the state
        // machine is currently tracking.
        return stateMachine.IsLoadingTemplateOrProject;
      }
    }

    #endregion

    /// <summary>
    /// Handles internal state switching
    /// </summary>
    private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
    {
      // Dispatches on the kind of object first, because eventType is an untyped object whose enum
      // type depends on objectType. Casting it to the wrong enum for a branch would make that
      // branch misread the event.
      switch (objectType)
      {
          case PersistentDataObjectType.PersistentData:
            {
              switch ((PersistentDataEventType)eventType)
              {
                  case PersistentDataEventType.DevicesChanged:
                    {
                      // A folder check only starts the wait indicator while the model is Running.
                      // The device path text is taken from userObject and kept in waitMessageParam
                      // for the wait message.
                      if (PersistentData.DeviceChanged == DeviceChange.StartCheckForFolder)
                      {
                        if (StateMachine.CurrentState == ModelState.Running)
                        {
                          waitMessageParam = userObject as string;
                          pleaseWaitThread = StartGeneralWaitThread(WaitMessageType.WaitMessageCheckingFileSystem);
                        }
                        return;
                      }
                      if (PersistentData.DeviceChanged == DeviceChange.EndCheckForFolder)
                      {
                        // The end of a folder check stops the wait thread only if one was started.
                        // If the start arrived outside Running, no thread exists and nothing is
                        // stopped.
                        if (pleaseWaitThread != null)
                        {
                          StopGeneralWaitThread(pleaseWaitThread);
                        }

                        return;
                      }

                      // userFormatted records that the user accepted and completed a format under
                      // AddStore. newDeviceOk gates the job switching further down and becomes
                      // false whenever the new device is read-only, unavailable or unformatted and
                      // not successfully reformatted.
                      bool userFormatted = false;
                      bool newDeviceOk = true;

                      if (PersistentData.DeviceChanged == DeviceChange.AddStore)
                      {
                        LogMessage("PersistentData_Changed(DeviceChange.AddStore) in ModelState=" + StateMachine.CurrentState + "\r\n");
                        // AddStore is handled only in the Running state; in any other state it is
                        // logged and dropped.
                        if (StateMachine.CurrentState != ModelState.Running)
                        {
                          LogMessage("PersistentData_Changed(DeviceChange.AddStore) ignored in ModelState=" + StateMachine.CurrentState + "\r\n");
                          return;
                        }

                        if (QueryUser(Localization.GetString("GUI.Explorer.NonDefaultDiscWarning"), PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Ok)
                        {
                          // Pauses 500 ms after the user answers before formatting the path passed
                          // in userObject. If the user declines or the format fails, the whole
                          // event ends here.
                          Thread.Sleep(500);
                          userFormatted = this.Format(userObject as string);
                        }
                        if (!userFormatted)
                        {
                          return;
                        }
                      }

                      // Runs for a plain Add and also for an AddStore that was just formatted, so
                      // a freshly formatted store goes through the same read-only, availability
                      // and format checks.
                      if (PersistentData.DeviceChanged == DeviceChange.Add || userFormatted)
                      {
                        if (PersistentData.LastAddedDevice.IsReadOnly)
                        {
                          this.QueryUser(this.Localization.GetString("GUI.Explorer.WriteProtectedDiscWarning"), PopUpButtons.Ok, PopUpSeverity.Information);
                          newDeviceOk = false;
                        }
                        else
                        {
                          bool formatDisc = false;

                          if (!PersistentData.LastAddedDevice.IsAvailable)
                          {
                            PopUpAnswer answer = QueryUser(Localization.GetString("GUI.Explorer.InvalidDiscWarning"), PopUpButtons.YesAndNo, PopUpSeverity.Information);
                            formatDisc = answer == PopUpAnswer.Ok;
                            newDeviceOk = false;
                          }
                          else
                          {
                            Int32 isFormatted = 0;
                            // CheckDiskFormat reports through its out argument; the value 0 is
                            // treated as not formatted and leads to an offer to format the disc.
                            DiskToolsWrapper.CheckDiskFormat(PersistentData.LastAddedDevice.DevicePath, out isFormatted);
                            if (isFormatted == 0)
                            {
                              PopUpAnswer answer = QueryUser(Localization.GetString("GUI.Explorer.NonDefaultDiscWarning"), PopUpButtons.YesAndNo, PopUpSeverity.Information);
                              formatDisc = answer == PopUpAnswer.Ok;
                              newDeviceOk = false;
                            }
                          }

                          // Formatting after either prompt replaces newDeviceOk with the result of
                          // Format. A device flagged as bad therefore becomes usable only if
                          // formatting succeeds.
                          if (formatDisc)
                          {
                            Thread.Sleep(500);
                            newDeviceOk = this.Format(PersistentData.LastAddedDevice.DevicePath);
                          }
                        }
                      }

                      // Job switching needs both a user and a current job, so without them the
                      // device event ends after the checks above.
                      if (currentUser == null || currentJob == null)
                      {
                        return;
                      }

                      if ((PersistentData.DeviceChanged == DeviceChange.Add || PersistentData.DeviceChanged == DeviceChange.AddRemove || PersistentData.DeviceChanged == DeviceChange.AddStore) && newDeviceOk)
                      {
                        // A suspended job is restored only within 10 seconds after resumeDateTime,
                        // and only if it lives on the device that was just added. For example,
                        // with resumeDateTime at 12:00:00, an Add at 12:00:07 restores the job
                        // while one at 12:00:11 goes to the speed-test branch.
                        if (suspendCurrentJob != null && DateTime.Now < resumeDateTime.Add(new TimeSpan(0, 0, 10)))
                        {
                          if (suspendCurrentJob.Device.StorageDevice.Name == PersistentData.LastAddedDevice.Name)
                          {
                            ChangeCurrentJob(suspendCurrentJob);
                          }
                        }
                        else
                        {
                          // Maps the storage device to the user's device entry and reads its
                          // recorded speed status. The same lookup is repeated after the test so
                          // the fresh result is read.
                          DiskSpeedStatus speed = CurrentUser.Devices[((PersistentData)PersistentData).StorageNameToDeviceName(PersistentData.LastAddedDevice)].DiskSpeed;

                          bool mustTest = false;
                          IParameter measState = OutputParameters["MeasState"];
                          // A speed test runs only when the speed is still Unknown and the
                          // "MeasState" output parameter is Stopped. mustTest remembers that a
                          // test was just run.
                          if (speed == DiskSpeedStatus.Unknown && (States)measState.Value == States.Stopped)
                          {
                            mustTest = true;
                            MakeSpeedTest(CurrentUser.Devices[((PersistentData)PersistentData).StorageNameToDeviceName(PersistentData.LastAddedDevice)]);
                            speed = CurrentUser.Devices[((PersistentData)PersistentData).StorageNameToDeviceName(PersistentData.LastAddedDevice)].DiskSpeed;
                          }

                          switch (speed)
                          {
                              case DiskSpeedStatus.Unknown:
                                {
                                  break;
                                }

                              case DiskSpeedStatus.Fail:
                                {
                                  // When the test was just run, a Fail result is not reported to
                                  // the user; only a Fail already stored before this event shows
                                  // the error.
                                  if (!mustTest)// If from factory, do not care about msg
                                    QueryUser(this.Localization.GetString("GUI.Explorer.CheckSpeed.MemoryDeviceFailed"), PopUpButtons.Ok, PopUpSeverity.Error);
                                  break;
                                }

                              case DiskSpeedStatus.Ok:
                                {
                                  // On a device with Ok speed, accepting the prompt returns to the
                                  // job that was saved in removedCurrentJob when its device went
                                  // away (see below). ChangeCurrentJob looks that job up again on
                                  // the re-added device.
                                  PopUpAnswer ans = QueryUser(this.Localization.GetString("GUI.DeviceAddedSetAsDefaultJobConfirm"), PopUpButtons.YesAndNo, PopUpSeverity.Information);
                                  if (ans == PopUpAnswer.Ok)
                                  {
                                    this.ChangeCurrentJob(removedCurrentJob);
                                  }
                                  break;
                                }
                          }
                        }
                      }

                      // When the current job's device is no longer valid, the template model is
                      // informed first. The job is then saved in removedCurrentJob so a later
                      // re-add can return to it, and the current job falls back to the top job of
                      // the user's main device.
                      if (currentJob.Device.IsValid == false)
                      {
                          // Ask template to confirm current device removed
                        if (templateModel != null)
                        {
                          bool answer = false;
                          templateModel.ConfirmChange(ConfirmedChange.CurrentDeviceRemoved, ref answer);
                        }

                        removedCurrentJob = this.CurrentJob;
                        this.CurrentJob = CurrentUser.MainDevice.TopJob;
                      }

                      return;
                    }
              }

              return;
            }
          case PersistentDataObjectType.CalibrationHistory:
            {
              // Any change to a calibration history refreshes the current calibration of both
              // channels, whichever transducer the history belongs to.
              this.UpdateCurrentCalibration(TChannels.Ch1);
              this.UpdateCurrentCalibration(TChannels.Ch2);

              return;
            }
          case PersistentDataObjectType.Project:
            {
              // Project events matter only while a project is open and only when the changed
              // object really is a project.
              if (currentProject == null)
              {
                return;
              }

              IPersistentDataProject project = changedObject as IPersistentDataProject;
              if (project == null)
              {
                return;
              }

              switch ((PersistentDataProjectEventType)eventType)
              {
                  case PersistentDataProjectEventType.Renamed:
                    {
                      // Only a rename of the open project is copied into the "ProjectName" system
                      // parameter; renames of other projects are ignored.
                      if (project != currentProject)
                      {
                        return;
                      }

                      IParameter param = systemParameters["ProjectName"];
                      param.ValueString = currentProject.Name;


                      break;
                    }
              }
              break;
            }
          case PersistentDataObjectType.Template:
            {
              switch ((PersistentDataTemplateEventType)eventType)
              {
                  case PersistentDataTemplateEventType.Renamed:
                    {
                      // Compares the "Template" parameter text before and after
                      // UpdateTemplateNames rebuilds the names. Only if the text changed, meaning
                      // the renamed template is the current one, is the parameter value set to the
                      // template's new Path.
                      IParameter currentTemplateFileParameter = systemParameters["Template"];
                      string oldCurrentTemplatePath = currentTemplateFileParameter.ValueString;
                      UpdateTemplateNames();
                      string newCurrentTemplatePath = currentTemplateFileParameter.ValueString;
                      if (oldCurrentTemplatePath != newCurrentTemplatePath)
                      {
                        currentTemplateFileParameter.Value = ((IPersistentDataTemplate)changedObject).Path;
                      }

                      break;
                    }
                  case PersistentDataTemplateEventType.Created:
                    {
                      // Creation and deletion of templates both rebuild the template name list;
                      // CreationCompleted needs no action here.
                      UpdateTemplateNames();

                      break;
                    }
                  case PersistentDataTemplateEventType.CreationCompleted:
                    {
                      break;
                    }
              }

              break;
            }
          case PersistentDataObjectType.TemplateFolder:
            {
              switch ((PersistentDataTemplateFolderEventType)eventType)
              {
                  case PersistentDataTemplateFolderEventType.TemplateDeleted:
                    {
                      UpdateTemplateNames();

                      break;
                    }
              }

              break;
            }
          case PersistentDataObjectType.Transducer:
            {
              PersistentDataTransducerEventType type = (PersistentDataTransducerEventType)eventType;
              IPersistentDataTransducer transducer = (IPersistentDataTransducer)changedObject;

              // Calibration type
              InputEnum calibrationMethod = InputEnum.TopSocket;
              // Picks the input recorded in new calibrations. Direct and accelerometer transducers
              // use Direct on the Type2250 and Type2270 instrument types and TopSocket otherwise.
              // The instrument type is also stored in the instrumentType field as a side effect.
              if ((transducer is IPersistentDataDirectTransducer) || (transducer is IPersistentDataAccelerometerTransducer))
              {
                instrumentType = this.GetInstrumentTypePulse();
                switch (instrumentType)
                {
                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:
                        calibrationMethod = InputEnum.Direct;
                        break;
                    case InstrumentTypes.Type2250Light:
                        calibrationMethod = InputEnum.TopSocket;
                        break;
                    case InstrumentTypes.Type2250MatronLight:
                        calibrationMethod = InputEnum.TopSocket;
                        break;
                    default:
                      break;

                }
              }
              else
              {
                // Normal transducers always has top input
                calibrationMethod = InputEnum.TopSocket;
              }

              switch (type)
              {
                  case PersistentDataTransducerEventType.Changed:
                  case PersistentDataTransducerEventType.ChangedNominalSensitivity:
                    {
                      // A transducer with no calibrations gets no update and no channel refresh.
                      if (transducer.CalibrationHistory.Calibrations.Count == 0)
                      {
                        return;
                      }

                      // With exactly one calibration, that entry is overwritten in place with the
                      // nominal sensitivity and a new time stamp instead of adding history.
                      if (transducer.CalibrationHistory.Calibrations.Count == 1)
                      {
                        // Update the one and only calibration
                        transducer.CalibrationHistory.Calibrations[0].Sensitivity = transducer.NominalSensitivity;
                        transducer.CalibrationHistory.Calibrations[0].CalibrationTimeZone = new DateTimeZone();
                      }
                      else if ((persistentData.TransducerDatabase.PersistentData.Flags != PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) || (persistentData.TransducerDatabase.StorageFolder.Device.IsReadOnly == false))
                      {
                        IPersistentDataCalibration currentCalibration = transducer.CalibrationHistory.CurrentCalibration;
                        if (type == PersistentDataTransducerEventType.ChangedNominalSensitivity)
                        {
                          // The preamplifier serial number is stored only for microphone
                          // transducers; other kinds get an empty serial.
                          string serial = "";
                          if (transducer is IPersistentDataMicrophoneTransducer)
                          {
                            serial = ((IPersistentDataMicrophoneTransducer)transducer).PreampSerialNo;
                          }

                          // Add a new calibraton object
                          transducer.CalibrationHistory.CreateCalibration(new DateTimeZone(), transducer.NominalSensitivity, new DateTimeZone(), serial, this.CurrentUser.Name, calibrationMethod, PersistentDataCalibrationType.Internal, "", "");
                        }
                      }

                      // Each channel is refreshed only if its current transducer equals the
                      // changed one. The full transducer list is rebuilt in either case.
                      if ((this.GetCurrentTransducer(TChannels.Ch1) != null) && (this.GetCurrentTransducer(TChannels.Ch1).Equals(transducer) == true))
                      {
                        this.UpdateCurrentTransducer(TChannels.Ch1);
                      }

                      if ((this.GetCurrentTransducer(TChannels.Ch2) != null) && (this.GetCurrentTransducer(TChannels.Ch2).Equals(transducer) == true))
                      {
                        this.UpdateCurrentTransducer(TChannels.Ch2);
                      }

                      this.UpdateTransducers();
                      break;
                    }
                  case PersistentDataTransducerEventType.Created:
                    {
                      // The list is rebuilt before the read-only check, so a new transducer
                      // appears even when no initial calibration can be written.
                      this.UpdateTransducers();

                      string currentUserName = "";

                      // The calibration is attributed to the current user, or to the default user
                      // name when no user is logged in.
                      if (CurrentUser != null)
                      {
                        currentUserName = CurrentUser.Name;
                      }
                      else
                      {
                        currentUserName = PersistentDataDefaults.DefaultUserName;
                      }

                      // Ignore a device that is read only if the flag is set
                      if ((persistentData.TransducerDatabase.PersistentData.Flags == PersistentDataFlags.IgnoreWriteOnReadOnlyDevice) &&
                          (persistentData.TransducerDatabase.StorageFolder.Device.IsReadOnly == true))
                      {
                        break;
                      }

                      string serial = "";
                      if (transducer is IPersistentDataMicrophoneTransducer)
                      {
                        serial = ((IPersistentDataMicrophoneTransducer)transducer).PreampSerialNo;
                      }

                      // The initial calibration uses the transducer's creation time and its
                      // nominal sensitivity, so a new transducer starts with one Internal
                      // calibration.
                      transducer.CalibrationHistory.CreateCalibration(transducer.CreationTimeZone, transducer.NominalSensitivity, transducer.CreationTimeZone, serial, currentUserName, calibrationMethod, PersistentDataCalibrationType.Internal, "", "");

                      break;
                    }
              }

              break;
            }
          case PersistentDataObjectType.CICCalibration:
            {
              // A change of this calibration type refreshes the current transducer on both
              // channels.
              this.UpdateCurrentTransducer(TChannels.Ch1);
              this.UpdateCurrentTransducer(TChannels.Ch2);

              break;
            }
          case PersistentDataObjectType.TransducerDatabase:
            {

              PersistentDataTransducerDatabaseEventType type = (PersistentDataTransducerDatabaseEventType)eventType;
              // The handler needs the "Input" parameter for each channel and "ChannelUsed". If any
              // of the three is missing, the database event is ignored.
              if ((setupParameters["Input"] == null) || (setupParameters["Input" + ChannelName(TChannels.Ch2)] == null) ||
                  (setupParameters["ChannelUsed"] == null))
              {
                break;
              }
              InputEnum s1 = (InputEnum)setupParameters["Input"].Value;
              InputEnum s2 = (InputEnum)setupParameters["Input" + ChannelName(TChannels.Ch2)].Value;
              ChannelUsed used = (ChannelUsed)setupParameters["ChannelUsed"].Value;
              switch (type)
              {
                  // A top-socket change concerns only channels whose input is TopSocket. A channel
                  // is refreshed only when its current transducer equals the database's top-socket
                  // transducer for that channel, taking the probe setting into account.
                  case PersistentDataTransducerDatabaseEventType.TopSocketTransducerChanged:
                    {
                      switch (used)
                      {
                          case ChannelUsed.Channel1:
                            if (s1 != InputEnum.TopSocket)
                              return;
                            else
                            {
                              IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch1, UseProbe());
                              if ((this.GetCurrentTransducer(TChannels.Ch1) == null) || (this.GetCurrentTransducer(TChannels.Ch1).Equals(transducer) == false))
                              {
                                return;
                              }

                              this.UpdateCurrentTransducer(TChannels.Ch1);
                              break;
                            }
                          case ChannelUsed.Channel2:
                            if (s2 != InputEnum.TopSocket)
                              return;
                            else
                            {
                              IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch2, UseProbe());
                              if ((this.GetCurrentTransducer(TChannels.Ch2) == null) || (this.GetCurrentTransducer(TChannels.Ch2).Equals(transducer) == false))
                              {
                                return;
                              }

                              this.UpdateCurrentTransducer(TChannels.Ch2);
                              break;
                            }
                          // With both channels in use, Ch1 is refreshed when it qualifies. A Ch2
                          // that is not on TopSocket, or whose transducer does not match, then
                          // ends the whole handler by returning.
                          case ChannelUsed.BothChannels:
                            {
                              if (s1 == InputEnum.TopSocket)
                              {
                                IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch1, UseProbe());
                                if ((this.GetCurrentTransducer(TChannels.Ch1) != null) && (this.GetCurrentTransducer(TChannels.Ch1).Equals(transducer) == true))
                                {
                                  this.UpdateCurrentTransducer(TChannels.Ch1);
                                }
                              }
                              if (s2 != InputEnum.TopSocket)
                                return;
                              else
                              {
                                IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetTopSocketTransducer(TChannels.Ch2, UseProbe());
                                if ((this.GetCurrentTransducer(TChannels.Ch2) == null) || (this.GetCurrentTransducer(TChannels.Ch2).Equals(transducer) == false))
                                {
                                  return;
                                }
                                this.UpdateCurrentTransducer(TChannels.Ch2);
                                break;
                              }
                            }
                      }

                      break;
                    }
                  // The rear-socket change mirrors the top-socket branch, but for channels whose
                  // input is Direct and using the rear-socket lookup.
                  case PersistentDataTransducerDatabaseEventType.RearSocketTransducerChanged:
                    {
                      switch (used)
                      {
                          case ChannelUsed.Channel1:
                            if (s1 != InputEnum.Direct)
                              return;
                            else
                            {
                              IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch1, UseProbe());
                              if ((this.GetCurrentTransducer(TChannels.Ch1) == null) || (this.GetCurrentTransducer(TChannels.Ch1).Equals(transducer) == false))
                              {
                                return;
                              }

                              this.UpdateCurrentTransducer(TChannels.Ch1);
                              break;
                            }
                          case ChannelUsed.Channel2:
                            if (s2 != InputEnum.Direct)
                              return;
                            else
                            {
                              IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch2, UseProbe());
                              if ((this.GetCurrentTransducer(TChannels.Ch2) == null) || (this.GetCurrentTransducer(TChannels.Ch2).Equals(transducer) == false))
                              {
                                return;
                              }

                              this.UpdateCurrentTransducer(TChannels.Ch2);
                              break;
                            }
                          case ChannelUsed.BothChannels:
                            {
                              if (s1 == InputEnum.Direct)
                              {
                                IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch1, UseProbe());
                                if ((this.GetCurrentTransducer(TChannels.Ch1) != null) && (this.GetCurrentTransducer(TChannels.Ch1).Equals(transducer) == true))
                                {
                                  this.UpdateCurrentTransducer(TChannels.Ch1);
                                }
                              }

                              if (s2 != InputEnum.Direct)
                                return;
                              else
                              {
                                IPersistentDataTransducer transducer = this.PersistentData.TransducerDatabase.GetRearSocketTransducer(TChannels.Ch2, UseProbe());
                                if ((this.GetCurrentTransducer(TChannels.Ch2) == null) || (this.GetCurrentTransducer(TChannels.Ch2).Equals(transducer) == false))
                                {
                                  return;
                                }

                                this.UpdateCurrentTransducer(TChannels.Ch2);
                                break;
                              }
                            }
                      }

                      break;
                    }
                  case PersistentDataTransducerDatabaseEventType.TransducerDeleted:
                    {
                      // A deleted transducer only needs the list rebuilt; the current transducers
                      // are not refreshed here.
                      this.UpdateTransducers();

                      break;
                    }
              }

              break;
            }
          case PersistentDataObjectType.User:
            {
              switch ((PersistentDataUserEventType)eventType)
              {
                  case PersistentDataUserEventType.Created:
                  case PersistentDataUserEventType.Renamed:
                    {
                      // Creating or renaming a user rebuilds the user list held by the instrument
                      // setup.
                      this.instrumentSetup.InitializeUserList();

                      break;
                    }
              }
              break;
            }
          case PersistentDataObjectType.Job:
            {
              if (currentJob == null)
              {
                return;
              }

              IPersistentDataJob job = changedObject as IPersistentDataJob;
              if (job == null)
              {
                return;
              }

              switch ((PersistentDataJobEventType)eventType)
              {
                  case PersistentDataJobEventType.Renamed:
                    {

                      // Only a rename of the current job is copied into the "Job" system parameter
                      // as its path.
                      if (job == currentJob)
                      {
                        IParameter param = systemParameters["Job"];
                        param.ValueString = CurrentJob.Path;
                      }
                      break;

                    }
              }
              break;
            }
      }
    }
    
    /// <summary>
    /// Re-selects a job on the device most recently added. The old job's FullPath is split on '@'
    /// and ':', and the third piece is used as the path to look up. For example "a@b:c" gives "c";
    /// with fewer than three pieces, or a null job, the empty path is used.
    /// </summary>
    private void ChangeCurrentJob(IPersistentDataJob oldJob)
    {
      string homepath = "";
      if (oldJob != null)
      {
        string[] fullpath = oldJob.FullPath.Split(new char[]{ '@', ':' });
        if (fullpath.Length >= 3)
          homepath = fullpath[2];
      }
      // Every device of the current user whose storage name matches the last added device is
      // visited. If more than one matches, the last one processed sets the current job.
      foreach (IPersistentDataDevice device in this.CurrentUser.Devices)
      {
        if (device.StorageDevice.Name == PersistentData.LastAddedDevice.Name)
        {
          try
          {
            // Falls back to the device's top job when the path lookup returns null or throws.
            IPersistentDataJob newJob = device.GetJobFromPath(homepath);
            if (newJob != null)
              this.CurrentJob = newJob;
            else
              this.CurrentJob = device.TopJob;
          }
          catch
          {
            this.CurrentJob = device.TopJob;
          }
        }
      }
    }

    /// <summary>
    /// loadedCount is shared between these handlers and is compared against the size of modelUsers.
    /// Registering and removing a user adjusts it and subscribes or unsubscribes its Loaded event.
    /// </summary>
    private void modelUsers_Added(IModelUser modelUser)
    {
      this.loadedCount++;
      modelUser.Loaded += new EventHandler(modelUser_Loaded);
    }
    private void modelUsers_Removed(IModelUser modelUser)
    {
      this.loadedCount--;
      modelUser.Loaded -= new EventHandler(modelUser_Loaded);
    }
    private void modelUser_Loaded(object sender, EventArgs e)
    {
      // Once the count reaches the number of model users, the state machine is told the users are
      // loaded and asked to Initialize. Any further Loaded event that keeps the count at or above
      // that number requests the transition again.
      this.loadedCount++;
      if (this.loadedCount >= this.modelUsers.Count)
      {
        // send an event to the state machine
        this.stateMachine.IsModelUsersLoaded = true;
        this.stateMachine.DoTransition(ModelStateTransition.Initialize);
      }
    }


    /// <summary>
    /// Show a message
    /// </summary>
    /// <param name="message"></param>
		public void AddMessage(MessageBase message)
		{
      // Queues the message with the message handler.
      messageHandler.Add(message);
    }
    public void EmptyMessage()
		{
      // Clearing the queue also removes the SMS receiver and the dynamic DNS messages. Fresh
      // instances are therefore created and queued again so both remain present after every clear.
      messageHandler.EmptyQueue();
      smsReceive = null;    //  Remove SMS command receive
      smsReceive = new SMSReceive(this);
      AddMessage(smsReceive);
      dynDNS = null;
      dynDNS = new DynDNS(this);
      AddMessage(dynDNS);
    }
    /// <summary>
    /// Turns a result reported by the message system into a localized pop-up and a trace line. The
    /// detail text is appended below the localized heading only for the DNS cases and the e-mail
    /// failure.
    /// </summary>
    public void MessageNotify(MessageType messageType, string message, string more)
    {
      switch (messageType)
      {
          case MessageType.DYNDNS:
            ShowMessage(localizationManager.GetString("NotificationMsg.DYNDNS") + "\r\n" + message, PopUpSeverity.Information, 2);
            DebugPrint.Trace("DYNDNS Updated");
            break;
          case MessageType.DYNDNSFailed:
            ShowMessage(localizationManager.GetString("NotificationMsg.DYNDNSError") + "\r\n" + message, PopUpSeverity.Error, 7);
            DebugPrint.Trace("DYNDNSFailed : " + message);
            break;
          case MessageType.Email:
            ShowMessage(localizationManager.GetString("NotificationMsg.EMailSend"), PopUpSeverity.Information, 2);
            DebugPrint.Trace("E-Mail Send");
            break;
          case MessageType.EmailFailed:
            ShowMessage(localizationManager.GetString("NotificationMsg.EMailError") + "\r\n" + message, PopUpSeverity.Error, 7);
            DebugPrint.Trace("Failed Sending E-Mail : " + message);
            break;
          case MessageType.SMS:
            ShowMessage(localizationManager.GetString("NotificationMsg.SMSSend"), PopUpSeverity.Information, 2);
            DebugPrint.Trace("SMS Send" + message);
            break;
          case MessageType.SMSFailed:
            ShowMessage(localizationManager.GetString("NotificationMsg.SMSError"), PopUpSeverity.Error, 2);
            DebugPrint.Trace("Failed Sending SMS : " + message);
            break;
          case MessageType.SMSReceived:
            ShowMessage(localizationManager.GetString("NotificationMsg.SMSReceived"), PopUpSeverity.Information, 2);
            DebugPrint.Trace("SMS Received");
            // The command is compared in upper case, so "info" or "Info" also triggers a reply.
            // The reply SMS carries the alarm information built with the "SMS" tag and no alarm,
            // and is sent to the number passed in more.
            if (message.ToUpper() == "INFO")
            {
              SMSMessage msg = new SMSMessage(this);
              msg.Text = localizationManager.GetString("NotificationMsg.Information");
              msg.Text += "\r\n";
              msg.Text += this.AlarmInformation("SMS", null);
              msg.PhoneNumber = more;
              this.AddMessage(msg );
            }

            break;
      }
    }
    
    /// <summary>
    /// Builds a multi-line status text. Localization keys are formed from messageTag, for example
    /// "SMS" gives "NotificationMsg.SMS.Instrument". If any step throws, the catch returns the text
    /// built up to that point.
    /// </summary>
    public string AlarmInformation(string messageTag, Alarm alarm)
    {
      string text = "";
      try
      {
        // Date & Time
        if (this.SystemParameters["SystemDateTime"] != null)
        {
          // The system time is converted to local time and formatted with the date and time format
          // parameters. An undefined format becomes the empty string, which DateTime.ToString
          // treats as the general format.
          DateTime dt = this.SystemParameters["SystemDateTime"].ValueDateTime;
          DateTime datetime = dt.ToLocalTime();
          string datefmt = "";
          if (this.SystemParameters["DateFormat"].Undefined == true)
          {
            datefmt = "";
          }
          else
          {
            datefmt = this.SystemParameters["DateFormat"].ValueString;
          }
          string timefmt = "";
          if (this.SystemParameters["TimeFormat"].Undefined == true)
          {
            timefmt = "";
          }
          else
          {
            timefmt = this.SystemParameters["TimeFormat"].ValueString;
          }
          text += datetime.ToString(datefmt, Thread.CurrentThread.CurrentCulture) + ' ' + datetime.ToString(timefmt, Thread.CurrentThread.CurrentCulture);
          text += "\r\n";
        }

        text += localizationManager.GetString("NotificationMsg." + messageTag + ".Instrument");
        text += " ";
        // The instrument line is the localized label followed by the serial number and the
        // location ID.
        text += this.persistentData.SystemInfo.InstrumentSerialNumber.ToString();
        text += " ";
        text += this.persistentData.LocationID;
        // The storage line appears only when there is a current device and shows free space over
        // total space.
        if (currentDevice != null)
        {
          text += "\r\n";
          text += currentDevice.Name;
          text += " ";
          text += GetSpaceInfo(currentDevice.TotalSpace, currentDevice.AvailableSpace);
        }
        text += "\r\n";
        text += localizationManager.GetString("NotificationMsg." + messageTag + ".InternalBattery");
        text += " ";
        text += this.systemParameters["BatteryStatus"].Text();
        text += "\r\n";
        text += localizationManager.GetString("NotificationMsg." + messageTag + ".TriggerInputVoltage");
        text += " ";
        // The trigger input voltage is shown with one decimal, or as the localized undefined text,
        // followed by the parameter's unit text in both cases.
        if (this.systemParameters["TriggerInputVoltageStatus"].Undefined == true)
        {
          text += localizationManager.GetString("GUI.Undefined");
        }
        else
        {
          text += this.systemParameters["TriggerInputVoltageStatus"].Text("f1");
        }
        text += this.systemParameters["TriggerInputVoltageStatus"].UnitOutput.UnitText;

        // Any text from the template model is appended last, after a line break.
        if (TemplateModel != null)
        {
          text += "\r\n";
          text += TemplateModel.AlarmInformation(messageTag, alarm);
        }
      }
      catch
      {
      }

      return text;
    }

    private void SwitchToCurrentTransducer()
    {
      // For each channel whose current transducer is temporary, the channel's transducer id
      // parameter is set to the id of its non-temporary counterpart. Ch2 uses the parameter name
      // extended with the channel name.
      IPersistentDataTransducer transducer = GetCurrentTransducer(TChannels.Ch1);
      if (transducer != null && transducer.IsTemporaryTransducer == true)
      {
        this.SystemParameters["TransducerId"].Value = transducer.NotTemporaryTransducerId;
      }
      transducer = GetCurrentTransducer(TChannels.Ch2);
      if (transducer != null && transducer.IsTemporaryTransducer == true)
      {
        this.SystemParameters["TransducerId" + ChannelName(TChannels.Ch2)].Value = transducer.NotTemporaryTransducerId;
      }
    }

    private string GetSpaceInfo(long total, long free)
    {
      // Formats storage as free over total, for example "1.50 GB / 500 GB".
      return GetFileSizeInfo(free) + " / " + GetFileSizeInfo(total);
    }
    /// <summary>
    /// Picks the largest binary unit below the size and chooses the digits from the scaled value.
    /// Values under 10 get two decimals, under 100 one decimal, and above that none with three
    /// digits. For example 1536 bytes gives 1.5 kB, formatted "1.50 kB". Sizes of 1024^4 bytes or
    /// more stay in TB.
    /// </summary>
    private string GetFileSizeInfo(long size)
    {
      // tbsize is 1024 to the fourth power, kept as a double because that value does not fit in a
      // 32-bit integer.
      double tbsize = 1024.0 * 1024.0 * 1024.0;
      tbsize = tbsize * 1024.0;
      float sizeDbl = size / (float)tbsize;
      string sizestr = "GUI.Explorer.TB";
      string format = "000";
      if (size < 1024)
      {
        sizeDbl = size;
        sizestr = "GUI.Explorer.B";
      }
      else if (size < 1024 * 1024)
      {
        sizeDbl = (float)size / 1024.0f;
        sizestr = "GUI.Explorer.kB";
      }
      else if (size < 1024 * 1024 * 1024)
      {
        sizeDbl = (float)size / (1024.0f * 1024.0f);
        sizestr = "GUI.Explorer.MB";
      }
      else if (size < tbsize)
      {
        sizeDbl = (float)size / (1024.0f * 1024.0f * 1024.0f);
        sizestr = "GUI.Explorer.GB";
      }
      if (sizeDbl < 10f)
        format = "0.00";
      else if (sizeDbl < 100f)
        format = "00.0";
      return sizeDbl.ToString(format, Thread.CurrentThread.CurrentCulture) + " " + Localization.GetString(sizestr);
    }

    private void UpgradeServer_AfterChange(object sender, ParameterEventArgs eventArgs)
    {
      // Copies the new server parameter text into the upgrade component's URL whenever the
      // parameter changes, if an upgrade component exists. The sender is expected to be the
      // parameter itself.
      IParameter param = sender as IParameter;
      if (upgrade != null)
        upgrade.Url = param.ValueString;
    }


    /// <summary>
    /// Starts the upgrade
    /// </summary>
    public void UpgradeStart()
    {
      // G4 instruments use a separate start routine on the same upgrade component.
      if (this.SlmGeneration == SlmGeneration.G4)
      {
        upgrade.StartG4();
      }
      else
      {
        upgrade.Start();
      }
    }
    /// <summary>
    /// stops the upgrade
    /// </summary>
    public void UpgradeStop()
    {
      upgrade.Stop();
    }

    /// <summary>
    /// Gets the upgrade component
    /// </summary>
    public object UpgradeComponent
    {
      get
      {
        // Exposed only as object, so callers must cast it to use it.
        return upgrade;
      }
    }
  }
}
