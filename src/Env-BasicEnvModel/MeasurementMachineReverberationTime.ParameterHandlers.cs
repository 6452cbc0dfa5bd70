/*
 * Handles parameter change events for a reverberation time measurement machine and rebuilds its
 * per-relation and room-average outputs. After-change handlers copy a new setup value into
 * post-processing, the frontend noise generator or a local field, then flag the setup as changed,
 * either critically (SetupParameterChanged) or not (SetupParameterNotCriticalChanged).
 * Before-change handlers can veto an edit by setting eventArgs.Fail, after checking
 * CriticalSetupChangeAllowed, ConfirmChange or a relation lock. LoadRelationParameters reads each
 * relation that has data from the working project, packs their spectra into flat arrays and feeds
 * a plain or ensemble room average, chosen by the ensembleAveraging field. It then writes the
 * output parameters and persists them through SaveRoomParameters.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Implementation of the Measurement machine shared by ReverberationTime and ReverberationTimeSLM.
  /// </summary>
  public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
  {
    #region Protected and private fields

    /// <summary>
    /// Descriptor category of axis descriptors
    /// </summary>
    private const long axisCategory = 13L;

    #endregion

    #region Parameter change handlers

    #region WBLowerFrequency_AfterChange

    /// <summary>
    /// Eventlistener for WBLowerFrequency's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void WBLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      // Events raised by anything other than an IParameter are ignored; every handler in this file
      // starts with the same guard.
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      // Value and Defaulted share one path; Undefined only flags the change; any other part is
      // ignored.
      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The range is adjusted before post-processing receives the new lower frequency, which
          // is passed as the parameter's string form rather than as a number.
          AdjustFrequencyRange(AdjustFreqType.SetWBLower);
          ((ReverberationTimeModel)templateModel).RTPostProcessing.LowerFrequency = param.ValueString;
          // Frequency limits count as a non-critical setup change, unlike the noise generator
          // handlers below, which call SetupParameterChanged.
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }

    #endregion
    #region WBHigherFrequency_AfterChange

    /// <summary>
    /// Eventlistener for WBHigherFrequency's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void WBHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      // Works like the lower-frequency handler, but uses SetWBHigher and sets the post-processing
      // UpperFrequency.
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          AdjustFrequencyRange(AdjustFreqType.SetWBHigher);
          ((ReverberationTimeModel)templateModel).RTPostProcessing.UpperFrequency = param.ValueString;
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }

    #endregion
    #region EnsembleAveraging

    /// <summary>
    /// Eventlistener for EnsambleAveraging's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void EnsembleAveragingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The field must be updated before LoadRelationParameters runs, because that method
          // picks plain or ensemble room averaging from it; reversing the order would rebuild the
          // outputs in the old mode.
          ensembleAveraging = (EnsembleAveraging)param.Value;
          LoadRelationParameters();
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }

    #endregion
    #region GeneratorType_AfterChange

    /// <summary>
    /// Eventlistener for GeneratorTypes's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void GeneratorTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // Enable states are only touched when the excitation is interrupted noise; with other
          // excitations they keep whatever state they had. An internal generator enables all five
          // parameters, while an external one keeps BuildUpTime and EscapeTime enabled and
          // disables noise type, level and equalization.
          if ((Excitation)setupParameters["Excitation"].Value == Excitation.InterruptedNoise)
          {
            if ((GeneratorType)param.Value == GeneratorType.Internal)
            {
              setupParameters["NoiseType"].Enabled = true;
              setupParameters["NoiseLevel"].Enabled = true;
              setupParameters["BuildUpTime"].Enabled = true;
              setupParameters["EscapeTime"].Enabled = true;
              setupParameters["SoundSourceEqualizationType"].Enabled = true;
            }
            else
            {
              setupParameters["NoiseType"].Enabled = false;
              setupParameters["NoiseLevel"].Enabled = false;
              setupParameters["BuildUpTime"].Enabled = true;
              setupParameters["EscapeTime"].Enabled = true;
              setupParameters["SoundSourceEqualizationType"].Enabled = false;
            }
          }
          // The frontend is only written when measurements are supported, but the enable-state
          // logic above runs in either case.
          if (measurementsSupported)
            frontend.Settings.NoiseGeneratorInternal = (GeneratorType)param.Value == GeneratorType.Internal;
          // Generator settings go through ActionsAfterChange and are then flagged as a critical
          // setup change.
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterChanged(true);
          break;
      }
    }

    #endregion
    #region NoiseType_AfterChange

    /// <summary>
    /// Eventlistener for NoiseTypes's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void NoiseTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // Without measurement support the frontend is left alone, but the change is still
          // flagged as critical.
          if (measurementsSupported)
          {
            // Any noise type other than Pink is sent to the frontend as white noise.
            if ((NoiseType)param.Value == NoiseType.Pink)
              frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.Pink;
            else
              frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.White;
          }
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterChanged(true);
          break;
      }
    }

    #endregion
    #region NoiseLevel_AfterChange

    /// <summary>
    /// Eventlistener for NoiseLevels's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void NoiseLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The level goes to the frontend as a single-precision value.
          if (measurementsSupported)
            frontend.Settings.NoiseGeneratorLevel = param.ValueSingle;
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterChanged(true);
          break;
      }
    }

    #endregion
    #region SoundSource_EqualizationType_AfterChange

    /// <summary>
    /// Eventlistener for SoundSource_EqualizationType's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void SoundSourceEqualizationTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The equalization enum is passed to the frontend unchanged.
          if (measurementsSupported)
            frontend.Settings.NoiseGeneratorEqualization = (SoundSourceEqualizationType)param.Value;
          ActionsAfterChange();
          SetupParameterChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterChanged(true);
          break;
      }
    }

    #endregion
    #region BuildUpTime_AfterChange

    /// <summary>
    /// Eventlistener for BuildUpTimes's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void BuildUpTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The stored value is one more than the parameter's integer, e.g. a parameter value of 3
          // gives buildUpTime 4; the frontend is not told.
          buildUpTime = param.ValueInt32 + 1;
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }

    #endregion
    #region OutputDevice_AfterChange

    /// <summary>
    /// Eventlistener for OutputDevice's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void DeviceNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          // Only a Value change does anything, and only while changedFromProject is set; Defaulted
          // and Undefined are ignored.
          if (changedFromProject != null)
          {
            // success stays true unless the catch block finds no template; the finally block uses
            // it to choose between a reset transition and safe mode.
            bool success = true;
            try
            {
              // Make sure that the project exists
              string path = changedFromProject.Device.FullPath;

              // If either temporary project of the annotation job was made from one of the four
              // logging templates, nothing is copied and the relation selector is left as it is,
              // but the finally block still resets the state machine.
              IPersistentDataJob annotationJob = model.CurrentDevice.AnnotationJob;
              bool noLinksToDisplay = false;
              if (annotationJob != null)
              {
                IPersistentDataFunctionProject project0 = annotationJob.GetProject("Temporary0") as IPersistentDataFunctionProject;
                IPersistentDataFunctionProject project1 = annotationJob.GetProject("Temporary1") as IPersistentDataFunctionProject;
                if (project0 != null)
                {
                  if (project0.TemplateTypeName == "LoggingSLM" || project0.TemplateTypeName == "LoggingCPB" || project0.TemplateTypeName == "EnhancedLoggingSLM" || project0.TemplateTypeName == "EnhancedLoggingCPB")
                    noLinksToDisplay = true;
                }
                if (project1 != null)
                {
                  if (project1.TemplateTypeName == "LoggingSLM" || project1.TemplateTypeName == "LoggingCPB" || project1.TemplateTypeName == "EnhancedLoggingSLM" || project1.TemplateTypeName == "EnhancedLoggingCPB")
                    noLinksToDisplay = true;
                }
              }

              if (!noLinksToDisplay)
              {
                // Existing temporary projects are deleted first. Then the storage folders of every
                // receiver and source of the previous project's "T2" function are copied into the
                // model's temporary project.
                model.DeleteTemporaryProjects();

                IPersistentDataFunctionProject destinationProject = model.TemporaryProject as IPersistentDataFunctionProject;
                IPersistentDataReceiverCollection receiverCollection = changedFromProject.Functions["T2"].Receivers;
                foreach (IPersistentDataReceiver receiver in receiverCollection)
                  receiver.StorageFolder.CopyTo(destinationProject.StorageFolder);
                IPersistentDataSourceCollection sourceCollection = changedFromProject.Functions["T2"].Sources;
                foreach (IPersistentDataSource source in sourceCollection)
                  source.StorageFolder.CopyTo(destinationProject.StorageFolder);

                // The current project is cleared before the copied temporary project becomes the
                // working project, and the relation selector's value domain is then refreshed from
                // it.
                model.CurrentProject = null;
                model.SetupParameters["WorkingProject"].Value = destinationProject;
                ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();

                IParameter relationSelector = model.SetupParameters["RelationSelector"];
                // The relation selector is set to the first entry of its first explicit-list value
                // domain, then the relation outputs are rebuilt for the new working project.
                IValueDomainExplicitList vd = (IValueDomainExplicitList)relationSelector.ValueDomain.Elements[0];
                object[] values = (object[])vd.ListValues;

                relationSelector.Value = values[0];
                LoadRelationParameters();
              }
            }
            catch
            {
              // On any exception, including the FullPath read that checks the previous project,
              // the machine falls back to the current template. It reloads it, refreshes the
              // selector and relations, clears Init and restarts. Without a template the attempt
              // counts as failed.
              model.CurrentProject = null;
              if (model.CurrentTemplate != null)
              {
                templateModel.LoadFromTemplate(model.CurrentTemplate);
                ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();
                LoadRelationParameters();
                Init = false;

                Start();

                success = true;
              }
              else
                success = false;
            }
            finally
            {
              // changedFromProject is cleared on every path so the copy is not attempted again; a
              // failure sends the model to safe mode instead of resetting the state machine.
              changedFromProject = null;
              if (success)
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Reset);
              else
                model.SetSafeMode();
            }
          }
          break;
      }
    }


    #endregion
    #region ReverbMeasMode_AfterChangeHandler

    /// <summary>
    /// Eventlistener for ReverbMeasModesf after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void ReverbMeasModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          if (measurementsSupported)
          {
            // The measurement mode is only acted on when measurements are supported; a value that
            // is none of the three modes skips both calls, and every path flags a non-critical
            // change.
            MeasurementMode newVal = (MeasurementMode)param.Value;

            // Parallel and mixed modes pass -1 to AdjustSingleFrequencyBandToCopy before serial
            // init. Serial mode only reinitialises.
            if (newVal == MeasurementMode.Parallel || newVal == MeasurementMode.Mixed)
            {
              AdjustSingleFrequencyBandToCopy(-1);
              SerialMeasurementInit();
            }
            else if (newVal == MeasurementMode.Serial)
              SerialMeasurementInit();
          }
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }
    #endregion
    #region ReverbSerialMeasIndexes_AfterChange

    /// <summary>
    /// Eventlistener for ReverbSerialMeasIndexes's after change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void ReverbSerialMeasIndexes_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
        case ParameterChange.Defaulted:
          // The serial indexes are not stored here; every handled part only flags a non-critical
          // setup change.
          SetupParameterNotCriticalChanged(true);
          break;
        case ParameterChange.Undefined:
          SetupParameterNotCriticalChanged(true);
          break;
      }
    }
    #endregion
    #endregion

    #region IMeasurementMachine Members

    /// <summary>
    /// The frontend needed by the actions
    /// </summary>
    public override FrontendBase Frontend
    {
      get
      {
        // Returns the machine's frontend field, the same object the noise generator handlers write
        // their settings to.
        return frontend;
      }
    }
    #endregion

    #region Action implementations

    /// <summary>
    /// Loads the relations into the room parameters
    /// </summary>
    public void LoadRelationParameters()
    {
      // Without a working project the method returns at once, so RelationsLoaded, the progress
      // indicator and the outputs are not touched.
      IPersistentDataFunctionProject workingProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
      if (workingProject == null)
        return;

      // Relations are read from the lowercase function, while the uppercase function's relation
      // count is only used as a gate below.
      const string measurementFunctionName = "t2";
      const string rtMeasurementFunctionName = "T2";
      int relations = workingProject.Functions[measurementFunctionName].Relations.Count;
      int rtRelations = workingProject.Functions[rtMeasurementFunctionName].Relations.Count;

      // The first pass counts relations that have data, so the name array and the flat
      // per-relation arrays can be sized exactly.
      int definedMeasurementRelations = 0;
			for (int relationIndex = 0; relationIndex < relations; relationIndex++)
			{
				IPersistentDataRelation relation = workingProject.Functions[measurementFunctionName].Relations[relationIndex];
				if (relation.HasData)
					definedMeasurementRelations++;
			}

      // With no relations under "T2", or none with data, everything is undefined and saved. RelationsLoaded is still
      // set, so listeners see the load as finished.
      if (rtRelations == 0 || definedMeasurementRelations == 0)
      {
        UndefineRelationAndRoomParameters();
        outputParameters["RelationsLoaded"].Value = true;
				SaveRoomParameters();
        return;
      }

      // The progress indicator is only raised past the early-return path, and is cleared again
      // after saving at the end.
      outputParameters["ProgressIndicator"].ValueBoolean = true;

      string[] sfNames = ReverberationTimeSetupParameterGroup.rtParamNames;
      // The last entry of rtParamNames is left out of every loop here, e.g. five names give numRt
      // 4 and the indexes 0 to 3.
      short numRt = (short)(sfNames.Length - 1);
      // Taken once, from the axis descriptor count of the first loaded spectrum, and used for
      // every relation and every name. For example, 3 relations with 21 values each give arrays of
      // 63 entries filled at offsets 0, 21 and 42.
      short numberOfSingleValues = 0;

      string[] relationNames = new string[definedMeasurementRelations];

      short[] spectrum = null;
      int[] status = null;
      short[][] arrayParam = new short[numRt][];
      int[][] statusParam = new int[numRt][];

      short[][] roomSpectrum = null;
      double[][] roomSpectrumDouble = null;
      int[][] roomStatus = null;

      short[][] ensembleSpectrum = null;
      short[] averageEnsambleSpectrum = null;

      // One clone collection is reused, and each relation's recording overwrites the values read
      // for the previous relation.
      IParameterCollection saveParametersClone = ((ReverberationTimeModel)templateModel).SaveParametersClone;

      //save parameter = RT
      int relativeOffset = 0;
      // relationCounter indexes relationNames, so names follow the same order as the blocks in the
      // flat arrays.
      int relationCounter = 0;

      // Stays true until some relation contributes to an average; it controls averager
      // initialisation and whether room-average outputs are written or undefined.
      bool firstPoint = true;

      for (int relationIndex = 0; relationIndex < relations; relationIndex++)
      {
        IPersistentDataRelation relation = workingProject.Functions[measurementFunctionName].Relations[relationIndex];

        if (relation.HasData)
        {
          string relationName = relation.Name;
          relationNames[relationCounter] = relationName;

					// Each relation's values come from its "Data" recording.
					IStorageRecording recording = relation.StorageFolder.GetRecording("Data");
          LoadSaveParametersClone(saveParametersClone, recording);

          for (int rtIndex = 0; rtIndex < numRt; rtIndex++)
          {
            // Each spectrum is paired with a status array stored under the same name plus
            // "Status".
            spectrum = (short[])saveParametersClone[sfNames[rtIndex]].Value;
            status = (int[])saveParametersClone[sfNames[rtIndex] + "Status"].Value;

            if (arrayParam[rtIndex] == null)
            {
              if (numberOfSingleValues == 0)
                numberOfSingleValues = (short)((AxisDescriptor)saveParametersClone[sfNames[rtIndex]].Descriptors[axisCategory]).Count;

              arrayParam[rtIndex] = new short[numberOfSingleValues * definedMeasurementRelations];
              statusParam[rtIndex] = new int[numberOfSingleValues * definedMeasurementRelations];
            }

            // The relation's values go into its own block starting at relativeOffset, one block
            // per relation with data.
            for (int valueIndex = 0; valueIndex < numberOfSingleValues; valueIndex++)
            {
              arrayParam[rtIndex][relativeOffset + valueIndex] = spectrum[valueIndex];
              statusParam[rtIndex][relativeOffset + valueIndex] = status[valueIndex];
            }

            // Calculate common spectrum when ensemble averaging is off
            if (!relation.Temporary && !relation.Excluded && ensembleAveraging == EnsembleAveraging.off)
            {
              // The plain averager is initialised once, at index 0 of the first eligible relation,
              // before its first AverageRT call; firstPoint is cleared right after that first
              // call.
              if (firstPoint)
                ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.InitAverageRT(numRt, numberOfSingleValues);

              ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.AverageRT(rtIndex, spectrum, status);
              firstPoint = false;
            }
          }
          // Ensemble averaging runs once per relation, not once per name, using the T20
          // regression, decay and T20 status. The first eligible relation initialises the ensemble
          // with its data instead of being averaged. Temporary or excluded relations still appear
          // in the relation spectra but never in an average.
          if (!relation.Temporary && !relation.Excluded && ensembleAveraging == EnsembleAveraging.on)
          {
            if (firstPoint)
            {
              ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.InitAverageRTEnsemble((short[])saveParametersClone["T20Regression"].Value,
              (short[])saveParametersClone["ReverberationDecay"].Value,
              (int[])saveParametersClone["T20Status"].Value);
              firstPoint = false;
            }
            else
              ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.AverageRTEnsemble((short[])saveParametersClone["T20Regression"].Value,
              (short[])saveParametersClone["ReverberationDecay"].Value,
              (int[])saveParametersClone["T20Status"].Value);
          }
          // Advances to the next block, keeping relation i's values at positions
          // i*numberOfSingleValues onwards.
          relativeOffset += numberOfSingleValues;
          relationCounter++;
        }
      }

      // Save common room and ensemble spectrum
      if (!firstPoint)
      {
        // Reads the result from the averager that matches the current ensembleAveraging mode.
        if (ensembleAveraging == EnsembleAveraging.off)
          ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.GetAverageRT(out roomSpectrum, out roomSpectrumDouble, out roomStatus);
        else
          ((ReverberationTimeModel)templateModel).RTPostProcessing.RoomAverage.GetAverageRTEnsemble(out roomSpectrum, out roomSpectrumDouble, out roomStatus, out ensembleSpectrum, out averageEnsambleSpectrum);
      }

      // Save the spectra to the parameters
			AxisDescriptor axDescriptorReverb = (AxisDescriptor)saveParametersClone["T20"].Descriptors[axisCategory];

      // Relation spectra and status are written for every name, even when nothing was averaged.
      // The axis descriptor comes from T20 of the last loaded clone, and UserObject carries the
      // relation names that match the blocks.
      for (int rtIndex = 0; rtIndex < numRt; rtIndex++)
      {
        string paramName = sfNames[rtIndex];

        IParameter roomParam = outputParameters[paramName + "RelationSpectrum"];
        SetAxisDescriptor(roomParam, axDescriptorReverb);
        roomParam.UserObject = relationNames;
        roomParam.Value = arrayParam[rtIndex];

        roomParam = outputParameters[paramName + "RelationStatus"];
        SetAxisDescriptor(roomParam, axDescriptorReverb);
        roomParam.UserObject = relationNames;
        roomParam.Value = statusParam[rtIndex];
      }

      // Room averages are only written if at least one relation contributed; otherwise both room
      // and ensemble outputs are marked undefined.
      if (!firstPoint)
      {
        for (int rtIndex = 0; rtIndex < numRt; rtIndex++)
        {
          string paramName = sfNames[rtIndex];

          IParameter roomParam = outputParameters[paramName + "RoomAverage"];
          SetAxisDescriptor(roomParam, axDescriptorReverb);
          roomParam.Value = roomSpectrum[rtIndex];

          roomParam = outputParameters[paramName + "RoomAverageStatus"];
          SetAxisDescriptor(roomParam, axDescriptorReverb);
          roomParam.Value = roomStatus[rtIndex];
        }

        // Regression and decay averages exist only in ensemble mode; in plain mode their outputs
        // are undefined so no stale ensemble result remains.
        if (ensembleAveraging == EnsembleAveraging.on)
        {
          for (int rtIndex = 0; rtIndex < numRt; rtIndex++)
          {
            string paramName = sfNames[rtIndex];

            IParameter roomParam = outputParameters[paramName + "RoomAverageRegression"];
            SetAxisDescriptor(roomParam, axDescriptorReverb);
            roomParam.Value = ensembleSpectrum[rtIndex];
          }

          IParameter roomParam1 = outputParameters["ReverberationDecayRoomAverage"];
          SetAxisDescriptor(roomParam1, axDescriptorReverb);
          roomParam1.Value = averageEnsambleSpectrum;

        }
        else
          UndefineEnsambleRoommParameters();
      }
      else
      {
        UndefineCommonRoomParameters();
        UndefineEnsambleRoommParameters();
      }


      // RelationsLoaded is set before saving, matching the early-exit path, and the progress
      // indicator is only cleared after the save.
      outputParameters["RelationsLoaded"].Value = true;
      SaveRoomParameters();
      outputParameters["ProgressIndicator"].ValueBoolean = false;

    }

    /// <summary>
    /// Writes the room parameters to the data recording of the working project
    /// </summary>
    /// <returns>True if nothing was written in project mode or writing failed, false when written</returns>
    private bool SaveRoomParameters()
    {
      // Outside instrument mode nothing is written and true is returned. The same value is returned
      // when there is no working project or the write fails. false means the room parameters were
      // written.
      if ((ModelMode)systemParameters["ModelMode"].Value != ModelMode.Instrument)
        return true;

      IPersistentDataFunctionProject workingProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
      if (workingProject == null)
        return true;

      bool failed = false;
      // An existing "Data" recording is reused and created only if missing.
      IStorageRecording recording = workingProject.StorageFolder.GetRecording("Data");
      if (recording == null)
        recording = workingProject.StorageFolder.CreateRecording("Data");

      // Any write exception is caught and reported only through the return value. The recording is
      // disposed in every case, and both callers in this file ignore the result.
      try
      {
        ((ReverberationTimeModel)templateModel).WriteRecording(recording, ((ReverberationTimeModel)templateModel).RoomParameters);
      }
      catch (Exception)
      {
        failed = true;
      }
      finally
      {
        if (recording != null)
        {
          recording.Dispose();
          recording = null;
        }
      }
      return failed;
    }

    /// <summary>
    /// Adds a descriptor for an axis to a parameter
    /// If, there is already an axis descriptor it is removed first.
    /// </summary>
    /// <param name="param">Descriptor</param>
    /// <param name="axisDescriptor">Descriptor</param>
    /// <returns></returns>
    private void SetAxisDescriptor(IParameter param, AxisDescriptor axisDescriptor)
    {
      // Any descriptor with the same axis key and category is removed first, so a parameter never
      // holds two axis descriptors; the same descriptor object is added to every parameter passed
      // in.
      IDescriptor descriptor = param.Descriptors[axisCategory, axisDescriptor.Category];
      if (descriptor != null)
        param.Descriptors.Remove(descriptor);
      param.Descriptors.Add(axisDescriptor);
    }

    /// <summary>
    /// Undefines the relation and room paramters.
    /// </summary>
    internal void UndefineRelationAndRoomParameters()
    {
      // Iterates over every name, unlike the loops in LoadRelationParameters, and skips only the
      // entry "None"; each name has four outputs undefined before the room and ensemble outputs.
      foreach (string paramName in ReverberationTimeSetupParameterGroup.rtParamNames)
      {
        if (paramName != "None")
        {
          outputParameters[paramName + "RelationSpectrum"].Undefined = true;
          outputParameters[paramName + "RelationStatus"].Undefined = true;
          outputParameters[paramName].Undefined = true;
          outputParameters[paramName + "Status"].Undefined = true;
        }
      }

      UndefineCommonRoomParameters();
      UndefineEnsambleRoommParameters();
    }

    /// <summary>
    /// Marks the plain room-average value and status outputs undefined for every name except
    /// "None"; their axis descriptors stay in place.
    /// </summary>
    private void UndefineCommonRoomParameters()
    {
      foreach (string paramName in ReverberationTimeSetupParameterGroup.rtParamNames)
      {
        if (paramName != "None")
        {
          outputParameters[paramName + "RoomAverage"].Undefined = true;
          outputParameters[paramName + "RoomAverageStatus"].Undefined = true;
        }
      }
    }


    /// <summary>
    /// Unlike the common room helper, this also strips the axis descriptor from each regression
    /// output and from the decay average.
    /// </summary>
    private void UndefineEnsambleRoommParameters()
    {
      foreach (string paramName in ReverberationTimeSetupParameterGroup.rtParamNames)
      {
        if (paramName != "None")
        {
          IParameter param = outputParameters[paramName + "RoomAverageRegression"];
          param.Undefined = true;
          IDescriptor axisDescriptorClone = param.Descriptors[axisCategory];
          if (axisDescriptorClone != null)
            param.Descriptors.Remove(axisDescriptorClone);
        }
      }

      IParameter param1 = outputParameters["ReverberationDecayRoomAverage"];
      param1.Undefined = true;
      IDescriptor axisDescriptorClone1 = param1.Descriptors[axisCategory];
      if (axisDescriptorClone1 != null)
        param1.Descriptors.Remove(axisDescriptorClone1);
    }


    /// <summary>
    /// Fills the clone collection from the given recording; the descriptor collection read
    /// alongside is thrown away, and the ParameterRecording is disposed when reading ends.
    /// </summary>
    private void LoadSaveParametersClone(IParameterCollection saveParametersClone, IStorageRecording recording)
    {
      IDataDescriptorCollection descriptors = new DataDescriptorCollection();
      using (ParameterRecording parameterRecording = new ParameterRecording(model, true, recording, saveParametersClone))
        parameterRecording.Read(descriptors);
    }
    #endregion

    #region Before Change Handlers

    #region BroadBandFreqWeight
    /// <summary>
    /// Event listener for BroadBandFreqWeight's before change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void BroadBandFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      // Only value changes are checked; if the user declines the confirmation, Fail vetoes the
      // change and ActionsBeforeChange is not run.
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          if (ConfirmChange(ConfirmedChange.Setup))
            ActionsBeforeChange();
          else
            eventArgs.Fail = true;
          break;
      }
    }

    #endregion
    #region PeakFreqWeight
    /// <summary>
    /// Event listener for PeakFreqWeight's before change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void PeakFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      // Same confirmation gate as the broadband weighting handler.
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          if (ConfirmChange(ConfirmedChange.Setup))
            ActionsBeforeChange();
          else
            eventArgs.Fail = true;
          break;
      }
    }
    #endregion
    #region RelationSelector
    /// <summary>
    /// Event listener for RelationSelector's before change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void RelationSelector_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          // A locked relation cannot be switched; the user gets a warning popup and the change is
          // vetoed.
          if (model.SetupParameters["RelationLocked"].ValueBoolean)
          {
            string errorMessage = model.Localization.GetString("GUI.Warning.CannotChangeRelation");
            model.QueryUser(errorMessage, PopUpButtons.Ok, PopUpSeverity.Warning);
            eventArgs.Fail = true;
          }
          break;
      }
    }
    #endregion
    #region CpbBandwidthParameter_BeforeChange

    /// <summary>
    /// Eventlistener for CpbBandwidths's before change event.
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          // The && short-circuits, so the user is only asked to confirm when a critical setup
          // change is allowed at all.
          if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
            ActionsBeforeChange();
          else
            eventArgs.Fail = true;
          break;
      }
    }

    #endregion
    #region ExcitationBeforeChange

    /// <summary>
    /// Eventlistener for Excitations before change event
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void ExcitationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          // Uses the same two-step gate as the bandwidth handler: critical change permission, then
          // user confirmation.
          if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
            ActionsBeforeChange();
          else
            eventArgs.Fail = true;

          break;
      }
    }

    #endregion
    #region MapBasedBeforeChange

    /// <summary>
    /// Eventlistener for SingleValueMapBaseds before change event
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void MapBasedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          // Uses the same critical-change and confirmation gate as the excitation handler.
          if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
            ActionsBeforeChange();
          else
            eventArgs.Fail = true;
          break;
      }
    }

    #endregion

    #region MapModeMeasMode_BeforeChange

    /// <summary>
    /// Eventlistener for MapModeMeasModes before change event
    /// </summary>
    /// <param name="sender">IParameter</param>
    /// <param name="eventArgs"></param>
    protected virtual void MeasAllPosBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      IParameter param = sender as IParameter;
      if (param == null)
        return;

      switch (eventArgs.Part)
      {
        case ParameterChange.Value:
          if (CriticalSetupChangeAllowed() && ConfirmChange(ConfirmedChange.Setup))
          {
            // During initialisation no map-mode conversion happens. Otherwise the data is
            // converted toward the requested value, which is not yet applied, and a failed
            // conversion vetoes the change.
            if (Init)
              ActionsBeforeChange();
            else
            {
              if (CheckAndConvertBetweenMapModes((MeasAllPos)eventArgs.NewValue))
                ActionsBeforeChange();
              else
                eventArgs.Fail = true;
            }
            break;
          }
          else
            eventArgs.Fail = true;
          break;
      }
    }
    #endregion


    #endregion
  }
}
