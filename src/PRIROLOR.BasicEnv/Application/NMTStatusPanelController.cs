/*
 * Drives the NMT status panel: it binds fifteen parameters to the panel's icons and labels, shows
 * a green or red smiley from the NMT status flags, and opens the data status and service pages
 * from their labels. The constructor fills the parameter names before connecting, then hooks
 * model, form and panel events. Dispose removes those hooks and restores the annotation image name
 * saved at construction. UpdateValue handles the NMT and device cases itself and passes every
 * other parameter to the base class.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;
using PRIROLOR.BasicEnv.Hardware; 

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for NMTStatusPanelController.
	/// </summary>
	public class NMTStatusPanelController : StatusPanelController 
	{
		/// <summary>
		/// Holds the annotation image name found at construction, because the constructor replaces
		/// it with EVENT and Dispose puts it back.
		/// </summary>
		string annotationImageName;

		public NMTStatusPanelController
			(IModel model, 
			CppStatusPanel parent, 
			DynamicForm form, 
			BKXmlTextReader xmlReader,
			string type) 
			: base(model, parent, form)
		{
			statusPanel = parent;

			// Fills the parameter name list before Connect is called further down.
			ActivateStatusPanel(type);

			statusPanel.Transducer1Icon.Click += new EventHandler(Transducer1Icon_Click);
			statusPanel.Transducer2Icon.Click += new EventHandler(Transducer2Icon_Click);

			parent.ElementClass = ElementClass.Status;

			Connect();

			model.StartingSoundRecordingIcon += new EventHandler(form_StartingSoundRecordingIcon);
			model.StoppingSoundRecordingIcon +=new EventHandler(form_StoppingSoundRecordingIcon);
			form.StoppedRecording += new EventHandler(form_StoppedRecording);
			model.SystemParameters["InstrumentConnected"].AfterChange += new ParameterEventHandler(InstrumentConnectedAfterChangeHandler);
			model.CultureChanged += new CultureEventHandler(model_CultureChanged);

			form.StatusMessageBegin += new EventHandler(form_StatusMessageBegin);
			form.StatusMessageEnd += new EventHandler(form_StatusMessageEnd);

			statusPanel.ProjectSmiley.Click += new EventHandler(ProjectSmiley_Click);
			statusPanel.ResultLabel.Click += new EventHandler(DataStatusLabel_Click);
			statusPanel.ServiceLabel.Click += new EventHandler(ServiceLabel_Click);

			model.Localization.Localize(this, "");

			statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.NMT.DataStatus");
			statusPanel.ServiceLabel.Text = model.Localization.GetString("GUI.NMT.Service.Service");
			statusPanel.PathText = "";
			// Starts green until an NMTStatus value with the Error flag arrives.
			statusPanel.ProjectSmiley.SetSmiley(StatusCategory.green, false);
			annotationImageName = statusPanel.AnnotationsImage.ImageName;
			// Stays hidden until the EventIcon parameter turns it on.
			statusPanel.AnnotationsImage.Visible = false;
			statusPanel.AnnotationsImage.ImageName = "EVENT";
		}

		// Called initially and when channel changes
		internal override void ActivateStatusPanel(string type)
		{
			this.type = type;
			statusPanel.Type = type;

			// The arrays are replaced on each call, so a channel change leaves no slots from the
			// previous type.
			int parameterCount = 15;
			parameterNames = new string[parameterCount];
			parameters = new IParameter[parameterCount];

			parameterNames[0] = "MeasState";
			parameterNames[1] = "ElapsedTime";
			parameterNames[2] = "FeedBack";
			// Slots 3 and 4 get a suffix from Model.ChannelName, giving one transducer icon
			// parameter for each channel.
			parameterNames[3] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
			parameterNames[4] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
			parameterNames[5] = "CalibrationState";
			parameterNames[6] = "IsCalibrated";
			parameterNames[7] = "Input";
			parameterNames[8] = "TransducerId";
			parameterNames[9] = "Device";
			parameterNames[10] = "EventIcon";
			parameterNames[11] = "NMTStatus";
			parameterNames[12] = "PersistentOverload";
			parameterNames[13] = "MomentaryOverload";
			parameterNames[14] = "BKSerialNumber";

			applicationController.ReConnect(0);
		}

		public override void UpdateValue(int index) // Happens when parameters change
		{
			IParameter parameter = parameters[index];
			string parameterName = parameter.Name;

			switch (parameterName)
			{
#region NMT
				case "BKSerialNumber":
					// Taken here and ignored, so the base class never sees this parameter.
					break;

				case "NMTStatus":
					StatusCategory smiley = StatusCategory.green;
					if (!parameter.Undefined)
					{
						// Stored for ProjectSmiley_Click, which builds its popup text from it.
						projStatus = (uint)parameter.ValueInt32; 
						
						// Error is tested as a bit mask, so a value that holds the Error bits plus
						// other flags still turns the smiley red. An undefined value shows green
						// and leaves projStatus unchanged.
						if ((projStatus & (uint)MeasurementFlags.Error) == (uint)MeasurementFlags.Error)
						{
							smiley = StatusCategory.red;
						}
					}
					statusPanel.ProjectSmiley.SetSmiley(smiley, false);
					break;

				case "NMTPath":
					string diskPath = "";
					// An undefined path clears the path text that is shown.
					if (!parameter.Undefined)
					{
						diskPath = parameter.ValueString;
					}
					statusPanel.PathText = diskPath;
					break;
#endregion
#region PULSE
				case "Device":
					// Shows the model's current device name, not the parameter's own value.
					string name = model.CurrentDevice.Name;
					statusPanel.PathText = name;
					break;

				case "EventIcon":
					statusPanel.AnnotationsImage.Visible = parameter.ValueBoolean;
					break;
#endregion
				default:
					base.UpdateValue(index);
					break;
			}
		}

		/// <summary>
		/// The empty override means this class does no project path update; the path text comes
		/// from the Device and NMTPath cases.
		/// </summary>
		protected override void UpdateProjectPath()
		{
		}

		protected override void UpdateResultLabel()
		{
			// Sets both localized captions again, the same texts the constructor sets.
			statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.NMT.DataStatus");
			statusPanel.ServiceLabel.Text = model.Localization.GetString("GUI.NMT.Service.Service");
		}

		void DataStatusLabel_Click(object sender, EventArgs e)
		{
			(sender as CppControl).IsActive = true;

			PageEnterArgs pageArgs = new PageEnterArgs();
			// ExitPreviousPage is true here, so the current page is exited when the data status
			// page opens; the service label below does the same.
			pageArgs.ExitPreviousPage = true;
			applicationController.NMTDataStatusPageController.OnEnter(pageArgs);
		}

		void ServiceLabel_Click(object sender, EventArgs e)
		{
			(sender as CppControl).IsActive = true;

			PageEnterArgs pageArgs = new PageEnterArgs();
			pageArgs.ExitPreviousPage = true;
			applicationController.NMTServicePageController.OnEnter(pageArgs);
		}

		protected override void ProjectSmiley_Click(object sender, EventArgs e)
		{
			// Add modal (or at least model) status panel to the dynamic form.
			form.AddModalControl(form.MeasStatusPanel);
			form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
			form.measStatusActiveElementManager.Start();

			form.MeasStatusPanel.SetText((sender as CppButton).GlobalLocation,
				MeasStatusText(projStatus).ToArray(), false);
		}

		private void SplitString(ArrayList list, string str)
		{
			// Adds each piece split at a newline as its own entry; for example "A\nB\n" adds "A",
			// "B" and an empty string.
			string[] array = str.Split(new char[] {'\n'});

			foreach (string line in array)
			{
				list.Add(line);
			}
		}

		private ArrayList MeasStatusText(uint status)
		{
			// The capacity of 20 is only a starting size; the list grows with the number of split
			// lines.
			ArrayList list = new ArrayList(20);

			// This switch needs an exact match, unlike the mask test in UpdateValue. Only a status
			// equal to Error alone gives text; OK, Warning or any combined value gives an empty
			// list.
			switch (status)
			{
				case (uint)MeasurementFlags.Error:
					SplitString(list, model.Localization.GetString("GUI.StreamerNotRunning"));
					break;
				case (uint)MeasurementFlags.OK:
					break;
				case (uint)MeasurementFlags.Warning:
					break;
			}

			return list;
		}

		protected override void Dispose(bool disposing)
		{
			// Undoes the constructor's subscriptions and its localization registration, hides the
			// smiley and restores the saved annotation image name. base.Dispose in finally runs
			// even if this cleanup throws.
			if( !disposed )
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							model.Localization.RemoveAutoLocalization(this, "");

							// Free other state (managed objects).
							statusPanel.Transducer1Icon.Click -= new EventHandler(Transducer1Icon_Click);
							statusPanel.Transducer2Icon.Click -= new EventHandler(Transducer2Icon_Click);

							// Remove Eventhandlers.
							model.StartingSoundRecordingIcon -= new EventHandler(form_StartingSoundRecordingIcon);
							model.StoppingSoundRecordingIcon -= new EventHandler(form_StoppingSoundRecordingIcon);
							form.StoppedRecording -= new EventHandler(form_StoppedRecording);
							model.SystemParameters["InstrumentConnected"].AfterChange -= new ParameterEventHandler(InstrumentConnectedAfterChangeHandler);
							model.CultureChanged -= new CultureEventHandler(model_CultureChanged);
							form.StatusMessageBegin -= new EventHandler(form_StatusMessageBegin);
							form.StatusMessageEnd -= new EventHandler(form_StatusMessageEnd);

							statusPanel.ProjectSmiley.Visible = false;
							statusPanel.ProjectSmiley.Click -= new EventHandler(ProjectSmiley_Click);

							statusPanel.ResultLabel.Click -= new EventHandler(DataStatusLabel_Click);
							statusPanel.ServiceLabel.Click -= new EventHandler(ServiceLabel_Click);

							model.CultureChanged -= new CultureEventHandler(model_CultureChanged);

							statusPanel.AnnotationsImage.ImageName = annotationImageName;
						}
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}
	}
}
