/*
 * Drives a result screen through two controllers. SIResultStatusPanelController binds a status
 * panel to form and model events and resets the panel to a fixed set of ten watched parameters.
 * SIResultViewController builds child controllers from a "View" XML element and writes them back
 * out in the same shape. It forwards connection calls to each child: entering the page reconnects
 * them and leaving it deconnects them. Each class's Dispose removes what its construction set up.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using System.Windows.Forms;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;

namespace PRIROLOR.BasicEnv.Application
{
	#region SIResultStatusPanelController
	/// <summary>
	/// Summary description for SIResultStatusPanelController.
	/// </summary>
	public class SIResultStatusPanelController : SIStatusPanelController
	{
		#region Constructors
		/// <summary>
		/// Construct the status panel controller.
		/// </summary>
		/// <param name="model">Model.</param>
		/// <param name="parent">CppStatusPanel.</param>
		/// <param name="form">Form (DynamicForm).</param>
		public SIResultStatusPanelController
			(
			IModel model,
			CppStatusPanel parent,
			DynamicForm form
			) : base( model, parent, form )
		{
			// Construct subscribes the handlers and sets the parameter names before Connect runs,
			// so Connect already sees the full setup.
			Construct(parent);
			Connect();
		}	// Constructor.
		#endregion Constructors

		#region Construct
		private void Construct(CppStatusPanel parent)
		{
			statusPanel = parent;

			// The panel must have its statusPanel reference and element class before
			// ActivateStatusPanel touches its smileys.
			statusPanel.ElementClass = ElementClass.Status;

			// type is inherited state, passed through unchanged; this override does not read it.
			ActivateStatusPanel( type );

			statusPanel.AnnotationsImage.Click += new EventHandler(applicationController.AnnotationsImage_Click);
			statusPanel.PathLabel.Click += new EventHandler(pathLabel_Click);
			form.ExternalLockBegin += new EventHandler(form_ExternalLockBegin);
			form.ExternalLockEnd += new EventHandler(form_ExternalLockEnd);
			form.RemainingTimeChanged += new DynamicForm.RemainingTimeEventHandler(form_RemainingTimeChanged);
			form.StartedRecording += new DynamicForm.StartedRecordingEventHandler(form_StartedRecording);
			form.StoppedRecording += new EventHandler(form_StoppedRecording);
			form.StatusMessageBegin += new System.EventHandler(this.form_StatusMessageBegin);
			form.StatusMessageEnd += new System.EventHandler(this.form_StatusMessageEnd);
			model.CultureChanged += new CultureEventHandler(model_CultureChanged);
			model.PersistentData.Changed +=new PersistentDataChangedEventHandler(PersistentData_Changed);
			model.StartingSoundRecordingIcon +=new EventHandler(form_StartingSoundRecordingIcon);
			model.StoppingSoundRecordingIcon +=new EventHandler(form_StoppingSoundRecordingIcon);
			// The "InstrumentConnected" entry must exist in SystemParameters, or this indexer
			// lookup fails during construction.
			model.SystemParameters["InstrumentConnected"].AfterChange +=new PRIROLOR.Platform.Utility.ParameterEventHandler(InstrumentConnectedAfterChangeHandler);
			model.Localization.Localize(this, "");
		}	// Construct.
		#endregion Construct

		#region ActivateStatusPanel
		internal override void ActivateStatusPanel(string type)
		{
			// Handlers for the old parameter set are detached first, so replacing the arrays below
			// does not leave stale subscriptions behind.
			DisconnectEH();
					// Both status counters go back to 0 and both smileys to green, so each
					// activation starts from a neutral display.
					relStatus = 0;
					statusPanel.RelationSmiley.SetSmiley(StatusCategory.green, false);
					projStatus = 0;
					statusPanel.ProjectSmiley.SetSmiley(StatusCategory.green, false);

					// noOfParameters sizes both arrays, so names and parameter slots line up by
					// index from 0 to 9. The parameter slots start out null.
					noOfParameters = 10;
					parameterNames = new String[noOfParameters];
					parameters = new PRIROLOR.Platform.Utility.IParameter[noOfParameters];
					parameterNames[0] = "Device";
					parameterNames[1] = "Job";
					parameterNames[2] = "ProjectName";
					parameterNames[3] = "ProjectDirty";
					parameterNames[4] = "MeasState";
					parameterNames[5] = "GridCursor";
					parameterNames[6] = "SurfaceNames";
					parameterNames[7] = "SegmentStatusA";
					parameterNames[8] = "TotalStatusA";
					parameterNames[9] = "TotalSurfaceType";
					// ConnectEH runs only after all ten names are set, then the application
					// controller is asked to reconnect with -1.
					ConnectEH();
					applicationController.ReConnect(-1);
		}
		#endregion ActivateStatusPanel

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if(!disposed)
			{
				try 
				{
					if( disposing )
					{
						// Removing with a new delegate works because delegates compare equal by
						// target and method. Each line undoes one subscription in Construct.
						statusPanel.AnnotationsImage.Click -= new EventHandler(applicationController.AnnotationsImage_Click);
						statusPanel.PathLabel.Click -= new EventHandler(pathLabel_Click);
						form.ExternalLockBegin -= new System.EventHandler(form_ExternalLockBegin);
						form.ExternalLockEnd -= new System.EventHandler(form_ExternalLockEnd);
						form.RemainingTimeChanged -= new DynamicForm.RemainingTimeEventHandler(form_RemainingTimeChanged);
						form.StartedRecording -= new DynamicForm.StartedRecordingEventHandler(form_StartedRecording);
						form.StoppedRecording -= new EventHandler(form_StoppedRecording);
						form.StatusMessageBegin -= new System.EventHandler(this.form_StatusMessageBegin);
						form.StatusMessageEnd -= new System.EventHandler(this.form_StatusMessageEnd);
						model.CultureChanged -= new CultureEventHandler(model_CultureChanged);
						model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
						model.StartingSoundRecordingIcon -= new EventHandler(form_StartingSoundRecordingIcon);
						model.StoppingSoundRecordingIcon -= new EventHandler(form_StoppingSoundRecordingIcon);
						model.SystemParameters["InstrumentConnected"].AfterChange -= new PRIROLOR.Platform.Utility.ParameterEventHandler(InstrumentConnectedAfterChangeHandler);
						model.Localization.RemoveAutoLocalization(this, "");
					}
				}
				finally
				{
					// Base cleanup runs in finally, so it still happens if removing a handler
					// throws.
					base.Dispose( disposing );
				}
			}
		
		}	// SIResultStatusPanelController.Dispose
		#endregion Dispose
	}	// class SIResultStatusPanelController
	#endregion SIResultStatusPanelController


	#region SIResultViewController

	#region class SIResultViewController
	public class SIResultViewController : ViewController
	{
		#region Local Constants
		/// <summary>
		/// Prefix of the view name. The constructor appends viewNo when it is positive: viewNo 2
		/// gives "...SIResultViewController2", while 0 or a negative number adds nothing.
		/// </summary>
		private const string baseName = "SP-SIResultPageController-SIResultViewController";
		private string ctrlName = "";
		#endregion Local Constants

		#region Constructors
		public SIResultViewController
			(
			IModel model,
			DynamicForm parent,
			PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader,
			ArrayList parameterGroups,
			ArrayList selectionCollections,
			int viewNo
			)
			: base( model, parent, baseName + (viewNo > 0 ? viewNo.ToString() : "") )
		{
			// Both lists must be stored before ParseObject, because ParseElement passes them on to
			// the child controllers it creates.
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;
			#region Create controls
			#region ViewPanel
			// The panel is 220 high and as wide as the parent form, placed at (0, 60) in grid row
			// 3, column 0.
			theViewPanel.HeightWidth(220, parent.Width);
			theViewPanel.Location = new Point(0, 60);
			theViewPanel.Row = 3; theViewPanel.Column = 0;
			#endregion ViewPanel
			#endregion Create controls
			Controller.viewName = "";
			// Parsing fills controllers and cppControls, so the style update and active-element
			// setup must come after it.
			ParseObject( xmlReader, "View" );
			StyleManager.theManager.UpdateStyle(cppControls);
			InitActiveElementManager(form.TitlePanel.ReturnButton);
		}	// Constructor.
		#endregion Constructors

		#region BKXmlSerialize
		public override void BKXmlSerialize
			(
			XmlTextWriter xmlTextWriter
			)
		{
			// Mirrors the tags ParseElement reads. LocalName takes precedence over Name, so only
			// one of the two is written.
			xmlTextWriter.WriteStartElement("View");
			if (LocalName != null)
			{
				xmlTextWriter.WriteStartElement("LocalName");
				xmlTextWriter.WriteString(LocalName);
				xmlTextWriter.WriteEndElement();
			}
			else
			{
				xmlTextWriter.WriteStartElement("Name");
				xmlTextWriter.WriteString(Name);
				xmlTextWriter.WriteEndElement();
			}

			for (int i = 0; i < controllers.Count; i++)
			{
				// Children that do not implement IBKXmlSerializable are left out of the written
				// View.
				if (controllers[i] is PRIROLOR.Platform.Utility.IBKXmlSerializable)
				{
					((PRIROLOR.Platform.Utility.IBKXmlSerializable)controllers[i]).BKXmlSerialize(xmlTextWriter);
				}
			}

			xmlTextWriter.WriteEndElement(); // Close View.
		}	// BKXmlSerialize.
		#endregion BKXmlSerialize

		#region Visible
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// The setter stores the flag and shows or hides the panel, while the getter reads
				// base.Visible.
				visible = value;
				theViewPanel.Visible = value;
			}
		}	// SIResultViewController.Visible
		#endregion Visible

		#region Connect
		public override void Connect()
		{
			// The base connects before the children, and Disconnect reverses that order, so
			// children never run attached to a disconnected parent.
			base.Connect();
			for (int i = 0; i < controllers.Count; i++)
			{
				((Controller)controllers[i]).Connect();
			}
		}	// Connect.
		#endregion Connect

		#region Disconnect
		public override void Disconnect()
		{
			for (int i = 0; i < controllers.Count; i++)
			{
				((Controller)controllers[i]).Disconnect();
			}
			base.Disconnect();
		}	// Disconnect.
		#endregion Disconnect

		#region ReConnect
		public override void ReConnect()
		{
			// Only the children are reconnected here; the base class is not called.
			for (int i = 0; i < controllers.Count; i++)
			{
				((Controller)controllers[i]).ReConnect();
			}
		}	// ReConnect.
		#endregion ReConnect

		#region DeConnect
		public override void DeConnect()
		{
			for (int i = 0; i < controllers.Count; i++)
			{
				((Controller)controllers[i]).DeConnect();
			}
		}	// DeConnect.
		#endregion DeConnect

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if(disposed) return;
			try 
			{
				// Children are disposed in order under the lock. The controllers list itself is
				// not emptied.
				lock (this)
				{
					if( disposing )
					{
						cppControls.Clear();
						for (int i = 0; i < controllers.Count; i++)
						{
							((Controller)controllers[i]).Dispose();
						}
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}	// SIResultViewController.Dispose
		#endregion Dispose

		#region Virtual overrides from page:
		public override void OnEnter()
		{
			base.OnEnter();
			// Both OnEnter overloads let the base run first and then reconnect the children.
			// OnExit mirrors this with DeConnect.
			ReConnect();
		}	// OnEnter.
		public override void OnExit()
		{
			base.OnExit();
			DeConnect();
		}	// OnExit.
		public override void OnEnter(PageEnterArgs e)
		{
			base.OnEnter(e);
			ReConnect();
		}	// OnEnter.

		#endregion Virtual overrides from page.

		#region ParseElement
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			String tag = xmlReader.Name;
			switch (tag)
			{
				case "LocalName":
					LocalName = ParseNode(xmlReader);
					break;

				case "Name":
					Name = ParseNode(xmlReader);
					break;

				case "TotalSurfaceView":
				{
					// GetStoreName refreshes ctrlName for this child, which then uses it as the
					// prefix of its own name.
					ctrlName=GetStoreName();
					TotalSurfaceViewController TSViewController = new TotalSurfaceViewController(this.model, theViewPanel, form, this, selectionCollections, xmlReader, ctrlName + "-TotalSurfaceViewController");
					controllers.Add(TSViewController);
					break;
				}

				case "SurfaceView":
				{
					ctrlName=GetStoreName();
					SIRSurfaceViewController VSViewController = new SIRSurfaceViewController( this.model, theViewPanel, form, this, selectionCollections, xmlReader, ctrlName + "-SIRSurfaceViewController");
					controllers.Add(VSViewController);
					break;
				}

				case "SISpectrum":
				{
					ctrlName=GetStoreName();
					// Create the Spectrum in the view panel:"
					SISpectrumController siSpectrumController = new SISpectrumController(model, theViewPanel, form, parameterGroups, selectionCollections, false, true, false, true, null, xmlReader, ctrlName + "-SISpectrumController");
					controllers.Add(siSpectrumController);
					// The spectrum is labelled "Result" after construction, once it is already in
					// controllers.
					siSpectrumController.ControllerName = "Result";
					break;
				}

				case "ValuePanel":
				{
					// ctrlName is not refreshed here, so it keeps the value from the last view or
					// spectrum tag. If ValuePanel comes first, the name is just
					// "-ValuePanelController".
					ValuePanelController siValuePanelController = new ValuePanelController(model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader, ctrlName + "-ValuePanelController");
					controllers.Add(siValuePanelController);
					break;
				}

				default:
					// Unknown tags are skipped through DiscardTag so that parsing can continue
					// with the next element.
					DiscardTag(xmlReader, tag);
					break;
			}
		}	// SIResultViewController.ParseElement.
		#endregion ParseElement
	}	// class SIResultViewController
	#endregion SIResultViewController

	#endregion SIResultViewController

}	// namespace PRIROLOR.BasicEnv.Application
