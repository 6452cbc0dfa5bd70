/*
 * Downloads a firmware package over HTTP onto a removable storage card and then hands it to
 * UpdateSoftware.StartUpdate to install it. Start (cards whose names contain "SD", "CF" or
 * "Storage Card") and StartG4 (the "SD Card top"/"SD Card bottom" slots) each pick a card with
 * enough free space. They then fetch a redirect file and a version file through GetXmlInfo,
 * compare the offered version with this assembly's file version and confirm with the user before
 * queuing the package downloads. Progress, completion and failure come back through the
 * IHttpDownloadListener callbacks, which update the "UpgradeMessage", "UpgradeState" and
 * "UpgradeProgress" system parameters. The blocking version lookups and the callbacks share the
 * completedSuccess and completedFailed flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Drives one upgrade run through the single httpDownload instance, which it also registers
    /// itself with as a listener. The model's system parameters are the only channel back to the
    /// user interface.
    /// </summary>
    public class Upgrade : IUpgrade, HttpDownload.IHttpDownloadListener, IDisposable
    {
        /// <summary>
        /// Subfolder under the card root where the XML info files and firmware archives are saved;
        /// its name is also passed to StartUpdate.
        /// </summary>
        const string swpFolder = @"SWP";
        /// <summary>
        /// Subfolder under the card root that receives the language archives in Download.
        /// </summary>
        const string basicEnvFolder = @"SWP\BKAPPS\BasicEnv";
        const string firmwareFileName = @"Firmware.zip";

        /// <summary>
        /// Root path of the storage card chosen by Start or StartG4. Every download destination is
        /// built from it, so it must be set before GetXmlInfo runs.
        /// </summary>
        string devicePath;
		/// <summary>
		/// Set by Start or StartG4 when the offered version is lower than the running one, and
		/// passed to StartUpdate once the package has arrived.
		/// </summary>
		bool downgrade;
		bool disposed = false;

        /// <summary>
        /// Source of system parameters, localization, devices and user prompts. Several paths cast
        /// it to ITemplateModelSupport or Model, so it must implement both.
        /// </summary>
        IModel model;
        /// <summary>
        /// External listeners collected through IUpgrade.AddListener; they are attached to
        /// httpDownload again each time a download is started.
        /// </summary>
        ArrayList listeners = new ArrayList();
        HttpDownload.IHttpDownload httpDownload;
        /// <summary>
        /// Base address set through IUpgrade.Url; only pathredirect.xml is fetched from it.
        /// </summary>
        string url;
        /// <summary>
        /// Base address read from pathredirect.xml. The version file and every package are fetched
        /// relative to it.
        /// </summary>
        string redirectedUrl;
        /// <summary>
        /// Set by Completed and cleared by GetXmlInfo. GetXmlInfo polls this flag together with
        /// completedFailed to learn that its single task has finished.
        /// </summary>
        bool completedSuccess;
        /// <summary>
        /// Set by Failed and by Stop, and cleared by GetXmlInfo. Either source ends the polling
        /// loop in GetXmlInfo with a null result.
        /// </summary>
        bool completedFailed;

        /// <summary>
        /// Creates the download engine once; the same instance serves every lookup and package
        /// download of this object.
        /// </summary>
        public Upgrade(IModel model)
        {
            this.model = model;
            httpDownload = HttpDownload.HttpDownloadFactory.CreateHttpDownload();
        }

        /// <summary>
        /// Write-only address of the update server. The value is expected without a scheme.
        /// </summary>
        string IUpgrade.Url
        {
            set
            {
                string tmpUrl = value;
                // Removes only one trailing slash so that the later url + "/" + fileName has a
                // single separator; "host/dir/" becomes "host/dir".
                if ( tmpUrl.EndsWith( "/" ) )
                {
                    tmpUrl = tmpUrl.Substring( 0, tmpUrl.Length - 1 );
                }
                url = "http://" + tmpUrl;
            }
        }

        /// <summary>
        /// Cancels from outside the download thread. The flag is set first so that a GetXmlInfo
        /// waiting for a task stops polling, even if the engine reports nothing after Stop.
        /// </summary>
        void IUpgrade.Stop()
        {
            completedFailed = true;
            httpDownload.Stop();
            model.SystemParameters["UpgradeMessage"].ValueString = "";
        }

        /// <summary>
        /// Listeners are only stored here and take effect the next time GetXmlInfo, Download or
        /// DownloadG4 attaches them.
        /// </summary>
        void IUpgrade.AddListener(HttpDownload.IHttpDownloadListener listener)
        {
            listeners.Add(listener);
        }



		/// <summary>
		/// Flow for cards found by CheckDevices. Each early exit sets "UpgradeState" to false so
		/// that the interface leaves its busy state. When every check and prompt passes, it ends in
		/// Download, which queues languages, firmware image and BKAPPS.
		/// </summary>
		public void Start()
		{
            bool isSDCard = false;
            string deviceName;
            long tmpAvailableSpace;

            // An empty deviceName means neither pass of CheckDevices found a card; isSDCard tells
            // the downgrade branch which card root to format.
            devicePath = CheckDevices(model, out deviceName, out tmpAvailableSpace, out isSDCard);

            // We require at least 100MB free space available on storage media. 
            if (deviceName == "")
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NeitherSDnorCF"), PopUpButtons.Ok, PopUpSeverity.Information);
                // Space is compared in bytes against 100,000,000. A card with 99,999,999 bytes
                // free is turned down and one with exactly 100,000,000 passes.
                model.SystemParameters["UpgradeState"].Value = false;
                return; // No com interface or disk
            }
          
            else if (tmpAvailableSpace < 100000000)
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NotEnoughSpace"), PopUpButtons.Ok, PopUpSeverity.Information);
                model.SystemParameters["UpgradeState"].Value = false;
                return; // Not enough memory available.
            }

			// The cast requires the model to be the concrete Model type; the save runs before any
			// download or format touches the card.
			Model realModel = model as Model;
			realModel.ModelSaveTemplateIfNoCurrentProjectAndDirty();


            // First, get the path to where the actual upgrade files are located.
            redirectedUrl = GetXmlInfo(url, "pathredirect.xml", "URL", 2);
            // A null value means the lookup failed or was stopped, and the reason has already been
            // written to "UpgradeMessage" by Failed, so only the state is reset here.
            if (redirectedUrl == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            // Both lookups read the same package.bin: "Build" gives the comparable dotted version
            // and "VersionForDisplay" the text shown to the user.
            string newFirmwareVersion = GetXmlInfo(redirectedUrl, "package.bin", "Build", 2);
            if (newFirmwareVersion == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            string newFirmwareVersionForDisplay = GetXmlInfo(redirectedUrl, "package.bin", "VersionForDisplay", 2);
            if (newFirmwareVersionForDisplay == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            //Verify that is a beta build
            if (newFirmwareVersionForDisplay.Contains("Beta") == true)
            {
                newFirmwareVersionForDisplay = newFirmwareVersionForDisplay + "\nBuild: " + newFirmwareVersion;
            }

            // Do we need to upgrade, and do we want to downgrade?
            Version newVersion = new Version(newFirmwareVersion);
            // The running version is taken from the AssemblyFileVersionAttribute of the executing
            // assembly. Reading element 0 assumes the attribute is present.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)attributes[0];
            Version currentVersion = new Version(attribute.Version);
            if (newVersion == currentVersion)
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NoNewerVersion"), PopUpButtons.Ok, PopUpSeverity.Information);
                model.SystemParameters["UpgradeMessage"].ValueString = "";
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }
            else if (newVersion < currentVersion)
            {
                // Set before the user confirms; it only matters if the run reaches Download and
                // Completed.
                downgrade = true;

                // For the "NMT" template a downgrade also warns that the storage card will be
                // formatted, and formatting is done here before any file is downloaded.
                if (this.model.TemplateModel.TemplateTypeName == "NMT")
                {
                    if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.DowngradeToVersion") + ": " + newFirmwareVersionForDisplay + " ?\n\n" +
                                        model.Localization.GetString("GUI.Upgrade.AcceptStorageCardFormat") + "\n\n" +
                                        model.Localization.GetString("GUI.Upgrade.CompatibleWarning") + "\n", PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                    {
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
                        return;
                    }

					// If the current device is not "main", SetCurrentJob is given a job path built
					// from "2250@", the main device GUID in braced "B" format (for example "{…}")
					// and ":\\".
					if (model.CurrentDevice.StorageDevice.Name != "main")
					{
						realModel.SetCurrentJob("2250@" + model.CurrentUser.MainDevice.Guid.ToString("B") + ":\\");
					}

					// The device name is read again after SetCurrentJob, so formatting runs only
					// if the current device is now "main"; otherwise the user gets an error and
					// the run ends.
					if (model.CurrentDevice.StorageDevice.Name == "main")
					{
						// The card to format follows the CheckDevices pass that matched: "\SD
						// Card" for the SD pass, "\Storage Card" for the CF/Storage Card pass.
						if (isSDCard)
						{
							// A false return from Format ends the run with the message cleared and
							// no download started.
							if (!realModel.Format("\\SD Card"))
							{
                                model.SystemParameters["UpgradeMessage"].ValueString = "";
                                model.SystemParameters["UpgradeState"].Value = false;
								return;
							}
						}
                        else
                        {
                            if (!realModel.Format("\\Storage Card"))
                            {
                                model.SystemParameters["UpgradeMessage"].ValueString = "";
                                model.SystemParameters["UpgradeState"].Value = false;
                                return;
                            }
                        }
					}
					else
					{
                        ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.InvalidStorageMediaChoise"), PopUpButtons.Ok, PopUpSeverity.Error);
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
						return;
					}
                }
                else if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.DowngradeToVersion") + ": " + newFirmwareVersionForDisplay, PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                {
                    // Templates other than "NMT" only confirm the downgrade, without formatting or
                    // the compatibility warning.
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }
            else
            {
                // Cleared explicitly so that a downgrade result from an earlier Start on this
                // object is not carried over.
                downgrade = false;
                if (this.model.TemplateModel.TemplateTypeName == "NMT")
                {
                    // Cancel is the answer compared against, even though the prompt offers Yes and
                    // No buttons.
                    if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.UpgradeToVersion") + ": " + newFirmwareVersionForDisplay + " ?\n\n" + this.model.Localization.GetString("GUI.Upgrade.CompatibleWarning") + "\n", PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                    {
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
                        return;
                    }
                }
                else if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.UpgradeToVersion") + ": " + newFirmwareVersionForDisplay, PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                {
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }

            // This applies to both directions; going from 4.3 to 5.0, or from 5.0 to 4.3, asks for
            // license acceptance as well.
            if (currentVersion.Major != newVersion.Major)
            {
                if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NewLicense"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning) == PopUpAnswer.Cancel)
                {
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }



            // Returns as soon as the tasks are queued. The rest of the run happens in the listener
            // callbacks.
            Download();
        }



        //Need static function for testcode
        public static string CheckDevices(IModel model, out string deviceName, out long availableSpace, out bool isSDCard )
        {
            // Finds one storage card in two passes over the user's devices: first a name
            // containing "SD", then only if none matched a name containing "CF" or "Storage Card".
            // Returns its device path and free bytes, or "" and 0 with deviceName "" when nothing
            // matches. isSDCard stays true when nothing is found.
            isSDCard = true;

            string tmpDevicePath = "";
            deviceName = "";
            availableSpace = 0;

            // Both passes enumerate this same collection, each through a fresh enumerator.
            IPersistentDataDeviceCollection dataDevices = model.CurrentUser.Devices;
            IPersistentDataDevice dataDevice;

            // First, check for SD. 
            IPersistentDataDeviceEnumerator tmpDevices = dataDevices.GetEnumerator();
            try
            {
                while(tmpDevices.MoveNext())
                {
                    dataDevice = tmpDevices.Current;
                    // deviceName doubles as the match marker. It is reset to "" for each
                    // non-matching device, so after a pass without a match it is "".
                    deviceName = dataDevice.StorageDevice.Name;
                    // The test is a case-sensitive substring check, so "SD Card" and "XSD" both
                    // match, but "sd" does not.
                    if (deviceName.Contains("SD"))
                    {
                        tmpDevicePath = dataDevice.StorageDevice.DevicePath;
                        availableSpace = dataDevice.StorageDevice.AvailableSpace;
                        isSDCard = true;
                        break;
                    }
                    else
                    {
                        deviceName = "";
                    }
                }
             

            // Then see if we have any CF
            }
            finally
            {
                // The enumerator interface is not declared disposable, so it is disposed only if
                // the runtime object supports IDisposable, whether or not the loop threw.
                IDisposable disposable = tmpDevices as IDisposable;
                if (disposable != null) { disposable.Dispose(); }
            }
            // The CF pass runs only when the SD pass left deviceName empty, so an SD card always
            // wins over a CF card.
            if (deviceName == "")
            {
                tmpDevices = dataDevices.GetEnumerator();
                try
                {
                    while (tmpDevices.MoveNext())
                    {
                        dataDevice = tmpDevices.Current;
                        deviceName = dataDevice.StorageDevice.Name;
                        // Besides "CF", a device named like "Storage Card" is accepted in this
                        // pass; isSDCard then becomes false and Start formats "\Storage Card" on
                        // an NMT downgrade.
                        if (deviceName.Contains("CF") || deviceName.Contains(@"Storage Card"))
                        {
                            tmpDevicePath = dataDevice.StorageDevice.DevicePath;
                            availableSpace = dataDevice.StorageDevice.AvailableSpace;
                            isSDCard = false;
                            break;
                        }
                        else
                        {
                            deviceName = "";
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = tmpDevices as IDisposable;
                    if (disposable != null) { disposable.Dispose(); }
                }
            }

            // The path may be "" even though availableSpace is 0; callers test deviceName, not the
            // path, to detect that no card was found.
            return tmpDevicePath;

        }



        /// <summary>
        /// Same confirmation flow as Start, but for the two-slot layout. It picks the top card if
        /// it has at least 200,000,000 free bytes, else the bottom card, and ends in DownloadG4,
        /// which fetches a single Firmware.zip.
        /// </summary>
        public void StartG4()
        {
            ArrayList arrayList = new ArrayList();

            // Takes an unfiltered snapshot of every device; the slot names are matched below.
            CheckDevicesG4(model, arrayList);

            bool sdCard = false;
            string devicePath = "";
            long availableSpace = 0;
            bool sdCardBottom = false;
            string devicePathSdCardBottom = "";
            long availableSpaceSdCardBottom = 0;

            // If several devices match a slot, the last one enumerated overwrites the earlier
            // values for that slot.
            foreach (DeviceInfo di in arrayList)
            {
                // The top slot also accepts any name containing both "SD" and "NT"; the bottom
                // slot needs the exact name "SD Card bottom".
                if (di.deviceName == "SD Card top" || (di.deviceName.Contains("SD") && di.deviceName.Contains("NT")))
                {
                    sdCard = true;
                    devicePath = di.devicePath;
                    availableSpace = di.availableSpace;
                }
                if (di.deviceName == "SD Card bottom")
                {
                    sdCardBottom = true;
                    devicePathSdCardBottom = di.devicePath;
                    availableSpaceSdCardBottom = di.availableSpace;
                }
            }

            // We require at least 200MB free space available on storage media. 
            if ( ( !sdCard )  &&  ( !sdCardBottom ) )
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NeitherSDnorCF"), PopUpButtons.Ok, PopUpSeverity.Information);
                model.SystemParameters["UpgradeState"].Value = false;
                return; // No com interface or disk
            }
            // A missing top card leaves availableSpace at 0, so the bottom card is then tested.
            // With 150,000,000 bytes on top and 300,000,000 on the bottom, the bottom card is
            // chosen.
            if (availableSpace >= 200000000)
            {
                this.devicePath = devicePath;
            }
            else if (availableSpaceSdCardBottom >= 200000000)
            {
                // The local devicePath hides the field, which is why the chosen path is stored
                // through this.devicePath.
                this.devicePath = devicePathSdCardBottom;
            }
            else
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NotEnoughSpace"), PopUpButtons.Ok, PopUpSeverity.Information);
                model.SystemParameters["UpgradeState"].Value = false;
                return; // Not enough memory available.
            }

            // The concrete Model is needed for saving here and later for SetCurrentJob and Format.
            Model realModel = model as Model;
            realModel.ModelSaveTemplateIfNoCurrentProjectAndDirty();


            // First, get the path to where the actual upgrade files are located.
            redirectedUrl = GetXmlInfo(url, "pathredirect.xml", "URL", 2);
            // The version lookups below save their XML files under the card chosen above, because
            // GetXmlInfo builds its destination from this.devicePath.
            if (redirectedUrl == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            string newFirmwareVersion = GetXmlInfo(redirectedUrl, "package.bin", "Build", 2);
            if (newFirmwareVersion == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            string newFirmwareVersionForDisplay = GetXmlInfo(redirectedUrl, "package.bin", "VersionForDisplay", 2);
            if (newFirmwareVersionForDisplay == null)
            {
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }

            //Verify that is a beta build
            if (newFirmwareVersionForDisplay.Contains("Beta") == true)
            {
                newFirmwareVersionForDisplay = newFirmwareVersionForDisplay + "\nBuild: " + newFirmwareVersion;
            }

            // Do we need to upgrade, and do we want to downgrade?
            Version newVersion = new Version(newFirmwareVersion);
            // The current version comes from the file version attribute of the executing assembly,
            // as in Start.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)attributes[0];
            Version currentVersion = new Version(attribute.Version);
            if (newVersion == currentVersion)
            {
                ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NoNewerVersion"), PopUpButtons.Ok, PopUpSeverity.Information);
                model.SystemParameters["UpgradeMessage"].ValueString = "";
                model.SystemParameters["UpgradeState"].Value = false;
                return;
            }
            else if (newVersion < currentVersion)
            {
                // Passed to StartUpdate when FirmwareG4 completes.
                downgrade = true;

                if (this.model.TemplateModel.TemplateTypeName == "NMT")
                {
                    if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.DowngradeToVersion") + ": " + newFirmwareVersionForDisplay + " ?\n\n" +
                                        model.Localization.GetString("GUI.Upgrade.AcceptStorageCardFormat") + "\n\n" +
                                        model.Localization.GetString("GUI.Upgrade.CompatibleWarning") + "\n", PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                    {
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
                        return;
                    }

                    if (model.CurrentDevice.StorageDevice.Name != "main")
                    {
                        // The first four characters of the instrument type's string form are
                        // dropped for the job name, so a value "ABCD1234" would give
                        // "1234@{guid}:\\"; a string shorter than four characters would throw.
                        string dps = model.InstrumentType.ToString();
                        realModel.SetCurrentJob(dps.Substring(4, (dps.Length - 4) ) + "@" + model.CurrentUser.MainDevice.Guid.ToString("B") + ":\\");
                    }

                    // Unlike Start, the card formatted is the one chosen for the download,
                    // this.devicePath, rather than a fixed name.
                    if (model.CurrentDevice.StorageDevice.Name == "main")
                    {
                        if (!realModel.Format(this.devicePath))
                        {
                            model.SystemParameters["UpgradeMessage"].ValueString = "";
                            model.SystemParameters["UpgradeState"].Value = false;
                            return;
                        }
                    }
                    else
                    {
                        ((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.InvalidStorageMediaChoise"), PopUpButtons.Ok, PopUpSeverity.Error);
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
                        return;
                    }
                }
                else if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.DowngradeToVersion") + ": " + newFirmwareVersionForDisplay, PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                {
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }
            else
            {
                // Cleared explicitly so that a downgrade from an earlier run does not carry over.
                downgrade = false;
                if (this.model.TemplateModel.TemplateTypeName == "NMT")
                {
                    if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.UpgradeToVersion") + ": " + newFirmwareVersionForDisplay + " ?\n\n" + this.model.Localization.GetString("GUI.Upgrade.CompatibleWarning") + "\n", PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                    {
                        model.SystemParameters["UpgradeMessage"].ValueString = "";
                        model.SystemParameters["UpgradeState"].Value = false;
                        return;
                    }
                }
                else if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.UpgradeToVersion") + ": " + newFirmwareVersionForDisplay, PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Cancel)
                {
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }

            // A major-number change in either direction needs license acceptance, for example 5.2
            // to 6.0.
            if (currentVersion.Major != newVersion.Major)
            {
                if (((ITemplateModelSupport)model).QueryUser(model.Localization.GetString("GUI.Upgrade.NewLicense"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning) == PopUpAnswer.Cancel)
                {
                    model.SystemParameters["UpgradeMessage"].ValueString = "";
                    model.SystemParameters["UpgradeState"].Value = false;
                    return;
                }
            }



            // Returns once the Firmware.zip task is queued; Completed later starts the "G4"
            // update.
            DownloadG4();
        }



        //Need static function for testcode
        public static void CheckDevicesG4(IModel model, ArrayList deviceInfos)
        {
            // Static and side-effect free apart from filling deviceInfos, which the caller owns.
            // Name, path and free space are copied for every device without filtering.
            IPersistentDataDeviceCollection dataDevices = model.CurrentUser.Devices;
            IPersistentDataDevice dataDevice;

            // Enumerated manually so that the enumerator can be disposed in the finally block when
            // it implements IDisposable.
            IPersistentDataDeviceEnumerator tmpDevices = dataDevices.GetEnumerator();
            try
            {
                while (tmpDevices.MoveNext())
                {
                    dataDevice = tmpDevices.Current;

                    DeviceInfo deviceInfo = new DeviceInfo();
                    deviceInfo.deviceName = dataDevice.StorageDevice.Name;
                    deviceInfo.devicePath = dataDevice.StorageDevice.DevicePath;
                    deviceInfo.availableSpace = dataDevice.StorageDevice.AvailableSpace;
                    // Added as a boxed struct copy; later changes to deviceInfo would not reach
                    // the list.
                    deviceInfos.Add(deviceInfo);
                }
            }
            finally
            {
                IDisposable disposable = tmpDevices as IDisposable;
                if (disposable != null) { disposable.Dispose(); }
            }
        }



        /// <summary>
        /// Downloads url/fileName to devicePath\SWP\fileName with up to DownloadMaxRetry retries
        /// and blocks until Completed or Failed fires. It then reads a value from the first xmlTag
        /// element of the saved XML. Returns null if the download fails or is stopped, or if the
        /// tag is not "URL", "Build" or "VersionForDisplay".
        /// </summary>
        string GetXmlInfo(string url, string fileName, string xmlTag, int DownloadMaxRetry)
        {
            // The task label is the XML tag itself, which is how Progress shows "getting version"
            // for "URL" and "Build" lookups.
            HttpDownload.IHttpDownloadTask task = HttpDownload.HttpDownloadFactory.CreateHttpDownloadTask(url + "/" + fileName, xmlTag, this.devicePath + @"\" + swpFolder + @"\" + fileName, DownloadMaxRetry);

            // The engine is reused across calls, and this object plus all external listeners are
            // attached again before every Start.
            httpDownload.AddTask(task);
            httpDownload.AddListener(this);
            foreach (HttpDownload.IHttpDownloadListener listener in listeners)
            {
                httpDownload.AddListener(listener);
            }

            httpDownload.Start();

            // The flags are cleared only after Start; they are the sole link between this thread
            // and the callbacks.
            completedSuccess = false;
            completedFailed = false;
            // Polls every 100 ms with no timeout, so the call returns only after Completed, Failed
            // or Stop sets a flag.
            while (!completedFailed && !completedSuccess)
            {
                System.Threading.Thread.Sleep(100);
            }

            // Now, we can find the new BKAPPS
            if (!completedFailed && completedSuccess)
            {
                // FileMode.Open requires the file the engine just saved; it is read from the same
                // destination the task was given.
                using (FileStream fs = new FileStream(this.devicePath + @"\" + swpFolder + @"\" + fileName, FileMode.Open))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, the loaded document does not fetch external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.Load(fs);
                    if (xmlTag == "URL")
                    {
                        // For "URL" the text of the first element is returned verbatim;
                        // <URL>host/dir</URL> yields "host/dir". No scheme is added, so the file
                        // must hold a complete base address.
                        return doc.GetElementsByTagName(xmlTag)[0].ChildNodes[0].Value;
                    }
                    else if (xmlTag == "Build" || xmlTag == "VersionForDisplay")
                    {
                        // For version tags the value of the element's first attribute is returned,
                        // whatever that attribute is named.
                        return doc.GetElementsByTagName(xmlTag)[0].Attributes[0].Value;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                // Failed has already written the reason to "UpgradeMessage", so callers only need
                // to reset the state.
                return null;
            }

        }


        /// <summary>
        /// Queues the Start-path package. First one zip per non-English UI language into BasicEnv,
        /// then an image archive labelled "NK.bin", then bkapps.zip labelled "BKAPPS", which
        /// Completed treats as the end of the run. Progress maps NK.bin to 0–50 % and BKAPPS to
        /// 50–100 %.
        /// </summary>
        void Download()
        {
            //
            // Begin with downloading the languages
            PRIROLOR.Platform.Utility.IValueDomainListCollection valueList = model.SystemParameters["UILanguage"].ValueDomain.List;
            string fileName;
            for (int i = 0; i < valueList.Count; i++)
            {
                // A value "DE" becomes "de.zip"; the lower-casing gives server file names a single
                // case.
                fileName = valueList[i].Value + ".zip";
                fileName = fileName.ToLower();	//Not capital letters
                // Any name whose first two characters are "en" is skipped, so English variants are
                // never downloaded.
                if( fileName.Substring(0,2) != "en" )
                {
                    // No retry count is passed here, unlike in GetXmlInfo; the factory's default
                    // applies.
                    HttpDownload.IHttpDownloadTask task = HttpDownload.HttpDownloadFactory.CreateHttpDownloadTask(redirectedUrl + @"/languages/" + fileName, "Language", devicePath + @"\" + basicEnvFolder + @"\" + fileName);
                    httpDownload.AddTask(task);
                }
            }

            //
            // Then, download the firmware
            PRIROLOR.BasicEnv.Hardware.ISystemInfo obj = SystemInfoFactory.CreateSystemInfo();
            // The image name selects the archive: "BKPDACHINESE" gets nk_cn.zip, "BKPDAKOREAN"
            // gets nk_kr.zip, and any other name nk_jp.zip.
            string imageName = obj.ImageName;
            if( imageName == "BKPDACHINESE"  )
            {
                fileName = "nk_cn.zip";
            }
            else if( imageName == "BKPDAKOREAN" )
            {
                fileName = "nk_kr.zip";
            }
            else
            {
                fileName = "nk_jp.zip";
            }
            // The label "NK.bin" is what Progress uses to map this task onto the first half of the
            // bar.
            HttpDownload.IHttpDownloadTask task2 = HttpDownload.HttpDownloadFactory.CreateHttpDownloadTask(redirectedUrl + "/" + fileName, "NK.bin", devicePath + @"\" + swpFolder + @"\" + fileName);
            httpDownload.AddTask(task2);

            //BASIC ENV FIRM
            fileName = @"/bkapps.zip";
            // The fileName value already starts with "/" and is appended after another "/" for
            // both the URL and the local path.
            HttpDownload.IHttpDownloadTask task3 = HttpDownload.HttpDownloadFactory.CreateHttpDownloadTask(redirectedUrl + "/" + fileName, "BKAPPS", devicePath + @"\" + swpFolder + @"\" + fileName);
            httpDownload.AddTask(task3);

            //
            // Start downloading the files
            httpDownload.AddListener(this);
            // External listeners are attached again for the package downloads, after the version
            // lookups.
            foreach (HttpDownload.IHttpDownloadListener listener in listeners)
            {
                httpDownload.AddListener(listener);
            }
            // Starts the queued tasks and returns immediately.
            httpDownload.Start();
        }



        /// <summary>
        /// Queues the single Firmware.zip from the redirected address into the SWP folder of the
        /// chosen card. Its label, "FirmwareG4", makes Completed start a "G4" update and makes
        /// Progress use the full 0–100 % range.
        /// </summary>
        void DownloadG4()
        {
            HttpDownload.IHttpDownloadTask task31 = HttpDownload.HttpDownloadFactory.CreateHttpDownloadTask(redirectedUrl + "/" + firmwareFileName, "FirmwareG4", this.devicePath + @"\" + swpFolder + @"\" + firmwareFileName);
            httpDownload.AddTask(task31);

            //
            // Start downloading the files
            httpDownload.AddListener(this);
            // This object is attached again along with the external listeners, so Completed can
            // start the update.
            foreach (HttpDownload.IHttpDownloadListener listener in listeners)
            {
                httpDownload.AddListener(listener);
            }
            // Returns at once; completion arrives through Completed or Failed.
            httpDownload.Start();
        }

        #region IHttpDownloadListener interface
		/// <summary>
		/// Called per finished task. Every completion sets completedSuccess, which is how
		/// GetXmlInfo's wait ends, but only the final package labels move on to installation.
		/// </summary>
		[CLSCompliant(false)]
		public void Completed(HttpDownload.IHttpDownloadTask Task, double TransferRate, double TransferTime)
		{
			completedSuccess = true;
			// Language and NK.bin completions stop here; BKAPPS (Start path) and FirmwareG4
			// (StartG4 path) end the run.
			if( Task.Label == "BKAPPS" || Task.Label == "FirmwareG4")
			{
				model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.DownloadCompleted");
				model.SystemParameters["UpgradeState"].Value = false;
                // The label picks the firmware type passed to StartUpdate: "G3" for BKAPPS, "G4"
                // for FirmwareG4.
                string fwType = "";
                if( Task.Label == "BKAPPS" )
                {
                    fwType = "G3";
                }
                if (Task.Label == "FirmwareG4")
                {
                    fwType = "G4";
                }

                // Installs from the same card and SWP folder that the downloads wrote to, with the
                // downgrade flag decided during confirmation.
                if( !UpdateSoftware.StartUpdate( this.devicePath, swpFolder, this.model.InstrumentType, downgrade, false, fwType ) )
                {
                    // A false return replaces the "download completed" text set just above with
                    // the failure text.
                    model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.Failed");
                    model.SystemParameters["UpgradeState"].Value = false;
                }
			}
		}

		/// <summary>
		/// Maps the engine's error code to a localized message for "UpgradeMessage", ends the busy
		/// state and sets completedFailed, which also releases a GetXmlInfo waiting for a version
		/// file.
		/// </summary>
		[CLSCompliant(false)]
		public void Failed(HttpDownload.IHttpDownloadTask task, HttpDownload.HttpDownloadErrorCode errorCode)
		{
			string errorMessage;
			// Several codes share the generic program-error text, and any code not listed also
			// falls back to it.
			switch (errorCode)
			{
				case HttpDownload.HttpDownloadErrorCode.Success:                errorMessage = model.Localization.GetString("GUI.Upgrade.Success");                          break;
				case HttpDownload.HttpDownloadErrorCode.DownloadStopped:      errorMessage = model.Localization.GetString("GUI.Upgrade.DownloadStopped");                  break;
				case HttpDownload.HttpDownloadErrorCode.Http404NotFound:        errorMessage = model.Localization.GetString("GUI.Upgrade.Http404NotFound");                  break;
				case HttpDownload.HttpDownloadErrorCode.InvalidHttpResponse:    errorMessage = model.Localization.GetString("GUI.Upgrade.InvalidHttpResponse");              break;
				case HttpDownload.HttpDownloadErrorCode.IOError:                errorMessage = model.Localization.GetString("GUI.Upgrade.IOError");                          break;
				case HttpDownload.HttpDownloadErrorCode.SocketError:            errorMessage = model.Localization.GetString("GUI.Upgrade.SocketError");                      break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_ConnectionRefused:errorMessage = model.Localization.GetString("GUI.Upgrade.SocketError_ConnectionRefused");     break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_ConnectionTimedOut:errorMessage= model.Localization.GetString("GUI.Upgrade.SocketError_ConnectionTimedOut");     break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_HostNotFound:     errorMessage = model.Localization.GetString("GUI.Upgrade.SocketError_HostNotFound");         break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_NetworkIsDown:    errorMessage = model.Localization.GetString("GUI.Upgrade.SocketError_NetworkIsDown");        break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_NetworkUnreachable:errorMessage= model.Localization.GetString("GUI.Upgrade.SocketError_NetworkUnreachable");     break;
				case HttpDownload.HttpDownloadErrorCode.SocketError_NoRouteToHost:    errorMessage = model.Localization.GetString("GUI.Upgrade.SocketError_NoRouteToHost");        break;
				case HttpDownload.HttpDownloadErrorCode.UnexpectedHttpStatusCode:errorMessage= model.Localization.GetString("GUI.Upgrade.UnexpectedHttpStatusCode");         break;
				case HttpDownload.HttpDownloadErrorCode.Error:
				case HttpDownload.HttpDownloadErrorCode.InvalidUsage:
				case HttpDownload.HttpDownloadErrorCode.InvalidTask:           errorMessage = model.Localization.GetString("GUI.Upgrade.ProgramError");                     break;
				default:                                                        errorMessage = model.Localization.GetString("GUI.Upgrade.ProgramError");                     break;
			}
			// Written before completedFailed is set, so a caller woken by the flag already finds
			// the message in place.
			model.SystemParameters["UpgradeMessage"].ValueString = errorMessage;
            model.SystemParameters["UpgradeState"].Value = false;
			completedFailed = true;
			// A Success code still sets the failed flag and the state above, but it is not written
			// to the debug trace.
			if( errorCode != HttpDownload.HttpDownloadErrorCode.Success )
			{
				DebugPrint.Trace( errorMessage );
			}
		}

		/// <summary>
		/// Turns byte counts into a percentage for "UpgradeProgress" and sets "UpgradeMessage" from
		/// the task label. NK.bin uses the first half of the bar, BKAPPS the second half and every
		/// other task the whole bar.
		/// </summary>
		[CLSCompliant(false)]
		public void Progress(HttpDownload.IHttpDownloadTask Task, long Completed, long Total, int Retries, HttpDownload.HttpDownloadErrorCode ErrorCode)
		{
            double progress;
            if (Task.Label == "NK.bin")
            {
                // NK.bin covers 0–50: 30 of 60 bytes gives 0.5 × 50 = 25.
                progress = ((double)Completed / (double)Total) * 50.0;
            }
            else if (Task.Label == "BKAPPS")
            {
                // BKAPPS covers 50–100: 30 of 60 bytes gives 25 + 50 = 75.
                progress = ((double)Completed / (double)Total) * 50.0 + 50;
            }
            else
            {
                // Language, version-file and FirmwareG4 tasks each fill the whole bar; 30 of 60
                // bytes gives 50.
                progress = ((double)Completed / (double)Total) * 100.0;
            }

			// The cast truncates, so 74.9 is shown as 74.
			model.SystemParameters["UpgradeProgress"].ValueInt16 = (Int16)progress;

			// Only "URL" and "Build" lookups show the getting-version text; a "VersionForDisplay"
			// lookup falls to the default and clears the message.
			switch( Task.Label )
			{
				case "URL":
				case "Build":   model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.GettingVersion");   break;
				case "Language":model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.GettingLanguage"); break;
				case "NK.bin":  model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.GettingFirmware"); break;
				case "BKAPPS":  model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.GettingFirmware"); break;
                case "FirmwareG4": model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.GettingFirmware"); break;
                default:        model.SystemParameters["UpgradeMessage"].ValueString = ""; break;
			}
			// A stopped download overrides the label text with the stopped message.
			if( ErrorCode == HttpDownload.HttpDownloadErrorCode.DownloadStopped )
			{
				model.SystemParameters["UpgradeMessage"].ValueString = model.Localization.GetString("GUI.Upgrade.DownloadStopped");
			}
		}
        #endregion //IHttpDownloadListener interface


        #region IDisposable interface

		/// <summary>
		/// Destructor of the Upgrade class.
		/// </summary>
		~Upgrade()
		{
			// The finalizer passes false, and Dispose(bool) does nothing in that case, so only an
			// explicit Dispose releases httpDownload.
			Dispose(false);
		}
		
		/// <summary>
		/// Actual resource deallocation.
		/// </summary>
		public virtual void Dispose()
		{
			// Suppressed before disposing, so the finalizer never runs once Dispose has been
			// called.
			System.GC.SuppressFinalize(this);

			Dispose(true);
		}

		/// <summary>
		/// Disposes the download engine once. The cast requires the factory's object to implement
		/// IDisposable, and the flag is set only on the disposing path.
		/// </summary>
		public void Dispose(bool disposing)
		{

			if (!disposed)
			{
				if(disposing)
				{
                    ((IDisposable)httpDownload).Dispose();
					// A second Dispose call does nothing because of this flag.
					disposed = true;
				}
			}
		}

		#endregion

        /// <summary>
        /// Value snapshot of one storage device produced by CheckDevicesG4 and read by StartG4 to
        /// choose between the top and bottom card slots.
        /// </summary>
        struct DeviceInfo
        {
            public string deviceName;
            public long availableSpace;
            public string devicePath;
        }

    }
}
