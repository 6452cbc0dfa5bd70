/*
 * Builds the NMT measurement template model and handles its setup storage, its output parameters
 * and its reaction to storage device, job and restart events. The constructor creates the setup
 * parameter groups and connects them to the model's setup parameters. It then fills the save and
 * no-save parameter collections, picks the measurement machine, subscribes to FullScaleLevel
 * changes and registers the model's commands. SaveSetup writes the model's groups to a storage
 * setup. The instance LoadSetup stops and reinitializes the machine, reads the groups back, then
 * restores the wind screen connections and the full-scale levels, while the static LoadSetup reads
 * into caller-supplied collections through freshly built groups. The shared state is the
 * measurementMachine field, which several members cast to MeasurementMachineNMT, so they depend on
 * the constructor having stored that type.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Adds the NMT setup groups, output parameters, commands and device handling to BasicEnvModel.
    /// LoadFromTemplate, the full-scale handler, Dispose, ConfirmChange2, CurrentJobChanged and
    /// SystemRestartWorker cast measurementMachine to MeasurementMachineNMT, so they need that
    /// type, or one derived from it, in the field.
    /// </summary>
    public class NMTModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        #region Protected_Fields
        /// <summary>
        /// Created with the argument 0 and connected in the constructor; SaveSetup writes it, and
        /// the static LoadSetup builds its own group of this type rather than using this field.
        /// </summary>
        protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup;
        /// <summary>
        /// NMT-specific setup group; it is connected to model.SetupParameters in the constructor,
        /// added last by SaveSetup and read by both LoadSetup paths.
        /// </summary>
        protected NMTParameterGroup nmtSetupParameterGroup;
        #endregion

        #region Public_Constructors

        /// <remarks>
        /// The default constructor of <see cref="ModelBase"/> adds all the specific commands 
        /// associated to this model. 
        /// </remarks>
        public NMTModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.NMT, measurementsSupported)
        {
            // Every group below receives this same localization manager and is connected to
            // model.SetupParameters right after it is constructed, except the trigger input group,
            // whose ConnectTo comes later. All groups are connected before the output collections
            // and the measurement machine are created further down.
            ILocalizationManager lm = model.Localization;
            setupParameterGroup = new SetupParameterGroup(lm, TimeSpan.FromSeconds(1), TimeSpan.FromDays(31));
            setupParameterGroup.ConnectTo(model.SetupParameters);

            // The model's own groups pass true as their boolean constructor argument, while the
            // static LoadSetup builds the same group types with false; keep that split when adding
            // a group to either path.
            slmParameterGroup = new SLMParameterGroup(lm, true);
            slmParameterGroup.ConnectTo(model.SetupParameters);

            cpbParameterGroup = new CPBParameterGroup(lm, true);
            cpbParameterGroup.ConnectTo(model.SetupParameters);

            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(lm, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);

            // There is one input group per channel, Ch1 here and Ch2 just below, and both take the
            // instrument type; SaveSetup and both LoadSetup paths always handle the two input
            // groups as a pair.
            inputParameterGroup = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(model.SetupParameters);

            inputParameterGroupCh2 = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(model.SetupParameters);

            outputParameterGroup = new OutputParameterGroup(lm, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);

            statisticsParameterGroup = new StatisticsParameterGroup(lm, true);
            statisticsParameterGroup.ConnectTo(model.SetupParameters);

            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);

            // The trigger input group is constructed here but connected only after the NMT group,
            // so moving either ConnectTo call changes the order in which the groups attach to
            // model.SetupParameters.
            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);

            nmtSetupParameterGroup = new NMTParameterGroup(lm);
            nmtSetupParameterGroup.ConnectTo(model.SetupParameters);

            triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

            // The generator group is connected like the others, but it is not among the groups
            // that SaveSetup writes or that either LoadSetup reads.
            generatorSetupParameterGroup = new GeneratorSetupParameterGroup(model.Localization);
            generatorSetupParameterGroup.ConnectTo(model.SetupParameters);

            #region Setup_and_Output_Parameters
            // The same output collection is handed to both Create methods and to the measurement
            // machine. CreateExtraNoSaveParameters adds FullScaleLevel to it, so these calls have
            // to run before the AfterChange subscription below looks that parameter up by name.
            IParameterCollection output = model.OutputParameters;

            // Each model instance gets fresh save and no-save collections. The static Create
            // methods fill them and can also be called without an instance.
            saveParameters = new ParameterCollection();
            CreateSaveParameters(model, saveParameters, output);

            noSaveParameters = new ParameterCollection();
            CreateNoSaveParameters(model, noSaveParameters, output);
            #endregion


            // measurementsSupported picks the machine type: MeasurementMachineNMT when true,
            // otherwise NoMeasurementMachineNMT, which is built without the flag. The members that
            // cast measurementMachine to MeasurementMachineNMT depend on which object ends up
            // here.
            if (measurementsSupported)
            {
                measurementMachine = new MeasurementMachineNMT(model, this, output, measurementsSupported);
            }
            else
            {
                measurementMachine = new NoMeasurementMachineNMT(model, this, output);
            }

            // The handler is attached before Initialize runs, so a FullScaleLevel change made
            // during initialization already reaches FullScaleLevelAfterChangeHandler.
            output["FullScaleLevel"].AfterChange += FullScaleLevelAfterChangeHandler;
            measurementMachine.Initialize();

            // Add model specific commands
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            // Each command receives the model and the same measurement machine instance chosen
            // above, so the machine has to exist before any command is created.
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new NMTDataStatusClearCommand(model, measurementMachine));
            model.Commands.Add(new NMTResumeStreamerCommand(model, measurementMachine));
            model.Commands.Add(new NMTPauseStreamerCommand(model, measurementMachine));

            UseWatchDog = true;
        }

        /// <summary>
        /// Used by derived template models. It only runs the base constructor with the given
        /// template type, so it creates no parameter groups, no machine and no commands, and the
        /// derived class must set up everything these members use, including measurementMachine.
        /// </summary>
        internal NMTModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported)
            : base(model, templateModelType, measurementsSupported)
        {
        }
        #endregion

        #region Public_Methods
        /// <summary>
        /// Writes the current setup into the template's storage folder with saveTemplate set to
        /// true, which leaves out both transducer groups. It returns true whenever it returns; a
        /// storage failure surfaces as the InvalidOperationException thrown by SaveSetup.
        /// </summary>
        public override bool SaveToTemplate(IPersistentDataTemplate template)
        {
            if (template == null)
            {
                // A null template is reported as InvalidOperationException rather than
                // ArgumentNullException, so callers that catch by exception type must expect that
                // type.
                throw new InvalidOperationException("BasicEnvModel.SaveToTemplate - no template specified");
            }

            // Save the setup to the given storage
            IStorageFolder folder = template.StorageFolder;

            // SaveSetup replaces any setup already stored under SetupName in this folder, so
            // saving a template twice overwrites the earlier setup.
            SaveSetup(folder, true);

            return true;
        }

        /// <summary>
        /// LC is called on the machine before the base load, and the direct cast requires
        /// measurementMachine to hold a MeasurementMachineNMT. After the base load, the
        /// NMT-specific setup parameters are marked Undefined.
        /// </summary>
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            ((MeasurementMachineNMT)measurementMachine).LC();

            // The base result is kept and returned unchanged after the resets below, so the
            // parameters are still marked Undefined even when the base load returns false.
            bool ret = base.LoadFromTemplate(template);

            // The event, sound recording, CIC time and short report parameters are set Undefined
            // after every template load, whatever values the template held. All of them are listed
            // in the NMT groups of SetupParameterGroups.
            model.SetupParameters["EventTriggerType"].Undefined = true;
            model.SetupParameters["EventTriggerLevel"].Undefined = true;
            model.SetupParameters["EventMinDuration"].Undefined = true;
            model.SetupParameters["EventMaxDuration"].Undefined = true;
            model.SetupParameters["NMTSoundRecordingMode"].Undefined = true;
            model.SetupParameters["NMTSoundRecordingQuality"].Undefined = true;
            // i runs from 0 to 3 and produces NMTCicTimes0 through NMTCicTimes3, the four names in
            // the NMT CIC group. Adding a fifth CIC parameter means changing both this loop bound
            // and the three XML group lists.
            for (int i = 0; i < 4; i++)
            {
                model.SetupParameters["NMTCicTimes" + i].Undefined = true;
            }
            model.SetupParameters["ShortReportDuration"].Undefined = true;

            return ret;
        }

        /// <summary>
        /// Writes nothing to the project and always reports success, with moveAnnotations set to
        /// true for the caller.
        /// </summary>
        public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
        {
            moveAnnotations = true;
            return true;
        }

        /// <summary>
        /// Replaces the setup named SetupName in storageFolder: it deletes any existing one,
        /// creates a new one, adds the groups in a fixed order and writes the result. With
        /// saveTemplate true the two transducer groups are left out; with false they are placed
        /// after the statistics group.
        /// </summary>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            IStorageSetup storageSetup = null;
            IStorageOpenSetup open = null;
            try
            {
                // Delete old setup
                storageSetup = storageFolder.GetSetup(SetupName);
                // A null result from GetSetup means there is nothing to delete. An IOException
                // from Delete is swallowed so that the create step still runs, while any other
                // exception from Delete reaches the outer catch and is wrapped.
                if (storageSetup != null)
                {
                    try
                    {
                        storageSetup.Delete(true);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                // create storage setup
                storageSetup = storageFolder.CreateSetup(SetupName);
                // CreateBegin opens the new setup for building. Every AddGroup call must come
                // between it and CreateEnd, and the finally block closes it whether or not the
                // write succeeded.
                open = storageSetup.CreateBegin();

                // add parameter groups
                open.AddGroup(model.SystemSaveParameterGroup);
                // The system save group added first here is written by SaveSetup, but the instance
                // LoadSetup does not register it; the static LoadSetup builds and reads its own
                // SystemSaveParameterGroup.
                open.AddGroup(setupParameterGroup);
                open.AddGroup(internalLevelTriggerSetupParameterGroup);
                open.AddGroup(inputParameterGroup);
                open.AddGroup(inputParameterGroupCh2);
                open.AddGroup(slmParameterGroup);
                open.AddGroup(cpbParameterGroup);
                open.AddGroup(outputParameterGroup);
                open.AddGroup(statisticsParameterGroup);
                // Transducer groups are written only when saveTemplate is false. SaveToTemplate
                // passes true, so templates saved through it carry no transducer data.
                if (!saveTemplate)
                {
                    open.AddGroup(model.TransducerParameterGroup);
                    open.AddGroup(model.TransducerParameterGroupCh2);
                }
                open.AddGroup(soundRecordingParameterGroup);
                open.AddGroup(triggerInputSetupParameterGroup);
                open.AddGroup(nmtSetupParameterGroup);

                // write to disk
                open.CreateEnd();
                // CreateEnd finishes the building phase and WriteToStorageSetup then writes to
                // disk; both run in this order before Close is called in the finally block.
                open.WriteToStorageSetup();
            }
            catch (Exception exc)
            {
                // The message uses storageSetup.FullPath once a setup object exists, either the
                // old one from GetSetup or the new one from CreateSetup, and falls back to
                // SetupName otherwise. The original exception is kept as the InnerException.
                string msg = string.Format("Could not write set-up to file: {0}", storageSetup != null ? storageSetup.FullPath : SetupName);
                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, exc);
            }
            finally
            {
                // open is still null if the failure came before CreateBegin returned, so Close is
                // skipped in that case; otherwise the setup is closed on both success and failure.
                if (open != null)
                {
                    open.Close();
                }

                open = null;
                storageSetup = null;
            }
        }

        /// <summary>
        /// Passes the model's own instrument type to the static overload, which chooses among three
        /// XML variants.
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(this.model.InstrumentType);
        }

        /// <summary>
        /// Passes the model's instrument type on, as SetupParameterGroups does; the static overload
        /// returns one view in every case.
        /// </summary>
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(this.model.InstrumentType);
        }

        /// <summary>
        /// The group definitions reference parameters by name, and those names must exist in the
        /// setup parameters. Each group name must match a ParameterGroup reference in
        /// SetupParameterNodes. The Type2270 variant adds a channel selector and the channel
        /// 2 input parameters. The default variant leaves out WindScreenAutoDetect.
        /// </summary>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            // Three literal XML documents can be returned. All groups except Input Full are
            // identical across them, so an edit to any other group has to be repeated in all three
            // strings.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // In this variant Input Full also lists ChannelUsed and three _HEADLINE_ entries,
                // and it repeats every channel 1 input parameter for channel 2 with the -Ch2
                // suffix.
                return @"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ Frequency Weightings Full</Name>
                <Parameter>BroadBandFreqWeight</Parameter>
                <Parameter>PeakFreqWeight</Parameter>
                <Parameter>CpbFreqWeight</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>StopMode</Parameter>
                <Parameter>PresetTimespan</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>_HEADLINE_Input</Parameter>
                <Parameter>ChannelUsed</Parameter>
                <Parameter>_HEADLINE_InputCh1</Parameter>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>_HEADLINE_InputCh2</Parameter>
                <Parameter>Input-Ch2</Parameter>
                <Parameter>TransducerId-Ch2</Parameter>
                <Parameter>SoundField-Ch2</Parameter>
                <Parameter>WindScreenAutoDetect-Ch2</Parameter>
                <Parameter>WindScreenCorrection-Ch2</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Streamer Control Full</Name>
                <Parameter>BKSerialNumber</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Event Full</Name>
                <Parameter>EventTriggerType</Parameter>
                <Parameter>EventTriggerLevel</Parameter>
                <Parameter>EventMinDuration</Parameter>
                <Parameter>EventMaxDuration</Parameter>
                <Parameter>EventEndDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Sound Recording Full</Name>
                <Parameter>NMTSoundRecordingMode</Parameter>
                <Parameter>NMTSoundRecordingQuality</Parameter>
                <Parameter>MaxPeakRecordingLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT CIC Full</Name>
                <Parameter>NMTCicTimes0</Parameter>
                <Parameter>NMTCicTimes1</Parameter>
                <Parameter>NMTCicTimes2</Parameter>
                <Parameter>NMTCicTimes3</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Short Report Full</Name>
                <Parameter>ShortReportDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Limits Full</Name>
                <Parameter>PhysicalUnit</Parameter>
                <Parameter>BatteryLowLimit</Parameter>
                <Parameter>TemperatureHighLimit</Parameter>
                <Parameter>TemperatureControlledModemPower</Parameter>
                <Parameter>ModemTemperatureHighLimit</Parameter>
                <Parameter>TimeControlledModemPower</Parameter>
                <Parameter>ModemPowerInterval</Parameter>
            </ParameterGroup>
            </groups>";
            }
            else if (instrumentType == InstrumentTypes.Type2250)
            {
                // Same as the first variant except that Input Full keeps only the five channel 1
                // input parameters, without ChannelUsed or any _HEADLINE_ entries.
                return @"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ Frequency Weightings Full</Name>
                <Parameter>BroadBandFreqWeight</Parameter>
                <Parameter>PeakFreqWeight</Parameter>
                <Parameter>CpbFreqWeight</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>StopMode</Parameter>
                <Parameter>PresetTimespan</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Streamer Control Full</Name>
                <Parameter>BKSerialNumber</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Event Full</Name>
                <Parameter>EventTriggerType</Parameter>
                <Parameter>EventTriggerLevel</Parameter>
                <Parameter>EventMinDuration</Parameter>
                <Parameter>EventMaxDuration</Parameter>
                <Parameter>EventEndDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Sound Recording Full</Name>
                <Parameter>NMTSoundRecordingMode</Parameter>
                <Parameter>NMTSoundRecordingQuality</Parameter>
                <Parameter>MaxPeakRecordingLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT CIC Full</Name>
                <Parameter>NMTCicTimes0</Parameter>
                <Parameter>NMTCicTimes1</Parameter>
                <Parameter>NMTCicTimes2</Parameter>
                <Parameter>NMTCicTimes3</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Short Report Full</Name>
                <Parameter>ShortReportDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Limits Full</Name>
                <Parameter>PhysicalUnit</Parameter>
                <Parameter>BatteryLowLimit</Parameter>
                <Parameter>TemperatureHighLimit</Parameter>
                <Parameter>TemperatureControlledModemPower</Parameter>
                <Parameter>ModemTemperatureHighLimit</Parameter>
                <Parameter>TimeControlledModemPower</Parameter>
                <Parameter>ModemPowerInterval</Parameter>
            </ParameterGroup>
            </groups>";
            }
            // Reached for every instrument type not matched above, so a new instrument type gets
            // this list unless a branch is added for it.
            return @"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ Frequency Weightings Full</Name>
                <Parameter>BroadBandFreqWeight</Parameter>
                <Parameter>PeakFreqWeight</Parameter>
                <Parameter>CpbFreqWeight</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>StopMode</Parameter>
                <Parameter>PresetTimespan</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Streamer Control Full</Name>
                <Parameter>BKSerialNumber</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Event Full</Name>
                <Parameter>EventTriggerType</Parameter>
                <Parameter>EventTriggerLevel</Parameter>
                <Parameter>EventMinDuration</Parameter>
                <Parameter>EventMaxDuration</Parameter>
                <Parameter>EventEndDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Sound Recording Full</Name>
                <Parameter>NMTSoundRecordingMode</Parameter>
                <Parameter>NMTSoundRecordingQuality</Parameter>
                <Parameter>MaxPeakRecordingLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT CIC Full</Name>
                <Parameter>NMTCicTimes0</Parameter>
                <Parameter>NMTCicTimes1</Parameter>
                <Parameter>NMTCicTimes2</Parameter>
                <Parameter>NMTCicTimes3</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Short Report Full</Name>
                <Parameter>ShortReportDuration</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ NMT Limits Full</Name>
                <Parameter>PhysicalUnit</Parameter>
                <Parameter>BatteryLowLimit</Parameter>
                <Parameter>TemperatureHighLimit</Parameter>
                <Parameter>TemperatureControlledModemPower</Parameter>
                <Parameter>ModemTemperatureHighLimit</Parameter>
                <Parameter>TimeControlledModemPower</Parameter>
                <Parameter>ModemPowerInterval</Parameter>
            </ParameterGroup>
            </groups>";
        }

        /// <summary>
        /// Returns the same view of ten nodes for every instrument type. Each node pairs a
        /// localization key with one group name from SetupParameterGroups, and the node order,
        /// which starts with Input, differs from the group order in those strings.
        /// </summary>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            return @"<View>
                <LocalName>GUI.FrequencyAnalyzer.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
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
                    <LocalName>GUI.NMT.StreamerControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Streamer Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.NMT.Event</LocalName>
                    <ParameterGroup>_INTERNAL_ NMT Event Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.NMT.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ NMT Sound Recording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.NMT.CIC</LocalName>
                    <ParameterGroup>_INTERNAL_ NMT CIC Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.NMT.ShortReport</LocalName>
                    <ParameterGroup>_INTERNAL_ NMT Short Report Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.NMT.Limits</LocalName>
                    <ParameterGroup>_INTERNAL_ NMT Limits Full</ParameterGroup>
                </Node>
                <LocalHelp>Help.NMTSetupView</LocalHelp>
            </View>";
        }

        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        public override bool SaveMetadata()
        {
            return false;
        }
        #endregion

        #region Public_Properties
        /// <summary>
        /// Reports the frontend as a fixed string; every instance returns the same value.
        /// </summary>
        public override string UsingFrontend
        {
            get { return "FrontendNMT"; }
        }

        /// <summary>
        /// Ignores instrumentType and builds a new one-element array with a single license
        /// identifier on each call, so a caller can change the returned array without affecting
        /// later calls.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            string[] retVal = null;
            retVal = new string[1];
            retVal[0] = "BZ7232";
            return retVal;
        }

        /// <summary>
        /// Delegates to DefaultRequiredLicense with the model's instrument type, so instance and
        /// static callers get the same list.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                string[] retVal = null;
                retVal = DefaultRequiredLicense(this.model.InstrumentType);
                return retVal;
            }
        }
        #endregion

        #region Protected_Methods
        /// <summary>
        /// Reloads the model's own groups from setupFile. The machine is stopped and reinitialized
        /// before the file is opened, LoadingSetup is true during the read, and the cleanup
        /// afterwards restores the wind screen connections and recomputes full scale for both
        /// channels. With loadTransducer true the two transducer groups are read as well.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            IStorageOpenSetup storageSetup = null;
            if (setupFile == null)
            {
                // A null file is rejected before the machine or LoadingSetup is touched, so
                // nothing needs restoring on this path.
                throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // since everything is created at the beginning of this function,
            // and not at the end, it is necessary to disconnect the wind screen
            // parameters before loading and reconnect it again afterwards.
            // since the (possible) restart of the triggermachine is done in reInitialize(),
            // it is also necessary to stop the machine at this point (if it was
            // running to start with)
            measurementMachine.DisconnectWindScreenParameters();
            measurementMachine.Stop();

            // ReInitialize receives suspend and runs before the file is opened, so it takes effect
            // even when the open below fails.
            measurementMachine.ReInitialize(suspend);

            // LoadingSetup stays true from here until either the open-failure handler or the
            // read's finally block clears it.
            LoadingSetup = true;

            if (suspend && measurementsSupported)
            {
                // create the transducer parameters first, so that
                // the ConnectTo inside the setup parameter group will
                // cause the setup parameters to be adjusted
                LoadTransducerSetup(setupFile);
            }

            // open records that Open succeeded; the finally block of the read checks it before
            // calling Close.
            bool open = false;
            try
            {
                // Open it
                storageSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                open = true;
            }
            catch (Exception exc)
            {
                // Could not open set-up file for given path
                string msg = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);

                // On an open failure the wind screen parameters are reconnected and LoadingSetup
                // is cleared before the exception is rethrown, which undoes those two changes; the
                // Stop and ReInitialize calls made above are not undone.
                measurementMachine.ConnectWindScreenParameters();
                LoadingSetup = false;

                // Create a new exception with the error message and the exception that was thrown
                throw new InvalidOperationException(msg, exc);
            }

            // The read fills only the groups registered here. The system save group and the
            // internal level trigger group are not among them, and the transducer groups are added
            // only when loadTransducer is true.
            storageSetup.AddGroup(setupParameterGroup);
            storageSetup.AddGroup(inputParameterGroup);
            storageSetup.AddGroup(inputParameterGroupCh2);
            storageSetup.AddGroup(slmParameterGroup);
            storageSetup.AddGroup(cpbParameterGroup);
            storageSetup.AddGroup(outputParameterGroup);
            storageSetup.AddGroup(statisticsParameterGroup);
            storageSetup.AddGroup(soundRecordingParameterGroup);
            storageSetup.AddGroup(triggerInputSetupParameterGroup);
            storageSetup.AddGroup(nmtSetupParameterGroup);
            // loadTransducer is separate from the suspend path above, which loads transducer setup
            // through LoadTransducerSetup before the file is opened.
            if (loadTransducer)
            {
                storageSetup.AddGroup(model.TransducerParameterGroup);
                storageSetup.AddGroup(model.TransducerParameterGroupCh2);
            }

            
            // A read failure is wrapped in an InvalidOperationException carrying the file path,
            // and the finally block below still runs before that exception leaves the method.
            try
            {
                // Read it
                storageSetup.ReadFromStorageSetup();
            }
            catch (Exception exc)
            {
                string msg = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);

                throw new InvalidOperationException(msg, exc);
            }
            finally
            {
                // The cleanup runs after both success and failure, in this order: LoadingSetup is
                // cleared, the setup is closed, sensitivity units are recomputed for Ch1 and Ch2,
                // the wind screen parameters are reconnected, and full scale is updated for both
                // channels.
                LoadingSetup = false;
                if (open)
                {
                    storageSetup.Close();
                }

                // Channel 1 uses the plain system parameter names, and the Ch2 call below appends
                // Model.ChannelName(TChannels.Ch2) to the same names. Both calls take PhysicalUnit
                // from model.SystemParameters.
                AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"],
                                            model.SystemParameters["TransducerNominalSensitivity"],
                                            model.SystemParameters["CalibrationSensitivity"]);

                AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"],
                                            model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                            model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);

                measurementMachine.ConnectWindScreenParameters();

                // Full scale is recomputed for both channels unconditionally, after the wind
                // screen parameters are reconnected.
                measurementMachine.UpdateFullScale(TChannels.Ch1);
                measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }

        /// <summary>
        /// Reads into caller-supplied collections. It only adds the model's localization manager
        /// and instrument type before calling the static version, so it never touches
        /// measurementMachine or the model's group fields.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ILocalizationManager lm = model.Localization;
            LoadSetup(lm, model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        /// <summary>
        /// Convenience form that throws away the parameterGroups list produced by the full
        /// overload.
        /// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ArrayList parameterGroups;
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
        }

        /// <summary>
        /// Reads setupFile into the given collections without any model instance. It builds twelve
        /// fresh groups and connects the system save and transducer groups to systemParameters and
        /// the rest to setupParameters. It then registers them, reads the file, and finally removes
        /// auto localization from each group. Unlike the instance LoadSetup, it always includes the
        /// system save, internal level trigger and both transducer groups.
        /// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            IStorageOpenSetup storageSetup = null;
            if (setupFile == null)
            {
                throw new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // An open failure is only traced and wrapped here, because no group has been created
            // or connected yet.
            bool open = false;
            try
            {
                // Open it
                storageSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                open = true;
            }
            catch (Exception exc)
            {
                // Could not open set-up file for given path
                string msg = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);

                // Create a new exception with the error message and the exception that was thrown
                throw new InvalidOperationException(msg, exc);
            }

            // These groups pass false as their boolean argument, where the model's constructor
            // passes true. Each group is connected before it is registered, so the read fills the
            // collections given by the caller.
            SystemSaveParameterGroup sspg = new SystemSaveParameterGroup(lm, false);
            sspg.ConnectTo(systemParameters);
            storageSetup.AddGroup(sspg);

            SetupParameterGroup spg = new SetupParameterGroup(lm);
            spg.ConnectTo(setupParameters);
            storageSetup.AddGroup(spg);

            InternalLevelTriggerSetupParameterGroup ilt = new InternalLevelTriggerSetupParameterGroup(lm, 0);
            ilt.ConnectTo(setupParameters);
            storageSetup.AddGroup(ilt);

            InputParameterGroup ipg = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            ipg.ConnectTo(setupParameters);
            storageSetup.AddGroup(ipg);

            InputParameterGroup ipg2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            ipg2.ConnectTo(setupParameters);
            storageSetup.AddGroup(ipg2);

            OutputParameterGroup opg = new OutputParameterGroup(lm, false);
            opg.ConnectTo(setupParameters);
            storageSetup.AddGroup(opg);

            StatisticsParameterGroup staticspg = new StatisticsParameterGroup(lm, false);
            staticspg.ConnectTo(setupParameters);
            storageSetup.AddGroup(staticspg);

            // Both transducer groups connect to systemParameters, like the system save group, and
            // are registered whatever the caller wants, because this path has no loadTransducer
            // flag.
            TransducerParameterGroup transpg = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transpg.ConnectTo(systemParameters);
            storageSetup.AddGroup(transpg);
            TransducerParameterGroup transpgCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transpgCh2.ConnectTo(systemParameters);
            storageSetup.AddGroup(transpgCh2);

            SoundRecordingSetupParameterGroup soundRecordingSetupParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(soundRecordingSetupParameterGroup);

            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(triggerInputSetupParameterGroup);

            NMTParameterGroup nmtSetupParameterGroup = new NMTParameterGroup(lm);
            nmtSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(nmtSetupParameterGroup);

            // parameterGroups takes storageSetup.Groups after all twelve groups are registered and
            // before the read; the caller receives it only when the method returns without an
            // exception.
            parameterGroups = storageSetup.Groups;

            try
            {
                // Read it
                storageSetup.ReadFromStorageSetup();
            }
            catch (Exception exc)
            {
                string msg = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);

                throw new InvalidOperationException(msg, exc);
            }
            finally
            {
                // The setup is closed on both success and failure, because the read is only
                // attempted after a successful open.
                if (open)
                {
                    storageSetup.Close();
                }

                // Here PhysicalUnit comes from setupParameters, while the sensitivities come from
                // systemParameters. After this finally block, and only when the read succeeded
                // because the catch rethrows, RemoveAutoLocalization is called on every group
                // through a ModelParameterGroup cast.
                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                    systemParameters["TransducerNominalSensitivity"],
                                    systemParameters["CalibrationSensitivity"]);

                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                    systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                    systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
            }

            ((ModelParameterGroup)sspg).RemoveAutoLocalization();
            ((ModelParameterGroup)spg).RemoveAutoLocalization();
            ((ModelParameterGroup)ilt).RemoveAutoLocalization();
            ((ModelParameterGroup)ipg).RemoveAutoLocalization();
            ((ModelParameterGroup)ipg2).RemoveAutoLocalization();
            ((ModelParameterGroup)opg).RemoveAutoLocalization();
            ((ModelParameterGroup)staticspg).RemoveAutoLocalization();
            ((ModelParameterGroup)transpg).RemoveAutoLocalization();
            ((ModelParameterGroup)transpgCh2).RemoveAutoLocalization();
            ((ModelParameterGroup)soundRecordingSetupParameterGroup).RemoveAutoLocalization();
            ((ModelParameterGroup)triggerInputSetupParameterGroup).RemoveAutoLocalization();
            ((ModelParameterGroup)nmtSetupParameterGroup).RemoveAutoLocalization();
        }

        /// <summary>
        /// Fills the base template-type fields from the static properties below. It then builds
        /// applicationDescription from the version entry stored under the same key as the license
        /// identifier.
        /// </summary>
        protected override void RegisterTemplateType()
        {
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The version text is looked up in model.VersionInformation each time this runs, so it
            // reflects the model's current version table.
            applicationDescription = "BZ7232 Version " + model.VersionInformation["BZ7232"];
        }
        #endregion

        #region Internal_Properties
        /// <summary>
        /// Builds the assembly-qualified form: the class's full name, a comma and a space, then the
        /// assembly's full display name. Type.GetType accepts this format, and the string changes
        /// when the class is renamed or moved or when the assembly identity changes.
        /// </summary>
        internal static string TemplateModelTemplateType
        {
            get { Type t = typeof(NMTModel); return t.FullName + ", " + t.Assembly.FullName; }
        }

        /// <summary>
        /// The fixed type name and version strings that RegisterTemplateType copies into the base
        /// fields.
        /// </summary>
        internal static string TemplateModelTemplateTypeName
        {
            get { return "NMT"; }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            get { return "1.0"; }
        }
        #endregion

        #region Internal_Methods
        /// <summary>
        /// Delegates entirely to BasicEnvModel.CreateSaveParameters and adds nothing of its own.
        /// </summary>
        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            BasicEnvModel.CreateSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// The base no-save parameters are created first and the NMT extras afterwards, so the
        /// extras are added after everything the base creates.
        /// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters);

            CreateExtraNoSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Creates the NMT-only output parameters. The measurement state, full-scale and max-input
        /// parameters go into both parameters and outputParameters. Every parameter from EventIcon
        /// onward goes into outputParameters only. Each explicit Localize call is guarded by a null
        /// check on model.
        /// </summary>
        public static void CreateExtraNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            #region Output_LevelParameters
            // The broadband level outputs are Int16 values with UnitdB100 as unit and UnitdB as
            // output unit, and they pass 0 as the fifth argument, where the CPB block below passes
            // 36.
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACI", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZI", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACIeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZIeq", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACI(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZI(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACFmax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACSmax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACImax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZFmax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZSmax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZImax", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACZpeak", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            #endregion
            #region Output_CPB_LevelParameters
            // The CPB level outputs use the same Int16 type and unit pair as the broadband ones
            // and differ only in their name prefix and the fifth argument.
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZeq", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZFmax", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZSmax", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            #endregion

            #region Output_MeasurementMachine_InitialState
            // The list of allowed states contains States.Error twice.
            IParameter stateParameter =
                ParameterFactory.CreateScalarParameter(
                    "MeasurementMachine",
                    ParameterDataType.Enum,
                    States.Paused,
                    States.Running,
                    States.Halted,
                    States.Error,
                    States.RunningCalib,
                    States.Error,
                    States.Stopped);

            // The state parameter gets a UserObject before it is localized and a
            // BasicEnvUserObject afterwards, and it is added to both collections.
            stateParameter.UserObject = new UserObject();

            if (model != null)
            {
                model.Localization.Localize(stateParameter, stateParameter.Name);
            }
            // It starts Undefined and has AlwaysUpdate set.
            stateParameter.Undefined = true;
            stateParameter.AlwaysUpdate = true;
            ((UserObject)stateParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();

            parameters.Add(stateParameter);
            outputParameters.Add(stateParameter);
            #endregion

            #region Full_Scale_Level

            // FullScaleLevel is a Double in UnitdB with validation off and 140.0 as its undefined
            // value, and it goes into both collections; the constructor attaches
            // FullScaleLevelAfterChangeHandler to this parameter.
            IParameter fullscaleLevelParameter;
            fullscaleLevelParameter = ParameterFactory.CreateScalarParameter("FullScaleLevel", ParameterDataType.Double);
            fullscaleLevelParameter.UnitOutput = ModelUnits.UnitdB;
            fullscaleLevelParameter.UserObject = new UserObject();
            fullscaleLevelParameter.Validating = false;
            fullscaleLevelParameter.UndefinedValue = 140.0;
            fullscaleLevelParameter.AlwaysUpdate = true;
            ((UserObject)fullscaleLevelParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(fullscaleLevelParameter.Name);

            if (model != null)
            {
                model.Localization.Localize(fullscaleLevelParameter, fullscaleLevelParameter.Name);
            }

            parameters.Add(fullscaleLevelParameter);
            outputParameters.Add(fullscaleLevelParameter);

            // MaxInputLevel sets Unit as well as UnitOutput and leaves AlwaysUpdate unset, unlike
            // FullScaleLevel.
            IParameter maxInputLevelParameter;
            maxInputLevelParameter = ParameterFactory.CreateScalarParameter("MaxInputLevel", ParameterDataType.Double);
            maxInputLevelParameter.Unit = ModelUnits.UnitdB;
            maxInputLevelParameter.UnitOutput = ModelUnits.UnitdB;
            maxInputLevelParameter.UserObject = new UserObject();
            maxInputLevelParameter.Validating = false;
            maxInputLevelParameter.UndefinedValue = 140.0;
            ((UserObject)maxInputLevelParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevelParameter.Name);

            if (model != null)
            {
                model.Localization.Localize(maxInputLevelParameter, maxInputLevelParameter.Name);
            }

            parameters.Add(maxInputLevelParameter);
            outputParameters.Add(maxInputLevelParameter);

            // These are the channel 2 copies of the two parameters above, named by appending
            // Model.ChannelName(TChannels.Ch2). FullScaleLevelAfterChangeHandler derives the
            // channel from a parameter's name through Model.GetChannel, so the names and that
            // lookup have to agree.
            IParameter fullscaleLevelParameter2;
            fullscaleLevelParameter2 = ParameterFactory.CreateScalarParameter("FullScaleLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            fullscaleLevelParameter2.UnitOutput = ModelUnits.UnitdB;
            fullscaleLevelParameter2.UserObject = new UserObject();
            fullscaleLevelParameter2.Validating = false;
            fullscaleLevelParameter2.UndefinedValue = 140.0;
            fullscaleLevelParameter2.AlwaysUpdate = true;

            ((UserObject)fullscaleLevelParameter2.UserObject).SpecificUserObject = new BasicEnvUserObject(fullscaleLevelParameter2.Name);

            if (model != null)
            {
                model.Localization.Localize(fullscaleLevelParameter2, fullscaleLevelParameter2.Name);
            }

            parameters.Add(fullscaleLevelParameter2);
            outputParameters.Add(fullscaleLevelParameter2);

            IParameter maxInputLevelParameter2;
            maxInputLevelParameter2 = ParameterFactory.CreateScalarParameter("MaxInputLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            maxInputLevelParameter2.Unit = ModelUnits.UnitdB;
            maxInputLevelParameter2.UnitOutput = ModelUnits.UnitdB;
            maxInputLevelParameter2.UserObject = new UserObject();
            maxInputLevelParameter2.Validating = false;
            maxInputLevelParameter2.UndefinedValue = 140.0;
            ((UserObject)maxInputLevelParameter2.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevelParameter2.Name);

            if (model != null)
            {
                model.Localization.Localize(maxInputLevelParameter2, maxInputLevelParameter2.Name);
            }

            parameters.Add(maxInputLevelParameter2);
            outputParameters.Add(maxInputLevelParameter2);

            #endregion

            #region Event
            // From here on, each parameter is added to outputParameters only. EventIcon is a
            // Boolean whose default is false, and unlike most of the parameters below it is not
            // marked Undefined.
            IParameter eventIconParameter = ParameterFactory.CreateScalarParameter("EventIcon", ParameterDataType.Boolean);
            eventIconParameter.UserObject = new UserObject();
            eventIconParameter.DefaultValue = false;
            if (model != null)
            {
                model.Localization.Localize(eventIconParameter, eventIconParameter.Name);
            }
            outputParameters.Add(eventIconParameter);
            #endregion

            #region Setup_Times
            // The four setup-time parameters are DateTimeZone values that each start Undefined
            // with a plain UserObject and no BasicEnvUserObject.
            IParameter setupUpdateParameter = ParameterFactory.CreateScalarParameter("SetupUpdate", ParameterDataType.DateTimeZone);
            setupUpdateParameter.Undefined = true;
            setupUpdateParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(setupUpdateParameter, setupUpdateParameter.Name);
            }
            outputParameters.Add(setupUpdateParameter);

            IParameter setupBeginParameter = ParameterFactory.CreateScalarParameter("SetupBegin", ParameterDataType.DateTimeZone);
            setupBeginParameter.Undefined = true;
            setupBeginParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(setupBeginParameter, setupBeginParameter.Name);
            }
            outputParameters.Add(setupBeginParameter);

            IParameter nextSetupBeginParameter = ParameterFactory.CreateScalarParameter("NextSetupBegin", ParameterDataType.DateTimeZone);
            nextSetupBeginParameter.Undefined = true;
            nextSetupBeginParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(nextSetupBeginParameter, nextSetupBeginParameter.Name);
            }
            outputParameters.Add(nextSetupBeginParameter);

            IParameter setupEndParameter = ParameterFactory.CreateScalarParameter("SetupEnd", ParameterDataType.DateTimeZone);
            setupEndParameter.Undefined = true;
            setupEndParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(setupEndParameter, setupEndParameter.Name);
            }
            outputParameters.Add(setupEndParameter);
            #endregion

            #region Connection
            // The message and connection counters, and ConnectionTime with TimeSpan.Zero, use the
            // same zero value as both undefined and default value, and none of them is marked
            // Undefined.
            IParameter incomingMessageCountParameter = ParameterFactory.CreateScalarParameter("IncomingMessageCount", ParameterDataType.Int32);
            incomingMessageCountParameter.UndefinedValue = 0;
            incomingMessageCountParameter.DefaultValue = 0;
            incomingMessageCountParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(incomingMessageCountParameter, incomingMessageCountParameter.Name);
            }
            outputParameters.Add(incomingMessageCountParameter);

            IParameter outgoingMessageCountParameter = ParameterFactory.CreateScalarParameter("OutgoingMessageCount", ParameterDataType.Int32);
            outgoingMessageCountParameter.UndefinedValue = 0;
            outgoingMessageCountParameter.DefaultValue = 0;
            outgoingMessageCountParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(outgoingMessageCountParameter, outgoingMessageCountParameter.Name);
            }
            outputParameters.Add(outgoingMessageCountParameter);

            IParameter connectionTimeParameter = ParameterFactory.CreateScalarParameter("ConnectionTime", ParameterDataType.TimeSpan);
            connectionTimeParameter.UndefinedValue = TimeSpan.Zero;
            connectionTimeParameter.DefaultValue = TimeSpan.Zero;
            connectionTimeParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(connectionTimeParameter, connectionTimeParameter.Name);
            }
            outputParameters.Add(connectionTimeParameter);

            IParameter connectionCountParameter = ParameterFactory.CreateScalarParameter("ConnectionCount", ParameterDataType.Int32);
            connectionCountParameter.UndefinedValue = 0;
            connectionCountParameter.DefaultValue = 0;
            connectionCountParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(connectionCountParameter, connectionCountParameter.Name);
            }
            outputParameters.Add(connectionCountParameter);

            // ConnectResponse, RoundTrip and ConnectionTimePercentage are String parameters and
            // LastCommit is a DateTimeZone; all four start Undefined.
            IParameter connectResponseParameter = ParameterFactory.CreateScalarParameter("ConnectResponse", ParameterDataType.String);
            connectResponseParameter.Undefined = true;
            connectResponseParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(connectResponseParameter, connectResponseParameter.Name);
            }
            outputParameters.Add(connectResponseParameter);

            IParameter lastCommitParameter = ParameterFactory.CreateScalarParameter("LastCommit", ParameterDataType.DateTimeZone);
            lastCommitParameter.Undefined = true;
            lastCommitParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(lastCommitParameter, lastCommitParameter.Name);
            }
            outputParameters.Add(lastCommitParameter);

            IParameter roundTripParameter = ParameterFactory.CreateScalarParameter("RoundTrip", ParameterDataType.String);
            roundTripParameter.Undefined = true;
            roundTripParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(roundTripParameter, roundTripParameter.Name);
            }
            outputParameters.Add(roundTripParameter);

            IParameter connectionTimePercentageParameter = ParameterFactory.CreateScalarParameter("ConnectionTimePercentage", ParameterDataType.String);
            connectionTimePercentageParameter.Undefined = true;
            connectionTimePercentageParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(connectionTimePercentageParameter, connectionTimePercentageParameter.Name);
            }
            outputParameters.Add(connectionTimePercentageParameter);

            // Enum.ToObject turns each index from 0 to 7 into a ResendStatus_type value, whether
            // or not the enum names that number, so the list holds exactly those eight values and
            // a member numbered 8 or above would not be in it. For example, index 3 gives the
            // value whose underlying number is 3.
            object[] resendStates = new object[8];
            for (int index = 0; index < resendStates.Length; index++)
            {
                resendStates[index] = Enum.ToObject(typeof(NMTStreamer.ResendStatus_type), index);
            }
            IParameter resendStatusParameter = ParameterFactory.CreateScalarParameter("ResendStatus", ParameterDataType.Enum, resendStates);
            resendStatusParameter.Undefined = true;
            resendStatusParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(resendStatusParameter, resendStatusParameter.Name);
            }
            outputParameters.Add(resendStatusParameter);
            #endregion

            #region Data_Status
            // Reflection over NMTDataStatusType's public static fields creates one String output
            // parameter per field, named after that field, and skips the field named Unknown. If
            // the type is an enum these fields are its members, so adding a member adds a
            // parameter. GetFields does not guarantee any field order, so nothing should depend on
            // the order of these parameters.
            FieldInfo[] dataStatusFields = typeof(NMTDataStatusType).GetFields(BindingFlags.Public | BindingFlags.Static);
            for (int index = 0; index < dataStatusFields.Length; index++)
            {
                if (dataStatusFields[index].Name != "Unknown")
                {
                    IParameter dataStatusParameter = ParameterFactory.CreateScalarParameter(dataStatusFields[index].Name, ParameterDataType.String);
                    dataStatusParameter.Undefined = true;
                    dataStatusParameter.UserObject = new UserObject();
                    if (model != null)
                    {
                        model.Localization.Localize(dataStatusParameter, dataStatusParameter.Name);
                    }
                    outputParameters.Add(dataStatusParameter);
                }
            }

            IParameter dataStatusClearTimeParameter = ParameterFactory.CreateScalarParameter("NMTDataStatusClearTime", ParameterDataType.DateTimeZone);
            dataStatusClearTimeParameter.Undefined = true;
            dataStatusClearTimeParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(dataStatusClearTimeParameter, dataStatusClearTimeParameter.Name);
            }
            outputParameters.Add(dataStatusClearTimeParameter);

            // NMTStatus is an Int32 with DefaultValue 0 and is not marked Undefined, unlike the
            // status strings above.
            IParameter nmtStatusParameter = ParameterFactory.CreateScalarParameter("NMTStatus", ParameterDataType.Int32);
            nmtStatusParameter.DefaultValue = 0;
            nmtStatusParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(nmtStatusParameter, nmtStatusParameter.Name);
            }
            outputParameters.Add(nmtStatusParameter);

            IParameter streamerStartParameter = ParameterFactory.CreateScalarParameter("StreamerStart", ParameterDataType.DateTimeZone);
            streamerStartParameter.Undefined = true;
            streamerStartParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(streamerStartParameter, streamerStartParameter.Name);
            }
            outputParameters.Add(streamerStartParameter);
            #endregion

            #region Service
            // Same pattern as ResendStatus: indices 0 to 5 become NMTServiceStates values, six in
            // all. CurrentJobChanged later reads ServiceState and compares it with Init, and it
            // writes Init or DiskRemoved to it.
            object[] serviceStates = new object[6];
            for (int index = 0; index < serviceStates.Length; index++)
            {
                serviceStates[index] = Enum.ToObject(typeof(NMTServiceStates), index);
            }
            IParameter serviceStateParameter = ParameterFactory.CreateScalarParameter("ServiceState", ParameterDataType.Enum, serviceStates);
            serviceStateParameter.Undefined = true;
            serviceStateParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(serviceStateParameter, serviceStateParameter.Name);
            }
            outputParameters.Add(serviceStateParameter);

            IParameter serviceMessageParameter = ParameterFactory.CreateScalarParameter("ServiceMessage", ParameterDataType.String);
            serviceMessageParameter.Undefined = true;
            serviceMessageParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(serviceMessageParameter, serviceMessageParameter.Name);
            }
            outputParameters.Add(serviceMessageParameter);
            #endregion

            #region Utility_Board
            // The door and modem flags are String parameters; the temperature and the three
            // voltages below are Single values with a BasicEnvUserObject. All of them start
            // Undefined.
            IParameter doorOpenParameter = ParameterFactory.CreateScalarParameter("UtilityBoardDoorOpen", ParameterDataType.String);
            doorOpenParameter.Undefined = true;
            doorOpenParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(doorOpenParameter, doorOpenParameter.Name);
            }
            outputParameters.Add(doorOpenParameter);

            IParameter modemOnParameter = ParameterFactory.CreateScalarParameter("UtilityBoardModemOn", ParameterDataType.String);
            modemOnParameter.Undefined = true;
            modemOnParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(modemOnParameter, modemOnParameter.Name);
            }
            outputParameters.Add(modemOnParameter);

            // The BasicEnvUserObject is attached after UserObject has been assigned, because the
            // cast reads the UserObject set on the line before.
            IParameter boardTemperatureParameter = ParameterFactory.CreateScalarParameter("UtilityBoardTemperature", ParameterDataType.Single);
            boardTemperatureParameter.Undefined = true;
            boardTemperatureParameter.UserObject = new UserObject();
            ((UserObject)boardTemperatureParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(boardTemperatureParameter, boardTemperatureParameter.Name);
            }
            outputParameters.Add(boardTemperatureParameter);

            IParameter mainVoltageParameter = ParameterFactory.CreateScalarParameter("UtilityBoardMainVoltage", ParameterDataType.Single);
            mainVoltageParameter.Undefined = true;
            mainVoltageParameter.UserObject = new UserObject();
            ((UserObject)mainVoltageParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(mainVoltageParameter, mainVoltageParameter.Name);
            }
            outputParameters.Add(mainVoltageParameter);

            IParameter externalDCVoltageParameter = ParameterFactory.CreateScalarParameter("UtilityBoardExternalDCVoltage", ParameterDataType.Single);
            externalDCVoltageParameter.Undefined = true;
            externalDCVoltageParameter.UserObject = new UserObject();
            ((UserObject)externalDCVoltageParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(externalDCVoltageParameter, externalDCVoltageParameter.Name);
            }
            outputParameters.Add(externalDCVoltageParameter);

            IParameter batteryVoltageParameter = ParameterFactory.CreateScalarParameter("UtilityBoardBatteryVoltage", ParameterDataType.Single);
            batteryVoltageParameter.Undefined = true;
            batteryVoltageParameter.UserObject = new UserObject();
            ((UserObject)batteryVoltageParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(batteryVoltageParameter, batteryVoltageParameter.Name);
            }
            outputParameters.Add(batteryVoltageParameter);
            #endregion

            #region GPS
            // Each GPS coordinate is a Double whose UserObject is created first with
            // DigitsAfterDecimal set to 5, then attached before the BasicEnvUserObject is set on
            // it.
            IParameter longitudeParameter = ParameterFactory.CreateScalarParameter("GPSLongitude", ParameterDataType.Double);
            longitudeParameter.Undefined = true;
            UserObject longitudeUserObject = new UserObject();
            longitudeUserObject.DigitsAfterDecimal = 5;
            longitudeParameter.UserObject = longitudeUserObject;
            ((UserObject)longitudeParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(longitudeParameter, longitudeParameter.Name);
            }
            outputParameters.Add(longitudeParameter);

            IParameter latitudeParameter = ParameterFactory.CreateScalarParameter("GPSLatitude", ParameterDataType.Double);
            latitudeParameter.Undefined = true;
            UserObject latitudeUserObject = new UserObject();
            latitudeUserObject.DigitsAfterDecimal = 5;
            latitudeParameter.UserObject = latitudeUserObject;
            ((UserObject)latitudeParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(latitudeParameter, latitudeParameter.Name);
            }
            outputParameters.Add(latitudeParameter);
            #endregion

            #region Weather_Station
            // The six weather readings each follow the utility-board pattern: a Single that starts
            // Undefined and has a BasicEnvUserObject.
            IParameter windSpeedParameter = ParameterFactory.CreateScalarParameter("WeatherStationWindSpeed", ParameterDataType.Single);
            windSpeedParameter.Undefined = true;
            windSpeedParameter.UserObject = new UserObject();
            ((UserObject)windSpeedParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(windSpeedParameter, windSpeedParameter.Name);
            }
            outputParameters.Add(windSpeedParameter);

            IParameter windDirectionParameter = ParameterFactory.CreateScalarParameter("WeatherStationWindDirection", ParameterDataType.Single);
            windDirectionParameter.Undefined = true;
            windDirectionParameter.UserObject = new UserObject();
            ((UserObject)windDirectionParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(windDirectionParameter, windDirectionParameter.Name);
            }
            outputParameters.Add(windDirectionParameter);

            IParameter weatherTemperatureParameter = ParameterFactory.CreateScalarParameter("WeatherStationTemperature", ParameterDataType.Single);
            weatherTemperatureParameter.Undefined = true;
            weatherTemperatureParameter.UserObject = new UserObject();
            ((UserObject)weatherTemperatureParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(weatherTemperatureParameter, weatherTemperatureParameter.Name);
            }
            outputParameters.Add(weatherTemperatureParameter);

            IParameter humidityParameter = ParameterFactory.CreateScalarParameter("WeatherStationHumidity", ParameterDataType.Single);
            humidityParameter.Undefined = true;
            humidityParameter.UserObject = new UserObject();
            ((UserObject)humidityParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(humidityParameter, humidityParameter.Name);
            }
            outputParameters.Add(humidityParameter);

            IParameter pressureParameter = ParameterFactory.CreateScalarParameter("WeatherStationPressure", ParameterDataType.Single);
            pressureParameter.Undefined = true;
            pressureParameter.UserObject = new UserObject();
            ((UserObject)pressureParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(pressureParameter, pressureParameter.Name);
            }
            outputParameters.Add(pressureParameter);

            IParameter rainGaugeParameter = ParameterFactory.CreateScalarParameter("WeatherStationRainGauge", ParameterDataType.Single);
            rainGaugeParameter.Undefined = true;
            rainGaugeParameter.UserObject = new UserObject();
            ((UserObject)rainGaugeParameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            if (model != null)
            {
                model.Localization.Localize(rainGaugeParameter, rainGaugeParameter.Name);
            }
            outputParameters.Add(rainGaugeParameter);
            #endregion

            #region Measurement_Data_Time
            // MeasurementDataTime, a DateTimeZone that starts Undefined, is the last parameter
            // created here.
            IParameter measurementDataTimeParameter = ParameterFactory.CreateScalarParameter("MeasurementDataTime", ParameterDataType.DateTimeZone);
            measurementDataTimeParameter.Undefined = true;
            measurementDataTimeParameter.UserObject = new UserObject();
            if (model != null)
            {
                model.Localization.Localize(measurementDataTimeParameter, measurementDataTimeParameter.Name);
            }
            outputParameters.Add(measurementDataTimeParameter);
            #endregion
        }

        /// <summary>
        /// Runs the base handler first. Then, for a Value or Defaulted change, it copies the
        /// parameter's ValueDouble into MeasurementMachineNMT.FullScaleLevel when the parameter's
        /// channel is in use. A sender that is not an IParameter, and any other change kind, get
        /// nothing beyond the base call.
        /// </summary>
        protected override void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // Because the channel comes from the parameter name, one handler can serve
                        // either channel's full-scale parameter. Both channels write the same
                        // machine property, so the last change from a used channel wins.
                        TChannels channel = Model.GetChannel(parameter.Name);
                        // Example: a Value change to 130.0 on a parameter whose channel is unused
                        // is ignored here, while the same change on a used channel sets the
                        // machine's FullScaleLevel to 130.0.
                        if (model.ValidChannelUsed(channel))
                        {
                            ((MeasurementMachineNMT)measurementMachine).FullScaleLevel = parameter.ValueDouble;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by BaseApp and optionally releases the 
        /// managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; 
        /// false to release only unmanaged resources.</param>
        /// <remarks>
        /// This method is called by the public <see cref="ModelBase.Dispose">Dispose</see>
        /// method and the finalizer. The Dispose method is called when the object gets 
        /// terminated or, when used with using, when the using block gets exited.  
        /// When called from Dispose, the parameter disposing will be True.
        /// When called from the finalizer, the parameter disposing will be False.</remarks>
        protected override void Dispose(bool disposing)
        {
            // Disposed by user, if not already disposed by user, 
            // the destructor will pass false as disposing parameter
            if (!disposed)
            {
                // The machine is disposed and the field nulled only on the Dispose path; on the
                // finalizer path it is left alone and only the base cleanup runs. After disposal,
                // SystemRestartWorker tests measurementMachine for null and ConfirmChange2 throws
                // ArgumentNullException when it is null.
                if (disposing && measurementMachine != null)
                {
                    ((MeasurementMachineNMT)measurementMachine).Dispose();
                    measurementMachine = null;
                }

                // Finally, dispose the Model
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Public_Overrides

        /// <summary>
        /// Checks a new storage device before the switch. A null StorageDevice goes straight to the
        /// base check, and so does a device named main once it passes the IsValid test. Any other
        /// device must be valid, ready and writable, must pass the streamer disk-space check, and
        /// then LC must return true. The validity, ready and read-only failures each show an error
        /// popup and return false.
        /// </summary>
        public override bool ConfirmChange2(IPersistentDataDevice currentDevice, IPersistentDataDevice newDevice)
        {
            PRIROLOR.BasicEnv.Storage.IStorageDevice device = newDevice.StorageDevice;
            if (device != null)
            {
                if (!newDevice.IsValid)
                {
                    model.QueryUser(model.Localization.GetString("GUI.DeviceNotValid"), PopUpButtons.Ok, PopUpSeverity.Error);
                    return false;
                }
                // The name comparison is an exact, case-sensitive string match against main.
                if (device.Name != "main")
                {
                    if (!device.IsReady)
                    {
                        model.QueryUser(model.Localization.GetString("GUI.StorageDeviceNotReady"), PopUpButtons.Ok, PopUpSeverity.Error);
                        return false;
                    }
                    if (device.IsReadOnly)
                    {
                        model.QueryUser(model.Localization.GetString("GUI.StorageDeviceReadOnly"), PopUpButtons.Ok, PopUpSeverity.Error);
                        return false;
                    }
                    // The cast yields null only when measurementMachine is null, for example after
                    // Dispose, and that case throws ArgumentNullException instead of returning
                    // false.
                    MeasurementMachineNMT mm = (MeasurementMachineNMT)measurementMachine;
                    if (mm == null)
                    {
                        throw new ArgumentNullException("MeasurementMachineNMT");
                    }
                    // && short-circuits, so LC runs only when the disk-space check passes; a
                    // device not named main never reaches base.ConfirmChange2.
                    return mm.StreamerDiskSpaceCheck(device) && mm.LC();
                }
            }
            return base.ConfirmChange2(currentDevice, newDevice);
        }

        /// <summary>
        /// Reacts to a job switch according to ServiceState and the new device. In the Init state a
        /// streamer is created on the device path and shared with the slow display buffer;
        /// otherwise a device named main sets DiskRemoved with an insert-disk message, and any
        /// other device resumes the streamer. In every case the method ends with
        /// base.CurrentDeviceChanged on the old and new job devices, so job, newJob and
        /// newJob.Device must be non-null.
        /// </summary>
        public override bool CurrentJobChanged(IPersistentDataJob job, IPersistentDataJob newJob)
        {
            PRIROLOR.BasicEnv.Storage.IStorageDevice device = newJob.Device.StorageDevice;
            if (device != null)
            {
                // Unboxing Value to NMTServiceStates requires the ServiceState output parameter
                // created in CreateExtraNoSaveParameters to hold an NMTServiceStates value.
                if ((NMTServiceStates)this.model.OutputParameters["ServiceState"].Value == NMTServiceStates.Init)
                {
                    MeasurementMachineNMT mm = (MeasurementMachineNMT)measurementMachine;
                    if (mm == null)
                    {
                        throw new ArgumentNullException("MeasurementMachineNMT");
                    }
                    // CreateStreamer receives the device path, true and the model's SlmGeneration.
                    // The new streamer replaces NoiseAcquisition and is handed to the display
                    // buffer at the end of this branch, so both refer to the same object.
                    mm.NoiseAcquisition = mm.CreateStreamer(device.DevicePath, true, this.model.SlmGeneration);
                    NMTDisplayBuffer nmtDisplayBuffer = (NMTDisplayBuffer)mm.SlowDisplayBuffer;
                    if (nmtDisplayBuffer == null)
                    {
                        throw new ArgumentNullException("SlowDisplayBuffer");
                    }
                    this.model.OutputParameters["ServiceState"].Value = NMTServiceStates.Init;
                    this.model.OutputParameters["ServiceMessage"].ValueString = this.model.Localization.GetString("GUI.NMT.Service.Ready");
                    nmtDisplayBuffer.NoiseAcquisition = mm.NoiseAcquisition;
                }
                else if (device.Name == "main")
                {
                    // The insert-disk text is a format string whose {0} is filled with the text of
                    // the serial-number setup parameter.
                    this.model.OutputParameters["ServiceState"].Value = NMTServiceStates.DiskRemoved;
                    this.model.OutputParameters["ServiceMessage"].ValueString = string.Format(this.model.Localization.GetString("GUI.NMT.Service.InsertNewDisk"), this.model.SetupParameters["BKSerialNumber"].Text());
                }
                else
                {
                    ((MeasurementMachineNMT)measurementMachine).ResumeStreamer();
                }
            }
            return base.CurrentDeviceChanged(job.Device, newJob.Device);
        }

        /// <summary>
        /// Runs on the thread pool for SystemRestart. It shows the message, pauses with the
        /// platform Sleep, and then resets through the machine, or through NMTStreamer.Restart when
        /// the machine is null.
        /// </summary>
        private void SystemRestartWorker(object state)
        {
            // state must be a string: any other object makes the cast throw InvalidCastException,
            // while null passes through as a null message.
            string msg = (string)state;
            ((Model)this.model).ShowMessage(msg, PopUpSeverity.Information, 5);
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(5000);
            MeasurementMachineNMT mm = (MeasurementMachineNMT)measurementMachine;
            // measurementMachine is read once into mm, so the null test and the Reset call use the
            // same reference even if Dispose clears the field in the meantime.
            if (mm != null)
            {
                mm.Reset(msg);
            }
            else
            {
                NMTStreamer.Restart.Reset(msg);
            }
        }

        /// <summary>
        /// Queues the restart and returns at once, so the caller is not held up by the message or
        /// the pause, and an exception inside the worker does not reach this caller.
        /// </summary>
        public override void SystemRestart(string message)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(SystemRestartWorker), message);
        }

        /// <summary>
        /// Always agrees to a system restart without asking the user.
        /// </summary>
        public override bool ConfirmSystemRestart()
        {
            return true;
        }
        #endregion

    }
}
