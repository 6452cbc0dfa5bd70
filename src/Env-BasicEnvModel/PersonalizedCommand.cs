/*
 * These are small command classes, each built on BasicEnvModelCommand with a command name, the
 * template model support and the measurement machine. Each Execute overload passes the request to
 * the measurement machine, the project store or a separate SI template model. Several commands
 * attach Update to the "MeasState" output parameter's AfterChange event in their constructor and
 * detach it in Dispose, so Dispose must be called for them to let go of the model. Commands that
 * need a project use the current project, or the temporary project when there is no current one.
 * They pick a function by name: T2, or the "BAFunction" setup value for BA and dual-channel BA
 * templates.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using System;
using System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region MeasurementModelCommands

    /// <summary>
    /// Resets the measurement. For RT, BA and dual-channel BA templates it first checks for stored
    /// data and may ask the user before resetting the project.
    /// </summary>
    internal class ResetCommand : BasicEnvModelCommand
    {
        /// <summary>
        /// Subscribing here makes the command re-evaluate its state whenever "MeasState" changes.
        /// Dispose removes the same handler.
        /// </summary>
        public ResetCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("Reset", model, measMachine)
        {
            model.OutputParameters["MeasState"].AfterChange += Update;
        }

        public override void Execute()
        {
            // The template type decides what must happen before measMachine.Reset. Any case that
            // returns early skips the machine reset entirely.
            switch (model.TemplateModel.TemplateTypeName)
            {
                case ModelManager.RT:
                case ModelManager.BA:              
                case ModelManager.DUAL_CHBA:
                    // The `as` cast gives null when the chosen project does not implement
                    // IPersistentDataFunctionProject. The whole check is then skipped and the code
                    // falls through to measMachine.Reset.
                    IPersistentDataFunctionProject tmpProject = (model.CurrentProject != null) ? model.CurrentProject as IPersistentDataFunctionProject : model.TemporaryProject as IPersistentDataFunctionProject;

                    if (tmpProject != null)
                    {
                        // dataFound turns true at the first relation in any function that has data
                        // and is not temporary.
                        bool dataFound = false;
                        foreach (IPersistentDataFunction function in tmpProject.Functions)
                        {
                            foreach (IPersistentDataRelation relation in function.Relations)
                            {
                                if (relation.HasData && !relation.Temporary)
                                {
                                    dataFound = true;
                                    // This break only leaves the inner relation loop. The check
                                    // after it stops the outer function loop, so the scan ends at
                                    // the first match.
                                    break;
                                }
                            }
                            if (dataFound) break;
                        }

                        //Do not rest if the active project has data
                        BACalculation.SuppFunc baFunction = BACalculation.SuppFunc.T2;
                        // RT templates always check the T2 function. The other two types read the
                        // selected function from the "BAFunction" setup parameter, whose value is
                        // cast to SuppFunc.
                        if (model.TemplateModel.TemplateTypeName != ModelManager.RT)
                        {
                            baFunction = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
                        }
                        bool activeRelDataFound = false;
                        // Functions is indexed by the function's name as a string. The loop looks
                        // only for a relation marked Temporary, regardless of whether it has data.
                        foreach (IPersistentDataRelation relation in tmpProject.Functions[baFunction.ToString()].Relations)
                        {
                            if (relation.Temporary)
                            {
                                activeRelDataFound = true;
                                break;
                            }
                        }
                        // When the active function holds a temporary relation, nothing else runs
                        // here and control goes straight to measMachine.Reset.
                        if (activeRelDataFound) // data present => will be archived
                        {
                        }
                        else
                        {
                            // Without a temporary relation, the reset goes ahead only if saved
                            // data exists and a temporary project is present. Otherwise the user
                            // gets NoFunction feedback and the machine is not reset.
                            if ((dataFound) && (model.TemporaryProject != null))
                            {
                                // Answering No returns without touching the project or the
                                // machine. Answering Yes resets the project with forced archiving
                                // and then falls through to measMachine.Reset.
                                if (model.QueryUser(model.Localization.GetString("GUI.Warning.ResetProjectWithSavedData"),
                                    PopUpButtons.YesAndNo, PopUpSeverity.Information) == PopUpAnswer.Yes)
                                {
                                    // For RT, the receiver and source folders of the current
                                    // project's T2 function are copied into the temporary
                                    // project's storage folder before it is reset.
                                    if (model.TemplateModel.TemplateTypeName == ModelManager.RT)
                                    {
                                        // This reads from CurrentProject directly rather than from
                                        // tmpProject.
                                        IPersistentDataReceiverCollection receivers = ((IPersistentDataFunctionProject)model.CurrentProject).Functions[BACalculation.SuppFunc.T2.ToString()].Receivers;
                                        foreach (IPersistentDataReceiver receiver in receivers)
                                        {
                                            // Receiver folders are looked up by the receiver name
                                            // plus ".R". A null result means the folder is
                                            // missing, so only missing folders are copied and
                                            // existing ones are kept.
                                            IStorageFolder receiverFolder = model.TemporaryProject.StorageFolder.GetFolder(receiver.Name + ".R");
                                            if (receiverFolder == null)
                                            {
                                                receiver.StorageFolder.CopyTo(model.TemporaryProject.StorageFolder);
                                            }
                                        }

                                        IPersistentDataSourceCollection sources = ((IPersistentDataFunctionProject)model.CurrentProject).Functions[BACalculation.SuppFunc.T2.ToString()].Sources;
                                        foreach (IPersistentDataSource source in sources)
                                        {
                                            // Source folders use the ".S" suffix, with the same
                                            // copy-only-if-missing rule as receivers.
                                            IStorageFolder sourceFolder = model.TemporaryProject.StorageFolder.GetFolder(source.Name + ".S");
                                            if (sourceFolder == null)
                                            {
                                                source.StorageFolder.CopyTo(model.TemporaryProject.StorageFolder);
                                            }
                                        }
                                    }
                                    //Reset the project but force the archiving to have the default message also for the RT special case
                                    model.ResetProject(true);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else
                            {
                                measMachine.GUIFeedBack(FeedBack.NoFunction);
                                return;
                            }
                        }
                    }
                    break;
                // SI templates need a current template. Without one the user gets NoFunction
                // feedback and the machine is not reset.
                case ModelManager.SI:
                    if (model.CurrentTemplate == null)
                    {
                        measMachine.GUIFeedBack(FeedBack.NoFunction);
                        return;
                    }
                    break;
                default:
                    // Every other template type resets the project without forced archiving and no
                    // user prompt.
                    model.ResetProject(false);
                    break;
            }

            // Reached after every case that breaks out of the switch, including the
            // temporary-relation case and the Yes answer.
            measMachine.Reset();
        }

        public override void Dispose()
        {
            model.OutputParameters["MeasState"].AfterChange -= Update;
        }
    }

    /// <summary>
    /// Resets the RT part of the machine. For templates other than RT, it first resets the project
    /// without forced archiving.
    /// </summary>
    internal class ResetRTCommand : BasicEnvModelCommand
    {
        public ResetRTCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("ResetRT", model, measMachine)
        {
            model.OutputParameters["MeasState"].AfterChange += Update;
        }

        public override void Execute()
        {
            // An RT template keeps its project here and only the machine's RT state is reset.
            if (model.TemplateModel.TemplateTypeName != ModelManager.RT)
            {
                model.ResetProject(false);
            }
            measMachine.ResetRT();
        }

        public override void Dispose()
        {
            model.OutputParameters["MeasState"].AfterChange -= Update;
        }
    }

    /// <summary>
    /// Resets the BA part of the machine. For templates that are neither BA nor dual-channel BA, it
    /// first resets the project without forced archiving.
    /// </summary>
    internal class ResetBACommand : BasicEnvModelCommand
    {
        public ResetBACommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("ResetBA", model, measMachine)
        {
            model.OutputParameters["MeasState"].AfterChange += Update;
        }

        public override void Execute()
        {
            if ((model.TemplateModel.TemplateTypeName != ModelManager.BA)
            && (model.TemplateModel.TemplateTypeName != ModelManager.DUAL_CHBA))
            {
                model.ResetProject(false);
            }
            measMachine.ResetBA();
        }

        /// <summary>
        /// The command always reports itself as enabled, whatever the base class would decide.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
            model.OutputParameters["MeasState"].AfterChange -= Update;
        }
    }

    /// <summary>
    /// Toggles between pausing and continuing; the machine's PauseContinue decides which. The
    /// command stays enabled and is refreshed on "MeasState" changes.
    /// </summary>
    internal class PauseCommand : BasicEnvModelCommand
    {
        public PauseCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("Pause", model, measMachine)
        {
            model.OutputParameters["MeasState"].AfterChange += Update;
        }

        public override void Execute()
        {
            measMachine.PauseContinue();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
            model.OutputParameters["MeasState"].AfterChange -= Update;
        }
    }

    /// <summary>
    /// Forwards a back-erase request to the machine. This command does not subscribe to
    /// "MeasState", so it needs no Dispose override.
    /// </summary>
    internal class BackEraseCommand : BasicEnvModelCommand
    {
        public BackEraseCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("BackErase", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.BackErase();
        }
    }

    /// <summary>
    /// Forwards an event request to the machine with no argument.
    /// </summary>
    internal class EventCommand : BasicEnvModelCommand
    {
        public EventCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("Event", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.Event();
        }
    }

    /// <summary>
    /// Forwards a light event request to the machine with no argument.
    /// </summary>
    internal class LightEventCommand : BasicEnvModelCommand
    {
        public LightEventCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("LightEvent", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.LightEvent();
        }
    }

    /// <summary>
    /// Registered under the name "SoundMarker". It passes a start and end time to the logging sound
    /// level machine.
    /// </summary>
    internal class SoundDragSelectCommand : BasicEnvModelCommand
    {
        public SoundDragSelectCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("SoundMarker", model, measMachine)
        {
        }

        /// <summary>
        /// Only this time-range overload is overridden. The machine must be a
        /// MeasurementMachineLoggingSLM, or the direct cast throws InvalidCastException.
        /// </summary>
        public override void Execute(DateTimeZone startTime, DateTimeZone endTime)
        {
            ((MeasurementMachineLoggingSLM)measMachine).SoundDragSelect(startTime, endTime);
        }
    }

    /// <summary>
    /// Moves to the previous marker. The machine must be a MeasurementMachineLoggingSLM for the
    /// cast to succeed.
    /// </summary>
    internal class PreviousMarkerCommand : BasicEnvModelCommand
    {
        public PreviousMarkerCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("PreviousMarker", model, measMachine)
        {
        }

        public override void Execute()
        {
            ((MeasurementMachineLoggingSLM)measMachine).PreviousMarker();
        }
    }

    /// <summary>
    /// Moves to the next marker. The same MeasurementMachineLoggingSLM requirement applies.
    /// </summary>
    internal class NextMarkerCommand : BasicEnvModelCommand
    {
        public NextMarkerCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NextMarker", model, measMachine)
        {
        }

        public override void Execute()
        {
            ((MeasurementMachineLoggingSLM)measMachine).NextMarker();
        }
    }

    /// <summary>
    /// Steps back one relation on whichever machine type matches the template.
    /// </summary>
    internal class PreviousRelationCommand : BasicEnvModelCommand
    {
        public PreviousRelationCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("PreviousRelation", model, measMachine)
        {
        }

        public override void Execute()
        {
            // Each template type is paired with its own machine class. Any other template type
            // does nothing, so the command is harmless there.
            switch (model.TemplateModel.TemplateTypeName)
            {
                case ModelManager.DUAL_CHBA:
                    ((MeasurementMachineDualChBA)measMachine).PreviousRelation();
                    break;
                case ModelManager.BA:
                    ((MeasurementMachineBA)measMachine).PreviousRelation();
                    break;
                case ModelManager.RT:
                    ((MeasurementMachineReverberationTime)measMachine).PreviousRelation();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Steps forward one relation, using the same template-to-machine pairing as
    /// PreviousRelationCommand.
    /// </summary>
    internal class NextRelationCommand : BasicEnvModelCommand
    {
        public NextRelationCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NextRelation", model, measMachine)
        {
        }

        public override void Execute()
        {
            switch (model.TemplateModel.TemplateTypeName)
            {
                case ModelManager.DUAL_CHBA:
                    ((MeasurementMachineDualChBA)measMachine).NextRelation();
                    break;
                case ModelManager.BA:
                    ((MeasurementMachineBA)measMachine).NextRelation();
                    break;
                case ModelManager.RT:
                    ((MeasurementMachineReverberationTime)measMachine).NextRelation();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Steps the frequency back. The parameterless form works on any MeasurementMachineBase.
    /// </summary>
    internal class PreviousFrequencyCommand : BasicEnvModelCommand
    {
        public PreviousFrequencyCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("PreviousFrequency", model, measMachine)
        {
        }

        public override void Execute()
        {
            ((MeasurementMachineBase)measMachine).PreviousFrequency();
        }
        /// <summary>
        /// The object overload only acts on an SI machine, which takes the argument. For any other
        /// machine it silently does nothing.
        /// </summary>
        public override void Execute(object anObject)
        {
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).PreviousFrequency(anObject);
            }
        }
    }

    /// <summary>
    /// Steps the frequency forward, with the same split between the parameterless and object
    /// overloads as PreviousFrequencyCommand.
    /// </summary>
    internal class NextFrequencyCommand : BasicEnvModelCommand
    {
        public NextFrequencyCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NextFrequency", model, measMachine)
        {
        }

        public override void Execute()
        {
            ((MeasurementMachineBase)measMachine).NextFrequency();
        }
        public override void Execute(object anObject)
        {
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).NextFrequency(anObject);
            }
        }
    }

    /// <summary>
    /// Sets a value domain from two strings on BA or reverberation-time machines.
    /// </summary>
    internal class AdjustFrequencyDomainCommand : BasicEnvModelCommand
    {
        public AdjustFrequencyDomainCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("AdjustFrequencyDomain", model, measMachine)
        {
        }

        /// <summary>
        /// Does nothing. Only the object overload carries the domain.
        /// </summary>
        public override void Execute()
        {
            // dummy method because of the override
        }
        /// <summary>
        /// The argument must be a string array. Any other non-null type makes the cast throw. A
        /// null argument, an array not of length 2, or a machine that is neither BA nor RT leaves
        /// everything unchanged.
        /// </summary>
        public override void Execute(object anObject)
        {
            if (anObject != null)
            {
                string[] domain = (string[])anObject;
                if (domain != null)
                {
                    // Element 0 and element 1 are passed to SetValueDomain in that order, as its
                    // first and second arguments.
                    if (domain.Length == 2)
                    {
                        if (this.measMachine is MeasurementMachineBA)
                        {
                            ((MeasurementMachineBA)this.measMachine).SetValueDomain(domain[0], domain[1]);
                        }
                        else if (this.measMachine is MeasurementMachineReverberationTime)
                        {
                            ((MeasurementMachineReverberationTime)this.measMachine).SetValueDomain(domain[0], domain[1]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a new source to the active function of the current or temporary project. In
    /// fixed-position mode it also creates that source's receivers.
    /// </summary>
    internal class AddSourceCommand : BasicEnvModelCommand
    {
        public AddSourceCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("AddSource", model, measMachine)
        {
        }

        /// <summary>
        /// Does nothing when neither project implements IPersistentDataFunctionProject.
        /// </summary>
        public override void Execute()
        {
            IPersistentDataFunctionProject tmpProject = (model.CurrentProject != null) ? model.CurrentProject as IPersistentDataFunctionProject : model.TemporaryProject as IPersistentDataFunctionProject;

            if (tmpProject != null)
            {
                // The default function is T2. BA and dual-channel BA templates use the string form
                // of the "BAFunction" setup value instead, so that value's ToString must match a
                // key in Functions.
                string funcName = BACalculation.SuppFunc.T2.ToString();
                if (this.model.TemplateModel.TemplateTypeName == ModelManager.BA ||
                    this.model.TemplateModel.TemplateTypeName == ModelManager.DUAL_CHBA)
                    funcName = this.model.SetupParameters["BAFunction"].Value.ToString();

                // Add a new source
                IPersistentDataSourceReceiverNode source = tmpProject.Functions[funcName].CreateSource(tmpProject.Functions[funcName].GenerateSourceName());
                // Create all position if in "not all positions" mode
                bool allPositions = ((MeasAllPos)this.model.SetupParameters["MeasAllPos"].Value == MeasAllPos.on);
                // With "MeasAllPos" not on, NoPosPerSource receivers are created and tied to the
                // new source by its name. For example, a value of 3 gives three receivers with
                // generated names, and 0 or less gives none.
                if (!allPositions)
                {
                    int noPosPerSource = this.model.SetupParameters["NoPosPerSource"].ValueInt32;
                    for (int i = 0; i < noPosPerSource; i++)
                    {
                        tmpProject.Functions[funcName].CreateReceiver(tmpProject.Functions[funcName].GenerateReceiverName(), source.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Same as the parameterless form, and then stores the given location on the new source.
        /// </summary>
        public override void Execute(string location)
        {
            IPersistentDataFunctionProject tmpProject = (model.CurrentProject != null) ? model.CurrentProject as IPersistentDataFunctionProject : model.TemporaryProject as IPersistentDataFunctionProject;

            if (tmpProject != null)
            {
                string funcName = BACalculation.SuppFunc.T2.ToString();
                if (this.model.TemplateModel.TemplateTypeName == ModelManager.BA ||
                    this.model.TemplateModel.TemplateTypeName == ModelManager.DUAL_CHBA)
                    funcName = this.model.SetupParameters["BAFunction"].Value.ToString();

                // Add a new source
                IPersistentDataSourceReceiverNode source = tmpProject.Functions[funcName].CreateSource(tmpProject.Functions[funcName].GenerateSourceName());
                // Create all position if in "not all positions" mode
                bool allPositions = ((MeasAllPos)this.model.SetupParameters["MeasAllPos"].Value == MeasAllPos.on);
                if (!allPositions)
                {
                    int noPosPerSource = this.model.SetupParameters["NoPosPerSource"].ValueInt32;
                    for (int i = 0; i < noPosPerSource; i++)
                    {
                        tmpProject.Functions[funcName].CreateReceiver(tmpProject.Functions[funcName].GenerateReceiverName(), source.Name);
                    }
                }
                // The location is set only after the receivers have been created, and only on the
                // source, not on its receivers.
                source.Location = location;
            }
        }
    }

    /// <summary>
    /// Adds one receiver with a generated name to the active function. It is not tied to any
    /// source.
    /// </summary>
    internal class AddReceiverCommand : BasicEnvModelCommand
    {
        public AddReceiverCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("AddReceiver", model, measMachine)
        {
        }

        public override void Execute()
        {
            IPersistentDataFunctionProject tmpProject = (model.CurrentProject != null) ? model.CurrentProject as IPersistentDataFunctionProject : model.TemporaryProject as IPersistentDataFunctionProject;

            if (tmpProject != null)
            {
                string funcName = BACalculation.SuppFunc.T2.ToString();
                if (this.model.TemplateModel.TemplateTypeName == ModelManager.BA ||
                    this.model.TemplateModel.TemplateTypeName == ModelManager.DUAL_CHBA)
                    funcName = this.model.SetupParameters["BAFunction"].Value.ToString();

                tmpProject.Functions[funcName].CreateReceiver(tmpProject.Functions[funcName].GenerateReceiverName());
            }
        }
        /// <summary>
        /// Same as the parameterless form, and then stores the given location on the created
        /// receiver.
        /// </summary>
        public override void Execute(string location)
        {
            IPersistentDataFunctionProject tmpProject = (model.CurrentProject != null) ? model.CurrentProject as IPersistentDataFunctionProject : model.TemporaryProject as IPersistentDataFunctionProject;

            if (tmpProject != null)
            {
                string funcName = BACalculation.SuppFunc.T2.ToString();
                if (this.model.TemplateModel.TemplateTypeName == ModelManager.BA ||
                    this.model.TemplateModel.TemplateTypeName == ModelManager.DUAL_CHBA)
                    funcName = this.model.SetupParameters["BAFunction"].Value.ToString();

                IPersistentDataSourceReceiverNode receiver = tmpProject.Functions[funcName].CreateReceiver(tmpProject.Functions[funcName].GenerateReceiverName());
                receiver.Location = location;
            }
        }
    }

    /// <summary>
    /// Switches the noise generator on or off. It also manages the frontend's analog output so that
    /// the output is on before the generator starts and stays on until the generator has stopped.
    /// </summary>
    internal class NoiseGenerator : BasicEnvModelCommand
    {
        public NoiseGenerator(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NoiseGenerator", model, measMachine)
        {
        }
        /// <summary>
        /// Does nothing. The switch state arrives through the object overload.
        /// </summary>
        public override void Execute()
        {
            // dummy method because of the override
        }
        /// <summary>
        /// state must be a boxed bool. Null or any other type makes the unboxing throw.
        /// </summary>
        public override void Execute(object state)
        {
            // The machine must derive from MeasurementMachineBase. Without a frontend the command
            // does nothing at all, including the SetNoiseGenerator call.
            FrontendBase frontend = ((MeasurementMachineBase)this.measMachine).Frontend;
            if (frontend != null)
            {
                if ((bool)state)
                {
                    // Switch the generator on first (if setups claims so) and then apply the option to the Frontend
                    ((MeasurementMachineBase)this.measMachine).Frontend.Settings.AnalogOutputOn = true;
                }

                // Apply the setting to CurrentSetup
                ((MeasurementMachineBase)this.measMachine).SetNoiseGenerator((bool)state);

                if (!(bool)state)
                {
                    // Switch the generator off last (if setup claims so)
                    ((MeasurementMachineBase)this.measMachine).Frontend.Settings.AnalogOutputOn = false;
                }
            }
        }
    }

    /// <summary>
    /// Forwards a zoom-out request to the machine and is always enabled.
    /// </summary>
    internal class ZoomOut : BasicEnvModelCommand
    {
        public ZoomOut(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("ZoomOut", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.ZoomOut();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

    }

    /// <summary>
    /// Forwards a request to clear the zoom to the machine and is always enabled.
    /// </summary>
    internal class NoZoom : BasicEnvModelCommand
    {
        public NoZoom(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NoZoom", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.NoZoom();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

    }

    /// <summary>
    /// Registered as "AlignCurrent". It asks the machine to align with its reference and is always
    /// enabled.
    /// </summary>
    internal class AlignCommand : BasicEnvModelCommand
    {
        public AlignCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("AlignCurrent", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.AlignWithReference();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Empty because this command never subscribes to "MeasState", so there is nothing to
        /// detach.
        /// </summary>
        public override void Dispose()
        {
        }
    }

    internal class SpectrumTypeCommand : BasicEnvModelCommand
    {
        public SpectrumTypeCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("SpectrumType", model, measMachine)
        {
        }

        /// <summary>
        /// Passes the spectrum type string to the machine unchanged. This command overrides only
        /// the string overload.
        /// </summary>
        public override void Execute(string spectrumType)
        {
            measMachine.SelectedSpectrumType(spectrumType);
        }
    }

    #region NMTCommands

    /// <summary>
    /// Clears the NMT data status. The machine must be a MeasurementMachineNMT for the cast to
    /// succeed.
    /// </summary>
    internal class NMTDataStatusClearCommand : BasicEnvModelCommand
    {
        public NMTDataStatusClearCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NMTDataStatusClear", model, measMachine)
        {
        }
        public override void Execute()
        {
            ((MeasurementMachineNMT)measMachine).DataStatusClear();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Empty because no event handler was attached in the constructor.
        /// </summary>
        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// Mounts the current device's storage and then resumes the NMT streamer.
    /// </summary>
    internal class NMTResumeStreamerCommand : BasicEnvModelCommand
    {
        public NMTResumeStreamerCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NMTResumeStreamer", model, measMachine)
        {
        }
        public override void Execute()
        {
            // A return value other than 1 from Mount shows an error popup with an OK button. The
            // streamer is resumed afterwards either way.
            if (DiskToolsWrapper.Mount(this.model.CurrentDevice.StorageDevice.DevicePath) != 1)
            {
                this.model.QueryUser(this.model.Localization.GetString("GUI.NMT.Service.MountFailed"), PopUpButtons.Ok, PopUpSeverity.Error);
            }
            ((MeasurementMachineNMT)measMachine).ResumeStreamer();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// Pauses the NMT streamer. The machine must be a MeasurementMachineNMT for the cast to
    /// succeed.
    /// </summary>
    internal class NMTPauseStreamerCommand : BasicEnvModelCommand
    {
        public NMTPauseStreamerCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("NMTPauseStreamer", model, measMachine)
        {
        }
        public override void Execute()
        {
            ((MeasurementMachineNMT)measMachine).PauseStreamer();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// Forwards the switch request through the IMeasurementMachine interface, so it works with any
    /// machine type and needs no cast.
    /// </summary>
    internal class MatronSwitchCommand : BasicEnvModelCommand
    {
        public MatronSwitchCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base("MatronSwitch", model, measMachine)
        {
        }

        public override void Execute()
        {
            measMachine.MatronSwitch();
        }

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
            
        }
    }

    #endregion

    #region SICommands

    /// <summary>
    /// Moves the SI surface to its next segment.
    /// </summary>
    internal class NextSegmentCommand : BasicEnvModelCommand
    {
        /// <summary>
        /// Holds the SI template model passed to the constructor, separate from the model support.
        /// It must be an SIModel, or the casts in Execute throw.
        /// </summary>
        private ITemplateModel tModel;

        public NextSegmentCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("NextSegment", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute()
        {
            ((SIModel)tModel).GoToNextSegment();
        }

    }

    /// <summary>
    /// Moves the SI surface to its previous segment through the stored template model.
    /// </summary>
    internal class PreviousSegmentCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public PreviousSegmentCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("PreviousSegment", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute()
        {
            ((SIModel)tModel).GoToPreviousSegment();
        }

    }

    /// <summary>
    /// Sets the current segment of the current SI surface, either from a row and column or from one
    /// packed number.
    /// </summary>
    internal class SetCurrentSegmentCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public SetCurrentSegmentCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("SetCurrentSegment", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute(int row, int column)
        {
            ((SIModel)tModel).TotalSurface.CurrentSurface.CurrentSegment = new GridCoordinates(row, column);
        }
        /// <summary>
        /// The string holds one integer with the row in the upper part and the column in the lower
        /// part. For example, "131077" gives row 2 (131077 / 65536) and column 5 (131077 % 65536).
        /// A non-numeric string makes int.Parse throw FormatException.
        /// </summary>
        public override void Execute(string newPosition)
        {
            int newpos = int.Parse(newPosition);
            int row = newpos / 65536;
            int column = newpos % 65536;
            ((SIModel)tModel).TotalSurface.CurrentSurface.CurrentSegment = new GridCoordinates(row, column);
        }
    }

    /// <summary>
    /// Sets the current surface's rows and then its columns, as two separate property assignments.
    /// </summary>
    internal class SetRowsAndColumnsCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public SetRowsAndColumnsCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("SetRowsAndColumns", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute(int rows, int columns)
        {
            ((SIModel)tModel).TotalSurface.CurrentSurface.Rows = rows;
            ((SIModel)tModel).TotalSurface.CurrentSurface.Columns = columns;
        }
    }

    /// <summary>
    /// Sets the step pattern of the current surface. The argument must be a boxed SegmentOrder.
    /// </summary>
    internal class SetPatternCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public SetPatternCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("SetPattern", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute(Object pattern)
        {
            ((SIModel)tModel).TotalSurface.CurrentSurface.StepPattern = (SegmentOrder)pattern;
        }
    }

    /// <summary>
    /// Excludes or includes the segment at the cursor position on the SI model.
    /// </summary>
    internal class ExcludeSegmentCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public ExcludeSegmentCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("ExcludeSegment", model, measMachine)
        {
            tModel = tempModel;
        }
        /// <summary>
        /// Any non-zero exclude value means true, so 0 includes the segment and, for example, 1 or
        /// -1 excludes it.
        /// </summary>
        public override void Execute(int cursorPos, int exclude)
        {
            ((SIModel)tModel).ExcludeSegment(cursorPos, (exclude == 0 ? false : true));
        }
    }

    /// <summary>
    /// Passes a cursor position and an integer action code to the SI model unchanged. The model
    /// interprets the action.
    /// </summary>
    internal class ManipulateSegmentCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public ManipulateSegmentCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("ManipulateSegment", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute(int cursorPos, int action)
        {
            ((SIModel)tModel).ManipulateSegment(cursorPos, action);
        }
    }

    /// <summary>
    /// Forwards two integers to the SI model's setup parameter query. This command does not
    /// interpret them.
    /// </summary>
    internal class QuerySetupParametersCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public QuerySetupParametersCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("QuerySetupParameters", model, measMachine)
        {
            tModel = tempModel;
        }
        public override void Execute(int int1, int int2)
        {
            ((SIModel)tModel).QuerySetupParameters(int1, int2);
        }
    }

    /// <summary>
    /// Asks the SI model for segment data of a surface.
    /// </summary>
    internal class QuerySegmentDataCommand : BasicEnvModelCommand
    {
        private ITemplateModel tModel;

        public QuerySegmentDataCommand(ITemplateModelSupport model, IMeasurementMachine measMachine, ITemplateModel tempModel)
            : base("QuerySegmentData", model, measMachine)
        {
            tModel = tempModel;
        }

        /// <summary>
        /// The second argument is passed to QuerySegmentData as it is.
        /// </summary>
        public override void Execute(int surface, int dummy)
        {
            ((SIModel)tModel).QuerySegmentData(surface, dummy);
        }
    }
    #endregion
    #endregion
}
