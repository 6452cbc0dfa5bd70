/*
 * Builds the read-only pages that show one stored measurement: a shared base controller and nine
 * page types, each filling the view panel with value, spectrum or setup sub-controllers. Every
 * page constructor first runs the base constructor. That constructor picks a help topic, adds the
 * viewer status panel and shifts the view panel down by 60. The page then adds its sub-controllers
 * to the controllers list, restyles the parent's controls and initializes the active-element
 * manager. Connect, Disconnect and Dispose walk that list, so each page only has to fill it.
 * OnEnter subscribes to the measurement model's persistent-data changes, and while subscribed,
 * removal of the viewed project sends the application back to the explorer page.
 */
using System;
using System.Collections;
using System.Text;
using PRIROLOR.Platform.Utility;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.IO;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Base controller of the viewer pages showing a stored measurement.
	/// </summary>
	public class ViewerBaseController: ViewController
	{
		/// <summary>
		/// View type string handed to ViewerPageController.ModifyStatusPanelForView on every
		/// OnEnter; exposed read-only through Type and cleared on dispose.
		/// </summary>
		protected string type=null;
		/// <summary>
		/// Owning page. OnEnter and the change handler cast it to ViewerPageController, so it must
		/// be one. It is also compared with PageController.CurrentPageController to decide whether
		/// change events apply.
		/// </summary>
		protected PageController pageController=null;
		/// <summary>
		/// Status panel passed in by the page; added to cppControls in the constructor and removed
		/// from them on dispose.
		/// </summary>
		protected CppViewerStatusPanel	viewerStatusPanel=null;
		/// <summary>
		/// Model of the viewed measurement, kept apart from the model the panels read; only its
		/// PersistentData.Changed event is used. It is nulled on dispose, so OnEnter and OnExit are
		/// only valid before disposal.
		/// </summary>
		private IModel measurementModel=null;

		/// <summary>
		/// For the submodules of the base presentation
		/// </summary>
		internal ArrayList Controllers
		{
			// Returns the live list itself, not a copy, so sub-modules that add or remove entries
			// change what Connect, Disconnect and Dispose walk.
			get
			{
				return controllers;
			}
		}

		/// <summary>
		/// measurementModel supplies change events, while model feeds the panels and chooses the
		/// help topic; all references are stored before any layout work.
		/// </summary>
		public ViewerBaseController(IModel measurementModel,IModel model,DynamicForm parent, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(model,parent)
		{
			this.pageController=pageController;
			this.type=type;
			this.viewerStatusPanel = viewerStatusPanel;
			this.measurementModel=measurementModel;

			// The help topic depends on the instrument; an instrument type not listed keeps
			// whatever LocalHelp was set before.
			switch(model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					LocalHelp="Help2270.ViewerDataView";
					break;
				case InstrumentTypes.Type2250:
					LocalHelp="Help.ViewerDataView";
					break;
				case InstrumentTypes.Type2250Light:
					LocalHelp="HelpLight.ViewerDataView";
					break;
				case InstrumentTypes.Type2250MatronLight:
					LocalHelp="HelpMatronLight.ViewerDataView";
					break;
			}

			cppControls.Add(viewerStatusPanel);

			// Move and reduce height of ViewPanel
			theViewPanel.Location=new System.Drawing.Point(0,60);
			theViewPanel.Row=3;
			// Shrinking by the same 60 keeps the bottom edge in place: a panel of height 300
			// starting at 0 now spans 60 to 300.
			theViewPanel.Height-=60;
			Visible=false;

			Controller.viewName="";

		}		

		#region Properties

		public string Type
		{
			get { return type; }			
		}
		#endregion

		/// <summary>
		/// Disconnects first so the sub-controllers stop using the model, then removes the change
		/// subscription, which matters when disposal happens without a prior OnExit. Removing a new
		/// delegate instance works because delegates compare equal when target and method match.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
							Disconnect();

							//this is a modal view with it's own controllers,
							//having no backtrack possibility to the base of the
							//controllers in this assembly inbetween applied "PreDisconnect" and
							//"Disconnect", hence PreDisconnect()
							//must be done here

							//remove subscription
							measurementModel.PersistentData.Changed-=new PersistentDataChangedEventHandler(PersistentData_Changed);
							// Takes index 0 out before disposing it, so the list shrinks on each
							// pass and ends empty; if one controller's Dispose throws, the rest
							// stay listed, but the finally below still runs the base dispose.
							while(controllers.Count>0)
							{
								Controller controller=controllers[0] as Controller;
								controllers.RemoveAt(0);
								controller.Dispose();
							}
							if (viewerStatusPanel!=null)
							{
								cppControls.Remove(viewerStatusPanel);
								viewerStatusPanel=null;
							}
							// Clearing these references lets the measurement model and page be
							// collected even if this controller is still referenced elsewhere.
							applicationController=null;

							measurementModel=null;
							pageController=null;
							type=null;

							model.Localization.RemoveAutoLocalization(this,"");
						}
					}
				}
				finally
				{
					// In finally so the base cleanup runs even if disconnecting or disposing a
					// sub-controller throws.
					base.Dispose(disposing);
				}
			}
		}


		#region Control methods
		/// <summary>
		/// Interrupts communication to the model
		/// The datamodel is disconnected
		/// </summary>
		public override void Disconnect()
		{
			// Disconnects each sub-controller in list order before the base controller; the count
			// is read once, before the loop.
			int i,nrOfViews=controllers.Count;
			for(i=0;i<nrOfViews;i++)
				((Controller)controllers[i]).Disconnect();

			base.Disconnect ();
		}

		/// <summary>
		/// Connects models and view
		/// The datamodel is connected
		/// </summary>
		public override void Connect()
		{
			// Connects each sub-controller in list order before the base controller, mirroring
			// Disconnect.
			int i,nrOfViews=controllers.Count;
			for(i=0;i<nrOfViews;i++)
				((Controller)controllers[i]).Connect();
			
			base.Connect ();
		}

		#endregion

		#region Serialization
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			// This derived classes from the viewers does not support serialization
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// This derived classes from the viewers does not support serialization
		}
		#endregion
 
		#region Entering and exiting
		/// <summary>
		/// Runs the base enter first, then marks the form as showing a viewer, adjusts the status
		/// panel for this view type and starts watching the measurement model. Each call adds one
		/// subscription, so OnEnter and OnExit must alternate or the handler runs more than once
		/// per change.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			form.IsViewerOpen=true;

			((ViewerPageController)pageController).ModifyStatusPanelForView(type);

			//listen to PersistentData_Changed
			measurementModel.PersistentData.Changed+=new PersistentDataChangedEventHandler(PersistentData_Changed);
		}

		/// <summary>
		/// Undoes OnEnter's flag and subscription after the base exit has run.
		/// </summary>
		public override void OnExit()
		{
			base.OnExit();

			form.IsViewerOpen=false;

			//remove subscription
			measurementModel.PersistentData.Changed-=new PersistentDataChangedEventHandler(PersistentData_Changed);
		}

		//If the project of the viewed measurement is removed, return to the explorer page.
		private void PersistentData_Changed(	PersistentDataObjectType objectType, 
			object changedObject, 
			//the eventtype: 
			object eventType, 
			//parameterchanged only: the old path (name) before renaming, e.g. as key in XML file of a parameter of a DSPJob.
			//Used to the rename with the key.
			string oldFullPath,
			//a user requested the CHANGED event. The user can be a controller, NOT A THREAD! 
			//The user is provided as an argument.
			//another user object is the Devices/User. That object is used at COPYING a subdirectory: indicate the keys
			//renaming is probably necessary: from DSPxJobInfo-containing File to another
			//if userObject==null => change is not by an objective object	
			object userObject)
		{
			// A viewer whose page is not the current page ignores every change, so it never
			// navigates away from another page.
			if (pageController!=PageController.CurrentPageController)
				return; //Not current: do NOT ACTIVATE THIS EVENT (ProjectGroupName is a shared object!

			IPersistentDataDevice device;
			// Only object type PersistentData with event DevicesChanged is acted on; every other
			// combination is ignored. For that object type, eventType must be a boxed
			// PersistentDataEventType, since the unboxing cast throws otherwise.
			switch(objectType)
			{
				case PersistentDataObjectType.PersistentData:
					switch((PersistentDataEventType)eventType)
					{
						case PersistentDataEventType.DevicesChanged:	//The name of the Device is changed
							device=((IPersistentDataNode)((ViewerPageController)pageController).project).Device;
							// The project's device is looked up by its Guid in its user's device
							// list; a null result means the project is gone and the viewer leaves
							// for the explorer page, while a device still listed, as after a
							// rename, keeps the viewer open.
							if (device.User.Devices[device.Guid]==null)	//the project is not in the list anymore: it has been removed
								applicationController.EnterExplorerPage(new ExplorerPageEnterEventArgs());
							break;
					}
					break;
			}
		}
		#endregion
	}

	#region ViewerControllers
	/// <summary>
	/// Plain data page: one extra-large value panel followed by nine normal ones, all created with
	/// the flag false; list order is the order Connect and Disconnect reach them.
	/// </summary>
	public class ViewerDataController:ViewerBaseController
	{
		public ViewerDataController(IModel measurementModel, IModel model, DynamicForm parent, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.Data";

			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.ExtraLarge, false));
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits

			// Restyling follows the panel creation so the newly added controls get the style;
			// InitActiveElementManager runs last, after every control is in place.
			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		/// <summary>
		/// Adds nothing to disposal; it only forwards to ViewerBaseController, which disconnects
		/// and disposes the ten value panels.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
		
	/// <summary>
	/// CPB page: three normal value panels and a spectrum controller; the first value panel is also
	/// kept in a field so it can receive tone clicks from the form.
	/// </summary>
	public class ViewerCPBDataController:ViewerBaseController
	{
		/// <summary>
		/// Held in a field as well as in controllers; only the list entry is connected,
		/// disconnected and disposed.
		/// </summary>
		private SpectrumController cpbSpectrumController;
		private ValuePanelController cpbViewerValuePanel;

		public ViewerCPBDataController(IModel measurementModel, IModel model,DynamicForm parent, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.CPBData";

			controllers.Add(cpbViewerValuePanel=new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			cpbSpectrumController=new SpectrumController(model,theViewPanel,form, false, false, false);
			controllers.Add(cpbSpectrumController);

			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
							// Removes the first value panel from cppControls before the base
							// dispose, which later disposes that same controller through the
							// controllers list.
							cppControls.Remove(cpbViewerValuePanel);
							cpbViewerValuePanel=null;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			form.IsViewerOpen=true;
			// Hooks the first value panel to the form's tone clicks while the page is entered;
			// base.OnEnter has already set IsViewerOpen, so the line above repeats it.
			form.toneClicked+=new DynamicForm.CPBToneEventHandler(cpbViewerValuePanel.form_CPBToneSelectedInViewer);
		}

		public override void OnExit()
		{
			base.OnExit();

			form.IsViewerOpen=false;
			// Unsubscribes with a fresh delegate to the same method and target, which matches the
			// one added in OnEnter.
			form.toneClicked-=new DynamicForm.CPBToneEventHandler(cpbViewerValuePanel.form_CPBToneSelectedInViewer);
		}
	}
		
	/// <summary>
	/// FFT page: one value panel and an FFT spectrum controller; the value panel follows the form's
	/// tone cursor while the page is entered.
	/// </summary>
	public class ViewerFFTController:ViewerBaseController
	{
		private ValuePanelController fftViewerValuePanel;

		public ViewerFFTController(IModel measurementModel, IModel model,DynamicForm parent, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model, parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.FFTSpectrum";

			controllers.Add(fftViewerValuePanel=new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new FFTSpectrumController(model,theViewPanel,form));

			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
							// Also removed here because disposal can come without OnExit; the
							// delegate needs the panel reference, so this runs before
							// fftViewerValuePanel is nulled.
							form.toneCursorSelected-=new DynamicForm.CursorEventHandler(fftViewerValuePanel.fftViewer_CursorChanged);
							cppControls.Remove(fftViewerValuePanel);
							fftViewerValuePanel=null;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Unlike the CPB page, IsViewerOpen is left to the base OnEnter.
			form.toneCursorSelected+=new DynamicForm.CursorEventHandler(fftViewerValuePanel.fftViewer_CursorChanged);
		}

		public override void OnExit()
		{
			base.OnExit();

			form.IsViewerOpen=false;
			form.toneCursorSelected-=new DynamicForm.CursorEventHandler(fftViewerValuePanel.fftViewer_CursorChanged);
			// Resets the status panel's PersistentLimitExceedence to 0 on leaving, so the next
			// view does not start with the FFT page's value.
			viewerStatusPanel.PersistentLimitExceedence=0;
		}
	}



	/// <summary>
	/// Calibration page: four read-only setup panels describing the calibration of the channel
	/// selected by the CalibrationChannel output parameter.
	/// </summary>
	public class ViewerCalibrationController:ViewerBaseController
	{
		public ViewerCalibrationController(IModel measurementModel, IModel model,DynamicForm parent, PageController pageController , CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.Calibration";

			// Replaces the viewer help topic set by the base constructor with the calibration
			// topic; unlisted instruments keep the base choice.
			switch(model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					LocalHelp="Help2270.CalibrationView";
					break;
				case InstrumentTypes.Type2250:
					LocalHelp="Help.CalibrationView";
					break;
				case InstrumentTypes.Type2250Light:
					LocalHelp="HelpLight.CalibrationView";
					break;
				case InstrumentTypes.Type2250MatronLight:
					LocalHelp="HelpMatronLight.CalibrationView";
					break;
			}
            // The channel picks a suffix appended to each parameter key: Channel1 gives
            // ChannelName(Ch1) and Channel2 gives ChannelName(Ch2). Any other value leaves the
            // suffix empty, so plain keys such as CalibrationTime are used.
            ChannelUsed singleChannel = (ChannelUsed)model.OutputParameters["CalibrationChannel"].Value;
			string channelString = "";
			switch (singleChannel)
			{
				case ChannelUsed.Channel1:
					channelString = Model.ChannelName(TChannels.Ch1);
					break;
				case ChannelUsed.Channel2:
					channelString+= Model.ChannelName(TChannels.Ch2);
					break;
				default:
					break;
			}
			// Each step adds the controller to controllers, adds its panel to the view panel and
			// makes the entry at Count-1, the one just added, read-only; the integer arguments 3
			// to 6 give each panel its own position.
			controllers.Add(new SetupPanelController(model,theViewPanel,form,3,0,"CalibrationTime"+channelString));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SensitivityPanelController(model,theViewPanel,form,4,0,"CalibrationSensitivity"+channelString));
			theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SetupPanelController(model,theViewPanel,form,5,0,"TransducerFriendlyName"+channelString));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SetupPanelController(model,theViewPanel,form,6,0,"CalibrationType"+channelString));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			StyleManager.theManager.UpdateStyle(parent.CppControls);
			InitActiveElementManager();
		}

		/// <summary>
		/// Nothing of its own to release; the base dispose handles the setup panels through
		/// controllers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}

	/// <summary>
	/// SI calibration page: read-only panels for two transducers' calibration time, sensitivity and
	/// use, plus calibration type and maximum input level. Both sensitivity parameters get units
	/// derived from the stored sensitivity unit.
	/// </summary>
	public class ViewerSICalibrationController:ViewerBaseController
	{
		public ViewerSICalibrationController(IModel measurementModel, IModel model,DynamicForm parent, PageController pageController , CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.SICalibration";

			switch(model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					LocalHelp="Help2270.CalibrationView";
					break;
				case InstrumentTypes.Type2250:
					LocalHelp="Help.CalibrationView";
					break;
				case InstrumentTypes.Type2250Light:
					LocalHelp="HelpLight.CalibrationView";
					break;
				case InstrumentTypes.Type2250MatronLight:
					LocalHelp="HelpMatronLight.CalibrationView";
					break;
			}
			//The indexes are determined from the object order in the CppPanelXMLDescriptor of the class
			controllers.Add(new SetupPanelController(model,theViewPanel,form,3,0,"SegmentTransducer1PressureCalibrationTime"));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SensitivityPanelController(model,theViewPanel,form,4,0,"SegmentTransducer1CalibrationSensitivity"));
			theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
			
			// Before the next panels are created, the first sensitivity parameter gets a localized
			// name and units; these assignments set properties on the model's parameter object,
			// not on the panel.
			IParameter parToSet = model.OutputParameters["SegmentTransducer1CalibrationSensitivity"];
			parToSet.LocalName = model.Localization.GetString("GUI.CalibrationSensitivityCh1");
			IParameter parSensitivityUnit = model.OutputParameters["SegmentTransducerSensitivityUnit"];
            IUnit unit, unitOutput;
            // The stored sensitivity unit picks a stored and a display unit. V_Pa gives V/Pa shown
            // as mV/Pa. V_ms2 gives V per m/s² shown as mV per m/s² when the system PhysicalUnit
            // is SI, and as mV per g otherwise. V_V keeps V/V for both, and any other value falls
            // back to the V_Pa pair.
            switch ((SensitivityUnitEnum)parSensitivityUnit.Value)
            {
                case SensitivityUnitEnum.V_Pa:
                    unit = ModelUnits.UnitVPerPa;
                    unitOutput = ModelUnits.UnitmVPerPa;
                    break;
                case SensitivityUnitEnum.V_ms2:
                    unit = ModelUnits.UnitVPermPers2;
                    // check what physical unit is set
                    IParameter par= model.SystemParameters["PhysicalUnit"];
                    if ((PhysicalUnit)par.Value==PhysicalUnit.SI)
                        unitOutput = ModelUnits.UnitmVPermPers2;
                    else // MilliVoltsPerG
                        unitOutput = ModelUnits.UnitmVPerg;
                    break;
				case SensitivityUnitEnum.V_V:
					unit = ModelUnits.UnitVPerV;
					unitOutput = ModelUnits.UnitVPerV;
					break;
                default:
                    unit = ModelUnits.UnitVPerPa;
                    unitOutput = ModelUnits.UnitmVPerPa;
                    break;
            }
            parToSet.Unit = unit;
            parToSet.UnitOutput = unitOutput;

			controllers.Add(new SetupPanelController(model,theViewPanel,form,5,0,"SegmentTransducer1Used"));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SensitivityPanelController(model,theViewPanel,form,6,0,"SegmentTransducer2CalibrationSensitivity"));
			theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			// The second transducer's sensitivity reuses the unit pair computed for the first, so
			// both follow one unit setting.
			parToSet = model.OutputParameters["SegmentTransducer2CalibrationSensitivity"];
			parToSet.LocalName = model.Localization.GetString("GUI.CalibrationSensitivityCh2");
			parToSet.Unit = unit;
			parToSet.UnitOutput = unitOutput;

			controllers.Add(new SetupPanelController(model,theViewPanel,form,7,0,"SegmentTransducer2Used"));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			// Positions run 3 to 7, then 9 and 10; no panel on this page uses 8.
			controllers.Add(new SetupPanelController(model,theViewPanel,form,9,0,"SegmentCalibrationTypeCh1"));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			controllers.Add(new SetupPanelController(model,theViewPanel,form,10,0,"MaxInputLevel"));
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;

			StyleManager.theManager.UpdateStyle(parent.CppControls);
			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}

	/// <summary>
	/// RT data page: three value panels created with the flag the comments call holding, plus an RT
	/// spectrum controller.
	/// </summary>
	public class ViewerRTDataController:ViewerBaseController
	{
		public ViewerRTDataController(IModel measurementModel, IModel model,DynamicForm parent, PageController	pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.RTData";

			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new RTSpectrumController(model,theViewPanel,form, false, true, false));
			
			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
	
	/// <summary>
	/// BA calculation page: three result value panels bound to ReductionRatingVP1 to
	/// ReductionRatingVP3, plus a result spectrum controller.
	/// </summary>
	public class ViewerBACalcController:ViewerBaseController
	{
		public ViewerBACalcController(IModel measurementModel, IModel model,DynamicForm parent, PageController	pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.BACalcData";

			controllers.Add(new BAResultValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , "ReductionRatingVP1")); //normal 34 digits
			controllers.Add(new BAResultValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , "ReductionRatingVP2")); //normal 34 digits
			controllers.Add(new BAResultValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , "ReductionRatingVP3")); //normal 34 digits
			controllers.Add(new BAResultSpectrumController(model,theViewPanel,form, true, true, false));

			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}

	/// <summary>
	/// Logging page: an overview controller first, then one extra-large and eight normal value
	/// panels, in the order Connect and Disconnect visit them.
	/// </summary>
	public class ViewerLogDataController:ViewerBaseController
	{
		public ViewerLogDataController(IModel measurementModel, IModel model,DynamicForm parent, PageController pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.LogData";

			controllers.Add(new LoggingOverviewController(model,theViewPanel,form));
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.ExtraLarge, false));
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal, false)); //normal 34 digits

			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
	
	/// <summary>
	/// SI data page: built like the RT page, but with an SI spectrum controller that also receives
	/// this controller as its last argument.
	/// </summary>
	public class ViewerSIDataController:ViewerBaseController
	{
		public ViewerSIDataController(IModel measurementModel, IModel model,DynamicForm parent, PageController	pageController, CppViewerStatusPanel viewerStatusPanel, string type): base(measurementModel, model,parent, pageController, viewerStatusPanel, type)
		{
			LocalName="GUI.Viewer.SIData";

			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new ValuePanelController(model,theViewPanel,form,CppValuePanel.PanelSizes.Normal , true)); //Holding 34 digits
			controllers.Add(new SISpectrumController(model,theViewPanel,form, false, true, false, this));

			StyleManager.theManager.UpdateStyle(parent.CppControls);

			InitActiveElementManager();
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try	
				{
					lock(this)
					{
						if (disposing)
						{
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
	#endregion
}
