/*
 * Reacts to setup-parameter changes in the logging measurement machine by pushing each new value
 * into the objects that act on it: the frontend, the statistics blocks, the level trigger, the
 * sound recording block, the marker file and the logging output sets. Most handlers share one
 * shape: the sender must be an IParameter; a memory or dialog write applies the value, then calls
 * ActionsAfterChange and SetupParameterChanged(true); a Constraint change only calls
 * SetupParameterChanged(true); any other part is ignored. Changes to what the logging outputs
 * record are made between Enter and Leave of the display buffer's CriticalSectionUpdateParameters,
 * and each such call stores its returned recording size.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region Using Directives (alphabetic)


    using PRIROLOR.BasicEnv.Hardware;
    
    using Platform.Storage;
    using Platform.Utility;


    using System;

    #endregion Using Directives	

    //************************************************************************
    // =MeasurementMachineLogging.cs
    //
    //	Measurement Machine Model Logging .
    //	Implements MeasurementMachineSLMCPB
    //
    //************************************************************************
    /// <summary>
    /// Measurement Machine Model Logging and CPB.<br/>
    /// Implements MeasurementMachineSlmCpb
    /// </summary>
    partial class MeasurementMachineLogging
      : MeasurementMachineSLMCPB
      , IMeasurementMachine
      , IDisposable
    {
        #region AfterChangeHandlers

        ///<summary>
        /// BroadbandLoggingParameters - Afterchange handler
        /// interface to the outside world
        /// </summary>
        protected virtual void BroadbandLoggingParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Any sender that is not an IParameter is ignored; the same guard opens most handlers
            // below.
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    // The selector is read from the setup parameters, not taken from the sender.
                    // The logged set is rebuilt only in user-selected mode, and any other selector
                    // value still runs the follow-up actions.
                    if ((ParametersToLog) setupParameters["BroadbandLoggingSelector"].Value == ParametersToLog.UserSel)
                    {
                        // The outputs are rebuilt inside the display buffer's update section when
                        // that buffer exists. Without a buffer the save runs unguarded, and its
                        // result still replaces loggingRecordingSize.
                        if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, false);
                        if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        // All ten broadband parameters are marked for saving, whichever one raised
                        // the event.
                        SetParameterSaveEnabled("BroadbandLoggingParameter1", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter2", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter3", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter4", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter5", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter6", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter7", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter8", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter9", true);
                        SetParameterSaveEnabled("BroadbandLoggingParameter10", true);
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        ///<summary>
        /// CpbLoggingSelector - Afterchange handler
        /// interface to the outside world
        /// </summary>
        protected virtual void CpbLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    // Init is forced to true while the selector's effects are applied, and its
                    // previous value is put back afterwards, so a nested reaction sees Init as
                    // true only for the length of this switch.
                    bool oldInit = Init;
                    Init = true;
                    switch ((ParametersToLog)parameter.Value)
                    {
                        // None and Detailed both disable the three CPB choices and differ only in
                        // the flag passed to SaveAllCpbParameters: true for None, false for
                        // Detailed.
                        case ParametersToLog.None:
                            SetParameterEnabled("CpbLoggingParameter1", false);
                            SetParameterEnabled("CpbLoggingParameter2", false);
                            SetParameterEnabled("CpbLoggingParameter3", false);
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, true);
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            break;
                        case ParametersToLog.Detailed:
                            SetParameterEnabled("CpbLoggingParameter1", false);
                            SetParameterEnabled("CpbLoggingParameter2", false);
                            SetParameterEnabled("CpbLoggingParameter3", false);
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            break;
                        // User selection saves first and only then enables the three CPB
                        // parameters and marks them for saving, which is the reverse of the order
                        // used by the other two cases.
                        case ParametersToLog.UserSel:
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
                            if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            SetParameterEnabled("CpbLoggingParameter1", true);
                            SetParameterEnabled("CpbLoggingParameter2", true);
                            SetParameterEnabled("CpbLoggingParameter3", true);
                            SetParameterSaveEnabled("CpbLoggingParameter1", true);
                            SetParameterSaveEnabled("CpbLoggingParameter2", true);
                            SetParameterSaveEnabled("CpbLoggingParameter3", true);
                            break;
                    }
                    // Init is restored before ActionsAfterChange runs, so the follow-up actions
                    // see the caller's value and not the forced one.
                    Init = oldInit;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        ///<summary>
        /// CpbLoggingParameters - Afterchange handler
        /// interface to the outside world
        /// </summary>
        protected virtual void CpbLoggingParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    // The selector is looked up by name on each change, so a CPB parameter change
                    // rebuilds the logged set only while the selector is in user-selected mode.
                    IParameter selector = setupParameters["CpbLoggingSelector"];
                    if ((ParametersToLog)selector.Value == ParametersToLog.UserSel)
                    {
                        if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        loggingRecordingSize = SaveAllCpbParameters(loggingMeasurementOutputs, false);
                        if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        SetParameterSaveEnabled("CpbLoggingParameter1", true);
                        SetParameterSaveEnabled("CpbLoggingParameter2", true);
                        SetParameterSaveEnabled("CpbLoggingParameter3", true);
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        ///<summary>
        /// StatisticsCpbLoggingSelector - Afterchange handler
        /// interface to the outside world
        /// </summary>
        protected virtual void StatisticsCpbLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    // The parameter's boolean value decides whether the "LANCPB-Profile" output is
                    // saved to the logging outputs, and the returned size replaces the stored
                    // recording size.
                    loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, "LANCPB-Profile", parameter.ValueBoolean);
                    if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sets the save enabled status of the specified fast logging parameter
        /// </summary>
	    /// <param name="parameterName"></param>
	    protected void SetFastParameterSaveEnable(string parameterName)
	    {
		    // Only two setup names are mapped to fast-logging outputs, "Leq100msLogged" to
		    // "LAeq100ms" and "Inst100msLogged" to "LAF100ms". Any other name still enters and
		    // leaves the fast buffer's section but leaves fastLoggingRecordingSize unchanged. The
		    // lookup by name runs before the section is entered.
		    IParameter parameter = setupParameters[parameterName];
		    if (null != fastLoggingDisplayBuffer) fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
		    if (parameterName == "Leq100msLogged") fastLoggingRecordingSize = SaveParameter(fastLoggingMeasurementOutputs, "LAeq100ms", parameter.ValueBoolean);
		    if (parameterName == "Inst100msLogged") fastLoggingRecordingSize = SaveParameter(fastLoggingMeasurementOutputs, "LAF100ms", parameter.ValueBoolean);
		    if (null != fastLoggingDisplayBuffer) fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
	    }

        protected virtual void FastLoggedParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    // Both fast parameters are re-applied on every change, whichever one fired, so
                    // the fast outputs always match both current settings.
                    SetFastParameterSaveEnable("Leq100msLogged");
                    SetFastParameterSaveEnable("Inst100msLogged");
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

	    /// <summary>
	    /// Sets the new marker name
	    /// </summary>
	    protected virtual void MarkerNamesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    // The marker is found by the setup parameter's name. An unknown name throws
				    // InvalidOperationException, so every setup name routed here needs a marker
				    // description.
				    string name = parameter.Name;
				    var desc = LoggingSLMModel.MarkerDescriptionBySetupName(name);
				    if (null == desc) throw new InvalidOperationException(string.Format("MeasurementMachineLogging.MarkerNamesAfterChangeHandler - unknown marker setup name received: {0}", parameter.Name));
					// set loacl name for output parameter
				    int i = desc.Index;
				    string str = parameter.ValueString;
				    // The new text becomes the local name of the matching output parameter, which
				    // is looked up by the description's Name and not by the setup name.
				    IParameter oPar = outputParameters[desc.Name];
				    oPar.LocalName = str;
				    if (null != markers)
					    markers[i].name = str;
				
				    // When a marker file is open, the name is written to it under the
				    // description's Id. The in-memory marker at the description's Index is then
				    // replaced by the file's entry at that same index.
				    if (null != markerFile[currentMarkerFile])
				    {
					    markerFile[currentMarkerFile].SetMarkerName((short) desc.Id, str);
					    markers[i] = markerFile[currentMarkerFile].Markers[i];
				    }
				    // Renaming reports a non-critical setup change and does not call
				    // ActionsAfterChange, unlike most handlers here.
				    SetupParameterNotCriticalChanged(true);
				    break;
			    case ParameterChange.Constraint:
				    SetupParameterNotCriticalChanged(true);
				    break;
		    }
	    }

        protected virtual void PreMarkerTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    // The value is only stored in preMarkerTime. It is not pushed to any block and
                    // no follow-up actions run.
                    preMarkerTime = parameter.ValueInt32;
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

		protected virtual void Marker_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Only time-history events are handled. Plain parameter events, and any event arriving
            // while no frontend exists, are dropped.
            ParameterTimeHistoryEventArgs args = eventArgs as ParameterTimeHistoryEventArgs;
            if (null == args) return;
            if (null == frontend) return;
            IParameter parameter1 = sender as IParameter;
            string name = parameter1.Name;
            // The marker description is looked up by the output parameter's name. A missing
            // description throws IndexOutOfRangeException before the marker file is checked.
            LoggingSLMModel.MarkerDescription desc = LoggingSLMModel.MarkerDescriptionByName(name);
            if (null == desc)
                throw new IndexOutOfRangeException(string.Format("MeasurementMachineLogging.Marker_AfterChangeHandler - no marker found for name: '{0}'", name));
            // Without a current marker file every edit, commit included, is dropped, and the time
            // history is not mirrored to storage.
            if (null != markerFile[currentMarkerFile])
            {
                IParameterTimeHistoryMarker parameter = parameter1 as IParameterTimeHistoryMarker;
                // annoIndex starts at -1 and is set again for every record in a loop: to the
                // record's annotation index, or to -1 when the record carries no annotation.
                int annoIndex = -1;
                switch (args.PartTimeHistory)
                {
                    case ParameterTimeHistoryChange.Commit:
                        markerFile[currentMarkerFile].Commit();
                        break;
                    case ParameterTimeHistoryChange.InsertRecord:
                        // Inserted records are read from the parameter starting at args.Index.
                        // With Index 4 and Count 2, records 4 and 5 each become one file entry
                        // keyed by the marker Id and start time, together with their annotation
                        // index.
                        for (int i = args.Count, j = 0; j < i; j++)
                            {
                                ITimeHistoryRecordMarker insertRecord = parameter.Values(args.Index + j);
                                DateTime start = insertRecord.ValueMarker.StartTime.DateTime;
                                // A marker with no end time is stored with DateTime.MaxValue as
                                // its stop time.
                                DateTime stop = null == insertRecord.ValueMarker.EndTime ? DateTime.MaxValue : insertRecord.ValueMarker.EndTime.DateTime;
                                IPersistentDataProfileAnnotation annoMarker = insertRecord.UserObject as IPersistentDataProfileAnnotation;
                                annoIndex = null != annoMarker ? annoMarker.AnnotationIndex : -1;
                                markerFile[currentMarkerFile].InsertEntry((short) desc.Id, start, stop, annoIndex);
                            }
                        break;
                    case ParameterTimeHistoryChange.RemoveRecord:
                        // Removed records come from args.DeletedRecords, because they are no
                        // longer in the parameter. Each file entry is found by marker Id, start
                        // time and annotation index.
                        for (int i = args.Count, j = 0; j < i; j++)
                        {
                            ITimeHistoryRecord removedRecord =  args.DeletedRecords[j];
                            DateTime start = removedRecord.ValueMarker.StartTime.DateTime;
                            IPersistentDataProfileAnnotation annomarker = removedRecord.UserObject as IPersistentDataProfileAnnotation;
                            annoIndex = null != annomarker ? annomarker.AnnotationIndex : -1;
                            markerFile[currentMarkerFile].DeleteEntry((short) desc.Id, start, annoIndex);
                            // Removing a record that carries an annotation also deletes that
                            // annotation's storage file.
                            if (null != annomarker)
                                ((IPersistentDataAnnotation) annomarker).StorageFile.Delete(false); 
                        }
                        break;
                    case ParameterTimeHistoryChange.MoveRecord:
                        // The old start time and annotation index come from the record as it was
                        // before the move, and are used to find the stored entry. The new times
                        // are read from the record now at args.Index.
                        ITimeHistoryRecord record = args.MovedRecord;
                        IPersistentDataProfileAnnotation EntryAnno = record.UserObject as IPersistentDataProfileAnnotation;
                        DateTime oldTimeStamp = record.ValueMarker.StartTime.DateTime;
                        // A moved record without an annotation keeps annoIndex at its initial -1.
                        if (null != EntryAnno)
                            annoIndex = EntryAnno.AnnotationIndex; 
                        record = parameter.Values(args.Index);
                        IParameterMarkerData value = record.ValueMarker;
                        DateTime newStartTime = value.StartTime.DateTime;
                        // As on insertion, a moved marker without an end time is stored as open
                        // ended, using DateTime.MaxValue as its stop time.
                        DateTime newEndTime = null == value.EndTime ? DateTime.MaxValue : value.EndTime.DateTime;
                        markerFile[currentMarkerFile].UpdateEntry((short) desc.Id, oldTimeStamp, annoIndex, newStartTime, newEndTime);
                        break;
                    case ParameterTimeHistoryChange.ClearRecord:
                        // Clearing deletes the file entries the same way as removal, but leaves
                        // the annotation storage files in place.
                        for (int i = args.Count, j = 0; j < i; j++)
                        {
							ITimeHistoryRecord removedRecord =  args.DeletedRecords[j];
                            DateTime start = removedRecord.ValueMarker.StartTime.DateTime; 
                            IPersistentDataProfileAnnotation annomarker = removedRecord.UserObject as IPersistentDataProfileAnnotation;
                            annoIndex = null != annomarker ? annomarker.AnnotationIndex : -1;
                            markerFile[currentMarkerFile].DeleteEntry((short) desc.Id, start, annoIndex);
                        }
                        break;
                    // Period updates leave the marker file unchanged.
                    case ParameterTimeHistoryChange.UpdatePeriod:
                        break;
                }
            }
        }

	    protected override void StatisticsBaseAfterChangeHandlerDerived(StatisticsBase statisticsBase)
	    {
		    // The statistics type of the logging outputs is changed inside the logging buffer's
		    // update section. The new statistics base is handed to statisticsLogging in that same
		    // section.
		    if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
		    // in case of logging this is called before SetupParameter is set
		    IParameterArray postIntervallsGroup = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
		    loggingRecordingSize = SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase, postIntervallsGroup[1].ValueTimeSpan);
		    if (null != statisticsLogging) statisticsLogging.StatisticsBase = statisticsBase;
		    if (null != loggingDisplayBuffer) loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
	    }

	    protected override void StatisticsBaseCpbAfterChangeHandlerDerived(StatisticsBaseCpb statisticsBase)
	    {
		    // Only the logging CPB statistics are given the new base here, and only when they
		    // exist.
		    if (null != statisticsLoggingCpb) statisticsLoggingCpb.StatisticsBase = statisticsBase;
	    }

        protected override void InputAfterChangeHandlerDerived(TInputSignal inputSignal)
        {
            if (null != frontend)
            {
                // The input is set before FullScaleLevel is read, so each statistics block and
                // output parameter gets the level that matches the new input.
                frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLogging.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLoggingCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                // MaxInputLevel is written both as an output value and into the setup parameter,
                // so the two stay equal.
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            }
        }

        protected override void SensitivityAfterChangeHandlerDerived(float value)
        {
            if (null != frontend)
            {
                // The sound recording block gets the raw sensitivity value, while the frontend
                // gets it converted to a level.
                soundRecordingBlock.TransducerSensitivity = value;
                // The frontend level is 93.98 - 20·log10(value). For example, 0.05 gives log10 =
                // -1.30103, times 20 = -26.02, so the level is about 120.0. A value of 0 gives
                // +Infinity, and a negative value gives NaN.
                frontend.Sensitivity = (float)(93.98 - 20 * Math.Log10(value));
                // FullScaleLevel is read back from the frontend after the sensitivity is set, and
                // copied to all four statistics blocks and to the output parameters.
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLogging.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLoggingCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            }
        }

        protected override void TransducerFamilyAfterChangeHandlerDerived(TInputSignal inputSignal)
        {
            if (null != frontend)
            {
                // Same sequence as an input change: set the frontend input, then copy its
                // full-scale and maximum input levels to the statistics blocks and parameters.
                frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLogging.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLoggingCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            }
        }

        protected override void TransducerIsCCLDPoweredAfterChangeHandlerDerived(TInputSignal inputSignal)
        {
            if (null != frontend)
            {
                // Same sequence again for a change of transducer powering.
                frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLogging.FullScaleLevel = frontend.FullScaleLevel;
                statisticsLoggingCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            }
        }

        /// <summary>
        /// Overriding without calling the base method turns the preset timespan change into a no-op
        /// for every event part, Constraint included.
        /// </summary>
        protected override void PresetTimespanAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// this is a dummy to prevent this action on preset change because it causes
			// a recalc of postintervals. Logging restart due to change from Postinterval
			// just does not work
			return;
		}

	    protected override void BroadBandFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    // The weighting the frontend reports after the assignment, not the requested
				    // one, is what reaches the outputs. Without a frontend the requested value is
				    // used as it is.
				    BroadBandFreqWeight broadBandFreqWeight = (BroadBandFreqWeight) parameter.Value;
				    if (null != frontend) 
				    {
					    frontend.BroadBandFreqWeight = broadBandFreqWeight;
					    broadBandFreqWeight = frontend.BroadBandFreqWeight; // in case it cannot be changed
				    }
				    // The same weighting is set on the slow, logging, fast-logging and fast output
				    // sets.
				    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
				    DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
				    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
				    ActionsAfterChange();
				    SetupParameterChanged(true);
				    break;
			    case ParameterChange.Constraint:
				    SetupParameterChanged(true);
				    break;
		    }
	    }

	protected override void PeakFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	{
		IParameter parameter = sender as IParameter;
		if (null == parameter) return;
		switch (eventArgs.Part)
		{
			case ParameterChange.WriteMemoryValue:
			case ParameterChange.WriteMemoryDialogValue:
				FreqWeight peakFreqWeight = (FreqWeight) parameter.Value;
				if(null != frontend) 
				{
					frontend.PeakFreqWeight = peakFreqWeight;
					peakFreqWeight = frontend.PeakFreqWeight; // in case it cannot be changed
				}
                // The peak weighting goes to the slow, logging and fast output sets, but not to
                // the fast-logging set.
                DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
				ActionsAfterChange();
				SetupParameterChanged(true);
				break;
			case ParameterChange.Constraint:
				SetupParameterChanged(true);
				break;
		}
	}

	    protected override void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    // Only memory and dialog writes are handled here. Every event part, Constraint
				    // included, then goes on to the base handler, except when the sender is not an
				    // IParameter, because that returns before the base call.
				    FreqWeight cpbFreqWeight = (FreqWeight) parameter.Value;
				    if(null != frontend) 
					    leqAveragerCpbLogging.FreqWeightCPB = cpbFreqWeight;
				    // The logging output display is given the CPB weighting only for the
				    // LoggingCPB and EnhancedLoggingCPB templates.
				    if ((BasicEnvTemplateModel.LoggingCPB == templateModel.TemplateModelType) || (BasicEnvTemplateModel.EnhancedLoggingCPB == templateModel.TemplateModelType))
                        DisplayBufferBase.SetCPBFreqWeight(model, loggingMeasurementOutputs, cpbFreqWeight);
				    break;
		    }
		    base.CpbFreqWeightAfterChangeHandler(sender, eventArgs);
	    }

        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            // The base bandwidth setting runs first; the logging CPB statistics, when they exist,
            // are then given the same bandwidth.
            base.SetDspCpbBandwidth(dSPCpbBandwidth);
            if (null != statisticsLoggingCpb) statisticsLoggingCpb.DSPBandwidth = dSPCpbBandwidth;
        }
        
        /// <summary>
        /// Implements level trigger
        /// </summary>
		/// <remarks>
		/// derived classes use this to implement behaivor depending on trigger setting
		/// </remarks>
	    protected void ILTriggerAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    // The six trigger setup parameters and the trigger itself are enabled or
				    // disabled only while a frontend exists. Without one, the handler still runs
				    // the follow-up actions and reports the change.
				    if (null != frontend)
				    {
					    // Any ILTrigger value other than Inactive or Active changes nothing.
					    switch ((ILTrigger) parameter.Value)
					    {
						    case ILTrigger.Inactive:
							    setupParameters["BBParameter"].Enabled = false;
							    setupParameters["LevelSlope"].Enabled = false;
							    setupParameters["StartDuration"].Enabled = false;
							    setupParameters["StartLevel"].Enabled = false;
							    setupParameters["StopDuration"].Enabled = false;
							    setupParameters["StopLevel"].Enabled = false;
							    internalLevelTrigger.Enabled = false;
							    break;
						    case ILTrigger.Active:
							    setupParameters["BBParameter"].Enabled = true;
							    setupParameters["LevelSlope"].Enabled = true;
							    setupParameters["StartDuration"].Enabled = true;
							    setupParameters["StartLevel"].Enabled = true;
							    setupParameters["StopDuration"].Enabled = true;
							    setupParameters["StopLevel"].Enabled = true;
							    internalLevelTrigger.Enabled = true;
							    break;
					    }
				    }
				    ActionsAfterChange();
				    SetupParameterChanged(true);
				    break;
			    case ParameterChange.Constraint:
				    SetupParameterChanged(true);
				    break;
		    }
	    }
	
	    protected void BBParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    // The parameter's string value is used as an output-parameter name in the
				    // model, and that output becomes the level trigger's source.
				    if(null != frontend) internalLevelTrigger.TriggerParameter = ((IModel) model).OutputParameters[parameter.ValueString];
				    ActionsAfterChange();
				    SetupParameterChanged(true);
				    break;
			    case ParameterChange.Constraint:
				    SetupParameterChanged(true);
				    break;
		    }
	    }
	
	    protected void StartLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
	    {
		    IParameter parameter = sender as IParameter;
		    if (null == parameter) return;
		    switch (eventArgs.Part)
		    {
			    case ParameterChange.WriteMemoryValue:
			    case ParameterChange.WriteMemoryDialogValue:
				    if(null != frontend)
				    {
					    // The start level is passed to the trigger as a double and is not changed
					    // on the way.
					    internalLevelTrigger.StartLevel = parameter.ValueDouble;
				    }
				    ActionsAfterChange();
				    SetupParameterChanged(true);
				    break;
			    case ParameterChange.Constraint:
				    SetupParameterChanged(true);
				    break;
		    }
	    }

		protected void StopLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;
			switch (eventArgs.Part)
			{
				case ParameterChange.WriteMemoryValue:
				case ParameterChange.WriteMemoryDialogValue:
					if(null != frontend)
					{
						// The stop level is passed on the same way as the start level.
						internalLevelTrigger.StopLevel = parameter.ValueDouble;
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.Constraint:
					SetupParameterChanged(true);
					break;
			}
		}

        private void SoundMarkerAfterChangeHandler(object sender, ParameterEventArgs eventArtgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            // Events that are not time-history events leave eventArgs null and are ignored after
            // the frontend check.
            ParameterTimeHistoryEventArgs eventArgs = eventArtgs as ParameterTimeHistoryEventArgs;
            if (null == frontend) return;
            if (null != eventArgs) // step actions
            {
                switch (eventArgs.PartTimeHistory)
                {
                    case ParameterTimeHistoryChange.InsertRecord:
                        break;
                    case ParameterTimeHistoryChange.RemoveRecord:
                        // Only record removal acts. Inserts, moves and clears leave the sound
                        // recording block unchanged.
                        DateTimeZone start;
                        DateTimeZone end;
                        // The loop counts DeletedRecords.Length, and each deleted marker's start
                        // and end time is reported to the sound recording block.
                        int count = eventArgs.DeletedRecords.Length;
                        for (int i = 0; i < count; i++)
                        {
							 start = eventArgs.DeletedRecords[i].ValueMarker.StartTime;	
							 end = eventArgs.DeletedRecords[i].ValueMarker.EndTime;
                            soundRecordingBlock.SoundMarkerDeleted(start, end);
                        }
                        break;
                    case ParameterTimeHistoryChange.MoveRecord:
                        break;
                    case ParameterTimeHistoryChange.ClearRecord:
                        break;
                }
            }
        }

        protected void StartDurationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    if(null != frontend)
                    {
                        // The start duration goes to both the level trigger and the sound
                        // recording block, so the two use the same value.
                        internalLevelTrigger.StartDuration = parameter.ValueInt32;
                        soundRecordingBlock.TriggerStartDuration = parameter.ValueInt32;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        protected void StopDurationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    if(null != frontend)
                    {
                        // The stop duration is kept in step the same way as the start duration.
                        internalLevelTrigger.StopDuration = parameter.ValueInt32;
                        soundRecordingBlock.TriggerStopDuration = parameter.ValueInt32;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

        protected void LevelSlopeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (null == parameter) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.WriteMemoryValue:
                case ParameterChange.WriteMemoryDialogValue:
                    if(null != frontend)
                        internalLevelTrigger.RisingEdge = (LevelSlope)parameter.Value == LevelSlope.Rising;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Constraint:
                    SetupParameterChanged(true);
                    break;
            }
        }

		/// <summary>
		/// Accepts any event and does nothing.
		/// </summary>
		protected void dummyHandler(object sender, ParameterEventArgs e)
		{
		}

        #endregion AfterChangeHandlers
	}
}
