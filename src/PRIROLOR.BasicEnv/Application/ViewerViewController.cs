/*
 * Builds and runs one of several viewer screens, chosen by the type string passed to the
 * constructor. The constructor sets the localization name and the help key for the current
 * instrument type. It then fills the controllers list with child controllers that all draw on the
 * shared view panel. Connect, Disconnect and Dispose pass through that list in order before or
 * after the base class does its part. OnEnter and OnExit work as a pair: they hook and unhook form
 * tone events for the stored FFT or CPB value panel, and subscribe and unsubscribe the
 * persistent-data change handler.
 */
#region Using directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

using PRIROLOR.Platform.Logging;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
	public class ViewerViewController : ViewController
	{
		#region Private members

		/// <summary>
		/// Selector string the constructor switches on; exposed through Type and handed to
		/// ModifyStatusPanelForView each time the view is entered.
		/// </summary>
		private string			  type;
		private ApplicationController applicationController;
		private PageController	  pageController;
		/// <summary>
		/// Set only for "FFTViewer" and null for every other type; OnEnter and OnExit test it
		/// before wiring the tone-cursor event.
		/// </summary>
		private ValuePanelController  fftViewerValuePanel;
		/// <summary>
		/// Set only for "CPBDataViewer"; a null value means the toneClicked event is never wired.
		/// </summary>
		private ValuePanelController  cpbViewerValuePanel;

		/// <summary>
		/// Child controllers in creation order. Every entry must derive from Controller, because
		/// Dispose, Connect and Disconnect cast each element to it.
		/// </summary>
		private ArrayList	controllers = new ArrayList();
		#endregion	

		public ViewerViewController(IModel model, DynamicForm parent, ApplicationController applicationController, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type)
				: base(model, parent)
		{
			this.applicationController = applicationController;
			this.pageController = pageController;
			this.type = type;

            // The status panel is added for every viewer type, before the type-specific children.
            cppControls.Add(viewerStatusPanel);

            // The view panel is placed at y = 60 and made 60 shorter. For example, a panel 300
            // high becomes 240 high and starts at 60, which leaves the top strip free.
            theViewPanel.Location = new Point( 0, 60);
            theViewPanel.Row = 3;
            theViewPanel.Height = theViewPanel.Height - 60;

			// An unrecognised type sets neither LocalName nor LocalHelp here and adds no children,
			// so Connect and Disconnect reach only the base class.
			switch(type)
			{
			case "DataViewer":		
				LocalName = "GUI.Viewer.Data";
				// The help key prefix depends on the instrument type. Any instrument type not
				// listed leaves LocalHelp at whatever value it already had.
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}			
				// One Small panel followed by nine Normal ones, all created with false as the last
				// argument; the real-time viewer passes true instead.
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Small, false));
				
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				break;
			case "CPBDataViewer":
				LocalName = "GUI.Viewer.CPBData";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}
				// The first value panel is kept in a field so OnEnter can route CPB tone clicks
				// from the form to it.
				cpbViewerValuePanel = new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false);
				controllers.Add(cpbViewerValuePanel);
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new SpectrumController(model, theViewPanel, this.form, applicationController));
				break;
			case "FFTViewer":
				LocalName = "GUI.Viewer.FFTSpectrum";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}
				// Kept in a field so OnEnter can route tone-cursor changes from the form to this
				// panel.
				fftViewerValuePanel = new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, false);
				controllers.Add(fftViewerValuePanel);
				controllers.Add(new FFTSpectrumController(model, theViewPanel, this.form, applicationController));
				break;
			case "CalibrationViewer":
				LocalName = "GUI.Viewer.Calibration";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.CalibrationView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.CalibrationView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.CalibrationView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.CalibrationView";
					break;
				}

				// The cast assumes the "CalibrationChannel" output parameter holds a ChannelUsed
				// value.
				ChannelUsed calibrationUsed = (ChannelUsed)model.OutputParameters["CalibrationChannel"].Value;
				// For any ChannelUsed value other than Main or Sub the suffix stays empty, so the
				// bare parameter names are used. For Main, the name becomes "CalibrationTime"
				// followed by the name of the main channel.
				string suffix = "";
				switch(calibrationUsed)
				{
				case ChannelUsed.Main:
					suffix = Model.ChannelName(TChannels.Main);
					break;
				case ChannelUsed.Sub:
					suffix = Model.ChannelName(TChannels.Sub);
					break;
				}
				// Each calibration panel is added to the list and read back at once through
				// controllers[Count - 1]. Its panel is then placed on the view panel and set
				// read-only, so this view only displays calibration data and never edits it.
				controllers.Add(new SetupPanelController(
					model, theViewPanel, this.form, 3, 0, "CalibrationTime" + suffix));
				theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
				((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;

				controllers.Add(new SensitivityPanelController(
					model, theViewPanel, this.form, 4, 0, "CalibrationSensitivity" + suffix));
				theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count - 1]).panel);
				((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;

				controllers.Add(new SetupPanelController(
					model, theViewPanel, this.form, 5, 0, "TransducerFriendlyName" + suffix));
				theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
				((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;

				controllers.Add(new SetupPanelController(
					model, theViewPanel, this.form, 6, 0, "CalibrationType" + suffix));
				theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
				((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;
				break;
			case "RTDataViewer":
				LocalName = "GUI.Viewer.RTData";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, true));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, true));
				controllers.Add(new ValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, true));
				controllers.Add(new RTSpectrumController(model, theViewPanel, this.form, applicationController));
				break;
			case "BACalcViewer":
				LocalName = "GUI.Viewer.BACalcData";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}
				// Three result panels, each bound to its own parameter name, followed by the
				// spectrum controller.
				controllers.Add(new BAResultValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, "ReductionRatingVP1"));
				controllers.Add(new BAResultValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, "ReductionRatingVP2"));
				controllers.Add(new BAResultValuePanelController(model, theViewPanel, this.form, CppValuePanel.PanelSizes.Normal, "ReductionRatingVP3"));
				controllers.Add(new BAResultSpectrumController(model, theViewPanel, this.form, applicationController));
				break;

			case "LogDataViewer":
				LocalName = "GUI.Viewer.LogData";
				switch(model.InstrumentType)
				{
				case InstrumentTypes.Env01:
					LocalHelp = "Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Env02:
					LocalHelp = "Help.ViewerDataView";
					break;
				case InstrumentTypes.Env02Light:
					LocalHelp = "HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Env02MatronLight:
					LocalHelp = "HelpMatronLight.ViewerDataView";
					break;
				}
				// The logging overview comes first, then one Small value panel and nine Normal
				// ones.
				controllers.Add(new LoggingOverviewController(model, theViewPanel, this.form, this.applicationController));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Small, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				controllers.Add(new ValuePanelController(model, theViewPanel, form, CppValuePanel.PanelSizes.Normal, false));
				break;
			}

			this.type = type;
			// Runs after the switch, once every child controller has been added.
			InitActiveElementManager();

			// The view starts hidden.
			this.Visible = false;
			Controller.viewName = "";
		}

		/// <summary>
		/// Returns the live list, so callers see later changes and can change it themselves.
		/// </summary>
		internal ArrayList Controllers
		{
			get { return controllers; }
		}

		public string Type
		{	
			get { return type; }
		}

		#region Init

		/// <summary>
		/// The disposed check makes repeated calls do nothing. The finally block ensures
		/// base.Dispose runs even if a child's Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposed)
			{
				return;
			}
			try
			{
				lock (this)
				{
					if(disposing)
					{
						// dispose of our managed objects
						this.model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

						// Children are disposed in the order they were created; the count is read
						// once, before the loop.
						int COUNT = controllers.Count;
                        for(int i = 0; i < COUNT; i++)
                        {
							((Controller)controllers[i]).Dispose();
                        }
						
					}
				}
			}
			finally
			{
				// let the parent control dispose of its own resources.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Children are disconnected before the base class.
		/// </summary>
		public override void Disconnect()
		{
			int COUNT = controllers.Count;
			for (int i=0; i<COUNT; i++)
			{
				((Controller)controllers[i]).Disconnect();			       
			}		
			base.Disconnect ();
		}

		/// <summary>
		/// Children are connected before the base class, in the same order Disconnect uses.
		/// </summary>
		public override void Connect()
		{
			int COUNT = controllers.Count;
			for (int i=0; i<COUNT; i++)
			{
				((Controller)controllers[i]).Connect();			       
			}		
			base.Connect ();
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Serialization is empty: this view neither reads nor writes any XML state.
		/// </summary>
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader) {}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {}
		
		#endregion

		#region Event Handlers
		
		/// <summary>
		/// Marks the viewer as open on the form and wires the type-specific tone events. It updates
		/// the status panel for this type and starts listening for persistent-data changes.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();

			this.form.IsViewerOpen = true;

			if(fftViewerValuePanel != null)
			{
				// OnExit builds a new delegate with the same target and method. Delegates with the
				// same target and method compare equal, so its -= removes the handler added here.
				this.form.toneCursorSelected += new DynamicForm.CursorEventHandler(fftViewerValuePanel.fftViewer_CursorChanged);
			}

			if(cpbViewerValuePanel != null)
			{
				this.form.toneClicked += new DynamicForm.CPBToneEventHandler(cpbViewerValuePanel.form_CPBToneSelectedInViewer);
			}

			((ViewerPageController)pageController).ModifyStatusPanelForView(this.type);
			
			// OnExit removes this handler. Entering twice without an exit in between would
			// subscribe it twice, so the handler would run twice for each change.
			this.model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
		}

		/// <summary>
		/// Undoes everything OnEnter wired, using equal delegates so the removals match the earlier
		/// additions.
		/// </summary>
		public override void OnExit() 
		{
			base.OnExit();
			this.form.IsViewerOpen = false;
			if(fftViewerValuePanel != null)
			{
				this.form.toneCursorSelected -= new DynamicForm.CursorEventHandler(fftViewerValuePanel.fftViewer_CursorChanged);
			}

			if(cpbViewerValuePanel != null)
			{
				this.form.toneClicked -= new DynamicForm.CPBToneEventHandler(cpbViewerValuePanel.form_CPBToneSelectedInViewer);
			}
			this.model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);			
		}

		/// <summary>
		/// Reacts only to the removal of a project. If the removed project's device is no longer
		/// registered with its user, the application returns to the explorer page.
		/// </summary>
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// Events are ignored unless this view's page controller is the current one. The object
			// casts force a reference comparison.
			if( (object)this.pageController != (object)PageController.CurrentPageController)
			{
				return;
			}
			
			switch(objectType)
			{
			case PersistentDataObjectType.Project:
				if((PersistentDataEventType)eventType == PersistentDataEventType.Remove)				
				{
					// The cast assumes pageController is a ViewerPageController whose project is
					// an IPersistentDataNode.
					IPersistentDataDevice device = ((IPersistentDataNode)((ViewerPageController)this.pageController).project).Device;
					// Looks the device up by its Guid in its user's device collection; a null
					// result means the device is gone.
					if(device.User.Devices[device.Guid] == null)
					{
						this.applicationController.EnterExplorerPage(new ExplorerPageEnterEventArgs());
					}
				}
				break;
			}
		}

		#endregion // EventHandlers		
	}
}
