/*
 * Drives the status panel for dual-channel building acoustics by reacting to named parameter
 * updates. UpdateValue dispatches on the parameter name to set the function, relation, standard
 * and task text. It also sets the relation and project smileys from status values, ORing in the
 * second room or channel when BAFunction is L1andL2. ActivateStatusPanel clears both statuses,
 * rebuilds the 39-entry parameter name table, then reconnects handlers and asks the application
 * controller to reconnect. The label click handlers depend on fixed table indices, so
 * ActivateStatusPanel must run before them. ConnectEH and DisconnectEH attach and detach the same
 * click handlers under lockEH.
 */
using System;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// DualBAStatusPanelController is a class derived from StatusPanelController controlling the content of a 
	/// CppStatusPanel for dual channel building acoustics.
	/// </summary>
	public class DualBAStatusPanelController : StatusPanelController, ILocalizable
	{
		/// <summary>
		/// The DualBAStatusPanelController
		/// </summary>
		public DualBAStatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form, BKXmlTextReader xmlReader, string type)
			: base( model, parent, form, type)
		{
			// The result label is localized before Connect so the panel shows its caption as soon
			// as the controller is wired to the model.
			statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.BuildingAcoustics.Result");
			Connect();
		}

		/// <summary>
		/// Detaches the click handlers only on explicit disposal; base.Dispose sits in finally so
		/// base cleanup still runs if detaching throws, and nothing runs once disposed is set.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( !disposed )
			{
				try
				{
					if(disposing)
					{
						DisconnectEH();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void UpdateValue(int index)
		{
			// The index selects the entry from the table built in ActivateStatusPanel, and the
			// parameter's name, not its index, chooses the branch below.
			IParameter par = parameters[index];
			string name = par.Name;

			switch(name)
			{
				case "BAFunction":
					string currFunction = par.Text();
					statusPanel.FunctionText = currFunction;

					// Re-evaluates the relation selector belonging to the new function so the
					// relation text follows a function change.
					UpdateValue(GetRelationSelectorParameter().Name);

					// Each function pulls the room average statuses it depends on; D2 refreshes
					// both L1 and L2, T2 refreshes both T20 and T30 averages, and other values
					// leave the project face unchanged.
					switch((BACalculation.SuppFunc)par.Value)
					{
					case BACalculation.SuppFunc.L1:
					case BACalculation.SuppFunc.L2:
					case BACalculation.SuppFunc.B2: 
						UpdateValue(currFunction + "RoomAverageStatus");
						break;
					case BACalculation.SuppFunc.T2:
						UpdateValue("T20RoomAverageStatus");
						UpdateValue("T30RoomAverageStatus");
						break;
					case BACalculation.SuppFunc.L1andL2:
						UpdateValue("L1RoomAverageStatus");
						UpdateValue("L2RoomAverageStatus");
						break;
					default:
						break;
					}					
					break;

				case "B2RoomAverageStatus":
					// Only the status of the currently shown function drives the project smiley;
					// an undefined status resets projStatus to 0 and blanks the smiley rather than
					// evaluating stale bits.
					if(par != null && Function == "B2")
					{
						if(par.Undefined)
						{
							projStatus = 0;
							statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
						}
						else
						{
							projStatus = TotalStatus(par);
							StatusCategory ret = this.EvaluateRTStatus(projStatus);
							statusPanel.ProjectSmiley.SetSmiley(ret, false);
						}
					}
					break;
				case "L1RoomAverageStatus":
					if(par != null && Function == "L1")
					{						
						if(par.Undefined)
						{
							projStatus = 0;
							statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
						}
						else
						{
							projStatus = TotalStatus(par);

							// In L1andL2 mode both room averages count, so bits set in either room
							// reach the smiley; for example L1 status 0x1 and L2 status 0x4 give
							// projStatus 0x5.
							if(BACalculation.SuppFunc.L1andL2 == (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value)
							{
								projStatus |= TotalStatus(GetParameter("L2RoomAverageStatus"));
							}

							StatusCategory ret = this.EvaluateRTStatus(projStatus);
							statusPanel.ProjectSmiley.SetSmiley(ret, false);
						}
					}
					break;
				case "L2RoomAverageStatus":
					if(par != null && Function == "L2")
					{						
						if(par.Undefined)
						{
							projStatus = 0;
							statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
						}
						else
						{
							projStatus = TotalStatus(par);

							// Mirrors the L1 branch so an update from either room yields the same
							// combined project status.
							if(BACalculation.SuppFunc.L1andL2 == (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value)
							{
								projStatus |= TotalStatus(GetParameter("L1RoomAverageStatus"));
							}

							StatusCategory ret = this.EvaluateRTStatus(projStatus);
							statusPanel.ProjectSmiley.SetSmiley(ret, false);
						}
					}
					break;
				case "LeqStatus":
				case "LeqStatus-Ch2":
					// Both channel names land here, but only an update of the channel 1 LeqStatus
					// passes the identity check, so a Ch2-only change is picked up at the next Ch1
					// update.
					IParameter par1 = GetParameter("LeqStatus");

					if( (par1 == par) && Function != "T2" )
					{						
						if(par1.Undefined)
						{
							relStatus = 0;
							statusPanel.RelationSmiley.SetSmiley(StatusCategory.none, false);
						}
						else
						{
							relStatus = TotalStatus(par1);

							if(BACalculation.SuppFunc.L1andL2 == (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value)
							{
								// In L1andL2 mode the channel 2 Leq status is ORed into relStatus
								// the same way the room averages are combined.
								relStatus |= TotalStatus(GetParameter("LeqStatus-Ch2"));
							}

							StatusCategory ret = this.EvaluateRTStatus(relStatus);
							statusPanel.RelationSmiley.SetSmiley(ret, false);
						}
					}
					break;
				case "RelationSelectorL1":
				case "RelationSelectorL2":
				case "RelationSelectorB2":
				case "RelationSelectorT2":
					UpdateRelationText(par.Name);
					break;
				case "SelectedRTParameter":
					// Takes the first three characters of the selected reverberation parameter,
					// for example "T20" gives "T20Status" and "T20RoomAverageStatus"; the value
					// string must be at least three characters long or Substring throws.
					UpdateValue(GetParameter("SelectedRTParameter").ValueString.Substring(0,3) + "Status");
					UpdateValue(GetParameter("SelectedRTParameter").ValueString.Substring(0,3) + "RoomAverageStatus");
					break;
				case "T20Status":
				case "T30Status":
				case "T20Status-Ch2":
				case "T30Status-Ch2":
                    {
                        string temp = GetParameter("SelectedRTParameter").ValueString;
                        // Appends the channel suffix derived from the same value string, so only
                        // the status of the selected time and channel passes the identity check
                        // below.
                        temp = temp.Substring(0, 3) + "Status" + Model.ChannelName(temp);
                        IParameter par2 = GetParameter(temp);

                        if(par2 == par)
                        {						
                            // Outside the T2 function the relation smiley is cleared even for a
                            // defined status, since reverberation status has no meaning there.
                            if(par2.Undefined || Function != "T2")
                            {
                                relStatus = 0;
                                statusPanel.RelationSmiley.SetSmiley(StatusCategory.none, false);
                            }
                            else
                            {
                                relStatus = TotalStatus(par2);

                                StatusCategory ret = this.EvaluateRTStatus(relStatus);
                                statusPanel.RelationSmiley.SetSmiley(ret, false);
                            }
                        }
                        break;
                    }
				case "T20RoomAverageStatus":
				case "T30RoomAverageStatus":
					// Only the room average of the selected reverberation time, and only under T2,
					// updates the project smiley; the other average is ignored.
					string t2Ave = GetParameter("SelectedRTParameter").ValueString.Substring(0,3) + "RoomAverageStatus";
					IParameter par3 = GetParameter(t2Ave);

					if(par3 == par && Function == "T2")
					{	
					
						if(par3.Undefined)
						{
							projStatus = 0;
							statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
						}
						else
						{
							projStatus = TotalStatus(par3);

							StatusCategory ret = this.EvaluateRTStatus(projStatus);
							statusPanel.ProjectSmiley.SetSmiley(ret, false);
						}
					}
					break;
				case "BAStandard":
					// An undefined standard or task leaves the title text as it was instead of
					// clearing it.
					if(!par.Undefined)
                    {
						string currStandard = par.Text();
						form.TitlePanel.StandardText = currStandard;
					}
					break;
				case "BATask":
					if(!par.Undefined)
					{
						string currTask = par.Text();
						form.TitlePanel.TaskText = currTask;
					}
					break;
				default:
					base.UpdateValue(index);
					break;
			}
		}

		internal override void ActivateStatusPanel(string type)
		{	
			// Handlers are detached first so the table rebuild below cannot race with clicks that
			// index into parameters.
			DisconnectEH();

			relStatus	= 0;
			statusPanel.RelationSmiley.SetSmiley(StatusCategory.none, false);
			projStatus	= 0;
			statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);

			// Removing before adding keeps exactly one generator click handler even when the panel
			// is activated repeatedly.
			statusPanel.GeneratorButton.Click -= new System.EventHandler(GeneratorButton_Click);
			statusPanel.SmileyToneStatusIndication.Visible = false;

			statusPanel.GeneratorButton.Click += new System.EventHandler(GeneratorButton_Click);
			statusPanel.MakeGeneratorVisible = false;

			UpdateLineTwo();

			this.type = type;
			statusPanel.Type = type;
			// Index order matters: StandardLabel_Click and TaskLabel_Click reach indices 37 and 38
			// directly, so moving BAStandard or BATask breaks the drop-down lists.
			noOfParameters = 39;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames[0] = "MomentaryOverload";	
			parameterNames[1] = "L2RoomAverageStatus";
			parameterNames[2] = "MeasState";
			parameterNames[3] = "ElapsedTime";	
			parameterNames[4] = "ProjectDirty";	
			parameterNames[5] = "ProjectName";	
			parameterNames[6] = "Job";
			parameterNames[7] = "FeedBack";
			parameterNames[8] = "TransducerIcon" + Model.ChannelName(Hardware.TChannels.Ch1);
			parameterNames[9] = "TransducerIcon" + Model.ChannelName(Hardware.TChannels.Ch2);
			parameterNames[10] = "CalibrationState";
			parameterNames[11] = "IsCalibrated";
			parameterNames[12] = "Device";
			parameterNames[13] = "Input";
			parameterNames[14] = "TransducerId";
			parameterNames[15] = "AuxOutput";
			parameterNames[16] = "BAFunction";
			parameterNames[17] = "Input" + Model.ChannelName(Hardware.TChannels.Ch2);
			parameterNames[18] = "TransducerId" + Model.ChannelName(Hardware.TChannels.Ch2);
			parameterNames[19] = "ChannelUsed";
			parameterNames[20] = "NoiseGenerator";
			parameterNames[21] = "RelationSelectorL1";
			parameterNames[22] = "RelationSelectorL2";
			parameterNames[23] = "RelationSelectorB2";
			parameterNames[24] = "RelationSelectorT2";
			parameterNames[25] = "SelectedRTParameter";
			parameterNames[26] = "T20Status";
			parameterNames[27] = "T30Status";			
			parameterNames[28] = "T20RoomAverageStatus";
			parameterNames[29] = "T30RoomAverageStatus";
			parameterNames[30] = "IsCalibrated" + Model.ChannelName(Hardware.TChannels.Ch2);
			parameterNames[31] = "MomentaryOverloadDualCh";
			parameterNames[32] = "MomentaryUnderrangeDualCh";
			parameterNames[33] = "B2RoomAverageStatus";
			parameterNames[34] = "L1RoomAverageStatus";
			parameterNames[35] = "LeqStatus";
			parameterNames[36] = "LeqStatus-Ch2";
			parameterNames[37] = "BAStandard";
			parameterNames[38] = "BATask";					
			// Handlers are reattached only after the table exists, and ReConnect(2) then fills
			// parameters from these names.
			ConnectEH();
			applicationController.ReConnect(2);
		}

		public override void ConnectEH()
		{
			lock(lockEH)
			{
				statusPanel.NextRelationButton.Click += new System.EventHandler(this.NextRelationButton_Click);
				statusPanel.RelationSelector.Click += new System.EventHandler(this.RelationSelector_Click);
				statusPanel.RelationSmiley.Click += new System.EventHandler(this.RelationSmiley_Click);
				statusPanel.PreviousRelationButton.Click += new System.EventHandler(this.PreviousRelationButton_Click);
				statusPanel.ProjectSmiley.Click += new System.EventHandler(this.ProjectSmiley_Click);
				// Restores the project smiley from the stored projStatus, since DisconnectEH hides
				// it.
				statusPanel.ProjectSmiley.SetSmiley(this.EvaluateRTStatus(projStatus), false);
				statusPanel.FunctionLabel.Click += new System.EventHandler(this.FunctionLabel_Click);
				statusPanel.ResultLabel.Click += new System.EventHandler(this.ResultLabel_Click);
				form.TitlePanel.StandardLabel.Click += new System.EventHandler(this.StandardLabel_Click);
				form.TitlePanel.TaskLabel.Click += new System.EventHandler(this.TaskLabel_Click);
			}
		}

		public override void DisconnectEH()
		{
			lock(lockEH)
			{
				statusPanel.NextRelationButton.Click -= new System.EventHandler(this.NextRelationButton_Click);
				statusPanel.RelationSelector.Click -= new System.EventHandler(this.RelationSelector_Click);
				statusPanel.RelationSmiley.Click -= new System.EventHandler(this.RelationSmiley_Click);
				statusPanel.PreviousRelationButton.Click -= new System.EventHandler(this.PreviousRelationButton_Click);
				statusPanel.ProjectSmiley.Click -= new System.EventHandler(this.ProjectSmiley_Click);
				statusPanel.ProjectSmiley.Visible = false;
				statusPanel.FunctionLabel.Click -= new System.EventHandler(this.FunctionLabel_Click);
				statusPanel.ResultLabel.Click -= new System.EventHandler(this.ResultLabel_Click);
				form.TitlePanel.StandardLabel.Click -= new System.EventHandler(this.StandardLabel_Click);
				form.TitlePanel.TaskLabel.Click -= new System.EventHandler(this.TaskLabel_Click);
			}
		}

		private void StandardLabel_Click(object sender, EventArgs e)
		{
			// Index 37 is BAStandard in the table built by ActivateStatusPanel.
			Label_Click(sender, 37);
		}

		private void TaskLabel_Click(object sender, EventArgs e)
		{
			// Index 38 is BATask in the same table.
			Label_Click(sender, 38);
		}

		/// <summary>
		/// Builds a drop-down from the parameter's value domain, with names and values in list
		/// order. It preselects the entry whose value hash code equals that of the current value;
		/// with no match the first entry is preselected, and with several matches the last one is.
		/// currentParameter is set before the list opens. The submenu flags stay all false.
		/// </summary>
		private void Label_Click(object sender, int paramIndex)
		{
			((CppControl)sender).IsActive = true;			
			IParameter par = parameters[paramIndex];
			object currentValue = par.Value;
			IValueDomainListCollection list = par.ValueDomain.List;
			int noOfItems = list.Count;
			string[] names = new string[noOfItems];
			object[] values = new object[noOfItems];
			bool[] submenuIndication = new bool[noOfItems];
			int priorIndex = 0;

			for(int i=0;i<noOfItems;i++)
			{
				names[i] = list[i].Text;
				values[i] = list[i].Value;

				if(values[i].GetHashCode() == currentValue.GetHashCode())
				{
					priorIndex = i;
				}
			}

			currentParameter = par;

			CppDropDownList.DropDownContents data = new CppDropDownList.DropDownContents();
			data.SelectionNames = names;
			data.SelectionObjects = values;
			data.SubMenuIndication = submenuIndication;
			data.PriorIndex = priorIndex;

			CppControl theSender = (CppControl)sender;
			ShowDropDownList(data, theSender.GlobalLocation, theSender.Width, false);		
		}
    } // DualBAStatusPanelController
}
