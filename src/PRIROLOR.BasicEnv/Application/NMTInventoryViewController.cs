/*
 * Controls one view of the NMT inventory page. It places the view panel, sets a help key for the
 * Type2250 instrument and parses the View XML, creating one value panel controller per ValuePanel
 * element. Connect, Disconnect, ReConnect, DeConnect and Dispose are passed on to those child
 * controllers. OnEnter reconnects and OnExit deconnects. BKXmlSerialize writes the view name and
 * each serializable child in document order.
 */
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Reflection;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class NMTInventoryViewController : ViewController
	{
		public NMTInventoryViewController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader, ArrayList parameterGroups) : base(model, parent)
		{
			this.parameterGroups = parameterGroups;
			
			// Fixed layout: 220 high, full form width, placed below the title area at y 60 in grid
			// row 3.
			theViewPanel.HeightWidth(220, parent.Width);
			theViewPanel.Location = new System.Drawing.Point(0, 60);
			theViewPanel.Row = 3;
			theViewPanel.Column = 0;


			InstrumentTypes type = model.InstrumentType;

			switch(type)
			{
				case InstrumentTypes.Type2250:
					this.LocalHelp = "Help.NMT.Inventory";
					break;
				default: 
					break;
			}

			// Parsing must precede InitActiveElementManager so the parsed controllers exist when
			// active elements are set up.
			this.ParseObject(xmlReader, "View");
			this.InitActiveElementManager();
			activeElementManager.ForceActive(form.TitlePanel.TitleLabel);

            viewName = "";
		}

		/// <summary>
		/// The setter writes both the field and the panel, while the getter reports the base value.
		/// </summary>
		public override bool Visible
		{
			set
			{
				this.visible = value;
				theViewPanel.Visible = value;
			}
			get
			{
				return base.Visible;
			}
		}

		public override void Connect()
		{
			// Connecting runs base first and children after; Disconnect runs in the reverse order
			// so children detach before the base.
			base.Connect();

			foreach(Controller controller in controllers)
			{
				controller.Connect();
			}
		}

		public override void Disconnect()
		{
			foreach(Controller controller in controllers)
			{
				controller.Disconnect();
			}

			base.Disconnect();
		}

		public override void ReConnect()
		{
			foreach(Controller controller in controllers)
			{
				controller.ReConnect();
			}
		}
		
		public override void DeConnect()
		{
			foreach(Controller controller in controllers)
			{
				controller.DeConnect();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(disposing)
						{
							cppControls.Clear();

							foreach(Controller controller in controllers)
							{
								controller.Dispose();
							}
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
			this.ReConnect();
		}

		public override void OnExit()
		{
			base.OnExit();
			this.DeConnect();
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch (name)
			{
				case "LocalName":
					this.LocalName = ParseNode(xmlReader);
					break;
				case "Name":
					this.Name = this.ParseNode(xmlReader);
					break;
				case "ValuePanel":
					this.controllers.Add(new ValuePanelController(model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					break;
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("View");

			// A local name takes precedence, and only one of LocalName or Name is written,
			// matching the two tags ParseElement reads.
			if(this.LocalName != null)
			{
				xmlTextWriter.WriteStartElement("LocalName");
				xmlTextWriter.WriteString(this.LocalName);
				xmlTextWriter.WriteEndElement();
			}
			else
			{
				xmlTextWriter.WriteStartElement("Name");
				xmlTextWriter.WriteString(this.Name);
				xmlTextWriter.WriteEndElement();
			}

			for(int i = 0; i < controllers.Count; i++)
			{
				// Children that do not implement IBKXmlSerializable are left out of the output.
				if(controllers[i] is IBKXmlSerializable)
					((IBKXmlSerializable)controllers[i]).BKXmlSerialize(xmlTextWriter);
			}

			xmlTextWriter.WriteEndElement();
		}

        /// <summary>
        /// Adds nothing to the base localization; the result is the base call's.
        /// </summary>
        public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
        {
            return base.Localize(lm, assembly, contextName, componentName);
		}
	}
}
