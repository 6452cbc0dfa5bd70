/*
 * Turns a level-counter profile into seven percentile levels and a standard deviation, and keeps
 * the labels of those outputs current. The constructor takes the element at groupIndex of the
 * "LAN-Group" output array as paramLN and subscribes to it, to the seven percentile setup
 * parameters, to DecimalPoint and, for a logging instance, to FreezeMode and ResultSelector. On a
 * profile or percentile change, the code computes the results through Statistics.LnValues and
 * Statistics.StdDev. It writes them into the groupIndex element of each "LANn-Group" and
 * "StdDev-Group" array, or marks them undefined. CreateNoSaveParameters builds those arrays and
 * their result links, and the static helpers rename the outputs. All instance calculations run
 * inside criticalSectionPostProcessing, and Dispose removes the subscriptions.
 */
using System;
using System.Threading;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Class operates the PostProcessing part of the measurement machine
	/// </summary>
	public class PostProcessing : IDisposable
	{
		#region Fields

		/// <summary>
		/// Flag: Has Dispose already been called?
		/// </summary>
		protected bool disposed;

		/// <summary>
		///  The templatemodel used to do the post processing
		/// </summary>
		protected ITemplateModelSupport model;

		/// <summary>
		///  Logging flag
		/// </summary>
		private bool logging;

		/// <summary>
		/// The full scale level in dB
		/// </summary>
		[CLSCompliant(false)]
		protected double fullScaleLevel;

		/// <summary>
		/// The under range limit
		/// </summary>
		private short underRangeLimit;

		/// <summary>
		/// The over range limit
		/// </summary>
		private short overRangeLimit;

		/// <summary>
		/// Critical section
		/// </summary>
		[CLSCompliant(false)]
		protected CriticalSection criticalSectionPostProcessing;

		/// <summary>
		///  Parameter LN (1,2,...,acc to Group Index)
		/// </summary>
		private IParameter paramLN;

		/// <summary>
		///  LNx2Pix Percentage values from Setup Parameters
		/// </summary>
		protected short[] lnPercentage;

		/// <summary>
		///  Index into the output parameter group arrays
		/// </summary>
		protected OutputParameterGroupIndex groupIndex;

		/// <summary>
		/// Selected result group
		/// </summary>
		protected OutputParameterGroupIndex resultSelector = OutputParameterGroupIndex.Total;

		/// <summary>
		///  Flag indicating that freeze mode in setup is on 
		///  (so that logging is just or must be dealt with)
		/// </summary>
		protected bool freezeMode;

		/// <summary>
		/// Width of one counter in the profile, in hundredths of dB (the unit of the limits, which
		/// are fullScaleLevel times 100); the over-range limit is snapped down to a multiple of it.
		/// </summary>
		private short classWidth = Statistics.classWidth;
		/// <summary>
		/// Span between the over- and under-range limits whenever the limits are set from the
		/// full-scale level; a profile calculation later replaces the under-range limit with one
		/// derived from the profile length.
		/// </summary>
		private short dynamicRange = Statistics.dynamicRange;

		/// <summary>
		/// Current date and time
		/// </summary>
		protected DateTimeZone currentLoggingTime;

		/// <summary>
		/// Number of LN percentages (LN1 to LN7)
		/// </summary>
		public static readonly int NbrOfLnPercentages = 7;

		/// <summary>
		/// Expected length of a profile array: one counter per class across the dynamic range plus
		/// the extra counters that follow them. For example, a range of 10000 with a width of 100
		/// would give 100 counters plus the extras.
		/// </summary>
		public static readonly int noLevelCountersPlusExtras = Statistics.dynamicRange / Statistics.classWidth + Statistics.noExtraLevelCounters;
		#endregion

		#region Properties
		/// <summary>
		/// Lower edge of the counted range in hundredths of dB; the last constructor, full-scale or
		/// profile calculation decides its value.
		/// </summary>
		public short UnderRangeLimit
		{
			get { return underRangeLimit; }
		}

		public short OverRangeLimit
		{
			get { return overRangeLimit; }
		}

		/// <summary>
		/// Returns the live array, not a copy, holding each percentile times 100; it is null after
		/// the percentile parameters report Undefined, until their next value change.
		/// </summary>
		public short[] LnPercentages
		{
			get { return lnPercentage; }
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">model representing the instrument</param>
		/// <param name="groupIndex">indicates if inherited or not</param>
		public PostProcessing(ITemplateModelSupport model, bool Logging, OutputParameterGroupIndex groupIndex)
		{
			this.model = model;
			this.logging = Logging;
			this.groupIndex = groupIndex;

			// Created before any subscription, because every handler below enters this section.
			criticalSectionPostProcessing = new CriticalSection();

			// All seven percentile parameters share one handler, and that handler rereads all
			// seven, so changing any one of them recomputes every output.
			model.SetupParameters["StatisticsPercentile1"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile2"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile3"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile4"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile5"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile6"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
			model.SetupParameters["StatisticsPercentile7"].AfterChange += new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);

			// A DecimalPoint change rebuilds every percentile label, because the labels carry the
			// percentile value formatted as "0.0" text.
			model.SystemParameters["DecimalPoint"].AfterChange += new ParameterEventHandler(DecimalPointAfterChangeHandler);

			freezeMode = false;
			// Freeze mode and the result selector are tracked only when logging; otherwise
			// freezeMode stays false, and ReCalculate returns early whenever it would need history
			// data.
			if (this.logging)
			{
				model.SetupParameters["FreezeMode"].AfterChange += new ParameterEventHandler(FreezeMode_AfterChange);
				model.SetupParameters["ResultSelector"].AfterChange += new ParameterEventHandler(ResultSelector_AfterChange);
			}

			lnPercentage = new short[PostProcessing.NbrOfLnPercentages];

			// Each instance reads only its own element of this shared array, chosen by groupIndex,
			// and its value is the int[] profile processed below.
			IParameterArray parr = model.OutputParameters["LAN-Group"] as IParameterArray;

			paramLN = parr[(int)groupIndex];
			paramLN.AfterChange += new ParameterEventHandler(paramLN_AfterChange);

			// Set the fullScaleLevel
			overRangeLimit = Statistics.overRangeLimitInitial;
			// The short-by-int division truncates before conversion to double, so an initial limit
			// of 14050 gives a full scale of 140, not 140.5.
			fullScaleLevel = overRangeLimit / 100;
			underRangeLimit = (short)(overRangeLimit - dynamicRange);

			// Fills lnPercentage from the current setup values and attempts a first calculation,
			// using Percentile1 only as a sender with the Value part.
			this.SetLnPercentagesAndRecalculate(model.SetupParameters["StatisticsPercentile1"],
										new ParameterEventArgs(ParameterChange.Value));
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Write-only: a new full scale resets both limits and recomputes the outputs while the
		/// section is held.
		/// </summary>
		public double FullScaleLevel
		{
			set
			{
				try
				{
					criticalSectionPostProcessing.Enter();
					fullScaleLevel = value;
					SetLimitsAndRecalculate();
				}
				finally
				{
					criticalSectionPostProcessing.Leave();
				}
			}
		}
		/// <summary>
		/// Calculate and set upper and lower limit
		/// </summary>
		protected virtual void SetLimitsAndRecalculate()
		{
			// The value is converted to hundredths of dB and then rounded down to a class
			// boundary. For example, 130.57 becomes 13057, and with a class width of 50 it becomes
			// 13050. The product must fit in a short, so the full scale has to stay below 327.68.
			overRangeLimit = (short)(fullScaleLevel * 100);
			overRangeLimit = (short)((overRangeLimit / classWidth) * classWidth);

			underRangeLimit = (short)(overRangeLimit - dynamicRange);
			// Recomputes from the current profile so the outputs follow the new limits; this still
			// passes through the AnyEventHandler check.
			paramLN_AfterChange(paramLN, new ParameterEventArgs(ParameterChange.Value));
		}

		/// <summary>
		/// Creates, or extends, the seven LAN percentile groups and the StdDev group with an
		/// element for this instance's groupIndex, and links elements to result parameters. The
		/// model argument is used in place of the field. The Report branch looks up the result
		/// parameters that the Total branch creates, so the Total instance must call this first.
		/// Otherwise the lookup finds nothing and the Report links get no result.
		/// </summary>
		public virtual void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			#region Percentile LN-Group[index] -Create...
			// The literal 7 matches NbrOfLnPercentages, giving the groups LAN1-Group to
			// LAN7-Group.
			for (int i = 1; i <= 7; i++)
			{
				string tindex = "LAN" + i.ToString();
				string group = tindex + "-Group";

				IParameter grpParam = outputParameters[group];
				// An existing group is reused, so instances with different group indexes add their
				// elements to one shared array per name.
				if (grpParam == null)
				{
					grpParam = BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
				}

				if (groupIndex == OutputParameterGroupIndex.Total)
				{
					IParameterArray pa = grpParam as IParameterArray;

					string indexProfile = tindex + "-Profile";

					// The Total element is named "LANn-Profile" and is placed at index groupIndex
					// of the group.
					IParameter indexLN = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
							group, indexProfile, groupIndex, 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
					BasicEnvModel.AddBasicEnvUserObjectInfo(indexLN, EParameterType.N, EParameterGroup.LN, EDisplayType.BroadBandSlow);
					string resultName = tindex + "-Result";

					// The Total instance alone creates the "LANn-Result" parameter, which the
					// Report branch later looks up by name.
					IParameter resultGroup = BasicEnvModel.CreateAddResultOutputParameter(model, parameters,
													   outputParameters, group, resultName, 0, ParameterDataType.Single,
													   ModelUnits.UnitdB100, ModelUnits.UnitdB);

					BasicEnvModel.AddUserObjectInfo(resultGroup, resultName, null, null);
					BasicEnvModel.AddBasicEnvUserObjectInfo(resultGroup, EParameterType.N, EParameterGroup.LNResult, EDisplayType.BroadBandSlow);

					((UserObject)pa.UserObject).ResultParameter = resultGroup;
					// Links every element present at this point to the result parameter, and the
					// array itself is linked just above; elements added later by other instances
					// are linked by their own branch.
					for (int index = 0; index < ((IParameter[])pa.Value).Length; index++)
					{
						IParameter pLN = pa[index];
						if (pLN != null)
						{
							((UserObject)pLN.UserObject).ResultParameter = resultGroup;
						}
					}
				}
				else if (groupIndex == OutputParameterGroupIndex.Report)
				{
					IParameterArray pa = grpParam as IParameterArray;

					string reportName = tindex + "-Report";

					// The Report element is named "LANn-Report"; it gets no result parameter of
					// its own.
					IParameter indexLN = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
																	group, reportName, groupIndex, 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
					BasicEnvModel.AddBasicEnvUserObjectInfo(indexLN, EParameterType.N, EParameterGroup.LNReport, EDisplayType.BroadBandSlow);

					string resultName = tindex + "-Result";
					// Finds the result parameter created by the Total instance; its links depend
					// on that earlier call.
					IParameter resultGroup = outputParameters[resultName];

					for (int index = 0; index < ((IParameter[])pa.Value).Length; index++)
					{
						IParameter pLN = pa[index];
						if (pLN != null)
						{
							((UserObject)pLN.UserObject).ResultParameter = resultGroup;
						}
					}
				}
				else if (groupIndex == OutputParameterGroupIndex.Logged)
				{
					// The Logged element takes the plain name "LANn", gets empty extra user-object
					// text and is linked to no result parameter.
					grpParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
														 group, tindex, groupIndex, 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
					BasicEnvModel.AddBasicEnvUserObjectInfo(grpParam, EParameterType.N, EParameterGroup.LNProfile, EDisplayType.BroadBandSlow);
					BasicEnvModel.AddUserObjectInfo(grpParam, tindex, "", "");
				}
				else
				{
					// Any other group index aborts here, possibly after earlier groups in the loop
					// were already created.
					throw new Exception("Invalid GroupIndex");
				}
			}
			#endregion

			#region StdDev-Group -Create
			// The StdDev group follows the same three-way scheme as the LAN groups, with a single
			// group and no number in its names.
			string StdDev = "StdDev";
			string StdDevgroup = StdDev + "-Group";

			IParameter StdDevgrpParam = outputParameters[StdDevgroup];
			if (StdDevgrpParam == null)
			{
				StdDevgrpParam = BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, StdDevgroup, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			}

			if (groupIndex == OutputParameterGroupIndex.Total)
			{
				IParameterArray StdDevpa = StdDevgrpParam as IParameterArray;

				string resultName = StdDev + "-Result";

				IParameter resultGroup = BasicEnvModel.CreateAddResultOutputParameter(model, parameters,
												   outputParameters, StdDevgroup, resultName, 0, ParameterDataType.Single,
												   ModelUnits.UnitdB100, ModelUnits.UnitdB);

				BasicEnvModel.AddUserObjectInfo(resultGroup, resultName, null, null);
				BasicEnvModel.AddBasicEnvUserObjectInfo(resultGroup, EParameterType.N, EParameterGroup.LNResult, EDisplayType.BroadBandSlow);

				((UserObject)StdDevpa.UserObject).ResultParameter = resultGroup;
				for (int index = 0; index < ((IParameter[])StdDevpa.Value).Length; index++)
				{
					IParameter pLN = StdDevpa[index];
					if (pLN != null)
					{
						((UserObject)pLN.UserObject).ResultParameter = resultGroup;
					}
				}
			}
			else if (groupIndex == OutputParameterGroupIndex.Report)
			{
				IParameterArray StdDevpa = StdDevgrpParam as IParameterArray;

				string reportName = StdDev + "-Report";

				IParameter indexLN = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
															 StdDevgroup, reportName, groupIndex, 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
				BasicEnvModel.AddBasicEnvUserObjectInfo(indexLN, EParameterType.N, EParameterGroup.LNReport, EDisplayType.BroadBandSlow);

				string resultName = StdDev + "-Result";
				// Needs "StdDev-Result" to exist already, so the same Total-before-Report order
				// applies.
				IParameter resultGroup = outputParameters[resultName];

				for (int index = 0; index < ((IParameter[])StdDevpa.Value).Length; index++)
				{
					IParameter pLN = StdDevpa[index];
					if (pLN != null)
					{
						((UserObject)pLN.UserObject).ResultParameter = resultGroup;
					}
				}

			}
			else if (groupIndex == OutputParameterGroupIndex.Logged)
			{
				// The Logged StdDev element is named plain "StdDev".
				StdDevgrpParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
												 StdDevgroup, StdDev, groupIndex, 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
				BasicEnvModel.AddBasicEnvUserObjectInfo(StdDevgrpParam, EParameterType.N, EParameterGroup.LNProfile, EDisplayType.BroadBandSlow);
				BasicEnvModel.AddUserObjectInfo(StdDevgrpParam, StdDev, "", "");
			}
			else
			{
				throw new Exception("Invalid GroupIndex");
			}
			#endregion
		}

		/// <summary>
		/// Reads all seven percentile setup values and the statistics base, then relabels every
		/// percentile and StdDev output that exists.
		/// </summary>
		public static void GetSetPercentiles(ITemplateModelSupport model)
		{
			float[] lnVector = new float[PostProcessing.NbrOfLnPercentages];

			for (int index = 0; index < lnVector.Length; index++)
			{
				lnVector[index] = model.SetupParameters["StatisticsPercentile" + (index + 1).ToString()].ValueSingle;
			}

			StatisticsBase statisticsBase = (StatisticsBase)model.SetupParameters["StatisticsBase"].Value;


			SetPercentiles(model, model.OutputParameters, statisticsBase, lnVector);
		}

		/// <summary>
		/// Relabels only the plain and "-Result" outputs for one percentile setup parameter. For
		/// example, "StatisticsPercentile3" addresses "LAN3" and "LAN3-Result".
		/// </summary>
		public static void GetSetPercentile(ITemplateModelSupport model, string name)
		{
			StatisticsBase statisticsBase = (StatisticsBase)model.SetupParameters["StatisticsBase"].Value;

			// Only the final character is used, so the name must end in a single digit 1 to 7. Any
			// other digit names an output that does not exist, and SetPercentile then returns
			// without a change.
			char lastChar = name[name.Length - 1];

			float lnValue = model.SetupParameters[name].ValueSingle;

			string pname = "LAN" + lastChar;

			SetPercentile(model, model.OutputParameters, statisticsBase, pname, lnValue);
			SetPercentile(model, model.OutputParameters, statisticsBase, pname + "-Result", lnValue);
		}

		/// <summary>
		/// Get and Set for Percentiles in StatisticsMachine.cs
		/// </summary>
		/// <param name="model">the template model</param>
		protected static void SetPercentiles(ITemplateModelSupport model, IParameterCollection parameters, StatisticsBase statisticsBase, float[] lnVector)
		{
			// Covers the plain and result outputs of all seven percentiles; names missing from the
			// collection are skipped below.
			string[] lnStart = new string [] { "LAN1", "LAN2", "LAN3", "LAN4", "LAN5", "LAN6", "LAN7",
												"LAN1-Result", "LAN2-Result", "LAN3-Result", "LAN4-Result", "LAN5-Result", "LAN6-Result", "LAN7-Result", };

			if (lnVector.Length != PostProcessing.NbrOfLnPercentages)
			{
				throw new InvalidOperationException(string.Format("MeasurementMachine.SetPercentiles - Number of LN percentiles must be {0}, received: {1}", PostProcessing.NbrOfLnPercentages, lnVector.Length));
			}

			for (int i = 0; i < lnStart.Length; i++)
			{
				IParameter param = parameters[lnStart[i]];
				if (null != param)
				{
					string paramName = param.Name;

					// Swaps the "LAN" prefix for the statistics-base prefix. For example, LAF
					// turns "LAN2-Result" into "LAF2-Result". An unknown base throws only when at
					// least one listed output exists.
					switch (statisticsBase)
					{
						default:
							throw new InvalidOperationException(string.Format("Unknown 'StatisticsBase enum value: {0}", statisticsBase.ToString()));
						case StatisticsBase.Leq:
							{
								paramName = paramName.Replace("LAN", "LA");
								break;
							}
						case StatisticsBase.LAF:
							{
								paramName = paramName.Replace("LAN", "LAF");
								break;
							}
						case StatisticsBase.LAS:
							{
								paramName = paramName.Replace("LAN", "LAS");
								break;
							}
						case StatisticsBase.LBeq:
							{
								paramName = paramName.Replace("LAN", "LB");
								break;
							}
						case StatisticsBase.LBF:
							{
								paramName = paramName.Replace("LAN", "LBF");
								break;
							}
						case StatisticsBase.LBS:
							{
								paramName = paramName.Replace("LAN", "LBS");
								break;
							}
					}

					((BasicEnvUserObject)((UserObject)param.UserObject).SpecificUserObject).BaseLocalName = paramName;
					// Removing "-Result" gives the plain and result outputs the same visible
					// label.
					paramName = paramName.Replace("-Result", "");

					// Localizes the prefix without its trailing digit, so "LAF2" is localized as
					// "LAF".
					model.Localization.Localize(param, paramName.Substring(0, paramName.Length - 1));
					char c = paramName[paramName.Length - 1];

					// The trailing digit selects the percentile: '2' gives index 1. A value of 90
					// is appended as "90.0", with the current culture's decimal separator.
					param.LocalName += lnVector[(int)char.GetNumericValue(c) - 1].ToString("0.0", PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
				}
			}

			// The StdDev outputs keep their own name as base name and get a label without any
			// percentile number.
			string[] StdDevStart = new string[] { "StdDev", "StdDev-Result" };
			for (int i = 0; i < StdDevStart.Length; i++)
			{
				IParameter param = parameters[StdDevStart[i]];
				if (null != param)
				{
					string paramName = param.Name;

					((BasicEnvUserObject)((UserObject)param.UserObject).SpecificUserObject).BaseLocalName = paramName;

					paramName = paramName.Replace("-Result", "");

					model.Localization.Localize(param, paramName);
				}
			}
		}

		/// <summary>
		/// Get and Set for Percentiles in StatisticsMachine.cs
		/// </summary>
		/// <param name="model">the template model</param>
		protected static void SetPercentile(ITemplateModelSupport model, IParameterCollection parameters, StatisticsBase statisticsBase, string name, float percentile)
		{
			// A missing output is ignored before the base is examined, so an unknown base throws
			// only for an output that exists.
			IParameter param = parameters[name];
			if (param == null)
			{
				return;
			}

			switch (statisticsBase)
			{
				default:
					throw new InvalidOperationException(string.Format("Unknown 'StatisticsBase enum value: {0}", statisticsBase.ToString()));
				case StatisticsBase.Leq:
					{
						name = name.Replace("LAN", "LA");
						break;
					}
				case StatisticsBase.LAF:
					{
						name = name.Replace("LAN", "LAF");
						break;
					}
				case StatisticsBase.LAS:
					{
						name = name.Replace("LAN", "LAS");
						break;
					}
				case StatisticsBase.LBeq:
					{
						name = name.Replace("LAN", "LB");
						break;
					}
				case StatisticsBase.LBF:
					{
						name = name.Replace("LAN", "LBF");
						break;
					}
				case StatisticsBase.LBS:
					{
						name = name.Replace("LAN", "LBS");
						break;
					}
			}

			((BasicEnvUserObject)((UserObject)param.UserObject).SpecificUserObject).BaseLocalName = name;
			name = name.Replace("-Result", "");

			// Localizes the name without its trailing digit and appends the percentile, as
			// SetPercentiles does, but the value comes from the argument.
			model.Localization.Localize(param, name.Substring(0, name.Length - 1));
			param.LocalName += percentile.ToString("0.0", PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
		}

		/// <summary>
		///  Handles ChangedHandler for parameter Pi..mmm
		/// </summary>
		/// <param name="sender">the parameter (i.e. Pi..mmm) that was changed</param>
		/// <param name="eventArgs">Part of parameter that was changed</param>
		private void paramLN_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			try
			{
				criticalSectionPostProcessing.Enter();
				IParameter piix = (IParameter)sender;

				// Other change parts are ignored; both cases run inside the section.
				switch (eventArgs.Part)
				{
					case ParameterChange.Value:
						{
							// When nothing listens to any result output, the calculation is
							// skipped and the outputs keep their old values until a later change
							// or ReCalculate.
							if (AnyEventHandler(piix))
							{
								IParameterTimeHistory pth = piix as IParameterTimeHistory;
								// Skips the calculation for a time-history parameter that has no
								// entries, for an undefined value and while the percentages are
								// not set. In these cases the outputs keep whatever values they
								// had before.
								if ((pth == null || pth.NumberEntries != 0) && !piix.Undefined && lnPercentage != null)
								{
									int[] value = (int[])piix.Value;
									// The profile holds size class counters followed by the extra
									// counters; the first three extras are passed to LnValues, so
									// at least three must follow the counters.
									int size = value.Length - Statistics.noExtraLevelCounters;

									// The lower limit is derived from the counter count, not from
									// dynamicRange. For example, an over-range of 13050 with 240
									// counters of width 50 gives 1050.
									underRangeLimit = (short)(overRangeLimit - size * classWidth);
									// Yields one level per percentage in hundredths of dB;
									// short.MinValue marks a level that cannot be given and turns
									// into an undefined output.
									short[] lnProfileParameterValues = PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(lnPercentage, value, 0, size, value[size], value[size + 1], value[size + 2], underRangeLimit, overRangeLimit, classWidth);
									short stdDev = PRIROLOR.BasicEnv.Calculations.Statistics.StdDev(value, 0, size, underRangeLimit, classWidth);
									AddValuesToParameters(lnProfileParameterValues, stdDev);
								}
							}
							break;
						}
					case ParameterChange.Undefined:
						{
							if (piix.Undefined) // is true in reset and init (e.i. not undefined)
							{
								Undefined();
							}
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
		/// Adds the values to the Lnxx-x parameters LnProfile12. 
		/// Could be written with class Statistics other way round, 
		/// but this way we know what is set for each parameter
		/// </summary>
		/// <param name="lnValues">The ln average values</param>
		private void AddValuesToParameters(short[] lnValues, short stdDev)
		{
			for (int index = 0; index < PostProcessing.NbrOfLnPercentages; index++)
			{
				string fullparametername = "LAN" + (index + 1).ToString() + "-Group";
				IParameterArray parray = this.model.OutputParameters[fullparametername] as IParameterArray;

				// short.MinValue is the marker for "no result" and makes the output undefined
				// instead of storing the number.
				if (lnValues[index] == short.MinValue)
				{
					parray[(int)groupIndex].Undefined = true;
				}
				else
				{
					parray[(int)groupIndex].SetValue(lnValues[index]);	
				}
			}
			string fullparameternameStdDev = "StdDev-Group";
			IParameterArray parrayStdDev = this.model.OutputParameters[fullparameternameStdDev] as IParameterArray;
			if (stdDev == short.MinValue)
			{
				// The StdDev element at this index may not exist, so it is checked before use,
				// while the LAN elements are used directly.
				if (parrayStdDev[(int)groupIndex] != null)
				{
					parrayStdDev[(int)groupIndex].Undefined = true;	
				}
			}
			else
			{
				if (parrayStdDev[(int)groupIndex] != null)
				{
					parrayStdDev[(int)groupIndex].SetValue(stdDev);
				}
			}
		}

		/// <summary>
		/// Set all output values for LN to undefined
		/// </summary>
		private void Undefined()
		{
			// Marks the groupIndex element of all seven LAN groups undefined, then the StdDev
			// element if present.
			for (int i = 1; i <= PostProcessing.NbrOfLnPercentages; i++)
			{
				string fullparametername = "LAN" + (i).ToString() + "-Group";
				IParameterArray parray = this.model.OutputParameters[fullparametername] as IParameterArray;
				parray[(int)groupIndex].Undefined = true;
			}
			string fullparameternameStdDev = "StdDev-Group";
			IParameterArray parrayStdDev = this.model.OutputParameters[fullparameternameStdDev] as IParameterArray;
			if (parrayStdDev[(int)groupIndex] != null)
			{
				parrayStdDev[(int)groupIndex].Undefined = true;
			}
		}
		/// <summary>
		/// Returns true if any eventHandler exists in any parameter
		/// </summary>
		/// <param name="parameter">the LN group parameter</param>
		protected bool AnyEventHandler(IParameter parameter)
		{

			// Reports whether any result output derived from the sender's name has AfterChange
			// subscribers; paramLN_AfterChange computes only when this is true.
			string parameterName = parameter.Name;

			string resultParameterName = null;
			string stdDevResName = null;
			int pos;
			IParameter parameterx = null;
			bool ret = false;
			for (int i = 1; i <= PostProcessing.NbrOfLnPercentages; i++) // for all output params starting with 'LN'	-> 'LN2-Result'
			{
				// With a hyphen, the text before the first hyphen plus the index plus "-Result" is
				// looked up: a name beginning "LAN-" gives "LAN1-Result" to "LAN7-Result". Without
				// a hyphen, only the index is appended.
				pos = parameterName.IndexOf("-");
				if (pos >= 0)
				{
					resultParameterName = parameterName.Substring(0, pos) + i.ToString() + "-Result";				// e.g. 'LN2-Result'
				}
				else
				{
					resultParameterName = parameterName + i.ToString();
				}

				parameterx = this.model.OutputParameters[resultParameterName];
				if (parameterx != null && parameterx.NumberAfterChangeEventHandlers > 0)
				{
					ret = true;
					break;
				}
			}

			// Falls back to the StdDev output with the matching naming style when no percentile
			// output has subscribers.
			if (ret == false)
			{
				pos = parameterName.IndexOf("-");
				if (pos >= 0)
				{
					stdDevResName = "StdDev-Result";
				}
				else
				{
					stdDevResName = "StdDev";
				}
				parameterx = this.model.OutputParameters[stdDevResName];
				if (parameterx != null && parameterx.NumberAfterChangeEventHandlers > 0)
				{
					ret = true;
				}
			}

			return ret;
		}


		/// <summary>
		/// On HandleChanged Of parameter 'DecimalPoint'
		/// </summary>
		/// <param name="sender">yes</param>
		/// <param name="eventArgs">ParameterChange part</param>
		protected virtual void DecimalPointAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// Relabels from the static helper only; no values are recomputed.
			GetSetPercentiles(this.model);
		}

		/// <summary>
		/// On HandleChanged Of parameter 'StatisticsPercentile1' 
		/// </summary>
		/// <param name="sender">yes</param>
		/// <param name="eventArgs">ParameterChange part</param>
		protected void SetLnPercentagesAndRecalculate(object sender, ParameterEventArgs eventArgs)
		{
			try
			{
				criticalSectionPostProcessing.Enter();
				IParameter param = (IParameter)sender;
				switch (eventArgs.Part)
				{
					case ParameterChange.Value:
						{
							// All seven values are reread whichever parameter sent the event, so
							// the order in which they change does not matter.
							float a1 = model.SetupParameters["StatisticsPercentile1"].ValueSingle;
							float a2 = model.SetupParameters["StatisticsPercentile2"].ValueSingle;
							float a3 = model.SetupParameters["StatisticsPercentile3"].ValueSingle;
							float a4 = model.SetupParameters["StatisticsPercentile4"].ValueSingle;
							float a5 = model.SetupParameters["StatisticsPercentile5"].ValueSingle;
							float a6 = model.SetupParameters["StatisticsPercentile6"].ValueSingle;
							float a7 = model.SetupParameters["StatisticsPercentile7"].ValueSingle;

							float[] lnVector = new float[] { a1, a2, a3, a4, a5, a6, a7 };
							if (lnVector.Length != PostProcessing.NbrOfLnPercentages)
							{
								throw new InvalidOperationException(string.Format("Number of LN percentiles must be {0}, received: {1}", PostProcessing.NbrOfLnPercentages, lnVector.Length));
							}

							// Recreated here because an Undefined change sets it to null.
							if (lnPercentage == null)
							{
								lnPercentage = new short[PostProcessing.NbrOfLnPercentages];
							}

							for (int i = 0; i < PostProcessing.NbrOfLnPercentages; i++)
							{
								// Stored as hundredths: 90.5 becomes 9050; the cast truncates any
								// remaining fraction.
								lnPercentage[i] = (short)(100 * lnVector[i]);
							}

							// Recomputes with the new percentages from the current profile.
							this.paramLN_AfterChange(this.paramLN, new ParameterEventArgs(ParameterChange.Value));
							break;
						}
					case ParameterChange.Undefined:  // occurs whenever a new step is begun in execute
						{
							// Clearing the percentages marks them as not configured. Every output
							// is then set undefined instead of computing with stale percentages.
							lnPercentage = null;
							Undefined();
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
		/// On HandleChanged Of parameter 'StatisticsPercentileN'
		/// </summary>
		/// <param name="sender">yes</param>
		/// <param name="eventArgs">ParameterChange part</param>
		protected virtual void StatisticsPercentileNParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// Overridable entry point for percentile changes; the base behaviour recomputes
			// everything.
			this.SetLnPercentagesAndRecalculate(sender, eventArgs);
		}

		/// <summary>
		/// Recalculates LN paramLN...no time, stop, stop logging
		/// </summary>
		/// <param name="currentLoggingTime">the logging time to recalculate for, or null for the current value</param>
		public void ReCalculate(DateTimeZone currentLoggingTime)
		{
			// Recomputes the outputs from the current profile, or, in freeze mode, from the
			// history record at the given logging time. It does not check AnyEventHandler, so the
			// outputs are written even without subscribers.
			try
			{
				criticalSectionPostProcessing.Enter();
				object value = null;

				// The current profile is used directly when no time is given and it is defined.
				if (null == currentLoggingTime && !paramLN.Undefined)
				{
					value = paramLN.Value;
				}
				else
				{
					// Outside freeze mode, a time-based or undefined request leaves the outputs
					// untouched.
					if (!freezeMode)
					{
						return;
					}

					IParameterTimeHistory valuesPi = paramLN as IParameterTimeHistory;
					if (null != valuesPi)
					{
						if (null != currentLoggingTime)
						{
							ITimeHistoryRecord record = null;
							// Reads the record stored for that time; a missing or undefined record
							// leaves value null.
							record = valuesPi.Values(currentLoggingTime.DateTime);
							if (null != record && !record.Undefined)
							{
								value = record.Value;
							}
						}
						else if (!paramLN.Undefined)
						{
							value = paramLN.Value;
						}
					}
				}

				// With no profile or no configured percentages, every output becomes undefined.
				if (null == value || null == lnPercentage)
				{
					Undefined();
				}
				else
				{
					int[] profile = (int[])value;
					int size = profile.Length - Statistics.noExtraLevelCounters;
					// Same derivation as in paramLN_AfterChange, so both paths agree on the lower
					// limit for a given profile.
					underRangeLimit = (short)(overRangeLimit - size * classWidth);

					short[] lnProfileParameterValues = PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(lnPercentage, profile, 0, size, profile[size], profile[size + 1], profile[size + 2], underRangeLimit, overRangeLimit, classWidth);
					short stdDev = PRIROLOR.BasicEnv.Calculations.Statistics.StdDev(profile, 0, size, underRangeLimit, classWidth);

					AddValuesToParameters(lnProfileParameterValues, stdDev);
				}
			}
			finally
			{
				criticalSectionPostProcessing.Leave();
			}
		}

		/// <summary>
		/// Logging parameter ResultSelector param Hndler
		/// </summary>
		/// <param name="sender">yes!</param>
		/// <param name="eventArgs">e.Part = ParameterChange</param>
		private void ResultSelector_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			try
			{
				criticalSectionPostProcessing.Enter();
				IParameter param = sender as IParameter;
				if (null == param)
				{
					return;
				}

				switch (eventArgs.Part)
				{
					case ParameterChange.Value:
						{
							// The parameter's value is taken directly as a group index.
							resultSelector = (OutputParameterGroupIndex)param.Value;
							break;
						}
					case ParameterChange.Undefined:
						{
							// An undefined selector falls back to the Total group.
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
		/// Logging parameter FreeezMode param Hndler
		/// </summary>
		/// <param name="sender">yes!</param>
		/// <param name="eventArgs">e.Part = ParameterChange</param>
		private void FreezeMode_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			try
			{
				criticalSectionPostProcessing.Enter();
				IParameter param = sender as IParameter;
				if (null == param)
				{
					return;
				}

				switch (eventArgs.Part)
				{
					case ParameterChange.Value:
						{

							// ReCalculate reads this flag to decide whether time-based
							// recalculation is allowed.
							freezeMode = param.ValueBoolean;
							break;
						}
					case ParameterChange.Undefined:
						{
							freezeMode = false;
							break;
						}
				}
			}
			finally
			{
				criticalSectionPostProcessing.Leave();
			}
		}

		#endregion

		#region IDisposable implementation

		/// <summary>
		/// Destructor
		/// </summary>
		~PostProcessing()
		{
			// Runs only when Dispose was not called, and then does not unsubscribe.
			Dispose(false);
		}

		/// <summary>
		/// Dispose all resources
		/// </summary>
		public void Dispose()
		{
			// Call the dispose method that the inheriting class must override
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose method that MUST be overriden by inheriting class
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Locking makes Dispose callable repeatedly and from several threads; only the first
			// call does the work.
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						// A new delegate for the same method and target equals the subscribed one,
						// so this removes that subscription.
						model.SetupParameters["StatisticsPercentile1"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile2"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile3"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile4"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile5"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile6"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);
						model.SetupParameters["StatisticsPercentile7"].AfterChange -= new ParameterEventHandler(StatisticsPercentileNParameterAfterChangeHandler);

						model.SystemParameters["DecimalPoint"].AfterChange -= new ParameterEventHandler(DecimalPointAfterChangeHandler);

						// Matches the constructor, which subscribes to these two only when
						// logging.
						if (logging)
						{
							model.SetupParameters["FreezeMode"].AfterChange -= new ParameterEventHandler(this.FreezeMode_AfterChange);
							model.SetupParameters["ResultSelector"].AfterChange -= new ParameterEventHandler(this.ResultSelector_AfterChange);
						}

						// After this the instance no longer reacts to profile changes.
						paramLN.AfterChange -= new ParameterEventHandler(paramLN_AfterChange);
					}
					disposed = true;
				}
			}
		}

		#endregion
	}
}
