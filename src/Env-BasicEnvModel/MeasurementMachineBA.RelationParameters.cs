/*
 * Loads the per-relation measurement results of a function from the working project's storage,
 * lays them out in flat relation-by-band output arrays, and derives room averages from them.
 * LoadRelationParametersLeq reads each relation's "Data" recording into a cloned parameter
 * collection and publishes the concatenated Leq spectra and status. It then calls
 * CalculateRoomAverageLeq, which reads those same output arrays back, feeds the included relations
 * into the function's RoomAverageLeq accumulator, runs the checks and writes the averages. For B2
 * with background correction enabled, both methods go on to L2, and BackgroundCorrection corrects
 * L2's per-source averages using the B2 accumulator. LoadRelationParametersRT does the same for
 * the T2 reverberation categories, switching on ensembleAveraging between two averaging paths.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	using System;
	
	using PRIROLOR.BasicEnv;
	using PRIROLOR.BasicEnv.Application;
	using PRIROLOR.BasicEnv.Calculations;
	using static PRIROLOR.BasicEnv.Calculations.BACalculation;
	using PRIROLOR.BasicEnv.DebugTraces;
	using PRIROLOR.BasicEnv.Storage;
	using PRIROLOR.Platform;
	using PRIROLOR.Platform.Data;
	using PRIROLOR.Platform.Utility;
	
	public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine {
		/// <summary>
		/// Clears the function's room-average accumulator first, so a later return or throw never
		/// leaves stale averages behind. Unlike the RT loader, a missing function throws after
		/// tracing diagnostics.
		/// </summary>
		public virtual void LoadRelationParametersLeq( SuppFunc function, bool signalUI ) {
			( (RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[ function ] ).Clear();
            IPersistentDataFunctionProject project = (this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject);
            if (project == null)
                return;

            string functionName = function.ToString();
			IPersistentDataFunction leqFunction = project.Functions[functionName];
			if (leqFunction == null) {
				// Traces diagnostic context before the throw below, including a per-function
				// summary built by ProjectFunctions.
				DebugPrint.Trace ("Temp.Proj. exists: " + ((this.model.TemporaryProject != null) ? "Yes" : "No"));
				DebugPrint.Trace ("Project is " + project.FullPath);
				DebugPrint.Trace("project.Functions["+functionName+"] is NULL");
				DebugPrint.Trace ("Project Functions:" + ProjectFunctions(project));
				throw new System.InvalidProgramException("Null reference <leqFunction> in LoadRelationParametersLeq.");
			}
			// Makes sure the function folder has a "Data" recording. The variable is later reused
			// for each relation's own recording.
			IStorageRecording recording = leqFunction.StorageFolder.GetRecording("Data");
			if (recording == null)
				recording = leqFunction.StorageFolder.CreateRecording("Data");
			
			int totalNoRelations = 0;
			int noRelations = 0;
			IPersistentDataRelation relation = null;
			IPersistentDataRelationCollection relations = leqFunction.Relations;
			if (relations != null)
				totalNoRelations = relations.Count;
			else
				DebugPrint.Trace(functionName + ": <Relations> is NULL");
			// First pass only counts relations with data, so the result arrays can be sized
			// exactly before any recording is read.
			for (int i = 0; i < totalNoRelations; i++) {
				relation = relations[i];
				if (relation.HasData)
					noRelations++;
			}
			
			// With no relation data, the relation and room outputs are undefined and the
			// function's room parameter collection is still saved. A function outside L1, L2 and
			// B2 saves a null collection here.
			if (noRelations == 0) {
				UndefineRelationParametersLeq( function, signalUI );
				UndefineRoomParametersLeq(function);
				IParameterCollection roomParameterCollection = null;
				switch(function){
					case SuppFunc.L1: roomParameterCollection = (templateModel as BAModel).RoomParametersL1; break;
					case SuppFunc.L2: roomParameterCollection = (templateModel as BAModel).RoomParametersL2; break;
					case SuppFunc.B2: roomParameterCollection = (templateModel as BAModel).RoomParametersB2; break;
				}
				SaveRoomParameters(leqFunction, roomParameterCollection);
			} else {
				// The progress flag is raised for the loading work and lowered only at the end of
				// this branch. An exception in between leaves it set.
				outputParameters["ProgressIndicator"].ValueBoolean = true;
				short noBands = 0;
				string[] relationNames = new string[noRelations];
                short[] leq = null;
                int[] status = null;
				short[] Leq_Accumulated = null;
				int[] Status_Accumulated = null;
				// The function's save parameters are cloned once. Each relation's recording is
				// then loaded into that clone in turn, so the clone always holds the most recently
				// read relation.
				ParameterCollection functionParameterCollection = new ParameterCollection();
				ParameterCollection functionParameterCollectionClone = new ParameterCollection();
				(templateModel as BAModel).FunctionSaveParameters(function, functionParameterCollection);
                (templateModel as BAModel).CreateParametersClone( functionParameterCollection, functionParameterCollectionClone );
				int index = 0;
				int relationIndex = 0;
				// Each relation with data gets a block of noBands slots at index = relationIndex *
				// noBands. For example, with 21 bands the third relation with data fills slots 42
				// to 62. CalculateRoomAverageLeq relies on this layout.
				for (int i = 0; i < totalNoRelations; i++) {
					relation = leqFunction.Relations[i];
					if (relation.HasData) {
						string relationName = relation.Name;
						relationNames[relationIndex] = relationName;
						int magical = this.SourceNumber( relationName );
						recording = relation.StorageFolder.GetRecording("Data");
                        LoadSaveParametersClone(functionParameterCollectionClone, recording);
						
						leq = (short[])functionParameterCollectionClone["Leq"].Value;
						status = (int[])functionParameterCollectionClone["LeqStatus"].Value;

						// The arrays are allocated on the first relation with data, because the
						// band count is only known once the "Leq" axis descriptor of a loaded
						// clone is available.
						if (Leq_Accumulated == null) {
							if (noBands == 0)
								noBands = (short)( (AxisDescriptor)functionParameterCollectionClone["Leq"].Descriptors[AxisDescriptor.DescriptorType] ).Count;
							Leq_Accumulated = new short[ noBands * noRelations ];
							Status_Accumulated = new int[ noBands * noRelations ];
						}
						for (int j = 0; j < noBands; j++) {
							Leq_Accumulated[index + j] = leq[j];
							Status_Accumulated[index + j] = status[j];
						}
						// Temporary and excluded relations are still stored for display, but every
						// band gets the EXCLUDED flag.
						if ((relation.Temporary) || (relation.Excluded)) {
							for (int j = 0; j < noBands; j++)
								Status_Accumulated[index+j] |= CalculationSupport.EXCLUDED;
						}
						index += noBands;
						relationIndex++;
					}
				}
				// The descriptor of the last loaded clone serves as the band axis for both
				// relation outputs.
				AxisDescriptor descriptor = (AxisDescriptor)functionParameterCollectionClone["Leq"].Descriptors[AxisDescriptor.DescriptorType];
				
				IParameter parameter = outputParameters[function.ToString()+"RelationStatus"];
                SetAxisDescriptor(parameter, descriptor);
                // Relation names travel in UserObject in the same order as the blocks in Value, so
                // entry k names slots k*noBands onward.
                parameter.UserObject = relationNames;
				parameter.Value = Status_Accumulated;
				
				parameter = outputParameters[function.ToString()+"RelationSpectrum"];
   				SetAxisDescriptor(parameter, descriptor);
				parameter.UserObject = relationNames;
				parameter.Value = Leq_Accumulated;

				// Averaging reads the arrays just written above, so it has to come after them.
				CalculateRoomAverageLeq(function);
				// When B2 is loaded and background correction is on, L2 is reloaded too, so its
				// averages can be corrected against the fresh B2 data.
				if ((function == SuppFunc.B2) && setupParameters["CorrectForBackgroundNoise"].ValueBoolean)
					LoadRelationParametersLeq(SuppFunc.L2);
				if (signalUI)
					this.outputParameters["RelationsLoaded"].Value = true;
				outputParameters["ProgressIndicator"].ValueBoolean = false;
			}
		}
		
		/// <summary>
		/// Builds a diagnostic string of the MeasurementCounter of L1, L2, B2 and T2, with "null"
		/// for a missing function. The result looks like " L1 3, L2 null, B2 2, T2 0".
		/// </summary>
		private string ProjectFunctions(IPersistentDataFunctionProject project) {
			string types = "Unknown";
			string stg = " ";
			for (int i=0; i<4; i++) {
				switch (i) {
					case 0: types = "L1"; break;
					case 1: types = "L2"; break;
					case 2: types = "B2"; break;
					case 3: types = "T2"; break;
				}
				stg += (types+" ");
				if (project.Functions[types] != null)
					stg += (project.Functions[types].MeasurementCounter.ToString());
				else
					stg += ("null");
				// A separator follows the first three entries only, so the string doesn't end with
				// a comma.
				if (i<3)
					stg += ", ";
			}
			return stg;
		}
		
		/// <summary>
		/// Rebuilds the function's room average from the RelationSpectrum and RelationStatus
		/// outputs, not from storage. It returns early if no project is set or the spectrum is
		/// undefined.
		/// </summary>
		public virtual void CalculateRoomAverageLeq( SuppFunc function ) {
			( (RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).Clear();
			
			IParameterCollection roomParameters = null;
			switch(function){
				case SuppFunc.L1: roomParameters = (templateModel as BAModel).RoomParametersL1; break;
				case SuppFunc.L2: roomParameters = (templateModel as BAModel).RoomParametersL2; break;
				case SuppFunc.B2: roomParameters = (templateModel as BAModel).RoomParametersB2; break;
			}
			
			IParameter relationSpectrum = outputParameters[function.ToString()+"RelationSpectrum"];
            IParameter relationStatus = outputParameters[function.ToString() + "RelationStatus"];
            IPersistentDataFunctionProject project = (this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject);
            if ((project == null) || (relationSpectrum == null) || relationSpectrum.Undefined)
                return;

			string functionName = function.ToString();
			IPersistentDataFunction leqFunction = project.Functions[functionName];
			// Relations with data are counted again here, because the band count below is derived
			// from this count.
			int totalNoRelations = project.Functions[functionName].Relations.Count;
			int noRelations = 0;
			for (int i = 0; i < totalNoRelations; i++) {
				IPersistentDataRelation relation = project.Functions[functionName].Relations[i];
				if (relation.HasData)
					noRelations++;
			}
			
			// A single source is assumed unless Planned(function) holds. In that case the number
			// of level sources comes from setup.
			int noSources = 1;
			if (Planned(function))
				noSources = setupParameters["NoOfLevelSources"].ValueInt32;
			
			if (noRelations == 0) {
				UndefineRoomParametersLeq( function );
				SaveRoomParameters(leqFunction, roomParameters);
			} else {
				// The band count is the spectrum length divided by the number of relations with
				// data. For example, 63 values over 3 relations give 21 bands. This only holds
				// while the relation set matches what LoadRelationParametersLeq stored.
				short noBands = (short)(((short[])relationSpectrum.Value).Length / noRelations);
				short[] value = new short[noBands];
				int[] status = new int[noBands];
                short[] resAvgArr = null;
                short[][] avgLeqPerSource = null;
                double[] avgLeqDependsResAvgArr = null;
                double[][] avgLeqDepPerSource = null;
                int[] AvgLeqStatus = null;
                int[][] AvgLeqStatusGroup = null;
                int ncount;
                short[] resAvedLeqStdDevArr = null;
                short[][] avgLeqStdPerSource = null;
                int index = 0;
                bool firstTime = true;
				// index advances for every relation with data, including temporary or excluded
				// ones, so it stays aligned with the stored blocks even though those relations are
				// not averaged.
				for (int runIndex = 0; runIndex < totalNoRelations; runIndex++) {
					IPersistentDataRelation relation = project.Functions[functionName].Relations[runIndex];
					string name = relation.Name;
					if (relation.HasData) {
						int run = SourceNumber( name );
						for (int i = 0; i < noBands; i++) {
							value[i] = ((short[])relationSpectrum.Value)[index+i];
							status[i] = ((int[])relationStatus.Value)[index+i];
							// The display-only flags (6 dB rule and excluded) are cleared from the
							// local status copy before it goes into the average.
							CalculationSupport.Clr(ref status[i], CalculationSupport.VIOLATED6dBRULE | CalculationSupport.EXCLUDED);
						}
						if ((!relation.Temporary) && (!relation.Excluded)) {
							// The accumulator is initialised once, with the source and band
							// counts, on the first included relation. The run number from
							// SourceNumber picks the source each relation belongs to.
							if (firstTime) {
								((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).InitAverageLeq(noSources, noBands);
							}
							((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).AverageLeq(run, value, status);
							firstTime = false;
						}
						index += noBands;
					}
				}	
				// firstTime still being true means no relation was included, and every result
				// array stays null.
				if (firstTime == false) {
                    // The ISO standard uses the RoundTo01 variants of the accumulator getters, and
                    // other standards use the plain ones.
                    if (this.currentStandard == SuppStd.ISO) {
                        ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).GetAverageLeqRoundTo01( out resAvgArr, out avgLeqDependsResAvgArr, out AvgLeqStatus, out resAvedLeqStdDevArr );
                    } else {
                        ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).GetAverageLeq( out resAvgArr, out avgLeqDependsResAvgArr, out AvgLeqStatus, out resAvedLeqStdDevArr );
                    }
                    // Per-source averages are only fetched for more than one source and never for
                    // B2.
                    if (noSources > 1 && function != SuppFunc.B2 ) {
                        if (this.currentStandard == SuppStd.ISO) {
                            ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).GetAverageLeqPerSourceRoundTo01( out avgLeqPerSource, out avgLeqDepPerSource, out AvgLeqStatusGroup, out avgLeqStdPerSource ); 
                        } else {
                             ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).GetAverageLeqPerSource( out avgLeqPerSource, out avgLeqDepPerSource, out AvgLeqStatusGroup, out avgLeqStdPerSource ); 
                        }
                    }
                }

    			// The per-source L2 correction runs only with several sources, because it works on
    			// the per-source arrays filled above.
    			if ((function == SuppFunc.L2) && resAvgArr != null && setupParameters["CorrectForBackgroundNoise"].ValueBoolean && noSources > 1 && function != SuppFunc.B2) {
                    ncount = resAvgArr.Length;
                    short[][] L2_Accumulated = new short[noSources][];
                    int[][] L2_Status_Accumulated = new int[noSources][];
                    int[] L2_PosStatus_Accumulated = new int[noSources]; ;
                    double[][] L2_Accumulated_Exact = new double[noSources][];

                    int posStatus0 = 0;
                    // Copies each source's averages into fresh arrays and ORs all of its band
                    // status flags into one summary word per source. For example, flags 1 and 4 on
                    // different bands give 5.
                    for (int sourceIter = 0; sourceIter < noSources; sourceIter++)
                    {
                        posStatus0 = 0;
                        L2_Accumulated[sourceIter] = new short[ncount];
                        L2_Status_Accumulated[sourceIter] = new int[ncount];
                        L2_Accumulated_Exact[sourceIter] = new double[ncount];
                        for (int bandIter = 0; bandIter < ncount; bandIter++)
                        {
                            L2_Accumulated[sourceIter][bandIter] = avgLeqPerSource[sourceIter][bandIter];
                            L2_Accumulated_Exact[sourceIter][bandIter] = avgLeqDepPerSource[sourceIter][bandIter];
                            L2_Status_Accumulated[sourceIter][bandIter] = AvgLeqStatusGroup[sourceIter][bandIter];
                            posStatus0 |= L2_Status_Accumulated[sourceIter][bandIter];

                        }
                        L2_PosStatus_Accumulated[sourceIter] = posStatus0;

                    }

                    // The model's own setup parameter is checked again before the correction is
                    // applied.
                    if (this.model.SetupParameters["CorrectForBackgroundNoise"].ValueBoolean)
                        BackgroundCorrection(ref L2_Accumulated, ref L2_Status_Accumulated, ref L2_PosStatus_Accumulated, ref L2_Accumulated_Exact);
                    //Copy back the accumulated values
                    for (int sourceIter = 0; sourceIter < noSources; sourceIter++)
                    {
                        for (int bandIter = 0; bandIter < ncount; bandIter++)
                        {
                            avgLeqPerSource[sourceIter][bandIter] = L2_Accumulated[sourceIter][bandIter];
                            AvgLeqStatusGroup[sourceIter][bandIter] = L2_Status_Accumulated[sourceIter][bandIter];
                        }
                    }
                }

                AxisDescriptor descriptor = (AxisDescriptor)outputParameters["Leq"].Descriptors[AxisDescriptor.DescriptorType];
				// The standard deviation check applies to L1 and L2, and the 6 dB rule only to L1.
				// Both run on the status array before it is written out.
				if (!firstTime) {
					if ((function == SuppFunc.L1) || (function == SuppFunc.L2)) {
                        (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(resAvedLeqStdDevArr, AvgLeqStatus, function);
					}
					if (function == SuppFunc.L1)
                        (templateModel as BAModel).BAPostProcessing.CheckFor6dBRule(resAvgArr, AvgLeqStatus);
					outputParameters[function.ToString()+"RoomAverageSaveStatus"].Value = AvgLeqStatus;
					outputParameters[function.ToString()+"RoomAverageSave"].Value = resAvgArr;
					if (noSources > 1 && function != SuppFunc.B2) {
						for (int i = 0; i < noSources; i++) {
							if ((function == SuppFunc.L1)||(function == SuppFunc.L2)) {
								(templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(avgLeqStdPerSource[i], AvgLeqStatusGroup[i], function);
							}
							if (function == SuppFunc.L1)
                                (templateModel as BAModel).BAPostProcessing.CheckFor6dBRule(avgLeqPerSource[i], AvgLeqStatusGroup[i]);
							
							// Per-source outputs are numbered from 1, so source index 0 writes
							// "S1L1" and "S1L1Status".
							string resultName = (i+1).ToString();

							outputParameters["S" + resultName + function.ToString() + "Status"].Value = AvgLeqStatusGroup[i];
                            outputParameters["S" + resultName + function.ToString()].Value = avgLeqPerSource[i];
						}
					}
				} else {
					// With no included relation, the room and per-source outputs are undefined,
					// not left with earlier values.
					outputParameters[function.ToString()+"RoomAverageSaveStatus"].Undefined = true;
					outputParameters[function.ToString()+"RoomAverageSave"].Undefined = true;
					if (noSources > 1 && function != SuppFunc.B2) {
						for (int i = 0; i < noSources; i++) {
							string resultName = (i+1).ToString();
							outputParameters["S" + resultName + function.ToString()+"Status"].Undefined = true;
							outputParameters["S" + resultName + function.ToString()].Undefined = true;
						}
					}
				}
				// Room parameters are saved whether or not any relation was included.
				SaveRoomParameters(leqFunction, roomParameters);
                // With background correction, B2 averaging is followed by L2. This order matters
                // because BackgroundCorrection reads the B2 accumulator that has just been filled
                // here.
                if ((function == SuppFunc.B2) && setupParameters["CorrectForBackgroundNoise"].ValueBoolean)
					CalculateRoomAverageLeq(SuppFunc.L2);
			}
		}
		
		/// <summary>
		/// Convenience overload that always signals the UI.
		/// </summary>
		public void LoadRelationParametersRT() {
			bool signalUI = true;
			LoadRelationParametersRT(signalUI);
		}
		
		/// <summary>
		/// Works on T2 only. Both the category accumulator and the ensemble accumulator are
		/// cleared, because either may be used depending on ensembleAveraging.
		/// </summary>
		public void LoadRelationParametersRT(bool signalUI) {
			SuppFunc function = SuppFunc.T2;
			( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).Clear();
			( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).ClearEnsemble();
			
			IPersistentDataFunctionProject project = (this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject);
			if (project == null)
				return;
			string functionName = function.ToString();
			IPersistentDataFunction T2Function = project.Functions[functionName];
			// A missing T2 function is traced and the method returns, so the outputs keep their
			// prior state.
			if (T2Function == null) {
				DebugPrint.Trace("project.Functions["+functionName+"] is NULL");
				return;
			}
			IStorageRecording recording = T2Function.StorageFolder.GetRecording("Data");
			if (recording == null)
				recording = T2Function.StorageFolder.CreateRecording("Data");
			
			int totalNoRelations = 0;
			int noRelations = 0;
			IPersistentDataRelation relation = null;
			IPersistentDataRelationCollection relations = T2Function.Relations;
			if (relations != null)
				totalNoRelations = relations.Count;
			else
				DebugPrint.Trace(functionName + ": <Relations> is NULL");

			for (int i = 0; i < totalNoRelations; i++) {
				relation = relations[i];
				if (relation.HasData)
					noRelations++;
			}
			
			// With no relation data, relation and room outputs are undefined. The UI is still
			// signalled and the T2 room parameters are saved.
			if (noRelations == 0) {
				UndefineRelationAndRoomParameters();
				if (signalUI)
					this.outputParameters["RelationsLoaded"].Value = true;
				SaveRoomParameters(T2Function, (templateModel as BAModel).RoomParametersT2);
			} else {
				outputParameters["ProgressIndicator"].ValueBoolean = true;
				string[] rtInternalParamNames = PRIROLOR.BasicEnv.Application.BuildingAcousticsSetupParameterGroup.rtInternalParamNames;
				// The final entry of rtInternalParamNames is not treated as a category. Four
				// names, for example, give categories 0 to 2.
				short noCategories = (short)(rtInternalParamNames.Length - 1);
				short noBands = 0;
				string[] relationNames = new string[noRelations];
                // One flat relation-by-band array per category, using the same block layout as the
                // Leq path. Each array is allocated lazily on the first relation with data.
                short[][] values = new short[noCategories][];
                int[][] status = new int[noCategories][];
                short[][] avgValues = null;
                double[][] avgValueLevel = null;
                int[][] avgStatus = null;
                short[][] AvgRT20Regr = null;
                short[] avgReverbDecayVal = null;
                int i;
                short[] value = null;
                int[] stat = null;
                ParameterCollection RT_Accumulated = new ParameterCollection();
				ParameterCollection RT_AccumulatedClone = new ParameterCollection();
				(templateModel as BAModel).FunctionSaveParameters(function, RT_Accumulated);
				(templateModel as BAModel).CreateParametersClone( RT_Accumulated, RT_AccumulatedClone);
				int index = 0;
				int runIndex = 0;
				bool firstTime = true;
				for (i = 0; i < totalNoRelations; i++) {
					relation = T2Function.Relations[i];
					if (relation.HasData) {
						string relationName = relation.Name;
						relationNames[runIndex] = relationName;
						recording = relation.StorageFolder.GetRecording("Data");
						LoadSaveParametersClone(RT_AccumulatedClone, recording);
						for (int j = 0; j < noCategories; j++) {
							value = (short[])RT_AccumulatedClone[rtInternalParamNames[j]].Value;
							stat = (int[])RT_AccumulatedClone[rtInternalParamNames[j]+"Status"].Value;
							if (values[j] == null) {
								if (noBands == 0)
									noBands = (short)( (AxisDescriptor)RT_AccumulatedClone[rtInternalParamNames[0]].Descriptors[AxisDescriptor.DescriptorType] ).Count;
								values[j] = new short[ noBands * noRelations ];
								status[j] = new int[ noBands * noRelations ];
							}
							for (int k = 0; k < noBands; k++) {
								values[j][index + k] = value[k];
								status[j][index + k] = stat[k];
							} 
							// With ensembleAveraging on, each category of each included relation
							// is fed to AverageRT. InitAverageRT runs once, before the first such
							// call.
							if (((relation.Temporary) || (relation.Excluded)) == false && ensembleAveraging == EnsembleAveraging.on) {
								if (firstTime) {
									((RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).InitAverageRT(noCategories, noBands);
								}
								((RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function]).AverageRT(j, value, stat);
								firstTime = false;
							}
						} 
						// With ensembleAveraging off, the first included relation initialises the
						// ensemble from its T20Regression, ReverberationDecay and T20Status
						// arrays. Later included relations are added with AverageRTEnsemble.
						if ((((relation.Temporary) || (relation.Excluded)) == false) && ensembleAveraging == EnsembleAveraging.off) {
							if ( firstTime ) {
								( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[ function ] ).InitAverageRTEnsemble( (short[] )RT_AccumulatedClone["T20Regression"].Value,
                                    ( short[] )RT_AccumulatedClone["ReverberationDecay"].Value, ( int[] )RT_AccumulatedClone["T20Status"].Value );
								firstTime = false;
							} else {
								( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[ function ] ).AverageRTEnsemble( (short[])RT_AccumulatedClone["T20Regression"].Value,
                                    ( short[] )RT_AccumulatedClone["ReverberationDecay"].Value, ( int[] )RT_AccumulatedClone["T20Status"].Value );
							}
						}

						index += noBands;
						runIndex++;
					}
				}
				// Saved room parameters are loaded, and each category's stored room average and
				// status are passed to the accumulator as manual values before the averages are
				// read. When LoadRoomParameters reports them undefined, nulls are passed instead.
				if (firstTime == false) {
					ParameterCollection rtValuesAndStatusCollection = new ParameterCollection();
                    bool wasUndefined = LoadRoomParameters( T2Function, rtValuesAndStatusCollection );
                    for (int j = 0; j < noCategories; j++) {
						if(wasUndefined){
							value = null;
							stat = null;
						} else {
							string T2RoomAverageName = rtInternalParamNames[j];
							IParameter uiRTright = rtValuesAndStatusCollection[T2RoomAverageName+"RoomAverage"];
							IParameter uiRTstat = rtValuesAndStatusCollection[T2RoomAverageName+"RoomAverageStatus"];
							value = (short[])uiRTright.Value;
							stat = (int[])uiRTstat.Value;
						}
						if (ensembleAveraging == EnsembleAveraging.on)
							( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).SetManualAverageRT(j, value, stat);
						else
							( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).SetManualAverageRTEnsemble(j, value, stat);
					} 
					// Only the ensemble path also returns the T20 regression and the reverberation
					// decay averages.
					if ( ensembleAveraging == EnsembleAveraging.on )
						( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).GetAverageRT(out avgValues, out avgValueLevel, out avgStatus);
					else
						( (RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[function] ).GetAverageRTEnsemble(out avgValues, out avgValueLevel, out avgStatus, out AvgRT20Regr, out avgReverbDecayVal);
					
				}
				// Category 0's descriptor is used as the band axis for every RT output.
				AxisDescriptor descriptor = (AxisDescriptor)( RT_AccumulatedClone[rtInternalParamNames[0]].Descriptors[AxisDescriptor.DescriptorType] );
				// Relation spectra and status are published even when no relation was included in
				// an average.
				for (i = 0; i < noCategories; i++) {
					string T2VariableName = rtInternalParamNames[i];
					IParameter uiRTleft = outputParameters[T2VariableName+"RelationSpectrum"];
					SetAxisDescriptor(uiRTleft, descriptor);
					uiRTleft.UserObject = relationNames;
					uiRTleft.Value = values[i];
					uiRTleft = outputParameters[T2VariableName+"RelationStatus"];
					SetAxisDescriptor(uiRTleft, descriptor);
					uiRTleft.UserObject = relationNames;
					uiRTleft.Value = status[i];
				}
				if (firstTime == false) {
					for (i = 0; i < noCategories; i++) {
						string T2VariableName = rtInternalParamNames[i];
						IParameter uiRT = outputParameters[T2VariableName+"RoomAverage"];
						IParameter uiRTstat = outputParameters[T2VariableName+"RoomAverageStatus"];
						SetAxisDescriptor(uiRT, descriptor);
						uiRT.Value = avgValues[i];
						SetAxisDescriptor(uiRTstat, descriptor);
						uiRTstat.Value = avgStatus[i];
					}
					// Regression and decay room averages exist only on the ensemble path. On the
					// other path, those outputs are undefined.
					if ( ensembleAveraging == EnsembleAveraging.off ) {
                        for (i = 0; i < noCategories; i++) {
                            string postVariableName = rtInternalParamNames[i];
                            IParameter uiRT = outputParameters[postVariableName + "RoomAverageRegression"];
                            SetAxisDescriptor(uiRT, descriptor);
                            uiRT.Value = AvgRT20Regr[i];
                        }
                        IParameter uiReverbDecay = outputParameters["ReverberationDecayRoomAverage"];
                        SetAxisDescriptor(uiReverbDecay, descriptor);
                        uiReverbDecay.Value = avgReverbDecayVal;
					} else {
						UndefineEnsambleRoommParameters();
					}
				} else {
					// No included relation means no room average, so both the common and the
					// ensemble room outputs are undefined.
					UndefineCommonRoomParameters();
					UndefineEnsambleRoommParameters();
				}
				if (signalUI)
					this.outputParameters["RelationsLoaded"].Value = true;
				SaveRoomParameters(T2Function, (templateModel as BAModel).RoomParametersT2);
				outputParameters["ProgressIndicator"].ValueBoolean = false;
			}
		}
		
		/// <summary>
		/// Fills the RefCurveReductionSpectrum output over its full axis. short.MinValue marks
		/// bands with no value.
		/// </summary>
		private void RefCurveOnOff(short[] RefCurveCalculations, short[] ReductionSpectrum, int refStartBand, int refStopBand) {
			IParameter parameter = outputParameters["RefCurveReductionSpectrum"];
			AxisDescriptor ad = (AxisDescriptor)parameter.Descriptors[AxisDescriptor.DescriptorType];
			short[] values = new short[ad.Count];
			// The reference curve starts at refStartBand, so its entry 0 lands at that band's
			// offset on the axis. For example, an axis starting at 10 with refStartBand 13 gives
			// offset 3, and entries 0 onward fill values[3] onward.
			int startBandIndex = refStartBand - ad.FirstValue;
			int noBands = ad.Count;
			for (int i = 0; i<noBands; i++)
				values[i] = short.MinValue;
			
			// Any selection other than the two cases leaves every band at short.MinValue.
			switch (setupParameters["SelectedRefCurveReductionSpectrum"].ValueString) {
				case "RefCurve": {  
						for (int i = 0; i < ad.Count-startBandIndex; i++)
							values[i+startBandIndex] = RefCurveCalculations[i];
					break;
				}
				case "DeviationRefCurveReduction": {  
						// The deviation is the reduction value minus the reference curve, and it
						// is only written where the curve is defined. For example, 520 minus 500
						// gives 20.
						for (int i = 0; i < ad.Count-startBandIndex; i++) {
							if (RefCurveCalculations[i] != short.MinValue)
								values[i+startBandIndex] = (short)(ReductionSpectrum[i+startBandIndex]-RefCurveCalculations[i]);
                      	}
					break;
				}
			} 
			parameter.Value = values;
		}
		
		/// <summary>
		/// Undefines the reduction outputs and then saves the reduction parameters, so the stored
		/// copy matches what is displayed.
		/// </summary>
		private void ClearDisplayedValues() {
			outputParameters ["ReductionRatingVP1"].Undefined = true;
			outputParameters ["ReductionRatingVP2"].Undefined = true;
			outputParameters ["ReductionRatingVP3"].Undefined = true;
			outputParameters ["ReductionSpectrum"].Undefined = true;
			outputParameters ["RefCurveReductionSpectrum"].Undefined = true;
			outputParameters ["ReductionStatus"].Undefined = true;
			outputParameters ["ReductionSpectrumStatus"].Undefined = true;
			SaveReductionParameters();
		}
		
		/// <summary>
		/// Writes the model's reduction parameters to the project-level "Data" recording, creating
		/// it if it is missing. With no working project, nothing is written.
		/// </summary>
		protected virtual void SaveReductionParameters() {
			IPersistentDataFunctionProject project = this.model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;
			if (project != null) {
				IStorageFolder folder = project.StorageFolder;
				IStorageRecording recording = folder.GetRecording("Data");
				if (recording == null)
					recording = folder.CreateRecording("Data");
				// The recording is disposed in finally, so it is released even if writing throws.
				try {
					(templateModel as BAModel).WriteRecording( recording, (templateModel as BAModel).ReductionParameters, "" );
				} finally {
					if (recording != null) {
						recording.Dispose();
						recording = null;
					}
				}
			}
		}
		
        /// <summary>
        /// Corrects the per-source L2 averages for background noise, using the current B2 room
        /// average as the background. The B2 accumulator must already be filled, as
        /// CalculateRoomAverageLeq ensures for B2 before L2.
        /// </summary>
        public void BackgroundCorrection( ref short[][] L2_Avg, ref int[][] L2_Status, ref int[] L2_PosStatus, ref double[][] L2_AvgExact ) {
			LabOrField LOF;
			string formulaName = "";
			if (currentTask == SuppTask.Airborne) {
				formulaName = ((Airb_Formula)setupParameters["SelectedReductionParameter"].Value).ToString();

			} else if (currentTask == SuppTask.Impact) {
				formulaName = ((Impact_Formula)setupParameters["SelectedReductionParameter"].Value).ToString();
			}
			// The formulas "R" and "Ln" select lab conditions. Any other name selects field,
			// including the empty name left when the task is neither airborne nor impact.
			if ((formulaName.Equals("R"))||(formulaName.Equals("Ln"))) {
				LOF = Calculations.BACalculation.LabOrField.Lab;
			} else {
				LOF = Calculations.BACalculation.LabOrField.Field;
			}
			
            // A one-element holder, so the B2 standard deviation array can be received as an out
            // argument.
            short[][] L1L2_Exact = new short[1][];
            short[] L1L2_TestResAvgArr;
		    double[] L1L2_AvgLeqDependsResAvgArr;
			int[] L1L2_avgLeqOverAllStatus;
			int posStatus = 0;
			Background_Correction_calc BC = new Calculations.BACalculation.Background_Correction_calc();
            if (this.currentStandard == SuppStd.ISO) {
                ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[SuppFunc.B2]).GetAverageLeqRoundTo01(out L1L2_TestResAvgArr, out L1L2_AvgLeqDependsResAvgArr, out L1L2_avgLeqOverAllStatus, out L1L2_Exact[0]);
            } else {
                ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[SuppFunc.B2]).GetAverageLeq(out L1L2_TestResAvgArr, out L1L2_AvgLeqDependsResAvgArr, out L1L2_avgLeqOverAllStatus, out L1L2_Exact[0]);
            }
			// All B2 band status flags are ORed into posStatus, giving one summary word for the
			// background.
			if ((L1L2_AvgLeqDependsResAvgArr != null) || (L1L2_avgLeqOverAllStatus != null)) {
				for (int i = 0; i < L1L2_AvgLeqDependsResAvgArr.Length; i++) {
					posStatus |= L1L2_avgLeqOverAllStatus[i];
				}
			}
			// The correction runs only when L2 has values and status for the first source, and the
			// B2 band count matches L2's or the B2 arrays are missing.
			if ((L2_Avg != null) && (L2_Avg[0] != null) && (L2_Status != null) && (L2_Status[0] != null)) {
				if ((L1L2_AvgLeqDependsResAvgArr == null) || (L1L2_avgLeqOverAllStatus == null) || (L2_Avg[0].Length == L1L2_AvgLeqDependsResAvgArr.Length)) {
					BC.Background_Correction(this.currentStandard,LOF, ref L2_Avg, ref L2_Status, ref L2_PosStatus,
											 L1L2_AvgLeqDependsResAvgArr, L1L2_avgLeqOverAllStatus, posStatus, ref L2_AvgExact);
				}
			}
        }
	}
}
