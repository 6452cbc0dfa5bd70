/*
 * Runs a status panel: it attaches click handlers to the panel's smileys, view selector and
 * relation buttons, and turns named parameter updates into visibility, text and smiley changes.
 * ActivateStatusPanel clears both smiley states, rebuilds the parameter name table indexed by
 * idxRTParameters, and only then connects the handlers and calls applicationController.ReConnect.
 * UpdateValue chooses its work by parameter name, and some cases call it again by name to refresh
 * dependent values. Status parameters are reduced through TotalStatus and EvaluateRTStatus into
 * relStatus or projStatus, and ConnectEH uses projStatus again to redraw the project smiley.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{	
	public class RTStatusPanelController : StatusPanelController, ILocalizable
	{
        public RTStatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form, BKXmlTextReader xmlReader, string type) : base(model, parent, form, type) {}

		#region Dispose
		/// <summary>
		/// Handlers are detached only on an explicit dispose and only once, because the disposed
		/// flag guards the block; the finally makes base.Dispose run even if DisconnectEH throws.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if (!disposed) 
			{
                try
                {
                    if (disposing)
                    {
                        DisconnectEH(); 
                    }
                }
                finally
                {
				    base.Dispose (disposing);
                }
			}
		}
		#endregion

		#region Disconnect/Connect
		/// <summary>
		/// Holds lockEH so that connecting and disconnecting cannot interleave; it also redraws the
		/// project smiley from the stored projStatus rather than leaving whatever face was last
		/// shown.
		/// </summary>
		public override void ConnectEH() 
		{
			lock (lockEH)
			{
				statusPanel.ProjectSmiley.Click += new System.EventHandler(this.ProjectSmiley_Click);
				statusPanel.ProjectSmiley.SetSmiley(EvaluateRTStatus(projStatus), false);
				statusPanel.ViewSelector.Click += new EventHandler(this.ViewSelector_Click);
				statusPanel.NextRelationButton.Click += new System.EventHandler(this.NextRelationButton_Click);
				statusPanel.RelationSelector.Click += new System.EventHandler(this.RelationSelector_Click);
				statusPanel.RelationSmiley.Click += new System.EventHandler(this.RelationSmiley_Click);
				statusPanel.PreviousRelationButton.Click += new System.EventHandler(this.PreviousRelationButton_Click);
			}
		}

		/// <summary>
		/// Removing a newly created delegate still unsubscribes, because delegates compare equal by
		/// target and method; besides detaching, this hides the project smiley.
		/// </summary>
		public override void DisconnectEH() 
		{
			lock (lockEH)
			{
				statusPanel.ProjectSmiley.Click -= new System.EventHandler(this.ProjectSmiley_Click);
                statusPanel.ProjectSmiley.Visible = false;
                statusPanel.ViewSelector.Click -= new System.EventHandler(this.ViewSelector_Click);
                statusPanel.NextRelationButton.Click -= new System.EventHandler(this.NextRelationButton_Click);
				statusPanel.RelationSelector.Click -= new System.EventHandler(this.RelationSelector_Click);
				statusPanel.RelationSmiley.Click -= new System.EventHandler(this.RelationSmiley_Click);
				statusPanel.PreviousRelationButton.Click -= new System.EventHandler(this.PreviousRelationButton_Click);
			}
		}
		#endregion

		#region Eventhandlers Layout
		protected void ViewSelector_Click(object sender, System.EventArgs e)
		{
			CppControl s = (CppControl) sender;
			s.IsActive = true;
            // Opens the ViewMode choice at the selector's right edge on the same top line; for
            // example, GlobalLocation (40,200) with Width 60 gives (100,200).
            Point p = new Point(statusPanel.ViewSelector.GlobalLocation.X + statusPanel.ViewSelector.Width, statusPanel.ViewSelector.GlobalLocation.Y);
			HandleEnumSetup(p, parameters[(int) idxRTParameters.ViewMode], true);
		}
		#endregion

		#region Update
		/// <summary>
		/// The switch selects a case by the parameter's name, not by index; names not listed here
		/// fall through to base.UpdateValue.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];
			string name = parameter.Name;

			switch (name) 
			{
				case "MapBased":
				{
					bool gridVisible = GetParameter("ShowViewModeSelector").ValueBoolean;
                    // The view selector is shown only when the panel is map based and
                    // ShowViewModeSelector is true; the RelationSelector text is refreshed
                    // afterwards.
                    statusPanel.ViewSelector.Visible = this.IsMapBased ? gridVisible : false;
					UpdateValue ("RelationSelector");
					break;
				}

				case "ProgressIndicator":
				{
					if (!parameter.ValueBoolean)
                    {
						form.ProgressIndicator.Visible = false;
                    }
					else
					{
						form.ProgressIndicator.Visible = true;
						form.ProgressIndicator.BringToFront();
					}
					
					return;
				}

				case "RelationSelector":
				{
					UpdateRelationText(parameter.Name);
					break;
				}

				case "SelectedRTParameter":
				{
					// The first three characters of SelectedRTParameter choose the family, so
					// "T30..." refreshes "T30Status" and "T30RoomAverageStatus"; a value shorter
					// than three characters makes Substring throw.
					UpdateValue(GetParameter("SelectedRTParameter").ValueString.Substring(0,3) + "Status");
                    UpdateValue(GetParameter("SelectedRTParameter").ValueString.Substring(0,3) + "RoomAverageStatus");
					break;
				}
				case "ShowViewModeSelector":
				{
					bool gridVisible = parameter.ValueBoolean;
					statusPanel.ViewSelector.Visible = this.IsMapBased ? gridVisible : false;
					break;
				}
				case "T20Status":
                case "T30Status":
                case "EDTStatus":
				{
					string parameterString = GetParameter("SelectedRTParameter").ValueString;

					// Builds the per-channel name from the family prefix, "Status" and the channel
					// name, so only the update whose parameter is the selected channel's status
					// parameter changes the relation smiley; other channels' updates are ignored.
					parameterString = parameterString.Substring(0,3) + "Status" + Model.ChannelName(parameterString);

					IParameter rtStatusChannel = GetParameter(parameterString);

					if (rtStatusChannel == parameter)
                    {
                        // A face is shown only for a defined value while Function is "T2";
                        // otherwise relStatus falls back to 0 and the smiley shows none.
                        if (!rtStatusChannel.Undefined && this.Function == "T2")
                        {
                            relStatus = TotalStatus(rtStatusChannel);

                            CppExternal.StatusCategory status = EvaluateRTStatus(relStatus);

                            statusPanel.RelationSmiley.SetSmiley(status, false);

                        }
                        else
                        {
                            this.relStatus = 0;
                            statusPanel.RelationSmiley.SetSmiley(StatusCategory.none, false);
                        }
					}

					break;
				}

				case "T20RoomAverageStatus":
				case "T30RoomAverageStatus":
                case "EDTRoomAverageStatus":
				{
                    // The room average name has no channel suffix, but the same rule applies: only
                    // the selected family's parameter, and only under Function "T2", touches the
                    // project smiley.
                    string parameterString = GetParameter("SelectedRTParameter").ValueString.Substring(0, 3) + "RoomAverageStatus";

					IParameter rtStatusChannel = GetParameter(parameterString);

                    if ((rtStatusChannel == parameter)&&(this.Function == "T2"))
					{
                        // An undefined value resets projStatus to 0, so a later ConnectEH also
                        // draws none, and the method returns early.
                        if (rtStatusChannel.Undefined)
                        {
                            this.projStatus = 0;
                            statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
                            return;
                        }

                        projStatus = TotalStatus(rtStatusChannel);

                        CppExternal.StatusCategory status = EvaluateRTStatus(projStatus);

                        statusPanel.ProjectSmiley.SetSmiley(status, false);
					}
                
					break;
				}
				case "ViewMode":
				{
					statusPanel.ViewSelector.Text = parameter.Text();
					break;
				}
                // Listed as an empty case so that FrequencySelector updates never reach
                // base.UpdateValue.
                case "FrequencySelector":
                {
                    break;
                }
				default:
				{
					base.UpdateValue(index);
					break;
				}
			} // end case			
		}
		#endregion

		#region ActivateStatusPanel 
		internal override void ActivateStatusPanel (string type)
		{
			// Handlers are removed first so the ConnectEH at the end does not subscribe them a
			// second time when the panel is activated again.
			DisconnectEH();
			this.relStatus = 0;
			statusPanel.RelationSmiley.SetSmiley(StatusCategory.none, false);
            
            this.projStatus = 0;
            statusPanel.ProjectSmiley.SetSmiley(StatusCategory.none, false);
            
			// Removing before adding leaves exactly one GeneratorButton subscription however many
			// times the panel is activated.
			statusPanel.GeneratorButton.Click -= new System.EventHandler(GeneratorButton_Click);
            statusPanel.SmileyToneStatusIndication.Visible = false;
            statusPanel.GeneratorButton.Click += new System.EventHandler(GeneratorButton_Click);
			statusPanel.MakeGeneratorVisible = false;

			UpdateLineTwo();

			this.type = type;
			statusPanel.Type = type;

			// Both arrays are sized by idxRTParameters.EndOfList; any slot not named below stays
			// null.
			int nParameters = (int) idxRTParameters.EndOfList;

			this.parameterNames = new string[nParameters];
			this.parameters = new IParameter[nParameters];


			parameterNames[(int) idxRTParameters.MomentaryOverload] = "MomentaryOverload";
			parameterNames[(int) idxRTParameters.PersistentOverload] = "PersistentOverload";
			parameterNames[(int) idxRTParameters.MeasState] = "MeasState";
			parameterNames[(int) idxRTParameters.ElapsedTime] = "ElapsedTime";
			parameterNames[(int) idxRTParameters.ProjectDirty] = "ProjectDirty";
			parameterNames[(int) idxRTParameters.ProjectName] = "ProjectName";
			parameterNames[(int) idxRTParameters.Job] = "Job";
			parameterNames[(int) idxRTParameters.FeedBack] = "FeedBack";
			// Channel-specific entries append Model.ChannelName, so each channel gets its own
			// parameter name.
			parameterNames[(int) idxRTParameters.TransducerIcon0] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
			parameterNames[(int) idxRTParameters.TransducerIcon1] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
			parameterNames[(int) idxRTParameters.CalibrationState] = "CalibrationState";
			parameterNames[(int) idxRTParameters.IsCalibrated] = "IsCalibrated";
			parameterNames[(int) idxRTParameters.Device] = "Device";
			parameterNames[(int) idxRTParameters.Input] = "Input";
			parameterNames[(int) idxRTParameters.TransducerId] = "TransducerId";
			parameterNames[(int) idxRTParameters.RelationSelector] = "RelationSelector";
			parameterNames[(int) idxRTParameters.FrequencySelector] = "FrequencySelector";
			parameterNames[(int) idxRTParameters.AuxOutput] = "AuxOutput";
			parameterNames[(int) idxRTParameters.MapBased] = "MapBased";
			parameterNames[(int) idxRTParameters.ViewMode] = "ViewMode";
			parameterNames[(int) idxRTParameters.ShowViewModeSelector] = "ShowViewModeSelector";
			parameterNames[(int) idxRTParameters.SelectedRTParameter] = "SelectedRTParameter";			
			parameterNames[(int) idxRTParameters.T20Status] = "T20Status";
			parameterNames[(int) idxRTParameters.T30Status] = "T30Status";
			parameterNames[(int) idxRTParameters.EDTStatus] = "EDTStatus";
			parameterNames[(int) idxRTParameters.T20RoomAverageStatus] = "T20RoomAverageStatus";
			parameterNames[(int) idxRTParameters.T30RoomAverageStatus] = "T30RoomAverageStatus";
            parameterNames[(int)idxRTParameters.EDTRoomAverageStatus] = "EDTRoomAverageStatus";
			parameterNames[(int) idxRTParameters.Input2] = "Input" + Model.ChannelName(TChannels.Ch2);
			parameterNames[(int) idxRTParameters.TransducerId2] = "TransducerId" + Model.ChannelName(TChannels.Ch2);
			parameterNames[(int) idxRTParameters.ChannelUsed] = "ChannelUsed";
			parameterNames[(int) idxRTParameters.NoiseGenerator] = "NoiseGenerator";
			parameterNames[(int) idxRTParameters.IsCalibrated2] = "IsCalibrated" + Model.ChannelName(TChannels.Ch2);
			parameterNames[(int) idxRTParameters.ProgressIndicator] = "ProgressIndicator";
			// Handlers are connected only after the name table exists, because ConnectEH and the
			// click handlers read parameters by these indices.
			ConnectEH();
			applicationController.ReConnect(0);
			
		} // end ActivateStatusPanel
		#endregion
	}
}
