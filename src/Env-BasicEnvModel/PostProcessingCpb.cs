/*
 * Derives per-line percentile levels from a spectrum of level counters and publishes them as
 * output parameters. The constructor subscribes to the "LANCPB-Group" member for this group index.
 * A value change of that member, a limit change, a percentile setting change or a ReCalculate call
 * then unpacks the counter array and computes the levels with Statistics.LnValues. It writes one
 * spectrum per percentile to the "LANCPBn-Group" members, or marks them undefined. These paths
 * share the range limits and noOfSpectralLines inside criticalSectionPostProcessing, and a Rank
 * change replaces axis descriptors and resets the line count later calculations use. Static
 * helpers create the outputs per group index and build their displayed names from weighting, time
 * base and percentile value.
 */
using System;
using System.Collections;
using System.Threading;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using ApplicationTypes = PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class PostProcessingCpb : PostProcessing
	{
        /// <summary>
        /// Number of counters in one spectral line block when the dynamic range is split into
        /// classes of classWidth, plus the extra counters that follow the classes.
        /// </summary>
        public static readonly int noLevelCountersPlusExtras = StatisticsCpb.dynamicRange / StatisticsCpb.classWidth + Statistics.noExtraLevelCounters;

        /// <summary>
        /// Upper class limit on the same scale as fullScaleLevel * 100; the lower limit is derived
        /// from it by subtracting the class span.
        /// </summary>
        private short overRangeLimit;
        private short underRangeLimit;
        public short UnderRangeLimit { get { return underRangeLimit; } }
        public short OverRangeLimit { get { return overRangeLimit; } }
        private short classWidth = StatisticsCpb.classWidth;
        private short dynamicRange = StatisticsCpb.dynamicRange;

        /// <summary>
        /// Lines per spectrum used to slice the counter array; it starts at 36 and is replaced by
        /// the axis count on each Rank change of the input.
        /// </summary>
        private int noOfSpectralLines = 36;
        private IParameter paramLNCpb;

		/// <summary>
		/// The order matters: the input member is fetched and subscribed, and the limits are set,
		/// before the initial calculation, because paramLNCpb_AfterChange reads all of them.
		/// </summary>
		public PostProcessingCpb( ITemplateModelSupport model, bool Logging, ApplicationTypes.OutputParameterGroupIndex groupIndex )
            : base( model, Logging, groupIndex )
		{
            // Created first because the subscription and the initial calculation below both enter
            // it.
            criticalSectionPostProcessing = new CriticalSection();
                        
            // Picks this group index's member of the input array; every later calculation and the
            // Dispose unsubscription use it.
            paramLNCpb = ((IParameterArray)model.OutputParameters["LANCPB-Group"])[(int)groupIndex];
            paramLNCpb.AfterChange += new ParameterEventHandler(paramLNCpb_AfterChange);

            // Starting limits until SetLimitsAndRecalculate derives them from fullScaleLevel; the
            // lower one sits dynamicRange below the upper one.
            overRangeLimit = Statistics.overRangeLimitInitial;
            underRangeLimit = (short)(overRangeLimit - dynamicRange);

           // Runs the Value path once, with the first percentile setup parameter as sender, so
           // outputs are computed at once if the input already holds data.
           SetLnPercentagesAndRecalculate(model.SetupParameters["StatisticsPercentile1"], new ParameterEventArgs(ParameterChange.Value));
		}

        /// <summary>
        /// Rebuilds the range limits from fullScaleLevel after the base class has updated it, then
        /// recomputes the outputs with the new limits.
        /// </summary>
        protected override void SetLimitsAndRecalculate()
        {
            base.SetLimitsAndRecalculate();

            overRangeLimit = (short)(fullScaleLevel * 100);
            // Integer division rounds down to a class boundary. Example: fullScaleLevel 93.47
            // gives 9347, and with a class width of 10 this becomes 9340.
            overRangeLimit = (short)((overRangeLimit / classWidth) * classWidth);
            underRangeLimit = (short)(overRangeLimit - dynamicRange);

            // Calls the handler directly with a Value event, so it passes the same checks as a
            // real change and does nothing without subscribers or data.
            paramLNCpb_AfterChange(paramLNCpb, new ParameterEventArgs(ParameterChange.Value));
        }

		#region parameters

		/// <summary>
		/// Adds the percentile outputs for each percentile index, with the members and links that
		/// fit this group index; any index other than Logged, Report or Total throws. The loop
		/// below creates members with a fixed local count of 36 lines, not the field, which a Rank
		/// change may have altered.
		/// </summary>
		public override void CreateNoSaveParameters( ITemplateModelSupport model , IParameterCollection parameters , IParameterCollection outputParameters )
		{
            base.CreateNoSaveParameters( model, parameters, outputParameters );

            // set no of spectral lines
            int noOfSpectralLines = 36;
            ///////////////////
            // LANCPBx
            for( int lnIndex = 1; lnIndex <= NbrOfLnPercentages; ++lnIndex )
            {
                string lanXCpbBase = "LANCPB" + lnIndex.ToString();
                string lanXCpbGroup = lanXCpbBase + "-Group";
                string lanXCpb = "LAN" + lnIndex.ToString();

                // Only the first pass for an index creates the group; passes for other group
                // indices add their members to the same group.
                IParameter lanXCpbGroupParameter = outputParameters[lanXCpbGroup];
                if( lanXCpbGroupParameter == null)
                {
                    lanXCpbGroupParameter = BasicEnvModel.CreateAddGroupOutputParameter( 
                        model, 
                        outputParameters, 
                        lanXCpbGroup,
                        ModelUnits.UnitdB100, 
                        ModelUnits.UnitdB );
                }

                // Logged: creates a profile member and a separate "-Result" parameter, and points
                // both the group and each of its members at that result parameter.
                if( groupIndex == OutputParameterGroupIndex.Logged )
                {
                    //instantaneous
                    IParameterArray lanXCpbInstantGroupParameter = lanXCpbGroupParameter as IParameterArray;

                    string lanXCpbInstant = lanXCpbBase + "-Profile";
                    IParameter lanXCpbInstantChannelParameter = BasicEnvModel.CreateAddToGroupOutputParameter( 
                        model, 
                        parameters,
                        outputParameters,
                        lanXCpbGroup,
                        lanXCpbInstant,
                        groupIndex,
                        noOfSpectralLines,
                        ParameterDataType.Int32,
                        ModelUnits.UnitdB100,
                        ModelUnits.UnitdB );
                    BasicEnvModel.AddBasicEnvUserObjectInfo(
                        lanXCpbInstantChannelParameter,
                        EParameterType.N,
                        EParameterGroup.Leq,
                        EDisplayType.CPBSlow );

                    // short-reporting
                    string lanXCpbReportingBase = lanXCpbBase + "-Result";
                    string lanXCpbReporting = lanXCpb + "-Result";
                    IParameter lanXCpbReportingParameter = BasicEnvModel.CreateAddResultOutputParameter( 
                        model, 
                        parameters,
                        outputParameters,
                        lanXCpbGroup, 
                        lanXCpbReportingBase, 
                        noOfSpectralLines, 
                        ParameterDataType.Int32,
                        ModelUnits.UnitdB100,
                        ModelUnits.UnitdB );
                    BasicEnvModel.AddBasicEnvUserObjectInfo(
                        lanXCpbReportingParameter,
                        EParameterType.N,
                        EParameterGroup.CpbLeq,
                        EDisplayType.CPBSlow );
                    BasicEnvModel.AddUserObjectInfo(
                        lanXCpbReportingParameter,
                        lanXCpbReportingBase,
                        lanXCpbReporting,
                        null);

                    // Set Alias to result parameter of profile parameter
                    ((UserObject)lanXCpbInstantGroupParameter.UserObject).ResultParameter = lanXCpbReportingParameter;

                    // Every existing member of the group gets the same result parameter; null
                    // members are skipped.
                    IParameter[] lanXCpbInstantsParameters = (IParameter[])lanXCpbInstantGroupParameter.Value;
                    for( int profileIndex = 0, profileMaxIndex = lanXCpbInstantsParameters.Length; profileIndex < profileMaxIndex; ++ profileIndex )
                    {
                        IParameter lanXCpbInstantParameter = lanXCpbInstantGroupParameter[ profileIndex ];
                        if( null != lanXCpbInstantParameter )
                        {
                            ((UserObject)lanXCpbInstantParameter.UserObject).ResultParameter = lanXCpbReportingParameter;
                        }
                    }
                }
                else if(groupIndex == OutputParameterGroupIndex.Report)
                {
                    // reporting
                    IParameterArray lanXCpbReportingGroupParameter = (lanXCpbGroupParameter as IParameterArray);

                    // Report: creates a "-Report" member and links each member of the group to the
                    // "-Result" parameter of the same index.
                    string lanXCpb_HistoryReporting = lanXCpbBase + "-Report";
                    IParameter lanXCpbReportingParameter = BasicEnvModel.CreateAddToGroupOutputParameter( 
                        model, 
                        parameters, 
                        outputParameters,
                        lanXCpbGroup, 
                        lanXCpb_HistoryReporting, 
                        groupIndex,
                        noOfSpectralLines,
                        ParameterDataType.Int32,
                        ModelUnits.UnitdB100,
                        ModelUnits.UnitdB );
                    BasicEnvModel.AddBasicEnvUserObjectInfo(
                        lanXCpbReportingParameter,
                        EParameterType.N,
                        EParameterGroup.ReportMask,
                        EDisplayType.CPBSlow );

                    // String base
                    string lanXCpbResultBase= lanXCpbBase + "-Result";
                    // This is a lookup, not a creation: only the Logged branch creates "-Result",
                    // so the Logged group has to be set up before the Report group for this link
                    // to find it.
                    IParameter lanXCpbResultParameter = outputParameters[ lanXCpbResultBase ];

                    // Set Alias to result parameter of profile parameter
                    IParameter[] lanXCpbReportingParameters = (IParameter[])lanXCpbReportingGroupParameter.Value;
                    for( int profileIndex = 0, profileMaxIndex = lanXCpbReportingParameters.Length; profileIndex < profileMaxIndex; ++ profileIndex )
                    {
                        IParameter lanXCpbReportingProfileParameter = lanXCpbReportingGroupParameter[ profileIndex ];
                        if( null != lanXCpbReportingProfileParameter )
                        {
                            ((UserObject)lanXCpbReportingProfileParameter.UserObject).ResultParameter = lanXCpbResultParameter;
                        }
                    }
                }
                else if(groupIndex == OutputParameterGroupIndex.Total )
                {
                    // reporting
                    lanXCpbGroupParameter = BasicEnvModel.CreateAddToGroupOutputParameter( 
                        model,
                        parameters, 
                        outputParameters,
                        lanXCpbGroup,
                        lanXCpbBase,
                        groupIndex,
                        noOfSpectralLines,
                        ParameterDataType.Int32,
                        ModelUnits.UnitdB100,
                        ModelUnits.UnitdB );
                    // Total: the new member itself, named like the base ("LANCPBn"), is tagged and
                    // aliased; from here lanXCpbGroupParameter holds that member, not the group.
                    BasicEnvModel.AddBasicEnvUserObjectInfo(
                        lanXCpbGroupParameter,
                        EParameterType.N,
                        EParameterGroup.HouseKeeping,
                        EDisplayType.CPBSlow );
                    BasicEnvModel.AddUserObjectInfo(
                        lanXCpbGroupParameter,
                        lanXCpbBase,
                        lanXCpb,
                        null);
                }
                else
                {
                    throw new Exception( "Invalid GroupIndex" );
                }
            }
            ///////////////////
        }

        /// <summary>
        /// Reads every "StatisticsPercentileN" setup value plus the time base and weighting, then
        /// renames all percentile outputs in one pass.
        /// </summary>
        public static void GetSetPercentiles( ITemplateModelSupport model )
		{
			float[] lnVector = new float[NbrOfLnPercentages];
			for( int lnIndex = 0; lnIndex < lnVector.Length; ++lnIndex )
			{
				lnVector[lnIndex] = model.SetupParameters["StatisticsPercentile" + (lnIndex + 1).ToString()].ValueSingle;
			}
            StatisticsBaseCpb statisticsBase = (StatisticsBaseCpb)model.SetupParameters["StatisticsBaseCpb"].Value;
            FreqWeight freqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;

            SetPercentiles( model , model.OutputParameters , statisticsBase, freqWeight, lnVector );
		}
		
        /// <summary>
        /// Renames the outputs of one percentile after its setup value changes. The index is the
        /// name's last character, so "StatisticsPercentile3" updates "LANCPB3" and
        /// "LANCPB3-Result"; only single-digit indices map this way.
        /// </summary>
        public static void GetSetPercentile( ITemplateModelSupport model, string name )
        {
            StatisticsBaseCpb statisticsBase = (StatisticsBaseCpb)model.SetupParameters["StatisticsBaseCpb"].Value;
            FreqWeight freqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;

            char lnChar = name[name.Length - 1];
            float percentile = model.SetupParameters[name].ValueSingle;

            string lanXCpbBase = "LANCPB" + lnChar.ToString();

            SetPercentile( model, model.OutputParameters, statisticsBase, freqWeight, lanXCpbBase, percentile );
            SetPercentile( model, model.OutputParameters, statisticsBase, freqWeight, lanXCpbBase + "-Result", percentile);
        }

		/// <summary>
		/// Names that SetPercentiles renames: seven base outputs and their seven "-Result" outputs;
		/// names missing from the collection are skipped.
		/// </summary>
		private static readonly string[] lanXCpbNames = 
        {
          "LANCPB1", "LANCPB2", "LANCPB3", "LANCPB4", "LANCPB5", "LANCPB6", "LANCPB7",
          "LANCPB1-Result", "LANCPB2-Result", "LANCPB3-Result", "LANCPB4-Result", "LANCPB5-Result",  "LANCPB6-Result",  "LANCPB7-Result", 
        };

        /// <summary>
        /// Throws unless exactly one value per percentile is given, then builds each existing
        /// output's name from weighting, time base and index digit.
        /// </summary>
        private static void SetPercentiles( ITemplateModelSupport model, IParameterCollection parameters, StatisticsBaseCpb statisticsBase, FreqWeight freqWeight, float[] lnVector )
        {
			if( lnVector.Length != NbrOfLnPercentages)
			{
				throw new InvalidOperationException( string.Format( "MeasurementMachine.SetPercentiles - Number of LN percentiles must be {0}, received: {1}", NbrOfLnPercentages, lnVector.Length ) );
			}

            for( int i = 0; i < lanXCpbNames.Length ; ++i )
            {
                IParameter parameter = parameters[ lanXCpbNames[i] ];
                if ( null != parameter )
				{
					string localName = parameter.Name;
					// Weighting picks the middle letter and time base the last: A with Fast turns
					// "LANCPB2-Result" into "LAF2-Result", A with any other base into
					// "LAS2-Result"; a weighting other than A, C, Z or B leaves "LANCPB".
					if(freqWeight == FreqWeight.A)
					{
						localName = localName.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LAF" : "LAS" );
					}
					if(freqWeight == FreqWeight.C)
					{
						localName = localName.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LCF" : "LCS" );
					}
					if(freqWeight == FreqWeight.Z)
					{
						localName = localName.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LZF" : "LZS" );
					}
                    if(freqWeight == FreqWeight.B)
                    {
                        localName = localName.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LBF" : "LBS" );
                    }

                    ((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName = localName;
					
					// "LAF2-Result" becomes "LAF2" here; the base local name stored just above
					// keeps the suffix.
					localName = localName.Replace( "-Result", "" );

					// Localizes the prefix without its single index digit, e.g. "LAF".
					model.Localization.Localize( parameter, localName.Substring( 0 , localName.Length - 1 ) );

					char lnChar = localName[ localName.Length - 1 ];
					// The digit selects the value: '2' reads lnVector[1]. A value of 90 is
					// appended as "90.0", with the decimal separator of the current thread's
					// culture.
					parameter.LocalName += lnVector[ (int)Char.GetNumericValue( lnChar ) - 1 ].ToString( "0.0" , PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture );

				}
			}
        }

        /// <summary>
        /// Applies the SetPercentiles naming to one output with an explicit percentile value;
        /// returns without changes when the name is not in the collection.
        /// </summary>
        private static void SetPercentile( ITemplateModelSupport model, IParameterCollection parameters, StatisticsBaseCpb statisticsBase, FreqWeight freqWeight, string name, float percentile )
        {
            IParameter parameter = parameters[ name ];

            if( null == parameter )
            {
                return;
            }

            if(freqWeight == FreqWeight.A)
            {
                name = name.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LAF" : "LAS" );
            }
            if(freqWeight == FreqWeight.C)
            {
                name = name.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LCF" : "LCS" );
            }
            if(freqWeight == FreqWeight.Z)
            {
                name = name.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LZF" : "LZS" );
            }
            if(freqWeight == FreqWeight.B)
            {
                name = name.Replace( "LANCPB", statisticsBase == StatisticsBaseCpb.Fast ? "LBF" : "LBS" );
            }

            ((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName = name;

            name = name.Replace( "-Result", "" );
            
            // Drops only the last character, so the name must end in a single index digit.
            model.Localization.Localize( parameter, name.Substring( 0 , name.Length - 1 ) );
            
            parameter.LocalName += percentile.ToString( "0.0" , PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture );
        }

		#endregion

		#region events
		/// <summary>
		/// Handles changes of the input member. All branches run in the critical section, and a
		/// return inside the try still leaves it through finally.
		/// </summary>
		private void paramLNCpb_AfterChange( object sender , ParameterEventArgs eventArgs )
		{
            try
            {
                criticalSectionPostProcessing.Enter();
            
                IParameter parameterSender = (IParameter)sender;

                switch( eventArgs.Part )
				{
					case ParameterChange.Value :
                        // Nothing is calculated when no one is subscribed to the outputs, and
                        // nothing is calculated for an empty history, an undefined input or unset
                        // percentages, so the last outputs are left as they were.
                        if( !AnyEventHandler( parameterSender ) )
                        {
                            return;
                        }
					    IParameterTimeHistory timeHistoryParameterSender = sender as IParameterTimeHistory;
                        if( null != timeHistoryParameterSender)
                        {
                            if( 0 == timeHistoryParameterSender.NumberEntries )
                            {
                                return;
                            }
                        }

                        if( parameterSender.Undefined || null == lnPercentage )
                        {
                            return;
                        }

						// The input holds one block per spectral line; each block is the class
						// counters followed by Statistics.noExtraLevelCounters extra values.
						int[] parameterValue = (int[])parameterSender.Value;
						int[] lnArray1 = new int[ noOfSpectralLines ];
						int[] lnArray2 = new int[ noOfSpectralLines ];
						int[] lnArray3 = new int[ noOfSpectralLines ];

						int offset = 0;
						// The class count comes from the array length, not from dynamicRange.
						// Example: a 36-line input of 4428 entries with 3 extra counters gives
						// blocks of 123 holding 120 classes.
						int noLevelCounters = parameterValue.Length / noOfSpectralLines - Statistics.noExtraLevelCounters;

						// The lower limit follows the actual class count, so 120 classes of width
						// 10 put it 1200 below the upper limit.
						underRangeLimit = (short)(overRangeLimit - (noLevelCounters * classWidth));

                        // Copies the first three values after the classes of each block to
                        // lnArray1..3, then moves offset to the next block, 123 positions in the
                        // example above.
                        for( int i = 0; i < noOfSpectralLines; i++)
                        {
                            lnArray1[ i ] = parameterValue[ offset + noLevelCounters ];
                            lnArray2[ i ] = parameterValue[ offset + noLevelCounters + 1 ];
                            lnArray3[ i ] = parameterValue[ offset + noLevelCounters + 2 ];
                            offset += noLevelCounters + Statistics.noExtraLevelCounters;
                        }

						// calculate Ln values
						// Note: Ln values already validated
						short[][] lnSpectralValues = Calculations.Statistics.LnValues( 
							noOfSpectralLines,
							lnPercentage,
							parameterValue,
							0,
							noLevelCounters, 
							lnArray1,
							lnArray2,
							lnArray3,
							underRangeLimit,
							overRangeLimit,
							classWidth );

						// The result holds one spectrum per percentile, indexed
						// [percentile][line].
						AddLnValuesToParameters( lnSpectralValues );
						break;

					// Outputs are cleared only when the input really is undefined, not for every
					// Undefined notification.
					case ParameterChange.Undefined :
						if( parameterSender.Undefined )
						{
							Undefined();
						}
						break;
					// Rank: copies the input's axis descriptor to all percentile outputs, or
					// returns when the input has no descriptors.
					case ParameterChange.Rank :
						if(((ICollection)parameterSender.Descriptors).Count <= 0)
						{
							return;
						}

						string name = parameterSender.Name;
						AxisDescriptor axisDescriptor = (AxisDescriptor)parameterSender.Descriptors["AxisDescriptor"];

						for( int i = 1; i <= NbrOfLnPercentages; ++ i)
						{
							string lanName;
							string lanNameResult = null;
							// IndexOf finds the first '-': for i = 1, "LANCPB-Group" yields
							// "LANCPB1-Group" and "LANCPB1-Result". A name without '-' yields
							// "LANCPB1" and no result name.
							int IndexOfLastOccurence = name.IndexOf("-");
							if(IndexOfLastOccurence >= 0)
							{
								lanName = name.Substring( 0, IndexOfLastOccurence ) + i.ToString() + name.Substring( IndexOfLastOccurence );
								lanNameResult = name.Substring( 0, IndexOfLastOccurence ) + i.ToString() + "-Result";
							}
							else
							{
								lanName = name + i.ToString();
							}
						
							// The old axis descriptor is removed before the new one is added, so
							// each output carries only the new axis.
							if( IndexOfLastOccurence >= 0)
							{
								///////////////////
								// Result signal
								IParameter LAN_resultParameter = model.OutputParameters[lanNameResult];
								IDescriptor axisDescriptorTmp = LAN_resultParameter.Descriptors["AxisDescriptor"];
								if(axisDescriptorTmp != null)
								{
									LAN_resultParameter.Descriptors.Remove(axisDescriptorTmp);
								}
								LAN_resultParameter.Descriptors.Add(axisDescriptor);
								///////////////////
							}

							IParameter lanParameter = model.OutputParameters[lanName];
							IDescriptor axisDescriptorLan = lanParameter.Descriptors["AxisDescriptor"];
							if(axisDescriptorLan != null)
							{
								lanParameter.Descriptors.Remove(axisDescriptorLan);
							}
							lanParameter.Descriptors.Add( axisDescriptor );
						}

						// Later Value calculations and the no-value check in
						// AddLnValuesToParameters size their work by this count.
						noOfSpectralLines = axisDescriptor.Count;
                        break;
				}
            }
            finally
            {
                criticalSectionPostProcessing.Leave();
            }
		}
		#endregion	

		/// <summary>
		/// Writes each percentile's spectrum to this group index's member of "LANCPBn-Group". If
		/// the first noOfSpectralLines values are all Int16.MinValue, the member is marked
		/// undefined instead of set.
		/// </summary>
		private void AddLnValuesToParameters( short[][] lnSpectralValues )
		{
			/////////////////
			// Level n parameters
			for( int lnIndex = 0; lnIndex < NbrOfLnPercentages; ++lnIndex )
			{
				string lanXCpbBase = "LANCPB" + ( lnIndex + 1 ).ToString();

				// reporting
				string lanXCpbGroup = lanXCpbBase + "-Group";
				IParameterArray lanXCpbGroupParameter = model.OutputParameters[lanXCpbGroup] as IParameterArray;

                bool noValues = true;
                for( int i = 0; i < noOfSpectralLines; ++i)
                {
                    if(lnSpectralValues[lnIndex][i] != Int16.MinValue)
                    {
                        noValues = false;
                        break;
                    }
                }
                if(noValues)
                {
                    lanXCpbGroupParameter[ (int) groupIndex ].Undefined = true;
                }
                else
                {
                    lanXCpbGroupParameter[ (int) groupIndex ].SetValue( lnSpectralValues[lnIndex] );
                }
            }
        }

        /// <summary>
        /// Marks this group index's member undefined in every percentile group.
        /// </summary>
        private void Undefined()
        {
            for( int lnIndex = 1; lnIndex <= NbrOfLnPercentages; ++lnIndex )
            {
                string lanXCpbGroup = "LANCPB" + lnIndex.ToString() + "-Group";
                IParameterArray lanXCpbGroupParameter = model.OutputParameters[lanXCpbGroup] as IParameterArray;
                lanXCpbGroupParameter[ (int) groupIndex ].Undefined = true;
            }
        }

        /// <summary>
        /// Rebuilds the base class names, then the percentile output names, so the appended
        /// percentile text is formatted again.
        /// </summary>
        protected override void DecimalPointAfterChangeHandler( object sender, ParameterEventArgs eventArgs )
        {
            PostProcessing.GetSetPercentiles(model);
            GetSetPercentiles(model);
        }

        /// <summary>
        /// A Value event recomputes from paramLNCpb whatever the sender is; an Undefined event
        /// clears the outputs.
        /// </summary>
        private void SetLnPercentagesAndRecalculate( object sender, ParameterEventArgs eventArgs)
        {
            try
            {
                criticalSectionPostProcessing.Enter();
            
                IParameter parameterSender = (IParameter)sender;
                switch( eventArgs.Part )
                {
                    case ParameterChange.Value :
                        paramLNCpb_AfterChange(paramLNCpb, new ParameterEventArgs(ParameterChange.Value));
                        break;
                    case ParameterChange.Undefined :
                        Undefined();
                        break;
                }
            }
            finally
            {
                criticalSectionPostProcessing.Leave();
            }
        }

        /// <summary>
        /// The base class handles the change before this class recalculates its own outputs.
        /// </summary>
        protected override void StatisticsPercentileNParameterAfterChangeHandler( object sender, ParameterEventArgs eventArgs )
        {
            base.SetLnPercentagesAndRecalculate(sender, eventArgs);
            SetLnPercentagesAndRecalculate(sender, eventArgs);
        }

        /// <summary>
        /// Recomputes from the input's current value or, in freeze mode, from a stored history
        /// value. A null time with a defined input always uses the current value; any other case
        /// outside freeze mode returns without touching the outputs.
        /// </summary>
        public void ReCalculate(DateTimeZone currentLoggingTime)
        {
            try
            {
                criticalSectionPostProcessing.Enter();

                Object profileValueObject = null;

                if( (null==currentLoggingTime) && (false == paramLNCpb.Undefined) )
                {
                    profileValueObject = paramLNCpb.Value;
                }
                else
                {
                    if( false == freezeMode )
                    {
                        return;
                    }

                    IParameterTimeHistory timeHistory = (paramLNCpb as IParameterTimeHistory);

                    if( null != timeHistory )
                    {
                        // if logging is running, and selected time
                        if( null != currentLoggingTime)
                        {
                            ITimeHistoryRecord profileHistoryRecord = null;
                            // Takes the history record for the given time; a missing or undefined
                            // record leaves no value, so the outputs become undefined below.
                            profileHistoryRecord = timeHistory.Values( currentLoggingTime.DateTime );
                            if( null != profileHistoryRecord )
                            {
                                if( false == profileHistoryRecord.Undefined )
                                {
                                    profileValueObject = profileHistoryRecord.Value;
                                }
                            }
                        }
                        // if not logging
                        else
                        {
                            // Reached only with a null time and an undefined input, so this yields
                            // no value.
                            if( false == paramLNCpb.Undefined )
                            {
                                profileValueObject = paramLNCpb.Value;
                            }
                        }
                    }
                }


                // Unlike the event path, missing data here marks the outputs undefined instead of
                // leaving them as they were.
                if( null == profileValueObject || null == lnPercentage )
                {
                    Undefined();
                    return;
                }

                int[] parameterValue = (int[])profileValueObject;

                int[] lnArray1 = new int[noOfSpectralLines];
                int[] lnArray2 = new int[noOfSpectralLines];
                int[] lnArray3 = new int[noOfSpectralLines];

                int offset = 0;
                // Same block layout and limit derivation as in paramLNCpb_AfterChange.
                int noLevelCounters = parameterValue.Length / noOfSpectralLines - Statistics.noExtraLevelCounters;

                underRangeLimit = (short)(overRangeLimit - (noLevelCounters * classWidth));

                for( int i = 0; i < noOfSpectralLines; i++)
                {
                    lnArray1[ i ] = parameterValue[ offset + noLevelCounters ];
                    lnArray2[ i ] = parameterValue[ offset + noLevelCounters + 1 ];
                    lnArray3[ i ] = parameterValue[ offset + noLevelCounters + 2 ];
                    offset += noLevelCounters + Statistics.noExtraLevelCounters;
                }

                // calculate Ln values
                // Note: Ln values already validated
                short[][] lnSpectralValues = Calculations.Statistics.LnValues( 
                    noOfSpectralLines,
                    lnPercentage,
                    parameterValue,
                    0,
                    noLevelCounters, 
                    lnArray1,
                    lnArray2,
                    lnArray3,
                    underRangeLimit,
                    overRangeLimit,
                    classWidth );

                AddLnValuesToParameters( lnSpectralValues );
            }
            finally
            {
                criticalSectionPostProcessing.Leave();
            }
        }

        #region Dispose
		// IDisposable
        protected override void Dispose( bool disposing )
        {
            if( false == disposed )
            {
                try
                {
                    lock( this )
                    {
                        if( disposing )
                        {
                            // Removing a new delegate instance works because delegates with the
                            // same target and method compare equal.
                            paramLNCpb.AfterChange -= new ParameterEventHandler(paramLNCpb_AfterChange);
                        }
                    }
                }
                finally
                {
                    // The base class disposal runs even if the unsubscription throws.
                    base.Dispose( disposing );
                }
            }
        }
        #endregion
    }
}
