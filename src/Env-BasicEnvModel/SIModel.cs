/*
 * Builds the SI variant of the basic environment model and moves its measurement data between
 * templates, projects and recordings. The public constructor wires parameter groups to the shared
 * setup parameters, builds the save and no-save collections, the total surface and a measurement
 * machine, then registers the commands that drive them. Loading from a template copies files into
 * a fresh temporary project and rebuilds the total surface inside a "ChangingSurfaceSurface"
 * bracket. Saving to a project stores the segment under the grid cursor, moves the temporary
 * project into the current job on first save, recalculates and writes the surfaces, then advances
 * to the next segment. Temporal variability is either written to a "Data1" recording or reloaded
 * from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class SIModel : BasicEnvModel
    {
        /// <summary>
        /// SI-specific setup groups; these and totalSurface are assigned only by the public
        /// constructor, and the internal one leaves them unset.
        /// </summary>
        protected SIParameterGroup siSetupParameterGroup;
        protected SINoSaveParameterGroup siSetupNoSaveParameterGroup;
        SITotalSurface totalSurface;

        /// <summary>
        /// Steps run in this order: all parameter groups connect to model.SetupParameters, the save
        /// and no-save collections are built against the output parameters, totalSurface is
        /// created, and then the measurement machine is created and initialized. Commands are
        /// registered last, so each one receives the already-initialized machine.
        /// </summary>
        public SIModel(ITemplateModelSupport model, bool measurementsSupported) :
            base(model, BasicEnvTemplateModel.SI, measurementsSupported)
        {
            ILocalizationManager localization = model.Localization;

            // The general setup group gets two bounding spans, one second and 31 days.
            setupParameterGroup = new SetupParameterGroup(localization, TimeSpan.FromSeconds(1d), TimeSpan.FromDays(31d));
            setupParameterGroup.ConnectTo(model.SetupParameters);

            slmParameterGroup = new SLMParameterGroup(localization, true);
            slmParameterGroup.ConnectTo(model.SetupParameters);

            cpbParameterGroup = new CPBParameterGroup(localization, true);
            cpbParameterGroup.ConnectTo(model.SetupParameters);

            // One input group per channel: Ch1 here and Ch2 below, built with the same flags.
            inputParameterGroup = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1, true);
            inputParameterGroup.ConnectTo(model.SetupParameters);

            inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2, true);
            inputParameterGroupCh2.ConnectTo(model.SetupParameters);

            outputParameterGroup = new OutputParameterGroup(localization, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);

            statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
            statisticsParameterGroup.ConnectTo(model.SetupParameters);

            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);

            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization);
            triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

            generatorSetupParameterGroup = new GeneratorSetupParameterGroup(model.Localization);
            generatorSetupParameterGroup.ConnectTo(model.SetupParameters);

            siSetupParameterGroup = new SIParameterGroup(localization);
            siSetupParameterGroup.ConnectTo(model.SetupParameters);

            siSetupNoSaveParameterGroup = new SINoSaveParameterGroup(localization);
            siSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);

            IParameterCollection output = model.OutputParameters;

            // SaveToProject later fills this collection by parameter name with per-segment values
            // before handing it to the current surface.
            saveParameters = new ParameterCollection();
            CreateSaveParameters(model, saveParameters, output);

            noSaveParameters = new ParameterCollection();
            CreateNoSaveParameters(model, noSaveParameters, output);

            // Created before the measurement machine; the template and project methods below rely
            // on it being non-null.
            totalSurface = new SITotalSurface(model);

            // Both machine types go into the same field, so everything below, including command
            // registration, is the same whichever one is chosen.
            if (measurementsSupported)
            {
                measurementMachine = new MeasurementMachineSI(model, this, output, measurementsSupported);
            }
            else
            {
                measurementMachine = new NoMeasurementMachineSI(model, this, output);
            }
            // One handler serves both channels; the Ch2 parameter name is "FullScaleLevel"
            // followed by the Ch2 channel name. It is subscribed before Initialize, so any change
            // made during initialization already reaches the handler.
            output["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            output["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            measurementMachine.Initialize();

            // Every command shares the single measurement machine. The ones that also get this
            // model act on its segments and surfaces.
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            model.Commands.Add(new EventCommand(model, measurementMachine));
            model.Commands.Add(new NextSegmentCommand(model, measurementMachine, this));
            model.Commands.Add(new PreviousSegmentCommand(model, measurementMachine, this));
            model.Commands.Add(new SetCurrentSegmentCommand(model, measurementMachine, this));
            model.Commands.Add(new SetRowsAndColumnsCommand(model, measurementMachine, this));
            model.Commands.Add(new SetPatternCommand(model, measurementMachine, this));
            model.Commands.Add(new ExcludeSegmentCommand(model, measurementMachine, this));
            model.Commands.Add(new ManipulateSegmentCommand(model, measurementMachine, this));

            //calibration commands
            model.Commands.Add(new InitializeCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new TerminateCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new InitializeCalibrationDetailsCommand(model, measurementMachine));
            model.Commands.Add(new TerminateCalibrationDetailsCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new SetCalibratorTypeCommand(model, measurementMachine));
            model.Commands.Add(new NextFrequencyCommand(model, measurementMachine));
            model.Commands.Add(new PreviousFrequencyCommand(model, measurementMachine));

            //phase calibration commands
            model.Commands.Add(new InitializePhaseCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new TerminatePhaseCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new StartPhaseCalibrationCommand(model, measurementMachine));
            model.Commands.Add(new StartPhaseVerifyCommand(model, measurementMachine));
            model.Commands.Add(new StopPhaseVerifyCommand(model, measurementMachine));
            model.Commands.Add(new StopPhaseCalibrationCommand(model, measurementMachine));

            //field check commands
            model.Commands.Add(new InitializeFieldCheckCommand(model, measurementMachine));
            model.Commands.Add(new TerminateFieldCheckCommand(model, measurementMachine));
            model.Commands.Add(new StartFieldCheckCommand(model, measurementMachine));
            model.Commands.Add(new StopFieldCheckCommand(model, measurementMachine));

            //compass commands
            model.Commands.Add(new CompassEnterCommand(model, measurementMachine));
            model.Commands.Add(new CompassExitCommand(model, measurementMachine));

            //general calibration commands
            model.Commands.Add(new CalibrationPageExitCommand(model, measurementMachine));
            model.Commands.Add(new NoiseGenerator(model, measurementMachine));
            model.Commands.Add(new QuerySetupParametersCommand(model, measurementMachine, this));
            model.Commands.Add(new QuerySegmentDataCommand(model, measurementMachine, this));

            //estimate commands
            model.Commands.Add(new ExcludeSurfaceCommand(model, measurementMachine, this));
            model.Commands.Add(new DoubleExistingCommand(model, measurementMachine, this));
        }

        /// <summary>
        /// Only runs the base constructor. No parameter group, total surface or measurement machine
        /// is assigned here.
        /// </summary>
        internal SIModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported) :
            base(model, templateModelType, measurementsSupported)
        { }

        /// <summary>
        /// template contains all template information and a storageFolder with the necessary information of the current run
        /// copies all parameters|annotations|input/output setup|output files to the template folder
        /// </summary>
        public override bool SaveToTemplate(IPersistentDataTemplate template)
        {
            // A missing template is treated as an error and throws, rather than returning false.
            if (template == null)
            {
                throw new InvalidOperationException("SIModel.SaveToTemplate - no template specified");
            }

            IStorageFolder templateFolder = template.StorageFolder;

            // The setup is written into the template folder before the surface data.
            SaveSetup(templateFolder, true);

            // An existing "Surfaces" node is deleted with the recursive flag, so the new copy does
            // not mix with files left from an earlier save.
            if (templateFolder.Nodes["Surfaces"] != null)
                templateFolder.Nodes["Surfaces"].Delete(true);
            IStorageFolder outputFolder = template.StorageFolder.CreateFolder("Surfaces");
            totalSurface.CopySurfaceInformation(outputFolder);

            return true;
        }

        /// <summary>
        /// template contains all template information and a storageFolder with the necessary information to start
        /// a new measurement
        /// </summary>
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            // Temporary projects are deleted first, and TemporaryProject is read afterwards, so
            // the copy below lands in the project the model now reports.
            model.DeleteTemporaryProjects();

            IPersistentDataProject temporaryProject = model.TemporaryProject;

            if (model.CurrentTemplate != null)
            {
                temporaryProject.TemplateName = model.CurrentTemplate.Name;
                temporaryProject.TemplatePath = model.CurrentTemplate.Path;
            }
            //copy all necessary information from the template folder to the temporary project folder
            foreach (IStorageNode node in template.StorageFolder.Nodes)
            {
                // Only files are copied: subfolders such as "Surfaces" are skipped, and
                // "IAnnotations.xml" is excluded by name.
                if (node.Type == StorageNodeType.File && node.Name != "IAnnotations.xml")
                {
                    node.CopyTo(temporaryProject.StorageFolder);
                }
            }

            if (measurementsSupported)
            {
                model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;
                if (totalSurface != null && totalSurface.CurrentSurface != null)
                    totalSurface.Clear(); //clear the surface (if there was already one)
            }

            // The base load runs between clearing the surface and rebuilding it, and its result is
            // what this method returns.
            bool loaded = base.LoadFromTemplate(template);

            if (measurementsSupported)
            {
                // Because the file loop copies no folders, "Surfaces" may be absent here; in that
                // case it is created empty before the segment files are converted.
                IStorageFolder file = temporaryProject.StorageFolder.GetFolder("Surfaces") ?? temporaryProject.StorageFolder.CreateFolder("Surfaces");
                SurfaceManager.ConvertSegmentFiles(file);
                // The total surface is built from the project path, then recalculated from the
                // inside out: segment values, then the current surface, then all surfaces.
                MeasurementMachine.CreateTotalSurface(MeasurementMachine.GetPath(temporaryProject, true, false));
                totalSurface.CurrentSurface.RecalculateSegmentValues();
                totalSurface.CurrentSurface.RecalculateSurfaceValues();
                totalSurface.RecalculateAllSurfaces();
            }
            // Runs whether or not measurements are supported and uses the surface count as it
            // stands after loading.
            UpdateNumberOfSurfacesDomain(totalSurface.NumberOfSurfaces);
            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = false;
            return loaded;
        }

        /// <summary>
        /// create a job under the template
        /// move the project folder from temporary project to new project
        /// remove temporary project
        /// </summary>
        public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
        {
            // moveAnnotations stays false unless this call moves the temporary project into the
            // job.
            moveAnnotations = false;
            bool overWrite = false;
            int gridCursor = model.SetupParameters["GridCursor"].ValueInt32;
            string Message;
            if (!(MeasurementMachine.CantStore) && totalSurface.CurrentSurface.SegmentInfo(gridCursor) != null && totalSurface.CurrentSurface.SegmentInfo(gridCursor).HasData)
            {
                Message = model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                switch (model.QueryUser(Message, PopUpButtons.OkAndCancel, PopUpSeverity.Information))
                {
                    case PopUpAnswer.Ok:
                        overWrite = true;
                        break;
                    case PopUpAnswer.Cancel:
                        MeasurementMachine.DataNotStored();
                        return false;
                }
            }
            // When no computed values can be stored and a project already exists, the setup,
            // surfaces, surface info and total sound power are still saved and the project is
            // marked clean, so the call returns true with no segment data. Without a project it
            // returns false, and it gives GUI feedback only when not shutting down.
            if (MeasurementMachine.CantStore)
            {   //we cant store because no computed values are available
                if (model.CurrentProject != null)
                {
                    Message = model.Localization.GetString("GUI.Warning.ProjectSetupSaved");
                    model.ShowMessage(Message, PopUpSeverity.Information);
                    SaveSetup(model.CurrentProject.StorageFolder, false);
                    totalSurface.Save();
                    totalSurface.CurrentSurface.SaveSurfaceInfo(); //save order, rows and columns
                    SaveTotalSoundPower();
                    model.SaveModelToProject();
                    model.SystemParameters["ProjectDirty"].SetValue(false);
                    return true;
                }
                if (!shutdown)
                {
                    MeasurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                }

                return false;
            }
            //true: we want to store again after the run
            MeasurementMachine.MeasPause();

            string projectName = model.SystemParameters["ProjectName"].ValueString;
            IPersistentDataJob job = model.CurrentJob;
            // From here on a current job and template are required; either one missing throws.
            if (job == null)
            {
                throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current job");
            }

            IPersistentDataTemplate template = model.CurrentTemplate;
            if (template == null)
            {
                throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current template");
            }

            IPersistentDataProject project = model.CurrentProject;
            IStorageFolder surface;
            // First save of this run. The temporary project is moved into the job under
            // "ProjectName" and fetched back from the job, the temporary projects are deleted,
            // "Surfaces" is created if absent, and the moved project becomes current.
            // moveAnnotations tells the caller the annotations must follow.
            if (project == null)
            {
                //move project
                IPersistentDataProject temporaryProject = model.TemporaryProject;
                temporaryProject.MoveTo(job, projectName); //this changes temporaryLeqProject.StorageFolder

                project = job.GetProject(projectName);

                model.DeleteTemporaryProjects(); //temporaryLeqProject fails

                surface = project.StorageFolder.GetFolder("Surfaces");
                if (surface == null)
                {
                    project.StorageFolder.CreateFolder("Surfaces");
                }

                model.CurrentProject = project;
                moveAnnotations = true;
            }
            // The folder is fetched again in both cases, because the folder created in the branch
            // above is not kept.
            surface = project.StorageFolder.GetFolder("Surfaces");
            // The device path, then the folder's full path, then a trailing backslash. For
            // example, a device path "X" and a full path "\A\Surfaces" give "X\A\Surfaces\".
            string path = surface.Device.DevicePath + surface.FullPath + "\\";
            totalSurface.CurrentPath = path;
            // The machine stores before the segment values below are copied into saveParameters.
            measurementMachine.Store();
            SaveSetup(project.StorageFolder, false);
            // Snapshot of the ambient conditions, per-channel range and windscreen settings, and
            // the spacer, saved with the segment.
            saveParameters["SegmentAmbientTemperature"].ValueDouble = model.SystemParameters["AmbientTemperature"].ValueDouble;
            saveParameters["SegmentAmbientPressure"].ValueInt32 = model.SystemParameters["AmbientPressure"].ValueInt32;
            saveParameters["SegmentRangeSettingCh1"].Value = model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Value;
            saveParameters["SegmentRangeSettingCh2"].Value = model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Value;
            saveParameters["SegmentWindscreenCorrectionCh1"].Value = model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch1)].Value;
            saveParameters["SegmentWindscreenCorrectionCh2"].Value = model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value;
            saveParameters["SegmentSpacer"].Value = model.SetupParameters["Spacer"].Value;
            // Transducer fields for a channel are written only when that channel has a current
            // transducer; otherwise this method leaves those entries as they were.
            IPersistentDataTransducer transducer = model.GetCurrentTransducer(TChannels.Ch1);
            if (transducer != null)
            {
                saveParameters["SegmentTransducerPreampSerialNo"].ValueString = model.SystemParameters["TransducerPreampSerialNo"].ValueString;
                saveParameters["SegmentTransducerSensitivityUnit"].Value = transducer.SensitivityUnit;
                saveParameters["SegmentTransducer1Used"].ValueString = transducer.FriendlyName;
                // One parameter holds a zoned time, written through three typed setters: the date
                // and time, the time-zone index and the daylight-saving flag.
                saveParameters["SegmentTransducer1PressureCalibrationTime"].ValueDateTime = transducer.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.DateTime;
                saveParameters["SegmentTransducer1PressureCalibrationTime"].ValueInt32 = transducer.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.TimeZone.Index;
                saveParameters["SegmentTransducer1PressureCalibrationTime"].ValueBoolean = transducer.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.UseDaylightSaving;

                saveParameters["SegmentTransducer1PhaseCalibrationTime"].ValueDateTime = transducer.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.DateTime;
                saveParameters["SegmentTransducer1PhaseCalibrationTime"].ValueInt32 = transducer.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.TimeZone.Index;
                saveParameters["SegmentTransducer1PhaseCalibrationTime"].ValueBoolean = transducer.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.UseDaylightSaving;

                saveParameters["SegmentTransducer1CalibrationSensitivity"].ValueDouble = transducer.CalibrationHistory.CurrentCalibration.Sensitivity;

                //calibration type
                saveParameters["SegmentCalibrationTypeCh1"].Value = model.SystemParameters["CalibrationType" + Model.ChannelName(TChannels.Ch1)].Value;
            }
            // Same pattern as Ch1 for the second transducer, except that no preamp serial number
            // or sensitivity unit is copied.
            IPersistentDataTransducer transducer2 = model.GetCurrentTransducer(TChannels.Ch2);
            if (transducer2 != null)
            {
                saveParameters["SegmentTransducer2Used"].ValueString = transducer2.FriendlyName;
                saveParameters["SegmentTransducer2PressureCalibrationTime"].ValueDateTime = transducer2.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.DateTime;
                saveParameters["SegmentTransducer2PressureCalibrationTime"].ValueInt32 = transducer2.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.TimeZone.Index;
                saveParameters["SegmentTransducer2PressureCalibrationTime"].ValueBoolean = transducer2.CalibrationHistory.CurrentCalibration.CalibrationTimeZone.UseDaylightSaving;

                saveParameters["SegmentTransducer2PhaseCalibrationTime"].ValueDateTime = transducer2.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.DateTime;
                saveParameters["SegmentTransducer2PhaseCalibrationTime"].ValueInt32 = transducer2.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.TimeZone.Index;
                saveParameters["SegmentTransducer2PhaseCalibrationTime"].ValueBoolean = transducer2.CalibrationHistory.CurrentCalibration.PhaseCalibrationTimeZone.UseDaylightSaving;

                saveParameters["SegmentTransducer2CalibrationSensitivity"].ValueDouble = transducer2.CalibrationHistory.CurrentCalibration.Sensitivity;

                //calibration type
                saveParameters["SegmentCalibrationTypeCh2"].Value = model.SystemParameters["CalibrationType" + Model.ChannelName(TChannels.Ch2)].Value;
            }
            // Only for ISO9614_1 and ISO9614_2 does the saved elapsed time accumulate the scan
            // time. Fractional seconds are dropped and the count passes through a 16-bit cast.
            // Example: 100.4 s stored plus 50.9 s scanned gives 151.3 s, which is saved as 151 s.
            if ((SIStandard)model.SetupParameters["Standard"].Value == SIStandard.ISO9614_1 || (SIStandard)model.SetupParameters["Standard"].Value == SIStandard.ISO9614_2)
            {
                saveParameters["ElapsedTime"].ValueTimeSpan = new System.TimeSpan(0, 0, (int)(short)((saveParameters["ElapsedTime"].ValueTimeSpan + model.OutputParameters["ElapsedTimeScan1"].ValueTimeSpan).TotalSeconds));
            }
            //if we are overwriting, do not add a new segment
            if (overWrite)
            {
                totalSurface.CurrentSurface.ModifyData(gridCursor, saveParameters);
            }
            else
            {
                totalSurface.CurrentSurface.WriteData(gridCursor, saveParameters);
            }

            //outputGroup values have to be copied in estimated surface if there is a CPB Model
            totalSurface.CurrentSurface.RecalculateSurfaceValues();
            // Sound power is saved only after the current surface and all surfaces are
            // recalculated, so the recording takes the output values as they stand then.
            totalSurface.RecalculateAllSurfaces();
            SaveTotalSoundPower();

            // The total surface is saved first, then the current surface's order, rows and
            // columns.
            totalSurface.Save();
            totalSurface.CurrentSurface.SaveSurfaceInfo(); //save order, rows and columns

            //save GPS information, after a job has been actually saved
            SaveGpsAnnotation(model.CurrentProject);

            // The project is marked clean and the machine is told the data is stored, and only
            // then does the cursor move to the next segment.
            model.SaveModelToProject();
            model.SystemParameters["ProjectDirty"].SetValue(false);
            measurementMachine.DataStored();
            //when a single data is completed, go to the next segment position
            GoToNextSegment();
            return true;
        }

        /// <summary>
        /// save total sound power recording file include Lfeq, LAeq, LCBP each segment/ each measurement in SI measurement step=1.
        /// </summary>
        private void SaveTotalSoundPower()
        {
            // Reuses the project's "Data" recording or creates it. This needs a current project,
            // which both callers have by this point.
            IStorageRecording dataRecording = model.CurrentProject.StorageFolder.GetRecording("Data");
            if (dataRecording == null)
                dataRecording = model.CurrentProject.StorageFolder.CreateRecording("Data");
            // The three all-segment sound-power outputs are written together as one record, and
            // the recording is disposed right after.
            IParameterCollection postProcParams = new ParameterCollection();
            postProcParams.Add(model.OutputParameters["SoundPowerAllLZeq"]);
            postProcParams.Add(model.OutputParameters["SoundPowerAllLAeq"]);
            postProcParams.Add(model.OutputParameters["SoundPowerAllCPBLAeq"]);
            using (ParameterRecording recording = new ParameterRecording(model, false, dataRecording, postProcParams, ""))
                recording.Write(null);
        }

        /// <summary>
        /// save temporal variability to the project folder
        /// </summary>
        public void SaveTemporalVariability()
        {
            // Falls back to the temporary project when nothing has been saved yet.
            IPersistentDataProject project = model.CurrentProject;
            if (project == null)
                project = model.TemporaryProject;
            IStorageRecording temporalRecording = project.StorageFolder.GetRecording("Data1");
            bool add = false;
            // A new "Data1" recording is always written. An existing one is overwritten only on
            // Ok; Cancel, or any other answer, reloads it instead.
            if (temporalRecording == null)
            {
                temporalRecording = project.StorageFolder.CreateRecording("Data1");
                add = true;
            }
            else
            {
                string Message = model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                PopUpAnswer result = model.QueryUser(Message, PopUpButtons.OkAndCancel, PopUpSeverity.Information);
                switch (result)
                {
                    case PopUpAnswer.Ok:
                        add = true;
                        break;
                    case PopUpAnswer.Cancel:
                        add = false;
                        break;
                }
            }
            if (add)
            {
                // Writing needs a current job and template, even if the data goes to the temporary
                // project.
                if (model.CurrentJob == null)
                {
                    throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current job");
                }

                if (model.CurrentTemplate == null)
                {
                    throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current template");
                }

                // No current project yet, so the temporary project is moved into the job the same
                // way as in SaveToProject, and the total surface and setup are saved into it.
                if (model.CurrentProject == null)
                {
                    //move project
                    IPersistentDataProject temporaryProject = model.TemporaryProject;
                    string projectName = model.SystemParameters["ProjectName"].ValueString;
                    temporaryProject.MoveTo(model.CurrentJob, projectName); //this changes temporaryLeqProject.StorageFolder
                    project = model.CurrentJob.GetProject(projectName);

                    model.DeleteTemporaryProjects(); //temporaryLeqProject fails

                    IStorageFolder surface = project.StorageFolder.GetFolder("Surfaces");
                    if (surface == null)
                    {
                        project.StorageFolder.CreateFolder("Surfaces");
                    }

                    model.CurrentProject = project; //this copies templateStorageFolder contents to storageFolder
                    surface = project.StorageFolder.GetFolder("Surfaces");
                    // The same device-path-plus-folder-path layout as in SaveToProject, pointing
                    // the total surface at the moved project before saving it.
                    string path = surface.Device.DevicePath + surface.FullPath + "\\";
                    totalSurface.CurrentPath = path;
                    totalSurface.Save();
                    SaveSetup(model.CurrentProject.StorageFolder, false);
                    // "Data1" is fetched again from the moved project's folder, and created if
                    // absent there, before it is written.
                    temporalRecording = project.StorageFolder.GetRecording("Data1");
                    if (temporalRecording == null)
                        temporalRecording = project.StorageFolder.CreateRecording("Data1");
                }

                // The recording holds the single temporal-variability CPB output.
                IParameterCollection postProcParams = new ParameterCollection();
                postProcParams.Add(model.OutputParameters["TemporalVariabilityCPB"]);

                using (ParameterRecording recording = new ParameterRecording(model, false, temporalRecording, postProcParams, ""))
                    recording.Write(null);

                // The project is marked clean only after a write; the reload branch leaves the
                // dirty flag alone.
                model.SaveModelToProject();
                model.SystemParameters["ProjectDirty"].SetValue(false);
            }
            else
            {
                // On Cancel the existing recording is loaded from the same project that was
                // searched.
                LoadTemporalVariability(project);
            }
            // Runs after either branch, so post-processing sees whichever data was just written or
            // loaded.
            SIPostProcessing.UpdateTemporalVariability(model);
        }
    }
}
