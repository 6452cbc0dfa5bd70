/*
 * Lets a user edit single entries of stored measurement arrays by hand, and handles a few setup
 * changes for a measurement machine. When a manual-data parameter changes,
 * UpdateManualData_AfterChange loads the function's "Data" recording, changes one index in each
 * selected array, and writes the recording back. In swap mode it also loads a "DataManual"
 * recording in the same folder, which holds the values that were replaced so that a later call can
 * exchange them back. The two CreateShadowParametersClone methods build the first contents of that
 * recording. After the write, the edited arrays are copied into the template model's room or save
 * collections, and relation parameters are reloaded if the change asks for it. The other members
 * set unit conversion objects for both input channels, pass on a DSP bandwidth, and apply sound
 * recording mode changes.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Event handler for a parameter whose Value is a CalculationSupport.ManualData. It
        /// requires a working project in model.SetupParameters and throws without one. It reads the
        /// main recording, edits index md.frequencyIndex of each array named in param, writes the
        /// shadow recording (swap mode only) and then the main recording, and finally mirrors the
        /// result into the template model.
        /// </summary>
        private void UpdateManualData_AfterChange(Object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.ParameterChange change = eventArgs.Part;
            // Any change part other than Value returns at once, with nothing read or written.
            if (change != Platform.Utility.ParameterChange.Value)
            {
                return;
            }

            // The sender must be the IParameter that holds the ManualData; any other sender leaves
            // parameter null, and the cast below then throws.
            IParameter parameter = sender as IParameter;
            IPersistentDataFunctionProject project = (model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject);
            if (project == null)
            {
                throw new InvalidOperationException("MeasurementMachineBA.UpdateManualData_AfterChange - no working project");
            }

            CalculationSupport.ManualData md = (CalculationSupport.ManualData)parameter.Value;
            string alternativename = Application.Model.RemoveChannelName(md.name);
            int frequencies;
            string[] param;
            // A name starting with "T" is handled as a T20/T30 pair, so both arrays get the same
            // edit. Any other name is a single entry. Example: "T30" gives param = {"T30", "T20"},
            // and "Leq" gives {"Leq"}. Replace changes every occurrence of the substring.
            if (alternativename.StartsWith("T"))
            {
                frequencies = 2;
                param = new string[frequencies];
                param[0] = alternativename;
                if (alternativename.StartsWith("T20"))
                {
                    param[1] = alternativename.Replace("T20", "T30");
                }
                else
                {
                    param[1] = alternativename.Replace("T30", "T20");
                }
            }
            else
            {
                frequencies = 1;
                param = new string[frequencies];
                param[0] = alternativename;
            }

            // The channel and the room-average flag both come from the full name, not from the
            // name with the channel removed. The flag is set whenever "RoomAverage" appears
            // anywhere in that name.
            TChannels channel = PRIROLOR.BasicEnv.Application.Model.ChannelNumber(md.name);
            bool roomAverage = md.name.IndexOf("RoomAverage") != -1;

            string manualDataFolderName = "DataManual";
            IStorageRecording file = null;
            IStorageRecording manualFile = null;
            ParameterRecording recording = null;
            ParameterRecording recordingNew = null;

            // parameters receives the main recording and parametersClone the shadow one.
            // descriptors is filled by the reads and passed to every later write. parametersRO is
            // used only as the template that parameters is cloned from.
            IParameterCollection parameters = new ParameterCollection();
            IParameterCollection parametersClone = new ParameterCollection();
            IDataDescriptorCollection descriptors = new DataDescriptorCollection();
            IParameterCollection parametersRO = new ParameterCollection();

            // Index i in each of these arrays matches param[i]. The "New" arrays hold the shadow
            // recording's data.
            short[][] dataLeft = new short[frequencies][];
            short[][] dataLeftNew = new short[frequencies][];
            int[][] statusLeft = new int[frequencies][];
            int[][] statusLeftNew = new int[frequencies][];

            IStorageFolder folder;
            // Room-average data lives directly in the function's folder. Other data lives in the
            // folder of the relation currently named by RelationSelectorParameter. In both cases
            // the shadow recording sits in the same folder as "Data".
            if (roomAverage)
            {
                file = project.Functions[md.function.ToString()].StorageFolder.GetRecording("Data");
                folder = project.Functions[md.function.ToString()].StorageFolder;

                ((BAModel)templateModel).FunctionRoomAverageParameters(md.function, parametersRO);
                ((BAModel)templateModel).CreateParametersClone(parametersRO, parameters);
                CreateShadowParametersCloneRoomAverage(md.function, parametersClone);
            }
            else
            {
                String relationName = RelationSelectorParameter.ValueString;
                file = project.Functions[md.function.ToString()].Relations[relationName].StorageFolder.GetRecording("Data");
                folder = project.Functions[md.function.ToString()].Relations[relationName].StorageFolder;

                ((BAModel)templateModel).FunctionSaveParameters(md.function, parametersRO);
                ((BAModel)templateModel).CreateParametersClone(parametersRO, parameters);
                // The per-channel clone looks its sources up in SaveParametersAll using the
                // channel taken from md.name.
                CreateShadowParametersClone(channel, md.function, ((BAModel)templateModel).SaveParametersAll, parametersClone);
            }

            // The shadow recording is created on first use and written at once from the freshly
            // built clone. It therefore starts with placeholder values (50, or commandTimeOut for
            // Leq) and MANUAL|DATAPRESENT statuses, so the swap read below always finds data.
            manualFile = folder.GetRecording(manualDataFolderName);
            if (manualFile == null)
            {
                manualFile = folder.CreateRecording(manualDataFolderName);
                recordingNew = new ParameterRecording(model, false, manualFile, parametersClone);
                recordingNew.Write(null);
                recordingNew.Close();
            }

            // In this file the boolean passed to ParameterRecording is true for every read and
            // false for every write.
            recording = new ParameterRecording(model, true, file, parameters);
            recording.Read(descriptors);
            recording.Close();

            // The edits below change these arrays in place. Nothing assigns them back to the
            // parameters before the final Write calls.
            for (int i = 0; i < frequencies; i++)
            {
                dataLeft[i] = (short[])parameters[param[i]].Value;
                statusLeft[i] = (int[])parameters[param[i] + "Status"].Value;
            }

            // Swap mode keeps the replaced entry in the shadow recording. Example: main holds 42
            // with status S and md.value is 55. With newValue set, main becomes 55 with
            // MANUAL|DATAPRESENT and the shadow gets 42 with S. A later call without newValue
            // exchanges the two again, which restores 42 with S in main.
            if (md.swap)
            {
                recordingNew = new ParameterRecording(model, true, manualFile, parametersClone);
                recordingNew.Read(descriptors);
                recordingNew.Close();

                for (int i = 0; i < frequencies; i++)
                {
                    dataLeftNew[i] = (short[])parametersClone[param[i]].Value;
                    statusLeftNew[i] = (int[])parametersClone[param[i] + "Status"].Value;
                }
            
                // Both members of a T20/T30 pair receive the same md.value at the same index.
                if (md.newValue == true)
                {
                    for (int i = 0; i < frequencies; i++)
                    {
                        short bufferStore = dataLeft[i][md.frequencyIndex];
                        dataLeft[i][md.frequencyIndex] = md.value;
                        dataLeftNew[i][md.frequencyIndex] = bufferStore;
                    }

                    for (int i = 0; i < frequencies; i++)
                    {
                        int bufferStore = statusLeft[i][md.frequencyIndex];
                        // A manually entered value is always marked MANUAL|DATAPRESENT, whatever
                        // status it replaces.
                        statusLeft[i][md.frequencyIndex] = CalculationSupport.MANUAL | CalculationSupport.DATAPRESENT;
                        statusLeftNew[i][md.frequencyIndex] = bufferStore;
                    }
                }
                else
                {
                    // Without newValue the main and shadow entries are exchanged, so calling this
                    // twice returns both recordings to where they started.
                    for (int i = 0; i < frequencies; i++)
                    {
                        short bufferStore = dataLeft[i][md.frequencyIndex];
                        dataLeft[i][md.frequencyIndex] = dataLeftNew[i][md.frequencyIndex];
                        dataLeftNew[i][md.frequencyIndex] = bufferStore;
                    }

                    for (int i = 0; i < frequencies; i++)
                    {
                        int bufferStore = statusLeft[i][md.frequencyIndex];
                        statusLeft[i][md.frequencyIndex] = statusLeftNew[i][md.frequencyIndex];
                        statusLeftNew[i][md.frequencyIndex] = bufferStore;
                    }
                }

                // The shadow recording is written back only in swap mode, and before the main
                // recording.
                recordingNew = new ParameterRecording(model, false, manualFile, parametersClone);
                recordingNew.Write(descriptors);
                recordingNew.Close();
            }
            else
            {
                // In non-swap mode only the value changes, and the status arrays stay as they were
                // read. newValue false gives no value to take here, so it throws.
                if (md.newValue == true)
                {
                    for (int i = 0; i < frequencies; i++)
                    {
                        dataLeft[i][md.frequencyIndex] = md.value;
                    }
                }
                else
                {
                    throw new InvalidOperationException("Do nothing is not allowed");
                }
            }

            // The main recording is written last, using the descriptors gathered by the reads.
            recording = new ParameterRecording(model, false, file, parameters);
            recording.Write(descriptors);
            recording.Close();

            // Copies the edited arrays into the template model's in-memory collections so they
            // match what was just written.
            if (roomAverage)
            {
                IParameterCollection target = null;
                // The target collection is picked by function: each of L1, L2, B2 and T2 has its
                // own room collection.
                switch (md.function)
                {
                    case BACalculation.SuppFunc.L1:
                        target = ((BAModel)templateModel).RoomParametersL1;
                        break;

                    case BACalculation.SuppFunc.L2:
                        target = ((BAModel)templateModel).RoomParametersL2;
                        break;

                    case BACalculation.SuppFunc.B2:
                        target = ((BAModel)templateModel).RoomParametersB2;
                        break;

                    case BACalculation.SuppFunc.T2:
                        target = ((BAModel)templateModel).RoomParametersT2;
                        break;
                }
                for (int i = 0; i < frequencies; i++)
                {
                    target[param[i]].Value = dataLeft[i];
                    target[param[i] + "Status"].Value = statusLeft[i];
                }
            }
            else
            {
                // Outside room average, SaveParametersAll keys are the bare name plus the channel
                // name taken from md.name, for both the value and its "Status" parameter.
                for (int i = 0; i < frequencies; i++)
                {
                    ((BAModel)templateModel).SaveParametersAll[param[i] + PRIROLOR.BasicEnv.Application.Model.ChannelName(md.name)].Value = dataLeft[i];
                    ((BAModel)templateModel).SaveParametersAll[param[i] + "Status" + PRIROLOR.BasicEnv.Application.Model.ChannelName(md.name)].Value = statusLeft[i];
                }
            }

            // The relation reload happens only after both recordings and the model have been
            // updated.
            if (md.update)
            {
                LoadRelationParameters();
            }
        }

        /// <summary>
        /// Builds the starting shadow parameters for one channel. Each source is looked up with the
        /// ChannelName(channel) suffix, but the clone is named without it. T2 yields T20, T30 and
        /// their statuses. L1, L2 and B2 yield Leq and LeqStatus. Any other function throws
        /// InvalidProgramException. The clones are added to parametersClone.
        /// </summary>
        private void CreateShadowParametersClone(TChannels channel, BACalculation.SuppFunc function, IParameterCollection parameters, IParameterCollection parametersClone)
        {
            string[] name;
            if (function == BACalculation.SuppFunc.T2)
            {
                name = new string[] { "T20", "T30" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s + PRIROLOR.BasicEnv.Application.Model.ChannelName(channel)];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int16, 1, true);
                    // Array.Clone copies the source so it stays untouched, and only its length
                    // carries over. Every element is then overwritten with 50.
                    short[] data = (short[])((short[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = 50;
                    }
                    clonedParameter.Value = data;
                    // The descriptors added are the same objects the source holds, not copies.
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    // The clone gets a new UserObject that shares the source's SpecificUserObject.
                    // The source's UserObject must be an Application.UserObject, or the cast
                    // throws.
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }

                name = new string[] { "T20Status", "T30Status" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s + PRIROLOR.BasicEnv.Application.Model.ChannelName(channel)];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int32, 1, true);
                    int[] data = (int[])((int[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each status starts as MANUAL|DATAPRESENT, the same flags a manual edit
                        // sets.
                        data[i] = CalculationSupport.MANUAL | CalculationSupport.DATAPRESENT;
                    }
                    clonedParameter.Value = data;
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }
            }
            else if (function == BACalculation.SuppFunc.L1 ||
                     function == BACalculation.SuppFunc.L2 ||
                     function == BACalculation.SuppFunc.B2)
            {
                name = new string[] { "Leq" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s + PRIROLOR.BasicEnv.Application.Model.ChannelName(channel)];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int16, 1, true);
                    short[] data = (short[])((short[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Leq placeholders use the commandTimeOut field rather than the 50 used
                        // for T20 and T30.
                        data[i] = commandTimeOut;
                    }
                    clonedParameter.Value = data;
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }

                name = new string[] { "LeqStatus" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s + PRIROLOR.BasicEnv.Application.Model.ChannelName(channel)];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int32, 1, true);
                    int[] data = (int[])((int[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = CalculationSupport.MANUAL | CalculationSupport.DATAPRESENT;
                    }
                    clonedParameter.Value = data;
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }
            }
            else
            {
                throw new InvalidProgramException("Function L1andL2 not valid");
            }
        }

        /// <summary>
        /// Room-average counterpart of CreateShadowParametersClone. The sources come from
        /// RoomParametersT2, L1, L2 or B2, and names are used unchanged for both lookup and clone.
        /// T2 gives T20RoomAverage and T30RoomAverage; L1, L2 and B2 give
        /// "&lt;function&gt;RoomAverageSave". Every value array is filled with 50, including the L
        /// functions, and other functions throw.
        /// </summary>
        private void CreateShadowParametersCloneRoomAverage(BACalculation.SuppFunc function, IParameterCollection parametersClone)
        {
            IParameterCollection parameters = null;

            string parameterName;
            if (function == BACalculation.SuppFunc.T2)
            {
                parameters = ((BAModel)templateModel).RoomParametersT2;
                string[] name = new string[] { "T20RoomAverage", "T30RoomAverage" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int16, 1, true);
                    short[] data = (short[])((short[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = 50;
                    }
                    clonedParameter.Value = data;
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }

                name = new string[] { "T20RoomAverageStatus", "T30RoomAverageStatus" };
                foreach (string s in name)
                {
                    IParameter parameter = parameters[s];
                    IParameter clonedParameter = ParameterFactory.CreateParameter(s, ParameterDataType.Int32, 1, true);
                    int[] data = (int[])((int[])parameter.Value).Clone();
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = CalculationSupport.MANUAL | CalculationSupport.DATAPRESENT;
                    }
                    clonedParameter.Value = data;
                    foreach (IDescriptor descriptor in parameter.Descriptors)
                    {
                        clonedParameter.Descriptors.Add(descriptor);
                    }
                    clonedParameter.UserObject = new Application.UserObject();
                    ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                    parametersClone.Add(clonedParameter);
                }
            }
            else if (function == BACalculation.SuppFunc.L1 ||
                     function == BACalculation.SuppFunc.L2 ||
                     function == BACalculation.SuppFunc.B2)
            {
                // The switch covers exactly the three functions admitted by the outer condition,
                // so both parameterName and parameters are always set before the lookup.
                parameterName = "";
                switch (function)
                {
                    case BACalculation.SuppFunc.L1:
                        parameterName = "L1RoomAverageSave";
                        parameters = ((BAModel)templateModel).RoomParametersL1;
                        break;

                    case BACalculation.SuppFunc.L2:
                        parameterName = "L2RoomAverageSave";
                        parameters = ((BAModel)templateModel).RoomParametersL2;
                        break;

                    case BACalculation.SuppFunc.B2:
                        parameterName = "B2RoomAverageSave";
                        parameters = ((BAModel)templateModel).RoomParametersB2;
                        break;
                }

                IParameter parameter = parameters[parameterName];
                IParameter clonedParameter = ParameterFactory.CreateParameter(parameterName, ParameterDataType.Int16, 1, true);
                short[] data = (short[])((short[])parameter.Value).Clone();
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 50;
                }
                clonedParameter.Value = data;
                foreach (IDescriptor descriptor in parameter.Descriptors)
                {
                    clonedParameter.Descriptors.Add(descriptor);
                }
                clonedParameter.UserObject = new Application.UserObject();
                ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                parametersClone.Add(clonedParameter);

                // The status partner is found by appending "Status" to the value parameter's name,
                // for example "L1RoomAverageSaveStatus".
                parameter = parameters[parameterName + "Status"];
                clonedParameter = ParameterFactory.CreateParameter(parameterName + "Status", ParameterDataType.Int32, 1, true);
                int[] statuses = (int[])((int[])parameter.Value).Clone();
                for (int i = 0; i < statuses.Length; i++)
                {
                    statuses[i] = CalculationSupport.MANUAL | CalculationSupport.DATAPRESENT;
                }
                clonedParameter.Value = statuses;
                foreach (IDescriptor descriptor in parameter.Descriptors)
                {
                    clonedParameter.Descriptors.Add(descriptor);
                }
                clonedParameter.UserObject = new Application.UserObject();
                ((Application.UserObject)clonedParameter.UserObject).SpecificUserObject = ((Application.UserObject)parameter.UserObject).SpecificUserObject;
                parametersClone.Add(clonedParameter);
            }
            else
            {
                throw new InvalidProgramException("Function L1andL2 not valid");
            }
        }

        /// <summary>
        /// Gives level parameters unit conversion user objects set to SI and to the transducer
        /// family of their channel. It does nothing when measurementsSupported is false.
        /// </summary>
        protected override void UpdateUnitOutputUserobject()
        {
            if (measurementsSupported)
            {
                // Families are read on every call, so transducer changes are picked up here even
                // though the parameter list is built only once.
                TInput family = (TInput)model.GetCurrentTransducer(TChannels.Ch1).Family;
                TInput family2 = (TInput)model.GetCurrentTransducer(TChannels.Ch2).Family;

                // The list is built on the first call and reused afterwards. LCZF-Ch2 is added
                // only if OutputParameters returns it.
                if (unitParameters == null)
                {
                    unitParameters = new ParameterCollection();
                    unitParameters.Add(model.SetupParameters["MaxPeakRecordingLevel"]);
                    unitParameters.Add(model.SetupParameters["MaxInputLevel"]);
                    unitParameters.Add(model.SetupParameters["MaxPeakRecordingLevel" + Application.Model.ChannelName(TChannels.Ch2)]);
                    unitParameters.Add(model.SetupParameters["MaxInputLevel" + Application.Model.ChannelName(TChannels.Ch2)]);
                    unitParameters.Add(model.OutputParameters["LCZF"]);
                    IParameter TSF_ExposureParameter = model.OutputParameters["LCZF-Ch2"];
                    if (TSF_ExposureParameter != null) { unitParameters.Add(TSF_ExposureParameter); };
                }

                foreach (IParameter parameter in unitParameters)
                {
                    // Names that match no case keep Microphone. The Ch2 cases are literal strings,
                    // so they apply only when ChannelName(TChannels.Ch2) yields "-Ch2".
                    TInput family3 = TInput.Microphone;
                    switch (parameter.Name)
                    {
                        case "MaxPeakRecordingLevel":
                        case "MaxInputLevel":
                        case "LCZF":
                        family3 = family;
                            break;

                        case "MaxPeakRecordingLevel-Ch2":
                        case "MaxInputLevel-Ch2":
                        case "LCZF-Ch2":
                        family3 = family2;
                            break;
                    }
                    // Missing user objects are created first and then configured. An existing user
                    // object of any other type makes the casts below throw.
                    if (parameter.Unit != null)
                    {
                        if (parameter.Unit.UserObject == null) { parameter.Unit.UserObject = new UnitUserObjectForUnitConversion(); };
                    }
                    if (parameter.UnitOutput != null)
                    {
                        if (parameter.UnitOutput.UserObject == null) { parameter.UnitOutput.UserObject = new UnitUserObjectForUnitConversion(); };
                    }
                    if (parameter.Unit != null)
                    {
                        if (parameter.Unit.UserObject != null)
                        {
                            ((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).TInput = family3;
                            ((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                        }
                    }
                    if (parameter.UnitOutput != null)
                    {
                        if (parameter.UnitOutput.UserObject != null)
                        {
                            ((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).TInput = family3;
                            ((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                        }
                    }
                }

                // The output parameter "MaxInputLevel" is separate from the setup parameter of the
                // same name, so it is configured here with the Ch1 family.
                IParameter parameter1 = model.OutputParameters["MaxInputLevel"];
                if (parameter1.Unit != null)
                {
                    if (parameter1.Unit.UserObject == null) { parameter1.Unit.UserObject = new UnitUserObjectForUnitConversion(); };
                }
                if (parameter1.UnitOutput != null)
                {
                    if (parameter1.UnitOutput.UserObject == null) { parameter1.UnitOutput.UserObject = new UnitUserObjectForUnitConversion(); };
                }
                if (parameter1.Unit != null)
                {
                    if (parameter1.Unit.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).TInput = family;
                        ((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                    }
                }
                if (parameter1.UnitOutput != null)
                {
                    if (parameter1.UnitOutput.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).TInput = family;
                        ((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                    }
                }
                // The Ch2 output counterpart gets the Ch2 family in the same way.
                parameter1 = model.OutputParameters["MaxInputLevel" + Application.Model.ChannelName(TChannels.Ch2)];
                if (parameter1.Unit != null)
                {
                    if (parameter1.Unit.UserObject == null) { parameter1.Unit.UserObject = new UnitUserObjectForUnitConversion(); };
                }
                if (parameter1.UnitOutput != null)
                {
                    if (parameter1.UnitOutput.UserObject == null) { parameter1.UnitOutput.UserObject = new UnitUserObjectForUnitConversion(); };
                }
                if (parameter1.Unit != null)
                {
                    if (parameter1.Unit.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).TInput = family2;
                        ((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                    }
                }
                if (parameter1.UnitOutput != null)
                {
                    if (parameter1.UnitOutput.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).TInput = family2;
                        ((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
                    }
                }
            }
        }

        /// <summary>
        /// When no fast display buffer exists, the bandwidth is dropped.
        /// </summary>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            if (baFastDisplayBuffer != null) { baFastDisplayBuffer.DSPBandwidth = dSPCpbBandwidth; };
        }

        protected override void SoundRecordingAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Senders that are not an IParameter are ignored.
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Value and Undefined changes both apply the recording mode. ValueDomain only
                // flags a setup change, and any other part does nothing.
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        // Init is raised for the updates below and then set back to its saved
                        // value, so a caller that was already in Init stays there.
                        bool initStore = Init;
                        Init = true;
                        actualRecordingMode = (SoundRecordingMode)parameter.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;
                        // Off turns frontend sound off, and every other mode turns it on.
                        switch (actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                                break;
                            default:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                        }
                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            // PreRecordingTime is given its own current value with AlwaysUpdate
                            // set only for that one assignment, so the flag is not left on for
                            // later changes.
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;
                        }

                        soundRecordingParamEnableDisable.Update();
                        Init = initStore;
                    }

                    // These run even when measurementsSupported is false.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:

                    SetupParameterChanged(true);

                    break;
            }
        }
    }
}
