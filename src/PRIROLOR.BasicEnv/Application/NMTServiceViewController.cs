/*
 * Builds a service page with one button-styled label and a multi-line message area, and runs a
 * pause and resume cycle of the disk streamer through the two bound parameters ServiceState and
 * ServiceMessage. A click reads ServiceState and either sends a dispatcher command or, after
 * success, resets both parameters and returns to the previous page. UpdateValue changes the
 * button's caption or hides it as the state changes. Child controllers created from ValuePanel XML
 * elements are connected, disconnected and disposed together with this view.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for NMTServiceViewController.
	/// </summary>
	public class NMTServiceViewController : ViewController 
	{
		/// <summary>
		/// Serves as the page's only command button; its caption and visibility follow
		/// ServiceState, so the same control means pause, cancel or confirm.
		/// </summary>
		CppLabel FreezeStreamerButton;
		/// <summary>
		/// Shows the ServiceMessage text as it is and cannot become active, since ActivePossible is
		/// false.
		/// </summary>
		CppMultiLineLabel InfoLabel;

		public NMTServiceViewController(IModel model, DynamicForm parent, ArrayList parameterGroups) : base(model, parent)
		{
			// Kept for ParseElement, which hands these groups to every ValuePanelController it
			// creates.
			this.parameterGroups = parameterGroups;

			theViewPanel.HeightWidth(280, parent.Width);
			theViewPanel.Location = new Point(0, 0);
			theViewPanel.Row = 0;
			theViewPanel.Column = 0;

			FreezeStreamerButton = new CppLabel(theViewPanel);
			theViewPanel.CppControls.Add(FreezeStreamerButton);
			// Starts with the pause caption, the same text UpdateValue restores for the Init
			// state.
			FreezeStreamerButton.Text = model.Localization.GetString("GUI.NMT.Service.PauseDisk");			
			FreezeStreamerButton.Row = 1;
			FreezeStreamerButton.Column = 0;
			FreezeStreamerButton.HeightWidth(20, 140);
			FreezeStreamerButton.Location = new Point(50, 40);
			FreezeStreamerButton.Border = PRIROLOR.BasicEnv.Presentation.BorderStyle.BorderAll;
			FreezeStreamerButton.ElementClass = ElementClass.Button;
			FreezeStreamerButton.ActivePossible = true;
			FreezeStreamerButton.TextAlign = CppTextAlign.MiddleCenter;
			FreezeStreamerButton.Click += new EventHandler(FreezeStreamerButton_Click);

			InfoLabel = new CppMultiLineLabel(theViewPanel);
			theViewPanel.CppControls.Add(InfoLabel);
			InfoLabel.HeightWidth(200, 240);
			InfoLabel.Location = new Point(0, 80);
			InfoLabel.ElementClass = ElementClass.Form;
			InfoLabel.ActivePossible = false;
			InfoLabel.TextAlign = CppTextAlign.MiddleLeft;

			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270: LocalHelp = "Help2270.NMT.Service"; break;
				case InstrumentTypes.Type2250: LocalHelp = "Help.NMT.Service"; break;
				case InstrumentTypes.Type2250Light: LocalHelp = "HelpLight.NMT.Service"; break;
			}

			// The active element manager must exist before the title label can be forced active.
			InitActiveElementManager();
			activeElementManager.ForceActive(form.TitlePanel.TitleLabel);

			// Slot order matters: index 0 is ServiceState and index 1 is ServiceMessage, and both
			// the click handler and UpdateValue read the state from parameters[0].
			int parameterCount = 2;
			parameterNames = new string[parameterCount];
			parameters = new IParameter[parameterCount];

			parameterNames[0] = "ServiceState";
			parameterNames[1] = "ServiceMessage";

			Controller.viewName = "";
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// Sets the field and the panel directly, so the panel shows or hides together with
				// the view.
				visible = value;
				theViewPanel.Visible = value;
			}
		}

		public override void Connect()
		{
			// The base connects first and then each child value panel; Disconnect runs in the
			// reverse order, so the children let go before the base does.
			base.Connect();

			int count = controllers.Count;
			for (int i = 0; i < count; i++) (controllers[i] as Controller).Connect();
		}

		public override void Disconnect()
		{
			int count = controllers.Count;
			for (int i = 0; i < count; i++) (controllers[i] as Controller).Disconnect();
			
			base.Disconnect();
		}

		public override void ReConnect()
		{
			// ReConnect and DeConnect touch only the child controllers, not the base; OnEnter and
			// OnExit call them when the page is entered or left.
			int count = controllers.Count;
			for (int i = 0; i < count; i++) (controllers[i] as Controller).ReConnect();
		}

		public override void DeConnect()
		{
			int count = controllers.Count;
			for (int i = 0; i < count; i++) (controllers[i] as Controller).DeConnect();
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooks the click handler and disposes each child controller; base.Dispose sits in
			// finally, so it still runs if this cleanup throws.
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							// Free other state (managed objects).
							FreezeStreamerButton.Click -= new EventHandler(FreezeStreamerButton_Click);

							cppControls.Clear();

							int count = controllers.Count;
							for (int i = 0; i < count; i++) (controllers[i] as Controller).Dispose();
						}
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			ReConnect();
		}

		public override void OnExit()
		{
			base.OnExit();

			DeConnect();
		}

		void FreezeStreamerButton_Click(object sender, EventArgs e)
		{
			(sender as CppControl).IsActive = true;

			// Init sends the pause command, and Pausing (captioned Cancel) sends the resume
			// command. Success resets the state to Init with the ready message, then returns to
			// the previous page. DiskRemoved and Paused hide the button, so they send nothing.
			NMTServiceStates state = (NMTServiceStates)parameters[0].Value;

			switch (state)
			{
				case NMTServiceStates.Init:
					form.Dispatcher.PutCommand("NMTPauseStreamer");
					break;
				case NMTServiceStates.Pausing:
					form.Dispatcher.PutCommand("NMTResumeStreamer");
					break;
				case NMTServiceStates.Success:
					model.OutputParameters["ServiceState"].Value = NMTServiceStates.Init;
					model.OutputParameters["ServiceMessage"].Value = 
						model.Localization.GetString("GUI.NMT.Service.Ready");
					PageEnterArgs backPageArgs = new PageEnterArgs();
					backPageArgs.ExitPreviousPage = false;
					backPageArgs.BackPage = true;
					PageController.PreviousPageController.OnEnter(backPageArgs);
					break;
			}
		}

		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];

			// Empty slots and undefined values are ignored, and the controls keep their current
			// state.
			if (parameter == null || parameter.Undefined) return;

			switch (parameter.Name)
			{
				case "ServiceState":

					NMTServiceStates state = (NMTServiceStates)parameters[0].Value;

					// For example, a change to Pausing swaps in the cancel caption and keeps the
					// button enabled, so the next click resumes the streamer.
					switch (state)
					{
						case NMTServiceStates.Init:
							FreezeStreamerButton.Text = model.Localization.GetString("GUI.NMT.Service.PauseDisk");
							FreezeStreamerButton.Visible = true;
							FreezeStreamerButton.Enabled = true;
							break;
						case NMTServiceStates.DiskRemoved:
							FreezeStreamerButton.Visible = false;
							FreezeStreamerButton.Enabled = false;
							break;
						case NMTServiceStates.Pausing:
							FreezeStreamerButton.Text = model.Localization.GetString("GUI.NMT.Service.Cancel");
							FreezeStreamerButton.Visible = true;
							FreezeStreamerButton.Enabled = true;
							break;
						case NMTServiceStates.Paused:
							FreezeStreamerButton.Visible = false;
							FreezeStreamerButton.Enabled = false;
							break;
						case NMTServiceStates.Success:
							FreezeStreamerButton.Text = model.Localization.GetString("GUI.NMT.Service.Confirm");
							FreezeStreamerButton.Visible = true;
							FreezeStreamerButton.Enabled = true;
							break;
					}
					break;

				case "ServiceMessage":
					InfoLabel.Text = parameter.ValueString;
					break;
			}
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			// Handles one XML element: name tags are stored, each ValuePanel becomes a child
			// controller on this panel, and DiscardTag skips any other tag.
			string localName = xmlReader.Name;

			switch (localName)
			{
				case "LocalName":
					LocalName = ParseNode(xmlReader);
					break;
				case "Name":
					Name = ParseNode(xmlReader);
					break;
				case "ValuePanel":
					controllers.Add(new ValuePanelController(model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader, true));
					break;
				default:
					DiscardTag(xmlReader, localName);
					break;
			}
		}

		/// <summary>
		/// Writes nothing, so this view adds no XML when saving.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}

		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			return base.Localize(lm, assembly, contextName, componentName);
		}
	}
}
