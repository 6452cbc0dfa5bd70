/*
 * Builds a measurement view from a layout XML element and runs the child controllers that the
 * element describes. The main constructor sizes the view panel, then parses the element;
 * ParseElement creates one child controller per recognized child tag and records which kinds are
 * present, and UpdateAutoHelp turns those records into help links appended to Help. Connect,
 * Disconnect, ReConnect, DeConnect and Dispose pass each call on to the children in list order.
 * BKXmlSerialize writes the view back as XML. The second constructor builds an empty view in safe
 * mode, which shows the form's load page while the view is entered.
 */
using System.Reflection;
using System.Text;
using System.Xml;
using System.Collections;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// GUI class that implements a default Measurement View.
	/// </summary>
	public class MeasurementViewController : ViewController
	{
		//-----------------
		//---Constructor---
		//-----------------
		public MeasurementViewController(IModel model, DynamicForm parent, ArrayList parameterGroups, ArrayList selectionCollections, 
                                         BKXmlTextReader xmlReader)
			: base(model, parent) 
		{
			// Both lists are stored before ParseObject runs, because the child controllers created
			// during parsing receive them.
			this.parameterGroups = parameterGroups;
            this.selectionCollections = selectionCollections;

			// The panel is 240 high and as wide as the parent form, placed 60 below the form's
			// top.
			theViewPanel.HeightWidth(240, parent.Width);
			theViewPanel.Location = new System.Drawing.Point(0, 60);
			theViewPanel.Row = 3;
			theViewPanel.Column = 0;

			// The flags are reset before parsing; doing it afterwards would erase the flags that
			// ParseElement sets. Flags not listed here start false by default.
			autoHelp = "";
			profileHelpIncluded = false;
			loggingOverviewHelpIncluded = false;
			spectrumHelpIncluded = false;
			decayHelpIncluded = false;
			setupPanelHelpIncluded = false;
			barGraphHelpIncluded = false;
			valuePanelHelpIncluded = false;
			surfaceHelpIncluded = false;
			compassHelpIncluded = false;

			ParseObject(xmlReader, PRIROLOR.BasicEnv.Application.Element.View);

			// The active element manager is set up after parsing, so the child controllers already
			// exist when it starts.
			InitActiveElementManager(form.TitlePanel.TitleLabel);

			//	Free generic view variable
			Controller.viewName = "";
		}	//	End of constructor

		//-----------------
		//---Constructor---
		//-----------------
		public MeasurementViewController(IModel model, DynamicForm parent)
			: base(model, parent) 
		{
			// This constructor parses no XML and adds no children, so the loops in Connect and the
			// other pass-on methods find an empty list.
			safeMode = true;

			theViewPanel.HeightWidth(240, parent.Width);
			theViewPanel.Location = new System.Drawing.Point(0, 60);
			theViewPanel.Row = 3;
			theViewPanel.Column = 0;

			InitActiveElementManager();

			//	Free generic view variable
			Controller.viewName = "";
		}	//	End of constructor

		public override bool Visible
		{
  			get {return base.Visible;}
			// The setter stores the flag and shows or hides the panel. The getter reads the value
			// from the base class.
			set {visible = value; theViewPanel.Visible = value;}	
		}

		public override void Connect() 
		{
			// The base class connects before the children. Disconnect undoes this in reverse
			// order: children first, then the base.
			base.Connect();
			int sz = controllers.Count;
			for (int ix = 0; ix < sz; ix++)
				((Controller)controllers[ix]).Connect();
		}

		public override void Disconnect() 
		{
			int sz = controllers.Count;
			for (int ix = 0; ix < sz; ix++)
				((Controller)controllers[ix]).Disconnect();

			base.Disconnect();
		}

		public override void ReConnect() 
		{
			// Only the children are reconnected; the base class is not called. OnEnter calls this
			// each time the view is entered.
			int sz = controllers.Count;
			for (int ix = 0; ix < sz; ix++)
				((Controller)controllers[ix]).ReConnect();
		}

		public override void DeConnect() 
		{
			// Only the children are affected. OnExit calls this.
			int sz = controllers.Count;
			for (int ix = 0; ix < sz; ix++)
				((Controller)controllers[ix]).DeConnect();
		}
		
		protected override void Dispose( bool disposing )
		{
			// The disposed flag keeps a second call from disposing the children again.
			if (!disposed)
			{
				try
				{
					lock(this)
					{
						// The children are disposed only on an explicit dispose, not from a
						// finalizer.
						if (disposing)
						{
							cppControls.Clear();
							int sz = controllers.Count;
							for (int ix = 0; ix < sz; ix++)
								((Controller)controllers[ix]).Dispose();
						}
					}
				}
				finally
				{
					// Because this is in a finally block, the base class is disposed even if a
					// child's Dispose throws.
					base.Dispose( disposing );
				}
			}
		}

		public override string Help
		{
			// The generated links always follow the layout help. The setter replaces only the
			// layout part; autoHelp is rebuilt separately.
			get {return ((base.Help + autoHelp));}
			set {base.Help = value;}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			ReConnect();

			// In safe mode the view panel and status panel are hidden and the load page is shown
			// instead. OnExit hides the load page again.
			if (safeMode)
			{
				theViewPanel.Visible = false;	
				form.StatusPanel.Visible = false;
				form.LoadPage.Visible = true;
				form.BottomPanel.BringToFront();
				form.TitlePanel.BringToFront();
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			DeConnect();
			if (safeMode)
				form.LoadPage.Visible = false;
		}

		//---------------------
		//---Local functions---
		//---------------------
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			// Each recognized tag adds its controller to the end of controllers, so document order
			// sets the order used for connecting, disposing and serializing. Tags that carry help
			// also set their flag and rebuild autoHelp at once.
			string localName = xmlReader.Name;
			switch(localName)
			{
				case "LocalName":
					LocalName = ParseNode(xmlReader);
					break;
				case "Name":
					Name = ParseNode(xmlReader);
					break;
				case "LocalHelp":
					LocalHelp = ParseNode(xmlReader);
					break;
				case "Help":
					Help = ParseNode(xmlReader);
					break;

				case "ValuePanel":
					controllers.Add(new ValuePanelController(this.model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					valuePanelHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "SetupLink":
					controllers.Add(new SetupLinkController(this.model, theViewPanel, form, xmlReader));
					break;

				case "BarGraph":
					controllers.Add(new BarGraphController(this.model, theViewPanel, form, parameterGroups, xmlReader));
					barGraphHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "SetupPanel":
					controllers.Add(new SetupPanelController(this.model, theViewPanel, form, parameterGroups, xmlReader));
					setupPanelHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "TextPanel":
					controllers.Add(new TextPanelController(this.model, theViewPanel, form, parameterGroups, xmlReader));
					break;

				case "TVSpectrum":
				{
					// This uses the short constructor. The ControllerName set below tells it apart
					// from the controller made for SISpectrum.
					SISpectrumController new_controller = new SISpectrumController(this.model, theViewPanel, form, parameterGroups, selectionCollections, 
																				   xmlReader);
					controllers.Add(new_controller);
					new_controller.ControllerName = "Temp.Var.";
					spectrumHelpIncluded = true;
					UpdateAutoHelp();
					break;
				}

			case "SISpectrum":
				{	//	Sound Intensity spectrum:
					// This passes the view itself and a null final argument, unlike the TVSpectrum
					// case.
					SISpectrumController new_controller = new SISpectrumController(model, theViewPanel, form, parameterGroups, selectionCollections, false, true,
						false, true, this, xmlReader, null);
					controllers.Add(new_controller);
					new_controller.ControllerName = "Measurement";
					spectrumHelpIncluded = true;
					UpdateAutoHelp();
					break;
				}
 
				case "Spectrum":
					// When the task is BALevel, a BASpectrumController is built. Otherwise a
					// SpectrumController is built with a different second flag.
					if (Controller.taskName == "BALevel")
						controllers.Add(new BASpectrumController(this.model, theViewPanel, form, parameterGroups, selectionCollections, false, true, false, true, xmlReader));
					else
						controllers.Add(new SpectrumController(this.model, theViewPanel, form, parameterGroups, selectionCollections, false, false, 
                                                               false, true, xmlReader));
					spectrumHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "FFTSpectrum":
					controllers.Add(new FFTSpectrumController(this.model, theViewPanel, form, parameterGroups, xmlReader));
					FFTspectrumHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "FFTOverall":
					controllers.Add(new FFTOverallViewController(this.model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					FFToverallHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "Profile":
					controllers.Add(new ProfileController(this.model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					profileHelpIncluded = true;
					UpdateAutoHelp();
					break;
			
				case "LoggingOverview":
					controllers.Add(new LoggingOverviewController(this.model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					loggingOverviewHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "RoomOverview":
					controllers.Add(new RoomOverviewController(this.model, theViewPanel, form, parameterGroups, selectionCollections, this, xmlReader));
					roomOverviewHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "RTSpectrum":
					// The two calls differ only in the third boolean, which is true for the
					// BAReverberation task.
					if (Controller.taskName == "BAReverberation")	//	Special case for the BA reverberation task layout
						controllers.Add(new RTSpectrumController(this.model, theViewPanel, form, parameterGroups, selectionCollections, 
                                                                 false, true, true, true, xmlReader));
					else
						controllers.Add(new RTSpectrumController(this.model, theViewPanel, form, parameterGroups, selectionCollections, 
                                                                 false, true, false, true, xmlReader));
					spectrumHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "RTDecay":
					controllers.Add(new RTDecayController(this.model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					decayHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "SurfaceView":					
					controllers.Add(new SIMSurfaceViewController(this.model, theViewPanel, form, this, selectionCollections, xmlReader));
					surfaceHelpIncluded = true;
					UpdateAutoHelp();
					break;

				case "TaskCompassView":
					controllers.Add(new CompassViewController(this.model, theViewPanel, form, this, xmlReader));
					compassHelpIncluded = true;
					UpdateAutoHelp();
					break;

				// The tag is accepted and no controller is created.
				case "CompassView":
					break;

				default:
					// Any other tag is handed to DiscardTag.
					DiscardTag(xmlReader, localName);
					break;
			}
		}	//	End of ParseElement()

		private void UpdateAutoHelp()
		{
			// The text is rebuilt from scratch on each call, and it stays empty when the model has
			// no current template.
			autoHelp = "";

			IPersistentDataTemplate template = model.CurrentTemplate;

			if (template == null)
				return;

			string type = template.TemplateTypeName;

			// Links are added in a fixed order, not in document order. For template type T with
			// the spectrum and value panel flags set, the result is the Auto.T.Spectrum link
			// followed by the Auto.T.ValuePanel link, each wrapping its localized text. The FFT
			// spectrum and spectrum flags produce the same target and text, so a view with both
			// gets that link twice.
			if (FFTspectrumHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Spectrum[/target]" + model.Localization.GetString("GUI.Help.SpectrumAutoHelp") + "[/link]");
			if (FFToverallHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".BarGraph[/target]" + model.Localization.GetString("GUI.Help.FFTBarGraphAutoHelp") + "[/link]");

			if (spectrumHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Spectrum[/target]" + model.Localization.GetString("GUI.Help.SpectrumAutoHelp") + "[/link]");

			if (surfaceHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Surface[/target]" + model.Localization.GetString("GUI.Help.SurfaceAutoHelp") + "[/link]");

			if (compassHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Compass[/target]" + model.Localization.GetString("GUI.Help.CompassAutoHelp") + "[/link]");

			if (decayHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Decay[/target]" + model.Localization.GetString("GUI.Help.DecayAutoHelp") + "[/link]");

			if (loggingOverviewHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".LoggingOverview[/target]" + model.Localization.GetString("GUI.Help.LoggingOverviewAutoHelp") + "[/link]");

			if (profileHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".Profile[/target]" + model.Localization.GetString("GUI.Help.ProfileAutoHelp") + "[/link]");

			if (barGraphHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".BarGraph[/target]" + model.Localization.GetString("GUI.Help.BarGraphAutoHelp") + "[/link]");

			if (valuePanelHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".ValuePanel[/target]" + model.Localization.GetString("GUI.Help.ValuePanelAutoHelp") + "[/link]");

			if (roomOverviewHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".RoomOverview[/target]" + model.Localization.GetString("GUI.Help.RoomOverviewAutoHelp") + "[/link]");

			if (setupPanelHelpIncluded)
				autoHelp += ("[link][target]Auto." + type + ".SetupPanel[/target]" + model.Localization.GetString("GUI.Help.SetupPanelAutoHelp") + "[/link]");
		}

		/// <summary>
		/// The output can be read back by the first constructor. LocalName is preferred over Name,
		/// and LocalHelp over layout help.
		/// </summary>
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement(Element.View);
			{
				if (LocalName != null)
				{
					xmlTextWriter.WriteStartElement(Element.LocalName);
					xmlTextWriter.WriteString(LocalName);
					xmlTextWriter.WriteEndElement();
				}
				else
				{
					xmlTextWriter.WriteStartElement(Element.Name);
					xmlTextWriter.WriteString(Name);
					xmlTextWriter.WriteEndElement();
				}
				if (LocalHelp != null)
				{
					xmlTextWriter.WriteStartElement(Element.LocalHelp);
					xmlTextWriter.WriteString(LocalHelp);
					xmlTextWriter.WriteEndElement();
				}
				else if (!string.IsNullOrEmpty(base.Help))
				{
					xmlTextWriter.WriteStartElement(Element.Help);
					// This writes only the layout help; the generated auto-help links are rebuilt
					// when the layout is parsed again. Without layout help no Help is written, as
					// an empty one reads back as "Undefined".
					xmlTextWriter.WriteString(base.Help);
					xmlTextWriter.WriteEndElement();
				}

				// Children that do not implement IBKXmlSerializable are left out, so they are not
				// present when this output is parsed again.
				int sz = controllers.Count;
				for (int ix = 0; ix < sz; ix++)
					if (controllers[ix] is IBKXmlSerializable)
						((IBKXmlSerializable)controllers[ix]).BKXmlSerialize(xmlTextWriter);
			}
			xmlTextWriter.WriteEndElement();
		}

		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// The links are rebuilt before the base localizes, so they pick up the strings for the
			// current language.
			UpdateAutoHelp();
			
			return (base.Localize(lm, assembly, contextName, componentName));
		}

		/// <summary>
		/// This holds the generated help links that the Help getter appends. It is rebuilt by
		/// UpdateAutoHelp.
		/// </summary>
		private string autoHelp;
		/// <summary>
		/// There is one flag per view kind that contributes a help link. ParseElement sets the
		/// flags and UpdateAutoHelp reads them.
		/// </summary>
		private bool profileHelpIncluded;
		private bool loggingOverviewHelpIncluded;
		private bool surfaceHelpIncluded;
		private bool compassHelpIncluded;
		private bool spectrumHelpIncluded;
		private bool decayHelpIncluded;
		/// <summary>
		/// The FFT flags and the room overview flag are not reset in the constructor. They rely on
		/// the default false.
		/// </summary>
		private bool FFTspectrumHelpIncluded;
		private bool FFToverallHelpIncluded;
		private bool setupPanelHelpIncluded;
		private bool barGraphHelpIncluded;
		private bool valuePanelHelpIncluded;
		/// <summary>
		/// This flag is set only by ParseElement when it creates the RoomOverview controller.
		/// </summary>
		private bool roomOverviewHelpIncluded;

		//	For "safe" view change:
		bool safeMode;
	}	//	End of Class MeasurementViewController
}	//	End of namespace PRIROLOR.BasicEnv.Application
