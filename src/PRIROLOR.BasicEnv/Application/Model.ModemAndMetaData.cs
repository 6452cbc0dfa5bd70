/*
 * Extends the Model with lock-guarded modem port state, a hand-off of the modem's serial port for
 * SMS use, project metadata access limited to two instrument types, and a storage speed test.
 * ReserveComportForSMS and ReleaseComport form a pair that shares oldModemMode: the first
 * deactivates the ModemMode parameter and remembers its mode, and the second restores it. The
 * metadata methods delegate to projectMetadata and throw NullReferenceException when it is absent,
 * unless the instrument check returns first. MakeSpeedTest pauses the template model and the
 * watchdog around the device test and restores both in a finally block.
 */
using System;
using System.Windows.Forms;

using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
   public partial class Model : ITemplateModelSupport, IModel, IDisposable
   {
      public string ModemCOMPort
      {
         get
         {
            // Locks on the model instance, so these accessors serialize with other code that locks
            // the same object, including the reservation methods below.
            lock (this)
            {
               return modemCOMPort;
            }
         }

         set
         {
            lock (this)
            {
               modemCOMPort = value;
            }
         }
      }
      public bool IsConnectedUsingSerialModem
      {
         get
         {
            lock (this)
            {
               return isConnectedUsingSerialModem;
            }
         }

         set
         {
            lock (this)
            {
               isConnectedUsingSerialModem = value;
            }
         }
      }

      public string ReserveComportForSMS()
      {
         string comport = "";
         lock (this)
         {
            IParameter p = SystemParameters["ModemMode"];            
            // The mode is read as an integer; only Disabled hands out the port, while
            // EnabledForGPRS_3GDialup and any other value return the empty string and change
            // nothing.
            switch ((ModemModeType)p.ValueInt32)
            {
               case ModemModeType.Disabled:
                  comport = ModemCOMPort;
                  // Saved so ReleaseComport can put the parameter back; a second reservation
                  // overwrites it with whatever mode the parameter then holds.
                  oldModemMode = (ModemModeType)p.Value;
                  p.Active = false;
                  break;
               case ModemModeType.EnabledForGPRS_3GDialup:
                  break; 

            }
         }
         return comport;
      }

      public bool ReleaseComport()
      {
         bool retVal = false;
         lock (this)
         {
            // Undefined means nothing is reserved, so a release without a prior reservation
            // returns false and leaves the parameter alone.
            if (oldModemMode != ModemModeType.Undefined)
            {
               IParameter p = SystemParameters["ModemMode"];
               p.Active = true;
               // The parameter is reactivated before its value is written back, and the marker is
               // then reset so a repeated release does nothing.
               p.Value = oldModemMode;
               oldModemMode = ModemModeType.Undefined;
               retVal = true;
            }
         }
         return retVal;
      }

      public WebServer WebServer { get { return wServer; } }
      /// <summary>
      /// Parameter w/metadata from project
      /// </summary>
      public IParameter ParameterFromMetaData(int number)
      {
         if(projectMetadata != null)
            return projectMetadata.MetaDataToParameter(number);
         throw new System.NullReferenceException("projectMetadata does not exist!");
     
      }

      public MetaDataPreferences ParameterToMetaData(int number, IParameter parameter)
      {
         if (projectMetadata != null)
            return projectMetadata.MetaDataFromParameter(number, parameter);
         throw new System.NullReferenceException("projectMetadata does not exist!");
      }

      public void NewMetaDataValue(IPersistentDataProject project, int index, MetaDataType type, object objValue)
      {
         // For other instrument types the call is ignored before the null check, so no exception
         // is raised for them.
         if (instrumentType != InstrumentTypes.Type2250 && instrumentType != InstrumentTypes.Type2270) return;
         if (projectMetadata != null)
            projectMetadata.NewMetaDataValue(project, index, type, objValue);
         else
            throw new System.NullReferenceException("projectMetadata does not exist!");
      }

      public void SaveMetaData(IPersistentDataProject project, bool toPreferences)
      {
         if (instrumentType != InstrumentTypes.Type2250 && instrumentType != InstrumentTypes.Type2270) 
            return;
         if (projectMetadata == null)
            throw new System.NullReferenceException("projectMetadata does not exist!");

         if (toPreferences && project != null)
         {
            string text = Localization.GetString("GUI.Warning.MetadataForNewProjects");
            // Cancel turns toPreferences off, so the code falls through and saves into the project
            // instead.
            toPreferences = (QueryUser(text, PopUpButtons.OkAndCancel, PopUpSeverity.Information) == PopUpAnswer.Ok);
            if (toPreferences)
            {
               // save metadata to current user settings....and do not save it to the project
               MetaDataPreferences[] preferencesMeta = new MetaDataPreferences[10];
               // Without a current user, accepting the prompt saves nothing anywhere.
               if (currentUser != null)
               {
                  currentUser.Metadata.GetMetaData(null, preferencesMeta, Localization.GetString("GUI.MetaData.LocalName"));

                  int count = projectMetadata.UpdateMetadata(preferencesMeta);
                  currentUser.Metadata.SetMetaData(null, count, preferencesMeta, false);
               }
               // Returns here so that nothing is written to the project.
               return;
            }
         }

         // Reached when the user cancelled, when toPreferences was false, or when project is null;
         // in the last case toPreferences passes through unchanged.
         projectMetadata.MetaDataSave(project, toPreferences);
      }


      public void SaveMetaData(IPersistentDataProject project)
      {
         if (instrumentType != InstrumentTypes.Type2250 && instrumentType != InstrumentTypes.Type2270)
            return;

         // A null project means the current project, and metadata is created only when that
         // project has none, so a project that already has metadata is left untouched.
         IPersistentDataProject activeProject = project == null ? currentProject : project;
         if (!activeProject.HasMetadata)
         {
            lock (lockObject)
            {
               InitializeMetaDataSettings(null);
               projectMetadata.MetaDataSave(activeProject);
               projectMetadata.UpdateIndices();
            }
         }
      }

      private bool UseProbe()
      {
         // True only for a template type named exactly "SI"; false when there is no template
         // model.
         if (templateModel != null && templateModel.TemplateTypeName == "SI")
            return true;

         return false;
      }

      public void MakeSpeedTest(IPersistentDataDevice currentDevice)
      {
         // Paused before the try, so the finally restarts it on every exit path, including the
         // early return for low space.
         templateModel.Pause();
         bool hadToDisableWatchdog = false;
         if (WatchDog != null && WatchDog.WatchDogEnabled)
         {
            hadToDisableWatchdog = true;
            WatchDog.GlobalDisableWatchdog();
         }

         try
         {
            // The test needs at least DiskSpeedFreeSpace available; otherwise the user is told and
            // nothing is tested.
            if (currentDevice.AvailableSpace < currentDevice.DiskSpeedFreeSpace)
            {
               QueryUser(Localization.GetString("GUI.Explorer.CheckSpeed.IncreaseFreeSpace")
                 , PopUpButtons.Ok
                 , PopUpSeverity.Information);
               return;
            }

            ShowMessage(Localization.GetString("GUI.Explorer.CheckSpeed.StartInformation"), PopUpSeverity.Information, 400);

            currentDevice.MakeSpeedTest(currentDevice);

            ShowMessage(Localization.GetString("GUI.Explorer.CheckSpeed.StartInformation"), PopUpSeverity.Information, 1);

            switch (currentDevice.DiskSpeed)
            {
               case DiskSpeedStatus.Fail:
                  QueryUser(Localization.GetString("GUI.Explorer.CheckSpeed.MemoryDeviceFailed")
                    , PopUpButtons.Ok
                    , PopUpSeverity.Error);
                  break;
               case DiskSpeedStatus.Ok:
                  ShowMessage(Localization.GetString("GUI.Explorer.CheckSpeed.Completed"), PopUpSeverity.Information, 5);
                  // Blocks the calling thread for five seconds while the template model is still
                  // paused.
                  System.Threading.Thread.Sleep(5000);
                  break;
               case DiskSpeedStatus.Unknown:
                  break;
            }

         }
         finally
         {
            templateModel.Start();
            if (hadToDisableWatchdog)
            {
               WatchDog.GlobalEnableWatchdog();
            }
         }
      }

      private enum WaitMessageType
      {
         WaitMessageUnknown = 0,
         WaitMessageFormatting = 1,
         WaitMessageCheckingFileSystem = 2
      }
   }
}
