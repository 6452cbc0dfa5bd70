/*
 * Drives a multi-graph spectrum view whose graphs may only show parameters from a group picked by
 * the current task, function, channel use, standard and number of sources. Construction parses the
 * XML spectrum element; each "Graph" element creates a nested graph controller that collects its
 * candidate groups by name, picks one and connects to it. When a watched setup parameter changes,
 * the outer UpdateValue makes both graphs pick their group again. A change of function also swaps
 * the average parameter shown beside an "Leq" graph. The graphs push spectrum, broadband, cursor
 * and status values into the view by slot. Per-band serial measurement entries use -32768 to mean
 * "not selected".
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;

using SuppFunc = PRIROLOR.BasicEnv.Calculations.BACalculation.SuppFunc;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Construction requires the XML to yield at least two graph controllers, because the
	/// constructor casts and uses graphs[0] and graphs[1] directly.
	/// </summary>
	public class BASpectrumController: BaseSpectrumController
	{
		/// <summary>
		/// Collects named parameter groups once, in the constructor, then points the inherited
		/// availableParameters at one of them each time UpdateAvailableParameters runs. The graph's
		/// main parameter must belong to that group.
		/// </summary>
		protected class BAGraphController: BaseSpectrumController.BaseGraphController
		{
			/// <summary>
			/// Available parameters when working with two channels at the same time
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersL1L2BothCh = null;

			/// <summary>
			/// Available parameters when working with two channels at the same time
			/// and only one of the tasks impact or traffic is selected
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersOneFuncBothCh = null;

			/// <summary>
			/// Available parameters when working with two channels at the same time
			/// and impact task is selected
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersImpactBothCh = null;

			/// <summary>
			/// Available parameters possible if only in right channel
			/// and impact task is selected
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersImpact = null;

			/// <summary>
			/// Available parameters when working with two channels at the same time
			/// and traffic task is selected
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersTrafficBothCh = null;

			/// <summary>
			/// Available parameters possible if only in right channel
			/// and traffic task is selected
			/// Contains all available parameters in an 'M1' graph group
			/// </summary>
			UserInterfaceParameterCollection availableParametersTraffic = null;

			/// <summary>
			/// Available parameters in an 'M1' graph group when CPB task is selected
			/// </summary>
			UserInterfaceParameterCollection availableParametersCPB = null;

			/// <summary>
			/// Available parameters in a 'LM1' graph group when CPB task is selected
			/// </summary>
			UserInterfaceParameterCollection[] availableParametersNoOfSrc = new UserInterfaceParameterCollection[10];

			/// <summary>
			/// Available parameters in a 'LM1' graph group when at the same time working with two channels
			/// and CPB task is selected
			/// </summary>
			UserInterfaceParameterCollection[] availableParametersBothChNoOfSrc = new UserInterfaceParameterCollection[10];

			/// <summary>
			/// Available parameters in a 'LM1' graph group when impact task is selected
			/// </summary>
			UserInterfaceParameterCollection[] availableParametersImpactNoOfSrc = new UserInterfaceParameterCollection[10];

			/// <summary>
			/// Available parameters in a 'LM1' graph group when at the same time working with two channels
			/// and impact task is selected
			/// </summary>
			UserInterfaceParameterCollection[] availableParametersImpactBothChNoOfSrc = new UserInterfaceParameterCollection[10];

			public BAGraphController(IModel model, 
				object parent,
				DynamicForm form,
				ArrayList parameterGroups,
				ArrayList selectionCollections,
				BKXmlTextReader xmlReader,
				CppSpectrumView spectrum,
				int graphNumber) : base(model, 
				parent,
				form, 
				parameterGroups, 
				selectionCollections,
				xmlReader,
				spectrum,
				graphNumber)
			{
				// The source counters start at 1 and only advance when a group named with the
				// current number is found. Numbered groups must therefore appear in ascending
				// order in parameterGroups: with "...NoOfSrc2" listed before "...NoOfSrc1", only
				// the "1" group is captured. Slot n-1 holds the group numbered n.
				int noOfParameterGroups = 0;
				int srcL1L2BtCh = 1;
				int srcImpactBtCh = 1;
				UserInterfaceParameterCollection groupInLoop = null;
				// Two-channel groups are gathered only for this template type. Otherwise their
				// fields stay null, and the two-channel branches of UpdateAvailableParameters
				// would select null.
				if (templateTypeName == "DUALCHBA")
				{
					noOfParameterGroups = parameterGroups.Count;
					srcL1L2BtCh = 1;
					srcImpactBtCh = 1;
					for (int i = 0; i < noOfParameterGroups; i++)
					{
						groupInLoop = (UserInterfaceParameterCollection)parameterGroups[i];
						if (groupInLoop.Name == "BACPBL1L2BothCh")
						{
							availableParametersL1L2BothCh = groupInLoop;
						}
						if (groupInLoop.Name == "BACPBOneFuncBothCh")
						{
							availableParametersOneFuncBothCh = groupInLoop;
						}
						if (groupInLoop.Name == "BACPBImpactBothCh")
						{
							availableParametersImpactBothCh = groupInLoop;
						}
						if (groupInLoop.Name == "BACPBBothChNoOfSrc" + srcL1L2BtCh.ToString())
						{
							availableParametersBothChNoOfSrc[srcL1L2BtCh - 1] = groupInLoop;
							srcL1L2BtCh = srcL1L2BtCh + 1;
						}
						if (groupInLoop.Name == "BACPBImpactBothChNoOfSrc" + srcImpactBtCh.ToString())
						{
							availableParametersImpactBothChNoOfSrc[srcImpactBtCh - 1] = groupInLoop;
							srcImpactBtCh = srcImpactBtCh + 1;
						}
						if (groupInLoop.Name == "BACPBTrafficBothCh")
						{
							availableParametersTrafficBothCh = groupInLoop;
						}
						if (groupInLoop.Name == "BACPBTraffic")
						{
							availableParametersTraffic = groupInLoop;
						}
						// The group named by this graph's groupName is flagged InUse in whichever
						// pass meets it.
						if (groupInLoop.Name == groupName)
							groupInLoop.InUse = true;
					}
				}

				// This second pass runs for every template and gathers the one-channel and
				// per-source groups, with both counters restarted at 1.
				noOfParameterGroups = parameterGroups.Count;
				srcL1L2BtCh = 1;
				srcImpactBtCh = 1;
				for (int i = 0; i < noOfParameterGroups; i++)
				{
					groupInLoop = (UserInterfaceParameterCollection)parameterGroups[i];
					if (groupInLoop.Name == "BACPBImpact")
					{
						availableParametersImpact = groupInLoop;
					}
					if (groupInLoop.Name == "BACPBImpactNoOfSrc" + srcImpactBtCh.ToString())
					{
						availableParametersImpactNoOfSrc[srcImpactBtCh - 1] = groupInLoop;
						srcImpactBtCh = srcImpactBtCh + 1;
					}
					if (groupInLoop.Name == "BACPB")
					{
						availableParametersCPB = groupInLoop;
					}
					if (groupInLoop.Name == "BACPBNoOfSrc" + srcL1L2BtCh.ToString())
					{
						availableParametersNoOfSrc[srcL1L2BtCh - 1] = groupInLoop;
						srcL1L2BtCh = srcL1L2BtCh + 1;
					}
					if (groupInLoop.Name == groupName)
						groupInLoop.InUse = true;
				}

				((CppControl)spectrum.GetParameterLabel(graphNumber)).Click += new EventHandler(ParameterLabel_Click);

				// Update the available parameters
				this.UpdateAvailableParameters();
			} // constructor for BAGraphController

			// --------------------------------------------------------------------
			// CRC: Is called when controller is no longer needed. It must call dispose for
			// child controllers.
			// --------------------------------------------------------------------
			protected override void Dispose( bool disposing )
			{
				// Unhooks the label click and disposes every collected group. base.Dispose sits in
				// finally, so it still runs if one of these Dispose calls throws.
				if ( !disposed )
				{
					try
					{
						lock ( this )
						{
							if ( disposing )
							{
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Click -= new EventHandler(ParameterLabel_Click);
								if (availableParametersL1L2BothCh != null)
								{
									availableParametersL1L2BothCh.Dispose();
									availableParametersL1L2BothCh = null;
								}
								if (availableParametersOneFuncBothCh != null)
								{
									availableParametersOneFuncBothCh.Dispose();
									availableParametersOneFuncBothCh = null;
								}
								if (availableParametersImpactBothCh != null)
								{
									availableParametersImpactBothCh.Dispose();
									availableParametersImpactBothCh = null;
								}
								if (availableParametersImpact != null)
								{
									availableParametersImpact.Dispose();
									availableParametersImpact = null;
								}
								if (availableParametersTrafficBothCh != null)
								{
									availableParametersTrafficBothCh.Dispose();
									availableParametersTrafficBothCh = null;
								}
								if (availableParametersTraffic != null)
								{
									availableParametersTraffic.Dispose();
									availableParametersTraffic = null;
								}
								if (availableParametersCPB != null)
								{
									availableParametersCPB.Dispose();
									availableParametersCPB = null;
								}
								// All ten slots are scanned because the number of filled slots is
								// not stored. Filled slots are contiguous from index 0.
								for (int jj = 0; jj < 10; jj++)
								{
									if (availableParametersNoOfSrc[jj] != null)
									{
										availableParametersNoOfSrc[jj].Dispose();
										availableParametersNoOfSrc[jj] = null;
									}
								}
								for (int jj = 0; jj < 10; jj++)
								{
									if (availableParametersBothChNoOfSrc[jj] != null)
									{
										availableParametersBothChNoOfSrc[jj].Dispose();
										availableParametersBothChNoOfSrc[jj] = null;
									}
								}
								for (int jj = 0; jj < 10; jj++)
								{
									if (availableParametersImpactNoOfSrc[jj] != null)
									{
										availableParametersImpactNoOfSrc[jj].Dispose();
										availableParametersImpactNoOfSrc[jj] = null;
									}
								}
								for (int jj = 0; jj < 10; jj++)
								{
									if (availableParametersImpactBothChNoOfSrc[jj] != null)
									{
										availableParametersImpactBothChNoOfSrc[jj].Dispose();
										availableParametersImpactBothChNoOfSrc[jj] = null;
									}
								}
							} // if ( disposing )
						}
					} // try
					finally
					{
						base.Dispose( disposing );
					}
				} // if ( !disposed )

			} // Dispose

			/// <summary>
			/// Chooses the group for this graph. Airborne, and Facade without traffic, take the
			/// level path at closeTheLoop. Impact picks a per-source impact group only with the ISO
			/// standard, a planned level measurement and per-source averaging; otherwise it picks
			/// the plain impact group. Facade with traffic picks a traffic group. The channel
			/// setting then selects the one- or two-channel variant. For function B2 the previous
			/// group is kept and only ReConnect runs.
			/// </summary>
			public void UpdateAvailableParameters()
			{
				bool closeTheLoop = false;
				bool inBothChannels;
				inBothChannels = (ChannelUsed.BothChannels == (ChannelUsed)GetParameter("ChannelUsed").Value);
				BACalculation.SuppTask btm = (BACalculation.SuppTask)model.SetupParameters["BATask"].Value;
				SuppFunc function = (SuppFunc)model.SetupParameters["BAFunction"].Value;
				if (BACalculation.SuppFunc.B2 != function)
				{
					// Cleared first so that every handled branch assigns the group afresh.
					availableParameters = null;
					switch (btm)
					{
						case BACalculation.SuppTask.Airborne:
							closeTheLoop = true;
							break;

						case BACalculation.SuppTask.Impact:
							if (
								(BACalculation.SuppStd.ISO == (BACalculation.SuppStd)model.SetupParameters["BAStandard"].Value)
								&&
									model.SetupParameters["LevelPlannedMeas"].ValueBoolean
								&&
									AveragePerSourceNeeded
								)
							{
								if (AveragePerSourceNeeded)
								{
									// NoOfLevelSources must be 1 to 10 for this lookup. For
									// example, 3 sources in one channel selects
									// availableParametersImpactNoOfSrc[2], the group
									// "BACPBImpactNoOfSrc3".
									int srcNoImpact = model.SetupParameters["NoOfLevelSources"].ValueInt32;
									if (inBothChannels)
									{
										availableParameters = availableParametersImpactBothChNoOfSrc[srcNoImpact - 1];
									}
									else
									{
										availableParameters = availableParametersImpactNoOfSrc[srcNoImpact - 1];
									}
								}
							}
							else
							{
								if (inBothChannels)
								{
									availableParameters = availableParametersImpactBothCh;
								}
								else
								{
									availableParameters = availableParametersImpact;
								}
							}
							break; // JudgeImpact

						case BACalculation.SuppTask.Facade:
							if (IsTraffic)
							{
								availableParameters = inBothChannels ? availableParametersTrafficBothCh : availableParametersTraffic;
							}
							else
							{
								closeTheLoop = true;
							}
							break; // MeasureTraffic
					} // switch btm

					// Level path: per-source groups come first when a planned measurement needs
					// per-source averages. Otherwise two channels use the L1L2 group for function
					// L1andL2 and the one-function group for any other function. One channel
					// always uses the plain group.
					if (closeTheLoop)
					{
						if (model.SetupParameters["LevelPlannedMeas"].ValueBoolean
							&&
							AveragePerSourceNeeded
							)
						{
							int srcNoL1CPB = model.SetupParameters["NoOfLevelSources"].ValueInt32;
							if (inBothChannels)
							{
								availableParameters = availableParametersBothChNoOfSrc[srcNoL1CPB - 1];
							}
							else
							{
								availableParameters = availableParametersNoOfSrc[srcNoL1CPB - 1];
							}
						}
						else
						{
							if (inBothChannels)
							{
								if (BACalculation.SuppFunc.L1andL2 == function)
								{
									availableParameters = availableParametersL1L2BothCh;
								}
								else
								{
									availableParameters = availableParametersOneFuncBothCh;
								}
							}
							else
							{
								availableParameters = availableParametersCPB;
							}
						}
					}	
					// If the graph's current main parameter is not in the new group,
					// SelectParameter rewrites parameterNames[0] to a substitute before ReConnect
					// connects to it.
					if (!(availableParameters.Exist(GetParameter(parameterNames[0]))))
						SelectParameter();
				}

				// Runs on every path, including B2, so the graph is reconnected to whatever
				// parameterNames[0] now holds.
				ReConnect();

			}// UpdateAvailableParameters		
			
			/// <summary>
			/// Sorts the current main parameter name into three kinds, then maps it to a
			/// replacement name chosen by task, traffic, function and source count. The replacement
			/// is not checked against the group. If none of the kinds matches, the name stays
			/// unchanged.
			/// </summary>
			private void SelectParameter()
			{
				string graphParameterName = parameterNames[0];
				SuppFunc function = (SuppFunc)model.SetupParameters["BAFunction"].Value;
				BACalculation.SuppTask btm = (BACalculation.SuppTask)model.SetupParameters["BATask"].Value;
				bool dummyJudged = graphParameterName.IndexOf("Leq") != -1;
				// Averages are names with "RoomAverage" at index 2, such as "L1RoomAverage", or
				// S-names shorter than 6 characters ending in L1 or L2, such as "S1L1" or "S10L2".
				bool dummyAverages = ((graphParameterName.IndexOf("RoomAverage") == 2) ||
					(graphParameterName.Length < 6
					&& graphParameterName.StartsWith("S")
					&& (graphParameterName.EndsWith("L1") || graphParameterName.EndsWith("L2"))));
				// This catches "L2B2RoomAverage" and "L1L2RoomAverage": "RoomAverage" sits at
				// index 4 in those names, so they fail the averages test. Long S-names such as
				// "S1L1L2" (6 characters) land here as well.
				bool dummyL_1_L_2 = (graphParameterName.IndexOf("Dtr") != -1)
					||
					(graphParameterName.IndexOf("L1L2") != -1)
					||
					(graphParameterName.IndexOf("L2B2") != -1)
					||
					(graphParameterName.Length >= 6
					&& graphParameterName.StartsWith("S")
					&& (graphParameterName.EndsWith("L1") || graphParameterName.EndsWith("L2")));
				// The text before the first hyphen is tried first. For example, "X-Y" becomes "X"
				// whenever "X" is in the group, and that takes precedence over every mapping
				// below.
				string[] dummySplit = graphParameterName.Split('-');
				if (availableParameters.Exist(GetParameter(dummySplit[0])))
				{
					graphParameterName = dummySplit[0];
				}
				else if (btm == BACalculation.SuppTask.Impact)
				{
					if (dummyJudged)
					{
						graphParameterName = "Leq";
					}
					else if (dummyAverages)
					{
						graphParameterName = function.ToString() + "RoomAverage";
					}
					else if (dummyL_1_L_2)
					{
						graphParameterName = "L2B2RoomAverage";
					}
				}
				else if (IsTraffic)
				{
					if (function == BACalculation.SuppFunc.L1andL2)
					{
						if (dummyJudged)
						{
							graphParameterName = "DLeq";
						}
						else if (dummyAverages)
						{
							graphParameterName = "Dtr";
						}
						else if (dummyL_1_L_2)
						{
							graphParameterName = "Dtr";
						}
					}
					else
					{
						if (dummyJudged)
						{
							graphParameterName = "Leq";
						}
						else if (dummyAverages)
						{
							graphParameterName = function.ToString() + "RoomAverage";
						}
						else if (dummyL_1_L_2)
						{
							graphParameterName = "Dtr";
						}
					}
				}
				else if (AveragePerSourceNeeded)
				{				
					int noOfSources = model.SetupParameters["NoOfLevelSources"].ValueInt32;		
					if (function != BACalculation.SuppFunc.L2)
					{					
						if (noOfSources > 1)
						{
							if (dummyJudged)
							{
								graphParameterName = "Leq";
							}
							else if (dummyAverages)
							{
								// Builds a first-source name from the old name's first two
								// characters, for example "L1RoomAverage" becomes "S1L1".
								graphParameterName = "S1" + parameterNames[0].Substring(0,2);
							}
							else if (dummyL_1_L_2)
							{
								graphParameterName = "S1L1L2";
							}
						}
						else
						{
							if (dummyJudged)
							{
								graphParameterName = "Leq";
							}
							else if (dummyAverages)
							{
								// Takes the two characters after the source prefix, for example
								// "S1L1" gives "L1", then "L1RoomAverage".
								graphParameterName = parameterNames[0].Substring(2,2) + "RoomAverage";
							}
							else if (dummyL_1_L_2)
							{
								graphParameterName = "L1L2RoomAverage";
							}
						}
					}
					else
					{
						if (dummyJudged)
						{
							graphParameterName = "Leq";
						}
						else if (dummyAverages)
						{
							graphParameterName = "L2B2RoomAverage";
						}
						else if (dummyL_1_L_2)
						{
							graphParameterName = "L2B2RoomAverage";
						}
					}
				}
				else
				{
					if (dummyJudged)
					{
						graphParameterName = "Leq";
					}
					else if (dummyAverages)
					{
						graphParameterName = function.ToString() + "RoomAverage";
					}
					else if (dummyL_1_L_2)
					{
						graphParameterName = "L1L2RoomAverage";
					}
				}
				parameterNames[0] = graphParameterName;
			} // SelectParameter

			/// <summary>
			/// Fills seven slots that UpdateValue reads by index. Slot 0 is the main spectrum;
			/// slots 1 and 2 are the broadband AC and CZ parameters named in its UserObject. Slot 3
			/// is its cursor parameter, falling back to the main parameter itself. Slots 4 and 5
			/// are the cursor parameters of the broadband entries, or null. Slot 6 is the status
			/// parameter.
			/// </summary>
			protected override void ConnectAllParameters(string parameter)
			{
				// Disconnecting first means the connection state is read before any extra
				// parameters are attached.
				ResetGraph();	// Disconnect controller from parameters (listen to state BEFORE additional parameters are connected)

				IParameter mp = GetParameter(parameter);
				IParameter[] parametersToConnect;
				if ((mp.Name != noParameterName))
				{
					spectrum.DisableGraph(graphNumber);
					spectrum.EnableGraph(graphNumber);
					parametersToConnect = new IParameter[7];
					parametersToConnect[6] = GetParameter(GetParameterName(mp.Name, "Status"));
					parametersToConnect[0] = mp;
					// Slot 0 must already be set, because slots 1 to 3 are read from its
					// UserObject.
					parametersToConnect[1] = GetParameter(((UserObject)parametersToConnect[0].UserObject).BroadBandParameterAC);
					parametersToConnect[2] = GetParameter(((UserObject)parametersToConnect[0].UserObject).BroadBandParameterCZ);
					parametersToConnect[3] = GetParameter(((UserObject)parametersToConnect[0].UserObject).CursorParameter);
					if (parametersToConnect[3] == null)
					{
						parametersToConnect[3] = mp;
					}
					if (parametersToConnect[1] == null)
					{
						parametersToConnect[4] = null;
					}
					else
					{
						parametersToConnect[4] = GetParameter(((UserObject)parametersToConnect[1].UserObject).CursorParameter);
					}
					if (parametersToConnect[2] == null)
					{
						parametersToConnect[5] = null;
					}
					else
					{
						parametersToConnect[5] = GetParameter(((UserObject)parametersToConnect[2].UserObject).CursorParameter);
					}
				}
				else
				{
					// With the placeholder "no parameter", the graph is disabled and only that one
					// slot is connected.
					spectrum.DisableGraph(graphNumber);
					parametersToConnect = new IParameter[1];
					parametersToConnect[0] = mp;
				}

				ConnectToParameter(parametersToConnect);
				
			} // ConnectAllParameters

			/// <summary>
			/// The index is a slot from ConnectAllParameters. Each case writes the parameter value
			/// to the view when it is non-null, defined and enabled, and otherwise resets that part
			/// of the graph. Broadband position 0 is the weighted level and position 1 the
			/// unweighted level.
			/// </summary>
			public override void UpdateValue(int index)
			{
				IParameter param = parameters[index];
				try
				{
					switch (index)
					{
						case 0: // Graph
							// The cursor frequency is only overwritten when the adjustment yields
							// a non-empty string.
							string toSet = XAxisAdjust(param, null, null);
							if (toSet != null && toSet != string.Empty)
							{
								spectrum.CursorFrequency = toSet;
							}
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetSpectrumValue((short[])param.Value, graphNumber);
							}
							else
							{
								spectrum.ResetSpectrumValues(graphNumber);
							}
							break;

						case 1: // weigthed level, impact
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetBroadBandValue((short)param.Value, 0, graphNumber);
							}
							else
							{
								spectrum.ResetBroadBandValue(graphNumber, 0);
							}
							break;

						case 2: // unweigthed level, impact
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetBroadBandValue((short)param.Value, 1, graphNumber);
							}
							else
							{
								spectrum.ResetBroadBandValue(graphNumber, 1);
							}
							break;

						case 3: // Graph, cursor
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetSpectrumCursorValue((short[])param.Value, graphNumber);
							}
							else
							{
								spectrum.ResetCursorValues(graphNumber);
							}
							break;

						case 4: // weigthed level, impact, cursor
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetBroadBandCursorValue((short)param.Value, 0, graphNumber);
							}
							else
							{
								spectrum.ResetBroadBandCursorValue(graphNumber, 0);
							}
							break;

						case 5: // unweigthed level, impact, cursor
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								spectrum.SetBroadBandCursorValue((short)param.Value, 1, graphNumber);
							}
							else
							{
								spectrum.ResetBroadBandCursorValue(graphNumber, 1);
							}
							break;

						case 6: // Graph Status
							if ((null != param)
								&&
								!param.Undefined
								&&
								param.Enabled
								)
							{
								StatusCategory[] retValue = EvaluateRTStatus(param);
								spectrum.SetSpectrumStatusValue(retValue, graphNumber);
							}
							else
							{
								spectrum.ResetStatusValues(graphNumber);
							}
							// After the status changes, slot 3 is replayed so the cursor values
							// are drawn again.
							UpdateValue(3);
							break;
					}
				}
				catch
				{
					// Failures are traced with the slot or parameter name. They are rethrown only
					// in development builds and swallowed otherwise.
					string dbgStr = "BAGCtrl." + UV + colon + ((param != null)? param.Name : index.ToString());
					DebugPrint.Trace(dbgStr, true);
					if (isDevelopmentBuild)
					{
						throw (new InvalidOperationException(dbgStr));
					}
				} // try catch
			} // UpdateValue
		} // BAGraphController

		/// <summary>
		/// Set when the previous function was B2 or T2. It tells the next ChangeAverageParameter
		/// run to find the source from a level-type name, and it is cleared once that run reaches
		/// its toLevel branch.
		/// </summary>
		private bool toLevel;
		/// <summary>
		/// Starts as T2, so the first function change is treated as coming from T2 and sets
		/// toLevel.
		/// </summary>
		private BACalculation.SuppFunc oldFunction = SuppFunc.T2;
		/// <summary>
		/// Last source prefix taken from a per-source name. It is reused when the previous name
		/// carries no source, such as an L2 or B2 room average.
		/// </summary>
		private string oldSourceName = "S1";

		public BASpectrumController(IModel model, 
			CppControl parent,
			DynamicForm form, 
			ArrayList parameterGroups, 
			ArrayList selectionCollections,
			bool fixedBB, 
			bool smileys, 
			bool valueEdit,
			bool xAxisSelectable,
			BKXmlTextReader xmlReader) : base(model, 
			parent,
			form, 
			parameterGroups, 
			selectionCollections, 
			fixedBB, 
			smileys, 
			valueEdit,
			xAxisSelectable)
		{
			// Parsing the "Spectrum" element runs ParseElement, which creates the graph
			// controllers. The graphs therefore exist before the casts below.
			ParseObject(xmlReader, "Spectrum");
			// Configure the spectrum
			spectrum.ActivePossibleXAxis = true;

			// Array positions matter: UpdateValue(12) elsewhere relies on "LevelMeasurementMode"
			// sitting at index 12.
			noOfParameters = 13;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames[0] = "BroadBandFreqWeight";
			parameterNames[1] = "GuiFullScale";
			parameterNames[2] = "DecimalPoint";
			parameterNames[3] = "FrequencySelector";
			parameterNames[4] = "ChannelUsed";
			parameterNames[5] = "BATask";
			parameterNames[6] = "BAStandard";
			parameterNames[7] = "NoOfLevelSources";
			parameterNames[8] = "GeneratorTypeBAL";
			parameterNames[9] = "BAFunction";
			parameterNames[10] = "LevelPlannedMeas";
			parameterNames[11] = "LevelSerialMeasurementIndexes";
			parameterNames[12] = "LevelMeasurementMode";

			((BAGraphController)graphs[0]).UpdateDisplayRange(this.lowDispFreq, this.hghDispFreq, this.dispRangeOk);
			((BAGraphController)graphs[1]).UpdateDisplayRange(this.lowDispFreq, this.hghDispFreq, this.dispRangeOk);

			// Connect the controller with the different parameters
			this.reconnecting = true;
			// While reconnecting is true, UpdateValue skips regrouping for channel, task, source
			// count, generator and planned measurement. Connect can replay those values without
			// each one rebuilding the graphs' groups.
			Connect();
			this.reconnecting = false;

			spectrum.CursorChanged += new EventHandler(SpectrumCursor_Changed);
			indices = new int[]{3, 4, 5, 6, 7, 8, 9, 10};
		} // constructor BASpectrumController
		
		// --------------------------------------------------------------------
		// CRC: Is called when controller is no longer needed. It must call dispose for
		// child controllers.
		// --------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if ( !disposed )
			{
				try
				{
					lock ( this )
					{
						if ( disposing )
						{
							spectrum.CursorChanged -= new EventHandler(SpectrumCursor_Changed);
						}
					}
				} // try
				finally
				{
					base.Dispose( disposing );
				}
			} // if ( !disposed )		
		} // Dispose

		/// <summary>
		/// Dispatches on the parameter's name rather than its slot, and does nothing for an
		/// unconnected slot.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter dummyParam = parameters[index];
			if (null == dummyParam)
			{
				return;
			}
			try
			{
				switch (dummyParam.Name)
				{
					case "BroadBandFreqWeight":
						// Maps the weighting pair to two letters for the view. Values not listed
						// leave the current weights unchanged.
						switch ((BroadBandFreqWeight)dummyParam.Value)
						{
							case BroadBandFreqWeight.AZ:
								spectrum.SetFreqWeights("A", "Z");
								break;
		                        
							case BroadBandFreqWeight.AC:
								spectrum.SetFreqWeights("A", "C");
								break;

							case BroadBandFreqWeight.BZ:
								spectrum.SetFreqWeights("B", "Z");
								break;
		                        		
							case BroadBandFreqWeight.BC:
								spectrum.SetFreqWeights("B", "C");
								break;

							case BroadBandFreqWeight.CZ:
								spectrum.SetFreqWeights("C", "Z");
								break;
						}
						break;

					case "GuiFullScale":
						short dummyBCD = dummyParam.ValueInt16;
						// FullScale is only written when it differs from the view's current value.
						if (spectrum.FullScale != dummyBCD)
						{
							spectrum.FullScale = dummyBCD;
						}
						break;

					case "DecimalPoint":
						if (!dummyParam.Undefined)
						{
							spectrum.Separator = dummyParam.ValueString;
						}
						break;

					case "FrequencySelector":
						string freqSelect = dummyParam.Value.ToString();
						int foundFreq = 0;
						if (null != freqSelect)
						{
							// Commas are turned into dots on both sides, so "1,25" and "1.25"
							// compare equal. The loop stops at the first match; with no match, the
							// cursor is left where it was.
							freqSelect = freqSelect.Replace(",", ".");
							string[] frqNames = spectrum.FrequencyNames();
							for (foundFreq = 0; (foundFreq < frqNames.Length) && (freqSelect != frqNames[foundFreq].ToString().Replace(",", ".")); foundFreq++);
							if (foundFreq < frqNames.Length)
								spectrum.Cursor = foundFreq;
						}
						break;

					case "ChannelUsed":
					case "BATask":
					case "NoOfLevelSources":
					case "GeneratorTypeBAL":
					case "LevelPlannedMeas":
						if(reconnecting)
							break;
						UpdateAvailableParameters();
						break;

					// Unlike the group above, a standard change regroups even while reconnecting.
					case "BAStandard":
						UpdateAvailableParameters();
						break;

					case "BAFunction":
						SuppFunc function = (SuppFunc)dummyParam.Value;
						if (!IsTraffic)
						{
							switch (function)
							{
								case SuppFunc.B2:
								case SuppFunc.L1andL2:
								case SuppFunc.L2:
								case SuppFunc.L1:
									// ChangeAverageParameter reads oldFunction, so it must run
									// before oldFunction is updated below.
									ChangeAverageParameter(function);
									break;
							}
						}
						oldFunction = function;
						if (SuppFunc.B2 == function)
							return;
						UpdateAvailableParameters();
						
						// Retrigger the possible update on the LevelMeasurementMode
						UpdateValue(12);
						break;

					case "LevelSerialMeasurementIndexes":
						UpdateSerialMeasureIcons();
						break;

					case "LevelMeasurementMode":
						// Icons are refreshed from the mode only when the controller is connected
						// to preferences.
						if (connectedToPreferences)
						{
							UpdateSerialMeasureIcons();
						}
						break;
				}
			}
			catch
			{
				string dbgStr = "BASCtrl." + UV + colon + dummyParam.Name;
				DebugPrint.Trace(dbgStr, true);
				if (isDevelopmentBuild)
				{
					throw (new InvalidOperationException(dbgStr));
				}
			} // try catch
		} // UpdateValue

		protected override object AdjustDisplayRange()
		{
			object dummyParam = base.AdjustDisplayRange();
			// The base result is also sent through the form's dispatcher as an
			// "AdjustFrequencyDomain" command before being returned.
			form.Dispatcher.PutCommand("AdjustFrequencyDomain", dummyParam, false);
			return dummyParam;
		}			

		/// <summary>
		/// Only the first two graphs are regrouped; the count checks avoid indexing a missing
		/// graph.
		/// </summary>
		protected void UpdateAvailableParameters()
		{
			if (graphs.Count > 0)
			{
				((BAGraphController)graphs[0]).UpdateAvailableParameters();
			}
			if (graphs.Count > 1)
			{
				((BAGraphController)graphs[1]).UpdateAvailableParameters();
			}
		} // UpdateAvailableParameters
		
		/// <summary>
		/// Finds the graph showing "Leq" (graph 0 takes precedence) and retargets the other one,
		/// newLeqGraph, to the average parameter matching the new function. Example: graph 0 shows
		/// "Leq" and graph 1 shows "S2L1", per-source averaging is on, and the function moves from
		/// L1 to L2. SourceName gives "S2", which is stored in oldSourceName. The new name is
		/// "L2RoomAverage", applied only if the group contains it.
		/// </summary>
		private void ChangeAverageParameter(SuppFunc function)
		{
			// toLevel is only set here. Early returns before it is consumed leave it set for the
			// next call.
			if (SuppFunc.B2 == oldFunction || SuppFunc.T2 == oldFunction)
			{
				toLevel = true;
			}
			// Determine the new parameter
			IParameter graphParameter0;
			IParameter graphParameter1;
			if (graphs.Count > 0)
			{
				graphParameter0 = ((BAGraphController)graphs[0]).MainParameter;
			}
			else
				graphParameter0 = null;

			if (graphs.Count > 1)
			{
				graphParameter1 = ((BAGraphController)graphs[1]).MainParameter;
			}
			else
				graphParameter1 = null;

			string param0Name = (graphParameter0 != null) ? graphParameter0.Name : "";
			string param1Name = (graphParameter1 != null) ? graphParameter1.Name : "";
			int graph = (param0Name == "Leq")
						?
						0
						:
						(
						 (param1Name == "Leq")
						 ?
						 1
						 :
						 -1);

			// Neither graph shows "Leq", so nothing is changed.
			if (graph == -1)
				return;

			int newLeqGraph = (graph + 1) % 2;
			
			string previousParameter;
			previousParameter = (newLeqGraph == 1) ? param1Name : param0Name;
			
			if (previousParameter == "")
			{
				return;
			}
			
			string sourceName;
			string newAverageParameter;
			string funcString = function.ToString();
			if (SuppFunc.L1andL2 == function)
				funcString = model.SetupParameters["SelectedLevelParameter"].Value.ToString();
			string oldAverageName = oldFunction.ToString();
			if (AveragePerSourceNeeded)
			{
				if (toLevel)
				{
					toLevel = false;
					// Last time function was impact or Dtr
					// Now set to L#
					if (previousParameter == "B2RoomAverage")
					{
						// A B2 room average carries no source, so the remembered prefix is used.
						sourceName = oldSourceName;
					}
					else
					{
						// Tries an "L1" source name first, then an "L2" one. If neither parses,
						// the graph is left unchanged.
						if (
							!this.SourceName(previousParameter, "L1", out sourceName)
							&&
							!this.SourceName(previousParameter, "L2", out sourceName)
							)
							return;
					}
				}
				else
				{
					if (SuppFunc.L2.ToString() == oldAverageName)
					{
						// An old L2 name is only accepted as "L2RoomAverage". The source then
						// comes from the remembered prefix.
						if (previousParameter != oldAverageName + "RoomAverage")
							return;
						else
						{
							sourceName = oldSourceName;
						}
					}
					else
					{
						if (!this.SourceName(previousParameter, oldAverageName, out sourceName))
							return;
						if (sourceName != "")
						{
							oldSourceName = sourceName;
						}
					}
				}
				if (SuppFunc.L2 == function)
				{
					newAverageParameter = funcString + "RoomAverage";
				}
				else
				{
					newAverageParameter = sourceName + funcString;
				}
			}
			else
			{
				if (toLevel)
				{
					toLevel = false;
					// Without per-source averaging, coming from B2 or T2 is only accepted when the
					// shown name is "L1RoomAverage", "L2RoomAverage" or "L2B2RoomAverage".
					int index = previousParameter.IndexOf("RoomAverage");
					if (index >= 0)
					{
						string dummySplit;
						dummySplit = previousParameter.Remove(index, previousParameter.Length - index);
						if (("L1" != dummySplit)
							&&
							("L2" != dummySplit)
							&&
							("L2B2"!= dummySplit)
							)
							return;
					}
					else
						return;
				}
				else
				{
					if (SuppFunc.L2 == oldFunction)
					{
						// An old L2 function is shown as "L2B2RoomAverage", so the expected name
						// is rebuilt with that prefix.
						oldAverageName = "L2B2";
					}
					if (previousParameter != oldAverageName + "RoomAverage")
						return;
				}
				if (SuppFunc.L2 == function)
				{
					// Example: moving from L1 to L2 while showing "L1RoomAverage" yields
					// "L2B2RoomAverage".
					funcString = "L2B2";
				}
				newAverageParameter = funcString + "RoomAverage";
			}
			
			// Update the parameter in that graph

			if (((BAGraphController)graphs[newLeqGraph]).AvailableParameters.Exist(GetParameter(newAverageParameter)))
			{
				((BAGraphController)graphs[newLeqGraph]).MainParameterName = newAverageParameter;
			}
		} // ChangeAverageParameter

		/// <summary>
		/// Splits an S-name at the first occurrence of the function text. It succeeds only if that
		/// text appears after position 0 and the digits after the 'S' parse to 1 through 10. For
		/// example, "S3L1" with "L1" gives "S3" and true. "S1L1L2" with "L2" gives "S1L1", which
		/// fails to parse, so the result is false. srcName may stay non-empty when false is
		/// returned.
		/// </summary>
		private bool SourceName(string paramName,string oldAverageName, out string srcName)
		{
			srcName = "";
			// paramName must be non-empty; ChangeAverageParameter returns before calling this on
			// an empty name.
			if (paramName[0] == 'S')
			{
    			int indexOldNm = paramName.IndexOf(oldAverageName);
    			if (indexOldNm > 0)
    			{
					int srcNo = -1;
    				srcName = paramName.Remove(indexOldNm,paramName.Length - indexOldNm);
    				try
    				{
    					srcNo = int.Parse(srcName.Remove(0,1));
    				}
    				catch{}
    				if (srcNo > 0 && srcNo <= 10)
    				{
    					return true;
    				}
    			}
			}
			return false;
		}
		
		protected override void xAxis_Click(object sender, EventArgs e)
		{
			string item = null;
			object param = null;

			// An add or remove entry for the cursor band is offered only outside parallel mode and
			// when the cursor is on a spectral line. The label depends on whether that band's
			// entry holds the -32768 marker.
			if (MeasurementMode.Parallel != ((MeasurementMode)model.SetupParameters["LevelMeasurementMode"].Value))
			{
				int cursor = spectrum.Cursor;
				if (cursor < spectrum.NoSpectralLines)
				{
					short[] sma = (short[])model.SetupParameters["LevelSerialMeasurementIndexes"].Value;
					if (sma[cursor] == -32768)
					{
						item = model.Localization.GetString("GUI.SerialMeas.AddFreq");
					}
					else
					{
						item = model.Localization.GetString("GUI.SerialMeas.RemFreq");
					}

					param = "ToggleBandSerial";
				}
			}

			Point p = new Point(239, ((CppControl)(sender)).GlobalLocation.Y + ((CppControl)(sender)).Height);
			// Snaps the menu position down to a whole line. With a line height of 16, a bottom
			// edge at 50 becomes 48.
			p.Y = p.Y - (p.Y % CppControlStyle.LineHeight);
			xAxisClickAction(p, item, param);
		}

		protected void UpdateSerialMeasureIcons()
		{
			short[] indicies = (short[])model.SetupParameters["LevelSerialMeasurementIndexes"].Value;
			IParameter mode = model.SetupParameters["LevelMeasurementMode"];
			// In parallel mode or with function L2, the view gets an all-marker array of the same
			// length. The icons are hidden while the parameter's own array stays untouched.
			if ((MeasurementMode.Parallel == (MeasurementMode)mode.Value)
				||
				(SuppFunc.L2 == (SuppFunc)GetParameter("BAFunction").Value)
				)
			{
				short[] resetIndicies = new short[indicies.Length];
				for (int i = 0; i < indicies.Length; i++)
					resetIndicies[i] = (short)-32768;
				
				indicies = resetIndicies;
			}
			
			spectrum.SetSerialMeasureIcons(indicies, indicies.Length);

			spectrum.Redraw();
		}
    
		/// <summary>
		/// Toggles the cursor band's entry and posts the result through the dispatcher. Nothing
		/// happens if the array length differs from the number of spectral lines. The copy keeps
		/// the parameter's current array unmodified until the dispatcher applies the new one.
		/// </summary>
		protected override void UpdateSerialMeasurementIndexes()
		{
			IParameter p = model.SetupParameters["LevelSerialMeasurementIndexes"];
			short[] oldIndexes = (short[])p.Value;
			short[] newIndexes = new short[oldIndexes.Length];
			if (newIndexes.Length != spectrum.NoSpectralLines)
				return;

			oldIndexes.CopyTo(newIndexes, 0);
			int temp = spectrum.Cursor;
			// Example: with cursor 4 and FirstValue 10, a marker entry becomes 14; toggling again
			// sets it back to -32768.
			newIndexes[temp] = (newIndexes[temp] == -32768) ? ((short)(temp + spectrum.FirstValue)) : ((short)(-32768));
			form.Dispatcher.PutParameter(p, newIndexes, false, true);
		}  
		
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch ( name )
			{
				case "Cursor":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						spectrum.CursorFrequency = xmlReader.Value;
						IParameter selector = GetParameter("FrequencySelector");
						// The selector is only updated when its value domain accepts the frequency
						// with the view's separator turned into a dot.
						if (selector.ValueDomain.Validate(spectrum.CursorFrequency.Replace(spectrum.Separator, ".")))
						{
							selector.ValueString = spectrum.CursorFrequency.Replace(spectrum.Separator, ".");
						}
					}
					break;
				case "Graph":
					// graphNumber is post-incremented, so graphs are numbered 0, 1, … in the order
					// their elements appear.
					graphs.Add(new BAGraphController(model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber++));
					break;
				default:
					ParseElement(xmlReader, name);
					break;
			}
		}	
		
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Serializes this controller under the "Spectrum" element name, matching the name read
			// at construction.
			BKXmlSerialize(xmlTextWriter, "Spectrum", false);
		}
	}
}
