/*
 * Part of SIModel that describes the SI setup dialog, reports the frontend and required licenses,
 * loads setups and transducers from stored setup files, and exports a stored project into fresh
 * parameter collections. Each loader follows the same pattern: open the setup file for reading,
 * register parameter groups on the open file, read the file into those groups, then close the file
 * in a finally block. The instance LoadSetup reads into the model's live groups and brackets the
 * read with measurementMachine calls and the LoadingSetup flag. The static overloads build their
 * own groups and connect them to caller-supplied collections. Export combines the static loader,
 * LoadNoSaveSetup and a ParameterRecording read.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Collections;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.BasicEnv.Hardware;

    public partial class SIModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        #region Setup dialogs

        /// <summary>
        /// Returns the node names that define system set-up dialog
        /// </summary>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            // Every call returns the same XML view definition: eight nodes, each pairing a
            // localization key with the name of the parameter group shown under it, followed by a
            // help key.
            return
            @"<View>
                <LocalName>GUI.FrequencyAnalyzer.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SI.Standard</LocalName>
                    <ParameterGroup>_INTERNAL_ Standard Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>
                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SI.Surface</LocalName>
                    <ParameterGroup>_INTERNAL_ Surface Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SI.HeadphoneSignal</LocalName>
                    <ParameterGroup>_INTERNAL_ Headphone signal Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.Generator</LocalName>
                    <ParameterGroup>_INTERNAL_ Generator Full</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.SISetupView</LocalHelp>
            </View>";
        }

        #endregion

        #region Backend Frontend parameters

        /// <summary>
        /// Gets the name of the frontend program to load
        /// </summary>
        public override string UsingFrontend { get { return "FrontendSI"; } }

        /// <summary>
        /// Returns a list of the required license ID's for the Basic.
        /// </summary>
        public static string[] DefaultRequiredLicense (InstrumentTypes instrumentType)
        {
            // A new array is built on each call, so a caller that changes the returned array does
            // not affect later calls.
            return(new string[] { "BZ7233", "BZ7222" });
        }
        /// <summary>
        /// Returns a list of the required license ID's for the Basic.
        /// </summary>
        public override string[] RequiredLicense
        {
            // Casts the model to IModel to get the instrument type and forwards to the static
            // method, so the instance and static forms return the same list.
            get { return(DefaultRequiredLicense((this.model as IModel).InstrumentType)); }
        }

        #endregion

        /// <summary>
        /// Reads transducer from file
        /// </summary>
        /// <param name="setupFile"></param>
        protected override void LoadTransducerSetup(IStorageSetup setupFile)
        {
            // Checked before anything else runs, so a null argument leaves the temporary
            // transducers untouched.
            if (setupFile == null)
            {
                throw(new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified"));
            }

            IStorageOpenSetup openSetupFile = null;
            // Set only after Open returns, so the finally block below closes only a file that was
            // actually opened.
            bool fileOpen = false;

            try
            {
                // Opened read-only; the result is cast with 'as', so a handle of another type
                // becomes null rather than throwing here.
                openSetupFile = setupFile.Open(System.IO.FileAccess.Read) as IStorageOpenSetup;
                fileOpen = true;
            }
            catch(Exception ex)
            {
                // The open failure is traced and rethrown wrapped with the file path, keeping the
                // original exception as the inner exception.
                string msg = String.Format("Could not open setup file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                throw(new InvalidOperationException(msg, ex));
            }

            // These are local groups rather than the model's own groups, so reading them fills
            // only these objects and does not overwrite the current setup.
            TransducerParameterGroup transducerParameterGroup = null;
            TransducerParameterGroup transducerParameterGroupCh2 = null;
            InputParameterGroup inputParameterGroup = null;
            InputParameterGroup inputParameterGroupCh2 = null;

            // Runs before the file is read, so it has already happened even if the read or
            // transducer creation below fails.
            ReplaceTemporaryTransducers();

            transducerParameterGroup = new TransducerParameterGroup(this.model.Localization, false, this.model.InstrumentType, TChannels.Ch1);
            transducerParameterGroupCh2 = new TransducerParameterGroup(this.model.Localization, false, this.model.InstrumentType, TChannels.Ch2);
            inputParameterGroup = new InputParameterGroup(this.model.Localization, false, this.model.InstrumentType, TChannels.Ch1, true);
            inputParameterGroupCh2 = new InputParameterGroup(this.model.Localization, false, this.model.InstrumentType, TChannels.Ch2, true);
            // Only these four groups are registered, and the read below fills only registered
            // groups, so just the transducer and input data of both channels is read from the
            // file.
            openSetupFile.AddGroup(transducerParameterGroup);
            openSetupFile.AddGroup(transducerParameterGroupCh2);
            openSetupFile.AddGroup(inputParameterGroup);
            openSetupFile.AddGroup(inputParameterGroupCh2);

            try
            {
                openSetupFile.ReadFromStorageSetupReadOnlyAddedGroups();
                
                // The Ch1 input group's ChannelUsed value decides which channels get a temporary
                // transducer. For example, BothChannels creates two, Ch1 first and then Ch2. Any
                // value not listed creates none and raises no error.
                switch((ChannelUsed)inputParameterGroup.Parameters["ChannelUsed"].Value)
                {
                    case ChannelUsed.Channel1:
                        this.model.CreateTemporaryTransducer(transducerParameterGroup, 
                            (Application.InputEnum)inputParameterGroup.Parameters["Input"].Value, 
                            inputParameterGroup.Parameters["Sensitivity"].ValueSingle);
                        break;

                    case ChannelUsed.Channel2:
                        // Ch2 parameters use the base name plus the suffix from
                        // ChannelName(TChannels.Ch2), whereas the Ch1 lookups above use the bare
                        // names.
                        this.model.CreateTemporaryTransducer(transducerParameterGroupCh2, 
                            (Application.InputEnum)inputParameterGroupCh2.Parameters["Input" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value, 
                            inputParameterGroupCh2.Parameters["Sensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].ValueSingle);
                        break;

                    case ChannelUsed.BothChannels:
                        this.model.CreateTemporaryTransducer(transducerParameterGroup, 
                            (Application.InputEnum)inputParameterGroup.Parameters["Input"].Value, 
                            inputParameterGroup.Parameters["Sensitivity"].ValueSingle);
                        this.model.CreateTemporaryTransducer(transducerParameterGroupCh2, 
                            (Application.InputEnum)inputParameterGroupCh2.Parameters["Input" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].Value, 
                            inputParameterGroupCh2.Parameters["Sensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)].ValueSingle);
                        break;
                }
            }
            catch(Exception ex)
            {
                // Any failure while reading or creating transducers is wrapped with the file path.
                // This includes a missing parameter key or a failed enum cast.
                string msg = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                throw(new InvalidOperationException(msg, ex));
            }
            finally
            {
                // Closes the file whether the read succeeded or threw.
                if (fileOpen) { openSetupFile.Close(); }
            }
        }

        /// <summary>
        /// Reads setup and transducer from file
        /// </summary>
        /// <param name="setupFile"></param>
        /// <param name="suspend"></param>
        /// <param name="loadTransducer"></param>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            // Checked before the measurement machine is stopped, so a null argument leaves
            // measurement running.
            if (setupFile == null)
            {
                throw(new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified"));
            }

            // Prepare for an Initialization
            measurementMachine.DisconnectWindScreenParameters();
            // The machine is stopped and reinitialized before reading. Wind-screen parameters were
            // disconnected just above and are reconnected on both exit paths: the open-failure
            // catch and the finally block.
            measurementMachine.Stop();
            measurementMachine.ReInitialize(suspend);

            // Stays true for the whole read. It is cleared in the open-failure catch and in the
            // finally block, so no exit path leaves it set.
            this.LoadingSetup = true;

            IStorageOpenSetup openSetupFile = null;
            bool fileOpen = false;

            try
            {
                openSetupFile = setupFile.Open(System.IO.FileAccess.Read) as IStorageOpenSetup;
                fileOpen = true;
            }
            catch(Exception ex)
            {
                string msg = String.Format("Could not open setup file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                // Undone here because an open failure throws before reaching the try/finally that
                // normally restores these.
                measurementMachine.ConnectWindScreenParameters();
                this.LoadingSetup = false;

                throw(new InvalidOperationException(msg, ex));
            }

            // The model's own live groups are registered, so the read writes straight into the
            // current setup.
            openSetupFile.AddGroup(this.setupParameterGroup);
            openSetupFile.AddGroup(this.slmParameterGroup);
            openSetupFile.AddGroup(this.cpbParameterGroup);
            openSetupFile.AddGroup(this.inputParameterGroup);
            openSetupFile.AddGroup(this.inputParameterGroupCh2);
            openSetupFile.AddGroup(this.outputParameterGroup);
            openSetupFile.AddGroup(this.generatorSetupParameterGroup);
            openSetupFile.AddGroup(this.siSetupParameterGroup);

            // Transducer groups are registered only on request. Otherwise the file's transducer
            // data is not read and the current transducers stay as they are.
            if (loadTransducer == true)
            {
                openSetupFile.AddGroup(this.model.TransducerParameterGroup);
                openSetupFile.AddGroup(this.model.TransducerParameterGroupCh2);
            }

            try
            {
                // Unlike LoadTransducerSetup, this uses ReadFromStorageSetup rather than
                // ReadFromStorageSetupReadOnlyAddedGroups.
                openSetupFile.ReadFromStorageSetup();
            }
            catch(Exception ex)
            {
                string msg = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                throw(new InvalidOperationException(msg, ex));
            }
            finally
            {
                // All of this cleanup also runs when the read fails. The flag is cleared and the
                // file closed, sensitivity units are adjusted for both channels, wind-screen
                // parameters are reconnected, and full scale is recomputed for Ch1 and Ch2.
                this.LoadingSetup = false;

                if (fileOpen) { openSetupFile.Close(); }

                // Ch1 uses the bare parameter names and Ch2 the ChannelName-suffixed ones. The
                // physical unit is shared by both calls.
                AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"],
                                           this.model.SystemParameters["TransducerNominalSensitivity"],
                                           this.model.SystemParameters["CalibrationSensitivity"]);

                AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"], 
                                           this.model.SystemParameters["TransducerNominalSensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)],
                                           this.model.SystemParameters["CalibrationSensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)]);

                // Reconnected only after both sensitivity adjustments, and full scale is updated
                // last for each channel.
                measurementMachine.ConnectWindScreenParameters();
                measurementMachine.UpdateFullScale(TChannels.Ch1);
                measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }

        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // Supplies the model's localization manager and instrument type to the static loader,
            // so the values land in the given collections instead of the live groups.
            ILocalizationManager lm = this.model.Localization;
            LoadSetup(lm, this.model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // The list of groups filled by the read is not passed back to the caller of this
            // overload.
            ArrayList groups;
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out groups);
        }

        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            // Checked before the file is opened.
            if (setupFile == null)
            {
                throw(new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified"));
            }

            IStorageOpenSetup openSetupFile = null;
            bool fileOpen = false;

            try
            {
                openSetupFile = setupFile.Open(System.IO.FileAccess.Read) as IStorageOpenSetup;
                fileOpen = true;
            }
            catch(Exception ex)
            {
                string msg = String.Format("Could not open setup file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                throw(new InvalidOperationException(msg, ex));
            }

            // Each group is created fresh and connected to one of the caller's collections before
            // being registered. System and transducer groups use systemParameters; all others use
            // setupParameters.
            SystemSaveParameterGroup systemParameterGroup = new SystemSaveParameterGroup(lm, false);
            systemParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(systemParameterGroup);

            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(setupParameterGroup);

            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1, true);
            inputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroup);

            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2, true);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroupCh2);

            CPBParameterGroup cpbParameterGroup = new CPBParameterGroup(lm, false);
            cpbParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(cpbParameterGroup);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(outputParameterGroup);

            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroup);

            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroupCh2);

            SIParameterGroup siSetupParameterGroup = new SIParameterGroup(lm);
            siSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(siSetupParameterGroup);

            // Assigned before the read, so the out parameter refers to the groups registered
            // above.
            parameterGroups = openSetupFile.Groups;

            try
            {
                // Fills the connected groups, and through them the caller's collections.
                openSetupFile.ReadFromStorageSetup();
            }
            catch(Exception ex)
            {
                string msg = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);

                DebugPrint.Trace(msg);

                throw(new InvalidOperationException(msg, ex));
            }
            finally
            {
                // Closes the file and adjusts the sensitivity units even when the read throws.
                // PhysicalUnit is taken from setupParameters here, not from the system collection.
                if (fileOpen) { openSetupFile.Close(); }

                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], 
                                           systemParameters["TransducerNominalSensitivity"],
                                           systemParameters["CalibrationSensitivity"]);

                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], 
                                           systemParameters["TransducerNominalSensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)],
                                           systemParameters["CalibrationSensitivity" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)]);
            }

            // Reached only after a successful read; a read failure propagates past these calls.
            systemParameterGroup.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            siSetupParameterGroup.RemoveAutoLocalization();
        }

        public static void LoadNoSaveSetup(IModel model, string path, IParameterCollection setupParameters, SITotalSurface totalSurface)
        {
            // The group is connected to setupParameters; nothing else in this method uses it.
            SINoSaveParameterGroup noSaveParameterGroup = new SINoSaveParameterGroup(model.Localization);
            noSaveParameterGroup.ConnectTo(setupParameters);
            // Set first because the surface type and surface count read from totalSurface below
            // come after it.
            totalSurface.CurrentPath = path;
            // The surface number comes from the model's live setup, not from setupParameters, so
            // the model selects which surface file is read from the given folder.
            int surfaceNumber = model.SetupParameters["SurfaceNumber"].ValueInt32;
            SurfaceInfo surface = new SurfaceInfo();
            surface.SetFullPath(path, surfaceNumber);
            surface.ReadXML();
            setupParameters["TotalSurfaceType"].Value = totalSurface.Type;
            setupParameters["NumberOfSurfaces"].Value = totalSurface.NumberOfSurfaces;
            // Takes the first element of the SurfaceNames value domain as an explicit list. A
            // different element type throws InvalidCastException.
            IValueDomainExplicitList valDom = (IValueDomainExplicitList)setupParameters["SurfaceNames"].ValueDomain.Elements[0];
            // The list is replaced with a single entry, and SurfaceNames is then set to that same
            // base name, so the value always matches the only listed choice.
            valDom.ListValues = new object [1] { ANSISurfaceManager.GetBaseName(surface.SurfaceName) };
            setupParameters["SurfaceNames"].ValueString = ANSISurfaceManager.GetBaseName(surface.SurfaceName);
            setupParameters["SurfaceName"].ValueString = ANSISurfaceManager.GetBaseName(surface.SurfaceName);
            // Rows and Columns are narrowed to short to match the Int16 parameters.
            setupParameters["Rows"].ValueInt16 = (short) surface.Rows;
            setupParameters["Columns"].ValueInt16 = (short) surface.Columns;
            setupParameters["SurfaceHeight"].ValueSingle = surface.SurfaceHeight;
            setupParameters["SurfaceWidth"].ValueSingle = surface.SurfaceWidth;
            setupParameters["SegmentHeight"].ValueSingle = surface.SegmentHeight;
            setupParameters["SegmentWidth"].ValueSingle = surface.SegmentWidth;
            // The same surface values are also written into the model's live setup, so calling
            // this (as Export does) changes the model's current surface parameters.
            model.SetupParameters["SurfaceName"].ValueString = ANSISurfaceManager.GetBaseName(surface.SurfaceName);
            model.SetupParameters["Rows"].ValueInt16 = (short) surface.Rows;
            model.SetupParameters["Columns"].ValueInt16 = (short) surface.Columns;
            model.SetupParameters["SurfaceHeight"].ValueSingle = surface.SurfaceHeight;
            model.SetupParameters["SurfaceWidth"].ValueSingle = surface.SurfaceWidth;
            model.SetupParameters["SegmentHeight"].ValueSingle = surface.SegmentHeight;
            model.SetupParameters["SegmentWidth"].ValueSingle = surface.SegmentWidth;
        }


        #region IBasicEnvTemplateType implementation

        /// <summary>
        /// Type full name, ", " and assembly full name, giving an assembly-qualified type name.
        /// </summary>
        internal static string TemplateModelTemplateType			{ get { Type type = typeof(SIModel); return type.FullName + ", " + type.Assembly.FullName; } }
        internal static string TemplateModelTemplateTypeName		{ get { return "SI"; } }
        internal static string TemplateModelTemplateTypeVersion		{ get { return "1.0"; } }


        protected override void RegisterTemplateType()
        {
            // Copies the static template identifiers into the instance fields. The description
            // adds the version string that the model reports under "BZ7233".
            this.templateType = TemplateModelTemplateType;
            this.templateTypeName = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            this.applicationDescription = "BZ7233 Version " + this.model.VersionInformation["BZ7233"];
        }

        public override void Export(IProjectData projectData, out IParameterCollection systemParameters, out IParameterCollection setupParameters, out IParameterCollection outputParameters, out IDataDescriptorCollection recordingDescriptors)
        {
            // Thrown before any out parameter is assigned.
            if (projectData == null)
            {
                throw(new ArgumentNullException("projectData", "BasicEnvModel.Export - the 'projectData' description must not be 'null'"));
            }

            IParameterCollection parameters = new ParameterCollection();

            // Every out collection is created before any loading, so all of them are non-null even
            // when the project has no setup.
            systemParameters = new ParameterCollection();
            setupParameters = new ParameterCollection();
            outputParameters = new ParameterCollection();
            recordingDescriptors = new DataDescriptorCollection();

            // Setup and surface data are loaded only when the project has a setup. Otherwise
            // systemParameters and setupParameters stay empty.
            if (projectData.Setup != null)
            {
                this.LoadSetup(projectData.Setup, systemParameters, setupParameters);

                // The surface folder is the device path, then the setup's parent folder path, then
                // a fixed Surfaces subfolder ending in a backslash.
                string path = projectData.Setup.Device.DevicePath + projectData.Setup.ParentFolder.FullPath + @"\Surfaces\";

                // totalSurface is this instance's field, so its CurrentPath is left pointing at
                // the exported project's surface folder.
                LoadNoSaveSetup(this.model, path, setupParameters, totalSurface);
            }

            // Ch1 and Ch2 output levels are looked up by base name plus channel suffix. Only the
            // Ch2 pair is checked for null before use.
            IParameter fullScaleLevel = outputParameters["FullScaleLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)];
            IParameter fullScaleLevelCh2 = outputParameters["FullScaleLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)];
            IParameter maxInputLevel = outputParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch1)];
            IParameter maxInputLevelCh2 = outputParameters["MaxInputLevel" + PRIROLOR.BasicEnv.Application.Model.ChannelName(TChannels.Ch2)];
            // The Ch2 levels are marked undefined before the recording is read, so a Ch2 value the
            // recording does not supply can be detected afterwards.
            if (fullScaleLevelCh2 != null && maxInputLevelCh2 != null)
            {
                fullScaleLevelCh2.Undefined = true;
                maxInputLevelCh2.Undefined = true;
            }

            // The recording reader is disposed when the block ends. It fills recordingDescriptors
            // and writes output values into outputParameters.
            using (ParameterRecording rec = new ParameterRecording(model, true, projectData.Recording, outputParameters))
            {
                rec.Read(recordingDescriptors);
            }
            // A Ch2 level still undefined after the read takes the Ch1 value. For example, if the
            // recording supplied only the Ch1 full-scale level, Ch2 gets that same level.
            if (fullScaleLevelCh2 != null && maxInputLevelCh2 != null)
            {
                if (fullScaleLevelCh2.Undefined) { fullScaleLevelCh2.Value = fullScaleLevel.Value; }
                if (maxInputLevelCh2.Undefined) { maxInputLevelCh2.Value = maxInputLevel.Value; }
            }
        }

        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // The base model's save parameters are created first, then the SI-specific ones are
            // added to the same collections.
            BasicEnvModel.CreateSaveParameters(model, parameters, outputParameters);

            CreateSaveParametersSI(model, parameters, outputParameters);
        }

        #endregion
    }
}
