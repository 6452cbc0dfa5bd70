/*
 * Routes measurement commands to the processing blocks and display buffers, and keeps each
 * parameter group's single '-Result' parameter in step with one selected element of that group
 * (Total, Logged or Fast, chosen by resultSelector). When the first AfterChange subscriber
 * attaches to a '-Result' parameter, MeasurementMachineLogging_EventChanged hooks
 * groupEventHandler onto the selected element and pushes its current value. When the last
 * subscriber leaves, it unhooks that handler again. Value, undefined and descriptor changes then
 * flow through UpdateResultParameter or UpdateResultParameterFromTotal, and freezeMode limits
 * which of them pass. The disconnect methods detach setup-parameter handlers and must stay in step
 * with the matching connect code, and the finalizer ends in Dispose(false).
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Collections.Generic;
    using Utility = PRIROLOR.Platform.Utility;
    using Tools = PRIROLOR.Platform.Tools;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Tools;

    internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB
    {
        #region Measurement Machine Specific Members and Methods

        /// <summary>
        /// Hands one command to the blocks in three fixed phases: the logging blocks and
        /// calibration first, then the optional watchdog and the measurement, statistics, trigger
        /// and sound-recording blocks, then the four display buffers. Reset skips the first phase
        /// and the measurement switch, so it reaches only the watchdog and the display buffers.
        /// ClearFastDisplayBuffer reaches the logging blocks, watchdog and display buffers but no
        /// measurement block. Keep this order when adding a block, so logging blocks see a command
        /// before the block they log and buffers see it last.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // conventional pre-execute command calls to blocks before block executes the command
            if (commandType != CommandType.Reset)
            {
                // Nine blocks get the command here, before any measurement block in the switch
                // below; calibration sits in this group too, so a Reset never reaches it.
                taktMaxLogging.CommandHandler(commandType, data);
                maxMinPeakLogging.CommandHandler(commandType, data);
                leqAveragerLogging.CommandHandler(commandType, data);
                statisticsLogging.CommandHandler(commandType, data);
                statisticsLoggingCpb.CommandHandler(commandType, data);
                maxMinCpbLogging.CommandHandler(commandType, data); 
                leqAveragerCpbLogging.CommandHandler(commandType, data);
                leqDifferencesLogging.CommandHandler(commandType, data); 
                calibration.CommandHandler(commandType, data);
            }

            // The watchdog is optional, so it is null-checked; when present it receives every
            // command, Reset included.
            if (watchdog != null)
                watchdog.CommandHandler(commandType, data);

            // ClearFastDisplayBuffer and Reset fall through to an empty case, so the measurement
            // and trigger blocks below never see them.
            switch (commandType)
            {
                case CommandType.ClearFastDisplayBuffer:
                case CommandType.Reset:
                    break;

                default:
                    // Any other command goes to these ten blocks in this order: broadband blocks,
                    // then statistics, then CPB blocks, then the level trigger and sound
                    // recording.
                    taktMax.CommandHandler(commandType, data);
                    maxMinPeak.CommandHandler(commandType, data);
                    leqAverager.CommandHandler(commandType, data);

                    statistics.CommandHandler(commandType, data);
                    statisticsCpb.CommandHandler(commandType, data);

                    maxMinCpb.CommandHandler(commandType, data); 
                    leqAveragerCpb.CommandHandler(commandType, data);
                    leqDifferences.CommandHandler(commandType, data);

                    internalLevelTrigger.CommandHandler(commandType, data);
                    soundRecordingBlock.CommandHandler(commandType, data);
                    break;
            }

            // conventional post-execute command calls to blocks after block has executed the command
            loggingDisplayBuffer.CommandHandler(commandType, data);
            // Every display buffer gets every command, Reset included, and only after all blocks
            // above have handled it.
            fastLoggingDisplayBuffer.CommandHandler(commandType, data);
            fastDisplayBuffer.CommandHandler(commandType, data);

            // The slow display buffer is called last, after the fast buffers.
            slowDisplayBuffer.CommandHandler(commandType, data);
        }

        /// <summary>
        /// Handles an AfterChange raised by an element of a group array and forwards it to
        /// UpdateResultParameter for the element picked by resultSelector, not for the element that
        /// changed. For example, when resultSelector is Total and the Logged element changes, the
        /// '-Result' parameter is still refreshed from the Total element. Element 0 of the group is
        /// never forwarded, and only value, undefined and descriptor changes pass the filter below.
        /// </summary>
        protected void GroupOutputParameter_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = (IParameter)sender;
            // The sender must carry a UserObject; its GroupParameter links the element back to its
            // group, and an element without a group ends the handler.
            IParameterArray paramArray = ((UserObject)param.UserObject).GroupParameter;
            if (paramArray == null)
                return;

            // check if the group's result parameter has been modified
            if (paramArray[0] == param)
                return;

            // Only these three change kinds can be translated to the '-Result' parameter; every
            // other part, such as bounds changes, is dropped here.
            ParameterChange change = eventArgs.Part;
            if (change != ParameterChange.ParameterValue
             && change != ParameterChange.ParameterUndefined
             && change != ParameterChange.Descriptors)
                return;

            // In freeze mode, value changes are dropped so the '-Result' keeps the frozen record,
            // while undefined and descriptor changes still pass through.
            if (freezeMode)
                if (change != ParameterChange.ParameterUndefined
                 && change != ParameterChange.Descriptors)
                    return;     // nothing to do while we're in freeze mode

            // -1 means no known time-history record, so UpdateResultParameter looks the record up
            // by time; the index it writes back is not used further here.
            int indexTimeHistoryRecord = -1;
            UpdateResultParameter(resultSelector, paramArray, change, eventArgs, 
                                  ref indexTimeHistoryRecord);
        }

        /// <summary>
        /// Mirrors changes of a single total parameter onto its own '-Result' parameter. Value and
        /// EnforceBounds changes are passed on only while resultSelector is Total; undefined and
        /// descriptor changes are passed on whatever the selector is. A sender that is not an
        /// IParameter is ignored.
        /// </summary>
        protected void TotalOutputParameter_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // locals
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            ParameterChange change = eventArgs.Part;
            // The change kind decides whether the selector must be checked first.
            switch (change)
            {
                case ParameterChange.ParameterValue:
                case ParameterChange.EnforceBounds:

                    // if group selector is not 'total' index - translation already done in
                    // total parameters AfterChange handler
                    if (resultSelector != OutputParameterGroupIndex.Total)
                        return;

                    // update -Result parameter
                    UpdateResultParameterFromTotal(param, change, eventArgs);
                    break;
                // Undefined and descriptor changes skip the selector check, so the '-Result'
                // reflects loss of data or descriptor edits even while Logged or Fast is selected.
                case ParameterChange.ParameterUndefined:
                case ParameterChange.Descriptors:
                    // update -Result parameter
                    UpdateResultParameterFromTotal(param, change, eventArgs);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reacts to event handlers being added to or removed from any parameter of a group, so the
        /// group is wired to its '-Result' only while something listens. When a first AfterChange
        /// subscriber is added to the '-Result' (and listenToParameterEventChanged is set), it
        /// hooks groupEventHandler onto the selected element and pushes the current value. When the
        /// last subscriber is removed, it unhooks that handler. A first subscriber on the Logged or
        /// Fast element instead triggers loading of stored history for that element.
        /// </summary>
        protected virtual void MeasurementMachineLogging_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
        {
            // listen only for AfterChange events on the result (-Result) and index-specific parameters
            IParameter setupparam = sender as IParameter;
            // Only AfterChange notifications are handled; the sender is used below without a null
            // check, so it is expected to be an IParameter with a UserObject.
            if (eventArgs.Event != ParameterEvent.AfterChange)
                return;

            // get the group parameter array
            IParameterArray paramArray = ((UserObject)setupparam.UserObject).GroupParameter;
            // Parameters that do not belong to a group are not wired.
            if (paramArray == null)
                return;

            // ignore changes to the group array itself
            if (paramArray[0] == setupparam)
                return;

            // The '-Result' link is stored on the group array's own UserObject, whereas
            // GroupParameter came from the element's UserObject.
            IParameter resultparam = ((UserObject)((IParameter)paramArray).UserObject).ResultParameter;

            // switch change type
            switch (eventArgs.EventChange)
            {
                // For any parameter other than the '-Result', a removal is only traced and nothing
                // is unhooked.
                case ParameterEventChange.EventRemoved:
                    if (resultparam != setupparam)
                    {
                        if (traceParameterUsage.TraceInfo)
                            Debug.Trace("ParameterUsage, Event remove for: {0}, After Change: {1}, Before Change: {2}",
                                        setupparam.Name, setupparam.NumberAfterChangeEventHandlers,
                                        setupparam.NumberBeforeChangeEventHandlers);
                        break;
                    }

                    // disconnect when there are no subscribers to the -Result parameter change eventhandlers
                    if (setupparam.NumberAfterChangeEventHandlers <= 0)
                    {
                        // remove the eventhandler for the selected total result parameter as well
                        switch (resultSelector)
                        {
                            case OutputParameterGroupIndex.Logged:
                            case OutputParameterGroupIndex.Fast:
                            case OutputParameterGroupIndex.Total:
                                // The enum value indexes the group array directly; for example,
                                // Logged picks the Logged element. A selector outside these three
                                // cases leaves every element untouched.
                                IParameter totalParam = paramArray[(int)resultSelector];
                                if (totalParam != null)
                                    totalParam.AfterChange -= groupEventHandler;
                                break;
                        }

                        if (traceParameterUsage.TraceInfo)
                        {
                            Debug.Trace("ParameterUsage, Event remove for: {0}, After Change: {1}, Before Change: {2}",
                                        setupparam.Name, setupparam.NumberAfterChangeEventHandlers,
                                        setupparam.NumberBeforeChangeEventHandlers);
                            Debug.Trace("                Event remove for: {0}, After Change: {1}, Before Change: {2}",
                                        ((IParameter)paramArray).Name, ((IParameter)paramArray).NumberAfterChangeEventHandlers,
                                        ((IParameter)paramArray).NumberBeforeChangeEventHandlers);
                        }
                    }
                    break;

                // A count of exactly 1 marks the first subscriber, so later subscribers do not
                // hook groupEventHandler a second time.
                case ParameterEventChange.EventAdded:
                    // only connect to the '-Result' parameter eventhandlers
                    if (listenToParameterEventChanged
                     && setupparam.NumberAfterChangeEventHandlers == 1)
                    {
                        // Only the '-Result' parameter pulls in the selected element's change
                        // events.
                        if (resultparam == setupparam)
                        {
                            // add the eventhandler for the selected total result parameter as well
                            switch (resultSelector)
                            {
                                case OutputParameterGroupIndex.Logged:
                                case OutputParameterGroupIndex.Fast:
                                case OutputParameterGroupIndex.Total:
                                    // This mirrors the removal branch above, so hook and unhook
                                    // always target the element picked by the current
                                    // resultSelector.
                                    IParameter totalParam = paramArray[(int)resultSelector];
                                    if (totalParam != null)
                                        totalParam.AfterChange += groupEventHandler;
                                    break;
                            }
                        }

                        if (traceParameterUsage.TraceInfo)
                        {
                            Debug.Trace("ParameterUsage, Event add for: {0}, After Change: {1}, Before Change: {2}",
                                        setupparam.Name, setupparam.NumberAfterChangeEventHandlers,
                                        setupparam.NumberBeforeChangeEventHandlers);
                            if (resultparam == setupparam)
                                Debug.Trace("                Event add for: {0}, After Change: {1}, Before Change: {2}",
                                            ((IParameter)paramArray).Name, ((IParameter)paramArray).NumberAfterChangeEventHandlers,
                                            ((IParameter)paramArray).NumberBeforeChangeEventHandlers);
                        }

                        // load "previous" data values if needed
                        IParameterTimeHistory dataParam = paramArray[(int)OutputParameterGroupIndex.Logged] as IParameterTimeHistory;
                        // The 'as' cast yields null when the element is not a time history, and
                        // then the comparison fails. The load therefore runs only when the new
                        // subscriber is the Logged element itself, with DateTime.MaxValue and
                        // DateTime.MinValue passed as the two bounds.
                        if (dataParam == setupparam)
                            LoadLoggedData(dataParam, DateTime.MaxValue, DateTime.MinValue);
                        // Same check for the Fast element, which loads through LoadFastData
                        // instead.
                        dataParam = paramArray[(int)OutputParameterGroupIndex.Fast] as IParameterTimeHistory;
                        if (dataParam == setupparam)
                            LoadFastData(dataParam, DateTime.MaxValue, DateTime.MinValue);

                        // A new '-Result' subscriber gets the current value at once instead of
                        // waiting for the next change. A null event is passed, which is valid
                        // because the ParameterValue branch never reads it.
                        if (resultparam == setupparam)
                        {
                            // load "current" data value if needed
                            int indexTimeHistoryRecord = -1;
                            UpdateResultParameter(resultSelector, paramArray, ParameterChange.ParameterValue,
                                                  null, ref indexTimeHistoryRecord);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies one kind of change from the element at index onto the group's '-Result'. For a
        /// value on a time-history element in freeze mode, it takes the record at
        /// currentLoggingTime. It reuses the supplied record index when that record has the same
        /// time, otherwise it looks the record up by time, and it writes the found index back
        /// through the ref. Out of freeze mode it takes the live value. Non-history elements may
        /// first trigger a post-processing recalculation. A null result marks the '-Result'
        /// undefined.
        /// </summary>
        protected void UpdateResultParameter(OutputParameterGroupIndex index, IParameterArray paramArray,
                                             ParameterChange change, ParameterEventArgs extensionEventArgs,
                                             ref int indexTimeHistoryRecord)
        {
            // ** the logging measurement has only one '-Result' parameter, 
            //    the '-Total' collection is only used internally. **

            // locals
            UserObject paramArrayUserObject = (UserObject)((IParameter)paramArray).UserObject;
            // The '-Result' is reached through the group array's UserObject, so groups without
            // that link are skipped after a verbose trace.
            IParameter resultParam = paramArrayUserObject.ResultParameter;

            // check if we have a '-Result' parameter (just 'safety-first')
            if (resultParam == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterFromTotal - Group parameter: '{0}' has no associated '-Result' parameter",
                                ((IParameter)paramArray).Name);
                return;
            }

            // translate the parameter change from the total-group to the result-param...

            // check if we have a valid total-parameter
            IParameter totalParam = paramArray[(int)index];
            // A missing selected element marks the '-Result' undefined, whatever kind of change
            // came in.
            if (totalParam == null)
            {
                resultParam.Undefined = true;
                return;
            }

            // switch parameter data parameter part
            switch (change)
            {
                // Any change kind not listed below leaves the '-Result' unchanged.
                default:
                    return;

                // With no subscribers on the '-Result', the copy is skipped;
                // MeasurementMachineLogging_EventChanged pushes the value once the first
                // subscriber arrives.
                case ParameterChange.ParameterValue:
                    {
                        // cleanup
                        if (resultParam.NumberBeforeChangeEventHandlers == 0 &&
                            resultParam.NumberAfterChangeEventHandlers == 0)
                            return;

                        // setup logging post processed when desired parameters are shown
                        Object value = null;
                        // Logged and Fast elements are time histories and are read through the
                        // record path; a Total element normally takes the plain branch further
                        // down.
                        IParameterTimeHistory paramTimeHistory = totalParam as IParameterTimeHistory;
                        if (paramTimeHistory != null)
                        {
                            // Freeze mode shows the record at the selected logging time rather
                            // than the latest value; without a currentLoggingTime it falls back to
                            // the live value.
                            if (freezeMode && currentLoggingTime != null)
                            {
                                ITimeHistoryRecord th = null;
                                // check if we use the supplied index
                                if (indexTimeHistoryRecord >= 0
                                 && indexTimeHistoryRecord < paramTimeHistory.NumberEntries)
                                {
                                    // For example, a supplied index of 5 whose record time differs
                                    // from currentLoggingTime is reset to -1, so the time lookup
                                    // below runs instead.
                                    th = paramTimeHistory.Values(indexTimeHistoryRecord);
                                    if (th.Time.DateTime != currentLoggingTime.DateTime)
                                        indexTimeHistoryRecord = -1;
                                }

                                // The lookup by time replaces a missing or stale index; if it
                                // finds no record, th stays null and the '-Result' becomes
                                // undefined.
                                if (indexTimeHistoryRecord < 0)
                                    th = paramTimeHistory.Values(currentLoggingTime.DateTime);
                                if (th != null)
                                {
                                    // The index is written back even for an undefined record, but
                                    // then value stays null and the '-Result' is marked undefined.
                                    indexTimeHistoryRecord = th.Index;
                                    if (!th.Undefined)
                                        value = th.Value;
                                }
                            }
                            else
                            {
                                // An element that is defined but has an empty history still counts
                                // as no value, so the '-Result' becomes undefined.
                                if (!totalParam.Undefined && paramTimeHistory.NumberEntries > 0)
                                    value = totalParam.Value;
                            }
                        }
                        else
                        {
                            // do "Report" and "Profile" post-processing calculations (LoggingMachine only)
                            String param_name = totalParam.Name;
                            // Names containing "-Profile" or "-Report" are at least seven
                            // characters long, so Substring(0, 6) stays in range. "LANCPB" is
                            // tested before "LAN" because every "LANCPB" name also starts with
                            // "LAN". The CPB case casts to PostProcessingCpb. The recalculation
                            // runs before the value is read below, so the read sees the
                            // recalculated result.
                            if (param_name.IndexOf("-Profile") >= 0)
                            {
                                if (param_name.Substring(0, 6) == "LANCPB")
                                    ((PostProcessingCpb)templateModel.LoggingPostProcessing).ReCalculate(currentLoggingTime);
                                else if (param_name.Substring(0, 3) == "LAN")
                                    templateModel.LoggingPostProcessing.ReCalculate(currentLoggingTime);
                            }
                            else if (param_name.IndexOf("-Report") >= 0)
                            {
                                if (param_name.Substring(0, 6) == "LANCPB")
                                    ((PostProcessingCpb)templateModel.EnhancedLoggingPostProcessing).ReCalculate(currentLoggingTime);
                                else if (param_name.Substring(0, 3) == "LAN")
                                    templateModel.EnhancedLoggingPostProcessing.ReCalculate(currentLoggingTime);
                            }

                            // normal parameter-parameter handling
                            if (!totalParam.Undefined)
                                value = totalParam.Value;
                        }

                        
                        // A null value is never assigned; the '-Result' is marked undefined
                        // instead.
                        if (value == null)
                        {
                            resultParam.Undefined = true;
                            break;
                        }

                        resultParam.Value = value;
                        break;
                    }

                // Only loss of data is passed on here; when the element is defined, nothing
                // changes until the next value copy.
                case ParameterChange.ParameterUndefined:
                    if (totalParam.Undefined)
                    {
                        resultParam.Undefined = true;
                        break;
                    }
                    break;

                // The cast assumes descriptor changes always arrive with
                // ParameterDescriptorEventArgs. The null event from
                // MeasurementMachineLogging_EventChanged never reaches this case because it is
                // sent as a value change.
                case ParameterChange.Descriptors:
                    {
                        ParameterDescriptorEventArgs descriptorEventArgs = (ParameterDescriptorEventArgs)extensionEventArgs;
                        switch (descriptorEventArgs.PartDescriptor)
                        {
                            default:
                                return;

                            // by setting the IsLogged parameter descriptor you will automatically get an descriptors
                            // changed event with an add part
                            // a valid item descriptor willby added toproperly the parameters Descriptors collection
                            // and an parameter descriptors changed event will be fired
                            case ParameterDescriptorChange.Add:
                                // The event's descriptor object is passed to Add as is, whereas
                                // UpdateResultParameterDescriptors passes Clone() results.
                                IDescriptor addDescriptor = descriptorEventArgs.Descriptor;
                                resultParam.Descriptors.Add(addDescriptor);
                                break;

                            // by setting the IsLogged parameter descriptor you will automatically get an descriptors
                            // changed event with an removal part
                            // a valid item descriptor will be removed from the parameters Descriptors collection
                            // and an parameter descriptors changed event will be fired
                            case ParameterDescriptorChange.RemoveByType:
                                IDescriptor removeDescriptorQuery = descriptorEventArgs.Descriptor;
                                // Removal looks up the '-Result''s own descriptor of the same
                                // Type, because the event's descriptor can be another instance; if
                                // there is none, nothing is removed.
                                IDescriptor removeDescriptor = resultParam.Descriptors[removeDescriptorQuery.Type];
                                if (removeDescriptor != null)
                                    resultParam.Descriptors.Remove(removeDescriptor);
                                break;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Fully resynchronises data descriptors. It removes every IDataDescriptor from the
        /// '-Result', then adds a Clone() of each IDataDescriptor found on the element at index.
        /// Descriptors of other kinds already on the '-Result' stay, and those on the element are
        /// not copied. The same null checks as UpdateResultParameter apply first.
        /// </summary>
        protected void UpdateResultParameterDescriptors(OutputParameterGroupIndex index, IParameterArray paramArray)
        {
            // ** the logging measurement has only one '-Result' parameter,
            //    the '-Total' collection is only used internally. **

            UserObject paramArrayUserObject = (UserObject)((IParameter)paramArray).UserObject;
            IParameter resultParam = paramArrayUserObject.ResultParameter;

            // check if we have a '-Result' parameter (just 'safety-first')
            if (resultParam == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterDescriptors - Group parameter: '{0}' has no associated '-Result' parameter",
                                ((IParameter)paramArray).Name);
                return;
            }

            // translate the parameter change from the total-group to the result-param...

            // check if we have a valid total-parameter
            IParameter totalParam = paramArray[(int)index];
            // As in UpdateResultParameter, a missing element leaves the '-Result' undefined and
            // its descriptors untouched.
            if (totalParam == null)
            {
                resultParam.Undefined = true;
                return;
            }

            // delete all old descriptors
            IDescriptorCollection descriptors = resultParam.Descriptors;
            // Example: with three descriptors where only positions 0 and 2 are data descriptors,
            // i=2 is removed, i=1 is kept and i=0 is removed.
            int count = descriptors.Count;
            // The loop walks from the last element down, so each Remove only shifts elements
            // that have already been visited.
            for (int i = count - 1; i >= 0; i--)
            {
                IDataDescriptor current = descriptors[i] as IDataDescriptor;
                if (current != null)
                    resultParam.Descriptors.Remove(current);
            }

            // translate the descriptors
            descriptors = totalParam.Descriptors;
            // The count is re-read from the element's collection, which the loop below does not
            // modify.
            count = descriptors.Count;
            for (int i = 0; i < count; i++)
            {
                IDataDescriptor current = descriptors[i] as IDataDescriptor;
                if (current != null)
                    resultParam.Descriptors.Add((IDescriptor)current.Clone());
            }
        }

        /// <summary>
        /// Translates a change of a total parameter onto the '-Result' linked from that parameter's
        /// own UserObject, not from a group array. The value is copied straight from the parameter,
        /// with no freeze-mode record lookup and no post-processing step, unlike
        /// UpdateResultParameter. Undefined and descriptor changes follow the same rules as there.
        /// </summary>
        protected void UpdateResultParameterFromTotal(IParameter param, ParameterChange change,
                                                      ParameterEventArgs eventArgs)
        {
            // ** the logging measurement has only one '-Result' parameter, 
            //    the '-Total' collection is only used internally. **

            // locals
            UserObject paramUserObject = (UserObject)param.UserObject;
            // With no '-Result' link on this parameter, the change is only traced and dropped.
            IParameter resultParam = paramUserObject.ResultParameter;

            // check if we have a '-Result' parameter (just 'safety-first')
            if (resultParam == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterFromTotal - Parameter: '{0}' has no associated '-Result' parameter",
                                param.Name);
                return;
            }

            // translate the parameter change from the total-group to the result-param...
            switch (change)
            {
                default:
                    return;

                // Skips the copy while no one subscribes to the '-Result', the same rule as in
                // UpdateResultParameter.
                case ParameterChange.ParameterValue:
                    {
                        // cleanup
                        if (resultParam.NumberBeforeChangeEventHandlers == 0 &&
                            resultParam.NumberAfterChangeEventHandlers == 0)
                            return;

                        // Undefined or null values both end as an undefined '-Result'.
                        Object value = null;
                        if (!param.Undefined)
                            value = param.Value;

                        if (value == null)
                        {
                            resultParam.Undefined = true;
                            break;
                        }

                        resultParam.Value = value;
                        break;
                    }

                // When the parameter is defined again, nothing is done here; the next value change
                // restores the '-Result'.
                case ParameterChange.ParameterUndefined:
                    if (param.Undefined)
                    {
                        resultParam.Undefined = true;
                        break;
                    }
                    break;

                case ParameterChange.Descriptors:
                    {
                        // As above, descriptor changes must carry ParameterDescriptorEventArgs or
                        // this cast throws.
                        ParameterDescriptorEventArgs descriptorEventArgs = (ParameterDescriptorEventArgs)eventArgs;
                        switch (descriptorEventArgs.PartDescriptor)
                        {
                            default:
                                return;

                            // by setting the IsLogged parameter descriptor you will automatically get an descriptors 
                            // changed event with an add part
                            // a valid item descriptor willby added toproperly the parameters Descriptors collection
                            // and an parameter descriptors changed event will be fired
                            case ParameterDescriptorChange.Add:
                                IDescriptor addDescriptor = descriptorEventArgs.Descriptor;
                                resultParam.Descriptors.Add(addDescriptor);
                                break;

                            // by setting the IsLogged parameter descriptor you will automatically get an descriptors 
                            // changed event with an removal part
                            // a valid item descriptor will be removed from the parameters Descriptors collection
                            // and an parameter descriptors changed event will be fired
                            case ParameterDescriptorChange.RemoveByType:
                                IDescriptor removeDescriptorQuery = descriptorEventArgs.Descriptor;
                                // The descriptor is matched by Type on the '-Result''s own
                                // collection, so a different instance in the event still removes
                                // the right entry.
                                IDescriptor removeDescriptor = resultParam.Descriptors[removeDescriptorQuery.Type];
                                if (removeDescriptor != null)
                                    resultParam.Descriptors.Remove(removeDescriptor);
                                break;
                        }
                        break;
                    }
            }
        }

        #region Setup parameter eventhandlers

        /// <summary>
        /// Reacts to a value or undefined change of one element of the UpdateFinished group array.
        /// If that element's index equals resultSelector, its value is copied to
        /// "UpdateFinished-Result", even in freeze mode. Outside freeze mode, the
        /// CurrentLoggingTime-Group element with the same index is then set from the matching
        /// "StartDateTime-Group" element, or made undefined when the changed element is undefined.
        /// </summary>
        protected virtual void UpdateFinishedGroup_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // get the param-array (arg0)
            IParameterArray updateFinishedGroupArray = sender as IParameterArray;
            if (updateFinishedGroupArray == null)
                return;

            // we're only interested in the array element part
            if (eventArgs.Part != ParameterChange.ArrayElement)
                return;

            // retrieve the 'index-element' change for the element of the group-array (arg1)
            ParameterArrayEventArgs change = eventArgs as ParameterArrayEventArgs;
            // Only element value changes inside the array count; other array-level changes are
            // ignored.
            if (change.PartArray != ParameterArrayChange.ParameterValue)
                return;

            ParameterChange elementChange = change.PartElement;
            if ((elementChange != ParameterChange.ParameterValue)
             && (elementChange != ParameterChange.ParameterUndefined))
                return;

            // The same index selects matching elements in the UpdateFinished, StartDateTime and
            // CurrentLoggingTime groups.
            int arrayIndex = change.Index;
            IParameter changedParam = updateFinishedGroupArray[arrayIndex];

            // get the '-Result' parameter (bool)
            IParameter resultParam = (IParameter)outputParameters["UpdateFinished-Result"];
            // Example: with resultSelector Logged, only a change of the Logged element reaches
            // "UpdateFinished-Result". This runs before the freeze check, so the flag keeps
            // updating while frozen.
            if (arrayIndex == (int)resultSelector)
                resultParam.Value = changedParam.Value;

            if (freezeMode)
                return;     // nothing to do while we're in freeze mode

            // Everything below changes the current logging time, which freeze mode keeps fixed.
            IParameterArray currentLoggingTimeGroupParam = (IParameterArray)setupParameters["CurrentLoggingTime-Group"];
            IParameter currentLoggingTimeChangedParam = currentLoggingTimeGroupParam[arrayIndex];
            switch (elementChange)
            {
                // get the new logging time based on the group's index (arg1)
                // get 'current/selected' the logging time 
                // reset 'current/selected' logging time at start/end of logging period
                case ParameterChange.ParameterValue:
                    {
                        DateTimeZone loggingTimeZone = null;
                        IParameterArray loggingTimeGroupParam = (IParameterArray)outputParameters["StartDateTime-Group"];
                        IParameter loggingTimeChangedParam = loggingTimeGroupParam[arrayIndex];
                        IParameterTimeHistory paramTimeHistory = loggingTimeChangedParam as IParameterTimeHistory;
                        // Total reads its value directly; Logged and Fast read the history's
                        // current value only when it has at least one entry, and otherwise leave
                        // loggingTimeZone null. Any other index throws InvalidOperationException.
                        switch (arrayIndex)
                        {
                            case (int)OutputParameterGroupIndex.Total:
								// The Total element's value is cast straight to DateTimeZone.
								loggingTimeZone = (DateTimeZone)loggingTimeChangedParam.Value;
                                break;

                            case (int)OutputParameterGroupIndex.Logged:
                                // An empty Logged history leaves the current logging time
                                // unchanged.
                                if (paramTimeHistory.NumberEntries > 0)
                                    loggingTimeZone = (DateTimeZone)((IParameter)paramTimeHistory).Value;
                                break;

                            case (int)OutputParameterGroupIndex.Fast:
                                // An empty Fast history likewise leaves the current logging time
                                // unchanged.
                                if (paramTimeHistory.NumberEntries > 0)
                                    loggingTimeZone = (DateTimeZone)((IParameter)paramTimeHistory).Value;
                                break;

                            default:
                                // Reached only for an index outside the three groups; the message
                                // includes the index value.
                                throw new InvalidOperationException(String.Format("MeasurementMachineLogging.UpdateFinishedGroup_AfterChangeHandler - " +
                                                                                   "unknown value='{0}' for 'OutputParameterGroupIndex'",
                                                                                   arrayIndex));
                        }

                        // check if we have valid time-values
                        if (loggingTimeZone == null)
                            break;

                        // A null time breaks out above, so the current logging time is only ever
                        // replaced by a real value.
                        currentLoggingTimeChangedParam.Value = loggingTimeZone;
                        break;
                    }

                // if the specific parameter is not available anymore - clear the Details parameter
                case ParameterChange.ParameterUndefined:
                    // Only an element that is really undefined clears the matching current logging
                    // time.
                    if (changedParam.Undefined)
                        currentLoggingTimeChangedParam.Undefined = true;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Disconnects the setup parameter event handlers.
        /// </summary>
        // Make sure to connect all eventhandlers in "ConnectSetupParameterEventHandlers"
        #region DisconnectSetupParameterEventHandlers

        public override void DisconnectSetupParameterEventHandlers()
        {
            // Each removal builds a new delegate, which still works because C# delegates compare
            // equal by target and method. Every pair here must match the handler and parameter
            // used when connecting, or the handler stays attached.
            setupParameters["TotalLoggingTimespan"].AfterChange -=
                new ParameterEventHandler(TotalLoggingTimespanAfterChangeHandler);
            setupParameters["TotalLoggingTimespan"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(TotalLoggingTimespanBeforeChangeHandler);

            setupParameters["LoggingPeriodTimespan-Logged"].AfterChange -=
                new ParameterEventHandler(LoggingPeriodTimespanLoggedAfterChangeHandler);
            setupParameters["LoggingPeriodTimespan-Logged"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(LoggingPeriodTimespanLoggedBeforeChangeHandler);

            setupParameters["SyncLoggingPeriodsWithClock"].AfterChange -=
                new ParameterEventHandler(SyncLoggingPeriodsWithClockAfterChangeHandler);
            setupParameters["SyncLoggingPeriodsWithClock"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(SyncLoggingPeriodsWithClockBeforeChangeHandler);

            setupParameters["FullStatisticsLogged"].AfterChange -=
                new ParameterEventHandler(FullStatisticsLoggedAfterChangeHandler);
            setupParameters["FullStatisticsLogged"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(FullStatisticsLoggedBeforeChangeHandler);

            setupParameters["BroadbandLoggingSelector"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingSelectorAfterChangeHandler);
            setupParameters["BroadbandLoggingSelector"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingSelectorBeforeChangeHandler);

            // All ten broadband logging parameters share the same After/Before handler pair, so
            // each must be detached separately.
            setupParameters["BroadbandLoggingParameter1"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter1"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter2"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter2"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter3"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter3"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter4"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter4"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter5"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter5"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter6"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter6"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter7"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter7"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter8"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter8"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter9"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter9"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
            setupParameters["BroadbandLoggingParameter10"].AfterChange -=
                new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
            setupParameters["BroadbandLoggingParameter10"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);

            // Both fast logged parameters share one handler pair.
            setupParameters["Leq100msLogged"].AfterChange -=
                new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
            setupParameters["Leq100msLogged"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);
            setupParameters["Inst100msLogged"].AfterChange -=
                new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
            setupParameters["Inst100msLogged"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);

            // Markers/EventTimes
            int numberMarkers = LoggingSLMModel.NbrMarkerDescriptions;
            // The delegates are created once and reused for every marker; delegate equality makes
            // this equal to a fresh one per marker.
            ParameterEventHandler markerNamesAfterChangeHandler = new ParameterEventHandler(MarkerNamesAfterChangeHandler);
            ParameterBeforeChangeEventHandler markerNamesBeforeChangeHandler = new ParameterBeforeChangeEventHandler(MarkerNamesBeforeChangeHandler);
            for (int i = 0; i < numberMarkers; i++)
            {
                // Annotation markers are skipped, so only non-annotation markers are detached by
                // their SetupName.
                if (!LoggingSLMModel.MarkerDescriptions[i].IsAnnotation)
                {
                    string markerName = LoggingSLMModel.MarkerDescriptions[i].SetupName;
                    setupParameters[markerName].AfterChange -= markerNamesAfterChangeHandler;
                    setupParameters[markerName].BeforeChange -= markerNamesBeforeChangeHandler;
                }
            }

            setupParameters["PreMarkerTime"].AfterChange -=
                new ParameterEventHandler(PreMarkerTimeAfterChangeHandler);
            setupParameters["PreMarkerTime"].BeforeChange -=
                new ParameterBeforeChangeEventHandler(PreMarkerTimeBeforeChangeHandler);

            // Result change
            setupParameters["CurrentLoggingTime-Result"].AfterChange -=
                new ParameterEventHandler(CurrentLoggingTimeResult_AfterChange);
            // Each of the four CurrentLoggingTime parameters has its own AfterChange handler and
            // no BeforeChange handler.
            setupParameters["CurrentLoggingTime-Total"].AfterChange -=
                new ParameterEventHandler(CurrentLoggingTimeTotal_AfterChange);
            setupParameters["CurrentLoggingTime-Logged"].AfterChange -=
                new ParameterEventHandler(CurrentLoggingTimeLogged_AfterChange);
            setupParameters["CurrentLoggingTime-Fast"].AfterChange -=
                new ParameterEventHandler(CurrentLoggingTimeFast_AfterChange);

            setupParameters["FreezeMode"].AfterChange -=
                new ParameterEventHandler(FreezeMode_AfterChange);

            setupParameters["LoadLoggingTimeEnd"].AfterChange -=
                new ParameterEventHandler(LoadLoggingTimeEnd_AfterChange);

            setupParameters["ResultSelector"].AfterChange -=
                new ParameterEventHandler(ResultSelector_AfterChange);

			// Extra handler groups are detached before the base class detaches its own.
			DisconnectInternalLevelTriggerSetupParameterEventHandlers();
            DisconnectExtrasSetupParameterEventHandlers();
            base.DisconnectSetupParameterEventHandlers();
        }

        /// <summary>
        /// Detaches the internal level trigger handlers only for the LoggingSLM, LoggingCPB and
        /// EnhancedLoggingCPB template models; for any other model these setup parameters are not
        /// touched. Each parameter loses both its After and Before handler.
        /// </summary>
        public void DisconnectInternalLevelTriggerSetupParameterEventHandlers()
        {
            if (templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingSLM ||
				templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB ||
                templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
            {
                setupParameters["ILTrigger"].AfterChange -=
                    new ParameterEventHandler(ILTriggerAfterChangeHandler);
                setupParameters["ILTrigger"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(ILTriggerBeforeChangeHandler);
                setupParameters["BBParameter"].AfterChange -=
                    new ParameterEventHandler(BBParameterAfterChangeHandler);
                setupParameters["BBParameter"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(BBParameterBeforeChangeHandler);
                setupParameters["StartLevel"].AfterChange -=
                    new ParameterEventHandler(StartLevelAfterChangeHandler);
                setupParameters["StartLevel"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(StartLevelBeforeChangeHandler);
                setupParameters["StopLevel"].AfterChange -=
                    new ParameterEventHandler(StopLevelAfterChangeHandler);
                setupParameters["StopLevel"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(StopLevelBeforeChangeHandler);
                setupParameters["StartDuration"].AfterChange -=
                    new ParameterEventHandler(StartDurationAfterChangeHandler);
                setupParameters["StartDuration"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(StartDurationBeforeChangeHandler);
                setupParameters["StopDuration"].AfterChange -=
                    new ParameterEventHandler(StopDurationAfterChangeHandler);
                setupParameters["StopDuration"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(StopDurationBeforeChangeHandler);

                setupParameters["LevelSlope"].AfterChange -=
                    new ParameterEventHandler(LevelSlopeAfterChangeHandler);
                setupParameters["LevelSlope"].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(LevelSlopeBeforeChangeHandler);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The finalizer follows the dispose pattern: Dispose(false) signals a call from
        /// finalization rather than an explicit Dispose.
        /// </summary>
        ~MeasurementMachineLogging()
        {
            Dispose(false);
        }
    }
}
