/*
 * Derives two occupational-noise levels, LAepd and LAepv, from one element of the LACeq-Group
 * output array by adding logarithmic time corrections to its integer value. The constructor picks
 * the Leq element at the given group index and hooks its AfterChange event: value changes may
 * recompute the matching elements of the LAepd-Group and LAepv-Group arrays, and undefined changes
 * clear them. With logging on, it also tracks the FreezeMode and ResultSelector setup parameters.
 * CreateNoSaveParameters has to create those output groups before any handler writes to them.
 * State changes are serialized through one CriticalSection, and Dispose detaches the event
 * handlers.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class PostProcessingOccHealth 
	{
		#region instance fields

		[System.CLSCompliant(false)]
			protected bool suspendUpdate;

		/// <summary>
		/// Serializes the setters, the event handlers and ReCalculateLepValues, so the corrections
		/// and freeze mode are not read while they are being changed.
		/// </summary>
		[System.CLSCompliant(false)]
			protected CriticalSection criticalSectionPostProcessing;

		protected bool                      disposed;
		protected ITemplateModelSupport     model;

		protected OutputParameterGroupIndex groupIndex;
		
		private bool                        logging;
		
		private TimeSpan                    exposureTime = new TimeSpan (7 * TimeSpan.TicksPerHour);
		private TimeSpan                    referenceTime = new TimeSpan(8 * TimeSpan.TicksPerHour);
		/// <summary>
		/// Corrections equal 1000 times log10 of a time ratio and are added directly to the Int16
		/// Leq value. Both start at zero and are computed only when ExposureTime or ReferenceTime
		/// is assigned, even though the default times above differ.
		/// </summary>
		private short                       exposureTimeCorrection;
		private short                       exposureAndReferenceTimeCorrection;

		/// <summary>
		/// Leq element of LACeq-Group at groupIndex, chosen once in the constructor; its changes
		/// drive all recalculation.
		/// </summary>
		private IParameter                  paramLeq;

		protected OutputParameterGroupIndex resultSelector = OutputParameterGroupIndex.Total;

		/// <summary>
		/// When false, ReCalculateLepValues returns without touching the outputs for a logged time
		/// or an undefined Leq.
		/// </summary>
		protected bool                      freezeMode;

		protected DateTimeZone               currentLoggingTime;

		public PostProcessingOccHealth (ITemplateModelSupport model, bool Logging, OutputParameterGroupIndex groupIndex)
		{
			this.model = model;

			logging = Logging;
			this.groupIndex = groupIndex;

			criticalSectionPostProcessing = new CriticalSection();
			
			this.freezeMode = false;

			this.suspendUpdate = false;

			// Setup parameter hooks are attached only with logging on, and Dispose detaches them
			// under the same condition.
			if (logging)
				{
					model.SetupParameters["FreezeMode"].AfterChange += new ParameterEventHandler(this.FreezeMode_AfterChange);
					model.SetupParameters["ResultSelector"].AfterChange += new ParameterEventHandler(this.ResultSelector_AfterChange);
				}
				
			// The cast gives null if LACeq-Group is not an array, and indexing by the enum value
			// needs an element at that position.
			IParameterArray groupLAeq = model.OutputParameters["LACeq-Group"] as IParameterArray;
			paramLeq = groupLAeq[(int)groupIndex];
			paramLeq.AfterChange += new ParameterEventHandler (this.LeqOutputParameterAfterChangeHandler);
		}

		public TimeSpan ExposureTime
			{
				set
					{
						try
							{
								criticalSectionPostProcessing.Enter();
								exposureTime = value;
								// 28800 s is 8 h. For a 7 h exposure the ratio is 0.875, log10
								// gives -0.058, and times 1000 that is -57.99, which the short
								// cast truncates toward zero to -57.
								exposureTimeCorrection = (short)(1000 * Math.Log10((exposureTime.TotalSeconds / 28800.0)));

								// The LAepv correction uses the configurable reference time
								// instead of the fixed 8 h; with the default 8 h reference it
								// equals the LAepd correction.
								exposureAndReferenceTimeCorrection = (short)(1000 * Math.Log10((exposureTime.TotalSeconds / referenceTime.TotalSeconds)));

								// Feeds a value change through the Leq handler so the new
								// correction applies at once, subject to that handler's checks;
								// the critical section is already held here.
								this.LeqOutputParameterAfterChangeHandler(paramLeq, new ParameterEventArgs(ParameterChange.Value));
							}
						finally
							{
								criticalSectionPostProcessing.Leave();
							}
					}
			}
		
		public TimeSpan ReferenceTime
			{
				set
					{
						try
							{
								criticalSectionPostProcessing.Enter();
								referenceTime = value;
								// Unlike ExposureTime, this setter triggers no recalculation, so
								// the outputs keep the old correction until the next Leq change or
								// ReCalculateLepValues call. For a 4 h exposure over an 8 h
								// reference, log10(0.5)·1000 gives -301.
								exposureAndReferenceTimeCorrection = (short)(1000 * Math.Log10((exposureTime.TotalSeconds / (double) referenceTime.TotalSeconds)));
							}
						finally
							{
								criticalSectionPostProcessing.Leave();
							}
					}
			}

		#endregion


		/// <summary>
		/// Creates the LAepd and LAepv groups and elements that the handlers later look up by name.
		/// </summary>
		public virtual void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			CreateOccHealthISONoSaveParameter(model, parameters, outputParameters, "LAepd", EParameterType.lepd);
			CreateOccHealthISONoSaveParameter(model, parameters, outputParameters, "LAepv", EParameterType.lepv);
		}

		/// <summary>
		/// Ensures the name-Group array and the shared name-Result parameter exist, then adds this
		/// instance's element. The Report index gets a name-Report entry, the Total index gets an
		/// entry named name, and any other index throws.
		/// </summary>
		public virtual void CreateOccHealthISONoSaveParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters,
			string name, EParameterType parameterType)
		{
			string parameterNameGroup = name + "-Group"; // "LAepd-Group"; //

			IParameter parameterOutputGroup = outputParameters[parameterNameGroup];
			if (parameterOutputGroup == null)
				{
					parameterOutputGroup = BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, parameterNameGroup, ModelUnits.UnitdB100, ModelUnits.UnitdB);
				}
			IParameterArray listOutput = parameterOutputGroup as IParameterArray;

			string parameterName = name + "-Result";	// "LAepd-Result"; //

			IParameter parameterOutput = outputParameters[parameterName];

			// The Result parameter is created once and shared; a later instance for another index
			// finds it and skips this block.
			if (parameterOutput == null)
				{
					parameterOutput = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, parameterNameGroup, parameterName, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

					BasicEnvModel.AddUserObjectInfo(parameterOutput, parameterName, null, null);
					BasicEnvModel.AddBasicEnvUserObjectInfo(parameterOutput, parameterType, 
						EParameterGroup.None, 
						EDisplayType.BroadBandSlow);
					model.Localization.Localize(parameterOutput, name);

					((UserObject)listOutput.UserObject).ResultParameter = parameterOutput;
				}

			if (groupIndex == OutputParameterGroupIndex.Report)
				{
					string parameterNameReport = name + "-Report"; // "LAepd-Report"; //
					IParameter parameterCollectionOutput = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, parameterNameGroup, parameterNameReport, groupIndex, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

					BasicEnvModel.AddBasicEnvUserObjectInfo(parameterCollectionOutput, parameterType, 
						EParameterGroup.None, 
						EDisplayType.BroadBandSlow);
					
					model.Localization.Localize(parameterCollectionOutput, name);

					parameterName = name + "-Result"; // "LAepd-Result"; //
					parameterOutput = outputParameters[parameterName];

					// Points every existing element of the group, not just the new Report entry,
					// at the shared Result parameter; null slots are skipped.
					int numCount = ((IParameter[]) listOutput.Value).Length;

					for (int num = 0; num < numCount; num++)
						{
							IParameter parameterOutNumberedItem = listOutput[num];
						
							if (parameterOutNumberedItem != null)
								{
									((UserObject) parameterOutNumberedItem.UserObject).ResultParameter = parameterOutput;  
								}
						}
				}
			else if (groupIndex == OutputParameterGroupIndex.Total)
				{
					IParameter parameterCollectionOutput = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, parameterNameGroup, name, OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

					BasicEnvModel.AddBasicEnvUserObjectInfo(parameterCollectionOutput, parameterType, 
						EParameterGroup.None, 
						EDisplayType.BroadBandSlow);
					
					BasicEnvModel.AddUserObjectInfo(parameterCollectionOutput, name, "", "");
				}
			else
				throw new Exception ("Invalid GroupIndex");
		}

		#region event handling
		
		/// <summary>
		/// Only plain value changes can recompute, and only when the output with the sender's name
		/// has AfterChange listeners and the sender's local name is LAeq. Adjust changes are
		/// ignored, and an undefined change clears both outputs only if the sender really is
		/// undefined.
		/// </summary>
		private void LeqOutputParameterAfterChangeHandler (object sender, ParameterEventArgs eventArgs)
		{
			try
				{
					criticalSectionPostProcessing.Enter();
			
					IParameter sendingParameter = (IParameter)sender;

					switch (eventArgs.Part)
						{
							
							case ParameterChange.Value		: if (AnyEventHandler(sendingParameter))																
								{	
									if (sendingParameter.LocalName == "LAeq")
										this.CalculateLepValues(sendingParameter.ValueInt16);         
								}
								
								break; 

							case ParameterChange.Adjust		: break;

							case ParameterChange.Undefined		: if (sendingParameter.Undefined)
								this.Undefined();

								break;
						}
				}
			finally
				{
					criticalSectionPostProcessing.Leave();
				}
		}
		#endregion
	
		#region calculations
		
		/// <summary>
		/// Int16.MinValue marks an undefined Leq and clears the output. Otherwise each correction
		/// is added to the Leq: a Leq of 8500 with a -57 exposure correction writes 8443 to LAepd.
		/// The compound assignment narrows the sum back to Int16.
		/// </summary>
		private void CalculateLepValues (short leqValue)
		{
			IParameter parameterOutput;

			//LAepd
			string parameterNameGroup = "LAepd-Group"; 

			IParameterArray groupOutput = model.OutputParameters[parameterNameGroup] as IParameterArray;
			
			if (leqValue != Int16.MinValue)             
				{
					short value = leqValue;

					value += exposureTimeCorrection;

					parameterOutput = groupOutput[(int)groupIndex]; 

					parameterOutput.SetValue(value);
				}
			else
				groupOutput[(int)groupIndex].Undefined = true;

			//LAepv
			parameterNameGroup = "LAepv-Group";

			groupOutput = model.OutputParameters[parameterNameGroup] as IParameterArray;

			if (leqValue != Int16.MinValue)             
				{
					short value = leqValue;
					value += exposureAndReferenceTimeCorrection;

					parameterOutput = groupOutput[(int) groupIndex]; 
					
					parameterOutput.SetValue(value);
				}
			else
				groupOutput[(int) groupIndex].Undefined = true;

		}

		/// <summary>
		/// With no logging time and a defined Leq, the current value is used whatever the freeze
		/// mode. Otherwise nothing changes unless freeze mode is on. Then the Leq time history is
		/// read at the given time, and a missing or undefined record, or a Leq without time
		/// history, clears both outputs.
		/// </summary>
		public void ReCalculateLepValues(DateTimeZone currentLoggingTime)
		{
			try
				{
					criticalSectionPostProcessing.Enter();

					Object valueLeq = null;

					if (currentLoggingTime == null &&
						!paramLeq.Undefined)
						{
							valueLeq = paramLeq.Value;
						}
					else
						{
							if (!freezeMode)
								return;

							IParameterTimeHistory paramLeqTime = paramLeq as IParameterTimeHistory;

							if (paramLeqTime != null)
								{
									if (currentLoggingTime != null)
										{
											ITimeHistoryRecord timeRecord = null;

											timeRecord = paramLeqTime.Values(currentLoggingTime.DateTime);

											if (timeRecord != null && !timeRecord.Undefined)
												{
													valueLeq = timeRecord.Value;
												}
										}
									else
										if (!paramLeq.Undefined)
											{
												valueLeq = paramLeq.Value;
											}
								}
						}

				
					// The cast unboxes, so the stored value must be a boxed Int16 or an
					// InvalidCastException is thrown.
					if (valueLeq == null)
						Undefined();
					else
						this.CalculateLepValues((short) valueLeq);
				}
			finally
				{
					criticalSectionPostProcessing.Leave();
				}
		}

		/// <summary>
		/// Marks only this instance's element in each group as undefined; elements at other group
		/// indices are untouched.
		/// </summary>
		private void Undefined()
		{
			string parameterNameGroup = "LAepd-Group"; 

			IParameterArray groupOutput = model.OutputParameters[parameterNameGroup] as IParameterArray;

			groupOutput[(int)groupIndex].Undefined = true;

			parameterNameGroup = "LAepv-Group";
			groupOutput = model.OutputParameters[parameterNameGroup] as IParameterArray;

			groupOutput[(int)groupIndex].Undefined = true;
		}

		#endregion
		#region private funcitons
		
		/// <summary>
		/// Looks up the output by the parameter's full Name. It returns false when that output is
		/// missing or has no AfterChange listeners, which suppresses recalculation.
		/// </summary>
		protected bool AnyEventHandler(IParameter parameter)
		{
			IParameter parameterOutput = null;
			bool anyEventHandler = false;
			parameterOutput = model.OutputParameters[parameter.Name];
			if (parameterOutput != null && 
				parameterOutput.NumberAfterChangeEventHandlers > 0)
				{
					anyEventHandler = true;
				}
			return anyEventHandler;
		}
		
		/// <summary>
		/// Only an undefined selector changes state, resetting resultSelector to Total; value and
		/// adjust changes are ignored.
		/// </summary>
		private void ResultSelector_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			try
				{
					criticalSectionPostProcessing.Enter();
					
					IParameter parameter = sender as IParameter;

					if (parameter == null)
						return;
					
					switch (eventArgs.Part)
						{
							case ParameterChange.Value		: break;
								
							case ParameterChange.Adjust		: break;
								
							case ParameterChange.Undefined		: 
							{
								resultSelector = OutputParameterGroupIndex.Total;
								break;
							}
						}
				}
			finally
				{
					criticalSectionPostProcessing.Leave();
				}
		}

		/// <summary>
		/// Freeze mode follows the parameter's boolean value and falls back to false when the
		/// parameter becomes undefined.
		/// </summary>
		private void FreezeMode_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			try
				{
					criticalSectionPostProcessing.Enter();
					
					IParameter parameter = sender as IParameter;

					if (parameter == null)
						return;
					
					switch (eventArgs.Part)
						{
								
							case ParameterChange.Value		: this.freezeMode = parameter.ValueBoolean;
								
								break; 

							case ParameterChange.Adjust		: break;

							case ParameterChange.Undefined		: this.freezeMode = false;
								break;
						}
				}
			finally
				{
					criticalSectionPostProcessing.Leave();
				}
		}

		#endregion
		#region Dispose

		/// <summary>
		/// The finalizer passes false, so only the disposed flag is set and no event handlers are
		/// touched.
		/// </summary>
		~PostProcessingOccHealth ()
		{
			this.Dispose (false);
		}

		/// <summary>
		/// Suppresses finalization first, then detaches the handlers.
		/// </summary>
		public void Dispose ()
		{
			System.GC.SuppressFinalize (this);
			this.Dispose (true);
		}

		/// <summary>
		/// The disposed flag, checked under lock(this), makes repeated calls do nothing. Removing
		/// with a new delegate works because delegates compare equal by target and method.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			lock (this)
				{
					if (!this.disposed)
						{
							if (disposing)
								{
									if (logging)
										{
											model.SetupParameters["FreezeMode"].AfterChange -= new ParameterEventHandler(this.FreezeMode_AfterChange);
											model.SetupParameters["ResultSelector"].AfterChange -= new ParameterEventHandler(this.ResultSelector_AfterChange);
										}
									
									paramLeq.AfterChange -= new ParameterEventHandler (this.LeqOutputParameterAfterChangeHandler); 
								}
							
							this.disposed = true;
						}
				}
		}

		#endregion
	}
}
